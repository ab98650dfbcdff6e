/*
 * Backs the fiscal report screen: it holds the filters the user picks, raises a change
 * notification for each one, and turns them into a query and a report when a report runs. Imprimir
 * sends the selected id either to ListagemAgrupada, for the ids in Agrupadores, or to
 * ListagemPropria for the document listings. Both first write a readable summary of the active
 * filters with SetarFiltro and create a new DfeRpt in TheReport. They then query through a new
 * Conexao, which is disposed right after, and pass the rows to the matching DfeRpt method.
 * Choosing a product group also reloads the subgroup list from the database.
 */
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Reports.ReportClass;
using Lorlaren.Tools;
using System;
using System.Collections.Generic;
using System.Linq;
using Lorlaren.Business;

namespace Lorlaren.Reports.ViewModel
{
    public sealed class RelatorioFiscal_ViewModel : Relatorio_ViewModel
    {
        #region Construtores

        /// <summary>
        /// Registers the eight reports in Relatorios. The Id is the key every other method switches
        /// on: SetarFiltro picks summary lines by it, Agrupadores maps 59002–59006 to grouping
        /// keys, 59001 turns on Analitico and 59007 selects the entries-against-exits layout.
        /// Adding a report means adding its id in each of these places.
        /// </summary>
        public RelatorioFiscal_ViewModel()
        {
            Relatorios.Add(new Relatorio { Id = 59000, Titulo = "Documentos Emitidos Sintético" });
            Relatorios.Add(new Relatorio { Id = 59001, Titulo = "Documentos Emitidos Analítico" });
            Relatorios.Add(new Relatorio { Id = 59002, Titulo = "Movimentação por Modelo" });
            Relatorios.Add(new Relatorio { Id = 59003, Titulo = "Movimentação por CFOP" });
            Relatorios.Add(new Relatorio { Id = 59004, Titulo = "Movimentação por NCM" });
            Relatorios.Add(new Relatorio { Id = 59005, Titulo = "Movimentação por Marca" });
            Relatorios.Add(new Relatorio { Id = 59006, Titulo = "Movimentação por Empresa" });
            Relatorios.Add(new Relatorio { Id = 59007, Titulo = "Entradas x Saídas" });
        }

        #endregion

        #region Filtros

        /// <summary>
        /// Defaults to the company of the current session, read once when the object is built.
        /// Field initializers run before the constructor body, so Sessao.Current must already hold
        /// an access with a company at that point. Null means no company restriction: both queries
        /// then get null instead of an Empresa.
        /// </summary>
        private int? _FiltroEmpresa = Sessao.Current.Acesso.Empresa.Id;
        /// <summary>
        /// Like every filter setter in this class, it returns early when the new value is == to the
        /// old one, so writing back the same value raises no change notification.
        /// </summary>
        public int? FiltroEmpresa
        {
            get => _FiltroEmpresa;
            set
            {
                if (_FiltroEmpresa == value)
                    return;

                _FiltroEmpresa = value;

                Lorlaren_NotifyPropertyChanged(nameof(FiltroEmpresa));
            }
        }

        /// <summary>
        /// Null leaves the model out of both queries and out of the summary.
        /// </summary>
        private DfeModelo? _FiltroModeloDfe;
        public DfeModelo? FiltroModeloDfe
        {
            get => _FiltroModeloDfe;
            set
            {
                if (_FiltroModeloDfe == value)
                    return;

                _FiltroModeloDfe = value;

                Lorlaren_NotifyPropertyChanged(nameof(FiltroModeloDfe));
            }
        }

        /// <summary>
        /// Only ListagemPropria passes the status to its query. SetarFiltro likewise shows it only
        /// for 59000, 59001 and 59007, the ids that take that path.
        /// </summary>
        private DfeStatus? _FiltroStatusDfe;
        public DfeStatus? FiltroStatusDfe
        {
            get => _FiltroStatusDfe;
            set
            {
                if (_FiltroStatusDfe == value)
                    return;

                _FiltroStatusDfe = value;

                Lorlaren_NotifyPropertyChanged(nameof(FiltroStatusDfe));
            }
        }

