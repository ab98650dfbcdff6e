/*
 * Lists the financial reports as an enum whose numbers double as the access level each report is
 * checked against. The members run from 69000 to 69027 with no gaps, one code per report.
 */
namespace Lorlaren.Reports.ViewModel
{
    /// <summary>
    /// Financial reports; each value is the report's access level (NivelAcessoBll, 69000-69027).
    /// </summary>
    public enum TipoRelatorio
    {
        /// <summary>
        /// Every member has an explicit value, so reordering the members changes nothing.
        /// Renumbering one changes the access level its report is tied to, and reusing a number
        /// makes two reports share one level.
        /// </summary>
        ContaPagar = 69000,
        ContaReceber = 69001,
        ContaBaixaPagar = 69002,
        ContaBaixaReceber = 69003,
        ContaSaldoReceberCliente = 69004,
        ContaSaldoReceberFormaCobranca = 69005,
        ContaSaldoReceberVendedor = 69006,
        ContaSaldoReceberPlanoConta = 69007,
        ContaSaldoReceberAtrasoCliente = 69008,
        ContaSaldoPagarFornecedor = 69009,
        ContaSaldoPagarFormaCobranca = 69010,
        ContaSaldoPagarPlanoConta = 69011,
        ContaSaldoPagarAtrasoFornecedor = 69012,
        ContaMovimentacaoCaixaAnalitico = 69013,
        ContaMovimentacaoCaixaPlanoConta = 69014,
        ContaMovimentacaoSaldoDia = 69015,
        ContaMovimentacaoLivro = 69016,
        ContaMovimentacaoComissao = 69017,
        ContaMovimentacaoFluxoCaixa = 69018,
        ContaMovimentacaoDRE = 69019,
        ContaPagarCentroCusto = 69020,
        ContaReceberCentroCusto = 69021,
        ContaMovimentacaoFluxoCaixaAnalitico = 69022,
        ContaMovimentacaoComissaoVendedor = 69023,
        ContaMovimentacaoComissaoVendedorXDias = 69024,
        ContaSaldoReceberCredito = 69025,
        ContaSaldoPagarCredito = 69026,
        ContaMovimentacaoExportarExcel = 69027
    }
}
