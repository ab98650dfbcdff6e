/*
 * Lists the products of the Produto_ViewModel taken from PantherTabs.Instancia.LastTag as
 * checkable rows and prints labels for the checked ones. On initialization that view model becomes
 * the DataContext of the window and of two menu items. Its Produtos are wrapped into ClasseSource
 * rows on a worker thread while IsBusy is set. Rows are ticked one by one, all at once through
 * CheckBox_Checked, or with Space. The label button opens a context menu whose items share one
 * click handler, which picks the ProdutoRpt method by sender and does nothing while IsBusy is
 * true.
 */
using MahApps.Metro.Controls;
using Lorlaren.Core;
using Lorlaren.Core.Model;
using Lorlaren.Reports.ReportClass;
using Lorlaren.Tools;
using Lorlaren.UI.Desktop.Shared;
using Lorlaren.UI.ViewModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Lorlaren.UI.Desktop.Window
{
    /// <summary>
    /// Lógica interna para ProdutoEtiqueta_Window.xaml
    /// </summary>
    public partial class ProdutoEtiqueta_Window : MetroWindow, IPantherWindow
    {
        public ProdutoEtiqueta_Window()
        {
            InitializeComponent();
        }

        /// <summary>
        /// If GetSource throws, itens stays null, so the finally block leaves the grid empty.
        /// IsBusy is still cleared after the error is shown and logged.
        /// </summary>
        public async void OnInitialized(object sender, RoutedEventArgs e)
        {
            DataContext = PantherTabs.Instancia.LastTag;

            // The exit button is visible only when Funcoes.IsNull reports AbaUuid as null;
            // otherwise it is collapsed.
            BtnSair.Visibility = Funcoes.IsNull(AbaUuid) ? Visibility.Visible : Visibility.Collapsed;

            var contexto = this.DataContext as Produto_ViewModel;

            // Set explicitly so these menu items resolve their bindings against the same view
            // model as the window.
            MenuEtiqueta_Gondola.DataContext = contexto;
            MenuEtiqueta_Produto.DataContext = contexto;

            List<ClasseSource> itens = null;

            try
            {
                contexto.IsBusy = true;

                // Copies the list so the worker thread enumerates a snapshot instead of the view
                // model's collection.
                List<Produto> lista = new List<Produto>(contexto.Produtos);

                await Task.Run(() =>
                {
                    itens = ClasseSource.GetSource(lista, false);
                });
            }
            catch (Exception ex)
            {
                LorlarenMessageBox.LorlarenBox.Show(ex.Message, "Falha ao listar itens", MessageBoxButton.OK, MessageBoxImage.Error);
                Funcoes.GravarLog(ex);
            }
            finally
            {
                GradeResultado.ItemsSource = itens;
                contexto.IsBusy = false;
            }
        }

        public void PantherPreviewKeyDown(object sender, KeyEventArgs e)
        {
        }

        public void AoFecharUmaAba(object sender, EventArgs e)
        {

        }

        public string AbaUuid { get; set; }

        public List<string> AbasAguardando { get; set; }

        private void GradeResultado_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Space flips Checado on the selected row, but only when the grid itself raised the
            // event and the selection is a ClasseSource.
            if (sender == GradeResultado && e.Key == Key.Space)
            {
                if (GradeResultado.SelectedItem != null && GradeResultado.SelectedItem is ClasseSource)
                {
                    (GradeResultado.SelectedItem as ClasseSource).Checado = !(GradeResultado.SelectedItem as ClasseSource).Checado;
                }
            }
        }

        private void BtnEtiqueta_Click(object sender, RoutedEventArgs e)
        {
            this.BtnEtiqueta.ContextMenu.IsOpen = true;
        }

        /// <summary>
        /// Sets every row to the checkbox's state. If ItemsSource is not a
        /// List&lt;ClasseSource&gt;, such as null after a failed load, nothing happens.
        /// </summary>
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            (GradeResultado.ItemsSource as List<ClasseSource>)?.ForEach(f => f.Checado = (sender as CheckBox).IsChecked.Value);
        }

        private void MenuEtiqueta_Gondola_Click(object sender, RoutedEventArgs e)
        {
            // Guard against printing before OnInitialized has filled the grid.
            if ((this.DataContext as Produto_ViewModel).IsBusy)
            {
                return;
            }

            FuncoesDesktop.ExecuteSafe(() =>
            {
                var acao = FuncoesDesktop.GetAcaoRelatorio();

                // Cancelar aborts before any row is read.
                if (acao == AcaoRelatorio.Cancelar)
                {
                    return;
                }

                // Unwraps only checked rows into Produto objects; a null ItemsSource counts as an
                // empty list.
                var itens = ClasseSource.GetContent<Produto>((GradeResultado.ItemsSource as List<ClasseSource> ?? new List<ClasseSource>()).Where(c => c.Checado == true));

                if (!itens.Any())
                {
                    LorlarenMessageBox.LorlarenBox.Show("Nenhum produto selecionado para impressão", "Comando não executado", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                using (var rel = new ProdutoRpt())
                {
                    // PDF export and e-mail are rejected before any label method runs.
                    if (acao == AcaoRelatorio.ExportarPdf)
                    {
                        throw new ArgumentException("Não é possível salvar uma etiqueta em pdf");
                    }

                    if (acao == AcaoRelatorio.EnviarEmail)
                    {
                        throw new ArgumentException("Não é possível enviar uma etiqueta por e-mail");
                    }

                    rel.Acao = acao;

                    if (sender == this.MenuEtiqueta_Gondola)
                    {
                        rel.EtiquetaGondola(itens);
                    }
                    else if (sender == this.MenuEtiqueta_Produto)
                    {
                        rel.EtiquetaProduto(itens);
                    }
                    else if (Funcoes.IsIn<object>(sender, this.MenuEtiqueta_ProdutoAmostra, this.MenuEtiqueta_ProdutoAmostra_Termico))
                    {
                        List<Produto> itensAmostra = new List<Produto>();
                        // Keeps only products with IsAmostra true and builds new Produto instances
                        // from them. Selecting three products with one sample gives one item.
                        itensAmostra = itens.Where(x => x.IsAmostra == true).Select(p => new Produto(p)).ToList();

                        if (itensAmostra.Count() == 0)
                        {
                            throw new ArgumentException("Nenhum produto do tipo \"AMOSTRA\" foi selecionado para a impressão");
                        }

                        if (sender == this.MenuEtiqueta_ProdutoAmostra)
                        {
                            rel.EtiquetaProdutoAmostra(itensAmostra);
                        }
                        else
                        {
                            rel.EtiquetaProdutoAmostraTermico(itensAmostra);
                        }
                    }
                    else
                    {
                        // Any other sender is rejected.
                        throw new ArgumentException();
                    }

                    // Only Visualizar opens a viewer tab on rel.PathPrepared; other actions end
                    // here.
                    if (rel.Acao == AcaoRelatorio.Visualizar)
                    {
                        PantherTabs.Instancia.AbrirAba(typeof(VisualizadorRelatorio_Window), "Etiqueta - Impressão", rel.PathPrepared);
                    }
                }
            });
        }

        private void BtnSair_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
