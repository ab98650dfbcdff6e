/*
 * Code-behind for a WPF window that lists stock movements, filters them and prints or exports the
 * rows the user has checked. On initialization it makes an EstoqueMovimentacao_ViewModel the
 * DataContext and subscribes to its DepoisExecutarComando event. After a successful
 * PesquisarCommand, that handler wraps the movements in ClasseSource rows and binds them to
 * GradeResultado. Filter fields are filled from modal lookup windows, which return their choice
 * through Tag, and are cleared with Delete. The print and Excel handlers read the ClasseSource
 * rows whose Checado flag is set.
 */
using MaterialDesignThemes.Wpf;
using Lorlaren.Business;
using Lorlaren.Core.Model;
using Lorlaren.Reports.ReportClass;
using Lorlaren.Tools;
using Lorlaren.UI.Desktop.Shared;
using Lorlaren.UI.ViewModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using static Lorlaren.UI.Desktop.Window.Email_Window;

namespace Lorlaren.UI.Desktop.Window
{
    public partial class EstoqueMovimentacaoListagem_Window : MahApps.Metro.Controls.MetroWindow, IPantherWindow
    {
        public EstoqueMovimentacaoListagem_Window() => InitializeComponent();

        public void OnInitialized(object sender, RoutedEventArgs e)
        {
            // Every handler below casts DataContext to this view model, so the window depends on
            // it staying this type.
            DataContext = new EstoqueMovimentacao_ViewModel();

            (DataContext as EstoqueMovimentacao_ViewModel).DepoisExecutarComando += DepoisExecutarComando;

            // The filter panel starts collapsed with the Plus icon, which matches the state
            // BtnMaisMenosFiltros_Click expects when it first toggles.
            PanelMaisFiltros.Visibility = Visibility.Collapsed;
            ImageMaisMenosFiltros.Kind = PackIconKind.Plus;

            // Index 0 is the option that ComboBox_SelectionChanged maps to the SaldoP1/SaldoP2
            // pair.
            CmbSaldo.SelectedIndex = 0;
        }

        public void PantherPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Handled ends up false on every path, so the key keeps routing even after Escape has
            // started the exit.
            e.Handled = true;

            if (e.Key == Key.Escape)
            {
                BtnSair_Click(sender, e);
            }

            e.Handled = false;
        }

        public void AoFecharUmaAba(object sender, EventArgs e) { }
        /// <summary>
        /// BtnSair_Click tests this with Funcoes.IsNull to choose between closing the window and
        /// closing its tab.
        /// </summary>
        public string AbaUuid { get; set; }
        public List<string> AbasAguardando { get; set; }

        #region [ DelegateCommands ]

        /// <summary>
        /// The sender is the view model that ran the command. A cancelled command does nothing, and
        /// a failed one shows RespostaComando. Only PesquisarCommand refreshes the grid.
        /// </summary>
        private void DepoisExecutarComando(object sender, EventArgs e)
        {
            EstoqueMovimentacao_ViewModel contexto = (EstoqueMovimentacao_ViewModel)sender;

            if (contexto.ComandoCancelado)
                return;

            if (!contexto.Sucesso)
            {
                LorlarenMessageBox.LorlarenBox.Show(contexto.RespostaComando, "Ação não executada", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            if (contexto.ComandoExecutado == contexto.PesquisarCommand)
            {
                // This replaces ItemsSource with a new List of ClasseSource wrappers.
                // CheckBox_Checked and BtnExcel_Click cast ItemsSource back to List<ClasseSource>,
                // so it must keep that type.
                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background,
                                                      new Action(() => GradeResultado.ItemsSource = ClasseSource.GetSource<EstoqueMovimentacao>(contexto.Movimentacoes, false)));
            }
        }

        #endregion

        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            EstoqueMovimentacao_ViewModel contexto = (EstoqueMovimentacao_ViewModel)this.DataContext;

            // F3, Delete and Ctrl+Enter are consumed here. Any other key reaches the final line,
            // which sets Handled back to false.
            e.Handled = true;

            if (e.Key == Key.F3)
            {
                // F3 reuses the lookup logic, which identifies the filter by the sender being one
                // of the text boxes.
                Button_Click(sender, e);
                return;
            }
            else if (e.Key == Key.Delete)
            {
                // CmbEmpresa also routes through this handler, so Delete clears the company filter
                // as well as the three lookup filters.
                if (sender == TxtUsuario)
                    contexto.FiltroUsuario = null;
                else if (sender == TxtDeposito)
                    contexto.FiltroDeposito = null;
                else if (sender == TxtProduto)
                    contexto.FiltroProduto = null;
                else if (sender == CmbEmpresa)
                    contexto.FiltroEmpresa = null;

                return;
            }
            else if (e.Key == Key.Enter && e.KeyboardDevice.Modifiers == ModifierKeys.Control && GradeResultado.Items.Count > 0)
            {
                // With nothing selected, SelectedIndex would be -1 and Items[-1] below would
                // throw. Selecting the first row avoids that, and the Count > 0 guard makes
                // Items[0] valid.
                if (GradeResultado.SelectedItem == null)
                    GradeResultado.SelectedItem = GradeResultado.Items[0];

                GradeResultado.Focus();
                GradeResultado.CurrentCell = new DataGridCellInfo(GradeResultado.Items[GradeResultado.SelectedIndex], GradeResultado.Columns[0]);

                GradeResultado.BeginEdit();
                GradeResultado.CommitEdit();
                return;
            }

            e.Handled = false;
        }

