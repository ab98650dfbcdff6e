/*
 * Converts enum values from the NFe library's item-detail and tax classes into this program's own
 * representations. The CST conversions return two-digit code strings, and the other conversions
 * return the matching Dfe* enum members. Each method is a stateless extension method built on one
 * switch. Values with no case fall through to a default that throws NotImplementedException, so an
 * unmapped value stops the caller instead of producing a guessed result. No method shares state
 * with another, and they can be called in any order.
 */
using NFe.Classes.Informacoes.Detalhe;
using NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual;
using NFe.Classes.Informacoes.Detalhe.Tributacao.Federal;
using NFe.Classes.Informacoes.Detalhe.Tributacao.Federal.Tipos;
using NFe.Classes.Informacoes.Detalhe.Tributacao.Municipal;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using System;

namespace Lorlaren.DFe
{
    public static partial class NfeHelper
    {
        /// <summary>
        /// Returns the PIS CST as a zero-padded two-digit string, for example Pis01 gives "01", not
        /// "1". Each string is written out per case rather than derived from the enum's underlying
        /// number, so the output does not depend on how CSTPIS is numbered.
        /// </summary>
        internal static string ToLorlarenString(this CSTPIS cst)
        {
            // Only the codes 01 to 09, 49 to 56, 60 to 67, 70 to 75, 98 and 99 have cases. Any
            // other member reaches the default and throws, as does an integer cast to CSTPIS that
            // matches no member.
            switch (cst)
            {
                case CSTPIS.Pis01:
                    return "01";
                case CSTPIS.Pis02:
                    return "02";
                case CSTPIS.Pis03:
                    return "03";
                case CSTPIS.Pis04:
                    return "04";
                case CSTPIS.Pis05:
                    return "05";
                case CSTPIS.Pis06:
                    return "06";
                case CSTPIS.Pis07:
                    return "07";
                case CSTPIS.Pis08:
                    return "08";
                case CSTPIS.Pis09:
                    return "09";
                case CSTPIS.Pis49:
                    return "49";
                case CSTPIS.Pis50:
                    return "50";
                case CSTPIS.Pis51:
                    return "51";
                case CSTPIS.Pis52:
                    return "52";
                case CSTPIS.Pis53:
                    return "53";
                case CSTPIS.Pis54:
                    return "54";
                case CSTPIS.Pis55:
                    return "55";
                case CSTPIS.Pis56:
                    return "56";
                case CSTPIS.Pis60:
                    return "60";
                case CSTPIS.Pis61:
                    return "61";
                case CSTPIS.Pis62:
                    return "62";
                case CSTPIS.Pis63:
                    return "63";
                case CSTPIS.Pis64:
                    return "64";
                case CSTPIS.Pis65:
                    return "65";
                case CSTPIS.Pis66:
                    return "66";
                case CSTPIS.Pis67:
                    return "67";
                case CSTPIS.Pis70:
                    return "70";
                case CSTPIS.Pis71:
                    return "71";
                case CSTPIS.Pis72:
                    return "72";
                case CSTPIS.Pis73:
                    return "73";
                case CSTPIS.Pis74:
                    return "74";
                case CSTPIS.Pis75:
                    return "75";
                case CSTPIS.Pis98:
                    return "98";
                case CSTPIS.Pis99:
                    return "99";
                default:
                    // The message embeds whatever Funcoes.GetEnumDescription returns for the
                    // value, so the unmapped code can be read from the exception.
                    throw new NotImplementedException("Cst de PIS \"" + Funcoes.GetEnumDescription(cst) + "\" não implementado");
            }
        }

