/*
 * Converts the program's own tax codes, ISS indicators, intermediation, vehicle, weapon, transport
 * and state values into the matching enum values of the NFe library used to build invoice items.
 * Each method works alone as a switch or a range test, shares no state and needs no call order, so
 * any of them can be called on its own. Most of them throw NotImplementedException for input
 * without a listed pairing instead of falling back to a default. The exceptions are
 * ToZeusDestinoOperacao, which gives every integer a result, and ToZeusRefMod, which can also
 * throw from int.Parse.
 */
using Lorlaren.Tools;
using System;
using DFe.Classes.Entidades;
using NFe.Classes.Informacoes.Identificacao.Tipos;
using PCM = Lorlaren.Core.Model;

namespace Lorlaren.DFe
{
    public static partial class NfeHelper
    {
        /// <summary>
        /// A partir do código verdadeiro de PIS, gera o objeto de PISNT.CST do DFe.NET
        /// </summary>
        /// <param name="cst">Código de PIS</param>
        /// <returns></returns>
        /// <exception cref="ArgumentException">Thows ArgumentException se não for possível converter "cst" para inteiro</exception>
        /// <exception cref="NotImplementedException">Thows NotImplementedException se não foi implementado o valor "x" para Zeus.NFe.PISNT.CST</exception>
        internal static NFe.Classes.Informacoes.Detalhe.Tributacao.Federal.Tipos.CSTPIS ToZeusPisCst(string cst)
        {
            // The text CST becomes an integer through the project's StrToIntDef helper, with 0 as
            // the fallback value, so the switch below compares numbers and not strings.
            var intCod = cst.StrToIntDef(0);

            // Zero doubles as the failure marker, so any cst that yields 0 is rejected here with
            // ArgumentException before the switch. That includes text that cannot be converted and
            // a literal zero code.
            if (intCod == default)
                throw new ArgumentException($"Não é possível converter \"{cst}\" para inteiro (CST de PIS)");

            // Only the listed codes are accepted. For example, 10 through 48, 57 through 59, 68,
            // 69 and 76 through 97 all convert cleanly but fall to the default case and throw
            // NotImplementedException.
            switch (intCod)
            {
                // Each case pairs an integer with the library member whose two-digit suffix is the
                // same number. For example, a cst that converts to 1 returns Pis01 and one that
                // converts to 50 returns Pis50.
                case 1: return NFe.Classes.Informacoes.Detalhe.Tributacao.Federal.Tipos.CSTPIS.Pis01;

                case 2: return NFe.Classes.Informacoes.Detalhe.Tributacao.Federal.Tipos.CSTPIS.Pis02;

                case 3: return NFe.Classes.Informacoes.Detalhe.Tributacao.Federal.Tipos.CSTPIS.Pis03;

                case 4: return NFe.Classes.Informacoes.Detalhe.Tributacao.Federal.Tipos.CSTPIS.Pis04;

                case 5: return NFe.Classes.Informacoes.Detalhe.Tributacao.Federal.Tipos.CSTPIS.Pis05;

                case 6: return NFe.Classes.Informacoes.Detalhe.Tributacao.Federal.Tipos.CSTPIS.Pis06;

                case 7: return NFe.Classes.Informacoes.Detalhe.Tributacao.Federal.Tipos.CSTPIS.Pis07;

                case 8: return NFe.Classes.Informacoes.Detalhe.Tributacao.Federal.Tipos.CSTPIS.Pis08;

                case 9: return NFe.Classes.Informacoes.Detalhe.Tributacao.Federal.Tipos.CSTPIS.Pis09;

                case 49: return NFe.Classes.Informacoes.Detalhe.Tributacao.Federal.Tipos.CSTPIS.Pis49;

                case 50: return NFe.Classes.Informacoes.Detalhe.Tributacao.Federal.Tipos.CSTPIS.Pis50;

                case 51: return NFe.Classes.Informacoes.Detalhe.Tributacao.Federal.Tipos.CSTPIS.Pis51;

                case 52: return NFe.Classes.Informacoes.Detalhe.Tributacao.Federal.Tipos.CSTPIS.Pis52;

                case 53: return NFe.Classes.Informacoes.Detalhe.Tributacao.Federal.Tipos.CSTPIS.Pis53;

                case 54: return NFe.Classes.Informacoes.Detalhe.Tributacao.Federal.Tipos.CSTPIS.Pis54;

                case 55: return NFe.Classes.Informacoes.Detalhe.Tributacao.Federal.Tipos.CSTPIS.Pis55;

                case 56: return NFe.Classes.Informacoes.Detalhe.Tributacao.Federal.Tipos.CSTPIS.Pis56;

                case 60: return NFe.Classes.Informacoes.Detalhe.Tributacao.Federal.Tipos.CSTPIS.Pis60;

                case 61: return NFe.Classes.Informacoes.Detalhe.Tributacao.Federal.Tipos.CSTPIS.Pis61;

                case 62: return NFe.Classes.Informacoes.Detalhe.Tributacao.Federal.Tipos.CSTPIS.Pis62;

                case 63: return NFe.Classes.Informacoes.Detalhe.Tributacao.Federal.Tipos.CSTPIS.Pis63;

                case 64: return NFe.Classes.Informacoes.Detalhe.Tributacao.Federal.Tipos.CSTPIS.Pis64;

                case 65: return NFe.Classes.Informacoes.Detalhe.Tributacao.Federal.Tipos.CSTPIS.Pis65;

                case 66: return NFe.Classes.Informacoes.Detalhe.Tributacao.Federal.Tipos.CSTPIS.Pis66;

                case 67: return NFe.Classes.Informacoes.Detalhe.Tributacao.Federal.Tipos.CSTPIS.Pis67;

                case 70: return NFe.Classes.Informacoes.Detalhe.Tributacao.Federal.Tipos.CSTPIS.Pis70;

                case 71: return NFe.Classes.Informacoes.Detalhe.Tributacao.Federal.Tipos.CSTPIS.Pis71;

                case 72: return NFe.Classes.Informacoes.Detalhe.Tributacao.Federal.Tipos.CSTPIS.Pis72;

                case 73: return NFe.Classes.Informacoes.Detalhe.Tributacao.Federal.Tipos.CSTPIS.Pis73;

                case 74: return NFe.Classes.Informacoes.Detalhe.Tributacao.Federal.Tipos.CSTPIS.Pis74;

                case 75: return NFe.Classes.Informacoes.Detalhe.Tributacao.Federal.Tipos.CSTPIS.Pis75;

                case 98: return NFe.Classes.Informacoes.Detalhe.Tributacao.Federal.Tipos.CSTPIS.Pis98;

                case 99: return NFe.Classes.Informacoes.Detalhe.Tributacao.Federal.Tipos.CSTPIS.Pis99;

                default:
                    // The message quotes the caller's original text and not intCod, so the
                    // exception shows exactly what was passed in.
                    throw new NotImplementedException($"Cst de PIS \"{cst}\" não implementado");
            }
        }

