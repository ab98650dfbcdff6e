/*
 * Backs an address form. It holds the address being created or edited and offers two commands: one
 * validates the address and one fills it from a CEP lookup. Both commands follow the base view
 * model's pattern: check IsBusy, run on a background task, raise the before-event and stop if
 * ComandoCancelado is set, then report through Sucesso or RespostaComando. In the finally block
 * they clear IsBusy and raise the after-event. The lookup changes the address object in place, so
 * the view sees the new fields through the same EnderecoSelecionado instance.
 */
using Lorlaren.ConsultaPublica;
using Lorlaren.Business;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using System;
using System.Windows.Input;

namespace Lorlaren.UI.ViewModel {
    public class Endereco_ViewModel : Base_ViewModel {

        #region Construtores 

        /// <summary>
        /// Passing an address puts the model in edit mode on that same instance; passing null
        /// starts a new, empty Endereco with Editando false.
        /// </summary>
        public Endereco_ViewModel(Endereco endereco = null) {
            Editando = endereco != null;
            ConsultarCRM = false;
            EnderecoSelecionado = endereco ?? new Endereco();
        }

        #endregion

        #region Propriedades (públicas)

        private bool _Editando;
        private Endereco _EnderecoSelecionado;
        private bool _ConsultarCRM;

        public bool Editando {
            get { return _Editando; }
            private set {
                if (_Editando == value)
                    return;
                _Editando = value;
                Lorlaren_NotifyPropertyChanged();
            }
        }

        public bool ConsultarCRM {
            get { return _ConsultarCRM; }
            set {
                if (_ConsultarCRM == value)
                    return;
                _ConsultarCRM = value;
                Lorlaren_NotifyPropertyChanged();
            }
        }

        public Endereco EnderecoSelecionado {
            get { return _EnderecoSelecionado; }
            set {
                // object.Equals is true for the same reference or for two nulls, so assigning the
                // current address again raises no notification.
                if (object.Equals(_EnderecoSelecionado, value))
                    return;
                _EnderecoSelecionado = value;
                Lorlaren_NotifyPropertyChanged();
            }
        }

        #endregion

        #region Comandos 

        private ICommand _ConfirmarCommand;
        private ICommand _BuscaCepCommand;

        /// <summary>
        /// Announces IsBusy and IsNotBusy again so that bindings which enable controls from them
        /// re-read their state at the start and end of each command.
        /// </summary>
        private void CanExecuteAllCommands() {
            Lorlaren_NotifyPropertyChanged(nameof(IsBusy));
            Lorlaren_NotifyPropertyChanged(nameof(IsNotBusy));
        }

        public ICommand ConfirmarCommand {
            get { return _ConfirmarCommand ?? (_ConfirmarCommand = new CommandHandler(() => ConfirmarCommandExecute())); }
        }

        private async void ConfirmarCommandExecute() {
            if (IsBusy)
                return;

            // Set on the calling thread before the task starts, so a second invocation that
            // arrives before the task runs already hits the guard above.
            IsBusy = true;
            await System.Threading.Tasks.Task.Run(() => {
                try {
                    IsBusy = true;
                    ComandoExecutado = _ConfirmarCommand;
                    TextoAguardar = "Aguarde, confirmando...";
                    CanExecuteAllCommands();
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado)
                        return;
                    // Sucesso is set only when Validar returns normally; any exception it throws
                    // skips that line, and its message becomes RespostaComando and is logged.
                    EnderecoBll.Validar(EnderecoSelecionado);
                    Sucesso = true;
                } catch (Exception ex) {
                    RespostaComando = ex.Message;
                    ex.GravarLog();
                } finally {
                    // The finally block also runs after the early return on ComandoCancelado, so a
                    // cancelled command still clears IsBusy and raises the after-event.
                    IsBusy = false;
                    CanExecuteAllCommands();
                    DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }

        public ICommand BuscaCepCommand {
            get { return _BuscaCepCommand ?? (_BuscaCepCommand = new CommandHandler(() => BuscaCepCommandExecute())); }
        }

        private async void BuscaCepCommandExecute() {
            if (IsBusy)
                return;

            IsBusy = true;
            await System.Threading.Tasks.Task.Run(() => {
                try {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, buscando...";
                    CanExecuteAllCommands();
                    ComandoExecutado = _BuscaCepCommand;
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado)
                        return;
                    // The public CEP lookup fills street, district and the local city record
                    // of the address in place. False means the CEP does not exist.
                    if (BuscarCepService.ConsultarCep(EnderecoSelecionado)) {
                        Sucesso = true;
                        RespostaComando = "Endereço encontrado com sucesso";
                    } else
                        RespostaComando = "CEP não encontrado";
                } catch (Exception ex) {
                    RespostaComando = ex.Message;
                    ex.GravarLog();
                } finally {
                    IsBusy = false;
                    CanExecuteAllCommands();
                    DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }

        #endregion
    }
}
