/*
 * Lists users in one of two modes, chosen by whether AbaUuid is set: hosted as a tab it offers
 * register, alter and delete, and without one it acts as a picker that hands the chosen user back
 * through Tag when it closes. OnInitialized builds a Usuario_ViewModel as DataContext and hooks
 * its before and after command events, to block deletes with no selection and to report failures.
 * Register and alter share one handler that opens UsuarioCadastro_Window in a new tab and records
 * that tab's id in AbasAguardando. Keyboard shortcuts route through PantherPreviewKeyDown into the
 * same click handlers.
 */
using MahApps.Metro.Controls;
using MaterialDesignThemes.Wpf;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using Lorlaren.UI.Desktop.Shared;
using Lorlaren.UI.ViewModel;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;

namespace Lorlaren.UI.Desktop.Window
{
    /// <summary>
    /// Lógica interna para UsuarioListagem_Window.xaml
    /// </summary>
    public partial class UsuarioListagem_Window : MetroWindow, IPantherWindow
    {
        public UsuarioListagem_Window()
        {
            InitializeComponent();
        }

        public void OnInitialized(object sender, RoutedEventArgs e)
        {
            // With an AbaUuid the maintenance buttons show, and without one only Selecionar and
            // Sair show, so the two sets are never visible at the same time.
            this.BtnCadastrar.Visibility = !this.AbaUuid.IsNull() ? Visibility.Visible : Visibility.Collapsed;
            this.BtnAlterar.Visibility = !this.AbaUuid.IsNull() ? Visibility.Visible : Visibility.Collapsed;
            this.BtnExcluir.Visibility = !this.AbaUuid.IsNull() ? Visibility.Visible : Visibility.Collapsed;
            this.BtnSelecionar.Visibility = this.AbaUuid.IsNull() ? Visibility.Visible : Visibility.Collapsed;
            this.BtnSair.Visibility = this.AbaUuid.IsNull() ? Visibility.Visible : Visibility.Collapsed;

            // A user allowed to alter but not to view sees Alterar relabelled as Visualizar with a
            // read icon, though the click still runs BtnCadastrar_Click.
            if (!Business.Sessao.Current.PermiteAcesso(Business.NivelAcessoBll.NivUsuarioVisualizar) && Business.Sessao.Current.PermiteAcesso(Business.NivelAcessoBll.NivUsuarioAlterar))
            {
                this.BtnAlterar_Icone.Kind = PackIconKind.ViewRead;
                this.BtnAlterar_Texto.Text = "Visualizar";
            }

            // The view model must be the DataContext before the name search below, which casts
            // DataContext back to Usuario_ViewModel.
            var viewModel = new Usuario_ViewModel();
            this.DataContext = viewModel;

            viewModel.AntesExecutarComando += AntesExecutarComando;
            viewModel.DepoisExecutarComando += DepoisExecutarComando;

            // AbasAguardando is created only here, so BtnCadastrar_Click must not run before
            // OnInitialized or its Add would hit a null list.
            this.AbasAguardando = new List<String>();
            // The handler receives every tab close and unsubscribes itself only when the closed
            // tab is this window's own.
            PantherTabs.Instancia.AoFecharUmaAba += AoFecharUmaAba;

            (this.DataContext as Usuario_ViewModel).NomeBusca = this.TxtNome.Text;
            // A search runs at once only when the name box already holds text.
            if (!this.TxtNome.Text.IsNull())
                (this.DataContext as Usuario_ViewModel).PesquisarCommand.Execute(null);

            FuncoesDesktop.SetarFoco(this.TxtNome);
        }

        public void PantherPreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Handled starts true and is reset in the last branch, so unmatched keys keep routing;
            // F5 relies on BtnCadastrar_Click's own guard, so it does nothing in picker mode.
            e.Handled = true;
            if (e.Key == System.Windows.Input.Key.F5)
                this.BtnCadastrar_Click(this.BtnCadastrar, e);
            else if (e.Key == System.Windows.Input.Key.F6 && this.BtnSelecionar.IsEnabled && this.BtnSelecionar.IsVisible)
                this.BtnSelecionar_Click(this.BtnSelecionar, e);
            else if (e.Key == System.Windows.Input.Key.Escape && this.BtnSair.IsEnabled && this.BtnSair.IsVisible)
                this.BtnSair_Click(this.BtnSair, e);
            else
                e.Handled = false;
        }

        public String AbaUuid { get; set; }
        public List<string> AbasAguardando { get; set; }

