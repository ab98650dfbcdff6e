/*
 * Drives a desktop form that moves an amount from one account to another by handing the entered
 * data to a ContaMovimentacao_ViewModel and reacting to its before and after command events.
 * OnInitialized builds the view model, subscribes to both events and preloads the date and origin
 * account, while the destination account lives only in the Tag of TxtContaDestino and is passed as
 * the command parameter. Before the transfer runs, the amount is made negative and the picked date
 * is copied into the movement. Afterwards a failure restores the sign and shows the view model's
 * message, while success prints a receipt, offers reprints and closes the window or its tab. F3
 * opens lookup dialogs, and F5 and Escape act as the transfer and cancel buttons.
 */
using Lorlaren.Business;
using Lorlaren.Core.Model;
using Lorlaren.Reports.ReportClass;
using Lorlaren.UI.Desktop.Shared;
using Lorlaren.UI.ViewModel;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;

namespace Lorlaren.UI.Desktop.Window
{
    /// <summary>
    /// Lógica interna para ContaMovimentacaoTransferencia_Window.xaml
    /// </summary>
    public partial class ContaMovimentacaoTransferencia_Window : MahApps.Metro.Controls.MetroWindow, IPantherWindow
    {
        public ContaMovimentacaoTransferencia_Window()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The event handlers below only fire after this method has subscribed them to the newly
        /// created view model.
        /// </summary>
        public void OnInitialized(object sender, RoutedEventArgs e)
        {
            FuncoesDesktop.SetarFoco(TxtContaOrigem);

            DataContext = new ContaMovimentacao_ViewModel();
            (DataContext as ContaMovimentacao_ViewModel).AntesExecutarComando += (AntesExecutarComando);
            (DataContext as ContaMovimentacao_ViewModel).DepoisExecutarComando += (DepoisExecutarComando);

            // The picker starts from the movement's own DataHora, and the value is copied back
            // only when the transfer command runs.
            TxtDataHora.SelectedDateTime = (DataContext as ContaMovimentacao_ViewModel).MovimentacaoSelecionada.DataHora;

            // When LastTag is null or LastTag2 is set, the origin account is taken from LastTag2
            // cast to Conta, so with both null the origin Conta is set to null.
            if ((PantherTabs.Instancia.LastTag == null) || (PantherTabs.Instancia.LastTag2 != null))
            {
                (DataContext as ContaMovimentacao_ViewModel).MovimentacaoSelecionada.Conta = (Conta)PantherTabs.Instancia.LastTag2;
            }
        }

        public void PantherPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // The key is marked handled up front and the flag is cleared only for unmapped keys,
            // so Escape and F5 never reach the focused control.
            e.Handled = true;

            if ((e.Key == Key.Escape))
            {
                BtnCancelar_Click(sender, e);
            }
            else if (e.Key == Key.F5)
            {
                BtnTransferencia_Click(sender, e);
            }
            else
            {
                e.Handled = false;
            }
        }

        #region Implementação IPantherWindow
        /// <summary>
        /// When Tools.Funcoes.IsNull reports this as empty, the window is not hosted in a tab and
        /// closing uses Close instead of PantherTabs.
        /// </summary>
        public string AbaUuid { get; set; }
        public List<string> AbasAguardando { get; set; }
        public void AoFecharUmaAba(object sender, EventArgs e) { }
        #endregion

        #region Eventos ViewModel      

