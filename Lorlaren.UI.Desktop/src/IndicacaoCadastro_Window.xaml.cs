/*
 * Edits one indication record, either in a tab or in a standalone window. OnInitialized builds an
 * Indicacao_ViewModel, hooks its after-command event, and runs InicializarCommand with the record
 * taken from PantherTabs.Instancia.LastTag. F5 saves and Escape asks whether to cancel. A failed
 * command shows its RespostaComando. A successful save or a confirmed cancel closes the tab named
 * by AbaUuid, or the window itself when AbaUuid is unset.
 */
using MahApps.Metro.Controls;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using Lorlaren.UI.Desktop.Shared;
using Lorlaren.UI.ViewModel;
using System;
using System.Collections.Generic;
using System.Windows.Input;
namespace Lorlaren.UI.Desktop.Window
{
    /// <summary>
    /// Interaction logic for IndicacaoCadastro_Window.xaml
    /// </summary>
    public partial class IndicacaoCadastro_Window : MetroWindow, IPantherWindow
    {
        #region "Interface"
        public IndicacaoCadastro_Window()
        {
            InitializeComponent();
        }

        public void OnInitialized(object sender, System.Windows.RoutedEventArgs e)
        {
            FuncoesDesktop.SetarFoco(TxtNome);

            var viewModel = new Indicacao_ViewModel();
            // Subscribed before InicializarCommand runs, so a failure during initialization is
            // also reported by DepoisExecutarComando.
            viewModel.DepoisExecutarComando += DepoisExecutarComando;
            this.DataContext = viewModel;

            // A null LastTag passes through the cast as null, while a value of any other type
            // makes the cast throw.
            viewModel.InicializarCommand.Execute((Indicacao)PantherTabs.Instancia.LastTag);
        }

        public void PantherPreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Set to handled first and reset only in the final else branch, so Escape and F5 are
            // consumed and every other key keeps its normal routing.
            e.Handled = true;

            if (e.Key == Key.Escape)
            {
                BtnCancelar_Click(sender, e);
            }
            else if (e.Key == Key.F5)
            {
                (this.DataContext as Indicacao_ViewModel).SalvarCommand.Execute(null);
            }
            else
                e.Handled = false;
        }
        #endregion

        #region "Propriedades"
        public string AbaUuid { get; set; }

        public List<string> AbasAguardando { get; set; }
        #endregion

        #region "Métodos"
        public void AoFecharUmaAba(object sender, EventArgs e)
        {

        }
        #endregion

        #region "Eventos"
        /// <summary>
        /// Evento chamado depois de executar um comando na IndicacaoViewModel
        /// </summary>
        private void DepoisExecutarComando(object sender, EventArgs e)
        {
            Indicacao_ViewModel view_model = (Indicacao_ViewModel)sender;

            // A command cancelled by the view model is silent here; only uncancelled failures
            // produce the warning.
            if (!view_model.ComandoCancelado && !view_model.Sucesso)
            {
                LorlarenMessageBox.LorlarenBox.Show(view_model.RespostaComando, "Processo não executado", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning, null);

                return;
            }

            if (view_model.ComandoExecutado == view_model.SalvarCommand && view_model.Sucesso)
            {
                // The close is queued through the application dispatcher at Background priority
                // rather than run inline in this handler.
                System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(delegate
                {
                    // Without a tab id the form is a standalone window and closes itself;
                    // otherwise only its tab is closed.
                    if (Funcoes.IsNull(AbaUuid))
                    {
                        Close();

                        return;
                    }

                    PantherTabs.Instancia.FecharAba(AbaUuid);
                }));
            }
        }

        private void BtnCancelar_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (LorlarenMessageBox.LorlarenBox.Show("Deseja cancelar a edição (as informações alteradas serão perdidadas)?", "Cancelar Operação", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Information, null) == System.Windows.MessageBoxResult.Yes)
            {
                if (Funcoes.IsNull(AbaUuid))
                {
                    Close();

                    return;
                }

                PantherTabs.Instancia.FecharAba(AbaUuid);
            }
        }
        #endregion
    }
}
