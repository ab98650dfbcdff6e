/*
 * Lists sold items in a filterable grid with check boxes, plus a side panel of stock, deliveries,
 * purchase orders and history for the selected item. OnInitialized decides between normal and
 * selection mode, builds a VendaItem_ViewModel and presets filters from values left in
 * PantherTabs.Instancia.LastTag and LastTag2. AntesExecutarComando runs before each view model
 * command: it copies grid and combo state into the view model, or asks for confirmation and
 * cancels. DepoisExecutarComando runs afterwards: after a search it trims the result by the
 * CmbEncomenda index and rebinds the grid, restoring checks and the selected row; after a change
 * it runs the search again. Button_Click routes every button, lookup box and context menu by its
 * sender.
 */
#region Usings

using MahApps.Metro.Controls;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Reports.ReportClass;
using Lorlaren.Tools;
using Lorlaren.UI.Desktop.Shared;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Lorlaren.Business;
using MaterialDesignThemes.Wpf;
using Lorlaren.UI.ViewModel;
using System.Windows.Threading;
using LorlarenMessageBox;
using DataGridExtensions;

#endregion Usings

namespace Lorlaren.UI.Desktop.Window
{
    public partial class VendaItemListagem_Window : MetroWindow, IPantherWindow
    {
        /// <summary>
        /// Excel-style column filter host for GradeItens, taken in OnInitialized; FilterChanged is
        /// hooked there and BtnLimparFiltros clears it.
        /// </summary>
        DataGridFilterHost _Filter;
        /// <summary>
        /// Id of the row that was selected when a search began; DepoisExecutarComando uses it to
        /// select the same item again once the grid is rebound.
        /// </summary>
        private long? VendaItemId;
        /// <summary>
        /// Ids of the rows that were checked before a search. They are read back after the rebind
        /// so the checks survive a refresh.
        /// </summary>
        private long[] _Selecionados;
        /// <summary>
        /// Read only inside OnInitialized, so it has to be set before that handler runs. When true,
        /// the window uses the fixed filter set for returns.
        /// </summary>
        public bool _IsFromDevolucao { get; set; }

        /// <summary>
        /// Only builds the XAML. The view model, the filters and the mode are set up in
        /// OnInitialized.
        /// </summary>
        public VendaItemListagem_Window()
        {
            InitializeComponent();
        }

