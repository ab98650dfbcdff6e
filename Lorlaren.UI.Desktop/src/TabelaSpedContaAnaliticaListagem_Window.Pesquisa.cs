/*
 * Ctrl+Enter in TxtCodigo moves into GradeResultado when the grid has rows. The first row is
 * selected if none is, focus moves to the grid, and the first column of the selected row becomes
 * the current cell. Any other key is left unhandled.
 */
using Lorlaren.UI.ViewModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Lorlaren.UI.Desktop.Window
{
    public partial class TabelaSpedContaAnaliticaListagem_Window
    {
        private void TxtCodigo_KeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = true;

            if (e.Key == Key.Return && e.KeyboardDevice.Modifiers == ModifierKeys.Control && GradeResultado.Items.Count > 0)
            {
                if (GradeResultado.SelectedItem == null)
                {
                    GradeResultado.SelectedItem = GradeResultado.Items[0];
                }

                GradeResultado.Focus();
                // SelectedIndex is valid here because a row is selected above, and Columns[0]
                // needs at least one column.
                GradeResultado.CurrentCell = new DataGridCellInfo(GradeResultado.Items[GradeResultado.SelectedIndex], GradeResultado.Columns[0]);
                GradeResultado.BeginEdit();
                GradeResultado.CommitEdit();
            }
            else
            {
                e.Handled = false;
            }
        }
    }
}
