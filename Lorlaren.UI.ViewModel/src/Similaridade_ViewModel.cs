/*
 * Holds the screen state and commands for listing, loading, saving and deleting Similaridade
 * records. The constructor reads four permission levels from the current session, and the public
 * Permite* flags combine them with IsBusy and with whether an existing record is being edited.
 * Each of the four commands follows the same steps. It checks and sets IsBusy, moves to a worker
 * thread, raises the before-event, which can cancel through ComandoCancelado, and does its data
 * work with a Conexao opened for that call only. In finally it clears IsBusy, refreshes the flags
 * and raises the after-event. Errors are put in RespostaComando and logged instead of propagating.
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
    public class Similaridade_ViewModel : Base_ViewModel
    {

        #region métodos

        /// <summary>
        /// Permission levels are read once from Sessao.Current here, and nothing else in this class
        /// changes them. CanExecuteAllCommands runs last so bindings see the flags only after all
        /// backing state is set.
        /// </summary>
        public Similaridade_ViewModel()
        {
            NivelCadastrar = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivSimilaridadeCadastrar);
            NivelVisualizar = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivSimilaridadeVisualizar);
            NivelAlterar = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivSimilaridadeAlterar);
            NivelExcluir = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivSimilaridadeExcluir);
            ParametroBusca = string.Empty;
            SimilaridadeSelecionada = new Similaridade();
            Similaridades = new List<Similaridade>();
            CanExecuteAllCommands();
        }

        #endregion

        #region Propriedades

        /// <summary>
        /// Each private level setter also notifies the public Permite* properties computed from it,
        /// so bound controls refresh. Assigning the current value raises nothing.
        /// </summary>
        private bool NivelCadastrar
        {
            get => _NivelCadastrar;
            set
            {
                if (_NivelCadastrar == value) { return; }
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
                if (_NivelAlterar == value) { return; }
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
                if (_NivelVisualizar == value) { return; }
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
                if (_NivelExcluir == value) { return; }
                _NivelExcluir = value;
                Lorlaren_NotifyPropertyChanged(nameof(PermiteExcluir));
                Lorlaren_NotifyPropertyChanged(nameof(NivelExcluir));
            }
        }

        /// <summary>
        /// Decides which permission governs saving. It is true when InicializarCommandExecute
        /// reloaded a record with Id &gt; 0 and false for a new record.
        /// </summary>
        private bool Editando
        {
            get => _Editando;
            set
            {
                if (_Editando == value) { return; }
                _Editando = value;
                Lorlaren_NotifyPropertyChanged(nameof(PermiteSalvar));
                Lorlaren_NotifyPropertyChanged(nameof(Editando));
            }
        }
        

        /// <summary>
        /// Usuário pode cadastrar
        /// </summary>
        public bool PermiteCadastrar => NivelCadastrar && !IsBusy;

        /// <summary>
        /// Usuário pode alterar ou visualizar
        /// </summary>
        public bool PermiteAlterarOuVisualizar => (NivelVisualizar || NivelAlterar) && !IsBusy;

        /// <summary>
        /// Usuário pode excluir
        /// </summary>
        public bool PermiteExcluir => NivelExcluir && !IsBusy;

        /// <summary>
        /// &amp;&amp; binds before ||, so editing needs NivelAlterar and a new record needs
        /// NivelCadastrar. For example, Editando=true, NivelAlterar=false and NivelCadastrar=true
        /// gives false.
        /// </summary>
        public bool PermiteSalvar => (Editando && NivelAlterar || !Editando && NivelCadastrar) && !IsBusy;

        /// <summary>
        /// String com parametro para busca
        /// </summary>
        public string ParametroBusca
        {
            get => _ParametroBusca;
            set
            {
                // Ordinal comparison, so a change in letter case alone still counts as a change
                // and raises notification.
                if (string.Equals(_ParametroBusca, value, StringComparison.Ordinal)) { return; }
                _ParametroBusca = value;
                Lorlaren_NotifyPropertyChanged(nameof(ParametroBusca));
            }
        }

        /// <summary>
        /// Model selecionada
        /// </summary>
        public Similaridade SimilaridadeSelecionada
        {
            get => _SimilaridadeSelecionada;
            set
            {
                // Uses object.Equals, so assigning an instance that Equals reports as the current
                // one raises no notification.
                if (Equals(_SimilaridadeSelecionada, value)) { return; }
                _SimilaridadeSelecionada = value;
                Lorlaren_NotifyPropertyChanged(nameof(SimilaridadeSelecionada));
            }
        }

        /// <summary>
        /// Lista com similaridades
        /// </summary>
        public List<Similaridade> Similaridades
        {
            get => _Similaridades;
            set
            {
                if (Equals(_Similaridades, value)) { return; }
                _Similaridades = value;
                Lorlaren_NotifyPropertyChanged(nameof(Similaridades));
            }
        }
        #endregion

        #region Commands

        /// <summary>
        /// The four computed flags read IsBusy, so the commands call this after changing IsBusy to
        /// make bindings re-read them.
        /// </summary>
        private void CanExecuteAllCommands()
        {
            Lorlaren_NotifyPropertyChanged(nameof(PermiteCadastrar));
            Lorlaren_NotifyPropertyChanged(nameof(PermiteAlterarOuVisualizar));
            Lorlaren_NotifyPropertyChanged(nameof(PermiteExcluir));
            Lorlaren_NotifyPropertyChanged(nameof(PermiteSalvar));
        }

        /// <summary>
        /// Comando para carga inicial
        /// </summary>
        public ICommand InicializarCommand
        {
            get
            {
                // The handler is created on first access and then cached. The lambda forwards the
                // command parameter, while the other commands take none.
                return _InicializarCommand ??
                       (_InicializarCommand = new CommandHandler(similaridade => { InicializarCommandExecute(similaridade); }));
            }
        }

        /// <summary>
        /// inicializa a tela
        /// </summary>
        private async void InicializarCommandExecute(object similaridade)
        {
            // The check and set run on the calling thread before Task.Run, so a second invocation
            // while one is running returns at once.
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
                    // Returning here still runs finally, so IsBusy is cleared and the after-event
                    // fires, but Sucesso is not set.
                    if (ComandoCancelado) { return; }

                    // When a record is passed, only its Id is used, and the record is reloaded
                    // from storage, so the screen shows stored data rather than the passed
                    // instance.
                    if (similaridade != null)
                    {
                        using (Conexao cx = new Conexao())
                        {
                            var sim = similaridade as Similaridade;
                            similaridade = new SimilaridadeDal(cx).Carregar(sim.Id);
                        }
                        // A reloaded record with Id 0 or less is treated as new, so saving it then
                        // requires NivelCadastrar.
                        Editando = (similaridade as Similaridade).Id > 0;

                    }
                    else { Editando = false; }
                    // Falls back to a new empty Similaridade when no parameter was given or it was
                    // not a Similaridade.
                    SimilaridadeSelecionada = similaridade as Similaridade ?? new Similaridade();
                    Sucesso = true;
                }
                catch (Exception e)
                {
                    // The exception message becomes RespostaComando and is logged. Sucesso is not
                    // set, and nothing is rethrown.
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

        /// <summary>
        /// Comando para pesquisa
        /// </summary>
        public ICommand PesquisarCommand
        {
            get
            {
                return _PesquisarCommand ??
                       (_PesquisarCommand = new CommandHandler(PesquisarCommandExecute));
            }
        }

        private async void PesquisarCommandExecute()
        {
            if (IsBusy) { return; }

            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    ComandoExecutado = PesquisarCommand;
                    TextoAguardar = "Aguarde, pesquisando...";
                    CanExecuteAllCommands();
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado) { return; }

                    using (Conexao cx = new Conexao())
                    {
                        // Searches by prefix: ParametroBusca "abc" becomes "abc%". When
                        // Funcoes.IsNull reports the text as empty, an empty string is passed. The
                        // returned list replaces Similaridades as a whole.
                        Similaridades = new SimilaridadeDal(cx).Listar(!Funcoes.IsNull(ParametroBusca) ? $"{ParametroBusca}%" : string.Empty);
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

        /// <summary>
        /// Comando para salvar
        /// </summary>
        public ICommand SalvarCommand
        {
            get
            {
                return _SalvarCommand ??
                       (_SalvarCommand = new CommandHandler(SalvarCommandExecute));
            }
        }

        /// <summary>
        /// Salvar 
        /// </summary>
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
                    ComandoExecutado = _SalvarCommand;
                    // Checks permission again at execution time with the same rule as
                    // PermiteSalvar, before the before-event, so a disabled button is not the only
                    // guard. The exception ends up in RespostaComando.
                    if (Editando && !NivelAlterar || !Editando && !NivelCadastrar) { throw new Exception("Usuário sem permissão para executar esta ação"); }
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado) { return; }

                    // Validation runs before any connection is opened, and a throw from Validar
                    // skips the save.
                    SimilaridadeBll.Validar(SimilaridadeSelecionada);
                    using (Conexao cx = new Conexao())
                    {
                        new SimilaridadeDal(cx).Salvar(SimilaridadeSelecionada);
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

        /// <summary>
        /// Comando para excluir
        /// </summary>
        public ICommand ExcluirCommand
        {
            get
            {
                return _ExcluirCommand ??
                       (_ExcluirCommand = new CommandHandler(ExcluirCommandExecute));
            }
        }

        private async void ExcluirCommandExecute()
        {
            if (IsBusy) { return; }
            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    ComandoExecutado = _ExcluirCommand;
                    IsBusy = true;
                    TextoAguardar = "Aguarde, processando...";
                    CanExecuteAllCommands();
                    // Checked before the before-event, so a user without delete permission never
                    // reaches cancellation or the data call.
                    if (!NivelExcluir) { throw new Exception("Usuário sem permissão para excutar esta ação"); }
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado) { return; }

                    using (Conexao cx = new Conexao())
                    {
                        // Deletes by the Id of the current selection. SimilaridadeSelecionada and
                        // Similaridades are left as they are.
                        new SimilaridadeDal(cx).Excluir(SimilaridadeSelecionada.Id);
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

        #region Variaveis

        private bool _NivelCadastrar;

        private bool _NivelAlterar;

        private bool _NivelVisualizar;

        private bool _NivelExcluir;

        private bool _Editando;

        private string _ParametroBusca;

        private Similaridade _SimilaridadeSelecionada;

        private List<Similaridade> _Similaridades;

        /// <summary>
        /// Filled on first access by the matching command getters and reused afterwards.
        /// </summary>
        private ICommand _InicializarCommand;
        private ICommand _PesquisarCommand;
        private ICommand _SalvarCommand;
        private ICommand _ExcluirCommand;
        #endregion
    }
}
