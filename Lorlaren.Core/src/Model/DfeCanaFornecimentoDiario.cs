/*
 * Plain data row with no change notification, holding a Dia and four decimal quantities. DadosCana
 * goes through Dfe, so it throws NullReferenceException while Dfe is still null, as the
 * constructor leaves it.
 */
namespace Lorlaren.Core.Model
{
    public sealed class DfeCanaFornecimentoDiario
    {
        public Dfe Dfe { get; set; }

        public DfeCana DadosCana => Dfe.DadosCana;

        public int Dia { get; set; }

        public decimal Quantidade { get; set; }

        public decimal QuantidadeTotalMes { get; set; }

        public decimal QuantidadeTotalAnterior { get; set; }

        public decimal QuantidadeTotalGeral { get; set; }

        public DfeCanaFornecimentoDiario()
        {
            Dfe = null;
            Dia = 0;
            Quantidade = 0.0m;
            QuantidadeTotalMes = 0.0m;
            QuantidadeTotalAnterior = 0.0m;
            QuantidadeTotalGeral = 0.0m;
        }
    }
}
