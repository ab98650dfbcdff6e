using BancosIntegracao.API;
using BancosIntegracao.API.ClientPartial;
using BancosIntegracao.API.Sicoob;
using BancosIntegracao.API.Sicoob.DTO;
using Lorlaren.Boleto.BancosApi.Request;
using Lorlaren.Boleto.BancosApi.Response.Sicoob;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading.Tasks;

namespace Lorlaren.Boleto.BancosApi.Bancos;

/// <summary>
/// Implements IBancoBoletoApi for Sicoob, and instances come only from Create. Each operation
/// builds its own SicoobApi client.
/// </summary>
public sealed class SicoobBoletoApi : IBancoBoletoApi
{
    SicoobConfiguracoes _config { get; set; }
    Ambiente _ambiente { get; set; }
    Conta _conta { get; set; }
    Empresa _Beneficiario { get; set; }

    // Construtor privado
    private SicoobBoletoApi(Conta conta)
    {
        // SetarConfiguracao runs first and, besides building the client configuration, loads the
        // account's company into _Beneficiario. GerarBoletoAsync later reads that field for
        // BeneficiarioFinal.
        _config = SetarConfiguracao(conta);
        _conta = conta;
        // Any value other than Producao selects homologation.
        _ambiente = conta.ApiAmbiente == AmbienteAPI.Producao ? Ambiente.Producao : Ambiente.Homologacao;
    }

    // Método de fábrica estático
    internal static SicoobBoletoApi Create(Conta conta)
    {
        return new SicoobBoletoApi(conta);
    }

