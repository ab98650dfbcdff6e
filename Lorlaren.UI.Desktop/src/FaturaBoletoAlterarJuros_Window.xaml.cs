/*
 * Dialog that edits one numeric rate. The constructor fills the numeric field with the given
 * value, or zero when none is given. After the window closes, Tag holds the field's value on save,
 * or null on cancel or Escape.
 */
using MahApps.Metro.Controls;
using System.Windows;
using System.Windows.Input;

namespace Lorlaren.UI.Desktop.Window
{
    /// <summary>
    /// Interaction logic for FaturaBoletoAlterarJuros_Window.xaml
    /// </summary>
    public partial class FaturaBoletoAlterarJuros_Window : MetroWindow
    {
        private decimal TaxaJurosBoleto { get; set; }

        public FaturaBoletoAlterarJuros_Window(decimal? jurosoriginal = null)
        {
            InitializeComponent();
            // The decimal is cast to double so it can be put in the numeric control.
            if (jurosoriginal.HasValue)
                NumericJuros.Value = (double)jurosoriginal.Value;
            else
                NumericJuros.Value = 0;
        }

        private void BtnCancelar_Click(object sender, RoutedEventArgs e)
        {
            Tag = null;
            Close();
        }

        private void BtnSalvar_Click(object sender, RoutedEventArgs e)
        {
            // Tag gets the control's raw value, not a decimal.
            Tag = NumericJuros.Value;
            Close();
        }
        /// <summary>
        /// Escape goes through the cancel handler, so Tag is also left null.
        /// </summary>
        private void keyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
                BtnCancelar_Click(sender, e);
        }
    }
}
