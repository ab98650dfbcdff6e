/*
 * Initializes the listing. It creates a view model with no starting record, hooks both command
 * handlers, binds the view model, subscribes to tab-close notices and chooses which buttons show
 * based on AbaUuid.
 */
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using Lorlaren.UI.Desktop.Shared;
using Lorlaren.UI.ViewModel;
using System.Windows;
using System.Windows.Controls;

namespace Lorlaren.UI.Desktop.Window
{
    public partial class TabelaSpedContaAnaliticaListagem_Window
    {
        public void OnInitialized(object sender, RoutedEventArgs e)
        {
            TabelaSpedContaAnalitica_ViewModel vm = new TabelaSpedContaAnalitica_ViewModel();
            vm.AntesExecutarComando += AntesExecutarComando;
            vm.DepoisExecutarComando += DepoisExecutarComando;
            DataContext = vm;

            PantherTabs.Instancia.AoFecharUmaAba += AoFecharUmaAba;

            // A non-null AbaUuid shows Cadastrar and Excluir, while null shows Selecionar and Sair
            // instead. With a null AbaUuid, BtnCadastrar_Click therefore returns at its visibility
            // check.
            BtnCadastrar.Visibility = (AbaUuid).IsNotNull() ? Visibility.Visible : Visibility.Collapsed;
            BtnExcluir.Visibility = (AbaUuid).IsNotNull() ? Visibility.Visible : Visibility.Collapsed;
            BtnSelecionar.Visibility = (AbaUuid).IsNull() ? Visibility.Visible : Visibility.Collapsed;
            BtnSair.Visibility = (AbaUuid).IsNull() ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