        /// <summary>
        /// A partir do código verdadeiro de COFINS, gera o objeto de COFINSNT.CST do DFe.NET
        /// </summary>
        /// <param name="cst">Código de Cofins</param>
        /// <returns></returns>
        /// <exception cref="ArgumentException">Thows ArgumentException se não for possível converter "cst" para inteiro</exception>
        /// <exception cref="NotImplementedException">Thows NotImplementedException se não foi implementado o valor "x" para Zeus.NFe.COFINSNT.CST</exception>
        internal static NFe.Classes.Informacoes.Detalhe.Tributacao.Federal.Tipos.CSTCOFINS ToZeusCofinsCst(string cst)
        {
            // Follows the same steps as ToZeusPisCst, with the same accepted set of codes. A code
            // added to one of these two switches does not reach the other and has to be added
            // there separately.
            var intCod = cst.StrToIntDef(0);

            // As in the PIS version, 0 is both the fallback and a rejected value, so an
            // unconvertible or zero cst throws ArgumentException here.
            if (intCod == default)
                throw new ArgumentException($"Não é possível converter \"{cst}\" para inteiro (CST de Cofins)");

            // The gaps are the same as for PIS. For example, 60 returns Cofins60, while 59 and 97
            // reach the default case.
            switch (intCod)
            {
                case 1: return NFe.Classes.Informacoes.Detalhe.Tributacao.Federal.Tipos.CSTCOFINS.Cofins01;

                case 2: return NFe.Classes.Informacoes.Detalhe.Tributacao.Federal.Tipos.CSTCOFINS.Cofins02;

                case 3: return NFe.Classes.Informacoes.Detalhe.Tributacao.Federal.Tipos.CSTCOFINS.Cofins03;

                case 4: return NFe.Classes.Informacoes.Detalhe.Tributacao.Federal.Tipos.CSTCOFINS.Cofins04;

                case 5: return NFe.Classes.Informacoes.Detalhe.Tributacao.Federal.Tipos.CSTCOFINS.Cofins05;

                case 6: return NFe.Classes.Informacoes.Detalhe.Tributacao.Federal.Tipos.CSTCOFINS.Cofins06;

                case 7: return NFe.Classes.Informacoes.Detalhe.Tributacao.Federal.Tipos.CSTCOFINS.Cofins07;

                case 8: return NFe.Classes.Informacoes.Detalhe.Tributacao.Federal.Tipos.CSTCOFINS.Cofins08;

                case 9: return NFe.Classes.Informacoes.Detalhe.Tributacao.Federal.Tipos.CSTCOFINS.Cofins09;

                case 49: return NFe.Classes.Informacoes.Detalhe.Tributacao.Federal.Tipos.CSTCOFINS.Cofins49;

                case 50: return NFe.Classes.Informacoes.Detalhe.Tributacao.Federal.Tipos.CSTCOFINS.Cofins50;

                case 51: return NFe.Classes.Informacoes.Detalhe.Tributacao.Federal.Tipos.CSTCOFINS.Cofins51;

                case 52: return NFe.Classes.Informacoes.Detalhe.Tributacao.Federal.Tipos.CSTCOFINS.Cofins52;

                case 53: return NFe.Classes.Informacoes.Detalhe.Tributacao.Federal.Tipos.CSTCOFINS.Cofins53;

                case 54: return NFe.Classes.Informacoes.Detalhe.Tributacao.Federal.Tipos.CSTCOFINS.Cofins54;

                case 55: return NFe.Classes.Informacoes.Detalhe.Tributacao.Federal.Tipos.CSTCOFINS.Cofins55;

                case 56: return NFe.Classes.Informacoes.Detalhe.Tributacao.Federal.Tipos.CSTCOFINS.Cofins56;

                case 60: return NFe.Classes.Informacoes.Detalhe.Tributacao.Federal.Tipos.CSTCOFINS.Cofins60;

                case 61: return NFe.Classes.Informacoes.Detalhe.Tributacao.Federal.Tipos.CSTCOFINS.Cofins61;

                case 62: return NFe.Classes.Informacoes.Detalhe.Tributacao.Federal.Tipos.CSTCOFINS.Cofins62;

                case 63: return NFe.Classes.Informacoes.Detalhe.Tributacao.Federal.Tipos.CSTCOFINS.Cofins63;

                case 64: return NFe.Classes.Informacoes.Detalhe.Tributacao.Federal.Tipos.CSTCOFINS.Cofins64;

                case 65: return NFe.Classes.Informacoes.Detalhe.Tributacao.Federal.Tipos.CSTCOFINS.Cofins65;

                case 66: return NFe.Classes.Informacoes.Detalhe.Tributacao.Federal.Tipos.CSTCOFINS.Cofins66;

                case 67: return NFe.Classes.Informacoes.Detalhe.Tributacao.Federal.Tipos.CSTCOFINS.Cofins67;

                case 70: return NFe.Classes.Informacoes.Detalhe.Tributacao.Federal.Tipos.CSTCOFINS.Cofins70;

                case 71: return NFe.Classes.Informacoes.Detalhe.Tributacao.Federal.Tipos.CSTCOFINS.Cofins71;

                case 72: return NFe.Classes.Informacoes.Detalhe.Tributacao.Federal.Tipos.CSTCOFINS.Cofins72;

                case 73: return NFe.Classes.Informacoes.Detalhe.Tributacao.Federal.Tipos.CSTCOFINS.Cofins73;

                case 74: return NFe.Classes.Informacoes.Detalhe.Tributacao.Federal.Tipos.CSTCOFINS.Cofins74;

                case 75: return NFe.Classes.Informacoes.Detalhe.Tributacao.Federal.Tipos.CSTCOFINS.Cofins75;

                case 98: return NFe.Classes.Informacoes.Detalhe.Tributacao.Federal.Tipos.CSTCOFINS.Cofins98;

                case 99: return NFe.Classes.Informacoes.Detalhe.Tributacao.Federal.Tipos.CSTCOFINS.Cofins99;

                default:
                    // The original cst text goes into the message, which lets the caller tell this
                    // failure from the ArgumentException thrown above.
                    throw new NotImplementedException($"Cst de Cofins \"{cst}\" não implementado");
            }
        }

