/*
 * Code-behind for the purchase-order editing window. It builds a CompraPedido_ViewModel, turns
 * shortcuts and clicks into calls to its commands, and handles the model's before and after
 * command events with confirmation prompts, warnings and grid or total refreshes. Supplier,
 * product and order lookups run as modal dialogs that return the chosen value in their Tag. Item
 * editing, the sales-item list and the occurrence list open as separate PantherTabs tabs. For
 * those, the window stores the tab uuid in AbasAguardando and the pending action in its own Tag,
 * marks the model busy, and finishes the action in AoFecharUmaAba from
 * PantherTabs.Instancia.LastTag. Printing reloads the supplier's contacts, then previews, exports
 * or emails the order report.
 */
using MahApps.Metro.Controls;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Reports.ReportClass;
using Lorlaren.Tools;
using Lorlaren.UI.Desktop.Shared;
using Lorlaren.UI.ViewModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;

namespace Lorlaren.UI.Desktop.Window
{
    /// <summary>
    /// Interaction logic for CompraPedidoCadastro_Window.xaml
    /// </summary>
    public partial class CompraPedidoCadastro_Window : MetroWindow, IPantherWindow
    {
        #region Propriedades

        /// <summary>
        /// Uuid of the tab hosting this window; when a closing tab reports this uuid,
        /// AoFecharUmaAba unsubscribes from PantherTabs.
        /// </summary>
        public string AbaUuid { get; set; }
        /// <summary>
        /// Uuids of tabs this window opened and waits on. No list is created here, so it must be
        /// assigned before any other tab closes, since AoFecharUmaAba calls Contains on it for
        /// every other closed tab.
        /// </summary>
        public List<string> AbasAguardando { get; set; }


        #endregion Propriedades

        #region Construtores

        public CompraPedidoCadastro_Window()
        {
            InitializeComponent();
        }

        #endregion Construtores

        #region Eventos

        /// <summary>
        /// Builds the view model, wires its before and after events, and picks the starting state
        /// from PantherTabs.Instancia.LastTag. A CompraPedido with Id above 0 is reloaded by Id,
        /// one with Id 0 or less goes straight to editing, and anything else goes to
        /// InicializarCommand.
        /// </summary>
        public void OnInitialized(object sender, RoutedEventArgs e)
        {
            CompraPedido_ViewModel vm = new CompraPedido_ViewModel();
            // Attached before any command below executes, so the initial load also gets its
            // confirmation and result handling.
            vm.AntesExecutarComando += AntesExecutarComando;
            vm.DepoisExecutarComando += DepoisExecutarComando;

            // These menu items get the view model assigned directly instead of relying on
            // inheritance from the window's DataContext.
            MenuAlterar.DataContext = vm;
            MenuCancelar.DataContext = vm;
            MenuRemoverItensPendentes.DataContext = vm;
            MenuRemoverItensSemVenda.DataContext = vm;
            MenuRemoverItensVendaCadancelada.DataContext = vm;

            // The subscription is on the shared PantherTabs instance and is removed only in
            // AoFecharUmaAba, when this window's own tab closes.
            PantherTabs.Instancia.AoFecharUmaAba += AoFecharUmaAba;
            DataContext = vm;

            if (PantherTabs.Instancia.LastTag is CompraPedido)
            {
                var pedido = PantherTabs.Instancia.LastTag as CompraPedido;
                vm.PedidoSelecionado = pedido;
                // E.g. Id 1234 loads that saved order, while Id 0 marks an unsaved order that is
                // edited as it stands.
                if (pedido.Id > 0)
                {
                    vm.CarregarPedidoCommand.Execute(pedido.Id);
                }
                else
                {
                    vm.IniciarEdicaoCommand.Execute(null);
                }
            }
            else
            {
                // In this branch LastTag is not a CompraPedido, so the explicit cast passes only
                // when LastTag is null, and the command receives null.
                vm.InicializarCommand.Execute((CompraPedido)PantherTabs.Instancia.LastTag);
            }
        }

