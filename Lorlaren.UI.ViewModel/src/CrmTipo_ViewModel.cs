/*
 * Lists, loads, saves and deletes CRM type records for a screen, with each action gated by the
 * current session's permissions. The constructor reads three permission flags, and the Permite
 * properties combine them with the busy state and, for edit and delete, with the selected record.
 * All four commands follow one pattern: they skip if busy, do the work on a thread-pool task,
 * record ComandoExecutado, let the before event cancel through ComandoCancelado, and use a fresh
 * Conexao for data access. On success they set Sucesso, and on failure they store the message in
 * RespostaComando and log it. Pesquisar fills Tipos, Inicializar sets TipoSelecionado, and Salvar
 * and Excluir act on that selection.
 */
using Lorlaren.Business;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Lorlaren.UI.ViewModel
{
    public class CrmTipo_ViewModel : Base_ViewModel
    {
        #region Nivel

        /// <summary>
        /// Raises PermiteCadastrar as well as itself, because that property reads this flag and
        /// bound controls would otherwise keep a stale enabled state.
        /// </summary>
        private bool NivelCadastrar
        {
            get => _nivelCadastrar;
            set
            {
                if (_nivelCadastrar == value) return;
                _nivelCadastrar = value;
                Lorlaren_NotifyPropertyChanged(nameof(PermiteCadastrar));
                Lorlaren_NotifyPropertyChanged(nameof(NivelCadastrar));
            }
        }
        private bool _nivelCadastrar;
        /// <summary>
        /// Raises PermiteAlterar for the same reason as NivelCadastrar: the derived property
        /// depends on it.
        /// </summary>
        private bool NivelAlterar
        {
            get => _nivelAlterar;
            set
            {
                if (_nivelAlterar == value) return;
                _nivelAlterar = value;
                Lorlaren_NotifyPropertyChanged(nameof(PermiteAlterar));
                Lorlaren_NotifyPropertyChanged(nameof(NivelAlterar));
            }
        }
        private bool _nivelAlterar;
        /// <summary>
        /// Raises PermiteExcluir alongside itself so delete controls update when the flag changes.
        /// </summary>
        private bool NivelExcluir
        {
            get => _nivelExcluir;
            set
            {
                if (_nivelExcluir == value) return;
                _nivelExcluir = value;
                Lorlaren_NotifyPropertyChanged(nameof(PermiteExcluir));
                Lorlaren_NotifyPropertyChanged(nameof(NivelExcluir));
            }
        }
        private bool _nivelExcluir;
        #endregion

        #region Pode Executar
        public bool PermiteCadastrar => NivelCadastrar && IsNotBusy;
        /// <summary>
        /// With no selection, TipoSelecionado?.Id is null and the lifted comparison null &gt; 0 is
        /// false, so editing is disabled. A selection with Id 0 is also treated as not editable.
        /// </summary>
        public bool PermiteAlterar => NivelAlterar && IsNotBusy && TipoSelecionado?.Id > 0;
        public bool PermiteExcluir => NivelExcluir && IsNotBusy && TipoSelecionado?.Id > 0;
        #endregion

        /// <summary>
        /// Permissions are read from Sessao.Current once, here, so later changes to the session's
        /// access are not reflected in this instance. The filter starts on active records only,
        /// with no name filter.
        /// </summary>
        public CrmTipo_ViewModel()
        {
            NivelCadastrar = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivCrmTipoCadastrar);
            NivelAlterar = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivCrmTipoAlterar);
            NivelExcluir = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivCrmTipoExcluir);
            FiltroNome = string.Empty;
            FiltroIsAtivo = SimNao.Sim;
            Tipos = new List<CrmTipo>();
            TipoSelecionado = null;
        }

        #region Filtros
        public string FiltroNome
        {
            get { return _filtroNome; }
            set
            {
                if (string.Equals(_filtroNome, value, StringComparison.Ordinal)) return;
                _filtroNome = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroNome));
            }
        }
        private string _filtroNome;
        /// <summary>
        /// Null means no filter on the active flag. Pesquisar maps null to a null bool, Sim to true
        /// and any other value to false.
        /// </summary>
        public SimNao? FiltroIsAtivo
        {
            get { return _filtroIsAtivo; }
            set
            {
                if (Equals(_filtroIsAtivo, value)) return;
                _filtroIsAtivo = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroIsAtivo));
            }
        }
        private SimNao? _filtroIsAtivo;
        #endregion

        #region Propriedades
        /// <summary>
        /// Equals on a List compares references, so assigning the same list instance again raises
        /// no notification even if its contents changed.
        /// </summary>
        public List<CrmTipo> Tipos
        {
            get { return _tipos; }
            set
            {
                if (Equals(_tipos, value)) return;
                _tipos = value;
                Lorlaren_NotifyPropertyChanged(nameof(Tipos));
            }
        }
        private List<CrmTipo> _tipos;
        /// <summary>
        /// Changing the selection re-raises PermiteAlterar and PermiteExcluir, because both depend
        /// on the selected record's Id.
        /// </summary>
        public CrmTipo TipoSelecionado
        {
            get { return _tipoSelecionado; }
            set
            {
                if (Equals(_tipoSelecionado, value)) return;
                _tipoSelecionado = value;
                Lorlaren_NotifyPropertyChanged(nameof(PermiteAlterar));
                Lorlaren_NotifyPropertyChanged(nameof(PermiteExcluir));
                Lorlaren_NotifyPropertyChanged(nameof(TipoSelecionado));
            }
        }
        private CrmTipo _tipoSelecionado;

        /// <summary>
        /// Re-raises the three Permite properties so bound controls re-read them. The commands call
        /// it after each IsBusy change, since those properties depend on IsNotBusy.
        /// </summary>
        public void CanExecuteAllCommands()
        {
            Lorlaren_NotifyPropertyChanged("PermiteCadastrar");
            Lorlaren_NotifyPropertyChanged("PermiteAlterar");
            Lorlaren_NotifyPropertyChanged("PermiteExcluir");
        }
        #endregion

        #region Comandos
        /// <summary>
        /// Each command is created lazily on first access by its property getter and cached in
        /// these fields. ComandoExecutado is set to the cached instance so handlers can tell which
        /// command ran.
        /// </summary>
        private ICommand _InicializarCommand;
        private ICommand _PesquisarCommand;
        private ICommand _SalvarCommand;
        private ICommand _ExcluirCommand;

        public ICommand InicializarCommand
        {
            get
            {
                return _InicializarCommand ?? (_InicializarCommand = new CommandHandler(delegate (object tipo)
                {
                    InicializarCommandExecute(tipo);
                }));
            }
        }
        /// <summary>
        /// The argument is the record to edit, or null to start a new one.
        /// </summary>
        private async void InicializarCommandExecute(object tipo)
        {
            // Returns at once while another command is running. IsBusy itself is set before the
            // background task starts.
            if (IsBusy) return;
            IsBusy = true;
            await Task.Run(() =>
            {
                // Everything inside this task runs on a thread-pool thread, including property
                // notifications and the before and after events.
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, inicializando...";
                    CanExecuteAllCommands();
                    ComandoExecutado = _InicializarCommand;

                    AntesExecutarComandoRaise(this, new EventArgs());
                    // Returning here still runs the finally block, so IsBusy is cleared and the
                    // after event is raised even when a handler cancels.
                    if (ComandoCancelado) return;
                    // The passed object is replaced by a fresh copy loaded from the database by
                    // its Id, so edits made to the grid's instance before this call are not
                    // carried over.
                    if (tipo != null)
                    {
                        using (Conexao cx = new Conexao())
                            tipo = new CrmTipoDal(cx).Carregar((tipo as CrmTipo).Id);
                    }

                    // A null argument, or one that is not a CrmTipo, yields a new empty CrmTipo to
                    // fill in.
                    TipoSelecionado = tipo as CrmTipo ?? new CrmTipo();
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

        public ICommand PesquisarCommand
        {
            get
            {
                return _PesquisarCommand ?? (_PesquisarCommand = new CommandHandler(delegate ()
                {
                    PesquisarCommandExecute();
                }));
            }
        }
        /// <summary>
        /// Unlike the other commands this one is protected.
        /// </summary>
        protected async void PesquisarCommandExecute()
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
                    ComandoExecutado = _PesquisarCommand;

                    // Searching needs at least one of the three permissions. With none of them it
                    // throws, and the message ends up in RespostaComando.
                    if (!NivelCadastrar && !NivelAlterar && !NivelExcluir)
                        throw new Exception("Usuário sem permissão para excutar esta ação");

                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado) return;

                    // A null name pattern means the name is not filtered. The result list replaces
                    // Tipos as a whole, which raises a change notification.
                    using (Conexao cx = new Conexao())
                    {
                        CrmTipoDal tipoDal = new CrmTipoDal(cx);
                        // Builds the LIKE pattern: spaces become wildcards and a leading wildcard
                        // is trimmed. Example: "ana maria" gives '%ana%maria%', " ana" gives '%ana%'.
                        Tipos = tipoDal.Listar(string.IsNullOrWhiteSpace(FiltroNome) ? null : $"%{FiltroNome.Replace(' ', '%').TrimStart('%')}%",
                            FiltroIsAtivo == null ? (bool?)null : FiltroIsAtivo == SimNao.Sim);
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

        public ICommand SalvarCommand
        {
            get
            {
                return _SalvarCommand ?? (_SalvarCommand = new CommandHandler(delegate ()
                {
                    SalvarCommandExecute();
                }));
            }
        }
        /// <summary>
        /// Saves TipoSelecionado, inserting or updating depending on its Id.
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
                    TextoAguardar = "Aguarde, processando...";
                    CanExecuteAllCommands();
                    ComandoExecutado = _SalvarCommand;

                    // Id 0 is treated as a new record needing NivelCadastrar, and Id above 0 as an
                    // existing one needing NivelAlterar.
                    if ((TipoSelecionado.Id == 0 && !NivelCadastrar)
                        || (TipoSelecionado.Id > 0 && !NivelAlterar))
                        throw new Exception("Usuário sem permissão para excutar esta ação");

                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado) return;

                    // Validation runs before any connection is opened. If it throws, nothing is
                    // written, and the exception's message is stored in RespostaComando like any
                    // other failure.
                    CrmTipoBll.Validar(TipoSelecionado);
                    using (Conexao cx = new Conexao())
                        new CrmTipoDal(cx).Salvar(TipoSelecionado);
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

        public ICommand ExcluirCommand
        {
            get
            {
                return _ExcluirCommand ?? (_ExcluirCommand = new CommandHandler(delegate ()
                {
                    ExcluirCommandExecute();
                }));
            }
        }
        /// <summary>
        /// Deletes the record identified by TipoSelecionado.Id. No confirmation is requested here,
        /// so any prompt must come from a before-event handler that sets ComandoCancelado.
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

                    // Only the delete flag is checked here. PermiteExcluir also requires an Id
                    // above 0, but this method does not re-check the Id.
                    if (!NivelExcluir)
                        throw new Exception("Usuário sem permissão para excutar esta ação");

                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado) return;

                    using (Conexao cx = new Conexao())
                        new CrmTipoDal(cx).Excluir(TipoSelecionado.Id);
                    Sucesso = true;
                }
                catch (Exception ex)
                {
                    // A failed delete leaves Tipos unchanged. The list is refreshed only by
                    // running Pesquisar again.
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
    }
}
