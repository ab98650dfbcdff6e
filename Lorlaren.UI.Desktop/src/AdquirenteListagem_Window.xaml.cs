/*
 * Search list of Adquirente records with two modes chosen by AbaUuid. Inside a tab it offers
 * create, edit and delete. As a standalone window it offers select and exit, and hands the chosen
 * record back through Tag. Handlers on the view model's before-command and after-command events
 * confirm deletions and keep the current selection across a search. Edit tabs opened from here are
 * recorded in AbasAguardando, and when PantherTabs reports one of them closed, the list is
 * searched again. When its own tab closes, the window unsubscribes from PantherTabs.
 */
using MahApps.Metro.Controls;
using Lorlaren.Business;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using Lorlaren.UI.Desktop.Shared;
using Lorlaren.UI.ViewModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace Lorlaren.UI.Desktop.Window
{
    /// <summary>
    /// Interação lógica para AdquirenteListagem_Window.xam
    /// </summary>
    public partial class AdquirenteListagem_Window : MetroWindow, IPantherWindow
    {
        /// <summary>
        /// Initial filter, set before OnInitialized runs; when it is not empty, a search runs
        /// immediately.
        /// </summary>
        public string TextoPesquisa { get; set; }

        public string AbaUuid { get; set; }

        public List<string> AbasAguardando { get; set; }
        #region "Propriedades"
        /// <summary>
        /// Propriedade privada _AdquirenteId. Usada para selecionar o Id do Adquirente depois de pesquisar.
        /// </summary>
        private int _AdquirenteId = -1;
        #endregion
        public AdquirenteListagem_Window()
        {
            InitializeComponent();
        }

        #region "Eventos"

        /// <summary>
        /// Tab mode shows Cadastrar, Alterar and Excluir. Standalone mode shows Selecionar and Sair
        /// instead, and the keyboard shortcuts check these visibilities.
        /// </summary>
        public void OnInitialized(object sender, RoutedEventArgs e)
        {
            BtnCadastrar.Visibility = !Funcoes.IsNull(AbaUuid) ? Visibility.Visible : Visibility.Collapsed;
            BtnAlterar.Visibility = !Funcoes.IsNull(AbaUuid) ? Visibility.Visible : Visibility.Collapsed;
            BtnExcluir.Visibility = !Funcoes.IsNull(AbaUuid) ? Visibility.Visible : Visibility.Collapsed;

            BtnSelecionar.Visibility = Funcoes.IsNull(AbaUuid) ? Visibility.Visible : Visibility.Collapsed;
            BtnSair.Visibility = Funcoes.IsNull(AbaUuid) ? Visibility.Visible : Visibility.Collapsed;

            FuncoesDesktop.SetarFoco(TxtPesquisa);
            DataContext = new Adquirente_ViewModel();
            (DataContext as Adquirente_ViewModel).AntesExecutarComando += AntesExecutarComando;
            (DataContext as Adquirente_ViewModel).DepoisExecutarComando += DepoisExecutarComando;

            // A user who lacks the alter permission but has the view permission sees the edit
            // button relabelled "Visualizar" with an eye icon. Without either permission, the
            // button keeps its default look.
            if (!Sessao.Current.PermiteAcesso(NivelAcessoBll.NivAdquirenteAlterar))
                if (Sessao.Current.PermiteAcesso(NivelAcessoBll.NivAdquirenteVisualizar))
                {
                    BtnAlterar_Icone.Kind = MaterialDesignThemes.Wpf.PackIconKind.Eye;
                    BtnAlterar_Texto.Text = "Visualizar";
                }

            // Must exist before BtnCadastrar_Click adds tab identifiers to it.
            AbasAguardando = new List<string>();

            // Subscribes to the shared tab-close event; AoFecharUmaAba removes the subscription
            // when this window's own tab closes.
            PantherTabs.Instancia.AoFecharUmaAba += AoFecharUmaAba;

            (DataContext as Adquirente_ViewModel).NomeFiltro = TextoPesquisa;

            if (!Funcoes.IsNull(TextoPesquisa))
                (DataContext as Adquirente_ViewModel).PesquisarCommand.Execute(null);
        }

        /// <summary>
        /// F5 passes BtnCadastrar as sender, so it always opens an empty record rather than editing
        /// the selected one. In standalone mode F5 does nothing, because BtnCadastrar_Click returns
        /// while the button is hidden. F6 and Esc act only when their buttons are visible and
        /// enabled.
        /// </summary>
        public void PantherPreviewKeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = true;

            if (e.Key == Key.F5)
            {
                BtnCadastrar_Click(BtnCadastrar, e);
            }
            else if (e.Key == Key.F6)
            {
                if (BtnSelecionar.IsEnabled && BtnSelecionar.IsVisible)
                    BtnSelecionar_Click(BtnSelecionar, e);
            }
            else if (e.Key == Key.Escape)
            {
                if (BtnSair.IsEnabled && BtnSair.IsVisible)
                    BtnSair_Click(BtnSair, e);
            }
            else
                e.Handled = false;
        }

        /// <summary>
        /// The event args must be a PantherEventArgs whose Texto holds the closed tab's identifier.
        /// The window's own tab triggers unsubscription, a waiting edit tab triggers a refresh, and
        /// any other tab is ignored.
        /// </summary>
        public void AoFecharUmaAba(object sender, EventArgs e)
        {
            if ((e as PantherEventArgs).Texto == AbaUuid)
            {
                PantherTabs.Instancia.AoFecharUmaAba -= AoFecharUmaAba;
                return;
            }
            string uuidAba = ((PantherEventArgs)e).Texto;
            if (AbasAguardando.Contains(uuidAba))
            {
                (DataContext as Adquirente_ViewModel).PesquisarCommand.Execute(null);
                AbasAguardando.Remove(uuidAba);
                FuncoesDesktop.SetarFoco(TxtPesquisa);
            }
        }

        /// <summary>
        /// Runs before each command. A deletion is cancelled if there is no selection or the
        /// selected record has Id 0, or if the confirmation is answered with anything but Yes.
        /// Before a search, the selected Id is remembered and the selection is cleared.
        /// </summary>
        private void AntesExecutarComando(object sender, EventArgs e)
        {
            Adquirente_ViewModel viewModel = (Adquirente_ViewModel)sender;

            if (viewModel.ComandoExecutado == viewModel.ExcluirCommand)
            {
                if ((viewModel.AdquirenteSelecionado == null || viewModel.AdquirenteSelecionado.Id == 0))
                {
                    LorlarenMessageBox.LorlarenBox.Show("Selecione um registro para continuar",
                        "Nenhuma registro selecionado", MessageBoxButton.OK, MessageBoxImage.Warning);
                    viewModel.ComandoCancelado = true;
                }

                if (viewModel.ComandoCancelado == false)
                {
                    viewModel.ComandoCancelado = LorlarenMessageBox.LorlarenBox.Show(string.Format("Você realmente deseja excluir este registro \"{0}\"?",
                        viewModel.AdquirenteSelecionado.Nome),
                        "Excluir", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes;
                }
            }
            else if (viewModel.ComandoExecutado == viewModel.PesquisarCommand)
            {
                _AdquirenteId = -1;
                // With no selection, the null-conditional comparison is false, so the field stays
                // -1.
                if (viewModel.AdquirenteSelecionado?.Id > 0)
                    _AdquirenteId = viewModel.AdquirenteSelecionado.Id;

                (DataContext as Adquirente_ViewModel).AdquirenteSelecionado = null;
            }
        }

        /// <summary>
        /// After a deletion that was not cancelled, the list is searched again, even if the
        /// deletion failed. After a search, the remembered Id is reselected. For example, if Id 7
        /// was selected, it is found again in the new list. If that record is gone, Find returns
        /// null and nothing is selected. When no Id was remembered, the first row is selected.
        /// </summary>
        private void DepoisExecutarComando(object sender, EventArgs e)
        {
            Adquirente_ViewModel viewModel = (Adquirente_ViewModel)sender;

            if (viewModel.ComandoExecutado == viewModel.ExcluirCommand)
            {
                if (viewModel.ComandoCancelado == false && viewModel.Sucesso == false)
                {
                    LorlarenMessageBox.LorlarenBox.Show(viewModel.RespostaComando, "Processo não executado",
                        MessageBoxButton.OK, MessageBoxImage.Warning);
                }

                if (viewModel.ComandoCancelado == false)
                {
                    viewModel.PesquisarCommand.Execute(null);
                }
            }
            else if (viewModel.ComandoExecutado == viewModel.PesquisarCommand)
            {
                if (_AdquirenteId != -1)
                    viewModel.AdquirenteSelecionado = viewModel.Adquirentes.Find(x => x.Id == _AdquirenteId);
                else if (viewModel.Adquirentes.Any())
                    viewModel.AdquirenteSelecionado = viewModel.Adquirentes.First();
            }
        }

        /// <summary>
        /// Double-clicking picks the row only in standalone mode.
        /// </summary>
        private void DataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (BtnSelecionar.IsEnabled && BtnSelecionar.IsVisible)
                BtnSelecionar_Click(sender, e);
        }

        /// <summary>
        /// Shared key handler; its sender may be CmbEmpresa, in which case Delete clears the
        /// company filter. Ctrl+Enter with results present moves focus into the grid, sets the
        /// current cell to the first column of the selected row, then begins and commits an edit on
        /// it.
        /// </summary>
        private void TxtPesquisa_KeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = true;

            if (e.Key == Key.Delete)
            {
                if (sender == CmbEmpresa)
                    (DataContext as Adquirente_ViewModel).FiltroEmpresa = null;
            }

            if (e.Key == Key.Enter && e.KeyboardDevice.Modifiers == ModifierKeys.Control && GradeResultado.Items.Count > 0)
            {
                if (GradeResultado.SelectedItem == null)
                {
                    // Ensures a row is selected, because SelectedIndex is used as an index just
                    // below and would be -1 otherwise.
                    GradeResultado.SelectedItem = GradeResultado.Items[0];
                }

                GradeResultado.Focus();
                GradeResultado.CurrentCell = new DataGridCellInfo(GradeResultado.Items[GradeResultado.SelectedIndex],
                    GradeResultado.Columns[0]);
                GradeResultado.BeginEdit();
                GradeResultado.CommitEdit();
            }
            else
                e.Handled = false;
        }
        #endregion

        #region "Funcoes de tela"
        /// <summary>
        /// Also handles BtnAlterar, but the guard checks BtnCadastrar's state, so both are blocked
        /// in standalone mode. A new record passes null to the tab, while an edit passes the
        /// selected record. The tab identifier is stored so that closing the tab triggers a
        /// refresh.
        /// </summary>
        private void BtnCadastrar_Click(object sender, RoutedEventArgs e)
        {
            if (!BtnCadastrar.IsEnabled || !BtnCadastrar.IsVisible)
                return;

            Adquirente_ViewModel viewModel = (DataContext as Adquirente_ViewModel);

            Adquirente Adquirente = null;

            if (sender == BtnAlterar)
            {
                Adquirente = viewModel.AdquirenteSelecionado;

                if (Adquirente == null || Adquirente.Id == 0)
                {
                    LorlarenMessageBox.LorlarenBox.Show("Selecione um registro para continuar",
                        "Nenhum registro selecionado", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
            }

            string uuidAba = PantherTabs.Instancia.AbrirAba(typeof(Window.AdquirenteCadastro_Window), null, Adquirente, null);
            AbasAguardando.Add(uuidAba);
        }

        /// <summary>
        /// Puts the chosen record in Tag for the caller, then closes the window; a missing
        /// selection or Id 0 is refused.
        /// </summary>
        private void BtnSelecionar_Click(object sender, RoutedEventArgs e)
        {
            Adquirente Adquirente = (DataContext as Adquirente_ViewModel).AdquirenteSelecionado;
            if (Adquirente == null || Adquirente.Id == 0)
            {
                LorlarenMessageBox.LorlarenBox.Show("Selecione um adquirente para continuar",
                    "Nenhuma adquirente selecionada", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            this.Tag = Adquirente;
            this.Close();
        }

        private void BtnSair_Click(object sender, RoutedEventArgs e)
        {
            // A null Tag tells the caller that no record was chosen.
            this.Tag = null;
            this.Close();
        }
        #endregion
    }
}
