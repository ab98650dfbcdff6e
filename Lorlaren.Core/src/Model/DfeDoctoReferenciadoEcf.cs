/*
 * Holds a Modelo and two optional numbers, NumeroEcf and NumeroCoo, with no Dfe back reference,
 * and notifies through ModelBase only on change. IsPreenchido is true when Modelo passes
 * Funcoes.IsNotNull or either number has a value. A copy constructor rebuilds another instance
 * field by field.
 */
#region

using Lorlaren.Core.Model.Base;
using Lorlaren.Tools;

#endregion

namespace Lorlaren.Core.Model
{
    public sealed class DfeDoctoReferenciadoEcf : ModelBase, IObjetoPreenchido
    {
        private string _modelo;

        private int? _numeroEcf;

        private int? _numeroCoo;

        public string Modelo
        {
            get { return _modelo; }
            set
            {
                if (string.Equals(_modelo, value))
                    return;
                _modelo = value;
                Lorlaren_NotifyPropertyChanged(nameof(IsPreenchido));
                Lorlaren_NotifyPropertyChanged(nameof(Modelo));
            }
        }

        public int? NumeroEcf
        {
            get { return _numeroEcf; }
            set
            {
                // int.Equals with two arguments resolves to object.Equals on boxed values. Null
                // against null is equal and returns early; null against 0 is not, so setting 0
                // notifies.
                if (int.Equals(_numeroEcf, value))
                    return;
                _numeroEcf = value;
                Lorlaren_NotifyPropertyChanged(nameof(IsPreenchido));
                Lorlaren_NotifyPropertyChanged(nameof(NumeroEcf));
            }
        }

        public int? NumeroCoo
        {
            get { return _numeroCoo; }
            set
            {
                if (int.Equals(_numeroCoo, value))
                    return;
                _numeroCoo = value;
                Lorlaren_NotifyPropertyChanged(nameof(IsPreenchido));
                Lorlaren_NotifyPropertyChanged(nameof(NumeroCoo));
            }
        }

        public bool IsPreenchido =>
            Funcoes.IsNotNull(Modelo) || NumeroEcf.HasValue || NumeroCoo.HasValue;

        public DfeDoctoReferenciadoEcf()
        {
            Modelo = string.Empty;
            NumeroEcf = null;
            NumeroCoo = null;
        }

        /// <summary>
        /// ecf must be non-null. The values are copied through the setters, so the copy notifies
        /// just as normal assignment would.
        /// </summary>
        public DfeDoctoReferenciadoEcf(DfeDoctoReferenciadoEcf ecf)
        {
            Modelo = ecf.Modelo;
            NumeroEcf = ecf.NumeroEcf;
            NumeroCoo = ecf.NumeroCoo;
        }
    }
}
