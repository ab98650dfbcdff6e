/*
 * Backs a screen that searches, opens, edits, deletes and moves Ocorrencia records through their
 * statuses. The constructor reads eight per-user permission flags from the current session. Those
 * flags are combined with IsEditando, IsNotBusy and the selected record's Id, Status and purchase
 * quantity into the Permite* properties that enable each action. Every command follows the same
 * outline: refuse if busy, set IsBusy, then on a worker task raise the before-event and honour
 * ComandoCancelado. It then does its work on its own Conexao, with a transaction for writes, and
 * records Sucesso or RespostaComando. In finally it clears IsBusy, re-announces the permission
 * properties and raises the after-event. OcorrenciaSelecionada is the shared input and output of
 * almost every command, and OcorrenciaDaOcorrenciaCommand hands its result out through Tag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Lorlaren.Business;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Tools;

namespace Lorlaren.UI.ViewModel
{
    /// <summary>
    /// Busy state, wait text, command events and result fields come from Base_ViewModel. Every
    /// setter in this class returns early when the new value equals the current one, so
    /// notifications fire only on a real change.
    /// </summary>
    public class Ocorrencia_ViewModel : Base_ViewModel
    {
        #region Nivel
        /// <summary>
        /// The eight Nivel flags are assigned once, in the constructor, from
        /// Sessao.Current.PermiteAcesso. They are private, so the view sees them only through the
        /// Permite* properties that combine them with busy and editing state.
        /// </summary>
        private bool _NivelCadastrar;
        private bool NivelCadastrar
        {
            get
            {
                return _NivelCadastrar;
            }
            set
            {
                if (_NivelCadastrar == value)
                    return;

                _NivelCadastrar = value;
                // PermiteCadastrar is announced first because its getter reads this flag; without
                // it a binding would keep the value computed before the constructor assigned the
                // permission.
                Lorlaren_NotifyPropertyChanged(nameof(PermiteCadastrar));
                Lorlaren_NotifyPropertyChanged(nameof(NivelCadastrar));
            }
        }

        private bool _NivelAlterar;
        private bool NivelAlterar
        {
            get
            {
                return _NivelAlterar;
            }
            set
            {
                if (_NivelAlterar == value)
                    return;

                _NivelAlterar = value;
                Lorlaren_NotifyPropertyChanged(nameof(PermiteAlterar));
                Lorlaren_NotifyPropertyChanged(nameof(NivelAlterar));
            }
        }

        private bool _NivelExcluir;
        private bool NivelExcluir
        {
            get
            {
                return _NivelExcluir;
            }
            set
            {
                if (_NivelExcluir == value)
                    return;

                _NivelExcluir = value;
                Lorlaren_NotifyPropertyChanged(nameof(PermiteExcluir));
                Lorlaren_NotifyPropertyChanged(nameof(NivelExcluir));
            }
        }

        private bool _NivelAtender;
        private bool NivelAtender
        {
            get
            {
                return _NivelAtender;
            }
            set
            {
                if (_NivelAtender == value)
                    return;

                _NivelAtender = value;
                Lorlaren_NotifyPropertyChanged(nameof(PermiteAtender));
                // Both PermiteAtender and PermiteCancelar read NivelAtender, so one flag controls
                // two actions and both must be re-announced.
                Lorlaren_NotifyPropertyChanged(nameof(PermiteCancelar));
                Lorlaren_NotifyPropertyChanged(nameof(NivelAtender));
            }
        }

        private bool _NivelEntregar;
        private bool NivelEntregar
        {
            get
            {
                return _NivelEntregar;
            }
            set
            {
                if (_NivelEntregar == value)
                    return;

                _NivelEntregar = value;
                Lorlaren_NotifyPropertyChanged(nameof(PermiteEntregar));
                Lorlaren_NotifyPropertyChanged(nameof(NivelEntregar));
            }
        }

        /// <summary>
        /// Read by PermiteDesvincularCompras and also checked directly inside
        /// OcorrenciaDaOcorrenciaCommandExecute and DesvincularComprasCommandExecute.
        /// </summary>
        private bool _NivelDesvincular;
        private bool NivelDesvincular
        {
            get
            {
                return _NivelDesvincular;
            }
            set
            {
                if (_NivelDesvincular == value)
                    return;

                _NivelDesvincular = value;
                Lorlaren_NotifyPropertyChanged(nameof(PermiteDesvincularCompras));
                Lorlaren_NotifyPropertyChanged(nameof(NivelDesvincular));
            }
        }

        private bool _NivelImprimir;
        private bool NivelImprimir
        {
            get
            {
                return _NivelImprimir;
            }
            set
            {
                if (_NivelImprimir == value)
                    return;

                _NivelImprimir = value;
                Lorlaren_NotifyPropertyChanged(nameof(PermiteImprimir));
                Lorlaren_NotifyPropertyChanged(nameof(NivelImprimir));
            }
        }

        private bool _NivelDesatender;
        private bool NivelDesatender
        {
            get
            {
                return _NivelDesatender;
            }
            set
            {
                if (_NivelDesatender == value)
                    return;

                _NivelDesatender = value;
                Lorlaren_NotifyPropertyChanged(nameof(PermiteDesatender));
                Lorlaren_NotifyPropertyChanged(nameof(NivelDesatender));
            }
        }
        #endregion
        #region Propriedades
        /// <summary>
        /// Set from outside this class. It re-announces every property whose getter reads
        /// IsEditando or IsNotEditando. PermiteCadastrar, PermiteAlterar, PermiteExcluir and
        /// PermiteImprimir are left out because they do not depend on it.
        /// </summary>
        private bool _IsEditando;
        public bool IsEditando
        {
            get
            {
                return _IsEditando;
            }
            set
            {
                if (_IsEditando == value)
                    return;

                _IsEditando = value;
                Lorlaren_NotifyPropertyChanged(nameof(IsNotEditando));
                Lorlaren_NotifyPropertyChanged(nameof(PermiteAtender));
                Lorlaren_NotifyPropertyChanged(nameof(PermiteDesatender));
                Lorlaren_NotifyPropertyChanged(nameof(PermiteCancelar));
                Lorlaren_NotifyPropertyChanged(nameof(PermiteEntregar));
                Lorlaren_NotifyPropertyChanged(nameof(PermiteDesvincularCompras));
                Lorlaren_NotifyPropertyChanged(nameof(PermiteSalvar));
                Lorlaren_NotifyPropertyChanged(nameof(IsEditando));
            }
        }

        /// <summary>
        /// Has no field of its own, so it is only refreshed when IsEditando's setter or
        /// CanExecuteAllCommands raises its name.
        /// </summary>
        public bool IsNotEditando
        {
            get { return !IsEditando; }
        }

        /// <summary>
        /// IsNotBusy belongs to the base class and is not watched here. These getters are re-read
        /// only when something raises their names, which CanExecuteAllCommands does around each
        /// command.
        /// </summary>
        public bool PermiteCadastrar
        {
            get { return NivelCadastrar && IsNotBusy; }
        }

        public bool PermiteAlterar
        {
            get { return NivelAlterar && IsNotBusy; }
        }

        public bool PermiteExcluir
        {
            get { return NivelExcluir && IsNotBusy; }
        }

        /// <summary>
        /// Does not look at any Nivel flag. Whether the user may create or alter is decided inside
        /// SalvarCommandExecute, once it knows which of the two the save is.
        /// </summary>
        public bool PermiteSalvar
        {
            get { return IsEditando && IsNotBusy; }
        }

        public bool PermiteImprimir
        {
            get { return NivelImprimir && IsNotBusy; }
        }

        /// <summary>
        /// A null selection makes OcorrenciaSelecionada?.Id a null int?, and null &gt; 0 is false.
        /// The &amp;&amp; chain therefore stops before IsPendenteCompra is read. For the blank
        /// Ocorrencia the constructor assigns, Id is 0, so the result is false until a saved record
        /// is selected.
        /// </summary>
        public bool PermiteAtender
        {
            get
            {
                return IsNotEditando && IsNotBusy &&
                       NivelAtender && OcorrenciaSelecionada?.Id > 0 && OcorrenciaSelecionada.IsPendenteCompra;
            }
        }

        /// <summary>
        /// Requires status Atendido, the reverse of PermiteAtender's pending-purchase condition.
        /// </summary>
        public bool PermiteDesatender
        {
            get
            {
                return IsNotEditando && IsNotBusy &&
                       NivelDesatender && OcorrenciaSelecionada?.Id > 0 && OcorrenciaSelecionada.Status == OcorrenciaStatus.Atendido;
            }
        }

        /// <summary>
        /// Uses exactly the same condition and the same NivelAtender flag as PermiteAtender, so the
        /// attend and cancel actions are always enabled or disabled together.
        /// </summary>
        public bool PermiteCancelar
        {
            get
            {
                return IsNotEditando && IsNotBusy &&
                       NivelAtender && OcorrenciaSelecionada?.Id > 0 && OcorrenciaSelecionada.IsPendenteCompra;
            }
        }

        /// <summary>
        /// Shares the Atendido status rule with PermiteDesatender but is gated by the separate
        /// NivelEntregar flag.
        /// </summary>
        public bool PermiteEntregar
        {
            get
            {
                return IsNotEditando && IsNotBusy && NivelEntregar &&
                       OcorrenciaSelecionada?.Id > 0 && OcorrenciaSelecionada.Status == OcorrenciaStatus.Atendido;
            }
        }

        /// <summary>
        /// Example: a record with Id 10, QuantidadeComprado 5 and status Atendido passes, given
        /// permission and no editing or busy state. The same record with QuantidadeComprado 0, or
        /// with any status other than Aberto or Atendido, fails.
        /// </summary>
        public bool PermiteDesvincularCompras
        {
            get
            {
                return IsNotEditando && IsNotBusy && NivelDesvincular &&
                       OcorrenciaSelecionada?.Id > 0 && OcorrenciaSelecionada.QuantidadeComprado > 0 &&
                       new[] { OcorrenciaStatus.Aberto, OcorrenciaStatus.Atendido }.Contains(OcorrenciaSelecionada.Status);
            }
        }
        #endregion
        #region Filtros
        /// <summary>
        /// Initialised when the instance is created, to the date thirty days before today at
        /// midnight, so the first search covers roughly the last month.
        /// </summary>
        private DateTime? _FiltroDataI = DateTime.Today.AddDays(-30);
        public DateTime? FiltroDataI
        {
            get
            {
                return _FiltroDataI;
            }
            set
            {
                if (_FiltroDataI == value)
                    return;

                _FiltroDataI = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroDataI));
            }
        }

        /// <summary>
        /// Holds a date at midnight by default. PesquisarCommandExecute stretches it to the end of
        /// that day before querying.
        /// </summary>
        private DateTime? _FiltroDataF = DateTime.Today;
        public DateTime? FiltroDataF
        {
            get
            {
                return _FiltroDataF;
            }
            set
            {
                if (_FiltroDataF == value)
                    return;

                _FiltroDataF = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroDataF));
            }
        }

        /// <summary>
        /// Starts on Aberto so an unchanged search returns open records. A null value is passed to
        /// OcorrenciaDal.Listar as null.
        /// </summary>
        private OcorrenciaStatus? _FiltroStatus = OcorrenciaStatus.Aberto;
        public OcorrenciaStatus? FiltroStatus
        {
            get
            {
                return _FiltroStatus;
            }
            set
            {
                if (_FiltroStatus == value)
                    return;

                _FiltroStatus = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroStatus));
            }
        }

        /// <summary>
        /// Stores only a company Id. PesquisarCommandExecute wraps it in a new Empresa carrying
        /// just that Id, and null is sent as a null Empresa. Empresas is filled once by the
        /// constructor with the active companies.
        /// </summary>
        private int? _FiltroEmpresa;
        public List<Empresa> Empresas { get { return _Empresas; } set { if (Object.Equals(_Empresas, value)) { return; } _Empresas = value; Lorlaren_NotifyPropertyChanged(nameof(Empresas)); } }
        private List<Empresa> _Empresas;
        public int? FiltroEmpresa
        {
            get
            {
                return _FiltroEmpresa;
            }
            set
            {
                if (_FiltroEmpresa == value)
                    return;

                _FiltroEmpresa = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroEmpresa));
            }
        }

        private OcorrenciaTipo? _FiltroTipo;
        public OcorrenciaTipo? FiltroTipo
        {
            get
            {
                return _FiltroTipo;
            }
            set
            {
                if (_FiltroTipo == value)
                    return;

                _FiltroTipo = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroTipo));
            }
        }

        /// <summary>
        /// This and the object filters below are passed whole to OcorrenciaDal.Listar in a fixed
        /// argument order. Their change check uses Equals, so it compares however the model type
        /// defines equality.
        /// </summary>
        private Pessoa _FiltroPessoa;
        public Pessoa FiltroPessoa
        {
            get
            {
                return _FiltroPessoa;
            }
            set
            {
                if (Equals(_FiltroPessoa, value))
                    return;

                _FiltroPessoa = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroPessoa));
            }
        }

        private Produto _FiltroProduto;
        public Produto FiltroProduto
        {
            get
            {
                return _FiltroProduto;
            }
            set
            {
                if (Equals(_FiltroProduto, value))
                    return;

                _FiltroProduto = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroProduto));
            }
        }

        private RomaneioEntrega _FiltroRomaneio;
        public RomaneioEntrega FiltroRomaneio
        {
            get
            {
                return _FiltroRomaneio;
            }
            set
            {
                if (Equals(_FiltroRomaneio, value))
                    return;

                _FiltroRomaneio = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroRomaneio));
            }
        }

        private RomaneioEntregaItem _FiltroRomaneioItem;
        public RomaneioEntregaItem FiltroRomaneioItem
        {
            get
            {
                return _FiltroRomaneioItem;
            }
            set
            {
                if (Equals(_FiltroRomaneioItem, value))
                    return;

                _FiltroRomaneioItem = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroRomaneioItem));
            }
        }

        private Venda _FiltroVenda;
        public Venda FiltroVenda
        {
            get
            {
                return _FiltroVenda;
            }
            set
            {
                if (Equals(_FiltroVenda, value))
                    return;

                _FiltroVenda = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroVenda));
            }
        }

        private VendaItem _FiltroVendaItem;
        public VendaItem FiltroVendaItem
        {
            get
            {
                return _FiltroVendaItem;
            }
            set
            {
                if (Equals(_FiltroVendaItem, value))
                    return;

                _FiltroVendaItem = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroVendaItem));
            }
        }

        /// <summary>
        /// Also a Pessoa, but it is sent in the fornecedor position of Listar, separate from
        /// FiltroPessoa.
        /// </summary>
        private Pessoa _FiltroFornecedor;
        public Pessoa FiltroFornecedor
        {
            get
            {
                return _FiltroFornecedor;
            }
            set
            {
                if (Equals(_FiltroFornecedor, value))
                    return;

                _FiltroFornecedor = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroFornecedor));
            }
        }

        /// <summary>
        /// Unlike the other filters, this one is not sent to the DAL. It is applied in memory after
        /// loading: null keeps every row, and true or false keeps only rows whose IsPendenteCompra
        /// matches.
        /// </summary>
        private bool? _FiltroCompraPendente;
        public bool? FiltroCompraPendente
        {
            get
            {
                return _FiltroCompraPendente;
            }
            set
            {
                if (_FiltroCompraPendente == value)
                    return;

                _FiltroCompraPendente = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroCompraPendente));
            }
        }
        #endregion
        #region Objetos
        /// <summary>
        /// PesquisarCommandExecute replaces this list rather than changing it in place. Only the
        /// new reference reaches the setter and triggers the notification.
        /// </summary>
        private List<Ocorrencia> _Ocorrencias;
        public List<Ocorrencia> Ocorrencias
        {
            get
            {
                return _Ocorrencias;
            }
            set
            {
                if (Equals(_Ocorrencias, value))
                    return;

                _Ocorrencias = value;
                Lorlaren_NotifyPropertyChanged(nameof(Ocorrencias));
            }
        }

        /// <summary>
        /// Announces every Permite* property whose getter reads the selection. Commands that change
        /// fields of the selected object in place, such as DesvincularComprasCommandExecute, do not
        /// pass through this setter.
        /// </summary>
        private Ocorrencia _OcorrenciaSelecionada;
        public Ocorrencia OcorrenciaSelecionada
        {
            get
            {
                return _OcorrenciaSelecionada;
            }
            set
            {
                if (Equals(_OcorrenciaSelecionada, value))
                    return;

                _OcorrenciaSelecionada = value;
                Lorlaren_NotifyPropertyChanged(nameof(PermiteAtender));
                Lorlaren_NotifyPropertyChanged(nameof(PermiteDesatender));
                Lorlaren_NotifyPropertyChanged(nameof(PermiteCancelar));
                Lorlaren_NotifyPropertyChanged(nameof(PermiteEntregar));
                Lorlaren_NotifyPropertyChanged(nameof(PermiteDesvincularCompras));
                Lorlaren_NotifyPropertyChanged(nameof(OcorrenciaSelecionada));
            }
        }
        #endregion
        #region Construtor       
        /// <summary>
        /// Runs synchronously on the creating thread and needs Sessao.Current to be available. It
        /// then opens a connection to load the active companies with a simple load.
        /// </summary>
        public Ocorrencia_ViewModel()
        {
            NivelCadastrar = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivOcorrenciaCadastrar);
            NivelAlterar = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivOcorrenciaAlterar);
            NivelExcluir = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivOcorrenciaExcluir);
            NivelAtender = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivOcorrenciaAtender);
            NivelEntregar = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivOcorrenciaEntregar);
            NivelDesvincular = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivOcorrenciaDesvincularCompras);
            NivelImprimir = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivOcorrenciaImprimir);
            NivelDesatender = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivOcorrenciaDesatender);
            using (Conexao cnx = new Conexao())
            {
                Empresas = new EmpresaDal(cnx).Listar(AtivoInativo.Ativo, CargaBusca.Simples);
            }

            // Starts with an empty list and a blank Ocorrencia whose Id is 0. Bindings and
            // commands that read OcorrenciaSelecionada.Id therefore find an object, and the
            // selection-dependent Permite* values start false.
            Ocorrencias = new List<Ocorrencia>();
            OcorrenciaSelecionada = new Ocorrencia();
        }
        #endregion
        #region Auxiliares
        /// <summary>
        /// Re-raises the editing flags and the permission properties by string name, so the view
        /// re-reads them after IsBusy changes. Each command calls it once after setting busy and
        /// again in finally after clearing it.
        /// </summary>
        private void CanExecuteAllCommands()
        {
            Lorlaren_NotifyPropertyChanged("IsEditando");
            Lorlaren_NotifyPropertyChanged("IsNotEditando");
            Lorlaren_NotifyPropertyChanged("PermiteCadastrar");
            Lorlaren_NotifyPropertyChanged("PermiteAlterar");
            Lorlaren_NotifyPropertyChanged("PermiteExcluir");
            Lorlaren_NotifyPropertyChanged("PermiteSalvar");
            Lorlaren_NotifyPropertyChanged("PermiteAtender");
            Lorlaren_NotifyPropertyChanged("PermiteDesatender");
            Lorlaren_NotifyPropertyChanged("PermiteEntregar");
            Lorlaren_NotifyPropertyChanged("PermiteImprimir");
        }
        #endregion
        #region Commands
        private ICommand _PesquisarCommand;
        /// <summary>
        /// The command is created on the first read and cached in the field. Since the execute
        /// method is reached only through that handler, the field is already set when the method
        /// assigns it to ComandoExecutado.
        /// </summary>
        public ICommand PesquisarCommand
        {
            get
            {
                return _PesquisarCommand ?? (_PesquisarCommand = new CommandHandler(() => PesquisarCommandExecute()));
            }
        }
        /// <summary>
        /// IsBusy is checked and set on the calling thread, before the worker task starts. Property
        /// changes and both command events are raised from that worker thread.
        /// </summary>
        private async void PesquisarCommandExecute()
        {
            // A second invocation while any command of this view model is running is ignored
            // without raising any event.
            if (IsBusy)
                return;

            IsBusy = true;
            await System.Threading.Tasks.Task.Run(() => 
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, pesquisando...";
                    CanExecuteAllCommands();
                    // Set before the before-event so handlers of both events can tell which
                    // command they belong to by comparing it with the command properties.
                    ComandoExecutado = _PesquisarCommand;
                    AntesExecutarComandoRaise(this, new EventArgs());
                    // Returning here still runs the finally block, so IsBusy is cleared and the
                    // after-event is raised for a cancelled command too, while Sucesso is not set
                    // by this run.
                    if (ComandoCancelado)
                        return;

                    // executa a pesquisa
                    using (var cx = new Conexao())
                    {
                        // The end date is extended to the last tick of its day. For example, day D
                        // at any time becomes D at 23:59:59.9999999, so records from the whole
                        // final day are included. A null FiltroDataF stays null through the ?.
                        // chain.
                        Ocorrencias = new OcorrenciaDal(cx).Listar(FiltroEmpresa == null ? null : new Empresa { Id = FiltroEmpresa.Value },
                            FiltroDataI, FiltroDataF?.Date.AddDays(1).AddTicks(-1), FiltroStatus, FiltroTipo, FiltroPessoa, FiltroProduto,
                            FiltroRomaneio, FiltroRomaneioItem, FiltroVenda, FiltroVendaItem,
                            FiltroFornecedor, CargaBusca.Grade);

                        // Filters the freshly loaded list and reassigns it, so the setter runs a
                        // second time with the filtered result.
                        if (FiltroCompraPendente != null)
                            Ocorrencias = Ocorrencias.Where(o => o.IsPendenteCompra == FiltroCompraPendente.Value).ToList();
                    }

                    // define o status
                    Sucesso = true;
                }
                catch (Exception ex)
                {
                    // Errors are not rethrown. The message goes to RespostaComando for the view,
                    // the exception is logged, and the awaited task still completes normally.
                    RespostaComando = ex.Message;
                    Funcoes.GravarLog(ex);
                }
                finally
                {
                    // finaliza as propriedades
                    IsBusy = false;
                    // IsBusy is cleared before the properties are re-announced, so the Permite*
                    // getters are re-read with IsNotBusy true. The after-event comes last, when
                    // that state is final.
                    CanExecuteAllCommands();
                    DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }

        private ICommand _CarregarCommand;
        public ICommand CarregarCommand
        {
            get
            {
                return _CarregarCommand ?? (_CarregarCommand = new CommandHandler(() => CarregarCommandExecute()));
            }
        }
        /// <summary>
        /// Refreshes the current selection from the database with a full load, using only its Id.
        /// </summary>
        private async void CarregarCommandExecute()
        {
            if (IsBusy)
                return;

            // Setting IsBusy here, before Task.Run, closes the gap in which a second click could
            // pass the IsBusy check before the worker starts.
            IsBusy = true;
            await System.Threading.Tasks.Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, carregando...";
                    CanExecuteAllCommands();
                    ComandoExecutado = _CarregarCommand;
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado)
                        return;

                    // executa a pesquisa
                    using (Conexao cx = new Conexao())
                    {
                        // Whatever Carregar returns replaces the selection through its setter.
                        // That raises the selection-dependent Permite* notifications in addition
                        // to CanExecuteAllCommands.
                        OcorrenciaSelecionada = new OcorrenciaDal(cx).Carregar(OcorrenciaSelecionada.Id, CargaBusca.Completa);
                    }
                    // define o status
                    Sucesso = true;
                }
                catch (Exception ex)
                {
                    RespostaComando = ex.Message;
                    Funcoes.GravarLog(ex);
                }
                finally
                {
                    // finaliza as propriedades
                    IsBusy = false;
                    CanExecuteAllCommands();
                    DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }

        /// <summary>
        /// Builds, but does not save, a new Ocorrencia derived from the selected one, and hands it
        /// out through Tag.
        /// </summary>
        private ICommand _OcorrenciaDaOcorrenciaCommand;
        public ICommand OcorrenciaDaOcorrenciaCommand
        {
            get
            {
                return _OcorrenciaDaOcorrenciaCommand ?? (_OcorrenciaDaOcorrenciaCommand = new CommandHandler(() => OcorrenciaDaOcorrenciaCommandExecute()));
            }
        }
        private async void OcorrenciaDaOcorrenciaCommandExecute()
        {
            if (IsBusy)
                return;

            IsBusy = true;
            await System.Threading.Tasks.Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, lançando...";
                    CanExecuteAllCommands();
                    ComandoExecutado = _OcorrenciaDaOcorrenciaCommand;
                    // The permission is checked before the before-event, so a user without
                    // NivelDesvincular gets the error and handlers never see a before-event.
                    // Pesquisar, Carregar, Salvar, Excluir and Inicializar raise the before-event
                    // first instead.
                    if (!NivelDesvincular)
                        throw new ArgumentException("Usuário sem permissão para executar esta ação");

                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado)
                        return;

                    // An Id of 0 is the blank, unsaved record the constructor and
                    // InicializarCommand create, so it counts as no selection.
                    if (OcorrenciaSelecionada == null || OcorrenciaSelecionada.Id == 0)
                        throw new ArgumentException("Nenhuma ocorrência selecionada");

                    using (Conexao cx = new Conexao())
                    {
                        // OcorrenciaBll.Novo derives the record and Validar checks it against the
                        // database without a transaction. Nothing is written here, and a
                        // validation exception leaves Tag unchanged.
                        Ocorrencia ocorrencia =
                            OcorrenciaBll.Novo(OcorrenciaSelecionada);
                        OcorrenciaBll.Validar(ocorrencia, cx);
                        Tag = ocorrencia;
                    }

                    // define o status
                    Sucesso = true;
                }
                catch (Exception ex)
                {
                    RespostaComando = ex.Message;
                    Funcoes.GravarLog(ex);
                }
                finally
                {
                    // finaliza as propriedades
                    IsBusy = false;
                    CanExecuteAllCommands();
                    DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }

        private ICommand _SalvarCommand;
        public ICommand SalvarCommand
        {
            get
            {
                return _SalvarCommand ?? (_SalvarCommand = new CommandHandler(() => SalvarCommandExecute()));
            }
        }
        /// <summary>
        /// Decides whether the save is a creation or an update, checks the matching permission,
        /// then saves in one transaction. A new record also gets a notification, and a NaoEntregue
        /// record linked to a sale item gets a stock movement and is attended.
        /// </summary>
        private async void SalvarCommandExecute()
        {
            if (IsBusy)
                return;

            IsBusy = true;
            await System.Threading.Tasks.Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, salvando...";
                    CanExecuteAllCommands();
                    ComandoExecutado = _SalvarCommand;
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado)
                        return;

                    // The save counts as a creation when a simple load by the current Id finds
                    // nothing. This lookup uses its own short connection outside the transaction
                    // opened below.
                    bool criar = false;

                    using (Conexao cx = new Conexao())
                    {
                        criar = new OcorrenciaDal(cx).Carregar(OcorrenciaSelecionada.Id, CargaBusca.Simples) == null;
                    }

                    // Both permission checks run after the before-event and before any write, so a
                    // refused save changes nothing in the database.
                    if (criar && !NivelCadastrar)
                        throw new ArgumentException("Usuário sem permissão para executar esta ação");

                    if (!criar && !NivelAlterar)
                        throw new ArgumentException("Usuário sem permissão para executar esta ação");

                    using (Conexao cx = new Conexao())
                    {
                        // Validation, the save, the notification, the stock movement and the
                        // attend step share this one transaction. Commit is reached only if every
                        // one of them succeeds, and an exception skips it.
                        cx.StartTransaction();
                        OcorrenciaBll.Validar(OcorrenciaSelecionada, cx);
                        // The notification below is built after this call and reads
                        // OcorrenciaSelecionada.Id, so it shows whatever Id the save leaves on the
                        // object.
                        new OcorrenciaDal(cx).Salvar(OcorrenciaSelecionada);

                        if (criar)
                        {
                            // Created only when the record is new. Inside the text, N0 adds the
                            // current culture's group separator, D3 zero-pads the company Id (7
                            // becomes "007"), and N6 prints quantities with six decimals.
                            Notificacao notificacao = new Notificacao
                            {
                                Empresa = Sessao.Current.Acesso.Empresa,
                                Usuario = Sessao.Current.Acesso.Usuario,
                                Tipo = NotificacaoTipo.Liberacao,
                                Permissao = 1009,
                                Status = StatusNotificacao.Pendente,
                                Origem = "Ocorrência",
                                Id1 = OcorrenciaSelecionada.Id,
                                Titulo = $"Lançada nova ocorrência no. {OcorrenciaSelecionada.Id:N0}",
                                Descricao = $"Id: {OcorrenciaSelecionada.Id} Empresa: {OcorrenciaSelecionada.IdEmpresa:D3} " +
                                            $"Data e Hora: {OcorrenciaSelecionada.DataHora:dd/MM/yyyy HH:mm} " +
                                            $"Status: {Funcoes.GetEnumDescription(OcorrenciaSelecionada.Status)} " +
                                            $"Tipo: {Funcoes.GetEnumDescription(OcorrenciaSelecionada.Tipo)}{Environment.NewLine}" +
                                            $"Pessoa: {OcorrenciaSelecionada.Pessoa?.Id} - {OcorrenciaSelecionada.Pessoa.RazaoSocial} " +
                                            $"Produto: {OcorrenciaSelecionada.Produto.Id} - {OcorrenciaSelecionada.Produto.Nome}{Environment.NewLine}" +
                                            $"Quantidade: {OcorrenciaSelecionada.Quantidade:N6} Comprado: {OcorrenciaSelecionada.QuantidadeComprado:N6} " +
                                                $"Entregue: {OcorrenciaSelecionada.QuantidadeEntregue:N6}{Environment.NewLine}" +
                                            $"Programado: {(OcorrenciaSelecionada.IsFiscal ? "Sim" : "Não")} " +
                                                $"Romaneio-Item: {OcorrenciaSelecionada.RomaneioItem?.Id:N0} " +
                                                $"Venda-Item: {OcorrenciaSelecionada.VendaItem?.Id:N0}" +
                                            $"Ocorrência original: {OcorrenciaSelecionada.OcorrenciaOriginal?.Id:N0}{Environment.NewLine}" +
                                            $"Observação: {OcorrenciaSelecionada.Observacao}".Trim(),
                            };
                            // Written through the same connection, so the notification is
                            // committed or dropped together with the record.
                            new NotificacaoDal(cx).Salvar(notificacao);
                        }

                        #region Lançamento de estoque
                        // This block does not look at criar, so it runs on creation and on update
                        // alike. It acts only when Tipo is NaoEntregue and a sale item with Id
                        // greater than 0 is linked.
                        if (OcorrenciaSelecionada.Tipo == OcorrenciaTipo.NaoEntregue)
                        {
                            if (OcorrenciaSelecionada.VendaItem?.Id > 0)
                            {
                                // The sale item is reloaded so the movement takes its company,
                                // product, depósito and lote from the stored sale rather than from
                                // the occurrence. The quantity moved is the occurrence's
                                // Quantidade.
                                VendaItem vendaItem = new VendaItemDal(cx).Carregar(OcorrenciaSelecionada.VendaItem.Id, CargaBusca.Simples);
                                EstoqueMovimentacaoBll.Salvar(new EstoqueMovimentacao
                                {
                                    IdEmpresa = vendaItem.Venda.IdEmpresa,
                                    Usuario = Sessao.Current.Acesso.Usuario,
                                    Produto = vendaItem.Produto,
                                    Deposito = vendaItem.Deposito,
                                    Lote = vendaItem.Lote,
                                    Origem = "Venda-Itens",
                                    Operacao = $"Ocorrencia #{OcorrenciaSelecionada.Id:N0}",
                                    Id1 = vendaItem.Venda.Id,
                                    Id2 = vendaItem.Id,
                                    Estoque = OcorrenciaSelecionada.Quantidade,
                                    Descricao = $"Ocorrência {OcorrenciaSelecionada.IdEmpresa:D3}/{OcorrenciaSelecionada.Id:N0}",
                                }, cx);

                                // The sale item's depósito and lote are copied onto the occurrence
                                // before OcorrenciaBll.Atender, which receives the updated object
                                // inside the same transaction.
                                OcorrenciaSelecionada.Deposito = vendaItem.Deposito;
                                OcorrenciaSelecionada.Lote = vendaItem.Lote;
                                OcorrenciaBll.Atender(OcorrenciaSelecionada, cx);
                            }
                        }
                        #endregion

                        cx.Commit();
                    }

                    // define o status
                    Sucesso = true;
                }
                catch (Exception ex)
                {
                    RespostaComando = ex.Message;
                    Funcoes.GravarLog(ex);
                }
                finally
                {
                    // finaliza as propriedades
                    IsBusy = false;
                    CanExecuteAllCommands();
                    DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }

        private ICommand _ExcluirCommand;
        public ICommand ExcluirCommand
        {
            get
            {
                return _ExcluirCommand ?? (_ExcluirCommand = new CommandHandler(() => ExcluirCommandExecute()));
            }
        }
        private async void ExcluirCommandExecute()
        {
            if (IsBusy)
                return;

            IsBusy = true;
            await System.Threading.Tasks.Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, excluindo...";
                    CanExecuteAllCommands();
                    ComandoExecutado = _ExcluirCommand;
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado)
                        return;

                    // Unlike Atender, Desatender, Cancelar and Entregar, deletion checks its
                    // permission only after the before-event has been raised.
                    if (!NivelExcluir)
                        throw new ArgumentException("Usuário sem permissão para executar esta ação");

                    using (Conexao cx = new Conexao())
                    {
                        cx.StartTransaction();
                        // All deletion rules are left to OcorrenciaBll.Excluir. The selected
                        // object stays assigned here after a successful delete.
                        OcorrenciaBll.Excluir(OcorrenciaSelecionada, cx);
                        cx.Commit();
                    }

                    // define o status
                    Sucesso = true;
                }
                catch (Exception ex)
                {
                    RespostaComando = ex.Message;
                    Funcoes.GravarLog(ex);
                }
                finally
                {
                    // finaliza as propriedades
                    IsBusy = false;
                    CanExecuteAllCommands();
                    DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }

        private ICommand _AtenderCommand;
        public ICommand AtenderCommand
        {
            get
            {
                return _AtenderCommand ?? (_AtenderCommand = new CommandHandler(() => AtenderCommandExecute()));
            }
        }
        private async void AtenderCommandExecute()
        {
            if (IsBusy)
                return;

            IsBusy = true;
            await System.Threading.Tasks.Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, atendendo...";
                    CanExecuteAllCommands();
                    ComandoExecutado = _AtenderCommand;
                    // Checked before the before-event. The pending-purchase condition of
                    // PermiteAtender is not repeated here and is left to OcorrenciaBll.Atender.
                    if (!NivelAtender)
                        throw new ArgumentException("Usuário sem permissão para executar esta ação");

                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado)
                        return;

                    using (Conexao cx = new Conexao())
                    {
                        cx.StartTransaction();
                        // The status change itself happens inside OcorrenciaBll.Atender, committed
                        // as one transaction.
                        OcorrenciaBll.Atender(OcorrenciaSelecionada, cx);
                        cx.Commit();
                    }

                    // define o status
                    Sucesso = true;
                }
                catch (Exception ex)
                {
                    RespostaComando = ex.Message;
                    Funcoes.GravarLog(ex);
                }
                finally
                {
                    // finaliza as propriedades
                    IsBusy = false;
                    CanExecuteAllCommands();
                    DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }

        private ICommand _DesatenderCommand;
        public ICommand DesatenderCommand
        {
            get
            {
                return _DesatenderCommand ?? (_DesatenderCommand = new CommandHandler(() => DesatenderCommandExecute()));
            }
        }
        private async void DesatenderCommandExecute()
        {
            if (IsBusy)
                return;

            IsBusy = true;
            await System.Threading.Tasks.Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, desatendendo...";
                    CanExecuteAllCommands();
                    ComandoExecutado = _DesatenderCommand;
                    // Checked before the before-event; the Atendido condition of PermiteDesatender
                    // is left to OcorrenciaBll.Desatender.
                    if (!NivelDesatender)
                        throw new ArgumentException("Usuário sem permissão para executar esta ação");

                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado)
                        return;

                    using (Conexao cx = new Conexao())
                    {
                        cx.StartTransaction();
                        OcorrenciaBll.Desatender(OcorrenciaSelecionada, cx);
                        cx.Commit();
                    }

                    // define o status
                    Sucesso = true;
                }
                catch (Exception ex)
                {
                    RespostaComando = ex.Message;
                    Funcoes.GravarLog(ex);
                }
                finally
                {
                    // finaliza as propriedades
                    IsBusy = false;
                    CanExecuteAllCommands();
                    DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }

        private ICommand _DesvincularComprasCommand;
        public ICommand DesvincularComprasCommand
        {
            get
            {
                return _DesvincularComprasCommand ?? (_DesvincularComprasCommand = new CommandHandler(() => DesvincularComprasCommandExecute()));
            }
        }
        /// <summary>
        /// Unlinks every purchase-order item tied to the selected occurrence, writing one
        /// notification per item. It then returns the occurrence to Aberto with no purchased
        /// quantity and no depósito or lote, all in one transaction.
        /// </summary>
        private async void DesvincularComprasCommandExecute()
        {
            if (IsBusy)
                return;

            IsBusy = true;
            await System.Threading.Tasks.Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, desvinculando...";
                    CanExecuteAllCommands();
                    ComandoExecutado = _DesvincularComprasCommand;
                    if (!NivelDesvincular)
                        throw new ArgumentException("Usuário sem permissão para executar esta ação");

                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado)
                        return;

                    if (OcorrenciaSelecionada == null || OcorrenciaSelecionada.Id == 0)
                        throw new ArgumentException("Nenhuma ocorrência selecionada");

                    // Repeats the status rule of PermiteDesvincularCompras but not its
                    // QuantidadeComprado > 0 condition. With no linked items the loop below does
                    // nothing, and the resets after it still run.
                    if (!new[] { OcorrenciaStatus.Aberto, OcorrenciaStatus.Atendido }.Contains(OcorrenciaSelecionada.Status))
                        throw new ArgumentException($"Não é possível desatender a ocorrência com status \"{Funcoes.GetEnumDescription(OcorrenciaSelecionada.Status)}\"");

                    using (Conexao cx = new Conexao())
                    {
                        cx.StartTransaction();

                        // The selected occurrence is the only non-null filter passed to the
                        // listing, in its fifth position, so the loop visits the purchase-order
                        // items linked to it.
                        foreach (CompraPedidoItem item in
                            new CompraPedidoItemDal(cx).Listar(null, null, null, null,
                                OcorrenciaSelecionada, null, null, null,
                                null, CargaBusca.Simples))
                        {
                            #region Notificação
                            // Built before the link is cleared, so it can still name the item and
                            // its order. Unlike the notification in SalvarCommandExecute, it does
                            // not set Status.
                            Notificacao notificacao = new Notificacao
                            {
                                Empresa = Sessao.Current.Acesso.Empresa,
                                Usuario = Sessao.Current.Acesso.Usuario,
                                Tipo = NotificacaoTipo.Liberacao,
                                Permissao = 1007,
                                Origem = "Ocorrência",
                                Id1 = OcorrenciaSelecionada.Id,
                                Titulo = $"Deslinkar ocorrência do pedido de compra",
                                Descricao = $"Deslinkou ocorrência venda no. {OcorrenciaSelecionada.Id:N0}/{OcorrenciaSelecionada.IdEmpresa:D3}" +
                                    $"do pedido-item {item.Id}, pedido no. {item.Pedido.Id:N0}/{item.Pedido.IdEmpresa:D3}",
                            };
                            new NotificacaoDal(cx).Salvar(notificacao);
                            #endregion

                            // The in-memory link is cleared first, and then DeslikarOcorrencia
                            // persists the unlink for that item.
                            item.Ocorrencia = null;
                            new CompraPedidoItemDal(cx).DeslikarOcorrencia(item);
                        }

                        // Each reset is applied to the in-memory object and to the database. The
                        // screen therefore shows the new values without a reload, even though the
                        // selection setter is not called.
                        OcorrenciaSelecionada.QuantidadeComprado = 0;
                        new OcorrenciaDal(cx).AlterarQuantidadeComprado(OcorrenciaSelecionada.Id, OcorrenciaSelecionada.QuantidadeComprado);

                        OcorrenciaSelecionada.Deposito = null;
                        OcorrenciaSelecionada.Lote = null;
                        // OcorrenciaDal.Atender is called here with null depósito and lote, which
                        // clears the values SalvarCommandExecute copies from the sale item.
                        new OcorrenciaDal(cx).Atender(OcorrenciaSelecionada.Id, OcorrenciaSelecionada.Deposito, OcorrenciaSelecionada.Lote);

                        OcorrenciaSelecionada.Status = OcorrenciaStatus.Aberto;
                        new OcorrenciaDal(cx).AlterarStatus(OcorrenciaSelecionada.Id, OcorrenciaSelecionada.Status);

                        cx.Commit();
                    }

                    // define o status
                    Sucesso = true;
                }
                catch (Exception ex)
                {
                    RespostaComando = ex.Message;
                    Funcoes.GravarLog(ex);
                }
                finally
                {
                    // finaliza as propriedades
                    IsBusy = false;
                    CanExecuteAllCommands();
                    DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }

        private ICommand _CancelarCommand;
        public ICommand CancelarCommand
        {
            get
            {
                return _CancelarCommand ?? (_CancelarCommand = new CommandHandler(() => CancelarCommandExecute()));
            }
        }
        private async void CancelarCommandExecute()
        {
            if (IsBusy)
                return;

            IsBusy = true;
            await System.Threading.Tasks.Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, cancelado...";
                    CanExecuteAllCommands();
                    ComandoExecutado = _CancelarCommand;
                    // Cancelling has no flag of its own: it is gated by NivelAtender, the same
                    // permission as attending.
                    if (!NivelAtender)
                        throw new ArgumentException("Usuário sem permissão para executar esta ação");

                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado)
                        return;

                    using (Conexao cx = new Conexao())
                    {
                        cx.StartTransaction();
                        // The cancellation rules are left to OcorrenciaBll.Cancelar, inside a
                        // transaction.
                        OcorrenciaBll.Cancelar(OcorrenciaSelecionada, cx);
                        cx.Commit();
                    }

                    // define o status
                    Sucesso = true;
                }
                catch (Exception ex)
                {
                    RespostaComando = ex.Message;
                    Funcoes.GravarLog(ex);
                }
                finally
                {
                    // finaliza as propriedades
                    IsBusy = false;
                    CanExecuteAllCommands();
                    DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }

        private ICommand _EntregarCommand;
        public ICommand EntregarCommand
        {
            get
            {
                return _EntregarCommand ?? (_EntregarCommand = new CommandHandler(() => EntregarCommandExecute()));
            }
        }
        private async void EntregarCommandExecute()
        {
            if (IsBusy)
                return;

            IsBusy = true;
            await System.Threading.Tasks.Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, entregando...";
                    CanExecuteAllCommands();
                    ComandoExecutado = _EntregarCommand;
                    // Checked before the before-event; the Atendido condition of PermiteEntregar
                    // is left to OcorrenciaBll.Entregar.
                    if (!NivelEntregar)
                        throw new ArgumentException("Usuário sem permissão para executar esta ação");

                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado)
                        return;

                    using (Conexao cx = new Conexao())
                    {
                        cx.StartTransaction();
                        OcorrenciaBll.Entregar(OcorrenciaSelecionada, cx);
                        cx.Commit();
                    }

                    // define o status
                    Sucesso = true;
                }
                catch (Exception ex)
                {
                    RespostaComando = ex.Message;
                    Funcoes.GravarLog(ex);
                }
                finally
                {
                    // finaliza as propriedades
                    IsBusy = false;
                    CanExecuteAllCommands();
                    DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }

        private ICommand _InicializarCommand;
        public ICommand InicializarCommand
        {
            get
            {
                // The only command here that takes a parameter: the object to open, or anything
                // else to start a new record.
                return _InicializarCommand ?? (_InicializarCommand = new CommandHandler((o) => InicializarCommandExecute(o)));
            }
        }
        /// <summary>
        /// Prepares the selection for a screen: reloads an existing record, or creates a blank one
        /// for the user's current company.
        /// </summary>
        private async void InicializarCommandExecute(Object ocorrencia)
        {
            if (IsBusy)
                return;

            IsBusy = true;
            await System.Threading.Tasks.Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, inicializando...";
                    CanExecuteAllCommands();
                    ComandoExecutado = _InicializarCommand;
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado)
                        return;

                    // Only an Ocorrencia with an Id above 0 is reloaded. For example, Id 15 with a
                    // stored row yields the fully loaded copy. When Carregar finds nothing, the ??
                    // keeps the object that was passed in.
                    if ((ocorrencia as Ocorrencia)?.Id > 0)
                    {
                        using (Conexao cx = new Conexao())
                        {
                            ocorrencia = new OcorrenciaDal(cx).Carregar((ocorrencia as Ocorrencia).Id, CargaBusca.Completa) ?? ocorrencia;
                        }
                    }

                    // A null parameter, or one that is not an Ocorrencia, gives a new record with
                    // IdEmpresa from the session and Id 0, which leaves the selection-dependent
                    // actions disabled.
                    OcorrenciaSelecionada = ocorrencia as Ocorrencia ?? new Ocorrencia
                    {
                        IdEmpresa = Sessao.Current.Acesso.Empresa.Id,
                    };

                    // define o status
                    Sucesso = true;
                }
                catch (Exception ex)
                {
                    RespostaComando = ex.Message;
                    Funcoes.GravarLog(ex);
                }
                finally
                {
                    // finaliza as propriedades
                    IsBusy = false;
                    CanExecuteAllCommands();
                    DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }
        #endregion
    }
}
