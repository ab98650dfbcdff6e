/*
 * Builds the purchase-report screen state: filter properties that raise change notifications, a
 * fixed catalogue of reports keyed by numeric Id, and the printing path that turns the selected Id
 * into a query and a report object. Imprimir first calls SetarFiltro to compose a readable summary
 * of the active filters. It then branches on RelatorioSelecionado.Id, opens a short-lived Conexao,
 * loads rows through a DAL and hands them to the matching report class with its title and filter
 * parameters. The Id lists in SetarFiltro and the branches in Imprimir must stay in step with the
 * Ids registered in the constructor, and each branch returns once its report is filled.
 */
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Reports.ReportClass;
using Lorlaren.Tools;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Lorlaren.Reports.ViewModel
{
    /// <summary>
    /// This view model holds the purchase report filters and the list of purchase reports.
    /// Imprimir picks the query and report class from RelatorioSelecionado.Id.
    /// </summary>
    public sealed class RelatorioComercialCompra_ViewModel : Relatorio_ViewModel
    {
        #region Propriedades

        /// <summary>
        /// Filtros
        /// </summary>
        private int? _FiltroEmpresa = Business.Sessao.Current.Acesso.Empresa.Id;
        /// <summary>
        /// Company filter, seeded from the current session's company at construction; when it is
        /// null, every query below passes a null Empresa instead of building one from this Id.
        /// </summary>
        public int? FiltroEmpresa
        {
            get => _FiltroEmpresa;
            // Every setter in this region follows this pattern: an unchanged value returns early,
            // so assigning the same value raises no PropertyChanged.
            set
            {
                if (_FiltroEmpresa == value)
                    return;
                _FiltroEmpresa = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroEmpresa));
            }
        }


        /// <summary>
        /// Both period bounds start at today, so the default period is a single day.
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


        /// <summary>
        /// Queries turn this into the last tick of its day: Date.AddDays(1).AddTicks(-1) on a final
        /// date at midnight yields 23:59:59.9999999 of that same day, so an inclusive upper bound
        /// covers the whole day.
        /// </summary>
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

        private bool? _FiltroIsFiscal = null;
        public bool? FiltroIsFiscal
        {
            get => _FiltroIsFiscal;
            set
            {
                if (_FiltroIsFiscal == value)
                    return;
                _FiltroIsFiscal = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroIsFiscal));
            }
        }

        /// <summary>
        /// Null means no restriction; ListarEntradas inverts the value into isEntradaEstoque, so
        /// true here is sent as false and false is sent as true.
        /// </summary>
        private bool? _FiltroIsEntradaPendente = null;
        public bool? FiltroIsEntradaPendente
        {
            get => _FiltroIsEntradaPendente;
            set
            {
                if (_FiltroIsEntradaPendente == value)
                    return;
                _FiltroIsEntradaPendente = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroIsEntradaPendente));
            }
        }

        /// <summary>
        /// Supplier group; passed to the document and grouped queries as is, and shown in the
        /// filter text only when its Id is positive.
        /// </summary>
        private GrupoPessoa _FiltroGrupoFornecedor = null;
        public GrupoPessoa FiltroGrupoFornecedor
        {
            get => _FiltroGrupoFornecedor;
            set
            {
                if (_FiltroGrupoFornecedor == value)
                    return;
                _FiltroGrupoFornecedor = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroGrupoFornecedor));
            }
        }

        /// <summary>
        /// Supplier; some branches of Imprimir replace a null value with a new Pessoa before
        /// querying, and ListarCompras sends null unless the Id is positive.
        /// </summary>
        private Pessoa _FiltroFornecedor = null;
        public Pessoa FiltroFornecedor
        {
            get => _FiltroFornecedor;
            set
            {
                if (_FiltroFornecedor == value)
                    return;
                _FiltroFornecedor = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroFornecedor));
            }
        }

        private Produto _FiltroProduto = null;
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

        private Departamento _FiltroDepartamento = null;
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

        private Marca _FiltroMarca = null;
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

        /// <summary>
        /// Single DFe model filter; queries receive it as a one-element array, or null when unset.
        /// </summary>
        private DfeModelo? _FiltroModeloDfe = null;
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
        /// Order status filter, used only by the purchase-order query of reports 49001 and 49002.
        /// </summary>
        private CompraPedidoStatus? _FiltroPedidoStatus = null;
        public CompraPedidoStatus? FiltroPedidoStatus
        {
            get => _FiltroPedidoStatus;
            set
            {
                if (_FiltroPedidoStatus == value)
                    return;
                _FiltroPedidoStatus = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroPedidoStatus));
            }
        }

        /// <summary>
        /// Chooses which date the period applies to; with no initializer it starts at the enum's
        /// default value. ListarEntradas uses issue dates only when this equals Emissao and
        /// operation dates otherwise, while ListarCompras passes it through.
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
        /// Subgroup choices for the selected product group; written by the FiltroGrupoProduto
        /// setter and null while no group is chosen.
        /// </summary>
        private List<SubGrupoProduto> _FiltroProdutoListaSubGrupo = null;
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

        private SubGrupoProduto _FiltroSubGrupoProduto = null;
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

        private GrupoProduto _FiltroGrupoProduto = null;
        public GrupoProduto FiltroGrupoProduto
        {
            get => _FiltroGrupoProduto;
            set
            {
                if (_FiltroGrupoProduto == value)
                    return;
                _FiltroGrupoProduto = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroGrupoProduto));
                // Clears the old subgroup list and choice first, so a subgroup of the previous
                // group cannot stay selected; these assignments raise their own notifications.
                FiltroProdutoListaSubGrupo = null;
                FiltroSubGrupoProduto = null;
                // Reloads the subgroup list from the database synchronously inside the setter,
                // opening and disposing a Conexao on each group change; when the group is cleared,
                // the list stays null.
                if (_FiltroGrupoProduto != null)
                {
                    using(Conexao cnn = new Conexao())
                        FiltroProdutoListaSubGrupo = new SubGrupoProdutoDal(cnn).Listar(_FiltroGrupoProduto);
                }
            } 
        }

        /// <summary>
        /// Issuer filter, used only by the transport-document report 49010.
        /// </summary>
        private Pessoa _FiltroEmitente = null;
        public Pessoa FiltroEmitente
        {
            get => _FiltroEmitente;
            set
            {
                if (_FiltroEmitente == value)
                    return;
                _FiltroEmitente = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroEmitente));
            }
        }

        /// <summary>
        /// Product type; applied in memory to the rows of 49001 to 49004, and passed to the grouped
        /// query by every branch that calls ListarCompras.
        /// </summary>
        private TipoProduto? _FiltroTipoProduto = null;
        public TipoProduto? FiltroTipoProduto
        {
            get => _FiltroTipoProduto;
            set
            {
                if (_FiltroTipoProduto == value)
                    return;
                _FiltroTipoProduto = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroTipoProduto));
            }
        }


        #endregion

        /// <summary>
        /// Ids are not registered in numeric order: 49011 and 49013 are added before 49010 and
        /// 49012, so nothing may assume the catalogue is sorted by Id.
        /// </summary>
        public RelatorioComercialCompra_ViewModel()
        {
            #region Compras

            // SetarFiltro and Imprimir match these Ids by literal value, so changing an
            // Id here must be mirrored in both.
            Relatorios.Add(new Relatorio
            {
                Id = 49001,
                Titulo = "Compras - Pedido de compra Sintético"
            });

            Relatorios.Add(new Relatorio
            {
                Id = 49002,
                Titulo = "Compras - Pedido de compra Analítico"
            });

            Relatorios.Add(new Relatorio
            {
                Id = 49003,
                Titulo = "Compras - Entrada de nota fiscal Sintético"
            });

            Relatorios.Add(new Relatorio
            {
                Id = 49004,
                Titulo = "Compras - Entrada de nota fiscal Analítico"
            });

            Relatorios.Add(new Relatorio
            {
                Id = 49005,
                Titulo = "Compras - Entradas por Modelo"
            });

            Relatorios.Add(new Relatorio
            {
                Id = 49006,
                Titulo = "Compras - Entradas por Cfop"
            });

            Relatorios.Add(new Relatorio
            {
                Id = 49007,
                Titulo = "Compras - Entradas por Ncm"
            });

            Relatorios.Add(new Relatorio
            {
                Id = 49008,
                Titulo = "Compras - Entradas por Marca"
            });

            Relatorios.Add(new Relatorio
            {
                Id = 49009,
                Titulo = "Compras - Entradas por Fornecedor"
            });

            Relatorios.Add(new Relatorio
            {
                Id = 49011,
                Titulo = "Compras - Entradas por Similaridade"
            });

            Relatorios.Add(new Relatorio
            {
                Id = 49013,
                Titulo = "Compras - Entradas por Produto"
            });

            Relatorios.Add(new Relatorio
            {
                Id = 49010,
                Titulo = "Compras - Listagem de Conhecimento de Transporte"
            });

            Relatorios.Add(new Relatorio
            {
                Id = 49012,
                Titulo = "Compras - Entradas por Marca (Reduzido)"
            });

            #endregion
        }

        /// <summary>
        /// Appends one "Label: value | " segment per active filter to the caller's string, but only
        /// when the selected Id is in the list beside that filter. For example, with company 7 and
        /// report 49003 the first segment is "Empresa: 007 | ", because D3 pads to three digits.
        /// Report 49013 is in none of the lists, so its summary stays empty.
        /// </summary>
        private void SetarFiltro(ref string filtro)
        {
            if (new int[] { 49001, 49002, 49003, 49004, 49005, 49006, 49007, 49008, 49009, 49011, 49012 }.Contains(RelatorioSelecionado.Id))
            {
                if (FiltroEmpresa.HasValue)
                    filtro += string.Format("Empresa: {0:D3} | ", FiltroEmpresa.Value);
            }

            // The period is always shown for these Ids, since both dates are non-nullable and have
            // no unset state.
            if (new int[] { 49001, 49002, 49003, 49004, 49005, 49006, 49007, 49008, 49009, 49010, 49011, 49012 }.Contains(RelatorioSelecionado.Id))
                filtro += string.Format("Período: {0:dd/MM/yyyy} a {1:dd/MM/yyyy} | ", FiltroDataInicial, FiltroDataFinal);

            if (new int[] { 49001, 49002, 49003, 49004, 49006, 49007, 49008, 49009, 49011, 49012 }.Contains(RelatorioSelecionado.Id))
            {
                if (FiltroModeloDfe.HasValue)
                    filtro += "Modelo: " + FiltroModeloDfe.Value.GetEnumDescription() + " | ";
            }


            // A null object or one with a non-positive Id adds no segment, because the lifted
            // comparison null > 0 is false; the same holds for the checks below.
            if (new int[] { 49001, 49002, 49003, 49004, 49005, 49006, 49007, 49008, 49011, 49012 }.Contains(RelatorioSelecionado.Id))
            {
                if (FiltroFornecedor?.Id > 0)
                    filtro += "Fornecedor: " + FiltroFornecedor.RazaoSocial + " | ";
            }

            if (new int[] { 49001, 49002, 49003, 49004, 49005, 49006, 49007, 49008, 49011, 49012 }.Contains(RelatorioSelecionado.Id))
            {
                if (FiltroGrupoFornecedor?.Id > 0)
                    filtro += "Grupo fornecedor: " + FiltroGrupoFornecedor.Nome + " | ";
            }

            if (new int[] { 49001, 49002, 49003, 49004, 49005, 49006, 49007, 49009, 49011, 49012 }.Contains(RelatorioSelecionado.Id))
            {
                if (FiltroMarca?.Id > 0)
                    filtro += "Marca: " + FiltroMarca.Nome + " | ";
            }

            if (new int[] { 49001, 49002, 49003, 49004, 49005, 49006, 49007, 49008, 49009, 49011, 49012 }.Contains(RelatorioSelecionado.Id))
            {
                if (FiltroDepartamento?.Id > 0)
                    filtro += "Departamento: " + FiltroDepartamento.Nome + " | ";
            }

            // Product and product group appear in the summary only for the order and entry reports
            // 49001 to 49005.
            if (new int[] { 49001, 49002, 49003, 49004, 49005 }.Contains(RelatorioSelecionado.Id))
            {
                if (FiltroProduto?.Id > 0)
                    filtro += "Produto: " + FiltroProduto.Nome + " | ";
            }

            if (new int[] { 49001, 49002, 49003, 49004, 49005 }.Contains(RelatorioSelecionado.Id))
            {
                if (FiltroGrupoProduto?.Id > 0)
                    filtro += "Grupo de produtos: " + FiltroGrupoProduto.Nome + " | ";
            }

            // The issuer segment exists only for 49010.
            if (new int[] { 49010 }.Contains(RelatorioSelecionado.Id))
            {
                if (FiltroEmitente?.Id > 0)
                    filtro += "Emitente: " + FiltroEmitente.RazaoSocial + " | ";
            }

            if (new int[] { 49001, 49002, 49003, 49004, 49005, 49006, 49007, 49008, 49009, 49011, 49012 }.Contains(RelatorioSelecionado.Id))
            {
                if (FiltroTipoProduto.HasValue)
                    filtro += "Tipo Produto: " + FiltroTipoProduto.GetEnumDescription() + " | ";
            }
        }

        /// <summary>
        /// Builds the filter summary first, so it reflects the filters as they were before any
        /// branch below replaces a null supplier. Each branch loads its rows inside a using block,
        /// so the connection is closed before the report is filled, then sets Acao, PathExportar
        /// and the parameters and returns.
        /// </summary>
        protected override void Imprimir(ReportClass.AcaoRelatorio acao)
        {
            string filtro = string.Empty;
            SetarFiltro(ref filtro);

            // Purchase orders: 49001 and 49002 share one query and one report class and differ
            // only in the Analitico parameter, which is true only for 49002.
            if (new int[] { 49001, 49002 }.Contains(RelatorioSelecionado.Id))
            {
                List<CompraPedido> registros;

                using (Conexao cnn = new Conexao())
                {
                    // Orders of the period; the whole last day counts.
                    registros = new CompraPedidoDal(cnn).Listar(FiltroEmpresa.HasValue ? new Empresa { Id = FiltroEmpresa.Value } : null, FiltroPedidoStatus, datai: FiltroDataInicial.Date, dataf: FiltroDataFinal.Date.AddDays(1).AddTicks(-1),
                        fornecedor: FiltroFornecedor, grupofornecedor: FiltroGrupoFornecedor, produto: FiltroProduto);
                }
                TheReport = new CompraPedidoRpt();
                TheReport.Acao = acao;
                TheReport.PathExportar = PathExportar;
                TheReport.SetarParametro("Titulo", RelatorioSelecionado.Titulo);
                // Trim drops the trailing space of the last " | " segment but keeps its bar, so
                // "Empresa: 007 | " becomes "Empresa: 007 |".
                TheReport.SetarParametro("Filtros", filtro.Trim());
                TheReport.SetarParametro("Analitico", RelatorioSelecionado.Id == 49002);

                // The product-type filter is applied in memory after the query, not passed to the
                // DAL: an order is kept when one of its items is of that type.
                if (FiltroTipoProduto.HasValue)
                    registros = registros.Where(x => x.Itens.Exists(i => i.Produto.TipoProduto == FiltroTipoProduto.Value)).ToList();

                (TheReport as CompraPedidoRpt).Listagem(registros);
                return;
            }

            // Received third-party documents: 49003 and 49004 share one query and report class,
            // and Analitico is true only for 49004.
            if (new int[] { 49003, 49004 }.Contains(RelatorioSelecionado.Id))
            {
                // The replacement goes through the setter, so the screen is notified and the new
                // Pessoa stays selected for later prints.
                if (FiltroFornecedor == null)
                    FiltroFornecedor = new Pessoa();

                List<Dfe> registros;
                using (Conexao cnn = new Conexao())
                {
                    // A cleared company lists every company's documents.
                    registros = ListarEntradas(cnn);
                }
                TheReport = new DfeRpt();
                TheReport.Acao = acao;
                TheReport.PathExportar = PathExportar;
                TheReport.SetarParametro("Titulo", RelatorioSelecionado.Titulo);
                TheReport.SetarParametro("Filtros", filtro.Trim());
                TheReport.SetarParametro("Analitico", RelatorioSelecionado.Id == 49004);

                // Items with a null Produto compare as null and never match the chosen type.
                if (FiltroTipoProduto.HasValue)
                    registros = registros.Where(x => x.Itens.Exists(i => i.Produto?.TipoProduto == FiltroTipoProduto.Value)).ToList();

                (TheReport as DfeRpt).ListagemTerceiros(registros);
                return;
            }

            // Purchases by supplier, grouped by the document issuer through ListarCompras.
            if (new int[] { 49009 }.Contains(RelatorioSelecionado.Id))
            {
                if (FiltroFornecedor == null)
                    FiltroFornecedor = new Pessoa();

                List<NotaTerceiroAgrupado> registros;
                using (Conexao cnn = new Conexao())
                {
                    registros = ListarCompras(cnn, RelatorioComprasAgrupador.Emitente);
                }

                TheReport = new RelatorioComercialCompraRpt();
                TheReport.Acao = acao;
                TheReport.PathExportar = PathExportar;
                TheReport.SetarParametro("Titulo", RelatorioSelecionado.Titulo);
                TheReport.SetarParametro("Percentual", RelatorioSelecionado.Titulo);
                TheReport.SetarParametro("Filtros", filtro.Trim());

                (TheReport as RelatorioComercialCompraRpt).Listagem(registros);
                return;
            }

            if (new int[] { 49010 }.Contains(RelatorioSelecionado.Id))
            {
                // Dates use the same inclusive range as the other branches; the supplier, model
                // and product filters play no part in this query.
                List<ConhecimentoTransporte> conhecimentos;
                using (Conexao cnn = new Conexao())
                {
                    // Transport documents are filtered by issuer and never by supplier. A null
                    // issuer applies no filter.
                    conhecimentos = new Core.Dal.ConhecimentoTransporteDal(cnn).Listar(FiltroEmpresa.HasValue ? new Empresa { Id = FiltroEmpresa.Value } : null, FiltroEmitente, FiltroDataInicial.Date, FiltroDataFinal.Date.AddDays(1).AddTicks(-1));
                }

                TheReport = new ConhecimentoTransporteRpt();
                TheReport.Acao = acao;
                TheReport.PathExportar = PathExportar;
                TheReport.SetarParametro("Titulo", RelatorioSelecionado.Titulo);
                TheReport.SetarParametro("Filtros", filtro.Trim());

                (TheReport as ConhecimentoTransporteRpt).Listagem(conhecimentos);
                return;
            }

            // Purchases by product, grouped through ListarCompras with the Produto key and filled
            // into the same report class as 49009.
            if (new int[] { 49013 }.Contains(RelatorioSelecionado.Id))
            {
                if (FiltroFornecedor == null)
                    FiltroFornecedor = new Pessoa();

                List<NotaTerceiroAgrupado> registros;
                using (Conexao cnn = new Conexao())
                {
                    registros = ListarCompras(cnn, RelatorioComprasAgrupador.Produto);
                }
                TheReport = new RelatorioComercialCompraRpt();
                TheReport.Acao = acao;
                TheReport.PathExportar = PathExportar;
                TheReport.SetarParametro("Filtros", filtro.Trim());

                (TheReport as RelatorioComercialCompraRpt).Listagem(registros);
                return;
            }

            // The remaining Ids map to a grouping key. An Id matched by no case leaves agrupador
            // null, so no query runs and the report is filled from the empty list created here.
            List<NotaTerceiroAgrupado> registrosAgrupados = new List<NotaTerceiroAgrupado>();
            string tituloAuxiliar = null;
            RelatorioComprasAgrupador? agrupador = null;
            switch (RelatorioSelecionado.Id)
            {
                case 49005:
                    tituloAuxiliar = "Modelo";
                    agrupador = RelatorioComprasAgrupador.Modelo;
                    break;
                case 49006:
                    tituloAuxiliar = "CFOP";
                    agrupador = RelatorioComprasAgrupador.Cfop;
                    break;
                case 49007:
                    tituloAuxiliar = "NCM";
                    agrupador = RelatorioComprasAgrupador.Ncm;
                    break;
                // 49008 and 49012 use the same key and report class; in this method only the title
                // taken from RelatorioSelecionado tells them apart.
                case 49008:
                case 49012:
                    tituloAuxiliar = "Marca";
                    agrupador = RelatorioComprasAgrupador.Marca;
                    break;
                case 49011:
                    tituloAuxiliar = "Similaridade";
                    agrupador = RelatorioComprasAgrupador.Similaridade;
                    break;
            }

            // The product type, when chosen, is applied by the grouped query itself.
            if (agrupador.HasValue)
            {
                using (Conexao cnn = new Conexao())
                {
                    registrosAgrupados = ListarCompras(cnn, agrupador.Value);
                }
            }

            TheReport = new RelatorioComercialCompraRpt();
            TheReport.Acao = acao;
            TheReport.PathExportar = PathExportar;
            TheReport.SetarParametro("Titulo", RelatorioSelecionado.Titulo);
            TheReport.SetarParametro("Percentual", RelatorioSelecionado.Titulo);
            TheReport.SetarParametro("Filtros", filtro.Trim());

            (TheReport as RelatorioComercialCompraRpt).Listagem(registrosAgrupados);
            return;
        }

        /// <summary>
        /// Third-party documents received, with the screen's filters. The whole last day counts.
        /// </summary>
        private List<Dfe> ListarEntradas(Conexao cnn)
        {
            // Both bounds are converted implicitly to DateTimeOffset, which for these local or
            // unspecified dates takes the machine's local offset.
            DateTimeOffset? inicio = FiltroDataInicial.Date, fim = FiltroDataFinal.Date.AddDays(1).AddTicks(-1);
            // Only one pair of bounds is sent: issue dates when the period mode is Emissao,
            // otherwise operation dates, with the other pair left null.
            bool porEmissao = FiltroDfePeriodoFiltro == DfePeriodoFiltro.Emissao;
            // For example, FiltroIsEntradaPendente true sends isEntradaEstoque false, false sends
            // true and null sends null; the first argument is a fixed false and the load depth is
            // CargaBusca.Completa.
            return new DfeDal(cnn).Listar(false, FiltroEmpresa.HasValue ? new Empresa { Id = FiltroEmpresa.Value } : null, modelos: FiltroModeloDfe.HasValue ? new[] { FiltroModeloDfe.Value } : null,
                emissaoDataI: porEmissao ? inicio : null, emissaoDataF: porEmissao ? fim : null,
                operacaoDataI: porEmissao ? null : inicio, operacaoDataF: porEmissao ? null : fim,
                emitente: FiltroFornecedor, grupoemitente: FiltroGrupoFornecedor, produto: FiltroProduto,
                isEntradaEstoque: FiltroIsEntradaPendente.HasValue ? !FiltroIsEntradaPendente.Value : (bool?)null, carga: CargaBusca.Completa);
        }

        /// <summary>
        /// Purchases grouped by the given key, with the screen's filters.
        /// </summary>
        private List<NotaTerceiroAgrupado> ListarCompras(Conexao cnn, RelatorioComprasAgrupador agrupador)
        {
            // Sends every screen filter to one grouped query: the supplier goes as null unless its
            // Id is positive, the model as a one-element array or null, and the period end as the
            // last tick of the final day.
            return new RelatorioComercialCompraDal(cnn).ListarCompras(agrupador, FiltroEmpresa.HasValue ? new Empresa { Id = FiltroEmpresa.Value } : null, FiltroModeloDfe.HasValue ? new[] { FiltroModeloDfe.Value } : null, FiltroDfePeriodoFiltro,
                FiltroDataInicial, FiltroDataFinal.Date.AddDays(1).AddTicks(-1), FiltroFornecedor?.Id > 0 ? FiltroFornecedor : null, FiltroGrupoFornecedor, FiltroMarca, FiltroDepartamento,
                FiltroProduto, FiltroGrupoProduto, FiltroTipoProduto);
        }
    }
}
