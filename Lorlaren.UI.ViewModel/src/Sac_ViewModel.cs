/*
 * Presents Sac records for listing, editing and status changes, with each action gated by session
 * permission flags and by the record's status. Each command follows the same pattern: return early
 * if busy, set IsBusy, and run the work on a thread-pool task. The task records ComandoExecutado
 * and raises the before-event, stopping if ComandoCancelado is set, then does its work. A finally
 * block clears IsBusy, refreshes the Permite* flags and raises the after-event. Errors go to
 * RespostaComando and the log instead of propagating. A Pendente record can be edited, attended or
 * cancelled, an Atendido one concluded, and attend and conclude also read an argument from Tag.
 */
using Lorlaren.Business;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Lorlaren.UI.ViewModel
{
    public sealed class Sac_ViewModel : Base_ViewModel
    {
        /// <summary>
        /// Permission flags, set only in the constructor from the session because their setters are
        /// private; each pairs with a public Permite* property that also requires IsNotBusy.
        /// </summary>
        private bool _nivelCadastrar;
        private bool _nivelAlterar;
        private bool _nivelExcluir;
        private bool _nivelCancelar;
        private bool _nivelAtender;
        private bool _nivelConcluir;
        /// <summary>
        /// True while SacSelecionado is open for editing; CarregarSacCommand and
        /// IniciarEdicaoCommand refuse to run while it is set, and CancelarEdicaoCommand refuses to
        /// run while it is clear.
        /// </summary>
        private bool _isEditando;
        /// <summary>
        /// Search filters passed to SacDal.Listar by PesquisarCommand; a null filter is passed as
        /// null.
        /// </summary>
        private int? _filtroEmpresa;
        private DateTime _filtroDataInicial;
        private DateTime _filtroDataFinal;
        private SacTipo? _filtroTipo;
        private SacStatus? _filtroStatus;
        private Pessoa _filtroPessoa;
        private Deposito _filtroDeposito;
        private Produto _filtroProduto;
        private Sac _sacSelecionado;
        private List<Sac> _sacs;
        /// <summary>
        /// Backing fields for the commands, each created on the first read of its property and
        /// reused, so ComandoExecutado can be compared against the instance the view is bound to.
        /// </summary>
        private ICommand _InicializarCommand;
        private ICommand _CarregarSacCommand;
        private ICommand _IniciarEdicaoCommand;
        private ICommand _CancelarEdicaoCommand;
        private ICommand _PesquisarCommand;
        private ICommand _SalvarCommand;
        private ICommand _ExcluirCommand;
        private ICommand _AtenderCommand;
        private ICommand _ConcluirCommand;
        private ICommand _CancelarCommand;

        /// <summary>
        /// Besides its own name, the setter raises a change for the matching Permite* property,
        /// whose value is derived from this flag.
        /// </summary>
        private bool NivelCadastrar { get => _nivelCadastrar; set { if (this._nivelCadastrar == value) return; _nivelCadastrar = value; Lorlaren_NotifyPropertyChanged(nameof(PermiteCadastrar)); Lorlaren_NotifyPropertyChanged(nameof(NivelCadastrar)); } }
        private bool NivelAlterar { get => _nivelAlterar; set { if (this._nivelAlterar == value) return; _nivelAlterar = value; Lorlaren_NotifyPropertyChanged(nameof(PermiteAlterar)); Lorlaren_NotifyPropertyChanged(nameof(NivelAlterar)); } }
        private bool NivelExcluir { get => _nivelExcluir; set { if (this._nivelExcluir == value) return; _nivelExcluir = value; Lorlaren_NotifyPropertyChanged(nameof(PermiteExcluir)); Lorlaren_NotifyPropertyChanged(nameof(NivelExcluir)); } }
        private bool NivelCancelar { get => _nivelCancelar; set { if (this._nivelCancelar == value) return; _nivelCancelar = value; Lorlaren_NotifyPropertyChanged(nameof(PermiteCancelar)); Lorlaren_NotifyPropertyChanged(nameof(NivelCancelar)); } }
        private bool NivelAtender { get => _nivelAtender; set { if (this._nivelAtender == value) return; _nivelAtender = value; Lorlaren_NotifyPropertyChanged(nameof(PermiteAtender)); Lorlaren_NotifyPropertyChanged(nameof(NivelAtender)); } }
        private bool NivelConcluir { get => _nivelConcluir; set { if (this._nivelConcluir == value) return; _nivelConcluir = value; Lorlaren_NotifyPropertyChanged(nameof(PermiteConcluir)); Lorlaren_NotifyPropertyChanged(nameof(NivelConcluir)); } }
        /// <summary>
        /// Raises IsNotEditando as well, because that property is only the negation of this one and
        /// has no setter of its own.
        /// </summary>
        public bool IsEditando { get => _isEditando; set { if (this._isEditando == value) return; _isEditando = value; Lorlaren_NotifyPropertyChanged(nameof(IsNotEditando)); Lorlaren_NotifyPropertyChanged(nameof(IsEditando)); } }
        public bool IsNotEditando { get => !IsEditando; }
        /// <summary>
        /// These three depend only on the permission and busy state, so they stay true whatever
        /// record is selected.
        /// </summary>
        public bool PermiteCadastrar => NivelCadastrar && IsNotBusy;
        public bool PermiteAlterar => NivelAlterar && IsNotBusy;
        public bool PermiteExcluir => NivelExcluir && IsNotBusy;
        /// <summary>
        /// SacSelecionado?.Id &gt; 0 is false when nothing is selected, because a lifted comparison
        /// with null yields false; so an unsaved Pendente record with Id 0 also gives false here.
        /// </summary>
        public bool PermiteCancelar => NivelCancelar && IsNotBusy && (SacSelecionado?.Id > 0) && SacSelecionado?.Status == Core.Model.SacStatus.Pendente;
        public bool PermiteAtender => NivelAtender && IsNotBusy && (SacSelecionado?.Id > 0) && SacSelecionado?.Status == Core.Model.SacStatus.Pendente;
        /// <summary>
        /// Concluding needs status Atendido, whereas cancelling and attending need Pendente, so at
        /// most one of these two groups can be true for a given record.
        /// </summary>
        public bool PermiteConcluir => NivelConcluir && IsNotBusy && (SacSelecionado?.Id > 0) && SacSelecionado?.Status == Core.Model.SacStatus.Atendido;
        /// <summary>
        /// Reads every permission once from the current session, then sets default filters covering
        /// today and the seven days before it, up to the end of today (eight calendar days),
        /// limited to the user's company and Pendente status.
        /// </summary>
        public Sac_ViewModel() : base()
        {
            this.NivelCadastrar = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivEstoqueSacCadastrar);
            this.NivelAlterar = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivEstoqueSacAlterar);
            this.NivelExcluir = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivEstoqueSacExcluir);
            this.NivelCancelar = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivEstoqueSacCancelar);
            this.NivelAtender = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivEstoqueSacAtender);
            this.NivelConcluir = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivEstoqueSacConcluir);
            this.IsEditando = false;
            this.FiltroEmpresa = Sessao.Current.Acesso.Empresa.Id;
            this.FiltroDataInicial = DateTime.Today.AddDays(-7);
            this.FiltroDataFinal = DateTime.Today;
            this.FiltroStatus = Core.Model.SacStatus.Pendente;
            // Starts with an empty, unsaved record and an empty list rather than null, so bindings
            // have something to read before the first search.
            this.SacSelecionado = new Sac();
            this.Sacs = new List<Sac>();
        }
        #region Propriedades
        public int? FiltroEmpresa { get => this._filtroEmpresa; set { if (Equals(this._filtroEmpresa, value)) return; _filtroEmpresa = value; Lorlaren_NotifyPropertyChanged(nameof(FiltroEmpresa)); } }
        public DateTime FiltroDataInicial { get => this._filtroDataInicial; set { if (Equals(this._filtroDataInicial, value)) return; _filtroDataInicial = value; Lorlaren_NotifyPropertyChanged(nameof(FiltroDataInicial)); } }
        public DateTime FiltroDataFinal { get => this._filtroDataFinal; set { if (Equals(this._filtroDataFinal, value)) return; _filtroDataFinal = value; Lorlaren_NotifyPropertyChanged(nameof(FiltroDataFinal)); } }
        public SacTipo? FiltroTipo { get => this._filtroTipo; set { if (Equals(this._filtroTipo, value)) return; _filtroTipo = value; Lorlaren_NotifyPropertyChanged(nameof(FiltroTipo)); } }
        public SacStatus? FiltroStatus { get => this._filtroStatus; set { if (Equals(this._filtroStatus, value)) return; _filtroStatus = value; Lorlaren_NotifyPropertyChanged(nameof(FiltroStatus)); } }
        public Pessoa FiltroPessoa { get => this._filtroPessoa; set { if (Equals(this._filtroPessoa, value)) return; _filtroPessoa = value; Lorlaren_NotifyPropertyChanged(nameof(FiltroPessoa)); } }
        public Deposito FiltroDeposito { get => this._filtroDeposito; set { if (Equals(this._filtroDeposito, value)) return; _filtroDeposito = value; Lorlaren_NotifyPropertyChanged(nameof(FiltroDeposito)); } }
        public Produto FiltroProduto { get => this._filtroProduto; set { if (Equals(this._filtroProduto, value)) return; _filtroProduto = value; Lorlaren_NotifyPropertyChanged(nameof(FiltroProduto)); } }
        /// <summary>
        /// The three status-dependent Permite* flags are re-raised on every new selection; a change
        /// to Status inside the same object does not pass through here, so commands rely on
        /// CanExecuteAllCommands instead.
        /// </summary>
        public Sac SacSelecionado { get => this._sacSelecionado; set { if (Equals(this._sacSelecionado, value)) return; _sacSelecionado = value; Lorlaren_NotifyPropertyChanged(nameof(PermiteCancelar)); Lorlaren_NotifyPropertyChanged(nameof(PermiteAtender)); Lorlaren_NotifyPropertyChanged(nameof(PermiteConcluir)); Lorlaren_NotifyPropertyChanged(nameof(SacSelecionado)); } }
        public List<Sac> Sacs { get => this._sacs; set { if (Equals(this._sacs, value)) return; _sacs = value; Lorlaren_NotifyPropertyChanged(nameof(Sacs)); } }
        /// <summary>
        /// Raises change notifications for all six Permite* properties so bindings re-read them;
        /// each command calls it after changing IsBusy, since those flags depend on IsNotBusy.
        /// </summary>
        private void CanExecuteAllCommands()
        {
            Lorlaren_NotifyPropertyChanged(nameof(PermiteCadastrar));
            Lorlaren_NotifyPropertyChanged(nameof(PermiteAlterar));
            Lorlaren_NotifyPropertyChanged(nameof(PermiteExcluir));
            Lorlaren_NotifyPropertyChanged(nameof(PermiteCancelar));
            Lorlaren_NotifyPropertyChanged(nameof(PermiteAtender));
            Lorlaren_NotifyPropertyChanged(nameof(PermiteConcluir));
        }
        #endregion Propriedades

        #region Comandos
        /// <summary>
        /// The command parameter is passed through as the record to open; it may be null to start a
        /// new one.
        /// </summary>
        public ICommand InicializarCommand => this._InicializarCommand ?? (this._InicializarCommand = new CommandHandler(sac => { InicializarCommandExecute(sac); }));
        private async void InicializarCommandExecute(object sac)
        {
            if (IsBusy) return;
            // IsBusy is set before the task is scheduled so a second invocation arriving in the
            // meantime returns at the check above.
            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    this.IsBusy = true;
                    this.TextoAguardar = "Aguarde, inicializando...";
                    CanExecuteAllCommands();
                    this.ComandoExecutado = _InicializarCommand;
                    this.AntesExecutarComandoRaise(this, new EventArgs());
                    // Returning here still runs the finally block, which clears IsBusy and raises
                    // the after-event.
                    if (this.ComandoCancelado) return;
                    if (sac != null)
                    {
                        // The passed record is replaced by a fresh full load using only its Id, so
                        // any fields set on the parameter object itself are discarded.
                        using (var pBd = new Conexao()) sac = new SacDal(pBd).Carregar(((Sac)sac).Id, CargaBusca.Completa);
                        // A loaded record with Id above 0 opens directly in edit mode; with a null
                        // parameter IsEditando keeps its previous value.
                        this.IsEditando = ((Sac)sac).Id > 0;
                    }
                    // A new record is created for the session's company with Cliente and Produto
                    // cleared.
                    this.SacSelecionado = (Sac)sac ?? new Sac
                    {
                        IdEmpresa = Sessao.Current.Acesso.Empresa.Id,
                        Cliente = null,
                        Produto = null
                    };
                    Sucesso = true;
                }
                catch (Exception ex)
                {
                    this.RespostaComando = ex.Message;
                    Funcoes.GravarLog(ex);
                }
                finally
                {
                    this.IsBusy = false;
                    CanExecuteAllCommands();
                    this.DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }
        /// <summary>
        /// The parameter must be a boxed long: unboxing with (long) throws InvalidCastException for
        /// a boxed int, and that exception is caught and reported like any other failure.
        /// </summary>
        public ICommand CarregarSacCommand => this._CarregarSacCommand ?? (this._CarregarSacCommand = new CommandHandler(id => { CarregarSacCommandExecute(id); }));
        private async void CarregarSacCommandExecute(object id)
        {
            // Refused while editing, so a record under edit is not replaced by a reload.
            if (IsBusy || IsEditando) return;
            await Task.Run(() =>
            {
                try
                {
                    this.IsBusy = true;
                    this.TextoAguardar = "Aguarde, carregando...";
                    CanExecuteAllCommands();
                    this.ComandoExecutado = _CarregarSacCommand;
                    this.AntesExecutarComandoRaise(this, new EventArgs());
                    if (this.ComandoCancelado) return;
                    Sac Sac;
                    using (var pBd = new Conexao()) Sac = new SacDal(pBd).Carregar((long)id, CargaBusca.Completa);
                    // A missing record becomes an error message in RespostaComando; the previous
                    // selection is kept.
                    if (Sac == null)
                        throw new ArgumentException("SAC não encontrado");
                    this.SacSelecionado = Sac;
                    this.IsEditando = false;
                    Sucesso = true;
                }
                catch (Exception ex)
                {
                    this.RespostaComando = ex.Message;
                    Funcoes.GravarLog(ex);
                }
                finally
                {
                    this.IsBusy = false;
                    CanExecuteAllCommands();
                    this.DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }
        /// <summary>
        /// Opens the selected record for editing, or a new record when nothing is selected.
        /// </summary>
        public ICommand IniciarEdicaoCommand => this._IniciarEdicaoCommand ?? (this._IniciarEdicaoCommand = new CommandHandler(() => { IniciarEdicaoCommandExecute(); }));
        private async void IniciarEdicaoCommandExecute()
        {
            if (IsBusy || IsEditando) return;
            await Task.Run(() =>
            {
                try
                {
                    this.IsBusy = true;
                    this.TextoAguardar = "Aguarde, processando...";
                    CanExecuteAllCommands();
                    this.ComandoExecutado = _IniciarEdicaoCommand;
                    this.AntesExecutarComandoRaise(this, new EventArgs());
                    if (this.ComandoCancelado) return;
                    // An existing record (Id above 0) must be Pendente and the user must hold the
                    // alter permission; the status check comes first, so a non-Pendente record
                    // reports its status even to a user without permission. Otherwise the
                    // cadastrar permission is required.
                    if (this.SacSelecionado?.Id > 0)
                    {
                        if (this.SacSelecionado.Status != Core.Model.SacStatus.Pendente)
                            throw new ArgumentException("Não é possível alterar um sac com status \"" + Funcoes.GetEnumDescription(this.SacSelecionado.Status) + "\"");
                        if (!this.NivelAlterar)
                            throw new Exception("Usuário sem permissão para excutar esta ação");
                    }
                    else if (!this.NivelCadastrar)
                        throw new Exception("Usuário sem permissão para excutar esta ação");
                    // When nothing is selected, a new record for the session's company is created,
                    // as in InicializarCommand.
                    this.SacSelecionado = this.SacSelecionado ?? new Sac
                    {
                        IdEmpresa = Sessao.Current.Acesso.Empresa.Id,
                        Cliente = null,
                        Produto = null
                    };
                    this.SacSelecionado = this.SacSelecionado ?? new Sac();
                    this.IsEditando = true;
                    Sucesso = true;
                }
                catch (Exception ex)
                {
                    this.RespostaComando = ex.Message;
                    Funcoes.GravarLog(ex);
                }
                finally
                {
                    this.IsBusy = false;
                    CanExecuteAllCommands();
                    this.DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }
        public ICommand CancelarEdicaoCommand => this._CancelarEdicaoCommand ?? (this._CancelarEdicaoCommand = new CommandHandler(() => { CancelarEdicaoCommandExecute(); }));
        /// <summary>
        /// Discards the edit only in memory: no database call is made, and SacSelecionado becomes
        /// null, which turns PermiteCancelar, PermiteAtender and PermiteConcluir false.
        /// </summary>
        private async void CancelarEdicaoCommandExecute()
        {
            if (IsBusy || IsNotEditando) return;
            await Task.Run(() =>
            {
                try
                {
                    this.IsBusy = true;
                    this.TextoAguardar = "Aguarde, processando...";
                    CanExecuteAllCommands();
                    this.ComandoExecutado = _CancelarEdicaoCommand;
                    this.AntesExecutarComandoRaise(this, new EventArgs());
                    if (this.ComandoCancelado) return;
                    this.IsEditando = false;
                    this.SacSelecionado = null;
                    Sucesso = true;
                }
                catch (Exception ex)
                {
                    this.RespostaComando = ex.Message;
                    Funcoes.GravarLog(ex);
                }
                finally
                {
                    this.IsBusy = false;
                    CanExecuteAllCommands();
                    this.DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }
        public ICommand PesquisarCommand => this._PesquisarCommand ?? (this._PesquisarCommand = new CommandHandler(() => { PesquisarCommandExecute(); }));
        /// <summary>
        /// Unlike the other commands, IsBusy is set inside the task, and the cancellation check
        /// sits outside the try block, so that path clears IsBusy and raises the after-event itself
        /// before returning.
        /// </summary>
        private async void PesquisarCommandExecute()
        {
            if (IsBusy) return;
            await Task.Run(() =>
            {
                this.IsBusy = true;
                this.TextoAguardar = "Aguarde, consultando...";
                CanExecuteAllCommands();
                this.ComandoExecutado = _PesquisarCommand;
                this.AntesExecutarComandoRaise(this, new EventArgs());
                if (this.ComandoCancelado)
                {
                    this.IsBusy = false;
                    CanExecuteAllCommands();
                    this.DepoisExecutarComandoRaise(this, new EventArgs());
                    return;
                }
                try
                {
                    List<Sac> pListaSac;
                    // The end date is widened to the last tick of its day (Date plus one day minus
                    // one tick), so records at any time on the final day are included; the company
                    // filter is wrapped in an Empresa holding only its Id.
                    using(var pConexao = new Conexao())
                        pListaSac = new SacDal(pConexao).Listar(this.FiltroEmpresa == null ? null : new Empresa { Id = this.FiltroEmpresa.Value }, this.FiltroDataInicial, this.FiltroDataFinal.Date.AddDays(1).AddTicks(-1), this.FiltroTipo, this.FiltroStatus, null, this.FiltroPessoa, this.FiltroDeposito, this.FiltroProduto);
                    // Results are ordered by DataHora, oldest first.
                    pListaSac.Sort((s1, s2) => s1.DataHora.CompareTo(s2.DataHora));
                    this.Sacs = pListaSac;
                    this.Sucesso = true;
                }
                catch (Exception ex)
                {
                    this.RespostaComando = ex.Message;
                    Funcoes.GravarLog(ex);
                }
                finally
                {
                    this.IsBusy = false;
                    CanExecuteAllCommands();
                    this.DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }
        public ICommand SalvarCommand => this._SalvarCommand ?? (this._SalvarCommand = new CommandHandler(() => { SalvarCommandExecute(); }));
        /// <summary>
        /// Saves SacSelecionado, choosing the required permission by whether the record already
        /// exists in the database.
        /// </summary>
        private async void SalvarCommandExecute()
        {
            if (IsBusy) return;
            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    this.IsBusy = true;
                    this.TextoAguardar = "Aguarde, processando...";
                    CanExecuteAllCommands();
                    this.ComandoExecutado = _SalvarCommand;
                    bool PodeAlterar = false;
                    // The existence check loads the record by Id: Id 0 gives false, and so does an
                    // Id of 15 that is not found. In both cases the save counts as a new record
                    // and needs the cadastrar permission; an Id of 15 that is found needs the
                    // alter permission.
                    if (this.SacSelecionado.Id > 0)
                    {
                        using (var pBd = new Conexao())
                            PodeAlterar = new SacDal(pBd).Carregar(this.SacSelecionado.Id, CargaBusca.Simples) != null;
                    }
                    // The permission check runs before the before-event, so its handlers are not
                    // called for a save the user may not perform.
                    if ((PodeAlterar && !NivelAlterar) || (!PodeAlterar && !NivelCadastrar))
                        throw new Exception("Usuário sem permissão para executar esta ação");
                    this.AntesExecutarComandoRaise(this, new EventArgs());
                    if (this.ComandoCancelado) return;
                    // SacBll.Validar runs before the connection is opened; if it throws, nothing
                    // is written and edit mode stays on.
                    SacBll.Validar(this.SacSelecionado);
                    using (var pBd = new Conexao())
                        new SacDal(pBd).Salvar(this.SacSelecionado);
                    Sucesso = true;
                    // Edit mode ends only after a successful save; on failure the record stays
                    // open for correction.
                    this.IsEditando = false;
                }
                catch (Exception ex)
                {
                    this.RespostaComando = ex.Message;
                    Funcoes.GravarLog(ex);
                }
                finally
                {
                    this.IsBusy = false;
                    CanExecuteAllCommands();
                    this.DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }
        public ICommand ExcluirCommand => this._ExcluirCommand ?? (this._ExcluirCommand = new CommandHandler(() => { ExcluirCommandExecute(); }));
        /// <summary>
        /// Deletes by SacSelecionado.Id after the permission check; no status check is made, and
        /// Sacs and SacSelecionado are left as they are.
        /// </summary>
        private async void ExcluirCommandExecute()
        {
            if (IsBusy) return;
            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    this.ComandoExecutado = _ExcluirCommand;
                    this.IsBusy = true;
                    this.TextoAguardar = "Aguarde, processando...";
                    CanExecuteAllCommands();
                    if (!NivelExcluir)
                        throw new Exception("Usuário sem permissão para excutar esta ação");
                    this.AntesExecutarComandoRaise(this, new EventArgs());
                    if (this.ComandoCancelado) return;
                    using (var pBd = new Conexao())
                        new SacDal(pBd).Excluir(this.SacSelecionado.Id);
                    Sucesso = true;
                }
                catch (Exception ex)
                {
                    this.RespostaComando = ex.Message;
                    Funcoes.GravarLog(ex);
                }
                finally
                {
                    this.IsBusy = false;
                    CanExecuteAllCommands();
                    this.DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }
        public ICommand AtenderCommand => this._AtenderCommand ?? (this._AtenderCommand = new CommandHandler(() => { AtenderCommandExecute(); }));
        /// <summary>
        /// Marks a Pendente record as attended. For type Troca it also records a stock movement,
        /// and Tag must hold the Deposito to use.
        /// </summary>
        private async void AtenderCommandExecute()
        {
            if (IsBusy) return;
            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    this.ComandoExecutado = _AtenderCommand;
                    this.IsBusy = true;
                    this.TextoAguardar = "Aguarde, processando...";
                    CanExecuteAllCommands();
                    if (!NivelAtender)
                        throw new Exception("Usuário sem permissão para excutar esta ação");
                    this.AntesExecutarComandoRaise(this, new EventArgs());
                    if (this.ComandoCancelado) return;
                    Sac Sac;
                    // The record is reloaded with a simple load so the status check uses the
                    // stored status, not the one in the possibly outdated list.
                    using (var pBd = new Conexao()) Sac = new SacDal(pBd).Carregar(this.SacSelecionado.Id, CargaBusca.Simples);
                    if (Sac.Status != Core.Model.SacStatus.Pendente)
                        throw new ArgumentException("Não é possível atender um SAC com status \"" + Funcoes.GetEnumDescription(Sac.Status) + "\"");
                    // For Troca the Tag check runs before any transaction is opened, so a missing
                    // warehouse writes nothing.
                    if (Sac.Tipo == SacTipo.Troca && !(Tag is Deposito))
                        throw new ArgumentException("Atendimento por troca exige um depósito");
                    using (var pBd = new Conexao())
                    {
                        // The stock movement and the status change share one connection and
                        // transaction; Commit is reached only when both calls succeed.
                        pBd.StartTransaction();
                        if (Sac.Tipo == SacTipo.Troca)
                        {
                            // The movement stores the negated quantity (Quantidade 3 becomes
                            // Estoque -3). Its description pads the company Id to three digits and
                            // formats the Sac Id with the current culture's group separator, so
                            // company 7 and Id 1234 give "SAC 007/1,234" under en-US.
                            EstoqueMovimentacaoBll.Salvar(new EstoqueMovimentacao
                            {
                                IdEmpresa = Sessao.Current.Acesso.Empresa.Id,
                                Usuario = Sessao.Current.Acesso.Usuario,
                                Origem = "Sac",
                                Operacao = "Atendimento",
                                Id1 = Sac.Id,
                                Deposito = (Deposito)Tag,
                                Produto = Sac.Produto,
                                Lote = Sac.Lote,
                                Estoque = -Sac.Quantidade,
                                Descricao = $"SAC {Sac.IdEmpresa:D3}/{Sac.Id:N0}"
                            }, pBd);
                        }
                        // This call runs for every type. For a type other than exchange, a Tag that
                        // is not a warehouse is passed as null.
                        new SacDal(pBd).Atender(Sac.Id, Tag as Deposito);
                        pBd.Commit();
                    }
                    Sucesso = true;
                }
                catch (Exception ex)
                {
                    this.RespostaComando = ex.Message;
                    Funcoes.GravarLog(ex);
                }
                finally
                {
                    this.IsBusy = false;
                    CanExecuteAllCommands();
                    this.DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }
        public ICommand ConcluirCommand => this._ConcluirCommand ?? (this._ConcluirCommand = new CommandHandler(() => { ConcluirCommandExecute(); }));
        /// <summary>
        /// Concludes an Atendido record, taking the SacFormaAtendimento to record from Tag.
        /// </summary>
        private async void ConcluirCommandExecute()
        {
            if (IsBusy) return;
            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    this.ComandoExecutado = _ConcluirCommand;
                    this.IsBusy = true;
                    this.TextoAguardar = "Aguarde, processando...";
                    CanExecuteAllCommands();
                    if (!NivelConcluir)
                        throw new Exception("Usuário sem permissão para excutar esta ação");
                    this.AntesExecutarComandoRaise(this, new EventArgs());
                    if (this.ComandoCancelado) return;
                    Sac pSac;
                    SacFormaAtendimento pFormaAtendimento;
                    using (var pBd = new Conexao())
                        pSac = new SacDal(pBd).Carregar(this.SacSelecionado.Id, CargaBusca.Simples);
                    // Only Atendido may be concluded, so a record must pass through AtenderCommand
                    // first; the status is read from the database as in AtenderCommand.
                    if (pSac.Status != Core.Model.SacStatus.Atendido)
                        throw new ArgumentException("Não é possível concluir um SAC com status \"" + Funcoes.GetEnumDescription(pSac.Status) + "\"");
                    // A Tag of a different type makes this cast throw InvalidCastException, which
                    // is reported through RespostaComando before any transaction starts.
                    pFormaAtendimento = ((SacFormaAtendimento)this.Tag);
                    using (var pBd = new Conexao())
                    {
                        pBd.StartTransaction();
                        new SacDal(pBd).Concluir(pSac.Id, pFormaAtendimento);
                        pBd.Commit();
                    }
                    Sucesso = true;
                }
                catch (Exception ex)
                {
                    this.RespostaComando = ex.Message;
                    Funcoes.GravarLog(ex);
                }
                finally
                {
                    this.IsBusy = false;
                    CanExecuteAllCommands();
                    this.DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }
        public ICommand CancelarCommand => this._CancelarCommand ?? (this._CancelarCommand = new CommandHandler(() => { CancelarCommandExecute(); }));
        /// <summary>
        /// Cancels a Pendente record after confirming its stored status; the cancel is a single
        /// SacDal call on its own connection, without an explicit transaction.
        /// </summary>
        private async void CancelarCommandExecute()
        {
            if (IsBusy) return;
            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    this.ComandoExecutado = _CancelarCommand;
                    this.IsBusy = true;
                    this.TextoAguardar = "Aguarde, processando...";
                    CanExecuteAllCommands();
                    if (!NivelCancelar)
                        throw new Exception("Usuário sem permissão para excutar esta ação");
                    this.AntesExecutarComandoRaise(this, new EventArgs());
                    if (this.ComandoCancelado) return;
                    Sac Sac;
                    using (var pBd = new Conexao())
                        Sac = new SacDal(pBd).Carregar(this.SacSelecionado.Id, CargaBusca.Simples);
                    // Reloading first means a record attended elsewhere since the list was loaded
                    // is rejected rather than cancelled.
                    if (Sac.Status != Core.Model.SacStatus.Pendente)
                        throw new ArgumentException("Não é possível cancelar um SAC com status \"" + Funcoes.GetEnumDescription(Sac.Status) + "\"");
                    using (var pBd = new Conexao())
                        new SacDal(pBd).Cancelar(this.SacSelecionado.Id);
                    Sucesso = true;
                }
                catch (Exception ex)
                {
                    this.RespostaComando = ex.Message;
                    Funcoes.GravarLog(ex);
                }
                finally
                {
                    this.IsBusy = false;
                    CanExecuteAllCommands();
                    this.DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }
        #endregion Comandos
    }
}
