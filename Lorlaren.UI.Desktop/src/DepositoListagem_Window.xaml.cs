/*
 * Lists deposits in one of two modes chosen by AbaUuid. With AbaUuid empty, the window is a picker
 * whose Selecionar and Sair buttons hand a chosen Deposito back through Tag. Otherwise it shows
 * register, edit and delete buttons that open DepositoCadastro_Window in tabs. Deposito_ViewModel
 * runs the commands, and the window hooks its before and after events to confirm deletions and to
 * keep the grid selection across searches. Each tab it opens is remembered in AbasAguardando, and
 * closing one of them reruns the search. OnInitialized must run before the key and click handlers,
 * since it creates the view model and that list.
 */
using MahApps.Metro.Controls;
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
using LorlarenMessageBox;
using Lorlaren.Business;

namespace Lorlaren.UI.Desktop.Window
{
    /// <summary>
    /// Lógica interna para DepositoListagem_Window.xam
    /// </summary>
    public partial class DepositoListagem_Window : MetroWindow, IPantherWindow
    {
        /// <summary>
        /// Search text preset by the caller; a non-empty value makes OnInitialized search at once.
        /// </summary>
        public string TextoPesquisa { get; set; }

        /// <summary>
        /// Id of the deposit to reselect after a search; -1 means nothing to restore, so the first
        /// row is picked.
        /// </summary>
        private int _DepositoId = -1;

        public DepositoListagem_Window()
        {
            InitializeComponent();
        }

        //--TEMPLATE ALTERAR--

        public void OnInitialized(object sender, RoutedEventArgs e)
        {
            // An empty AbaUuid means picker mode: editing buttons are collapsed and only
            // Selecionar and Sair show.
            BtnCadastrar.Visibility = Funcoes.IsNull(AbaUuid) ? Visibility.Collapsed : Visibility.Visible;
            BtnAlterar.Visibility = Funcoes.IsNull(AbaUuid) ? Visibility.Collapsed : Visibility.Visible;
            BtnExcluir.Visibility = Funcoes.IsNull(AbaUuid) ? Visibility.Collapsed : Visibility.Visible;
            BtnSelecionar.Visibility = Funcoes.IsNull(AbaUuid) ? Visibility.Visible : Visibility.Collapsed;
            BtnSair.Visibility = Funcoes.IsNull(AbaUuid) ? Visibility.Visible : Visibility.Collapsed;
            FuncoesDesktop.SetarFoco(TxtPesquisa);

            DataContext = new Deposito_ViewModel();
            (DataContext as Deposito_ViewModel).AntesExecutarComando += AntesExecutarComando;
            (DataContext as Deposito_ViewModel).DepoisExecutarComando += DepoisExecutarComando;

            // A user who may view but not alter deposits still gets the edit button, relabelled
            // "Visualizar" with an eye icon.
            if (!Sessao.Current.PermiteAcesso(NivelAcessoBll.NivDepositoAlterar) && Sessao.Current.PermiteAcesso(NivelAcessoBll.NivDepositoVisualizar))
            {
                BtnAlterar_Icone.Kind = MaterialDesignThemes.Wpf.PackIconKind.Eye;
                BtnAlterar_Texto.Text = "Visualizar";
            }

            // Created before the tab-close subscription because AoFecharUmaAba reads this list.
            AbasAguardando = new List<String>();
            PantherTabs.Instancia.AoFecharUmaAba += AoFecharUmaAba;

            (DataContext as Deposito_ViewModel).NomeFiltro = TextoPesquisa;
            if (Funcoes.IsNotNull(TextoPesquisa))
            {
                (DataContext as Deposito_ViewModel).PesquisarCommand.Execute(null);
            }
        }

