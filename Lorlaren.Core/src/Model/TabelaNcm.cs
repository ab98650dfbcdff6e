/*
 * Holds one row of a table identified by Uf, Numero and Ex, with a Descricao, four decimal values
 * (Nacional, Estadual, Municipal, Importacao) and a Chave string, as a bindable model. Every
 * setter follows the same pattern. It returns early when the new value equals the stored one.
 * Otherwise it stores the value and calls Lorlaren_NotifyPropertyChanged from ModelBase with the
 * property's name. The constructor assigns its defaults through these same setters, so the
 * starting values go through the same equality checks.
 */
namespace Lorlaren.Core.Model
{
    using System;
    using Tools;

    public class TabelaNcm : ModelBase
    {
        private UnidadeFederativa uf;
        public UnidadeFederativa Uf
        {
            get
            {
                return this.uf;
            }

            set
            {
                // Enum comparison: assigning the current state again raises no notification, so
                // bindings are not refreshed for nothing.
                if (this.uf == value)
                    return;
                this.uf = value;
                this.Lorlaren_NotifyPropertyChanged(nameof(Uf));
            }
        }

        private string numero;
        public string Numero
        {
            get
            {
                return this.numero;
            }

            set
            {
                // The ordinal comparison goes by exact characters: changing "a" to "A" counts as a
                // change and notifies, while assigning an equal string does not.
                if (string.Equals(this.numero, value, StringComparison.Ordinal))
                    return;
                this.numero = value;
                this.Lorlaren_NotifyPropertyChanged(nameof(Numero));
            }
        }

        private int ex;
        public int Ex
        {
            get
            {
                return this.ex;
            }

            set
            {
                if (this.ex == value)
                    return;
                this.ex = value;
                this.Lorlaren_NotifyPropertyChanged(nameof(Ex));
            }
        }

        private string descricao;
        public string Descricao
        {
            get
            {
                return this.descricao;
            }

            set
            {
                if (string.Equals(this.descricao, value, StringComparison.Ordinal))
                    return;
                this.descricao = value;
                this.Lorlaren_NotifyPropertyChanged(nameof(Descricao));
            }
        }

        private decimal nacional;
        public decimal Nacional
        {
            get
            {
                return this.nacional;
            }

            set
            {
                // Equals(object, object) boxes both decimals and compares them by numeric value.
                // So 1.0m and 1.00m count as equal, and setting one over the other raises nothing
                // and keeps the scale already stored.
                if (Equals(this.nacional, value))
                    return;
                this.nacional = value;
                this.Lorlaren_NotifyPropertyChanged(nameof(Nacional));
            }
        }

        private decimal estadual;
        public decimal Estadual
        {
            get
            {
                return this.estadual;
            }

            set
            {
                if (Equals(this.estadual, value))
                    return;
                this.estadual = value;
                this.Lorlaren_NotifyPropertyChanged(nameof(Estadual));
            }
        }

        private decimal municipal;
        public decimal Municipal
        {
            get
            {
                return this.municipal;
            }

            set
            {
                if (Equals(this.municipal, value))
                    return;
                this.municipal = value;
                this.Lorlaren_NotifyPropertyChanged(nameof(Municipal));
            }
        }

        private decimal importacao;
        public decimal Importacao
        {
            get
            {
                return this.importacao;
            }

            set
            {
                if (Equals(this.importacao, value))
                    return;
                this.importacao = value;
                this.Lorlaren_NotifyPropertyChanged(nameof(Importacao));
            }
        }

        private string chave;
        public string Chave
        {
            get
            {
                return this.chave;
            }

            set
            {
                if (string.Equals(this.chave, value, StringComparison.Ordinal))
                    return;
                this.chave = value;
                this.Lorlaren_NotifyPropertyChanged(nameof(Chave));
            }
        }

        public TabelaNcm()
        {
            // The defaults go through the setters. Numero, Descricao and Chave move from null to
            // empty and so raise notifications. Ex and the decimals already equal their field
            // default of zero, so they raise nothing.
            this.Uf = UnidadeFederativa.SP;
            this.Numero = string.Empty;
            this.Ex = 0;
            this.Descricao = string.Empty;
            this.Nacional = decimal.Zero;
            this.Estadual = decimal.Zero;
            this.Municipal = decimal.Zero;
            this.Importacao = decimal.Zero;
            this.Chave = string.Empty;
        }
    }
}
