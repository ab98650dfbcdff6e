/*
 * Carries the Cofins tax values of one purchase document item as change-notifying properties. A
 * default constructor starts every value at zero or empty, and a copy constructor duplicates
 * another instance field by field. Every setter skips equal values and otherwise stores and
 * announces the change through the base class.
 */
namespace Lorlaren.Core.Model
{
    public sealed class DfeItemCofins : ModelBase
    {
        private DfeItem _dfeItem;
        private string _cst;
        private decimal _baseCalculo;
        private decimal _aliquota;
        private decimal _valor;
        private decimal _quantidadeVendida;
        private decimal _aliquotaEmReais;

        /// <summary>
        /// Referência do item da DFe de compra
        /// </summary>
        public DfeItem DfeItem
        {
            get => _dfeItem;
            set
            {
                if (Equals(_dfeItem, value))
                    return;

                _dfeItem = value;
                Lorlaren_NotifyPropertyChanged(nameof(DfeItem));
            }
        }

        public string Cst
        {
            get => _cst;
            set
            {
                // Static string.Equals compares ordinally and treats two nulls as equal, so only a
                // real text change notifies.
                if (string.Equals(_cst, value))
                    return;

                _cst = value;
                Lorlaren_NotifyPropertyChanged(nameof(Cst));
            }
        }
        public decimal BaseCalculo
        {
            get => _baseCalculo;
            set
            {
                // decimal.Equals compares numeric value, not scale, so setting 1.00 over 1.0 is
                // ignored and the stored value keeps its old scale.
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

        public DfeItemCofins()
        {
            DfeItem = null;
            // This is the only line that raises a notification during construction, since the
            // field moves from null to empty while the decimals already hold zero.
            Cst = string.Empty;
            BaseCalculo = 0;
            Aliquota = 0;
            Valor = 0;
            QuantidadeVendida = 0;
            AliquotaEmReais = 0;
        }

        /// <summary>
        /// The copy shares the same DfeItem reference instead of getting a new item, so edits to
        /// that item show through both copies. A null argument throws NullReferenceException on the
        /// first property read.
        /// </summary>
        public DfeItemCofins(DfeItemCofins cofins)
        {
            DfeItem = cofins.DfeItem;
            Cst = cofins.Cst;
            BaseCalculo = cofins.BaseCalculo;
            Aliquota = cofins.Aliquota;
            Valor = cofins.Valor;
            QuantidadeVendida = cofins.QuantidadeVendida;
            AliquotaEmReais = cofins.AliquotaEmReais;
        }
    }
}
