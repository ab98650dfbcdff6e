/*
 * Credit registration form that builds a PessoaCredito_ViewModel from the PessoaCredito in the
 * last tab tag, copying its person and type into the view model before initializing it with the
 * credit. A successful save closes the window or its tab, Escape asks before cancelling, and F5
 * saves. The cost centre buttons edit the selected credit's CentrosCusto list directly and redraw
 * the grid by hand after each change.
 */
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using Lorlaren.UI.Desktop.Shared;
using Lorlaren.UI.ViewModel;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace Lorlaren.UI.Desktop.Window
{
    /// <summary>
    /// Interação lógica para PessoaCreditoCadastro_Window.xam
    /// </summary>
    public partial class PessoaCreditoCadastro_Window : MahApps.Metro.Controls.MetroWindow, IPantherWindow
    {
        #region Construtores Padrão

        public PessoaCreditoCadastro_Window()
        {
            InitializeComponent();
        }

        #endregion

        #region Propriedades Abstratas

        public void OnInitialized(object sender, RoutedEventArgs e)
        {
            PessoaCredito_ViewModel contexto;
            // The tag must be a PessoaCredito: another type throws on the cast, and a null tag
            // fails at the next line.
            var cheque = (PessoaCredito)PantherTabs.Instancia.LastTag;

            contexto = new PessoaCredito_ViewModel();
            // Person and type are set on the view model before InicializarCommand receives the
            // credit.
            contexto.PessoaSelecionada = cheque.Pessoa;
            contexto.Tipo = cheque.Tipo;
            // Only the after hook is attached, so no confirmation happens before commands run in
            // this window.
            contexto.DepoisExecutarComando += DepoisExecutarComando;

            DataContext = contexto;
            contexto.InicializarCommand.Execute(cheque);
        }

        public void PantherPreviewKeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = true;

            if (e.Key == Key.Escape)
            {
                BtnCancelar_Click(sender, e);
            }
            else if (e.Key == Key.F5)
            {
                (this.DataContext as PessoaCredito_ViewModel).SalvarCommand.Execute(null);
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

        private void DepoisExecutarComando(object sender, EventArgs e)
        {
            var contexto = (PessoaCredito_ViewModel)sender;

            // A cancelled command shows nothing; any other failure shows the view model's response
            // and stops here.
            if (contexto.ComandoCancelado == false && contexto.Sucesso == false)
            {
                LorlarenMessageBox.LorlarenBox.Show(contexto.RespostaComando, "Processo não executado", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            if (contexto.ComandoExecutado == contexto.SalvarCommand && contexto.Sucesso)
            {
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                {
                    // With no tab id the form is a plain window and closes itself; otherwise its
                    // tab is closed.
                    if (Funcoes.IsNull(AbaUuid))
                    {
                        Close();
                        return;
                    }

                    PantherTabs.Instancia.FecharAba(AbaUuid);
                }));
            }
        }

        #endregion

        #region Botões

        private void BtnCancelar_Click(object sender, RoutedEventArgs e)
        {
            // Any answer other than Yes keeps the form open with its edits.
            if (LorlarenMessageBox.LorlarenBox.Show("Deseja cancelar a edição (as informações alteradas serão perdidadas)?", "Cancelar Operação", MessageBoxButton.YesNo, MessageBoxImage.Asterisk) != MessageBoxResult.Yes) return;

            if (Funcoes.IsNull(AbaUuid))
            {
                Close();
                return;
            }

            PantherTabs.Instancia.FecharAba(AbaUuid);
        }

        private void CentroCustoAdicionar_Click(object sender, RoutedEventArgs e)
        {
            PessoaCredito_ViewModel contexto = (PessoaCredito_ViewModel)DataContext;

            // Clicks are ignored while the view model is busy, so the list does not change during
            // a running command.
            if (contexto.IsBusy) return;

            var window = new CentroCustoListagem_Window();
            window.ShowDialog();

            // A null Tag means the listing closed without a pick.
            if (window.Tag is null) return;

            CentroCusto centro = (CentroCusto)window.Tag;

            // Duplicates are matched by Id: if centre 7 is already linked, choosing 7 again adds
            // nothing and shows no message.
            if (contexto.CreditoSelecionado.CentrosCusto.Exists(c => c.CentroCusto.Id == centro.Id))
            {
                return;
            }

            // The new link points back to the selected credit and to the chosen centre, then the
            // grid is redrawn because the list changed in place.
            contexto.CreditoSelecionado.CentrosCusto.Add(new PessoaCreditoCentroCusto() { Credito = contexto.CreditoSelecionado, CentroCusto = centro });
            GradeCentroCusto.Items.Refresh();
        }

        private void CentroCustoRemover_Click(object sender, RoutedEventArgs e)
        {
            PessoaCredito_ViewModel contexto = (PessoaCredito_ViewModel)DataContext;

            if (contexto.IsBusy) return;

            // With no grid row selected there is nothing to remove, and no confirmation is shown.
            if (GradeCentroCusto.SelectedItem is null) return;

            if (LorlarenMessageBox.LorlarenBox.Show("Deseja remover este centro de custo?", "Remover Centro de Custo", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                contexto.CreditoSelecionado.CentrosCusto.Remove((PessoaCreditoCentroCusto)GradeCentroCusto.SelectedItem);
                GradeCentroCusto.Items.Refresh();
            }
        }

        #endregion
    }
}
