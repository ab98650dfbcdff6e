/*
 * Holds NumeroFatura, three decimal amounts and a list of DfeCobrancaDuplicata items for a Dfe.
 * Each setter passes names to Lorlaren_NotifyPropertyChanged only when the new value differs from
 * the stored one. IsPreenchido is recomputed from ValorOriginal, ValorDesconto, ValorLiquido and
 * Duplicatas, and exactly those four setters pass IsPreenchido before their own name. Dfe and
 * NumeroFatura do not affect it.
 */
#region

using System.Collections.Generic;
using System.Linq;
using Lorlaren.Core.Model.Base;

#endregion

namespace Lorlaren.Core.Model
{
    public sealed class DfeCobranca : ModelBase, IObjetoPreenchido
    {
        private Dfe _dfe;

        private string _numeroFatura;

        private decimal _valorOriginal;

        private decimal _valorDesconto;

        private decimal _valorLiquido;

        private List<DfeCobrancaDuplicata> _duplicatas;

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

        /// <summary>
        /// NumeroFatura is left out of IsPreenchido, so an object holding only a NumeroFatura still
        /// reports false, and this setter does not pass IsPreenchido.
        /// </summary>
        public string NumeroFatura
        {
            get { return _numeroFatura; }
            set
            {
                if (string.Equals(_numeroFatura, value))
                    return;
                _numeroFatura = value;
                Lorlaren_NotifyPropertyChanged(nameof(NumeroFatura));
            }
        }

        public decimal ValorOriginal
        {
            get { return _valorOriginal; }
            set
            {
                // decimal.Equals compares by value regardless of scale, so changing 1.0m to 1.00m
                // counts as no change and raises nothing.
                if (decimal.Equals(_valorOriginal, value))
                    return;
                _valorOriginal = value;
                Lorlaren_NotifyPropertyChanged(nameof(IsPreenchido));
                Lorlaren_NotifyPropertyChanged(nameof(ValorOriginal));
            }
        }

        public decimal ValorDesconto
        {
            get { return _valorDesconto; }
            set
            {
                if (decimal.Equals(_valorDesconto, value))
                    return;
                _valorDesconto = value;
                Lorlaren_NotifyPropertyChanged(nameof(IsPreenchido));
                Lorlaren_NotifyPropertyChanged(nameof(ValorDesconto));
            }
        }

        public decimal ValorLiquido
        {
            get { return _valorLiquido; }
            set
            {
                if (decimal.Equals(_valorLiquido, value))
                    return;
                _valorLiquido = value;
                Lorlaren_NotifyPropertyChanged(nameof(IsPreenchido));
                Lorlaren_NotifyPropertyChanged(nameof(ValorLiquido));
            }
        }

        public List<DfeCobrancaDuplicata> Duplicatas
        {
            get { return _duplicatas; }
            set
            {
                if (Equals(_duplicatas, value))
                    return;
                _duplicatas = value;
                Lorlaren_NotifyPropertyChanged(nameof(IsPreenchido));
                Lorlaren_NotifyPropertyChanged(nameof(Duplicatas));
            }
        }

        /// <summary>
        /// Only strictly positive amounts count: a ValorDesconto of -5 leaves the result false
        /// unless another term holds. Duplicatas must be non-null for Any().
        /// </summary>
        public bool IsPreenchido => ValorOriginal > 0.0M ||
                                    ValorDesconto > 0.0M ||
                                    ValorLiquido > 0.0M ||
                                    Duplicatas.Any();

        /// <summary>
        /// The three amounts equal their zero defaults and Dfe equals its null default, so here
        /// only the NumeroFatura and Duplicatas setters get past their equality checks.
        /// </summary>
        public DfeCobranca()
        {
            Dfe = null;
            NumeroFatura = string.Empty;
            ValorOriginal = 0.0m;
            ValorDesconto = 0.0m;
            ValorLiquido = 0.0m;
            Duplicatas = new List<DfeCobrancaDuplicata>();
        }
    }
}
