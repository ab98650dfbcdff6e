/*
 * Holds one Ocorrencia: company id, timestamps, status, type, three quantities and notes. It also
 * references a Pessoa, Produto, Deposito, RomaneioEntregaItem, VendaItem and an earlier
 * Ocorrencia. Setters skip unchanged values and otherwise pass property names to
 * Lorlaren_NotifyPropertyChanged, also naming the computed properties that read them. Status
 * drives IsAberto and IsPendenteCompra, the quantities drive IsPendenteCompra, and RomaneioItem
 * and OcorrenciaOriginal drive the two origin flags. DataHoraProxy and DataHoraConclusaoProxy give
 * DateTime views of the DateTimeOffset values and write back through the underlying setters. One
 * constructor sets defaults and the other copies an existing instance.
 */
using System;

namespace Lorlaren.Core.Model
{
    public sealed class Ocorrencia : ModelBase
    {
        private long _id;
        private int _idEmpresa;
        private DateTimeOffset _dataHora;
        private DateTimeOffset? _dataHoraConclusao;
        private OcorrenciaStatus _status;
        private OcorrenciaTipo _tipo;
        private bool _isFiscal;
        private Pessoa _pessoa;
        private Produto _produto;
        private Deposito _deposito;
        private string _lote;
        private RomaneioEntregaItem _romaneioItem;
        private Ocorrencia _ocorrenciaOriginal;
        private VendaItem _vendaItem;
        private decimal _quantidade;
        private decimal _quantidadeComprado;
        private decimal _quantidadeEntregue;
        private string _observacao;

        public long Id
        {
            get => _id;
            set
            {
                if (_id == value)
                    return;

                _id = value;
                Lorlaren_NotifyPropertyChanged(nameof(IsOrigemRomaneio));
                Lorlaren_NotifyPropertyChanged(nameof(IsOrigemOcorrencia));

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
                // DateTimeOffset.Equals compares instants, so 10:00 at -03:00 and 13:00 at +00:00
                // count as equal. In that case the stored offset is not replaced.
                if (DateTimeOffset.Equals(_dataHora, value))
                    return;

                _dataHora = value;
                Lorlaren_NotifyPropertyChanged(nameof(DataHoraProxy));
                Lorlaren_NotifyPropertyChanged(nameof(DataHora));
            }
        }

        public DateTimeOffset? DataHoraConclusao
        {
            get => _dataHoraConclusao;
            set
            {
                // Nullable.Equals treats two nulls as equal and otherwise compares instants, as
                // DataHora does.
                if (Nullable.Equals(_dataHoraConclusao, value))
                    return;

                _dataHoraConclusao = value;
                Lorlaren_NotifyPropertyChanged(nameof(DataHoraConclusaoProxy));
                Lorlaren_NotifyPropertyChanged(nameof(DataHoraConclusao));
            }
        }

        public OcorrenciaStatus Status
        {
            get => _status;
            set
            {
                if (_status == value)
                    return;

                _status = value;
                Lorlaren_NotifyPropertyChanged(nameof(IsAberto));
                Lorlaren_NotifyPropertyChanged(nameof(IsPendenteCompra));

                Lorlaren_NotifyPropertyChanged(nameof(Status));
            }
        }

        public OcorrenciaTipo Tipo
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

        public bool IsFiscal
        {
            get => _isFiscal;
            set
            {
                if (_isFiscal == value)
                    return;

                _isFiscal = value;
                Lorlaren_NotifyPropertyChanged(nameof(IsFiscal));
            }
        }

        public Pessoa Pessoa
        {
            get => _pessoa;
            set
            {
                if (Equals(_pessoa, value))
                    return;

                _pessoa = value;
                Lorlaren_NotifyPropertyChanged(nameof(Pessoa));
            }
        }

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

        public string Lote
        {
            get => _lote;
            set
            {
                if (string.Equals(_lote, value))
                    return;

                _lote = value;
                Lorlaren_NotifyPropertyChanged(nameof(Lote));
            }
        }