        public void OnInitialized(object sender, RoutedEventArgs e)
        {
            // Selection mode is on when the last tab tag is a bool, or when the window has no tab
            // Uuid (opened as a plain dialog).
            Selecionando = (PantherTabs.Instancia.LastTag is bool) || Funcoes.IsNull(this.AbaUuid);

            // Normal mode shows divide, print and purchase order; selection mode shows select and
            // exit instead.
            BtnDividir.Visibility = !Selecionando ? Visibility.Visible : Visibility.Collapsed;
            BtnImprimir.Visibility = !Selecionando ? Visibility.Visible : Visibility.Collapsed;
            BtnSelecionar.Visibility = Selecionando ? Visibility.Visible : Visibility.Collapsed;
            BtnPedidoCompra.Visibility = !Selecionando ? Visibility.Visible : Visibility.Collapsed;
            BtnSair.Visibility = Selecionando ? Visibility.Visible : Visibility.Collapsed;

            // Both extra filter panels start collapsed. BtnMaisMenosFiltros_Click toggles them
            // together with the icon and label set here.
            PanelMaisFiltros1.Visibility = Visibility.Collapsed;
            PanelMaisFiltros2.Visibility = Visibility.Collapsed;
            ImageMaisMenosFiltros.Kind = PackIconKind.NavigateNextOutline;
            TextMaisMenosFiltros.Text = "Mais Filtros";

            //formcomandos
            this.DataContext = new VendaItem_ViewModel();
            (DataContext as VendaItem_ViewModel).AntesExecutarComando += AntesExecutarComando;
            (DataContext as VendaItem_ViewModel).DepoisExecutarComando += DepoisExecutarComando;
            (DataContext as VendaItem_ViewModel).FiltoEncomendaIgnorada = false;

            // Normal mode: a sold item in LastTag, or a supplier or delivery list in LastTag2,
            // presets the filters.
            if (!_IsFromDevolucao)
            {
                #region TRAZER POR PAREMTRO
                // A VendaItem handed over as LastTag (GradeEntregasPendentes_MouseDoubleClick does
                // this) filters by its sale and product and runs the search at once.
                if (PantherTabs.Instancia.LastTag is Lorlaren.Core.Model.VendaItem)
                {
                    VendaItem item = (VendaItem)PantherTabs.Instancia.LastTag;
                    (DataContext as VendaItem_ViewModel).FiltroVenda = item.Venda;
                    (DataContext as VendaItem_ViewModel).FiltroProduto = item.Produto;
                    (DataContext as VendaItem_ViewModel).PesquisarCommand.Execute(null);
                }
                // A Pessoa in LastTag2 becomes the supplier filter.
                if (PantherTabs.Instancia.LastTag2 is Pessoa)
                {
                    (DataContext as VendaItem_ViewModel).FiltroFornecedor = (Pessoa)PantherTabs.Instancia.LastTag2;
                    // Index 2 means the search sets encomenda true and encomenda pendente true.
                    // After the search it removes purchased encomendas and items that have a
                    // deposit.
                    CmbEncomenda.SelectedIndex = 2;
                }
                else if(PantherTabs.Instancia.LastTag2 is RomaneioEntrega )
                {
                    // A delivery list in LastTag2 asks for items with pending delivery in its
                    // company. It clears the encomenda filter to null and ignores items already on
                    // a pending list.
                    var romaneio = PantherTabs.Instancia.LastTag2 as RomaneioEntrega;
                    (DataContext as VendaItem_ViewModel).FiltroEntregaPendente = true;
                    (DataContext as VendaItem_ViewModel).FiltroEmpresa = romaneio.IdEmpresa;
                    (DataContext as VendaItem_ViewModel).FiltoEncomendaIgnorada = null;
                    (DataContext as VendaItem_ViewModel).FiltoIgnorarRomaneioPendente = true;
                    // With index 9 the search sets FiltroEntregaPendente true and
                    // FiltroEncomendaPendente false; FiltroEncomenda stays null.
                    CmbEncomenda.SelectedIndex = 9;
                }
                #endregion
            }
            else
            {
                // Return mode: the encomenda combo is hidden. The search is fixed to active sales
                // of the session company.
                CmbEncomenda.Visibility = Visibility.Collapsed;

                // A Pessoa passed as LastTag becomes the client filter.
                if (PantherTabs.Instancia.LastTag is Lorlaren.Core.Model.Pessoa)
                {
                    (DataContext as VendaItem_ViewModel).FiltroCliente = (Pessoa)PantherTabs.Instancia.LastTag;
                    // Index 0 gives null for the encomenda, encomenda pendente and nota fiscal
                    // pendente filters at search time.
                    CmbEncomenda.SelectedIndex = 0;
                }

                (DataContext as VendaItem_ViewModel).FiltroTipoVenda = TipoVenda.Venda;
                (DataContext as VendaItem_ViewModel).FiltroIsAtivo = true;
                (DataContext as VendaItem_ViewModel).FiltroEmpresa = Sessao.Current.Acesso.Empresa.Id;

                // These controls are locked so the user cannot widen the return search to canceled
                // sales, another company or another client.
                ChbSomenteNaoCancelados.IsEnabled = false;
                CmbEmpresa.IsEnabled = false;
                TxtCliente.IsEnabled = false;
                BtnCliente.IsEnabled = false;
            }
            // For the user with Id 1 the pending-list exclusion is turned off. This overrides the
            // true set above for a delivery list tag.
            if (Sessao.Current.Acesso.Usuario.Id == 1)
            {
                (DataContext as VendaItem_ViewModel).FiltoIgnorarRomaneioPendente = false;
            }
            //FILTROS ESTILO EXCEL
            _Filter = DataGridFilter.GetFilter(GradeItens);
            // Fires whenever the column filters change.
            _Filter.FilterChanged += _Filter_FilterChanged;


        }
        /// <summary>
        /// Writes a line to the console when the filters leave no rows; it changes no state.
        /// </summary>
        private void _Filter_FilterChanged(object sender, EventArgs e)
        {
            if (GradeItens.Items.Count == 0)
            {
                Console.WriteLine("teste");
            }
        }
        /// <summary>
        /// Window shortcuts: F7 saves, F8 divides, F6 selects and Escape exits. Each one works only
        /// while its button is visible and enabled.
        /// </summary>
        public void PantherPreviewKeyDown(object sender, KeyEventArgs e)
        {
            VendaItem_ViewModel contexto = (VendaItem_ViewModel)this.DataContext;

            // Marked handled up front and reset in the last branch, so only keys that matched a
            // shortcut are swallowed.
            e.Handled = true;

            if (e.Key == Key.F7 && BtnAlterar.IsVisible && BtnAlterar.IsEnabled)
            {
                contexto.SalvarCommand.Execute(null);
            }
            else if (e.Key == Key.F8 && BtnDividir.IsVisible && BtnDividir.IsEnabled)
            {
                // Reuses the button handler, passing the key event as its routed event argument.
                Button_Click(this.BtnDividir, e);
            }
            else if (e.Key == Key.F6 && BtnSelecionar.IsVisible && BtnSelecionar.IsEnabled)
            {
                Button_Click(this.BtnSelecionar, e);
            }
            else if (e.Key == Key.Escape && BtnSair.IsVisible && BtnSair.IsEnabled)
            {
                Button_Click(this.BtnSair, e);
            }
            else
            {
                e.Handled = false;
            }
        }
        public void AoFecharUmaAba(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Null or empty when the window was opened as a dialog. Selecting or exiting then closes
        /// the window rather than a tab.
        /// </summary>
        public string AbaUuid { get; set; }
        public List<string> AbasAguardando { get; set; }

        /// <summary>
        /// Set once in OnInitialized and used there to choose which buttons are shown.
        /// </summary>
        public bool Selecionando { get; set; }


        #region COMANDOS

        /// <summary>
        /// Runs before every view model command. It fills the view model from the UI, can cancel
        /// through ComandoCancelado, and throws ArgumentException when save or unlink has no
        /// selected item.
        /// </summary>
        private void AntesExecutarComando(object sender, EventArgs e)
        {
            VendaItem_ViewModel contexto = (sender as VendaItem_ViewModel);

            // Invoke blocks until the UI thread has run the delegate, so the copied row is in
            // place before the checks below. The row is copied through the VendaItem constructor
            // rather than shared.
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(delegate ()
            {
                if (GradeItens.SelectedItem != null)
                {
                    contexto.VendaItemSelecionado = new VendaItem((VendaItem)(GradeItens.SelectedItem as ClasseSource).Content);
                }

            }));

            // Save: the selected item is reloaded with a full load, and its sale is loaded by
            // company and Id with a grid load. The stock dialog then opens with that data.
            if (contexto.ComandoExecutado == contexto.SalvarCommand)
            {
                if (contexto.VendaItemSelecionado == null || contexto.VendaItemSelecionado.Id == 0)
                {
                    throw new ArgumentException("Selecione um item para continuar");
                }
                using (Conexao conexao = new Conexao())
                {
                    contexto.VendaItemSelecionado = new VendaItemDal(conexao).Carregar(contexto.VendaItemSelecionado.Id, CargaBusca.Completa);
                    contexto.VendaItemSelecionado.Venda = new VendaDal(conexao).Carregar(contexto.VendaItemSelecionado.Venda.IdEmpresa, contexto.VendaItemSelecionado.Venda.Id, CargaBusca.Grade);
                }
                // The stock dialog is shown on the UI thread. A null Tag after it closes means the
                // user gave up, which cancels the command.
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(delegate ()
                {
                    EstoqueProdutoListagem_Window Alterar = new EstoqueProdutoListagem_Window();
                    Alterar.Title = string.Format("{0} - {1}", contexto.VendaItemSelecionado.Produto.Id, contexto.VendaItemSelecionado.Produto.Nome);
                    // For a paint item the dialog gets the base paint product instead of the sold
                    // product.
                    Alterar.Produto = contexto.VendaItemSelecionado.IsTinta ? contexto.VendaItemSelecionado.BaseTinta : contexto.VendaItemSelecionado.Produto;
                    Alterar.Venda = contexto.VendaItemSelecionado.Venda;
                    Alterar.VendaItem = contexto.VendaItemSelecionado;
                    Alterar.ShowDialog();
                    contexto.ComandoCancelado = Alterar.Tag == null;
                }));
                // The extra question is asked only when the dialog was confirmed, the view model
                // Tag is true and the item is not an encomenda. Answering No cancels the save.
                if (!contexto.ComandoCancelado && (bool?)contexto.Tag == true && !contexto.VendaItemSelecionado.Encomenda)
                {
                    contexto.ComandoCancelado = (LorlarenBox.Show("O produto já foi atendido por um pedido de compra. Deseja desatender o pedido?", "Desatender encomenda", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No);
                }
            }
            else if (contexto.ComandoExecutado == contexto.PesquisarCommand)
            {
                // The checked Ids are stored only when the grid already holds a
                // List<ClasseSource>; otherwise the previous array is kept.
                if (GradeItens.ItemsSource != null && GradeItens.ItemsSource is List<ClasseSource>)
                {
                    _Selecionados = (GradeItens.ItemsSource as List<ClasseSource>).Where(x => x.Checado).Select(x => (x.Content as VendaItem).Id).ToArray();
                }

                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(delegate ()
                {
                    // CmbEncomenda index to filters: 1–7 give encomenda true, 8 gives false, and
                    // any other index gives null. 2–6 give encomenda pendente true. 4 sets nota
                    // fiscal pendente true and 5 sets it false. For example, index 4 yields
                    // encomenda true, pendente true, NF pendente true and, through the rule below,
                    // entrega pendente true.
                    contexto.FiltroEncomenda = (new[] { 1, 2, 3, 4, 5, 6, 7 }.Contains(CmbEncomenda.SelectedIndex) ? true : (CmbEncomenda.SelectedIndex == 8) ? false : (bool?)null);
                    contexto.FiltroEncomendaPendente = (new[] { 2, 3, 4, 5, 6 }.Contains(CmbEncomenda.SelectedIndex) ? true : (bool?)null);
                    contexto.FiltroNotaFiscalPendente = (new[] { 4 }.Contains(CmbEncomenda.SelectedIndex) ? true : (new[] { 5 }.Contains(CmbEncomenda.SelectedIndex) ? false : (bool?)null));
                    //LOGICA PARA O FILTRO ENTREGAR PENDENTE - POR HORA APENAS QUANDO A ENCOMENDA ESTÁ PENDENTE
                    if (contexto.FiltroEncomendaPendente == true)
                    { contexto.FiltroEntregaPendente = true; }
                    else
                    { contexto.FiltroEntregaPendente = default; }

                    // Index 9 overrides the rule above: pending delivery true, pending encomenda
                    // false.
                    if (CmbEncomenda.SelectedIndex == 9)
                    {
                        contexto.FiltroEntregaPendente = true;
                        contexto.FiltroEncomendaPendente = false;
                    }
                }));
                // The selected Id is remembered for reselection, and the selection is cleared so
                // the search starts without one.
                VendaItemId = contexto.VendaItemSelecionado?.Id;
                contexto.VendaItemSelecionado = null;
            }
            else if (contexto.ComandoExecutado == contexto.DesatenderCommand)
            {
                // Unlinking needs a selected item with a nonzero Id.
                if (contexto.VendaItemSelecionado == null || contexto.VendaItemSelecionado.Id == 0)
                {
                    throw new ArgumentException("Selecione um item para continuar");
                }
                // The warning states that unlinking cannot be undone; answering No cancels the
                // command.
                contexto.ComandoCancelado = (LorlarenBox.Show("Este processo irá DESVINCULAR o(s) pedido(s) de compra deste (e somente deste) item vendido, tornando o produto PENDENTE de compra novamente." + Environment.NewLine + "O processo NÃO pode ser desfeito. Deseja continuar?", "Desvincular / Desatender", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.No);
            }
            else if (contexto.ComandoExecutado == contexto.AlterarIgnorarEncomendaCommand)
            {
                // The checked rows go to the view model Tag. When the grid source is not a
                // List<ClasseSource>, an empty list is used, so nothing is passed.
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(delegate ()
                {
                    contexto.Tag = ClasseSource.GetContent<VendaItem>((GradeItens.ItemsSource as List<ClasseSource> ?? new List<ClasseSource>()).Where(i => i.Checado));
                }));
            }
        }
        /// <summary>
        /// Runs after every command. A canceled command does nothing, and a failed one shows
        /// RespostaComando in a warning box.
        /// </summary>
        private void DepoisExecutarComando(object sender, EventArgs e)
        {
            VendaItem_ViewModel contexto = (sender as VendaItem_ViewModel);

            if (contexto.ComandoCancelado)
            {
                return;
            }

            if (!contexto.Sucesso)
            {
                LorlarenBox.Show(contexto.RespostaComando, "Ação não executada", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            if (contexto.ComandoExecutado == contexto.PesquisarCommand)
            {
                // IsBusy stays true while the grid is rebuilt. Because Invoke blocks, it is
                // cleared only after the rebind finishes.
                contexto.IsBusy = true;
                int idx = 0;
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(delegate ()
                {
                    // Filtering done after the search on the loaded list, by combo index. Index 2
                    // drops purchased encomendas and items with a deposit. Indexes 3, 4 and 5 keep
                    // only purchased encomendas without a deposit. Index 7 drops pending
                    // encomendas. Other indexes keep everything.
                    switch (CmbEncomenda.SelectedIndex)
                    {
                        case 2: //NORMAIS
                            contexto.VendaItens.RemoveAll(i => i.EncomendaComprada || i.Deposito?.Id > 0);
                            break;
                        case 3: //ENCOMENDAS
                            contexto.VendaItens.RemoveAll(i => !i.EncomendaComprada || i.Deposito?.Id > 0);
                            break;
                        case 4: //ENCOMENDAS EM ESTOQUE
                        case 5: // //ENCOMENDAS EM ESTOQUE NF PENDENTE
                            contexto.VendaItens.RemoveAll(i => !i.EncomendaComprada || i.Deposito?.Id > 0);
                            break;
                        case 7: //NORMAIS INCLUSIVE ENCOMENDA
                            contexto.VendaItens.RemoveAll(i => i.EncomendaPendente || false);
                            break;
                    }

                    // The items are wrapped as grid rows, and each row is checked again when its
                    // Id is in the array saved before the search.
                    List<ClasseSource> Source = ClasseSource.GetSource<VendaItem>(contexto.VendaItens, false);
                    if (_Selecionados != null)
                    { Source.ForEach(x => x.Checado = _Selecionados.Contains((x.Content as VendaItem).Id)); }
                    GradeItens.ItemsSource = Source;

                    // idx starts at 0. When an Id was remembered, FindIndex gives its position in
                    // VendaItens, or -1 if the item is gone, which leaves no row selected.
                    // Example: remembered Id 57 at position 3 selects row 3.
                    if (contexto.VendaItens.Any())
                    {
                        idx = 0;
                    }
                    if (VendaItemId != null && VendaItemId.Value > 0)
                        idx = contexto.VendaItens.FindIndex(v => v.Id == VendaItemId.Value);
                    GradeItens.SelectedIndex = idx;
                }));

                contexto.IsBusy = false;
            }
            else if (new[] { contexto.SalvarCommand,
                             contexto.DividirCommand,
                             contexto.DesatenderCommand,
                             contexto.AlterarIgnorarEncomendaCommand }.Contains(contexto.ComandoExecutado))
            {
                // After save, divide, unlink or the ignore toggle, the search runs again so the
                // grid shows the changed rows.
                contexto.PesquisarCommand.Execute(null);
            }
            else if (contexto.ComandoExecutado == contexto.PedidoCompraCommmand)
            {
                #region SE FOI GERADO ALGUM PEDIDO, ENTÃO ABRIR A TELA..
                // A tab with the new purchase order is offered only when the command produced an
                // order that has items.
                if (contexto.PedidoCompraSelecionado != null && contexto.PedidoCompraSelecionado.Itens.Any())
                {
                    Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(delegate ()
                    {
                        if (MessageBoxResult.Yes == LorlarenBox.Show("Pedido de compra gerado com sucesso. Deseja abrir?", "Pedido de compra gerado", MessageBoxButton.YesNo, MessageBoxImage.Question))
                        {
                            PantherTabs.Instancia.AbrirAba(typeof(CompraPedidoCadastro_Window), null, contexto.PedidoCompraSelecionado);
                        }
                    }));
                }
                #endregion
            }
        }