        /// <summary>
        /// A partir do Indicador do ISS, gera o objeto do DFe.NET
        /// </summary>
        /// <param name="indicador">Indicador de ISS</param>
        /// <returns></returns>
        /// <exception cref="NotImplementedException">Thows NotImplementedException se não foi implementado o valor "x" para Zeus.NFe.IndicadorISS</exception>
        internal static NFe.Classes.Informacoes.Detalhe.Tributacao.Municipal.IndicadorISS ToZeusIndicadorIss(PCM.DfeIndicadorISS indicador)
        {
            // The pairing is one to one, by member: each internal indicator returns the library
            // member prefixed with "ii" whose name spells out the same condition.
            switch (indicador)
            {
                case PCM.DfeIndicadorISS.Exigivel: return NFe.Classes.Informacoes.Detalhe.Tributacao.Municipal.IndicadorISS.iiExigivel;

                case PCM.DfeIndicadorISS.ExigSuspDecisaoJudicial: return NFe.Classes.Informacoes.Detalhe.Tributacao.Municipal.IndicadorISS.iiExigibilidadeSuspensaDecisaoJudicial;

                case PCM.DfeIndicadorISS.ExigSuspProcessoAdm: return NFe.Classes.Informacoes.Detalhe.Tributacao.Municipal.IndicadorISS.iiExigibilidadeSuspensaProcessoAdministrativo;

                case PCM.DfeIndicadorISS.Imunidade: return NFe.Classes.Informacoes.Detalhe.Tributacao.Municipal.IndicadorISS.iiImunidade;

                case PCM.DfeIndicadorISS.Exportacao: return NFe.Classes.Informacoes.Detalhe.Tributacao.Municipal.IndicadorISS.iiExportacao;

                case PCM.DfeIndicadorISS.Isencao: return NFe.Classes.Informacoes.Detalhe.Tributacao.Municipal.IndicadorISS.iiIsencao;

                case PCM.DfeIndicadorISS.NaoIncidencia: return NFe.Classes.Informacoes.Detalhe.Tributacao.Municipal.IndicadorISS.iiNaoIncidencia;

                default:
                    // This case covers any value with no listed pairing, such as an integer cast
                    // to the enum type. The message uses the value's enum description rather than
                    // its numeric value.
                    throw new NotImplementedException($"Indicador \"{indicador.GetEnumDescription()}\" não implementado");
            }
        }

