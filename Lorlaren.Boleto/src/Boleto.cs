/*
 * Turns a Conta and its faturas into BoletoNetCore objects and uses them in three ways: an HTML
 * slip for one fatura, a CNAB240 or CNAB400 remittance file for many faturas, and the reading of a
 * bank return file. Both outbound paths go through LorlarenToBoletoNet, which checks each fatura
 * and fills in payer, fine, interest, protest and instruction fields. GetBeneficiario supplies the
 * account holder data both to that path and to return reading. The fatura Id is written as the
 * participant control number and read back from the return file to find the fatura again. Return
 * reading needs an open transaction and hands settlements and bank movements back through ref
 * lists, along with a fixed-width text report.
 */
using BoletoNetCore;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using Lorlaren.Business;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Lorlaren.Boleto
{
    /// <summary>
    /// Holds one Conta and builds everything from it. Inside this class the bare name Boleto means
    /// this type, which is why the library's slip type is written as BoletoNetCore.Boleto.
    /// </summary>
    public sealed class Boleto
    {
        #region :: PROPERTIES ::

        /// <summary>
        /// Read by every method for bank number, layout, fees, protest days and holder data. The
        /// constructor does not check it for null, so a null Conta fails on first use.
        /// </summary>
        public Conta ContaBancaria { get; private set; }

        #endregion

        #region :: CONSTRUTORES ::

        public Boleto(Conta conta)
        {
            ContaBancaria = conta;
        }

        #endregion

        #region :: MÉTODOS PÚBLICOS

        /// <summary>
        /// Returns the slip as UTF-8 bytes of an HTML page. A fatura that is not open or has no
        /// billing street makes the call throw ArgumentException before any HTML is built.
        /// </summary>
        public byte[] GerarBoleto(Fatura fatura)
        {
            // LorlarenToBoletoNet either throws or returns one slip per fatura, so this call always
            // yields the slip.
            var boleto = LorlarenToBoletoNet(new[] { fatura }).FirstOrDefault();
            // The delivery receipt is shown, and the instructions hidden, according to two flags
            // on the Conta.
            var boletoHtml = new BoletoBancario
            {
                Boleto = boleto,
                MostrarComprovanteEntrega = ContaBancaria.MostrarComprovanteEntregaBoleto,
                OcultarInstrucoes = !ContaBancaria.MostrarInstrucoesImpressao
            }.MontaHtmlEmbedded();

            // Fixes the page body at 21 cm wide. Only an exact "<body>" tag is matched, so a body
            // tag with attributes is left as it is.
            boletoHtml = boletoHtml.Replace("<body>", "<body style=\"width: 21cm;\">");
            return System.Text.Encoding.UTF8.GetBytes(boletoHtml);
        }

        /// <summary>
        /// Validates every fatura first. A single fatura that is not open or has no address aborts
        /// the whole file, and no bytes are returned.
        /// </summary>
        public byte[] GerarRemessa(IEnumerable<Fatura> faturas)
        {
            var boletos = LorlarenToBoletoNet(faturas);

            var stream = new MemoryStream();
            // Any layout other than Cnab240 falls back to CNAB400. TratarRetorno repeats the same
            // choice, so remittance and return reading agree.
            var tipo = ContaBancaria.LayoutBoleto == LayoutRemessa.Cnab240 ? BoletoNetCore.TipoArquivo.CNAB240 : BoletoNetCore.TipoArquivo.CNAB400;
            new ArquivoRemessa(boletos.Banco, tipo, ContaBancaria.Sequencial).GerarArquivoRemessa(boletos, stream);

            // ToArray copies the whole buffer whatever the stream position is after writing, so no
            // rewind is needed.
            return stream.ToArray();
        }

        /// <summary>
        /// The caller owns the transaction. This method persists some flag and fatura changes at
        /// once, but only returns the settlement and movement objects for the caller to save. The
        /// three lists are always replaced with new ones, and tarifas is returned empty.
        /// </summary>
        public void TratarRetorno(string arquivo, Conexao conexao, ref List<FaturaBaixa> baixas, ref List<ContaMovimentacao> antecipacoes, ref List<ContaMovimentacao> tarifas, ref string resposta)
        {
            #region VALIDAÇÕES

            // Checked before the try, so this exception is neither logged nor passed through the
            // finally that trims resposta.
            if (conexao == null || conexao.InTransaction == false)
            {
                throw new ArgumentException("A conexão deve estar aberta e transacionando");
            }
            baixas = new List<FaturaBaixa>();
            antecipacoes = new List<ContaMovimentacao>();
            tarifas = new List<ContaMovimentacao>();

            #endregion

            try
            {
                // Header of a fixed-width report. Each data row below pads its fields to match
                // these column widths.
                resposta = "Seu Número   Documento         Sacado                                           Valor   Data Proce   Data Crédi   Ocorrência               ";
                resposta += Environment.NewLine;
                resposta += "...........................................................................................................................................";
                resposta += Environment.NewLine;
                // Movement codes that pick a branch: 6 settles the fatura, 10 or 48 marks it
                // discounted (antecipação), and 4 reverses a discount.
                int[] codigosBaixa = new[] { 6 }, codigosAntecipacao = new[] { 10, 48 };
                int[] codigosDesconto = new[] { 4 };
                // For bank number 1, code 4 means antecipação instead. The reversal branch gets a
                // code that parsing cannot yield here, so that branch is never taken for this
                // bank.
                if (ContaBancaria.BancoNumero == 1) //BANCO DO BRASIL
                {
                    codigosAntecipacao = new[] { 4 };
                    codigosDesconto = new[] { -1 }; //Valor impossível
                }
                using (var stream = File.OpenRead(arquivo))
                {
                    #region TRANSFORMAR EM PLANO

                    // The bank and beneficiary are set up the same way as for remittance, so the
                    // return layout is read with the same account data.
                    var banco = Banco.Instancia(ContaBancaria.BancoNumero);
                    banco.Beneficiario = GetBeneficiario();
                    banco.FormataBeneficiario();
                    var tipo = ContaBancaria.LayoutBoleto == LayoutRemessa.Cnab240 ? BoletoNetCore.TipoArquivo.CNAB240 : BoletoNetCore.TipoArquivo.CNAB400;
                    var arquivoRetorno = new ArquivoRetorno(banco, tipo, false);
                    var boletos = arquivoRetorno.LerArquivoRetorno(stream);

                    #endregion

                    #region BAIXAS DE FATURAS

                    // One transaction number is shared by every settlement created from this file.
                    var transacao = (new FaturaBaixaDal(conexao)).GetNextTransacao();
                    foreach (var boleto in boletos)
                    {
                        Fatura fatura = null;

                        #region CARREGAR

                        // The control number is parsed back to the fatura Id set in
                        // LorlarenToBoletoNet. Text that is not numeric turns into Id 0.
                        fatura = (new FaturaDal(conexao)).Carregar(Funcoes.StrToIntDef(boleto.NumeroControleParticipante, 0));
                        // Amount used for the report and for settlement. It is the paid value if
                        // positive, else the credited value plus fees if the credit is positive,
                        // else the face value. Example: paid 0, credit 98.50 and fees 1.50 give
                        // 100.00.
                        decimal valorPago = boleto.ValorPago > 0 ? boleto.ValorPago : boleto.ValorPagoCredito > 0 ? boleto.ValorPagoCredito + boleto.ValorTarifas : boleto.ValorTitulo;
                        if (fatura != null)
                        {
                            // The Pessoa is reloaded so that NomeFantasia can be used in the
                            // report when the return file has no payer name.
                            fatura.Pessoa = (new PessoaDal(conexao)).Carregar(fatura.Pessoa.Id);
                        }
                        // Each row is written before any skip check, so rows for unmatched or
                        // ignored slips still appear, each followed by an arrow line that gives
                        // the reason.
                        resposta += Funcoes.LimitarString(boleto.NumeroControleParticipante.Trim(), 11).PadRight(13);
                        resposta += Funcoes.LimitarString(!Funcoes.IsNull(boleto.NumeroDocumento) ? boleto.NumeroDocumento : (fatura != null ? fatura.Documento : string.Empty), 16).PadRight(18);
                        resposta += Funcoes.LimitarString(!Funcoes.IsNull(boleto.Pagador.Nome) ? boleto.Pagador.Nome : (fatura != null ? fatura.Pessoa.NomeFantasia : string.Empty), 38).PadRight(40);
                        resposta += valorPago.ToString("N2").PadLeft(14).PadRight(17);
                        resposta += boleto.DataProcessamento.ToString("dd/MM/yyyy").PadRight(13);
                        resposta += (boleto.DataCredito != DateTime.MinValue ? boleto.DataCredito.ToString("dd/MM/yyyy") : string.Empty).PadRight(13);
                        resposta += Funcoes.LimitarString(boleto.CodigoMovimentoRetorno + " - " + boleto.DescricaoMovimentoRetorno, 25).PadRight(25);
                        resposta += Environment.NewLine;
                        // The three checks below skip the slip without changing anything: no
                        // matching fatura, a Contas a Pagar fatura, or a slip not marked as
                        // issued.
                        if (fatura == null)
                        {
                            resposta += "   -> Boleto não foi localizado nas faturas" + Environment.NewLine;
                            continue;
                        }
                        if (fatura.Tipo == FaturaTipo.ContasPagar)
                        {
                            resposta += "  -> Boleto encontrou uma fatura de tipo Contas a Pagar." + Environment.NewLine;
                            continue;
                        }
                        if (fatura.BoletoEmitido == false)
                        {
                            resposta += "  -> Boleto não estava marcado como emitido no sistema, então foi ignorado." + Environment.NewLine;
                            continue;
                        }
                        // Cost centers are loaded only for faturas that pass the checks. They are
                        // copied onto the settlement movement below.
                        fatura.CentrosCusto = (new FaturaCentroCustoDal(conexao)).Listar(fatura);

                        #endregion

                        #region BAIXA

                        // Branches are tested in order (settle, antecipação, reversal), and each
                        // ends with continue, so a slip takes at most one branch. A code that
                        // matches none of them only produces its report row.
                        if (codigosBaixa.Contains(Funcoes.StrToIntDef(boleto.CodigoMovimentoRetorno, 0)))
                        {
                            // A fatura that is already settled still takes the continue, so a
                            // repeated settlement code creates nothing.
                            if (fatura.Baixado == false)
                            {
                                #region JUROS - DESDE QUE A FATURA ESTEJA ZERADA

                                // An overpayment is booked as interest. Example: ValorAberto
                                // 100.00 and a paid value of 102.30 add 2.30 to Juros before
                                // saving.
                                if (valorPago > fatura.ValorAberto)
                                {
                                    decimal jurosValor = valorPago - fatura.ValorAberto;
                                    fatura.Juros += jurosValor;
                                    // The discounted flag is cleared in storage for the length of
                                    // Salvar and set back afterwards, so the stored flag ends as
                                    // it was.
                                    bool isDescontado = fatura.IsDescontado;
                                    if (isDescontado)
                                    {
                                        FaturaBll.AlterarDescontado(fatura.Id, false, conexao);
                                    }
                                    FaturaBll.Salvar(fatura, conexao, false);
                                    if (isDescontado)
                                    {
                                        FaturaBll.AlterarDescontado(fatura.Id, true, conexao);
                                    }
                                }

                                #endregion

                                // Dated on the credit date when the file gives one, otherwise on
                                // the current time. This same date is used for the settlement
                                // below.
                                var movimentacao = new ContaMovimentacao
                                {
                                    IdEmpresa = fatura.IdEmpresa,
                                    Conta = ContaBancaria,
                                    DataHora = (boleto.DataCredito != DateTime.MinValue ? boleto.DataCredito : DateTime.Now),
                                    Documento = "Retono - Baixa",
                                    Observacao = $"Baixa do título \"{boleto.NossoNumero}\" de \"{boleto.Pagador.Nome}\"",
                                    IsConciliado = true,
                                    PlanoConta = fatura.PlanoConta,
                                    Valor = valorPago
                                };

                                #region >> CENTRO DE CUSTO

                                // Each cost center share of the fatura is copied to the movement
                                // with the same percentage.
                                foreach (var centroFatura in fatura.CentrosCusto)
                                {
                                    var centro = new ContaMovimentacaoCentroCusto { Movimentacao = movimentacao, CentroCusto = centroFatura.CentroCusto, Porcentagem = centroFatura.Porcentagem };
                                    movimentacao.CentrosCusto.Add(centro);
                                }

                                #endregion

                                // Built but not saved here. Its date, description and amount come
                                // from the movement, so the two stay consistent.
                                var baixa = new FaturaBaixa
                                {
                                    IdEmpresa = movimentacao.IdEmpresa,
                                    IdTransacao = transacao,
                                    Fatura = fatura,
                                    DataHora = movimentacao.DataHora,
                                    ContaMovimentacao = movimentacao,
                                    Descricao = movimentacao.Observacao,
                                    Valor = movimentacao.Valor
                                };
                                baixas.Add(baixa);
                            }
                            continue;
                        }

                        #endregion

                        #region ANTECIPAÇÃO

                        if (codigosAntecipacao.Contains(Funcoes.StrToIntDef(boleto.CodigoMovimentoRetorno, 0)))
                        {
                            // The discounted flag is saved at once through FaturaBll. The credit
                            // movement is only returned in antecipacoes.
                            if (fatura.IsDescontado == false)
                            {
                                //DESCONTAR
                                fatura.IsDescontado = true;
                                FaturaBll.AlterarDescontado(fatura.Id, fatura.IsDescontado, conexao);

                                //PAGAMENTO
                                var movimentacao = new ContaMovimentacao
                                {
                                    IdEmpresa = fatura.IdEmpresa,
                                    Conta = ContaBancaria,
                                    DataHora = (boleto.DataCredito != DateTime.MinValue ? boleto.DataCredito : DateTime.Now),
                                    Documento = "Retono - Antecipação",
                                    Observacao = "Antecipação de título via retorno bancário",
                                    IsConciliado = true,
                                    PlanoConta = fatura.PlanoConta,
                                    Valor = valorPago
                                };
                                antecipacoes.Add(movimentacao);
                            }
                            continue;
                        }

                        #endregion

                        #region DES-DESCONTO DE BOLETO

                        if (codigosDesconto.Contains(Funcoes.StrToIntDef(boleto.CodigoMovimentoRetorno, 0)))
                        {
                            // A settled fatura, or one that is not discounted, is left alone.
                            if (fatura.Baixado == false && fatura.IsDescontado)//Se estiver baixado é para ignorar
                            {
                                //DES-DESCONTAR
                                fatura.IsDescontado = false;
                                FaturaBll.AlterarDescontado(fatura.Id, fatura.IsDescontado, conexao);

                                //DEFINIR A FORMA DE COBRANÇA NA FATURA
                                fatura.FormaCobranca = Configuracao.Current.ConfiguracaoFinanceiro.FormaCobrancaDesdescontoBoleto;
                                fatura.Descricao += $"{Environment.NewLine}Boleto descontado e não pago. Des-descontado em \"{DateTime.Today:dd/MM/yyyy}\"";
                                new FaturaDal(conexao).Salvar(fatura);

                                //REFLETIR AJUSTE NO SALDO BANCÁRIO
                                var movimentacao = new ContaMovimentacao
                                {
                                    IdEmpresa = fatura.IdEmpresa,
                                    Conta = ContaBancaria,
                                    DataHora = (boleto.DataCredito != DateTime.MinValue ? boleto.DataCredito : DateTime.Now),
                                    Documento = "Des-desconto de fatura",
                                    Observacao = "Título bancário (boleto) descontado e não pago pelo cliente",
                                    IsConciliado = true,
                                    PlanoConta = Configuracao.Current.ConfiguracaoFinanceiro.PlanoContasDesdescontoBoleto,
                                    Valor = -valorPago
                                };
                                antecipacoes.Add(movimentacao);
                            }
                            continue;
                        }

                        #endregion
                    }
                    resposta += "...........................................................................................................................................";

                    #endregion

                    // Leaving the using block closes the file before the finally runs.
                    return;
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged and rethrown unchanged. Changes already saved on the
                // connection stay in the caller's transaction.
                Funcoes.GravarLog(ex);
                throw;
            }
            finally
            {
                // Runs on both the normal and the exception path. resposta is always assigned at
                // the top of the try, so it is not null here.
                resposta = resposta.Trim();
            }
        }

        #endregion

        #region :: MÉTODOS PRIVADOS ::

        /// <summary>
        /// Maps each fatura to one BoletoNetCore slip, in input order. It stops with
        /// ArgumentException at the first fatura that is not open or has no billing street, so a
        /// batch is either complete or not produced at all.
        /// </summary>
        private Boletos LorlarenToBoletoNet(IEnumerable<Fatura> faturas)
        {
            var boletos = new Boletos();
            boletos.Banco = Banco.Instancia(ContaBancaria.BancoNumero);
            boletos.Banco.Beneficiario = GetBeneficiario();
            boletos.Banco.FormataBeneficiario();

            // For bank code 422 the place of payment on the holder's account is replaced with a
            // fixed text.
            if (boletos.Banco.Codigo == 422)
            {
                boletos.Banco.Beneficiario.ContaBancaria.LocalPagamento = "Pagável em qualquer banco do sistema de compensação";
            }

            foreach (var fatura in faturas)
            {
                if (fatura.ValorAberto <= 0)
                {
                    throw new ArgumentException($"A fatura #{fatura.Id:N0} do cliente \"{fatura.Pessoa.Id} - {fatura.Pessoa.RazaoSocial}\" não está em aberto. Não é possível emitir o boleto.");
                }
                PessoaEndereco endereco = fatura.Pessoa.EnderecoCobranca;
                // If the address or its inner Endereco is null, the nullable result is null, which
                // is not equal to false, so the method throws. It goes on only when IsNull reports
                // false for Logradouro.
                if (endereco?.Endereco?.Logradouro.IsNull() != false)
                {
                    throw new ArgumentException($"Nenhum endereço de cobrança ou padrão ligado ao cliente \"{fatura.Pessoa.Id} - {fatura.Pessoa.RazaoSocial}\"");
                }

                var boleto = new BoletoNetCore.Boleto(boletos.Banco);
                boleto.Pagador = new Pagador
                {
                    CPFCNPJ = Funcoes.OnlyNumber(fatura.Pessoa.Cnpj),
                    Nome = Funcoes.RemoverAcentos(fatura.Pessoa.RazaoSocial, true),
                    Observacoes = string.Empty,
                    Endereco = new BoletoNetCore.Endereco
                    {
                        LogradouroEndereco = Funcoes.RemoverAcentos(endereco.Endereco.Logradouro, true),
                        LogradouroNumero = Funcoes.RemoverAcentos(endereco.Endereco.Numero, true),
                        LogradouroComplemento = Funcoes.RemoverAcentos(endereco.Endereco.Complemento, true),
                        Bairro = Funcoes.RemoverAcentos(endereco.Endereco.Bairro, true),
                        Cidade = Funcoes.RemoverAcentos(endereco.Endereco.Cidade.Nome, true),
                        UF = endereco.Endereco.Cidade.Uf.ToString(),
                        CEP = endereco.Endereco.Cep
                    }
                };
                // Every slip is sent with occurrence code "01".
                boleto.CodigoMotivoOcorrencia = "01"; //Utilizar sempre esta ocorrência 
                // An empty document number falls back to the Id padded to nine digits. Example: Id
                // 1234 gives "000001234".
                boleto.NumeroDocumento = fatura.Documento.Trim().IsNotNull() ? fatura.Documento.Trim() : fatura.Id.ToString("000000000");
                // TratarRetorno reads this value back to find the fatura.
                boleto.NumeroControleParticipante = fatura.Id.ToString();
                boleto.NossoNumero = fatura.Id.ToString();
                // For bank number 748 only the last five digits are kept. Example: Id 1234567
                // gives "34567".
                if (ContaBancaria.BancoNumero == 748 && boleto.NossoNumero.Length > 5)
                {
                    boleto.NossoNumero = boleto.NossoNumero.Substring(boleto.NossoNumero.Length - 5);
                }
                boleto.DataEmissao = fatura.Lancamento.DateTime;
                boleto.DataVencimento = fatura.Vencimento;
                boleto.ValorTitulo = fatura.ValorAberto;
                boleto.Aceite = "N";
                boleto.EspecieDocumento = ContaBancaria.BancoNumero == 748 ? TipoEspecieDocumento.CECAZ : TipoEspecieDocumento.DM_DUPLICATA_MERCANTIL;
                // The fine applies from the day after the due date. Example: a face value of
                // 250.00 with Multa 2 gives 250.00 × 2 / 100 = 5.00, rounded to cents.
                if (ContaBancaria.Multa > 0)
                {
                    if (boletos.Banco.Codigo == 422)//SAFRA
                    {
                        boleto.CodigoInstrucao1 = "16";
                    }
                    boleto.DataMulta = fatura.Vencimento.AddDays(1);
                    boleto.PercentualMulta = ContaBancaria.Multa;
                    boleto.ValorMulta = Funcoes.Arredondar(boleto.ValorTitulo * boleto.PercentualMulta / 100, 2);
                    boleto.MensagemInstrucoesCaixa = string.Format("Cobrar Multa de {0:C2} a partir de {1:dd/MM/yyyy}.", boleto.ValorMulta, boleto.DataMulta);
                }
                // For bank code 1 with a fine, the receiving limit is the protest days, or 99 when
                // protest is off.
                if (new[] { 1 }.Contains(boleto.Banco.Codigo) && boleto.ValorMulta > 0)
                {
                    boleto.DiasLimiteRecebimento = (ContaBancaria.DiasProtesto == 0 ? 99 : ContaBancaria.DiasProtesto);
                }
                // Mora is divided by 30 to give the daily percentage. Example: Mora 3 gives 0.1 %
                // per day, and a face value of 250.00 gives 0.25 per day.
                if (ContaBancaria.Mora > 0)
                {
                    boleto.DataJuros = fatura.Vencimento.AddDays(1);
                    boleto.PercentualJurosDia = ContaBancaria.Mora / 30;
                    boleto.ValorJurosDia = Funcoes.Arredondar(boleto.ValorTitulo * boleto.PercentualJurosDia / 100, 2);
                    string msg = string.Format("Cobrar juros de {0:N2} % por dia de atraso", boleto.PercentualJurosDia);
                    if (string.IsNullOrEmpty(boleto.MensagemInstrucoesCaixa))
                    {
                        boleto.MensagemInstrucoesCaixa = msg;
                    }
                    else
                    {
                        boleto.MensagemInstrucoesCaixa += Environment.NewLine + msg;
                    }
                }
                // Zero protest days means no protest. Any other value means protest counted in
                // calendar days, so the inner check below on that type is always met.
                boleto.CodigoProtesto = ContaBancaria.DiasProtesto == 0 ? TipoCodigoProtesto.SemProtesto : TipoCodigoProtesto.ComProtestoCalendarioCorrido;
                boleto.DiasProtesto = ContaBancaria.DiasProtesto;
                if (boleto.CodigoProtesto != TipoCodigoProtesto.SemProtesto)
                {
                    // Banks 1 and 237 get instruction "06". Only 237 also gets the day count as
                    // two digits (5 becomes "05"), and bank 1 gets an empty second instruction.
                    if (new[] { 1, 237 }.Contains(boleto.Banco.Codigo) && boleto.CodigoProtesto == TipoCodigoProtesto.ComProtestoCalendarioCorrido)
                    {
                        boleto.CodigoInstrucao1 = "06";
                        boleto.CodigoInstrucao2 = new[] { 237 }.Contains(boleto.Banco.Codigo) ? boleto.DiasProtesto.ToString("00") : string.Empty;
                    }
                    string msg = $"SUJEITO A PROTESTO APÓS {boleto.DiasProtesto} DIAS VENCIDO";
                    if (string.IsNullOrEmpty(boleto.MensagemInstrucoesCaixa))
                    {
                        boleto.MensagemInstrucoesCaixa = Funcoes.RemoverAcentos(msg, true);
                    }
                    else
                    {
                        boleto.MensagemInstrucoesCaixa += Environment.NewLine + Funcoes.RemoverAcentos(msg, true);
                    }
                }
                // Instruction lines build up in a fixed order (fine, interest, protest, then the
                // account's own text), each on a new line.
                if (string.IsNullOrEmpty(ContaBancaria.Instrucao) == false)
                {
                    if (string.IsNullOrEmpty(boleto.MensagemInstrucoesCaixa))
                    {
                        boleto.MensagemInstrucoesCaixa = ContaBancaria.Instrucao;
                    }
                    else
                    {
                        boleto.MensagemInstrucoesCaixa += Environment.NewLine + ContaBancaria.Instrucao;
                    }
                }
                // Slips are never set to be written off or returned automatically, whatever the
                // account holds.
                boleto.CodigoBaixaDevolucao = TipoCodigoBaixaDevolucao.NaoBaixarNemDevolver;
                boleto.DiasBaixaDevolucao = 0;
                // Validation runs after every field is set and before the formatted message is
                // made.
                boleto.ValidarDados();
                if (!boleto.ImprimirValoresAuxiliares)
                {
                    // For HTML output, line breaks in the instructions are replaced with the
                    // "</br>" string.
                    boleto.MensagemInstrucoesCaixaFormatado = boleto.MensagemInstrucoesCaixa.Replace(Environment.NewLine, "</br>");
                }
                boletos.Add(boleto);
            }
            return boletos;
        }

        /// <summary>
        /// Builds a new Beneficiario from the Conta on each call. It is used by both slip
        /// generation and return reading, so both see the same holder data. The CNPJ is reduced to
        /// digits, names and address text have accents removed, and the carteira type, registration
        /// and document type are fixed, with only the print issuer coming from the account.
        /// </summary>
        private Beneficiario GetBeneficiario()
        {
            return new Beneficiario
            {
                CPFCNPJ = Funcoes.OnlyNumber(ContaBancaria.TitularCnpj),
                Nome = Funcoes.RemoverAcentos(ContaBancaria.TitularNome, true),
                Observacoes = string.Empty,
                ContaBancaria = new ContaBancaria
                {
                    Agencia = ContaBancaria.AgenciaNumero,
                    DigitoAgencia = ContaBancaria.AgenciaDigito,
                    OperacaoConta = ContaBancaria.CodigoOperacao,
                    Conta = ContaBancaria.ContaNumero,
                    DigitoConta = ContaBancaria.ContaDigito,
                    CarteiraPadrao = ContaBancaria.Carteira,
                    VariacaoCarteiraPadrao = ContaBancaria.Variacao,
                    TipoCarteiraPadrao = TipoCarteira.CarteiraCobrancaSimples,
                    TipoFormaCadastramento = TipoFormaCadastramento.ComRegistro,
                    TipoImpressaoBoleto = ContaBancaria.BoletoEmissor == EmissaoBoleto.Banco ? TipoImpressaoBoleto.Banco : TipoImpressaoBoleto.Empresa,
                    TipoDocumento = TipoDocumento.Tradicional
                },
                Codigo = Funcoes.RemoverAcentos(ContaBancaria.Cedente, true),
                CodigoDV = ContaBancaria.CedenteDigito.ToString(),
                CodigoTransmissao = ContaBancaria.CodigoTransmissao,
                Endereco = new BoletoNetCore.Endereco
                {
                    LogradouroEndereco = Funcoes.RemoverAcentos(ContaBancaria.TitularLogradouro, true),
                    LogradouroNumero = Funcoes.RemoverAcentos(ContaBancaria.TitularNumero, true),
                    LogradouroComplemento = Funcoes.RemoverAcentos(ContaBancaria.TitularComplemento, true),
                    Bairro = Funcoes.RemoverAcentos(ContaBancaria.TitularBairro, true),
                    Cidade = Funcoes.RemoverAcentos(ContaBancaria.TitularCidade.Nome, true),
                    UF = ContaBancaria.TitularCidade.Uf.ToString(),
                    CEP = ContaBancaria.TitularCep
                }
            };
        }

        #endregion
    }
}
