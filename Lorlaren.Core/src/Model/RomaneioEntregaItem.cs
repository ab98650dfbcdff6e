/*
 * Holds one item of a RomaneioEntrega: the sale item delivered, its quantity and note, the owning
 * romaneio and an Empresa. Each setter skips a value equal to the current one; otherwise it stores
 * the value and calls Lorlaren_NotifyPropertyChanged with the property name. Quantity can also be
 * entered through QuantidadeProxy, which rounds up to the product's MultiploVenda before storing
 * it in Quantidade. EmbalagemProxy derives a package count from the same two values, so the
 * Quantidade and VendaItem setters also announce the proxies and views bound to them refresh.
 */
using System;

namespace Lorlaren.Core.Model
{
    public sealed class RomaneioEntregaItem : ModelBase
    {
        #region Initializers

        public RomaneioEntregaItem()
        {
            Id = 0;
            Romaneio = null;
            VendaItem = null;
            Quantidade = 0.0m;
            Observacao = string.Empty;
            EmpresaNota = null;
        }

        /// <summary>
        /// Copies another item's fields. Romaneio and VendaItem are reference assignments, so both
        /// items share those objects. EmpresaNota is not assigned here, so the new item's
        /// EmpresaNota is null.
        /// </summary>
        public RomaneioEntregaItem(RomaneioEntregaItem item)
        {
            Id = item.Id;
            Romaneio = item.Romaneio;
            VendaItem = item.VendaItem;
            Quantidade = item.Quantidade;
            Observacao = item.Observacao;
        }

        #endregion

        /// <summary>
        /// (PK) ID do Item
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
        /// ID do Romaneio
        /// </summary>
        public RomaneioEntrega Romaneio
        {
            get => _romaneio;
            set
            {
                if (Equals(_romaneio, value))
                    return;
                _romaneio = value;

                Lorlaren_NotifyPropertyChanged(nameof(Romaneio));
            }
        }

        /// <summary>
        /// Item
        /// </summary>
        public VendaItem VendaItem
        {
            get => _vendaItem;
            set
            {
                if (Equals(_vendaItem, value))
                    return;
                _vendaItem = value;

                // EmbalagemProxy is computed from VendaItem's product, so a new VendaItem changes
                // it even though EmbalagemProxy has no setter.
                Lorlaren_NotifyPropertyChanged(nameof(EmbalagemProxy));
                Lorlaren_NotifyPropertyChanged(nameof(VendaItem));
            }
        }

        /// <summary>
        /// Qtd do Item
        /// </summary>
        public decimal Quantidade
        {
            get => _quantidade;
            set
            {
                if (decimal.Equals(_quantidade, value))
                    return;
                _quantidade = value;

                // Both proxies read Quantidade, so each is announced whether the change came
                // through QuantidadeProxy or a direct set. EmbalagemProxy is Quantidade divided by
                // MultiploVenda (18 / 6 = 3 packages), or 0 when MultiploVenda is not positive.
                Lorlaren_NotifyPropertyChanged(nameof(QuantidadeProxy));
                Lorlaren_NotifyPropertyChanged(nameof(EmbalagemProxy));
                Lorlaren_NotifyPropertyChanged(nameof(Quantidade));
            }
        }

        /// <summary>
        /// (TAM: 500) Observação do Item
        /// </summary>
        public string Observacao
        {
            get => _observacao;
            set
            {
                if (string.Equals(_observacao, value, StringComparison.Ordinal))
                    return;
                _observacao = value;

                Lorlaren_NotifyPropertyChanged(nameof(Observacao));
            }
        }

        /// <summary>
        /// Empresa da Venda CF
        /// </summary>
        public Empresa EmpresaNota
        {
            get => _empresaNota;
            set
            {
                if (Equals(_empresaNota, value))
                    return;
                _empresaNota = value;

                Lorlaren_NotifyPropertyChanged(nameof(EmpresaNota));
            }
        }

        /// <summary>
        /// Venda.QtdProxy
        /// </summary>
        public decimal QuantidadeProxy
        {
            get => Quantidade;
            set
            {
                if (decimal.Equals(QuantidadeProxy, value))
                    return;

                // Needs VendaItem and its Produto set and MultiploVenda nonzero, because decimal %
                // 0 throws. A value that is not a multiple rounds up to the next one: with
                // MultiploVenda 6, 13 gives (long)(13/6) = 2, plus 1 = 3, times 6 = 18. A value of
                // 12 is stored as it is.
                if (value % VendaItem.Produto.MultiploVenda != 0)
                    Quantidade = ((long)(value / VendaItem.Produto.MultiploVenda) + 1) * VendaItem.Produto.MultiploVenda;
                else
                    Quantidade = value;

                // Raised even when rounding left Quantidade unchanged (stored 18, user enters 13).
                // In that case the Quantidade setter returns early, and this notification makes a
                // bound view reload 18 instead of keeping the typed 13.
                Lorlaren_NotifyPropertyChanged(nameof(QuantidadeProxy));
            }
        }

        /// <summary>
        /// Venda.QtdEmbalagemProxy
        /// </summary>
        public decimal EmbalagemProxy => VendaItem.Produto.MultiploVenda > 0 ?
                                Quantidade / VendaItem.Produto.MultiploVenda : 0.0m;

        #region Fields

        private long _id;
        private RomaneioEntrega _romaneio;
        private VendaItem _vendaItem;
        private decimal _quantidade;
        private string _observacao;
        private Empresa _empresaNota;

        #endregion
    }
}
