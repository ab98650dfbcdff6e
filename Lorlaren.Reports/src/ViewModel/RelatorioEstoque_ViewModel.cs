/*
 * Builds the minimum-stock report. It creates an EstoqueRpt on the UI thread, reads active
 * products of type Produto whose stock balance is below their minimum, and passes those products
 * to the report on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Lorlaren.Business;
using Lorlaren.Reports;
using Lorlaren.Reports.ReportClass;
using Lorlaren.Core.Model;
using Lorlaren.Core.Dal;
using Lorlaren.Tools;
using Model = Lorlaren.Core.Model;

namespace Lorlaren.Reports.ViewModel
{
    public sealed class RelatorioEstoque_ViewModel : Relatorio_ViewModel
    {
        public RelatorioEstoque_ViewModel()
        {
            this.Relatorios.Add(new Relatorio { Id = 19000, Titulo = "Estoque - Estouro de estoque mínimo" });
        }

        protected override void Imprimir(AcaoRelatorio acao)
        {
            string nomeProduto = string.Empty;
            switch (RelatorioSelecionado.Id)
            {
                case 19000:

                    // Invoke still blocks the caller until the delegate has run, but at Background
                    // priority the dispatcher runs input and rendering work first.
                    Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, (Action)(() =>
                    {
                        TheReport = new EstoqueRpt
                        {
                            Acao = acao,
                            PathExportar = PathExportar
                        };
                    })
                        );

                    if (RelatorioSelecionado.Id == 19000)
                    {
                        List<Model.Produto> produtos;
                        using (var c = new Conexao())
                        {
                            // A minimum of zero or less means the product has no minimum and is
                            // never listed. For example, a minimum of 10 with a balance of 4 is
                            // listed, but a balance of 10 is not.
                            produtos = (from pro in new ProdutoDal(c).Listar(
                                     tipo: TipoProduto.Produto,
                                     status: new[] { StatusProduto.Ativo })
                                        where pro.EstoqueMinimo > (decimal)0 && pro.EstoqueSaldo < pro.EstoqueMinimo
                                        select pro).ToList();
                        }

                        // The same Background priority is used for the hand-off, which runs after
                        // the report object has been created.
                        Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, (Action)(() =>
                        {
                            (TheReport as EstoqueRpt).EstouroEstoqueMinimo(produtos);
                        })
                        );

                    }

                    break;
            }
        }
    }
}
