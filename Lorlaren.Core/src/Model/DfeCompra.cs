/*
 * Holds three text references, NotaEmpenho, NumeroPedido and Contrato, for a Dfe, and passes names
 * to Lorlaren_NotifyPropertyChanged only on an actual change. IsPreenchido is true when
 * Funcoes.IsNull rejects at least one of the three. Each of their setters passes IsPreenchido
 * first so bindings re-read it, while Dfe plays no part in it.
 */
#region

using Lorlaren.Core.Model.Base;
using Lorlaren.Tools;

#endregion

namespace Lorlaren.Core.Model
{
    public sealed class DfeCompra : ModelBase, IObjetoPreenchido
    {
        private Dfe _dfe;
        private string _notaEmpenho;

        private string _numeroPedido;

        private string _contrato;

        public Dfe Dfe
        {
            get { return _dfe; }
            set
            {
                if (Equals(_dfe, value))
                    return;
                _dfe = value;
                Lorlaren_NotifyPropertyChanged(nameof(Dfe));
            }
        }

        public string NotaEmpenho
        {
            get { return _notaEmpenho; }
            set
            {
                // Static string.Equals is an ordinal, case-sensitive comparison, so changing only
                // letter case counts as a change and notifies.
                if (string.Equals(_notaEmpenho, value))
                    return;
                _notaEmpenho = value;
                Lorlaren_NotifyPropertyChanged(nameof(IsPreenchido));
                Lorlaren_NotifyPropertyChanged(nameof(NotaEmpenho));
            }
        }

        public string NumeroPedido
        {
            get { return _numeroPedido; }
            set
            {
                if (string.Equals(_numeroPedido, value))
                    return;
                _numeroPedido = value;
                Lorlaren_NotifyPropertyChanged(nameof(IsPreenchido));
                Lorlaren_NotifyPropertyChanged(nameof(NumeroPedido));
            }
        }

        public string Contrato
        {
            get { return _contrato; }
            set
            {
                if (string.Equals(_contrato, value))
                    return;
                _contrato = value;
                Lorlaren_NotifyPropertyChanged(nameof(IsPreenchido));
                Lorlaren_NotifyPropertyChanged(nameof(Contrato));
            }
        }

        /// <summary>
        /// Assigning string.Empty over the null fields goes through the setters, so each of the
        /// three notifies during construction. Dfe = null matches the default and returns early.
        /// </summary>
        public DfeCompra()
        {
            Dfe = null;
            NotaEmpenho = string.Empty;
            NumeroPedido = string.Empty;
            Contrato = string.Empty;
        }

        public bool IsPreenchido => !Funcoes.IsNull(NotaEmpenho) ||
                                    !Funcoes.IsNull(NumeroPedido) ||
                                    !Funcoes.IsNull(Contrato);
    }
}