        /// <summary>
        /// This overload shares its name with the PIS conversion. The compiler picks it by the
        /// receiver type, so a CSTCOFINS value always comes here. It returns the same zero-padded
        /// two-digit strings.
        /// </summary>
        internal static string ToLorlarenString(this CSTCOFINS cst)
        {
            switch (cst)
            {
                // The COFINS cases cover exactly the same codes as the PIS list above. A code
                // added to one method is not picked up by the other, so both switches must be
                // edited together to keep them matching.
                case CSTCOFINS.Cofins01:
                    return "01";
                case CSTCOFINS.Cofins02:
                    return "02";
                case CSTCOFINS.Cofins03:
                    return "03";
                case CSTCOFINS.Cofins04:
                    return "04";
                case CSTCOFINS.Cofins05:
                    return "05";
                case CSTCOFINS.Cofins06:
                    return "06";
                case CSTCOFINS.Cofins07:
                    return "07";
                case CSTCOFINS.Cofins08:
                    return "08";
                case CSTCOFINS.Cofins09:
                    return "09";
                case CSTCOFINS.Cofins49:
                    return "49";
                case CSTCOFINS.Cofins50:
                    return "50";
                case CSTCOFINS.Cofins51:
                    return "51";
                case CSTCOFINS.Cofins52:
                    return "52";
                case CSTCOFINS.Cofins53:
                    return "53";
                case CSTCOFINS.Cofins54:
                    return "54";
                case CSTCOFINS.Cofins55:
                    return "55";
                case CSTCOFINS.Cofins56:
                    return "56";
                case CSTCOFINS.Cofins60:
                    return "60";
                case CSTCOFINS.Cofins61:
                    return "61";
                case CSTCOFINS.Cofins62:
                    return "62";
                case CSTCOFINS.Cofins63:
                    return "63";
                case CSTCOFINS.Cofins64:
                    return "64";
                case CSTCOFINS.Cofins65:
                    return "65";
                case CSTCOFINS.Cofins66:
                    return "66";
                case CSTCOFINS.Cofins67:
                    return "67";
                case CSTCOFINS.Cofins70:
                    return "70";
                case CSTCOFINS.Cofins71:
                    return "71";
                case CSTCOFINS.Cofins72:
                    return "72";
                case CSTCOFINS.Cofins73:
                    return "73";
                case CSTCOFINS.Cofins74:
                    return "74";
                case CSTCOFINS.Cofins75:
                    return "75";
                case CSTCOFINS.Cofins98:
                    return "98";
                case CSTCOFINS.Cofins99:
                    return "99";
                default:
                    // Unlisted or undefined CSTCOFINS values throw here with the enum's
                    // description in the message, just as the PIS conversion does.
                    throw new NotImplementedException("Cst de Cofins \"" + Funcoes.GetEnumDescription(cst) + "\" não implementado");
            }
        }

        /// <summary>
        /// Maps the NFe ISS indicator onto DfeIndicadorISS case by case. The library's "ii" prefix
        /// is dropped, and the two suspended-exigibility members map to the shorter
        /// ExigSuspDecisaoJudicial and ExigSuspProcessoAdm names.
        /// </summary>
        internal static DfeIndicadorISS ToLorlarenIndicadorIss(this IndicadorISS indicador)
        {
            switch (indicador)
            {
                case IndicadorISS.iiExigivel:
                    return DfeIndicadorISS.Exigivel;
                // The judicial and the administrative suspension are separate targets. Swapping
                // these two cases would mislabel the ground for suspension without any error.
                case IndicadorISS.iiExigibilidadeSuspensaDecisaoJudicial:
                    return DfeIndicadorISS.ExigSuspDecisaoJudicial;
                case IndicadorISS.iiExigibilidadeSuspensaProcessoAdministrativo:
                    return DfeIndicadorISS.ExigSuspProcessoAdm;
                case IndicadorISS.iiExportacao:
                    return DfeIndicadorISS.Exportacao;
                case IndicadorISS.iiImunidade:
                    return DfeIndicadorISS.Imunidade;
                case IndicadorISS.iiIsencao:
                    return DfeIndicadorISS.Isencao;
                case IndicadorISS.iiNaoIncidencia:
                    return DfeIndicadorISS.NaoIncidencia;
                default:
                    // Only the seven indicators above are accepted. Anything else throws rather
                    // than defaulting to Exigivel.
                    throw new NotImplementedException("Indicador \"" + Funcoes.GetEnumDescription(indicador) + "\" não implementado");
            }
        }

