/*
 * Preview keyboard shortcuts for the whole window: F5 runs SalvarCommand and Escape goes through
 * the cancel confirmation. While the view model IsBusy, every key passes through untouched.
 */
using Lorlaren.UI.ViewModel;
using System.Windows.Input;

namespace Lorlaren.UI.Desktop.Window
{
    public partial class TabelaSpedContaAnaliticaCadastro_Window
    {
        public void PantherPreviewKeyDown(object sender, KeyEventArgs e)
        {
            TabelaSpedContaAnalitica_ViewModel vm = (TabelaSpedContaAnalitica_ViewModel)DataContext;
            if (vm.IsBusy) return;

            e.Handled = true;

            if (e.Key == Key.F5)
            {
                vm.SalvarCommand.Execute(null);
            }
            else if (e.Key == Key.Escape)
            {
                BtnCancelar_Click(sender, e);
            }
            else
            {
                // Other keys are released so normal typing still reaches the controls.
                e.Handled = false;
            }
        }
    }
}