    public async Task<BoletoResponseApiDto> GerarBoletoAsync(Fatura fatura)
    {
        SicoobApi sicoob = new SicoobApi(_ambiente, _config, 60);

        // NossoNumero joins IdEmpresa after LimitarString(3) with Id after LimitarString(17), then
        // parses with StrToIntDef(0). Example: IdEmpresa 12 and Id 345 give "12345" → 12345.
        // NumeroContaCorrente likewise joins number and digit: "1234" + "5" → 12345. DataEmissao
        // comes from the local clock.
        SicoobBoletoRequestDTO boletoRequest = new SicoobBoletoRequestDTO()
        {
            NumeroCliente = _conta.Convenio.StrToLongDef(0),
            CodigoModalidade = 1,
            NumeroContaCorrente = (_conta.ContaNumero + _conta.ContaDigito).StrToIntDef(0),
            CodigoEspecieDocumento = "DM",
            DataEmissao = DateTime.Now.ToString("yyyy-MM-dd"),
            SeuNumero = fatura.Id.ToString().LimitarString(17),
            NossoNumero = $"{fatura.IdEmpresa.ToString().LimitarString(3)}{fatura.Id.ToString().LimitarString(17)}".StrToIntDef(0),
            IdentificacaoBoletoEmpresa = "", // campo opcional, pode ser usado para identificar o pedido ou fatura
            IdentificacaoEmissaoBoleto = _conta.BoletoEmissor == EmissaoBoleto.Propria ? 1 : 2, // 1 - Cooperado, 2 - Cooperativa
            IdentificacaoDistribuicaoBoleto = 2, // 1 - Cooperado, 2 - Cooperativa
            Valor = Math.Round(fatura.ValorAberto, 2), // valor do boleto, deve ser maior que 0
            DataVencimento = fatura.Vencimento.ToString("yyyy-MM-dd"),
            TipoDesconto = 0, // 0 - sem desconto, 1 - percentual, 2 - valor fixo
            NumeroParcela = 1, // número da parcela, para boletos parcelados, caso contrário deixar 1
            Aceite = false, // indica se o pagador aceitou o boleto ou não, geralmente é false para boletos emitidos
            Pagador = new PagadorSicoobDto()
            {
                NumeroCpfCnpj = fatura.Pessoa.Cnpj.OnlyNumber(false),
                Nome = fatura.Pessoa.RazaoSocial,
                Endereco = $"{fatura.Pessoa.EnderecoPrincipal.Endereco.Logradouro}, {fatura.Pessoa.EnderecoPrincipal.Endereco.Numero}",
                Bairro = fatura.Pessoa.EnderecoPrincipal.Endereco.Bairro ?? "",
                Cidade = fatura.Pessoa.EnderecoPrincipal.Endereco.Cidade.Nome ?? "",
                Cep = fatura.Pessoa.EnderecoPrincipal.Endereco.Cep ?? "",
                Uf = fatura.Pessoa.EnderecoPrincipal.Endereco.Cidade.Uf.ToString() ?? "",
                Email = string.Empty
            },
            BeneficiarioFinal = new BeneficiarioFinalSicoobDto()
            {
                NumeroCpfCnpj = _Beneficiario.Cnpj.OnlyNumber(false) ?? "",
                Nome = _Beneficiario.RazaoSocial ?? "",
            },
            MensagensInstrucao = new List<string>(), // caso tenha alguma instrução específica para o pagador, pode ser adicionada aqui
            GerarPdf = false, // se deseja que a API gere o PDF do boleto, caso contrário deixar false
            RateioCreditos = null,
            CodigoCadastrarPIX = 2, // 0 = Não gerar PIX, 1 = Para gerar um QrCode + pix copia e cola, 2 = Para gerar QrCode + copia e cola e padrão, 3 = Para gerar QrCode + copia e cola com vencimento complementar
            NumeroContratoCobranca = 0, // campo opcional, pode ser usado para identificar o contrato de cobrança, caso contrário deixar 0
            CodigoNegativacao = 3, // 0 = Cooperado não permite negativação,1 = Cooperado permite e será enviado ao SPC/Serasa,2 = Cooperado permite e enviar ao SPC/Serasa ,3 = Cooperado permite e não será enviado ao SPC/Serasa,4 = Permite e será suspenso caso o boleto seja encaminhado para Cartório,5 = Cooperado permite, mas não envia para negativação e não faz protesto
            CodigoProtesto = 3,// 0 = Sem protesto,1 = Envia para o cartório após o vencimento de D dias úteis,3 = Sem cobrança de protesto,4 = Cobrança de protesto para dívida vencida e não paga
        };

        // Protest and negativação are mutually exclusive. The check runs after the request is
        // built but before any call to the bank, so nothing is registered when both are set.
        if (_conta.DiasProtesto > 0 && _conta.DiasNegativacao > 0)
        {
            throw new ArgumentException("Não é possível informar dias de protesto e negativação ao mesmo tempo.");
        }
        // This one-day offset is added to the fine and interest start dates and also to the
        // protest and negativação day counts. Example: DiasProtesto 5 sends NumeroDiasProtesto 6,
        // while the instruction text still says 5.
        int DiasAposVencimentoParaMulta = 1; // campo opcional, pode ser usado para calcular multa, juros ou protesto após o vencimento com N dias
        

        if(_conta.DiasProtesto > 0)
        {
            // Define o código de protesto com vencimento
            boletoRequest.CodigoProtesto = 1; // 1 = Envia para o cartório após o vencimento de D dias úteis
            boletoRequest.NumeroDiasProtesto = _conta.DiasProtesto + DiasAposVencimentoParaMulta;
            boletoRequest.MensagensInstrucao.Add($"SUJ. À PROTESTO APÓS {_conta.DiasProtesto} DIAS VENC.");
        }
        if(_conta.DiasNegativacao > 0)
        {
            // Define o código de negativação com vencimento
            boletoRequest.CodigoNegativacao = 2; // 2 = Cooperado permite e enviar ao SPC/Serasa
            boletoRequest.NumeroDiasNegativacao = _conta.DiasNegativacao + DiasAposVencimentoParaMulta;
            boletoRequest.MensagensInstrucao.Add($"SUJ. A NEGATIVAR APÓS {_conta.DiasNegativacao} DIAS VENC.");
        }
        decimal multa = _conta.Multa;
        decimal jurosAoMes = _conta.Mora;
        if(multa > 0)
        {
            // Define o tipo de multa como valor fixo
            boletoRequest.TipoMulta = 2; // 1 = Percentual, 2 = Valor fixo
            // The fine is sent rounded to three decimals, while the instruction text below shows
            // it with two.
            boletoRequest.ValorMulta = Math.Round(multa, 3);
            boletoRequest.DataMulta = fatura.Vencimento.AddDays(DiasAposVencimentoParaMulta).ToString("yyyy-MM-dd"); // um dia após o vencimento, para definir a multa

            // Instruções Opcionais para exibir juros e multa em formato legível (máx. 80 caracteres)
            string mensagemInstrucao = $"Multa p/ atraso: {boletoRequest.ValorMulta:N2}%";
            boletoRequest.MensagensInstrucao.Add(mensagemInstrucao);

        }
        if(jurosAoMes > 0)
        {
            // Mora is read as a monthly percentage spread over a 30-day month. Example: Mora 3
            // gives 0.001 a day, so on Valor 1000.00 ValorJurosMora becomes 1.0000. The text below
            // shows it in the current culture's currency format.
            decimal jurosAoDia = jurosAoMes / 100 / 30; // 30 dias no mês

            // Define o tipo de juros como valor fixo ao dia
            boletoRequest.TipoJurosMora = 1; // 1 = Percentual, 2 = Valor fixo ao dia
            boletoRequest.ValorJurosMora = Math.Round(boletoRequest.Valor * jurosAoDia, 4);
            boletoRequest.DataJurosMora = fatura.Vencimento.AddDays(DiasAposVencimentoParaMulta).ToString("yyyy-MM-dd"); // um dia após o vencimento, para definir os juros

            // Instruções Opcionais para exibir juros e multa em formato legível (máx. 80 caracteres)
            string mensagemInstrucao = $"Juros p/ dia de atraso: {boletoRequest.ValorJurosMora:C4}";

            boletoRequest.MensagensInstrucao.Add(mensagemInstrucao);
        
        }



        var response = await sicoob.RegistrarBoletoAsync(boletoRequest);

        // The JSON round trip maps the client's response onto the local DTO. With default options,
        // property names must match exactly, and anything unmatched keeps its default value.
        var json = JsonSerializer.Serialize(response, new JsonSerializerOptions { WriteIndented = true });

        var dados = JsonSerializer.Deserialize<SicoobRegistroBoletoResponseDTO>(json, new JsonSerializerOptions { WriteIndented = true });

        var retorno = new BoletoResponseApiDto(dados)
        {
            Agencia = _conta.AgenciaNumero
        };
        // The digit is computed only when it is missing and a Cedente exists. It is written back
        // onto the shared Conta, so later calls on the same account reuse it.
        if (_conta.CedenteDigito.IsNull() && _conta.Cedente.IsNotNull())
        {
            _conta.CedenteDigito = CalcularDVCedente(_conta.Cedente).ToString();
        }

        foreach(var item in boletoRequest.MensagensInstrucao)
        {
            // Each instruction line ends with a newline. If Mensagem starts null, the first +=
            // treats it as empty.
            retorno.Mensagem += item + Environment.NewLine;
        }

        return retorno;
    }