        /// <summary>
        /// Central shortcut handler. e.Handled starts true so a matched shortcut is swallowed, and
        /// it is reset to false at the end when nothing matched. The same key can mean different
        /// things by mode: F5 starts a new order when not editing and saves when editing. Every
        /// branch except F12 also requires the model not to be busy.
        /// </summary>
        public void PantherPreviewKeyDown(object sender, KeyEventArgs e)
        {
            CompraPedido_ViewModel vm = this.DataContext as CompraPedido_ViewModel;
            e.Handled = true;

            if (e.Key == Key.F5 && vm.IsNotEditando && vm.IsNotBusy)
            {
                BtnCadastrar_Click(sender, e);
                return;
            }

            if (e.Key == Key.F2 && vm.IsNotEditando && vm.IsNotBusy)
            {
                BtnCarregar_Click(sender, e);
                return;
            }

            if (e.Key == Key.F3 && vm.IsNotEditando && vm.IsNotBusy)
            {
                BtnPesquisar_Click(sender, e);
                return;
            }

            if (e.Key == Key.F5 && vm.IsEditando && vm.IsNotBusy)
            {
                vm.SalvarCommand.Execute(null);
                return;
            }

            // Escape is ignored while the observation child window is open, so pressing it there
            // does not cancel the order edit.
            if (e.Key == Key.Escape && vm.IsEditando && vm.IsNotBusy && !ChildObservacao.IsOpen)
            {
                vm.CancelarEdicaoCommand.Execute(null);
                return;
            }

            if (e.Key == Key.F8 && vm.IsEditando && vm.IsNotBusy)
            {
                BtnAdicionarItem_Click(sender, e);
                return;
            }

            if (e.Key == Key.F9 && vm.IsEditando && vm.IsNotBusy)
            {
                BtnEncomendas_Click(sender, e);
                return;
            }

            // WPF delivers F10 as Key.System with the real key in e.SystemKey, so it is tested
            // there instead of in e.Key.
            if (e.SystemKey == Key.F10 && vm.IsEditando && vm.IsNotBusy && vm.PedidoItemSelecionado != null)
            {
                vm.CalcularItemCommand.Execute(null);
                return;
            }

            // Tested on e.SystemKey, so this fires only when F12 arrives as a system key, such as
            // with Alt held. It refreshes the ListaUnidade data provider and drops the grid's
            // pending cell edit before redrawing the rows.
            if (e.SystemKey == Key.F12)
            {
                var odp = this.FindResource("ListaUnidade") as ObjectDataProvider;
                odp.Refresh();
                this.Gradeitens.CancelEdit();
                this.Gradeitens.Items.Refresh();
                return;
            }

            // Ctrl is read from Keyboard.Modifiers because the event's own key is only Delete.
            if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control && e.Key == Key.Delete && vm.IsEditando && vm.IsNotBusy && vm.PedidoItemSelecionado != null)
            {
                vm.RemoverItemCommand.Execute(null);
                return;
            }

            e.Handled = false;
        }

        /// <summary>
        /// Runs for every tab closed in the application. If the closing tab is this one, the
        /// handler unsubscribes and stops. Otherwise this.Tag, set by the button that opened the
        /// awaited tab, selects the pending action. Command objects are compared by reference, and
        /// item edits by the strings set in the click handlers. Each branch clears the IsBusy flag
        /// set when the tab opened and passes LastTag into the matching command.
        /// </summary>
        public void AoFecharUmaAba(object sender, EventArgs e)
        {
            if ((e as PantherEventArgs).Texto == AbaUuid)
            {
                PantherTabs.Instancia.AoFecharUmaAba -= AoFecharUmaAba;
                return;
            }
            CompraPedido_ViewModel vm = this.DataContext as CompraPedido_ViewModel;
            string uuid = (e as PantherEventArgs).Texto;


            // Closes of tabs not listed in AbasAguardando are ignored.
            if (AbasAguardando.Contains(uuid))
            {
                if (this.Tag == vm.AdicionarEncomendasCommand)
                {
                    vm.IsBusy = false;
                    // When LastTag is not a List<VendaItem>, the busy state is cleared and nothing
                    // is added.
                    if (PantherTabs.Instancia.LastTag is List<VendaItem>)
                    {
                        List<VendaItem> lst = PantherTabs.Instancia.LastTag as List<VendaItem>;
                        vm.AdicionarEncomendasCommand.Execute(lst);
                    }
                }
                else if (this.Tag == vm.AdicionarOcorrenciasCommand)
                {
                    vm.IsBusy = false;
                    if (PantherTabs.Instancia.LastTag is List<Ocorrencia>)
                    {
                        // AdicionarOcorrenciasCommand takes its input from vm.Tag instead of from
                        // a command parameter.
                        vm.Tag = PantherTabs.Instancia.LastTag as List<Ocorrencia>;
                        vm.AdicionarOcorrenciasCommand.Execute(null);
                    }
                }
                else if (this.Tag.ToString() == "AdicionarProdutoCommand")
                {
                    vm.IsBusy = false;
                    // A null LastTag leaves PedidoItemAlterando null, and the command is skipped.
                    vm.PedidoItemAlterando = (CompraPedidoItem)PantherTabs.Instancia.LastTag;
                    if (vm.PedidoItemAlterando != null)
                    {
                        vm.AdicionarProdutoCommand.Execute(null);

                    }
                }
                else if (this.Tag.ToString() == "AlterarProdutoCommand")
                {
                    vm.IsBusy = false;
                    vm.PedidoItemAlterando = (CompraPedidoItem)PantherTabs.Instancia.LastTag;
                    if (vm.PedidoItemAlterando != null)
                    {
                        vm.AlterarProdutoCommand.Execute(null);
                    }
                }
                // Cleared so the next awaited tab starts with no pending action.
                this.Tag = null;
            }//Fim se aguardando
        }

