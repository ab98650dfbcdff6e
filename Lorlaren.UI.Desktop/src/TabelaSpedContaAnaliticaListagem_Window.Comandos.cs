/*
 * Command hooks for the listing's view model. Before a command runs, a deletion asks for
 * confirmation. After it runs, cancelled commands end silently, failures show RespostaComando as a
 * warning, and a successful save or deletion reruns PesquisarCommand to refresh the results.
 */
using Lorlaren.UI.Desktop.Shared;
using Lorlaren.UI.ViewModel;
using System;
using System.Windows;

namespace Lorlaren.UI.Desktop.Window
{
    public partial class TabelaSpedContaAnaliticaListagem_Window
    {
        private void AntesExecutarComando(object sender, EventArgs e)
        {
            TabelaSpedContaAnalitica_ViewModel vm = (TabelaSpedContaAnalitica_ViewModel)sender;

            if (vm.ComandoExecutado == vm.ExcluirCommand)
            {
                // Answering No sets ComandoCancelado, which DepoisExecutarComando checks first, so
                // a declined deletion shows no message.
                vm.ComandoCancelado = LorlarenMessageBox.LorlarenBox.Show("Deseja excluir o registro selecionado?",
                    "Excluir", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.No;
            }
        }
        private void DepoisExecutarComando(object sender, EventArgs e)
        {
            TabelaSpedContaAnalitica_ViewModel vm = (TabelaSpedContaAnalitica_ViewModel)sender;

            // This early return also covers deletions declined in AntesExecutarComando.
            if (vm.ComandoCancelado) return;

            if (!vm.Sucesso)
            {
                LorlarenMessageBox.LorlarenBox.Show(vm.RespostaComando, $"Falha ao executar \"{vm.ComandoExecutado}\"",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            if (vm.ComandoExecutado == vm.SalvarCommand)
            {
                vm.PesquisarCommand.Execute(null);
            }

            if (vm.ComandoExecutado == vm.ExcluirCommand)
            {
                vm.PesquisarCommand.Execute(null);
            }
        }
    }
}
