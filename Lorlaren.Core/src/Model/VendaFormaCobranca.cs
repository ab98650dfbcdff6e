/*
 * Pairs a billing method with a total amount. Setters notify only on a real change, and the
 * constructor starts with a new FormaCobranca and a zero total.
 */
namespace Lorlaren.Core.Model
{
    public class VendaFormaCobranca : ModelBase
    {
        private FormaCobranca _FormaCobranca;
        private decimal _Total;

        public FormaCobranca FormaCobranca
        {
            get { return _FormaCobranca; }
            set { if (!Equals(_FormaCobranca, value)) { _FormaCobranca = value; Lorlaren_NotifyPropertyChanged(nameof(FormaCobranca)); } }
        }
        public decimal Total
        {
            get { return _Total; }
            set { if (!decimal.Equals(_Total, value)) { _Total = value; Lorlaren_NotifyPropertyChanged(nameof(Total)); } }
        }

        public VendaFormaCobranca()
        {
            FormaCobranca = new FormaCobranca();
            Total = 0;
        }
    }
}