        /// <summary>
        /// Runs before each view-model command and sets vm.ComandoCancelado, mostly by asking the
        /// user; answering No sets it to true. Commands not listed here leave the flag untouched.
        /// </summary>
        private void AntesExecutarComando(object sender, EventArgs e)
        {
            CompraPedido_ViewModel vm = sender as CompraPedido_ViewModel;
            if (vm.ComandoExecutado == vm.RemoverItemCommand)
            {
                // With no selected item, nothing is asked and the flag keeps its current value.
                if (vm.PedidoItemSelecionado == null)
                {
                    return;
                }
                vm.ComandoCancelado = LorlarenMessageBox.LorlarenBox.Show("Deseja remover o item selecionado?", "Remover item", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No;
                return;
            }
            else if (vm.ComandoExecutado == vm.CancelarEdicaoCommand)
            {
                vm.ComandoCancelado = LorlarenMessageBox.LorlarenBox.Show("Deseja cancelar as alterações realizadas?", "Cancelar Alterações", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No;
                return;
            }
            else if (vm.ComandoExecutado == vm.CancelarPedidoCommand)
            {
                // Without a loaded order, the cancellation is refused without a prompt.
                if (vm.PedidoSelecionado == null)
                {
                    vm.ComandoCancelado = true;
                    return;
                }
                vm.ComandoCancelado = LorlarenMessageBox.LorlarenBox.Show("Deseja cancelar o pedido de compra? Esta operação NÃO pode ser desfeita.", "Cancelar Pedido", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No;
                return;
            }
            else if (vm.ComandoExecutado == vm.CalcularItemCommand)
            {
                // No prompt here: calculation is cancelled only when no item is selected.
                vm.ComandoCancelado = vm.PedidoItemSelecionado == null;
                return;
            }
            else if (vm.ComandoExecutado == vm.RemoverItensPendentesCommand)
            {
                vm.ComandoCancelado = LorlarenMessageBox.LorlarenBox.Show("Deseja remover todos itens não atendidos desse pedido? Esta operação NÃO pode ser desfeita.", "Remover itens não atendidos", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No;
                return;
            }
            else if (vm.ComandoExecutado == vm.RemoverItensSemVendaCommand)
            {
                vm.ComandoCancelado = LorlarenMessageBox.LorlarenBox.Show("Deseja remover todos itens não atendidos e sem venda desse pedido? Esta operação NÃO pode ser desfeita.", "Remover itens não atendidos e sem venda", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No;
                return;
            }
            else if (vm.ComandoExecutado == vm.RemoverItensVendaCanceladaCommand)
            {
                vm.ComandoCancelado = LorlarenMessageBox.LorlarenBox.Show("Deseja remover todos itens não atendidos e com venda cencelada desse pedido? Esta operação NÃO pode ser desfeita.", "Remover itens não atendidos e cancelados", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No;
                return;
            }
        }

        /// <summary>
        /// Runs after each command. A cancelled command gets no feedback. A failed one shows
        /// RespostaComando and stops. A successful one shows any AvisosComando warnings and then
        /// refreshes the view according to the command that ran.
        /// </summary>
        private void DepoisExecutarComando(object sender, EventArgs e)
        {
            CompraPedido_ViewModel vm = sender as CompraPedido_ViewModel;
            // verificar alertas!
            if (vm.ComandoCancelado)
            {
                return;
            }
            if (!vm.Sucesso)
            {
                LorlarenMessageBox.LorlarenBox.Show(vm.RespostaComando, "Ação não executada", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            else if (!vm.AvisosComando.IsNull())
            {
                LorlarenMessageBox.LorlarenBox.Show(vm.AvisosComando, "Avisos", MessageBoxButton.OK, MessageBoxImage.Warning);
            }

            if (vm.ComandoExecutado == vm.AdicionarProdutoCommand || vm.ComandoExecutado == vm.AlterarProdutoCommand || vm.ComandoExecutado == vm.AdicionarEncomendasCommand || vm.ComandoExecutado == vm.RemoverItemCommand || vm.ComandoExecutado == vm.Valor1Ou2Command)
            {
                // Invoke at Background priority lets work already queued at higher priority, such
                // as binding updates from the command, run before the grid filter and totals are
                // rebuilt.
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                {
                    FiltrarPendentes();
                    AtualizarTotais();
                }));
            }
            else if (new ICommand[] { vm.SalvarCommand, vm.RemoverItensPendentesCommand, vm.RemoverItensSemVendaCommand, vm.RemoverItensVendaCanceladaCommand }.Contains(vm.ComandoExecutado))
            {
                // Saving and the bulk removals change the stored order, so it is reloaded by Id
                // before the grid is filtered again.
                vm.CarregarPedidoCommand.Execute(vm.PedidoSelecionado?.Id);
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() => { FiltrarPendentes(); ; }));
            }
            else if (vm.ComandoExecutado == vm.GerarParcelasCommand)
            {
                // After installments are generated, only the installment grid is redrawn.
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() => { GradeFaturas.Items.Refresh(); }));
            }
            else if (vm.ComandoExecutado == vm.CarregarPedidoCommand)
            {
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                {
                    // Reset first because CarregarOcorrenciasPendentes leaves the label untouched
                    // when the order has no saved supplier, which would otherwise keep the
                    // previous order's count.
                    LblOcorrencias.Text = "0";
                    CarregarOcorrenciasPendentes();
                    FiltrarPendentes();
                }));
            }
        }

