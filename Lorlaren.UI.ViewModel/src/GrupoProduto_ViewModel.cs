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
    /// Classe de regras de interface do cadastro de grupos de produtos
    /// </summary>
    public class GrupoProduto_ViewModel : Base_ViewModel
    {
        #region Privates

        private bool _nivelCadastrar;
        private bool _nivelAlterar;
        private bool _nivelVisualizar;
        private bool _nivelExcluir;
        private bool _editando;
        private string _parametroBusca;
        private GrupoProduto _grupoSelecionado;
        private List<GrupoProduto> _grupos;

        #endregion
        #region Construtor

        /// <summary>
        /// Construtor padrão
        /// </summary>
        public GrupoProduto_ViewModel()
        {
            // Rights are read once, here. The private setters are not called anywhere else in this
            // class, so a change to the session's rights only shows up in a new instance.
            NivelCadastrar = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivGrupoProdutoCadastrar);
            NivelVisualizar = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivGrupoProdutoVisualizar);
            NivelAlterar = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivGrupoProdutoAlterar);
            NivelExcluir = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivGrupoProdutoExcluir);
            // The search text starts empty rather than null.
            ParametroBusca = string.Empty;
            GrupoSelecionado = new GrupoProduto();
            Grupos = new List<GrupoProduto>();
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
        /// Define ou obtém o parâmetro de busca do grupo de produtos
        /// </summary>
        public string ParametroBusca
        {
            get => _parametroBusca;
            set
            {
                if (string.Equals(_parametroBusca, value))
                    return;
                _parametroBusca = value;
                Lorlaren_NotifyPropertyChanged(nameof(ParametroBusca));
            }
        }

        /// <summary>
        /// O grupo de produto que está selecionado e aberto para editar ou excluir
        /// </summary>
        public GrupoProduto GrupoSelecionado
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

        /// <summary>
        /// A lista de grupos de produtos que o usuário poderá escolher qual editar ou excluir
        /// </summary>
        public List<GrupoProduto> Grupos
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
                    // This reads the property, which returns the same cached instance the other
                    // commands take from their fields.
                    ComandoExecutado = PesquisarCommand;
                    TextoAguardar = "Aguarde, pesquisando...";
                    CanExecuteAllCommands();
                    AntesExecutarComandoRaise(this, new EventArgs());

                    // A cancel still runs the finally block. Busy is cleared and the after-event
                    // is raised, but Sucesso is not set.
                    if (ComandoCancelado)
                        return;

                    using (Conexao cnx = new Conexao())
                        Grupos = new GrupoProdutoDal(cnx).Listar(Funcoes.IsNull(ParametroBusca) ? string.Empty : ParametroBusca + "%", CargaBusca.Simples);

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

        #region Salvar

        private ICommand _SalvarCommand;
        /// <summary>
        /// Salva as alterações do grupo de produto atual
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
                    IsBusy = true;
                    TextoAguardar = "Aguarde, processando...";
                    CanExecuteAllCommands();
                    ComandoExecutado = _SalvarCommand;

                    //Verifica se o usuário tem permissão para realizar a ação atual
                    if ((Editando && !NivelAlterar) || (!Editando && !NivelCadastrar))
                        throw new Exception("Usuário sem permissão para excutar esta ação");

                    // The permission check above throws before this event. A denied save never
                    // raises the before-event, but the finally block still raises the after-event.
                    AntesExecutarComandoRaise(this, new EventArgs());

                    if (ComandoCancelado)
                        return;

                    // If validation throws, no connection or transaction is opened.
                    GrupoProdutoBll.Validar(GrupoSelecionado);
                    using (Conexao cnx = new Conexao())
                    {
                        // The sub-group deletions, the group and every sub-group share one
                        // transaction. An exception before Commit leaves them uncommitted and goes
                        // to the catch below.
                        cnx.StartTransaction();

                        // A group with Id 0 is new and has no stored sub-groups to compare
                        // against.
                        if (GrupoSelecionado.Id > 0)
                        {
                            // Sub-groups stored for this group but missing from the form, matched
                            // by Id, are deleted first. Example: stored 5, 7, 9; form holds 5, 9
                            // and a new one with Id 0. Sub-group 7 is deleted, then 5, 9 and the
                            // new one are saved.
                            List<SubGrupoProduto> excluirSubs = new GrupoProdutoDal(cnx).Carregar(GrupoSelecionado.Id, CargaBusca.Completa)
                                .SubGrupos.FindAll(subBanco => !GrupoSelecionado.SubGrupos.Exists(subForm => subForm.Id == subBanco.Id));

                            foreach (SubGrupoProduto sub in excluirSubs)
                                new SubGrupoProdutoDal(cnx).Excluir(sub.Id);
                        }
                        new GrupoProdutoDal(cnx).Salvar(GrupoSelecionado);

                        foreach (SubGrupoProduto sub in GrupoSelecionado.SubGrupos)
                        {
                            // IdGrupo is assigned only after the group is saved, so each sub-group
                            // takes the group's Id as it stands after saving, including a group
                            // inserted by this call.
                            sub.IdGrupo = GrupoSelecionado.Id;
                            new SubGrupoProdutoDal(cnx).Salvar(sub);
                        }

                        cnx.Commit();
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
        /// Exclui o grupo de produtos que está selecionado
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
                    TextoAguardar = "Aguarde, processando...";
                    CanExecuteAllCommands();

                    //Verifica se o usuário tem permissão para realizar a ação atual
                    if (!NivelExcluir)
                        throw new Exception("Usuário sem permissão para excutar esta ação");

                    AntesExecutarComandoRaise(this, new EventArgs());

                    if (ComandoCancelado)
                        return;

                    using (Conexao cnx = new Conexao())
                        new GrupoProdutoDal(cnx).Excluir(GrupoSelecionado.Id);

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
        /// Inicializa uma nova transação de grupo de produtos. Se o parametro for informado, carrega as estruturas do grupo
        /// </summary>
        public ICommand InicializarCommand => _InicializarCommand ?? (_InicializarCommand = new CommandHandler(grupo => InicializarCommandExecute(grupo)));

        /// <summary>
        /// Executa o comando de Inicializar grupo de produtos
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
                            grupo = new GrupoProdutoDal(cnx).Carregar((grupo as GrupoProduto).Id, CargaBusca.Completa);

                        // Only an Id above zero counts as an existing group. That choice decides
                        // which right Salvar demands and whether stored sub-groups are compared.
                        Editando = (grupo as GrupoProduto).Id > 0;
                    }
                    else
                        Editando = false;
                  
                    // With no argument, a blank group is opened.
                    GrupoSelecionado = grupo as GrupoProduto ?? new GrupoProduto();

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
