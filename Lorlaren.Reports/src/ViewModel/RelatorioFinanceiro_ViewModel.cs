/*
 * Drives the financial reports screen. It registers report entries in the inherited Relatorios
 * list, keeps the filter values the screen binds to, and turns the selected entry into output.
 * Imprimir reads RelatorioSelecionado and the filters and builds a filter summary through
 * SetarFiltro. It then opens a Conexao, queries the Dal classes and hands the rows to a report
 * class placed in TheReport, along with the Acao and PathExportar it was given. The spreadsheet
 * entry instead writes a ClosedXML workbook and saves it through a file dialog.
 * ExportarExcelCommand runs Imprimir on a worker task guarded by IsBusy, and a report must be
 * selected first because both SetarFiltro and Imprimir read RelatorioSelecionado.Id directly.
 */
using ClosedXML.Excel;
using Microsoft.Win32;
using Lorlaren.Business;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Reports;
using Lorlaren.Reports.ReportClass;
using Lorlaren.Tools;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Lorlaren.Reports.ViewModel
{
    /// <summary>
    /// View model for the financial report screen. The constructor fills the report list,
    /// SetarFiltro turns the current filters into summary text, and Imprimir
    /// builds the chosen report on a worker task.
    /// </summary>
    public sealed class RelatorioFinanceiro_ViewModel : Relatorio_ViewModel
    {
        /// <summary>
        /// Each Id added here needs a matching case in Imprimir to produce
        /// output. It also needs entries in SetarFiltro's Id lists for its filters to appear in the
        /// summary.
        /// </summary>
        public RelatorioFinanceiro_ViewModel()
        {
            // Id holds the TipoRelatorio value as an int. SetarFiltro and Imprimir compare it
            // against the same enum cast to long, so the numeric value never has to be known here.
            // Titulo is passed to each report as its title, and after RemoverAcentos and replacing
            // spaces with underscores it also becomes the base of the PDF and xlsx file names.
            // Editing a title therefore changes those names too.
            Relatorios.Add(new Relatorio { Id = (int)TipoRelatorio.ContaReceber, Titulo = "Listagem de Contas a Receber" });
            // The two cost-centre entries share one Imprimir case. They differ from the plain
            // listings only in loading invoices with CargaBusca.Completa and printing through
            // ImprimirListagemComCentroCusto.
            Relatorios.Add(new Relatorio { Id = (int)TipoRelatorio.ContaReceberCentroCusto, Titulo = "Listagem de Contas a Receber com Centro de Custo" });
            // Settlement entries read FaturaBaixaDal over the period with FiltroDataInicial.Value
            // and fim.Value, so both filter dates must be set before printing them.
            Relatorios.Add(new Relatorio { Id = (int)TipoRelatorio.ContaBaixaReceber, Titulo = "Contas a Receber - Baixa" });
            // The open-balance entries from here through the plano de contas one end in
            // RelatorioFinanceiroDal.ListarSaldos, each with a different
            // RelatorioFinanceiroAgrupador. They receive the company and FiltroFormaCobranca but
            // no dates.
            Relatorios.Add(new Relatorio { Id = (int)TipoRelatorio.ContaSaldoReceberCliente, Titulo = "Contas a Receber - Saldo em aberto por cliente" });
            Relatorios.Add(new Relatorio { Id = (int)TipoRelatorio.ContaSaldoReceberFormaCobranca, Titulo = "Contas a Receber - Saldo em aberto por forma de cobrança" });
            Relatorios.Add(new Relatorio { Id = (int)TipoRelatorio.ContaSaldoReceberVendedor, Titulo = "Contas a Receber - Saldo em aberto por vendedor" });
            Relatorios.Add(new Relatorio { Id = (int)TipoRelatorio.ContaSaldoReceberPlanoConta, Titulo = "Contas a Receber - Saldo em aberto por plano de contas" });
            // The overdue entries use the same Pessoa grouping as the per-client balance and add
            // isAtrasado: true to the ListarSaldos call.
            Relatorios.Add(new Relatorio { Id = (int)TipoRelatorio.ContaSaldoReceberAtrasoCliente, Titulo = "Contas a Receber - Saldo em atraso por cliente" });
            // The credit entries are printed without a Filtros parameter, and of all the filters
            // only FiltroPessoa narrows them.
            Relatorios.Add(new Relatorio { Id = (int)TipoRelatorio.ContaSaldoReceberCredito, Titulo = "Contas a Receber - Saldo de créditos por cliente" });
            // Payable entries from here mirror the receivable ones above and reach the same
            // Imprimir cases, which choose ContasPagar from the Id. There is no payable
            // counterpart to the per-vendor balance.
            Relatorios.Add(new Relatorio { Id = (int)TipoRelatorio.ContaPagar, Titulo = "Listagem de Contas a Pagar" });
            Relatorios.Add(new Relatorio { Id = (int)TipoRelatorio.ContaPagarCentroCusto, Titulo = "Listagem de Contas a Pagar com Centro de Custo" });
            Relatorios.Add(new Relatorio { Id = (int)TipoRelatorio.ContaBaixaPagar, Titulo = "Contas a Pagar - Baixa" });
            Relatorios.Add(new Relatorio { Id = (int)TipoRelatorio.ContaSaldoPagarFornecedor, Titulo = "Contas a Pagar - Saldo em aberto por fornecedor" });
            Relatorios.Add(new Relatorio { Id = (int)TipoRelatorio.ContaSaldoPagarFormaCobranca, Titulo = "Contas a Pagar - Saldo em aberto por forma de cobrança" });
            Relatorios.Add(new Relatorio { Id = (int)TipoRelatorio.ContaSaldoPagarPlanoConta, Titulo = "Contas a Pagar - Saldo em aberto por plano de contas" });
            Relatorios.Add(new Relatorio { Id = (int)TipoRelatorio.ContaSaldoPagarAtrasoFornecedor, Titulo = "Contas a Pagar - Saldo em atraso por fornecedor" });
            Relatorios.Add(new Relatorio { Id = (int)TipoRelatorio.ContaSaldoPagarCredito, Titulo = "Contas a Pagar - Saldo de créditos por fornecedor" });
            // The analytic and per-plan movement entries share one case and run the same movement
            // query. They differ only in the Agrupador string, Conta or PlanoContas, given to
            // ContaMovimentacaoRpt.
            Relatorios.Add(new Relatorio { Id = (int)TipoRelatorio.ContaMovimentacaoCaixaAnalitico, Titulo = "Movimentações - Movimentação de caixa/contas analítico" });
            Relatorios.Add(new Relatorio { Id = (int)TipoRelatorio.ContaMovimentacaoCaixaPlanoConta, Titulo = "Movimentações – Movimentações de caixa/conta por plano de contas" });
            // The day-balance entry reads account closings instead of movements, and its summary
            // shows only the final date.
            Relatorios.Add(new Relatorio { Id = (int)TipoRelatorio.ContaMovimentacaoSaldoDia, Titulo = "Movimentações - Saldo em caixas/Contas no dia" });
            Relatorios.Add(new Relatorio { Id = (int)TipoRelatorio.ContaMovimentacaoLivro, Titulo = "Movimentações - Livro Caixa/Conta" });
            // Both commission entries share one case. Which layout prints, partners or plain,
            // follows from the first loaded movement's Origem, not from the entry picked, so
            // either title can come out in either layout.
            Relatorios.Add(new Relatorio { Id = (int)TipoRelatorio.ContaMovimentacaoComissao, Titulo = "Comissões - Comissão Sintética (Parceiros)" });
            Relatorios.Add(new Relatorio { Id = (int)TipoRelatorio.ContaMovimentacaoComissaoVendedor, Titulo = "Comissões - Comissão Sintética" });
            // The cash-flow, D.R.E and analytic cash-flow entries all combine FluxoCaixa rows with
            // the cheque lists. The D.R.E also adds per-plan totals from MovimentacaoPorPlanoConta
            // and two inventory values.
            Relatorios.Add(new Relatorio { Id = (int)TipoRelatorio.ContaMovimentacaoFluxoCaixa, Titulo = "Movimentações - Fluxo de Caixa" });
            Relatorios.Add(new Relatorio { Id = (int)TipoRelatorio.ContaMovimentacaoDRE, Titulo = "D.R.E - Demonstração do Resultado do Exercício" });
            Relatorios.Add(new Relatorio { Id = (int)TipoRelatorio.ContaMovimentacaoFluxoCaixaAnalitico, Titulo = "Movimentações - Fluxo de Caixa Analítico" });
            // This entry passes FiltroDias and the company to NaoComissionadosXDias, so
            // FiltroEmpresa must have a value when it is printed.
            Relatorios.Add(new Relatorio { Id = (int)TipoRelatorio.ContaMovimentacaoComissaoVendedorXDias, Titulo = "Comissões - Não tem comissão a mais de ... dias" });
            // This entry writes a spreadsheet of receivable and payable settlements with ClosedXML
            // instead of filling a report class.
            Relatorios.Add(new Relatorio { Id = (int)TipoRelatorio.ContaMovimentacaoExportarExcel, Titulo = "Movimentações - Movimentação de caixa/contas (Exportar Excel)" });
        }

        #region Propriedades

        /// <summary>
        /// Null means this filter is not set, and SetarFiltro adds the Baixado segment only when a
        /// value exists. Every setter below returns early on an unchanged value, so Lorlaren_NotifyPropertyChanged
        /// fires only on real changes.
        /// </summary>
        private bool? _FiltroIsBaixado;
        /// <summary>
        /// Nullable setters compare with the lifted ==, so null to null counts as equal, while null
        /// to false or false to null is a change and notifies.
        /// </summary>
        public bool? FiltroIsBaixado
        {
            get { return _FiltroIsBaixado; }
            set
            {
                if (_FiltroIsBaixado == value)
                    return;
                _FiltroIsBaixado = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroIsBaixado));
            }
        }

        /// <summary>
        /// Read once when the view model is created, from the current session's company. Later
        /// session changes do not reach it. Null removes the Empresa segment, but the commission
        /// cases cast it to int and need a value.
        /// </summary>
        private int? _FiltroEmpresa = Sessao.Current.Acesso.Empresa.Id;
        /// <summary>
        /// Imprimir wraps this value in a new Empresa that carries only the Id. A null value gives
        /// a null Empresa to every Dal call outside the two commission cases.
        /// </summary>
        public int? FiltroEmpresa
        {
            get { return _FiltroEmpresa; }
            set
            {
                if (_FiltroEmpresa == value)
                    return;
                _FiltroEmpresa = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroEmpresa));
            }
        }

        /// <summary>
        /// Starts as Ativo, so the status segment appears in list reports until the user clears
        /// it.
        /// </summary>
        private FaturaStatus? _FiltroFaturaStatus = FaturaStatus.Ativo;
        /// <summary>
        /// Both plain invoice listings and both cost-centre listings pass this to FaturaDal.Listar
        /// unchanged, and SetarFiltro prints its enum description.
        /// </summary>
        public FaturaStatus? FiltroFaturaStatus
        {
            get { return _FiltroFaturaStatus; }
            set
            {
                if (_FiltroFaturaStatus == value)
                    return;
                _FiltroFaturaStatus = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroFaturaStatus));
            }
        }

        /// <summary>
        /// Starts at the enum's default value. The invoice listings pass it to FaturaDal.Listar as
        /// the date field to filter on, and SetarFiltro prints a labelled date range for them only
        /// when it is not Nenhum.
        /// </summary>
        private FaturaFiltroData _FiltroFaturaData;
        public FaturaFiltroData FiltroFaturaData
        {
            get { return _FiltroFaturaData; }
            set
            {
                if (_FiltroFaturaData == value)
                    return;
                _FiltroFaturaData = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroFaturaData));
            }
        }

        /// <summary>
        /// DateTime.Today is taken at construction, so both dates start on the same day. A screen
        /// left open past midnight keeps the earlier day.
        /// </summary>
        private DateTime? _FiltroDataInicial = DateTime.Today;
        /// <summary>
        /// The settlement, cash-flow, D.R.E and spreadsheet cases read .Value on this property.
        /// Leaving it null there throws InvalidOperationException before any report is built.
        /// </summary>
        public DateTime? FiltroDataInicial
        {
            get { return _FiltroDataInicial; }
            set
            {
                if (_FiltroDataInicial == value)
                    return;
                _FiltroDataInicial = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroDataInicial));
            }
        }

        private DateTime? _FiltroDataFinal = DateTime.Today;
        /// <summary>
        /// Imprimir turns this into fim, the last tick of the same day, for the invoice,
        /// settlement, movement, commission and flow queries. It passes the value unchanged to the
        /// cheque queries, the day-balance comparison and the closing-inventory read.
        /// </summary>
        public DateTime? FiltroDataFinal
        {
            get { return _FiltroDataFinal; }
            set
            {
                if (_FiltroDataFinal == value)
                    return;
                _FiltroDataFinal = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroDataFinal));
            }
        }

        private Pessoa _FiltroPessoa;
        /// <summary>
        /// The invoice and settlement queries take this object directly. The credit-balance report
        /// filters on its Id in memory, where a null person or an Id of 0 means no person filter.
        /// </summary>
        public Pessoa FiltroPessoa
        {
            get { return _FiltroPessoa; }
            set
            {
                // The static Equals handles null on either side before calling the type's own
                // Equals.
                if (Equals(_FiltroPessoa, value))
                    return;
                _FiltroPessoa = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroPessoa));
            }
        }

        private GrupoPessoa _FiltroGrupoPessoa;
        /// <summary>
        /// Passed to the invoice listings. SetarFiltro shows it only for the commission entry
        /// titled with Parceiros.
        /// </summary>
        public GrupoPessoa FiltroGrupoPessoa
        {
            get { return _FiltroGrupoPessoa; }
            set
            {
                if (Equals(_FiltroGrupoPessoa, value))
                    return;
                _FiltroGrupoPessoa = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroGrupoPessoa));
            }
        }

        private FormaCobranca _FiltroFormaCobranca;
        /// <summary>
        /// Reaches the invoice and settlement queries, every ListarSaldos call and both settlement
        /// reads of the spreadsheet.
        /// </summary>
        public FormaCobranca FiltroFormaCobranca
        {
            get { return _FiltroFormaCobranca; }
            set
            {
                if (Equals(_FiltroFormaCobranca, value))
                    return;
                _FiltroFormaCobranca = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroFormaCobranca));
            }
        }

        private string _FiltroDocumento;
        /// <summary>
        /// Passed as the document filter to the invoice listings and as documento to the settlement
        /// report's query.
        /// </summary>
        public string FiltroDocumento
        {
            get { return _FiltroDocumento; }
            set
            {
                // The comparison is ordinal, so a change only in letter case still counts as a
                // change and notifies.
                if (string.Equals(_FiltroDocumento, value, StringComparison.Ordinal))
                    return;
                _FiltroDocumento = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroDocumento));
            }
        }

        private PlanoConta _FiltroPlanoContas;
        /// <summary>
        /// Reaches the invoice, settlement and movement queries, including the spreadsheet's
        /// settlement reads.
        /// </summary>
        public PlanoConta FiltroPlanoContas
        {
            get { return _FiltroPlanoContas; }
            set
            {
                if (Equals(_FiltroPlanoContas, value))
                    return;
                _FiltroPlanoContas = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroPlanoContas));
            }
        }

        private bool? _FiltroIsBoletoEmitido;
        public bool? FiltroIsBoletoEmitido
        {
            get { return _FiltroIsBoletoEmitido; }
            set
            {
                if (_FiltroIsBoletoEmitido == value)
                    return;
                _FiltroIsBoletoEmitido = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroIsBoletoEmitido));
            }
        }

        private bool? _FiltroIsProgramado;
        /// <summary>
        /// The invoice listings pass this as isFiscal to FaturaDal.Listar. The settlement report
        /// does not send it to the query; it loads the rows first and then keeps only those whose
        /// invoice's IsFiscal equals this value.
        /// </summary>
        public bool? FiltroIsProgramado
        {
            get { return _FiltroIsProgramado; }
            set
            {
                if (_FiltroIsProgramado == value)
                    return;
                _FiltroIsProgramado = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroIsProgramado));
            }
        }

        private bool? _FiltroIsDescontado;
        public bool? FiltroIsDescontado
        {
            get { return _FiltroIsDescontado; }
            set
            {
                if (_FiltroIsDescontado == value)
                    return;
                _FiltroIsDescontado = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroIsDescontado));
            }
        }

        private bool? _FiltroIsConciliado;
        public bool? FiltroIsConciliado
        {
            get { return _FiltroIsConciliado; }
            set
            {
                if (_FiltroIsConciliado == value)
                    return;
                _FiltroIsConciliado = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroIsConciliado));
            }
        }

        private Venda _FiltroVenda;
        public Venda FiltroVenda
        {
            get { return _FiltroVenda; }
            set
            {
                if (Equals(_FiltroVenda, value))
                    return;
                _FiltroVenda = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroVenda));
            }
        }

        private Dfe _FiltroDfe;
        public Dfe FiltroDfe
        {
            get { return _FiltroDfe; }
            set
            {
                if (Equals(_FiltroDfe, value))
                    return;
                _FiltroDfe = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroDfe));
            }
        }

        private ConhecimentoTransporte _FiltroConhecimentoTransporte;
        public ConhecimentoTransporte FiltroConhecimentoTransporte
        {
            get { return _FiltroConhecimentoTransporte; }
            set
            {
                if (Equals(_FiltroConhecimentoTransporte, value))
                    return;
                _FiltroConhecimentoTransporte = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroConhecimentoTransporte));
            }
        }

        private Pessoa _FiltroComissionado;
        public Pessoa FiltroComissionado
        {
            get { return _FiltroComissionado; }
            set
            {
                if (Equals(_FiltroComissionado, value))
                    return;
                _FiltroComissionado = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroComissionado));
            }
        }

        private Fatura _FiltroFatura;
        /// <summary>
        /// Only the commission query receives this, as the fatura argument of
        /// PessoaComissaoDal.Listar.
        /// </summary>
        public Fatura FiltroFatura
        {
            get { return _FiltroFatura; }
            set
            {
                if (Equals(_FiltroFatura, value))
                    return;
                _FiltroFatura = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroFatura));
            }
        }

        private long? _FiltroIdTransacao;
        public long? FiltroIdTransacao
        {
            get { return _FiltroIdTransacao; }
            set
            {
                if (_FiltroIdTransacao == value)
                    return;
                _FiltroIdTransacao = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroIdTransacao));
            }
        }

        private ContaMovimentacao _FiltroContaMovimentacao;
        public ContaMovimentacao FiltroContaMovimentacao
        {
            get { return _FiltroContaMovimentacao; }
            set
            {
                if (Equals(_FiltroContaMovimentacao, value))
                    return;
                _FiltroContaMovimentacao = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroContaMovimentacao));
            }
        }

        private AdquirenteMovimentacao _FiltroAdquirenteMovimentacao;
        public AdquirenteMovimentacao FiltroAdquirenteMovimentacao
        {
            get { return _FiltroAdquirenteMovimentacao; }
            set
            {
                if (Equals(_FiltroAdquirenteMovimentacao, value))
                    return;
                _FiltroAdquirenteMovimentacao = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroAdquirenteMovimentacao));
            }
        }

        private Cheque _FiltroCheque;
        public Cheque FiltroCheque
        {
            get { return _FiltroCheque; }
            set
            {
                if (Equals(_FiltroCheque, value))
                    return;
                _FiltroCheque = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroCheque));
            }
        }

        private PessoaCredito _FiltroPessoaCredito;
        public PessoaCredito FiltroPessoaCredito
        {
            get { return _FiltroPessoaCredito; }
            set
            {
                if (Equals(_FiltroPessoaCredito, value))
                    return;
                _FiltroPessoaCredito = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroPessoaCredito));
            }
        }

        private Conta _FiltroContaCaixa;
        /// <summary>
        /// Null means every account. The movement queries get null, FluxoCaixa rows are not
        /// filtered, the day balance lists closings of all the company's accounts, and the
        /// spreadsheet's opening balance stays 0.
        /// </summary>
        public Conta FiltroContaCaixa
        {
            get { return _FiltroContaCaixa; }
            set
            {
                if (Equals(_FiltroContaCaixa, value))
                    return;

                _FiltroContaCaixa = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroContaCaixa));
            }
        }

        /// <summary>
        /// Used only by the spreadsheet export, where it chooses between the detailed layout and
        /// single formula cells.
        /// </summary>
        private bool _FiltroSomenteComMovimentacao;
        public bool FiltroSomenteComMovimentacao
        {
            get { return _FiltroSomenteComMovimentacao; }
            set
            {
                if (_FiltroSomenteComMovimentacao == value)
                    return;

                _FiltroSomenteComMovimentacao = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroSomenteComMovimentacao));
            }
        }

        /// <summary>
        /// Used only by the day-balance report, to keep only the closings with a balance.
        /// </summary>
        private bool _FiltroSomenteComSaldo;
        public bool FiltroSomenteComSaldo
        {
            get { return _FiltroSomenteComSaldo; }
            set
            {
                if (_FiltroSomenteComSaldo == value)
                    return;

                _FiltroSomenteComSaldo = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroSomenteComSaldo));
            }
        }

        /// <summary>
        /// Starts at 180. It feeds the overdue reports and the "no commission for more than ...
        /// days" report.
        /// </summary>
        private int _FiltroDias = 180;
        public int FiltroDias
        {
            get { return _FiltroDias; }
            set
            {
                if (_FiltroDias == value)
                    return;

                _FiltroDias = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroDias));
            }
        }

        #endregion

        #region Metodos Privados

        /// <summary>
        /// Appends one "label: value | " segment to filtro for each filter that applies to the
        /// selected report and has a value. The blocks run in a fixed order, which is the order
        /// shown in the summary. Every segment ends in " | " and callers only Trim whitespace, so a
        /// trailing "|" stays. For example, "Empresa: 007 | Baixado: Sim | " becomes "Empresa: 007
        /// | Baixado: Sim |".
        /// </summary>
        private void SetarFiltro(ref string filtro)
        {
            // Every block builds its array anew on each call and tests RelatorioSelecionado.Id
            // with Enumerable.Contains. Adding a report's Id to a block is enough for that segment
            // to appear. Order inside an array has no effect; only the order of the blocks does.
            if (new[]
            {
                (long)TipoRelatorio.ContaPagar,
                (long)TipoRelatorio.ContaReceber,
                (long)TipoRelatorio.ContaBaixaPagar,
                (long)TipoRelatorio.ContaBaixaReceber,
                (long)TipoRelatorio.ContaSaldoReceberCliente,
                (long)TipoRelatorio.ContaSaldoPagarFornecedor,
                (long)TipoRelatorio.ContaSaldoReceberFormaCobranca,
                (long)TipoRelatorio.ContaSaldoPagarFormaCobranca,
                (long)TipoRelatorio.ContaSaldoReceberVendedor,
                (long)TipoRelatorio.ContaSaldoReceberPlanoConta,
                (long)TipoRelatorio.ContaSaldoPagarPlanoConta,
                (long)TipoRelatorio.ContaSaldoReceberAtrasoCliente,
                (long)TipoRelatorio.ContaSaldoPagarAtrasoFornecedor,
                (long)TipoRelatorio.ContaMovimentacaoCaixaAnalitico,
                (long)TipoRelatorio.ContaMovimentacaoCaixaPlanoConta,
                (long)TipoRelatorio.ContaMovimentacaoLivro,
                (long)TipoRelatorio.ContaMovimentacaoFluxoCaixa,
                (long)TipoRelatorio.ContaMovimentacaoDRE,
                (long)TipoRelatorio.ContaReceberCentroCusto,
                (long)TipoRelatorio.ContaPagarCentroCusto,
                (long)TipoRelatorio.ContaMovimentacaoComissao,
                (long)TipoRelatorio.ContaMovimentacaoComissaoVendedor,
                (long)TipoRelatorio.ContaMovimentacaoComissaoVendedorXDias
            }.Contains(RelatorioSelecionado.Id))
            {
                // D3 pads to at least three digits, so 7 prints as "007" and 1234 stays "1234".
                if (FiltroEmpresa.HasValue)
                    filtro += string.Format("Empresa: {0:D3} | ", FiltroEmpresa.Value);
            }

            // For the invoice listings the label comes from FiltroFaturaData, the same value
            // Imprimir passes to FaturaDal.Listar, so the summary names the date field that is
            // actually queried.
            if (new[]
            {
                (long)TipoRelatorio.ContaPagar,
                (long)TipoRelatorio.ContaReceber,
                (long)TipoRelatorio.ContaPagarCentroCusto,
                (long)TipoRelatorio.ContaReceberCentroCusto
            }.Contains(RelatorioSelecionado.Id))
            {
                // A date range is shown only when both dates exist and a date field is chosen,
                // labelled with the description of FiltroFaturaData. Otherwise "Periodo: Nenhum"
                // is written. The "/" in dd/MM/yyyy is replaced by the current culture's date
                // separator.
                if (FiltroDataInicial.HasValue && FiltroDataFinal.HasValue && FiltroFaturaData != FaturaFiltroData.Nenhum)
                    filtro += string.Format("{0}: {1:dd/MM/yyyy} a {2:dd/MM/yyyy} | ", Funcoes.GetEnumDescription(FiltroFaturaData), FiltroDataInicial, FiltroDataFinal);
                else
                    filtro += "Periodo: Nenhum | ";
            }

            if (new[]
            {
                (long)TipoRelatorio.ContaMovimentacaoSaldoDia
            }.Contains(RelatorioSelecionado.Id))
            {
                // The day-balance report shows only the final date, as the balance day.
                if (FiltroDataFinal.HasValue)
                    filtro += string.Format("Dia do saldo: {0:dd/MM/yyyy} | ", FiltroDataFinal.Value);
            }

            // Settlement, open-balance, movement and partner-commission entries get a plain
            // Periodo segment with both dates, whatever date field is chosen.
            if (new[]
            {
                (long)TipoRelatorio.ContaBaixaPagar,
                (long)TipoRelatorio.ContaBaixaReceber,
                (long)TipoRelatorio.ContaBaixaPagar,

                (long)TipoRelatorio.ContaBaixaReceber,
                (long)TipoRelatorio.ContaSaldoReceberCliente,
                (long)TipoRelatorio.ContaSaldoPagarFornecedor,
                (long)TipoRelatorio.ContaSaldoReceberFormaCobranca,
                (long)TipoRelatorio.ContaSaldoPagarFormaCobranca,
                (long)TipoRelatorio.ContaSaldoReceberVendedor,
                (long)TipoRelatorio.ContaSaldoReceberPlanoConta,
                (long)TipoRelatorio.ContaSaldoPagarPlanoConta,
                (long)TipoRelatorio.ContaSaldoReceberAtrasoCliente,
                (long)TipoRelatorio.ContaSaldoPagarAtrasoFornecedor,
                (long)TipoRelatorio.ContaMovimentacaoCaixaAnalitico,
                (long)TipoRelatorio.ContaMovimentacaoCaixaPlanoConta,
                (long)TipoRelatorio.ContaMovimentacaoLivro,
                (long)TipoRelatorio.ContaMovimentacaoFluxoCaixa,
                (long)TipoRelatorio.ContaMovimentacaoDRE,
                (long)TipoRelatorio.ContaPagarCentroCusto,
                (long)TipoRelatorio.ContaReceberCentroCusto,
                (long)TipoRelatorio.ContaMovimentacaoComissao
            }.Contains(RelatorioSelecionado.Id))
            {
                // There is no null check here. string.Format renders a null date as empty text, so
                // a missing date leaves a blank slot instead of throwing.
                filtro += string.Format("Periodo: {0:dd/MM/yyyy} a {1:dd/MM/yyyy} | ", FiltroDataInicial, FiltroDataFinal);
            }

            // Only the four invoice listings show the Baixado and Status segments, and each adds
            // nothing when its filter is null.
            if (new[]
            {
                (long)TipoRelatorio.ContaPagar,
                (long)TipoRelatorio.ContaReceber,
                (long)TipoRelatorio.ContaPagarCentroCusto,
                (long)TipoRelatorio.ContaReceberCentroCusto
            }.Contains(RelatorioSelecionado.Id))
            {
                if (FiltroIsBaixado.HasValue)
                    filtro += "Baixado: " + (FiltroIsBaixado.Value ? "Sim" : "Não") + " | ";
            }

            if (new[]
            {
                (long)TipoRelatorio.ContaPagar,
                (long)TipoRelatorio.ContaReceber,
                (long)TipoRelatorio.ContaPagarCentroCusto,
                (long)TipoRelatorio.ContaReceberCentroCusto
            }.Contains(RelatorioSelecionado.Id))
            {
                if (FiltroFaturaStatus.HasValue)
                    filtro += "Status: " + Funcoes.GetEnumDescription(FiltroFaturaStatus) + " | ";
            }

            // The trailing comma after the last entry is allowed in a C# array initializer and
            // adds no element.
            if (new[]
            {
                (long)TipoRelatorio.ContaPagar,
                (long)TipoRelatorio.ContaReceber,
                (long)TipoRelatorio.ContaBaixaPagar,
                (long)TipoRelatorio.ContaBaixaReceber,
                (long)TipoRelatorio.ContaPagarCentroCusto,
                (long)TipoRelatorio.ContaReceberCentroCusto,
                (long)TipoRelatorio.ContaMovimentacaoComissao,
            }.Contains(RelatorioSelecionado.Id))
            {
                // ?.Id > 0 is false both for null and for Id 0, so an unset or unsaved person adds
                // nothing. The object filters below follow the same rule.
                if (FiltroPessoa?.Id > 0)
                    filtro += "Pessoa: " + FiltroPessoa.RazaoSocial + " | ";
            }

            if (new[]
            {
                (long)TipoRelatorio.ContaPagar,
                (long)TipoRelatorio.ContaReceber,
                (long)TipoRelatorio.ContaPagarCentroCusto,
                (long)TipoRelatorio.ContaReceberCentroCusto
            }.Contains(RelatorioSelecionado.Id))
            {
                if (FiltroDocumento.IsNotNull())
                    filtro += "Documento: " + FiltroDocumento + " | ";
            }

            if (new[]
            {
                (long)TipoRelatorio.ContaPagar,
                (long)TipoRelatorio.ContaReceber,
                (long)TipoRelatorio.ContaBaixaPagar,
                (long)TipoRelatorio.ContaBaixaReceber,
                (long)TipoRelatorio.ContaPagarCentroCusto,
                (long)TipoRelatorio.ContaReceberCentroCusto
            }.Contains(RelatorioSelecionado.Id))
            {
                if (FiltroFormaCobranca?.Id > 0)
                    filtro += "Forma de Cobrança: " + FiltroFormaCobranca.Nome + " | ";
            }

            if (new[]
            {
                (long)TipoRelatorio.ContaPagar,
                (long)TipoRelatorio.ContaReceber,
                (long)TipoRelatorio.ContaBaixaPagar,
                (long)TipoRelatorio.ContaBaixaReceber,
                (long)TipoRelatorio.ContaPagarCentroCusto,
                (long)TipoRelatorio.ContaReceberCentroCusto,
                (long)TipoRelatorio.ContaMovimentacaoCaixaPlanoConta,
                (long)TipoRelatorio.ContaMovimentacaoCaixaAnalitico
            }.Contains(RelatorioSelecionado.Id))
            {
                if (FiltroPlanoContas?.Id > 0)
                    filtro += "Plano de Contas: " + FiltroPlanoContas.Nome + " | ";
            }

            // Boleto status appears only for the plain receivable listing, not for its cost-centre
            // variant.
            if (RelatorioSelecionado.Id == (long)TipoRelatorio.ContaReceber)
            {
                if (FiltroIsBoletoEmitido.HasValue)
                    filtro += "Boleto Emitido: " + (FiltroIsBoletoEmitido.Value ? "Sim" : "Não") + " | ";
            }

            if (new[]
            {
                (long)TipoRelatorio.ContaPagar,
                (long)TipoRelatorio.ContaReceber,
                (long)TipoRelatorio.ContaBaixaPagar,
                (long)TipoRelatorio.ContaBaixaReceber,
                (long)TipoRelatorio.ContaSaldoReceberCliente,
                (long)TipoRelatorio.ContaSaldoPagarFornecedor,
                (long)TipoRelatorio.ContaSaldoReceberFormaCobranca,
                (long)TipoRelatorio.ContaSaldoPagarFormaCobranca,
                (long)TipoRelatorio.ContaSaldoReceberVendedor,
                (long)TipoRelatorio.ContaSaldoReceberPlanoConta,
                (long)TipoRelatorio.ContaSaldoPagarPlanoConta,
                (long)TipoRelatorio.ContaSaldoReceberAtrasoCliente,
                (long)TipoRelatorio.ContaSaldoPagarAtrasoFornecedor,
                (long)TipoRelatorio.ContaMovimentacaoCaixaAnalitico,
                (long)TipoRelatorio.ContaMovimentacaoCaixaPlanoConta,
                (long)TipoRelatorio.ContaMovimentacaoLivro,
                (long)TipoRelatorio.ContaPagarCentroCusto,
                (long)TipoRelatorio.ContaReceberCentroCusto
            }.Contains(RelatorioSelecionado.Id))
            {
                if (FiltroIsProgramado.HasValue)
                    filtro += "Programado: " + (FiltroIsProgramado.Value ? "Sim" : "Não") + " | ";
            }

            if (new[]
            {
                (long)TipoRelatorio.ContaReceber,
                (long)TipoRelatorio.ContaReceberCentroCusto,
            }.Contains(RelatorioSelecionado.Id))
            {
                if (FiltroIsDescontado.HasValue)
                    filtro += "Descontado: " + (FiltroIsDescontado.Value ? "Sim" : "Não") + " | ";
            }

            if (new[]
            {
                (long)TipoRelatorio.ContaReceber,
                (long)TipoRelatorio.ContaReceberCentroCusto,
            }.Contains(RelatorioSelecionado.Id))
            {
                // Venda prints its Id, while DFe and CTe below print their Numero. All three
                // appear only when the object's Id is positive.
                if (FiltroVenda?.Id > 0)
                    filtro += string.Format("Venda: {0} | ", FiltroVenda.Id);
            }

            if (new[]
            {
                (long)TipoRelatorio.ContaReceber,
                (long)TipoRelatorio.ContaReceberCentroCusto,
            }.Contains(RelatorioSelecionado.Id))
            {
                if (FiltroDfe?.Id > 0)
                    filtro += string.Format("DFe: {0} | ", FiltroDfe.Numero);
            }

            if (new[]
            {
                (long)TipoRelatorio.ContaReceber,
                (long)TipoRelatorio.ContaReceberCentroCusto,
            }.Contains(RelatorioSelecionado.Id))
            {
                if (FiltroConhecimentoTransporte?.Id > 0)
                    filtro += "CTe: " + FiltroConhecimentoTransporte.Numero + " | ";
            }

            if (new[]
            {
                (long)TipoRelatorio.ContaReceber,
                (long)TipoRelatorio.ContaReceberCentroCusto,
            }.Contains(RelatorioSelecionado.Id))
            {
                if (FiltroComissionado?.Id > 0)
                    filtro += "Comissionado: " + FiltroComissionado.RazaoSocial + " | ";
            }

            if (RelatorioSelecionado.Id == (long)TipoRelatorio.ContaMovimentacaoComissao)
            {
                if (FiltroGrupoPessoa?.Id > 0)
                    filtro += "Grupo de Pessoa: " + FiltroGrupoPessoa.Nome + " | ";
            }

            if (new[]
            {
                (long)TipoRelatorio.ContaMovimentacaoComissaoVendedorXDias,
            }.Contains(RelatorioSelecionado.Id))
            {
                // Dias is always printed for this report, even at the default of 180.
                filtro += string.Format("Dias: {0} | ", FiltroDias);
            }
        }

        /// <summary>
        /// The D.R.E lines, one per plano de contas used in the period: active invoices due in it
        /// (total and still open, receivable and payable), cheques due in it (total and still
        /// open) and the account movements made in it (only those of conta when it is set).
        /// </summary>
        private static List<PlanoContaMovimentacao> MovimentacaoPorPlanoConta(Conexao cx, Empresa empresa, DateTime datai, DateTime dataf, Conta conta)
        {
            // The four lists are loaded in full on the one connection and then scanned in memory.
            // The invoice lists are filtered on Vencimento within the dates and the cheques on
            // their due date. Only the movement query receives conta, so invoices and cheques are
            // not limited by account.
            var receber = new FaturaDal(cx).Listar(FaturaTipo.ContasReceber, empresa, FaturaStatus.Ativo, filtroData: FaturaFiltroData.Vencimento, datai: datai, dataf: dataf);
            var pagar = new FaturaDal(cx).Listar(FaturaTipo.ContasPagar, empresa, FaturaStatus.Ativo, filtroData: FaturaFiltroData.Vencimento, datai: datai, dataf: dataf);
            var cheques = new ChequeDal(cx).Listar(empresa, vencimentoDataI: datai, vencimentoDataF: dataf);
            var movimentacoes = new ContaMovimentacaoDal(cx).Listar(conta: conta, empresa: empresa, datai: datai, dataf: dataf);

            // The plan Ids from all four lists are merged and de-duplicated. Each Id then loads
            // its PlanoConta through a new PlanoContaDal and gets seven sums by filtering the
            // lists again. A plan found in only one source gets zeros in the other sums, because
            // Sum over no elements is 0. For example, receivable invoices of 100 (ValorAberto 0)
            // and 40 (ValorAberto 40) on one plan give ReceberTotal 140 and ReceberSaldo 40. Every
            // row must carry a PlanoConta, or the selector throws.
            return receber.Select(f => f.PlanoConta.Id).Concat(pagar.Select(f => f.PlanoConta.Id)).Concat(cheques.Select(c => c.PlanoConta.Id)).Concat(movimentacoes.Select(m => m.PlanoConta.Id))
                .Distinct().Select(id => new PlanoContaMovimentacao
                {
                    PlanoConta = new PlanoContaDal(cx).Carregar(id),
                    ReceberTotal = receber.Where(f => f.PlanoConta.Id == id).Sum(f => f.Valor),
                    ReceberSaldo = receber.Where(f => f.PlanoConta.Id == id).Sum(f => f.ValorAberto),
                    ChequeTotal = cheques.Where(c => c.PlanoConta.Id == id).Sum(c => c.Valor),
                    ChequeAberto = cheques.Where(c => c.PlanoConta.Id == id && c.Status == StatusCheque.Aberto).Sum(c => c.Valor),
                    PagarTotal = pagar.Where(f => f.PlanoConta.Id == id).Sum(f => f.Valor),
                    PagarSaldo = pagar.Where(f => f.PlanoConta.Id == id).Sum(f => f.ValorAberto),
                    Movimentado = movimentacoes.Where(m => m.PlanoConta.Id == id).Sum(m => m.Valor),
                }).OrderBy(p => p.PlanoConta.Numero).ToList();
        }
        #endregion

        #region Comando Relatorio

        private ICommand _ExportarExcelCommand;
        public ICommand ExportarExcelCommand
        {
            // The command is created on first read and the same instance is reused afterwards.
            get { return _ExportarExcelCommand ?? (_ExportarExcelCommand = new CommandHandler(ExportarExcelCommandExecute)); }
        }

        /// <summary>
        /// Being async void lets it serve as the CommandHandler action. Awaiting Task.Run keeps the
        /// UI thread free while Imprimir queries and renders.
        /// </summary>
        private async void ExportarExcelCommandExecute(object path)
        {
            // A second click is ignored while a report is still running.
            if (IsBusy)
                return;
            // IsBusy is set on the calling thread before the worker starts, so a click that
            // arrives before Task.Run is scheduled already sees it and returns.
            IsBusy = true;

            await Task.Run(() =>
            {
                IsBusy = true;
                try
                {
                    var acao = AcaoRelatorio.Visualizar;
                    // A blank or non-string parameter switches to ExportarPdf and points
                    // PathExportar at a PDF in the temp directory, named from the title with
                    // spaces turned into underscores. Any other value keeps Visualizar and leaves
                    // PathExportar as it was.
                    if (string.IsNullOrWhiteSpace(path as string))
                    {
                        acao = AcaoRelatorio.ExportarPdf;
                        PathExportar = Sessao.Current.Temp + "\\" + RelatorioSelecionado.Titulo.RemoverAcentos(true).Replace(" ", "_") + ".pdf";
                    }
                    // Imprimir runs on a thread-pool thread here, and so do the Dal queries, the
                    // report calls and, for the spreadsheet entry, the save dialog.
                    Imprimir(acao);
                }
                finally
                {
                    // IsBusy is cleared in finally so a failing query or render does not leave the
                    // screen busy. The exception itself still surfaces from the await.
                    IsBusy = false;
                }
            });
        }

        /// <summary>
        /// Builds the selected report for the chosen action: the window's Print comes here with
        /// the action picked there, the export command with the one it works out from its path.
        /// </summary>
        protected override void Imprimir(AcaoRelatorio acao)
        {
                    // When no applicable filter has a value, the summary stays empty and the
                    // reports receive an empty Filtros string after Trim.
                    string filtro = "";
                    // The summary is built once, before branching, from the filters SetarFiltro
                    // lists for the selected report. Every case except the credit and Excel ones
                    // passes it trimmed as the "Filtros" parameter.
                    SetarFiltro(ref filtro);
                    // empresa carries only the Id, and the Dal calls receive it or null. On the
                    // next line, fim keeps the date of FiltroDataFinal and moves to its last tick:
                    // a final date at 15:30 becomes that same day at 23:59:59.9999999. A null
                    // final date leaves fim null.
                    var empresa = FiltroEmpresa.HasValue ? new Empresa { Id = FiltroEmpresa.Value } : null;
                    // Movements, settlements and closings carry a time: the whole last day counts.
                    DateTime? fim = FiltroDataFinal?.Date.AddDays(1).AddTicks(-1);

                    // Ids are stored as int and cast back to TipoRelatorio here. The switch has no
                    // default, so a report registered in the constructor without a case below
                    // produces nothing.
                    switch ((TipoRelatorio)RelatorioSelecionado.Id)
                    {
                        // The two plain listings share this case. The Id decides ContasPagar or
                        // ContasReceber, and every other argument is the same.
                        case TipoRelatorio.ContaPagar:
                        case TipoRelatorio.ContaReceber:
                            // TheReport is replaced on every call. Acao and PathExportar are
                            // copied from this run, so an export uses the path the command has
                            // just set.
                            TheReport = new FaturaRpt
                            {
                                Acao = acao,
                                PathExportar = PathExportar
                            };
                            // The summary parameter is set on the new report before its data is
                            // loaded, the order most cases follow.
                            TheReport.SetarParametro("Filtros", filtro.Trim());

                            // The connection lives only for this block. The queries and the
                            // report's print call both finish before it is disposed.
                            using (var cx = new Conexao())
                            {
                                // Invoices go to the A4 listing ordered by Vencimento.
                                var faturas = new FaturaDal(cx).Listar(RelatorioSelecionado.Id == (long)TipoRelatorio.ContaPagar ? FaturaTipo.ContasPagar : FaturaTipo.ContasReceber, empresa, FiltroFaturaStatus, null, FiltroFaturaData, FiltroDataInicial, fim, FiltroPessoa, FiltroGrupoPessoa, FiltroFormaCobranca, FiltroDocumento, FiltroPlanoContas, isFiscal: FiltroIsProgramado);
                                (TheReport as FaturaRpt).Titulo = RelatorioSelecionado.Titulo;
                                (TheReport as FaturaRpt).ImprimirListagemA4(faturas.OrderBy(x => x.Vencimento), false);
                            }
                            break;

                        case TipoRelatorio.ContaBaixaPagar:
                        case TipoRelatorio.ContaBaixaReceber:
                            TheReport = new FaturaBaixaRpt
                            {
                                Acao = acao,
                                PathExportar = PathExportar
                            };
                            TheReport.SetarParametro("Filtros", filtro.Trim());

                            // This case reads FiltroDataInicial.Value and fim.Value, so both
                            // filter dates must be set, or the call throws
                            // InvalidOperationException before the query runs.
                            using (var cx = new Conexao())
                            {
                                // Payable settlements list ContasPagar and receivable ones
                                // ContasReceber. The rows are then listed by DataHora.
                                var baixas = new FaturaBaixaDal(cx).Listar(RelatorioSelecionado.Id == (long)TipoRelatorio.ContaBaixaPagar ? FaturaTipo.ContasPagar : FaturaTipo.ContasReceber, FiltroDataInicial.Value, fim.Value, empresa, FiltroFormaCobranca, FiltroPessoa, FiltroPlanoContas, documento: FiltroDocumento);
                                // The IsFiscal comparison reads bx.Fatura, so every settlement
                                // returned here must carry its invoice. With no value set, every
                                // settlement is kept.
                                if (FiltroIsProgramado.HasValue)
                                    baixas = baixas.Where(bx => bx.Fatura.IsFiscal == FiltroIsProgramado.Value).ToList();

                                (TheReport as FaturaBaixaRpt).Titulo = RelatorioSelecionado.Titulo;
                                (TheReport as FaturaBaixaRpt).ImprimirListagem(baixas.OrderBy(x => x.DataHora).ToList());
                            }
                            break;

                        case TipoRelatorio.ContaSaldoReceberCliente:
                        case TipoRelatorio.ContaSaldoPagarFornecedor:
                            TheReport = new FaturaRpt
                            {
                                Acao = acao,
                                PathExportar = PathExportar
                            };
                            TheReport.SetarParametro("Filtros", filtro.Trim());

                            // ListarSaldos receives no period. Only the invoice type, the Pessoa
                            // grouping, the company and FiltroFormaCobranca shape these totals.
                            using (var cx = new Conexao())
                            {
                                // Receivable reports sum ContasReceber and payable ones ContasPagar.
                                // The grouped output is ordered by Nome, and the same pattern
                                // repeats for the other open-balance cases below.
                                var faturas = new RelatorioFinanceiroDal(cx).ListarSaldos(RelatorioSelecionado.Id == (long)TipoRelatorio.ContaSaldoReceberCliente ? FaturaTipo.ContasReceber : FaturaTipo.ContasPagar, RelatorioFinanceiroAgrupador.Pessoa, empresa, formacobranca: FiltroFormaCobranca);
                                (TheReport as FaturaRpt).Titulo = RelatorioSelecionado.Titulo;
                                (TheReport as FaturaRpt).ImprimirAgrupadoA4(faturas.OrderBy(x => x.Nome));
                            }
                            break;

                        // Both movement reports run the same query. Only the Agrupador string sent
                        // to ContaMovimentacaoRpt changes, Conta for the analytic entry and
                        // PlanoContas for the other.
                        case TipoRelatorio.ContaMovimentacaoCaixaAnalitico:
                        case TipoRelatorio.ContaMovimentacaoCaixaPlanoConta:
                            TheReport = new ContaMovimentacaoRpt
                            {
                                Acao = acao,
                                PathExportar = PathExportar
                            };
                            TheReport.SetarParametro("Filtros", filtro.Trim());

                            using (var cx = new Conexao())
                            {
                                // The start goes in as the nullable FiltroDataInicial and the end
                                // as fim, so movements made late on the final day are still
                                // included.
                                var movimentacoes = new ContaMovimentacaoDal(cx).Listar(FiltroContaCaixa, empresa, FiltroDataInicial, fim, plano: FiltroPlanoContas);
                                (TheReport as ContaMovimentacaoRpt).Agrupador = RelatorioSelecionado.Id == (long)TipoRelatorio.ContaMovimentacaoCaixaAnalitico ? "Conta" : "PlanoContas";
                                (TheReport as ContaMovimentacaoRpt).Titulo = RelatorioSelecionado.Titulo;
                                (TheReport as ContaMovimentacaoRpt).ListagemAgrupada(movimentacoes);
                            }
                            break;

                        case TipoRelatorio.ContaMovimentacaoSaldoDia:
                            TheReport = new ContaMovimentacaoRpt
                            {
                                Acao = acao,
                                PathExportar = PathExportar
                            };
                            TheReport.SetarParametro("Filtros", filtro.Trim());

                            // Below, each closing's DataHora.Date is compared with the unconverted
                            // filter dates. A lifted comparison with a null date is false, so if
                            // either date is unset no closing is kept. With FiltroSomenteComSaldo
                            // off, every closing in range stays; with it on, closings whose SaldoA
                            // is 0 are dropped.
                            using (var cx = new Conexao())
                            {
                                // This is the only case that uses FiltroSomenteComSaldo: the
                                // closings of the FiltroContaCaixa account (of every account when
                                // none is chosen) within the period.
                                var fechamentos = (FiltroContaCaixa != null ? new List<Conta> { FiltroContaCaixa } : new ContaDal(cx).Listar(empresa)).SelectMany(c => new ContaFechamentoDal(cx).Listar(c))
                                    .Where(f => f.DataHora.Date >= FiltroDataInicial && f.DataHora.Date <= FiltroDataFinal && (!FiltroSomenteComSaldo || f.SaldoA != 0)).ToList();
                                (TheReport as ContaMovimentacaoRpt).Titulo = RelatorioSelecionado.Titulo;
                                (TheReport as ContaMovimentacaoRpt).ListagemSaldo(fechamentos);
                            }
                            break;

                        case TipoRelatorio.ContaMovimentacaoLivro:
                            TheReport = new ContaMovimentacaoRpt
                            {
                                Acao = acao,
                                PathExportar = PathExportar
                            };
                            TheReport.SetarParametro("Filtros", filtro.Trim());

                            using (var cx = new Conexao())
                            {
                                // The cash book uses the same movement query as the analytic
                                // report and hands the whole list to LivroCaixa.
                                var movimentacoes = new ContaMovimentacaoDal(cx).Listar(FiltroContaCaixa, empresa, FiltroDataInicial, fim, plano: FiltroPlanoContas);
                                (TheReport as ContaMovimentacaoRpt).Titulo = RelatorioSelecionado.Titulo;
                                (TheReport as ContaMovimentacaoRpt).LivroCaixa(movimentacoes);
                            }
                            break;

                        case TipoRelatorio.ContaMovimentacaoComissao:
                        case TipoRelatorio.ContaMovimentacaoComissaoVendedor:
                            // PessoaComissaoRpt gets its Titulo in this initializer and again as a
                            // Titulo parameter further down.
                            TheReport = new PessoaComissaoRpt
                            {
                                Acao = acao,
                                PathExportar = PathExportar,
                                Titulo = RelatorioSelecionado.Titulo
                            };
                            TheReport.SetarParametro("Filtros", filtro.Trim());

                            using (var cx = new Conexao())
                            {
                                // The commission movements are filtered by the start date, fim,
                                // FiltroFatura and the company.
                                var movimentacoes = new PessoaComissaoDal(cx).Listar(datai: FiltroDataInicial, dataf: fim, fatura: FiltroFatura, empresa: empresa);
                                // The data decides whether the partners layout is used, not which
                                // of the two commission reports was picked. Only the first
                                // movement's Origem is checked, lowercased and with accents
                                // removed, against "pagamento de comissao". An empty list gives
                                // false, which means the plain layout.
                                bool isparceiro = movimentacoes.Count > 0 && Lorlaren.Tools.Funcoes.RemoverAcentos(movimentacoes[0].Origem.ToLower(), false) == "pagamento de comissao";
                                // The whole list is then trimmed to agree with that first row.
                                // Partner mode keeps only commission payments, and the other mode
                                // drops them.
                                if (isparceiro)
                                {
                                    // ToLower is called on every Origem, so a movement with a null
                                    // Origem throws NullReferenceException here, as it would in
                                    // the check on the first movement.
                                    movimentacoes = movimentacoes.Where(movcom =>
                                        Lorlaren.Tools.Funcoes.RemoverAcentos(movcom.Origem.ToLower(), false) == "pagamento de comissao").ToList();
                                }
                                else
                                {
                                    movimentacoes = movimentacoes.Where(movcom =>
                                        Lorlaren.Tools.Funcoes.RemoverAcentos(movcom.Origem.ToLower(), false) != "pagamento de comissao").ToList();
                                }
                                // FiltroEmpresa must have a value here, because casting a null
                                // int? to int throws InvalidOperationException.
                                var comis = new PessoaDal(cx).Listar(new Empresa { Id = (int)FiltroEmpresa }, isCliente: false, isFuncionario: false, isFornecedor: false, isTransportadora: false, isMotorista: false);
                                // One summary row is made for each person returned by
                                // PessoaDal.Listar, including persons with no movement, who get
                                // Entradas 0 and Saidas 0.
                                var sintetico = new List<PessoaComissaoSintetico>();
                                // For each person the whole movement list is scanned twice, once
                                // per sign. r.Pessoa must be non-null on every movement, or the
                                // filter throws.
                                foreach (var comiss in comis)
                                {
                                    // Entradas adds up a person's positive values and Saidas the
                                    // negative ones, so Saidas is never above zero and zero values
                                    // count in neither. For example, movements of 100, 50 and -30
                                    // give Entradas 150 and Saidas -30. SaldoInicial is always 0
                                    // here.
                                    sintetico.Add(new PessoaComissaoSintetico()
                                    {
                                        Pessoa = comiss,
                                        SaldoInicial = 0,
                                        Entradas = movimentacoes.Where(r => r.Pessoa.Id == comiss.Id && r.Valor > 0).Sum(r => r.Valor),
                                        Saidas = movimentacoes.Where(r => r.Pessoa.Id == comiss.Id && r.Valor < 0).Sum(r => r.Valor)
                                    });
                                }
                                // This filter runs after the sums. Every commissioned person is
                                // summed first, then kept only when IsRepresentante matches the
                                // mode chosen above.
                                sintetico = sintetico.Where(sint => sint.Pessoa.IsRepresentante == isparceiro).ToList();

                                // The title is also sent as a report parameter, besides the Titulo
                                // property set when the report was created.
                                TheReport.SetarParametro("Titulo", RelatorioSelecionado.Titulo);
                                // Both layouts receive the same filtered summary list; only the
                                // PessoaComissaoRpt method differs.
                                if (isparceiro)
                                {
                                    (TheReport as PessoaComissaoRpt).SinteticoParceiros(sintetico);
                                }
                                else
                                {
                                    (TheReport as PessoaComissaoRpt).Sintetico(sintetico);
                                }
                            }
                            break;

                        case TipoRelatorio.ContaMovimentacaoFluxoCaixa:
                            // Here the connection is opened before the report object is created,
                            // the reverse of the listing cases.
                            using (var cx = new Conexao())
                            {
                                TheReport = new ContaMovimentacaoRpt
                                {
                                    Acao = acao,
                                    PathExportar = PathExportar
                                };
                                TheReport.SetarParametro("Filtros", filtro.Trim());

                                var movimentacoes = new ContaMovimentacaoDal(cx).Listar(FiltroContaCaixa, empresa, FiltroDataInicial, fim, plano: FiltroPlanoContas);
                                // FluxoCaixa takes the non-null start date and fim. The in-memory
                                // filter reads f.Conta.Id only when an account is chosen, because
                                // the null test short-circuits first.
                                var fluxos = new RelatorioFinanceiroDal(cx).FluxoCaixa(empresa, FiltroDataInicial.Value, fim.Value).Where(f => FiltroContaCaixa == null || f.Conta.Id == FiltroContaCaixa.Id).ToList();
                                // Cheques (all received) come from two queries appended into one
                                // list: once due in the period and once with no start date up to
                                // FiltroDataFinal.
                                var cheques = new ChequeDal(cx).Listar(empresa, vencimentoDataI: FiltroDataInicial, vencimentoDataF: FiltroDataFinal);
                                cheques.AddRange(new ChequeDal(cx).Listar(empresa, vencimentoDataF: FiltroDataFinal));

                                (TheReport as ContaMovimentacaoRpt).Titulo = RelatorioSelecionado.Titulo;
                                (TheReport as ContaMovimentacaoRpt).RelatorioFluxoCaixa(fluxos, cheques);
                            }
                            break;

                        case TipoRelatorio.ContaMovimentacaoDRE:
                            // The D.R.E loads the same flow and cheque lists as the cash flow,
                            // then adds per-plan totals and two inventory reads before rendering.
                            using (var cx = new Conexao())
                            {
                                TheReport = new ContaMovimentacaoRpt
                                {
                                    Acao = acao,
                                    PathExportar = PathExportar
                                };
                                TheReport.SetarParametro("Filtros", filtro.Trim());

                                var movimentacoes = new ContaMovimentacaoDal(cx).Listar(FiltroContaCaixa, empresa, FiltroDataInicial, fim, plano: FiltroPlanoContas);
                                var fluxos = new RelatorioFinanceiroDal(cx).FluxoCaixa(empresa, FiltroDataInicial.Value, fim.Value).Where(f => FiltroContaCaixa == null || f.Conta.Id == FiltroContaCaixa.Id).ToList();
                                var cheques = new ChequeDal(cx).Listar(empresa, vencimentoDataI: FiltroDataInicial, vencimentoDataF: FiltroDataFinal);
                                cheques.AddRange(new ChequeDal(cx).Listar(empresa, vencimentoDataF: FiltroDataFinal));
                                // The per-plan totals use the same start date and fim, and the
                                // chosen account limits only their movement part.
                                var planomovimentacoes = MovimentacaoPorPlanoConta(cx, empresa, FiltroDataInicial.Value, fim.Value, FiltroContaCaixa);
                                // Opening stock is read for the day before the start date and
                                // closing stock for the final date itself, so the two totals
                                // bracket the period. Both dates must have a value.
                                var estoqueanterior = InventarioBll.Listar(cx, FiltroDataInicial.Value.Subtract(TimeSpan.FromDays(1)), empresa);
                                // The closing inventory is read for FiltroDataFinal as given, not
                                // for fim.
                                var novoestoque = InventarioBll.Listar(cx, FiltroDataFinal.Value, empresa);

                                // Each stock total is summed and passed through Funcoes.Arredondar
                                // with 2 before being handed to the report as a parameter.
                                TheReport.SetarParametro("InventarioInicial", (object)Funcoes.Arredondar(estoqueanterior.Sum(x => x.Total), 2));
                                TheReport.SetarParametro("InventarioFinal", (object)Funcoes.Arredondar(novoestoque.Sum(x => x.Total), 2));

                                // This case sets Titulo through TheReport directly, where the
                                // others first cast it to the concrete report type.
                                TheReport.Titulo = RelatorioSelecionado.Titulo;
                                (TheReport as ContaMovimentacaoRpt).RelatorioDRE(fluxos, cheques, planomovimentacoes);
                            }
                            break;

                        case TipoRelatorio.ContaReceberCentroCusto:
                        case TipoRelatorio.ContaPagarCentroCusto:
                            TheReport = new FaturaRpt
                            {
                                Acao = acao,
                                PathExportar = PathExportar
                            };
                            TheReport.SetarParametro("Filtros", filtro.Trim());

                            using (var cx = new Conexao())
                            {
                                // The arguments match the plain listing, plus carga:
                                // CargaBusca.Completa. The rows are ordered by Vencimento and
                                // printed with their cost centres.
                                var faturas = new FaturaDal(cx).Listar(RelatorioSelecionado.Id == (long)TipoRelatorio.ContaPagarCentroCusto ? FaturaTipo.ContasPagar : FaturaTipo.ContasReceber, empresa, FiltroFaturaStatus, null, FiltroFaturaData, FiltroDataInicial, fim, FiltroPessoa, FiltroGrupoPessoa, FiltroFormaCobranca, FiltroDocumento, FiltroPlanoContas, isFiscal: FiltroIsProgramado, carga: CargaBusca.Completa);

                                (TheReport as FaturaRpt).Titulo = RelatorioSelecionado.Titulo;
                                (TheReport as FaturaRpt).ImprimirListagemComCentroCusto(faturas.OrderBy(x => x.Vencimento));
                            }
                            break;

                        case TipoRelatorio.ContaMovimentacaoFluxoCaixaAnalitico:
                            using (var cx = new Conexao())
                            {
                                TheReport = new ContaMovimentacaoRpt
                                {
                                    Acao = acao,
                                    PathExportar = PathExportar
                                };
                                TheReport.SetarParametro("Filtros", filtro.Trim());
                                // Movements and flow have no start date here. One of the two
                                // cheque queries below still passes FiltroDataInicial.
                                var movs = new ContaMovimentacaoDal(cx).Listar(FiltroContaCaixa, empresa, null, fim, plano: FiltroPlanoContas);
                                // Every flow row up to fim is read, so fim.Value needs a final
                                // date even though no start date is needed.
                                var fluxos = new RelatorioFinanceiroDal(cx).FluxoCaixa(empresa, DateTimeOffset.MinValue, fim.Value).Where(f => FiltroContaCaixa == null || f.Conta.Id == FiltroContaCaixa.Id).ToList();
                                var cheques = new ChequeDal(cx).Listar(empresa, vencimentoDataI: FiltroDataInicial, vencimentoDataF: FiltroDataFinal);
                                cheques.AddRange(new ChequeDal(cx).Listar(empresa, vencimentoDataF: FiltroDataFinal));

                                (TheReport as ContaMovimentacaoRpt).Titulo = RelatorioSelecionado.Titulo;
                                (TheReport as ContaMovimentacaoRpt).RelatorioFluxoCaixaAnalitico(fluxos, cheques, movs);
                            }
                            break;

                        case TipoRelatorio.ContaMovimentacaoExportarExcel:
                            using (var cx = new Conexao())
                            using (var wb = new XLWorkbook())
                            {
                                #region Estrutura
                                // Everything in this branch happens inside the two using blocks,
                                // so the connection and the workbook are disposed only after the
                                // save dialog has closed.
                                var wsPage = wb.Worksheets.Add("Listagem de caixa");
                                // Order matters here. A:F first get 33.5, then B and C are
                                // narrowed to 17. Swapping the two lines would leave all six
                                // columns at 33.5.
                                wsPage.Columns("A:F").Width = 33.5;
                                wsPage.Columns("B:C").Width = 17;

                                // Style
                                var inputCellStyle = wb.Style;
                                // One style, Helvetica 9 with a dotted bottom border and a
                                // 0xFFFFFF fill, is later assigned to the section labels, the
                                // header rows and each detail row.
                                inputCellStyle.Font.SetFontName("Helvetica");
                                inputCellStyle.Font.SetFontSize(9);
                                inputCellStyle.Border.SetBottomBorder(XLBorderStyleValues.Dotted);
                                inputCellStyle.Fill.SetBackgroundColor(XLColor.FromArgb(0xFFFFFF));

                                // Cabeçalho da planilha
                                var wsHeader = wsPage.FirstRow();
                                // Row 1 is made taller to hold the header logo placed on it.
                                wsHeader.Height = 63.2;

                                // GetManifestResourceStream returns null when no resource has that
                                // name, so a missing logo only leaves the picture out.
                                var imgHeder = Assembly.GetExecutingAssembly().GetManifestResourceStream("Lorlaren.Reports.Logo_0000_Fastreport_Header.png");
                                if (imgHeder != null)
                                {
                                    // The header logo is anchored at A1 and scaled to a fifth of
                                    // its size.
                                    wsPage.AddPicture(imgHeder).MoveTo(wsHeader.Cell("A")).Scale(0.2);
                                    imgHeder.Dispose();
                                }

                                // The footer logo follows the same rule with its own resource
                                // name: a null stream means the picture is simply left out.
                                var imgFooter = Assembly.GetExecutingAssembly().GetManifestResourceStream("Lorlaren.Reports.Logo_0001_Fastreport_Footer.png");
                                if (imgFooter != null)
                                {
                                    // The footer logo is anchored at A2, the same cell that
                                    // receives the report title below.
                                    wsPage.AddPicture(imgFooter).MoveTo(wsPage.Row(2).Cell("A")).Scale(0.2);
                                    imgFooter.Dispose();
                                }

                                // Informações do relatório
                                var wsReportInfo = wsHeader.FirstCell().CellBelow();
                                // A2 holds the report title, and Bold is set on its whole
                                // worksheet row.
                                wsReportInfo.Value = RelatorioSelecionado.Titulo;
                                wsReportInfo.WorksheetRow().Style.Font.Bold = true;

                                // A3 receives formula text that joins fixed labels with the
                                // current user's name, uppercased when the sheet is built.
                                var wsPrintInfo = wsReportInfo.CellBelow();
                                wsPrintInfo.FormulaA1 = "=&\"Data: \"&TEXT(TODAY(),\"dd/MM/yyyy\")" +
                                    "&\"    Hora: \"&CELL(\"filename\")" +
                                    "&\"    Usuário: " + Sessao.Current.Acesso.Usuario.Nome.ToUpper() + "\"";

                                // A4 receives the page formula text. The sections begin two rows
                                // below it.
                                var wsCurrRow = wsPrintInfo.CellBelow();
                                wsCurrRow.FormulaA1 = "=&\"Página: \"&PAGE()&\"/\"&NUMPAGES()";
                                #endregion

                                // Saldo Anterior
                                var dataFechamento = FiltroContaCaixa == null ? null : new ContaFechamentoDal(cx).Listar(FiltroContaCaixa).FindLast(f => f.DataHora.Date <= FiltroDataInicial.Value.Subtract(TimeSpan.FromDays(1)));
                                // The opening balance comes from a closing only when an account is
                                // chosen. FindLast returns the last closing, in the order
                                // ContaFechamentoDal lists them, dated on or before the day before
                                // FiltroDataInicial. With a start day D, closings up to D−1
                                // qualify. If none is found, or no account is chosen, the balance
                                // stays 0.
                                decimal SaldoAnterior = 0;
                                if (dataFechamento != null)
                                    SaldoAnterior = dataFechamento.SaldoA;

                                // Entradas - Pagamentos de entrada e recebimento de vendas nas faturas

                                var wsEntradas = wsCurrRow.CellBelow().CellBelow();
                                // FiltroSomenteComMovimentacao switches between two layouts. When
                                // set, labels, headers, detail rows and totals are written. When
                                // not set, each section gets only a single formula cell.
                                if (FiltroSomenteComMovimentacao)
                                {
                                    // The Entradas label and its style go to A6 only in the
                                    // detailed layout; the compact layout leaves A6 empty.
                                    wsEntradas.Value = "Entradas";
                                    wsEntradas.Style = inputCellStyle;
                                }

                                // The Entradas label lands in A6, two rows below the page line in
                                // A4. The header row is row 7 and detail rows start on row 8.
                                var wsCurrCell = wsEntradas.CellBelow();
                                // The thirteen header cells span columns A to M, though only A to
                                // F were given explicit widths.
                                if (FiltroSomenteComMovimentacao)
                                {
                                    //Cabeçalho da tabela de dados entradas
                                    wsCurrCell.Value = "Plano de Contas"; // PlanoConta
                                    // Each CellRight steps one column. The header order here must
                                    // stay column for column the same as the value order in the
                                    // detail loop, or values land under the wrong headings.
                                    wsCurrCell = wsCurrCell.CellRight();
                                    wsCurrCell.Value = "Entrada"; // Data
                                    wsCurrCell = wsCurrCell.CellRight();
                                    wsCurrCell.Value = "Origem"; // Origem
                                    wsCurrCell = wsCurrCell.CellRight();
                                    wsCurrCell.Value = "Vencimento"; // Vencimento
                                    wsCurrCell = wsCurrCell.CellRight();
                                    wsCurrCell.Value = "Valor"; // Valor 
                                    wsCurrCell = wsCurrCell.CellRight();
                                    wsCurrCell.Value = "Juros"; // Juros
                                    wsCurrCell = wsCurrCell.CellRight();
                                    wsCurrCell.Value = "Conta"; // Conta
                                    wsCurrCell = wsCurrCell.CellRight();
                                    wsCurrCell.Value = "Transação"; // Transação
                                    wsCurrCell = wsCurrCell.CellRight();
                                    wsCurrCell.Value = "Cliente"; // Pessoa
                                    wsCurrCell = wsCurrCell.CellRight();
                                    wsCurrCell.Value = "Número Venda"; // VendaNumero
                                    wsCurrCell = wsCurrCell.CellRight();
                                    wsCurrCell.Value = "Nota Fiscal"; // Nota Fiscal
                                    wsCurrCell = wsCurrCell.CellRight();
                                    wsCurrCell.Value = "Doc. Origem"; // DocumentoOrigem
                                    wsCurrCell = wsCurrCell.CellRight();
                                    wsCurrCell.Value = "Histórico"; // Historico
                                    // The style covers the whole worksheet row, not just the
                                    // thirteen header cells. Bold and the grey fill are set after
                                    // it because assigning Style replaces earlier settings.
                                    wsCurrCell.WorksheetRow().Style = inputCellStyle;
                                    wsCurrCell.WorksheetRow().Style.Font.Bold = true;
                                    wsCurrCell.WorksheetRow().Style.Fill.SetBackgroundColor(XLColor.FromArgb(0xC7C7C7));
                                }

                                // Dados da tabela de entradas
                                var dadosEntradas = new FaturaBaixaDal(cx).Listar(FaturaTipo.ContasReceber, FiltroDataInicial.Value, fim.Value, empresa, FiltroFormaCobranca, FiltroPessoa, FiltroPlanoContas);
                                if (FiltroSomenteComMovimentacao)
                                {
                                    // Entry rows are shaded on even counts, so the 2nd, 4th and
                                    // 6th rows get the grey fill.
                                    int index = 0;
                                    // With no settlements the loop writes nothing, and the cursor
                                    // stays on the last header cell, in row 7.
                                    foreach (var movimentacao in dadosEntradas)
                                    {
                                        // The cursor ends each row on the last column, so every
                                        // row restarts in column A one row below.
                                        wsCurrCell = wsCurrCell.WorksheetRow().FirstCell().CellBelow();
                                        // currRow is captured before the cursor moves right, so
                                        // the shading at the end of the iteration applies to this
                                        // same row.
                                        var currRow = wsCurrCell.WorksheetRow();
                                        // The row style is assigned before any values and before
                                        // the shading below. Assigning Style replaces the whole
                                        // style, so the grey fill must come after it.
                                        currRow.Style = inputCellStyle;

                                        // With no PlanoConta both parts are null, and the
                                        // concatenation gives a single space rather than an empty
                                        // cell.
                                        wsCurrCell.Value = movimentacao.Fatura.PlanoConta?.Nome + " " + movimentacao.Fatura.PlanoConta?.Numero; // PlanoConta
                                        wsCurrCell = wsCurrCell.CellRight();
                                        // DataHoraProxy and OrigemProxy fill the Entrada and
                                        // Origem columns, while Vencimento and Juros come from the
                                        // settlement's invoice.
                                        wsCurrCell.Value = movimentacao.DataHoraProxy; // Data
                                        wsCurrCell = wsCurrCell.CellRight();
                                        wsCurrCell.Value = movimentacao.OrigemProxy; // Origem
                                        wsCurrCell = wsCurrCell.CellRight();
                                        wsCurrCell.Value = movimentacao.Fatura.Vencimento; // Vencimento
                                        wsCurrCell = wsCurrCell.CellRight();
                                        wsCurrCell.Value = movimentacao.Valor; // Valor 
                                        wsCurrCell = wsCurrCell.CellRight();
                                        wsCurrCell.Value = movimentacao.Fatura.Juros; // Juros
                                        wsCurrCell = wsCurrCell.CellRight();
                                        // The Conta cell stays empty when the settlement has no
                                        // ContaMovimentacao or that movement has no Conta.
                                        wsCurrCell.Value = movimentacao.ContaMovimentacao?.Conta?.Nome; // Conta
                                        wsCurrCell = wsCurrCell.CellRight();
                                        wsCurrCell.Value = movimentacao.IdTransacao; // Transação
                                        wsCurrCell = wsCurrCell.CellRight();
                                        // Fatura may be null, but when it is set its Pessoa must
                                        // be set too, because only Fatura is null-checked on this
                                        // line.
                                        wsCurrCell.Value = movimentacao.Fatura?.Pessoa.RazaoSocial; // Pessoa
                                        wsCurrCell = wsCurrCell.CellRight();
                                        // VendaProxy and DfeProxy are null-checked, so a missing
                                        // sale or fiscal document leaves its cell empty.
                                        wsCurrCell.Value = movimentacao.Fatura?.VendaProxy?.Id; // VendaNumero
                                        wsCurrCell = wsCurrCell.CellRight();
                                        wsCurrCell.Value = movimentacao.Fatura?.DfeProxy?.Numero; // Nota Fiscal
                                        wsCurrCell = wsCurrCell.CellRight();
                                        wsCurrCell.Value = movimentacao.Fatura?.Documento; // DocumentoOrigem
                                        wsCurrCell = wsCurrCell.CellRight();
                                        wsCurrCell.Value = movimentacao.Fatura?.Descricao; // Historico
                                        index++;
                                        if (index % 2 == 0)
                                        {
                                            currRow.Style.Fill.SetBackgroundColor(XLColor.FromArgb(0xC7C7C7));
                                        }
                                    }
                                    // Linha de UltimaEntrada
                                    wsCurrCell = wsCurrCell.CellBelow();
                                    // The cursor is still in column M, so lastRow is the row below
                                    // the last entry row, and the quantity label below lands in
                                    // column M. With no entries, lastRow is row 8.
                                    var lastRow = wsCurrCell.WorksheetRow();

                                    wsCurrCell.Value = "Quantidade de Movimentações";
                                    wsCurrCell = wsCurrCell.CellBelow().CellBelow();

                                    // The count takes the non-empty A cells from the header row 7
                                    // to the last entry row and subtracts 1 for the header. Every
                                    // entry row has a non-empty A cell, at least the single space.
                                    // For example, three entries in rows 8 to 10 give
                                    // COUNTA(A7:A10)-1 = 4-1 = 3.
                                    wsCurrCell.FormulaA1 = "=COUNTA(A" + wsEntradas.CellBelow().Address.RowNumber + ":A" + (lastRow.RowNumber() - 1) + ")-1";
                                    var lastrowqtd = wsCurrCell;
                                    // qtdmov divides the entry total by that count, giving the
                                    // average entry. The SUM starts at E6 and passes over the
                                    // Valor header in E7, which SUM skips as text.
                                    var qtdmov = wsCurrCell.CellBelow();
                                    qtdmov.FormulaA1 = "=SUM(E6:E" + lastRow.RowNumber().ToString() + ")/" + wsCurrCell.Address.ToString();


                                    // The Entradas no período label goes one column right of the
                                    // count cell. entrada1 and the entry total sit one column
                                    // further right, and the cell below the total gets the total
                                    // divided by the count.
                                    wsCurrCell = wsCurrCell.CellRight();
                                    wsCurrCell.Value = "Entradas no período";
                                    var entrada1 = wsCurrCell.CellRight();
                                    wsCurrCell = wsCurrCell.CellRight();
                                    wsCurrCell.FormulaA1 = "=SUM(E6:E" + lastRow.RowNumber().ToString() + ")";
                                    wsCurrCell = wsCurrCell.CellBelow();

                                    wsCurrCell.FormulaA1 = "=" + wsCurrCell.CellAbove().Address.ToString() + "/" + lastrowqtd.Address.ToString();


                                    // lastRow gets the Saldo Final label in A and, in column C,
                                    // the entry total plus the opening balance. Its SUM extends
                                    // down to the count row, but nothing is written in column E
                                    // below the entries. For example, entries of 250.50 and a
                                    // SaldoAnterior of 1000 give 1250.50.
                                    lastRow.Cell("A").Value = "Saldo Final";
                                    // The opening balance goes into the formula as literal text.
                                    // ToString("0.00") follows the current culture, so in a comma
                                    // culture 1234.5 becomes "1234,50", and the Replace turns it
                                    // into "1234.50", the dot form a formula expects. "0.00" adds
                                    // no thousands separator, so the decimal comma is the only
                                    // character that needs swapping.
                                    lastRow.Cell(3).FormulaA1 = "=SUM(E6:E" + lastrowqtd.Address.RowNumber.ToString() + ")" + "+" + SaldoAnterior.ToString("0.00").Replace(',', '.');

                                    // Only the A cell of that row is styled: bold, a 0x000080 font
                                    // colour and a thin bottom border.
                                    lastRow.FirstCell().Style.Font.Bold = true;
                                    lastRow.FirstCell().Style.Font.FontColor = XLColor.FromArgb(0x000080);
                                    lastRow.FirstCell().Style.Border.BottomBorder = XLBorderStyleValues.Thin;

                                    wsCurrCell = wsCurrCell.CellBelow();
                                    wsCurrCell.Value = "Saldo Anterior + Entradas no período";
                                    wsCurrCell = wsCurrCell.CellRight();
                                    // This cell and the one below it hold the same formula, the
                                    // entry total plus the opening balance.
                                    wsCurrCell.FormulaA1 = "=" + entrada1.Address.ToString() + "+" + SaldoAnterior.ToString("0.00").Replace(',', '.');
                                    wsCurrCell = wsCurrCell.CellBelow();

                                    wsCurrCell.FormulaA1 = "=" + entrada1.Address.ToString() + "+" + SaldoAnterior.ToString("0.00").Replace(',', '.');
                                    wsCurrCell = wsCurrCell.CellBelow().CellBelow();


                                    wsCurrCell.Value = "Quantidade de Movimentações";
                                    wsCurrCell = wsCurrCell.CellRight();
                                    // The second quantity cell just points back at the count cell,
                                    // so both show the same number.
                                    wsCurrCell.FormulaA1 = "=" + lastrowqtd.Address.ToString();
                                    wsCurrCell = wsCurrCell.CellBelow();

                                }
                                else
                                {
                                    // No entry rows are written in this layout, so the entry
                                    // total goes into the formula as literal text, as the balance.
                                    wsCurrCell.FormulaA1 = "=" + SaldoAnterior.ToString("0.00").Replace(',', '.') + "+" + dadosEntradas.Sum(x => x.Valor).ToString("0.00").Replace(',', '.');
                                }

                                // Pagamentos - Pagamentos de titulos de despesas ou fornecedores
                                var wsSaidas = wsCurrCell.CellBelow().CellBelow();

                                if (FiltroSomenteComMovimentacao)
                                {
                                    wsSaidas.Value = "Saídas";
                                    wsSaidas.Style = inputCellStyle;
                                }

                                // In the compact layout nothing moved the cursor. The entry
                                // formula sits in A7, wsSaidas is A9 and this cell is A10, which
                                // receives the final formula. In the detailed layout these cells
                                // follow from wherever the entry summary ended.
                                wsCurrCell = wsSaidas.CellBelow();
                                // Divisao holds the exit header row. The exit total and the exit
                                // counts start on the row just below it.
                                var Divisao = wsCurrCell.WorksheetRow();
                                if (FiltroSomenteComMovimentacao)
                                {
                                    // Cabeçalho das saídas
                                    wsCurrCell.Value = " Plano de Contas"; // PlanoConta
                                    wsCurrCell = wsCurrCell.CellRight();
                                    wsCurrCell.Value = "Data"; // Data
                                    wsCurrCell = wsCurrCell.CellRight();
                                    wsCurrCell.Value = "Origem"; // Origem
                                    wsCurrCell = wsCurrCell.CellRight();
                                    wsCurrCell.Value = "Vencimento"; // Vencimento
                                    wsCurrCell = wsCurrCell.CellRight();
                                    wsCurrCell.Value = "Valor"; // Valor 
                                    wsCurrCell = wsCurrCell.CellRight();
                                    wsCurrCell.Value = "Juros"; // Juros
                                    wsCurrCell = wsCurrCell.CellRight();
                                    wsCurrCell.Value = "Conta"; // Conta
                                    wsCurrCell = wsCurrCell.CellRight();
                                    wsCurrCell.Value = "Transação"; // Transação
                                    wsCurrCell = wsCurrCell.CellRight();
                                    wsCurrCell.Value = "Fornecedor"; // Pessoa
                                    wsCurrCell = wsCurrCell.CellRight();
                                    wsCurrCell.Value = "Número Venda"; // VendaNumero
                                    wsCurrCell = wsCurrCell.CellRight();
                                    wsCurrCell.Value = "Nota Fiscal"; // Nota Fiscal
                                    wsCurrCell = wsCurrCell.CellRight();
                                    wsCurrCell.Value = "Doc. Origem"; // DocumentoOrigem
                                    wsCurrCell = wsCurrCell.CellRight();
                                    wsCurrCell.Value = "Histórico"; // Historico
                                    // As with the entry header, the style covers the whole exit
                                    // header row, and bold and the 0xC7C7C7 fill are layered on
                                    // top of it.
                                    wsCurrCell.WorksheetRow().Style = inputCellStyle;
                                    wsCurrCell.WorksheetRow().Style.Font.Bold = true;
                                    wsCurrCell.WorksheetRow().Style.Fill.SetBackgroundColor(XLColor.FromArgb(0xC7C7C7));
                                }
                                // Dados dos pagamentos de saídas
                                var dadosSaidas = new FaturaBaixaDal(cx).Listar(FaturaTipo.ContasPagar, FiltroDataInicial.Value, fim.Value, empresa, FiltroFormaCobranca, FiltroPessoa, FiltroPlanoContas);
                                if (FiltroSomenteComMovimentacao)
                                {

                                    // Here the flag flips before the check, so the 1st, 3rd and
                                    // 5th exit rows are shaded. That is the opposite parity from
                                    // the entry rows.
                                    bool isPair = false;
                                    // Like the entry rows, each exit row starts in column A of the
                                    // next row.
                                    foreach (var movimentacao in dadosSaidas)
                                    {
                                        wsCurrCell = wsCurrCell.WorksheetRow().FirstCell().CellBelow();
                                        var currRow = wsCurrCell.WorksheetRow();
                                        currRow.Style = inputCellStyle;

                                        wsCurrCell.Value = movimentacao.Fatura.PlanoConta?.Nome + " " + movimentacao.Fatura.PlanoConta?.Numero; // PlanoConta
                                        wsCurrCell = wsCurrCell.CellRight();
                                        wsCurrCell.Value = movimentacao.DataHoraProxy; // Data
                                        wsCurrCell = wsCurrCell.CellRight();
                                        wsCurrCell.Value = movimentacao.OrigemProxy; // Origem
                                        wsCurrCell = wsCurrCell.CellRight();
                                        wsCurrCell.Value = movimentacao.Fatura.Vencimento; // Vencimento
                                        wsCurrCell = wsCurrCell.CellRight();
                                        wsCurrCell.Value = movimentacao.Valor; // Valor 
                                        wsCurrCell = wsCurrCell.CellRight();
                                        wsCurrCell.Value = movimentacao.Fatura.Juros; // Juros
                                        wsCurrCell = wsCurrCell.CellRight();
                                        wsCurrCell.Value = movimentacao.ContaMovimentacao?.Conta?.Nome; // Conta
                                        wsCurrCell = wsCurrCell.CellRight();
                                        wsCurrCell.Value = movimentacao.IdTransacao; // Transação
                                        wsCurrCell = wsCurrCell.CellRight();
                                        wsCurrCell.Value = movimentacao.Fatura?.Pessoa.RazaoSocial; // Pessoa
                                        wsCurrCell = wsCurrCell.CellRight();
                                        wsCurrCell.Value = movimentacao.Fatura?.VendaProxy?.Id; // VendaNumero
                                        wsCurrCell = wsCurrCell.CellRight();
                                        wsCurrCell.Value = movimentacao.Fatura?.DfeProxy?.Numero; // Nota Fiscal
                                        wsCurrCell = wsCurrCell.CellRight();
                                        wsCurrCell.Value = movimentacao.Fatura?.Documento; // DocumentoOrigem
                                        wsCurrCell = wsCurrCell.CellRight();
                                        wsCurrCell.Value = movimentacao.Fatura?.Descricao; // Historico

                                        isPair = !isPair;
                                        if (isPair)
                                        {
                                            currRow.Style.Fill.SetBackgroundColor(XLColor.FromArgb(0xC7C7C7));
                                        }

                                    }

                                    // Linha Valor da Saídas
                                    wsCurrCell = wsCurrCell.CellBelow();
                                    // valorSaidas is the row below the last exit row. Its total
                                    // sums column E from the row after the exit header down to
                                    // this row, so every exit row falls inside the range.
                                    var valorSaidas = wsCurrCell.WorksheetRow();
                                    wsCurrCell.Value = "Saídas no período";
                                    wsCurrCell.Style.Font.Bold = true;
                                    wsCurrCell = wsCurrCell.CellRight();
                                    wsCurrCell.FormulaA1 = "=SUM(E" + (Divisao.RowNumber() + 1) + ":E" + (valorSaidas.RowNumber()) + ")";

                                    // Linha Saldo Final
                                    wsCurrCell = wsCurrCell.CellBelow();
                                    // The final balance sums column E from row 6 to the row before
                                    // the exit header, which holds only entry values. It then
                                    // subtracts the exit total above and adds the opening balance.
                                    // For example, entries of 300.00, exits of 120.00 and a
                                    // SaldoAnterior of 50.00 give 230.00.
                                    var saldoFinal = wsCurrCell.WorksheetRow();
                                    saldoFinal.Cell("D").FormulaA1 = "=SUM(E6:E" + (Divisao.RowNumber() - 1) + ")-" + wsCurrCell.CellAbove().Address + "+" + SaldoAnterior.ToString("0.00").Replace(',', '.');
                                    saldoFinal.Cell("A").Value = "Saldo Final do Período";
                                    // SaldoSaida is the cell directly below the exit total, so
                                    // SaldoSaida.CellAbove() in the later formulas refers to that
                                    // total.
                                    var SaldoSaida = wsCurrCell;
                                    saldoFinal.Cell("A").Style.Font.Bold = true;
                                    saldoFinal.Cell("A").Style.Font.FontColor = XLColor.FromArgb(0x000080);
                                    saldoFinal.Cell("D").Style.Border.BottomBorder = XLBorderStyleValues.Thin;

                                    // Linha da Divisão do Saldo Final
                                    wsCurrCell = wsCurrCell.CellLeft().CellLeft();

                                    // The average exit is the exit total divided by the number of
                                    // non-empty A cells between the exit header and this row.
                                    // Three exit rows totalling 120.00 give 40.00.
                                    wsCurrCell.FormulaA1 = "=" + SaldoSaida.CellAbove().Address.ToString() + "/" + "COUNTA(A" + (Divisao.RowNumber() + 1) + ":A" + (wsCurrCell.Address.RowNumber - 1) + ")";
                                    wsCurrCell = wsCurrCell.CellRight();
                                    wsCurrCell.Value = "Média Gastos";
                                    wsCurrCell = wsCurrCell.CellRight();
                                    // The count itself goes two cells to the right, into the cell
                                    // SaldoSaida refers to.
                                    wsCurrCell.FormulaA1 = "=COUNTA(A" + (Divisao.RowNumber() + 1) + ":A" + (wsCurrCell.Address.RowNumber - 1) + ")";
                                    wsCurrCell = wsCurrCell.CellLeft().CellLeft().CellBelow();
                                    wsCurrCell.Value = "Movimentações no Período";

                                    // Exibindo Valores
                                    wsCurrCell = wsCurrCell.CellRight();
                                    wsCurrCell.FormulaA1 = "=D"+(SaldoSaida.CellBelow().Address.RowNumber - 4)+"+F" + (SaldoSaida.CellBelow().Address.RowNumber-4);
                                    wsCurrCell = wsCurrCell.CellLeft().CellLeft().CellBelow(3);
                                    wsCurrCell.Value = "Saldo Final no Período";

                                    wsCurrCell = wsCurrCell.CellRight();
                                    // This is the same final-balance formula as in column D of the
                                    // Saldo Final do Período row, repeated in a lower row.
                                    wsCurrCell.FormulaA1 = "=SUM(E6:E" + (Divisao.RowNumber() - 1) + ")-" + SaldoSaida.CellAbove().Address + "+"+ SaldoAnterior.ToString("0.00").Replace(',','.') + "";

                                    // Estilo

                                    wsCurrCell.Style.Fill.SetBackgroundColor(XLColor.FromArgb(0xC7C7C7));
                                    // The fills then walk upward from this cell with CellAbove by
                                    // 3, 2, 3, 2 and 2 rows. Adding or removing a row in this
                                    // summary shifts which cells get highlighted.
                                    wsCurrCell.Style.Fill.PatternType = XLFillPatternValues.DarkDown;

                                    wsCurrCell = wsCurrCell.CellAbove(3);
                                    wsCurrCell.Style.Fill.SetBackgroundColor(XLColor.FromArgb(0xFFBA28));
                                    wsCurrCell.Style.Fill.PatternType = XLFillPatternValues.DarkDown;

                                    wsCurrCell = wsCurrCell.CellAbove(2);
                                    wsCurrCell.Style.Fill.SetBackgroundColor(XLColor.FromArgb(0xFFBA28));
                                    wsCurrCell.Style.Fill.PatternType = XLFillPatternValues.DarkDown;

                                    wsCurrCell = wsCurrCell.CellAbove(3);
                                    wsCurrCell.Style.Fill.SetBackgroundColor(XLColor.FromArgb(0xC7C7C7));
                                    wsCurrCell.Style.Fill.PatternType = XLFillPatternValues.DarkDown;

                                    wsCurrCell = wsCurrCell.CellAbove(2);
                                    wsCurrCell.Style.Fill.SetBackgroundColor(XLColor.FromArgb(0xFFBA28));
                                    wsCurrCell.Style.Fill.PatternType = XLFillPatternValues.DarkDown;

                                    wsCurrCell = wsCurrCell.CellAbove(2);
                                    wsCurrCell.Style.Fill.SetBackgroundColor(XLColor.FromArgb(0xFFBA28));
                                    wsCurrCell.Style.Fill.PatternType = XLFillPatternValues.DarkDown;
                                }
                                else
                                {
                                    // The totals are literal text again: entries minus exits plus
                                    // the opening balance.
                                    wsCurrCell.FormulaA1 = "=" + dadosEntradas.Sum(x => x.Valor).ToString("0.00").Replace(',', '.') + " - " + dadosSaidas.Sum(x => x.Valor).ToString("0.00").Replace(',', '.') + "+" + SaldoAnterior.ToString("0.00").Replace(',', '.');
                                }


                                // This branch never uses acao, PathExportar or TheReport, so the
                                // workbook reaches disk only through this dialog. The sheet is
                                // fully built before the dialog opens, and cancelling discards it.
                                // The dialog, a WPF type, is kept in its own method, so the other
                                // reports run without loading WPF.
                                Salvar();
                                // Salvar is a local function called inside both using blocks, so
                                // the workbook is saved before it is disposed. Calling it after
                                // those blocks would use a disposed workbook.
                                void Salvar()
                                {
                                SaveFileDialog save = new SaveFileDialog();
                                save.Filter = "Arquivo Excel | *.xlsx";
                                save.OverwritePrompt = true;
                                // The suggested name is the title after
                                // RemoverAcentos, with spaces turned into underscores
                                // and the .xlsx extension added.
                                save.FileName = RelatorioSelecionado.Titulo.RemoverAcentos(true).Replace(" ", "_") + ".xlsx";

                                // ShowDialog returns bool?, and only true saves the file and opens
                                // it in its default application. OverwritePrompt makes the dialog
                                // ask before replacing an existing file.
                                if ((bool)save.ShowDialog())
                                {
                                    wb.SaveAs(save.FileName);
                                    // With UseShellExecute set to true, Process.Start hands the
                                    // path to the shell, which opens the file in the program
                                    // associated with .xlsx.
                                    System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(save.FileName) { UseShellExecute = true });
                                }
                                }
                            }
                            break;

                        case TipoRelatorio.ContaSaldoReceberFormaCobranca:
                        case TipoRelatorio.ContaSaldoPagarFormaCobranca:
                            TheReport = new FaturaRpt
                            {
                                Acao = acao,
                                PathExportar = PathExportar
                            };
                            TheReport.SetarParametro("Filtros", filtro.Trim());

                            using (var cx = new Conexao())
                            {
                                // Same shape as the per-client balance, but grouped by
                                // RelatorioFinanceiroAgrupador.FormaCobranca and ordered by the
                                // group Nome.
                                var faturas = new RelatorioFinanceiroDal(cx).ListarSaldos(RelatorioSelecionado.Id == (long)TipoRelatorio.ContaSaldoReceberFormaCobranca ? FaturaTipo.ContasReceber : FaturaTipo.ContasPagar, RelatorioFinanceiroAgrupador.FormaCobranca, empresa, formacobranca: FiltroFormaCobranca);
                                (TheReport as FaturaRpt).Titulo = RelatorioSelecionado.Titulo;
                                (TheReport as FaturaRpt).ImprimirAgrupadoA4(faturas.OrderBy(x => x.Nome));
                            }
                            break;

                        case TipoRelatorio.ContaSaldoReceberPlanoConta:
                        case TipoRelatorio.ContaSaldoPagarPlanoConta:
                            TheReport = new FaturaRpt
                            {
                                Acao = acao,
                                PathExportar = PathExportar
                            };
                            TheReport.SetarParametro("Filtros", filtro.Trim());

                            using (var cx = new Conexao())
                            {
                                // Same shape again, grouped by
                                // RelatorioFinanceiroAgrupador.PlanoContas.
                                var faturas = new RelatorioFinanceiroDal(cx).ListarSaldos(RelatorioSelecionado.Id == (long)TipoRelatorio.ContaSaldoReceberPlanoConta ? FaturaTipo.ContasReceber : FaturaTipo.ContasPagar, RelatorioFinanceiroAgrupador.PlanoContas, empresa, formacobranca: FiltroFormaCobranca);
                                (TheReport as FaturaRpt).Titulo = RelatorioSelecionado.Titulo;
                                (TheReport as FaturaRpt).ImprimirAgrupadoA4(faturas.OrderBy(x => x.Nome));
                            }
                            break;

                        case TipoRelatorio.ContaSaldoReceberVendedor:
                            TheReport = new FaturaRpt
                            {
                                Acao = acao,
                                PathExportar = PathExportar
                            };
                            TheReport.SetarParametro("Filtros", filtro.Trim());

                            using (var cx = new Conexao())
                            {
                                // Only a receivable version of this report exists, so ContasReceber
                                // is passed directly.
                                var faturas = new RelatorioFinanceiroDal(cx).ListarSaldos(FaturaTipo.ContasReceber, RelatorioFinanceiroAgrupador.Vendedor, empresa, formacobranca: FiltroFormaCobranca);
                                (TheReport as FaturaRpt).Titulo = RelatorioSelecionado.Titulo;
                                (TheReport as FaturaRpt).ImprimirAgrupadoA4(faturas.OrderBy(x => x.Nome));
                            }
                            break;

                        case TipoRelatorio.ContaSaldoReceberAtrasoCliente:
                        case TipoRelatorio.ContaSaldoPagarAtrasoFornecedor:
                            TheReport = new FaturaRpt
                            {
                                Acao = acao,
                                PathExportar = PathExportar
                            };
                            TheReport.SetarParametro("Filtros", filtro.Trim());

                            // The overdue balance differs from the per-client balance only by
                            // isAtrasado: true on the same Pessoa grouping.
                            using (var cx = new Conexao())
                            {
                                // Only the invoices already overdue are summed, per person.
                                var faturas = new RelatorioFinanceiroDal(cx).ListarSaldos(RelatorioSelecionado.Id == (long)TipoRelatorio.ContaSaldoReceberAtrasoCliente ? FaturaTipo.ContasReceber : FaturaTipo.ContasPagar, RelatorioFinanceiroAgrupador.Pessoa, empresa, formacobranca: FiltroFormaCobranca, isAtrasado: true);
                                (TheReport as FaturaRpt).Titulo = RelatorioSelecionado.Titulo;
                                (TheReport as FaturaRpt).ImprimirAgrupadoA4(faturas.OrderBy(x => x.Nome));
                            }
                            break;

                        case TipoRelatorio.ContaMovimentacaoComissaoVendedorXDias:
                            TheReport = new PessoaComissaoRpt
                            {
                                Acao = acao,
                                PathExportar = PathExportar,
                                Titulo = RelatorioSelecionado.Titulo
                            };
                            TheReport.SetarParametro("Filtros", filtro.Trim());

                            using (var cx = new Conexao())
                            {
                                // As above, FiltroEmpresa must have a value for the int cast.
                                // FiltroDias sets the day threshold.
                                var pessoacomissao = new RelatorioFinanceiroDal(cx).NaoComissionadosXDias(new Empresa { Id = (int)FiltroEmpresa }, FiltroDias);

                                // As in the commission case, the title is also sent as a Titulo
                                // parameter, besides the summary.
                                TheReport.SetarParametro("Titulo", RelatorioSelecionado.Titulo);
                                (TheReport as PessoaComissaoRpt).ListagemNaoComissionadosXDias(pessoacomissao);
                            }
                            break;
                        case TipoRelatorio.ContaSaldoReceberCredito:
                        case TipoRelatorio.ContaSaldoPagarCredito:
                            TheReport = new PessoaCreditoRpt
                            {
                                Acao = acao,
                                PathExportar = PathExportar,
                            };
                            // FindAll keeps every row when no person with a positive Id is chosen,
                            // and otherwise only that person's rows. For example, with
                            // FiltroPessoa Id 12, a balance of person 12 stays and one of person 7
                            // is dropped.
                            using (var cx = new Conexao())
                            {
                                // FiltroPessoa is the only filter that narrows this report, and
                                // the credit type is chosen from the report Id. Unlike the other
                                // cases, no Filtros parameter is set.
                                var saldos = new RelatorioFinanceiroDal(cx).SaldoCreditos(RelatorioSelecionado.Id == (long)TipoRelatorio.ContaSaldoReceberCredito ? FaturaTipo.ContasReceber : FaturaTipo.ContasPagar).FindAll(s => !(FiltroPessoa?.Id > 0) || s.Pessoa.Id == FiltroPessoa.Id);
                                (TheReport as PessoaCreditoRpt).Titulo = RelatorioSelecionado.Titulo;
                                (TheReport as PessoaCreditoRpt).RelatorioSaldoCreditos(saldos);
                            }
                            break;
                    }
        }
        #endregion
    }
}
