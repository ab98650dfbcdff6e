/*
 * Backs an expense-group (GrupoDespesa) screen with a name and type search, a result list, and
 * initialize, save and delete commands that run on a background task. The register, alter and
 * delete levels come from Sessao.Current in the constructor. Private setters announce the public
 * Permite* flags, which also depend on IsBusy and on whether the selected group has a stored Id.
 * Each command sets IsBusy, publishes itself in ComandoExecutado and raises a cancellable
 * AntesExecutar event. It then works inside a Conexao, and in finally it clears IsBusy, refreshes
 * the flags and raises DepoisExecutar.
 */
using System;
using System.Collections.Generic;
using System.Security.AccessControl;
using System.Threading.Tasks;
using Lorlaren.Business;
using Lorlaren.Core;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Core.Resources;
using Lorlaren.Tools;

namespace Lorlaren.UI.ViewModel
{
    public sealed class GrupoDespesa_ViewModel : Base_ViewModel
    {
        private bool _nivelCadastrar;
        private bool _nivelAlterar;
        private bool _nivelExcluir;
        private bool _editando;

        /// <summary>
        /// A null type filter is passed on to Listar as null. The constructor leaves it null.
        /// </summary>
        private TipoGrupoDespesa? _filtroTipo;
        private string _filtroNome;
        private GrupoDespesa _grupoSelecionado;

        /// <summary>
        /// Replaced as a whole by each search, which is the change the property setter announces.
        /// </summary>
        private List<GrupoDespesa> _grupos;

        #region Veriaveis de Comandos
        private System.Windows.Input.ICommand _InicializarCommand;
        private System.Windows.Input.ICommand _PesquisarCommand;
        private System.Windows.Input.ICommand _SalvarCommand;
        private System.Windows.Input.ICommand _ExcluirCommand;
        #endregion

        #region Níveis de Acesso

        /// <summary>Nivel de permissão para cadastrar novos registros</summary>
        private bool NivelCadastrar
        {
            get { return this._nivelCadastrar; }
            set
            {
                if (this._nivelCadastrar == value) return;
                this._nivelCadastrar = value;

                // PermiteCadastrar and PermiteSalvar both read this level, so both are
                // re-announced.
                this.Lorlaren_NotifyPropertyChanged(nameof(PermiteCadastrar));
                this.Lorlaren_NotifyPropertyChanged(nameof(PermiteSalvar));
                this.Lorlaren_NotifyPropertyChanged(nameof(NivelCadastrar));
            }
        }

        /// <summary>Nivel de permissão para editar registros</summary>
        private bool NivelAlterar
        {
            get { return this._nivelAlterar; }
            set
            {
                if (this._nivelAlterar == value) return;
                this._nivelAlterar = value;

                // PermiteAlterar and PermiteSalvar depend on this level. In edit mode,
                // PermiteSalvar returns this level directly.
                this.Lorlaren_NotifyPropertyChanged(nameof(PermiteAlterar));
                this.Lorlaren_NotifyPropertyChanged(nameof(PermiteSalvar));
                this.Lorlaren_NotifyPropertyChanged(nameof(NivelAlterar));
            }
        }

        /// <summary>Nivel de permissão para excluir registros</summary>
        private bool NivelExcluir
        {
            get { return this._nivelExcluir; }
            set
            {
                if (this._nivelExcluir == value) return;
                this._nivelExcluir = value;

                this.Lorlaren_NotifyPropertyChanged(nameof(PermiteExcluir));
                this.Lorlaren_NotifyPropertyChanged(nameof(NivelExcluir));
            }
        }

        /// <summary>Indica se esta editando um registro existente</summary>
        private bool Editando
        {
            get { return this._editando; }
            set
            {
                if (this._editando == value) return;
                this._editando = value;

                // Flipping the mode changes which level PermiteSalvar returns.
                this.Lorlaren_NotifyPropertyChanged(nameof(PermiteSalvar));
                this.Lorlaren_NotifyPropertyChanged(nameof(Editando));
            }
        }
        #endregion
        
        #region Permissões de execução de comandos

        /// <summary>Permite que cadastre novos grupos de despesa</summary>
        public bool PermiteCadastrar { get { return this.NivelCadastrar && this.IsNotBusy; } }

        /// <summary>Permite que altere os grupo selecionados</summary>
        public bool PermiteAlterar { get { return this.NivelAlterar && this.IsNotBusy && this.GrupoSelecionado?.Id > 0; } }

        /// <summary>Permite que exclua os grupo selecionado</summary>
        public bool PermiteExcluir { get { return this.NivelExcluir && this.IsNotBusy && this.GrupoSelecionado?.Id > 0; } }

