/*
 * Prints a list of CRM entries. The list is registered and enabled as the Crm source, a template
 * is loaded with the disk copy tried first, and Executar runs it.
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
    /// Classe que imprime o CRM do cliente.
    /// </summary>
    public sealed class CrmRpt : ReportBase
    {
        #region Public Methods

        public void Listagem(List<Crm> crms)
        {
            using (Report relBase = this.GetReport())
            {
                relBase.RegisterData(crms, "Crm");
                relBase.GetDataSource("Crm").Enabled = true;

                // The disk override is named rptCrmListagem.frx, while the embedded fallback is
                // the rptCrmListagem_A4 resource. A replacement file therefore has to use the name
                // without the _A4 suffix.
                if (File.Exists(Path.Combine(ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptCrmListagem.frx")))
                {
                    relBase.Load(Path.Combine(ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptCrmListagem.frx"));
                }
                else
                {
                    relBase.Load(new MemoryStream(Resources.rptCrmListagem_A4));
                }

                this.Executar(relBase);
            }
        }

        #endregion Public Methods
    }
}