        /// <summary>
        /// Declared as an extension method, so callers can write
        /// intermediacao.ToZeusTipoIntermediacao() directly on the internal enum value.
        /// </summary>
        internal static NFe.Classes.Informacoes.Detalhe.TipoIntermediacao ToZeusTipoIntermediacao(this PCM.DfeTipoIntermediacao intermediacao)
        {
            switch (intermediacao)
            {
                // The three pairings are fixed here. Reordering or renaming either enum's members
                // does not change which library value is produced.
                case PCM.DfeTipoIntermediacao.ContaPropria: return NFe.Classes.Informacoes.Detalhe.TipoIntermediacao.ContaPropria;

                case PCM.DfeTipoIntermediacao.ContaeOrdem: return NFe.Classes.Informacoes.Detalhe.TipoIntermediacao.ContaeOrdem;

                case PCM.DfeTipoIntermediacao.PorEncomenda: return NFe.Classes.Informacoes.Detalhe.TipoIntermediacao.PorEncomenda;

                default:
                    // Only the three listed members convert. Any other value, including one added
                    // to the internal enum later, ends up here.
                    throw new NotImplementedException($"Intermediação \"{intermediacao.GetEnumDescription()}\" não implementada");
            }
        }

        /// <summary>
        /// Every internal mode is sent as the library mode of the same medium.
        /// </summary>
        internal static NFe.Classes.Informacoes.Detalhe.TipoTransporteInternacional ToZeusTipoTransporteInternacional(PCM.DfeTipoTransporteInternacional tipo)
        {
            switch (tipo)
            {
                case PCM.DfeTipoTransporteInternacional.Aerea: return NFe.Classes.Informacoes.Detalhe.TipoTransporteInternacional.Aerea;

                case PCM.DfeTipoTransporteInternacional.Ferroviaria: return NFe.Classes.Informacoes.Detalhe.TipoTransporteInternacional.Ferroviaria;

                case PCM.DfeTipoTransporteInternacional.Postal: return NFe.Classes.Informacoes.Detalhe.TipoTransporteInternacional.Postal;

                case PCM.DfeTipoTransporteInternacional.Fluvial: return NFe.Classes.Informacoes.Detalhe.TipoTransporteInternacional.Fluvial;

                case PCM.DfeTipoTransporteInternacional.Rodoviaria: return NFe.Classes.Informacoes.Detalhe.TipoTransporteInternacional.Rodoviaria;

                case PCM.DfeTipoTransporteInternacional.Maritima: return NFe.Classes.Informacoes.Detalhe.TipoTransporteInternacional.Maritima;

                case PCM.DfeTipoTransporteInternacional.Lacustre: return NFe.Classes.Informacoes.Detalhe.TipoTransporteInternacional.Lacustre;

                case PCM.DfeTipoTransporteInternacional.EntradaSaidaFicta: return NFe.Classes.Informacoes.Detalhe.TipoTransporteInternacional.EntradaSaidaFicta;

                // A new internal variant needs its own case, or it throws.
                case PCM.DfeTipoTransporteInternacional.CondutoRedeTransmissao: return NFe.Classes.Informacoes.Detalhe.TipoTransporteInternacional.CondutoRedeTransmissao;

                case PCM.DfeTipoTransporteInternacional.MeiosProprios: return NFe.Classes.Informacoes.Detalhe.TipoTransporteInternacional.MeiosProprios;

                case PCM.DfeTipoTransporteInternacional.Courier: return NFe.Classes.Informacoes.Detalhe.TipoTransporteInternacional.Courier;

                case PCM.DfeTipoTransporteInternacional.Handcarry: return NFe.Classes.Informacoes.Detalhe.TipoTransporteInternacional.Handcarry;

                // Twelve media are listed. Any other value throws, with the enum description in
                // the message.
                default:
                    throw new NotImplementedException($"Tipo \"{tipo.GetEnumDescription()}\" não implementada");
            }
        }

