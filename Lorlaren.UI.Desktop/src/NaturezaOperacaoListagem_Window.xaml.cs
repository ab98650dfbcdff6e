/*
 * Lists NaturezaOperacao records in a window with two modes, chosen by AbaUuid. When it is set,
 * the window acts as a tab with create, edit and delete buttons. When it is null, the window acts
 * as a picker: it shows Select and Exit and returns the chosen record through Tag before closing.
 * Edit forms open as PantherTabs tabs, and when one closes the list is searched again. The view
 * model raises events before and after each command, which the window uses to confirm deletes and
 * to keep the current selection across searches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MaterialDesignThemes.Wpf;
using MahApps.Metro.Controls;
using Lorlaren.UI.Desktop.Shared;
using Lorlaren.UI.ViewModel;
using Lorlaren.Business;
using Lorlaren.Core.Model;
using Lorlaren.Tools;

namespace Lorlaren.UI.Desktop.Window
{
    public partial class NaturezaOperacaoListagem_Window : MetroWindow, IPantherWindow
    {
        /// <summary>
        /// Id of the row selected just before a search, kept so DepoisExecutarComando can select it
        /// again in the new results; -1 means nothing was selected.
        /// </summary>
        int _NaturezaOperacaoId = -1;

        public NaturezaOperacaoListagem_Window()
        {
            InitializeComponent();
        }

        #region Propriedades

        /// <summary>
        /// Operacao and TextoPesquisa are copied into the view model's search filters in
        /// OnInitialized, so they must be set before the window initializes.
        /// </summary>
        public EntradaSaida? Operacao { get; set; }

        public string TextoPesquisa { get; set; }

        #endregion

        #region Eventos da janela

        /// <summary>
        /// Método executado ao carregar a tela
        /// </summary>
        public void OnInitialized(object sender, RoutedEventArgs e)
        {
            // When Funcoes.IsNull(AbaUuid) is false the window is a tab and shows the editing
            // buttons; otherwise it is a picker and shows Select and Exit instead.
            BtnCadastrar.Visibility = !Funcoes.IsNull(AbaUuid) ? Visibility.Visible : Visibility.Collapsed;
            BtnAlterar.Visibility = !Funcoes.IsNull(AbaUuid) ? Visibility.Visible : Visibility.Collapsed;
            BtnExcluir.Visibility = !Funcoes.IsNull(AbaUuid) ? Visibility.Visible : Visibility.Collapsed;
            BtnSelecionar.Visibility = Funcoes.IsNull(AbaUuid) ? Visibility.Visible : Visibility.Collapsed;
            BtnSair.Visibility = Funcoes.IsNull(AbaUuid) ? Visibility.Visible : Visibility.Collapsed;

            // A user who may view but not alter still gets BtnAlterar, relabelled Visualizar with
            // another icon; it opens the same edit window.
            if (!Sessao.Current.PermiteAcesso(NivelAcessoBll.NivNaturezaOperacaoAlterar) && Sessao.Current.PermiteAcesso(NivelAcessoBll.NivNaturezaOperacaoVisualizar))
            {
                BtnAlterar_Icone.Kind = PackIconKind.OpenInBrowser;
                BtnAlterar_Texto.Text = "Visualizar";
            }

            // The before and after handlers are attached before any search runs, so the initial
            // search below already passes through them.
            DataContext = new NaturezaOperacao_ViewModel();
            (DataContext as NaturezaOperacao_ViewModel).AntesExecutarComando += AntesExecutarComando;
            (DataContext as NaturezaOperacao_ViewModel).DepoisExecutarComando += DepoisExecutarComando;

            // The list must exist before the tab-close subscription, because AoFecharUmaAba reads
            // it.
            AbasAguardando = new List<string>();
            PantherTabs.Instancia.AoFecharUmaAba += AoFecharUmaAba;

            (DataContext as NaturezaOperacao_ViewModel).EntradaSaidaBusca = Operacao;
            (DataContext as NaturezaOperacao_ViewModel).NomeBusca = TextoPesquisa;
            
            // The search runs at once only when a search text was passed in.
            if (!Funcoes.IsNull(TextoPesquisa))
                (DataContext as NaturezaOperacao_ViewModel).PesquisarCommand.Execute(null);

            FuncoesDesktop.SetarFoco(TxtNome);
        }

        /// <summary>
        /// Método que trata eventos de KeyDown para toda janela
        /// </summary>
        public void PantherPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // The key is marked handled up front; the final else clears it, so keys other than F5,
            // F6 and Escape still reach the controls.
            e.Handled = true;

            if (e.Key == Key.F5)
            {
                // F5 passes BtnCadastrar as the sender, so it always opens a blank form and never
                // an edit; in picker mode the button is hidden and the call returns at once.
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
            {
                e.Handled = false;
            }
        }

        #endregion

        #region Eventos de clique de botões

        /// <summary>
        /// Evento do botão que executa o Cadastrar e o Alterar
        /// </summary>
        /// <param name="sender">Componente em que clicar</param>
        /// <param name="e">Evento do clique</param>
        private void BtnCadastrar_Click(object sender, RoutedEventArgs e)
        {
            // Hidden in picker mode, so creating and editing do nothing there.
            if (!BtnCadastrar.IsEnabled || !BtnCadastrar.IsVisible) return;

            NaturezaOperacao_ViewModel ViewModel = DataContext as NaturezaOperacao_ViewModel;
            NaturezaOperacao Objeto = null;

            // BtnAlterar shares this handler, and only then is the selected record passed;
            // otherwise Objeto stays null and the form opens empty for a new record.
            if (ReferenceEquals(sender, BtnAlterar))
            {
                Objeto = ViewModel.NaturezaSelecionada;
                if (Objeto == null || Objeto.Id == 0)
                {
                    LorlarenMessageBox.LorlarenBox.Show("Selecione um registro para continuar", "Nenhum registro selecionada", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }
            }

            // The new tab's Uuid is recorded so that closing it triggers a refresh in
            // AoFecharUmaAba.
            string AbaUuid = PantherTabs.Instancia.AbrirAba(typeof(NaturezaOperacaoCadastro_Window), null, Objeto);
            AbasAguardando.Add(AbaUuid);
        }

        /// <summary>
        /// A double-click selects a row only in picker mode; in tab mode it does nothing.
        /// </summary>
        private void DataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (BtnSelecionar.IsEnabled && BtnSelecionar.IsVisible)
                BtnSelecionar_Click(sender, e);
        }

        /// <summary>
        /// Evento do botão que retorna o objeto selecionado para janela pai
        /// </summary>
        /// <param name="sender">Componente em que clicar</param>
        /// <param name="e">Evento do clique</param>
        private void BtnSelecionar_Click(object sender, RoutedEventArgs e)
        {
            NaturezaOperacao Objeto = (DataContext as NaturezaOperacao_ViewModel).NaturezaSelecionada;

            if (Objeto == null || Objeto.Id == 0)
            {
                LorlarenMessageBox.LorlarenBox.Show("Selecione um registro para continuar", "Nenhum registro selecionada", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            // Tag carries the chosen record back to the opener; BtnSair_Click sets it to null to
            // signal that nothing was chosen.
            Tag = Objeto;

            Close();
        }

        /// <summary>
        /// Evento do botão que sai da janela sem selecionar registro
        /// </summary>
        /// <param name="sender">Componente em que clicar</param>
        /// <param name="e">Evento do clique</param>
        private void BtnSair_Click(object sender, RoutedEventArgs e)
        {
            Tag = null;
            Close();
        }

        #endregion

        #region Eventos das abas

        /// <summary>
        /// Identificador da aba em que a tela está aberta
        /// </summary>
        public string AbaUuid { get; set; }

        /// <summary>
        /// Lista com as telas que estão abertar esperando receber um resultado
        /// </summary>
        public List<string> AbasAguardando { get; set; }

        /// <summary>
        /// Método que trata o evento do fechamento de uma aba
        /// </summary>
        public void AoFecharUmaAba(object sender, EventArgs e)
        {
            // The event fires for every tab; when this window's own tab closes, it unsubscribes
            // from the shared PantherTabs instance and stops.
            if ((e as PantherEventArgs).Texto == AbaUuid)
            {
                PantherTabs.Instancia.AoFecharUmaAba -= AoFecharUmaAba;
                return;
            }
            string TabUuid = (e as PantherEventArgs).Texto;
            
            // Only tabs opened from this list trigger a new search. Each Uuid is removed after
            // use, so it refreshes the list once.
            if (AbasAguardando.Contains(TabUuid))
            {
                (DataContext as NaturezaOperacao_ViewModel).PesquisarCommand.Execute(null);
                AbasAguardando.Remove(TabUuid);

                FuncoesDesktop.SetarFoco(TxtNome);
            }
        }

        #endregion

        #region Eventos da ViewModel

        /// <summary>
        /// Runs before every view model command; setting ComandoCancelado stops the command and
        /// makes DepoisExecutarComando return early.
        /// </summary>
        private void AntesExecutarComando(object sender, EventArgs e)
        {
            NaturezaOperacao_ViewModel ViewModel = (NaturezaOperacao_ViewModel)sender;

            if (ReferenceEquals(ViewModel.ComandoExecutado, ViewModel.ExcluirCommand))
            {
                // With no selection, or an unsaved one with Id 0, the delete is cancelled and the
                // confirmation below is skipped.
                if (ViewModel.NaturezaSelecionada == null || ViewModel.NaturezaSelecionada.Id == 0)
                {
                    LorlarenMessageBox.LorlarenBox.Show("Selecione um registro para continuar", "Nenhum registro selecionada", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    ViewModel.ComandoCancelado = true;
                }

                // Any answer other than Yes cancels the delete.
                if (!ViewModel.ComandoCancelado)
                    ViewModel.ComandoCancelado = !(LorlarenMessageBox.LorlarenBox.Show($"Você realmente deseja excluir a natureza \"{ViewModel.NaturezaSelecionada.Nome}\"?", "Excluir", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes);
            }
            else if (ReferenceEquals(ViewModel.ComandoExecutado, ViewModel.PesquisarCommand))
            {
                // Example: with Id 7 selected, _NaturezaOperacaoId becomes 7 and the selection is
                // cleared; after the search, DepoisExecutarComando looks up Id 7 in the new
                // results.
                _NaturezaOperacaoId = -1;

                if (ViewModel.NaturezaSelecionada?.Id > 0)
                {
                    _NaturezaOperacaoId = ViewModel.NaturezaSelecionada.Id;
                }

                ViewModel.NaturezaSelecionada = null;
            }
        }

        /// <summary>
        /// Cancelled commands stop here. A failure shows RespostaComando but still goes on to the
        /// per-command handling below.
        /// </summary>
        private void DepoisExecutarComando(object sender, EventArgs e)
        {
            NaturezaOperacao_ViewModel ViewModel = (NaturezaOperacao_ViewModel)sender;

            if (ViewModel.ComandoCancelado) return;

            if (!ViewModel.Sucesso)
            {
                LorlarenMessageBox.LorlarenBox.Show(ViewModel.RespostaComando, "Processo não executado", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }

            if (ReferenceEquals(ViewModel.ComandoExecutado, ViewModel.ExcluirCommand))
            {
                // After a delete the list is refreshed through PesquisarCommand, which runs both
                // handlers again.
                if (!ViewModel.ComandoCancelado)
                    ViewModel.PesquisarCommand.Execute(sender);
            }
            else if (ReferenceEquals(ViewModel.ComandoExecutado, ViewModel.PesquisarCommand))
            {
                // If a row was selected before the search, its Id is looked up again; otherwise
                // the first result is selected when there is one.
                if (_NaturezaOperacaoId != -1)
                {
                    ViewModel.NaturezaSelecionada = ViewModel.Naturezas.Find(cid => cid.Id == _NaturezaOperacaoId);
                }
                else if (ViewModel.Naturezas.Any())
                {
                    ViewModel.NaturezaSelecionada = ViewModel.Naturezas.First();
                }
            }
        }

        #endregion      

        #region Teclas de atalho

        private void TxtNome_KeyDown(object sender, KeyEventArgs e)
        {
            // Ctrl+Enter in the name box moves focus into the results grid and selects the first
            // row if none is selected.
            if (e.Key == Key.Return && e.KeyboardDevice.Modifiers == ModifierKeys.Control)
            {
                if (GradeResultado.Items.Count > 0)
                {
                    if (GradeResultado.SelectedItem == null)
                        GradeResultado.SelectedItem = GradeResultado.Items[0];

                    GradeResultado.Focus();
                    // Making the selected row's first cell current, then beginning and committing
                    // an edit, puts keyboard focus on that cell so navigation starts there.
                    GradeResultado.CurrentCell = new DataGridCellInfo(GradeResultado.Items[GradeResultado.SelectedIndex], GradeResultado.Columns[0]);
                    GradeResultado.BeginEdit();
                    GradeResultado.CommitEdit();

                    e.Handled = true;
                }
            }
        }

        private void ComboBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Delete clears the in/out filter and Enter runs the search; other keys are left
            // unhandled for the ComboBox.
            e.Handled = true;

            if (e.Key == Key.Delete)
            {
                (DataContext as NaturezaOperacao_ViewModel).EntradaSaidaBusca = null;
            }
            else if (e.Key == Key.Return)
            {
                (DataContext as NaturezaOperacao_ViewModel).PesquisarCommand.Execute(null);
            }
            else
            {
                e.Handled = false;
            }
        }

        #endregion
    }
}
