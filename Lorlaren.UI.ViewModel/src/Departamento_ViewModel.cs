/*
 * Drives a department maintenance screen: it holds the search text, the department list and the
 * selected department, and it exposes search, save, delete and initialize commands. Each command
 * runs on a background task, sets IsBusy, announces the start and end through the before and after
 * events, and reports failures through RespostaComando instead of throwing. The Permite properties
 * combine permissions, which are read once in the constructor, with IsBusy and the editing mode.
 * The UI uses them to enable or disable actions.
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
    public class Departamento_ViewModel 
        : Base_ViewModel
    {
        #region Private's
        /// <summary>
        /// Each Nivel setter re-announces the Permite properties computed from it, so bound
        /// controls refresh their enabled state when the permission changes.
        /// </summary>
        private bool NivelCadastrar
        {
            get => _NivelCadastrar;
            set
            {
                if (_NivelCadastrar == value)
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
            get => _NivelAlterar;
            set
            {
                if (_NivelAlterar == value)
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
            get => _NivelVisualizar;
            set
            {
                if (_NivelVisualizar == value)
                    return;
                _NivelVisualizar = value;
                Lorlaren_NotifyPropertyChanged("PermiteAlterarOuVisualizar");
                Lorlaren_NotifyPropertyChanged("NivelVisualizar");
            }
        }
        private bool _NivelVisualizar;

        private bool NivelExcluir
        {
            get => _NivelExcluir;
            set
            {
                if (_NivelExcluir == value)
                    return;
                _NivelExcluir = value;
                Lorlaren_NotifyPropertyChanged("PermiteExcluir");
                Lorlaren_NotifyPropertyChanged("NivelExcluir");
            }
        }
        private bool _NivelExcluir;

        /// <summary>
        /// True when InicializarCommand loaded a record with a positive Id. It switches
        /// PermiteSalvar and the save permission check between the alter and create permissions.
        /// </summary>
        private bool Editando
        {
            get => _Editando;
            set
            {
                if (_Editando == value)
                    return;
                _Editando = value;
                Lorlaren_NotifyPropertyChanged("PermiteSalvar");
                Lorlaren_NotifyPropertyChanged("Editando");
            }
        }
        private bool _Editando;
        #endregion

        /// <summary>
        /// None of the Permite properties has a setter. A change in IsBusy reaches the UI only
        /// through CanExecuteAllCommands, which raises their notifications.
        /// </summary>
        public bool PermiteCadastrar => NivelCadastrar && !IsBusy;

        public bool PermiteAlterarOuVisualizar => (NivelVisualizar || NivelAlterar) && !IsBusy;

        public bool PermiteExcluir => NivelExcluir && !IsBusy;

        /// <summary>
        /// Example: when editing with NivelAlterar false and NivelCadastrar true, saving is not
        /// allowed. When creating, only NivelCadastrar counts.
        /// </summary>
        public bool PermiteSalvar => (Editando ? NivelAlterar : NivelCadastrar) && !IsBusy;

        public Departamento_ViewModel()
            : base()
        {
            // The permissions are read from the current session only here. Nothing else in this
            // class assigns them, so later session changes do not reach an existing instance.
            NivelCadastrar = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivDepartamentoCadastrar);
            NivelVisualizar = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivDepartamentoVisualizar);
            NivelAlterar = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivDepartamentoAlterar);
            NivelExcluir = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivDepartamentoExcluir);
            // Starting with an empty search text, a blank department and an empty list means the
            // bindings never see null on a fresh view model.
            ParametroBusca = string.Empty;
            DepartamentoSelecionado = new Departamento();
            Departamentos = new List<Departamento>();
        }

        #region Campos
        public string ParametroBusca
        {
            get => _ParametroBusca;
            set
            {
                // An ordinal comparison means a change only in letter case still counts as a new
                // value and raises a notification.
                if (string.Equals(_ParametroBusca, value, StringComparison.Ordinal))
                    return;
                _ParametroBusca = value;
                Lorlaren_NotifyPropertyChanged("ParametroBusca");
            }
        }
        private string _ParametroBusca;

        public Departamento DepartamentoSelecionado
        {
            get => _DepartamentoSelecionado;
            set
            {
                // The reference or Equals check skips notifications when the same object is
                // assigned again.
                if (Equals(_DepartamentoSelecionado, value))
                    return;
                _DepartamentoSelecionado = value;
                Lorlaren_NotifyPropertyChanged("DepartamentoSelecionado");
            }
        }
        private Departamento _DepartamentoSelecionado;

        public List<Departamento> Departamentos
        {
            get => _Departamentos;
            set
            {
                // Assigning a new list instance raises the notification. Changing items inside the
                // current list does not, which is why the search replaces the whole list.
                if (Equals(_Departamentos, value))
                    return;
                _Departamentos = value;
                Lorlaren_NotifyPropertyChanged("Departamentos");
            }
        }
        private List<Departamento> _Departamentos;

        #endregion

        /// <summary>
        /// Called after every IsBusy change inside the commands so the computed Permite flags are
        /// re-read by the UI.
        /// </summary>
        private void CanExecuteAllCommands()
        {
            //Para alterar novamente a condição de execução do comando, deve-se avisar, é uma propriedade somente leitura
            Lorlaren_NotifyPropertyChanged("PermiteCadastrar");
            Lorlaren_NotifyPropertyChanged("PermiteAlterarOuVisualizar");
            Lorlaren_NotifyPropertyChanged("PermiteExcluir");
            Lorlaren_NotifyPropertyChanged("PermiteSalvar");
        }

        #region Comandos

        #region PesquisarCommand
        private ICommand _PesquisarCommand;
        public ICommand PesquisarCommand
        {
            get
            {
                // The command is created on first access and cached, so every binding gets the
                // same instance.
                return _PesquisarCommand ?? (_PesquisarCommand = new CommandHandler(() =>
                      {
                          PesquisarCommandExecute();
                      }));
            }
        }

        /// <summary>
        /// Async void, so any exception escaping the task would not be observed. The try/catch
        /// inside the task turns every failure into RespostaComando plus a log entry.
        /// </summary>
        private async void PesquisarCommandExecute()
        {
            if (IsBusy)
                return;
            // IsBusy is set before the task starts, so a second trigger arriving before the task
            // runs returns at the check above.
            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    // ComandoExecutado is set before the before event fires, so handlers can tell
                    // which command is starting.
                    ComandoExecutado = PesquisarCommand;
                    TextoAguardar = "Aguarde, pesquisando...";
                    CanExecuteAllCommands();
                    AntesExecutarComandoRaise(this, new EventArgs());
                    // A before-event handler can set ComandoCancelado to stop the command. The
                    // finally block still clears IsBusy and raises the after event.
                    if (ComandoCancelado)
                        return;
                    //---Estrutura do Método---
                    using (Conexao cnn = new Conexao())
                    {
                        // A blank search text, as judged by Funcoes.IsNull, is passed as an empty
                        // string. Otherwise a trailing % is appended, so "Fin" becomes "Fin%".
                        Departamentos = new DepartamentoDal(cnn).Listar(Funcoes.IsNull(ParametroBusca) ? string.Empty : ParametroBusca + "%");
                    }
                    //-------------------------
                    Sucesso = true;
                }
                catch (Exception ex)
                {
                    // Only the exception message reaches the UI. The full exception goes to the
                    // log.
                    RespostaComando = ex.Message;
                    Funcoes.GravarLog(ex);
                }
                finally
                {
                    // This block runs on success, on failure and on cancellation, so the screen is
                    // always unlocked and the after event always fires.
                    IsBusy = false;
                    CanExecuteAllCommands();
                    DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }

        #endregion

        #region SalvarCommand
        private ICommand _SalvarCommand;
        public ICommand SalvarCommand
        {
            get
            {
                return _SalvarCommand ?? (_SalvarCommand = new CommandHandler(() =>
                      {
                          SalvarCommandExecute();
                      }));
            }
        }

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
                    ComandoExecutado = SalvarCommand;
                    // Example: when Editando is true, only NivelAlterar matters. The check runs
                    // before the before event, so a denied save never notifies handlers that it is
                    // starting.
                    if ((Editando && !NivelAlterar) || (!Editando && !NivelCadastrar))
                        throw new Exception("Usuário sem permissão para excutar esta ação");
                    // Handlers may still cancel after the permission check has passed.
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado)
                        return;
                    //---Validar campos---
                    DepartamentoBll.Validar(DepartamentoSelecionado);
                    //---Salvar registro---
                    using (Conexao cnn = new Conexao())
                    {
                        // The save uses the same object the screen is bound to.
                        new DepartamentoDal(cnn).Salvar(DepartamentoSelecionado);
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
        private ICommand _ExcluirCommand;
        public ICommand ExcluirCommand
        {
            get
            {
                return _ExcluirCommand ?? (_ExcluirCommand = new CommandHandler(() =>
                      {
                          ExcluirCommandExecute();
                      }));
            }
        }

        private async void ExcluirCommandExecute()
        {
            if (IsBusy)
                return;
            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    //---Preenche propriedas de controle---
                    ComandoExecutado = ExcluirCommand;
                    IsBusy = true;
                    TextoAguardar = "Aguarde, processando...";
                    CanExecuteAllCommands();
                    //---Verifica se o usuário tem permissão---
                    if (!NivelExcluir)
                        throw new Exception("Usuário sem permissão para excutar esta ação");
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado)
                        return;
                    //---Estrutura do Método---
                    using (Conexao cnn = new Conexao())
                    {
                        // Only the Id of the selected department is sent. The selected object and
                        // the Departamentos list are left as they were.
                        new DepartamentoDal(cnn).Excluir(DepartamentoSelecionado.Id);
                    }
                    //-------------------------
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
        private ICommand _InicializarCommand;
        public ICommand InicializarCommand
        {
            get
            {
                // Unlike the other commands, this handler receives the command parameter, which is
                // the department to open or null for a new record.
                return _InicializarCommand ?? (_InicializarCommand = new CommandHandler((departamento) =>
                      {
                          InicializarCommandExecute(departamento);
                      }));
            }
        }

        /// <summary>
        /// With a department argument, the stored record is reloaded by Id and Editando follows the
        /// loaded Id: an Id of 7 gives edit mode, and an Id of 0 gives create mode.
        /// </summary>
        private async void InicializarCommandExecute(object departamento)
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
                    ComandoExecutado = InicializarCommand;
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado)
                        return;
                    //---Estrutura do Método---
                    if (departamento != null)
                    {
                        //---Abre uma nova conexão para carregar o registro---
                        using (Conexao cnn = new Conexao())
                        {
                            // The parameter is replaced by the freshly loaded record, so the
                            // screen shows stored data rather than the object passed in. If the
                            // argument is not a Departamento, the cast yields null and the Id
                            // access throws into the catch.
                            departamento = new DepartamentoDal(cnn).Carregar((departamento as Departamento).Id);
                        }
                        //---Determina modo de edição---
                        Editando = (departamento as Departamento).Id > 0;
                    }
                    else
                        Editando = false;
                    // A null result falls back to a blank Departamento, keeping
                    // DepartamentoSelecionado non-null for the bindings.
                    DepartamentoSelecionado = departamento as Departamento ?? new Departamento();
                    Sucesso = true;
                }
                catch (Exception ex)
                {
                    RespostaComando = ex.Message;
                    Funcoes.GravarLog(ex);
                }
                finally
                {
                    // CanExecuteAllCommands runs after Editando and IsBusy are set, so
                    // PermiteSalvar is re-read with the final mode.
                    IsBusy = false;
                    CanExecuteAllCommands();
                    DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }

        #endregion

        #endregion
    }
}
