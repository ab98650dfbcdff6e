/*
 * Creates the update view model as the DataContext and reports the outcome of each run when the
 * view model raises its after-command event. A failure shows a warning with the error text; a
 * success shows a message and then ends the process.
 */
using MahApps.Metro.Controls;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Lorlaren.Atualizador {
    /// <summary>
    /// Lógica interna para MainWindow.xaml
    /// </summary>
    public partial class MainWindow : MetroWindow {
        public MainWindow() {
            InitializeComponent();

            this.DataContext = new Atualizador_ViewModel();
            (this.DataContext as Atualizador_ViewModel).DepoisExecutarComando += DepoisExecutarComando;
        }

        #region Eventos - Formulário

        private void CheckBox_Click(object sender, RoutedEventArgs e) {
            // Marks each check box Click event as handled so it does not bubble further up the
            // element tree.
            e.Handled = true;
        }

        #endregion

        #region Eventos - Comandos

        /// <summary>
        /// This handler runs on the view model's worker thread, because the event is raised inside
        /// Task.Run.
        /// </summary>
        private void DepoisExecutarComando(object sender, EventArgs e) {
            var vm = (sender as Atualizador_ViewModel);
            // A cancelled run ends silently, with no message.
            if (vm.ComandoCancelado) return;

            if (!vm.Sucesso) {
                MessageBox.Show(vm.RespostaComando, "Falha ao atualizar", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            MessageBox.Show("Processo finalizado com sucesso", "Atualizaçaõ", MessageBoxButton.OK, MessageBoxImage.Information);
            // Ends the whole process once the user closes the success message.
            Environment.Exit(0);
        }

        #endregion
    }
}
