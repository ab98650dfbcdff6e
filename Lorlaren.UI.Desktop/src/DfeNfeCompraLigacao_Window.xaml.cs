/*
 * Drives a window that links the items of an incoming Dfe to registered products and to purchase
 * fulfillments ("atendimentos"), using a DfeTerceiro_ViewModel as its data context. Every view
 * model command raises AntesExecutarComando first, where the window can ask the user or set
 * ComandoCancelado to veto it, and DepoisExecutarComando afterwards, where it reports failures,
 * refreshes the grids, restores the selection and chains further commands. Grid, key and button
 * handlers turn user actions into those commands or into modal searches. Tabs opened here to
 * register a product or a person are remembered in AbasAguardando, so that when PantherTabs
 * reports one closed, its LastTag result is fed back into the view model.
 */
using MahApps.Metro.Controls;
using Lorlaren.Business;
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
using System.Windows.Data;
using System.Windows.Input;

namespace Lorlaren.UI.Desktop.Window
{
    public partial class DfeNfeCompraLigacao_Window : MetroWindow, IPantherWindow
    {
        public DfeNfeCompraLigacao_Window()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Reentry guard for GradeResultado_CellEditEnding: it is set before the background task
        /// starts and reset in its finally block, so a second edit that ends meanwhile is ignored.
        /// </summary>
        bool _Editando = false;
        /// <summary>
        /// ProdutoCodigo of the item that was selected before AutoRelacionar or AutoAtender ran,
        /// kept so DepoisExecutarComando can reselect the same item after the refresh; empty means
        /// there is nothing to restore.
        /// </summary>
        string codigoFornecedor = string.Empty;

        private bool AguardandoAba { get; set; }
        #region <IPantherWindow>

        /// <summary>
        /// Handlers are attached before InicializarDfeEntradaCommand runs, so its after-hook fires
        /// and starts the first auto-relation. LastTag must be a Dfe at this point or the cast
        /// throws.
        /// </summary>
        public void OnInitialized(object sender, RoutedEventArgs e)
        {
            DfeTerceiro_ViewModel _contexto = new DfeTerceiro_ViewModel();
            _contexto.AntesExecutarComando += AntesExecutarComando;
            _contexto.DepoisExecutarComando += DepoisExecutarComando;
            _contexto.DfeSelecionado = (Dfe)PantherTabs.Instancia.LastTag;
            this.DataContext = _contexto;
            _contexto.InicializarDfeEntradaCommand.Execute(null);
            // Subscribes to every tab close in the application; AoFecharUmaAba removes the
            // subscription when this window's own tab closes.
            PantherTabs.Instancia.AoFecharUmaAba += AoFecharUmaAba;
        }
        public void PantherPreviewKeyDown(object sender, KeyEventArgs e) {}
        public string AbaUuid { get; set; }
        #endregion <IPantherWindow>

        #region <Eventos>

        /// <summary>
        /// Ids of tabs whose closing should feed a result back here; Button_Click clears the list
        /// before adding, so at most one id is held at a time.
        /// </summary>
        public List<string> AbasAguardando { get; set; } = new List<string>();

