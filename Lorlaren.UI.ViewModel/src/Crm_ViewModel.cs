/*
 * Drives a screen for listing, editing, deleting and exporting Crm records, checking per-action
 * access rights from the current session. The constructor reads those rights once, fills the
 * company and type lists, and sets the default filters. Each Permite* property combines a right
 * with IsNotBusy and, for record actions, the selected record's Id and Status. Every command works
 * the same way on a pool thread: it marks the view model busy, sets ComandoExecutado, raises the
 * before-event and stops if ComandoCancelado is set, does its database or spreadsheet work, and
 * reports the outcome through Sucesso or RespostaComando. Its finally block then clears IsBusy and
 * raises the after-event.
 */
using Lorlaren.Business;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Excel;
using Lorlaren.Tools;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Lorlaren.UI.ViewModel
{
    /// <summary>
    /// Command execution state (IsBusy, TextoAguardar, ComandoExecutado, ComandoCancelado, Sucesso,
    /// RespostaComando, Tag) and the before and after events come from Base_ViewModel. This class
    /// only reads and sets them in a fixed order around each command.
    /// </summary>
    public class Crm_ViewModel : Base_ViewModel
    {
        #region Controle de níveis de acessos

        /// <summary>
        /// The raw access rights start as false. In the constructor, only a right the session
        /// grants changes a field and raises a notification.
        /// </summary>
        private Boolean _NivelCadastrar = false;
        private Boolean _NivelAlterar = false;
        private Boolean _NivelExcluir = false;
        private Boolean _NivelAtender = false;
        private Boolean _NivelConcluir = false;
        private Boolean _NivelCancelar = false;
        private Boolean _NivelEstornar = false;
        private Boolean _NivelOutrasEmpresas = false;
        private Boolean _NivelImprimir = false;

        /// <summary>
        /// Each Nivel setter also raises the matching Permite property, because the UI binds to
        /// Permite* and cannot see the Nivel value change. The early return on an equal value
        /// avoids repeated notifications.
        /// </summary>
        protected Boolean NivelCadastrar
        {
            get { return _NivelCadastrar; }
            set
            {
                if (this._NivelCadastrar == value) return;
                this._NivelCadastrar = value;
                Lorlaren_NotifyPropertyChanged(nameof(PermiteCadastrar));
                Lorlaren_NotifyPropertyChanged(nameof(NivelCadastrar));
            }
        }

        protected Boolean NivelAlterar
        {
            get { return _NivelAlterar; }
            set
            {
                if (this._NivelAlterar == value) return;
                this._NivelAlterar = value;
                Lorlaren_NotifyPropertyChanged(nameof(PermiteAlterar));
                Lorlaren_NotifyPropertyChanged(nameof(NivelAlterar));
            }
        }

        private Boolean NivelExcluir
        {
            get { return this._NivelExcluir; }
            set
            {
                if (this._NivelExcluir == value) return;
                this._NivelExcluir = value;
                Lorlaren_NotifyPropertyChanged(nameof(PermiteExcluir));
                Lorlaren_NotifyPropertyChanged(nameof(NivelExcluir));
            }
        }

        private Boolean NivelAtender
        {
            get { return this._NivelAtender; }
            set
            {
                if (this._NivelAtender == value) return;
                this._NivelAtender = value;
                Lorlaren_NotifyPropertyChanged(nameof(PermiteAtender));
                Lorlaren_NotifyPropertyChanged(nameof(NivelAtender));
            }
        }

        private Boolean NivelConcluir
        {
            get { return this._NivelConcluir; }
            set
            {
                if (this._NivelConcluir == value) return;
                this._NivelConcluir = value;
                Lorlaren_NotifyPropertyChanged(nameof(PermiteConcluir));
                Lorlaren_NotifyPropertyChanged(nameof(NivelConcluir));
            }
        }

        private Boolean NivelCancelar
        {
            get { return this._NivelCancelar; }
            set
            {
                if (this._NivelCancelar == value) return;
                this._NivelCancelar = value;
                Lorlaren_NotifyPropertyChanged(nameof(PermiteCancelar));
                Lorlaren_NotifyPropertyChanged(nameof(NivelCancelar));
            }
        }

        private Boolean NivelEstornar
        {
            get { return this._NivelEstornar; }
            set
            {
                if (this._NivelEstornar == value) return;
                this._NivelEstornar = value;
                Lorlaren_NotifyPropertyChanged(nameof(PermiteEstornar));
                Lorlaren_NotifyPropertyChanged(nameof(NivelEstornar));
            }
        }

        private Boolean NivelOutrasEmpresas
        {
            get { return this._NivelOutrasEmpresas; }
            set
            {
                if (this._NivelOutrasEmpresas == value) return;
                this._NivelOutrasEmpresas = value;
                Lorlaren_NotifyPropertyChanged(nameof(PermiteOutrasEmpresas));
                Lorlaren_NotifyPropertyChanged(nameof(NivelOutrasEmpresas));
            }
        }

        private Boolean NivelImprimir
        {
            get { return this._NivelImprimir; }
            set
            {
                if (this._NivelImprimir == value) return;
                this._NivelImprimir = value;
                Lorlaren_NotifyPropertyChanged(nameof(PermiteImprimir));
                Lorlaren_NotifyPropertyChanged(nameof(NivelImprimir));
            }
        }

        /// <summary>
        /// Actions that need no selected record depend only on the right and the busy flag.
        /// </summary>
        public Boolean PermiteCadastrar { get { return NivelCadastrar && IsNotBusy; } }
        /// <summary>
        /// AtendimentoSelecionado?.Id &gt; 0 is a lifted comparison, so a null selection gives
        /// false rather than throwing. An unsaved Crm with Id 0 also gives false.
        /// </summary>
        public Boolean PermiteAlterar { get { return NivelAlterar && IsNotBusy && AtendimentoSelecionado?.Id > 0; } }
        public Boolean PermiteExcluir { get { return NivelExcluir && IsNotBusy && AtendimentoSelecionado?.Id > 0; } }
        /// <summary>
        /// The conditional operator binds more loosely than &amp;&amp;, so this reads as (right
        /// &amp;&amp; not busy &amp;&amp; Id &gt; 0) ? Status == Pendente : false. The status is
        /// only read once the selection is known to be non-null.
        /// </summary>
        public Boolean PermiteAtender { get { return NivelAtender && IsNotBusy && AtendimentoSelecionado?.Id > 0 ? AtendimentoSelecionado.Status == CrmStatus.Pendente : false; } }
        /// <summary>
        /// Conclude is offered only while the record is EmAndamento, which is the state after
        /// attending a Pendente one.
        /// </summary>
        public Boolean PermiteConcluir { get { return NivelConcluir && IsNotBusy && AtendimentoSelecionado?.Id > 0 ? AtendimentoSelecionado.Status == CrmStatus.EmAndamento : false; } }
        /// <summary>
        /// Cancel is offered for any status except Cancelado, and reversal for any except Pendente.
        /// A cancelled record therefore offers reversal but not cancellation.
        /// </summary>
        public Boolean PermiteCancelar { get { return NivelCancelar && IsNotBusy && AtendimentoSelecionado?.Id > 0 ? AtendimentoSelecionado.Status != CrmStatus.Cancelado : false; } }
        public Boolean PermiteEstornar { get { return NivelEstornar && IsNotBusy && AtendimentoSelecionado?.Id > 0 ? AtendimentoSelecionado.Status != CrmStatus.Pendente : false; } }
        public Boolean PermiteOutrasEmpresas { get { return NivelOutrasEmpresas && IsNotBusy; } }
        public Boolean PermiteImprimir { get { return NivelImprimir && IsNotBusy; } }

        #endregion

        /// <summary>
        /// The constructor does synchronous database work, opening one connection for both lookup
        /// lists, so creating the view model blocks until they load.
        /// </summary>
        public Crm_ViewModel()
        {
            // Sessão
            NivelCadastrar = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivCrmCadastrar);
            // Each right comes from one session check. These values are not read again later, so
            // rights changed during the session take effect only on a new instance.
            NivelAlterar = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivCrmAlterar);
            NivelExcluir = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivCrmExcluir);
            NivelAtender = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivCrmAtender);
            NivelConcluir = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivCrmConcluir);
            NivelCancelar = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivCrmCancelar);
            NivelEstornar = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivCrmEstornar);
            NivelOutrasEmpresas = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivCrmOutrasEmpresas);
            NivelImprimir = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivCrmImprimir);

            // Filtro
            FiltroEmpresa = Sessao.Current.Acesso.Empresa.Id;
            // The Conexao is disposed right after both Listar calls, so the two lists are loaded
            // before any filter or command uses them.
            using (Conexao cnx = new Conexao())
            {
                Empresas = new EmpresaDal(cnx).Listar(AtivoInativo.Ativo, CargaBusca.Simples);
                Tipos = new CrmTipoDal(cnx).Listar(null);
            }
            // The default window starts at midnight 15 days before today. The end below is today +
            // 31 days − 1 second, which is 23:59:59 on the 30th day after today.
            FiltroDataInicial = DateTime.Today.AddDays(-15);
            FiltroDataFinal = DateTime.Today.AddDays(31).AddSeconds(-1);
            FiltroTipo = null;
            FiltroCliente = null;
            FiltroResponsavel = null;
            // By default the search shows only open records, those Pendente or EmAndamento.
            FiltroStatus = new List<CrmStatus>() { CrmStatus.Pendente, CrmStatus.EmAndamento };
            FiltroSucesso = null;
            FiltroObra = null;

            // Pesquisa
            Atendimentos = new List<Crm>();

            // Dados selecionados
            AtendimentoSelecionado = new Crm();
        }

        #region métodos

        /// <summary>
        /// Case-insensitive match of the description against FiltroObservacao through Funcoes.Like.
        /// </summary>
        private Boolean BuscarObservacao(Crm crm)
        {
            return Funcoes.Like(crm.Descricao, FiltroObservacao, true);
        }

        #endregion

        #region Propriedades da ViewModel

        private Int32? _FiltroEmpresa;
        /// <summary>
        /// The list setters compare by reference with Object.Equals. Assigning a new list always
        /// notifies, while changing the same list in place does not.
        /// </summary>
        public List<Empresa> Empresas { get { return _Empresas; } set { if (Object.Equals(_Empresas, value)) { return; } _Empresas = value; Lorlaren_NotifyPropertyChanged(nameof(Empresas)); } }
        private List<Empresa> _Empresas;
        public List<CrmTipo> Tipos { get { return _Tipos; } set { if (Object.Equals(_Tipos, value)) { return; } _Tipos = value; Lorlaren_NotifyPropertyChanged(nameof(Tipos)); } }
        private List<CrmTipo> _Tipos;
        /// <summary>
        /// Null or 0 here means no company restriction when searching. The constructor starts it at
        /// the session's company.
        /// </summary>
        public Int32? FiltroEmpresa
        {
            get { return this._FiltroEmpresa; }
            set
            {
                if (Nullable.Equals(this._FiltroEmpresa, value)) return;
                this._FiltroEmpresa = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroEmpresa));
            }
        }

        /// <summary>
        /// Passed to the search as tipodata, selecting which date of the record the period filters
        /// on. It is not set in the constructor, so it starts at the enum's default value.
        /// </summary>
        private CrmFiltroData _FiltroPeriodo;
        public CrmFiltroData FiltroPeriodo
        {
            get { return this._FiltroPeriodo; }
            set
            {
                if (this._FiltroPeriodo == value) return;
                this._FiltroPeriodo = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroPeriodo));
            }
        }

        private DateTime _FiltroDataInicial;
        public DateTime FiltroDataInicial
        {
            get { return this._FiltroDataInicial; }
            set
            {
                if (DateTime.Equals(this._FiltroDataInicial, value)) return;
                this._FiltroDataInicial = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroDataInicial));
            }
        }

        private DateTime _FiltroDataFinal;
        public DateTime FiltroDataFinal
        {
            get { return this._FiltroDataFinal; }
            set
            {
                if (DateTime.Equals(this._FiltroDataFinal, value)) return;
                this._FiltroDataFinal = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroDataFinal));
            }
        }

        private List<CrmTipo> _FiltroTipo;
        public List<CrmTipo> FiltroTipo
        {
            get { return this._FiltroTipo; }
            set
            {
                if (object.Equals(this._FiltroTipo, value)) return;
                this._FiltroTipo = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroTipo));
            }
        }

        private Pessoa _FiltroCliente;
        public Pessoa FiltroCliente
        {
            get { return this._FiltroCliente; }
            set
            {
                if (object.Equals(this._FiltroCliente, value)) return;
                this._FiltroCliente = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroCliente));
            }
        }

        private Pessoa _FiltroResponsavel;
        public Pessoa FiltroResponsavel
        {
            get { return this._FiltroResponsavel; }
            set
            {
                if (object.Equals(this._FiltroResponsavel, value)) return;
                this._FiltroResponsavel = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroResponsavel));
            }
        }

        private Obra _FiltroObra;
        public Obra FiltroObra
        {
            get { return this._FiltroObra; }
            set
            {
                if (object.Equals(this._FiltroObra, value)) return;
                this._FiltroObra = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroObra));
            }
        }

        private List<CrmStatus> _FiltroStatus;
        public List<CrmStatus> FiltroStatus
        {
            get { return this._FiltroStatus; }
            set
            {
                if (object.Equals(this._FiltroStatus, value)) return;
                this._FiltroStatus = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroStatus));
            }
        }

        private Boolean? _FiltroSucesso;
        public Boolean? FiltroSucesso
        {
            get { return this._FiltroSucesso; }
            set
            {
                if (Nullable.Equals(this._FiltroSucesso, value)) return;
                this._FiltroSucesso = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroSucesso));
            }
        }

        private Boolean _FiltroSomenteComVendas;
        public Boolean FiltroSomenteComVendas
        {
            get { return this._FiltroSomenteComVendas; }
            set
            {
                if (this._FiltroSomenteComVendas == value) return;
                this._FiltroSomenteComVendas = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroSomenteComVendas));
            }
        }

        private String _FiltroObservacao;
        public String FiltroObservacao
        {
            get { return this._FiltroObservacao; }
            set
            {
                if (this._FiltroObservacao == value) return;
                this._FiltroObservacao = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroObservacao));
            }
        }

        private List<Crm> _Atendimentos;
        public List<Crm> Atendimentos
        {
            get { return this._Atendimentos; }
            set
            {
                if (object.Equals(this._Atendimentos, value)) return;
                this._Atendimentos = value;
                Lorlaren_NotifyPropertyChanged(nameof(Atendimentos));
            }
        }

        /// <summary>
        /// Changing the selection changes which record actions apply, so the setter re-raises every
        /// Permite property that reads AtendimentoSelecionado before announcing itself.
        /// </summary>
        private Crm _AtendimentoSelecionado;
        public Crm AtendimentoSelecionado
        {
            get { return this._AtendimentoSelecionado; }
            set
            {
                if (object.Equals(this._AtendimentoSelecionado, value)) return;
                this._AtendimentoSelecionado = value;
                Lorlaren_NotifyPropertyChanged(nameof(PermiteAlterar));
                Lorlaren_NotifyPropertyChanged(nameof(PermiteExcluir));
                Lorlaren_NotifyPropertyChanged(nameof(PermiteAtender));
                Lorlaren_NotifyPropertyChanged(nameof(PermiteConcluir));
                Lorlaren_NotifyPropertyChanged(nameof(PermiteCancelar));
                Lorlaren_NotifyPropertyChanged(nameof(PermiteEstornar));
                Lorlaren_NotifyPropertyChanged(nameof(AtendimentoSelecionado));
            }
        }

        /// <summary>
        /// The record being created or edited. SalvarCommand saves this one, not
        /// AtendimentoSelecionado, and it must be set before saving.
        /// </summary>
        private Crm _AtendimentoAlterando;
        public Crm AtendimentoAlterando
        {
            get { return this._AtendimentoAlterando; }
            set
            {
                if (object.Equals(this._AtendimentoAlterando, value)) return;
                this._AtendimentoAlterando = value;
                Lorlaren_NotifyPropertyChanged(nameof(AtendimentoAlterando));
            }
        }

        /// <summary>
        /// Atualizar permissões
        /// </summary>
        protected virtual void CanExecuteAllCommands()
        {
            // Raised after busy changes because every Permite property reads IsNotBusy.
            Lorlaren_NotifyPropertyChanged(nameof(PermiteCadastrar));
            Lorlaren_NotifyPropertyChanged(nameof(PermiteAlterar));
            Lorlaren_NotifyPropertyChanged(nameof(PermiteExcluir));
            Lorlaren_NotifyPropertyChanged(nameof(PermiteAtender));
            Lorlaren_NotifyPropertyChanged(nameof(PermiteConcluir));
            Lorlaren_NotifyPropertyChanged(nameof(PermiteCancelar));
            Lorlaren_NotifyPropertyChanged(nameof(PermiteEstornar));
            Lorlaren_NotifyPropertyChanged(nameof(PermiteImprimir));
        }

        #endregion

        #region Inicialização

        private ICommand _InicializarCommand;
        public ICommand InicializarCommand
        {
            get
            {
                // The handler is created on first access and cached, so the instance stored in
                // ComandoExecutado is the same one the view bound to.
                return this._InicializarCommand ?? (this._InicializarCommand = new CommandHandler(crm => InicializarCommandExecute(crm)));
            }
        }

        /// <summary>
        /// Receives the Crm to open, or null for a new one. A given Crm is reloaded with full
        /// detail by Id, so the caller's copy is replaced by the stored version.
        /// </summary>
        private async void InicializarCommandExecute(object crm)
        {
            // The busy check and set happen before Task.Run, so a second click while the first run
            // is queued returns at once.
            if (IsBusy) return;
            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, inicializando...";
                    CanExecuteAllCommands();

                    // Set before the before-event so that its listeners can tell which command is
                    // about to run.
                    ComandoExecutado = _InicializarCommand;
                    AntesExecutarComandoRaise(this, new EventArgs());
                    // This return is inside the try, so the finally block still clears IsBusy and
                    // raises the after-event for a cancelled run.
                    if (ComandoCancelado) return;

                    // Carregar may return null for an Id that no longer exists, and the line below
                    // then falls back to a new record.
                    if (crm != null)
                    {
                        using (Conexao cnx = new Conexao())
                        {
                            crm = new CrmDal(cnx).Carregar((crm as Crm).Id, CargaBusca.Completa);
                        }
                    }

                    // A new record is tied to the session's current company. For example, an Id
                    // missing from the database yields a new Crm with IdEmpresa set to the session
                    // company.
                    AtendimentoSelecionado = (crm as Crm) ?? new Crm() { IdEmpresa = Sessao.Current.Acesso.Empresa.Id };

                    if (AtendimentoSelecionado == null) AtendimentoSelecionado = new Crm();

                    // Sucesso is set only on the success path. On failure the exception message
                    // goes to RespostaComando and is logged.
                    Sucesso = true;
                }
                catch (Exception ex)
                {
                    RespostaComando = ex.Message;
                    Funcoes.GravarLog(ex);
                }
                finally
                {
                    // Finally runs on success, failure and cancel, so the busy state is always
                    // cleared and listeners always get the after-event.
                    IsBusy = false;
                    CanExecuteAllCommands();
                    DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }

        #endregion

        #region Pesquisar histórico

        private ICommand _PesquisarCommand;
        public ICommand PesquisarCommand
        {
            get
            {
                return this._PesquisarCommand ?? (this._PesquisarCommand = new CommandHandler(() => PesquisarCommandExecute()));
            }
        }

        /// <summary>
        /// Runs the search with the current filters and replaces Atendimentos with the result.
        /// </summary>
        protected async void PesquisarCommandExecute()
        {
            // Unlike the other commands, this one sets IsBusy only inside the pool-thread work,
            // after the dates are normalized.
            if (IsBusy)
                return;

            await Task.Run(() =>
            {
                try
                {
                    // Widens the period to whole days. A start at 14:30 becomes 00:00:00 of that
                    // day, and an end at 08:00 becomes 23:59:59 of its day.
                    FiltroDataInicial = new DateTime(FiltroDataInicial.Year, FiltroDataInicial.Month, FiltroDataInicial.Day, 0, 0, 0);
                    FiltroDataFinal = new DateTime(FiltroDataFinal.Year, FiltroDataFinal.Month, FiltroDataFinal.Day, 23, 59, 59);

                    IsBusy = true;
                    TextoAguardar = "Aguarde, pesquisando...";

                    // Same before-event and cancel handshake as the other commands. Cancelling
                    // skips the query but keeps the normalized dates.
                    ComandoExecutado = _PesquisarCommand;
                    AntesExecutarComandoRaise(this, new EventArgs());

                    if (ComandoCancelado)
                        return;

                    using (Conexao cnx = new Conexao())
                    {
                        CrmDal crmD = new CrmDal(cnx);
                        // An unset filter is passed as null, as is an empty list of types or
                        // statuses. A null result is replaced by an empty list, so Atendimentos is
                        // never set to null here.
                        List<Crm> atendimentos = crmD.Listar(
                            empresa: FiltroEmpresa == null || FiltroEmpresa == 0 ? null : new Empresa { Id = FiltroEmpresa.Value },
                            status: FiltroStatus == null || FiltroStatus.Count == 0 ? null : FiltroStatus.ToArray(),
                            tipo: FiltroTipo == null || FiltroTipo.Count == 0 ? null : FiltroTipo.ToArray(),
                            tipodata: FiltroPeriodo,
                            datai: FiltroDataInicial,
                            dataf: FiltroDataFinal,
                            cliente: FiltroCliente?.Id > 0 ? FiltroCliente : null,
                            responsavel: FiltroResponsavel?.Id > 0 ? FiltroResponsavel : null,
                            sucesso: FiltroSucesso,
                            obra: FiltroObra?.Id > 0 ? FiltroObra : null,
                            somenteComVenda: FiltroSomenteComVendas
                        )?.FindAll(c => Funcoes.IsNull(FiltroObservacao) || (c.Descricao ?? string.Empty).IndexOf(FiltroObservacao, StringComparison.OrdinalIgnoreCase) >= 0) ?? new List<Crm>();

                        // Assigning a new list raises the Atendimentos notification even when its
                        // contents match the previous result.
                        Atendimentos = atendimentos;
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

        #region Gravar

        /// <summary>
        /// Saves AtendimentoAlterando, either as a new record or as an update depending on whether
        /// it already exists in the database.
        /// </summary>
        private ICommand _SalvarCommand;
        public ICommand SalvarCommand
        {
            get { return this._SalvarCommand ?? (this._SalvarCommand = new CommandHandler(() => SalvarCommandExecute())); }
        }

        private async void SalvarCommandExecute()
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

                    ComandoExecutado = _SalvarCommand;

                    // Edit mode needs both Id > 0 and a stored row with that Id. An Id greater
                    // than 0 whose row was deleted counts as a new record and needs
                    // NivelCadastrar.
                    Boolean acaoEditar = false;
                    if (AtendimentoAlterando.Id > 0)
                    {
                        using (Conexao cnx = new Conexao())
                        {
                            acaoEditar = new CrmDal(cnx).Carregar(AtendimentoAlterando.Id, CargaBusca.Simples) != null ? true : false;
                        }
                    }

                    // Rights are checked before the before-event, so a denied user never triggers
                    // it. The thrown message lands in RespostaComando, and the after-event still
                    // fires.
                    if (acaoEditar && !NivelAlterar) throw new Exception("Usuário sem permissão para excutar esta ação");
                    if (!acaoEditar && !NivelCadastrar) throw new Exception("Usuário sem permissão para excutar esta ação");

                    // No CanExecuteAllCommands call precedes this in the other order, but it was
                    // already raised above, so listeners see the busy state.
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado) return;

                    using (Conexao cnx = new Conexao())
                    {
                        // CrmBll.Salvar runs inside one transaction. If it throws, Commit is
                        // skipped and control goes to the catch.
                        cnx.StartTransaction();
                        CrmBll.Salvar(AtendimentoAlterando, cnx);
                        cnx.Commit();
                    }

                    Sucesso = true;
                }
                catch (Exception ex) { RespostaComando = ex.Message; Funcoes.GravarLog(ex); }
                finally { IsBusy = false; CanExecuteAllCommands(); DepoisExecutarComandoRaise(this, new EventArgs()); }
            });
        }

        #endregion

        #region Excluir

        private ICommand _ExcluirCommand;
        public ICommand ExcluirCommand
        {
            get { return this._ExcluirCommand ?? (this._ExcluirCommand = new CommandHandler(() => ExcluirCommandExecute())); }
        }

        /// <summary>
        /// Deletes the selected record by Id. The right is checked again here in addition to
        /// PermiteExcluir on the UI side.
        /// </summary>
        private async void ExcluirCommandExecute()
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

                    ComandoExecutado = _ExcluirCommand;

                    // Checked before the before-event, so no confirmation handler runs for a user
                    // without the right.
                    if (!NivelExcluir) throw new Exception("Usuário sem permissão para excutar esta ação");

                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado) return;

                    using (Conexao cnx = new Conexao())
                    {
                        CrmDal crmD = new CrmDal(cnx);
                        // Only AtendimentoSelecionado.Id is used. The list and the selection are
                        // not refreshed here, which is left to whoever handles the after-event.
                        crmD.Excluir(AtendimentoSelecionado.Id);
                    }

                    Sucesso = true;
                }
                catch (Exception ex) { RespostaComando = ex.Message; Funcoes.GravarLog(ex); }
                finally { IsBusy = false; CanExecuteAllCommands(); DepoisExecutarComandoRaise(this, new EventArgs()); }
            });
        }

        #endregion

        #region Exportar Excel

        /// <summary>
        /// The command parameter is the destination file path, passed through as object.
        /// </summary>
        private ICommand _ExportarExcelCommand;
        public ICommand ExportarExcelCommand
        {
            get { return this._ExportarExcelCommand ?? (this._ExportarExcelCommand = new CommandHandler(path => ExportarExcelCommandExecute(path))); }
        }

        /// <summary>
        /// Writes one sheet with a header row and one row per record, then saves it to the given
        /// path.
        /// </summary>
        private async void ExportarExcelCommandExecute(object path)
        {
            if (IsBusy) return;
            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, pesquisando...";

                    ComandoExecutado = _ExportarExcelCommand;
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado) return;

                    // The rows come from Tag, which the caller must set to a List<Crm> before
                    // running. Any other value makes the cast throw, and the catch reports it.
                    List<Crm> atendimentos = (List<Crm>)Tag;

                    using (Escrita xls = new Escrita())
                    {
                        xls.Iniciar();

                        // Row 1 holds the header, so record i lands on row i + 2. For example, the
                        // first record goes on row 2 and the tenth on row 11.
                        Int32 linha = 1;

                        #region Cabeçalho

                        // IsCabecalho is switched on only around the header cells, so the writer
                        // styles just those cells as header.
                        xls.IsCabecalho = true;
                        xls.Escrever(linha, 1, "# ID");
                        xls.Escrever(linha, 2, "Emp.");
                        xls.Escrever(linha, 3, "Data");
                        xls.Escrever(linha, 4, "Tipo");
                        xls.Escrever(linha, 5, "Status");
                        xls.Escrever(linha, 6, "Sucesso");
                        xls.Escrever(linha, 7, "Responsável");
                        xls.Escrever(linha, 8, "Cliente");
                        xls.Escrever(linha, 9, "Descrição");
                        xls.IsCabecalho = false;

                        #endregion

                        for (int i = 0; i < atendimentos.Count; i++)
                        {
                            // Zebra is toggled before each data row, so consecutive rows alternate
                            // their shading flag.
                            xls.Zebra = !xls.Zebra;
                            linha++;
                            Crm dados = atendimentos[i];

                            xls.Escrever(linha, 1, dados.Id);
                            // D3 pads the company Id to three digits, so 7 is written as 007.
                            xls.Escrever(linha, 2, dados.IdEmpresa.ToString("D3"));
                            xls.Escrever(linha, 3, dados.Data.ToString("dd/MM/yyyy"));
                            xls.Escrever(linha, 4, dados.Tipo.Nome);
                            xls.Escrever(linha, 5, dados.Status.GetEnumDescription());
                            // A three-way value: true becomes Sim, false becomes Não, and null
                            // becomes " - ".
                            xls.Escrever(linha, 6, dados.Sucesso.HasValue ? (dados.Sucesso == true ? "Sim" : "Não") : " - ");
                            xls.Escrever(linha, 7, dados.Responsavel?.RazaoSocial);
                            xls.Escrever(linha, 8, dados.Cliente?.RazaoSocial);
                            xls.Escrever(linha, 9, dados.Descricao);
                        }

                        // The file is written only after every row is filled, and the writer is
                        // disposed by the using block even if saving throws.
                        xls.Salvar(path.ToString());
                    }

                    // As in the other commands, success is flagged only after the file is saved.
                    // This finally block does not call CanExecuteAllCommands.
                    Sucesso = true;
                }
                catch (Exception ex)
                {
                    RespostaComando = ex.Message;
                    Funcoes.GravarLog(ex);
                }
                finally { IsBusy = false; DepoisExecutarComandoRaise(this, new EventArgs()); }
            });
        }

        #endregion
    }
}
