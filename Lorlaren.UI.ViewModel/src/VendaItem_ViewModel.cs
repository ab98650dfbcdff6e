/*
 * A WPF-style view model for browsing and changing sale items (VendaItem) outside their sale. It
 * keeps the filters, the selected item and the stock-by-deposit and stock-by-lot lists for the
 * view, plus permission flags read from the current session. Each command runs its work on a
 * thread-pool thread through the same sequence: reject if IsBusy, mark busy, check permissions,
 * raise the before-command event and honour ComandoCancelado, do the database work, then set
 * Sucesso or RespostaComando. A finally block always clears IsBusy and raises the after-command
 * event. Save and Desatender share DesatenderItem, which unlinks the item from pending
 * purchase-order items inside the caller's transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lorlaren.Business;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using System.Windows.Input;
using System.Threading.Tasks;

namespace Lorlaren.UI.ViewModel
{
    public partial class VendaItem_ViewModel : Base_ViewModel
    {
        #region Propriedades

        /// <summary>
        /// Backing fields for the permission levels, filled once in the constructor from
        /// Sessao.Current.PermiteAcesso.
        /// </summary>
        private bool _NivelDesatender;
        private bool _NivelImprimir;
        private bool _NivelVerOutrasEmpresas;

        /// <summary>
        /// Private because only this class reads it. The setter also raises PermiteDesatender,
        /// since that public flag is computed from this value and the view would otherwise keep a
        /// stale result.
        /// </summary>
        private bool NivelDesatender
        {
            get { return _NivelDesatender; }
            set
            {
                if (_NivelDesatender == value) return;
                _NivelDesatender = value;
                Lorlaren_NotifyPropertyChanged(nameof(PermiteDesatender));
                Lorlaren_NotifyPropertyChanged(nameof(NivelDesatender));
            }
        }

        private bool NivelImprimir
        {
            get { return _NivelImprimir; }
            set
            {
                if (_NivelImprimir == value) return;
                _NivelImprimir = value;
                Lorlaren_NotifyPropertyChanged(nameof(PermiteImprimir));
                Lorlaren_NotifyPropertyChanged(nameof(NivelImprimir));
            }
        }

        private bool NivelVerOutrasEmpresas
        {
            get { return _NivelVerOutrasEmpresas; }
            set
            {
                if (_NivelVerOutrasEmpresas == value) return;
                _NivelVerOutrasEmpresas = value;
                Lorlaren_NotifyPropertyChanged(nameof(PermiteVerOutrasEmpresas));
                Lorlaren_NotifyPropertyChanged(nameof(NivelVerOutrasEmpresas));
            }
        }

        /// <summary>
        /// Computed flags the view binds to. They are true only when the user has the permission
        /// and no command is running. Because they have no setter, CanExecuteAllCommands has to
        /// raise them whenever IsBusy changes.
        /// </summary>
        public bool PermiteDesatender => NivelDesatender && IsNotBusy;

        public bool PermiteImprimir => NivelImprimir && IsNotBusy;

        public bool PermiteVerOutrasEmpresas => NivelVerOutrasEmpresas && IsNotBusy;

        private VendaItem _VendaItemSelecionado;

        /// <summary>
        /// Item the save, split and desatender commands act on. Those commands read it without a
        /// null check, so it must be set before any of them runs.
        /// </summary>
        public VendaItem VendaItemSelecionado
        {
            get { return _VendaItemSelecionado; }
            set
            {
                if (Equals(_VendaItemSelecionado, value)) return;
                _VendaItemSelecionado = value;
                Lorlaren_NotifyPropertyChanged(nameof(VendaItemSelecionado));
            }
        }

        /// <summary>
        /// Equals on a List falls back to reference equality, so assigning the same list instance
        /// again raises no change notification. Only a new list refreshes the view.
        /// </summary>
        private List<VendaItem> _VendaItens;

        public List<VendaItem> VendaItens
        {
            get { return _VendaItens; }
            set
            {
                if (Equals(_VendaItens, value)) return;
                _VendaItens = value;
                Lorlaren_NotifyPropertyChanged(nameof(VendaItens));
            }
        }

        private Pessoa _FiltroCliente;

        public Pessoa FiltroCliente
        {
            get { return _FiltroCliente; }
            set
            {
                if (Equals(_FiltroCliente, value)) return;
                _FiltroCliente = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroCliente));
            }
        }


        private Produto _FiltroProduto;

        public Produto FiltroProduto
        {
            get { return _FiltroProduto; }
            set
            {
                if (Equals(_FiltroProduto, value)) return;
                _FiltroProduto = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroProduto));
            }
        }

        private Pessoa _FiltroFornecedor;

        public Pessoa FiltroFornecedor
        {
            get { return _FiltroFornecedor; }
            set
            {
                if (Equals(_FiltroFornecedor, value)) return;
                _FiltroFornecedor = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroFornecedor));
            }
        }

        /// <summary>
        /// Starts true, so the initial search state has this filter switched on.
        /// </summary>
        private bool _FiltroIsAtivo = true;

        public bool FiltroIsAtivo
        {
            get { return _FiltroIsAtivo; }
            set
            {
                if (_FiltroIsAtivo == value) return;
                _FiltroIsAtivo = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroIsAtivo));
            }
        }

        /// <summary>
        /// Nullable filters that can be true, false or null. All of them start null, and the search
        /// code reads them.
        /// </summary>
        private bool? _FiltroEntregaPendente;

        public bool? FiltroEntregaPendente
        {
            get { return _FiltroEntregaPendente; }
            set
            {
                if (Equals(_FiltroEntregaPendente, value)) return;
                _FiltroEntregaPendente = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroEntregaPendente));
            }
        }

        private bool? _FiltroEncomenda;

        public bool? FiltroEncomenda
        {
            get { return _FiltroEncomenda; }
            set
            {
                if (Equals(_FiltroEncomenda, value)) return;
                _FiltroEncomenda = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroEncomenda));
            }
        }

        private bool? _FiltroEncomendaPendente;

        public bool? FiltroEncomendaPendente
        {
            get { return _FiltroEncomendaPendente; }
            set
            {
                if (Equals(_FiltroEncomendaPendente, value)) return;
                _FiltroEncomendaPendente = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroEncomendaPendente));
            }
        }

        private bool _FiltroOcultarTintas;

        public bool FiltroOcultarTintas
        {
            get { return _FiltroOcultarTintas; }
            set
            {
                if (_FiltroOcultarTintas == value) return;
                _FiltroOcultarTintas = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroOcultarTintas));
            }
        }

        private bool? _FiltoEncomendaIgnorada;

        public bool? FiltoEncomendaIgnorada
        {
            get { return _FiltoEncomendaIgnorada; }
            set
            {
                if (Equals(_FiltoEncomendaIgnorada, value)) return;
                _FiltoEncomendaIgnorada = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltoEncomendaIgnorada));
            }
        }

        private bool? _FiltroNotaFiscalPendente;

        public bool? FiltroNotaFiscalPendente
        {
            get { return _FiltroNotaFiscalPendente; }
            set
            {
                if (Equals(_FiltroNotaFiscalPendente, value)) return;
                _FiltroNotaFiscalPendente = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroNotaFiscalPendente));
            }
        }

        /// <summary>
        /// Starts true, like FiltroIsAtivo.
        /// </summary>
        private bool _FiltoIgnorarRomaneioPendente = true;

        public bool FiltoIgnorarRomaneioPendente
        {
            get { return _FiltoIgnorarRomaneioPendente; }
            set
            {
                if (_FiltoIgnorarRomaneioPendente == value) return;
                _FiltoIgnorarRomaneioPendente = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltoIgnorarRomaneioPendente));
            }
        }


        private GrupoPessoa _FiltroGrupoFornecedor;

        public GrupoPessoa FiltroGrupoFornecedor
        {
            get { return _FiltroGrupoFornecedor; }
            set
            {
                if (Equals(_FiltroGrupoFornecedor, value)) return;
                _FiltroGrupoFornecedor = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroGrupoFornecedor));
            }
        }


        private GrupoProduto _FiltroGrupoProduto;

        public GrupoProduto FiltroGrupoProduto
        {
            get { return _FiltroGrupoProduto; }
            set
            {
                if (Equals(_FiltroGrupoProduto, value)) return;
                _FiltroGrupoProduto = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroGrupoProduto));
            }
        }

        private Departamento _FiltroDepartamento;

        public Departamento FiltroDepartamento
        {
            get { return _FiltroDepartamento; }
            set
            {
                if (Equals(_FiltroDepartamento, value)) return;
                _FiltroDepartamento = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroDepartamento));
            }
        }

        private Marca _FiltroMarca;

        public Marca FiltroMarca
        {
            get { return _FiltroMarca; }
            set
            {
                if (Equals(_FiltroMarca, value)) return;
                _FiltroMarca = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroMarca));
            }
        }

        /// <summary>
        /// Company id filter. The constructor locks it to the session company when the user may not
        /// view other companies.
        /// </summary>
        private int? _FiltroEmpresa;

        public int? FiltroEmpresa
        {
            get { return _FiltroEmpresa; }
            set
            {
                if (Equals(_FiltroEmpresa, value)) return;
                _FiltroEmpresa = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroEmpresa));
            }
        }

        private Venda _FiltroVenda;

        public Venda FiltroVenda
        {
            get { return _FiltroVenda; }
            set
            {
                if (Equals(_FiltroVenda, value)) return;
                _FiltroVenda = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroVenda));
            }
        }

        /// <summary>
        /// Starts at TipoVenda.Venda rather than null.
        /// </summary>
        private TipoVenda? _FiltroTipoVenda = TipoVenda.Venda;

        public TipoVenda? FiltroTipoVenda
        {
            get { return _FiltroTipoVenda; }
            set
            {
                if (Equals(_FiltroTipoVenda, value)) return;
                _FiltroTipoVenda = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroTipoVenda));
            }
        }

        private StatusVenda? _FiltroStatusVenda;

        public StatusVenda? FiltroStatusVenda
        {
            get { return _FiltroStatusVenda; }
            set
            {
                if (Equals(_FiltroStatusVenda, value)) return;
                _FiltroStatusVenda = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroStatusVenda));
            }
        }

        /// <summary>
        /// Start and end dates of the search period. Both start null.
        /// </summary>
        private DateTime? _FiltroDataI;

        public DateTime? FiltroDataI
        {
            get { return _FiltroDataI; }
            set
            {
                if (Equals(_FiltroDataI, value)) return;
                _FiltroDataI = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroDataI));
            }
        }

        private DateTime? _FiltroDataF;

        public DateTime? FiltroDataF
        {
            get { return _FiltroDataF; }
            set
            {
                if (Equals(_FiltroDataF, value)) return;
                _FiltroDataF = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroDataF));
            }
        }

        /// <summary>
        /// Holds the in-memory purchase order built by PedidoCompraCommandExecute. It is reset to
        /// null at the start of each run, so it is non-null only after a run in which at least one
        /// item was accepted.
        /// </summary>
        private CompraPedido _PedidoCompraSelecionado;

        public CompraPedido PedidoCompraSelecionado
        {
            get { return _PedidoCompraSelecionado; }
            set
            {
                if (Equals(_PedidoCompraSelecionado, value)) return;
                _PedidoCompraSelecionado = value;
                Lorlaren_NotifyPropertyChanged(nameof(PedidoCompraSelecionado));
            }
        }

        private Cidade _FiltroCidadeCliente;

        public Cidade FiltroCidadeCliente
        {
            get { return _FiltroCidadeCliente; }
            set
            {
                if (Equals(_FiltroCidadeCliente, value)) return;
                _FiltroCidadeCliente = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroCidadeCliente));
            }
        }

        /// <summary>
        /// Product whose stock per deposit and per lot is listed by the two stock commands.
        /// </summary>
        private Produto _ProdutoSelecionado;

        public Produto ProdutoSelecionado
        {
            get { return _ProdutoSelecionado; }
            set
            {
                if (Equals(_ProdutoSelecionado, value)) return;
                _ProdutoSelecionado = value;
                Lorlaren_NotifyPropertyChanged(nameof(ProdutoSelecionado));
            }
        }

        /// <summary>
        /// Filled by ListarEstoqueDepositoCommandExecute with one Estoque entry per deposit for
        /// ProdutoSelecionado.
        /// </summary>
        private List<Estoque> _EstoqueDeposito;

        public List<Estoque> EstoqueDeposito
        {
            get { return _EstoqueDeposito; }
            set
            {
                if (Equals(_EstoqueDeposito, value)) return;
                _EstoqueDeposito = value;
                Lorlaren_NotifyPropertyChanged(nameof(EstoqueDeposito));
            }
        }

        /// <summary>
        /// Deposit chosen in the view. ListarEstoqueLoteCommandExecute uses it to decide which lots
        /// to list.
        /// </summary>
        private Estoque _DepositoSelecionado;

        public Estoque DepositoSelecionado
        {
            get { return _DepositoSelecionado; }
            set
            {
                if (Equals(_DepositoSelecionado, value)) return;
                _DepositoSelecionado = value;
                Lorlaren_NotifyPropertyChanged(nameof(DepositoSelecionado));
            }
        }

        /// <summary>
        /// Lot stock for ProdutoSelecionado in DepositoSelecionado. It is an empty list whenever
        /// lots do not apply.
        /// </summary>
        private List<Estoque> _EstoqueLote;

        public List<Estoque> EstoqueLote
        {
            get { return _EstoqueLote; }
            set
            {
                if (Equals(_EstoqueLote, value)) return;
                _EstoqueLote = value;
                Lorlaren_NotifyPropertyChanged(nameof(EstoqueLote));
            }
        }

        /// <summary>
        /// Only assigned when EstoqueLote has entries. An empty lot list leaves the previous value
        /// in place.
        /// </summary>
        private Estoque _LoteSelecionado;

        public Estoque LoteSelecionado
        {
            get { return _LoteSelecionado; }
            set
            {
                if (Equals(_LoteSelecionado, value)) return;
                _LoteSelecionado = value;
                Lorlaren_NotifyPropertyChanged(nameof(LoteSelecionado));
            }
        }

        #endregion

        /// <summary>
        /// Reads the permission levels once. A permission change during the session is not picked
        /// up until a new instance is created.
        /// </summary>
        public VendaItem_ViewModel()
        {
            //úteis
            NivelDesatender = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivCompraPedidoDesatenderVenda);
            NivelImprimir = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivVendaItemImprimir);

            //permissões
            NivelVerOutrasEmpresas = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivVendaVerOutrasEmpresas);
            // When the user may not view other companies, the company filter is fixed to the
            // session's company, so searches start limited to it.
            if (!NivelVerOutrasEmpresas) FiltroEmpresa = Sessao.Current.Acesso.Empresa.Id;
        }

        /// <summary>
        /// Raises the three Permite* flags so bound controls re-read them after IsBusy changes.
        /// Each command calls it once after marking itself busy and again in its finally block.
        /// </summary>
        private void CanExecuteAllCommands()
        {
            Lorlaren_NotifyPropertyChanged(nameof(PermiteDesatender));
            Lorlaren_NotifyPropertyChanged(nameof(PermiteImprimir));
            Lorlaren_NotifyPropertyChanged(nameof(PermiteVerOutrasEmpresas));
        }

        #region Comandos

        /// <summary>
        /// Command instances are created lazily on first access and cached in these fields.
        /// ComandoExecutado is compared against the same instances.
        /// </summary>
        private ICommand _PesquisarCommand;
        private ICommand _SalvarCommand;
        private ICommand _DividirCommand;
        private ICommand _ListarEstoqueDepositoCommand;
        private ICommand _ListarEstoqueLoteCommand;
        private ICommand _PedidoCompraCommmand;
        private ICommand _DesatenderCommand;
        private ICommand _AlterarIgnorarEncomendaCommand;

        /// <summary>
        /// The ?? assignment builds the handler once, so every binding gets the same ICommand
        /// object.
        /// </summary>
        public ICommand PesquisarCommand
        {
            get
            {
                return _PesquisarCommand ??
                       (_PesquisarCommand =
                           new CommandHandler(() => { PesquisarCommandExecute(); }));
            }
        }


        /// <summary>
        /// Only the IsBusy check happens here. Pesquisar runs on a thread-pool thread, and any busy
        /// state, events or error handling belong to it.
        /// </summary>
        private async void PesquisarCommandExecute()
        {
            if (IsBusy) return;
            await Task.Run(new Action(Pesquisar));
        }



        public ICommand SalvarCommand
        {
            get
            {
                return _SalvarCommand ??
                       (_SalvarCommand =
                           new CommandHandler(() => { SalvarCommandExecute(); }));
            }
        }


        /// <summary>
        /// async void so it can be called from the command handler. The whole body is wrapped in
        /// try/catch, so failures end up in RespostaComando instead of escaping.
        /// </summary>
        private async void SalvarCommandExecute()
        {
            if (IsBusy) return;
            // Set on the calling thread before Task.Run, so a second invocation arriving before
            // the worker starts is rejected by the check above.
            IsBusy = true;
            await Task.Run(() =>
            {
                #region Salvar
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, processando...";
                    CanExecuteAllCommands();
                    // Lets handlers of the before and after events tell which command fired, by
                    // comparing against the cached command instance.
                    ComandoExecutado = _SalvarCommand;

                    // The permission is checked before anything is loaded. A user without it gets
                    // the message in RespostaComando, and the after-command event still fires from
                    // finally.
                    if (!Sessao.Current.PermiteAcesso(NivelAcessoBll.NivVendaItemAlterarItemForaDaVenda))
                        throw new ArgumentException("Usuário sem permisssão para executar esta ação");

                    //pesquisa se o item está comprado
                    VendaItem vendaitembanco;
                    bool vendaitemcomprado;
                    using (Conexao c = new Conexao())
                    {
                        // Loads the stored copy of the item. The comparisons below set database
                        // state against the edited VendaItemSelecionado, so the edit has to be
                        // checked against what is actually saved.
                        vendaitembanco = new VendaItemDal(c).Carregar(VendaItemSelecionado.Id);
                    }

                    // The stored item counts as purchased only when it is an order item
                    // (Encomenda) with a purchased quantity above zero. For example, Encomenda
                    // true with 3 purchased gives true, and Encomenda true with 0 purchased gives
                    // false.
                    vendaitemcomprado = vendaitembanco.Encomenda &&
                                        vendaitembanco.QuantidadeEncomendaComprado > 0;

                    // Exposes the purchased flag to handlers of the before-command event through
                    // the shared Tag. This overwrites any list left there for
                    // AlterarIgnorarEncomendaCommand.
                    Tag = vendaitemcomprado;

                    AntesExecutarComandoRaise(this, new EventArgs());
                    // A handler may cancel. Returning here still runs finally, so IsBusy is
                    // cleared and the after-command event is raised.
                    if (ComandoCancelado) return;

                    // Turning a purchased item back into a non-order item requires unlinking its
                    // purchases first. Without the desatender permission, the save stops before
                    // any transaction is opened.
                    if (vendaitemcomprado)
                        if (VendaItemSelecionado.Encomenda == false)
                            if (NivelDesatender == false)
                                throw new ArgumentException("Usuário sem permissão para DESATENDER AS ENCOMENDAS do item (ação necessára antes de alterar)");


                    // Unlinking, the checks, the notification and the save all share one
                    // transaction. The commit happens only after every step succeeds.
                    using (Conexao conn = new Conexao())
                    {
                        conn.StartTransaction();

                        // Same condition as the permission check above. The purchase links are
                        // removed before the item is saved with Encomenda false.
                        if (vendaitemcomprado && VendaItemSelecionado.Encomenda == false)
                            DesatenderItem(conn);

                        // This branch runs when an item stored as a non-order item is switched to
                        // an order. It needs the stock-unreserve permission, and the item must not
                        // be on a delivery list still in the Programado or Faturado status.
                        if (vendaitembanco.Encomenda == false && VendaItemSelecionado.Encomenda)
                        {
                            if (!Sessao.Current.PermiteAcesso(NivelAcessoBll.NivVendaItemDesreservarEstoque))
                                throw new ArgumentException("Usuário sem permisssão para desreservar estoque");

                            // Looks for delivery-list entries of this item in either pending
                            // status. Any match blocks the change with a message.
                            List<RomaneioEntregaItem> rei = new RomaneioEntregaItemDal(conn).Listar(null, VendaItemSelecionado, new RomaneioStatus[] { RomaneioStatus.Programado, RomaneioStatus.Faturado }, null);
                            if (rei.Any())
                                throw new ArgumentException("Não é possível passar para fábrica um item que está presente em um romaneio de entrega pendente (Programado/Faturado).");
                        }

                        // Records the change as a notification in the same transaction. The text
                        // reads Venda, Venda.Cliente and Produto from the selected item, so those
                        // references must be loaded.
                        Notificacao notificacao = new Notificacao
                        {
                            Empresa = Sessao.Current.Acesso.Empresa,
                            Usuario = Sessao.Current.Acesso.Usuario,
                            Tipo = NotificacaoTipo.Liberacao,
                            Permissao = 1002,
                            Origem = "Venda-Itens",
                            Id1 = VendaItemSelecionado.Venda.Id,
                            Id2 = VendaItemSelecionado.Id,
                            Titulo = "Alteração no item vendido",
                            Descricao = $"O item #{VendaItemSelecionado.Id} foi modificado.{Environment.NewLine}" +
                            $"Trata-se do produto \"{VendaItemSelecionado.Produto.Nome}\" (Id:{VendaItemSelecionado.Produto.Id}){Environment.NewLine}" +
                            $"na venda {VendaItemSelecionado.Venda.IdEmpresa:000}/{VendaItemSelecionado.Venda.Id} " +
                            $"para o cliente \"{VendaItemSelecionado.Venda.Cliente.RazaoSocial}\" " +
                            $"realizada em {VendaItemSelecionado.Venda.DataHora:dd/MM/yyyy}"
                        };
                        new NotificacaoDal(conn).Salvar(notificacao);

                        // Saved last, after the unlinking and the checks, so a failure in any
                        // earlier step skips both the save and the commit.
                        VendaItemBll.Salvar(VendaItemSelecionado, VendaItemSelecionado.Venda, conn, false);
                        conn.Commit();
                    }

                    // Sucesso is set only on this path. Errors set RespostaComando instead.
                    Sucesso = true;
                    return;
                }
                catch (Exception e)
                {
                    // Only the message reaches the view. The full exception goes to the log.
                    RespostaComando = e.Message;
                    Funcoes.GravarLog(e);
                    return;
                }
                finally
                {
                    // Cleared before CanExecuteAllCommands so the refreshed Permite* flags read
                    // IsNotBusy as true. This runs on the worker thread.
                    IsBusy = false;
                    CanExecuteAllCommands();
                    // Raised on every exit, including cancellation and failure, so listeners must
                    // check Sucesso, RespostaComando or ComandoCancelado.
                    DepoisExecutarComandoRaise(this, new EventArgs());
                }
                #endregion
            });
        }


        /// <summary>
        /// The handler passes its command parameter on as the quantity to split off.
        /// </summary>
        public ICommand DividirCommand
        {
            get
            {
                return _DividirCommand ??
                       (_DividirCommand =
                           new CommandHandler((quantidade) => { DividirCommandExecute(quantidade); }));
            }
        }


        /// <summary>
        /// The parameter is unboxed with a (decimal) cast, so it must be a boxed decimal. A boxed
        /// int or double throws InvalidCastException, which the catch turns into RespostaComando.
        /// </summary>
        private async void DividirCommandExecute(object quantidade)
        {
            if (IsBusy) return;
            IsBusy = true;
            await Task.Run(() =>
            {
                #region Dividir
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, processando...";
                    CanExecuteAllCommands();
                    ComandoExecutado = _DividirCommand;

                    // Uses the same permission as saving an item outside its sale.
                    if (!Sessao.Current.PermiteAcesso(NivelAcessoBll.NivVendaItemAlterarItemForaDaVenda))
                        throw new ArgumentException("Usuário sem permisssão para executar esta ação");


                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado) return;

                    using (Conexao conn = new Conexao())
                    {
                        conn.StartTransaction();

                        // The check uses the in-memory item, not a fresh copy from the database.
                        // An item with a pending order and any purchased quantity cannot be split
                        // until its purchase is unlinked with Desatender.
                        if (VendaItemSelecionado.EncomendaPendente && VendaItemSelecionado.QuantidadeEncomendaComprado > 0)
                            throw new ArgumentException("O item tem saldo comprado maior que zero. Desatenda o pedido de compra antes de dividir.");

                        // The split runs inside the transaction opened above and is committed only
                        // if it returns without throwing.
                        VendaItemBll.Dividir(VendaItemSelecionado, (decimal)quantidade, false, conn);
                        conn.Commit();
                    }

                    Sucesso = true;
                    return;
                }
                catch (Exception e)
                {
                    RespostaComando = e.Message;
                    Funcoes.GravarLog(e);
                    return;
                }
                finally
                {
                    IsBusy = false;
                    CanExecuteAllCommands();
                    DepoisExecutarComandoRaise(this, new EventArgs());
                }
                #endregion
            });
        }

        /// <summary>
        /// Lists stock per deposit for ProdutoSelecionado. Unlike the editing commands it does not
        /// call CanExecuteAllCommands.
        /// </summary>
        public ICommand ListarEstoqueDepositoCommand
        {
            get
            {
                return _ListarEstoqueDepositoCommand ??
                       (_ListarEstoqueDepositoCommand =
                           new CommandHandler(() => { ListarEstoqueDepositoCommandExecute(); }));
            }
        }

        /// <summary>
        /// Same busy guard and event sequence as the other commands, but with no permission check,
        /// since it only reads data.
        /// </summary>
        private async void ListarEstoqueDepositoCommandExecute()
        {
            if (IsBusy) return;
            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    #region Busca
                    IsBusy = true;
                    ComandoExecutado = _ListarEstoqueDepositoCommand;
                    TextoAguardar = "Aguarde, pesquisando...";

                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado) return;
                    // Cleared first, so a failed or empty load never leaves a deposit from another
                    // product selected.
                    DepositoSelecionado = null;
                    using (Conexao c = new Conexao())
                    {
                        EstoqueDeposito = new EstoqueDal(c).ListarDepositos(ProdutoSelecionado);
                    }

                    //determina depósito selecionado (preferindo o que tem estoque)
                    if (EstoqueDeposito.Any())
                    {
                        // Prefers the first deposit with a positive balance and falls back to the
                        // first entry. For example, balances 0, 5 and 3 select the second deposit,
                        // while 0 and 0 select the first. An empty list leaves the selection null.
                        DepositoSelecionado = EstoqueDeposito.Find(e => e.Saldo > 0)
                                              ?? EstoqueDeposito.FirstOrDefault();
                    }

                    Sucesso = true;
                    #endregion
                    return;
                }
                catch (Exception e)
                {
                    RespostaComando = e.Message;
                    Funcoes.GravarLog(e);
                    return;
                }
                finally
                {
                    // Resets IsBusy but does not refresh the Permite* flags. Those were not raised
                    // when this command started.
                    IsBusy = false;
                    DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }



        public ICommand ListarEstoqueLoteCommand
        {
            get
            {
                return _ListarEstoqueLoteCommand ??
                       (_ListarEstoqueLoteCommand =
                           new CommandHandler(() => { ListarEstoqueLoteCommandExecute(); }));
            }
        }

        /// <summary>
        /// Lists lots of ProdutoSelecionado in DepositoSelecionado.
        /// </summary>
        private async void ListarEstoqueLoteCommandExecute()
        {
            // While another command is running, the lot list is just emptied instead of being
            // queried. IsBusy is not set here before the worker starts.
            if (IsBusy)
            {
                EstoqueLote = new List<Estoque>();
                return;
            }

            // The busy flag is raised inside the worker, so the before-command event and the lot
            // query both run after the check.
            await Task.Run(() =>
            {
                try
                {
                    #region Busca
                    IsBusy = true;
                    ComandoExecutado = _ListarEstoqueLoteCommand;
                    TextoAguardar = "Aguarde, pesquisando...";

                    AntesExecutarComandoRaise(this, new EventArgs());
                    // If cancelled, EstoqueLote keeps its previous contents.
                    if (ComandoCancelado) return;
                    //limpa combo box (por segurança)
                    if (ProdutoSelecionado == null || ProdutoSelecionado.PossuiLote == false || DepositoSelecionado?.Deposito == null || DepositoSelecionado?.Deposito.Id == 0)
                    {
                        // Lots apply only to a product flagged PossuiLote in a real deposit
                        // (non-null, with a non-zero Id). In every other case the list is emptied
                        // and Sucesso stays unset.
                        EstoqueLote = new List<Estoque>();
                        return;
                    }
                    using (Conexao c = new Conexao())
                    {
                        // Loads lot balances for the chosen product and deposit.
                        EstoqueLote = new EstoqueDal(c).ListarLotes(ProdutoSelecionado, DepositoSelecionado.Deposito);
                    }

                    //determina lote selecionado (preferindo o que tem estoque)
                    if (EstoqueLote.Any())
                    {
                        // Same preference as for deposits: the first lot with a positive balance,
                        // otherwise the first lot.
                        LoteSelecionado = EstoqueLote.Find(e => e.Saldo > 0)
                                              ?? EstoqueLote.First();
                    }

                    Sucesso = true;
                    #endregion
                    return;
                }
                catch (Exception e)
                {
                    RespostaComando = e.Message;
                    Funcoes.GravarLog(e);
                    return;
                }
                finally
                {
                    IsBusy = false;
                    DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }

        /// <summary>
        /// The handler passes two parameters: the supplier (Pessoa) and the list of sale items to
        /// buy.
        /// </summary>
        public ICommand PedidoCompraCommmand
        {
            get
            {
                return _PedidoCompraCommmand ??
                       (_PedidoCompraCommmand =
                           new CommandHandler((fornecedor, vendaitens) =>
                           {
                               PedidoCompraCommandExecute(fornecedor, vendaitens);
                           }));
            }
        }

        /// <summary>
        /// Builds a purchase order in memory from the chosen sale items. Nothing is saved here; the
        /// result is handed over through PedidoCompraSelecionado.
        /// </summary>
        private async void PedidoCompraCommandExecute(object fornecedor, object vendaitens)
        {
            if (IsBusy) return;
            IsBusy = true;
            await Task.Run(() =>
            {
                #region Prepara Pedido
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, processando...";
                    CanExecuteAllCommands();
                    ComandoExecutado = _PedidoCompraCommmand;

                    if (!Sessao.Current.PermiteAcesso(NivelAcessoBll.NivVendaItemAlterarItemForaDaVenda))
                        throw new ArgumentException("Usuário sem permisssão para executar esta ação");

                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado) return;

                    // Cleared before building, so a failed run never leaves a previous order for
                    // the view.
                    PedidoCompraSelecionado = null;
                    AvisosComando = string.Empty;
                    // The order belongs to the session's company. The supplier parameter must be a
                    // Pessoa, or the cast throws and the command fails.
                    CompraPedido pedido = new CompraPedido
                    {
                        IdEmpresa = Sessao.Current.Acesso.Empresa.Id,
                        Fornecedor = (Pessoa)fornecedor
                    };
                    using (Conexao c = new Conexao())
                    {
                        // Each sale item gets its own try/catch, so one rejected item does not
                        // stop the rest. The items parameter must be a List<VendaItem>.
                        foreach (var vendaitem in (List<VendaItem>)vendaitens)
                        {
                            // CompraPedidoItemBll.Novo builds an order line for the sale item by
                            // Id, using the open connection. No transaction is opened, since
                            // nothing is written here.
                            try
                            {
                                CompraPedidoItem item = CompraPedidoItemBll.Novo(pedido, vendaitem.Id, c);
                                pedido.Itens.Add(item);
                            }
                            catch (Exception e)
                            {
                                // Messages from rejected items are appended one after another with
                                // no separator and later shown as warnings.
                                AvisosComando += e.Message;
                            }
                        }
                    }
                    // Fails only when every item was rejected. For example, with three items and
                    // one rejection the order keeps two lines, AvisosComando holds one message and
                    // Sucesso is true. With all three rejected, the collected messages become
                    // RespostaComando.
                    if (!pedido.Itens.Any())
                        throw new ArgumentException(AvisosComando);

                    // Published only after at least one line was accepted.
                    PedidoCompraSelecionado = pedido;
                    Sucesso = true;
                    #endregion
                    return;
                }
                catch (Exception e)
                {
                    RespostaComando = e.Message;
                    Funcoes.GravarLog(e);
                    return;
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
        /// Runs DesatenderItem on the selected item in its own transaction.
        /// </summary>
        public ICommand DesatenderCommand
        {
            get
            {
                return _DesatenderCommand ??
                       (_DesatenderCommand =
                           new CommandHandler(() => { DesatenderCommandExecute(); }));
            }
        }


        /// <summary>
        /// Requires the desatender permission read in the constructor. The before-command event
        /// comes after that check.
        /// </summary>
        private async void DesatenderCommandExecute()
        {
            if (IsBusy) return;
            IsBusy = true;
            await Task.Run(() =>
            {
                #region Desatender
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, processando...";
                    CanExecuteAllCommands();
                    ComandoExecutado = _DesatenderCommand;

                    // The same permission gates unlinking inside SalvarCommandExecute.
                    if (!NivelDesatender)
                        throw new ArgumentException("Usuário sem permissão para executar esta ação");

                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado) return;

                    // All unlinking, DFe detaching and notifications in DesatenderItem are
                    // committed together, or not at all if any step throws.
                    using (Conexao conn = new Conexao())
                    {
                        conn.StartTransaction();

                        DesatenderItem(conn);

                        conn.Commit();
                    }
                    Sucesso = true;
                    #endregion
                    return;
                }
                catch (Exception e)
                {
                    RespostaComando = e.Message;
                    Funcoes.GravarLog(e);
                    return;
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
        /// Removes the purchase links of VendaItemSelecionado within the caller's transaction, and
        /// updates its purchased quantity both in memory and in the database. The caller must have
        /// started the transaction and commits it.
        /// </summary>
        private void DesatenderItem(Conexao conexao)
        {
            //carrega todos pois pode existir situação onde foi alterado o item e o produto, pois está desvinculado.
            List<CompraPedidoItem> itens = new CompraPedidoItemDal(conexao).Listar(null, null, null, VendaItemSelecionado, null, null, null, false, CompraPedidoStatus.Pendente);

            // Special case: more is recorded as purchased than attended, but no pending order line
            // exists. The purchased quantity is then reset to the attended quantity. For example,
            // purchased 10 and attended 4 with no pending lines gives purchased 4, and the loop
            // below is skipped.
            if (VendaItemSelecionado.QuantidadeEncomendaComprado > VendaItemSelecionado.QuantidadeEncomendaAtendido && !itens.Any())
            {
                //notificação
                Notificacao notificacao = new Notificacao
                {
                    Empresa = Sessao.Current.Acesso.Empresa,
                    Usuario = Sessao.Current.Acesso.Usuario,
                    Tipo = NotificacaoTipo.Liberacao,
                    Permissao = 1007,
                    Origem = "Venda-Itens",
                    Id1 = VendaItemSelecionado.Venda.Id,
                    Id2 = VendaItemSelecionado.Id,
                    Titulo = "Liberou estoque comprado para manusear",
                    Descricao = $"Desatendeu compra do #venda-item {VendaItemSelecionado.Id}, da venda no. {VendaItemSelecionado.Venda.Id:N0}/{VendaItemSelecionado.Venda.IdEmpresa:D3} " +
                                $"não havia pedido de compra pendente relacionado."
                };
                // The notification is written in the same transaction as the quantity change, so
                // both are kept or neither.
                new NotificacaoDal(conexao).Salvar(notificacao);

                //desatende
                VendaItemSelecionado.QuantidadeEncomendaComprado = VendaItemSelecionado.QuantidadeEncomendaAtendido;
                // Persists the new purchased quantity by item Id. The in-memory value was already
                // set on the line above.
                VendaItemBll.AlterarQuantidadeComprado(VendaItemSelecionado.Id, VendaItemSelecionado.QuantidadeEncomendaComprado, conexao);
                return;
            }

            // Each pending order line is handled in turn. With purchased 10 and lines of 6 and 4,
            // the purchased quantity goes to 4 and then 0.
            CompraPedidoItemDal pdal = new CompraPedidoItemDal(conexao);
            foreach (CompraPedidoItem item in itens)
            {
                // Only lines with an attended quantity can be tied to received fiscal documents
                // (DFe) that have to be detached first.
                if (item.QuantidadeAtendido > 0)
                {
                    // Collects the Ids of the DFe items that attend this order line. Each one is
                    // loaded separately below.
                    List<long> dfes = new DfeItemCompraAtendimentoDal(conexao).Listar(null, item, null, null).Select(d => d.DfeItem.Id).ToList();
                    foreach (long idItemDfe in dfes)
                    {
                        DfeItem dfeitem = new DfeItemDal(conexao).Carregar(idItemDfe);
                        Dfe dfe = new DfeDal(conexao).Carregar(dfeitem.Dfe.Id);
                        // Stock-entry data is loaded so IsEntradaRealizada can tell whether the
                        // document has already been entered into stock.
                        dfe.EntradaEstoque = new DfeEntradaEstoqueDal(conexao).Carregar(dfe);

                        //Processa atendimento  
                        if (!dfe.IsEntradaRealizada) //se for, é ignorada
                        {
                            Notificacao notificacaoentrada = new Notificacao
                            {
                                Empresa = Sessao.Current.Acesso.Empresa,
                                Usuario = Sessao.Current.Acesso.Usuario,
                                Tipo = NotificacaoTipo.Liberacao,
                                Permissao = 1007,
                                Origem = "Venda-Itens",
                                Id1 = VendaItemSelecionado.Venda.Id,
                                Id2 = VendaItemSelecionado.Id,
                                Titulo = "Deslinkar pedido de compra da Nota fiscal",
                                Descricao = $"O item da venda foi desatendido e havia a nota fiscal {dfe.Numero:N0} de {dfe.DataHoraEmissao:dd/MM/yyyy} " +
                                            $"pendente de entrada. Para conseguir prosseguir com o processo foi necessário desfazer o atendimento da nota fiscal ao item do pedido de compra." +
                                            $"{Environment.NewLine}" +
                                            $"#DFe {dfe.Id:N0} #Dfe-Item {dfeitem.Id} #Pedido {item.Pedido.Id} #Pedido-Item {item.Id}"
                            };
                            new NotificacaoDal(conexao).Salvar(notificacaoentrada);

                            // Removes the link between the DFe item and the order line, only for
                            // documents whose stock entry is still pending. Documents already
                            // entered keep their link.
                            DfeItemCompraAtendimentoBll.Excluir(dfeitem, item, dfe, conexao);
                        }
                    }
                }

                // Subtracts the whole line quantity, whatever part of it was attended, and then
                // persists the new value.
                VendaItemSelecionado.QuantidadeEncomendaComprado -= item.Quantidade;
                VendaItemBll.AlterarQuantidadeComprado(VendaItemSelecionado.Id, VendaItemSelecionado.QuantidadeEncomendaComprado, conexao);

                //notificação
                Notificacao notificacao = new Notificacao
                {
                    Empresa = Sessao.Current.Acesso.Empresa,
                    Usuario = Sessao.Current.Acesso.Usuario,
                    Tipo = NotificacaoTipo.Liberacao,
                    Permissao = 1007,
                    Origem = "Venda-Itens",
                    Id1 = VendaItemSelecionado.Venda.Id,
                    Id2 = VendaItemSelecionado.Id,
                    Titulo = "Deslinkar venda-item do pedido de compra",
                    Descricao = $"Deslinkou #venda-item {VendaItemSelecionado.Id}, da venda no. {VendaItemSelecionado.Venda.Id:N0}/{VendaItemSelecionado.Venda.IdEmpresa:D3} " +
                                $"do pedido-item {item.Id}, pedido no. {item.Pedido.Id:N0}/{item.Pedido.IdEmpresa:D3}"
                };
                // The notification is saved before the unlink, and both are in the caller's
                // transaction.
                new NotificacaoDal(conexao).Salvar(notificacao);
                // Detaches the sale item from this order line. Once the transaction commits, the
                // line is no longer listed as linked to the item.
                pdal.DeslikarVendaItem(item);
            }
        }

        /// <summary>
        /// Flips the EncomendaIgnorada flag on a list of sale items.
        /// </summary>
        public ICommand AlterarIgnorarEncomendaCommand
        {
            get
            {
                return _AlterarIgnorarEncomendaCommand ??
                       (_AlterarIgnorarEncomendaCommand =
                           new CommandHandler(() => { AlterarIgnorarEncomendaCommandExecute(); }));
            }
        }


        /// <summary>
        /// Uses the desatender permission as its gate.
        /// </summary>
        private async void AlterarIgnorarEncomendaCommandExecute()
        {
            if (IsBusy) return;
            IsBusy = true;
            await Task.Run(() =>
            {
                #region AlterarIgnorarEncomenda
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, processando...";
                    CanExecuteAllCommands();
                    ComandoExecutado = _AlterarIgnorarEncomendaCommand;

                    if (!NivelDesatender)
                        throw new ArgumentException("Usuário sem permissão para executar esta ação");

                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado) return;

                    // The items come through the shared Tag, which must hold a List<VendaItem>
                    // when this runs. The save command writes a bool into Tag, so the list must be
                    // put back before invoking this command.
                    List<VendaItem> itens = (List<VendaItem>)Tag;
                    using (Conexao conn = new Conexao())
                    {
                        conn.StartTransaction();

                        // Each item's flag is inverted on its own, so a mixed list ends with every
                        // item flipped relative to where it started.
                        foreach (var item in itens)
                        {
                            if (item.EncomendaIgnorada)
                                item.EncomendaIgnorada = false;
                            else
                                item.EncomendaIgnorada = true;

                            // Each item is written separately in the one transaction. A failure on
                            // any item means the commit is not reached.
                            new VendaItemDal(conn).AlterarEncomendaIgnorada(item);
                        }

                        conn.Commit();
                    }

                    Sucesso = true;
                    #endregion
                    return;
                }
                catch (Exception e)
                {
                    RespostaComando = e.Message;
                    Funcoes.GravarLog(e);
                    return;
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