        /// <summary>
        /// Starts at the enum's default value. It decides whether ListagemPropria applies the date
        /// range to emission or to operation dates, ListagemAgrupada passes it through as is, and
        /// its description labels the period line of the summary.
        /// </summary>
        private DfePeriodoFiltro _FiltroDfePeriodoFiltro;
        public DfePeriodoFiltro FiltroDfePeriodoFiltro
        {
            get => _FiltroDfePeriodoFiltro;
            set
            {
                if (_FiltroDfePeriodoFiltro == value)
                    return;

                _FiltroDfePeriodoFiltro = value;

                Lorlaren_NotifyPropertyChanged(nameof(FiltroDfePeriodoFiltro));
            }
        }

        /// <summary>
        /// Both dates start at today. The queries stretch the final date to the last tick of its
        /// day, so its time part does not matter.
        /// </summary>
        private DateTime _FiltroDataInicial = DateTime.Today;
        public DateTime FiltroDataInicial
        {
            get => _FiltroDataInicial;
            set
            {
                if (_FiltroDataInicial == value)
                    return;

                _FiltroDataInicial = value;

                Lorlaren_NotifyPropertyChanged(nameof(FiltroDataInicial));
            }
        }

        private DateTime _FiltroDataFinal = DateTime.Today;
        public DateTime FiltroDataFinal
        {
            get => _FiltroDataFinal;
            set
            {
                if (_FiltroDataFinal == value)
                    return;

                _FiltroDataFinal = value;

                Lorlaren_NotifyPropertyChanged(nameof(FiltroDataFinal));
            }
        }

        private Pessoa _FiltroCliente;
        public Pessoa FiltroCliente
        {
            get => _FiltroCliente;
            set
            {
                if (_FiltroCliente == value)
                    return;

                _FiltroCliente = value;

                Lorlaren_NotifyPropertyChanged(nameof(FiltroCliente));
            }
        }

        private GrupoPessoa _FiltroGrupoCliente;
        public GrupoPessoa FiltroGrupoCliente
        {
            get => _FiltroGrupoCliente;
            set
            {
                if (_FiltroGrupoCliente == value)
                    return;

                _FiltroGrupoCliente = value;

                Lorlaren_NotifyPropertyChanged(nameof(FiltroGrupoCliente));
            }
        }

        private Produto _FiltroProduto;
        public Produto FiltroProduto
        {
            get => _FiltroProduto;
            set
            {
                if (_FiltroProduto == value)
                    return;

                _FiltroProduto = value;

                Lorlaren_NotifyPropertyChanged(nameof(FiltroProduto));
            }
        }

        private Departamento _FiltroDepartamento;
        public Departamento FiltroDepartamento
        {
            get => _FiltroDepartamento;
            set
            {
                if (_FiltroDepartamento == value)
                    return;

                _FiltroDepartamento = value;

                Lorlaren_NotifyPropertyChanged(nameof(FiltroDepartamento));
            }
        }

        private Marca _FiltroMarca;
        public Marca FiltroMarca
        {
            get => _FiltroMarca;
            set
            {
                if (_FiltroMarca == value)
                    return;

                _FiltroMarca = value;

                Lorlaren_NotifyPropertyChanged(nameof(FiltroMarca));
            }
        }

        private NaturezaOperacao _FiltroNaturezaOperacao;
        public NaturezaOperacao FiltroNaturezaOperacao
        {
            get => _FiltroNaturezaOperacao;
            set
            {
                if (_FiltroNaturezaOperacao == value)
                    return;

                _FiltroNaturezaOperacao = value;

                Lorlaren_NotifyPropertyChanged(nameof(FiltroNaturezaOperacao));
            }
        }

