/*
 * Backs the local configuration screen: InicializarCommand places an editable ConfiguracaoLocal,
 * built from ConfiguracaoLocal.Current, in ConfiguracaoAtual, and AplicarCommand writes that
 * edited instance back as the new Current. When a session is logged in, applying also stores a Log
 * entry with the configuration before and after the change as indented JSON. Both commands follow
 * the same busy, before-event, cancellation and finally sequence.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Newtonsoft.Json;
using Lorlaren.Business;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Tools;

namespace Lorlaren.UI.ViewModel
{
    /// <summary>
    /// ViewModel que auxilia os comandos da tela da configuração local
    /// </summary>
    public sealed class ConfiguracaoLocal_ViewModel : Base_ViewModel
    {
        #region Construtores
        /// <summary>
        /// Construtor Default
        /// </summary>
        public ConfiguracaoLocal_ViewModel()
        {
        }
        #endregion Construtores

        #region Propriedades

        #region ConfiguracaoAtual

        private ConfiguracaoLocal _ConfiguracaoAtual;
        public ConfiguracaoLocal ConfiguracaoAtual
        {
            get
            {
                return _ConfiguracaoAtual;
            }
            set
            {
                if (Equals(_ConfiguracaoAtual, value))
                    return;
                _ConfiguracaoAtual = value;
                Lorlaren_NotifyPropertyChanged(nameof(ConfiguracaoAtual));
            }
        }

        #endregion ConfiguracaoAtual

        /// <summary>
        /// Only ConfiguracaoAtual is refreshed. This view model exposes no permission flags.
        /// </summary>
        private void CanExecuteAllCommands()
        {
            Lorlaren_NotifyPropertyChanged(nameof(ConfiguracaoAtual));
        }
        #endregion Propriedades

        #region InicializarCommand

        private ICommand _InicializarCommand;
        /// <summary>
        /// Comando usado para inicializar os campos da tela. 
        /// </summary>
        public ICommand InicializarCommand
        {
            get
            {
                return _InicializarCommand ?? (_InicializarCommand = new CommandHandler(() => InicializarCommandExecute()));
            }
        }

        /// <summary>
        /// execução do InicializarCommand
        /// </summary>
        private async void InicializarCommandExecute()
        {
            // A second request while a command is running is ignored. Setting IsBusy before
            // Task.Run closes this gap before control returns at the await.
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

                    // Binding a new instance keeps edits on screen off the object held in
                    // ConfiguracaoLocal.Current until AplicarCommand runs.
                    ConfiguracaoAtual = new ConfiguracaoLocal(ConfiguracaoLocal.Current);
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

        #region AplicarCommand

        private ICommand _AplicarCommand;
        /// <summary>
        /// Comando usado para alterar a configuração do dispositivo. 
        /// </summary>
        public ICommand AplicarCommand
        {
            get
            {
                return _AplicarCommand ?? (_AplicarCommand = new CommandHandler(() => AplicarCommandExecute()));
            }
        }

        /// <summary>
        /// execução do AplicarCommand
        /// </summary>
        private async void AplicarCommandExecute()
        {
            if (IsBusy)
                return;

            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, salvando...";
                    CanExecuteAllCommands();
                    ComandoExecutado = _AplicarCommand;
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado)
                        return;

                    // The audit entry is written only for a logged-in session. Without a session,
                    // the configuration is applied with no log.
                    if (Sessao.Current.IsLogado)
                    {
                        // Current is serialized here, before it is replaced below, so "[Antes]"
                        // holds the old values and "[Depois]" holds the edited ones.
                        Log log = new Log()
                        {
                            Origem = "Configurações Locais",
                            Operacao = TipoOperacaoLog.Alteracao,
                            Descricao = "[Antes]" + Environment.NewLine + JsonConvert.SerializeObject(ConfiguracaoLocal.Current, Formatting.Indented)
                              + Environment.NewLine + "[Depois]" + Environment.NewLine + JsonConvert.SerializeObject(ConfiguracaoAtual, Formatting.Indented)
                        };
                        using (Conexao conexao = new Conexao())
                        {
                            new LogDal(conexao).Salvar(log);
                        }
                    }

                    // Runs only after any log save succeeds. If that save throws, the catch is
                    // reached and Current keeps its previous value. Building a new instance means
                    // later edits to ConfiguracaoAtual are not made on the object that is now
                    // Current.
                    ConfiguracaoLocal.Current = new ConfiguracaoLocal(ConfiguracaoAtual);
                    Sucesso = true;
                }
                catch (Exception ex)
                {
                    // Errors are not rethrown. The message is placed in RespostaComando for the
                    // screen and the exception is logged.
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

        #endregion AplicarCommand

    }
}
