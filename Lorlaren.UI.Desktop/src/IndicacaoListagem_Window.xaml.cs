/*
 * Lists indication records, either as a managing tab or as a picker window, depending on whether
 * AbaUuid is set when OnInitialized runs. All data work goes through an Indicacao_ViewModel whose
 * before- and after-command events this window handles. Before a delete it validates and confirms;
 * around a search it keeps the selection. New and edit open IndicacaoCadastro_Window in a tab, and
 * its uuid is kept in AbasAguardando. In picker mode the chosen record is left in Tag on close,
 * and Tag is null on exit.
 */
using MahApps.Metro.Controls;
using MaterialDesignThemes.Wpf;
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

namespace Lorlaren.UI.Desktop.Window
{
    /// <summary>
    /// Interaction logic for IndicacaoListagem_Window.xaml
    /// </summary>
    public partial class IndicacaoListagem_Window : MetroWindow, IPantherWindow
    {
        /// <summary>
        /// Id of the record selected before the latest search, or -1 when there was none.
        /// AntesExecutarComando writes it, and DepoisExecutarComando reads it to restore the
        /// selection.
        /// </summary>
        private int _IndicacaoId = -1;

        #region "Interface"
        public IndicacaoListagem_Window()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Read once by OnInitialized as the initial search text, so it must be set before that
        /// call.
        /// </summary>
        public string TextoPesquisa { get; set; }

        public void OnInitialized(object sender, RoutedEventArgs e)
        {
            // AbaUuid must already be assigned here. With a tab id the window manages records
            // through new, edit and delete; without one it acts as a picker with Select and Exit.
            BtnCadastrar.Visibility = !Funcoes.IsNull(AbaUuid) ? Visibility.Visible : Visibility.Collapsed;
            BtnAlterar.Visibility = !Funcoes.IsNull(AbaUuid) ? Visibility.Visible : Visibility.Collapsed;
            BtnExcluir.Visibility = !Funcoes.IsNull(AbaUuid) ? Visibility.Visible : Visibility.Collapsed;

            BtnSelecionar.Visibility = Funcoes.IsNull(AbaUuid) ? Visibility.Visible : Visibility.Collapsed;
            BtnSair.Visibility = Funcoes.IsNull(AbaUuid) ? Visibility.Visible : Visibility.Collapsed;

            // A user who may view but not alter still gets this button, relabeled Visualizar with
            // a different icon.
            if (!Business.Sessao.Current.PermiteAcesso(Business.NivelAcessoBll.NivIndicacaoAlterar) &&
                Business.Sessao.Current.PermiteAcesso(Business.NivelAcessoBll.NivIndicacaoVisualizar))
            {
                BtnAlterar_Icone.Kind = PackIconKind.FileEditOutline;
                BtnAlterar_Texto.Text = "Visualizar";
            }

            // Both handlers are attached before the first search, so the selection hooks already
            // apply to it.
            var viewModel = new Indicacao_ViewModel();
            this.DataContext = viewModel;
            (this.DataContext as Indicacao_ViewModel).AntesExecutarComando += AntesExecutarComando;
            (this.DataContext as Indicacao_ViewModel).DepoisExecutarComando += DepoisExecutarComando;

            AbasAguardando = new List<string>();
            PantherTabs.Instancia.AoFecharUmaAba += AoFecharUmaAba;
            (this.DataContext as Indicacao_ViewModel).ParametroBusca = TextoPesquisa;
            (this.DataContext as Indicacao_ViewModel).PesquisarCommand.Execute(null);

            FuncoesDesktop.SetarFoco(TxtPesquisa);
        }

        public void PantherPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Cleared only in the final else, so F5, F6 and Escape are consumed even when their
            // button is hidden or disabled and nothing runs.
            e.Handled = true;

            if (e.Key == Key.F5)
            {
                // Passing BtnCadastrar as sender makes BtnCadastrar_Click open an empty form
                // rather than an edit.
                BtnCadastrar_Click(BtnCadastrar, e);
            }
            else if (e.Key == Key.F6)
            {
                if (BtnSelecionar.IsEnabled && BtnSelecionar.IsVisible)
                {
                    BtnSelecionar_Click(BtnSelecionar, e);
                }
            }
            else if (e.Key == Key.Escape)
            {
                if (BtnSair.IsEnabled && BtnSair.IsVisible)
                {
                    BtnSair_Click(BtnSair, e);
                }
            }
            else
                e.Handled = false;
        }
        #endregion

        #region "Propriedades"
        public string AbaUuid { get; set; }

        public List<string> AbasAguardando { get; set; }
        #endregion

        #region "Métodos"
        public void AoFecharUmaAba(object sender, EventArgs e)
        {

        }
        #endregion

