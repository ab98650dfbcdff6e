/*
 * Holds one stock line for a product, deposit and lot, with a quantity and a unit value. Total is
 * derived from them. The PropertyChanged attribute adds change notification.
 */
using PropertyChanged;

namespace Lorlaren.Core.Model
{
    [AddINotifyPropertyChangedInterface]
    public sealed class Inventario : ModelBase
    {
        #region Constructors

        public Inventario()
        {
            Produto = null;
            Deposito = null;
            Lote = null;
            Quantidade = decimal.Zero;
            Valor = decimal.Zero;
        }

        #endregion Constructors

        #region Properties

        public Produto Produto { get; set; }
        public Deposito Deposito { get; set; }
        public string Lote { get; set; }
        public decimal Quantidade { get; set; }
        public decimal Valor { get; set; }
        
        public decimal Total
        {
            get
            {
                // Total is computed on every read and never stored; for example, Quantidade 3 and
                // Valor 2.50 give 7.50.
                return Quantidade * Valor;
            }
        }
        
        #endregion Properties
    }
}
