/*
 * Validates, saves, cancels sales and builds their instalments. Validar(venda, antes) gathers
 * every broken rule into one ArgumentException, and the bool overload turns any exception into
 * false plus a message. Salvar loads the stored sale, validates against it, then writes the sale,
 * items, instalments and commissioned people in one transaction, deleting the ones left out of the
 * lists. Cancelar has no transaction of its own and needs one from the caller. CalcularFaturas
 * replaces the sale's instalments with new ones built from the payment condition's day offsets.
 */
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using System;
using System.Linq;
using System.Text;

namespace Lorlaren.Business
{
    /// <summary>
    /// Contains para validação da regras de negócio da Venda
    /// </summary>
    public static class VendaBll
    {
        /// <summary>
        /// Validar as regras de negócio da Venda
        /// </summary>
        /// <param name="venda">Venda a ser validada</param>
        /// <param name="antes">Venda antes da alteração para comparar</param>
        /// <param name="resposta">Mensagem de aviso do motivo da invalidação</param>
        /// <returns>Retorna se uma instância da Venda é válida</returns>
        public static bool Validar(this Venda venda, Venda antes, ref String resposta)
        {
            try
            {
                venda.Validar(antes);

                return true;
            }
            catch (Exception ex)
            {
                Funcoes.GravarLog(ex);
                // Any exception, not only a broken rule, ends here; its message goes to resposta
                // and the result is false.
                resposta = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Validar as regras de negócio da Venda
        /// </summary>
        /// <param name="venda">Venda a ser validada</param>
        /// <param name="antes">Venda antes da alteração para comparar</param>
        public static void Validar(this Venda venda, Venda antes)
        {
            try
            {
                StringBuilder sb = new StringBuilder();

                // Only stored sales (Id > 0) are checked against a previous state; new sales skip
                // the transition rules.
                if (venda.Id > 0)
                {
                    // If the caller passes no previous state, it is loaded on a separate
                    // connection. If nothing is found, antes stays null and the transition checks
                    // below are skipped.
                    if (antes == null)
                    {
                        using (Conexao c = new Conexao())
                            antes = new VendaDal(c).Carregar(new Empresa() { Id = venda.IdEmpresa }, venda.Id, CargaBusca.Simples);
                    }

                    if (antes != null)
                    {
                        // A stored VENDA cannot become an ORÇAMENTO, and once it is Faturado it
                        // cannot be changed at all.
                        if (antes.IsVenda)
                        {
                            if (venda.IsOrcamento)
                                sb.AppendLine("Não é possível transformar uma VENDA em ORÇAMENTO");

                            if (antes.Status == StatusVenda.Faturado)
                                sb.AppendLine("Não é possível alterar uma venda faturada");
                        }

                        if (antes.IsFiscal && !venda.IsFiscal)
                            sb.AppendLine("Não é permitido voltar a venda de PROGRAMADO para NÃO PROGRAMADO.");
                    }
                }

                if (venda.IdEmpresa == 0)
                    sb.AppendLine("O ID interno da empresa não foi preenchido. Contate o adminstrador do sistema");

                // The active check runs only when a client is present, so a missing client gives a
                // single message.
                if (venda.Cliente == null || venda.Cliente.Id == 0)
                    sb.AppendLine("O cliente é obrigatório");
                else if (!venda.Cliente.IsAtivo)
                    sb.AppendLine("O cliente selecionado não está ativo");

                if (venda.FormaCobranca == null || venda.FormaCobranca.Id == 0)
                    sb.AppendLine("A forma de cobrança é obrigatória");

                if (venda.CondicaoPagamento == null || venda.CondicaoPagamento.Id == 0)
                    sb.AppendLine("A condição de pagamento é obrigatória");

                if (!venda.Vendedores.Any())
                    sb.AppendLine("Informe ao menos um vendedor");

                // The null checks keep this rule from throwing when the charge form or client is
                // missing, since those cases were already reported above. It applies only to sales
                // (not quotes) whose charge form is not à vista and whose client is the configured
                // consumer client.
                if (venda.IsVenda && venda.FormaCobranca != null && !venda.FormaCobranca.IsAVista && venda.Cliente != null && venda.Cliente.Id == Configuracao.Current.ConfiguracaoVenda.ClienteConsumidor.Id)
                    sb.AppendLine("Não é possível vender à prazo para o cliente consumidor");

                if (!venda.Itens.Any())
                    sb.AppendLine("Informe ao menos um ítem");

                if (venda.IsOrcamento)
                {
                    if (!venda.ValidadeOrcamento.HasValue)
                        sb.AppendLine("O orçamento deve ter validade");
                }

                if (!venda.Faturas.Any())
                    sb.AppendLine("As faturas não foram definidas");

                // Each commissioned person is reloaded from the database and replaces the object
                // on the sale, so validation has a side effect. Pessoa must already be set with an
                // Id.
                foreach (VendaComissionado comissionado in venda.Comissionados)
                {
                    using (var conn = new Conexao())
                        comissionado.Pessoa = new PessoaDal(conn).Carregar(comissionado.Pessoa.Id, CargaBusca.Simples);

                    if (!comissionado.Pessoa.IsRepresentante && !comissionado.Pessoa.IsVendedor)
                        sb.AppendLine("O comissionado " + comissionado.Pessoa.RazaoSocial + " não está cadastrado como VENDEDOR ou REPRESENTANTE");
                }

                if (venda.ClienteEndereco == null || venda.ClienteEndereco.Id == 0)
                    sb.AppendLine("Selecione o endereço do cliente");
                else
                {
                    // The selected address is replaced with its fully loaded copy, which callers
                    // then see on the sale.
                    using (var conn = new Conexao())
                        venda.ClienteEndereco = new PessoaEnderecoDal(conn).Carregar(venda.ClienteEndereco.Id, CargaBusca.Completa);
                }

                // Messages are joined by line breaks, and Trim drops the last one. For example, a
                // missing client and no items give a two-line message.
                string msg = sb.ToString().Trim();

                if (!msg.IsNull())
                    throw new ArgumentException(msg);
            }
            catch (Exception ex)
            {
                Funcoes.GravarLog(ex);
                // The exception is logged and then rethrown with its stack trace unchanged.
                throw;
            }
        }

        /// <summary>
        /// Saves the sale with its items, instalments and commissioned people in one transaction.
        /// The sale is validated against its stored copy first. Items, instalments and commissioned
        /// people no longer in the lists are deleted, and every item is saved again so its stock
        /// reservation follows it. Returns the sale.
        /// </summary>
        public static Venda Salvar(Venda venda)
        {
            using (Conexao conexao = new Conexao())
            {
                // The stored copy is read before the transaction starts. For an existing sale,
                // Validar gets a non-null antes and does not load it again.
                Venda antes = venda.Id > 0 ? new VendaDal(conexao).Carregar(venda.IdEmpresa, venda.Id) : null;
                venda.Validar(antes);

                // The transaction starts only after validation passes, so a broken rule writes
                // nothing.
                conexao.StartTransaction();
                new VendaDal(conexao).Salvar(venda);
                // Only a stored sale can have orphans. Items are matched by their own Id, but
                // commissioned people are matched by person Id.
                if (antes != null)
                {
                    foreach (var item in new VendaItemDal(conexao).Listar(venda: venda).Where(i => !venda.Itens.Exists(n => n.Id == i.Id)))
                        VendaItemBll.Excluir(item, conexao);
                    foreach (var fatura in new VendaFaturaDal(conexao).Listar(venda).Where(f => !venda.Faturas.Exists(n => n.Id == f.Id)))
                        new VendaFaturaDal(conexao).Excluir(fatura.Id);
                    foreach (var comissionado in new VendaComissionadosDal(conexao).Listar(venda).Where(c => !venda.Comissionados.Exists(n => n.Pessoa.Id == c.Pessoa.Id)))
                        new VendaComissionadosDal(conexao).Excluir(venda, comissionado.Pessoa);
                }
                // Every remaining item is saved again, even if unchanged. Each item and instalment
                // is linked back to this sale first.
                foreach (var item in venda.Itens)
                {
                    item.Venda = venda;
                    VendaItemBll.Salvar(item, venda, conexao, true);
                }
                foreach (var fatura in venda.Faturas)
                {
                    fatura.Venda = venda;
                    new VendaFaturaDal(conexao).Salvar(fatura);
                }
                foreach (var comissionado in venda.Comissionados)
                {
                    comissionado.Venda = venda;
                    new VendaComissionadosDal(conexao).Salvar(comissionado);
                }
                // This is reached only if every write succeeded.
                conexao.Commit();
            }
            return venda;
        }

        /// <summary>
        /// Cancelar venda pendente
        /// </summary>
        /// <param name="venda">Venda a ser cancelada</param>
        /// <param name="conexao">Conexão corrente em transação</param>
        public static void Cancelar(Venda venda, Conexao conexao)
        {
            // The caller owns the transaction, so the item changes and the status change commit or
            // roll back with the caller's other work.
            if (conexao == null || !conexao.InTransaction)
                throw new ArgumentException("A conexão deve estar aberta e transacionando");

            if (!venda.IsPendente)
                throw new ArgumentException("Não é possível cancelar uma venda que não esteja pendente");

            // Both checks run before any write, so a rejected cancellation changes nothing.
            if (venda.IsRetirado)
                throw new ArgumentException("Não é possível cancelar uma venda que já tenha retirada");

            if (venda.IsVenda)
            {
                VendaItemDal vendaItemDal = new VendaItemDal(conexao);
                // `Deposito?.Id > 0` is false when Deposito is null, so only items tied to a
                // deposit are released.
                VendaItem[] itens = vendaItemDal.Listar(venda: venda).Where(i => i.Deposito?.Id > 0).ToArray();

                foreach (VendaItem item in itens)
                {
                    // Each item is turned back into an order that has not been withdrawn, with no
                    // deposit or lot, and is saved with the flag false.
                    item.Produto = new ProdutoDal(conexao).Carregar(item.Produto.Id, CargaBusca.Simples);
                    item.IsRetirada = false;
                    item.Encomenda = true;
                    item.Deposito = null;
                    item.Lote = string.Empty;
                    VendaItemBll.Salvar(item, venda, conexao, false);
                }
            }

            // Only the status column is changed here; the sale is not saved in full.
            new VendaDal(conexao).AlterarStatus(venda.IdEmpresa, venda.Id, StatusVenda.Cancelado);
        }

        /// <summary>
        /// Calcular faturas da venda
        /// </summary>
        /// <param name="venda">Venda a ser calculadas as faturas</param>
        /// <param name="conexao">Conexão corrente</param>
        public static void CalcularFaturas(Venda venda, Conexao conexao)
        {
            // Condition and charge form are reloaded by Id, so both must be set on the sale.
            CondicaoPagamento condicao = new CondicaoPagamentoDal(conexao).Carregar(venda.CondicaoPagamento.Id);
            FormaCobranca formaCobranca = new FormaCobrancaDal(conexao).Carregar(venda.FormaCobranca.Id);

            decimal TotalVenda = Funcoes.Arredondar(venda.Total, 2);

            //Calcular parcelas
            string[] dias = condicao.Parcelas.Split(new char[] { '.' });

            // Any existing instalments are discarded. Id 0 marks each new one as not yet stored.
            venda.Faturas = new System.Collections.Generic.List<VendaFatura>(); //Lista de faturas criadas

            foreach (string dia in dias)
            {
                VendaFatura fatura = new VendaFatura()
                {
                    Id = 0,
                    Venda = venda,
                    FormaCobranca = formaCobranca,
                    Vencimento = DateTime.Today.AddDays(int.Parse(dia)),
                    Parcela = (short)(venda.Faturas.Count + 1),
                    Valor = Funcoes.Arredondar(TotalVenda / dias.Length, 2) //Distribuir valores entre todas parcelas
                };

                venda.Faturas.Add(fatura);
            }

            //Ajusta valores para a soma de parcelas bater com o valor da venda
            if (venda.Faturas.Any())
            {
                // Rounding each share can leave the sum short or over. For example, a total of
                // 100.00 in 3 parts gives 33.33 ×3 = 99.99, so the last one gets +0.01 and becomes
                // 33.34.
                decimal dif = TotalVenda - venda.Faturas.Sum(p => p.Valor);
                venda.Faturas.Last().Valor += dif;
            }
        }
    }
}
