/*
 * Holds an id, a name and a number as properties. Each setter compares the incoming value with the
 * stored one, ordinally for strings, and only on a difference stores it and calls
 * Lorlaren_NotifyPropertyChanged with the property's name. The constructor and Clonar both write
 * through these setters, so they follow the same rule.
 */
namespace Lorlaren.Core.Model
{
    using System;

    public sealed class Telefone : ModelBase
    {
        private long id;
        public long Id
        {
            get
            {
                return this.id;
            }

            set
            {
                if (this.id == value)
                    return;
                this.id = value;
                this.Lorlaren_NotifyPropertyChanged(nameof(Id));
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

        private string numero;
        public string Numero
        {
            get
            {
                return this.numero;
            }

            set
            {
                if (string.Equals(this.numero, value, StringComparison.Ordinal))
                    return;
                this.numero = value;
                this.Lorlaren_NotifyPropertyChanged(nameof(Numero));
            }
        }

        /// <summary>
        /// Id = 0L matches the field default and returns early, while Nome and Numero go from null
        /// to string.Empty and so do reach the notification call.
        /// </summary>
        public Telefone()
        {
            this.Id = 0L;
            this.Nome = string.Empty;
            this.Numero = string.Empty;
        }

        /// <summary>
        /// Overwrites this instance with the values from telefone and returns this, not a new
        /// object, so calls can be chained. telefone must not be null. Only the fields that differ
        /// reach aym.
        /// </summary>
        public Telefone Clonar(Telefone telefone)
        {
            // Passing this instance itself as telefone makes every assignment return early.
            this.Id = telefone.Id;
            this.Nome = telefone.Nome;
            this.Numero = telefone.Numero;
            return this;
        }
    }
}
