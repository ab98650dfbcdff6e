/*
 * Converts an application invoice (Dfe) into the Zeus library's NFe object, filling the infNFe
 * groups in a fixed order. The order covers identification and referenced documents, technical
 * responsible, issuer, recipient, purchase, export, additional info, billing, payment, pickup,
 * delivery, transport, items, totals, and finally the access key. Values come from the Dfe, from
 * the issuing Empresa, from the service configuration, and from the global
 * ConfiguracaoLocal.Current and Configuracao.Current settings. Later groups read earlier ones: the
 * recipient name depends on the final tpAmb, the interstate partition totals depend on ide and
 * dest, and ToZeusDet receives the partly built infNFe. The conversion also changes the Dfe
 * itself, setting each item's back reference and replacing the carrier with a record reloaded from
 * the database.
 */
using DFe.Classes.Extensoes;
using DFe.Classes.Flags;
using NFe.Classes;
using NFe.Classes.Informacoes;
using NFe.Classes.Informacoes.Cobranca;
using NFe.Classes.Informacoes.Destinatario;
using NFe.Classes.Informacoes.Detalhe;
using NFe.Classes.Informacoes.Emitente;
using NFe.Classes.Informacoes.Identificacao.Tipos;
using NFe.Classes.Informacoes.Pagamento;
using NFe.Classes.Informacoes.Total;
using NFe.Classes.Informacoes.Transporte;
using NFe.Utils;
using NFe.Utils.NFe;
using Lorlaren.Business;
using Lorlaren.Core;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using System.Security;


