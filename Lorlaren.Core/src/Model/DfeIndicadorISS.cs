/*
 * Seven members numbered 1 to 7, and each Description starts with that same number before its
 * label; 0, the enum's default, names no member.
 */
using System.ComponentModel;

namespace Lorlaren.Core.Model
{
    public enum DfeIndicadorISS
    {
        [Description("1 – Exigível")]	Exigivel = 1,
        [Description("2 – Nao Incidencia")]	NaoIncidencia = 2,
        [Description("3 - Isenção")]	Isencao = 3,
        [Description("4 - Exportação")]	Exportacao = 4,
        [Description("5 - Imunidade")]	Imunidade = 5,
        [Description("6 - Exigencia Suspensa por Decisão Judicial")]	ExigSuspDecisaoJudicial = 6,
        [Description("7 - Exigencia Suspencia por Processo Adminstrativo")]	ExigSuspProcessoAdm = 7
    }
}
