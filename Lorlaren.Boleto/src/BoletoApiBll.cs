using Lorlaren.Boleto.BancosApi;
using Lorlaren.Business;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace Lorlaren.Boleto
{
    /// <summary>
    /// Static holder of extension methods on Conta. Every database step opens its own Conexao
    /// unless a connection is passed in, so only the explicit StartTransaction/Commit blocks group
    /// writes together.
    /// </summary>
    public static class BoletoApiBll
    {
        /// <summary>
        /// Returns one FaturaBoleto per invoice, in the order of the input list. The entries of the
        /// caller's faturas list are replaced in place by fully loaded invoices. Each invoice is
        /// committed on its own, so an exception part-way through leaves the earlier invoices
        /// emitted and saved while the caller gets only the wrapped error.
        /// </summary>
        public static async Task<List<FaturaBoleto>> GerarBoletoApiAsync(this Conta conta, List<Fatura> faturas)
        {
            try
            {
                // An empty list is rejected before any database access. A null list makes Any
                // throw, and the catch below wraps that exception as well.
                if (!faturas.Any()) throw new ArgumentException("Nenhuma fatura informada para geração da remessa");

                // These two checks use the status and discount flag on the objects the caller
                // passed in, before anything is reloaded. An invoice that is discounted is
                // rejected with the same message as one that already has a boleto.
                if (faturas.Exists(b => b.BoletoStatus != BoletoStatus.SemBoleto)) throw new ArgumentException("Existem faturas com boleto já emitido entre os selecionados para a nova emissão. Desmarque a emissão manualmente para que possa fazer novamente");
                if (faturas.Exists(b => b.IsDescontado)) throw new ArgumentException("Existem faturas com boleto já emitido entre os selecionados para a nova emissão. Desmarque a emissão manualmente para que possa fazer novamente");

                using (var cn = new Conexao())
                {
                    // Only the Id of the incoming account is used. The local variable is replaced
                    // by the full database record, so the flags checked below, the factory input
                    // and the ContaApi stored on each boleto all come from the database. The
                    // caller's own Conta object is not modified.
                    conta = new ContaDal(cn).Carregar(conta.Id, CargaBusca.Completa);
                }

                // Both flags must be true. For example, a bank account that is not configured for
                // API emission stops here before any invoice is reloaded or any bank call is made.
                if (!conta.IsContaBancaria) throw new ArgumentException("Só é possível gerar boletos para conta bancária");
                if (!conta.IsBoletoViaApi) throw new ArgumentException("A conta bancária selecionada não está configurada para emissão de boletos via API");

                // One connection serves all the reloads in the loop. It is closed before any bank
                // call is made.
                using (var cn = new Conexao())
                {
                    for (int i = 0; i < faturas.Count; i++)
                    {
                        // Each entry is overwritten with the full invoice. After that, its payer
                        // is replaced with the full person record, including addresses and phones,
                        // so that GerarBoletoAsync receives the complete payer data.
                        faturas[i] = new FaturaDal(cn).Carregar(faturas[i].Id, CargaBusca.Completa);
                        faturas[i].Pessoa = new PessoaDal(cn).Carregar(faturas[i].Pessoa.Id, CargaBusca.Completa);
                        faturas[i].Pessoa.Enderecos = new PessoaEnderecoDal(cn).Listar(faturas[i].Pessoa);
                        faturas[i].Pessoa.Telefones = new PessoaTelefoneDal(cn).Listar(faturas[i].Pessoa);
                    }
                }

                var boletos = new List<FaturaBoleto>();

                // The concrete client depends on the reloaded account. The same instance is used
                // for every invoice and for the PDF step below.
                var bancoApi = BancosApi.Bancos.BancoBoletoApiFactory.Create(conta);

                foreach (var fatura in faturas)
                {
                    // ValorAberto is read from the reloaded invoice. A value of zero or below
                    // aborts the whole batch at this invoice. Invoices earlier in the list are
                    // already committed, and later ones are never sent to the bank.
                    if (fatura.ValorAberto <= 0) throw new ArgumentException($"A fatura #{fatura.Id:N0} do cliente \"{fatura.Pessoa.Id} - {fatura.Pessoa.RazaoSocial}\" não está em aberto. Não é possível emitir o boleto.");

                    // The bank call comes before any local write, so nothing is saved for an
                    // invoice whose request throws.
                    var response = await bancoApi.GerarBoletoAsync(fatura);

                    // Documento stores the bank's NossoNumero, and every later lookup and
                    // amendment matches on it. ContaApi is set and ContaRemessa is null, which is
                    // what ConsultarLiquidadosAsync filters on when it lists this account's
                    // boletos. Valor takes the open amount, not the invoice's face value.
                    var boleto = new FaturaBoleto
                    {
                        Fatura = fatura,
                        ContaRemessa = null,
                        ContaApi = conta,
                        Documento = response.NossoNumero,
                        Sacado = fatura.Pessoa.RazaoSocial,
                        Vencimento = fatura.Vencimento,
                        Valor = fatura.ValorAberto,
                        EmissaoApi = DateTimeOffset.UtcNow,
                        LinhaDigitavel = response.LinhaDigitavel,
                        CodigoBarras = response.CodigoBarras,
                        NumeroCliente = response.NumeroCliente,
                        Processamento = DateTime.UtcNow,
                        Mensagem = response.Mensagem,
                    };

                    using (var cn = new Conexao())
                    {
                        // The boleto row, both status changes and the emission flag commit
                        // together. The invoice passes through Emitido and ends as Registrado,
                        // which is the state the query methods treat as already registered.
                        cn.StartTransaction();
                        new FaturaBoletoDal(cn).Salvar(boleto);

                        // Altera status boleto para GeradoBancoSemBoleto - Aguardando atualização com os dados do boleto
                        new FaturaDal(cn).AlterarStatusBoleto(fatura.Id, BoletoStatus.Emitido);

                        // Altera status boleto para GeradoBancoComBoleto
                        new FaturaDal(cn).AlterarStatusBoleto(fatura.Id, BoletoStatus.Registrado);

                        // Altera status de emissão da fatura para EmitidoBoleto
                        new FaturaDal(cn).EmitirBoleto(fatura.Id, true);
                        cn.Commit();
                    }
                    // A boleto is added to the result only after its transaction has committed.
                    boletos.Add(boleto);
                }

                // PDFs are requested only after every boleto is committed, so a failure here never
                // undoes an emission. An exception here still reaches the catch, though, and the
                // caller then gets no list.
                foreach (var boleto in boletos)
                {
                    // Only accounts whose BancoNumero is 748 fetch a PDF through the API. For
                    // every other bank, Arquivo stays null and nothing is saved.
                    if (conta.BancoNumero == 748)
                    {
                        boleto.Arquivo = await bancoApi.GerarPdfAsync(boleto.LinhaDigitavel);
                        // Worked example: the first call returns null, so the loop retries up to 3
                        // times with 2 seconds between tries. That is at most 4 calls and about 6
                        // seconds of waiting per boleto, and the loop stops as soon as any call
                        // returns a file.
                        int tentativas = 3;
                        while (boleto.Arquivo == null && tentativas > 0)
                        {
                            tentativas--;
                            await Task.Delay(2000);
                            boleto.Arquivo = await bancoApi.GerarPdfAsync(boleto.LinhaDigitavel);
                        }
                    }
                    else
                    {
                        boleto.Arquivo = null;
                    }
                    

                    // The file is stored against the invoice Id only when one was obtained. A null
                    // result leaves the stored boleto without a file.
                    if (boleto.Arquivo != null)
                    {
                        using (var cn = new Conexao())
                        {
                            new FaturaBoletoDal(cn).SalvarArquivo(boleto.Fatura.Id, boleto.Arquivo);
                        }
                    }
                }


                return boletos;
            }
            catch (Exception err)
            {
                // The stack trace and message are logged. The rethrown exception is a plain
                // Exception that carries only the message text, without the original as an inner
                // exception, so an ArgumentException from validation reaches the caller as a
                // generic Exception.
                Funcoes.GravarLog(err.StackTrace + " - " + err.Message);
                throw new Exception("Erro ao gerar boleto : " + err.Message);
            }
        }

        /// <summary>
        /// Consulta o boleto no banco via API
        /// </summary>
        /// <returns></returns>
        public static async Task<string> ConsultarNossoNumeroAsync(this Conta conta, FaturaBoleto boleto)
        {
            // Refreshes one boleto from the bank by its Documento and returns a human-readable
            // status message. As side effects it can change the invoice status, save refreshed
            // fees, credit an anticipation, and post the payment write-off.
            try
            {
                var bancoapi = BancosApi.Bancos.BancoBoletoApiFactory.Create(conta);

                Fatura fatura;
                using (var cn = new Conexao())
                {
                    // The invoice is reloaded so that the status and Baixado checks below use
                    // database values rather than the caller's copy.
                    fatura = new FaturaDal(cn).Carregar(boleto.Fatura.Id, CargaBusca.Completa);
                }

                // An invoice already Liquidado returns at once, without calling the bank. The
                // amount shown is ValorTotal when it has a value, otherwise Valor.
                if (fatura.BoletoStatus == BoletoStatus.Liquidado)
                {
                    return "O boleto no valor {0:C2} encontra-se como LIQUIDADO".FormatWith(boleto.ValorTotal ?? boleto.Valor);
                }
                else if (fatura.BoletoStatus.IsIn(BoletoStatus.SemBoleto, BoletoStatus.Emitido))
                {
                    // SemBoleto or Emitido is promoted to Registrado before the query. The local
                    // fatura object still holds the old status, which is what the later Liquidado
                    // comparison reads.
                    using (var cn = new Conexao())
                    {
                        new FaturaDal(cn).AlterarStatusBoleto(boleto.Fatura.Id, BoletoStatus.Registrado);
                    }
                }

                // There is a fixed one-second pause before every bank query made by this method.
                await Task.Delay(1000);

                ConsultaBoletoAuxiliar consultaboleto;
                try
                {
                    consultaboleto = await bancoapi.ConsultarNossoNumero(boleto.Documento);
                }
                // Título inexistente no banco com a fatura já baixada: trata-se como liquidado para fechar o ciclo.
                catch (Exception err) when (fatura.Baixado && TituloInexistenteNoBanco(err))
                {
                    consultaboleto = null;
                }

                // A null result can come from the filter above or from the client returning null.
                if (consultaboleto == null)
                {
                    // Título inexistente no banco: se a fatura já está baixada,
                    // marca o boleto como liquidado no sistema para fechar o ciclo.
                    if (fatura.Baixado)
                    {
                        using (var cn = new Conexao())
                        {
                            new FaturaDal(cn).AlterarStatusBoleto(boleto.Fatura.Id, BoletoStatus.Liquidado);
                        }
                        return "O boleto Nº " + boleto.Documento + " não existe mais no banco e a fatura já está baixada: marcado como LIQUIDADO.";
                    }
                    // If the invoice is not written off, nothing is changed and only a not-found
                    // message is returned.
                    return "Boleto Nº " + boleto.Documento + " não encontrado no banco.";
                }

                // Each fee above zero is rounded to four decimals, and zero or a negative value
                // becomes null. Example: VlrJuros 1.23456 becomes 1.2346, and VlrMulta 0 becomes
                // null. The bank's VlrTarifa is kept in VlrOutros.
                boleto.CodigoBarras = consultaboleto.CodBarras;
                boleto.VlrJuros = consultaboleto.VlrJuros > 0 ? (decimal?)Math.Round(consultaboleto.VlrJuros, 4) : null;
                boleto.VlrMulta = consultaboleto.VlrMulta > 0 ? (decimal?)Math.Round(consultaboleto.VlrMulta, 4) : null;
                boleto.VlrOutros = consultaboleto.VlrTarifa > 0 ? (decimal?)Math.Round(consultaboleto.VlrTarifa, 4) : null;
                // Arquivo is cleared on the object before it is saved, together with the bank's
                // processing date.
                boleto.Arquivo = null;
                boleto.Processamento = consultaboleto.DataProcessamento;

                using (var cn = new Conexao())
                {
                    new FaturaBoletoDal(cn).Salvar(boleto);
                }

                // This runs before the settlement block and commits its own transaction. When one
                // query reports both anticipation and settlement, DebitarAntecipacao then reloads
                // an invoice that is already marked as discounted and posts the offsetting debit.
                if (consultaboleto.IsAntecipado)
                {
                    CreditarAntecipacao(conta, fatura, consultaboleto, boleto);
                }

                // FaturarBoletoPago fills the lists, and the loop saves each movement before the
                // write-off that references it. All of it, including the anticipation debit,
                // shares one transaction. If the invoice is already Baixado, the lists stay empty,
                // nothing is posted, and the status is still set below.
                if (consultaboleto.IsBaixado)
                {
                    var baixas = new List<FaturaBaixa>();
                    var tarifas = new List<ContaMovimentacao>();
                    using (var cn = new Conexao())
                    {
                        cn.StartTransaction();
                        FaturarBoletoPago(conta, fatura, consultaboleto, ref baixas, ref tarifas, cn);
                        
                        foreach (var item in baixas)
                        {
                            ContaMovimentacaoBll.Salvar(item.ContaMovimentacao, cn);
                            FaturaBaixaBll.Salvar(item, cn);
                            DebitarAntecipacao(conta, item, consultaboleto, cn);
                        }
                        foreach (var item in tarifas)
                        {
                            ContaMovimentacaoBll.Salvar(item, cn);
                        }
                        cn.Commit();
                    }

                    // Altera status boleto para pago no banco - Já foi baixado
                    if (fatura.BoletoStatus != BoletoStatus.Liquidado)
                    {
                        using (var cn = new Conexao())
                        {
                            new FaturaDal(cn).AlterarStatusBoleto(boleto.Fatura.Id, BoletoStatus.Liquidado);
                        }
                    }

                    // The date in the message is the bank's DataBaixa formatted as day/month/year.
                    return "O boleto no valor de " + boleto.Valor.ToString("C2") + " foi pago em " + consultaboleto.DataBaixa.Value.ToString("dd/MM/yyyy") + " e a baixa da fatura foi realizada.";
                }

                var sb = new StringBuilder();

                // For a title that is still open, negativado takes precedence over protestado when
                // the bank reports both.
                if (!consultaboleto.IsNegativado && !consultaboleto.IsProtestado) sb.AppendLine("O titulo encontra-se em aberto.");
                else if (consultaboleto.IsNegativado) sb.AppendLine("O titulo encontra-se NEGATIVADO.");
                else if (consultaboleto.IsProtestado) sb.AppendLine("O titulo encontra-se PROTESTADO.");

                // A countdown line appears only when the day count is positive and that state has
                // not been reached yet. Example: DiasProtesto 5 on a title that is not protested
                // adds "Dias para protesto: 5".
                if (consultaboleto.DiasNegativacao > 0 && !consultaboleto.IsNegativado) sb.AppendLine("Dias para negativação: {0}".FormatWith(consultaboleto.DiasNegativacao));
                if (consultaboleto.DiasProtesto > 0 && !consultaboleto.IsProtestado) sb.AppendLine("Dias para protesto: {0}".FormatWith(consultaboleto.DiasProtesto));
                return sb.ToString();
            }
            catch (Exception err)
            {

                Funcoes.GravarLog(err.StackTrace + " - " + err.Message);
                // The error is logged and rethrown as a plain Exception that carries only the
                // message, the same as in the emission method.
                throw new Exception("Erro ao consultar boleto: " + err.Message);
            }
        }

        // Identifica o erro da API para um título que não existe mais no banco
        private static bool TituloInexistenteNoBanco(Exception erro) =>
            erro.Message.IndexOf("CBTT0552", StringComparison.OrdinalIgnoreCase) >= 0
            || erro.Message.IndexOf("TITULO INEXISTENTE", StringComparison.OrdinalIgnoreCase) >= 0;

        /// <summary>
        /// Busca os boletos que foram baixados em um determinado período
        /// </summary>
        /// <param name="conta"></param>
        /// <param name="datai"></param>
        /// <param name="dataf"></param>
        /// <returns></returns>
        public static async Task<List<FaturaBoleto>> ConsultarLiquidadosAsync(this Conta conta, DateTime datai, DateTime dataf)
        {
            // Matches titles the bank reports as settled between datai and dataf against this
            // account's API boletos. Each matched title is queried again, refreshed and written
            // off. The method returns every matched boleto for which the bank returned details,
            // whether it was settled or not.
            try
            {
                List<FaturaBoleto> boletos;
                using (var cn = new Conexao())
                {
                    // No date or document filter is applied, and inactive invoices are included.
                    // The date range is used only in the bank request below.
                    boletos = new FaturaBoletoDal(cn).Listar(
                        remessa: null,
                        contaApi: conta,
                        tipofiltrodata: TipoFiltroDataFaturaBoleto.Vencimento,
                        datai: null,
                        dataf: null,
                        documento: null,
                        somenteEmAberto: null,
                        emitidoSemArquivo: null,
                        somentefaturasAtivas: false,
                        carga: CargaBusca.Completa);
                }

                if (boletos.Count() == 0) throw new ArgumentException("Não há boletos emitidos para a conta '{0} - {1}' no sistema".FormatWith(conta.Id, conta.Nome));

                // Boletos whose invoice is already Liquidado or has no boleto are left out. If
                // nothing remains, the method fails before any bank call.
                boletos.RemoveAll(x => x.Fatura.BoletoStatus.IsIn(BoletoStatus.Liquidado, BoletoStatus.SemBoleto));

                if (boletos.Count() == 0) throw new ArgumentException("Não há boletos em aberto para a conta '{0} - {1}'".FormatWith(conta.Id, conta.Nome));

                var api = BancosApi.Bancos.BancoBoletoApiFactory.Create(conta);

                // The bank decides which titles fall in the period. Titles without a local boleto
                // are skipped silently.
                var baixados = await api.ConsultarLiquidados(datai, dataf);

                var boletosLiquidados = new List<FaturaBoleto>();
                foreach (var item in baixados)
                {
                    // SingleOrDefault throws if two local boletos share the same Documento, and
                    // that aborts the whole run through the catch below.
                    var boleto = boletos.Where(x => x.Documento == item.NossoNumero).SingleOrDefault();
                    if (boleto != null)
                    {
                        Fatura fatura;
                        using (var cn = new Conexao())
                        {
                            fatura = new FaturaDal(cn).Carregar(boleto.Fatura.Id, CargaBusca.Completa);
                        }
                        // There is a 500 ms pause before each per-title query. A new client is
                        // built for every matched title.
                        await Task.Delay(500);
                        var boletoresposta = await BancosApi.Bancos.BancoBoletoApiFactory.Create(conta).ConsultarNossoNumero(item.NossoNumero);
                        // When the bank returns no details, the boleto is neither updated nor
                        // included in the result.
                        if (boletoresposta != null)
                        {
                            //Verifica se atualiza os valores das taxas do boleto
                            if ((boletoresposta.VlrJuros > 0 || boletoresposta.VlrMulta > 0 || boletoresposta.VlrTarifa > 0) &&
                                ((boleto.VlrJuros > 0 && boleto.VlrJuros != boletoresposta.VlrJuros) ||
                                (boleto.VlrMulta > 0 && boleto.VlrMulta != boletoresposta.VlrMulta) ||
                                (boleto.VlrOutros > 0 && boleto.VlrOutros != boletoresposta.VlrTarifa)))
                            {
                                boleto.CodigoBarras = boletoresposta.CodBarras;
                                // These values are rounded to two decimals here, while the
                                // single-title query keeps four.
                                boleto.VlrJuros = boletoresposta.VlrJuros > 0 ? (decimal?)Math.Round(boletoresposta.VlrJuros, 2) : null;
                                boleto.VlrMulta = boletoresposta.VlrMulta > 0 ? (decimal?)Math.Round(boletoresposta.VlrMulta, 2) : null;
                                boleto.VlrOutros = boletoresposta.VlrTarifa > 0 ? (decimal?)Math.Round(boletoresposta.VlrTarifa, 2) : null;
                                boleto.Arquivo = null;
                                boleto.Processamento = boletoresposta.DataProcessamento;
                                using (var cn = new Conexao())
                                {
                                    new FaturaBoletoDal(cn).Salvar(boleto);
                                }
                            }

                            // The anticipation and settlement steps follow the same order and
                            // transaction layout as in ConsultarNossoNumeroAsync, so the credit
                            // commits before the debit is checked.
                            if (boletoresposta.IsAntecipado)
                            {
                                CreditarAntecipacao(conta, fatura, boletoresposta, boleto);
                            }

                            if (boletoresposta.IsBaixado)
                            {
                                var baixas = new List<FaturaBaixa>();
                                var tarifas = new List<ContaMovimentacao>();
                                using (var cn = new Conexao())
                                {
                                    cn.StartTransaction();
                                    FaturarBoletoPago(conta, fatura, boletoresposta, ref baixas, ref tarifas, cn);

                                    foreach (var baixa in baixas)
                                    {
                                        ContaMovimentacaoBll.Salvar(baixa.ContaMovimentacao, cn);
                                        FaturaBaixaBll.Salvar(baixa, cn);
                                        DebitarAntecipacao(conta, baixa, boletoresposta, cn);
                                    }

                                    foreach (var tarifa in tarifas)
                                    {
                                        ContaMovimentacaoBll.Salvar(tarifa, cn);
                                    }

                                    cn.Commit();
                                }

                                // Altera status boleto para pago no banco - Já foi baixado
                                if (fatura.BoletoStatus != BoletoStatus.Liquidado)
                                {
                                    using (var cn = new Conexao())
                                    {
                                        new FaturaDal(cn).AlterarStatusBoleto(boleto.Fatura.Id, BoletoStatus.Liquidado);
                                    }
                                }
                            }
                            // The boleto is added whether or not IsBaixado was true, because
                            // reaching this point only needs a non-null bank response.
                            boletosLiquidados.Add(boleto);
                        }
                    }
                }

                return boletosLiquidados;
            }
            catch (Exception err)
            {
                Funcoes.GravarLog(err.StackTrace + " - " + err.Message);
                // Failures here are rethrown as ArgumentException carrying only the message.
                throw new ArgumentException("Erro ao consultar boletos liquidados: " + err.Message);
            }
        }

        /// <summary>
        /// Builds the write-off for a paid boleto and fills the baixas list with one entry; nothing
        /// is saved here except the invoice when interest is added. A null or already written-off
        /// invoice returns without touching the lists, so the caller then posts nothing.
        /// </summary>
        private static void FaturarBoletoPago(Conta conta, Fatura fatura, ConsultaBoletoAuxiliar boletoresposta, ref List<FaturaBaixa> baixas, ref List<ContaMovimentacao> tarifas, Conexao conexao)
        {
            if (fatura == null) return;
            if (fatura.Baixado) return;

            baixas = new List<FaturaBaixa>();
            tarifas = new List<ContaMovimentacao>();

            // Gera a baixa deste pagamento no controle de transacaes
            long transacao;
            using (var cn = new Conexao())
            {
                // The next transaction number is taken on a separate connection, outside the
                // caller's transaction.
                transacao = new FaturaBaixaDal(cn).GetNextTransacao();
            }

            FaturaBoleto faturaBoleto;
            using (var cn = new Conexao())
            {
                // The stored boleto is loaded only to supply its Documento for the movement text.
                faturaBoleto = new FaturaBoletoDal(cn).Carregar(fatura);
            }

            // Valor total pago
            decimal valor = Math.Round(boletoresposta.Valor > 0 ? boletoresposta.Valor : fatura.Valor, 2);

            using (var cn = new Conexao())
            {
                // Payer and cost centres are reloaded on separate connections before the posting
                // is built.
                fatura.Pessoa = new PessoaDal(cn).Carregar(fatura.Pessoa.Id);
            }
            using (var cn = new Conexao())
            {
                fatura.CentrosCusto = new FaturaCentroCustoDal(cn).Listar(fatura);
            }

            decimal restante = Math.Round(fatura.ValorAberto, 2);
            decimal juros = 0;
            // Any excess over the open amount is booked as interest. Example: paid value 105.00
            // with 100.00 open gives 5.00 added to fatura.Juros and saved. With 95.00 paid, there
            // is no interest and the posting is 95.00.
            if (valor > restante)
            {
                juros = valor - restante;
                fatura.Juros += juros;

                // The discounted flag may already be true from CreditarAntecipacao earlier in the
                // same query. It is cleared, the invoice is saved with the new interest, and then
                // the flag is restored, all on the caller's connection.
                bool flagdescontado = fatura.IsDescontado;

                // Se o titulo ja foi descontado, tem que altera o status para nao descontado para poder alterar ele
                if (flagdescontado)
                    FaturaBll.AlterarDescontado(fatura.Id, false, conexao);

                FaturaBll.Salvar(fatura, conexao, false);

                // Se o titulo ja estiver descontado, após a alteração ele precisa voltar novamente como descontado
                if (flagdescontado)
                    FaturaBll.AlterarDescontado(fatura.Id, true, conexao);
            }


            // The posting is the smaller of the paid value and ValorAberto as read after the
            // interest update.
            var valortotal = Math.Min(valor, fatura.ValorAberto);

            // The plan is reloaded on the caller's connection. If it is not a movement plan, the
            // exception stops the caller before Commit.
            fatura.PlanoConta = new PlanoContaDal(conexao).Carregar(fatura.PlanoConta.Id);
            if (!fatura.PlanoConta.IsMovimentacao) throw new Exception("O plano de conta da Fatura {0} deve ser de MOVIMENTAÇÃO".FormatWith(fatura.Id));

            // The date is the bank's DataBaixa, unless it is null or DateTime.MinValue, in which
            // case the current local time is used. The movement is saved already reconciled.
            ContaMovimentacao movimentacao = new ContaMovimentacao
            {
                IdEmpresa = fatura.IdEmpresa,
                Conta = conta,
                DataHora = boletoresposta.DataBaixa != null && boletoresposta.DataBaixa.Value != DateTime.MinValue ? boletoresposta.DataBaixa.Value : DateTime.Now,
                Documento = "Consulta Boleto - Baixa de título",
                Observacao = "Baixa do título \"" + faturaBoleto.Documento + "\" de \"" + boletoresposta.Sacador + "\"",
                IsConciliado = true,
                IsDestacadoProxy = fatura.IsDestacadoProxy,
                PlanoConta = fatura.PlanoConta,
                Valor = valortotal,
            };

            // Each invoice cost centre is copied with its percentage onto the movement.
            foreach (var cc in fatura.CentrosCusto)
            {
                ContaMovimentacaoCentroCusto centro = new ContaMovimentacaoCentroCusto
                {
                    Movimentacao = movimentacao,
                    CentroCusto = cc.CentroCusto,
                    Porcentagem = cc.Porcentagem,
                };
                movimentacao.CentrosCusto.Add(centro);
            }

            // The write-off mirrors the movement's company, date, description and value, and
            // carries the transaction number taken above.
            FaturaBaixa baixa2 = new FaturaBaixa
            {
                IdEmpresa = movimentacao.IdEmpresa,
                IdTransacao = transacao,
                Fatura = fatura,
                DataHora = movimentacao.DataHora,
                ContaMovimentacao = movimentacao,
                Descricao = movimentacao.Observacao,
                Valor = movimentacao.Valor,
            };

            baixas.Add(baixa2);
        }

        /// <summary>
        /// Posts a debit equal to the negative of the invoice's full Valor, dated at midnight of
        /// the write-off date, when the reloaded invoice is discounted. It is saved on the caller's
        /// connection so it joins the settlement transaction. An invoice that is not discounted
        /// posts nothing.
        /// </summary>
        private static void DebitarAntecipacao(Conta conta, FaturaBaixa baixa, ConsultaBoletoAuxiliar boletoresposta, Conexao conexao)
        {
            Fatura fatura;
            using (var cn = new Conexao())
            {
                // The invoice is read through a new connection, so it sees committed data such as
                // the flag committed by CreditarAntecipacao.
                fatura = new FaturaDal(cn).Carregar(baixa.Fatura.Id, CargaBusca.Completa);
            }

            if (fatura.IsDescontado)
            {
                using (var cn = new Conexao())
                {
                    fatura.Pessoa = new PessoaDal(cn).Carregar(fatura.Pessoa.Id);
                    // The plan is loaded through the caller's connection, while the payer is
                    // loaded through the local one.
                    fatura.PlanoConta = new PlanoContaDal(conexao).Carregar(fatura.PlanoConta.Id);
                }
                ContaMovimentacao movimentacao = new ContaMovimentacao
                {
                    IdEmpresa = fatura.IdEmpresa,
                    Conta = conta,
                    DataHora = baixa.DataHora.Date,
                    Documento = "Retono - Débito antecipação",
                    Observacao = "Boleto antecipado anteriormente, movimentação para abater crédito da baixa" + Environment.NewLine + ("Documento: " + fatura.Documento + " Sacado: " + fatura.Pessoa.RazaoSocial).Trim(),
                    IsConciliado = true,
                    IsDestacadoProxy = fatura.IsDestacadoProxy,
                    PlanoConta = fatura.PlanoConta,
                    Valor = -fatura.Valor,
                };

                ContaMovimentacaoBll.Salvar(movimentacao, conexao);
            }
        }

        /// <summary>
        /// Credits the boleto value once per invoice. It runs only while the invoice is not
        /// discounted, so repeated queries of an anticipated title do not credit it again.
        /// </summary>
        private static void CreditarAntecipacao(Conta conta, Fatura fatura, ConsultaBoletoAuxiliar consultaBoleto, FaturaBoleto boleto)
        {
            if (!fatura.IsDescontado)
            {
                List<ContaMovimentacao> antecipacoes = new List<ContaMovimentacao>();
                using (var cn = new Conexao())
                {
                    // The discounted flag and the credit movement commit together. The in-memory
                    // flag is also set, so later steps in the same query see the invoice as
                    // discounted.
                    cn.StartTransaction();
                    fatura.IsDescontado = true;
                    FaturaBll.AlterarDescontado(fatura.Id, true, cn);

                    var antecipacao = new ContaMovimentacao
                    {
                        IdEmpresa = fatura.IdEmpresa,
                        Conta = conta,
                        DataHora = consultaBoleto.DataAntecipacao ?? DateTime.Now,
                        Documento = "Retono - Antecipação",
                        Observacao = "Antecipação de título via consulta bancário",
                        IsConciliado = true,
                        IsDestacadoProxy = fatura.IsDestacadoProxy,
                        PlanoConta = fatura.PlanoConta,
                        Valor = boleto.Valor,
                    };

                    antecipacoes.Add(antecipacao);

                    foreach (var item in antecipacoes)
                    {
                        ContaMovimentacaoBll.Salvar(item, cn);
                    }

                    cn.Commit();
                }
            }
        }

        /// <summary>
        /// Faz a alteração da data de vencimento do boleto
        /// </summary>
        /// <param name="conta">Conta bancária que possui configuração de API</param>
        /// <param name="boleto">O boleto que será alterado</param>
        /// <param name="novoVencimento">A nova data de vencimento</param>
        /// <returns></returns>
        public static async Task<bool> AlterarVencimentoBoletoAsync(this Conta conta, FaturaBoleto boleto, DateTime novoVencimento)
        {
            // Only the due-date section is filled, so AlterarBoletoAsync sends, saves and logs
            // just that change. On success, the local Vencimento takes the new date.
            var alteracao = new BancosApi.Request.BoletoAlteracaoRequestDTO
            {
                ProrrogacaoVencimento = new BancosApi.Request.BoletoAlteracaoProrrogacaoVencimento
                {
                    DataVencimento = novoVencimento
                }
            };

            return await AlterarBoletoAsync(conta, boleto, alteracao);
        }

        /// <summary>
        /// Faz a alteração da multa do boleto
        /// </summary>
        /// <param name="conta">Conta bancária que possui configuração de API</param>
        /// <param name="boleto">O boleto que será alterado</param>
        /// <param name="tipoMulta">Tipo de multa: 0-Sem Multa, 1-Valor Fixo, 2-Percentual</param>
        /// <param name="dataMulta">Data da multa</param>
        /// <param name="valorMulta">Valor da multa</param>
        /// <returns></returns>
        public static async Task<bool> AlterarMultaBoletoAsync(this Conta conta, FaturaBoleto boleto, int tipoMulta, DateTime dataMulta, decimal valorMulta)
        {
            // Only the fine section is set. On success, the local VlrMulta takes valorMulta
            // whatever tipoMulta is, and the boleto message is rebuilt.
            var alteracao = new BancosApi.Request.BoletoAlteracaoRequestDTO
            {
                Multa = new BancosApi.Request.BoletoAlteracaoMulta
                {
                    TipoMulta = tipoMulta,
                    DataMulta = dataMulta,
                    ValorMulta = valorMulta
                }
            };

            return await AlterarBoletoAsync(conta, boleto, alteracao);
        }

        /// <summary>
        /// Faz a alteração dos juros do boleto
        /// </summary>
        /// <param name="conta">Conta bancária que possui configuração de API</param>
        /// <param name="boleto">O boleto que será alterado</param>
        /// <param name="tipoJuros">Tipo de juros: 0-Sem Juros, 1-Valor por dia, 2-Taxa mensal</param>
        /// <param name="dataJuros">Data dos juros</param>
        /// <param name="valorJuros">Valor dos juros</param>
        /// <returns></returns>
        public static async Task<bool> AlterarJurosBoletoAsync(this Conta conta, FaturaBoleto boleto, int tipoJuros, DateTime dataJuros, decimal valorJuros)
        {
            // Only the interest section is set. On success, VlrJuros takes valorJuros and the
            // message is rebuilt with it.
            var alteracao = new BancosApi.Request.BoletoAlteracaoRequestDTO
            {
                JurosMora = new BancosApi.Request.BoletoAlteracaoJurosMora
                {
                    TipoJurosMora = tipoJuros,
                    DataJurosMora = dataJuros,
                    ValorJurosMora = valorJuros
                }
            };

            return await AlterarBoletoAsync(conta, boleto, alteracao);
        }

        /// <summary>
        /// Faz a alteração do desconto do boleto
        /// </summary>
        /// <param name="conta">Conta bancária que possui configuração de API</param>
        /// <param name="boleto">O boleto que será alterado</param>
        /// <param name="tipoDesconto">Tipo de desconto: 0-Sem Desconto, 1-Valor Fixo, 2-Percentual</param>
        /// <param name="dataPrimeiroDesconto">Data do primeiro desconto</param>
        /// <param name="valorPrimeiroDesconto">Valor do primeiro desconto</param>
        /// <param name="dataSegundoDesconto">Data do segundo desconto</param>
        /// <param name="valorSegundoDesconto">Valor do segundo desconto</param>
        /// <param name="dataTerceiroDesconto">Data do terceiro desconto</param>
        /// <param name="valorTerceiroDesconto">Valor do terceiro desconto</param>
        /// <returns></returns>
        public static async Task<bool> AlterarDescontoBoletoAsync(this Conta conta, FaturaBoleto boleto, int tipoDesconto,
            DateTime? dataPrimeiroDesconto, decimal valorPrimeiroDesconto,
            DateTime? dataSegundoDesconto = null, decimal valorSegundoDesconto = 0,
            DateTime? dataTerceiroDesconto = null, decimal valorTerceiroDesconto = 0)
        {
            // The second and third discounts default to no date and zero. A successful change is
            // not saved locally, because AlterarBoletoAsync saves only fine, interest, due date
            // and nominal value.
            var alteracao = new BancosApi.Request.BoletoAlteracaoRequestDTO
            {
                Desconto = new BancosApi.Request.BoletoAlteracaoDesconto
                {
                    TipoDesconto = tipoDesconto,
                    DataPrimeiroDesconto = dataPrimeiroDesconto,
                    ValorPrimeiroDesconto = valorPrimeiroDesconto,
                    DataSegundoDesconto = dataSegundoDesconto,
                    ValorSegundoDesconto = valorSegundoDesconto,
                    DataTerceiroDesconto = dataTerceiroDesconto,
                    ValorTerceiroDesconto = valorTerceiroDesconto
                }
            };

            return await AlterarBoletoAsync(conta, boleto, alteracao);
        }

        /// <summary>
        /// Faz a alteração do abatimento do boleto
        /// </summary>
        /// <param name="conta">Conta bancária que possui configuração de API</param>
        /// <param name="boleto">O boleto que será alterado</param>
        /// <param name="valorAbatimento">Valor do abatimento</param>
        /// <returns></returns>
        public static async Task<bool> AlterarAbatimentoBoletoAsync(this Conta conta, FaturaBoleto boleto, decimal valorAbatimento)
        {
            // The rebate goes only to the bank. Like the discount, it changes no stored boleto
            // field.
            var alteracao = new BancosApi.Request.BoletoAlteracaoRequestDTO
            {
                Abatimento = new BancosApi.Request.BoletoAlteracaoAbatimento
                {
                    ValorAbatimento = valorAbatimento
                }
            };

            return await AlterarBoletoAsync(conta, boleto, alteracao);
        }

        /// <summary>
        /// Faz a alteração do valor nominal do boleto
        /// </summary>
        /// <param name="conta">Conta bancária que possui configuração de API</param>
        /// <param name="boleto">O boleto que será alterado</param>
        /// <param name="novoValor">Novo valor nominal</param>
        /// <returns></returns>
        public static async Task<bool> AlterarValorNominalBoletoAsync(this Conta conta, FaturaBoleto boleto, decimal novoValor)
        {
            // On success, the local Valor takes novoValor, and the log shows the previous stored
            // value next to the new one.
            var alteracao = new BancosApi.Request.BoletoAlteracaoRequestDTO
            {
                ValorNominal = new BancosApi.Request.BoletoAlteracaoValorNominal
                {
                    Valor = novoValor
                }
            };

            return await AlterarBoletoAsync(conta, boleto, alteracao);
        }

        /// <summary>
        /// Faz a alteração do PIX do boleto
        /// </summary>
        /// <param name="conta">Conta bancária que possui configuração de API</param>
        /// <param name="boleto">O boleto que será alterado</param>
        /// <param name="ativarPix">True para ativar PIX, False para desativar</param>
        /// <returns></returns>
        public static async Task<bool> AlterarPixBoletoAsync(this Conta conta, FaturaBoleto boleto, bool ativarPix)
        {
            // Only the PIX flag is sent. No local boleto field is changed.
            var alteracao = new BancosApi.Request.BoletoAlteracaoRequestDTO
            {
                Pix = new BancosApi.Request.BoletoAlteracaoPix
                {
                    UtilizarPix = ativarPix
                }
            };

            return await AlterarBoletoAsync(conta, boleto, alteracao);
        }

        /// <summary>
        /// Faz a alteração do Seu Número do boleto
        /// </summary>
        /// <param name="conta">Conta bancária que possui configuração de API</param>
        /// <param name="boleto">O boleto que será alterado</param>
        /// <param name="seuNumero">Novo número de controle do participante (25 posições)</param>
        /// <param name="identificacaoBoletoEmpresa">Identificação do boleto na empresa (máximo 25 caracteres)</param>
        /// <returns></returns>
        public static async Task<bool> AlterarSeuNumeroBoletoAsync(this Conta conta, FaturaBoleto boleto, string seuNumero, string identificacaoBoletoEmpresa = "")
        {
            // The lengths given in the documentation comment are not checked here, so the bank
            // decides whether the values are accepted.
            var alteracao = new BancosApi.Request.BoletoAlteracaoRequestDTO
            {
                SeuNumero = new BancosApi.Request.BoletoAlteracaoSeuNumero
                {
                    SeuNumero = seuNumero,
                    IdentificacaoBoletoEmpresa = identificacaoBoletoEmpresa
                }
            };

            return await AlterarBoletoAsync(conta, boleto, alteracao);
        }

        /// <summary>
        /// Faz a alteração da data limite de pagamento do boleto
        /// </summary>
        /// <param name="conta">Conta bancária que possui configuração de API</param>
        /// <param name="boleto">O boleto que será alterado</param>
        /// <param name="dataLimitePagamento">Nova data limite de pagamento</param>
        /// <returns></returns>
        public static async Task<bool> AlterarLimitePagamentoBoletoAsync(this Conta conta, FaturaBoleto boleto, DateTime dataLimitePagamento)
        {
            // Only the payment deadline is sent. No local boleto field reflects it.
            var alteracao = new BancosApi.Request.BoletoAlteracaoRequestDTO
            {
                ProrrogacaoLimitePagamento = new BancosApi.Request.BoletoAlteracaoProrrogacaoLimitePagamento
                {
                    DataLimitePagamento = dataLimitePagamento
                }
            };

            return await AlterarBoletoAsync(conta, boleto, alteracao);
        }

        /// <summary>
        /// Faz a alteração completa do boleto personalizada
        /// </summary>
        /// <param name="conta">Conta bancária que possui configuração de API</param>
        /// <param name="boleto">O boleto que será alterado</param>
        /// <param name="alteracao">Objeto com os dados de alteração</param>
        /// <returns></returns>
        public static async Task<bool> AlterarBoletoAsync(this Conta conta, FaturaBoleto boleto, BancosApi.Request.BoletoAlteracaoRequestDTO alteracao)
        {
            // Sends one amendment and, when the bank accepts it, updates and saves the affected
            // local fields. It returns the bank's success flag unchanged.
            try
            {
                if (conta == null) throw new ArgumentNullException("conta", "Conta bancária não informada");
                if (boleto == null) throw new ArgumentNullException("boleto", "Boleto não informado");
                if (alteracao == null) throw new ArgumentNullException("alteracao", "Dados de alteração não informados");

                // Buscar boleto com dados completos para log
                FaturaBoleto boletoAntes;
                using (var cn = new Conexao())
                {
                    // The stored boleto is read before the change so the log can show the old
                    // values. The account is reloaded so the checks below use database flags.
                    boletoAntes = new FaturaBoletoDal(cn).Carregar(boleto.Fatura);
                    conta = new ContaDal(cn).Carregar(conta.Id, CargaBusca.Completa);
                }

                if (!conta.IsContaBancaria) throw new ArgumentException("Só é possível alterar boletos de conta bancária");
                if (!conta.IsBoletoViaApi) throw new ArgumentException("A conta bancária selecionada não está configurada para emissão de boletos via API");
                // Amendments work only for bank 756, even if another bank's client is configured
                // for API emission.
                if (conta.BancoNumero != 756)
                    throw new ArgumentException("Alteração de boleto disponível apenas para banco Sicoob (756)");
                // The nosso número is taken from the caller's boleto, not from the reloaded copy.
                if (string.IsNullOrWhiteSpace(boleto.Documento)) throw new ArgumentException("O boleto não possui nosso número");

                // Adiciona dados complementares
                alteracao.NossoNumero = boleto.Documento;
                alteracao.NumeroCliente = conta.Convenio.StrToLongDef(0);
                alteracao.CodigoModalidade = 1;
                alteracao.NumeroContratoCobranca = 0;

                // Chama API de alteração no banco
                bool sucesso = await BancosApi.Bancos.BancoBoletoApiFactory.Create(conta).AlterarBoletoAsync(alteracao);

                // If the bank returns false, nothing local is changed or logged, and false is
                // returned.
                if (sucesso)
                {
                    // Atualiza os dados do boleto no sistema
                    bool atualizarBanco = false;

                    if (alteracao.Multa != null)
                    {
                        boleto.VlrMulta = alteracao.Multa.ValorMulta;
                        atualizarBanco = true;
                    }

                    if (alteracao.JurosMora != null)
                    {
                        boleto.VlrJuros = alteracao.JurosMora.ValorJurosMora;
                        atualizarBanco = true;
                    }

                    if (alteracao.ProrrogacaoVencimento != null)
                    {
                        boleto.Vencimento = alteracao.ProrrogacaoVencimento.DataVencimento;
                        atualizarBanco = true;
                    }

                    if (alteracao.ValorNominal != null)
                    {
                        boleto.Valor = alteracao.ValorNominal.Valor;
                        atualizarBanco = true;
                    }

                    // Atualiza mensagem com novos valores
                    // Atualiza o valor dos Juros na mensagem
                    if (alteracao.Multa != null || alteracao.JurosMora != null)
                    {
                        boleto.Mensagem = "Multa p/ atraso : {0}%\r\nJuros p/ dia de atraso: R$ {1}\r\n".FormatWith(
                            Math.Round(conta.Multa, 2),
                            Math.Round(boleto.VlrJuros ?? 0, 2)
                        );
                    }

                    // The flag is set only by fine, interest, due-date or nominal-value changes,
                    // so other amendments save and log nothing.
                    if (atualizarBanco)
                    {
                        // Atualiza os dados do boleto no banco de dados
                        boleto.Arquivo = null; // Zera o arquivo para forçar regeneração
                        using (var cn = new Conexao())
                        {
                            // The save and the log use the same connection without a transaction.
                            // A logging failure is swallowed inside the log method and does not
                            // undo the save.
                            new FaturaBoletoDal(cn).Salvar(boleto);
                            
                            // Salva log das alterações
                            RegistrarLogAlteracaoBoleto(boletoAntes, boleto, alteracao, conta, cn);
                        }
                    }
                }

                return sucesso;
            }
            catch (Exception err)
            {
                Funcoes.GravarLog(err.StackTrace + " - " + err.Message);
                // Unlike the other entry points, this one keeps the original exception as the
                // inner exception.
                throw new Exception("Erro ao alterar boleto: " + err.Message, err);
            }
        }

        /// <summary>
        /// Registra log das alterações do boleto
        /// </summary>
        private static void RegistrarLogAlteracaoBoleto(
            FaturaBoleto boletoAntes,
            FaturaBoleto boletoDepois,
            BancosApi.Request.BoletoAlteracaoRequestDTO alteracao,
            Conta conta,
            Conexao conexao)
        {
            // Builds a text section only for each DTO section that is present. Earlier values come
            // from the stored boleto and new values from the request.
            try
            {
                var sb = new System.Text.StringBuilder();
                sb.AppendLine("Alteração de boleto via API - Banco Sicoob (756)");
                sb.AppendLine("Nosso Número: " + boletoAntes.Documento);
                sb.AppendLine($"Conta: {conta.Id} - {conta.Nome}");
                sb.AppendLine();

                // Log de alteração de vencimento
                if (alteracao.ProrrogacaoVencimento != null)
                {
                    sb.AppendLine("► VENCIMENTO:");
                    sb.AppendLine($"  Antes: {boletoAntes.Vencimento:dd/MM/yyyy}");
                    sb.AppendLine($"  Depois: {alteracao.ProrrogacaoVencimento.DataVencimento:dd/MM/yyyy}");
                    sb.AppendLine();
                }

                // Log de alteração de multa
                if (alteracao.Multa != null)
                {
                    // Type 0 and type 1 have their own labels, and any other value, such as 2 or
                    // 5, is shown as Percentual. The interest and discount types follow the same
                    // rule.
                    string tipoMultaStr = alteracao.Multa.TipoMulta == 0 ? "Sem Multa" : 
                                          alteracao.Multa.TipoMulta == 1 ? "Valor Fixo" : "Percentual";
                    sb.AppendLine("► MULTA:");
                    
                    // A stored fine that is null is logged as not informed rather than as zero.
                    if (boletoAntes.VlrMulta.HasValue)
                        sb.AppendLine($"  Antes: {boletoAntes.VlrMulta.Value:N2}");
                    else
                        sb.AppendLine("  Antes: Não informado");
                    
                    sb.AppendLine($"  Depois: {alteracao.Multa.ValorMulta:N2} ({tipoMultaStr})");
                    sb.AppendLine($"  Data: {alteracao.Multa.DataMulta:dd/MM/yyyy}");
                    sb.AppendLine();
                }

                // Log de alteração de juros
                if (alteracao.JurosMora != null)
                {
                    string tipoJurosStr = alteracao.JurosMora.TipoJurosMora == 0 ? "Sem Juros" : 
                                          alteracao.JurosMora.TipoJurosMora == 1 ? "Valor por dia" : "Taxa mensal";
                    sb.AppendLine("► JUROS DE MORA:");
                    
                    if (boletoAntes.VlrJuros.HasValue)
                        sb.AppendLine($"  Antes: {boletoAntes.VlrJuros.Value:N2}");
                    else
                        sb.AppendLine("  Antes: Não informado");
                    
                    sb.AppendLine($"  Depois: {alteracao.JurosMora.ValorJurosMora:N2} ({tipoJurosStr})");
                    sb.AppendLine($"  Data: {alteracao.JurosMora.DataJurosMora:dd/MM/yyyy}");
                    sb.AppendLine();
                }

                // Log de alteração de desconto
                if (alteracao.Desconto != null)
                {
                    string tipoDescontoStr = alteracao.Desconto.TipoDesconto == 0 ? "Sem Desconto" : 
                                             alteracao.Desconto.TipoDesconto == 1 ? "Valor Fixo" : "Percentual";
                    sb.AppendLine("► DESCONTO:");
                    sb.AppendLine($"  Tipo: {tipoDescontoStr}");
                    
                    // The first discount is listed whenever its date is set, even with a zero
                    // value. The second and third also need a value above zero.
                    if (alteracao.Desconto.DataPrimeiroDesconto.HasValue)
                        sb.AppendLine($"  1º Desconto: {alteracao.Desconto.ValorPrimeiroDesconto:N2} até {alteracao.Desconto.DataPrimeiroDesconto.Value:dd/MM/yyyy}");
                    
                    if (alteracao.Desconto.DataSegundoDesconto.HasValue && alteracao.Desconto.ValorSegundoDesconto > 0)
                        sb.AppendLine($"  2º Desconto: {alteracao.Desconto.ValorSegundoDesconto:N2} até {alteracao.Desconto.DataSegundoDesconto.Value:dd/MM/yyyy}");
                    
                    if (alteracao.Desconto.DataTerceiroDesconto.HasValue && alteracao.Desconto.ValorTerceiroDesconto > 0)
                        sb.AppendLine($"  3º Desconto: {alteracao.Desconto.ValorTerceiroDesconto:N2} até {alteracao.Desconto.DataTerceiroDesconto.Value:dd/MM/yyyy}");
                    
                    sb.AppendLine();
                }

                // Log de alteração de abatimento
                if (alteracao.Abatimento != null)
                {
                    sb.AppendLine("► ABATIMENTO:");
                    sb.AppendLine($"  Valor: {alteracao.Abatimento.ValorAbatimento:C2}");
                    sb.AppendLine();
                }

                // Log de alteração de valor nominal
                if (alteracao.ValorNominal != null)
                {
                    sb.AppendLine("► VALOR NOMINAL:");
                    sb.AppendLine($"  Antes: {boletoAntes.Valor:C2}");
                    sb.AppendLine($"  Depois: {alteracao.ValorNominal.Valor:C2}");
                    sb.AppendLine();
                }

                // Log de alteração de PIX
                if (alteracao.Pix != null)
                {
                    sb.AppendLine("► PIX:");
                    sb.AppendLine("  " + (alteracao.Pix.UtilizarPix ? "Ativado" : "Desativado"));
                    sb.AppendLine();
                }

                // Log de alteração de Seu Número
                if (alteracao.SeuNumero != null)
                {
                    sb.AppendLine("► SEU NÚMERO:");
                    sb.AppendLine($"  Novo: {alteracao.SeuNumero.SeuNumero}");
                    if (!string.IsNullOrEmpty(alteracao.SeuNumero.IdentificacaoBoletoEmpresa))
                        sb.AppendLine($"  Identificação: {alteracao.SeuNumero.IdentificacaoBoletoEmpresa}");
                    sb.AppendLine();
                }

                // Log de alteração de Data Limite Pagamento
                if (alteracao.ProrrogacaoLimitePagamento != null)
                {
                    sb.AppendLine("► DATA LIMITE PAGAMENTO:");
                    sb.AppendLine($"  Nova Data: {alteracao.ProrrogacaoLimitePagamento.DataLimitePagamento:dd/MM/yyyy}");
                    sb.AppendLine();
                }

                // The time stamp uses local time.
                sb.AppendLine($"Data/Hora da Alteração: {DateTime.Now:dd/MM/yyyy HH:mm:ss}");

                // The entry is keyed by the invoice Id in Codigo and the account Id in Codigo2.
                var log = new Log
                {
                    Origem = "Fatura - Boleto - Alteração API",
                    Operacao = TipoOperacaoLog.Alteracao,
                    Codigo = boletoAntes.Fatura.Id,
                    Codigo2 = conta.Id,
                    Descricao = sb.ToString()
                };

                // The log is saved on the caller's connection. Any failure while building or
                // saving it is only written to the file log and never reaches AlterarBoletoAsync.
                new LogDal(conexao).Salvar(log);
            }
            catch (Exception err)
            {
                // Não interrompe o fluxo principal se houver erro no log
                Funcoes.GravarLog("Erro ao registrar log de alteração de boleto: " + err.Message);
            }
        }
    }
}
