/*
 * Button handlers of the listing. BtnCadastrar_Click opens an edit tab and records its id in
 * AbasAguardando, so the results refresh when that tab closes. Selecionar and Sair close the
 * window and leave the choice in Tag.
 */
using Lorlaren.Core.Model;
using Lorlaren.UI.Desktop.Shared;
using Lorlaren.UI.ViewModel;
using System.Windows;

namespace Lorlaren.UI.Desktop.Window
{
    public partial class TabelaSpedContaAnaliticaListagem_Window
    {
        private void BtnCadastrar_Click(object sender, RoutedEventArgs e)
        {
            TabelaSpedContaAnalitica_ViewModel vm = (TabelaSpedContaAnalitica_ViewModel)DataContext;
            // This handler is shared by BtnCadastrar and BtnAlterar, and both stop when
            // BtnCadastrar is hidden or disabled. For example, with a null AbaUuid Cadastrar is
            // collapsed, so the handler returns here.
            if (!BtnCadastrar.IsEnabled || !BtnCadastrar.IsVisible) return;
            if (sender == BtnAlterar && vm.ContaSelecionada == null) return;

            // Alterar passes the selected record to the new tab; Cadastrar passes null.
            string uuid = PantherTabs.Instancia.AbrirAba(typeof(TabelaSpedContaAnaliticaCadastro_Window), null, sender == BtnAlterar ? vm.ContaSelecionada : null);
            AbasAguardando.Add(uuid);
        }
        private void BtnSelecionar_Click(object sender, RoutedEventArgs e)
        {
            TabelaSpedContaAnalitica registro = ((TabelaSpedContaAnalitica_ViewModel)DataContext).ContaSelecionada;

            if (registro == null)
            {
                LorlarenMessageBox.LorlarenBox.Show("Selecione um registro para continuar",
                    "Nenhum registro selecionado", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            Tag = registro;
            Close();
        }
        private void BtnSair_Click(object sender, RoutedEventArgs e)
        {
            // A null Tag marks that no record was chosen.
            Tag = null;
            Close();
        }
    }
}
