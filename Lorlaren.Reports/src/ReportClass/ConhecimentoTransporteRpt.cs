/*
 * Prints the list of transport documents. The given list is registered as the Conhecimentos data
 * source and enabled. An A4 template is then loaded from the configured reports folder when a copy
 * exists there, or from the embedded resource otherwise. Executar runs the report, and the using
 * block disposes it afterwards.
 */
namespace Lorlaren.Reports.ReportClass
{
    using System.Collections.Generic;
    using System.IO;

    using FastReport;

    using Lorlaren.Business;
    using Lorlaren.Core.Model;
    using Lorlaren.Reports.Properties;

    /// <summary>
    /// Classe que imprime a listagem de conhecimentos de transporte.
    /// </summary>
    public sealed class ConhecimentoTransporteRpt : ReportBase
    {
        #region Public Methods

        public void Listagem(List<ConhecimentoTransporte> conhecimentos)
        {
            using (Report relBase = this.GetReport())
            {
                relBase.RegisterData(conhecimentos, "Conhecimentos");
                relBase.GetDataSource("Conhecimentos").Enabled = true;

                // A template with this exact name in PathReports takes precedence over the
                // built-in one, so the layout can be replaced without rebuilding. The same
                // combined path is used for the check and for the load.
                if (File.Exists(Path.Combine(ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptConhecimentoTransporteA4.frx")))
                {
                    relBase.Load(Path.Combine(ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptConhecimentoTransporteA4.frx"));
                }
                else
                {
                    relBase.Load(new MemoryStream(Resources.rptConhecimentoTransporteA4));
                }

                this.Executar(relBase);
            }
        }

        #endregion Public Methods
    }
}
