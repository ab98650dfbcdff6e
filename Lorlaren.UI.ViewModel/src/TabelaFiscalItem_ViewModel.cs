/*
 * Confirms one fiscal table item by checking it with TabelaFiscalItemBll.Validar on a worker
 * thread. It uses the same busy, before-event, cancel and after-event sequence as the other view
 * models, and does no database work. A failed check shows up only as a logged exception and a
 * message in RespostaComando.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Lorlaren.Business;
using Lorlaren.Core.Model;
using Lorlaren.Tools;

namespace Lorlaren.UI.ViewModel
{
    /// <summary>
    /// ViewModel responsável por validar a confirmação do item da tabela fiscal
    /// </summary>
    public class TabelaFiscalItem_ViewModel : Base_ViewModel
    {
        private TabelaFiscalItem _ItemSelecionado;

        /// <summary>
        /// With no argument, the screen works on a new empty item, so ItemSelecionado is never null
        /// after construction.
        /// </summary>
        public TabelaFiscalItem_ViewModel(TabelaFiscalItem item = null)
        {
            ItemSelecionado = item ?? new TabelaFiscalItem();
        }

        public TabelaFiscalItem ItemSelecionado
        {
            get => _ItemSelecionado;
            set
            {
                if (Equals(_ItemSelecionado, value)) return;

                _ItemSelecionado = value;
                Lorlaren_NotifyPropertyChanged(nameof(ItemSelecionado));
            }
        }

        /// <summary>
        /// Re-announces IsBusy and IsNotBusy so bindings refresh at the start and in finally.
        /// </summary>
        private void CanExecuteAllCommands()
        {
            Lorlaren_NotifyPropertyChanged(nameof(IsBusy));
            Lorlaren_NotifyPropertyChanged(nameof(IsNotBusy));
        }

        private ICommand _ConfirmarCommand;
        public ICommand ConfirmarCommand
        {
            get { return _ConfirmarCommand ?? (_ConfirmarCommand = new CommandHandler(() => ConfirmarCommandExecute())); }
        }

        private async void ConfirmarCommandExecute()
        {
            if (IsBusy) return;
                
            // The flag is set before Task.Run, so a repeated click is dropped while the task is
            // still queued.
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
                    // A cancel skips validation; finally still clears busy and raises the
                    // after-event.
                    if (ComandoCancelado) return;
                        
                    //VALIDA O ITEM
                    TabelaFiscalItemBll.Validar(ItemSelecionado);
                    // Reached only if Validar returns without throwing, so Sucesso true means the
                    // item passed validation.
                    Sucesso = true;
                }
                catch (Exception x)
                {
                    RespostaComando = x.Message;
                    Funcoes.GravarLog(x);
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