        /// <summary>
        /// Subgroups of the chosen product group. Only the FiltroGrupoProduto setter fills this
        /// list, and it stays null while no group is chosen.
        /// </summary>
        private List<SubGrupoProduto> _FiltroProdutoListaSubGrupo;
        public List<SubGrupoProduto> FiltroProdutoListaSubGrupo
        {
            get => _FiltroProdutoListaSubGrupo;
            set
            {
                if (_FiltroProdutoListaSubGrupo == value)
                    return;

                _FiltroProdutoListaSubGrupo = value;

                Lorlaren_NotifyPropertyChanged(nameof(FiltroProdutoListaSubGrupo));
            }
        }

        /// <summary>
        /// Cleared whenever the product group changes, so it never keeps a subgroup of an earlier
        /// group.
        /// </summary>
        private SubGrupoProduto _FiltroSubGrupoProduto;
        public SubGrupoProduto FiltroSubGrupoProduto
        {
            get => _FiltroSubGrupoProduto;
            set
            {
                if (_FiltroSubGrupoProduto == value)
                    return;

                _FiltroSubGrupoProduto = value;

                Lorlaren_NotifyPropertyChanged(nameof(FiltroSubGrupoProduto));
            }
        }

        private GrupoProduto _FiltroGrupoProduto;
        public GrupoProduto FiltroGrupoProduto
        {
            get => _FiltroGrupoProduto;
            set
            {
                if (_FiltroGrupoProduto == value)
                    return;

                _FiltroGrupoProduto = value;

                Lorlaren_NotifyPropertyChanged(nameof(FiltroGrupoProduto));

                // These are cleared before the reload, and each clear raises its own notification
                // if it was set. If the query below throws, both stay null rather than showing the
                // old group's subgroups.
                FiltroProdutoListaSubGrupo = null;
                FiltroSubGrupoProduto = null;

                // Setting the group to null stops here with an empty selection and runs no query;
                // setting the same group again returned early above.
                if (_FiltroGrupoProduto != null)
                {
                    // Opens a connection on the setter's thread each time the group changes, and
                    // lists that group's subgroups through SubGrupoProdutoDal.
                    using (var conexao = new Conexao())
                    {
                        FiltroProdutoListaSubGrupo = new SubGrupoProdutoDal(conexao).Listar(_FiltroGrupoProduto);
                    }
                }
            }
        }