        /// <summary>
        /// Maps the two weapon-use categories member to member. The library name is returned for
        /// the same name on the internal side.
        /// </summary>
        internal static NFe.Classes.Informacoes.Detalhe.TipoArma ToZeusTipoArma(PCM.DfeTipoArma tipo)
        {
            switch (tipo)
            {
                case PCM.DfeTipoArma.UsoPermitido: return NFe.Classes.Informacoes.Detalhe.TipoArma.UsoPermitido;

                case PCM.DfeTipoArma.UsoRestrito: return NFe.Classes.Informacoes.Detalhe.TipoArma.UsoRestrito;

                default:
                    // A value outside the two listed members, for example one cast from an
                    // integer, throws here instead of defaulting to either category.
                    throw new NotImplementedException($"Tipo \"{tipo.GetEnumDescription()}\" não implementado");
            }
        }
        /// <summary>
        /// Maps vehicle operation types by member and not by name: two internal members have longer
        /// names than the library members they become.
        /// </summary>
        internal static NFe.Classes.Informacoes.Detalhe.TipoOperacao ToZeusVeiculoTipoOperacao(PCM.DfeVeiculoTipoOperacao tipo)
        {
            switch (tipo)
            {
                case PCM.DfeVeiculoTipoOperacao.Outros: return NFe.Classes.Informacoes.Detalhe.TipoOperacao.Outros;

                case PCM.DfeVeiculoTipoOperacao.VendaConcessionaria: return NFe.Classes.Informacoes.Detalhe.TipoOperacao.VendaConcessionaria;

                // The long internal name FaturamentodiretoparaconsumidorFinal becomes the shorter
                // library member FaturamentoDireto. A search for matching names alone will not
                // find this pairing.
                case PCM.DfeVeiculoTipoOperacao.FaturamentodiretoparaconsumidorFinal: return NFe.Classes.Informacoes.Detalhe.TipoOperacao.FaturamentoDireto;

                // In the same way, VendaDiretaParaGrandesConsumidores becomes VendaDireta.
                case PCM.DfeVeiculoTipoOperacao.VendaDiretaParaGrandesConsumidores: return NFe.Classes.Informacoes.Detalhe.TipoOperacao.VendaDireta;

                default:
                    throw new NotImplementedException($"Tipo \"{tipo.GetEnumDescription()}\" não implementado");
            }
        }

