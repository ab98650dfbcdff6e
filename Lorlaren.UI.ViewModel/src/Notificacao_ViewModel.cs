/*
 * A view model that shows notifications and acts on the selected one: releasing it needs another
 * user's credentials, while cancelling is done under the session user. The Liberar, Cancelar and
 * Inicializar commands share one flow. Each checks IsBusy, then does the work on a pool thread
 * inside try/catch/finally. The work records ComandoExecutado, raises the before-event, honours
 * ComandoCancelado, stores any error in RespostaComando and raises the after-event in finally.
 * Liberar and Cancelar both reload the notification inside a transaction. Each only proceeds while
 * the status is still Pendente, then saves the new status together with a NotificacaoHistorico
 * row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using Lorlaren.Business;

namespace Lorlaren.UI.ViewModel
{
    public partial class Notificacao_ViewModel : Base_ViewModel
    {
        #region Propriedades

        private bool _nivelImprimir;
        /// <summary>
        /// Because PermiteImprimir is derived from this value, the setter raises a notification for
        /// both properties, not just for itself.
        /// </summary>
        private bool NivelImprimir { get => _nivelImprimir; set { if (_nivelImprimir == value) return; _nivelImprimir = value; this.Lorlaren_NotifyPropertyChanged(nameof(PermiteImprimir)); this.Lorlaren_NotifyPropertyChanged(nameof(NivelImprimir)); } }
        /// <summary>
        /// Both conditions must hold. For example, if the print level was granted but a command is
        /// running, IsNotBusy is false and so this is false.
        /// </summary>
        public bool PermiteImprimir { get => this.IsNotBusy && this.NivelImprimir; }

        private Notificacao _notificacaoSelecionada;
        public Notificacao NotificacaoSelecionada { get => this._notificacaoSelecionada; set { if (Object.Equals(this._notificacaoSelecionada, value)) return; this._notificacaoSelecionada = value; this.Lorlaren_NotifyPropertyChanged(nameof(NotificacaoSelecionada)); } }
        private List<Notificacao> _notificacoes;
        /// <summary>
        /// List&lt;T&gt; compares by reference, so only assigning a new list raises the
        /// notification; adding items to the current list does not.
        /// </summary>
        public List<Notificacao> Notificacoes { get => this._notificacoes; set { if (Object.Equals(this._notificacoes, value)) return; this._notificacoes = value; this.Lorlaren_NotifyPropertyChanged(nameof(Notificacoes)); } }
        private NotificacaoHistorico _historicoSelecionado;
        public NotificacaoHistorico HistoricoSelecionado { get => this._historicoSelecionado; set { if (Object.Equals(this._historicoSelecionado, value)) return; this._historicoSelecionado = value; this.Lorlaren_NotifyPropertyChanged(nameof(HistoricoSelecionado)); } }

        private string _observacao;
        public string Observacao { get => this._observacao; set { if (String.Equals(this._observacao, value)) return; this._observacao = value; this.Lorlaren_NotifyPropertyChanged(nameof(Observacao)); } }
        private string _usuarioLiberacao;
        public string UsuarioLiberacao { get => this._usuarioLiberacao; set { if (String.Equals(this._usuarioLiberacao, value)) return; this._usuarioLiberacao = value; this.Lorlaren_NotifyPropertyChanged(nameof(UsuarioLiberacao)); } }
        private string _senhaLiberacao;
        public string SenhaLiberacao { get => this._senhaLiberacao; set { if (String.Equals(this._senhaLiberacao, value)) return; this._senhaLiberacao = value; this.Lorlaren_NotifyPropertyChanged(nameof(SenhaLiberacao)); } }

        /// <summary>
        /// Both date filters start at today's date, taken when the view model is built.
        /// </summary>
        private DateTime? _filtroDataI = DateTime.Today;
        public DateTime? FiltroDataI { get => this._filtroDataI; set { if (Object.Equals(this._filtroDataI, value)) return; this._filtroDataI = value; this.Lorlaren_NotifyPropertyChanged(nameof(FiltroDataI)); } }
        private DateTime? _filtroDataF = DateTime.Today;
        public DateTime? FiltroDataF { get => this._filtroDataF; set { if (Object.Equals(this._filtroDataF, value)) return; this._filtroDataF = value; this.Lorlaren_NotifyPropertyChanged(nameof(FiltroDataF)); } }
        private StatusNotificacao? _filtroStatus;
        public StatusNotificacao? FiltroStatus { get => this._filtroStatus; set { if (Object.Equals(this._filtroStatus, value)) return; this._filtroStatus = value; this.Lorlaren_NotifyPropertyChanged(nameof(FiltroStatus)); } }
        private int? _filtroEmpresa;
        public int? FiltroEmpresa { get => this._filtroEmpresa; set { if (Object.Equals(this._filtroEmpresa, value)) return; this._filtroEmpresa = value; this.Lorlaren_NotifyPropertyChanged(nameof(FiltroEmpresa)); } }
        private Usuario _filtroUsuario;
        public Usuario FiltroUsuario { get => this._filtroUsuario; set { if (Object.Equals(this._filtroUsuario, value)) return; this._filtroUsuario = value; this.Lorlaren_NotifyPropertyChanged(nameof(FiltroUsuario)); } }
        private NotificacaoTipo? _filtroTipo;
        public NotificacaoTipo? FiltroTipo { get => this._filtroTipo; set { if (Object.Equals(this._filtroTipo, value)) return; this._filtroTipo = value; this.Lorlaren_NotifyPropertyChanged(nameof(FiltroTipo)); } }
        private string _filtroOrigem;
        public string FiltroOrigem { get => this._filtroOrigem; set { if (String.Equals(this._filtroOrigem, value)) return; this._filtroOrigem = value; this.Lorlaren_NotifyPropertyChanged(nameof(FiltroOrigem)); } }
        private long? _filtroId1;
        public long? FiltroId1 { get => this._filtroId1; set { if (Object.Equals(this._filtroId1, value)) return; this._filtroId1 = value; this.Lorlaren_NotifyPropertyChanged(nameof(FiltroId1)); } }
        private long? _filtroId2;
        public long? FiltroId2 { get => this._filtroId2; set { if (Object.Equals(this._filtroId2, value)) return; this._filtroId2 = value; this.Lorlaren_NotifyPropertyChanged(nameof(FiltroId2)); } }
        private string _filtroTitulo;
        public string FiltroTitulo { get => this._filtroTitulo; set { if (String.Equals(this._filtroTitulo, value)) return; this._filtroTitulo = value; this.Lorlaren_NotifyPropertyChanged(nameof(FiltroTitulo)); } }
        private string _filtroDescricao;
        public string FiltroDescricao { get => this._filtroDescricao; set { if (String.Equals(this._filtroDescricao, value)) return; this._filtroDescricao = value; this.Lorlaren_NotifyPropertyChanged(nameof(FiltroDescricao)); } }
        private Usuario _filtroUsuarioHistorico;
        public Usuario FiltroUsuarioHistorico { get => this._filtroUsuarioHistorico; set { if (Object.Equals(this._filtroUsuarioHistorico, value)) return; this._filtroUsuarioHistorico = value; this.Lorlaren_NotifyPropertyChanged(nameof(FiltroUsuarioHistorico)); } }
        private DateTime? _filtroDataIHistorico;
        public DateTime? FiltroDataIHistorico { get => this._filtroDataIHistorico; set { if (Object.Equals(this._filtroDataIHistorico, value)) return; this._filtroDataIHistorico = value; this.Lorlaren_NotifyPropertyChanged(nameof(FiltroDataIHistorico)); } }
        private DateTime? _filtroDataFHistorico;
        public DateTime? FiltroDataFHistorico { get => this._filtroDataFHistorico; set { if (Object.Equals(this._filtroDataFHistorico, value)) return; this._filtroDataFHistorico = value; this.Lorlaren_NotifyPropertyChanged(nameof(FiltroDataFHistorico)); } }
        private NotificacaoHistoricoTipo? _filtroHistoricoTipo;
        public NotificacaoHistoricoTipo? FiltroHistoricoTipo { get => this._filtroHistoricoTipo; set { if (Object.Equals(this._filtroHistoricoTipo, value)) return; this._filtroHistoricoTipo = value; this.Lorlaren_NotifyPropertyChanged(nameof(FiltroHistoricoTipo)); } }

        #endregion

        #region Outros

        /// <summary>
        /// The print permission is read from the session once, here, so later session changes are
        /// not picked up by this instance.
        /// </summary>
        public Notificacao_ViewModel()
        {
            this.NivelImprimir = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivNotificacaoImprimir);

            // Starting with an empty string means a history row saved without typing anything gets
            // "" as Observacao rather than null.
            this.Observacao = String.Empty;

            this.CanExecuteAllCommands();
        }

        /// <summary>
        /// Raises the notification for PermiteImprimir, whose value depends on IsBusy, so callers
        /// use this around busy-state changes.
        /// </summary>
        private void CanExecuteAllCommands()
        {
            this.Lorlaren_NotifyPropertyChanged(nameof(this.PermiteImprimir));
        }

        #endregion

        #region Métodos Command

        #region LiberarCommand

        private ICommand _LiberarCommand = null;
        /// <summary>
        /// Created on first read and cached, so every binding shares one command instance.
        /// </summary>
        public ICommand LiberarCommand { get => this._LiberarCommand ?? (this._LiberarCommand = new CommandHandler(() => this.LiberarCommandExecute())); }
        private async void LiberarCommandExecute()
        {
            // A second click while a command runs is ignored. IsBusy is set right after this
            // check, before the task starts.
            if (this.IsBusy) return;
            this.IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    this.IsBusy = true;
                    // Cleared at the start and set true only after the commit, so any early return
                    // or exception leaves Sucesso false.
                    Sucesso = false;
                    // Set before the before-event is raised, so the running command is already
                    // recorded when handlers of that event run.
                    this.ComandoExecutado = _LiberarCommand;
                    AntesExecutarComandoRaise(this, new EventArgs());

                    // Each validation failure throws ArgumentException; the catch turns its
                    // message into RespostaComando.
                    if (Funcoes.IsNull(UsuarioLiberacao)) throw new ArgumentException("Informe o usuário da liberação");
                    if (Funcoes.IsNull(SenhaLiberacao)) throw new ArgumentException("Informe a senha");

                    // Returning here still passes through finally, so IsBusy is cleared and the
                    // after-event is raised, with Sucesso still false.
                    if (ComandoCancelado) return;

                    Usuario usu;
                    // The releasing user is loaded on a separate connection, before and outside
                    // the transaction used for the update.
                    using (var con = new Conexao())
                        usu = new UsuarioDal(con).Carregar(UsuarioLiberacao, CargaBusca.Completa);
                    if (usu == null) throw new ArgumentException("Usuário não encontrado");
                    // The typed password is run through Encrypt and compared with the stored Senha
                    // value.
                    if (usu.Senha != SenhaLiberacao.Encrypt()) throw new ArgumentException("A senha informada está incorreta");
                    // A loaded user whose Id is 0 skips both the company check and the permission
                    // check below.
                    if (usu.Id != 0)
                    {
                        if (!usu.Empresas.Contains(Sessao.Current.Acesso.Empresa.Id)) throw new ArgumentException("O usuário informado não tem acesso à empresa atual");
                        // The user must hold an access level whose Id equals the selected
                        // notification's Permissao value.
                        if (!usu.NiveisAcesso.Exists(n => n.Id == this.NotificacaoSelecionada.Permissao)) throw new ArgumentException("O usuário informado não tem acesso para esta liberar esta ação");
                    }

                    using (var con = new Conexao())
                    {
                        // The status change and the history insert share this transaction, and
                        // Commit is reached only if the reload, the status check and both saves
                        // succeed.
                        con.StartTransaction();
                        // The notification is reloaded by Id so the status check sees changes made
                        // by other users; assigning it replaces the selected object and raises its
                        // notification.
                        this.NotificacaoSelecionada = new NotificacaoDal(con).Carregar(this.NotificacaoSelecionada.Id, CargaBusca.Simples);
                        // Only a Pendente notification can move on. If another user has already
                        // concluded it, the message here is what ends up in RespostaComando.
                        if (this.NotificacaoSelecionada.Status != StatusNotificacao.Pendente) throw new ArgumentException("A notificação já foi concluída por outro usuário");
                        NotificacaoSelecionada.Status = StatusNotificacao.Concluida;
                        new NotificacaoDal(con).Salvar(NotificacaoSelecionada);
                        var historico = new NotificacaoHistorico()
                        {
                            Notificacao = NotificacaoSelecionada,
                            Usuario = usu,
                            Tipo = NotificacaoHistoricoTipo.Liberado,
                            Observacao = this.Observacao,
                        };
                        new NotificacaoHistoricoDal(con).Salvar(historico);
                        con.Commit();
                    }

                    Sucesso = true;
                }
                catch (Exception ex)
                {
                    // The exception is logged and kept as a message but not rethrown, so nothing
                    // escapes this async void method.
                    RespostaComando = ex.Message;
                    Funcoes.GravarLog(ex);
                }
                finally
                {
                    // Runs on success, on the ComandoCancelado return and after any exception
                    // alike.
                    this.IsBusy = false;
                    DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }
        #endregion

        #region CancelarCommand

        private ICommand _CancelarCommand = null;
        public ICommand CancelarCommand { get => this._CancelarCommand ?? (this._CancelarCommand = new CommandHandler(() => this.CancelarCommandExecute())); }
        /// <summary>
        /// Follows the same flow as Liberar without the credential checks. The status also becomes
        /// Concluida, and the difference is recorded in the history row as type Cancelado, authored
        /// by the session user.
        /// </summary>
        private async void CancelarCommandExecute()
        {
            if (this.IsBusy) return;
            this.IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;

                    ComandoExecutado = _CancelarCommand;
                    AntesExecutarComandoRaise(this, new EventArgs());
                    // There is no validation step before this check, so the cancel can stop right
                    // after the before-event handlers run.
                    if (ComandoCancelado) return;

                    using (var con = new Conexao())
                    {
                        con.StartTransaction();
                        this.NotificacaoSelecionada = new NotificacaoDal(con).Carregar(this.NotificacaoSelecionada.Id, CargaBusca.Simples);
                        if (this.NotificacaoSelecionada.Status != StatusNotificacao.Pendente) throw new ArgumentException("A notificação já foi concluída por outro usuário");
                        this.NotificacaoSelecionada.Status = StatusNotificacao.Concluida;
                        new NotificacaoDal(con).Salvar(NotificacaoSelecionada);
                        var historico = new NotificacaoHistorico()
                        {
                            Notificacao = this.NotificacaoSelecionada,
                            Usuario = Sessao.Current.Acesso.Usuario,
                            Tipo = NotificacaoHistoricoTipo.Cancelado,
                            Observacao = this.Observacao,
                        };
                        new NotificacaoHistoricoDal(con).Salvar(historico);
                        con.Commit();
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
                    DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }

        #endregion

        #region PesquisarCommand

        private ICommand _PesquisarCommand = null;
        public ICommand PesquisarCommand { get => this._PesquisarCommand ?? (this._PesquisarCommand = new CommandHandler(() => this.PesquisarCommandExecute())); }
        private async void PesquisarCommandExecute()
        {
            if (this.IsBusy) return;
            // Only the busy check runs on the calling thread; PesquisarAcao runs on a pool thread.
            await Task.Run(new Action(this.PesquisarAcao));
        }

        #endregion

        #region InicializarCommand

        private ICommand _InicializarCommand = null;
        /// <summary>
        /// This command takes the binding's command parameter, passed through as an object.
        /// </summary>
        public ICommand InicializarCommand { get => this._InicializarCommand ?? (this._InicializarCommand = new CommandHandler((notificacao) => this.InicializarCommandExecute(notificacao))); }
        private async void InicializarCommandExecute(object notificacao)
        {
            if (this.IsBusy) return;
            this.IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    this.IsBusy = true;
                    // The wait text is set and PermiteImprimir is re-notified before the
                    // before-event, so the screen reflects the busy state while loading.
                    this.TextoAguardar = "Aguarde, inicializando...";
                    this.CanExecuteAllCommands();
                    ComandoExecutado = _InicializarCommand;
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado) return;
                    // When a notification is passed, it is reloaded by its Id. A parameter that is
                    // not a Notificacao makes the cast yield null, so reading Id throws, and the
                    // catch reports the exception message.
                    if (notificacao != null)
                    {
                        using (var con = new Conexao())
                            notificacao = new NotificacaoDal(con).Carregar(((notificacao as Notificacao).Id), CargaBusca.Simples);
                    }
                    // With no parameter, or when the reload returns null, a new empty Notificacao
                    // becomes the selection.
                    this.NotificacaoSelecionada = (notificacao as Notificacao) ?? new Notificacao();
                    Sucesso = true;
                }
                catch (Exception ex)
                {
                    RespostaComando = ex.Message;
                    Funcoes.GravarLog(ex);
                }
                finally
                {
                    this.IsBusy = false;
                    // Re-notifies PermiteImprimir now that IsBusy is false, so printing can be
                    // enabled again.
                    this.CanExecuteAllCommands();
                    DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }

        #endregion

        #endregion
    }
}
