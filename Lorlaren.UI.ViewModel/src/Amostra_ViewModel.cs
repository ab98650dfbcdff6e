/*
 * Backs a screen that searches, loads, edits, saves, changes the status of and deletes sample
 * entries (Amostra) and edits their items. The constructor reads the session's permissions once
 * into private Nivel flags. The public Permite properties combine those flags with IsEditando,
 * IsBusy and the selected entry's Id and IsAtivo, and each setter re-raises the properties that
 * read it. Every database command follows one pattern: bail out if busy, run on Task.Run, raise
 * the before-event and honour ComandoCancelado, do the work through a short-lived Conexao, then
 * clear IsBusy, refresh every flag and raise the after-event in finally. Item commands change only
 * AmostraSelecionada.Itens in memory; nothing reaches the database until SalvarCommand runs.
 */
using Lorlaren.Business;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Lorlaren.UI.ViewModel
{
    public sealed class Amostra_ViewModel : Base_ViewModel
    {
        #region Constructors
        /// <summary>
        /// Permission flags are read from Sessao.Current only here, because the Nivel setters are
        /// private and nothing else in this class assigns them. Each assignment goes through its
        /// setter, so the dependent Permite notifications also fire during construction.
        /// </summary>
        public Amostra_ViewModel()
        {
            NivelVisualizar = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivAmostraEntradaVisualizar);
            NivelVisualizarOutrasEmpresas = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivControleAmostraVisualizarOutrasEmpresas);
            NivelCadastrar = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivAmostraEntradaCadastrar);
            NivelAlterar = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivAmostraEntradaAlterar);
            NivelCancelar = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivAmostraEntradaCancelar);
            NivelExcluir = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivAmostraEntradaExcluir);
            // Unlike the other flags, this one comes from PermiteAcessos with two access codes.
            // How the two codes are combined is decided inside PermiteAcessos, not here.
            NivelVerTransferencias = Sessao.Current.PermiteAcessos(new int[]
            {
                2026,
                2025
            });

            // Starts with non-null objects so that Total, TotalItens and the bindings begin at
            // empty values. InicializarCommandExecute reads AmostraSelecionada.Id without a null
            // check, so it relies on this fresh Amostra being present.
            Amostras = new List<Amostra>();
            AmostraSelecionada = new Amostra();
            ItemAlterando = new AmostraItem();
            Empresas = new List<Empresa>();
        }
        #endregion

        #region Properties
        /// <summary>
        /// The Nivel properties hold raw permissions, and the view binds to the Permite properties
        /// instead. Each setter re-raises the Permite properties that read its flag, so a changed
        /// permission also refreshes the gates derived from it.
        /// </summary>
        private bool _NivelVisualizar;
        private bool NivelVisualizar
        {
            get
            {
                return _NivelVisualizar;
            }
            set
            {
                if (_NivelVisualizar == value)
                    return;

                _NivelVisualizar = value;
                Lorlaren_NotifyPropertyChanged(nameof(NivelVisualizar));
            }
        }
        private bool _NivelVisualizarOutrasEmpresas;
        private bool NivelVisualizarOutrasEmpresas
        {
            get
            {
                return _NivelVisualizarOutrasEmpresas;
            }
            set
            {
                if (_NivelVisualizarOutrasEmpresas == value)
                    return;

                _NivelVisualizarOutrasEmpresas = value;
                Lorlaren_NotifyPropertyChanged(nameof(PermiteVisualizarOutrasEmpresas));
                Lorlaren_NotifyPropertyChanged(nameof(NivelVisualizarOutrasEmpresas));
            }
        }
        private bool _NivelCadastrar;
        private bool NivelCadastrar
        {
            get
            {
                return _NivelCadastrar;
            }
            set
            {
                if (_NivelCadastrar == value)
                    return;

                _NivelCadastrar = value;
                Lorlaren_NotifyPropertyChanged(nameof(PermiteCadastrar));
                Lorlaren_NotifyPropertyChanged(nameof(NivelCadastrar));
            }
        }
        private bool _NivelAlterar;
        private bool NivelAlterar
        {
            get
            {
                return _NivelAlterar;
            }
            set
            {
                if (_NivelAlterar == value)
                    return;

                _NivelAlterar = value;
                Lorlaren_NotifyPropertyChanged(nameof(PermiteAlterar));
                Lorlaren_NotifyPropertyChanged(nameof(NivelAlterar));
            }
        }
        /// <summary>
        /// One permission governs both cancelling and reactivating an entry, so both gates are
        /// re-raised when it changes.
        /// </summary>
        private bool _NivelCancelar;
        private bool NivelCancelar
        {
            get
            {
                return _NivelCancelar;
            }
            set
            {
                if (_NivelCancelar == value)
                    return;

                _NivelCancelar = value;
                Lorlaren_NotifyPropertyChanged(nameof(PermiteCancelarEntrada));
                Lorlaren_NotifyPropertyChanged(nameof(PermiteReativar));
                Lorlaren_NotifyPropertyChanged(nameof(NivelCancelar));
            }
        }
        private bool _NivelExcluir;
        private bool NivelExcluir
        {
            get
            {
                return _NivelExcluir;
            }
            set
            {
                if (_NivelExcluir == value)
                    return;

                _NivelExcluir = value;
                Lorlaren_NotifyPropertyChanged(nameof(PermiteExcluir));
                Lorlaren_NotifyPropertyChanged(nameof(NivelExcluir));
            }
        }
        private bool _NivelVerTransferencias;
        private bool NivelVerTransferencias
        {
            get
            {
                return _NivelVerTransferencias;
            }
            set
            {
                if (_NivelVerTransferencias == value)
                    return;

                _NivelVerTransferencias = value;
                Lorlaren_NotifyPropertyChanged(nameof(PermiteVerTransferencias));
                Lorlaren_NotifyPropertyChanged(nameof(NivelVerTransferencias));
            }
        }

        /// <summary>
        /// Edit mode is set from outside through this public setter and is cleared by
        /// SalvarCommandExecute after a successful save. Almost every gate reads it, so all of them
        /// are re-raised here. The item command properties are raised too, so anything bound to
        /// those commands is notified of the mode change.
        /// </summary>
        private bool _IsEditando;
        public bool IsEditando
        {
            get
            {
                return _IsEditando;
            }
            set
            {
                if (_IsEditando == value)
                    return;

                _IsEditando = value;
                Lorlaren_NotifyPropertyChanged(nameof(IsNotEditando));
                Lorlaren_NotifyPropertyChanged(nameof(PermiteCadastrar));
                Lorlaren_NotifyPropertyChanged(nameof(PermiteAlterar));
                Lorlaren_NotifyPropertyChanged(nameof(PermiteExcluir));
                Lorlaren_NotifyPropertyChanged(nameof(PermiteCancelarEntrada));
                Lorlaren_NotifyPropertyChanged(nameof(PermiteReativar));
                Lorlaren_NotifyPropertyChanged(nameof(PermiteSalvar));
                Lorlaren_NotifyPropertyChanged(nameof(PermiteMexerItens));
                Lorlaren_NotifyPropertyChanged(nameof(PermiteQuantidadeLancamento));
                Lorlaren_NotifyPropertyChanged(nameof(PermiteCancelarItem));
                Lorlaren_NotifyPropertyChanged(nameof(SalvarItemCommand));
                Lorlaren_NotifyPropertyChanged(nameof(AlterarItemCommand));
                Lorlaren_NotifyPropertyChanged(nameof(ExcluirItemCommand));
                Lorlaren_NotifyPropertyChanged(nameof(IsEditando));
            }
        }
        /// <summary>
        /// Negated form of IsEditando for bindings that need the opposite value; IsEditando's
        /// setter raises it.
        /// </summary>
        public bool IsNotEditando
        {
            get
            {
                return !IsEditando;
            }
        }

        public bool PermiteVisualizarOutrasEmpresas
        {
            get
            {
                return NivelVisualizarOutrasEmpresas &&
                    IsNotBusy;
            }
        }
        /// <summary>
        /// A new entry can be started only when the user holds the register permission, no edit is
        /// in progress and no command is running.
        /// </summary>
        public bool PermiteCadastrar
        {
            get
            {
                return NivelCadastrar &&
                    IsNotEditando &&
                    IsNotBusy;
            }
        }
        /// <summary>
        /// True only for a saved entry (Id &gt; 0) that is still active, on top of the permission,
        /// edit and busy gates. For example, Id 15 with IsAtivo false gives false, and a fresh
        /// entry with Id 0 also gives false.
        /// </summary>
        public bool PermiteAlterar
        {
            get
            {
                if (NivelAlterar &&
                    IsNotEditando &&
                    IsNotBusy)
                {
                    if (AmostraSelecionada?.Id > 0)
                    {
                        return AmostraSelecionada.IsAtivo;
                    }
                }

                return false;
            }
        }
        /// <summary>
        /// Saving needs edit mode and an idle view model. The permission that applies (register or
        /// alter) is checked later, inside SalvarCommandExecute.
        /// </summary>
        public bool PermiteSalvar
        {
            get
            {
                return IsEditando &&
                    IsNotBusy;
            }
        }
        /// <summary>
        /// Unlike PermiteAlterar, this gate does not look at IsAtivo, so an inactive saved entry
        /// can still be deleted.
        /// </summary>
        public bool PermiteExcluir
        {
            get
            {
                return NivelExcluir &&
                    IsNotEditando &&
                    IsNotBusy &&
                    AmostraSelecionada?.Id > 0;
            }
        }
        public bool PermiteVerTransferencias
        {
            get
            {
                return NivelVerTransferencias &&
                    IsNotBusy;
            }
        }
        /// <summary>
        /// Cancelling is offered only for a saved, active entry.
        /// </summary>
        public bool PermiteCancelarEntrada
        {
            get
            {
                if (NivelCancelar &&
                    IsNotEditando &&
                    IsNotBusy)
                {
                    if (AmostraSelecionada?.Id > 0)
                    {
                        return AmostraSelecionada.IsAtivo;
                    }
                }

                return false;
            }
        }
        /// <summary>
        /// Mirror of PermiteCancelarEntrada: the gates are the same but IsAtivo is inverted. So for
        /// a saved entry, when the gates pass, exactly one of cancel or reactivate is offered.
        /// </summary>
        public bool PermiteReativar
        {
            get
            {
                if (NivelCancelar &&
                    IsNotEditando &&
                    IsNotBusy)
                {
                    if (AmostraSelecionada?.Id > 0)
                    {
                        return !AmostraSelecionada.IsAtivo;
                    }
                }

                return false;
            }
        }
        /// <summary>
        /// Item editing controls are enabled in edit mode while no command is running.
        /// </summary>
        public bool PermiteMexerItens
        {
            get
            {
                return IsEditando &&
                    IsNotBusy;
            }
        }
        /// <summary>
        /// The quantity field is usable only when a new item is being entered (no ItemEmEdicao).
        /// SalvarItemCommandExecute uses the quantity only to add new items, not to update an
        /// existing one.
        /// </summary>
        public bool PermiteQuantidadeLancamento
        {
            get
            {
                return IsEditando &&
                    IsNotBusy &&
                    ItemEmEdicao == null;
            }
        }
        /// <summary>
        /// Complement of PermiteQuantidadeLancamento: cancelling an item edit makes sense only
        /// while an existing item is loaded into the editor.
        /// </summary>
        public bool PermiteCancelarItem
        {
            get
            {
                return IsEditando &&
                    IsNotBusy &&
                    ItemEmEdicao != null;
            }
        }

        /// <summary>
        /// A notification fires only when a different list instance is assigned, because
        /// object.Equals compares lists by reference. Adding to the list in place would not raise
        /// Total.
        /// </summary>
        private List<Amostra> _Amostras;
        public List<Amostra> Amostras
        {
            get
            {
                return _Amostras;
            }
            set
            {
                if (object.Equals(_Amostras, value))
                    return;

                _Amostras = value;
                Lorlaren_NotifyPropertyChanged(nameof(Total));
                Lorlaren_NotifyPropertyChanged(nameof(Amostras));
            }
        }

        /// <summary>
        /// Gates that depend on the selected entry's Id or IsAtivo, and TotalItens, are re-raised
        /// here. Item commands change only Itens on the same instance, so this setter does not run
        /// for them; their finally blocks raise "AmostraSelecionada" by name instead.
        /// </summary>
        private Amostra _AmostraSelecionada;
        public Amostra AmostraSelecionada
        {
            get
            {
                return _AmostraSelecionada;
            }
            set
            {
                if (object.Equals(_AmostraSelecionada, value))
                    return;

                _AmostraSelecionada = value;
                Lorlaren_NotifyPropertyChanged(nameof(PermiteAlterar));
                Lorlaren_NotifyPropertyChanged(nameof(PermiteExcluir));
                Lorlaren_NotifyPropertyChanged(nameof(PermiteCancelarEntrada));
                Lorlaren_NotifyPropertyChanged(nameof(PermiteReativar));
                Lorlaren_NotifyPropertyChanged(nameof(TotalItens));
                Lorlaren_NotifyPropertyChanged(nameof(SalvarItemCommand));
                Lorlaren_NotifyPropertyChanged(nameof(ExcluirItemCommand));
                Lorlaren_NotifyPropertyChanged(nameof(AmostraSelecionada));
            }
        }

        private List<Empresa> _Empresas;
        public List<Empresa> Empresas
        {
            get
            {
                return _Empresas;
            }
            set
            {
                if (object.Equals(_Empresas, value))
                    return;

                _Empresas = value;
                Lorlaren_NotifyPropertyChanged(nameof(Empresas));
            }
        }

        /// <summary>
        /// Editing buffer for the item form. When an existing item is edited, it is a separate
        /// instance built from the selected item. Its Produto, ValorUnitario and Observacao are
        /// written back to the list item only when SalvarItemCommand runs.
        /// </summary>
        private AmostraItem _ItemAlterando;
        public AmostraItem ItemAlterando
        {
            get
            {
                return _ItemAlterando;
            }
            set
            {
                if (object.Equals(_ItemAlterando, value))
                    return;

                _ItemAlterando = value;
                Lorlaren_NotifyPropertyChanged(nameof(SalvarItemCommand));
                Lorlaren_NotifyPropertyChanged(nameof(ItemAlterando));
            }
        }

        /// <summary>
        /// Row chosen in the item list; AlterarItemCommand and ExcluirItemCommand act on it.
        /// </summary>
        private AmostraItem _ItemSelecionado;
        public AmostraItem ItemSelecionado
        {
            get
            {
                return _ItemSelecionado;
            }
            set
            {
                if (object.Equals(_ItemSelecionado, value))
                    return;

                _ItemSelecionado = value;
                Lorlaren_NotifyPropertyChanged(nameof(AlterarItemCommand));
                Lorlaren_NotifyPropertyChanged(nameof(ExcluirItemCommand));
                Lorlaren_NotifyPropertyChanged(nameof(ItemSelecionado));
            }
        }

        /// <summary>
        /// The list item currently loaded into the editor; when null, the next SalvarItemCommand
        /// adds new items instead. Only the item commands in this class assign it, since the setter
        /// is private.
        /// </summary>
        private AmostraItem _ItemEmEdicao;
        public AmostraItem ItemEmEdicao
        {
            get
            {
                return _ItemEmEdicao;
            }
            private set
            {
                if (object.Equals(_ItemEmEdicao, value))
                    return;

                _ItemEmEdicao = value;
                Lorlaren_NotifyPropertyChanged(nameof(PermiteQuantidadeLancamento));
                Lorlaren_NotifyPropertyChanged(nameof(PermiteCancelarItem));
                Lorlaren_NotifyPropertyChanged(nameof(SalvarItemCommand));
                Lorlaren_NotifyPropertyChanged(nameof(ExcluirItemCommand));
                Lorlaren_NotifyPropertyChanged(nameof(ItemEmEdicao));
            }
        }

        /// <summary>
        /// Number of identical items to add in one go. It starts at 1 and is reset to 1 after every
        /// item save, edit start and cancel.
        /// </summary>
        private int _QuantidadeLancamento = 1;
        public int QuantidadeLancamento
        {
            get
            {
                return _QuantidadeLancamento;
            }
            set
            {
                if (_QuantidadeLancamento == value)
                    return;

                _QuantidadeLancamento = value;
                Lorlaren_NotifyPropertyChanged(nameof(SalvarItemCommand));
                Lorlaren_NotifyPropertyChanged(nameof(QuantidadeLancamento));
            }
        }

        /// <summary>
        /// Counts fall back to 0 when the list or the selected entry is null.
        /// </summary>
        public int Total
        {
            get { return Amostras?.Count ?? 0; }
        }
        public int TotalItens
        {
            get { return AmostraSelecionada?.Itens?.Count ?? 0; }
        }

        private Empresa _FiltroEmpresa;
        public Empresa FiltroEmpresa
        {
            get
            {
                return _FiltroEmpresa;
            }
            set
            {
                if (object.Equals(_FiltroEmpresa, value))
                    return;

                _FiltroEmpresa = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroEmpresa));
            }
        }

        private Pessoa _FiltroFornecedor;
        public Pessoa FiltroFornecedor
        {
            get
            {
                return _FiltroFornecedor;
            }
            set
            {
                if (object.Equals(_FiltroFornecedor, value))
                    return;

                _FiltroFornecedor = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroFornecedor));
            }
        }

        /// <summary>
        /// The default search window starts 90 days before today and ends today.
        /// </summary>
        private DateTime? _FiltroDataI = DateTime.Today.AddDays(-90);
        public DateTime? FiltroDataI
        {
            get
            {
                return _FiltroDataI;
            }
            set
            {
                if (_FiltroDataI == value)
                    return;

                _FiltroDataI = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroDataI));
            }
        }

        private DateTime? _FiltroDataF = DateTime.Today;
        public DateTime? FiltroDataF
        {
            get
            {
                return _FiltroDataF;
            }
            set
            {
                if (_FiltroDataF == value)
                    return;

                _FiltroDataF = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroDataF));
            }
        }

        /// <summary>
        /// Searches default to active entries. The nullable value is passed to Listar as it is.
        /// </summary>
        private AmostraStatus? _FiltroStatus = AmostraStatus.Ativo;
        public AmostraStatus? FiltroStatus
        {
            get
            {
                return _FiltroStatus;
            }
            set
            {
                if (_FiltroStatus == value)
                    return;

                _FiltroStatus = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroStatus));
            }
        }

        /// <summary>
        /// Starts empty. PesquisarCommandExecute sends null instead of this text when
        /// Funcoes.IsNull reports it as empty.
        /// </summary>
        private string _FiltroNumeroNota = string.Empty;
        public string FiltroNumeroNota
        {
            get
            {
                return _FiltroNumeroNota;
            }
            set
            {
                if (string.Equals(_FiltroNumeroNota, value))
                    return;

                _FiltroNumeroNota = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroNumeroNota));
            }
        }

        private Produto _FiltroProduto;
        public Produto FiltroProduto
        {
            get
            {
                return _FiltroProduto;
            }
            set
            {
                if (object.Equals(_FiltroProduto, value))
                    return;

                _FiltroProduto = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroProduto));
            }
        }
        #endregion

        #region Functions

        /// <summary>
        /// Re-raises every derived flag, count and AmostraSelecionada, using plain string names. A
        /// renamed property must also be renamed here, or its bindings stop refreshing. Each
        /// command calls this in finally, so the flags reflect IsBusy being false again.
        /// </summary>
        public void CanExecuteAllCommands()
        {
            Lorlaren_NotifyPropertyChanged("PermiteVisualizarOutrasEmpresas");
            Lorlaren_NotifyPropertyChanged("PermiteCadastrar");
            Lorlaren_NotifyPropertyChanged("PermiteAlterar");
            Lorlaren_NotifyPropertyChanged("PermiteSalvar");
            Lorlaren_NotifyPropertyChanged("PermiteExcluir");            
            Lorlaren_NotifyPropertyChanged("PermiteVerTransferencias");
            Lorlaren_NotifyPropertyChanged("PermiteCancelarEntrada");
            Lorlaren_NotifyPropertyChanged("PermiteReativar");
            Lorlaren_NotifyPropertyChanged("PermiteMexerItens");
            Lorlaren_NotifyPropertyChanged("PermiteQuantidadeLancamento");
            Lorlaren_NotifyPropertyChanged("PermiteCancelarItem");
            Lorlaren_NotifyPropertyChanged("QuantidadeLancamento");
            Lorlaren_NotifyPropertyChanged("IsEditando");
            Lorlaren_NotifyPropertyChanged("IsNotEditando");
            Lorlaren_NotifyPropertyChanged("Total");
            Lorlaren_NotifyPropertyChanged("TotalItens");
            Lorlaren_NotifyPropertyChanged("AmostraSelecionada");
        }
        #endregion

        #region ICommand

        /// <summary>
        /// Each command property creates its CommandHandler once and caches it. The same instance
        /// is returned on every read, and it is also the value stored in ComandoExecutado.
        /// </summary>
        private ICommand _InicializarCommand;
        public ICommand InicializarCommand
        {
            get
            {
                return _InicializarCommand ?? (_InicializarCommand = new CommandHandler(() =>
                {
                    InicializarCommandExecute(); return;
                }));
            }
        }

        /// <summary>
        /// async void, so callers cannot await it; errors are caught inside the task and reported
        /// through RespostaComando. The IsBusy check and set before the task keeps a second
        /// database command from starting while this one runs.
        /// </summary>
        private async void InicializarCommandExecute()
        {
            if (IsBusy)
                return;

            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, inicializando...";

                    // Only this command refreshes the flags at the start, so the controls pick up
                    // IsBusy being true while the initial load runs.
                    CanExecuteAllCommands();

                    ComandoExecutado = _InicializarCommand;

                    // A before-event handler can set ComandoCancelado. The return still passes
                    // through finally, so IsBusy is cleared and the after-event fires without
                    // Sucesso being set here.
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado)
                        return;


                    using (var conexao = new Conexao())
                    {
                        // Loads active companies with a simple load. Users without permission for
                        // other companies get a list narrowed to the session's own company.
                        Empresas = new EmpresaDal(conexao).Listar(AtivoInativo.Ativo, CargaBusca.Simples);
                        if (!NivelVisualizarOutrasEmpresas)
                        {
                            Empresas = Empresas.Where(x => x.Id == Sessao.Current.Acesso.Empresa.Id).ToList();
                        }
                        // SingleOrDefault gives null when the session company is not in the list,
                        // and throws if its Id appears twice; the catch turns that into
                        // RespostaComando.
                        FiltroEmpresa = Empresas.SingleOrDefault(x => x.Id == Sessao.Current.Acesso.Empresa.Id);
                        // Only a new entry (Id 0) gets defaults: the company comes from the filter
                        // only when none is set, while the user is always overwritten with the
                        // session user.
                        if (AmostraSelecionada.Id == 0)
                        {
                            if (AmostraSelecionada.Empresa == null)
                            {
                                AmostraSelecionada.Empresa = FiltroEmpresa;
                            }

                            AmostraSelecionada.Usuario = Sessao.Current.Acesso.Usuario;
                        }
                    }

                    Sucesso = true;
                    return;
                }
                catch (Exception ex)
                {
                    // Every failure, including a validation ArgumentException, ends up as the
                    // message in RespostaComando and is logged.
                    RespostaComando = ex.Message;
                    Funcoes.GravarLog(ex);
                    return;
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

        #region ICommand

        private ICommand _PesquisarCommand;
        public ICommand PesquisarCommand
        {
            get
            {
                return _PesquisarCommand ?? (_PesquisarCommand = new CommandHandler(() =>
                {
                    PesquisarCommandExecute(); return;
                }));
            }
        }

        /// <summary>
        /// Same busy, cancel and finally pattern as InicializarCommandExecute, but it does not
        /// refresh the flags before the query.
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
                    TextoAguardar = "Aguarde, pesquisando...";

                    ComandoExecutado = _PesquisarCommand;

                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado)
                        return;

                    using (var conexao = new Conexao())
                    {
                        // Users without permission for other companies always search in their
                        // session company, whatever FiltroEmpresa holds.
                        var empresaFiltro = NivelVisualizarOutrasEmpresas ? FiltroEmpresa : Sessao.Current.Acesso.Empresa;
                        // A supplier with Id 0 or null is sent as null, and so is a blank note
                        // number. The result replaces Amostras, which raises Total through the
                        // setter.
                        Amostras = new AmostraDal(conexao).Listar(empresaFiltro,
                            FiltroFornecedor?.Id > 0 ? FiltroFornecedor : null,
                            FiltroDataI,
                            FiltroDataF,
                            FiltroStatus,
                            Funcoes.IsNull(FiltroNumeroNota) ? null : FiltroNumeroNota,
                            FiltroProduto,
                            CargaBusca.Grade);
                    }

                    Sucesso = true;
                    return;
                }
                catch (Exception ex)
                {
                    RespostaComando = ex.Message;
                    Funcoes.GravarLog(ex);
                    return;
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

        #region ICommand

        private ICommand _CarregarCommand;
        public ICommand CarregarCommand
        {
            get
            {
                return _CarregarCommand ?? (_CarregarCommand = new CommandHandler(() =>
                {
                    CarregarCommandExecute(); return;
                }));
            }
        }

        /// <summary>
        /// Reloads the selected entry from the database with a full load, replacing the instance
        /// held by AmostraSelecionada.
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
                    TextoAguardar = "Aguarde, carregando...";

                    ComandoExecutado = CarregarCommand;

                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado)
                        return;
                    // Requires an already saved entry; Id 0 or a null selection stops here with a
                    // message.
                    if (!(AmostraSelecionada?.Id > 0))
                        throw new ArgumentException("Selecione uma entrada de amostra para continuar");

                    using (var conexao = new Conexao())
                    {
                        // Assigning through the setter re-raises every gate that depends on the
                        // entry. If Carregar returns null, null is stored first, and the check
                        // below then reports it.
                        AmostraSelecionada = new AmostraDal(conexao).Carregar(AmostraSelecionada.Id, CargaBusca.Completa);
                    }

                    if (AmostraSelecionada == null)
                        throw new ArgumentException("Entrada de amostra não localizada no banco de dados");

                    Sucesso = true;
                    return;
                }
                catch (Exception ex)
                {
                    RespostaComando = ex.Message;
                    Funcoes.GravarLog(ex);
                    return;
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

        #region ICommand

        private ICommand _SalvarCommand;
        public ICommand SalvarCommand
        {
            get
            {
                return _SalvarCommand ?? (_SalvarCommand = new CommandHandler(() =>
                {
                    SalvarCommandExecute(); return;
                }));
            }
        }

        /// <summary>
        /// Persists AmostraSelecionada, whether it is new or existing, after checking permission
        /// and validating the data.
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
                    TextoAguardar = "Aguarde, salvando...";

                    ComandoExecutado = SalvarCommand;

                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado)
                        return;

                    // Whether the entry is new is decided by Id 0, and that picks which permission
                    // applies. For example, an entry with Id 0 needs NivelCadastrar, and one with
                    // Id 42 needs NivelAlterar.
                    var ehNovo = AmostraSelecionada.Id == 0;
                    if (ehNovo && !NivelCadastrar)
                        throw new ArgumentException("Usuário sem permissão para cadastrar entradas de amostra");
                    if (!ehNovo && !NivelAlterar)
                        throw new ArgumentException("Usuário sem permissão para alterar entradas de amostra");

                    // Checks run in a fixed order: company, supplier, at least one item, then a
                    // product on every item. The first one that fails is the message the user
                    // sees.
                    if (!(AmostraSelecionada.Empresa?.Id > 0))
                        throw new ArgumentException("Selecione a empresa que recebeu as amostras");
                    if (!(AmostraSelecionada.Fornecedor?.Id > 0))
                        throw new ArgumentException("Selecione o fornecedor da entrada");
                    if (AmostraSelecionada.Itens == null ||
                        !AmostraSelecionada.Itens.Any())
                        throw new ArgumentException("Informe pelo menos um item na entrada");

                    foreach (var item in AmostraSelecionada.Itens)
                    {
                        if (!(item.Produto?.Id > 0))
                            throw new ArgumentException("Existe item na entrada sem produto informado");
                    }

                    using (var conexao = new Conexao())
                    {
                        // Only new entries are stamped with the session user and the current time;
                        // existing entries keep what they already carry.
                        if (ehNovo)
                        {
                            AmostraSelecionada.Usuario = Sessao.Current.Acesso.Usuario;
                            AmostraSelecionada.DataHora = DateTime.Now;
                        }

                        new AmostraDal(conexao).Salvar(AmostraSelecionada);
                    }

                    // Leaving edit mode re-raises every gate through IsEditando's setter. This
                    // line runs only after Salvar returns without throwing.
                    IsEditando = false;
                    RespostaComando = "Entrada de amostra salva com sucesso!";
                    Sucesso = true;
                    return;
                }
                catch (Exception ex)
                {
                    RespostaComando = ex.Message;
                    Funcoes.GravarLog(ex);
                    return;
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

        #region ICommand

        /// <summary>
        /// Target status for AlterarStatusCommand. PrepararAlterarStatus must be called before the
        /// command runs. If it never was, the command uses default(AmostraStatus).
        /// </summary>
        private AmostraStatus _StatusDestino;
        public void PrepararAlterarStatus(AmostraStatus destino)
        {
            _StatusDestino = destino;
        }
        public AmostraStatus StatusDestino
        {
            get { return _StatusDestino; }
        }

        private ICommand _AlterarStatusCommand;
        public ICommand AlterarStatusCommand
        {
            get
            {
                return _AlterarStatusCommand ?? (_AlterarStatusCommand = new CommandHandler(() =>
                {
                    AlterarStatusCommandExecute(); return;
                }));
            }
        }

        /// <summary>
        /// Writes the prepared status for the selected entry's Id.
        /// </summary>
        private async void AlterarStatusCommandExecute()
        {
            if (IsBusy)
                return;

            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, alterando o status...";

                    ComandoExecutado = AlterarStatusCommand;

                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado)
                        return;
                    // The same cancel permission covers every target status. This method does not
                    // compare the target with the entry's current IsAtivo.
                    if (!NivelCancelar)
                        throw new ArgumentException("Usuário sem permissão para executar essa ação");
                    if (!(AmostraSelecionada?.Id > 0))
                        throw new ArgumentException("Selecione uma entrada de amostra para continuar");

                    using (var conexao = new Conexao())
                    {
                        // Only the Id is passed, so the in-memory AmostraSelecionada keeps its old
                        // IsAtivo until it is loaded again, for example through CarregarCommand.
                        new AmostraDal(conexao).AlterarStatus(AmostraSelecionada.Id, _StatusDestino);
                    }

                    // The confirmation uses the enum's description text for the target status.
                    RespostaComando = "Entrada de amostra marcada como " + Funcoes.GetEnumDescription(_StatusDestino) + "!";
                    Sucesso = true;
                    return;
                }
                catch (Exception ex)
                {
                    RespostaComando = ex.Message;
                    Funcoes.GravarLog(ex);
                    return;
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

        #region ICommand

        private ICommand _ExcluirCommand;
        public ICommand ExcluirCommand
        {
            get
            {
                return _ExcluirCommand ?? (_ExcluirCommand = new CommandHandler(() =>
                {
                    ExcluirCommandExecute(); return;
                }));
            }
        }

        /// <summary>
        /// Deletes the selected entry by Id, using the same busy, cancel and error pattern as the
        /// other database commands.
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
                    TextoAguardar = "Aguarde, excluindo...";

                    ComandoExecutado = ExcluirCommand;

                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado)
                        return;
                    // The permission is checked again here, independently of PermiteExcluir,
                    // because the command can be executed without going through that gate.
                    if (!NivelExcluir)
                        throw new ArgumentException("Usuário sem permissão para executar essa ação");
                    if (!(AmostraSelecionada?.Id > 0))
                        throw new ArgumentException("Selecione uma entrada de amostra para continuar");

                    using (var conexao = new Conexao())
                    {
                        // Neither AmostraSelecionada nor Amostras is changed here, so the deleted
                        // entry stays on screen until the next search or load.
                        new AmostraDal(conexao).Excluir(AmostraSelecionada.Id);
                    }

                    RespostaComando = "Entrada de amostra excluída com sucesso!";
                    Sucesso = true;
                    return;
                }
                catch (Exception ex)
                {
                    RespostaComando = ex.Message;
                    Funcoes.GravarLog(ex);
                    return;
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

        #region ICommand

        private ICommand _SalvarItemCommand;
        public ICommand SalvarItemCommand
        {
            get
            {
                return _SalvarItemCommand ?? (_SalvarItemCommand = new CommandHandler(() =>
                {
                    SalvarItemCommandExecute(); return;
                }));
            }
        }

        /// <summary>
        /// Runs synchronously with no IsBusy check and only changes the in-memory item list. It
        /// either updates the item held by ItemEmEdicao or adds QuantidadeLancamento new items
        /// built from ItemAlterando.
        /// </summary>
        private void SalvarItemCommandExecute()
        {
            try
            {
                ComandoExecutado = SalvarItemCommand;
                // Reset so that a failure here is not read as the success of an earlier command.
                Sucesso = false;

                if (!IsEditando)
                    throw new ArgumentException("A entrada precisa estar em edição para mexer nos itens");
                if (!(ItemAlterando.Produto?.Id > 0))
                    throw new ArgumentException("Selecione o produto do item");
                if (QuantidadeLancamento <= 0)
                    throw new ArgumentException("Informe a quantidade de peças a lançar");

                // Works on a new list built from Itens (or an empty one when Itens is null), then
                // assigns it back. Itens therefore always ends up as a new list instance.
                var itens = (AmostraSelecionada.Itens?.ToList()) ?? new List<AmostraItem>();

                // The item is updated only if the one loaded by AlterarItemCommand is still in the
                // list. If it was removed meanwhile, the code falls through to the add branch.
                var itemAlterar = ItemEmEdicao != null && itens.Contains(ItemEmEdicao)
                    ? ItemEmEdicao : null;
                if (itemAlterar != null)
                {
                    // Swapping the product is refused once any unit of the item is not marked
                    // IsAtual. Other fields can still be changed.
                    if (itemAlterar.Produto.Id != ItemAlterando.Produto.Id &&
                        itemAlterar.Unidades?.Any(x => !x.IsAtual) == true)
                        throw new ArgumentException("O produto do item não pode ser trocado porque a peça já foi transferida entre lojas");

                    // Only these three fields are copied back. Unidades and any other data already
                    // on the list item are kept, and QuantidadeLancamento plays no part in this
                    // branch.
                    itemAlterar.Produto = ItemAlterando.Produto;
                    itemAlterar.ValorUnitario = ItemAlterando.ValorUnitario;
                    itemAlterar.Observacao = ItemAlterando.Observacao;
                }
                else
                {
                    // Adds one separate item per unit of quantity, all pointing to the same
                    // Produto. For example, a quantity of 3 adds three items and reports "3
                    // item(ns) lançado(s)!".
                    for (int i = 0; i < QuantidadeLancamento; i++)
                    {
                        itens.Add(new AmostraItem()
                        {
                            Amostra = AmostraSelecionada,
                            Produto = ItemAlterando.Produto,
                            ValorUnitario = ItemAlterando.ValorUnitario,
                            Observacao = ItemAlterando.Observacao
                        });
                    }
                }

                AmostraSelecionada.Itens = itens;
                // N0 formats the count with the current culture's group separator and no decimals.
                RespostaComando = itemAlterar != null ? "Item alterado!" : $"{QuantidadeLancamento:N0} item(ns) lançado(s)!";

                // The editor is cleared only on success. After a failed check the buffer,
                // selection and quantity stay as they were, so the user can correct the input.
                ItemAlterando = new AmostraItem();
                ItemSelecionado = null;
                ItemEmEdicao = null;
                QuantidadeLancamento = 1;
                Sucesso = true;
                return;
            }
            catch (Exception ex)
            {
                RespostaComando = ex.Message;
                Funcoes.GravarLog(ex);
                return;
            }
            finally
            {
                // Raised by name because only AmostraSelecionada.Itens was replaced, which does
                // not run the AmostraSelecionada setter; this refreshes bindings to the items and
                // TotalItens.
                Lorlaren_NotifyPropertyChanged("AmostraSelecionada");
                Lorlaren_NotifyPropertyChanged("ItemAlterando");
                CanExecuteAllCommands();
                DepoisExecutarComandoRaise(this, new EventArgs());
            }
        }
        #endregion

        #region ICommand

        private ICommand _AlterarItemCommand;
        public ICommand AlterarItemCommand
        {
            get
            {
                return _AlterarItemCommand ?? (_AlterarItemCommand = new CommandHandler(() =>
                {
                    AlterarItemCommandExecute(); return;
                }));
            }
        }

        /// <summary>
        /// Starts editing an existing item. The form is bound to ItemAlterando, a separate instance
        /// built from the selected row, while ItemEmEdicao keeps the list item that
        /// SalvarItemCommand will update.
        /// </summary>
        private void AlterarItemCommandExecute()
        {
            try
            {
                ComandoExecutado = AlterarItemCommand;
                Sucesso = false;

                if (!IsEditando)
                    throw new ArgumentException("A entrada precisa estar em edição para mexer nos itens");
                if (ItemSelecionado == null)
                    throw new ArgumentException("Selecione um item para alterar");

                // Setting ItemEmEdicao after the buffer disables the quantity field and enables
                // the cancel-item action through its setter. The quantity goes back to 1, since it
                // is not used when updating.
                ItemAlterando = new AmostraItem(ItemSelecionado);
                ItemEmEdicao = ItemSelecionado;
                QuantidadeLancamento = 1;
                Sucesso = true;
                return;
            }
            catch (Exception ex)
            {
                RespostaComando = ex.Message;
                Funcoes.GravarLog(ex);
                return;
            }
            finally
            {
                Lorlaren_NotifyPropertyChanged("ItemAlterando");
                CanExecuteAllCommands();
                DepoisExecutarComandoRaise(this, new EventArgs());
            }
        }
        #endregion

        #region ICommand

        private ICommand _CancelarItemCommand;
        public ICommand CancelarItemCommand
        {
            get
            {
                return _CancelarItemCommand ?? (_CancelarItemCommand = new CommandHandler(() =>
                {
                    CancelarItemCommandExecute(); return;
                }));
            }
        }

        /// <summary>
        /// Discards the item form with no checks, even outside edit mode. ItemSelecionado and the
        /// item list are left untouched.
        /// </summary>
        private void CancelarItemCommandExecute()
        {
            try
            {
                ComandoExecutado = CancelarItemCommand;
                Sucesso = false;

                ItemAlterando = new AmostraItem();
                ItemEmEdicao = null;
                QuantidadeLancamento = 1;
                Sucesso = true;
                return;
            }
            catch (Exception ex)
            {
                RespostaComando = ex.Message;
                Funcoes.GravarLog(ex);
                return;
            }
            finally
            {
                Lorlaren_NotifyPropertyChanged("ItemAlterando");
                CanExecuteAllCommands();
                DepoisExecutarComandoRaise(this, new EventArgs());
            }
        }
        #endregion

        #region ICommand

        private ICommand _ExcluirItemCommand;
        public ICommand ExcluirItemCommand
        {
            get
            {
                return _ExcluirItemCommand ?? (_ExcluirItemCommand = new CommandHandler(() =>
                {
                    ExcluirItemCommandExecute(); return;
                }));
            }
        }

        /// <summary>
        /// Removes the selected item from the in-memory list; the database changes only when
        /// SalvarCommand runs.
        /// </summary>
        private void ExcluirItemCommandExecute()
        {
            try
            {
                ComandoExecutado = ExcluirItemCommand;
                Sucesso = false;

                if (!IsEditando)
                    throw new ArgumentException("A entrada precisa estar em edição para mexer nos itens");
                if (ItemSelecionado == null)
                    throw new ArgumentException("Selecione um item para excluir");
                // An item is refused for removal once any of its units is not marked IsAtual. The
                // message names the item's product.
                if (ItemSelecionado.Unidades?.Any(x => !x.IsAtual) == true)
                    throw new ArgumentException("O item " + ItemSelecionado.Produto.Nome + " não pode ser removido porque já teve unidade transferida entre lojas");

                // Removes from a new list and assigns it back, the same way as
                // SalvarItemCommandExecute. List.Remove drops only the first match.
                var itens = AmostraSelecionada.Itens.ToList();
                itens.Remove(ItemSelecionado);
                AmostraSelecionada.Itens = itens;

                // If the removed item was loaded into the editor, the form is cleared so it no
                // longer shows a deleted item.
                if (ItemEmEdicao == ItemSelecionado)
                {
                    ItemEmEdicao = null;
                    ItemAlterando = new AmostraItem();
                    Lorlaren_NotifyPropertyChanged("ItemAlterando");
                }

                // Clearing the selection re-raises AlterarItemCommand and ExcluirItemCommand
                // through the setter.
                ItemSelecionado = null;
                RespostaComando = "Item removido!";
                Sucesso = true;
                return;
            }
            catch (Exception ex)
            {
                RespostaComando = ex.Message;
                Funcoes.GravarLog(ex);
                return;
            }
            finally
            {
                Lorlaren_NotifyPropertyChanged("AmostraSelecionada");
                CanExecuteAllCommands();
                DepoisExecutarComandoRaise(this, new EventArgs());
            }
        }
        #endregion
    }
}
