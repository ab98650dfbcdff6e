/*
 * Lists units of measure with a search box, and works in one of two modes chosen by AbaUuid.
 * Inside a tab it shows the create, edit and delete buttons. Without a tab id it acts as a picker
 * whose Selecionar and Sair buttons close the window and return the choice in Tag. Create and edit
 * open UnidadeMedidaCadastro_Window in new tabs whose ids go into AbasAguardando, and the list is
 * searched again when one of those tabs closes. The view model's before and after command hooks
 * confirm deletions and keep the selected row, matched by id, across each search.
 */
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using Lorlaren.UI.Desktop.Shared;
using Lorlaren.UI.ViewModel;
using LorlarenMessageBox;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Lorlaren.UI.Desktop.Window
{
    /// <summary>
    /// Lógica interna para UnidadeMedidaListagem_Window.xaml
    /// </summary>
    public partial class UnidadeMedidaListagem_Window : MahApps.Metro.Controls.MetroWindow, IPantherWindow
    {
        public UnidadeMedidaListagem_Window()
        {
            InitializeComponent();
        }

        public string TextoPesquisa { get; set; }

        public void OnInitialized(object sender, RoutedEventArgs e)
        {
            // Visibility is decided once here, so AbaUuid must already be set when OnInitialized
            // runs.
            BtnCadastrar.Visibility = !Funcoes.IsNull(AbaUuid) ? Visibility.Visible : Visibility.Collapsed;
            BtnAlterar.Visibility = !Funcoes.IsNull(AbaUuid) ? Visibility.Visible : Visibility.Collapsed;
            BtnExcluir.Visibility = !Funcoes.IsNull(AbaUuid) ? Visibility.Visible : Visibility.Collapsed;

            BtnSelecionar.Visibility = Funcoes.IsNull(AbaUuid) ? Visibility.Visible : Visibility.Collapsed;
            BtnSair.Visibility = Funcoes.IsNull(AbaUuid) ? Visibility.Visible : Visibility.Collapsed;

            // A user who may view but not change records keeps the edit button, relabelled as
            // Visualizar with an eye icon; it still opens the same Cadastro window.
            if (!Lorlaren.Business.Sessao.Current.PermiteAcesso(Lorlaren.Business.NivelAcessoBll.NivUnidadeMedidaAlterar) 
                && Lorlaren.Business.Sessao.Current.PermiteAcesso(Lorlaren.Business.NivelAcessoBll.NivUnidadeMedidaVisualizar) )
            {
                BtnAlterar_Icone.Kind = MaterialDesignThemes.Wpf.PackIconKind.Eye;
                BtnAlterar_Texto.Text = "Visualizar";
            }

            this.DataContext = new UnidadeMedida_ViewModel();
            (this.DataContext as UnidadeMedida_ViewModel).AntesExecutarComando += AntesExecutarComando;
            (this.DataContext as UnidadeMedida_ViewModel).DepoisExecutarComando += DepoisExecutarComando;

            // The list is created before subscribing, because AoFecharUmaAba reads it.
            AbasAguardando = new List<string>();
            PantherTabs.Instancia.AoFecharUmaAba += AoFecharUmaAba;

            (this.DataContext as UnidadeMedida_ViewModel).ParametroBusca = this.TextoPesquisa;
            // ParametroBusca always receives TextoPesquisa, but the initial search runs only when
            // Funcoes.IsNull does not report the text as empty.
            if (!Funcoes.IsNull(this.TextoPesquisa))
                (this.DataContext as UnidadeMedida_ViewModel).PesquisarCommand.Execute(null);

            FuncoesDesktop.SetarFoco(TxtPesquisa);
        }

        public void PantherPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // F5 goes through BtnCadastrar_Click with the button as sender, so in picker mode,
            // where that button is collapsed, the key is consumed and does nothing.
            e.Handled = true;
            if (e.Key == Key.F5)
            {
                this.BtnCadastrar_Click(BtnCadastrar, e);
                return;
            }
            else if (e.Key == Key.F6)
            {
                if (BtnSelecionar.IsEnabled && BtnSelecionar.IsVisible)
                    this.BtnSelecionar_Click(BtnSelecionar, e);
                return;
            }
            else if (e.Key == Key.Escape)
            {
                if (BtnSair.IsEnabled && BtnSair.IsVisible)
                    this.BtnSair_Click(BtnSair, e);
                return;
            }
            e.Handled = false;
        }

        public string AbaUuid { get; set; }
        public List<string> AbasAguardando { get; set; }
        public void AoFecharUmaAba(object sender, EventArgs e)
        {
            // When this window's own tab closes, it unsubscribes from the shared PantherTabs
            // instance, so that instance no longer calls it.
            if ((e as PantherEventArgs).Texto == AbaUuid)
            {
                PantherTabs.Instancia.AoFecharUmaAba -= AoFecharUmaAba;
                return;
            }
            string uuid = ((PantherEventArgs)e).Texto;
            // Only tabs opened from this list trigger a refresh, and each id is removed once it
            // has been handled.
            if (AbasAguardando.Contains(uuid))
            {
                (this.DataContext as UnidadeMedida_ViewModel).PesquisarCommand.Execute(null);
                AbasAguardando.Remove(uuid);
                FuncoesDesktop.SetarFoco(TxtPesquisa);
            }
        }

        /// <summary>
        /// Id of the row selected before a search, so that the row can be selected again
        /// afterwards; -1 means there is nothing to restore.
        /// </summary>
        private int _UnidadeMedidaId = -1;

        private void AntesExecutarComando(object sender, EventArgs e)
        {
            UnidadeMedida_ViewModel _Vm = (UnidadeMedida_ViewModel)sender;

            // Deleting with no selection, or with a selection whose Id is 0, is cancelled after a
            // message; otherwise the command goes ahead only if the user answers Yes.
            if (_Vm.ComandoExecutado == _Vm.ExcluirCommand)
            {
                if (_Vm.UnidadeMedidaSelecionada == null || _Vm.UnidadeMedidaSelecionada.Id == 0)
                {
                    LorlarenBox.Show("Selecione uma departamento para continuar", "Nenhuma departamento selecionada", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    _Vm.ComandoCancelado = true;
                }

                if (!_Vm.ComandoCancelado)
                {
                    _Vm.ComandoCancelado = !(LorlarenBox.Show("Você realmente deseja excluir a departamento \"" + _Vm.UnidadeMedidaSelecionada.Nome + "\"?",
                    "Excluir", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes);
                }
            }
            else if (_Vm.ComandoExecutado == _Vm.PesquisarCommand)
            {
                // Example: with the row of Id 7 selected, 7 is stored here and the selection is
                // cleared; after the search DepoisExecutarComando selects the Unidades item with
                // Id 7 again.
                _UnidadeMedidaId = -1;
                if (_Vm.UnidadeMedidaSelecionada?.Id > 0)
                {
                    _UnidadeMedidaId = _Vm.UnidadeMedidaSelecionada.Id;
                }
                _Vm.UnidadeMedidaSelecionada = null;
            }
        }

        private void DepoisExecutarComando(object sender, EventArgs e)
        {
            UnidadeMedida_ViewModel _Vm = (UnidadeMedida_ViewModel)sender;

            // A command cancelled in AntesExecutarComando shows nothing and skips every follow-up
            // below.
            if (_Vm.ComandoCancelado) return;

            // A failure shows the warning but does not return, so a failed delete still reaches
            // the refresh below.
            if (!_Vm.Sucesso)
            {
                LorlarenBox.Show(_Vm.RespostaComando, "Processo não executado", MessageBoxButton.OK, MessageBoxImage.Warning);
            }

            if (_Vm.ComandoExecutado == _Vm.ExcluirCommand)
            {
                if (!_Vm.ComandoCancelado)
                {
                    // The refresh goes through PesquisarCommand, so the search hooks here save and
                    // restore the selection once again.
                    _Vm.PesquisarCommand.Execute(sender);
                }
            }
            else if (_Vm.ComandoExecutado == _Vm.PesquisarCommand)
            {
                if (_UnidadeMedidaId != -1)
                {
                    _Vm.UnidadeMedidaSelecionada = _Vm.Unidades.Find(cid => cid.Id == _UnidadeMedidaId);
                }
                else
                {
                    // With no stored id, the first row is selected; an empty result leaves the
                    // selection null, as it was cleared before the search.
                    if (_Vm.Unidades.Any())
                    {
                        _Vm.UnidadeMedidaSelecionada = _Vm.Unidades.First();
                    }
                }
            }

        }

        private void TxtPesquisa_KeyDown(object sender, KeyEventArgs e)
        {
            // Ctrl+Enter moves the keyboard into the grid. If no row is selected it picks the
            // first one, then makes the first column of the selected row the current cell and runs
            // BeginEdit and CommitEdit on it at once, so no edit stays open. Marking the event
            // handled keeps the Return from going any further.
            if (e.Key == Key.Return && e.KeyboardDevice.Modifiers == ModifierKeys.Control && GradeResultado.Items.Count > 0)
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

        #region Botoes
        private void BtnCadastrar_Click(object sender, RoutedEventArgs e)
        {
            // BtnAlterar and the F5 key also call this method. A disabled or hidden button returns
            // at once, while a sender that is not a Button skips the check.
            if (sender is Button)
            {
                if (!(sender as Button).IsEnabled || !(sender as Button).IsVisible) return;
            }

            UnidadeMedida_ViewModel _Vm = this.DataContext as UnidadeMedida_ViewModel;
            UnidadeMedida unidadeMedida = null;

            // A new record passes null to AbrirAba, and an edit passes the selected record, which
            // must have a non-zero Id.
            if (sender == BtnAlterar)
            {
                unidadeMedida = _Vm.UnidadeMedidaSelecionada;
                if (unidadeMedida == null || unidadeMedida.Id == 0)
                {
                    LorlarenBox.Show("Selecione um registro para continuar", "Nenhum registro selecionada", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }
            }

            string novaAba = Shared.PantherTabs.Instancia.AbrirAba(typeof(UnidadeMedidaCadastro_Window), null, unidadeMedida);
            // The tab id is kept so that AoFecharUmaAba refreshes the list when that tab closes.
            this.AbasAguardando.Add(novaAba);
        }

        private void DataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A double-click picks the row only in picker mode; inside a tab it does nothing.
            if (BtnSelecionar.IsEnabled && BtnSelecionar.IsVisible)
                this.BtnSelecionar_Click(sender, e);
        }

        private void BtnSelecionar_Click(object sender, RoutedEventArgs e)
        {
            UnidadeMedida unidadeMedida = (this.DataContext as UnidadeMedida_ViewModel).UnidadeMedidaSelecionada;
            if (unidadeMedida == null || unidadeMedida.Id == 0)
            {
                LorlarenBox.Show("Selecione um registro para continuar", "Nenhum registro selecionada", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            // The chosen record goes back to the caller in Tag, while Sair sets Tag to null to
            // mean that nothing was chosen.
            this.Tag = unidadeMedida;
            this.Close();
        }

        private void BtnSair_Click(object sender, RoutedEventArgs e)
        {
            this.Tag = null;
            this.Close();
        }
        #endregion
    }
}