    /// <summary>
    /// Payers come from the local slips listed by liquidation. datai and dataf are passed only to
    /// the bank query, which runs once per distinct payer.
    /// </summary>
    public async Task<List<ItemLiquidacaoApiDto>> ConsultarLiquidados(DateTime datai, DateTime dataf)
    {
        List<Pessoa> pessoas = new List<Pessoa>();
        using (Conexao cnx = new Conexao())
        {
            var boletos = new FaturaBoletoDal(cnx).Listar(null, _conta, TipoFiltroDataFaturaBoleto.Baixa, null, null, null, null, null, false, CargaBusca.Grade);
            foreach (var boleto in boletos)
            {
                // Payers are deduplicated by Id. Only the first slip of each payer gets the fully
                // loaded Pessoa; later slips keep the one they came with.
                var existe = pessoas.Find(x => x.Id == boleto.Fatura.Pessoa.Id);
                if(existe is null)
                {
                    boleto.Fatura.Pessoa =  new PessoaDal(cnx).Carregar(boleto.Fatura.Pessoa.Id);
                    pessoas.Add(boleto.Fatura.Pessoa);    
                }
            }
        }
        List<ItemLiquidacaoApiDto> retorno = new List<ItemLiquidacaoApiDto>();
        foreach(var pessoa in pessoas)
        {
            string cnpj = pessoa.Cnpj.OnlyNumber(false);
            // Both branches below overwrite this value, so TitularNumero never reaches the query.
            string codigoCliente = _conta.TitularNumero;
            var sicoob = new SicoobApi(_ambiente, _config, 30);

            // Homologation always uses a fixed CNPJ and client code, so every payer sends the same
            // query there.
            if (_ambiente == Ambiente.Homologacao)
            {
                cnpj = "12345678901"; // CNPJ de homologação
                codigoCliente = "12345678"; // Código do cliente de homologação
            }
            else
            {
                codigoCliente = _conta.Convenio;
                cnpj = pessoa.Cnpj.OnlyNumber(false);
            }

            var jsonConsulta = JsonSerializer.Serialize(await sicoob.ConsultarBoletoPorPagadorAsync(cnpj,codigoCliente,3, datai.ToString("yyyy-MM-dd"), dataf.ToString("yyyy-MM-dd")), new JsonSerializerOptions { WriteIndented = true });

            Lorlaren.Boleto.BancosApi.Response.Sicoob.SicoobConsultaPorPagadorResponseDTO dados = JsonSerializer.Deserialize<Lorlaren.Boleto.BancosApi.Response.Sicoob.SicoobConsultaPorPagadorResponseDTO>(jsonConsulta, new JsonSerializerOptions { WriteIndented = true });

            // A payer with no Resultado adds nothing to the list.
            if(dados.Resultado is not null)
            {
                foreach (Lorlaren.Boleto.BancosApi.Response.Sicoob.SicoobConsultaPorPagadorBoleto item in dados.Resultado)
                {
                    ItemLiquidacaoApiDto itemLiquidacao = new ItemLiquidacaoApiDto();
                    itemLiquidacao.Agencia = _conta.AgenciaNumero;
                    itemLiquidacao.CodigoBeneficiario = _conta.ContaNumero.PadLeft(7, '0');
                    itemLiquidacao.CooperativaPostoBeneficiario = "0000"; // O Sicoob não informa a cooperativa na consulta, então não tem como saber o posto
                    itemLiquidacao.NossoNumero = item.NossoNumero.ToString();
                    itemLiquidacao.SeuNumero = item.SeuNumero;
                    itemLiquidacao.TipoCarteira = "09";
                    itemLiquidacao.DataPagamento = null;
                    itemLiquidacao.Valor = Math.Round(item.Valor, 2);
                    // ValorLiquidado is summed here from the returned fields: Valor + fine +
                    // interest, rounded to two places. Example: 100.00 + 2.00 + 0.333 gives
                    // 102.33. DataPagamento stays null.
                    itemLiquidacao.ValorLiquidado = Math.Round(item.Valor + item.ValorMulta + item.ValorJurosMora, 2);
                    itemLiquidacao.VlrJuros = item.ValorJurosMora;
                    itemLiquidacao.DescontoLiquido = 0;
                    itemLiquidacao.VlrMulta = item.ValorMulta;
                    itemLiquidacao.AbatimentoLiquido = 0;
                    itemLiquidacao.TipoLiquidacao = "";
                    retorno.Add(itemLiquidacao);

                    // The pause sits inside the per-slip loop, so a payer with 50 returned slips
                    // adds 10 seconds.
                    await Task.Delay(200); // Delay para evitar sobrecarga na API
                }
            }
        }

        return retorno;
    }

