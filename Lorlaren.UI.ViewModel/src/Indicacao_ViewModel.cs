/*
 * A view model for a screen that lists, edits, saves and deletes Indicacao records, with each
 * action gated by the session's access levels. Four commands (search, save, delete and initialize)
 * run their work on a background task. Each one guards on IsBusy, raises the before-command event
 * (which may cancel), calls IndicacaoDal over a new Conexao, records failures in RespostaComando
 * and the log, and always raises the after-command event. The private Nivel flags and Editando
 * feed the public Permite properties that the view binds to. CanExecuteAllCommands re-announces
 * those properties whenever the busy state changes.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Lorlaren.Business;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Tools;

namespace Lorlaren.UI.ViewModel
{
    /// <summary>
    /// Builds on Base_ViewModel, which supplies IsBusy, TextoAguardar, Sucesso, RespostaComando,
    /// ComandoExecutado, ComandoCancelado and the before and after events used by every command
    /// here.
    /// </summary>
    public class Indicacao_ViewModel : Base_ViewModel
    {
        /// <summary>
        /// Access flags are private and set once in the constructor. Each setter also announces the
        /// Permite properties derived from it, so bindings refresh when a flag changes.
        /// </summary>
        private bool NivelCadastrar
        {
            get => _NivelCadastrar;
            set
            {
                if (_NivelCadastrar == value) return;
                _NivelCadastrar = value;
                Lorlaren_NotifyPropertyChanged(nameof(PermiteCadastrar));
                Lorlaren_NotifyPropertyChanged(nameof(PermiteSalvar));
                Lorlaren_NotifyPropertyChanged(nameof(NivelCadastrar));
            }
        }

        private bool NivelAlterar
        {
            get => _NivelAlterar;
            set
            {
                if (_NivelAlterar == value) return;
                _NivelAlterar = value;
                Lorlaren_NotifyPropertyChanged(nameof(PermiteAlterarOuVisualizar));
                Lorlaren_NotifyPropertyChanged(nameof(PermiteSalvar));
                Lorlaren_NotifyPropertyChanged(nameof(NivelAlterar));
            }
        }

        private bool NivelVisualizar
        {
            get => _NivelVisualizar;
            set
            {
                if (_NivelVisualizar == value) return;
                _NivelVisualizar = value;
                Lorlaren_NotifyPropertyChanged(nameof(PermiteAlterarOuVisualizar));
                Lorlaren_NotifyPropertyChanged(nameof(NivelVisualizar));
            }
        }

        private bool NivelExcluir
        {
            get => _NivelExcluir;
            set
            {
                if (_NivelExcluir == value) return;
                _NivelExcluir = value;
                Lorlaren_NotifyPropertyChanged(nameof(PermiteExcluir));
                Lorlaren_NotifyPropertyChanged(nameof(NivelExcluir));
            }
        }

        /// <summary>
        /// Editando selects which permission governs saving: alter when an existing record is
        /// loaded, register when the record is new. It is set by InicializarCommandExecute.
        /// </summary>
        private bool Editando
        {
            get => _Editando;
            set
            {
                if (_Editando == value) return;
                _Editando = value;
                Lorlaren_NotifyPropertyChanged(nameof(PermiteSalvar));
                Lorlaren_NotifyPropertyChanged(nameof(Editando));
            }
        }

        /// <summary>
        /// Each Permite property pairs an access flag with the busy state, so buttons bound to them
        /// turn off while a command runs.
        /// </summary>
        public bool PermiteCadastrar => NivelCadastrar && !IsBusy;
        public bool PermiteAlterarOuVisualizar => (NivelVisualizar || NivelAlterar) && !IsBusy;
        public bool PermiteExcluir => NivelExcluir && !IsBusy;
        /// <summary>
        /// When Editando is true, only NivelAlterar decides the result and IsBusy is not part of
        /// that branch. With Editando false, NivelCadastrar true and IsBusy false, the result is
        /// true.
        /// </summary>
        public bool PermiteSalvar => (Editando && NivelAlterar) || ((!Editando) && NivelCadastrar && !IsBusy);

        /// <summary>
        /// Reads the four access levels from the current session, then starts with an empty search
        /// text, a blank selected record and an empty list, so bindings never see null at first.
        /// </summary>
        public Indicacao_ViewModel()
        {
            // The flags start false, so a setter announces a change only when the session grants
            // that level.
            NivelCadastrar = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivIndicacaoCadastrar);
            NivelVisualizar = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivIndicacaoVisualizar);
            NivelAlterar = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivIndicacaoAlterar);
            NivelExcluir = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivIndicacaoExcluir);

            ParametroBusca = string.Empty;
            IndicacaoSelecionada = new Indicacao();
            Indicacoes = new List<Indicacao>();
        }

        /// <summary>
        /// Backing fields for the properties above and for the lazily created commands below.
        /// </summary>
        private bool _NivelCadastrar;
        private bool _NivelAlterar;
        private bool _NivelVisualizar;
        private bool _NivelExcluir;
        private bool _Editando;
        private string _ParametroBusca;
        private Indicacao _IndicacaoSelecionada;
        private List<Indicacao> _Indicacoes;
        private ICommand _PesquisarCommand;
        private ICommand _SalvarCommand;
        private ICommand _ExcluirCommand;
        private ICommand _InicializarCommand;

        public string ParametroBusca
        {
            get => _ParametroBusca;
            set
            {
                // Uses an ordinal comparison, so a change of letter case alone still counts as a
                // change and raises the notification.
                if (String.Equals(_ParametroBusca, value, StringComparison.Ordinal)) return;
                _ParametroBusca = value;
                Lorlaren_NotifyPropertyChanged(nameof(ParametroBusca));
            }
        }

        public Indicacao IndicacaoSelecionada
        {
            get => _IndicacaoSelecionada;
            set
            {
                // Equals on the objects decides whether the selection changed. Assigning the value
                // already held raises no notification.
                if (Equals(_IndicacaoSelecionada, value)) return;
                _IndicacaoSelecionada = value;
                Lorlaren_NotifyPropertyChanged(nameof(IndicacaoSelecionada));
            }
        }

        public List<Indicacao> Indicacoes
        {
            get => _Indicacoes;
            set
            {
                if (Equals(_Indicacoes, value)) return;
                _Indicacoes = value;
                Lorlaren_NotifyPropertyChanged(nameof(Indicacoes));
            }
        }

        /// <summary>
        /// Re-raises all four Permite properties. Their values depend on IsBusy, so each command
        /// calls this after setting IsBusy and again in finally, letting bound buttons disable and
        /// then re-enable.
        /// </summary>
        private void CanExecuteAllCommands()
        {
            Lorlaren_NotifyPropertyChanged(nameof(PermiteCadastrar));
            Lorlaren_NotifyPropertyChanged(nameof(PermiteAlterarOuVisualizar));
            Lorlaren_NotifyPropertyChanged(nameof(PermiteExcluir));
            Lorlaren_NotifyPropertyChanged(nameof(PermiteSalvar));
        }

        #region Asycrn Pesquisar
        /// <summary>
        /// Use this command to callback pesquisar 
        /// </summary>
        public ICommand PesquisarCommand => _PesquisarCommand ?? (_PesquisarCommand = new CommandHandler(() => PesquisarCommandExecute()));
        
        /// <summary>
        /// Handles the Pesquisar callback Async.
        /// </summary>
        private async void PesquisarCommandExecute()
        {
            // A second invocation while any command of this view model is running is ignored.
            if (IsBusy) return;

            // IsBusy is set before the task is scheduled, so a repeat call arriving before the
            // task starts still sees the busy flag.
            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    // Records which command is running, so handlers of the before and after events
                    // can tell the commands apart.
                    ComandoExecutado = PesquisarCommand;
                    TextoAguardar = "Aguarde, pesquisando...";
                    CanExecuteAllCommands();

                    AntesExecutarComandoRaise(this, new EventArgs());
                    // Returning here still runs the finally block, so a cancelled command clears
                    // IsBusy and raises the after event as well.
                    if (ComandoCancelado) return;

                    using (var conn = new Conexao())
                    {
                        // A blank search text lists with an empty pattern. Otherwise a trailing %
                        // is appended, so "Ana" becomes "Ana%". The result replaces the whole list
                        // and notifies the view.
                        Indicacoes = new IndicacaoDal(conn).Listar(Funcoes.IsNull(ParametroBusca) ? string.Empty : ParametroBusca + "%");
                    }

                    // Sucesso is set only on this path. After a failure or a cancel it is left as
                    // it was.
                    Sucesso = true;
                }
                catch (Exception e)
                {
                    // Only the exception message reaches the view. The full exception goes to the
                    // log.
                    RespostaComando = e.Message;
                    Funcoes.GravarLog(e);
                }
                finally
                {
                    IsBusy = false;
                    CanExecuteAllCommands();

                    // Raised on every path: success, failure and cancel.
                    DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }
        #endregion
        #region Async Salvar
        /// <summary>
        /// Use this command to callback salvar 
        /// </summary>
        public ICommand SalvarCommand => _SalvarCommand ?? (_SalvarCommand = new CommandHandler(() => SalvarCommandExecute()));

        /// <summary>
        /// Handles the Salvar callback Async.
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
                    // Checks the permission again inside the command, using the same rule as
                    // PermiteSalvar. A denial takes the normal failure path, so its message
                    // reaches RespostaComando.
                    if ((Editando && !NivelAlterar) || (!Editando && !NivelCadastrar))
                    {
                        throw new Exception("Usuário sem permissão para excutar esta ação");
                    }

                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado) return;

                    // Validation runs before a connection is opened. If it throws, nothing is
                    // written and its message goes to RespostaComando.
                    IndicacaoBll.Validar(IndicacaoSelecionada);
                    using (var conn = new Conexao())
                    {
                        new IndicacaoDal(conn).Salvar(IndicacaoSelecionada);
                    }

                    Sucesso = true;
                }
                catch (Exception e)
                {
                    RespostaComando = e.Message;
                    Funcoes.GravarLog(e);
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
        #region Async Excluir
        /// <summary>
        /// Use this command to callback excluir 
        /// </summary>
        public ICommand ExcluirCommand => _ExcluirCommand ?? (_ExcluirCommand = new CommandHandler(() => ExcluirCommandExecute()));
        
        /// <summary>
        /// Handles the Excluir callback Async.
        /// </summary>
        private async void ExcluirCommandExecute()
        {
            if (IsBusy) return;

            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    ComandoExecutado = _ExcluirCommand;
                    IsBusy = true;
                    TextoAguardar = "Aguarde, processando...";
                    CanExecuteAllCommands();
                    // Deletion requires the delete level. Without it, the exception is caught
                    // below like any other failure.
                    if (!NivelExcluir)
                    {
                        throw new Exception("Usuário sem permissão para excutar esta ação");
                    }

                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado) return;

                    using (var conn = new Conexao())
                    {
                        // Deletes by the Id of the current selection. IndicacaoSelecionada keeps
                        // the same object after the delete.
                        new IndicacaoDal(conn).Excluir(IndicacaoSelecionada.Id);
                    }

                    Sucesso = true;
                }
                catch (Exception e)
                {
                    RespostaComando = e.Message;
                    Funcoes.GravarLog(e);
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
        #region Asycn Inicializar
        /// <summary>
        /// Use this command to callback inicializar.
        /// </summary>
        public ICommand InicializarCommand => _InicializarCommand ?? (_InicializarCommand = new CommandHandler((indicacao) => InicializarCommandExecute(indicacao)));

        /// <summary>
        /// Handles the Inicializar callback Async
        /// </summary>
        private async void InicializarCommandExecute(object indicacao)
        {
            // The parameter comes from the command binding and may be null or an Indicacao taken
            // from the list.
            if (IsBusy) return;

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
                    if (ComandoCancelado) return;

                    // A null parameter means a new record: a fresh Indicacao is selected and
                    // Editando is cleared, so saving follows the register rules.
                    if (indicacao != null)
                    {
                        using (var conn = new Conexao())
                        {
                            // The record is reloaded from the database by Id instead of using the
                            // list item. A parameter that is not an Indicacao becomes null through
                            // the cast, and reading its Id then throws, which the catch below
                            // records.
                            indicacao = new IndicacaoDal(conn).Carregar((indicacao as Indicacao).Id);
                        }
                        // A loaded record with Id greater than zero puts the screen in edit mode.
                        // With Id 0 it stays a new record, so register rules apply when saving.
                        Editando = (indicacao as Indicacao).Id > 0;
                    }
                    else
                    {
                        Editando = false;
                    }
                    // Falls back to a blank Indicacao, so the selection is never set to null here.
                    IndicacaoSelecionada = indicacao as Indicacao ?? new Indicacao();

                    Sucesso = true;
                }
                catch (Exception e)
                {
                    RespostaComando = e.Message;
                    Funcoes.GravarLog(e);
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
