/*
 * Holds a single stock movement: the quantities it moves (Estoque for stock, Reservado for
 * reserved stock) and the balances at three levels: overall, per deposit and per lote. The
 * Anterior properties read those balances as already including the movement and get the prior
 * balance by subtracting it. Every setter returns early when the new value equals the stored one.
 * Otherwise it stores the value and notifies both the property and each Anterior property that
 * reads it, so anything bound to a derived value is told to re-read it. The Anterior properties
 * have no setters and are recomputed on every read.
 */
using System;
using System.Data.Common;
using Npgsql;
using Lorlaren.Tools;
using Newtonsoft.Json;

namespace Lorlaren.Core.Model
{
    public sealed class EstoqueMovimentacao : ModelBase
    {
        private long _Id;
        private int _IdEmpresa;
        private DateTimeOffset _Inclusao;
        private Usuario _Usuario;
        private Deposito _Deposito;
        private Produto _Produto;
        private string _Lote;
        private string _Origem;
        private string _Operacao;
        private long _Id1;
        private long? _Id2;
        private decimal _Estoque;
        private decimal _Reservado;
        private bool _Processado;
        private DateTimeOffset? _DataHoraProcessamento;
        private string _Descricao;
        private decimal _EstoqueSaldo;
        private decimal _ReservadoSaldo;
        private decimal _EstoqueDepositoSaldo;
        private decimal _ReservadoDepositoSaldo;
        private decimal _EstoqueLoteSaldo;
        private decimal _ReservadoLoteSaldo;

        #region Propriedades
        public long Id
        {
            get { return _Id; }
            set
            {
                if (_Id == value) return;
                _Id = value;
                Lorlaren_NotifyPropertyChanged("Id");
            }
        }
        public int IdEmpresa
        {
            get { return _IdEmpresa; }
            set
            {
                if (_IdEmpresa == value) return;
                _IdEmpresa = value;
                Lorlaren_NotifyPropertyChanged("IdEmpresa");
            }
        }

        public DateTimeOffset Inclusao
        {
            get { return _Inclusao; }
            set
            {
                // DateTimeOffset.Equals compares the UTC instant. A value with the same instant
                // but another offset counts as equal, so it is not stored and the old offset
                // stays.
                if (DateTimeOffset.Equals(_Inclusao, value)) return;
                _Inclusao = value;
                Lorlaren_NotifyPropertyChanged("Inclusao");
            }
        }

        public Usuario Usuario
        {
            get { return _Usuario; }
            set
            {
                // The static object.Equals matches two nulls and otherwise defers to the type's
                // own Equals. Whether a different instance with equal content is skipped depends
                // on Usuario.
                if (Equals(_Usuario, value)) return;
                _Usuario = value;
                Lorlaren_NotifyPropertyChanged("Usuario");
            }
        }
        public Deposito Deposito
        {
            get { return _Deposito; }
            set
            {
                if (Equals(_Deposito, value)) return;
                _Deposito = value;
                Lorlaren_NotifyPropertyChanged("Deposito");
            }
        }
        public Produto Produto
        {
            get { return _Produto; }
            set
            {
                if (Equals(_Produto, value)) return;
                _Produto = value;
                Lorlaren_NotifyPropertyChanged("Produto");
            }
        }
        public string Lote
        {
            get { return _Lote; }
            set
            {
                // Ordinal comparison treats null and an empty string as different, so replacing
                // null with "" still stores the value and notifies.
                if (string.Equals(_Lote, value, StringComparison.Ordinal)) return;
                _Lote = value;
                Lorlaren_NotifyPropertyChanged("Lote");
            }
        }
        public string Origem
        {
            get { return _Origem; }
            set
            {
                if (string.Equals(_Origem, value, StringComparison.Ordinal)) return;
                _Origem = value;
                Lorlaren_NotifyPropertyChanged("Origem");
            }
        }
        public string Operacao
        {
            get { return _Operacao; }
            set
            {
                if (string.Equals(_Operacao, value, StringComparison.Ordinal)) return;
                _Operacao = value;
                Lorlaren_NotifyPropertyChanged("Operacao");
            }
        }

