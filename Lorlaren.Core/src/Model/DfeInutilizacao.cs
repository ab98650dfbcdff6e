/*
 * Describes a request to void a range of document numbers for one company: model, year, series,
 * first and last number and a justification, plus Id, access key and timestamp. Setters skip equal
 * values and call Lorlaren_NotifyPropertyChanged. DataHora is stored as a DateTimeOffset, and
 * DataHoraProxy exposes it as a plain DateTime, so changing either one notifies both.
 */
using System;

namespace Lorlaren.Core.Model
{
    public sealed class DfeInutilizacao : ModelBase
    {
        private long _id;
        private int _idEmpresa;
        private DateTimeOffset _dataHora;
        private string _chaveAcesso;
        private DfeModelo _modelo;
        private int _ano;
        private int _serie;
        private long _numeroInicial;
        private long _numeroFinal;
        private string _justificativa;

        public long Id
        {
            get => _id;
            set
            {
                if (_id == value)
                    return;

                _id = value;
                Lorlaren_NotifyPropertyChanged(nameof(Id));
            }
        }
        public int IdEmpresa 
        {
            get => _idEmpresa;
            set
            {
                if (_idEmpresa == value)
                    return;

                _idEmpresa = value;
                Lorlaren_NotifyPropertyChanged(nameof(IdEmpresa));
            }
        }
        public DateTimeOffset DataHora
        {
            get => _dataHora;
            set
            {
                // Equality is by UTC instant, so a value for the same moment with another offset
                // returns early and the old offset is kept.
                if (DateTimeOffset.Equals(_dataHora, value))
                    return;

                _dataHora = value;
                // The proxy reads this value, so it is notified before DataHora itself.
                Lorlaren_NotifyPropertyChanged(nameof(DataHoraProxy));
                Lorlaren_NotifyPropertyChanged(nameof(DataHora));
            }
        }
        public string ChaveAcesso
        {
            get => _chaveAcesso;
            set
            {
                if (string.Equals(_chaveAcesso, value, StringComparison.Ordinal))
                    return;

                _chaveAcesso = value;
                Lorlaren_NotifyPropertyChanged(nameof(ChaveAcesso));
            }
        }
        public DfeModelo Modelo
        {
            get => _modelo;
            set
            {
                if (_modelo == value)
                    return;

                _modelo = value;
                Lorlaren_NotifyPropertyChanged(nameof(Modelo));
            }
        }
        public int Ano 
        { 
            get => _ano;
            set
            {
                if (_ano == value)
                    return;

                _ano = value;
                Lorlaren_NotifyPropertyChanged(nameof(Ano));
            }
        }
        public int Serie
        {
            get => _serie;
            set
            {
                if (_serie == value)
                    return;

                _serie = value;
                Lorlaren_NotifyPropertyChanged(nameof(Serie));
            }
        }
        public long NumeroInicial 
        {
            get => _numeroInicial;
            set
            {
                if (_numeroInicial == value)
                    return;

                _numeroInicial = value;
                Lorlaren_NotifyPropertyChanged(nameof(NumeroInicial));
            }
        }
        public long NumeroFinal
        {
            get => _numeroFinal;
            set
            {
                if (_numeroFinal == value)
                    return;

                _numeroFinal = value;
                Lorlaren_NotifyPropertyChanged(nameof(NumeroFinal));
            }
        }
        public string Justificativa
        {
            get => _justificativa;
            set
            {
                if (string.Equals(_justificativa, value, StringComparison.Ordinal))
                    return;

                _justificativa = value;
                Lorlaren_NotifyPropertyChanged(nameof(Justificativa));
            }
        }

        /// <summary>
        /// Get returns the clock time with the offset dropped and Kind Unspecified. Set converts
        /// back through the implicit DateTime-to-DateTimeOffset conversion, which uses offset zero
        /// for a Utc Kind and the machine's local offset otherwise. Example: with 10:00 +00:00
        /// stored on a machine at -03:00, setting 11:00 stores 11:00 -03:00, which is 14:00 UTC.
        /// </summary>
        public DateTime DataHoraProxy
        {
            get => DataHora.DateTime;
            set
            {
                // DateTime.Equals compares ticks and ignores Kind, so the same clock time returns
                // early.
                if (DateTime.Equals(DataHoraProxy, value))
                    return;

                DataHora = value;
                // This line runs even when the DataHora setter returned early. Example: with 10:00
                // +00:00 stored and a local offset of -03:00, setting 07:00 converts to the same
                // instant, so nothing is stored, yet this notification still fires.
                Lorlaren_NotifyPropertyChanged(nameof(DataHoraProxy));
            }
        }
        /// <summary>
        /// Defaults: the current time in the local offset, model NFe, the current year, series 1
        /// and both range ends at zero.
        /// </summary>
        public DfeInutilizacao()
        {
            Id              = 0;
            IdEmpresa       = 0;
            DataHora        = DateTime.Now;
            ChaveAcesso     = string.Empty;
            Modelo          = DfeModelo.NFe;
            Ano             = DateTime.Today.Year; 
            Serie           = 1;    
            NumeroInicial   = 0;
            NumeroFinal     = 0;
            Justificativa   = string.Empty;
        }
    }
}
