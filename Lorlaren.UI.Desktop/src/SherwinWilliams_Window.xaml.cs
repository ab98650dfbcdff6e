/*
 * Searches a paint colour catalogue or its products through SherwinWilliams_ViewModel. TipoBusca
 * decides which command a search runs and which filters and grid columns are shown, so it must be
 * set before OnInitialized. AbaUuid switches between tab mode, where text-file import is offered,
 * and picker mode, where F6, double-click or Select returns the chosen item through Tag. In
 * catalogue mode OnInitialized loads the base and packaging lists off the UI thread before filling
 * the combo boxes. Import goes through the view model's command events: AntesExecutarComando
 * gathers the file and brand first and can cancel the command.
 */
using MahApps.Metro.Controls;
using Lorlaren.Tools;
using Lorlaren.UI.Desktop.Shared;
using Lorlaren.UI.ViewModel;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace Lorlaren.UI.Desktop.Window
{
    /// <summary>
    /// Lógica interna para SherwinWilliams_Window.xaml
    /// </summary>
    public partial class SherwinWilliams_Window : MetroWindow, IPantherWindow
    {
        /// <summary>
        /// Catalogo searches with base and packaging filters and shows the colour columns; Produto
        /// hides them and runs the product listing.
        /// </summary>
        public enum TipoBuscaSherwinWilliams
        {
            Catalogo,
            Produto
        }
        public TipoBuscaSherwinWilliams TipoBusca { get; set; }
        public SherwinWilliams_Window()
        {
            InitializeComponent();
        }
        public async void OnInitialized(object sender, RoutedEventArgs e)
        {
            // Import is offered only in tab mode, and Select and Exit only in picker mode.
            BtnImportarTxt.Visibility = AbaUuid.IsNotNull() ? Visibility.Visible : Visibility.Collapsed;
            BtnSelecionar.Visibility = AbaUuid.IsNull() ? Visibility.Visible : Visibility.Collapsed;
            BtnSair.Visibility = AbaUuid.IsNull() ? Visibility.Visible : Visibility.Collapsed;
            SherwinWilliams_ViewModel contexto = new();
            DataContext = contexto;
            contexto.AntesExecutarComando += AntesExecutarComando;
            contexto.DepoisExecutarComando += DepoisExecutarComando;
            PanelCatalogo.Visibility = TipoBusca == TipoBuscaSherwinWilliams.Catalogo ? Visibility.Visible : Visibility.Collapsed;
            if (TipoBusca == TipoBuscaSherwinWilliams.Catalogo)
            {
                List<string> bases = new();
                List<string> embalagens = new();
                // Both lists start empty, and whatever a failed load leaves is still assigned in
                // finally. For example, if ListarEmbalagensStr throws, the combos get the loaded
                // bases and an empty packaging list.
                try
                {
                    contexto.IsBusy = true;
                    await Task.Run(() =>
                    {
                        using Core.Dal.Conexao conn = new();
                        bases = new Core.Dal.SherwinWilliamsDal(conn).ListarBasesStr();
                        embalagens = new Core.Dal.SherwinWilliamsDal(conn).ListarEmbalagensStr();
                    });

                }
                catch (System.Exception ex)
                {
                    Tools.Funcoes.GravarLog(ex);
                    LorlarenMessageBox.LorlarenBox.Show(ex.Message, "Falha ao carregar embalagens e bases", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                finally
                {
                    // IsBusy is cleared whether or not the load failed.
                    contexto.IsBusy = false;
                    CmbBase.ItemsSource = bases;
                    CmbEmbalagem.ItemsSource = embalagens;
                }
            }
            // These columns apply only to catalogue rows.
            DtgiCodCor.Visibility = TipoBusca == TipoBuscaSherwinWilliams.Catalogo ? Visibility.Visible : Visibility.Collapsed;
            DtgiNomeCor.Visibility = TipoBusca == TipoBuscaSherwinWilliams.Catalogo ? Visibility.Visible : Visibility.Collapsed;
            DtgiBase.Visibility = TipoBusca == TipoBuscaSherwinWilliams.Catalogo ? Visibility.Visible : Visibility.Collapsed;
            DtgiEmbalagem.Visibility = TipoBusca == TipoBuscaSherwinWilliams.Catalogo ? Visibility.Visible : Visibility.Collapsed;
            // Runs after the awaited load above, so focus reaches the text box once the combos are
            // filled.
            FuncoesDesktop.SetarFoco(TxtProdutoBase);
        }
        public void PantherPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // The key is marked handled up front and reset at the end when no key matched. F6 and
            // Escape act only while their buttons are visible and enabled, so in tab mode they
            // pass through.
            e.Handled = true;
            if (e.Key == Key.F6 && BtnSelecionar.IsVisible && BtnSelecionar.IsEnabled)
            {
                BtnSelecionar_Click(sender, e);
            }
            else if (e.Key == Key.Escape && BtnSair.IsVisible && BtnSair.IsEnabled)
            {
                BtnSair_Click(sender, e);
            }
            else e.Handled = false;
        }

        public void AoFecharUmaAba(object sender, System.EventArgs e)
        {
        }

        public string AbaUuid { get; set; }
        public List<string> AbasAguardando { get; set; }

        private void AntesExecutarComando(object sender, System.EventArgs e)
        {
            SherwinWilliams_ViewModel contexto = (SherwinWilliams_ViewModel)sender;
            // Only the import command needs input from the user; other commands run untouched.
            if (contexto.ComandoExecutado == contexto.ImportarTxtCommand)
            {
                contexto.CaminhoArquivo = FuncoesDesktop.SelecionarArquivo("Aquivo da máquina de tinta", new[] { "txt", "csv" });
                // A missing path or a file that does not exist cancels the command, and
                // DepoisExecutarComando then ignores it.
                if (contexto.CaminhoArquivo.IsNull() || !System.IO.File.Exists(contexto.CaminhoArquivo))
                {
                    contexto.ComandoCancelado = true;
                    return;
                }
                // Yes marks the file as Sherwin-Williams; any other answer marks it as Maestria.
                if (LorlarenMessageBox.LorlarenBox.Show("O .txt importado é da Sherwin-Williams?", "Atenção", 
                    MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
                     contexto.MarcaTinta = Core.Model.MarcaTinta.SherwinWilliams;
                else contexto.MarcaTinta = Core.Model.MarcaTinta.Maestria;
                // The view model receives a list holding just the one chosen file.
                contexto.Arquivos = new() { contexto.CaminhoArquivo };
            }
        }

        private void DepoisExecutarComando(object sender, System.EventArgs e)
        {
            SherwinWilliams_ViewModel contexto = (SherwinWilliams_ViewModel)sender;
            if (contexto.ComandoCancelado) return;
            // Only failures produce a message; success shows nothing here.
            if (!contexto.Sucesso)
            {
                LorlarenMessageBox.LorlarenBox.Show(contexto.RespostaComando, "Processo não executado", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
        }

        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = true;
            // Ctrl+Enter is tested before plain Enter so it is not caught as a search; with an
            // empty grid it falls through to the plain Enter branch and searches instead.
            if (e.Key == Key.Enter && e.KeyboardDevice.Modifiers == ModifierKeys.Control && GradeResultado.Items.Count > 0)
            {
                // With no row selected the first row is used. The current cell is then set on the
                // first column of that row, and edit mode is entered and committed at once.
                GradeResultado.SelectedItem ??= GradeResultado.Items[0];
                GradeResultado.Focus();
                GradeResultado.CurrentCell = new(GradeResultado.Items[GradeResultado.SelectedIndex], GradeResultado.Columns[0]);
                GradeResultado.BeginEdit();
                GradeResultado.CommitEdit();
            }
            else if (e.Key == Key.Enter) BtnPesquisar_Click(sender, e);
            else if (e.Key == Key.Delete)
            {
                // Delete clears the selection only when the sender is a ComboBox.
                if (sender is System.Windows.Controls.ComboBox) (sender as System.Windows.Controls.ComboBox).SelectedItem = null;
            }
            else e.Handled = false;
        }
        private void BtnPesquisar_Click(object sender, RoutedEventArgs e)
        {
            SherwinWilliams_ViewModel contexto = (SherwinWilliams_ViewModel)DataContext;
            // Each search type runs its own view model command with no parameter.
            if (TipoBusca == TipoBuscaSherwinWilliams.Catalogo) contexto.ListarCatalogoCommand.Execute(null);
            else if (TipoBusca == TipoBuscaSherwinWilliams.Produto) contexto.ListarProdutosCommand.Execute(null);
        }
        private void DataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Double-click selects only in picker mode and only while Select is enabled.
            if (BtnSelecionar.IsEnabled && BtnSelecionar.IsVisible) BtnSelecionar_Click(sender, e);
        }
        private void BtnSelecionar_Click(object sender, RoutedEventArgs e)
        {
            Core.Model.SherwinWilliams item = (DataContext as SherwinWilliams_ViewModel).ItemSelecionado;
            if (item is null)
            {
                LorlarenMessageBox.LorlarenBox.Show("Selecione um registro para continuar", "Nenhum registro selecionada");
                return;
            }
            // The caller reads Tag after the window closes.
            Tag = item;
            Close();
        }

        private void BtnSair_Click(object sender, RoutedEventArgs e)
        {
            // A null Tag tells the caller the search ended without a choice.
            Tag = null;
            Close();
        }
    }
}
