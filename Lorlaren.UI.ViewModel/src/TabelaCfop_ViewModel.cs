/*
 * Runs the CFOP table screen: load one record for editing, search the list, save and delete. The
 * constructor reads the session's four CFOP permissions into private level flags. The public
 * Permite* properties combine those flags with IsBusy and the editing state, so the view can
 * enable controls, and each level setter re-announces the Permite* values that depend on it. Each
 * command follows the same sequence on a worker thread: reject if busy, set busy, re-announce the
 * permissions, raise the before-event and stop if it cancelled, do the database work, then clear
 * busy and raise the after-event in finally. Errors are logged and reported through
 * RespostaComando.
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
    /// ViewModel responsável pela tabela de CFOP
    /// </summary>
    public class TabelaCfop_ViewModel : Base_ViewModel
    {
        /// <summary>
        /// The permission levels are filled once in the constructor from the session and are not
        /// changed anywhere else in this class.
        /// </summary>
        private bool _NivelCadastrar;
        private bool _NivelAlterar;
        private bool _NivelVisualizar;
        private bool _NivelExcluir;
        /// <summary>
        /// True while the loaded record already exists. It decides whether saving needs the change
        /// permission or the create permission.
        /// </summary>
        private bool _Editando;

        private string _ParametroBusca;
        private TabelaCfop _CfopSelecionado;
        private List<TabelaCfop> _Cfops;


        #region Propriedades de acesso e auxiliares

        /// <summary>
        /// Changing this flag also re-announces PermiteCadastrar and PermiteSalvar, because both
        /// are computed from it and have no setters of their own.
        /// </summary>
        private bool NivelCadastrar
        {
            get { return _NivelCadastrar; }
            set
            {
                if (_NivelCadastrar == value) return;


                _NivelCadastrar = value;
                Lorlaren_NotifyPropertyChanged(nameof(PermiteCadastrar));
                Lorlaren_NotifyPropertyChanged(nameof(PermiteSalvar));
                Lorlaren_NotifyPropertyChanged(nameof(NivelCadastrar));
            }
        }

        /// <summary>
        /// Re-announces PermiteAlterarOuVisualizar and PermiteSalvar, the two public properties
        /// that read this flag.
        /// </summary>
        private bool NivelAlterar
        {
            get { return _NivelAlterar; }
            set
            {
                if (_NivelAlterar == value) return;


                _NivelAlterar = value;
                Lorlaren_NotifyPropertyChanged(nameof(PermiteAlterarOuVisualizar));
                Lorlaren_NotifyPropertyChanged(nameof(PermiteSalvar));
                Lorlaren_NotifyPropertyChanged(nameof(NivelAlterar));
            }
        }

        /// <summary>
        /// Viewing only affects PermiteAlterarOuVisualizar, so that is the only derived property
        /// re-announced.
        /// </summary>
        private bool NivelVisualizar
        {
            get { return _NivelVisualizar; }
            set
            {
                if (_NivelVisualizar == value) return;


                _NivelVisualizar = value;
                Lorlaren_NotifyPropertyChanged(nameof(PermiteAlterarOuVisualizar));
                Lorlaren_NotifyPropertyChanged(nameof(NivelVisualizar));
            }
        }

        /// <summary>
        /// Only PermiteExcluir depends on the delete level.
        /// </summary>
        private bool NivelExcluir
        {
            get { return _NivelExcluir; }
            set
            {
                if (_NivelExcluir == value) return;


                _NivelExcluir = value;
                Lorlaren_NotifyPropertyChanged(nameof(PermiteExcluir));
                Lorlaren_NotifyPropertyChanged(nameof(NivelExcluir));
            }
        }

        /// <summary>
        /// Switching between new and existing record changes which permission PermiteSalvar checks,
        /// so it is re-announced here.
        /// </summary>
        private bool Editando
        {
            get { return _Editando; }
            set
            {
                if (_Editando == value) return;


                _Editando = value;
                Lorlaren_NotifyPropertyChanged(nameof(PermiteSalvar));
                Lorlaren_NotifyPropertyChanged(nameof(Editando));
            }
        }

        #endregion

        #region Propriedades públicas

        /// <summary>
        /// RETORNA TRUE OU FALSE SE O USUÁRIO TEM PERMISSÃO DE CADASTRO (USADO PARA HABILITAR E DESABILITAR COMPONENTES NA TELA)
        /// </summary>
        public bool PermiteCadastrar => NivelCadastrar && !IsBusy;

        /// <summary>
        /// RETORNA TRUE OU FALSE SE O USUÁRIO TEM PERMISSÃO DE VIZUALIZAÇÃO OU ALTERAÇÃO (USADO PARA HABILITAR E DESABILITAR COMPONENTES NA TELA)
        /// </summary>
        public bool PermiteAlterarOuVisualizar => (NivelVisualizar || NivelAlterar) && !IsBusy;

        /// <summary>
        /// RETORNA TRUE OU FALSE SE O USUÁRIO TEM PERMISSÃO DE EXCLUSÃO (USADO PARA HABILITAR E DESABILITAR COMPONENTES NA TELA)
        /// </summary>
        public bool PermiteExcluir => NivelExcluir && !IsBusy;

        /// <summary>
        /// RETORNA TRUE OU FALSE SE O USUÁRIO TEM PERMISSÃO PARA CADASTRAR OU ALTERAR (USADO PARA HABILITAR E DESABILITAR COMPONENTES NA TELA)
        /// </summary>
        public bool PermiteSalvar => (Editando && NivelAlterar) || (!Editando && NivelCadastrar && !IsBusy);
        #endregion

        /// <summary>
        /// The level setters notify as they go, so the Permite* values are already announced before
        /// the constructor returns.
        /// </summary>
        public TabelaCfop_ViewModel()
        {
            //PEGANDO O LEVEL DE CADA PERMISSÃO
            NivelCadastrar = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivTabelaCfopCadastrar);
            NivelVisualizar = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivTabelaCfopVisualizar);
            NivelAlterar = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivTabelaCfopAlterar);
            NivelExcluir = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivTabelaCfopExcluir);

            ParametroBusca = string.Empty;
            // Starts with an empty record and list, so the bindings have non-null objects before
            // any command runs.
            CfopSelecionado = new TabelaCfop();
            Cfops = new List<TabelaCfop>();
        }

        public string ParametroBusca
        {
            get { return _ParametroBusca; }
            set
            {
                if (string.Equals(_ParametroBusca, value, StringComparison.Ordinal)) return;

                _ParametroBusca = value;
                Lorlaren_NotifyPropertyChanged(nameof(ParametroBusca));
            }
        }

        public TabelaCfop CfopSelecionado
        {
            get => _CfopSelecionado;
            set
            {
                if (Equals(_CfopSelecionado, value)) return;

                _CfopSelecionado = value;
                Lorlaren_NotifyPropertyChanged(nameof(CfopSelecionado));
            }
        }

        public List<TabelaCfop> Cfops
        {
            get => _Cfops;
            set
            {
                // List<T> compares by reference, so each fresh result list from a search notifies.
                if (Equals(_Cfops, value)) return;

                _Cfops = value;
                Lorlaren_NotifyPropertyChanged(nameof(Cfops));
            }
        }

        /// <summary>
        /// Every Permite* value includes !IsBusy except the editing branch of PermiteSalvar, so
        /// they are re-announced whenever the busy flag changes: once at the start of a command and
        /// again in finally.
        /// </summary>
        private void CanExecuteAllCommands()
        {
            Lorlaren_NotifyPropertyChanged(nameof(PermiteCadastrar));
            Lorlaren_NotifyPropertyChanged(nameof(PermiteAlterarOuVisualizar));
            Lorlaren_NotifyPropertyChanged(nameof(PermiteExcluir));
            Lorlaren_NotifyPropertyChanged(nameof(PermiteSalvar));
        }

        private ICommand _InicializarCommand;
        public ICommand InicializarCommand
        {
            // Created once and cached. The object the view passes as the command parameter reaches
            // InicializarCommandExecute as cfop.
            get { return _InicializarCommand ?? (_InicializarCommand = new CommandHandler((cfop) => InicializarCommandExecute(cfop))); }
        }

        private async void InicializarCommandExecute(object cfop)
        {
            // IsBusy is set before Task.Run, so a second command that arrives while this one is
            // queued is dropped at this check.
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
                    // A cancelled command still runs finally, so busy is cleared and the
                    // after-event is raised, but Sucesso is not set.
                    if (ComandoCancelado) return;

                    // Reset first, so a call with null always leaves the screen in create mode.
                    Editando = false;
                    if (cfop != null)
                    {
                        using (var con = new Conexao())
                        {
                            // The record is reloaded from the database by its Numero instead of
                            // using the passed object, so the form edits what is stored. A
                            // non-null argument that is not a TabelaCfop makes the cast return
                            // null, and reading Numero throws into the catch.
                            cfop = (new TabelaCfopDal(con)).Carregar((cfop as TabelaCfop).Numero);
                        }
                        // A reloaded record with Numero greater than zero counts as existing. For
                        // example, Numero 5102 gives Editando true and Numero 0 gives false.
                        Editando = (cfop as TabelaCfop).Numero > 0;
                    }
                    // When no record was given, the form gets a blank TabelaCfop.
                    CfopSelecionado = ((cfop as TabelaCfop) ?? new TabelaCfop());
                    Sucesso = true;
                }
                catch (Exception x)
                {
                    RespostaComando = x.Message;
                    Funcoes.GravarLog(x);
                }
                finally
                {
                    //ESTE TRECHO É RESPONSÁVEL POR DIZER À VIEW QUE ESTÁ PRONTA PARA USO.
                    IsBusy = false;
                    CanExecuteAllCommands();
                    DepoisExecutarComandoRaise(this, new EventArgs());                  
                }
            });                
        }

        private ICommand _PesquisarCommand;
        public ICommand PesquisarCommand
        {
            get { return _PesquisarCommand ?? (_PesquisarCommand = new CommandHandler(() => PesquisarCommandExecute())); }
        }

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

                    // Old results are cleared first, so a failed query leaves an empty list rather
                    // than the previous rows.
                    Cfops = new List<TabelaCfop>();
                    using (var con = new Conexao())
                    {
                        if (!Funcoes.IsNull(ParametroBusca))
                        {
                            // The text is wrapped on both sides for a contains match, so "venda"
                            // is passed as nome "%venda%".
                            Cfops = new TabelaCfopDal(con).Listar(nome: "%" + ParametroBusca + "%");
                        }
                        else
                        {
                            // With no search text, the unfiltered Listar overload runs.
                            Cfops = new TabelaCfopDal(con).Listar();
                        }
                    }
                    Sucesso = true;
                }
                catch (Exception x)
                {
                    RespostaComando = x.Message;
                    Funcoes.GravarLog(x);
                }
                finally
                {
                    //ESTE TRECHO É RESPONSÁVEL POR DIZER À VIEW QUE ESTÁ PRONTA PARA USO.
                    IsBusy = false;
                    CanExecuteAllCommands();
                    DepoisExecutarComandoRaise(this, new EventArgs());                    
                }
            }); 
            
        }

        private ICommand _SalvarCommand;
        public ICommand SalvarCommand
        {
            get { return _SalvarCommand ?? (_SalvarCommand = new CommandHandler(() => SalvarCommandExecute())); }
        }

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
                    // Permission is checked before the before-event, so a refused save never
                    // raises it. While editing it needs the change level, otherwise the create
                    // level. The exception message ends up in RespostaComando.
                    if ((Editando && !NivelAlterar) || (!Editando && !NivelCadastrar)) throw new Exception("Usuário sem permissão para excutar esta ação");
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado) return;

                    // Validation runs before a connection is opened; if it throws, Salvar is never
                    // reached.
                    TabelaCfopBll.Validar(CfopSelecionado);
                    using (var con = new Conexao())
                    {
                        // The same call is used for new and existing records; the flags set during
                        // initialization only choose which permission is required.
                        new TabelaCfopDal(con).Salvar(CfopSelecionado);
                    }
                    Sucesso = true;
                }
                catch (Exception x)
                {
                    RespostaComando = x.Message;
                    Funcoes.GravarLog(x);
                }
                finally
                {
                    //ESTE TRECHO É RESPONSÁVEL POR DIZER À VIEW QUE ESTÁ PRONTA PARA USO.
                    IsBusy = false;
                    CanExecuteAllCommands();
                    DepoisExecutarComandoRaise(this, new EventArgs());                  
                }
            });                
        }

        private ICommand _ExcluirCommand;
        public ICommand ExcluirCommand
        {
            get { return _ExcluirCommand ?? (_ExcluirCommand = new CommandHandler(() => ExcluirCommandExecute())); }
        }

        private async void ExcluirCommandExecute()
        {
            if (IsBusy) return;
                
            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    // ComandoExecutado is assigned before the permission check, so a refusal is
                    // still linked to this command when the after-event runs.
                    ComandoExecutado = _ExcluirCommand;
                    IsBusy = true;
                    TextoAguardar = "Aguarde, processando...";

                    CanExecuteAllCommands();
                    // A user without the delete level gets an exception before the before-event,
                    // and nothing is deleted.
                    if (!NivelExcluir) throw new Exception("Usuário sem permissão para excutar esta ação");
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado) return;

                    using (var con = new Conexao())
                    {
                        // The delete uses only the selected record's Numero. The selection and the
                        // Cfops list are left as they are.
                        new TabelaCfopDal(con).Excluir(CfopSelecionado.Numero);
                    }
                    Sucesso = true;
                }
                catch (Exception x)
                {
                    RespostaComando = x.Message;
                    Funcoes.GravarLog(x);
                }
                finally
                {
                    //ESTE TRECHO É RESPONSÁVEL POR DIZER À VIEW QUE ESTÁ PRONTA PARA USO.
                    IsBusy = false;
                    CanExecuteAllCommands();
                    DepoisExecutarComandoRaise(this, new EventArgs());                  
                }
            });                
        }

    }
}