        /// <summary>
        /// Each lookup window is opened modally, so ShowDialog blocks until the window closes. A
        /// non-null Tag holds the chosen entity. A null Tag, as after closing without a choice,
        /// leaves the current filter unchanged.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (sender == TxtUsuario || sender == BtnUsuario)
            {
                EstoqueMovimentacao_ViewModel contexto = (EstoqueMovimentacao_ViewModel)this.DataContext;

                UsuarioListagem_Window window = new UsuarioListagem_Window();
                window.ShowDialog();

                if (window.Tag != null)
                    contexto.FiltroUsuario = (Usuario)window.Tag;
            }
            else if (sender == TxtDeposito || sender == BtnDeposito)
            {
                EstoqueMovimentacao_ViewModel contexto = (EstoqueMovimentacao_ViewModel)this.DataContext;

                DepositoListagem_Window window = new DepositoListagem_Window();
                window.ShowDialog();

                if (window.Tag != null)
                    contexto.FiltroDeposito = (Deposito)window.Tag;
            }
            else if (sender == TxtProduto || sender == BtnProduto)
            {
                EstoqueMovimentacao_ViewModel contexto = (EstoqueMovimentacao_ViewModel)this.DataContext;

                ProdutoListagem_Window window = new ProdutoListagem_Window();
                window.ShowDialog();

                if (window.Tag != null)
                    contexto.FiltroProduto = (Produto)window.Tag;
            }
        }

        private void BtnMaisMenosFiltros_Click(object sender, RoutedEventArgs e)
        {
            PanelMaisFiltros.Visibility = PanelMaisFiltros.IsVisible ? Visibility.Collapsed : Visibility.Visible;

            // Icon and label follow the state just set: Minus and "Menos Filtros" while the panel
            // is shown, Plus and "Mais Filtros" while it is hidden.
            ImageMaisMenosFiltros.Kind = PanelMaisFiltros.IsVisible ? PackIconKind.Minus : PackIconKind.Plus;
            TextMaisMenosFiltros.Text = PanelMaisFiltros.IsVisible ? "Menos Filtros" : "Mais Filtros";
        }

        /// <summary>
        /// Applies the sender check box's state to the Checado flag of every row in the grid. It
        /// does nothing before the first search, because ItemsSource is still null then.
        /// </summary>
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            if (this.DataContext is EstoqueMovimentacao_ViewModel)
            {
                if (this.GradeResultado.ItemsSource == null)
                    return;

                (this.GradeResultado.ItemsSource as List<ClasseSource>).ForEach(f => f.Checado = (sender as CheckBox).IsChecked.Value);
            }
        }

        #region [ ButtonClick ]

        private void BtnSair_Click(object sender, RoutedEventArgs e)
        {
            // Tag is cleared so that a caller reading Tag, the way Button_Click reads the lookup
            // windows, sees no selection.
            this.Tag = null;
            if (Funcoes.IsNull(this.AbaUuid))
                this.Close();
            else
                PantherTabs.Instancia.FecharAba(this.AbaUuid);
        }

        #endregion

        private void GradeResultado_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            EstoqueMovimentacao_ViewModel contexto = (EstoqueMovimentacao_ViewModel)this.DataContext;
            // Resetting first means MovimentacaoSelecionada is null whenever no row is selected.
            contexto.MovimentacaoSelecionada = null;

            if (GradeResultado.SelectedItem == null)
                return;

            contexto.MovimentacaoSelecionada = (EstoqueMovimentacao)((ClasseSource)GradeResultado.SelectedItem).Content;
        }

        private void GradeResultado_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            EstoqueMovimentacao_ViewModel contexto = (EstoqueMovimentacao_ViewModel)this.DataContext;
            // The handler continues only when the selected movement has Id greater than 1. No
            // selection, Id 0 or Id 1 returns early, while Id 5 goes on to reassign from the
            // selected row.
            if (!(contexto.MovimentacaoSelecionada?.Id > 1))
                return;

            contexto.MovimentacaoSelecionada = (EstoqueMovimentacao)((ClasseSource)GradeResultado.SelectedItem).Content;
        }

        private void GradeResultado_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Space flips the Checado flag of the selected row. Handled is not set, so the key
            // continues to the grid.
            if (sender == GradeResultado && e.Key == Key.Space && GradeResultado.SelectedItem != null && GradeResultado.SelectedItem is ClasseSource)
                (GradeResultado.SelectedItem as ClasseSource).Checado = !(GradeResultado.SelectedItem as ClasseSource).Checado;
        }

        private void BtnImprimir_Click(object sender, RoutedEventArgs e)
        {
            if (GradeResultado.ItemsSource == null)
                return;

            EstoqueMovimentacao_ViewModel contexto = this.DataContext as EstoqueMovimentacao_ViewModel;
            // The print is refused while the view model reports IsBusy.
            if (contexto.IsBusy)
                return;

            // Checked rows are taken from the grid's Items through GetItemsOrdenados, not from
            // ItemsSource, and are then unwrapped to EstoqueMovimentacao.
            List<EstoqueMovimentacao> estoque = ClasseSource.GetContent<EstoqueMovimentacao>(FuncoesDesktop.GetItemsOrdenados<ClasseSource>(GradeResultado.Items).Where<ClasseSource>(x => x.Checado));

            if (!estoque.Any())
            {
                LorlarenMessageBox.LorlarenBox.Show("Nenhum registro selecionado para impressão", "Comando não executado", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            using (EstoqueMovimentacaoRpt relatorio = new EstoqueMovimentacaoRpt())
            {
                // Each filter segment ends with " | ", and Trim removes only the trailing space.
                // With only Lote "A1" set, the result is "Período: … | Lote: A1 |".
                string parametros = string.Empty;
                parametros += string.Format("Período: {0:dd/MM/yyyy} a {1:dd/MM/yyyy} | ", contexto.FiltroDataI, contexto.FiltroDataF);

                if (contexto.FiltroEmpresa.HasValue)
                    parametros += string.Format("Empresa: {0} | ", contexto.FiltroEmpresa);
                // A null filter makes ?.Id > 0 false, so unset lookups add nothing to the summary.
                if (contexto.FiltroUsuario?.Id > 0)
                    parametros += "Usuário: " + contexto.FiltroUsuario.Nome + " | ";
                if (contexto.FiltroDeposito?.Id > 0)
                    parametros += "Depósito: " + contexto.FiltroDeposito.Nome + " | ";
                if (contexto.FiltroProduto?.Id > 0)
                    parametros += "Produto: " + contexto.FiltroProduto.Nome + " | ";
                if (Funcoes.IsNotNull(contexto.FiltroLote))
                    parametros += "Lote: " + contexto.FiltroLote + " | ";
                if (Funcoes.IsNotNull(contexto.FiltroOrigem))
                    parametros += "Origem: " + contexto.FiltroOrigem + " | ";
                if (contexto.FiltroId1.HasValue)
                    parametros += string.Format("Filtro ID 1: {0} | ", contexto.FiltroId1);
                if (contexto.FiltroId2.HasValue)
                    parametros += string.Format("Filtro ID 2: {0} | ", contexto.FiltroId2);

                relatorio.SetarParametro("Filtros", parametros.Trim());
                relatorio.SetarParametro("Titulo", "Movimentação de Estoque - " + DateTime.Now.ToString("dd/MM/yyyy"));

                // Nenhuma aborts before any file path is requested or any report is produced.
                AcaoRelatorio acao = FuncoesDesktop.GetAcaoRelatorio();
                if (acao == AcaoRelatorio.Nenhuma)
                    return;

                // PDF export asks the user for a path, and email gets a generated PDF path. Only
                // the PDF case aborts when that path is empty, as when the save dialog is
                // cancelled.
                if (acao == AcaoRelatorio.ExportarPdf)
                    relatorio.PathExportar = FuncoesDesktop.SalvarArquivo("PDF");
                else if (acao == AcaoRelatorio.EnviarEmail)
                    relatorio.PathExportar = FuncoesDesktop.GetNovoPathPdfEmail("Movimentação de Estoque");
                if (acao == AcaoRelatorio.ExportarPdf && Funcoes.IsNull(relatorio.PathExportar)) return;

                // Acao has to be set before ImprimirMovimentacoes so the report knows which output
                // to produce.
                relatorio.Acao = acao;
                relatorio.ImprimirMovimentacoes(estoque);

                if (relatorio.Acao == AcaoRelatorio.Visualizar)
                {
                    // The viewer tab is given PathPrepared. Returning inside the using block still
                    // disposes the report.
                    PantherTabs.Instancia.AbrirAba(typeof(VisualizadorRelatorio_Window), "Movimentação de Estoque - Relatório", relatorio.PathPrepared);
                    return;
                }
                else if (acao == AcaoRelatorio.EnviarEmail)
                {
                    // The exported PDF is attached to an email tab whose subject holds the current
                    // date-time and the session company's NomeFantasia.
                    AtributosEnvioEmail atributos = new AtributosEnvioEmail();
                    atributos.Assunto = string.Format("Movimentação de Estoque Dia: {0} Empresa: {1}", DateTime.Now, Sessao.Current.Acesso.Empresa.NomeFantasia);
                    atributos.Anexos = new List<string> { relatorio.PathExportar };

                    PantherTabs.Instancia.AbrirAba(typeof(Email_Window), "Enviar Email - Movimentação de Estoque", atributos);
                }
            }
        }

        private void BtnExcel_Click(object sender, RoutedEventArgs e)
        {
            EstoqueMovimentacao_ViewModel contexto = (EstoqueMovimentacao_ViewModel)this.DataContext;

            if (GradeResultado.ItemsSource == null)
                return;

            // Unlike printing, this reads the checked rows in ItemsSource order. It returns
            // without a message when no row is checked or the save dialog is cancelled.
            List<ClasseSource> resultado = ((List<ClasseSource>)GradeResultado.ItemsSource).Where(x => x.Checado).ToList();
            if (!resultado.Any())
                return;

            string pathArquivo = FuncoesDesktop.SalvarArquivo("xlsx");
            if (Funcoes.IsNull(pathArquivo))
                return;

            // The records travel to the command through contexto.Tag, so Tag must be set before
            // Execute. The file path is passed as the command parameter.
            contexto.Tag = ClasseSource.GetContent<EstoqueMovimentacao>(resultado);
            contexto.ExportarExcelCommand.Execute(pathArquivo);
        }

        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Index -1, meaning no selection, is ignored so the current columns stay visible.
            if (CmbSaldo.SelectedIndex == -1) return;

            // Each index shows one column pair and hides the others: 0 shows P1/P2, 1 shows D1/D2
            // and 2 shows E1/E2. Any other index hides all six.
            SaldoP1.Visibility = CmbSaldo.SelectedIndex == 0 ? Visibility.Visible : Visibility.Collapsed;
            SaldoP2.Visibility = CmbSaldo.SelectedIndex == 0 ? Visibility.Visible : Visibility.Collapsed;
            SaldoD1.Visibility = CmbSaldo.SelectedIndex == 1 ? Visibility.Visible : Visibility.Collapsed;
            SaldoD2.Visibility = CmbSaldo.SelectedIndex == 1 ? Visibility.Visible : Visibility.Collapsed;
            SaldoE1.Visibility = CmbSaldo.SelectedIndex == 2 ? Visibility.Visible : Visibility.Collapsed;
            SaldoE2.Visibility = CmbSaldo.SelectedIndex == 2 ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
