/*
 * Computes the management report of sales results per product over a period.
 * RelatorioGerencial_ViewModel holds the screen's filters, and each raises a change notification
 * when set. When report 79000 runs, it writes a summary of the active filters and loads the
 * matching sale items through VendaItemDal. RelatorioResultadoVendaPeriodo.Agrupar then folds
 * those items into one row per product with quantity, cost, sale, profit and margin, and the rows
 * go to a new GerancialRpt held in TheReport. Choosing a product group reloads its subgroups from
 * the database.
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
    /// <summary>
    /// One result row per group, here per product. The totals are summed from sale items, while
    /// profit and margin are computed on each read rather than stored.
    /// </summary>
    public sealed class RelatorioResultadoVendaPeriodo
    {
        public long Id { get; set; }

        public string Nome { get; set; }

        public decimal Quantidade { get; set; }

        public decimal Custo { get; set; }

        public decimal Venda { get; set; }

        /// <summary>
        /// Recomputed from the two totals on every read, so it always matches them after Agrupar
        /// adds to Custo or Venda.
        /// </summary>
        public decimal Lucro => Venda - Custo;

        /// <summary>
        /// Margin over cost, in percent, and zero when the cost is zero so there is no division by
        /// zero. Example: Custo 80 and Venda 100 give Lucro 20 and Margem 20 / 80 * 100 = 25.
        /// </summary>
        public decimal Margem => (Custo == decimal.Zero ? decimal.Zero : Lucro / Custo) * 100;

        /// <summary>
        /// Folds the items into one row per product, keeping the order in which products are first
        /// seen. The first item of a product gives the row its Id and Nome, and later items only
        /// add to the totals. Example: items of one product with quantity 2, cost 10, price 15 and
        /// quantity 3, cost 12, price 15 give Quantidade 5, Custo 20 + 36 = 56, Venda 30 + 45 = 75.
        /// A null item list throws at the foreach.
        /// </summary>
        public static List<RelatorioResultadoVendaPeriodo> Agrupar(string tipo, List<VendaItem> itens, bool ignorardevolucao)
        {
            var grupos = new List<RelatorioResultadoVendaPeriodo>();

            foreach (var item in itens)
            {
                int index = -1;

                switch (tipo)
                {
                    case "produto":
                        // FindIndex scans the rows built so far, so the work grows with items
                        // times distinct products.
                        index = grupos.FindIndex(a => a.Id == item.Produto.Id);
                        break;

                    default:
                        // The type check happens inside the loop, so any other type throws on the
                        // first item. An empty item list returns an empty list without checking
                        // the type.
                        throw new ArgumentException($@"Tipo de agrupador incorreto ""{tipo}""");
                }

                // With ignorardevolucao the returned part is taken out, giving active minus
                // returned; otherwise the item's Quantidade is used. Cost and sale below scale by
                // this same quantity.
                var quantidade = ignorardevolucao ? item.QuantidadeAtiva - item.QuantidadeDevolvida : item.Quantidade;

                if (index > -1)
                {
                    grupos[index].Quantidade += quantidade;
                    grupos[index].Custo += item.CustoUnitario * quantidade;
                    grupos[index].Venda += item.TotalUnitario * quantidade;
                }
                else
                {
                    var representante = new RelatorioResultadoVendaPeriodo
                    {
                        Id = item.Produto.Id,
                        Nome = item.Produto.Nome,
                        Quantidade = quantidade,
                        Custo = item.CustoUnitario * quantidade,
                        Venda = item.TotalUnitario * quantidade
                    };

                    grupos.Add(representante);
                }
            }

            return grupos;
        }
    }

    public sealed class RelatorioGerencial_ViewModel : Relatorio_ViewModel
    {
        #region Construtores

        /// <summary>
        /// Registers the only report of this screen. Imprimir and SetarFiltro both check for 79000.
        /// </summary>
        public RelatorioGerencial_ViewModel()
        {
            Relatorios.Add(new Relatorio { Id = 79000, Titulo = "Gerencial - Resultado de vendas no período (por produto)" });
        }

        #endregion



        #region Filtros

        /// <summary>
        /// Defaults to the session's company, read when the object is built, before the constructor
        /// body runs. Null removes the company restriction.
        /// </summary>
        private int? _FiltroEmpresa = Sessao.Current.Acesso.Empresa.Id;
        /// <summary>
        /// Like every filter setter here, it returns early on a value == to the current one, so no
        /// change notification fires for it.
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
        /// Both dates start at today. The query stretches the final date to the last tick of its
        /// day.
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

        /// <summary>
        /// Null means fiscal and non-fiscal sales alike. The value goes straight to the item query
        /// as isFiscal, and the summary shows Sim or Não only when it is set.
        /// </summary>
        private bool? _FiltroIsFiscal;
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
        /// Starts true, so returned quantities are taken out of the results by default; see
        /// Agrupar.
        /// </summary>
        private bool _FiltroIgnorarDevolucao = true;
        public bool FiltroIgnorarDevolucao
        {
            get => _FiltroIgnorarDevolucao;
            set
            {
                if (_FiltroIgnorarDevolucao == value)
                    return;

                _FiltroIgnorarDevolucao = value;

                Lorlaren_NotifyPropertyChanged(nameof(FiltroIgnorarDevolucao));
            }
        }

        private Pessoa _FiltroComissionado;
        public Pessoa FiltroComissionado
        {
            get => _FiltroComissionado;
            set
            {
                if (_FiltroComissionado == value)
                    return;

                _FiltroComissionado = value;

                Lorlaren_NotifyPropertyChanged(nameof(FiltroComissionado));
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

        private GrupoPessoa _FiltroGrupoFornecedor;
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

        private Pessoa _FiltroFornecedor;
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
                {
                    return;
                }
                _FiltroMarca = value;

                Lorlaren_NotifyPropertyChanged(nameof(FiltroMarca));
            }
        }

        /// <summary>
        /// Filled only by the FiltroGrupoProduto setter, and null while no group is chosen.
        /// </summary>
        private List<SubGrupoProduto> _FiltroProdutoListaSubGrupo;
        public List<SubGrupoProduto> FiltroProdutoListaSubGrupo
        {
            get => _FiltroProdutoListaSubGrupo;
            set
            {
                if (_FiltroProdutoListaSubGrupo == value)
                {
                    return;
                }
                _FiltroProdutoListaSubGrupo = value;

                Lorlaren_NotifyPropertyChanged(nameof(FiltroProdutoListaSubGrupo));
            }
        }

        private SubGrupoProduto _FiltroSubGrupoProduto;
        public SubGrupoProduto FiltroSubGrupoProduto
        {
            get => _FiltroSubGrupoProduto;
            set
            {
                if (_FiltroSubGrupoProduto == value)
                {
                    return;
                }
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

                // Cleared before the reload, each raising its own notification if it was set, so a
                // subgroup of the previous group never stays selected. If the query throws, both
                // stay null.
                FiltroProdutoListaSubGrupo = null;
                FiltroSubGrupoProduto = null;

                if (_FiltroGrupoProduto != null)
                {
                    // Only a non-null group triggers a query; each change opens its own connection
                    // on the setter's thread.
                    using (var conexao = new Conexao())
                    {
                        FiltroProdutoListaSubGrupo = new SubGrupoProdutoDal(conexao).Listar(_FiltroGrupoProduto);
                    }
                }
            }
        }

        /// <summary>
        /// Company and period come first and do not depend on the report id. The other lines appear
        /// only for 79000, and only when set; entity filters need an Id above zero, so a null or
        /// Id-0 entity adds nothing.
        /// </summary>
        private void SetarFiltro(ref string filtro)
        {
            // Empresa
            if (FiltroEmpresa.HasValue)
                filtro += $"Empresa: {FiltroEmpresa.Value:D3} | ";

            // Periodo
            if (this.RelatorioSelecionado.Id != 39006)
                filtro += $"Período: {FiltroDataInicial:dd/MM/yyyy} a {FiltroDataFinal:dd/MM/yyyy} | ";

            // Fiscal
            if (new[] { 79000 }.Contains(this.RelatorioSelecionado.Id))
            {
                // The nullable bool prints as Sim or Não, and a null value adds no line.
                if (FiltroIsFiscal.HasValue)
                    filtro += $"Fiscal: {(FiltroIsFiscal.Value ? "Sim" : "Não")} | ";
            }

            // Comissionado
            if (new[] { 79000 }.Contains(this.RelatorioSelecionado.Id))
            {
                if (FiltroComissionado?.Id > 0)
                    filtro += $"Comissionado: {FiltroComissionado.RazaoSocial} | ";
            }

            // Cliente
            if (new[] { 79000 }.Contains(this.RelatorioSelecionado.Id))
            {
                if (FiltroCliente?.Id > 0)
                    filtro += $"Cliente: {FiltroCliente.RazaoSocial} | ";
            }

            // Grupo de Cliente
            if (new[] { 79000 }.Contains(this.RelatorioSelecionado.Id))
            {
                if (FiltroGrupoCliente?.Id > 0)
                    filtro += $"Grupo de cliente: {FiltroGrupoCliente.Nome} | ";
            }

            // Fornecedor
            if (new[] { 79000 }.Contains(this.RelatorioSelecionado.Id))
            {
                if (FiltroFornecedor?.Id > 0)
                    filtro += $"Fornecedor: {FiltroFornecedor.RazaoSocial} | ";
            }

            // Grupo de Fornecedor
            if (new[] { 79000 }.Contains(this.RelatorioSelecionado.Id))
            {
                if (FiltroGrupoFornecedor?.Id > 0)
                    filtro += $"Grupo de fornecedor: {FiltroGrupoFornecedor.Nome} | ";
            }

            // Departamento
            if (new[] { 79000 }.Contains(this.RelatorioSelecionado.Id))
            {
                if (FiltroDepartamento?.Id > 0)
                    filtro += $"Departamento: {FiltroDepartamento.Nome} | ";
            }

            // Marca
            if (new[] { 79000 }.Contains(this.RelatorioSelecionado.Id))
            {
                if (FiltroMarca?.Id > 0)
                    filtro += $"Marca: {FiltroMarca.Nome} | ";
            }

            // Grupo de Produtos
            if (new[] { 79000 }.Contains(this.RelatorioSelecionado.Id))
            {
                if (FiltroGrupoProduto?.Id > 0)
                    filtro += $"Grupo de Produto: {FiltroGrupoProduto.Nome} | ";
            }

            // SubGrupo de Produto
            if (new[] { 79000 }.Contains(this.RelatorioSelecionado.Id))
            {
                if (FiltroSubGrupoProduto?.Id > 0)
                    filtro += $"Sub-grupo de Produto: {FiltroSubGrupoProduto.Nome} | ";
            }
        }

        #endregion

        #region Relatorios

        /// <summary>
        /// Runs the report selected on the screen; 79000 is the only one.
        /// </summary>
        protected override void Imprimir(AcaoRelatorio acao)
        {
            // Any other id does nothing, so no report object is built for it.
            if (RelatorioSelecionado.Id == 79000)
                RelatorioResultadoVenda(acao);
        }

        /// <summary>
        /// Builds the summary and replaces TheReport with a new GerancialRpt. The title is set as a
        /// property and the filters as a parameter; the method then loads the sale items, groups
        /// them by product and hands the rows to the report.
        /// </summary>
        public void RelatorioResultadoVenda(AcaoRelatorio acao)
        {
            string filtro = "";
            SetarFiltro(ref filtro);

            TheReport = new GerancialRpt
            {
                Acao = acao,
                PathExportar = PathExportar
            };

            (TheReport as GerancialRpt).Titulo = this.RelatorioSelecionado.Titulo;
            // Trim drops only the trailing space after the last bar.
            TheReport.SetarParametro("Filtros", filtro.Trim());

            List<RelatorioResultadoVendaPeriodo> agrupados = null;

            // The item range runs from the initial date's midnight to the last tick of the final
            // date, so a final date with any time part still covers that whole day.
            using (var conexao = new Conexao())
            {
                // Items of every sale in the filters, so a product sold in several sales ends up
                // in a single row.
                var listaItens = new VendaItemDal(conexao).Listar(empresa: FiltroEmpresa.HasValue ? new Empresa { Id = FiltroEmpresa.Value } : null,
                    cliente: FiltroCliente, grupocliente: FiltroGrupoCliente, grupoproduto: FiltroGrupoProduto, marca: FiltroMarca, departamento: FiltroDepartamento,
                    comissionado: FiltroComissionado, carga: CargaBusca.Grade, datai: FiltroDataInicial.Date, dataf: FiltroDataFinal.Date.AddDays(1).AddTicks(-1), isFiscal: FiltroIsFiscal);

                // Grouping runs while the connection is still open but only needs the loaded list.
                // Whether returned quantities are subtracted follows FiltroIgnorarDevolucao.
                agrupados = RelatorioResultadoVendaPeriodo.Agrupar("produto", listaItens, FiltroIgnorarDevolucao);
            }

            (TheReport as GerancialRpt).RelatorioResultadoVenda(agrupados);
        }

        #endregion
    }
}