        /// <summary>
        /// The pairing is by meaning: Remarcado becomes R and Normal becomes N. Swapping these
        /// cases would change the condition written to the invoice.
        /// </summary>
        internal static NFe.Classes.Informacoes.Detalhe.CondicaoVin ToZeusCondicaoVin(PCM.DfeCondicaoVin condicao)
        {
            switch (condicao)
            {
                case PCM.DfeCondicaoVin.Remarcado: return NFe.Classes.Informacoes.Detalhe.CondicaoVin.Remarcado;

                case PCM.DfeCondicaoVin.Normal: return NFe.Classes.Informacoes.Detalhe.CondicaoVin.Normal;

                default:
                    // Only Remarcado and Normal convert. Every other value throws, and the message
                    // uses the condition's description.
                    throw new NotImplementedException($"Condição \"{condicao.GetEnumDescription()}\" não implementada");
            }
        }

        /// <summary>
        /// Maps the three vehicle build states member to member. The only naming difference is
        /// casing: Semiacabado becomes SemiAcabado.
        /// </summary>
        internal static NFe.Classes.Informacoes.Detalhe.CondicaoVeiculo ToZeusCondicaoVeiculo(PCM.DfeCondicaoVeiculo condicao)
        {
            switch (condicao)
            {
                case PCM.DfeCondicaoVeiculo.Acabado: return NFe.Classes.Informacoes.Detalhe.CondicaoVeiculo.Acabado;

                case PCM.DfeCondicaoVeiculo.Inacabado: return NFe.Classes.Informacoes.Detalhe.CondicaoVeiculo.Inacabado;

                // The case is matched on the enum member, so the differing capitalization of the
                // two names has no effect on the result.
                case PCM.DfeCondicaoVeiculo.Semiacabado: return NFe.Classes.Informacoes.Detalhe.CondicaoVeiculo.SemiAcabado;

                default:
                    throw new NotImplementedException($"Condição \"{condicao.GetEnumDescription()}\" não implementada");
            }
        }

        /// <summary>
        /// Six restriction kinds are listed. The "no restriction" member is named Nenhuma
        /// internally and NaoHa in the library.
        /// </summary>
        internal static NFe.Classes.Informacoes.Detalhe.TipoRestricao ToZeusVeiculoTipoRestricao(PCM.DfeVeiculoTipoRestricao tipo)
        {
            switch (tipo)
            {
                // Nenhuma must still map to a real library member, NaoHa, and not be skipped.
                // Without this case a vehicle with no restriction would throw.
                case PCM.DfeVeiculoTipoRestricao.Nenhuma: return NFe.Classes.Informacoes.Detalhe.TipoRestricao.NaoHa;

                case PCM.DfeVeiculoTipoRestricao.AlienacaoFiduciaria: return NFe.Classes.Informacoes.Detalhe.TipoRestricao.AlienacaoFiduciaria;

                case PCM.DfeVeiculoTipoRestricao.ArrendamentoMercantil: return NFe.Classes.Informacoes.Detalhe.TipoRestricao.ArrendamentoMercantil;

                case PCM.DfeVeiculoTipoRestricao.Outras: return NFe.Classes.Informacoes.Detalhe.TipoRestricao.Outras;

                case PCM.DfeVeiculoTipoRestricao.ReservaDeDominio: return NFe.Classes.Informacoes.Detalhe.TipoRestricao.ReservaDeDominio;

                case PCM.DfeVeiculoTipoRestricao.PenhorDeVeiculos: return NFe.Classes.Informacoes.Detalhe.TipoRestricao.PenhorDeVeiculos;

                default:
                    throw new NotImplementedException($"Tipo \"{tipo.GetEnumDescription()}\" não implementado");
            }
        }

