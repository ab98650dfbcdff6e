/*
 * Prints cheque reports on the thermal path: a transfer slip between cash accounts, and a
 * movements list. The slip registers four data sources before loading its layout: the cheques, the
 * origin location taken from the first cheque, the destination account, and the user logged into
 * the session. The movements list registers the cheque list alone and loads the A4 layout file or
 * its embedded copy.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FastReport;
using FastReport.Utils;
using Lorlaren.Business;
using Lorlaren.Core.Model;
using Lorlaren.Reports.Properties;

namespace Lorlaren.Reports.ReportClass
{
    public sealed class ChequeRpt : ReportBase
    {
        public void ImprimirTransferencia(IEnumerable<Cheque> cheques, Conta caixaDestino)
        {
            IsImpressaoTermica = true;
            // Only the first cheque's location is shown as the origin. First() throws
            // InvalidOperationException on an empty sequence, before any report is created.
            var caixaOrigem = cheques.First().CaixaLocalizacao;
            using (var report = GetReport())
            {
                report.RegisterData(cheques, "Cheques");
                report.GetDataSource("Cheques").Enabled = true;
                report.RegisterData(new[] { caixaOrigem }, "CaixaOrigem");
                report.GetDataSource("CaixaOrigem").Enabled = true;
                report.RegisterData(new[] { caixaDestino }, "CaixaDestino");
                report.GetDataSource("CaixaDestino").Enabled = true;
                // The user comes from the current session rather than from a parameter, so the
                // slip names whoever is logged in when it is printed.
                report.RegisterData(new[] { Sessao.Current.Acesso.Usuario }, "Usuario");
                report.GetDataSource("Usuario").Enabled = true;

                if (File.Exists(Path.Combine(ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptChequeTransferecia_Termica.frx")))
                    report.Load(Path.Combine(ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptChequeTransferecia_Termica.frx"));
                else
                    report.Load(new MemoryStream(Resources.rptChequeTransferecia_Termica));

                Executar(report);
            }
        }

        public void ImprimirMovimentacoes(List<Cheque> cheques)
        {
            IsImpressaoTermica = true;
            using (var report = GetReport())
            {
                // The list goes to a source named Cheque, singular, while the transfer slip uses
                // Cheques. Each name must match what its layout expects.
                report.RegisterData(cheques, "Cheque");
                report.GetDataSource("Cheque").Enabled = true;

                if (File.Exists(Path.Combine(ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptCheque_A4.frx")))
                    report.Load(Path.Combine(ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptCheque_A4.frx"));
                else
                    report.Load(new MemoryStream(Resources.rptCheque_A4));

                Executar(report);
            }
        }
    }
}
