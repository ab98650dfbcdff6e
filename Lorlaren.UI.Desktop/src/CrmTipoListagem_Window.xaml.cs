/*
 * Lists CrmTipo records under a search filter and works either as a management tab or as a picker,
 * depending on whether AbaUuid is set. In tab mode the create, edit and delete buttons are shown.
 * Editing opens CrmTipoCadastro_Window tabs whose ids are kept in AbasAguardando, and when
 * PantherTabs reports one of them closed, PesquisarCommand reruns the search. Without AbaUuid only
 * Selecionar and Sair are shown, and the chosen record is handed back through Tag when the window
 * closes. Deletes are confirmed in AntesExecutarComando and followed by a fresh search in
 * DepoisExecutarComando.
 */
using OpenAC.Net.Core.Extensions;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using Lorlaren.UI.Desktop.Shared;
using Lorlaren.UI.ViewModel;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Lorlaren.UI.Desktop.Window
{
    /// <summary>
    /// Lógica interna para CrmTipoListagem_Window.xaml
    /// </summary>
    public partial class CrmTipoListagem_Window : MahApps.Metro.Controls.MetroWindow, IPantherWindow
    {
        #region .: Propriedades que implementam a interface :.

        public string AbaUuid { get; set; }
        public List<string> AbasAguardando { get; set; }

        #endregion

        #region .: Construtor :.

        public CrmTipoListagem_Window()
        {
            InitializeComponent();
        }

        #endregion

        #region .: Eventos :.

        /// <summary>
        /// Button visibility depends on AbaUuid already being set when this runs. For example, a
        /// non-null AbaUuid shows Cadastrar, Alterar and Excluir and collapses Selecionar and Sair.
        /// The subscription to the shared AoFecharUmaAba event is removed only when this window's
        /// own tab closes.
        /// </summary>
        public void OnInitialized(object sender, RoutedEventArgs e)
        {
            CrmTipo_ViewModel viewModel = new CrmTipo_ViewModel();
            
            viewModel.AntesExecutarComando += AntesExecutarComando;
            viewModel.DepoisExecutarComando += DepoisExecutarComando;

            this.DataContext = viewModel;
            AbasAguardando = new List<string>();
            PantherTabs.Instancia.AoFecharUmaAba += AoFecharUmaAba;

            BtnCadastrar.Visibility = AbaUuid.IsNotNull() ? Visibility.Visible : Visibility.Collapsed;
            BtnAlterar.Visibility = AbaUuid.IsNotNull() ? Visibility.Visible : Visibility.Collapsed;
            BtnExcluir.Visibility = AbaUuid.IsNotNull() ? Visibility.Visible : Visibility.Collapsed;
            BtnSelecionar.Visibility = AbaUuid.IsNull() ? Visibility.Visible : Visibility.Collapsed;
            BtnSair.Visibility = AbaUuid.IsNull() ? Visibility.Visible : Visibility.Collapsed;


            FuncoesDesktop.SetarFoco(TextNome);
        }

        public void PantherPreviewKeyDown(object sender, KeyEventArgs e)
        {
        }

        /// <summary>
        /// Texto carries the id of the closed tab. When it is this window's own tab, the handler
        /// unsubscribes so the singleton no longer references this window.
        /// </summary>
        public void AoFecharUmaAba(object sender, System.EventArgs e)
        {
            if ((e as PantherEventArgs).Texto == AbaUuid)
            {
                PantherTabs.Instancia.AoFecharUmaAba -= AoFecharUmaAba;
                return;
            }
            var viewModel = (CrmTipo_ViewModel)DataContext;
            if (viewModel == null)
                return;
            if (viewModel.IsBusy)
                return;

            // Only tabs opened from this list trigger a refresh, and each id is removed once it
            // has been handled. A close that arrives while the view model is busy is dropped, and
            // its id stays in AbasAguardando.
            string newAbaUuid = ((PantherEventArgs)e).Texto;
            if (this.AbasAguardando.Contains(newAbaUuid))
            {
                viewModel.PesquisarCommand.Execute(null);
                this.AbasAguardando.Remove(newAbaUuid);
                FuncoesDesktop.SetarFoco(TextNome);
            }
        }

        /// <summary>
        /// Vetoes a delete by setting ComandoCancelado, which DepoisExecutarComando checks. The
        /// match against ExcluirCommand is by reference.
        /// </summary>
        private void AntesExecutarComando(object sender, System.EventArgs e)
        {
            var viewModel = (CrmTipo_ViewModel)sender;
            // validando se deseja excluir
            if (viewModel.ComandoExecutado == viewModel.ExcluirCommand)
            {
                if (viewModel.TipoSelecionado == null || viewModel.TipoSelecionado.Id == 0)
                {
                    LorlarenMessageBox.LorlarenBox.Show("Selecione um tipo para continuar", "Nenhum tipo selecionado", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    viewModel.ComandoCancelado = true;
                }

                // The confirmation is asked only when a record with a nonzero Id is selected. Any
                // answer other than Yes cancels the delete.
                if (!viewModel.ComandoCancelado)
                    viewModel.ComandoCancelado = LorlarenMessageBox.LorlarenBox.Show($"Você realmente deseja excluir o tipo \"{viewModel.TipoSelecionado.Nome}\"?",
                        "Excluir", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes;
            }
        }

        /// <summary>
        /// After a successful delete the search reruns so the removed row leaves the grid.
        /// </summary>
        private void DepoisExecutarComando(object sender, System.EventArgs e)
        {
            var viewModel = (CrmTipo_ViewModel)sender;
            if (viewModel.ComandoCancelado)
                return;

            if (!viewModel.Sucesso)
            {
                LorlarenMessageBox.LorlarenBox.Show(viewModel.RespostaComando, "Processo não executado", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            if (viewModel.ComandoExecutado.IsIn(viewModel.ExcluirCommand) && !viewModel.ComandoCancelado)
            {
                viewModel.PesquisarCommand.Execute(null);
            }
        }

        #endregion

        #region .: Métodos :.



        #endregion

        #region .: Eventos dos componentes :.

        /// <summary>
        /// A double-click acts as Selecionar only in picker mode, where that button is visible. In
        /// tab mode it does nothing.
        /// </summary>
        private void DataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (BtnSelecionar.IsEnabled && BtnSelecionar.IsVisible)
            {
                BtnSelecionar_Click(sender, e);
            }
        }

        /// <summary>
        /// Ctrl+Enter in TextNome, when there are results, moves focus into the grid and selects
        /// the first row if none is selected. Delete on ComboIsAtivo resets FiltroIsAtivo to its
        /// default.
        /// </summary>
        private void TextNome_KeyDown(object sender, KeyEventArgs e)
        {
            var viewModel = (CrmTipo_ViewModel)DataContext;
            if (viewModel == null)
                return;
            if (viewModel.IsBusy)
                return;

            if (e.Key == Key.Return && e.KeyboardDevice.Modifiers == ModifierKeys.Control &&
                Funcoes.IsIn(sender, this.TextNome) && this.GradeResultado.Items.Count > 0)
            {
                if (this.GradeResultado.SelectedItem == null)
                    this.GradeResultado.SelectedItem = this.GradeResultado.Items[0];

                this.GradeResultado.Focus();
                // Points the current cell at the selected row and column 0, then opens and commits
                // an edit on it.
                this.GradeResultado.CurrentCell = new DataGridCellInfo(this.GradeResultado.Items[this.GradeResultado.SelectedIndex], this.GradeResultado.Columns[0]);
                this.GradeResultado.BeginEdit();
                this.GradeResultado.CommitEdit();

                e.Handled = true;
            }

            if (e.Key == Key.Delete && Funcoes.IsIn(sender, this.ComboIsAtivo))
            {
                viewModel.FiltroIsAtivo = default;
            }

            if (sender is UIElement)
                FuncoesDesktop.AtualizarElemento((UIElement)sender);
        }

        /// <summary>
        /// Shared by Cadastrar, Alterar and MenuAlterar. registro stays null for a new record,
        /// while the Alterar senders require a selected record with a nonzero Id. The guard checks
        /// BtnCadastrar, so editing is also blocked whenever that button is hidden.
        /// </summary>
        private void BtnCadastrar_Click(object sender, RoutedEventArgs e)
        {
            var viewModel = (CrmTipo_ViewModel)DataContext;
            if (viewModel == null)
                return;

            if (viewModel.IsBusy)
                return;

            if (!BtnCadastrar.IsEnabled || !BtnCadastrar.IsVisible)
                return;

            CrmTipo registro = null;
            if (Funcoes.IsIn(sender, BtnAlterar, MenuAlterar))
            {
                registro = viewModel.TipoSelecionado;
                if (registro == null || registro.Id == 0)
                {
                    LorlarenMessageBox.LorlarenBox.Show("Selecione um registro para continuar", "Nenhuma registro selecionado", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }
            }

            // The new tab's id is recorded so that AoFecharUmaAba refreshes the list when this
            // editor closes.
            var newAbaUuid = PantherTabs.Instancia.AbrirAba(typeof(CrmTipoCadastro_Window), null, registro);
            this.AbasAguardando.Add(newAbaUuid);
        }

        /// <summary>
        /// Hands back the selected record through Tag and closes. Nothing happens when no record is
        /// selected or its Id is 0.
        /// </summary>
        private void BtnSelecionar_Click(object sender, RoutedEventArgs e)
        {
            var viewModel = (CrmTipo_ViewModel)DataContext;
            if (viewModel == null)
                return;
            if (viewModel.IsBusy)
                return;

            if (viewModel.TipoSelecionado == null || viewModel.TipoSelecionado.Id == 0)
                return;

            this.Tag = viewModel.TipoSelecionado;
            this.Close();
        }

        /// <summary>
        /// A null Tag tells the caller that nothing was chosen.
        /// </summary>
        private void BtnSair_Click(object sender, RoutedEventArgs e)
        {
            this.Tag = null;
            this.Close();
        }

        #endregion
    }
}
