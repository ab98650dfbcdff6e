/*
 * Drives a purchase-order screen: it holds search filters and their result list, the displayed
 * order with its selected item, and commands that search, load, start or cancel editing, save,
 * cancel an order, and change its items and installments. Permission flags are read from the
 * session in the constructor and combined with IsBusy and the editing state into the Permite
 * properties for binding. Each command checks IsBusy, then on a background task sets the wait
 * text, records ComandoExecutado, raises the before-event and stops if ComandoCancelado. Errors go
 * to RespostaComando and the log, and a finally clears IsBusy, re-raises notifications and raises
 * the after-event.
 */
using Lorlaren.Business;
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
    /// <summary>
    /// The item commands (add product, change product, add sale items or occurrences, remove,
    /// recalculate, installments and the value toggle) run only while IsEditando is true. Loading
    /// an order and the three bulk removals run only while it is false, so the same order object is
    /// never reloaded while its edits are pending.
    /// </summary>
    public class CompraPedido_ViewModel : Base_ViewModel
    {
        /// <summary>
        /// Permission flags, set once in the constructor from the session. Each setter re-raises
        /// the Permite property built on it, and the register and alter flags also re-raise
        /// PermiteSalvar because it reads both of them.
        /// </summary>
        private bool _NivelCadastrar;
        private bool _NivelAlterar;
        private bool _NivelExcluir;
        private bool _NivelCancelar;
        private bool _NivelImprimir;
        /// <summary>
        /// Tri-state switch changed by Valor1Ou2CommandExecute and reset to null whenever
        /// IsEditando changes; its value picks which calculation the toggle applies to the order's
        /// items.
        /// </summary>
        private bool? _IsValor2;
        /// <summary>
        /// Backing field shared by the private _IsEditando property and the public IsEditando
        /// property.
        /// </summary>
        private bool isEditando;
        private List<CompraPedido> _Pedidos;
        private CompraPedido _PedidoSelecionado;
        private CompraPedidoItem _PedidoItemSelecionado;
        /// <summary>
        /// Replacement item that AlterarProdutoCommandExecute writes into the selected item's
        /// position in the order's item list.
        /// </summary>
        private CompraPedidoItem _PedidoItemAlterando;
        /// <summary>
        /// Search defaults: order dates from three years before today up to today, and only pending
        /// orders; the remaining filters start empty.
        /// </summary>
        private DateTime? _FiltroDataI = DateTime.Today.AddYears(-3);
        private DateTime? _FiltroDataF = DateTime.Today;
        private CompraPedidoStatus? _FiltroStatus = CompraPedidoStatus.Pendente;
        private Pessoa _FiltroFornecedor;
        private GrupoPessoa _FiltroGrupoFornecedor;
        private Venda _FiltroVenda;
        private Pessoa _FiltroCliente;
        private Produto _FiltroProduto;
        private int? _FiltroEmpresa;
        private DateTime? _FiltroPrevisaoI;
        private DateTime? _FiltroPrevisaoF;
        private string _FiltroObservacao;
        /// <summary>
        /// Command objects are created on the first read of their getters and reused on every later
        /// read.
        /// </summary>
        private ICommand _PesquisarCommand;
        private ICommand _SalvarCommand;
        private ICommand _CancelarPedidoCommand;
        private ICommand _IniciarEdicaoCommand;
        private ICommand _CancelarEdicaoCommand;
        private ICommand _AdicionarProdutoCommand;
        private ICommand _AlterarProdutoCommand;
        private ICommand _AdicionarEncomendasCommand;
        private ICommand _AdicionarOcorrenciasCommand;
        private ICommand _RemoverItemCommand;
        private ICommand _CalcularItemCommand;
        private ICommand _CarregarPedidoCommand;
        private ICommand _GerarParcelasCommand;
        private ICommand _RemoverItensPendentesCommand;
        private ICommand _RemoverItensSemVendaCommand;
        private ICommand _RemoverItensVendaCanceladaCommand;
        private ICommand _Valor1Ou2Command;
        private ICommand _InicializarCommand;

        private bool NivelCadastrar
        {
            get { return _NivelCadastrar; }
            set
            {
                if (_NivelCadastrar == value) return;
                _NivelCadastrar = value;
                // PermiteCadastrar and PermiteSalvar both read this flag, so bindings on them are
                // told to read it again.
                Lorlaren_NotifyPropertyChanged(nameof(PermiteCadastrar));
                Lorlaren_NotifyPropertyChanged(nameof(PermiteSalvar));
                Lorlaren_NotifyPropertyChanged(nameof(NivelCadastrar));
            }
        }
        private bool NivelAlterar
        {
            get { return _NivelAlterar; }
            set
            {
                if (_NivelAlterar == value) return;
                _NivelAlterar = value;
                // PermiteAlterar and PermiteSalvar read this flag; PermiteSalvar uses it on its
                // editing branch.
                Lorlaren_NotifyPropertyChanged(nameof(PermiteAlterar));
                Lorlaren_NotifyPropertyChanged(nameof(PermiteSalvar));
                Lorlaren_NotifyPropertyChanged(nameof(NivelAlterar));
            }
        }
        private bool NivelExcluir
        {
            get { return _NivelExcluir; }
            set
            {
                if (_NivelExcluir == value) return;
                _NivelExcluir = value;
                Lorlaren_NotifyPropertyChanged(nameof(PermiteExcluir));
                Lorlaren_NotifyPropertyChanged(nameof(NivelExcluir));
            }
        }
        private bool NivelCancelar
        {
            get { return _NivelCancelar; }
            set
            {
                if (_NivelCancelar == value) return;
                _NivelCancelar = value;
                Lorlaren_NotifyPropertyChanged(nameof(PermiteCancelar));
                Lorlaren_NotifyPropertyChanged(nameof(NivelCancelar));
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
        private bool? IsValor2
        {
            get { return _IsValor2; }
            set
            {
                if (_IsValor2 == value) return;
                _IsValor2 = value;
                Lorlaren_NotifyPropertyChanged(nameof(IsValor2));
            }
        }
        /// <summary>
        /// Raw editing flag. Setting it here only notifies; setting IsEditando also clears
        /// IsValor2, which this property does not do.
        /// </summary>
        private bool _IsEditando
        {
            get { return isEditando; }
            set
            {
                if (isEditando == value) return;
                isEditando = value;
                Lorlaren_NotifyPropertyChanged(nameof(IsEditando));
                Lorlaren_NotifyPropertyChanged(nameof(IsNotEditando));
                Lorlaren_NotifyPropertyChanged(nameof(PermiteSalvar));
                Lorlaren_NotifyPropertyChanged(nameof(_IsEditando));
            }
        }
        public bool IsEditando
        {
            get { return _IsEditando; }
            private set
            {
                // Comparing before assigning keeps IsValor2 untouched when the state does not
                // change, for example when a load sets false while the view is already out of edit
                // mode.
                if (IsEditando == value) return;
                _IsEditando = value;
                // Each switch into or out of edit mode clears the value toggle, so the next
                // Valor1Ou2 press starts again from null.
                IsValor2 = null;
                Lorlaren_NotifyPropertyChanged(nameof(IsNotEditando));
                Lorlaren_NotifyPropertyChanged(nameof(PermiteSalvar));
                Lorlaren_NotifyPropertyChanged(nameof(IsEditando));
            }
        }

        /// <summary>
        /// Inverse of IsEditando, raised together with it so bindings that need the opposite flag
        /// stay in step.
        /// </summary>
        public bool IsNotEditando
        {
            get { return !IsEditando; }
        }

        public bool PermiteCadastrar
        {
            // The Permite properties combine a session permission with IsBusy; bindings read them
            // again when CanExecuteAllCommands raises their names at the start and end of each
            // command.
            get { return NivelCadastrar && !IsBusy; }
        }

        public bool PermiteCancelar
        {
            get
            {
                return NivelCancelar && !IsBusy;
            }
        }

        public bool PermiteAlterar
        {
            get { return NivelAlterar && !IsBusy; }
        }

        public bool PermiteExcluir
        {
            get { return NivelExcluir && !IsBusy; }
        }

        public bool PermiteSalvar
        {
            // && binds tighter than ||, so this is (IsEditando and NivelAlterar) or (not editing
            // and NivelCadastrar and not busy). For example, while editing with NivelAlterar
            // granted the result is true even while IsBusy is true; outside edit mode a running
            // command makes it false.
            get { return IsEditando && NivelAlterar || !IsEditando && NivelCadastrar && !IsBusy; }
        }

        public bool PermiteImprimir
        {
            get { return NivelImprimir && !IsBusy; }
        }

        public CompraPedido_ViewModel()
        {
            // Permissions are read once here; a later change of session rights is not picked up by
            // an existing instance.
            NivelCadastrar = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivCompraPedidoCadastrar);
            NivelAlterar = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivCompraPedidoAlterar);
            NivelExcluir = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivCompraPedidoExcluir);
            NivelCancelar = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivCompraPedidoCancelar);
            NivelImprimir = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivCompraPedidoImprimir);
            // Starts with a blank order for the session's company so bindings on PedidoSelecionado
            // have an object before any load or search.
            PedidoSelecionado = new CompraPedido() { IdEmpresa = Sessao.Current.Acesso.Empresa.Id };
            // Selects the first item of the new order, or null when its item list is empty.
            PedidoItemSelecionado = PedidoSelecionado.Itens.FirstOrDefault();
            Pedidos = new List<CompraPedido>();
        }

        public List<CompraPedido> Pedidos
        {
            get { return _Pedidos; }
            set
            {
                // For a List, Equals compares references: assigning the same list instance raises
                // nothing, so refreshed results must arrive as a new list to reach the bindings.
                if (Equals(_Pedidos, value)) return;
                _Pedidos = value;
                Lorlaren_NotifyPropertyChanged(nameof(Pedidos));
            }
        }

        public CompraPedido PedidoSelecionado
        {
            get { return _PedidoSelecionado; }
            set
            {
                // Static Equals calls the virtual Equals, so if CompraPedido overrides it,
                // assigning an equal but different instance keeps the old object and raises
                // nothing.
                if (Equals(_PedidoSelecionado, value)) return;
                _PedidoSelecionado = value;
                Lorlaren_NotifyPropertyChanged(nameof(PedidoSelecionado));
            }
        }

        public CompraPedidoItem PedidoItemSelecionado
        {
            get { return _PedidoItemSelecionado; }
            set
            {
                // Same rule as PedidoSelecionado: an item considered equal to the current one is
                // not stored and raises no notification.
                if (Equals(_PedidoItemSelecionado, value)) return;
                _PedidoItemSelecionado = value;
                Lorlaren_NotifyPropertyChanged(nameof(PedidoItemSelecionado));
            }
        }

        public CompraPedidoItem PedidoItemAlterando
        {
            get { return _PedidoItemAlterando; }
            set
            {
                if (Equals(_PedidoItemAlterando, value)) return;
                _PedidoItemAlterando = value;
                Lorlaren_NotifyPropertyChanged(nameof(PedidoItemAlterando));
            }
        }

        public DateTime? FiltroDataI
        {
            get { return _FiltroDataI; }
            set
            {
                // Nullable comparison: null equals null and a value never equals null, so clearing
                // a set date stores null and notifies once.
                if (_FiltroDataI == value) return;
                _FiltroDataI = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroDataI));
            }
        }

        public DateTime? FiltroDataF
        {
            get { return _FiltroDataF; }
            set
            {
                if (_FiltroDataF == value) return;
                _FiltroDataF = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroDataF));
            }
        }

        public CompraPedidoStatus? FiltroStatus
        {
            get { return _FiltroStatus; }
            set
            {
                // Comparing the nullable enum lets null mean no status filter and still notifies
                // when it is set or cleared.
                if (_FiltroStatus == value) return;
                _FiltroStatus = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroStatus));
            }
        }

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

        public int? FiltroEmpresa
        {
            get { return _FiltroEmpresa; }
            set
            {
                if (_FiltroEmpresa == value) return;
                _FiltroEmpresa = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroEmpresa));
            }
        }

        public DateTime? FiltroPrevisaoI
        {
            get { return _FiltroPrevisaoI; }
            set
            {
                if (_FiltroPrevisaoI == value) return;
                _FiltroPrevisaoI = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroPrevisaoI));
            }
        }

        public DateTime? FiltroPrevisaoF
        {
            get { return _FiltroPrevisaoF; }
            set
            {
                if (_FiltroPrevisaoF == value) return;
                _FiltroPrevisaoF = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroPrevisaoF));
            }
        }

        public string FiltroObservacao
        {
            get { return _FiltroObservacao; }
            set
            {
                // Ordinal comparison is case-sensitive: changing "abc" to "ABC" counts as a change
                // and notifies; null to null does not.
                if (string.Equals(_FiltroObservacao, value, StringComparison.Ordinal)) return;
                _FiltroObservacao = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroObservacao));
            }
        }
        /// <summary>
        /// Raises change notifications for the editing flags, several Permite properties and the
        /// selected order's total path, so bindings read them again after IsBusy or the order
        /// changes. Each command calls it once when it starts and once in its finally.
        /// </summary>
        private void CanExecuteAllCommands()
        {
            Lorlaren_NotifyPropertyChanged("IsEditando");
            Lorlaren_NotifyPropertyChanged("IsNotEditando");

            Lorlaren_NotifyPropertyChanged("PermiteCadastrar");
            Lorlaren_NotifyPropertyChanged("PermiteAlterar");
            Lorlaren_NotifyPropertyChanged("PermiteExcluir");
            Lorlaren_NotifyPropertyChanged("PermiteSalvar");

            Lorlaren_NotifyPropertyChanged("PedidoSelecionado.TotalBruto");

            Lorlaren_NotifyPropertyChanged("PermiteImprimir");
        }

        #region Comandos
        public ICommand PesquisarCommand
        {
            // CommandHandler is built with a parameterless lambda, so any command parameter from
            // the view is not passed to the execute method.
            get { return _PesquisarCommand ?? (_PesquisarCommand = new CommandHandler(() => PesquisarCommandExecute())); }
        }
        /// <summary>
        /// Executar pesquiar
        /// </summary>
        private async void PesquisarCommandExecute()
        {
            // Ignored while another command is running. IsBusy is set before the background task
            // starts and cleared in its finally.
            if (IsBusy) return;
            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    // Already true from the guard above; setting it again here has no further
                    // effect because the base property is assumed to ignore equal values only if
                    // it compares, so it is kept before CanExecuteAllCommands.
                    IsBusy = true;
                    TextoAguardar = "Aguarde, carregando...";
                    // Notifying after IsBusy is true makes the Permite properties read false while
                    // the search runs.
                    CanExecuteAllCommands();
                    ComandoExecutado = _PesquisarCommand;
                    // Searching requires the register permission. A permission failure throws
                    // before the before-event, so subscribers see only attempts that passed this
                    // check, while the after-event in finally still fires.
                    if (!NivelCadastrar)
                        throw new Exception("Usuário sem permissão para excutar esta ação");
                    // Subscribers may set ComandoCancelado here. Returning from inside the try
                    // still runs the finally, so IsBusy is cleared and the after-event fires even
                    // for a cancelled command.
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado) return;
                    using (Conexao _cnn = new Conexao())
                    {
                        // The company comes from the session. FiltroDataF is widened to the last
                        // tick of its day: any time on that day, such as 14:30, becomes
                        // 23:59:59.9999999 of the same day, so orders on the final day match; a
                        // null end date stays null. FiltroDataI is passed with its time as is.
                        Pedidos =
                            new CompraPedidoDal(_cnn).Listar(Sessao.Current.Acesso.Empresa,
                                FiltroStatus, FiltroObservacao, FiltroDataI, FiltroDataF?.Date.AddDays(1).AddTicks(-1), FiltroPrevisaoI, FiltroPrevisaoF,
                                FiltroFornecedor, FiltroGrupoFornecedor, FiltroProduto, FiltroVenda, FiltroCliente, CargaBusca.Completa);
                    }
                    // Reached only when the search finished without an exception; a cancelled or
                    // failed run does not set Sucesso here.
                    Sucesso = true;
                }
                catch (Exception ex)
                {
                    // The exception's message becomes the command's response for the view and the
                    // exception is logged; it is not rethrown, so the async void method does not
                    // fault.
                    RespostaComando = ex.Message;
                    Funcoes.GravarLog(ex);
                }
                finally
                {
                    // Runs after a normal end, a cancel return or an exception, so IsBusy cannot
                    // stay true once the task ends.
                    IsBusy = false;
                    CanExecuteAllCommands();
                    DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }
        /// <summary>
        /// Salvar comando
        /// </summary>
        public ICommand SalvarCommand
        {
            get { return _SalvarCommand ?? (_SalvarCommand = new CommandHandler(() => SalvarCommandExecute())); }
        }
        /// <summary>
        /// Salvar pedido
        /// </summary>
        private async void SalvarCommandExecute()
        {
            if (IsBusy) return;
            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, salvando...";
                    CanExecuteAllCommands();
                    ComandoExecutado = _SalvarCommand;
                    // novo is true when the order already has a positive Id, and false when the Id
                    // is zero or less or PedidoSelecionado is null; the checks below use it with
                    // that meaning.
                    bool novo = PedidoSelecionado?.Id > 0;
                    // An order without a positive Id needs the register permission.
                    if (!novo && !NivelCadastrar)
                        throw new Exception("Usuário sem permissão para excutar esta ação");
                    if (novo)
                    {
                        bool alterando = false;
                        // For an order with an Id, the database decides the permission: found
                        // means an update needing NivelAlterar, not found means an insert needing
                        // NivelCadastrar. Example: Id 42 absent from the database, with only
                        // NivelAlterar granted, fails with the permission message.
                        using (Conexao _cnn = new Conexao())
                        {
                            alterando = new CompraPedidoDal(_cnn).Carregar(PedidoSelecionado.IdEmpresa, PedidoSelecionado.Id, CargaBusca.Simples) != null;
                        }
                        if (!alterando && !NivelCadastrar)
                            throw new Exception("Usuário sem permissão para excutar esta ação");
                        if (alterando && !NivelAlterar)
                            throw new Exception("Usuário sem permissão para excutar esta ação");
                    }
                    // The before-event fires only after the permission checks pass, so subscribers
                    // never see a refused save.
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado) return;
                    // Validation runs before the transaction is started; an invalid order throws
                    // straight to the catch and nothing is written.
                    CompraPedidoBll.Validar(PedidoSelecionado);
                    using (Conexao _cnn = new Conexao())
                    {
                        // Salvar writes inside one transaction; Commit is reached only if Salvar
                        // returns, so an exception skips it and the catch reports the error.
                        _cnn.StartTransaction();
                        CompraPedidoBll.Salvar(PedidoSelecionado, _cnn);
                        _cnn.Commit();
                    }
                    Sucesso = true;
                    // Edit mode ends only after a successful commit; after a failure the view
                    // stays in edit mode with the unsaved order still displayed.
                    IsEditando = false;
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
        /// <summary>
        /// Cancelar pedido
        /// </summary>
        public ICommand CancelarPedidoCommand
        {
            get { return _CancelarPedidoCommand ?? (_CancelarPedidoCommand = new CommandHandler(() => CancelarPedidoCommandExecute())); }
        }
        /// <summary>
        /// Cancelar pedido
        /// </summary>
        private async void CancelarPedidoCommandExecute()
        {
            if (IsBusy) return;
            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, cancelando...";
                    CanExecuteAllCommands();
                    ComandoExecutado = _CancelarPedidoCommand;
                    // Cancelling requires NivelCancelar.
                    if (!NivelCancelar)
                        throw new Exception("Usuário sem permissão para excutar esta ação");
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado) return;
                    using (Conexao _cnn = new Conexao())
                    {
                        _cnn.StartTransaction();
                        // Uses the company and Id of the displayed order; a null PedidoSelecionado
                        // throws NullReferenceException, which the catch reports, and no
                        // transaction is committed.
                        CompraPedidoBll.CancelarPedido(PedidoSelecionado.IdEmpresa, PedidoSelecionado.Id, _cnn);
                        _cnn.Commit();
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
        /// <summary>
        /// Iniciar modo de edição
        /// </summary>
        public ICommand IniciarEdicaoCommand
        {
            get
            {
                return _IniciarEdicaoCommand ?? (_IniciarEdicaoCommand = new CommandHandler(() => IniciarEdicaoCommandExecute()));
            }
        }
        /// <summary>
        /// Iniciar modo de edição
        /// </summary>
        private async void IniciarEdicaoCommandExecute()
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
                    ComandoExecutado = _IniciarEdicaoCommand;
                    // An order with a positive Id must be Pendente and needs NivelAlterar; a null
                    // or new order needs NivelCadastrar. The status check comes first, so a
                    // non-pending order reports its status even when the user also lacks the
                    // permission.
                    if (PedidoSelecionado?.Id > 0)
                    {
                        if (PedidoSelecionado.Status != CompraPedidoStatus.Pendente)
                            throw new ArgumentException("Não é possível alterar um pedido com status \"" + Funcoes.GetEnumDescription(PedidoSelecionado.Status) + "\"");
                        else if (!NivelAlterar)
                            throw new Exception("Usuário sem permissão para excutar esta ação");
                    }
                    else if (!NivelCadastrar)
                        throw new Exception("Usuário sem permissão para excutar esta ação");
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado) return;
                    // A null selection, for example after CancelarEdicao, is replaced by a blank
                    // order for the session's company before edit mode starts.
                    PedidoSelecionado = PedidoSelecionado ?? new CompraPedido() { IdEmpresa = Sessao.Current.Acesso.Empresa.Id };
                    // Turning edit mode on also clears IsValor2 through the IsEditando setter.
                    IsEditando = true;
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
        /// <summary>
        /// Cancelar modo de edição
        /// </summary>
        public ICommand CancelarEdicaoCommand
        {
            get
            {
                return _CancelarEdicaoCommand ?? (_CancelarEdicaoCommand = new CommandHandler(() => CancelarEdicaoCommandExecute()));
            }
        }
        /// <summary>
        /// Cancelar modo de edição
        /// </summary>
        private async void CancelarEdicaoCommandExecute()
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
                    ComandoExecutado = _CancelarEdicaoCommand;
                    // No permission check: leaving edit mode is open to any user.
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado) return;
                    // Discards the displayed order and item instead of reloading them, so unsaved
                    // changes leave the view and PedidoSelecionado stays null until a load or
                    // IniciarEdicao.
                    PedidoSelecionado = null;
                    PedidoItemSelecionado = null;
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
        /// <summary>
        /// Adicionar produto
        /// </summary>
        public ICommand AdicionarProdutoCommand
        {
            // The command parameter arrives as produto but is not used; the products are read from
            // Tag instead.
            get { return _AdicionarProdutoCommand ?? (_AdicionarProdutoCommand = new CommandHandler(produto => AdicionarProdutoCommandExecute())); }
        }
        /// <summary>
        /// Adicionar produto
        /// </summary>
        private async void AdicionarProdutoCommandExecute()
        {
            // Refused outside edit mode, since the item list may only change during editing.
            if (IsBusy || IsNotEditando) return;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, processando...";
                    CanExecuteAllCommands();
                    ComandoExecutado = _AdicionarProdutoCommand;
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado) return;

                    // Copies the current items, appends the new ones and then assigns the copy, so
                    // Itens receives a new list reference rather than being changed in place.
                    List<CompraPedidoItem> itens = new List<CompraPedidoItem>();
                    itens.AddRange(PedidoSelecionado.Itens);
                    using (Conexao _cnn = new Conexao())
                    {
                        // Tag must hold an IEnumerable<Produto>: null throws
                        // NullReferenceException and another type throws InvalidCastException.
                        // Either way the catch reports it and the order is unchanged, because
                        // Itens is only assigned after the loop.
                        foreach (Produto produto in (IEnumerable<Produto>)Tag)
                        {
                            // Each item gets its order and product before
                            // CompraPedidoItemBll.Calcular runs on the shared connection.
                            CompraPedidoItem item = new CompraPedidoItem() { Pedido = PedidoSelecionado, Produto = produto };
                            CompraPedidoItemBll.Calcular(item, _cnn);
                            itens.Add(item);
                        }
                    }
                    PedidoSelecionado.Itens = itens;
                    // Selects the last item, which is the last product added; with an empty Tag it
                    // is the order's existing last item, or null.
                    PedidoItemSelecionado = PedidoSelecionado.Itens.LastOrDefault();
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
        /// <summary>
        /// Alterar produto
        /// </summary>
        public ICommand AlterarProdutoCommand
        {
            get { return _AlterarProdutoCommand ?? (_AlterarProdutoCommand = new CommandHandler(produto => AlterarProdutoCommandExecute())); }
        }
        /// <summary>
        /// Alterar produto
        /// </summary>
        private async void AlterarProdutoCommandExecute()
        {
            if (IsBusy || IsNotEditando) return;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, processando...";
                    CanExecuteAllCommands();
                    ComandoExecutado = _AlterarProdutoCommand;
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado) return;

                    // Replaces the selected item's position with PedidoItemAlterando, changing the
                    // list in place rather than assigning a new one. If the selected item is not
                    // in the list, IndexOf gives -1, the indexer throws
                    // ArgumentOutOfRangeException and the catch reports it.
                    var i = PedidoSelecionado.Itens.IndexOf(PedidoItemSelecionado);
                    PedidoSelecionado.Itens[i] = PedidoItemAlterando;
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
        /// <summary>
        /// Adicionar encomendas no pedido de compra
        /// </summary>
        public ICommand AdicionarEncomendasCommand
        {
            // The command parameter is passed on as the list of sale items to add.
            get { return _AdicionarEncomendasCommand ?? (_AdicionarEncomendasCommand = new CommandHandler(itens => AdicionarEncomendasCommandExecute(itens))); }
        }
        /// <summary>
        /// Adicionar encomendas no pedido de compra
        /// </summary>
        private async void AdicionarEncomendasCommandExecute(object itens)
        {
            if (IsBusy || IsNotEditando) return;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, processando...";
                    CanExecuteAllCommands();
                    ComandoExecutado = _AdicionarEncomendasCommand;
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado) return;

                    // Warnings start empty on each run and collect one message for each sale item
                    // that is skipped.
                    AvisosComando = string.Empty;
                    // FindAll with an always-true predicate returns a shallow copy of the item
                    // list, which the loop appends to.
                    var pedidoItems = PedidoSelecionado.Itens.FindAll(i => true);
                    using (Conexao _cnn = new Conexao())
                    {
                        // itens must be a List<VendaItem>. Only the Id of each entry is used: the
                        // sale item is reloaded from the database, then its product, sale and the
                        // sale's client are loaded on the same connection.
                        for (int i = 0; i < ((List<VendaItem>)itens).Count; i++)
                        {
                            var item = new VendaItemDal(_cnn).Carregar((itens as List<VendaItem>)[i].Id, CargaBusca.Simples);
                            item.Produto = new ProdutoDal(_cnn).Carregar(item.Produto.Id, CargaBusca.Simples);
                            item.Venda = new VendaDal(_cnn).Carregar(item.Venda.IdEmpresa, item.Venda.Id, CargaBusca.Simples);
                            item.Venda.Cliente = new PessoaDal(_cnn).Carregar(item.Venda.Cliente.Id, CargaBusca.Simples);
                            // Sale items with nothing left to buy (SaldoEncomendaComprar zero or
                            // less) are named in AvisosComando and skipped; the rest become order
                            // items through CompraPedidoItemBll.Novo. Example: three sale items
                            // with balances 2, 0 and 5 add two order items and one warning.
                            if (item.SaldoEncomendaComprar <= 0)
                                AvisosComando += $"Item #ID {item.Id}, produto \"{item.Produto.Nome}\" não está pendente para compra";
                            else
                            {
                                CompraPedidoItem pedidoItem = CompraPedidoItemBll.Novo(PedidoSelecionado, item, _cnn);
                                pedidoItems.Add(pedidoItem);
                            }
                        }
                    }
                    // Assigned only after all sale items were processed; an exception part-way
                    // leaves Itens as it was, even though earlier order items were already built.
                    PedidoSelecionado.Itens = pedidoItems;
                    PedidoItemSelecionado = PedidoSelecionado.Itens.LastOrDefault();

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
        /// <summary>
        /// Adicionar ocorrências no pedido de compra
        /// </summary>
        public ICommand AdicionarOcorrenciasCommand
        {
            get { return _AdicionarOcorrenciasCommand ?? (_AdicionarOcorrenciasCommand = new CommandHandler(() => AdicionarOcorrenciasCommandExecute())); }
        }
        /// <summary>
        /// Adicionar ocorrências no pedido de compra
        /// </summary>
        private async void AdicionarOcorrenciasCommandExecute()
        {
            if (IsBusy || IsNotEditando) return;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, processando...";
                    CanExecuteAllCommands();
                    ComandoExecutado = _AdicionarOcorrenciasCommand;
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado) return;

                    AvisosComando = string.Empty;
                    var pedidoItems = PedidoSelecionado.Itens.FindAll(i => true);
                    // Occurrences come from Tag, which must hold a List<Ocorrencia>; each one is
                    // reloaded by Id with a full load.
                    var ocorrencias = (List<Ocorrencia>)Tag;
                    using (Conexao _cnn = new Conexao())
                    {
                        for (int i = 0; i < ocorrencias.Count; i++)
                        {
                            var ocorrencia = new OcorrenciaDal(_cnn).Carregar(ocorrencias[i].Id, CargaBusca.Completa);
                            // Occurrences not pending purchase are named in AvisosComando instead
                            // of being added; the others become order items through
                            // CompraPedidoItemBll.Novo.
                            if (!ocorrencia.IsPendenteCompra)
                                AvisosComando += $"Ocorrêcia #ID {ocorrencia.Id}, produto \"{ocorrencia.Produto.Nome}\" não está pendente para compra";
                            else
                            {
                                CompraPedidoItem pedidoItem = CompraPedidoItemBll.Novo(PedidoSelecionado, ocorrencia, _cnn);
                                pedidoItems.Add(pedidoItem);
                            }
                        }
                    }
                    // As with sale items, the copy replaces Itens only after the loop ends without
                    // an exception.
                    PedidoSelecionado.Itens = pedidoItems;
                    PedidoItemSelecionado = PedidoSelecionado.Itens.LastOrDefault();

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
        /// <summary>
        /// Remover produto
        /// </summary>
        public ICommand RemoverItemCommand
        {
            get { return _RemoverItemCommand ?? (_RemoverItemCommand = new CommandHandler(() => RemoverItemCommandExecute())); }
        }
        /// <summary>
        /// Remover produto
        /// </summary>
        private async void RemoverItemCommandExecute()
        {
            if (IsBusy || IsNotEditando) return;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, processando...";
                    CanExecuteAllCommands();
                    ComandoExecutado = _RemoverItemCommand;
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado) return;

                    // Works on a copy: removing an item not in the list, or a null selection,
                    // leaves the copy unchanged and does not throw.
                    List<CompraPedidoItem> itens = new List<CompraPedidoItem>(PedidoSelecionado.Itens);
                    itens.Remove(PedidoItemSelecionado);
                    // Itens is assigned null and then the new list, so its setter runs twice with
                    // different values.
                    PedidoSelecionado.Itens = null;
                    PedidoSelecionado.Itens = itens;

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
        /// <summary>
        /// Calcular valores do item
        /// </summary>
        public ICommand CalcularItemCommand
        {
            get { return _CalcularItemCommand ?? (_CalcularItemCommand = new CommandHandler(() => CalcularItemCommandExecute())); }
        }
        /// <summary>
        /// Calcular valores do item
        /// </summary>
        private async void CalcularItemCommandExecute()
        {
            if (IsBusy || IsNotEditando) return;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, processando...";
                    CanExecuteAllCommands();
                    ComandoExecutado = _AdicionarEncomendasCommand;
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado) return;

                    using (Conexao _cnn = new Conexao())
                    {
                        // Links the selected item to the displayed order before recalculating it;
                        // a null selection throws NullReferenceException, which the catch reports.
                        PedidoItemSelecionado.Pedido = PedidoSelecionado;
                        CompraPedidoItemBll.Calcular(PedidoItemSelecionado, _cnn);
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
        /// <summary>
        /// Carregar detalhes do pedido
        /// </summary>
        public ICommand CarregarPedidoCommand
        {
            // The command parameter is the order Id.
            get { return _CarregarPedidoCommand ?? (_CarregarPedidoCommand = new CommandHandler(id => CarregarPedidoCommandExecute(id))); }
        }
        /// <summary>
        /// Carregar detalhes do pedido
        /// </summary>
        private async void CarregarPedidoCommandExecute(object id)
        {
            // Refused while editing, so a load cannot overwrite an order with unsaved changes.
            if (IsBusy || IsEditando) return;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, carregando...";
                    CanExecuteAllCommands();
                    ComandoExecutado = _CarregarPedidoCommand;
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado) return;

                    CompraPedido p = null;
                    using (Conexao _cnn = new Conexao())
                    {
                        // id must be a boxed long: unboxing a boxed int with (long) throws
                        // InvalidCastException, which the catch reports. The company always comes
                        // from the session.
                        p = new CompraPedidoDal(_cnn).Carregar(Sessao.Current.Acesso.Empresa.Id, (long)id, CargaBusca.Simples);
                        if (p != null)
                        {
                            // The header is loaded lightly, then its supplier, invoices and items
                            // (full load) are filled in on the same connection.
                            p.Fornecedor = new PessoaDal(_cnn).Carregar(p.Fornecedor.Id, CargaBusca.Simples);
                            p.Faturas = new CompraPedidoFaturaDal(_cnn).Listar(p, null, null, CargaBusca.Simples);
                            p.Itens = new CompraPedidoItemDal(_cnn).Listar(p, null, null, null, null, null, null, null, null, CargaBusca.Completa);
                            // Only items linked to a sale item with a positive Id get their sale
                            // and the sale's client reloaded; the others keep what the item list
                            // returned.
                            foreach (CompraPedidoItem pItem in p.Itens.Where(i=> i.VendaItem?.Id > 0))
                            {
                                pItem.VendaItem.Venda = new VendaDal(_cnn).Carregar(pItem.VendaItem.Venda.IdEmpresa, pItem.VendaItem.Venda.Id, CargaBusca.Simples);
                                pItem.VendaItem.Venda.Cliente = new PessoaDal(_cnn).Carregar(pItem.VendaItem.Venda.Cliente.Id, CargaBusca.Simples);
                            }
                        }
                    }
                    // The not-found check runs after the connection is disposed; its message
                    // becomes RespostaComando and the previous order stays displayed.
                    if (p == null)
                        throw new ArgumentException("Pedido de compra não encontrado");
                    PedidoSelecionado = p;
                    // Selects the last item, or null when the order has none.
                    PedidoItemSelecionado = PedidoSelecionado.Itens.LastOrDefault();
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
        /// <summary>
        /// Gerar parcelas
        /// </summary>
        public ICommand GerarParcelasCommand
        {
            // The parameter is converted with ToString and passed to
            // NegociacaoBll.CalcularVencimentos; each returned due date becomes one installment.
            get { return _GerarParcelasCommand ?? (_GerarParcelasCommand = new CommandHandler(strparcelas => GerarParcelasCommandExecute(strparcelas))); }
        }
        /// <summary>
        /// Gerar parcelas
        /// </summary>
        private async void GerarParcelasCommandExecute(object strparcelas)
        {
            if (IsBusy || IsNotEditando) return;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, gerando...";
                    CanExecuteAllCommands();
                    ComandoExecutado = _GerarParcelasCommand;
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado) return;

                    // The due dates are computed before Faturas is cleared, so a parameter the
                    // calculation rejects leaves the existing installments in place, while an
                    // error later in the method leaves Faturas empty.
                    List<DateTime> dataVencimentos = NegociacaoBll.CalcularVencimentos(strparcelas.ToString());
                    PedidoSelecionado.Faturas = new List<CompraPedidoFatura>();
                    List<CompraPedidoFatura> faturas = new List<CompraPedidoFatura>();
                    foreach (var vencimento in dataVencimentos)
                    {
                        CompraPedidoFatura fatura = new CompraPedidoFatura()
                        {
                            Pedido = PedidoSelecionado,
                            Documento = $"{(faturas.Count + 1):D3}/{dataVencimentos.Count}",
                            Vencimento = vencimento,
                            Valor = Funcoes.Arredondar(PedidoSelecionado.Total / dataVencimentos.Count, 2)
                        };
                        faturas.Add(fatura);
                    }
                    // The last installment absorbs the rounding difference so the installments add
                    // up to the rounded total. Example: a total of 100 over 3 dates gives 33.33
                    // each, summing to 99.99, so the last becomes 33.34.
                    faturas.LastOrDefault().Valor += Funcoes.Arredondar(PedidoSelecionado.Total, 2) - faturas.Sum(f => f.Valor);
                    PedidoSelecionado.Faturas = faturas;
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
        /// <summary>
        /// Remover itens pendentes de compra
        /// </summary>
        public ICommand RemoverItensPendentesCommand
        {
            get { return _RemoverItensPendentesCommand ?? (_RemoverItensPendentesCommand = new CommandHandler(() => RemoverItensPendentesCommandExecute())); }
        }
        /// <summary>
        /// Remover itens pendentes de compra
        /// </summary>
        private async void RemoverItensPendentesCommandExecute()
        {
            // Like the other bulk removals, runs only when not editing.
            if (IsBusy || IsEditando) return;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, processando...";
                    CanExecuteAllCommands();
                    ComandoExecutado = _RemoverItensPendentesCommand;
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado) return;

                    AvisosComando = string.Empty;
                    // Items with QuantidadeAtendido above zero are named in a warning and are
                    // never removed by the RemoveAll below.
                    var faturados = PedidoSelecionado.Itens.FindAll(i => i.QuantidadeAtendido > 0);
                    if (faturados.Count > 0)
                        AvisosComando += $"Itens já com operações de estoque ou financeiro lançadas! \"{string.Join("\", \"", faturados.Select(i => i.Produto.Nome))}\"" + Environment.NewLine;
                    // Items without a linked sale item (null or Id 0) are named as removed; an
                    // item in both groups appears in both messages but is kept.
                    var pendentes = PedidoSelecionado.Itens.FindAll(i => i.VendaItem == null || i.VendaItem.Id == 0);
                    if (pendentes.Count > 0)
                        AvisosComando += $"Itens removidos por estarem com saldo pendente de compra! \"{string.Join("\", \"", pendentes.Select(i => i.Produto.Nome))}\"" + Environment.NewLine;
                    // Removes in place, without assigning a new list. Example: items A (no sale, 0
                    // attended), B (no sale, 2 attended) and C (sale item 7, 0 attended) leave B
                    // and C, and both warnings name B.
                    PedidoSelecionado.Itens.RemoveAll(i => i.QuantidadeAtendido == 0 && (i.VendaItem == null || i.VendaItem.Id == 0));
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
        /// <summary>
        /// Remover itens sem vendas
        /// </summary>
        public ICommand RemoverItensSemVendaCommand
        {
            get { return _RemoverItensSemVendaCommand ?? (_RemoverItensSemVendaCommand = new CommandHandler(() => RemoverItensSemVendaCommandExecute())); }
        }
        /// <summary>
        /// Remover itens sem vendas
        /// </summary>
        private async void RemoverItensSemVendaCommandExecute()
        {
            if (IsBusy || IsEditando) return;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, processando...";
                    CanExecuteAllCommands();
                    ComandoExecutado = _RemoverItensSemVendaCommand;
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado) return;

                    AvisosComando = string.Empty;
                    var faturados = PedidoSelecionado.Itens.FindAll(i => i.QuantidadeAtendido > 0);
                    if (faturados.Count > 0)
                        AvisosComando += $"Itens já com operações de estoque ou financeiro lançadas! \"{string.Join("\", \"", faturados.Select(i => i.Produto.Nome))}\"" + Environment.NewLine;
                    // Picks items linked to a sale item with a positive Id; the RemoveAll below
                    // removes those among them with nothing attended.
                    var encomendas = PedidoSelecionado.Itens.FindAll(i => i.VendaItem?.Id > 0);
                    if (encomendas.Count > 0)
                        AvisosComando += $"Itens removidos por estarem com ligados a uma venda! \"{string.Join("\", \"", encomendas.Select(i => i.Produto.Nome))}\"" + Environment.NewLine;
                    // Example: an item linked to sale item 12 with 0 attended is removed, one with
                    // 3 attended is kept and named in both warnings, and items without a sale link
                    // stay.
                    PedidoSelecionado.Itens.RemoveAll(i => i.QuantidadeAtendido == 0 && i.VendaItem != null && i.VendaItem.Id > 0);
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
        /// <summary>
        /// Remover itens com venda cancelada
        /// </summary>
        public ICommand RemoverItensVendaCanceladaCommand
        {
            get { return _RemoverItensVendaCanceladaCommand ?? (_RemoverItensVendaCanceladaCommand = new CommandHandler(() => RemoverItensVendaCanceladaCommandExecute())); }
        }
        /// <summary>
        /// Remover itens com venda cancelada
        /// </summary>
        private async void RemoverItensVendaCanceladaCommandExecute()
        {
            if (IsBusy || IsEditando) return;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, processando...";
                    CanExecuteAllCommands();
                    ComandoExecutado = _RemoverItensVendaCanceladaCommand;
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado) return;

                    AvisosComando = string.Empty;
                    var faturados = PedidoSelecionado.Itens.FindAll(i => i.QuantidadeAtendido > 0);
                    if (faturados.Count > 0)
                        AvisosComando += $"Itens já com operações de estoque ou financeiro lançadas! \"{string.Join("\", \"", faturados.Select(i => i.Produto.Nome))}\"" + Environment.NewLine;
                    // Picks items whose linked sale item is Cancelado; items without a link are
                    // not touched.
                    var cancelados = PedidoSelecionado.Itens.FindAll(i => i.VendaItem?.Cancelado == true);
                    if (cancelados.Count > 0)
                        AvisosComando += $"Itens removidos por estarem com vendas canceladas! \"{string.Join("\", \"", cancelados.Select(i => i.Produto.Nome))}\"" + Environment.NewLine;
                    // Removes cancelled-sale items with nothing attended; those with
                    // QuantidadeAtendido above zero stay and appear in both warnings.
                    PedidoSelecionado.Itens.RemoveAll(i => i.QuantidadeAtendido == 0 && i.VendaItem != null && i.VendaItem.Cancelado);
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
        /// <summary>
        /// Valor 1 Ou 2
        /// </summary>
        public ICommand Valor1Ou2Command
        {
            get { return _Valor1Ou2Command ?? (_Valor1Ou2Command = new CommandHandler(() => Valor1Ou2CommandExecute())); }
        }
        /// <summary>
        /// Valor 1 Ou 2
        /// </summary>
        private async void Valor1Ou2CommandExecute()
        {
            if (IsBusy || IsNotEditando) return;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, calculando...";
                    CanExecuteAllCommands();
                    ComandoExecutado = _Valor1Ou2Command;
                    // The toggle is gated on the cancel permission.
                    if (!NivelCancelar)
                        throw new Exception("Usuário sem permissão para excutar esta ação");
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado) return;
                    // IsValor2 == false is true only when IsValor2 is false, so the toggle goes
                    // null to false, false to true and true to false; after entering edit mode the
                    // first press gives false.
                    IsValor2 = IsValor2 == false;
                    using (Conexao _cnn = new Conexao())
                    {
                        // All items are recalculated on one connection: true uses CalcularFrio and
                        // false uses CalcularQuente.
                        foreach (CompraPedidoItem item in PedidoSelecionado.Itens)
                        {
                            if (IsValor2 == true)
                                CompraPedidoItemBll.CalcularFrio(item, _cnn);
                            else if (IsValor2 == false)
                                CompraPedidoItemBll.CalcularQuente(item, _cnn);
                            else
                                CompraPedidoItemBll.Calcular(item, _cnn);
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
        /// <summary>
        /// Inicializar
        /// </summary>
        public ICommand InicializarCommand
        {
            // The parameter is expected to be a CompraPedido; any other object is treated as null
            // by the as casts below.
            get { return _InicializarCommand ?? (_InicializarCommand = new CommandHandler(pedido => InicializarCommandExecute(pedido))); }
        }
        /// <summary>
        /// Inicializar
        /// </summary>
        private async void InicializarCommandExecute(object pedido)
        {
            if (IsBusy) return;
            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, inicializando...";
                    CanExecuteAllCommands();
                    ComandoExecutado = _InicializarCommand;

                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado) return;

                    // Only an order with a positive Id is reloaded in full from the database,
                    // using its own company and Id rather than the session's.
                    if ((pedido as CompraPedido)?.Id > 0)
                    {
                        using (Conexao _cnn = new Conexao())
                        {
                            pedido = new CompraPedidoDal(_cnn).Carregar((pedido as CompraPedido).IdEmpresa, (pedido as CompraPedido).Id, CargaBusca.Completa);
                        }
                        // Enters edit mode when the reload found the order; if it returned null,
                        // pedido becomes null and IsEditando is set to false.
                        IsEditando = (pedido as CompraPedido)?.Id > 0;
                    }
                    // A null or non-order parameter, or an order not found, falls back to new
                    // CompraPedido() with default values; an order with Id 0 is used as passed and
                    // the editing state is left unchanged.
                    PedidoSelecionado = (pedido as CompraPedido) ?? new CompraPedido();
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
        #endregion Comandos
    }
}
