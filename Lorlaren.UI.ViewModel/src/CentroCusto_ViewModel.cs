/*
 * Drives a cost-centre screen: it holds the search text, the selected CentroCusto and the result
 * list, and exposes four commands that search, save, delete and load a record through
 * CentroCustoDal. Permission flags read from the session in the constructor, together with IsBusy
 * and Editando, feed the computed Permite* properties that the view binds to. Every command
 * follows the same path: guard on IsBusy, run on a worker thread, raise the before-event so a
 * handler can cancel through ComandoCancelado, do the work with a short-lived Conexao, then in
 * finally clear IsBusy, re-notify the Permite* properties and raise the after-event. Failures land
 * in RespostaComando and the log instead of propagating.
 */
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Lorlaren.UI.ViewModel
{
    /// <summary>
    /// IsBusy, TextoAguardar, ComandoExecutado, ComandoCancelado, Sucesso, RespostaComando and the
    /// before/after event helpers come from Base_ViewModel; this class supplies only the
    /// cost-centre state and the work done inside each command.
    /// </summary>
    public class CentroCusto_ViewModel : Base_ViewModel
    {
        #region Propriedade de Controle de Permissão
        /// <summary>
        /// Private permission flags whose setters also raise change notifications for the computed
        /// Permite* properties that read them, since those have no backing fields and the view
        /// would otherwise keep stale values.
        /// </summary>
        private Boolean NivelCadastrar
        {
            get => _NivelCadastrar;
            set
            {
                if (_NivelCadastrar == value)
                    return;
                _NivelCadastrar = value;
                Lorlaren_NotifyPropertyChanged(nameof(PermiteCadastrar));
                Lorlaren_NotifyPropertyChanged(nameof(PermiteSalvar));
                Lorlaren_NotifyPropertyChanged(nameof(NivelCadastrar));
            }
        }
        private Boolean NivelAlterar
        {
            get => _NivelAlterar;
            set
            {
                if (_NivelAlterar == value)
                    return;
                _NivelAlterar = value;
                Lorlaren_NotifyPropertyChanged(nameof(PermiteAlterarOuVisualizar));
                Lorlaren_NotifyPropertyChanged(nameof(PermiteSalvar));
                Lorlaren_NotifyPropertyChanged(nameof(NivelAlterar));
            }
        }
        private Boolean NivelVisualizar
        {
            get => _NivelVisualizar;
            set
            {
                if (_NivelVisualizar == value)
                    return;
                _NivelVisualizar = value;
                Lorlaren_NotifyPropertyChanged(nameof(PermiteAlterarOuVisualizar));
                Lorlaren_NotifyPropertyChanged(nameof(NivelVisualizar));
            }
        }
        private Boolean NivelExcluir
        {
            get => _NivelExcluir;
            set
            {
                if (_NivelExcluir == value)
                    return;
                _NivelExcluir = value;
                Lorlaren_NotifyPropertyChanged(nameof(PermiteExcluir));
                Lorlaren_NotifyPropertyChanged(nameof(NivelExcluir));
            }
        }

        /// <summary>
        /// True when the selected record already exists (Id above zero after loading), which
        /// switches PermiteSalvar and the save check from the create permission to the alter
        /// permission.
        /// </summary>
        private Boolean Editando
        {
            get => _Editando;
            set
            {
                if (_Editando == value)
                    return;
                _Editando = value;
                Lorlaren_NotifyPropertyChanged(nameof(PermiteSalvar));
                Lorlaren_NotifyPropertyChanged(nameof(Editando));
            }
        }

        /// <summary>
        /// Computed on every read from the flags and IsBusy; the view is told to re-read them
        /// through CanExecuteAllCommands around each command.
        /// </summary>
        public Boolean PermiteCadastrar => NivelCadastrar && !IsBusy;
        public Boolean PermiteAlterarOuVisualizar => (NivelVisualizar || NivelAlterar) && !IsBusy;
        public Boolean PermiteExcluir => NivelExcluir && !IsBusy;
        /// <summary>
        /// For a new record, saving needs NivelCadastrar and an idle view model: with Editando
        /// false, NivelCadastrar true and IsBusy true the result is false.
        /// </summary>
        public Boolean PermiteSalvar => (Editando && NivelAlterar) || (!Editando && NivelCadastrar && !IsBusy);
        #endregion

        /// <summary>
        /// Permissions are read once from the current session, so later changes to the session are
        /// not picked up by this instance.
        /// </summary>
        public CentroCusto_ViewModel()
        {
            NivelCadastrar = Business.Sessao.Current.PermiteAcesso(Business.NivelAcessoBll.NivCentroCustoCadastrar);
            NivelVisualizar = Business.Sessao.Current.PermiteAcesso(Business.NivelAcessoBll.NivCentroCustoAlterar);
            NivelAlterar = Business.Sessao.Current.PermiteAcesso(Business.NivelAcessoBll.NivCentroCustoVisualizar);
            NivelExcluir = Business.Sessao.Current.PermiteAcesso(Business.NivelAcessoBll.NivCentroCustoExcluir);

            // The search text, selection and list start non-null so bindings and the search filter
            // have values before any command runs.
            ParametroBusca = String.Empty;
            CentroCustoSelecionado = new CentroCusto();
            CentrosCusto = new List<CentroCusto>();

            // Needed because the Nivel setters skip notification when the value stays at the
            // default false, so a denied permission would otherwise never be announced.
            CanExecuteAllCommands();
        }

        #region Propriedades
        public String ParametroBusca
        {
            get => _ParametroBusca;
            set
            {
                // Ordinal comparison, so a change in letter case alone still counts as a new value
                // and notifies.
                if (String.Equals(_ParametroBusca, value, StringComparison.Ordinal))
                    return;
                _ParametroBusca = value;
                Lorlaren_NotifyPropertyChanged(nameof(ParametroBusca));
            }
        }
        public CentroCusto CentroCustoSelecionado
        {
            get => _CentroCusto;
            set
            {
                // Object.Equals falls back to reference equality unless CentroCusto overrides
                // Equals, so assigning a reloaded copy of the same record still notifies.
                if (Object.Equals(_CentroCusto, value))
                    return;
                _CentroCusto = value;
                Lorlaren_NotifyPropertyChanged(nameof(CentroCustoSelecionado));
            }
        }
        public List<CentroCusto> CentrosCusto
        {
            get => _CentrosCustos;
            set
            {
                // Only replacing the list notifies; adding items to the existing List<CentroCusto>
                // in place would not update the view.
                if (Object.Equals(_CentrosCustos, value))
                    return;
                _CentrosCustos = value;
                Lorlaren_NotifyPropertyChanged(nameof(CentrosCusto));
            }
        }
        #endregion

        #region Métodos
        /// <summary>
        /// Re-raises all four Permite* notifications at once; called after IsBusy changes inside
        /// the commands so enable states follow.
        /// </summary>
        private void CanExecuteAllCommands()
        {
            Lorlaren_NotifyPropertyChanged(nameof(PermiteCadastrar));
            Lorlaren_NotifyPropertyChanged(nameof(PermiteAlterarOuVisualizar));
            Lorlaren_NotifyPropertyChanged(nameof(PermiteExcluir));
            Lorlaren_NotifyPropertyChanged(nameof(PermiteSalvar));
        }
        #endregion

        #region Commands
        /// <summary>
        /// Created on first access and cached in the field, so the view always binds to the same
        /// instance.
        /// </summary>
        public ICommand PesquisarCommand => _PesquisarCommand ?? (_PesquisarCommand = new CommandHandler(() => PesquisarCommandExecute()));
        private async void PesquisarCommandExecute()
        {
            // Checked and set on the calling thread before Task.Run so a second click arriving
            // before the worker starts is already refused; the worker sets it again without
            // effect.
            if (IsBusy)
                return;
            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    // ComandoExecutado tells the before/after event handlers which command is
                    // running.
                    ComandoExecutado = PesquisarCommand;
                    TextoAguardar = "Aguarde, pesquisando...";
                    CanExecuteAllCommands();
                    AntesExecutarComandoRaise(this, new EventArgs());
                    // A handler of the before-event can set ComandoCancelado to stop here; the
                    // return still runs finally, so the after-event fires for cancelled runs too.
                    if (ComandoCancelado)
                        return;
                    // Loads every cost centre and then filters in memory; with a search text
                    // CentrosCusto is assigned twice, raising two notifications, first with the
                    // full list and then with the filtered one.
                    using (var conexao = new Conexao())
                        CentrosCusto = new CentroCustoDal(conexao).Listar();
                    // Funcoes.IsNull decides whether the search text counts as given; only then
                    // are names matched against it with Funcoes.Like.
                    if (!Funcoes.IsNull(ParametroBusca))
                        CentrosCusto = CentrosCusto.FindAll(c => Funcoes.Like(c.Nome, ParametroBusca, true));
                    Sucesso = true;
                }
                catch (Exception ex)
                {
                    // Errors are not rethrown: the message goes to RespostaComando for the view
                    // and the exception to the log, which matters because this method is async
                    // void and its caller could not catch an escaping exception.
                    RespostaComando = ex.Message;
                    Funcoes.GravarLog(ex);
                }
                finally
                {
                    // Runs on success, failure and cancellation alike, so the view model does not
                    // stay busy after a command.
                    IsBusy = false;
                    CanExecuteAllCommands();
                    DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }

        public ICommand SalvarCommand => _SalvarCommand ?? (_SalvarCommand = new CommandHandler(() => SalvarCommandExecute()));
        private async void SalvarCommandExecute()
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
                    ComandoExecutado = _SalvarCommand;
                    // Permission is checked again here, before the before-event, so a command
                    // invoked while its button should be disabled still ends with a message
                    // instead of saving.
                    if ((Editando && !NivelAlterar) || (!Editando && !NivelCadastrar))
                        throw new Exception("Usuário sem permissão para executar esta ação");
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado)
                        return;
                    // Business validation runs before a connection is opened; an invalid record
                    // throws and reaches the catch without touching the database.
                    Business.CentroCustoBll.Validar(CentroCustoSelecionado);
                    using (var conexao = new Conexao())
                        new CentroCustoDal(conexao).Salvar(CentroCustoSelecionado);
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

        public ICommand ExcluirCommand => _ExcluirCommand ?? (_ExcluirCommand = new CommandHandler(() => ExcluirCommandExecute()));
        private async void ExcluirCommandExecute()
        {
            if (IsBusy)
                return;
            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    ComandoExecutado = _ExcluirCommand;
                    IsBusy = true;
                    TextoAguardar = "Aguarde, processando...";
                    CanExecuteAllCommands();
                    // Same in-command permission check as saving, done before handlers are told
                    // the command is starting.
                    if (!NivelExcluir)
                        throw new Exception("Usuário sem permissão para excutar esta ação");
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado)
                        return;
                    // Deletes by the Id of the current selection; the selection object and the
                    // CentrosCusto list are left as they were.
                    using (var conexao = new Conexao())
                        new CentroCustoDal(conexao).Excluir(CentroCustoSelecionado.Id);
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
        /// Takes its argument from the command parameter, expected to be a CentroCusto or null.
        /// </summary>
        public ICommand InicializarCommand => _InicializarCommand ?? (_InicializarCommand = new CommandHandler(new Action<Object>(centro => InicializarCommandExecute(centro))));
        private async void InicializarCommandExecute(Object centro)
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
                    CanExecuteAllCommands();
                    ComandoExecutado = _InicializarCommand;
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado)
                        return;
                    // A non-null argument is reloaded from the database by Id, so the screen edits
                    // the stored version rather than the object passed in.
                    if (centro != null)
                    {
                        using (var conexao = new Conexao())
                            centro = new CentroCustoDal(conexao).Carregar((centro as CentroCusto).Id);
                        // Editando follows the reloaded record: an Id above zero means an existing
                        // cost centre. A null argument clears Editando.
                        Editando = (centro as CentroCusto).Id > 0;
                    }
                    else
                        Editando = false;
                    // A null argument yields a fresh empty CentroCusto, so the selection is not
                    // left null.
                    CentroCustoSelecionado = centro as CentroCusto ?? new CentroCusto();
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

        #region Fields
        /// <summary>
        /// Backing fields for the properties above; the command fields stay null until their
        /// property is first read.
        /// </summary>
        private Boolean _NivelCadastrar;
        private Boolean _NivelAlterar;
        private Boolean _NivelVisualizar;
        private Boolean _NivelExcluir;
        private Boolean _Editando;
        private String _ParametroBusca;
        private CentroCusto _CentroCusto;
        private List<CentroCusto> _CentrosCustos;
        private ICommand _PesquisarCommand;
        private ICommand _SalvarCommand;
        private ICommand _ExcluirCommand;
        private ICommand _InicializarCommand;
        #endregion
    }
}
