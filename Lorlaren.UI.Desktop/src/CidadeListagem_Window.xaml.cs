/*
 * Lists cities for search and deletion and opens the register window in a tab to create or edit
 * one, or serves as a picker that returns a chosen city. AbaUuid decides the mode: with a tab id
 * the management buttons show, without one the select and exit buttons show and the result leaves
 * through Tag. AbaUuid and TextoPesquisa are read in OnInitialized, so they must be set before it
 * runs. The before and after command hooks confirm deletions and keep the selected city across
 * searches. Tabs opened here are recorded in AbasAguardando, and when PantherTabs reports that one
 * has closed, the list is searched again.
 */
using MahApps.Metro.Controls;
using Lorlaren.Tools;
using Lorlaren.UI.Desktop.Shared;
using Lorlaren.UI.ViewModel;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Lorlaren.UI.Desktop.Window
{
    /// <summary>
    /// Lógica interna para CidadeListagem_Window.xaml
    /// </summary>
    public partial class CidadeListagem_Window : MetroWindow, IPantherWindow
    {
        public CidadeListagem_Window()
        {
            InitializeComponent();
        }

        public bool Selecionar { get; set; }

        /// <summary>
        /// Holds the id of the city to reselect after a search; -1 means nothing to restore.
        /// </summary>
        private int _CidadeId = -1;

        public void OnInitialized(object sender, RoutedEventArgs e)
        {
            // A null AbaUuid means picker mode, so the create, alter and delete buttons hide and
            // select and exit show.
            BtnCadastrar.Visibility = AbaUuid.IsNull() ? Visibility.Collapsed : Visibility.Visible;
            BtnAlterar.Visibility = AbaUuid.IsNull() ? Visibility.Collapsed : Visibility.Visible;
            BtnExcluir.Visibility = AbaUuid.IsNull() ? Visibility.Collapsed : Visibility.Visible;
            BtnSelecionar.Visibility = AbaUuid.IsNull() ? Visibility.Visible : Visibility.Collapsed;
            BtnSair.Visibility = AbaUuid.IsNull() ? Visibility.Visible : Visibility.Collapsed;

            FuncoesDesktop.SetarFoco(TxtPesquisa);

            DataContext = new Cidade_ViewModel();
            (DataContext as Cidade_ViewModel).AntesExecutarComando += AntesExecutarComando;
            (DataContext as Cidade_ViewModel).DepoisExecutarComando += DepoisExecutarComando;

            // A user who may view but not alter cities still gets the alter button, relabelled
            // "Visualizar" with an eye icon, and it still opens the register window.
            if (!Business.Sessao.Current.PermiteAcesso(Business.NivelAcessoBll.NivCidadeAlterar) &&
                Business.Sessao.Current.PermiteAcesso(Business.NivelAcessoBll.NivCidadeVisualizar))
            {
                BtnAlterar_Icone.Kind = MaterialDesignThemes.Wpf.PackIconKind.Eye;
                BtnAlterar_Texto.Text = "Visualizar";
            }


            AbasAguardando = new System.Collections.Generic.List<string>();
            PantherTabs.Instancia.AoFecharUmaAba += AoFecharUmaAba;

            (DataContext as Cidade_ViewModel).ParametroBusca = TextoPesquisa;
            // A search runs at start only when initial text was supplied.
            if (!TextoPesquisa.IsNull())
                (DataContext as Cidade_ViewModel).PesquisarCommand.Execute(null);
        }

        public void PantherPreviewKeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = true;

            if (e.Key == Key.F5)
            {
                // BtnCadastrar is passed as sender, so F5 always opens a blank record, and the
                // handler does nothing in picker mode because the button is hidden there.
                BtnCadastrar_Click(BtnCadastrar, e);
            }
            else if (e.Key == Key.F6)
            {
                // F6 and Escape act only while their buttons are enabled and visible, which is
                // picker mode.
                if (BtnSelecionar.IsEnabled && BtnSelecionar.IsVisible)
                    BtnSelecionar_Click(BtnSelecionar, e);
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

        public string AbaUuid { get; set; }

        public System.Collections.Generic.List<string> AbasAguardando { get; set; }

        public string TextoPesquisa { get; set; }

        public void AoFecharUmaAba(object sender, EventArgs e)
        {
            // When this window's own tab closes, it unsubscribes from the shared PantherTabs event
            // so it stops receiving notices.
            if ((e as PantherEventArgs).Texto == AbaUuid)
            {
                PantherTabs.Instancia.AoFecharUmaAba -= AoFecharUmaAba;
                return;
            }
            var uuid = ((PantherEventArgs)e).Texto;
            // Only tabs opened from this list trigger a refresh, and each uuid is removed after
            // its refresh.
            if (AbasAguardando.Contains(uuid))
            {
                (DataContext as Cidade_ViewModel).PesquisarCommand.Execute(null);
                AbasAguardando.Remove(uuid);

                FuncoesDesktop.SetarFoco(TxtPesquisa);
            }
        }

        private void AntesExecutarComando(object sender, EventArgs e)
        {
            var viewModel = (Cidade_ViewModel)sender;

            if (viewModel.ComandoExecutado == viewModel.ExcluirCommand)
            {
                // With no city selected, or one with Id 0, the delete is marked cancelled, so the
                // confirmation below and the after-handler's warning and refresh are skipped.
                if (viewModel.CidadeSelecionada == null || viewModel.CidadeSelecionada.Id == 0)
                {
                    var mensagem = "Selecione uma cidade para continuar";
                    LorlarenMessageBox.LorlarenBox.Show(mensagem, "Nenhuma cidade selecionada", MessageBoxButton.OK, MessageBoxImage.Warning);
                    viewModel.ComandoCancelado = true;
                }

                if (!viewModel.ComandoCancelado)
                {
                    var mensagem = $"Você realmente deseja excluir a cidade \"{viewModel.CidadeSelecionada.Nome}-{viewModel.CidadeSelecionada.Uf}\"?";
                    // Any answer but Yes cancels the delete.
                    viewModel.ComandoCancelado = LorlarenMessageBox.LorlarenBox.Show(mensagem, "Excluir", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes;
                }
            }
            else if (viewModel.ComandoExecutado == viewModel.PesquisarCommand)
            {
                // The selection is cleared before the search and its id is kept. For example, if
                // the city with Id 7 is selected, _CidadeId becomes 7 and the after-handler
                // reselects it. A selection with Id 0, or no selection, leaves -1.
                _CidadeId = -1;
                if (viewModel.CidadeSelecionada?.Id > 0)
                    _CidadeId = viewModel.CidadeSelecionada.Id;

                viewModel.CidadeSelecionada = null;
            }
        }

        private void DepoisExecutarComando(object sender, EventArgs e)
        {
            var viewModel = (Cidade_ViewModel)sender;

            if (viewModel.ComandoExecutado == viewModel.ExcluirCommand)
            {
                if (!viewModel.ComandoCancelado && !viewModel.Sucesso)
                    LorlarenMessageBox.LorlarenBox.Show(viewModel.RespostaComando, "Processo não executado", MessageBoxButton.OK, MessageBoxImage.Warning);

                // Any delete that was not cancelled, whether it succeeded or failed, refreshes the
                // list.
                if (!viewModel.ComandoCancelado)
                    viewModel.PesquisarCommand.Execute(null);
            }
            else if (viewModel.ComandoExecutado == viewModel.PesquisarCommand)
            {
                if (_CidadeId != -1)
                {
                    // Find returns null when the remembered city is no longer in the results,
                    // which leaves nothing selected.
                    viewModel.CidadeSelecionada = viewModel.Cidades.Find(cid => cid.Id == _CidadeId);
                }
                else if (viewModel.Cidades.Any())
                {
                    // With no remembered id, the first result is selected, and an empty result
                    // leaves the selection null.
                    viewModel.CidadeSelecionada = viewModel.Cidades.First();
                }
            }
        }

        private void TxtPesquisa_KeyDown(object sender, KeyEventArgs e)
        {
            // Ctrl+Enter with results moves focus to the grid, selects the first row if none is
            // selected, and makes the selected row's first column the current cell.
            if (e.Key == Key.Return && e.KeyboardDevice.Modifiers == ModifierKeys.Control && GradeResultado.Items.Count > 0)
            {
                if (GradeResultado.SelectedItem == null)
                    GradeResultado.SelectedItem = GradeResultado.Items[0];

                GradeResultado.Focus();
                GradeResultado.CurrentCell = new DataGridCellInfo(GradeResultado.Items[GradeResultado.SelectedIndex], GradeResultado.Columns[0]);
                GradeResultado.BeginEdit();
                GradeResultado.CommitEdit();

                e.Handled = true;
            }
        }

        private void DataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A double-click picks a city only in picker mode.
            if (BtnSelecionar.IsEnabled && BtnSelecionar.IsVisible)
                BtnSelecionar_Click(sender, e);
        }

        private void BtnCadastrar_Click(object sender, RoutedEventArgs e)
        {
            if (!BtnCadastrar.IsEnabled || !BtnCadastrar.IsVisible)
                return;

            var _ViewModel = DataContext as Cidade_ViewModel;
            Core.Model.Cidade cidadeEditar = null;
            // This handler also serves the alter button; only with BtnAlterar as sender does it
            // pass the selected city to edit, and otherwise cidadeEditar stays null for a new
            // record.
            if (sender == BtnAlterar)
            {
                cidadeEditar = _ViewModel.CidadeSelecionada;
                if (cidadeEditar == null || cidadeEditar.Id == 0)
                {
                    var mensagemEditar = "Selecione uma cidade para continuar";
                    LorlarenMessageBox.LorlarenBox.Show(mensagemEditar, "Nenhuma cidade selecionada", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
            }

            // The returned tab id is stored so that closing that tab triggers a refresh in
            // AoFecharUmaAba.
            var novaAba = PantherTabs.Instancia.AbrirAba(typeof(CidadeCadastro_Window), objTag: cidadeEditar);
            AbasAguardando.Add(novaAba);
        }

        private void BtnSelecionar_Click(object sender, RoutedEventArgs e)
        {
            Core.Model.Cidade cidadeSelecionada = (DataContext as Cidade_ViewModel).CidadeSelecionada;
            if (cidadeSelecionada == null || cidadeSelecionada.Id == 0)
            {
                var mensagem = "Selecione uma cidade para continuar";
                LorlarenMessageBox.LorlarenBox.Show(mensagem, "Nenhuma cidade selecionada", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Tag carries the chosen city back to whoever opened this picker, and BtnSair_Click
            // leaves it null to signal that nothing was chosen.
            Tag = cidadeSelecionada;
            Close();
        }

        private void BtnSair_Click(object sender, RoutedEventArgs e)
        {
            Tag = null;
            Close();
        }
    }
}
