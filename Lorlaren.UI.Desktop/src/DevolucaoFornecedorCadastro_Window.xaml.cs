/*
 * Drives the screen for a supplier return: loading, new, edit, save, cancel, delete, finalize,
 * NF-e generation, observation changes, printing and Excel export, all run through a
 * DevolucaoFornecedor_ViewModel set as DataContext. OnInitialized wires the view model's before
 * and after command events, so the window confirms risky commands in AntesExecutarComando and
 * shows results, refreshes text boxes, opens other tabs and moves focus in DepoisExecutarComando.
 * Items enter in a fixed order: a product is chosen by code, barcode or list,
 * BuscarEntradasCommand runs, EscolherEntrada picks the incoming note, LancarEntrada books it, and
 * the ChildLancamento panel opens until the item is saved or cancelled. The supplier and product
 * code boxes are written by code through AtualizarFornecedorId and AtualizarProdutoId and read
 * back in their LostFocus handlers. A record to open is handed over through
 * PantherTabs.Instancia.LastTag, which is cleared once read.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MahApps.Metro.Controls;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using Lorlaren.UI.Desktop.Shared;
using Lorlaren.UI.ViewModel;

namespace Lorlaren.UI.Desktop.Window
{
    public partial class DevolucaoFornecedorCadastro_Window : MetroWindow, IPantherWindow
    {
        public DevolucaoFornecedorCadastro_Window()
        {
            InitializeComponent();
        }

        #region INICIALIZA
        public void OnInitialized(object sender, RoutedEventArgs e)
        {
            // The events are attached before any command runs here, so a load triggered from this
            // method already gets the same error messages and focus handling as later commands.
            DevolucaoFornecedor_ViewModel contexto = new DevolucaoFornecedor_ViewModel();
            contexto.AntesExecutarComando += AntesExecutarComando;
            contexto.DepoisExecutarComando += DepoisExecutarComando;

            //Menu das outras opcoes
            BtnOutrasOpcoes.ContextMenu.DataContext = contexto;

            DataContext = contexto;
            TbPrincipal.SelectedItem = TabProdutos;

            // The "as" cast yields null for any tag that is not a DevolucaoFornecedor, so such a
            // tag opens a blank screen instead of failing.
            DevolucaoFornecedor carregar = PantherTabs.Instancia.LastTag as DevolucaoFornecedor;

            if (carregar != null && carregar.Id > 0)
                contexto.CarregarCommand.Execute(carregar.Id);
            else
                contexto.CanExecuteAllCommands();

            // Runs on both paths so the supplier box matches whatever the view model now holds,
            // blank when nothing was loaded.
            AtualizarFornecedorId(contexto);

            // Both shared tags are cleared after use so the next tab opened does not pick up this
            // record.
            PantherTabs.Instancia.LastTag = null;
            PantherTabs.Instancia.LastTag2 = null;
        }

        /// <summary>
        /// Keyboard shortcuts for the whole window. While editing: F5 saves, Escape cancels the
        /// edit, F4 opens the product search. Otherwise: F5 starts a new return, F2 loads by
        /// number, F3 opens the listing, F7 finalizes. Nothing is handled while the view model is
        /// busy.
        /// </summary>
        public void PantherPreviewKeyDown(object sender, KeyEventArgs e)
        {
            DevolucaoFornecedor_ViewModel contexto = (DevolucaoFornecedor_ViewModel)DataContext;

            if (contexto == null || contexto.IsBusy)
                return;

            // The key is marked handled up front; every branch that does not use it sets Handled
            // back to false so normal typing still reaches the focused control.
            e.Handled = true;

            // While a child panel is open only Escape is taken: it closes both panels and runs
            // CancelarItemCommand; any other key goes on to the panel's own controls.
            if (ChildObservacao.IsOpen || ChildLancamento.IsOpen)
            {
                if (e.Key == Key.Escape)
                {
                    FecharChild(ChildObservacao);
                    FecharChild(ChildLancamento);
                    contexto.CancelarItemCommand.Execute(null);
                }
                else
                    e.Handled = false;

                return;
            }

            if (contexto.IsEditando)
            {
                if (e.Key == Key.F4 || e.Key == Key.F5)
                {
                    // The box still holds focus when the shortcut arrives, so its LostFocus
                    // handler is called directly here to resolve the typed supplier before the
                    // save or search below runs.
                    if (TxtFornecedorId.IsKeyboardFocusWithin)
                        //Funciona como F4 ou como F5 em cima dele respectivamente, força o LostFocus
                        TxtFornecedorId_LostFocus(TxtFornecedorId, e);
                }

                // F5 while editing with PermiteSalvar false falls through to the last branch and
                // is left unhandled.
                if (e.Key == Key.F5 && contexto.PermiteSalvar)
                    contexto.SalvarCommand.Execute(null);
                else if (e.Key == Key.Escape)
                    contexto.CancelarEdicaoCommand.Execute(null);
                else if (e.Key == Key.F4)
                    Button_Click(BtnPesquisarProduto, e);
                else
                    e.Handled = false;
            }
            else
            {
                // F5 and F7 also depend on their Permite flags; when a flag is false the key is
                // passed on unhandled.
                if (e.Key == Key.F5 && contexto.PermiteNova)
                    contexto.NovaCommand.Execute(null);
                else if (e.Key == Key.F2)
                    Button_Click(BtnCarregar, e);
                else if (e.Key == Key.F3)
                    Button_Click(BtnPesquisar, e);
                else if (e.Key == Key.F7 && contexto.PermiteFinalizar)
                    contexto.FinalizarCommand.Execute(null);
                else
                    e.Handled = false;
            }
        }

        public void AoFecharUmaAba(object sender, EventArgs e)
        {
        }

        public string AbaUuid { get; set; }

        public System.Collections.Generic.List<string> AbasAguardando { get; set; }
        #endregion

        #region AYDA
        /// <summary>
        /// Runs before each command. For cancel edit, delete, cancel, finalize, NF-e generation and
        /// observation change it asks a Yes/No question and stores the outcome in ComandoCancelado;
        /// other commands leave the flag as it is.
        /// </summary>
        void AntesExecutarComando(object sender, EventArgs e)
        {
            DevolucaoFornecedor_ViewModel contexto = (DevolucaoFornecedor_ViewModel)sender;
            // Zero when no return is selected. The id goes into the messages with N0, which adds
            // group separators by culture, so 12345 shows as "12.345" in pt-BR.
            long id = contexto.DevolucaoSelecionada?.Id ?? 0;

            // Cancelar Edição
            if (contexto.ComandoExecutado == contexto.CancelarEdicaoCommand)
                contexto.ComandoCancelado = Perguntar("Deseja cancelar as edições realizadas?", "Cancelar Edição");

            // Excluir
            else if (contexto.ComandoExecutado == contexto.ExcluirCommand)
                contexto.ComandoCancelado = Perguntar($"Deseja excluir a devolução ao fornecedor {id:N0}? Esta operação não pode ser desfeita.", "Excluir");

            // Cancelar
            else if (contexto.ComandoExecutado == contexto.CancelarCommand)
                contexto.ComandoCancelado = Perguntar($"Deseja cancelar a devolução ao fornecedor {id:N0}? Esta operação não pode ser desfeita.", "Cancelar Devolução");

            // Finalizar
            else if (contexto.ComandoExecutado == contexto.FinalizarCommand)
                contexto.ComandoCancelado = Perguntar($"Deseja finalizar a devolução ao fornecedor {id:N0}?{Environment.NewLine}Depois de finalizada ela não pode mais ser alterada, e os itens de troca viram pedido de compra.", "Finalizar");

            // Gerar nota fiscal
            else if (contexto.ComandoExecutado == contexto.GerarNotaFiscalCommand)
                contexto.ComandoCancelado = Perguntar($"Deseja gerar a NF-e de devolução da devolução ao fornecedor {id:N0}?", "Nota Fiscal");

            // Alterar Observação
            else if (contexto.ComandoExecutado == contexto.SalvarObservacaoCommand)
                contexto.ComandoCancelado = Perguntar("Deseja alterar a observação desta devolução finalizada?", "Alterar Observação");
        }

        /// <summary>
        /// Returns true for any answer other than Yes, so a true result means "cancel the command",
        /// matching how ComandoCancelado is used.
        /// </summary>
        private static bool Perguntar(string mensagem, string titulo)
        {
            return LorlarenMessageBox.LorlarenBox.Show(mensagem, titulo, MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes;
        }

        /// <summary>
        /// Runs after each command. A command cancelled in AntesExecutarComando gets no feedback at
        /// all; a failure shows RespostaComando; a success refreshes the code boxes and then reacts
        /// according to which command ran.
        /// </summary>
        void DepoisExecutarComando(object sender, EventArgs e)
        {
            DevolucaoFornecedor_ViewModel contexto = (DevolucaoFornecedor_ViewModel)sender;

            if (contexto.ComandoCancelado)
                return;

            if (!contexto.Sucesso)
            {
                LorlarenMessageBox.LorlarenBox.Show(contexto.RespostaComando, "Processo não executado", MessageBoxButton.OK, MessageBoxImage.Exclamation);

                // A failed entry search leaves a product in the box with no entries, so the
                // product is cleared for a new attempt.
                if (contexto.ComandoExecutado == contexto.BuscarEntradasCommand)
                    Application.Current.Dispatcher.Invoke(() => { LimparProduto(contexto); });

                GarantirFoco(contexto);
                return;
            }

            // Invoke with Background priority waits until pending higher-priority dispatcher work,
            // such as binding updates, has run and then runs this block before returning.
            Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
            {
                // Every successful command can change the supplier or the search product, and
                // these boxes are not refreshed anywhere else on this path.
                AtualizarFornecedorId(contexto);
                AtualizarProdutoId(contexto);

                #region NOVA & ALTERAR
                if (contexto.ComandoExecutado == contexto.NovaCommand || contexto.ComandoExecutado == contexto.AlterarCommand)
                {
                    TbPrincipal.SelectedItem = TabProdutos;

                    // When the supplier can still be changed the cursor starts on it with its text
                    // selected for overwriting; otherwise it goes straight to the product code.
                    if (contexto.PermiteTrocarFornecedor)
                    {
                        TxtFornecedorId.Focus();
                        TxtFornecedorId.SelectAll();
                    }
                    else
                        TxtProdutoId.Focus();
                }
                #endregion

                #region BUSCAR ENTRADAS
                else if (contexto.ComandoExecutado == contexto.BuscarEntradasCommand)
                    EscolherEntrada(contexto);
                #endregion

                #region outros
                else if (contexto.ComandoExecutado == contexto.CarregarCommand || contexto.ComandoExecutado == contexto.CancelarEdicaoCommand ||
                         contexto.ComandoExecutado == contexto.ExcluirCommand)
                    TbPrincipal.SelectedItem = TabProdutos;

                else if (contexto.ComandoExecutado == contexto.SalvarCommand)
                {
                    // The answer is copied before the reload so the message shown is the save's
                    // answer even if the reload changes RespostaComando.
                    string resposta = contexto.RespostaComando;
                    // Reloads the saved record by id so the screen shows what was stored.
                    contexto.CarregarCommand.Execute(contexto.DevolucaoSelecionada.Id);
                    LorlarenMessageBox.LorlarenBox.Show(resposta, "Sucesso", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
                else if (contexto.ComandoExecutado == contexto.CancelarCommand)
                {
                    LorlarenMessageBox.LorlarenBox.Show(contexto.RespostaComando, "Sucesso", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    contexto.CarregarCommand.Execute(contexto.DevolucaoSelecionada.Id);
                }
                else if (contexto.ComandoExecutado == contexto.FinalizarCommand)
                {
                    LorlarenMessageBox.LorlarenBox.Show(contexto.RespostaComando, "Sucesso", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    // When finalizing produced a purchase order, it opens in its own tab with the
                    // order passed as the tab's data.
                    if (contexto.PedidoGerado != null)
                        PantherTabs.Instancia.AbrirAba(typeof(CompraPedidoCadastro_Window), "Pedido de Compra", contexto.PedidoGerado);

                    contexto.CarregarCommand.Execute(contexto.DevolucaoSelecionada.Id);
                }
                else if (contexto.ComandoExecutado == contexto.GerarNotaFiscalCommand)
                {
                    LorlarenMessageBox.LorlarenBox.Show(contexto.RespostaComando + Environment.NewLine + "Confira a nota e transmita pela tela que vai abrir.", "Sucesso", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    // The generated document opens in its own tab, where the message tells the
                    // operator to check and transmit it.
                    PantherTabs.Instancia.AbrirAba(typeof(DfeCadastro_Window), "NF-e de Devolução ao Fornecedor", contexto.DfeGerado, true);
                    contexto.CarregarCommand.Execute(contexto.DevolucaoSelecionada.Id);
                }
                else if (contexto.ComandoExecutado == contexto.SalvarObservacaoCommand)
                {
                    FecharChild(ChildObservacao);
                    LorlarenMessageBox.LorlarenBox.Show(contexto.RespostaComando, "Sucesso", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }

                // Lançamento de item
                else if (contexto.ComandoExecutado == contexto.AlterarItemCommand)
                    AbrirLancamento(contexto);
                else if (contexto.ComandoExecutado == contexto.SalvarItemCommand || contexto.ComandoExecutado == contexto.CancelarItemCommand)
                {
                    // After an item is saved or cancelled the panel closes and the product is
                    // cleared, leaving the cursor in the product box for the next item.
                    FecharChild(ChildLancamento);
                    LimparProduto(contexto);
                }
                #endregion
            }));

            // Called on success too, after the block above has already run.
            GarantirFoco(contexto);
        }

        /// <summary>
        /// Devolve o foco para o ponto que o operador está usando.
        /// Roda com prioridade baixa para depois que o botão clicado largar o foco.
        /// </summary>
        private void GarantirFoco(DevolucaoFornecedor_ViewModel contexto)
        {
            // BeginInvoke does not wait; the check runs later at Background priority. Nothing
            // moves when focus is already inside GridPrincipal, a panel is open or the view model
            // is busy. Example: while editing a new return whose Fornecedor is null, "null > 0" is
            // false, so focus goes to the supplier box.
            Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
            {
                if (GridPrincipal.IsKeyboardFocusWithin || ChildLancamento.IsOpen || ChildObservacao.IsOpen || contexto.IsBusy)
                    return;

                if (!contexto.IsEditando)
                    GradeItens.Focus();
                else if (contexto.PermiteTrocarFornecedor && !(contexto.DevolucaoSelecionada?.Fornecedor?.Id > 0))
                    TxtFornecedorId.Focus();
                else
                    TxtProdutoId.Focus();
            }));
        }
        #endregion

        #region BOTOES E CONTROLES
        /// <summary>
        /// Shared click handler that branches on the sender. Keyboard handlers call it with text
        /// boxes or other buttons as sender, so TxtFornecedorId, TxtProdutoId and TxtNatureza
        /// behave like their buttons here.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            DevolucaoFornecedor_ViewModel contexto = (DevolucaoFornecedor_ViewModel)DataContext;

            if (contexto.IsBusy)
                return;

            if (sender == BtnCarregar)
            {
                // Loading and searching are ignored while editing, so unsaved changes are not
                // replaced.
                if (contexto.IsEditando)
                    return;

                long id = LorlarenMessageBox.LorlarenInputBox.Show("Informe o número da devolução ao fornecedor", "Carregar Devolução", MessageBoxImage.Asterisk).StrToLongDef(0);

                // Only an id above zero triggers a load.
                if (id > 0)
                    contexto.CarregarCommand.Execute(id);
            }
            else if (sender == BtnPesquisar)
            {
                if (contexto.IsEditando)
                    return;

                //Abre a lista de pesquisa da tela
                DevolucaoFornecedorListagem_Window jns = new DevolucaoFornecedorListagem_Window();
                jns.ShowDialog();
                // The listing returns the chosen record in its Tag; any other Tag means nothing
                // was chosen and the screen stays as it is.
                if (jns.Tag is DevolucaoFornecedor detalhe)
                    contexto.CarregarCommand.Execute(detalhe.Id);
            }
            else if (sender == BtnOutrasOpcoes)
                BtnOutrasOpcoes.ContextMenu.IsOpen = true;

            else if (sender == BtnImprimir)
                Imprimir(contexto);

            #region fornecedor
            else if (sender == BtnFornecedor || sender == TxtFornecedorId)
            {
                if (!contexto.PermiteTrocarFornecedor)
                    return;

                PessoaListagem_Window jns = new PessoaListagem_Window();
                jns._TipoDePessoaBusca = PessoaListagem_Window.TipoDePessoaBusca.Fornecedor;

                string texto = TxtFornecedorId.Text.Trim();
                // Text with any letter is passed on as the search text, so a typed name pre-fills
                // the search; a numeric code is not passed.
                if (texto.Any(char.IsLetter))
                    jns.TextoPesquisa = texto;

                jns.ShowDialog();
                if (jns.Tag is Pessoa pessoa)
                    contexto.DevolucaoSelecionada.Fornecedor = pessoa;

                // Runs even when nothing was chosen, so typed text that did not match is replaced
                // by the current supplier's code.
                AtualizarFornecedorId(contexto);
            }
            #endregion

            #region natureza
            else if (sender == BtnNatureza || sender == TxtNatureza)
            {
                if (!contexto.IsEditando)
                    return;

                NaturezaOperacaoListagem_Window jns = new NaturezaOperacaoListagem_Window();
                // The listing is asked for output natures, and the returned nature is still
                // checked below; a non-output nature is refused with a message and the previous
                // nature is kept.
                jns.Operacao = EntradaSaida.Saida;
                jns.ShowDialog();
                if (jns.Tag is NaturezaOperacao natureza)
                {
                    if (natureza.EntradaSaida != EntradaSaida.Saida)
                    {
                        LorlarenMessageBox.LorlarenBox.Show($"A natureza \"{natureza.Nome}\" não é de saída. A devolução ao fornecedor é uma nota de saída.", "Natureza inválida", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        return;
                    }

                    contexto.DevolucaoSelecionada.NaturezaOperacao = natureza;
                }
            }
            #endregion

            #region produto
            else if (sender == BtnProduto || sender == TxtProdutoId || sender == BtnPesquisarProduto)
            {
                // All three senders lead here. A chosen product starts the entry search; closing
                // the list without a choice just restores the box to the current search product.
                if (!contexto.PermiteMexerItens)
                    return;

                ProdutoListagem_Window jns = new ProdutoListagem_Window();
                jns.ShowDialog();
                if (jns.Tag is Produto produto)
                    BuscarEntradas(contexto, produto);
                else
                    AtualizarProdutoId(contexto);
            }
            #endregion
        }

        /// <summary>
        /// Abre a janela de escolha da nota de entrada e lança a origem escolhida.
        /// </summary>
        private void EscolherEntrada(DevolucaoFornecedor_ViewModel contexto)
        {
            // Called after a successful BuscarEntradasCommand, with the entries and product it
            // left in the view model.
            DevolucaoFornecedorEntrada_Window jns = new DevolucaoFornecedorEntrada_Window(contexto.Entradas, contexto.ProdutoBusca);
            jns.ShowDialog();

            // Closing the window without a choice abandons the product.
            if (!(jns.Tag is DevolucaoFornecedorEntrada origem))
            {
                LimparProduto(contexto);
                return;
            }

            // LancarEntrada returns a message when it refuses the entry; that message is shown and
            // the product is cleared instead of opening the item panel.
            string mensagem = contexto.LancarEntrada(origem);
            if (mensagem.IsNotNull())
            {
                LorlarenMessageBox.LorlarenBox.Show(mensagem, "Nota de entrada", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                LimparProduto(contexto);
                return;
            }

            AbrirLancamento(contexto);
        }

        private void LimparProduto(DevolucaoFornecedor_ViewModel contexto)
        {
            // New empty instances replace the search product and its entries, so the box shows
            // blank and no entries remain from the previous product.
            contexto.ProdutoBusca = new Produto();
            contexto.Entradas = new System.Collections.Generic.List<DevolucaoFornecedorEntrada>();
            AtualizarProdutoId(contexto);
            TxtProdutoId.Focus();
        }

        /// <summary>
        /// Abre o painel do item que está em alteração, com a nota de entrada de onde ele veio.
        /// </summary>
        private void AbrirLancamento(DevolucaoFornecedor_ViewModel contexto)
        {
            // Works on ItemAlterando as set by the view model. The title reads, for example, "123
            // - Name (NF-e 456)", and without a note number only "123 - Name".
            DevolucaoFornecedorItem item = contexto.ItemAlterando;

            ChildLancamento.Title = $"{item.Produto.Id} - {item.Produto.Nome}" +
                (item.NumeroNotaEntradaProxy.IsNotNull() ? $" (NF-e {item.NumeroNotaEntradaProxy})" : string.Empty);
            // Made visible before opening; FecharChild undoes these two steps in reverse order.
            ChildLancamento.Visibility = Visibility.Visible;
            ChildLancamento.IsOpen = true;
            TxtQuantidade.Focus();
        }

        private void BuscarEntradas(DevolucaoFornecedor_ViewModel contexto, Produto produto)
        {
            // The product must be set before the command runs, because the command works from
            // ProdutoBusca; its result comes back through DepoisExecutarComando, to
            // EscolherEntrada on success or LimparProduto on failure.
            contexto.ProdutoBusca = produto;
            AtualizarProdutoId(contexto);
            contexto.BuscarEntradasCommand.Execute(null);
        }

        private void TxtProdutoId_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            DevolucaoFornecedor_ViewModel contexto = (DevolucaoFornecedor_ViewModel)DataContext;

            if (contexto.IsBusy || !contexto.PermiteMexerItens)
                return;

            // Only F3 is taken here; other keys are left to the box.
            if (e.Key == Key.F3)
            {
                e.Handled = true;
                Button_Click(BtnProduto, e);
            }
        }

        /// <summary>
        /// Resolves the typed product when the box loses focus. Empty or "0" clears the product and
        /// its entries; text equal to the current product id does nothing, so leaving the box
        /// unchanged does not query again.
        /// </summary>
        private void TxtProdutoId_LostFocus(object sender, RoutedEventArgs e)
        {
            DevolucaoFornecedor_ViewModel contexto = (DevolucaoFornecedor_ViewModel)DataContext;

            if (contexto.IsBusy || !contexto.PermiteMexerItens)
                return;

            string texto = TxtProdutoId.Text.Trim();

            // Vazio - limpa o produto e as entradas carregadas
            if (texto.IsNull() || texto == "0")
            {
                contexto.ProdutoBusca = new Produto();
                contexto.Entradas = new System.Collections.Generic.List<DevolucaoFornecedorEntrada>();
                AtualizarProdutoId(contexto);
                return;
            }

            // Texto não mudou - nada a fazer
            if (texto == contexto.ProdutoBusca?.Id.ToString())
                return;

            // This id is used only by the id lookup below, which runs for digit-only text.
            long id = texto.StrToLongDef(0);

            FuncoesDesktop.ExecuteSafe(() =>
            {
                Produto produto = null;

                using (Conexao conn = new Conexao())
                {
                    // The text is tried as an id only when OnlyNumber(false) leaves it unchanged.
                    // Example: "123" is looked up as product 123 and, if not found, as barcode
                    // "123"; "AB12" goes straight to the barcode lookup.
                    if (texto.OnlyNumber(false) == texto)
                        produto = new ProdutoDal(conn).Carregar(id, CargaBusca.Simples);

                    // Não achou? Tenta como código de barras.
                    if (produto == null)
                        produto = new ProdutoDal(conn).CarregarPeloCodigoBarras(texto, CargaBusca.Completa);
                }

                // A found product starts the entry search; otherwise the product list opens so the
                // operator can choose.
                if (produto != null)
                    BuscarEntradas(contexto, produto);
                else
                    Button_Click(BtnProduto, e);
            });
        }

        /// <summary>Mostra o código do produto na caixinha de texto (zero vira vazio).</summary>
        private void AtualizarProdutoId(DevolucaoFornecedor_ViewModel contexto)
        {
            // A null search product and an id of zero both show an empty box.
            long valor = contexto.ProdutoBusca?.Id ?? 0;
            TxtProdutoId.Text = valor > 0 ? valor.ToString() : string.Empty;
        }
        #endregion

        #region ALTERAR ITEM
        private void MenuAlterarItem_Click(object sender, RoutedEventArgs e)
        {
            DevolucaoFornecedor_ViewModel contexto = (DevolucaoFornecedor_ViewModel)DataContext;

            // Same guards as the double click below, which also requires a selected row.
            if (contexto.IsBusy || !contexto.PermiteMexerItens)
                return;

            contexto.AlterarItemCommand.Execute(null);
        }

        private void ContextMenuItens_Opened(object sender, RoutedEventArgs e)
        {
            DevolucaoFornecedor_ViewModel contexto = (DevolucaoFornecedor_ViewModel)DataContext;

            // The item menu closes as soon as it opens when items cannot be changed.
            if (!contexto.PermiteMexerItens)
                ((ContextMenu)sender).IsOpen = false;
        }

        private void GradeItens_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            DevolucaoFornecedor_ViewModel contexto = (DevolucaoFornecedor_ViewModel)DataContext;

            if (contexto.IsBusy || !contexto.PermiteMexerItens || contexto.ItemSelecionado == null)
                return;

            contexto.AlterarItemCommand.Execute(null);
        }
        #endregion

        #region PAINEIS
        /// <summary>Abre o painel de alteração da observação.</summary>
        private void MenuAlterarObservacao_Click(object sender, RoutedEventArgs e)
        {
            // Opens only when PermiteAlterarObservacao allows it; saving goes through
            // SalvarObservacaoCommand, which is confirmed in AntesExecutarComando.
            DevolucaoFornecedor_ViewModel contexto = (DevolucaoFornecedor_ViewModel)DataContext;

            if (contexto.IsBusy || !contexto.PermiteAlterarObservacao)
                return;

            // The panel edits ObservacaoAlteracao, a copy, so closing without saving leaves the
            // record's observation as it was.
            contexto.ObservacaoAlteracao = contexto.DevolucaoSelecionada.Observacao;

            ChildObservacao.Visibility = Visibility.Visible;
            ChildObservacao.IsOpen = true;

            // Focus is set at Background priority so it happens once the panel has been shown.
            Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
            {
                TxtObservacaoAlteracao.Focus();
            }));
        }

        /// <summary>
        /// Closes a panel and collapses it; calling it on a panel already closed just sets the same
        /// values again.
        /// </summary>
        private static void FecharChild(MahApps.Metro.SimpleChildWindow.ChildWindow child)
        {
            child.IsOpen = false;
            child.Visibility = Visibility.Collapsed;
        }
        #endregion

        #region EXPORTAR EXCEL
        private void MenuExportarExcel_Click(object sender, RoutedEventArgs e)
        {
            DevolucaoFornecedor_ViewModel contexto = (DevolucaoFornecedor_ViewModel)DataContext;

            // Export uses the same permission as printing.
            if (contexto.IsBusy || !contexto.PermiteImprimir)
                return;

            FuncoesDesktop.ExecuteSafe(() =>
            {
                // Loads from the database, so only stored data is exported, not unsaved edits on
                // screen.
                DevolucaoFornecedor carga = CarregarParaImpressao(contexto);

                string arquivo = FuncoesDesktop.SalvarArquivo("xlsx");

                // An empty path ends the export without writing anything.
                if (arquivo.IsNull())
                    return;

                Reports.ReportClass.DevolucaoFornecedorRpt.ExportarExcel(carga, arquivo);
                LorlarenMessageBox.LorlarenBox.Show($"Planilha salva em {arquivo}", "Exportar Excel", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            });
        }
        #endregion

        #region IMPRIMIR
        /// <summary>Recarrega a devolução inteira: impressão precisa de produtos, entradas e endereço do fornecedor.</summary>
        private DevolucaoFornecedor CarregarParaImpressao(DevolucaoFornecedor_ViewModel contexto)
        {
            using (Conexao conn = new Conexao())
            {
                // Loaded fresh with a full load on its own connection; a missing record throws,
                // and the message then comes from whatever handles exceptions around the call.
                DevolucaoFornecedor carga = new DevolucaoFornecedorDal(conn).Carregar(contexto.DevolucaoSelecionada.Id, CargaBusca.Completa);

                if (carga == null)
                    throw new ArgumentException("Devolução ao fornecedor não localizada no banco de dados");

                // Endereco na impressao
                carga.Fornecedor.Enderecos = new PessoaEnderecoDal(conn).Listar(carga.Fornecedor);
                carga.Fornecedor.Telefones = new PessoaTelefoneDal(conn).Listar(carga.Fornecedor);

                return carga;
            }
        }

        /// <summary>
        /// Prints, previews, exports to PDF or prepares an email, depending on the action the
        /// operator picks; choosing none stops before the report is created.
        /// </summary>
        private void Imprimir(DevolucaoFornecedor_ViewModel contexto)
        {
            if (!contexto.PermiteImprimir)
                return;

            FuncoesDesktop.ExecuteSafe(() =>
            {
                DevolucaoFornecedor carga = CarregarParaImpressao(contexto);

                Reports.ReportClass.AcaoRelatorio acao = FuncoesDesktop.GetAcaoRelatorio();
                if (acao == Reports.ReportClass.AcaoRelatorio.Nenhuma)
                    return;

                using (Reports.ReportClass.DevolucaoFornecedorRpt report = new Reports.ReportClass.DevolucaoFornecedorRpt())
                {
                    if (acao == Reports.ReportClass.AcaoRelatorio.ExportarPdf)
                        report.PathExportar = FuncoesDesktop.SalvarArquivo("PDF");

                    else if (acao == Reports.ReportClass.AcaoRelatorio.EnviarEmail)
                        report.PathExportar = FuncoesDesktop.GetNovoPathPdfEmail($"DevolucaoFornecedor_{carga.IdEmpresa:D3}-{carga.Id}");
                    // Only the PDF action stops on an empty path.
                    if (acao == Reports.ReportClass.AcaoRelatorio.ExportarPdf && Funcoes.IsNull(report.PathExportar)) return;

                    report.Acao = acao;
                    report.Imprimir(carga);

                    // A preview opens the prepared report in a viewer tab.
                    if (report.Acao == Reports.ReportClass.AcaoRelatorio.Visualizar)
                    {
                        PantherTabs.Instancia.AbrirAba(typeof(VisualizadorRelatorio_Window), $"Devolução ao Fornecedor {carga.Id:N0} - Impressão", report.PathPrepared);
                    }
                    else if (acao == Reports.ReportClass.AcaoRelatorio.EnviarEmail)
                    {
                        Email_Window.AtributosEnvioEmail atributos = new Email_Window.AtributosEnvioEmail();
                        atributos.Destinatario = carga.Fornecedor.Email;
                        // Example subject for company 7 and id 1234 in pt-BR: "[Name] Devolução ao
                        // Fornecedor N. 007/1.234".
                        atributos.Assunto = $"[{Business.Sessao.Current.Acesso.Empresa.NomeFantasia}] Devolução ao Fornecedor N. {carga.IdEmpresa:D3}/{carga.Id:N0}";
                        // The attachment is the file the report exported to the path built above.
                        atributos.Anexos = new System.Collections.Generic.List<string> { report.PathExportar };

                        PantherTabs.Instancia.AbrirAba(typeof(Email_Window), $"Enviar Email - Devolução ao Fornecedor N. {carga.Id:N0}", atributos);
                    }
                }
            });
        }
        #endregion

        #region FORNECEDOR
        private void TxtFornecedorId_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            DevolucaoFornecedor_ViewModel contexto = (DevolucaoFornecedor_ViewModel)DataContext;

            if (contexto.IsBusy || !contexto.PermiteTrocarFornecedor)
                return;

            // F3 opens the supplier list; the key is marked handled so the box does not also
            // receive it.
            if (e.Key == Key.F3)
            {
                e.Handled = true;
                Button_Click(BtnFornecedor, e);
            }
        }

        /// <summary>
        /// Resolves the typed supplier when the box loses focus. Empty or "0" removes a supplier
        /// only if one is set; text equal to the current id does nothing.
        /// </summary>
        private void TxtFornecedorId_LostFocus(object sender, RoutedEventArgs e)
        {
            DevolucaoFornecedor_ViewModel contexto = (DevolucaoFornecedor_ViewModel)DataContext;

            if (contexto.IsBusy || !contexto.PermiteTrocarFornecedor)
                return;

            string texto = TxtFornecedorId.Text.Trim();
            Pessoa fornecedor = contexto.DevolucaoSelecionada.Fornecedor;

            if (texto.IsNull() || texto == "0")
            {
                if (fornecedor?.Id > 0)
                    contexto.DevolucaoSelecionada.Fornecedor = new Pessoa();

                AtualizarFornecedorId(contexto);
                return;
            }

            if (texto == (fornecedor?.Id ?? 0).ToString())
                return;

            FuncoesDesktop.ExecuteSafe(() =>
            {
                Pessoa pessoa = null;
                // Example: "1.234-5" gives "12345", which differs from the text, so no id lookup;
                // it has neither 11 nor 14 digits, so no second lookup, and the supplier list
                // opens.
                string somenteNumeros = texto.OnlyNumber(false);

                using (Conexao conn = new Conexao())
                {
                    // Digit-only text is first tried as a person id.
                    if (somenteNumeros == texto)
                        pessoa = new PessoaDal(conn).Carregar(texto.StrToLongDef(0), CargaBusca.Simples);

                    if (pessoa == null)
                    {
                        // The digits are tried with the lookup that takes a string only when there
                        // are exactly 11 or 14 of them.
                        if (somenteNumeros.Length == 11 || somenteNumeros.Length == 14)
                            pessoa = new PessoaDal(conn).Carregar(somenteNumeros, CargaBusca.Simples);
                    }
                }

                if (pessoa != null)
                {
                    contexto.DevolucaoSelecionada.Fornecedor = pessoa;
                    AtualizarFornecedorId(contexto);
                }
                else
                    Button_Click(BtnFornecedor, e);
            });
        }

        /// <summary>Mostra o código do fornecedor na caixinha de texto (zero vira vazio).</summary>
        private void AtualizarFornecedorId(DevolucaoFornecedor_ViewModel contexto)
        {
            long valor = contexto.DevolucaoSelecionada?.Fornecedor?.Id ?? 0;
            TxtFornecedorId.Text = valor > 0 ? valor.ToString() : string.Empty;
        }
        #endregion

        #region NATUREZA
        /// <summary>
        /// F3 opens the nature list; Delete clears the nature but is not marked handled, so the box
        /// still receives the key.
        /// </summary>
        private void TxtNatureza_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            DevolucaoFornecedor_ViewModel contexto = (DevolucaoFornecedor_ViewModel)DataContext;

            if (contexto.IsBusy || !contexto.IsEditando)
                return;

            if (e.Key == Key.F3)
            {
                e.Handled = true;
                Button_Click(BtnNatureza, e);
            }
            else if (e.Key == Key.Delete)
                contexto.DevolucaoSelecionada.NaturezaOperacao = null;
        }
        #endregion
    }
}
