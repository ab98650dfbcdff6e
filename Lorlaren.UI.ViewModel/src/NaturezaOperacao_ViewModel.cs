/*
 * Backs a screen for searching, creating, editing and deleting NaturezaOperacao records, within
 * the access rights the current session grants. The constructor reads four rights once, and the
 * bound Permite* flags combine them with IsBusy and the Editando mode. Each command runs the same
 * way: it returns at once if a command is already busy, then does its work on a background task
 * between the base class's before and after events, where a handler may cancel. Inicializar must
 * run before Salvar, because it sets NaturezaSelecionada and Editando, which decide whether saving
 * needs the "alter" right or the "register" right.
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
    public class NaturezaOperacao_ViewModel : Base_ViewModel
    {
        /// <summary>
        /// These four flags hold the session's rights. In this class only the constructor assigns
        /// them, so they stay the same for the life of the view model.
        /// </summary>
        private bool _NivelCadastrar;
        private bool _NivelAlterar;
        private bool _NivelVisualizar;
        private bool _NivelExcluir;
        /// <summary>
        /// True only after Inicializar has loaded a record whose Id is greater than 0. It decides
        /// which right PermiteSalvar and SalvarCommandExecute check.
        /// </summary>
        private bool _Editando;
        /// <summary>
        /// Starts as null and is passed unchanged to Listar as the entry/exit filter.
        /// </summary>
        private EntradaSaida? _EntradaSaidaBusca;
        private string _NomeBusca;
        private NaturezaOperacao _NaturezaSelecionada;
        private List<NaturezaOperacao> _Naturezas;

        public NaturezaOperacao_ViewModel()
        {
            // The rights are read from Sessao.Current here, one time only. Rights changed later in
            // the session are not picked up by an open view model.
            NivelCadastrar = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivNaturezaOperacaoCadastrar);
            NivelVisualizar = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivNaturezaOperacaoVisualizar);
            NivelAlterar = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivNaturezaOperacaoAlterar);
            NivelExcluir = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivNaturezaOperacaoExcluir);

            // Starting values give the bindings an empty search, a blank record and an empty list,
            // so none of them sees null before the first search or Inicializar.
            EntradaSaidaBusca = null;
            NomeBusca = string.Empty;
            NaturezaSelecionada = new NaturezaOperacao();
            Naturezas = new List<NaturezaOperacao>();
        }
        #region "Propriedades"
        /// <summary>
        /// The Permite* properties are computed getters with no backing field, so the setter for
        /// each right also raises change events for the flags built from it.
        /// </summary>
        private bool NivelCadastrar
        {
            get { return this._NivelCadastrar; }
            set
            {
                if (this._NivelCadastrar != value)
                {
                    this._NivelCadastrar = value;
                    Lorlaren_NotifyPropertyChanged(nameof(PermiteCadastrar));
                    Lorlaren_NotifyPropertyChanged(nameof(PermiteSalvar));
                    Lorlaren_NotifyPropertyChanged(nameof(NivelCadastrar));
                }
            }
        }
        private bool NivelAlterar
        {
            get { return this._NivelAlterar; }
            set
            {
                if (this._NivelAlterar != value)
                {
                    this._NivelAlterar = value;
                    Lorlaren_NotifyPropertyChanged(nameof(PermiteAlterarOuVisualizar));
                    Lorlaren_NotifyPropertyChanged(nameof(PermiteSalvar));
                    Lorlaren_NotifyPropertyChanged(nameof(NivelAlterar));
                }
            }
        }
        private bool NivelVisualizar
        {
            get { return this._NivelVisualizar; }
            set
            {
                if (this._NivelVisualizar != value)
                {
                    this._NivelVisualizar = value;
                    Lorlaren_NotifyPropertyChanged(nameof(PermiteAlterarOuVisualizar));
                    Lorlaren_NotifyPropertyChanged(nameof(NivelVisualizar));
                }
            }
        }
        private bool NivelExcluir
        {
            get { return this._NivelExcluir; }
            set
            {
                if (this._NivelExcluir != value)
                {
                    this._NivelExcluir = value;
                    Lorlaren_NotifyPropertyChanged(nameof(PermiteExcluir));
                    Lorlaren_NotifyPropertyChanged(nameof(NivelExcluir));
                }
            }
        }
        /// <summary>
        /// Switching between edit and new mode changes the right PermiteSalvar depends on, so it is
        /// raised here too.
        /// </summary>
        private bool Editando
        {
            get { return this._Editando; }
            set
            {
                if (this._Editando != value)
                {
                    this._Editando = value;
                    Lorlaren_NotifyPropertyChanged(nameof(PermiteSalvar));
                    Lorlaren_NotifyPropertyChanged(nameof(Editando));
                }
            }
        }
        /// <summary>
        /// Each action is enabled only when the right is granted and no command is running.
        /// </summary>
        public bool PermiteCadastrar { get { return NivelCadastrar && !IsBusy; } }
        public bool PermiteAlterarOuVisualizar { get { return (NivelVisualizar || NivelAlterar) && !IsBusy; } }
        public bool PermiteExcluir { get { return NivelExcluir && !IsBusy; } }
        /// <summary>
        /// In edit mode only NivelAlterar counts, and IsBusy is not checked. For example,
        /// Editando=true with NivelAlterar=true gives true even while busy. In new mode the result
        /// needs NivelCadastrar and IsBusy=false.
        /// </summary>
        public bool PermiteSalvar { get { return (Editando && NivelAlterar) || (!Editando && NivelCadastrar && !IsBusy); } }
        public EntradaSaida? EntradaSaidaBusca
        {
            get { return _EntradaSaidaBusca; }
            set
            {
                if (_EntradaSaidaBusca != value)
                {
                    _EntradaSaidaBusca = value;
                    Lorlaren_NotifyPropertyChanged(nameof(EntradaSaidaBusca));
                }
            }
        }
        public string NomeBusca
        {
            get { return _NomeBusca; }
            set
            {
                if (_NomeBusca != value)
                {
                    _NomeBusca = value;
                    Lorlaren_NotifyPropertyChanged(nameof(NomeBusca));
                }
            }
        }
        public NaturezaOperacao NaturezaSelecionada
        {
            get { return _NaturezaSelecionada; }
            set
            {
                if (!Equals(_NaturezaSelecionada, value))
                {
                    _NaturezaSelecionada = value;
                    Lorlaren_NotifyPropertyChanged(nameof(NaturezaSelecionada));
                }
            }
        }
        /// <summary>
        /// The list is swapped as a whole, never changed in place. The setter compares references,
        /// so assigning a new list always raises a change.
        /// </summary>
        public List<NaturezaOperacao> Naturezas
        {
            get { return _Naturezas; }
            set
            {
                if (_Naturezas != value)
                {
                    _Naturezas = value;
                    Lorlaren_NotifyPropertyChanged(nameof(Naturezas));
                }
            }
        }
        #endregion
        #region "Comandos"
        /// <summary>
        /// Re-raises the computed flags because they depend on IsBusy, which is changed at the
        /// start and end of every command.
        /// </summary>
        private void CanExecuteAllCommands()
        {
            Lorlaren_NotifyPropertyChanged(nameof(this.PermiteCadastrar));
            Lorlaren_NotifyPropertyChanged(nameof(this.PermiteAlterarOuVisualizar));
            Lorlaren_NotifyPropertyChanged(nameof(this.PermiteExcluir));
            Lorlaren_NotifyPropertyChanged(nameof(this.PermiteSalvar));
        }
        #region "Pesquisar"
        ICommand _PesquisarCommand;
        /// <summary>
        /// The handler is created on first access and then cached, so bindings always get the same
        /// instance.
        /// </summary>
        public ICommand PesquisarCommand
        {
            get
            {
                return this._PesquisarCommand ?? (this._PesquisarCommand = new CommandHandler(() => this.PesquisarCommandExecute()));
            }
        }
        /// <summary>
        /// Reloads Naturezas using the current filters. async void lets CommandHandler call it as
        /// fire-and-forget, so errors reach the UI only through RespostaComando.
        /// </summary>
        private async void PesquisarCommandExecute()
        {
            // A second call while any command is running returns at once instead of queueing.
            if (IsBusy)
                return;

            // Set before Task.Run, so a call that arrives before the task starts still sees the
            // flag and returns.
            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    this.IsBusy = true;
                    this.ComandoExecutado = this.PesquisarCommand;
                    this.TextoAguardar = "Aguarde, pesquisando...";
                    this.CanExecuteAllCommands();

                    // A handler of this event may set ComandoCancelado. The return that follows
                    // still runs the finally block, so IsBusy is reset and the after event fires
                    // even when the command is cancelled.
                    this.AntesExecutarComandoRaise(this, new EventArgs());
                    if (this.ComandoCancelado)
                        return;

                    using (Conexao cn = new Conexao())
                    {
                        // The typed name gets a trailing '%': "Ven" becomes "Ven%". When IsNull()
                        // reports the name as null, an empty string is passed instead.
                        Naturezas = new NaturezaOperacaoDal(cn).Listar(EntradaSaidaBusca, NomeBusca.IsNull() ? string.Empty : NomeBusca + "%");
                    }
                    // Set only when the whole block finished. An error leaves it unset and puts
                    // the message in RespostaComando.
                    this.Sucesso = true;
                }
                catch (Exception erro)
                {
                    // The message is stored for the view to show, and the exception is logged
                    // rather than rethrown.
                    this.RespostaComando = erro.Message;
                    erro.GravarLog();
                }
                finally
                {
                    // Runs on success, error and cancellation alike, so the screen is never left
                    // in the busy state.
                    this.IsBusy = false;
                    this.CanExecuteAllCommands();
                    this.DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }
        #endregion "Pesquisar"
        #region "Salvar"        
        ICommand _SalvarCommand;
        public ICommand SalvarCommand
        {
            get
            {
                return this._SalvarCommand ?? (this._SalvarCommand = new CommandHandler(() => this.SalvarCommandExecute()));
            }
        }
        /// <summary>
        /// Saves NaturezaSelecionada after checking the right for the current mode and running the
        /// business validation.
        /// </summary>
        private async void SalvarCommandExecute()
        {
            if (IsBusy)
                return;

            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    this.IsBusy = true;
                    this.TextoAguardar = "Aguarde, processando...";
                    this.CanExecuteAllCommands();
                    this.ComandoExecutado = this._SalvarCommand;

                    // The rights are checked again here because the command can be invoked even
                    // when PermiteSalvar is false. A denial is thrown before the before event and
                    // ends up in RespostaComando.
                    if ((Editando && !NivelAlterar) || (!Editando && !NivelCadastrar))
                        throw new Exception("Usuário sem permissão para excutar esta ação");

                    this.AntesExecutarComandoRaise(this, new EventArgs());
                    if (this.ComandoCancelado)
                        return;

                    // Validation runs before any connection is opened. If it throws, nothing is
                    // saved.
                    NaturezaOperacaoBll.Validar(NaturezaSelecionada);

                    using (Conexao cn = new Conexao())
                        new NaturezaOperacaoDal(cn).Salvar(NaturezaSelecionada);

                    this.Sucesso = true;
                }
                catch (Exception erro)
                {
                    this.RespostaComando = erro.Message;
                    erro.GravarLog();
                }
                finally
                {
                    this.IsBusy = false;
                    this.CanExecuteAllCommands();
                    this.DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }
        #endregion "Salvar"
        #region "Excluir"        
        ICommand _ExcluirCommand;
        public ICommand ExcluirCommand
        {
            get
            {
                return this._ExcluirCommand ?? (this._ExcluirCommand = new CommandHandler(() => this.ExcluirCommandExecute()));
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
                    this.ComandoExecutado = this._ExcluirCommand;
                    this.IsBusy = true;
                    this.TextoAguardar = "Aguarde, processando...";
                    this.CanExecuteAllCommands();

                    // Checked before the before event, so handlers are not notified of a denied
                    // delete.
                    if (!NivelExcluir)
                        throw new Exception("Usuário sem permissão para excutar esta ação");

                    this.AntesExecutarComandoRaise(this, new EventArgs());
                    if (this.ComandoCancelado)
                        return;

                    // Deletes by NaturezaSelecionada.Id only, so the caller must have set the
                    // selection first.
                    using (Conexao cn = new Conexao())
                        new NaturezaOperacaoDal(cn).Excluir(NaturezaSelecionada.Id);

                    this.Sucesso = true;
                }
                catch (Exception erro)
                {
                    this.RespostaComando = erro.Message;
                    erro.GravarLog();
                }
                finally
                {
                    this.IsBusy = false;
                    this.CanExecuteAllCommands();
                    this.DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }
        #endregion "Excluir"
        #region "Inicializar"        
        ICommand _InicializarCommand;
        public ICommand InicializarCommand
        {
            get
            {
                return this._InicializarCommand ?? (this._InicializarCommand = new CommandHandler((natureza) => this.InicializarCommandExecute(natureza)));
            }
        }
        /// <summary>
        /// Prepares NaturezaSelecionada for editing. A non-null argument is reloaded from the
        /// database by its Id, and a null argument gives a new blank record.
        /// </summary>
        private async void InicializarCommandExecute(object natureza)
        {
            if (IsBusy)
                return;

            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    this.IsBusy = true;
                    this.TextoAguardar = "Aguarde, inicializando...";
                    this.CanExecuteAllCommands();
                    this.ComandoExecutado = this._InicializarCommand;

                    this.AntesExecutarComandoRaise(this, new EventArgs());
                    if (this.ComandoCancelado)
                        return;

                    // The record is fetched again rather than using the passed object directly, so
                    // the editor starts from the stored values, not from the list row.
                    if (natureza != null)
                    {
                        using (Conexao cn = new Conexao())
                            natureza = new NaturezaOperacaoDal(cn).Carregar((natureza as NaturezaOperacao).Id);

                        // A reloaded record with Id 0 or less counts as new, so saving it will
                        // need the register right.
                        Editando = (natureza as NaturezaOperacao).Id > 0;
                    }
                    else
                        Editando = false;

                    // Falls back to a fresh NaturezaOperacao when no record is left after the
                    // steps above.
                    NaturezaSelecionada = natureza as NaturezaOperacao ?? new NaturezaOperacao();

                    this.Sucesso = true;
                }
                catch (Exception erro)
                {
                    this.RespostaComando = erro.Message;
                    erro.GravarLog();
                }
                finally
                {
                    this.IsBusy = false;
                    this.CanExecuteAllCommands();
                    this.DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }
        #endregion "Inicializar"
        #endregion "Comandos"
    }
}
