/*
 * Connects an account (Conta) to the bank's boleto API. It registers boletos for invoices, looks
 * up one boleto by nosso número, lists boletos paid in a date range, and builds the 44-digit
 * barcode locally. The constructor, reached through Create, loads the beneficiary company from the
 * database for the certificate and the CNPJ that production requests use, and picks homologation
 * or production from the account. Each public call opens its own API client, fills the request
 * from fixed test data in homologation or from the account, beneficiary and invoice in production,
 * and converts the library's response into local DTOs by a JSON round trip.
 */
using BancosIntegracao.API.Bradesco;
using BancosIntegracao.API.Bradesco.DTOs;
using BancosIntegracao.API.ClientPartial;
using Lorlaren.Boleto.BancosApi.Request;
using Lorlaren.Boleto.BancosApi.Response.Bradesco;
using Lorlaren.Boleto.BancosApi.Response.Itau;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading.Tasks;

namespace Lorlaren.Boleto.BancosApi.Bancos
{
    /// <summary>
    /// Instances are only obtained through Create. They hold the account passed in and change it: a
    /// missing CedenteDigito is written back onto that same Conta object.
    /// </summary>
    public sealed class BradescoBoletoApi : IBancoBoletoApi
    {

        /// <summary>
        /// Built once in the constructor from the account's client credentials and the
        /// beneficiary's certificate. Every BradescoAPI client created here reuses it.
        /// </summary>
        private BradescoConfiguracoes _config { get; set; }
        private Ambiente _ambiente { get; set; }
        private Conta _conta { get; set; }
        /// <summary>
        /// Set as a side effect of SetarConfiguracao during construction. Its Cnpj is split by
        /// position into root, branch and control parts for production requests.
        /// </summary>
        private Empresa _Beneficiario { get; set; }
        /// <summary>
        /// Factory entry point. The private constructor does a database load, so creating an
        /// instance is not free.
        /// </summary>
        internal static BradescoBoletoApi Create(Conta conta)
        {
            return new BradescoBoletoApi(conta);
        }

        private BradescoBoletoApi(Conta conta)
        {
            _config = SetarConfiguracao(conta);
            _conta = conta;
            // Any ApiAmbiente value other than Producao falls back to homologation, which switches
            // every request below to fixed test data.
            _ambiente = conta.ApiAmbiente == AmbienteAPI.Producao ? Ambiente.Producao : Ambiente.Homologacao;
        }