        #endregion COMANDOS

        #region EVENTOS

        /// <summary>
        /// Both panels flip together; the icon and label follow the state of the first panel.
        /// </summary>
        private void BtnMaisMenosFiltros_Click(object sender, RoutedEventArgs e)
        {
            PanelMaisFiltros1.Visibility = PanelMaisFiltros1.IsVisible ? Visibility.Collapsed : Visibility.Visible;
            PanelMaisFiltros2.Visibility = PanelMaisFiltros2.IsVisible ? Visibility.Collapsed : Visibility.Visible;
            ImageMaisMenosFiltros.Kind = PanelMaisFiltros1.IsVisible ? PackIconKind.ArrowDropDown : PackIconKind.NavigateNextOutline;
            TextMaisMenosFiltros.Text = PanelMaisFiltros1.IsVisible ? "Menos Filtros" : "Mais Filtros";
        }
        /// <summary>
        /// Header check box: applies its state to every item currently in GradeItens.Items.
        /// </summary>
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            foreach (object item in GradeItens.Items)
            {
                (item as ClasseSource).Checado = (sender as CheckBox).IsChecked.Value;
            }
        }

        /// <summary>
        /// The old selection is cleared first, so an empty selection leaves the view model with no
        /// item. A selected row is copied and its details are loaded.
        /// </summary>
        private void GradeItens_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            VendaItem_ViewModel contexto = (this.DataContext as VendaItem_ViewModel);
            contexto.VendaItemSelecionado = null;

            if (GradeItens.SelectedItem == null)
            {
                return;
            }
            contexto.VendaItemSelecionado = new VendaItem((VendaItem)(GradeItens.SelectedItem as ClasseSource).Content);

            CarregarDetalhes();
        }

        /// <summary>
        /// Opens the side panel and loads the details for the current row.
        /// </summary>
        private void GradeItens_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            PanelDetalhes.IsOpen = true;
            CarregarDetalhes();
        }
        /// <summary>
        /// async void, started from selection and double-click handlers. Queries run only while the
        /// side panel is open. In every case the finally clears IsBusy and refreshes the lots.
        /// </summary>
        private async void CarregarDetalhes()
        {
            Console.WriteLine("CarregarDetalhes()");
            VendaItem_ViewModel contexto = this.DataContext as VendaItem_ViewModel;
            if (contexto.VendaItemSelecionado == null)
            {
                return;
            }
            try
            {
                contexto.IsBusy = true;
                if (PanelDetalhes.IsOpen)
                {
                    // The grids are cleared first, so stale rows from the previous item are not
                    // shown while the new data loads.
                    GradeEntregasPendentes.ItemsSource = null;
                    GradePedidoCompra.ItemsSource = null;
                    // The two permissions decide both whether the history tabs are shown and
                    // whether their queries run at all.
                    bool permitevenda = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivProdutoHistoricoVendas);
                    bool permitedevolucao = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivProdutoHistoricoDevolucao);
                    TabVendas.Visibility = (permitevenda ? Visibility.Visible : Visibility.Collapsed);
                    TabDevolucao.Visibility = (permitedevolucao ? Visibility.Visible : Visibility.Collapsed);
                    //Task.Run foi colocado para sincronizar as informações de pedido de compras/historico/lotes
                    List<VendaItem> entregas = null;
                    List<Venda> historicovenda = null;
                    List<DevolucaoItem> historicodevolucao = null;
                    List<CompraPedidoItem> compraspendentes = null;
                    // The lists load on the worker thread; the grids are then filled by an action
                    // queued on the dispatcher at Background priority. The await can resume, and
                    // the finally can run, before the grids are filled.
                    await Task.Run(() =>
                    {
                        // Worker-thread queries for the selected product: pending deliveries with
                        // a grid load, unattended purchase order items, and, when permitted, sales
                        // and returns.
                        Produto produto = contexto.VendaItemSelecionado.Produto;
                        using (Conexao conexao = new Conexao())
                        {
                            entregas = new VendaItemDal(conexao).Listar(produto: produto, entregaPendente: true, carga: CargaBusca.Grade);
                            compraspendentes = new CompraPedidoItemDal(conexao).Listar(produto: produto, isAtendido: false);
                            // Each sold item becomes a Venda whose Total is the item total, not
                            // the sale total, so the history shows one line per sold item.
                            if (permitevenda)
                                historicovenda = new VendaItemDal(conexao).Listar(produto: produto, carga: CargaBusca.Grade).Select(item => new Venda() { Id = item.Venda.Id, DataHora = item.Venda.DataHora, Cliente = item.Venda.Cliente, Total = item.Total, Status = item.Venda.Status }).ToList();
                            if (permitedevolucao)
                                historicodevolucao = new DevolucaoItemDal(conexao).Listar(produto: produto);
                        }
                        // Runs on the UI thread. It loads the product's deposits, picks a deposit
                        // row, fills the grids and shows the summed quantity still to deliver.
                        Action action = () =>
                        {
                            using (Conexao conexao = new Conexao())
                            {
                                GradeDeposito.ItemsSource = new EstoqueDal(conexao).ListarDepositos(contexto.VendaItemSelecionado.Produto);
                            }
                            // The first deposit with a positive quantity is selected, or else the
                            // first row. Example: quantities 0, 0, 5 select row 2; all zero select
                            // row 0.
                            if (GradeDeposito.Items.Count > 0)
                            {
                                int indexSelecionado = (GradeDeposito.ItemsSource as List<Estoque>).FindIndex(x => x.Quantidade > 0);

                                if (indexSelecionado != -1)
                                {
                                    GradeDeposito.SelectedItem = GradeDeposito.Items[indexSelecionado];
                                }
                                else
                                {
                                    GradeDeposito.SelectedItem = GradeDeposito.Items[0];
                                }
                            }

                            GradeEntregasPendentes.ItemsSource = entregas;
                            GradePedidoCompra.ItemsSource = compraspendentes;
                            if (permitevenda)
                                GradeVendas.ItemsSource = historicovenda.OrderByDescending(v => v.DataHora);
                            if (permitedevolucao)
                                GradeDevolucao.ItemsSource = historicodevolucao.OrderByDescending(d => d.Devolucao.DataHora);
                            // Sum of QuantidadeAtiva over the pending deliveries, with four
                            // decimals.
                            LblEntrega.Text = entregas.Sum(x => x.QuantidadeAtiva).ToString("N4");
                        };
                        Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, action);
                    });
                }
            }
            finally {
                // IsBusy is cleared before AtualizarLotes, because that method returns at once
                // while IsBusy is true.
                contexto.IsBusy = false;
                AtualizarLotes();
            }
        }
        /// <summary>
        /// Hides the lot section and clears its grid. Lots reappear only when a deposit row is
        /// selected, the product uses lots and the deposit holds a quantity. The product check runs
        /// on a worker thread; the grid work runs on the UI thread.
        /// </summary>
        private void AtualizarLotes()
        {
            VendaItem_ViewModel contexto = this.DataContext as VendaItem_ViewModel;
            if (contexto.IsBusy)
            {
                return;
            }
            // Rows 3 and 4 of GridEstoque hold the lot header and grid; a height of 0 hides them.
            GridEstoque.RowDefinitions[3].Height = new GridLength(0);
            GridEstoque.RowDefinitions[4].Height = new GridLength(0);
            GradeLotes.ItemsSource = null;

            if (GradeDeposito.ItemsSource == null)
            {
                return;
            }

            if (GradeDeposito.SelectedItem == null)
            {
                return;
            }
            //Task.Run foi colocado para sincronizar as informações de pedido de compras/historico/lotes
            _ = Task.Run(() =>
            {
                Estoque estoque = null;
                Produto produto;
                using (Conexao conexao = new Conexao())
                {
                    // Only PossuiLote is needed here, so the product is loaded with
                    // CargaBusca.Simples.
                    produto = new ProdutoDal(conexao).Carregar(contexto.VendaItemSelecionado.Produto.Id, CargaBusca.Simples);
                }
                // Products without lots keep the section hidden.
                if (!produto.PossuiLote)
                {
                    return;
                }

                // Back on the UI thread, because the selected deposit row is read and the grid is
                // written here.
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(delegate ()
                {
                    //LOTES E EXPIRAÇÃO
                    estoque = (Estoque)GradeDeposito.SelectedItem;
                    // A deposit with zero quantity keeps the lot rows hidden.
                    if (estoque.Quantidade == 0)
                    {
                        return;
                    }

                    // Header row sized to its content and the lot grid given the remaining space.
                    GridEstoque.RowDefinitions[3].Height = new GridLength(1, GridUnitType.Auto);
                    GridEstoque.RowDefinitions[4].Height = new GridLength(1, GridUnitType.Star);

                    using (Conexao conexao = new Conexao())
                    {
                        GradeLotes.ItemsSource = new EstoqueDal(conexao).ListarLotes(estoque.Produto, estoque.Deposito);
                    }
                }));
            });
        }

        /// <summary>
        /// Each change of deposit row reloads the lots for that deposit.
        /// </summary>
        private void GradeDeposito_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            AtualizarLotes();
        }

        /// <summary>
        /// Double-clicking a deposit row opens a stock adjustment preset with the session company
        /// and user, the product, and the row's deposit and lot. The details are reloaded when it
        /// closes.
        /// </summary>
        private void GradeDeposito_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            VendaItem_ViewModel contexto = (this.DataContext as VendaItem_ViewModel);
            if (contexto.VendaItemSelecionado == null)
            {
                return;
            }
            if ((sender as DataGrid).SelectedItem == null)
            {
                return;
            }
            EstoqueMovimentacao estoquemov = new EstoqueMovimentacao()
            {
                IdEmpresa = Sessao.Current.Acesso.Empresa.Id,
                Usuario = Sessao.Current.Acesso.Usuario,
                Produto = contexto.VendaItemSelecionado.Produto,
                Origem = "Acerto de Estoque",
                Deposito = ((sender as DataGrid).SelectedItem as Estoque).Deposito,
                Lote = ((sender as DataGrid).SelectedItem as Estoque).Lote
            };

            // The adjustment window reads its preset from LastTag, so it is set before the window
            // is created.
            PantherTabs.Instancia.LastTag = estoquemov;
            EstoqueMovimentacaoCadastro_Window janela = new EstoqueMovimentacaoCadastro_Window();
            janela.ShowDialog();
            CarregarDetalhes();
        }

        /// <summary>
        /// F3 opens the lookup tied to the box, Delete clears that box's filter, and Space on the
        /// grid toggles the selected row's check. Other keys pass through.
        /// </summary>
        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            VendaItem_ViewModel contexto = (VendaItem_ViewModel)this.DataContext;

            e.Handled = true;

            if (e.Key == Key.F3)
            {
                this.Button_Click(sender, e);
            }
            else if (e.Key == Key.Delete)
            {
                // For the company combo, its selected item is cleared as well as the filter.
                if (sender == TxtCliente) { contexto.FiltroCliente = null; }
                else if (sender == TxtProduto) { contexto.FiltroProduto = null; }
                else if (sender == TxtGrupoFornecedor) { contexto.FiltroGrupoFornecedor = null; }
                else if (sender == TxtGrupoProduto) { contexto.FiltroGrupoProduto = null; }
                else if (sender == TxtDepartamento) { contexto.FiltroDepartamento = null; }
                else if (sender == TxtMarca) { contexto.FiltroMarca = null; }
                else if (sender == TxtVenda) { contexto.FiltroVenda = null; }
                else if (sender == CmbEmpresa) { contexto.FiltroEmpresa = null; CmbEmpresa.SelectedItem = null; }
                else if (sender == CmbTipoVenda) { contexto.FiltroTipoVenda = null; }
                else if (sender == CmbStatusVenda) { contexto.FiltroStatusVenda = null; }
                else if (sender == TxtCidadecliente) { contexto.FiltroCidadeCliente = null; }
            }
            else if (e.Key == Key.Space
                     && sender == GradeItens
                     && GradeItens.SelectedItem != null
                     && GradeItens.SelectedItem is ClasseSource)
            {
                ((ClasseSource)GradeItens.SelectedItem).Checado = !((ClasseSource)GradeItens.SelectedItem).Checado;
            }
            else
            {
                e.Handled = false;
            }
        }

        /// <summary>
        /// Ignored while the view model is busy. Otherwise the action is chosen by comparing the
        /// sender with each control.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            VendaItem_ViewModel contexto = (VendaItem_ViewModel)this.DataContext;
            if (contexto.IsBusy)
            {
                return;
            }

            // Each lookup opens a modal list. A non-null Tag is the chosen record; a null Tag
            // leaves the filter unchanged.
            if (sender == TxtCliente || sender == BtnCliente)
            {
                var janela = new PessoaListagem_Window { _TipoDePessoaBusca = PessoaListagem_Window.TipoDePessoaBusca.Cliente };
                (janela).ShowDialog();
                if ((janela.Tag) != null)
                {
                    contexto.FiltroCliente = (Pessoa)(janela).Tag;
                }
            }
            else if (sender == TxtProduto || sender == BtnProduto)
            {
                ProdutoListagem_Window Janela = new ProdutoListagem_Window();
                Janela.ShowDialog();
                if (Janela.Tag != null)
                {
                    contexto.FiltroProduto = (Produto)Janela.Tag;
                }
            }
            else if (sender == TxtFornecedorId || sender == BtnFornecedor)
            {
                // The supplier list opens already searching the text typed in TxtFornecedorId.
                var janela = new PessoaListagem_Window { _TipoDePessoaBusca = PessoaListagem_Window.TipoDePessoaBusca.Fornecedor, TextoPesquisa = TxtFornecedorId.Text };
                janela.ShowDialog();
                if (janela.Tag != null)
                {
                    contexto.FiltroFornecedor = (Pessoa)janela.Tag;
                }
            }
            else if (sender == TxtGrupoFornecedor || sender == BtnGrupoFornecedor)
            {
                GrupoPessoaListagem_Window Janela = new GrupoPessoaListagem_Window();
                Janela.ShowDialog();
                if (Janela.Tag != null)
                {
                    contexto.FiltroGrupoFornecedor = (GrupoPessoa)Janela.Tag;
                }
            }
            else if (sender == TxtGrupoProduto || sender == BtnGrupoProduto)
            {
                GrupoProdutoListagem_Window Janela = new GrupoProdutoListagem_Window();
                Janela.ShowDialog();
                if (Janela.Tag != null)
                {
                    contexto.FiltroGrupoProduto = (GrupoProduto)Janela.Tag;
                }
            }
            else if (sender == TxtDepartamento || sender == BtnDepartamento)
            {
                DepartamentoListagem_Window Janela = new DepartamentoListagem_Window();
                Janela.ShowDialog();
                if (Janela.Tag != null)
                {
                    contexto.FiltroDepartamento = (Departamento)Janela.Tag;
                }
            }
            else if (sender == TxtMarca || sender == BtnMarca)
            {
                MarcaListagem_Window Janela = new MarcaListagem_Window();
                Janela.ShowDialog();
                if (Janela.Tag != null)
                {
                    contexto.FiltroMarca = (Marca)Janela.Tag;
                }
            }
            else if (sender == TxtVenda || sender == BtnVenda)
            {
                VendaListagem_Window janela = new VendaListagem_Window();
                janela.ShowDialog();
                if (janela.Tag != null)
                {
                    contexto.FiltroVenda = (Venda)janela.Tag;
                }
            }
            else if (sender == TxtCidadecliente || sender == BtnCidadeCliente)
            {
                CidadeListagem_Window janela = new CidadeListagem_Window();
                janela.ShowDialog();
                if (janela.Tag != null)
                {
                    contexto.FiltroCidadeCliente = (Cidade)janela.Tag;
                }
            }
            else if (new[] { BtnImprimir, BtnSelecionar, BtnPedidoCompra }.Contains(sender))
            {
                // Checked rows, taken in the grid's display order and unwrapped to sold items. All
                // three buttons need at least one.
                List<VendaItem> itens = ClasseSource.GetContent<VendaItem>(FuncoesDesktop.GetItemsOrdenados<ClasseSource>(GradeItens.Items).Where(i => i.Checado));

                if (!itens.Any())
                {
                    LorlarenBox.Show("Nenhum registro selecionado", "", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }
                if (sender == BtnImprimir)
                {
                    // Print: the report action comes from the user. Nenhuma aborts, PDF export
                    // aborts when no file path is chosen, and email gets a new PDF path.
                    AcaoRelatorio acao = FuncoesDesktop.GetAcaoRelatorio();
                    if (acao == AcaoRelatorio.Nenhuma)
                    {
                        return;
                    }

                    using (VendaItemRpt rpt = new VendaItemRpt())
                    {
                        rpt.Acao = acao;
                        rpt.SetarParametro("Titulo", "Listagem de Itens Vendidos");
                        rpt.SetarParametro("Filtros", "Registros selecionados manualmente");
                        if (acao == AcaoRelatorio.ExportarPdf)
                        { rpt.PathExportar = FuncoesDesktop.SalvarArquivo("PDF"); if (Funcoes.IsNull(rpt.PathExportar)) return; }
                        else if (acao == AcaoRelatorio.EnviarEmail)
                        { rpt.PathExportar = FuncoesDesktop.GetNovoPathPdfEmail("Itens Venddos"); }

                        rpt.ImprimirListagemA4(itens);

                        // After printing, preview opens the prepared file in a viewer tab, and
                        // email opens a mail tab with the exported file attached.
                        if (rpt.Acao == AcaoRelatorio.Visualizar)
                        {
                            PantherTabs.Instancia.AbrirAba(typeof(VisualizadorRelatorio_Window), "Itens Vendidos - Relatório", rpt.PathPrepared);
                        }
                        else if (acao == AcaoRelatorio.EnviarEmail)
                        {
                            Email_Window.AtributosEnvioEmail atributos = new Email_Window.AtributosEnvioEmail
                            {
                                Assunto = $"[{Sessao.Current.Acesso.Empresa.NomeFantasia}] Itens Vendidos",
                                Anexos = new List<string> { rpt.PathExportar }
                            };

                            PantherTabs.Instancia.AbrirAba(typeof(Email_Window), "Enviar Email - Itens Vendidos", atributos);
                        }
                    }
                }
                else if (sender == BtnSelecionar)
                {
                    // The checked items are handed back through both LastTag and Tag before the
                    // window or tab closes.
                    PantherTabs.Instancia.LastTag = itens;
                    this.Tag = itens;
                    if (Funcoes.IsNull(this.AbaUuid))
                    { this.Close(); }
                    else
                    { PantherTabs.Instancia.FecharAba(this.AbaUuid); }
                }
                else if (sender == BtnPedidoCompra)
                {
                    #region SELECIONAR O FORNECEDOR
                    // A purchase order needs a supplier; closing the list without one aborts.
                    var janela = new PessoaListagem_Window { _TipoDePessoaBusca = PessoaListagem_Window.TipoDePessoaBusca.Fornecedor };
                    (janela).ShowDialog();
                    if ((janela.Tag) == null)
                    {
                        return;
                    }
                    Pessoa fornecedor = (Pessoa)(janela).Tag;
                    #endregion

                    (contexto.PedidoCompraCommmand as CommandHandler).Execute(fornecedor, itens);
                }
            }
            else if (sender == BtnDividir)
            {
                // Divide: the input must parse as a decimal in the current culture and be greater
                // than zero. Example: "2,5" in a culture that uses a comma gives 2.5 for the new
                // item; "0" or text aborts.
                string input = LorlarenInputBox.Show("Infome a quantidade do novo item", "Dividir item vendido", MessageBoxImage.Asterisk, "0,0000", false, false);

                if (!decimal.TryParse(input, out decimal result))
                {
                    return;
                }
                if (result <= 0)
                {
                    return;
                }

                contexto.DividirCommand.Execute(result);
            }
            else if (sender == BtnSair)
            {
                // Exiting clears LastTag and Tag, so the caller sees that nothing was selected.
                PantherTabs.Instancia.LastTag = null;
                this.Tag = null;
                if (Funcoes.IsNull(this.AbaUuid))
                { this.Close(); }
                else
                { PantherTabs.Instancia.FecharAba(this.AbaUuid); }
            }
            else if (sender == this.MenuSelecionarPedido || sender == MenuDeselecionarPedido)
            {
                // Checks or unchecks every row of the same sale as the selected row, matched by
                // sale Id and company.
                if (GradeItens.ItemsSource != null)
                {
                    (GradeItens.ItemsSource as List<ClasseSource>).Where(i => (i.Content as VendaItem).Venda.Id == (((GradeItens.SelectedItem as ClasseSource).Content) as VendaItem).Venda.Id && (i.Content as VendaItem).Venda.IdEmpresa == (((GradeItens.SelectedItem as ClasseSource).Content) as VendaItem).Venda.IdEmpresa).ToList().ForEach(i => i.Checado = (sender == MenuSelecionarPedido ? true : false));
                }
            }
            else if (sender == this.MenuSelecionarCliente || sender == MenuDeselecionarCliente)
            {
                // Checks or unchecks every row whose sale has the same client as the selected row.
                if (GradeItens.ItemsSource != null)
                {
                    (GradeItens.ItemsSource as List<ClasseSource>).Where(i => (i.Content as VendaItem).Venda.Cliente.Id == (((GradeItens.SelectedItem as ClasseSource).Content) as VendaItem).Venda.Cliente.Id).ToList().ForEach(i => i.Checado = (sender == MenuSelecionarCliente ? true : false));
                }
            }
            else if (sender == this.BtnLimparFiltros)
            {
                // Clears only the column filters; the view model filters are left as they are.
                _Filter.Clear();
            }
        }

        /// <summary>
        /// Resolves the typed supplier. All-digit text is tried as an Id first; if nothing is
        /// found, a digit count of 11 or 14 is tried as a document number. Still nothing opens the
        /// supplier list seeded with the text, and empty text clears the filter.
        /// </summary>
        private void TxtFornecedorId_LostFocus(object sender, RoutedEventArgs e)
        {
            VendaItem_ViewModel contexto = (this.DataContext as VendaItem_ViewModel);
            if (contexto.IsBusy)
            {
                return;
            }
            Pessoa pessoa = null;

            if (!Funcoes.IsNull(TxtFornecedorId.Text))
            {
                using (Conexao conexao = new Conexao())
                {
                    // True only when the trimmed text is all digits. "123" loads Id 123, while
                    // text with punctuation skips the Id lookup.
                    if (Funcoes.OnlyNumber(TxtFornecedorId.Text, false, false) == TxtFornecedorId.Text.Trim())
                    {
                        pessoa = new PessoaDal(conexao).Carregar(Funcoes.StrToLongDef(TxtFornecedorId.Text, 0), CargaBusca.Simples);
                    }
                    string numerogeral = Funcoes.OnlyNumber(TxtFornecedorId.Text, false, false);
                    if (pessoa == null)
                    {
                        if (numerogeral.Length == 11 || numerogeral.Length == 14)
                        {
                            pessoa = new PessoaDal(conexao).Carregar(numerogeral, CargaBusca.Simples);
                        }
                    }
                }

                if (pessoa == null)
                {
                    this.Button_Click(sender, e);
                    return;
                }
                contexto.FiltroFornecedor = pessoa;
            }
            else
            {
                contexto.FiltroFornecedor = null;
            }
        }

        /// <summary>
        /// Needs a selected row and permission to change items outside the sale. A new listing tab
        /// then opens with that item as LastTag, filtered by its sale and product.
        /// </summary>
        private void GradeEntregasPendentes_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (GradeEntregasPendentes.SelectedItem == null)
            {
                return;
            }
            if (!Sessao.Current.PermiteAcesso(NivelAcessoBll.NivVendaItemAlterarItemForaDaVenda))
            {
                return;
            }
            PantherTabs.Instancia.AbrirAba(typeof(VendaItemListagem_Window), null, (VendaItem)GradeEntregasPendentes.SelectedItem);
        }

        #endregion EVENTOS
    }
}
