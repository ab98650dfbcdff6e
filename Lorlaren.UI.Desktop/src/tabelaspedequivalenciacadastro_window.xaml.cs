/*
 * Edit form for one TabelaSpedEquivalencia, shown in a tab whose uuid is AbaUuid. The view model
 * is built from PantherTabs.Instancia.LastTag at initialization. F5 saves, and a successful save
 * closes the tab. Escape asks before closing the tab. A failure from any command is shown in a
 * message box and leaves the tab open.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using MahApps.Metro.Controls;
using Lorlaren.Tools;
using Lorlaren.UI.Desktop.Shared;
using Lorlaren.UI.ViewModel;
using Lorlaren.Core.Model;

namespace Lorlaren.UI.Desktop.Window
{
    public partial class TabelaSpedEquivalenciaCadastro_Window : MetroWindow, IPantherWindow
    {
        public string AbaUuid { get; set; }
        public List<string> AbasAguardando { get; set; } = new List<string>();

        public TabelaSpedEquivalenciaCadastro_Window()
        {
            InitializeComponent();
        }

        public void OnInitialized(object sender, RoutedEventArgs e)
        {
            TabelaSpedEquivalencia_ViewModel vm = new TabelaSpedEquivalencia_ViewModel((TabelaSpedEquivalencia)PantherTabs.Instancia.LastTag);
            vm.DepoisExecutarComando += DepoisExecutarComando;
            this.DataContext = vm;
        }

        public void AoFecharUmaAba(object sender, EventArgs e)
        {
        }

        public void PantherPreviewKeyDown(object sender, KeyEventArgs e)
        {
            TabelaSpedEquivalencia_ViewModel vm = (TabelaSpedEquivalencia_ViewModel)this.DataContext;

            // While the view model is busy every key passes through untouched, so F5 cannot start
            // a second save during one.
            if (vm.IsBusy)
                return;

            // Only F5 and Escape stay handled; any other key reaches the reset to false below.
            e.Handled = true;

            if (e.Key == Key.F5)
            {
                vm.SalvarCommand.Execute(null);
                return;
            }
            else if (e.Key == Key.Escape)
            {
                BtnCancelar_Click(sender, e);
                return;
            }

            e.Handled = false;
        }

        private void DepoisExecutarComando(object sender, EventArgs e)
        {
            TabelaSpedEquivalencia_ViewModel vm = (TabelaSpedEquivalencia_ViewModel)sender;

            if (vm.ComandoCancelado)
                return;

            if (vm.Sucesso == false)
            {
                LorlarenMessageBox.LorlarenBox.Show(vm.RespostaComando, $"Falha ao executar \"{vm.ComandoExecutado}\"", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // The tab is closed through the application dispatcher at Background priority, not
            // directly inside the command callback.
            if (vm.ComandoExecutado == vm.SalvarCommand)
                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new System.Action(() => { PantherTabs.Instancia.FecharAba(this.AbaUuid); }));
        }

        private void BtnCancelar_Click(object sender, RoutedEventArgs e)
        {
            // Answering No keeps the tab and its edits.
            if (LorlarenMessageBox.LorlarenBox.Show("Deseja cancelar a edição (as informações alteradas serão perdidadas)?", "Cancelar Operação", MessageBoxButton.YesNo, MessageBoxImage.Asterisk) == MessageBoxResult.Yes)
                PantherTabs.Instancia.FecharAba(this.AbaUuid);
        }

        private void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            (sender as TextBox).SelectAll();
        }
    }
}
