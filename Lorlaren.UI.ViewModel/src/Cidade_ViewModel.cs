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
    /// Representa a ViewModel relacionada à tela Cidade_Tela
    /// </summary>
    public class Cidade_ViewModel : Base_ViewModel
    {
        /// <summary>
        /// Indica se o usuário tem permissão para cadastrar um novo objeto
        /// </summary>
        private bool _NivelCadastrar;

        /// <summary>
        /// Indica se o usuário tem permissão para alterar um objeto existente
        /// </summary>
        private bool _NivelAlterar;

        /// <summary>
        /// Indica se o usuário tem permissão para visualizar um objeto existente
        /// </summary>
        private bool _NivelVisualizar;

        /// <summary>
        /// Indica se o usuário tem permissão para excluir objetos
        /// </summary>
        private bool _NivelExcluir;

        /// <summary>
        /// Indica se a view está cadastrando um novo objeto ou editando um já existente
        /// </summary>
        private bool _Editando;

        /// <summary>
        /// Indica se o usuário tem permissão para cadastrar
        /// </summary>
        private bool NivelCadastrar
        {
            get => _NivelCadastrar;
            set
            {
                // caso o valor não tenha mudado não fazer nada
                if (_NivelCadastrar == value) return;
                _NivelCadastrar = value;

                // PermiteCadastrar and PermiteSalvar are computed from NivelCadastrar, so bindings
                // on them must be refreshed too.
                Lorlaren_NotifyPropertyChanged(nameof(PermiteCadastrar));
                Lorlaren_NotifyPropertyChanged(nameof(PermiteSalvar));
                Lorlaren_NotifyPropertyChanged(nameof(NivelCadastrar));
            }
        }

        /// <summary>
        /// Indica se o usuário tem permissão para alterar
        /// </summary>
        private bool NivelAlterar
        {
            get => _NivelAlterar;
            set
            {
                // caso o valor não tenha mudado não fazer nada
                if (_NivelAlterar == value) return;
                _NivelAlterar = value;

                // PermiteAlterarOuVisualizar and PermiteSalvar are computed from NivelAlterar.
                Lorlaren_NotifyPropertyChanged(nameof(PermiteAlterarOuVisualizar));
                Lorlaren_NotifyPropertyChanged(nameof(PermiteSalvar));
                Lorlaren_NotifyPropertyChanged(nameof(NivelAlterar));
            }
        }

        /// <summary>
        /// Indica se o usuário tem permissão visualizar
        /// </summary>
        private bool NivelVisualizar
        {
            get => _NivelVisualizar;
            set
            {
                // caso o valor não tenha mudado não fazer nada
                if (_NivelVisualizar == value) return;
                _NivelVisualizar = value;

                // Either view or alter permission enables PermiteAlterarOuVisualizar.
                Lorlaren_NotifyPropertyChanged(nameof(PermiteAlterarOuVisualizar));
                Lorlaren_NotifyPropertyChanged(nameof(NivelVisualizar));
            }
        }

        /// <summary>
        /// Indica se o usuário tem permissão excluir
        /// </summary>
        private bool NivelExcluir
        {
            get => _NivelExcluir;
            set
            {
                // caso o valor não tenha mudado não fazer nada
                if (_NivelExcluir == value) return;
                _NivelExcluir = value;

                // PermiteExcluir is computed from NivelExcluir.
                Lorlaren_NotifyPropertyChanged(nameof(PermiteExcluir));
                Lorlaren_NotifyPropertyChanged(nameof(NivelExcluir));
            }
        }

        /// <summary>
        /// Indica se a view está cadastrando um novo objeto ou editando
        /// </summary>
        private bool Editando
        {
            get => _Editando;
            set
            {
                // caso o valor não tenha mudado não fazer nada
                if (_Editando == value) return;
                _Editando = value;

                // PermiteSalvar picks which permission to check from Editando, so it changes when
                // Editando changes.
                Lorlaren_NotifyPropertyChanged(nameof(PermiteSalvar));
                Lorlaren_NotifyPropertyChanged(nameof(Editando));
            }
        }

        /// <summary>
        /// Indica se o cadastro de um novo objeto está habilitado
        /// </summary>
        public bool PermiteCadastrar => NivelCadastrar && !IsBusy;

        /// <summary>
        /// Indica se a alteração ou visualização de um objeto está habilitada
        /// </summary>
        public bool PermiteAlterarOuVisualizar => (NivelVisualizar || NivelAlterar) && !IsBusy;

        /// <summary>
        /// Indica se a exclusão de um objeto está habilitada
        /// </summary>
        public bool PermiteExcluir => NivelExcluir && !IsBusy;

        /// <summary>
        /// Indica se o salvamento do objeto está habilitado
        /// </summary>
        public bool PermiteSalvar => (Editando && NivelAlterar) || (!Editando && NivelCadastrar && !IsBusy);

        /// <summary>
        /// Construtor
        /// </summary>
        public Cidade_ViewModel()
        {
            // The setters run here and raise change notifications even though nothing is bound
            // yet; the values come from the current session.
            NivelCadastrar = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivCidadeCadastrar);
            NivelVisualizar = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivCidadeVisualizar);
            NivelAlterar = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivCidadeAlterar);
            NivelExcluir = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivCidadeExcluir);

            // Starts with an empty city and an empty list, so bindings never see null before the
            // first command runs.
            CidadeSelecionada = new Cidade();
            Cidades = new List<Cidade>();
        }

        /// <summary>
        /// Armazena o texto informado no campo 'Buscar' da tela de inicio
        /// </summary>
        private string _ParametroBusca;

        /// <summary>
        /// Propriedade responsável por retornar ou atribuir o texto informado no campo 'Buscar' da tela de inicio
        /// </summary>
        public string ParametroBusca
        {
            get => _ParametroBusca;
            set
            {
                // caso o valor não tenha mudado não fazer nada
                if (string.Equals(_ParametroBusca, value)) return;
                _ParametroBusca = value;

                Lorlaren_NotifyPropertyChanged(nameof(ParametroBusca));
            }
        }

        /// <summary>
        /// Armazena o objeto 'Cidade' que esta sendo consultado, criado ou editado
        /// </summary>
        private Cidade _CidadeSelecionada;

        /// <summary>
        /// Propriedade responsável por retornar ou atribuir o objeto selecionado ou que esta sendo criado
        /// </summary>
        public Cidade CidadeSelecionada
        {
            get => _CidadeSelecionada;
            set
            {
                // caso o valor não tenha mudado não fazer nada
                if (Equals(_CidadeSelecionada, value)) return;
                _CidadeSelecionada = value;

                Lorlaren_NotifyPropertyChanged(nameof(CidadeSelecionada));
            }
        }

        /// <summary>
        /// Armazena a lista de objetos 'Cidade' consultados
        /// </summary>
        private List<Cidade> _Cidades;

        /// <summary>
        /// Propriedade responsável por retornar ou atribuir a lista de objetos consultados
        /// </summary>
        public List<Cidade> Cidades
        {
            get => _Cidades;
            set
            {
                // caso o valor não tenha mudado não fazer nada
                if (Equals(_Cidades, value)) return;
                _Cidades = value;

                Lorlaren_NotifyPropertyChanged(nameof(Cidades));
            }
        }

        /// <summary>
        /// Lista os comandos e verifica se podem ser executados
        /// </summary>
        private void CanExecuteAllCommands()
        {
            // Every Permite* property reads IsBusy, so they are all notified again whenever IsBusy
            // changes at the start and end of a command.
            Lorlaren_NotifyPropertyChanged(nameof(PermiteCadastrar));
            Lorlaren_NotifyPropertyChanged(nameof(PermiteAlterarOuVisualizar));
            Lorlaren_NotifyPropertyChanged(nameof(PermiteExcluir));
            Lorlaren_NotifyPropertyChanged(nameof(PermiteSalvar));
        }

        /// <summary>
        /// Comando responsável por definir como carregar a tela
        /// </summary>
        private ICommand _InicializarCommand;

        /// <summary>
        /// Retorna o comando responsável por definir como carregar a tela
        /// </summary>
        public ICommand InicializarCommand => _InicializarCommand ??
                                              (_InicializarCommand =
                                                  new CommandHandler(InicializarCommandExecute));

        /// <summary>
        /// Método executado para definir como carregar a tela
        /// </summary>
        private async void InicializarCommandExecute(object cidade)
        {
            // Checked before the task starts so a second click while a command runs does nothing;
            // IsBusy is then set here, before the task starts.
            if (IsBusy) return;

            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, inicializando...";
                    CanExecuteAllCommands();
                    // Set before AntesExecutar is raised so handlers can see which command is
                    // running and cancel it through ComandoCancelado.
                    ComandoExecutado = _InicializarCommand;
                    AntesExecutarComandoRaise(this, new EventArgs());

                    // Returning here still runs the finally block, so IsBusy is cleared and
                    // DepoisExecutar is raised, but Sucesso is not set.
                    if (ComandoCancelado) return;

                    if (cidade != null)
                    {
                        using (var conexao = new Conexao())
                        {
                            // The passed object only supplies the Id; the screen then works on the
                            // instance Carregar returns, not on the one passed in.
                            cidade = new CidadeDal(conexao).Carregar((cidade as Cidade).Id);
                        }

                        // caso encontre um objeto no banco 'Editando' recebe true, caso contrario recebe false
                        Editando = (cidade as Cidade).Id > 0;
                    }

                    // With no object passed, the screen starts on an empty Cidade for a new
                    // record.
                    CidadeSelecionada = cidade as Cidade ?? new Cidade();
                    Sucesso = true;
                }
                catch (Exception ex)
                {
                    // Errors are not rethrown from the async void method; the message goes to
                    // RespostaComando and the exception is logged.
                    RespostaComando = ex.Message;
                    Funcoes.GravarLog(ex);
                }
                finally
                {
                    IsBusy = false;
                    CanExecuteAllCommands();
                    // Raised in finally, so listeners are notified after success, cancellation or
                    // an exception alike.
                    DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }

        /// <summary>
        /// Comando responsável por definir como preencher os dados na lista da tela
        /// </summary>
        private ICommand _PesquisarCommand;

        /// <summary>
        /// Retorna o comando responsável por definir como preencher os dados na lista da tela
        /// </summary>
        public ICommand PesquisarCommand => _PesquisarCommand ??
                                            (_PesquisarCommand = new CommandHandler(PesquisarCommandExecute));

        /// <summary>
        /// Método executado para definir como preencher os dados na lista da tela
        /// </summary>
        private async void PesquisarCommandExecute()
        {
            if (IsBusy) return;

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

                    if (ComandoCancelado) return;

                    using (var conexao = new Conexao())
                    {
                        // When Funcoes.IsNull reports the search text as empty, string.Empty is
                        // passed. Otherwise a trailing % is added for a prefix search, so "Rio"
                        // becomes "Rio%".
                        Cidades = new CidadeDal(conexao).Listar(Funcoes.IsNull(ParametroBusca)
                            ? string.Empty
                            : ParametroBusca + "%");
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

        /// <summary>
        /// Comando responsável salvar uma cidade no banco de dados
        /// </summary>
        private ICommand _SalvarCommand;

        /// <summary>
        /// Retorna o comando responsável salvar uma cidade no banco de dados
        /// </summary>
        public ICommand SalvarCommand => _SalvarCommand ??
                                         (_SalvarCommand = new CommandHandler(SalvarCommandExecute));

        /// <summary>
        /// Método executado para definir como salvar uma cidade no banco de dados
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
                    // Permission is checked again here because the command can be executed apart
                    // from PermiteSalvar. Editando decides which permission applies: alter for an
                    // existing city, register for a new one. The exception skips AntesExecutar and
                    // reaches the catch.
                    if ((Editando && !NivelAlterar) || (!Editando && !NivelCadastrar))
                        throw new Exception("Usuário sem permissão para excutar esta ação");

                    AntesExecutarComandoRaise(this, new EventArgs());

                    if (ComandoCancelado) return;

                    // Validation runs before any connection is opened. If Validar throws, nothing
                    // is saved and its message goes to RespostaComando.
                    CidadeBll.Validar(CidadeSelecionada);

                    using (var conexao = new Conexao())
                    {
                        new CidadeDal(conexao).Salvar(CidadeSelecionada);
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

        /// <summary>
        /// Comando responsável excluir uma cidade do banco de dados
        /// </summary>
        private ICommand _ExcluirCommand;

        /// <summary>
        /// Retorna o comando responsável excluir uma cidade do banco de dados
        /// </summary>
        public ICommand ExcluirCommand => _ExcluirCommand ??
                                          (_ExcluirCommand = new CommandHandler(ExcluirCommandExecute));

        /// <summary>
        /// Método executado para definir como excluir uma cidade do banco de dados
        /// </summary>
        private async void ExcluirCommandExecute()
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
                    ComandoExecutado = _ExcluirCommand;

                    // The delete permission is checked before AntesExecutar, so handlers never see
                    // a delete the user may not perform.
                    if (!NivelExcluir) //caso o usuário logado não tiver as permissões necessárias
                        throw new Exception("Usuário sem permissão para excutar esta ação");

                    AntesExecutarComandoRaise(this, new EventArgs());

                    if (ComandoCancelado) return;

                    // Exclusão no banco de dados
                    using (var conexao = new Conexao())
                    {
                        // Only the Id of the selected city is sent for deletion.
                        new CidadeDal(conexao).Excluir(CidadeSelecionada.Id);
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
    }
}
