/*
 * Converts one application item (DfeItem) into a det element of the NFe.Classes model, filling the
 * product data first and then the tax groups in a fixed order: ICMS, IPI, PIS, COFINS, ISSQN, II,
 * interstate sharing, IBS/CBS and returned tax. The classes it builds depend on the document
 * model, the emitter's tax regime and the CST or CSOSN codes, which are stored on the item as
 * strings. An unsupported code throws rather than producing a partial item. infNFe.ide, and dest
 * when present, are only read, so the header must be filled before the call. Settings come from
 * both the emitter's ConfiguracaoDfe and the global ConfiguracaoCte.Current.
 */
using NFe.Classes.Informacoes;
using NFe.Classes.Informacoes.Destinatario;
using NFe.Classes.Informacoes.Detalhe;
using NFe.Classes.Informacoes.Detalhe.DeclaracaoImportacao;
using NFe.Classes.Informacoes.Detalhe.ProdEspecifico;
using NFe.Classes.Informacoes.Detalhe.Tributacao;
using NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual;
using NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.Tipos;
using NFe.Classes.Informacoes.Detalhe.Tributacao.Federal;
using NFe.Classes.Informacoes.Detalhe.Tributacao.Municipal;
using NFe.Classes.Informacoes.Identificacao.Tipos;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using static Lorlaren.Tools.Funcoes;
using ConfiguracaoCte = Lorlaren.Core.Model.Configuracao;

namespace Lorlaren.DFe
{
    public static partial class NfeHelper
    {
        #region Private

