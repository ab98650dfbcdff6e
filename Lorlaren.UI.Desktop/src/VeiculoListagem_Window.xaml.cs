/*
 * Lists vehicles and works in two modes chosen by AbaUuid. With a tab id it offers create, edit
 * and delete. Without one it acts as a picker that returns the chosen vehicle through Tag and
 * closes. OnInitialized builds the Veiculo_ViewModel and hooks its before and after command
 * events, which confirm deletes and keep the selection across searches: AntesExecutarComando
 * stores the selected id in _VeiculoId and DepoisExecutarComando reselects it. Create and edit
 * open VeiculoCadastro_Window tabs whose ids go into AbasAguardando, and when PantherTabs reports
 * one closed, AoFecharUmaAba searches again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Core = Lorlaren.Core.Model;
using Dal = Lorlaren.Core.Dal;
using Lorlaren.Tools;
using Lorlaren.Business;
using Lorlaren.UI.Desktop.Shared;
using Lorlaren.UI.ViewModel;
using MahApps.Metro.Controls;
using System.Windows.Threading;

namespace Lorlaren.UI.Desktop.Window
{
    /// <summary>
    /// Lógica interna para VeiculoListagem_Window.xaml
    /// </summary>
    public partial class VeiculoListagem_Window : MetroWindow, IPantherWindow
    {
        public string TextoPesquisa { get; set; }
        /// <summary>
        /// -1 means there is no vehicle to reselect after a search; it is set in
        /// AntesExecutarComando and read in DepoisExecutarComando.
        /// </summary>
        private int _VeiculoId = -1;

        public VeiculoListagem_Window()
        {
            InitializeComponent();
        }

        public void OnInitialized(object sender, RoutedEventArgs e)
        {
            // A tab id means the window is a tab with the maintenance buttons; without it only
            // select and exit are shown, so the two sets never appear together.
            BtnCadastrar.Visibility = AbaUuid.IsNotNull() ? Visibility.Visible : Visibility.Collapsed;
            BtnAlterar.Visibility   = AbaUuid.IsNotNull() ? Visibility.Visible : Visibility.Collapsed;
            BtnExcluir.Visibility   = AbaUuid.IsNotNull() ? Visibility.Visible : Visibility.Collapsed;

            BtnSelecionar.Visibility = AbaUuid.IsNull() ? Visibility.Visible : Visibility.Collapsed;
            BtnSair.Visibility       = AbaUuid.IsNull() ? Visibility.Visible : Visibility.Collapsed;

            FuncoesDesktop.SetarFoco(TxtPlaca);
            
            // The handlers below get the view model by casting DataContext, so they depend on this
            // assignment having run.
            this.DataContext = new Veiculo_ViewModel();

            (this.DataContext as Veiculo_ViewModel).AntesExecutarComando += AntesExecutarComando;
            (this.DataContext as Veiculo_ViewModel).DepoisExecutarComando += DepoisExecutarComando;

            // A user without edit permission but with view permission sees the edit button
            // relabelled as a view action; it still opens the same cadastro tab.
            if (!Lorlaren.Business.Sessao.Current.PermiteAcesso(Lorlaren.Business.NivelAcessoBll.NivVeiculoAlterar))
            {                
                if (Lorlaren.Business.Sessao.Current.PermiteAcesso(Lorlaren.Business.NivelAcessoBll.NivVeiculoVisualizar))
                {
                    BtnAlterar_Icone.Kind = MaterialDesignThemes.Wpf.PackIconKind.FileSearch;
                    BtnAlterar_Texto.Text = "Visualizar";
                }
            }

            // Holds ids of cadastro tabs opened from here; BtnCadastrar_Click adds to it and
            // AoFecharUmaAba removes from it, so both rely on this list existing.
            AbasAguardando = new List<string>();

            // Subscribed here and removed in AoFecharUmaAba when this window's own tab closes.
            PantherTabs.Instancia.AoFecharUmaAba += AoFecharUmaAba;

            (this.DataContext as Veiculo_ViewModel).FiltroPlaca = TextoPesquisa;

            // When the caller supplied a search text, the list is searched at once with it as the
            // plate filter.
            if (!TextoPesquisa.IsNull())
            {
                (this.DataContext as Veiculo_ViewModel).PesquisarCommand.Execute(null);
            }
        }

        public void PantherPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // The key is assumed handled and Handled is reset at the end for any key not listed,
            // so other keys reach the window normally.
            e.Handled = true;

            if (e.Key == Key.F5)
            {
                // F5 goes through the create handler's own visibility guard, while F6 and Escape
                // check their buttons here before acting.
                BtnCadastrar_Click(BtnCadastrar, e);
                return;
            }

            if (e.Key == Key.F6)
            {
                if (BtnSelecionar.IsEnabled && BtnSelecionar.IsVisible)
                    BtnSelecionar_Click(BtnSelecionar, e);
                return;
            }

            if (e.Key == Key.Escape)
            {
                if (BtnSair.IsEnabled && BtnSair.IsVisible)
                    BtnSair_Click(BtnSair, e);
                return;
            }

            e.Handled = false;
            return;
        }

        public void AoFecharUmaAba(object sender, EventArgs e)
        {
            // The closing tab is this window's own, so it stops listening and PantherTabs no
            // longer calls back into it.
            if ((e as PantherEventArgs).Texto == AbaUuid)
            {
                PantherTabs.Instancia.AoFecharUmaAba -= AoFecharUmaAba;
                return;
            }
            string uuid = (e as PantherEventArgs).Texto;
            // Only tabs opened from this list trigger a refresh, and each id is dropped after its
            // one refresh.
            if (AbasAguardando.Contains(uuid))
            {
                (this.DataContext as Veiculo_ViewModel).PesquisarCommand.Execute(null);
                AbasAguardando.Remove(uuid);
                
                FuncoesDesktop.SetarFoco(TxtPlaca);
            }
        }

        public string AbaUuid     { get; set; }
        public List<string> AbasAguardando { get; set; }

        private void AntesExecutarComando(object sender, EventArgs e)
        {
            Veiculo_ViewModel vm = (Veiculo_ViewModel) sender;
            
            // A delete needs a selected vehicle with Id not 0 and a Yes answer; either failing
            // sets ComandoCancelado, which makes DepoisExecutarComando return silently.
            if (vm.ComandoExecutado == vm.ExcluirCommand)
            {
                if (vm.VeiculoSelecionado == null || vm.VeiculoSelecionado.Id == 0)
                {
                    LorlarenMessageBox.LorlarenBox.Show("Selecione um veículo para continuar", "Nenhuma veículo selecionado", MessageBoxButton.OK, MessageBoxImage.Warning);
                    vm.ComandoCancelado = true;
                }

                if (!vm.ComandoCancelado)
                {
                    vm.ComandoCancelado = (LorlarenMessageBox.LorlarenBox.Show($"Você realmente deseja excluir o veículo \"{vm.VeiculoSelecionado.Placa}\"?", "Excluir", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes);

                    return;
                }
            }
            else if (vm.ComandoExecutado == vm.PesquisarCommand)
            {
                // Remembers the selection before the search clears it: with Id 42 selected,
                // _VeiculoId becomes 42 and the row with Id 42 is reselected afterwards. With
                // nothing selected the null-conditional comparison is false and -1 stays.
                _VeiculoId = -1;

                if (vm.VeiculoSelecionado?.Id > 0)
                {
                    _VeiculoId = vm.VeiculoSelecionado.Id;
                }

                vm.VeiculoSelecionado = null;
            }
        }

        private void DepoisExecutarComando(object sender, EventArgs e)
        {
            Veiculo_ViewModel vm = (Veiculo_ViewModel)sender;

            if (vm.ComandoCancelado)
            {
                return;
            }

            if (!vm.Sucesso)
            {
                LorlarenMessageBox.LorlarenBox.Show(vm.RespostaComando, "Processo não executado", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            if (vm.ComandoExecutado == vm.ExcluirCommand)
            {
                if (!vm.ComandoCancelado)
                {
                    // A successful delete searches again, which also passes through
                    // AntesExecutarComando for the search.
                    vm.PesquisarCommand.Execute(null);
                }
            }
            else if (vm.ComandoExecutado == vm.PesquisarCommand)
            {
                if (_VeiculoId != -1)
                {
                    // Find gives null when the remembered id is no longer in the result, leaving
                    // nothing selected.
                    vm.VeiculoSelecionado = vm.Veiculos.Find(cid => cid.Id == _VeiculoId);
                }
                else
                {
                    if (vm.Veiculos.Any())
                    {
                        // With no remembered id the first row is selected, if there is one.
                        vm.VeiculoSelecionado = vm.Veiculos.First();
                    }
                }
            }
        }

        private void TxtPlaca_KeyDown(object sender, KeyEventArgs e)
        {
            // Ctrl+Enter moves from the plate box into the results grid.
            if (e.Key == Key.Return && e.KeyboardDevice.Modifiers == ModifierKeys.Control)
            {
                if (GradeResultado.Items.Count > 0)
                {
                    // With no selected row the first one is chosen, so the SelectedIndex used
                    // below is 0 rather than -1.
                    if (GradeResultado.SelectedItem == null)
                        GradeResultado.SelectedItem = GradeResultado.Items[0];

                    GradeResultado.Focus();

                    // Puts the current cell on the first column of the selected row; the begin and
                    // commit that follow act on that cell.
                    GradeResultado.CurrentCell = new DataGridCellInfo(GradeResultado.Items[GradeResultado.SelectedIndex], GradeResultado.Columns[0]);

                    GradeResultado.BeginEdit();
                    GradeResultado.CommitEdit();

                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Serves both create and edit: with BtnAlterar as sender it passes the selected vehicle to
        /// the new tab, otherwise null for a new one.
        /// </summary>
        private void BtnCadastrar_Click(object sender, RoutedEventArgs e)
        {
            // Returns when the create button is disabled or hidden, which covers the F5 shortcut
            // in picker mode.
            if (!this.BtnCadastrar.IsEnabled || !this.BtnCadastrar.IsVisible)
            {
                return;
            }

            Veiculo_ViewModel vm = (this.DataContext as Veiculo_ViewModel);
            Core.Model.Veiculo veiculo = null;
            if (sender == this.BtnAlterar)
            {
                veiculo = vm.VeiculoSelecionado;

                if (veiculo == null || veiculo.Id == 0)
                {
                    LorlarenMessageBox.LorlarenBox.Show("Selecione um veículo para continuar", "Nenhuma veículo selecionado", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
            }

            // The returned tab id is recorded so that closing the cadastro tab refreshes this list
            // through AoFecharUmaAba.
            String uuid = PantherTabs.Instancia.AbrirAba(typeof(VeiculoCadastro_Window), null, veiculo);
            AbasAguardando.Add(uuid);
        }

        private void BtnSelecionar_Click(object sender, RoutedEventArgs e)
        {
            Core.Model.Veiculo value = (this.DataContext as Veiculo_ViewModel).VeiculoSelecionado;
            if (value == null || value.Id == 0)
            {
                LorlarenMessageBox.LorlarenBox.Show("Selecione um veículo para continuar", "Nenhuma veículo selecionado", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // The chosen vehicle is handed back in Tag; BtnSair_Click leaves Tag null to mean
            // nothing was chosen.
            this.Tag =  value;
            this.Close();
        }

        private void BtnSair_Click(object sender, RoutedEventArgs e)
        {
            this.Tag =  null;
            this.Close();
        }

        private void DataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Double-click selects only in picker mode, where BtnSelecionar is visible.
            if (BtnSelecionar.IsEnabled && BtnSelecionar.IsVisible)
            {
                BtnSelecionar_Click(sender, e);
            }
        }        
    }
}
