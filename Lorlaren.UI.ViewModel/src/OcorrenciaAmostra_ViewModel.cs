/*
 * View model for a screen that lists sample occurrences. It loads the companies available as
 * filters, searches with the filter values, saves a new or edited occurrence, changes an
 * occurrence's status, and deletes one. The session permissions read in the constructor combine
 * with IsEditando, IsBusy and the current selection into the Permite* flags the view binds to.
 * Setters raise notifications for every flag that reads them. Each command runs on a background
 * task guarded by IsBusy, raises the before-event (a handler can cancel through ComandoCancelado),
 * works on its own Conexao, and in finally clears IsBusy, refreshes the flags and raises the
 * after-event.
 */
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
    /// Sealed view model whose state is shared by all commands: the filters feed Pesquisar,
    /// OcorrenciaSelecionada feeds Salvar, AlterarStatus and Excluir, and _StatusDestino must be
    /// set through PrepararAlterarStatus before AlterarStatus runs.
    /// </summary>
    public sealed class OcorrenciaAmostra_ViewModel : Base_ViewModel
    {
        /// <summary>
        /// Each Nivel* flag is private and is set only in the constructor from the session. Its
        /// setter notifies the Permite* flags that read it, so a binding refreshes if the value
        /// ever changes.
        /// </summary>
        bool _NivelVisualizar;
        bool NivelVisualizar { get { return _NivelVisualizar; } set { if (object.Equals(_NivelVisualizar, value)) return; _NivelVisualizar = value; Lorlaren_NotifyPropertyChanged(nameof(NivelVisualizar)); } }
        bool _NivelVisualizarOutrasEmpresas;
        bool NivelVisualizarOutrasEmpresas { get { return _NivelVisualizarOutrasEmpresas; } set { if (object.Equals(_NivelVisualizarOutrasEmpresas, value)) return; _NivelVisualizarOutrasEmpresas = value; Lorlaren_NotifyPropertyChanged(nameof(PermiteVisualizarOutrasEmpresas)); Lorlaren_NotifyPropertyChanged(nameof(NivelVisualizarOutrasEmpresas)); } }
        bool _NivelCadastrar;
        bool NivelCadastrar { get { return _NivelCadastrar; } set { if (object.Equals(_NivelCadastrar, value)) return; _NivelCadastrar = value; Lorlaren_NotifyPropertyChanged(nameof(PermiteCadastrar)); Lorlaren_NotifyPropertyChanged(nameof(NivelCadastrar)); } }
        bool _NivelAlterar;
        bool NivelAlterar { get { return _NivelAlterar; } set { if (object.Equals(_NivelAlterar, value)) return; _NivelAlterar = value; Lorlaren_NotifyPropertyChanged(nameof(PermiteAlterar)); Lorlaren_NotifyPropertyChanged(nameof(NivelAlterar)); } }
        bool _NivelResolver;
        /// <summary>
        /// NivelResolver feeds three flags, because resolving, cancelling and reopening all share
        /// this one permission.
        /// </summary>
        bool NivelResolver { get { return _NivelResolver; } set { if (object.Equals(_NivelResolver, value)) return; _NivelResolver = value; Lorlaren_NotifyPropertyChanged(nameof(PermiteResolver)); Lorlaren_NotifyPropertyChanged(nameof(PermiteCancelar)); Lorlaren_NotifyPropertyChanged(nameof(PermiteReabrir)); Lorlaren_NotifyPropertyChanged(nameof(NivelResolver)); } }
        bool _NivelExcluir;
        bool NivelExcluir { get { return _NivelExcluir; } set { if (object.Equals(_NivelExcluir, value)) return; _NivelExcluir = value; Lorlaren_NotifyPropertyChanged(nameof(PermiteExcluir)); Lorlaren_NotifyPropertyChanged(nameof(NivelExcluir)); } }

        bool _IsEditando;
        /// <summary>
        /// Notifies every flag that reads IsEditando or IsNotEditando, since entering edit mode
        /// disables every action except saving.
        /// </summary>
        public bool IsEditando { get { return _IsEditando; } set { if (object.Equals(_IsEditando, value)) return; _IsEditando = value; Lorlaren_NotifyPropertyChanged(nameof(IsNotEditando)); Lorlaren_NotifyPropertyChanged(nameof(PermiteCadastrar)); Lorlaren_NotifyPropertyChanged(nameof(PermiteAlterar)); Lorlaren_NotifyPropertyChanged(nameof(PermiteExcluir)); Lorlaren_NotifyPropertyChanged(nameof(PermiteResolver)); Lorlaren_NotifyPropertyChanged(nameof(PermiteCancelar)); Lorlaren_NotifyPropertyChanged(nameof(PermiteReabrir)); Lorlaren_NotifyPropertyChanged(nameof(PermiteSalvar)); Lorlaren_NotifyPropertyChanged(nameof(IsEditando)); } }
        public bool IsNotEditando => !IsEditando;

        /// <summary>
        /// These flags also read IsNotBusy from the base class, and nothing in this class notifies
        /// them when IsBusy changes. CanExecuteAllCommands re-raises them at the start and end of
        /// commands.
        /// </summary>
        public bool PermiteVisualizarOutrasEmpresas => NivelVisualizarOutrasEmpresas && IsNotBusy;
        public bool PermiteCadastrar => NivelCadastrar && IsNotEditando && IsNotBusy;
        /// <summary>
        /// The lifted comparison is false when there is no selection (null &gt; 0) or when the
        /// selection is a new record with Id 0, so only saved records can be edited.
        /// </summary>
        public bool PermiteAlterar => NivelAlterar && IsNotEditando && IsNotBusy && OcorrenciaSelecionada?.Id > 0;
        public bool PermiteSalvar => IsEditando && IsNotBusy;
        public bool PermiteExcluir => NivelExcluir && IsNotEditando && IsNotBusy && OcorrenciaSelecionada?.Id > 0;
        /// <summary>
        /// The ternary reads IsAberto only after the null and Id checks pass. For example, a saved,
        /// open occurrence with Id 12 gives true, and the same record once closed gives false.
        /// </summary>
        public bool PermiteResolver => (NivelResolver && IsNotEditando && IsNotBusy && OcorrenciaSelecionada?.Id > 0) ? OcorrenciaSelecionada.IsAberto : false;
        /// <summary>
        /// Cancelling is allowed exactly when resolving is: a saved, open occurrence and the
        /// resolve permission.
        /// </summary>
        public bool PermiteCancelar => PermiteResolver;
        /// <summary>
        /// Mirror of PermiteResolver: reopening needs the same permission and a saved occurrence,
        /// but that occurrence must be closed.
        /// </summary>
        public bool PermiteReabrir => (NivelResolver && IsNotEditando && IsNotBusy && OcorrenciaSelecionada?.Id > 0) ? !OcorrenciaSelecionada.IsAberto : false;

        List<OcorrenciaAmostra> _Ocorrencias;
        /// <summary>
        /// Object.Equals on a List compares references. Assigning a new list always notifies Total
        /// and TotalAbertas, while adding or removing items in the current list notifies nothing.
        /// </summary>
        public List<OcorrenciaAmostra> Ocorrencias { get { return _Ocorrencias; } set { if (Object.Equals(_Ocorrencias, value)) return; _Ocorrencias = value; Lorlaren_NotifyPropertyChanged(nameof(Total)); Lorlaren_NotifyPropertyChanged(nameof(TotalAbertas)); Lorlaren_NotifyPropertyChanged(nameof(Ocorrencias)); } }
        OcorrenciaAmostra _OcorrenciaSelecionada;
        /// <summary>
        /// Only replacing the selected object notifies. A change to IsAberto or Id on the same
        /// instance reaches the view only when CanExecuteAllCommands runs.
        /// </summary>
        public OcorrenciaAmostra OcorrenciaSelecionada { get { return _OcorrenciaSelecionada; } set { if (Object.Equals(_OcorrenciaSelecionada, value)) return; _OcorrenciaSelecionada = value; Lorlaren_NotifyPropertyChanged(nameof(PermiteAlterar)); Lorlaren_NotifyPropertyChanged(nameof(PermiteExcluir)); Lorlaren_NotifyPropertyChanged(nameof(PermiteResolver)); Lorlaren_NotifyPropertyChanged(nameof(PermiteCancelar)); Lorlaren_NotifyPropertyChanged(nameof(PermiteReabrir)); Lorlaren_NotifyPropertyChanged(nameof(OcorrenciaSelecionada)); } }
        List<Empresa> _Empresas;
        public List<Empresa> Empresas { get { return _Empresas; } set { if (Object.Equals(_Empresas, value)) return; _Empresas = value; Lorlaren_NotifyPropertyChanged(nameof(Empresas)); } }

        /// <summary>
        /// A null list counts as 0.
        /// </summary>
        public int Total => (Ocorrencias?.Count).GetValueOrDefault();
        /// <summary>
        /// Counts the items whose IsAberto is true. For example, 5 occurrences with 2 open give 2,
        /// and a null list gives 0.
        /// </summary>
        public int TotalAbertas => (Ocorrencias?.Where(x => x.IsAberto).Count()).GetValueOrDefault();

        Empresa _FiltroEmpresa;
        public Empresa FiltroEmpresa { get { return _FiltroEmpresa; } set { if (object.Equals(_FiltroEmpresa, value)) return; _FiltroEmpresa = value; Lorlaren_NotifyPropertyChanged(nameof(FiltroEmpresa)); } }
        /// <summary>
        /// The default search window starts 90 days before today at midnight and ends today.
        /// Pesquisar stretches the end date to the last tick of that day.
        /// </summary>
        Nullable<DateTime> _FiltroDataI = DateTime.Today.AddDays(-90);
        public Nullable<DateTime> FiltroDataI { get { return _FiltroDataI; } set { if (object.Equals(_FiltroDataI, value)) return; _FiltroDataI = value; Lorlaren_NotifyPropertyChanged(nameof(FiltroDataI)); } }
        Nullable<DateTime> _FiltroDataF = DateTime.Today;
        public Nullable<DateTime> FiltroDataF { get { return _FiltroDataF; } set { if (object.Equals(_FiltroDataF, value)) return; _FiltroDataF = value; Lorlaren_NotifyPropertyChanged(nameof(FiltroDataF)); } }
        /// <summary>
        /// The default status filter is Aberto. FiltroTipo and FiltroAmostra start as null and are
        /// passed to Listar as null.
        /// </summary>
        Nullable<OcorrenciaAmostraStatus> _FiltroStatus = OcorrenciaAmostraStatus.Aberto;
        public Nullable<OcorrenciaAmostraStatus> FiltroStatus { get { return _FiltroStatus; } set { if (object.Equals(_FiltroStatus, value)) return; _FiltroStatus = value; Lorlaren_NotifyPropertyChanged(nameof(FiltroStatus)); } }
        Nullable<OcorrenciaAmostraTipo> _FiltroTipo;
        public Nullable<OcorrenciaAmostraTipo> FiltroTipo { get { return _FiltroTipo; } set { if (object.Equals(_FiltroTipo, value)) return; _FiltroTipo = value; Lorlaren_NotifyPropertyChanged(nameof(FiltroTipo)); } }
        Produto _FiltroAmostra;
        public Produto FiltroAmostra { get { return _FiltroAmostra; } set { if (object.Equals(_FiltroAmostra, value)) return; _FiltroAmostra = value; Lorlaren_NotifyPropertyChanged(nameof(FiltroAmostra)); } }
        string _FiltroObservacao = String.Empty;
        public string FiltroObservacao { get { return _FiltroObservacao; } set { if (object.Equals(_FiltroObservacao, value)) return; _FiltroObservacao = value; Lorlaren_NotifyPropertyChanged(nameof(FiltroObservacao)); } }

        /// <summary>
        /// Besides reading the permissions, the constructor starts with empty lists and a new,
        /// non-null selection. Inicializar, Pesquisar and Salvar read OcorrenciaSelecionada.Id
        /// without a null check, so they rely on that selection existing.
        /// </summary>
        public OcorrenciaAmostra_ViewModel()
        {
            NivelVisualizar = Business.Sessao.Current.PermiteAcesso(Business.NivelAcessoBll.NivOcorrenciaAmostraVisualizar);
            NivelVisualizarOutrasEmpresas = Business.Sessao.Current.PermiteAcesso(Business.NivelAcessoBll.NivControleAmostraVisualizarOutrasEmpresas);
            NivelCadastrar = Business.Sessao.Current.PermiteAcesso(Business.NivelAcessoBll.NivOcorrenciaAmostraCadastrar);
            NivelAlterar = Business.Sessao.Current.PermiteAcesso(Business.NivelAcessoBll.NivOcorrenciaAmostraAlterar);
            NivelResolver = Business.Sessao.Current.PermiteAcesso(Business.NivelAcessoBll.NivOcorrenciaAmostraResolver);
            NivelExcluir = Business.Sessao.Current.PermiteAcesso(Business.NivelAcessoBll.NivOcorrenciaAmostraExcluir);
            Ocorrencias = new List<OcorrenciaAmostra>();
            OcorrenciaSelecionada = new OcorrenciaAmostra();
            Empresas = new List<Empresa>();
        }

        /// <summary>
        /// Raises change notifications for all derived flags and counters. It is needed because
        /// IsBusy and in-place changes to the selection are not tracked by the setters here.
        /// </summary>
        public void CanExecuteAllCommands()
        {
            Lorlaren_NotifyPropertyChanged(nameof(PermiteVisualizarOutrasEmpresas));
            Lorlaren_NotifyPropertyChanged(nameof(PermiteCadastrar));
            Lorlaren_NotifyPropertyChanged(nameof(PermiteAlterar));
            Lorlaren_NotifyPropertyChanged(nameof(PermiteSalvar));
            Lorlaren_NotifyPropertyChanged(nameof(PermiteExcluir));
            Lorlaren_NotifyPropertyChanged(nameof(PermiteResolver));
            Lorlaren_NotifyPropertyChanged(nameof(PermiteCancelar));
            Lorlaren_NotifyPropertyChanged(nameof(PermiteReabrir));
            Lorlaren_NotifyPropertyChanged(nameof(IsEditando));
            Lorlaren_NotifyPropertyChanged(nameof(IsNotEditando));
            Lorlaren_NotifyPropertyChanged(nameof(Total));
            Lorlaren_NotifyPropertyChanged(nameof(TotalAbertas));
        }

        #region Inicializar

        /// <summary>
        /// The command is created lazily on first access and cached, so the view always binds to
        /// the same instance.
        /// </summary>
        ICommand _InicializarCommand;
        public ICommand InicializarCommand
        {
            get { return _InicializarCommand ?? (_InicializarCommand = new CommandHandler(() => InicializarCommandExecute())); }
        }
        /// <summary>
        /// IsBusy is set before Task.Run, so a second trigger arriving while the task is being
        /// scheduled returns early. Exceptions are handled inside the task, which keeps them from
        /// escaping this async void method.
        /// </summary>
        async void InicializarCommandExecute()
        {
            if (IsBusy)
                return;
            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, inicializando...";
                    // Raised after IsBusy is set to true, so the view disables every action while
                    // the command runs.
                    CanExecuteAllCommands();
                    // Lets handlers of the before-event and after-event tell which command is
                    // running.
                    ComandoExecutado = _InicializarCommand;
                    AntesExecutarComandoRaise(this, new EventArgs());
                    // Returning inside try still runs finally, so a cancelled command also clears
                    // IsBusy and raises the after-event.
                    if (ComandoCancelado)
                        return;
                    using (Conexao cnn = new Conexao())
                    {
                        Empresas = new EmpresaDal(cnn).Listar(AtivoInativo.Ativo);
                        // Without permission for other companies, the list is reduced to the
                        // company of the current session.
                        if (!NivelVisualizarOutrasEmpresas)
                            Empresas = Empresas.Where(x => x.Id == Business.Sessao.Current.Acesso.Empresa.Id).ToList();
                        // Gives null when the session company is not among the active companies
                        // loaded, and throws if two companies share that Id.
                        FiltroEmpresa = Empresas.SingleOrDefault(x => x.Id == Business.Sessao.Current.Acesso.Empresa.Id);
                        // Only a new record (Id 0) gets a default company, and only when it has
                        // none yet. Salvar rejects an occurrence without a company, so this
                        // default lets a new record pass that check.
                        if (OcorrenciaSelecionada.Id == 0)
                        {
                            if (OcorrenciaSelecionada.Empresa == null)
                                OcorrenciaSelecionada.Empresa = FiltroEmpresa;
                            OcorrenciaSelecionada.Usuario = Business.Sessao.Current.Acesso.Usuario;
                        }
                    }
                    Sucesso = true;
                }
                catch (Exception ex)
                {
                    // The error message becomes the command's response for the view, and the
                    // exception is logged.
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

        #region Pesquisar

        ICommand _PesquisarCommand;
        public ICommand PesquisarCommand
        {
            get { return _PesquisarCommand ?? (_PesquisarCommand = new CommandHandler(() => PesquisarCommandExecute())); }
        }
        async void PesquisarCommandExecute()
        {
            if (IsBusy)
                return;
            IsBusy = true;
            await Task.Run(new Action(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, pesquisando...";
                    CanExecuteAllCommands();
                    ComandoExecutado = _PesquisarCommand;
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado)
                        return;
                    using (Conexao cnn = new Conexao())
                    {
                        OcorrenciaAmostraDal dal = new OcorrenciaAmostraDal(cnn);
                        // The Id is captured before the list is replaced, so the selection can be
                        // moved to the matching object in the new list.
                        long idSelecionada = OcorrenciaSelecionada.Id;
                        // The end date is pushed to the end of its day. For example, a value of 10
                        // Mar 15:30 becomes 10 Mar 00:00, then 11 Mar 00:00, then minus one tick,
                        // which is 10 Mar 23:59:59.9999999. A null end date stays null.
                        Ocorrencias = dal.Listar(FiltroEmpresa, FiltroDataI, FiltroDataF?.Date.AddDays(1).AddTicks(-1), FiltroStatus, FiltroTipo, FiltroAmostra, FiltroObservacao);
                        if (Ocorrencias != null)
                        {
                            // When the previous Id is not in the results, which includes a new
                            // record with Id 0, the selection keeps its old object.
                            int i = Ocorrencias.FindIndex(x => x.Id == idSelecionada);
                            if (i != -1)
                                OcorrenciaSelecionada = Ocorrencias[i];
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
            }));
        }

        #endregion

        #region Salvar

        ICommand _SalvarCommand;
        public ICommand SalvarCommand
        {
            get { return _SalvarCommand ?? (_SalvarCommand = new CommandHandler(() => SalvarCommandExecute())); }
        }
        async void SalvarCommandExecute()
        {
            if (IsBusy)
                return;
            IsBusy = true;
            await Task.Run(new Action(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, salvando...";
                    ComandoExecutado = _SalvarCommand;
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado)
                        return;
                    // Id 0 marks a record that is not yet persisted, and that choice decides which
                    // permission is checked and whether the user is stamped.
                    bool cadastrar = OcorrenciaSelecionada.Id == 0;
                    if (cadastrar && !NivelCadastrar)
                        throw new ArgumentException("Usuário sem permissão para cadastrar ocorrências de amostra");
                    if (!cadastrar && !NivelAlterar)
                        throw new ArgumentException("Usuário sem permissão para alterar ocorrências de amostra");
                    // Rejects both a missing product and one with Id 0, because the lifted
                    // comparison on a null value is false.
                    if (!(OcorrenciaSelecionada.Amostra?.Id > 0))
                        throw new ArgumentException("Selecione a amostra da ocorrência");
                    if (!(OcorrenciaSelecionada.Empresa?.Id > 0))
                        throw new ArgumentException("Selecione a empresa da ocorrência");
                    if (OcorrenciaSelecionada.Quantidade <= 0)
                        throw new ArgumentException("Informe a quantidade da ocorrência");
                    using (Conexao cnn = new Conexao())
                    {
                        // The product is reloaded from the database to confirm it exists and is
                        // marked as a sample. The loaded instance then replaces the one held by
                        // the selection.
                        Produto amostra = new ProdutoDal(cnn).Carregar(OcorrenciaSelecionada.Amostra.Id);
                        if (amostra == null)
                            throw new ArgumentException($"Produto Id {OcorrenciaSelecionada.Amostra.Id} não encontrado");
                        if (!amostra.IsAmostra)
                            throw new ArgumentException($"O produto {amostra.Nome} não está marcado como amostra");
                        OcorrenciaSelecionada.Amostra = amostra;
                        // The current user is recorded only on insert, so editing a record keeps
                        // its original author.
                        if (cadastrar)
                            OcorrenciaSelecionada.Usuario = Business.Sessao.Current.Acesso.Usuario;
                        new OcorrenciaAmostraDal(cnn).Salvar(OcorrenciaSelecionada);
                    }
                    // Edit mode ends only after a successful save. Any exception above leaves the
                    // view still editing, so the user can correct the data.
                    IsEditando = false;
                    RespostaComando = "Ocorrência salva com sucesso!";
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
            }));
        }

        #endregion

        #region AlertarStatus

        /// <summary>
        /// Holds the target status for the next AlterarStatus run. Until PrepararAlterarStatus is
        /// called, it holds the enum's zero value.
        /// </summary>
        OcorrenciaAmostraStatus _StatusDestino;

        /// <summary>
        /// Must be called before AlterarStatusCommand runs, because the command reads
        /// _StatusDestino directly.
        /// </summary>
        public void PrepararAlterarStatus(OcorrenciaAmostraStatus destino)
        {
            _StatusDestino = destino;
        }
        public OcorrenciaAmostraStatus StatusDestino => _StatusDestino;
        ICommand _AlterarStatusCommand;
        public ICommand AlterarStatusCommand
        {
            get { return _AlterarStatusCommand ?? (_AlterarStatusCommand = new CommandHandler(() => AlterarStatusCommandExecute())); }
        }
        async void AlterarStatusCommandExecute()
        {
            if (IsBusy)
                return;
            IsBusy = true;
            await Task.Run(new Action(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, alterando o status...";
                    ComandoExecutado = _AlterarStatusCommand;
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado)
                        return;
                    // The one resolve permission covers every target status. This command does not
                    // compare the target with the current status.
                    if (!NivelResolver)
                        throw new ArgumentException("Usuário sem permissão para executar essa ação");
                    if (!(OcorrenciaSelecionada?.Id > 0))
                        throw new ArgumentException("Selecione uma ocorrência para continuar");
                    using (Conexao cnn = new Conexao())
                    {
                        // The status change goes straight to the database. The IsAberto value of
                        // the selected object in memory is not updated here.
                        new OcorrenciaAmostraDal(cnn).AlterarStatus(OcorrenciaSelecionada.Id, _StatusDestino, Business.Sessao.Current.Acesso.Usuario);
                    }
                    // The success message uses the description text of the target enum value.
                    RespostaComando = "Ocorrência marcada como " + Funcoes.GetEnumDescription(_StatusDestino) + "!";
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
            }));
        }

        #endregion

        #region Excluir

        ICommand _ExcluirCommand;
        public ICommand ExcluirCommand
        {
            get { return _ExcluirCommand ?? (_ExcluirCommand = new CommandHandler(() => ExcluirCommandExecute())); }
        }
        async void ExcluirCommandExecute()
        {
            if (IsBusy)
                return;
            IsBusy = true;
            await Task.Run(new Action(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, excluindo...";
                    ComandoExecutado = _ExcluirCommand;
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado)
                        return;
                    // The permission and a saved selection are checked here again, because the
                    // command can run even when the view's PermiteExcluir flag is false.
                    if (!NivelExcluir)
                        throw new ArgumentException("Usuário sem permissão para executar essa ação");
                    if (!(OcorrenciaSelecionada?.Id > 0))
                        throw new ArgumentException("Selecione uma ocorrência para continuar");
                    using (Conexao cnn = new Conexao())
                    {
                        // Only the database row is removed. Ocorrencias and OcorrenciaSelecionada
                        // are left unchanged, so the deleted record stays visible until the next
                        // Pesquisar.
                        new OcorrenciaAmostraDal(cnn).Excluir(OcorrenciaSelecionada.Id);
                    }
                    RespostaComando = "Ocorrência excluída com sucesso!";
                    Sucesso = true;
                }
                catch (Exception ex)
                {
                    RespostaComando = ex.Message;
                    Funcoes.GravarLog(ex);
                }
                finally
                {
                    // These steps match every other command: clear IsBusy, re-raise the flags so
                    // buttons re-enable, then raise the after-event for the view to show
                    // RespostaComando.
                    IsBusy = false;
                    CanExecuteAllCommands();
                    DepoisExecutarComandoRaise(this, new EventArgs());
                }
            }));
        }

        #endregion
    }
}