        /// <summary>
        /// Returns one ItemLiquidacaoApiDto per paid title reported by the API between datai and
        /// dataf. Only the date part of each bound is used.
        /// </summary>
        public async  Task<List<ItemLiquidacaoApiDto>> ConsultarLiquidados(DateTime datai, DateTime dataf)
        {


            var api = new BradescoAPI(_ambiente, _config, 30); // Timeout de 30 segundos

            BradescoBoletoLiquidadoRequestDTO request;

            // In homologation the request ignores the account and beneficiary and only the date
            // range comes from the arguments.
            if (_ambiente == Ambiente.Homologacao)
            {
                request = new BradescoBoletoLiquidadoRequestDTO
                {
                    CpfCnpj = new BradescoCpfCnpj
                    {
                        CpfCnpjNumero = 12345678000195,
                        Filial = 1,
                        Controle = 95
                    },
                    Produto = 9,            
                    DataPagamentoDe = Funcoes.StrToLongDef(datai.Date.ToString("ddMMyyyy"), 0),
                    DataPagamentoAte = Funcoes.StrToLongDef(dataf.Date.ToString("ddMMyyyy"), 0),
                    Negociacao = 12340001234567
                };

            }
            else
            {
                // Negociacao is the agency's digits padded on the right to 4 plus the account
                // padded on the left to 7. Agency "123" and account "4567" give 12300004567.
                request = new BradescoBoletoLiquidadoRequestDTO
                {
                    CpfCnpj = new BradescoCpfCnpj
                    {
                        CpfCnpjNumero = Funcoes.StrToLongDef(Funcoes.LimitarString(_Beneficiario.Cnpj, 8), 0),
                        Filial = _Beneficiario.Cnpj.Length > 11 ? Funcoes.StrToIntDef(_Beneficiario.Cnpj.Substring(8, 4), 1) : 0,
                        Controle = Funcoes.StrToIntDef(_Beneficiario.Cnpj.Substring(_Beneficiario.Cnpj.Length - 2, 2), 0),
                    },
                    Produto = 9,
                    DataPagamentoDe = Funcoes.StrToLongDef(datai.Date.ToString("ddMMyyyy"), 0),
                    DataPagamentoAte = Funcoes.StrToLongDef(dataf.Date.ToString("ddMMyyyy"), 0),
                    Negociacao = Funcoes.StrToLongDef(Funcoes.OnlyNumber(_conta.AgenciaNumero).PadRight(4,'0') + _conta.ContaNumero.PadLeft(7,'0'), 0)
                };

            }

            var response = await api.ConsultarBoletosLiquidadosAsync(request);

            // The library's response object is serialized and read back as the local DTO, so the
            // fields map by JSON property name rather than by type.
            var json = JsonSerializer.Serialize(response, new JsonSerializerOptions { WriteIndented = true });

            var retorno = JsonSerializer.Deserialize<BradescoConsultaLiquidadosResponseDTO>(json, new JsonSerializerOptions { WriteIndented = true });

            var lista = new List<ItemLiquidacaoApiDto>();

            foreach (var item in retorno.Titulos)
            {
                // Amounts arrive in cents and are divided by 100, so 15075 becomes 150.75.
                // Interest, fine, discount and rebate are always sent as 0, and the payment date
                // is reformatted from ddMMyyyy to dd-MM-yyyy.
                var itemLiquidacao = new ItemLiquidacaoApiDto
                {
                    Agencia = item.AgenciaRecebedora.ToString().PadLeft(4, '0'),
                    CodigoBeneficiario = _conta.ContaNumero.PadLeft(7, '0'),
                    CooperativaPostoBeneficiario = "0000",
                    NossoNumero = item.NossoNumero.ToString(),
                    SeuNumero = item.SeuNumero,
                    TipoCarteira = "09",
                    DataPagamento = DateTime.ParseExact(item.DataPagamento, "ddMMyyyy", null).ToString("dd-MM-yyyy"),
                    Valor = Math.Round(item.ValorTitulo / 100M, 2),
                    ValorLiquidado = Math.Round(item.ValorPagamento / 100M, 2),
                    VlrJuros = 0,
                    DescontoLiquido = 0,
                    VlrMulta = 0,
                    AbatimentoLiquido = 0,
                    TipoLiquidacao = item.DescricaoFormaCredito
                };

                lista.Add(itemLiquidacao);
            }

            return lista;
        }

        // Produtos a testar na consulta, em ordem. No ambiente de testes usa
        // apenas o 9. Na producao usa a carteira da conta (9 se nao informada)
        // e, se ela nao for o 28, testa tambem o 28.
        private List<int> ProdutosParaConsulta()
        {
            if (_ambiente == Ambiente.Homologacao)
                return new List<int> { 9 };

            var carteira = Funcoes.StrToIntDef(Funcoes.OnlyNumber(_conta.Carteira ?? string.Empty), 9);
            // Carteira "09" gives [9, 28], "28" gives [28], and a value parsing to 0 or less falls
            // back to [9, 28].
            var produtos = new List<int> { carteira > 0 ? carteira : 9 };
            if (!produtos.Contains(28)) produtos.Add(28);
            return produtos;
        }

        /// <summary>
        /// True when the exception message contains any code from _errosDeCarteira, ignoring case.
        /// ConsultarNossoNumero uses this to tell a product mismatch apart from a real failure.
        /// </summary>
        private static bool CarteiraNaoConfere(Exception erro)
        {
            foreach (var codigo in _errosDeCarteira)
                if (erro.Message.IndexOf(codigo, StringComparison.OrdinalIgnoreCase) >= 0)
                    return true;

            return false;
        }

