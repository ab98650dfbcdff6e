using Lorlaren.Core.Model;
using Lorlaren.Core.Dal;
using Lorlaren.Tools;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Lorlaren.Business
{
    public static class FaturaBaixaBll
    {
        #region[ Validar ]

        /// <summary>
        /// Verifica se a baixa pode ser salva
        /// </summary>
        /// <param name="resposta">Resposta da validação</param>
        /// <returns>Retorna True se pode ser salva</returns>
        public static bool Validar(this FaturaBaixa baixa, ref String resposta)
        {
            try
            {
                // Any exception, not only validation failures, is turned into false with its
                // message. resposta is left untouched on success.
                baixa.Validar();
                return true;
            }
            catch (Exception ex)
            {
                resposta = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Valida a baixa para ver se pode ser salva
        /// </summary>
        /// <param name="baixa">Baixa</param>
        public static void Validar(this FaturaBaixa baixa)
        {
            StringBuilder resposta = new StringBuilder();

            if (!baixa.Fatura.IsAtivo)
                resposta.AppendLine("Não é possível lançar uma baixa para uma fatura que não esteja ativa");

            if (baixa.Fatura.Baixado)
                resposta.AppendLine("Não é possível lançar uma baixa para uma que já esteja baixada");

            if (baixa.Valor <= 0)
                resposta.AppendLine("O valor da baixa deve ser maior que zero");

            // At least one linked movement must have a positive Id.
            if (!(baixa.ContaMovimentacao?.Id > 0)
                && !(baixa.AdquirenteMovimentacao?.Id > 0)
                && !(baixa.Cheque?.Id > 0)
                && !(baixa.PessoaCredito?.Id > 0))
                resposta.AppendLine("A baixa deve estar ligada à uma movimentação (conta/caixa, adquirente de cartões, cheque ou créditos)");

            // All failures are gathered so the caller sees every message at once in a single
            // ArgumentException.
            String msg = resposta.ToString().Trim();
            if (!msg.IsNull())
                throw new ArgumentException(msg);

        }
        #endregion

        #region [ Salvar ]

        /// <summary>
        /// Salva a baixa no banco de dados e atualiza a fatura
        /// </summary>
        public static void Salvar(FaturaBaixa baixa, Conexao conexao)
        {
            if (conexao == null || !conexao.InTransaction)
                throw new ArgumentException("A conexão deve estar aberta e transacionando");

            //Carrega a fatura para atualizar a baixa
            baixa.Fatura = new FaturaDal(conexao).Carregar(baixa.Fatura.Id);
            baixa.Validar();

            baixa.Fatura.ValorBaixado += baixa.Valor;
            // ValorAberto is read after the increment, so it reflects this baixa.
            baixa.Fatura.Baixado = baixa.Fatura.ValorAberto <= 0;
            if (baixa.Fatura.Baixado)
                baixa.Fatura.Baixa = baixa.DataHora;

            new FaturaDal(conexao).AlterarDadosBaixa(baixa.Fatura);
            // This check runs after AlterarDadosBaixa has written the new total. The throw relies
            // on the caller rolling back the transaction to undo that write.
            if (baixa.Fatura.ValorBaixado > baixa.Fatura.ValorLiquido)
                throw new ArgumentException("O valor baixado da fatura deve ser igual ou menor do que o valor líquido (valor + juros - desconto)");

            new FaturaBaixaDal(conexao).Salvar(baixa);

            if (baixa.Fatura.IsDescontado)
            {
                //Lança tarifa de desconto de boleto se for recebimento de conta e a baixa for em uma conta
                if (baixa.ContaMovimentacao?.Id > 0)
                {
                    // For a discounted bill, the original account movement is marked as a
                    // reversal. Then a conciliated copy with the opposite sign is posted to the
                    // discounted-bill plan, so a 150 baixa posts -150.
                    ContaMovimentacao conta = new ContaMovimentacaoDal(conexao).Carregar(baixa.ContaMovimentacao.Id);
                    conta.TipoMovimentacao = TipoMovimentacaoConta.Desconto;
                    ContaMovimentacaoBll.Salvar(conta, conexao);
                    ContaMovimentacaoBll.Salvar(new ContaMovimentacao(conta, true)
                    {
                        PlanoConta = Configuracao.Current.ConfiguracaoFinanceiro.PlanoContasBoletoDescontado,
                        IsConciliado = true,
                        Valor = -baixa.Valor,
                        Observacao = $"Estorno boleto descontado anteriormente Docto. \"{baixa.Fatura.Documento}\" Id. {baixa.Fatura.Id}",
                        TipoMovimentacao = TipoMovimentacaoConta.Desconto
                    }, conexao);
                }
            }

            // Commissions are posted only after the baixa and the fatura totals are stored.
            GerarComissao(baixa, conexao);
        }

        private static DateTimeOffset ObterDataHoraComissao(FaturaBaixa baixa, PessoaCredito credito, Conexao conexao)
        {
            // Only the first linked kind with an Id is consulted, in the order conta, adquirente,
            // crédito. If that record is not found, it falls back to the baixa's own date without
            // trying the others.
            if (baixa.ContaMovimentacao?.Id > 0)
            {
                ContaMovimentacao conta = new ContaMovimentacaoDal(conexao).Carregar(baixa.ContaMovimentacao.Id);
                if (conta != null)
                    return conta.DataHora;
            }
            else if (baixa.AdquirenteMovimentacao?.Id > 0)
            {
                AdquirenteMovimentacao adq = new AdquirenteMovimentacaoDal(conexao).Carregar(baixa.AdquirenteMovimentacao.Id);
                if (adq != null)
                    return adq.DataHora;
            }
            else if (baixa.PessoaCredito?.Id > 0)
            {
                // Reuses the credit already loaded by GerarComissao to avoid a second read.
                credito = credito ?? new PessoaCreditoDal(conexao).Carregar(baixa.PessoaCredito.Id);
                if (credito != null)
                    return credito.DataHora;
            }

            return baixa.DataHora;
        }

        private static void GerarComissao(FaturaBaixa baixa, Conexao conexao)
        {
            PessoaCredito credito = null;

            if (baixa.PessoaCredito?.Id > 0)
                credito = new PessoaCreditoDal(conexao).Carregar(baixa.PessoaCredito.Id);

            //Carrega o nome do pagador porque em devoluções não é preenchido na fatura
            if (credito?.Id > 0 || !baixa.Fatura.IsDescontado)
            {
                if (baixa.Fatura.Pessoa.RazaoSocial.IsNull())
                    baixa.Fatura.Pessoa = new PessoaDal(conexao).Carregar(baixa.Fatura.Pessoa.Id);
            }

            var dataHora = ObterDataHoraComissao(baixa, credito, conexao);
            var comissionados = new FaturaComissaoDal(conexao).Listar(baixa.Fatura);

            foreach (var item in comissionados)
            {
                //Não calcula se for cheque ou boleto ou duplicata... Tais itens terão de ser estornados manualmente caso seja necessário
                if (baixa.Fatura.IsDescontado || baixa.Fatura.IsProtestado)
                    continue;

                PessoaComissaoBll.Salvar(new PessoaComissao
                {
                    Pessoa = item.Pessoa,
                    Fatura = baixa.Fatura,
                    DataHora = dataHora,
                    Origem = "Baixa de fatura",
                    Descricao = $"Cliente: {baixa.Fatura.Pessoa.RazaoSocial} (Id.: {baixa.Fatura.Pessoa.Id}) Documento: {baixa.Fatura.Documento}",
                    Valor = Funcoes.Arredondar((item.ParticipacaoPorcentagem / 100) * (item.ComissaoPorcentagem / 100) * baixa.Valor)
                }, conexao);
            }
        }

        public static void Excluir(long id, Lorlaren.Core.Dal.Conexao conexao)
        {
            if (conexao == null || !conexao.InTransaction)
                throw new ArgumentException("A conexão deve estar aberta e transacionando");

            FaturaBaixa baixa = new FaturaBaixaDal(conexao).Carregar(id);

            //Carrega a fatura para atualizar a baixa
            baixa.Fatura = new FaturaDal(conexao).Carregar(baixa.Fatura.Id);
            baixa.Fatura = new FaturaDal(conexao).Carregar(baixa.Fatura.Id, CargaBusca.Completa);

            // The reversal does not revalidate. It subtracts the stored value and recomputes the
            // flag from what remains open.
            baixa.Fatura.ValorBaixado -= baixa.Valor;
            baixa.Fatura.Baixado = baixa.Fatura.ValorAberto <= 0;
            // The settlement date is cleared on every exclusion, even if the fatura remains fully
            // settled.
            baixa.Fatura.Baixa = null;

            new FaturaDal(conexao).AlterarDadosBaixa(baixa.Fatura);

            if (!baixa.Fatura.IsDescontado && !baixa.Fatura.IsProtestado)
            {
                //Carrega o nome do pagador porque em devoluções não é preenchido na fatura
                if (baixa.Fatura.Pessoa.RazaoSocial.IsNull())
                    baixa.Fatura.Pessoa = new PessoaDal(conexao).Carregar(baixa.Fatura.Pessoa.Id);

                var dataHora = ObterDataHoraComissao(baixa, null, conexao);
                var comissionados = new FaturaComissaoDal(conexao).Listar(baixa.Fatura);

                foreach (var item in comissionados)
                {
                    PessoaComissaoBll.Salvar(new PessoaComissao
                    {
                        Pessoa = item.Pessoa,
                        Fatura = baixa.Fatura,
                        DataHora = dataHora,
                        Origem = "Estorno - Baixa de fatura",
                        Descricao = $"Cliente: {baixa.Fatura.Pessoa.RazaoSocial} (Id.: {baixa.Fatura.Pessoa.Id}) Documento: {baixa.Fatura.Documento}",
                        Valor = -Funcoes.Arredondar((item.ParticipacaoPorcentagem / 100) * (item.ComissaoPorcentagem / 100) * baixa.Valor)
                    }, conexao);
                }
            }

            // The baixa record is removed last, after the fatura totals and commissions have been
            // reversed.
            new FaturaBaixaDal(conexao).Excluir(baixa.Id);
        }

        /// <summary>
        /// Estorna uma baixa e exclui a movimentação vinculada
        /// </summary>
        /// <param name="baixa">Baixa a ser estornada</param>
        /// <param name="conexao">Conexão ativa e transacionando</param>
        public static void Estornar(FaturaBaixa baixa, Conexao conexao)
        {
            if (conexao == null || !conexao.InTransaction)
                throw new ArgumentException("A conexão deve estar aberta e transacionando");

            if (baixa == null)
                throw new ArgumentException("Nenhuma baixa selecionada para exclusão");

            //Exclui a movimentação atrelada se existia (em fatura cancelada por exemplo pode ter q excluir a movimentação)
            if (baixa.ContaMovimentacao?.Id > 0)
            {
                ContaMovimentacaoBll.Excluir(baixa.ContaMovimentacao.Id, conexao, true);
            }

            //Exclui o cheque atrelado se existia (em fatura cancelada por exemplo pode ter q excluir o cheque)
            if (baixa.Cheque?.Id > 0)
            {
                baixa.Fatura = new FaturaDal(conexao).Carregar(baixa.Fatura.Id); //Carrega a fatura para saber se é receber ou pagar

                // The type is read from the stored fatura to decide the branch. Only the payable
                // path removes the baixa record here, before reversing the cheque's own
                // settlement.
                if (baixa.Fatura.Tipo == FaturaTipo.ContasReceber)
                    ChequeBll.Excluir(baixa.Cheque.Id, conexao);
                else
                {
                    Excluir(baixa.Id, conexao);
                    ChequeBll.EstornarBaixa(baixa.Cheque.Id, conexao, false);
                }
            }

            //Exclui a movimentação de cartão atrelada
            if (baixa.AdquirenteMovimentacao?.Id > 0)
            {
                AdquirenteMovimentacaoBll.Excluir(baixa.AdquirenteMovimentacao.Id, conexao);
            }

            //Exclui a movimentação de crédito atrelada
            if (baixa.PessoaCredito?.Id > 0)
            {
                PessoaCreditoBll.Excluir(baixa.PessoaCredito.Id, conexao);
            }
        }
        #endregion

        #region [ SalvarTransacao ]

        /// <summary>
        /// Salva as movimentações e baixa as faturas selecionadas
        /// </summary>
        /// <param name="faturas">Faturas para serem baixadas e terão rateio do valor</param>
        /// <param name="movimentacoes">Movimentações pra serem lançadas na baixas das faturas</param>
        /// <param name="conexao">Conexão da transação</param>
        /// <returns>Id da Transação de todas faturas e movimentações</returns>
        public static long SalvarTransacao(List<Fatura> faturas, List<FaturaBaixa> movimentacoes, List<ContaMovimentacaoCentroCusto> CentrosCusto, Conexao conexao)
        {
            if (conexao == null || !conexao.InTransaction)
                throw new ArgumentException("A conexão deve estar aberta e transacionando");

            // This compares against the open values the caller sent, before the faturas are
            // reloaded below.
            if (movimentacoes.Sum(v => v.ValorProxy) > faturas.Sum(f => f.ValorAberto))
                throw new ArgumentException("O valor da baixa não pode ser superior ao valor em aberto das faturas selecionadas");

            // An empty list is allowed, and then the movements get no cost centres. Otherwise the
            // percentages must total exactly 100.
            if (CentrosCusto.Any() && CentrosCusto.Sum(c => c.Porcentagem) != 100)
                throw new ArgumentException("A soma dos centros de custo deve ser 100%");

            // The first fatura decides the sign, plan, fiscal flag and payer for every movement.
            // An empty list throws here when there are no movements either.
            bool receber = faturas.First().Tipo == FaturaTipo.ContasReceber;

            for (int i = 0; i < faturas.Count; i++)
            {
                //Verifica se tem q ajustar juros e descontos
                var juros = faturas[i].Juros;
                var desconto = faturas[i].Desconto;

                //Carrega a fatura para atualizar a baixa
                faturas[i] = new FaturaDal(conexao).Carregar(faturas[i].Id);
                //Carrega o nome do pagador porque em devoluções não é preenchido na fatura
                faturas[i].Pessoa = new PessoaDal(conexao).Carregar(faturas[i].Pessoa.Id);

                if (faturas[i].Desconto != desconto || faturas[i].Juros != juros)
                {
                    //Atualiza o juros e/ou desconto da fatura
                    faturas[i].Desconto = desconto;
                    faturas[i].Juros = juros;
                    new FaturaDal(conexao).Salvar(faturas[i]);
                }
            }

            var baixas = new List<FaturaBaixa>();
            // Each movement is handled by the first kind with a positive value. A movement with
            // none is skipped and produces no baixa.
            foreach (FaturaBaixa f in movimentacoes)
            {
                //Verifica se é movimentação em dinheiro...
                if (f.ContaMovimentacao?.Valor > 0)
                {
                    f.Valor = f.ContaMovimentacao.Valor;

                    //Clona a movimentação para cada fatura selecionada
                    ContaMovimentacao mov = new ContaMovimentacao(f.ContaMovimentacao, false);
                    mov.Id = 0;
                    mov.DataHora = f.DataHoraProxy;
                    mov.Documento = f.DocumentoProxy;
                    mov.IdEmpresa = Sessao.Current.Acesso.Empresa.Id;
                    mov.IsFiscal = faturas.First().IsFiscal;
                    mov.PlanoConta = faturas.First().PlanoConta;
                    mov.Observacao = "Baixa de " + faturas.First().Tipo.GetEnumDescription() + " - " + faturas.First().Pessoa.RazaoSocial;
                    mov.Valor = receber ? f.Valor : -f.Valor;
                    mov.CentrosCusto.Clear();
                    foreach (ContaMovimentacaoCentroCusto centro in CentrosCusto)
                    {
                        mov.CentrosCusto.Add(new ContaMovimentacaoCentroCusto()
                        {
                            Movimentacao = mov,
                            CentroCusto = centro.CentroCusto,
                            Porcentagem = centro.Porcentagem
                        });
                    }

                    ContaMovimentacaoBll.Salvar(mov, conexao);
                    // The Id is copied back so CalcularBaixa propagates it to every per-fatura
                    // baixa split from this movement.
                    f.ContaMovimentacao.Id = mov.Id; //Passa o Id do movimento para ser usado na baixa e no estorno de baixa

                    baixas.Add(f);
                }
                //Verifica se é movimentação de cartão de crédito/débito...
                else if (f.AdquirenteMovimentacao?.Valor > 0)
                {
                    // Debit cards allow only a single instalment, and card payments are accepted
                    // only for receivables.
                    if (f.AdquirenteMovimentacao.Parcela > 1 && f.AdquirenteMovimentacao.Tipo == TipoMovimentacaoAdquirente.Debito)
                        throw new ArgumentException("Não é possível fazer parcelamento no débito");
                    if (!receber)
                        throw new ArgumentException("Não é possível lançar pagamento do tipo adquirente para contas a pagar");

                    //Salva a movimentação de cartão
                    f.AdquirenteMovimentacao.DataHora = f.DataHora;
                    f.AdquirenteMovimentacao.IdEmpresa = Sessao.Current.Acesso.Empresa.Id;
                    f.Valor = f.AdquirenteMovimentacao.Valor;

                    //Faz o parcelamento das movimentações de cartão
                    decimal valorParcial = 0;
                    // The last instalment absorbs the rounding remainder, so the instalments
                    // always add up to f.Valor. With two-place rounding, 100 in 3 gives 33.33,
                    // 33.33 and 34.34 - 1.00 = 33.34. A Parcela of zero or less runs no iteration
                    // and produces no baixa.
                    for (int i = 1; i <= f.AdquirenteMovimentacao.Parcela; i++)
                    {
                        AdquirenteMovimentacao novo = new AdquirenteMovimentacao(f.AdquirenteMovimentacao);
                        novo.Id = 0;
                        novo.Parcela = i;
                        novo.Valor = (f.Valor / f.AdquirenteMovimentacao.Parcela).Arredondar();
                        valorParcial += novo.Valor;

                        if (i == f.AdquirenteMovimentacao.Parcela)
                            novo.Valor += f.Valor - valorParcial;

                        novo.CentrosCusto.Clear();
                        foreach (var c in CentrosCusto)
                            novo.CentrosCusto.Add(new AdquirenteMovimentacaoCentroCusto
                            {
                                Movimentacao = novo,
                                CentroCusto = c.CentroCusto,
                                Porcentagem = c.Porcentagem
                            });

                        AdquirenteMovimentacaoBll.Salvar(novo, conexao);
                        // Each instalment becomes its own baixa, with Id reset so it is inserted
                        // as new.
                        baixas.Add(new FaturaBaixa(f) { Id = 0, AdquirenteMovimentacao = novo, Valor = novo.Valor });
                    }
                }
                //Verificaa movimentação de cheque...
                else if (f.Cheque?.Valor > 0)
                {
                    f.Valor = f.Cheque.Valor; //Seta o valor da baixa

                    // A payable can only be settled with a cheque that already exists. It is then
                    // marked as settled instead of being saved.
                    if (!receber && f.Cheque.Id == 0)
                        throw new NotImplementedException("Não é possível lançar um cheque para baixar contas a pagar");

                    if (receber)
                    {
                        f.Cheque.Id = 0;
                        //Vincula os centros de custo ao cheque
                        f.Cheque.CentrosCusto.Clear();
                        foreach (var c in CentrosCusto)
                            f.Cheque.CentrosCusto.Add(new ChequeCentroCusto
                            {
                                Cheque = f.Cheque,
                                CentroCusto = c.CentroCusto,
                                Porcentagem = c.Porcentagem
                            });

                        ChequeBll.Salvar(f.Cheque, conexao);
                    }
                    else
                        ChequeBll.Baixar(f.Cheque, null, conexao);

                    baixas.Add(f);
                }
                //Verifica se é movimentação de crédito da pessoa...
                else if (f.PessoaCredito?.Valor > 0)
                {
                    f.Valor = f.PessoaCredito.Valor;

                    f.PessoaCredito.DataHora = f.DataHora;
                    f.PessoaCredito.Tipo = faturas.First().Tipo;
                    f.PessoaCredito.Pessoa = faturas.First().Pessoa;
                    f.PessoaCredito.IdEmpresa = Sessao.Current.Acesso.Empresa.Id;

                    //Clona o registro de crédito para cada fatura selecionada
                    PessoaCredito novo = new PessoaCredito(f.PessoaCredito);
                    novo.Valor = receber ? -f.Valor : f.Valor;
                    novo.CentrosCusto.Clear();
                    foreach (var c in CentrosCusto)
                        novo.CentrosCusto.Add(new PessoaCreditoCentroCusto
                        {
                            Credito = novo,
                            CentroCusto = c.CentroCusto,
                            Porcentagem = c.Porcentagem
                        });

                    PessoaCreditoBll.Salvar(novo, conexao);
                    f.PessoaCredito.Id = novo.Id; //Passa o Id do crédito para ser usado na baixa e no estorno de baixa

                    baixas.Add(f);
                }
            }

            // A single transaction Id groups every baixa produced by this call.
            var idTransacao = new FaturaBaixaDal(conexao).GetNextTransacao();
            var baixasCalculadas = CalcularBaixa(faturas, baixas);
            foreach (FaturaBaixa b in baixasCalculadas)
            {
                b.IdTransacao = idTransacao;
                Salvar(b, conexao);
            }

            return idTransacao;
        }

        /// <summary>
        /// Calcula a baixa trazendo as faturas e a respectiva quantia da baixa.
        /// Não grava no banco de dados, apenas calcula o que será gravado
        /// </summary>
        public static List<FaturaBaixa> CalcularBaixa(List<Fatura> faturas, List<FaturaBaixa> movimentacoes)
        {
            List<FaturaBaixa> baixas = new List<FaturaBaixa>();
            foreach (FaturaBaixa mov in movimentacoes)
            {
                decimal valor = mov.Valor;
                if (valor <= 0)
                    continue;

                // Each movement pays the open faturas oldest due date first, ties broken by Id.
                // ValorBaixado is raised on the passed faturas, so the next movement sees what is
                // left. For example, with 100 and 80 open, a 150 movement gives 100 and 50, and a
                // later 40 movement gives 30. The remaining 10 is not assigned to any fatura.
                foreach (Fatura f in faturas.Where(f => f.ValorAberto > 0).OrderBy(f => f.Vencimento).ThenBy(f => f.Id).ToList())
                {
                    if (valor <= 0)
                        break;

                    var aberto = f.ValorAberto;
                    // Guards against the same fatura object appearing twice in the list, since the
                    // snapshot is filtered only once per movement.
                    if (aberto <= 0)
                        continue;

                    decimal valorBaixa = valor >= aberto ? aberto : valor;
                    f.ValorBaixado += valorBaixa;
                    valor -= valorBaixa;

                    if (valorBaixa > 0)
                    {
                        var baixa = new FaturaBaixa()
                        {
                            IdEmpresa = Sessao.Current.Acesso.Empresa.Id,
                            Fatura = f,
                            Valor = valorBaixa,
                            Descricao = mov.Descricao,
                            ContaMovimentacao = mov.ContaMovimentacao,
                            AdquirenteMovimentacao = mov.AdquirenteMovimentacao,
                            PessoaCredito = mov.PessoaCredito,
                            Cheque = mov.Cheque,
                        };

                        baixas.Add(baixa);
                    }
                }
            }

            return baixas;
        }
        #endregion
    }
}
