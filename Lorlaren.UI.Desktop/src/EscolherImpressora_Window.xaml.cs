using System.Linq;
using System.Printing;
using System.Windows;

namespace Lorlaren.UI.Desktop.Window
{
    /// <summary>
    /// Lists the printers installed on this machine. The chosen printer's name is returned in Tag;
    /// Tag stays null when the user cancels.
    /// </summary>
    public partial class EscolherImpressora_Window : MahApps.Metro.Controls.MetroWindow
    {
        public EscolherImpressora_Window()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            using (var servidor = new LocalPrintServer())
            {
                ListaImpressoras.ItemsSource = servidor.GetPrintQueues(new[] { EnumeratedPrintQueueTypes.Local, EnumeratedPrintQueueTypes.Connections })
                    .Select(fila => fila.FullName).OrderBy(nome => nome).ToList();
            }
        }

        private void BtnSelecionar_Click(object sender, RoutedEventArgs e)
        {
            if (ListaImpressoras.SelectedItem == null) return;
            Tag = ListaImpressoras.SelectedItem;
            Close();
        }
    }
}