    public async Task<ConsultaBoletoAuxiliar?> ConsultarNossoNumero(string nossoNumero)
    {
        var sicoob = new SicoobApi(_ambiente, _config, 30);
        string numerocliente;
        string codigomodalidade;

        if (_ambiente == Ambiente.Homologacao)
        {
            numerocliente = "123456"; // Código do cliente de homologação
            codigomodalidade = "1"; // Código da modalidade de homologação
            // In homologation the caller's nossoNumero is replaced as well, so the argument is
            // ignored there.
            nossoNumero = "12345678"; // Nosso número de homologação
        }
        else
        {
            codigomodalidade = "1";
            numerocliente = _conta.Convenio;
        }
        if (_conta.CedenteDigito.IsNull() && _conta.Cedente.IsNotNull())
        {
            _conta.CedenteDigito = CalcularDVCedente(_conta.Cedente).ToString();
        }

        // nossoNumero is parsed with StrToIntDef and a default of 0.
        var json = JsonSerializer.Serialize(await sicoob.ConsultarBoletosAsync(numerocliente, codigomodalidade, null,null,nossoNumero.StrToIntDef(0)), new JsonSerializerOptions { WriteIndented = true });

        

        SicoobConsultaUnicaResponseDTO response = JsonSerializer.Deserialize<SicoobConsultaUnicaResponseDTO>(json, new JsonSerializerOptions { WriteIndented = true });

        // A missing Resultado yields null rather than an exception.
        if(response?.Resultado == null)
        {
            return null;
        }

        return new ConsultaBoletoAuxiliar(response);
    }
    public Task<byte[]> GerarPdfAsync(string linhadigitavel)
    {
        throw new NotImplementedException("Não implementado para o banco Sicoob");
    }

