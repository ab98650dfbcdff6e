/*
 * Shows the total of the selected sale's invoice values, formatted as currency, in a label. The
 * total is computed when the data context is set and again after an edit to the value column is
 * committed.
 */
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using Lorlaren.UI.ViewModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Lorlaren.UI.Desktop.Window
{
    /// <summary>
    /// Interação lógica para VendaFaturamento_Window.xam
    /// </summary>
    public partial class VendaFaturamento_Window : UserControl
    {
        public VendaFaturamento_Window()
        {
            InitializeComponent();
        }

        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.DataContext != null)
            {
                LblValorParcelas.Text = (this.DataContext as Venda_ViewModel).VendaSelecionada.Faturas.Sum(f => f.Valor).ToString("C2");
            }
        }

        private void DataGrid_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {            
                if (e.Column == ColunaValor)
                {
                    // The sum runs later at Background priority because CellEditEnding fires
                    // before the edited value is written to the invoice, so summing right away
                    // would still see the old value.
                    Dispatcher.BeginInvoke(new System.Action(() =>
                        LblValorParcelas.Text = (this.DataContext as Venda_ViewModel).VendaSelecionada.Faturas.Sum(f => f.Valor).ToString("C2")),
                        DispatcherPriority.Background);
                }
        }
    }
}
