/*
 * Lets the user choose the warehouse (deposit), and for lot-controlled products the lot, that a
 * sale quantity is taken from. The caller sets Venda, VendaItem, Produto and Quantidade before
 * OnInitialized runs, because that handler uses them to pick the visible controls, build a
 * VendaItem_ViewModel and start the deposit listing. DepoisExecutarComando runs after each
 * view-model command: it returns the item's own reservation to the listed stock, drops empty rows
 * and preselects one. Changing the deposit row starts the lot listing. Results come back through
 * Tag (the edited VendaItem, or null when the user leaves) and the Deposito and Lote properties.
 */
using MahApps.Metro.Controls;
using Lorlaren.UI.Desktop.Shared;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Lorlaren.UI.Desktop.Window
{
    /// <summary>
    /// Lógica interna para EstoqueProdutoListagem_Window.xaml
    /// </summary>
    public partial class EstoqueProdutoListagem_Window : MetroWindow
    {
        public EstoqueProdutoListagem_Window()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Sale or quote that owns the item; its IsVenda and IsOrcamento flags decide which buttons
        /// appear, and it may be null.
        /// </summary>
        public Core.Model.Venda Venda { get; set; }
        /// <summary>
        /// When null, the window only picks a location for Quantidade through BtnSelecionar2; when
        /// set, the item itself is edited.
        /// </summary>
        public Core.Model.VendaItem VendaItem { get; set; }
        public Core.Model.Produto Produto { get; set; }
        /// <summary>
        /// Requested amount used when VendaItem is null, both for the balance check and for
        /// choosing the preferred lot.
        /// </summary>
        public decimal Quantidade { get; set; }
        /// <summary>
        /// Results of a selection, readable by the caller after Close; only the two select handlers
        /// write them.
        /// </summary>
        public Core.Model.Deposito Deposito { get; private set; }
        public string Lote { get; private set; }
        private void OnInitialized(object sender, RoutedEventArgs e)
        {
            // The stock grid and refresh button show with no item, or when Venda is a sale; an
            // item inside a quote sees only its fields and Confirmar.
            BtnAtualizar.Visibility = VendaItem == null || (Venda != null && Venda.IsVenda) ? Visibility.Visible : Visibility.Collapsed;
            GradeEstoque.Visibility = VendaItem == null || (Venda != null && Venda.IsVenda) ? Visibility.Visible : Visibility.Collapsed;
            // Shown only for an item already saved; a null VendaItem makes the lifted comparison
            // false, so the field stays collapsed.
            LblQuantidade.Visibility = VendaItem?.Id > 0 ? Visibility.Visible : Visibility.Collapsed;
            TxtQuantidade.Visibility = VendaItem?.Id > 0 ? Visibility.Visible : Visibility.Collapsed;
            BtnFabrica.Visibility = VendaItem != null && Venda != null && Venda.IsVenda ? Visibility.Visible : Visibility.Collapsed;
            BtnSelecionar.Visibility = VendaItem != null && Venda != null && Venda.IsVenda ? Visibility.Visible : Visibility.Collapsed;
            // Visible only with no item, while BtnSelecionar needs one, so the two never show
            // together and F6 can serve both.
            BtnSelecionar2.Visibility = VendaItem == null ? Visibility.Visible : Visibility.Collapsed;
            GradeVendaItem.Visibility = VendaItem != null ? Visibility.Visible : Visibility.Collapsed;
            BtnConfirmar.Visibility = VendaItem != null && Venda != null && Venda.IsOrcamento ? Visibility.Visible : Visibility.Collapsed;

            // Shrinks the window to 240 when the stock grid is not visible.
            if (!GradeEstoque.IsVisible)
            {
                Height = 240;
            }

            FuncoesDesktop.CenterWindowOnScreen(this);
            var contexto = new ViewModel.VendaItem_ViewModel();
            contexto.ProdutoSelecionado = Produto;
            // Subscribed before the first Execute so the initial deposit listing also reaches
            // DepoisExecutarComando.
            contexto.DepoisExecutarComando += DepoisExecutarComando;
            DataContext = contexto;
            contexto.ListarEstoqueDepositoCommand.Execute(null);
        }
        /// <summary>
        /// Adjusts the view model's freshly listed stock, then refreshes the grids on the
        /// dispatcher; which list is adjusted depends on ComandoExecutado.
        /// </summary>
        private void DepoisExecutarComando(object sender, EventArgs e)
        {
            try
            {
                var contexto = sender as ViewModel.VendaItem_ViewModel;
                if (contexto.ComandoCancelado)
                    return;
                Core.Model.VendaItem reservaItem = null;
                // Reloads the saved item to get its stored deposit, lot and pending delivery
                // balance; unsaved items (Id null or 0) skip this.
                if (VendaItem?.Id > 0)
                {
                    using (Core.Dal.Conexao conn = new Core.Dal.Conexao())
                        reservaItem = new Core.Dal.VendaItemDal(conn).Carregar(VendaItem.Id);
                }
                if (contexto.ComandoExecutado == contexto.ListarEstoqueDepositoCommand)
                {
                    // Gives the item's own reservation back to its deposit so it can be chosen
                    // again, e.g. Reservado 10 with 4 pending delivery becomes 6.
                    if (reservaItem?.Deposito?.Id > 0)
                    {
                        var estoque = contexto.EstoqueDeposito.Find(x => x.Deposito.Id == reservaItem.Deposito.Id);
                        if (estoque != null)
                            estoque.Reservado -= reservaItem.SaldoEntregaPendente;
                    }
                    // Keeps only rows with positive Saldo and selects the first; an empty result
                    // leaves DepositoSelecionado unchanged.
                    contexto.EstoqueDeposito = contexto.EstoqueDeposito.FindAll(x => x.Saldo > 0);
                    if (contexto.EstoqueDeposito.Any())
                        contexto.DepositoSelecionado = contexto.EstoqueDeposito.First();
                    // Grid refresh and field filling go through the application dispatcher at
                    // Background priority.
                    Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background,
                 new Action(() =>
                 {
                     GradeDeposito.Items.Refresh();
                     if (VendaItem != null)
                     {
                         TxtAmbiente.Text = VendaItem.Ambiente;
                         ChbRetirada.IsChecked = VendaItem.IsRetirada;
                         TxtObservacaoCompra.Text = VendaItem.ObservacaoCompra;
                         TxtObservacaoRomaneio.Text = VendaItem.ObservacaoEntrega;
                         // The pending delivery balance, not the full quantity, fills the quantity
                         // field, converted to double for the control.
                         TxtQuantidade.Value = (double)VendaItem.SaldoEntregaPendente;
                     }
                 }));
                }
                else if (contexto.ComandoExecutado == contexto.ListarEstoqueLoteCommand)
                {
                    if (contexto.EstoqueLote != null && contexto.EstoqueLote.Any())
                    {
                        if (reservaItem?.Deposito?.Id > 0)
                        {
                            // Same reservation give-back as for deposits, but the row must match
                            // both deposit and lot.
                            var estoque = contexto.EstoqueLote.Find(x => x.Deposito.Id == reservaItem.Deposito.Id && x.Lote == reservaItem.Lote);
                            if (estoque != null)
                                estoque.Reservado -= reservaItem.SaldoEntregaPendente;
                        }
                        contexto.EstoqueLote = contexto.EstoqueLote.FindAll(x => x.Saldo > 0);
                        // Lots whose Quantidade covers the need (the item's quantity, else
                        // Quantidade) sort by that quantity, the rest by 999999; needing 5 from
                        // lots of 3, 8 and 6 picks 6. If none covers, all keys tie and the stable
                        // OrderBy keeps the first lot.
                        if (contexto.EstoqueLote.Any())
                            contexto.LoteSelecionado = contexto.EstoqueLote.OrderBy(x => x.Quantidade >= (VendaItem?.Quantidade ?? Quantidade) ? x.Quantidade : 999999).FirstOrDefault();
                    }
                    Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background,
                new Action(() =>
                {
                    GradeLote.Items.Refresh();
                }));
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged and shown as a warning; the lists keep whatever state they
                // reached.
                Lorlaren.Tools.Funcoes.GravarLog(ex);
                LorlarenMessageBox.LorlarenBox.Show(ex.Message, "Erro ao listar estoque", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }
        /// <summary>
        /// Shortcuts: F2 relists deposits, F4 factory order, F6 select, F7 confirm, Escape leave;
        /// each button shortcut works only while that button is visible.
        /// </summary>
        private void PantherPreviewKeyDown(object sender, KeyEventArgs e)
        {
            FuncoesDesktop.ExecuteSafe(() =>
            {
                if (e.Key == Key.F2)
                {
                    (DataContext as ViewModel.VendaItem_ViewModel).ListarEstoqueDepositoCommand.Execute(null);
                }
                else if (e.Key == Key.F4 && BtnFabrica.IsVisible)
                {
                    BtnFabrica_Click(this, e);
                }
                else if (e.Key == Key.F6 && BtnSelecionar.IsVisible)
                {
                    BtnSelecionar_Click(this, e);
                }
                else if (e.Key == Key.F6 && BtnSelecionar2.IsVisible)
                {
                    BtnSelecionar2_Click(this, e);
                }
                else if (e.Key == Key.F7 && BtnConfirmar.IsVisible)
                {
                    BtnConfirmar_Click(this, e);
                }
                else if (e.Key == Key.Escape)
                {
                    BtnSair_Click(this, e);
                }
            });
        }

        private void BtnSair_Click(object sender, RoutedEventArgs e)
        {
            // A null Tag tells the caller nothing was chosen.
            Tag = null;
            Close();
        }

        /// <summary>
        /// Checks the chosen deposit or lot against the item's QuantidadeAtiva, writes it onto
        /// VendaItem with the typed fields, and returns the item in Tag.
        /// </summary>
        private void BtnSelecionar_Click(object sender, RoutedEventArgs e)
        {
            var contexto = (ViewModel.VendaItem_ViewModel)DataContext;
            FuncoesDesktop.ExecuteSafe(() =>
            {
                // Products without lots are served from the deposit grid; products with lots from
                // the lot grid, which also fixes the deposit.
                if (!Produto.PossuiLote)
                {
                    if (contexto.DepositoSelecionado == null)
                    {
                        LorlarenMessageBox.LorlarenBox.Show("Depósito não selecionado", "Selecionar depósito", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }
                    if (contexto.DepositoSelecionado.Saldo < VendaItem.QuantidadeAtiva)
                    {
                        LorlarenMessageBox.LorlarenBox.Show("O saldo do depósito selecionado não é o suficiente para atender este item", "Selecionar depósito", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }
                    VendaItem.Deposito = contexto.DepositoSelecionado.Deposito;
                    // Non-lot products store an empty lot, not null.
                    VendaItem.Lote = string.Empty;
                }
                else if (Produto.PossuiLote)
                {
                    if (contexto.LoteSelecionado == null)
                    {
                        LorlarenMessageBox.LorlarenBox.Show("Nenhum lote selecionado", "Selecionar lote", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }
                    if (contexto.LoteSelecionado.Saldo < VendaItem.QuantidadeAtiva)
                    {
                        LorlarenMessageBox.LorlarenBox.Show("O saldo do lote selecionado não é o suficiente para atender este item", "Selecionar lote", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }
                    VendaItem.Deposito = contexto.LoteSelecionado.Deposito;
                    VendaItem.Lote = contexto.LoteSelecionado.Lote;
                }
                VendaItem.Ambiente = TxtAmbiente.Text;
                VendaItem.IsRetirada = ChbRetirada.IsChecked.Value;
                VendaItem.ObservacaoCompra = TxtObservacaoCompra.Text;
                VendaItem.ObservacaoEntrega = TxtObservacaoRomaneio.Text;
                // Served from stock, so any earlier factory-order flag is cleared.
                VendaItem.Encomenda = false;
                Deposito = VendaItem.Deposito;
                Lote = VendaItem.Lote;
                Tag = VendaItem;
                Close();
            });
        }

        /// <summary>
        /// Marks the item as a factory order with no deposit and an empty lot, keeps the typed
        /// fields and returns it in Tag; Deposito and Lote are not touched.
        /// </summary>
        private void BtnFabrica_Click(object sender, RoutedEventArgs e)
        {
            FuncoesDesktop.ExecuteSafe(() =>
            {
                VendaItem.Encomenda = true;
                VendaItem.Deposito = null;
                VendaItem.Lote = string.Empty;
                VendaItem.Ambiente = TxtAmbiente.Text;
                VendaItem.IsRetirada = ChbRetirada.IsChecked.Value;
                VendaItem.ObservacaoCompra = TxtObservacaoCompra.Text;
                VendaItem.ObservacaoEntrega = TxtObservacaoRomaneio.Text;
                Tag = VendaItem;
                Close();
            });
        }

        private void DataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A double-click selects only on the grid that matches the product's lot mode; the
            // other grid ignores it.
            if ((!Produto.PossuiLote && sender == GradeDeposito) || (Produto.PossuiLote && sender == GradeLote))
                BtnSelecionar_Click(sender, e);
        }

        private void BtnConfirmar_Click(object sender, RoutedEventArgs e)
        {
            // Confirming a quote item has the same effect as a factory order.
            BtnFabrica_Click(sender, e);
        }

        /// <summary>
        /// With no item to edit, validates the choice against Quantidade and fills only Deposito
        /// and Lote; Tag is not set.
        /// </summary>
        private void BtnSelecionar2_Click(object sender, RoutedEventArgs e)
        {
            var contexto = (ViewModel.VendaItem_ViewModel)DataContext;
            FuncoesDesktop.ExecuteSafe(() =>
            {
                if (!Produto.PossuiLote)
                {
                    if (contexto.DepositoSelecionado == null)
                    {
                        LorlarenMessageBox.LorlarenBox.Show("Depósito não selecionado", "Selecionar depósito", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }
                    if (contexto.DepositoSelecionado.Saldo < Quantidade)
                    {
                        LorlarenMessageBox.LorlarenBox.Show("O saldo do depósito selecionado não é o suficiente para atender este item", "Selecionar depósito", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }
                    Deposito = contexto.DepositoSelecionado.Deposito;
                    Lote = string.Empty;
                }
                else
                {
                    if (contexto.LoteSelecionado == null)
                    {
                        LorlarenMessageBox.LorlarenBox.Show("Nenhum lote selecionado", "Selecionar lote", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }
                    if (contexto.LoteSelecionado.Saldo < Quantidade)
                    {
                        LorlarenMessageBox.LorlarenBox.Show("O saldo do lote selecionado não é o suficiente para atender este item", "Selecionar lote", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }
                    Deposito = contexto.LoteSelecionado.Deposito;
                    Lote = contexto.LoteSelecionado.Lote;
                }
                Close();
            });
        }

        private void GradeDeposito_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var contexto = DataContext as ViewModel.VendaItem_ViewModel;
            FuncoesDesktop.ExecuteSafe(() =>
            {
                // Selecting a deposit row lists its lots, unless a view-model command is still
                // running.
                if (contexto.IsBusy)
                    return;
                contexto.ListarEstoqueLoteCommand.Execute(null);
            });
        }
    }
}
