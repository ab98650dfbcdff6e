/*
 * Code-behind of a MahApps MetroWindow whose constructor only loads its XAML and adds no logic of
 * its own.
 */
using MahApps.Metro.Controls;
using Lorlaren.Tools;
using System.Windows;

namespace Lorlaren.UI.Desktop.Window
{
    /// <summary>
    /// Lógica interna para ProdutoFoto_Window.xaml
    /// </summary>
    public partial class ProdutoFoto_Window : MetroWindow
    {
        public ProdutoFoto_Window()
        {
            InitializeComponent();
        }
    }
}
