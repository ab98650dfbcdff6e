/*
 * Models an order record whose setters skip values equal to the current one and otherwise call
 * ModelBase's Lorlaren_NotifyPropertyChanged with the changed name. Each monetary total
 * (TotalBruto, Desconto, Adicionais, Frete, IcmsSt, Ipi, Total) is a pair: a private backing
 * property holds a manual override, and the public getter returns that override when it is
 * positive or else sums the matching field over Itens. Replacing Itens re-announces every total,
 * since all of them can derive from it. The constructor fills every field, including an empty
 * Itens list, so the totals can be read at once.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Lorlaren.Core.Model
{
    public sealed class CompraPedido : ModelBase
    {
        #region Properties

        private int _IdEmpresa;
        public int IdEmpresa
        {
            get => _IdEmpresa;
            set
            {
                // Plain int comparison; assigning the current value raises no notification, the
                // same early-return rule every setter here follows.
                if (_IdEmpresa == value)
                    return;

                _IdEmpresa = value;
                Lorlaren_NotifyPropertyChanged(nameof(IdEmpresa));
            }
        }

        private long _Id;
        public long Id
        {
            get => _Id;
            set
            {
                if (_Id == value)
                    return;

                _Id = value;
                Lorlaren_NotifyPropertyChanged(nameof(Id));
            }
        }

        private Pessoa _Fornecedor;
        public Pessoa Fornecedor
        {
            get => _Fornecedor;
            set
            {
                // Static object.Equals treats two null values as equal; for two distinct Pessoa
                // instances it defers to whatever Equals Pessoa defines.
                if (Equals(_Fornecedor, value))
                    return;

                _Fornecedor = value;
                Lorlaren_NotifyPropertyChanged(nameof(Fornecedor));
            }
        }

        private DateTimeOffset _DataHora;
        public DateTimeOffset DataHora
        {
            get => _DataHora;
            set
            {
                if (_DataHora == value)
                    return;

                _DataHora = value;
                Lorlaren_NotifyPropertyChanged(nameof(DataHora));
            }
        }

        private DateTime? _Previsao;
        public DateTime? Previsao
        {
            get => _Previsao;
            set
            {
                // Lifted nullable comparison: null equals null, while null against any date counts
                // as a change.
                if (_Previsao == value)
                    return;

                _Previsao = value;
                Lorlaren_NotifyPropertyChanged(nameof(Previsao));
            }
        }

        private CompraPedidoStatus _Status;
        public CompraPedidoStatus Status
        {
            get => _Status;
            set
            {
                if (_Status == value)
                    return;

                _Status = value;
                Lorlaren_NotifyPropertyChanged(nameof(Status));
            }
        }

        private string _Observacao;
        public string Observacao
        {
            get => _Observacao;
            set
            {
                // Ordinal, case-sensitive comparison, so a change of letter case alone still
                // notifies; null and empty string are different values.
                if (string.Equals(_Observacao, value, StringComparison.Ordinal))
                    return;

                _Observacao = value;
                Lorlaren_NotifyPropertyChanged(nameof(Observacao));
            }
        }

        private List<CompraPedidoItem> _Itens;
        public List<CompraPedidoItem> Itens
        {
            get => _Itens;
            set
            {
                // List<T> does not override Equals, so this compares references: only assigning a
                // different list object gets past it, and adding or removing items in the current
                // list runs none of these notifications.
                if (Equals(_Itens, value))
                    return;

                _Itens = value;

                // Every aggregate is announced before Itens itself, because each total getter may
                // fall back to a sum over the new list.
                Lorlaren_NotifyPropertyChanged(nameof(TotalBruto));
                Lorlaren_NotifyPropertyChanged(nameof(Desconto));
                Lorlaren_NotifyPropertyChanged(nameof(Adicionais));
                Lorlaren_NotifyPropertyChanged(nameof(Frete));
                Lorlaren_NotifyPropertyChanged(nameof(IcmsSt));
                Lorlaren_NotifyPropertyChanged(nameof(Ipi));
                Lorlaren_NotifyPropertyChanged(nameof(Total));

                Lorlaren_NotifyPropertyChanged(nameof(Itens));
            }
        }

        private List<CompraPedidoFatura> _Faturas;
        public List<CompraPedidoFatura> Faturas
        {
            get => _Faturas;
            set
            {
                if (Equals(_Faturas, value))
                    return;

                _Faturas = value;
                Lorlaren_NotifyPropertyChanged(nameof(Faturas));
            }
        }

        /// <summary>
        /// Backing store for the manual override of TotalBruto; the default 0 means no override.
        /// </summary>
        private decimal __TotalBruto;
        /// <summary>
        /// Notifies both the public total and its own name, so listeners on either one see an
        /// override change.
        /// </summary>
        private decimal _TotalBruto
        {
            get => __TotalBruto;
            set
            {
                if (decimal.Equals(__TotalBruto, value))
                    return;

                __TotalBruto = value;
                Lorlaren_NotifyPropertyChanged(nameof(TotalBruto));
                Lorlaren_NotifyPropertyChanged(nameof(_TotalBruto));
            }
        }

        public decimal TotalBruto
        {
            // Override wins only when positive: with items 2 x 10 and 1 x 5 in TotalUnitario, an
            // override of 0 gives 25, an override of 30 gives 30, and a stored negative value is
            // ignored so 25 is returned. Only Quantidade times TotalUnitario is summed, leaving
            // item discounts and charges out.
            get => _TotalBruto > 0 ? _TotalBruto : Itens.Sum(i => i.Quantidade * i.TotalUnitario);
            set
            {
                // Compares against the effective value, not the stored override: with no override
                // and items summing to 25, assigning 25 stores nothing and keeps following the
                // items, while assigning 0 over an override of 30 clears it so the getter falls
                // back to the sum.
                if (decimal.Equals(TotalBruto, value))
                    return;

                _TotalBruto = value;
                // Fires even when the private setter found nothing to store, for example assigning
                // 0 while the sum is 25 and no override exists.
                Lorlaren_NotifyPropertyChanged(nameof(TotalBruto));
            }
        }

        private decimal __Desconto;
        private decimal _Desconto
        {
            get => __Desconto;
            set
            {
                if (decimal.Equals(__Desconto, value))
                    return;

                __Desconto = value;
                Lorlaren_NotifyPropertyChanged(nameof(Desconto));
                Lorlaren_NotifyPropertyChanged(nameof(_Desconto));
            }
        }

        public decimal Desconto
        {
            // Same override-or-sum rule as TotalBruto, summing each item's Desconto.
            get => _Desconto > 0 ? _Desconto : Itens.Sum(i => i.Desconto);
            set
            {
                if (decimal.Equals(Desconto, value))
                    return;

                _Desconto = value;
                Lorlaren_NotifyPropertyChanged(nameof(Desconto));
            }
        }

        private decimal __Adicionais;
        private decimal _Adicionais
        {
            get => __Adicionais;
            set
            {
                if (decimal.Equals(__Adicionais, value))
                    return;

                __Adicionais = value;
                Lorlaren_NotifyPropertyChanged(nameof(Adicionais));
                Lorlaren_NotifyPropertyChanged(nameof(_Adicionais));
            }
        }

        public decimal Adicionais
        {
            // Same rule again over each item's Adicionais; Frete, IcmsSt and Ipi below repeat it
            // with their own item fields.
            get => _Adicionais > 0 ? _Adicionais : Itens.Sum(i => i.Adicionais);
            set
            {
                if (decimal.Equals(Adicionais, value))
                    return;

                _Adicionais = value;
                Lorlaren_NotifyPropertyChanged(nameof(Adicionais));
            }
        }

        private decimal __Frete;
        private decimal _Frete
        {
            get => __Frete;
            set
            {
                if (decimal.Equals(__Frete, value))
                    return;

                __Frete = value;
                Lorlaren_NotifyPropertyChanged(nameof(Frete));
                Lorlaren_NotifyPropertyChanged(nameof(_Frete));
            }
        }

        public decimal Frete
        {
            get => _Frete > 0 ? _Frete : Itens.Sum(i => i.Frete);
            set
            {
                if (decimal.Equals(Frete, value))
                    return;

                _Frete = value;
                Lorlaren_NotifyPropertyChanged(nameof(Frete));
            }
        }

        private decimal __IcmsSt;
        private decimal _IcmsSt
        {
            get => __IcmsSt;
            set
            {
                if (decimal.Equals(__IcmsSt, value))
                    return;

                __IcmsSt = value;
                Lorlaren_NotifyPropertyChanged(nameof(IcmsSt));
                Lorlaren_NotifyPropertyChanged(nameof(_IcmsSt));
            }
        }

        public decimal IcmsSt
        {
            get => _IcmsSt > 0 ? _IcmsSt : Itens.Sum(i => i.IcmsSt);
            set
            {
                if (decimal.Equals(IcmsSt, value))
                    return;

                _IcmsSt = value;
                Lorlaren_NotifyPropertyChanged(nameof(IcmsSt));
            }
        }

        private decimal __Ipi;
        private decimal _Ipi
        {
            get => __Ipi;
            set
            {
                if (decimal.Equals(__Ipi, value))
                    return;

                __Ipi = value;
                Lorlaren_NotifyPropertyChanged(nameof(Ipi));
                Lorlaren_NotifyPropertyChanged(nameof(_Ipi));
            }
        }

        public decimal Ipi
        {
            get => _Ipi > 0 ? _Ipi : Itens.Sum(i => i.Ipi);
            set
            {
                if (decimal.Equals(Ipi, value))
                    return;

                _Ipi = value;
                Lorlaren_NotifyPropertyChanged(nameof(Ipi));
            }
        }

        private decimal __Total;
        private decimal _Total
        {
            get => __Total;
            set
            {
                if (decimal.Equals(__Total, value))
                    return;

                __Total = value;
                Lorlaren_NotifyPropertyChanged(nameof(Total));
                Lorlaren_NotifyPropertyChanged(nameof(_Total));
            }
        }

        public decimal Total
        {
            // Sums each item's Total, which already subtracts item discount and adds item charges,
            // so with no override it ignores the order-level overrides above: overriding Desconto
            // here does not change Total.
            get => _Total > 0 ? _Total : Itens.Sum(i => i.Total);
            set
            {
                if (decimal.Equals(Total, value))
                    return;

                _Total = value;
                Lorlaren_NotifyPropertyChanged(nameof(Total));
            }
        }

        #endregion

        /// <summary>
        /// Every assignment goes through its setter and notifies. Itens has to be set before any
        /// total is read, because those getters enumerate it.
        /// </summary>
        public CompraPedido()
        {
            IdEmpresa = 0;
            Id = 0;
            Fornecedor = default;
            // DateTime.Now converts implicitly to DateTimeOffset using the local time zone's
            // offset.
            DataHora = DateTime.Now;
            Previsao = default;
            Status = CompraPedidoStatus.Pendente;
            Observacao = string.Empty;
            // An empty list makes each total read as 0 until an override is stored or a list with
            // items is assigned.
            Itens = new List<CompraPedidoItem>();
            Faturas = new List<CompraPedidoFatura>();
        }
    }
}