        public RomaneioEntregaItem RomaneioItem
        {
            get => _romaneioItem;
            set
            {
                if (Equals(_romaneioItem, value))
                    return;

                _romaneioItem = value;
                Lorlaren_NotifyPropertyChanged(nameof(IsOrigemRomaneio));

                Lorlaren_NotifyPropertyChanged(nameof(RomaneioItem));
            }
        }

        public Ocorrencia OcorrenciaOriginal
        {
            get => _ocorrenciaOriginal;
            set
            {
                if (Equals(_ocorrenciaOriginal, value))
                    return;

                _ocorrenciaOriginal = value;
                Lorlaren_NotifyPropertyChanged(nameof(IsOrigemRomaneio));
                Lorlaren_NotifyPropertyChanged(nameof(IsOrigemOcorrencia));

                Lorlaren_NotifyPropertyChanged(nameof(OcorrenciaOriginal));
            }
        }

        public VendaItem VendaItem
        {
            get => _vendaItem;
            set
            {
                if (Equals(_vendaItem, value))
                    return;

                _vendaItem = value;
                Lorlaren_NotifyPropertyChanged(nameof(VendaItem));
            }
        }

        public decimal Quantidade
        {
            get => _quantidade;
            set
            {
                // decimal.Equals compares value, not scale: with 1.0 stored, assigning 1.00
                // returns here and keeps 1.0.
                if (decimal.Equals(_quantidade, value))
                    return;

                _quantidade = value;
                // IsPendenteCompra compares Quantidade with QuantidadeComprado, so both setters
                // announce it.
                Lorlaren_NotifyPropertyChanged(nameof(IsPendenteCompra));

                Lorlaren_NotifyPropertyChanged(nameof(Quantidade));
            }
        }

        public decimal QuantidadeComprado
        {
            get => _quantidadeComprado;
            set
            {
                if (decimal.Equals(_quantidadeComprado, value))
                    return;

                _quantidadeComprado = value;
                Lorlaren_NotifyPropertyChanged(nameof(IsPendenteCompra));

                Lorlaren_NotifyPropertyChanged(nameof(QuantidadeComprado));
            }
        }

        public decimal QuantidadeEntregue
        {
            get => _quantidadeEntregue;
            set
            {
                if (decimal.Equals(_quantidadeEntregue, value))
                    return;

                _quantidadeEntregue = value;
                Lorlaren_NotifyPropertyChanged(nameof(QuantidadeEntregue));
            }
        }

        public string Observacao
        {
            get => _observacao;
            set
            {
                if (string.Equals(_observacao, value))
                    return;

                _observacao = value;
                Lorlaren_NotifyPropertyChanged(nameof(Observacao));
            }
        }

        #region Proxys

        /// <summary>
        /// Offers DataHora as a DateTime. The getter drops the offset and returns a value of Kind
        /// Unspecified. The setter converts back implicitly, applying the local time zone's offset
        /// to Unspecified or Local values and zero to Utc values. Any other offset is therefore
        /// lost after a write.
        /// </summary>
        public DateTime DataHoraProxy
        {
            get => this.DataHora.DateTime;
            set
            {
                // Comparing against the proxy rather than DataHora skips a write only when the
                // clock time already matches, whatever the offset.
                if (DateTime.Equals(this.DataHoraProxy, value))
                    return;

                this.DataHora = value;
                Lorlaren_NotifyPropertyChanged(nameof(DataHoraProxy));
            }
        }
        
        /// <summary>
        /// Returns null when no conclusion time is set, otherwise the clock time without its
        /// offset. Writes use the lifted implicit conversion, so null stays null and other values
        /// gain the local offset, as in DataHoraProxy.
        /// </summary>
        public DateTime? DataHoraConclusaoProxy
        {
            get
            {
                if (!this.DataHoraConclusao.HasValue)
                    return null;

                return this.DataHoraConclusao.Value.DateTime;
            }
            set
            { 
                if (Nullable.Equals(this.DataHoraConclusaoProxy, value))
                    return;

                this.DataHoraConclusao = value;
                Lorlaren_NotifyPropertyChanged(nameof(DataHoraConclusaoProxy));
            }        
        }