namespace Lorlaren.DFe
{
    /// <summary>
    /// Cria uma nfe da dll zeus com base em uma nota 
    /// </summary>
    public static partial class NfeHelper
    {
        /// <summary>
        /// Extension method that returns a new NFe whose only set member is infNFe. Missing numbers
        /// or series on referenced producer notes, coupons or model-1 notes throw ArgumentException
        /// and abort the whole conversion. A UF text that does not match a UnidadeFederativa member
        /// makes Enum.Parse throw. The Dfe passed in is modified along the way.
        /// </summary>
        public static NFe.Classes.NFe ToZeusNfe(this Dfe dfe, Empresa emitente, ConfiguracaoServico configuracao)
        {
            // Read once from the issuer's configuration. Within this method it only decides
            // whether the IBS/CBS totals group is built, and that group in turn decides whether
            // vNFTot is set.
            var aplicarIbsCbs = emitente.ConfiguracaoDfe.AplicarReformaTributaria;

            // The layout version string is derived from the service configuration, so the same Dfe
            // can produce different versions depending on the configuration passed in.
            NFe.Classes.Informacoes.infNFe xNfe = new NFe.Classes.Informacoes.infNFe
            {
                versao = configuracao.VersaoLayout.GetVersaoString()
            };

            #region Grupo de indentificação da nota

            // cNF is derived from the invoice number: the number plus 10000000, kept to its last
            // eight digits, so it always has eight digits and never equals the number. For example,
            // number 42 gives "10000042", and number 12345678 gives "22345678". In production the
            // environment comes from the invoice, otherwise it is forced to homologation. The later
            // recipient name depends on that final value.
            NFe.Classes.Informacoes.Identificacao.ide ide = new NFe.Classes.Informacoes.Identificacao.ide
            {
                verProc = dfe.VersaoAplicativo.Trim(),
                cUF = ToZeusUf(emitente.EnderecoCidade.Uf),
                cMunFG = emitente.EnderecoCidade.Ibge,
                mod = ToZeusModelo(dfe.Modelo),
                serie = dfe.Serie,
                nNF = dfe.Numero,
                cNF = $"{(dfe.Numero + 10000000) % 100000000:D8}",
                dhEmi = dfe.DataHoraEmissao,
                dhSaiEnt = dfe.Modelo == DfeModelo.NFCe ? null : dfe.DataHoraOperacao as DateTimeOffset?,
                natOp = dfe.NaturezaOperacao.Nome,
                tpNF = ToZeusTipoNFe(dfe.Tipo),
                finNFe = ToZeusFinalidade(dfe.Finalidade),
                indFinal = (dfe.IsConsumidorFinal ? ConsumidorFinal.cfConsumidorFinal : ConsumidorFinal.cfNao),
                indPres = ToZeusPresencaComprador(dfe.PresencaComprador),
                tpEmis = ToZeusTipoEmissao(dfe.TipoEmissao),
                tpAmb = Business.ConfiguracaoLocal.Current.ConfiguracaoDfe.AmbienteProducao ? ToZeusAmbiente(dfe.Ambiente) : TipoAmbiente.Homologacao,
                tpImp = (dfe.Modelo == DfeModelo.NFCe) ? TipoImpressao.tiNFCe : TipoImpressao.tiPaisagem,
                procEmi = ProcessoEmissao.peAplicativoContribuinte,
                idDest = ToZeusDestinoOperacao(dfe.Itens.FirstOrDefault().Cfop),
                indPag = null,
                xJust = dfe.TipoEmissao != DfeTipoEmissao.Normal ? dfe.JustificativaContingencia : null,
                dhCont = dfe.DataHoraContingencia ?? DateTimeOffset.MinValue,
            };
            // ide must be attached before the referenced-document loop, because that loop adds
            // entries through xNfe.ide, which is the same object. idDest above is taken from the
            // first item's CFOP and is read again when the totals are built.
            xNfe.ide = ide;

            // The NFref list is created only when there is at least one referenced document, so
            // invoices without references leave ide.NFref null.
            if (dfe.DocumentosReferenciados.Any())
            {
                ide.NFref = new List<NFe.Classes.Informacoes.Identificacao.NFref>();
                // The flags are tested in the order NFe, CTe, producer note, ECF coupon, then
                // model-1 note, and only the first true flag fills its field. The Add at the end
                // of the loop runs for every reference.
                foreach (var nfref in dfe.DocumentosReferenciados)
                {
                    NFe.Classes.Informacoes.Identificacao.NFref referencia = new NFe.Classes.Informacoes.Identificacao.NFref();
                    // The NFe access key is copied exactly as stored, with no digit filtering.
                    if (nfref.IsNFe)
                    {
                        referencia.refNFe = nfref.ChaveNFe;
                    }
                    else if (nfref.IsCTe)
                    {
                        // The CTe key is likewise copied without any formatting.
                        referencia.refCTe = nfref.ChaveCTe;
                    }
                    else if (nfref.IsNotaProdutor)
                    {
                        // The producer's document is classified by digit count: 14 digits fill
                        // CNPJ, 11 fill CPF, and any other length leaves both null. The Uf text
                        // must equal a UnidadeFederativa member name for Enum.Parse to succeed.
                        // Number and series are required and throw ArgumentException when null.
                        referencia.refNFP = new NFe.Classes.Informacoes.Identificacao.refNFP()
                        {
                            AAMM = nfref.NotaProdutor.AnoMes.OnlyNumber(),
                            CNPJ = nfref.NotaProdutor.Cnpj.OnlyNumber().Length == 14 ? nfref.NotaProdutor.Cnpj.OnlyNumber() : null,
                            CPF = nfref.NotaProdutor.Cnpj.OnlyNumber().Length == 11 ? nfref.NotaProdutor.Cnpj.OnlyNumber() : null,
                            cUF = ToZeusUf((UnidadeFederativa)Enum.Parse(typeof(UnidadeFederativa), nfref.NotaProdutor.Uf)),
                            IE = nfref.NotaProdutor.Ie.OnlyNumber().TrimOrNull(),
                            mod = nfref.NotaProdutor.Modelo.Trim(),
                            nNF = nfref.NotaProdutor.Numero ?? throw new ArgumentException("Número da nota fiscal de produtor não informada"),
                            serie = nfref.NotaProdutor.Serie ?? throw new ArgumentException("Série da nota fiscal de produtor não informada")
                        };
                    }
                    else if (nfref.IsCupomFiscal)
                    {
                        // A missing COO or ECF number throws ArgumentException and aborts the conversion.
                        referencia.refECF = new NFe.Classes.Informacoes.Identificacao.refECF()
                        {
                            mod = nfref.DadosEcf.Modelo.Trim(),
                            nCOO = nfref.DadosEcf.NumeroCoo ?? throw new ArgumentException("Número da COO não informado"),
                            nECF = nfref.DadosEcf.NumeroEcf ?? throw new ArgumentException("Número da ECF não informada"),
                        };
                    }
                    else if (nfref.IsNotaFiscal)
                    {
                        // A model-1 note has only a CNPJ slot, so an 11-digit document leaves it
                        // null. The model goes through ToZeusRefMod instead of being trimmed text
                        // as in the producer note.
                        referencia.refNF = new NFe.Classes.Informacoes.Identificacao.refNF()
                        {
                            AAMM = nfref.NotaFiscal.AnoMes.OnlyNumber(),
                            CNPJ = nfref.NotaFiscal.Cnpj.OnlyNumber().Length == 14 ? nfref.NotaFiscal.Cnpj.OnlyNumber() : null,
                            cUF = ToZeusUf((UnidadeFederativa)Enum.Parse(typeof(UnidadeFederativa), nfref.NotaFiscal.Uf)),
                            mod = ToZeusRefMod(nfref.NotaFiscal.Modelo),
                            nNF = nfref.NotaFiscal.Numero ?? throw new ArgumentException("Número da nota fiscal de vinculada não informada"),
                            serie = nfref.NotaFiscal.Serie ?? throw new ArgumentException("Série da nota fiscal de vinculada não informada")
                        };
                    }
                    // Adding through xNfe.ide.NFref reaches the list created above, since xNfe.ide
                    // and ide are the same instance.
                    xNfe.ide.NFref.Add(referencia);
                }
            }

            #endregion

            //Responsável tecnico
            if (Core.Model.Configuracao.Current.ConfiguracaoDfe.InformarResponsavelTecnico)
            {
                // The technical responsible is taken from the global developer configuration
                // rather than from the issuer. Its CNPJ and phone are reduced to digits, and the
                // contact has accents removed and is trimmed.
                xNfe.infRespTec = new Shared.NFe.Classes.Informacoes.InfRespTec.infRespTec()
                {
                    CNPJ = Core.Model.Configuracao.Current.ConfiguracaoDesenvolvedor.Cnpj.OnlyNumber(),
                    email = Core.Model.Configuracao.Current.ConfiguracaoDesenvolvedor.Email.Trim(),
                    fone = Core.Model.Configuracao.Current.ConfiguracaoDesenvolvedor.Telefone.OnlyNumber(),
                    xContato = Core.Model.Configuracao.Current.ConfiguracaoDesenvolvedor.Contato.RemoverAcentos().Trim(),
                };
            }

            #region Grupo do emitente
            // The issuer's Cnpj is compared by raw length, without OnlyNumber, so it must already
            // be stored as bare digits. A masked value such as an 18-character formatted CNPJ
            // fills neither CNPJ nor CPF. Any regime other than SimplesNacional maps to
            // RegimeNormal. IEST, IM and CNAE are always sent empty.
            NFe.Classes.Informacoes.Emitente.emit emitente_emit = new NFe.Classes.Informacoes.Emitente.emit
            {
                CNPJ = emitente.Cnpj.Length == 14 ? emitente.Cnpj : null,
                CPF = emitente.Cnpj.Length == 11 ? emitente.Cnpj : null,
                xNome = emitente.RazaoSocial.RemoverAcentos(),
                xFant = emitente.NomeFantasia.RemoverAcentos(),
                IE = emitente.InscricaoEstadual.OnlyNumber(),
                IEST = null,
                IM = null,
                CNAE = null,
                CRT = emitente.RegimeTributario == RegimeTributario.SimplesNacional ? CRT.SimplesNacional : CRT.RegimeNormal
            };

            // The phone prefers Telefone1 when it IsNotNull and falls back to Telefone2. The
            // digits become a long through StrToLongDef with 0 as the default. The UF goes through
            // ProxyUF as the enum's name.
            emitente_emit.enderEmit = new NFe.Classes.Informacoes.Emitente.enderEmit
            {
                xLgr = emitente.EnderecoLogradouro.RemoverAcentos(),
                nro = emitente.EnderecoNumero.RemoverAcentos(),
                xCpl = emitente.EnderecoComplemento.RemoverAcentos().TrimOrNull(),
                xBairro = emitente.EnderecoBairro.RemoverAcentos(),
                cMun = emitente.EnderecoCidade.Ibge,
                xMun = emitente.EnderecoCidade.Nome.RemoverAcentos(),
                ProxyUF = emitente.EnderecoCidade.Uf.ToString(),
                cPais = _Brasil,
                CEP = emitente.EnderecoCep.OnlyNumber(),
                fone = emitente.Telefone1.IsNotNull() ? emitente.Telefone1.OnlyNumber().StrToLongDef(0) : emitente.Telefone2.OnlyNumber().StrToLongDef(0),
            };

            xNfe.emit = emitente_emit;
            #endregion

            #region Grupo do destinatario, Endereço do destinatario 

            // Only model NFe gets a full recipient with address. NFCe gets a reduced one, and any
            // other model leaves dest null, which the totals step tolerates through the
            // null-conditional check.
            if (dfe.Modelo == DfeModelo.NFe)
            {
                var emailDest = dfe.Destinatario.Email;
                if (emailDest.Contains(','))
                {
                    emailDest = emailDest.Split(new char[] { ',' }).First();
                }
                else if (emailDest.Contains(';'))
                {
                    emailDest = emailDest.Split(new char[] { ';' }).First();
                }
                // After trimming, the address is sent only if Funcoes.ValidarEmail accepts it;
                // otherwise email stays null.
                emailDest = emailDest.TrimOrNull();

                var endereco = dfe.Destinatario.EnderecoPrincipal.Endereco;

                // CPF or CNPJ is chosen by the digit count of the recipient document (11 or 14).
                // IE is sent only for ICMS contributors. xNome reads the final xNfe.ide.tpAmb, so
                // outside production the fixed homologation text replaces the real name. The phone
                // is null when there are no phones, otherwise it holds the digits of the first
                // one.
                xNfe.dest = new NFe.Classes.Informacoes.Destinatario.dest(configuracao.VersaoNFeAutorizacao)
                {
                    CPF = dfe.Destinatario.Cnpj.OnlyNumber().Length == 11 ? dfe.Destinatario.Cnpj.OnlyNumber() : null,
                    CNPJ = dfe.Destinatario.Cnpj.OnlyNumber().Length == 14 ? dfe.Destinatario.Cnpj.OnlyNumber() : null,
                    indIEDest = ToZeusContribuinteIcms(dfe.Destinatario.ContribuinteIcms),
                    IE = dfe.Destinatario.ContribuinteIcms == ContribuinteIcms.Contribuinte ? dfe.Destinatario.InscricaoEstadual.OnlyNumber() : null,
                    xNome = (xNfe.ide.tpAmb == TipoAmbiente.Producao ? dfe.Destinatario.RazaoSocial.RemoverAcentos().Trim() : "NF-E EMITIDA EM AMBIENTE DE HOMOLOGACAO - SEM VALOR FISCAL"),
                    email = Funcoes.ValidarEmail(emailDest) ? emailDest : null,
                    enderDest = new NFe.Classes.Informacoes.Destinatario.enderDest
                    {
                        CEP = endereco.Cep.OnlyNumber(),
                        xLgr = endereco.Logradouro.RemoverAcentos().TrimOrNull(),
                        xBairro = endereco.Bairro.RemoverAcentos().TrimOrNull(),
                        nro = endereco.Numero.RemoverAcentos().TrimOrNull(),
                        xCpl = endereco.Complemento.RemoverAcentos().TrimOrNull(),
                        cMun = endereco.Cidade.Ibge,
                        xMun = endereco.Cidade.Nome.RemoverAcentos().TrimOrNull(),
                        UF = endereco.Cidade.Uf.ToString(),
                        cPais = _Brasil,
                        xPais = "BRASIL",
                        fone = !dfe.Destinatario.Telefones.Any() ? null : dfe.Destinatario.Telefones.FirstOrDefault().Numero.OnlyNumber().StrToLongDef(0) as long?,
                    }
                };
                // Parsed phones below 9999999 are dropped. The fallback 0 and a seven-digit
                // 3322110 both become null, while an eight-digit 33221100 is kept.
                if (xNfe.dest.enderDest.fone.HasValue && xNfe.dest.enderDest.fone.Value < 9999999L)
                {
                    xNfe.dest.enderDest.fone = null;
                }
            }
            else if (dfe.Modelo == DfeModelo.NFCe)
            {
                // NFCe recipient: the name comes from dfe.NomeCupom instead of the registered
                // company name. No address, IE, indIEDest or e-mail is set here.
                xNfe.dest = new NFe.Classes.Informacoes.Destinatario.dest(configuracao.VersaoNFeAutorizacao)
                {
                    CPF = dfe.Destinatario.Cnpj.OnlyNumber().Length == 11 ? dfe.Destinatario.Cnpj.OnlyNumber() : null,
                    CNPJ = dfe.Destinatario.Cnpj.OnlyNumber().Length == 14 ? dfe.Destinatario.Cnpj.OnlyNumber() : null,
                    xNome = (xNfe.ide.tpAmb == TipoAmbiente.Producao ? dfe.NomeCupom.RemoverAcentos().TrimOrNull() : "NF-E EMITIDA EM AMBIENTE DE HOMOLOGACAO - SEM VALOR FISCAL"),
                };
            }
            #endregion

            //Compra
            if (dfe.DadosCompra?.IsPreenchido ?? false)
            {
                // A null DadosCompra counts as not filled through the ?? false, so the purchase
                // group is omitted. Each text field is trimmed independently.
                xNfe.compra = new NFe.Classes.Informacoes.compra
                {
                    xCont = dfe.DadosCompra.Contrato.TrimOrNull(),
                    xNEmp = dfe.DadosCompra.NotaEmpenho.TrimOrNull(),
                    xPed = dfe.DadosCompra.NumeroPedido.TrimOrNull(),
                };
            }

            #region Infomações de exportação
            if (dfe.DadosExportacao?.IsPreenchido ?? false)
            {
                // The exit UF is optional, and its enum name is used when present. The dispatch
                // and shipping places have accents removed.
                xNfe.exporta = new NFe.Classes.Informacoes.exporta
                {
                    UFSaidaPais = dfe.DadosExportacao.UfSaida?.ToString(),
                    xLocDespacho = dfe.DadosExportacao.LocalDespacho.RemoverAcentos().TrimOrNull(),
                    xLocExporta = dfe.DadosExportacao.LocalEmbarque.RemoverAcentos().TrimOrNull()
                };
            }
            #endregion

            #region Informações adicionais
            // The group is built when either text IsNotNull. In both texts each
            // Environment.NewLine sequence becomes ";", so on Windows "linha1\r\nlinha2" becomes
            // "linha1;linha2". A lone "\n" in the text is not that sequence and is left as it is.
            if (dfe.InformacoesAdicionaisFisco.IsNotNull() || dfe.InformacoesComplementares.IsNotNull())
            {
                xNfe.infAdic = new NFe.Classes.Informacoes.Observacoes.infAdic
                {
                    infAdFisco = dfe.InformacoesAdicionaisFisco.RemoverAcentos().Replace(Environment.NewLine, ";").TrimOrNull(),
                    infCpl = dfe.InformacoesComplementares.RemoverAcentos().Replace(Environment.NewLine, ";").TrimOrNull()
                };
            }
            #endregion

            #region Cobrança

            // Billing needs both a filled DadosCobranca and at least one installment. Invoice data
            // without installments therefore produces no cobr group.
            if ((dfe.DadosCobranca?.IsPreenchido ?? false) && dfe.DadosCobranca.Duplicatas.Any())
            {
                xNfe.cobr = new NFe.Classes.Informacoes.Cobranca.cobr()
                {
                    fat = new NFe.Classes.Informacoes.Cobranca.fat()
                    {
                        nFat = dfe.DadosCobranca.NumeroFatura.TrimOrNull(),
                        vOrig = dfe.DadosCobranca.ValorOriginal,
                        vDesc = dfe.DadosCobranca.ValorDesconto,
                        vLiq = dfe.DadosCobranca.ValorLiquido
                    }
                };

                xNfe.cobr.dup = new List<NFe.Classes.Informacoes.Cobranca.dup>();
                // One dup is created per installment, in the order the collection yields them,
                // with number, value and due date.
                foreach (var item in dfe.DadosCobranca.Duplicatas)
                {
                    xNfe.cobr.dup.Add(new NFe.Classes.Informacoes.Cobranca.dup
                    {
                        nDup = item.NumeroDuplicata.TrimOrNull(),
                        vDup = item.Valor,
                        dVenc = item.Vencimento,
                    });
                }
            }
            #endregion

            #region Detalle da venda
            // The payment group is built from the Dfe only when it is filled and has at least one
            // detail; otherwise the else branch adds a default one, so pag is always present.
            if ((dfe.DadosPagamento?.IsPreenchido ?? false) && dfe.DadosPagamento.Detalhes.Any())
            {
                var pag = new NFe.Classes.Informacoes.Pagamento.pag
                {
                    vTroco = dfe.DadosPagamento.Troco
                };

                pag.detPag = new List<NFe.Classes.Informacoes.Pagamento.detPag>();
                // Details are emitted by descending Id. Ids 3, 7, 5 come out as 7, 5, 3.
                foreach (var det in dfe.DadosPagamento.Detalhes.OrderByDescending(d => d.Id))
                {
                    var detalhe = new NFe.Classes.Informacoes.Pagamento.detPag();

                    // The card group is added only when the card data reports itself filled.
                    // Bandeira is nullable and is read with .Value, so a filled card without a
                    // brand throws InvalidOperationException.
                    if (det.DadosCartao.IsPreenchido)
                    {
                        detalhe.card = new NFe.Classes.Informacoes.Pagamento.card()
                        {
                            cAut = det.DadosCartao.CodigoAutorizacao.Trim(),
                            CNPJ = det.DadosCartao.CnpjCredenciadora.OnlyNumber(),
                            tpIntegra = det.DadosCartao.IntegradoAutomacao ? TipoIntegracaoPagamento.TipIntegradoAutomacao : TipoIntegracaoPagamento.TipNaoIntegrado,
                            tBand = ToZeusBandeira(det.DadosCartao.Bandeira.Value)
                        };
                    }
                    detalhe.indPag = ToZeusIndicadorPagamentoDetalhePagamento(det.TipoPagamento);
                    detalhe.tPag = ToZeusFormaPagamento(det.FormaPagamento);
                    detalhe.vPag = det.ValorPagamento;
                    // When the mapped form is fpOutro, the fixed description "Outros" is added in
                    // xPag.
                    if (detalhe.tPag == FormaPagamento.fpOutro)
                    {
                        detalhe.xPag = "Outros";
                    }
                    pag.detPag.Add(detalhe);
                }
                // The whole payment is a single pag entry holding all the details.
                xNfe.pag = new List<NFe.Classes.Informacoes.Pagamento.pag>(new[] { pag });
            }
            else
            {
                //Caso não tenha sido informado nenhum pagamento então infomamos o pagamento default
                var pag = new NFe.Classes.Informacoes.Pagamento.pag
                {
                    vTroco = null
                };
                // The default payment has exactly one detail: term payment, no payment method,
                // value 0, and no change.
                pag.detPag = new List<NFe.Classes.Informacoes.Pagamento.detPag>();

                {
                    var detalhe = new NFe.Classes.Informacoes.Pagamento.detPag();
                    detalhe.indPag = IndicadorPagamentoDetalhePagamento.ipDetPgPrazo;
                    detalhe.tPag = FormaPagamento.fpSemPagamento;
                    detalhe.vPag = 0m;
                    pag.detPag.Add(detalhe);
                }

                xNfe.pag = new List<NFe.Classes.Informacoes.Pagamento.pag>(new[] { pag });
            }
            #endregion

            #region Local de retirada
            // The pickup group needs a filled EnderecoRetirada. A CEP with no digits gives
            // long.Parse an empty string, which throws FormatException. The document picks CNPJ or
            // CPF by digit count, IE is sent only when it has digits, and the e-mail is sent only
            // if it validates after trimming.
            if (dfe.EnderecoRetirada?.IsPreenchido ?? false)
            {
                // long.Parse is applied to the digits of the stored CEP, so a CEP kept with a
                // mask such as "01310-100" is accepted.
                xNfe.retirada = new retirada
                {
                    CEP = long.Parse(dfe.EnderecoRetirada.Endereco.Cep.OnlyNumber()),
                    xLgr = dfe.EnderecoRetirada.Endereco.Logradouro.RemoverAcentos().TrimOrNull(),
                    xBairro = dfe.EnderecoRetirada.Endereco.Bairro.RemoverAcentos().TrimOrNull(),
                    nro = dfe.EnderecoRetirada.Endereco.Numero.RemoverAcentos().TrimOrNull(),
                    xCpl = dfe.EnderecoRetirada.Endereco.Complemento.RemoverAcentos().TrimOrNull(),
                    cMun = dfe.EnderecoRetirada.Endereco.Cidade.Ibge,
                    xMun = dfe.EnderecoRetirada.Endereco.Cidade.Nome.RemoverAcentos().TrimOrNull(),
                    UF = dfe.EnderecoRetirada.Endereco.Cidade.Uf.ToString(),
                    cPais = _Brasil,
                    xPais = "BRASIL",
                    CNPJ = dfe.EnderecoRetirada.Cnpj.OnlyNumber().Length == 14 ? dfe.EnderecoRetirada.Cnpj.OnlyNumber() : null,
                    CPF = dfe.EnderecoRetirada.Cnpj.OnlyNumber().Length == 11 ? dfe.EnderecoRetirada.Cnpj.OnlyNumber() : null,
                    xNome = dfe.EnderecoRetirada.RazaoSocial.RemoverAcentos().TrimOrNull(),
                    IE = dfe.EnderecoRetirada.InscricaoEstadual.OnlyNumber().IsNotNull() ? dfe.EnderecoRetirada.InscricaoEstadual.OnlyNumber() : null,
                    fone = dfe.EnderecoRetirada.Telefone.OnlyNumber().TrimOrNull(),
                    email = Funcoes.ValidarEmail(dfe.EnderecoRetirada.Email.Trim()) ? dfe.EnderecoRetirada.Email.Trim() : null
                };
            }
            #endregion

            #region Local de entrega
            // Delivery mirrors pickup field for field, with the same requirement on the CEP, the
            // same document, IE and e-mail rules, and the same omission when not filled.
            if (dfe.EnderecoEntrega?.IsPreenchido ?? false)
            {
                // The same rule as the pickup address applies: only the digits of the delivery
                // CEP are passed to long.Parse.
                xNfe.entrega = new entrega
                {
                    CEP = long.Parse(dfe.EnderecoEntrega.Endereco.Cep.OnlyNumber()),
                    xLgr = dfe.EnderecoEntrega.Endereco.Logradouro.RemoverAcentos().TrimOrNull(),
                    xBairro = dfe.EnderecoEntrega.Endereco.Bairro.RemoverAcentos().TrimOrNull(),
                    nro = dfe.EnderecoEntrega.Endereco.Numero.RemoverAcentos().TrimOrNull(),
                    xCpl = dfe.EnderecoEntrega.Endereco.Complemento.RemoverAcentos().TrimOrNull(),
                    cMun = dfe.EnderecoEntrega.Endereco.Cidade.Ibge,
                    xMun = dfe.EnderecoEntrega.Endereco.Cidade.Nome.RemoverAcentos().TrimOrNull(),
                    UF = dfe.EnderecoEntrega.Endereco.Cidade.Uf.ToString(),
                    cPais = _Brasil,
                    xPais = "BRASIL",
                    CNPJ = dfe.EnderecoEntrega.Cnpj.OnlyNumber().Length == 14 ? dfe.EnderecoEntrega.Cnpj.OnlyNumber() : null,
                    CPF = dfe.EnderecoEntrega.Cnpj.OnlyNumber().Length == 11 ? dfe.EnderecoEntrega.Cnpj.OnlyNumber() : null,
                    xNome = dfe.EnderecoEntrega.RazaoSocial.RemoverAcentos().TrimOrNull(),
                    IE = dfe.EnderecoEntrega.InscricaoEstadual.OnlyNumber().IsNotNull() ? dfe.EnderecoEntrega.InscricaoEstadual.OnlyNumber() : null,
                    fone = dfe.EnderecoEntrega.Telefone.OnlyNumber().TrimOrNull(),
                    email = Funcoes.ValidarEmail(dfe.EnderecoEntrega.Email.Trim()) ? dfe.EnderecoEntrega.Email.Trim() : null
                };
            }
            #endregion

            #region Informações de transporte
            // Without filled transport data the transp group is omitted entirely, so the freight
            // mode, vehicle, carrier and volumes are all absent.
            if (dfe.DadosTransporte?.IsPreenchido ?? false)
            {
                xNfe.transp = new NFe.Classes.Informacoes.Transporte.transp()
                {
                    modFrete = ToZeusModalidadeFrete(dfe.DadosTransporte.Modalidade),
                };

                // Dados do Veiculo de Transporte
                if (dfe.DadosTransporte.VeiculoPlaca.IsNotNull() || dfe.DadosTransporte.VeiculoRntrc.IsNotNull() || dfe.DadosTransporte.VeiculoUf != null)
                {
                    // The vehicle group is sent when any of the plate, RNTRC or UF is present.
                    // Each missing one stays null.
                    xNfe.transp.veicTransp = new NFe.Classes.Informacoes.Transporte.veicTransp()
                    {
                        placa = dfe.DadosTransporte.VeiculoPlaca.TrimOrNull(),
                        RNTC = dfe.DadosTransporte.VeiculoRntrc.TrimOrNull(),
                        UF = dfe.DadosTransporte.VeiculoUf?.ToString()
                    };
                }

                // A null carrier makes the lifted comparison false, so it is skipped. Otherwise
                // the full record is reloaded from the database and written back onto the Dfe,
                // replacing whatever object it held. For the xEnder built below, "Rua A", "10",
                // "Sala 2", "Centro" becomes "Rua A, 10 Sala 2 - Centro", and an empty complement
                // leaves two spaces before the dash. Only the district has accents removed there.
                if (dfe.DadosTransporte.Transportadora?.Id > 0)
                {
                    using (Conexao conn = new Conexao())
                    {
                        // The connection is disposed right after the load; the remaining fields
                        // are read from the reloaded object.
                        dfe.DadosTransporte.Transportadora = new PessoaDal(conn).Carregar(dfe.DadosTransporte.Transportadora.Id, CargaBusca.Completa);
                    }
                    xNfe.transp.transporta = new NFe.Classes.Informacoes.Transporte.transporta()
                    {
                        CNPJ = dfe.DadosTransporte.Transportadora.Cnpj.OnlyNumber().Length == 14 ? dfe.DadosTransporte.Transportadora.Cnpj.OnlyNumber() : null,
                        CPF = dfe.DadosTransporte.Transportadora.Cnpj.OnlyNumber().Length == 11 ? dfe.DadosTransporte.Transportadora.Cnpj.OnlyNumber() : null,
                        IE = (dfe.DadosTransporte.Transportadora.Cnpj.OnlyNumber().Length == 14 && dfe.DadosTransporte.Transportadora.InscricaoEstadual.OnlyNumber().IsNotNull()) ? dfe.DadosTransporte.Transportadora.InscricaoEstadual.OnlyNumber() : null,
                        UF = dfe.DadosTransporte.Transportadora.EnderecoPrincipal.Endereco.Cidade.Uf.ToString(),
                        xNome = dfe.DadosTransporte.Transportadora.RazaoSocial.RemoverAcentos().Trim(),
                        xMun = dfe.DadosTransporte.Transportadora.EnderecoPrincipal.Endereco.Cidade.Nome.RemoverAcentos().Trim(),
                        xEnder = $"{dfe.DadosTransporte.Transportadora.EnderecoPrincipal.Endereco.Logradouro}, {dfe.DadosTransporte.Transportadora.EnderecoPrincipal.Endereco.Numero} {dfe.DadosTransporte.Transportadora.EnderecoPrincipal.Endereco.Complemento} - {(dfe.DadosTransporte.Transportadora.EnderecoPrincipal.Endereco.Bairro ?? "").RemoverAcentos().Trim()}",
                    };
                }
                // A vol list is created only when there is at least one volume, each keeping its
                // quantity, species, brand, numbering and weights.
                if (dfe.DadosTransporte.Volumes.Any())
                {
                    xNfe.transp.vol = new List<NFe.Classes.Informacoes.Transporte.vol>();
                    foreach (var volume in dfe.DadosTransporte.Volumes)
                    {
                        var zvol = new NFe.Classes.Informacoes.Transporte.vol()
                        {
                            qVol = volume.QuantidadeVolumes,
                            esp = volume.Especie.RemoverAcentos().TrimOrNull(),
                            marca = volume.Marca.RemoverAcentos().TrimOrNull(),
                            nVol = volume.Numeracao.RemoverAcentos().TrimOrNull(),
                            pesoB = volume.PesoBruto,
                            pesoL = volume.PesoLiquido,
                        };
                        // Seals are added per volume, and entries for which IsNull is true are
                        // skipped, so a volume can end with an empty seal list.
                        if (volume.Lacres.Any())
                        {
                            zvol.lacres = new List<lacres>();
                            foreach (var _lacre in volume.Lacres)
                            {
                                if (!_lacre.IsNull())
                                {
                                    var z_lacre = new lacres()
                                    {
                                        nLacre = _lacre.TrimOrNull()
                                    };
                                    zvol.lacres.Add(z_lacre);
                                }
                            }
                        }
                        xNfe.transp.vol.Add(zvol);
                    }
                }
            }
            #endregion

            #region Detalhamento de produto
            // Items are converted in NumeroItem order, not collection order. Each item gets its
            // Dfe back reference before ToZeusDet, which receives the partly built xNfe, so the
            // groups filled above are already on it during conversion.
            if (dfe.Itens != null && dfe.Itens.Any())
            {
                xNfe.det = new List<NFe.Classes.Informacoes.Detalhe.det>();
                foreach (var item in dfe.Itens.OrderBy(i => i.NumeroItem))
                {
                    item.Dfe = dfe;
                    var detalhe = ToZeusDet(xNfe, emitente, item);
                    xNfe.det.Add(detalhe);
                }
            }
            #endregion

            xNfe.total = new NFe.Classes.Informacoes.Total.total();
            // True only for an interstate operation to a final consumer that is not an ICMS
            // contributor. When dest is null, the null-conditional yields null, which differs from
            // NaoContribuinte, so the flag is false.
            var indLocalDestino = xNfe.ide.idDest.GetValueOrDefault() == DestinoOperacao.Interestadual && xNfe.ide.indFinal.GetValueOrDefault() == ConsumidorFinal.cfConsumidorFinal && xNfe.dest?.indIEDest.GetValueOrDefault() == indIEDest.NaoContribuinte;

            #region Totais da nota
            // Totals are copied from dfe.Totais rather than summed from the det entries.
            // vICMSDeson is always 0. The three destination-partition values are set only when
            // indLocalDestino is true and stay null otherwise.
            xNfe.total.ICMSTot = new NFe.Classes.Informacoes.Total.ICMSTot
            {
                vProd = dfe.Totais.IcmsTotal.ProdutosValor,
                vDesc = dfe.Totais.IcmsTotal.DescontoValor,
                vFrete = dfe.Totais.IcmsTotal.FreteValor,
                vOutro = dfe.Totais.IcmsTotal.OutrosValor,
                vSeg = dfe.Totais.IcmsTotal.SeguroValor,

                vBC = dfe.Totais.IcmsTotal.IcmsBaseCalculo,
                vICMS = dfe.Totais.IcmsTotal.IcmsValor,

                vICMSDeson = 0m,

                vBCST = dfe.Totais.IcmsTotal.IcmsStBaseCalculo,
                vST = dfe.Totais.IcmsTotal.IcmsStValor,

                vFCP = dfe.Totais.IcmsTotal.FcpValor,
                vFCPST = dfe.Totais.IcmsTotal.FcpStValor,
                vFCPSTRet = dfe.Totais.IcmsTotal.FcpStRetidoValor,

                vFCPUFDest = indLocalDestino ? dfe.Totais.IcmsTotal.FcpUfDestValor as decimal? : null,
                vICMSUFRemet = indLocalDestino ? dfe.Totais.IcmsTotal.IcmsUfRemetenteValor as decimal? : null,
                vICMSUFDest = indLocalDestino ? dfe.Totais.IcmsTotal.IcmsUfDestValor as decimal? : null,

                vIPI = dfe.Totais.IcmsTotal.IpiValor,
                vIPIDevol = dfe.Totais.IcmsTotal.IpiDevolValor as decimal?,

                vII = dfe.Totais.IcmsTotal.IiValor,

                vPIS = dfe.Totais.IcmsTotal.PisValor,
                vCOFINS = dfe.Totais.IcmsTotal.CofinsValor,
                vTotTrib = dfe.Totais.IcmsTotal.TributosValor as decimal?,
                vNF = dfe.Totais.IcmsTotal.TotalValor
            };
            #endregion

            #region Totais IBS/CBS
            // The IBS/CBS totals group is built from dfe.Totais.IbsCbsTotal only when the issuer's
            // configuration enables it, with UF, municipal, CBS and single-phase subgroups.
            if (aplicarIbsCbs)
            {
                xNfe.total.IBSCBSTot = new NFe.Classes.Informacoes.Total.IBSCBSTot
                {
                    vBCIBSCBS = dfe.Totais.IbsCbsTotal.IbsCbsBaseCalculo,
                    gIBS = new NFe.Classes.Informacoes.Total.gIBSTotal
                    {
                        gIBSUF = new NFe.Classes.Informacoes.Total.gIBSUFTotal
                        {
                            vIBSUF = dfe.Totais.IbsCbsTotal.IbsUfValor,
                            vDif = dfe.Totais.IbsCbsTotal.IbsUfDifValor
                        },
                        gIBSMun = new NFe.Classes.Informacoes.Total.gIBSMunTotal
                        {
                            vIBSMun = dfe.Totais.IbsCbsTotal.IbsMunValor,
                            vDif = dfe.Totais.IbsCbsTotal.IbsMunDifValor
                        },
                        vIBS = dfe.Totais.IbsCbsTotal.IbsTotal
                    },
                    gCBS = new NFe.Classes.Informacoes.Total.gCBSTotal
                    {
                        vCBS = dfe.Totais.IbsCbsTotal.CbsValor,
                        vDif = dfe.Totais.IbsCbsTotal.CbsDifValor
                    },
                    gMono = new NFe.Classes.Informacoes.Total.gMonoTotal
                    {
                        vIBSMono = dfe.Totais.IbsCbsTotal.IbsMonoValor,
                        vIBSMonoRet = dfe.Totais.IbsCbsTotal.IbsMonoRetidoValor,
                        vIBSMonoReten = dfe.Totais.IbsCbsTotal.IbsMonoRetencaoValor,
                        vCBSMono = dfe.Totais.IbsCbsTotal.CbsMonoValor,
                        vCBSMonoRet = dfe.Totais.IbsCbsTotal.CbsMonoRetidoValor,
                        vCBSMonoReten = dfe.Totais.IbsCbsTotal.CbsMonoRetencaoValor
                    }
                };
            }
            #endregion

            #region Camada ISS
            // The ISSQN group is sent only when it exists and reports itself filled. dCompet is
            // formatted as a plain date.
            if (dfe.Totais.IssqnTotal != null && dfe.Totais.IssqnTotal.IsPreenchido)
            {
                // cRegTrib is null when no special-regime code exists. A null DataCompetencia
                // gives a null dCompet through the null-conditional.
                xNfe.total.ISSQNtot = new NFe.Classes.Informacoes.Total.ISSQNtot
                {
                    cRegTrib = dfe.Totais.IssqnTotal.CodigoRegimeEspecial.HasValue ? ToZeusDfeRegTribIssqn(dfe.Totais.IssqnTotal.CodigoRegimeEspecial.Value) : null as RegTribISSQN?,
                    dCompet = dfe.Totais.IssqnTotal.DataCompetencia?.ToString("yyyy-MM-dd"),
                    vServ = dfe.Totais.IssqnTotal.ServicoValor,
                    vDeducao = dfe.Totais.IssqnTotal.DeducaoBaseCalculoValor,
                    vBC = dfe.Totais.IssqnTotal.IssqnBaseCalculo,
                    vDescCond = dfe.Totais.IssqnTotal.DescontoCondicionadoValor,
                    vDescIncond = dfe.Totais.IssqnTotal.DescontoIncondicionadoValor,
                    vISS = dfe.Totais.IssqnTotal.IssValor,
                    vISSRet = dfe.Totais.IssqnTotal.IssRetencaoValor,
                    vPIS = dfe.Totais.IssqnTotal.PisValor,
                    vCOFINS = dfe.Totais.IssqnTotal.CofinsValor,
                    vOutro = dfe.Totais.IssqnTotal.RetencoesOutroValor
                    //vServPub - Não colocar essa tag pois a NFE é da empresa normal e essas tag não deve ser usada em NFE normais, só serve para NFSC publica 
                };
            }
            #endregion

            #region Camada de retenção de imposto
            if (dfe.Totais.RetencoesTotal != null && dfe.Totais.RetencoesTotal.IsPreenchido)
            {
                // Withholding totals are sent only when the group exists and reports itself
                // filled. Otherwise retTrib stays null.
                xNfe.total.retTrib = new NFe.Classes.Informacoes.Total.retTrib
                {
                    vBCIRRF = dfe.Totais.RetencoesTotal.IrrfBaseCalculo,
                    vIRRF = dfe.Totais.RetencoesTotal.IrrfRetidoValor,
                    vBCRetPrev = dfe.Totais.RetencoesTotal.PrevidenciaRetidoBaseCalculoValor,
                    vRetPrev = dfe.Totais.RetencoesTotal.PrevidenciaRetidoValor,
                    vRetCOFINS = dfe.Totais.RetencoesTotal.CofinsRetidoValor,
                    vRetPIS = dfe.Totais.RetencoesTotal.PisRetidoValor,
                    vRetCSLL = dfe.Totais.RetencoesTotal.CsllRetidoValor,
                };
            }
            #endregion

            // vNFTot is set only when the IBS/CBS totals were built, so it follows the issuer's
            // setting. It takes TotalGeralValor, a separate figure from vNF.
            if (xNfe.total.IBSCBSTot != null)
            {
                xNfe.total.vNFTot = dfe.Totais.TotalGeralValor;
            }

            //Colocar por ultimo pois em alguns momentos a NFe é modificada
            xNfe.Id = CalcularChaveNfe(dfe, emitente);

            // The returned NFe wraps the built infNFe as its only set member.
            return new NFe.Classes.NFe
            {
                infNFe = xNfe
            };
        }
    }
}
