/*
 * Cancels editing after a Yes/No confirmation: Yes closes this window's own tab through
 * PantherTabs by AbaUuid, dropping unsaved changes, and No leaves the form open.
 */
using Lorlaren.UI.Desktop.Shared;
using System.Windows;

namespace Lorlaren.UI.Desktop.Window
{
    public partial class TabelaSpedContaAnaliticaCadastro_Window
    {
        private void BtnCancelar_Click(object sender, RoutedEventArgs e)
        {
            if (LorlarenMessageBox.LorlarenBox.Show("Deseja cancelar a edição (as informações alteradas serão perdidadas)?",
                "Cancelar Operação", MessageBoxButton.YesNo, MessageBoxImage.Asterisk) == MessageBoxResult.Yes)
            {
                PantherTabs.Instancia.FecharAba(AbaUuid);
            }
        }
    }
}
