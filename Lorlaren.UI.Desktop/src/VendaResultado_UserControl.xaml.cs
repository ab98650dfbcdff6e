using System.Windows.Controls;

namespace Lorlaren.UI.Desktop.Window
{
    /// <summary>
    /// Totals, cost, profit and margin of the sale in the DataContext (Venda_ViewModel), shown in
    /// the sale screen's result child window.
    /// </summary>
    public partial class VendaResultado_UserControl : UserControl
    {
        public VendaResultado_UserControl()
        {
            InitializeComponent();
        }
    }
}
