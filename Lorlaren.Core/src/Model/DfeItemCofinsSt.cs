/*
 * Carries the Cofins tax-substitution values of one purchase document item: a back reference to
 * the item plus base, rate, quantity sold, rate in reais and amount. Each is a property that
 * ignores equal assignments and otherwise stores the value and raises the base class's change
 * notification. Instances either start at zero or are copied from another instance.
 */
namespace Lorlaren.Core.Model
{
    /// <summary>
    /// Modelo de dados de Cofins Substituição Tributária de uma DF-e.
    /// </summary>
    public sealed class DfeItemCofinsSt : ModelBase
    {
        private DfeItem _dfeItem;
        private decimal _baseCalculo;
        private decimal _aliquota;
        private decimal _quantidadeVendida;
        private decimal _aliquotaEmReais;
        private decimal _valor;

        /// <summary>
        /// Referência do item da DFe de compra
        /// </summary>
        public DfeItem DfeItem
        {
            get => _dfeItem;
            set
            {
                // Static object.Equals treats two nulls as equal and otherwise uses the current
                // item's Equals, so an equal but distinct item is not stored.
                if (Equals(_dfeItem, value))
                    return;

                _dfeItem = value;
                Lorlaren_NotifyPropertyChanged(nameof(DfeItem));
            }
        }

        public decimal BaseCalculo
        {
            get => _baseCalculo;
            set
            {
                // Equality is by numeric value, so 0 and 0.00 count as the same, and a scale-only
                // change leaves the field untouched and raises nothing.
                if (decimal.Equals(_baseCalculo, value))
                    return;

                _baseCalculo = value;
                Lorlaren_NotifyPropertyChanged(nameof(BaseCalculo));
            }
        }
        public decimal Aliquota
        {
            get => _aliquota;
            set
            {
                if (decimal.Equals(_aliquota, value))
                    return;

                _aliquota = value;
                Lorlaren_NotifyPropertyChanged(nameof(Aliquota));
            }
        }
        public decimal QuantidadeVendida
        {
            get => _quantidadeVendida;
            set
            {
                if (decimal.Equals(_quantidadeVendida, value))
                    return;

                _quantidadeVendida = value;
                Lorlaren_NotifyPropertyChanged(nameof(QuantidadeVendida));
            }
        }
        public decimal AliquotaEmReais
        {
            get => _aliquotaEmReais;
            set
            {
                if (decimal.Equals(_aliquotaEmReais, value))
                    return;

                _aliquotaEmReais = value;
                Lorlaren_NotifyPropertyChanged(nameof(AliquotaEmReais));
            }
        }
        public decimal Valor
        {
            get => _valor;
            set
            {
                if (decimal.Equals(_valor, value))
                    return;

                _valor = value;
                Lorlaren_NotifyPropertyChanged(nameof(Valor));
            }
        }


        public DfeItemCofinsSt()
        {
            // Every assignment here matches the field's default (null or zero), so construction
            // raises no notifications.
            DfeItem = null;
            BaseCalculo = decimal.Zero;
            Aliquota = decimal.Zero;
            QuantidadeVendida = decimal.Zero;
            AliquotaEmReais = decimal.Zero;
            Valor = decimal.Zero;
        }

        /// <summary>
        /// The copy keeps the same DfeItem reference as the source. A null source throws
        /// NullReferenceException when its first property is read.
        /// </summary>
        public DfeItemCofinsSt(DfeItemCofinsSt cofinsst)
        {
            DfeItem = cofinsst.DfeItem;
            BaseCalculo = cofinsst.BaseCalculo;
            Aliquota = cofinsst.Aliquota;
            QuantidadeVendida = cofinsst.QuantidadeVendida;
            AliquotaEmReais = cofinsst.AliquotaEmReais;
            Valor = cofinsst.Valor;
        }
    }
}
