/*
 * Drives a screen listing the company's NF-e distribution records (NSUs). It searches stored rows
 * with in-memory filters, fetches new NSUs, downloads XMLs, sends manifestation events, posts
 * notes as incoming documents and toggles the ignored flag. Every command handler returns at once
 * if IsBusy and runs its work in Task.Run. It raises the before-event and stops if
 * ComandoCancelado is set, then in finally clears IsBusy, re-notifies the Permite* flags and
 * raises the after-event. Permission levels are read once in the constructor and combined with
 * IsNotBusy for binding. Batch actions read NSusSelecionados; the ignore toggle reads
 * NsuSelecionado.
 */
using Lorlaren.Business;
using Lorlaren.Business.Extensions;
using Lorlaren.Core;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Extensions;
using Lorlaren.Core.Model;
using Lorlaren.DFe;
using Lorlaren.Excel.Comparator;
using Lorlaren.Tools;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Lorlaren.UI.ViewModel
{
    public class DfeNfeNsu_ViewModel : Base_ViewModel
    {
        #region Permissões

        /// <summary>
        /// Permission level for fetching NSUs. The setter also notifies PermiteCarregarNsus because
        /// that flag is computed from this value and has no setter of its own. The other Nivel*
        /// properties below follow the same pattern for their own Permite* flag.
        /// </summary>
        private Boolean NivelCarregarNsu
        {
            get => _NivelCarregarNsu;
            set
            {
                if (_NivelCarregarNsu == value)
                    return;

                _NivelCarregarNsu = value;

                Lorlaren_NotifyPropertyChanged(nameof(PermiteCarregarNsus));
                Lorlaren_NotifyPropertyChanged(nameof(NivelCarregarNsu));
            }
        }
        private Boolean _NivelCarregarNsu;

        private Boolean NivelManifestar
        {
            get => _NivelManifestar;
            set
            {
                if (_NivelManifestar == value)
                    return;

                _NivelManifestar = value;

                Lorlaren_NotifyPropertyChanged(nameof(PermiteManifestar));
                Lorlaren_NotifyPropertyChanged(nameof(NivelManifestar));
            }
        }
        private Boolean _NivelManifestar;

        private Boolean NivelDownloadXml
        {
            get => _NivelDownloadXml;
            set
            {
                if (_NivelDownloadXml == value)
                    return;

                _NivelDownloadXml = value;

                Lorlaren_NotifyPropertyChanged(nameof(PermiteDownloadXml));
                Lorlaren_NotifyPropertyChanged(nameof(NivelDownloadXml));
            }
        }
        private Boolean _NivelDownloadXml;

        private Boolean NivelLancarEntrada
        {
            get => _NivelLancarEntrada;
            set
            {
                if (_NivelLancarEntrada == value)
                    return;

                _NivelLancarEntrada = value;

                Lorlaren_NotifyPropertyChanged(nameof(PermiteLancarEntrada));
                Lorlaren_NotifyPropertyChanged(nameof(NivelLancarEntrada));
            }
        }
        private Boolean _NivelLancarEntrada;

        private Boolean NivelIgnorarNsu
        {
            get => _NivelIgnorarNsu;
            set
            {
                if (_NivelIgnorarNsu == value)
                    return;

                _NivelIgnorarNsu = value;

                Lorlaren_NotifyPropertyChanged(nameof(PermiteIgnorarNsu));
                Lorlaren_NotifyPropertyChanged(nameof(NivelIgnorarNsu));
            }
        }
        private Boolean _NivelIgnorarNsu;

        /// <summary>
        /// Each Permite* flag is true only when the user holds that level and the base reports
        /// IsNotBusy, so the flags are read-only. CanExecuteAllCommands re-raises them at the start
        /// and end of every command so bindings pick up the busy change.
        /// </summary>
        public Boolean PermiteCarregarNsus => NivelCarregarNsu && IsNotBusy;
        public Boolean PermiteManifestar => NivelManifestar && IsNotBusy;
        public Boolean PermiteDownloadXml => NivelDownloadXml && IsNotBusy;
        public Boolean PermiteLancarEntrada => NivelLancarEntrada && IsNotBusy;
        public Boolean PermiteIgnorarNsu => NivelIgnorarNsu && IsNotBusy;

        #endregion /Permissões/

        #region Filtros

        /// <summary>
        /// The search defaults to the last 15 days, from today minus 15 up to today. Both initial
        /// values are computed once, when the view model is created.
        /// </summary>
        private DateTime _FiltroDataI = DateTime.Today.AddDays(-15);
        public DateTime FiltroDataI
        {
            get => _FiltroDataI;
            set
            {
                if (DateTime.Equals(_FiltroDataI, value))
                    return;

                _FiltroDataI = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroDataI));
            }
        }
        private DateTime _FiltroDataF = DateTime.Today;
        /// <summary>
        /// Treated as a whole day: the search widens it to the last tick of its date, so the time
        /// part never cuts rows off that day.
        /// </summary>
        public DateTime FiltroDataF
        {
            get => _FiltroDataF;
            set
            {
                if (DateTime.Equals(_FiltroDataF, value))
                    return;

                _FiltroDataF = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroDataF));
            }
        }
        private string _FiltroEmitente = string.Empty;
        /// <summary>
        /// Matched as a substring of the issuer's name, ignoring accents and case. The match is
        /// skipped while Funcoes.IsNull is true for this value.
        /// </summary>
        public String FiltroEmitente
        {
            get => _FiltroEmitente;
            set
            {
                if (String.Equals(_FiltroEmitente, value, StringComparison.Ordinal))
                    return;

                _FiltroEmitente = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroEmitente));
            }
        }
        private Int64? _FiltroNumero;
        /// <summary>
        /// Null means any number; otherwise only rows whose NfeNumero equals this value are kept.
        /// </summary>
        public Int64? FiltroNumero
        {
            get => _FiltroNumero;
            set
            {
                if (Nullable.Equals(_FiltroNumero, value))
                    return;

                _FiltroNumero = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroNumero));
            }
        }
        private Boolean _FiltroOcultarEventos = true;
        /// <summary>
        /// When true, rows whose IsNfe is false are dropped from the search result.
        /// </summary>
        public Boolean FiltroOcultarEventos
        {
            get => _FiltroOcultarEventos;
            set
            {
                if (_FiltroOcultarEventos == value)
                    return;

                _FiltroOcultarEventos = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroOcultarEventos));
            }
        }

        private Boolean _FiltroOcultarCancelados = true;
        public Boolean FiltroOcultarCancelados
        {
            get => _FiltroOcultarCancelados;
            set
            {
                if (_FiltroOcultarCancelados == value)
                    return;

                _FiltroOcultarCancelados = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroOcultarCancelados));
            }
        }

        private Boolean _FiltroOcultarJaLancados = true;
        public Boolean FiltroOcultarJaLancados
        {
            get => _FiltroOcultarJaLancados;
            set
            {
                if (_FiltroOcultarJaLancados == value)
                    return;

                _FiltroOcultarJaLancados = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroOcultarJaLancados));
            }
        }
        private Boolean _FiltroOcultarIgnorados = true;
        /// <summary>
        /// When true, rows flagged IsIgnorado are dropped from the search result. Toggling the flag
        /// through IgnorarNsuCommand does not reload the list, so the change shows only after the
        /// next search.
        /// </summary>
        public Boolean FiltroOcultarIgnorados
        {
            get => _FiltroOcultarIgnorados;
            set
            {
                if (_FiltroOcultarIgnorados == value)
                    return;

                _FiltroOcultarIgnorados = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroOcultarIgnorados));
            }
        }
        #endregion /Filtros/

        #region Construtor
        /// <summary>
        /// Each permission level is looked up once here, so a change to the user's access is not
        /// seen until a new view model is built. Entry posting and ignoring use the NF-entrada
        /// levels, not the NSU ones.
        /// </summary>
        public DfeNfeNsu_ViewModel() : base()
        {
            NivelCarregarNsu = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivDfeNfeNsuCarregarNsu);
            NivelManifestar = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivDfeNfeNsuManifestar);
            NivelDownloadXml = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivDfeNfeNsuDownloadXml);

            NivelLancarEntrada = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivDfeNfentradaCadastrar);
            NivelIgnorarNsu = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivDfeNfentradaIgnorarNsu);

            // The list starts empty, so the fallback always yields a blank DfeNfeNsu.
            // NsuSelecionado is therefore non-null from the start, and IgnorarNsuCommandExecute
            // can dereference it even before any search.
            Nsus = new List<DfeNfeNsu>();
            NsuSelecionado = Nsus?.FirstOrDefault() ?? new DfeNfeNsu();
           
        }
        #endregion

        private DfeNfeNsu _NsuSelecionado;
        public DfeNfeNsu NsuSelecionado
        {
            get => _NsuSelecionado;
            set
            {
                if (Object.Equals(_NsuSelecionado, value))
                    return;

                _NsuSelecionado = value;
                Lorlaren_NotifyPropertyChanged(nameof(NsuSelecionado));
            }
        }

        private List<DfeNfeNsu> _Nsus;
        /// <summary>
        /// Object.Equals on a List compares references, so only assigning a different list raises
        /// the change; changing items inside the same list does not. The search always assigns a
        /// fresh list built by ToList.
        /// </summary>
        public List<DfeNfeNsu> Nsus
        {
            get => _Nsus;
            set
            {
                if (Object.Equals(_Nsus, value))
                    return;

                _Nsus = value;
                Lorlaren_NotifyPropertyChanged(nameof(Nsus));
            }
        }

        private List<DfeNfeNsu> _NSusSelecionados;
        /// <summary>
        /// Batch selection read by the download, manifest and posting commands. It starts null, so
        /// those commands hit an exception in their LINQ Select, which their catch turns into the
        /// response text, if they run before the view sets it.
        /// </summary>
        public List<DfeNfeNsu> NSusSelecionados
        {
            get => _NSusSelecionados;
            set
            {
                if (Object.Equals(_NSusSelecionados, value))
                    return;

                _NSusSelecionados = value;
                Lorlaren_NotifyPropertyChanged(nameof(NSusSelecionados));
            }
        }

        private decimal _TotalSelecionado = 0;
        /// <summary>
        /// Set by the search to the sum of NfeValor over every row loaded for the date range. The
        /// sum is taken before the issuer, number and flag filters, with a null value counted as
        /// zero; for values 100, null and 50 it becomes 150.
        /// </summary>
        public decimal TotalSelecionado
        {
            get => _TotalSelecionado;
            set
            {
                if (Decimal.Equals(_TotalSelecionado, value))
                    return;

                _TotalSelecionado = value;
                Lorlaren_NotifyPropertyChanged(nameof(TotalSelecionado));
            }
        }

        private Dfe _DfeSelecionado;
        public Dfe DfeSelecionado
        {
            get => _DfeSelecionado;
            set
            {
                if (Object.Equals(_DfeSelecionado, value))
                    return;

                _DfeSelecionado = value;
                Lorlaren_NotifyPropertyChanged(nameof(DfeSelecionado));
            }
        }

        /// <summary>
        /// Mirrors the NF-e service's progress into the wait text. It expects the sender to
        /// implement IEstadoAtual; the as-cast yields null otherwise, and reading EstadoAtual then
        /// throws.
        /// </summary>
        void _ServicoNfe_EstadoAtualChanged(object sender, EventArgs e)
        {
            TextoAguardar = (sender as IEstadoAtual).EstadoAtual;
        }

        /// <summary>
        /// Re-raises change notifications for every Permite* flag and for Nsus, so bindings re-read
        /// them after IsBusy flips. It does not touch the commands themselves.
        /// </summary>
        private void CanExecuteAllCommands()
        {
            Lorlaren_NotifyPropertyChanged(nameof(PermiteCarregarNsus));
            Lorlaren_NotifyPropertyChanged(nameof(PermiteManifestar));
            Lorlaren_NotifyPropertyChanged(nameof(PermiteDownloadXml));
            Lorlaren_NotifyPropertyChanged(nameof(PermiteLancarEntrada));
            Lorlaren_NotifyPropertyChanged(nameof(PermiteIgnorarNsu));

            Lorlaren_NotifyPropertyChanged(nameof(Nsus));
        }

        #region Commands
        #region Pesquisar Command
        /// <summary>
        /// Created on first read and cached, so the view and ComandoExecutado always hold the same
        /// instance. The before and after handlers can compare against it to tell which command
        /// ran.
        /// </summary>
        ICommand _PesquisarCommand;
        public ICommand PesquisarCommand
        {
            get
            {
                if (_PesquisarCommand == null)
                    _PesquisarCommand = new Tools.CommandHandler(() => PesquisarCommandExecute());
                return _PesquisarCommand;
            }
        }

        /// <summary>
        /// Loads the stored NSUs for the session's company in the date range, then filters them in
        /// memory. Unlike the action commands below, it has no permission check of its own.
        /// </summary>
        private async void PesquisarCommandExecute()
        {
            if (IsBusy)
                return;

            // Set here on the calling thread, before Task.Run, so a second click arriving before
            // the task starts already sees IsBusy and returns.
            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, pesquisando...";
                    CanExecuteAllCommands();

                    // Recorded before the before-event so its handlers know which command is about
                    // to run.
                    ComandoExecutado = _PesquisarCommand;

                    // A handler can set ComandoCancelado to stop the command. The return still
                    // passes through finally, so IsBusy is cleared and the after-event is raised.
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado)
                        return;

                    using (Conexao conexao = new Conexao())
                    {
                        // The end date becomes its date plus one day minus one tick, the last tick
                        // of that day, so every row stamped on FiltroDataF is included whatever
                        // time FiltroDataF carries.
                        var carregados = new DfeNfeNsuDal(conexao).Listar(empresa: Sessao.Current.Acesso.Empresa, datai: FiltroDataI, dataf: FiltroDataF.Date.AddDays(1).AddTicks(-1));
                        decimal outTotalSelecioando = carregados.Sum(n => n.NfeValor ?? 0M);
                        // A row survives only if it passes every check. The first failing check
                        // returns false and the remaining ones are not evaluated.
                        Nsus = carregados
                            .Where(n =>
                            {
                                if ((n.IsNfe == false) && (FiltroOcultarEventos == true))
                                    return false;

                                // Both sides are stripped of accents and lowercased before
                                // Contains, so a filter typed without accents still finds issuer
                                // names written with them.
                                if (Funcoes.IsNull(FiltroEmitente) == false && Funcoes.RemoverAcentos(n.EmienteRazaoSocial, false).ToLower().Contains(Funcoes.RemoverAcentos(FiltroEmitente, false).ToLower()) == false)
                                    return false;

                                if (FiltroNumero != null && n.NfeNumero != FiltroNumero.Value)
                                    return false;

                                if ((FiltroOcultarIgnorados == true) && (n.IsIgnorado == true))
                                    return false;

                                return true;
                            })
                            .ToList();

                        TotalSelecionado = outTotalSelecioando;
                    }

                    Sucesso = true;
                }
                catch (Exception ex)
                {
                    // Any failure ends here: its message becomes the command response and the
                    // exception is logged. Sucesso is not set to true on this path.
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

        #endregion /Pesquisar/

        #region CarregarNsus Command
        ICommand _CarregarNsusCommand;
        public ICommand CarregarNsusCommand
        {
            get
            {
                if (_CarregarNsusCommand == null)
                    _CarregarNsusCommand = new Tools.CommandHandler(() => CarregarNsusCommandExecute());
                return _CarregarNsusCommand;
            }
        }

        /// <summary>
        /// Pulls new NSUs from the NF-e service for the session's company, either through an
        /// external console or in-process. The in-process path repeats while each pass raises the
        /// highest stored NSU.
        /// </summary>
        private async void CarregarNsusCommandExecute()
        {
            if (IsBusy)
                return;

            IsBusy = true;
            // The lambda is async so Task.Delay can be awaited. Task.Run returns a task for the
            // whole lambda, so the outer await ends only after the loop finishes.
            await Task.Run(async () =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, processando...";
                    CanExecuteAllCommands();

                    ComandoExecutado = _CarregarNsusCommand;
                    // Permission is checked before the before-event, so for a denied user that
                    // event is never raised. The after-event still is, from finally, and the
                    // denial message lands in RespostaComando.
                    if (NivelCarregarNsu == false)
                        throw new Exception("Usuário sem permissão para excutar esta ação");

                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado)
                        return;

                    if (ConfiguracaoLocal.Current.ConfiguracaoDfe.UsarConsoleDFe)
                    {
                        var console = new ConsoleDFe("NFe_CarregarNsu");
                        console.Execute();
                        // RespostaComando takes TextoAguardar as it stands when the console
                        // returns.
                        RespostaComando = TextoAguardar;
                    }
                    else
                    {
                        TextoAguardar = "Carregando ultimo NSU em memória";
                        long antesUltimoNsu = 0, ultimoNsu = 0;

                        using (Conexao conexao = new Conexao())
                            ultimoNsu = new DfeNfeNsuDal(conexao).Ultimo(Sessao.Current.Acesso.Empresa)?.Nsu ?? 0;

                        var retryOnce = false;

                        using (var _servico = new Lorlaren.DFe.Nfe(DfeModelo.NFe, Sessao.Current.Acesso.Empresa))
                        {
                            _servico.EstadoAtualChanged += _ServicoNfe_EstadoAtualChanged;

                            // Example: the stored last NSU is 100 and the call stores rows up to
                            // 150. Since 150 > 100, the loop waits 3 s and calls again from 150;
                            // if that pass stores nothing, the reread is still 150 and the loop
                            // ends.
                            do
                            {
                                antesUltimoNsu = ultimoNsu;
                                try
                                {
                                    _servico.CarregarNsu(ultimoNsu);
                                }
                                catch
                                {
                                    // Only a failure on the first call propagates. Once a pass has
                                    // advanced, a failing call is swallowed and the reread
                                    // decides; if nothing new was stored, the loop ends quietly.
                                    if (retryOnce == false)
                                        throw;
                                }

                                using (Conexao conexao = new Conexao())
                                    ultimoNsu = new DfeNfeNsuDal(conexao).Ultimo(Sessao.Current.Acesso.Empresa)?.Nsu ?? 0;

                                if (ultimoNsu > antesUltimoNsu)
                                {
                                    // Waits 3 seconds between consecutive service calls for as
                                    // long as NSUs keep arriving.
                                    await Task.Delay(3000);
                                    retryOnce = true;
                                }
                            }
                            while (ultimoNsu > antesUltimoNsu);
                        }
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
        #endregion /CarregarNsus/

        #region DownloadXml Command
        ICommand _DownloadXmlCommand;
        public ICommand DownloadXmlCommand
        {
            get
            {
                if (_DownloadXmlCommand == null)
                    _DownloadXmlCommand = new Tools.CommandHandler(() => DownloadXmlCommandExecute());
                return _DownloadXmlCommand;
            }
        }

        /// <summary>
        /// Downloads the XML of each selected note, skipping keys whose stored XML already holds
        /// the nfeProc envelope, through the console or the in-process service.
        /// </summary>
        private async void DownloadXmlCommandExecute()
        {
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

                    ComandoExecutado = _DownloadXmlCommand;
                    if (NivelDownloadXml == false)
                        throw new Exception("Usuário sem permissão para excutar esta ação");

                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado)
                        return;

                    // Cleared so warnings from an earlier run do not carry over. This run's
                    // warnings accumulate from here and end up as the response.
                    AvisosComando = string.Empty;
                    // Keys are reduced to their digits and deduplicated, so two rows for the same
                    // note yield one download.
                    var nfesChaves = NSusSelecionados.Select(x => Funcoes.OnlyNumber(x.NfeChave)).Distinct().ToList();

                    TextoAguardar = "Validando pré-existencia do(s) XML(s) na base de dados";

                    int index = 0;

                    using (Conexao conexao = new Conexao())
                    {
                        // After RemoveAt the index stays put, because the next key shifts into
                        // that slot. With keys A, B, C where only B is complete, B is removed at
                        // index 1 and C, now at index 1, is checked next.
                        while (index < nfesChaves.Count)
                        {
                            var chave = nfesChaves[index];
                            var xmlExiste = new DfeXmlDal(conexao).Carregar(chave);

                            if (xmlExiste != null)
                            {
                                // The comparison is case-insensitive through ToLower. A stored XML
                                // without that tag stays in the list and is downloaded again.
                                if (xmlExiste.XmlContent.ToLower().Contains($"<nfeproc"))
                                {
                                    AvisosComando += $"Já havia um xml com a tag <nfeProc> ligado à chave \"{xmlExiste.ChaveAcesso}\"." + Environment.NewLine;
                                    nfesChaves.RemoveAt(index);
                                    continue;
                                }
                            }

                            index++;
                        }
                    }

                    // When every key was already complete, no download is attempted and the
                    // response holds only the warnings.
                    if (nfesChaves.Any())
                    {
                        if (ConfiguracaoLocal.Current.ConfiguracaoDfe.UsarConsoleDFe)
                        {
                            // Keys reach the console joined by semicolons inside double quotes;
                            // keys A and B give "A;B".
                            var console = new ConsoleDFe("NFe_DownloadXml", complemento: $"\"{string.Join(";", nfesChaves)}\"");
                            console.Execute();
                            AvisosComando += console.Respostas;
                        }
                        else
                        {
                            string outErro = string.Empty;
                            using (var _servico = new Lorlaren.DFe.Nfe(DfeModelo.NFe, Sessao.Current.Acesso.Empresa))
                            {
                                _servico.EstadoAtualChanged += _ServicoNfe_EstadoAtualChanged;
                                // Errors come back through the ref string rather than as
                                // exceptions, and are appended to the warnings.
                                _servico.DownloadXmls(nfesChaves.ToArray(), ref outErro);
                            }
                            AvisosComando += outErro;
                        }
                    }

                    RespostaComando = AvisosComando;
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
        #endregion /DownloadXml/

        #region Manifestar Command
        ICommand _ManifestarCommand;
        public ICommand ManifestarCommand
        {
            get
            {
                if (_ManifestarCommand == null)
                    _ManifestarCommand = new Tools.CommandHandler((tipoEvento) => ManifestarCommandExecute(tipoEvento));
                return _ManifestarCommand;
            }
        }

        /// <summary>
        /// Sends a manifestation event, its code given by the command parameter, for every selected
        /// note.
        /// </summary>
        private async void ManifestarCommandExecute(object tipoEvento)
        {
            if (IsBusy)
                return;

            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, pesquisando...";
                    CanExecuteAllCommands();

                    ComandoExecutado = _ManifestarCommand;
                    if (NivelManifestar == false)
                        throw new Exception("Usuário sem permissão para excutar esta ação");

                    string ds = string.Empty;
                    using (var _servico = new Lorlaren.DFe.Nfe(DfeModelo.NFe, Sessao.Current.Acesso.Empresa))
                    {
                        // The service is opened here only to look up the event code in
                        // DicionarioEventos and is disposed at once. Convert.ToInt64 turns a null
                        // parameter into 0 and throws on text that is not a number. An unknown
                        // code raises ArgumentException; all of these end in the catch.
                        if (!_servico.DicionarioEventos.TryGetValue(Convert.ToInt64(tipoEvento), out ds))
                            throw new ArgumentException("Tipo de evento não suportado");
                    }

                    // Set before the before-event as "code - description", so its handlers can
                    // show which event is about to be sent.
                    AvisosComando = $"{tipoEvento} - {ds}";
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado)
                        return;

                    string outRetorno = string.Empty;
                    // Same digit-only, deduplicated key list as the download uses, passed as an
                    // array.
                    var chaveNfes = NSusSelecionados.Select(x => Funcoes.OnlyNumber(x.NfeChave)).Distinct().ToArray();

                    // Console output is appended to AvisosComando. Only the in-process path fills
                    // outRetorno, which becomes RespostaComando.
                    if (ConfiguracaoLocal.Current.ConfiguracaoDfe.UsarConsoleDFe)
                    {
                        var console = new ConsoleDFe($"NFe_Manifestar_{tipoEvento}", complemento: $"\"{string.Join(";", chaveNfes)}\"");
                        console.Execute();
                        AvisosComando += console.Respostas;
                    }
                    else
                    {
                        using (var _servico = new Lorlaren.DFe.Nfe(DfeModelo.NFe, Sessao.Current.Acesso.Empresa))
                        {
                            // The event code goes as Int64, and the service reports its result
                            // text through outRetorno.
                            _servico.Manifestar(chaveNfes, Convert.ToInt64(tipoEvento), ref outRetorno);
                        }
                    }

                    RespostaComando = outRetorno;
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
        #endregion /Manifestar/

        #region LancarEntrada Command
        ICommand _LancarEntradaCommand;
        public ICommand LancarEntradaCommand
        {
            get
            {
                if (_LancarEntradaCommand == null)
                    _LancarEntradaCommand = new Tools.CommandHandler((tipoEvento) => LancarEntradaCommandExecute(tipoEvento));
                return _LancarEntradaCommand;
            }
        }

        private async void LancarEntradaCommandExecute(object tipoEvento)
        {
            if (IsBusy)
                return;

            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    // Reset up front so an early return by cancel reports
                    // failure with no stale message.
                    Sucesso = false;

                    // The response and warning texts are cleared as well, so a cancelled run
                    // leaves no text from a previous run.
                    RespostaComando = string.Empty;
                    AvisosComando = string.Empty;
                    TextoAguardar = "Aguarde, processando...";
                    CanExecuteAllCommands();

                    ComandoExecutado = _LancarEntradaCommand;
                    if (NivelLancarEntrada == false)
                        throw new Exception("Usuário sem permissão para excutar esta ação");

                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado)
                        return;

                    // Each selected NF-e that is neither denied nor cancelled is posted as a
                    // third-party document read from its stored XML, with its issuer, products
                    // and open purchase orders identified. A key with no stored XML, or already
                    // posted, is listed in the warnings instead. All postings commit together.
                    int totalNotasLancadas = 0;
                    var lstRetornoRecepcao = new List<String>();
                    // A single connection serves every read and save, so the already-posted check
                    // and the saves all run inside the transaction started below.
                    using (Conexao cx = new Conexao())
                    using (var nfe = new Lorlaren.DFe.Nfe(DfeModelo.NFe, Sessao.Current.Acesso.Empresa))
                    {
                        // Commit is reached only after every selected key has been handled. An
                        // exception from any save skips it and jumps to the catch, so the count in
                        // the response is shown only for a run that reached the commit.
                        cx.StartTransaction();
                        // Keys are reduced to digits and deduplicated, so a note with several rows
                        // is posted at most once per run.
                        foreach (var chave in NSusSelecionados.Where(u => u.IsNfe && u.NfeSituacao != DfeNsuSituacao.Cancelado && u.NfeSituacao != DfeNsuSituacao.Denegado)
                                     .Select(u => Funcoes.OnlyNumber(u.NfeChave)).Distinct())
                        {
                            var xml = new DfeXmlDal(cx).Carregar(chave);
                            if (xml == null)
                            {
                                lstRetornoRecepcao.Add($"Xml da chave {chave} não localizado, faça o download antes de lançar.");
                                continue;
                            }
                            if (new DfeDal(cx).Listar(false, Sessao.Current.Acesso.Empresa, chave: chave).Any())
                            {
                                lstRetornoRecepcao.Add($"A chave {chave} já foi lançada.");
                                continue;
                            }
                            // The note is rebuilt from the stored XML, then assigned to the
                            // session's company and marked as not self-issued. The purchase-order
                            // lookup and the save run after that, on the same object.
                            var dfe = nfe.CarregarDeXml(xml.XmlContent);
                            dfe.IdEmpresa = Sessao.Current.Acesso.Empresa.Id;
                            dfe.EmissaoPropria = false;
                            DfeBll.IdentificarPedidosDeCompraRelacionados(dfe, cx);
                            DfeBll.Salvar(dfe, cx);
                            totalNotasLancadas++;
                        }
                        cx.Commit();
                    }

                    // The first line is the count, then one line per warning. For example, three
                    // keys with one lacking its XML give "2 documentos lançados!" followed by that
                    // key's message.
                    RespostaComando = $"{totalNotasLancadas} documentos lançados!" + Environment.NewLine + String.Join(Environment.NewLine, lstRetornoRecepcao);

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
        #endregion /LancarEntrada/

        #region IgnorarNsu Command
        ICommand _IgnorarNsuCommand;
        public ICommand IgnorarNsuCommand
        {
            get
            {
                if (_IgnorarNsuCommand == null)
                    _IgnorarNsuCommand = new Tools.CommandHandler(() => IgnorarNsuCommandExecute());
                return _IgnorarNsuCommand;
            }
        }

        /// <summary>
        /// Flips the ignored flag of the single row in NsuSelecionado and persists it; running it
        /// twice restores the original value.
        /// </summary>
        private async void IgnorarNsuCommandExecute()
        {
            if (IsBusy)
                return;

            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    Sucesso = false;
                    TextoAguardar = "Aguarde, processando...";
                    CanExecuteAllCommands();

                    ComandoExecutado = _IgnorarNsuCommand;
                    if (NivelIgnorarNsu == false)
                        throw new Exception("Usuário sem permissão para excutar esta ação");

                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado)
                        return;

                    // The flag is flipped in memory before saving, so a save that throws leaves
                    // the in-memory row already flipped while the catch reports the error.
                    NsuSelecionado.IsIgnorado = !NsuSelecionado.IsIgnorado;
                    using (Conexao conexao = new Conexao())
                        new DfeNfeNsuDal(conexao).IgnorarNsu(NsuSelecionado);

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
        #endregion /IgnorarNsu/
        #endregion /Commands/
    }
}
