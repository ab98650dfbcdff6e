/*
 * Holds one SAC atendimento: the owning company id, opening time, type, status, an optional form
 * of service, the client, deposit and product with lot and quantity, and the complaint reason and
 * analyst's opinion. Each setter skips a value equal to the current one and otherwise stores it
 * and calls Lorlaren_NotifyPropertyChanged. DataHora is kept as a DateTimeOffset, while
 * DataHoraProxy exposes it as a plain DateTime and the two announce each other so both bindings
 * refresh. The constructor fills defaults through the setters, so any default that differs from
 * the field's initial value raises a notification during construction.
 */
using System;

namespace Lorlaren.Core.Model
{
    /// <summary>
    /// Atendimento SAC
    /// </summary>
    public sealed class Sac : ModelBase
    {
        /// <summary>
        /// (PK) ID do Atendimento
        /// </summary>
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

        /// <summary>
        /// (PK) ID da Empresa responsável
        /// </summary>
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

        /// <summary>
        /// (TAM: sem uso) Data e Hora de abertura do atendimento. TZ Default
        /// </summary>
        public DateTimeOffset DataHora
        {
            get => _dataHora;
            set
            {
                // DateTimeOffset.Equals compares the UTC instant. A value naming the same moment
                // under a different offset counts as equal, so the old offset is kept.
                if (DateTimeOffset.Equals(_dataHora, value))
                    return;
                _dataHora = value;

                // DataHoraProxy is derived from DataHora, so it is announced here as well.
                Lorlaren_NotifyPropertyChanged(nameof(DataHoraProxy));
                Lorlaren_NotifyPropertyChanged(nameof(DataHora));
            }
        }

        /// <summary>
        /// Tipo do Atendimento
        /// </summary>
        public SacTipo Tipo
        {
            get => _tipo;
            set
            {
                if (_tipo == value)
                    return;
                _tipo = value;

                Lorlaren_NotifyPropertyChanged(nameof(Tipo));
            }
        }

        /// <summary>
        /// Status do Atendimento
        /// </summary>
        public SacStatus Status
        {
            get => _status;
            set
            {
                if (_status == value)
                    return;
                _status = value;

                Lorlaren_NotifyPropertyChanged(nameof(Status));
            }
        }

        /// <summary>
        /// Forma de Atendimento
        /// </summary>
        public SacFormaAtendimento? FormaAtendimento
        {
            get => _formaAtendimento;
            set
            {
                // object.Equals on the boxed nullable enum treats null as equal to null and as
                // different from any set value.
                if (Equals(_formaAtendimento, value))
                    return;
                _formaAtendimento = value;

                Lorlaren_NotifyPropertyChanged(nameof(FormaAtendimento));
            }
        }

        /// <summary>
        /// Cliente
        /// </summary>
        public Pessoa Cliente
        {
            get => _cliente;
            set
            {
                // object.Equals accepts a null on either side without throwing, so Cliente can be
                // cleared or set from null.
                if (Equals(_cliente, value))
                    return;
                _cliente = value;

                Lorlaren_NotifyPropertyChanged(nameof(Cliente));
            }
        }

        /// <summary>
        /// Deposito do Atendimento
        /// </summary>
        public Deposito Deposito
        {
            get => _deposito;
            set
            {
                if (Equals(_deposito, value))
                    return;
                _deposito = value;

                Lorlaren_NotifyPropertyChanged(nameof(Deposito));
            }
        }

        /// <summary>
        /// Produto
        /// </summary>
        public Produto Produto
        {
            get => _produto;
            set
            {
                if (Equals(_produto, value))
                    return;
                _produto = value;

                Lorlaren_NotifyPropertyChanged(nameof(Produto));
            }
        }

        /// <summary>
        /// (TAM: 50) Lote do Produto
        /// </summary>
        public string Lote
        {
            get => _lote;
            set
            {
                if (string.Equals(_lote, value, StringComparison.Ordinal))
                    return;
                _lote = value;

                Lorlaren_NotifyPropertyChanged(nameof(Lote));
            }
        }

        /// <summary>
        /// Qtd do Produto
        /// </summary>
        public decimal Quantidade
        {
            get => _quantidade;
            set
            {
                if (decimal.Equals(_quantidade, value))
                    return;
                _quantidade = value;

                Lorlaren_NotifyPropertyChanged(nameof(Quantidade));
            }
        }

        /// <summary>
        /// (TAM: Varchar) Motivo da Reclamação
        /// </summary>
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

        /// <summary>
        /// (TAM: Varchar) Parecer do analista
        /// </summary>
        public string Parecer
        {
            get => _parecer;
            set
            {
                if (string.Equals(_parecer, value, StringComparison.Ordinal))
                    return;
                _parecer = value;

                Lorlaren_NotifyPropertyChanged(nameof(Parecer));
            }
        }

        public DateTime DataHoraProxy
        {
            // .DateTime drops the offset and gives the clock time as it reads in DataHora's own
            // offset.
            get => DataHora.DateTime;
            set
            {
                if (DateTime.Equals(DataHoraProxy, value))
                    return;
                // The DateTime converts implicitly to DateTimeOffset: Local and Unspecified kinds
                // take the machine's local offset, and Utc takes a zero offset. DataHora's setter
                // also raises DataHoraProxy.
                DataHora = value;

                // Raised again so a bound view re-reads the stored time, even when DataHora's
                // setter returned early because the new value was the same instant.
                Lorlaren_NotifyPropertyChanged(nameof(DataHoraProxy));
            }
        }

        #region Initializers

        /// <summary>
        /// Defaults are: opening time now with the local offset, type Assistencia, status Pendente,
        /// no form of service and no Deposito. Cliente and Produto start as new empty objects, so
        /// their members can be read without a null reference.
        /// </summary>
        public Sac()
        {
            Id = 0;
            IdEmpresa = 0;
            DataHora = DateTime.Now;
            Tipo = SacTipo.Assistencia;
            Status = SacStatus.Pendente;
            FormaAtendimento = default(SacFormaAtendimento?);
            Cliente = new Pessoa();
            Deposito = null;
            Produto = new Produto();
            Lote = string.Empty;
            Quantidade = 0.0m;
            Motivo = string.Empty;
            Parecer = string.Empty;
        }

        #endregion

        #region Fields

        private long _id;
        private int _idEmpresa;
        private DateTimeOffset _dataHora;
        private SacTipo _tipo;
        private SacStatus _status;
        private SacFormaAtendimento? _formaAtendimento;
        private Pessoa _cliente;
        private Deposito _deposito;
        private Produto _produto;
        private string _lote;
        private decimal _quantidade;
        private string _motivo;
        private string _parecer;

        #endregion
    }
}