        public void AoFecharUmaAba(object sender, EventArgs e)
        {
            // The cast assumes the args are PantherEventArgs whose Texto carries the closed tab's
            // id.
            if ((e as PantherEventArgs).Texto == AbaUuid)
                PantherTabs.Instancia.AoFecharUmaAba -= AoFecharUmaAba;
        }

        void AntesExecutarComando(object sender, EventArgs e)
        {
            var senderObject = (Usuario_ViewModel)sender;
            // A delete with no selection shows a warning and sets ComandoCancelado, which
            // DepoisExecutarComando checks so that it stays silent.
            if (senderObject.ComandoExecutado == senderObject.ExcluirCommand)
            {
                if (senderObject.UsuarioSelecionado == null)
                {
                    LorlarenMessageBox.LorlarenBox.Show("Selecione um registro para continuar", "Nenhum registro selecionado", MessageBoxButton.OK, MessageBoxImage.Warning);
                    senderObject.ComandoCancelado = true;
                }
            }
        }

        void DepoisExecutarComando(object sender, EventArgs e)
        {
            var senderObject = (Usuario_ViewModel)sender;
            if (senderObject.ComandoCancelado)
                return;

            // Failures show the view model's RespostaComando; a successful delete re-runs the
            // search so the grid drops the removed row.
            if (!senderObject.Sucesso)
                LorlarenMessageBox.LorlarenBox.Show(senderObject.RespostaComando, "Processo não executado", MessageBoxButton.OK, MessageBoxImage.Warning);
            else
            {
                if (senderObject.ComandoExecutado == senderObject.ExcluirCommand)
                    senderObject.PesquisarCommand.Execute(null);
            }
        }

        private void BtnCadastrar_Click(object sender, RoutedEventArgs e)
        {
            // This guard also covers the F5 call, which passes BtnCadastrar as sender, so a hidden
            // or disabled button ignores the shortcut.
            if (sender is System.Windows.Controls.Button && (!(sender as System.Windows.Controls.Button).IsEnabled || !(sender as System.Windows.Controls.Button).IsVisible))
                return;

            var viewModel = this.DataContext as Usuario_ViewModel;
            // A null objeto means a new record, which is what Cadastrar passes; only Alterar fills
            // it from the selection.
            Usuario objeto = null;

            if (sender == BtnAlterar)
            {
                objeto = viewModel.UsuarioSelecionado;
                if (objeto == null)
                {
                    LorlarenMessageBox.LorlarenBox.Show("Selecione um registro para continuar", "Nenhum registro selecionada", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                else if (objeto.Id == 0)
                {
                    LorlarenMessageBox.LorlarenBox.Show("Não é possível alterar o usuário administrador", "Usuário Administrador", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
            }

            var aba = PantherTabs.Instancia.AbrirAba(typeof(UsuarioCadastro_Window), null, objeto);
            AbasAguardando.Add(aba);
        }

        /// <summary>
        /// Picker mode closes with the selected user in Tag for the caller to read after
        /// ShowDialog.
        /// </summary>
        private void BtnSelecionar_Click(object sender, RoutedEventArgs e)
        {
            var viewModel = this.DataContext as Usuario_ViewModel;
            var objeto = viewModel.UsuarioSelecionado;

            if (objeto == null)
            {
                LorlarenMessageBox.LorlarenBox.Show("Selecione um registro para continuar", "Nenhum registro selecionada", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            this.Tag = objeto;
            this.Close();
        }

        private void BtnSair_Click(object sender, RoutedEventArgs e)
        {
            // A null Tag tells the caller that nothing was chosen.
            this.Tag = null;
            this.Close();
        }

        private void TxtNome_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Ctrl+Enter moves from the name box into a non-empty grid, selecting the first row if
            // none is selected.
            if (e.Key == System.Windows.Input.Key.Enter)
                if (e.KeyboardDevice.Modifiers == System.Windows.Input.ModifierKeys.Control)
                    if (this.GradeResultado.Items.Count > 0)
                    {
                        if (this.GradeResultado.SelectedItem == null)
                            this.GradeResultado.SelectedItem = this.GradeResultado.Items[0];

                        this.GradeResultado.Focus();
                        // The current cell is set to the first column of the selected row so
                        // keyboard focus lands on a concrete cell.
                        this.GradeResultado.CurrentCell = new DataGridCellInfo(this.GradeResultado.Items[this.GradeResultado.SelectedIndex], this.GradeResultado.Columns[0]);
                        this.GradeResultado.BeginEdit();
                        this.GradeResultado.CommitEdit();
                        e.Handled = true;
                    }
        }
    }
}
