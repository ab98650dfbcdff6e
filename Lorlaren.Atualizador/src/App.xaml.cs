using System.Windows;

namespace Lorlaren.Atualizador {
    /// <summary>
    /// Interação lógica para App.xaml
    /// </summary>
    public partial class App : Application {
    }
}
