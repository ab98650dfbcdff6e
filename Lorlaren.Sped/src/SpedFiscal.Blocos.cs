/*
 * Builds blocks C and D of the EFD ICMS/IPI file for the session's company into the shared
 * _ArquivoSped. Block C merges issued NF-e, NFC-e and SAT (including cancelled ones) with received
 * NF-e that had stock entry. SAT documents go to GerarC800. Other documents become C100 records:
 * own ones summed into C190 straight from their items, third-party ones itemised in C170 through
 * the conversion table and then summed into C190. Block D turns the period's CT-e into D100/D190.
 * Participants, products and natures are registered in block 0 as they are used. With
 * SomenteInventario both blocks stay empty, marked as without data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lorlaren.Business;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using FiscalBr.Common;
using FiscalBr.EFDFiscal;
using static FiscalBr.EFDFiscal.BlocoC;


namespace Lorlaren.Sped
{
    public partial class SpedFiscal
    {
        #region Bloco C - Documentos fiscais de mercadorias
        /// <summary>
        /// Gerar o bloco C: NF-e e NFC-e emitidas (C100 e C190), NF-e de entrada com estoque
        /// lançado (C100, C170 e C190) e CF-e SAT emitidos (C800 e C850)
        /// </summary>
        public void GerarBlocoC()
        {
            EstadoAtual = "Bloco C";
            // GerarBlocoE reads these lists without null checks, so they always exist.
            _ArquivoSped.BlocoC = new BlocoC
            {
                RegC001 = new RegistroC001
                {
                    IndMov = IndMovimento.SemDados,
                    RegC100s = new List<RegistroC100>(),
                    RegC500s = new List<RegistroC500>(),
                    RegC800s = new List<RegistroC800>(),
                    RegC860s = new List<RegistroC860>()
                }
            };

            // Returning here still leaves the empty lists and IndMov = SemDados, which is what an
            // inventory-only file needs.
            if (SomenteInventario)
                return;

            EstadoAtual = "Bloco C - Carregando documentos";
            // Cancelled documents are loaded too, because they still need a C100 or C800 with the
            // cancelled situation code.
            var emitidos = new DfeDal(Conexao).Listar(true, Sessao.Current.Acesso.Empresa, DfeAmbiente.Producao, null, null, new[] { DfeModelo.NFe, DfeModelo.NFCe, DfeModelo.Sat }, new[] { DfeStatus.Emitido, DfeStatus.Cancelado }, emissaoDataI: DataInicial, emissaoDataF: DataFinal, carga: CargaBusca.Completa);
            // Received NF-e are selected by operation date and stock entry, in any environment.
            var entradas = new DfeDal(Conexao).Listar(false, Sessao.Current.Acesso.Empresa, null, null, null, new[] { DfeModelo.NFe }, operacaoDataI: DataInicial, operacaoDataF: DataFinal, isEntradaEstoque: true, carga: CargaBusca.Completa);
            // Products sold in the period, for ZerarIcmsEntradaSemSaida.
            var vendidos = emitidos.Where(d => d.Status == DfeStatus.Emitido).SelectMany(d => d.Itens).Select(i => i.Produto.Id).Distinct().ToList();

            EstadoAtual = "Bloco C - C100 e filhos";
            // Issued and received documents are written together in emission date and time order.
            // Each SAT document gives one C800, not a per-day summary.
            foreach (var dfe in emitidos.Concat(entradas).OrderBy(d => d.DataHoraEmissao))
            {
                if (dfe.Modelo == DfeModelo.Sat)
                {
                    _ArquivoSped.BlocoC.RegC001.RegC800s.Add(GerarC800(dfe));
                    continue;
                }

                var cancelado = dfe.Status == DfeStatus.Cancelado;
                var participante = dfe.EmissaoPropria ? dfe.Destinatario : dfe.Emitente;
                // CodPart here is the participant's CNPJ digits, unlike the Id used by the
                // contribuições file. It stays empty for NFC-e, cancelled documents and documents
                // without a participant. IndOper is 1 only for an own outgoing document.
                var regC100 = new RegistroC100
                {
                    IndOper = dfe.EmissaoPropria && dfe.Tipo == DfeTipo.Saida ? 1 : 0,
                    IndEmit = dfe.EmissaoPropria ? 0 : 1,
                    CodPart = dfe.Modelo == DfeModelo.NFCe || cancelado || participante == null ? string.Empty : participante.Cnpj.OnlyNumber(false, false),
                    CodMod = ((int)dfe.Modelo).ToString(),
                    CodSit = (int)(cancelado ? SpedCodSit.Cancelado : SpedCodSit.Normal),
                    Ser = dfe.Serie.ToString(),
                    NumDoc = dfe.Numero,
                    ChvNfe = dfe.ChaveAcesso
                };
                // The record is added before its values are filled. The later assignments fill the
                // same object in place, and a cancelled document stops with only its
                // identification.
                _ArquivoSped.BlocoC.RegC001.RegC100s.Add(regC100);
                // A cancelled document carries only its identification.
                if (cancelado)
                    continue;

                if (regC100.CodPart.IsNotNull())
                    Adicionar0150(participante);
                var totais = dfe.Totais.IcmsTotal;
                regC100.DtDoc = dfe.DataHoraEmissaoProxy.Date;
                regC100.DtES = dfe.DataHoraOperacaoProxy.Date;
                regC100.VlDoc = totais.TotalValor;
                regC100.IndPgto = dfe.DadosCobranca?.Duplicatas?.Count > 0 ? 1 : 0;
                regC100.VlDesc = totais.DescontoValor;
                regC100.VlMerc = totais.ProdutosValor;
                // The freight mode code (0-4 or 9) of the transport data, or 9 when there is none.
                regC100.IndFrt = dfe.DadosTransporte != null ? (int)dfe.DadosTransporte.Modalidade : 9;
                regC100.VlFrt = totais.FreteValor;
                regC100.VlSeg = totais.SeguroValor;
                regC100.VlOutDa = totais.OutrosValor;
                regC100.VlBcIcms = totais.IcmsBaseCalculo;
                regC100.VlIcms = totais.IcmsValor;
                regC100.VlBcIcmsSt = totais.IcmsStBaseCalculo;
                regC100.VlIcmsSt = totais.IcmsStValor;
                // Issued documents always report their IPI. Received ones report zero when
                // ZerarIpiEntradas is set.
                regC100.VlIpi = dfe.EmissaoPropria || !ZerarIpiEntradas ? totais.IpiValor : 0;
                regC100.VlPis = totais.PisValor;
                regC100.VlCofins = totais.CofinsValor;

                // C101 is created only for NF-e where at least one of the destination-state ICMS,
                // origin-state ICMS or FCP totals is positive.
                if (dfe.IsNFe && (totais.IcmsUfDestValor > 0 || totais.IcmsUfRemetenteValor > 0 || totais.FcpUfDestValor > 0))
                    regC100.RegC101 = new RegistroC101
                    {
                        VlFcpUfDest = totais.FcpUfDestValor,
                        VlIcmsUfDest = totais.IcmsUfDestValor,
                        VlIcmsUfRem = totais.IcmsUfRemetenteValor
                    };

                // Own documents skip conversion, 0200 and 0400. CalcularC190 works on the raw
                // items.
                if (dfe.EmissaoPropria)
                {
                    // Documents issued by the company itself are reported without items (C170).
                    regC100.RegC190s = CalcularC190(dfe.Itens);
                    continue;
                }

                // Third party documents: one C170 per item, with the codes of the conversion table.
                var itensC170 = new List<DfeItemC170>();
                foreach (var item in dfe.Itens)
                {
                    // Third-party items are always converted against Conversoes, and the result is
                    // stored on the item for the CST and CFOP read below.
                    item.Conversao = TabelaSpedConversaoBll.Converter(item, Conversoes);
                    // Must run before the Unid lookup, which dereferences the 0200 found for the
                    // product.
                    Adicionar0200(item.Produto);
                    Adicionar0400(dfe.NaturezaOperacao);
                    // When the option is set and the product is not in any Emitido document of the
                    // period, the item's own ICMS base, rate and value are zeroed. For example,
                    // product 42 bought but never sold in the period reports VlIcms 0. ICMS-ST
                    // values are kept.
                    var semSaida = ZerarIcmsEntradaSemSaida && !vendidos.Contains(item.Produto.Id);
                    // Only third-party items reach this point, so ZerarIpiEntradas zeroes their
                    // IPI without checking EmissaoPropria. int.Parse on the converted CSTs throws
                    // if one is not numeric.
                    var regC170 = new RegistroC170
                    {
                        NumItem = item.NumeroItem,
                        CodItem = item.Produto.Id.ToString(),
                        DescrCompl = string.Empty,
                        Qtd = item.Quantidade,
                        Unid = _ArquivoSped.Bloco0.Reg0001.Reg0200s.Find(p => p.CodItem == item.Produto.Id.ToString()).UnidInv,
                        VlItem = item.TotalSimples,
                        VlDesc = item.DescontoValor,
                        IndMov = 0,
                        CstIcms = int.Parse(item.Conversao.IcmsCst),
                        Cfop = item.Conversao.Cfop,
                        CodNat = dfe.NaturezaOperacao.Id.ToString(),
                        VlBcIcms = semSaida ? 0 : item.Icms.IcmsBaseCalculo,
                        AliqIcms = semSaida ? 0 : item.Icms.IcmsAliquota,
                        VlIcms = semSaida ? 0 : item.Icms.IcmsValor,
                        VlBcIcmsSt = item.Icms.IcmsStBaseCalculo,
                        AliqSt = item.Icms.IcmsStAliquota,
                        VlIcmsSt = item.Icms.IcmsStValor,
                        CstIpi = item.Conversao.IpiCst,
                        VlBcIpi = ZerarIpiEntradas ? 0 : item.Ipi.BaseCalculo,
                        AliqIpi = ZerarIpiEntradas ? 0 : item.Ipi.Aliquota,
                        VlIpi = ZerarIpiEntradas ? 0 : item.Ipi.Valor,
                        CstPis = int.Parse(item.Conversao.PisCst),
                        VlBcPis = item.Pis.BaseCalculo,
                        AliqPis = item.Pis.Aliquota,
                        VlPis = item.Pis.Valor,
                        CstCofins = int.Parse(item.Conversao.CofinsCst),
                        VlBcCofins = item.Cofins.BaseCalculo,
                        AliqCofins = item.Cofins.Aliquota,
                        VlCofins = item.Cofins.Valor,
                        CodCta = ContasAnaliticas.Find(cta => cta.Cfops?.Count > 0 && cta.Cfops.Contains(item.Conversao.Cfop))?.Codigo ?? string.Empty
                    };
                    regC100.RegC170s.Add(regC170);
                    // CalcularC190 gets each item paired with its C170, so the C190 sums follow
                    // the converted values, including the zeroed ICMS and IPI.
                    itensC170.Add(new DfeItemC170 { DfeItem = item, C170 = regC170 });
                }
                // C190 is computed after every C170 of the document exists.
                regC100.RegC190s = CalcularC190(itensC170);
            }

            // C500 and C860 are never filled here, so only C100 or C800 records mark the block as
            // having data.
            if (_ArquivoSped.BlocoC.RegC001.RegC100s.Any() || _ArquivoSped.BlocoC.RegC001.RegC800s.Any())
                _ArquivoSped.BlocoC.RegC001.IndMov = IndMovimento.ComDados;
        }

        /// <summary>
        /// Builds one C800 for a single CF-e. A cancelled CF-e keeps only its model, situation,
        /// number, date, equipment serie (zero-padded to nine digits, 123 gives "000000123") and
        /// key. Values and C850 records are filled only for non-cancelled ones.
        /// </summary>
        private RegistroC800 GerarC800(Dfe dfe)
        {
            var cancelado = dfe.Status == DfeStatus.Cancelado;
            var regC800 = new RegistroC800
            {
                CodMod = ((int)dfe.Modelo).ToString(),
                CodSit = (int)(cancelado ? SpedCodSit.Cancelado : SpedCodSit.Normal),
                NumCfe = dfe.Numero,
                DtDoc = dfe.DataHoraEmissaoProxy.Date,
                NrSat = dfe.Serie.ToString("000000000"),
                ChvCfe = dfe.ChaveAcesso
            };
            if (cancelado)
                return regC800;

            var totais = dfe.Totais.IcmsTotal;
            regC800.VlCfe = totais.TotalValor;
            regC800.VlPis = totais.PisValor;
            regC800.VlCofins = totais.CofinsValor;
            // Only the digits of the buyer document printed on the CF-e are kept.
            regC800.CnpjCpf = dfe.CnpjCupom.OnlyNumber(false, false);
            regC800.VlDesc = totais.DescontoValor;
            regC800.VlMerc = totais.ProdutosValor;
            regC800.VlOutDa = totais.OutrosValor;
            regC800.VlIcms = totais.IcmsValor;
            // CalcularC850 sums the items of this one CF-e.
            regC800.RegC850s = CalcularC850(dfe.Itens);
            return regC800;
        }
        #endregion

        #region Bloco D - Documentos fiscais de serviços
        /// <summary>
        /// Gerar o bloco D: conhecimentos de transporte (CT-e) contratados no período (D100 e D190)
        /// </summary>
        public void GerarBlocoD()
        {
            // As in block C, the lists exist even when nothing is generated.
            EstadoAtual = "Bloco D";
            _ArquivoSped.BlocoD = new BlocoD
            {
                RegD001 = new BlocoD.RegistroD001
                {
                    IndMov = IndMovimento.SemDados,
                    RegD100s = new List<BlocoD.RegistroD100>(),
                    RegD500s = new List<BlocoD.RegistroD500>()
                }
            };

            if (SomenteInventario)
                return;

            EstadoAtual = "Bloco D - D100 e filhos";
            // CT-e of the session company in the period. Only those with an access key become D100
            // records.
            var conhecimentos = new ConhecimentoTransporteDal(Conexao).Listar(Sessao.Current.Acesso.Empresa, null, DataInicial, DataFinal, null, null, null, null, null, CargaBusca.Completa);
            foreach (var conhecimento in conhecimentos.Where(cte => cte.ChaveAcesso.IsNotNull()))
            {
                // The emitente is reloaded fully and replaces the object on the CT-e, so its CNPJ
                // is available for 0150 and CodPart.
                conhecimento.Emitente = new PessoaDal(Conexao).Carregar(conhecimento.Emitente.Id, CargaBusca.Completa);
                Adicionar0150(conhecimento.Emitente);
                // Every CT-e is reported as a regular input issued by a third party with model 57.
                // NumDoc uses long.Parse, which throws on a non-numeric number. IndFrt takes the
                // numeric value of TipoFrete.
                var regD100 = new BlocoD.RegistroD100
                {
                    IndOper = 0,
                    IndEmit = 1,
                    CodPart = conhecimento.Emitente.Cnpj.OnlyNumber(false, false),
                    CodMod = "57",
                    CodSit = 0,
                    Ser = conhecimento.Serie,
                    NumDoc = long.Parse(conhecimento.Numero),
                    ChvCte = conhecimento.ChaveAcesso,
                    DtDoc = conhecimento.DataDocumento,
                    DtAP = conhecimento.DataServico,
                    VlDoc = conhecimento.ValorDocumento,
                    VlDesc = conhecimento.Desconto,
                    IndFrt = Convert.ToInt32(conhecimento.TipoFrete),
                    VlServ = conhecimento.ValorServico,
                    VlBcIcms = conhecimento.IcmsBaseCalculo,
                    VlIcms = conhecimento.IcmsValor,
                    CodMunOrig = conhecimento.CidadeOrigem?.Ibge.ToString(),
                    CodMunDest = conhecimento.CidadeDestino?.Ibge.ToString()
                };
                // One D190 per CT-e, using the whole document value as the operation value.
                // VlRedBc is value minus base when IcmsReducao is non-zero: a value of 1000 with
                // base 800 gives 200. It is 0 otherwise.
                regD100.RegD190s.Add(new BlocoD.RegistroD190
                {
                    CstIcms = int.Parse(conhecimento.IcmsCst),
                    Cfop = conhecimento.Cfop,
                    AliqIcms = conhecimento.IcmsAliquota,
                    VlOpr = conhecimento.ValorDocumento,
                    VlBcIcms = conhecimento.IcmsBaseCalculo,
                    VlIcms = conhecimento.IcmsValor,
                    VlRedBc = conhecimento.IcmsReducao == 0 ? 0 : conhecimento.ValorDocumento - conhecimento.IcmsBaseCalculo,
                    CodObs = string.Empty
                });
                _ArquivoSped.BlocoD.RegD001.RegD100s.Add(regD100);
            }

            // Marks the block as having data only when at least one CT-e had an access key.
            if (_ArquivoSped.BlocoD.RegD001.RegD100s.Any())
                _ArquivoSped.BlocoD.RegD001.IndMov = IndMovimento.ComDados;
        }
        #endregion
    }
}
