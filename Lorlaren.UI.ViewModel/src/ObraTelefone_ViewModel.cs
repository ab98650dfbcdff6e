/*
 * A view model for editing a single ObraTelefone. The constructor decides between editing a given
 * phone and creating a new one. ConfirmarCommand validates the phone on a pool thread through
 * ObraTelefoneBll and, if validation passes, exposes it through Tag with Sucesso set. Errors
 * become RespostaComando and are logged, and finally always clears IsBusy and raises the
 * after-event.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using Lorlaren.Business;

namespace Lorlaren.UI.ViewModel
{
    public class ObraTelefone_ViewModel : Base_ViewModel
    {
        #region Propriedades

        private bool _editando;
        /// <summary>
        /// Set only by the constructor: true when an existing phone is passed in, false for a new
        /// one.
        /// </summary>
        public bool Editando { get => _editando; private set { if (this._editando == value) return; this._editando = value; this.Lorlaren_NotifyPropertyChanged(nameof(Editando)); } }

        private ObraTelefone _telefoneSelecionado;
        public ObraTelefone TelefoneSelecionado { get => this._telefoneSelecionado; set { if (Object.Equals(this._telefoneSelecionado, value)) return; this._telefoneSelecionado = value; this.Lorlaren_NotifyPropertyChanged(nameof(TelefoneSelecionado)); } }

        #endregion

        #region Outros

        public ObraTelefone_ViewModel(ObraTelefone telefone = null)
        {
            this.Editando = telefone != null;
            // Without an argument the selection is a fresh ObraTelefone, so TelefoneSelecionado is
            // never null after construction.
            this.TelefoneSelecionado = telefone ?? new ObraTelefone();
        }

        /// <summary>
        /// Raises notifications for both IsBusy and IsNotBusy so bindings re-read the busy state.
        /// </summary>
        private void CanExecuteAllCommands()
        {
            this.Lorlaren_NotifyPropertyChanged(nameof(this.IsBusy));
            this.Lorlaren_NotifyPropertyChanged(nameof(this.IsNotBusy));
        }

        #endregion

        #region ConfirmarCommand

        private ICommand _ConfirmarCommand = null;
        public ICommand ConfirmarCommand { get => this._ConfirmarCommand ?? (this._ConfirmarCommand = new CommandHandler(() => this.ConfirmarCommandExecute())); }
        private async void ConfirmarCommandExecute()
        {
            if (this.IsBusy) return;
            this.IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    this.IsBusy = true;
                    this.ComandoExecutado = _ConfirmarCommand;
                    TextoAguardar = "Aguarde, confirmando...";
                    this.CanExecuteAllCommands();
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado) return;
                    // If Validar throws, the catch stores its message, and Tag and Sucesso are
                    // left unset.
                    ObraTelefoneBll.Validar(this.TelefoneSelecionado);

                    // Reached only after validation passes, so Tag holds the confirmed phone only
                    // on success.
                    this.Tag = this.TelefoneSelecionado;
                    Sucesso = true;
                }
                catch (Exception ex)
                {
                    RespostaComando = ex.Message;
                    Funcoes.GravarLog(ex);
                }
                finally
                {
                    this.IsBusy = false;
                    this.CanExecuteAllCommands();
                    DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }

        #endregion
    }
}