        public bool IsAberto => this.Status == OcorrenciaStatus.Aberto;
        /// <summary>
        /// True only while the status is Aberto and Quantidade exceeds QuantidadeComprado.
        /// Quantidade 10 with QuantidadeComprado 4 gives true, and 10 with 10 gives false.
        /// </summary>
        public bool IsPendenteCompra => this.IsAberto && this.Quantidade > this.QuantidadeComprado;

        #endregion

        #region Origem

        /// <summary>
        /// RomaneioItem?.Id &gt; 0 is false when RomaneioItem is null. So this is true only for a
        /// RomaneioItem with a positive Id and no OcorrenciaOriginal with a nonzero Id. Item 5 with
        /// no original gives true; item 5 with original 3 gives false.
        /// </summary>
        public bool IsOrigemRomaneio => (this.RomaneioItem?.Id > 0 && (this.OcorrenciaOriginal == null || this.OcorrenciaOriginal.Id == 0));
        /// <summary>
        /// Whenever this is true, IsOrigemRomaneio is false, so at most one origin flag holds. A
        /// null original, or one with Id 0 or below, makes this false.
        /// </summary>
        public bool IsOrigemOcorrencia => this.OcorrenciaOriginal?.Id > 0;

        #endregion

        /// <summary>
        /// Fields start at their defaults, so assignments equal to them, such as the zeros and the
        /// nulls, return early in their setters without notifying. DataHora takes the current local
        /// time with the local offset.
        /// </summary>
        public Ocorrencia()
        {
            this.Id = 0;
            this.IdEmpresa = 0;
            this.DataHora = DateTime.Now;
            this.DataHoraConclusao = null;
            this.Status = OcorrenciaStatus.Aberto;
            this.Tipo = OcorrenciaTipo.Falta;
            this.Pessoa = null;
            this.Produto = null;
            this.Deposito = null;
            this.Lote = null;
            this.RomaneioItem = null;
            this.OcorrenciaOriginal = null;
            this.VendaItem = null;
            this.Quantidade = 0M;
            this.QuantidadeComprado = 0M;
            this.QuantidadeEntregue = 0M;
            this.Observacao = string.Empty;
        }

        /// <summary>
        /// Copies the source's values through the setters, so each differing value notifies. Object
        /// references such as Pessoa, Produto and OcorrenciaOriginal are shared with the source,
        /// not duplicated. A null ocorrencia throws NullReferenceException.
        /// </summary>
        public Ocorrencia(Ocorrencia ocorrencia)
        {
            this.Id = ocorrencia.Id;
            this.IdEmpresa = ocorrencia.IdEmpresa;
            this.DataHora = ocorrencia.DataHora;
            this.DataHoraConclusao = ocorrencia.DataHoraConclusao;
            this.Status = ocorrencia.Status;
            this.Tipo = ocorrencia.Tipo;
            this.Pessoa = ocorrencia.Pessoa;
            this.Produto = ocorrencia.Produto;
            this.Deposito = ocorrencia.Deposito;
            this.Lote = ocorrencia.Lote;
            this.RomaneioItem = ocorrencia.RomaneioItem;
            this.OcorrenciaOriginal = ocorrencia.OcorrenciaOriginal;
            this.VendaItem = ocorrencia.VendaItem;
            this.Quantidade = ocorrencia.Quantidade;
            this.QuantidadeComprado = ocorrencia.QuantidadeComprado;
            this.QuantidadeEntregue = ocorrencia.QuantidadeEntregue;
            this.Observacao = ocorrencia.Observacao;
        }
    }
}
