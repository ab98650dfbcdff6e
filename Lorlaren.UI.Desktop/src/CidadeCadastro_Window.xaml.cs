/*
 * Edits one city record in a window that may be hosted as a tab. On initialization it builds a
 * Cidade_ViewModel, subscribes to its after-command event and runs its initialization command with
 * the object in PantherTabs.Instancia.LastTag. F5 saves and Escape asks before discarding changes.
 * After a successful save or a confirmed cancel, the window closes itself when AbaUuid is null and
 * otherwise asks PantherTabs to close its tab.
 */
using MahApps.Metro.Controls;
using Lorlaren.Tools;
using Lorlaren.UI.Desktop.Shared;
using Lorlaren.UI.ViewModel;
using System;
using System.Windows;
using System.Windows.Input;

namespace Lorlaren.UI.Desktop.Window
{
    /// <summary>
    /// Lógica interna para CidadeCadastro_Window.xaml
    /// </summary>
    public partial class CidadeCadastro_Window : MetroWindow, IPantherWindow
    {
        public CidadeCadastro_Window()
        {
            InitializeComponent();
        }

        public void OnInitialized(object sender, RoutedEventArgs e)
        {
            FuncoesDesktop.SetarFoco(TxtIbge);

            var viewModel = new Cidade_ViewModel();
            viewModel.DepoisExecutarComando += DepoisExecutarComando;
            DataContext = viewModel;

            // The cast is direct, so a LastTag of another type throws InvalidCastException, while
            // null passes through to the command.
            viewModel.InicializarCommand.Execute((Core.Model.Cidade)PantherTabs.Instancia.LastTag);
        }

        public void PantherPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Handled starts as true and is reset only in the final branch, so only Escape and F5
            // are kept from reaching other handlers.
            e.Handled = true;

            if (e.Key == Key.Escape)
            {
                BtnCancelar_Click(sender, e);
            }
            else if (e.Key == Key.F5)
            {
                (DataContext as Cidade_ViewModel).SalvarCommand.Execute(null);
            }
            else
            {
                e.Handled = false;
            }
        }

        public string AbaUuid { get; set; }

        public System.Collections.Generic.List<string> AbasAguardando { get; set; }

        public void AoFecharUmaAba(object sender, EventArgs e)
        {
        }

        private void DepoisExecutarComando(object sender, EventArgs e)
        {
            var viewModel = (Cidade_ViewModel)sender;

            // The warning appears only for a command that ran and failed; a cancelled command
            // stays silent.
            if (!viewModel.ComandoCancelado && !viewModel.Sucesso)
            {
                LorlarenMessageBox.LorlarenBox.Show(viewModel.RespostaComando, "Processo não executado", MessageBoxButton.OK, MessageBoxImage.Warning);
            }

            // Only a successful save closes the window; a failed save leaves it open so the user
            // can correct the data.
            if (viewModel.ComandoExecutado == viewModel.SalvarCommand && viewModel.Sucesso)
            {
                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, (Action)delegate
                {
                    if (AbaUuid.IsNull())
                        Close();
                    else
                        PantherTabs.Instancia.FecharAba(AbaUuid);
                });
            }
        }

        private void BtnCancelar_Click(object sender, RoutedEventArgs e)
        {
            var mensagem = "Deseja cancelar a edição (as informações alteradas serão perdidadas)?";
            if (LorlarenMessageBox.LorlarenBox.Show(mensagem, "Cancelar Operação", MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
            {
                if (AbaUuid.IsNull())
                    Close();
                else
                    PantherTabs.Instancia.FecharAba(AbaUuid);
            }
        }
    }
}
