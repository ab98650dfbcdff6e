/*
 * Holds one string key and its string value. Each has a setter that skips values equal under
 * ordinal, case-sensitive comparison and otherwise calls Lorlaren_NotifyPropertyChanged with its
 * name. There is no constructor, so both start null. Assigning null to a null field raises
 * nothing, while null against an empty string counts as a change.
 */
using System.Runtime.CompilerServices;

namespace Lorlaren.Core.Model
{
    public sealed class ConfiguracaoChaveValor : ModelBase
    {
        #region Properties

        private string _Chave;
        public string Chave
        {
            get => _Chave;
            set
            {
                // Keys differing only in letter case count as different values here.
                if (string.Equals(_Chave, value, System.StringComparison.Ordinal))
                    return;

                _Chave = value;
                Lorlaren_NotifyPropertyChanged(nameof(Chave));
            }
        }

        private string _Valor;
        public string Valor
        {
            get => _Valor;
            set
            {
                if (string.Equals(_Valor, value, System.StringComparison.Ordinal))
                    return;

                _Valor = value;
                Lorlaren_NotifyPropertyChanged(nameof(Valor));
            }
        }

        #endregion
    }
}