        /// <summary>
        /// Tries each product from ProdutosParaConsulta in order until one answers. Then it
        /// rebuilds the barcode from the returned due date and value and the nosso número passed
        /// in.
        /// </summary>
        public async Task<ConsultaBoletoAuxiliar> ConsultarNossoNumero(string nossoNumero)
        {

            // The missing cedente check digit is computed from Cedente and stored on the shared
            // account, so later calls skip this step.
            if (Funcoes.IsNull(_conta.CedenteDigito) && Funcoes.IsNotNull(_conta.Cedente))
            {
                var digitos = CalcularDVCedente(_conta.Cedente);
                _conta.CedenteDigito = digitos.ToString();
            }

            object result = null;
            var consultaOk = false;
            Exception primeiroErro = null;

            using (var api = new BradescoAPI(_ambiente, _config, 30))
            {
                // Only errors that CarteiraNaoConfere recognizes move on to the next product. Any
                // other exception leaves the loop and the method at once.
                foreach (var produto in ProdutosParaConsulta())
                {
                    try
                    {
                        result = await api.ConsultarBoletoUnicoAsync(MontarConsultaUnica(nossoNumero, produto));
                        consultaOk = true;
                        break;
                    }
                    catch (Exception ex) when (CarteiraNaoConfere(ex))
                    {
                        // Este produto nao e a modalidade da conta; tenta o proximo.
                        primeiroErro = primeiroErro ?? ex;
                    }
                }
            }

            // The product list always has at least one entry, and each pass either breaks or
            // records an error. So when no product answered, primeiroErro holds the first
            // product's error, which is rethrown.
            if (!consultaOk)
                throw primeiroErro;

            var json = JsonSerializer.Serialize(result, new JsonSerializerOptions { WriteIndented = true });

            var retorno = JsonSerializer.Deserialize<BradescoConsultaUnicaResponseDTO>(json, new JsonSerializerOptions { WriteIndented = true });

            var response = new ConsultaBoletoAuxiliar(retorno);

            // DataVencto must parse as a date. Without a due date no barcode factor can be
            // computed, so the lookup fails with ArgumentException.
            var vencimento = Funcoes.StrToDateNull(retorno.Titulo.DataVencto);
            if (vencimento == null)
                throw new ArgumentException("Data de vencimento não informada");

            var venc = (DateTime)vencimento;
            // ValorTitulo is in cents, matching the amount GerarCodigoBarras expects in reais.
            var valor = retorno.Titulo.ValorTitulo / 100M;

            response.NossoNumero = nossoNumero;
            // In homologation the query used a fixed nosso número, but the response and barcode
            // still carry the value the caller passed.
            response.CodBarras = GerarCodigoBarras(venc, valor, nossoNumero);

            return response;
        }

        // Monta a consulta unica de boleto. No ambiente de testes usa dados
        // fixos conhecidos; ja em producao vai o beneficiario e a
        // negociacao real vinda da conta (AgenciaNumero + ContaNumero).
        private BradescoBoletoConsultaUnicaDTO MontarConsultaUnica(string nossoNumero, int produto)
        {
            // Only produto comes from the arguments here. The nosso número and the beneficiary
            // identity are fixed test values.
            if (_ambiente == Ambiente.Homologacao)
            {
                return new BradescoBoletoConsultaUnicaDTO
                {
                    CpfCnpj = new BradescoCpfCnpj
                    {
                        CpfCnpjNumero = 114383908,
                        Filial = 0,
                        Controle = 2
                    },
                    Produto = produto,
                    NossoNumero = "51470000241",
                    Negociacao = 28560230114
                };
            }

            // For a 14-digit Cnpj, the branch is characters 8 to 11 and the control is the last
            // two. A shorter value, such as an 11-digit CPF, gets branch 0 and still takes its
            // last two characters as control.
            return new BradescoBoletoConsultaUnicaDTO
            {
                CpfCnpj = new BradescoCpfCnpj
                {
                    CpfCnpjNumero = Funcoes.StrToLongDef(Funcoes.LimitarString(_Beneficiario.Cnpj, 8), 0),
                    Filial = _Beneficiario.Cnpj.Length > 11 ? Funcoes.StrToIntDef(_Beneficiario.Cnpj.Substring(8, 4), 1) : 0,
                    Controle = Funcoes.StrToIntDef(_Beneficiario.Cnpj.Substring(_Beneficiario.Cnpj.Length - 2, 2), 0)
                },
                Produto = produto,
                NossoNumero = nossoNumero,
                Negociacao = Funcoes.StrToLongDef(Funcoes.OnlyNumber(_conta.AgenciaNumero).PadRight(4, '0') + _conta.ContaNumero.PadLeft(7, '0'), 0)
            };
        }

