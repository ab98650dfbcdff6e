/*
 * Models the analysis of one sale as a bindable object holding an Id, its Venda, three decimal
 * figures and a list of VendaAnaliseItem rows. Every setter compares the incoming value with its
 * backing field, and only when they differ does it store the value and then call the inherited
 * Lorlaren_NotifyPropertyChanged with the property's name. Because the field is written first,
 * listeners read the new value when they are notified. The constructor goes through these same
 * setters.
 */
using System;
using System.Collections.Generic;

namespace Lorlaren.Core.Model
{
    /// <summary>
    /// An analysis of one sale. The provisional value, the average margin and the gross margin are
    /// stored as given. Nothing here computes them from Venda or Itens.
    /// </summary>
    public sealed class VendaAnalise : ModelBase
    {
        #region Propriedades

        #region Id
        private Int64 _Id;
        public Int64 Id
        {
            get { return _Id; }
            set
            {
                // Assigning the current Id again returns here, so a repeated value raises no
                // change notification.
                if (_Id == value)
                    return;

                _Id = value;
                Lorlaren_NotifyPropertyChanged(nameof(Id));
            }
        }
        #endregion

        #region Venda
        private Venda _Venda;
        public Venda Venda
        {
            get { return _Venda; }
            set
            {
                // The static Object.Equals copes with null on either side and otherwise defers to
                // Venda's own Equals, so a different Venda instance that compares equal under it
                // leaves the stored reference in place.
                if (Object.Equals(_Venda, value))
                    return;

                _Venda = value;
                Lorlaren_NotifyPropertyChanged(nameof(Venda));
            }
        }
        #endregion

        #region ValorVendaProvisorio
        private Decimal _ValorVendaProvisorio;
        public Decimal ValorVendaProvisorio
        {
            get { return _ValorVendaProvisorio; }
            set
            {
                if (Decimal.Equals(_ValorVendaProvisorio, value))
                    return;

                _ValorVendaProvisorio = value;
                Lorlaren_NotifyPropertyChanged(nameof(ValorVendaProvisorio));
            }
        }
        #endregion

        #region MediaMargemProvisoria
        private Decimal _MediaMargemProvisoria;
        public Decimal MediaMargemProvisoria
        {
            get { return _MediaMargemProvisoria; }
            set
            {
                if (Decimal.Equals(_MediaMargemProvisoria, value))
                    return;

                _MediaMargemProvisoria = value;
                Lorlaren_NotifyPropertyChanged(nameof(MediaMargemProvisoria));
            }
        }
        #endregion

        #region MargemLucroBruto
        private Decimal _MargemLucroBruto;
        public Decimal MargemLucroBruto
        {
            get { return _MargemLucroBruto; }
            set
            {
                if (Decimal.Equals(_MargemLucroBruto, value))
                    return;

                _MargemLucroBruto = value;
                Lorlaren_NotifyPropertyChanged(nameof(MargemLucroBruto));
            }
        }
        #endregion

        #region Itens
        private List<VendaAnaliseItem> _Itens;
        public List<VendaAnaliseItem> Itens
        {
            get { return _Itens; }
            set
            {
                // List does not override Equals, so this is a reference check. A new list with the
                // same items still replaces the old one and notifies, while Add or Remove on the
                // current list raises no Itens notification.
                if (Object.Equals(_Itens, value))
                    return;

                _Itens = value;
                Lorlaren_NotifyPropertyChanged(nameof(Itens));
            }
        }
        #endregion

        #endregion

        /// <summary>
        /// Venda and Itens start non-null so readers can use them without checks. The three figures
        /// start at zero until they are filled in.
        /// </summary>
        public VendaAnalise()
        {
            // Zero matches the field's default, so this assignment and the three 0M assignments
            // below return early without notifying. Only Venda and Itens reach the notification
            // call, because their fields start null.
            Id = 0;
            Venda = new Venda();
            ValorVendaProvisorio = 0M;
            MediaMargemProvisoria = 0M;
            MargemLucroBruto = 0M;
            Itens = new List<VendaAnaliseItem>();
        }
    }
}
