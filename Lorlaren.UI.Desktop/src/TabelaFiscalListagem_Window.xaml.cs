/*
 * Lists fiscal tables in a grid bound to a TabelaFiscal_ViewModel. It runs in one of two modes,
 * chosen by AbaUuid: as a hosted tab with register, alter, clone and delete buttons, or as a
 * picker that hands the chosen record back through Tag. The view model raises events before and
 * after each command. The window uses them to confirm deletions and to keep the selected row
 * across a search. Edit tabs opened from here are tracked in AbasAguardando, and the list is
 * searched again when one of them closes. OnInitialized reads AbaUuid and TextoPesquisa, so both
 * must be set before it runs.
 */
using MahApps.Metro.Controls;
using Lorlaren.Business;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using Lorlaren.UI.Desktop.Shared;
using Lorlaren.UI.ViewModel;
using LorlarenMessageBox;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace Lorlaren.UI.Desktop.Window
{
    /// <summary>
    /// Lógica interna para TabelaFiscallistagem_Window.xaml
    /// </summary>
    public partial class TabelaFiscalListagem_Window : MahApps.Metro.Controls.MetroWindow, IPantherWindow
    {
        /// <summary>
        /// Id of the row selected before a search, or -1 when there was none. AntesExecutarComando
        /// writes it and DepoisExecutarComando reads it to restore the selection.
        /// </summary>
        private Int32 _TabelaFiscalId = -1;

        public TabelaFiscalListagem_Window()
        {
            InitializeComponent();
        }

        public String TextoPesquisa { get; set; }

        /// <summary>
        /// A non-empty AbaUuid shows the editing buttons and hides Selecionar/Sair; an empty one
        /// does the opposite, turning the window into a picker.
        /// </summary>
        public new void OnInitialized(Object sender, System.Windows.RoutedEventArgs e)
        {
            BtnCadastrar.Visibility = !Funcoes.IsNull(AbaUuid) ? Visibility.Visible : Visibility.Collapsed;
            BtnAlterar.Visibility = !Funcoes.IsNull(AbaUuid) ? Visibility.Visible : Visibility.Collapsed;
            BtnClonar.Visibility = !Funcoes.IsNull(AbaUuid) ? Visibility.Visible : Visibility.Collapsed;
            BtnExcluir.Visibility = !Funcoes.IsNull(AbaUuid) ? Visibility.Visible : Visibility.Collapsed;
            BtnSelecionar.Visibility = Funcoes.IsNull(AbaUuid) ? Visibility.Visible : Visibility.Collapsed;
            BtnSair.Visibility = Funcoes.IsNull(AbaUuid) ? Visibility.Visible : Visibility.Collapsed;

            // A user who may view but not alter keeps the same button; only its icon and caption
            // change to read "Visualizar".
            if (!Sessao.Current.PermiteAcesso(NivelAcessoBll.NivTabelaFiscalAlterar) && Sessao.Current.PermiteAcesso(NivelAcessoBll.NivTabelaFiscalVisualizar))
            {
                BtnAlterar_Icone.Kind = MaterialDesignThemes.Wpf.PackIconKind.EyeRemove;
                BtnAlterar_Texto.Text = "Visualizar";
            }

            // The command handlers are attached before the initial search, so that search also
            // goes through them and ends with a row selected.
            this.DataContext = new TabelaFiscal_ViewModel();
            (this.DataContext as TabelaFiscal_ViewModel).AntesExecutarComando += AntesExecutarComando;
            (this.DataContext as TabelaFiscal_ViewModel).DepoisExecutarComando += DepoisExecutarComando;

            // The list is created before subscribing to the shared tab event because
            // AoFecharUmaAba reads it.
            AbasAguardando = new List<String>();
            PantherTabs.Instancia.AoFecharUmaAba += AoFecharUmaAba;

            (this.DataContext as TabelaFiscal_ViewModel).NomeBusca = TextoPesquisa;
            // A search runs on opening only when the opener passed text; otherwise the grid stays
            // empty until the user searches.
            if (!Funcoes.IsNull(TextoPesquisa))
            {
                (this.DataContext as TabelaFiscal_ViewModel).PesquisarCommand.Execute(null);
            }

            FuncoesDesktop.SetarFoco(TxtPesquisa);
        }

        public void PantherPreviewKeyDown(Object sender, KeyEventArgs e)
        {
            // Handled starts as true and is reset only for other keys, so F5, F6 and Escape are
            // consumed even when their button is hidden or disabled.
            e.Handled = true;
            if (e.Key == Key.F5)
            {
                // The sender is BtnCadastrar, so F5 always opens an empty registration. The
                // handler ignores it when that button is hidden, as it is in picker mode.
                BtnCadastrar_Click(BtnCadastrar, e);
            }
            else if (e.Key == Key.F6)
            {
                if (BtnSelecionar.IsEnabled && BtnSelecionar.IsVisible)
                    BtnSelecionar_Click(BtnSelecionar, e);
            }
            else if (e.Key == Key.Escape)
            {
                if (BtnSair.IsEnabled && BtnSair.IsVisible)
                    BtnSair_Click(BtnSair, e);
            }
            else
            {
                e.Handled = false;
            }
        }

        #region AutoAbas

        public String AbaUuid { get; set; }

        public List<String> AbasAguardando { get; set; }

        /// <summary>
        /// When this window's own tab closes, it unsubscribes from the PantherTabs singleton so it
        /// is no longer called back. When a tab opened from here closes, the list is searched again
        /// and focus returns to the search box. Tabs not listed in AbasAguardando are ignored.
        /// </summary>
        public void AoFecharUmaAba(Object sender, EventArgs e)
        {
            if ((e as PantherEventArgs).Texto == AbaUuid)
            {
                PantherTabs.Instancia.AoFecharUmaAba -= AoFecharUmaAba;
                return;
            }
            String abaFechada = (e as PantherEventArgs).Texto;

            if (AbasAguardando.Contains(abaFechada))
            {
                (this.DataContext as TabelaFiscal_ViewModel).PesquisarCommand.Execute(null);
                AbasAguardando.Remove(abaFechada);
                FuncoesDesktop.SetarFoco(TxtPesquisa);
            }
        }

        #endregion AutoAbas

        #region ViewModelListagem

        /// <summary>
        /// Runs before every view model command. Setting ComandoCancelado here also makes
        /// DepoisExecutarComando return without doing anything.
        /// </summary>
        private void AntesExecutarComando(Object sender, EventArgs e)
        {
            TabelaFiscal_ViewModel viewModel = (TabelaFiscal_ViewModel)sender;

            if (viewModel.ComandoExecutado == viewModel.ExcluirCommand)
            {
                if (viewModel.TabelaSelecionada == null || viewModel.TabelaSelecionada.Id == 0)
                {
                    LorlarenBox.Show("Selecione um registro para continuar", "Nenhuma registro selecionado", MessageBoxButton.OK, MessageBoxImage.Exclamation, null);
                    viewModel.ComandoCancelado = true;
                }

                // The confirmation is only reached when the check above found a selected record,
                // so TabelaSelecionada.Nome is not read on null. Answering anything other than Yes
                // cancels.
                if (!viewModel.ComandoCancelado)
                {
                    viewModel.ComandoCancelado = !(LorlarenBox.Show($"Você realmente deseja excluir o registro \"{viewModel.TabelaSelecionada.Nome}\"?", "Excluir", MessageBoxButton.YesNo, MessageBoxImage.Question, null) == MessageBoxResult.Yes);
                }
            }
            else if (viewModel.ComandoExecutado == viewModel.PesquisarCommand)
            {
                // For example, with the row of Id 12 selected, 12 is kept; with no selection or Id
                // 0, -1 is kept. The selection is then cleared before the grid is reloaded.
                _TabelaFiscalId = -1;
                if (viewModel.TabelaSelecionada?.Id > 0)
                {
                    _TabelaFiscalId = viewModel.TabelaSelecionada.Id;
                }

                viewModel.TabelaSelecionada = null;
            }
        }

        private void DepoisExecutarComando(Object sender, EventArgs e)
        {
            TabelaFiscal_ViewModel viewModel = (TabelaFiscal_ViewModel)sender;
            if (viewModel.ComandoCancelado)
                return;

            // A failure message is shown, but the per-command steps below still run.
            if (!viewModel.Sucesso)
            {
                LorlarenBox.Show(viewModel.RespostaComando, "Processo não executado", MessageBoxButton.OK, MessageBoxImage.Exclamation, null);
            }

            if (viewModel.ComandoExecutado == viewModel.ExcluirCommand)
            {
                if (!viewModel.ComandoCancelado)
                {
                    // A deletion is followed by a new search, which passes through
                    // AntesExecutarComando again.
                    viewModel.PesquisarCommand.Execute(sender);
                }
            }
            else if (viewModel.ComandoExecutado == viewModel.PesquisarCommand)
            {
                if (_TabelaFiscalId != -1)
                {
                    // If the remembered Id is no longer in Tabelas, for instance after it was
                    // deleted, List.Find returns null and no row is selected.
                    viewModel.TabelaSelecionada = viewModel.Tabelas.Find(cid => cid.Id == _TabelaFiscalId);
                }
                else if (viewModel.Tabelas.Any())
                {
                    // With no remembered Id, the first result is selected; an empty result leaves
                    // the selection null.
                    viewModel.TabelaSelecionada = viewModel.Tabelas.First();
                }
            }
        }

        #endregion ViewModelListagem

        #region Events

        /// <summary>
        /// Cadastrar, Alterar and Clonar share this handler and are told apart by sender. Alterar
        /// and Clonar need a selected record with a non-zero Id; Cadastrar opens the edit tab with
        /// a null entity. The guard checks BtnCadastrar for every sender, so none of them act in
        /// picker mode.
        /// </summary>
        private void BtnCadastrar_Click(Object sender, RoutedEventArgs e)
        {
            if (BtnCadastrar.IsEnabled == false || BtnCadastrar.IsVisible == false)
                return;

            TabelaFiscal_ViewModel viewModel = this.DataContext as TabelaFiscal_ViewModel;

            TabelaFiscal entidade = null;
            if (sender == BtnAlterar || sender == BtnClonar)
            {
                entidade = viewModel.TabelaSelecionada;
                if (entidade == null || entidade.Id == 0)
                {
                    LorlarenBox.Show("Selecione um registro para continuar", "Nenhum registro selecionada", MessageBoxButton.OK, MessageBoxImage.Exclamation, null);
                    return;
                }
            }

            String novaAbaUuid = String.Empty;
            // The full record is loaded by Id before cloning. The header Id and every item Id are
            // then zeroed, so the copy carries no Ids from its source.
            if (sender == BtnClonar)
            {
                using (Conexao conexao = new Conexao())
                {
                    TabelaFiscalDal tabelaFiscalDal = new TabelaFiscalDal(conexao);
                    entidade = tabelaFiscalDal.Carregar(entidade.Id);
                }

                TabelaFiscal clone = new TabelaFiscal().Clonar(entidade);
                clone.Id = 0;
                clone.Itens.ForEach(i => { i.Id = 0; });

                novaAbaUuid = PantherTabs.Instancia.AbrirAba(typeof(TabelaFiscalCadastro_Window), null, clone);
            }
            else
            {
                novaAbaUuid = PantherTabs.Instancia.AbrirAba(typeof(TabelaFiscalCadastro_Window), null, entidade);
            }

            // The new tab's id is remembered so that AoFecharUmaAba refreshes this list when that
            // tab closes.
            AbasAguardando.Add(novaAbaUuid);
        }

        /// <summary>
        /// In picker mode a double-click selects the row and closes the window. Otherwise it loads
        /// the selected table's items (CargaBusca.Completa) into that same object and opens the
        /// details panel. Rows without a positive Id are ignored.
        /// </summary>
        private void DataGrid_MouseDoubleClick(Object sender, MouseButtonEventArgs e)
        {
            if (BtnSelecionar.IsEnabled && BtnSelecionar.IsVisible)
            {
                BtnSelecionar_Click(sender, e);
                return;
            }
            else if (!((this.DataContext as TabelaFiscal_ViewModel).TabelaSelecionada?.Id > 0))
            {
                return;
            }

            PanelDetalhes.Header = $"Itens da tabela \"{(this.DataContext as TabelaFiscal_ViewModel).TabelaSelecionada.Nome}\"";

            TabelaFiscal registroDetalhe = (this.DataContext as TabelaFiscal_ViewModel).TabelaSelecionada;
            using (Conexao conexao = new Conexao())
            {
                registroDetalhe.Itens = new TabelaFiscalItemDal(conexao).Listar(registroDetalhe, CargaBusca.Completa);
            }

            PanelDetalhes.IsOpen = true;
        }

        /// <summary>
        /// Any change of selection closes the panel, so it never shows the items of a different
        /// row.
        /// </summary>
        private void DataGrid_SelectionChanged(Object sender, SelectionChangedEventArgs e)
        {
            PanelDetalhes.IsOpen = false;
        }

        /// <summary>
        /// The chosen record is returned in Tag before closing; BtnSair_Click leaves Tag null,
        /// which the opener can read as a cancel.
        /// </summary>
        private void BtnSelecionar_Click(Object sender, RoutedEventArgs e)
        {
            TabelaFiscal tabelaSelecionada = (this.DataContext as TabelaFiscal_ViewModel).TabelaSelecionada;
            if (tabelaSelecionada == null || tabelaSelecionada.Id == 0)
            {
                LorlarenBox.Show("Selecione um registro para continuar", "Nenhum registro selecionada", MessageBoxButton.OK, MessageBoxImage.Exclamation, null);
                return;
            }

            this.Tag = tabelaSelecionada;
            this.Close();
        }

        private void BtnSair_Click(Object sender, RoutedEventArgs e)
        {
            this.Tag = null;
            this.Close();
        }

        /// <summary>
        /// Ctrl+Enter moves from the search box into the grid. It selects the first row when none
        /// is selected and makes the first column of the selected row the current cell. Plain Enter
        /// is not handled here.
        /// </summary>
        private void TxtPesquisa_KeyDown(Object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter && e.KeyboardDevice.Modifiers == ModifierKeys.Control)
            {
                if (GradeResultado.Items.Count > 0)
                {
                    if (GradeResultado.SelectedItem == null)
                    {
                        GradeResultado.SelectedItem = GradeResultado.Items[0];
                    }
                    GradeResultado.Focus();
                    GradeResultado.CurrentCell = new DataGridCellInfo(GradeResultado.Items[GradeResultado.SelectedIndex], GradeResultado.Columns[0]);
                    GradeResultado.BeginEdit();
                    GradeResultado.CommitEdit();
                    e.Handled = true;
                }
            }
        }

        #endregion Events

        #region Métodos

        /// <summary>
        /// Exporting needs a loaded grid and a selected table. An empty path from the save dialog
        /// (the user cancelled) stops here. The table goes to the view model through Tag and the
        /// file path as the command parameter.
        /// </summary>
        private void BtnExcel_Click(Object sender, RoutedEventArgs e)
        {
            if (GradeResultado.ItemsSource == null)
                return;

            TabelaFiscal_ViewModel viewModel = (TabelaFiscal_ViewModel)this.DataContext;
            if (viewModel.TabelaSelecionada == null || viewModel.TabelaSelecionada.Id == 0)
            {
                LorlarenBox.Show("Selecione um registro para continuar", "Nenhum registro selecionada", MessageBoxButton.OK, MessageBoxImage.Exclamation, null);
                return;
            }

            String caminhoArquivo = FuncoesDesktop.SalvarArquivo("xlsx");
            if (Funcoes.IsNull(caminhoArquivo))
                return;

            viewModel.Tag = viewModel.TabelaSelecionada;
            viewModel.ExportarExcelCommand.Execute(caminhoArquivo);
        }

        #endregion Métodos
    }
}