        /// <summary>
        /// An extension method that converts the internal state enum to the library's Estado,
        /// listing 28 members: the 27 two-letter codes plus EX.
        /// </summary>
        internal static Estado ToZeusUf(this PCM.UnidadeFederativa uf)
        {
            switch (uf)
            {
                case PCM.UnidadeFederativa.AC: return Estado.AC;

                case PCM.UnidadeFederativa.AL: return Estado.AL;

                case PCM.UnidadeFederativa.AP: return Estado.AP;

                case PCM.UnidadeFederativa.AM: return Estado.AM;

                case PCM.UnidadeFederativa.BA: return Estado.BA;

                case PCM.UnidadeFederativa.CE: return Estado.CE;

                case PCM.UnidadeFederativa.DF: return Estado.DF;

                case PCM.UnidadeFederativa.ES: return Estado.ES;

                case PCM.UnidadeFederativa.GO: return Estado.GO;

                case PCM.UnidadeFederativa.MA: return Estado.MA;

                case PCM.UnidadeFederativa.MT: return Estado.MT;

                case PCM.UnidadeFederativa.MS: return Estado.MS;

                case PCM.UnidadeFederativa.MG: return Estado.MG;

                case PCM.UnidadeFederativa.PA: return Estado.PA;

                case PCM.UnidadeFederativa.PB: return Estado.PB;

                case PCM.UnidadeFederativa.PR: return Estado.PR;

                case PCM.UnidadeFederativa.PE: return Estado.PE;

                case PCM.UnidadeFederativa.PI: return Estado.PI;

                case PCM.UnidadeFederativa.RJ: return Estado.RJ;

                case PCM.UnidadeFederativa.RN: return Estado.RN;

                case PCM.UnidadeFederativa.RS: return Estado.RS;

                case PCM.UnidadeFederativa.RO: return Estado.RO;

                case PCM.UnidadeFederativa.RR: return Estado.RR;

                case PCM.UnidadeFederativa.SC: return Estado.SC;

                case PCM.UnidadeFederativa.SP: return Estado.SP;

                case PCM.UnidadeFederativa.SE: return Estado.SE;

                case PCM.UnidadeFederativa.TO: return Estado.TO;

                case PCM.UnidadeFederativa.EX: return Estado.EX;

                default:
                    // Unlike the other converters here, the message interpolates uf directly and
                    // not its enum description, so an unlisted value appears by its enum name or
                    // number.
                    throw new NotImplementedException($"UF \"{uf}\" não implementada");
            }
        }

        /// <summary>
        /// Chooses the destination from the CFOP's thousands range alone. There is no exception
        /// path: every integer, including 0 and negative values, gets a destination.
        /// </summary>
        internal static DestinoOperacao ToZeusDestinoOperacao(int cfop)
        {
            // The two tests cover disjoint ranges, so their order does not change the result. For
            // example, 3101 and 7102 give ExportaçãoOuComplementoDeICMS, and 2102 and 6108 give
            // Interestadual. Values such as 1102, 5102 or 9000 fail both tests and give Interna.
            if ((cfop >= 3000 && cfop < 4000) || (cfop >= 7000 && cfop < 8000))
                return DestinoOperacao.ExportaçãoOuComplementoDeICMS;
            else if ((cfop >= 2000 && cfop < 3000) || (cfop >= 6000 && cfop < 7000))
                return DestinoOperacao.Interestadual;
            else
                return DestinoOperacao.Interna;
        }

        /// <summary>
        /// Turns the text of a referenced document's model into the library's refMod, accepting
        /// only the integer values 1 and 2.
        /// </summary>
        internal static refMod ToZeusRefMod(string modelo)
        {
            // int.Parse throws FormatException for non-numeric text, ArgumentNullException for
            // null and OverflowException for values beyond the int range, before the switch runs.
            // Surrounding whitespace, a leading sign and leading zeros are accepted, so "01"
            // reaches case 1.
            switch (int.Parse(modelo))
            {
                case 1: return refMod.Item1; //NotaFiscal1ou1-A

                case 2: return refMod.Item2; //NotaFiscalAvulsa

                // Any other integer that parses, such as 55 or 0, throws NotImplementedException
                // quoting the original text.
                default:
                    throw new NotImplementedException($"modelo de referência \"{modelo}\" não implemntado");
            }
        }
    }
}
