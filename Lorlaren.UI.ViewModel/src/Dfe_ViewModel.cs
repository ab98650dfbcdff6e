/*
 * Drives the screens that search, load, edit, validate, save, delete, clone and export Dfe
 * documents, including their items and their ICMS ST and IPI figures. Each ICommand is created on
 * first use and runs its work inside Task.Run, always in the same order: check IsBusy, raise the
 * before-command event (a handler may set ComandoCancelado), do the work, then in finally clear
 * IsBusy, refresh the Permite* flags and raise the after-command event. Results go back through
 * base-class state: Sucesso, RespostaComando for errors, AvisosComando for warnings, and Tag,
 * which some commands read as their input. DfeSelecionado is the document every command works on
 * and DfeItemAlterando is the item being edited. IsEmissaoPropria chooses between the own-issued
 * rules and the third-party rules.
 */
using Lorlaren.Business;
using Lorlaren.Core;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Lorlaren.UI.ViewModel
{
    /// <summary>
    /// Abstract base for the document screens. A subclass passes emissaoPropria to choose
    /// own-issued or third-party behaviour, and it may override the virtual Permite* properties and
    /// CanExecuteAllCommands.
    /// </summary>
    public abstract class Dfe_ViewModel : Base_ViewModel
    {
        /// <summary>
        /// Backing fields for the commands. Each one is built the first time its property is read
        /// and is reused after that. The executing method stores that same instance in
        /// ComandoExecutado, so handlers of the before and after events can tell by reference which
        /// command is running.
        /// </summary>
        ICommand _ConferirLigacoesCommand;
        ICommand _InicializarObjetosCommand;
        ICommand _CadastrarCommand;
        ICommand _CarregarDfeCommand;
        ICommand _PesquisarCommand;
        ICommand _AlterarCommand;
        ICommand _ValidarDfeCommand;
        ICommand _SalvarDfeCommand;
        ICommand _CancelarEdicaoCommand;
        ICommand _AutoCalcularCommand;
        ICommand _AdicionarItemCommand;
        ICommand _AlterarItemCommand;
        ICommand _RemoverItemCommand;
        ICommand _ValidarItemCommand;
        ICommand _InicializarItemAlterandoCommand;
        ICommand _AlterarProdutoCommand;
        ICommand _CalculaItemAlterandoCommand;
        ICommand _ExcluirCommand;
        ICommand _ExportarDfeCommand;
        ICommand _AlterarEmpresaCommand;
        ICommand _ClonarDfeCommand;
        ICommand _PresumirImpostosCommand;

        #region Propriedades

        /// <summary>
        /// Permission flags, settable only from inside this assembly. Each setter ignores an
        /// unchanged value. Otherwise it notifies the Permite* properties derived from the flag
        /// before its own name, so bound controls read the new state again.
        /// </summary>
        bool nivelcadastrar;
        internal bool NivelCadastrar
        {
            get { return nivelcadastrar; }
            set
            {
                if (nivelcadastrar == value)
                    return;

                nivelcadastrar = value;
                Lorlaren_NotifyPropertyChanged(nameof(PermiteCadastrar));
                Lorlaren_NotifyPropertyChanged(nameof(PermiteSalvar));
                Lorlaren_NotifyPropertyChanged(nameof(NivelCadastrar));
            }
        }

        bool nivelalterar;
        internal bool NivelAlterar
        {
            get { return nivelalterar; }
            set
            {
                if (nivelalterar == value)
                    return;

                nivelalterar = value;
                Lorlaren_NotifyPropertyChanged(nameof(PermiteAlterar));
                Lorlaren_NotifyPropertyChanged(nameof(PermiteSalvar));
                Lorlaren_NotifyPropertyChanged(nameof(NivelAlterar));
            }
        }

        /// <summary>
        /// NivelExcluir feeds only PermiteExcluir. Unlike the create and alter flags, it has no
        /// effect on PermiteSalvar.
        /// </summary>
        bool niveldeletar;
        internal bool NivelExcluir
        {
            get { return niveldeletar; }
            set
            {
                if (niveldeletar == value)
                    return;

                niveldeletar = value;
                Lorlaren_NotifyPropertyChanged(nameof(PermiteExcluir));
                Lorlaren_NotifyPropertyChanged(nameof(NivelExcluir));
            }
        }

        bool nivelimprimir;
        internal bool NivelImprimir
        {
            get { return nivelimprimir; }
            set
            {
                if (nivelimprimir == value)
                    return;

                nivelimprimir = value;
                Lorlaren_NotifyPropertyChanged(nameof(PermiteImprimir));
                Lorlaren_NotifyPropertyChanged(nameof(PermiteImprimirSelecionados));
                Lorlaren_NotifyPropertyChanged(nameof(NivelImprimir));
            }
        }

        /// <summary>
        /// Fixed at construction through the private setter. It decides which party the person
        /// filter matches in a search, which party InicializarObjetos creates, how AlterarProduto
        /// prices an item, and whether PresumirST runs at all.
        /// </summary>
        bool emissaoPropria;
        public bool IsEmissaoPropria
        {
            get { return emissaoPropria; }
            private set
            {
                if (emissaoPropria == value)
                    return;

                emissaoPropria = value;
                Lorlaren_NotifyPropertyChanged(nameof(IsNotEmissaoPropria));
                Lorlaren_NotifyPropertyChanged(nameof(IsEmissaoPropria));
            }
        }
        /// <summary>
        /// Has no notification of its own; the IsEmissaoPropria setter raises it. Any new code that
        /// changes emissaoPropria must therefore go through that setter, or this value goes stale
        /// on screen.
        /// </summary>
        public bool IsNotEmissaoPropria { get { return !IsEmissaoPropria; } }

        /// <summary>
        /// Starts as true. While it is set, DfeBll.CalcularTotais runs again after every
        /// AutoCalcular action and after each item is added, changed or removed. With it off,
        /// totals only change when the 'somar-totais' action is chosen.
        /// </summary>
        bool calcularAutomaticamente = true;
        public bool IsCalcularAutomaticamente
        {
            get { return calcularAutomaticamente; }
            set
            {
                if (calcularAutomaticamente == value)
                    return;

                calcularAutomaticamente = value;
                Lorlaren_NotifyPropertyChanged(nameof(IsCalcularAutomaticamente));
            }
        }

        /// <summary>
        /// True from Cadastrar, Alterar or Clonar until a successful save or a cancel.
        /// CalculaItemAlterando does nothing while this is false, and the flag switches
        /// PermiteSalvar between its two rules.
        /// </summary>
        bool editando;
        public bool IsEditando
        {
            get { return editando; }
            set
            {
                if (editando == value)
                    return;

                editando = value;
                Lorlaren_NotifyPropertyChanged(nameof(IsNotEditando));
                Lorlaren_NotifyPropertyChanged(nameof(PermiteSalvar));
                Lorlaren_NotifyPropertyChanged(nameof(IsEditando));
            }
        }
        /// <summary>
        /// Raised only by the IsEditando setter, like IsNotEmissaoPropria is by its own source.
        /// </summary>
        public bool IsNotEditando { get { return !IsEditando; } }

        /// <summary>
        /// utilizado na manutenção de itens para não precisar gravar na medida de alteração de cada item
        /// </summary>
        bool autoSave;
        /// <summary>
        /// Read by AdicionarItem, AlterarItem and RemoverItem to decide whether each item change is
        /// written to the database at once or kept only in memory. The constructor turns it off.
        /// </summary>
        public bool IsAutoSave
        {
            get { return autoSave; }
            set
            {
                if (autoSave == value)
                    return;

                autoSave = value;
                Lorlaren_NotifyPropertyChanged(nameof(IsAutoSave));
            }
        }

        /// <summary>
        /// The Permite* values read IsNotBusy from the base class, but nothing here notifies them
        /// when IsBusy changes. CanExecuteAllCommands notifies all of them again at the start and
        /// end of every command, which keeps bound buttons in step with the busy state.
        /// </summary>
        public virtual bool PermiteCadastrar
        {
            get
            {
                return NivelCadastrar && IsNotBusy;
            }
        }

        public virtual bool PermiteAlterar
        {
            get
            {
                return NivelAlterar && IsNotBusy && DfeSelecionado != null;
            }
        }

        public virtual bool PermiteExcluir
        {
            get
            {
                return NivelExcluir && IsNotBusy && DfeSelecionado != null;
            }
        }

        /// <summary>
        /// Two cases. While editing, only NivelAlterar counts and the busy state is ignored.
        /// Otherwise NivelCadastrar is required and the screen must not be busy. Example: with
        /// NivelAlterar true and NivelCadastrar false, the result is true while editing and false
        /// when not editing.
        /// </summary>
        public virtual bool PermiteSalvar
        {
            get
            {
                return
                    (
                        IsEditando && NivelAlterar
                        ||
                        (IsNotEditando && NivelCadastrar && IsNotBusy)
                    );
            }
        }

        public virtual bool PermiteImprimir
        {
            get
            {
                return NivelImprimir && IsNotBusy;
            }
        }

        public virtual bool PermiteImprimirSelecionados
        {
            get
            {
                return NivelImprimir && IsNotBusy;
            }
        }
        #endregion

        /// <summary>
        /// Starts with an empty document for the session's company. The search is filtered to that
        /// company, with emission from midnight today to the end of today. With
        /// EmpresaSelecionada null, changing company does nothing until one is chosen.
        /// </summary>
        public Dfe_ViewModel(bool emissaoPropria)
        {
            // IsEmissaoPropria is set first because the starting document copies it.
            // DfeSelecionado starts as a non-null empty document, so PermiteAlterar and
            // PermiteExcluir can already be true when the permissions allow.
            IsEmissaoPropria = emissaoPropria;
            Dfes = new List<Dfe>();
            DfeSelecionado = new Dfe
            {
                IdEmpresa = Business.Sessao.Current.Acesso.Empresa.Id,
                EmissaoPropria = IsEmissaoPropria,
            };
            FiltroEmpresa = Business.Sessao.Current.Acesso.Empresa.Id;
            FiltroEmissaoI = DateTime.Today;
            FiltroEmissaoF = DateTime.Now;
            IsAutoSave = false;
            EmpresaSelecionada = null;
        }

        #region Objetos manipulados
        /// <summary>
        /// Result of the last search. PesquisarCommand replaces it as a whole, while
        /// AlterarEmpresaCommand changes entries inside it in place.
        /// </summary>
        List<Dfe> dfes;
        /// <summary>
        /// Set by CarregarDfeCommand: true when the document's XML was found locally.
        /// </summary>
        public bool TagRetorno { get; set; }

        public List<Dfe> Dfes
        {
            get { return dfes; }
            set
            {
                if (Equals(dfes, value))
                    return;

                dfes = value;
                Lorlaren_NotifyPropertyChanged(nameof(Dfes));
            }
        }

        /// <summary>
        /// The document every command works on. Cadastrar, CarregarDfe, Alterar, Clonar and Excluir
        /// replace it, and CancelarEdicao sets it to null. Changing it notifies PermiteAlterar and
        /// PermiteExcluir because both require a non-null selection.
        /// </summary>
        Dfe dfe;
        public Dfe DfeSelecionado
        {
            get { return dfe; }
            set
            {
                if (Equals(dfe, value))
                    return;

                dfe = value;
                Lorlaren_NotifyPropertyChanged(nameof(PermiteAlterar));
                Lorlaren_NotifyPropertyChanged(nameof(PermiteExcluir));
                Lorlaren_NotifyPropertyChanged(nameof(DfeSelecionado));
            }
        }

        /// <summary>
        /// Row chosen in the item list. AlterarItemCommand uses its position to place the edited
        /// item, RemoverItemCommand removes it, and AlterarProduto sets its Dfe.
        /// </summary>
        DfeItem dfeItem;
        public DfeItem DfeItemSelecionado
        {
            get { return dfeItem; }
            set
            {
                if (Equals(dfeItem, value))
                    return;

                dfeItem = value;
                Lorlaren_NotifyPropertyChanged(nameof(DfeItemSelecionado));
            }
        }

        /// <summary>
        /// Item open in the item editor. InicializarItemAlterando fills its null parts,
        /// AlterarProduto and CalculaItemAlterando recompute it, and ValidarItem checks it.
        /// AdicionarItem and AlterarItem do not read it: they take their item from Tag.
        /// </summary>
        DfeItem dfeItemAlterando;
        public DfeItem DfeItemAlterando
        {
            get { return dfeItemAlterando; }
            set
            {
                if (Equals(dfeItemAlterando, value))
                    return;

                dfeItemAlterando = value;
                Lorlaren_NotifyPropertyChanged(nameof(DfeItemAlterando));
            }
        }

        DfeDoctoReferenciado docreferSelecionado;
        public DfeDoctoReferenciado DfeDoctoReferenciadoSelecionado
        {
            get { return docreferSelecionado; }
            set
            {
                if (Equals(docreferSelecionado, value))
                    return;

                docreferSelecionado = value;
                Lorlaren_NotifyPropertyChanged(nameof(DfeDoctoReferenciadoSelecionado));
            }
        }

        /// <summary>
        /// Documents that AlterarEmpresaCommand moves to EmpresaSelecionada.
        /// </summary>
        List<Dfe> dfesSelecionados;
        public List<Dfe> DfesSelecionados
        {
            get { return dfesSelecionados; }
            set
            {
                if (Equals(dfesSelecionados, value))
                    return;

                dfesSelecionados = value;
                Lorlaren_NotifyPropertyChanged(nameof(DfesSelecionados));
            }
        }

        /// <summary>
        /// Fiscal table passed to DfeItemBll.CalcularImpostosItem for the item being edited.
        /// InicializarItemAlterando and AlterarProduto look it up and fall back to an empty
        /// TabelaFiscalItem, and CalculaItemAlterando does the same if it is null, so the tax
        /// calculation is never given null.
        /// </summary>
        TabelaFiscalItem tabelafis;
        public TabelaFiscalItem TabelaFiscalAtual
        {
            get { return tabelafis; }
            set
            {
                if (Equals(tabelafis, value))
                    return;

                tabelafis = value;
                Lorlaren_NotifyPropertyChanged(nameof(TabelaFiscalAtual));
            }
        }

        /// <summary>
        /// Estimated ST total. Only PresumirST writes it, together with IPIPresumido, and
        /// CanExecuteAllCommands notifies both again.
        /// </summary>
        decimal stpresumida;
        public decimal STPresumida
        {
            get { return stpresumida; }
            set
            {
                if (Equals(stpresumida, value))
                    return;

                stpresumida = value;
                Lorlaren_NotifyPropertyChanged(nameof(STPresumida));
            }
        }

        decimal ipipresumido;
        public decimal IPIPresumido
        {
            get { return ipipresumido; }
            set
            {
                if (Equals(ipipresumido, value))
                    return;

                ipipresumido = value;
                Lorlaren_NotifyPropertyChanged(nameof(IPIPresumido));
            }
        }

        /// <summary>
        /// Target company Id for AlterarEmpresaCommand.
        /// </summary>
        int? empresaselecionada = null;
        public int? EmpresaSelecionada
        {
            get { return empresaselecionada; }
            set
            {
                if (Equals(empresaselecionada, value))
                    return;

                empresaselecionada = value;
                Lorlaren_NotifyPropertyChanged(nameof(EmpresaSelecionada));
            }
        }
        #endregion

        #region Filtros
        /// <summary>
        /// The filters are read only by PesquisarCommand. There the company is wrapped in an
        /// Empresa carrying only the Id, and model and status become one-element arrays. A null
        /// filter is passed on as null.
        /// </summary>
        int? filtroempresa;
        public int? FiltroEmpresa
        {
            get { return filtroempresa; }
            set
            {
                if (Equals(filtroempresa, value))
                    return;

                filtroempresa = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroEmpresa));
            }
        }

        NaturezaOperacao filtronatureza;
        public NaturezaOperacao FiltroNatureza
        {
            get { return filtronatureza; }
            set
            {
                if (Equals(filtronatureza, value))
                    return;

                filtronatureza = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroNatureza));
            }
        }

        DfeTipo? filtrotipo;
        public DfeTipo? FiltroTipo
        {
            get { return filtrotipo; }
            set
            {
                if (Equals(filtrotipo, value))
                    return;

                filtrotipo = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroTipo));
            }
        }

        DfeModelo? filtromodelo;
        public DfeModelo? FiltroModelo
        {
            get { return filtromodelo; }
            set
            {
                if (Equals(filtromodelo, value))
                    return;

                filtromodelo = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroModelo));
            }
        }

        DfeStatus? filtrostatus;
        public DfeStatus? FiltroStatus
        {
            get { return filtrostatus; }
            set
            {
                if (Equals(filtrostatus, value))
                    return;

                filtrostatus = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroStatus));
            }
        }

        int? filtroserie;
        public int? FiltroSerie
        {
            get { return filtroserie; }
            set
            {
                if (Equals(filtroserie, value))
                    return;

                filtroserie = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroSerie));
            }
        }

        long? filtronumero;
        public long? FiltroNumero
        {
            get { return filtronumero; }
            set
            {
                if (Equals(filtronumero, value))
                    return;

                filtronumero = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroNumero));
            }
        }

        DateTime? filtroemissaoi;
        public DateTime? FiltroEmissaoI
        {
            get { return filtroemissaoi; }
            set
            {
                if (Equals(filtroemissaoi, value))
                    return;

                filtroemissaoi = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroEmissaoI));
            }
        }

        DateTime? filtroemissaof;
        public DateTime? FiltroEmissaoF
        {
            get { return filtroemissaof; }
            set
            {
                if (Equals(filtroemissaof, value))
                    return;

                filtroemissaof = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroEmissaoF));
            }
        }

        DateTime? filtrooperacaoi;
        public DateTime? FiltroOperacaoI
        {
            get { return filtrooperacaoi; }
            set
            {
                if (Equals(filtrooperacaoi, value))
                    return;

                filtrooperacaoi = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroOperacaoI));
            }
        }

        DateTime? filtrooperacaof;
        public DateTime? FiltroOperacaoF
        {
            get { return filtrooperacaof; }
            set
            {
                if (Equals(filtrooperacaof, value))
                    return;

                filtrooperacaof = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroOperacaoF));
            }
        }

        Pessoa filtropessoa;
        public Pessoa FiltroPessoa
        {
            get { return filtropessoa; }
            set
            {
                if (Equals(filtropessoa, value))
                    return;

                filtropessoa = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroPessoa));
            }
        }

        Produto filtroproduto;
        public Produto FiltroProduto
        {
            get { return filtroproduto; }
            set
            {
                if (Equals(filtroproduto, value))
                    return;

                filtroproduto = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroProduto));
            }
        }

        /// <summary>
        /// When true, the search asks for isEntradaEstoque = false. When false, no stock-entry
        /// value is sent at all, so false never restricts the search to documents already entered
        /// into stock.
        /// </summary>
        bool filtroispep;
        public bool FiltroIsEntradaPendenteEstoque
        {
            get { return filtroispep; }
            set
            {
                if (filtroispep == value)
                    return;

                filtroispep = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroIsEntradaPendenteEstoque));
            }
        }

        /// <summary>
        /// Applied in memory after the query. Null keeps every result, true keeps documents whose
        /// RomaneioEntrega has an Id above 0, and false keeps all the others, including those with
        /// no RomaneioEntrega.
        /// </summary>
        bool? filtroSomenteRomaneios;
        public bool? FiltroSomenteRomaneios
        {
            get { return filtroSomenteRomaneios; }
            set
            {
                if (Equals(filtroSomenteRomaneios, value))
                    return;

                filtroSomenteRomaneios = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroSomenteRomaneios));
            }
        }
        #endregion

        #region Command Execução
        /// <summary>
        /// Raises change notification for the editing state, every Permite* flag and the presumed
        /// totals. Commands call it once busy is set and again in finally after busy is cleared.
        /// PresumirST calls it after storing new totals.
        /// </summary>
        public virtual void CanExecuteAllCommands()
        {
            Lorlaren_NotifyPropertyChanged(nameof(IsEditando));
            Lorlaren_NotifyPropertyChanged(nameof(IsNotEditando));
            Lorlaren_NotifyPropertyChanged(nameof(PermiteCadastrar));
            Lorlaren_NotifyPropertyChanged(nameof(PermiteAlterar));
            Lorlaren_NotifyPropertyChanged(nameof(PermiteExcluir));
            Lorlaren_NotifyPropertyChanged(nameof(PermiteSalvar));
            Lorlaren_NotifyPropertyChanged(nameof(PermiteImprimir));
            Lorlaren_NotifyPropertyChanged(nameof(PermiteImprimirSelecionados));
            Lorlaren_NotifyPropertyChanged(nameof(STPresumida));
            Lorlaren_NotifyPropertyChanged(nameof(IPIPresumido));
        }
        public ICommand ConferirLigacoesCommand
        {
            get
            {
                return _ConferirLigacoesCommand ?? (_ConferirLigacoesCommand = new CommandHandler(() => ConferirLigacoesCommandExecute()));
            }
        }
        /// <summary>
        /// Checks the links of the selected document before it is used. The issuer and every item's
        /// product must be set; then each item's relations and purchase-order fulfilments are
        /// validated. Problems are gathered into a single message rather than stopping at the first
        /// one.
        /// </summary>
        async void ConferirLigacoesCommandExecute()
        {
            // Busy guard used by the commands. IsBusy is raised here, before Task.Run, so a second
            // click that arrives before the task starts is ignored. It is set again inside the
            // task and cleared in finally.
            if (IsBusy)
                return;

            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, conferindo ligações e atendimentos...";
                    // Sequence shared by the commands: wait text, refresh of the Permite* flags,
                    // the running command recorded, then the before event. If a handler sets
                    // ComandoCancelado, the return still runs finally, so IsBusy is cleared and
                    // the after event is raised even on cancel.
                    CanExecuteAllCommands();
                    ComandoExecutado = _ConferirLigacoesCommand;
                    AntesExecutarComandoRaise(this, new EventArgs());

                    if (ComandoCancelado)
                        return;

                    // These early throws land in catch. The message becomes RespostaComando and
                    // the item loop never starts.
                    if (DfeSelecionado.Emitente == null || DfeSelecionado.Emitente.Id == 0)
                        throw new ArgumentException("Emitente não relacionado");

                    //testa para ver se nao está faltando algum produto
                    if (DfeSelecionado.Itens.Exists(i => i.Produto == null || i.Produto.Id == 0))
                        throw new ArgumentException("Relacione todos os produtos para continuar.");

                    // Each error line is avisos + ' - ' + text. Because avisos stays empty here,
                    // every line starts with ' - '. When ValidarRelacionamento returns several
                    // errors in resp separated by Environment.NewLine, each one becomes its own
                    // line.
                    StringBuilder listaErros = new StringBuilder();
                    foreach (var item in DfeSelecionado.Itens)
                    {
                        string avisos = string.Empty,
                            resp = string.Empty;

                        // relacionamento
                        if (!DfeItemBll.ValidarRelacionamento(item, ref resp))
                        {
                            foreach (var e in resp.Split(new[] { Environment.NewLine }, StringSplitOptions.None))
                                listaErros.AppendLine(avisos + " - " + e);
                        }

                        // atendimentos
                        if (item.DadosAtendimentos != null && item.DadosAtendimentos.Any())
                        {
                            // Only the first broken rule per item is reported: any quantity at or
                            // below zero, otherwise a total above
                            // DadosCompra.QuantidadeConvertida. Example: quantities 4 and 7
                            // against 10 converted add up to 11, which is above 10. The item gets
                            // the 'superam' line and its orders are not validated.
                            if (item.DadosAtendimentos.Exists(at => at.QuantidadeAtendimento <= 0))
                                listaErros.AppendLine(avisos + " - Possui atendimentos com quantidade zerada");
                            else if (item.DadosAtendimentos.Sum(at => at.QuantidadeAtendimento) > item.DadosCompra.QuantidadeConvertida)
                                listaErros.AppendLine(avisos + " - Os atendimentos superam a quantidade convertida");
                            else
                            {
                                // One connection per item serves all of its fulfilments. Linked
                                // order items with an Id above 0 are first reloaded in full, so
                                // ValidarAtendimento checks them against stored order data instead
                                // of the copy held on screen.
                                using (var conn = new Conexao())
                                {
                                    foreach (var at in item.DadosAtendimentos)
                                    {
                                        if (at.PedidoCompraItem.Id > 0)
                                            at.PedidoCompraItem = new CompraPedidoItemDal(conn).Carregar(at.PedidoCompraItem.Id, CargaBusca.Completa);

                                        // resp is emptied before each fulfilment so that a message
                                        // from the previous one is not reported again.
                                        resp = string.Empty;
                                        if(!DfeItemBll.ValidarAtendimento(at, conn, ref resp))
                                        {
                                            foreach (var e in resp.Split(new[] { Environment.NewLine }, StringSplitOptions.None))
                                                listaErros.AppendLine(avisos + " - Atendimento - " + e);
                                        }

                                    }
                                }
                            }
                        }
                    }

                    // Any collected line fails the whole command with one exception that lists
                    // every line. Only a clean check reaches the Total2 update and Sucesso.
                    if (Funcoes.IsNotNull(listaErros.ToString()))
                        throw new Exception(listaErros.ToString());

                    // Total2 becomes the sum of every item's DadosCompra.TotalSimples2, the same
                    // figure InicializarObjetos sets for a document that is not yet stored.
                    DfeSelecionado.Totais.Total2 = DfeSelecionado.Itens.Sum(i => i.DadosCompra.TotalSimples2);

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

        public ICommand InicializarObjetosCommand
        {
            get
            {
                return _InicializarObjetosCommand ?? (_InicializarObjetosCommand = new CommandHandler(() => InicializarObjetosCommandExecute()));
            }
        }
        /// <summary>
        /// Replaces the null parts of DfeSelecionado with empty objects and lists so the edit
        /// screen can bind to them; parts that already exist are left as they are. Own documents
        /// get an empty Destinatario and third-party ones an empty Emitente.
        /// </summary>
        async void InicializarObjetosCommandExecute()
        {
            if (IsBusy)
                return;

            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, inicializando objetos...";
                    CanExecuteAllCommands();
                    ComandoExecutado = _InicializarObjetosCommand;
                    AntesExecutarComandoRaise(this, new EventArgs());

                    if (ComandoCancelado)
                        return;

                    //instancia os objetos dependentes
                    if (!DfeSelecionado.EmissaoPropria)
                        DfeSelecionado.Emitente = DfeSelecionado.Emitente ?? new Pessoa();
                    else if (DfeSelecionado.EmissaoPropria)
                        DfeSelecionado.Destinatario = DfeSelecionado.Destinatario ?? new Pessoa();
                    DfeSelecionado.NaturezaOperacao = DfeSelecionado.NaturezaOperacao ?? new NaturezaOperacao();
                    DfeSelecionado.DadosCompra = DfeSelecionado.DadosCompra ?? new DfeCompra();
                    DfeSelecionado.DadosExportacao = DfeSelecionado.DadosExportacao ?? new DfeExportacao();
                    DfeSelecionado.DadosTransporte = DfeSelecionado.DadosTransporte ?? new DfeTransporte();
                    DfeSelecionado.DadosCobranca = DfeSelecionado.DadosCobranca ?? new DfeCobranca();
                    DfeSelecionado.DadosPagamento = DfeSelecionado.DadosPagamento ?? new DfePagamento();
                    DfeSelecionado.DadosCana = DfeSelecionado.DadosCana ?? new DfeCana();
                    DfeSelecionado.DadosExportacao = DfeSelecionado.DadosExportacao ?? new DfeExportacao();
                    DfeSelecionado.DocumentosReferenciados = DfeSelecionado.DocumentosReferenciados ?? new List<DfeDoctoReferenciado>();
                    DfeSelecionado.EnderecoEntrega = DfeSelecionado.EnderecoEntrega ?? new DfeEndereco();
                    DfeSelecionado.EnderecoRetirada = DfeSelecionado.EnderecoRetirada ?? new DfeEndereco();

                    //ao criar um novo DfeSelecionado joga o total simples 2 para o total
                    if (DfeSelecionado.Id == 0)
                        DfeSelecionado.Totais.Total2 = DfeSelecionado.Itens.Sum(i => i.DadosCompra.TotalSimples2);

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

        public ICommand CadastrarCommand
        {
            get
            {
                return _CadastrarCommand ?? (_CadastrarCommand = new CommandHandler((dfe) => CadastrarCommandExecute(dfe)));
            }
        }
        /// <summary>
        /// Starts a new document from DfeBll.Novo for the session company. An optional Dfe argument
        /// pre-fills number, series, model and issuer. An argument of any other type makes the cast
        /// yield null, and the copy then throws; the error is reported through RespostaComando.
        /// </summary>
        async void CadastrarCommandExecute(object dfe)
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

                    DfeSelecionado = DfeBll.Novo(Sessao.Current.Acesso.Empresa.Id, IsEmissaoPropria);

                    if (dfe != null)
                    {
                        DfeSelecionado.Numero = (dfe as Dfe).Numero;
                        DfeSelecionado.Serie = (dfe as Dfe).Serie;
                        DfeSelecionado.Modelo = (dfe as Dfe).Modelo;
                        DfeSelecionado.Emitente = (dfe as Dfe).Emitente;
                    }

                    // Edit mode begins only on success. From then on PermiteSalvar follows
                    // NivelAlterar.
                    IsEditando = true;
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

        public ICommand CarregarDfeCommand
        {
            get
            {
                return _CarregarDfeCommand ?? (_CarregarDfeCommand = new CommandHandler(() => CarregarDfeCommandExecute()));
            }
        }
        /// <summary>
        /// Loads the stored copy of the document named by Tag, or of DfeSelecionado when Tag is not
        /// a Dfe. It reports through TagRetorno and AvisosComando whether that document's XML is
        /// stored locally.
        /// </summary>
        async void CarregarDfeCommandExecute()
        {
            if (IsBusy)
                return;

            await Task.Run(() =>
            {
                string resp = string.Empty;
                try
                {
                    // Cleared first so that a failed or cancelled load never leaves the previous
                    // document's result behind.
                    TagRetorno = false;
                    // DfeCarregar_Window names the document by model, series, number and party,
                    // without its Id: the stored one is looked up first.
                    if (Tag is Dfe procurado && procurado.Id == 0)
                        using (var c = new Conexao())
                            Tag = new DfeDal(c).Listar(IsEmissaoPropria, Sessao.Current.Acesso.Empresa, modelos: new[] { procurado.Modelo }, serie: procurado.Serie, numero: procurado.Numero,
                                emitente: procurado.Emitente, destinatario: procurado.Destinatario, carga: CargaBusca.Simples).FirstOrDefault() ?? procurado;
                    // The access key is read before DfeSelecionado is replaced: from Tag when it
                    // is a Dfe, otherwise from the current selection. The lookup above and this
                    // read run before IsBusy and the before event, so a handler already sees the
                    // stored document in Tag. Without a stored match, Tag keeps the searched Dfe
                    // with Id 0, and the load uses that Id.
                    var chaveAcesso = (Tag as Dfe)?.ChaveAcesso ?? DfeSelecionado?.ChaveAcesso;
                    IsBusy = true;
                    TextoAguardar = "Aguarde, chamando Dfe...";
                    CanExecuteAllCommands();
                    ComandoExecutado = _CarregarDfeCommand;
                    AntesExecutarComandoRaise(this, new EventArgs());

                    if (ComandoCancelado)
                        return;
                    
                    AvisosComando = string.Empty;

                    using (var c = new Conexao())
                    {
                        // The stored document (the one in Tag, or the selected one) is loaded
                        // whole.
                        DfeSelecionado = new DfeDal(c).Carregar(((Tag as Dfe) ?? DfeSelecionado).Id) ?? new Dfe
                        {
                            Emitente = new Pessoa(),
                            Destinatario = new Pessoa(),
                            DocumentosReferenciados = new List<DfeDoctoReferenciado>(),
                            EnderecoEntrega = new DfeEndereco(),
                            EnderecoRetirada = new DfeEndereco()
                        };

                        //testa se existe o xml localizado
                        var xml = Funcoes.IsNull(chaveAcesso) ? null : new DfeXmlDal(c).Carregar(Funcoes.OnlyNumber(chaveAcesso, false, false));
                        // The XML is looked up by the key's digits only. With no key, the lookup
                        // is skipped and the XML counts as missing. In both cases the load itself
                        // is still a success; only the warning and TagRetorno differ.
                        if(xml == null)
                        {
                            AvisosComando = "Xml de DFe não localizado localmente." + Environment.NewLine;
                        }
                        else
                        {
                            TagRetorno = true;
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

        public ICommand PesquisarCommand
        {
            get
            {
                return _PesquisarCommand ?? (_PesquisarCommand = new CommandHandler(() => PesquisarCommandExecute()));
            }
        }
        /// <summary>
        /// Replaces Dfes with the documents that match every filter. The emission and operation end
        /// dates are stretched to the last tick of their day, so any time on a day becomes
        /// 23:59:59.9999999 of that day. This way the constructor's FiltroEmissaoF, set to the
        /// current time, still covers the rest of today.
        /// </summary>
        async void PesquisarCommandExecute()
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

                    // The person filter is the recipient of own documents and the issuer of
                    // third-party ones.
                    using (var conn = new Conexao())
                        Dfes = new DfeDal(conn).Listar(IsEmissaoPropria, FiltroEmpresa == null ? null : new Empresa { Id = FiltroEmpresa.Value },
                            tipo: FiltroTipo, modelos: FiltroModelo == null ? null : new[] { FiltroModelo.Value }, status: FiltroStatus == null ? null : new[] { FiltroStatus.Value },
                            serie: FiltroSerie, numero: FiltroNumero, emissaoDataI: FiltroEmissaoI, emissaoDataF: FiltroEmissaoF?.Date.AddDays(1).AddTicks(-1), operacaoDataI: FiltroOperacaoI, operacaoDataF: FiltroOperacaoF?.Date.AddDays(1).AddTicks(-1),
                            emitente: IsEmissaoPropria ? null : FiltroPessoa, destinatario: IsEmissaoPropria ? FiltroPessoa : null, natureza: FiltroNatureza, produto: FiltroProduto,
                            isEntradaEstoque: FiltroIsEntradaPendenteEstoque ? false : (bool?)null)
                            .FindAll(d => FiltroSomenteRomaneios == null || (d.RomaneioEntrega?.Id > 0) == FiltroSomenteRomaneios);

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

        public ICommand AlterarCommand
        {
            get
            {
                return _AlterarCommand ?? (_AlterarCommand = new CommandHandler(() => AlterarCommandExecute()));
            }
        }
        /// <summary>
        /// Enters edit mode on a fresh copy of the selected document read from the database.
        /// </summary>
        async void AlterarCommandExecute()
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

                    // A null selection is replaced by a new Dfe before its Id is read, so the
                    // reload call always has an object to read from.
                    DfeSelecionado = DfeSelecionado ?? new Dfe { EmissaoPropria = IsEmissaoPropria };

                    using (var conn = new Conexao())
                    {
                        // A fresh copy from the database, so the edit starts from the stored
                        // state, with its parties, addresses, totals and stock entry.
                        var dfe = new DfeDal(conn).Carregar(DfeSelecionado.Id);

                        DfeSelecionado = dfe;
                        IsEditando = true;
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

        public ICommand ValidarDfeCommand
        {
            get
            {
                return _ValidarDfeCommand ?? (_ValidarDfeCommand = new CommandHandler(() => ValidarDfeCommandExecute()));
            }
        }
        /// <summary>
        /// Runs DfeBll.Validar with its flag set to true, then the business rules. Validar's result
        /// is not read, so only an exception from it fails the command. Broken business rules only
        /// fill AvisosComando, which means Sucesso can be true while warnings are present.
        /// </summary>
        async void ValidarDfeCommandExecute()
        {
            if (IsBusy)
                return;

            await Task.Run(() =>
            {
                try
                {
                    AvisosComando = string.Empty;
                    IsBusy = true;
                    TextoAguardar = "Aguarde, processando...";
                    CanExecuteAllCommands();
                    ComandoExecutado = _ValidarDfeCommand;
                    AntesExecutarComandoRaise(this, new EventArgs());

                    if (ComandoCancelado)
                        return;

                    using (var conn = new Conexao())
                    {
                        DfeBll.Validar(DfeSelecionado, conn, true);
                    }

                    var resp = string.Empty;
                    if (!DfeBll.ValidarRegrasNegocio(DfeSelecionado, ref resp))
                        AvisosComando = resp;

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

        public ICommand SalvarDfeCommand
        {
            get
            {
                return _SalvarDfeCommand ?? (_SalvarDfeCommand = new CommandHandler(() => SalvarDfeCommandExecute()));
            }
        }
        /// <summary>
        /// Saves the selected document in one transaction: charges for own documents, full
        /// validation, the save itself, then the numbering update. Edit mode ends only once all of
        /// it has been committed.
        /// </summary>
        async void SalvarDfeCommandExecute()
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
                    ComandoExecutado = _SalvarDfeCommand;
                    AntesExecutarComandoRaise(this, new EventArgs());

                    if (ComandoCancelado)
                        return;

                    using (var conn = new Conexao())
                    {
                        //inicia a transação
                        conn.StartTransaction();

                        #region Calcula Cobranca
                        // Charges are computed before validation so that Validar checks the
                        // generated charges. Third-party documents keep the charges they already
                        // carry.
                        if(DfeSelecionado.EmissaoPropria)
                            DfeCobrancaBll.CalcularCobranca(DfeSelecionado);
                        #endregion

                        #region Validação
                        DfeBll.Validar(DfeSelecionado, conn, true);
                        #endregion

                        #region Salvando dados do DFe
                        DfeBll.Salvar(DfeSelecionado, conn);
                        #endregion

                        #region Atualiza a Numeração do Dfe
                        //se for emissão própria atualiza a numeração
                        if (DfeSelecionado.EmissaoPropria)
                        {
                            // busca a numeração pai do DfeSelecionado.Modelo
                            var numeracao = DfeNumeracaoBll.Carregar(DfeSelecionado.IdEmpresa, DfeSelecionado.Modelo, conn);

                            // verifica se a serie da DfeSelecionano está para a serie de
                            // numeracao pai e se o numero do DfeSelecionado é maior que
                            // numeração pai

                            if (DfeSelecionado.Serie == numeracao.Serie && DfeSelecionado.Numero > numeracao.Numero)
                            {
                                // The stored counter only moves forward, and only for its own
                                // series. Example: with the counter at series 1, number 120,
                                // saving series 1 number 125 stores 125. Saving number 118, or any
                                // number in series 2, leaves it at 120.
                                numeracao.Numero = DfeSelecionado.Numero;
                                new DfeNumeracaoDal(conn).Salvar(numeracao);
                            }
                        }
                        #endregion

                        //salva a transação
                        conn.Commit();
                    }

                    // Sucesso and leaving edit mode come after the commit. An exception anywhere
                    // in the block skips both, so the user stays in edit mode and sees the message
                    // in RespostaComando.
                    Sucesso = true;
                    IsEditando = false;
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

        public ICommand CancelarEdicaoCommand
        {
            get
            {
                return _CancelarEdicaoCommand ?? (_CancelarEdicaoCommand = new CommandHandler(() => CancelarEdicaoCommandExecute()));
            }
        }
        /// <summary>
        /// Leaves edit mode and clears the selection without touching the database. With
        /// DfeSelecionado null, PermiteAlterar and PermiteExcluir become false, and commands that
        /// read DfeSelecionado need a new selection first.
        /// </summary>
        async void CancelarEdicaoCommandExecute()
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
                    DfeSelecionado = null;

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
        
        public ICommand AutoCalcularCommand
        {
            get
            {
                return _AutoCalcularCommand ?? (_AutoCalcularCommand = new CommandHandler((acao) => AutoCalcularCommandExecute(acao)));
            }
        }
        /// <summary>
        /// Spreads a document-level amount over the items in proportion to each item's total, or
        /// re-sums the totals, depending on the action string passed as the parameter. The string
        /// is compared in lower case. An action that matches no case distributes nothing, but the
        /// totals are still recalculated when enabled and the ST/IPI estimate still runs.
        /// </summary>
        async void AutoCalcularCommandExecute(object acao)
        {
            if (IsBusy)
                return;

            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, calculando...";
                    CanExecuteAllCommands();
                    ComandoExecutado = _AutoCalcularCommand;
                    AntesExecutarComandoRaise(this, new EventArgs());

                    if (ComandoCancelado)
                        return;

                    // A null or blank action, or a document with no items, is rejected before any
                    // value changes.
                    if (acao == null || Funcoes.IsNull(acao.ToString()))
                        throw new ArgumentException("Nenhuma ação preenchida para efeturar o auto-calculo");

                    if (!DfeSelecionado.Itens.Any())
                        throw new ArgumentException("O DFe não tem nenhum item para calcular");

                    //Se for emissão propria soma o "TotalSimples" caso não o "TotalSimples2"
                    var totalSimples = DfeSelecionado.EmissaoPropria ? DfeSelecionado.Itens.Sum(i => i.TotalSimples) : DfeSelecionado.Itens.Sum(i => i.DadosCompra.TotalSimples2);

                    TabelaFiscalItem tbfiscal = null;

                    switch (acao.ToString().ToLower())
                    {
                        // Each item gets the document discount times its share, rounded to 2
                        // places, and the item with the largest base then absorbs the difference
                        // between the total and the current sum. Example: 10.00 over three items
                        // of 30 each (base 90). Each item is set to 3.33 and the first item takes
                        // the difference; after the third pass the items hold 3.34, 3.33 and 3.33,
                        // which add up to 10.00.
                        case "ratear-desconto":
                            foreach (var item in DfeSelecionado.Itens)
                            {
                                if (item.DadosCompra != null)
                                {
                                    item.DescontoValor = Funcoes.Arredondar(DfeSelecionado.Totais.IcmsTotal.DescontoValor * (item.DadosCompra.TotalSimples2 / totalSimples), 2);
                                    DfeSelecionado.Itens.OrderByDescending(i => i.DadosCompra.TotalSimples2).FirstOrDefault().DescontoValor += (DfeSelecionado.Totais.IcmsTotal.DescontoValor - DfeSelecionado.Itens.Sum(i => i.DescontoValor));
                                }
                                else
                                {
                                    // Items without DadosCompra are weighted by TotalSimples. When
                                    // AutoCalcularImpostos is set, their taxes are recalculated
                                    // for the changed field, using a fiscal table looked up on a
                                    // new connection for each item.
                                    item.DescontoValor = Funcoes.Arredondar(DfeSelecionado.Totais.IcmsTotal.DescontoValor * (item.TotalSimples / totalSimples), 2);

                                    using (var c = new Conexao())
                                        tbfiscal = TabelaFiscalItemBll.GetTabelaFiscalByDfeItem(item, c);

                                    if (item.AutoCalcularImpostos)
                                        DfeItemBll.CalcularImpostosItem(item, "Desconto", tbfiscal);
                                    DfeSelecionado.Itens.OrderByDescending(i => i.TotalSimples).FirstOrDefault().DescontoValor += (DfeSelecionado.Totais.IcmsTotal.DescontoValor - DfeSelecionado.Itens.Sum(i => i.DescontoValor));
                                }
                            }
                            break;
                        // Same distribution as the discount, applied to FreteValor, with 'Frete'
                        // as the tax attribute.
                        case "ratear-frete":
                            foreach (var item in DfeSelecionado.Itens)
                            {
                                if (item.DadosCompra != null)
                                {
                                    item.FreteValor = Funcoes.Arredondar(DfeSelecionado.Totais.IcmsTotal.FreteValor * (item.DadosCompra.TotalSimples2 / totalSimples), 2);
                                    DfeSelecionado.Itens.OrderByDescending(i => i.DadosCompra.TotalSimples2).FirstOrDefault().FreteValor += (DfeSelecionado.Totais.IcmsTotal.FreteValor - DfeSelecionado.Itens.Sum(i => i.FreteValor));
                                }
                                else
                                {
                                    item.FreteValor = Funcoes.Arredondar(DfeSelecionado.Totais.IcmsTotal.FreteValor * (item.TotalSimples / totalSimples), 2);

                                    using (var c = new Conexao())
                                        tbfiscal = TabelaFiscalItemBll.GetTabelaFiscalByDfeItem(item, c);

                                    if (item.AutoCalcularImpostos)
                                        DfeItemBll.CalcularImpostosItem(item, "Frete", tbfiscal);
                                    DfeSelecionado.Itens.OrderByDescending(i => i.TotalSimples).FirstOrDefault().FreteValor += (DfeSelecionado.Totais.IcmsTotal.FreteValor - DfeSelecionado.Itens.Sum(i => i.FreteValor));
                                }
                            }
                            break;
                        // Same distribution, applied to SeguroValor, with 'Seguro' as the tax
                        // attribute.
                        case "ratear-seguro":
                            foreach (var item in DfeSelecionado.Itens)
                            {
                                if (item.DadosCompra != null)
                                {
                                    item.SeguroValor = Funcoes.Arredondar(DfeSelecionado.Totais.IcmsTotal.SeguroValor * (item.DadosCompra.TotalSimples2 / totalSimples), 2);
                                    DfeSelecionado.Itens.OrderByDescending(i => i.DadosCompra.TotalSimples2).FirstOrDefault().SeguroValor += (DfeSelecionado.Totais.IcmsTotal.SeguroValor - DfeSelecionado.Itens.Sum(i => i.SeguroValor));
                                }
                                else
                                {
                                    item.SeguroValor = Funcoes.Arredondar(DfeSelecionado.Totais.IcmsTotal.SeguroValor * (item.TotalSimples / totalSimples), 2);

                                    using (var c = new Conexao())
                                        tbfiscal = TabelaFiscalItemBll.GetTabelaFiscalByDfeItem(item, c);

                                    if (item.AutoCalcularImpostos)
                                        DfeItemBll.CalcularImpostosItem(item, "Seguro", tbfiscal);
                                    DfeSelecionado.Itens.OrderByDescending(i => i.TotalSimples).FirstOrDefault().SeguroValor += (DfeSelecionado.Totais.IcmsTotal.SeguroValor - DfeSelecionado.Itens.Sum(i => i.SeguroValor));
                                }
                            }
                            break;
                        // The OutrosValor total goes into each item's OutrasDespesasValor, with
                        // 'OutrasDespesas' as the tax attribute.
                        case "ratear-outros":
                            foreach (var item in DfeSelecionado.Itens)
                            {
                                if (item.DadosCompra != null)
                                {
                                    item.OutrasDespesasValor = Funcoes.Arredondar(DfeSelecionado.Totais.IcmsTotal.OutrosValor * (item.DadosCompra.TotalSimples2 / totalSimples), 2);
                                    DfeSelecionado.Itens.OrderByDescending(i => i.DadosCompra.TotalSimples2).FirstOrDefault().OutrasDespesasValor += (DfeSelecionado.Totais.IcmsTotal.OutrosValor - DfeSelecionado.Itens.Sum(i => i.OutrasDespesasValor));
                                }
                                else
                                {
                                    item.OutrasDespesasValor = Funcoes.Arredondar(DfeSelecionado.Totais.IcmsTotal.OutrosValor * (item.TotalSimples / totalSimples), 2);

                                    using (var c = new Conexao())
                                        tbfiscal = TabelaFiscalItemBll.GetTabelaFiscalByDfeItem(item, c);

                                    if (item.AutoCalcularImpostos)
                                        DfeItemBll.CalcularImpostosItem(item, "OutrasDespesas", tbfiscal);
                                    DfeSelecionado.Itens.OrderByDescending(i => i.TotalSimples).FirstOrDefault().OutrasDespesasValor += (DfeSelecionado.Totais.IcmsTotal.OutrosValor - DfeSelecionado.Itens.Sum(i => i.OutrasDespesasValor));
                                }
                            }
                            break;
                        // The weights here come from each item's ST estimate, TotalSemImposto
                        // times the product's CustoIcmsStAliquota / 100 rounded to 4 places, not
                        // from the item totals. Example: 100 at 10% and 200 at 10% give 10 and 20,
                        // a sum of 30, so a 10.00 total splits into 3.33 and 6.67. If every
                        // estimate is zero, the division by _vtotalst throws.
                        case "ratear-icmsdestacado":
                            decimal _vtotalst = 0;
                            foreach (var i in DfeSelecionado.Itens)
                            {
                                var v = Funcoes.Arredondar((i.TotalSemImposto * i.Produto.CustoIcmsStAliquota) / 100, 4);
                                _vtotalst += v;
                            }

                            foreach (var i in DfeSelecionado.Itens)
                            {
                                var v = Funcoes.Arredondar((i.TotalSemImposto * i.Produto.CustoIcmsStAliquota) / 100, 4) / _vtotalst;
                                i.DadosCompra.IcmsDestacado = Funcoes.Arredondar(DfeSelecionado.Totais.IcmsDestacado * v, 2);
                            }

                            // Here the remainder is added only once, after the loop, to the item
                            // with the largest IcmsDestacado.
                            DfeSelecionado.Itens.OrderByDescending(i => i.DadosCompra.IcmsDestacado).FirstOrDefault().DadosCompra.IcmsDestacado
                                += (DfeSelecionado.Totais.IcmsDestacado - DfeSelecionado.Itens.Sum(i => i.DadosCompra.IcmsDestacado));

                            break;
                        // This recomputes the totals, and when IsCalcularAutomaticamente is on
                        // they are recomputed once more right after the switch.
                        case "somar-totais":
                            DfeBll.CalcularTotais(DfeSelecionado);
                            break;
                    }

                    if (IsCalcularAutomaticamente)
                        DfeBll.CalcularTotais(DfeSelecionado);

                    // The ST/IPI estimate is refreshed after every action. Items' IcmsDestacado is
                    // left alone because the flag keeps its default of false.
                    this.PresumirST();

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

        public ICommand AdicionarItemCommand
        {
            get
            {
                return _AdicionarItemCommand ?? (_AdicionarItemCommand = new CommandHandler(() => AdicionarItemCommandExecute()));
            }
        }
        /// <summary>
        /// Appends the item passed in Tag to DfeSelecionado. With IsAutoSave on, the item is first
        /// validated and written inside a transaction; with it off, the item exists only in memory.
        /// </summary>
        async void AdicionarItemCommandExecute()
        {
            if (IsBusy)
                return;

            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, adicionado item...";
                    CanExecuteAllCommands();
                    ComandoExecutado = _AdicionarItemCommand;
                    AntesExecutarComandoRaise(this, new EventArgs());

                    if (ComandoCancelado)
                        return;

                    var item = Tag as DfeItem;

                    //se estiver em salvamento automático salva o item
                    if (IsAutoSave)
                    {
                        using (var conn = new Conexao())
                        {
                            //inicia transação
                            conn.StartTransaction();

                            //garante que o dfe do item seja o "DfeSelecionado"
                            item.Dfe = DfeSelecionado;

                            //valida o item
                            DfeItemBll.Validar(item, conn);

                            #region Salvando dados do DFe
                            // A document that is not yet stored is validated with the flag false
                            // and saved first, in the same transaction, so the item is written
                            // under a parent that exists. If any step throws, Commit is not
                            // reached.
                            if (DfeSelecionado.Id == 0)
                            {
                                DfeBll.Validar(DfeSelecionado, conn, false);

                                DfeBll.Salvar(DfeSelecionado, conn);
                            }
                            #endregion

                            #region Salvando dados do DFeItem
                            DfeItemBll.Salvar(item, conn);
                            #endregion

                            //salva a transação
                            conn.Commit();
                        }
                    }

                    //adiciona o item na lista
                    var novalist = DfeSelecionado.Itens.FindAll(x => true);
                    // The item list is copied, extended and assigned back through the Itens setter
                    // rather than changed in place. An auto-save failure throws before this point,
                    // so the item is then not added to the list.
                    novalist.Add(item);
                    DfeSelecionado.Itens = novalist;

                    if (IsCalcularAutomaticamente)
                        DfeBll.CalcularTotais(DfeSelecionado);

                    this.PresumirST();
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

        public ICommand AlterarItemCommand
        {
            get
            {
                return _AlterarItemCommand ?? (_AlterarItemCommand = new CommandHandler(() => AlterarItemCommandExecute()));
            }
        }
        /// <summary>
        /// Puts the edited item from Tag at the position of DfeItemSelecionado. When auto-saving,
        /// only items that already have an Id are written; a new item stays in memory. If
        /// DfeItemSelecionado is not in the list, IndexOf returns -1 and the assignment throws,
        /// which is reported through RespostaComando.
        /// </summary>
        async void AlterarItemCommandExecute()
        {
            if (IsBusy)
                return;

            IsBusy = true;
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

                    var item = Tag as DfeItem;

                    //se estiver em salvamento automático salva o item
                    if (IsAutoSave && item.Id > 0)
                    {
                        using (var conn = new Conexao())
                        {
                            //inicia transação
                            conn.StartTransaction();

                            item.Dfe = DfeSelecionado;

                            DfeItemBll.Validar(item, conn);
                            #region Salvando dados do DFeItem
                            DfeItemBll.Salvar(item, conn);
                            #endregion

                            //salva a transação
                            conn.Commit();
                        }
                    }

                    DfeSelecionado.Itens[DfeSelecionado.Itens.IndexOf(DfeItemSelecionado)] = item;

                    if (IsCalcularAutomaticamente)
                        DfeBll.CalcularTotais(DfeSelecionado);

                    this.PresumirST();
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

        public ICommand RemoverItemCommand
        {
            get
            {
                return _RemoverItemCommand ?? (_RemoverItemCommand = new CommandHandler(() => RemoverItemCommandExecute()));
            }
        }
        /// <summary>
        /// When auto-saving, deletes DfeItemSelecionado from the database if it has an Id, then
        /// drops it from a copy of the list. An item that was never stored is only removed in
        /// memory. Remove takes out only the first matching entry.
        /// </summary>
        async void RemoverItemCommandExecute()
        {
            if (IsBusy)
                return;

            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, removendo item...";
                    CanExecuteAllCommands();
                    ComandoExecutado = _RemoverItemCommand;
                    AntesExecutarComandoRaise(this, new EventArgs());

                    if (ComandoCancelado)
                        return;

                    //se estiver em salvamento automático exclui o item
                    if (IsAutoSave && DfeItemSelecionado.Id > 0)
                    {
                        using (var conn = new Conexao())
                        {
                            //inicia transação
                            conn.StartTransaction();

                            #region Excluindo o DFeItem 
                            DfeItemBll.Excluir(DfeItemSelecionado, DfeSelecionado, conn);
                            #endregion

                            //salva a transação
                            conn.Commit();
                        }
                    }

                    var novalist = DfeSelecionado.Itens.Where(x => true).ToList();
                    novalist.Remove(DfeItemSelecionado);
                    DfeSelecionado.Itens = novalist;

                    if (IsCalcularAutomaticamente)
                        DfeBll.CalcularTotais(DfeSelecionado);

                    this.PresumirST();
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

        public ICommand ValidarItemCommand
        {
            get
            {
                return _ValidarItemCommand ?? (_ValidarItemCommand = new CommandHandler(() => ValidarItemCommandExecute()));
            }
        }
        /// <summary>
        /// Validates DfeItemAlterando without changing it. Sucesso is set from the validation
        /// result, RespostaComando receives its messages even when it passes, and AvisosComando
        /// receives business-rule warnings only after a pass. An exception sets Sucesso to false
        /// explicitly.
        /// </summary>
        async void ValidarItemCommandExecute()
        {
            if (IsBusy)
                return;

            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, validando item...";
                    CanExecuteAllCommands();
                    ComandoExecutado = _ValidarItemCommand;
                    AvisosComando = string.Empty;
                    AntesExecutarComandoRaise(this, new EventArgs());

                    if (ComandoCancelado)
                        return;

                    var resp = string.Empty;
                    using (var conn = new Conexao())
                    {
                        Sucesso = DfeItemBll.Validar(DfeItemAlterando, conn, ref resp);
                        RespostaComando = resp;
                        //se foi validado sem erro o valida regra de negocio
                        if (Sucesso)
                        {
                            DfeItemBll.ValidarRegrasNegocio(DfeItemAlterando, conn, ref resp);
                            AvisosComando = resp;
                        }
                    }                            
                }
                catch (Exception ex)
                {
                    RespostaComando = ex.Message;
                    Sucesso = false;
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

        public ICommand InicializarItemAlterandoCommand
        {
            get
            {
                return _InicializarItemAlterandoCommand ?? (_InicializarItemAlterandoCommand = new CommandHandler(() => InicializarItemAlterandoCommandExecute()));
            }
        }
        /// <summary>
        /// Fills every null part of DfeItemAlterando with an empty object or list so the item
        /// editor can bind to it, then looks up the item's fiscal table. DadosCompra is built
        /// around the item itself here, while AlterarProduto and PresumirST build it with a null
        /// item.
        /// </summary>
        async void InicializarItemAlterandoCommandExecute()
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
                    CanExecuteAllCommands();
                    ComandoExecutado = _InicializarItemAlterandoCommand;
                    AntesExecutarComandoRaise(this, new EventArgs());

                    if (ComandoCancelado)
                        return;

                    DfeItemAlterando.Icms = DfeItemAlterando.Icms ?? new DfeItemIcms();
                    DfeItemAlterando.Ipi = DfeItemAlterando.Ipi ?? new DfeItemIpi();
                    DfeItemAlterando.Pis = DfeItemAlterando.Pis ?? new DfeItemPis();
                    DfeItemAlterando.Cofins = DfeItemAlterando.Cofins ?? new DfeItemCofins();
                    DfeItemAlterando.IcmsUfDestino = DfeItemAlterando.IcmsUfDestino ?? new DfeItemIcmsUfDest();
                    DfeItemAlterando.ImpostoDevolvido = DfeItemAlterando.ImpostoDevolvido ?? new DfeItemImpostoDevol();
                    DfeItemAlterando.Issqn = DfeItemAlterando.Issqn ?? new DfeItemIssqn();
                    DfeItemAlterando.Ii = DfeItemAlterando.Ii ?? new DfeItemIi();
                    DfeItemAlterando.PisSt = DfeItemAlterando.PisSt ?? new DfeItemPisSt();
                    DfeItemAlterando.CofinsSt = DfeItemAlterando.CofinsSt ?? new DfeItemCofinsSt();
                    DfeItemAlterando.Rastro = DfeItemAlterando.Rastro ?? new List<DfeItemRastro>();
                    DfeItemAlterando.DadosImportacao = DfeItemAlterando.DadosImportacao ?? new List<DfeItemImportacao>();
                    DfeItemAlterando.DadosExportacao = DfeItemAlterando.DadosExportacao ?? new List<DfeItemExportacao>();
                    DfeItemAlterando.DadosCombustivel = DfeItemAlterando.DadosCombustivel ?? new DfeItemCombustivel();
                    DfeItemAlterando.DadosVeiculoNovo = DfeItemAlterando.DadosVeiculoNovo ?? new DfeItemVeiculoNovo();
                    DfeItemAlterando.DadosMedicamento = DfeItemAlterando.DadosMedicamento ?? new List<DfeItemMedicamento>();
                    DfeItemAlterando.DadosArmamento = DfeItemAlterando.DadosArmamento ?? new List<DfeItemArmamento>();
                    DfeItemAlterando.DadosCompra = DfeItemAlterando.DadosCompra ?? new DfeItemCompra(DfeItemAlterando);
                    DfeItemAlterando.DadosAtendimentos = DfeItemAlterando.DadosAtendimentos ?? new List<DfeItemCompraAtendimento>();

                    using (var c = new Conexao())
                        TabelaFiscalAtual = TabelaFiscalItemBll.GetTabelaFiscalByDfeItem(DfeItemAlterando, c) ?? new TabelaFiscalItem();
                    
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

        public ICommand AlterarProdutoCommand
        {
            get
            {
                return _AlterarProdutoCommand ?? (_AlterarProdutoCommand = new CommandHandler((produto) => AlterarProdutoCommandExecute(produto)));
            }
        }
        /// <summary>
        /// Applies a chosen product to DfeItemAlterando, or clears the product when the parameter
        /// is null. In both cases the item's taxes are then recalculated with 'Produto' as the
        /// attribute.
        /// </summary>
        async void AlterarProdutoCommandExecute(object produto)
        {
            if (IsBusy)
                return;

            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, alterando produto...";
                    CanExecuteAllCommands();
                    ComandoExecutado = _AlterarProdutoCommand;
                    AntesExecutarComandoRaise(this, new EventArgs());

                    if (ComandoCancelado)
                        return;

                    if (produto == null )
                    {
                        DfeItemAlterando.Produto = new Produto();
                        TabelaFiscalAtual = new TabelaFiscalItem();
                    }
                    else
                    {
                        using (var conn = new Conexao())
                        {
                            // The product is reloaded in full by its Id, so unit, barcode, NCM,
                            // CEST and prices come from the stored record rather than from the
                            // object passed in. The codes are kept as digits only.
                            DfeItemAlterando.Produto = new ProdutoDal(conn).Carregar((produto as Produto).Id, CargaBusca.Completa);
                            DfeItemAlterando.Dfe = DfeSelecionado;
                            DfeItemAlterando.CEan = Funcoes.OnlyNumber(DfeItemAlterando.Produto.Barras, false, false);
                            DfeItemAlterando.Ncm = Funcoes.OnlyNumber(DfeItemAlterando.Produto.Ncm, false, false);
                            DfeItemAlterando.Cest = Funcoes.OnlyNumber(DfeItemAlterando.Produto.Cest, false, false);
                            DfeItemAlterando.UnidadeMedida = DfeItemAlterando.Produto.UnidadeMedida.Sigla;
                            // Both the edited copy and the selected row point to DfeSelecionado
                            // before the fiscal table lookup, which takes the edited item.
                            DfeItemSelecionado.Dfe = DfeSelecionado;

                            TabelaFiscalAtual = TabelaFiscalItemBll.GetTabelaFiscalByDfeItem(DfeItemAlterando, conn) ?? new TabelaFiscalItem();

                            // For third-party items, ValorUnitario2 holds the product's cost
                            // without invoice and ValorUnitario holds the rest of Parcial2.
                            // Example: Parcial2 of 12.00 with a cost of 2.50 gives a ValorUnitario
                            // of 9.50. Own documents price the item at the product's VendaValor.
                            if (!IsEmissaoPropria)
                            {
                                DfeItemAlterando.DadosCompra = DfeItemAlterando.DadosCompra ?? new DfeItemCompra((DfeItem)null);
                                //calcula o custo do produto para o dfeitem
                                DfeItemAlterando.DadosCompra.ValorUnitario2 = Business.ProdutoBll.CalcularCustoSemNota(DfeItemAlterando.Produto);
                                //atribui a unidade de medida do produto
                                DfeItemAlterando.DadosCompra.UnidadeMedida.Id = DfeItemAlterando.Produto.UnidadeMedida.Id;

                                //jogando o parcial2 para o valor unitário como forma de facilitar futuramente a visualização da nota e dos cálculos
                                DfeItemAlterando.ValorUnitario = DfeItemAlterando.Produto.Parcial2 - DfeItemAlterando.DadosCompra.ValorUnitario2;
                            }
                            else
                            {
                                DfeItemAlterando.ValorUnitario = DfeItemAlterando.Produto.VendaValor;
                            }
                        }                                                 
                    }
                    DfeItemBll.CalcularImpostosItem(DfeItemAlterando, "Produto", TabelaFiscalAtual);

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

        public ICommand CalculaItemAlterandoCommand
        {
            get
            {
                return _CalculaItemAlterandoCommand ?? (_CalculaItemAlterandoCommand = new CommandHandler((atributo) => CalculaItemAlterandoCommandExecute(atributo)));
            }
        }
        /// <summary>
        /// Recalculates the taxes of DfeItemAlterando for the field named by the parameter. It is
        /// ignored outside edit mode and skipped for model 999, the same model that PresumirST
        /// leaves out.
        /// </summary>
        async void CalculaItemAlterandoCommandExecute(object _atributo)
        {
            if (IsBusy || IsNotEditando)
                return;

            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, calculando...";
                    CanExecuteAllCommands();
                    ComandoExecutado = _CalculaItemAlterandoCommand;
                    AntesExecutarComandoRaise(this, new EventArgs());

                    if (ComandoCancelado)
                        return;

                    if (DfeSelecionado.Modelo != (DfeModelo)999)
                    {
                        TabelaFiscalAtual = TabelaFiscalAtual ?? new TabelaFiscalItem();
                        DfeItemBll.CalcularImpostosItem(DfeItemAlterando, _atributo.ToString(), TabelaFiscalAtual);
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

        public ICommand ExcluirCommand
        {
            get
            {
                return _ExcluirCommand ?? (_ExcluirCommand = new CommandHandler(() => ExcluirCommandExecute()));
            }
        }
        /// <summary>
        /// Deletes the selected document inside a transaction, then selects a new empty Dfe of the
        /// same emission kind, so DfeSelecionado stays non-null. Dfes is not refreshed here.
        /// </summary>
        async void ExcluirCommandExecute()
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
                    CanExecuteAllCommands();
                    ComandoExecutado = _ExcluirCommand;
                    AntesExecutarComandoRaise(this, new EventArgs());

                    if (ComandoCancelado)
                        return;
                    using (var conn = new Conexao())
                    {
                        //inicia transação
                        conn.StartTransaction();

                        DfeBll.Excluir(DfeSelecionado, conn);

                        //salva a transação
                        conn.Commit();
                    }

                    DfeSelecionado = new Dfe { EmissaoPropria = IsEmissaoPropria };
                    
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

        public ICommand ExportarDfeCommand
        {
            get
            {
                return _ExportarDfeCommand ?? (_ExportarDfeCommand = new CommandHandler((path) => ExportarDfeCommandExecute(path)));
            }
        }
        
        /// <summary>
        /// Writes the stored XML of each Dfe in Tag, which must be a List&lt;Dfe&gt;, into the
        /// folder passed as the parameter, naming each file after the key digits with '.xml'. A
        /// file with the same name is overwritten. Documents with a blank key or no stored XML get
        /// a warning line and the export goes on.
        /// </summary>
        async void ExportarDfeCommandExecute(object path)
        {
            if (IsBusy)
                return;

            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, exportando...";
                    CanExecuteAllCommands();
                    ComandoExecutado = _ExportarDfeCommand;
                    AntesExecutarComandoRaise(this, new EventArgs());

                    if (ComandoCancelado)
                        return;

                    AvisosComando = string.Empty;

                    using (var conn = new Conexao())
                    {
                        foreach (var d in (List<Dfe>)Tag)
                        {
                            if (Funcoes.IsNull(d.ChaveAcesso))
                                AvisosComando += string.Format("Chave de acesso do DFe {0} está em branco. {1}", d.Id, Environment.NewLine);
                            else
                            {
                                var xml = new DfeXmlDal(conn).Carregar(Funcoes.OnlyNumber(d.ChaveAcesso, false, false));
                                if(xml == null)
                                    AvisosComando += "Xml da chave " + Funcoes.OnlyNumber(d.ChaveAcesso, false, false) + " não localizado. " + Environment.NewLine;
                                else
                                    File.WriteAllBytes(Path.Combine(path.ToString(), Funcoes.OnlyNumber(xml.ChaveAcesso, false, false) + ".xml"), xml.XmlBytes);
                            }
                        }
                    }

                    // Trim removes the newline that ends each warning. An empty result means every
                    // file was written.
                    AvisosComando = AvisosComando.Trim();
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

        public ICommand AlterarEmpresaCommand
        {
            get
            {
                return _AlterarEmpresaCommand ?? (_AlterarEmpresaCommand = new CommandHandler(() => AlterarEmpresaCommandExecute()));
            }
        }
        /// <summary>
        /// Moves every document in DfesSelecionados to EmpresaSelecionada. Each one is saved, and
        /// the new Id is copied to the matching entry in Dfes so the result list matches without a
        /// new search. With no company chosen, or an empty selection, nothing is changed and the
        /// command still succeeds.
        /// </summary>
        async void AlterarEmpresaCommandExecute()
        {
            if (IsBusy)
                return;

            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, alterando...";
                    CanExecuteAllCommands();
                    ComandoExecutado = _AlterarEmpresaCommand;
                    AntesExecutarComandoRaise(this, new EventArgs());

                    if (ComandoCancelado)
                        return;

                    if (EmpresaSelecionada.HasValue)
                    {
                        using (var conn = new Conexao())
                        {
                            if (DfesSelecionados.Count > 0)
                            {
                                foreach (var dfe in DfesSelecionados)
                                {
                                    dfe.IdEmpresa = EmpresaSelecionada.Value;
                                    new DfeDal(conn).Salvar(dfe);
                                    Dfes.Where(x => x.Id == dfe.Id).FirstOrDefault().IdEmpresa = EmpresaSelecionada.Value;
                                }
                                conn.Commit();
                            }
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

        public ICommand ClonarDfeCommand
        {
            get
            {
                return _ClonarDfeCommand ?? (_ClonarDfeCommand = new CommandHandler(() => ClonarDfeCommandExecute()));
            }
        }
        /// <summary>
        /// Builds an unsaved copy of the stored document for editing. The full record is reloaded;
        /// then identity, numbering, dates, status and issuance data are reset, and every child
        /// object's back-reference is pointed at the clone.
        /// </summary>
        async void ClonarDfeCommandExecute()
        {
            if (IsBusy)
                return;

            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, clonando...";
                    CanExecuteAllCommands();
                    ComandoExecutado = _ClonarDfeCommand;
                    AntesExecutarComandoRaise(this, new EventArgs());

                    if (ComandoCancelado)
                        return;

                    // A selection with Id 0 is rejected because the clone is read from the
                    // database using that Id.
                    if (DfeSelecionado == null || DfeSelecionado.Id == 0)
                        throw new ArgumentException("Carregue um DFe para clonar");

                    Dfe clone;
                    using (var conn = new Conexao())
                        clone = new DfeDal(conn).Carregar(DfeSelecionado.Id, CargaBusca.Completa);

                    //joga o id pra 0
                    clone.Id = 0;
                    //joga o numero pra 0
                    clone.Numero = 0;
                    clone.Serie = 0;
                    clone.DataHoraEmissao = DateTime.Now;
                    clone.DataHoraOperacao = DateTime.Now;

                    //caso emissão própria e for nfe, empresa é sempre a 1
                    if (clone.EmissaoPropria && clone.Modelo == DfeModelo.NFe)
                        clone.IdEmpresa = 1;

                    //joga o status pra pendente
                    clone.Status = DfeStatus.Pendente;
                    clone.ChaveAcesso = null;
                    clone.ProtocoloEmissao = null;
                    clone.MsgEmissaoCodigo = null;
                    clone.MsgEmissaoMensagem = null;
                    clone.ChaveAcessoCancelamento = null;
                    clone.DataHoraContingencia = null;
                    clone.JustificativaContingencia = null;
                    clone.NumeroSessao = null;

                    //joga todos os dados referente a entrada estoque para nulo
                    clone.EntradaEstoque = null;
                    // The stock entry, invoices, item stock movements and fulfilments are cleared
                    // or emptied, so the clone carries none of the original's stock or billing
                    // records.
                    clone.Faturas = new List<Fatura>();

                    //referencia novamente o dfe nos objetos filhos
                    if (clone.EnderecoEntrega != null)
                        clone.EnderecoEntrega.Dfe = clone;

                    if (clone.EnderecoRetirada != null)
                        clone.EnderecoRetirada.Dfe = clone;

                    if (clone.DadosCompra != null)
                        clone.DadosCompra.Dfe = clone;

                    if (clone.DadosExportacao != null)
                        clone.DadosExportacao.Dfe = clone;

                    if (clone.DadosTransporte != null)
                        clone.DadosTransporte.Dfe = clone;

                    if (clone.DadosCobranca != null)
                        clone.DadosCobranca.Dfe = clone;

                    if (clone.DadosPagamento != null)
                        clone.DadosPagamento.Dfe = clone;

                    if (clone.DadosCana != null)
                        clone.DadosCana.Dfe = clone;

                    if (clone.Totais != null)
                        clone.Totais.Dfe = clone;

                    //pra cada item do dfe
                    if (clone.Itens != null)
                    {
                        foreach (var item in clone.Itens)
                        {
                            // The item gets Id 0 and a back-reference to the clone. The single tax
                            // and detail parts below keep their own Ids and only receive the item
                            // back-reference.
                            item.Id = 0;
                            item.Dfe = clone;

                            if (item.Icms != null)
                                item.Icms.DfeItem = item;

                            if (item.Ipi != null)
                                item.Ipi.DfeItem = item;

                            if (item.Pis != null)
                                item.Pis.DfeItem = item;

                            if (item.Cofins != null)
                                item.Cofins.DfeItem = item;

                            if (item.IcmsUfDestino != null)
                                item.IcmsUfDestino.DfeItem = item;

                            if (item.ImpostoDevolvido != null)
                                item.ImpostoDevolvido.DfeItem = item;

                            if (item.Issqn != null)
                                item.Issqn.DfeItem = item;

                            if (item.Ii != null)
                                item.Ii.DfeItem = item;

                            if (item.PisSt != null)
                                item.PisSt.DfeItem = item;

                            if (item.CofinsSt != null)
                                item.CofinsSt.DfeItem = item;

                            if (item.Rastro != null)
                                item.Rastro.ForEach(i => { i.DfeItem = item; });

                            if (item.DadosImportacao != null)
                                item.DadosImportacao.ForEach(i => { i.DfeItem = item; });

                            if (item.DadosExportacao != null)
                                item.DadosExportacao.ForEach(i => { i.DfeItem = item; });

                            if (item.DadosCombustivel != null)
                                item.DadosCombustivel.DfeItem = item;

                            if (item.DadosVeiculoNovo != null)
                                item.DadosVeiculoNovo.DfeItem = item;

                            // Medication and DadosArmamento entries, by contrast, get Id 0 as well
                            // as the back-reference.
                            foreach (var med in item.DadosMedicamento)
                            {
                                med.Id = 0;
                                med.DfeItem = item;
                            }

                            foreach (var arm in item.DadosArmamento)
                            {
                                arm.Id = 0;
                                arm.DfeItem = item;
                            }

                            if (item.DadosCompra != null)
                                item.DadosCompra.DfeItem = item;

                            // The copied items have neither stock movements nor fulfilments.
                            item.Estoques = null;

                            item.DadosAtendimentos = new List<DfeItemCompraAtendimento>();
                        }
                    }

                    //pra cada item do docto referenciado
                    if (clone.DocumentosReferenciados != null)
                    {
                        foreach (var docref in clone.DocumentosReferenciados)
                        {
                            // Referenced documents become new entries: Id 0 and pointing to the
                            // clone.
                            docref.Id = 0;
                            docref.Dfe = clone;
                        }
                    }

                    //zera os eventos
                    clone.Eventos = null;

                    // The clone replaces the selection and edit mode begins. This command stores
                    // nothing.
                    DfeSelecionado = clone;
                    IsEditando = true;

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

        public ICommand PresumirImpostosCommand
        {
            get
            {
                return _PresumirImpostosCommand ?? (_PresumirImpostosCommand = new CommandHandler(() => PresumirImpostosCommandExecute()));
            }
        }
        /// <summary>
        /// Runs the ST/IPI estimate on demand. Only for a document that is not yet stored (Id 0)
        /// does it also overwrite each item's IcmsDestacado and the document total.
        /// </summary>
        async void PresumirImpostosCommandExecute()
        {
            if (IsBusy)
                return;

            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, calculando impostos...";
                    CanExecuteAllCommands();
                    ComandoExecutado = _PresumirImpostosCommand;
                    AntesExecutarComandoRaise(this, new EventArgs());

                    if (ComandoCancelado)
                        return;

                    PresumirST(DfeSelecionado.Id == 0);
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
        /// Estimates ST and IPI for third-party documents from each product's cost rates: quantity
        /// times unit value times rate / 100, rounded to 2 places. Example: 10 units at 5.00 with
        /// 18% ST and 5% IPI give 9.00 and 2.50. The sums go to STPresumida and IPIPresumido.
        /// </summary>
        private void PresumirST(bool calcularstitens = false)
        {
            // não calcula para emissão própria nem para entrada de romaneio (modelo 999)
            if (IsEmissaoPropria || DfeSelecionado?.Modelo == (DfeModelo)999)
                return;

            decimal valorst = 0, valoripi = 0;
            foreach (var item in DfeSelecionado.Itens)
            {
                var st = item.Produto.CustoIcmsStAliquota / 100;
                var ipi = item.Produto.CustoIpiAliquota / 100;

                var vlrItemST = Funcoes.Arredondar(st * (item.Quantidade * item.ValorUnitario), 2);
                var vlrItemIPI = Funcoes.Arredondar(ipi * (item.Quantidade * item.ValorUnitario), 2);

                // With calcularstitens set, IcmsDestacado becomes the ST value only for products
                // with IsStDiferenciado and 0 for all others, and Totais.IcmsDestacado is reset to
                // their sum. The presumed totals still include every item.
                if (calcularstitens)
                {
                    item.DadosCompra = item.DadosCompra ?? new DfeItemCompra((DfeItem)null);
                    item.DadosCompra.IcmsDestacado = item.Produto.IsStDiferenciado ? vlrItemST : 0;
                }

                valorst += vlrItemST;
                valoripi += vlrItemIPI;
            }

            if (calcularstitens)
                DfeSelecionado.Totais.IcmsDestacado = DfeSelecionado.Itens.Sum(item => item.DadosCompra.IcmsDestacado);

            STPresumida = valorst;
            IPIPresumido = valoripi;
            CanExecuteAllCommands();
        }
        #endregion
    }
}
