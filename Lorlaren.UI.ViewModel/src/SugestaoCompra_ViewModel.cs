/*
 * Backs a purchase-suggestion screen. It holds the filter choices, two permission flags read from
 * the session, and two item lists: a full list and the display list, which MontarListaExibicao
 * derives from the full list by filtering and sorting. Each command except search follows the same
 * pattern: it returns at once if IsBusy is set, moves the work onto a thread-pool task, and raises
 * a before event that the view can cancel. It reports through Sucesso, RespostaComando and Tag,
 * and always ends by clearing IsBusy and raising the after event. Order generation and printing do
 * not persist or print anything themselves; they hand their result object to the view through Tag.
 */
using Lorlaren.Business;
using Lorlaren.Core;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Lorlaren.UI.ViewModel
{
    public partial class SugestaoCompra_ViewModel : Base_ViewModel
    {
        /// <summary>
        /// Permission to create purchase orders, read once in the constructor.
        /// </summary>
        private bool _NivelGerarPedidoCompra;
        private bool NivelGerarPedidoCompra
        {
            get
            {
                return _NivelGerarPedidoCompra;
            }
            // The setter also raises PermiteGerarPedidoCompra, because that property is derived
            // from this flag and the view would otherwise keep a stale value.
            set
            {
                if (value == _NivelGerarPedidoCompra) return;
                _NivelGerarPedidoCompra = value;
                Lorlaren_NotifyPropertyChanged(nameof(PermiteGerarPedidoCompra));
                Lorlaren_NotifyPropertyChanged(nameof(NivelGerarPedidoCompra));
            }
        }

        private bool _NivelVisualizar;
        private bool NivelVisualizar
        {
            get
            {
                return _NivelVisualizar;
            }
            set
            {
                if (value == _NivelVisualizar) return;
                _NivelVisualizar = value;
                Lorlaren_NotifyPropertyChanged(nameof(PermiteVisualizar));
                Lorlaren_NotifyPropertyChanged(nameof(NivelVisualizar));
            }
        }

        /// <summary>
        /// True only when the user has the permission and no command is running. Changes to IsBusy
        /// do not notify this property, so CanExecuteAllCommands raises it by name around each
        /// command.
        /// </summary>
        public bool PermiteGerarPedidoCompra
        {
            get
            {
                return NivelGerarPedidoCompra && !IsBusy;
            }
        }

        public bool PermiteVisualizar
        {
            get
            {
                return NivelVisualizar && !IsBusy;
            }
        }

        /// <summary>
        /// Items currently shown. The setter compares with Equals, which for List is reference
        /// equality. Changing items inside the same list raises nothing, so the commands assign a
        /// newly built list to refresh the view.
        /// </summary>
        private List<ItemSugestaoCompra> _ListaItens;

        public List<ItemSugestaoCompra> ListaItens
        {
            get
            {
                return _ListaItens;
            }
            set
            {
                if (Equals(_ListaItens, value)) return;
                _ListaItens = value;
                Lorlaren_NotifyPropertyChanged(nameof(ListaItens));
            }
        }

        /// <summary>
        /// Unfiltered item set that the display list is built from. RecalcularCommandExecute
        /// updates coverage here rather than on the display list.
        /// </summary>
        private List<ItemSugestaoCompra> _ListaItensCompleta;
        private List<ItemSugestaoCompra> ListaItensCompleta
        {
            get
            {
                return _ListaItensCompleta;
            }
            set
            {
                if (Equals(_ListaItensCompleta, value)) return;
                _ListaItensCompleta = value;
                Lorlaren_NotifyPropertyChanged(nameof(ListaItensCompleta));
            }
        }

        /// <summary>
        /// The constructor starts this as an empty item rather than null.
        /// </summary>
        private ItemSugestaoCompra _ItemSelecionado;

        public ItemSugestaoCompra ItemSelecionado
        {
            get
            {
                return _ItemSelecionado;
            }
            set
            {
                if (Equals(_ItemSelecionado, value)) return;
                _ItemSelecionado = value;
                Lorlaren_NotifyPropertyChanged(nameof(ItemSelecionado));
            }
        }

        private Pessoa _FornecedorSelecionado;

        public Pessoa FornecedorSelecionado
        {
            get
            {
                return _FornecedorSelecionado;
            }
            set
            {
                if (Equals(_FornecedorSelecionado, value)) return;
                _FornecedorSelecionado = value;
                Lorlaren_NotifyPropertyChanged(nameof(FornecedorSelecionado));
            }
        }

        private List<TipoProduto> _LstTipoProduto;

        public List<TipoProduto> LstTipoProduto
        {
            get
            {
                return _LstTipoProduto;
            }
            set
            {
                if (Equals(_LstTipoProduto, value)) return;
                _LstTipoProduto = value;
                Lorlaren_NotifyPropertyChanged(nameof(LstTipoProduto));
            }
        }

        /// <summary>
        /// Null means no product-type filter; MontarFiltrosRelatorio then leaves the type out.
        /// </summary>
        private TipoProduto? _TipoProdutoSelecionado;

        public TipoProduto? TipoProdutoSelecionado
        {
            get
            {
                return _TipoProdutoSelecionado;
            }
            set
            {
                if (Nullable.Equals(_TipoProdutoSelecionado, value)) return;
                _TipoProdutoSelecionado = value;
                Lorlaren_NotifyPropertyChanged(nameof(TipoProdutoSelecionado));
            }
        }

        private GrupoProduto _GrupoSelecionado;

        public GrupoProduto GrupoSelecionado
        {
            get
            {
                return _GrupoSelecionado;
            }
            set
            {
                if (Equals(_GrupoSelecionado, value)) return;
                _GrupoSelecionado = value;
                Lorlaren_NotifyPropertyChanged(nameof(GrupoSelecionado));
            }
        }

        private Marca _MarcaSelecionada;

        public Marca MarcaSelecionada
        {
            get
            {
                return _MarcaSelecionada;
            }
            set
            {
                if (Equals(_MarcaSelecionada, value)) return;
                _MarcaSelecionada = value;
                Lorlaren_NotifyPropertyChanged(nameof(MarcaSelecionada));
            }
        }

        private Departamento _DepartamentoSelecionado;

        public Departamento DepartamentoSelecionado
        {
            get
            {
                return _DepartamentoSelecionado;
            }
            set
            {
                if (Equals(_DepartamentoSelecionado, value)) return;
                _DepartamentoSelecionado = value;
                Lorlaren_NotifyPropertyChanged(nameof(DepartamentoSelecionado));
            }
        }

        private Empresa _EmpresaSelecionada;

        public Empresa EmpresaSelecionada
        {
            get
            {
                return _EmpresaSelecionada;
            }
            set
            {
                if (Equals(_EmpresaSelecionada, value)) return;
                _EmpresaSelecionada = value;
                Lorlaren_NotifyPropertyChanged(nameof(EmpresaSelecionada));
            }
        }

        private bool _IsSomenteComEstoqueFiltro;

        public bool IsSomenteComEstoqueFiltro
        {
            get
            {
                return _IsSomenteComEstoqueFiltro;
            }
            set
            {
                if (_IsSomenteComEstoqueFiltro == value) return;
                _IsSomenteComEstoqueFiltro = value;
                Lorlaren_NotifyPropertyChanged(nameof(IsSomenteComEstoqueFiltro));
            }
        }

        private bool _IsAtivoFiltro;

        public bool IsAtivoFiltro
        {
            get
            {
                return _IsAtivoFiltro;
            }
            set
            {
                if (_IsAtivoFiltro == value) return;
                _IsAtivoFiltro = value;
                Lorlaren_NotifyPropertyChanged(nameof(IsAtivoFiltro));
            }
        }

        private bool _IsInativoFiltro;

        public bool IsInativoFiltro
        {
            get
            {
                return _IsInativoFiltro;
            }
            set
            {
                if (_IsInativoFiltro == value) return;
                _IsInativoFiltro = value;
                Lorlaren_NotifyPropertyChanged(nameof(IsInativoFiltro));
            }
        }

        private bool _IsSuspensoFiltro;

        public bool IsSuspensoFiltro
        {
            get
            {
                return _IsSuspensoFiltro;
            }
            set
            {
                if (_IsSuspensoFiltro == value) return;
                _IsSuspensoFiltro = value;
                Lorlaren_NotifyPropertyChanged(nameof(IsSuspensoFiltro));
            }
        }

        private bool _IsOcultarTintas;

        public bool IsOcultarTintas
        {
            get
            {
                return _IsOcultarTintas;
            }
            set
            {
                if (_IsOcultarTintas == value) return;
                _IsOcultarTintas = value;
                Lorlaren_NotifyPropertyChanged(nameof(IsOcultarTintas));
            }
        }

        /// <summary>
        /// Three-state filter: null means no filter, and true or false is reported as Sim or Não.
        /// </summary>
        private bool? _FiltroIsEstoque;

        public bool? FiltroIsEstoque
        {
            get
            {
                return _FiltroIsEstoque;
            }
            set
            {
                if (Nullable.Equals(_FiltroIsEstoque, value)) return;
                _FiltroIsEstoque = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroIsEstoque));
            }
        }

        /// <summary>
        /// Starts empty rather than null. The ordinal comparison means a change that only alters
        /// letter case still notifies.
        /// </summary>
        private string _NomeFiltro = string.Empty;

        public string NomeFiltro
        {
            get
            {
                return _NomeFiltro;
            }
            set
            {
                if (string.Equals(_NomeFiltro, value, StringComparison.Ordinal)) return;
                _NomeFiltro = value;
                Lorlaren_NotifyPropertyChanged(nameof(NomeFiltro));
            }
        }

        /// <summary>
        /// Defaults to 30. It is copied onto every item on recalculation and written into the
        /// generated order's note.
        /// </summary>
        private int _DiasCobertura = 30;

        public int DiasCobertura
        {
            get
            {
                return _DiasCobertura;
            }
            set
            {
                if (_DiasCobertura == value) return;
                _DiasCobertura = value;
                Lorlaren_NotifyPropertyChanged(nameof(DiasCobertura));
            }
        }

        /// <summary>
        /// Defaults to true. While set, MontarListaExibicao drops items whose suggestion is zero or
        /// negative.
        /// </summary>
        private bool _IsOcultarSemSugestao = true;

        public bool IsOcultarSemSugestao
        {
            get
            {
                return _IsOcultarSemSugestao;
            }
            set
            {
                if (_IsOcultarSemSugestao == value) return;
                _IsOcultarSemSugestao = value;
                Lorlaren_NotifyPropertyChanged(nameof(IsOcultarSemSugestao));
            }
        }

        /// <summary>
        /// Property setters are used here so the derived flags are notified too. The permissions
        /// are taken from the session once and not re-read later.
        /// </summary>
        public SugestaoCompra_ViewModel()
            : base()
        {
            NivelGerarPedidoCompra = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivCompraPedidoCadastrar);
            NivelVisualizar = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivEstoqueVisualizarSugestaoCompra);

            ListaItens = new List<ItemSugestaoCompra>();
            ListaItensCompleta = new List<ItemSugestaoCompra>();

            FornecedorSelecionado = null;

            ItemSelecionado = new ItemSugestaoCompra();

            // Offers every value of the TipoProduto enum; the selection starts as null, meaning no
            // filter.
            LstTipoProduto = Enum.GetValues(typeof(TipoProduto))
                .Cast<TipoProduto>()
                .ToList();
            TipoProdutoSelecionado = null;

            GrupoSelecionado = null;
            MarcaSelecionada = null;
            DepartamentoSelecionado = null;

            // The company filter starts as the session's company.
            EmpresaSelecionada = Sessao.Current.Acesso.Empresa;
        }

        /// <summary>
        /// Re-raises the flags that depend on IsBusy, plus ItemSelecionado, so bindings re-evaluate
        /// after the busy state changes.
        /// </summary>
        private void CanExecuteAllCommands()
        {
            Lorlaren_NotifyPropertyChanged("PermiteVisualizar");
            Lorlaren_NotifyPropertyChanged("PermiteGerarPedidoCompra");
            Lorlaren_NotifyPropertyChanged("ItemSelecionado");
        }

        private ICommand _PesquisarCommand;
        public ICommand PesquisarCommand
        {
            get
            {
                // Created on first access and cached, so the view always binds to the same
                // instance.
                return _PesquisarCommand ?? (_PesquisarCommand = new CommandHandler(() => PesquisarCommandExecute()));
            }
        }

        /// <summary>
        /// Ignores the click while busy; otherwise runs PesquisarExecutar on a thread-pool thread.
        /// Unlike the other commands, it does not set IsBusy before starting the task.
        /// </summary>
        private async void PesquisarCommandExecute()
        {
            if (IsBusy) return;

            await Task.Run(() => PesquisarExecutar());
        }

        private ICommand _RecalcularCommand;
        public ICommand RecalcularCommand
        {
            get
            {
                return _RecalcularCommand ?? (_RecalcularCommand = new CommandHandler(() => RecalcularCommandExecute()));
            }
        }

        /// <summary>
        /// Reapplies the current coverage days to all items and rebuilds the display list.
        /// </summary>
        private async void RecalcularCommandExecute()
        {
            if (IsBusy) return;

            // IsBusy is set on the calling thread before Task.Run, so a second click arriving
            // before the task starts already hits the guard above. It is set again inside the
            // task.
            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, recalculando...";
                    CanExecuteAllCommands();

                    ComandoExecutado = _RecalcularCommand;

                    AntesExecutarComandoRaise(this, new EventArgs());
                    // Returning from inside the try still runs the finally block, so a cancelled
                    // command clears IsBusy and raises the after event. Sucesso is left untouched
                    // in that case.
                    if (ComandoCancelado)
                    {
                        return;
                    }

                    // Covers the full list, including hidden items, so an item hidden before may
                    // appear once the list is rebuilt from SugestaoCompraProxy.
                    foreach (ItemSugestaoCompra item in ListaItensCompleta)
                    {
                        item.DiasCobertura = DiasCobertura;
                    }

                    // MontarListaExibicao returns a new list, so the ListaItens setter sees a
                    // different reference and notifies the view.
                    ListaItens = MontarListaExibicao();
                    Sucesso = true;
                }
                catch (Exception ex)
                {
                    // The error text goes to RespostaComando for the view, and the exception is
                    // logged.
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

        private ICommand _AplicarSugestaoCommand;
        public ICommand AplicarSugestaoCommand
        {
            get
            {
                return _AplicarSugestaoCommand ?? (_AplicarSugestaoCommand = new CommandHandler(() => AplicarSugestaoCommandExecute()));
            }
        }

        /// <summary>
        /// Copies each displayed item's suggested quantity into its purchase quantity. Items
        /// filtered out of the display list are not changed.
        /// </summary>
        private async void AplicarSugestaoCommandExecute()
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

                    ComandoExecutado = _AplicarSugestaoCommand;

                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado)
                    {
                        return;
                    }

                    // Same item objects in a new list, so the reference-comparing setter fires.
                    // When ListaItens came from MontarListaExibicao, these are the same objects
                    // held in ListaItensCompleta, so the full list sees the new quantities too.
                    List<ItemSugestaoCompra> novaLista = new List<ItemSugestaoCompra>();
                    foreach (ItemSugestaoCompra item in ListaItens)
                    {
                        item.QuantidadeCompra = item.SugestaoCompraProxy;
                        novaLista.Add(item);
                    }

                    ListaItens = novaLista;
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

        private ICommand _ZerarQtdeCompraCommand;
        public ICommand ZerarQtdeCompraCommand
        {
            get
            {
                return _ZerarQtdeCompraCommand ?? (_ZerarQtdeCompraCommand = new CommandHandler(() => ZerarQtdeCompraCommandExecute()));
            }
        }

        /// <summary>
        /// Sets the purchase quantity of every displayed item to zero, using the same new-list
        /// refresh as AplicarSugestaoCommandExecute.
        /// </summary>
        private async void ZerarQtdeCompraCommandExecute()
        {
            if (IsBusy) return;

            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, zerando...";
                    CanExecuteAllCommands();

                    ComandoExecutado = _ZerarQtdeCompraCommand;

                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado)
                    {
                        return;
                    }

                    List<ItemSugestaoCompra> novaLista = new List<ItemSugestaoCompra>();
                    foreach (ItemSugestaoCompra item in ListaItens)
                    {
                        item.QuantidadeCompra = 0;
                        novaLista.Add(item);
                    }

                    ListaItens = novaLista;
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

        private ICommand _GerarPedidoCompraCommand;
        public ICommand GerarPedidoCompraCommand
        {
            get
            {
                return _GerarPedidoCompraCommand ?? (_GerarPedidoCompraCommand = new CommandHandler(() => GerarPedidoCompraCommandExecute()));
            }
        }

        /// <summary>
        /// Validates the selection, then builds an in-memory purchase order from the highlighted
        /// items and returns it through Tag. No save call is made here.
        /// </summary>
        private async void GerarPedidoCompraCommandExecute()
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
                    ComandoExecutado = _GerarPedidoCompraCommand;

                    // Every check runs before the before event. A failed check throws into the
                    // catch block, so the view gets the after event with Sucesso false and the
                    // message, but never the before event.
                    if (!NivelGerarPedidoCompra)
                    {
                        throw new Exception("Usuário sem permissão para executar esta ação");
                    }

                    if (ListaItens.Count(x => x.IsDestacadoProxy) == 0)
                    {
                        throw new Exception("Selecione ao menos um item para prosseguir");
                    }

                    // With no supplier, the null-conditional comparison yields null, null > 0 is
                    // false, and the negation throws. An Id of 0 fails the same way.
                    if (!(FornecedorSelecionado?.Id > 0))
                    {
                        throw new Exception("Informe o fornecedor para prosseguir");
                    }

                    // Only highlighted items need a positive quantity; non-highlighted items with
                    // zero quantity are ignored.
                    if (ListaItens.Any(x => x.IsDestacadoProxy && x.QuantidadeCompra <= 0))
                    {
                        throw new Exception("Informe a quantidade de compra dos itens selecionados para prosseguir");
                    }

                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado)
                    {
                        return;
                    }

                    // One connection is shared by every CompraPedidoItemBll.Calcular call and
                    // disposed when the block ends.
                    using (Conexao objConexao = new Conexao())
                    {
                        CompraPedido obj = new CompraPedido();
                        // The order's company comes from the session, not from EmpresaSelecionada.
                        obj.IdEmpresa = Sessao.Current.Acesso.Empresa.Id;
                        obj.Fornecedor = FornecedorSelecionado;
                        // One captured timestamp feeds both the note and DataHora, so the time
                        // written in the note always matches the order's time. The note uses
                        // day/month/year and 24-hour hour:minute formats.
                        DateTime agora = DateTime.Now;
                        obj.Observacao = $"Gerado pela sugestão de compra ({DiasCobertura} dias de cobertura) em {agora.ToString("dd/MM/yyyy")} às {agora.ToString("HH:mm")}";
                        obj.DataHora = agora;

                        foreach (ItemSugestaoCompra item in ListaItens.Where(x => x.IsDestacadoProxy))
                        {
                            CompraPedidoItem pedidoItem = new CompraPedidoItem();
                            // Each item points back to its order, and its unit of measure comes
                            // from the product.
                            pedidoItem.Pedido = obj;
                            pedidoItem.UnidadeMedida = item.Produto.UnidadeMedida;
                            pedidoItem.Quantidade = item.QuantidadeCompra;
                            pedidoItem.Produto = item.Produto;
                            CompraPedidoItemBll.Calcular(pedidoItem, objConexao);
                            obj.Itens.Add(pedidoItem);
                        }

                        // If validation throws, Tag is not assigned and the catch block reports
                        // the error.
                        CompraPedidoBll.Validar(obj);
                        Tag = obj;
                    }

                    Sucesso = true;

                }
                catch (Exception ex)
                {
                    // Unlike the recalculation, apply and zero commands, this catch block
                    // explicitly clears Sucesso.
                    Sucesso = false;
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

        private ICommand _ImprimirCommand;
        public ICommand ImprimirCommand
        {
            get
            {
                return _ImprimirCommand ?? (_ImprimirCommand = new CommandHandler(() => ImprimirCommandExecute()));
            }
        }

        /// <summary>
        /// An empty display list makes the click a no-op, with no message. IsBusy is only set
        /// inside the task here.
        /// </summary>
        private async void ImprimirCommandExecute()
        {
            if (IsBusy || ListaItens.Count == 0) return;

            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, processando...";
                    CanExecuteAllCommands();

                    ComandoExecutado = _ImprimirCommand;

                    // This check runs before the before event, so an empty selection reports an
                    // error without the view ever seeing that event.
                    if (ListaItens.Count(x => x.IsDestacadoProxy) == 0)
                    {
                        throw new Exception("Selecione ao menos um item para prosseguir");
                    }

                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado)
                    {
                        return;
                    }

                    // The view receives a new list of just the highlighted items to print.
                    Tag = ListaItens.Where(x => x.IsDestacadoProxy).ToList();
                    Sucesso = true;
                }
                catch (Exception ex)
                {
                    Sucesso = false;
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

        /// <summary>
        /// Example: suggestions 5, 0 and 12 give [12, 5] when hiding is on and [12, 5, 0] when it
        /// is off. OrderByDescending is stable, so items with equal suggestions keep their order
        /// from the full list.
        /// </summary>
        private List<ItemSugestaoCompra> MontarListaExibicao()
        {
            return (IsOcultarSemSugestao ? ListaItensCompleta.Where(x => x.SugestaoCompraProxy > 0) : ListaItensCompleta.AsEnumerable()).OrderByDescending(x => x.SugestaoCompraProxy).ToList();
        }

        /// <summary>
        /// Builds a one-line summary of the active filters for a report header. Coverage days
        /// always comes first; every other entry appears only when set, and entries are joined with
        /// " | ". Example: coverage 30, only Ativos and Suspensos checked, hiding on, all else
        /// unset → "Dias de Cobertura: 30 | Status: Ativos, Suspensos | Ocultar sem sugestão: Sim".
        /// </summary>
        public string MontarFiltrosRelatorio()
        {
            List<string> filtros = new List<string>();

            filtros.Add($"Dias de Cobertura: {DiasCobertura}");

            if (NomeFiltro.IsNotNull())
            {
                filtros.Add("Nome: " + NomeFiltro);
            }

            // An entity filter counts only when its Id is positive; null or Id 0 leaves it out.
            if (FornecedorSelecionado?.Id > 0)
            {
                filtros.Add("Fornecedor: " + FornecedorSelecionado.NomeFantasia);
            }

            if (EmpresaSelecionada?.Id > 0)
            {
                filtros.Add("Empresa: " + EmpresaSelecionada.RazaoSocial);
            }

            if (TipoProdutoSelecionado.HasValue)
            {
                // The enum value is interpolated through ToString, which prints the member name.
                filtros.Add($"Tipo de Produto: {TipoProdutoSelecionado.Value}");
            }

            if (GrupoSelecionado?.Id > 0)
            {
                filtros.Add("Grupo: " + GrupoSelecionado.Nome);
            }

            if (MarcaSelecionada?.Id > 0)
            {
                filtros.Add("Marca: " + MarcaSelecionada.Nome);
            }

            if (DepartamentoSelecionado?.Id > 0)
            {
                filtros.Add("Departamento: " + DepartamentoSelecionado.Nome);
            }

            // Status choices are merged into one entry, listed in the fixed order Ativos,
            // Inativos, Suspensos, and omitted when none is checked.
            List<string> statusFiltros = new List<string>();
            if (IsAtivoFiltro) statusFiltros.Add("Ativos");
            if (IsInativoFiltro) statusFiltros.Add("Inativos");
            if (IsSuspensoFiltro) statusFiltros.Add("Suspensos");
            if (statusFiltros.Count > 0)
            {
                filtros.Add("Status: " + string.Join(", ", statusFiltros));
            }

            if (IsSomenteComEstoqueFiltro)
            {
                filtros.Add("Somente com estoque: Sim");
            }

            if (IsOcultarTintas)
            {
                filtros.Add("Ocultar Tintas: Sim");
            }

            // Null leaves this line out entirely; true and false print Sim or Não.
            if (FiltroIsEstoque.HasValue)
            {
                filtros.Add("Manter Estoque: " + (FiltroIsEstoque.Value ? "Sim" : "Não"));
            }

            if (IsOcultarSemSugestao)
            {
                filtros.Add("Ocultar sem sugestão: Sim");
            }

            return string.Join(" | ", filtros);
        }
    }
}