        /// <summary>
        /// Builds the registration request, adds protest or negativação, fine and interest settings
        /// with matching slip messages, and registers it. The returned DTO carries a locally built
        /// barcode and all non-empty messages joined by newlines.
        /// </summary>
        public async Task<BoletoResponseApiDto> GerarBoletoAsync(Fatura fatura)
        {
            // Timeout de 60 segundos
            var api = new BradescoAPI(_ambiente, _config, 60);

            BradescoBoletoRequestDTO boletoRequest;

            if (_ambiente == Ambiente.Homologacao)
            {
                // Test registration: the dates are today and today plus 10 days, the value is
                // fixed, and the invoice is not read.
                boletoRequest = new BradescoBoletoRequestDTO
                {
                    DebitoAutomatico = "N",
                    DataEmissao = DateTime.Now.ToString("dd.MM.yyyy"),
                    DataVencimento = DateTime.Now.AddDays(10).ToString("dd.MM.yyyy"),
                    EspecieDocumento = 1,
                    IdProduto = 9,
                    NuCliente = "API-Lorlaren",
                    NuCPFCNPJ = "12345678",
                    NuNegociacao = 386100000000041000,
                    RegistraTitulo = 1,
                    ValorNominal = 150.75M,
                    FilialCPFCNPJ = 1018,
                    CtrlCPFCNPJ = 38,
                    ListaMsgs =
                            [
                                new() { Mensagem = "Mensagem 1" },
                                new() { Mensagem = "" }
                            ]
                };
            }
            else
            {
                // NuNegociacao here puts seven zeros between the 4-digit agency and the 7-digit
                // account, giving 18 digits, unlike the 11-digit Negociacao used by the query
                // requests.
                boletoRequest = new BradescoBoletoRequestDTO
                {
                    DebitoAutomatico = "N",
                    DataEmissao = fatura.Lancamento.ToString("dd.MM.yyyy"),
                    DataVencimento = fatura.Vencimento.ToString("dd.MM.yyyy"),
                    EspecieDocumento = 2,
                    IdProduto = 9,
                    RegistraTitulo = 1,
                    TpVencimento = 0, // SE COBRAR MULTA USAR O TIPO DE VENCIMENTO 0
                    NuNegociacao = Funcoes.StrToLongDef(Funcoes.OnlyNumber(_conta.AgenciaNumero).PadRight(4, '0') + "0000000" + _conta.ContaNumero.PadLeft(7, '0'), 0),
                    ValorNominal = Math.Round(fatura.ValorAberto, 2),
                    NuCliente = Funcoes.LimitarString(fatura.Id.ToString(), 9),
                    NuCPFCNPJ = Funcoes.LimitarString(_Beneficiario.Cnpj, 8),
                    FilialCPFCNPJ = _Beneficiario.Cnpj.Length > 11 ? Funcoes.StrToLongDef(_Beneficiario.Cnpj.Substring(8, 4), 1) : 0,
                    CtrlCPFCNPJ = Funcoes.StrToLongDef(_Beneficiario.Cnpj.Substring(_Beneficiario.Cnpj.Length - 2, 2), 0),
                    NomePagador = Funcoes.LimitarString(fatura.Pessoa.RazaoSocial, 70),
                    LogradouroPagador =
                                Funcoes.LimitarString(Funcoes.SomenteAlfaNumerico(Funcoes.RemoverAcentos(fatura.Pessoa.EnderecoPrincipal.Endereco.Logradouro ?? "").Replace(".", " ").Replace(",", " "), true), 40),
                    NuLogradouroPagador =
                                Funcoes.SomenteAlfaNumerico(Funcoes.RemoverAcentos(Funcoes.IsNull(fatura.Pessoa.EnderecoPrincipal.Endereco.Numero) ? "SN" : fatura.Pessoa.EnderecoPrincipal.Endereco.Numero).Replace(".", " ").Replace(",", " "), true) ?? "",
                    UfPagador = $"{fatura.Pessoa.EnderecoPrincipal.Endereco.Cidade.Uf}",
                    MunicipioPagador = Funcoes.RemoverAcentos(fatura.Pessoa.EnderecoPrincipal.Endereco.Cidade.Nome ?? ""),
                    BairroPagador =
                                Funcoes.LimitarString(Funcoes.SomenteAlfaNumerico(Funcoes.RemoverAcentos((Funcoes.IsNull(fatura.Pessoa.EnderecoPrincipal.Endereco.Bairro)
                                        ? "Sem bairro" : fatura.Pessoa.EnderecoPrincipal.Endereco.Bairro) ?? "").Replace(".", " ").Replace(",", " "), true), 39),
                    NuCpfcnpjPagador = Funcoes.StrToLongDef(Funcoes.OnlyNumber(fatura.Pessoa.Cnpj), 0),
                    CdIndCpfcnpjPagador = fatura.Pessoa.TipoPessoa == TipoPessoa.Fisica ? 1 : 2,
                    ListaMsgs =
                                [
                                    new() { Mensagem = "" },
                                    new() { Mensagem = $"Referênte à fatura {fatura.Id} {(Funcoes.IsNotNull(fatura.Documento) ? "/ DOC: " + fatura.Documento : string.Empty)}" }
                                ]
                };
            }

            // Protest and negativação share the PrazoProtestoAutomaticoNegativacao field, so an
            // account configured with both is rejected before any message is added.
            if (_conta.DiasProtesto > 0 && _conta.DiasNegativacao > 0)
            {
                throw new ArgumentException("Não é possível informar dias de protesto e negativação ao mesmo tempo.");
            }

            // One extra day is added to the protest or negativação deadline, and it is also the
            // number of days after due date before fine and interest apply. DiasProtesto 5 sends a
            // deadline of 6.
            int diasProrrogacao = 1;
            if (_conta.DiasProtesto > 0)
            {
                boletoRequest.PrazoProtestoAutomaticoNegativacao = (long)(_conta.DiasProtesto + diasProrrogacao);
                boletoRequest.ListaMsgs.Add(new BradescoMensagem { Mensagem = $"SUJEITO A PROTESTO APÓS {_conta.DiasProtesto} DIAS VENCIDO" });
            }

            if (_conta.DiasNegativacao > 0)
            {
                // After the check above, at most one of these two branches runs, so this
                // assignment never overwrites the protest deadline.
                boletoRequest.PrazoProtestoAutomaticoNegativacao = (long)(_conta.DiasNegativacao + diasProrrogacao);
                boletoRequest.ListaMsgs.Add(new BradescoMensagem { Mensagem = $"SUJEITO A NEGATIVAÇÃO APÓS {_conta.DiasNegativacao} DIAS VENCIDO" });
            }

            decimal multa = _conta.Multa;
            decimal mora = _conta.Mora;
            // Mora is a monthly percentage. A mora of 3 gives 0.1 per day in the message, while
            // PercentualJuros still sends the monthly 3.
            decimal moraDiaria = mora / 30;

            if (multa > 0)
            {
                boletoRequest.QtdeDiasMulta = (long)diasProrrogacao;
                boletoRequest.PercentualMulta = Math.Round(multa, 2);
                var mensagem = $"Cobrar multa de {multa:N2}% após o vencimento";
                boletoRequest.ListaMsgs.Add(new BradescoMensagem { Mensagem = mensagem });
            }

            if (moraDiaria > 0)
            {
                boletoRequest.QtdeDiasJuros = (long)diasProrrogacao;
                boletoRequest.PercentualJuros = Math.Round(mora, 2);
                var mensagem = $"Cobrar juros de {mora:N2}% ao mês ({moraDiaria:N4}% ao dia)";
                boletoRequest.ListaMsgs.Add(new BradescoMensagem { Mensagem = mensagem });
            }

            // chamada à API
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
            var boletoResponse = await api.RegistrarBoletoAsync(boletoRequest);
            var json = JsonSerializer.Serialize(boletoResponse, new JsonSerializerOptions { WriteIndented = true });

            var registroBoletoBradescoDTO = JsonSerializer.Deserialize<BradescoRegistroBoletoResponseDTO>(json, new JsonSerializerOptions { WriteIndented = true });

            var response = new BoletoResponseApiDto(registroBoletoBradescoDTO);

            if (Funcoes.IsNull(_conta.CedenteDigito) && Funcoes.IsNotNull(_conta.Cedente))
            {
                var digitos = CalcularDVCedente(_conta.Cedente);
                _conta.CedenteDigito = digitos.ToString();
            }

            if (response != null)
            {
                // The barcode uses the invoice due date, the rounded nominal value and the
                // generated title number zero-padded to 11 digits, for example 1234 as
                // "00000001234".
                response.CodigoBarras = GerarCodigoBarras(fatura.Vencimento, boletoRequest.ValorNominal, registroBoletoBradescoDTO.NuTituloGerado.ToString("D11"));

                // Messages are collected from the request list, which includes the protest,
                // negativação, fine and interest lines added above. Empty entries are skipped.
                foreach (var item in boletoRequest.ListaMsgs)
                {
                    if (Funcoes.IsNotNull(item.Mensagem))
                        response.Mensagem += item.Mensagem + Environment.NewLine;

                }
            }

            return response;
        }

