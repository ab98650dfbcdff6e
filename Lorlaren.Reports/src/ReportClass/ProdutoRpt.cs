/*
 * Prints product listings and several kinds of product labels with FastReport. Every method
 * registers the given products as the Produtos source on a report from GetReport, loads a template
 * from the configured reports folder or, failing that, from the embedded resources, and passes it
 * to Executar. The two sample-label methods first fill in blanks on each product: the label brand
 * and label name get fallback text, and missing photos are read from the database over one shared
 * connection. Only the listing sets a title.
 */
using FastReport;
using FastReport.Data;
using FastReport.Export.Html;
using Gerene.DFe.EscPos;
using Lorlaren.Business;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using Lorlaren.Reports.Properties;
using System.Collections.Generic;
using System.IO;

namespace Lorlaren.Reports.ReportClass
{
    public sealed class ProdutoRpt : ReportBase
    {
        public void Listagem(List<Produto> produtos)
        {
            Titulo = "Listagem de Produtos";
            using (Report report = GetReport())
            {
                report.RegisterData(produtos, "Produtos");
                report.GetDataSource("Produtos").Enabled = true;

                // An .frx file with this name in PathReports overrides the embedded layout.
                if (File.Exists(Path.Combine(ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptProdutoListagem_A4.frx")))
                {
                    report.Load(Path.Combine(ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptProdutoListagem_A4.frx"));
                }
                else
                {
                    report.Load(new MemoryStream(Resources.rptProdutoListagem_A4));
                }

                Executar(report);
            }
        }

        /// <summary>
        /// No Titulo is set, so the value already on the instance is passed on: empty for a new
        /// instance, or the title from an earlier call on the same instance.
        /// </summary>
        public void EtiquetaGondola(List<Produto> produtos)
        {
            using (Report report = GetReport())
            {
                report.RegisterData(produtos, "Produtos");
                report.GetDataSource("Produtos").Enabled = true;

                if (File.Exists(Path.Combine(ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptEtiquetaGondola.frx")))
                {
                    report.Load(Path.Combine(ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptEtiquetaGondola.frx"));
                }
                else
                {
                    report.Load(new MemoryStream(Resources.rptEtiquetaGondola));
                }

                Executar(report);
            }
        }

        public void EtiquetaProduto(List<Produto> produtos)
        {
            using (Report report = GetReport())
            {
                report.RegisterData(produtos, "Produtos");
                report.GetDataSource("Produtos").Enabled = true;

                if (File.Exists(Path.Combine(ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptEtiquetaProduto.frx")))
                {
                    report.Load(Path.Combine(ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptEtiquetaProduto.frx"));
                }
                else
                {
                    report.Load(new MemoryStream(Resources.rptEtiquetaProduto));
                }

                Executar(report);
            }
        }

        public void EtiquetaProdutoAmostra(List<Produto> produtos)
        {
            // One connection serves every photo lookup in the loop and is closed before the report
            // is built.
            using (Core.Dal.Conexao conexao = new Core.Dal.Conexao())
            {
                // The products are changed in place, so the caller's objects keep the filled-in
                // brand, name and photos after the report is done.
                foreach (var item in produtos)
                {
                    if (item.EtiquetaMarca.IsNull())
                    {
                        // Marca?.Id > 0 is false both for a missing Marca and for one with Id 0 or
                        // less, and both cases print SEM MARCA.
                        if (item.Marca?.Id > 0)
                        {
                            item.EtiquetaMarca = item.Marca.Nome;
                        }
                        else
                        {
                            item.EtiquetaMarca = "SEM MARCA";
                        }
                    }

                    // Photos are read only when the product has none loaded, so items that already
                    // carry photos cause no query.
                    if (item.Fotos.Count == 0)
                    {
                        item.Fotos = new ProdutoFotoDal(conexao).Listar(item);
                    }

                    if (item.EtiquetaNome.IsNull())
                    {
                        item.EtiquetaNome = "SEM NOME";
                    }
                }
            }

            using (Report report = GetReport())
            {
                report.RegisterData(produtos, "Produtos");
                report.GetDataSource("Produtos").Enabled = true;

                if (File.Exists(Path.Combine(ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptEtiquetaProdutoAmostra.frx")))
                {
                    report.Load(Path.Combine(ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptEtiquetaProdutoAmostra.frx"));
                }
                else
                {
                    report.Load(new MemoryStream(Resources.rptEtiquetaProdutoAmostra));
                }

                Executar(report);
            }
        }

        /// <summary>
        /// Prepares the products exactly as EtiquetaProdutoAmostra does; only the template lookup
        /// differs.
        /// </summary>
        public void EtiquetaProdutoAmostraTermico(List<Produto> produtos)
        {
            using (Core.Dal.Conexao conexao = new Core.Dal.Conexao())
            {
                foreach (var item in produtos)
                {
                    if (item.EtiquetaMarca.IsNull())
                    {
                        if (item.Marca?.Id > 0)
                        {
                            item.EtiquetaMarca = item.Marca.Nome;
                        }
                        else
                        {
                            item.EtiquetaMarca = "SEM MARCA";
                        }
                    }

                    if (item.Fotos.Count == 0)
                    {
                        item.Fotos = new ProdutoFotoDal(conexao).Listar(item);
                    }

                    if (item.EtiquetaNome.IsNull())
                    {
                        item.EtiquetaNome = "SEM NOME";
                    }
                }
            }

            using (Report report = GetReport())
            {
                report.RegisterData(produtos, "Produtos");
                report.GetDataSource("Produtos").Enabled = true;

                if (File.Exists(Path.Combine(ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptEtiquetaProdutoAmostraTermico.frx")))
                {
                    report.Load(Path.Combine(ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptEtiquetaProdutoAmostraTermico.frx"));
                }
                else
                {
                    report.Load(new MemoryStream(Resources.rptBase_A4));
                }

                Executar(report);
            }
        }
    }
}
