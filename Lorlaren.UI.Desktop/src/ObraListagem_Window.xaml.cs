/*
 * Lists Obra records through an Obra_ViewModel and runs in one of two modes, chosen by whether
 * AbaUuid is set before OnInitialized: as a tab with create, edit, delete, conclude and CRM
 * buttons, or as a picker dialog that hands the chosen record back in Tag. OnInitialized builds
 * the view model and hooks its before and after command events. Those handlers check and confirm
 * delete and conclude, and keep the selection across searches by saving the selected Id before a
 * search and finding it again afterwards. Editor tabs opened here are recorded in AbasAguardando,
 * and when PantherTabs reports one closing, the list is searched again. Client and city filters
 * come from modal lookup windows.
 */
using MahApps.Metro.Controls;
using Lorlaren.Business;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.UI.Desktop.Shared;
using Lorlaren.UI.ViewModel;
using LorlarenMessageBox;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Lorlaren.Tools;
using System.Windows.Threading;

namespace Lorlaren.UI.Desktop.Window
{
    /// <summary>
    /// Lógica interna para ObraListagem_Window.xaml
    /// </summary>
    public partial class ObraListagem_Window : MahApps.Metro.Controls.MetroWindow, IPantherWindow
    {
        /// <summary>
        /// Set by the caller before OnInitialized; it is copied into FiltroNome and, when not null,
        /// starts a search at once.
        /// </summary>
        public string TextoPesquisa { get; set; }
        /// <summary>
        /// Set by the caller before OnInitialized.
        /// </summary>
        public Pessoa _FiltroPessoa;
        /// <summary>
        /// -1 means no selection to restore. AntesExecutarComando writes it for a search and
        /// DepoisExecutarComando reads it once the search has run.
        /// </summary>
        private long _ObraId = -1;
        /// <summary>
        /// Holds the CRM window opened by BtnCadastrarCrm_Click so that Crm_DepoisExecutarComando
        /// can close it after a save.
        /// </summary>
        private MahApps.Metro.Controls.MetroWindow janelaCrm;

        public ObraListagem_Window()
        {
            InitializeComponent();
        }

        public void OnInitialized(object sender, RoutedEventArgs e)
        {
            // A null AbaUuid means picker mode, so the editing and CRM buttons are collapsed and
            // only Selecionar and Sair are shown. With a tab id the visibility is the other way
            // round.
            BtnCadastrar.Visibility = !Funcoes.IsNull(AbaUuid) ? Visibility.Visible : Visibility.Collapsed;
            BtnAlterar.Visibility = !Funcoes.IsNull(AbaUuid) ? Visibility.Visible : Visibility.Collapsed;
            BtnExcluir.Visibility = !Funcoes.IsNull(AbaUuid) ? Visibility.Visible : Visibility.Collapsed;
            BtnCadastrarCrm.Visibility = !Funcoes.IsNull(AbaUuid) ? Visibility.Visible : Visibility.Collapsed;
            BtnPesquisarCrm.Visibility = !Funcoes.IsNull(AbaUuid) ? Visibility.Visible : Visibility.Collapsed;
            BtnConcluir.Visibility = !Funcoes.IsNull(AbaUuid) ? Visibility.Visible : Visibility.Collapsed;

            BtnSelecionar.Visibility = Funcoes.IsNull(AbaUuid) ? Visibility.Visible : Visibility.Collapsed;
            BtnSair.Visibility = Funcoes.IsNull(AbaUuid) ? Visibility.Visible : Visibility.Collapsed;

            FuncoesDesktop.SetarFoco(TxtNome);

            // DataContext is created here and not in the constructor, so every handler that casts
            // it to Obra_ViewModel needs this method to have run first.
            DataContext = new Obra_ViewModel();
            (DataContext as Obra_ViewModel).AntesExecutarComando += AntesExecutarComando;
            (DataContext as Obra_ViewModel).DepoisExecutarComando += DepoisExecutarComando;

            AbasAguardando = new List<string>();
            // The event fires for every tab that closes; AoFecharUmaAba ignores keys that are not
            // in AbasAguardando.
            PantherTabs.Instancia.AoFecharUmaAba += AoFecharUmaAba;
            (DataContext as Obra_ViewModel).FiltroNome = TextoPesquisa;
            // A client filter is applied only when its Id is positive. It is set before the
            // initial search, so that search lists only that client's jobs.
            if (_FiltroPessoa?.Id > 0)
                (DataContext as Obra_ViewModel).FiltroPessoa = _FiltroPessoa;
            // With no search text the grid stays empty until the user searches.
            if (!Funcoes.IsNull(TextoPesquisa))
                (DataContext as Obra_ViewModel).PesquisarCommand.Execute(null);
        }

