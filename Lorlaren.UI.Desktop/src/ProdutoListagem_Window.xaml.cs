/*
 * Lists products from a Produto_ViewModel and works in one of two modes, depending on whether
 * AbaUuid is set. With AbaUuid the register, clone, edit and delete buttons show and edits open in
 * separate tabs. Without it the window is a modal picker that hands its result to the caller
 * through Tag. Callers set the public option properties before OnInitialized, which builds the
 * view model, applies them and may start the first search. AntesExecutarComando and
 * DepoisExecutarComando wrap every view model command to confirm deletions, restore the selection
 * after a search and close the window after the Ctrl+T flow. Selecting or double-clicking rows
 * loads deposit stock, lots and the detail panel's histories from new Conexao instances.
 */
using Lorlaren.Business;
using Lorlaren.Core;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using Lorlaren.UI.Desktop.Shared;
using Lorlaren.UI.ViewModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace Lorlaren.UI.Desktop.Window
{
    public partial class ProdutoListagem_Window : IPantherWindow
    {
        /// <summary>
        /// Id of the product selected just before a search started. AntesExecutarComando saves it
        /// and DepoisExecutarComando uses it to re-select the same product in the reloaded list.
        /// </summary>
        private long? ProdutoId;

        public ProdutoListagem_Window()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Read only in OnInitialized, so it must be set before the window initializes. When true
        /// it forces IsInativoFiltro off and locks the matching checkbox.
        /// </summary>
        public bool OcultarInativos { get; set; }

        public bool OcultarForaDeLinha { get; set; }

        public bool SomenteComEstoque { get; set; }

        /// <summary>
        /// Initial name filter. When it is not empty, OnInitialized runs a search straight away
        /// with it.
        /// </summary>
        public string TextoPesquisa { get; set; }

        /// <summary>
        /// Turns on multi-selection: the selection column is shown and BtnSelecionar returns every
        /// product flagged with IsSelecionadoProxy instead of only the current one.
        /// </summary>
        public bool SelecionarVarios { get; set; }

        /// <summary>
        /// An initial similarity filter that is applied only when its Id is greater than zero.
        /// </summary>
        public Similaridade SimilaridadePesquisa { get; set; }

        /// <summary>
        /// Forces the sample filter on, locks its checkbox and guarantees that a search runs on
        /// open.
        /// </summary>
        public bool SomenteAmostras { get; set; }

        public void OnInitialized(object sender, RoutedEventArgs e)
        {
            // The register, clone, edit and delete buttons are shown only when AbaUuid is set. The
            // Ctrl+T, select and exit buttons are shown only when it is not, so the two button
            // sets never appear together.
            BtnCadastrar.Visibility = !Funcoes.IsNull(AbaUuid) ? Visibility.Visible : Visibility.Collapsed;
            BtnClonar.Visibility = !Funcoes.IsNull(AbaUuid) ? Visibility.Visible : Visibility.Collapsed;
            BtnAlterar.Visibility = !Funcoes.IsNull(AbaUuid) ? Visibility.Visible : Visibility.Collapsed;
            BtnMaquinaTintas.Visibility = Funcoes.IsNull(AbaUuid) ? Visibility.Visible : Visibility.Collapsed;

            BtnExcluir.Visibility = !Funcoes.IsNull(AbaUuid) ? Visibility.Visible : Visibility.Collapsed;

            BtnSelecionar.Visibility = Funcoes.IsNull(AbaUuid) ? Visibility.Visible : Visibility.Collapsed;
            BtnSair.Visibility = Funcoes.IsNull(AbaUuid) ? Visibility.Visible : Visibility.Collapsed;

            // The extra-filters panel always starts collapsed, and the toggle's icon and text are
            // reset to match that state.
            PanelMaisFiltros.Visibility = Visibility.Collapsed;
            ImageMaisMenosFiltros.Kind = MaterialDesignThemes.Wpf.PackIconKind.Plus;
            TextMaisMenosFiltros.Text = "Mais Filtros";

            ChbSelecao.Visibility = SelecionarVarios ? Visibility.Visible : Visibility.Collapsed;

            FuncoesDesktop.SetarFoco(TxtNome);

            // The view model is created here and nowhere else, so DataContext is null until this
            // handler has run. Every other handler casts DataContext and depends on this having
            // happened first.
            DataContext = new Produto_ViewModel();
            (DataContext as Produto_ViewModel).AntesExecutarComando += AntesExecutarComando;
            (DataContext as Produto_ViewModel).DepoisExecutarComando += DepoisExecutarComando;

            // Each forced filter also disables its checkbox, so the user cannot undo a restriction
            // the caller asked for.
            if (OcultarInativos)
            {
                (DataContext as Produto_ViewModel).IsInativoFiltro = false;
                ChbInativo.IsEnabled = false;
            }

            if (OcultarForaDeLinha)
            {
                (DataContext as Produto_ViewModel).IsForaDeLinhaComEstoqueFiltro = false;
                (DataContext as Produto_ViewModel).IsForaDeLinhaFiltro = false;
                ChbForaDeLinhaComEstoque.IsEnabled = false;
                ChbForaDeLinha.IsEnabled = false;
            }

            if (SomenteComEstoque)
            {
                (DataContext as Produto_ViewModel).IsSomenteComEstoqueFiltro = true;
                ChbComEstoque.IsEnabled = false;
            }

            // FiltroIsAmostra is set before either search below can run, so those searches already
            // include the sample restriction.
            if (SomenteAmostras)
            {
                (DataContext as Produto_ViewModel).FiltroIsAmostra = true;
            }

            // A name filter and a similarity filter each start their own search. If both are
            // supplied, two searches run one after the other, and the second one uses both
            // filters.
            if (!Funcoes.IsNull(TextoPesquisa))
            {
                (DataContext as Produto_ViewModel).NomeFiltro = TextoPesquisa;
                (DataContext as Produto_ViewModel).PesquisarCommand.Execute(null);
            }

            if (SimilaridadePesquisa?.Id > 0)
            {
                (DataContext as Produto_ViewModel).SimilaridadeFiltro = SimilaridadePesquisa;
                (DataContext as Produto_ViewModel).PesquisarCommand.Execute(null);
            }

            if (SomenteAmostras)
            {
                ChbIsAmostra.IsEnabled = false;

                // Starts a search only when neither block above started one. Example:
                // SomenteAmostras with TextoPesquisa "abc" has already searched at the name step,
                // so this branch is skipped.
                if (Funcoes.IsNull(TextoPesquisa) && !(SimilaridadePesquisa?.Id > 0))
                {
                    (DataContext as Produto_ViewModel).PesquisarCommand.Execute(null);
                }
            }
        }

        /// <summary>
        /// Window-level shortcuts. Handled is set first and reset at the end for any key that is
        /// not a shortcut, so ordinary typing still reaches the controls. F5 and F8 go through
        /// click handlers that check the button's own visibility. F6 and Escape check visibility
        /// here. Ctrl+T executes MaquinaTintasCommand without any visibility check.
        /// </summary>
        public void PantherPreviewKeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = true;

            if (e.Key == Key.F5)
            {
                BtnCadastrar_Click(sender, e);
            }
            else if (e.Key == Key.F8)
            {
                BtnClonar_Click(sender, e);
            }
            else if (e.Key == Key.F6)
            {
                if (BtnSelecionar.IsEnabled && BtnSelecionar.IsVisible)
                    BtnSelecionar_Click(sender, e);
            }
            else if (e.Key == Key.Escape)
            {
                if (BtnSair.IsEnabled && BtnSair.IsVisible)
                    BtnSair_Click(sender, e);
            }
            else if (e.Key == Key.T && Keyboard.Modifiers == ModifierKeys.Control)
            {
                (DataContext as Produto_ViewModel).MaquinaTintasCommand.Execute(null);
            }
            else
            {
                e.Handled = false;
            }
        }

        public string AbaUuid { get; set; }

        public List<string> AbasAguardando { get; set; }

        /// <summary>
        /// Refreshes the list when a tab that this window opened is closed. The closing tab's uuid
        /// arrives in PantherEventArgs.Texto. Closing tabs that are not in AbasAguardando is
        /// ignored.
        /// </summary>
        public void AoFecharUmaAba(object sender, EventArgs e)
        {
            string uuid = (e as PantherEventArgs).Texto;
            if (AbasAguardando.Contains(uuid))
            {
                (DataContext as Produto_ViewModel).PesquisarCommand.Execute(null);
                // Removing the uuid means each opened tab triggers at most one refresh.
                // AbasAguardando must already be assigned, because Contains and Add are called on
                // it directly.
                AbasAguardando.Remove(uuid);

                FuncoesDesktop.SetarFoco(TxtNome);
            }
        }

        /// <summary>
        /// Runs before each view model command. It reacts only to search, delete and
        /// MaquinaTintasCommand, and it vetoes a command by setting ComandoCancelado, which
        /// DepoisExecutarComando also checks.
        /// </summary>
        private void AntesExecutarComando(object sender, EventArgs e)
        {
            Produto_ViewModel contexto = sender as Produto_ViewModel;

            if (contexto.ComandoExecutado == contexto.PesquisarCommand)
            {
                // Keeps the current product's id and clears the selection before the list is
                // replaced. DepoisExecutarComando uses the saved id to select the same product
                // again.
                ProdutoId = contexto.ProdutoSelecionado?.Id;
                contexto.ProdutoSelecionado = null;
            }
            else if (contexto.ComandoExecutado == contexto.ExcluirCommand)
            {
                if (contexto.ProdutoSelecionado == null || contexto.ProdutoSelecionado.Id == 0)
                {
                    LorlarenMessageBox.LorlarenBox.Show("Selecione um registro para continuar", "Nenhuma registro selecionado", MessageBoxButton.OK, MessageBoxImage.Warning);
                    contexto.ComandoCancelado = true;
                }

                // The confirmation step runs only if the previous check did not cancel. That way
                // ProdutoSelecionado.Nome is never read when nothing is selected. Any answer other
                // than Yes cancels the deletion.
                if (!contexto.ComandoCancelado)
                {
                    contexto.ComandoCancelado = LorlarenMessageBox.LorlarenBox.Show("Você realmente deseja excluir o produto \"" + contexto.ProdutoSelecionado.Nome + "\"?", "Excluir", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes;
                }
            }
            else if (contexto.ComandoExecutado == contexto.MaquinaTintasCommand)
            {
                // Invoke is synchronous, so the modal dialog has closed and TintaSelecionada or
                // ComandoCancelado is set before the command continues. A null Tag from the dialog
                // means nothing was chosen, and the command is cancelled.
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                {
                    SherwinWilliams_Window telaTintas = new SherwinWilliams_Window();
                    telaTintas.ShowDialog();

                    if (telaTintas.Tag == null)
                    {
                        contexto.ComandoCancelado = true;
                        return;
                    }

                    contexto.TintaSelecionada = (SherwinWilliams)telaTintas.Tag;

                    return;
                }));
            }
        }

        /// <summary>
        /// Runs after each command. A cancelled command produces no feedback at all. A command that
        /// failed shows its RespostaComando text, and nothing more is done after that.
        /// </summary>
        private void DepoisExecutarComando(object sender, EventArgs e)
        {
            Produto_ViewModel contexto = sender as Produto_ViewModel;

            if (contexto.ComandoCancelado) return;

            if (!contexto.Sucesso)
            {
                LorlarenMessageBox.LorlarenBox.Show(contexto.RespostaComando, "Ação não executada", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            if (contexto.ComandoExecutado == contexto.PesquisarCommand)
            {
                // The first result is selected, then replaced by the product saved in ProdutoId if
                // one was saved. Example: saved id 42 with results [7, 42] selects 42. With
                // results [7], Find returns null and the selection ends up empty.
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                {
                    if (contexto.Produtos.Any())
                    {
                        contexto.ProdutoSelecionado = contexto.Produtos.First();
                    }
                    if (ProdutoId.HasValue && ProdutoId.Value > 0)
                    {
                        contexto.ProdutoSelecionado = contexto.Produtos.Find(p => p.Id == ProdutoId.Value);
                    }

                    // The count is shown with thousand separators and no decimals, following the
                    // current culture (for example, 1234 becomes "1,234" in en-US).
                    LblTotalRegistros.Text = contexto.Produtos.Count.ToString("N0");
                }));
            }
            else if (contexto.ComandoExecutado == contexto.ExcluirCommand)
            {
                // After a successful deletion the list is reloaded, which also restores the count
                // label and the default selection.
                contexto.PesquisarCommand.Execute(sender);
            }
            else if (contexto.ComandoExecutado == contexto.MaquinaTintasCommand)
            {
                // After the Ctrl+T command succeeds, the window closes and returns the product the
                // view model left selected in Tag, as a picker result.
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                {
                    Tag = contexto.ProdutoSelecionado;
                    Close();
                }));
            }
        }

        private void BtnMaisMenosFiltros_Click(object sender, RoutedEventArgs e)
        {
            // The icon and text read IsVisible after the toggle, so they show Minus and "Menos
            // Filtros" while the panel is open and Plus and "Mais Filtros" while it is closed.
            PanelMaisFiltros.Visibility = PanelMaisFiltros.IsVisible ? Visibility.Collapsed : Visibility.Visible;
            ImageMaisMenosFiltros.Kind = PanelMaisFiltros.IsVisible ? MaterialDesignThemes.Wpf.PackIconKind.Minus : MaterialDesignThemes.Wpf.PackIconKind.Plus;
            TextMaisMenosFiltros.Text = PanelMaisFiltros.IsVisible ? "Menos Filtros" : "Mais Filtros";
        }

        /// <summary>
        /// Shared key handler for the filter fields. F3 opens the lookup for the field that sent
        /// the event. Delete clears that field's filter, and this includes CmbTipo, so the combo is
        /// wired to this handler as well. Every other key has Handled reset, so normal editing is
        /// not blocked.
        /// </summary>
        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = true;

            if (e.Key == Key.F3)
            {
                if (sender == TxtDepartamento)
                {
                    BtnDepartamento_Click(sender, e);
                }
                else if (sender == TxtGrupo)
                {
                    BtnGrupo_Click(sender, e);
                }
                else if (sender == TxtMarca)
                {
                    BtnMarca_Click(sender, e);
                }
                else if (sender == TxtFornecedor)
                {
                    BtnFornecedor_Click(sender, e);
                }
                else if (sender == TxtSimilaridade)
                {
                    BtnSimilaridade_Click(sender, e);
                }
            }
            else if (e.Key == Key.Delete)
            {
                if (sender == TxtDepartamento)
                {
                    (DataContext as Produto_ViewModel).DepartamentoFiltro = null;
                }
                else if (sender == TxtGrupo)
                {
                    (DataContext as Produto_ViewModel).GrupoProdutoFiltro = null;
                }
                else if (sender == TxtMarca)
                {
                    (DataContext as Produto_ViewModel).MarcaFiltro = null;
                }
                else if (sender == TxtFornecedor)
                {
                    (DataContext as Produto_ViewModel).FornecedorFiltro = null;
                }
                else if (sender == TxtSimilaridade)
                {
                    (DataContext as Produto_ViewModel).SimilaridadeFiltro = null;
                }
                else if (sender == CmbTipo)
                {
                    (DataContext as Produto_ViewModel).TipoProdutoFiltro = null;
                }
            }
            else if (e.Key == Key.Enter && e.KeyboardDevice.Modifiers == ModifierKeys.Control && GradeResultado.Items.Count > 0)
            {
                if (GradeResultado.SelectedItem == null)
                {
                    GradeResultado.SelectedItem = GradeResultado.Items[0];
                }

                GradeResultado.Focus();
                GradeResultado.CurrentCell = new DataGridCellInfo(GradeResultado.Items[GradeResultado.SelectedIndex], GradeResultado.Columns[0]);
                GradeResultado.BeginEdit();
                GradeResultado.CommitEdit();
            }
            else
            {
                e.Handled = false;
            }
        }

        /// <summary>
        /// Each lookup button opens its listing as a modal dialog and applies the filter only when
        /// the dialog returns a non-null Tag. Cancelling the dialog keeps the filter that was there
        /// before.
        /// </summary>
        private void BtnGrupo_Click(object sender, RoutedEventArgs e)
        {
            GrupoProdutoListagem_Window listagem = new GrupoProdutoListagem_Window();
            listagem.ShowDialog();

            if (listagem.Tag != null)
            {
                (DataContext as Produto_ViewModel).GrupoProdutoFiltro = (GrupoProduto)listagem.Tag;
            }
        }

        private void BtnFornecedor_Click(object sender, RoutedEventArgs e)
        {
            PessoaListagem_Window listagem = new PessoaListagem_Window();
            // The person listing is limited to suppliers before it is shown, so only a supplier
            // can become FornecedorFiltro.
            listagem._TipoDePessoaBusca = PessoaListagem_Window.TipoDePessoaBusca.Fornecedor;
            listagem.ShowDialog();

            if (listagem.Tag != null)
            {
                (DataContext as Produto_ViewModel).FornecedorFiltro = (Pessoa)listagem.Tag;
            }
        }

        private void BtnMarca_Click(object sender, RoutedEventArgs e)
        {
            MarcaListagem_Window listagem = new MarcaListagem_Window();
            listagem.ShowDialog();

            if (listagem.Tag != null)
            {
                (DataContext as Produto_ViewModel).MarcaFiltro = (Marca)listagem.Tag;
            }
        }

        private void BtnDepartamento_Click(object sender, RoutedEventArgs e)
        {
            DepartamentoListagem_Window listagem = new DepartamentoListagem_Window();
            listagem.ShowDialog();

            if (listagem.Tag != null)
            {
                (DataContext as Produto_ViewModel).DepartamentoFiltro = (Departamento)listagem.Tag;
            }
        }

        private void BtnSimilaridade_Click(object sender, RoutedEventArgs e)
        {
            SimilaridadeListagem_Window listagem = new SimilaridadeListagem_Window();
            listagem.ShowDialog();

            if (listagem.Tag != null)
            {
                (DataContext as Produto_ViewModel).SimilaridadeFiltro = (Similaridade)listagem.Tag;
            }
        }

        /// <summary>
        /// The detail panel and deposit grid are cleared as soon as the row changes, so stock from
        /// the previous product is never shown next to the new one. The product is captured before
        /// the load is queued.
        /// </summary>
        private void DataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            PanelDetalhes.IsOpen = false;
            GradeDeposito.ItemsSource = null;

            Produto produto = (DataContext as Produto_ViewModel).ProdutoSelecionado;

            if (produto == null) return;

            Task.Run(new Action(() =>
            {
                // The deposit query runs inside a dispatcher callback at Input priority. It
                // therefore runs on the UI thread after the current selection change has finished,
                // with a connection that is opened and disposed for this single load.
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() =>
                {
                    using (Conexao conexao = new Conexao())
                    {
                        EstoqueDal estoqueDal = new EstoqueDal(conexao);
                        GradeDeposito.ItemsSource = estoqueDal.ListarDepositos(produto);
                    }

                    if (GradeDeposito.Items.Count > 0)
                    {
                        // The first deposit with a positive quantity is preselected, and the first
                        // row is used when none has stock. Example: quantities [0, 5, 3] select
                        // index 1. FindIndex requires ItemsSource to be a List<Estoque>. Changing
                        // SelectedItem here raises GradeDeposito_SelectionChanged, which loads the
                        // lots.
                        int index = (GradeDeposito.ItemsSource as List<Estoque>).FindIndex(x => x.Quantidade > 0);
                        if (index != -1)
                        {
                            GradeDeposito.SelectedItem = GradeDeposito.Items[index];
                        }
                        else
                        {
                            GradeDeposito.SelectedItem = GradeDeposito.Items[0];
                        }
                    }
                }));
            }));
        }

        /// <summary>
        /// Shows lots for the selected deposit. Rows 2 and 3 of GridEstoque, which hold the lot
        /// area, are collapsed first and reopened only when a deposit row is selected, the product
        /// has PossuiLote and the deposit quantity is not exactly zero (a negative quantity still
        /// shows lots).
        /// </summary>
        private void GradeDeposito_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Task.Run(new Action(() =>
            {
                Produto produtoTemp = null;
                Estoque estoqueTemp = null;

                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(delegate ()
                {
                    GridEstoque.RowDefinitions[2].Height = new GridLength(0);
                    GridEstoque.RowDefinitions[3].Height = new GridLength(0);
                    GradeLotes.ItemsSource = null;

                    if (GradeDeposito.ItemsSource == null || GradeDeposito.SelectedItem == null) return;

                    produtoTemp = (this.DataContext as Produto_ViewModel).ProdutoSelecionado;

                    if (produtoTemp == null || !produtoTemp.PossuiLote) return;

                    estoqueTemp = (Estoque)GradeDeposito.SelectedItem;

                    if (estoqueTemp.Quantidade == 0) return;

                    GridEstoque.RowDefinitions[2].Height = new GridLength(1, GridUnitType.Auto);
                    GridEstoque.RowDefinitions[3].Height = new GridLength(1, GridUnitType.Star);

                    using (Conexao conexao = new Conexao())
                    {
                        EstoqueDal estoqueDal = new EstoqueDal(conexao);
                        List<Estoque> lotes = estoqueDal.ListarLotes(estoqueTemp.Produto, estoqueTemp.Deposito);
                        // Each lot row is given the deposit of the selected stock row, so the lot
                        // grid can show which deposit the lot belongs to.
                        lotes.ForEach(l => l.Deposito = estoqueTemp.Deposito);
                        GradeLotes.ItemsSource = lotes;
                    }
                }));
            }));
        }

        /// <summary>
        /// In picker mode a double-click acts as Select. Otherwise it opens the detail panel for
        /// the selected product and fills it with pending orders, purchase orders, occurrences,
        /// transfers and the history tabs the user is allowed to see.
        /// </summary>
        private async void DataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            Produto_ViewModel contexto = this.DataContext as Produto_ViewModel;

            if (BtnSelecionar.IsEnabled && BtnSelecionar.IsVisible)
            {
                BtnSelecionar_Click(sender, e);
            }
            else
            {
                if ((this.DataContext as Produto_ViewModel).ProdutoSelecionado == null || (this.DataContext as Produto_ViewModel).ProdutoSelecionado.Id == 0) return;
                
                this.PanelDetalhes.Header = "Dados do Produto \"" + (this.DataContext as Produto_ViewModel).ProdutoSelecionado.Nome + "\"";

                // Limpa as grids
                GradeEncomendaPendentes.ItemsSource = null;
                GradeEntregasPendentes.ItemsSource = null;
                GradePedidoCompra.ItemsSource = null;

                Produto produto = (this.DataContext as Produto_ViewModel).ProdutoSelecionado;

                // The permission flags are read on the UI thread before the background task
                // starts. Each flag both hides its tab and skips its query, so an unpermitted list
                // stays null and its grid is never assigned.
                bool permitecusto = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivProdutoHistoricoCustoMedio);
                bool permitecompra = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivProdutoHistoricoCompras);
                bool permitevenda = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivProdutoHistoricoVendas);
                bool permitedevolucao = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivProdutoHistoricoDevolucao);
                TabLogs.Visibility = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivGerencialLogs) ? Visibility.Visible : Visibility.Collapsed;

                TabCustoMedio.Visibility = permitecusto ? Visibility.Visible : Visibility.Collapsed;
                TabCompras.Visibility = permitecompra ? Visibility.Visible : Visibility.Collapsed;
                TabVendas.Visibility = permitevenda ? Visibility.Visible : Visibility.Collapsed;
                TabDevolucao.Visibility = permitedevolucao ? Visibility.Visible : Visibility.Collapsed;

                // All queries share one connection on a worker thread. The grid updates are posted
                // back with BeginInvoke rather than awaited, so the panel may open before the
                // grids are filled.
                await Task.Run(() =>
                {
                    using (Conexao conexao = new Conexao())
                    {
                        VendaItemDal vendaItemDal = new VendaItemDal(conexao);

                        List<VendaItem> encomenda = vendaItemDal.Listar(produto: produto, encomendaPendente: true);

                        List<VendaItem> entregas = vendaItemDal.Listar(produto: produto, entregaPendente: true);

                        CompraPedidoItemDal compraItemDal = new CompraPedidoItemDal(conexao);
                        List<CompraPedidoItem> compraspendentes = compraItemDal.Listar(produto: produto, isAtendido: false);

                        OcorrenciaDal ocorrenciaDal = new OcorrenciaDal(conexao);
                        List<Ocorrencia> ocorrencias = ocorrenciaDal.Listar(produto: produto).OrderByDescending(o => o.Id).ToList();

                        List<ProdutoCustoMedio> historiocusto = null;
                        if (permitecusto)
                        {
                            ProdutoCustoMedioDal custoMedioDal = new ProdutoCustoMedioDal(conexao);
                            historiocusto = custoMedioDal.Listar(produto).OrderByDescending(custo => custo.DataHora).ToList();
                        }

                        List<DfeItem> historicocompra = null;
                        if (permitecompra)
                        {
                            DfeItemDal dfeItemDal = new DfeItemDal(conexao);
                            historicocompra = dfeItemDal.Listar(isEmissaoPropria: false, produto: produto, dadosnota: true).OrderByDescending(item => item.Dfe.DataHoraEmissao).ToList();
                        }

                        List<Venda> historicovenda = null;
                        if (permitevenda)
                        {
                            // Builds one Venda per sale item, copying the item's Total rather than
                            // the sale's total, so a sale with several lines of this product
                            // appears once per line.
                            historicovenda = new VendaItemDal(conexao).Listar(produto: produto).Select(item => new Venda() { Id = item.Venda.Id, DataHora = item.Venda.DataHora, Cliente = item.Venda.Cliente, Total = item.Total, Status = item.Venda.Status }).OrderByDescending(v => v.DataHora).ToList();
                        }

                        List<DevolucaoItem> historicodevolucao = null;
                        if (permitedevolucao)
                        {
                            historicodevolucao = new DevolucaoItemDal(conexao).Listar(produto: produto).OrderByDescending(d => d.Devolucao.DataHora).ToList();
                        }

                        // Using MinValue to MaxValue as the range lists every transfer of the
                        // product, whatever its date.
                        List<EstoqueTransferencia > transferencias = new EstoqueTransferenciaDal(conexao).Listar(DateTimeOffset.MinValue, DateTimeOffset.MaxValue, produto: produto);

                        Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() =>
                        {
                            // Quantities are summed over QuantidadeAtiva and shown with four
                            // decimals. Example: 2.5 and 1 give "3.5000" in en-US.
                            LblEncomenda.Text = encomenda.Sum(x => x.QuantidadeAtiva).ToString("N4");
                            LblEntrega.Text = entregas.Sum(x => x.QuantidadeAtiva).ToString("N4");
                            GradeEncomendaPendentes.ItemsSource = encomenda;
                            GradeEntregasPendentes.ItemsSource = entregas;
                            GradePedidoCompra.ItemsSource = compraspendentes;
                            GradeOcorrencias.ItemsSource = ocorrencias;

                            if (permitecusto)
                            {
                                GradeCustoMedio.ItemsSource = historiocusto;
                            }

                            if (permitecompra)
                            {
                                GradeCompras.ItemsSource = historicocompra;
                            }

                            if (permitevenda)
                            {
                                GradeVendas.ItemsSource = historicovenda.OrderByDescending(v => v.DataHora);
                            }

                            if (permitedevolucao)
                            {
                                GradeDevolucao.ItemsSource = historicodevolucao.OrderByDescending(d => d.Devolucao.DataHora);
                            }

                            GradeTransferencia.ItemsSource = transferencias;
                        }));
                    }
                });

                // Logs are loaded through the view model's own command and only when its
                // PermiteVerLogs allows it. This is separate from the tab visibility set from
                // NivGerencialLogs.
                if (contexto.PermiteVerLogs)
                {
                    (DataContext as Produto_ViewModel).ListarLogsCommand.Execute(null);
                }

                PanelDetalhes.IsOpen = true;
            }
        }

        /// <summary>
        /// Opens the selected pending delivery in a VendaItemListagem tab. The double-click is
        /// silently ignored when nothing is selected or the user lacks NivVendaItemListagem access.
        /// </summary>
        private void GradeEntregasPendentes_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (GradeEntregasPendentes.SelectedItem == null) return;

            if (!Sessao.Current.PermiteAcesso(NivelAcessoBll.NivVendaItemListagem)) return;

            PantherTabs.Instancia.AbrirAba(typeof(VendaItemListagem_Window), null, (VendaItem)GradeEntregasPendentes.SelectedItem);
        }

        /// <summary>
        /// Same behaviour as the deliveries grid above, applied to pending customer orders.
        /// </summary>
        private void GradeEncomendaPendentes_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (GradeEncomendaPendentes.SelectedItem == null) return;

            if (!Sessao.Current.PermiteAcesso(NivelAcessoBll.NivVendaItemListagem)) return;

            PantherTabs.Instancia.AbrirAba(typeof(VendaItemListagem_Window), null, (VendaItem)GradeEncomendaPendentes.SelectedItem);
        }

        /// <summary>
        /// Starts a stock adjustment for the clicked deposit or lot row. The movement is prefilled
        /// with the session's company and user, the selected product, and the row's deposit and
        /// lot.
        /// </summary>
        private void GradeDeposito_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            Produto_ViewModel viewModel = (Produto_ViewModel)DataContext;

            if (viewModel.ProdutoSelecionado == null) return;

            if ((sender as DataGrid).SelectedItem == null) return;

            EstoqueMovimentacao movimentacao = new EstoqueMovimentacao()
            {
                IdEmpresa = Sessao.Current.Acesso.Empresa.Id,
                Usuario = Sessao.Current.Acesso.Usuario,
                Produto = viewModel.ProdutoSelecionado,
                Origem = "Acerto de Estoque",
                Deposito = ((sender as DataGrid).SelectedItem as Estoque).Deposito,
                Lote = ((sender as DataGrid).SelectedItem as Estoque).Lote
            };

            // The movement is handed to the registration window through
            // PantherTabs.Instancia.LastTag, which is set before that window is constructed and
            // shown.
            PantherTabs.Instancia.LastTag = movimentacao;
            EstoqueMovimentacaoCadastro_Window telaMovimentacao = new EstoqueMovimentacaoCadastro_Window();
            telaMovimentacao.ShowDialog();

            //Atualizar lista
            viewModel.PesquisarCommand.Execute(null);
        }

        /// <summary>
        /// Handles both new and edit. When the sender is BtnAlterar, the selected product is edited
        /// and a selection is required. Any other sender, including the F5 shortcut, opens the
        /// registration tab with a null product. The guard checks BtnCadastrar, which has the same
        /// visibility rule as BtnAlterar.
        /// </summary>
        private void BtnCadastrar_Click(object sender, RoutedEventArgs e)
        {
            if (!BtnCadastrar.IsEnabled || !BtnCadastrar.IsVisible) return;

            Produto_ViewModel viewModel = this.DataContext as Produto_ViewModel;
            Produto produto = null;

            if (sender == BtnAlterar)
            {
                produto = viewModel.ProdutoSelecionado;

                if (produto == null || produto.Id == 0)
                {
                    LorlarenMessageBox.LorlarenBox.Show("Selecione um registro para continuar", "Nenhuma registro selecionada", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
            }

            string uuid = PantherTabs.Instancia.AbrirAba(typeof(ProdutoCadastro_Window), null, produto);
            // The new tab's uuid is recorded so that AoFecharUmaAba re-runs the search when that
            // tab closes.
            AbasAguardando.Add(uuid);
        }

        private void BtnClonar_Click(object sender, RoutedEventArgs e)
        {
            if (!BtnClonar.IsEnabled || !BtnClonar.IsVisible) return;

            Produto_ViewModel viewModel = this.DataContext as Produto_ViewModel;

            if (viewModel.ProdutoSelecionado == null || viewModel.ProdutoSelecionado.Id == 0)
            {
                LorlarenMessageBox.LorlarenBox.Show("Selecione um registro para continuar", "Nenhuma registro selecionado", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // The copy returned by ProdutoBll.ClonarProduto is opened in a registration tab. Its
            // uuid is tracked like the other registration tabs so the list refreshes when the tab
            // closes.
            Produto produto = ProdutoBll.ClonarProduto(viewModel.ProdutoSelecionado);

            string uuid = PantherTabs.Instancia.AbrirAba(typeof(ProdutoCadastro_Window), null, produto);
            AbasAguardando.Add(uuid);
        }

        private void BtnEtiqueta_Click(object sender, RoutedEventArgs e)
        {
            // Opens the label tab with the whole view model as its data, including the current
            // list and selection.
            PantherTabs.Instancia.AbrirAba(typeof(Window.ProdutoEtiqueta_Window), "Etiqueta - Impressão", this.DataContext);
        }

        private void BtnSelecionar_Click(object sender, RoutedEventArgs e)
        {
            Produto_ViewModel viewModel = (Produto_ViewModel)DataContext;

            // A current row is required even in multi-select mode, before the flagged products are
            // checked.
            if (viewModel.ProdutoSelecionado == null) return;

            if (SelecionarVarios)
            {
                // Tag receives a deferred LINQ query over viewModel.Produtos, so the caller gets
                // the flagged products at the moment it enumerates the result.
                IEnumerable<Produto> selecionados = viewModel.Produtos.Where(x => x.IsSelecionadoProxy);

                if (selecionados.Any() == false)
                {
                    LorlarenMessageBox.LorlarenBox.Show("Selecione ao menos um produto para continuar", "Operação não realizada", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                else
                {
                    Tag = selecionados;
                    Close();
                }
            }
            else
            {
                // Single selection refuses products with IsTinta and points the user to the Ctrl+T
                // flow, which returns its product through DepoisExecutarComando instead.
                if (viewModel.ProdutoSelecionado.IsTinta)
                {
                    LorlarenMessageBox.LorlarenBox.Show("Você selecionar um produto do tipo \"Tinta\" pela busca. Carregue o produto pela tela de pesquisa usado Ctrl + T", "Operação não permitida", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                Tag = viewModel.ProdutoSelecionado;
                Close();
            }
        }

        private void BtnSair_Click(object sender, RoutedEventArgs e)
        {
            // A null Tag tells the caller that nothing was chosen, matching the Tag != null checks
            // this window itself uses with its lookup dialogs.
            Tag = null;
            Close();
        }

        /// <summary>
        /// Space toggles the multi-select flag of the current row, and is ignored while the view
        /// model is busy. The event is not marked as handled, so the grid still receives the key.
        /// </summary>
        private void GradeResultado_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            Produto_ViewModel viewModel = (Produto_ViewModel)DataContext;

            if (viewModel.IsBusy == true) return;

            if (e.Key == Key.Space)
            {
                if (viewModel.ProdutoSelecionado != null)
                {
                    viewModel.ProdutoSelecionado.IsSelecionadoProxy = !viewModel.ProdutoSelecionado.IsSelecionadoProxy;
                }
            }
        }

        private void BtnFoto_Click(object sender, RoutedEventArgs e)
        {
            Produto_ViewModel viewModel = (Produto_ViewModel)DataContext;

            if (viewModel.IsBusy == true) return;

            if (viewModel.ProdutoSelecionado == null || viewModel.ProdutoSelecionado.Id == 0)
            {
                return;
            }

            // Photos are reloaded from the database on every click and stored on the selected
            // product before the viewer opens.
            using (Conexao conexao = new Conexao())
            {
                ProdutoFotoDal fotoDal = new ProdutoFotoDal(conexao);
                viewModel.ProdutoSelecionado.Fotos = fotoDal.Listar(viewModel.ProdutoSelecionado);
            }

            ProdutoFoto_Window telaFoto = new ProdutoFoto_Window();
            telaFoto.Title = viewModel.ProdutoSelecionado.Nome;
            // The viewer shares this view model. The first photo is preselected, or null when the
            // product has none.
            telaFoto.DataContext = this.DataContext;
            viewModel.FotoSelecionada = viewModel.ProdutoSelecionado.Fotos.FirstOrDefault();
            telaFoto.ShowDialog();
        }

        private void BtnEmpresaAmostraAdicionar_Click(object sender, RoutedEventArgs e)
        {
            Produto_ViewModel viewModel = DataContext as Produto_ViewModel;
            if (viewModel == null) return;
            if (viewModel.IsBusy == true) return;

            EmpresaListagem_Window listagem = new EmpresaListagem_Window();
            listagem.Selecionar = true;
            listagem.ShowDialog();
            if (listagem.Tag != null)
            {
                Empresa empresa = (Empresa)listagem.Tag;
                // A company is added only once per product, compared by Empresa.Id. Adding an
                // existing one shows a notice instead.
                if (!viewModel.ProdutoSelecionado.EmpresasAmostra.Exists(emp => emp.Empresa.Id == empresa.Id))
                {
                    viewModel.ProdutoSelecionado.EmpresasAmostra.Add(new EmpresaProdutoAmostra() { Empresa = empresa });
                    // EmpresasAmostra is a plain List, so the grid is not notified of the change
                    // and has to be refreshed by hand.
                    GradeEmpresaAmostra.Items.Refresh();
                }
                else
                {
                    LorlarenMessageBox.LorlarenBox.Show(
                           "A empresa selecionada já foi adicionada na lista.",
                           "Empresa já adicionada",
                           MessageBoxButton.OK,
                           MessageBoxImage.Information);
                }
            }
        }

        private void BtnEmpresaAmostraExcluir_Click(object sender, RoutedEventArgs e)
        {
            Produto_ViewModel viewModel = DataContext as Produto_ViewModel;
            if (viewModel == null) return;
            if (viewModel.IsBusy == true) return;

            if (viewModel.EmpresaAmostraSelecionada != null)
            {
                // Removal needs a Yes answer. The selection is then cleared so it no longer points
                // at an entry that has been removed, and the grid is refreshed for the same reason
                // as when adding.
                if (LorlarenMessageBox.LorlarenBox.Show($"Deseja remover a empresa {viewModel.EmpresaAmostraSelecionada.Empresa.Id} - {viewModel.EmpresaAmostraSelecionada.Empresa.NomeFantasia} ?", "Remover",
                            MessageBoxButton.YesNo,
                            MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    viewModel.ProdutoSelecionado.EmpresasAmostra.Remove(viewModel.EmpresaAmostraSelecionada);
                    viewModel.EmpresaAmostraSelecionada = null;
                    GradeEmpresaAmostra.Items.Refresh();
                }
            }
            else
            {
                LorlarenMessageBox.LorlarenBox.Show(
                            "Nenhuma empresa foi selecionada.",
                            "Nenhum registro selecionado",
                            MessageBoxButton.OK,
                            MessageBoxImage.Information);
            }
        }
    }
}
