/*
 * Backs a screen that lists, creates, edits and deletes Deposito records, with the access flags
 * read from the current session in the constructor. The search, initialize, save and delete
 * commands each run their work on a thread-pool task behind the shared IsBusy flag. Each one
 * updates the Permite* flags, raises the before-command event, stops if a handler set
 * ComandoCancelado, works through a fresh Conexao, and then sets Sucesso or RespostaComando. In
 * every case the finally step clears IsBusy, updates the flags again and raises the after-command
 * event. Initialize loads a record into DepositoSelecionado and sets Editando, and save uses
 * Editando to choose which permission it checks.
 */
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Business;
using Lorlaren.Tools;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Lorlaren.UI.ViewModel
{
    /// <summary>
    /// Exposes the filter values, the result list and the record being edited as bindable
    /// properties. Each setter returns early when the new value equals the current one, so
    /// assigning the same object raises no change notice.
    /// </summary>
    public class Deposito_ViewModel : Base_ViewModel
    {
        #region Construtor

        /// <summary>
        /// Runs on the constructing thread and opens a connection synchronously to load the active
        /// companies in simple form, so Empresas is filled before any command can run.
        /// </summary>
        public Deposito_ViewModel()
        {
            // Each permission flag is read once here, and no other member of this class assigns it
            // again.
            NivelCadastrar = Lorlaren.Business.Sessao.Current.PermiteAcesso(Lorlaren.Business.NivelAcessoBll.NivDepositoCadastrar);
            NivelVisualizar = Lorlaren.Business.Sessao.Current.PermiteAcesso(Lorlaren.Business.NivelAcessoBll.NivDepositoVisualizar);
            NivelAlterar = Lorlaren.Business.Sessao.Current.PermiteAcesso(Lorlaren.Business.NivelAcessoBll.NivDepositoAlterar);
            NivelExcluir = Lorlaren.Business.Sessao.Current.PermiteAcesso(Lorlaren.Business.NivelAcessoBll.NivDepositoExcluir);
            // Only PermiteOutraEmpresa reads this flag, so it governs what the view enables rather
            // than what the commands accept.
            NivDepositoOutraEmpresa = Lorlaren.Business.Sessao.Current.PermiteAcesso(Lorlaren.Business.NivelAcessoBll.NivDepositoOutraEmpresa);

            using (Conexao cnx = new Conexao())
            {
                Empresas = new EmpresaDal(cnx).Listar(AtivoInativo.Ativo, CargaBusca.Simples);
            }

            // The list filter and the blank record both start on the company of the current
            // session; the filter takes its instance from Empresas, so the combo shows it.
            EmpresaFiltro = Empresas.Find(x => x.Id == Sessao.Current.Acesso.Empresa.Id) ?? Sessao.Current.Acesso.Empresa;
            // Gives the edit panel a blank record tied to the session company to bind to before
            // InicializarCommand runs.
            DepositoSelecionado = new Deposito() { IdEmpresa = Sessao.Current.Acesso.Empresa.Id };
            // Starts as an empty list rather than null, so a bound grid has an object before the
            // first search.
            Depositos = new List<Deposito>();
        }

        #endregion

        #region Permissão

        /// <summary>
        /// Each Nivel* setter also announces the Permite* properties computed from it, so bound
        /// controls re-read them whenever the flag changes.
        /// </summary>
        private bool NivelCadastrar
        {
            get { return _NivelCadastrar; }
            set
            {
                if (_NivelCadastrar.Equals(value))
                    return;

                _NivelCadastrar = value;
                Lorlaren_NotifyPropertyChanged("PermiteCadastrar");
                Lorlaren_NotifyPropertyChanged("PermiteSalvar");
                Lorlaren_NotifyPropertyChanged("NivelCadastrar");
            }
        }
        private bool _NivelCadastrar;

        private bool NivelAlterar
        {
            get { return _NivelAlterar; }
            set
            {
                if (_NivelAlterar.Equals(value))
                    return;

                _NivelAlterar = value;
                Lorlaren_NotifyPropertyChanged("PermiteAlterarOuVisualizar");
                Lorlaren_NotifyPropertyChanged("PermiteSalvar");
                Lorlaren_NotifyPropertyChanged("NivelAlterar");
            }
        }
        private bool _NivelAlterar;

        private bool NivelVisualizar
        {
            get { return _NivelVisualizar; }
            set
            {
                if (_NivelVisualizar.Equals(value))
                    return;

                _NivelVisualizar = value;
                Lorlaren_NotifyPropertyChanged("PermiteAlterarOuVisualizar");
                Lorlaren_NotifyPropertyChanged("NivelVisualizar");
            }
        }
        private bool _NivelVisualizar;

        private bool NivelExcluir
        {
            get { return _NivelExcluir; }
            set
            {
                if (_NivelExcluir.Equals(value))
                    return;

                _NivelExcluir = value;
                Lorlaren_NotifyPropertyChanged("PermiteExcluir");
                Lorlaren_NotifyPropertyChanged("NivelExcluir");
            }
        }
        private bool _NivelExcluir;

        private bool NivDepositoOutraEmpresa
        {
            get { return _NivDepositoOutraEmpresa; }
            set
            {
                if (_NivDepositoOutraEmpresa.Equals(value))
                    return;

                _NivDepositoOutraEmpresa = value;
                Lorlaren_NotifyPropertyChanged("PermiteOutraEmpresa");
                Lorlaren_NotifyPropertyChanged("NivDepositoOutraEmpresa");
            }
        }
        private bool _NivDepositoOutraEmpresa;

        /// <summary>
        /// InicializarCommand sets this to true when it loads a record whose Id is above 0. It
        /// decides whether saving needs the alter permission or the register permission.
        /// </summary>
        private bool Editando
        {
            get { return _Editando; }
            set
            {
                if (_Editando.Equals(value))
                    return;

                _Editando = value;
                Lorlaren_NotifyPropertyChanged("PermiteSalvar");
                Lorlaren_NotifyPropertyChanged("Editando");
            }
        }
        private bool _Editando;

        /// <summary>
        /// Every Permite* getter also requires that IsBusy is false, which is why
        /// CanExecuteAllCommands announces them again around each command.
        /// </summary>
        public bool PermiteCadastrar
        {
            get { return NivelCadastrar && !IsBusy; }
        }

        public bool PermiteAlterarOuVisualizar
        {
            // Either permission on its own is enough: a user with only NivDepositoVisualizar gets
            // true while the screen is idle.
            get { return (NivelVisualizar || NivelAlterar) && !IsBusy; }
        }

        public bool PermiteExcluir
        {
            get { return NivelExcluir && !IsBusy; }
        }

        public bool PermiteSalvar
        {
            // While a loaded record is being edited, the alter permission decides; for a new
            // record, the register permission decides.
            get { return (Editando && NivelAlterar) || (!Editando && NivelCadastrar) && !IsBusy; }
        }

        public bool PermiteOutraEmpresa
        {
            get { return NivDepositoOutraEmpresa && !IsBusy; }
        }

        #endregion

        #region Propriedades

        public string NomeFiltro
        {
            get { return _NomeFiltro; }
            set
            {
                if (String.Equals(_NomeFiltro, value, StringComparison.Ordinal))
                    return;

                _NomeFiltro = value;
                Lorlaren_NotifyPropertyChanged("NomeFiltro");
            }
        }
        private string _NomeFiltro;

        public Empresa EmpresaFiltro
        {
            get { return _EmpresaFiltro; }
            set
            {
                if (Object.Equals(_EmpresaFiltro, value))
                    return;

                _EmpresaFiltro = value;
                Lorlaren_NotifyPropertyChanged("EmpresaFiltro");
            }
        }
        private Empresa _EmpresaFiltro;

        public List<Empresa> Empresas { get { return _Empresas; } set { if (Object.Equals(_Empresas, value)) { return; } _Empresas = value; Lorlaren_NotifyPropertyChanged(nameof(Empresas)); } }
        private List<Empresa> _Empresas;

        public Deposito DepositoSelecionado
        {
            get { return _DepositoSelecionado; }
            set
            {
                if (Object.Equals(_DepositoSelecionado, value))
                    return;

                _DepositoSelecionado = value;
                Lorlaren_NotifyPropertyChanged("DepositoSelecionado");
            }
        }
        private Deposito _DepositoSelecionado;

        public List<Deposito> Depositos
        {
            get { return _Depositos; }
            set
            {
                if (Object.Equals(_Depositos, value))
                    return;

                _Depositos = value;
                Lorlaren_NotifyPropertyChanged("Depositos");
            }
        }
        private List<Deposito> _Depositos;

        #endregion

        #region Métodos

        /// <summary>
        /// Raises change notices for all five Permite* properties. The commands call it after every
        /// change to IsBusy, because each getter reads that flag.
        /// </summary>
        private void CanExecuteAllCommands()
        {
            Lorlaren_NotifyPropertyChanged("PermiteCadastrar");
            Lorlaren_NotifyPropertyChanged("PermiteAlterarOuVisualizar");
            Lorlaren_NotifyPropertyChanged("PermiteExcluir");
            Lorlaren_NotifyPropertyChanged("PermiteSalvar");
            Lorlaren_NotifyPropertyChanged("PermiteOutraEmpresa");
        }
        #endregion

        #region PesquisarCommand

        public ICommand PesquisarCommand
        {
            get
            {
                // The command is created on first read and then cached, so bindings always get the
                // same instance, and that instance is what the commands store in ComandoExecutado.
                return _PesquisarCommand ?? (_PesquisarCommand = new CommandHandler(() => PesquisarCommandExecute()));
            }
        }
        private ICommand _PesquisarCommand;

        private async void PesquisarCommandExecute()
        {
            // Ignores the call while another command is running. IsBusy is set before the worker
            // starts and reset in finally.
            if (IsBusy) { return; }

            IsBusy = true;
            // The body below runs on a thread-pool thread, so every property notice it raises
            // comes from that thread rather than from the caller's thread.
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, pesquisando...";
                    CanExecuteAllCommands();
                    // Handlers of the before and after events can read ComandoExecutado to tell
                    // which command fired.
                    ComandoExecutado = PesquisarCommand;

                    AntesExecutarComandoRaise(this, new EventArgs());
                    // Returning here still runs the finally block, so the after-command event is
                    // raised even for a cancelled search.
                    if (ComandoCancelado) { return; }

                    using (Conexao cnx = new Conexao())
                    {
                        // The name filter gets a trailing %, so "Cent" is passed as "Cent%". When
                        // Funcoes.IsNull reports the filter as unset, an empty string is passed
                        // instead. The result replaces Depositos with a new list.
                        Depositos = new DepositoDal(cnx).Listar(EmpresaFiltro, Funcoes.IsNull(NomeFiltro) ? String.Empty : NomeFiltro + "%");
                    }

                    Sucesso = true;
                }
                catch (Exception ex)
                {
                    // The exception is not rethrown: its message goes to RespostaComando for the
                    // view and the exception is logged, and Sucesso is not set on this path.
                    RespostaComando = ex.Message;
                    Funcoes.GravarLog(ex);
                }
                finally
                {
                    IsBusy = false;
                    CanExecuteAllCommands();
                    // Raised after IsBusy has been cleared, so a handler that starts another
                    // command is not turned away by the busy check.
                    DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }

        #endregion

        #region SalvarCommand

        public ICommand SalvarCommand
        {
            get
            {
                return _SalvarCommand ?? (_SalvarCommand = new CommandHandler(() => SalvarCommandExecute()));
            }
        }
        private ICommand _SalvarCommand;

        private async void SalvarCommandExecute()
        {
            if (IsBusy) { return; }

            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, processando...";
                    CanExecuteAllCommands();
                    // Reads the backing field, which is already filled because the getter created
                    // the command before it could execute.
                    ComandoExecutado = _SalvarCommand;

                    // Verifica se o usuário tem a permissão para executar este comando.
                    if ((Editando && !NivelAlterar) || (!Editando && !NivelCadastrar))
                        throw new Exception("Usuário sem permissão para excutar esta ação");

                    // The permission check runs before this event. A refused save therefore
                    // reports its message without raising the before-command event, though the
                    // after-command event still fires.
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado) { return; }

                    // Validation runs before any connection is opened. If it throws, the save ends
                    // with that message in RespostaComando.
                    DepositoBll.Validar(DepositoSelecionado);

                    using (Conexao cnx = new Conexao())
                    {
                        // Saves the same object the view is bound to, without opening a
                        // transaction.
                        new DepositoDal(cnx).Salvar(DepositoSelecionado);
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

        #region ExcluirCommand

        public ICommand ExcluirCommand
        {
            get
            {
                return _ExcluirCommand ?? (_ExcluirCommand = new CommandHandler(() => ExcluirCommandExecute()));
            }
        }
        private ICommand _ExcluirCommand;

        private async void ExcluirCommandExecute()
        {
            if (IsBusy) { return; }

            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, processando...";
                    CanExecuteAllCommands();
                    ComandoExecutado = _ExcluirCommand;

                    // Verifica se o usuário tem a permissão para executar este comando.
                    if (!NivelExcluir)
                        throw new Exception("Usuário sem permissão para excutar esta ação");

                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado) { return; }

                    using (Conexao cnx = new Conexao())
                    {
                        // Deletes by the selected record's Id only. DepositoSelecionado and
                        // Depositos are left unchanged, so the list keeps showing the record until
                        // the next search.
                        new DepositoDal(cnx).Excluir(DepositoSelecionado.Id);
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

        #region InicializarCommand

        public ICommand InicializarCommand
        {
            get
            {
                // This handler receives the command parameter, which is either a Deposito or null.
                return _InicializarCommand ?? (_InicializarCommand = new CommandHandler((deposito) => InicializarCommandExecute(deposito)));
            }
        }
        private ICommand _InicializarCommand;

        private async void InicializarCommandExecute(object deposito)
        {
            if (IsBusy) { return; }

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
                    if (ComandoCancelado) { return; }

                    if (deposito != null)
                    {
                        using (Conexao cnx = new Conexao())
                        {
                            // Only the Id of the passed object is used. The record is reloaded, so
                            // the edit panel gets the stored version whatever the passed object
                            // holds.
                            deposito = new DepositoDal(cnx).Carregar(((Deposito)deposito).Id);
                        }

                        // A null argument counts as a new record. A record with an Id of 0 or
                        // less counts as new.
                        Editando = ((Deposito)deposito).Id > 0;
                    }
                    else
                        Editando = false;

                    // With no argument, the selection is replaced by a blank record for the
                    // session company, the same setup as in the constructor.
                    DepositoSelecionado = ((Deposito)deposito ?? new Deposito() { IdEmpresa = Sessao.Current.Acesso.Empresa.Id });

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
    }
}