        /// <summary>
        /// Callers get NotImplementedException here and must obtain the PDF some other way for this
        /// bank.
        /// </summary>
        public Task<byte[]> GerarPdfAsync(string linhadigitavel)
        {
            throw new NotImplementedException("Não implementado para o banco Bradesco");
        }

        /// <summary>
        /// Changing a registered boleto always throws for this bank.
        /// </summary>
        public Task<bool> AlterarBoletoAsync(BoletoAlteracaoRequestDTO alteracao)
        {
            throw new NotImplementedException("Alteração de boleto não implementada para o banco Bradesco");
        }

        /// <summary>
        /// Opens and disposes its own database connection just to load the full beneficiary
        /// company. The certificate file and password for mutual TLS come from that company, not
        /// from the account.
        /// </summary>
        private BradescoConfiguracoes SetarConfiguracao(Conta contaBoleto)
        {
            using (var conexao = new Conexao())
            {
                _Beneficiario = new EmpresaDal(conexao).Carregar(contaBoleto.IdEmpresa, CargaBusca.Completa);
            }

            var configApi = new BradescoConfiguracoes
            {
                ClientId = contaBoleto.ApiClientId,
                ClientSecret = contaBoleto.ApiClientSecret,
                CertificadoBytes = _Beneficiario.DadosCertificado.Arquivo,
                SenhaCertificado = _Beneficiario.DadosCertificado.Senha
            };

            return configApi;
        }