    /// <summary>
    /// Only one of the nine change objects may be set per call, and zero or more than one throws.
    /// ValorNominal is not counted, so it is sent only alongside exactly one other change. A
    /// request holding ValorNominal alone is rejected.
    /// </summary>
    public async Task<bool> AlterarBoletoAsync(BoletoAlteracaoRequestDTO alteracao)
    {
        try
        {
            // Validar se pelo menos uma alteração foi informada
            if (alteracao == null)
            {
                throw new ArgumentNullException(nameof(alteracao), "Os dados de alteração não podem ser nulos");
            }

            if (string.IsNullOrWhiteSpace(alteracao.NossoNumero))
            {
                throw new ArgumentException("Nosso número é obrigatório para alteração do boleto");
            }

            // Contar quantos objetos de alteração foram informados
            int countAlteracoes = 0;
            if (alteracao.SeuNumero != null) countAlteracoes++;
            if (alteracao.Desconto != null) countAlteracoes++;
            if (alteracao.Abatimento != null) countAlteracoes++;
            if (alteracao.Multa != null) countAlteracoes++;
            if (alteracao.JurosMora != null) countAlteracoes++;
            if (alteracao.RateioCredito != null) countAlteracoes++;
            if (alteracao.Pix != null) countAlteracoes++;
            if (alteracao.ProrrogacaoVencimento != null) countAlteracoes++;
            if (alteracao.ProrrogacaoLimitePagamento != null) countAlteracoes++;

            if (countAlteracoes == 0)
            {
                throw new ArgumentException("Nenhuma alteração foi informada. Informe um dos objetos: seuNumero, desconto, abatimento, multa, jurosMora, rateioCredito, pix, prorrogacaoVencimento ou prorrogacaoLimitePagamento");
            }

            if (countAlteracoes > 1)
            {
                throw new ArgumentException($"A API Sicoob aceita apenas UMA alteração por requisição. Foram informados {countAlteracoes} objetos de alteração. Envie cada alteração em uma chamada separada.");
            }

            // Criar instância da API
            var sicoob = new SicoobApi(_ambiente, _config, 30);

            // Converter o DTO da requisição para o formato esperado pela API do Sicoob
            var alteracaoDto = new SicoobBoletoAlteracaoDTO
            {
                NumeroCliente = alteracao.NumeroCliente,
                CodigoModalidade = alteracao.CodigoModalidade
            };

            // Mapear os dados de alteração
            if (alteracao.SeuNumero != null)
            {
                alteracaoDto.SeuNumero = new SicoobSeuNumero
                {
                    SeuNumero = alteracao.SeuNumero.SeuNumero,
                    IdentificacaoBoletoEmpresa = alteracao.SeuNumero.IdentificacaoBoletoEmpresa
                };
            }

            if (alteracao.Desconto != null)
            {
                alteracaoDto.Desconto = new SicoobDesconto
                {
                    TipoDesconto = alteracao.Desconto.TipoDesconto,
                    DataPrimeiroDesconto = alteracao.Desconto.DataPrimeiroDesconto?.ToString("yyyy-MM-dd"),
                    ValorPrimeiroDesconto = alteracao.Desconto.ValorPrimeiroDesconto,
                    DataSegundoDesconto = alteracao.Desconto.DataSegundoDesconto?.ToString("yyyy-MM-dd"),
                    ValorSegundoDesconto = alteracao.Desconto.ValorSegundoDesconto,
                    DataTerceiroDesconto = alteracao.Desconto.DataTerceiroDesconto?.ToString("yyyy-MM-dd"),
                    ValorTerceiroDesconto = alteracao.Desconto.ValorTerceiroDesconto
                };
            }

            if (alteracao.Abatimento != null)
            {
                alteracaoDto.Abatimento = new SicoobAbatimento
                {
                    ValorAbatimento = alteracao.Abatimento.ValorAbatimento
                };
            }

            if (alteracao.Multa != null)
            {
                alteracaoDto.Multa = new SicoobMulta
                {
                    TipoMulta = alteracao.Multa.TipoMulta,
                    DataMulta = alteracao.Multa.DataMulta.ToString("yyyy-MM-dd"),
                    ValorMulta = alteracao.Multa.ValorMulta
                };
            }

            if (alteracao.JurosMora != null)
            {
                alteracaoDto.JurosMora = new SicoobJurosMora
                {
                    TipoJurosMora = alteracao.JurosMora.TipoJurosMora,
                    DataJurosMora = alteracao.JurosMora.DataJurosMora.ToString("yyyy-MM-dd"),
                    ValorJurosMora = alteracao.JurosMora.ValorJurosMora
                };
            }

            if (alteracao.RateioCredito != null)
            {
                alteracaoDto.RateioCredito = new SicoobRateioCredito
                {
                    TipoOperacao = alteracao.RateioCredito.TipoOperacao,
                    RateioCreditos = new List<SicoobRateioCreditoItem>()
                };

                // A missing item list is sent as an empty list.
                if (alteracao.RateioCredito.RateioCreditos != null)
                {
                    foreach (var rateioItem in alteracao.RateioCredito.RateioCreditos)
                    {
                        alteracaoDto.RateioCredito.RateioCreditos.Add(new SicoobRateioCreditoItem
                        {
                            NumeroBanco = rateioItem.NumeroBanco,
                            NumeroAgencia = rateioItem.NumeroAgencia,
                            NumeroContaCorrente = rateioItem.NumeroContaCorrente,
                            ContaPrincipal = rateioItem.ContaPrincipal,
                            CodigoTipoValorRateio = rateioItem.CodigoTipoValorRateio,
                            ValorRateio = rateioItem.ValorRateio,
                            CodigoTipoCalculoRateio = rateioItem.CodigoTipoCalculoRateio,
                            NumeroCpfCnpjTitular = rateioItem.NumeroCpfCnpjTitular,
                            NomeTitular = rateioItem.NomeTitular,
                            CodigoFinalidadeTed = rateioItem.CodigoFinalidadeTed,
                            CodigoTipoContaDestinoTed = rateioItem.CodigoTipoContaDestinoTed,
                            QuantidadeDiasFloat = rateioItem.QuantidadeDiasFloat,
                            DataFloatCredito = rateioItem.DataFloatCredito?.ToString("yyyy-MM-dd")
                        });
                    }
                }
            }

            if (alteracao.Pix != null)
            {
                alteracaoDto.Pix = new SicoobPix
                {
                    UtilizarPix = alteracao.Pix.UtilizarPix
                };
            }

            if (alteracao.ProrrogacaoVencimento != null)
            {
                alteracaoDto.ProrrogacaoVencimento = new SicoobProrrogacaoVencimento
                {
                    DataVencimento = alteracao.ProrrogacaoVencimento.DataVencimento.ToString("yyyy-MM-dd")
                };
            }

            if (alteracao.ProrrogacaoLimitePagamento != null)
            {
                alteracaoDto.ProrrogacaoLimitePagamento = new SicoobProrrogacaoLimitePagamento
                {
                    DataLimitePagamento = alteracao.ProrrogacaoLimitePagamento.DataLimitePagamento.ToString("yyyy-MM-dd")
                };
            }

            if (alteracao.ValorNominal != null)
            {
                alteracaoDto.ValorNominal = new SicoobValorNominal
                {
                    Valor = alteracao.ValorNominal.Valor
                };
            }

            // Realizar a alteração
            await sicoob.AlterarBoletoAsync(alteracao.NossoNumero, alteracaoDto);

            return true;
        }
        catch (Exception ex)
        {
            // Every failure, including the argument checks above, is logged and rethrown as a
            // plain Exception whose message starts with "Motivo - ". Callers therefore never see
            // ArgumentException; the original stays as InnerException.
            Funcoes.GravarLog("Erro ao alterar boleto Sicoob: " + ex.StackTrace + " - " + ex.Message);
            throw new System.Exception("Motivo - " + ex.Message, ex);
        }
    }

