/*
 * Runs after the conversion view model executes a command: a cancelled command is ignored, a
 * failed one shows RespostaComando as a warning titled with the command, and a successful save
 * closes this window's tab.
 */
using Lorlaren.UI.Desktop.Shared;
using Lorlaren.UI.ViewModel;
using System;
using System.Windows;
using System.Windows.Threading;

namespace Lorlaren.UI.Desktop.Window
{
    public partial class TabelaSpedConversaoCadastro_Window
    {
        private void DepoisExecutarComando(object sender, EventArgs e)
        {
            TabelaSpedConversao_ViewModel vm = (TabelaSpedConversao_ViewModel)sender;

            if (vm.ComandoCancelado) return;

            if (!vm.Sucesso)
            {
                LorlarenMessageBox.LorlarenBox.Show(vm.RespostaComando, $"Falha ao executar \"{vm.ComandoExecutado}\"",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            if (vm.ComandoExecutado == vm.SalvarCommand)
            {
                // Dispatcher.Invoke at Background priority waits until work queued at higher
                // priority, such as rendering and binding, has run before the tab closes.
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background,
                    new Action(() =>
                    {
                        PantherTabs.Instancia.FecharAba(AbaUuid);
                    }));
            }


        }
    }
}
