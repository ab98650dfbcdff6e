/*
 * Partner control screen for one person: it creates a PessoaControleParceiro_ViewModel, hooks its
 * before- and after-command events, and initializes it with the Pessoa found in the last tab tag.
 * The before hook copies the period pickers into the sales search filters and guards contact
 * removal with a selection check and a confirmation. The after hook reports failures and refreshes
 * the contact grid after a removal. Adding or changing a contact opens
 * PessoaContatoCadastro_Window on this same view model instance, so the dialog edits the view
 * model's selected contact directly.
 */
using Lorlaren.Core.Model;
using Lorlaren.UI.Desktop.Shared;
using Lorlaren.UI.ViewModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace Lorlaren.UI.Desktop.Window
{
    /// <summary>
    /// Interação lógica para PessoaControleParceiro_Window.xam
    /// </summary>
    public partial class PessoaControleParceiro_Window : MahApps.Metro.Controls.MetroWindow, IPantherWindow
    {
        /// <summary>
        /// Set to the person passed through the last tab tag, after the view model has been
        /// initialized with it.
        /// </summary>
        private Pessoa _Parceiro;

        #region Construtores Padrão

        public PessoaControleParceiro_Window()
        {
            InitializeComponent();
        }

        #endregion

        #region Propriedades Abstratas

        public void OnInitialized(object sender, RoutedEventArgs e)
        {
            // Both pickers start on today, so the range covers a single day until the user changes
            // it.
            TxtDataI.SelectedDate = DateTime.Today;
            TxtDataF.SelectedDate = DateTime.Today;

            var contexto = new PessoaControleParceiro_ViewModel();
            contexto.AntesExecutarComando += AntesExecutarComando;
            contexto.DepoisExecutarComando += DepoisExecutarComando;

            // The cast throws if the last tab tag is some other type; a null tag passes through as
            // null.
            var pessoa = (Pessoa)PantherTabs.Instancia.LastTag;

            // The hooks are attached and the DataContext is set before InicializarCommand runs, so
            // any before or after events raised during initialization already reach this window.
            DataContext = contexto;
            contexto.InicializarCommand.Execute(pessoa);

            _Parceiro = pessoa;
        }

        public void PantherPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Marked handled first and released in the else branch, so Escape alone is consumed
            // and behaves like the exit button.
            e.Handled = true;

            if (e.Key == Key.Escape)
            {
                BtnSair_Click(sender, e);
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

        }
        #endregion

        #region Eventos do ViewModel

        private void AntesExecutarComando(object sender, EventArgs e)
        {
            var contexto = (PessoaControleParceiro_ViewModel)sender;

            if (contexto.ComandoExecutado == contexto.PesquisarVendaCommand)
            {
                // Invoke blocks until the filters are written, so the search reads the picker
                // values as they are at that moment; the dispatcher is needed because the pickers
                // and combo belong to the UI thread.
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                {
                    // Index 0 fills the date pair and index 1 the forecast and validity pairs; the
                    // unused pairs are set to null so an earlier choice does not linger. An
                    // empty picker leaves its filter null.
                    contexto.DataInicialFiltro = CmbPeriodo.SelectedIndex == 0 ? TxtDataI.SelectedDate : null;
                    contexto.DataFinalFiltro = CmbPeriodo.SelectedIndex == 0 ? TxtDataF.SelectedDate : null;

                    contexto.PrevisaoInicialFiltro = CmbPeriodo.SelectedIndex == 1 ? TxtDataI.SelectedDate : null;
                    contexto.PrevisaoFinalFiltro = CmbPeriodo.SelectedIndex == 1 ? TxtDataF.SelectedDate : null;

                    contexto.ValidadeIncialFiltro = CmbPeriodo.SelectedIndex == 1 ? TxtDataI.SelectedDate : null;
                    contexto.ValidadeFinalFiltro = CmbPeriodo.SelectedIndex == 1 ? TxtDataF.SelectedDate : null;
                }));
            }

            if (contexto.ComandoExecutado == contexto.RemoverContatoCommand)
            {
                // A missing selection or one with Id 0 counts as no contact; setting
                // ComandoCancelado skips the confirmation below and makes the after hook return
                // silently.
                if (contexto.ContatoSelecionado is null || contexto.ContatoSelecionado.Id == 0)
                {
                    LorlarenMessageBox.LorlarenBox.Show("Selecione um contato para continuar", "Nenhum contato selecionada", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    contexto.ComandoCancelado = true;
                }

                if (contexto.ComandoCancelado == false)
                {
                    // Only a Yes lets the removal go on; No, or closing the box, cancels the
                    // command.
                    contexto.ComandoCancelado = LorlarenMessageBox.LorlarenBox.Show($"Você realmente deseja remover o Contato #{contexto.ContatoSelecionado.Id}?", "Excluir", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes;
                }
            }
        }

        private void DepoisExecutarComando(object sender, EventArgs e)
        {
            var contexto = (PessoaControleParceiro_ViewModel)sender;
            // Cancelled commands end here, so a refused confirmation or the no-selection warning
            // is not followed by a failure box.
            if (contexto.ComandoCancelado) return;

            if (contexto.Sucesso == false)
            {
                LorlarenMessageBox.LorlarenBox.Show(contexto.RespostaComando, "Processo não executado", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            if (contexto.ComandoExecutado == contexto.RemoverContatoCommand)
            {
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                {
                    // The grid is redrawn from its current ItemsSource so the removed contact is
                    // no longer shown.
                    GradeContatos.Items.Refresh();
                    ((GradeContatos.ItemsSource as List<PessoaContato>)).OrderByDescending(x => x.Data).ToList();
                }));
            }
        }


        #endregion

        #region Botões

        private void BtnAdicionarContato_Click(object sender, RoutedEventArgs e)
        {
            var contexto = DataContext as PessoaControleParceiro_ViewModel;
            PessoaContato contatoAlterar = null;

            // One handler serves both the add and the change buttons, and the sender tells them
            // apart; changing requires a saved contact (Id other than 0).
            if (sender == BtnAlterarContato)
            {
                contatoAlterar = contexto.ContatoSelecionado;

                if (contatoAlterar is null || contatoAlterar.Id == 0)
                {
                    LorlarenMessageBox.LorlarenBox.Show("Selecione um registro para continuar", "Nenhum registro selecionado", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }
            }
            else
            {
                contatoAlterar = null;
                // For an add, a new PessoaContato becomes the selection, so the dialog edits a
                // blank record instead of the grid's current row.
                contexto.ContatoSelecionado = new PessoaContato();
            }

            var window = new PessoaContatoCadastro_Window();

            // The dialog gets this same view model instance, so what it saves goes into this
            // screen's data.
            window.DataContext = contexto;
            window.Tag = contatoAlterar;
            // ShowDialog blocks until the dialog closes, so the refresh below runs after any save.
            window.ShowDialog();

            GradeContatos.Items.Refresh();
            ((GradeContatos.ItemsSource as List<PessoaContato>)).OrderByDescending(x => x.Data).ToList();
        }

        private void BtnSair_Click(object sender, RoutedEventArgs e)
        {
            // Tag is cleared before leaving; an empty AbaUuid means a standalone window, otherwise
            // the tab is closed.
            Tag = null;
            if (string.IsNullOrEmpty(AbaUuid))
                Close();
            else
                PantherTabs.Instancia.FecharAba(AbaUuid);
        }
        #endregion
    }
}
