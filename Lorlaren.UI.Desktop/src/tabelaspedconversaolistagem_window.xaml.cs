/*
 * Lists TabelaSpedConversao records through a TabelaSpedConversao_ViewModel and runs in one of two
 * modes, fixed by AbaUuid when OnInitialized runs. With an AbaUuid the window lives in a tab and
 * shows Cadastrar and Excluir. Cadastrar opens registration tabs, and the list is searched again
 * when one of those tabs closes. Without an AbaUuid the window acts as a picker: Selecionar leaves
 * the chosen record in Tag and Sair leaves null, and both close the window. The view model's
 * before and after command events confirm deletes and report failures.
 */
using System;
using System.Collections.Generic;
using System.Linq;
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
    public partial class TabelaSpedConversaoListagem_Window : MetroWindow, IPantherWindow
    {
        public string AbaUuid { get; set; }
        /// <summary>
        /// Uuids of registration tabs opened from this window; AoFecharUmaAba refreshes the list
        /// only when a tab in this list closes.
        /// </summary>
        public List<string> AbasAguardando { get; set; } = new List<string>();

        public TabelaSpedConversaoListagem_Window()
        {
            InitializeComponent();
        }

        public void OnInitialized(object sender, RoutedEventArgs e)
        {
            TabelaSpedConversao_ViewModel vm = new TabelaSpedConversao_ViewModel(null);
            vm.AntesExecutarComando += AntesExecutarComando;
            vm.DepoisExecutarComando += DepoisExecutarComando;
            this.DataContext = vm;

            PantherTabs.Instancia.AoFecharUmaAba += AoFecharUmaAba;

            // AbaUuid must already be set when this runs; a later change does not toggle the
            // buttons again.
            BtnCadastrar.Visibility = AbaUuid.IsNotNull() ? Visibility.Visible : Visibility.Collapsed;
            BtnExcluir.Visibility = AbaUuid.IsNotNull() ? Visibility.Visible : Visibility.Collapsed;
            BtnSelecionar.Visibility = AbaUuid.IsNull() ? Visibility.Visible : Visibility.Collapsed;
            BtnSair.Visibility = AbaUuid.IsNull() ? Visibility.Visible : Visibility.Collapsed;
        }

        public void PantherPreviewKeyDown(object sender, KeyEventArgs e)
        {
        }

        public void AoFecharUmaAba(object sender, EventArgs e)
        {
            // The closing tab's uuid arrives in PantherEventArgs.Texto; when it is this window's
            // own tab, the handler detaches from the shared PantherTabs event so it is no longer
            // called.
            if ((e as PantherEventArgs).Texto == AbaUuid)
            {
                PantherTabs.Instancia.AoFecharUmaAba -= AoFecharUmaAba;
                return;
            }
            TabelaSpedConversao_ViewModel vm = (TabelaSpedConversao_ViewModel)this.DataContext;
            string uuid = (e as PantherEventArgs).Texto;

            // A closing tab that this window did not open leaves the list as it is.
            if (!AbasAguardando.Contains(uuid))
                return;

            vm.PesquisarCommand.Execute(null);
        }

        private void AntesExecutarComando(object sender, EventArgs e)
        {
            TabelaSpedConversao_ViewModel vm = (TabelaSpedConversao_ViewModel)sender;

            // Answering No sets ComandoCancelado, which DepoisExecutarComando checks first, so a
            // refused delete brings no failure message and no refresh.
            if (vm.ComandoExecutado == vm.ExcluirCommand)
                vm.ComandoCancelado = LorlarenMessageBox.LorlarenBox.Show("Deseja excluir o registro selecionado?", "Excluir", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.No;
        }

        private void DepoisExecutarComando(object sender, EventArgs e)
        {
            TabelaSpedConversao_ViewModel vm = (TabelaSpedConversao_ViewModel)sender;

            if (vm.ComandoCancelado)
                return;

            if (vm.Sucesso == false)
            {
                LorlarenMessageBox.LorlarenBox.Show(vm.RespostaComando, $"Falha ao executar \"{vm.ComandoExecutado}\"", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // A successful delete reloads the list so the removed row leaves the grid.
            if (vm.ComandoExecutado == vm.ExcluirCommand) vm.PesquisarCommand.Execute(null);
        }

        private void ComboBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            TabelaSpedConversao_ViewModel vm = this.DataContext as TabelaSpedConversao_ViewModel;

            // Handled starts true and is reset to false in every case except Delete on CmbTipo, so
            // only that key clears FiltroTipo without reaching the combo box; any other key, or
            // Delete on another combo box, is passed on.
            e.Handled = true;

            if (e.Key == Key.Delete)
            {
                if (sender == CmbTipo)
                    vm.FiltroTipo = null;
                else
                    e.Handled = false;
            }
            else
                e.Handled = false;
        }

        private void DataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A double-click on a row works as Selecionar only in picker mode, where that button
            // is visible.
            if (BtnSelecionar.IsEnabled && BtnSelecionar.IsVisible)
                BtnSelecionar_Click(sender, e);
        }

        private void BtnCadastrar_Click(object sender, RoutedEventArgs e)
        {
            TabelaSpedConversao_ViewModel vm = this.DataContext as TabelaSpedConversao_ViewModel;

            // Same gate as the button itself, so outside tab mode the handler does nothing.
            if (!BtnCadastrar.IsEnabled || !BtnCadastrar.IsVisible)
                return;

            string uuid = PantherTabs.Instancia.AbrirAba(typeof(TabelaSpedConversaoCadastro_Window));
            // Remembered so that closing the new tab triggers a search through AoFecharUmaAba.
            AbasAguardando.Add(uuid);
        }

        private void BtnSelecionar_Click(object sender, RoutedEventArgs e)
        {
            TabelaSpedConversao conversao = (this.DataContext as TabelaSpedConversao_ViewModel).ConversaoSelecionada;

            // With no row selected the window stays open after the warning.
            if (conversao == null)
            {
                LorlarenMessageBox.LorlarenBox.Show("Selecione um registro para continuar", "Nenhum registro selecionado", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            this.Tag = conversao;
            this.Close();
        }

        private void BtnSair_Click(object sender, RoutedEventArgs e)
        {
            // A null Tag tells the caller of the picker that nothing was chosen.
            this.Tag = null;
            this.Close();
        }
    }
}
