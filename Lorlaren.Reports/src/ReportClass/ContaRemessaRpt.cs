/*
 * Prints a summary of a remittance or a return file. The single record becomes a one-row data
 * source, and the template comes from PathReports when present or from the embedded resource
 * otherwise. The folder path is passed through the base class as the Pasta parameter before
 * Executar runs the report.
 */
namespace Lorlaren.Reports.ReportClass
{
    using System.IO;

    using FastReport;

    using Lorlaren.Business;
    using Lorlaren.Core.Model;
    using Lorlaren.Reports.Properties;

    /// <summary>
    /// Classe que imprime a remessa.
    /// </summary>
    public sealed class ContaRemessaRpt : ReportBase
    {
        #region Public Methods

        public void ImprimirRemessa(ContaRemessa remessa, string pasta)
        {
            using (Report relBase = this.GetReport())
            {
                // A one-element array, so the ContaRemessa source has exactly one row.
                relBase.RegisterData(new[] { remessa }, "ContaRemessa");
                relBase.GetDataSource("ContaRemessa").Enabled = true;

                if (File.Exists(Path.Combine(ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptContaRemessa.frx")))
                {
                    relBase.Load(Path.Combine(ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptContaRemessa.frx"));
                }
                else
                {
                    relBase.Load(new MemoryStream(Resources.rptContaRemessa));
                }

                // Passed through the base class's SetarParametro rather than
                // relBase.SetParameterValue. It is called before Executar so the value is recorded
                // before the report runs.
                this.SetarParametro("Pasta", pasta);

                this.Executar(relBase);
            }
        }

        public void ImprimirRetorno(ContaRetorno retorno, string pasta)
        {
            using (Report relBase = this.GetReport())
            {
                relBase.RegisterData(new[] { retorno }, "ContaRetorno");
                relBase.GetDataSource("ContaRetorno").Enabled = true;

                if (File.Exists(Path.Combine(ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptContaRetorno.frx")))
                {
                    relBase.Load(Path.Combine(ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptContaRetorno.frx"));
                }
                else
                {
                    relBase.Load(new MemoryStream(Resources.rptContaRetorno));
                }

                // The same Pasta parameter as in ImprimirRemessa, here carrying the folder of the
                // return file.
                this.SetarParametro("Pasta", pasta);

                this.Executar(relBase);
            }
        }

        #endregion Public Methods
    }
}
