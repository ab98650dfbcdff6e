/*
 * Drives the screen for fiscal documents received from other issuers: it relates each document
 * item to a product, allocates item quantities to the issuer's open purchase order lines, and
 * posts the stock entry with its movements, order fulfilment and average cost. Apart from the XML
 * import, each command checks IsBusy, runs its work through Task.Run, and raises
 * AntesExecutarComando, whose handlers may set ComandoCancelado or fill Tag. In finally it clears
 * IsBusy, refreshes command state and raises DepoisExecutarComando, and errors end up as text in
 * RespostaComando instead of propagating. Most commands act on the shared DfeSelecionado and
 * DfeItemSelecionado, and the allocation commands change each item's DadosAtendimentos only in
 * memory until SalvarEntradaEstoqueCommand works them through in the database. Tag carries data
 * both ways: the view supplies a product or a purchase order line through it, and the invoice and
 * freight commands return their result in it.
 */
using Lorlaren.Business;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Core.Model.SearchEdit;
using Lorlaren.Excel.Core;
using Lorlaren.Tools;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Lorlaren.UI.ViewModel
{
    public partial class DfeTerceiro_ViewModel : Dfe_ViewModel
    {
        #region Variaveis, Constructors, Overrides

        /// <summary>
        /// Open purchase order lines of the emitter shown for manual allocation, filled by
        /// CarregarPendenciasAtendimento(bool) with each line's in-memory AtendendoProxy already
        /// computed.
        /// </summary>
        private List<CompraPedidoItem> _PendenciasAtendimento;
        private DfeItemCompraAtendimento _AtendimentoCompraSelecionado;
        /// <summary>
        /// Equals compares these List instances by reference, so assigning a new list always
        /// notifies. Reassigning the same instance after changing its contents does not notify.
        /// </summary>
        public List<CompraPedidoItem> PendenciasAtendimento { get => _PendenciasAtendimento; set { if (Equals(_PendenciasAtendimento, value)) return; _PendenciasAtendimento = value; Lorlaren_NotifyPropertyChanged(nameof(PendenciasAtendimento)); } }
        /// <summary>
        /// The allocation picked in the view, which RemoverAtendimentoCommand takes out of the
        /// selected item's DadosAtendimentos.
        /// </summary>
        public DfeItemCompraAtendimento AtendimentoCompraSelecionado { get => _AtendimentoCompraSelecionado; set { if (Equals(_AtendimentoCompraSelecionado, value)) return; _AtendimentoCompraSelecionado = value; Lorlaren_NotifyPropertyChanged(nameof(AtendimentoCompraSelecionado)); } }

        private bool _NivelGerarFaturas;
        /// <summary>
        /// Besides its own name, the setter raises PermiteGerarFaturas, because that public flag is
        /// derived from this private level and the view binds to the flag, not to the level.
        /// </summary>
        private bool NivelGerarFaturas { get => _NivelGerarFaturas; set { if (NivelGerarFaturas == value) return; _NivelGerarFaturas = value; Lorlaren_NotifyPropertyChanged(nameof(PermiteGerarFaturas)); Lorlaren_NotifyPropertyChanged(nameof(NivelGerarFaturas)); } }

        private bool _NivelConfirmarEstoque;
        /// <summary>
        /// Raises PermiteConfiramarEstoque together with the level so that bindings on the derived
        /// flag pick up the new permission.
        /// </summary>
        private bool NivelConfirmarEstoque { get => _NivelConfirmarEstoque; set { if (NivelConfirmarEstoque == value) return; _NivelConfirmarEstoque = value; Lorlaren_NotifyPropertyChanged(nameof(PermiteConfiramarEstoque)); Lorlaren_NotifyPropertyChanged(nameof(NivelConfirmarEstoque)); } }

        private bool _NivelConhecimentoTransporte;
        /// <summary>
        /// Raises PermiteConhecimentoTransporte together with the level, for the same reason as the
        /// other two permission setters.
        /// </summary>
        private bool NivelConhecimentoTransporte { get => _NivelConhecimentoTransporte; set { if (NivelConhecimentoTransporte == value) return; _NivelConhecimentoTransporte = value; Lorlaren_NotifyPropertyChanged(nameof(PermiteConhecimentoTransporte)); Lorlaren_NotifyPropertyChanged(nameof(NivelConhecimentoTransporte)); } }
        /// <summary>
        /// The Permite flags combine the user's permission with IsNotBusy. Nothing recomputes them
        /// when IsBusy changes, so they only refresh when a notification for them is raised, as
        /// CanExecuteAllCommands does for some of them.
        /// </summary>
        public bool PermiteGerarFaturas { get => IsNotBusy && NivelGerarFaturas; }
        public bool PermiteConfiramarEstoque { get => IsNotBusy && NivelConfirmarEstoque; }
        public bool PermiteConhecimentoTransporte { get => IsNotBusy && NivelConhecimentoTransporte; }

        /// <summary>
        /// Passes false to the base view model. It reads every permission from the current session
        /// once, at construction, so permission changes made later in the session are not seen by
        /// an open screen.
        /// </summary>
        public DfeTerceiro_ViewModel()
            : base(false)
        {
            // The three base levels govern create, change and delete of the document itself. The
            // levels below gate the extra actions of this screen.
            NivelCadastrar = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivDfeNfentradaCadastrar); // Nota fiscal de terceiros - cadastrar documento
            NivelAlterar = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivDfeNfentradaAlterar); // Nota fiscal de terceiros - alterar documento
            NivelExcluir = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivDfeNfentradaExcluir); // Nota fiscal de terceiros - excluir documento

            NivelGerarFaturas = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivContasPagarCadastrar); // Usuário pode salvar faturas
            NivelConfirmarEstoque = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivDfeNfentradaConfirmarEstoque); // Usuário pode dar entrada na nota fiscal
            NivelConhecimentoTransporte = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivConhecimentoTransporteCadastro); // Usuário pode gerar conhecimento de transporte na nota fiscal

            // Marks the selected document with the view model's own EmissaoPropria flag, which
            // GerarFaturas and ConhecimentoTransporte reject when set.
            DfeSelecionado.EmissaoPropria = IsEmissaoPropria;
            // The initial search window starts 60 days before today, so a fresh screen lists only
            // recent documents.
            FiltroEmissaoI = DateTime.Today.AddDays(-60);
        }

        /// <summary>
        /// Runs before and after every command body. It refreshes the command state of the base and
        /// re-raises the derived flags and item properties that the commands below change without
        /// their own notification.
        /// </summary>
        public override void CanExecuteAllCommands()
        {
            base.CanExecuteAllCommands();
            Lorlaren_NotifyPropertyChanged(nameof(PermiteGerarFaturas));
            Lorlaren_NotifyPropertyChanged(nameof(PermiteConhecimentoTransporte));
            // Re-raising DfeItemSelecionado makes bindings reread the whole item after commands
            // replace its Produto, DadosCompra or DadosAtendimentos.
            Lorlaren_NotifyPropertyChanged(nameof(DfeItemSelecionado));
            // The dotted path targets bindings on the selected item's allocated quantity, which
            // changes whenever allocations are added or removed.
            Lorlaren_NotifyPropertyChanged($"{nameof(DfeItemSelecionado)}.{nameof(DfeItem.QuantidadeCompraAtendida)}");
        }

        #endregion // Variaveis, Constructors, Overrides

        #region InicializarDfeEntradaCommand

        private ICommand _InicializarDfeEntradaCommand;
        /// <summary>
        /// The command parameter is ignored; the command always works on DfeSelecionado.
        /// </summary>
        public ICommand InicializarDfeEntradaCommand { get { return _InicializarDfeEntradaCommand ?? (_InicializarDfeEntradaCommand = new CommandHandler((_dfe) => InicializarDfeEntradaCommandExecute())); } }
        /// <summary>
        /// async void lets the command fire and forget. The whole body runs in a Task.Run lambda
        /// whose try/catch turns any exception, including the ArgumentExceptions used as user
        /// messages, into RespostaComando text, so nothing escapes to the caller.
        /// </summary>
        private async void InicializarDfeEntradaCommandExecute()
        {
            // Setting IsBusy before Task.Run closes the gap in which a second click could pass the
            // check before the background task starts.
            if (IsBusy) return;
            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, inicializando...";
                    CanExecuteAllCommands();
                    ComandoExecutado = _InicializarDfeEntradaCommand;
                    // Handlers of AntesExecutarComando run on the background thread and can veto
                    // by setting ComandoCancelado. A return here still runs finally, so the busy
                    // state is cleared and DepoisExecutarComando is raised, but Sucesso is not
                    // set.
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado) return;

                    if (DfeSelecionado != null)
                    {
                        // A missing nature of operation, or one with Id 0, gets the purchase
                        // default from the DFe configuration. An existing one is kept.
                        if (DfeSelecionado.NaturezaOperacao == null || DfeSelecionado.NaturezaOperacao.Id == 0)
                            DfeSelecionado.NaturezaOperacao = Configuracao.Current.ConfiguracaoDfe.NaturezaOperacaoCompra;

                        using (Conexao conn = new Conexao())
                        {
                            // The emitter is looked up by the CNPJ that came with the document.
                            // When no registered person matches, the emitter data from the
                            // document stays as it is.
                            Pessoa emitente = new PessoaDal(conn).Carregar(DfeSelecionado.Emitente.Cnpj);
                            if (emitente != null)
                                DfeSelecionado.Emitente = emitente;

                            // The null-conditional chain makes the lifted comparison false when
                            // any link is null, so only addresses that carry an IBGE city code
                            // above zero have their city replaced by the registered one.
                            if (DfeSelecionado.EnderecoEntrega?.Endereco?.Cidade?.Ibge > 0L)
                                DfeSelecionado.EnderecoEntrega.Endereco.Cidade = new CidadeDal(conn).CarregarIbge(DfeSelecionado.EnderecoEntrega.Endereco.Cidade.Ibge);

                            // Same resolution for the pickup address, on the same connection.
                            if (DfeSelecionado.EnderecoRetirada?.Endereco?.Cidade?.Ibge > 0L)
                                DfeSelecionado.EnderecoRetirada.Endereco.Cidade = new CidadeDal(conn).CarregarIbge(DfeSelecionado.EnderecoRetirada.Endereco.Cidade.Ibge);

                            if (!String.IsNullOrEmpty(DfeSelecionado.DadosTransporte?.Transportadora?.Cnpj))
                            {
                                // The carrier is loaded with CargaBusca.Grade. When its CNPJ is
                                // not found, the carrier from the XML is kept.
                                Pessoa transportadora = new PessoaDal(conn).Carregar(DfeSelecionado.DadosTransporte.Transportadora.Cnpj, CargaBusca.Grade);
                                if (transportadora != null)
                                    DfeSelecionado.DadosTransporte.Transportadora = transportadora;
                            }
                        }
                    }
                    // Sucesso is set even when there is no selected document, in which case
                    // nothing was loaded.
                    Sucesso = true;
                }
                catch (Exception ex)
                {
                    // Only the message reaches the user; the full exception goes to the log.
                    RespostaComando = ex.Message;
                    Funcoes.GravarLog(ex);
                }
                finally
                {
                    // These three steps run on success, on error and on cancellation alike, so the
                    // screen never stays locked in the busy state.
                    IsBusy = false;
                    CanExecuteAllCommands();
                    DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }

        /// <summary>
        /// Calcula a quantidade em atendimento, ainda em memória, para a pendência do pedido de compra
        /// </summary>
        private void CarregarPendenciasAtendimento(CompraPedidoItem pend)
        {
            pend.AtendendoProxy = DfeSelecionado.Itens.Sum(item => item.DadosAtendimentos.Where(atend => atend.PedidoCompraItem.Id != 0 && atend.PedidoCompraItem.Id == pend.Id).Sum(atend => atend.QuantidadeAtendimento));
        }

        /// <summary>
        /// Loads the emitter's open purchase order lines into PendenciasAtendimento, each with the
        /// quantity already allocated in memory. Without todosProdutos only the lines of the
        /// selected item's product are loaded.
        /// </summary>
        private void CarregarPendenciasAtendimento(bool todosProdutos)
        {
            // Opens its own connection, so callers that already hold one still get a separate
            // connection here.
            using (Conexao conn = new Conexao())
            {
                // The emitter is reloaded by Id before listing. Passing null as the product lists
                // lines of all products; otherwise only the selected item's product is used. When
                // no item is selected, the null-conditional also yields null, so all products are
                // listed.
                var pendencias = CompraPedidoItemBll.ListarAtendimentoPendente(new PessoaDal(conn).Carregar(DfeSelecionado.Emitente.Id), todosProdutos ? null : DfeItemSelecionado?.Produto, null, conn);
                // Each line gets its in-memory allocated quantity before the list is published, so
                // the view never shows a list without AtendendoProxy.
                pendencias.ForEach(CarregarPendenciasAtendimento);
                // Assigning a new list instance always raises the change notification.
                PendenciasAtendimento = pendencias;
            }
        }

        /// <summary>
        /// Counterpart of CarregarPendenciasAtendimento for lines without an Id: allocations are
        /// matched through the sale item instead of the purchase order line, and only those whose
        /// line Id is 0 count.
        /// </summary>
        private void CarregarPendenciasOcorrencia(CompraPedidoItem pend)
        {
            pend.AtendendoProxy = DfeSelecionado.Itens.Sum(item => item.DadosAtendimentos.Where(atend => atend.PedidoCompraItem.Id == 0 && atend.VendaItemProxy.Id == pend.VendaItem.Id).Sum(atend => atend.QuantidadeAtendimento));
        }
        #endregion

        #region ImportarXmlCommand

        private ICommand _ImportarXmlCommand;
        /// <summary>
        /// Unlike the other commands, this one hands busy text, cancellation support and execution
        /// to ExecutarComandoCompartilhado instead of its own try/catch/finally.
        /// </summary>
        public ICommand ImportarXmlCommand { get { return _ImportarXmlCommand ?? (_ImportarXmlCommand = new CommandHandler(() => ImportarXmlCommandExecute())); } }
        private async void ImportarXmlCommandExecute()
        {
            if (IsBusy) return;
            await Task.Run(() =>
            {
                // TokenCancel asks for a cancellation token, which the lambda receives and passes
                // to ImportarXmls so the import can be stopped while files are chosen or read.
                ExecutarComandoCompartilhado(new CommandExec()
                {
                    Command = _ImportarXmlCommand,
                    Text = "Aguarde. Selecione os XMLs no explorador de arquivos...",
                    TokenCancel = true
                }, tokenCancel =>
                {
                    using (Conexao conn = new Conexao())
                    {
                        // Each document is processed as the import yields it, all on the one
                        // connection opened above.
                        foreach (Dfe dfe in ImportarXmls(tokenCancel))
                        {
                            // The related purchase orders of each imported document are identified
                            // on one shared connection.
                            DfeBll.IdentificarPedidosDeCompraRelacionados(dfe, conn);
                        }
                    }
                    // The success message is set only after every imported document has been
                    // processed; an exception in the loop skips it.
                    ExibirMensagemSucesso = true;
                    MensagemSucesso = "Importação de XMLs concluída com sucesso!";
                });
            });
        }

        #endregion // ImportarXmlCommand

        #region AutoRelacionarCommand

        private ICommand _AutoRelacionarCommand;
        /// <summary>
        /// Fills in the product, purchase unit and conversion of every item automatically, first by
        /// barcode and then by the supplier code mapping. It only saves a product's missing
        /// barcode; the document itself is changed only in memory.
        /// </summary>
        public ICommand AutoRelacionarCommand { get { return _AutoRelacionarCommand ?? (_AutoRelacionarCommand = new CommandHandler(() => AutoRelacionarCommandExecute())); } }
        private async void AutoRelacionarCommandExecute()
        {
            if (IsBusy) return;
            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, auto-relacionando...";
                    CanExecuteAllCommands();
                    ComandoExecutado = _AutoRelacionarCommand;
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado) return;

                    // Se não existe selecione ou cadastre o emitente para fazer a auto-relação
                    if (DfeSelecionado.Emitente == null || DfeSelecionado.Emitente?.Id == 0L)
                        throw new ArgumentException("Selecione ou cadastre o emitente para fazer a auto-relação.");

                    using (Conexao conn = new Conexao())
                    {
                        // relacionamentos de códigos de fornecedores com produtos
                        var relacionamentos = new List<ProdutoFornecedor>();
                        // The mapping list stays empty unless the emitter has a positive Id, in
                        // which case all of that supplier's code mappings are loaded once and
                        // searched in memory for each item.
                        if (DfeSelecionado.Emitente?.Id > 0L) relacionamentos = new ProdutoFornecedorDal(conn).Listar(null, DfeSelecionado.Emitente, null);

                        // Se pesquisar na base pelos códigos, ean ou etc e relacionar ao fornecedor/dfe
                        foreach (var item in DfeSelecionado.Itens)
                        {
                            // Matches the item's supplier product code; Find returns the first
                            // mapping with that code, or null.
                            ProdutoFornecedor pf = relacionamentos.Find(i => i.CodigoFornecedor == item.ProdutoCodigo);

                            // A usable EAN always overrides any product already on the item. The
                            // text "SEM GTIN", compared without case, counts as no barcode. When
                            // the barcode is not registered, the item gets a blank Produto so the
                            // mapping below can still resolve it.
                            if (Funcoes.IsNotNull(item.CEan) && !String.Equals(item.CEan, "SEM GTIN", StringComparison.CurrentCultureIgnoreCase))
                                item.Produto = new ProdutoDal(conn).CarregarPeloCodigoBarras(item.CEan, CargaBusca.Completa) ?? new Produto();

                            // The supplier mapping is used only when the barcode did not resolve a
                            // product, so a barcode match wins over the mapping.
                            if (pf != null && item.Produto.Id <= 0L)
                            {
                                item.Produto = new ProdutoDal(conn).Carregar(pf.Produto.Id);
                                // When the mapped product has no barcode but the item carries a
                                // usable EAN, the EAN is stored on the product. It is saved on a
                                // second connection, and that save happens at once while the loop
                                // goes on.
                                if (Funcoes.IsNull(item.Produto.Barras) && Funcoes.IsNotNull(item.CEan) && !String.Equals(item.CEan, "SEM GTIN", StringComparison.CurrentCultureIgnoreCase))
                                {
                                    item.Produto.Barras = item.CEan;
                                    using (Conexao conn2 = new Conexao()) new ProdutoDal(conn2).Salvar(item.Produto);
                                }
                            }
                            // DadosCompra is created only when missing, so purchase data the user
                            // already entered is kept.
                            item.DadosCompra = item.DadosCompra ?? new DfeItemCompra(item);
                            if (item.Produto?.Id > 0L)
                            {
                                // The unit of measure is reloaded by Id so the item carries the
                                // full unit and not only its key.
                                item.Produto.UnidadeMedida = new UnidadeMedidaDal(conn).Carregar(item.Produto.UnidadeMedida.Id);
                                // The supplier cost is recomputed from the document's unit price
                                // and the product's purchase cost percentage. For example, unit
                                // price 10.00 and percentage 80: 10 × 100 / 80 = 12.50, then 12.50
                                // × (100 − 80) / 100 = 2.50, rounded to 2 places.
                                item.DadosCompra.ValorUnitario2 = Funcoes.Arredondar((item.ValorUnitario * 100 / item.Produto.CustoPorcentagemCompra) * ((100 - item.Produto.CustoPorcentagemCompra) / 100), 2);
                            }
                            // Runs even when no product was resolved, and then copies the unit of
                            // the blank product.
                            item.DadosCompra.UnidadeMedida = item.Produto.UnidadeMedida;

                            // The conversion always comes from the mapping, or is 1 when the item
                            // has no mapping, which overwrites any conversion typed earlier.
                            item.DadosCompra.Conversao = pf?.ConversaoUnidade ?? 1M;
                            // Guarantees a list, so the allocation commands can add to it without
                            // a null check.
                            item.DadosAtendimentos = item.DadosAtendimentos ?? new List<DfeItemCompraAtendimento>();
                        }
                    }
                    Sucesso = true;
                }
                catch (Exception ex)
                {
                    RespostaComando = ex.Message;
                    Funcoes.GravarLog(ex);
                }
                finally
                {
                    IsBusy = false;
                    CanExecuteAllCommands();
                    DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }
        #endregion

        #region AutoAtenderCommand

        private ICommand _AutoAtenderCommand;
        /// <summary>
        /// Rebuilds the allocations of every item from scratch against all open purchase order
        /// lines of the emitter, in memory only.
        /// </summary>
        public ICommand AutoAtenderCommand { get { return _AutoAtenderCommand ?? (_AutoAtenderCommand = new CommandHandler(() => AutoAtenderCommandExecute())); } }
        private async void AutoAtenderCommandExecute()
        {
            if (IsBusy) return;
            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, auto-atendendo...";
                    CanExecuteAllCommands();
                    ComandoExecutado = _AutoAtenderCommand;
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado) return;

                    // Se não existe, Selecione ou cadastre o emitente para fazer o auto-atendimento.
                    if (DfeSelecionado.Emitente == null || DfeSelecionado.Emitente.Id == 0L)
                        throw new ArgumentException("Selecione ou cadastre o emitente para fazer o auto-atendimento.");

                    // Se existe itens da compra sem produtos relacionados, Relacione todos os produtos antes de fazer o auto-atendimento.
                    if (DfeSelecionado.Itens.Exists(i => i.Produto == null || i.Produto.Id == 0L))
                        throw new ArgumentException("Relacione todos os produtos antes de fazer o auto-atendimento.");

                    // All existing allocations are dropped first, so running the command twice
                    // gives the same result instead of stacking allocations.
                    DfeSelecionado.Itens.ForEach(i => { i.DadosAtendimentos = new List<DfeItemCompraAtendimento>(); });

                    using (Conexao conn = new Conexao())
                    {
                        // Passing null as the product loads the pending lines of all products in
                        // one query. They are then filtered per item in memory.
                        var pendencias = CompraPedidoItemBll.ListarAtendimentoPendente(new PessoaDal(conn).Carregar(DfeSelecionado.Emitente.Id), null, null, conn);
                        foreach (DfeItem item in DfeSelecionado.Itens)
                        {
                            // Deixa na variável "qtdItemAAtender" a quantidade do dfe_item que será atendida
                            decimal qtdItemAAtender = item.DadosCompra.QuantidadeConvertida;

                            // Looping em itens do pedido de venda
                            foreach (CompraPedidoItem pend in pendencias.Where(i => i.Produto.Id == item.Produto.Id && i.QuantidadePendenteAtendimento > 0))
                            {
                                // Stops once the item is fully allocated. Because lines are
                                // filtered to a positive pending quantity, every allocation
                                // created has a quantity above zero.
                                if (qtdItemAAtender == 0)
                                    break;

                                // A quantidade a atender será a [quantidade restante do dfe item]
                                decimal qtdPendForaDeMemoria = (qtdItemAAtender < pend.QuantidadePendenteAtendimento ? qtdItemAAtender : pend.QuantidadePendenteAtendimento);

                                // Auto atender: soma a qtd atendida + a quantidade que está pendente em memória
                                pend.QuantidadeAtendido += qtdPendForaDeMemoria;
                                qtdItemAAtender -= qtdPendForaDeMemoria;
                                // The order and, when the line serves a sale item, the sale with
                                // its customer are reloaded, so the allocation carries the full
                                // data that the screen and the stock entry read later.
                                pend.Pedido = new CompraPedidoDal(conn).Carregar(pend.Pedido.IdEmpresa, pend.Pedido.Id);
                                if (pend.VendaItem?.Id > 0L)
                                {
                                    // Carrega os dados necessários
                                    pend.VendaItem = new VendaItemDal(conn).Carregar(pend.VendaItem.Id);
                                    pend.VendaItem.Venda = new VendaDal(conn).Carregar(pend.VendaItem.Venda.IdEmpresa, pend.VendaItem.Venda.Id);
                                    pend.VendaItem.Venda.Cliente = new PessoaDal(conn).Carregar(pend.VendaItem.Venda.Cliente.Id);
                                }

                                DfeItemCompraAtendimento itemAtend = new DfeItemCompraAtendimento
                                {
                                    DfeItem = item,
                                    PedidoCompraItem = pend,
                                    QuantidadeAtendimento = qtdPendForaDeMemoria
                                };

                                // The allocation exists only in memory until the document is saved
                                // or the stock entry is confirmed.
                                item.DadosAtendimentos.Add(itemAtend);
                            }
                        }
                    }
                    Sucesso = true;
                }
                catch (Exception ex)
                {
                    RespostaComando = ex.Message;
                    Funcoes.GravarLog(ex);
                }
                finally
                {
                    IsBusy = false;
                    CanExecuteAllCommands();
                    DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }

        #endregion

        #region AutoAtenderItemCommand

        private ICommand _AutoAtenderItemCommand;
        /// <summary>
        /// Re-allocates the selected item only, taking into account what the document's other items
        /// already hold in memory.
        /// </summary>
        public ICommand AutoAtenderItemCommand { get { return _AutoAtenderItemCommand ?? (_AutoAtenderItemCommand = new CommandHandler(() => AutoAtenderItemCommandExecute())); } }
        private async void AutoAtenderItemCommandExecute()
        {
            if (IsBusy) return;
            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, auto-atendendo...";
                    CanExecuteAllCommands();
                    ComandoExecutado = _AutoAtenderItemCommand;
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado) return;

                    // Se não existe, Selecione ou cadastre o emitente para fazer o auto-atendimento.
                    if (DfeSelecionado.Emitente == null || DfeSelecionado.Emitente.Id == 0L)
                        throw new ArgumentException("Selecione ou cadastre o emitente para fazer o auto-atendimento.");

                    // Se existe itens da compra sem produtos relacionados, Relacione todos os produtos antes de fazer o auto-atendimento.
                    if (DfeItemSelecionado.Produto == null || DfeItemSelecionado.Produto.Id == 0L)
                        throw new ArgumentException("Relacione o produto antes de fazer o auto-atendimento.");

                    // Clearing this item's allocations before CarregarPendenciasAtendimento runs
                    // matters: AtendendoProxy then counts only the other items, so the item can
                    // take back what it held before.
                    DfeItemSelecionado.DadosAtendimentos = new List<DfeItemCompraAtendimento>();

                    using (Conexao conn = new Conexao())
                    {
                        // The loaded person is discarded; the emitter is loaded again inside
                        // CarregarPendenciasAtendimento.
                        new PessoaDal(conn).Carregar(DfeSelecionado.Emitente.Id);
                        // false restricts the list to the selected item's product. It also
                        // replaces PendenciasAtendimento, so the view shows the refreshed lines.
                        CarregarPendenciasAtendimento(false);


                        // Deixa na variável "qtdItemAAtender" a quantidade do dfe_item que será atendida
                        decimal qtdItemAAtender = DfeItemSelecionado.DadosCompra.QuantidadeConvertida;

                        // Looping em itens do pedido de venda
                        foreach (CompraPedidoItem pend in PendenciasAtendimento.Where(i => i.Produto.Id == DfeItemSelecionado.Produto.Id && i.QuantidadePendenteAtendimento > i.AtendendoProxy))
                        {
                            if (qtdItemAAtender == 0)
                                break;

                            // A quantidade a atender será a [quantidade restante do dfe item]
                            decimal qtdPendForaDeMemoria = (qtdItemAAtender < pend.QuantidadePendenteAtendimento - pend.AtendendoProxy ? qtdItemAAtender : pend.QuantidadePendenteAtendimento - pend.AtendendoProxy);

                            // Auto atender: soma a qtd atendida + a quantidade que está pendente em memória
                            pend.QuantidadeAtendido += qtdPendForaDeMemoria;
                            qtdItemAAtender -= qtdPendForaDeMemoria;
                            // Same reload of order, sale and customer as in AutoAtenderCommand.
                            pend.Pedido = new CompraPedidoDal(conn).Carregar(pend.Pedido.IdEmpresa, pend.Pedido.Id);
                            if (pend.VendaItem?.Id > 0L)
                            {
                                // Carrega os dados necessários
                                pend.VendaItem = new VendaItemDal(conn).Carregar(pend.VendaItem.Id);
                                pend.VendaItem.Venda = new VendaDal(conn).Carregar(pend.VendaItem.Venda.IdEmpresa, pend.VendaItem.Venda.Id);
                                pend.VendaItem.Venda.Cliente = new PessoaDal(conn).Carregar(pend.VendaItem.Venda.Cliente.Id);
                            }

                            DfeItemCompraAtendimento itemAtend = new DfeItemCompraAtendimento
                            {
                                DfeItem = DfeItemSelecionado,
                                PedidoCompraItem = pend,
                                QuantidadeAtendimento = qtdPendForaDeMemoria
                            };

                            DfeItemSelecionado.DadosAtendimentos.Add(itemAtend);
                        }
                    }
                    Sucesso = true;
                }
                catch (Exception ex)
                {
                    RespostaComando = ex.Message;
                    Funcoes.GravarLog(ex);
                }
                finally
                {
                    IsBusy = false;
                    CanExecuteAllCommands();
                    DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }

        #endregion

        #region RemoverAtendimentosItemCommand

        private ICommand _RemoverAtendimentosItemCommand;
        /// <summary>
        /// Drops every allocation of the selected item by giving it a new empty list. Nothing is
        /// deleted in the database here.
        /// </summary>
        public ICommand RemoverAtendimentosItemCommand { get { return _RemoverAtendimentosItemCommand ?? (_RemoverAtendimentosItemCommand = new CommandHandler(() => RemoverAtendimentosItemCommandExecute())); } }
        private async void RemoverAtendimentosItemCommandExecute()
        {
            if (IsBusy) return;
            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, removendo atendimentos do item...";
                    CanExecuteAllCommands();
                    ComandoExecutado = _RemoverAtendimentosItemCommand;
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado) return;

                    DfeItemSelecionado.DadosAtendimentos = new List<DfeItemCompraAtendimento>();
                    Sucesso = true;
                }
                catch (Exception ex)
                {
                    RespostaComando = ex.Message;
                    Funcoes.GravarLog(ex);
                }
                finally
                {
                    IsBusy = false;
                    CanExecuteAllCommands();
                    DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }

        #endregion

        #region RemoverAtendimentosCommand

        private ICommand _RemoverAtendimentosCommand;
        /// <summary>
        /// Same as the single-item removal, but for every item of the document.
        /// </summary>
        public ICommand RemoverAtendimentosCommand { get { return _RemoverAtendimentosCommand ?? (_RemoverAtendimentosCommand = new CommandHandler(() => RemoverAtendimentosCommandExecute())); } }
        private async void RemoverAtendimentosCommandExecute()
        {
            if (IsBusy) return;
            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, removendo atendimentos...";
                    CanExecuteAllCommands();
                    ComandoExecutado = _RemoverAtendimentosCommand;
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado) return;

                    DfeSelecionado.Itens.ForEach(i => { i.DadosAtendimentos = new List<DfeItemCompraAtendimento>(); });
                    Sucesso = true;
                }
                catch (Exception ex)
                {
                    RespostaComando = ex.Message;
                    Funcoes.GravarLog(ex);
                }
                finally
                {
                    IsBusy = false;
                    CanExecuteAllCommands();
                    DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }

        #endregion

        #region RelacionarItemCommand

        private ICommand _RelacionarItemCommand;
        /// <summary>
        /// The command parameter is the product picked in the view; a value of another type makes
        /// the cast fail, and the exception text ends up in RespostaComando.
        /// </summary>
        public ICommand RelacionarItemCommand { get { return _RelacionarItemCommand ?? (_RelacionarItemCommand = new CommandHandler(produto => RelacionarItemCommandExecute(produto))); } }
        private async void RelacionarItemCommandExecute(object produto)
        {
            if (IsBusy) return;
            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, salvando relação...";
                    CanExecuteAllCommands();
                    ComandoExecutado = _RelacionarItemCommand;
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado) return;

                    // Both checks run before the transaction, so nothing is written when the
                    // emitter or product is missing.
                    if (DfeSelecionado.Emitente == null || DfeSelecionado.Emitente.Id == 0L) throw new ArgumentException("Selecione ou cadastre o emitente para relacionar o produto");
                    if (produto == null) throw new ArgumentException("Selecione um produto para continuar");

                    // criar um produto fornecedor se precisar
                    using (Conexao conn = new Conexao())
                    {
                        // The mapping save and the unit reload share one transaction, which is
                        // committed only after both succeed.
                        conn.StartTransaction();
                        // The supplier's unit is looked up from the unit given on the document
                        // item, falling back to the product's own unit when that is not
                        // registered. The conversion comes from the item's purchase data, or 1
                        // when there is none.
                        var pf = new ProdutoFornecedor
                        {
                            Fornecedor = DfeSelecionado.Emitente,
                            Produto = (Produto)produto,
                            UnidadeMedida = new UnidadeMedidaDal(conn).Carregar(DfeItemSelecionado.UnidadeMedida) ?? (produto as Produto).UnidadeMedida,
                            ConversaoUnidade = DfeItemSelecionado.DadosCompra?.Conversao ?? 1,
                            MultiploCompra = 1M,
                            CodigoFornecedor = DfeItemSelecionado.ProdutoCodigo
                        };
                        // A conversion of 0 would make converted quantities zero, so it is forced
                        // to 1.
                        if (pf.ConversaoUnidade == 0) pf.ConversaoUnidade = 1M;
                        // With no conversion, the purchase multiple follows the product's sales
                        // multiple; with any other conversion it stays 1.
                        if (pf.ConversaoUnidade == 1) pf.MultiploCompra = (produto as Produto).MultiploVenda;

                        // An existing mapping for the same product and supplier is reused by
                        // taking its Id, so the save updates it instead of adding a second
                        // mapping. Only the first one found is reused.
                        var pfs = new ProdutoFornecedorDal(conn).Listar((Produto)produto, DfeSelecionado.Emitente, null);
                        if (pfs.Any()) pf.Id = pfs.FirstOrDefault().Id;

                        new ProdutoFornecedorDal(conn).Salvar(pf);
                        (produto as Produto).UnidadeMedida = new UnidadeMedidaDal(conn).Carregar((produto as Produto).UnidadeMedida.Id);

                        conn.Commit();
                    }

                    // seta o produto no DFE Item
                    DfeItemSelecionado.Produto = (Produto)produto;
                    DfeItemSelecionado.DadosCompra = DfeItemSelecionado.DadosCompra ?? new DfeItemCompra(DfeItemSelecionado);
                    // Once the product is set, the supplier cost comes from
                    // ProdutoBll.CalcularCustoSemNota instead of the percentage formula used by
                    // AutoRelacionar.
                    DfeItemSelecionado.DadosCompra.ValorUnitario2 = ProdutoBll.CalcularCustoSemNota(DfeItemSelecionado.Produto);
                    // Codigo abaixo não deve ser necessário, pois a relação do items_codigo_fornecedor 
                    // força o carregamento do produto com a relação. Ao invés de definir a unidade 
                    // deve ser utilizada a conversão da tabela boleto.produto_fornecedor
                    DfeItemSelecionado.DadosCompra.UnidadeMedida = null;
                    // Copies the unit reloaded in the transaction above, so the purchase data gets
                    // the full unit and not only its Id.
                    DfeItemSelecionado.DadosCompra.UnidadeMedida = DfeItemSelecionado.Produto.UnidadeMedida;
                    DfeItemSelecionado.DadosAtendimentos = DfeItemSelecionado.DadosAtendimentos ?? new List<DfeItemCompraAtendimento>();

                    Sucesso = true;
                }
                catch (Exception ex)
                {
                    RespostaComando = ex.Message;
                    Funcoes.GravarLog(ex);
                }
                finally
                {
                    IsBusy = false;
                    CanExecuteAllCommands();
                    DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }

        #endregion

        #region DesrelacionarItemCommand

        private ICommand _DesrelacionarItemCommand;
        /// <summary>
        /// Undoes a product relation: it deletes the supplier mappings for this code and clears the
        /// item's product, purchase data and allocations.
        /// </summary>
        public ICommand DesrelacionarItemCommand { get { return _DesrelacionarItemCommand ?? (_DesrelacionarItemCommand = new CommandHandler(() => DesrelacionarItemCommandExecute())); } }
        private async void DesrelacionarItemCommandExecute()
        {
            if (IsBusy) return;
            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, desfazendo relação...";
                    CanExecuteAllCommands();
                    ComandoExecutado = _DesrelacionarItemCommand;
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado) return;

                    if (DfeSelecionado.Emitente == null || DfeSelecionado.Emitente.Id == 0L)
                        throw new ArgumentException("Selecione ou cadastre o emitente para relacionar o produto");

                    // The item must be related, which also guards against no item being selected
                    // through the null-conditional.
                    if (DfeItemSelecionado?.Produto == null || DfeItemSelecionado.Produto.Id == 0L)
                        throw new ArgumentException("Selecione o item da nota fiscal para continuar");

                    // remover as relações
                    using (Conexao conn = new Conexao())
                    {
                        conn.StartTransaction();
                        // Deletion is keyed by emitter and supplier code, not by product, so every
                        // mapping of that code for this supplier is removed in one transaction.
                        var pfs = new ProdutoFornecedorDal(conn).Listar(null, DfeSelecionado.Emitente, DfeItemSelecionado.ProdutoCodigo);
                        foreach (var pf in pfs)
                        {
                            new ProdutoFornecedorDal(conn).Excluir(pf.Id);
                        }
                        conn.Commit();
                    }

                    // desseta o produto no DFE Item
                    DfeItemSelecionado.Produto = new Produto();
                    DfeItemSelecionado.DadosCompra = new DfeItemCompra(DfeItemSelecionado);
                    DfeItemSelecionado.DadosAtendimentos = new List<DfeItemCompraAtendimento>();
                    Sucesso = true;
                }
                catch (Exception ex)
                {
                    RespostaComando = ex.Message;
                    Funcoes.GravarLog(ex);
                }
                finally
                {
                    IsBusy = false;
                    CanExecuteAllCommands();
                    DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }

        #endregion

        #region CadastrarProdutoCommand

        private ICommand _CadastrarProdutoCommand;
        public ICommand CadastrarProdutoCommand { get { return _CadastrarProdutoCommand ?? (_CadastrarProdutoCommand = new CommandHandler(() => CadastrarProdutoCommandExecute())); } }
        /// <summary>
        /// Lets the view open a product registration prefilled from the item and reads the
        /// registered product back from Tag.
        /// </summary>
        private async void CadastrarProdutoCommandExecute()
        {
            if (IsBusy) return;
            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguardando retorno do cadastro...";
                    CanExecuteAllCommands();
                    ComandoExecutado = _CadastrarProdutoCommand;

                    // selecione ou cadastre o emitente para relacionar o produto
                    if (DfeSelecionado.Emitente == null || DfeSelecionado.Emitente.Id == 0L)
                        throw new ArgumentException("Selecione ou cadastre o emitente para relacionar o produto");

                    // Deixa o dfe item como novo produto sugestão
                    DfeItemSelecionado.Produto = DfeItemBll.DfeItemToNovoProduto(DfeItemSelecionado);
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado) return;

                    // Se foi retornado no .Tag um produto
                    if (Tag != null && Tag is Produto && (Tag as Produto).Id > 0L)
                    {
                        // Atualiza o item do pedido com o produto cadastrado
                        DfeItemSelecionado.Produto = Tag as Produto;
                        // Codigo abaixo não deve ser necessário, pois a relação do items_codigo_fornecedor 
                        // força o carregamento do produto com a relação. Ao invés de definir a unidade 
                        // deve ser utilizada a conversão da tabela boleto.produto_fornecedor
                        DfeItemSelecionado.DadosCompra = DfeItemSelecionado.DadosCompra ?? new DfeItemCompra(DfeItemSelecionado);
                        DfeItemSelecionado.DadosCompra.UnidadeMedida = null;
                        // No supplier mapping is saved here, unlike RelacionarItemCommand; the
                        // item only takes the new product and its unit.
                        DfeItemSelecionado.DadosCompra.UnidadeMedida = DfeItemSelecionado.Produto.UnidadeMedida;
                    }
                    else
                        DfeItemSelecionado.Produto = new Produto();

                    Sucesso = true;
                }
                catch (Exception ex)
                {
                    RespostaComando = ex.Message;
                    Funcoes.GravarLog(ex);
                }
                finally
                {
                    IsBusy = false;
                    CanExecuteAllCommands();
                    DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }

        #endregion

        #region CarregarPendenciasAtendimentoCommand

        private ICommand _CarregarPendenciasAtendimentoCommand;
        /// <summary>
        /// Loads the open lines of all products for manual allocation; the view then picks one and
        /// passes it to AdicionarAtendimentoCompraCommand through Tag.
        /// </summary>
        public ICommand CarregarPendenciasAtendimentoCommand { get { return _CarregarPendenciasAtendimentoCommand ?? (_CarregarPendenciasAtendimentoCommand = new CommandHandler(() => CarregarPendenciasAtendimentoCommandExecute())); } }
        private async void CarregarPendenciasAtendimentoCommandExecute()
        {
            if (IsBusy) return;
            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, carregando pendências...";
                    CanExecuteAllCommands();
                    ComandoExecutado = _CarregarPendenciasAtendimentoCommand;
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado) return;

                    // true lists every product of the emitter, not just the selected item's.
                    CarregarPendenciasAtendimento(true);
                    Sucesso = true;
                }
                catch (Exception ex)
                {
                    RespostaComando = ex.Message;
                    Funcoes.GravarLog(ex);
                }
                finally
                {
                    IsBusy = false;
                    CanExecuteAllCommands();
                    DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }

        #endregion

        #region AdicionarAtendimentoCompraCommand

        private ICommand _AdicionarAtendimentoCompraCommand;
        /// <summary>
        /// Adds one allocation of the selected item to the purchase order line the view returns in
        /// Tag.
        /// </summary>
        public ICommand AdicionarAtendimentoCompraCommand { get { return _AdicionarAtendimentoCompraCommand ?? (_AdicionarAtendimentoCompraCommand = new CommandHandler(() => AdicionarAtendimentoCompraCommandExecute())); } }
        private async void AdicionarAtendimentoCompraCommandExecute()
        {
            if (IsBusy) return;
            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, adicionando atendimento...";
                    CanExecuteAllCommands();
                    ComandoExecutado = _AdicionarAtendimentoCompraCommand;

                    // Se não existe, Selecione ou cadastre o emitente para fazer o auto-atendimento.
                    if (DfeSelecionado.Emitente == null || DfeSelecionado.Emitente.Id == 0L)
                        throw new ArgumentException("Selecione ou cadastre o emitente para fazer o auto-atendimento.");

                    // Se existe itens da compra sem produtos relacionados, Relacione todos os produtos antes de fazer o auto-atendimento.
                    if (DfeItemSelecionado.Produto == null || DfeItemSelecionado.Produto.Id == 0L)
                        throw new ArgumentException("Relacione o produtos antes de fazer o auto-atendimento.");

                    // AntesExecutarComando is raised after validation; its handlers are expected
                    // to place the chosen purchase order line in Tag.
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado) return;

                    // The is check also rejects a null Tag.
                    if (!(Tag is CompraPedidoItem)) throw new ArgumentException("O tipo retornado na tag não é válido");
                    // Saved lines are checked for duplicates by line Id. Unsaved lines, with Id 0,
                    // are compared through their sale item, because their Id would match every
                    // other unsaved line.
                    if ((Tag as CompraPedidoItem).Id > 0L)
                    {
                        if (DfeItemSelecionado.DadosAtendimentos.Exists(a => a.PedidoCompraItem.Id == (Tag as CompraPedidoItem).Id))
                            throw new ArgumentException("Já existe atendimento para o pedido selecionado");
                    }
                    else
                        if (DfeItemSelecionado.DadosAtendimentos.Exists(a => a.VendaItemProxy.Id == (Tag as CompraPedidoItem).VendaItem.Id))
                        throw new ArgumentException("Já existe atendimento para o pedido selecionado");

                    // What the item can still allocate is its converted quantity minus what
                    // QuantidadeCompraAtendida already reports as allocated; zero or less aborts.
                    decimal qtdCompraParaAtender = DfeItemSelecionado.DadosCompra.QuantidadeConvertida - DfeItemSelecionado.QuantidadeCompraAtendida;
                    if (qtdCompraParaAtender <= 0)
                        throw new ArgumentException("A quantidade atendida é superior à quantidade comprada");


                    // Adiciona uma instancia de atendimento
                    DfeItemCompraAtendimento itemAtend = new DfeItemCompraAtendimento
                    {
                        DfeItem = DfeItemSelecionado,
                        PedidoCompraItem = Tag as CompraPedidoItem,
                        QuantidadeAtendimento = new[]
                        {
                        (Tag as CompraPedidoItem).QuantidadePendenteAtendimento,
                        DfeItemSelecionado.DadosCompra.QuantidadeConvertida,
                        qtdCompraParaAtender
                        }.Min()
                    };

                    DfeItemSelecionado.DadosAtendimentos.Add(itemAtend);

                    Sucesso = true;
                }
                catch (Exception ex)
                {
                    RespostaComando = ex.Message;
                    Funcoes.GravarLog(ex);
                }
                finally
                {
                    IsBusy = false;
                    CanExecuteAllCommands();
                    DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }

        #endregion

        #region RemoverAtendimentoCommand

        private ICommand _RemoverAtendimentoCommand;
        /// <summary>
        /// Removes the allocation selected in the view from the selected item, in memory only.
        /// </summary>
        public ICommand RemoverAtendimentoCommand { get { return _RemoverAtendimentoCommand ?? (_RemoverAtendimentoCommand = new CommandHandler(() => RemoverAtendimentoCommandExecute())); } }
        private async void RemoverAtendimentoCommandExecute()
        {
            if (IsBusy) return;
            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, removendo atendimento...";
                    CanExecuteAllCommands();
                    ComandoExecutado = _RemoverAtendimentoCommand;
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado) return;

                    var obj = DfeItemSelecionado.DadosAtendimentos;
                    // List.Remove returns false without error when the selection is null or not in
                    // the list, so the command still reports success.
                    obj.Remove(AtendimentoCompraSelecionado);
                    DfeItemSelecionado.DadosAtendimentos = obj;
                    Sucesso = true;
                }
                catch (Exception ex)
                {
                    RespostaComando = ex.Message;
                    Funcoes.GravarLog(ex);
                }
                finally
                {
                    IsBusy = false;
                    CanExecuteAllCommands();
                    DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }

        #endregion

        #region GerarFaturasCommand

        private ICommand _GerarFaturasCommand;
        /// <summary>
        /// Loads the document's invoices and hands them to AntesExecutarComando handlers through
        /// Tag. Nothing is written here.
        /// </summary>
        public ICommand GerarFaturasCommand { get { return _GerarFaturasCommand ?? (_GerarFaturasCommand = new CommandHandler(() => GerarFaturasCommandExecute())); } }
        private async void GerarFaturasCommandExecute()
        {
            if (IsBusy) return;
            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, processando...";
                    CanExecuteAllCommands();
                    ComandoExecutado = _GerarFaturasCommand;

                    // The permission is checked again on execution, not only through
                    // PermiteGerarFaturas, so the command refuses even if it is invoked while the
                    // button state is stale.
                    if (!NivelGerarFaturas)
                        throw new ArgumentException("Usuário sem permissão para executar esta ação");

                    if (IsEmissaoPropria)
                        throw new ArgumentException("Não é possível gerar faturas para Dfe de emissão própria");

                    // An Id of 0 means the document has not been saved yet, so there are no
                    // invoices stored against it.
                    if (DfeSelecionado == null || DfeSelecionado.Id == 0L)
                        throw new ArgumentException("Selecione um documento antes de continuar");

                    List<Fatura> faturame;
                    using (Conexao conn = new Conexao())
                    {
                        // The connection is released before the event is raised, so handlers that
                        // keep the dialog open do not hold it.
                        faturame = new DfeFaturaDal(conn).Listar(DfeSelecionado, true);
                    }
                    // Tag is set before AntesExecutarComando so that its handlers receive the
                    // invoice list to show or edit.
                    Tag = faturame;
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado) return;

                    Sucesso = true;
                }
                catch (Exception ex)
                {
                    RespostaComando = ex.Message;
                    Funcoes.GravarLog(ex);
                }
                finally
                {
                    IsBusy = false;
                    CanExecuteAllCommands();
                    DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }
        #endregion

        #region ConhecimentoTransporteCommand

        private ICommand _ConhecimentoTransporteCommand;
        /// <summary>
        /// Returns in Tag either the freight document already linked to this document or a new
        /// unsaved one built from the document's freight total.
        /// </summary>
        public ICommand ConhecimentoTransporteCommand { get { return _ConhecimentoTransporteCommand ?? (_ConhecimentoTransporteCommand = new CommandHandler(() => ConhecimentoTransporteCommandExecute())); } }
        private async void ConhecimentoTransporteCommandExecute()
        {
            if (IsBusy) return;
            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, processando...";
                    CanExecuteAllCommands();
                    ComandoExecutado = _ConhecimentoTransporteCommand;

                    // Permission, own-issue and saved-document checks all run before
                    // AntesExecutarComando.
                    if (!NivelConhecimentoTransporte)
                        throw new ArgumentException("Usuário sem permissão para executar esta ação");

                    if (IsEmissaoPropria)
                        throw new ArgumentException("Não é possível gerar conhecimentos para Dfe de emissão própria");

                    if (DfeSelecionado == null || DfeSelecionado.Id == 0L)
                        throw new ArgumentException("Selecione um documento antes de continuar");

                    // AntesExecutarComando is raised before Tag is filled, so only code running
                    // afterwards, such as DepoisExecutarComando handlers, sees the result.
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado) return;
                    using (Conexao conn = new Conexao())
                    {
                        // Precisa carregar pra validar se não existem conhecimentos de transporte pra esse DFE
                        var rateios = new DfeConhecimentoTransporteDal(conn).Listar(DfeSelecionado);
                        // When links already exist, the freight document of the first link is
                        // returned and no new one is built.
                        if (rateios.Any())
                        {
                            Tag = rateios.FirstOrDefault().Conhecimento;
                        }
                        else
                        {
                            // The freight total is computed once and used for the service value,
                            // the document value and the single link, so the three always agree.
                            var freteTotal = DfeBll.CalcularTotalFrete(DfeSelecionado, conn);
                            // Series is padded to three digits with D3, so 1 becomes "001"; the
                            // number uses N0, which inserts the culture's group separators, so
                            // 12345 becomes "12.345" under pt-BR.
                            Tag = new ConhecimentoTransporte
                            {
                                IdEmpresa = Sessao.Current.Acesso.Empresa.Id,
                                Emitente = new PessoaDal(conn).Carregar(33937L),
                                Serie = DfeSelecionado.Serie.ToString("D3"),
                                Numero = DfeSelecionado.Numero.ToString("N0"),
                                TipoFrete = ConhecimentoTipo.Outros, // CTe Complementar
                                Cfop = 0,
                                ValorServico = freteTotal,
                                ValorDocumento = freteTotal,
                                IcmsCst = "90",
                                DfesProxy = new List<DfeConhecimentoTransporte>
                            {
                                new DfeConhecimentoTransporte
                                {
                                    // The link holds this document reloaded from the database with
                                    // CargaBusca.Grade, not the instance being edited on screen.
                                    Dfe = new DfeDal(conn).Carregar(DfeSelecionado.Id, CargaBusca.Grade),
                                    Valor = freteTotal
                                }
                            }
                            };
                        }
                    }
                    Sucesso = true;
                }
                catch (Exception ex)
                {
                    RespostaComando = ex.Message;
                    Funcoes.GravarLog(ex);
                }
                finally
                {
                    IsBusy = false;
                    CanExecuteAllCommands();
                    DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }

        #endregion

        #region SalvarEntradaEstoqueCommand

        private ICommand _SalvarEntradaEstoqueCommand;
        /// <summary>
        /// Posts the stock entry: it validates the lots and quantities first, then in one
        /// transaction saves the entry, stock rows and movements, works through the purchase order
        /// allocations, records average cost and saves a notification for count differences.
        /// </summary>
        public ICommand SalvarEntradaEstoqueCommand { get { return _SalvarEntradaEstoqueCommand ?? (_SalvarEntradaEstoqueCommand = new CommandHandler(() => SalvarEntradaEstoqueCommandExecute())); } }
        private async void SalvarEntradaEstoqueCommandExecute()
        {
            if (IsBusy) return;
            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, processando...";
                    CanExecuteAllCommands();
                    ComandoExecutado = _SalvarEntradaEstoqueCommand;

                    // Checked before AntesExecutarComando, so handlers never run for a user
                    // without the stock confirmation level.
                    if (!NivelConfirmarEstoque)
                        throw new ArgumentException("Usuário sem permissão para executar esta ação");

                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado) return;

                    DfeEntradaEstoque ee;
                    using (Conexao conn = new Conexao())
                    {
                        // The existing entry is looked up on a short connection of its own, before
                        // the transaction below opens.
                        ee = new DfeEntradaEstoqueDal(conn).Carregar(DfeSelecionado);
                    }

                    // verificar se já foi dado entrada nessa nota
                    if (ee != null)
                        throw new ArgumentException("Já foi dado entrada no documento selecionado");

                    // Verificar se a quantidade da entrada está de acordo com o produto convertido
                    var qtdItemsErrados = from i in DfeSelecionado.Itens
                                          where i.Estoques.Sum(e => e.Quantidade) != i.DadosCompra.QuantidadeConvertida
                                          select i;
                    if (qtdItemsErrados.Any())
                    {
                        string errosString = String.Empty;
                        foreach (var item in qtdItemsErrados)
                        {
                            errosString += $"A quantidade da entrada em estoque é diferente da quantidade convertida do item #{item.Id:N0}, produto {item.Produto.Id:N0}{Environment.NewLine}";
                        }
                        // Whenever the query above had results the text is non-empty, so reaching
                        // this point always throws with one line per faulty item.
                        if (Funcoes.IsNotNull(errosString))
                            throw new ArgumentException(errosString);
                    }

                    // Validar cada item
                    AvisosComando = String.Empty;
                    foreach (DfeItem item in DfeSelecionado.Itens)
                    {
                        // This warning does not skip the item's other checks, and because any
                        // warning aborts below, such an item always blocks the entry.
                        if (item.Estoques.Count > 1 && item.DadosArmamento.Any())
                            AvisosComando += $"O item #{item.Id} ({item.Produto.Id} - {item.Produto.Nome}) tem mais de um lote e faz atendimentos. Solicite ao responsável a remoção do atendimento desse item.{Environment.NewLine}";

                        // An item without stock rows is reported and skipped. This guarantees that
                        // every item reaching the transaction has at least one stock row, which
                        // the allocation step relies on when it reads the first row.
                        if (!item.Estoques.Any())
                        {
                            AvisosComando += $"O item #{item.Id} ({item.Produto.Id} - {item.Produto.Nome}) não teve a entrada no estoque definida.{Environment.NewLine}";
                            continue;
                        }

                        // Lots must match the product: a lot product needs a lot on every row, and
                        // a product without lots must have none on any row.
                        if (item.Produto.PossuiLote)
                        {
                            if (item.Estoques.Exists(x => Funcoes.IsNull(x.Lote)))
                            {
                                AvisosComando += $"O item #{item.Id} ({item.Produto.Id} - {item.Produto.Nome}) usa lote, mas o lote foi deixado em branco";
                                continue; // Evitar de notificar um dos erros
                            }
                        }

                        if (!item.Produto.PossuiLote)
                        {
                            if (item.Estoques.Exists(x => Funcoes.IsNotNull(x.Lote)))
                            {
                                AvisosComando += $"O item #{item.Id} ({item.Produto.Id} - {item.Produto.Nome}) NÃO usa lote e um lote foi adicionado à ele";
                                continue; // Evitar de notificar um dos erros
                            }
                        }
                    }
                    // Any warning aborts before the transaction, so nothing is written when a
                    // single item fails.
                    if (!Funcoes.IsNull(AvisosComando)) throw new ArgumentException(AvisosComando);

                    using (Conexao conn = new Conexao())
                    {
                        // Everything from here to Commit runs on one transaction. An exception
                        // anywhere inside jumps to catch before Commit is reached.
                        conn.StartTransaction();
                        // The entry record is saved first, so later reruns find it in the check
                        // above and refuse to post again.
                        new DfeEntradaEstoqueDal(conn).Salvar(DfeSelecionado.EntradaEstoque);

                        // Count differences do not stop the entry. They are gathered here and
                        // saved as a single notification at the end.
                        String alertaDivergenciaConferencia = string.Empty;
                        foreach (var item in DfeSelecionado.Itens)
                        {
                            // Service and NaoPreencher products skip this whole block: no stock,
                            // no movement, no conferência check, no atendimento processing and no
                            // average cost. customedio is TotalGeral divided by the converted
                            // quantity, rounded to 4 places. For example, 100.00 / 3 = 33.3333.
                            // A converted quantity of 0 throws, and nothing is committed.
                            if (item.Produto.TipoProduto != TipoProduto.Servico && item.Produto.TipoProduto != TipoProduto.UsoConsumo)
                            {
                                // 20190102: Valor unitário do produto caso não fique com 4 casas, na movimentação ele subtrai os produtos porem da erro se for calculado na movimentação
                                decimal customedio = Funcoes.Arredondar((item.DadosCompra.TotalGeral / item.DadosCompra.QuantidadeConvertida), 4);

                                // A difference between the counted quantity and the converted
                                // quantity adds a block with both values at four decimals, for
                                // example "Esperado: 12,0000 Conferência: 11,0000".
                                if (item.DadosCompra.QuantidadeConferenciaProxy != item.DadosCompra.QuantidadeConvertida)
                                    alertaDivergenciaConferencia +=
                                        $"#{item.Id:N0} - Produto #{item.Produto.Id:N0} - {item.Produto.Nome}{Environment.NewLine}" +
                                        $"   Esperado: {item.DadosCompra.QuantidadeConvertida:N4} Conferência: {item.DadosCompra.QuantidadeConferenciaProxy:N4}{Environment.NewLine}" +
                                        $"------------------------------------------------------------{Environment.NewLine}";

                                // Grava no estoque toda a movimentação e indentifica no mesmo momento se é de arma
                                foreach (var estoque in item.Estoques)
                                {
                                    // Links the stock row to its item before saving, because the
                                    // save and the movement description below read the item
                                    // through it.
                                    estoque.DfeItem = item;
                                    new DfeItemEstoqueDal(conn).Salvar(estoque); // deve salvar antes da movimentação senão removerá o estoque
                                    // One movement per stock row adds that row's quantity to its
                                    // depot and lot, keyed by document Id and item Id.
                                    EstoqueMovimentacaoBll.Salvar(new EstoqueMovimentacao
                                    {
                                        IdEmpresa = Sessao.Current.Acesso.Empresa.Id,
                                        Usuario = Sessao.Current.Acesso.Usuario,
                                        Deposito = estoque.Deposito,
                                        Produto = item.Produto,
                                        Lote = estoque.Lote,
                                        Origem = "Dfe Item - Estoque",
                                        Operacao = "Entrada de nota fiscal de terceiros",
                                        Id1 = DfeSelecionado.Id,
                                        Id2 = item.Id,
                                        Estoque = estoque.Quantidade,
                                        Descricao = $"NFe Entrada {estoque.DfeItem.Dfe.IdEmpresa:D3}/{estoque.Dfe.Id:N0} no. {estoque.Dfe.Numero:N0}"
                                    }, conn);
                                }

                                // Each allocation takes the depot and lot of the item's first
                                // stock row; with several rows, only the first row's depot and lot
                                // are recorded on the allocation.
                                foreach (DfeItemCompraAtendimento atend in item.DadosAtendimentos)
                                {
                                    atend.Deposito = item.Estoques.FirstOrDefault().Deposito;
                                    atend.Lote = item.Estoques.FirstOrDefault().Lote;
                                    new DfeItemCompraAtendimentoDal(conn).DefinirDepositoLote(atend);

                                    // Salva o custo nos itens de vendas
                                    var pedVend = new CompraPedidoItemDal(conn).Carregar(atend.PedidoCompraItem.Id);
                                    if (pedVend.VendaItem?.Id > 0L)
                                    {
                                        // Carrega os dados dele
                                        var vendaItem = new VendaItemDal(conn).Carregar(pedVend.VendaItem.Id);
                                        // Verificar se existe alguém na frente
                                        if (vendaItem.SaldoEntregaPendente < atend.QuantidadeAtendimento)
                                        {
                                            var notificao = new Notificacao
                                            {
                                                Empresa = Sessao.Current.Acesso.Empresa,
                                                Usuario = Sessao.Current.Acesso.Usuario,
                                                Tipo = NotificacaoTipo.Liberacao,
                                                Permissao = 1008,
                                                Origem = "Dfe Item - Atendimento do Pedido de Compra",
                                                Id1 = atend.DfeItem.Id,
                                                Id2 = atend.PedidoCompraItem.Id,
                                                Titulo = "Atendimento da nota fiscal",
                                                Descricao = $"Falha ao atender produto  #{item.Produto.Id} da venda #{vendaItem.Venda.Id} (item #{vendaItem.Id}).{Environment.NewLine}" +
                                                "Provavelmente houve um cancelamento no meio do processo, tornando o atendimento impossível."
                                            };

                                            // With nothing left to deliver, the allocation is
                                            // deleted and the rest of its processing, cost and
                                            // fulfilment, is skipped. Otherwise it is cut down to
                                            // the balance, so an allocation of 5 against a balance
                                            // of 3 becomes 3.
                                            if (vendaItem.SaldoEntregaPendente == 0)
                                            {
                                                notificao.Descricao += $"{Environment.NewLine}Para se auto-corrigir, o sistema excluiu o atendimento.";
                                                new NotificacaoDal(conn).Salvar(notificao);
                                                new DfeItemCompraAtendimentoDal(conn).Excluir(atend.DfeItem, atend.PedidoCompraItem);
                                                continue;
                                            }
                                            else
                                            {
                                                notificao.Descricao += $"{Environment.NewLine}Para se auto-corrigir, o reduziu o atendimento de {atend.QuantidadeAtendimento:N4} para {vendaItem.SaldoEntregaPendente:N4}.";
                                                new NotificacaoDal(conn).Salvar(notificao);
                                                atend.QuantidadeAtendimento = vendaItem.SaldoEntregaPendente;
                                                new DfeItemCompraAtendimentoDal(conn).Salvar(atend);
                                            }
                                        }

                                        //insere em memoria o custo medio
                                        vendaItem.CustoEncomenda = customedio;
                                        // A copy of the sale item is read before it is served, so
                                        // the purchase order lines can still be found by its state
                                        // before AtenderEncomenda changes it.
                                        var itemPre = new VendaItemDal(conn).Carregar(vendaItem.Id);
                                        // A non-null result is a new sale item, to which the other
                                        // documents' allocations on the same purchase order line
                                        // are moved below.
                                        VendaItem novoItem = VendaItemBll.AtenderEncomenda(vendaItem, atend, conn);

                                        if (novoItem != null)
                                        {
                                            // encontrar um pedido de compra que atenda apenas o vendaItem criado
                                            var compraPedItem = new CompraPedidoItemDal(conn).Listar(vendaitem: itemPre).ToList();
                                            // The redistribution only runs when exactly one
                                            // purchase order line serves that sale item; otherwise
                                            // the allocations stay as they are.
                                            if (compraPedItem.Count == 1)
                                            {
                                                var cp = compraPedItem.Single();
                                                // e nem é o mesmo da compra atenderá ela
                                                var atendimentos = new DfeItemCompraAtendimentoDal(conn).Listar(pedidoitem: cp).Where(compra => compra.DfeItem.Id != item.Id).ToList();

                                                // The original totals are captured before the line
                                                // is changed, because every share below is prorated
                                                // from them.
                                                decimal qtdGeral = cp.Quantidade;
                                                decimal deconto = cp.Desconto;
                                                decimal frete = cp.Frete;
                                                decimal adicionais = cp.Adicionais;
                                                decimal stProd = cp.IcmsSt;
                                                decimal ipi = cp.Ipi;

                                                // When other allocations share the line, the line
                                                // shrinks to this allocation's quantity and each
                                                // monetary field is prorated. For example, quantity
                                                // 10 with freight 25.00 and an allocation of 4 gives
                                                // 25.00 / 10 × 4 = 10.00. qtdGeral is decimal, so a
                                                // zero quantity throws and nothing is committed.
                                                if (atendimentos.Any())
                                                {
                                                    cp.QuantidadeAtendido = atend.QuantidadeAtendimento;
                                                    cp.Quantidade = atend.QuantidadeAtendimento;
                                                    // Math.Round with two decimals uses banker's
                                                    // rounding by default, so prorated values ending
                                                    // exactly in 5 go to the even digit.
                                                    cp.Desconto = Math.Round((deconto / qtdGeral) * cp.Quantidade, 2);
                                                    cp.Frete = Math.Round((frete / qtdGeral) * cp.Quantidade, 2);
                                                    cp.Adicionais = Math.Round((adicionais / qtdGeral) * cp.Quantidade, 2);
                                                    cp.IcmsSt = Math.Round((stProd / qtdGeral) * cp.Quantidade, 2);
                                                    cp.Ipi = Math.Round((ipi / qtdGeral) * cp.Quantidade, 2);
                                                    new CompraPedidoItemDal(conn).Salvar(cp);
                                                    CompraPedidoItemBll.AlterarQuantidadeAtendida(cp, conn);
                                                }

                                                // Each other allocation moves to a new purchase
                                                // order line for the new sale item. For example, a
                                                // line of 10 with freight 25.00 shared 4 and 6 ends
                                                // as this line with 4 and 10.00 and a new line with
                                                // 6 and 15.00.
                                                foreach (var comp in atendimentos)
                                                {
                                                    // remove o atendimento antigo
                                                    new DfeItemCompraAtendimentoDal(conn).Excluir(comp.DfeItem, cp);

                                                    // Cria um neu pedido de compra item que ficará sem atendimento
                                                    CompraPedidoItem cpi = new CompraPedidoItem(cp);
                                                    // Id 0 makes the copy save as a new purchase order
                                                    // line instead of overwriting the original.
                                                    cpi.Id = 0;
                                                    cpi.Quantidade = comp.QuantidadeAtendimento;
                                                    cpi.Desconto = Math.Round((deconto / qtdGeral) * cpi.Quantidade, 2);
                                                    cpi.Frete = Math.Round((frete / qtdGeral) * cpi.Quantidade, 2);
                                                    cpi.Adicionais = Math.Round((adicionais / qtdGeral) * cpi.Quantidade, 2);
                                                    cpi.IcmsSt = Math.Round((stProd / qtdGeral) * cpi.Quantidade, 2);
                                                    cpi.Ipi = Math.Round((ipi / qtdGeral) * cpi.Quantidade, 2);
                                                    cpi.VendaItem = novoItem;
                                                    new CompraPedidoItemDal(conn).Salvar(cpi);

                                                    // The attended quantity is set after the save and
                                                    // applied through AlterarQuantidadeAtendida, which
                                                    // receives the saved line.
                                                    cpi.QuantidadeAtendido = comp.QuantidadeAtendimento;
                                                    CompraPedidoItemBll.AlterarQuantidadeAtendida(cpi, conn);

                                                    // The other document's item is reloaded from the
                                                    // database, because the allocation may carry only
                                                    // its Id.
                                                    comp.DfeItem = new DfeItemDal(conn).Carregar(comp.DfeItem.Id);
                                                    // Recriar o atendimento para o novo item de compra
                                                    var novoAtendimento = new DfeItemCompraAtendimento
                                                    {
                                                        DfeItem = comp.DfeItem,
                                                        PedidoCompraItem = cpi,
                                                        QuantidadeAtendimento = cpi.QuantidadeAtendido
                                                    };
                                                    // salvar novo atendimento
                                                    new DfeItemCompraAtendimentoDal(conn).Salvar(novoAtendimento);
                                                    // Atualizar as quantidades da venda
                                                    new VendaItemDal(conn).AlterarQuantidadeComprada(novoItem.Id, cpi.QuantidadeAtendido);
                                                }
                                            }
                                        }
                                    }
                                    else if (pedVend.Ocorrencia?.Id > 0L)
                                    {
                                        // Lines that serve an occurrence instead of a sale item
                                        // are fulfilled through OcorrenciaBll with the reloaded
                                        // occurrence.
                                        OcorrenciaBll.Atender(new OcorrenciaDal(conn).Carregar(pedVend.Ocorrencia.Id), atend, conn);
                                    }
                                }

                                // Registrar o CustoMEmdio
                                ProdutoCustoMedio pcm = new ProdutoCustoMedio();
                                pcm.Produto = item.Produto;
                                pcm.QuantidadeEntrada = item.DadosCompra.QuantidadeConvertida;
                                pcm.CustoEntrada = customedio;
                                pcm.Descricao = $"Nota: {DfeSelecionado.Numero:N0} Série: {DfeSelecionado.Serie:D3} Fornecedor: {DfeSelecionado.Emitente.Id:N0} - {DfeSelecionado.Emitente.RazaoSocial}";
                                ProdutoCustoMedioBll.CarregarESalvar(pcm, conn);
                            }
                        }

                        // The notification is saved only when at least one item differed, and in
                        // the same transaction as the entry, so it exists only if the entry is
                        // committed.
                        if (Funcoes.IsNotNull(alertaDivergenciaConferencia))
                        {
                            // The header names the document and supplier, and the observation
                            // typed on the entry is appended at the end.
                            alertaDivergenciaConferencia = $"Houve alguns problemas na conferência da NFe no. {DfeSelecionado.Numero:N0} série {DfeSelecionado.Serie:D3}{Environment.NewLine}" +
                                $"do fornecedor: #{DfeSelecionado.Emitente.Id:N0} - {DfeSelecionado.Emitente.RazaoSocial}{Environment.NewLine}{Environment.NewLine}" + alertaDivergenciaConferencia + Environment.NewLine +
                                $"Observaçoes{Environment.NewLine}{DfeSelecionado.EntradaEstoque.Observacao}";

                            var noti = new Notificacao()
                            {
                                Empresa = Sessao.Current.Acesso.Empresa,
                                Usuario = Sessao.Current.Acesso.Usuario,
                                Tipo = NotificacaoTipo.Liberacao,
                                Permissao = 1004,
                                Origem = "Dfe",
                                Id1 = DfeSelecionado.Id,
                                Id2 = DfeSelecionado.Numero,
                                Titulo = $"Diferença na conferência da NFe de Entrada no. {DfeSelecionado.Numero:N0} série {DfeSelecionado.Serie:D3}",
                                Descricao = alertaDivergenciaConferencia
                            };
                            new NotificacaoDal(conn).Salvar(noti);
                        }

                        conn.Commit();
                    }

                    // IsEditando is cleared only after the commit, so a failed entry leaves the
                    // document in edit mode.
                    IsEditando = false;
                    Sucesso = true;
                }
                catch (Exception ex)
                {
                    RespostaComando = ex.Message;
                    Funcoes.GravarLog(ex);
                }
                finally
                {
                    IsBusy = false;
                    CanExecuteAllCommands();
                    DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }

        #endregion

        #region AtualizarProdutosCommand

        private ICommand _AtualizarProdutosCommand;
        /// <summary>
        /// Refreshes every related item's product and unit from the database and recomputes the
        /// supplier cost, for example after the product registration changed.
        /// </summary>
        public ICommand AtualizarProdutosCommand { get { return _AtualizarProdutosCommand ?? (_AtualizarProdutosCommand = new CommandHandler(() => AtualizarProdutosCommandExecute())); } }
        private async void AtualizarProdutosCommandExecute()
        {
            if (IsBusy) return;
            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, processando...";
                    CanExecuteAllCommands();
                    ComandoExecutado = _AtualizarProdutosCommand;
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado) return;

                    using (Conexao conn = new Conexao())
                    {
                        foreach (var item in DfeSelecionado.Itens)
                        {
                            // Unrelated items are left untouched.
                            if (item.Produto?.Id > 0L)
                            {
                                item.Produto = new ProdutoDal(conn).Carregar(item.Produto.Id);
                                item.Produto.UnidadeMedida = new UnidadeMedidaDal(conn).Carregar(item.Produto.UnidadeMedida.Id);
                                // Same percentage formula as AutoRelacionarCommand: unit price
                                // 10.00 with percentage 80 gives 2.50.
                                item.DadosCompra.ValorUnitario2 = Funcoes.Arredondar((item.ValorUnitario * 100 / item.Produto.CustoPorcentagemCompra) * ((100 - item.Produto.CustoPorcentagemCompra) / 100), 2);
                            }

                        }
                    }
                    Sucesso = true;
                }
                catch (Exception ex)
                {
                    RespostaComando = ex.Message;
                    Funcoes.GravarLog(ex);
                }
                finally
                {
                    IsBusy = false;
                    CanExecuteAllCommands();
                    DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }
        #endregion

        #region AplicarConversoesCommand

        private ICommand _AplicarConversoesCommand;
        /// <summary>
        /// Applies the stored unit conversion table to every item, in memory only.
        /// </summary>
        public ICommand AplicarConversoesCommand { get { return _AplicarConversoesCommand ?? (_AplicarConversoesCommand = new CommandHandler(() => AplicarConversoesCommanExecute())); } }
        private async void AplicarConversoesCommanExecute()
        {
            if (IsBusy) return;
            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, processando...";
                    CanExecuteAllCommands();
                    ComandoExecutado = _AplicarConversoesCommand;
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado) return;

                    using (Conexao conn = new Conexao())
                    {
                        // The table is read once and searched for every item, instead of one query
                        // per item.
                        var ordenado = new TabelaSpedConversaoDal(conn).Listar();
                        foreach (var item in DfeSelecionado.Itens)
                        {
                            // Each item's conversion is whatever TabelaSpedConversaoBll.Converter
                            // returns for it from the loaded table, overwriting the previous
                            // value.
                            item.Conversao = TabelaSpedConversaoBll.Converter(item, ordenado);
                        }
                    }
                    Sucesso = true;
                }
                catch (Exception ex)
                {
                    RespostaComando = ex.Message;
                    Funcoes.GravarLog(ex);
                }
                finally
                {
                    IsBusy = false;
                    CanExecuteAllCommands();
                    DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }
        #endregion

        #region ValidarEquivalenciasCommand

        private ICommand _ValidarEquivalenciasCommand;
        /// <summary>
        /// Checks the document's equivalences and reports the outcome through Sucesso and
        /// RespostaComando.
        /// </summary>
        public ICommand ValidarEquivalenciasCommand { get { return _ValidarEquivalenciasCommand ?? (_ValidarEquivalenciasCommand = new CommandHandler(() => ValidarEquivalenciasCommandExecute())); } }
        private async void ValidarEquivalenciasCommandExecute()
        {
            if (IsBusy) return;
            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, processando...";
                    CanExecuteAllCommands();
                    ComandoExecutado = _ValidarEquivalenciasCommand;
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado) return;
                    using (Conexao conn = new Conexao())
                    {
                        string msg = String.Empty;
                        // Sucesso is the result of DfeBll.ValidarEquivalencias, so this command
                        // can finish without error and still report failure.
                        Sucesso = DfeBll.ValidarEquivalencias(DfeSelecionado, conn, ref msg);
                        // The message returned through ref is shown even on success, which lets
                        // the validation report notes that are not errors.
                        RespostaComando = msg;
                    }
                }
                catch (Exception ex)
                {
                    RespostaComando = ex.Message;
                    Funcoes.GravarLog(ex);
                }
                finally
                {
                    IsBusy = false;
                    CanExecuteAllCommands();
                    DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }
        #endregion
    }
}
