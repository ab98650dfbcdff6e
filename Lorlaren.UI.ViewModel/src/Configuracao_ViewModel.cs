/*
 * Backs the general settings screen: InicializarCommand creates a Configuracao with NovaInstancia
 * and fills it through ConfiguracaoBll.Carregar, and SalvarCommand saves that same instance inside
 * a transaction. After a successful commit it reloads Configuracao.Current. Both commands run in
 * the background behind the IsBusy guard, raise the before and after events, honor
 * ComandoCancelado, and report failures through RespostaComando.
 */
using System;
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
    /// ViewModel que auxilia os comandos da tela das configurações gerais.
    /// </summary>
    public sealed class Configuracao_ViewModel : Base_ViewModel
    {

        #region Propriedades
        #region ConfiguracaoSelecionada

        private Configuracao _ConfiguracaoSelecionada;
        public Configuracao ConfiguracaoSelecionada
        {
            get
            {
                return _ConfiguracaoSelecionada;
            }
            set
            {
                if (Equals(_ConfiguracaoSelecionada, value))
                    return;
                _ConfiguracaoSelecionada = value;
                Lorlaren_NotifyPropertyChanged(nameof(ConfiguracaoSelecionada));
            }
        }
        #endregion ConfiguracaoSelecionada
        #endregion Propriedades


        #region Construtores

        public Configuracao_ViewModel()
        {
        }

        #endregion Construtores

        private void CanExecuteAllCommands()
        {
            
        }

        #region InicializarCommand

        private ICommand _InicializarCommand;
        /// <summary>
        /// Comando usado para inicializar os parametros da tela. 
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
            // Returns without doing anything if another command is running. IsBusy is set before
            // Task.Run so that the guard holds as soon as control returns at the await.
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
                    ComandoExecutado = _InicializarCommand;
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado)
                        return;

                    // A fresh instance is bound first, and Carregar then fills that same object,
                    // so the screen edits a separate object from Configuracao.Current.
                    ConfiguracaoSelecionada = Configuracao.NovaInstancia();
                    ConfiguracaoBll.Carregar(ConfiguracaoSelecionada);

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

        #region SalvarCommand

        private ICommand _SalvarCommand;
        /// <summary>
        /// Comando usado para salvar as configurações no banco de dados, 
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
                    TextoAguardar = "Aguarde, salvando...";
                    CanExecuteAllCommands();
                    ComandoExecutado = _SalvarCommand;
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado)
                        return;

                    using (Conexao conexao = new Conexao())
                    {
                        // The save runs inside an explicit transaction. Commit is reached only if
                        // ConfiguracaoBll.Salvar returns without throwing.
                        conexao.StartTransaction();
                        ConfiguracaoBll.Salvar(ConfiguracaoSelecionada, conexao);

                        conexao.Commit();
                    }
                    // Current is reloaded only after a successful commit, so a failed save leaves
                    // it untouched.
                    ConfiguracaoBll.Carregar(Configuracao.Current);
                    Sucesso = true;
                }
                catch (Exception ex)
                {
                    // The exception message is shown through RespostaComando and logged, and
                    // finally still clears IsBusy and raises the "after" event.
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

    }
}
