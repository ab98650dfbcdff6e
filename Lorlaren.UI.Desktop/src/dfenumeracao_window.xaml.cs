/*
 * Window for listing and editing DFe numbering records. On initialization it creates its view
 * model, hooks the before and after command events, and runs the refresh command to fill the grid.
 * The Alterar and Cadastrar buttons put the view model into editing mode, with either a new object
 * built from the selected grid row or a blank one for the session's company. After a successful
 * save the list is refreshed again.
 */
using MaterialDesignThemes.Wpf;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using Lorlaren.Business;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using Lorlaren.UI.ViewModel;
using Lorlaren.UI.Desktop.Shared;

namespace Lorlaren.UI.Desktop.Window
{
    public partial class DfeNumeracao_Window : MahApps.Metro.Controls.MetroWindow, IPantherWindow
    {
        public DfeNumeracao_Window()
        {
            InitializeComponent();
        }

        public void OnInitialized(object sender, RoutedEventArgs e)
        {
            // The handlers are attached before AtualizarCommand runs, so a failed first load is
            // already reported by DepoisExecutarComando.
            DataContext = new DfeNumeracao_ViewModel();
            (DataContext as DfeNumeracao_ViewModel).AntesExecutarComando += AntesExecutarComando;
            (DataContext as DfeNumeracao_ViewModel).DepoisExecutarComando += DepoisExecutarComando;

            (DataContext as DfeNumeracao_ViewModel).AtualizarCommand.Execute(null);
        }

        public void PantherPreviewKeyDown(object sender, KeyEventArgs e)
        {
        }

        public string AbaUuid { get; set; }
        public List<string> AbasAguardando { get; set; }

        public void AoFecharUmaAba(object sender, EventArgs e)
        {
        }
        
        

        private void AntesExecutarComando(object sender, EventArgs e)
        {
            var vm = (DfeNumeracao_ViewModel)sender;
        }

        private void DepoisExecutarComando(object sender, EventArgs e)
        {
            var vm = (DfeNumeracao_ViewModel)sender;

            // A command cancelled before running shows nothing, while a failure shows the view
            // model's response text in a warning and stops there.
            if (vm.ComandoCancelado) { return; }

            if (!vm.Sucesso)
            {
                LorlarenMessageBox.LorlarenBox.Show(vm.RespostaComando, "Ação não executada", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Only a successful save reloads the grid, so the saved record shows up in the list.
            if (vm.ComandoExecutado == vm.SalvarCommand)
            {
                vm.AtualizarCommand.Execute(null);
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            DfeNumeracao_ViewModel vm = (DfeNumeracao_ViewModel)DataContext;

            if (sender == BtnAlterar)
            {
                if (GradeResultado.SelectedItem == null) return;
                
                // When altering, the model combo is disabled and the view model receives a new
                // instance built from the selected row rather than the grid row object itself.
                CmbModelo.IsEnabled = false;
                vm.DfeNumeracaoSelecionado = new DfeNumeracao((DfeNumeracao)GradeResultado.SelectedItem);
                vm.IsEditando = true;
                return;
            }

            if (sender == BtnCadastrar)
            {
                // A new record starts with only the logged-in company's id, and the model combo is
                // enabled so a model can be chosen.
                CmbModelo.IsEnabled = true;
                vm.DfeNumeracaoSelecionado = new DfeNumeracao() { IdEmpresa = Sessao.Current.Acesso.Empresa.Id };
                vm.IsEditando = true;
                return;
            }
        }
    }
}
