/*
 * Lists NCM table records in a MahApps window and lets the user search them by name or by number,
 * or import a CSV file. OnInitialized creates the view model, hooks its before- and after-command
 * events, and fills the filter combo with the enum values. Before each search,
 * AntesExecutarComando copies the typed text into the view model filter that matches the combo.
 * After any command, DepoisExecutarComando reports a failure. Without a tab id the window acts as
 * a picker: Selecionar, F6 or a double-click put the chosen row in Tag and close it, while Sair or
 * Esc close it with a null Tag.
 */
using MahApps.Metro.Controls;
using Lorlaren.Business;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using Lorlaren.UI.Desktop.Shared;
using Lorlaren.UI.ViewModel;
using LorlarenMessageBox;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace Lorlaren.UI.Desktop.Window
{
    /// <summary>
    /// Lógica interna para TabelaNcmListagem_Window.xaml
    /// </summary>
    public partial class TabelaNcmListagem_Window : MahApps.Metro.Controls.MetroWindow, IPantherWindow
    {
        public TabelaNcmListagem_Window()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Values are compared as numbers in AntesExecutarComando, where 0 stands for Nome, so
        /// order and values must stay as they are.
        /// </summary>
        private enum TipoFiltroNcm
        {
            Nome = 0,

            [Description("Número")]
            Numero = 1,
        }

        public new void OnInitialized(Object sender, System.Windows.RoutedEventArgs e)
        {
            // Only selecting and exiting depend on the tab id; importing is always shown.
            BtnSelecionar.Visibility = Funcoes.IsNull(AbaUuid) ? Visibility.Visible : Visibility.Collapsed;
            BtnSair.Visibility = Funcoes.IsNull(AbaUuid) ? Visibility.Visible : Visibility.Collapsed;

            // The handlers are attached before any command can run, so every search passes through
            // the filter copy in AntesExecutarComando.
            this.DataContext = new TabelaNcm_ViewModel();
            (this.DataContext as TabelaNcm_ViewModel).AntesExecutarComando += AntesExecutarComando;
            (this.DataContext as TabelaNcm_ViewModel).DepoisExecutarComando += DepoisExecutarComando;

            AbasAguardando = new List<String>();
            // The handler removes itself when this window's own tab closes, so a closed window
            // stops receiving tab events.
            PantherTabs.Instancia.AoFecharUmaAba += AoFecharUmaAba;

            // A default item is set so that SelectedItem is never null when AntesExecutarComando
            // unboxes it to the enum.
            CmbPesquisa.ItemsSource = Enum.GetValues(typeof(TabelaNcmListagem_Window.TipoFiltroNcm)).Cast<TabelaNcmListagem_Window.TipoFiltroNcm>();
            CmbPesquisa.SelectedItem = TabelaNcmListagem_Window.TipoFiltroNcm.Nome;

            FuncoesDesktop.SetarFoco(TxtValor);
        }

        public void PantherPreviewKeyDown(Object sender, KeyEventArgs e)
        {
            e.Handled = true;
            // Only F6 and Esc are handled, and each acts only while its button is visible and
            // enabled, which means only in picker mode.
            if (e.Key == Key.F6)
            {
                if (BtnSelecionar.IsEnabled && BtnSelecionar.IsVisible)
                    BtnSelecionar_Click(BtnSair, e);
            }
            else if (e.Key == Key.Escape)
            {
                if (BtnSair.IsEnabled && BtnSair.IsVisible)
                    BtnSair_Click(BtnSair, e);
            }
            else
            {
                e.Handled = false;
            }
        }

        #region AutoAbas

        public String AbaUuid { get; set; }

        public List<String> AbasAguardando { get; set; }

        public void AoFecharUmaAba(Object sender, EventArgs e)
        {
            // Closing any other tab is ignored here, because this window opens no tabs whose
            // closing should refresh the list.
            if ((e as PantherEventArgs).Texto == AbaUuid)
                PantherTabs.Instancia.AoFecharUmaAba -= AoFecharUmaAba;
        }

        #endregion AutoAbas

        #region ViewModelListagem

        private void AntesExecutarComando(Object sender, EventArgs e)
        {
            TabelaNcm_ViewModel viewModel = (TabelaNcm_ViewModel)sender;
            // Other commands, such as the import, run without this pre-processing.
            if (viewModel.ComandoExecutado == viewModel.PesquisarCommand)
            {
                // Invoke is synchronous, so both filters are set before the search runs. Exactly
                // one of them gets the typed text and the other is null.
                System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                {
                    (sender as TabelaNcm_ViewModel).NumeroBusca = (TabelaNcmListagem_Window.TipoFiltroNcm)CmbPesquisa.SelectedItem == TipoFiltroNcm.Numero ? TxtValor.Text : null;
                    (sender as TabelaNcm_ViewModel).NomeBusca = ((Int32)(TabelaNcmListagem_Window.TipoFiltroNcm)CmbPesquisa.SelectedItem) == (Int32)TipoFiltroNcm.Nome ? TxtValor.Text : null;
                }));
            }
        }

        private void DepoisExecutarComando(Object sender, EventArgs e)
        {
            TabelaNcm_ViewModel viewModel = (TabelaNcm_ViewModel)sender;
            // A cancelled command shows no message.
            if (viewModel.ComandoCancelado)
                return;

            // This covers every command, the import included, and shows the view model's own
            // response text.
            if (!viewModel.Sucesso)
            {
                LorlarenBox.Show(viewModel.RespostaComando, "Processo não executado", MessageBoxButton.OK, MessageBoxImage.Exclamation, null);
            }
        }

        #endregion ViewModelListagem

        #region Events

        private void BtnImportarTabela_Click(Object sender, RoutedEventArgs e)
        {
            // Only files with the csv extension are offered in the dialog.
            String caminhoArquivo = FuncoesDesktop.SelecionarArquivo("Arquivo CSV", new String[] { "csv" });
            // A null or empty path means the file dialog was cancelled.
            if (Funcoes.IsNull(caminhoArquivo))
                return;

            (this.DataContext as TabelaNcm_ViewModel).ImportarTabelaCommand.Execute(caminhoArquivo);
        }

        private void DataGrid_MouseDoubleClick(Object sender, MouseButtonEventArgs e)
        {
            // Outside picker mode a double-click does nothing.
            if (BtnSelecionar.IsEnabled && BtnSelecionar.IsVisible)
            {
                BtnSelecionar_Click(sender, e);
                return;
            }
        }

        private void BtnSelecionar_Click(Object sender, RoutedEventArgs e)
        {
            TabelaNcm tabelaSelecionada = (this.DataContext as TabelaNcm_ViewModel).TabelaSelecionada;
            // Only a null selection is refused here; no Id is checked.
            if (tabelaSelecionada == null)
            {
                LorlarenBox.Show("Selecione um registro para continuar", "Nenhum registro selecionada", MessageBoxButton.OK, MessageBoxImage.Exclamation, null);
                return;
            }

            // The caller reads the chosen row from Tag once the window has closed.
            this.Tag = tabelaSelecionada;
            this.Close();
        }

        private void BtnSair_Click(Object sender, RoutedEventArgs e)
        {
            // A null Tag tells the caller that nothing was chosen.
            this.Tag = null;
            this.Close();
        }

        private void TxtValor_KeyDown(Object sender, KeyEventArgs e)
        {
            // Ctrl+Enter moves focus into the results, selecting the first row if none is
            // selected. Plain Enter runs the search.
            if (e.Key == Key.Enter && e.KeyboardDevice.Modifiers == ModifierKeys.Control)
            {
                if (GradeResultado.Items.Count > 0)
                {
                    if (GradeResultado.SelectedItem == null)
                    {
                        GradeResultado.SelectedItem = GradeResultado.Items[0];
                    }
                    GradeResultado.Focus();
                    // The current cell is built from SelectedIndex after the selection is set, so
                    // keyboard focus lands on the first column of the selected row.
                    GradeResultado.CurrentCell = new DataGridCellInfo(GradeResultado.Items[GradeResultado.SelectedIndex], GradeResultado.Columns[0]);
                    GradeResultado.BeginEdit();
                    GradeResultado.CommitEdit();
                    // The key is marked handled only when focus actually moved, so Ctrl+Enter on
                    // an empty grid passes on unhandled.
                    e.Handled = true;
                }
            }
        }

        #endregion Events
    }
}
