using System.Windows.Controls;

namespace Lorlaren.UI.Desktop.Shared
{
    /// <summary>
    /// A waiting panel laid over a screen while long work runs; the owner shows and hides it
    /// through Visibility.
    /// </summary>
    public partial class Aguardar_Shared : UserControl
    {
        public Aguardar_Shared()
        {
            InitializeComponent();
        }

        /// <summary>The message shown above the progress bar.</summary>
        public void SetarTexto(string texto)
        {
            TxtMensagem.Text = texto;
        }
    }
}
