/*
 * Models one row of a two-period sales comparison for binding, tied to either a Produto or a
 * Departamento, with total, quantity and sale value each held for P1, for P2 and overall. Each
 * setter stores the value and notifies only when it differs from the backing field, checking
 * decimals with Decimal.Equals and references with Object.Equals. The setters do not touch one
 * another, so whoever fills the row must keep the overall figures in line with their period parts.
 */
using System;

namespace Lorlaren.Core.Model
{
    /// <summary>
    /// One row comparing a product or department across two periods, P1 and P2. Each figure is kept
    /// per period and as an overall value. All of them are stored as given, and Total is not
    /// computed from TotalP1 and TotalP2, nor Quantidade from its parts.
    /// </summary>
    public sealed class VendaAnaliseDoisPeriodos : ModelBase
    {
        #region Propridades
        #region Produto
        private Produto _Produto;
        public Produto Produto
        {
            get { return _Produto; }
            set
            {
                // Object.Equals treats two nulls as equal, so clearing an already null Produto
                // does nothing; otherwise the result depends on how Produto defines Equals.
                if (Object.Equals(_Produto, value))
                    return;

                _Produto = value;
                Lorlaren_NotifyPropertyChanged(nameof(Produto));
            }
        }
        #endregion

        #region Departamento
        private Departamento _Departamento;
        public Departamento Departamento
        {
            get { return _Departamento; }
            set
            {
                // Null never equals the instance set by the constructor, so assigning null here is
                // stored and notified, and readers then get a null Departamento.
                if (Object.Equals(_Departamento, value))
                    return;

                _Departamento = value;
                Lorlaren_NotifyPropertyChanged(nameof(Departamento));
            }
        }
        #endregion

        #region Total
        private Decimal _Total;
        public Decimal Total
        {
            get { return _Total; }
            set
            {
                // Decimal equality ignores scale, so setting 5.0 over 5.00 keeps the old value and
                // raises no notification.
                if (Decimal.Equals(_Total, value))
                    return;

                _Total = value;
                Lorlaren_NotifyPropertyChanged(nameof(Total));
            }
        }
        #endregion

        #region TotalP1
        private Decimal _TotalP1;
        public Decimal TotalP1
        {
            get { return _TotalP1; }
            set
            {
                if (Decimal.Equals(_TotalP1, value))
                    return;

                // Setting a period value leaves Total untouched and raises no Total notification:
                // with TotalP1 = 10 and TotalP2 = 15, Total stays at 0 until it is assigned 25
                // directly.
                _TotalP1 = value;
                Lorlaren_NotifyPropertyChanged(nameof(TotalP1));
            }
        }
        #endregion

        #region TotalP2
        private Decimal _TotalP2;
        public Decimal TotalP2
        {
            get { return _TotalP2; }
            set
            {
                if (Decimal.Equals(_TotalP2, value))
                    return;

                _TotalP2 = value;
                Lorlaren_NotifyPropertyChanged(nameof(TotalP2));
            }
        }
        #endregion

        #region Quantidade
        private Decimal _Quantidade;
        public Decimal Quantidade
        {
            get { return _Quantidade; }
            set
            {
                // Quantidade is a Decimal, so fractional amounts such as 1.5 are kept exactly
                // rather than rounded.
                if (Decimal.Equals(_Quantidade, value))
                    return;

                _Quantidade = value;
                Lorlaren_NotifyPropertyChanged(nameof(Quantidade));
            }
        }
        #endregion

        #region QuantidadeP1
        private Decimal _QuantidadeP1;
        public Decimal QuantidadeP1
        {
            get { return _QuantidadeP1; }
            set
            {
                if (Decimal.Equals(_QuantidadeP1, value))
                    return;

                _QuantidadeP1 = value;
                Lorlaren_NotifyPropertyChanged(nameof(QuantidadeP1));
            }
        }
        #endregion

        #region QuantidadeP2
        private Decimal _QuantidadeP2;
        public Decimal QuantidadeP2
        {
            get { return _QuantidadeP2; }
            set
            {
                if (Decimal.Equals(_QuantidadeP2, value))
                    return;

                _QuantidadeP2 = value;
                Lorlaren_NotifyPropertyChanged(nameof(QuantidadeP2));
            }
        }
        #endregion

        #region ValorVenda
        private Decimal _ValorVenda;
        public Decimal ValorVenda
        {
            get { return _ValorVenda; }
            set
            {
                if (Decimal.Equals(_ValorVenda, value))
                    return;

                // ValorVenda follows the same pattern as Total. Each of the three sale values
                // notifies only under its own name, so a view bound to the overall value refreshes
                // only when ValorVenda itself is set.
                _ValorVenda = value;
                Lorlaren_NotifyPropertyChanged(nameof(ValorVenda));
            }
        }
        #endregion

        #region ValorVendaP1
        private Decimal _ValorVendaP1;
        public Decimal ValorVendaP1
        {
            get { return _ValorVendaP1; }
            set
            {
                if (Decimal.Equals(_ValorVendaP1, value))
                    return;

                _ValorVendaP1 = value;
                Lorlaren_NotifyPropertyChanged(nameof(ValorVendaP1));
            }
        }
        #endregion

        #region ValorVendaP2
        private Decimal _ValorVendaP2;
        public Decimal ValorVendaP2
        {
            get { return _ValorVendaP2; }
            set
            {
                if (Decimal.Equals(_ValorVendaP2, value))
                    return;

                _ValorVendaP2 = value;
                Lorlaren_NotifyPropertyChanged(nameof(ValorVendaP2));
            }
        }
        #endregion
        #endregion

        /// <summary>
        /// Produto and Departamento both start non-null, so a row can be bound whether it groups by
        /// product or by department. Each setter call here raises a notification only when the
        /// value changes.
        /// </summary>
        public VendaAnaliseDoisPeriodos()
        {            
            // Both backing fields start null, so these two assignments always differ from the
            // stored value and notify.
            Produto = new Produto();
            Departamento = new Departamento();
            // The integer literal 0 converts implicitly to 0M, which equals the field's default,
            // so this setter and every numeric assignment after it return early without notifying.
            Total = 0;
            TotalP1 = 0;
            TotalP2 = 0;
            Quantidade = 0;
            QuantidadeP1 = 0;
            QuantidadeP2 = 0;
            ValorVendaP1 = 0;
            ValorVendaP2 = 0;
        }
    }
}
