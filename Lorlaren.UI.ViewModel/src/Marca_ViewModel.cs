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
    /// <summary>
    /// Brand screen: search, create or edit, and delete, each gated by a session access level read
    /// in the constructor.
    /// </summary>
    public class Marca_ViewModel : Base_ViewModel
    {
        #region Variaveis/Propriedades
        private bool _NivelCadastrar;
        /// <summary>
        /// Each Nivel setter raises the Permite properties computed from it, because those have no
        /// backing field of their own.
        /// </summary>
        private bool NivelCadastrar
        {
            get { return _NivelCadastrar; }
            set
            {
                if (_NivelCadastrar == value)
                    return;

                _NivelCadastrar = value;
                Lorlaren_NotifyPropertyChanged(nameof(PermiteCadastrar));
                Lorlaren_NotifyPropertyChanged(nameof(PermiteSalvar));
                Lorlaren_NotifyPropertyChanged(nameof(NivelCadastrar));
            }
        }

        private bool _NivelAlterar;
        private bool NivelAlterar
        {
            get { return _NivelAlterar; }
            set
            {
                if (_NivelAlterar == value)
                    return;

                _NivelAlterar = value;
                Lorlaren_NotifyPropertyChanged(nameof(PermiteAlterarOuVisualizar));
                Lorlaren_NotifyPropertyChanged(nameof(PermiteSalvar));
                Lorlaren_NotifyPropertyChanged(nameof(NivelAlterar));
            }
        }

        private bool _NivelVisualizar;
        private bool NivelVisualizar
        {
            get { return _NivelVisualizar; }
            set
            {
                if (_NivelVisualizar == value)
                    return;

                _NivelVisualizar = value;
                Lorlaren_NotifyPropertyChanged(nameof(PermiteAlterarOuVisualizar));
                Lorlaren_NotifyPropertyChanged(nameof(NivelVisualizar));
            }
        }

        private bool _NivelExcluir;
        private bool NivelExcluir
        {
            get { return _NivelExcluir; }
            set
            {
                if (_NivelExcluir == value)
                    return;

                _NivelExcluir = value;
                Lorlaren_NotifyPropertyChanged(nameof(PermiteExcluir));
                Lorlaren_NotifyPropertyChanged(nameof(NivelExcluir));
            }
        }

        private bool _Editando;
        /// <summary>
        /// True only after InicializarCommand loads a brand with Id &gt; 0. It decides whether
        /// saving needs NivelAlterar or NivelCadastrar.
        /// </summary>
        private bool Editando
        {
            get { return _Editando; }
            set
            {
                if (_Editando == value)
                    return;

                _Editando = value;
                Lorlaren_NotifyPropertyChanged(nameof(PermiteSalvar));
                Lorlaren_NotifyPropertyChanged(nameof(Editando));
            }
        }

        public bool PermiteCadastrar
        {
            get
            {
                return NivelCadastrar && !IsBusy;
            }
        }

        public bool PermiteAlterarOuVisualizar
        {
            get
            {
                return (NivelVisualizar || NivelAlterar) && !IsBusy;
            }
        }

        public bool PermiteExcluir
        {
            get
            {
                return NivelExcluir && !IsBusy;
            }
        }

        public bool PermiteSalvar
        {
            get
            {
                // Editing an existing brand requires NivelAlterar; a new one requires
                // NivelCadastrar.
                return (Editando && NivelAlterar) || (!Editando && NivelCadastrar && !IsBusy);
            }
        }

        private String _ParametroBusca;
        public String ParametroBusca
        {
            get
            {
                return _ParametroBusca;
            }

            set
            {
                if (String.Equals(_ParametroBusca, value, StringComparison.Ordinal))
                    return;

                _ParametroBusca = value;
                Lorlaren_NotifyPropertyChanged(nameof(ParametroBusca));
            }
        }

        private Marca _MarcaSelecionada;
        public Marca MarcaSelecionada
        {
            get
            {
                return _MarcaSelecionada;
            }

            set
            {
                if (Equals(_MarcaSelecionada, value))
                    return;

                _MarcaSelecionada = value;
                Lorlaren_NotifyPropertyChanged(nameof(MarcaSelecionada));
            }
        }

        private List<Marca> _Marcas;
        public List<Marca> Marcas
        {
            get
            {
                return _Marcas;
            }

            set
            {
                if (Equals(_Marcas, value))
                    return;

                _Marcas = value;
                Lorlaren_NotifyPropertyChanged(nameof(Marcas));
            }
        }
        #endregion

        #region Construtor
        public Marca_ViewModel()
        {
            // Access levels are read once here; changes to the session afterwards do not reach
            // this instance.
            NivelCadastrar = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivMarcaCadastrar);
            NivelVisualizar = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivMarcaVisualizar);
            NivelAlterar = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivMarcaAlterar);
            NivelExcluir = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivMarcaExcluir);

            // Starts as an empty string rather than null; it is passed to the query in
            // PesquisarCommandExecute.
            ParametroBusca = string.Empty;
            MarcaSelecionada = new Marca();
            Marcas = new List<Marca>();
        }

        /// <summary>
        /// IsBusy changes do not notify the Permite properties, so this is called on entry to and
        /// exit from every command.
        /// </summary>
        private void CanExecuteAllCommands()
        {
            Lorlaren_NotifyPropertyChanged("PermiteCadastrar");
            Lorlaren_NotifyPropertyChanged("PermiteAlterarOuVisualizar");
            Lorlaren_NotifyPropertyChanged("PermiteExcluir");
            Lorlaren_NotifyPropertyChanged("PermiteSalvar");
        }
        #endregion

        #region PesquisarCommand

        private ICommand _PesquisarCommand;
        public ICommand PesquisarCommand
        {
            get
            {
                return _PesquisarCommand ?? (_PesquisarCommand = new CommandHandler(() => PesquisarCommandExecute()));
            }
        }
        private async void PesquisarCommandExecute()
        {
            if (IsBusy)
                return;

            // Set before Task.Run so a repeated click is rejected by the guard while the task is
            // starting.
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
                    if (ComandoCancelado)
                        return;

                    using (var conexao = new Conexao())
                    {
                        // A value is sent as a prefix pattern, e.g. "Ab" becomes "Ab%". A value
                        // IsNull accepts is sent as an empty string.
                        Marcas = new MarcaDal(conexao).Listar((ParametroBusca.IsNull()) ? string.Empty : ParametroBusca + "%");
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

        #region SalvarCommand

        private ICommand _SalvarCommand;
        public ICommand SalvarCommand
        {
            get
            {
                return _SalvarCommand ?? (_SalvarCommand = new CommandHandler(() => SalvarCommandExecute()));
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
                    ComandoExecutado = _SalvarCommand;

                    // Permission is checked again here, independent of the PermiteSalvar binding.
                    // Throwing skips AntesExecutarComando, but finally still raises
                    // DepoisExecutarComando.
                    if ((Editando && !NivelAlterar) || (!Editando && !NivelCadastrar))
                        throw new Exception("Usuário sem permissão para excutar esta ação");

                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado)
                        return;

                    // Validation runs before any connection is opened; its exception message
                    // reaches the user through RespostaComando.
                    MarcaBll.Validar(MarcaSelecionada);

                    using (var conexao = new Conexao())
                    {
                        new MarcaDal(conexao).Salvar(MarcaSelecionada);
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
                return _ExcluirCommand ?? (_ExcluirCommand = new CommandHandler(() => ExcluirCommandExecute()));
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
                    ComandoExecutado = _ExcluirCommand;
                    IsBusy = true;
                    TextoAguardar = "Aguarde, processando...";
                    CanExecuteAllCommands();

                    if (!NivelExcluir)
                        throw new Exception("Usuário sem permissão para excutar esta ação");

                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado)
                        return;

                    using (var conexao = new Conexao())
                    {
                        // Deletion uses only MarcaSelecionada.Id; other edited fields of the
                        // selected brand play no part.
                        new MarcaDal(conexao).Excluir(MarcaSelecionada.Id);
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

        #region InicializarCommand
        private ICommand _InicializarCommand;
        public ICommand InicializarCommand
        {
            get
            {
                // The command parameter is forwarded as the brand to load; null means a new brand.
                return _InicializarCommand ?? (_InicializarCommand = new CommandHandler((marca) => InicializarCommandExecute(marca)));
            }
        }
        private async void InicializarCommandExecute(object marca)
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

                    // With no parameter, Editando keeps its previous value and a blank Marca is
                    // selected. With one, the brand is reloaded by Id so the screen shows the
                    // stored state rather than the list row.
                    if (marca != null)
                    {
                        using (var conexao = new Conexao())
                        {
                            marca = new MarcaDal(conexao).Carregar((marca as Marca).Id);
                        }

                        // An Id of 0 or less is treated as a new record, so saving then requires
                        // NivelCadastrar.
                        Editando = (marca as Marca).Id > 0;
                    }

                    MarcaSelecionada = (marca as Marca) ?? new Marca();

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
    }
}