        /// <summary>
        /// Translates the intermediation type member by member with identical names. The mapping
        /// goes by name, so the numeric values behind the two enums need not match.
        /// </summary>
        internal static DfeTipoIntermediacao ToLorlarenTipoIntermediacao(this TipoIntermediacao intermediacao)
        {
            switch (intermediacao)
            {
                case TipoIntermediacao.ContaPropria:
                    return DfeTipoIntermediacao.ContaPropria;
                case TipoIntermediacao.ContaeOrdem:
                    return DfeTipoIntermediacao.ContaeOrdem;
                case TipoIntermediacao.PorEncomenda:
                    return DfeTipoIntermediacao.PorEncomenda;
                default:
                    // A TipoIntermediacao value other than the three listed throws here.
                    throw new NotImplementedException("Intermediação \"" + Funcoes.GetEnumDescription(intermediacao) + "\" não implementada");
            }
        }

        /// <summary>
        /// Covers the twelve international transport modes named in the cases, each mapped to the
        /// Dfe member of the same name.
        /// </summary>
        internal static DfeTipoTransporteInternacional ToLorlarenTipoTransporteInternacional(this TipoTransporteInternacional tipo)
        {
            switch (tipo)
            {
                case TipoTransporteInternacional.Rodoviaria:
                    return DfeTipoTransporteInternacional.Rodoviaria;
                case TipoTransporteInternacional.Postal:
                    return DfeTipoTransporteInternacional.Postal;
                case TipoTransporteInternacional.MeiosProprios:
                    return DfeTipoTransporteInternacional.MeiosProprios;
                case TipoTransporteInternacional.Maritima:
                    return DfeTipoTransporteInternacional.Maritima;
                case TipoTransporteInternacional.Ferroviaria:
                    return DfeTipoTransporteInternacional.Ferroviaria;
                case TipoTransporteInternacional.CondutoRedeTransmissao:
                    return DfeTipoTransporteInternacional.CondutoRedeTransmissao;
                case TipoTransporteInternacional.Aerea:
                    return DfeTipoTransporteInternacional.Aerea;
                case TipoTransporteInternacional.Courier:
                    return DfeTipoTransporteInternacional.Courier;
                case TipoTransporteInternacional.EntradaSaidaFicta:
                    return DfeTipoTransporteInternacional.EntradaSaidaFicta;
                case TipoTransporteInternacional.Fluvial:
                    return DfeTipoTransporteInternacional.Fluvial;
                case TipoTransporteInternacional.Handcarry:
                    return DfeTipoTransporteInternacional.Handcarry;
                case TipoTransporteInternacional.Lacustre:
                    return DfeTipoTransporteInternacional.Lacustre;
                default:
                    // An unmapped or out-of-range transport mode ends here. The message reuses the
                    // generic "Tipo" label, so the description text is what identifies the value.
                    throw new NotImplementedException("Tipo \"" + Funcoes.GetEnumDescription(tipo) + "\" não implementada");
            }
        }

        /// <summary>
        /// Only the two weapon types, UsoPermitido and UsoRestrito, are mapped, each to the Dfe
        /// member of the same name.
        /// </summary>
        internal static DfeTipoArma ToLorlarenTipoArma(this TipoArma tipo)
        {
            switch (tipo)
            {
                case TipoArma.UsoPermitido:
                    return DfeTipoArma.UsoPermitido;
                case TipoArma.UsoRestrito:
                    return DfeTipoArma.UsoRestrito;
                default:
                    // Any other TipoArma value throws, so callers must not rely on a fallback
                    // weapon type.
                    throw new NotImplementedException("Tipo \"" + Funcoes.GetEnumDescription(tipo) + "\" não implementado");
            }
        }

