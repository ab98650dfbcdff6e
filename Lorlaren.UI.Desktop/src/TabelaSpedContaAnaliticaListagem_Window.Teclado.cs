/*
 * Preview shortcuts for the listing: F5 reruns PesquisarCommand, and Escape calls BtnSair_Click
 * only when Sair is enabled and visible. Nothing happens while IsBusy.
 */
using Lorlaren.UI.ViewModel;
using System.Windows.Input;

namespace Lorlaren.UI.Desktop.Window
{
    public partial class TabelaSpedContaAnaliticaListagem_Window
    {
        public void PantherPreviewKeyDown(object sender, KeyEventArgs e)
        {
            TabelaSpedContaAnalitica_ViewModel vm = (TabelaSpedContaAnalitica_ViewModel)DataContext;
            if (vm.IsBusy) return;

            e.Handled = true;

            if (e.Key == Key.F5)
            {
                vm.PesquisarCommand.Execute(null);
            }
            else if (e.Key == Key.Escape)
            {
                // When AbaUuid is set, Sair is collapsed, so Escape is still marked handled but
                // does nothing.
                if (BtnSair.IsEnabled && BtnSair.IsVisible)
                    BtnSair_Click(sender, e);
            }
            else
            {
                e.Handled = false;
            }
        }
    }
}