        /// <summary>
        /// Runs for any tab that closes, not only those opened here, so the id is checked against
        /// this window's own tab and against AbasAguardando.
        /// </summary>
        public async void AoFecharUmaAba(object sender, EventArgs e)
        {
            // Closing this window's own tab detaches the handler, so a closed window no longer
            // reacts to other tabs.
            if ((e as PantherEventArgs).Texto == AbaUuid)
            {
                PantherTabs.Instancia.AoFecharUmaAba -= AoFecharUmaAba;
                return;
            }
            DfeTerceiro_ViewModel _contexto = (DfeTerceiro_ViewModel)this.DataContext;
            string texto = ((PantherEventArgs)e).Texto;
            if (AbasAguardando.Contains(texto))
            {
                // Tag is cleared first so a value from an earlier command is not reused when
                // LastTag is neither a Produto nor a Pessoa.
                _contexto.Tag = null;

                if (PantherTabs.Instancia.LastTag is Produto)
                {
                    // A product saved in the registration tab becomes Tag and is handed to
                    // CadastrarProdutoCommand.
                    _contexto.Tag = PantherTabs.Instancia.LastTag as Produto;
                    _contexto.CadastrarProdutoCommand.Execute(null);
                }
                else if (PantherTabs.Instancia.LastTag is Pessoa)
                {
                    // For a person the handler waits half a second, then makes LastTag the emitter
                    // and reruns auto-relation. Being async void, an exception after the await is
                    // not returned to the event raiser.
                    await Task.Delay(500);
                    _contexto.DfeSelecionado.Emitente = (Pessoa)PantherTabs.Instancia.LastTag;
                    _contexto.AutoRelacionarCommand.Execute(null);
                }
            }
        }

