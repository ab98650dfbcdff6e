/*
 * Holds the form state for creating or editing one SubGrupoProduto. The constructor decides the
 * mode from whether a subgroup was passed and which instance is bound. Its single command
 * validates the bound subgroup on a worker thread. It uses the same busy guard, cancellable
 * before-event, error logging and after-event as the other view models, and it stores nothing
 * itself.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Lorlaren.Business;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Tools;

namespace Lorlaren.UI.ViewModel
{
    public class SubGrupoProduto_ViewModel : Base_ViewModel
    {
        #region Construtor
        /// <summary>
        /// With null the form starts a new record, so Editando is false and a fresh SubGrupoProduto
        /// is bound. Otherwise the passed instance itself is bound, so edits made through the form
        /// land on the caller's object.
        /// </summary>
        public SubGrupoProduto_ViewModel(SubGrupoProduto sub = null)
        {
            Editando = sub != null;
            SubGrupoProdutoSelecionado = sub ?? new SubGrupoProduto();
        }
        #endregion

        #region Propriedades

        /// <summary>
        /// Formulário está sendo alterado
        /// </summary>
        public bool Editando
        {
            get => _Editando;
            set
            {
                if (_Editando == value) { return; }
                _Editando = value;
                Lorlaren_NotifyPropertyChanged(nameof(Editando));
            }
        }

        /// <summary>
        /// Model selecionada
        /// </summary>
        public SubGrupoProduto SubGrupoProdutoSelecionado
        {
            get => _SubGrupoProdutoSelecionado;
            set
            {
                if (Equals(_SubGrupoProdutoSelecionado, value)) { return; }
                _SubGrupoProdutoSelecionado = value;
                Lorlaren_NotifyPropertyChanged(nameof(SubGrupoProdutoSelecionado));
            }
        }

        #endregion

        #region Commands
        /// <summary>
        /// Comando para alterar os estados dos
        /// botões quando varia a propriedade ocupado
        /// </summary>
        private void CanExecuteAllCommands()
        {
            // Raises notification for IsBusy and IsNotBusy after the command changes the busy
            // state, so bound controls update.
            Lorlaren_NotifyPropertyChanged(nameof(IsBusy));
            Lorlaren_NotifyPropertyChanged(nameof(IsNotBusy));
        }


        /// <summary>
        /// Comando para confirmar
        /// </summary>
        public ICommand ConfirmarCommand
        {
            get
            {
                return _ConfirmarCommand ??
                       (_ConfirmarCommand = new CommandHandler(ConfirmarCommandExecute));
            }
        }

        /// <summary>
        /// valida o subgrupo selecionado
        /// </summary>
        private async void ConfirmarCommandExecute()
        {
            // The check and set run before Task.Run on the calling thread, so repeated clicks
            // while validating return immediately.
            if (IsBusy) { return; }

            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    ComandoExecutado = _ConfirmarCommand;
                    TextoAguardar = "Aguarde, confirmando...";
                    CanExecuteAllCommands();
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado) { return; }

                    // Only validates. No Conexao is opened here, so Sucesso = true means the data
                    // passed SubGrupoProdutoBll.Validar, not that it was saved.
                    SubGrupoProdutoBll.Validar(SubGrupoProdutoSelecionado);

                    Sucesso = true;
                }
                catch (Exception e)
                {
                    // A validation failure reaches the caller only as this message, with Sucesso
                    // left unset.
                    RespostaComando = e.Message;
                    Funcoes.GravarLog(e);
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

        #region Variaveis

        private bool _Editando;

        private SubGrupoProduto _SubGrupoProdutoSelecionado;

        private ICommand _ConfirmarCommand;

        #endregion
    }
}
