/*
 * Sets up the conversion edit window: it builds the view model from PantherTabs.Instancia.LastTag,
 * hooks the after-command handler and binds the view model as DataContext.
 */
using Lorlaren.Core.Model;
using Lorlaren.UI.Desktop.Shared;
using Lorlaren.UI.ViewModel;
using System.Windows;

namespace Lorlaren.UI.Desktop.Window
{
    public partial class TabelaSpedConversaoCadastro_Window
    {
        public void OnInitialized(object sender, RoutedEventArgs e)
        {
            TabelaSpedConversao_ViewModel vm = new TabelaSpedConversao_ViewModel((TabelaSpedConversao)PantherTabs.Instancia.LastTag);
            vm.DepoisExecutarComando += DepoisExecutarComando;
            DataContext = vm;
        }
    }
}
