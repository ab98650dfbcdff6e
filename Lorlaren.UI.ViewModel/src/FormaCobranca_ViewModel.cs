/*
 * Backs a payment-method (FormaCobranca) screen: it keeps search filters, the result list and the
 * record being edited, and exposes four commands (search, initialize, save, delete) that run their
 * data work on a background task. The user's four permission levels are read once from
 * Sessao.Current in the constructor. The view binds to the Permite* flags, which combine those
 * levels with IsBusy and the Editando mode. Every command follows the same sequence: a busy guard,
 * publishing which command is running, an AntesExecutar event that handlers can cancel, the
 * database work inside a Conexao, then a finally block that clears IsBusy, refreshes the flags and
 * raises DepoisExecutar.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Lorlaren.Business;
using Lorlaren.Core;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Tools;

namespace Lorlaren.UI.ViewModel
{
    public class FormaCobranca_ViewModel : Base_ViewModel
    {
        /// <summary>
        /// The permission levels stay private so that the view binds only to the derived Permite*
        /// flags. They are set once, in the constructor.
        /// </summary>
        private bool _nivelCadastrar;
        private bool _nivelAlterar;
        private bool _nivelVisualizar;
        private bool _nivelExcluir;
        /// <summary>
        /// Editando is true only after InicializarCommand has loaded a stored record whose Id is
        /// greater than 0. It decides whether saving needs the alter level or the register level.
        /// </summary>
        private bool _editando;

        private string _nomeFiltro;
        private AtivoInativo? _statusFiltro;
        
        private FormaCobranca _formaCobrancaSelecionada;
        private List<FormaCobranca> _formasCobranca;

        private ICommand _PesquisarCommand;
        private ICommand _SalvarCommand;
        private ICommand _ExcluirCommand;
        private ICommand _InicializarCommand;

        #region Niveis de permissão

        private bool NivelCadastrar
        {
            get { return _nivelCadastrar; }
            set
            {
                if (_nivelCadastrar == value) return;
                _nivelCadastrar = value;

                // Each of these Permite* getters reads NivelCadastrar, so both are announced again
                // whenever the level changes.
                this.Lorlaren_NotifyPropertyChanged(nameof(PermiteCadastrar));
                this.Lorlaren_NotifyPropertyChanged(nameof(PermiteSalvar));
                this.Lorlaren_NotifyPropertyChanged(nameof(NivelCadastrar));
            }
        }
        private bool NivelAlterar
        {
            get { return _nivelAlterar; }
            set
            {
                // The equality guard keeps repeated assignments from raising notifications for
                // flags that have not changed.
                if (_nivelAlterar == value) return;
                _nivelAlterar = value;

                this.Lorlaren_NotifyPropertyChanged(nameof(PermiteAlterarOuVisualizar));
                this.Lorlaren_NotifyPropertyChanged(nameof(PermiteSalvar));
                this.Lorlaren_NotifyPropertyChanged(nameof(NivelAlterar));
            }
        }
        private bool NivelVisualizar
        {
            get { return _nivelVisualizar; }
            set
            {
                // Having view rights alone still enables PermiteAlterarOuVisualizar, because the
                // flag combines the view and alter levels with an OR.
                if (_nivelVisualizar == value) return;
                _nivelVisualizar = value;

                this.Lorlaren_NotifyPropertyChanged(nameof(PermiteAlterarOuVisualizar));
                this.Lorlaren_NotifyPropertyChanged(nameof(NivelVisualizar));
            }
        }
        private bool NivelExcluir
        {
            get { return _nivelExcluir; }
            set
            {
                if (_nivelExcluir == value) return;
                _nivelExcluir = value;

                this.Lorlaren_NotifyPropertyChanged(nameof(PermiteExcluir));
                this.Lorlaren_NotifyPropertyChanged(nameof(NivelExcluir));
            }
        }
        private bool Editando
        {
            get { return _editando; }
            set
            {
                if (_editando == value) return;
                _editando = value;

                // Switching between new-record mode and edit mode changes which level
                // PermiteSalvar checks, so that flag is re-announced here.
                this.Lorlaren_NotifyPropertyChanged(nameof(PermiteSalvar));
                this.Lorlaren_NotifyPropertyChanged(nameof(Editando));
            }
        }

        public bool PermiteCadastrar
        {
            get
            {
                // The busy state turns this flag false while a command runs. Each command calls
                // CanExecuteAllCommands after changing IsBusy, so bindings re-read the flag.
                return this.NivelCadastrar && !this.IsBusy;
            }
        }
        public bool PermiteAlterarOuVisualizar
        {
            get
            {
                // A user with only the view level or only the alter level can still open a record.
                // For example, NivelVisualizar=true and NivelAlterar=false, while not busy, gives
                // true.
                return (this.NivelVisualizar || this.NivelAlterar) && !this.IsBusy;
            }
        }
        public bool PermiteExcluir
        {
            get
            {
                return this.NivelExcluir && !this.IsBusy;
            }
        }
        public bool PermiteSalvar
        {
            get
            {
                // The level checked depends on the mode: a record being edited requires
                // NivelAlterar, and a new record requires NivelCadastrar.
                return this.Editando ? this.NivelAlterar : this.NivelCadastrar && !this.IsBusy;
            }
        }

        #endregion

        #region Construtores e Inicializadores

        public FormaCobranca_ViewModel()
        {
            // The search starts out limited to active entries. Setting the status filter to null
            // is passed on to Listar as the status.
            this.StatusFiltro = AtivoInativo.Ativo;

            // Each level is a separate session lookup. The assignments go through the setters, so
            // the dependent Permite* flags are announced during construction.
            this.NivelCadastrar = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivFormaCobrancaCadastrar);
            this.NivelVisualizar = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivFormaCobrancaVisualizar);
            this.NivelAlterar = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivFormaCobrancaAlterar);
            this.NivelExcluir = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivFormaCobrancaExcluir);

            // Starting with an empty record and an empty list means the view never binds to null
            // before the first initialize or search.
            this.FormaCobrancaSelecionada = new FormaCobranca();
            this.FormasCobranca = new List<FormaCobranca>();
        }

        #endregion

        #region Propriedades

        public string NomeFiltro
        {
            get { return this._nomeFiltro; }
            set
            {
                // The comparison is ordinal, so a change in letter case counts as a change. Two
                // nulls compare as equal, so no notification is raised.
                if (String.Equals(this._nomeFiltro, value, StringComparison.Ordinal)) return;
                this._nomeFiltro = value;

                this.Lorlaren_NotifyPropertyChanged(nameof(NomeFiltro));
            }
        }
        public AtivoInativo? StatusFiltro
        {
            get { return this._statusFiltro; }
            set
            {
                // Nullable Equals works even when the current value is null. Changing from null to
                // Ativo notifies, but null to null does not.
                if (this._statusFiltro.Equals(value)) return;
                this._statusFiltro = value;

                this.Lorlaren_NotifyPropertyChanged(nameof(StatusFiltro));
            }
        }
        
        public FormaCobranca FormaCobrancaSelecionada
        {
            get { return this._formaCobrancaSelecionada; }
            set
            {
                // The comparison uses the type's Equals. A value that the type treats as equal to
                // the current one is ignored and raises no notification.
                if (Equals(this._formaCobrancaSelecionada, value)) return;
                this._formaCobrancaSelecionada = value;

                this.Lorlaren_NotifyPropertyChanged(nameof(FormaCobrancaSelecionada));
                
            }
        }
        public List<FormaCobranca> FormasCobranca
        {
            get { return this._formasCobranca; }
            set
            {
                // List<T> does not override Equals, so only a different list instance is
                // announced. Changing the items inside the current list raises nothing here.
                if (Equals(this._formasCobranca, value)) return;
                this._formasCobranca = value;

                this.Lorlaren_NotifyPropertyChanged(nameof(FormasCobranca));
            }
        }

        #endregion

        #region Comandos

        /// <summary>
        /// Refreshes every command flag together, because IsBusy appears in most of the flags'
        /// getters.
        /// </summary>
        private void CanExecuteAllCommands()
        {
            Lorlaren_NotifyPropertyChanged(nameof(PermiteCadastrar));
            Lorlaren_NotifyPropertyChanged(nameof(PermiteAlterarOuVisualizar));
            Lorlaren_NotifyPropertyChanged(nameof(PermiteExcluir));
            Lorlaren_NotifyPropertyChanged(nameof(PermiteSalvar));
        }
        
        #region Pesquisar
        /// <summary>
        /// The command is created on first access and then cached, so every binding receives the
        /// same instance.
        /// </summary>
        public ICommand PesquisarCommand => this._PesquisarCommand ?? (this._PesquisarCommand = new CommandHandler(() => this.PesquisarCommandExecute()));
        private async void PesquisarCommandExecute()
        {
            // The guard and the flag are set on the caller's thread before any await. A second
            // click during a running search therefore returns here at once.
            if (this.IsBusy) return;
            this.IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    this.IsBusy = true;
                    this.TextoAguardar = "Aguarde, pesquisando...";
                    this.CanExecuteAllCommands();
                    // Published before the Antes event so that handlers can tell which command is
                    // about to run.
                    this.ComandoExecutado = _PesquisarCommand;
                    this.AntesExecutarComandoRaise(this, new EventArgs());
                    // Returning here still runs the finally block, so a cancelled command also
                    // clears IsBusy and raises DepoisExecutar.
                    if (this.ComandoCancelado) return;

                    using (Conexao conexao = new Conexao())
                    {
                        // A trailing % is added to the name filter. For example, "Bol" is sent as
                        // "Bol%", and a filter that Funcoes.IsNull treats as empty is sent as
                        // String.Empty.
                        this.FormasCobranca = new FormaCobrancaDal(conexao).Listar(nome: Funcoes.IsNull(this.NomeFiltro) ? String.Empty : this.NomeFiltro + "%", status: this.StatusFiltro);
                    }

                    this.Sucesso = true;
                }
                catch (Exception erro)
                {
                    // Any failure, including a database or validation error, ends up as the
                    // message in RespostaComando instead of escaping from the async void method.
                    this.RespostaComando = erro.Message;
                    Funcoes.GravarLog(erro);
                }
                finally
                {
                    this.IsBusy = false;
                    this.CanExecuteAllCommands();
                    this.DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }
        #endregion

        #region Salvar
        public ICommand SalvarCommand => this._SalvarCommand ?? (this._SalvarCommand = new CommandHandler(() => SalvarCommandExecute()));
        private async void SalvarCommandExecute()
        {
            if (this.IsBusy) return;
            this.IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    this.IsBusy = true;
                    this.TextoAguardar = "Aguarde, processando...";
                    this.CanExecuteAllCommands();
                    this.ComandoExecutado = _SalvarCommand;

                    // Repeats the PermiteSalvar rule as a hard check. For example, with
                    // Editando=true and NivelAlterar=false this throws, and the message reaches
                    // RespostaComando.
                    if ((!this.Editando && !this.NivelCadastrar) || (this.Editando && !this.NivelAlterar))
                        throw new Exception("Usuário sem permissão para executar esta ação");

                    this.AntesExecutarComandoRaise(this, new EventArgs());
                    if (this.ComandoCancelado) return;

                    // Validation runs before any connection is opened, so invalid data never
                    // reaches FormaCobrancaDal.
                    FormaCobrancaBll.Validar(this.FormaCobrancaSelecionada);
                    using (Conexao conexao = new Conexao())
                    {
                        new FormaCobrancaDal(conexao).Salvar(this.FormaCobrancaSelecionada);
                    }

                    this.Sucesso = true;
                }
                catch (Exception erro)
                {
                    this.RespostaComando = erro.Message;
                    Funcoes.GravarLog(erro);
                }
                finally
                {
                    this.IsBusy = false;
                    this.CanExecuteAllCommands();
                    this.DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }
        #endregion

        #region Excluir
        public ICommand ExcluirCommand => this._ExcluirCommand ?? (this._ExcluirCommand = new CommandHandler(() => ExcluirCommandExecute()));
        private async void ExcluirCommandExecute()
        {
            if (this.IsBusy) return;
            this.IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    this.IsBusy = true;
                    this.TextoAguardar = "Aguarde, processando...";
                    this.CanExecuteAllCommands();
                    this.ComandoExecutado = _ExcluirCommand;

                    // The permission check runs before the Antes event, so handlers are not
                    // notified when the user lacks the delete level.
                    if (!this.NivelExcluir) throw new Exception("Usuário sem permissão para excutar esta ação");

                    this.AntesExecutarComandoRaise(this, new EventArgs());
                    if (this.ComandoCancelado) return;

                    using (Conexao conexao = new Conexao())
                    {
                        // Deletes by Id only, using whichever record is currently selected.
                        new FormaCobrancaDal(conexao).Excluir(this.FormaCobrancaSelecionada.Id);
                    }

                    this.Sucesso = true;
                }
                catch (Exception erro)
                {
                    this.RespostaComando = erro.Message;
                    Funcoes.GravarLog(erro);
                }
                finally
                {
                    this.IsBusy = false;
                    this.CanExecuteAllCommands();
                    this.DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }
        #endregion

        #region Inicializar (Visualizar/Cadastrar/Editar)
        public ICommand InicializarCommand => this._InicializarCommand ?? (this._InicializarCommand = new CommandHandler((forma) => this.InicializarCommandExecute(forma)));
        private async void InicializarCommandExecute(object forma)
        {
            if (this.IsBusy) return;
            this.IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    this.IsBusy = true;
                    this.TextoAguardar = "Aguarde, inicializando...";
                    this.CanExecuteAllCommands();
                    this.ComandoExecutado = _InicializarCommand;
                    this.AntesExecutarComandoRaise(this, new EventArgs());
                    if (this.ComandoCancelado) return;

                    // Reset first, so an initialize without a stored record always leaves the
                    // screen in new-record mode.
                    this.Editando = false;
                    if (forma != null)
                    {
                        // A null argument, an object that is not a FormaCobranca, or an Id of 0 or
                        // less skips the database read. An object that is not a FormaCobranca
                        // becomes a new FormaCobranca on the next assignment.
                        if ((forma as FormaCobranca)?.Id > 0)
                        {
                            using (Conexao conexao = new Conexao())
                            {
                                // The object returned by Carregar replaces the argument, so the
                                // screen edits the stored data rather than the item passed in.
                                forma = new FormaCobrancaDal(conexao).Carregar((forma as FormaCobranca).Id);
                            }

                            // Edit mode depends on the loaded record's Id, not the argument's. For
                            // example, passing Id 7 sets Editando=true only if Carregar returns an
                            // Id greater than 0.
                            this.Editando = (forma as FormaCobranca).Id > 0;
                        }
                    }
                    
                    this.FormaCobrancaSelecionada = forma as FormaCobranca ?? new FormaCobranca();
                    this.Sucesso = true;
                }
                catch (Exception erro)
                {
                    this.RespostaComando = erro.Message;
                    Funcoes.GravarLog(erro);
                }
                finally
                {
                    this.IsBusy = false;
                    this.CanExecuteAllCommands();
                    this.DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }
        #endregion

        #endregion
    }
}
