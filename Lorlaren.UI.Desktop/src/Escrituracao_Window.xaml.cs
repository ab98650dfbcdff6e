/*
 * Lets the user pick a text file path for Escrituracao_ViewModel and reports that view model's
 * failed commands. The IPantherWindow key and tab-closed handlers are empty, so the window has no
 * shortcuts and does not react when other tabs close.
 */
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using Lorlaren.UI.Desktop.Shared;
using Lorlaren.UI.ViewModel;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace Lorlaren.UI.Desktop.Window
{
    /// <summary>
    /// Lógica interna para Escrituracao_Window.xaml
    /// </summary>
    public partial class Escrituracao_Window : MahApps.Metro.Controls.MetroWindow, IPantherWindow
    {

        #region Construtores

        public Escrituracao_Window()
        {
            InitializeComponent();
        }

        #endregion

        #region Eventos

        public void OnInitialized(object sender, RoutedEventArgs e)
        {
            var vm = new Escrituracao_ViewModel();
            // The handler is attached before the view model becomes the DataContext, so it is in
            // place before any bound command can run.
            vm.DepoisExecutarComando += DepoisExecutarComando;
            DataContext = vm;
        }

        public void PantherPreviewKeyDown(object sender, KeyEventArgs e)
        {
        }

        public string AbaUuid { get; set; }
        public List<string> AbasAguardando { get; set; }

        public void AoFecharUmaAba(object sender, EventArgs e)
        {
        }

        private void DepoisExecutarComando(object sender, EventArgs e)
        {
            var vm = (Escrituracao_ViewModel)sender;

            // A cancelled command is not reported.
            if (vm.ComandoCancelado) return;

            if (!vm.Sucesso)
            {
                // After a failure the method returns at once. A successful command needs no action
                // from the window.
                LorlarenMessageBox.LorlarenBox.Show(vm.RespostaComando, "Processo não executado", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

        }

        #endregion

        #region Interface

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            var vm = DataContext as Escrituracao_ViewModel;
            var caminhoArquivo = FuncoesDesktop.SalvarArquivo("txt");
            // When no path comes back, the previously set CaminhoArquivo stays unchanged.
            if (caminhoArquivo.IsNotNull())
            {
                vm.CaminhoArquivo = caminhoArquivo;
            }
        }

        #endregion
    }
}