        /// <summary>
        /// Builds and returns a new det but does not add it to infNfe, so the caller must place it
        /// in the item list. infNfe supplies ide.indFinal, ide.idDest and dest.indIEDest, and
        /// emitente supplies its regime and the reform flag. dfeitem must carry Dfe, Icms, Pis,
        /// Cofins and Ipi, because all of them are dereferenced without null checks. Any exception
        /// thrown below leaves the method without returning an item.
        /// </summary>
        private static det ToZeusDet(infNFe infNfe, Empresa emitente, DfeItem dfeitem)
        {
            // Read once at the start and used only to gate the whole IBS/CBS block near the end.
            // It comes from the emitter's own settings, whereas the effective-ICMS switch used in
            // the CSOSN 500 and CST 60 branches is read from ConfiguracaoCte.Current.
            var aplicarSisteInfRefeTrib = emitente.ConfiguracaoDfe.AplicarReformaTributaria;
            // In the homologation environment xProd is replaced by a fixed notice; otherwise the
            // description has its accents removed and is trimmed. cEAN and cEANTrib both come from
            // CEan and fall back to "SEM GTIN" when ValidarBarras rejects it. Quantity, unit and
            // unit price are copied to both the commercial and the taxable pair. For NFC-e,
            // freight, insurance, FCI, order number and order item are forced to null. For other
            // models an order item text is parsed by StrToIntDef with 0 as the fallback, and a
            // null order item gives null.
            var det = new det
            {
                nItem = dfeitem.NumeroItem,
                prod = new prod
                {
                    cProd = dfeitem.ProdutoCodigo,
                    xProd = dfeitem.Dfe.Ambiente == DfeAmbiente.Homologacao ? "NOTA FISCAL EMITIDA EM AMBIENTE DE HOMOLOGACAO - SEM VALOR FISCAL" : Funcoes.RemoverAcentos(dfeitem.ProdutoDescricao, true).Trim(),
                    cEAN = ValidarBarras(dfeitem.CEan) ? dfeitem.CEan : "SEM GTIN",
                    cEANTrib = ValidarBarras(dfeitem.CEan) ? dfeitem.CEan : "SEM GTIN",
                    CFOP = dfeitem.Cfop,
                    NCM = Funcoes.OnlyNumber(dfeitem.Ncm),
                    CEST = Funcoes.TrimOrNull(dfeitem.Cest),
                    qCom = dfeitem.Quantidade,
                    qTrib = dfeitem.Quantidade,
                    uCom = dfeitem.UnidadeMedida,
                    uTrib = dfeitem.UnidadeMedida,
                    vUnCom = dfeitem.ValorUnitario,
                    vUnTrib = dfeitem.ValorUnitario,
                    vProd = dfeitem.TotalSimples,
                    vDesc = dfeitem.DescontoValor,
                    vOutro = dfeitem.OutrasDespesasValor,
                    vFrete = dfeitem.Dfe.Modelo == DfeModelo.NFCe ? null : (decimal?)dfeitem.FreteValor,
                    vSeg = dfeitem.Dfe.Modelo == DfeModelo.NFCe ? null : (decimal?)dfeitem.SeguroValor,
                    nFCI = dfeitem.Dfe.Modelo == DfeModelo.NFCe ? null : Funcoes.TrimOrNull(dfeitem.NumeroFci),
                    xPed = dfeitem.Dfe.Modelo == DfeModelo.NFCe ? null : Funcoes.TrimOrNull(dfeitem.CompraPedidoNumero),
                    nItemPed = dfeitem.Dfe.Modelo == DfeModelo.NFCe ? null : Funcoes.IsNotNull(dfeitem.CompraPedidoItem) ? Funcoes.StrToIntDef(dfeitem.CompraPedidoItem, 0) : (int?)null,
                    ProdutoEspecifico = null,
                    cBenef = Funcoes.TrimOrNull(dfeitem.CodigoBeneficio),
                    indTot = IndicadorTotal.ValorDoItemCompoeTotalNF,
                },
                infAdProd = Funcoes.IsNotNull(dfeitem.ProdutoAdicionais) ? dfeitem.ProdutoAdicionais : null,
            };
            // Everything in this block is set only for the NFe model. An NFC-e item keeps
            // ProdutoEspecifico null from the initializer and leaves NVE, indEscala and CNPJFab
            // unset. The traceability, import and export lists further down sit outside this check
            // and apply to every model.
            if (dfeitem.Dfe.Modelo == DfeModelo.NFe)
            {
                // There is no default label, so any ProdutoEspecifico value not listed here leaves
                // det.prod.ProdutoEspecifico null and the item goes out as an ordinary product.
                switch (dfeitem.ProdutoEspecifico)
                {
                    case DfeProdutoEspecifico.PapelImune:
                        // For immune paper only the RECOPI number, passed through TrimOrNull, is
                        // set. No ProdutoEspecifico entry is created.
                        det.prod.nRECOPI = Funcoes.TrimOrNull(dfeitem.Recopi);
                        break;
                    // Weapons and medicines have no mapping. Reaching either label throws
                    // ArgumentException out of ToZeusDet, so no det is returned for the item.
                    case DfeProdutoEspecifico.Armamento:
                        throw new ArgumentException("Armamento não implementado");
                    case DfeProdutoEspecifico.Combustivel:
                        // DadosCombustivel is dereferenced without a check, so a fuel item must
                        // carry it. Each gas percentage and vPart is sent as null when it is zero
                        // or negative instead of as 0. For example, PercentualGasNaturalNacional 0
                        // gives pGNn null, while 45.5 gives 45.5.
                        var comb = new comb
                        {
                            cProdANP = dfeitem.DadosCombustivel.CodigoAnp,
                            descANP = Funcoes.RemoverAcentos(dfeitem.DadosCombustivel.DescricaoAnp, true).Trim(),
                            pGLP = dfeitem.DadosCombustivel.PercentualGasNaturalParaGlp <= 0 ? null : (decimal?)dfeitem.DadosCombustivel.PercentualGasNaturalParaGlp,
                            pGNn = dfeitem.DadosCombustivel.PercentualGasNaturalNacional <= 0 ? null : (decimal?)dfeitem.DadosCombustivel.PercentualGasNaturalNacional,
                            pGNi = dfeitem.DadosCombustivel.PercentualGasNaturalImportado <= 0 ? null : (decimal?)dfeitem.DadosCombustivel.PercentualGasNaturalImportado,
                            vPart = dfeitem.DadosCombustivel.ValorPartida <= 0 ? null : (decimal?)dfeitem.DadosCombustivel.ValorPartida,
                        };
                        // The pump meter group is created when at least one of the nozzle, pump or
                        // tank numbers is positive. For example, bico 3 with bomba and tanque at 0
                        // still creates it, carrying those zeros and both meter readings as
                        // stored. With all three numbers at zero the readings are dropped even if
                        // they are non-zero.
                        if (dfeitem.DadosCombustivel.EncerranteNumeroBico > 0 || dfeitem.DadosCombustivel.EncerranteNumeroBomba > 0 ||
                            dfeitem.DadosCombustivel.EncerranteNumeroTanque > 0)
                        {
                            comb.encerrante = new encerrante
                            {
                                nBico = dfeitem.DadosCombustivel.EncerranteNumeroBico,
                                nBomba = (int?)dfeitem.DadosCombustivel.EncerranteNumeroBomba,
                                nTanque = dfeitem.DadosCombustivel.EncerranteNumeroTanque,
                                vEncIni = dfeitem.DadosCombustivel.EncerranteValorInicio,
                                vEncFin = dfeitem.DadosCombustivel.EncerranteValorFim
                            };
                        }
                        // CODIF, qTemp and UFCons are set on the same comb after its initializer.
                        // qTemp follows the same rule as the percentages, so zero or negative
                        // becomes null.
                        comb.CODIF = Funcoes.TrimOrNull(dfeitem.DadosCombustivel.CodigoCodif);
                        comb.qTemp = dfeitem.DadosCombustivel.QuantidadeTemperaturaAmbiente <= 0 ? null :
                            (decimal?)dfeitem.DadosCombustivel.QuantidadeTemperaturaAmbiente;
                        // UFCons is the name of the UfConsumo enum member produced by ToString,
                        // not its numeric value, so the member names are what gets written.
                        comb.UFCons = dfeitem.DadosCombustivel.UfConsumo.ToString();
                        // CIDE is added when any of base, rate or value is positive. A fuel with
                        // all three at zero carries no CIDE group.
                        if (dfeitem.DadosCombustivel.CideBaseCalculo > 0 ||
                            dfeitem.DadosCombustivel.CideAliquota > 0 ||
                            dfeitem.DadosCombustivel.CideValor > 0)
                        {
                            comb.CIDE = new CIDE
                            {
                                qBCProd = dfeitem.DadosCombustivel.CideBaseCalculo,
                                vAliqProd = dfeitem.DadosCombustivel.CideAliquota,
                                vCIDE = dfeitem.DadosCombustivel.CideValor
                            };
                        }
                        // The list holds exactly this one element and replaces the null that
                        // ProdutoEspecifico held from the initializer.
                        det.prod.ProdutoEspecifico =
                            new List<ProdutoEspecifico> { comb };
                        break;
                    case DfeProdutoEspecifico.Medicamento:
                        throw new ArgumentException("Medicamentos não implementado");
                    case DfeProdutoEspecifico.VeiculoNovo:
                            // Assumes DadosVeiculoNovo is present. Free-text fields go through
                            // RemoverAcentos and Trim, enumerated fields go through the ToZeus
                            // converters, and EspecieVeiculo goes through StrToIntDef with 0 as
                            // the fallback. Weights are formatted with pt-BR culture to four
                            // decimals, and then the group separator is removed. For example,
                            // PesoBruto 1234.5 becomes "1.234,5000" and then "1234,5000", keeping
                            // the comma as the decimal mark.
                            var x = new veicProd
                            {
                                anoFab = dfeitem.DadosVeiculoNovo.AnoFabricacao,
                                anoMod = dfeitem.DadosVeiculoNovo.AnoModelo,
                                cCor = Funcoes.RemoverAcentos(dfeitem.DadosVeiculoNovo.CodigoCor, true).Trim(),
                                cCorDENATRAN =
                                    Funcoes.RemoverAcentos(dfeitem.DadosVeiculoNovo.CodigoCorDenatram, true).Trim(),
                                chassi = Funcoes.RemoverAcentos(dfeitem.DadosVeiculoNovo.Chassi, true).Trim(),
                                cilin = Funcoes.RemoverAcentos(dfeitem.DadosVeiculoNovo.Cilidradas, true).Trim(),
                                cMod = Funcoes.RemoverAcentos(dfeitem.DadosVeiculoNovo.CodigoMarcaModelo, true).Trim(),
                                CMT = Funcoes.RemoverAcentos(dfeitem.DadosVeiculoNovo.Cmt, true).Trim(),
                                condVeic = ToZeusCondicaoVeiculo(dfeitem.DadosVeiculoNovo.CondicaoVeiculo),
                                dist = Funcoes.RemoverAcentos(dfeitem.DadosVeiculoNovo.DistanciaEixos, true).Trim(),
                                espVeic = Funcoes.StrToIntDef(dfeitem.DadosVeiculoNovo.EspecieVeiculo, 0),
                                lota = dfeitem.DadosVeiculoNovo.CapacidadeLotacao,
                                nMotor = Funcoes.RemoverAcentos(dfeitem.DadosVeiculoNovo.NumeroMotor, true).Trim(),
                                nSerie = Funcoes.RemoverAcentos(dfeitem.DadosVeiculoNovo.NumeroSerie, true).Trim(),
                                pesoB = (dfeitem.DadosVeiculoNovo.PesoBruto).ToString("N4", new CultureInfo("pt-Br")).Replace(".", string.Empty),
                                pesoL = (dfeitem.DadosVeiculoNovo.PesoLiquido).ToString("N4", new CultureInfo("pt-Br")).Replace(".", string.Empty),
                                pot = Funcoes.RemoverAcentos(dfeitem.DadosVeiculoNovo.PotenciaMotorCv, true).Trim(),
                                tpComb = Funcoes.RemoverAcentos(dfeitem.DadosVeiculoNovo.TipoCombusivel, true).Trim(),
                                tpOp = ToZeusVeiculoTipoOperacao(dfeitem.DadosVeiculoNovo.TipoOperacao),
                                tpPint = Funcoes.RemoverAcentos(dfeitem.DadosVeiculoNovo.TipoPintura, true).Trim(),
                                tpRest = ToZeusVeiculoTipoRestricao(dfeitem.DadosVeiculoNovo.TipoRestricao),
                                tpVeic = Funcoes.RemoverAcentos(dfeitem.DadosVeiculoNovo.TipoVeiculo, true).Trim(),
                                VIN = ToZeusCondicaoVin(dfeitem.DadosVeiculoNovo.CondicaoVin),
                                xCor = Funcoes.RemoverAcentos(dfeitem.DadosVeiculoNovo.DescricaoCor, true).Trim()
                            };

                            // Same single-element list as the fuel branch, here holding the
                            // veicProd built in x.
                            det.prod.ProdutoEspecifico = new List<ProdutoEspecifico> { x };
                        break;
                }


                // An empty NVE collection becomes null, so no empty list is passed on. A non-empty
                // one is assigned as is.
                det.prod.NVE = dfeitem.Nve != null && dfeitem.Nve.Any() ? dfeitem.Nve : null;
                // indEscala is either N or null: a true IndicadorEscala gives N and a false one
                // gives null. CNPJFab is filled only in the N case, with the digits of the
                // product's manufacturer CNPJ, so dfeitem.Produto must be non-null then.
                det.prod.indEscala = !dfeitem.IndicadorEscala ? (indEscala?)null : indEscala.N;
                if (det.prod.indEscala == indEscala.N)
                {
                    det.prod.CNPJFab = Funcoes.OnlyNumber(dfeitem.Produto.CnpjFabricante);
                }
            }

            // Traceability entries apply to every model. Each entry needs both dates, because
            // DataFabricacao.Value and DataValidade.Value throw InvalidOperationException when
            // null. CodigoAgregacao must also be non-null, since it is trimmed.
            if (dfeitem.Rastro != null && dfeitem.Rastro.Any())
            {
                det.prod.rastro = new List<rastro>();
                foreach (var d in dfeitem.Rastro)
                {
                    var rast = new rastro
                    {
                        cAgreg = d.CodigoAgregacao.Trim(),
                        dFab = d.DataFabricacao.Value,
                        dVal = d.DataValidade.Value,
                        nLote = d.NumeroLote,
                        qLote = d.QuantidadeLote
                    };
                    det.prod.rastro.Add(rast);
                }
            }

            // One DI is built per element of DadosImportacao. On each element CodigoExportador is
            // trimmed and Adicoes is enumerated without null checks, so both must be present. The
            // acquirer CNPJ keeps only digits.
            if (dfeitem.DadosImportacao != null && dfeitem.DadosImportacao.Any())
            {
                det.prod.DI = new List<DI>();
                foreach (var d in dfeitem.DadosImportacao)
                {
                    // The UF fields are enum member names from ToString. vAFRMM is clamped at
                    // zero: -12.30 is sent as 0, while 150.00 passes through unchanged.
                    var di = new DI
                    {
                        cExportador = d.CodigoExportador.Trim(),
                        CNPJ = Funcoes.OnlyNumber(d.CnpjAdquirente),
                        dDesemb = d.DataDesembaraco,
                        dDI = d.DataRegistroDocumento,
                        nDI = d.NumeroDocumento,
                        tpIntermedio = ToZeusTipoIntermediacao(d.TipoIntermediacao),
                        tpViaTransp = ToZeusTipoTransporteInternacional(d.TipoTransporteInternacional),
                        UFDesemb = d.UfDesembaraco.ToString(),
                        UFTerceiro = d.UfAdquirente.ToString(),
                        vAFRMM = d.ValorAfrmm <= 0 ? new decimal(0) : d.ValorAfrmm,
                        xLocDesemb = d.LocalDesembaraco
                    };

                    // Additions are appended to di.adi in the order the source yields them.
                    // CodigoFabricante and NumeroDrawback are trimmed, so they must not be null.
                    foreach (var a in d.Adicoes)
                    {
                        var adi = new NFe.Classes.Informacoes.Detalhe.DeclaracaoImportacao.adi
                        {
                            cFabricante = a.CodigoFabricante.Trim(),
                            nAdicao = a.NumeroAdicao,
                            nSeqAdic = a.Sequencial,
                            nDraw = a.NumeroDrawback.Trim(),
                            vDescDI = a.ValorDescontoDI,
                        };
                        di.adi.Add(adi);
                    }

                    // The DI joins the item only after all of its additions have been attached.
                    det.prod.DI.Add(di);
                }
            }

            // Export data, like import data, is mapped for every model when the list is non-empty.
            // Each element becomes one detExport with exactly one exportInd. The received access
            // key keeps only digits, and NumeroRegistroExportacao must be non-null because it is
            // trimmed.
            if (dfeitem.DadosExportacao != null && dfeitem.DadosExportacao.Any())
            {
                det.prod.detExport = new List<NFe.Classes.Informacoes.Detalhe.Exportacao.detExport>();
                foreach (var d in dfeitem.DadosExportacao)
                {
                    var exp = new NFe.Classes.Informacoes.Detalhe.Exportacao.detExport
                    {
                        nDraw = d.NumeroDrawback,
                        exportInd = new NFe.Classes.Informacoes.Detalhe.Exportacao.exportInd
                        {
                            chNFe = Funcoes.OnlyNumber(d.ChaveAcessoNFeRecebida),
                            nRE = d.NumeroRegistroExportacao.Trim(),
                            qExport = d.QuantidadeItemExportado
                        }
                    };

                    det.prod.detExport.Add(exp);
                }
            }

            // The tax groups hang off a fresh imposto. ICMS is built first, and an unsupported
            // code in ICMS, IPI, PIS or COFINS throws before the later groups exist.
            det.imposto = new imposto();

            #region Icms

            // The ICMS wrapper is always created. The switch below either assigns exactly one
            // TipoICMS or throws, so the item never leaves with an empty ICMS.
            det.imposto.ICMS = new ICMS();
            // Only SimplesNacional reads IcmsCstCsonsn as a CSOSN. Every other regime falls to
            // default and reads the same field as a CST, so the stored text means different things
            // depending on the emitter.
            switch (emitente.RegimeTributario)
            {
                // The code is parsed by StrToIntDef with -1 as the fallback. No label matches -1,
                // so a blank or non-numeric CSOSN ends in the NotImplementedException of the
                // default branch.
                case RegimeTributario.SimplesNacional:
                    //Csosn
                    switch (Funcoes.StrToIntDef(dfeitem.Icms.IcmsCstCsonsn, -1))
                    {
                        // CSOSN 101 carries only the Simples credit rate and value besides origin
                        // and code.
                        case 101:
                            det.imposto.ICMS.TipoICMS = new ICMSSN101
                            {
                                orig = ToZeusOrigemMercadoriaNF(dfeitem.Icms.OrigemMercadoria),
                                CSOSN = ToZeusIcmsCsosn(dfeitem.Icms.IcmsCstCsonsn),
                                pCredSN = dfeitem.Icms.IcmsCreditoSnAliquota,
                                vCredICMSSN = dfeitem.Icms.IcmsCreditoSnValor
                            };
                            break;

                        // Codes 102, 103, 300 and 400 share ICMSSN102, which holds only origin and
                        // CSOSN. Any ICMS amounts stored on the item are ignored for these codes.
                        case 102:
                        case 103:
                        case 300:
                        case 400:
                            det.imposto.ICMS.TipoICMS = new ICMSSN102
                            {
                                orig = ToZeusOrigemMercadoriaNF(dfeitem.Icms.OrigemMercadoria),
                                CSOSN = ToZeusIcmsCsosn(dfeitem.Icms.IcmsCstCsonsn)
                            };
                            break;

                        // CSOSN 201 requires IcmsStModalidadeBc to have a value, since .Value
                        // throws on null. pMVAST goes through MaiorQueZeroOrNull, while pRedBCST
                        // is copied as stored.
                        case 201:
                            var icmsSN201 = new ICMSSN201
                            {
                                orig = ToZeusOrigemMercadoriaNF(dfeitem.Icms.OrigemMercadoria),
                                CSOSN = ToZeusIcmsCsosn(dfeitem.Icms.IcmsCstCsonsn),
                                pCredSN = dfeitem.Icms.IcmsCreditoSnAliquota,
                                vCredICMSSN = dfeitem.Icms.IcmsCreditoSnValor,
                                modBCST = ToZeusDeterminacaoBaseIcmsSt(dfeitem.Icms.IcmsStModalidadeBc.Value),
                                pMVAST = dfeitem.Icms.IcmsStIva.MaiorQueZeroOrNull(),
                                pRedBCST = dfeitem.Icms.IcmsStReducao,
                                vBCST = dfeitem.Icms.IcmsStBaseCalculo,
                                pICMSST = dfeitem.Icms.IcmsStAliquota,
                                vICMSST = dfeitem.Icms.IcmsStValor
                            };
                            //FCP ST
                            if (dfeitem.Icms.FcpStAliquota > 0)
                            {
                                // The FCP ST fields are written only when the FCP ST rate is
                                // positive. A rate of 0 leaves all three unset even if a base or
                                // value was stored.
                                icmsSN201.vBCFCPST = dfeitem.Icms.FcpStBaseCalculo;
                                icmsSN201.pFCPST = dfeitem.Icms.FcpStAliquota;
                                icmsSN201.vFCPST = dfeitem.Icms.FcpStValor;
                            }

                            det.imposto.ICMS.TipoICMS = icmsSN201;
                            break;

                        // Codes 202 and 203 share ICMSSN202. It has the same ST fields as 201
                        // without the Simples credit, and here both MVA and ST reduction go
                        // through MaiorQueZeroOrNull.
                        case 202:
                        case 203:
                            var icmsSN202 = new ICMSSN202
                            {
                                orig = ToZeusOrigemMercadoriaNF(dfeitem.Icms.OrigemMercadoria),
                                CSOSN = ToZeusIcmsCsosn(dfeitem.Icms.IcmsCstCsonsn),
                                modBCST = ToZeusDeterminacaoBaseIcmsSt(dfeitem.Icms.IcmsStModalidadeBc.Value),
                                pMVAST = dfeitem.Icms.IcmsStIva.MaiorQueZeroOrNull(),
                                pRedBCST = dfeitem.Icms.IcmsStReducao.MaiorQueZeroOrNull(),
                                vBCST = dfeitem.Icms.IcmsStBaseCalculo,
                                pICMSST = dfeitem.Icms.IcmsStAliquota,
                                vICMSST = dfeitem.Icms.IcmsStValor
                            };
                            //FCP ST
                            if (dfeitem.Icms.FcpStAliquota > 0)
                            {
                                icmsSN202.vBCFCPST = dfeitem.Icms.FcpStBaseCalculo;
                                icmsSN202.pFCPST = dfeitem.Icms.FcpStAliquota;
                                icmsSN202.vFCPST = dfeitem.Icms.FcpStValor;
                            }

                            det.imposto.ICMS.TipoICMS = icmsSN202;
                            break;

                        case 500:
                            // CSOSN 500 starts with origin and code only and adds each retained
                            // group under its own condition.
                            var icmsSN500 = new ICMSSN500
                            {
                                orig = ToZeusOrigemMercadoriaNF(dfeitem.Icms.OrigemMercadoria),
                                CSOSN = ToZeusIcmsCsosn(dfeitem.Icms.IcmsCstCsonsn)
                            };
                            // The retained-ST group is written when Pst is positive or the
                            // document is not for a final consumer. A final-consumer sale with Pst
                            // 0 omits it, while a non-final-consumer document writes it even when
                            // all values are 0. This test reads dfeitem.Dfe.IsConsumidorFinal, not
                            // infNfe.ide.indFinal as the CST 60 branch does.
                            if (dfeitem.Icms.Pst > 0 || !dfeitem.Dfe.IsConsumidorFinal)
                            {
                                icmsSN500.pST = dfeitem.Icms.Pst;
                                icmsSN500.vICMSSubstituto = dfeitem.Icms.IcmsSubstituidoValor;
                                icmsSN500.vBCSTRet = dfeitem.Icms.IcmsStRetidoBaseCalculo;
                                icmsSN500.vICMSSTRet = dfeitem.Icms.IcmsStRetidoValor;
                            }

                            // Retained FCP ST is gated only on its own rate being positive.
                            if (dfeitem.Icms.FcpStRetidoAliquota > 0)
                            {
                                icmsSN500.vBCFCPSTRet = dfeitem.Icms.FcpStRetidoBaseCalculo;
                                icmsSN500.pFCPSTRet = dfeitem.Icms.FcpStRetidoAliquota;
                                icmsSN500.vFCPSTRet = dfeitem.Icms.FcpStRetidoValor;
                            }

                            // The effective-ICMS fields need both the global setting from
                            // ConfiguracaoCte.Current and a positive effective value. With the
                            // setting on but IcmsEfetivoValor at 0, nothing is written.
                            if (ConfiguracaoCte.Current.ConfiguracaoDfe.InformarIcmsEfetivo && dfeitem.Icms.IcmsEfetivoValor > 0)
                            {
                                icmsSN500.pRedBCEfet = dfeitem.Icms.IcmsEfetivoReducao;
                                icmsSN500.vBCEfet = dfeitem.Icms.IcmsEfetivoBaseCalculo;
                                icmsSN500.pICMSEfet = dfeitem.Icms.IcmsEfetivoAliquota;
                                icmsSN500.vICMSEfet = dfeitem.Icms.IcmsEfetivoValor;
                            }

                            det.imposto.ICMS.TipoICMS = icmsSN500;
                            break;

                        case 900:
                            // CSOSN 900 decides each group by its own test: own ICMS when its base
                            // is positive, ST when the ST base is positive, Simples credit when
                            // the credit value is positive, and FCP ST when its rate is positive.
                            // For example, a base of 100 with an ST base of 0 yields modBC, vBC
                            // and the related fields, and no ST fields.
                            var icmsSN900 = new ICMSSN900
                            {
                                orig = ToZeusOrigemMercadoriaNF(dfeitem.Icms.OrigemMercadoria),
                                CSOSN = ToZeusIcmsCsosn(dfeitem.Icms.IcmsCstCsonsn)
                            };

                            if (dfeitem.Icms.IcmsBaseCalculo > 0)
                            {
                                // IcmsModalidadeBc is dereferenced only inside this branch, so it
                                // may be null when the base is zero.
                                icmsSN900.modBC = ToZeusDeterminacaoBaseIcms(dfeitem.Icms.IcmsModalidadeBc.Value);
                                icmsSN900.pRedBC = dfeitem.Icms.IcmsReducao;
                                icmsSN900.vBC = dfeitem.Icms.IcmsBaseCalculo;
                                icmsSN900.pICMS = dfeitem.Icms.IcmsAliquota;
                                icmsSN900.vICMS = dfeitem.Icms.IcmsValor;
                            }

                            if (dfeitem.Icms.IcmsStBaseCalculo > 0)
                            {
                                // IcmsStModalidadeBc is likewise required only when the ST base is
                                // positive. MVA and reduction are copied as stored here.
                                icmsSN900.modBCST = ToZeusDeterminacaoBaseIcmsSt(dfeitem.Icms.IcmsStModalidadeBc.Value);
                                icmsSN900.pMVAST = dfeitem.Icms.IcmsStIva;
                                icmsSN900.pRedBCST = dfeitem.Icms.IcmsStReducao;
                                icmsSN900.vBCST = dfeitem.Icms.IcmsStBaseCalculo;
                                icmsSN900.pICMSST = dfeitem.Icms.IcmsStAliquota;
                                icmsSN900.vICMSST = dfeitem.Icms.IcmsStValor;
                            }

                            if (dfeitem.Icms.IcmsCreditoSnValor > 0)
                            {
                                // The credit rate is copied whenever the credit value is positive,
                                // whatever the rate itself holds.
                                icmsSN900.pCredSN = dfeitem.Icms.IcmsCreditoSnAliquota;
                                icmsSN900.vCredICMSSN = dfeitem.Icms.IcmsCreditoSnValor;
                            }

                            //FCP ST
                            if (dfeitem.Icms.FcpStAliquota > 0)
                            {
                                icmsSN900.vBCFCPST = dfeitem.Icms.FcpStBaseCalculo;
                                icmsSN900.pFCPST = dfeitem.Icms.FcpStAliquota;
                                icmsSN900.vFCPST = dfeitem.Icms.FcpStValor;
                            }

                            det.imposto.ICMS.TipoICMS = icmsSN900;
                            break;
                        // Any other CSOSN, including the -1 fallback, throws
                        // NotImplementedException with the raw stored text in the message.
                        default:
                            throw new NotImplementedException(
                                $"Csosn \"{dfeitem.Icms.IcmsCstCsonsn}\" inexistente ou não implementado");
                    }
                    break;

                // Regimes other than SimplesNacional read the code as a CST. A stored "00" parses
                // to 0, so the labels below appear without leading zeros.
                default:
                    //Cst
                    switch (Funcoes.StrToIntDef(dfeitem.Icms.IcmsCstCsonsn, -1))
                    {
                        case 0:
                            // CST 00 requires IcmsModalidadeBc. FCP rate and value are added only
                            // for a positive FCP rate, and this class receives no FCP base.
                            var icmsN01 = new ICMS00
                            {
                                orig = ToZeusOrigemMercadoriaNF(dfeitem.Icms.OrigemMercadoria),
                                CST = ToToZeusIcmsCst(dfeitem.Icms.IcmsCstCsonsn),
                                modBC = ToZeusDeterminacaoBaseIcms(dfeitem.Icms.IcmsModalidadeBc.Value),
                                vBC = dfeitem.Icms.IcmsBaseCalculo,
                                pICMS = dfeitem.Icms.IcmsAliquota,
                                vICMS = dfeitem.Icms.IcmsValor
                            };
                            if (dfeitem.Icms.FcpAliquota > 0)
                            {
                                icmsN01.pFCP = dfeitem.Icms.FcpAliquota;
                                icmsN01.vFCP = dfeitem.Icms.FcpValor;
                            }

                            det.imposto.ICMS.TipoICMS = icmsN01;
                            break;
                        case 10:
                            // CST 10 combines own ICMS with ST, and both modality fields must have
                            // values. FCP and FCP ST are gated separately on their own positive
                            // rates, so either can appear without the other.
                            var icmsN02 = new ICMS10
                            {
                                orig = ToZeusOrigemMercadoriaNF(dfeitem.Icms.OrigemMercadoria),
                                CST = ToToZeusIcmsCst(dfeitem.Icms.IcmsCstCsonsn),
                                modBC = ToZeusDeterminacaoBaseIcms(dfeitem.Icms.IcmsModalidadeBc.Value),
                                vBC = dfeitem.Icms.IcmsBaseCalculo,
                                pICMS = dfeitem.Icms.IcmsAliquota,
                                vICMS = dfeitem.Icms.IcmsValor,
                                modBCST = ToZeusDeterminacaoBaseIcmsSt(dfeitem.Icms.IcmsStModalidadeBc.Value),
                                pMVAST = dfeitem.Icms.IcmsStIva.MaiorQueZeroOrNull(),
                                pRedBCST = dfeitem.Icms.IcmsStReducao.MaiorQueZeroOrNull(),
                                vBCST = dfeitem.Icms.IcmsStBaseCalculo,
                                pICMSST = dfeitem.Icms.IcmsStAliquota,
                                vICMSST = dfeitem.Icms.IcmsStValor
                            };
                            //FCP
                            if (dfeitem.Icms.FcpAliquota > 0)
                            {
                                icmsN02.vBCFCP = dfeitem.Icms.FcpBaseCalculo;
                                icmsN02.pFCP = dfeitem.Icms.FcpAliquota;
                                icmsN02.vFCP = dfeitem.Icms.FcpValor;
                            }
                            //FCP ST
                            if (dfeitem.Icms.FcpStAliquota > 0)
                            {
                                icmsN02.vBCFCPST = dfeitem.Icms.FcpStBaseCalculo;
                                icmsN02.pFCPST = dfeitem.Icms.FcpStAliquota;
                                icmsN02.vFCPST = dfeitem.Icms.FcpStValor;
                            }
                            det.imposto.ICMS.TipoICMS = icmsN02;
                            break;
                        case 20:
                            // CST 20 adds the base reduction. FCP follows the positive-rate rule,
                            // and the desoneration fields follow the reason filter just below.
                            var icmsN03 = new ICMS20
                            {
                                orig = ToZeusOrigemMercadoriaNF(dfeitem.Icms.OrigemMercadoria),
                                CST = ToToZeusIcmsCst(dfeitem.Icms.IcmsCstCsonsn),
                                modBC = ToZeusDeterminacaoBaseIcms(dfeitem.Icms.IcmsModalidadeBc.Value),
                                pRedBC = dfeitem.Icms.IcmsReducao,
                                vBC = dfeitem.Icms.IcmsBaseCalculo,
                                pICMS = dfeitem.Icms.IcmsAliquota,
                                vICMS = dfeitem.Icms.IcmsValor
                            };
                            //FCP
                            if (dfeitem.Icms.FcpAliquota > 0)
                            {
                                icmsN03.vBCFCP = dfeitem.Icms.FcpBaseCalculo;
                                icmsN03.pFCP = dfeitem.Icms.FcpAliquota;
                                icmsN03.vFCP = dfeitem.Icms.FcpValor;
                            }
                            //Motivo da desoneração
                            if (dfeitem.Icms.MotivoDesoneracao != null)
                            {
                                // The reason is converted to its underlying integer, and only
                                // values 3, 9 or 12 pass. A reason of 9 sets both vICMSDeson and
                                // motDesICMS. A reason of 7 leaves both null, so
                                // IcmsValorDesonerado is not sent for it.
                                if (new[] { 3, 9, 12 }.Contains(Convert.ToInt32(dfeitem.Icms.MotivoDesoneracao.Value)))
                                {
                                    icmsN03.vICMSDeson = dfeitem.Icms.IcmsValorDesonerado;
                                    icmsN03.motDesICMS = ToZeusMotivoDesoneracaoIcms(dfeitem.Icms.MotivoDesoneracao.Value);
                                }
                            }
                            det.imposto.ICMS.TipoICMS = icmsN03;
                            break;
                        case 30:
                            // CST 30 has no own-ICMS fields, only ST, FCP ST and the same
                            // desoneration filter.
                            var icmsN04 = new ICMS30
                            {
                                orig = ToZeusOrigemMercadoriaNF(dfeitem.Icms.OrigemMercadoria),
                                CST = ToToZeusIcmsCst(dfeitem.Icms.IcmsCstCsonsn),
                                modBCST = ToZeusDeterminacaoBaseIcmsSt(dfeitem.Icms.IcmsStModalidadeBc.Value),
                                pMVAST = dfeitem.Icms.IcmsStIva.MaiorQueZeroOrNull(),
                                pRedBCST = dfeitem.Icms.IcmsStReducao.MaiorQueZeroOrNull(),
                                vBCST = dfeitem.Icms.IcmsStBaseCalculo,
                                pICMSST = dfeitem.Icms.IcmsStAliquota,
                                vICMSST = dfeitem.Icms.IcmsStValor
                            };
                            //FCP ST
                            if (dfeitem.Icms.FcpStAliquota > 0)
                            {
                                icmsN04.vBCFCPST = dfeitem.Icms.FcpStBaseCalculo;
                                icmsN04.pFCPST = dfeitem.Icms.FcpStAliquota;
                                icmsN04.vFCPST = dfeitem.Icms.FcpStValor;
                            }
                            //Motivo da desoneração
                            if (dfeitem.Icms.MotivoDesoneracao != null)
                            {
                                if (new[] { 3, 9, 12 }.Contains(Convert.ToInt32(dfeitem.Icms.MotivoDesoneracao.Value)))
                                {
                                    icmsN04.vICMSDeson = dfeitem.Icms.IcmsValorDesonerado;
                                    icmsN04.motDesICMS = ToZeusMotivoDesoneracaoIcms(dfeitem.Icms.MotivoDesoneracao.Value);
                                }
                            }
                            det.imposto.ICMS.TipoICMS = icmsN04;
                            break;
                        case 40:
                        case 41:
                        case 50:
                            // Codes 40, 41 and 50 share ICMS40, which carries origin, CST and
                            // optionally the filtered desoneration. No base or tax value is sent.
                            var icmsN04N = new ICMS40
                            {
                                orig = ToZeusOrigemMercadoriaNF(dfeitem.Icms.OrigemMercadoria),
                                CST = ToToZeusIcmsCst(dfeitem.Icms.IcmsCstCsonsn)
                            };
                            //Motivo da desoneração
                            if (dfeitem.Icms.MotivoDesoneracao != null)
                            {
                                if (new[] { 3, 9, 12 }.Contains(Convert.ToInt32(dfeitem.Icms.MotivoDesoneracao.Value)))
                                {
                                    icmsN04N.vICMSDeson = dfeitem.Icms.IcmsValorDesonerado;
                                    icmsN04N.motDesICMS = ToZeusMotivoDesoneracaoIcms(dfeitem.Icms.MotivoDesoneracao.Value);
                                }
                            }
                            det.imposto.ICMS.TipoICMS = icmsN04N;
                            break;
                        case 51:
                            // For CST 51, vICMSOp comes from IcmsValor, the same source as vICMS,
                            // and sits next to the deferral rate and value. The operation amount
                            // therefore equals the stored own ICMS value.
                            var icmsN05 = new ICMS51
                            {
                                orig = ToZeusOrigemMercadoriaNF(dfeitem.Icms.OrigemMercadoria),
                                CST = ToToZeusIcmsCst(dfeitem.Icms.IcmsCstCsonsn),
                                modBC = ToZeusDeterminacaoBaseIcms(dfeitem.Icms.IcmsModalidadeBc.Value),
                                pRedBC = dfeitem.Icms.IcmsReducao,
                                vBC = dfeitem.Icms.IcmsBaseCalculo,
                                pICMS = dfeitem.Icms.IcmsAliquota,
                                vICMS = dfeitem.Icms.IcmsValor,
                                pDif = dfeitem.Icms.IcmsDiferimentoAliquota,
                                vICMSDif = dfeitem.Icms.IcmsDiferimentoValor,
                                vICMSOp = dfeitem.Icms.IcmsValor,
                            };
                            //FCP
                            if (dfeitem.Icms.FcpAliquota > 0)
                            {
                                icmsN05.vBCFCP = dfeitem.Icms.FcpBaseCalculo;
                                icmsN05.pFCP = dfeitem.Icms.FcpAliquota;
                                icmsN05.vFCP = dfeitem.Icms.FcpValor;
                            }
                            det.imposto.ICMS.TipoICMS = icmsN05;
                            break;
                        case 60:
                            var icmsN06 = new ICMS60
                            {
                                orig = ToZeusOrigemMercadoriaNF(dfeitem.Icms.OrigemMercadoria),
                                CST = ToToZeusIcmsCst(dfeitem.Icms.IcmsCstCsonsn)
                            };

                            // CST 60 always writes the retained-ST base and value, Pst and the
                            // substitute value, even when they are 0, unlike CSOSN 500, which
                            // gates them.
                            icmsN06.vBCSTRet = dfeitem.Icms.IcmsStRetidoBaseCalculo;
                            icmsN06.vICMSSTRet = dfeitem.Icms.IcmsStRetidoValor;
                            icmsN06.pST = dfeitem.Icms.Pst;
                            icmsN06.vICMSSubstituto = dfeitem.Icms.IcmsSubstituidoValor;

                            if (dfeitem.Icms.FcpStRetidoAliquota > 0)
                            {
                                icmsN06.vBCFCPSTRet = dfeitem.Icms.FcpStRetidoBaseCalculo;
                                icmsN06.pFCPSTRet = dfeitem.Icms.FcpStRetidoAliquota;
                                icmsN06.vFCPSTRet = dfeitem.Icms.FcpStRetidoValor;
                            }

                            // The effective fields need the global setting and a final-consumer
                            // header in infNfe.ide.indFinal, which is why ide must be filled
                            // before this method runs. The effective value itself is not tested,
                            // so zeros are written when both conditions hold.
                            if (ConfiguracaoCte.Current.ConfiguracaoDfe.InformarIcmsEfetivo)
                            {
                                if (infNfe.ide.indFinal == ConsumidorFinal.cfConsumidorFinal)
                                {
                                    icmsN06.pRedBCEfet = dfeitem.Icms.IcmsEfetivoReducao;
                                    icmsN06.vBCEfet = dfeitem.Icms.IcmsEfetivoBaseCalculo;
                                    icmsN06.pICMSEfet = dfeitem.Icms.IcmsEfetivoAliquota;
                                    icmsN06.vICMSEfet = dfeitem.Icms.IcmsEfetivoValor;
                                }
                            }

                            det.imposto.ICMS.TipoICMS = icmsN06;
                            break;
                        case 70:
                            // CST 70 requires both modality fields and, unlike CST 10, copies MVA
                            // and ST reduction as stored, without MaiorQueZeroOrNull.
                            var icmsN07 = new ICMS70
                            {
                                orig = ToZeusOrigemMercadoriaNF(dfeitem.Icms.OrigemMercadoria),
                                CST = ToToZeusIcmsCst(dfeitem.Icms.IcmsCstCsonsn),
                                modBC = ToZeusDeterminacaoBaseIcms(dfeitem.Icms.IcmsModalidadeBc.Value),
                                pRedBC = dfeitem.Icms.IcmsReducao,
                                vBC = dfeitem.Icms.IcmsBaseCalculo,
                                pICMS = dfeitem.Icms.IcmsAliquota,
                                vICMS = dfeitem.Icms.IcmsValor,
                                modBCST = ToZeusDeterminacaoBaseIcmsSt(dfeitem.Icms.IcmsStModalidadeBc.Value),
                                pMVAST = dfeitem.Icms.IcmsStIva,
                                pRedBCST = dfeitem.Icms.IcmsStReducao,
                                vBCST = dfeitem.Icms.IcmsStBaseCalculo,
                                pICMSST = dfeitem.Icms.IcmsStAliquota,
                                vICMSST = dfeitem.Icms.IcmsStValor
                            };
                            //FCP
                            if (dfeitem.Icms.FcpAliquota > 0)
                            {
                                icmsN07.vBCFCP = dfeitem.Icms.FcpBaseCalculo;
                                icmsN07.pFCP = dfeitem.Icms.FcpAliquota;
                                icmsN07.vFCP = dfeitem.Icms.FcpValor;
                            }
                            //FCP ST
                            if (dfeitem.Icms.FcpStAliquota > 0)
                            {
                                icmsN07.vBCFCPST = dfeitem.Icms.FcpStBaseCalculo;
                                icmsN07.pFCPST = dfeitem.Icms.FcpStAliquota;
                                icmsN07.vFCPST = dfeitem.Icms.FcpStValor;
                            }
                            //Motivo da desoneração
                            if (dfeitem.Icms.MotivoDesoneracao != null)
                            {
                                if (new[] { 3, 9, 12 }.Contains(Convert.ToInt32(dfeitem.Icms.MotivoDesoneracao.Value)))
                                {
                                    icmsN07.vICMSDeson = dfeitem.Icms.IcmsValorDesonerado;
                                    icmsN07.motDesICMS = ToZeusMotivoDesoneracaoIcms(dfeitem.Icms.MotivoDesoneracao.Value);
                                }
                            }
                            det.imposto.ICMS.TipoICMS = icmsN07;
                            break;
                        case 90:
                            // CST 90 starts with origin and CST only and adds each group under its
                            // own test below.
                            var icmsN09 = new ICMS90
                            {
                                orig = ToZeusOrigemMercadoriaNF(dfeitem.Icms.OrigemMercadoria),
                                CST = ToToZeusIcmsCst(dfeitem.Icms.IcmsCstCsonsn)
                            };
                            // Own ICMS is decided by its rate rather than by its base, as CSOSN
                            // 900 does. A stored base with a zero rate sends nothing for this
                            // group, and IcmsModalidadeBc is needed only when the rate is
                            // positive.
                            if (dfeitem.Icms.IcmsAliquota > 0)
                            {
                                icmsN09.modBC = ToZeusDeterminacaoBaseIcms(dfeitem.Icms.IcmsModalidadeBc.Value);
                                icmsN09.pRedBC = dfeitem.Icms.IcmsReducao;
                                icmsN09.vBC = dfeitem.Icms.IcmsBaseCalculo;
                                icmsN09.pICMS = dfeitem.Icms.IcmsAliquota;
                                icmsN09.vICMS = dfeitem.Icms.IcmsValor;
                            }

                            // ST follows the same rate-based rule, using IcmsStAliquota.
                            if (dfeitem.Icms.IcmsStAliquota > 0)
                            {
                                icmsN09.modBCST = ToZeusDeterminacaoBaseIcmsSt(dfeitem.Icms.IcmsStModalidadeBc.Value);
                                icmsN09.pMVAST = dfeitem.Icms.IcmsStIva;
                                icmsN09.pRedBCST = dfeitem.Icms.IcmsStReducao;
                                icmsN09.vBCST = dfeitem.Icms.IcmsStBaseCalculo;
                                icmsN09.pICMSST = dfeitem.Icms.IcmsStAliquota;
                                icmsN09.vICMSST = dfeitem.Icms.IcmsStValor;
                            }

                            //FCP
                            if (dfeitem.Icms.FcpAliquota > 0)
                            {
                                icmsN09.vBCFCP = dfeitem.Icms.FcpBaseCalculo;
                                icmsN09.pFCP = dfeitem.Icms.FcpAliquota;
                                icmsN09.vFCP = dfeitem.Icms.FcpValor;
                            }
                            //FCP ST
                            if (dfeitem.Icms.FcpStAliquota > 0)
                            {
                                icmsN09.vBCFCPST = dfeitem.Icms.FcpStBaseCalculo;
                                icmsN09.pFCPST = dfeitem.Icms.FcpStAliquota;
                                icmsN09.vFCPST = dfeitem.Icms.FcpStValor;
                            }
                            //Motivo da desoneração
                            if (dfeitem.Icms.MotivoDesoneracao != null)
                            {
                                if (new[] { 3, 9, 12 }.Contains(Convert.ToInt32(dfeitem.Icms.MotivoDesoneracao.Value)))
                                {
                                    icmsN09.vICMSDeson = dfeitem.Icms.IcmsValorDesonerado;
                                    icmsN09.motDesICMS = ToZeusMotivoDesoneracaoIcms(dfeitem.Icms.MotivoDesoneracao.Value);
                                }
                            }
                            det.imposto.ICMS.TipoICMS = icmsN09;
                            break;
                        // Any other CST, including the -1 fallback, throws NotImplementedException
                        // with the stored text.
                        default:
                            throw new NotImplementedException(
                                $"Csosn \"{dfeitem.Icms.IcmsCstCsonsn}\" inexistente ou não implementado");
                    }
                    break;
            }
            #endregion Icms

            #region Ipi
            //Ipi
            if (Funcoes.IsNotNull(dfeitem.Ipi.Cst))
            {
                // IPI is built only when IsNotNull accepts Ipi.Cst; otherwise det.imposto.IPI
                // stays null. CNPJProd is sent only when CFOP is above 7000 and ValidarCpfCnpj
                // accepts the manufacturer CNPJ. CFOP 7101 with an accepted CNPJ sends it, while
                // CFOP 5102 never does. cEnq falls back to 999 when the stored text does not
                // parse.
                det.imposto.IPI = new IPI
                {
                    CNPJProd = (det.prod.CFOP > 7000 && Funcoes.ValidarCpfCnpj(dfeitem.Produto.CnpjFabricante, true, true)) ? dfeitem.Produto.CnpjFabricante : null,
                    cSelo = Funcoes.TrimOrNull(dfeitem.Ipi.SeloCodigo),
                    qSelo = dfeitem.Ipi.SeloQuantidade.MaiorQueZeroOrNull(),
                    cEnq = Funcoes.StrToIntDef(dfeitem.Ipi.CodigoEnquadramento, 999),
                };

                // int.Parse is used here instead of StrToIntDef, so a non-numeric CST throws
                // FormatException before the NotImplementedException below is reached. Codes 00,
                // 49, 50 and 99 become IPITrib with base, rate and value; for example, "50" parses
                // to 50 and matches.
                if (new[] { 0, 49, 50, 99 }.Contains(int.Parse(dfeitem.Ipi.Cst)))
                {
                    det.imposto.IPI.TipoIPI = new IPITrib
                    {
                        CST = ToZeusIpiCst(dfeitem.Ipi.Cst),
                        vBC = dfeitem.Ipi.BaseCalculo,
                        pIPI = dfeitem.Ipi.Aliquota,
                        vIPI = dfeitem.Ipi.Valor
                    };
                }
                else if (new[] { 1, 2, 3, 4, 5, 51, 52, 53, 54, 55 }.Contains(int.Parse(dfeitem.Ipi.Cst)))
                {
                    // Codes 01 to 05 and 51 to 55 become IPINT with only the CST. Any other
                    // numeric code, such as 60, falls to the else branch and throws.
                    det.imposto.IPI.TipoIPI = new IPINT
                    {
                        CST = ToZeusIpiCst(dfeitem.Ipi.Cst)
                    };
                }
                else
                {
                    throw new NotImplementedException(
                        $"Cst do Ipi \"{dfeitem.Ipi.Cst}\" inexistente ou não implementada");
                }
            }
            #endregion Ipi

            #region Pis
            //Pis
            det.imposto.PIS = new PIS();
            // PIS is always created and needs a known CST, with -1 as the parse fallback that no
            // label matches. Labels such as 01 are plain decimal integers, so a stored "01" and
            // "1" reach the same case.
            switch (Funcoes.StrToIntDef(dfeitem.Pis.Cst, -1))
            {
                case 01:
                case 02:
                    // Codes 01 and 02 are percentage based: base, rate and value as stored.
                    det.imposto.PIS.TipoPIS = new PISAliq
                    {
                        CST = ToZeusPisCst(dfeitem.Pis.Cst),
                        vBC = dfeitem.Pis.BaseCalculo,
                        pPIS = dfeitem.Pis.Aliquota,
                        vPIS = dfeitem.Pis.Valor
                    };
                    break;
                case 03:
                    // Code 03 is quantity based: the quantity sold and a per-unit rate in currency
                    // replace base and percentage.
                    det.imposto.PIS.TipoPIS = new PISQtde
                    {
                        CST = ToZeusPisCst(dfeitem.Pis.Cst),
                        qBCProd = dfeitem.Pis.QuantidadeVendida,
                        vAliqProd = dfeitem.Pis.AliquotaEmReais,
                        vPIS = dfeitem.Pis.Valor
                    };
                    break;
                case 04:
                case 05:
                case 06:
                case 07:
                case 08:
                case 09:
                    // Codes 04 to 09 carry only the CST.
                    det.imposto.PIS.TipoPIS = new PISNT
                    {
                        CST = ToZeusPisCst(dfeitem.Pis.Cst)
                    };
                    break;
                case 49:
                case 50:
                case 51:
                case 52:
                case 53:
                case 54:
                case 55:
                case 56:
                case 60:
                case 61:
                case 62:
                case 63:
                case 64:
                case 65:
                case 66:
                case 67:
                case 70:
                case 71:
                case 72:
                case 73:
                case 74:
                case 75:
                case 98:
                case 99:
                    // PISOutr picks one calculation form. A positive QuantidadeVendida nulls vBC
                    // and pPIS and leaves quantity and per-unit rate to MaiorQueZeroOrNull. For
                    // example, quantity 10 and rate 0.25 give vBC and pPIS null, qBCProd 10 and
                    // vAliqProd 0.25, while quantity 0 sends base and percentage instead.
                    det.imposto.PIS.TipoPIS = new PISOutr
                    {
                        CST = ToZeusPisCst(dfeitem.Pis.Cst),
                        vBC = dfeitem.Pis.QuantidadeVendida > 0 ? null : (decimal?)dfeitem.Pis.BaseCalculo,
                        pPIS = dfeitem.Pis.QuantidadeVendida > 0 ? null : (decimal?)dfeitem.Pis.Aliquota,
                        vPIS = dfeitem.Pis.Valor,
                        qBCProd = dfeitem.Pis.QuantidadeVendida.MaiorQueZeroOrNull(),
                        vAliqProd = dfeitem.Pis.AliquotaEmReais.MaiorQueZeroOrNull(),
                    };
                    break;
                default:
                    // Unlisted PIS codes throw ArgumentException, a different exception type from
                    // the ICMS and IPI branches.
                    throw new ArgumentException($"Cst do Pis \"{dfeitem.Pis.Cst}\" não existe ou não foi implementado");
            }
            //Pis ST
            if (dfeitem.PisSt != null && dfeitem.PisSt.Valor > 0)
            {
                // PIS ST is added only when it is present with a positive value. It chooses
                // between the percentage and quantity forms with the same QuantidadeVendida test
                // as PISOutr.
                det.imposto.PISST = new PISST
                {
                    vBC = dfeitem.PisSt.QuantidadeVendida > 0 ? null : (decimal?)dfeitem.PisSt.BaseCalculo,
                    pPIS = dfeitem.PisSt.QuantidadeVendida > 0 ? null : (decimal?)dfeitem.PisSt.Aliquota,
                    qBCProd = dfeitem.PisSt.QuantidadeVendida.MaiorQueZeroOrNull(),
                    vAliqProd = dfeitem.PisSt.AliquotaEmReais.MaiorQueZeroOrNull(),
                    vPIS = dfeitem.PisSt.Valor
                };
            }
            #endregion Pis

            #region Cofins
            //Cofins
            det.imposto.COFINS = new COFINS();
            // The COFINS switch lists the same codes and the same class split as the PIS switch,
            // reading from dfeitem.Cofins. A code handled in one switch but not the other would
            // make the two groups disagree.
            switch (Funcoes.StrToIntDef(dfeitem.Cofins.Cst, -1))
            {
                case 01:
                case 02:
                    det.imposto.COFINS.TipoCOFINS = new COFINSAliq
                    {
                        CST = ToZeusCofinsCst(dfeitem.Cofins.Cst),
                        vBC = dfeitem.Cofins.BaseCalculo,
                        pCOFINS = dfeitem.Cofins.Aliquota,
                        vCOFINS = dfeitem.Cofins.Valor
                    };
                    break;
                case 03:
                    det.imposto.COFINS.TipoCOFINS = new COFINSQtde
                    {
                        CST = ToZeusCofinsCst(dfeitem.Cofins.Cst),
                        qBCProd = dfeitem.Cofins.QuantidadeVendida,
                        vAliqProd = dfeitem.Cofins.AliquotaEmReais,
                        vCOFINS = dfeitem.Cofins.Valor
                    };
                    break;
                case 04:
                case 05:
                case 06:
                case 07:
                case 08:
                case 09:
                    det.imposto.COFINS.TipoCOFINS = new COFINSNT
                    {
                        CST = ToZeusCofinsCst(dfeitem.Cofins.Cst)
                    };
                    break;
                case 49:
                case 50:
                case 51:
                case 52:
                case 53:
                case 54:
                case 55:
                case 56:
                case 60:
                case 61:
                case 62:
                case 63:
                case 64:
                case 65:
                case 66:
                case 67:
                case 70:
                case 71:
                case 72:
                case 73:
                case 74:
                case 75:
                case 98:
                case 99:
                    // Same quantity-or-percentage choice as PISOutr: a positive quantity nulls vBC
                    // and pCOFINS.
                    det.imposto.COFINS.TipoCOFINS = new COFINSOutr
                    {
                        CST = ToZeusCofinsCst(dfeitem.Cofins.Cst),
                        vBC = dfeitem.Cofins.QuantidadeVendida > 0 ? null : (decimal?)dfeitem.Cofins.BaseCalculo,
                        pCOFINS = dfeitem.Cofins.QuantidadeVendida > 0 ? null : (decimal?)dfeitem.Cofins.Aliquota,
                        vCOFINS = dfeitem.Cofins.Valor,
                        qBCProd = dfeitem.Cofins.QuantidadeVendida.MaiorQueZeroOrNull(),
                        vAliqProd = dfeitem.Cofins.AliquotaEmReais.MaiorQueZeroOrNull()
                    };
                    break;
                default:
                    throw new ArgumentException(
                        $"Cst do Cofins \"{dfeitem.Cofins.Cst}\" não existe ou não foi implementado");
            }
            //Cofins ST
            if (dfeitem.CofinsSt != null && dfeitem.CofinsSt.Valor > 0)
            {
                // COFINS ST follows the PIS ST rule and is added only when present with a positive
                // value.
                det.imposto.COFINSST = new COFINSST()
                {
                    vBC = dfeitem.CofinsSt.QuantidadeVendida > 0 ? null : (decimal?)dfeitem.CofinsSt.BaseCalculo,
                    pCOFINS = dfeitem.CofinsSt.QuantidadeVendida > 0 ? null : (decimal?)dfeitem.CofinsSt.Aliquota,
                    qBCProd = dfeitem.CofinsSt.QuantidadeVendida.MaiorQueZeroOrNull(),
                    vAliqProd = dfeitem.CofinsSt.AliquotaEmReais.MaiorQueZeroOrNull(),
                    vCOFINS = dfeitem.CofinsSt.Valor
                };
            }
            #endregion Cofins

            #region Issqn

            //Issqn
            if (dfeitem.Issqn != null && dfeitem.Issqn.IsPreenchido)
            {
                // ISSQN is filled only when Issqn exists and reports IsPreenchido.
                // ItemListaServico, CodigoServicoMunicipio and NumeroProcesso are trimmed, so they
                // must be non-null then, and the incentive boolean maps to iiSim or iiNao.
                det.imposto.ISSQN = new ISSQN
                {
                    cListServ = dfeitem.Issqn.ItemListaServico.Trim(),
                    cMun = dfeitem.Issqn.IbgeMunicipioIncidencia,
                    cMunFG = dfeitem.Issqn.IbgeMunicipioGerador,
                    cPais = dfeitem.Issqn.PaisServico,
                    cServico = dfeitem.Issqn.CodigoServicoMunicipio.Trim(),
                    indISS = ToZeusIndicadorIss(dfeitem.Issqn.IndicadorIss),
                    indIncentivo = dfeitem.Issqn.IndicadorIncentivoFiscal ? indIncentivo.iiSim : indIncentivo.iiNao,
                    nProcesso = dfeitem.Issqn.NumeroProcesso.Trim(),
                    vDescCond = dfeitem.Issqn.DescontoCondicionadoValor,
                    vDescIncond = dfeitem.Issqn.DescontoIncondicionadoValor,
                    vDeducao = dfeitem.Issqn.BaseCalculoDeducaoValor,
                    vBC = dfeitem.Issqn.BaseCalculo,
                    vAliq = dfeitem.Issqn.Aliquota,
                    vISSQN = dfeitem.Issqn.ValorIssqn,
                    vISSRet = dfeitem.Issqn.RetencaoIssValor,
                    vOutro = dfeitem.Issqn.OutrasRetencoes
                };
            }
            #endregion

            #region II
            //Ii
            if (dfeitem.Ii != null && dfeitem.Ii.IsPreenchido)
            {
                // II is created only when Ii exists and reports IsPreenchido, with its four
                // amounts copied as stored.
                det.imposto.II = new II
                {
                    vBC = dfeitem.Ii.BaseCalculo,
                    vII = dfeitem.Ii.Valor,
                    vDespAdu = dfeitem.Ii.DespesasAduaneiras,
                    vIOF = dfeitem.Ii.Iof
                };
            }
            #endregion

            #region Partilha
            //Icms uf de destino
            if (infNfe.ide.idDest == DestinoOperacao.Interestadual && infNfe.ide.indFinal == ConsumidorFinal.cfConsumidorFinal && infNfe.dest?.indIEDest == indIEDest.NaoContribuinte)
            {
                // Interstate sharing is added only when ide indicates an interstate destination
                // and a final consumer and dest is a non-contributor. The ?. on dest makes a
                // missing dest fail the test instead of throwing, and when all three conditions
                // hold IcmsUfDestino must be non-null.
                det.imposto.ICMSUFDest = new ICMSUFDest
                {
                    vBCUFDest = dfeitem.IcmsUfDestino.UfDestinoBaseCalculo,
                    pICMSUFDest = dfeitem.IcmsUfDestino.UfDestinoAliquotaInterna,
                    vICMSUFDest = dfeitem.IcmsUfDestino.UfDestValor,
                    pICMSInter = dfeitem.IcmsUfDestino.AliquotaInterestadual,
                    pICMSInterPart = dfeitem.IcmsUfDestino.AliquotaPartilha,
                    vICMSUFRemet = dfeitem.IcmsUfDestino.UfRemetValor,
                    vBCFCPUFDest = dfeitem.IcmsUfDestino.FcpUfDestinoBaseCalculo,
                    pFCPUFDest = dfeitem.IcmsUfDestino.FcpUfDestinoAliquota,
                    vFCPUFDest = dfeitem.IcmsUfDestino.FcpUfDestinoValor
                };
            }
            #endregion Partilha

            #region IBS/CBS
            if (aplicarSisteInfRefeTrib)
            {
                // CST is a plain cast of the stored number to CSTIBSCBS, which C# performs without
                // checking that a matching member exists. cClassTrib is zero-padded to six digits,
                // so 1 becomes "000001" and 200032 stays "200032".
                det.imposto.IBSCBS = new IBSCBS()
                {
                    CST = (CSTIBSCBS)dfeitem.IbsCbs.Cst,
                    cClassTrib = dfeitem.IbsCbs.ClassTrib.ToString("D6")
                };

                if (dfeitem.IbsCbs.Ind_gIbsCbs)
                {
                    // The general group is built when Ind_gIbsCbs is set. Whenever it exists, it
                    // always gets the UF, municipal and CBS subgroups.
                    det.imposto.IBSCBS.gIBSCBS = new gIBSCBS()
                    {
                        vBC = dfeitem.IbsCbs.BaseCalculo,
                        vIBS = dfeitem.IbsCbs.IbsValor
                    };
                    det.imposto.IBSCBS.gIBSCBS.gIBSUF = new gIBSUF()
                    {
                        pIBSUF = dfeitem.IbsCbs.IbsUfAliquota,
                        vIBSUF = dfeitem.IbsCbs.IbsUfValor,
                    };
                    // Ind_gRed and Ind_gDif are single flags shared by the UF, municipal and CBS
                    // subgroups. When set, each of the three gets its own gRed or gDif from its
                    // own rates, so one cannot carry a reduction or deferral without the others.
                    if (dfeitem.IbsCbs.Ind_gRed)
                    {
                        det.imposto.IBSCBS.gIBSCBS.gIBSUF.gRed = new gRed()
                        {
                            pRedAliq = dfeitem.IbsCbs.IbsUfReducaoAliquota,
                            pAliqEfet = dfeitem.IbsCbs.IbsUfEfetivaAliquota
                        };
                    }
                    if (dfeitem.IbsCbs.Ind_gDif)
                    {
                        det.imposto.IBSCBS.gIBSCBS.gIBSUF.gDif = new gDif()
                        {
                            pDif = dfeitem.IbsCbs.IbsUfDiferimentoAliquota,
                            vDif = dfeitem.IbsCbs.IbsUfDiferimentoValor
                        };
                    }

                    // The municipal part mirrors the UF part field for field, using the municipal
                    // rates.
                    det.imposto.IBSCBS.gIBSCBS.gIBSMun = new gIBSMun()
                    {
                        pIBSMun = dfeitem.IbsCbs.IbsMunAliquota,
                        vIBSMun = dfeitem.IbsCbs.IbsMunValor,
                    };
                    if (dfeitem.IbsCbs.Ind_gRed)
                    {
                        det.imposto.IBSCBS.gIBSCBS.gIBSMun.gRed = new gRed()
                        {
                            pRedAliq = dfeitem.IbsCbs.IbsMunReducaoAliquota,
                            pAliqEfet = dfeitem.IbsCbs.IbsMunEfetivaAliquota
                        };
                    }
                    if (dfeitem.IbsCbs.Ind_gDif)
                    {
                        det.imposto.IBSCBS.gIBSCBS.gIBSMun.gDif = new gDif()
                        {
                            pDif = dfeitem.IbsCbs.IbsMunDiferimentoAliquota,
                            vDif = dfeitem.IbsCbs.IbsMunDiferimentoValor
                        };
                    }
                    // The CBS part holds rate and value, then takes the same shared reduction and
                    // deferral flags.
                    det.imposto.IBSCBS.gIBSCBS.gCBS = new gCBS()
                    {
                        pCBS = dfeitem.IbsCbs.CbsAliquota,
                        vCBS = dfeitem.IbsCbs.CbsValor
                    };
                    if (dfeitem.IbsCbs.Ind_gRed)
                    {
                        det.imposto.IBSCBS.gIBSCBS.gCBS.gRed = new gRed()
                        {
                            pRedAliq = dfeitem.IbsCbs.CbsReducaoAliquota,
                            pAliqEfet = dfeitem.IbsCbs.CbsEfetivaAliquota
                        };
                    }
                    if (dfeitem.IbsCbs.Ind_gDif)
                    {
                        det.imposto.IBSCBS.gIBSCBS.gCBS.gDif = new gDif()
                        {
                            pDif = dfeitem.IbsCbs.CbsDiferimentoAliquota,
                            vDif = dfeitem.IbsCbs.CbsDiferimentoValor
                        };
                    }
                }

                if (dfeitem.IbsCbs.Ind_gIbsCbsMono)
                {
                    // The monophasic group is independent of Ind_gIbsCbs and can coexist with the
                    // general group. Its item totals reuse IbsValor and CbsValor, the same sources
                    // as gIBSCBS.vIBS and gCBS.vCBS.
                    det.imposto.IBSCBS.gIBSCBSMono = new gIBSCBSMono()
                    {
                        vTotIBSMonoItem = dfeitem.IbsCbs.IbsValor,
                        vTotCBSMonoItem = dfeitem.IbsCbs.CbsValor
                    };

                    if (dfeitem.IbsCbs.Ind_gMonoPadrao)
                    {
                        // The standard monophasic detail appears only when Ind_gMonoPadrao is set,
                        // carrying the quantity base, per-unit rates and values.
                        det.imposto.IBSCBS.gIBSCBSMono.gMonoPadrao = new gMonoPadrao()
                        {
                            qBCMono = dfeitem.IbsCbs.BaseCalculoMonoQuantidade,
                            adRemIBS = dfeitem.IbsCbs.IbsMonoAdRem,
                            vIBSMono = dfeitem.IbsCbs.IbsMonoValor,
                            adRemCBS = dfeitem.IbsCbs.CbsMonoAdRem,
                            vCBSMono = dfeitem.IbsCbs.CbsMonoValor
                        };
                    }
                    // The two retention forms exclude each other: with both flags set, this throws
                    // before either group is built. Both groups below read the same MonoRet source
                    // fields, so the flags decide only which element carries those values.
                    if (dfeitem.IbsCbs.Ind_gMonoRet && dfeitem.IbsCbs.Ind_gMonoReten)
                    {
                        throw new Exception("Dois tipos de retenção monofásica ao mesmo tempo (gMonoRet e gMonoReten). Contate o suporte");
                    }
                    if (dfeitem.IbsCbs.Ind_gMonoRet)
                    {
                        det.imposto.IBSCBS.gIBSCBSMono.gMonoRet = new gMonoRet()
                        {
                            qBCMonoRet = dfeitem.IbsCbs.BaseCalculoMonoRetQuantidade,
                            adRemIBSRet = dfeitem.IbsCbs.IbsMonoRetAdRem,
                            vIBSMonoRet = dfeitem.IbsCbs.IbsMonoRetValor,
                            adRemCBSRet = dfeitem.IbsCbs.CbsMonoRetAdRem,
                            vCBSMonoRet = dfeitem.IbsCbs.CbsMonoRetValor
                        };
                    }

                    if (dfeitem.IbsCbs.Ind_gMonoReten)
                    {
                        det.imposto.IBSCBS.gIBSCBSMono.gMonoReten = new gMonoReten()
                        {
                            qBCMonoReten = dfeitem.IbsCbs.BaseCalculoMonoRetQuantidade,
                            adRemIBSReten = dfeitem.IbsCbs.IbsMonoRetAdRem,
                            vIBSMonoReten = dfeitem.IbsCbs.IbsMonoRetValor,
                            adRemCBSReten = dfeitem.IbsCbs.CbsMonoRetAdRem,
                            vCBSMonoReten = dfeitem.IbsCbs.CbsMonoRetValor
                        };
                    }
                }

                // indDoacao is always written as null.
                det.imposto.IBSCBS.indDoacao = null;
            }
            #endregion

            #region Tributação
            // vTotTrib is copied from TributosValor as stored; no sum of the groups above is
            // computed here.
            det.imposto.vTotTrib = dfeitem.TributosValor;

            //Imposto devolvido
            if (dfeitem.ImpostoDevolvido != null && dfeitem.ImpostoDevolvido.IsPreenchido)
            {
                // The returned-tax group is added only when present and IsPreenchido. It carries
                // the percentage and, among the taxes, only the returned IPI value.
                det.impostoDevol = new impostoDevol
                {
                    pDevol = dfeitem.ImpostoDevolvido.PercentualDevolvido,
                    IPI = new IPIDevolvido
                    {
                        vIPIDevol = dfeitem.ImpostoDevolvido.IpiDevolvidoValor
                    }
                };
            }
            #endregion Tributação

            // The det is complete at this point; infNfe was only read and is not modified.
            return det;
        }

        #endregion
    }
}
