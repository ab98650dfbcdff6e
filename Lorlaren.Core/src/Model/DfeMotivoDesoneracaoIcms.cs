/*
 * Each Description begins with the member's own value before its label. Values run 1 to 12, then
 * 16 and 90; the gaps 13 to 15 and 17 to 89 have no member, and 0, the default, names none either.
 */
using System.ComponentModel;

namespace Lorlaren.Core.Model
{
    public enum DfeMotivoDesoneracaoIcms
    {
        [Description("1 – Táxi")]	            Taxi = 1,
        [Description("2 – Deficiente Físico")]	DeficienteFisico = 2,
        [Description("3 – Produtor Agropecuário")]	ProdutorAgropecuario = 3,
        [Description("4 – Frotista/Locadora")]	FrotistaLocadora = 4,
        [Description("5 – Diplomático/Consular")]	DiplomaticoConsular = 5,
        [Description("6 – Utilitários e Motocicletas da Amazônia Ocidental e Áreas de Livre Comércio(Resolução 714 / 88 e 790 / 94 – CONTRAN e suas alterações)")]	AmazoniaLivreComercio = 6,
        [Description("7 – SUFRAMA")]	        Suframa = 7,
        [Description("8 – Venda a Orgãos Publicos")]	VendaOrgaosPublicos = 8,
        /// <summary>
        /// Outros sits at 9, in the middle of the list rather than last.
        /// </summary>
        [Description("9 – Outros. (v2.0)")]	    Outros = 9,
        [Description("10 – Deficiente Condutor (Convênio ICMS 38/12). (v3.1)")]	DeficienteCondutor = 10,
        [Description("11 – Deficiente não Condutor (Convênio ICMS 38/12). (v3.1)")]	DeficienteNaoCondutor = 11,
        [Description("12 – Fomento agropecuário")]	FomentoAgropecuario = 12,
        [Description("16 - Olimpíadas Rio 2016")]	OlimpiadasRio2016 = 16,
        /// <summary>
        /// SolicitadoPeloFisco at 90 is the highest value.
        /// </summary>
        [Description("90 - Solicitado Pelo Fisco")]	SolicitadoPeloFisco = 90
    }
}
