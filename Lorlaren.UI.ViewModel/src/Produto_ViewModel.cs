/*
 * Screen logic for product records: it holds the search filters, the selected product and
 * per-action permission flags, and exposes commands that search, load, save, delete, list logs and
 * generate a paint product from a tint formula. Each command follows the same order: leave at once
 * if busy, set IsBusy, run the work on a worker task, check the permission, raise
 * AntesExecutarComandoRaise and stop if ComandoCancelado is set, then do the data work on a
 * Conexao. The finally block always clears IsBusy, re-raises the permission properties through
 * CanExecuteAllCommands and raises DepoisExecutarComandoRaise. InicializarCommand sets Editando,
 * which decides whether saving needs the alter or the register permission.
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
    /// <summary>
    /// Permission flags are read once from Sessao.Current in the constructor; the Permite*
    /// properties combine them with IsNotBusy for binding, and each Nivel setter raises the
    /// Permite* names that read it.
    /// </summary>
    public class Produto_ViewModel : Base_ViewModel
    {
        private bool _NivelCadastrar;
        /// <summary>
        /// Set only in the constructor; a change re-raises PermiteCadastrar and PermiteSalvar,
        /// because saving a new product depends on this flag.
        /// </summary>
        private bool NivelCadastrar
        {
            get => _NivelCadastrar;
            set
            {
                if (_NivelCadastrar == value)
                    return;

                _NivelCadastrar = value;

                Lorlaren_NotifyPropertyChanged(nameof(PermiteCadastrar));
                Lorlaren_NotifyPropertyChanged(nameof(PermiteSalvar));
                Lorlaren_NotifyPropertyChanged(nameof(NivelCadastrar));
            }
        }

        private bool _NivelAlterar;
        /// <summary>
        /// The getter is public and the setter private; it feeds PermiteAlterarOuVisualizar and
        /// PermiteSalvar, and SalvarCommandExecute checks it when Editando is true.
        /// </summary>
        public bool NivelAlterar
        {
            get => _NivelAlterar;
            private set
            {
                if (_NivelAlterar == value)
                    return;

                _NivelAlterar = value;

                Lorlaren_NotifyPropertyChanged(nameof(PermiteAlterarOuVisualizar));
                Lorlaren_NotifyPropertyChanged(nameof(PermiteSalvar));
                Lorlaren_NotifyPropertyChanged(nameof(NivelAlterar));
            }
        }

        private bool _NivelVisualizar;
        /// <summary>
        /// Grants opening products and searching them; Pequisar accepts either this flag or
        /// NivelCadastrar.
        /// </summary>
        private bool NivelVisualizar
        {
            get => _NivelVisualizar;
            set
            {
                if (_NivelVisualizar == value)
                    return;

                _NivelVisualizar = value;

                Lorlaren_NotifyPropertyChanged(nameof(PermiteAlterarOuVisualizar));
                Lorlaren_NotifyPropertyChanged(nameof(NivelVisualizar));
            }
        }

        private bool _NivelExcluir;
        private bool NivelExcluir
        {
            get => _NivelExcluir;
            set
            {
                if (_NivelExcluir == value)
                    return;

                _NivelExcluir = value;

                Lorlaren_NotifyPropertyChanged(nameof(PermiteExcluir));
                Lorlaren_NotifyPropertyChanged(nameof(NivelExcluir));
            }
        }

        private bool _NivelCadastrarMaquinaTintas;
        /// <summary>
        /// Gates MaquinaTintasCommand, which builds a product from a tint formula.
        /// </summary>
        private bool NivelCadastrarMaquinaTintas
        {
            get => _NivelCadastrarMaquinaTintas;
            set
            {
                if (_NivelCadastrarMaquinaTintas == value)
                    return;

                _NivelCadastrarMaquinaTintas = value;

                Lorlaren_NotifyPropertyChanged(nameof(PermiteMaquinaTintas));
                Lorlaren_NotifyPropertyChanged(nameof(NivelCadastrarMaquinaTintas));
            }
        }

        private bool _NivelImprimirEtiqueta;
        private bool NivelImprimirEtiqueta
        {
            get => _NivelImprimirEtiqueta;
            set
            {
                if (_NivelImprimirEtiqueta == value)
                    return;

                _NivelImprimirEtiqueta = value;

                Lorlaren_NotifyPropertyChanged(nameof(PermiteImprimirEtiqueta));
                Lorlaren_NotifyPropertyChanged(nameof(NivelImprimirEtiqueta));
            }
        }

        private bool _NivelLogs;
        /// <summary>
        /// Gates PermiteVerLogs; ListarLogsCommandExecute checks it only together with Editando.
        /// </summary>
        private bool NivelLogs
        {
            get => _NivelLogs;
            set
            {
                if (_NivelLogs == value)
                    return;

                _NivelLogs = value;

                Lorlaren_NotifyPropertyChanged(nameof(PermiteVerLogs));
                Lorlaren_NotifyPropertyChanged(nameof(NivelLogs));
            }
        }

        private bool _Editando;
        /// <summary>
        /// True when the product opened by InicializarCommand has an Id above zero; it decides
        /// which permission SalvarCommandExecute requires.
        /// </summary>
        private bool Editando
        {
            get => _Editando;
            set
            {
                if (_Editando == value)
                    return;

                _Editando = value;

                Lorlaren_NotifyPropertyChanged(nameof(PermiteSalvar));
                Lorlaren_NotifyPropertyChanged(nameof(Editando));
            }
        }

        /// <summary>
        /// These read-only properties raise no notification of their own, so CanExecuteAllCommands
        /// re-raises most of them whenever IsBusy changes.
        /// </summary>
        public bool PermiteCadastrar => NivelCadastrar && IsNotBusy;
        public bool PermiteMaquinaTintas => NivelCadastrarMaquinaTintas && IsNotBusy;
        public bool PermiteAlterarOuVisualizar => (NivelVisualizar || NivelAlterar) && IsNotBusy;
        public bool PermiteExcluir => NivelExcluir && IsNotBusy;
        public bool PermiteSalvar => (Editando && NivelAlterar) || (!Editando && NivelCadastrar) && IsNotBusy;
        public bool PermiteImprimirEtiqueta => NivelImprimirEtiqueta && IsNotBusy;
        public bool PermiteVerLogs => NivelLogs && IsNotBusy;

        /// <summary>
        /// Starts true, so Pequisar places promoted products first unless the screen turns this
        /// off.
        /// </summary>
        private bool _IsDestacarPromocoes = true;
        public bool IsDestacarPromocoes
        {
            get => _IsDestacarPromocoes;
            set
            {
                if (_IsDestacarPromocoes == value)
                    return;

                _IsDestacarPromocoes = value;
                Lorlaren_NotifyPropertyChanged(nameof(IsDestacarPromocoes));
            }
        }

        private string _NomeFiltro;
        /// <summary>
        /// Ordinal comparison, so a change in letter case alone still counts as a change and raises
        /// the notification.
        /// </summary>
        public string NomeFiltro
        {
            get => _NomeFiltro;
            set
            {
                if (String.Equals(_NomeFiltro, value, StringComparison.Ordinal))
                    return;

                _NomeFiltro = value;
                Lorlaren_NotifyPropertyChanged(nameof(NomeFiltro));
            }
        }

        private bool _IsSomenteComEstoqueFiltro;
        /// <summary>
        /// Passed straight to ProdutoDal.Listar; it is not used in the in-memory filtering.
        /// </summary>
        public bool IsSomenteComEstoqueFiltro
        {
            get => _IsSomenteComEstoqueFiltro;
            set
            {
                if (_IsSomenteComEstoqueFiltro == value)
                    return;

                _IsSomenteComEstoqueFiltro = value;
                Lorlaren_NotifyPropertyChanged(nameof(IsSomenteComEstoqueFiltro));
            }
        }

        private bool _IsAtivoFiltro;
        public bool IsAtivoFiltro
        {
            get => _IsAtivoFiltro;
            set
            {
                if (_IsAtivoFiltro == value)
                    return;

                _IsAtivoFiltro = value;
                Lorlaren_NotifyPropertyChanged(nameof(IsAtivoFiltro));
            }
        }

        private bool _IsForaDeLinhaComEstoqueFiltro;
        /// <summary>
        /// Together with IsForaDeLinhaFiltro, this decides whether StatusFiltro includes ForaLinha;
        /// the search then drops out-of-line products with no stock unless IsForaDeLinhaFiltro is
        /// also set.
        /// </summary>
        public bool IsForaDeLinhaComEstoqueFiltro
        {
            get => _IsForaDeLinhaComEstoqueFiltro;
            set
            {
                if (_IsForaDeLinhaComEstoqueFiltro == value)
                    return;

                _IsForaDeLinhaComEstoqueFiltro = value;
                Lorlaren_NotifyPropertyChanged(nameof(IsForaDeLinhaComEstoqueFiltro));
            }
        }

        private bool _IsForaDeLinhaFiltro;
        /// <summary>
        /// When set, out-of-line products are kept even with EstoqueSaldo at zero or below; when
        /// clear, only those with positive stock pass the search's in-memory filter.
        /// </summary>
        public bool IsForaDeLinhaFiltro
        {
            get => _IsForaDeLinhaFiltro;
            set
            {
                if (_IsForaDeLinhaFiltro == value)
                    return;

                _IsForaDeLinhaFiltro = value;
                Lorlaren_NotifyPropertyChanged(nameof(IsForaDeLinhaFiltro));
            }
        }

        private bool _IsInativoFiltro;
        public bool IsInativoFiltro
        {
            get => _IsInativoFiltro;
            set
            {
                if (_IsInativoFiltro == value)
                    return;

                _IsInativoFiltro = value;
                Lorlaren_NotifyPropertyChanged(nameof(IsInativoFiltro));
            }
        }

        private bool _IsOcultarTintas;
        /// <summary>
        /// Set to true in the constructor and passed to ProdutoDal.Listar.
        /// </summary>
        public bool IsOcultarTintas
        {
            get => _IsOcultarTintas;
            set
            {
                if (_IsOcultarTintas == value)
                    return;

                _IsOcultarTintas = value;
                Lorlaren_NotifyPropertyChanged(nameof(IsOcultarTintas));
            }
        }

        private bool _IsSuspensoFiltro = true;
        /// <summary>
        /// Starts true, so Pequisar includes Suspenso in the status list by default;
        /// CarregarUltimaAlteracao ignores it and passes false.
        /// </summary>
        public bool IsSuspensoFiltro
        {
            get => _IsSuspensoFiltro;
            set
            {
                if (_IsSuspensoFiltro == value)
                    return;

                _IsSuspensoFiltro = value;
                Lorlaren_NotifyPropertyChanged(nameof(IsSuspensoFiltro));
            }
        }

        private TipoProduto? _TipoProdutoFiltro;
        /// <summary>
        /// Cleared and then replaced in the constructor by the configured default product type.
        /// </summary>
        public TipoProduto? TipoProdutoFiltro
        {
            get => _TipoProdutoFiltro;
            set
            {
                if (_TipoProdutoFiltro == value)
                    return;

                _TipoProdutoFiltro = value;
                Lorlaren_NotifyPropertyChanged(nameof(TipoProdutoFiltro));
            }
        }

        private Departamento _DepartamentoFiltro;
        /// <summary>
        /// The reference-type filters compare with object.Equals, which uses the type's own Equals
        /// override if it has one and otherwise reference identity.
        /// </summary>
        public Departamento DepartamentoFiltro
        {
            get => _DepartamentoFiltro;
            set
            {
                if (Equals(_DepartamentoFiltro, value))
                    return;

                _DepartamentoFiltro = value;
                Lorlaren_NotifyPropertyChanged(nameof(DepartamentoFiltro));
            }
        }

        private Similaridade _SimilaridadeFiltro;
        public Similaridade SimilaridadeFiltro
        {
            get => _SimilaridadeFiltro;
            set
            {
                if (Equals(_SimilaridadeFiltro, value))
                    return;

                _SimilaridadeFiltro = value;

                Lorlaren_NotifyPropertyChanged(nameof(SimilaridadeFiltro));
            }
        }

        private GrupoProduto _GrupoProdutoFiltro;
        public GrupoProduto GrupoProdutoFiltro
        {
            get => _GrupoProdutoFiltro;
            set
            {
                if (Equals(_GrupoProdutoFiltro, value))
                    return;

                _GrupoProdutoFiltro = value;

                Lorlaren_NotifyPropertyChanged(nameof(GrupoProdutoFiltro));
            }
        }

        private Marca _MarcaFiltro;
        public Marca MarcaFiltro
        {
            get => _MarcaFiltro;
            set
            {
                if (Equals(_MarcaFiltro, value))
                    return;

                _MarcaFiltro = value;

                Lorlaren_NotifyPropertyChanged(nameof(MarcaFiltro));
            }
        }

        private Pessoa _FornecedorFiltro;
        public Pessoa FornecedorFiltro
        {
            get => _FornecedorFiltro;
            set
            {
                if (Equals(_FornecedorFiltro, value))
                    return;

                _FornecedorFiltro = value;

                Lorlaren_NotifyPropertyChanged(nameof(FornecedorFiltro));
            }
        }

        private string _FiltroNcm;
        /// <summary>
        /// Applied in memory after the database query, as a prefix match on Ncm; a product with a
        /// null Ncm is treated as an empty string and only passes when the filter is empty.
        /// </summary>
        public string FiltroNcm
        {
            get => _FiltroNcm;
            set
            {
                if (String.Equals(_FiltroNcm, value, StringComparison.Ordinal))
                    return;

                _FiltroNcm = value;

                Lorlaren_NotifyPropertyChanged(nameof(FiltroNcm));
            }
        }

        private bool? _FiltroIsPromocao;
        /// <summary>
        /// Null accepts every product; true or false keeps only products whose IsPromocaoProxy
        /// equals it, checked after CarregarPromocao has run.
        /// </summary>
        public bool? FiltroIsPromocao
        {
            get => _FiltroIsPromocao;
            set
            {
                if (_FiltroIsPromocao == value)
                    return;

                _FiltroIsPromocao = value;

                Lorlaren_NotifyPropertyChanged(nameof(FiltroIsPromocao));
            }
        }

        private bool? _FiltroUsaEtiqueta;
        public bool? FiltroUsaEtiqueta
        {
            get => _FiltroUsaEtiqueta;
            set
            {
                if (_FiltroUsaEtiqueta == value)
                    return;

                _FiltroUsaEtiqueta = value;

                Lorlaren_NotifyPropertyChanged(nameof(FiltroUsaEtiqueta));
            }
        }

        private bool? _FiltroIsAmostra;
        public bool? FiltroIsAmostra
        {
            get => _FiltroIsAmostra;
            set
            {
                if (_FiltroIsAmostra == value)
                    return;

                _FiltroIsAmostra = value;

                Lorlaren_NotifyPropertyChanged(nameof(FiltroIsAmostra));
            }
        }

        private DateTime? _FiltroAlteradoAntes;
        public DateTime? FiltroAlteradoAntes
        {
            get => _FiltroAlteradoAntes;
            set
            {
                if (_FiltroAlteradoAntes == value)
                    return;

                _FiltroAlteradoAntes = value;

                Lorlaren_NotifyPropertyChanged(nameof(FiltroAlteradoAntes));
            }
        }

        private bool _IsPromocao;
        /// <summary>
        /// Filled by InicializarCommand from the product's promotion item, and only when that
        /// item's promotion reports IsValida.
        /// </summary>
        public bool IsPromocao
        {
            get => _IsPromocao;
            set
            {
                if (_IsPromocao == value)
                    return;

                _IsPromocao = value;
                Lorlaren_NotifyPropertyChanged(nameof(IsPromocao));
            }
        }

        private decimal _ValorPromocao;
        /// <summary>
        /// Holds the promotion item's Valor when IsPromocao is true, otherwise zero.
        /// </summary>
        public decimal ValorPromocao
        {
            get => _ValorPromocao;
            set
            {
                if (_ValorPromocao == value)
                    return;

                _ValorPromocao = value;
                Lorlaren_NotifyPropertyChanged(nameof(ValorPromocao));
            }
        }

        private bool? _FiltroIsEstoque;
        public bool? FiltroIsEstoque
        {
            get => _FiltroIsEstoque;
            set
            {
                if (_FiltroIsEstoque == value)
                    return;

                _FiltroIsEstoque = value;

                Lorlaren_NotifyPropertyChanged(nameof(FiltroIsEstoque));
            }
        }

        private SherwinWilliams _TintaSelecionada;
        /// <summary>
        /// Read by MaquinaTintasCommandExecute for product, base, packaging, color code and color
        /// name; that command clears it before raising the before-execute event.
        /// </summary>
        public SherwinWilliams TintaSelecionada
        {
            get => _TintaSelecionada;
            set
            {
                if (Equals(_TintaSelecionada, value))
                    return;

                _TintaSelecionada = value;
                Lorlaren_NotifyPropertyChanged(nameof(TintaSelecionada));
            }
        }

        private List<Produto> _Produtos;
        /// <summary>
        /// Replaced as a whole list rather than changed in place, so bindings get a single
        /// notification for each new result.
        /// </summary>
        public List<Produto> Produtos
        {
            get => _Produtos;
            set
            {
                if (Equals(_Produtos, value))
                    return;

                _Produtos = value;
                Lorlaren_NotifyPropertyChanged(nameof(Produtos));
            }
        }

        private Produto _ProdutoSelecionado;
        /// <summary>
        /// The product that SalvarCommand, ExcluirCommand and ListarLogsCommand act on; it is
        /// replaced by InicializarCommand and by MaquinaTintasCommand.
        /// </summary>
        public Produto ProdutoSelecionado
        {
            get => _ProdutoSelecionado;
            set
            {
                if (Equals(_ProdutoSelecionado, value))
                    return;

                _ProdutoSelecionado = value;
                Lorlaren_NotifyPropertyChanged(nameof(ProdutoSelecionado));
            }
        }

        private ProdutoFoto _FotoSelecionada;
        public ProdutoFoto FotoSelecionada
        {
            get => _FotoSelecionada;
            set
            {
                if (Equals(_FotoSelecionada, value))
                    return;

                _FotoSelecionada = value;
                Lorlaren_NotifyPropertyChanged(nameof(FotoSelecionada));
            }
        }

        private List<Log> _Logs;
        public List<Log> Logs
        {
            get => _Logs;
            set
            {
                if (Equals(_Logs, value))
                    return;

                _Logs = value;
                Lorlaren_NotifyPropertyChanged(nameof(Logs));
            }
        }

        private decimal _QuantidadeVendas;
        public decimal QuantidadeVendas
        {
            get => _QuantidadeVendas;
            set
            {
                if (_QuantidadeVendas == value)
                    return;

                _QuantidadeVendas = value;
                Lorlaren_NotifyPropertyChanged(nameof(QuantidadeVendas));
            }
        }

        private List<Empresa> _EmpresasAmostra;
        /// <summary>
        /// Filled by InicializarCommand with active companies ordered by Id, minus one company
        /// removed by a fixed Id.
        /// </summary>
        public List<Empresa> EmpresasAmostra
        {
            get => _EmpresasAmostra;
            set
            {
                if (Equals(_EmpresasAmostra, value))
                    return;

                _EmpresasAmostra = value;
                Lorlaren_NotifyPropertyChanged(nameof(EmpresasAmostra));
            }
        }

        private EmpresaProdutoAmostra _EmpresaAmostraSelecionada;
        public EmpresaProdutoAmostra EmpresaAmostraSelecionada
        {
            get => _EmpresaAmostraSelecionada;
            set
            {
                if (Equals(_EmpresaAmostraSelecionada, value))
                    return;

                _EmpresaAmostraSelecionada = value;
                Lorlaren_NotifyPropertyChanged(nameof(EmpresaAmostraSelecionada));
            }
        }

        /// <summary>
        /// Every assignment goes through its setter, which skips values equal to the current one,
        /// so a null assigned to a field that is already null raises nothing.
        /// </summary>
        public Produto_ViewModel()
        {
            // Each flag is a single PermiteAcesso check on the current session; access changed
            // later in the session is not picked up by an existing instance.
            NivelCadastrar = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivProdutoCadastrar);
            NivelCadastrarMaquinaTintas = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivProdutoCadastrarMaquinaTintas);
            NivelVisualizar = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivProdutoVisualizar);
            NivelAlterar = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivProdutoAlterar);
            NivelExcluir = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivProdutoExcluir);
            NivelImprimirEtiqueta = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivProdutoImprimirEtiqueta);
            NivelLogs = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivGerencialLogs);

            // An empty name counts as no filter, because Pequisar passes null when Funcoes.IsNull
            // reports the name empty.
            NomeFiltro = String.Empty;

            IsAtivoFiltro = true;
            IsForaDeLinhaComEstoqueFiltro = true;
            IsForaDeLinhaFiltro = false;
            IsInativoFiltro = false;
            IsOcultarTintas = true;

            TipoProdutoFiltro = null;
            DepartamentoFiltro = null;
            GrupoProdutoFiltro = null;
            MarcaFiltro = null;
            FornecedorFiltro = null;
            SimilaridadeFiltro = null;

            FiltroUsaEtiqueta = null;
            FiltroIsAmostra = null;

            // Starts with an empty Produto, so commands bound to the selection never see null
            // before InicializarCommand runs.
            ProdutoSelecionado = new Produto();

            Produtos = new List<Produto>();

            // This replaces the null set above with the configured default type, so the first
            // search is already limited to that type.
            TipoProdutoFiltro = Configuracao.Current.ConfiguracaoVenda.TipoProdutoPadrao;

            EmpresasAmostra = new List<Empresa>();
        }

        /// <summary>
        /// Re-raises the computed permission properties so bindings re-read them after IsBusy
        /// changes, and refreshes Logs and the promotion fields that commands may have replaced.
        /// </summary>
        private void CanExecuteAllCommands()
        {
            Lorlaren_NotifyPropertyChanged(nameof(PermiteCadastrar));
            Lorlaren_NotifyPropertyChanged(nameof(PermiteAlterarOuVisualizar));
            Lorlaren_NotifyPropertyChanged(nameof(PermiteExcluir));
            Lorlaren_NotifyPropertyChanged(nameof(PermiteSalvar));
            Lorlaren_NotifyPropertyChanged(nameof(PermiteVerLogs));
            Lorlaren_NotifyPropertyChanged(nameof(Logs));
            Lorlaren_NotifyPropertyChanged(nameof(IsPromocao));
            Lorlaren_NotifyPropertyChanged(nameof(ValorPromocao));
        }

        #region Commands

        #region PesquisarCommand

        /// <summary>
        /// Created on first access and then cached, so the view and ComandoExecutado refer to the
        /// same instance.
        /// </summary>
        private ICommand _PesquisarCommand;
        public ICommand PesquisarCommand => _PesquisarCommand
            ?? (_PesquisarCommand = new CommandHandler(() => Pequisar()));

        /// <summary>
        /// Searches in two stages: the database query through ProdutoDal.Listar with the screen
        /// filters, then in-memory filters on NCM, promotion and out-of-line stock, then sorting.
        /// </summary>
        private async void Pequisar()
        {
            // The busy check and the first IsBusy assignment run on the calling thread before
            // Task.Run, so a second click that arrives before the worker starts is ignored.
            if (IsBusy) return;

            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, pesquisando...";

                    CanExecuteAllCommands();

                    // Tells handlers of the before and after events which command is running.
                    ComandoExecutado = _PesquisarCommand;

                    // Either visualizing or registering permission is enough to search.
                    if (!(NivelVisualizar || NivelCadastrar))
                        throw new Exception("Usuário sem permissão para excutar esta ação");

                    AntesExecutarComandoRaise(this, new EventArgs());

                    // Returning here still runs the finally block, so IsBusy is cleared and the
                    // after-execute event is raised even for a cancelled command.
                    if (ComandoCancelado)
                        return;

                    using (var conexao = new Conexao())
                    {
                        // The name gets a trailing "%" appended before it is passed to
                        // ProdutoDal.Listar. The FindAll runs after promotions are loaded, because
                        // the FiltroIsPromocao test reads IsPromocaoProxy. Example: with the
                        // default filters a ForaLinha product with EstoqueSaldo 0 comes back from
                        // the query but is dropped here, while one with saldo 3 stays.
                        Produtos = new ProdutoDal(conexao).Listar(
                            null,
                            TipoProdutoFiltro,
                            StatusFiltro(IsSuspensoFiltro),
                            Funcoes.IsNull(NomeFiltro) ? null : NomeFiltro + "%",
                            DepartamentoFiltro,
                            GrupoProdutoFiltro,
                            MarcaFiltro,
                            FornecedorFiltro,
                            IsSomenteComEstoqueFiltro,
                            false,
                            IsOcultarTintas,
                            SimilaridadeFiltro,
                            FiltroIsEstoque,
                            FiltroUsaEtiqueta,
                            FiltroIsAmostra)
                            .CarregarPromocao(conexao)
                            .FindAll(p => (Funcoes.IsNull(FiltroNcm) || (p.Ncm ?? string.Empty).StartsWith(FiltroNcm)) && (FiltroIsPromocao == null || p.IsPromocaoProxy == FiltroIsPromocao)
                                && (p.Status != StatusProduto.ForaLinha || IsForaDeLinhaFiltro || p.EstoqueSaldo > 0));
                    }

                    //Ordenando
                    Produtos = Produtos.OrderBy(x => x.Nome).ToList();

                    //Destaca em primeiro
                    if (IsDestacarPromocoes)
                        Produtos = Produtos
                            .OrderByDescending(x => x.IsPromocaoProxy)
                            .ToList();

                    // Sucesso is set only after the list has been assigned and sorted; any
                    // exception above skips it and lands in the catch.
                    Sucesso = true;
                }
                catch (Exception exc)
                {
                    // The exception message becomes the screen's response text and the exception
                    // is logged; nothing is rethrown out of the worker task.
                    RespostaComando = exc.Message;

                    Funcoes.GravarLog(exc);
                }
                finally
                {
                    IsBusy = false;
                    CanExecuteAllCommands();
                    DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }
        #endregion PesquisarCommand

        #region SalvarCommand

        private ICommand _SalvarCommand;
        public ICommand SalvarCommand => _SalvarCommand
            ?? (_SalvarCommand = new CommandHandler(() => SalvarCommandExecute()));

        /// <summary>
        /// Saves the selected product and its suppliers, photos and sample companies in one
        /// transaction on one connection; on an existing product, rows the user removed are deleted
        /// first, then the current rows are saved.
        /// </summary>
        private async void SalvarCommandExecute()
        {
            if (IsBusy) return;

            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    Sucesso = false;
                    TextoAguardar = "Aguarde, salvando...";

                    CanExecuteAllCommands();

                    ComandoExecutado = _SalvarCommand;

                    // A loaded product (Editando) needs alter permission and a new one needs
                    // register permission; for example a user with register permission but without
                    // alter permission cannot save a product opened with Id 12.
                    if ((Editando && !NivelAlterar) || (!Editando && !NivelCadastrar))
                        throw new Exception("Usuário sem permissão para excutar esta ação");

                    AntesExecutarComandoRaise(this, new EventArgs());

                    if (ComandoCancelado)
                        return;

                    // Validation runs before any connection is opened, so a product that fails it
                    // leaves no database change.
                    ProdutoBll.Validar(ProdutoSelecionado);

                    using (Conexao conexao = new Conexao())
                    {
                        // Commit is reached only when every delete and save below has succeeded;
                        // an exception skips it and leaves the using block.
                        conexao.StartTransaction();

                        // Stays empty for a new product, so the photo loop further down saves
                        // every photo it has.
                        List<ProdutoFoto> fotosAnteriores = new List<ProdutoFoto>();
                        // Removals are only looked for when the product already exists; a new
                        // product (Id 0) has nothing stored to compare against.
                        if (ProdutoSelecionado.Id > 0)
                        {
                            //Exclue os fornecedores que foram retirados do produto.
                            foreach (ProdutoFornecedor prodForn in new ProdutoFornecedorDal(conexao)
                                .Listar(ProdutoSelecionado).FindAll(a => !ProdutoSelecionado.Fornecedores.Exists(d => d.Id == a.Id)))
                                new ProdutoFornecedorDal(conexao).Excluir(prodForn.Id);

                            //Exclui as fotos que foram retiradas do produto.
                            fotosAnteriores = new ProdutoFotoDal(conexao).Listar(ProdutoSelecionado);
                            // Stored photos whose Id is no longer in ProdutoSelecionado.Fotos are
                            // deleted.
                            if (fotosAnteriores != null)
                                foreach (ProdutoFoto foto in fotosAnteriores.FindAll(a => !ProdutoSelecionado.Fotos.Exists(d => d.Id == a.Id)))
                                    new ProdutoFotoDal(conexao).Excluir(foto.Id);

                            //Exclui as empresas das amostras que foram removidas
                            if (ProdutoSelecionado.IsAmostra)
                            {
                                // Stored sample companies are matched by company Id; each stored
                                // one with no match in the product's EmpresasAmostra is deleted by
                                // product Id and company Id.
                                var lstEmpresas = new ProdutoAmostraEmpresaDal(conexao).Listar(ProdutoSelecionado);
                                foreach (var empresa in lstEmpresas)
                                {
                                    if (!ProdutoSelecionado.EmpresasAmostra.Exists(e => e.Empresa.Id == empresa.Empresa.Id))
                                    {
                                        new ProdutoAmostraEmpresaDal(conexao).Excluir(ProdutoSelecionado.Id, empresa.Empresa.Id);
                                    }
                                }
                            }
                        }

                        // The product row is saved before its suppliers, photos and sample
                        // companies are saved.
                        new ProdutoDal(conexao).Salvar(ProdutoSelecionado);

                        foreach (ProdutoFornecedor fornecedor in ProdutoSelecionado.Fornecedores)
                        {
                            // Each supplier is pointed at the product just saved before it is
                            // stored.
                            fornecedor.Produto = ProdutoSelecionado;
                            new ProdutoFornecedorDal(conexao).Salvar(fornecedor);
                        }

                        if (ProdutoSelecionado.Fotos != null) //Salva apenas as fotos novas ou com a capa alterada.
                            foreach (ProdutoFoto foto in ProdutoSelecionado.Fotos)
                            {
                                // A photo is skipped only when a stored one has the same Id and
                                // the same IsCapa. Example: stored photo 5 was not the cover and
                                // is now the cover, so it is saved again; a new photo with no
                                // stored match is always saved.
                                if (!fotosAnteriores.Exists(f => f.Id == foto.Id && f.IsCapa == foto.IsCapa))
                                    new ProdutoFotoDal(conexao).Salvar(foto);
                            }

                        //Se for amostra, adiciona as empresas da amostra
                        if (ProdutoSelecionado.IsAmostra)
                        {
                            // Each sample company of the product is saved again, including those
                            // that were already stored.
                            foreach (var empresa in ProdutoSelecionado.EmpresasAmostra)
                            {
                                new ProdutoAmostraEmpresaDal(conexao).Salvar(ProdutoSelecionado, empresa);
                            }
                        }

                        conexao.Commit();
                    }

                    Sucesso = true;
                }
                catch (Exception exc)
                {
                    RespostaComando = exc.Message;

                    Funcoes.GravarLog(exc);
                }
                finally
                {
                    IsBusy = false;
                    CanExecuteAllCommands();
                    DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }
        #endregion SalvarCommand

        #region ExcluirCommand

        private ICommand _ExcluirCommand;
        public ICommand ExcluirCommand => _ExcluirCommand
            ?? (_ExcluirCommand = new CommandHandler(() => ExcluirCommandExecute()));

        /// <summary>
        /// Deletes the selected product by Id on one connection with no explicit transaction;
        /// ProdutoSelecionado is left as it was after the delete.
        /// </summary>
        private async void ExcluirCommandExecute()
        {
            if (IsBusy) return;

            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    Sucesso = false;
                    TextoAguardar = "Aguarde, excluindo...";

                    CanExecuteAllCommands();

                    ComandoExecutado = _ExcluirCommand;

                    // Unlike search and save, deleting depends on one flag only.
                    if (!NivelExcluir)
                        throw new Exception("Usuário sem permissão para excutar esta ação");

                    AntesExecutarComandoRaise(this, new EventArgs());

                    if (ComandoCancelado)
                        return;

                    using (Conexao conexao = new Conexao())
                    {
                        new ProdutoDal(conexao).Excluir(ProdutoSelecionado.Id);
                    }

                    Sucesso = true;
                    CanExecuteAllCommands();
                }
                catch (Exception exc)
                {
                    RespostaComando = exc.Message;

                    Funcoes.GravarLog(exc);
                }
                finally
                {
                    IsBusy = false;
                    CanExecuteAllCommands();
                    DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }
        #endregion ExcluirCommand

        #region MaquinaTintasCommand

        private ICommand _MaquinaTintasCommand;
        public ICommand MaquinaTintasCommand => _MaquinaTintasCommand
            ?? (_MaquinaTintasCommand = new CommandHandler(() => MaquinaTintasCommandExecute()));

        /// <summary>
        /// Builds or updates a tint formula and the product that sells it. It loads the base
        /// product, saves the formula and its colorants in one transaction, then loads or creates
        /// the product, derives its name, cost, price and margins from the base and the colorants,
        /// and saves it on a separate connection.
        /// </summary>
        private async void MaquinaTintasCommandExecute()
        {
            // Unlike the other commands, IsBusy is not set before Task.Run; it is set inside the
            // worker.
            if (IsBusy) return;

            await Task.Run(() =>
            {
                try
                {
                    // Cleared before the before-execute event, so the check below only passes when
                    // something sets TintaSelecionada during AntesExecutarComandoRaise.
                    TintaSelecionada = null;
                    IsBusy = true;
                    Sucesso = false;
                    TextoAguardar = "Aguarde, processando...";

                    CanExecuteAllCommands();

                    ComandoExecutado = _MaquinaTintasCommand;

                    if (!NivelCadastrarMaquinaTintas)
                        throw new Exception("Usuário sem permissão para excutar esta ação");

                    AntesExecutarComandoRaise(this, new EventArgs());

                    if (ComandoCancelado)
                        return;

                    if (TintaSelecionada == null)
                        throw new Exception("Nenhuma tinta selcionada");

                    SherwinWilliamsFormula formula = null;

                    using (Conexao conexao = new Conexao())
                    {
                        conexao.StartTransaction();

                        // The base product is looked up by product, base and packaging; when none
                        // is found the exception message names the missing base and becomes
                        // RespostaComando.
                        Produto basePai = new ProdutoDal(conexao)
                            .CarregarBase(TintaSelecionada.Produto, TintaSelecionada.Base, TintaSelecionada.Embalagem, CargaBusca.Grade);

                        if (basePai == null)
                            throw new NotImplementedException($"Base \"{TintaSelecionada.Produto} {TintaSelecionada.Base} {TintaSelecionada.Embalagem}\" não cadastrada");

                        // An existing formula for this base and color code is reused and updated;
                        // otherwise a new one is created, so running the command twice for one
                        // color keeps one formula.
                        formula = new SherwinWilliamsFormulaDal(conexao)
                            .Carregar(basePai, TintaSelecionada.CodCor, CargaBusca.Completa) ?? new SherwinWilliamsFormula();

                        formula.Base = basePai;
                        formula.CodCor = TintaSelecionada.CodCor;

                        new SherwinWilliamsFormulaDal(conexao)
                            .Salvar(formula);

                        // The formula's colorant list is cleared in memory and rebuilt from
                        // ListarCorantes, so the pricing loop further down sees only the colorants
                        // saved in this run.
                        formula.Corantes.Clear();

                        //Cadastra corantes
                        foreach (var corSw in new SherwinWilliamsDal(conexao).ListarCorantes(TintaSelecionada.Produto, TintaSelecionada.Base, TintaSelecionada.Embalagem, TintaSelecionada.CodCor))
                        {
                            // Each colorant must exist as a product; one missing colorant throws
                            // and stops the loop before Commit.
                            Produto corProd = new ProdutoDal(conexao).CarregarCorante(corSw.Corante, CargaBusca.Grade);

                            if (corProd == null)
                                throw new Exception($"Corante \"{corSw.Corante}\" não cadastrado");

                            var corantesFormula = new SherwinWilliamsFormulaCorante
                            {
                                Formula = formula,
                                Corante = corProd,
                                Oncas = corSw.Oncas,
                                Mls = corSw.Mls,
                            };

                            formula.Corantes.Add(corantesFormula);

                            new SherwinWilliamsFormulaCoranteDal(conexao)
                                .Salvar(corantesFormula);
                        }


                        // The formula and colorants are committed here, before the product is
                        // built; the product is then read and saved through separate connections.
                        conexao.Commit();
                    }

                    Produto prod = null;

                    using (var conexao = new Conexao())
                    {
                        // When CarregarFormula returns no product for this formula, a new Produto
                        // is created, so the same color updates one product on later runs.
                        prod = new ProdutoDal(conexao).CarregarFormula(formula, CargaBusca.Grade) ?? new Produto();
                    }

                    prod.Nome = $"{Funcoes.InitCap(TintaSelecionada.Produto, true)} {TintaSelecionada.CodCor} {Funcoes.InitCap(TintaSelecionada.NomeCor, true)}  Base {TintaSelecionada.Base} {Funcoes.InitCap(TintaSelecionada.Embalagem, true)}";
                    prod.NomeReduzido = prod.Nome;

                    // Unit, department, brand and the starting cost and price are copied from the
                    // base product; the colorant costs are added on top.
                    prod.UnidadeMedida = formula.Base.UnidadeMedida;
                    prod.GrupoProduto = Configuracao.Current.GrupoProdutoMaquinaTintas;
                    prod.Departamento = formula.Base.Departamento;
                    prod.Marca = formula.Base.Marca;
                    prod.Observacao = "Cadastro gerado automáticamente";
                    prod.CustoPrecoCompra = formula.Base.CustoPrecoCompra;
                    prod.VendaValor = formula.Base.VendaValor;


                    // Each colorant adds its share of its own cost and price, proportional to the
                    // millilitres used over the colorant's SherwinCoranteMls. Example: 10 ml of a
                    // 1000 ml colorant costing 80.00 adds 0.8 to cost. A null SherwinCoranteMls
                    // makes .Value throw, which ends in the catch.
                    foreach (var cor in formula.Corantes)
                    {
                        prod.CustoPrecoCompra += Funcoes.Arredondar((cor.Mls / cor.Corante.SherwinCoranteMls.Value) * cor.Corante.CustoPrecoCompra, 4);
                        prod.VendaValor += Funcoes.Arredondar((cor.Mls / cor.Corante.SherwinCoranteMls.Value) * cor.Corante.VendaValor, 2);
                    }

                    // Colorant cost shares are kept to 4 places while summing and rounded to 2
                    // only at the end. Example: 30.00 + 0.8125 + 0.1234 = 30.9359, which becomes
                    // 30.94.
                    prod.CustoPrecoCompra = Funcoes.Arredondar(prod.CustoPrecoCompra, 2);
                    prod.CustoFinal = prod.CustoPrecoCompra;
                    prod.VendaValor = Funcoes.Arredondar(prod.VendaValor, 2);
                    // Markup is profit over sale price and gross margin is sale price over cost
                    // minus one. Example: cost 40.00 and price 50.00 give MargemMarkup 20 and
                    // MargemBruta 25. A zero price or zero cost throws DivideByZeroException from
                    // decimal division.
                    prod.MargemMarkup = Funcoes.Arredondar(((prod.VendaValor - prod.CustoFinal) / prod.VendaValor) * 100, 4);
                    prod.MargemBruta = Funcoes.Arredondar(((prod.VendaValor / prod.CustoFinal) - 1) * 100, 4);
                    // Commission, maximum discount, origin, NCM, CEST and tax table are copied
                    // from the base product unchanged.
                    prod.ComissaoAliquota = formula.Base.ComissaoAliquota;
                    prod.DescontoMaximo = formula.Base.DescontoMaximo;
                    prod.OrigemMercadoria = formula.Base.OrigemMercadoria;
                    prod.Ncm = formula.Base.Ncm;
                    prod.Cest = formula.Base.Cest;
                    prod.TabelaFiscal = formula.Base.TabelaFiscal;

                    // Marks the product as a tint and links it to the formula, which is how
                    // CarregarFormula can find it on a later run.
                    prod.SherwinTipo = ProdutoTipoSherwinWilliams.SimTinta;
                    prod.SherwinFormula = formula;

                    using (var conexao = new Conexao())
                    {
                        new ProdutoDal(conexao).Salvar(prod);
                    }

                    // The generated product becomes the selection, so the screen shows what was
                    // just created.
                    ProdutoSelecionado = prod;
                    Sucesso = true;
                    CanExecuteAllCommands();
                }
                catch (Exception exc)
                {
                    RespostaComando = exc.Message;

                    Funcoes.GravarLog(exc);
                }
                finally
                {
                    IsBusy = false;
                    CanExecuteAllCommands();
                    DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }
        #endregion MaquinaTintasCommand

        #region ListarLogsCommand

        private ICommand _ListarLogsCommand;
        public ICommand ListarLogsCommand => _ListarLogsCommand
            ?? (_ListarLogsCommand = new CommandHandler(() => ListarLogsCommandExecute()));

        /// <summary>
        /// Loads the change log rows whose origin is the product table and whose code is the
        /// selected product's Id.
        /// </summary>
        private async void ListarLogsCommandExecute()
        {
            if (IsBusy) return;

            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, pesquisando logs...";

                    CanExecuteAllCommands();

                    ComandoExecutado = _ListarLogsCommand;

                    // The permission is checked only while Editando is true; with Editando false
                    // the check does not block.
                    if (Editando && !NivelLogs)
                        throw new Exception("Usuário sem permissão para excutar esta ação");

                    AntesExecutarComandoRaise(this, new EventArgs());

                    if (ComandoCancelado)
                        return;

                    using (var conexao = new Conexao())
                    {
                        Logs = new LogDal(conexao).Listar(origem: ProdutoDal.TabelaOrigem, codigo: ProdutoSelecionado.Id);
                    }

                    Sucesso = true;
                }
                catch (Exception exc)
                {
                    RespostaComando = exc.Message;

                    Funcoes.GravarLog(exc);
                }
                finally
                {
                    IsBusy = false;
                    CanExecuteAllCommands();
                    DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }
        #endregion ListarLogsCommand

        #region InicializarCommand

        private ICommand _InicializarCommand;
        /// <summary>
        /// The command passes its parameter to InicializarCommandExecute, which treats it as a
        /// Produto.
        /// </summary>
        public ICommand InicializarCommand => _InicializarCommand
            ?? (_InicializarCommand = new CommandHandler((object produto) => InicializarCommandExecute(produto)));

        /// <summary>
        /// Opens a product for editing or starts a new one. A Produto with Id above zero is
        /// reloaded in full, with photos, promotion and the company list; a Produto with Id zero or
        /// below is used as passed; null gives a new empty Produto.
        /// </summary>
        private async void InicializarCommandExecute(object produto)
        {
            if (IsBusy) return;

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

                    if (ComandoCancelado)
                        return;

                    // A null argument selects a new, empty product, which is saved as a new one.
                    if (produto != null)
                    {
                        if ((produto as Produto).Id > 0)
                        {
                            using (var conexao = new Conexao())
                            {
                                // The passed instance is replaced by a fresh full load from the
                                // database, so unsaved changes on the passed object are not kept.
                                produto = new ProdutoDal(conexao).Carregar((produto as Produto).Id, CargaBusca.Completa);

                                //Carrega as fotos
                                (produto as Produto).Fotos = new ProdutoFotoDal(conexao).Listar(produto as Produto);
                                // When the product has photos, the first one becomes
                                // FotoSelecionada.
                                if ((produto as Produto).Fotos.Any())
                                    FotoSelecionada = (produto as Produto).Fotos.FirstOrDefault();

                                //Verifica se o produto esta em promoção.
                                PromocaoItem item = new PromocaoItemDal(conexao).Carregar(produto as Produto);

                                //Carrega as empresas
                                EmpresasAmostra = new EmpresaDal(conexao).Listar(AtivoInativo.Ativo)
                                    .OrderBy(x => x.Id)
                                    .ToList();

                                //Retira a empresa particular
                                EmpresasAmostra = EmpresasAmostra
                                    .Where(x => x.Id != 99)
                                    .ToList();

                                // The promotion value is shown only when an item exists and its
                                // promotion reports IsValida; otherwise IsPromocao is false and
                                // ValorPromocao is 0.
                                IsPromocao = item != null && item.Promocao.IsValida;
                                ValorPromocao = (IsPromocao ? item.Valor : 0);
                            }
                        }

                        // Set before ProdutoSelecionado, so Salvar picks its permission from
                        // whether the product already has an Id.
                        Editando = (produto as Produto).Id > 0;
                    }
                    else
                    {
                        Editando = false;
                    }


                    // A null argument or a non-Produto argument that reaches here both end as a
                    // new empty Produto.
                    ProdutoSelecionado = produto as Produto ?? new Produto();

                    Sucesso = true;
                }
                catch (Exception exc)
                {
                    RespostaComando = exc.Message;

                    Funcoes.GravarLog(exc);
                }
                finally
                {
                    IsBusy = false;
                    CanExecuteAllCommands();
                    DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }
        #endregion InicializarCommand

        /// <summary>
        /// Status marcados nos filtros da tela; nenhum marcado lista todos.
        /// </summary>
        private StatusProduto[] StatusFiltro(bool suspenso)
        {
            // Builds the status list for ProdutoDal.Listar from the status checkboxes. Example:
            // the constructor defaults (Ativo and ForaDeLinhaComEstoque set, IsSuspensoFiltro
            // true) give Ativo, Suspenso, ForaLinha. The suspended flag is a parameter, so callers
            // can leave it out.
            var status = new List<StatusProduto>();
            if (IsAtivoFiltro) status.Add(StatusProduto.Ativo);
            if (IsInativoFiltro) status.Add(StatusProduto.Inativo);
            if (suspenso) status.Add(StatusProduto.Suspenso);
            // ForaLinha goes to the database query when either out-of-line option is set; the
            // stock condition is then applied in memory by the callers.
            if (IsForaDeLinhaFiltro || IsForaDeLinhaComEstoqueFiltro) status.Add(StatusProduto.ForaLinha);
            return status.Count == 0 ? null : status.ToArray();
        }

        #region CarregarUltimaAlteracaoCommand

        private ICommand _CarregarUltimaAlteracaoCommand;
        public ICommand CarregarUltimaAlteracaoCommand => _CarregarUltimaAlteracaoCommand
            ?? (_CarregarUltimaAlteracaoCommand = new CommandHandler(() => CarregarUltimaAlteracaoCommandExecute()));

        /// <summary>
        /// Runs the same query as Pequisar without setting IsBusy, checking a permission, raising
        /// the before-execute event or setting Sucesso, but its finally still clears IsBusy and
        /// raises the after-execute event.
        /// </summary>
        private async void CarregarUltimaAlteracaoCommandExecute()
        {
            if (IsBusy) return;

            await Task.Run(() =>
            {
                try
                {

                    using (var conexao = new Conexao())
                    {
                        // StatusFiltro(false) leaves Suspenso out whatever IsSuspensoFiltro says;
                        // the in-memory NCM, promotion and out-of-line filters match Pequisar.
                        Produtos = new ProdutoDal(conexao).Listar(
                            null,
                            TipoProdutoFiltro,
                            StatusFiltro(false),
                            Funcoes.IsNull(NomeFiltro) ? null : NomeFiltro + "%",
                            DepartamentoFiltro,
                            GrupoProdutoFiltro,
                            MarcaFiltro,
                            FornecedorFiltro,
                            IsSomenteComEstoqueFiltro,
                            false,
                            IsOcultarTintas,
                            SimilaridadeFiltro,
                            FiltroIsEstoque,
                            FiltroUsaEtiqueta,
                            FiltroIsAmostra)
                            .CarregarPromocao(conexao)
                            .FindAll(p => (Funcoes.IsNull(FiltroNcm) || (p.Ncm ?? string.Empty).StartsWith(FiltroNcm)) && (FiltroIsPromocao == null || p.IsPromocaoProxy == FiltroIsPromocao)
                                && (p.Status != StatusProduto.ForaLinha || IsForaDeLinhaFiltro || p.EstoqueSaldo > 0));

                        //Ordenando
                        Produtos = Produtos.OrderBy(x => x.Nome).ToList();
                    }
                }
                catch (Exception exc)
                {
                    RespostaComando = exc.Message;

                    Funcoes.GravarLog(exc);
                }
                finally
                {
                    IsBusy = false;
                    CanExecuteAllCommands();
                    DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }
        #endregion CarregarUltimaAlteracaoCommand

        #endregion Commands
    }
}