        /// <summary>Permite ao usuário executar a ação do comando Salvar</summary>
        public bool PermiteSalvar => this.Editando ? this.NivelAlterar : this.NivelCadastrar && !this.IsBusy;

        #endregion

        #region Filtros

        /// <summary>Guarda qual o tipo selecionado no filtro</summary>
        public TipoGrupoDespesa? FiltroTipo
        {
            get { return this._filtroTipo; }
            set
            {
                // Uses Equals on the boxed nullable values, so null to null raises nothing, and
                // changing Receita to another type notifies.
                if (Equals(this._filtroTipo, value)) return;
                this._filtroTipo = value;

                this.Lorlaren_NotifyPropertyChanged(nameof(FiltroTipo));
            }
        }

        /// <summary>Guarda qual o nome para filtrar os grupos de despesa</summary>
        public string FiltroNome
        {
            get { return this._filtroNome; }
            set
            {
                // Ordinal comparison, so a change in letter case alone counts as a change and is
                // announced.
                if (String.Equals(this._filtroNome, value, StringComparison.Ordinal)) return;
                this._filtroNome = value;

                this.Lorlaren_NotifyPropertyChanged(nameof(FiltroNome));
            }
        }

        #endregion

        #region Propriedades de resposta

        /// <summary>Guarda o Grupo de Despesa selecionado</summary>
        public GrupoDespesa GrupoSelecionado
        {
            get { return this._grupoSelecionado; }
            set
            {
                if (Equals(this._grupoSelecionado, value)) return;
                this._grupoSelecionado = value;

                // PermiteAlterar and PermiteExcluir also require the selected group's Id to be
                // greater than 0, so a new selection must re-announce them.
                this.Lorlaren_NotifyPropertyChanged(nameof(PermiteAlterar));
                this.Lorlaren_NotifyPropertyChanged(nameof(PermiteExcluir));
                this.Lorlaren_NotifyPropertyChanged(nameof(GrupoSelecionado));
            }
        }

        /// <summary>Lista de grupos de despesas gerados através da pesquisa</summary>
        public List<GrupoDespesa> Grupos
        {
            get { return this._grupos; }
            set
            {
                // The comparison is by reference for lists, so only a new list instance raises a
                // notification.
                if (Equals(this._grupos, value)) return;
                this._grupos = value;

                this.Lorlaren_NotifyPropertyChanged(nameof(Grupos));
            }
        }
        #endregion

        #region Construtores & Inicializadores