        public long Id1
        {
            get { return _Id1; }
            set
            {
                if (_Id1 == value) return;
                _Id1 = value;
                Lorlaren_NotifyPropertyChanged("Id1");
            }
        }
        public long? Id2
        {
            get { return _Id2; }
            set
            {
                // Nullable.Equals treats two nulls as equal and compares values when both are set,
                // so null to null raises nothing.
                if (Nullable.Equals(_Id2, value)) return;
                _Id2 = value;
                Lorlaren_NotifyPropertyChanged("Id2");
            }
        }
        /// <summary>
        /// The movement quantity feeds the overall, deposit and lote prior-stock values, so all
        /// three derived names are notified along with Estoque itself.
        /// </summary>
        public decimal Estoque
        {
            get { return _Estoque; }
            set
            {
                // decimal.Equals ignores scale, so 1.0 and 1.00 match and the stored scale is
                // kept.
                if (decimal.Equals(_Estoque, value)) return;
                _Estoque = value;
                Lorlaren_NotifyPropertyChanged("EstoqueAnterior");
                Lorlaren_NotifyPropertyChanged("EstoqueDepositoAnterior");
                Lorlaren_NotifyPropertyChanged("EstoqueLoteAnterior");
                Lorlaren_NotifyPropertyChanged("Estoque");
            }
        }
        /// <summary>
        /// The reserved quantity feeds ReservadoAnterior, EstoqueReservadoAnterior (the deposit
        /// level) and ReservadoLoteAnterior, so each is notified.
        /// </summary>
        public decimal Reservado
        {
            get { return _Reservado; }
            set
            {
                if (decimal.Equals(_Reservado, value)) return;
                _Reservado = value;
                Lorlaren_NotifyPropertyChanged("ReservadoAnterior");
                Lorlaren_NotifyPropertyChanged("EstoqueReservadoAnterior");
                Lorlaren_NotifyPropertyChanged("ReservadoLoteAnterior");
                Lorlaren_NotifyPropertyChanged("Reservado");
            }
        }
        public bool Processado
        {
            get { return _Processado; }
            set
            {
                if (_Processado == value) return;
                _Processado = value;
                Lorlaren_NotifyPropertyChanged("Processado");
            }
        }

        public DateTimeOffset? DataHoraProcessamento
        {
            get { return _DataHoraProcessamento; }
            set
            {
                if (Nullable.Equals(_DataHoraProcessamento, value)) return;
                _DataHoraProcessamento = value;
                Lorlaren_NotifyPropertyChanged("DataHoraProcessamento");
            }
        }
        public string Descricao
        {
            get { return _Descricao; }
            set
            {
                if (string.Equals(_Descricao, value, StringComparison.Ordinal)) return;
                _Descricao = value;
                Lorlaren_NotifyPropertyChanged("Descricao");
            }
        }
        /// <summary>
        /// Each balance setter notifies only the one Anterior property that subtracts from this
        /// balance, unlike the quantity setters, which notify three.
        /// </summary>
        public decimal EstoqueSaldo
        {
            get { return _EstoqueSaldo; }
            set
            {
                if (decimal.Equals(_EstoqueSaldo, value)) return;
                _EstoqueSaldo = value;
                Lorlaren_NotifyPropertyChanged("EstoqueAnterior");
                Lorlaren_NotifyPropertyChanged("EstoqueSaldo");
            }
        }

        public decimal ReservadoSaldo
        {
            get { return _ReservadoSaldo; }
            set
            {
                if (decimal.Equals(_ReservadoSaldo, value)) return;
                _ReservadoSaldo = value;
                Lorlaren_NotifyPropertyChanged("ReservadoAnterior");
                Lorlaren_NotifyPropertyChanged("ReservadoSaldo");
            }
        }

        public decimal EstoqueDepositoSaldo
        {
            get { return _EstoqueDepositoSaldo; }
            set
            {
                if (decimal.Equals(_EstoqueDepositoSaldo, value)) return;
                _EstoqueDepositoSaldo = value;
                Lorlaren_NotifyPropertyChanged("EstoqueDepositoAnterior");
                Lorlaren_NotifyPropertyChanged("EstoqueDepositoSaldo");
            }
        }

