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
    /// <summary>
    /// Classe de regras de interface do cadastro de grupos de pessoas
    /// </summary>
    public class GrupoPessoa_ViewModel : Base_ViewModel
    {
        #region Privates

        private bool _nivelCadastrar;
        private bool _nivelAlterar;
        private bool _nivelVisualizar;
        private bool _nivelExcluir;
        private bool _editando;
        private string _parametroBusca;
        private List<GrupoPessoa> _grupos;
        private GrupoPessoa _grupoSelecionado;

        #endregion
        #region Construtor

        /// <summary>
        /// Construtor padrão
        /// </summary>
        public GrupoPessoa_ViewModel()
        {
            // Rights are read once, here. The private setters are not called anywhere else in this
            // class, so a change to the session's rights only shows up in a new instance.
            NivelCadastrar = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivCidadeCadastrar);
            NivelVisualizar = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivCidadeVisualizar);
            NivelAlterar = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivCidadeAlterar);
            NivelExcluir = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivCidadeExcluir);
            GrupoSelecionado = new GrupoPessoa();
            Grupos = new List<GrupoPessoa>();
        }

        #endregion

        #region PrivateProperties

        /// <summary>
        /// Indica se o usuário logado tem o privilégio de incluir
        /// </summary>
        private bool NivelCadastrar
        {
            get => _nivelCadastrar;
            set
            {
                if (_nivelCadastrar == value)
                    return;
                _nivelCadastrar = value;
                // Every Permite property that reads this flag must be notified here, or bound
                // controls keep a stale enabled state.
                Lorlaren_NotifyPropertyChanged(nameof(PermiteCadastrar));
                Lorlaren_NotifyPropertyChanged(nameof(PermiteSalvar));
                Lorlaren_NotifyPropertyChanged(nameof(NivelCadastrar));
            }
        }

        /// <summary>
        /// Indica se o usuário logado tem o privilégio de editar
        /// </summary>
        private bool NivelAlterar
        {
            get => _nivelAlterar;
            set
            {
                if (_nivelAlterar == value)
                    return;
                _nivelAlterar = value;
                Lorlaren_NotifyPropertyChanged(nameof(PermiteAlterarOuVisualizar));
                Lorlaren_NotifyPropertyChanged(nameof(PermiteSalvar));
                Lorlaren_NotifyPropertyChanged(nameof(NivelAlterar));
            }
        }

        /// <summary>
        /// Indica se o usuário logado pode visualizar o cadastro
        /// </summary>
        private bool NivelVisualizar
        {
            get => _nivelVisualizar;
            set
            {
                if (_nivelVisualizar == value)
                    return;
                _nivelVisualizar = value;
                Lorlaren_NotifyPropertyChanged(nameof(PermiteAlterarOuVisualizar));
                Lorlaren_NotifyPropertyChanged(nameof(NivelVisualizar));
            }
        }

        /// <summary>
        /// Indica se o usuário logado tem o privilégio de excluir
        /// </summary>
        private bool NivelExcluir
        {
            get => _nivelExcluir;
            set
            {
                if (_nivelExcluir == value)
                    return;
                _nivelExcluir = value;
                Lorlaren_NotifyPropertyChanged(nameof(PermiteExcluir));
                Lorlaren_NotifyPropertyChanged(nameof(NivelExcluir));
            }
        }

        /// <summary>
        /// Indica se o a tranação atual está editando ou incluingo
        /// </summary>
        private bool Editando
        {
            get => _editando;
            set
            {
                if (_editando == value)
                    return;
                _editando = value;
                // Switching between insert and edit changes which right PermiteSalvar checks.
                // Editing needs NivelAlterar; inserting needs NivelCadastrar and a non-busy state.
                Lorlaren_NotifyPropertyChanged(nameof(PermiteSalvar));
                Lorlaren_NotifyPropertyChanged(nameof(Editando));
            }
        }
        #endregion

        #region Properties

        /// <summary>
        /// Indica se o usuário pode inserir um novo registro
        /// </summary>
        public bool PermiteCadastrar => NivelCadastrar && !IsBusy;

        /// <summary>
        /// Indica se o módulo de interface atual pode efetuar uma visualização ou alteração de registro
        /// </summary>
        public bool PermiteAlterarOuVisualizar => (NivelVisualizar || NivelAlterar) && !IsBusy;

        /// <summary>
        /// Indica se o usuário pode excluir um novo registro
        /// </summary>
        public bool PermiteExcluir => NivelExcluir && !IsBusy;

        /// <summary>
        /// Indica se o usuário pode salvar um registro
        /// </summary>
        public bool PermiteSalvar => (Editando && NivelAlterar) || (!Editando && NivelCadastrar && !IsBusy);

        /// <summary>
        /// Indica o valor que será pesquisado no banco na busca de grupos de pessoas
        /// </summary>
        public string ParametroBusca
        {
            get => _parametroBusca;
            set
            {
                // string.Equals compares ordinally, and two nulls count as equal, so setting null
                // over null raises nothing.
                if (string.Equals(_parametroBusca, value))
                    return;
                _parametroBusca = value;
                Lorlaren_NotifyPropertyChanged(nameof(ParametroBusca));
            }
        }

        /// <summary>
        /// A lista de grupos de pessoas que o usuário poderá selecionar para editar
        /// </summary>
        public List<GrupoPessoa> Grupos
        {
            get => _grupos;
            set
            {
                // Equals compares the list reference. Assigning a new list notifies the screen;
                // adding items to the current list raises nothing.
                if (Equals(_grupos, value))
                    return;
                _grupos = value;
                Lorlaren_NotifyPropertyChanged(nameof(Grupos));
            }
        }

        /// <summary>
        /// O grupo de pessoa que está selecionado e aberto para editar ou excluir
        /// </summary>
        public GrupoPessoa GrupoSelecionado
        {
            get => _grupoSelecionado;
            set
            {
                if (Equals(_grupoSelecionado, value))
                    return;
                _grupoSelecionado = value;
                Lorlaren_NotifyPropertyChanged(nameof(GrupoSelecionado));
            }
        }

        #endregion

        #region PrivateMethods

        /// <summary>
        /// Faz todos os 'CanExecute' da interface do módulo atual
        /// </summary>
        private void CanExecuteAllCommands()
        {
            // All Permite properties read IsBusy, and nothing in this class notifies them when
            // IsBusy changes. So this runs after every IsBusy change.
            Lorlaren_NotifyPropertyChanged(nameof(PermiteCadastrar));
            Lorlaren_NotifyPropertyChanged(nameof(PermiteAlterarOuVisualizar));
            Lorlaren_NotifyPropertyChanged(nameof(PermiteExcluir));
            Lorlaren_NotifyPropertyChanged(nameof(PermiteSalvar));
        }

        #endregion
        #region Publics
        #region ICommands

        #region Pesquisar

        private ICommand _PesquisarCommand;
        /// <summary>
        /// Faz a pesquisa por grupos de acordo com os dados fornecidos e lista no formulário
        /// </summary>
        public ICommand PesquisarCommand => _PesquisarCommand ?? (_PesquisarCommand = new CommandHandler(() => PesquisarCommandExecute()));

        /// <summary>
        /// Executa o comando de pesquisa
        /// </summary>
        private async void PesquisarCommandExecute()
        {
            // A second request while the flag is set is dropped, not queued.
            if (IsBusy)
                return;

            // The whole body runs on a worker thread, so property notifications and the before and
            // after events reach their handlers off the UI thread.
            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, pesquisando...";
                    CanExecuteAllCommands();
                    ComandoExecutado = _PesquisarCommand;
                    AntesExecutarComandoRaise(this, new EventArgs());

                    // A cancel from the before-event handler still runs the finally block. Busy is
                    // cleared and the after-event is raised, but Sucesso is not set.
                    if (ComandoCancelado)
                        return;

                    using (Conexao cnx = new Conexao())
                        Grupos = new GrupoPessoaDal(cnx).Listar(Funcoes.IsNull(ParametroBusca) ? string.Empty : ParametroBusca + "%");

                    Sucesso = true;
                }
                catch (Exception ex)
                {
                    RespostaComando = ex.Message;
                    Funcoes.GravarLog(ex);
                }
                finally
                {
                    // Runs on success, failure and cancel alike, so the screen is always released
                    // and always gets the after-event.
                    IsBusy = false;
                    CanExecuteAllCommands();
                    DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }

        #endregion

        #region Salvar

        private ICommand _SalvarCommand;
        /// <summary>
        /// Salva as alterações do grupo de pessoa atual
        /// </summary>
        public ICommand SalvarCommand => _SalvarCommand ?? (_SalvarCommand = new CommandHandler(() => SalvarCommandExecute()));

        /// <summary>
        /// Executa o comando de salvar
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
                    ComandoExecutado = _SalvarCommand;
                    IsBusy = true;
                    TextoAguardar = "Aguarde, salvando...";
                    CanExecuteAllCommands();

                    //Verifica se o usuário tem permissão para executar a ação
                    if ((Editando && !NivelAlterar) || (!Editando && !NivelCadastrar))
                        throw new Exception("Usuário sem permissão para excutar esta ação");

                    // The permission check above throws before this event. A denied save never
                    // raises the before-event, but the finally block still raises the after-event,
                    // with the message in RespostaComando.
                    AntesExecutarComandoRaise(this, new EventArgs());

                    if (ComandoCancelado)
                        return;

                    // If validation throws, no connection is opened and the message goes to
                    // RespostaComando.
                    GrupoPessoaBll.Validar(GrupoSelecionado);
                    using (Conexao cnx = new Conexao())
                    {
                        GrupoPessoaDal gpDal = new GrupoPessoaDal(cnx);
                        gpDal.Salvar(GrupoSelecionado);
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

        #region Excluir

        private ICommand _ExcluirCommand;
        /// <summary>
        /// Exclui o grupo de pessoa que está selecionado
        /// </summary>
        public ICommand ExcluirCommand => _ExcluirCommand ?? (_ExcluirCommand = new CommandHandler(() => ExcluirCommandExecute()));

        /// <summary>
        /// Executa o comando de Excluir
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
                    ComandoExecutado = _ExcluirCommand;
                    IsBusy = true;
                    TextoAguardar = "Aguarde, excluindo...";
                    CanExecuteAllCommands();

                    //Verifica se o usuário tem permissão para executar a ação
                    if (!NivelExcluir)
                        throw new Exception("Usuário sem permissão para excutar esta ação");

                    AntesExecutarComandoRaise(this, new EventArgs());

                    if (ComandoCancelado)
                        return;

                    using (Conexao cnx = new Conexao())
                        new GrupoPessoaDal(cnx).Excluir(GrupoSelecionado.Id);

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

        #region Inicializar

        private ICommand _InicializarCommand;
        /// <summary>
        /// Inicializa uma nova transação de grupo de pessoas. Se o parametro for informado, carrega as estruturas do grupo
        /// </summary>
        public ICommand InicializarCommand => _InicializarCommand ?? (_InicializarCommand = new CommandHandler(grupo => InicializarCommandExecute(grupo)));

        /// <summary>
        /// Executa o comando de Inicializar grupo de pessoa
        /// </summary>
        /// <param name="grupo"></param>
        private async void InicializarCommandExecute(object grupo)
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

                    if (grupo != null)
                    {
                        using (Conexao cnx = new Conexao())
                        {
                            GrupoPessoaDal gpDal = new GrupoPessoaDal(cnx);
                            // The passed item is replaced by a fresh load by Id, so the form works
                            // on the stored record and not on the list entry it came from.
                            grupo = gpDal.Carregar((grupo as GrupoPessoa).Id);
                        }

                        // Only an Id above zero counts as an existing group. That choice decides
                        // which right Salvar demands.
                        Editando = (grupo as GrupoPessoa).Id > 0;

                    }
                    else
                        Editando = false;

                    // With no argument, a blank group is opened.
                    GrupoSelecionado = grupo as GrupoPessoa ?? new GrupoPessoa();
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

        #endregion
        #endregion
    }
}
