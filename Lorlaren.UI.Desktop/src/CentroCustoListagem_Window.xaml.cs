/*
 * Lists cost centers through CentroCusto_ViewModel in one of two modes, chosen by whether AbaUuid
 * is set. Inside a tab it shows create, edit and delete buttons and opens
 * CentroCustoCadastro_Window tabs. As a dialog it shows select and exit buttons and hands the
 * picked CentroCusto back through Tag. OnInitialized wires the view model's before and after
 * command hooks and the tab-close event, then searches at once when TextoPesquisa is set. The
 * hooks save the selected Id before each search and reselect it afterwards, so refreshes keep the
 * user's row, and tabs opened here are tracked so that closing them triggers a refresh.
 */
using MahApps.Metro.Controls;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using Lorlaren.UI.Desktop.Shared;
using Lorlaren.UI.ViewModel;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Lorlaren.UI.Desktop.Window
{
    public partial class CentroCustoListagem_Window : MetroWindow, IPantherWindow
    {
        /// <summary>
        /// Id of the row that was selected when the last search started; -1 means there was none,
        /// and the after-search hook then falls back to the first row.
        /// </summary>
        private int _CentroCustoId = -1;

        #region Construtores

        public CentroCustoListagem_Window()
        {
            InitializeComponent();
        }

        #endregion

        #region Propriedades

        /// <summary>
        /// Set by callers before the window is shown; OnInitialized copies it into ParametroBusca
        /// and runs a search when Funcoes.IsNull reports it as not empty.
        /// </summary>
        public string TextoPesquisa { get; set; }

        #endregion

        #region Eventos da Window

        public void OnInitialized(object sender, RoutedEventArgs e)
        {
            // A set AbaUuid means the window is hosted in a tab and gets the maintenance buttons;
            // without it the window is a picker dialog and only Selecionar and Sair appear, so the
            // two groups are never visible together.
            this.BtnCadastrar.Visibility = !Funcoes.IsNull(this.AbaUuid) ? Visibility.Visible : Visibility.Collapsed;
            this.BtnAlterar.Visibility = !Funcoes.IsNull(this.AbaUuid) ? Visibility.Visible : Visibility.Collapsed;
            this.BtnExcluir.Visibility = !Funcoes.IsNull(this.AbaUuid) ? Visibility.Visible : Visibility.Collapsed;
            this.BtnSelecionar.Visibility = Funcoes.IsNull(this.AbaUuid) ? Visibility.Visible : Visibility.Collapsed;
            this.BtnSair.Visibility = Funcoes.IsNull(this.AbaUuid) ? Visibility.Visible : Visibility.Collapsed;

            // With view permission but no edit permission, Alterar is relabelled Visualizar with a
            // search icon, yet it still runs the same handler and opens the cadastro tab.
            if (Business.Sessao.Current.PermiteAcesso(Business.NivelAcessoBll.NivCentroCustoAlterar) == false && Business.Sessao.Current.PermiteAcesso(Business.NivelAcessoBll.NivCentroCustoVisualizar) == true)
            {
                this.BtnAlterar_Icone.Kind = MaterialDesignThemes.Wpf.PackIconKind.DocumentSearch;
                this.BtnAlterar_Texto.Text = "Visualizar";
            }

            // The hooks are attached before the search below so that the first search also goes
            // through the selection save and restore.
            this.DataContext = new CentroCusto_ViewModel();
            (this.DataContext as CentroCusto_ViewModel).AntesExecutarComando += this.AntesExecutarComando;
            (this.DataContext as CentroCusto_ViewModel).DepoisExecutarComando += this.DepoisExecutarComando;

            // Must exist before BtnCadastrar_Click adds to it, so it is created here, ahead of any
            // tab opened from this window.
            this.AbasAguardando = new List<string>();
            PantherTabs.Instancia.AoFecharUmaAba += this.AoFecharUmaAba;

            (this.DataContext as CentroCusto_ViewModel).ParametroBusca = this.TextoPesquisa;
            if (Funcoes.IsNull(this.TextoPesquisa) == false)
            {
                (this.DataContext as CentroCusto_ViewModel).PesquisarCommand.Execute(null);
            }

            FuncoesDesktop.SetarFoco(this.TxtPesquisa);
        }

        /// <summary>
        /// F5 creates a record, F6 selects and Escape exits; any other key has Handled reset to
        /// false so it is processed normally.
        /// </summary>
        public void PantherPreviewKeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = true;

            if (e.Key == System.Windows.Input.Key.F5)
            {
                // BtnCadastrar_Click returns on its own when its button is hidden, so F5 does
                // nothing in picker mode.
                this.BtnCadastrar_Click(this.BtnCadastrar, e);
            }
            else if (e.Key == System.Windows.Input.Key.F6)
            {
                // F6 picks a row only in picker mode, where the select button is shown.
                if (this.BtnSelecionar.IsEnabled == true && this.BtnSelecionar.IsVisible == true)
                {
                    this.BtnSelecionar_Click(this.BtnSelecionar, e);
                }
            }
            else if (e.Key == System.Windows.Input.Key.Escape)
            {
                // In picker mode Escape closes with a null Tag, which callers read as no pick.
                // Inside a tab Sair is hidden, so Escape does nothing there.
                if (this.BtnSair.IsEnabled == true && this.BtnSair.IsVisible == true)
                {
                    this.BtnSair_Click(this.BtnSair, e);
                }
            }
            else
            {
                e.Handled = false;
            }
        }

        #endregion

        #region Eventos da Tabs

        public string AbaUuid { get; set; }

        public List<string> AbasAguardando { get; set; }
        /// <summary>
        /// Raised for every tab closed through PantherTabs; only uuids this window opened trigger a
        /// re-search, and each is then removed so it refreshes once.
        /// </summary>
        public void AoFecharUmaAba(object sender, System.EventArgs e)
        {
            string uuid = (e as Shared.PantherEventArgs).Texto;

            if (this.AbasAguardando.Contains(uuid))
            {
                (this.DataContext as CentroCusto_ViewModel).PesquisarCommand.Execute(null);
                this.AbasAguardando.Remove(uuid);

                FuncoesDesktop.SetarFoco(this.TxtPesquisa);
            }
        }

        #endregion

        #region Metodos dos comandos do ViewModel

        /// <summary>
        /// Runs before each view-model command and can veto it through ComandoCancelado. Excluir is
        /// cancelled with a warning when nothing is selected or the Id is 0, and otherwise proceeds
        /// only if the user answers Yes.
        /// </summary>
        private void AntesExecutarComando(object sender, System.EventArgs e)
        {
            CentroCusto_ViewModel viewmodel = (CentroCusto_ViewModel)sender;

            if (viewmodel.ComandoExecutado == viewmodel.ExcluirCommand)
            {
                if (viewmodel.CentroCustoSelecionado == null || viewmodel.CentroCustoSelecionado.Id == 0)
                {
                    LorlarenMessageBox.LorlarenBox.Show("Selecione um registro para continuar", "Nenhum registro selecionada", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    viewmodel.ComandoCancelado = true;
                }

                if (viewmodel.ComandoCancelado == false)
                {
                    // Answering No sets ComandoCancelado to true.
                    viewmodel.ComandoCancelado = (LorlarenMessageBox.LorlarenBox.Show("Você realmente deseja excluir este registro?", "Excluir", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes) ? false : true;
                }
            }
            else if (viewmodel.ComandoExecutado == viewmodel.PesquisarCommand)
            {
                // Example: with the row of Id 7 selected, _CentroCustoId becomes 7 and the
                // selection is cleared; after the search, DepoisExecutarComando finds Id 7 in the
                // new list and selects it again.
                this._CentroCustoId = -1;
                if (viewmodel.CentroCustoSelecionado?.Id > 0)
                {
                    this._CentroCustoId = viewmodel.CentroCustoSelecionado.Id;
                }

                viewmodel.CentroCustoSelecionado = null;
            }
        }

        /// <summary>
        /// Runs after each command; a cancelled command ends here without a message. A failed
        /// command shows RespostaComando and still falls through to the per-command handling below.
        /// </summary>
        private void DepoisExecutarComando(object sender, System.EventArgs e)
        {
            CentroCusto_ViewModel viewmodel = (CentroCusto_ViewModel)sender;

            if (viewmodel.ComandoCancelado == true) return;

            if (viewmodel.Sucesso == false)
            {
                LorlarenMessageBox.LorlarenBox.Show(viewmodel.RespostaComando, "Processo não executado", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }

            if (viewmodel.ComandoExecutado == viewmodel.ExcluirCommand)
            {
                if (viewmodel.ComandoCancelado == false)
                {
                    // After a delete, whether or not it succeeded, the list is searched again;
                    // that search passes through both hooks, so the previous selection is restored
                    // by Id if the row still exists.
                    viewmodel.PesquisarCommand.Execute(sender);
                }
            }
            else if (viewmodel.ComandoExecutado == viewmodel.PesquisarCommand)
            {
                if (this._CentroCustoId != -1)
                {
                    // Find returns null when the saved Id is gone, for example after that row was
                    // deleted, which leaves nothing selected instead of falling back to the first
                    // row.
                    viewmodel.CentroCustoSelecionado = viewmodel.CentrosCusto.Find((cid) => { return cid.Id == this._CentroCustoId; });
                }
                else if (viewmodel.CentrosCusto.Any())
                {
                    viewmodel.CentroCustoSelecionado = viewmodel.CentrosCusto.First();
                }
            }
        }

        #endregion

        #region Metodos de Apoio

        private void TxtPesquisa_KeyDown(object sender, KeyEventArgs e)
        {
            // Ctrl+Enter moves from the search box into the grid at the first row and first
            // column; it needs at least one row, because Items[0] and Columns[0] are read.
            if (sender == this.TxtPesquisa && e.KeyboardDevice.Modifiers == ModifierKeys.Control && e.Key == System.Windows.Input.Key.Return && this.GradeResultado.Items.Count > 0)
            {
                this.GradeResultado.Focus();
                this.GradeResultado.CurrentCell = new DataGridCellInfo(this.GradeResultado.Items[0], this.GradeResultado.Columns[0]);
                this.GradeResultado.BeginEdit();
                this.GradeResultado.CommitEdit();

                e.Handled = true;
            }
        }

        #endregion

        #region Eventos dos controles

        /// <summary>
        /// Shared by Cadastrar, Alterar and F5. When the sender is BtnAlterar, the selected
        /// CentroCusto is passed to the new tab; any other sender passes null, which opens the tab
        /// for a new record. The visibility guard makes this a no-op in picker mode.
        /// </summary>
        private void BtnCadastrar_Click(object sender, RoutedEventArgs e)
        {
            if (this.BtnCadastrar.IsEnabled == false || this.BtnCadastrar.IsVisible == false)
            {
                return;
            }

            CentroCusto_ViewModel viewmodel = (this.DataContext as CentroCusto_ViewModel);
            CentroCusto centro = null;

            if (sender == this.BtnAlterar)
            {
                centro = viewmodel.CentroCustoSelecionado;

                if (centro == null || centro.Id == 0)
                {
                    LorlarenMessageBox.LorlarenBox.Show("Selecione um registro para continuar", "Nenhum registro selecionada", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }
            }

            // The returned uuid is recorded so that AoFecharUmaAba refreshes the list when that
            // tab closes.
            string uuid = PantherTabs.Instancia.AbrirAba(typeof(CentroCustoCadastro_Window), null, centro);
            this.AbasAguardando.Add(uuid);
        }

        private void DataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A double-click picks the row only in picker mode; inside a tab it does nothing.
            if (this.BtnSelecionar.IsEnabled == true && this.BtnSelecionar.IsVisible == true)
            {
                this.BtnSelecionar_Click(sender, e);
            }
        }

        private void BtnSelecionar_Click(object sender, RoutedEventArgs e)
        {
            CentroCusto centro = (this.DataContext as CentroCusto_ViewModel).CentroCustoSelecionado;
            if (centro == null || centro.Id == 0)
            {
                LorlarenMessageBox.LorlarenBox.Show("Selecione um registro para continuar", "Nenhum registro selecionada", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            // Tag carries the chosen CentroCusto to the caller that opened this window with
            // ShowDialog, as ChequeCadastro_Window does.
            this.Tag = centro;
            this.Close();
        }

        private void BtnSair_Click(object sender, RoutedEventArgs e)
        {
            // A null Tag tells the caller that nothing was picked.
            this.Tag = null;
            this.Close();
        }

        #endregion
    }
}