        public void PantherPreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // F5 and Esc are consumed here; any other key is passed on. Esc closes only in picker
            // mode, where Sair is shown.
            e.Handled = true;
            // F5 goes through BtnCadastrar_Click, which returns early when that button is hidden,
            // so F5 does nothing in picker mode.
            if (e.Key == Key.F5)
                BtnCadastrar_Click(BtnCadastrar, e);
            else if (e.Key == Key.Escape)
            {
                if (BtnSair.IsEnabled && BtnSair.IsVisible)
                    BtnSair_Click(BtnSair, e);
            }
            else
                e.Handled = false;
        }

        public void AoFecharUmaAba(object sender, EventArgs e)
        {
            // The closed tab's key arrives in PantherEventArgs.Texto and is compared with the ids
            // that PantherTabs.AbrirAba returned.
            var chave = ((PantherEventArgs)e).Texto;
            if (AbasAguardando.Contains(chave))
            {
                (DataContext as Obra_ViewModel).PesquisarCommand.Execute(null);
                // The key is removed after the refresh, so each opened tab triggers at most one
                // refresh.
                AbasAguardando.Remove(chave);
                FuncoesDesktop.SetarFoco(TxtNome);
            }
        }

        public string AbaUuid { get; set; }

        public List<string> AbasAguardando { get; set; }

