/*
 * Drives a window for Conta records: it searches, loads, saves and deletes them, and works with
 * boletos issued through an API for a chosen account. Each command is a lazily created ICommand
 * whose Execute method refuses to start while IsBusy and runs its work inside Task.Run. The work
 * follows the same steps each time: set the wait text and ComandoExecutado, raise the
 * before-event, stop if ComandoCancelado, do the work, then set Sucesso or RespostaComando. A
 * finally block then clears IsBusy, renotifies the Permite flags and raises the after-event. The
 * API-boleto commands share ContaApiFiltro, the date filters and the Emitidos, Descontados and
 * Liquidados lists that PesquisarEmissoesViaApiCommand fills, and several of them rerun that
 * search when they finish. Results go back to the view through Tag, whose type differs from
 * command to command.
 */
using Lorlaren.Business;
using Lorlaren.Boleto;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.ConsultaPublica;
using Lorlaren.Tools;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Lorlaren.UI.ViewModel
{
    /// <summary>
    /// State lives in private fields behind setters that raise no notification when the value is
    /// unchanged, so assigning the same reference or value again is silent; the computed Permite
    /// properties are notified from the setters they depend on.
    /// </summary>
    public class Conta_ViewModel : Base_ViewModel
    {
        #region [Atributos de validação de nível de acesso a funcionalidades da janela]
        /// <summary>
        /// The Nivel fields are filled once in the constructor from Sessao.Current and nothing else
        /// in this class writes them, while _Editando changes only in InicializarCommand.
        /// </summary>
        private Boolean _NivelCadastrar;
        private Boolean _NivelAlterar;
        private Boolean _NivelVisualizar;
        private Boolean _NivelExcluir;
        private Boolean _NivelEmitirBoleto;
        private Boolean _NivelOutrasEmpresasFaturaBoleto;
        private Boolean _NivelDescontarBoleto;
        private Boolean _NivelGerenciarBoletosApi;
        private Boolean _Editando;

        /// <summary>
        /// Each Nivel setter also raises notices for the computed Permite properties that read it,
        /// because those have no backing field of their own; for example, changing NivelCadastrar
        /// notifies PermiteCadastrar and PermiteSalvar as well.
        /// </summary>
        private Boolean NivelCadastrar { get { return _NivelCadastrar; } set { if (_NivelCadastrar == value) { return; } _NivelCadastrar = value; Lorlaren_NotifyPropertyChanged(nameof(PermiteCadastrar)); Lorlaren_NotifyPropertyChanged(nameof(PermiteSalvar)); Lorlaren_NotifyPropertyChanged(nameof(NivelCadastrar)); } }
        private Boolean NivelAlterar { get { return _NivelAlterar; } set { if (_NivelAlterar == value) { return; } _NivelAlterar = value; Lorlaren_NotifyPropertyChanged(nameof(PermiteAlterarOuVisualizar)); Lorlaren_NotifyPropertyChanged(nameof(PermiteSalvar)); Lorlaren_NotifyPropertyChanged(nameof(NivelAlterar)); } }
        private Boolean NivelVisualizar { get { return _NivelVisualizar; } set { if (_NivelVisualizar == value) { return; } _NivelVisualizar = value; Lorlaren_NotifyPropertyChanged(nameof(PermiteAlterarOuVisualizar)); Lorlaren_NotifyPropertyChanged(nameof(NivelVisualizar)); } }
        private Boolean NivelExcluir { get { return _NivelExcluir; } set { if (_NivelExcluir == value) { return; } _NivelExcluir = value; Lorlaren_NotifyPropertyChanged(nameof(PermiteExcluir)); Lorlaren_NotifyPropertyChanged(nameof(NivelExcluir)); } }
        private Boolean NivelEmitirBoleto { get { return _NivelEmitirBoleto; } set { if (_NivelEmitirBoleto == value) { return; } _NivelEmitirBoleto = value; Lorlaren_NotifyPropertyChanged(nameof(NivelEmitirBoleto)); } }
        private Boolean NivelOutrasEmpresasFaturaBoleto { get { return _NivelOutrasEmpresasFaturaBoleto; } set { if (_NivelOutrasEmpresasFaturaBoleto == value) { return; } _NivelOutrasEmpresasFaturaBoleto = value; Lorlaren_NotifyPropertyChanged(nameof(NivelOutrasEmpresasFaturaBoleto)); } }
        private Boolean NivelDescontarBoleto { get { return _NivelDescontarBoleto; } set { if (_NivelDescontarBoleto == value) { return; } _NivelDescontarBoleto = value; Lorlaren_NotifyPropertyChanged(nameof(NivelDescontarBoleto)); } }
        private Boolean NivelGerenciarBoletosApi { get { return _NivelGerenciarBoletosApi; } set { if (_NivelGerenciarBoletosApi == value) { return; } _NivelGerenciarBoletosApi = value; Lorlaren_NotifyPropertyChanged(nameof(PermiteGerenciarBoletosApi)); Lorlaren_NotifyPropertyChanged(nameof(NivelGerenciarBoletosApi)); } }
        /// <summary>
        /// Editando tells SalvarCommand and PermiteSalvar which permission applies: true means the
        /// selected Conta was loaded with an Id above zero, false means a new record.
        /// </summary>
        private Boolean Editando { get { return _Editando; } set { if (_Editando == value) { return; } _Editando = value; Lorlaren_NotifyPropertyChanged(nameof(PermiteSalvar)); Lorlaren_NotifyPropertyChanged(nameof(Editando)); } }
        /// <summary>
        /// Every Permite flag ends in !IsBusy, so all of them read false while a command runs; as
        /// computed values they are re-read by bindings only when a notice names them, which
        /// CanExecuteAllCommands raises around each command.
        /// </summary>
        public Boolean PermiteCadastrar => NivelCadastrar && !IsBusy;
        public Boolean PermiteAlterarOuVisualizar => (NivelVisualizar || NivelAlterar) && !IsBusy;
        public Boolean PermiteExcluir => NivelExcluir && !IsBusy;
        /// <summary>
        /// Worked case: a user with NivelCadastrar true and NivelAlterar false gets true here for a
        /// new record (Editando false) and false once an existing one is loaded (Editando true),
        /// matching the check SalvarCommand makes before saving.
        /// </summary>
        public Boolean PermiteSalvar => ((Editando && NivelAlterar) || (!Editando && NivelCadastrar)) && !IsBusy;
        /// <summary>
        /// The ?. turns a null ContaSelecionada into a null FormaEmissaoBoleto, which compares
        /// unequal to Api, so the result is false.
        /// </summary>
        public Boolean PermiteConsultarLiquidados => ContaSelecionada?.FormaEmissaoBoleto == FormaEmissaoBoleto.Api && !IsBusy;
        public Boolean PermiteGerenciarBoletosApi => NivelGerenciarBoletosApi && !IsBusy;
        #endregion

        /// <summary>
        /// Reads every access flag first, then sets filters and lists so bindings never start from
        /// a null list; the Empresas query runs synchronously on the calling thread with its own
        /// connection, disposed right after.
        /// </summary>
        public Conta_ViewModel()
        {
            // Atributos de validação de nível de acesso a funcionalidades da janela ------
            NivelCadastrar = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivContaCadastrar);
            NivelVisualizar = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivContaVisualizar);
            NivelAlterar = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivContaAlterar);
            NivelExcluir = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivContaExcluir);
            NivelEmitirBoleto = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivContasReceberEmitirBoleto);
            NivelOutrasEmpresasFaturaBoleto = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivContasReceberOutrasEmpresas);
            NivelDescontarBoleto = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivContasReceberDescontar);
            NivelGerenciarBoletosApi = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivContaGerenciarBoletosEmitidosApi);

            // The company filter starts at the logged-in company, so the first search is limited
            // to it until the user changes or clears FiltroEmpresa.
            FiltroEmpresa = Sessao.Current.Acesso.Empresa.Id;
            using (Conexao cnx = new Conexao())
            {
                Empresas = new EmpresaDal(cnx).Listar(AtivoInativo.Ativo, CargaBusca.Simples);
            }
            // Searches start with active records only, while FiltroFormaEmissaoBoleto stays null.
            FiltroStatus = AtivoInativo.Ativo;
            ParametroBusca = String.Empty;
            // A blank Conta tied to the session company is assigned up front so IsBoletoViaApi,
            // which reads ContaSelecionada without a null check, has an object to read.
            ContaSelecionada = new Conta() { IdEmpresa = Sessao.Current.Acesso.Empresa.Id };
            Contas = new List<Conta>();

            // Default API search window: one calendar month before now up to now, both from the
            // local clock at construction.
            DataIBoletoApiFiltro = DateTime.Now.AddMonths(-1);
            DataFBoletoApiFiltro = DateTime.Now;
            Emitidos = new List<FaturaBoleto>();
            Descontados = new List<FaturaBoleto>();
            Liquidados = new List<FaturaBoleto>();
            TipoFiltroDataSelecionado = TipoFiltroDataFaturaBoleto.Vencimento;
        }

        #region [= = = = = = = =  Propriedades = = = = = = = = = =]
        private String _ParametroBusca;
        private Nullable<Int32> _FiltroEmpresa;
        private Nullable<AtivoInativo> _FiltroStatus;
        private Nullable<FormaEmissaoBoleto> _FiltroFormaEmissaoBoleto;
        private Conta _ContaSelecionada;
        private List<Conta> _Contas;
        private ContaRemessa _RemessaSelecionada;
        private TipoFiltroDataFaturaBoleto _TipoFiltroDataSelecionado;
        private DateTime _DataIBoletoApiFiltro;
        private DateTime _DataFBoletoApiFiltro;
        private Conta _ContaApiFiltro;
        private List<FaturaBoleto> _Emitidos;
        private List<FaturaBoleto> _Descontados;
        private List<FaturaBoleto> _Liquidados;
        private FaturaBoleto _BoletoApiSelecionado;

        /// <summary>
        /// ParametroBusca uses ordinal comparison, so a change of letter case alone counts as a
        /// change and raises a notice.
        /// </summary>
        public String ParametroBusca { get { return _ParametroBusca; } set { if (String.Equals(_ParametroBusca, value, StringComparison.Ordinal)) { return; } _ParametroBusca = value; Lorlaren_NotifyPropertyChanged(nameof(ParametroBusca)); } }
        public Nullable<Int32> FiltroEmpresa { get { return _FiltroEmpresa; } set { if (Nullable.Equals(_FiltroEmpresa, value)) { return; } _FiltroEmpresa = value; Lorlaren_NotifyPropertyChanged(nameof(FiltroEmpresa)); } }
        public Nullable<AtivoInativo> FiltroStatus { get { return _FiltroStatus; } set { if (Nullable.Equals(_FiltroStatus, value)) { return; } _FiltroStatus = value; Lorlaren_NotifyPropertyChanged(nameof(FiltroStatus)); } }
        public Nullable<FormaEmissaoBoleto> FiltroFormaEmissaoBoleto { get { return _FiltroFormaEmissaoBoleto; } set { if (Nullable.Equals(_FiltroFormaEmissaoBoleto, value)) { return; } _FiltroFormaEmissaoBoleto = value; Lorlaren_NotifyPropertyChanged(nameof(FiltroFormaEmissaoBoleto)); } }
        /// <summary>
        /// Changing the selected Conta also notifies PermiteConsultarLiquidados and IsBoletoViaApi,
        /// since both are computed from its FormaEmissaoBoleto.
        /// </summary>
        public Conta ContaSelecionada { get { return _ContaSelecionada; } set { if (Object.Equals(_ContaSelecionada, value)) { return; } _ContaSelecionada = value; Lorlaren_NotifyPropertyChanged(nameof(PermiteConsultarLiquidados)); Lorlaren_NotifyPropertyChanged(nameof(IsBoletoViaApi)); Lorlaren_NotifyPropertyChanged(nameof(ContaSelecionada)); } }
        public List<Conta> Contas { get { return _Contas; } set { if (Object.Equals(_Contas, value)) { return; } _Contas = value; Lorlaren_NotifyPropertyChanged(nameof(Contas)); } }
        /// <summary>
        /// Filled once in the constructor with active companies loaded with CargaBusca.Simples;
        /// nothing else in this class reloads it.
        /// </summary>
        public List<Empresa> Empresas { get { return _Empresas; } set { if (Object.Equals(_Empresas, value)) { return; } _Empresas = value; Lorlaren_NotifyPropertyChanged(nameof(Empresas)); } }
        private List<Empresa> _Empresas;
        public ContaRemessa RemessaSelecionada { get { return _RemessaSelecionada; } set { if (Object.Equals(_RemessaSelecionada, value)) { return; } _RemessaSelecionada = value; Lorlaren_NotifyPropertyChanged(nameof(RemessaSelecionada)); } }
        public TipoFiltroDataFaturaBoleto TipoFiltroDataSelecionado { get { return _TipoFiltroDataSelecionado; } set { if (_TipoFiltroDataSelecionado == value) { return; } _TipoFiltroDataSelecionado = value; Lorlaren_NotifyPropertyChanged(nameof(TipoFiltroDataSelecionado)); } }
        public DateTime DataIBoletoApiFiltro { get { return _DataIBoletoApiFiltro; } set { if (DateTime.Equals(_DataIBoletoApiFiltro, value)) { return; } _DataIBoletoApiFiltro = value; Lorlaren_NotifyPropertyChanged(nameof(DataIBoletoApiFiltro)); } }
        public DateTime DataFBoletoApiFiltro { get { return _DataFBoletoApiFiltro; } set { if (DateTime.Equals(_DataFBoletoApiFiltro, value)) { return; } _DataFBoletoApiFiltro = value; Lorlaren_NotifyPropertyChanged(nameof(DataFBoletoApiFiltro)); } }
        /// <summary>
        /// ContaApiFiltro is separate from ContaSelecionada: the API-boleto list commands validate
        /// and query against this one, while editing and the liquidation queries use
        /// ContaSelecionada.
        /// </summary>
        public Conta ContaApiFiltro { get { return _ContaApiFiltro; } set { if (Object.Equals(_ContaApiFiltro, value)) { return; } _ContaApiFiltro = value; Lorlaren_NotifyPropertyChanged(nameof(ContaApiFiltro)); } }
        /// <summary>
        /// These three lists are replaced as a whole by PesquisarEmissoesViaApiCommand; the other
        /// API commands treat the items whose IsDestacadoProxy is true as the user's selection.
        /// </summary>
        public List<FaturaBoleto> Emitidos { get { return _Emitidos; } set { if (Object.Equals(_Emitidos, value)) { return; } _Emitidos = value; Lorlaren_NotifyPropertyChanged(nameof(Emitidos)); } }
        public List<FaturaBoleto> Descontados { get { return _Descontados; } set { if (Object.Equals(_Descontados, value)) { return; } _Descontados = value; Lorlaren_NotifyPropertyChanged(nameof(Descontados)); } }
        public List<FaturaBoleto> Liquidados { get { return _Liquidados; } set { if (Object.Equals(_Liquidados, value)) { return; } _Liquidados = value; Lorlaren_NotifyPropertyChanged(nameof(Liquidados)); } }
        public FaturaBoleto BoletoApiSelecionado { get { return _BoletoApiSelecionado; } set { if (Object.Equals(_BoletoApiSelecionado, value)) { return; } _BoletoApiSelecionado = value; Lorlaren_NotifyPropertyChanged(nameof(BoletoApiSelecionado)); } }

        /// <summary>
        /// Each read builds a fresh list of all enum values, so a binding that re-reads gets a new
        /// instance with the same content.
        /// </summary>
        public List<TipoFiltroDataFaturaBoleto> TiposFiltroDataFaturaBoleto { get { return Enum.GetValues(typeof(TipoFiltroDataFaturaBoleto)).Cast<TipoFiltroDataFaturaBoleto>().ToList(); } }
        public List<FormaEmissaoBoleto> FormasEmissaoBoleto { get { return Enum.GetValues(typeof(FormaEmissaoBoleto)).Cast<FormaEmissaoBoleto>().ToList(); } }
        public List<AmbienteAPI> AmbientesApi =>  Enum.GetValues(typeof(AmbienteAPI)).Cast<AmbienteAPI>().ToList();

        public Boolean IsBoletoViaApi => ContaSelecionada.FormaEmissaoBoleto == FormaEmissaoBoleto.Api;

        #endregion
        #region [= = = = = = = =  Métodos = = = = = = = = = =]
        /// <summary>
        /// Notifica os Commands ICommand's para executarem a ação CanExecute
        /// </summary>
        private void CanExecuteAllCommands()
        {
            // The names are passed as string literals rather than nameof, so renaming any of these
            // six properties means editing these strings too.
            Lorlaren_NotifyPropertyChanged("PermiteCadastrar");
            Lorlaren_NotifyPropertyChanged("PermiteAlterarOuVisualizar");
            Lorlaren_NotifyPropertyChanged("PermiteExcluir");
            Lorlaren_NotifyPropertyChanged("PermiteSalvar");
            Lorlaren_NotifyPropertyChanged("IsBoletoViaApi");
            Lorlaren_NotifyPropertyChanged("PermiteConsultarLiquidados");
        }
        #endregion
        #region [======================== Comandos ========================]
        /// <summary>
        /// Each command below is created on the first read of its property and cached in its field,
        /// so the view always binds to the same ICommand instance.
        /// </summary>
        private ICommand _BuscarCnpjCommand;
        public ICommand BuscarCnpjCommand
        {
            get { return _BuscarCnpjCommand ?? (_BuscarCnpjCommand = new CommandHandler(() => this.BuscarCnpjCommandExecute())); }
        }
        /// <summary>
        /// Checks the CNPJ held in ContaSelecionada.TitularCnpj and hands the whole Conta to
        /// CnpjService.ConsultarCnpj.
        /// </summary>
        private async void BuscarCnpjCommandExecute()
        {
            if (IsBusy) { return; }

            await Task.Run(() =>
            {
                try
                {
                    // ComandoExecutado is set before the before-event so listeners can tell which
                    // command is running.
                    ComandoExecutado = BuscarCnpjCommand;
                    // Valida se usuário tem permissão para gravar
                    AntesExecutarComandoRaise(this, new EventArgs());
                    // When ComandoCancelado is true right after the before-event the lambda
                    // returns here, yet finally still clears IsBusy and raises the after-event, so
                    // a cancelled run also produces an after-event.
                    if (ComandoCancelado) { return; }

                    // Unlike most commands here, IsBusy is raised only inside the task and after
                    // the before-event, so during that event the Permite flags still read as idle.
                    IsBusy = true; CanExecuteAllCommands();

                    TextoAguardar = $"Aguarde, buscando dados na sefaz..."; 

                    // Valida que o cnpj informado é um cnpj válido
                    if (!Tools.Funcoes.ValidarCpfCnpj(ContaSelecionada.TitularCnpj, false, false)) { throw new ArgumentException("O cnpj informado não é válido"); }

                    // Busca dados do cnpj informado
                    CnpjService.ConsultarCnpj(ContaSelecionada);

                    // This method does not clear Sucesso at the start, so on failure it keeps
                    // whatever value the previous command left there.
                    Sucesso = true;
                }
                catch (Exception e)
                {
                    // Catching every exception keeps the async void method from throwing to its
                    // caller; the message becomes RespostaComando and the exception is logged.
                    RespostaComando = e.Message;
                    Tools.Funcoes.GravarLog(e);
                }
                finally { IsBusy = false; CanExecuteAllCommands(); DepoisExecutarComandoRaise(this, new EventArgs()); }
            });
        }

        private ICommand _PesquisarCommand;
        public ICommand PesquisarCommand
        {
            get { return _PesquisarCommand ?? (_PesquisarCommand = new CommandHandler(() => this.PesquisarCommandExecute())); }
        }
        /// <summary>
        /// Runs the Conta search with the current company, text, status and emission-mode filters
        /// and replaces Contas with the result.
        /// </summary>
        private async void PesquisarCommandExecute()
        {
            if (IsBusy) { return; }
            // IsBusy is set before Task.Run so a second click arriving before the task starts is
            // already turned away by the check above; it is set again inside along with the
            // Permite notices.
            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true; CanExecuteAllCommands();
                    ComandoExecutado = _PesquisarCommand;
                    TextoAguardar = $"Aguarde, pesquisando...";

                    // Valida se usuário tem permissão para gravar
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado) { return; }
                    

                    // A null filter is passed through to the query as is.
                    using (var cx = new Conexao()) { Contas  = new ContaDal(cx).Listar(FiltroEmpresa == null ? null : new Empresa { Id = FiltroEmpresa.Value }, ParametroBusca, FiltroStatus, FiltroFormaEmissaoBoleto); }
                    Sucesso = true;
                }
                catch (Exception e)
                {
                    RespostaComando = e.Message;
                    Tools.Funcoes.GravarLog(e);
                }
                finally { IsBusy = false; CanExecuteAllCommands(); DepoisExecutarComandoRaise(this, new EventArgs()); }
            });
        }

        private ICommand _SalvarCommand;
        public ICommand SalvarCommand
        {
            get { return _SalvarCommand ?? (_SalvarCommand = new CommandHandler(() => this.SalvarCommandExecute())); }
        }
        /// <summary>
        /// Saves ContaSelecionada in this order: permission check, before-event, ContaBll.Validar
        /// outside any transaction, then ContaBll.Salvar inside a transaction on a fresh
        /// connection.
        /// </summary>
        private async void SalvarCommandExecute()
        {
            if (IsBusy) { return; }

            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    // Sucesso is cleared first so a failure leaves it false rather than carrying
                    // the last command's value.
                    Sucesso = false;
                    TextoAguardar = $"Aguarde, processando...";
                    CanExecuteAllCommands();
                    ComandoExecutado = _SalvarCommand;

                    // Valida se usuário tem permissão para gravar
                    if ((Editando && !NivelAlterar) || (!Editando && !NivelCadastrar)) { throw new Exception("Usuário sem permissão para excutar esta ação"); }
                    
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado) { return; }
                    
                    // Validation runs before the connection opens, so a record that fails it never
                    // starts a transaction; its exception text becomes RespostaComando.
                    ContaBll.Validar(ContaSelecionada);
                    
                    // Salva o registro
                    using (var cx = new Conexao())
                    {
                        // Commit is reached only when Salvar returns; an exception from Salvar
                        // jumps to the catch without reaching Commit.
                        cx.StartTransaction();
                        ContaBll.Salvar(ContaSelecionada, cx);
                        cx.Commit();
                    }
                    Sucesso = true;
                }
                catch (Exception e)
                {
                    RespostaComando = e.Message;
                    Tools.Funcoes.GravarLog(e);
                }
                finally { IsBusy = false; CanExecuteAllCommands(); DepoisExecutarComandoRaise(this, new EventArgs()); }
            });
        }

        private ICommand _ExcluirCommand;
        public ICommand ExcluirCommand
        {
            get { return _ExcluirCommand ?? (_ExcluirCommand = new CommandHandler(() => this.ExcluirCommandExecute())); }
        }
        /// <summary>
        /// Deletes the record whose Id is on ContaSelecionada; the permission is checked before the
        /// before-event, so a user without NivelExcluir gets the error without that event being
        /// raised.
        /// </summary>
        private async void ExcluirCommandExecute()
        {
            if (IsBusy) { return; }

            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    ComandoExecutado = _ExcluirCommand;
                    IsBusy = true;
                    Sucesso = false;
                    TextoAguardar = $"Aguarde, processando...";
                    CanExecuteAllCommands();

                    // Valida se usuário tem permissão para excluir
                    if (!NivelExcluir) { throw new Exception("Usuário sem permissão para excutar esta ação"); }

                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado) { return; }
                   
                    // Exclui o registro
                    using (var cx = new Conexao()) { new ContaDal(cx).Excluir(ContaSelecionada.Id); }
                    // The delete goes through ContaDal on its own connection without an explicit
                    // transaction, and ContaSelecionada is left as it was, so the view still holds
                    // the deleted Conta afterwards.
                    Sucesso = true;
                }
                catch (Exception e)
                {
                    RespostaComando = e.Message;
                    Tools.Funcoes.GravarLog(e);
                }
                finally { IsBusy = false; CanExecuteAllCommands(); DepoisExecutarComandoRaise(this, new EventArgs()); }
            });
        }

        private ICommand _InicializarCommand;
        public ICommand InicializarCommand
        {
            get { return _InicializarCommand ?? (_InicializarCommand = new CommandHandler((object conta) => this.InicializarCommandExecute(conta))); }
        }
        /// <summary>
        /// Prepares the editor: a non-null argument is treated as a Conta whose Id loads a full
        /// copy from the database, replacing the object passed in; null starts a new Conta for the
        /// session company.
        /// </summary>
        private async void InicializarCommandExecute(object conta)
        {
            if (IsBusy) { return; }

            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = $"Aguarde, inicializando...";
                    CanExecuteAllCommands();
                    ComandoExecutado = _InicializarCommand;

                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado) { return; }

                    if (conta != null)
                    {
                        using (var cx = new Conexao()) { conta = new ContaDal(cx).Carregar((conta as Conta).Id, CargaBusca.Completa); }
                        // Editando follows the Id of the loaded copy: Id 7 gives true, so saving
                        // needs NivelAlterar, while Id 0 gives false, so saving needs
                        // NivelCadastrar.
                        Editando = (conta as Conta).Id > 0;
                    }
                    else
                    {
                        Editando = false;
                    }
                    
                    // The ?? covers the null-argument path; on the other path conta already holds
                    // the Conta loaded from the database.
                    ContaSelecionada = (conta as Conta) ?? new Conta { IdEmpresa = Sessao.Current.Acesso.Empresa.Id };  
                    Sucesso = true;
                }
                catch (Exception e)
                {
                    RespostaComando = e.Message;
                    Tools.Funcoes.GravarLog(e);
                }
                finally { IsBusy = false; CanExecuteAllCommands(); DepoisExecutarComandoRaise(this, new EventArgs()); }
            });
        }


        private ICommand _ConsultarBoletosLiquidadosUltimos7DiasCommand;
        public ICommand ConsultarBoletosLiquidadosUltimos7DiasCommand
        {
            get { return _ConsultarBoletosLiquidadosUltimos7DiasCommand ?? (_ConsultarBoletosLiquidadosUltimos7DiasCommand = new CommandHandler(() => this.ConsultarBoletosLiquidadosUltimos7DiasCommandExecute())); }
        }
        /// <summary>
        /// Asks the API for boletos liquidated on ContaSelecionada in the last seven days, lists
        /// each one in AvisosComando and hands a count back through Tag.
        /// </summary>
        private async void ConsultarBoletosLiquidadosUltimos7DiasCommandExecute()
        {
            if (IsBusy) { return; }

            IsBusy = true;
            // Task.Run with an async lambda returns a task that completes only when the inner
            // async work does, so this await also waits for the API call.
            await Task.Run(async () =>
            {
                try
                {
                    ComandoExecutado = _ConsultarBoletosLiquidadosUltimos7DiasCommand;
                    IsBusy = true;
                    Sucesso = false;
                    TextoAguardar = $"Aguarde, processando...";
                    CanExecuteAllCommands();
                    
                    // Here the account, API-mode and per-account permission checks come before the
                    // before-event, so a failing check never raises it.
                    if (ContaSelecionada == null || ContaSelecionada.Id == 0) { throw new ArgumentException("Selecione uma conta para continuar"); }
                    if (ContaSelecionada.FormaEmissaoBoleto != FormaEmissaoBoleto.Api) { throw new ArgumentException("Forma de emissão de boleto não é via API"); }
                    using (var cx = new Conexao())
                    {
                        // Permission is asked of ContaPermissaoBll for this account and the
                        // session user on a short-lived connection that is closed before the API
                        // call.
                        if (!ContaPermissaoBll.PermiteConsultarBoletoApi(ContaSelecionada, Sessao.Current.Acesso.Usuario, cx)) { throw new ArgumentException("Usuário sem permissão para executar essa ação"); }
                    }

                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado) { return; }

                    // Both ends come from DateTime.Now read a moment apart, so the window is seven
                    // days back from the moment of the call, time of day included.
                    var retorno = await BoletoApiBll.ConsultarLiquidadosAsync(ContaSelecionada, DateTime.Now.AddDays(-7), DateTime.Now);

                    // Aviso para liquidados
                    if (retorno.Count() > 0)
                    {
                        // AvisosComando is appended to, not reset, in this method; two results add
                        // a header line plus two lines of document number and invoice Id after any
                        // text already there.
                        AvisosComando += $"Boletos Liquidados no período:{Environment.NewLine}";
                        foreach (var item in retorno)
                        {
                            AvisosComando += $"Boleto nº {item.Documento} | Fatura {item.Fatura.Id}.{Environment.NewLine}";
                        }
                    }
                    // RemoveAll drops from retorno each item whose Arquivo is set and returns how
                    // many it removed, so Tag receives that integer, not the list.
                    Tag = retorno.RemoveAll(x => x.Arquivo != null);
                    Sucesso = true;
                }
                catch (Exception e)
                {
                    RespostaComando = e.Message;
                    Tools.Funcoes.GravarLog(e);
                }
                finally { IsBusy = false; CanExecuteAllCommands(); DepoisExecutarComandoRaise(this, new EventArgs()); }
            });
        }


        private ICommand _ConsultarBoletosLiquidadosCommand;
        public ICommand ConsultarBoletosLiquidadosCommand
        {
            get { return _ConsultarBoletosLiquidadosCommand ?? (_ConsultarBoletosLiquidadosCommand = new CommandHandler(() => this.ConsultarBoletosLiquidadosCommandExecute())); }
        }
        /// <summary>
        /// Same flow as the seven-day query, but the start date is read from Tag, which must hold a
        /// date string when the command runs.
        /// </summary>
        private async void ConsultarBoletosLiquidadosCommandExecute()
        {
            if (IsBusy) { return; }

            IsBusy = true;
            await Task.Run(async () =>
            {
                try
                {
                    ComandoExecutado = _ConsultarBoletosLiquidadosCommand;
                    IsBusy = true;
                    Sucesso = false;
                    TextoAguardar = $"Aguarde, processando...";
                    CanExecuteAllCommands();

                    if (ContaSelecionada == null || ContaSelecionada.Id == 0) { throw new ArgumentException("Selecione uma conta para continuar"); }
                    if (ContaSelecionada.FormaEmissaoBoleto != FormaEmissaoBoleto.Api) { throw new ArgumentException("Forma de emissão de boleto não é via API"); }
                    using (var cx = new Conexao())
                    {
                        if (!ContaPermissaoBll.PermiteConsultarBoletoApi(ContaSelecionada, Sessao.Current.Acesso.Usuario, cx)) { throw new ArgumentException("Usuário sem permissão para executar essa ação"); }
                    }

                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado) { return; }

                    // If Tag is not a string, or Tools.Funcoes.IsNotNull rejects it, no query is
                    // made and the command still ends with Sucesso true.
                    if (Tag is string dia && Tools.Funcoes.IsNotNull(dia))
                    {
                        // DateTime.TryParse uses the current culture, so the accepted date format
                        // follows the machine's regional settings; a date later than now is
                        // refused on the next line.
                        if (!DateTime.TryParse(dia, out DateTime d)) { throw new ArgumentException("Data inválida"); }
                        if (d > DateTime.Now) { throw new ArgumentException("A data informada deve ser menor ou igual ao dia de hoje"); }
                        var retorno = await BoletoApiBll.ConsultarLiquidadosAsync(ContaSelecionada, d, DateTime.Now);

                        // Aviso para liquidados
                        if (retorno.Count() > 0)
                        {
                            AvisosComando += $"Boletos Liquidados no período:{Environment.NewLine}";
                            foreach (var item in retorno)
                            {
                                AvisosComando += $"Boleto nº {item.Documento} | Fatura {item.Fatura.Id}.{Environment.NewLine}";
                            }
                        }
                        // Tag changes from the input string to the integer count returned by
                        // RemoveAll, so running again without resetting Tag finds no string and
                        // queries nothing.
                        Tag = retorno.RemoveAll(x => x.Arquivo != null);
                    }
                    Sucesso = true;
                }
                catch (Exception e)
                {
                    RespostaComando = e.Message;
                    Tools.Funcoes.GravarLog(e);
                }
                finally { IsBusy = false; CanExecuteAllCommands(); DepoisExecutarComandoRaise(this, new EventArgs()); }
            });
        }

        private ICommand _PesquisarEmissoesViaApiCommand;
        public ICommand PesquisarEmissoesViaApiCommand
        {
            get { return _PesquisarEmissoesViaApiCommand ?? (_PesquisarEmissoesViaApiCommand = new CommandHandler(() => this.PesquisarEmissoesViaApiCommandExecute())); }
        }
        /// <summary>
        /// Loads every FaturaBoleto for ContaApiFiltro within the date filters and sorts them into
        /// Emitidos, Descontados and Liquidados; the query, discount and reversal commands call
        /// this from their finally blocks to refresh the lists.
        /// </summary>
        private async void PesquisarEmissoesViaApiCommandExecute()
        {
            if (IsBusy) { return; }

            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    Sucesso = false;
                    ComandoExecutado = PesquisarEmissoesViaApiCommand;
                    TextoAguardar = $"Aguarde, pesquisando...";
                    CanExecuteAllCommands();

                    // ContaApiFiltro?.Id > 0 is false when ContaApiFiltro is null, because a
                    // lifted comparison with null yields false, so the negation throws the same
                    // message for a null account and for Id 0.
                    if (!(ContaApiFiltro?.Id > 0)) { throw new ArgumentException("Selecione uma conta para continuar"); }
                    if (ContaApiFiltro.FormaEmissaoBoleto != FormaEmissaoBoleto.Api) { throw new ArgumentException("A conta selecionada deve ter a forma de emissão de boletos como \"API\""); }
                    // An account of another company is allowed only with
                    // NivelOutrasEmpresasFaturaBoleto: session company 1 with an account whose
                    // IdEmpresa is 2 passes only when that flag is true.
                    if (ContaApiFiltro.IdEmpresa != Sessao.Current.Acesso.Empresa.Id && !NivelOutrasEmpresasFaturaBoleto) { throw new ArgumentException("A conta selecionada está vinculada a outra empresa e o usuário não possui permissão para visualizar faturas de outras empresas"); }

                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado) { return; }
                    
                    using (var cx = new Conexao())
                    {
                        // The split below uses status and discount flag: Emitido or Registrado go
                        // to Emitidos when not discounted and to Descontados when discounted,
                        // Liquidado goes to Liquidados whatever the discount, and any other status
                        // lands in none of the three.
                        var faturas = new FaturaBoletoDal(cx)
                            .Listar(null, ContaApiFiltro, TipoFiltroDataSelecionado, DataIBoletoApiFiltro, DataFBoletoApiFiltro, null, null, null, carga: CargaBusca.Completa);
  
                        // Faturas para Emitidos
                        Emitidos = faturas.Where(x => x.Fatura.IsDescontado == false && Tools.Funcoes.IsIn(x.Fatura.BoletoStatus, BoletoStatus.Emitido, BoletoStatus.Registrado)).ToList();

                        // Faturas para Descontados
                        Descontados = faturas.Where(x => x.Fatura.IsDescontado == true && Tools.Funcoes.IsIn(x.Fatura.BoletoStatus, BoletoStatus.Emitido, BoletoStatus.Registrado)).ToList();
                        
                        // Faturas para Liquidados
                        Liquidados = faturas.Where(x => x.Fatura.BoletoStatus == BoletoStatus.Liquidado).ToList();
                    }
                    Sucesso = true;
                }
                catch (Exception e)
                {
                    RespostaComando = e.Message;
                    Tools.Funcoes.GravarLog(e);
                }
                finally { IsBusy = false; CanExecuteAllCommands(); DepoisExecutarComandoRaise(this, new EventArgs()); }
            });
        }


        private ICommand _GerarPdfPendentesCommand;
        public ICommand GerarPdfPendentesCommand
        { 
            get { return _GerarPdfPendentesCommand ?? (_GerarPdfPendentesCommand = new CommandHandler(() => this.GerarPdfPendentesCommandExecute())); }
        }
        /// <summary>
        /// Reloads and saves the FaturaBoleto of each highlighted Emitido and Descontado item, one
        /// connection per item; the selection is gathered before the try block.
        /// </summary>
        private async void GerarPdfPendentesCommandExecute()
        {
            if (IsBusy) { return; }

            // IsBusy is not set before the task here; it is raised further down, and only when at
            // least one item is highlighted.
            await Task.Run(() =>
            {
                // Faturas para gerar
                var faturas = Emitidos.Where(x => x.IsDestacadoProxy).ToList();
                faturas.AddRange(Descontados.Where(x => x.IsDestacadoProxy).ToList());

                try
                {
                    ComandoExecutado = _GerarPdfPendentesCommand;
                    Sucesso = false;
                    // Verifica se as contas são todas iguais
                    var contas = faturas.Select(x => x.ContaBoletoProxy).Distinct().Select(s => s.Id).ToList();
                    // An empty list means nothing was highlighted; then the checks, the
                    // before-event and the loop are all skipped and the command just reports
                    // success.
                    if (contas.Count() > 0)
                    {
                        TextoAguardar = $"Aguarde, buscando dados das contas...";
                        IsBusy = true;
                        CanExecuteAllCommands();

                        // Distinct runs on the account objects and then on their Ids, so separate
                        // instances of the same account collapse: three items whose accounts all
                        // have Id 5 give one entry, while Ids 5 and 6 raise the single-account
                        // error.
                        if (contas.Distinct().ToList().Count > 1) { throw new ArgumentException("Opte apenas por boletos da mesma Conta"); }
                        if (ContaApiFiltro == null || ContaApiFiltro.Id == 0) { throw new ArgumentException("Selecione uma conta para a busca"); }
                        if (ContaApiFiltro.FormaEmissaoBoleto != FormaEmissaoBoleto.Api) { throw new ArgumentException("A conta selecionada deve ter a forma de emissão de boletos como \"API\""); }

                        AntesExecutarComandoRaise(this, new EventArgs());
                        if (ComandoCancelado) { return; }


                        //Gerar boletos
                        int atual = 1;
                        // Each item gets its own connection without a transaction: the full Fatura
                        // is reloaded, its FaturaBoleto is loaded from it, and the result is
                        // saved.
                        foreach (var faturaBoleto in faturas)
                        {
                            try
                            {
                                // cria os pdfs na faturaboleto
                                using (var cx = new Conexao())
                                {
                                    faturaBoleto.Fatura = new FaturaDal(cx).Carregar(faturaBoleto.Fatura.Id, CargaBusca.Completa);
                                    faturaBoleto.Fatura.Boleto = new FaturaBoletoDal(cx).Carregar(faturaBoleto.Fatura);

                                    // Points the loaded boleto back at the freshly loaded Fatura
                                    // before it is saved.
                                    faturaBoleto.Fatura.Boleto.Fatura = faturaBoleto.Fatura;
                                    new FaturaBoletoDal(cx).Salvar(faturaBoleto.Fatura.Boleto);
                                }

                                // Progress reads current of total and is updated only after an
                                // item succeeds; with four items where the second fails, the text
                                // goes from 1 de 4 straight to 3 de 4.
                                TextoAguardar = $"Aguarde, buscando registros pendentes para geração dos pdfs...{Environment.NewLine}{atual} de {faturas.Count}";
                            }
                            catch(Exception) { }
                            // atual advances even for an item whose exception the empty catch
                            // discarded, so the counter stays aligned with the item's position in
                            // faturas.
                            atual++;
                        }
                    }
                    Sucesso = true;
                }
                catch (Exception e)
                {
                    RespostaComando = e.Message;
                    Tools.Funcoes.GravarLog(e);
                }
                finally { IsBusy = false; CanExecuteAllCommands(); DepoisExecutarComandoRaise(this, new EventArgs()); }
            });
        }

        private ICommand _ConsultarBoletoApiCommand;
        public ICommand ConsultarBoletoApiCommand
        {
            get { return _ConsultarBoletoApiCommand ?? (_ConsultarBoletoApiCommand = new CommandHandler(() => this.ConsultarBoletoApiCommandExecute())); }
        }
        /// <summary>
        /// Queries the API about each highlighted Emitido or Descontado boleto by its number, then
        /// reloads and saves its FaturaBoleto; per-item failures are collected rather than stopping
        /// the loop.
        /// </summary>
        private async void ConsultarBoletoApiCommandExecute()
        {
            if (IsBusy) { return; }

            IsBusy = true;
            await Task.Run(async () =>
            {
                try
                {
                    IsBusy = true;
                    Sucesso = false;
                    // AvisosComando is cleared here because this run builds its whole message
                    // below and assigns it at the end.
                    AvisosComando = string.Empty;
                    TextoAguardar = $"Aguarde, consultando...";
                    CanExecuteAllCommands();
                    ComandoExecutado = _ConsultarBoletoApiCommand;

                    var selecionados = new List<FaturaBoleto>();
                    selecionados.AddRange(Emitidos.Where(x => x.IsDestacadoProxy));
                    selecionados.AddRange(Descontados.Where(x => x.IsDestacadoProxy));
                    if (!(ContaApiFiltro?.Id > 0)) { throw new ArgumentException("Selecione uma conta para continuar"); }
                    if (ContaApiFiltro.FormaEmissaoBoleto != FormaEmissaoBoleto.Api) { throw new ArgumentException("A conta selecionada deve ter a forma de emissão de boletos como \"API\""); }
                    if (selecionados.Count == 0) { throw new ArgumentException("Selecione pelo menos um boleto para continuar"); }
                    // Tag holds the selection count while the before-event is raised; on success
                    // it is later replaced by the list of reloaded boletos.
                    Tag = selecionados.Count;

                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado) { return; }
                    using (var cx = new Conexao())
                    {
                        // Unlike the checks above, the per-account permission is checked after the
                        // before-event, so that event is raised before this permission is known.
                        if (!ContaPermissaoBll.PermiteConsultarBoletoApi(ContaApiFiltro, Sessao.Current.Acesso.Usuario, cx)) { throw new ArgumentException($"Usuário sem permissão para consultar boleto na conta #{ContaApiFiltro.Id}"); }
                    }



                    var boletossempdf = new List<FaturaBoleto>();
                    var avisos = new List<string>();
                    var erros = new List<string>();
                    int atual = 1;
                    foreach (var boleto in selecionados)
                    {
                        TextoAguardar = $"Aguarde, consultando boletos selecionados...{Environment.NewLine}{atual} de {selecionados.Count} / Fatura #Id: {boleto.Fatura.Id}";
                        try
                        {
                            // The reply text is only scanned for problem markers; whatever it
                            // says, the boleto is then reloaded and saved.
                            var retorno = await BoletoApiBll.ConsultarNossoNumeroAsync(ContaApiFiltro, boleto);
                            if (RetornoConsultaBoletoApiIsProblema(retorno))
                            {
                                // A flagged reply is recorded as a notice but does not skip the
                                // save below.
                                avisos.Add($"Fatura #Id: {boleto.Fatura.Id} - {retorno.Trim()}");
                            }

                            using (var cx = new Conexao())
                            {
                                // Each boleto is saved in its own transaction, so boletos handled
                                // before a failing one stay committed.
                                cx.StartTransaction();

                                boleto.Fatura = new FaturaDal(cx).Carregar(boleto.Fatura.Id, CargaBusca.Simples);
                                boleto.Fatura.Boleto = new FaturaBoletoDal(cx).Carregar(boleto.Fatura);

                                boleto.Fatura.Boleto.Fatura = boleto.Fatura;
                                new FaturaBoletoDal(cx).Salvar(boleto.Fatura.Boleto);

                                cx.Commit();
                            }

                            // The reloaded FaturaBoleto is collected, not the original list item;
                            // an exception from the API call or the save skips this line and lands
                            // in erros, so a boleto that got a notice and then failed to save
                            // appears in both lists.
                            boletossempdf.Add(boleto.Fatura.Boleto);
                        }
                        catch (Exception e)
                        {
                            erros.Add($"Fatura #Id: {boleto.Fatura.Id} - {e.Message}");
                            Tools.Funcoes.GravarLog(e);
                        }
                        atual++;
                    }

                    // Example: five selected, one notice and two errors give the attention header
                    // with the notice, a blank line, then the line saying 2 de 5 could not be
                    // queried, followed by the two errors.
                    if (avisos.Count > 0 || erros.Count > 0)
                    {
                        var msg = string.Empty;
                        if (avisos.Count > 0)
                        {
                            msg += $"Situações que exigem atenção:{Environment.NewLine}" + string.Join(Environment.NewLine, avisos);
                        }
                        if (erros.Count > 0)
                        {
                            if (msg.Length > 0) { msg += $"{Environment.NewLine}{Environment.NewLine}"; }
                            msg += $"Não foi possível consultar {erros.Count} de {selecionados.Count} boleto(s):{Environment.NewLine}" + string.Join(Environment.NewLine, erros);
                        }
                        AvisosComando = msg;
                    }
                    // Each selected boleto ends up in either boletossempdf or erros, so this case
                    // means every one failed; a partial failure still ends with Sucesso true and
                    // the errors shown in AvisosComando.
                    if (boletossempdf.Count == 0 && erros.Count > 0)
                    {
                        throw new ArgumentException("Nenhum boleto pôde ser consultado:" + Environment.NewLine + string.Join(Environment.NewLine, erros));
                    }

                    Tag = boletossempdf;
                    
                    Sucesso = true;
                }
                catch (Exception e)
                {
                    RespostaComando = e.Message;
                    Tools.Funcoes.GravarLog(e);
                }
                finally 
                { 
                    IsBusy = false; 
                    CanExecuteAllCommands(); 
                    DepoisExecutarComandoRaise(this, new EventArgs());
                    // Reruns the search to refresh the three lists; IsBusy was cleared just above
                    // so the search passes its own busy check, and since it is not awaited it
                    // raises its own events and sets Sucesso and ComandoExecutado after this
                    // command's after-event.
                    PesquisarEmissoesViaApiCommandExecute();
                }
            });
        }
        /// <summary>
        /// Flags a reply that contains NEGATIVADO, PROTESTADO or não encontrado anywhere, ignoring
        /// case; a reply that Tools.Funcoes.IsNull reports as null is never a problem, and any
        /// other text returns false.
        /// </summary>
        private static Boolean RetornoConsultaBoletoApiIsProblema(String retorno)
        {
            if (Tools.Funcoes.IsNull(retorno)) { return false; }
            return retorno.IndexOf("NEGATIVADO", StringComparison.OrdinalIgnoreCase) >= 0
                || retorno.IndexOf("PROTESTADO", StringComparison.OrdinalIgnoreCase) >= 0
                || retorno.IndexOf("não encontrado", StringComparison.OrdinalIgnoreCase) >= 0;
        }
        private ICommand _DescontarBoletoApiCommand;
        public ICommand DescontarBoletoApiCommand
        {
            get { return _DescontarBoletoApiCommand ?? (_DescontarBoletoApiCommand = new CommandHandler(() => this.DescontarBoletoApiCommandExecute())); }
        }
        /// <summary>
        /// Marks each highlighted Emitido as discounted through FaturaBll.AlterarDescontado, one
        /// connection and transaction per invoice, then refreshes the lists.
        /// </summary>
        private async void DescontarBoletoApiCommandExecute()
        {
            if (IsBusy) { return; }

            IsBusy = true;
            await Task.Run(async () =>
            {
                try
                {
                    IsBusy = true;
                    Sucesso = false;
                    TextoAguardar = $"Aguarde, descontando boletos...";
                    CanExecuteAllCommands();
                    ComandoExecutado = _DescontarBoletoApiCommand;

                    // Here the before-event is raised before the selection and permission checks,
                    // so it fires even for a run that is then refused.
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado) { return; }

                    var selecionados = new List<FaturaBoleto>();
                    selecionados.AddRange(Emitidos.Where(x => x.IsDestacadoProxy));

                    if (!(ContaApiFiltro?.Id > 0)) { throw new ArgumentException("Selecione uma conta para continuar"); }
                    if (ContaApiFiltro.FormaEmissaoBoleto != FormaEmissaoBoleto.Api) { throw new ArgumentException("A conta selecionada deve ter a forma de emissão de boletos como \"API\""); }
                    if (selecionados.Count == 0) { throw new ArgumentException("Selecione pelo menos um boleto para continuar"); }
                    // Permission comes from NivelDescontarBoleto, read once at construction.
                    if (!NivelDescontarBoleto) { throw new ArgumentException("Usuário sem permissão para executar essa ação"); }

                    int atual = 1;
                    // There is no per-item catch: if the third of four invoices throws, the first
                    // two stay committed, the third is not committed, the fourth is not touched,
                    // and the error text goes to RespostaComando.
                    foreach (var boleto in selecionados)
                    {
                        TextoAguardar = $"Aguarde, descontando boletos selecionados...{Environment.NewLine}{atual} de {selecionados.Count} / Fatura #Id: {boleto.Fatura.Id}";

                        using (var cx = new Conexao())
                        {
                            cx.StartTransaction();
                            FaturaBll.AlterarDescontado(boleto.Fatura.Id, true, cx);
                            cx.Commit();
                        }
                        atual++;
                    }
                    Sucesso = true;
                }
                catch (Exception e)
                {
                    RespostaComando = e.Message;
                    Tools.Funcoes.GravarLog(e);
                }
                finally 
                { 
                    IsBusy = false; 
                    CanExecuteAllCommands(); 
                    DepoisExecutarComandoRaise(this, new EventArgs());
                    // When the refresh succeeds, the newly discounted items move from Emitidos to
                    // Descontados, following the split in PesquisarEmissoesViaApiCommandExecute.
                    PesquisarEmissoesViaApiCommandExecute();
                }
            });
        }

        private ICommand _EstornarDescontoBoletoApiCommand;
        public ICommand EstornarDescontoBoletoApiCommand
        {
            get { return _EstornarDescontoBoletoApiCommand ?? (_EstornarDescontoBoletoApiCommand = new CommandHandler(() => this.EstornarDescontoBoletoApiCommandExecute())); }
        }
        /// <summary>
        /// Reverses the discount: it takes the highlighted Descontados, sets the discount flag back
        /// to false per invoice and refreshes, so the items return to Emitidos; the same
        /// NivelDescontarBoleto flag guards it.
        /// </summary>
        private async void EstornarDescontoBoletoApiCommandExecute()
        {
            if (IsBusy) { return; }

            IsBusy = true;
            await Task.Run(async () =>
            {
                try
                {
                    IsBusy = true;
                    Sucesso = false;
                    TextoAguardar = $"Aguarde, estornando desconto dos boletos selecionados...";
                    CanExecuteAllCommands();
                    ComandoExecutado = _EstornarDescontoBoletoApiCommand;

                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado) { return; }

                    var selecionados = new List<FaturaBoleto>();
                    selecionados.AddRange(Descontados.Where(x => x.IsDestacadoProxy));

                    if (!(ContaApiFiltro?.Id > 0)) { throw new ArgumentException("Selecione uma conta para continuar"); }
                    if (ContaApiFiltro.FormaEmissaoBoleto != FormaEmissaoBoleto.Api) { throw new ArgumentException("A conta selecionada deve ter a forma de emissão de boletos como \"API\""); }
                    if (selecionados.Count == 0) { throw new ArgumentException("Selecione pelo menos um boleto para continuar"); }
                    if (!NivelDescontarBoleto) { throw new ArgumentException("Usuário sem permissão para executar essa ação"); }

                    int atual = 1;
                    // As with discounting, each invoice commits on its own, so an error partway
                    // through leaves the earlier ones already reverted.
                    foreach (var boleto in selecionados)
                    {
                        TextoAguardar = $"Aguarde, estornando desconto dos boletos selecionados...{Environment.NewLine}{atual} de {selecionados.Count} / Fatura #Id: {boleto.Fatura.Id}";

                        using (var cx = new Conexao())
                        {
                            cx.StartTransaction();
                            FaturaBll.AlterarDescontado(boleto.Fatura.Id, false, cx);
                            cx.Commit();
                        }
                        atual++;
                    }
                    Sucesso = true;
                }
                catch (Exception e)
                {
                    RespostaComando = e.Message;
                    Tools.Funcoes.GravarLog(e);
                }
                finally 
                { 
                    IsBusy = false; 
                    CanExecuteAllCommands(); 
                    DepoisExecutarComandoRaise(this, new EventArgs());
                    PesquisarEmissoesViaApiCommandExecute();
                }
            });
        }

        private ICommand _ExportarPdfBoletosApiCommand;
        public ICommand ExportarPdfBoletosApiCommand
        {
            get { return _ExportarPdfBoletosApiCommand ?? (_ExportarPdfBoletosApiCommand = new CommandHandler(() => this.ExportarPdfBoletosApiCommandExecute())); }
        }
        /// <summary>
        /// Reloads the FaturaBoleto of each highlighted Emitido or Descontado item and hands the
        /// list to the view through Tag; no file is written and no database change is made here.
        /// </summary>
        private async void ExportarPdfBoletosApiCommandExecute()
        {
            if (IsBusy) { return; }

            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    Sucesso = false;
                    ComandoExecutado = ExportarPdfBoletosApiCommand;
                    TextoAguardar = $"Aguarde, processando pdfs ...";
                    CanExecuteAllCommands();

                    var selecionados = new List<FaturaBoleto>();
                    selecionados.AddRange(Emitidos.Where(x => x.IsDestacadoProxy));
                    selecionados.AddRange(Descontados.Where(x => x.IsDestacadoProxy));
                    if (!(ContaApiFiltro?.Id > 0)) { throw new ArgumentException("Selecione uma conta para continuar"); }
                    if (ContaApiFiltro.FormaEmissaoBoleto != FormaEmissaoBoleto.Api) { throw new ArgumentException("A conta selecionada deve ter a forma de emissão de boletos como \"API\""); }
                    if (selecionados.Count == 0) { throw new ArgumentException("Selecione pelo menos um boleto para continuar"); }

                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado) { return; }

                    var boletos = new List<FaturaBoleto>();
                    foreach (var boleto in selecionados)
                    {
                        using (var cx = new Conexao())
                        {
                            var faturaBoleto = new FaturaBoletoDal(cx).Carregar(boleto.Fatura);
                            // Items for which Carregar returns null are skipped; three selected
                            // with one missing gives two boletos and success.
                            if (faturaBoleto != null)
                            {
                                boletos.Add(faturaBoleto);
                            }
                        }
                    }

                    // Success needs at least one loaded boleto; with none, a fixed message is set
                    // and Tag keeps whatever it held before.
                    Sucesso = boletos.Count > 0;
                    if (Sucesso)
                    {
                        Tag = boletos;
                    }
                    else
                    {
                        RespostaComando = "Não foi possível carregar os boletos selecionados para exportação.";
                    }
                }
                catch (Exception e)
                {
                    RespostaComando = e.Message;
                    Tools.Funcoes.GravarLog(e);
                }
                finally
                {
                    // Unlike the query and discount commands, this finally block does not rerun
                    // the search.
                    IsBusy = false;
                    CanExecuteAllCommands();
                    DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }

        private ICommand _EnviarEmailPdfBoletosApiCommand;
        public ICommand EnviarEmailPdfBoletosApiCommand
        {
            get { return _EnviarEmailPdfBoletosApiCommand ?? (_EnviarEmailPdfBoletosApiCommand = new CommandHandler(() => this.EnviarEmailPdfBoletosApiCommandExecute())); }
        }
        /// <summary>
        /// Loads the boletos the same way as the export command, but the selection also takes
        /// highlighted Liquidados, and Tag first tells whether the selected invoices belong to more
        /// than one Pessoa.
        /// </summary>
        private async void EnviarEmailPdfBoletosApiCommandExecute()
        {
            if (IsBusy) { return; }

            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    Sucesso = false;
                    ComandoExecutado = EnviarEmailPdfBoletosApiCommand;
                    TextoAguardar = $"Aguarde, processando anexos ...";
                    CanExecuteAllCommands();

                    var selecionados = new List<FaturaBoleto>();
                    selecionados.AddRange(Emitidos.Where(x => x.IsDestacadoProxy));
                    selecionados.AddRange(Descontados.Where(x => x.IsDestacadoProxy));
                    selecionados.AddRange(Liquidados.Where(x => x.IsDestacadoProxy));
                    if (!(ContaApiFiltro?.Id > 0)) { throw new ArgumentException("Selecione uma conta para continuar"); }
                    if (ContaApiFiltro.FormaEmissaoBoleto != FormaEmissaoBoleto.Api) { throw new ArgumentException("A conta selecionada deve ter a forma de emissão de boletos como \"API\""); }
                    if (selecionados.Count == 0) { throw new ArgumentException("Selecione pelo menos um boleto para continuar"); }

                    // Counts distinct Pessoa Ids across the selection: invoices for Pessoa 3, 3
                    // and 8 give two Ids, so Tag is true while the before-event is raised.
                    var pessoas = selecionados.Select(x => x.Fatura.Pessoa.Id).Distinct().ToList();
                    Tag = pessoas.Count > 1;

                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado) { return; }

                    var boletos = new List<FaturaBoleto>();
                    foreach (var boleto in selecionados)
                    {
                        using (var cx = new Conexao())
                        {
                            var faturaBoleto = new FaturaBoletoDal(cx).Carregar(boleto.Fatura);
                            if (faturaBoleto != null)
                            {
                                boletos.Add(faturaBoleto);
                            }
                        }
                    }

                    // On success Tag changes from that boolean to the list of loaded boletos; when
                    // none loads, Tag keeps the boolean and a fixed message is set.
                    Sucesso = boletos.Count > 0;
                    if (Sucesso)
                    {
                        Tag = boletos;
                    }
                    else
                    {
                        RespostaComando = "Não foi possível carregar os boletos selecionados para envio.";
                    }
                }
                catch (Exception e)
                {
                    RespostaComando = e.Message;
                    Tools.Funcoes.GravarLog(e);
                }
                finally { IsBusy = false; CanExecuteAllCommands(); DepoisExecutarComandoRaise(this, new EventArgs()); }
            });
        }
        #endregion
    }
}
