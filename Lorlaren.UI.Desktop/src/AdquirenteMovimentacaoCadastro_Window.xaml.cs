/*
 * Edits one acquirer movement inside a tab or a window. OnInitialized builds an
 * AdquirenteMovimentacao_ViewModel, hooks its before- and after-command events, and runs
 * InicializarCommand with the record left in PantherTabs.Instancia.LastTag. Before each command,
 * the picked date is copied into MovimentacaoSelecionada on the UI thread. After the command, its
 * outcome decides between showing an error message, refreshing the date picker, or closing. The
 * acquirer and the cost-centre list are filled through modal listing windows that hand back their
 * choice in Tag, while F5 saves and Escape cancels.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using Lorlaren.UI.ViewModel;
using System.Windows.Threading;
using Lorlaren.UI.Desktop.Shared;
using System.Windows.Media.Animation;
using LorlarenMessageBox;
using System.Xml.Linq;

namespace Lorlaren.UI.Desktop.Window
{
    /// <summary>
    /// Lógica interna para AdquirenteMovimentacaoCadastro_Window.xaml
    /// </summary>
    public partial class AdquirenteMovimentacaoCadastro_Window : MahApps.Metro.Controls.MetroWindow, IPantherWindow
    {
        public AdquirenteMovimentacaoCadastro_Window()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The handlers are hooked before DataContext is set and before InicializarCommand runs, so
        /// the very first command already passes through both of them.
        /// </summary>
        public void OnInitialized(object sender, RoutedEventArgs e)
        {
            FuncoesDesktop.SetarFoco(TxtAdquirente);
            AdquirenteMovimentacao_ViewModel modelo = new AdquirenteMovimentacao_ViewModel();
            
            // AntesExecutarComando copies the picked date into the model before every command,
            // InicializarCommand included, so the picker is filled before it runs; once the record
            // is loaded, DepoisExecutarComando shows its stored date.
            modelo.AntesExecutarComando += AntesExecutarComando;
            modelo.DepoisExecutarComando += DepoisExecutarComando;
            TxtDataHora.SelectedDateTime = modelo.MovimentacaoSelecionada.DataHora.DateTime;
            DataContext = modelo;

            // LastTag must hold an AdquirenteMovimentacao or null, because the explicit cast
            // throws for any other type.
            modelo.InicializarCommand.Execute((AdquirenteMovimentacao)PantherTabs.Instancia.LastTag);
        }

        public void PantherPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // The key is marked handled first and cleared again in the last branch, so only Escape
            // and F5 are consumed and every other key still reaches the controls.
            e.Handled = true;
            if(e.Key == Key.Escape)
            {
                // Escape goes through the same Yes/No prompt as the Cancel button, so answering No
                // leaves the form open.
                BtnCancelar_Click(sender, e);
            }
            else if(e.Key == Key.F5)
            {
                (DataContext as AdquirenteMovimentacao_ViewModel).SalvarCommand.Execute(null);
            }
            else
            {
                e.Handled = false;
            }
        }
        // ==========================================================================================

        public string AbaUuid { get; set; }
        public List<string> AbasAguardando { get; set; }

        public void AoFecharUmaAba(object sender, EventArgs e)
        {
           
        }

        // ==========================================================================================

        private void AntesExecutarComando(object sender, EventArgs e)
        {
            AdquirenteMovimentacao_ViewModel modelo = (AdquirenteMovimentacao_ViewModel)sender;

            // Dispatcher.Invoke blocks until the delegate has run on the UI thread. An empty
            // date cancels the command with a message.
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, (Action)delegate
            {
                // On an empty picker, MovimentacaoSelecionada.DataHora is left untouched and
                // ComandoCancelado is set for the view model to read.
                if (!TxtDataHora.SelectedDateTime.HasValue)
                {
                    LorlarenBox.Show("Informe a data da movimentação.", "Processo não executado", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    modelo.ComandoCancelado = true;
                    return;
                }
                modelo.MovimentacaoSelecionada.DataHora = TxtDataHora.SelectedDateTime.Value;
            });
        }

        private void DepoisExecutarComando(object sender, EventArgs e)
        {
            AdquirenteMovimentacao_ViewModel modelo = (AdquirenteMovimentacao_ViewModel)sender;

            // Cancelled commands are left out here because AntesExecutarComando already showed its
            // own message; any other failure shows the text in RespostaComando.
            if (!modelo.ComandoCancelado && !modelo.Sucesso)
            {
                LorlarenBox.Show(modelo.RespostaComando, "Processo não executado", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
            else if (modelo.ComandoExecutado == modelo.InicializarCommand && modelo.Sucesso)
            {
                // Dispatcher.Invoke runs the picker update on the UI thread and waits until it has
                // finished.
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, (Action)delegate
                {
                    TxtDataHora.SelectedDateTime = modelo.MovimentacaoSelecionada.DataHora.DateTime;
                });
            }
            else if (modelo.ComandoExecutado == modelo.SalvarCommand && modelo.Sucesso)
            {
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, (Action)delegate
                {
                    // When Funcoes.IsNull holds for AbaUuid, the window closes itself; otherwise
                    // the tab registered under that id is closed through PantherTabs, the same
                    // rule BtnCancelar_Click uses.
                    if (Lorlaren.Tools.Funcoes.IsNull(AbaUuid))
                    {
                        this.Close();
                        return;
                    }

                    PantherTabs.Instancia.FecharAba(AbaUuid);
                });
            }
        }

        // ==========================================================================================

        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            // F3 in the acquirer box opens the same lookup as the button, and the original sender
            // is passed on so that Button_Click's sender test still matches.
            if (e.Key == Key.F3)
            {
                Button_Click(sender, e);
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
           AdquirenteMovimentacao_ViewModel contexto = DataContext as AdquirenteMovimentacao_ViewModel;

            // Only the acquirer box and its button open the lookup; any other sender does nothing.
            if (sender == TxtAdquirente || sender == BtnAdquirente)
            {
                AdquirenteListagem_Window janela = new AdquirenteListagem_Window();
                janela.ShowDialog();

                // A null Tag means the listing window closed without a choice, so the current
                // acquirer is kept.
                if (janela.Tag != null)
                {
                    contexto.MovimentacaoSelecionada.Adquirente = (Adquirente)janela.Tag;
                }
            }
        }

        // ==========================================================================================

        private void BtnCancelar_Click(object sender, RoutedEventArgs e)
        {
            // Yes discards unsaved edits without running any command, while No keeps the form
            // open.
            if (LorlarenBox.Show("Deseja cancelar a edição (as informações alteradas serão perdidadas)?", "Cancelar Operação", MessageBoxButton.YesNo, MessageBoxImage.Asterisk) == MessageBoxResult.Yes)
            {
                if (Lorlaren.Tools.Funcoes.IsNull(AbaUuid))
                {
                    this.Close();
                    return;
                }

                PantherTabs.Instancia.FecharAba(AbaUuid);
            }
        }

        // ==========================================================================================

        private void CentroCustoAdicionar_Click(object sender, RoutedEventArgs e)
        {
            AdquirenteMovimentacao_ViewModel contexto = (AdquirenteMovimentacao_ViewModel)this.DataContext;

            // Changes to the list are ignored while the view model is busy.
            if (contexto.IsBusy)
                return;

            CentroCustoListagem_Window janela = new CentroCustoListagem_Window();
            janela.ShowDialog();

            if (janela.Tag == null)
                return;

            CentroCusto centro = (CentroCusto)janela.Tag;
            // A centre whose Id is already listed is skipped without notice, so picking the same
            // centre twice still leaves only one row.
            if (contexto.MovimentacaoSelecionada.CentrosCusto.Exists(c => c.CentroCusto.Id == centro.Id))
            {
                return;
            }

            contexto.MovimentacaoSelecionada.CentrosCusto.Add(new AdquirenteMovimentacaoCentroCusto() { Movimentacao = contexto.MovimentacaoSelecionada, CentroCusto = centro });
            // CentrosCusto is a List, which sends the grid no change notice, so Items.Refresh is
            // needed to redraw it.
            GradeCentroCusto.Items.Refresh();
        }

        private void CentroCustoRemover_Click(object sender, RoutedEventArgs e)
        {
            AdquirenteMovimentacao_ViewModel contexto = (AdquirenteMovimentacao_ViewModel)this.DataContext;

            if (contexto.IsBusy)
                return;

            // Without a selected row there is nothing to remove, and no prompt is shown.
            if(GradeCentroCusto.SelectedItem == null)
                return;

            if (LorlarenBox.Show("Deseja remover este centro de custo?", "Remover Centro de Custo", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                return;

            contexto.MovimentacaoSelecionada.CentrosCusto.Remove((AdquirenteMovimentacaoCentroCusto)GradeCentroCusto.SelectedItem);
            GradeCentroCusto.Items.Refresh();
        }
    }
}
