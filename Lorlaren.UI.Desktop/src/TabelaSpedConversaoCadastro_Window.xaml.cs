/*
 * Code-behind constructor of the MahApps MetroWindow, which loads the XAML layout; the class's
 * other partial files add tab, keyboard and command handling.
 */
using Lorlaren.UI.Desktop.Shared;
using Lorlaren.UI.ViewModel;
using System.Windows;
using MahApps.Metro.Controls;
using System.Windows.Controls;

namespace Lorlaren.UI.Desktop.Window
{
    /// <summary>
    /// Interaction logic for TabelaSpedConversaoCadastro_Window.xaml
    /// </summary>
    public partial class TabelaSpedConversaoCadastro_Window : MetroWindow, IPantherWindow
    {
        public TabelaSpedConversaoCadastro_Window()
        {
            InitializeComponent();
        }
    }
}
