/*
 * A searchable list of PlanoConta records that works in one of two modes, chosen by whether
 * AbaUuid is set. In a tab it offers create/alter/delete. The edit forms it opens in tabs are
 * recorded in AbasAguardando, and it re-searches when one of them closes. Without a tab it acts as
 * a modal picker and hands the chosen record back through Tag. Its handlers for the view model's
 * before/after events confirm deletions and remember the selected Id across a search. They also
 * narrow results to movement accounts when SomenteMovimentacao is set and then restore the
 * remembered selection.
 */
using Lorlaren.Business;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using Lorlaren.UI.Desktop.Shared;
using Lorlaren.UI.ViewModel;
using MahApps.Metro.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Lorlaren.UI.Desktop.Window
{
    /// <summary>
    /// Interação lógica para PlanoContaListagem_Window.xaml
    /// </summary>
    public partial class PlanoContaListagem_Window : MetroWindow, IPantherWindow
    {
        /// <summary>
        /// When true, every search result is cut down to accounts whose IsMovimentacao is set,
        /// before the selection is restored.
        /// </summary>
        public bool SomenteMovimentacao { get; set; }

        /// <summary>
        /// -1 means no selection to restore. It is written in AntesExecutarComando before a search
        /// and read in DepoisExecutarComando after it.
        /// </summary>
        private int _PlanoContaId = -1;
        /// <summary>
        /// Copied into the view model's NomeFiltro; a non-empty value triggers an immediate search
        /// on open.
        /// </summary>
        public string TextoPesquisa { get; set; }

        public PlanoContaListagem_Window()
        {
            this.InitializeComponent();
        }

        #region IPantherWindow
        public void OnInitialized(object sender, RoutedEventArgs e)
        {
            // Tab mode shows the management buttons; picker mode shows only Selecionar and Sair.
            BtnCadastrar.Visibility = !Funcoes.IsNull(AbaUuid) ? Visibility.Visible : Visibility.Collapsed;
            BtnAlterar.Visibility = !Funcoes.IsNull(AbaUuid) ? Visibility.Visible : Visibility.Collapsed;
            BtnExcluir.Visibility = !Funcoes.IsNull(AbaUuid) ? Visibility.Visible : Visibility.Collapsed;

            BtnSelecionar.Visibility = Funcoes.IsNull(AbaUuid) ? Visibility.Visible : Visibility.Collapsed;
            BtnSair.Visibility = Funcoes.IsNull(AbaUuid) ? Visibility.Visible : Visibility.Collapsed;

            // Without the alter permission but with the view permission, the Alterar button is
            // only relabelled "Visualizar" with another icon. It still opens the same edit form.
            if (!Sessao.Current.PermiteAcesso(NivelAcessoBll.NivCentroCustoAlterar) && Sessao.Current.PermiteAcesso(NivelAcessoBll.NivCentroCustoVisualizar))
            {
                BtnAlterar_Icone.Kind = (MaterialDesignThemes.Wpf.PackIconKind)947;
                BtnAlterar_Texto.Text = "Visualizar";
            }

            this.DataContext = new PlanoConta_ViewModel();

            (this.DataContext as PlanoConta_ViewModel).AntesExecutarComando += AntesExecutarComando;
            (this.DataContext as PlanoConta_ViewModel).DepoisExecutarComando += DepoisExecutarComando;

            // The list must exist before the subscription below, since AoFecharUmaAba reads it.
            AbasAguardando = new List<string>();
            // The subscription is to a shared tab-closed event; AoFecharUmaAba removes it once
            // this list's own tab closes.
            PantherTabs.Instancia.AoFecharUmaAba += AoFecharUmaAba;                 

            (this.DataContext as PlanoConta_ViewModel).NomeFiltro = TextoPesquisa;

            if (!Funcoes.IsNull(TextoPesquisa))
                (this.DataContext as PlanoConta_ViewModel).PesquisarCommand.Execute(null);

            FuncoesDesktop.SetarFoco(TxtNome);
        }        
        /// <summary>
        /// F5 needs no visibility check here because BtnCadastrar_Click returns on its own when the
        /// button is hidden. F6 and Escape act only while their picker buttons are shown and
        /// enabled.
        /// </summary>
        public void PantherPreviewKeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = true;

            if (e.Key == Key.F5)
                BtnCadastrar_Click(BtnCadastrar, e);
            else if (e.Key == Key.F6 && BtnSelecionar.IsEnabled && BtnSelecionar.IsVisible)
                BtnSelecionar_Click(BtnSelecionar, e);
            else
                if (e.Key == Key.Escape && BtnSair.IsEnabled && BtnSair.IsVisible)
                    BtnSair_Click(BtnSair, e);
            else
                e.Handled = false;
        }

        public string AbaUuid { get; set; }
        public List<string> AbasAguardando { get; set; }

        /// <summary>
        /// If the closed tab is this list, it unsubscribes. If it is an edit tab opened from here,
        /// the list re-searches and forgets that tab. Example: Alterar opens tab "x" and
        /// AbasAguardando holds "x". Closing "x" re-runs the search with the same record reselected
        /// and leaves the list empty.
        /// </summary>
        public void AoFecharUmaAba(object sender, EventArgs e)
        {
            if ((e as PantherEventArgs).Texto == AbaUuid)
            {
                PantherTabs.Instancia.AoFecharUmaAba -= AoFecharUmaAba;
                return;
            }
            string texto = ((PantherEventArgs)e).Texto;
            if (AbasAguardando.Contains(texto))
            {
                (this.DataContext as PlanoConta_ViewModel).PesquisarCommand.Execute(null);                
                AbasAguardando.Remove(texto);

                FuncoesDesktop.SetarFoco(TxtNome);
            }
        }
        #endregion        

        #region AntesExecutarComando / DepoisExecutarComando
        private void AntesExecutarComando(object sender, EventArgs e)
        {
            PlanoConta_ViewModel vm = (PlanoConta_ViewModel)sender;

            // Deleting needs a saved record (Id above 0). Any answer other than Yes to the
            // confirmation cancels the command.
            if (vm.ComandoExecutado == vm.ExcluirCommand)
            {
                if(vm.PlanoContaSelecionado == null || vm.PlanoContaSelecionado.Id == 0)
                {
                    LorlarenMessageBox.LorlarenBox.Show("Selecione um registro para continuar", "Nenhum registro selecionada", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    vm.ComandoCancelado = true;
                }

                if (!vm.ComandoCancelado)
                    vm.ComandoCancelado = (LorlarenMessageBox.LorlarenBox.Show("Você realmente deseja excluir este registro?", "Excluir", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes);
            }
            else if (vm.ComandoExecutado == vm.PesquisarCommand)
            {
                _PlanoContaId = -1;
                // With no selection the null-conditional comparison is false, so -1 stays.
                if (vm.PlanoContaSelecionado?.Id > 0)
                    _PlanoContaId = vm.PlanoContaSelecionado.Id;

                // The selection is cleared so the old record does not stay selected while the list
                // is replaced.
                vm.PlanoContaSelecionado = null;
            }
        }
        
        private void DepoisExecutarComando(object sender, EventArgs e)
        {
            PlanoConta_ViewModel vm = (PlanoConta_ViewModel)sender;

            if (vm.ComandoCancelado)
                return;

            // A failure is reported but does not stop the follow-up steps below.
            if (!vm.Sucesso)
                LorlarenMessageBox.LorlarenBox.Show(vm.RespostaComando, "Processo não executado", MessageBoxButton.OK, MessageBoxImage.Exclamation);

            if(vm.ComandoExecutado == vm.ExcluirCommand)
            {
                // After a delete the list is searched again, which reloads the records without the
                // deleted one.
                if (!vm.ComandoCancelado)
                    vm.PesquisarCommand.Execute(sender);
            }
            else if (vm.ComandoExecutado == vm.PesquisarCommand)
            {
                if(SomenteMovimentacao)
                    vm.PlanosConta = vm.PlanosConta.FindAll(p => p.IsMovimentacao);

                // A remembered Id no longer in the list, for instance one just deleted, makes Find
                // return null. The selection is then left empty rather than falling back to the
                // first row.
                if (_PlanoContaId != -1)
                    vm.PlanoContaSelecionado = vm.PlanosConta.Find(cid => cid.Id == _PlanoContaId);                
                else if (vm.PlanosConta.Any())
                    vm.PlanoContaSelecionado = vm.PlanosConta.First();
            }
        }
        #endregion

        private void TxtPesquisa_KeyDown(object sender, KeyEventArgs e)
        {
            if (sender == TxtNome || sender == TxtNumero)
            {
                // Ctrl+Enter in a search box moves focus into the grid and makes the first row's
                // first column current, but only when there are results.
                if(e.KeyboardDevice.Modifiers == ModifierKeys.Control && e.Key == Key.Enter && GradeResultado.Items.Count > 0)
                {
                    GradeResultado.Focus();
                    GradeResultado.CurrentCell = new DataGridCellInfo(GradeResultado.Items[0], GradeResultado.Columns[0]);
                    GradeResultado.BeginEdit();
                    GradeResultado.CommitEdit();
                    
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Cadastrar and Alterar share this handler. Only a sender of BtnAlterar passes the
        /// selected record; otherwise null opens a blank form.
        /// </summary>
        private void BtnCadastrar_Click(object sender, RoutedEventArgs e)
        {
            if (!BtnCadastrar.IsEnabled || !BtnCadastrar.IsVisible)
                return;

            PlanoConta_ViewModel vm = this.DataContext as PlanoConta_ViewModel;

            PlanoConta grupoConta = null;            

            if (sender == BtnAlterar)
            {
                grupoConta = vm.PlanoContaSelecionado;
                if (grupoConta == null || grupoConta.Id == 0)
                {
                    LorlarenMessageBox.LorlarenBox.Show("Selecione um registro para continuar", "Nenhum registro selecionada", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }
            }


            string id = PantherTabs.Instancia.AbrirAba(typeof(PlanoContaCadastro_Window), null, grupoConta);
            // The tab Id is remembered so that closing this edit tab refreshes the list through
            // AoFecharUmaAba.
            AbasAguardando.Add(id);
        }

        private void DataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Double-click picks a row only in picker mode.
            if (BtnSelecionar.IsEnabled && BtnSelecionar.IsVisible)
                BtnSelecionar_Click(sender, e);
        }

        private void BtnSelecionar_Click(object sender, RoutedEventArgs e)
        {
            PlanoConta grupoConta = (this.DataContext as PlanoConta_ViewModel).PlanoContaSelecionado;

            if (grupoConta == null || grupoConta.Id == 0)
            {
                LorlarenMessageBox.LorlarenBox.Show("Selecione um registro para continuar", "Nenhum registro selecionada", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            // Tag carries the chosen record back to the code that opened this window with
            // ShowDialog.
            this.Tag = grupoConta;

            this.Close();
        }

        private void BtnSair_Click(object sender, RoutedEventArgs e)
        {
            // A null Tag tells the caller that nothing was chosen.
            this.Tag = null;

            this.Close();
        }
    }
}
