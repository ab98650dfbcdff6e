/*
 * Backs the window that registers an inutilização through DfeInutilizacao_ViewModel, which is
 * created with a null argument. The window reacts to the view model's after-command event. A
 * failure that wasn't cancelled shows the command's response. A successful InutilizarCommand
 * closes the window, or its tab when it runs inside PantherTabs. Escape and the cancel button take
 * the same closing path.
 */
using MahApps.Metro.Controls;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using Lorlaren.UI.Desktop.Shared;
using Lorlaren.UI.ViewModel;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace Lorlaren.UI.Desktop.Window
{
    /// <summary>
    /// Interação lógica para DfeInutilizacaoCadastro_Window.xaml
    /// </summary>
    public partial class DfeInutilizacaoCadastro_Window : MahApps.Metro.Controls.MetroWindow, Lorlaren.UI.Desktop.Shared.IPantherWindow
    {
        public DfeInutilizacaoCadastro_Window()
        {
            InitializeComponent();
        }

        public void OnInitialized(object sender, RoutedEventArgs e)
        {

            // The handler is subscribed right after construction, so every command run through
            // this view model reports back to DepoisExecutarComando.
            this.DataContext = new DfeInutilizacao_ViewModel(null);
            (this.DataContext as DfeInutilizacao_ViewModel).DepoisExecutarComando += DepoisExecutarComando;
        }

        public void PantherPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Handled is set first and cleared for every other key, so only Escape is consumed and
            // all other keys keep routing.
            e.Handled = true;
            if (e.Key == Key.Escape)
                BtnCancelar_Click(sender, e);
            else
                e.Handled = false;
        }

        public string AbaUuid { get; set; }
        public List<string> AbasAguardando { get; set; }

        public void AoFecharUmaAba(object sender, EventArgs e)
        {
           
        }

        private void DepoisExecutarComando(object? sender, EventArgs e)
        {
            // The cast relies on the view model raising the event with itself as sender.
            DfeInutilizacao_ViewModel contexto = (DfeInutilizacao_ViewModel)sender!;
            // A cancelled command falls through here without a message, and a failed one shows
            // RespostaComando and stops.
            if (!contexto.ComandoCancelado && !contexto.Sucesso)
            {
                LorlarenMessageBox.LorlarenBox.Show(contexto.RespostaComando, "Processo não executado", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            // Only a successful InutilizarCommand closes the form. The close is invoked on the
            // dispatcher at Background priority and so runs on the UI thread after pending
            // higher-priority work.
            if(contexto.ComandoExecutado == contexto.InutilizarCommand && contexto.Sucesso)
                System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new System.Action(() =>
                {
                    if (Funcoes.IsNull(AbaUuid))
                        Close();
                    else
                        PantherTabs.Instancia.FecharAba(AbaUuid);
                }));

        }

        private void BtnCancelar_Click(object sender, RoutedEventArgs e)
        {
            // When Funcoes.IsNull finds no AbaUuid, the window closes itself. Otherwise
            // PantherTabs closes the tab with that id.
            if (Funcoes.IsNull(AbaUuid))
                Close();
            else
                PantherTabs.Instancia.FecharAba(AbaUuid);
        }
    }
}