        /// <summary>
        /// Pre-command hook: each branch decides whether the command about to run goes ahead by
        /// setting ComandoCancelado, mostly from a Yes/No prompt where No cancels.
        /// </summary>
        private void AntesExecutarComando(object sender, EventArgs e)
        {
            DfeTerceiro_ViewModel _contexto = (DfeTerceiro_ViewModel)sender;
            if (_contexto.ComandoExecutado == _contexto.AutoRelacionarCommand || _contexto.ComandoExecutado == _contexto.AutoAtenderCommand)
            {
                // Only when nothing has cancelled yet, the selected item's supplier code is
                // remembered and the selection is cleared; an item without a code leaves
                // codigoFornecedor empty.
                if (_contexto.ComandoCancelado == false)
                {
                    codigoFornecedor = string.Empty;
                    if (_contexto.DfeItemSelecionado != null && Funcoes.IsNotNull(_contexto.DfeItemSelecionado.ProdutoCodigo))
                    {
                        codigoFornecedor = _contexto.DfeItemSelecionado.ProdutoCodigo;
                    }

                    _contexto.DfeItemSelecionado = null;
                }
            }
            else if (_contexto.ComandoExecutado == _contexto.RemoverAtendimentoCommand)
            {
                // Without a selected fulfillment the command is cancelled and the user warned
                // instead of asked.
                if (_contexto.AtendimentoCompraSelecionado == null)
                {
                    _contexto.ComandoCancelado = true;
                    LorlarenMessageBox.LorlarenBox.Show("Nenhum atendimento selecionado para remover", "Remover atendimento", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                _contexto.ComandoCancelado = LorlarenMessageBox.LorlarenBox.Show("Deseja remover o atendimento selecionado?", "Remover atendimento", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No;
            }
            else if (_contexto.ComandoExecutado == _contexto.RelacionarItemCommand)
            {
                // Relating needs a target item, so a missing selection cancels silently.
                _contexto.ComandoCancelado = (_contexto.DfeItemSelecionado == null);
            }
            else if (_contexto.ComandoExecutado == _contexto.AdicionarAtendimentoCompraCommand)
            {
                // Dispatcher.Invoke is synchronous, so the selected pending row is read on the UI
                // thread before the command continues; Tag receives that row, and a missing row
                // cancels the command.
                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                {
                    if (GradePendencias.SelectedItem == null)
                    {
                        _contexto.ComandoCancelado = true;
                    }

                    _contexto.Tag = GradePendencias.SelectedItem;
                }));
            }
            else if (_contexto.ComandoExecutado == _contexto.AutoAtenderItemCommand)
            {
                 _contexto.ComandoCancelado = LorlarenMessageBox.LorlarenBox.Show("Deseja auto atender este item?", "Auto-atender item", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No;
            }
            else if (_contexto.ComandoExecutado == _contexto.RemoverAtendimentosItemCommand)
            {
                 _contexto.ComandoCancelado = LorlarenMessageBox.LorlarenBox.Show("Deseja remover os atendimentos deste item?", "Remover atendimentos do item", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No;
            }
            else if (_contexto.ComandoExecutado == _contexto.RemoverAtendimentosCommand)
            {
                 _contexto.ComandoCancelado = LorlarenMessageBox.LorlarenBox.Show("Deseja remover todos os atendimentos?", "Remover atendimentos", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No;
            }
        }

        /// <summary>
        /// Post-command hook: nothing happens after a cancelled command, and a failed one only
        /// shows RespostaComando.
        /// </summary>
        private void DepoisExecutarComando(object sender, EventArgs e)
        {
            DfeTerceiro_ViewModel _contexto = (DfeTerceiro_ViewModel)sender;
            if (_contexto.ComandoCancelado)
                return;

            if (_contexto.Sucesso == false)
            {
                LorlarenMessageBox.LorlarenBox.Show(_contexto.RespostaComando, "Processo não executado", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            if (_contexto.ComandoExecutado == _contexto.AutoRelacionarCommand || _contexto.ComandoExecutado == _contexto.AutoAtenderCommand)
            {
                // Runs on the UI thread: refresh and focus the result grid, select the first item,
                // then, if a supplier code was remembered, switch to the item with that code.
                // Example: remembered "A12" with items A10 and A12 ends on A12; if no item
                // matches, Find returns null and nothing stays selected.
                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                {
                    GradeResultado.Items.Refresh();
                    FuncoesDesktop.SetarFoco(GradeResultado);

                    // Pra servir para o efeito de "turbinar" a digitação do descrito do produto e dar enter de "cara"
                    if (_contexto.DfeSelecionado.Itens.Any())
                        _contexto.DfeItemSelecionado = _contexto.DfeSelecionado.Itens.First();

                    if (Funcoes.IsNotNull(codigoFornecedor))
                    {
                        _contexto.DfeItemSelecionado = _contexto.DfeSelecionado.Itens.Find(i => i.ProdutoCodigo == codigoFornecedor);
                    }
                }));
            }
            else if (_contexto.ComandoExecutado == _contexto.ConferirLigacoesCommand)
            {
                // AtualizarProdutosCommand runs first and passes through both hooks itself,
                // landing in the refresh branch below; then a tab is opened whose title holds
                // Numero with group separators (12345 becomes "12,345" or "12.345" by culture),
                // and this tab is closed.
                _contexto.AtualizarProdutosCommand.Execute(null);
                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                {
                    PantherTabs.Instancia.AbrirAba(typeof(DfeCadastro_Window), string.Format("Entrada de NFe - {0:N0}", _contexto.DfeSelecionado.Numero), _contexto.DfeSelecionado, null);
                    PantherTabs.Instancia.FecharAba(AbaUuid);
                }));
            }

            else if (new List<ICommand>() { _contexto.AdicionarAtendimentoCompraCommand, _contexto.RemoverAtendimentoCommand, _contexto.RemoverAtendimentosItemCommand,
                _contexto.AutoAtenderItemCommand, _contexto.RemoverItemCommand, _contexto.RelacionarItemCommand, _contexto.AtualizarProdutosCommand }.Contains(_contexto.ComandoExecutado))
            {
                // For these commands both grids are refreshed on the UI thread and the pending
                // list is reloaded; the list includes AtualizarProdutosCommand, so the run started
                // by ConferirLigacoes also ends here.
                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                {
                    GradeResultado.Items.Refresh();
                    GradeAtendimento.Items.Refresh();
                }));

                _contexto.CarregarPendenciasAtendimentoCommand.Execute(null);
            }
            else if (_contexto.ComandoExecutado == _contexto.InicializarDfeEntradaCommand)
            {
                // Finishing initialization turns editing on and starts auto-relation right away,
                // which again goes through both hooks.
                _contexto.IsEditando = true;
                _contexto.AutoRelacionarCommand.Execute(null);
            }
        }