        /// <summary>Inicializa uma nova instancia da classe <see cref="GrupoDespesa_ViewModel"/>, que limpa todos os dados e carrega as permissões do usuário</summary>
        public GrupoDespesa_ViewModel()
        {
            //Carrega os níveis de acordo com a permissão do usuário
            this.NivelCadastrar = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivGrupoDespesaCadastrar);
            // Each setter announces its dependent flags, so the view sees the user's levels
            // immediately.
            this.NivelAlterar = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivGrupoDespesaAlterar);
            this.NivelExcluir = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivGrupoDespesaExcluir);

            //Inicializa os objetos
            this.GrupoSelecionado = new GrupoDespesa();
            // Starts with an empty list so the view never binds to null before the first search.
            this.Grupos = new List<GrupoDespesa>();
        }

        #endregion
        
        private void CanExecuteAllCommands()
        {
            // IsBusy appears in these getters, so the commands call this after changing IsBusy to
            // make bindings re-read them.
            Lorlaren_NotifyPropertyChanged(nameof(PermiteCadastrar));
            Lorlaren_NotifyPropertyChanged(nameof(PermiteAlterar));
            Lorlaren_NotifyPropertyChanged(nameof(PermiteExcluir));
            Lorlaren_NotifyPropertyChanged(nameof(PermiteSalvar));
        }

        #region Comandos

        #region Inicializar
        /// <summary>
        /// Created on first access and then cached. The command's parameter is the group to open,
        /// or null for a new one.
        /// </summary>
        public System.Windows.Input.ICommand InicializarCommand => this._InicializarCommand ?? (this._InicializarCommand = new Tools.CommandHandler((grupo) => this.InicializarCommandExecute(grupo)));
        private async void InicializarCommandExecute(object grupo)
        {
            // The check-and-set runs on the UI thread before Task.Run, which blocks a second
            // command while one is running.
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
                    // A cancelled initialize returns here, but finally still clears IsBusy and
                    // raises DepoisExecutar.
                    if (this.ComandoCancelado) return;
                    
                    // Unlike the payment-method screen, any non-null argument is reloaded,
                    // whatever its Id.
                    if (grupo != null)
                    {
                        using (Conexao conexao = new Conexao())
                        {
                            // The argument is replaced by the record Carregar returns for its Id.
                            grupo = new GrupoDespesaDal(conexao).Carregar((grupo as GrupoDespesa).Id);
                        }
                        // Edit mode follows the Id of the reloaded record. For example, if
                        // Carregar returns Id 3, Editando becomes true; if it returns Id 0,
                        // Editando becomes false.
                        this.Editando = (grupo as GrupoDespesa).Id > 0;
                    }
                    else this.Editando = false;

                    // A null result from the as-cast falls back to a fresh GrupoDespesa, so the
                    // selection is never null after a successful run.
                    this.GrupoSelecionado = grupo as GrupoDespesa ?? new GrupoDespesa();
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

        #region Pesquisar
        public System.Windows.Input.ICommand PesquisarCommand => this._PesquisarCommand ?? (this._PesquisarCommand = new Tools.CommandHandler(() => this.PesquisarCommandExecute()));
        private async void PesquisarCommandExecute()
        {
            if (this.IsBusy) return;
            this.IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    this.IsBusy = true;
                    // Reads the cached command through the property, which returns the same
                    // instance as the field once the command exists.
                    this.ComandoExecutado = PesquisarCommand;
                    this.TextoAguardar = "Aguarde, pesquisando...";
                    this.CanExecuteAllCommands();
                    this.AntesExecutarComandoRaise(this, new EventArgs());
                    if (this.ComandoCancelado) return;

                    using (Conexao conexao = new Conexao())
                    {
                        // The name is wrapped in % on both sides. For example, "Alu" is sent as
                        // "%Alu%", and a filter that Funcoes.IsNull treats as empty is sent as
                        // String.Empty.
                        this.Grupos = new GrupoDespesaDal(conexao).Listar(Funcoes.IsNull(this.FiltroNome) ? String.Empty : "%" + this.FiltroNome + "%", this.FiltroTipo);
                    }

                    this.Sucesso = true;
                }
                catch (Exception erro)
                {
                    // Failures are stored as text in RespostaComando and logged, so the async void
                    // method does not throw to its caller.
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
        public System.Windows.Input.ICommand SalvarCommand => this._SalvarCommand ?? (this._SalvarCommand = new Tools.CommandHandler(() => this.SalvarCommandExecute()));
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

                    // Mirrors PermiteSalvar. For example, with Editando=false and
                    // NivelCadastrar=false this throws before the Antes event, and the message
                    // goes to RespostaComando.
                    if ((this.Editando && !this.NivelAlterar) || (!this.Editando && !this.NivelCadastrar)) throw new Exception("Usuário sem permissão para excutar esta ação");
                    this.AntesExecutarComandoRaise(this, new EventArgs());
                    if (this.ComandoCancelado) return;

                    // Validation precedes the connection, so an invalid group is rejected without
                    // touching the database.
                    GrupoDespesaBll.Validar(this.GrupoSelecionado);
                    using (Conexao conexao = new Conexao())
                    {
                        new GrupoDespesaDal(conexao).Salvar(this.GrupoSelecionado);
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
        public System.Windows.Input.ICommand ExcluirCommand => this._ExcluirCommand ?? (this._ExcluirCommand = new Tools.CommandHandler(() => this.ExcluirCommandExecute()));
        private async void ExcluirCommandExecute()
        {
            if (this.IsBusy) return;
            this.IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    this.IsBusy = true;
                    this.TextoAguardar = "Aguarde, excluindo...";
                    this.CanExecuteAllCommands();
                    this.ComandoExecutado = _ExcluirCommand;
                    // Here the Antes event runs before the permission check, so handlers fire even
                    // when the check then fails.
                    this.AntesExecutarComandoRaise(this, new EventArgs());
                    if (this.ComandoCancelado) return;

                    // The exception's message is what appears in RespostaComando, like the other
                    // permission failures.
                    if (!this.NivelExcluir) throw new ArgumentException("Usuário sem permissão para executar esta ação");
                    using (Conexao conexao = new Conexao())
                    {
                        // The delete runs inside an explicit transaction on this connection.
                        conexao.StartTransaction();
                        new GrupoDespesaDal(conexao).Excluir(this.GrupoSelecionado.Id);
                        // Reached only if Excluir returns normally. If Excluir throws, Commit is
                        // skipped and the error message goes to RespostaComando.
                        conexao.Commit();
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
                    // Runs after success, failure or cancellation alike, so the screen is never
                    // left busy.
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
