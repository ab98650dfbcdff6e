using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Lorlaren.Business;
using Lorlaren.Core.Dal;
using Lorlaren.Tools;

namespace Lorlaren.UI.ViewModel
{
    /// <summary>
    /// View model for the sales dashboard. It holds the company and date filters and the net and
    /// gross refresh commands, all gated by the view permission read at construction.
    /// </summary>
    public class Dashboard_ViewModel
        : Base_ViewModel
    {
        #region Private's
        /// <summary>
        /// PermiteVisualizar is also raised here because that read-only property is derived from
        /// this flag, and bindings would otherwise keep the old value.
        /// </summary>
        private bool NivelVisualizar
        {
            get => _NivelVisualizar;
            set
            {
                if (_NivelVisualizar == value)
                    return;
                _NivelVisualizar = value;
                NotifyPropertyChanged("PermiteVisualizar");
                NotifyPropertyChanged("NivelVisualizar");
            }
        }
        private bool _NivelVisualizar;

        #endregion

        #region Campos de busca
        /// <summary>
        /// This property is derived and has no notification of its own, so CanExecuteAllCommands
        /// raises it whenever IsBusy changes.
        /// </summary>
        public bool PermiteVisualizar => NivelVisualizar && IsNotBusy;

        public int? FiltroEmpresa
        {
            get => _FiltroEmpresa;
            set
            {
                // Nullable.Equals treats two nulls as equal, so clearing an already empty company
                // filter raises nothing.
                if (Nullable.Equals(_FiltroEmpresa, value))
                    return;
                _FiltroEmpresa = value;
                NotifyPropertyChanged("FiltroEmpresa");
            }
        }
        private int? _FiltroEmpresa;

        public DateTime FiltroDataInicial
        {
            get => _FiltroDataInicial;
            set
            {
                // DateTime.Equals compares ticks only, so the same instant with a different Kind
                // counts as unchanged and raises nothing.
                if (DateTime.Equals(_FiltroDataInicial, value))
                    return;
                _FiltroDataInicial = value;
                NotifyPropertyChanged("FiltroDataInicial");
            }
        }
        private DateTime _FiltroDataInicial;

        public DateTime FiltroDataFinal
        {
            get => _FiltroDataFinal;
            set
            {
                if (DateTime.Equals(_FiltroDataFinal, value))
                    return;
                _FiltroDataFinal = value;
                NotifyPropertyChanged("FiltroDataFinal");
            }
        }
        private DateTime _FiltroDataFinal;
        #endregion

        public Dashboard_ViewModel()
        {
            // Permission code 70001 decides whether the dashboard may be viewed at all.
            NivelVisualizar = Sessao.Current.PermiteAcesso(70001);
            // Filters start at the session's company and today's date, so the first refresh covers
            // a single day.
            FiltroEmpresa = Sessao.Current.Acesso.Empresa.Id;
            FiltroDataInicial = DateTime.Today;
            FiltroDataFinal = DateTime.Today;
        }

        private void CanExecuteAllCommands()
        {
            //Para alterar novamente a condição de execução do comando, deve-se avisar, é uma propriedade somente leitura
            Lorlaren_NotifyPropertyChanged("PermiteVisualizar");
        }

        #region Comandos

        #region AtualizarVendaLiquidoSemanaCommand
        private ICommand _AtualizarVendaLiquidoSemanaCommand;
        public ICommand AtualizarVendaLiquidoSemanaCommand
        {
            get
            {
                // The command is created on first access and cached, so every binding gets the
                // same instance.
                return _AtualizarVendaLiquidoSemanaCommand ?? (_AtualizarVendaLiquidoSemanaCommand = new CommandHandler(() =>
                      {
                          AtualizarVendaLiquidoSemanaCommandExecute();
                      }));
            }
        }

        /// <summary>
        /// This is async void, so no caller can await it or observe a failure; the task body
        /// catches everything into RespostaComando and the log.
        /// </summary>
        private async void AtualizarVendaLiquidoSemanaCommandExecute()
        {
            // A request is ignored while any command of this view model is running.
            if (IsBusy)
                return;
            // The body runs on a thread-pool thread, so property changes raised inside it come
            // from off the UI thread.
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                }
                catch (Exception ex)
                {
                    RespostaComando = ex.Message;
                    Funcoes.GravarLog(ex);
                }
                finally
                {
                    // The finally block runs on success or failure. It clears IsBusy, re-raises
                    // PermiteVisualizar and then raises the after-command event.
                    IsBusy = false;
                    CanExecuteAllCommands();
                    DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }

        #endregion

        #region AtualizarVendaLiquidoDiaMesCommand
        private ICommand _AtualizarVendaLiquidoDiaMesCommand;
        public ICommand AtualizarVendaLiquidoDiaMesCommand
        {
            get
            {
                return _AtualizarVendaLiquidoDiaMesCommand ?? (_AtualizarVendaLiquidoDiaMesCommand = new CommandHandler(() =>
                      {
                          AtualizarVendaLiquidoDiaMesCommandExecute();
                      }));
            }
        }

        /// <summary>
        /// Same flow as the net weekly refresh: busy guard, worker thread, and the same cleanup in
        /// finally.
        /// </summary>
        private async void AtualizarVendaLiquidoDiaMesCommandExecute()
        {
            if (IsBusy)
                return;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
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

        #region AtualizarVendaLiquidoHoraCommand
        private ICommand _AtualizarVendaLiquidoHoraCommand;
        public ICommand AtualizarVendaLiquidoHoraCommand
        {
            get
            {
                return _AtualizarVendaLiquidoHoraCommand ?? (_AtualizarVendaLiquidoHoraCommand = new CommandHandler(() =>
                      {
                          AtualizarVendaLiquidoHoraCommandExecute();
                      }));
            }
        }

        /// <summary>
        /// Same flow as the net weekly refresh.
        /// </summary>
        private async void AtualizarVendaLiquidoHoraCommandExecute()
        {
            if (IsBusy)
                return;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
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

        #region AtualizarVendaBrutoSemanaCommand
        private ICommand _AtualizarVendaBrutoSemanaCommand;
        public ICommand AtualizarVendaBrutoSemanaCommand
        {
            get
            {
                return _AtualizarVendaBrutoSemanaCommand ?? (_AtualizarVendaBrutoSemanaCommand = new CommandHandler(() =>
                      {
                          AtualizarVendaBrutoSemanaCommandExecute();
                      }));
            }
        }

        /// <summary>
        /// Same flow as the net weekly refresh.
        /// </summary>
        private async void AtualizarVendaBrutoSemanaCommandExecute()
        {
            if (IsBusy)
                return;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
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

        #region AtualizarVendaBrutoDiaMesCommand
        private ICommand _AtualizarVendaBrutoDiaMesCommand;
        public ICommand AtualizarVendaBrutoDiaMesCommand
        {
            get
            {
                return _AtualizarVendaBrutoDiaMesCommand ?? (_AtualizarVendaBrutoDiaMesCommand = new CommandHandler(() =>
                      {
                          AtualizarVendaBrutoDiaMesCommandExecute();
                      }));
            }
        }

        /// <summary>
        /// Same flow as the net weekly refresh.
        /// </summary>
        private async void AtualizarVendaBrutoDiaMesCommandExecute()
        {
            if (IsBusy)
                return;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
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

        #region AtualizarVendaBrutoHoraCommand
        private ICommand _AtualizarVendaBrutoHoraCommand;
        public ICommand AtualizarVendaBrutoHoraCommand
        {
            get
            {
                return _AtualizarVendaBrutoHoraCommand ?? (_AtualizarVendaBrutoHoraCommand = new CommandHandler(() =>
                      {
                          AtualizarVendaBrutoHoraCommandExecute();
                      }));
            }
        }

        /// <summary>
        /// Same flow as the net weekly refresh.
        /// </summary>
        private async void AtualizarVendaBrutoHoraCommandExecute()
        {
            if (IsBusy)
                return;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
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

        #endregion
    }
}
