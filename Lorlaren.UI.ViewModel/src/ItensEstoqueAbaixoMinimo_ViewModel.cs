/*
 * Builds a screen model that lists products with their sales over a chosen number of months, so a
 * user can set purchase quantities and turn the ticked rows into a purchase order or a print list.
 * PesquisarCommand queries products through the private BuscarProdutos with the filter properties,
 * loads sale items through BuscarEstatisticaProdutoVendas, and fills ListaItens with one
 * ItemEstoqueAbaixoMinimo per product. The other commands work on that list: two overwrite
 * QuantidadeCompra, one reloads sales for ticked rows, and two hand ticked rows out through Tag.
 * Every command shares IsBusy, ComandoExecutado, Sucesso, RespostaComando and the before/after
 * events. Search must run first, because the others read ListaItens.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using CoreModel = Lorlaren.Core.Model;
using CoreDal = Lorlaren.Core.Dal;
using Lorlaren.Tools;
using Lorlaren.Business;

namespace Lorlaren.UI.ViewModel
{
    /// <summary>
    /// Each command runs its work on a pool thread inside Task.Run and reports through inherited
    /// state rather than return values. The view reads Sucesso, RespostaComando and Tag once the
    /// after-command event fires.
    /// </summary>
    public class ItensEstoqueAbaixoMinimo_ViewModel : Base_ViewModel
    {
        #region Campos

        /// <summary>
        /// Permission flags read once from the session in the constructor; they are not refreshed
        /// while the screen is open.
        /// </summary>
        private bool _NivelGerarPedidoCompra;
        private bool _NivelVisualizar;
        /// <summary>
        /// Rows shown in the grid; replaced whole by each search and by the quantity commands.
        /// </summary>
        private List<CoreModel.ItemEstoqueAbaixoMinimo> _ListaItens;
        private CoreModel.ItemEstoqueAbaixoMinimo _ItemSelecionado;
        private CoreModel.Pessoa _FornecedorSelecionado;
        private List<CoreModel.TipoProduto> _LstTipoProduto;
        /// <summary>
        /// Optional single product type passed to the data layer; null leaves that filter off.
        /// </summary>
        private CoreModel.TipoProduto? _TipoProdutoSelecionado;
        private CoreModel.GrupoProduto _GrupoSelecionado;
        private CoreModel.Marca _MarcaSelecionada;
        private CoreModel.Departamento _DepartamentoSelecionado;
        private CoreModel.Empresa _EmpresaSelecionada;
        /// <summary>
        /// When set, search keeps only products whose minimum stock is non-zero and whose balance
        /// is below that minimum.
        /// </summary>
        private bool _IsSomenteComEstoqueFiltro;
        private bool _IsAtivoFiltro;
        private bool _IsInativoFiltro;
        /// <summary>
        /// Three-state filter: null keeps every product; true or false keeps only products whose
        /// IsPromocaoProxy equals it.
        /// </summary>
        private bool? _FiltroIsPromocao;
        private bool _IsSuspensoFiltro;
        private bool _IsOcultarTintas;
        /// <summary>
        /// Passed straight to the data layer as isEstoque; null is forwarded as is.
        /// </summary>
        private bool? _FiltroIsEstoque;
        /// <summary>
        /// Sent to the data layer only when Funcoes.IsNull does not flag it; otherwise null goes
        /// instead.
        /// </summary>
        private string _NomeFiltro = string.Empty;
        /// <summary>
        /// Months of sales history used for the totals; default one. A value of 3 reads sale items
        /// dated from DateTime.Today.AddMonths(-3) onward.
        /// </summary>
        private int _QuantidadeMeses = 1;

        /// <summary>
        /// Command objects are created lazily on first read and then reused, so ComandoExecutado
        /// can be compared by reference.
        /// </summary>
        private ICommand _PesquisarCommand;
        private ICommand _ZerarQtdeCompraCommand;
        private ICommand _AplicarSugestaoCommand;
        private ICommand _RecalcularCommand;
        private ICommand _GerarPedidoCompraCommand;
        private ICommand _ImprimirCommand;

        #endregion

        #region Propriedades Gerais

        #region Permissões

        /// <summary>
        /// Setter raises change notification for PermiteGerarPedidoCompra too, because that
        /// property is derived from this flag.
        /// </summary>
        private bool NivelGerarPedidoCompra
        {
            get => _NivelGerarPedidoCompra;
            set
            {
                if (_NivelGerarPedidoCompra == value)
                    return;

                _NivelGerarPedidoCompra = value;

                Lorlaren_NotifyPropertyChanged(nameof(PermiteGerarPedidoCompra));
                Lorlaren_NotifyPropertyChanged(nameof(NivelGerarPedidoCompra));
            }
        }
        private bool NivelVisualizar
        {
            get => _NivelVisualizar;
            set
            {
                if (_NivelVisualizar == value)
                    return;

                _NivelVisualizar = value;

                Lorlaren_NotifyPropertyChanged(nameof(PermiteVisualizar));
                Lorlaren_NotifyPropertyChanged(nameof(NivelVisualizar));
            }
        }

        /// <summary>
        /// False while any command runs, so bound buttons disable during work even for a permitted
        /// user.
        /// </summary>
        public bool PermiteGerarPedidoCompra
        {
            get => NivelGerarPedidoCompra && !IsBusy;
        }
        public bool PermiteVisualizar
        {
            get => NivelVisualizar && !IsBusy;
        }

        #endregion

        /// <summary>
        /// Equals on a List compares references, so assigning the same list instance raises no
        /// notification; the quantity commands rely on handing over a new list.
        /// </summary>
        public List<CoreModel.ItemEstoqueAbaixoMinimo> ListaItens
        {
            get => _ListaItens;
            set
            {
                if (Equals(_ListaItens, value))
                    return;

                _ListaItens = value;

                Lorlaren_NotifyPropertyChanged(nameof(ListaItens));
            }
        }
        public CoreModel.ItemEstoqueAbaixoMinimo ItemSelecionado
        {
            get => _ItemSelecionado;
            set
            {
                if (Equals(_ItemSelecionado, value))
                    return;

                _ItemSelecionado = value;

                Lorlaren_NotifyPropertyChanged(nameof(ItemSelecionado));
            }
        }

        public CoreModel.Pessoa FornecedorSelecionado
        {
            get => _FornecedorSelecionado;
            set
            {
                if (Equals(_FornecedorSelecionado, value))
                    return;

                _FornecedorSelecionado = value;

                Lorlaren_NotifyPropertyChanged(nameof(FornecedorSelecionado));
            }
        }

        public List<CoreModel.TipoProduto> LstTipoProduto
        {
            get => _LstTipoProduto;
            set
            {
                if (Equals(_LstTipoProduto, value))
                    return;

                _LstTipoProduto = value;

                Lorlaren_NotifyPropertyChanged(nameof(LstTipoProduto));
            }
        }
        /// <summary>
        /// Nullable enum compared with Equals, so moving between null and a value also notifies.
        /// </summary>
        public CoreModel.TipoProduto? TipoProdutoSelecionado
        {
            get => _TipoProdutoSelecionado;
            set
            {
                if (Equals(_TipoProdutoSelecionado, value))
                    return;

                _TipoProdutoSelecionado = value;

                Lorlaren_NotifyPropertyChanged(nameof(TipoProdutoSelecionado));
            }
        }
        public CoreModel.GrupoProduto GrupoSelecionado
        {
            get => _GrupoSelecionado;
            set
            {
                if (Equals(_GrupoSelecionado, value))
                    return;

                _GrupoSelecionado = value;

                Lorlaren_NotifyPropertyChanged(nameof(GrupoSelecionado));
            }
        }
        public CoreModel.Marca MarcaSelecionada
        {
            get => _MarcaSelecionada;
            set
            {
                if (Equals(_MarcaSelecionada, value))
                    return;

                _MarcaSelecionada = value;

                Lorlaren_NotifyPropertyChanged(nameof(MarcaSelecionada));
            }
        }
        public CoreModel.Departamento DepartamentoSelecionado
        {
            get => _DepartamentoSelecionado;
            set
            {
                if (Equals(_DepartamentoSelecionado, value))
                    return;

                _DepartamentoSelecionado = value;

                Lorlaren_NotifyPropertyChanged(nameof(DepartamentoSelecionado));
            }
        }
        public CoreModel.Empresa EmpresaSelecionada
        {
            get => _EmpresaSelecionada;
            set
            {
                if (Equals(_EmpresaSelecionada, value))
                    return;

                _EmpresaSelecionada = value;

                Lorlaren_NotifyPropertyChanged(nameof(EmpresaSelecionada));
            }
        }        

        public bool IsSomenteComEstoqueFiltro
        {
            get => _IsSomenteComEstoqueFiltro;
            set
            {
                if (_IsSomenteComEstoqueFiltro == value)
                    return;

                _IsSomenteComEstoqueFiltro = value;

                Lorlaren_NotifyPropertyChanged(nameof(IsSomenteComEstoqueFiltro));
            }
        }

        public bool IsAtivoFiltro
        {
            get => _IsAtivoFiltro;
            set
            {
                if (_IsAtivoFiltro == value)
                    return;

                _IsAtivoFiltro = value;

                Lorlaren_NotifyPropertyChanged(nameof(IsAtivoFiltro));
            }
        }
        public bool IsInativoFiltro
        {
            get => _IsInativoFiltro;
            set
            {
                if (_IsInativoFiltro == value)
                    return;

                _IsInativoFiltro = value;

                Lorlaren_NotifyPropertyChanged(nameof(IsInativoFiltro));
            }
        }

        /// <summary>
        /// Equals works on the boxed nullable, so null, true and false are three distinct values
        /// here.
        /// </summary>
        public bool? FiltroIsPromocao
        {
            get => _FiltroIsPromocao;
            set
            {
                if (Equals(_FiltroIsPromocao, value))
                    return;

                _FiltroIsPromocao = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroIsPromocao));
            }
        }
        public bool IsSuspensoFiltro
        {
            get => _IsSuspensoFiltro;
            set
            {
                if (_IsSuspensoFiltro == value)
                    return;

                _IsSuspensoFiltro = value;

                Lorlaren_NotifyPropertyChanged(nameof(IsSuspensoFiltro));
            }
        }
        public bool IsOcultarTintas
        {
            get => _IsOcultarTintas;
            set
            {
                if (_IsOcultarTintas == value)
                    return;

                _IsOcultarTintas = value;

                Lorlaren_NotifyPropertyChanged(nameof(IsOcultarTintas));
            }
        }

        public bool? FiltroIsEstoque
        {
            get => _FiltroIsEstoque;
            set
            {
                if (Equals(_FiltroIsEstoque, value))
                    return;

                _FiltroIsEstoque = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroIsEstoque));
            }
        }
        /// <summary>
        /// Ordinal comparison: a change of letter case alone counts as a change and notifies.
        /// </summary>
        public string NomeFiltro
        {
            get => _NomeFiltro;
            set
            {
                if (String.Equals(_NomeFiltro, value, StringComparison.Ordinal))
                    return;

                _NomeFiltro = value;

                Lorlaren_NotifyPropertyChanged(nameof(NomeFiltro));
            }
        }
        /// <summary>
        /// No range check here; zero makes the sales window start today, and a negative value moves
        /// its start into the future.
        /// </summary>
        public int QuantidadeMeses
        {
            get => _QuantidadeMeses;
            set
            {
                if (_QuantidadeMeses == value)
                    return;

                _QuantidadeMeses = value;

                Lorlaren_NotifyPropertyChanged(nameof(QuantidadeMeses));
            }
        }

        #endregion

        /// <summary>
        /// Everything is set through the public setters, so each initial value raises its change
        /// notification.
        /// </summary>
        public ItensEstoqueAbaixoMinimo_ViewModel()
        {
            // Nivel de Acesso
            NivelGerarPedidoCompra = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivCompraPedidoCadastrar);

            // Gates both search and recalculation, which throw inside their handlers if this is
            // false.
            NivelVisualizar = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivEstoqueVisualizarItensAbaixoMinimo);


            //Instancia Objetos
            ListaItens = new List<CoreModel.ItemEstoqueAbaixoMinimo>();
            // No supplier by default; GerarPedidoCompra refuses to build an order until one with
            // Id above zero is chosen.
            FornecedorSelecionado = null;
            // Starts as an empty item rather than null, so bindings on the selected row have an
            // object to read before any search.
            ItemSelecionado = new CoreModel.ItemEstoqueAbaixoMinimo();

            // Offers every value of the TipoProduto enum, while search itself still keeps only
            // Produto, Servico and Intermediario.
            LstTipoProduto = Enum.GetValues(typeof(CoreModel.TipoProduto)).Cast<CoreModel.TipoProduto>().ToList();
            TipoProdutoSelecionado = null;
            GrupoSelecionado = null;
            MarcaSelecionada = null;
            DepartamentoSelecionado = null;
            // Defaults the company filter to the company of the logged-in session.
            EmpresaSelecionada = Sessao.Current.Acesso.Empresa;
        }

        #region Funções

        /// <summary>
        /// PermiteVisualizar and PermiteGerarPedidoCompra are computed from IsBusy. They have to be
        /// re-announced around every IsBusy change so that bound controls enable and disable.
        /// </summary>
        /// <summary>
        /// Products of the screen filters with the given status (null for all). Tint groups, when
        /// given, are left out, and only the given product types are kept.
        /// </summary>
        private List<CoreModel.Produto> BuscarProdutos(CoreModel.StatusProduto[] status, string nome, List<int> gruposTintas, CoreModel.Departamento departamento, CoreModel.Empresa empresa,
            CoreModel.TipoProduto? tipo, bool? isPromocao, CoreModel.Marca marca, CoreModel.GrupoProduto grupo, bool? isEstoque, CoreModel.TipoProduto[] tipos)
        {
            // A fresh connection per call is disposed after the promotion data is loaded and the
            // list is filtered in memory. Tint groups are asked to be hidden at the data layer and
            // also removed here by group id; a product with no group counts as id 0. Example:
            // gruposTintas {5, 7} drops products in groups 5 and 7 and keeps one with no group.
            using (var conexao = new CoreDal.Conexao())
                return new CoreDal.ProdutoDal(conexao).Listar(empresa, tipo, status, Funcoes.IsNull(nome) ? null : nome, departamento, grupo, marca, FornecedorSelecionado,
                        ocultartintas: gruposTintas != null, isEstoque: isEstoque)
                    .CarregarPromocao(conexao)
                    .FindAll(p => tipos.Contains(p.TipoProduto) && (isPromocao == null || p.IsPromocaoProxy == isPromocao)
                        && (gruposTintas == null || !gruposTintas.Contains(p.GrupoProduto?.Id ?? 0)));
        }

        /// <summary>
        /// Active sale items of the last QuantidadeMeses months for the given products.
        /// </summary>
        private List<CoreModel.VendaItem> BuscarEstatisticaProdutoVendas(List<long> produtos)
        {
            // Loads every active sale item from the start date, then keeps those of the given
            // products in memory; with many products Contains on the id list is a linear scan per
            // sale item.
            using (var conexao = new CoreDal.Conexao())
                return new CoreDal.VendaItemDal(conexao).Listar(datai: DateTime.Today.AddMonths(-QuantidadeMeses), ativo: true)
                    .FindAll(x => produtos.Contains(x.Produto.Id));
        }

        /// <summary>
        /// Also re-raises ItemSelecionado so bindings on the selected row refresh after a command.
        /// </summary>
        private void CanExecuteAllCommands()
        {
            Lorlaren_NotifyPropertyChanged(nameof(PermiteVisualizar));
            Lorlaren_NotifyPropertyChanged(nameof(PermiteGerarPedidoCompra));
            Lorlaren_NotifyPropertyChanged(nameof(ItemSelecionado));
        }

        #endregion

        #region Comandos

        /// <summary>
        /// The handler is async void, so the command returns at once and completion is only visible
        /// through the after-command event and the state properties.
        /// </summary>
        public ICommand PesquisarCommand => _PesquisarCommand ?? (_PesquisarCommand = new CommandHandler(() => PesquisarCommandExecute()));
        /// <summary>
        /// Builds the full grid: products by filters, optional below-minimum cut, then one row per
        /// product with its sales total for QuantidadeMeses.
        /// </summary>
        private async void PesquisarCommandExecute()
        {
            // The IsBusy check and set happen on the calling thread before Task.Run, so a second
            // click that arrives while the task is starting is rejected.
            if (IsBusy)
                return;

            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    // Set again inside the task together with the wait text and notifications so
                    // the view shows the busy message before the query starts.
                    IsBusy = true;
                    TextoAguardar = "Aguarde, pesquisando produtos...";
                    CanExecuteAllCommands();

                    // Lets before/after event handlers tell which command is running.
                    ComandoExecutado = _PesquisarCommand;

                    // Thrown after busy state is set, so it is caught below, logged and reported
                    // through RespostaComando; the before-event is not raised in that case but the
                    // after-event is.
                    if (!NivelVisualizar)
                        throw new Exception("Usuário sem permissão para executar esta ação");

                    // Handlers may set ComandoCancelado to stop the command; the finally block
                    // still resets IsBusy and raises the after-event.
                    AntesExecutarComandoRaise(this, new EventArgs());

                    if (ComandoCancelado)
                        return;
                                        
                    #region Codigo                       

                    // Assigned in every branch of the status selection, so it is always set before
                    // the stock filter reads it.
                    List<CoreModel.Produto> produtos;
                    {
                        // Filtros
                        var tiposProduto = new[] { CoreModel.TipoProduto.Produto, CoreModel.TipoProduto.Servico, CoreModel.TipoProduto.Intermediario };

                        // Hiding tints requires the tint group ids; if none are found the search
                        // fails with a message instead of showing tints.
                        if (IsOcultarTintas)
                        {
                            #region IsMudarTipoPainelTinta

                            var gruposTintas = Business.GrupoProdutoBll.SelectTintaId();
                            if (gruposTintas == null || gruposTintas.Count == 0)
                                throw new Exception("Sistema não encontrou os grupos de TINTAS");

                            #endregion

                            #region Filtros de Exibição

                            // A status is sent only when exactly one of the three checkboxes is
                            // ticked; none, two or three ticked fall to the last branch, which
                            // passes null. Example: Ativo and Inativo both ticked gives null, so
                            // suspended products appear too.
                            if (IsAtivoFiltro && !IsInativoFiltro && !IsSuspensoFiltro)
                                produtos = BuscarProdutos(new[] { CoreModel.StatusProduto.Ativo }, NomeFiltro, gruposTintas, DepartamentoSelecionado, EmpresaSelecionada, TipoProdutoSelecionado, FiltroIsPromocao, MarcaSelecionada, GrupoSelecionado, FiltroIsEstoque, tiposProduto);

                            else if (!IsAtivoFiltro && IsInativoFiltro && !IsSuspensoFiltro)
                                produtos = BuscarProdutos(new[] { CoreModel.StatusProduto.Inativo }, NomeFiltro, gruposTintas, DepartamentoSelecionado, EmpresaSelecionada, TipoProdutoSelecionado, FiltroIsPromocao, MarcaSelecionada, GrupoSelecionado, FiltroIsEstoque, tiposProduto);

                            else if (!IsAtivoFiltro && !IsInativoFiltro && IsSuspensoFiltro)
                                produtos = BuscarProdutos(new[] { CoreModel.StatusProduto.Suspenso }, NomeFiltro, gruposTintas, DepartamentoSelecionado, EmpresaSelecionada, TipoProdutoSelecionado, FiltroIsPromocao, MarcaSelecionada, GrupoSelecionado, FiltroIsEstoque, tiposProduto);

                            else
                                produtos = BuscarProdutos(null, NomeFiltro, gruposTintas, DepartamentoSelecionado, EmpresaSelecionada, TipoProdutoSelecionado, FiltroIsPromocao, MarcaSelecionada, GrupoSelecionado, FiltroIsEstoque, tiposProduto);

                            #endregion
                        }
                        else
                        {
                            #region Filtros de Exibição

                            // Same status choice as above, with no tint groups, so tint products
                            // stay in the result.
                            if (IsAtivoFiltro && !IsInativoFiltro && !IsSuspensoFiltro)
                                produtos = BuscarProdutos(new[] { CoreModel.StatusProduto.Ativo }, NomeFiltro, null, DepartamentoSelecionado, EmpresaSelecionada, TipoProdutoSelecionado, FiltroIsPromocao, MarcaSelecionada, GrupoSelecionado, FiltroIsEstoque, tiposProduto);

                            else if (!IsAtivoFiltro && IsInativoFiltro && !IsSuspensoFiltro)
                                produtos = BuscarProdutos(new[] { CoreModel.StatusProduto.Inativo }, NomeFiltro, null, DepartamentoSelecionado, EmpresaSelecionada, TipoProdutoSelecionado, FiltroIsPromocao, MarcaSelecionada, GrupoSelecionado, FiltroIsEstoque, tiposProduto);

                            else if (!IsAtivoFiltro && !IsInativoFiltro && IsSuspensoFiltro)
                                produtos = BuscarProdutos(new[] { CoreModel.StatusProduto.Suspenso }, NomeFiltro, null, DepartamentoSelecionado, EmpresaSelecionada, TipoProdutoSelecionado, FiltroIsPromocao, MarcaSelecionada, GrupoSelecionado, FiltroIsEstoque, tiposProduto);

                            else
                                produtos = BuscarProdutos(null, NomeFiltro, null, DepartamentoSelecionado, EmpresaSelecionada, TipoProdutoSelecionado, FiltroIsPromocao, MarcaSelecionada, GrupoSelecionado, FiltroIsEstoque, tiposProduto);

                            #endregion
                        }

                        #region Filtro do estoque

                        // Products with a zero minimum are dropped even when their balance is
                        // negative. Example: minimum 10 and balance 4 is kept; minimum 10 and
                        // balance 10 is dropped.
                        if (IsSomenteComEstoqueFiltro)
                            produtos = produtos.FindAll(x => x.EstoqueMinimo != decimal.Zero && x.EstoqueSaldo < x.EstoqueMinimo);

                        #endregion

                        // Cleared before the totals are built, so a failure below leaves an empty
                        // grid rather than the previous result.
                        ListaItens = new List<CoreModel.ItemEstoqueAbaixoMinimo>();

                        // Carrega as vendas conforme filtro de quantidade de meses
                        var produtoVendas = BuscarEstatisticaProdutoVendas(produtos.Select(x => x.Id).ToList());

                        // One sales query for all products, then per product a filter of that
                        // shared list.
                        foreach (var produtoAux in produtos)
                        {
                            // Groups by sale and keeps the first line of each, so a product is
                            // counted once per sale. Example: sale A has lines of 2 and 3 units
                            // and sale B one line of 1; the total is 2 + 1 = 3.
                            var vIVendas = produtoVendas
                                .Where(x => x.Produto.Id == produtoAux.Id).Cast<CoreModel.VendaItem>().ToList()
                                .GroupBy(a => a.Venda.Id).Select(g => g.First()).ToList();

                            // Estatistica

                            var itemEstoqueAbaixoMinimo = new CoreModel.ItemEstoqueAbaixoMinimo();
                            // Rows keep the product object itself; RecalcularCommand later finds
                            // rows by comparing this reference.
                            itemEstoqueAbaixoMinimo.Produto = produtoAux;


                            // With no sales in the window the quantity is set to zero explicitly
                            // rather than left at the model default.
                            if (vIVendas.Count > 0)
                            {
                                itemEstoqueAbaixoMinimo.QuantidadeVendida = vIVendas.Sum(x => x.Quantidade);
                            }
                            else
                            {
                                itemEstoqueAbaixoMinimo.QuantidadeVendida = 0;
                            }
                            // Stored per row so the row records the window its totals were
                            // computed for.
                            itemEstoqueAbaixoMinimo.Meses = QuantidadeMeses;

                            // Every new row starts unticked; the ticked rows drive recalculation,
                            // order creation and printing.
                            itemEstoqueAbaixoMinimo.IsDestacadoProxy = false;

                            // Rows are added to the list already assigned to ListaItens, in
                            // product order from the query.
                            ListaItens.Add(itemEstoqueAbaixoMinimo);
                        }
                    }

                    // Reached only after the whole list is built; cancellation and errors leave
                    // Sucesso as it was.
                    Sucesso = true;
                    return;

                    #endregion
                }
                catch (Exception ex)
                {
                    // Errors become a message for the view and a log entry; nothing is rethrown
                    // out of the async void handler.
                    RespostaComando = ex.Message;
                    Funcoes.GravarLog(ex);
                    return;
                }
                finally
                {
                    // Runs on success, cancel and error alike, so the screen always leaves the
                    // busy state and gets the after-event.
                    IsBusy = false;
                    CanExecuteAllCommands();
                    DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }

        /// <summary>
        /// Sets QuantidadeCompra to zero on every row, ticked or not.
        /// </summary>
        public ICommand ZerarQtdeCompraCommand => _ZerarQtdeCompraCommand ?? (_ZerarQtdeCompraCommand = new CommandHandler(() => ZerarQtdeCompraCommandExecute()));
        private async void ZerarQtdeCompraCommandExecute()
        {
            if (IsBusy)
                return;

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
                        return;

                    #region Codigo

                    // Same items in a new list, so the ListaItens setter sees a new reference and
                    // notifies the grid.
                    var tempColItemEstoqueAbaixoMinimo = new List<CoreModel.ItemEstoqueAbaixoMinimo>();

                    foreach (var item in ListaItens)
                    {
                        // Applies to all rows, not only the ticked ones.
                        item.QuantidadeCompra = 0;
                        tempColItemEstoqueAbaixoMinimo.Add(item);
                    }

                    // Assigning the original list would be ignored by the reference check in the
                    // setter.
                    ListaItens = tempColItemEstoqueAbaixoMinimo;

                    Sucesso = true;
                    return;

                    #endregion
                }
                catch (Exception ex)
                {
                    RespostaComando = ex.Message;
                    Funcoes.GravarLog(ex);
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

        public ICommand AplicarSugestaoCommand => _AplicarSugestaoCommand ?? (_AplicarSugestaoCommand = new CommandHandler(() => AplicarSugestaoCommandExecute()));
        /// <summary>
        /// Copies each row's SugestaoCompraProxy into QuantidadeCompra for every row, then
        /// republishes the list.
        /// </summary>
        private async void AplicarSugestaoCommandExecute()
        {
            if (IsBusy)
                return;

            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, pesquisando...";
                    CanExecuteAllCommands();

                    ComandoExecutado = _AplicarSugestaoCommand;

                    AntesExecutarComandoRaise(this, new EventArgs());

                    if (ComandoCancelado)
                        return;

                    #region Codigo

                    var tempColItemEstoqueAbaixoMinimo = new List<CoreModel.ItemEstoqueAbaixoMinimo>();

                    foreach (var item in ListaItens)
                    {
                        // The suggestion is read from the row's own proxy value, so it reflects
                        // the row's current totals and stock.
                        item.QuantidadeCompra = item.SugestaoCompraProxy;
                        tempColItemEstoqueAbaixoMinimo.Add(item);
                    }

                    // New list reference so bound controls re-read the changed quantities.
                    ListaItens = tempColItemEstoqueAbaixoMinimo;

                    Sucesso = true;
                    return;
                    #endregion
                }
                catch (Exception ex)
                {
                    RespostaComando = ex.Message;
                    Funcoes.GravarLog(ex);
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

        public ICommand RecalcularCommand => _RecalcularCommand ?? (_RecalcularCommand = new CommandHandler(() => RecalcularCommandExecute()));
        /// <summary>
        /// Reloads the sales totals for ticked rows only, with the current QuantidadeMeses, leaving
        /// other rows and the list itself in place.
        /// </summary>
        private async void RecalcularCommandExecute()
        {
            if (IsBusy)
                return;

            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, pesquisando produtos...";
                    CanExecuteAllCommands();

                    ComandoExecutado = _RecalcularCommand;

                    if (!NivelVisualizar)
                        throw new Exception("Usuário sem permissão para executar esta ação");

                    AntesExecutarComandoRaise(this, new EventArgs());

                    if (ComandoCancelado)
                        return;

                    #region Codigo  

                    // Collects the product objects of ticked rows; these same references are used
                    // to find the rows again below.
                    var checados = ListaItens.Where(x => x.IsDestacadoProxy).Select(x => x.Produto).ToList();
                    // No ticked rows is reported as a message through the catch block, not as a
                    // silent no-op.
                    if (checados.Count == 0)
                        throw new Exception("Selecione ao menos um item para prosseguir");

                    // Carrega as vendas conforme filtro de quantidade de meses
                    IEnumerable<CoreModel.VendaItem> produtoVendas;
                    // One query for all ticked products, filtered per product in the loop.
                    produtoVendas = BuscarEstatisticaProdutoVendas(checados.Select(x => x.Id).ToList());

                    foreach (var produtoAux in checados)
                    {
                        // Same per-sale counting as in search: first line of each sale only.
                        var vIVendas = produtoVendas.Where(x => x.Produto.Id == produtoAux.Id).Cast<CoreModel.VendaItem>().ToList()
                            .GroupBy(a => a.Venda.Id).Select(g => g.First())
                            .ToList();

                        // Single throws if no row or more than one row holds this product under
                        // ==; the error is caught and shown like any other.
                        var itemEstoqueAbaixoMinimo = ListaItens.Where(x => x.Produto == produtoAux).Single();

                        // Estatistica
                        if (vIVendas.Count > 0)
                            itemEstoqueAbaixoMinimo.QuantidadeVendida = vIVendas.Sum(x => x.Quantidade);
                        else itemEstoqueAbaixoMinimo.QuantidadeVendida = 0;
                        // Rows change in place without a new ListaItens, so refresh depends on the
                        // row model raising its own notifications.
                        itemEstoqueAbaixoMinimo.Meses = QuantidadeMeses;
                    }

                    Sucesso = true;
                    return;
                    #endregion
                }
                catch (Exception ex)
                {
                    RespostaComando = ex.Message;
                    Funcoes.GravarLog(ex);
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

        public ICommand GerarPedidoCompraCommand => _GerarPedidoCompraCommand ?? (_GerarPedidoCompraCommand = new CommandHandler(() => GerarPedidoCompraCommandExecute()));
        /// <summary>
        /// Builds a purchase order from ticked rows and the chosen supplier, validates it and hands
        /// it to the view through Tag.
        /// </summary>
        private async void GerarPedidoCompraCommandExecute()
        {
            if (IsBusy)
                return;

            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, processando...";
                    CanExecuteAllCommands();

                    ComandoExecutado = _GerarPedidoCompraCommand;

                    // Checks run in order: permission, then at least one ticked row, then a
                    // supplier; the first failing one becomes the message.
                    if (!NivelGerarPedidoCompra)
                        throw new Exception("Usuário sem permissão para executar esta ação");

                    // Uses the ticked rows as they are now; the order takes each row's current
                    // QuantidadeCompra, including zero.
                    var checados = ListaItens.Count(x => x.IsDestacadoProxy);
                    if (checados == 0)
                        throw new Exception("Selecione ao menos um item para prosseguir");

                    // Null-conditional comparison: a null supplier gives null, which is not
                    // greater than zero, so it is rejected as well as Id zero or below.
                    if (!(FornecedorSelecionado?.Id > 0))
                        throw new Exception("Informe o fornecedor para prosseguir");

                    AntesExecutarComandoRaise(this, new EventArgs());

                    if (ComandoCancelado)
                        return;

                    #region Codigo

                    // One connection for all item calculations, disposed once the order is built.
                    using (var cnn = new CoreDal.Conexao())
                    {
                        var pedidoCompra = new CoreModel.CompraPedido();
                        pedidoCompra.IdEmpresa = Sessao.Current.Acesso.Empresa.Id;
                        pedidoCompra.Fornecedor = FornecedorSelecionado;
                        // The note text is formatted from DateTime.UtcNow, while DataHora below
                        // uses local time.
                        pedidoCompra.Observacao = $"Gerado pela listagem de itens abaixo do estoque mínimo em {DateTime.UtcNow.ToString("dd/MM/yyyy")} às {DateTime.UtcNow.ToString("HH:mm")}";
                        // The order belongs to the session company, not to EmpresaSelecionada from
                        // the filters.
                        pedidoCompra.DataHora = DateTime.Now;

                        var itensChecados = ListaItens.Where(x => x.IsDestacadoProxy).ToList();

                        foreach (var item in itensChecados)
                        {
                            var pedidoItem = new CoreModel.CompraPedidoItem();
                            pedidoItem.Pedido = pedidoCompra;
                            pedidoItem.UnidadeMedida = item.Produto.UnidadeMedida;
                            pedidoItem.Quantidade = item.QuantidadeCompra;
                            pedidoItem.Produto = item.Produto;

                            // Each item is calculated with the shared connection before being
                            // added to the order.
                            Business.CompraPedidoItemBll.Calcular(pedidoItem, cnn);

                            pedidoCompra.Itens.Add(pedidoItem);
                        }

                        // Validation failures throw and go to the catch block, so Tag is left
                        // untouched in that case.
                        Business.CompraPedidoBll.Validar(pedidoCompra);

                        // Tag carries the built order out to the view; this handler does not store
                        // it.
                        Tag = pedidoCompra;
                    }

                    Sucesso = true;
                    return;
                    #endregion
                }
                catch (Exception ex)
                {
                    Sucesso = false;
                    RespostaComando = ex.Message;
                    Funcoes.GravarLog(ex);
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

        public ICommand ImprimirCommand => _ImprimirCommand ?? (_ImprimirCommand = new CommandHandler(() => ImprimirCommandExecute()));
        /// <summary>
        /// Hands the ticked rows to the view through Tag for printing.
        /// </summary>
        private async void ImprimirCommandExecute()
        {
            // An empty list returns at once with no events raised, unlike the other commands that
            // report through the after-event.
            if (IsBusy || ListaItens.Count == 0)
                return;

            await Task.Run(() =>
            {
                try
                {
                    // IsBusy is first set inside the task here, not before Task.Run as in the
                    // other commands.
                    IsBusy = true;
                    TextoAguardar = "Aguarde, processando...";
                    CanExecuteAllCommands();

                    ComandoExecutado = _ImprimirCommand;

                    var checados = ListaItens.Count(x => x.IsDestacadoProxy);
                    if (checados == 0)
                        throw new Exception("Selecione ao menos um item para prosseguir");

                    AntesExecutarComandoRaise(this, new EventArgs());

                    if (ComandoCancelado)
                        return;

                    #region Codigo

                    // A new list of the ticked rows; the rows themselves are the same objects
                    // shown in the grid.
                    Tag = ListaItens.Where(x => x.IsDestacadoProxy).ToList();

                    Sucesso = true;
                    return;
                    #endregion
                }
                catch (Exception ex)
                {
                    Sucesso = false;
                    RespostaComando = ex.Message;
                    Funcoes.GravarLog(ex);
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
