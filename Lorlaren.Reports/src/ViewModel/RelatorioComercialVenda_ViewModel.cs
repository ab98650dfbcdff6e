/*
 * Drives the commercial report screen. It offers a list of report ids, holds the filter values the
 * window binds to, and turns the selected report and those values into a filled report object. The
 * constructor fills Relatorios and reads the session's access levels, which can lock the
 * comissionado filter to the user's own seller. Imprimir, or the Excel command on a background
 * task, calls Gerar. Gerar writes a summary of the filters that apply to the selected id, then
 * switches on that id to load data through DAL classes, each inside its own Conexao, and passes it
 * to a report object kept in TheReport. ListarAgrupado and ListarAnalise serve the grouped and
 * two-period reports, and RelatorioSelecionado must be set before Gerar runs.
 */
using ClosedXML.Excel;
using Lorlaren.Business;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Reports.ReportClass;
using Lorlaren.Tools;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Lorlaren.Reports.ViewModel
{
    /// <summary>
    /// Relatorios, RelatorioSelecionado, IsBusy, IsNotBusy, TheReport, PathExportar and
    /// Lorlaren_NotifyPropertyChanged are not declared here, so they come from Relatorio_ViewModel.
    /// The sealed class only adds the report list, the filters and the code that builds each
    /// report.
    /// </summary>
    public sealed class RelatorioComercialVenda_ViewModel : Relatorio_ViewModel
    {
        #region Parametros
        /// <summary>
        /// Backing field starts at false, so a user without the access level never makes the setter
        /// run past its early return.
        /// </summary>
        private bool _NivelVerOutrasEmpresas;
        /// <summary>
        /// Private because only the constructor sets it, from the session's access levels. The
        /// setter also raises a change for PermiteVerOutrasEmpresas, which is computed and has no
        /// setter of its own, so a binding to it would otherwise not refresh when the level
        /// changes.
        /// </summary>
        private bool NivelVerOutrasEmpresas
        {
            get { return _NivelVerOutrasEmpresas; }
            set
            {
                // An equal value returns before any notification, so setting the same level twice
                // raises nothing.
                if (_NivelVerOutrasEmpresas == value) return;
                _NivelVerOutrasEmpresas = value;
                Lorlaren_NotifyPropertyChanged("PermiteVerOutrasEmpresas");
                Lorlaren_NotifyPropertyChanged();
            }
        }

        private bool _NivelVerVendaOutrosVendedores;
        /// <summary>
        /// Same shape as NivelVerOutrasEmpresas: a private, constructor-set access level whose
        /// setter also announces the computed PermiteVerVendaOutrosVendedores.
        /// </summary>
        private bool NivelVerVendaOutrosVendedores
        {
            get { return _NivelVerVendaOutrosVendedores; }
            set
            {
                if (_NivelVerVendaOutrosVendedores == value) return;
                _NivelVerVendaOutrosVendedores = value;
                Lorlaren_NotifyPropertyChanged("PermiteVerVendaOutrosVendedores");
                Lorlaren_NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// True only when the session grants the level and IsNotBusy is true at the moment the
        /// binding reads it. For example, a user with the level sees false while a report is
        /// flagged as running.
        /// </summary>
        public bool PermiteVerOutrasEmpresas => IsNotBusy && NivelVerOutrasEmpresas;
        /// <summary>
        /// Depends on the access level alone, with no busy check, unlike PermiteVerOutrasEmpresas.
        /// </summary>
        public bool PermiteVerVendaOutrosVendedores => NivelVerVendaOutrosVendedores;

        /// <summary>
        /// Every parameter and filter property below follows one pattern: compare with the backing
        /// field, return on equality, otherwise store and notify. A maintainer adding a property
        /// should keep the early return so that rebinding an unchanged value raises no change
        /// event.
        /// </summary>
        private bool _ParametroIsAgruparEmpresa;
        public bool ParametroIsAgruparEmpresa
        {
            get { return _ParametroIsAgruparEmpresa; }
            set
            {
                if (_ParametroIsAgruparEmpresa == value) return;
                _ParametroIsAgruparEmpresa = value;
                Lorlaren_NotifyPropertyChanged();
            }
        }

        private bool _ParametroIsExibirMargem;
        public bool ParametroIsExibirMargem
        {
            get { return _ParametroIsExibirMargem; }
            set
            {
                if (_ParametroIsExibirMargem == value) return;
                _ParametroIsExibirMargem = value;
                Lorlaren_NotifyPropertyChanged();
            }
        }

        private bool _ParametroIsExibirEmbalagem;
        public bool ParametroIsExibirEmbalagem
        {
            get { return _ParametroIsExibirEmbalagem; }
            set
            {
                if (_ParametroIsExibirEmbalagem == value) return;
                _ParametroIsExibirEmbalagem = value;
                Lorlaren_NotifyPropertyChanged();
            }
        }

        private bool _ParametroIsIncluirDevolucoes;
        /// <summary>
        /// Read by Gerar in two places. It appears as "Incluir devoluções: Sim/Não" in the summary
        /// of the sales and grouped reports, and for reports 39000 and 39001 it turns on
        /// IsExibirValorVenedor, but only together with a comissionado whose Id is above zero.
        /// </summary>
        public bool ParametroIsIncluirDevolucoes
        {
            get { return _ParametroIsIncluirDevolucoes; }
            set
            {
                if (_ParametroIsIncluirDevolucoes == value) return;
                _ParametroIsIncluirDevolucoes = value;
                Lorlaren_NotifyPropertyChanged();
            }
        }

        #endregion

        /// <summary>
        /// Construtor padrão para carregar lista de relatórios
        /// e nivel de acesso a empresas e vendedores.
        /// </summary>
        public RelatorioComercialVenda_ViewModel()
        {
            // Adiciona item da lista de relatórios
            Relatorios.Add(new Relatorio { Id = 39000, Titulo = "Vendas - Listagem Sintética" });
            // The order of these Add calls is the order of the list, not the order of the ids; for
            // example 39021 follows 39005. Gerar's switch and every id array in the filter summary
            // match on Id, so a new entry needs a case in the switch and its id in each array
            // whose filter it should show.
            Relatorios.Add(new Relatorio { Id = 39001, Titulo = "Vendas - Listagem Analítica" });
            Relatorios.Add(new Relatorio { Id = 39002, Titulo = "Vendas - Saldo por Vendedor" });
            Relatorios.Add(new Relatorio { Id = 39003, Titulo = "Vendas - Saldo por Marca" });
            Relatorios.Add(new Relatorio { Id = 39004, Titulo = "Vendas - Saldo por Produto" });
            Relatorios.Add(new Relatorio { Id = 39005, Titulo = "Vendas - Saldo por Grupo de Produto" });
            Relatorios.Add(new Relatorio { Id = 39021, Titulo = "Vendas - Saldo por Subgrupo de Produto" });
            Relatorios.Add(new Relatorio { Id = 39015, Titulo = "Vendas - Saldo por Parceiro" });
            Relatorios.Add(new Relatorio { Id = 39017, Titulo = "Vendas - Saldo por Empresa" });
            Relatorios.Add(new Relatorio { Id = 39022, Titulo = "Vendas - Saldo por Departamento" });
            Relatorios.Add(new Relatorio { Id = 39027, Titulo = "Vendas - Saldo por Forma de Cobrança" });
            Relatorios.Add(new Relatorio { Id = 39028, Titulo = "Vendas - Saldo por Grupo e Subgrupo de Produto" });
            Relatorios.Add(new Relatorio { Id = 39035, Titulo = "Vendas - Saldo por Indicação" });
            // Devolução entries mirror the sales ones but take their data from return queries:
            // 39007 and 39008 share one listing case, and the others call ListarAgrupado with
            // devolucao set to true.
            Relatorios.Add(new Relatorio { Id = 39007, Titulo = "Devolução - Listagem Sintética" });
            Relatorios.Add(new Relatorio { Id = 39008, Titulo = "Devolução - Listagem Analítica" });
            Relatorios.Add(new Relatorio { Id = 39009, Titulo = "Devolução - Saldo por Vendedor" });
            Relatorios.Add(new Relatorio { Id = 39010, Titulo = "Devolução - Saldo por Marca" });
            Relatorios.Add(new Relatorio { Id = 39011, Titulo = "Devolução - Saldo por Produto" });
            Relatorios.Add(new Relatorio { Id = 39012, Titulo = "Devolução - Saldo por Grupo de Produto" });
            Relatorios.Add(new Relatorio { Id = 39016, Titulo = "Devolução - Saldo por Parceiro" });
            Relatorios.Add(new Relatorio { Id = 39018, Titulo = "Devolução - Saldo por Empresa" });
            Relatorios.Add(new Relatorio { Id = 39023, Titulo = "Devolução - Saldo por Subgrupo de Produto" });
            Relatorios.Add(new Relatorio { Id = 39024, Titulo = "Devolução - Saldo por Departamento" });
            Relatorios.Add(new Relatorio { Id = 39029, Titulo = "Devolução - Saldo por Grupo e Subgrupo de Produto" });
            // 39006, 39030 and 39031 work from FiltroDias instead of a date range. Gerar adds
            // "Dias" to their summary, and 39006 is the one report whose summary leaves out the
            // period.
            Relatorios.Add(new Relatorio { Id = 39006, Titulo = "Vendas - Produtos não vendidos a mais de ... dias" });
            Relatorios.Add(new Relatorio { Id = 39030, Titulo = "Vendas - Parceiros não venderam a mais de ... dias" });
            Relatorios.Add(new Relatorio { Id = 39031, Titulo = "Vendas - Parceiros não compraram a mais de ... dias" });
            // The four Entregas reports build EntregaRpt or VendaItemRpt objects. Their queries
            // end at the last tick of the final day instead of midnight after it.
            Relatorios.Add(new Relatorio { Id = 39013, Titulo = "Entregas - Entregas Pendentes" });
            Relatorios.Add(new Relatorio { Id = 39014, Titulo = "Entregas - Entregas Realizadas" });
            Relatorios.Add(new Relatorio { Id = 39032, Titulo = "Entregas - Entregas Pendentes de Nota" });
            Relatorios.Add(new Relatorio { Id = 39033, Titulo = "Entregas - Programado x Não Programado" });
            // Both bonificação entries share one case, and the only difference between them is the
            // Analitico parameter set to true for 39020.
            Relatorios.Add(new Relatorio { Id = 39019, Titulo = "Bonificações - Listagem Sintética" });
            Relatorios.Add(new Relatorio { Id = 39020, Titulo = "Bonificações - Listagem Analítica" });
            Relatorios.Add(new Relatorio { Id = 39025, Titulo = "Vendas - Análise de Sortimento" });
            Relatorios.Add(new Relatorio { Id = 39026, Titulo = "Vendas - Análise de Contribuição" });
            // The last entry, 39034, is the only report that reads the three sales-visibility
            // flags and counts calendar months in the period.
            Relatorios.Add(new Relatorio { Id = 39034, Titulo = "Vendas - Estatística de Estoque dos Produtos Vendidos em X Meses" });

            //Carrega nivel de acesso
            NivelVerOutrasEmpresas = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivVendaVerOutrasEmpresas);
            NivelVerVendaOutrosVendedores = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivVendaVerOutrosVendedores);
            // These explicit notifications cover the case the setters skip. If PermiteAcesso
            // returns false, the backing field is already false, the setter returns early and
            // raises nothing, so only these two calls announce the computed properties.
            Lorlaren_NotifyPropertyChanged("PermiteVerOutrasEmpresas");
            Lorlaren_NotifyPropertyChanged("PermiteVerVendaOutrosVendedores");
            // Field initializers such as FiltroEmpresa run before this body, so by now the session
            // has already supplied the company. Here a user without the other-sellers level gets
            // the session user's Vendedor as the comissionado filter. Every query and summary in
            // Gerar that reads FiltroComissionado then starts from that person.
            if (!PermiteVerVendaOutrosVendedores) FiltroComissionado = Sessao.Current.Acesso.Usuario.Vendedor;
        }

        #region Filtros

        // Inicializa filtro data inicial e final como a data atual
        private DateTime _FiltroDataInicial = DateTime.Today;
        public DateTime FiltroDataInicial
        {
            get { return _FiltroDataInicial; }
            set
            {
                if (_FiltroDataInicial == value) return;
                _FiltroDataInicial = value;
                Lorlaren_NotifyPropertyChanged();
            }
        }

        private DateTime _FiltroDataFinal = DateTime.Today;
        /// <summary>
        /// Gerar never passes FiltroDataFinal as it is. Most queries receive
        /// FiltroDataFinal.AddDays(1), so a final day D ends at midnight after D, and the Entregas
        /// and Bonificação reports receive AddDays(1).AddTicks(-1), the last tick of D. Both keep
        /// every time of the final day.
        /// </summary>
        public DateTime FiltroDataFinal
        {
            get { return _FiltroDataFinal; }
            set
            {
                if (_FiltroDataFinal == value) return;
                _FiltroDataFinal = value;
                Lorlaren_NotifyPropertyChanged();
            }
        }

        private DateTime? _FiltroDataInicialP2;
        /// <summary>
        /// The second period is read only by report 39025. Its summary line and its second query
        /// both need FiltroDataInicialP2 and FiltroDataFinalP2 set; with only one of them set,
        /// period 2 is skipped entirely.
        /// </summary>
        public DateTime? FiltroDataInicialP2
        {
            get { return _FiltroDataInicialP2; }
            set
            {
                if (_FiltroDataInicialP2 == value) return;
                _FiltroDataInicialP2 = value;
                Lorlaren_NotifyPropertyChanged();
            }
        }

        private DateTime? _FiltroDataFinalP2;
        public DateTime? FiltroDataFinalP2
        {
            get { return _FiltroDataFinalP2; }
            set
            {
                if (_FiltroDataFinalP2 == value) return;
                _FiltroDataFinalP2 = value;
                Lorlaren_NotifyPropertyChanged();
            }
        }

        // Inicializa com o tipo de venda normal
        private TipoVenda? _FiltroTipoVenda = TipoVenda.Venda;
        /// <summary>
        /// Null means no tipo filter. The value goes to the sales query of 39000 and 39001 and to
        /// both analysis queries, and only those two listings show it in the summary.
        /// </summary>
        public TipoVenda? FiltroTipoVenda
        {
            get { return _FiltroTipoVenda; }
            set
            {
                if (_FiltroTipoVenda == value) return;
                _FiltroTipoVenda = value;
                Lorlaren_NotifyPropertyChanged();
            }
        }

        // Inicializa com status finalizada
        private StatusVenda? _FiltroStatusVenda = StatusVenda.Faturado;
        /// <summary>
        /// The default makes the listings, the analysis reports and 39034 start from Faturado
        /// sales; null lifts the status condition from those queries.
        /// </summary>
        public StatusVenda? FiltroStatusVenda
        {
            get { return _FiltroStatusVenda; }
            set
            {
                if (_FiltroStatusVenda == value) return;
                _FiltroStatusVenda = value;
                Lorlaren_NotifyPropertyChanged();
            }
        }

        private FormaCobranca _FiltroFormaCobranca;
        /// <summary>
        /// The static Equals returns true when both sides are null and otherwise defers to the
        /// type's own Equals, so reselecting an equal object raises no change. In Gerar the summary
        /// shows this filter only when Id is above zero, while the sale filter applies whenever the
        /// value is not null.
        /// </summary>
        public FormaCobranca FiltroFormaCobranca
        {
            get { return _FiltroFormaCobranca; }
            set
            {
                if (Equals(_FiltroFormaCobranca, value)) return;
                _FiltroFormaCobranca = value;
                Lorlaren_NotifyPropertyChanged();
            }
        }

        private CondicaoPagamento _FiltroCondicaoPagamento;
        /// <summary>
        /// Same rule as FiltroFormaCobranca: summary line only for Id above zero, sale removal
        /// whenever not null, and both only for 39000 and 39001.
        /// </summary>
        public CondicaoPagamento FiltroCondicaoPagamento
        {
            get { return _FiltroCondicaoPagamento; }
            set
            {
                if (Equals(_FiltroCondicaoPagamento, value)) return;
                _FiltroCondicaoPagamento = value;
                Lorlaren_NotifyPropertyChanged();
            }
        }

        // Inicializa filtro de empresa como a empresa do usuário
        private int? _FiltroEmpresa = Sessao.Current.Acesso.Empresa.Id;
        /// <summary>
        /// Null means every company: each query then receives null instead of new Empresa { Id =
        /// ... }. The summary pads the id to three digits with D3, so 7 prints as "Empresa: 007".
        /// </summary>
        public int? FiltroEmpresa
        {
            get { return _FiltroEmpresa; }
            set
            {
                if (_FiltroEmpresa == value) return;
                _FiltroEmpresa = value;
                Lorlaren_NotifyPropertyChanged();
            }
        }

        // Inicializa com status finalizada
        private StatusDevolucao? _FiltroStatusDevolucao = StatusDevolucao.Finalizado;
        /// <summary>
        /// Used only by the return queries of 39000 and 39001, and by the returns listing 39007 and
        /// 39008. The default limits those returns to Finalizado ones.
        /// </summary>
        public StatusDevolucao? FiltroStatusDevolucao
        {
            get { return _FiltroStatusDevolucao; }
            set
            {
                if (_FiltroStatusDevolucao == value) return;
                _FiltroStatusDevolucao = value;
                Lorlaren_NotifyPropertyChanged();
            }
        }

        private bool? _FiltroIsFiscal;
        /// <summary>
        /// Filters the loaded sales on IsFiscal in 39000 and 39001, and the summary labels this
        /// value "Programado", not "Fiscal".
        /// </summary>
        public bool? FiltroIsFiscal
        {
            get { return _FiltroIsFiscal; }
            set
            {
                if (_FiltroIsFiscal == value) return;
                _FiltroIsFiscal = value;
                Lorlaren_NotifyPropertyChanged();
            }
        }

        private bool? _FiltroProdutosAmostras;
        /// <summary>
        /// Reaches a query only in 39034, as isAmostra, although the summary shows it for the
        /// listing and vendedor reports too.
        /// </summary>
        public bool? FiltroProdutosAmostras
        {
            get { return _FiltroProdutosAmostras; }
            set
            {
                if (_FiltroProdutosAmostras == value) return;
                _FiltroProdutosAmostras = value;
                Lorlaren_NotifyPropertyChanged();
            }
        }

        private Pessoa _FiltroComissionado;
        /// <summary>
        /// Goes to the sales and returns queries and to ListarAgrupado. An Id above zero also turns
        /// on the seller-value parameter of both listing reports.
        /// </summary>
        public Pessoa FiltroComissionado
        {
            get { return _FiltroComissionado; }
            set
            {
                if (Equals(_FiltroComissionado, value)) return;
                _FiltroComissionado = value;
                Lorlaren_NotifyPropertyChanged();
            }
        }

        private Pessoa _FiltroCliente;
        public Pessoa FiltroCliente
        {
            get { return _FiltroCliente; }
            set
            {
                if (Equals(_FiltroCliente, value)) return;
                _FiltroCliente = value;
                Lorlaren_NotifyPropertyChanged();
            }
        }

        private GrupoPessoa _FiltroGrupoCliente;
        public GrupoPessoa FiltroGrupoCliente
        {
            get { return _FiltroGrupoCliente; }
            set
            {
                if (Equals(_FiltroGrupoCliente, value)) return;
                _FiltroGrupoCliente = value;
                Lorlaren_NotifyPropertyChanged();
            }
        }

        private GrupoPessoa _FiltroGrupoFornecedor;
        public GrupoPessoa FiltroGrupoFornecedor
        {
            get { return _FiltroGrupoFornecedor; }
            set
            {
                if (Equals(_FiltroGrupoFornecedor, value)) return;
                _FiltroGrupoFornecedor = value;
                Lorlaren_NotifyPropertyChanged();
            }
        }

        private Pessoa _FiltroFornecedor;
        public Pessoa FiltroFornecedor
        {
            get { return _FiltroFornecedor; }
            set
            {
                if (Equals(_FiltroFornecedor, value)) return;
                _FiltroFornecedor = value;
                Lorlaren_NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Passed to the DAL in most reports. 39034 also compares it by Id against each loaded
        /// product.
        /// </summary>
        private Produto _FiltroProduto;
        public Produto FiltroProduto
        {
            get { return _FiltroProduto; }
            set
            {
                if (Equals(_FiltroProduto, value)) return;
                _FiltroProduto = value;
                Lorlaren_NotifyPropertyChanged();
            }
        }

        private Departamento _FiltroDepartamento;
        public Departamento FiltroDepartamento
        {
            get { return _FiltroDepartamento; }
            set
            {
                if (Equals(_FiltroDepartamento, value)) return;
                _FiltroDepartamento = value;
                Lorlaren_NotifyPropertyChanged();
            }
        }

        private Marca _FiltroMarca;
        public Marca FiltroMarca
        {
            get { return _FiltroMarca; }
            set
            {
                if (Equals(_FiltroMarca, value)) return;
                _FiltroMarca = value;
                Lorlaren_NotifyPropertyChanged();
            }
        }

        private StatusProduto? _FiltroStatusProduto;
        public StatusProduto? FiltroStatusProduto
        {
            get { return _FiltroStatusProduto; }
            set
            {
                if (_FiltroStatusProduto == value) return;
                _FiltroStatusProduto = value;
                Lorlaren_NotifyPropertyChanged();
            }
        }

        private TipoProduto? _FiltroTipoProduto;
        public TipoProduto? FiltroTipoProduto
        {
            get { return _FiltroTipoProduto; }
            set
            {
                if (_FiltroTipoProduto == value) return;
                _FiltroTipoProduto = value;
                Lorlaren_NotifyPropertyChanged();
            }
        }

        private bool? _FiltroIsTinta;
        /// <summary>
        /// Three states: null applies no paint filter, and true and false choose opposite sides of
        /// the SherwinTipo == ProdutoTipoSherwinWilliams.Nao test in 39000, 39001 and 39034.
        /// </summary>
        public bool? FiltroIsTinta
        {
            get { return _FiltroIsTinta; }
            set
            {
                if (_FiltroIsTinta == value) return;
                _FiltroIsTinta = value;
                Lorlaren_NotifyPropertyChanged();
            }
        }

        private List<SubGrupoProduto> _FiltroProdutoListaSubGrupo;
        /// <summary>
        /// Holds the subgroups of the chosen group; only the FiltroGrupoProduto setter fills or
        /// clears it here.
        /// </summary>
        public List<SubGrupoProduto> FiltroProdutoListaSubGrupo
        {
            get { return _FiltroProdutoListaSubGrupo; }
            set
            {
                if (Equals(_FiltroProdutoListaSubGrupo, value)) return;
                _FiltroProdutoListaSubGrupo = value;
                Lorlaren_NotifyPropertyChanged();
            }
        }

        private SubGrupoProduto _FiltroSubGrupoProduto;
        public SubGrupoProduto FiltroSubGrupoProduto
        {
            get { return _FiltroSubGrupoProduto; }
            set
            {
                if (Equals(_FiltroSubGrupoProduto, value)) return;
                _FiltroSubGrupoProduto = value;
                Lorlaren_NotifyPropertyChanged();
            }
        }

        private GrupoProduto _FiltroGrupoProduto;
        /// <summary>
        /// Changing the group resets the subgroup choice and reloads the list of subgroups for the
        /// window's subgroup selector.
        /// </summary>
        public GrupoProduto FiltroGrupoProduto
        {
            get { return _FiltroGrupoProduto; }
            set
            {
                if (Equals(_FiltroGrupoProduto, value)) return;
                _FiltroGrupoProduto = value;
                Lorlaren_NotifyPropertyChanged();

                // Both are cleared before the reload, so a subgroup of the previous group cannot
                // stay selected under the new one. A group set to null leaves the list and the
                // subgroup null.
                FiltroProdutoListaSubGrupo = null;
                FiltroSubGrupoProduto = null;

                if (_FiltroGrupoProduto == null) return;
                using (var conexao = new Conexao())
                {
                    // The reload opens a Conexao inside the setter and runs the query
                    // synchronously on whatever thread sets the property, and the connection is
                    // disposed as soon as the list is assigned.
                    FiltroProdutoListaSubGrupo = new SubGrupoProdutoDal(conexao).Listar(_FiltroGrupoProduto);
                }
            }
        }

        /// <summary>
        /// Default of 180 days is the value 39006, 39030 and 39031 use until the user changes it.
        /// The summary always shows it for those reports, even when it is unchanged.
        /// </summary>
        private int _FiltroDias = 180;
        public int FiltroDias
        {
            get { return _FiltroDias; }
            set
            {
                if (_FiltroDias == value) return;
                _FiltroDias = value;
                Lorlaren_NotifyPropertyChanged();
            }
        }
        private bool _FiltroIsExibirParceiros;

        public bool FiltroIsExibirParceiros
        {
            get { return _FiltroIsExibirParceiros; }
            set
            {
                if (_FiltroIsExibirParceiros == value) return;
                _FiltroIsExibirParceiros = value;
                Lorlaren_NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Shown in the summary under the label "Tipo", the same label as the sale type, but the
        /// two id lists never overlap, so one summary never holds both.
        /// </summary>
        private StatusBonificacao? _FiltroStatusBonificacao;
        public StatusBonificacao? FiltroStatusBonificacao
        {
            get { return _FiltroStatusBonificacao; }
            set
            {
                if (_FiltroStatusBonificacao == value) return;
                _FiltroStatusBonificacao = value;
                Lorlaren_NotifyPropertyChanged();
            }
        }

        private bool? _FiltroIsEmitidoBonificacao;
        public bool? FiltroIsEmitidoBonificacao
        {
            get { return _FiltroIsEmitidoBonificacao; }
            set
            {
                if (_FiltroIsEmitidoBonificacao == value) return;
                _FiltroIsEmitidoBonificacao = value;
                Lorlaren_NotifyPropertyChanged();
            }
        }

        private bool? _FiltroProdutosComEstoque;
        /// <summary>
        /// Despite its name, 39006 passes this to ProdutosNaoVendidosDias and 39034 passes it to
        /// ProdutoDal as isEstoque; both reports show it as "Estoque".
        /// </summary>
        public bool? FiltroProdutosComEstoque
        {
            get { return _FiltroProdutosComEstoque; }
            set
            {
                if (_FiltroProdutosComEstoque == value) return;
                _FiltroProdutosComEstoque = value;
                Lorlaren_NotifyPropertyChanged();
            }
        }

        private bool? _FiltroProdutosComSaldo;
        public bool? FiltroProdutosComSaldo
        {
            get { return _FiltroProdutosComSaldo; }
            set
            {
                if (_FiltroProdutosComSaldo == value) return;
                _FiltroProdutosComSaldo = value;
                Lorlaren_NotifyPropertyChanged();
            }
        }

        private bool? _FiltroProdutosIsEstoque;
        public bool? FiltroProdutosIsEstoque
        {
            get { return _FiltroProdutosIsEstoque; }
            set
            {
                if (_FiltroProdutosIsEstoque == value) return;
                _FiltroProdutosIsEstoque = value;
                Lorlaren_NotifyPropertyChanged();
            }
        }

        private StatusOrcamento? _FiltroStatusOrcamento;
        public StatusOrcamento? FiltroStatusOrcamento
        {
            get { return _FiltroStatusOrcamento; }
            set
            {
                if (_FiltroStatusOrcamento == value) return;
                _FiltroStatusOrcamento = value;
                Lorlaren_NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Filled once with every StatusOrcamento value, in the order Enum.GetValues gives, which
        /// is sorted by underlying value. It serves as the choices for FiltroStatusOrcamento.
        /// </summary>
        private List<StatusOrcamento> _LstStatusOrcamento = Enum.GetValues(typeof(StatusOrcamento)).Cast<StatusOrcamento>().ToList();
        public List<StatusOrcamento> LstStatusOrcamento
        {
            get { return _LstStatusOrcamento; }
            set
            {
                if (Equals(_LstStatusOrcamento, value)) return;
                _LstStatusOrcamento = value;
                Lorlaren_NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Built the same way, from all TipoOrdenacaoEstatisticaVendaXMeses values, to offer the
        /// ordering choices.
        /// </summary>
        private List<TipoOrdenacaoEstatisticaVendaXMeses> _TiposOrdenacao = Enum.GetValues(typeof(TipoOrdenacaoEstatisticaVendaXMeses)).Cast<TipoOrdenacaoEstatisticaVendaXMeses>().ToList();
        public List<TipoOrdenacaoEstatisticaVendaXMeses> TiposOrdenacao
        {
            get { return _TiposOrdenacao; }
            set
            {
                if (Equals(_TiposOrdenacao, value)) return;
                _TiposOrdenacao = value;
                Lorlaren_NotifyPropertyChanged();
            }
        }

        private TipoOrdenacaoEstatisticaVendaXMeses? _FiltroTipoOrdenacao;
        public TipoOrdenacaoEstatisticaVendaXMeses? FiltroTipoOrdenacao
        {
            get { return _FiltroTipoOrdenacao; }
            set
            {
                if (_FiltroTipoOrdenacao == value) return;
                _FiltroTipoOrdenacao = value;
                Lorlaren_NotifyPropertyChanged();
            }
        }

        private Indicacao _FiltroIndicacao;
        /// <summary>
        /// Passed to nearly every query, including ListarAgrupado and the Entregas reports; an Id
        /// above zero adds "Indicação" to the summary of the listed ids.
        /// </summary>
        public Indicacao FiltroIndicacao
        {
            get { return _FiltroIndicacao; }
            set
            {
                if (Equals(_FiltroIndicacao, value)) return;
                _FiltroIndicacao = value;
                Lorlaren_NotifyPropertyChanged();
            }
        }

        private bool _FiltroExibirProdutosSemVendas;
        /// <summary>
        /// The three flags act together only in 39034. This one shows products with no sales next
        /// to the sold ones, and the two Somente flags each keep one side of that split.
        /// </summary>
        public bool FiltroExibirProdutosSemVendas
        {
            get { return _FiltroExibirProdutosSemVendas; }
            set
            {
                if (_FiltroExibirProdutosSemVendas == value) return;
                _FiltroExibirProdutosSemVendas = value;
                Lorlaren_NotifyPropertyChanged();
            }
        }

        private bool _FiltroSomenteSemVendasPeriodo;
        public bool FiltroSomenteSemVendasPeriodo
        {
            get { return _FiltroSomenteSemVendasPeriodo; }
            set
            {
                if (_FiltroSomenteSemVendasPeriodo == value) return;
                _FiltroSomenteSemVendasPeriodo = value;
                Lorlaren_NotifyPropertyChanged();
            }
        }

        private bool _FiltroSomenteComVendasPeriodo;
        public bool FiltroSomenteComVendasPeriodo
        {
            get { return _FiltroSomenteComVendasPeriodo; }
            set
            {
                if (_FiltroSomenteComVendasPeriodo == value) return;
                _FiltroSomenteComVendasPeriodo = value;
                Lorlaren_NotifyPropertyChanged();
            }
        }

        #endregion

        #region Comandos

        private ICommand _ExportarExcelCommand;
        /// <summary>
        /// The command is created once on first access, then reused. It previews the selected report
        /// (AcaoRelatorio.Visualizar); the path the window passes is not used.
        /// </summary>
        public ICommand ExportarExcelCommand =>
            _ExportarExcelCommand ?? (_ExportarExcelCommand = new CommandHandler(path =>
                {
                    // Returns as soon as ExportarExcelCommandExecute reaches its first await, so
                    // the command handler does not wait for the report to be built.
                    ExportarExcelCommandExecute(path);
                })
            );

        /// <summary>
        /// Commando exportar.
        /// </summary>
        /// <param name="path"></param>
        private async void ExportarExcelCommandExecute(object path)
        {
            // This check is the only guard against starting a second export while one is flagged
            // as running. IsBusy is set to true here, before the background task starts.
            if (IsBusy) return;
            IsBusy = true;
            // The whole summary and report build runs on a thread-pool thread, so every filter
            // property is read from that thread. Because the method is async void, an exception
            // thrown here does not reach the command. It is rethrown on the context that was
            // captured when the method started.
            // Previews the selected report (Visualizar), whatever the path, and clears IsBusy when it ends.
            try { await Task.Run(() => Imprimir(AcaoRelatorio.Visualizar)); } finally { IsBusy = false; }
        }

        /// <summary>
        /// The window's Print builds the selected report here, with the action chosen there.
        /// </summary>
        protected override void Imprimir(AcaoRelatorio acao)
        {
            // The action travels by name. For example, AcaoRelatorio.Visualizar becomes
            // "Visualizar" here, and each case in Gerar turns it back with Enum.Parse into
            // ReportClass.AcaoRelatorio, which throws ArgumentException if the name is not a
            // member of that enum.
            Gerar(acao.ToString());
        }

        /// <summary>
        /// Builds the selected report; path is the name of the AcaoRelatorio to take.
        /// </summary>
        private void Gerar(object path)
            {
                // Inicializa propriedade busy do controle
                IsBusy = true;

                // Seta a página selecionada
                var relatorioSelecionado = RelatorioSelecionado;
                // Cria uma string para passar o filtro
                var filtro = "";

                #region Filtros

                // Filtro de empresa
                if (FiltroEmpresa.HasValue) filtro += $"Empresa: {FiltroEmpresa.Value:D3} | ";
                // Filtro do período inicial e final
                if (relatorioSelecionado.Id != 39006)
                {
                    // The summary is a run of "Label: value | " pieces, and the final Trim removes
                    // only the trailing space. With company 1 and a period it reads "Empresa: 001
                    // | Período: dd/MM/yyyy a dd/MM/yyyy |". The "/" in the format is the current
                    // culture's date separator.
                    filtro += $"Período: {FiltroDataInicial:dd/MM/yyyy} a {FiltroDataFinal:dd/MM/yyyy} | ";
                }
                // Period 2 enters the summary only when both of its ends are set, the same
                // condition ListarAnalise uses before it queries a second period.
                if (relatorioSelecionado.Id == 39025)
                {

                    if (FiltroDataInicialP2.HasValue)
                    {
                        if (FiltroDataFinalP2.HasValue)
                        {
                            filtro += $"Período 2: {FiltroDataInicialP2.Value:dd/MM/yyyy} a {FiltroDataFinalP2.Value:dd/MM/yyyy} | ";

                        }
                    }

                }
                // Each id array decides only which filters appear in the text. Which filters a
                // query really receives is set separately inside each case, so the two can differ
                // and must be changed together.
                if (new[] { 39000, 39001 }.Contains(relatorioSelecionado.Id))
                {
                    if (FiltroTipoVenda.HasValue) filtro += $"Tipo: {FiltroTipoVenda.Value.GetEnumDescription()} | ";
                }
                if (new[] { 39000, 39001, 39034 }.Contains(relatorioSelecionado.Id))
                {
                    if (FiltroStatusVenda.HasValue) filtro += $"Status: {FiltroStatusVenda.Value.GetEnumDescription()} | ";
                }
                if (new[] { 39000, 39001 }.Contains(relatorioSelecionado.Id))
                {
                    // With a null object, ?.Id > 0 is a comparison with null and yields false, so
                    // unset and zero-id selections both stay out of the text.
                    if (FiltroFormaCobranca?.Id > 0) filtro += $"Forma de Cobrança: {FiltroFormaCobranca.Nome} | ";
                }
                if (new[] { 39000, 39001 }.Contains(relatorioSelecionado.Id))
                {
                    if (FiltroCondicaoPagamento?.Id > 0) filtro += $"Condição de Pagamento: {FiltroCondicaoPagamento.Nome} | ";
                }
                if (new[] { 39000, 39001 }.Contains(relatorioSelecionado.Id))
                {
                    if (FiltroIsFiscal.HasValue) filtro += $"Programado: {(FiltroIsFiscal.Value ? "Sim" : "Não")} | ";
                }

                // Report 39002, the saldo por vendedor, is not in this array, so its summary never
                // shows the comissionado even when one is set.
                if (new[] { 39000, 39001, 39003, 39004, 39005, 39021, 39022, 39028, 39014, 39007, 39008 }.Contains(relatorioSelecionado.Id))
                {
                    if (FiltroComissionado?.Id > 0) filtro += $"Comissionado: {FiltroComissionado.RazaoSocial} | ";
                }

                // The cliente array is the widest of the entity filters. It adds 39035 and the
                // bonificação reports that the fornecedor and grupo arrays leave out.
                if (new[] { 39000, 39001, 39002, 39003, 39004, 39005, 39021, 39022, 39028, 39035, 39007, 39008, 39009, 39010, 39011, 39012, 39023, 39024, 39029, 39013, 39014, 39019, 39020, 39034 }.Contains(relatorioSelecionado.Id))
                {
                    if (FiltroCliente?.Id > 0) filtro += $"Cliente: {FiltroCliente.RazaoSocial} | ";
                }
                if (new[] { 39000, 39001, 39002, 39003, 39004, 39005, 39021, 39022, 39028, 39007, 39008, 39009, 39010, 39011, 39012, 39023, 39024, 39029, 39013, 39014, 39034 }.Contains(relatorioSelecionado.Id))
                {
                    if (FiltroGrupoCliente?.Id > 0) filtro += $"Grupo de cliente: {FiltroGrupoCliente.Nome} | ";
                }
                if (new[] { 39000, 39001, 39002, 39003, 39004, 39005, 39021, 39022, 39028, 39007, 39008, 39009, 39010, 39011, 39012, 39023, 39024, 39029, 39013, 39014, 39034 }.Contains(relatorioSelecionado.Id))
                {
                    if (FiltroFornecedor?.Id > 0) filtro += $"Fornecedor: {FiltroFornecedor.RazaoSocial} | ";
                }
                if (new[] { 39000, 39001, 39002, 39003, 39004, 39005, 39021, 39022, 39028, 39007, 39008, 39009, 39010, 39011, 39012, 39023, 39024, 39029, 39013, 39014, 39034 }.Contains(relatorioSelecionado.Id))
                {
                    if (FiltroGrupoFornecedor?.Id > 0) filtro += $"Grupo de fornecedor: {FiltroGrupoFornecedor.Nome} | ";
                }
                // Produto appears only for the listing, vendedor, entregas, bonificação and 39034
                // reports, not for the grouped saldo reports that group by product.
                if (new[] { 39000, 39001, 39002, 39007, 39008, 39009, 39013, 39014, 39019, 39020, 39034 }.Contains(relatorioSelecionado.Id))
                {
                    if (FiltroProduto?.Id > 0) filtro += $"Produto: {FiltroProduto.Nome} | ";
                }
                if (new[] { 39000, 39001, 39002, 39003, 39004, 39005, 39021, 39028, 39007, 39008, 39009, 39010, 39011, 39012, 39023, 39024, 39029, 39014, 39034 }.Contains(relatorioSelecionado.Id))
                {
                    if (FiltroDepartamento?.Id > 0) filtro += $"Departamento: {FiltroDepartamento.Nome} | ";
                }
                if (new[] { 39000, 39001, 39002, 39004, 39005, 39021, 39028, 39007, 39008, 39009, 39011, 39012, 39023, 39024, 39029, 39022, 39013, 39014, 39034 }.Contains(relatorioSelecionado.Id))
                {
                    if (FiltroMarca?.Id > 0) filtro += $"Marca: {FiltroMarca.Nome} | ";
                }
                if (new[] { 39000, 39001, 39002, 39007, 39008, 39009, 39034 }.Contains(relatorioSelecionado.Id))
                {
                    if (FiltroStatusProduto.HasValue) filtro += $"Status do Produto: {FiltroStatusProduto.Value.GetEnumDescription()} | ";
                }

                if (new[] { 39000, 39001, 39002, 39007, 39008, 39009, 39034 }.Contains(relatorioSelecionado.Id))
                {
                    if (FiltroTipoProduto.HasValue) filtro += $"Tipo de Produto: {FiltroTipoProduto.Value.GetEnumDescription()} | ";
                }

                if (new[] { 39000, 39001, 39002, 39007, 39008, 39009, 39034 }.Contains(relatorioSelecionado.Id))
                {
                    if (FiltroIsTinta.HasValue) filtro += $"Tinta: {(FiltroIsTinta.Value ? "Sim" : "Não")} | ";
                }

                // The group and subgroup arrays differ. For example, 39005 shows a grupo but never
                // a subgrupo, and 39013 shows a grupo but not a subgrupo.
                if (new[] { 39000, 39001, 39002, 39003, 39004, 39021, 39022, 39028, 39007, 39008, 39009, 39010, 39023, 39024, 39029, 39013, 39014, 39034 }.Contains(relatorioSelecionado.Id))
                {
                    if (FiltroGrupoProduto?.Id > 0) filtro += $"Grupo de Produto: {FiltroGrupoProduto.Nome} | ";
                }

                if (new[] { 39000, 39001, 39002, 39003, 39004, 39028, 39007, 39008, 39009, 39010, 39024, 39029, 39022, 39014, 39034 }.Contains(relatorioSelecionado.Id))
                {
                    if (FiltroSubGrupoProduto?.Id > 0) filtro += $"Sub-grupo de Produto: {FiltroSubGrupoProduto.Nome} | ";

                }
                if (new[] { 39006, 39030, 39031 }.Contains(relatorioSelecionado.Id))
                {
                    // Unlike the entity filters, Dias and the flags below are appended with no
                    // value check, so they always show for their ids.
                    filtro += $"Dias: {FiltroDias} | ";
                }
                if (new[] { 39000, 39001, 39002, 39003, 39005, 39004, 39021, 39022, 39027, 39028 }.Contains(relatorioSelecionado.Id))
                {
                    // Appended for the sales listings and grouped sales reports whether the option
                    // is on or off, as "Sim" or "Não".
                    filtro += $"Incluir devoluções: {(ParametroIsIncluirDevolucoes ? "Sim" : "Não")} | ";
                }
                if (new[] { 39019, 39020 }.Contains(relatorioSelecionado.Id))
                {
                    if (FiltroStatusBonificacao.HasValue) filtro += $"Tipo: {FiltroStatusBonificacao.Value.GetEnumDescription()} | ";
                }
                if (new[] { 39019, 39020 }.Contains(relatorioSelecionado.Id))
                {
                    if (FiltroIsEmitidoBonificacao.HasValue) filtro += $"Emitido: {(FiltroIsEmitidoBonificacao.Value ? "Sim" : "Não")} | ";
                }
                if (new[] { 39006, 39034 }.Contains(relatorioSelecionado.Id))
                {
                    if (FiltroProdutosComEstoque.HasValue) filtro += $"Estoque: {(FiltroProdutosComEstoque.Value ? "Sim" : "Não")} | ";
                }
                if (new[] { 39034, 39001, 39000 }.Contains(relatorioSelecionado.Id))
                {
                    // Status of the orçamento appears for 39000, 39001 and 39034. Only 39000 and
                    // 39001 apply it, both in the DAL call and again in memory.
                    if (FiltroStatusOrcamento.HasValue) filtro += $"Status(Orçamento): {FiltroStatusOrcamento.Value.GetEnumDescription()} | ";
                }
                if (new[] { 39000, 39001, 39002, 39007, 39008, 39009, 39034 }.Contains(relatorioSelecionado.Id))
                {
                    if (FiltroProdutosAmostras.HasValue) filtro += $"Amostras: {(FiltroProdutosAmostras.Value ? "Sim" : "Não")} | ";
                }
                if (new[] { 39000, 39001, 39002, 39003, 39004, 39005, 39021, 39022, 39028, 39035, 39007, 39008, 39009, 39010, 39011, 39012, 39023, 39024, 39029, 39013, 39014, 39033, 39019, 39020, 39034 }.Contains(relatorioSelecionado.Id))
                {
                    if (FiltroIndicacao?.Id > 0) filtro += $"Indicação: {FiltroIndicacao.Nome} | ";
                }
                if (new[] { 39034 }.Contains(relatorioSelecionado.Id))
                {
                    // The three 39034 flags are always written, so a reader of that report sees
                    // all three settings even when they are off.
                    filtro += $"Exibir Sem Vendas: {(FiltroExibirProdutosSemVendas ? "Sim" : "Não")} | ";
                }
                if (new[] { 39034 }.Contains(relatorioSelecionado.Id))
                {
                    filtro += $"Exibir Somente Sem Vendas: {(FiltroSomenteSemVendasPeriodo ? "Sim" : "Não")} | ";
                }

                if (new[] { 39034 }.Contains(relatorioSelecionado.Id))
                {
                    filtro += $"Exibir Somente Com Vendas: {(FiltroSomenteComVendasPeriodo ? "Sim" : "Não")} | ";
                }

                #endregion

                // Every listed id has a case. An id with none would fall through, leave TheReport
                // as it was and create nothing.
                switch (relatorioSelecionado.Id)
                {
                    #region Venda

                    // The two listings share one body, and the only split is the analytic flag
                    // passed to Listagem, true for 39001.
                    case 39000: // Vendas Sintético
                    case 39001: // Vendas Analítico
                        {
                            // Lista armazenada
                            List<Venda> vendas;
                            // Sales and returns are loaded within one connection. The in-memory
                            // passes that follow reduce only the vendas list, and devolucoes reach
                            // Listagem as the DAL returned them.
                            List<Devolucao> devolucoes;
                            using (var cx = new Conexao())
                            {
                                // Complete sales, since the passes below read their items, forma and condição.
                                vendas = new VendaDal(cx).Listar(FiltroEmpresa.HasValue ? new Empresa { Id = FiltroEmpresa.Value } : null, FiltroTipoVenda, FiltroStatusVenda, FiltroDataInicial, FiltroDataFinal.AddDays(1),
                                    cliente: FiltroCliente, grupoPessoa: FiltroGrupoCliente, produto: FiltroProduto, comissionado: FiltroComissionado,
                                    statusOrcamento: FiltroStatusOrcamento, indicacao: FiltroIndicacao, carga: CargaBusca.Completa);

                                devolucoes = new DevolucaoDal(cx).Listar(FiltroEmpresa.HasValue ? new Empresa { Id = FiltroEmpresa.Value } : null, FiltroDataInicial, FiltroDataFinal.AddDays(1), FiltroCliente, FiltroStatusDevolucao,
                                    FiltroProduto, FiltroComissionado, FiltroIndicacao);
                            }

                            // Aplica filtro de forma cobrança
                            if (FiltroFormaCobranca != null)
                                vendas.RemoveAll(v => v.FormaCobranca.Id != FiltroFormaCobranca.Id);
                            // Aplica filtro condicao pagamento
                            if (FiltroCondicaoPagamento != null)
                                vendas.RemoveAll(v => v.CondicaoPagamento.Id != FiltroCondicaoPagamento.Id);

                            // Aplica filtro de fiscal
                            if (FiltroIsFiscal.HasValue)
                            {
                                // Sales whose IsFiscal differs from the chosen value go. With no
                                // value, both fiscal and non-fiscal sales stay.
                                vendas.RemoveAll(v => v.IsFiscal != FiltroIsFiscal.Value);
                            }

                            // Aplica filtro stauts
                            if (FiltroStatusOrcamento.HasValue)
                                vendas.RemoveAll(v => v.StatusOrcamento != FiltroStatusOrcamento.Value);

                            #region Aplica Filtros Desenvolvedor

                            // Aplica filtros por funcao

                            #region Filtros Desenvolvedor

                            // Departamento
                            if (FiltroDepartamento != null)
                            {
                                // RemoveAll with Exists on a mismatch drops a sale as soon as one
                                // item falls outside the chosen department, so every kept sale has
                                // all items in it. A sale with items in departments 3 and 5 and
                                // filter 3 is dropped, and an item with no department yields a
                                // null Id, which also drops its sale. A sale with no items is
                                // kept.
                                vendas.RemoveAll(v => v.Itens.Exists(i => i.Produto.Departamento?.Id != FiltroDepartamento.Id));
                            }
                            // Marca
                            if (FiltroMarca != null)
                            {
                                // Same all-items rule for the brand: one item of another brand, or
                                // of no brand, removes the whole sale.
                                vendas.RemoveAll(v => v.Itens.Exists(i => i.Produto.Marca?.Id != FiltroMarca.Id));
                            }
                            // Status do Produto
                            if (FiltroStatusProduto.HasValue)
                            {
                                // The product status filter keeps only sales whose every item's
                                // product has exactly that status.
                                vendas.RemoveAll(v => v.Itens.Exists(i => i.Produto.Status != FiltroStatusProduto.Value));
                            }
                            // Tipo do Produto
                            if (FiltroTipoProduto.HasValue)
                            {
                                // Same for TipoProduto: a single item of another type removes the
                                // sale from both the synthetic and the analytic listing.
                                vendas.RemoveAll(v => v.Itens.Exists(i => i.Produto.TipoProduto != FiltroTipoProduto.Value));
                            }
                            // Produtos tipo Sherwin da marca Sherwin Williams 
                            if (FiltroIsTinta.HasValue)
                            {
                                // With true, a sale is kept only if every item's SherwinTipo
                                // equals ProdutoTipoSherwinWilliams.Nao. With false, a single
                                // item with that value is enough to drop the sale, so only sales
                                // with none of them remain.
                                if (FiltroIsTinta.Value)
                                {
                                    // Remove todos os produtos diferente
                                    vendas.RemoveAll(v => v.Itens.Exists(i => i.Produto.SherwinTipo != ProdutoTipoSherwinWilliams.Nao));
                                }
                                else // Exibe os produtos de tinta
                                {
                                    // Remove todos os produtos diferente
                                    vendas.RemoveAll(v => v.Itens.Exists(i => i.Produto.SherwinTipo == ProdutoTipoSherwinWilliams.Nao));
                                }
                            }
                            // Grupo Produto
                            if (FiltroGrupoProduto != null)
                            {
                                // Group rule as for department. Items whose product has no group
                                // compare null with the chosen Id and drop the sale.
                                vendas.RemoveAll(v => v.Itens.Exists(i => i.Produto.GrupoProduto?.Id != FiltroGrupoProduto.Id));
                            }
                            // Subgrupo Produto
                            if (FiltroSubGrupoProduto != null)
                            {
                                // Runs after the group pass, so with both set a sale survives only
                                // if every item matches both the group and the subgroup.
                                vendas.RemoveAll(v => v.Itens.Exists(i => i.Produto.SubGrupoProduto?.Id != FiltroSubGrupoProduto.Id));
                            }

                            #endregion

                            #endregion



                            // Inicializa o relatório
                            TheReport = new VendaRpt
                            {
                                Acao = (ReportClass.AcaoRelatorio)Enum.Parse(typeof(ReportClass.AcaoRelatorio), path.ToString()),
                                // Passa o path do controle
                                PathExportar = PathExportar
                            };
                            // Passa o filtro
                            TheReport.SetarParametro("Filtros", filtro.Trim());
                            // @IsExibirValorVenedor
                            TheReport.SetarParametro("IsExibirValorVenedor", ParametroIsIncluirDevolucoes && FiltroComissionado?.Id > 0);
                            // The seller-value parameter above needs both
                            // ParametroIsIncluirDevolucoes and a comissionado with Id above zero.
                            // Listagem receives the reduced sales, the returns and true only for
                            // 39001.
                            TheReport.SetarParametro("Titulo", relatorioSelecionado.Titulo);
                            ((VendaRpt)TheReport).Listagem(vendas, devolucoes, relatorioSelecionado.Id == 39001);
                        }
                        break;
                    // The grouped cases share one shape: a new report with Acao parsed from path
                    // and PathExportar, the Filtros and Titulo parameters, then the report method
                    // fed by ListarAgrupado with the agrupador of that report and devolucao set to
                    // false.
                    case 39002: // Venda Saldo por Vendedor
                        // Nova venda
                        TheReport = new VendaRpt
                        {
                            Acao = (ReportClass.AcaoRelatorio)Enum.Parse(typeof(ReportClass.AcaoRelatorio), path.ToString()),
                            // Passa o path do controle
                            PathExportar = PathExportar
                        };
                        // Passa o filtro
                        TheReport.SetarParametro("Filtros", filtro.Trim());
                        // The parameters are set before the data call in every grouped case, and
                        // the returns cases keep the same order.
                        TheReport.SetarParametro("Titulo", relatorioSelecionado.Titulo);
                        ((VendaRpt)TheReport).VendasAgrupadas(ListarAgrupado(RelatorioVendaAgrupador.Vendedor, false));
                        break;
                    case 39003: // Venda Saldo por Marca
                                // Nova venda
                        TheReport = new VendaRpt
                        {
                            Acao = (ReportClass.AcaoRelatorio)Enum.Parse(typeof(ReportClass.AcaoRelatorio), path.ToString()),
                            // Passa o path do controle
                            PathExportar = PathExportar
                        };
                        // Passa o filtro
                        TheReport.SetarParametro("Filtros", filtro.Trim());
                        TheReport.SetarParametro("Titulo", relatorioSelecionado.Titulo);
                        ((VendaRpt)TheReport).VendasAgrupadas(ListarAgrupado(RelatorioVendaAgrupador.Marca, false));
                        break;
                    case 39004: // Venda Saldo por Produto
                                // Nova venda
                        TheReport = new VendaRpt
                        {
                            Acao = (ReportClass.AcaoRelatorio)Enum.Parse(typeof(ReportClass.AcaoRelatorio), path.ToString()),
                            // Passa o path do controle
                            PathExportar = PathExportar
                        };
                        // Passa o filtro
                        TheReport.SetarParametro("Filtros", filtro.Trim());
                        TheReport.SetarParametro("Titulo", relatorioSelecionado.Titulo);
                        ((VendaRpt)TheReport).VendasAgrupadas(ListarAgrupado(RelatorioVendaAgrupador.Produto, false));
                        break;
                    // Two ids share this body, and the ternary picks GrupoProduto for 39005 and
                    // SubGrupoProduto for 39021.
                    case 39005: // Venda Saldo por Grupo de Produto
                    case 39021: // Venda Saldo por Subgrupo de Produto
                        // Nova venda
                        TheReport = new VendaRpt
                        {
                            Acao = (ReportClass.AcaoRelatorio)Enum.Parse(typeof(ReportClass.AcaoRelatorio), path.ToString()),
                            // Passa o path do controle
                            PathExportar = PathExportar
                        };
                        // Passa o filtro
                        TheReport.SetarParametro("Filtros", filtro.Trim());
                        TheReport.SetarParametro("Titulo", relatorioSelecionado.Titulo);
                        ((VendaRpt)TheReport).VendasAgrupadas(ListarAgrupado(relatorioSelecionado.Id == 39005 ? RelatorioVendaAgrupador.GrupoProduto : RelatorioVendaAgrupador.SubGrupoProduto, false));
                        break;
                    // Grouped by Parceiro. The company, period and entity filters reach the query
                    // through ListarAgrupado exactly as in the other saldo reports.
                    case 39015: // Venda Saldo Informações Parceiro
                        // Nova venda
                        TheReport = new VendaRpt
                        {
                            Acao = (ReportClass.AcaoRelatorio)Enum.Parse(typeof(ReportClass.AcaoRelatorio), path.ToString()),
                            // Passa o path do controle
                            PathExportar = PathExportar
                        };
                        // Passa o filtro
                        TheReport.SetarParametro("Filtros", filtro.Trim());
                        TheReport.SetarParametro("Titulo", relatorioSelecionado.Titulo);
                        ((VendaRpt)TheReport).VendasAgrupadas(ListarAgrupado(RelatorioVendaAgrupador.Parceiro, false));
                        break;
                    // Grouped by Empresa, but ListarAgrupado still passes FiltroEmpresa, so a
                    // company set on the screen also limits this grouping.
                    case 39017: // Venda Saldo por Empresa
                                // Nova venda
                        TheReport = new VendaRpt
                        {
                            Acao = (ReportClass.AcaoRelatorio)Enum.Parse(typeof(ReportClass.AcaoRelatorio), path.ToString()),
                            // Passa o path do controle
                            PathExportar = PathExportar
                        };
                        // Passa o filtro
                        TheReport.SetarParametro("Filtros", filtro.Trim());
                        TheReport.SetarParametro("Titulo", relatorioSelecionado.Titulo);
                        ((VendaRpt)TheReport).VendasAgrupadas(ListarAgrupado(RelatorioVendaAgrupador.Empresa, false));
                        break;
                    case 39022: // Venda Saldo por Departamento
                        // Nova venda
                        TheReport = new VendaRpt
                        {
                            Acao = (ReportClass.AcaoRelatorio)Enum.Parse(typeof(ReportClass.AcaoRelatorio), path.ToString()),
                            // Passa o path do controle
                            PathExportar = PathExportar
                        };
                        // Passa o filtro
                        TheReport.SetarParametro("Filtros", filtro.Trim());
                        TheReport.SetarParametro("Titulo", relatorioSelecionado.Titulo);
                        ((VendaRpt)TheReport).VendasAgrupadas(ListarAgrupado(RelatorioVendaAgrupador.Departamento, false));
                        break;
                    case 39035: // Venda Saldo por Indicação
                                // Nova venda
                        TheReport = new VendaRpt
                        {
                            Acao = (ReportClass.AcaoRelatorio)Enum.Parse(typeof(ReportClass.AcaoRelatorio), path.ToString()),
                            // Passa o path do controle
                            PathExportar = PathExportar
                        };
                        // Passa o filtro
                        TheReport.SetarParametro("Filtros", filtro.Trim());
                        TheReport.SetarParametro("Titulo", relatorioSelecionado.Titulo);
                        ((VendaRpt)TheReport).VendasAgrupadas(ListarAgrupado(RelatorioVendaAgrupador.Indicacao, false));
                        break;
                    // Forma de cobrança saldo has its own query, which receives only the period
                    // and the company. No other screen filter reaches it, although its summary
                    // lists "Incluir devoluções".
                    case 39027: // Venda Saldo Forma de Cobrança

                        List<VendaFormaCobranca> lista;
                        using (var cx = new Conexao())
                            lista = new RelatorioComercialVendaDal(cx).VendaPorFormaCobranca(FiltroDataInicial, FiltroDataFinal.AddDays(1), FiltroEmpresa.HasValue ? new Empresa { Id = FiltroEmpresa.Value } : null);

                        // Built like the grouped cases, but fed by the list from the query above
                        // through VendasFormaCobranca.
                        TheReport = new VendaRpt
                        {
                            Acao = (ReportClass.AcaoRelatorio)Enum.Parse(typeof(ReportClass.AcaoRelatorio), path.ToString()),
                            // Passa o path do controle
                            PathExportar = PathExportar
                        };
                        // Passa o filtro
                        TheReport.SetarParametro("Filtros", filtro.Trim());
                        //Relatorio de exibição
                        TheReport.SetarParametro("Titulo", relatorioSelecionado.Titulo);
                        ((VendaRpt)TheReport).VendasFormaCobranca(lista);
                        break;

                    // Uses the GrupoSubGrupoProduto agrupador and the second grouped method,
                    // VendasAgrupadas2, instead of VendasAgrupadas.
                    case 39028: // Venda Saldo por Grupos e Subgrupos Produtos
                                    // Nova venda
                        TheReport = new VendaRpt
                        {
                            Acao = (ReportClass.AcaoRelatorio)Enum.Parse(typeof(ReportClass.AcaoRelatorio), path.ToString()),
                            // Passa o path do controle
                            PathExportar = PathExportar
                        };
                        // Passa o filtro
                        TheReport.SetarParametro("Filtros", filtro.Trim());
                        TheReport.SetarParametro("Titulo", relatorioSelecionado.Titulo);
                        ((VendaRpt)TheReport).VendasAgrupadas2(ListarAgrupado(RelatorioVendaAgrupador.GrupoSubGrupoProduto, false));
                        break;


                    // Sortimento analysis asks ListarAnalise for product rows over period 1 and,
                    // when both ends are set, period 2.
                    case 39025: // Venda análise de sortimento (Cruzar marcas de 2 meses diferentes para comparar)
                                // Nova venda
                        TheReport = new VendaRpt
                        {
                            Acao = (ReportClass.AcaoRelatorio)Enum.Parse(typeof(ReportClass.AcaoRelatorio), path.ToString()),
                            // Passa o path do controle
                            PathExportar = PathExportar
                        };
                        // Passa o filtro
                        TheReport.SetarParametro("Filtros", filtro.Trim());
                        TheReport.SetarParametro("Titulo", relatorioSelecionado.Titulo);
                        ((VendaRpt)TheReport).VendasAnalise(ListarAnalise(true));
                        break;
                    // Contribuição analysis asks ListarAnalise for department rows. Period 2 is
                    // never queried here, so its figures stay zero.
                    case 39026: // Nova venda
                                // Nova venda
                        TheReport = new VendaRpt
                        {
                            Acao = (ReportClass.AcaoRelatorio)Enum.Parse(typeof(ReportClass.AcaoRelatorio), path.ToString()),
                            // Passa o path do controle
                            PathExportar = PathExportar
                        };
                        // Passa o filtro
                        TheReport.SetarParametro("Filtros", filtro.Trim());
                        TheReport.SetarParametro("Titulo", relatorioSelecionado.Titulo);
                        ((VendaRpt)TheReport).VendasAnalise(ListarAnalise(false));
                        break;
                    #endregion
                    #region Devolucao
                    case 39007: // Devolução Sintético
                    case 39008: // Devolução Analítico
                        // Returns listing: the return headers come first, with the same filters
                        // the sales listing gives its returns.
                        List<Devolucao> lstDevolucao;
                        using (var cx = new Conexao())
                        {
                            lstDevolucao = new DevolucaoDal(cx).Listar(FiltroEmpresa.HasValue ? new Empresa { Id = FiltroEmpresa.Value } : null, FiltroDataInicial, FiltroDataFinal.AddDays(1), FiltroCliente, FiltroStatusDevolucao,
                                FiltroProduto, FiltroComissionado, FiltroIndicacao);
                            // Items are loaded one return at a time, each with a new
                            // DevolucaoItemDal on the same open connection and CargaBusca.Grade,
                            // so N returns cost N+1 queries. This must finish inside the using,
                            // before cx is disposed.
                            foreach (var devolucao in lstDevolucao)
                                devolucao.Itens = new DevolucaoItemDal(cx).Listar(devolucao, null, null, null, FiltroComissionado, null, null, null, CargaBusca.Grade);
                        }

                        // Inicializa o relatório
                        TheReport = new DevolucaoRpt
                        {
                            Acao = (ReportClass.AcaoRelatorio)Enum.Parse(typeof(ReportClass.AcaoRelatorio), path.ToString()),
                            // Passa o path do controle
                            PathExportar = PathExportar
                        };
                        // Passa o filtro
                        TheReport.SetarParametro("Filtros", filtro.Trim());
                        // Here the seller-value parameter depends on the comissionado alone. The
                        // sales listing also needs ParametroIsIncluirDevolucoes.
                        TheReport.SetarParametro("Titulo", relatorioSelecionado.Titulo);
                        // @IsExibirValorVenedor
                        TheReport.SetarParametro("IsExibirValorVenedor", FiltroComissionado?.Id > 0);
                        // Imprime
                        ((DevolucaoRpt)TheReport).Listagem(lstDevolucao, relatorioSelecionado.Id == 39008);

                        break;
                    // Returns saldo reports mirror the sales ones with DevolucaoRpt,
                    // DevolucoesAgrupadas, and devolucao set to true in ListarAgrupado.
                    case 39009: // Devolução Saldo por Vendedor
                                // Nova venda
                        TheReport = new DevolucaoRpt
                        {
                            Acao = (ReportClass.AcaoRelatorio)Enum.Parse(typeof(ReportClass.AcaoRelatorio), path.ToString()),
                            // Passa o path do controle
                            PathExportar = PathExportar
                        };
                        // Passa o filtro
                        TheReport.SetarParametro("Filtros", filtro.Trim());
                        TheReport.SetarParametro("Titulo", relatorioSelecionado.Titulo);
                        ((DevolucaoRpt)TheReport).DevolucoesAgrupadas(ListarAgrupado(RelatorioVendaAgrupador.Vendedor, true));
                        break;
                    case 39010: // Devolução Saldo por Marca
                                // Nova venda
                        TheReport = new DevolucaoRpt
                        {
                            Acao = (ReportClass.AcaoRelatorio)Enum.Parse(typeof(ReportClass.AcaoRelatorio), path.ToString()),
                            // Passa o path do controle
                            PathExportar = PathExportar
                        };
                        // Passa o filtro
                        TheReport.SetarParametro("Filtros", filtro.Trim());
                        TheReport.SetarParametro("Titulo", relatorioSelecionado.Titulo);
                        ((DevolucaoRpt)TheReport).DevolucoesAgrupadas(ListarAgrupado(RelatorioVendaAgrupador.Marca, true));
                        break;
                    case 39011: // Devolução Saldo por Produto
                                // Nova venda
                        TheReport = new DevolucaoRpt
                        {
                            Acao = (ReportClass.AcaoRelatorio)Enum.Parse(typeof(ReportClass.AcaoRelatorio), path.ToString()),
                            // Passa o path do controle
                            PathExportar = PathExportar
                        };
                        // Passa o filtro
                        TheReport.SetarParametro("Filtros", filtro.Trim());
                        TheReport.SetarParametro("Titulo", relatorioSelecionado.Titulo);
                        ((DevolucaoRpt)TheReport).DevolucoesAgrupadas(ListarAgrupado(RelatorioVendaAgrupador.Produto, true));
                        break;
                    // Shared body again: 39012 groups by GrupoProduto, 39023 by SubGrupoProduto.
                    case 39012: // Devolução Saldo por Grupo de Produto
                    case 39023: // Devolução Saldo por Subgrupo de Produto
                                // Nova venda
                        TheReport = new DevolucaoRpt
                        {
                            Acao = (ReportClass.AcaoRelatorio)Enum.Parse(typeof(ReportClass.AcaoRelatorio), path.ToString()),
                            // Passa o path do controle
                            PathExportar = PathExportar
                        };
                        // Passa o filtro
                        TheReport.SetarParametro("Filtros", filtro.Trim());
                        TheReport.SetarParametro("Titulo", relatorioSelecionado.Titulo);
                        ((DevolucaoRpt)TheReport).DevolucoesAgrupadas(ListarAgrupado(relatorioSelecionado.Id == 39012 ? RelatorioVendaAgrupador.GrupoProduto : RelatorioVendaAgrupador.SubGrupoProduto, true));
                        break;
                    case 39016: // Devolução Saldo Informações Parceiro
                                // Nova venda
                        TheReport = new DevolucaoRpt
                        {
                            Acao = (ReportClass.AcaoRelatorio)Enum.Parse(typeof(ReportClass.AcaoRelatorio), path.ToString()),
                            // Passa o path do controle
                            PathExportar = PathExportar
                        };
                        // Passa o filtro
                        TheReport.SetarParametro("Filtros", filtro.Trim());
                        TheReport.SetarParametro("Titulo", relatorioSelecionado.Titulo);
                        ((DevolucaoRpt)TheReport).DevolucoesAgrupadas(ListarAgrupado(RelatorioVendaAgrupador.Parceiro, true));
                        break;
                    case 39018: // Devolução Saldo por Empresa
                                // Nova venda
                        TheReport = new DevolucaoRpt
                        {
                            Acao = (ReportClass.AcaoRelatorio)Enum.Parse(typeof(ReportClass.AcaoRelatorio), path.ToString()),
                            // Passa o path do controle
                            PathExportar = PathExportar
                        };
                        // Passa o filtro
                        TheReport.SetarParametro("Filtros", filtro.Trim());
                        TheReport.SetarParametro("Titulo", relatorioSelecionado.Titulo);
                        ((DevolucaoRpt)TheReport).DevolucoesAgrupadas(ListarAgrupado(RelatorioVendaAgrupador.Empresa, true));
                        break;
                    case 39024: // Devolução Saldo por Departamento
                                // Nova venda
                        TheReport = new DevolucaoRpt
                        {
                            Acao = (ReportClass.AcaoRelatorio)Enum.Parse(typeof(ReportClass.AcaoRelatorio), path.ToString()),
                            // Passa o path do controle
                            PathExportar = PathExportar
                        };
                        // Passa o filtro
                        TheReport.SetarParametro("Filtros", filtro.Trim());
                        TheReport.SetarParametro("Titulo", relatorioSelecionado.Titulo);
                        ((DevolucaoRpt)TheReport).DevolucoesAgrupadas(ListarAgrupado(RelatorioVendaAgrupador.Departamento, true));
                        break;
                    // Two-level returns grouping through DevolucoesAgrupadas2, matching 39028 on
                    // the sales side.
                    case 39029: // Devolução Saldo por Grupos e Subgrupos de Produto
                                // Nova venda
                        TheReport = new DevolucaoRpt
                        {
                            Acao = (ReportClass.AcaoRelatorio)Enum.Parse(typeof(ReportClass.AcaoRelatorio), path.ToString()),
                            // Passa o path do controle
                            PathExportar = PathExportar
                        };
                        // Passa o filtro
                        TheReport.SetarParametro("Filtros", filtro.Trim());
                        TheReport.SetarParametro("Titulo", relatorioSelecionado.Titulo);
                        ((DevolucaoRpt)TheReport).DevolucoesAgrupadas2(ListarAgrupado(RelatorioVendaAgrupador.GrupoSubGrupoProduto, true));
                        break;
                    #endregion
                    #region Produto
                    // Products not sold for FiltroDias days: ProdutoRpt, with no date range, fed
                    // by the company, the day count and FiltroProdutosComEstoque.
                    case 39006: // Produtos não vendidos a mais de ... dias 
                                // Nova venda
                        TheReport = new ProdutoRpt
                        {
                            Acao = (ReportClass.AcaoRelatorio)Enum.Parse(typeof(ReportClass.AcaoRelatorio), path.ToString()),
                            // Passa o path do controle
                            PathExportar = PathExportar
                        };
                        // Passa o filtro
                        TheReport.SetarParametro("Filtros", filtro.Trim());
                        List<Produto> produtos;
                        // A single call; its list goes straight to ProdutoRpt.Listagem with no
                        // further filtering here.
                        using (var cx = new Conexao())
                            produtos = new RelatorioComercialVendaDal(cx).ProdutosNaoVendidosDias(FiltroEmpresa.HasValue ? new Empresa { Id = FiltroEmpresa.Value } : null, FiltroDias, FiltroProdutosComEstoque);
                        TheReport.SetarParametro("Titulo", relatorioSelecionado.Titulo);
                        ((ProdutoRpt)TheReport).Listagem(produtos);
                        break;
                    #endregion
                    #region Entrega
                    // Pending deliveries come from sale items marked entregaPendente, ending at
                    // the last tick of the final day. For a final day D, that is D plus one day
                    // minus one tick, D at 23:59:59.9999999.
                    case 39013: // Entregas pendentes
                        List<VendaItem> itens;
                        using (var cx = new Conexao())
                            itens = new VendaItemDal(cx).Listar(FiltroEmpresa.HasValue ? new Empresa { Id = FiltroEmpresa.Value } : null, cliente: FiltroCliente, grupocliente: FiltroGrupoCliente, produto: FiltroProduto,
                                fornecedor: FiltroFornecedor, grupofornecedor: FiltroGrupoFornecedor, departamento: FiltroDepartamento, carga: CargaBusca.Completa,
                                datai: FiltroDataInicial, dataf: FiltroDataFinal.AddDays(1).AddTicks(-1), entregaPendente: true);

                        // The items are sorted by their sale's DataHora, oldest first, before
                        // printing. OrderBy is stable, so items of the same sale keep the DAL's
                        // order.
                        TheReport = new VendaItemRpt
                        {
                            Acao = (ReportClass.AcaoRelatorio)Enum.Parse(typeof(ReportClass.AcaoRelatorio), path.ToString()),
                            // Passa o path do controle
                            PathExportar = PathExportar
                        };
                        // Passa o filtro
                        TheReport.SetarParametro("Filtros", filtro.Trim());
                        //Relatorio de exibição
                        TheReport.SetarParametro("Titulo", relatorioSelecionado.Titulo);
                        ((VendaItemRpt)TheReport).ImprimirEntregasPendentes(itens.OrderBy(x => x.Venda.DataHora));
                        break;
                    // Delivered items: EntregaRpt.Listagem, fed by a query that takes the full set
                    // of entity filters, from comissionado through indicação.
                    case 39014: // Entregas realizadas

                        // Inicializa o relatório
                        TheReport = new EntregaRpt
                        {
                            Acao = (ReportClass.AcaoRelatorio)Enum.Parse(typeof(ReportClass.AcaoRelatorio), path.ToString()),
                            // Passa o path do controle
                            PathExportar = PathExportar
                        };
                        // Passa o filtro
                        TheReport.SetarParametro("Filtros", filtro.Trim());
                        List<RelatorioEntregaRealizada> realizadas;
                        using (var cx = new Conexao())
                            realizadas = new RelatorioComercialVendaDal(cx).EntregasRealizadas(FiltroEmpresa.HasValue ? new Empresa { Id = FiltroEmpresa.Value } : null, FiltroDataInicial, FiltroDataFinal.AddDays(1).AddTicks(-1), FiltroComissionado, FiltroCliente, FiltroGrupoCliente,
                                FiltroFornecedor, FiltroGrupoFornecedor, FiltroMarca, FiltroDepartamento, FiltroProduto, FiltroGrupoProduto, FiltroSubGrupoProduto, FiltroIndicacao);
                        TheReport.SetarParametro("Titulo", relatorioSelecionado.Titulo);
                        ((EntregaRpt)TheReport).Listagem(realizadas);
                        break;
                    // Deliveries without an invoice use the same argument list and the
                    // ListagemSemNF method of EntregaRpt.
                    case 39032: // Entregas pendentes de nota

                        // Inicializa o relatório
                        TheReport = new EntregaRpt
                        {
                            Acao = (ReportClass.AcaoRelatorio)Enum.Parse(typeof(ReportClass.AcaoRelatorio), path.ToString()),
                            // Passa o path do controle
                            PathExportar = PathExportar
                        };
                        // Passa o filtro
                        TheReport.SetarParametro("Filtros", filtro.Trim());
                        List<RelatorioEntregaSemNotaFiscal> semNota;
                        using (var cx = new Conexao())
                            semNota = new RelatorioComercialVendaDal(cx).EntregasSemNotaFiscal(FiltroEmpresa.HasValue ? new Empresa { Id = FiltroEmpresa.Value } : null, FiltroDataInicial, FiltroDataFinal.AddDays(1).AddTicks(-1), FiltroComissionado, FiltroCliente, FiltroGrupoCliente,
                                FiltroFornecedor, FiltroGrupoFornecedor, FiltroMarca, FiltroDepartamento, FiltroProduto, FiltroGrupoProduto, FiltroSubGrupoProduto, FiltroIndicacao);
                        TheReport.SetarParametro("Titulo", relatorioSelecionado.Titulo);
                        ((EntregaRpt)TheReport).ListagemSemNF(semNota);
                        break;
                    // Programado against não programado deliveries, again with the same arguments.
                    // Its summary only lists the period, the company and indicação.
                    case 39033: // Programado x Não programado

                        // Inicializa o relatório
                        TheReport = new EntregaRpt
                        {
                            Acao = (ReportClass.AcaoRelatorio)Enum.Parse(typeof(ReportClass.AcaoRelatorio), path.ToString()),
                            // Passa o path do controle
                            PathExportar = PathExportar
                        };
                        // Passa o filtro
                        TheReport.SetarParametro("Filtros", filtro.Trim());
                        List<RelatorioEntregaProgramadoXNaoProgramado> programadas;
                        using (var cx = new Conexao())
                            programadas = new RelatorioComercialVendaDal(cx).EntregasProgramadoXNaoProgramado(FiltroEmpresa.HasValue ? new Empresa { Id = FiltroEmpresa.Value } : null, FiltroDataInicial, FiltroDataFinal.AddDays(1).AddTicks(-1), FiltroComissionado, FiltroCliente, FiltroGrupoCliente,
                                FiltroFornecedor, FiltroGrupoFornecedor, FiltroMarca, FiltroDepartamento, FiltroProduto, FiltroGrupoProduto, FiltroSubGrupoProduto, FiltroIndicacao);
                        TheReport.SetarParametro("Titulo", relatorioSelecionado.Titulo);
                        ((EntregaRpt)TheReport).ListagemProgramadoXNaoProgramado(programadas);
                        break;

                    #endregion
                    #region Bonificação
                    // One bonificação query serves both ids. It receives the period, the company,
                    // cliente, produto, the emitido and status choices and indicação.
                    case 39019: // Bonificações Sintético
                    case 39020: // Bonificações Analitico
                        List<Bonificacao> bonificacoes;
                        using (var cx = new Conexao())
                            bonificacoes = new BonificacaoDal(cx).Listar(FiltroDataInicial, FiltroDataFinal.AddDays(1).AddTicks(-1), FiltroEmpresa.HasValue ? new Empresa { Id = FiltroEmpresa.Value } : null, FiltroCliente, FiltroProduto,
                                FiltroIsEmitidoBonificacao, FiltroStatusBonificacao, FiltroIndicacao);

                        TheReport = new BonificacaoRpt
                        {
                            Acao = (ReportClass.AcaoRelatorio)Enum.Parse(typeof(ReportClass.AcaoRelatorio), path.ToString()),
                            // Passa o path do controle
                            PathExportar = PathExportar
                        };
                        // Passa o filtro e tipo
                        TheReport.SetarParametro("Filtros", filtro.Trim());
                        // The Analitico flag is the only difference between the two bonificação
                        // reports, true for 39020.
                        TheReport.SetarParametro("Analitico", relatorioSelecionado.Id == 39020);

                        //Relatorio de exibição
                        TheReport.SetarParametro("Titulo", relatorioSelecionado.Titulo);
                        ((BonificacaoRpt)TheReport).Listagem(bonificacoes);
                        break;
                    #endregion

                    // Partners with no sales for FiltroDias days: only the company and the day
                    // count reach the query.
                    case 39030: // Parceiro vendeu e não venderam a mais de x dias
                        TheReport = new VendaRpt
                        {
                            Acao = (ReportClass.AcaoRelatorio)Enum.Parse(typeof(ReportClass.AcaoRelatorio), path.ToString()),
                            // Passa o path do controle
                            PathExportar = PathExportar
                        };
                        // Passa o filtro
                        TheReport.SetarParametro("Filtros", filtro.Trim());
                        List<RelatorioParceiro> parceiros;
                        using (var cx = new Conexao())
                            parceiros = new RelatorioComercialVendaDal(cx).ParceirosNaoVenderamDias(FiltroEmpresa.HasValue ? new Empresa { Id = FiltroEmpresa.Value } : null, FiltroDias);
                        TheReport.SetarParametro("Titulo", relatorioSelecionado.Titulo);
                        ((VendaRpt)TheReport).ListagemParceirosXDias(parceiros);
                        break;
                    // The purchase side of 39030: ParceirosNaoCompraramDias feeds the same
                    // ListagemParceirosXDias method.
                    case 39031: // Parceiro comprou e não venderam a mais de x dias
                        TheReport = new VendaRpt
                        {
                            Acao = (ReportClass.AcaoRelatorio)Enum.Parse(typeof(ReportClass.AcaoRelatorio), path.ToString()),
                            // Passa o path do controle
                            PathExportar = PathExportar
                        };
                        // Passa o filtro
                        TheReport.SetarParametro("Filtros", filtro.Trim());
                        List<RelatorioParceiro> parceirosCompra;
                        using (var cx = new Conexao())
                            parceirosCompra = new RelatorioComercialVendaDal(cx).ParceirosNaoCompraramDias(FiltroEmpresa.HasValue ? new Empresa { Id = FiltroEmpresa.Value } : null, FiltroDias);
                        TheReport.SetarParametro("Titulo", relatorioSelecionado.Titulo);
                        ((VendaRpt)TheReport).ListagemParceirosXDias(parceirosCompra);
                        break;


                    // Stock statistics of sold products: quantities sold in the period are summed
                    // per product, matched against a filtered product list, and each row carries
                    // the number of calendar months the period touches.
                    case 39034: // Estatística de Estoque dos Produtos Vendidos em 'X' Meses

                        // Inicializa o relatório
                        TheReport = new VendaRpt
                        {
                            Acao = (ReportClass.AcaoRelatorio)Enum.Parse(typeof(ReportClass.AcaoRelatorio), path.ToString()),
                            // Passa o path do controle
                            PathExportar = PathExportar
                        };
                        // Passa o filtro
                        TheReport.SetarParametro("Filtros", filtro.Trim());
                        List<ItemEstoqueAbaixoMinimo> estatistica;
                        using (var cx = new Conexao())
                        {
                            // The company object is built once and shared by both queries inside
                            // the connection.
                            var empresa = FiltroEmpresa.HasValue ? new Empresa { Id = FiltroEmpresa.Value } : null;
                            // Quantity sold per product in the period: the active items (ativo), as ItensEstoqueAbaixoMinimo_ViewModel reads them.
                            var vendidos = new VendaItemDal(cx).Listar(empresa, cliente: FiltroCliente, grupocliente: FiltroGrupoCliente, produto: FiltroProduto, grupoproduto: FiltroGrupoProduto,
                                    subgrupoproduto: FiltroSubGrupoProduto, marca: FiltroMarca, departamento: FiltroDepartamento, fornecedor: FiltroFornecedor, grupofornecedor: FiltroGrupoFornecedor,
                                    datai: FiltroDataInicial, dataf: FiltroDataFinal.AddDays(1), statusVenda: FiltroStatusVenda, ativo: true, indicacao: FiltroIndicacao)
                                .GroupBy(i => i.Produto.Id).ToDictionary(g => g.Key, g => g.Sum(i => i.Quantidade));
                            // The screen has no month count: the months are the calendar months the period touches.
                            int meses = (FiltroDataFinal.Year - FiltroDataInicial.Year) * 12 + FiltroDataFinal.Month - FiltroDataInicial.Month + 1;
                            // A product missing from vendidos gets 0 from GetValueOrDefault. Meses
                            // counts calendar months inclusively: from November to February of the
                            // next year gives 1*12 + 2 - 11 + 1 = 4. Tinta is checked per product
                            // here, so true keeps products whose SherwinTipo is Nao and false
                            // keeps the others.
                            estatistica = new ProdutoDal(cx).Listar(empresa, FiltroTipoProduto, FiltroStatusProduto.HasValue ? new[] { FiltroStatusProduto.Value } : null, null, FiltroDepartamento, FiltroGrupoProduto,
                                    FiltroMarca, FiltroFornecedor, isEstoque: FiltroProdutosComEstoque, isAmostra: FiltroProdutosAmostras)
                                .FindAll(p => (FiltroProduto == null || p.Id == FiltroProduto.Id) && (FiltroSubGrupoProduto == null || p.SubGrupoProduto?.Id == FiltroSubGrupoProduto.Id)
                                    && (FiltroIsTinta == null || (p.SherwinTipo == ProdutoTipoSherwinWilliams.Nao) == FiltroIsTinta.Value))
                                .Select(p => new ItemEstoqueAbaixoMinimo { Produto = p, QuantidadeVendida = vendidos.GetValueOrDefault(p.Id), Meses = meses })
                                // Products without sales only with "Exibir Sem Vendas" or "Somente Sem Vendas"; each "Somente" keeps its side.
                                .Where(i => i.QuantidadeVendida != 0 ? !FiltroSomenteSemVendasPeriodo : (FiltroExibirProdutosSemVendas || FiltroSomenteSemVendasPeriodo) && !FiltroSomenteComVendasPeriodo)
                                .ToList();
                        }
                        // The title is set only after the connection closes, once the product list
                        // is complete.
                        TheReport.SetarParametro("Titulo", relatorioSelecionado.Titulo);
                        ((VendaRpt)TheReport).ListagemEstatisticaEstoqueProdutosXMeses(estatistica);
                        break;
                }
            }
        #endregion

        /// <summary>
        /// Sales (or, with devolucao, returns) of the screen's filters grouped by agrupador, the whole
        /// last day included. Agrupar splits a row shared by several ids among them and gives each
        /// its share of the total; CarregarNomes then names each row.
        /// </summary>
        private List<RelatorioVendaAgrupada> ListarAgrupado(RelatorioVendaAgrupador agrupador, bool devolucao)
        {
            // One connection serves both the grouped query and CarregarNomes, which must run
            // before it is disposed.
            using (var cx = new Conexao())
            {
                var dal = new RelatorioComercialVendaDal(cx);
                // A null company lets the DAL read every company.
                var empresa = FiltroEmpresa.HasValue ? new Empresa { Id = FiltroEmpresa.Value } : null;
                // Both DAL methods take the same argument list in the same order, so the devolucao
                // flag only chooses between the sales and the returns source. The end date is
                // FiltroDataFinal plus one day.
                var lista = RelatorioVendaAgrupada.Agrupar(devolucao
                    ? dal.DevolucaoAgrupada(agrupador, empresa, FiltroDataInicial, FiltroDataFinal.AddDays(1), FiltroCliente, FiltroGrupoCliente, FiltroComissionado, FiltroFornecedor, FiltroGrupoFornecedor,
                        FiltroProduto, FiltroMarca, FiltroDepartamento, FiltroGrupoProduto, FiltroSubGrupoProduto, FiltroIndicacao)
                    : dal.VendaAgrupada(agrupador, empresa, FiltroDataInicial, FiltroDataFinal.AddDays(1), FiltroCliente, FiltroGrupoCliente, FiltroComissionado, FiltroFornecedor, FiltroGrupoFornecedor,
                        FiltroProduto, FiltroMarca, FiltroDepartamento, FiltroGrupoProduto, FiltroSubGrupoProduto, FiltroIndicacao));
                // Runs on the list Agrupar returned and names its rows in place. Its return value,
                // if any, is not used.
                dal.CarregarNomes(agrupador, lista);
                return lista;
            }
        }

        /// <summary>
        /// One row per product (sortimento, named from ProdutoDal) or department (contribuição): the
        /// sales of period 1, and for sortimento of period 2 when both its ends are set, each less the
        /// finalised returns of the same period, the whole last day included.
        /// </summary>
        private List<VendaAnaliseDoisPeriodos> ListarAnalise(bool sortimento)
        {
            // Every query and product load of the analysis, including the per-product Carregar
            // calls, runs on this one connection.
            using (var cx = new Conexao())
            {
                var dal = new RelatorioComercialVendaDal(cx);
                var empresa = FiltroEmpresa.HasValue ? new Empresa { Id = FiltroEmpresa.Value } : null;
                // Each period is a start and an end one day after the chosen final day, so the
                // last day counts whole.
                var periodos = new List<(DateTime Inicio, DateTime Fim)> { (FiltroDataInicial, FiltroDataFinal.AddDays(1)) };
                // Period 2 exists only for sortimento and only with both of its ends set;
                // contribuição never has one.
                if (sortimento && FiltroDataInicialP2.HasValue && FiltroDataFinalP2.HasValue)
                    periodos.Add((FiltroDataInicialP2.Value, FiltroDataFinalP2.Value.AddDays(1)));
                // For each period index i, sales rows get sign +1 and returns rows sign -1, and i
                // == 1 marks period 2. ToList runs every query now, while cx is open.
                var figuras = periodos.SelectMany((p, i) => (sortimento
                        ? dal.AnaliseSortimento(p.Inicio, p.Fim, empresa, FiltroDepartamento, FiltroMarca, FiltroGrupoProduto, FiltroSubGrupoProduto, FiltroTipoVenda, FiltroStatusVenda)
                        : dal.AnaliseContribuicao(p.Inicio, p.Fim, empresa, FiltroTipoVenda, FiltroStatusVenda)).Select(l => (P2: i == 1, Sinal: 1m, Linha: l))
                    .Concat((sortimento
                        ? dal.AnaliseSortimentoDevolucao(p.Inicio, p.Fim, empresa, FiltroDepartamento, FiltroMarca, FiltroGrupoProduto, FiltroSubGrupoProduto)
                        : dal.AnaliseContribuicaoDevolucao(p.Inicio, p.Fim, empresa)).Select(l => (P2: i == 1, Sinal: -1m, Linha: l)))).ToList();
                // Groups by product for sortimento and by department otherwise, then nets each
                // period. A product sold 10 units for 500 and returned 2 for 100 in period 1 gets
                // QuantidadeP1 8 and TotalP1 400. Without period 2, the P2 sums cover no rows and
                // stay 0. The final ToList runs every Carregar call before the using disposes cx.
                return figuras.GroupBy(f => sortimento ? f.Linha.Produto.Id : f.Linha.Departamento.Id).Select(g => new VendaAnaliseDoisPeriodos
                {
                    Produto = sortimento ? new ProdutoDal(cx).Carregar(g.Key, CargaBusca.Simples) : g.First().Linha.Produto,
                    Departamento = g.First().Linha.Departamento,
                    TotalP1 = g.Where(f => !f.P2).Sum(f => f.Sinal * f.Linha.Total),
                    QuantidadeP1 = g.Where(f => !f.P2).Sum(f => f.Sinal * f.Linha.Quantidade),
                    TotalP2 = g.Where(f => f.P2).Sum(f => f.Sinal * f.Linha.Total),
                    QuantidadeP2 = g.Where(f => f.P2).Sum(f => f.Sinal * f.Linha.Quantidade),
                }).ToList();
            }
        }

        /// <summary>
        /// Appends the same filter summary Gerar writes, reading RelatorioSelecionado anew at each
        /// check. Its id lists match Gerar's except grupo de cliente, whose array here does not
        /// contain 39013.
        /// </summary>
        void SetarFiltro(ref string filtro)
        {
            // Filtro de empresa
            if (FiltroEmpresa.HasValue) filtro += $"Empresa: {FiltroEmpresa.Value:D3} | ";
            // Filtro do período inicial e final
            if (RelatorioSelecionado.Id != 39006)
            {
                // As in Gerar, 39006 gets no period, and each piece ends with " | ". A caller that
                // wants Gerar's exact text still has to trim the result.
                filtro += $"Período: {FiltroDataInicial:dd/MM/yyyy} a {FiltroDataFinal:dd/MM/yyyy} | ";
            }

            // Period 2 is added only for 39025 and only with both of its dates set.
            if (RelatorioSelecionado.Id == 39025)
            {
                if (FiltroDataInicialP2.HasValue)
                {
                    if (FiltroDataFinalP2.HasValue)
                    {
                        filtro += $"Período 2: {FiltroDataInicialP2.Value:dd/MM/yyyy} a {FiltroDataFinalP2.Value:dd/MM/yyyy} | ";

                    }
                }

            }


            // Tipo, forma, condição and "Programado" are limited to the two sales listings, as in
            // Gerar.
            if (new[] { 39000, 39001 }.Contains(RelatorioSelecionado.Id))
            {
                if (FiltroTipoVenda.HasValue) filtro += $"Tipo: {FiltroTipoVenda.Value.GetEnumDescription()} | ";
            }
            if (new[] { 39000, 39001, 39034 }.Contains(RelatorioSelecionado.Id))
            {
                if (FiltroStatusVenda.HasValue) filtro += $"Status: {FiltroStatusVenda.Value.GetEnumDescription()} | ";
            }
            if (new[] { 39000, 39001 }.Contains(RelatorioSelecionado.Id))
            {
                if (FiltroFormaCobranca?.Id > 0) filtro += $"Forma de Cobrança: {FiltroFormaCobranca.Nome} | ";
            }
            if (new[] { 39000, 39001 }.Contains(RelatorioSelecionado.Id))
            {
                if (FiltroCondicaoPagamento?.Id > 0) filtro += $"Condição de Pagamento: {FiltroCondicaoPagamento.Nome} | ";
            }
            if (new[] { 39000, 39001 }.Contains(RelatorioSelecionado.Id))
            {
                if (FiltroIsFiscal.HasValue) filtro += $"Programado: {(FiltroIsFiscal.Value ? "Sim" : "Não")} | ";
            }
            // Comissionado is shown for the same ids as in Gerar, which leave out 39002 and the
            // returns saldo reports.
            if (new[] { 39000, 39001, 39003, 39004, 39005, 39021, 39022, 39028, 39014, 39007, 39008 }.Contains(RelatorioSelecionado.Id))
            {
                if (FiltroComissionado?.Id > 0) filtro += $"Comissionado: {FiltroComissionado.RazaoSocial} | ";
            }
            if (new[] { 39000, 39001, 39002, 39003, 39004, 39005, 39021, 39022, 39028, 39035, 39007, 39008, 39009, 39010, 39011, 39012, 39023, 39024, 39029, 39013, 39014, 39019, 39020, 39034 }.Contains(RelatorioSelecionado.Id))
            {
                if (FiltroCliente?.Id > 0) filtro += $"Cliente: {FiltroCliente.RazaoSocial} | ";
            }
            // Grupo de cliente for the sales, returns and 39034 reports. The entregas id 39014 is
            // in this array, but 39013 is not.
            if (new[] { 39000, 39001, 39002, 39003, 39004, 39005, 39021, 39022, 39028, 39007, 39008, 39009, 39010, 39011, 39012, 39023, 39024, 39029, 39014, 39034 }.Contains(RelatorioSelecionado.Id))
            {
                if (FiltroGrupoCliente?.Id > 0) filtro += $"Grupo de cliente: {FiltroGrupoCliente.Nome} | ";
            }
            if (new[] { 39000, 39001, 39002, 39003, 39004, 39005, 39021, 39022, 39028, 39007, 39008, 39009, 39010, 39011, 39012, 39023, 39024, 39029, 39013, 39014, 39034 }.Contains(RelatorioSelecionado.Id))
            {
                if (FiltroFornecedor?.Id > 0) filtro += $"Fornecedor: {FiltroFornecedor.RazaoSocial} | ";
            }
            if (new[] { 39000, 39001, 39002, 39003, 39004, 39005, 39021, 39022, 39028, 39007, 39008, 39009, 39010, 39011, 39012, 39023, 39024, 39029, 39013, 39014, 39034 }.Contains(RelatorioSelecionado.Id))
            {
                if (FiltroGrupoFornecedor?.Id > 0) filtro += $"Grupo de fornecedor: {FiltroGrupoFornecedor.Nome} | ";
            }
            if (new[] { 39000, 39001, 39002, 39007, 39008, 39009, 39013, 39014, 39019, 39020, 39034 }.Contains(RelatorioSelecionado.Id))
            {
                if (FiltroProduto?.Id > 0) filtro += $"Produto: {FiltroProduto.Nome} | ";
            }
            if (new[] { 39000, 39001, 39002, 39003, 39004, 39005, 39021, 39028, 39007, 39008, 39009, 39010, 39011, 39012, 39023, 39024, 39029, 39014, 39034 }.Contains(RelatorioSelecionado.Id))
            {
                if (FiltroDepartamento?.Id > 0) filtro += $"Departamento: {FiltroDepartamento.Nome} | ";
            }
            // Marca leaves out 39003, the saldo by brand, and 39010, its returns counterpart, as
            // in Gerar.
            if (new[] { 39000, 39001, 39002, 39004, 39005, 39021, 39028, 39007, 39008, 39009, 39011, 39012, 39023, 39024, 39029, 39022, 39013, 39014, 39034 }.Contains(RelatorioSelecionado.Id))
            {
                if (FiltroMarca?.Id > 0) filtro += $"Marca: {FiltroMarca.Nome} | ";
            }
            if (new[] { 39000, 39001, 39002, 39007, 39008, 39009, 39034 }.Contains(RelatorioSelecionado.Id))
            {
                if (FiltroStatusProduto.HasValue) filtro += $"Status do Produto: {FiltroStatusProduto.Value.GetEnumDescription()} | ";
            }

            if (new[] { 39000, 39001, 39002, 39007, 39008, 39009, 39034 }.Contains(RelatorioSelecionado.Id))
            {
                if (FiltroTipoProduto.HasValue) filtro += $"Tipo de Produto: {FiltroTipoProduto.Value.GetEnumDescription()} | ";
            }

            if (new[] { 39000, 39001, 39002, 39007, 39008, 39009, 39034 }.Contains(RelatorioSelecionado.Id))
            {
                if (FiltroIsTinta.HasValue) filtro += $"Tinta: {(FiltroIsTinta.Value ? "Sim" : "Não")} | ";
            }

            if (new[] { 39000, 39001, 39002, 39003, 39004, 39021, 39022, 39028, 39007, 39008, 39009, 39010, 39023, 39024, 39029, 39013, 39014, 39034 }.Contains(RelatorioSelecionado.Id))
            {
                if (FiltroGrupoProduto?.Id > 0) filtro += $"Grupo de Produto: {FiltroGrupoProduto.Nome} | ";
            }

            // Subgroup array as in Gerar: 39005, 39021 and 39013 are not in it.
            if (new[] { 39000, 39001, 39002, 39003, 39004, 39028, 39007, 39008, 39009, 39010, 39024, 39029, 39022, 39014, 39034 }.Contains(RelatorioSelecionado.Id))
            {
                if (FiltroSubGrupoProduto?.Id > 0) filtro += $"Sub-grupo de Produto: {FiltroSubGrupoProduto.Nome} | ";

            }
            // Dias is always written for the three day-based reports, whatever its value.
            if (new[] { 39006, 39030, 39031 }.Contains(RelatorioSelecionado.Id))
            {
                filtro += $"Dias: {FiltroDias} | ";
            }
            // Always written for these ids, as "Sim" or "Não".
            if (new[] { 39000, 39001, 39002, 39003, 39004, 39005, 39021, 39022, 39027, 39028 }.Contains(RelatorioSelecionado.Id))
            {
                filtro += $"Incluir devoluções: {(ParametroIsIncluirDevolucoes ? "Sim" : "Não")} | ";
            }
            if (new[] { 39019, 39020 }.Contains(RelatorioSelecionado.Id))
            {
                if (FiltroStatusBonificacao.HasValue) filtro += $"Tipo: {FiltroStatusBonificacao.Value.GetEnumDescription()} | ";
            }
            if (new[] { 39019, 39020 }.Contains(RelatorioSelecionado.Id))
            {
                if (FiltroIsEmitidoBonificacao.HasValue) filtro += $"Emitido: {(FiltroIsEmitidoBonificacao.Value ? "Sim" : "Não")} | ";
            }

            // Estoque shows for 39006 and 39034, the two reports that pass
            // FiltroProdutosComEstoque to a query.
            if (new[] { 39006, 39034 }.Contains(RelatorioSelecionado.Id))
            {
                if (FiltroProdutosComEstoque.HasValue) filtro += $"Estoque: {(FiltroProdutosComEstoque.Value ? "Sim" : "Não")} | ";
            }
            if (new[] { 39034, 39001, 39000 }.Contains(RelatorioSelecionado.Id))
            {
                if (FiltroStatusOrcamento.HasValue) filtro += $"Status(Orçamento): {FiltroStatusOrcamento.Value.GetEnumDescription()} | ";
            }
            if (new[] { 39000, 39001, 39002, 39007, 39008, 39009, 39034 }.Contains(RelatorioSelecionado.Id))
            {
                if (FiltroProdutosAmostras.HasValue) filtro += $"Amostras: {(FiltroProdutosAmostras.Value ? "Sim" : "Não")} | ";
            }
            // Indicação adds 39033 to the cliente array's ids and keeps the same Id above zero
            // check.
            if (new[] { 39000, 39001, 39002, 39003, 39004, 39005, 39021, 39022, 39028, 39035, 39007, 39008, 39009, 39010, 39011, 39012, 39023, 39024, 39029, 39013, 39014, 39033, 39019, 39020, 39034 }.Contains(RelatorioSelecionado.Id))
            {
                if (FiltroIndicacao?.Id > 0) filtro += $"Indicação: {FiltroIndicacao.Nome} | ";
            }

            // The three 39034 flags follow with no value check, the same three lines Gerar writes
            // for that report.
            if (new[] { 39034 }.Contains(RelatorioSelecionado.Id))
            {
                filtro += $"Exibir Sem Vendas: {(FiltroExibirProdutosSemVendas ? "Sim" : "Não")} | ";
            }
            if (new[] { 39034 }.Contains(RelatorioSelecionado.Id))
            {
                filtro += $"Exibir Somente Sem Vendas: {(FiltroSomenteSemVendasPeriodo ? "Sim" : "Não")} | ";
            }

            // The last piece for 39034; like every piece, it leaves a trailing " | " for the
            // caller to trim.
            if (new[] { 39034 }.Contains(RelatorioSelecionado.Id))
            {
                filtro += $"Exibir Somente Com Vendas: {(FiltroSomenteComVendasPeriodo ? "Sim" : "Não")} | ";
            }
        }
    }
}