        /// <summary>
        /// Each selection change empties the pending list; it is reloaded only when an item is
        /// selected and PanelAtendimentos is open, so with the panel closed it stays null until a
        /// double click.
        /// </summary>
        private void GradeResultado_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            DfeTerceiro_ViewModel _contexto = (DfeTerceiro_ViewModel)this.DataContext;
            FuncoesDesktop.ExecuteSafe(() =>
            {
                if (_contexto.IsBusy)
                    return;

                try
                {
                    _contexto.PendenciasAtendimento = null;
                    if (_contexto.DfeItemSelecionado == null || !PanelAtendimentos.IsOpen)
                        return;

                    _contexto.CarregarPendenciasAtendimentoCommand.Execute(null);
                }
                catch (Exception theException)
                {
                    Funcoes.GravarLog(theException);
                    LorlarenMessageBox.LorlarenBox.Show(theException.Message, "", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            });
        }

        private void GradeResultado_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            DfeTerceiro_ViewModel _contexto = (DfeTerceiro_ViewModel)this.DataContext;
            FuncoesDesktop.ExecuteSafe(() =>
            {
                if (_contexto.IsBusy)
                    return;

                _contexto.CarregarPendenciasAtendimentoCommand.Execute(null);
                // The list is loaded before the panel opens, so it shows current data for the
                // clicked item.
                PanelAtendimentos.IsOpen = true;
            });
        }

        /// <summary>
        /// Keyboard shortcuts: F3 searches, F4 registers, and Enter on the result grid acts as Tab.
        /// All are ignored while the view model is busy.
        /// </summary>
        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            DfeTerceiro_ViewModel _contexto = (DfeTerceiro_ViewModel)this.DataContext;
            FuncoesDesktop.ExecuteSafe(() =>
            {
                if (_contexto.IsBusy)
                    return;

                if (e.Key == Key.F3)
                {
                    // On the grid F3 means product search; any other sender is passed as itself,
                    // and Button_Click acts only for the emitter controls and its listed buttons.
                    if (sender == GradeResultado)
                        Button_Click(BtnPesquisarProduto, e);
                    else
                        Button_Click(sender, e);
                }
                else if (e.Key == Key.F4)
                {
                    if (sender == GradeResultado)
                        Button_Click(BtnCadastrarProduto, e);
                    else if (sender == BtnEmitente_Localizar || sender == TxtEmitenteId || sender == TxtEmitenteRazao)
                        Button_Click(BtnEmitenteCadastrar, e);
                }

                else if (e.Key == Key.Enter && sender == GradeResultado)
                {
                    // Enter is marked handled and a synthetic Tab KeyDown is pushed through
                    // InputManager, so focus moves to the next cell instead of the DataGrid's
                    // default move to the next row.
                    e.Handled = true;
                    KeyEventArgs keyEventArgs = new KeyEventArgs(Keyboard.PrimaryDevice, Keyboard.PrimaryDevice.ActiveSource, 0, Key.Tab)
                    {
                        RoutedEvent = Keyboard.KeyDownEvent
                    };
                    InputManager.Current.ProcessInput(keyEventArgs);
                }
            });
        }

