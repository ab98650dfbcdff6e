/*
 * Backs the screen for documents the user issues themselves, with commands to emit, query, cancel,
 * send a correction letter, fetch the next number and recalculate item taxes. The constructor
 * reads permissions once from the current session into private flags. The Permite* properties
 * combine those flags with busy and editing state and the selected document, and
 * CanExecuteAllCommands re-raises them. Every command checks IsBusy, runs on a worker task, raises
 * the before event so a listener can cancel it, validates, then does its work directly or through
 * ConsoleDFe or an Nfe/Sat object. Extra input arrives through Tag, and results go to Sucesso,
 * AvisosComando and RespostaComando.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Lorlaren.Business;
using Lorlaren.Core;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.DFe;
using Lorlaren.Tools;

namespace Lorlaren.UI.ViewModel
{
    public class DfePropria_ViewModel : Dfe_ViewModel
    {
        #region Propriedade

        /// <summary>
        /// Emission permission from the session; it gates both PermiteEmitir and PermiteConsultar,
        /// so querying needs the same right as emitting.
        /// </summary>
        private bool _nivelEmitir;

        /// <summary>
        /// The setter returns early on an equal value, so assigning the same permission again
        /// raises no notifications; on a change it raises both dependent Permite properties because
        /// they have no backing field of their own.
        /// </summary>
        private bool NivelEmitir
        {
            get => _nivelEmitir;
            set
            {
                if (_nivelEmitir == value) return;
                _nivelEmitir = value;
                Lorlaren_NotifyPropertyChanged(nameof(PermiteEmitir));
                Lorlaren_NotifyPropertyChanged(nameof(PermiteConsultar));
                Lorlaren_NotifyPropertyChanged(nameof(NivelEmitir));
            }
        }

        private bool _nivelCancelar;

        /// <summary>
        /// Only PermiteCancelar reads this flag, so it is the only dependent property notified on a
        /// change.
        /// </summary>
        private bool NivelCancelar
        {
            get => _nivelCancelar;
            set
            {
                if (_nivelCancelar == value) return;
                _nivelCancelar = value;
                Lorlaren_NotifyPropertyChanged(nameof(PermiteCancelar));
                Lorlaren_NotifyPropertyChanged(nameof(NivelCancelar));
            }
        }

        private bool _nivelCartaCorrecao;

        /// <summary>
        /// Only PermiteCartaCorrecao reads this flag; unchanged values are ignored the same way as
        /// the other permission flags.
        /// </summary>
        private bool NivelCartaCorrecao
        {
            get => _nivelCartaCorrecao;
            set
            {
                if (_nivelCartaCorrecao == value) return;
                _nivelCartaCorrecao = value;
                Lorlaren_NotifyPropertyChanged(nameof(PermiteCartaCorrecao));
                Lorlaren_NotifyPropertyChanged(nameof(NivelCartaCorrecao));
            }
        }

        /// <summary>
        /// Unlike the other Permite properties, numbering is allowed only while editing, and only
        /// for documents of own emission.
        /// </summary>
        public bool PermiteNumeracao => IsEmissaoPropria && IsEditando;

        public bool PermiteEmitir => NivelEmitir && IsNotBusy && IsNotEditando;

        /// <summary>
        /// With no selection, DfeSelecionado?.Id is null and null &gt; 0 is false, so the result is
        /// false; an unsaved document with Id 0 is also excluded.
        /// </summary>
        public bool PermiteConsultar => NivelEmitir && IsNotBusy && IsNotEditando &&
                                        DfeSelecionado?.Id > 0;

        /// <summary>
        /// The &amp;&amp; chain short-circuits, so Status is read only after DfeSelecionado?.Id
        /// &gt; 0 has proven the selection non-null; only an Emitido document can be cancelled.
        /// </summary>
        public bool PermiteCancelar => NivelCancelar && IsNotBusy && IsNotEditando &&
                                       DfeSelecionado?.Id > 0 &&
                                       DfeSelecionado.Status ==DfeStatus.Emitido;

        /// <summary>
        /// Same conditions as cancelling, but gated by the correction-letter permission instead of
        /// the cancel permission.
        /// </summary>
        public bool PermiteCartaCorrecao => NivelCartaCorrecao && IsNotBusy && IsNotEditando && 
                                            DfeSelecionado?.Id > 0 &&
                                            DfeSelecionado.Status == DfeStatus.Emitido;

        private decimal _totalSelecionado;

        /// <summary>
        /// Notification fires only when the value really changes; decimal.Equals compares numeric
        /// value, so setting 1.00 over 1.0 is treated as equal and raises nothing.
        /// </summary>
        public decimal TotalSelecionado
        {
            get => _totalSelecionado;
            set
            {
                if (decimal.Equals(_totalSelecionado, value)) return;
                _totalSelecionado = value;
                Lorlaren_NotifyPropertyChanged(nameof(TotalSelecionado));
            }
        }

        #endregion

        /// <summary>
        /// The status filter starts at Pendente, which is the only status the emit command accepts.
        /// Each permission is read once here and is not refreshed later.
        /// </summary>
        public DfePropria_ViewModel() : base(true)
        {
            FiltroStatus = DfeStatus.Pendente;

            // These three flags belong to the base class; only the emit, cancel and correction
            // flags below are declared in this class.
            NivelCadastrar = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivDfeSaidaCadastrar);
            NivelAlterar = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivDfeSaidaAlterar);
            NivelExcluir = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivDfeSaidaExcluir);

            NivelEmitir = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivDfeSaidaEmitir);
            NivelCancelar = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivDfeSaidaCancelar);
            NivelCartaCorrecao =
                Sessao.Current.PermiteAcesso(NivelAcessoBll.NivDfeSaidaCartaCorrecao);

            NivelImprimir = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivDfeSaidaImprimir);

            // DfeSelecionado must already exist when this runs; it is marked with IsEmissaoPropria
            // so new documents start as own emission.
            DfeSelecionado.EmissaoPropria = IsEmissaoPropria;
        }

        /// <summary>
        /// The Permite* properties are computed, so they cannot notify themselves. Each command
        /// calls this at start and end so bound controls disable while busy and re-enable
        /// afterwards.
        /// </summary>
        public override void CanExecuteAllCommands()
        {
            base.CanExecuteAllCommands();
            Lorlaren_NotifyPropertyChanged(nameof(PermiteNumeracao));
            Lorlaren_NotifyPropertyChanged(nameof(PermiteEmitir));
            Lorlaren_NotifyPropertyChanged(nameof(PermiteConsultar));
            Lorlaren_NotifyPropertyChanged(nameof(PermiteCancelar));
            Lorlaren_NotifyPropertyChanged(nameof(PermiteCartaCorrecao));
        }

        #region Comandos

        /// <summary>
        ///     Emitir
        /// </summary>
        private ICommand _EmitirCommand;

        /// <summary>
        ///     Emitir
        /// </summary>
        public ICommand EmitirCommand => _EmitirCommand ?? (_EmitirCommand = new CommandHandler(() =>
                                                {
                                                    EmitirCommandExecute();
                                                }));

        /// <summary>
        /// Runs the emission on a worker task. The outcome is reported through Sucesso,
        /// AvisosComando, RespostaComando and the after event, not through a return value.
        /// </summary>
        private async void EmitirCommandExecute()
        {
            // The busy flag is read and set here, before the worker task starts. Everything below
            // runs off the UI thread.
            if (IsBusy) return;
            IsBusy = true;

            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, emitindo...";
                    CanExecuteAllCommands();

                    // Recording the command lets before and after listeners tell which command
                    // raised the shared events.
                    ComandoExecutado = _EmitirCommand;
                    AntesExecutarComandoRaise(this, new EventArgs());
                    // Returning here still runs the finally block, so IsBusy is cleared and the
                    // after event is raised, but Sucesso is not set.
                    if (ComandoCancelado) return;

                    // Tag must hold a List<Dfe>; any other type fails the cast, and the exception
                    // is caught below and its message becomes the response.
                    var list = (List<Dfe>) Tag;

                    #region Validar para emissão

                    if (list == null || !list.Any())
                        throw new ArgumentException("Selecione ao menos um DFe para continuar");

                    // Every document must be Pendente. For example, two pending documents plus one
                    // emitted one reject the whole batch, not just the emitted one.
                    if (list.Exists(d => d.Status != DfeStatus.Pendente))
                        throw new ArgumentException(
                            $"Selecione somente DFes com status \"{Funcoes.GetEnumDescription(DfeStatus.Pendente)}\"");

                    // The emptiness check above guarantees FirstOrDefault returns an element here;
                    // its model becomes the reference that all other documents must match.
                    var modelo = list.FirstOrDefault().Modelo;
                    if (list.Exists(d => d.Modelo != modelo))
                        throw new ArgumentException("Selecione DFes somente do mesmo modelo");

                    // A Sat selection must contain exactly one document, while NFe and NFCe may be
                    // emitted in a batch.
                    if (new[] {DfeModelo.Sat}.Contains(modelo) && list.Count > 1)
                        throw new ArgumentException(
                            $"Para o modelo \"{Funcoes.GetEnumDescription(modelo)}\" só é possível um documento por vez");

                    Empresa emitente;
                    using (var cnDados = new Conexao())
                    {
                        // The issuing company is taken from the first document and loaded in full;
                        // the check below then requires every document to belong to it.
                        emitente = new EmpresaDal(cnDados).Carregar(list.FirstOrDefault().IdEmpresa, CargaBusca.Completa);
                    }

                    if (list.Exists(d => d.IdEmpresa != emitente.Id))
                        throw new ArgumentException("Selecione DFes somente da mesma empresa");

                    #endregion

                    TextoAguardar = "Ajustando documentos para emissão";

                    // Each entry is replaced by a full reload from the database and then adjusted
                    // for emission. Commit runs only after all of them succeed; an exception skips
                    // it and goes to the outer catch.
                    using (var cnDados = new Conexao())
                    {
                        cnDados.StartTransaction();

                        for (var i = 0; i < list.Count; i++)
                        {
                            list[i] = new DfeDal(cnDados).Carregar(list[i].Id, CargaBusca.Completa);
                            DfeBll.AjustarParaEmitir(list[i], emitente, cnDados);
                        }

                        cnDados.Commit();
                    }

                    var avisos = string.Empty;
                    // NFe and NFCe go to the external console when the local configuration enables
                    // it; every other case, including Sat, goes to the in-process objects.
                    if (new[] {DfeModelo.NFe, DfeModelo.NFCe}.Contains(modelo) &&
                        ConfiguracaoLocal.Current.ConfiguracaoDfe.UsarConsoleDFe)
                    {
                        // The console path takes a single document, so a batch of two or more NFe
                        // is rejected here even though the in-process path accepts it.
                        if (list.Count != 1)
                            throw new ArgumentException(
                                "Emissão em lote não implementada para console Dfe.");

                        var execConsole = new ConsoleDFe("nfe_emissao", list.FirstOrDefault());
                        execConsole.Execute();

                        // The console path has no warnings variable, so the current wait text is
                        // published as both warnings and response.
                        AvisosComando = TextoAguardar;
                        RespostaComando = TextoAguardar;
                    }
                    else
                    {
                        // Declared outside the try so the finally can dispose it even when Emitir
                        // throws.
                        IDfe idfe = null;

                        try
                        {
                            if (new[] {DfeModelo.NFe, DfeModelo.NFCe}.Contains(modelo))
                            {
                                idfe = new Nfe(modelo, emitente);
                            }
                            else if (new[] {DfeModelo.Sat}.Contains(modelo))
                            {
                                idfe = new Sat(emitente);
                            }
                            else
                            {
                                // Any model other than NFe, NFCe or Sat throws while idfe is still
                                // null, so the finally skips Dispose through the null-conditional.
                                throw new ArgumentException(
                                    $"Modelo \"{Funcoes.GetEnumDescription(modelo)}\" não implementado");
                            }

                            // Progress reported by the emitter flows through this handler into
                            // TextoAguardar.
                            idfe.EstadoAtualChanged += Nfe_EstadoAtualChanged;
                            // Warnings are collected into avisos by reference and published in the
                            // finally, whether or not emission succeeds.
                            idfe.Emitir(list, ref avisos);

                            // Tag is set to the reloaded list so listeners of the after event see
                            // the documents as they were emitted.
                            Tag = list;
                        }
                        finally
                        {
                            idfe?.Dispose();

                            // Because this runs in finally, warnings are published even when
                            // Emitir throws; the outer catch then overwrites RespostaComando with
                            // the exception message.
                            AvisosComando = avisos;
                            RespostaComando = avisos;
                        }
                    }

                    // Reached only when validation, adjustment and emission all finished without
                    // an exception.
                    Sucesso = true;
                }
                catch (Exception ex)
                {
                    // Any failure, including validation ArgumentExceptions, becomes the
                    // user-facing response and is logged; the exception does not propagate
                    // further.
                    RespostaComando = ex.Message;
                    Funcoes.GravarLog(ex);
                }
                finally
                {
                    // Runs on success, failure and cancellation alike, so the screen is never left
                    // busy and the after event always fires.
                    IsBusy = false;
                    CanExecuteAllCommands();
                    DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }

        /// <summary>
        ///     Consultar
        /// </summary>
        private ICommand _ConsultarCommand;

        /// <summary>
        ///     Consultar
        /// </summary>
        public ICommand ConsultarCommand => _ConsultarCommand ?? (_ConsultarCommand = new CommandHandler(() =>
                                                    {
                                                        ConsultarCommandExecute();
                                                    }));

        /// <summary>
        /// Queries only the selected document, unlike emission, which takes a list from Tag.
        /// </summary>
        private async void ConsultarCommandExecute()
        {
            if (IsBusy) return;

            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, consultando...";
                    CanExecuteAllCommands();

                    // Caso tenha algum evento para passar a execução.
                    ComandoExecutado = _ConsultarCommand;

                    // Chama antes de executar o comando.
                    AntesExecutarComandoRaise(this, new EventArgs());

                    // Caso algum parceiro tenha cancelado o comando ele não prosseguirá com a execução.
                    if (ComandoCancelado) return;

                    #region Validar consulta

                    // A query needs the access key, so a document never emitted is rejected before
                    // any connection is opened.
                    if (Funcoes.IsNull(DfeSelecionado.ChaveAcesso))
                        throw new ArgumentException("Dfe sem chave de acesso. Não é possível realizar a consulta");

                    // Sat is rejected before the model dispatch; this message shows the raw enum
                    // name rather than its description.
                    if (new[] {DfeModelo.Sat}.Contains(DfeSelecionado.Modelo))
                        throw new ArgumentException(
                            $"Não é possível realizar a consulta de DFe do modelo \"{DfeSelecionado.Modelo}\"");

                    #endregion

                    //Caso seja NF-e ou NFC-e e estiver habilitado o console
                    //Vai se utilizar  do do console
                    if (new[] {DfeModelo.NFe, DfeModelo.NFCe}.Contains(DfeSelecionado.Modelo) &&
                        ConfiguracaoLocal.Current.ConfiguracaoDfe.UsarConsoleDFe)
                    {
                        var execConsole = new ConsoleDFe("nfe_consulta", DfeSelecionado);
                        execConsole.Execute();
                        AvisosComando = TextoAguardar;
                        RespostaComando = TextoAguardar;
                    }
                    else
                    {
                        var avisos = string.Empty;

                        // Typed as Nfe rather than IDfe because only NFe and NFCe reach this
                        // branch.
                        Nfe nfe = null;

                        try
                        {
                            Empresa emitente;
                            using (var cnDados = new Conexao())
                            {
                                emitente = new EmpresaDal(cnDados)
                                    .Carregar(DfeSelecionado.IdEmpresa, CargaBusca.Completa);
                            }

                            if (new[] {DfeModelo.NFe, DfeModelo.NFCe}.Contains(DfeSelecionado.Modelo))
                                nfe = new Nfe(DfeSelecionado.Modelo, emitente);
                            else
                                throw new ArgumentException(
                                    $"Modelo \"{Funcoes.GetEnumDescription(DfeSelecionado.Modelo)}\" não implementado");

                            nfe.EstadoAtualChanged += Nfe_EstadoAtualChanged;
                            // The query updates the selected document itself; warnings arrive
                            // through avisos by reference.
                            nfe.Consultar(DfeSelecionado, ref avisos);
                            
                        }
                        finally
                        {
                            nfe?.Dispose();

                            AvisosComando = avisos;
                            RespostaComando = avisos;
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

        /// <summary>
        /// Shared progress handler for every command. The sender is expected to implement
        /// IEstadoAtual, and its current state text replaces the wait message.
        /// </summary>
        private void Nfe_EstadoAtualChanged(object sender, EventArgs e)
        {
            TextoAguardar = (sender as IEstadoAtual).EstadoAtual;
        }

        /// <summary>
        ///     Cancelar
        /// </summary>
        private ICommand _CancelarCommand;

        /// <summary>
        ///     Cancelar
        /// </summary>
        public ICommand CancelarCommand => _CancelarCommand ?? (_CancelarCommand = new CommandHandler(() =>
                                                  {
                                                      CancelarCommandExecute();
                                                  }));

        /// <summary>
        /// Cancels the selected document; the cancellation reason is read from Tag after the before
        /// event.
        /// </summary>
        private async void CancelarCommandExecute()
        {
            if (IsBusy) return;

            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, cancelando...";
                    CanExecuteAllCommands();

                    ComandoExecutado = _CancelarCommand;
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado) return;

                    // Attributes
                    var motivoCancelamento = Tag.ToString();

                    #region Validações

                    // Repeats the Emitido condition of PermiteCancelar, so a call made while the
                    // button state is stale is still rejected.
                    if (DfeSelecionado.Status != DfeStatus.Emitido)
                        throw new ArgumentException(
                            $"Não é possivel cancelar um Dfe com status \"{Funcoes.GetEnumDescription(DfeSelecionado.Status)}\"");

                    #endregion

                    if (new[] {DfeModelo.NFe, DfeModelo.NFCe}.Contains(DfeSelecionado.Modelo) &&
                        ConfiguracaoLocal.Current.ConfiguracaoDfe.UsarConsoleDFe)
                    {
                        // The reason taken from Tag is passed unchanged to the console for the
                        // cancellation.
                        var execConsole = new ConsoleDFe("nfe_cancelamento", DfeSelecionado, motivoCancelamento);
                        execConsole.Execute();
                        AvisosComando = TextoAguardar;
                        RespostaComando = TextoAguardar;
                    }
                    else
                    {
                        var avisos = string.Empty;

                        IDfe idfe = null;

                        try
                        {
                            Empresa emitente;
                            using (var cnDados = new Conexao())
                            {
                                emitente = new EmpresaDal(cnDados)
                                    .Carregar(DfeSelecionado.IdEmpresa, CargaBusca.Completa);
                            }

                            // Unlike querying, cancelling supports Sat through the same IDfe path
                            // as emission.
                            if (new[] {DfeModelo.NFe, DfeModelo.NFCe}.Contains(DfeSelecionado.Modelo))
                                idfe = new Nfe(DfeSelecionado.Modelo, emitente);
                            else if (new[] {DfeModelo.Sat}.Contains(DfeSelecionado.Modelo))
                                idfe = new Sat(emitente);
                            else
                                throw new ArgumentException(
                                    $"Modelo \"{Funcoes.GetEnumDescription(DfeSelecionado.Modelo)}\" não implementado");

                            idfe.EstadoAtualChanged += Nfe_EstadoAtualChanged;
                            // The reason is sent with the cancellation, and warnings come back
                            // through avisos.
                            idfe.Cancelar(DfeSelecionado, motivoCancelamento, ref avisos);
                        }
                        finally
                        {
                            idfe?.Dispose();

                            AvisosComando = avisos;
                            RespostaComando = avisos;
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

        /// <summary>
        ///     Carta de Correção
        /// </summary>
        private ICommand _CartaCorrecaoCommand;

        /// <summary>
        ///     Carta de Correção
        /// </summary>
        public ICommand CartaCorrecaoCommand => _CartaCorrecaoCommand ?? (_CartaCorrecaoCommand = new CommandHandler(() =>
                                                        {
                                                            CartaCorrecaoCommandExecute();
                                                        }));

        /// <summary>
        /// Sends a correction letter for the selected document, using text taken from Tag.
        /// </summary>
        private async void CartaCorrecaoCommandExecute()
        {
            if (IsBusy) return;

            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, enviando carta de correção...";
                    CanExecuteAllCommands();

                    ComandoExecutado = _CartaCorrecaoCommand;
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado) return;

                    // A correction letter needs the access key of an already emitted document.
                    if (Funcoes.IsNull(DfeSelecionado.ChaveAcesso))
                        throw new ArgumentException("Dfe sem chave de acesso");

                    // Only NFe is accepted; NFCe and Sat are rejected, so later code can always
                    // build an Nfe.
                    if (!new[] {DfeModelo.NFe}.Contains(DfeSelecionado.Modelo))
                        throw new ArgumentException(
                            $"Não é possível enviar carta de correção para DFe do modelo \"{DfeSelecionado.Modelo}\"");

                    // Attributes
                    var textoCorrecao = Funcoes.RemoverAcentos(Tag.ToString().Trim(), true)
                        .Replace(Environment.NewLine, ";");

                    // The text from Tag is trimmed, stripped of accents, and any remaining
                    // Environment.NewLine sequences become semicolons, so a multi-line entry is
                    // sent as a single line.
                    if (ConfiguracaoLocal.Current.ConfiguracaoDfe.UsarConsoleDFe)
                    {
                        var execConsole = new ConsoleDFe("nfe_cartacorrecao", DfeSelecionado, textoCorrecao);
                        execConsole.Execute();
                        AvisosComando = TextoAguardar;
                        RespostaComando = TextoAguardar;
                    }
                    else
                    {
                        var avisos = string.Empty;

                        Empresa emitente;
                        using (var cnDados = new Conexao())
                        {
                            emitente = new EmpresaDal(cnDados)
                                .Carregar(DfeSelecionado.IdEmpresa, CargaBusca.Completa);
                        }

                        // The using block disposes the Nfe. Warnings are assigned inside it, so
                        // unlike the other commands they are published only when CartaCorrecao
                        // returns normally.
                        using (Nfe nfe = new Nfe(DfeSelecionado.Modelo, emitente))
                        {
                            nfe.EstadoAtualChanged += Nfe_EstadoAtualChanged;
                            nfe.CartaCorrecao(DfeSelecionado, textoCorrecao, ref avisos);

                            AvisosComando = avisos;
                            RespostaComando = avisos;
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

        /// <summary>
        ///     Calcular numeração.
        /// </summary>
        private ICommand _NumeracaoCommand;

        /// <summary>
        ///     Calcular numeração.
        /// </summary>
        public ICommand NumeracaoCommand => _NumeracaoCommand ?? (_NumeracaoCommand = new CommandHandler(() =>
                                                {
                                                    NumeracaoCommandExecute();
                                                }));

        /// <summary>
        /// Proposes series and number for the document being edited; PermiteNumeracao limits this
        /// to editing mode.
        /// </summary>
        private async void NumeracaoCommandExecute()
        {
            if (IsBusy) return;

            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, calculando numeração...";
                    CanExecuteAllCommands();

                    ComandoExecutado = _NumeracaoCommand;
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado) return;

                    // Documents not of own emission leave the fields untouched; Sucesso stays
                    // unset, and the finally still runs.
                    if (DfeSelecionado.EmissaoPropria == false) return;

                    DfeNumeracao numeracao;
                    using (var cnDados = new Conexao())
                    {
                        // Loads the stored numbering for the document's company and model.
                        numeracao = DfeNumeracaoBll.Carregar(DfeSelecionado.IdEmpresa,
                            DfeSelecionado.Modelo, cnDados);
                    }

                    DfeSelecionado.Serie = numeracao.Serie;
                    // The next number is the stored one plus one; for example, a stored 150 gives
                    // 151. Only the in-memory document changes here.
                    DfeSelecionado.Numero = (numeracao.Numero + 1);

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

        /// <summary>
        ///     Recalcular natureza de operação.
        /// </summary>
        private ICommand _RecalcularNaturezaCommand;

        /// <summary>
        ///     Recalcular natureza de operação.
        /// </summary>
        public ICommand RecalcularNaturezaCommand => _RecalcularNaturezaCommand ?? (_RecalcularNaturezaCommand = new CommandHandler(() =>
                                                        {
                                                            RecalcularNaturezaCommandExecute();
                                                        }));

        /// <summary>
        /// Recalculates taxes for every item of the selected document from each item's fiscal
        /// table.
        /// </summary>
        private async void RecalcularNaturezaCommandExecute()
        {
            if (IsBusy) return;

            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, recalculando...";
                    CanExecuteAllCommands();

                    ComandoExecutado = _RecalcularNaturezaCommand;
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado) return;

                    // Carregar as tabelas fiscais a partir dos itens do DFe
                    Dictionary<DfeItem, TabelaFiscalItem> tabelaFiscalByDfeItem =
                        new Dictionary<DfeItem, TabelaFiscalItem>();
                    // All fiscal tables are loaded before any tax is calculated, so one missing
                    // table aborts the command before any item is changed.
                    using (var cnDados = new Conexao())
                    {
                        foreach (var dfeItem in DfeSelecionado.Itens)
                        {
                            var tabelaFiscal =
                                TabelaFiscalItemBll.GetTabelaFiscalByDfeItem(
                                    dfeItem, cnDados);
                            // A null table means the product's fiscal table lacks parameters for
                            // this operation; the message shows the product Id with thousands
                            // grouping (N0) and its name.
                            if (tabelaFiscal == null)
                                throw new ArgumentException(
                                    $"O produto \"{dfeItem.Produto.Id:N0} - {dfeItem.Produto.Nome}\" não tem em sua tabela fiscal os parâmetros necessários para essa operação");

                            // Dictionary.Add throws on a duplicate key, so the same item instance
                            // cannot appear twice.
                            tabelaFiscalByDfeItem.Add(dfeItem, tabelaFiscal);
                        }
                    }

                    // Calcular os impostos para cada item do DFe.
                    foreach (var par in tabelaFiscalByDfeItem)
                    {
                        // Taxes are calculated item by item with the matched table; the
                        // calculation works directly on the selected document's items.
                        DfeItemBll.CalcularImpostosItem(par.Key, "Produto", par.Value);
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
    }
}
