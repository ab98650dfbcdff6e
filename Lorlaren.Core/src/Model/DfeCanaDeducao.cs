/*
 * Plain data row for one DfeCana deduction, with no change notification. DadosCana reads
 * Dfe.DadosCana, so it throws NullReferenceException until Dfe, which starts as null, is assigned.
 */
namespace Lorlaren.Core.Model
{
    public sealed class DfeCanaDeducao
    {
        public long Id { get; set; }

        public Dfe Dfe { get; set; } = null;

        public DfeCana DadosCana => Dfe.DadosCana;

        public string Descricao { get; set; }

        public decimal ValorDeducao { get; set; }

        public decimal ValorFornecimentos { get; set; }

        public decimal ValorTotalDeducao { get; set; }

        public decimal ValorLiquidoFornecimento { get; set; }

        public DfeCanaDeducao()
        {
            Id = 0;
            Dfe = null;
            Descricao = string.Empty;
            ValorDeducao = 0.0m;
            ValorFornecimentos = 0.0m;
            ValorTotalDeducao = 0.0m;
            ValorLiquidoFornecimento = 0.0m;
        }
    }
}