        /// <summary>
        /// Shared click handler that picks its action by comparing the sender with known controls;
        /// TextBox_PreviewKeyDown also calls it with a remapped sender.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            DfeTerceiro_ViewModel _contexto = (DfeTerceiro_ViewModel)this.DataContext;
            FuncoesDesktop.ExecuteSafe(() =>
            {
                if (_contexto.IsBusy)
                    return;

                if (sender == BtnEmitente_Localizar || sender == TxtEmitenteId || sender == TxtEmitenteRazao)
                {
                    PessoaListagem_Window win = new PessoaListagem_Window();
                    win._TipoDePessoaBusca = PessoaListagem_Window.TipoDePessoaBusca.Fornecedor;
                    // Modal supplier search; Tag holds the chosen Pessoa and stays null when
                    // closed without a choice, leaving the emitter unchanged.
                    win.ShowDialog();
                    if (win.Tag != null)
                    {
                        _contexto.DfeSelecionado.Emitente = (Pessoa)win.Tag;
                    }
                }
                else if (sender == BtnPesquisarProduto)
                {
                    ProdutoListagem_Window win = new ProdutoListagem_Window();
                    // The search leaves OcultarForaDeLinha off and OcultarInativos on before
                    // opening, and a chosen product is related to the current item.
                    win.OcultarForaDeLinha = false;
                    win.OcultarInativos = true;
                    win.ShowDialog();
                    if (win.Tag != null)
                    {
                        _contexto.RelacionarItemCommand.Execute((Produto)win.Tag);
                    }
                }
                else if (sender == BtnCadastrarProduto)
                {
                    // A new Produto is built from the selected item and opened in a registration
                    // tab; recording that tab makes AoFecharUmaAba pass the saved product to
                    // CadastrarProdutoCommand when it closes.
                    Produto _novo = DfeItemBll.DfeItemToNovoProduto(_contexto.DfeItemSelecionado);
                    string _aba = PantherTabs.Instancia.AbrirAba(typeof(ProdutoCadastro_Window), null, _novo);
                    AbasAguardando.Clear();
                    AbasAguardando.Add(_aba);
                }
                else if (sender == BtnEmitenteCadastrar)
                {
                    // Only an emitter with Id 0 opens registration; pressing F4 for an emitter
                    // that already has an id does nothing.
                    if (_contexto.DfeSelecionado.Emitente.Id == 0)
                    {
                        string _aba = PantherTabs.Instancia.AbrirAba(typeof(PessoaCadastro_Window), null, _contexto.DfeSelecionado.Emitente);
                        AbasAguardando.Clear();
                        AbasAguardando.Add(_aba);
                    }
                }
            });
        }

        private void GradeResultado_CellEditEnding(object sender, System.Windows.Controls.DataGridCellEditEndingEventArgs e)
        {
            DfeTerceiro_ViewModel _contexto = (DfeTerceiro_ViewModel)this.DataContext;
            
            // The work runs on a background task, so the editor text and the column binding are
            // each read through a synchronous Dispatcher.Invoke before being used.
            FuncoesDesktop.ExecuteSafe(async () =>
            {
                if (this._Editando || _contexto.IsBusy)
                    return;

                try
                {
                    this._Editando = true;

                    await Task.Run(() =>
                    {
                        string value = string.Empty;

                        Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                        {
                            value = (e.EditingElement as System.Windows.Controls.TextBox).Text ?? string.Empty;
                        }));

                        Binding bind = null;
                        Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                        {
                            bind = (Binding)(e.Column as System.Windows.Controls.DataGridBoundColumn).Binding;
                        }));

                        // Editing the product id column: empty text or "0" unlinks the item; text
                        // that StrToLongDef turns into its -1 default, such as "abc" or a literal
                        // "-1", is rejected with a warning.
                        if (string.Equals(bind.Path.Path, "Produto.IdProxy", StringComparison.CurrentCultureIgnoreCase))
                        {
                            if (Funcoes.IsNull(value) || value == "0")
                            {
                                _contexto.DesrelacionarItemCommand.Execute(null);
                                return;
                            }

                            if (Funcoes.IsNotNull(value) && Funcoes.StrToLongDef(value, -1) == -1)
                            {
                                LorlarenMessageBox.LorlarenBox.Show("Valor inválido. Informe um Id válido de um produto cadastrado", "Linkar Produto", MessageBoxButton.OK, MessageBoxImage.Warning);
                                return;
                            }

                            // long.Parse is reached only after the check above, so the text is
                            // known to be numeric here.
                            long IdProduto = long.Parse(value);
                            Produto _item;
                            // The connection is disposed as soon as the product is loaded.
                            using (Conexao _cx = new Conexao())
                            {
                                ProdutoDal _dal = new ProdutoDal(_cx);
                                _item = _dal.Carregar(IdProduto);
                            }

                            if (_item == null)
                            {
                                // Example: typing "25" with no product 25 warns and leaves the
                                // item linked to an empty Produto.
                                LorlarenMessageBox.LorlarenBox.Show("Valor inválido. Informe um Id válido de um produto cadastrado", "Linkar Produto", MessageBoxButton.OK, MessageBoxImage.Warning);
                                _contexto.DfeItemSelecionado.Produto = new Produto();
                                return;
                            }

                            _contexto.RelacionarItemCommand.Execute(_item);
                        }
                        else if (string.Equals(bind.Path.Path, "DadosCompra.Conversao", StringComparison.CurrentCultureIgnoreCase))
                        {
                            // Editing the conversion column: the parsed value replaces Conversao,
                            // with unparsable text becoming 0. When it differs from the old value
                            // and the linked product has Id above 0, the item is related again.
                            // Example: 1 changed to 12 with product 40 reruns
                            // RelacionarItemCommand with product 40; a null Produto makes the
                            // comparison false.
                            decimal valorOriginal = _contexto.DfeItemSelecionado.DadosCompra.Conversao;
                            decimal valorEditado = Funcoes.StrToDecimalDef(value.ToString(), 0);

                            _contexto.DfeItemSelecionado.DadosCompra.Conversao = Funcoes.StrToDecimalDef(value.ToString(), 0);
                            if (valorOriginal != valorEditado)
                            {
                                if (_contexto.DfeItemSelecionado.Produto?.Id > 0)
                                {
                                    _contexto.RelacionarItemCommand.Execute(_contexto.DfeItemSelecionado.Produto);
                                }
                            }
                        }
                    });
                }
                catch (Exception theException)
                {
                    // Awaiting the task rethrows exceptions from inside it, so they are logged and
                    // shown here, and the finally block always releases _Editando.
                    Funcoes.GravarLog(theException);
                    LorlarenMessageBox.LorlarenBox.Show(theException.Message, "Linkar Produto", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                finally
                {
                    this._Editando = false;
                }
            });
        }

        /// <summary>
        /// Double-clicking a fulfillment removes it, which still passes through the Yes/No
        /// confirmation in AntesExecutarComando.
        /// </summary>
        private void GradeAtendimento_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            DfeTerceiro_ViewModel _contexto = this.DataContext as DfeTerceiro_ViewModel;
            FuncoesDesktop.ExecuteSafe(() =>
            {
                if (_contexto.IsBusy)
                    return;

                if (_contexto.AtendimentoCompraSelecionado != null)
                {
                    _contexto.RemoverAtendimentoCommand.Execute(null);
                }
            });
        }

        /// <summary>
        /// No IsBusy check here; AntesExecutarComando cancels the add when no pending row is
        /// selected.
        /// </summary>
        private void GradePendencias_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            FuncoesDesktop.ExecuteSafe(() =>
            {
                DfeTerceiro_ViewModel _contexto = this.DataContext as DfeTerceiro_ViewModel;
                _contexto.AdicionarAtendimentoCompraCommand.Execute(null);
            });
        }

        /// <summary>
        /// Opens the selected item's linked product for editing only when the session grants
        /// NivProdutoAlterar; the tab is not put in AbasAguardando, so closing it triggers no
        /// follow-up here.
        /// </summary>
        private void BtnAlterarItem_Click(object sender, RoutedEventArgs e)
        {
            DfeTerceiro_ViewModel _contexto = (DfeTerceiro_ViewModel)this.DataContext;
            Lorlaren.UI.Desktop.Shared.FuncoesDesktop.ExecuteSafe(() =>
            {
                if (_contexto.IsBusy)
                    return;

                if (_contexto.DfeItemSelecionado == null)
                    return;

                if (Sessao.Current.PermiteAcesso(NivelAcessoBll.NivProdutoAlterar) == false)
                    return;

                PantherTabs.Instancia.AbrirAba(typeof(ProdutoCadastro_Window), null, _contexto.DfeItemSelecionado.Produto);
            });
        }
        #endregion
    }
}
