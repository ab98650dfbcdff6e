/*
 * Prints two stock reports on the shared base class: products that are over their minimum stock,
 * and a purchase suggestion list. Each method first sets the base flags IsImpressaoTermica and
 * Titulo, then asks for the report. It registers and enables the list, loads the layout from the
 * reports folder or from the embedded resource, and runs it. Because the flags belong to the
 * instance, the order in which methods are called on one object affects what the second call sees.
 */
using Lorlaren.Core.Model;
using System.Collections.Generic;
using System.IO;

namespace Lorlaren.Reports.ReportClass
{
    public sealed class EstoqueRpt : ReportBase
    {
        public void EstouroEstoqueMinimo(List<Produto> produtos)
        {
            // Both the flag and the title are set unconditionally, so any title the caller set
            // beforehand is overwritten.
            base.IsImpressaoTermica = true;
            base.Titulo = "Estouro do estoque mínimo";
            using (FastReport.Report rel = base.GetReport())
            {
                rel.RegisterData(produtos, "Produtos");
                rel.GetDataSource("Produtos").Enabled = true;
                if (File.Exists(Path.Combine(Business.ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptEstouroEstoqueMinimo_A4.frx")))
                {
                    rel.Load(Path.Combine(Business.ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptEstouroEstoqueMinimo_A4.frx"));
                }
                else
                {
                    rel.Load(new MemoryStream(Properties.Resources.rptEstouroEstoqueMinimo_A4));
                }

                base.Executar(rel);
            }
        }

        public void ListagemSugestaoCompra(List<Core.Model.ItemSugestaoCompra> lista)
        {
            // The flag is set back to false explicitly, so an earlier EstouroEstoqueMinimo call on
            // the same instance does not leave it on.
            base.IsImpressaoTermica = false;

            // The default title is applied only when Tools.Funcoes.IsNull reports Titulo as unset,
            // so a title the caller chose beforehand is kept.
            if (Tools.Funcoes.IsNull(base.Titulo))
            {
                base.Titulo = "Sugestão de Compra";
            }

            using (FastReport.Report rel = base.GetReport())
            {
                rel.RegisterData(lista, "Itens");
                rel.GetDataSource("Itens").Enabled = true;
                if (File.Exists(Path.Combine(Business.ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptSugestaoCompra_A4.frx")))
                {
                    rel.Load(Path.Combine(Business.ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptSugestaoCompra_A4.frx"));
                }
                else
                {
                    rel.Load(new MemoryStream(Properties.Resources.rptSugestaoCompra_A4));
                }

                base.Executar(rel);
            }
        }
    }
}