        /// <summary>
        /// This deposit-level reserved balance is paired with EstoqueReservadoAnterior, not a
        /// property named ReservadoDepositoAnterior, so that is the name notified here.
        /// </summary>
        public decimal ReservadoDepositoSaldo
        {
            get { return _ReservadoDepositoSaldo; }
            set
            {
                if (decimal.Equals(_ReservadoDepositoSaldo, value)) return;
                _ReservadoDepositoSaldo = value;
                Lorlaren_NotifyPropertyChanged("EstoqueReservadoAnterior");
                Lorlaren_NotifyPropertyChanged("ReservadoDepositoSaldo");
            }
        }

        public decimal EstoqueLoteSaldo
        {
            get { return _EstoqueLoteSaldo; }
            set
            {
                if (decimal.Equals(_EstoqueLoteSaldo, value)) return;
                _EstoqueLoteSaldo = value;
                Lorlaren_NotifyPropertyChanged("EstoqueLoteAnterior");
                Lorlaren_NotifyPropertyChanged("EstoqueLoteSaldo");
            }
        }

        public decimal ReservadoLoteSaldo
        {
            get { return _ReservadoLoteSaldo; }
            set
            {
                if (decimal.Equals(_ReservadoLoteSaldo, value)) return;
                _ReservadoLoteSaldo = value;
                Lorlaren_NotifyPropertyChanged("ReservadoLoteAnterior");
                Lorlaren_NotifyPropertyChanged("ReservadoLoteSaldo");
            }
        }

        /// <summary>
        /// Overall stock before the movement. With EstoqueSaldo 30 and Estoque 10 it returns 20.
        /// With Estoque -5 (an outgoing movement) and EstoqueSaldo 15 it also returns 20.
        /// </summary>
        public decimal EstoqueAnterior
        {
            get { return EstoqueSaldo - Estoque; }
        }
        public decimal ReservadoAnterior
        {
            get { return ReservadoSaldo - Reservado; }
        }
        /// <summary>
        /// Same subtraction as EstoqueAnterior, but against the deposit balance. With
        /// EstoqueDepositoSaldo 8 and Estoque 3 it gives 5.
        /// </summary>
        public decimal EstoqueDepositoAnterior
        {
            get { return EstoqueDepositoSaldo - Estoque; }
        }
        /// <summary>
        /// Deposit-level reserved quantity before the movement. It is the reserved counterpart of
        /// EstoqueDepositoAnterior despite its name. With ReservadoDepositoSaldo 4 and Reservado 1
        /// it gives 3.
        /// </summary>
        public decimal EstoqueReservadoAnterior
        {
            get { return ReservadoDepositoSaldo - Reservado; }
        }
        /// <summary>
        /// Lote-level counterparts. With EstoqueLoteSaldo 12 and Estoque 2 this gives 10.
        /// ReservadoLoteAnterior subtracts Reservado from ReservadoLoteSaldo in the same way.
        /// </summary>
        public decimal EstoqueLoteAnterior
        {
            get { return EstoqueLoteSaldo - Estoque; }
        }
        public decimal ReservadoLoteAnterior
        {
            get { return ReservadoLoteSaldo - Reservado; }
        }

        /// <summary>
        /// Assigning through the setters means only values that differ from the field defaults
        /// raise notifications, such as the strings moving from null to empty and Inclusao being
        /// set.
        /// </summary>
        public EstoqueMovimentacao()
        {
            Id = 0;
            IdEmpresa = 0;
            // Inclusao takes the local clock at construction, with the local offset.
            Inclusao = DateTimeOffset.Now;
            // Usuario, Deposito and Produto start as new empty instances, so these references are
            // not null on a fresh record.
            Usuario = new Usuario();
            Deposito = new Deposito();
            Produto = new Produto();
            Lote = string.Empty;
            Origem = string.Empty;
            Operacao = string.Empty;
            Id1 = 0;
            Id2 = null;
            Estoque = 0;
            Reservado = 0;
            Processado = false;
            DataHoraProcessamento = null;
            EstoqueSaldo = 0;
            ReservadoSaldo = 0;
            EstoqueDepositoSaldo = 0;
            ReservadoDepositoSaldo = 0;
            EstoqueLoteSaldo = 0;
            ReservadoLoteSaldo = 0;
            Descricao = string.Empty;
        }
        #endregion
    }
}
