/*
 * Selects the whole text of a text box when it gains focus, so typing replaces the old value.
 */
using System.Windows;
using System.Windows.Controls;

namespace Lorlaren.UI.Desktop.Window
{
    public partial class TabelaSpedContaAnaliticaCadastro_Window
    {
        private void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            (sender as TextBox).SelectAll();
        }
    }
}