        /// <summary>
        /// Maps vehicle operation types. Two targets carry longer names than their sources, so a
        /// search by the library's member name will not find the Dfe member.
        /// </summary>
        internal static DfeVeiculoTipoOperacao ToLorlarenVeiculoTipoOperacao(this TipoOperacao tipo)
        {
            switch (tipo)
            {
                case TipoOperacao.FaturamentoDireto:
                    // FaturamentoDireto becomes FaturamentodiretoparaconsumidorFinal, with that
                    // exact capitalisation.
                    return DfeVeiculoTipoOperacao.FaturamentodiretoparaconsumidorFinal;
                case TipoOperacao.Outros:
                    return DfeVeiculoTipoOperacao.Outros;
                case TipoOperacao.VendaConcessionaria:
                    return DfeVeiculoTipoOperacao.VendaConcessionaria;
                case TipoOperacao.VendaDireta:
                    // VendaDireta becomes VendaDiretaParaGrandesConsumidores.
                    return DfeVeiculoTipoOperacao.VendaDiretaParaGrandesConsumidores;
                default:
                    // Operation types not listed throw NotImplementedException.
                    throw new NotImplementedException("Tipo \"" + Funcoes.GetEnumDescription(tipo) + "\" não implementado");
            }
        }

        /// <summary>
        /// Converts the VIN condition. Both Normal and Remarcado map to members of the same name.
        /// </summary>
        internal static DfeCondicaoVin ToLorlarenCondicaoVin(this CondicaoVin condicao)
        {
            switch (condicao)
            {
                case CondicaoVin.Normal:
                    return DfeCondicaoVin.Normal;
                case CondicaoVin.Remarcado:
                    return DfeCondicaoVin.Remarcado;
                default:
                    // Any other CondicaoVin value throws.
                    throw new NotImplementedException("Condição \"" + Funcoes.GetEnumDescription(condicao) + "\" não implementada");
            }
        }

        /// <summary>
        /// Converts the vehicle finish condition into DfeCondicaoVeiculo.
        /// </summary>
        internal static DfeCondicaoVeiculo ToLorlarenCondicaoVeiculo(this CondicaoVeiculo condicao)
        {
            switch (condicao)
            {
                case CondicaoVeiculo.Acabado:
                    return DfeCondicaoVeiculo.Acabado;
                case CondicaoVeiculo.Inacabado:
                    return DfeCondicaoVeiculo.Inacabado;
                case CondicaoVeiculo.SemiAcabado:
                    // The casing differs here: SemiAcabado maps to Semiacabado.
                    return DfeCondicaoVeiculo.Semiacabado;
                default:
                    // A CondicaoVeiculo value outside the three listed throws.
                    throw new NotImplementedException("Condição \"" + Funcoes.GetEnumDescription(condicao) + "\" não implementada");
            }
        }

        /// <summary>
        /// Converts the vehicle restriction type. Every source member except NaoHa keeps its name.
        /// </summary>
        internal static DfeVeiculoTipoRestricao ToLorlarenVeiculoTipoRestricao(this TipoRestricao tipo)
        {
            switch (tipo)
            {
                case TipoRestricao.NaoHa:
                    // NaoHa is the absence of a restriction and becomes
                    // DfeVeiculoTipoRestricao.Nenhuma, not an equally named member.
                    return DfeVeiculoTipoRestricao.Nenhuma;
                case TipoRestricao.AlienacaoFiduciaria:
                    return DfeVeiculoTipoRestricao.AlienacaoFiduciaria;
                case TipoRestricao.ArrendamentoMercantil:
                    return DfeVeiculoTipoRestricao.ArrendamentoMercantil;
                case TipoRestricao.Outras:
                    return DfeVeiculoTipoRestricao.Outras;
                case TipoRestricao.PenhorDeVeiculos:
                    return DfeVeiculoTipoRestricao.PenhorDeVeiculos;
                case TipoRestricao.ReservaDeDominio:
                    return DfeVeiculoTipoRestricao.ReservaDeDominio;
                default:
                    // Restriction types without a case throw here. An integer cast to
                    // TipoRestricao that matches no member also arrives here.
                    throw new NotImplementedException("Tipo \"" + Funcoes.GetEnumDescription(tipo) + "\" não implementado");
            }
        }
    }
}
