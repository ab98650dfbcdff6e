/*
 * Loads, edits and saves a RomaneioEntrega with its items, and moves it through the statuses
 * Programado, Fechado, Faturado, EmTransito and Finalizado; a Fechado romaneio can also be sent
 * back to Programado. Each user action is an ICommand whose async void handler checks IsBusy, runs
 * its work through Task.Run, raises the base class's before and after events and writes any
 * exception message to RespostaComando. Access rights are read from Sessao once in the
 * constructor, and the Permite* properties combine them with IsBusy, IsEditando and the selected
 * romaneio's status. Status changes reload the romaneio inside a transaction, check the stored
 * status, then write the new one. GerarProxysDfeCommand fills RomaneioVendasDfe, which
 * GerarDfesCommand later splits into batches and passes to RomaneioEntregaBll.GerarDfesVenda.
 */
using Lorlaren.Business;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.DFe;
using Lorlaren.Sped;
using Lorlaren.Tools;
using Lorlaren.UI.ViewModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Lorlaren.UI.ViewModel
{
    public partial class RomaneioEntrega_ViewModel: Base_ViewModel
    {
        /// <summary>
        /// Access flags set once in the constructor from Sessao.Current.PermiteAcesso. Each flag's
        /// private setter also raises the Permite* property that reads it, so bound controls
        /// refresh if a flag changes.
        /// </summary>
        private bool nivelCadastrar;
        private bool nivelAlterar;
        private bool nivelVisualizar;
        private bool nivelExcluir;
        private bool nivelFecharCarga;
        private bool nivelFaturar;
        private bool nivelFinalizar;
        private bool nivelEstornar;
        private bool nivelOcorrenciaCadastrar;
        private bool nivelDfeCadastrar;
        private bool nivelImprimir;
        /// <summary>
        /// True while the selected romaneio is being edited. AdicionarItens, RemoverItem, Salvar
        /// and RemoverCliente return at once while it is false, and every status-changing Permite*
        /// flag is false while it is true.
        /// </summary>
        private bool isEditando;
        /// <summary>
        /// Filter defaults: the company starts as the session's company and the Previsao range runs
        /// from today to seven days ahead. The other filters start null.
        /// </summary>
        private int? filtroEmpresa = Sessao.Current.Acesso.Empresa.Id;
        private RomaneioStatus? filtroStatus;
        private DateTime? filtroPrevisaoI = DateTime.Today;
        private DateTime? filtroPrevisaoF = DateTime.Today.AddDays(7);
        private Pessoa filtroPessoa;
        private DateTime? filtroFinaliacaoI;
        private DateTime? filtroFinaliacaoF;
        private Produto filtroProduto;
        private List<RomaneioEntrega> romaneios;
        private RomaneioEntrega romaneioSelecionado;
        private RomaneioEntregaItem romaneioItemSelecionado;
        private RomaneioEntregaItem vendaItemRomaneioSelecionado;
        /// <summary>
        /// Per-client views of the selected romaneio, rebuilt by GerarProxys: the distinct clients
        /// found on its items, the client currently shown, and that client's items.
        /// </summary>
        private List<Pessoa> pessoasRomaneioProxy;
        private List<RomaneioEntregaItem> romaneioItensPessoaProxy;
        private Pessoa pessoaRomaneioAtualProxy;
        /// <summary>
        /// Sales behind the selected romaneio's items, one entry per sale Id, each fully reloaded
        /// by CarregarItensCommand.
        /// </summary>
        private List<Venda> romaneioVendas;
        private Venda romaneioVendaSelecionada;
        /// <summary>
        /// Sales offered for DFe generation, filled by GerarProxysDfeCommand. IsDestacadoProxy on
        /// each sale marks it as chosen, and GerarDfesCommand only works with the chosen ones.
        /// </summary>
        private List<Venda> romaneioVendasDfe;
        private Venda romaneioVendasDfeSelecionada;
        /// <summary>
        /// Starts as a new Empresa rather than null. GerarDfesCommand still refuses to run unless
        /// its Id is above zero, so the user must pick one from EmpresasDfe.
        /// </summary>
        private Empresa empresaDfeSelecionada = new Empresa();
        private List<Empresa> empresasDfe = new List<Empresa>();
        private decimal totalProgramadoSelecionado;
        private decimal totalNaoProgramadoSelecionado;
        private bool selecionarTodosVendaItemDfe;
        /// <summary>
        /// Backing fields for the commands. Each public ...Command getter creates its
        /// CommandHandler on the first read and returns the same instance after that.
        /// </summary>
        private ICommand inicializarCommand;
        private ICommand pesquisarCommand;
        private ICommand carregarCommand;
        private ICommand carregarItensCommand;
        private ICommand _AdicionarItensCommand;
        private ICommand _RemoverItemCommand;
        private ICommand _SalvarCommand;
        private ICommand _ExcluirCommand;
        private ICommand _FecharRomaneioCommand;
        private ICommand _FaturarRomaneioCommand;
        private ICommand _EmTransitoRomaneioCommand;
        private ICommand _FinalizarRomaneioCommand;
        private ICommand _ReabrirRomaneioCommand;
        private ICommand _GerarDfesCommand;
        private ICommand _OcorrenciaCommand;
        private ICommand _RemoverClienteCommand;
        private ICommand _GerarProxysDfeCommand;
        private ICommand _FinalizarDfesRomaneioCommand;

        /// <summary>
        /// Like every setter here, it returns early when the value is unchanged, so notifications
        /// fire only on a real change.
        /// </summary>
        private bool NivelCadastrar { get => nivelCadastrar; set { if (nivelCadastrar == value) { return; } nivelCadastrar = value; Lorlaren_NotifyPropertyChanged(nameof(PermiteCadastrar)); Lorlaren_NotifyPropertyChanged(nameof(NivelCadastrar)); } }
        /// <summary>
        /// Also raises PermiteVisualizar, because PermiteVisualizar is defined as the negation of
        /// PermiteAlterar plus its own checks.
        /// </summary>
        private bool NivelAlterar { get => nivelAlterar; set { if (nivelAlterar == value) { return; } nivelAlterar = value; Lorlaren_NotifyPropertyChanged(nameof(PermiteAlterar)); Lorlaren_NotifyPropertyChanged(nameof(PermiteVisualizar)); Lorlaren_NotifyPropertyChanged(nameof(NivelAlterar)); } }
        private bool NivelVisualizar { get => nivelVisualizar; set { if (nivelVisualizar == value) { return; } nivelVisualizar = value; Lorlaren_NotifyPropertyChanged(nameof(PermiteVisualizar)); Lorlaren_NotifyPropertyChanged(nameof(NivelVisualizar)); } }
        private bool NivelExcluir { get => nivelExcluir; set { if (nivelExcluir == value) { return; } nivelExcluir = value; Lorlaren_NotifyPropertyChanged(nameof(PermiteExcluir)); Lorlaren_NotifyPropertyChanged(nameof(NivelExcluir)); } }
        private bool NivelFecharCarga { get => nivelFecharCarga; set { if (nivelFecharCarga == value) { return; } nivelFecharCarga = value; Lorlaren_NotifyPropertyChanged(nameof(PermiteFecharCarga)); Lorlaren_NotifyPropertyChanged(nameof(NivelFecharCarga)); } }
        /// <summary>
        /// Also raises PermiteEmTransito, because the move to EmTransito is gated by the same
        /// Faturar right.
        /// </summary>
        private bool NivelFaturar { get => nivelFaturar; set { if (nivelFaturar == value) { return; } nivelFaturar = value; Lorlaren_NotifyPropertyChanged(nameof(PermiteFaturar)); Lorlaren_NotifyPropertyChanged(nameof(PermiteEmTransito)); Lorlaren_NotifyPropertyChanged(nameof(NivelFaturar)); } }
        private bool NivelFinalizar { get => nivelFinalizar; set { if (nivelFinalizar == value) { return; } nivelFinalizar = value; Lorlaren_NotifyPropertyChanged(nameof(PermiteFinalizar)); Lorlaren_NotifyPropertyChanged(nameof(NivelFinalizar)); } }
        private bool NivelEstornar { get => nivelEstornar; set { if (nivelEstornar == value) { return; } nivelEstornar = value; Lorlaren_NotifyPropertyChanged(nameof(PermiteEstornar)); Lorlaren_NotifyPropertyChanged(nameof(NivelEstornar)); } }
        private bool NivelOcorrenciaCadastrar { get => nivelOcorrenciaCadastrar; set { if (nivelOcorrenciaCadastrar == value) { return; } nivelOcorrenciaCadastrar = value; Lorlaren_NotifyPropertyChanged(nameof(PermiteOcorrencia)); Lorlaren_NotifyPropertyChanged(nameof(NivelOcorrenciaCadastrar)); } }
        private bool NivelDfeCadastrar { get => nivelDfeCadastrar; set { if (nivelDfeCadastrar == value) { return; } nivelDfeCadastrar = value; Lorlaren_NotifyPropertyChanged(nameof(PermiteDfe)); Lorlaren_NotifyPropertyChanged(nameof(NivelDfeCadastrar)); } }
        private bool NivelImprimir { get => nivelImprimir; set { if (nivelImprimir == value) { return; } nivelImprimir = value; Lorlaren_NotifyPropertyChanged(nameof(PermiteImprimir)); Lorlaren_NotifyPropertyChanged(nameof(NivelImprimir)); } }
        /// <summary>
        /// Raises every Permite* that reads IsNotEditando, plus PermiteSalvar, so buttons for
        /// status changes and for saving swap state together when editing starts or stops.
        /// </summary>
        public bool IsEditando { get => isEditando; set { if (isEditando == value) { return; } isEditando = value; Lorlaren_NotifyPropertyChanged(nameof(IsNotEditando)); Lorlaren_NotifyPropertyChanged(nameof(PermiteEstornar)); Lorlaren_NotifyPropertyChanged(nameof(PermiteFecharCarga)); Lorlaren_NotifyPropertyChanged(nameof(PermiteFaturar)); Lorlaren_NotifyPropertyChanged(nameof(PermiteEmTransito)); Lorlaren_NotifyPropertyChanged(nameof(PermiteFinalizar)); Lorlaren_NotifyPropertyChanged(nameof(PermiteOcorrencia)); Lorlaren_NotifyPropertyChanged(nameof(PermiteDfe)); Lorlaren_NotifyPropertyChanged(nameof(PermiteSalvar)); Lorlaren_NotifyPropertyChanged(nameof(IsEditando)); } }
        /// <summary>
        /// Inverse of IsEditando, used by the command guards and the status flags.
        /// </summary>
        public bool IsNotEditando => !IsEditando;
        /// <summary>
        /// Permite* values are computed on every read and never stored. Bindings see new values
        /// only through the notifications raised by the setters and by CanExecuteAllCommands. The
        /// `? true : false` tail returns the condition unchanged.
        /// </summary>
        public bool PermiteCadastrar => NivelCadastrar && IsNotBusy ? true : false;
        /// <summary>
        /// Editing is offered only while the selected romaneio is Programado. For example, with the
        /// Alterar right, a Programado romaneio gives true and a Fechado one gives false.
        /// </summary>
        public bool PermiteAlterar => NivelAlterar && IsNotBusy && RomaneioSelecionado != null && RomaneioSelecionado.Status == RomaneioStatus.Programado ? true : false;
        /// <summary>
        /// Mutually exclusive with PermiteAlterar. A Fechado romaneio with Id 12 and the Visualizar
        /// right gives true, while a Programado one that the user may alter gives false. An unsaved
        /// romaneio (Id 0 or null) gives false.
        /// </summary>
        public bool PermiteVisualizar => !PermiteAlterar && NivelVisualizar && IsNotBusy && RomaneioSelecionado?.Id > 0 ? true : false;
        /// <summary>
        /// Reads neither the selection nor its status. ExcluirCommand itself checks neither
        /// NivelExcluir nor the status, so this flag is the only gate shown.
        /// </summary>
        public bool PermiteExcluir => NivelExcluir && IsNotBusy ? true : false;
        public bool PermiteSalvar => IsEditando && IsNotBusy ? true : false;
        /// <summary>
        /// The &amp;&amp; chain is the ternary's condition: if any part fails the result is false,
        /// otherwise the status test decides. Estornar needs Fechado. The same status is checked
        /// again against the database when the command runs.
        /// </summary>
        public bool PermiteEstornar => IsNotBusy && IsNotEditando && NivelEstornar && RomaneioSelecionado?.Id > 0 ? RomaneioSelecionado.Status == RomaneioStatus.Fechado : false;
        /// <summary>
        /// Closing the load is offered only for a saved Programado romaneio outside editing.
        /// </summary>
        public bool PermiteFecharCarga => IsNotBusy && IsNotEditando && NivelFecharCarga && RomaneioSelecionado?.Id > 0 ? RomaneioSelecionado.Status == RomaneioStatus.Programado : false;
        /// <summary>
        /// Faturar needs Fechado, matching the stored-status check in
        /// FaturarRomaneioCommandExecute.
        /// </summary>
        public bool PermiteFaturar => IsNotBusy && IsNotEditando && NivelFaturar && RomaneioSelecionado?.Id > 0 ? RomaneioSelecionado.Status == RomaneioStatus.Fechado : false;
        /// <summary>
        /// Uses NivelFaturar rather than a separate right. It needs Faturado, matching
        /// EmTransitoRomaneioCommandExecute.
        /// </summary>
        public bool PermiteEmTransito => IsNotBusy && IsNotEditando && NivelFaturar && RomaneioSelecionado?.Id > 0 ? RomaneioSelecionado.Status == RomaneioStatus.Faturado : false;
        /// <summary>
        /// Finalizar needs EmTransito. The command also requires IsDfesGerados, which this flag
        /// does not read.
        /// </summary>
        public bool PermiteFinalizar => IsNotBusy && IsNotEditando && NivelFinalizar && RomaneioSelecionado?.Id > 0 ? RomaneioSelecionado.Status == RomaneioStatus.EmTransito : false;
        /// <summary>
        /// Needs a saved romaneio in Faturado or EmTransito and a saved item selected in
        /// RomaneioItemSelecionado, since OcorrenciaCommand builds the occurrence from that item.
        /// </summary>
        public bool PermiteOcorrencia => IsNotBusy && IsNotEditando && NivelOcorrenciaCadastrar && RomaneioSelecionado?.Id > 0 && new RomaneioStatus[] { RomaneioStatus.Faturado, RomaneioStatus.EmTransito }.Contains(RomaneioSelecionado.Status) ? RomaneioItemSelecionado?.Id > 0 : false;
        /// <summary>
        /// Same statuses as PermiteOcorrencia, but true only while the romaneio's DFes are not yet
        /// generated. GerarDfesCommand rechecks both against the database.
        /// </summary>
        public bool PermiteDfe => IsNotBusy && IsNotEditando && NivelDfeCadastrar && RomaneioSelecionado?.Id > 0 && new RomaneioStatus[] { RomaneioStatus.Faturado, RomaneioStatus.EmTransito }.Contains(RomaneioSelecionado.Status) ? !RomaneioSelecionado.IsDfesGerados : false;
        public bool PermiteImprimir => NivelImprimir && IsNotBusy ? true : false;
        public int? FiltroEmpresa { get => filtroEmpresa ; set { if (filtroEmpresa == value) { return; } filtroEmpresa = value; Lorlaren_NotifyPropertyChanged(nameof(FiltroEmpresa)); } }
        public RomaneioStatus? FiltroStatus { get => filtroStatus ; set { if (filtroStatus == value) { return; } filtroStatus = value; Lorlaren_NotifyPropertyChanged(nameof(FiltroStatus)); } }
        public DateTime? FiltroPrevisaoI { get => filtroPrevisaoI ; set { if (filtroPrevisaoI == value) { return; } filtroPrevisaoI = value; Lorlaren_NotifyPropertyChanged(nameof(FiltroPrevisaoI)); } }
        public DateTime? FiltroPrevisaoF { get => filtroPrevisaoF ; set { if (filtroPrevisaoF == value) { return; } filtroPrevisaoF = value; Lorlaren_NotifyPropertyChanged(nameof(FiltroPrevisaoF)); } }
        /// <summary>
        /// Reference-typed filters compare with object.Equals, so assigning an instance that Equals
        /// the current one raises no notification.
        /// </summary>
        public Pessoa FiltroPessoa { get => filtroPessoa ; set { if (Equals(filtroPessoa, value)) { return; } filtroPessoa = value; Lorlaren_NotifyPropertyChanged(nameof(FiltroPessoa)); } }
        public DateTime? FiltroFinaliacaoI { get => filtroFinaliacaoI ; set { if (filtroFinaliacaoI == value) { return; } filtroFinaliacaoI = value; Lorlaren_NotifyPropertyChanged(nameof(FiltroFinaliacaoI)); } }
        public DateTime? FiltroFinaliacaoF { get => filtroFinaliacaoF ; set { if (filtroFinaliacaoF == value) { return; } filtroFinaliacaoF = value; Lorlaren_NotifyPropertyChanged(nameof(FiltroFinaliacaoF)); } }
        public Produto FiltroProduto { get => filtroProduto ; set { if (Equals(filtroProduto, value)) { return; } filtroProduto = value; Lorlaren_NotifyPropertyChanged(nameof(FiltroProduto)); } }
        public List<RomaneioEntrega> Romaneios { get => romaneios ; set { if (Equals(romaneios, value)) { return; } romaneios = value; Lorlaren_NotifyPropertyChanged(nameof(Romaneios)); } }
        /// <summary>
        /// Raises every flag that reads the selection or its status. PermiteSalvar, PermiteExcluir,
        /// PermiteCadastrar and PermiteImprimir are left out because they do not read the
        /// selection.
        /// </summary>
        public RomaneioEntrega RomaneioSelecionado { get => romaneioSelecionado ; set { if (Equals(romaneioSelecionado, value)) { return; } romaneioSelecionado = value; Lorlaren_NotifyPropertyChanged(nameof(PermiteAlterar)); Lorlaren_NotifyPropertyChanged(nameof(PermiteVisualizar)); Lorlaren_NotifyPropertyChanged(nameof(PermiteEstornar)); Lorlaren_NotifyPropertyChanged(nameof(PermiteFecharCarga)); Lorlaren_NotifyPropertyChanged(nameof(PermiteFaturar)); Lorlaren_NotifyPropertyChanged(nameof(PermiteEmTransito)); Lorlaren_NotifyPropertyChanged(nameof(PermiteFinalizar)); Lorlaren_NotifyPropertyChanged(nameof(PermiteOcorrencia)); Lorlaren_NotifyPropertyChanged(nameof(PermiteDfe)); Lorlaren_NotifyPropertyChanged(nameof(RomaneioSelecionado)); } }
        /// <summary>
        /// Only PermiteOcorrencia depends on the selected item, so it is the only flag raised
        /// besides the property itself.
        /// </summary>
        public RomaneioEntregaItem RomaneioItemSelecionado { get => romaneioItemSelecionado ; set { if (Equals(romaneioItemSelecionado, value)) { return; } romaneioItemSelecionado = value; Lorlaren_NotifyPropertyChanged(nameof(PermiteOcorrencia)); Lorlaren_NotifyPropertyChanged(nameof(RomaneioItemSelecionado)); } }
        public RomaneioEntregaItem VendaItemRomaneioSelecionado { get => vendaItemRomaneioSelecionado ; set { if (Equals(vendaItemRomaneioSelecionado, value)) { return; } vendaItemRomaneioSelecionado = value; Lorlaren_NotifyPropertyChanged(nameof(VendaItemRomaneioSelecionado)); } }
        /// <summary>
        /// The setter is private: GerarProxys replaces the list, and RemoverClienteCommand only
        /// removes from it in place.
        /// </summary>
        public List<Pessoa> PessoasRomaneioProxy { get => pessoasRomaneioProxy ; private set { if (Equals(pessoasRomaneioProxy, value)) { return; } pessoasRomaneioProxy = value; Lorlaren_NotifyPropertyChanged(nameof(PessoasRomaneioProxy)); } }
        public List<RomaneioEntregaItem> RomaneioItensPessoaProxy { get => romaneioItensPessoaProxy ; set { if (Equals(romaneioItensPessoaProxy, value)) { return; } romaneioItensPessoaProxy = value; Lorlaren_NotifyPropertyChanged(nameof(RomaneioItensPessoaProxy)); } }
        /// <summary>
        /// Private store behind PessoaRomaneioAtualProxy. It raises the public name so bindings to
        /// the public property refresh when GerarProxys or the public setter writes here.
        /// </summary>
        private Pessoa _PessoaRomaneioAtualProxy { get => pessoaRomaneioAtualProxy ; set { if (Equals(pessoaRomaneioAtualProxy, value)) { return; } pessoaRomaneioAtualProxy = value; Lorlaren_NotifyPropertyChanged(nameof(PessoaRomaneioAtualProxy)); Lorlaren_NotifyPropertyChanged(nameof(_PessoaRomaneioAtualProxy)); } }
        /// <summary>
        /// A null value falls back to the first client in PessoasRomaneioProxy, then the item list
        /// is rebuilt for that client's Id. With clients [3, 5], assigning null selects 3 and keeps
        /// only items whose sale's client Id is 3. The early return compares with the current value
        /// first, so assigning null while the current value is null changes nothing.
        /// RomaneioSelecionado must be set before this setter runs.
        /// </summary>
        public Pessoa PessoaRomaneioAtualProxy { get => _PessoaRomaneioAtualProxy; set { if (Equals(PessoaRomaneioAtualProxy, value)) { return; } _PessoaRomaneioAtualProxy = value ?? PessoasRomaneioProxy.FirstOrDefault(); RomaneioItensPessoaProxy = RomaneioSelecionado.Itens.Where(ri => ri.VendaItem.Venda.Cliente.Id == _PessoaRomaneioAtualProxy?.Id).ToList(); Lorlaren_NotifyPropertyChanged(nameof(PessoaRomaneioAtualProxy)); } }
        public List<Venda> RomaneioVendas { get => romaneioVendas ; set { if (Equals(romaneioVendas, value)) { return; } romaneioVendas = value; Lorlaren_NotifyPropertyChanged(nameof(RomaneioVendas)); } }
        public Venda RomaneioVendaSelecionada { get => romaneioVendaSelecionada ; set { if (Equals(romaneioVendaSelecionada, value)) { return; } romaneioVendaSelecionada = value; Lorlaren_NotifyPropertyChanged(nameof(RomaneioVendaSelecionada)); } }
        public List<Venda> RomaneioVendasDfe { get => romaneioVendasDfe ; set { if (Equals(romaneioVendasDfe, value)) { return; } romaneioVendasDfe = value; Lorlaren_NotifyPropertyChanged(nameof(RomaneioVendasDfe)); } }
        public Venda RomaneioVendasDfeSelecionada { get => romaneioVendasDfeSelecionada ; set { if (Equals(romaneioVendasDfeSelecionada, value)) { return; } romaneioVendasDfeSelecionada = value; Lorlaren_NotifyPropertyChanged(nameof(RomaneioVendasDfeSelecionada)); } }
        public Empresa EmpresaDfeSelecionada { get => empresaDfeSelecionada ; set { if (Equals(empresaDfeSelecionada, value)) { return; } empresaDfeSelecionada = value; Lorlaren_NotifyPropertyChanged(nameof(EmpresaDfeSelecionada)); } }
        public List<Empresa> EmpresasDfe { get => empresasDfe ; set { if (Equals(empresasDfe, value)) { return; } empresasDfe = value; Lorlaren_NotifyPropertyChanged(nameof(EmpresasDfe)); } }
        /// <summary>
        /// Every active company, unfiltered, as loaded by the constructor.
        /// </summary>
        public List<Empresa> Empresas { get { return _Empresas; } set { if (Object.Equals(_Empresas, value)) { return; } _Empresas = value; Lorlaren_NotifyPropertyChanged(nameof(Empresas)); } }
        private List<Empresa> _Empresas;
        public decimal TotalProgramadoSelecionado { get => totalProgramadoSelecionado ; set { if (totalProgramadoSelecionado == value) { return; } totalProgramadoSelecionado = value; Lorlaren_NotifyPropertyChanged(nameof(TotalProgramadoSelecionado)); } }
        public decimal TotalNaoProgramadoSelecionado { get => totalNaoProgramadoSelecionado ; set { if (totalNaoProgramadoSelecionado == value) { return; } totalNaoProgramadoSelecionado = value; Lorlaren_NotifyPropertyChanged(nameof(TotalNaoProgramadoSelecionado)); } }
        private bool _SelecionarTodosVendaItemDfe { get => selecionarTodosVendaItemDfe; set { if (selecionarTodosVendaItemDfe == value) { return; } selecionarTodosVendaItemDfe = value; Lorlaren_NotifyPropertyChanged(nameof(_SelecionarTodosVendaItemDfe)); } }

        /// <summary>
        /// Reads each access right from the session, then opens a database connection to load the
        /// active companies for both company lists.
        /// </summary>
        public RomaneioEntrega_ViewModel()
        {
            // These assignments go through the private setters, so the matching Permite*
            // notifications are raised during construction.
            NivelCadastrar = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivRomaneioEntregaCadastrar);
            NivelAlterar = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivRomaneioEntregaAlterar);
            NivelExcluir = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivRomaneioEntregaExcluir);
            NivelVisualizar = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivRomaneioEntregaVizualizar);
            NivelFecharCarga = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivRomaneioEntregaFecharCarga);
            NivelFaturar = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivRomaneioEntregaFaturar);
            NivelFinalizar = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivRomaneioEntregaFinalizar);
            NivelEstornar = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivRomaneioEntregaEstornar);
            NivelDfeCadastrar = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivDfeSaidaCadastrar);
            NivelOcorrenciaCadastrar = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivOcorrenciaCadastrar);
            NivelImprimir = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivRomaneioEntregaImprimir);

            using (Conexao cnx = new Conexao())
            {
                Empresas = new EmpresaDal(cnx).Listar(AtivoInativo.Ativo, CargaBusca.Simples);
                // EmpresasDfe gets its own Listar call and is then narrowed with RemoveAll. Only
                // companies for which Id.IsIn(1, 100) holds stay on the list from which
                // GerarDfesCommand's company is chosen.
                EmpresasDfe = new EmpresaDal(cnx).Listar(AtivoInativo.Ativo, CargaBusca.Simples);
                EmpresasDfe.RemoveAll(x => !x.Id.IsIn(1, 100));
            }
        }

        /// <summary>
        /// Raises PropertyChanged for every Permite* flag and for the per-romaneio lists. Each
        /// command calls it at start and in finally, so buttons reflect IsBusy while work runs and
        /// the final state afterwards.
        /// </summary>
        protected void CanExecuteAllCommands()
        {
            Lorlaren_NotifyPropertyChanged("PermiteCadastrar");
            Lorlaren_NotifyPropertyChanged("PermiteAlterar");
            Lorlaren_NotifyPropertyChanged("PermiteVisualizar");
            Lorlaren_NotifyPropertyChanged("PermiteExcluir");
            Lorlaren_NotifyPropertyChanged("PermiteSalvar");
            Lorlaren_NotifyPropertyChanged("PermiteEstornar");
            Lorlaren_NotifyPropertyChanged("PermiteFecharCarga");
            Lorlaren_NotifyPropertyChanged("PermiteFaturar");
            Lorlaren_NotifyPropertyChanged("PermiteEmTransito");
            Lorlaren_NotifyPropertyChanged("PermiteFinalizar");
            Lorlaren_NotifyPropertyChanged("PermiteOcorrencia");
            Lorlaren_NotifyPropertyChanged("PermiteDfe");
            // Raised under the dotted path as its name. RomaneioSelecionado itself is not raised
            // here.
            Lorlaren_NotifyPropertyChanged("RomaneioSelecionado.Itens");
            Lorlaren_NotifyPropertyChanged("RomaneioVendas");
            Lorlaren_NotifyPropertyChanged("RomaneioVendasDfe");
            Lorlaren_NotifyPropertyChanged("PessoasRomaneioProxy");
            Lorlaren_NotifyPropertyChanged("RomaneioItensPessoaProxy");
            Lorlaren_NotifyPropertyChanged("PessoaRomaneioAtualProxy");
            Lorlaren_NotifyPropertyChanged("PermiteImprimir");
        }

        /// <summary>
        /// Rebuilds the per-client views from RomaneioSelecionado.Itens and reloads each client's
        /// phones and addresses. It keeps the client that was shown before when that client still
        /// has items. Called after loading, adding or removing items. It needs RomaneioSelecionado
        /// with each item's VendaItem.Venda.Cliente filled.
        /// </summary>
        private void GerarProxys()
        {
            // Saved before the list is replaced, because the rebuild creates new Pessoa references
            // that may not Equal the old selection.
            long? clienteAtual = PessoaRomaneioAtualProxy?.Id;

            PessoasRomaneioProxy = new List<Pessoa>();

            // Ordering by client Id fixes the order of the client list. Items for clients 5, 3, 5
            // give the list [3, 5].
            foreach (RomaneioEntregaItem item in RomaneioSelecionado.Itens.OrderBy(i => i.VendaItem.Venda.Cliente.Id).ToList())
            {
                // Adds each client Id once, using the Pessoa object from the first item found for
                // that client.
                if (!PessoasRomaneioProxy.Exists(v => v.Id == item.VendaItem.Venda.Cliente.Id))
                {
                    PessoasRomaneioProxy.Add(item.VendaItem.Venda.Cliente);
                }
            }

            // One connection serves all clients, with two queries per client: phones and
            // addresses.
            using (Conexao cnx = new Conexao())
            {
                foreach (Pessoa pessoa in PessoasRomaneioProxy)
                {
                    pessoa.Telefones = new PessoaTelefoneDal(cnx).Listar(pessoa);
                    pessoa.Enderecos = new PessoaEnderecoDal(cnx).Listar(pessoa, null);
                }
            }

            // Restores the earlier client by Id, or falls back to the first client. If no client
            // was shown, GetValueOrDefault searches for Id 0, and the first client is chosen when
            // none matches.
            PessoaRomaneioAtualProxy = PessoasRomaneioProxy.Find(cli => cli.Id == clienteAtual.GetValueOrDefault()) ?? PessoasRomaneioProxy.FirstOrDefault();
            // Rebuilt here as well because the setter returns early when the same client is
            // assigned again. Without this line, added or removed items would not show for an
            // unchanged selection.
            RomaneioItensPessoaProxy = RomaneioSelecionado.Itens.Where(ri => ri.VendaItem.Venda.Cliente.Id == PessoaRomaneioAtualProxy?.Id).ToList();

            // Refreshes the flags and the list notifications after the proxies change.
            CanExecuteAllCommands();
        }

        #region Comandos
        private ICommand _InicializarCommand { get => inicializarCommand ; set { if (Equals(inicializarCommand, value)) { return; } inicializarCommand = value; Lorlaren_NotifyPropertyChanged(nameof(InicializarCommand)); Lorlaren_NotifyPropertyChanged(nameof(_InicializarCommand)); } }
        /// <summary>
        /// The command parameter is the romaneio to open. It is passed through to Carregar.
        /// </summary>
        public ICommand InicializarCommand => _InicializarCommand ?? (_InicializarCommand = new CommandHandler(_romaneio => InicializarCommandExecute(_romaneio)));
        /// <summary>
        /// Pattern shared by every command: return if busy, mark busy, run on a worker thread,
        /// record the command, then raise the pre-execute event, which may cancel. A cancel or an
        /// exception still goes through finally, which clears busy, refreshes flags and raises the
        /// post-execute event. Exception messages go to RespostaComando.
        /// </summary>
        private async void InicializarCommandExecute(object _romaneio)
        {
            // Setting IsBusy before Task.Run closes the gap before the worker starts, so a second
            // click is ignored.
            if (IsBusy) { return; }
            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, processando...";
                    CanExecuteAllCommands();
                    // ComandoExecutado tells the before and after event handlers which command is
                    // running, since all commands raise the same events.
                    ComandoExecutado = _InicializarCommand;
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado)
                    {
                        return;
                    }
                    // A null parameter casts to null, so Carregar starts a new romaneio. A
                    // parameter of another type throws InvalidCastException, which ends up in
                    // RespostaComando.
                    Carregar((RomaneioEntrega)_romaneio);
                    Sucesso = true;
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

        private ICommand _PesquisarCommand { get => pesquisarCommand ; set { if (Equals(pesquisarCommand, value)) { return; } pesquisarCommand = value; Lorlaren_NotifyPropertyChanged(nameof(PesquisarCommand)); Lorlaren_NotifyPropertyChanged(nameof(_PesquisarCommand)); } }
        /// <summary>
        /// Runs Pesquisar on a worker thread if not busy. This handler neither sets IsBusy nor
        /// raises the before or after events itself.
        /// </summary>
        public ICommand PesquisarCommand => _PesquisarCommand ?? (_PesquisarCommand = new CommandHandler(() => PesquisarCommandExecute()));
        private async void PesquisarCommandExecute()
        {
            if (IsBusy) { return; }
            await Task.Run(() => Pesquisar());
        }

        private ICommand _CarregarCommand { get => carregarCommand ; set { if (Equals(carregarCommand, value)) { return; } carregarCommand = value; Lorlaren_NotifyPropertyChanged(nameof(CarregarCommand)); Lorlaren_NotifyPropertyChanged(nameof(_CarregarCommand)); } }
        /// <summary>
        /// Virtual, unlike the other command getters, so a derived view model can replace the
        /// reload command.
        /// </summary>
        public virtual ICommand CarregarCommand => _CarregarCommand ?? (_CarregarCommand = new CommandHandler(() => CarregarCommandExecute()));
        private async void CarregarCommandExecute()
        {
            if (IsBusy) { return; }
            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, carregando...";
                    CanExecuteAllCommands();
                    ComandoExecutado = _CarregarCommand;
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado)
                    {
                        return;
                    }
                    // Reloads the romaneio already selected, reading fresh data from the database
                    // for its Id.
                    Carregar(RomaneioSelecionado);
                    Sucesso = true;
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

        /// <summary>
        /// Makes the given romaneio the selection. A saved one (Id above 0) is replaced by a full
        /// reload from the database. Null becomes a new romaneio for the session's company. Proxies
        /// are built only for saved romaneios.
        /// </summary>
        protected void Carregar(RomaneioEntrega romaneio)
        {
            // The ?. makes null and Id 0 both skip the reload, so an unsaved romaneio passed in is
            // kept as it is.
            if(romaneio?.Id > 0)
            {
                using (Conexao cnx = new Conexao())
                {
                    // The parameter is rebound to the loaded copy, so the caller's object is not
                    // the one that ends up selected.
                    romaneio = new RomaneioEntregaDal(cnx).Carregar(romaneio.Id, CargaBusca.Completa);
                    
                    foreach (var item in romaneio.Itens)
                    {
                        // Each item's sale is replaced by a Simples load for its company and Id,
                        // and then its client is replaced too. GerarProxys and the per-client
                        // filters read VendaItem.Venda.Cliente from these objects.
                        item.VendaItem.Venda = new VendaDal(cnx).Carregar(item.VendaItem.Venda.IdEmpresa ,item.VendaItem.Venda.Id, CargaBusca.Simples);
                        item.VendaItem.Venda.Cliente = new PessoaDal(cnx).Carregar(item.VendaItem.Venda.Cliente.Id, CargaBusca.Simples);
                    }
                }
            }

            // Assigning the selection raises every status-dependent Permite* flag.
            RomaneioSelecionado = romaneio ?? new RomaneioEntrega { IdEmpresa = Sessao.Current.Acesso.Empresa.Id };

            // GerarProxys runs only for a saved romaneio. A new one keeps whatever per-client
            // lists were there before.
            if(RomaneioSelecionado?.Id > 0)
            {
                GerarProxys();
            }
            
        }

        private ICommand _CarregarItensCommand { get => carregarItensCommand ; set { if (Equals(carregarItensCommand, value)) { return; } carregarItensCommand = value; Lorlaren_NotifyPropertyChanged(nameof(CarregarItensCommand)); Lorlaren_NotifyPropertyChanged(nameof(_CarregarItensCommand)); } }
        public ICommand CarregarItensCommand => _CarregarItensCommand ?? (_CarregarItensCommand = new CommandHandler(() => CarregarItensCommandExecute()));
        /// <summary>
        /// Loads the selected romaneio's items when it has none in memory, then fills
        /// RomaneioVendas with one full load per distinct sale behind those items.
        /// </summary>
        private async void CarregarItensCommandExecute()
        {
            if (IsBusy) { return; }
            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, carregando itens...";
                    CanExecuteAllCommands();
                    ComandoExecutado = _CarregarItensCommand;
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado)
                    {
                        return;
                    }

                    List<Venda> VendasBuscadas = new List<Venda>();
                    Venda vendaBuscada = new Venda();

                    // The database is queried only when the saved romaneio has no items in memory.
                    // Items already in memory, including unsaved additions, are kept.
                    if (RomaneioSelecionado?.Id > 0 && !RomaneioSelecionado.Itens.Any())
                    {
                        using (Conexao cnx = new Conexao())
                        {                           
                            // Sorted by client RazaoSocial, then by product name, so rows of one
                            // client sit together.
                            RomaneioSelecionado.Itens = new RomaneioEntregaItemDal(cnx).Listar(RomaneioSelecionado, null, null, null, CargaBusca.Completa).OrderBy(r => r.VendaItem.Venda.Cliente.RazaoSocial).ThenBy(r => r.VendaItem.Produto.Nome).ToList();
                        }
                    }

                    if (RomaneioSelecionado?.Id > 0)
                    {
                        // Collects each sale once by Id. Four items from sales 10, 10, 11 and 12
                        // give three entries, and so three loads below.
                        foreach (RomaneioEntregaItem item in RomaneioSelecionado.Itens)
                        {
                            if(VendasBuscadas == null || !VendasBuscadas.Exists( x => x.Id == item.VendaItem.Venda.Id))
                            {
                                VendasBuscadas.Add(item.VendaItem.Venda);
                            }
                        }

                        using(Conexao cnx = new Conexao())
                        {
                            // The list of distinct sales is published first, and the loop below
                            // reads it to know which sales to load.
                            RomaneioVendas = VendasBuscadas;

                            // NÃO FAZER DIRETO NO ITEM RomaneioVendas OCASIONA ERRO DE MEMORY ADRESS
                            VendasBuscadas = new List<Venda>();

                            foreach (Venda item in RomaneioVendas)
                            {
                                // Each sale is loaded with CargaBusca.Completa for its own company
                                // and Id, one query per sale.
                                vendaBuscada = new VendaDal(cnx).Carregar(item.IdEmpresa, item.Id, CargaBusca.Completa);
                                VendasBuscadas.Add(vendaBuscada);
                            }

                            RomaneioVendas = new List<Venda>();
                            RomaneioVendas = VendasBuscadas;
                            VendasBuscadas = null;
                        }
                    }

                    Sucesso = true;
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

        public ICommand AdicionarItensCommand => _AdicionarItensCommand ?? (_AdicionarItensCommand = new CommandHandler(() => AdicionarItensCommandExecute()));
        /// <summary>
        /// Adds the sale items passed in Tag to the romaneio being edited. Here IsBusy is set only
        /// inside the worker. Nothing is saved until SalvarCommand runs.
        /// </summary>
        private async void AdicionarItensCommandExecute()
        {
            if (IsBusy || IsNotEditando) { return; }
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, calculando...";
                    CanExecuteAllCommands();
                    ComandoExecutado = _AdicionarItensCommand;
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado)
                    {
                        return;
                    }

                    // The view passes the chosen sale items in Tag. Null becomes an empty list. A
                    // Tag of another type throws InvalidCastException, which is reported through
                    // RespostaComando.
                    List<VendaItem> itensSelecionados = ((List<VendaItem>)Tag) ?? new List<VendaItem>();

                    // validando itens restantes
                    itensSelecionados.RemoveAll(a => !a.EntregaPendente || RomaneioSelecionado.Itens.Exists(d => d.VendaItem.Id == a.Id));

                    // buscando o total de itens entregues e gerando quantidade restante para adicionar ao romaneio
                    foreach (var item in itensSelecionados)
                    {
                        // Only the quantity still to deliver is added. A sale item with
                        // QuantidadeAtiva 10 and QuantidadeEntregue 4 enters with Quantidade 6.
                        RomaneioEntregaItem romaneioItem = new RomaneioEntregaItem { VendaItem = item, Quantidade = item.QuantidadeAtiva - item.QuantidadeEntregue };
                        RomaneioSelecionado.Itens.Add(romaneioItem);
                    }

                    // Rebuilds the client views so new clients appear and the current client's
                    // list shows the added rows.
                    GerarProxys();

                    Sucesso = true;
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

        public ICommand RemoverItemCommand => _RemoverItemCommand ?? (_RemoverItemCommand = new CommandHandler(() => RemoverItemCommandExecute()));
        /// <summary>
        /// Removes RomaneioItemSelecionado from the romaneio being edited, in memory only, and then
        /// rebuilds the client views.
        /// </summary>
        private async void RemoverItemCommandExecute()
        {
            if (IsBusy || IsNotEditando) { return; }
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, removendo...";
                    CanExecuteAllCommands();
                    ComandoExecutado = _RemoverItemCommand;
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado)
                    {
                        return;
                    }

                    // Remove returns false and changes nothing if the selected item is null or not
                    // on the list.
                    RomaneioSelecionado.Itens.Remove(RomaneioItemSelecionado);
                    
                    GerarProxys();

                    Sucesso = true;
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

        #region OperacoesPrincipais
        public ICommand SalvarCommand => _SalvarCommand ?? (_SalvarCommand = new CommandHandler(() => SalvarCommandExecute()));
        /// <summary>
        /// Validates and saves the romaneio being edited in one transaction. The permission needed
        /// depends on whether the romaneio is new or already saved.
        /// </summary>
        private async void SalvarCommandExecute()
        {
            if (IsBusy || IsNotEditando) { return; }
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, salvando...";
                    CanExecuteAllCommands();
                    ComandoExecutado = _SalvarCommand;
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado)
                    {
                        return;
                    }

                    // A saved romaneio (Id above 0) needs the Alterar right, and a new one (Id 0)
                    // needs the Cadastrar right. Without the right the command fails with this
                    // message before any connection is opened.
                    if ((RomaneioSelecionado.Id > 0 && !NivelAlterar) || (RomaneioSelecionado.Id == 0 && !NivelCadastrar))
                    {
                        throw new ArgumentException("Usuário sem permissão para executar esta ação");
                    }
                    using (Conexao cnx = new Conexao())
                    {
                        // Validar and Salvar share the transaction. If either throws, Commit is
                        // skipped.
                        cnx.StartTransaction();
                        RomaneioEntregaBll.Validar(RomaneioSelecionado, cnx);
                        RomaneioEntregaBll.Salvar(RomaneioSelecionado, cnx);
                        cnx.Commit();
                    }
                    Sucesso = true;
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

        public ICommand ExcluirCommand => _ExcluirCommand ?? (_ExcluirCommand = new CommandHandler(() => ExcluirCommandExecute()));
        /// <summary>
        /// Deletes the selected romaneio by Id in one transaction.
        /// </summary>
        private async void ExcluirCommandExecute()
        {
            if (IsBusy) { return; }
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
                    {
                        return;
                    }

                    using ( Conexao cnx = new Conexao() )
                    {
                        cnx.StartTransaction();
                        // Only the Id is passed, so the deletion acts on the stored record, not on
                        // the edited copy in memory.
                        RomaneioEntregaBll.Excluir(RomaneioSelecionado.Id, cnx);
                        cnx.Commit();
                    }
                    Sucesso = true;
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

        public ICommand FecharRomaneioCommand => _FecharRomaneioCommand ?? (_FecharRomaneioCommand = new CommandHandler(() => FecharRomaneioCommandExecute()));
        /// <summary>
        /// Moves a Programado romaneio to Fechado after checking driver, vehicle and every item.
        /// </summary>
        private async void FecharRomaneioCommandExecute()
        {
            if (IsBusy) { return; }
            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, fechando...";
                    CanExecuteAllCommands();
                    ComandoExecutado = _FecharRomaneioCommand;
                    // The right is checked before the before-execute event, so a user without it
                    // gets the error without the event handlers being asked.
                    if (!NivelFecharCarga)
                    {
                        throw new ArgumentException("Usuário sem permissão para executar esta ação");
                    }
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado)
                    {
                        return;
                    }

                    using (Conexao cnx = new Conexao())
                    {
                        cnx.StartTransaction();

                        // The status is read from the database, not from the copy on screen, so a
                        // romaneio changed elsewhere since loading is judged by its stored state.
                        RomaneioEntrega romaneioSelecionado = new RomaneioEntregaDal(cnx).Carregar(RomaneioSelecionado.Id, CargaBusca.Simples);

                        if (romaneioSelecionado.Status != RomaneioStatus.Programado)
                        {
                            throw new ArgumentException("Não é possível fechar um romaneio com status \"" + romaneioSelecionado.Status.GetEnumDescription() + "\"");
                        }

                        // Items are listed with CargaBusca.Simples. ValidarFechamentoRomaneio then
                        // reloads each sale item in full.
                        romaneioSelecionado.Itens = new RomaneioEntregaItemDal(cnx).Listar(romaneioSelecionado, null, null, null, CargaBusca.Simples);

                        // Throws on the first failing check, so the status change and the Commit
                        // below are skipped.
                        ValidarFechamentoRomaneio(romaneioSelecionado, cnx);

                        new RomaneioEntregaDal(cnx).AlterarStatus(romaneioSelecionado.Id, RomaneioStatus.Fechado);

                        cnx.Commit();
                    }
                    Sucesso = true;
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

        /// <summary>
        /// Throws ArgumentException unless the romaneio has a driver and a vehicle with non-zero
        /// Ids and every item passes RomaneioEntregaItemBll.Validar and then ValidarFechamento. It
        /// stops at the first item that fails.
        /// </summary>
        private void ValidarFechamentoRomaneio(RomaneioEntrega romaneio, Conexao conexao)
        {
            // A missing object and an object with Id 0 are both treated as not selected.
            if( romaneio.Motorista == null || romaneio.Motorista.Id == 0 )
            {
                throw new ArgumentException("O motorista não foi selecionado");
            }

            if(romaneio.Veiculo == null || romaneio.Veiculo.Id == 0)
            {
                throw new ArgumentException("O veículo não foi selecionado");
            }

            foreach (RomaneioEntregaItem item in romaneio.Itens)
            {
                // Both message buffers are reset for each item, so a thrown message covers one
                // item only.
                string s = string.Empty;
                string sItem = string.Empty;

                // The sale item is reloaded in full on the shared connection, and it replaces the
                // reference on the item before both checks run.
                item.VendaItem = new VendaItemDal(conexao).Carregar(item.VendaItem.Id, CargaBusca.Completa);

                // ValidarFechamento runs only after Validar passes, so an item reports at most one
                // of the two messages.
                if( !RomaneioEntregaItemBll.Validar(item, item.VendaItem, conexao, ref sItem))
                {
                    s += sItem + Environment.NewLine;
                }
                else if(!RomaneioEntregaItemBll.ValidarFechamento(item, item.VendaItem, conexao, ref sItem))
                {
                    s += sItem + Environment.NewLine;
                }
                

                if (s.IsNotNull())
                {
                    // Identifies the item by sale item, sale, client and product Ids. The N0
                    // format adds group separators by the current culture, for example 1234
                    // becomes 1,234 under en-US. The trailing --- ends the block.
                    throw new ArgumentException($"#Venda-Item: {item.VendaItem.Id:N0} #Venda: {item.VendaItem.Venda.Id:N0} #Cliente: {item.VendaItem.Venda.Cliente.Id:N0} " + $"#Produto:{item.VendaItem.Produto.Id:N0}{Environment.NewLine}" + s + "---");
                }
            }
        }


        public ICommand FaturarRomaneioCommand => _FaturarRomaneioCommand ?? (_FaturarRomaneioCommand = new CommandHandler(() => FaturarRomaneioCommandExecute()));
        /// <summary>
        /// Moves a Fechado romaneio to Faturado by calling RomaneioEntregaItemBll.Entregar for
        /// every item inside one transaction.
        /// </summary>
        private async void FaturarRomaneioCommandExecute()
        {
            if (IsBusy) { return; }
            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, faturando...";
                    CanExecuteAllCommands();
                    ComandoExecutado = _FaturarRomaneioCommand;
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado)
                    {
                        return;
                    }

                    // Unlike the close command, the right is checked after the before-execute
                    // event.
                    if (!NivelFaturar)
                    {
                        throw new ArgumentException("Usuário sem permissão para executar esta ação");
                    }

                    using ( Conexao cnx = new Conexao() )
                    {
                        cnx.StartTransaction();

                        // The status is read from the stored record. Only a Fechado romaneio can
                        // be billed.
                        RomaneioEntrega romaneioSelecionado = new RomaneioEntregaDal(cnx).Carregar(RomaneioSelecionado.Id, CargaBusca.Simples);

                        if(romaneioSelecionado.Status != RomaneioStatus.Fechado)
                        {
                            throw new ArgumentException("Não é possível faturar um romaneio com status \"" + romaneioSelecionado.Status.GetEnumDescription() +"\"");
                        }

                        // pesquisar itens do romaneio para realizar a entrega através do vendaitem
                        romaneioSelecionado.Itens = new RomaneioEntregaItemDal(cnx).Listar(romaneioSelecionado, null, null, null, CargaBusca.Simples);

                        VendaItemDal vendaItemDal = new VendaItemDal(cnx);

                        foreach (RomaneioEntregaItem romaneioItem in romaneioSelecionado.Itens)
                        {
                            string msgError = string.Empty;

                            // Links each item back to the reloaded romaneio before Entregar
                            // receives it.
                            romaneioItem.Romaneio = romaneioSelecionado;

                            // One VendaItemDal is reused for all items. Each sale item is loaded
                            // in full before delivery.
                            VendaItem vendaItem = vendaItemDal.Carregar(romaneioItem.VendaItem.Id, CargaBusca.Completa);

                            // The first item that Entregar rejects throws, so no status change and
                            // no Commit happen, and the message names that item's Id and sale
                            // item.
                            if(!RomaneioEntregaItemBll.Entregar(romaneioItem, vendaItem, cnx, ref msgError))
                            {
                                throw new ArgumentException($"#Id: {romaneioItem.Id} #Venda-Item: {romaneioItem.VendaItem.Id:N0} {Environment.NewLine}{msgError}{Environment.NewLine}---");
                            }
                        }

                        // Reached only after every item was delivered.
                        new RomaneioEntregaDal(cnx).AlterarStatus(romaneioSelecionado.Id, RomaneioStatus.Faturado);

                        cnx.Commit();
                    }

                    Sucesso = true;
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

        public ICommand EmTransitoRomaneioCommand => _EmTransitoRomaneioCommand ?? (_EmTransitoRomaneioCommand = new CommandHandler(() => EmTransitoRomaneioCommandExecute()));
        /// <summary>
        /// Moves a Faturado romaneio to EmTransito. It uses the Faturar right, like
        /// PermiteEmTransito.
        /// </summary>
        private async void EmTransitoRomaneioCommandExecute()
        {
            if (IsBusy) { return; }
            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, coloando em trânsito...";
                    CanExecuteAllCommands();
                    ComandoExecutado = _EmTransitoRomaneioCommand;
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado)
                    {
                        return;
                    }

                    // Checked after the before-execute event, as in FaturarRomaneioCommandExecute.
                    if (!NivelFaturar)
                    {
                        throw new ArgumentException("Usuário sem permissão para executar esta ação");
                    }

                    using (Conexao cnx = new Conexao())
                    {
                        cnx.StartTransaction();

                        RomaneioEntrega romaneioSelecionado = new RomaneioEntregaDal(cnx).Carregar(RomaneioSelecionado.Id, CargaBusca.Simples);

                        if (romaneioSelecionado.Status != RomaneioStatus.Faturado)
                        {
                            throw new ArgumentException("Não é possível por em transito um romaneio com status \"" + romaneioSelecionado.Status.GetEnumDescription() + "\"");
                        }

                        // Only the status changes. No item is touched in this transition.
                        new RomaneioEntregaDal(cnx).AlterarStatus(romaneioSelecionado.Id, RomaneioStatus.EmTransito);

                        cnx.Commit();
                    }

                    Sucesso = true;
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

        public ICommand FinalizarRomaneioCommand => _FinalizarRomaneioCommand ?? (_FinalizarRomaneioCommand = new CommandHandler(() => FinalizarRomaneioCommandExecute()));
        /// <summary>
        /// Moves an EmTransito romaneio to Finalizado, which needs its DFes already generated.
        /// </summary>
        private async void FinalizarRomaneioCommandExecute()
        {
            if (IsBusy) { return; }
            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, finalizando...";
                    CanExecuteAllCommands();
                    ComandoExecutado = _FinalizarRomaneioCommand;
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado)
                    {
                        return;
                    }

                    // The right is checked after the before-execute event. The stored status and
                    // the DFe flag are checked next.
                    if (!NivelFinalizar)
                    {
                        throw new ArgumentException("Usuário sem permissão para executar esta ação");
                    }

                    using (Conexao cnx = new Conexao())
                    {
                        cnx.StartTransaction();

                        RomaneioEntrega romaneioSelecionado = new RomaneioEntregaDal(cnx).Carregar(RomaneioSelecionado.Id, CargaBusca.Simples);

                        if (romaneioSelecionado.Status != RomaneioStatus.EmTransito)
                        {
                            throw new ArgumentException("Não é possível finalizar um romaneio com status \"" + romaneioSelecionado.Status.GetEnumDescription() + "\"");
                        }

                        // IsDfesGerados is set by GerarDfesCommand or FinalizarDfesRomaneioCommand
                        // once every item is linked to a company note.
                        if (!romaneioSelecionado.IsDfesGerados)
                        {
                            throw new ArgumentException("Não é possível finalizar um romaneio antes de gerar os DFes");
                        }

                        new RomaneioEntregaDal(cnx).AlterarStatus(romaneioSelecionado.Id, RomaneioStatus.Finalizado);

                        cnx.Commit();
                    }
                    Sucesso = true;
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

        public ICommand ReabrirRomaneioCommand => _ReabrirRomaneioCommand ?? (_ReabrirRomaneioCommand = new CommandHandler(() => ReabrirRomaneioCommandExecute()));
        /// <summary>
        /// Sends a Fechado romaneio back to Programado under the Estornar right, which makes it
        /// editable again through PermiteAlterar.
        /// </summary>
        private async void ReabrirRomaneioCommandExecute()
        {
            if (IsBusy) { return; }
            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, finalizando...";
                    CanExecuteAllCommands();
                    ComandoExecutado = _ReabrirRomaneioCommand;
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado)
                    {
                        return;
                    }

                    // Uses NivelEstornar, matching PermiteEstornar.
                    if (!NivelEstornar)
                    {
                        throw new ArgumentException("Usuário sem permissão para executar esta ação");
                    }

                    using (Conexao cnx = new Conexao())
                    {
                        cnx.StartTransaction();

                        RomaneioEntrega romaneioSelecionado = new RomaneioEntregaDal(cnx).Carregar(RomaneioSelecionado.Id, CargaBusca.Simples);

                        if (romaneioSelecionado.Status != RomaneioStatus.Fechado)
                        {
                            throw new ArgumentException("Não é possível estornar um romaneio com status \"" + romaneioSelecionado.Status.GetEnumDescription() + "\"");
                        }

                        // Only Fechado may go back. A Faturado or later romaneio fails the check
                        // above.
                        new RomaneioEntregaDal(cnx).AlterarStatus(romaneioSelecionado.Id, RomaneioStatus.Programado);

                        cnx.Commit();
                    }
                    Sucesso = true;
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

        public ICommand GerarDfesCommand => _GerarDfesCommand ?? (_GerarDfesCommand = new CommandHandler(() => GerarDfesCommandExecute()));
        /// <summary>
        /// Issues DFes for the sales marked with IsDestacadoProxy in RomaneioVendasDfe, which
        /// GerarProxysDfeCommand must have filled first. Items are split into up to three batches,
        /// each passed to RomaneioEntregaBll.GerarDfesVenda. Every item in a batch is then linked
        /// to the chosen company. All writes share one transaction.
        /// </summary>
        private async void GerarDfesCommandExecute()
        {
            if (IsBusy) { return; }
            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, gerando DFes...";
                    CanExecuteAllCommands();
                    ComandoExecutado = _GerarDfesCommand;

                    // These input checks run before the before-execute event, so an empty sale
                    // list or a missing company never reaches the handlers.
                    if (RomaneioVendasDfe.Count() == 0)
                    {
                        Sucesso = false;
                        throw new ArgumentException("Não há itens para a geração de Dfe.");
                    }
                    else if (!(EmpresaDfeSelecionada?.Id > 0))
                    {
                        Sucesso = false;
                        throw new ArgumentException("Selecione a empresa para a geração de DFE");
                    }

                    // The right is checked only after the handlers have had a chance to cancel.
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado)
                    {
                        return;
                    }

                    if (!NivelDfeCadastrar)
                    {
                        throw new ArgumentException("Usuário sem permissão para executar esta ação");
                    }

                    using (Conexao cnx = new Conexao())
                    {
                        cnx.StartTransaction();

                        // A full reload of the stored romaneio supplies the status and
                        // IsDfesGerados checks and the items that are copied into the batches.
                        RomaneioEntrega romaneioSelecionado = new RomaneioEntregaDal(cnx).Carregar(RomaneioSelecionado.Id, CargaBusca.Completa);

                        // DFes can be issued only while the romaneio is Faturado or EmTransito,
                        // the same statuses PermiteDfe allows.
                        if (!new RomaneioStatus[] { RomaneioStatus.Faturado, RomaneioStatus.EmTransito }.Contains(romaneioSelecionado.Status))
                        {
                            throw new ArgumentException("Não é possível gerar DFes de um romaneio com status \"" + RomaneioSelecionado.Status.GetEnumDescription() + "\"");
                        }

                        if (romaneioSelecionado.IsDfesGerados)
                        {
                            throw new ArgumentException("Os DFes desse romaneio já foram gerados");
                        }
                        if (EmpresaDfeSelecionada.Id <= 0)
                        {
                            throw new ArgumentException("Selecione uma empresa para gerar as DFes");
                        }
                        // At least one sale must be marked. The mark is set by
                        // GerarProxysDfeCommand for IsFiscal sales and otherwise by the user.
                        if (!RomaneioVendasDfe.Exists(y => y.IsDestacadoProxy))
                        {
                            throw new ArgumentException("Selecione ao menos uma venda para gerar a DFe");
                        }

                        // Lista com os itens que serão usados para gerar as dfes
                        List<VendaItem> itens = RomaneioVendasDfe
                                                    .Where(x => x.IsDestacadoProxy) // busca as vendas selecionadas
                                                    .SelectMany(x => x.Itens)       // busca os itens
                                                    .ToList();

                        // Lista que mantém as informações atualizadas da venda, com os itens que não foram escolhidos já removidos no caso de fiscais.
                        RomaneioEntrega romaneioAtualizado = new RomaneioEntrega(romaneioSelecionado);

                        // Percorre as vendas selecionadas e adiciona os itens no romaneioAtualizado e seta a venda do item com as informações atualizadas da venda.

                        foreach (Venda venda in RomaneioVendasDfe.Where(x => x.IsDestacadoProxy))
                        {
                            // Each item of the marked sale gets a copy of that sale as its Venda.
                            venda.Itens.ForEach(x => x.Venda = new Venda(venda));

                            // The romaneio items of this sale now point at the Venda object held
                            // in RomaneioVendasDfe. When IsFiscal is set on that object further
                            // down, the change shows through these items as well.
                            romaneioAtualizado.Itens.Where(x => x.VendaItem.Venda.Id == venda.Id).ToList().ForEach(x => x.VendaItem.Venda = venda);
                        }


                        // Keeps only the romaneio items whose sale item belongs to a marked sale.
                        // Items of unmarked sales take part in no batch.
                        List<RomaneioEntregaItem> romaneioItensAtualizados = romaneioAtualizado.Itens.Where(item => itens.Exists(x => x.Id == item.VendaItem.Id)).ToList();
                        romaneioAtualizado.Itens = romaneioItensAtualizados;

                        // Cria a lista para os itens que serão fiscais
                        RomaneioEntrega romaneioFiscal = new RomaneioEntrega(romaneioAtualizado);

                        // The first batch starts empty. Its items are copies of the kept items, so
                        // their quantities can be cut without changing romaneioAtualizado.
                        romaneioFiscal.Itens = new List<RomaneioEntregaItem>();

                        // Takes items whose sale is not IsFiscal and whose net delivered quantity
                        // is positive. For example, an item with Quantidade 10, 6 delivered and 0
                        // returned enters this batch with 6. Its entry in romaneioAtualizado keeps
                        // 4, and its sale is then marked IsFiscal, so the 4 later fall to the NFe
                        // batch.
                        foreach (RomaneioEntregaItem item in romaneioAtualizado.Itens.Where(x => x.VendaItem.QuantidadeEntregue > 0 && x.VendaItem.QuantidadeEntregue > x.VendaItem.QuantidadeDevolvida && !x.VendaItem.Venda.IsFiscal))
                        {
                            romaneioFiscal.Itens.Add(new RomaneioEntregaItem(item));
                        }

                        // The first batch is issued only when at least one item qualified.
                        // Otherwise every kept item goes on to the next two batches.
                        if (romaneioFiscal.Itens.Count() > 0)
                        {
                            // One entry per sale Id, keeping the first occurrence. These are the
                            // sales marked IsFiscal after this batch is issued.
                            List<Venda> vendasSelecionadas = romaneioFiscal.Itens.Select(x => x.VendaItem.Venda).GroupBy(v => v.Id).Select(g => g.First()).OrderBy(v => v.IsFiscal).ToList();

                            // Atualiza a quantidade, subtraindo do romaneio original a quantidade retirada para dfe.
                            foreach (RomaneioEntregaItem item in romaneioFiscal.Itens)
                            {
                                // Net quantity is delivered minus returned, capped at the item's
                                // own quantity. For example, 8
                                // delivered and 3 returned gives 5. The same amount is taken off
                                // the matching item in romaneioAtualizado. If that item held
                                // exactly 5, it drops to 0 and the RemoveAll below removes it, so
                                // it is not issued twice.
                                item.Quantidade = Math.Min(item.Quantidade, item.VendaItem.QuantidadeEntregue - item.VendaItem.QuantidadeDevolvida);

                                romaneioAtualizado.Itens.Find(x => x.Id == item.Id).Quantidade -= item.Quantidade;
                            }

                            // Remove os itens com quantidade 0, sobrarão os itens que serão removidos para não ter o DFe gerado.
                            romaneioAtualizado.Itens.RemoveAll(x => x.Quantidade == 0);

                            // Gera a DFE
                            RomaneioEntregaBll.GerarDfesVenda(romaneioFiscal, EmpresaDfeSelecionada.Id, cnx, DfeModelo.SN);

                            // Sets IsFiscal both on the RomaneioVendasDfe entry and in the
                            // database. Because the kept items point at the same objects, the next
                            // batch's filter excludes these sales.
                            foreach (Venda venda in vendasSelecionadas)
                            {
                                RomaneioVendasDfe.Find(x => x.Id == venda.Id).IsFiscal = true;
                                new VendaDal(cnx).AtualizarIsFiscal(venda.Id, true);
                            }


                            // Items of this batch are linked to the chosen company in the database
                            // and in memory. The final All check reads the in-memory EmpresaNota
                            // values.
                            foreach (var item in romaneioSelecionado.Itens)
                            {
                                if (romaneioFiscal.Itens.Exists((RomaneioEntregaItem x) => x.Id == item.Id))
                                {
                                    new RomaneioEntregaItemDal(cnx).VincularEmpresaNota(item.Id, EmpresaDfeSelecionada.Id);

                                    item.EmpresaNota = EmpresaDfeSelecionada;
                                }
                            }

                        }

                        // The second batch takes the remaining items whose sale is still not
                        // IsFiscal, as copies.
                        RomaneioEntrega romaneioFormal = new RomaneioEntrega(romaneioAtualizado);

                        romaneioFormal.Itens = new List<RomaneioEntregaItem>();

                        foreach (RomaneioEntregaItem item in romaneioAtualizado.Itens.Where(x => !x.VendaItem.Venda.IsFiscal))
                        {
                            romaneioFormal.Itens.Add(new RomaneioEntregaItem(item));
                        }

                        // Issued with DfeModelo.SN, like the first batch, and only when the batch
                        // has items.
                        if (romaneioFormal.Itens.Count() > 0)
                        {
                            var vendasSelecionadasFormal = romaneioFormal.Itens.Select(x => x.VendaItem.Venda).GroupBy(v => v.Id).Select(g => g.First()).OrderBy(v => v.IsFiscal).ToList();

                            // Removing these items from romaneioAtualizado leaves it holding only
                            // items of IsFiscal sales, which form the last batch.
                            foreach (RomaneioEntregaItem item in romaneioFormal.Itens)
                            {
                                romaneioAtualizado.Itens.RemoveAll(x => x.Id == item.Id);
                            }


                            RomaneioEntregaBll.GerarDfesVenda(romaneioFormal, EmpresaDfeSelecionada.Id, cnx, DfeModelo.SN);

                            foreach (var item in romaneioSelecionado.Itens)
                            {
                                if (romaneioFormal.Itens.Exists((RomaneioEntregaItem x) =>
                                {
                                    return x.Id == item.Id;
                                }))
                                {
                                    new RomaneioEntregaItemDal(cnx).VincularEmpresaNota(item.Id, EmpresaDfeSelecionada.Id);

                                    item.EmpresaNota = EmpresaDfeSelecionada;
                                }
                            }
                        }

                        // The last batch, issued with DfeModelo.NFe, holds what remains: items of
                        // sales that were IsFiscal from the start and the leftover quantities of
                        // sales marked IsFiscal by the first batch.
                        if (romaneioAtualizado.Itens.Count > 0)
                        {
                            RomaneioEntregaBll.GerarDfesVenda(romaneioAtualizado, EmpresaDfeSelecionada.Id, cnx, DfeModelo.NFe);

                            foreach (var item in romaneioSelecionado.Itens)
                            {
                                if (romaneioAtualizado.Itens.Exists(delegate (RomaneioEntregaItem x)
                                {
                                    return x.Id == item.Id;
                                }))
                                {
                                    new RomaneioEntregaItemDal(cnx).VincularEmpresaNota(item.Id, EmpresaDfeSelecionada.Id);

                                    item.EmpresaNota = EmpresaDfeSelecionada;
                                }
                            }
                        }


                        // The romaneio is flagged as done only when every item in the reload has
                        // an EmpresaNota. Items of sales left unmarked keep it false, so this
                        // command can be run again for them.
                        if (romaneioSelecionado.Itens.All(x => x.EmpresaNota != null))
                        {
                            new RomaneioEntregaDal(cnx).IsDfeGerado(romaneioSelecionado.Id, true);
                            RomaneioSelecionado.IsDfesGerados = true;
                        }

                        // The single Commit covers the issuing, the IsFiscal updates, the company
                        // links and the flag. An exception in any batch skips it for all of them.
                        cnx.Commit();

                        // Issued sales are dropped from the list, leaving only the unmarked ones
                        // for a later run.
                        RomaneioVendasDfe = RomaneioVendasDfe.Where(x => x.IsNotDestacadoProxy).ToList();

                        // RespostaComando carries the success text here. The catch block writes
                        // error messages to the same property.
                        RespostaComando = "DFe de Romaneio Gerado com sucesso!";
                    }
                    Sucesso = true;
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

        public ICommand OcorrenciaCommand => _OcorrenciaCommand ?? (_OcorrenciaCommand = new CommandHandler(() => OcorrenciaCommandExecute()));
        /// <summary>
        /// Builds a new Ocorrencia for the selected romaneio item and passes it to the view through
        /// Tag. No transaction is started in this handler.
        /// </summary>
        private async void OcorrenciaCommandExecute()
        {
            if (IsBusy) { return; }
            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, gerando ocrrência...";
                    CanExecuteAllCommands();
                    ComandoExecutado = _OcorrenciaCommand;
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado)
                    {
                        return;
                    }

                    if (!NivelOcorrenciaCadastrar)
                    {
                        throw new ArgumentException("Usuário sem permissão para executar esta ação");
                    }

                    Ocorrencia ocorrencia;
                    using (Conexao  cnx = new Conexao())
                    {
                        // Novo and Validar run on one connection for RomaneioItemSelecionado,
                        // which PermiteOcorrencia requires to be a saved item.
                        ocorrencia = OcorrenciaBll.Novo(RomaneioItemSelecionado, cnx);
                        OcorrenciaBll.Validar(ocorrencia, cnx);
                        // The quantity is cleared after validation, so the occurrence reaches the
                        // view with Quantidade 0.
                        ocorrencia.Quantidade = 0;
                    }

                    // The view reads the occurrence from Tag after the after-execute event, and
                    // only when no exception was thrown.
                    Tag = ocorrencia;

                    Sucesso = true;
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

        public ICommand RemoverClienteCommand => _RemoverClienteCommand ?? (_RemoverClienteCommand = new CommandHandler(() => RemoverClienteCommandExecute()));
        /// <summary>
        /// Removes every item of the client shown in PessoaRomaneioAtualProxy from the romaneio
        /// being edited, and drops that client from the client list, in memory only.
        /// </summary>
        private async void RemoverClienteCommandExecute()
        {
            if (IsBusy || IsNotEditando) { return; }
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, removendo...";
                    CanExecuteAllCommands();
                    ComandoExecutado = _RemoverClienteCommand;
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado)
                    {
                        return;
                    }

                    // FindAll returns a separate list, so removing from Itens while iterating over
                    // it does not disturb the loop.
                    foreach (var item in RomaneioSelecionado.Itens.FindAll(x => x.VendaItem.Venda.Cliente.Id == _PessoaRomaneioAtualProxy.Id))
                    {
                        RomaneioSelecionado.Itens.Remove(item);
                    }

                    // The client list is changed in place and GerarProxys is not called.
                    // PessoaRomaneioAtualProxy and RomaneioItensPessoaProxy keep their values
                    // until they are assigned again.
                    PessoasRomaneioProxy.Remove(_PessoaRomaneioAtualProxy);

                    Sucesso = true;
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

        #region Dfe
        public ICommand GerarProxysDfeCommand => _GerarProxysDfeCommand ?? (_GerarProxysDfeCommand = new CommandHandler(() => GerarProxysDfeCommandExecute()));
        /// <summary>
        /// Fills RomaneioVendasDfe with the selected romaneio's sales, each carrying its sale
        /// items. IsFiscal sales come pre-marked. GerarDfesCommand reads this list, so this command
        /// must run first. Only reads are made, with no transaction.
        /// </summary>
        private async void GerarProxysDfeCommandExecute()
        {
            if (IsBusy) { return; }
            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, calculando...";
                    CanExecuteAllCommands();
                    ComandoExecutado = _GerarProxysDfeCommand;
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado)
                    {
                        return;
                    }

                    using (Conexao cnx = new Conexao())
                    {
                        List<Venda> romaneioVendasDfe = new List<Venda>();
                        // The romaneio is reloaded in full, and its items are then replaced by a
                        // Completa listing of their own.
                        RomaneioEntrega romaneioSelecionado = new RomaneioEntregaDal(cnx).Carregar(RomaneioSelecionado.Id, CargaBusca.Completa);

                        romaneioSelecionado.Itens = new RomaneioEntregaItemDal(cnx).Listar(romaneioSelecionado, null, null, false, CargaBusca.Completa);

                        // One sale per Id, keeping the first occurrence, ordered so that IsFiscal
                        // sales come first. Items from sales 7, 7 and 9 give two entries.
                        romaneioVendasDfe = romaneioSelecionado.Itens.Select(x => x.VendaItem.Venda).GroupBy(v => v.Id).Select(g => g.First()).OrderByDescending(v => v.IsFiscal).ToList();

                        foreach (Venda venda in romaneioVendasDfe)
                        {
                            // Sales already IsFiscal start marked with IsDestacadoProxy. The user
                            // can still change the marks before generating.
                            if (venda.IsFiscal)
                            {
                                venda.IsDestacadoProxy = true;
                            }

                            // The sale items of this sale are appended to Venda.Itens.
                            // GerarDfesCommand collects the marked sales' items from here.
                            foreach (RomaneioEntregaItem item in romaneioSelecionado.Itens.Where(x => x.VendaItem.Venda.Id == venda.Id))
                            {
                                venda.Itens.Add(item.VendaItem);
                            }
                        }

                        // Published only after every sale has its items, so the view never sees a
                        // partly built list.
                        RomaneioVendasDfe = romaneioVendasDfe;

                    }

                    Sucesso = true;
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

        public ICommand FinalizarDfesRomaneioCommand => _FinalizarDfesRomaneioCommand ?? (_FinalizarDfesRomaneioCommand = new CommandHandler(() => FinalizarDfesRomaneioCommandExecute()));
        /// <summary>
        /// Moves the romaneio to EmTransito and, when every stored item already has a company note,
        /// sets its DFe flag, all in one transaction.
        /// </summary>
        private async void FinalizarDfesRomaneioCommandExecute()
        {
            if (IsBusy) { return; }
            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, finalizando DFes...";
                    CanExecuteAllCommands();
                    ComandoExecutado = _FinalizarDfesRomaneioCommand;
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado)
                    {
                        return;
                    }

                    using (Conexao cnx = new Conexao())
                    {
                        cnx.StartTransaction();

                        RomaneioEntrega romaneioSelecionado = new RomaneioEntregaDal(cnx).Carregar(RomaneioSelecionado.Id, CargaBusca.Completa);

                        // EmpresaNota?.Id > 0 treats a missing company and an Id of zero alike, so
                        // one unlinked item leaves the flag unset.
                        if (romaneioSelecionado.Itens.All(x => x.EmpresaNota?.Id > 0))
                        {
                            new RomaneioEntregaDal(cnx).IsDfeGerado(romaneioSelecionado.Id, true);
                            RomaneioSelecionado.IsDfesGerados = true;
                        }

                        // The status is written as EmTransito in every run that gets this far,
                        // whether or not the DFe flag was set.
                        new RomaneioEntregaDal(cnx).AlterarStatus(romaneioSelecionado.Id, RomaneioStatus.EmTransito);
                        // The on-screen copy is updated too, and the Permite* flags that
                        // CanExecuteAllCommands raises in finally read the new status.
                        RomaneioSelecionado.Status = RomaneioStatus.EmTransito;

                        cnx.Commit();
                    }

                    Sucesso = true;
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
