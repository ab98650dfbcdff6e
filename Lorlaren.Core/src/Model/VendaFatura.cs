/*
 * Describes one installment of a sale: its number, billing method, due date, amount and an
 * optional link to a Fatura. Each setter raises a change notification only when the value differs.
 */
using System;

namespace Lorlaren.Core.Model
{
    public sealed class VendaFatura : ModelBase
    {
        private long _Id;
        private Venda _Venda;
        private short _Parcela;
        private FormaCobranca _FormaCobranca;
        private DateTime _Vencimento;
        private decimal _Valor;
        private Fatura _Fatura;

        public long Id
        {
            get { return _Id; }
            set { if (_Id != value) { _Id = value; Lorlaren_NotifyPropertyChanged(nameof(Id)); } }
        }
        public Venda Venda
        {
            get { return _Venda; }
            set { if (!Equals(_Venda, value)) { _Venda = value; Lorlaren_NotifyPropertyChanged(nameof(Venda)); } }
        }
        public short Parcela
        {
            get { return _Parcela; }
            set { if (_Parcela != value) { _Parcela = value; Lorlaren_NotifyPropertyChanged(nameof(Parcela)); } }
        }
        public FormaCobranca FormaCobranca
        {
            get { return _FormaCobranca; }
            set { if (!Equals(_FormaCobranca, value)) { _FormaCobranca = value; Lorlaren_NotifyPropertyChanged(nameof(FormaCobranca)); } }
        }
        public DateTime Vencimento
        {
            get { return _Vencimento; }
            // DateTime.Equals compares ticks only, so two values that differ only in Kind count as
            // equal and do not notify.
            set { if (!DateTime.Equals(_Vencimento, value)) { _Vencimento = value; Lorlaren_NotifyPropertyChanged(nameof(Vencimento)); } }
        }
        public decimal Valor
        {
            get { return _Valor; }
            set { if (!decimal.Equals(_Valor, value)) { _Valor = value; Lorlaren_NotifyPropertyChanged(nameof(Valor)); } }
        }
        public Fatura Fatura
        {
            get { return _Fatura; }
            set { if (!Equals(_Fatura, value)) { _Fatura = value; Lorlaren_NotifyPropertyChanged(nameof(Fatura)); } }
        }

        /// <summary>
        /// The defaults describe a first installment of zero due today. DateTime.Today is the local
        /// date at midnight. No Fatura is attached until one is assigned.
        /// </summary>
        public VendaFatura()
        {
            Id = 0;
            Venda = new Venda();
            Parcela = 1;
            FormaCobranca = new FormaCobranca();
            Vencimento = DateTime.Today;
            Valor = 0;
            Fatura = null; 
        }
    }
}