        /// <summary>
        /// Toggling the pending-only checkbox reapplies the grid filter.
        /// </summary>
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            FiltrarPendentes();
        }
        #endregion Eventos

        #region Métodos

        /// <summary>
        /// Shows in LblOcorrencias how many occurrences of the order's supplier still wait for a
        /// purchase.
        /// </summary>
        private void CarregarOcorrenciasPendentes()
        {
            CompraPedido_ViewModel vm = this.DataContext as CompraPedido_ViewModel;
            // Without a supplier, or with one whose Id is 0, the label keeps its current text.
            if (vm.PedidoSelecionado?.Fornecedor == null || vm.PedidoSelecionado.Fornecedor.Id == 0)
            {
                return;
            }
            using (var conexao = new Conexao())
            {
                // Lists all of the supplier's occurrences and counts the IsPendenteCompra ones in
                // memory; e.g. 5 listed with 2 pending shows 2.
                LblOcorrencias.Text = new OcorrenciaDal(conexao).Listar(fornecedor: vm.PedidoSelecionado.Fornecedor).Count(o => o.IsPendenteCompra).ToString();
            }
        }

        /// <summary>
        /// Points the item grid at either all order items or only those not yet attended, following
        /// ChbPendente.
        /// </summary>
        private void FiltrarPendentes()
        {
            CompraPedido_ViewModel vm = this.DataContext as CompraPedido_ViewModel;
            // With no order or no items, the grid source is left unchanged.
            if (vm.PedidoSelecionado == null || !vm.PedidoSelecionado.Itens.Any())
            {
                return;
            }
            if (ChbPendente.IsChecked.Value)
            {
                // The Where query is deferred, so it is evaluated again whenever the grid
                // re-enumerates its source, such as on Items.Refresh.
                Gradeitens.ItemsSource = vm.PedidoSelecionado.Itens.Where(i => !i.IsAtendido);
            }
            else
            {
                Gradeitens.ItemsSource = vm.PedidoSelecionado.Itens;
            }
            Gradeitens.Items.Refresh();
        }

        /// <summary>
        /// While editing, F3 in the supplier field opens the supplier search and other keys pass
        /// through. Outside editing, nothing is handled here.
        /// </summary>
        private void TxtFornecedorId_KeyDown(object sender, KeyEventArgs e)
        {
            CompraPedido_ViewModel vm = this.DataContext as CompraPedido_ViewModel;
            if (vm.IsNotEditando)
            {
                return;
            }
            e.Handled = true;
            if (e.Key == Key.F3)
            {
                if (sender == TxtFornecedorId)
                {
                    Button_Click(sender, e);
                }
            }
            else
            {
                e.Handled = false;
            }
        }

        /// <summary>
        /// The installment text goes to GerarParcelasCommand as typed, and parsing is left to the
        /// command. Text rejected by IsNull, editing being off, or a busy model stops it first.
        /// </summary>
        private void BtnGerarParcelas_Click(object sender, RoutedEventArgs e)
        {
            CompraPedido_ViewModel vm = this.DataContext as CompraPedido_ViewModel;
            if (vm.IsBusy || vm.IsNotEditando)
            {
                return;
            }
            if (TxtParcelas.Text.IsNull())
            {
                return;
            }
            vm.GerarParcelasCommand.Execute(TxtParcelas.Text);
        }

        /// <summary>
        /// Opens the modal supplier search seeded with the supplier field text. The dialog returns
        /// the chosen Pessoa in its Tag; with a null Tag the current supplier stays. The F3 key and
        /// the field's focus loss also call this method.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            CompraPedido_ViewModel vm = this.DataContext as CompraPedido_ViewModel;
            if (vm.IsNotEditando)
            {
                return;
            }
            if (sender == this.BtnFornecedor || sender == this.TxtFornecedorId)
            {
                PessoaListagem_Window pessoaWindow = new PessoaListagem_Window();
                pessoaWindow.TextoPesquisa = TxtFornecedorId.Text;
                pessoaWindow._TipoDePessoaBusca = PessoaListagem_Window.TipoDePessoaBusca.Fornecedor;
                pessoaWindow.ShowDialog();
                if (pessoaWindow.Tag != null)
                {
                    vm.PedidoSelecionado.Fornecedor = (Pessoa)pessoaWindow.Tag;
                    CarregarOcorrenciasPendentes();
                }
            }
        }

        /// <summary>
        /// Resolves the typed supplier when the field loses focus during editing. A match becomes
        /// the order's supplier and triggers an occurrence recount. A miss clears the supplier and
        /// opens the search dialog. Empty text only clears it.
        /// </summary>
        private void TxtFornecedorId_LostFocus(object sender, RoutedEventArgs e)
        {
            CompraPedido_ViewModel vm = this.DataContext as CompraPedido_ViewModel;
            if (vm.IsNotEditando)
            {
                return;
            }
            Pessoa busca = null;
            if (!TxtFornecedorId.Text.IsNull())
            {
                using (Conexao conn = new Conexao())
                {
                    // Equal only when the trimmed text holds nothing but digits. So "123" is tried
                    // as Id 123, while a document typed with dots or slashes skips the Id lookup.
                    if (TxtFornecedorId.Text.OnlyNumber(false, false) == TxtFornecedorId.Text.Trim())
                    {
                        busca = new PessoaDal(conn).Carregar(TxtFornecedorId.Text.StrToLongDef(0), CargaBusca.Simples);
                    }
                    string busca_cpfcnpj = TxtFornecedorId.Text.OnlyNumber(false, false);
                    if (busca == null)
                    {
                        // 11 and 14 are the digit counts of a CPF and a CNPJ; digits of any other
                        // length are not looked up as a document.
                        if (busca_cpfcnpj.Length == 11 || busca_cpfcnpj.Length == 14)
                        {
                            busca = new PessoaDal(conn).Carregar(busca_cpfcnpj, CargaBusca.Simples);
                        }
                    }
                }
                // The connection is already disposed here, before the search dialog may open.
                if (busca == null)
                {
                    vm.PedidoSelecionado.Fornecedor = null;
                    Button_Click(sender, e);
                }
                else
                {
                    vm.PedidoSelecionado.Fornecedor = busca;
                    CarregarOcorrenciasPendentes();
                }
            }
            else
            {
                vm.PedidoSelecionado.Fornecedor = null;
            }
        }

        /// <summary>
        /// Opens the product list in multi-select mode and hands its Tag to AdicionarProdutoCommand
        /// through vm.Tag; with a null Tag nothing is added.
        /// </summary>
        private void BtnAdicionarItem_Click(object sender, RoutedEventArgs e)
        {
            CompraPedido_ViewModel vm = this.DataContext as CompraPedido_ViewModel;
            if (vm.IsBusy)
            {
                return;
            }

            ProdutoListagem_Window window = new ProdutoListagem_Window();
            window.SelecionarVarios = true;
            window.ShowDialog();
            if (window.Tag != null)
            {
                vm.Tag = window.Tag;
                vm.AdicionarProdutoCommand.Execute(null);
            }
        }

        /// <summary>
        /// Opens the selected item in its own tab and waits. The string Tag routes that tab's close
        /// to AlterarProdutoCommand in AoFecharUmaAba, and IsBusy stays true until then. An item
        /// without a saved product is not opened, and a selected item is required.
        /// </summary>
        private void BtnAlterarItem_Click(object sender, RoutedEventArgs e)
        {
            CompraPedido_ViewModel vm = this.DataContext as CompraPedido_ViewModel;

            if (vm.PedidoItemSelecionado.Produto == null || vm.PedidoItemSelecionado.Produto.Id == 0)
            {
                return;
            }
            this.Tag = "AlterarProdutoCommand";
            vm.IsBusy = true;
            var uuid = PantherTabs.Instancia.AbrirAba(typeof(CompraPedidoItemCadastro_Window), null, vm.PedidoItemSelecionado, vm.PedidoSelecionado);
            AbasAguardando.Add(uuid);
        }

        /// <summary>
        /// Opens the sales-item list tab for the order's supplier and waits for it, with its close
        /// routed to AdicionarEncomendasCommand. IsBusy and TextoAguardar keep the model blocked
        /// until AoFecharUmaAba clears IsBusy. The supplier must already be saved.
        /// </summary>
        private void BtnEncomendas_Click(object sender, RoutedEventArgs e)
        {
            CompraPedido_ViewModel vm = this.DataContext as CompraPedido_ViewModel;
            if (vm.PedidoSelecionado.Fornecedor == null || vm.PedidoSelecionado.Fornecedor.Id == 0)
            {
                LorlarenMessageBox.LorlarenBox.Show("Selecione um fornecedor antes de incluir um produto", "Dados incompletos", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            this.Tag = vm.AdicionarEncomendasCommand;
            vm.IsBusy = true;
            vm.TextoAguardar = "Aguarando retorno da aba de encomendas";
            var uuid = PantherTabs.Instancia.AbrirAba(typeof(VendaItemListagem_Window), null, true, vm.PedidoSelecionado.Fornecedor);
            AbasAguardando.Add(uuid);
        }

        /// <summary>
        /// Same waiting pattern as the sales-item list, but with the occurrence list, whose result
        /// reaches AdicionarOcorrenciasCommand through vm.Tag.
        /// </summary>
        private void BtnOcorrencia_Click(object sender, RoutedEventArgs e)
        {
            CompraPedido_ViewModel vm = this.DataContext as CompraPedido_ViewModel;
            if (vm.PedidoSelecionado.Fornecedor == null || vm.PedidoSelecionado.Fornecedor.Id == 0)
            {
                LorlarenMessageBox.LorlarenBox.Show("Selecione um fornecedor antes de incluir um produto", "Dados incompletos", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            this.Tag = vm.AdicionarOcorrenciasCommand;
            vm.IsBusy = true;
            vm.TextoAguardar = "Aguarando retorno da aba de ocorrências";
            var uuid = PantherTabs.Instancia.AbrirAba(typeof(OcorrenciaListagem_Window), null, vm.PedidoSelecionado.Fornecedor, null);
            AbasAguardando.Add(uuid);
        }

        /// <summary>
        /// Clears the current order and item before IniciarEdicaoCommand, so editing starts with no
        /// order selected, then moves focus to the supplier field.
        /// </summary>
        private void BtnCadastrar_Click(object sender, RoutedEventArgs e)
        {
            CompraPedido_ViewModel vm = (CompraPedido_ViewModel)this.DataContext;
            vm.PedidoSelecionado = null;
            vm.PedidoItemSelecionado = null;
            vm.IniciarEdicaoCommand.Execute(null);
            FuncoesDesktop.SetarFoco(TxtFornecedorId);
        }

        /// <summary>
        /// Asks for an order Id with 0 as the default. Any input that StrToLongDef turns into 0
        /// loads nothing.
        /// </summary>
        private void BtnCarregar_Click(object sender, RoutedEventArgs e)
        {
            CompraPedido_ViewModel vm = this.DataContext as CompraPedido_ViewModel;
            if (vm.IsBusy || vm.IsEditando)
            {
                return;
            }
            var idCarregar = LorlarenMessageBox.LorlarenInputBox.Show("Informe o código/id do pedido de compra", "Carregar Pedido de Compra", MessageBoxImage.Information, "0", false, false).StrToLongDef(0);
            if (idCarregar == 0)
            {
                return;
            }
            vm.CarregarPedidoCommand.Execute(idCarregar);
        }

        /// <summary>
        /// Picks one order from the modal order list and reloads it by Id through
        /// CarregarPedidoCommand.
        /// </summary>
        private void BtnPesquisar_Click(object sender, RoutedEventArgs e)
        {
            CompraPedido_ViewModel vm = this.DataContext as CompraPedido_ViewModel;
            CompraPedidoListagem_Window window = new CompraPedidoListagem_Window();
            window.SelecionarVarios = false;
            window.ShowDialog();
            if (window.Tag != null)
            {
                var Id = (window.Tag as CompraPedido).Id;
                vm.CarregarPedidoCommand.Execute(Id);
            }
        }

        /// <summary>
        /// Prints the selected order after reloading its supplier with addresses and phones, which
        /// the report gets through the order. Visualizar opens the prepared file in a viewer tab.
        /// ExportarPdf writes to a chosen path. EnviarEmail exports to a generated path and opens
        /// an email tab with that file attached. Cancelar or an empty save path stops.
        /// </summary>
        private void BtnImprimir_Click(object sender, RoutedEventArgs e)
        {
            CompraPedido_ViewModel vm = this.DataContext as CompraPedido_ViewModel;
            if (vm.IsBusy)
            {
                return;
            }
            if (vm.PedidoSelecionado == null)
            {
                LorlarenMessageBox.LorlarenBox.Show("Nenhuma pedido selecionado para impressão", "Comando não executado", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            using (Conexao conn = new Conexao())
            {
                // The supplier object is replaced by a new load, so contact data in the report is
                // read from the database at print time.
                vm.PedidoSelecionado.Fornecedor = new PessoaDal(conn).Carregar(vm.PedidoSelecionado.Fornecedor.Id, CargaBusca.Simples);
                vm.PedidoSelecionado.Fornecedor.Enderecos = new PessoaEnderecoDal(conn).Listar(vm.PedidoSelecionado.Fornecedor);
                vm.PedidoSelecionado.Fornecedor.Telefones = new PessoaTelefoneDal(conn).Listar(vm.PedidoSelecionado.Fornecedor);
            }
            AcaoRelatorio acao = FuncoesDesktop.GetAcaoRelatorio();
            if (acao == AcaoRelatorio.Cancelar)
            {
                return;
            }
            using (CompraPedidoRpt relCompraPedido = new CompraPedidoRpt())
            {
                if (acao == AcaoRelatorio.ExportarPdf)
                {
                    relCompraPedido.PathExportar = FuncoesDesktop.SalvarArquivo("PDF");
                    // An empty path from the save dialog ends printing before the report runs.
                    if (Funcoes.IsNull(relCompraPedido.PathExportar)) return;
                }
                else if (acao == AcaoRelatorio.EnviarEmail)
                {
                    // E.g. IdEmpresa 7 and Id 1234 give PedidoCompra_007-1.234 under a culture
                    // with a dot as group separator, since D3 pads to three digits and N0 adds
                    // grouping.
                    relCompraPedido.PathExportar = FuncoesDesktop.GetNovoPathPdfEmail($"PedidoCompra_{vm.PedidoSelecionado.IdEmpresa:D3}-{vm.PedidoSelecionado.Id:N0}");
                }
                relCompraPedido.Acao = acao;
                relCompraPedido.Imprimir(vm.PedidoSelecionado);
                if (relCompraPedido.Acao == AcaoRelatorio.Visualizar)
                {

                    // The viewer tab receives PathPrepared, the prepared report, not an exported
                    // file.
                    PantherTabs.Instancia.AbrirAba(typeof(VisualizadorRelatorio_Window), "Pedido de Compra - Impressão", relCompraPedido.PathPrepared);
                }
                else if (acao == AcaoRelatorio.EnviarEmail)
                {
                    Email_Window.AtributosEnvioEmail email = new Email_Window.AtributosEnvioEmail();
                    email.Destinatario = vm.PedidoSelecionado.Fornecedor.Email;
                    // The subject joins the session company's trade name with the same D3/N0 order
                    // number used in the tab title.
                    email.Assunto = $"[{Business.Sessao.Current.Acesso.Empresa.NomeFantasia}]  N. {vm.PedidoSelecionado.IdEmpresa:D3}/{vm.PedidoSelecionado.Id:N0}";
                    email.Anexos = new List<string> { relCompraPedido.PathExportar };
                    PantherTabs.Instancia.AbrirAba(typeof(Email_Window), $"Enviar Email - Pedido de Compra N. {vm.PedidoSelecionado.IdEmpresa:D3}/{vm.PedidoSelecionado.Id:N0}", email);
                }
            }
        }

        private void BtnOutrasOpcoes_Click(object sender, RoutedEventArgs e)
        {
            // Opens the button's context menu on a normal left click.
            BtnOutrasOpcoes.ContextMenu.IsOpen = true;
        }

        private void MenuAlterar_Click(object sender, RoutedEventArgs e)
        {
            // Only a saved order, with Id above 0, can be put back into edit mode from the menu.
            CompraPedido_ViewModel vm = (CompraPedido_ViewModel)this.DataContext;
            if (vm.PedidoSelecionado == null || vm.PedidoSelecionado.Id == 0)
            {
                return;
            }
            vm.IniciarEdicaoCommand.Execute(null);
            FuncoesDesktop.SetarFoco(TxtFornecedorId);
        }

        /// <summary>
        /// Makes every bound TextBlock returned by GetChildren under PanelTotais re-read its
        /// source. Task.Run queues the work from a pool thread, and Invoke there marshals it back
        /// to the UI thread at Background priority, after the current UI work.
        /// </summary>
        private void AtualizarTotais()
        {
            Task.Run(() =>
            {
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                {
                    foreach (TextBlock txt in PanelTotais.GetChildren<TextBlock>())
                    {
                        var be = txt.GetBindingExpression(TextBlock.TextProperty);
                        if (be != null)
                        {
                            be.UpdateTarget();
                        }
                    }
                }));
            });
        }

        #endregion Métodos

        #region Controle do ChildWindow

        /// <summary>
        /// Opens the observation popup for the selected item, filled with its current Observacao,
        /// only while editing and not busy.
        /// </summary>
        private void BtnGradeObservacao_Click(object sender, RoutedEventArgs e)
        {
            CompraPedido_ViewModel vm = this.DataContext as CompraPedido_ViewModel;
            if (vm.IsBusy || vm.IsNotEditando || vm.PedidoItemSelecionado == null)
            {
                return;
            }
            TxtObservacao.Text = vm.PedidoItemSelecionado.Observacao;
            ChildObservacao.Visibility = Visibility.Visible;
            ChildObservacao.IsOpen = true;
        }

        /// <summary>
        /// Closes and collapses the popup. Outside editing or while busy, the click is ignored and
        /// the popup stays open.
        /// </summary>
        private void BtnConfirmar_Click(object sender, RoutedEventArgs e)
        {
            CompraPedido_ViewModel vm = this.DataContext as CompraPedido_ViewModel;
            if (vm.IsNotEditando || vm.IsBusy)
            {
                return;
            }
            ChildObservacao.IsOpen = false;
            ChildObservacao.Visibility = Visibility.Collapsed;
        }

        #endregion Controle do ChildWindow
    }
}