        /// <summary>
        /// Appends one "Label: value | " segment per active filter to the given text, in a fixed
        /// order, and only for the report ids listed in each block. The caller trims the trailing
        /// space, so a company 7 alone would end up as "Empresa: 007 |".
        /// </summary>
        private void SetarFiltro(ref string filtro)
        {
            // Empresa
            if (new[] { 59000, 59001, 59007, 59002, 59003, 59004, 59005, 59006 }.Contains(this.RelatorioSelecionado.Id))
            {
                // D3 pads the company id to three digits, so 7 prints as 007.
                if (FiltroEmpresa.HasValue)
                    filtro += $"Empresa: {FiltroEmpresa.Value:D3} | ";
            }

            // Status DFe
            if (new[] { 59000, 59001, 59007 }.Contains(this.RelatorioSelecionado.Id))
            {
                // Enum values print through GetEnumDescription rather than their member names.
                if (FiltroStatusDfe.HasValue)
                    filtro += $"Status: {FiltroStatusDfe.Value.GetEnumDescription()} | ";
            }

            // Periodo
            if (new[] { 59000, 59001, 59007, 59002, 59003, 59004, 59005, 59006 }.Contains(this.RelatorioSelecionado.Id))
            {
                // The period line has no "is set" check, so every report in this class shows it.
                // Its label is the period filter's description, and both dates are formatted as
                // dd/MM/yyyy.
                filtro += $"{FiltroDfePeriodoFiltro.GetEnumDescription()}: {FiltroDataInicial:dd/MM/yyyy} a {FiltroDataFinal:dd/MM/yyyy} | ";
            }

            // Modelo
            if (new[] { 59000, 59001, 59007, 59003, 59004, 59005, 59006 }.Contains(this.RelatorioSelecionado.Id))
            {
                // 59002, the report grouped by model, is left out of this block, so the model
                // filter is not listed for it.
                if (FiltroModeloDfe.HasValue)
                    filtro += $"Modelo: {FiltroModeloDfe.Value.GetEnumDescription()} | ";
            }

            // Cliente
            if (new[] { 59000, 59001, 59007, 59002, 59003, 59004, 59005, 59006 }.Contains(this.RelatorioSelecionado.Id))
            {
                // A null entity makes ?.Id a null int?, and comparing null with 0 is false, so a
                // missing entity, or one with Id 0, adds nothing.
                if (FiltroCliente?.Id > 0)
                    filtro += $"Cliente: {FiltroCliente.RazaoSocial} | ";
            }

            // Grupo de Cliente
            if (new[] { 59000, 59001, 59007, 59002, 59003, 59004, 59005, 59006 }.Contains(this.RelatorioSelecionado.Id))
            {
                if (FiltroGrupoCliente?.Id > 0)
                    filtro += $"Grupo do cliente: {FiltroGrupoCliente.Nome} | ";
            }

            // Marca
            if (new[] { 59000, 59001, 59007, 59002, 59003, 59004, 59006 }.Contains(this.RelatorioSelecionado.Id))
            {
                // 59005, the report grouped by brand, does not list the brand, and the product
                // block below leaves it out too.
                if (FiltroMarca?.Id > 0)
                    filtro += $"Marca: {FiltroMarca.Nome} | ";
            }

            // Departamento
            if (new[] { 59000, 59001, 59007, 59002, 59003, 59004, 59005, 59006 }.Contains(this.RelatorioSelecionado.Id))
            {
                if (FiltroDepartamento?.Id > 0)
                    filtro += $"Departamento: {FiltroDepartamento.Nome} | ";
            }

            // Produto
            if (new[] { 59000, 59001, 59007, 59002, 59003, 59004, 59006 }.Contains(this.RelatorioSelecionado.Id))
            {
                if (FiltroProduto?.Id > 0)
                    filtro += $"Produto: {FiltroProduto.Nome} | ";
            }

            // Grupo de Produtos
            if (new[] { 59000, 59001, 59007, 59002, 59003, 59004, 59005, 59006 }.Contains(this.RelatorioSelecionado.Id))
            {
                // Every fiscal report lists the product group. The subgroup has no line here.
                if (FiltroGrupoProduto?.Id > 0)
                    filtro += $"Grupo de produtos: {FiltroGrupoProduto.Nome} | ";
            }
        }

        #endregion

        #region Relatorios

        /// <summary>
        /// The grouping key of each aggregated report.
        /// </summary>
        private static readonly Dictionary<int, RelatorioFiscalAgrupador> Agrupadores = new Dictionary<int, RelatorioFiscalAgrupador>
        {
            { 59002, RelatorioFiscalAgrupador.Modelo },
            { 59003, RelatorioFiscalAgrupador.Cfop },
            { 59004, RelatorioFiscalAgrupador.Ncm },
            { 59005, RelatorioFiscalAgrupador.Marca },
            { 59006, RelatorioFiscalAgrupador.Empresa },
        };

        /// <summary>
        /// The aggregated reports group; the others list the documents.
        /// </summary>
        protected override void Imprimir(AcaoRelatorio acao)
        {
            // ContainsKey chooses the path: 59002–59006 go to the grouped listing, while 59000,
            // 59001, 59007 and any id missing from the map go to ListagemPropria.
            if (Agrupadores.ContainsKey(RelatorioSelecionado.Id))
                ListagemAgrupada(acao);
            else
                ListagemPropria(acao);
        }

