/*
 * Sets up the edit window. It builds the view model from PantherTabs.Instancia.LastTag, hooks the
 * after-command handler and binds the view model as DataContext. When the view model starts with
 * no selected record, TxtData defaults to today.
 */
using Lorlaren.Core.Model;
using Lorlaren.UI.Desktop.Shared;
using Lorlaren.UI.ViewModel;
using System;
using System.Windows;

namespace Lorlaren.UI.Desktop.Window
{
    public partial class TabelaSpedContaAnaliticaCadastro_Window
    {
        public void OnInitialized(object sender, RoutedEventArgs e)
        {
            TabelaSpedContaAnalitica_ViewModel vm = new TabelaSpedContaAnalitica_ViewModel((TabelaSpedContaAnalitica)PantherTabs.Instancia.LastTag);
            vm.DepoisExecutarComando += DepoisExecutarComando;
            DataContext = vm;

            if (vm.ContaSelecionada == null)
            {
                TxtData.SelectedDate = DateTime.Today;
            }
        }
    }
}
