/*
 * Builds block C of the EFD-Contribuições file, plus empty blocks F and 1, into the shared
 * _ArquivoSped. For each establishment already in Registros0140 it loads that company's documents
 * through DfeDal. NF-e and NFC-e become C100 records, with C170 or C175 children. CF-e SAT are
 * grouped into C860/C870. Each participant, product and operation nature that is used is also
 * registered in the 0150, 0200 and 0400 lists of that establishment. Block 0 must therefore
 * already hold its 0140 records before GerarBlocoC runs, and EstadoAtual is updated at each stage
 * as progress text.
 */
using FiscalBr.EFDContribuicoes;
using static FiscalBr.EFDContribuicoes.Bloco0;
using static FiscalBr.EFDContribuicoes.BlocoC;
using Lorlaren.Business;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using System.Collections.Generic;
using System.Linq;

namespace Lorlaren.Sped
{
    public sealed partial class SpedContribuicoes
    {
        /// <summary>
        /// Block C per establishment (C010): NF-e issued and, unless IgnorarEntradas, NF-e received
        /// with their stock entry, each with one C170 per item; NFC-e issued with their items
        /// summed in C175; CF-e SAT issued summed per equipment and day in C860/C870.
        /// </summary>
        public void GerarBlocoC()
        {
            // EstadoAtual only reports progress and has no effect on the records built.
            EstadoAtual = "Bloco C";
            // Replaces any block C built earlier. IndMov starts as "with operations" and is
            // switched to "without operations" at the end when no establishment ends up with
            // documents.
            _ArquivoSped.BlocoC = new BlocoC
            {
                RegC001 = new RegistroC001
                {
                    IndMov = IndMovimento.BlocoComOperacoes,
                    RegC010s = new List<RegistroC010>()
                }
            };
            // One C010 per 0140 record. CodEst holds the company id as text, and int.Parse throws
            // if it is not numeric.
            foreach (var _0140 in Registros0140)
            {
                // The CNPJ is formatted for display only. The C010 itself receives the raw
                // _0140.Cnpj.
                EstadoAtual = $"Bloco C - {_0140.Cnpj.FormatoCpfCnpj()} - C100 e filhos";
                var empresa = new Empresa { Id = int.Parse(_0140.CodEst) };
                var _C010 = new RegistroC010
                {
                    Cnpj = _0140.Cnpj,
                    IndEscri = 2,
                    RegC100s = new List<RegistroC100>(),
                    RegC860s = new List<RegistroC860>()
                };
                // Documents issued by the company: production environment only, NF-e, NFC-e and
                // SAT models, status Emitido, filtered by emission date. A full load is needed
                // because totals, items, participants and transport data are read below.
                var dfes = new DfeDal(_Conexao).Listar(true, empresa, DfeAmbiente.Producao, null, null, new[] { DfeModelo.NFe, DfeModelo.NFCe, DfeModelo.Sat }, new[] { DfeStatus.Emitido }, emissaoDataI: DataInicial, emissaoDataF: DataFinal, carga: CargaBusca.Completa);
                if (!IgnorarEntradas)
                {
                    // Received NF-e are filtered by operation date rather than emission date, in
                    // any environment, and only those with stock entry. They are appended to the
                    // same list, so they go through the same C100 loop.
                    dfes.AddRange(new DfeDal(_Conexao).Listar(false, empresa, null, null, null, new[] { DfeModelo.NFe }, operacaoDataI: DataInicial, operacaoDataF: DataFinal, isEntradaEstoque: true, carga: CargaBusca.Completa));
                }
                // SAT documents are skipped here and reported through C860 further down. The rest
                // are written in emission date and time order, received and issued together.
                foreach (var dfe in dfes.Where(d => d.Modelo != DfeModelo.Sat).OrderBy(d => d.DataHoraEmissao))
                {
                    // The C100 totals come straight from the document's ICMS totals block. The
                    // C170 values are not summed to produce them.
                    var totais = dfe.Totais.IcmsTotal;
                    // The participant is the other party: the recipient when the company issued
                    // the document, the issuer when it was received.
                    var participante = dfe.EmissaoPropria ? dfe.Destinatario : dfe.Emitente;
                    // Only a document the company issued as an outgoing one counts as an output.
                    // An own-issued incoming NF-e is an input. IndFrt takes the freight mode code
                    // (0-4 or 9) or 9 when there is no transport data. VlIpi is zeroed on received
                    // documents when ZerarIpiEntradas is set.
                    var _C100 = new RegistroC100
                    {
                        IndOper = dfe.EmissaoPropria && dfe.Tipo == DfeTipo.Saida ? (int)IndOperacao.Saida : (int)IndOperacao.Entrada,
                        IndEmit = dfe.EmissaoPropria ? 0 : 1,
                        CodPart = dfe.Modelo == DfeModelo.NFCe || participante == null ? string.Empty : participante.Id.ToString(),
                        CodMod = ((int)dfe.Modelo).ToString(),
                        CodSit = (int)SpedCodSit.Normal,
                        Ser = dfe.Serie.ToString(),
                        NumDoc = dfe.Numero,
                        ChvNfe = dfe.ChaveAcesso,
                        DtDoc = dfe.DataHoraEmissaoProxy.Date,
                        DtES = dfe.DataHoraOperacaoProxy.Date,
                        VlDoc = totais.TotalValor,
                        IndPgto = dfe.DadosCobranca?.Duplicatas?.Count > 0 ? 1 : 0,
                        VlDesc = totais.DescontoValor,
                        VlMerc = totais.ProdutosValor,
                        IndFrt = dfe.DadosTransporte != null ? (int)dfe.DadosTransporte.Modalidade : 9,
                        VlFrt = totais.FreteValor,
                        VlSeg = totais.SeguroValor,
                        VlOutDa = totais.OutrosValor,
                        VlBcIcms = totais.IcmsBaseCalculo,
                        VlIcms = totais.IcmsValor,
                        VlBcIcmsSt = totais.IcmsStBaseCalculo,
                        VlIcmsSt = totais.IcmsStValor,
                        VlIpi = dfe.EmissaoPropria || !ZerarIpiEntradas ? totais.IpiValor : 0,
                        VlPis = totais.PisValor,
                        VlCofins = totais.CofinsValor
                    };
                    if (_C100.CodPart.IsNotNull())
                    {
                        // CodPart holds the participant's Id, so the same participant must be
                        // present in this establishment's 0150 list.
                        Adicionar0150(_0140, participante);
                    }
                    if (dfe.Modelo == DfeModelo.NFCe)
                    {
                        // NFC-e items are summed per CFOP, CST and rate instead of listed.
                        var itensC175 = new List<DfeItemC170>();
                        foreach (var item in dfe.Itens)
                        {
                            // Own-issued items are converted against an empty list, so no
                            // conversion rule applies to them. Received items use the Conversoes
                            // table. The result is stored on the item and read for CFOP and CST
                            // below.
                            item.Conversao = TabelaSpedConversaoBll.Converter(item, dfe.EmissaoPropria ? new List<TabelaSpedConversao>() : Conversoes);
                            // The C170 here only carries the converted CFOP. The pair is just the
                            // input CalcularC175 groups and sums.
                            itensC175.Add(new DfeItemC170 { DfeItem = item, C170 = new RegistroC170 { Cfop = item.Conversao.Cfop } });
                        }
                        // NFC-e get C175 summaries instead of C170 lines, and their products are
                        // not added to 0200 here.
                        _C100.RegC175s = CalcularC175(itensC175);
                    }
                    else
                    {
                        foreach (var item in dfe.Itens)
                        {
                            item.Conversao = TabelaSpedConversaoBll.Converter(item, dfe.EmissaoPropria ? new List<TabelaSpedConversao>() : Conversoes);
                            // Adicionar0200 must run before the Unid lookup below. Otherwise Find
                            // finds no 0200 for the product and reading UnidInv throws.
                            Adicionar0200(_0140, item.Produto);
                            Adicionar0400(_0140, dfe.NaturezaOperacao);
                            // CST codes are parsed with int.Parse, so a non-numeric CST in the
                            // conversion throws. CodCta takes the first analytic account whose
                            // CFOP list contains the item's CFOP, or an empty string when none
                            // matches. IPI base, rate and value are zeroed on received documents
                            // when ZerarIpiEntradas is set.
                            var _C170 = new RegistroC170
                            {
                                NumItem = item.NumeroItem,
                                CodItem = item.Produto.Id.ToString(),
                                DescrCompl = string.Empty,
                                Qtd = item.Quantidade,
                                Unid = _0140.Reg0200s.Find(p => p.CodItem == item.Produto.Id.ToString()).UnidInv,
                                VlItem = item.TotalSimples,
                                VlDesc = item.DescontoValor,
                                IndMov = 0,
                                CstIcms = int.Parse(item.Conversao.IcmsCst),
                                Cfop = item.Conversao.Cfop,
                                CodNat = dfe.NaturezaOperacao.Id.ToString(),
                                VlBcIcms = item.Icms.IcmsBaseCalculo,
                                AliqIcms = item.Icms.IcmsAliquota,
                                VlIcms = item.Icms.IcmsValor,
                                VlBcIcmsSt = item.Icms.IcmsStBaseCalculo,
                                AliqSt = item.Icms.IcmsStAliquota,
                                VlIcmsSt = item.Icms.IcmsStValor,
                                CstIpi = item.Conversao.IpiCst,
                                VlBcIpi = !dfe.EmissaoPropria && ZerarIpiEntradas ? 0 : item.Ipi.BaseCalculo,
                                AliqIpi = !dfe.EmissaoPropria && ZerarIpiEntradas ? 0 : item.Ipi.Aliquota,
                                VlIpi = !dfe.EmissaoPropria && ZerarIpiEntradas ? 0 : item.Ipi.Valor,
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
                            _C100.RegC170s.Add(_C170);
                        }
                    }
                    // Every non-SAT document yields a C100, including one with no items.
                    _C010.RegC100s.Add(_C100);
                }
                EstadoAtual = $"Bloco C - {_0140.Cnpj.FormatoCpfCnpj()} - C860 e filhos";
                // One C860 per SAT equipment (its serie) and day, with the items of its CF-e.
                foreach (var grupo in dfes.Where(d => d.Modelo == DfeModelo.Sat).GroupBy(d => new { d.Serie, d.DataHoraEmissaoProxy.Date }))
                {
                    foreach (var item in grupo.SelectMany(d => d.Itens))
                    {
                        // Products of every CF-e in the group are registered in 0200 before the
                        // C870 summaries refer to them.
                        Adicionar0200(_0140, item.Produto);
                    }
                    // CalcularC870 receives the items of all CF-e in the group as one flat list.
                    _C010.RegC860s.Add(new RegistroC860
                    {
                        CodMod = ((int)DfeModelo.Sat).ToString(),
                        NrSat = grupo.Key.Serie.ToString("000000000"),
                        DtDoc = grupo.Key.Date,
                        DocIni = grupo.Min(d => d.Numero),
                        DocFim = grupo.Max(d => d.Numero),
                        RegC870s = CalcularC870(grupo.SelectMany(d => d.Itens).ToList())
                    });
                }
                // An establishment is listed in block C only if it has documents.
                if (_C010.RegC100s.Any() || _C010.RegC860s.Any())
                {
                    // A C010 with neither C100 nor C860 records is dropped, yet any 0150/0200/0400
                    // entries added for it stay.
                    _ArquivoSped.BlocoC.RegC001.RegC010s.Add(_C010);
                }
            }
            if (_ArquivoSped.BlocoC.RegC001.RegC010s.Any() == false)
            {
                // No establishment had documents in the period.
                _ArquivoSped.BlocoC.RegC001.IndMov = IndMovimento.BlocoSemOperacoes;
            }
        }

        /// <summary>
        /// Block F (other operations) has no source in the system and is written with no operations.
        /// </summary>
        public void GerarBlocoF()
        {
            // Rebuilt on each call with no registers other than F001.
            EstadoAtual = "Gerando Bloco F";
            _ArquivoSped.BlocoF = new BlocoF
            {
                RegF001 = new BlocoF.RegistroF001
                {
                    IndMov = IndMovimento.BlocoSemOperacoes
                }
            };
        }

        /// <summary>
        /// Block 1 (complements) is written with no operations.
        /// </summary>
        public void GerarBloco1()
        {
            // Same as block F: only the opening 1001 record, marked without operations.
            EstadoAtual = "Gerando Bloco 1";
            _ArquivoSped.Bloco1 = new Bloco1
            {
                Reg1001 = new Bloco1.Registro1001
                {
                    IndMov = IndMovimento.BlocoSemOperacoes
                }
            };
        }
    }
}