    #region Metodos auxiliares
    SicoobConfiguracoes SetarConfiguracao(Conta contaBoleto)
    {

        // The company is loaded with CargaBusca.Completa and its DadosCertificado is dereferenced
        // right after. If that data is absent, construction fails.
        using (var cnn = new Conexao())
        {
            _Beneficiario = new EmpresaDal(cnn).Carregar(contaBoleto.IdEmpresa, CargaBusca.Completa);
        }

        return new SicoobConfiguracoes()
        {
            ClientId = contaBoleto.ApiClientId,
            CertificadoBytes = _Beneficiario.DadosCertificado.Arquivo,
            SenhaCertificado = _Beneficiario.DadosCertificado.Senha
        };
    }

    /// <summary>
    /// Modulo 11 with weights 2 to 9, cycling from the rightmost digit. Results of 10 or 11 become
    /// 1. Example: a sum of 100 leaves 1, 11 - 1 = 10, so the digit is 1. Any non-digit character
    /// makes int.Parse throw.
    /// </summary>
    int CalcularDVCodigoBarras(string codigobarras43digitos)
    {
        int[] peso = new int[] { 2, 3, 4, 5, 6, 7, 8, 9 };
        int sum = 0, j = 0;
        for (int i = codigobarras43digitos.Length - 1; i >= 0; i--)
        {
            int num = int.Parse(codigobarras43digitos[i].ToString());
            sum += num * peso[j++];
            if (j == peso.Length)
                j = 0;
        }
        int resto = (sum % 11);
        int dv = 11 - resto;
        if (dv == 0 || dv == 10 || dv == 11)
            dv = 1;

        return dv;
    }