        /// <summary>
        /// Modulo 11 check digit for the barcode. Weights 2 to 9 repeat from the rightmost digit,
        /// and 11 minus the remainder is the digit, except that 0, 10 and 11 become 1. A sum of 97
        /// leaves 9 and gives 2, while a sum of 100 leaves 1 and gives 1.
        /// </summary>
        private int CalcularDVCodigoBarras(string codigobarras43digitos)
        {
            int peso = 2;
            int soma = 0;

            for (int i = codigobarras43digitos.Length - 1; i >= 0; i--)
            {
                int valor = int.Parse(codigobarras43digitos[i].ToString());
                soma += valor * peso;
                peso++;
                if (peso > 9)
                    peso = 2;
            }

            int mod = soma % 11;
            int dv = 11 - mod;

            return dv is 0 or 10 or 11 ? 1 : dv;
        }

        private string GerarCodigoBarras(DateTime vencimento, decimal valortitulo, string nossonumero)
        {
            string fatorVencimento;

            var codBarras = string.Empty;

            // Any exception while building the code, such as a null Carteira or a non-digit
            // character, is rethrown so that no slip is taken with an empty barcode.
            try
            {
                //Algoritmo mascara 25 - Proximo fator do vencimento se inicia em 22/02/2025
                DateTime auxDtVencimento25 = new DateTime(2025, 2, 22);
                DateTime dtBase = new DateTime(1997, 10, 7);

                if (vencimento >= auxDtVencimento25) //22/02/2025
                {
                    // From the reset base, the factor restarts at 1000 plus the days elapsed, so a
                    // due date 10 days after it gives 1010. Earlier dates count days from dtBase.
                    int fatorDiferenca = (int)(vencimento - auxDtVencimento25).TotalDays + 1000;
                    fatorVencimento = fatorDiferenca.ToString().PadLeft(4, '0');
                }
                else
                {
                    fatorVencimento = ((int)(vencimento - dtBase).TotalDays).ToString().PadLeft(4, '0');
                }

                // The value in cents is zero-padded to 10 digits, so 150.75 becomes "0000015075".
                // A cent count above Int32 range makes Convert throw, and the catch below wraps
                // it.
                string valorTotal = Convert.ToInt32(Math.Round(valortitulo, 2) * 100).ToString().PadLeft(10, '0');

                string agencia = _conta.AgenciaNumero.PadLeft(4, '0');
                string carteira = _conta.Carteira.PadLeft(2, '0');
                string nnAux = nossonumero.ToString().PadLeft(11, '0');
                string cedente = _conta.ContaNumero.PadLeft(7, '0');
                const string finalCampoLivre = "0";
                // With inputs no longer than their pad widths, the free field is 4 + 2 + 11 + 7 +
                // 1 = 25 characters. PadLeft never truncates, so longer values push every later
                // position.
                var campolivre = $"{agencia}{carteira}{nnAux}{cedente}{finalCampoLivre}";

                // Bank code (3), the fixed 9, factor (4), value (10) and free field (25) make the
                // 43 digits. The check digit is then inserted as the fifth character, giving 44.
                var codigobarras43digitos = _conta.BancoNumero.ToString().PadLeft(3, '0') + "9" + fatorVencimento.ToString().PadLeft(4, '0') + valorTotal + campolivre;
                var digito_codigo = CalcularDVCodigoBarras(codigobarras43digitos);

                codBarras = _conta.BancoNumero.ToString().PadLeft(3, '0') + "9" + digito_codigo.ToString() + fatorVencimento.ToString().PadLeft(4, '0') + valorTotal + campolivre;


            }
            catch (Exception ex)
            {
                throw new Exception("Não foi possível gerar o código de barras do boleto: " + ex.Message, ex);
            }

            return codBarras;
        }

        /// <summary>
        /// Same weighting as the barcode digit, but remainders 0, 1 and 10 all give 0. For "123",
        /// 3×2 + 2×3 + 1×4 = 16, remainder 5, digit 6. A non-digit character makes int.Parse throw.
        /// </summary>
        private int CalcularDVCedente(string codigoCedente)
        {
            int peso = 2;
            int soma = 0;

            for (int i = codigoCedente.Length - 1; i >= 0; i--)
            {
                int valor = int.Parse(codigoCedente[i].ToString());
                soma += valor * peso;
                peso++;
                if (peso > 9)
                    peso = 2;
            }

            int mod = soma % 11;

            int dv;

            if (mod == 0 || mod == 1)
                dv = 0;
            else if (mod == 10)
                dv = 0;
            else
                dv = 11 - mod;

            return dv;
        }

        // Codigos de retorno da API ligados ao produto/carteira da conta
        private static readonly string[] _errosDeCarteira = new[]
        {
            "CBTT0552",
            "CBTT0411",
            "CBTT0412",
            "CBTT0928",
            "CBTT0929"
        };
    }
}
