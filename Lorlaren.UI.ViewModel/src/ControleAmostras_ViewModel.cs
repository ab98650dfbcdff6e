/*
 * Backs a screen for reviewing and editing per-company sample stock of products. It holds filter
 * values, two product lists and the user's access flags, and runs four commands against the
 * database. Initialization loads the companies the user may see and preselects the session's
 * company, which then feeds the search filters. Searching fills Amostras with sample products and
 * AmostrasNaoAtivas with inactive, out-of-line or suspended ones. Saving and pending processing
 * act only on highlighted products (IsDestacadoProxy) from both lists, write each company row
 * inside one transaction, and then call the search routine.
 */
using Lorlaren.Business;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace Lorlaren.UI.ViewModel
{
    /// <summary>
    /// IsBusy, TextoAguardar, ComandoExecutado, ComandoCancelado, RespostaComando, Sucesso and the
    /// before/after events used by every command are inherited from Base_ViewModel.
    /// </summary>
    public sealed class ControleAmostras_ViewModel : Base_ViewModel
    {
        #region Construtor
        /// <summary>
        /// Construtor
        /// </summary>
        public ControleAmostras_ViewModel()
        {
            #region Lista base

            // Both lists start empty rather than null because PermiteEditar calls Count on
            // Amostras, which would throw before the first search if the list were null.
            Amostras = new List<Produto>();
            AmostrasNaoAtivas = new List<Produto>();
            // Selections start as blank objects instead of null.
            AmostraSelecionada = new Produto();
            EmpresaAmostraSelecionada = new EmpresaProdutoAmostra();
            #endregion

            #region Campos de filtros

            // Filters start cleared: empty name text, no supplier, company or unit, and a null
            // FiltroIsEstoque, which is passed unchanged to the product query on search.
            FiltroProdutoNome = string.Empty;
            FiltroFornecedor = null;
            FiltroEmpresa = null;
            FiltroUnidadeMedida = null;
            FiltroIsEstoque = null;
            FiltroSomenteAmostraEmFalta = false;

            #endregion

            #region Niveis 

            // Access levels are read once from the current session here, so a permission change
            // later in the session does not reach this instance.
            NivelVisualizar = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivControleAmostraVisualizar);
            NivelVisualizarOutrasEmpresas = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivControleAmostraVisualizarOutrasEmpresas);
            NivelEditar = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivControleAmostraEditar);
            #endregion
        }

        #endregion

        #region Nível de acesso

        /// <summary>
        /// Nivel de acesso para visualizar
        /// </summary>
        private bool NivelVisualizar
        {
            get { return _NivelVisualizar; }
            set
            {
                if (_NivelVisualizar == value) return;
                _NivelVisualizar = value;
                Lorlaren_NotifyPropertyChanged(nameof(NivelVisualizar));
            }
        }
        private bool _NivelVisualizar;

        private bool NivelVisualizarOutrasEmpresas
        {
            get { return _NivelVisualizarOutrasEmpresas; }
            set
            {
                if (_NivelVisualizarOutrasEmpresas == value) return;
                _NivelVisualizarOutrasEmpresas = value;
                // PermiteVisualizarOutrasEmpresas is computed from this flag, so it is notified as
                // well.
                Lorlaren_NotifyPropertyChanged(nameof(PermiteVisualizarOutrasEmpresas));
                Lorlaren_NotifyPropertyChanged(nameof(NivelVisualizarOutrasEmpresas));
            }
        }
        private bool _NivelVisualizarOutrasEmpresas;

        private bool NivelEditar
        {
            get { return _NivelEditar; }
            set
            {
                if (_NivelEditar == value) return;
                _NivelEditar = value;
                // PermiteEditar is computed from this flag, so it is notified as well.
                Lorlaren_NotifyPropertyChanged(nameof(PermiteEditar));
                Lorlaren_NotifyPropertyChanged(nameof(NivelEditar));
            }
        }
        private bool _NivelEditar;
        #endregion

        #region Atributos

        public List<Produto> Amostras
        {
            get { return _Amostra; }
            set
            {
                // List<T> does not override Equals, so this is a reference check: assigning a new
                // list with the same items still raises notifications.
                if (Equals(_Amostra, value)) return;
                _Amostra = value;
                // PermiteEditar counts highlighted items in this list, so replacing the list must
                // refresh it; highlighting an item inside the same list does not pass through this
                // setter.
                Lorlaren_NotifyPropertyChanged(nameof(PermiteEditar));
                Lorlaren_NotifyPropertyChanged(nameof(Amostras));

            }
        }
        private List<Produto> _Amostra;

        public Produto AmostraSelecionada
        {
            get { return _AmostraSelecionada; }
            set
            {
                if (Equals(_AmostraSelecionada, value)) return;
                _AmostraSelecionada = value;
                Lorlaren_NotifyPropertyChanged(nameof(AmostraSelecionada));

            }
        }
        private Produto _AmostraSelecionada;

        public List<Produto> AmostrasNaoAtivas
        {
            get { return _AmostrasNaoAtivas; }
            set
            {
                if (Equals(_AmostrasNaoAtivas, value)) return;
                _AmostrasNaoAtivas = value;
                Lorlaren_NotifyPropertyChanged(nameof(AmostrasNaoAtivas));

            }
        }
        private List<Produto> _AmostrasNaoAtivas;

        public EmpresaProdutoAmostra EmpresaAmostraSelecionada
        {
            get { return _EmpresaAmostraSelecionada; }
            set
            {
                if (Equals(_EmpresaAmostraSelecionada, value)) return;
                _EmpresaAmostraSelecionada = value;
                Lorlaren_NotifyPropertyChanged(nameof(EmpresaAmostraSelecionada));

            }
        }
        private EmpresaProdutoAmostra _EmpresaAmostraSelecionada;

        /// <summary>
        /// Null until InicializarCommand runs, since the constructor does not set it.
        /// </summary>
        public List<Empresa> Empresas
        {
            get { return _Empresas; }
            set
            {
                if (Equals(_Empresas, value)) return;
                _Empresas = value;
                Lorlaren_NotifyPropertyChanged(nameof(Empresas));
            }
        }
        private List<Empresa> _Empresas;

        /// <summary>
        /// True only when at least one product in Amostras is highlighted and the user may edit;
        /// items highlighted only in AmostrasNaoAtivas do not count here, although Salvar also
        /// saves them.
        /// </summary>
        public bool PermiteEditar => Amostras.Count(x => x.IsDestacadoProxy) > 0 && NivelEditar;

        /// <summary>
        /// Turns false while a command runs; IsBusy lives in the base class and does not notify
        /// this property, hence the explicit refresh in CanExecuteAllCommands.
        /// </summary>
        public bool PermiteVisualizarOutrasEmpresas => NivelVisualizarOutrasEmpresas && IsNotBusy;

        public decimal TotalSelecionado
        {
            get { return _TotalSelecionado; }
            set
            {
                // Equals on decimal compares values, so assigning an equal amount raises no
                // notification.
                if (Equals(_TotalSelecionado, value)) return;
                _TotalSelecionado = value;
                Lorlaren_NotifyPropertyChanged(nameof(TotalSelecionado));
            }
        }
        private decimal _TotalSelecionado;

        public decimal Total
        {
            get { return _Total; }
            set
            {
                if (Equals(_Total, value)) return;
                _Total = value;
                Lorlaren_NotifyPropertyChanged(nameof(Total));
            }
        }
        private decimal _Total;

        #endregion Atributos

        #region Atributos de Filtro

        /// <summary>
        /// Descrição do produto usado como filtro
        /// </summary>
        public string FiltroProdutoNome
        {
            get { return _FiltroProdutoNome; }
            set
            {
                if (Equals(_FiltroProdutoNome, value)) return;
                _FiltroProdutoNome = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroProdutoNome));
            }
        }
        private string _FiltroProdutoNome;

        /// <summary>
        /// Empresa utilizada como filtro
        /// </summary>
        public Empresa FiltroEmpresa
        {
            get { return _FiltroEmpresa; }
            set
            {
                if (Equals(_FiltroEmpresa, value)) return;
                _FiltroEmpresa = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroEmpresa));
            }
        }
        private Empresa _FiltroEmpresa;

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
        private Pessoa _FiltroFornecedor;

        public UnidadeMedida FiltroUnidadeMedida
        {
            get { return _FiltroUnidadeMedida; }
            set
            {
                if (Equals(_FiltroUnidadeMedida, value)) return;
                _FiltroUnidadeMedida = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroUnidadeMedida));
            }
        }
        private UnidadeMedida _FiltroUnidadeMedida;

        /// <summary>
        /// Passed to ControleAmostraDal as somenteEmFalta in both search queries.
        /// </summary>
        public bool FiltroSomenteAmostraEmFalta
        {
            get { return _FiltroSomenteAmostraEmFalta; }
            set
            {
                if (_FiltroSomenteAmostraEmFalta == value) return;
                _FiltroSomenteAmostraEmFalta = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroSomenteAmostraEmFalta));
            }
        }
        private bool _FiltroSomenteAmostraEmFalta;

        public bool FiltroSomenteComEstoque
        {
            get { return _FiltroComEstoque; }
            set
            {
                if (_FiltroComEstoque == value) return;
                _FiltroComEstoque = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroSomenteComEstoque));
            }
        }
        private bool _FiltroComEstoque;

        public bool FiltroSomenteComSaldo
        {
            get { return _FiltroComSaldo; }
            set
            {
                if (_FiltroComSaldo == value) return;
                _FiltroComSaldo = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroSomenteComSaldo));
            }
        }
        private bool _FiltroComSaldo;

        /// <summary>
        /// Nullable so the search can pass "no preference" to ProdutoDal as well as true or false.
        /// </summary>
        public bool? FiltroIsEstoque
        {
            get { return _FiltroIsEstoque; }
            set
            {
                if (_FiltroIsEstoque == value) return;
                _FiltroIsEstoque = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroIsEstoque));
            }
        }
        private bool? _FiltroIsEstoque;

        /// <summary>
        /// When true, the active-list query asks only for StatusProduto.Ativo; when false it passes
        /// a null status.
        /// </summary>
        public bool FiltroSomenteAtivo
        {
            get { return _FiltroSomenteAtivo; }
            set
            {
                if (_FiltroSomenteAtivo == value) return;
                _FiltroSomenteAtivo = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroSomenteAtivo));
            }
        }
        private bool _FiltroSomenteAtivo;

        /// <summary>
        /// Passed as isShowroom to both search queries; null is forwarded as is.
        /// </summary>
        public bool? FiltroIsShowroom
        {
            get { return _FiltroIsShowroom; }
            set
            {
                if (_FiltroIsShowroom == value) return;
                _FiltroIsShowroom = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroIsShowroom));
            }
        }
        private bool? _FiltroIsShowroom;

        /// <summary>
        /// Passed as isLivro to both search queries; null is forwarded as is.
        /// </summary>
        public bool? FiltroIsLivro
        {
            get { return _FiltroIsLivro; }
            set
            {
                if (_FiltroIsLivro == value) return;
                _FiltroIsLivro = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroIsLivro));
            }
        }
        private bool? _FiltroIsLivro;

        public bool FiltroEmpresaInvertido
        {
            get { return _FiltroEmpresaInvertido; }
            set
            {
                if (_FiltroEmpresaInvertido == value) return;
                _FiltroEmpresaInvertido = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroEmpresaInvertido));
            }
        }
        private bool _FiltroEmpresaInvertido;

        #endregion

        #region CANEXECUTE

        /// <summary>
        /// Raises change notifications for the two computed properties, which have no setters of
        /// their own; commands call it around IsBusy changes so the view rereads them.
        /// </summary>
        public void CanExecuteAllCommands()
        {
            Lorlaren_NotifyPropertyChanged(nameof(PermiteEditar));
            Lorlaren_NotifyPropertyChanged(nameof(PermiteVisualizarOutrasEmpresas));
        }

        #endregion CANEXECUTE

        #region MÉTODOS

        #region PESQUISAR

        /// <summary>
        /// Campo de controle
        /// </summary>
        private ICommand _PesquisarCommand;

        public ICommand PesquisarCommand
        {
            // Created on first read and cached, so every read returns the same instance, which is
            // the one stored in ComandoExecutado.
            get { return _PesquisarCommand ?? (_PesquisarCommand = new CommandHandler(() => this.PesquisarCommandExecute())); }
        }

        /// <summary>
        /// async void: the caller does not wait for the search, and all exceptions from the work
        /// are caught inside the task body and reported through RespostaComando.
        /// </summary>
        private async void PesquisarCommandExecute()
        {
            // IsBusy is checked and set before Task.Run so a second request arriving before the
            // task starts is rejected.
            if (IsBusy) return;
            IsBusy = true;
            await System.Threading.Tasks.Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, pesquisando...";
                    CanExecuteAllCommands();

                    ComandoExecutado = PesquisarCommand;
                    // Listeners of the before-event may set ComandoCancelado; returning here still
                    // runs the finally block, so the after-event fires even for a cancelled
                    // command.
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado) return;

                    using (var conn = new Conexao())
                    {
                        // ProdutoDal lists sample products (isAmostra true) matching the name,
                        // supplier and stock filters, then ControleAmostraDal narrows them by
                        // company, shortage, showroom and book flags.
                        Amostras = new ControleAmostraDal(conn).Filtrar(new ProdutoDal(conn).Listar(status: (FiltroSomenteAtivo ? new[] { StatusProduto.Ativo } : null), nome: FiltroProdutoNome, fornecedor: FiltroFornecedor, isEstoque: FiltroIsEstoque, isAmostra: true),
                            filtroEmpresa: FiltroEmpresa, somenteEmFalta: FiltroSomenteAmostraEmFalta == true, isShowroom: FiltroIsShowroom, isLivro: FiltroIsLivro);

                        // Uses a fixed status set of Inativo, ForaLinha and Suspenso regardless of
                        // FiltroSomenteAtivo, then keeps only items whose IsNaoAtivo is true.
                        AmostrasNaoAtivas = new ControleAmostraDal(conn).Filtrar(new ProdutoDal(conn).Listar(status: new[] { StatusProduto.Inativo, StatusProduto.ForaLinha, StatusProduto.Suspenso }, nome: FiltroProdutoNome, fornecedor: FiltroFornecedor, isEstoque: FiltroIsEstoque, isAmostra: true),
                            filtroEmpresa: FiltroEmpresa, somenteEmFalta: FiltroSomenteAmostraEmFalta == true, isShowroom: FiltroIsShowroom, isLivro: FiltroIsLivro).Where(x => x.IsNaoAtivo).ToList();

                        // The unit filter is applied in memory and only to Amostras;
                        // AmostrasNaoAtivas keeps every unit. For example, with
                        // FiltroUnidadeMedida.Id 4, a product whose unit Id is 2 is dropped.
                        if (FiltroUnidadeMedida != null)
                        {
                            Amostras = Amostras.Where(x => x.UnidadeMedida.Id == FiltroUnidadeMedida.Id).ToList();
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Only the message reaches the view; the full exception goes to the log.
                    RespostaComando = ex.Message;
                    Funcoes.GravarLog(ex);
                }
                finally
                {
                    // Clearing IsBusy before CanExecuteAllCommands lets
                    // PermiteVisualizarOutrasEmpresas turn true again.
                    IsBusy = false;
                    CanExecuteAllCommands();
                    DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }

        #endregion PESQUISAR

        #region INICIALIZAR

        /// <summary>
        /// Campo de controle
        /// </summary>
        private ICommand _InicializarCommand;

        public ICommand InicializarCommand
        {
            get { return _InicializarCommand ?? (_InicializarCommand = new CommandHandler(() => this.InicializarCommandExecute())); }
        }

        private async void InicializarCommandExecute()
        {
            if (IsBusy) return;
            IsBusy = true;
            await System.Threading.Tasks.Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, inicializando...";
                    CanExecuteAllCommands();

                    ComandoExecutado = InicializarCommand;
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado) return;

                    using (var conn = new Conexao())
                    {
                        // Only active companies are listed.
                        Empresas = new EmpresaDal(conn).Listar(AtivoInativo.Ativo);

                        // Without permission to see other companies the list is cut down to the
                        // session's own company, so it is the only one available as a filter.
                        if (!NivelVisualizarOutrasEmpresas)
                        {
                            Empresas = Empresas.Where(x => x.Id == Sessao.Current.Acesso.Empresa.Id).ToList();
                        }

                        // Preselects the session company; SingleOrDefault yields null if that
                        // company is not in the list, for instance when it is inactive, and throws
                        // if its Id appears twice, which lands in the catch.
                        FiltroEmpresa = Empresas.Where(x => x.Id == Sessao.Current.Acesso.Empresa.Id).SingleOrDefault();
                    }

                    // Set only when loading finished without error or cancellation.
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

        #endregion INICIALIZAR

        #region SALVAR

        /// <summary>
        /// Campo de controle
        /// </summary>
        private ICommand _SalvarCommand;

        public ICommand SalvarCommand
        {
            get { return _SalvarCommand ?? (_SalvarCommand = new CommandHandler(() => this.SalvarCommandExecute())); }
        }

        private async void SalvarCommandExecute()
        {
            if (IsBusy) return;
            IsBusy = true;
            await System.Threading.Tasks.Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, pesquisando...";
                    ComandoExecutado = SalvarCommand;
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado) return;


                    // Here the cancel check runs before the permission check; a denial surfaces as
                    // the RespostaComando message through the catch.
                    if (!NivelEditar)
                    {
                        throw new ArgumentException("Usuário sem permissão para executar essa ação");
                    }

                    // Highlighted products from both lists are saved; edits on products that are
                    // not highlighted are ignored.
                    var produtos = new List<Produto>();

                    if (Amostras != null)
                    {
                        produtos.AddRange(Amostras.Where(x => x.IsDestacadoProxy).ToList());
                    }

                    if (AmostrasNaoAtivas != null)
                    {
                        produtos.AddRange(AmostrasNaoAtivas.Where(x => x.IsDestacadoProxy).ToList());
                    }

                    var erro = new System.Text.StringBuilder();

                    // All rows are validated before any write, so one bad row stops the whole
                    // save. Example: QuantidadeFaltante -1 with IsEmFalta true adds both messages;
                    // 0 with IsEmFalta false passes.
                    foreach (var item in produtos)
                    {
                        foreach (var it in item.EmpresasAmostra)
                        {
                            if (it.QuantidadeFaltante < 0)
                            {
                                erro.AppendLine($"A quantidade faltante do produto {item.Nome} não pode ser menor que zero.");
                            }
                            if (it.QuantidadeFaltante <= 0 && it.IsEmFalta)
                            {
                                erro.AppendLine($"A quantidade faltante do produto {item.Nome} não pode ser menor ou igual a zero se o produto estiver em falta.");
                            }
                        }

                    }

                    // Throwing before the connection opens means nothing is written, and the
                    // joined messages become RespostaComando.
                    if (erro.ToString() != string.Empty) throw new Exception(erro.ToString());

                    using (var conn = new Conexao())
                    {
                        // One transaction covers every product and company row; Commit is reached
                        // only if every Salvar call succeeds.
                        conn.StartTransaction();
                        foreach (var produto in produtos)
                        {
                            foreach (var empresa in produto.EmpresasAmostra)
                            {
                                // Loads the stored row for this product and company to compare it
                                // with the edited values.
                                var amostraEncontrada = new ProdutoAmostraEmpresaDal(conn).Carregar(produto, empresa.Empresa);
                                if (amostraEncontrada != null)
                                {
                                    // Rows whose four editable fields equal the stored ones are
                                    // skipped, so unchanged companies are not rewritten.
                                    if (amostraEncontrada.IsEmFalta == empresa.IsEmFalta && 
                                        amostraEncontrada.QuantidadeFaltante == empresa.QuantidadeFaltante && 
                                        amostraEncontrada.IsLivro == empresa.IsLivro && 
                                        amostraEncontrada.IsShowRoom == empresa.IsShowRoom
                                    ) continue;
                                    // IsAmostra is copied from the stored row before saving, so
                                    // the persisted sample flag is kept over the in-memory one; a
                                    // row with no stored match is saved with its own IsAmostra.
                                    empresa.IsAmostra = amostraEncontrada.IsAmostra;
                                }
                                new ProdutoAmostraEmpresaDal(conn).Salvar(produto, empresa);
                            }
                        }
                        conn.Commit();
                    }
                    RespostaComando = "Informações salvas com sucesso!";
                    Sucesso = true;
                    PesquisarCommandExecute();
                }
                catch (Exception ex)
                {
                    RespostaComando = ex.Message;
                    Funcoes.GravarLog(ex);
                }
                finally
                {
                    IsBusy = false;
                    DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }

        #endregion SALVAR

        #region PROCESSARPENDENTES

        /// <summary>
        /// Campo de controle
        /// </summary>
        private ICommand _ProcessarPendentesCommand;

        public ICommand ProcessarPendentesCommand
        {
            get { return _ProcessarPendentesCommand ?? (_ProcessarPendentesCommand = new CommandHandler(() => this.ProcessarPendentesCommandExecute())); }
        }

        private async void ProcessarPendentesCommandExecute()
        {
            if (IsBusy) return;
            IsBusy = true;
            await System.Threading.Tasks.Task.Run(() =>
            {
                try
                {
                    // Repeats the busy flag inside the task, as the other commands do.
                    IsBusy = true;
                    TextoAguardar = "Aguarde, pesquisando...";
                    ComandoExecutado = ProcessarPendentesCommand;
                    AntesExecutarComandoRaise(this, new EventArgs());

                    // The permission check comes before the cancel check, so a user without edit
                    // rights gets the error even if a listener cancelled.
                    if (!NivelEditar)
                    {
                        throw new ArgumentException("Usuário sem permissão para executar essa ação");
                    }

                    if (ComandoCancelado) return;

                    // Same selection as Salvar: highlighted products from both lists.
                    var produtos = new List<Produto>();

                    if (Amostras != null)
                    {
                        produtos.AddRange(Amostras.Where(x => x.IsDestacadoProxy).ToList());
                    }

                    if (AmostrasNaoAtivas != null)
                    {
                        produtos.AddRange(AmostrasNaoAtivas.Where(x => x.IsDestacadoProxy).ToList());
                    }

                    using (var conn = new Conexao())
                    {

                        conn.StartTransaction();

                        foreach (var produto in produtos)
                        {
                            // Flags as in shortage each company row with a positive missing
                            // quantity that is not yet flagged; ToList takes the matches before
                            // their flags change. Example: rows (false, 3), (true, 5) and (false,
                            // 0) give only the first.
                            foreach (var empresa in produto.EmpresasAmostra.Where(x => !x.IsEmFalta && x.QuantidadeFaltante > 0).ToList())
                            {
                                // The in-memory row is updated too, so the listed object already
                                // carries the new flag before the search runs again.
                                empresa.IsEmFalta = true;
                                new ProdutoAmostraEmpresaDal(conn).Salvar(produto, empresa);
                            }
                        }

                        // No validation runs here, unlike Salvar; the selection condition alone
                        // limits which rows are written.
                        conn.Commit();
                    }

                    RespostaComando = "Informações salvas com sucesso!";
                    Sucesso = true;
                    PesquisarCommandExecute();
                }
                catch (Exception ex)
                {
                    RespostaComando = ex.Message;
                    Funcoes.GravarLog(ex);
                }
                finally
                {
                    IsBusy = false;
                    DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }

        #endregion PROCESSARPENDENTES

        #endregion MÉTODOS
    }
}
