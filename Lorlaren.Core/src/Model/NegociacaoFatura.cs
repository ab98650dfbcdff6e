/*
 * Links one Fatura to a Negociacao and tags it with an AntesDepois value, which Negociacao uses to
 * split its list; a new link starts with both references null and Antes.
 */
using PropertyChanged;

namespace Lorlaren.Core.Model
{
    [AddINotifyPropertyChangedInterface]
    public sealed class NegociacaoFatura : ModelBase
    {
        #region Constructors

        public NegociacaoFatura()
        {
            Negociacao = null;
            Fatura = null;
            AntesDepois = AntesDepois.Antes;
        }

        #endregion Constructors

        #region Properties

        public Negociacao Negociacao { get; set; }
        public Fatura Fatura { get; set; }
        public AntesDepois AntesDepois { get; set; }

        #endregion Properties
    }
}
