/*
 * Holds an integer id, two strings (Sigla and Nome) and a decimal, QuantidadeProxy, as properties.
 * Each setter returns early when the new value equals the stored one, comparing strings ordinally
 * and decimals by value, and otherwise stores it and calls Lorlaren_NotifyPropertyChanged with the
 * property's name. The constructor sets its initial values through those setters.
 */
namespace Lorlaren.Core.Model
{
    using System;

    public sealed class UnidadeMedida : ModelBase
    {
        private int id;
        public int Id
        {
            get
            {
                return this.id;
            }

            set
            {
                // Assigning the current Id again, including 0 on a new instance, does nothing.
                if (this.id == value)
                    return;
                this.id = value;
                this.Lorlaren_NotifyPropertyChanged(nameof(Id));
            }
        }

        private string sigla;
        public string Sigla
        {
            get
            {
                return this.sigla;
            }

            set
            {
                // Ordinal comparison: a change only in letter case, or between null and
                // string.Empty, counts as a change and is notified.
                if (string.Equals(this.sigla, value, StringComparison.Ordinal))
                    return;
                this.sigla = value;
                this.Lorlaren_NotifyPropertyChanged(nameof(Sigla));
            }
        }

        private string nome;
        public string Nome
        {
            get
            {
                return this.nome;
            }

            set
            {
                if (string.Equals(this.nome, value, StringComparison.Ordinal))
                    return;
                this.nome = value;
                this.Lorlaren_NotifyPropertyChanged(nameof(Nome));
            }
        }

        /// <summary>
        /// QuantidadeProxy is stored and returned as given; nothing in this class derives it from
        /// another member or writes it into one.
        /// </summary>
        private decimal quantidadeProxy;
        public decimal QuantidadeProxy
        {
            get
            {
                return this.quantidadeProxy;
            }

            set
            {
                // Equals on decimal ignores scale. With 2.0 stored, assigning 2.00 returns here,
                // and the stored value keeps its single decimal place.
                if (Equals(this.quantidadeProxy, value))
                    return;
                this.quantidadeProxy = value;
                this.Lorlaren_NotifyPropertyChanged(nameof(QuantidadeProxy));
            }
        }

        /// <summary>
        /// QuantidadeProxy is not assigned here and stays at decimal zero. Id = 0 equals the field
        /// default and returns early.
        /// </summary>
        public UnidadeMedida()
        {
            this.Id = 0;
            this.Sigla = string.Empty;
            this.Nome = string.Empty;
        }
    }
}
