/*
 * Runs the CEST lookup screen. Three search strings bound to the view decide which TabelaCestDal
 * query runs, and the rows come back through Tabelas. PesquisarCommand does the query on a worker
 * thread: it sets the busy flag, raises the before-event (which can cancel the search), and in
 * every outcome clears the flag and raises the after-event. When the query fails, the error is
 * logged and its message is left in RespostaComando.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Tools;

namespace Lorlaren.UI.ViewModel
{
    /// <summary>
    /// ViewModel responsável pela tabela de CEST
    /// </summary>
    public class TabelaCest_ViewModel : Base_ViewModel
    {
        private string _CestBusca;
        private string _NcmBusca;
        private string _NomeBusca;
        private TabelaCest _TabelaSelecionada;
        private List<TabelaCest> _Tabelas;



        /// <summary>
        /// Filters start as empty strings, not null; Tabelas and TabelaSelecionada stay null until
        /// a search or a selection sets them.
        /// </summary>
        public TabelaCest_ViewModel()
        {
            CestBusca = string.Empty;
            NcmBusca = string.Empty;
            NomeBusca = string.Empty;
        }

        public string CestBusca
        {
            get { return _CestBusca; }
            set
            {
                // The comparison is ordinal, so a change of case alone, such as "abc" to "ABC",
                // counts as a change and notifies.
                if (string.Equals(_CestBusca, value, StringComparison.Ordinal)) return;

                _CestBusca = value;
                Lorlaren_NotifyPropertyChanged(nameof(CestBusca));
            }
        }

        public string NcmBusca
        {
            get { return _NcmBusca; }
            set
            {
                if (string.Equals(_NcmBusca, value, StringComparison.Ordinal)) return;


                _NcmBusca = value;
                Lorlaren_NotifyPropertyChanged(nameof(NcmBusca));
            }
        }

        public string NomeBusca
        {
            get { return _NomeBusca; }
            set
            {
                if (string.Equals(_NomeBusca, value, StringComparison.Ordinal)) return;


                _NomeBusca = value;
                Lorlaren_NotifyPropertyChanged(nameof(NomeBusca));
            }
        }

        public TabelaCest TabelaSelecionada
        {
            get { return _TabelaSelecionada; }
            set
            {
                if (Equals(_TabelaSelecionada, value)) return;


                _TabelaSelecionada = value;
                Lorlaren_NotifyPropertyChanged("TabelaSelecionada");
            }
        }

        public List<TabelaCest> Tabelas
        {
            get { return _Tabelas; }
            set
            {
                // List<T> compares by reference, so every new list from a search notifies, while
                // changing the same list instance in place would not.
                if (Equals(_Tabelas, value)) return;


                _Tabelas = value;
                Lorlaren_NotifyPropertyChanged(nameof(Tabelas));
            }
        }

        private void CanExecuteAllCommands()
        {
            Lorlaren_NotifyPropertyChanged(nameof(IsBusy));
            Lorlaren_NotifyPropertyChanged(nameof(IsNotBusy));
        }

        private ICommand _PesquisarCommand;
        public ICommand PesquisarCommand
        {
            get { return _PesquisarCommand ?? (_PesquisarCommand = new CommandHandler(() => PesquisarCommandExecute())); }
        }

        private async void PesquisarCommandExecute()
        {
            // IsBusy is set before the work goes to the thread pool, so a second click that
            // arrives before the task starts is already rejected here.
            if (IsBusy) return;
            
            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    ComandoExecutado = this.PesquisarCommand;
                    TextoAguardar = "Aguarde, pesquisando...";

                    CanExecuteAllCommands();
                    AntesExecutarComandoRaise(this, new EventArgs());
                    // Returning here still runs the finally block, so a cancelled search clears
                    // the busy flag and raises the after-event, but never sets Sucesso.
                    if (ComandoCancelado) return;

                    // Old results are cleared before querying, so if a query throws the view is
                    // left with an empty list rather than stale rows.
                    Tabelas = new List<TabelaCest>();
                    using (var con = new Conexao())
                    {
                        // The filters are exclusive and checked in the order CEST, NCM, name. With
                        // CestBusca "123" and NomeBusca "agua", only the CEST query runs.
                        if (!Funcoes.IsNull(CestBusca))
                        {
                            Tabelas = new TabelaCestDal(con).ListarPeloCest(CestBusca);
                        }
                        else if (!Funcoes.IsNull(NcmBusca))
                        {
                            Tabelas = new TabelaCestDal(con).ListarPeloNcm(NcmBusca);
                        }
                        else
                        {
                            // The name filter gets a trailing "%", so "agua" is sent as "agua%".
                            // An empty NomeBusca is sent as string.Empty with no "%".
                            Tabelas = new TabelaCestDal(con).ListarPeloNome(Funcoes.IsNull(NomeBusca) ? string.Empty : NomeBusca + "%");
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
                    IsBusy = false;
                    CanExecuteAllCommands();
                    DepoisExecutarComandoRaise(this, new EventArgs());                  
                }
            }); 
        }

    }
}
