/*
 * Lists companies, either inside a tab from PantherTabs or as a picker window that hands back a
 * choice. OnInitialized has to run first, because it sets button visibility, creates the
 * Empresa_ViewModel, hooks the view model's before and after command events, and subscribes to tab
 * closing. Creating or editing a company opens an EmpresaCadastro_Window tab and records its title
 * in AbasAguardando. When that tab closes, AoFecharUmaAba runs the search again. Deletion is
 * checked and confirmed in AntesExecutarComando, then refreshed in DepoisExecutarComando.
 * Selecting a company returns it through Tag and closes the window.
 */
using Lorlaren.Business;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using Lorlaren.UI.Desktop.Shared;
using Lorlaren.UI.ViewModel;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Lorlaren.UI.Desktop.Window
{
    /// <summary>
    /// Lógica interna para EmpresaListagem_Window.xaml
    /// </summary>
    public partial class EmpresaListagem_Window : MahApps.Metro.Controls.MetroWindow, IPantherWindow
    {
        #region Construtores

        public EmpresaListagem_Window()
        {
            InitializeComponent();
        }

        public bool Selecionar { get; set; }

        #endregion

        #region Eventos

        public void OnInitialized(object sender, RoutedEventArgs e)
        {
            // A non-null AbaUuid means the window is hosted in a tab, so the editing buttons show
            // and the picker buttons hide. With no tab, the reverse holds.
            BtnCadastrar.Visibility = !Funcoes.IsNull(AbaUuid) ? Visibility.Visible : Visibility.Collapsed;
            BtnAlterar.Visibility = !Funcoes.IsNull(AbaUuid) ? Visibility.Visible : Visibility.Collapsed;
            BtnExcluir.Visibility = !Funcoes.IsNull(AbaUuid) ? Visibility.Visible : Visibility.Collapsed;

            BtnSelecionar.Visibility = Funcoes.IsNull(AbaUuid) ? Visibility.Visible : Visibility.Collapsed;
            BtnSair.Visibility = Funcoes.IsNull(AbaUuid) ? Visibility.Visible : Visibility.Collapsed;

            // A user who may view but not alter companies keeps the Alterar button, relabelled
            // Visualizar with another icon.
            if (!Sessao.Current.PermiteAcesso(NivelAcessoBll.NivEmpresaAlterar) && Sessao.Current.PermiteAcesso(NivelAcessoBll.NivEmpresaVisualizar))
            {
                BtnAlterar_Icone.Kind = MaterialDesignThemes.Wpf.PackIconKind.Resize;
                BtnAlterar_Texto.Text = "Visualizar";
            }

            DataContext = new Empresa_ViewModel();
            (DataContext as Empresa_ViewModel).AntesExecutarComando += AntesExecutarComando;
            (DataContext as Empresa_ViewModel).DepoisExecutarComando += DepoisExecutarComando;

            // These overwrite the tab-based values set above, so only Selecionar decides whether
            // the picker buttons show.
            BtnSelecionar.Visibility = Selecionar ? Visibility.Visible : Visibility.Collapsed;
            BtnSair.Visibility = Selecionar ? Visibility.Visible : Visibility.Collapsed;

            if (!Sessao.Current.PermiteAcesso(NivelAcessoBll.NivEmpresaAlterar) && Sessao.Current.PermiteAcesso(NivelAcessoBll.NivEmpresaVisualizar))
            {
                BtnAlterar_Icone.Kind = MaterialDesignThemes.Wpf.PackIconKind.Resize;
                BtnAlterar_Texto.Text = "Visualizar";
            }

            // This subscription is removed in AoFecharUmaAba when this window's own tab closes.
            PantherTabs.Instancia.AoFecharUmaAba += AoFecharUmaAba;
        }

        public void PantherPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // The key is treated as handled by default; only unmapped keys reset this to false so
            // they keep routing.
            e.Handled = true;

            if (e.Key == Key.F5)
            {
                // F5 needs no check here, because BtnCadastrar_Click returns early when its button
                // is disabled or hidden.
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

        public string AbaUuid { get; set; }
        public List<string> AbasAguardando { get; set; }

        public void AoFecharUmaAba(object sender, EventArgs e)
        {
            // The event args must be PantherEventArgs. When the closed tab is this window's own,
            // the handler unsubscribes and stops refreshing.
            if ((e as PantherEventArgs).Texto == AbaUuid)
            {
                PantherTabs.Instancia.AoFecharUmaAba -= AoFecharUmaAba;
                return;
            }
            var texto = (e as PantherEventArgs).Texto;
            // A closed edit tab that was opened from here triggers a new search so the grid shows
            // its changes. Its title then leaves the waiting list.
            if (AbasAguardando != null && AbasAguardando.Contains(texto))
            {
                (DataContext as Empresa_ViewModel).PesquisarCommand.Execute(sender);
                AbasAguardando.Remove(texto);
            }
        }

        private void AntesExecutarComando(object sender, EventArgs e)
        {
            var entidade = (Empresa_ViewModel)sender;

            if (entidade.ComandoExecutado == entidade.ExcluirCommand)
            {
                // An Id of 0 counts as no selection, the same rule BtnCadastrar_Click and
                // BtnSelecionar_Click use.
                if (entidade.EmpresaSelecionada == null || entidade.EmpresaSelecionada.Id == 0)
                {
                    LorlarenMessageBox.LorlarenBox.Show("Selecione uma empresa para continuar", "Nenhuma empresa selecionada", MessageBoxButton.OK, MessageBoxImage.Warning);
                    entidade.ComandoCancelado = true;
                }

                if (!entidade.ComandoCancelado)
                {
                    var msg = string.Format("Você realmente deseja excluir a empresa \"{0}\" (Id: {1})?", entidade.EmpresaSelecionada.RazaoSocial, entidade.EmpresaSelecionada.Id);
                    // Any answer other than Yes cancels the delete.
                    entidade.ComandoCancelado = LorlarenMessageBox.LorlarenBox.Show(msg, "Excluir", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes;
                }
            }
        }

        private void DepoisExecutarComando(object sender, EventArgs e)
        {
            var entidade = (Empresa_ViewModel)sender;

            if (entidade.ComandoExecutado == entidade.ExcluirCommand)
            {
                // The view model's reply is shown only for a delete that ran and failed.
                if (!entidade.ComandoCancelado && !entidade.Sucesso)
                {
                    LorlarenMessageBox.LorlarenBox.Show(entidade.RespostaComando, "Processo não executado", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                if (!entidade.ComandoCancelado)
                {
                    // The grid is reloaded after every delete that was not cancelled, whether it
                    // succeeded or not.
                    entidade.PesquisarCommand.Execute(sender);
                }
            }
        }

        #endregion

        #region Interface

        /// <summary>
        /// A double-click acts as Selecionar only when that button is enabled and visible, which
        /// means picker mode.
        /// </summary>
        private void DataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (BtnSelecionar.IsEnabled && BtnSelecionar.IsVisible)
            {
                BtnSelecionar_Click(sender, e);
            }
        }

        /// <summary>
        /// Cadastrar and Alterar share this handler. The sender decides between a new record (a
        /// null tag) and the selected company. The guard checks BtnCadastrar even when Alterar sent
        /// the click.
        /// </summary>
        private void BtnCadastrar_Click(object sender, RoutedEventArgs e)
        {
            if (!BtnCadastrar.IsEnabled || !BtnCadastrar.IsVisible) return;

            var vm = (DataContext as Empresa_ViewModel);
            Empresa entidade = null;

            if (sender == BtnAlterar)
            {
                entidade = vm.EmpresaSelecionada;
                if (entidade == null || entidade.Id == 0)
                {
                    LorlarenMessageBox.LorlarenBox.Show("Selecione uma empresa para continuar", "Nenhuma empresa selecionada", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
            }

            var titulo = PantherTabs.Instancia.AbrirAba(typeof(EmpresaCadastro_Window), objTag: entidade);
            // The host must have assigned AbasAguardando. The stored title lets AoFecharUmaAba
            // reload the list when this edit tab closes.
            AbasAguardando.Add(titulo);
        }

        private void BtnSelecionar_Click(object sender, RoutedEventArgs e)
        {
            var entidade = (DataContext as Empresa_ViewModel).EmpresaSelecionada;
            if (entidade == null || entidade.Id == 0)
            {
                LorlarenMessageBox.LorlarenBox.Show("Selecione uma empresa para continuar", "Nenhuma empresa selecionada", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            // The chosen company goes back to the opener through Tag.
            Tag = entidade;
            Close();
        }

        private void BtnSair_Click(object sender, RoutedEventArgs e)
        {
            // A null Tag tells the opener that nothing was chosen.
            Tag = null;
            Close();
        }

        #endregion
    }
}
