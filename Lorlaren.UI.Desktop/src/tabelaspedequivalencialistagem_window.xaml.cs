/*
 * Lists TabelaSpedEquivalencia records through a TabelaSpedEquivalencia_ViewModel in one of two
 * modes, fixed by AbaUuid when OnInitialized runs. In tab mode, new and edit actions open
 * TabelaSpedEquivalenciaCadastro_Window tabs, and the window keeps their uuids so it can search
 * again once one of them closes. Deletes are confirmed before the command runs and followed by a
 * search. In picker mode, with no AbaUuid, Selecionar or a row double-click leaves the chosen
 * record in Tag and closes the window. Sair closes it with a null Tag.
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
    public partial class TabelaSpedEquivalenciaListagem_Window : MetroWindow, IPantherWindow
    {
        public string AbaUuid { get; set; }
        /// <summary>
        /// Uuids of edit tabs opened here, checked each time a PantherTabs tab closes.
        /// </summary>
        public List<string> AbasAguardando { get; set; } = new List<string>();

        public TabelaSpedEquivalenciaListagem_Window()
        {
            InitializeComponent();
        }

        public void OnInitialized(object sender, RoutedEventArgs e)
        {
            TabelaSpedEquivalencia_ViewModel vm = new TabelaSpedEquivalencia_ViewModel(null);
            vm.AntesExecutarComando += AntesExecutarComando;
            vm.DepoisExecutarComando += DepoisExecutarComando;
            this.DataContext = vm;

            PantherTabs.Instancia.AoFecharUmaAba += AoFecharUmaAba;

            // The buttons are toggled once from AbaUuid, so it has to be assigned before
            // initialization.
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
            // Texto carries the closed tab's uuid; when it matches this window's own tab, the
            // handler unsubscribes from the shared PantherTabs event.
            if ((e as PantherEventArgs).Texto == AbaUuid)
            {
                PantherTabs.Instancia.AoFecharUmaAba -= AoFecharUmaAba;
                return;
            }
            TabelaSpedEquivalencia_ViewModel vm = (TabelaSpedEquivalencia_ViewModel)this.DataContext;
            string uuid = (e as PantherEventArgs).Texto;

            // Tabs this window did not open trigger no search when they close.
            if (!AbasAguardando.Contains(uuid))
                return;

            vm.PesquisarCommand.Execute(null);
        }

        private void AntesExecutarComando(object sender, EventArgs e)
        {
            TabelaSpedEquivalencia_ViewModel vm = (TabelaSpedEquivalencia_ViewModel)sender;

            // Answering No cancels the delete through ComandoCancelado.
            if (vm.ComandoExecutado == vm.ExcluirCommand)
                vm.ComandoCancelado = LorlarenMessageBox.LorlarenBox.Show("Deseja excluir o registro selecionado?", "Excluir", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.No;
        }

        private void DepoisExecutarComando(object sender, EventArgs e)
        {
            TabelaSpedEquivalencia_ViewModel vm = (TabelaSpedEquivalencia_ViewModel)sender;

            // A delete refused in AntesExecutarComando ends here, with neither an error message
            // nor a refresh.
            if (vm.ComandoCancelado)
                return;

            if (vm.Sucesso == false)
            {
                LorlarenMessageBox.LorlarenBox.Show(vm.RespostaComando, $"Falha ao executar \"{vm.ComandoExecutado}\"", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // The list reloads after a successful delete so the row leaves the grid.
            if (vm.ComandoExecutado == vm.ExcluirCommand) vm.PesquisarCommand.Execute(null);
        }

        private void ComboBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            TabelaSpedEquivalencia_ViewModel vm = this.DataContext as TabelaSpedEquivalencia_ViewModel;

            // Only Delete pressed on CmbTipo stays handled and clears FiltroTipo; for example,
            // Delete on another combo box or Enter on CmbTipo is passed on.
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
            // A double-click selects only in picker mode, where Selecionar is visible.
            if (BtnSelecionar.IsEnabled && BtnSelecionar.IsVisible)
                BtnSelecionar_Click(sender, e);
        }

        private void BtnCadastrar_Click(object sender, RoutedEventArgs e)
        {
            TabelaSpedEquivalencia_ViewModel vm = (TabelaSpedEquivalencia_ViewModel)this.DataContext;

            // BtnCadastrar and BtnAlterar share this handler, and both are gated on BtnCadastrar's
            // state; Alterar also needs a selected row, otherwise nothing opens.
            if (!BtnCadastrar.IsEnabled || !BtnCadastrar.IsVisible)
                return;
            else if (sender == BtnAlterar && vm.EquivalenciaSelecionada == null)
                return;

            // Alterar passes the selected record to the new tab as objTag, while Cadastrar passes
            // null.
            string uuid = PantherTabs.Instancia.AbrirAba(typeof(TabelaSpedEquivalenciaCadastro_Window), objTag: sender == BtnAlterar ? vm.EquivalenciaSelecionada : null);
            // Tracked so that closing that tab refreshes this list.
            AbasAguardando.Add(uuid);
        }

        private void BtnSelecionar_Click(object sender, RoutedEventArgs e)
        {
            TabelaSpedEquivalencia equivalencia = (this.DataContext as TabelaSpedEquivalencia_ViewModel).EquivalenciaSelecionada;

            // With nothing selected the warning is shown and the window stays open.
            if (equivalencia == null)
            {
                LorlarenMessageBox.LorlarenBox.Show("Selecione um registro para continuar", "Nenhum registro selecionado", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            this.Tag = equivalencia;
            this.Close();
        }

        private void BtnSair_Click(object sender, RoutedEventArgs e)
        {
            // A null Tag signals that no record was chosen.
            this.Tag = null;
            this.Close();
        }
    }
}