        private void AntesExecutarComando(object sender, EventArgs e)
        {
            ContaMovimentacao_ViewModel contexto = (ContaMovimentacao_ViewModel)sender;

            if (contexto.ComandoExecutado == contexto.TransferirCommand)
            {
                // A transfer is stored as a negative amount, so 150 becomes -150 before the
                // command runs, while zero or a negative value is left as it is.
                if (contexto.MovimentacaoSelecionada.Valor > 0)
                {
                    contexto.MovimentacaoSelecionada.Valor = -contexto.MovimentacaoSelecionada.Valor;
                }

                // Dispatcher.Invoke is synchronous, so DataHora is set before the command
                // continues, and Value relies on BtnTransferencia_Click having checked that a date
                // is selected.
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                {
                    (DataContext as ContaMovimentacao_ViewModel).MovimentacaoSelecionada.DataHora = TxtDataHora.SelectedDateTime.Value;
                }));
            }
        }

        private void DepoisExecutarComando(object sender, EventArgs e)
        {
            ContaMovimentacao_ViewModel contexto = (ContaMovimentacao_ViewModel)sender;
            if (contexto.ComandoCancelado)
            {

            }
            else if (!contexto.Sucesso)
            {
                // Undoes the negation made before the command, so a failed transfer of -150 shows
                // 150 again while RespostaComando explains the failure.
                if (contexto.MovimentacaoSelecionada.Valor < 0)
                {
                    contexto.MovimentacaoSelecionada.Valor = -contexto.MovimentacaoSelecionada.Valor;
                }

                MessageBoxResult resposta = LorlarenMessageBox.LorlarenBox.Show(contexto.RespostaComando, "Processo não executado", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
            else
            {
                // Only a successful transfer prints and closes, and any other command that
                // succeeds leaves the window open.
                if (contexto.ComandoExecutado == contexto.TransferirCommand)
                {
                    MessageBoxResult resposta;
                    // The receipt is printed at least once, and printing repeats for as long as
                    // the user does not answer No.
                    do
                    {
                        Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                        {
                            // The destination account is read from the text box Tag filled by
                            // Button_Click, not from the view model.
                            Conta contaDestino = (Conta)TxtContaDestino.Tag;
                            using (ContaMovimentacaoRpt report = new ContaMovimentacaoRpt())
                            {
                                report.ImprimirTransferencia(contexto.MovimentacaoSelecionada, contaDestino, Sessao.Current.Acesso.Usuario);
                            }
                        }));
                        resposta = LorlarenMessageBox.LorlarenBox.Show("Deseja reimprimir o recibo?", "Reimprimir", MessageBoxButton.YesNo, MessageBoxImage.Exclamation);

                    } while (resposta != MessageBoxResult.No);

                    // Closes the window directly when it has no tab, otherwise asks PantherTabs to
                    // close the tab that hosts it.
                    Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                    {
                        if (Tools.Funcoes.IsNull(AbaUuid))
                        {
                            this.Close();
                        }
                        else
                        {
                            PantherTabs.Instancia.FecharAba(AbaUuid);
                        }
                    }));
                }
            }
        }
        #endregion

        #region Eventos de Componentes

        /// <summary>
        /// F3 in the plan, origin or destination box opens the same lookup as the matching button,
        /// and every other key stays unhandled.
        /// </summary>
        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = true;

            if (e.Key == Key.F3)
            {
                if ((sender == TxtPlanoContas) || (sender == TxtContaOrigem) || sender == (TxtContaDestino))
                {
                    Button_Click(sender, e);
                }
                else { e.Handled = false; }
            }
            else { e.Handled = false; }
        }

        /// <summary>
        /// Each lookup opens a modal list and applies the choice only when the dialog left a
        /// non-null Tag, so closing it without picking keeps the current value.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if ((sender == TxtPlanoContas) || (sender == BtnPlanoContas))
            {
                PlanoContaListagem_Window window = new PlanoContaListagem_Window();
                window.SomenteMovimentacao = true;
                window.ShowDialog();
                if (window.Tag != null)
                {
                    (DataContext as ContaMovimentacao_ViewModel).MovimentacaoSelecionada.PlanoConta = (PlanoConta)window.Tag;
                }
            }
            else if ((sender == TxtContaOrigem) || (sender == BtnContaOrigem))
            {
                ContaListagem_Window window = new ContaListagem_Window();
                window.ShowDialog();
                if (window.Tag != null)
                {
                    (DataContext as ContaMovimentacao_ViewModel).MovimentacaoSelecionada.Conta = (Conta)window.Tag;
                }
            }
            else if ((sender == TxtContaDestino) || (sender == BtnContaDestino))
            {
                ContaListagem_Window window = new ContaListagem_Window();
                window.ShowDialog();
                if (window.Tag != null)
                {
                    // The chosen destination is kept in Tag with its Nome shown as text, because
                    // it goes straight to TransferirCommand rather than onto
                    // MovimentacaoSelecionada.
                    TxtContaDestino.Tag = window.Tag;
                    TxtContaDestino.Text = (window.Tag as Conta).Nome;
                }
            }
        }

        private void BtnTransferencia_Click(object sender, RoutedEventArgs e)
        {
            // Refuses to run without a date, since AntesExecutarComando reads
            // SelectedDateTime.Value, and the destination Tag, which may still be null, is passed
            // as the command parameter.
            if (!TxtDataHora.SelectedDateTime.HasValue)
            {
                LorlarenMessageBox.LorlarenBox.Show("Informe a data da movimentação.", "Processo não executado", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }
            (DataContext as ContaMovimentacao_ViewModel).TransferirCommand.Execute(TxtContaDestino.Tag);
        }

        private void BtnCancelar_Click(object sender, RoutedEventArgs e)
        {
            // On Yes the form is discarded by closing the window or its tab, without running any
            // command.
            MessageBoxResult resposta = LorlarenMessageBox.LorlarenBox.Show("Deseja cancelar a edição (as informações alteradas serão perdidadas)?", "Cancelar Operação", MessageBoxButton.YesNo, MessageBoxImage.Asterisk);
            if (resposta == MessageBoxResult.Yes)
            {
                if (Tools.Funcoes.IsNull(AbaUuid))
                {
                    this.Close();
                }
                else
                {
                    PantherTabs.Instancia.FecharAba(AbaUuid);
                }
            }
        }

        #endregion       
    }
}
