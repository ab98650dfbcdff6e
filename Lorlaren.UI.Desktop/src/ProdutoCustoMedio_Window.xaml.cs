using System.Windows.Controls;

namespace Lorlaren.UI.Desktop.Window
{
    /// <summary>
    /// Lógica interna para ProdutoCustoMedio_Window.xaml
    /// </summary>
    public partial class ProdutoCustoMedio_Window : UserControl
    {
        /// <summary>
        /// Lists the Custos of the ProdutoCustoMedio_ViewModel the caller sets as DataContext; the
        /// constructor only loads the XAML.
        /// </summary>
        public ProdutoCustoMedio_Window()
        {
            InitializeComponent();
        }
    }
}
