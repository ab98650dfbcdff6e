/*
 * Holds a Conta with a timestamp and two decimal balances; each setter stores a new value and
 * calls Lorlaren_NotifyPropertyChanged with its own name only when that value differs.
 */
using System;

namespace Lorlaren.Core.Model {
    public sealed class ContaFechamento : ModelBase{
        #region BackFields
        private Int64 iid;
        private Conta iconta;
        private DateTimeOffset idataHora;
        private Decimal isaldoA, isaldoB;
        #endregion
        #region Properties
        public Int64 Id {
            get => iid;
            set {
                if (iid == value) return;
                iid = value; Lorlaren_NotifyPropertyChanged(nameof(Id));
            }
        }
        public Conta Conta {
            get => iconta;
            set {
                // Object.Equals accepts null on either side and treats two nulls as equal, so
                // clearing an already-null Conta raises nothing.
                if (Object.Equals(iconta, value)) return;
                iconta = value; Lorlaren_NotifyPropertyChanged(nameof(Conta));
            }
        }
        public DateTimeOffset DataHora {
            get => idataHora;
            set {
                if (DateTimeOffset.Equals(idataHora, value)) return;
                idataHora = value; Lorlaren_NotifyPropertyChanged(nameof(DataHora));
            }
        }
        public Decimal SaldoA {
            get => isaldoA;
            set {
                // Decimal equality ignores scale, so setting 1.00 over 1.0 keeps the old value and
                // sends no notification.
                if (Decimal.Equals(isaldoA, value)) return;
                isaldoA = value; Lorlaren_NotifyPropertyChanged(nameof(SaldoA));
            }
        }
        public Decimal SaldoB {
            get => isaldoB;
            set {
                if (Decimal.Equals(isaldoB, value)) return;
                isaldoB = value; Lorlaren_NotifyPropertyChanged(nameof(SaldoB));
            }
        }
        #endregion
        #region Constructor
        public ContaFechamento() {
            // The backing fields already hold 0 and null, so only DataHora, converted from local
            // DateTime.Now, changes and notifies here.
            Id = 0; Conta = null; DataHora = DateTime.Now; SaldoA = SaldoB = 0;
        }
        #endregion
    }
}
