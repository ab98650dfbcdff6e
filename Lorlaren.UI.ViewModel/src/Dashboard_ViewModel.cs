/*
 * Loads the sales dashboard's twelve chart series: net sales against cost, and gross sales against
 * returns, each grouped by weekday (String keys), day of month and hour (Int32 keys). Each of the
 * six refresh commands follows the same path: it checks and sets the shared IsBusy flag, moves to
 * a worker thread and records itself in ComandoExecutado. It then raises the before event and
 * stops if that event cancels it, opens a Conexao, calls two DashboardDal queries with the company
 * and date range, and assigns both results to notifying properties. The filters are read when a
 * command runs, not when it is created, so changing them only affects the next refresh. A failure
 * stores its message in RespostaComando and goes to the log, and the finally block resets the busy
 * state and raises the after event.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Lorlaren.Business;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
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
                // The field starts false, so the constructor's assignment raises these
                // notifications only when the permission is granted; when it is denied, the guard
                // returns early and nothing is raised.
                if (_NivelVisualizar == value)
                    return;
                _NivelVisualizar = value;
                Lorlaren_NotifyPropertyChanged("PermiteVisualizar");
                Lorlaren_NotifyPropertyChanged("NivelVisualizar");
            }
        }
        /// <summary>
        /// Until the constructor runs the permission check, this stays false, which keeps
        /// PermiteVisualizar false.
        /// </summary>
        private bool _NivelVisualizar;

        #endregion

        #region Campos de busca
        /// <summary>
        /// This property is derived and has no notification of its own, so CanExecuteAllCommands
        /// raises it whenever IsBusy changes.
        /// </summary>
        public bool PermiteVisualizar => NivelVisualizar && IsNotBusy;

        /// <summary>
        /// Company filter as a plain Id; null is the value the Empresa property turns into a null
        /// argument for every query.
        /// </summary>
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
                Lorlaren_NotifyPropertyChanged("FiltroEmpresa");
            }
        }
        private int? _FiltroEmpresa;

        /// <summary>
        /// Start of the range; commands use only its Date part, so a time of day stored here is
        /// dropped and the range opens at midnight.
        /// </summary>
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
                Lorlaren_NotifyPropertyChanged("FiltroDataInicial");
            }
        }
        private DateTime _FiltroDataInicial;

        /// <summary>
        /// End of the range; commands widen it to the last tick of that day, so a value of day D at
        /// 08:00 still covers D up to 23:59:59.9999999.
        /// </summary>
        public DateTime FiltroDataFinal
        {
            get => _FiltroDataFinal;
            set
            {
                if (DateTime.Equals(_FiltroDataFinal, value))
                    return;
                _FiltroDataFinal = value;
                Lorlaren_NotifyPropertyChanged("FiltroDataFinal");
            }
        }
        private DateTime _FiltroDataFinal;
        #endregion

        /// <summary>
        /// The company of the charts: FiltroEmpresa, or every company when it is empty.
        /// </summary>
        private Empresa Empresa => FiltroEmpresa == null ? null : new Empresa { Id = FiltroEmpresa.Value };

        /// <summary>
        /// The result properties have no equality guard, so each refresh notifies even when the
        /// data is identical. The private setter means only the commands below replace a series.
        /// </summary>
        public Dictionary<String, Decimal> VendaLiquidoSemana { get => _VendaLiquidoSemana; private set { _VendaLiquidoSemana = value; Lorlaren_NotifyPropertyChanged(nameof(VendaLiquidoSemana)); } }
        private Dictionary<String, Decimal> _VendaLiquidoSemana;
        /// <summary>
        /// Filled by the same command and with the same arguments as VendaLiquidoSemana, so the two
        /// weekday series describe the same company and range.
        /// </summary>
        public Dictionary<String, Decimal> CustoLiquidoSemana { get => _CustoLiquidoSemana; private set { _CustoLiquidoSemana = value; Lorlaren_NotifyPropertyChanged(nameof(CustoLiquidoSemana)); } }
        private Dictionary<String, Decimal> _CustoLiquidoSemana;
        /// <summary>
        /// Day-of-month series use Int32 keys, unlike the String keys of the weekday series.
        /// </summary>
        public Dictionary<Int32, Decimal> VendaLiquidoDiaMes { get => _VendaLiquidoDiaMes; private set { _VendaLiquidoDiaMes = value; Lorlaren_NotifyPropertyChanged(nameof(VendaLiquidoDiaMes)); } }
        private Dictionary<Int32, Decimal> _VendaLiquidoDiaMes;
        public Dictionary<Int32, Decimal> CustoLiquidoDiaMes { get => _CustoLiquidoDiaMes; private set { _CustoLiquidoDiaMes = value; Lorlaren_NotifyPropertyChanged(nameof(CustoLiquidoDiaMes)); } }
        private Dictionary<Int32, Decimal> _CustoLiquidoDiaMes;
        public Dictionary<Int32, Decimal> VendaLiquidoHora { get => _VendaLiquidoHora; private set { _VendaLiquidoHora = value; Lorlaren_NotifyPropertyChanged(nameof(VendaLiquidoHora)); } }
        private Dictionary<Int32, Decimal> _VendaLiquidoHora;
        public Dictionary<Int32, Decimal> CustoLiquidoHora { get => _CustoLiquidoHora; private set { _CustoLiquidoHora = value; Lorlaren_NotifyPropertyChanged(nameof(CustoLiquidoHora)); } }
        private Dictionary<Int32, Decimal> _CustoLiquidoHora;
        /// <summary>
        /// The gross series pair sales with returns (Devolucao), where the net series pair sales
        /// with cost.
        /// </summary>
        public Dictionary<String, Decimal> VendaBrutoSemana { get => _VendaBrutoSemana; private set { _VendaBrutoSemana = value; Lorlaren_NotifyPropertyChanged(nameof(VendaBrutoSemana)); } }
        private Dictionary<String, Decimal> _VendaBrutoSemana;
        public Dictionary<String, Decimal> DevolucaoBrutoSemana { get => _DevolucaoBrutoSemana; private set { _DevolucaoBrutoSemana = value; Lorlaren_NotifyPropertyChanged(nameof(DevolucaoBrutoSemana)); } }
        private Dictionary<String, Decimal> _DevolucaoBrutoSemana;
        public Dictionary<Int32, Decimal> VendaBrutoDiaMes { get => _VendaBrutoDiaMes; private set { _VendaBrutoDiaMes = value; Lorlaren_NotifyPropertyChanged(nameof(VendaBrutoDiaMes)); } }
        private Dictionary<Int32, Decimal> _VendaBrutoDiaMes;
        public Dictionary<Int32, Decimal> DevolucaoBrutoDiaMes { get => _DevolucaoBrutoDiaMes; private set { _DevolucaoBrutoDiaMes = value; Lorlaren_NotifyPropertyChanged(nameof(DevolucaoBrutoDiaMes)); } }
        private Dictionary<Int32, Decimal> _DevolucaoBrutoDiaMes;
        public Dictionary<Int32, Decimal> VendaBrutoHora { get => _VendaBrutoHora; private set { _VendaBrutoHora = value; Lorlaren_NotifyPropertyChanged(nameof(VendaBrutoHora)); } }
        private Dictionary<Int32, Decimal> _VendaBrutoHora;
        public Dictionary<Int32, Decimal> DevolucaoBrutoHora { get => _DevolucaoBrutoHora; private set { _DevolucaoBrutoHora = value; Lorlaren_NotifyPropertyChanged(nameof(DevolucaoBrutoHora)); } }
        private Dictionary<Int32, Decimal> _DevolucaoBrutoHora;

        /// <summary>
        /// The constructor dereferences Sessao.Current.Acesso.Empresa, so a session with an access
        /// and a company must exist before this view model is created, or construction throws.
        /// </summary>
        public Dashboard_ViewModel()
        {
            // Permission code 70001 decides whether the dashboard may be viewed at all.
            NivelVisualizar = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivDashboardVisualizar);
            // Filters start at the session's company and today's date, so the first refresh covers
            // a single day.
            FiltroEmpresa = Sessao.Current.Acesso.Empresa.Id;
            // DateTime.Today is local midnight with Kind Local, so both filters start as the same
            // instant.
            FiltroDataInicial = DateTime.Today;
            FiltroDataFinal = DateTime.Today;
        }

        /// <summary>
        /// Called from each command's finally block after IsBusy is reset, so the view re-reads the
        /// flag once the command is done.
        /// </summary>
        private void CanExecuteAllCommands()
        {
            //Para alterar novamente a condição de execução do comando, deve-se avisar, é uma propriedade somente leitura
            Lorlaren_NotifyPropertyChanged("PermiteVisualizar");
        }

        #region Comandos

        #region AtualizarVendaLiquidoSemanaCommand
        /// <summary>
        /// Null until the public getter first runs; the execute method reads this field, not the
        /// property.
        /// </summary>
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
            IsBusy = true;
            // All exceptions in the body are caught, so the await resumes once finally has run,
            // and nothing follows it in this method.
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    // The backing field is already filled at this point, because the command can
                    // only run after its getter has created it, so handlers see the same instance
                    // the view bound to.
                    ComandoExecutado = _AtualizarVendaLiquidoSemanaCommand;
                    // Handlers of the before event can set ComandoCancelado. The check right after
                    // it skips the queries and Sucesso, and the finally block still runs.
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado)
                        return;

                    // The connection is disposed when the block ends, after both queries have run
                    // or when one of them throws.
                    using (var conexao = new Conexao())
                    {
                        var dal = new DashboardDal(conexao);
                        // The range passed is FiltroDataInicial.Date through FiltroDataFinal.Date
                        // plus one day minus one tick. With both filters on day D, the query gets
                        // D 00:00 to D 23:59:59.9999999. Empresa builds a new instance on each
                        // read, so each query gets its own object.
                        VendaLiquidoSemana = dal.VendaLiquidoDiaSemana(Empresa, FiltroDataInicial.Date, FiltroDataFinal.Date.AddDays(1).AddTicks(-1));
                        CustoLiquidoSemana = dal.VendaLiquidoCustoDiaSemana(Empresa, FiltroDataInicial.Date, FiltroDataFinal.Date.AddDays(1).AddTicks(-1));
                    }
                    // Reached only when both queries return. If the cost query throws,
                    // VendaLiquidoSemana already holds new data while CustoLiquidoSemana keeps the
                    // previous series.
                    Sucesso = true;
                }
                catch (Exception ex)
                {
                    // Only the message is kept for the view; the full exception, including its
                    // stack, goes to GravarLog.
                    RespostaComando = ex.Message;
                    Funcoes.GravarLog(ex);
                }
                finally
                {
                    // The finally block runs on success or failure. It clears IsBusy, re-raises
                    // PermiteVisualizar and then raises the after-command event.
                    IsBusy = false;
                    // PermiteVisualizar is re-raised after IsBusy is false, so bindings read the
                    // enabled state again.
                    CanExecuteAllCommands();
                    // The after event is raised last, so its handlers see IsBusy cleared and can
                    // read Sucesso or RespostaComando.
                    DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }

        #endregion

        #region AtualizarVendaLiquidoDiaMesCommand
        /// <summary>
        /// Cache field for the day-of-month net command, created by the getter below on first
        /// access.
        /// </summary>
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
            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    ComandoExecutado = _AtualizarVendaLiquidoDiaMesCommand;
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado)
                        return;

                    using (var conexao = new Conexao())
                    {
                        var dal = new DashboardDal(conexao);
                        // Net sales per day of month over the same widened range as the weekly
                        // query.
                        VendaLiquidoDiaMes = dal.VendaLiquidoDiaMes(Empresa, FiltroDataInicial.Date, FiltroDataFinal.Date.AddDays(1).AddTicks(-1));
                        // The cost series for the same days is fetched on the same open connection
                        // before it is disposed.
                        CustoLiquidoDiaMes = dal.VendaLiquidoCustoDiaMes(Empresa, FiltroDataInicial.Date, FiltroDataFinal.Date.AddDays(1).AddTicks(-1));
                    }
                    // Only set when both day-of-month queries succeed.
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

        #region AtualizarVendaLiquidoHoraCommand
        private ICommand _AtualizarVendaLiquidoHoraCommand;
        public ICommand AtualizarVendaLiquidoHoraCommand
        {
            get
            {
                // As with the other commands, the first access creates the handler and later
                // accesses return the cached one.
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
            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    ComandoExecutado = _AtualizarVendaLiquidoHoraCommand;
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado)
                        return;

                    using (var conexao = new Conexao())
                    {
                        var dal = new DashboardDal(conexao);
                        // Hourly series use Int32 keys; the rows come from DashboardDal, and this
                        // code does not shape them.
                        VendaLiquidoHora = dal.VendaLiquidoHora(Empresa, FiltroDataInicial.Date, FiltroDataFinal.Date.AddDays(1).AddTicks(-1));
                        // Hourly cost is fetched with the same company and range as hourly sales.
                        CustoLiquidoHora = dal.VendaLiquidoCustoHora(Empresa, FiltroDataInicial.Date, FiltroDataFinal.Date.AddDays(1).AddTicks(-1));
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

        #region AtualizarVendaBrutoSemanaCommand
        private ICommand _AtualizarVendaBrutoSemanaCommand;
        public ICommand AtualizarVendaBrutoSemanaCommand
        {
            get
            {
                // Gross weekday command, cached like the net ones.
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
            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    ComandoExecutado = _AtualizarVendaBrutoSemanaCommand;
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado)
                        return;

                    using (var conexao = new Conexao())
                    {
                        var dal = new DashboardDal(conexao);
                        // Gross weekday sales, with String keys like the net weekday series.
                        VendaBrutoSemana = dal.VendaBrutoDiaSemana(Empresa, FiltroDataInicial.Date, FiltroDataFinal.Date.AddDays(1).AddTicks(-1));
                        // Returns per weekday are queried with the same arguments, so the gross
                        // chart pairs sales and returns for one range.
                        DevolucaoBrutoSemana = dal.DevolucaoBrutoDiaSemana(Empresa, FiltroDataInicial.Date, FiltroDataFinal.Date.AddDays(1).AddTicks(-1));
                    }
                    // If the returns query throws, VendaBrutoSemana is already replaced while
                    // DevolucaoBrutoSemana keeps its old value.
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
            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    ComandoExecutado = _AtualizarVendaBrutoDiaMesCommand;
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado)
                        return;

                    using (var conexao = new Conexao())
                    {
                        var dal = new DashboardDal(conexao);
                        // Gross sales per day of month, with Int32 keys.
                        VendaBrutoDiaMes = dal.VendaBrutoDiaMes(Empresa, FiltroDataInicial.Date, FiltroDataFinal.Date.AddDays(1).AddTicks(-1));
                        // The returns-by-day series comes from DevolucaoBrutoMes, called with the
                        // same company and range.
                        DevolucaoBrutoDiaMes = dal.DevolucaoBrutoMes(Empresa, FiltroDataInicial.Date, FiltroDataFinal.Date.AddDays(1).AddTicks(-1));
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

        #region AtualizarVendaBrutoHoraCommand
        private ICommand _AtualizarVendaBrutoHoraCommand;
        public ICommand AtualizarVendaBrutoHoraCommand
        {
            get
            {
                // The hourly gross command is created once and shared by every binding.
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
            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    ComandoExecutado = _AtualizarVendaBrutoHoraCommand;
                    AntesExecutarComandoRaise(this, new EventArgs());
                    // A cancellation from the before event ends the hourly gross refresh before
                    // any connection opens.
                    if (ComandoCancelado)
                        return;

                    using (var conexao = new Conexao())
                    {
                        var dal = new DashboardDal(conexao);
                        // Gross sales per hour over the widened range from FiltroDataInicial.Date
                        // to the last tick of FiltroDataFinal's day.
                        VendaBrutoHora = dal.VendaBrutoHora(Empresa, FiltroDataInicial.Date, FiltroDataFinal.Date.AddDays(1).AddTicks(-1));
                        // Returns per hour use the same arguments as the hourly sales query.
                        DevolucaoBrutoHora = dal.DevolucaoBrutoHora(Empresa, FiltroDataInicial.Date, FiltroDataFinal.Date.AddDays(1).AddTicks(-1));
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
                    // Clearing IsBusy here lets the next refresh pass the busy guard, whether this
                    // one succeeded, failed or was cancelled.
                    IsBusy = false;
                    CanExecuteAllCommands();
                    // Raised after the busy state is restored, as in every other command of this
                    // view model.
                    DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }

        #endregion

        #endregion
    }
}