        /// <summary>
        /// Marks the key handled up front and undoes that at the end for keys other than F5, F6 and
        /// Escape, so only those three are consumed. F5's visibility check is inside
        /// BtnCadastrar_Click.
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
                if (BtnSelecionar.IsEnabled && BtnSelecionar.IsVisible) BtnSelecionar_Click(BtnSelecionar, e);
            }
            else if (e.Key == Key.Escape)
            {
                if (BtnSair.IsEnabled && BtnSair.IsVisible) BtnSair_Click(BtnSair, e);
            }
            else
            {
                e.Handled = false;
            }
        }

        //--FIM TEMPLATE--

        public string AbaUuid { get; set; }

        public List<string> AbasAguardando { get; set; }

        /// <summary>
        /// Reruns the search only when the closed tab is one this window opened, then drops its
        /// uuid so it is not matched again.
        /// </summary>
        public void AoFecharUmaAba(object sender, EventArgs e)
        {
            string sTexto = (e as PantherEventArgs).Texto;
            if (AbasAguardando.Contains(sTexto))
            {
                (DataContext as Deposito_ViewModel).PesquisarCommand.Execute(null);
                AbasAguardando.Remove(sTexto);
                FuncoesDesktop.SetarFoco(TxtPesquisa);
            }
        }

        private void AntesExecutarComando(object sender, EventArgs e)
        {
            Deposito_ViewModel vm = (Deposito_ViewModel)sender;

            // If nothing is selected, ComandoCancelado is set first, so the confirmation below is
            // skipped and DepositoSelecionado.Nome is never read on null.
            if (vm.ComandoExecutado == vm.ExcluirCommand)
            {
                if (vm.DepositoSelecionado == null || vm.DepositoSelecionado.Id == 0)
                {
                    LorlarenBox.Show("Selecione um registro para continuar", "Nenhuma registro selecionado", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    vm.ComandoCancelado = true;
                }
                if (!vm.ComandoCancelado)
                {
                    vm.ComandoCancelado = LorlarenBox.Show("Você realmente deseja excluir este registro \"" + vm.DepositoSelecionado.Nome + "\"?", "Excluir", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes;
                }
            }
            else if (vm.ComandoExecutado == vm.PesquisarCommand)
            {
                // Remembers the current selection before the search replaces the list. Example:
                // selected Id 7 gives _DepositoId = 7; no selection or Id 0 gives -1.
                _DepositoId = -1;
                if (vm.DepositoSelecionado?.Id > 0)
                {
                    _DepositoId = vm.DepositoSelecionado.Id;
                }
                vm.DepositoSelecionado = null;
            }
        }

        private void DepoisExecutarComando(object sender, EventArgs e)
        {
            Deposito_ViewModel vm = (Deposito_ViewModel)sender;

            if (vm.ComandoExecutado == vm.ExcluirCommand)
            {
                // A cancelled delete shows no message and does no refresh; a delete that was
                // attempted refreshes the list whether it succeeded or not.
                if (!vm.ComandoCancelado && !vm.Sucesso)
                {
                    LorlarenBox.Show(vm.RespostaComando, "Processo não executado", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
                if (!vm.ComandoCancelado)
                {
                    vm.PesquisarCommand.Execute(null);
                }
            }
            else if (vm.ComandoExecutado == vm.PesquisarCommand)
            {
                // Restores the selection remembered in AntesExecutarComando, or falls back to the
                // first row when none was remembered and the list is not empty.
                if (_DepositoId != -1)
                {
                    vm.DepositoSelecionado = vm.Depositos.Find(cid => { return cid.Id == _DepositoId; });
                }
                else
                {
                    if (vm.Depositos.Any())
                    {
                        vm.DepositoSelecionado = vm.Depositos.First();
                    }
                }
            }
        }

        private void DataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (BtnSelecionar.IsEnabled && BtnSelecionar.IsVisible)
            {
                BtnSelecionar_Click(sender, e);
            }
        }

        /// <summary>
        /// Shared by the search box and CmbEmpresa. Delete on CmbEmpresa clears the company filter
        /// without being marked handled. Ctrl+Enter moves focus into a non-empty grid and selects
        /// row 0 if none is selected.
        /// </summary>
        private void TxtPesquisa_KeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = true;

            if (e.Key == Key.Delete && sender == CmbEmpresa)
            {
                (DataContext as Deposito_ViewModel).EmpresaFiltro = null;
            }

            if (e.Key == Key.Return && e.KeyboardDevice.Modifiers == ModifierKeys.Control && GradeResultado.Items.Count > 0)
            {
                if (GradeResultado.SelectedItem == null)
                {
                    GradeResultado.SelectedItem = GradeResultado.Items[0];
                }
                GradeResultado.Focus();
                // Places the current cell on the first column of the selected row so keyboard
                // navigation starts there.
                GradeResultado.CurrentCell = new DataGridCellInfo(GradeResultado.Items[GradeResultado.SelectedIndex], GradeResultado.Columns[0]);
                GradeResultado.BeginEdit();
                GradeResultado.CommitEdit();
            }
            else
            {
                e.Handled = false;
            }
        }

        private void BtnCadastrar_Click(object sender, RoutedEventArgs e)
        {
            // Also reached from F5 and, with BtnAlterar as sender, for editing, so hidden or
            // disabled buttons can't be bypassed by the shortcut.
            if (!BtnCadastrar.IsEnabled || !BtnCadastrar.IsVisible) return;
            Deposito_ViewModel vm = DataContext as Deposito_ViewModel;
            Deposito oEntidade = null;
            if (sender == BtnAlterar)
            {
                oEntidade = vm.DepositoSelecionado;
                if (oEntidade == null || oEntidade.Id == 0)
                {
                    LorlarenBox.Show("Selecione um registro para continuar", "Nenhum registro selecionado", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }
            }

            // The returned tab uuid is stored so AoFecharUmaAba can refresh the list when that tab
            // closes. A null entity opens an empty form.
            var sAbaUuid = PantherTabs.Instancia.AbrirAba(typeof(DepositoCadastro_Window), null, oEntidade);
            AbasAguardando.Add(sAbaUuid);
        }

        private void BtnSelecionar_Click(object sender, RoutedEventArgs e)
        {
            var oEntidade = (DataContext as Deposito_ViewModel).DepositoSelecionado;
            if (oEntidade == null || oEntidade.Id == 0)
            {
                LorlarenBox.Show("Selecione uma deposito para continuar", "Nenhuma deposito selecionada", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            // The caller reads Tag after the window closes; a null Tag, as set by BtnSair_Click,
            // means nothing was chosen.
            Tag = oEntidade;
            Close();
        }

        private void BtnSair_Click(object sender, RoutedEventArgs e)
        {
            Tag = null;
            Close();
        }
    }
}
