/*
 * Constructor of the listing MetroWindow; InitializeComponent loads the XAML layout before the
 * partial files' handlers use its controls.
 */
using Lorlaren.UI.Desktop.Shared;
using Lorlaren.UI.ViewModel;
using System.Windows;
using MahApps.Metro.Controls;

namespace Lorlaren.UI.Desktop.Window
{
    /// <summary>
    /// Interaction logic for TabelaSpedContaAnaliticaListagem_Window.xaml
    /// </summary>
    public partial class TabelaSpedContaAnaliticaListagem_Window : MetroWindow, IPantherWindow
    {
        public TabelaSpedContaAnaliticaListagem_Window()
        {
            InitializeComponent();
        }
    }
}
