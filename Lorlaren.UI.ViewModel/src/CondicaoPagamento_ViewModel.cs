/*
 * Backs the payment-condition registration screen: it searches, loads, saves and deletes
 * CondicaoPagamento records through CondicaoPagamentoDal, each on its own Conexao. The four access
 * levels are read from the session once, in the constructor, and combined with IsBusy and Editando
 * into the Permite* flags the view binds to. Each command follows the same order: leave if IsBusy
 * is set, set IsBusy, run a background task, raise AntesExecutarComandoRaise, stop if
 * ComandoCancelado, do the work, and in finally clear IsBusy, refresh the flags and raise
 * DepoisExecutarComandoRaise. InicializarCommand sets Editando and CondicaoPagamentoSelecionada,
 * which SalvarCommand and ExcluirCommand then act on.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Lorlaren.Business;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Tools;

namespace Lorlaren.UI.ViewModel
{
    /// <summary>
    /// ViewModel que auxilia os comandos da tela de Cadastro de condições de pagamento.
    /// </summary>
    public class CondicaoPagamento_ViewModel : Base_ViewModel
    {

        #region Propriedades

        #region NivelCadastrar

        private bool _NivelCadastrar;
        /// <summary>
        /// Indica o nivel de acesso do usuário para cadastrar registros.
        /// </summary>
        private bool NivelCadastrar
        {
            get
            {
                return _NivelCadastrar;
            }
            set
            {
                // Returning on an unchanged value means repeated assignments raise no change
                // notifications for this property or for the Permite* properties that depend on
                // it.
                if (_NivelCadastrar == value)
                    return;
                _NivelCadastrar = value;
                // PermiteCadastrar and PermiteSalvar have no backing fields and are computed from
                // this level, so the view must be told to read them again whenever the level
                // changes.
                Lorlaren_NotifyPropertyChanged(nameof(PermiteCadastrar));
                Lorlaren_NotifyPropertyChanged(nameof(PermiteSalvar));
                Lorlaren_NotifyPropertyChanged(nameof(NivelCadastrar));
            }
        }

        #endregion NivelCadastrar

        #region NivelAlterar

        private bool _NivelAlterar;
        /// <summary>
        /// Indica o nivel de acesso do usuário para alterar registros.
        /// </summary>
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
                // PermiteAlterarOuVisualizar and PermiteSalvar both read this level.
                // PermiteCadastrar does not, so it is not notified here.
                Lorlaren_NotifyPropertyChanged(nameof(PermiteAlterarOuVisualizar));
                Lorlaren_NotifyPropertyChanged(nameof(PermiteSalvar));
                Lorlaren_NotifyPropertyChanged(nameof(NivelAlterar));
            }
        }
        #endregion NivelAlterar

        #region NivelVisualizar

        private bool _NivelVisualizar;
        /// <summary>
        /// Indica o nivel de acesso do usuário para visualizar registros.
        /// </summary>
        private bool NivelVisualizar
        {
            get
            {
                return _NivelVisualizar;
            }
            set
            {
                if (_NivelVisualizar == value)
                    return;
                _NivelVisualizar = value;
                // Only PermiteAlterarOuVisualizar reads this level. The save rule ignores the
                // visualize level.
                Lorlaren_NotifyPropertyChanged(nameof(PermiteAlterarOuVisualizar));
                Lorlaren_NotifyPropertyChanged(nameof(NivelVisualizar));
            }
        }
        #endregion NivelVisualizar

        #region NivelExcluir

        private bool _NivelExcluir;
        /// <summary>
        /// Indica o nivel de acesso do usuário para excluir registros.
        /// </summary>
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
                // PermiteExcluir is the only derived flag that reads the delete level.
                Lorlaren_NotifyPropertyChanged(nameof(PermiteExcluir));
                Lorlaren_NotifyPropertyChanged(nameof(NivelExcluir));
            }
        }
        #endregion NivelExcluir

        #region Editando

        private bool _Editando;
        /// <summary>
        /// Indica se o registro está sendo editado. (Caso esteja no modo de inclusão será false).
        /// </summary>
        private bool Editando
        {
            get
            {
                return _Editando;
            }
            set
            {
                if (_Editando == value)
                    return;
                _Editando = value;
                // Editando decides which level PermiteSalvar checks, so the flag is re-evaluated
                // whenever the screen switches between insert and edit mode.
                Lorlaren_NotifyPropertyChanged(nameof(PermiteSalvar));
                Lorlaren_NotifyPropertyChanged(nameof(Editando));
            }
        }
        #endregion Editando

        #region PermiteCadastrar
        /// <summary>
        /// Indica se o usuário está apto para executar requisições para cadastrar no banco de dados.
        /// </summary>
        public bool PermiteCadastrar
        {
            // Goes false while a command runs, even for a user who has the insert level.
            get { return NivelCadastrar && !IsBusy; }
        }
        #endregion PermiteCadastrar

        #region PermiteAlterarOuVisualizar

        /// <summary>
        /// Indica se o usuário está apto para executar requisições para alterar ou visualizar no banco de dados.
        /// </summary>
        public bool PermiteAlterarOuVisualizar
        {
            // Either level is enough. For example, a user with only the visualize level and no
            // command running gets true.
            get { return (NivelVisualizar || NivelAlterar) && !IsBusy; }
        }
        #endregion PermiteAlterarOuVisualizar

        #region PermiteExcluir
        /// <summary>
        /// Indica se o usuário está apto para executar requisições para excluir do banco de dados.
        /// </summary>
        public bool PermiteExcluir
        {
            get { return NivelExcluir && !IsBusy; }
        }
        #endregion PermiteExcluir

        #region PermiteSalvar
        /// <summary>
        /// Indica se o usuário está apto para executar requisições para salvar no banco de dados.
        /// </summary>
        public bool PermiteSalvar
        {
            // In insert mode (Editando false) the insert level and IsBusy decide. With
            // NivelCadastrar true and IsBusy false this gives true, and with IsBusy true it gives
            // false. In edit mode only NivelAlterar is checked.
            get { return (Editando && NivelAlterar) || ((!Editando) && NivelCadastrar && !IsBusy); }
        }
        #endregion PermiteSalvar

        #endregion Propriedades

        #region Construtores

        public CondicaoPagamento_ViewModel()
        {
            // The search starts limited to active records. A null status is also accepted and is
            // passed to Listar unchanged.
            StatusFiltro = AtivoInativo.Ativo;
            // The four levels are assigned only here, so a permission change in the session after
            // construction does not reach an existing instance.
            NivelCadastrar = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivCondicaoPagamentoCadastrar);
            NivelVisualizar = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivCondicaoPagamentoVisualizar);
            NivelAlterar = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivCondicaoPagamentoAlterar);
            NivelExcluir = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivCondicaoPagamentoExcluir);
            // Both start non-null, so bindings and commands that read them before the first search
            // or initialization get an empty record and an empty list.
            CondicaoPagamentoSelecionada = new CondicaoPagamento();
            CondicoesPagamento = new List<CondicaoPagamento>();
        }

        #endregion Construtores

        #region Campos


        #region NomeFiltro

        private string _NomeFiltro;
        public string NomeFiltro
        {
            get
            {
                return _NomeFiltro;
            }
            set
            {
                // Ordinal comparison is case-sensitive, so changing "pix" to "Pix" counts as a
                // change and raises the notification.
                if (string.Equals(_NomeFiltro, value, StringComparison.Ordinal))
                    return;
                _NomeFiltro = value;
                Lorlaren_NotifyPropertyChanged(nameof(NomeFiltro));
            }
        }
        #endregion NomeFiltro

        #region StatusFiltro

        private AtivoInativo? _StatusFiltro;
        public AtivoInativo? StatusFiltro
        {
            get
            {
                return _StatusFiltro;
            }
            set
            {
                if (_StatusFiltro == value)
                    return;
                _StatusFiltro = value;
                Lorlaren_NotifyPropertyChanged(nameof(StatusFiltro));
            }
        }
        #endregion StatusFiltro

        #region CondicaoPagamentoSelecionada

        private CondicaoPagamento _CondicaoPagamentoSelecionada;
        public CondicaoPagamento CondicaoPagamentoSelecionada
        {
            get
            {
                return _CondicaoPagamentoSelecionada;
            }
            set
            {
                if (Equals(_CondicaoPagamentoSelecionada, value))
                    return;
                _CondicaoPagamentoSelecionada = value;
                Lorlaren_NotifyPropertyChanged(nameof(CondicaoPagamentoSelecionada));
            }
        }
        #endregion CondicaoPagamentoSelecionada

        #region CondicoesPagamento

        private List<CondicaoPagamento> _CondicoesPagamento;
        public List<CondicaoPagamento> CondicoesPagamento
        {
            get
            {
                return _CondicoesPagamento;
            }
            set
            {
                // For a List, Equals compares references. Assigning a different list instance
                // notifies the view, but adding to or removing from the current list in place
                // raises nothing here.
                if (Equals(_CondicoesPagamento, value))
                    return;
                _CondicoesPagamento = value;
                Lorlaren_NotifyPropertyChanged(nameof(CondicoesPagamento));
            }
        }

        #endregion CondicoesPagamento

        private void CanExecuteAllCommands()
        {
            // Every Permite* getter reads IsBusy, so the commands call this after IsBusy changes
            // to make the view read all four flags again.
            Lorlaren_NotifyPropertyChanged(nameof(PermiteCadastrar));
            Lorlaren_NotifyPropertyChanged(nameof(PermiteAlterarOuVisualizar));
            Lorlaren_NotifyPropertyChanged(nameof(PermiteExcluir));
            Lorlaren_NotifyPropertyChanged(nameof(PermiteSalvar));
        }
        #endregion Campos

        #region PesquisarCommand

        private ICommand _PesquisarCommand;
        /// <summary>
        /// Comando usado para pesquisar as condições de pagamento no banco de dados.
        /// </summary>
        public ICommand PesquisarCommand
        {
            get
            {
                // The command is created on first read and cached, so every later read returns the
                // same instance. ComandoExecutado relies on this when it is compared against the
                // public command.
                return _PesquisarCommand ?? (_PesquisarCommand = new CommandHandler(() => PesquisarCommandExecute()));
            }
        }

        /// <summary>
        /// execução do PesquisarCommand
        /// </summary>
        private async void PesquisarCommandExecute()
        {
            // A second click while any command of this view model is running returns here without
            // doing anything.
            if (IsBusy)
                return;
            // Set before Task.Run so that the busy state is in place before control returns to the
            // caller at the await.
            IsBusy = true;
            // Everything below runs on a thread-pool thread, so the property setters raise their
            // notifications from that thread.
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, pesquisando...";
                    CanExecuteAllCommands();
                    // Set before the "before" event so that its handlers can see which command is
                    // about to run.
                    ComandoExecutado = PesquisarCommand;
                    AntesExecutarComandoRaise(this, new EventArgs());
                    // Returning inside try still runs finally, so a cancelled command still clears
                    // IsBusy and raises the "after" event, but Sucesso is not set on this path.
                    if (ComandoCancelado)
                        return;
                    using (Conexao conexao = new Conexao())
                    {
                        // A typed name is passed as a prefix pattern: "Boleto" is sent as
                        // "Boleto%". When IsNull reports the filter as null, an empty string is
                        // sent instead.
                        CondicoesPagamento = new CondicaoPagamentoDal(conexao).Listar(NomeFiltro.IsNull() ? string.Empty : NomeFiltro + "%", StatusFiltro);
                    }
                    Sucesso = true;
                }
                catch (Exception ex)
                {
                    // A failure is not rethrown. Its message goes into RespostaComando, it is
                    // logged through GravarLog, and finally still runs.
                    RespostaComando = ex.Message;
                    ex.GravarLog();
                }
                finally
                {
                    // Runs on success, failure and cancellation alike, so the screen always leaves
                    // the busy state and always receives the "after" event.
                    IsBusy = false;
                    CanExecuteAllCommands();
                    DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }


        #endregion PesquisarCommand

        #region SalvarCommand

        private ICommand _SalvarCommand;
        /// <summary>
        /// Comando usado para salvar a condição de pagamento no banco de dados.
        /// </summary>
        public ICommand SalvarCommand
        {
            get
            {
                return _SalvarCommand ?? (_SalvarCommand = new CommandHandler(() => SalvarCommandExecute()));
            }
        }

        /// <summary>
        /// execução do SalvarCommand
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
                    IsBusy = true;
                    TextoAguardar = "Aguarde, processando...";
                    CanExecuteAllCommands();
                    ComandoExecutado = _SalvarCommand;
                    // && binds tighter than ||, so this throws when editing without the alter
                    // level or inserting without the insert level. For example, Editando true and
                    // NivelAlterar false throws, even when NivelCadastrar is true.
                    if (Editando && (!NivelAlterar) || (!Editando) && (!NivelCadastrar))
                        throw new Exception("Usuário sem permissão para executar esta ação");
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado)
                        return;

                    // Validation runs before any connection is opened. If Validar throws, Salvar
                    // is never reached and the message ends up in RespostaComando.
                    CondicaoPagamentoBll.Validar(CondicaoPagamentoSelecionada);
                    using (Conexao conexao = new Conexao())
                    {
                        new CondicaoPagamentoDal(conexao).Salvar(CondicaoPagamentoSelecionada);
                    }
                    Sucesso = true;
                }
                catch (Exception ex)
                {
                    RespostaComando = ex.Message;
                    ex.GravarLog();
                }
                finally
                {
                    IsBusy = false;
                    CanExecuteAllCommands();
                    DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }
        #endregion SalvarCommand

        #region ExcluirCommand

        private ICommand _ExcluirCommand;
        /// <summary>
        /// Comando usado para excluir a condição de pagamento do banco de dados.
        /// </summary>
        public ICommand ExcluirCommand
        {
            get
            {
                return _ExcluirCommand ?? (_ExcluirCommand = new CommandHandler(() => ExcluirCommandExecute()));
            }
        }

        /// <summary>
        /// execução do ExcluirCommand
        /// </summary>
        private async void ExcluirCommandExecute()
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
                    ComandoExecutado = _ExcluirCommand;
                    // The permission check comes before the "before" event, so a user without the
                    // delete level gets the message in RespostaComando and the event is never
                    // raised.
                    if (!NivelExcluir)
                        throw new Exception("Usuário sem permissão para executar esta ação");
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado)
                        return;
                    
                    using (Conexao conexao = new Conexao())
                    {
                        // Only the Id of the selected record is sent. The selected object itself
                        // is left unchanged after the delete.
                        new CondicaoPagamentoDal(conexao).Excluir(CondicaoPagamentoSelecionada.Id);
                    }
                    Sucesso = true;
                }
                catch (Exception ex)
                {
                    RespostaComando = ex.Message;
                    ex.GravarLog();
                }
                finally
                {
                    IsBusy = false;
                    CanExecuteAllCommands();
                    DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }
        #endregion ExcluirCommand

        #region InicializarCommand

        private ICommand _InicializarCommand;
        /// <summary>
        /// Comando usado para carregar a condição de pagamento a ser editada ou iniciar uma nova.
        /// </summary>
        public ICommand InicializarCommand
        {
            get
            {
                return _InicializarCommand ?? (_InicializarCommand = new CommandHandler(condicao => InicializarCommandExecute(condicao)));
            }
        }

        /// <summary>
        /// execução do InicializarCommand
        /// </summary>
        private async void InicializarCommandExecute(object condicao)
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

                    // A non-null argument means "edit this record", and only its Id is used to
                    // reload a fresh copy from the database. A null argument starts a new record.
                    if (condicao != null)
                    {
                        using (Conexao conn = new Conexao())
                        {
                            // If the argument is not a CondicaoPagamento, the as-cast yields null
                            // and reading Id throws. That exception is handled by the catch below.
                            condicao = new CondicaoPagamentoDal(conn).Carregar((condicao as CondicaoPagamento).Id);
                        }
                        // Edit mode is on only when a record is passed. A loaded Id above zero
                        // counts as an existing record.
                        Editando = (condicao as CondicaoPagamento).Id > 0;
                    }
                    else
                    {
                        Editando = false;
                    }

                    // "as" binds tighter than "??", so a null argument, or a value that is not a
                    // CondicaoPagamento, leaves a new empty record selected.
                    CondicaoPagamentoSelecionada = condicao as CondicaoPagamento ?? new CondicaoPagamento();
                    Sucesso = true;
                }
                catch (Exception ex)
                {
                    RespostaComando = ex.Message;
                    ex.GravarLog();
                }
                finally
                {
                    IsBusy = false;
                    CanExecuteAllCommands();
                    DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }
        #endregion InicializarCommand

    }
}
