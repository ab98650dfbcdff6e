/*
 * Screen logic for ConhecimentoTransporte records. It holds search filters, a result list and one
 * selected document, and exposes commands to search, start, load, edit, save, delete, cancel,
 * import from XML, list invoices and split the service value across linked fiscal documents. Each
 * command returns at once while IsBusy is set, then runs its body on a worker thread through
 * Task.Run. The body raises the before-event and stops if ComandoCancelado is set
 * (RatearValorFrete raises no before-event), and its finally block clears IsBusy, refreshes the
 * Permite flags and raises the after-event. Errors are caught, written to RespostaComando and
 * logged. Permission levels are read from the session once, in the constructor, and combine with
 * IsEditando and IsBusy into the Permite properties the view binds to.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Lorlaren.Business;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using System.Threading.Tasks;
using System.IO;
using Lorlaren.DFe;
using System.Text;

namespace Lorlaren.UI.ViewModel
{
    /// <summary>
    /// IsBusy, Tag, TextoAguardar, ComandoExecutado, ComandoCancelado, Sucesso, RespostaComando and
    /// the two event raisers are not declared here; every command reads or sets them the same way.
    /// </summary>
    public class ConhecimentoTransporte_ViewModel : Base_ViewModel
    {
        #region "Nivel de Acesso"
        /// <summary>
        /// Permission to register new documents, set only in the constructor. The property is
        /// private, but its setter also notifies PermiteCadastrar and PermiteSalvar, so bindings on
        /// those derived flags refresh when it changes.
        /// </summary>
        private bool NivelCadastrar
        {
            get { return _nivelCadastrar; }
            set
            {
                if (_nivelCadastrar == value)
                    return;

                _nivelCadastrar = value;

                Lorlaren_NotifyPropertyChanged(nameof(PermiteCadastrar));
                Lorlaren_NotifyPropertyChanged(nameof(PermiteSalvar));
                Lorlaren_NotifyPropertyChanged(nameof(NivelCadastrar));
            }
        }
        private bool _nivelCadastrar;

        /// <summary>
        /// Alter permission. It feeds PermiteAlterar and also PermiteSalvar, which reads it while
        /// IsEditando is true, so both are notified.
        /// </summary>
        private bool NivelAlterar
        {
            get { return _nivelAlterar; }
            set
            {
                if (_nivelAlterar == value)
                    return;

                _nivelAlterar = value;

                Lorlaren_NotifyPropertyChanged(nameof(PermiteAlterar));
                Lorlaren_NotifyPropertyChanged(nameof(PermiteSalvar));
                Lorlaren_NotifyPropertyChanged(nameof(NivelAlterar));
            }
        }
        private bool _nivelAlterar;

        /// <summary>
        /// Delete permission. Only PermiteExcluir depends on it, so that is the only derived
        /// notification.
        /// </summary>
        private bool NivelExcluir
        {
            get { return _nivelExcluir; }
            set
            {
                if (_nivelExcluir == value)
                    return;

                _nivelExcluir = value;

                Lorlaren_NotifyPropertyChanged(nameof(PermiteExcluir));
                Lorlaren_NotifyPropertyChanged(nameof(NivelExcluir));
            }
        }
        private bool _nivelExcluir;
        #endregion

        #region Binding's
        /// <summary>
        /// True while the selected document is open for changes. Cadastrar, Alterar and ImportarXml
        /// set it, and so does Inicializar when given a document without a stored Id. Salvar and
        /// CancelarEdicao clear it. The setter also notifies IsNotEditando and PermiteSalvar, which
        /// are computed from it.
        /// </summary>
        public bool IsEditando
        {
            get { return _isEditando; }
            set
            {
                if (_isEditando == value)
                    return;

                _isEditando = value;

                Lorlaren_NotifyPropertyChanged(nameof(IsNotEditando));
                Lorlaren_NotifyPropertyChanged(nameof(PermiteSalvar));
                Lorlaren_NotifyPropertyChanged(nameof(IsEditando));
            }
        }
        private bool _isEditando;

        public bool IsNotEditando => !IsEditando;

        /// <summary>
        /// These flags read IsBusy, so they are recomputed only when a notification for them is
        /// raised, which CanExecuteAllCommands does.
        /// </summary>
        public bool PermiteCadastrar => NivelCadastrar && !IsBusy;
        public bool PermiteAlterar => NivelAlterar && !IsBusy;
        public bool PermiteExcluir => NivelExcluir && !IsBusy;
        /// <summary>
        /// While editing, only the alter level counts and IsBusy is not consulted. Outside editing,
        /// the register level is needed and the view must not be busy. Example: a user with
        /// register but not alter rights can save before editing starts, but not once IsEditando is
        /// true.
        /// </summary>
        public bool PermiteSalvar => (IsEditando && NivelAlterar) || (!IsEditando && NivelCadastrar && !IsBusy);
        #endregion

        #region Atributos

        /// <summary>
        /// Company filter for Pesquisar. The constructor fills it with the session company; null
        /// drops the company condition from the search.
        /// </summary>
        public int? FiltroEmpresa
        {
            get { return _filtroEmpresa; }
            set
            {
                if (_filtroEmpresa == value)
                    return;

                _filtroEmpresa = value;

                Lorlaren_NotifyPropertyChanged(nameof(FiltroEmpresa));
            }
        }
        private int? _filtroEmpresa;

        /// <summary>
        /// Issuer filter. Pesquisar passes it only when its Id is greater than zero, so an unsaved
        /// Pessoa acts as no filter.
        /// </summary>
        public Pessoa FiltroEmitente
        {
            get { return _filtroEmitente; }
            set
            {
                if (object.Equals(_filtroEmitente, value))
                    return;

                _filtroEmitente = value;

                Lorlaren_NotifyPropertyChanged(nameof(FiltroEmitente));
            }
        }
        private Pessoa _filtroEmitente;

        public DateTime? FiltroDataEmissaoI
        {
            get { return _filtroDataEmissaoI; }
            set
            {
                if (_filtroDataEmissaoI == value)
                    return;

                _filtroDataEmissaoI = value;

                Lorlaren_NotifyPropertyChanged(nameof(FiltroDataEmissaoI));
            }
        }
        /// <summary>
        /// By default the issue-date range starts at midnight of the current day.
        /// </summary>
        private DateTime? _filtroDataEmissaoI = DateTime.Today;

        public DateTime? FiltroDataEmissaoF
        {
            get { return _filtroDataEmissaoF; }
            set
            {
                if (_filtroDataEmissaoF == value)
                    return;

                _filtroDataEmissaoF = value;

                Lorlaren_NotifyPropertyChanged(nameof(FiltroDataEmissaoF));
            }
        }
        /// <summary>
        /// AddHours(23.999) puts the default end at 23:59:56.4 of the current day, because 0.999 h
        /// is 59.94 min. Documents issued today therefore fall inside the default range.
        /// </summary>
        private DateTime? _filtroDataEmissaoF = DateTime.Today.AddHours(23.999);

        /// <summary>
        /// The service-date range has no default; both ends start null and are passed to the search
        /// as they are.
        /// </summary>
        public DateTime? FiltroDataServicoI
        {
            get { return _filtroDataServicoI; }
            set
            {
                if (_filtroDataServicoI == value)
                    return;

                _filtroDataServicoI = value;

                Lorlaren_NotifyPropertyChanged(nameof(FiltroDataServicoI));
            }
        }
        private DateTime? _filtroDataServicoI;

        public DateTime? FiltroDataServicoF
        {
            get { return _filtroDataServicoF; }
            set
            {
                if (_filtroDataServicoF == value)
                    return;

                _filtroDataServicoF = value;

                Lorlaren_NotifyPropertyChanged(nameof(FiltroDataServicoF));
            }
        }
        private DateTime? _filtroDataServicoF;

        /// <summary>
        /// Number filter as free text. Pesquisar turns a value that Funcoes.IsNull reports as empty
        /// into null.
        /// </summary>
        public string FiltroNumero
        {
            get { return _filtroNumero; }
            set
            {
                if (_filtroNumero == value)
                    return;

                _filtroNumero = value;

                Lorlaren_NotifyPropertyChanged(nameof(FiltroNumero));
            }
        }
        private string _filtroNumero;


        /// <summary>
        /// The document the commands act on. Several commands replace it wholesale (new, reloaded,
        /// parsed from XML), and Excluir and CancelarEdicao set it to null, so bindings must cope
        /// with null.
        /// </summary>
        public ConhecimentoTransporte ConhecimentoSelecionado
        {
            get { return _conhecimentoSelecionado; }
            set
            {
                if (object.Equals(_conhecimentoSelecionado, value))
                    return;

                _conhecimentoSelecionado = value;

                Lorlaren_NotifyPropertyChanged(nameof(ConhecimentoSelecionado));
            }
        }
        private ConhecimentoTransporte _conhecimentoSelecionado;

        /// <summary>
        /// Search results. Pesquisar assigns a new list each time instead of changing this one, so
        /// this setter's notification is what refreshes the view.
        /// </summary>
        public List<ConhecimentoTransporte> Conhecimentos
        {
            get { return _conhecimentos; }
            set
            {
                if (object.Equals(_conhecimentos, value))
                    return;

                _conhecimentos = value;

                Lorlaren_NotifyPropertyChanged(nameof(Conhecimentos));
            }
        }
        private List<ConhecimentoTransporte> _conhecimentos;
        #endregion

        #region Construtor M.A.E
        /// <summary>
        /// The permission levels are read before anything else, so the Permite flags are correct
        /// from the first binding. The view then starts with the session company as filter, a blank
        /// document owned by that company and an empty result list.
        /// </summary>
        public ConhecimentoTransporte_ViewModel()
        {
            NivelCadastrar = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivConhecimentoTransporteCadastro);
            NivelAlterar = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivConhecimentoTransporteAlterar);
            NivelExcluir = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivConhecimentoTransporteExcluir);

            FiltroEmpresa = Sessao.Current.Acesso.Empresa.Id;

            ConhecimentoSelecionado = new ConhecimentoTransporte() { IdEmpresa = Sessao.Current.Acesso.Empresa.Id};
            Conhecimentos = new  List<ConhecimentoTransporte>();
        }

        #endregion

        #region Autalizar Comandos
        /// <summary>
        /// Re-raises change notifications for the four Permite flags. Each command calls it after
        /// IsBusy changes, at the start of its body and again in finally, so bound controls
        /// re-evaluate.
        /// </summary>
        private void CanExecuteAllCommands()
        {
            Lorlaren_NotifyPropertyChanged(nameof(PermiteCadastrar));
            Lorlaren_NotifyPropertyChanged(nameof(PermiteAlterar));
            Lorlaren_NotifyPropertyChanged(nameof(PermiteExcluir));
            Lorlaren_NotifyPropertyChanged(nameof(PermiteSalvar));
        }
        #endregion

        #region Inicializar
        public ICommand InicializarCommand
        {
            get
            {
                // Created on first read and cached, so every binding gets the same instance. This
                // command passes its parameter on to the body.
                return _InicializarCommand ?? (_InicializarCommand = new CommandHandler(conhecimento => { InicializarCommandExecute(conhecimento); }));
            }
        }
        private ICommand _InicializarCommand;

        /// <summary>
        /// The parameter may be a stored document, a new unsaved one, or null.
        /// </summary>
        private async void InicializarCommandExecute(object conhecimento)
        {
            if (IsBusy)
                return;

            // IsBusy is set here, before the await, so a second invocation that arrives while
            // Task.Run is still starting the body already sees it and returns.
            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, inicializando...";
                    CanExecuteAllCommands();
                    // All commands share the same before- and after-events, so ComandoExecutado
                    // tells listeners which command is running.
                    ComandoExecutado = _InicializarCommand;

                    AntesExecutarComandoRaise(this, new EventArgs());

                    // Returning here still passes through finally, so the after-event fires and
                    // IsBusy is cleared even for a cancelled command.
                    if (ComandoCancelado)
                        return;

                    // A positive Id marks a stored document. It is read again by Id, then
                    // CarregarConhecimento reloads it fully with its links. Null, an object of
                    // another type, or an Id of 0 take the else branch.
                    if ((conhecimento as ConhecimentoTransporte)?.Id > 0)
                    {
                        using (var cnn = new Conexao())
                        {
                            conhecimento = new ConhecimentoTransporteDal(cnn).Carregar((conhecimento as ConhecimentoTransporte).Id, CargaBusca.Simples);
                        }
                        
                        if (conhecimento != null)
                            CarregarConhecimento(conhecimento as ConhecimentoTransporte);
                    }
                    else
                    {
                        // A document passed in without an Id becomes the selection as it is and
                        // puts the view into editing. With null, a blank document for the session
                        // company is shown and IsEditando keeps its current value.
                        ConhecimentoSelecionado = conhecimento as ConhecimentoTransporte ?? new ConhecimentoTransporte
                        {
                            IdEmpresa = Sessao.Current.Acesso.Empresa.Id,
                            CidadeOrigem = null,
                            CidadeDestino = null
                        };

                        if (conhecimento != null)
                        {
                            IsEditando = true;                            
                        }
                    }

                    Sucesso = true;
                }
                catch (Exception ex)
                {
                    // Failures are reported through RespostaComando and the log instead of being
                    // rethrown. An exception leaving an async void method would not reach the code
                    // that ran the command.
                    RespostaComando = ex.Message;
                    Funcoes.GravarLog(ex);
                }
                finally
                {
                    // finally runs after success, failure and cancellation alike, so the view
                    // always leaves the busy state and gets the after-event.
                    IsBusy = false;
                    CanExecuteAllCommands();
                    DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }
        #endregion

        #region Pesquisar
        public ICommand PesquisarCommand
        {
            get
            {
                return _PesquisarCommand ?? (_PesquisarCommand = new CommandHandler(() => { PesquisarCommandExecute(); }));
            }
        }
        private ICommand _PesquisarCommand;

        /// <summary>
        /// Fills Conhecimentos from the database using the filter properties, on a single
        /// connection that is closed when the search ends.
        /// </summary>
        private async void PesquisarCommandExecute()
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
                    ComandoExecutado = _PesquisarCommand;

                    AntesExecutarComandoRaise(this, new EventArgs());

                    if (ComandoCancelado)
                        return;

                    // Empty filters are turned into null: no company when FiltroEmpresa is null,
                    // no issuer unless its Id is positive, and no number when the text is empty.
                    // The seventh argument is always null here.
                    using (var cnn = new Conexao())                        
                        Conhecimentos = new ConhecimentoTransporteDal(cnn).Listar(FiltroEmpresa == null ? null : new Empresa { Id = FiltroEmpresa.Value },
                            FiltroEmitente?.Id > 0 ? FiltroEmitente : null, FiltroDataEmissaoI, FiltroDataEmissaoF, FiltroDataServicoI, FiltroDataServicoF,
                            null, Funcoes.IsNull(FiltroNumero) ? null : FiltroNumero);

                    Sucesso = true;
                }
                catch (Exception e)
                {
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

        #region Salvar
        public ICommand SalvarCommand
        {
            get
            {
                return _SalvarCommand ?? (_SalvarCommand = new CommandHandler(() => { SalvarCommandExecute(); }));
            }
        }
        private ICommand _SalvarCommand;

        /// <summary>
        /// Writes the selected document and synchronises its links to fiscal documents in one
        /// transaction, then leaves editing.
        /// </summary>
        private async void SalvarCommandExecute()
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
                    ComandoExecutado = _SalvarCommand;


                    // Permission is checked here as well as through PermiteSalvar, and before the
                    // before-event, so listeners are never asked about a refused save. A stored
                    // document needs the alter level; a new one, with Id 0, the register level.
                    if ((ConhecimentoSelecionado.Id > 0 && !NivelAlterar) || (ConhecimentoSelecionado.Id == 0 && !NivelCadastrar))
                        throw new Exception("Usuário sem permissão para excutar esta ação");

                    AntesExecutarComandoRaise(this, new EventArgs());

                    if (ComandoCancelado)
                        return;

                    // Each link gets its back-reference to the selection before Validar runs.
                    if (ConhecimentoSelecionado.DfesProxy != null)
                        ConhecimentoSelecionado.DfesProxy.ForEach(d => { d.Conhecimento = ConhecimentoSelecionado; });

                    // Validar runs before any connection is opened, so if it throws, no write
                    // happens and the message reaches RespostaComando.
                    ConhecimentoTransporteBll.Validar(ConhecimentoSelecionado);

                    using (var cnn = new Conexao())
                    {
                        // The header, the removal of stale links and the saving of current links
                        // share one transaction. Commit is reached only when every step succeeded,
                        // because an exception skips it.
                        cnn.StartTransaction();

                        new ConhecimentoTransporteDal(cnn).Salvar(ConhecimentoSelecionado);

                        // Stored links whose Dfe Id no longer appears in DfesProxy are deleted.
                        // The match is by Dfe.Id, not by link instance. Example: with stored links
                        // to fiscal documents 5 and 7 and DfesProxy holding only 7, the link to 5
                        // is deleted.
                        foreach (var conhecimento in new DfeConhecimentoTransporteDal(cnn).Listar((Dfe)null, ConhecimentoSelecionado, CargaBusca.Simples).Where(l => !ConhecimentoSelecionado.DfesProxy.Exists(d => d.Dfe.Id == l.Dfe.Id)))
                            DfeConhecimentoTransporteBll.Excluir(conhecimento, cnn);

                        // Every remaining link is then saved with its back-reference set again. A
                        // null DfesProxy counts as no links in this loop.
                        foreach (var conhecimento in ConhecimentoSelecionado.DfesProxy ?? new List<DfeConhecimentoTransporte>())
                        {
                            conhecimento.Conhecimento = ConhecimentoSelecionado;
                            DfeConhecimentoTransporteBll.Salvar(conhecimento, cnn);
                        }

                        cnn.Commit();
                    }

                    // Editing ends only after Commit. If any step fails, IsEditando stays true so
                    // the user can correct the data and save again.
                    IsEditando = false;

                    Sucesso = true;
                }
                catch (Exception e)
                {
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

        #region Excluir
        public ICommand ExcluirCommand
        {
            get
            {
                return _ExcluirCommand ?? (_ExcluirCommand = new CommandHandler(() => { ExcluirCommandExecute(); }));
            }
        }
        private ICommand _ExcluirCommand;

        /// <summary>
        /// Removes the selected document and the rows hanging off it, then clears the selection.
        /// </summary>
        private async void ExcluirCommandExecute()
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
                    ComandoExecutado = _ExcluirCommand;

                    // Only the delete level matters here, whatever the value of IsEditando.
                    if (!NivelExcluir)
                        throw new Exception("Usuário sem permissão para executar esta ação");

                    AntesExecutarComandoRaise(this, new EventArgs());

                    if (ComandoCancelado)
                        return;
               
                    using (var cnn = new Conexao())
                    {
                        // Links to fiscal documents go first, then invoices, and the document row
                        // last, all inside one transaction that is committed only if every delete
                        // succeeds.
                        cnn.StartTransaction();

                        var conhecimentos = new DfeConhecimentoTransporteDal(cnn).Listar((Dfe)null, ConhecimentoSelecionado, CargaBusca.Simples);
                        foreach (var conhecimento in conhecimentos)
                            DfeConhecimentoTransporteBll.Excluir(conhecimento, cnn);

                        foreach (var fatura in new ConhecimentoTransporteFaturaDal(cnn).Listar(ConhecimentoSelecionado))
                            new ConhecimentoTransporteFaturaDal(cnn).Excluir(ConhecimentoSelecionado, fatura);

                        new ConhecimentoTransporteDal(cnn).Excluir(ConhecimentoSelecionado.Id);

                        cnn.Commit();
                    }

                    // The selection is cleared only after Commit. Alterar therefore reports that a
                    // document must be loaded until another one is selected.
                    ConhecimentoSelecionado = null;
                    Sucesso = true;
                }
                catch (Exception e)
                {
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

        #region Cadastrar
        public ICommand CadastrarCommand
        {
            get
            {
                return _CadastrarCommand ?? (_CadastrarCommand = new CommandHandler(() => { CadastrarCommandExecute(); }));
            }
        }
        private ICommand _CadastrarCommand;

        /// <summary>
        /// Starts a new document for the session company in editing mode. The previous selection is
        /// dropped without being saved.
        /// </summary>
        private async void CadastrarCommandExecute()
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
                    ComandoExecutado = _CadastrarCommand;

                    AntesExecutarComandoRaise(this, new EventArgs());

                    if (ComandoCancelado)
                        return;

                    ConhecimentoSelecionado = new ConhecimentoTransporte() { IdEmpresa = Sessao.Current.Acesso.Empresa.Id };

                    IsEditando = true;

                    Sucesso = true;
                }
                catch (Exception e)
                {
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

        #region Alterar        
        public ICommand AlterarCommand
        {
            get
            {
                return _AlterarCommand ?? (_AlterarCommand = new CommandHandler(() => { AlterarCommandExecute(); }));
            }
        }
        private ICommand _AlterarCommand;

        /// <summary>
        /// Switches a stored selection into editing mode.
        /// </summary>
        private async void AlterarCommandExecute()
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
                    ComandoExecutado = _AlterarCommand;

                    AntesExecutarComandoRaise(this, new EventArgs());

                    if (ComandoCancelado)
                        return;

                    // This check follows the before-event, so listeners are notified even when no
                    // stored document is selected. An Id of 0 counts as not loaded.
                    if (ConhecimentoSelecionado == null || ConhecimentoSelecionado.Id == 0)
                        throw new ArgumentException("Carregue um Conhecimento para editar");

                    using (var cnn = new Conexao())
                    {
                        new ConhecimentoTransporteDal(cnn).Carregar(ConhecimentoSelecionado.Id, CargaBusca.Completa);
                    }
                   
                    IsEditando = true;

                    Sucesso = true;
                }
                catch (Exception e)
                {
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

        #region Cencelar Edicao
        public ICommand CancelarEdicaoCommand
        {
            get
            {
                return _CancelarEdicaoCommand ?? (_CancelarEdicaoCommand = new CommandHandler(() => { CancelarEdicaoCommandExecute(); }));
            }
        }
        private ICommand _CancelarEdicaoCommand;

        /// <summary>
        /// Leaves editing and clears the selection without touching the database, so unsaved
        /// changes are dropped.
        /// </summary>
        private async void CancelarEdicaoCommandExecute()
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
                    ComandoExecutado = _CancelarEdicaoCommand;

                    AntesExecutarComandoRaise(this, new EventArgs());

                    if (ComandoCancelado)
                        return;
                    
                    IsEditando = false;
                    ConhecimentoSelecionado = null;
                    Sucesso = true;
                }
                catch (Exception e)
                {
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
        #region Carregar

        public ICommand CarregarCommand
        {
            get
            {
                return _CarregarCommand ?? (_CarregarCommand = new CommandHandler(() => { CarregarCommandExecute(); }));
            }
        }
        private ICommand _CarregarCommand;

        /// <summary>
        /// Takes the document to load from Tag, not from a command parameter.
        /// </summary>
        private async void CarregarCommandExecute()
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
                    ComandoExecutado = _CarregarCommand;

                    AntesExecutarComandoRaise(this, new EventArgs());

                    if (ComandoCancelado)
                        return;

                    // The exact-type comparison skips a null Tag and any subclass instance; the
                    // command then still ends with Sucesso set to true.
                    if (Tag?.GetType() == typeof(ConhecimentoTransporte))
                    {
                        var conhecimento = Tag as ConhecimentoTransporte;

                        // An Id of zero or less skips the read and yields null.
                        using (var cnn = new Conexao())
                            conhecimento = conhecimento.Id > 0 ? new ConhecimentoTransporteDal(cnn).Carregar(conhecimento.Id) : null;

                        // When the stored document is not found (null or Id zero), the current selection
                        // stays unchanged.
                        if (conhecimento != null && conhecimento?.Id != 0L)
                            CarregarConhecimento(conhecimento);
                    }

                    Sucesso = true;
                }
                catch (Exception e)
                {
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

        /// <summary>
        /// Uses only the Id of its argument and reads everything again on one connection. It loads
        /// the complete document, its link list, and for each link the fiscal document, its issuer
        /// in full and its totals, replacing the partial objects the link list returned. Callers
        /// run it inside their try block, so any exception is reported like the rest of the
        /// command.
        /// </summary>
        private void CarregarConhecimento(ConhecimentoTransporte _conhecimento)
        {
            using (var cnn = new Conexao())
            {
                ConhecimentoSelecionado = new ConhecimentoTransporteDal(cnn).Carregar(_conhecimento.Id, CargaBusca.Completa);
                // The links are listed against the just-loaded selection and stored in DfesProxy,
                // which Salvar and RatearValorFrete later read.
                ConhecimentoSelecionado.DfesProxy = new DfeConhecimentoTransporteDal(cnn).Listar((Dfe)null, ConhecimentoSelecionado, CargaBusca.Simples);

                foreach (var dfecte in ConhecimentoSelecionado.DfesProxy)
                {
                    // The link list comes back with CargaBusca.Simples. Each Dfe is read again
                    // before its Emitente and Totais are filled.
                    dfecte.Dfe = new DfeDal(cnn).Carregar(dfecte.Dfe.Id, CargaBusca.Simples);
                    dfecte.Dfe.Emitente = new PessoaDal(cnn).Carregar(dfecte.Dfe.Emitente.Id, CargaBusca.Completa);
                    dfecte.Dfe.Totais = new DfeTotalDal(cnn).Carregar(dfecte.Dfe);
                }
            }
        }
        #endregion

        #region GerarFatura
        public ICommand GerarFaturasCommand
        {
            get
            {
                return _GerarFaturasCommand ?? (_GerarFaturasCommand = new CommandHandler(atendimento => { GerarFaturasCommandExecute(); }));
            }
        }
        private ICommand _GerarFaturasCommand;

        /// <summary>
        /// Places the invoices linked to the selection in Tag for the view. The command parameter
        /// is ignored.
        /// </summary>
        private async void GerarFaturasCommandExecute()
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
                    ComandoExecutado = _GerarFaturasCommand;
                    
                    List<Fatura> faturas;
                    using (var cnn = new Conexao())
                    {
                        // The invoices are read and placed in Tag before the before-event, so
                        // listeners can inspect them there.
                        faturas = new ConhecimentoTransporteFaturaDal(cnn).Listar(ConhecimentoSelecionado);
                    }
                    Tag = faturas;

                    AntesExecutarComandoRaise(this, new EventArgs());

                    if (ComandoCancelado)
                        return;

                    // With no stored selection the command fails after the before-event, and the
                    // Tag set above is left in place.
                    if (ConhecimentoSelecionado == null || ConhecimentoSelecionado.Id == 0)
                        throw new ArgumentException("Selecione um documento antes de continuar");
                    
                    Tag = faturas;

                    Sucesso = true;
                }
                catch (Exception e)
                {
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

        #region Ratear F.C.
        public ICommand RatearValorFreteCommand
        {
            get
            {
                return _RatearValorFreteCommand ?? (_RatearValorFreteCommand = new CommandHandler(atendimento => { RatearValorFreteCommandExecute(); }));
            }
        }
        private ICommand _RatearValorFreteCommand;

        /// <summary>
        /// Splits the selection's ValorServico across its linked fiscal documents in proportion to
        /// each one's freight total.
        /// </summary>
        private async void RatearValorFreteCommandExecute()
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
                    ComandoExecutado = _RatearValorFreteCommand;
                    
                    // This command raises no before-event, so ComandoCancelado is never read. A
                    // null link list becomes empty; with no links the body returns before any
                    // calculation, and finally still runs while Sucesso is not set.
                    ConhecimentoSelecionado.DfesProxy = ConhecimentoSelecionado.DfesProxy ?? new List<DfeConhecimentoTransporte>();

                    if (!ConhecimentoSelecionado.DfesProxy.Any())
                        return;

                    // First pass: each link's freight total from DfeBll.CalcularTotalFrete is
                    // stored in Estimado, kept in a dictionary keyed by Dfe.Id, and summed. Two
                    // links to the same Dfe.Id make Dictionary.Add throw, which ends in the catch.
                    var dicionario = new Dictionary<long, decimal>();
                    decimal total = 0;

                    using (var cnn = new Conexao())
                    {
                        foreach (var item in ConhecimentoSelecionado.DfesProxy)
                        {
                            var valor = DfeBll.CalcularTotalFrete(item.Dfe, cnn);
                            item.Estimado = valor;
                            dicionario.Add(item.Dfe.Id, valor);
                            total += valor;
                        }
                    }

                    // Second pass: each share is freight × ValorServico / total, rounded through
                    // Funcoes.Arredondar with 2 as the second argument.
                    foreach (var item in ConhecimentoSelecionado.DfesProxy)
                    {
                        item.Valor = Funcoes.Arredondar((dicionario[item.Dfe.Id] * (ConhecimentoSelecionado.ValorServico / total)), 2);
                    }

                    // The rounding leftover goes to the last link so the shares add up to
                    // ValorServico. Example: ValorServico 100 and three links with freight 1 each
                    // give 100/3 per share; if each comes back as 33.33, the sum is 99.99 and the
                    // last link gets 0.01 more, ending at 33.34.
                    ConhecimentoSelecionado.DfesProxy.LastOrDefault().Valor += ConhecimentoSelecionado.ValorServico - ConhecimentoSelecionado.DfesProxy.Sum(d => d.Valor);

                    Sucesso = true;
                }
                catch (Exception e)
                {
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

        #region Importar XML
        public ICommand ImportarXmlCommand
        {
            get
            {
                return _ImportarXmlCommand ?? (_ImportarXmlCommand = new CommandHandler(() => { ImportarXmlCommandExecute(); }));
            }
        }
        private ICommand _ImportarXmlCommand;

        /// <summary>
        /// Replaces the selection with a document parsed from an XML file and opens it for editing.
        /// </summary>
        private async void ImportarXmlCommandExecute()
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
                    ComandoExecutado = _ImportarXmlCommand;

                    AntesExecutarComandoRaise(this, new EventArgs());

                    if (ComandoCancelado)
                        return;

                    // Tag holds the path of the XML file. The file is read as UTF-8 and parsed by
                    // Cte.CarregarDeXml into a new selection that replaces the current one.
                    var xml = File.ReadAllText(Tag.ToString(), Encoding.UTF8);
                    var cte = new Cte();
                    ConhecimentoSelecionado = cte.CarregarDeXml(xml);

                    Pessoa pessoa;
                    using (var cnn = new Conexao())
                    {
                        // The issuer is looked up by its CNPJ on a short-lived connection. A
                        // stored match with a positive Id replaces the parsed issuer; otherwise
                        // the parsed one is kept.
                        pessoa = new PessoaDal(cnn).Carregar(ConhecimentoSelecionado.Emitente.Cnpj, CargaBusca.Simples);
                    }

                    if (pessoa?.Id > 0)
                    {
                        ConhecimentoSelecionado.Emitente = pessoa;
                    }

                    // The imported document is left unsaved in editing mode. Salvar later picks
                    // the register or alter rule from its Id.
                    IsEditando = true;

                    Sucesso = true;
                }
                catch (Exception e)
                {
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
    }
}
