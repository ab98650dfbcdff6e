/*
 * Code-behind for an inventory window. It creates an Inventario_ViewModel as the DataContext and
 * hooks the view model's before and after command events: before an export it asks for a save
 * path, and after a command it reports failures and fills the GradeResultado grid with checkable
 * row wrappers. Filter fields get their values from modal listing dialogs that return the chosen
 * entity in their Tag, and the Delete key clears them. The checked rows drive the count and total
 * labels, printing, export or email of the report, and Excel export. The view model's Tag carries
 * the data each command needs: a file path for the text export, or the list of inventories for
 * Excel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Reports.ReportClass;
using Lorlaren.Tools;
using Lorlaren.UI.ViewModel;
using Lorlaren.UI.Desktop.Shared;
using MahApps.Metro.Controls;
using LorlarenMessageBox;
using Lorlaren.Business;

namespace Lorlaren.UI.Desktop.Window
{
    /// <summary>
    /// Lógica interna para Inventario_Window.xaml
    /// </summary>
    public partial class Inventario_Window : MetroWindow, IPantherWindow
    {
        public Inventario_Window()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Subscribes to both command events before setting the DataContext. The extra filters
        /// start collapsed with the plus icon, which matches the state that
        /// BtnMaisMenosFiltros_Click toggles from.
        /// </summary>
        public void OnInitialized(object sender, RoutedEventArgs e)
        {
            Inventario_ViewModel contexto = new Inventario_ViewModel();

            contexto.AntesExecutarComando += AntesExecutarComando;
            contexto.DepoisExecutarComando += DepoisExecutarComando;

            DataContext = contexto;

            PanelMaisFiltros.Visibility = Visibility.Collapsed;
            ImageMaisMenosFiltros.Kind = MaterialDesignThemes.Wpf.PackIconKind.PlusCircleOutline;
        }

        public void PantherPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Handled is true only while the exit runs; the line below resets it to false for
            // every key, so this handler never leaves the event marked handled.
            e.Handled = true;

            if (e.Key == Key.Escape)
            {
                BtnSair_Click(sender, e);
            }

            e.Handled = false;
        }

        public void AoFecharUmaAba(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// When this is null (per Funcoes.IsNull), exiting closes the window itself; otherwise it
        /// closes the tab with this id.
        /// </summary>
        public string AbaUuid { get; set; }
        public List<string> AbasAguardando { get; set; }

        #region [ Eventos ]

        /// <summary>
        /// Runs before any view model command, with the view model as sender. For the inventory
        /// export it asks for a txt save path. An empty choice marks the command as cancelled, and
        /// the path goes into Tag so DepoisExecutarComando can open the file afterwards.
        /// </summary>
        private void AntesExecutarComando(object sender, EventArgs e)
        {
            Inventario_ViewModel contexto = sender as Inventario_ViewModel;

            if (contexto.ComandoExecutado == contexto.ExportarInventarioCommand)
            {
                string arquivopath = FuncoesDesktop.SalvarArquivo("txt");
                contexto.ComandoCancelado = Funcoes.IsNull(arquivopath);
                contexto.Tag = arquivopath;
            }
        }

        /// <summary>
        /// A cancelled command shows nothing. A failed command shows RespostaComando as a warning.
        /// On success, the generate command rebuilds the grid and the export command opens the
        /// written file.
        /// </summary>
        private void DepoisExecutarComando(object sender, EventArgs e)
        {
            Inventario_ViewModel contexto = sender as Inventario_ViewModel;

            if (contexto.ComandoCancelado) return;

            if (!contexto.Sucesso)
            {
                LorlarenBox.Show(contexto.RespostaComando, "Ação não executada", MessageBoxButton.OK, MessageBoxImage.Warning, null);
                return;
            }

            if (contexto.ComandoExecutado == contexto.GerarInventarioCommand)
            {
                int idx = 0;

                // The grid rebuild runs through the application dispatcher at Background priority,
                // so the UI objects are touched on the dispatcher's thread. After the rebuild it
                // selects the first row and recalculates the totals from the new source.
                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(
                delegate
                {
                    // Get ItemsSource from ClasseSource
                    GradeResultado.ItemsSource = ClasseSource.GetSource(contexto.Inventarios, false);
                    GradeResultado.SelectedIndex = idx;
                    // Calculate selected total
                    CalcularSelecionado();
                }));
            }
            else if (contexto.ComandoExecutado == contexto.ExportarInventarioCommand)
            {
                // Process.Start with a file path opens the file in the program the system
                // associates with it; the path comes from Tag, which AntesExecutarComando set.
                System.Diagnostics.Process.Start(contexto.Tag.ToString());
            }
        }

        /// <summary>
        /// F3 on a filter field opens its lookup through Button_Click, and Delete clears the filter
        /// tied to the sender. Delete on any other sender still leaves Handled true, so the key is
        /// swallowed. Ctrl+Enter moves into the grid when it has rows, and all other keys pass
        /// through.
        /// </summary>
        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            Inventario_ViewModel contexto = (Inventario_ViewModel)DataContext;
            e.Handled = true;

            if (e.Key == Key.F3) { Button_Click(sender, e); return; }

            if (e.Key == Key.Delete)
            {
                if (sender.Equals(CmbEmpresa)) { contexto.FiltroEmpresa = null; return; }
                if (sender.Equals(TxtDeposito)) { contexto.FiltroDeposito = null; return; }
                if (sender.Equals(CmbStatus)) { contexto.FiltroStatus = null; return; }
                if (sender.Equals(TxtProduto)) { contexto.FiltroProduto = null; return; }
                if (sender.Equals(TxtGrupo)) { contexto.FiltroGrupo = null; return; }
                if (sender.Equals(TxtMarca)) { contexto.FiltroMarca = null; return; }
                if (sender.Equals(TxtDepartamento)) { contexto.FiltroDepartamento = null; return; }
                if (sender.Equals(TxtFornecedor)) { contexto.FiltroFornecedor = null; return; }
            }
            else if (e.Key == Key.Enter && e.KeyboardDevice.Modifiers == ModifierKeys.Control && GradeResultado.Items.Count > 0)
            {
                // Makes sure a row is selected, so the SelectedIndex used two lines below points
                // at a real item.
                if (GradeResultado.SelectedItem == null) GradeResultado.SelectedItem = GradeResultado.Items[0];

                GradeResultado.Focus();
                GradeResultado.CurrentCell = new DataGridCellInfo(GradeResultado.Items[GradeResultado.SelectedIndex], GradeResultado.Columns[0]);
                // Putting the current cell into edit mode and committing at once leaves the grid
                // focused on the first column of the selected row, out of edit mode.
                GradeResultado.BeginEdit();
                GradeResultado.CommitEdit();
            }
            else
            {
                e.Handled = false;
            }
        }

        /// <summary>
        /// Tag is cleared before leaving; in this code, listing windows return their choice through
        /// Tag, and null means no choice.
        /// </summary>
        private void BtnSair_Click(object sender, RoutedEventArgs e)
        {
            Tag = null;
            if (Funcoes.IsNull(AbaUuid))
                Close();
            else
                PantherTabs.Instancia.FecharAba(AbaUuid);
        }

        #endregion

        #region [ Filtros ]

        /// <summary>
        /// Each filter text box and its button open the same modal listing window. After ShowDialog
        /// returns, a non-null Tag is cast to the entity and set as the filter, and a null Tag
        /// leaves the current filter unchanged. A sender that matches no branch does nothing.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Inventario_ViewModel contexto = (Inventario_ViewModel)DataContext;

            if (sender.Equals(TxtDeposito) || sender.Equals(BtnDeposito))
            {
                DepositoListagem_Window DepositoListagem_Window = new DepositoListagem_Window();
                DepositoListagem_Window.ShowDialog();

                if (DepositoListagem_Window.Tag != null)
                    contexto.FiltroDeposito = (Deposito)DepositoListagem_Window.Tag;
            }
            else if (sender.Equals(TxtProduto) || sender.Equals(BtnProduto))
            {
                ProdutoListagem_Window ProdutoListagem_Window = new ProdutoListagem_Window();
                ProdutoListagem_Window.ShowDialog();

                if (ProdutoListagem_Window.Tag != null)
                    contexto.FiltroProduto = (Produto)ProdutoListagem_Window.Tag;
            }
            else if (sender.Equals(TxtGrupo) || sender.Equals(BtnGrupo))
            {
                GrupoProdutoListagem_Window GrupoProdutoListagem_Window = new GrupoProdutoListagem_Window();
                GrupoProdutoListagem_Window.ShowDialog();

                if (GrupoProdutoListagem_Window.Tag != null)
                    contexto.FiltroGrupo = (GrupoProduto)GrupoProdutoListagem_Window.Tag;
            }
            else if (sender.Equals(TxtMarca) || sender.Equals(BtnMarca))
            {
                MarcaListagem_Window MarcaListagem_Window = new MarcaListagem_Window();
                MarcaListagem_Window.ShowDialog();

                if (MarcaListagem_Window.Tag != null)
                    contexto.FiltroMarca = (Marca)MarcaListagem_Window.Tag;
            }
            else if (sender.Equals(TxtDepartamento) || sender.Equals(BtnDepartamento))
            {
                DepartamentoListagem_Window DepartamentoListagem_Window = new DepartamentoListagem_Window();
                DepartamentoListagem_Window.ShowDialog();

                if (DepartamentoListagem_Window.Tag != null)
                    contexto.FiltroDepartamento = (Departamento)DepartamentoListagem_Window.Tag;
            }
            else if (sender.Equals(TxtFornecedor) || sender.Equals(BtnFornecedor))
            {
                PessoaListagem_Window PessoaListagem_Window = new PessoaListagem_Window();
                // Set before ShowDialog so the modal search lists only suppliers.
                PessoaListagem_Window._TipoDePessoaBusca = PessoaListagem_Window.TipoDePessoaBusca.Fornecedor;
                PessoaListagem_Window.ShowDialog();

                if (PessoaListagem_Window.Tag != null)
                    contexto.FiltroFornecedor = (Pessoa)PessoaListagem_Window.Tag;
            }
        }

        private void BtnMaisMenosFiltros_Click(object sender, RoutedEventArgs e)
        {
            // The icon and caption below follow the panel's new state: minus and "Menos Filtros"
            // when it is shown, plus and "Mais Filtros" when it is hidden.
            PanelMaisFiltros.Visibility = PanelMaisFiltros.IsVisible ? Visibility.Collapsed : Visibility.Visible;
            ImageMaisMenosFiltros.Kind = PanelMaisFiltros.IsVisible ? MaterialDesignThemes.Wpf.PackIconKind.MinusCircleOutline : MaterialDesignThemes.Wpf.PackIconKind.PlusCircleOutline;
            TextMaisMenosFiltros.Text = PanelMaisFiltros.IsVisible ? "Menos Filtros" : "Mais Filtros";
        }

        #endregion

        #region [ DataGrid ]

        /// <summary>
        /// Copies the sender checkbox's state to the Checado flag of every row in the grid source,
        /// then refreshes the count and total.
        /// </summary>
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            if (GradeResultado.ItemsSource == null) return;

            ((GradeResultado.ItemsSource as List<ClasseSource>)).ForEach(f => f.Checado = (sender as CheckBox).IsChecked.Value);
            CalcularSelecionado();
        }

        /// <summary>
        /// A single row's checkbox changed, so only the count and total need recalculating.
        /// </summary>
        private void CheckBox_Checked_1(object sender, RoutedEventArgs e)
        {
            CalcularSelecionado();
        }

        /// <summary>
        /// Keeps only the wrappers whose Checado is set, unwraps them to Inventario and adds up
        /// Total. For example, two checked rows with totals 10.50 and 4.50 show "2" and 15.00
        /// formatted as currency in the current culture.
        /// </summary>
        private void CalcularSelecionado()
        {
            List<ClasseSource> fatoresSelecionados = (GradeResultado.ItemsSource as List<ClasseSource>).Where(x => x.Checado).ToList();

            LblQuantidadeSelecionada.Text = fatoresSelecionados.Count().ToString("N0");
            LblTotalSelecionado.Text = ClasseSource.GetContent<Inventario>(fatoresSelecionados).Sum(i => i.Total).ToString("C2");
        }

        private void GradeResultado_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (sender.Equals(GradeResultado))
            {
                // Space flips Checado on the selected row. This handler leaves Handled unchanged
                // and does not recalculate the count and total itself.
                if (e.Key == Key.Space)
                {
                    if (GradeResultado.SelectedItem != null)
                    {
                        if (GradeResultado.SelectedItem is ClasseSource)
                        {
                            (GradeResultado.SelectedItem as ClasseSource).Checado = !(GradeResultado.SelectedItem as ClasseSource).Checado;
                        }
                    }
                }
            }
        }

        #endregion

        #region [ Relatório ]

        /// <summary>
        /// Does nothing when the grid is empty or the view model is busy. Checked rows are taken
        /// from the grid's Items through GetItemsOrdenados, not from the raw ItemsSource, and
        /// printing stops with a warning if none are checked.
        /// </summary>
        private void BtnImprimir_Click(object sender, RoutedEventArgs e)
        {
            if (GradeResultado.ItemsSource == null) return;
            if ((DataContext as Inventario_ViewModel).IsBusy) return;

            List<Inventario> Inventarios = ClasseSource.GetContent<Inventario>(FuncoesDesktop.GetItemsOrdenados<ClasseSource>(GradeResultado.Items).Where(x => x.Checado));

            if (!Inventarios.Any())
            {
                LorlarenBox.Show("Nenhum registro selecionado para impressão", "Comando não executado", MessageBoxButton.OK, MessageBoxImage.Warning, null);
                return;
            }

            // The report object is disposed when the block ends, including on every early return
            // below.
            using (InventarioRpt InventarioReport = new InventarioRpt())
            {
                
                InventarioReport.SetarParametro("Filtros", "Registros selecionados manualmente");
                InventarioReport.SetarParametro("Titulo", "Inventário - " + DateTime.Now.ToString("dd/MM/yyyy"));

                // The user picks an action, and Nenhuma ends here. PDF export needs a save path,
                // and email gets a new path from GetNovoPathPdfEmail.
                AcaoRelatorio AcaoRelatorio = FuncoesDesktop.GetAcaoRelatorio();

                if (AcaoRelatorio == AcaoRelatorio.Nenhuma) return;

                if (AcaoRelatorio == AcaoRelatorio.ExportarPdf)
                    InventarioReport.PathExportar = FuncoesDesktop.SalvarArquivo("PDF");
                else if (AcaoRelatorio == AcaoRelatorio.EnviarEmail)
                    InventarioReport.PathExportar = FuncoesDesktop.GetNovoPathPdfEmail("Inventário");
                // Only a PDF export with no chosen path aborts; the email path is not checked
                // here.
                if (AcaoRelatorio == AcaoRelatorio.ExportarPdf && Funcoes.IsNull(InventarioReport.PathExportar)) return;

                InventarioReport.Acao = AcaoRelatorio;

                InventarioReport.Imprimir(Inventarios);

                if (InventarioReport.Acao == AcaoRelatorio.Visualizar)
                {
                    // Preview opens a viewer tab and passes it the prepared report path.
                    PantherTabs.Instancia.AbrirAba(typeof(VisualizadorRelatorio_Window), "Inventário - Relatório", InventarioReport.PathPrepared);
                }
                else if (AcaoRelatorio == AcaoRelatorio.EnviarEmail)
                {
                    Email_Window.AtributosEnvioEmail atributos = new Email_Window.AtributosEnvioEmail();
                    // The subject puts the current date and time in default formatting next to the
                    // session company's trade name; the exported PDF path is the only attachment.
                    atributos.Assunto = string.Format("INVENTÁRIO Dia: {0} Empresa: {1}", DateTime.Now, Sessao.Current.Acesso.Empresa.NomeFantasia);
                    atributos.Anexos = new List<string>() { InventarioReport.PathExportar };
                    PantherTabs.Instancia.AbrirAba(typeof(Email_Window), "Enviar Email - Inventário", atributos);
                }
            }
        }

        #endregion

        #region [ Excel ]
        /// <summary>
        /// Exports only checked rows, in ItemsSource order. The list goes into the view model's Tag
        /// before the command runs, because the command is given only the file name.
        /// </summary>
        private void BtnExcel_Click(object sender, RoutedEventArgs e)
        {
            if (GradeResultado.ItemsSource == null) return;

            List<ClasseSource> itemsSelecionados = (GradeResultado.ItemsSource as List<ClasseSource>).Where(x => x.Checado).ToList();

            if (!itemsSelecionados.Any()) return;

            string nomeDoArquivo = FuncoesDesktop.SalvarArquivo("xlsx");

            if (Funcoes.IsNull(nomeDoArquivo)) return;

            Inventario_ViewModel contexto = (Inventario_ViewModel)DataContext;
            contexto.Tag = ClasseSource.GetContent<Inventario>(itemsSelecionados);
            contexto.ExportarExcelCommand.Execute(nomeDoArquivo);
        }

        #endregion

        #region [ Botão Unidades ]

        /// <summary>
        /// Opens the units popup and builds one entry per distinct unit id among all loaded
        /// inventories, checked or not; GroupBy followed by Key gives each id once. Each unit is
        /// loaded through its own short-lived Conexao.
        /// </summary>
        private void TextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Inventario_ViewModel contexto = (Inventario_ViewModel)DataContext;
            if (contexto.IsBusy) return;
            if (GradeResultado.ItemsSource == null) return;

            PanelUnidades.IsOpen = true;

            List<UnidadeMedida> unidades = new List<UnidadeMedida>();
            var ids = contexto.Inventarios.GroupBy(x => x.Produto.UnidadeMedida.Id).Select(x => x.Key).ToList();
            foreach (int id in ids)
            {
                using (Conexao conexao = new Conexao())
                {
                    unidades.Add(new UnidadeMedidaDal(conexao).Carregar(id));
                }
            }

            contexto.Unidades = unidades;

            foreach (var grupo in contexto.Unidades)
            {
                // Adds up Quantidade for each unit. For example, inventories with unit 1 and
                // quantities 3 and 2, and one with unit 2 and quantity 5, give ids [1, 2] and
                // proxy totals 5 and 5.
                grupo.QuantidadeProxy = contexto.Inventarios.FindAll(x => x.Produto.UnidadeMedida.Id == grupo.Id).Sum(x => x.Quantidade);
            }
        }

        #endregion
    }
}
