/*
 * Registers Sicredi boletos for an invoice, downloads their PDFs, lists settlements day by day and
 * looks up a boleto by its nosso número. The constructor derives the credentials and the endpoint
 * from the Conta once. Each public method then builds its own SicrediAPI client from those two
 * fields, so calls share no client state. GerarBoletoAsync builds the request from the Fatura and
 * the Conta: the payer comes from GetPagador, then protest or negativation rules, fine and
 * interest. The notice lines it adds to the request are also copied into the returned message.
 * Changing an existing boleto is not supported.
 */
using BancosIntegracao.API;
using BancosIntegracao.API.Sicredi;
using BancosIntegracao.API.Sicredi.DTOs;
using Lorlaren.Boleto.BancosApi.Request;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Excecao;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Lorlaren.Boleto.BancosApi.Bancos
{
    /// <summary>
    /// Classe integracao  api Sicredi
    /// </summary>
    public sealed class SicrediBoletoApi : IBancoBoletoApi
    {
        #region "declarações locais"
        /// <summary>
        /// Built once in the constructor. In homologation these are fixed values; otherwise they
        /// are the account's own API credentials.
        /// </summary>
        SicrediConfiguracoes _config { get; set; }
        /// <summary>
        /// Read by every public method to choose the client endpoint. ConsultarNossoNumero also
        /// checks it to replace the number being queried.
        /// </summary>
        BancosIntegracao.API.ClientPartial.Ambiente _ambiente { get; set; }
        /// <summary>
        /// Supplies the protest, negativation, fine and interest settings to GerarBoletoAsync, and
        /// the account number to both queries.
        /// </summary>
        Conta _conta { get; set; }
        private ConexaoConfiguracao _ConexaoConfiguracao { get; set; }

        #endregion

        /// <summary>
        /// The constructor is private, so outside this class an instance can only be made through
        /// this factory, which passes the account through unchanged.
        /// </summary>
        internal static SicrediBoletoApi Create(Conta conta)
        {
            return new SicrediBoletoApi(conta);
        }

        private SicrediBoletoApi(Conta conta)
        {
            // SetConfiguracao and the endpoint choice both read ApiAmbiente, but each tests a
            // different value. An ambiente that is neither Producao nor Homologacao therefore uses
            // the account's credentials with the homologation endpoint.
            _config = SetConfiguracao(conta);
            _conta = conta;
            // Only AmbienteAPI.Producao selects the production endpoint. Every other value falls
            // back to Teste.
            _ambiente = conta.ApiAmbiente == AmbienteAPI.Producao ? BancosIntegracao.API.ClientPartial.Ambiente.Producao : BancosIntegracao.API.ClientPartial.Ambiente.Homologacao;
        }
        /// <summary>
        /// Gerar um boleto na api do banco.
        /// </summary>
        /// <param name="fatura"></param>
        /// <returns>BoletoResponseApiDto</returns>
        public async Task<BoletoResponseApiDto> GerarBoletoAsync(Fatura fatura)
        {
            var sicredi = new SicrediAPI(_ambiente, _config, 60);

            var boletoRequest = new SicrediBoletoRequestDto()
            {
                CodigoBeneficiario = _config.Beneficioario,
                NossoNumero = null,
                SeuNumero = String.Format("{0}", fatura.Id).PadLeft(9,'0'),
                TipoCobranca = TipoCobrancaEnum.NORMAL,
                Valor = Math.Round(fatura.ValorAberto, 2),
                DataVencimento = fatura.Vencimento,
                EspecieDocumento = EspecieDocumentoEnum.DUPLICATA_MERCANTIL_INDICACAO,
                PostarBoleto = ConfirmarEnum.NAO,
                BeneficiarioFinal = null,
                Pagador = GetPagador(fatura),
            };

            /*Mensagens*/
            boletoRequest.Informativos = new List<string> { String.Format("Referênte à fatura {0}", fatura.Id) };

            if (boletoRequest.NossoNumero?.Length > 9)
            {
                boletoRequest.NossoNumero = Funcoes.LimitarString(boletoRequest.NossoNumero, 9);
            }            
            /*Mensagens*/

            if (_conta.DiasProtesto > 0 && _conta.DiasNegativacao > 0)
                throw new ArgumentException("Não é possível informar dias de protesto e negativação ao mesmo tempo.");

            // Only the values sent to the bank include the extra day; the notice keeps the
            // configured count. With DiasProtesto 5, DiasProtestoAuto is 6 and the text says "APÓS
            // 5 DIAS".
            var _diasPlusVencido = 1; //sicredi precisa somar + 1 dia vencido pra entrar na regra.

            /*Protesto/negativacao*/
            if (_conta.DiasProtesto > 0)
            {
                boletoRequest.DiasProtestoAuto = _conta.DiasProtesto + _diasPlusVencido;
                boletoRequest.Informativos.Add(String.Format("SUJEITO A PROTESTO APÓS {0} DIAS VENCIDO", _conta.DiasProtesto));
            }

            if (_conta.DiasNegativacao > 0)
            {
                boletoRequest.DiasNegativacaoAuto = _conta.DiasNegativacao + _diasPlusVencido;
                boletoRequest.Informativos.Add(String.Format("SUJEITO A NEGATIVAÇÃO APÓS {0} DIAS VENCIDO", _conta.DiasNegativacao));
            }
            /*Protesto/negativacao*/

            /*Multa*/
            var mora = _conta.Mora;
            var multa = _conta.Multa;

            if (multa > decimal.Zero)
            {
                boletoRequest.Multa = multa;
                // N2 uses the current culture, so a Multa of 2 prints as "2.00" or "2,00"
                // depending on the thread culture.
                var msg_multa = String.Format("Cobrar multa de {0:N2}% no atraso", boletoRequest.Multa);
                boletoRequest.Informativos.Add(msg_multa);
            }

            if (mora > decimal.Zero)
            {
                boletoRequest.TipoJuros = TipoJurosEnum.PERCENTUAL;
                boletoRequest.TipoJurosPercentual = TipoJurosPercentualEnum.MENSAL;
                // The monthly rate is sent as is. For the notice it is spread over a 30-day month and
                // rounded to 4 places. A Mora of 2.00 gives 0.0667, which the notice prints as a daily rate.
                boletoRequest.Juros = mora;
                var msg_mora = String.Format("Cobrar juros de {0:N4} % por dia de atraso", Math.Round( mora / new decimal( 30 ), 4));
                boletoRequest.Informativos.Add(msg_mora);
            }
            /*Multa*/

            var response = await sicredi.RegistrarBoletoAsync(boletoRequest);

            var bresponse = new BoletoResponseApiDto(response);

            // Each notice line is followed by a newline and added in request order: the invoice
            // reference, then protest or negativation, fine and interest. A null Mensagem is
            // treated as empty by string concatenation.
            foreach (var item in boletoRequest.Informativos)
            {
                bresponse.Mensagem += item + Environment.NewLine;
            }

            return bresponse;
        }
        /// <summary>
        /// Cria um pdf em byte[] do api Sicredi
        /// </summary>
        /// <param name="linhadigitavel"></param>
        /// <returns>Array de Bytes</returns>
        public async Task<byte[]> GerarPdfAsync( string linhadigitavel)
        {
            var sicredi = new SicrediAPI( _ambiente, _config, 30);

            try
            {
                // The result is returned as given by the client.
                return await sicredi.ImprimirBoletoAsync(linhadigitavel);
            }
            catch (Exception ex)
            {
                // Any exception is logged and turned into a null result, so callers must check for
                // null rather than catch errors.
                Funcoes.GravarLog(ex.StackTrace + " - " + ex.Message);
                return null;
            }
        }
        /// <summary>
        /// Consulta liquidações no intervalo passado.
        /// </summary>
        /// <param name="datai">Data Inicio</param>
        /// <param name="dataf">Data Fim</param>
        /// <returns>Lista de pagamentos</returns>
        public async Task<List<ItemLiquidacaoApiDto>> ConsultarLiquidados(DateTime datai, DateTime dataf)
        {
            var sicredi = new SicrediAPI(_ambiente, _config, 30);
            var retorno = new List<ItemLiquidacaoApiDto>();

            // Queries one calendar day per request, both ends included, comparing dates only. From
            // the 1st to the 3rd gives three requests, each preceded by a one-second wait. A start
            // after the end returns an empty list without calling the bank.
            while (datai.Date <= dataf.Date)
            {
                await Task.Delay(1000);
            
                foreach (var item in (await sicredi.ConsultarLiquidadosAsync(_conta.ContaNumero, datai)).Items)
                {
                    retorno.Add(new ItemLiquidacaoApiDto(item));
                }

                // AddDays keeps the time of day of datai, so every request carries the same time
                // part as the original start.
                datai = datai.AddDays(1);
            }

            return retorno;

        }
        /// <summary>
        /// Consulta os dados do boleto pelo nosso numero.
        /// </summary>
        /// <param name="nossoNumero">Nosso numero</param>
        /// <returns>Objeto com os dados do boleto e asuntos do banco</returns>
        public async Task<ConsultaBoletoAuxiliar> ConsultarNossoNumero(string nossoNumero)
        {
            var sicredi = new SicrediAPI(_ambiente, _config, 30);

            // In homologation the caller's number is ignored and a fixed one is queried instead.
            if (_ambiente == BancosIntegracao.API.ClientPartial.Ambiente.Homologacao)
            {
                nossoNumero = "123456789";
            }

            var resposta = await sicredi.ConsultarNossoNumero(_conta.ContaNumero, nossoNumero);

            if (resposta == null)
            {
                // A null reply is reported as an ArgumentException, so the caller receives an
                // exception rather than an empty result.
                throw new ArgumentException("Sem retorno da consulta. Tente novamente");
            }

            var consulta = new ConsultaBoletoAuxiliar(resposta);

            // The PDF is fetched only when the reply carries a linha digitável, after a
            // three-second wait.
            if (Funcoes.IsNotNull(resposta.LinhaDigitavel))
            {
                await Task.Delay(3000);

                try
                {
                    consulta.Boleto = await sicredi.ImprimirBoletoAsync(resposta.LinhaDigitavel);
                }
                catch (Exception ex)
                {
                    // A failed PDF download is logged only. The consulta is still returned, with
                    // Boleto left unset.
                    Funcoes.GravarLog(ex.StackTrace + " - " + ex.Message);
                }

            }

            return consulta;

        }
        /// <summary>
        /// Retorna o benificiario final.
        /// </summary>
        /// <param name="fatura"></param>
        /// <returns></returns>
        private SicrediBeneficiarioFinalDto GetBeneficiarioFinal(Core.Model.Fatura fatura)
        {
            // For receivables the beneficiary is the company that owns the invoice, loaded from
            // the database. Otherwise it is the invoice's person. This is the reverse of
            // GetPagador's roles.
            if (fatura.Tipo == FaturaTipo.ContasReceber)
            {
                Empresa empresa;

                using (var cnx = new Conexao())
                {
                    // The connection is disposed as soon as the company is loaded, before any
                    // field is read.
                    empresa = new EmpresaDal(cnx).Carregar(fatura.IdEmpresa, CargaBusca.Completa);
                }

                return new SicrediBeneficiarioFinalDto
                {
                    Nome = Funcoes.LimitarString(empresa.RazaoSocial, 40),
                    Documento = Funcoes.LimitarString(Funcoes.OnlyNumber(empresa.Cnpj), 14),
                    TipoPessoa = Funcoes.OnlyNumber(empresa.Cnpj).Length > 11 ? TipoPessoaEnum.PESSOA_JURIDICA : TipoPessoaEnum.PESSOA_FISICA,
                    Cep = Funcoes.LimitarString(Funcoes.OnlyNumber(empresa.EnderecoCep), 8),
                    Cidade = Funcoes.LimitarString(empresa.EnderecoCidade.Nome, 25),
                    Uf = empresa.EnderecoCidade.Uf.ToString(),
                    Logradouro = Funcoes.LimitarString(empresa.EnderecoLogradouro, 40),
                    NumeroEndereco = Funcoes.LimitarString(empresa.EnderecoNumero, 20),
                    Complemento = Funcoes.LimitarString(empresa.EnderecoComplemento, 40),
                    Telefone = Funcoes.LimitarString(Funcoes.IsNotNull(empresa.Telefone1) ? Funcoes.OnlyNumber(empresa.Telefone1) : Funcoes.OnlyNumber(empresa.Telefone2), 11),
                };

            }
            else
            {
                return new SicrediBeneficiarioFinalDto
                {
                    Nome = Funcoes.LimitarString(fatura.Pessoa.NomeFantasia, 40),
                    Documento = Funcoes.LimitarString(Funcoes.OnlyNumber(fatura.Pessoa.Cnpj), 14),
                    TipoPessoa = fatura.Pessoa.TipoPessoa == TipoPessoa.Juridica ? TipoPessoaEnum.PESSOA_JURIDICA : TipoPessoaEnum.PESSOA_FISICA,
                    Cep = Funcoes.LimitarString(Funcoes.OnlyNumber(fatura.Pessoa.EnderecoPrincipal.Endereco.Cep), 8),
                    Cidade = Funcoes.LimitarString(fatura.Pessoa.EnderecoPrincipal.Endereco.Cidade.Nome, 25),
                    Uf = fatura.Pessoa.EnderecoPrincipal.Endereco.Cidade.Uf.ToString(),
                    Logradouro = Funcoes.LimitarString(fatura.Pessoa.EnderecoPrincipal.Endereco.Logradouro, 40),
                    NumeroEndereco = Funcoes.LimitarString(fatura.Pessoa.EnderecoPrincipal.Endereco.Numero, 20),
                    Complemento = Funcoes.LimitarString(fatura.Pessoa.EnderecoPrincipal.Endereco.Complemento, 40),
                    Telefone = Funcoes.LimitarString(fatura.Pessoa.Telefones.Any() ? Funcoes.OnlyNumber(fatura.Pessoa.Telefones.First().Numero) : string.Empty, 11),
                };
            }
        }
        /// <summary>
        /// Retorna o pagador do boleto.
        /// </summary>
        /// <param name="fatura"></param>
        /// <returns></returns>

        private SicrediPagadorDto GetPagador(Core.Model.Fatura fatura)
        {
            // For receivables the payer is the invoice's person. For any other type the payer is
            // the company that owns the invoice, loaded from the database.
            if (fatura.Tipo == FaturaTipo.ContasReceber)
            {
                var pagador = new SicrediPagadorDto()
                {
                    Nome = Funcoes.LimitarString(fatura.Pessoa.RazaoSocial, 40),
                    Documento = Funcoes.LimitarString(Funcoes.OnlyNumber(fatura.Pessoa.Cnpj), 14),
                    TipoPessoa = fatura.Pessoa.TipoPessoa == TipoPessoa.Fisica ? TipoPessoaEnum.PESSOA_FISICA : TipoPessoaEnum.PESSOA_JURIDICA,
                    Endereco = Funcoes.LimitarString( fatura.Pessoa.EnderecoPrincipal.Endereco.Logradouro,39 ),
                    Telefone = Funcoes.LimitarString(fatura.Pessoa.Telefones.Any() ? Funcoes.OnlyNumber(fatura.Pessoa.Telefones.First().Numero) : string.Empty, 20),
                    Email = string.Empty
                };

                // A billing address with Id above zero takes precedence. Address, CEP, city and
                // state then all come from it, otherwise all from the main address, so the four
                // fields never mix sources.
                if (fatura.Pessoa.EnderecoCobranca.Id > 0)
                {
                    // This assignment replaces the 39-character address set in the initializer
                    // with one cut to 40.
                    pagador.Endereco = Funcoes.LimitarString(fatura.Pessoa.EnderecoCobranca.Endereco.Logradouro, 40);
                    pagador.Cep = Funcoes.LimitarString(Funcoes.OnlyNumber(fatura.Pessoa.EnderecoCobranca.Endereco.Cep), 8);
                    pagador.Cidade = Funcoes.LimitarString(fatura.Pessoa.EnderecoCobranca.Endereco.Cidade.Nome, 40);
                    pagador.Uf = fatura.Pessoa.EnderecoCobranca.Endereco.Cidade.Uf.ToString();
                }
                else
                {
                    pagador.Endereco = Funcoes.LimitarString(fatura.Pessoa.EnderecoPrincipal.Endereco.Logradouro, 40);
                    pagador.Cep = Funcoes.LimitarString(Funcoes.OnlyNumber(fatura.Pessoa.EnderecoPrincipal.Endereco.Cep), 8);
                    pagador.Cidade = Funcoes.LimitarString(fatura.Pessoa.EnderecoPrincipal.Endereco.Cidade.Nome, 40);
                    pagador.Uf = fatura.Pessoa.EnderecoPrincipal.Endereco.Cidade.Uf.ToString();
                }

                return pagador;
            }
            else
            {
                Empresa empresa;

                using (var cnx = new Conexao(_ConexaoConfiguracao))
                {
                    empresa = new EmpresaDal(cnx).Carregar(fatura.IdEmpresa, CargaBusca.Completa);
                }

                return new SicrediPagadorDto
                {
                    Nome = Funcoes.LimitarString(empresa.NomeFantasia, 40),
                    Documento = Funcoes.LimitarString(Funcoes.OnlyNumber(empresa.Cnpj), 14),
                    TipoPessoa = Funcoes.OnlyNumber(empresa.Cnpj).Length > 11 ? TipoPessoaEnum.PESSOA_JURIDICA : TipoPessoaEnum.PESSOA_FISICA,
                    Cep = Funcoes.LimitarString(Funcoes.OnlyNumber(empresa.EnderecoCep), 8),
                    Cidade = Funcoes.LimitarString(empresa.EnderecoCidade.Nome, 40),
                    Uf = empresa.EnderecoCidade.Uf.ToString(),
                    Endereco = Funcoes.LimitarString(empresa.EnderecoLogradouro, 40),
                    Telefone = Funcoes.LimitarString(Funcoes.IsNotNull(empresa.Telefone1) ? Funcoes.OnlyNumber(empresa.Telefone1) : Funcoes.OnlyNumber(empresa.Telefone2), 11),
                    Email = Funcoes.LimitarString(empresa.Email, 40),
                };
            }
        }

        /// <summary>
        /// configuracoes API sicrei
        /// </summary>
        /// <returns>SicrediConfiguracoes</returns>
        private static SicrediConfiguracoes SetConfiguracao(Conta ContaBoleto)
        {
            // Only Homologacao gets the fixed test values. Every other ambiente, Producao
            // included, is built from the account's stored credentials.
            if (ContaBoleto.ApiAmbiente == AmbienteAPI.Homologacao)
            {
                return new SicrediConfiguracoes()
                {
                    Username = @"123456789",
                    Cooperativa = @"6789",
                    Posto = @"03",
                    ClientId = @"xyz",
                    ClientSecret = @"xyz",
                    Password = @"<PASSWORD>",
                    ApiKey = @"<API_KEY>",
                    Beneficioario = @"12345"
                };

            }

            return new SicrediConfiguracoes()
            {
                Username = ContaBoleto.ApiUsername,
                Cooperativa = ContaBoleto.AgenciaNumero.ToString(),
                Posto = ContaBoleto.CodigoOperacao,
                ClientId = ContaBoleto.ApiClientId,
                ClientSecret = ContaBoleto.ApiClientSecret,
                Password = ContaBoleto.ApiPassword,
                ApiKey = ContaBoleto.ApiKey,
                Beneficioario = ContaBoleto.ContaNumero
            };


        }
        /// <summary>
        /// Altera um boleto na api do banco
        /// </summary>
        /// <param name="alteracao">BoletoAlteracaoRequestDTO</param>
        /// <returns>bool</returns>
        public Task<bool> AlterarBoletoAsync(BoletoAlteracaoRequestDTO alteracao)
        {
            // The method is not async, so the exception is thrown when it is called rather than
            // stored in a returned task.
            throw new NotImplementedException("Alteração de boleto não implementada para o banco Sicredi");
        }
    }
}