        private void AntesExecutarComando(object sender, EventArgs e)
        {
            Obra_ViewModel vm = (Obra_ViewModel)sender;
            // ComandoExecutado says which command is about to run; setting ComandoCancelado to
            // true stops it.
            if (vm.ComandoExecutado == vm.ExcluirCommand)
            {
                if (vm.ObraSelecionada == null || vm.ObraSelecionada.Id == 0)
                {
                    LorlarenBox.Show("Selecione um registro para continuar", "Nenhuma registro selecionado", MessageBoxButton.OK, MessageBoxImage.Warning);
                    vm.ComandoCancelado = true;
                    return;
                }
                // The record whose Id matches the session company's Obra is the one the message
                // calls 'Sem Obra', and it is blocked here.
                if (vm.ObraSelecionada.Id == Sessao.Current.Acesso.Empresa.Obra.Id)
                {
                    LorlarenBox.Show(@"Não é possível excluir a obra 'Sem Obra'", "Atenção", MessageBoxButton.OK, MessageBoxImage.Warning);
                    vm.ComandoCancelado = true;
                    return;
                }

                // Any answer other than Yes cancels the command.
                if (!vm.ComandoCancelado)
                    vm.ComandoCancelado = LorlarenBox.Show(@"Você realmente deseja excluir este registro """ + vm.ObraSelecionada.Nome + @"""?", "Excluir", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes;
            }
            else if (vm.ComandoExecutado == vm.ConcluirCommand)
            {
                // Same two checks as for delete, applied before concluding.
                if (vm.ObraSelecionada == null || vm.ObraSelecionada.Id == 0)
                {
                    LorlarenBox.Show("Selecione um registro para continuar", "Nenhum registro selecionado", MessageBoxButton.OK, MessageBoxImage.Warning);
                    vm.ComandoCancelado = true;
                    return;
                }
                if (vm.ObraSelecionada.Id == Sessao.Current.Acesso.Empresa.Obra.Id)
                {
                    LorlarenBox.Show(@"Não é possível concluir a obra 'Sem Obra'", "Atenção", MessageBoxButton.OK, MessageBoxImage.Warning);
                    vm.ComandoCancelado = true;
                    return;
                }

                if (!vm.ComandoCancelado)
                    vm.ComandoCancelado = LorlarenBox.Show(@"Você realmente deseja concluir esta obra """ + vm.ObraSelecionada.Nome + @"""?", "Concluir", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes;
            }
            else if (vm.ComandoExecutado == vm.PesquisarCommand)
            {
                // For example, if record 42 is selected, _ObraId becomes 42; with no selection, or
                // Id 0, it stays -1. The selection is cleared before the list reloads.
                _ObraId = -1;
                if (vm.ObraSelecionada?.Id > 0)
                    _ObraId = vm.ObraSelecionada.Id;
                vm.ObraSelecionada = null;
            }
        }

        private void DepoisExecutarComando(object sender, EventArgs e)
        {
            Obra_ViewModel vm = (Obra_ViewModel)sender;
            if (vm.ComandoExecutado == vm.ExcluirCommand)
            {
                // A failure message is shown only when the command actually ran and failed.
                if (!vm.ComandoCancelado && !vm.Sucesso)
                    LorlarenBox.Show(vm.RespostaComando, "Processo não executado", MessageBoxButton.OK, MessageBoxImage.Warning);

                // Each delete that was not cancelled refreshes the list. That search saves the
                // deleted record's Id, and Find then returns null, so the selection is left empty
                // instead of moving to the first row.
                if (!vm.ComandoCancelado)
                    vm.PesquisarCommand.Execute(null);
            }
            else if (vm.ComandoExecutado == vm.PesquisarCommand)
            {
                // If the saved Id is not in the new results, the selection becomes null. The first
                // row is chosen only when no Id was saved.
                if (_ObraId != -1)
                    vm.ObraSelecionada = vm.Obras.Find(x => x.Id == _ObraId);
                else if (vm.Obras.Any())
                    vm.ObraSelecionada = vm.Obras.First();
            }
        }

        /// <summary>
        /// Shared KeyDown handler for the filter text boxes: Delete clears that box's filter, F3
        /// opens its lookup, and Ctrl+Enter moves into the grid.
        /// </summary>
        private void TxtPesquisa_KeyDown(object sender, KeyEventArgs e)
        {
            // The trailing else sets Handled back to false for every key except Ctrl+Enter with
            // rows, so Delete and F3 still reach the text box.
            e.Handled = true;
            if (e.Key == Key.Delete)
            {
                if (sender == TxtPessoa)
                    (DataContext as Obra_ViewModel).FiltroPessoa = null;
                if (sender == TxtCidade)
                    (DataContext as Obra_ViewModel).FiltroCidade = null;
            }
            if (e.Key == Key.F3)
            {
                if (sender == TxtPessoa)
                    Button_Click(BtnPessoa, e);
                if (sender == TxtCidade)
                    Button_Click(BtnCidade, e);
            }
            // Ctrl+Enter acts only when the grid has rows; with no selection, the first row is
            // selected before focus moves.
            if (e.Key == Key.Return && e.KeyboardDevice.Modifiers == ModifierKeys.Control && GradeResultado.Items.Count > 0)
            {
                if (GradeResultado.SelectedItem == null)
                    GradeResultado.SelectedItem = GradeResultado.Items[0];
                GradeResultado.Focus();
                // The current cell is the first column of the selected row.
                GradeResultado.CurrentCell = new DataGridCellInfo(GradeResultado.Items[GradeResultado.SelectedIndex], GradeResultado.Columns[0]);
                GradeResultado.BeginEdit();
                GradeResultado.CommitEdit();
            }
            else
                e.Handled = false;
        }

        /// <summary>
        /// Serves Cadastrar, Alterar and F5. With BtnAlterar as sender it edits the selected
        /// record; for any other sender entidade stays null and a new record is opened. The
        /// visibility guard on BtnCadastrar covers Alterar as well.
        /// </summary>
        private void BtnCadastrar_Click(object sender, RoutedEventArgs e)
        {
            if (!BtnCadastrar.IsEnabled || !BtnCadastrar.IsVisible)
                return;
            Obra_ViewModel vm = (DataContext as Obra_ViewModel);
            Obra entidade = null;
            if (sender == BtnAlterar)
            {
                entidade = vm.ObraSelecionada;
                if (entidade == null || entidade.Id == 0)
                {
                    LorlarenBox.Show("Selecione um registro para continuar", "Nenhum registro selecionado", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                // Records marked Concluido cannot be edited.
                if (entidade.Concluido)
                {
                    LorlarenBox.Show("Não é possível alterar uma obra concluída", "Atenção", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                if (entidade.Id == Sessao.Current.Acesso.Empresa.Obra.Id)
                {
                    LorlarenBox.Show("Não é possível alterar a obra 'Sem Obra'", "Atenção", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
            }
            // The local AbaUuid hides the property. The returned tab id is stored so that closing
            // the editor tab refreshes this list.
            string AbaUuid = PantherTabs.Instancia.AbrirAba(typeof(ObraCadastro_Window), null, entidade);
            AbasAguardando.Add(AbaUuid);
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            var vm = (Obra_ViewModel)DataContext;

            // The text box and its button open the same lookup; F3 from a text box calls in here
            // with the button as sender.
            if (new List<object>() { TxtPessoa, BtnPessoa }.Contains(sender))
            {
                PessoaListagem_Window pesquisarPessoa = new PessoaListagem_Window();
                // The lookup is limited to people of type Cliente.
                pesquisarPessoa._TipoDePessoaBusca = PessoaListagem_Window.TipoDePessoaBusca.Cliente;

                pesquisarPessoa.ShowDialog();

                // Lookup windows return their choice in Tag; a null Tag means the user cancelled,
                // and the filter is left unchanged.
                if (pesquisarPessoa.Tag != null)
                {
                    vm.FiltroPessoa = (Pessoa)pesquisarPessoa.Tag;
                }
            }
            else if (new List<object>() { TxtCidade, BtnCidade }.Contains(sender))
            {
                CidadeListagem_Window pesquisarCidade = new CidadeListagem_Window();
                pesquisarCidade.ShowDialog();

                if (pesquisarCidade.Tag != null)
                {
                    //Somente pesquisa carrega as dependencias
                    Cidade cidade = new Cidade();
                    // The city is loaded again by Id through CidadeDal, on a Conexao that is
                    // disposed right after the load.
                    using (Conexao c = new Conexao())
                        cidade = new CidadeDal(c).Carregar((pesquisarCidade.Tag as Cidade).Id);
                    vm.FiltroCidade = cidade;
                }

            }
        }

        private void BtnSair_Click(object sender, RoutedEventArgs e)
        {
            // A null Tag tells the caller that nothing was chosen.
            Tag = null;
            Close();
        }

        private void BtnSelecionar_Click(object sender, RoutedEventArgs e)
        {
            Obra obraSelecionada = (DataContext as Obra_ViewModel).ObraSelecionada;

            if (obraSelecionada == null || obraSelecionada.Id == 0)
            {
                LorlarenBox.Show("Selecione uma obra para continuar", "Nenhuma obra selecionada", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // The caller reads the chosen record from Tag after ShowDialog returns.
            Tag = obraSelecionada;
            Close();
        }

        private void DataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A double-click selects only in picker mode, where BtnSelecionar is visible.
            if (BtnSelecionar.IsEnabled && BtnSelecionar.IsVisible)
                BtnSelecionar_Click(sender, e);
        }

        private void BtnCadastrarCrm_Click(object sender, RoutedEventArgs e)
        {
            Obra_ViewModel obraVm = (Obra_ViewModel)DataContext;

            // A missing selection throws here instead of showing a message box as the other
            // handlers do.
            if (obraVm.ObraSelecionada == null || obraVm.ObraSelecionada.Id == 0)
                throw new Exception("Selecione uma obra para fazer o cadastro de CRM");
            Crm_ViewModel vm = new Crm_ViewModel();
            if (!vm.PermiteCadastrar)
                throw new Exception("Usuário sem permissão para executar esta ação");

            // The new CRM is pre-filled with the session company, the selected record and that
            // record's Pessoa as client.
            vm.AtendimentoAlterando = new Crm()
            {
                IdEmpresa = Sessao.Current.Acesso.Empresa.Id,
                Obra = obraVm.ObraSelecionada,
                Cliente = obraVm.ObraSelecionada.Pessoa
            };
            // This subscription lets a successful save close the dialog from
            // Crm_DepoisExecutarComando.
            vm.DepoisExecutarComando += Crm_DepoisExecutarComando;
            CrmCadastro_Window tela = new CrmCadastro_Window();
            tela.DataContext = vm;
            janelaCrm = tela;
            tela.ShowDialog();
        }

        private void Crm_DepoisExecutarComando(object sender, EventArgs e)
        {
            Crm_ViewModel vm = (Crm_ViewModel)sender;
            if (!vm.ComandoCancelado)
            {
                // On failure the dialog stays open with the message; on success it is closed
                // through the application dispatcher at Background priority.
                if (!vm.Sucesso)
                    LorlarenBox.Show(vm.RespostaComando, "Falha ao executar o comando", MessageBoxButton.OK, MessageBoxImage.Warning);
                else
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        janelaCrm.Close();
                    }), DispatcherPriority.Background);
            }
        }

        private void BtnPesquisarCrm_Click(object sender, RoutedEventArgs e)
        {
            Obra_ViewModel vmObra = (Obra_ViewModel)DataContext;

            Crm_ViewModel vm = new Crm_ViewModel();
            // The selection is checked only after Crm_ViewModel has been created.
            if (vmObra.ObraSelecionada == null || vmObra.ObraSelecionada.Id == 0)
                throw new Exception("Selecione uma obra para abrir a listagem de CRM");

            vm.FiltroObra = vmObra.ObraSelecionada;

            // The filtered view model is passed to the new tab, and its id is not added to
            // AbasAguardando, so closing it does not refresh this list.
            PantherTabs.Instancia.AbrirAba(typeof(CrmListagem_Window), null, vm);
        }
    }
}
