/*
 * Searchable list of FormaCobranca records that works in two modes, chosen by AbaUuid. Hosted in a
 * tab, it offers register, edit and delete. As a standalone window, it offers select and exit and
 * returns the chosen record through Tag. The view model's before and after command events drive
 * the flow: before a search, the selected Id is saved and the selection cleared; after it, the
 * list is optionally narrowed to sale-visible entries and the selection is restored. Edit tabs
 * opened from here are tracked in AbasAguardando, and closing one triggers a new search.
 */
namespace Lorlaren.UI.Desktop.Window
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Input;
    using MahApps.Metro.Controls;
    using LorlarenMessageBox;
    using Lorlaren.Business;
    using Lorlaren.Core.Model;
    using Lorlaren.Tools;
    using Lorlaren.UI.Desktop.Shared;
    using Lorlaren.UI.ViewModel;

    /// <summary>
    /// Lógica interna para FormaCobrancaListagem_Window.xaml
    /// </summary>
    public partial class FormaCobrancaListagem_Window : MetroWindow, IPantherWindow
    {
        #region + Variaveis +

        // Variaveis - Informar qual aba pertence
        private int _FormaId = -1;

        #endregion

        #region + Construtor +

        public FormaCobrancaListagem_Window()
        {
            InitializeComponent();

            this.IsVendaFiltro = false;
        }

        /// <summary>
        /// During OnInitialized this value is copied into the view model's NomeFiltro, and when it
        /// is not null it triggers an immediate search, so it must be set before the window
        /// initializes.
        /// </summary>
        public string TextoPesquisa { get; set; }

        /// <summary>
        /// When true, each search result is reduced to the entries whose ExibirNaVenda is true.
        /// </summary>
        public bool IsVendaFiltro { get; set; }

        #endregion

        #region + Eventos de Tela +

        public void OnInitialized(object sender, RoutedEventArgs e)
        {
            // Botões
            BtnCadastrar.Visibility = !Funcoes.IsNull(AbaUuid) ? Visibility.Visible : Visibility.Collapsed;
            // A non-null AbaUuid means the window lives in a tab, so the management buttons show.
            // Otherwise only Selecionar and Sair show, and the window acts as a picker.
            BtnAlterar.Visibility = !Funcoes.IsNull(AbaUuid) ? Visibility.Visible : Visibility.Collapsed;
            BtnExcluir.Visibility = !Funcoes.IsNull(AbaUuid) ? Visibility.Visible : Visibility.Collapsed;
            BtnSelecionar.Visibility = Funcoes.IsNull(AbaUuid) ? Visibility.Visible : Visibility.Collapsed;
            BtnSair.Visibility = Funcoes.IsNull(AbaUuid) ? Visibility.Visible : Visibility.Collapsed;
            FuncoesDesktop.SetarFoco(TxtPesquisa);

            //Conteudo da janela
            this.DataContext = new FormaCobranca_ViewModel();
            (this.DataContext as FormaCobranca_ViewModel).AntesExecutarComando += AntesExecutarComando;
            (this.DataContext as FormaCobranca_ViewModel).DepoisExecutarComando += DepoisExecutarComando;

            // Ajuste do Botão mostrar / Abrir
            if (!Sessao.Current.PermiteAcesso(NivelAcessoBll.NivFormaCobrancaAlterar) && Sessao.Current.PermiteAcesso(NivelAcessoBll.NivFormaCobrancaVisualizar))
            {
                // A user with view permission but without edit permission keeps the Alterar
                // button, relabelled Visualizar with a lock icon.
                BtnAlterar_Icone.Kind = MaterialDesignThemes.Wpf.PackIconKind.Lock;
                BtnAlterar_Texto.Text = "Visualizar";
            }

            // Abas
            AbasAguardando = new List<string>();
            // Subscribing to the shared PantherTabs instance makes this window hear about every
            // tab that closes, including its own.
            PantherTabs.Instancia.AoFecharUmaAba += AoFecharUmaAba;

            var _vm = this.DataContext as FormaCobranca_ViewModel;
            _vm.NomeFiltro = this.TextoPesquisa;
            
            // Faz a pesquisa Pendente.
            if (!Funcoes.IsNull(this.TextoPesquisa))
            {
                (this.DataContext as FormaCobranca_ViewModel).PesquisarCommand.Execute(null);
            }
        }

        public void PantherPreviewKeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = true; // Define o evento como já tratado

            if (e.Key == Key.F5)
            {
                // F5 always routes to BtnCadastrar_Click, which returns early on its own when the
                // button is hidden or disabled. F6 and Escape check visibility here instead.
                BtnCadastrar_Click(this.BtnCadastrar, e);
            }
            else if (e.Key == Key.F6 && BtnSelecionar.IsVisible)
            {
                BtnSelecionar_Click(this.BtnSelecionar, e);
            }
            else if (e.Key == Key.Escape && BtnSair.IsVisible)
            {
                BtnSair_Click(this.BtnSair, e);
            }
            else
            {
                e.Handled = false; // Desta forma, a sinalização indica que não existe tratativa para a tecla indica neste evento
            }
        }

        #endregion

        #region + Tratar Abas +

        public void AoFecharUmaAba(object sender, EventArgs e)
        {
            // When the closing tab is this window's own, the handler unsubscribes, so the shared
            // PantherTabs instance stops holding and calling it.
            if ((e as PantherEventArgs).Texto == AbaUuid)
            {
                PantherTabs.Instancia.AoFecharUmaAba -= AoFecharUmaAba;
                return;
            }
            var uuid = ((PantherEventArgs)e).Texto;

            // Only tabs opened from this list trigger a refresh. The uuid is removed afterwards,
            // so a repeated notification for it does nothing.
            if (AbasAguardando.Contains(uuid)) // o uuid pertence a esta lista?
            {
                var _vm = this.DataContext as FormaCobranca_ViewModel;
                _vm.PesquisarCommand.Execute(null);

                AbasAguardando.Remove(uuid);
                FuncoesDesktop.SetarFoco(TxtPesquisa);
            }
        }

        public string AbaUuid { get; set; }
        public List<string> AbasAguardando { get; set; }

        #endregion

        #region + Eventos da janela +

        private void AntesExecutarComando(object sender, EventArgs e)
        {
            var _vm = (FormaCobranca_ViewModel)sender;

            // Delete is guarded twice. A missing or unsaved (Id 0) selection cancels it with a
            // message; otherwise the user must answer Yes, and any other answer sets
            // ComandoCancelado.
            if (_vm.ComandoExecutado == _vm.ExcluirCommand)
            {
                // Verificar se existe elemento selecionado
                if (_vm.FormaCobrancaSelecionada is null || _vm.FormaCobrancaSelecionada.Id == 0)
                {
                    LorlarenBox.Show("Selecione um registro para continuar", "Nenhuma registro selecionado", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    _vm.ComandoCancelado = true;
                }

                // Mensagem de alerta da exclusão
                if (!_vm.ComandoCancelado)
                {
                    var resultado = LorlarenBox.Show($"Você realmente deseja excluir este registro \"{_vm.FormaCobrancaSelecionada.Nome}\"?", "Excluir", MessageBoxButton.YesNo, MessageBoxImage.Question);
                    _vm.ComandoCancelado = resultado != MessageBoxResult.Yes;
                }
            }
            // Guarda o Id do produto selecionado antes de pesquisar
            else if (_vm.ComandoExecutado == _vm.PesquisarCommand)
            {
                // The reset to -1 comes first, so a search started without a valid selection later
                // falls back to selecting the first result.
                _FormaId = -1;

                if (!(_vm.FormaCobrancaSelecionada is null) && _vm.FormaCobrancaSelecionada.Id > 0)
                {
                    _FormaId = _vm.FormaCobrancaSelecionada.Id;
                }

                // Limpa a seleção para não dar erro
                _vm.FormaCobrancaSelecionada = null;
            }
        }

        private void DepoisExecutarComando(object sender, EventArgs e)
        {
            var _vm = (FormaCobranca_ViewModel)sender;

            // Cancelled commands end silently, and failures show RespostaComando and stop. The
            // refresh and reselection steps below therefore run only after a success.
            if (_vm.ComandoCancelado)
            {
                return;
            }
            else if (!_vm.ComandoCancelado && !_vm.Sucesso)
            {
                LorlarenBox.Show(_vm.RespostaComando, "Processo não executado", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            if (_vm.ComandoExecutado == _vm.ExcluirCommand && !_vm.ComandoCancelado)
            {
                // A successful delete starts a new search, which passes through
                // AntesExecutarComando and this handler again to rebuild the list and the
                // selection.
                _vm.PesquisarCommand.Execute(null);
            }
            else if (_vm.ComandoExecutado == _vm.PesquisarCommand)
            {

                if (IsVendaFiltro)
                {
                    // FindAll returns a new list, and FormasCobranca is replaced with only the
                    // entries whose ExibirNaVenda is true.
                    _vm.FormasCobranca = _vm.FormasCobranca.FindAll(f => f.ExibirNaVenda == true && IsVendaFiltro);
                }

                // Seleciona o produto selecionado
                if (_FormaId != -1)
                {
                    // Find returns null when the saved Id is no longer in the results. For
                    // example, after deleting the selected record with Id 7, the selection stays
                    // empty rather than jumping to another row.
                    _vm.FormaCobrancaSelecionada = _vm.FormasCobranca.Find(cid => cid.Id == _FormaId);
                }
                else if (_vm.FormasCobranca.Any())
                {
                    // With no saved Id, the first result becomes selected. An empty result leaves
                    // the selection null.
                    _vm.FormaCobrancaSelecionada = _vm.FormasCobranca.First();
                }
            }
        }

        private void DataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Double-clicking a row acts as Selecionar only in picker mode, when that button is
            // both visible and enabled.
            if (BtnSelecionar.IsEnabled == true && BtnSelecionar.IsVisible == true)
            {
                BtnSelecionar_Click(sender, e);
            }
        }

        private void ComboBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Delete clears the status filter by setting StatusFiltro to null and consumes the
            // key. Every other key passes through.
            e.Handled = true;

            // Usuário solicitou excluir o selecionado
            if (e.Key == Key.Delete)
            {
                (this.DataContext as FormaCobranca_ViewModel).StatusFiltro = null;
            }
            else
            {
                e.Handled = false;
            }
        }

        private void TxtPesquisa_KeyDown(object sender, KeyEventArgs e)
        {
            // Ctrl+Enter moves from the search box into the grid. It selects the first row when
            // none is selected, focuses the grid and sets the current cell to the first column of
            // the selected row. BeginEdit followed at once by CommitEdit leaves no edit open.
            if (e.Key == Key.Enter && e.KeyboardDevice.Modifiers == ModifierKeys.Control)
            {
                if (GradeResultado.Items.Count > 0)
                {
                    if (GradeResultado.SelectedItem == null)
                    {
                        GradeResultado.SelectedItem = GradeResultado.Items[0];
                    }
                    GradeResultado.Focus();
                    GradeResultado.CurrentCell = new DataGridCellInfo(GradeResultado.Items[GradeResultado.SelectedIndex], GradeResultado.Columns[0]);
                    GradeResultado.BeginEdit();
                    GradeResultado.CommitEdit();
                    e.Handled = true;
                }
            }
        }

        private void BtnCadastrar_Click(object sender, RoutedEventArgs e)
        {
            // This guard stops the F5 shortcut from opening a tab while the button is hidden, as
            // it is in picker mode.
            if (BtnCadastrar.IsEnabled == false || BtnCadastrar.IsVisible == false)
            {
                return;
            }

            var vm = this.DataContext as FormaCobranca_ViewModel;
            FormaCobranca formaCobranca = null;

            // The same handler serves Alterar. With that sender it edits the selected record;
            // otherwise formaCobranca stays null and the tab opens for a new record.
            if (sender == BtnAlterar)
            {
                formaCobranca = vm.FormaCobrancaSelecionada;

                // Verificar se existe elemento selecionado
                if (formaCobranca is null || formaCobranca.Id == 0)
                {
                    LorlarenBox.Show("Selecione um registro para continuar", "Nenhum registro selecionado", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }
            }

            var uuid = PantherTabs.Instancia.AbrirAba(typeof(FormaCobrancaCadastro_Window), null, formaCobranca);
            // The returned uuid is remembered so that AoFecharUmaAba can refresh the list when
            // that tab closes.
            AbasAguardando.Add(uuid);
        }

        private void BtnSelecionar_Click(object sender, RoutedEventArgs e)
        {
            var FormaSelect = (this.DataContext as FormaCobranca_ViewModel).FormaCobrancaSelecionada;

            // Verificar se existe elemento selecionado
            if (FormaSelect is null || FormaSelect.Id == 0)
            {
                LorlarenBox.Show("Selecione uma deposito para continuar", "Nenhuma deposito selecionada", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            // The chosen record is handed back through Tag. BtnSair_Click sets Tag to null, so a
            // caller can tell an exit from a selection.
            Tag = FormaSelect;
            Close();
        }

        private void BtnSair_Click(object sender, RoutedEventArgs e)
        {
            Tag = null;
            Close();
        }

        #endregion
    }
}