    /// <summary>
    /// Converte os dados necessários 
    /// </summary>
    string GerarCodigoBarras(DateTime vencimento, decimal valortitulo, string nossonumero)
    {
        string fatorVencimentoTexto;
        string codigobarras = string.Empty;
        try
        {

            //FATOR BASE COM DATA DE REAVALIAÇÃO
            DateTime dtBase = new DateTime(2025, 2, 22);
            DateTime dtBase2 = new DateTime(1997, 10, 07);

            // From dtBase on, the due factor restarts at 1000; a due date seven days after dtBase
            // gives 1007. Before dtBase, the factor counts days from dtBase2.
            if (vencimento >= dtBase)
            {
                int fatorVencimento = (vencimento - dtBase).Days + 1000;
                fatorVencimentoTexto = fatorVencimento.ToString().PadLeft(4, '0');
            }
            else
            {
                fatorVencimentoTexto = (vencimento - dtBase2).Days.ToString().PadLeft(4, '0');
            }
            // The value is in cents, padded to 10 digits: 123.45 becomes "0000012345". Amounts
            // above int.MaxValue cents throw and end in the empty result.
            string valor = Convert.ToInt32(Math.Round(valortitulo, 2) * 100).ToString().PadLeft(10, '0');
            string campolivresemdv = _conta.AgenciaNumero.PadLeft(4, '0') + _conta.Carteira.PadLeft(2, '0') + nossonumero.ToString().PadLeft(11, '0') + _conta.ContaNumero.PadLeft(7, '0') + "0";
            string CodigoPadrao = _conta.BancoNumero.ToString().PadLeft(3, '0') + "9" + fatorVencimentoTexto.ToString().PadLeft(4, '0') + valor + campolivresemdv;
            // The check digit is computed over the 43 characters without it, then inserted as the
            // fifth character.
            int dv = CalcularDVCodigoBarras(CodigoPadrao);
            codigobarras = _conta.BancoNumero.ToString().PadLeft(3, '0') + "9" + dv.ToString() + fatorVencimentoTexto.ToString().PadLeft(4, '0') + valor + campolivresemdv;

        }
        catch
        {
        }
        // Any exception above leaves codigobarras empty, so callers get "" instead of an error.
        return codigobarras;
    }

    /// <summary>
    /// Modulo 11 with weights 2 to 9 from the right. Remainders 0, 1 and 10 give 0; any other gives
    /// 11 - resto. Example: "123" sums 3×2 + 2×3 + 1×4 = 16, remainder 5, digit 6.
    /// </summary>
    int CalcularDVCedente(string codigoCedente)
    {
        // Peso inicial deve começar com 2
        int[] pesos = { 2, 3, 4, 5, 6, 7, 8, 9 };
        int soma = 0;
        int pesoIndex = 0;

        // Percorrer da direita para a esquerda
        for (int i = codigoCedente.Length - 1; i >= 0; i--)
        {
            int num = int.Parse(codigoCedente[i].ToString());
            soma += num * pesos[pesoIndex];

            // Avança para o próximo peso: 2, 3, 4, 5, 6, 7, 8, 9, 2, 3...
            pesoIndex = (pesoIndex + 1) % 8;
        }

        int resto = soma % 11;
        if (resto == 0 || resto == 1)
        {
            return 0;
        }
        else if (resto == 10)
        {
            return 0;
        }
        else
        {
            return 11 - resto;    
        }
        
    }
    #endregion
}
