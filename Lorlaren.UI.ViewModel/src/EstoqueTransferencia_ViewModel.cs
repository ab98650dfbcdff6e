/*
 * Backs a screen for stock transfers between depositos: it searches transfers by filter, loads
 * one, edits its header and items in memory, and then saves, cancels, finalizes or issues a fiscal
 * document for it. Every command follows one pattern: a guard on IsBusy and IsEditando, then work
 * on Task.Run that sets the wait text, raises the before event (whose handler may cancel), does
 * its job, and then either sets Sucesso or stores the error message in RespostaComando. A finally
 * block then clears IsBusy, refreshes the permission flags and raises the after event.
 * TransferenciaSelecionada is the shared state every command reads or replaces. IsEditando splits
 * the commands: item edits, Salvar and CancelarEdicao run only while editing, while loading,
 * Cancelar, Finalizar and NotaFiscal run only outside it, so the usual order is IniciarEdicao,
 * then item commands, then Salvar or CancelarEdicao.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Business;
using Lorlaren.Tools;

namespace Lorlaren.UI.ViewModel
{
    /// <summary>
    /// Holds the list and filter state for the transfer screen and the one transfer being viewed or
    /// edited; it relies on Base_ViewModel for IsBusy, the before and after events and the result
    /// fields.
    /// </summary>
    public sealed class EstoqueTransferencia_ViewModel : Base_ViewModel
    {

        #region Propriedades

        /// <summary>
        /// Raw access levels read once from the session in the constructor; the public Permite
        /// flags combine them with busy and selection state.
        /// </summary>
        private bool _PermiteCadastrar;
        private bool _PermiteAlterar;
        private bool _PermiteFinalizar;
        private bool _PermiteCancelar;
        private bool _PermiteImprimir;
        private bool _PermiteNotaFiscal;
        /// <summary>
        /// True between a successful IniciarEdicao and a successful Salvar or CancelarEdicao, and
        /// it decides which commands their guards let through.
        /// </summary>
        private bool _IsEditando;
        private List<EstoqueTransferencia> _Transferencias;
        private EstoqueTransferencia _TransferenciaSelecionada;
        /// <summary>
        /// The item highlighted in the item list, used by AlterarItem as the source to edit and by
        /// ExcluirItem as the item to remove.
        /// </summary>
        private EstoqueTransferenciaItem _TransferenciaItemSelecionado;
        /// <summary>
        /// The item being typed in; SalvarItem merges it into TransferenciaSelecionada.Itens and
        /// then replaces it with a fresh empty item.
        /// </summary>
        private EstoqueTransferenciaItem _TransferenciaItemAlterando;


        #region Acesso

        /// <summary>
        /// Each Nivel setter also passes the matching Permite name, because that flag is derived
        /// from this level and has no setter of its own.
        /// </summary>
        private bool NivelCadastrar { get { return _PermiteCadastrar; } set { if (_PermiteCadastrar == value) return; _PermiteCadastrar = value; Lorlaren_NotifyPropertyChanged(nameof(PermiteCadastrar)); Lorlaren_NotifyPropertyChanged(nameof(NivelCadastrar)); } }
        private bool NivelAlterar { get { return _PermiteAlterar; } set { if (_PermiteAlterar == value) return; _PermiteAlterar = value; Lorlaren_NotifyPropertyChanged(nameof(PermiteAlterar)); Lorlaren_NotifyPropertyChanged(nameof(NivelAlterar)); } }
        private bool NivelFinalizar { get { return _PermiteFinalizar; } set { if (_PermiteFinalizar == value) return; _PermiteFinalizar = value; Lorlaren_NotifyPropertyChanged(nameof(PermiteFinalizar)); Lorlaren_NotifyPropertyChanged(nameof(NivelFinalizar)); } }
        private bool NivelCancelar { get { return _PermiteCancelar; } set { if (_PermiteCancelar == value) return; _PermiteCancelar = value; Lorlaren_NotifyPropertyChanged(nameof(PermiteCancelar)); Lorlaren_NotifyPropertyChanged(nameof(NivelCancelar)); } }
        private bool NivelImprimir { get { return _PermiteImprimir; } set { if (_PermiteImprimir == value) return; _PermiteImprimir = value; Lorlaren_NotifyPropertyChanged(nameof(PermiteImprimir)); Lorlaren_NotifyPropertyChanged(nameof(NivelImprimir)); } }
        private bool NivelNotaFiscal { get { return _PermiteNotaFiscal; } set { if (_PermiteNotaFiscal == value) return; _PermiteNotaFiscal = value; Lorlaren_NotifyPropertyChanged(nameof(PermiteNotaFiscal)); Lorlaren_NotifyPropertyChanged(nameof(NivelNotaFiscal)); } }

        /// <summary>
        /// IsNotEditando is computed, so the setter raises it as well to keep bindings on both
        /// names in step.
        /// </summary>
        public bool IsEditando { get { return _IsEditando; } set { if (_IsEditando == value) return; _IsEditando = value; Lorlaren_NotifyPropertyChanged(nameof(IsNotEditando)); Lorlaren_NotifyPropertyChanged(nameof(IsEditando)); } }
        public bool IsNotEditando { get { return !this.IsEditando; } }

        /// <summary>
        /// Creating a transfer needs no selection, so unlike the other flags this one checks only
        /// the level and IsNotBusy.
        /// </summary>
        public bool PermiteCadastrar { get { return this.NivelCadastrar && this.IsNotBusy; } }
        /// <summary>
        /// A null selection makes ?.Id null, and null &gt; 0 is false, so the flag is off. A new
        /// transfer whose Id is still 0 also gives false, even when NivelAlterar is true.
        /// </summary>
        public bool PermiteAlterar { get { return this.NivelAlterar && this.IsNotBusy && this.TransferenciaSelecionada?.Id > 0; } }
        public bool PermiteFinalizar { get { return this.NivelFinalizar && this.IsNotBusy && this.TransferenciaSelecionada?.Id > 0; } }
        public bool PermiteCancelar { get { return this.NivelCancelar && this.IsNotBusy && this.TransferenciaSelecionada?.Id > 0; } }
        public bool PermiteImprimir { get { return this.NivelImprimir && this.IsNotBusy && this.TransferenciaSelecionada?.Id > 0; } }
        public bool PermiteNotaFiscal { get { return this.NivelNotaFiscal && this.IsNotBusy && this.TransferenciaSelecionada?.Id > 0; } }

        #endregion

        public List<EstoqueTransferencia> Transferencias { get { return _Transferencias; } set { if (object.Equals(_Transferencias, value)) return; _Transferencias = value; Lorlaren_NotifyPropertyChanged(nameof(Transferencias)); } }
        /// <summary>
        /// The selection feeds every Permite flag except PermiteCadastrar, so changing it raises
        /// those five names as well as its own.
        /// </summary>
        public EstoqueTransferencia TransferenciaSelecionada { get { return _TransferenciaSelecionada; } set { if (object.Equals(_TransferenciaSelecionada, value)) return; _TransferenciaSelecionada = value; Lorlaren_NotifyPropertyChanged(nameof(PermiteAlterar)); Lorlaren_NotifyPropertyChanged(nameof(PermiteFinalizar)); Lorlaren_NotifyPropertyChanged(nameof(PermiteCancelar)); Lorlaren_NotifyPropertyChanged(nameof(PermiteImprimir)); Lorlaren_NotifyPropertyChanged(nameof(PermiteNotaFiscal)); Lorlaren_NotifyPropertyChanged(nameof(TransferenciaSelecionada)); } }
        public EstoqueTransferenciaItem TransferenciaItemSelecionado { get { return _TransferenciaItemSelecionado; } set { if (object.Equals(_TransferenciaItemSelecionado, value)) return; _TransferenciaItemSelecionado = value; Lorlaren_NotifyPropertyChanged(nameof(TransferenciaItemSelecionado)); } }
        public EstoqueTransferenciaItem TransferenciaItemAlterando { get { return _TransferenciaItemAlterando; } set { if (object.Equals(_TransferenciaItemAlterando, value)) return; _TransferenciaItemAlterando = value; Lorlaren_NotifyPropertyChanged(nameof(TransferenciaItemAlterando)); } }

        
        #region Filtros

        /// <summary>
        /// A null status is passed to the query as it stands; the constructor starts it at
        /// Pendente.
        /// </summary>
        private TransferenciaStatus? _FiltroStatus;
        private DateTime _FiltroDataInicial;
        private DateTime _FiltroDataFinal;
        /// <summary>
        /// These entity filters are sent to the query only when their Id is above 0; otherwise null
        /// goes in their place.
        /// </summary>
        private Deposito _FiltroOrigem;
        private Deposito _FiltroDestino;
        private Pessoa _FiltroMotorista;
        private Produto _FiltroProduto;

        public TransferenciaStatus? FiltroStatus { get { return _FiltroStatus; } set { if (_FiltroStatus == value) return; _FiltroStatus = value; Lorlaren_NotifyPropertyChanged(nameof(FiltroStatus)); } }
        public DateTime FiltroDataInicial { get { return _FiltroDataInicial; } set { if (_FiltroDataInicial == value) return; _FiltroDataInicial = value; Lorlaren_NotifyPropertyChanged(nameof(FiltroDataInicial)); } }
        public DateTime FiltroDataFinal { get { return _FiltroDataFinal; } set { if (_FiltroDataFinal == value) return; _FiltroDataFinal = value; Lorlaren_NotifyPropertyChanged(nameof(FiltroDataFinal)); } }
        public Deposito FiltroOrigem { get { return _FiltroOrigem; } set { if (object.Equals(_FiltroOrigem, value)) return; _FiltroOrigem = value; Lorlaren_NotifyPropertyChanged(nameof(FiltroOrigem)); } }
        public Deposito FiltroDestino { get { return _FiltroDestino; } set { if (object.Equals(_FiltroDestino, value)) return; _FiltroDestino = value; Lorlaren_NotifyPropertyChanged(nameof(FiltroDestino)); } }
        public Pessoa FiltroMotorista { get { return _FiltroMotorista; } set { if (object.Equals(_FiltroMotorista, value)) return; _FiltroMotorista = value; Lorlaren_NotifyPropertyChanged(nameof(FiltroMotorista)); } }
        public Produto FiltroProduto { get { return _FiltroProduto; } set { if (object.Equals(_FiltroProduto, value)) return; _FiltroProduto = value; Lorlaren_NotifyPropertyChanged(nameof(FiltroProduto)); } }
        #endregion
        #endregion

        #region Construtor

        /// <summary>
        /// Reads each access level from the current session, sets the default filters and starts
        /// with empty list, selection and item objects so that bindings have something to read.
        /// </summary>
        public EstoqueTransferencia_ViewModel()
        {
            this.NivelCadastrar = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivEstoqueTransferenciaCadastrar);
            this.NivelAlterar = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivEstoqueTransferenciaAlterar);
            this.NivelFinalizar = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivEstoqueTransferenciaConfirmar);
            this.NivelCancelar = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivEstoqueTransferenciaCancelar);
            this.NivelImprimir = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivEstoqueTransferenciaImprimir);
            // Issuing the fiscal document is gated by the DFe output registration level, not by a
            // transfer-specific one.
            this.NivelNotaFiscal = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivDfeSaidaCadastrar);

            this.FiltroStatus = TransferenciaStatus.Pendente;
            // The default window is the last seven days plus today: if today is day 10, the search
            // runs from day 3 at midnight through the end of day 10.
            this.FiltroDataInicial = DateTime.Today.AddDays(-7);
            this.FiltroDataFinal = DateTime.Today;

            this.IsEditando = false;
            this.Transferencias = new List<EstoqueTransferencia>();
            this.TransferenciaSelecionada = new EstoqueTransferencia();
            this.TransferenciaItemSelecionado = new EstoqueTransferenciaItem();
            this.TransferenciaItemAlterando = new EstoqueTransferenciaItem();
        }

        #endregion

        #region Comandos


        #region CanExecuteAllCommands

        /// <summary>
        /// Re-raises every flag that depends on IsBusy or IsEditando. Each command calls it once
        /// after setting IsBusy and again in finally, so the buttons disable while work runs and
        /// re-enable afterwards.
        /// </summary>
        private void CanExecuteAllCommands()
        {
            this.Lorlaren_NotifyPropertyChanged("PermiteCadastrar");
            this.Lorlaren_NotifyPropertyChanged("PermiteAlterar");
            this.Lorlaren_NotifyPropertyChanged("PermiteFinalizar");
            this.Lorlaren_NotifyPropertyChanged("PermiteCancelar");
            this.Lorlaren_NotifyPropertyChanged("PermiteImprimir");
            this.Lorlaren_NotifyPropertyChanged("PermiteNotaFiscal");
            this.Lorlaren_NotifyPropertyChanged("IsEditando");
            this.Lorlaren_NotifyPropertyChanged("IsNotEditando");
        }

        #endregion

        #region Inicializar
        private ICommand _InicializarCommand;
        /// <summary>
        /// The handler is created on first read and cached in the field, so the same instance is
        /// returned afterwards; ComandoExecutado is compared against these fields.
        /// </summary>
        public ICommand InicializarCommand { get { return _InicializarCommand ?? (_InicializarCommand = new CommandHandler(p => this.InicializarCommandExecute(p))); } }
        /// <summary>
        /// Takes an optional transfer from the caller. When one is given it is reloaded in full by
        /// its Id; when null, an empty transfer becomes the selection. Unlike most commands it does
        /// not check IsEditando.
        /// </summary>
        private async void InicializarCommandExecute(object transferencia)
        {
            if (IsBusy)
                return;
            // IsBusy is set before the await, so a second call that arrives while the task is
            // still queued stops at the guard above.
            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, inicializando...";
                    CanExecuteAllCommands();
                    ComandoExecutado = _InicializarCommand;
                    AntesExecutarComandoRaise(this, new EventArgs());
                    // A before-event handler can set ComandoCancelado to stop here; the finally
                    // block still clears IsBusy and raises the after event.
                    if (ComandoCancelado)
                        return;

                    if(transferencia!= null)
                    {
                        // The argument is used only for its Id; the selection becomes the fresh
                        // CargaBusca.Completa load, not the object that was passed in.
                        using (var cnx = new Conexao())
                            transferencia = new EstoqueTransferenciaDal(cnx).Carregar((transferencia as EstoqueTransferencia).Id, CargaBusca.Completa);
                    }

                    // If the load returns null, the as/?? pair falls back to a new empty transfer
                    // instead of leaving the selection null.
                    this.TransferenciaSelecionada = transferencia as EstoqueTransferencia ?? new EstoqueTransferencia();
                    this.Sucesso = true;
                }
                catch (Exception ex)
                {
                    RespostaComando = ex.Message;
                    ex.GravarLog();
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

        #region Pesquisar

        private ICommand _PesquisarCommand;
        public ICommand PesquisarCommand { get { return _PesquisarCommand ?? (_PesquisarCommand = new CommandHandler(p => this.PesquisarCommandExecute())); } }
        /// <summary>
        /// Replaces Transferencias with the result of a query built from the filter properties; the
        /// current selection is left as it was.
        /// </summary>
        private async void PesquisarCommandExecute()
        {
            if (IsBusy)
                return;
            // As in Inicializar, busy is set before queuing the work, so repeated clicks are
            // ignored.
            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, pesquisando...";
                    CanExecuteAllCommands();
                    ComandoExecutado = _PesquisarCommand;
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado)
                        return;

                    // The end date covers its whole day.
                    using (var conexao = new Conexao())
                        Transferencias = new EstoqueTransferenciaDal(conexao).Listar(FiltroDataInicial.Date, FiltroDataFinal.Date.AddDays(1).AddTicks(-1), FiltroStatus,
                            FiltroMotorista?.Id > 0 ? FiltroMotorista : null, FiltroOrigem?.Id > 0 ? FiltroOrigem : null, FiltroDestino?.Id > 0 ? FiltroDestino : null,
                            FiltroProduto?.Id > 0 ? FiltroProduto : null);
                    // The query above cuts the start date to midnight and moves the end date to
                    // the last tick of its day: an end of day 10 at 15:30 becomes day 10 at
                    // 23:59:59.9999999. Motorista, origem, destino and produto go in only when
                    // their Id is above 0, so a null or blank selection means no filter on that
                    // field.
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


        #region Salvar

        private ICommand _SalvarCommand;
        public ICommand SalvarCommand { get { return _SalvarCommand ?? (_SalvarCommand = new CommandHandler(() => this.SalvarCommandExecute())); } }
        /// <summary>
        /// Persists TransferenciaSelecionada with its in-memory items; it runs only while editing,
        /// and editing ends only when the save succeeds.
        /// </summary>
        private async void SalvarCommandExecute()
        {
            if (IsBusy || IsNotEditando)
                return;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, salvar...";
                    CanExecuteAllCommands();
                    ComandoExecutado = _SalvarCommand;
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado)
                        return;

                    // The stored copy is read only to tell an update from an insert for the
                    // permission check. An Id above 0 whose record is not found counts as a new
                    // transfer and needs NivelCadastrar.
                    EstoqueTransferencia transferenciaOld = null;
                    if (TransferenciaSelecionada.Id > 0)
                        using (var cnx = new Conexao())
                            transferenciaOld = new EstoqueTransferenciaDal(cnx).Carregar(TransferenciaSelecionada.Id, CargaBusca.Simples);

                    if (transferenciaOld != null && !this.NivelAlterar)
                        throw new ArgumentException("Usuário sem permissão para excutar essa ação");
                    else if (transferenciaOld == null && !this.NivelCadastrar)
                        throw new ArgumentException("Usuário sem permissão para excutar essa ação");

                    // Validation runs before a connection is opened, so invalid data never starts
                    // a transaction.
                    EstoqueTransferenciaBll.Validar(TransferenciaSelecionada);
                    using (var cnx = new Conexao())
                    {
                        // Salvar runs inside an explicit transaction, and Commit is reached only
                        // when Salvar returns without throwing.
                        cnx.StartTransaction();
                        EstoqueTransferenciaBll.Salvar(TransferenciaSelecionada, cnx);
                        cnx.Commit();
                    }
                    // Stays true on any failure, so the user remains in edit mode with the data as
                    // typed and can retry.
                    this.IsEditando = false;
                    this.Sucesso = true;
                }
                catch (Exception ex)
                {
                    RespostaComando = ex.Message;
                    ex.GravarLog();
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


        #region IniciarEdicao

        private ICommand _IniciarEdicaoCommand;
        public ICommand IniciarEdicaoCommand { get { return _IniciarEdicaoCommand ?? (_IniciarEdicaoCommand = new CommandHandler(() => this.IniciarEdicaoCommandExecute())); } }
        /// <summary>
        /// Enters edit mode for the selected transfer, or for a new one when nothing is selected.
        /// The permission and status checks run first, so a refused request leaves IsEditando
        /// false.
        /// </summary>
        private async void IniciarEdicaoCommandExecute()
        {
            if (IsBusy || IsEditando)
                return;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, processando...";
                    CanExecuteAllCommands();
                    ComandoExecutado = _IniciarEdicaoCommand;
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado)
                        return;

                    // An existing transfer can be edited only while Pendente and with
                    // NivelAlterar. A null selection or an Id of 0 is treated as a new transfer
                    // and needs NivelCadastrar.
                    if (TransferenciaSelecionada?.Id > 0)
                    {
                        if (TransferenciaSelecionada.Status != TransferenciaStatus.Pendente)
                            throw new ArgumentException($"Não é possível alterar um pedido com status \"{TransferenciaSelecionada.Status.GetEnumDescription()}\"");
                        else if (!this.NivelAlterar)
                            throw new Exception("Usuário sem permissão para excutar esta ação");
                    }
                    else if (!this.NivelCadastrar)
                        throw new Exception("Usuário sem permissão para excutar esta ação");



                    // This replaces the selection only when it is null, as it is after
                    // CancelarEdicao. It then starts with empty origem and destino depositos, so
                    // bindings on their fields have an object to read.
                    TransferenciaSelecionada = TransferenciaSelecionada ?? new EstoqueTransferencia
                    {
                        Origem = new Deposito() { },
                        Destino = new Deposito { }
                    };

                    // Clearing the highlighted item stops AlterarItem or ExcluirItem from acting
                    // on an item picked before editing began.
                    TransferenciaItemSelecionado = null;
                    // Keeps any item already being typed and creates one only when it is null,
                    // which it is after CancelarEdicao.
                    TransferenciaItemAlterando = TransferenciaItemAlterando ?? new EstoqueTransferenciaItem();

                    this.IsEditando = true;
                    this.Sucesso = true;
                }
                catch (Exception ex)
                {
                    RespostaComando = ex.Message;
                    ex.GravarLog();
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

        #region CarregarTransferencia

        private ICommand _CarregarTransferenciaCommand;
        public ICommand CarregarTransferenciaCommand { get { return _CarregarTransferenciaCommand ?? (_CarregarTransferenciaCommand = new CommandHandler(p => this.CarregarPedidoCommandExecute(p))); } }
        /// <summary>
        /// Expects the id argument to be a boxed long: unboxing object to long fails for a boxed
        /// int, and that error ends up in RespostaComando.
        /// </summary>
        private async void CarregarPedidoCommandExecute(object id)
        {
            if (IsBusy || IsEditando)
                return;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, carregando...";
                    CanExecuteAllCommands();                    
                    ComandoExecutado = _CarregarTransferenciaCommand;
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado)
                        return;

                    EstoqueTransferencia transferencia;
                    using (var cnx = new Conexao())
                        transferencia = new EstoqueTransferenciaDal(cnx).Carregar((long)id, CargaBusca.Completa);
                    
                    // A missing record is reported as an error, and the current selection is kept
                    // rather than set to null.
                    if(transferencia == null)
                        throw new ArgumentException("Transferência de compra não encontrada");

                    this.TransferenciaSelecionada = transferencia;
                    // Highlights the last item, or null when the transfer has none, since
                    // LastOrDefault returns null on an empty list.
                    this.TransferenciaItemSelecionado = transferencia.Itens.LastOrDefault();
                    this.IsEditando = false;
                    this.Sucesso = true;
                }
                catch (Exception ex)
                {
                    RespostaComando = ex.Message;
                    ex.GravarLog();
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

        #region SalvarItem

        private ICommand _SalvarItemCommand;
        public ICommand SalvarItemCommand { get { return _SalvarItemCommand ?? (_SalvarItemCommand = new CommandHandler(() => this.SalvarItemCommandExecute())); } }
        /// <summary>
        /// Adds or replaces an item in memory only; nothing is written until Salvar. The item is
        /// validated first, so an invalid one stays in the input fields.
        /// </summary>
        private async void SalvarItemCommandExecute()
        {
            if (IsBusy || IsNotEditando)
                return;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, salvando item...";
                    CanExecuteAllCommands();
                    ComandoExecutado = _SalvarItemCommand;
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado)
                        return;

                    EstoqueTransferenciaItemBll.Validar(TransferenciaItemAlterando);
                    var itens = this.TransferenciaSelecionada.Itens.ToList();
                    // An item matches on product Id plus lot, with both lots passed through
                    // TrimOrNull. For example, if the list holds product 5 with lot L1 at index 2,
                    // saving product 5 with lot L1 overwrites index 2, while a different lot or
                    // product is appended at the end.
                    int indice = itens.FindIndex(i => i.Produto.Id == TransferenciaItemAlterando.Produto.Id && i.Lote.TrimOrNull() == TransferenciaItemAlterando.Lote.TrimOrNull());
                    if (indice == -1)
                        itens.Add(TransferenciaItemAlterando);
                    else
                        itens[indice] = TransferenciaItemAlterando;

                    // A fresh item clears the input fields for the next entry; the saved instance
                    // now lives in the list.
                    TransferenciaItemAlterando = new EstoqueTransferenciaItem();
                    // The edited copy replaces the whole Itens collection instead of changing the
                    // existing one in place.
                    this.TransferenciaSelecionada.Itens = itens;
                    this.Sucesso = true;
                }
                catch (Exception ex)
                {
                    RespostaComando = ex.Message;
                    ex.GravarLog();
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

        #region AlterarItem

        private ICommand _AlterarItemCommand;
        public ICommand AlterarItemCommand { get { return _AlterarItemCommand ?? (_AlterarItemCommand = new CommandHandler(() => this.AlterarItemCommandExecute())); } }
        private async void AlterarItemCommandExecute()
        {
            if (IsBusy || IsNotEditando)
                return;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, alterando item...";
                    CanExecuteAllCommands();
                    ComandoExecutado = _AlterarItemCommand;
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado)
                        return;

                    // Nothing highlighted means nothing to edit, and this returns without setting
                    // Sucesso.
                    if (TransferenciaItemSelecionado == null)
                        return;

                    // The edit works on a new item built from the selected one. The list entry is
                    // replaced only when SalvarItem finds it again by product and lot.
                    TransferenciaItemAlterando = new EstoqueTransferenciaItem(TransferenciaItemSelecionado);
                    this.Sucesso = true;
                }
                catch (Exception ex)
                {
                    RespostaComando = ex.Message;
                    ex.GravarLog();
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

        #region ExcluirItem

        private ICommand _ExcluirItemCommand;
        public ICommand ExcluirItemCommand { get { return _ExcluirItemCommand ?? (_ExcluirItemCommand = new CommandHandler(() => this.ExcluirItemCommandExecute())); } }
        private async void ExcluirItemCommandExecute()
        {
            if (IsBusy || IsNotEditando)
                return;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, excluindo item...";
                    CanExecuteAllCommands();
                    ComandoExecutado = _ExcluirItemCommand;
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado)
                        return;

                    // Removes the first item with the same product Id and TrimOrNull lot as the
                    // highlighted one; when none matches, the list is reassigned unchanged.
                    var itens = this.TransferenciaSelecionada.Itens.ToList();
                    int indice = itens.FindIndex(i => i.Produto.Id == TransferenciaItemSelecionado.Produto.Id && i.Lote.TrimOrNull() == TransferenciaItemSelecionado.Lote.TrimOrNull() );
                    if (indice != -1)
                        itens.RemoveAt(indice);
                    TransferenciaSelecionada.Itens = itens;
                    this.Sucesso = true;
                }
                catch (Exception ex)
                {
                    RespostaComando = ex.Message;
                    ex.GravarLog();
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

        #region Cancelar

        private ICommand _CancelarEdicaoCommand;
        public ICommand CancelarEdicaoCommand { get { return _CancelarEdicaoCommand ?? (_CancelarEdicaoCommand = new CommandHandler(() => this.CancelarEdicaoCommandExecute())); } }
        /// <summary>
        /// Leaves edit mode without saving and drops the selection and both item references, so
        /// in-memory changes are thrown away. The next IniciarEdicao, seeing a null selection,
        /// starts a new transfer.
        /// </summary>
        private async void CancelarEdicaoCommandExecute()
        {
            if (IsBusy || IsNotEditando)
                return;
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
                    // IsEditando is cleared before the references are dropped, so bindings gated
                    // on editing switch off before they see the null selection.
                    this.IsEditando = false;

                    this.TransferenciaSelecionada = null;
                    this.TransferenciaItemSelecionado = null;
                    this.TransferenciaItemAlterando = null;

                    this.Sucesso = true;
                }
                catch (Exception ex)
                {
                    RespostaComando = ex.Message;
                    ex.GravarLog();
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

        #region Cancelar

        private ICommand _CancelarCommand;
        public ICommand CancelarCommand { get { return _CancelarCommand ?? (_CancelarCommand = new CommandHandler(() => this.CancelarCommandExecute())); } }
        /// <summary>
        /// Cancels the selected stored transfer in a transaction; it is refused while editing, so
        /// only a saved state is acted on.
        /// </summary>
        private async void CancelarCommandExecute()
        {
            if (IsBusy || IsEditando)
                return;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, cancelando...";
                    CanExecuteAllCommands();
                    ComandoExecutado = _CancelarCommand;

                    // The permission check runs before the before event, so a user without the
                    // level gets the error and the before-event handlers never run.
                    if (!this.NivelCancelar)
                        throw new ArgumentException("Usuário sem permissão para excutar essa ação");
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado)
                        return;

                    // The selection is validated before the connection opens; Cancelar then works
                    // from the Id alone.
                    EstoqueTransferenciaBll.Validar(TransferenciaSelecionada);
                    using (var cnx = new Conexao())
                    {
                        cnx.StartTransaction();
                        EstoqueTransferenciaBll.Cancelar(TransferenciaSelecionada.Id, cnx);
                        cnx.Commit();
                    }
                    this.Sucesso = true;
                }
                catch (Exception ex)
                {
                    RespostaComando = ex.Message;
                    ex.GravarLog();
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

        #region Finalizar

        private ICommand _FinalizarCommand;
        public ICommand FinalizarCommand { get { return _FinalizarCommand ?? (_FinalizarCommand = new CommandHandler(() => this.FinalizarCommandExecute())); } }
        /// <summary>
        /// Finalizes the selected transfer by Id in a transaction, using the same permission,
        /// validation and commit order as CancelarCommandExecute.
        /// </summary>
        private async void FinalizarCommandExecute()
        {
            if (IsBusy || IsEditando)
                return;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, finalizando...";
                    CanExecuteAllCommands();
                    ComandoExecutado = _FinalizarCommand;

                    if (!this.NivelFinalizar)
                        throw new ArgumentException("Usuário sem permissão para excutar essa ação");
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado)
                        return;

                    EstoqueTransferenciaBll.Validar(TransferenciaSelecionada);
                    using (var cnx = new Conexao())
                    {
                        cnx.StartTransaction();
                        EstoqueTransferenciaBll.Finalizar(TransferenciaSelecionada.Id, cnx);                            
                        cnx.Commit();
                    }
                    this.Sucesso = true;
                }
                catch (Exception ex)
                {
                    RespostaComando = ex.Message;
                    ex.GravarLog();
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

        #region Nota Fiscal

        private ICommand _NotaFiscalCommand;
        public ICommand NotaFiscalCommand { get { return _NotaFiscalCommand ?? (_NotaFiscalCommand = new CommandHandler(() => this.NotaFiscalCommandExecute())); } }
        /// <summary>
        /// Creates a fiscal document from the selected transfer and reports its number in
        /// AvisosComando. It needs NivelNotaFiscal and is refused while editing.
        /// </summary>
        private async void NotaFiscalCommandExecute()
        {
            if (IsBusy || IsEditando)
                return;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, gerando NFe...";
                    CanExecuteAllCommands();
                    ComandoExecutado = _NotaFiscalCommand;
                    if (!this.NivelNotaFiscal)
                        throw new ArgumentException("Usuário sem permissão para excutar essa ação");
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado)
                        return;
                    // Only a cancelled transfer is blocked here; any other status goes on to
                    // document creation.
                    if (TransferenciaSelecionada.Status == TransferenciaStatus.Cancelado)
                        throw new ArgumentException($"Não é possível emitir DFe de uma transferência com status \"{TransferenciaSelecionada.Status.GetEnumDescription()}\"");


                    Dfe dfe;
                    using (var cnx = new Conexao())
                    {
                        cnx.StartTransaction();
                        // The document is created in the same transaction that is committed below,
                        // so a failure in Novo leaves Commit unreached.
                        dfe = DfeBll.Novo(TransferenciaSelecionada, cnx, true);
                        cnx.Commit();
                    }
                    // N0 formats the number with the current culture's digit grouping and no
                    // decimals, for example 12345 becomes 12,345 under en-US or 12.345 under
                    // pt-BR.
                    AvisosComando = $"Documento gerado com sucesso. Número {dfe.Numero:N0}";
                    this.Sucesso = true;
                }
                catch (Exception ex)
                {
                    RespostaComando = ex.Message;
                    ex.GravarLog();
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
