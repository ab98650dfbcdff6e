/*
 * Holds a stock transfer between two deposits: status, timestamp, driver, origin, destination, a
 * note and a list of EstoqueTransferenciaItem lines. Total returns a stored amount when it is
 * positive. Otherwise it sums the items' own totals. Setters skip unchanged values and raise
 * change notifications.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using Npgsql;
using Lorlaren.Tools;
using Newtonsoft.Json;
using System.Linq;

namespace Lorlaren.Core.Model
{
    public sealed class EstoqueTransferencia : ModelBase
    {
        private long _Id;
        private TransferenciaStatus _Status;
        private DateTimeOffset _DataHora;
        private Pessoa _Motorista;
        private Deposito _Origem;
        private Deposito _Destino;
        private string _Observacao;
        private List<EstoqueTransferenciaItem> _Itens;
        private decimal _Total;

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
        public TransferenciaStatus Status
        {
            get { return _Status; }
            set
            {
                if (_Status == value) return;
                _Status = value;
                Lorlaren_NotifyPropertyChanged("Status");
            }
        }

        public DateTimeOffset DataHora
        {
            get { return _DataHora; }
            set
            {
                if (DateTimeOffset.Equals(_DataHora, value)) return;
                _DataHora = value;
                Lorlaren_NotifyPropertyChanged("DataHora");
            }
        }

        public Pessoa Motorista
        {
            get { return _Motorista; }
            set
            {
                if (Equals(_Motorista, value)) return;
                _Motorista = value;
                Lorlaren_NotifyPropertyChanged("Motorista");
            }
        }
        public Deposito Origem
        {
            get { return _Origem; }
            set
            {
                if (Equals(_Origem, value)) return;
                _Origem = value;
                Lorlaren_NotifyPropertyChanged("Origem");
            }
        }
        public Deposito Destino
        {
            get { return _Destino; }
            set
            {
                if (Equals(_Destino, value)) return;
                _Destino = value;
                Lorlaren_NotifyPropertyChanged("Destino");
            }
        }
        public string Observacao
        {
            get { return _Observacao; }
            set
            {
                if (string.Equals(_Observacao, value, StringComparison.Ordinal)) return;
                _Observacao = value;
                Lorlaren_NotifyPropertyChanged("Observacao");
            }
        }
        /// <summary>
        /// List does not override Equals, so only a different list instance counts as a change.
        /// Total is notified with it because the computed sum depends on the list. Adding to or
        /// removing from the current list raises neither notification here.
        /// </summary>
        public List<EstoqueTransferenciaItem> Itens
        {
            get { return _Itens; }
            set
            {
                if (Equals(_Itens, value)) return;
                _Itens = value;
                Lorlaren_NotifyPropertyChanged("Total");
                Lorlaren_NotifyPropertyChanged("Itens");
            }
        }
        public decimal Total
        {
            // A stored _Total of zero or less falls back to the items. A null or empty list gives
            // 0, otherwise the sum of each item's Total. Example: _Total 0 with items of 12.50 and
            // 7.25 returns 19.75. _Total 50 returns 50 whatever the items hold.
            get { return _Total > 0 ? _Total : (Itens?.Any() != true ? 0 : Itens.Sum(i => i.Total)); }
            set
            {
                if (decimal.Equals(_Total, value)) return;
                _Total = value;
                Lorlaren_NotifyPropertyChanged("Total");
            }
        }

        /// <summary>
        /// _Total is never assigned here, so a new transfer reports its total from the items until
        /// a positive value is set.
        /// </summary>
        public EstoqueTransferencia()
        {
            Id = 0;
            Status = TransferenciaStatus.Pendente;
            // DateTime.Now converts implicitly to DateTimeOffset with the local offset.
            DataHora = DateTime.Now;
            Motorista = null;
            Origem = null;
            Destino = null;
            Observacao = string.Empty;
            Itens = new List<EstoqueTransferenciaItem>();
        }
        #endregion
    }
}
