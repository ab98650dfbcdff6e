/*
 * Business rules for delivery runs (RomaneioEntrega): validating a run and its items, saving and
 * deleting a run together with its items, and building fiscal documents (Dfe) from the run's
 * items. Salvar, Excluir and both generation methods require a Conexao that is already in a
 * transaction, so all their writes share the caller's transaction. Validar collects every
 * run-level error first and checks items only after those pass. Item checks are delegated to
 * RomaneioEntregaItemBll, and their messages are prefixed with the sale, customer and product ids.
 * The generation methods change the run's items in place by reloading their sales and units of
 * measure, and they advance a DfeNumeracao counter once for each document they save.
 */
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Lorlaren.Business
{
    public static class RomaneioEntregaBll
    {
        /// <summary>
        /// Realiza uma validação
        /// </summary>
        /// <param name="resposta">resposta da validação</param>
        public static bool Validar(this RomaneioEntrega romaneio, Conexao conexao, ref string resposta)
        {
            try
            {
                // The catch turns any exception from the throwing overload into false, not only
                // the ArgumentException it raises for broken rules. The message goes into
                // resposta, which is left untouched on success.
                Validar(romaneio, conexao);
                return true;
            }
            catch (Exception ex)
            {
                resposta = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Realiza uma validação
        /// </summary>
        public static void Validar(this RomaneioEntrega romaneio, Conexao conexao)
        {
            var sb = new StringBuilder();
            // Only a run that is still Programado may be changed, so a run in any later status
            // fails here.
            if (romaneio.Status != RomaneioStatus.Programado)
                sb.AppendLine($"Não é possível alterar um romaneio com status \"{romaneio.Status}\"");
            // Only the date parts are compared, so a forecast of today passes even when its time
            // has already gone by.
            if (romaneio.Previsao.Date < DateTime.Today)
                sb.AppendLine($"A data de previsão não pode ser inferior a hoje");
            if (!romaneio.Itens.Any())
                sb.AppendLine("O romaneio deve ter ao menos um item");

            // Items are checked only when the run-level rules pass, so a locked, late or empty run
            // reports only its own errors and causes no per-item database reads.
            if (sb.Length == 0)
            {
                // The same resposta is shared by every item. It is overwritten on each failure and
                // read right after that failure, so each item block shows its own message.
                var resposta = string.Empty;
                foreach (var i in romaneio.Itens)
                    if (!RomaneioEntregaItemBll.Validar(i, conexao, ref resposta))
                        sb.AppendLine($"#Venda-Item: {i.VendaItem.Id:N0} #Venda: {i.VendaItem.Venda.Id:N0} #Cliente: {i.VendaItem.Venda.Cliente.Id:N0} " +
                            $"#Produto:{i.VendaItem.Produto.Id:N0}{Environment.NewLine}{resposta}{Environment.NewLine}---");
            }

            // All collected messages become a single exception, with the trailing line break
            // trimmed.
            if (sb.Length > 0)
                throw new ArgumentException(sb.ToString().Trim());
        }

        /// <summary>
        /// Salva o romaneio
        /// </summary>
        public static void Salvar(RomaneioEntrega romaneio, Conexao conexao)
        {
            // This is the transaction precondition shared by every writing method here. No
            // validation is done by Salvar itself.
            if (conexao == null || !conexao.InTransaction)
                throw new ArgumentException("A conexão deve estar aberta e transacionando");

            //Remove os itens apagados do romaneio
            if (romaneio?.Id > 0)
            {
                // Stored items are compared with the in-memory list by Id, and stored items with
                // no match are deleted. New items have no stored match and are not affected. A run
                // that is null or has Id 0 skips this step.
                var itensdel = new RomaneioEntregaItemDal(conexao).Listar(romaneio).Where(a => !romaneio.Itens.Exists(d => d.Id == a.Id));
                foreach (var i in itensdel)
                    new RomaneioEntregaItemDal(conexao).Excluir(i.Id);
            }

            // The run is saved before its items, and each item is pointed at this run instance
            // before the item is saved.
            new RomaneioEntregaDal(conexao).Salvar(romaneio);
            foreach (var i in romaneio.Itens)
            {
                i.Romaneio = romaneio;
                new RomaneioEntregaItemDal(conexao).Salvar(i);
            }
        }

        /// <summary>
        /// Exclui o romaneio
        /// </summary>
        public static void Excluir(long id, Conexao conexao)
        {
            if (conexao == null || !conexao.InTransaction)
                throw new ArgumentException("A conexão deve estar aberta e transacionando");

            // The status check uses the stored record, not a copy held by the caller.
            var romaneio = new RomaneioEntregaDal(conexao).Carregar(id);

            if (romaneio.Status != RomaneioStatus.Programado)
                throw new ArgumentException($"Não é possível excluir um romaneio com status \"{romaneio.Status}\"");

            // Items are loaded from storage and deleted before the run itself, so no stored item
            // is left referring to the deleted run.
            romaneio.Itens = new RomaneioEntregaItemDal(conexao).Listar(romaneio);
            foreach (var i in romaneio.Itens)
                new RomaneioEntregaItemDal(conexao).Excluir(i.Id);

            new RomaneioEntregaDal(conexao).Excluir(romaneio.Id);
        }

        /// <summary>
        /// Gera as DFEs de transferência para todos os itens do romaneio de acordo com o depósito do item em outra empresa
        /// </summary>
        public static void GerarDfesTransferencia(RomaneioEntrega romaneio, Conexao conexao)
        {
            if (conexao == null || !conexao.InTransaction)
                throw new ArgumentException("A conexão deve estar aberta e transacionando");

            // A run already flagged with IsDfesGerados is rejected before anything is written.
            if (romaneio.IsDfesGerados)
                throw new ArgumentException("Os DFes desse romaneio já foram gerados");

            // Only items whose source deposit belongs to another company need a transfer. For
            // example, in a run of company 1 with items in deposit A (company 1) and deposits B
            // and C (company 2), documents are built only for B and C.
            var itens = romaneio.Itens.Where(i => i.VendaItem.Deposito.IdEmpresa != romaneio.IdEmpresa).ToList();

            var depositos = new List<Deposito>();
            // Each distinct deposit is loaded once, and its IdEmpresa decides the issuer company
            // and the numbering used.
            foreach (var id in itens.Select(i => i.VendaItem.Deposito.Id).Distinct())
                depositos.Add(new DepositoDal(conexao).Carregar(id));

            // One transfer invoice is built per source deposit. It is issued by the deposit's
            // company, with that company's numbering, and addressed to the run's company's own
            // person record.
            foreach (var deposito in depositos)
            {
                // Numbering is loaded for each deposit because the issuer company can differ from
                // one deposit to the next.
                var numero = DfeNumeracaoBll.Carregar(deposito.IdEmpresa, DfeModelo.NFe, conexao);
                var empresa = new EmpresaDal(conexao).Carregar(romaneio.IdEmpresa);
                var destinatario = new PessoaDal(conexao).Carregar(empresa.PessoaEmpresa.Id, CargaBusca.Completa | CargaBusca.Completa);

                var dfe = DfeBll.Novo(deposito.IdEmpresa, propria: true);
                dfe.Modelo = DfeModelo.NFe;
                dfe.Serie = numero.Serie;
                dfe.NaturezaOperacao =  Configuracao.Current.ConfiguracaoDfe.NaturezaOperacaoTransferencia;
                dfe.Destinatario = destinatario;
                dfe.InformacoesComplementares = $"Referênte ao Romaneio de Entrega número {romaneio.Id}";
                dfe.IsConsumidorFinal = false;
                dfe.PresencaComprador = DfePresencaComprador.Presencial;
                dfe.DadosTransporte = new DfeTransporte() { Dfe = dfe, Modalidade = DfeModalidadeFrete.SemOcorrenciaTransporte };

                // This loop walks all run items, but deposits of the run's own company never
                // appear in depositos, so only items from other companies' deposits match.
                foreach (var i in romaneio.Itens.Where(i => i.VendaItem.Deposito.Id == deposito.Id))
                {
                    // The sale is reloaded to read IsFiscal, and items of non-fiscal sales are
                    // left out of the transfer.
                    i.VendaItem.Venda = new VendaDal(conexao).Carregar(i.VendaItem.Venda.IdEmpresa, i.VendaItem.Venda.Id);
                    if (i.VendaItem.Venda.IsFiscal)
                    {
                        i.VendaItem.Produto.UnidadeMedida = new UnidadeMedidaDal(conexao).Carregar(i.VendaItem.Produto.UnidadeMedida.Id);
                        var item = DfeItemBll.Novo(dfe, i.VendaItem.Produto);
                        item.Quantidade = i.Quantidade;
                        // A transfer is valued at cost: CustoMedio when it is positive, otherwise
                        // CustoFinal. For example, CustoMedio 0 and CustoFinal 12.50 give 12.50.
                        item.ValorUnitario = i.VendaItem.Produto.CustoMedio > 0 ? i.VendaItem.Produto.CustoMedio : i.VendaItem.Produto.CustoFinal;
                        if (i.VendaItem.Lote.IsNotNull())
                            item.ProdutoAdicionais = "Lote " + i.VendaItem.Lote;
                        // A missing tax table aborts the whole generation, with a message naming
                        // the product, company, nature, state, regime and contributor type.
                        var tabelafiscalitem = TabelaFiscalItemBll.GetTabelaFiscalByDfeItem(item, conexao);
                        if (tabelafiscalitem == null)
                            throw new ArgumentException($"Não encontrou uma tabela fiscal para o produto \"{item.Produto.Id}\" " +
                                $"na empresa \"{item.Dfe.IdEmpresa}\" com a natureza \"{item.Dfe.NaturezaOperacao.Id}\" " +
                                $"para a UF \"{item.Dfe.PessoaProxy.EnderecoPrincipal.Endereco.Cidade.Uf}\" no regime \"{item.Dfe.PessoaProxy.RegimeTributario}\" " +
                                $"e com o tipo de contribunte {item.Dfe.PessoaProxy.ContribuinteIcms}");
                        DfeItemBll.CalcularImpostosItem(item, "Produto", tabelafiscalitem);
                        dfe.Itens.Add(item);
                    }
                }

                // A deposit whose items all come from non-fiscal sales produces no document and
                // uses up no number.
                if (dfe.Itens.Any())
                {
                    // The number is incremented only when a document is saved, and the counter is
                    // saved straight after that deposit's document.
                    numero.Numero++;
                    dfe.Numero = numero.Numero;
                    DfeBll.CalcularTotais(dfe);
                    DfeCobrancaBll.CalcularCobranca(dfe);
                    DfeBll.Validar(dfe, conexao, true);
                    DfeBll.Salvar(dfe, conexao);
                    new DfeNumeracaoDal(conexao).Salvar(numero);
                }
            }
        }

        /// <summary>
        /// Gera os DFes de venda de saída através do romaneio de entrega
        /// </summary>
        /// <param name="IdEmpresa">Identificação da empresa que será realizado o faturamento</param>
        public static void GerarDfesVenda(RomaneioEntrega romaneio, int IdEmpresa, Conexao conexao, DfeModelo modelo = DfeModelo.NFe)
        {
            if (conexao == null || !conexao.InTransaction)
                throw new ArgumentException("A conexão deve estar aberta e transacionando");

            // One document is built per distinct customer, and the list keeps the first Pessoa
            // seen for each Id.
            var clientes = new List<Pessoa>();

            if (romaneio.IsDfesGerados)
                throw new ArgumentException("Os DFes desse romaneio já foram gerados");

            foreach (var item in romaneio.Itens)
            {
                // The sale must be reloaded to know its customer. The reloaded Venda replaces the
                // item's reference and is later used to group items by customer.
                item.VendaItem.Venda = new VendaDal(conexao).Carregar(item.VendaItem.Venda.IdEmpresa, item.VendaItem.Venda.Id);
                if (!clientes.Exists(p => p.Id == item.VendaItem.Venda.Cliente.Id))
                    clientes.Add(item.VendaItem.Venda.Cliente);
            }

            // All sale documents share one issuer company, so a single numbering is loaded,
            // incremented for each saved document, and saved once after the loop.
            var numero = DfeNumeracaoBll.Carregar(IdEmpresa, modelo, conexao);

            foreach (var pessoa in clientes)
            {
                var dfe = DfeBll.Novo(IdEmpresa, propria: true);
                dfe.Modelo = modelo;
                dfe.Serie = numero.Serie;
                dfe.Destinatario = new PessoaDal(conexao).Carregar(pessoa.Id, CargaBusca.Completa | CargaBusca.Completa);
                dfe.InformacoesComplementares = $"Referênte ao Romaneio de Entrega número {romaneio.Id}";

                // A separate delivery address is set only when the customer has one that differs
                // from the main address. For example, main 10 and delivery 10 give none, while
                // main 10 and delivery 11 give one.
                if (dfe.Destinatario.EnderecoEntrega?.Id > 0 && dfe.Destinatario.EnderecoEntrega?.Id != dfe.Destinatario.EnderecoPrincipal?.Id)
                {
                    // The state registration is filled only for ICMS contributors and is empty
                    // otherwise. The phone is the customer's first listed number, or empty if
                    // there is none.
                    dfe.EnderecoEntrega = new DfeEndereco
                    {
                        Dfe = dfe,
                        Cnpj = dfe.Destinatario.Cnpj.OnlyNumber(),
                        InscricaoEstadual = dfe.Destinatario.ContribuinteIcms == ContribuinteIcms.Contribuinte ? dfe.Destinatario.InscricaoEstadual.OnlyNumber() : string.Empty,
                        RazaoSocial = dfe.Destinatario.RazaoSocial.Trim(),
                        Email = dfe.Destinatario.Email.Trim(),
                        Telefone = dfe.Destinatario.Telefones.FirstOrDefault()?.Numero ?? string.Empty,
                        Endereco = dfe.Destinatario.EnderecoEntrega.Endereco
                    };
                }

                dfe.DadosTransporte = new DfeTransporte() { Dfe = dfe, Modalidade = DfeModalidadeFrete.SemOcorrenciaTransporte };

                // Every item of this customer is included, without the IsFiscal filter used for
                // transfers.
                foreach (var i in romaneio.Itens.Where(i => i.VendaItem.Venda.Cliente.Id == pessoa.Id))
                {
                    i.VendaItem.Produto.UnidadeMedida = new UnidadeMedidaDal(conexao).Carregar(i.VendaItem.Produto.UnidadeMedida.Id);
                    var item = DfeItemBll.Novo(dfe, i.VendaItem.Produto);
                    item.Quantidade = i.Quantidade;
                    // Sale documents price items at the sale's unit total, not at cost as
                    // transfers do.
                    item.ValorUnitario = i.VendaItem.TotalUnitario;
                    if (i.VendaItem.Lote.IsNotNull())
                        item.ProdutoAdicionais = "Lote " + i.VendaItem.Lote;
                    var tabelafiscalitem = TabelaFiscalItemBll.GetTabelaFiscalByDfeItem(item, conexao);
                    if (tabelafiscalitem == null)
                        throw new ArgumentException($"Não encontrou uma tabela fiscal para o produto \"{item.Produto.Id}\" " +
                            $"na empresa \"{item.Dfe.IdEmpresa}\" com a natureza \"{item.Dfe.NaturezaOperacao.Id}\" " +
                            $"para a UF \"{item.Dfe.PessoaProxy.EnderecoPrincipal.Endereco.Cidade.Uf}\" no regime \"{item.Dfe.PessoaProxy.RegimeTributario}\" " +
                            $"e com o tipo de contribunte {item.Dfe.PessoaProxy.ContribuinteIcms}");
                    DfeItemBll.CalcularImpostosItem(item, "Produto", tabelafiscalitem);
                    dfe.Itens.Add(item);
                }

                if (dfe.Itens.Any())
                {
                    numero.Numero++;
                    dfe.Numero = numero.Numero;
                    DfeBll.CalcularTotais(dfe);
                    DfeCobrancaBll.CalcularCobranca(dfe);
                    DfeBll.Validar(dfe, conexao, true);
                    DfeBll.Salvar(dfe, conexao);
                    // Each saved sale document is linked to the run, which the transfer path does
                    // not do.
                    new DfeDal(conexao).LinkarRomaneio(dfe, romaneio);
                }
            }
            // The counter is saved even when no document was issued, in which case its number is
            // unchanged.
            new DfeNumeracaoDal(conexao).Salvar(numero);
        }
    }
}