        /// <summary>
        /// Builds the summary, replaces TheReport with a new DfeRpt carrying the requested action
        /// and export path, and sets its parameters. It then loads the documents and hands them to
        /// the layout chosen by id.
        /// </summary>
        public void ListagemPropria(AcaoRelatorio acao)
        {
            string filtro = "";
            SetarFiltro(ref filtro);

            TheReport = new DfeRpt
            {
                Acao = acao,
                PathExportar = PathExportar
            };

            // Trim only drops the trailing space of the last " | ", so the final bar stays.
            TheReport.SetarParametro("Filtros", filtro.Trim());
            // Analitico is true only for 59001; 59000 and 59007 get false.
            TheReport.SetarParametro("Analitico", this.RelatorioSelecionado.Id == 59001);
            List<Dfe> dfes = null;

            using (var conexao = new Conexao())
            {
                var dalDfe = new DfeDal(conexao);
                // Emission or operation dates, as the period filter says; the whole last day counts.
                DateTimeOffset? inicio = FiltroDataInicial.Date, fim = FiltroDataFinal.Date.AddDays(1).AddTicks(-1);
                // With Emissao the range goes to the emission-date arguments and the operation
                // ones get null. Any other period value does the reverse, so exactly one pair
                // restricts the query.
                bool porEmissao = FiltroDfePeriodoFiltro == DfePeriodoFiltro.Emissao;
                // Each single filter is wrapped before the call: a company id becomes an Empresa
                // with only Id set, and the model and the status become one-element arrays. A
                // missing filter stays null, so the query does not restrict on it.
                dfes = dalDfe.Listar(true, FiltroEmpresa.HasValue ? new Empresa { Id = FiltroEmpresa.Value } : null,
                    modelos: FiltroModeloDfe.HasValue ? new[] { FiltroModeloDfe.Value } : null,
                    status: FiltroStatusDfe.HasValue ? new[] { FiltroStatusDfe.Value } : null,
                    emissaoDataI: porEmissao ? inicio : null, emissaoDataF: porEmissao ? fim : null,
                    operacaoDataI: porEmissao ? null : inicio, operacaoDataF: porEmissao ? null : fim,
                    destinatario: FiltroCliente, grupodestinatario: FiltroGrupoCliente, produto: FiltroProduto);
            }

            TheReport.SetarParametro("Titulo", this.RelatorioSelecionado.Titulo);
            // 59007 has its own entries-against-exits layout. Both layouts receive the same
            // document list, built from the same filters.
            if (this.RelatorioSelecionado.Id == 59007)
            {
                (TheReport as DfeRpt).ListagemEntradasXSaidas(dfes);
            }
            else
            {
                (TheReport as DfeRpt).ListagemPropria(dfes);
            }
        }

        /// <summary>
        /// Aggregated listing over the same filters as ListagemPropria, grouped by the selected
        /// report's key (Agrupadores). No Analitico parameter is set here.
        /// </summary>
        public void ListagemAgrupada(AcaoRelatorio acao)
        {
            string filtro = "";
            SetarFiltro(ref filtro);

            TheReport = new DfeRpt
            {
                Acao = acao,
                PathExportar = PathExportar
            };

            TheReport.SetarParametro("Filtros", filtro.Trim());

            List<NotaPropriaAgrupado> registros = null;

            using (var conexao = new Conexao())
            {
                // Indexing Agrupadores throws KeyNotFoundException for an id outside the map,
                // which Imprimir never routes here. The period filter itself is passed, the
                // initial date goes in as set while the final one is stretched to its last tick,
                // and brand, department and product group also reach this query.
                registros = new RelatorioFiscalDal(conexao).ListarAgrupado(Agrupadores[RelatorioSelecionado.Id], FiltroEmpresa.HasValue ? new Empresa { Id = FiltroEmpresa.Value } : null,
                    FiltroModeloDfe.HasValue ? new[] { FiltroModeloDfe.Value } : null, FiltroDfePeriodoFiltro, FiltroDataInicial, FiltroDataFinal.Date.AddDays(1).AddTicks(-1),
                    FiltroCliente, FiltroGrupoCliente, FiltroMarca, FiltroDepartamento, FiltroProduto, FiltroGrupoProduto);
            }

            // The title is set after the query, and the grouped rows then go to
            // DfeRpt.ListagemAgrupada.
            TheReport.SetarParametro("Titulo", this.RelatorioSelecionado.Titulo);
            (TheReport as DfeRpt).ListagemAgrupada(registros);
        }

        #endregion
    }
}
