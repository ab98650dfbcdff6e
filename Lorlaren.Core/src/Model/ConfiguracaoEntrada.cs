/*
 * Holds one entry setting, SepararEmpresa, whose setter raises a change notification only when the
 * assigned value differs from the stored one.
 */
namespace Lorlaren.Core.Model
{
    /// <summary>
    /// Configurações de entrada
    /// </summary>
    public sealed class ConfiguracaoEntrada : ModelBase
    {
        private bool separarEmpresa;
        public bool SepararEmpresa
        {
            get => separarEmpresa;
            set
            {
                if(separarEmpresa == value)
                {
                    return;
                }

                separarEmpresa = value;
                // Runs after the field is updated, so listeners reading SepararEmpresa see the new
                // value.
                Lorlaren_NotifyPropertyChanged(nameof(SepararEmpresa));
            }
        }
    }
}
