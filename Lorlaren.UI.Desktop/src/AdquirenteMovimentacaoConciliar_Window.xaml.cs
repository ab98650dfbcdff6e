/*
 * Lets the user tick acquirer movements and returns the ticked ones. The caller places a
 * List<AdquirenteMovimentacao> in Tag before showing the window, and OnInitialized wraps that list
 * in ClasseSource rows, shows the overall total and clears Tag. Confirm replaces Tag with the
 * checked movements, while Cancel or any other close leaves it null, so the caller reads Tag once
 * the dialog closes.
 */
using Lorlaren.Core.Model;
using Lorlaren.UI.Desktop.Shared;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Lorlaren.UI.Desktop.Window
{
    /// <summary>
    /// Lógica interna para AdquirenteMovimentacaoConciliar_Window.xaml
    /// </summary>
    public partial class AdquirenteMovimentacaoConciliar_Window : MahApps.Metro.Controls.MetroWindow
    {
        public AdquirenteMovimentacaoConciliar_Window()
        {
            InitializeComponent();
        }

        private void OnInitialized(object sender, RoutedEventArgs e)
        {
            GradeResultado.ItemsSource = ClasseSource.GetSource((List<AdquirenteMovimentacao>)Tag, true);
            TxtTotal.Text = "Total: " + ((GradeResultado.ItemsSource as List<ClasseSource>).Sum(x => ((AdquirenteMovimentacao)x.Content).Valor)).ToString("C2");
            // Clearing Tag here means any close other than Confirm hands back null.
            Tag = null;
        }

        /// <summary>
        /// Works as select-all: every row takes the box's state, and then the selected total is
        /// recomputed.
        /// </summary>
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            (GradeResultado.ItemsSource as List<ClasseSource>).ForEach(f => f.Checado = (sender as CheckBox).IsChecked.Value);
            CheckBox_Checked_1(sender, e);
        }

        private void CheckBox_Checked_1(object sender, RoutedEventArgs e)
        {
            // Adds up Valor over the checked rows; for example, checked rows of 10.00 and 5.50
            // give 15.50, shown as currency with two decimals in the current culture.
            TxtTotalSelecionado.Text = "Total selecionado: " + ((GradeResultado.ItemsSource as List<ClasseSource>).Where(x => x.Checado).Sum(x => ((AdquirenteMovimentacao)x.Content).Valor)).ToString("C2");
        }

        private void BtnCancelar_Click(object sender, RoutedEventArgs e)
        {
            Tag = null;
            Close();
        }

        private void BtnConfirmar_Click(object sender, RoutedEventArgs e)
        {
            Tag = ClasseSource.GetContent<AdquirenteMovimentacao>((GradeResultado.ItemsSource as List<ClasseSource>).Where(x => x.Checado));
            Close();
        }

        private void GradeResultado_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (sender != GradeResultado)
                return;

            // Space flips the check mark of the selected row.
            if (e.Key == Key.Space && GradeResultado.SelectedItem != null && GradeResultado.SelectedItem is ClasseSource)
            {
                ((ClasseSource)GradeResultado.SelectedItem).Checado = !((ClasseSource)GradeResultado.SelectedItem).Checado;
            }
        }
    }
}
