/*
 * Records one event on a fiscal document: the event key, the key of the document it targets, a
 * numeric event type, when it happened and a reason text. Each setter compares against the old
 * value and calls Lorlaren_NotifyPropertyChanged only on a change.
 */
using System;

namespace Lorlaren.Core.Model
{
    public sealed class DfeEvento : ModelBase
    {
        private string _chaveEvento;
        private string _chaveDfe;
        private long _tipoEvento;
        private DateTimeOffset _dataHora;
        private string _motivo;

        public string ChaveEvento
        {
            get => _chaveEvento;
            set
            {
                if (string.Equals(_chaveEvento, value, StringComparison.Ordinal))
                    return;

                _chaveEvento = value;
                Lorlaren_NotifyPropertyChanged(nameof(ChaveEvento));
            }
        }
        public string ChaveDfe
        {
            get => _chaveDfe;
            set
            {
                if (string.Equals(_chaveDfe, value, StringComparison.Ordinal))
                    return;

                _chaveDfe = value;
                Lorlaren_NotifyPropertyChanged(nameof(ChaveDfe));
            }
        }
        public long TipoEvento
        {
            get => _tipoEvento;
            set
            {
                if (_tipoEvento == value)
                    return;

                _tipoEvento = value;
                Lorlaren_NotifyPropertyChanged(nameof(TipoEvento));
            }
        }
        public DateTimeOffset DataHora
        {
            get => _dataHora;
            set
            {
                // DateTimeOffset.Equals compares the UTC instant, so a value with another offset
                // but the same moment returns early and the stored offset is kept. Example:
                // assigning 12:00 -03:00 over 15:00 +00:00 changes nothing.
                if (DateTimeOffset.Equals(_dataHora, value))
                    return;

                _dataHora = value;
                Lorlaren_NotifyPropertyChanged(nameof(DataHora));
            }
        }
        public string Motivo
        {
            get => _motivo;
            set
            {
                if (string.Equals(_motivo, value, StringComparison.Ordinal))
                    return;

                _motivo = value;
                Lorlaren_NotifyPropertyChanged(nameof(Motivo));
            }
        }

        public DfeEvento()
        {
            ChaveEvento = string.Empty;
            ChaveDfe    = string.Empty;
            TipoEvento  = 0;
            // DateTime.Now is converted implicitly and takes the machine's local offset.
            DataHora    = DateTime.Now;
            Motivo      = string.Empty;
        }
    }
}