        #region "Eventos"
        /// <summary>
        /// Evento chamado antes de executar um comando na Indicacao_ViewModel
        /// </summary>
        private void AntesExecutarComando(object sender, EventArgs e)
        {
            Indicacao_ViewModel view_model = (Indicacao_ViewModel)sender;

            if (view_model.ComandoExecutado == view_model.ExcluirCommand)
            {
                if (view_model.IndicacaoSelecionada == null || view_model.IndicacaoSelecionada.Id == 0)
                {
                    LorlarenMessageBox.LorlarenBox.Show("Selecione uma indicação para continuar", "Nenhuma indicação selecionada", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning, null);

                    // Setting ComandoCancelado is how this handler refuses the command.
                    // DepoisExecutarComando checks it before doing anything else.
                    view_model.ComandoCancelado = true;
                }

                // The question is asked only when the selection check passed; any answer but Yes
                // cancels the delete.
                if (!view_model.ComandoCancelado)
                {
                    view_model.ComandoCancelado =
                           LorlarenMessageBox.LorlarenBox.Show("Você realmente deseja excluir a indicação \"" + view_model.IndicacaoSelecionada.Nome + "\"?", "Excluir", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question, null) != System.Windows.MessageBoxResult.Yes;
                }

                return;
            }

            if (view_model.ComandoExecutado == view_model.PesquisarCommand)
            {
                // Example: with record 42 selected, _IndicacaoId becomes 42 and the selection is
                // cleared, and after the search 42 is selected again. With no selection, or an Id
                // of 0 or less, it stays -1 and the first result is selected instead.
                _IndicacaoId = -1;
                if (view_model.IndicacaoSelecionada?.Id > 0)
                {
                    _IndicacaoId = view_model.IndicacaoSelecionada.Id;
                }

                view_model.IndicacaoSelecionada = null;

                return;
            }
        }

        /// <summary>
        /// Evento chamado depois de executar um comando na Indicacao_ViewModel
        /// </summary>
        private void DepoisExecutarComando(object sender, EventArgs e)
        {
            Indicacao_ViewModel view_model = (Indicacao_ViewModel)sender;

            if (view_model.ComandoCancelado)
            {
                return;
            }

            // The failure is shown without returning, so a failed delete still reaches the refresh
            // below.
            if (!view_model.Sucesso)
            {
                LorlarenMessageBox.LorlarenBox.Show(view_model.RespostaComando, "Processo não executado", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning, null);
            }

            if (view_model.ComandoExecutado == view_model.ExcluirCommand)
            {
                if (!view_model.ComandoCancelado)
                {
                    // The refresh runs the before-search hook again. If the deleted record is
                    // still selected at that point, its Id is remembered, Find matches nothing,
                    // and no row ends up selected.
                    view_model.PesquisarCommand.Execute(sender);
                }
                return;
            }

            if (view_model.ComandoExecutado == view_model.PesquisarCommand)
            {
                if (_IndicacaoId != -1)
                {
                    // Find yields null when the remembered record is gone from the results. The
                    // early return then leaves nothing selected instead of falling back to the
                    // first row.
                    view_model.IndicacaoSelecionada = view_model.Indicacoes.Find(cid => cid.Id == _IndicacaoId);

                    return;
                }

                if (view_model.Indicacoes.Any())
                {
                    view_model.IndicacaoSelecionada = view_model.Indicacoes.First();
                }
            }
        }

        private void DataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (BtnSelecionar.IsEnabled && BtnSelecionar.IsVisible)
            {
                this.BtnSelecionar_Click(sender, e);
            }
        }

        private void BtnCadastrar_Click(object sender, RoutedEventArgs e)
        {
            // Needed because F5 calls this method directly, bypassing the button's own enabled and
            // visible state.
            if (!BtnCadastrar.IsEnabled || !BtnCadastrar.IsVisible)
            {
                return;
            }

            Indicacao_ViewModel view_model = this.DataContext as Indicacao_ViewModel;

            Indicacao indicacao = null;
            // Only a call with BtnAlterar as sender loads the selected record; any other sender
            // passes a null record, which opens a blank form.
            if (sender == BtnAlterar)
            {
                indicacao = view_model.IndicacaoSelecionada;

                if (indicacao == null || indicacao.Id == 0)
                {
                    LorlarenMessageBox.LorlarenBox.Show("Selecione um registro para continuar", "Nenhum registro selecionada", MessageBoxButton.OK, MessageBoxImage.Warning);

                    return;
                }
            }

            string uuid = PantherTabs.Instancia.AbrirAba(typeof(IndicacaoCadastro_Window), null, indicacao);
            AbasAguardando.Add(uuid);
        }

        private void BtnSelecionar_Click(object sender, RoutedEventArgs e)
        {
            Indicacao indicacao = (this.DataContext as Indicacao_ViewModel).IndicacaoSelecionada;
            if (indicacao == null || indicacao.Id == 0)
            {
                LorlarenMessageBox.LorlarenBox.Show("Selecione um registro para continuar", "Nenhum registro selecionada", MessageBoxButton.OK, MessageBoxImage.Warning);

                return;
            }

            // The chosen record stays in Tag after closing; BtnSair_Click stores null instead.
            this.Tag = indicacao;

            this.Close();
        }

        private void BtnSair_Click(object sender, RoutedEventArgs e)
        {
            this.Tag = null;

            this.Close();
        }

        private void TxtPesquisa_KeyDown(object sender, KeyEventArgs e)
        {
            // Ctrl+Enter moves focus from the search box into a non-empty grid, first selecting
            // row 0 when nothing is selected.
            if (e.Key == Key.Return && e.KeyboardDevice.Modifiers == ModifierKeys.Control && GradeResultado.Items.Count > 0)
            {
                if (GradeResultado.SelectedItem == null)
                {
                    GradeResultado.SelectedItem = GradeResultado.Items[0];
                }

                GradeResultado.Focus();
                // SelectedIndex is valid because the step above guarantees a selection. The
                // current cell goes on the first column of that row, and then an edit is begun and
                // committed.
                GradeResultado.CurrentCell = new DataGridCellInfo(GradeResultado.Items[GradeResultado.SelectedIndex], GradeResultado.Columns[0]);
                GradeResultado.BeginEdit();
                GradeResultado.CommitEdit();
                e.Handled = true;
            }
        }

        #endregion
    }
}
