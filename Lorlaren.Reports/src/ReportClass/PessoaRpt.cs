/*
 * Builds FastReport documents about people: a plain listing, a listing of people with invalid
 * e-mails, and a one-person registration form. Each method sets Titulo, gets a report from
 * GetReport with company and logged-in user already registered, adds its own data sources, loads a
 * template and passes the report to Executar, which previews, prints, exports or opens the
 * designer. Templates come from the configured reports folder when a file with the expected name
 * is there, otherwise from the copy embedded in the assembly resources.
 */
using FastReport;
using FastReport.Data;
using Lorlaren.Business;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Lorlaren.Reports.Properties;

namespace Lorlaren.Reports.ReportClass
{
    public sealed class PessoaRpt : ReportBase
    {
        public void Listagem(List<Pessoa> pessoas)
        {
            Titulo = "Listagem de Pessoas";
            using (Report report = GetReport())
            {
                report.RegisterData(pessoas, "Pessoas");
                report.GetDataSource("Pessoas").Enabled = true;

                // A template file with this name in PathReports takes precedence over the embedded
                // layout, so a site can replace the layout without rebuilding.
                if (File.Exists(Path.Combine(ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptPessoaListagem_A4x.frx")))
                {
                    report.Load(Path.Combine(ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptPessoaListagem_A4x.frx"));
                }
                else
                {
                    report.Load(new MemoryStream(Resources.rptPessoaListagem_A4x));
                }

                Executar(report);
            }
        }

        public void EmailsInvalidos(List<Pessoa> pessoas)
        {
            Titulo = "Listagem de Pessoas com E-mails inválidos";
            using (Report report = GetReport())
            {
                report.RegisterData(pessoas, "Pessoas");
                report.GetDataSource("Pessoas").Enabled = true;

                if (File.Exists(Path.Combine(ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptPessoaListagemEmailsInvalidos_A4x.frx")))
                {
                    report.Load(Path.Combine(ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptPessoaListagemEmailsInvalidos_A4x.frx"));
                }
                else
                {
                    report.Load(new MemoryStream(Resources.rptPessoaListagemEmailsInvalidos_A4x));
                }

                Executar(report);
            }
        }

        public void FichaCadastral(Pessoa pessoa)
        {
            // N0 adds the current culture's group separators and no decimals, so Id 12345 shows as
            // 12.345 under pt-BR.
            Titulo = string.Format("Ficha cadastral no. {0:N0}", pessoa.Id);

            List<Empresa> empresas;

            // The connection is disposed before the report opens, so the companies are
            // materialised with ToList while it is still open.
            using (var conexao = new Conexao())
            {
                empresas = (new EmpresaDal(conexao).Listar(AtivoInativo.Ativo).OrderBy(e => e.Id).ToList());
            }

            // Companies whose Cnpj fails ValidarCpfCnpj are dropped, so the Instituicao source is
            // empty if none passes.
            empresas.RemoveAll(e => !Funcoes.ValidarCpfCnpj(e.Cnpj));

            using (Report report = GetReport())
            {
                report.RegisterData(empresas, "Instituicao");
                report.GetDataSource("Instituicao").Enabled = true;

                // The single person is wrapped in a one-element array so it can be registered as a
                // data source like a list.
                report.RegisterData(new[] { pessoa }, "Pessoa");
                report.GetDataSource("Pessoa").Enabled = true;

                if (File.Exists(Path.Combine(ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptPessoaFichaCadastral_A4.frx")))
                {
                    report.Load(Path.Combine(ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptPessoaFichaCadastral_A4.frx"));
                }
                else
                {
                    report.Load(new MemoryStream(Resources.rptPessoaFichaCadastral_A4));
                }

                Executar(report);
            }
        }
    }
}
