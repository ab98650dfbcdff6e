/*
 * Lists the average-cost history of one Produto, newest first, into Custos for display. The
 * constructor stores the product and immediately runs ListarCommand, which queries
 * ProdutoCustoMedioDal on a worker thread using the same busy guard, cancellable before-event,
 * error logging and after-event sequence as the other view models.
 */
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Lorlaren.UI.ViewModel
{
    public class ProdutoCustoMedio_ViewModel : Base_ViewModel
    {
        public Produto ProdutoSelecionado
        {
            get => ProdutoSelecionadoPrivado;
            set {
                if (Equals(ProdutoSelecionadoPrivado, value)) return;
                ProdutoSelecionadoPrivado = value;
                Lorlaren_NotifyPropertyChanged(nameof(ProdutoSelecionado));
            }
        }
        private Produto ProdutoSelecionadoPrivado;

        public System.Collections.Generic.List<ProdutoCustoMedio> Custos
        {
            get => _Custos;
            set {
                if (Equals(_Custos, value)) return;
                _Custos = value;
                Lorlaren_NotifyPropertyChanged(nameof(Custos));
            }
        }
        private System.Collections.Generic.List<ProdutoCustoMedio> _Custos;

        public ProdutoCustoMedio_ViewModel(Produto produto)
        {
            ProdutoSelecionado = produto;
            // The listing is async void, so the constructor returns before the query finishes and
            // Custos stays null until it completes.
            ListarCommand.Execute(null);
        }

        public ICommand ListarCommand => _ListarCommand ?? (_ListarCommand = new CommandHandler(() => ListarCommandExecute()));
        private ICommand _ListarCommand;

        private async void ListarCommandExecute()
        {
            if (IsBusy) return;

            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    ComandoExecutado = _ListarCommand;
                    TextoAguardar = "Aguarde, listando...";

                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado) return;

                    using (var _Conexao = new Conexao())
                    {
                        // Sorted newest first; entries with the same DataHora come out by Id
                        // descending, e.g. Ids 7 and 9 at one timestamp list as 9 then 7.
                        Custos = new ProdutoCustoMedioDal(_Conexao).Listar(ProdutoSelecionado)
                                                                 .OrderByDescending(h => h.DataHora)
                                                                 .ThenByDescending(h => h.Id)
                                                                 .ToList();
                    }
                    Sucesso = true;
                }
                catch (Exception _Ex)
                {
                    RespostaComando = _Ex.Message;
                    Funcoes.GravarLog(_Ex);
                }
                finally
                {
                    // Runs on success, error and cancellation alike, so the busy state is always
                    // released.
                    IsBusy = false;
                    DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }
    }
}
