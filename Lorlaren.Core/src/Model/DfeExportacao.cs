/*
 * Holds export details for a fiscal document: the exit state (UfSaida) and the embarkation and
 * dispatch places. Each setter skips equal values, and the three data setters also notify
 * IsPreenchido, because it is derived from them.
 */
using System;
using Lorlaren.Core.Interfaces;
using Lorlaren.Tools;

namespace Lorlaren.Core.Model
{
    public sealed class DfeExportacao : ModelBase, IObjetoPreenchido
    {
        private Dfe _dfe;
        private UnidadeFederativa? _ufSaida;
        private string _localEmbarque;
        private string _localDespacho;

        public Dfe Dfe
        {
            get => _dfe;
            set
            {
                if (Equals(_dfe, value))
                    return;

                _dfe = value;
                Lorlaren_NotifyPropertyChanged(nameof(Dfe));
            }
        }
        public UnidadeFederativa? UfSaida
        {
            get => _ufSaida;
            set
            {
                // UfSaida is nullable, so null means not set, and Equals treats null against null
                // as equal.
                if (Equals(_ufSaida, value))
                    return;

                _ufSaida = value;
                Lorlaren_NotifyPropertyChanged(nameof(IsPreenchido));
                Lorlaren_NotifyPropertyChanged(nameof(UfSaida));
            }
        }
        public string LocalEmbarque
        {
            get => _localEmbarque;
            set
            {
                if (string.Equals(_localEmbarque, value, StringComparison.Ordinal))
                    return;

                _localEmbarque = value;
                Lorlaren_NotifyPropertyChanged(nameof(IsPreenchido));
                Lorlaren_NotifyPropertyChanged(nameof(LocalEmbarque));
            }
        }
        public string LocalDespacho
        {
            get => _localDespacho;
            set
            {
                if (string.Equals(_localDespacho, value, StringComparison.Ordinal))
                    return;

                _localDespacho = value;
                Lorlaren_NotifyPropertyChanged(nameof(IsPreenchido));
                Lorlaren_NotifyPropertyChanged(nameof(LocalDespacho));
            }
        }

        /// <summary>
        /// True when any one of the three is set: UfSaida through HasValue and the two places
        /// through IsNull. A default instance's result therefore depends on how IsNull treats the
        /// empty strings.
        /// </summary>
        public bool IsPreenchido =>
            UfSaida.HasValue ||
            !LocalEmbarque.IsNull() ||
            !LocalDespacho.IsNull();

        /// <summary>
        /// Starts with no exit state and empty places; Dfe is left for the caller to set.
        /// </summary>
        public DfeExportacao()
        {
            Dfe             = null;
            UfSaida         = null;
            LocalEmbarque   = string.Empty;
            LocalDespacho   = string.Empty;
        }
    }
}
