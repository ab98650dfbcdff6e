/*
 * Double-clicking the results grid acts as BtnSelecionar, but only while that button is enabled
 * and visible.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Lorlaren.UI.Desktop.Window
{
    public partial class TabelaSpedContaAnaliticaListagem_Window
    {
        private void DataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (BtnSelecionar.IsEnabled && BtnSelecionar.IsVisible)
            {
                BtnSelecionar_Click(sender, e);
            }
        }
    }
}
