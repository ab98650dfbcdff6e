/*
 * Holds a similarity entry with an int Id and a Nome. Both setters skip equal values and otherwise
 * call Lorlaren_NotifyPropertyChanged.
 */
using System;

namespace Lorlaren.Core.Model
{
    public sealed class Similaridade : ModelBase
    {
        /// <summary>
        /// (PK) ID da Similaridade
        /// </summary>
        public int Id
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
        /// (TAM: 50) Nome da Similaridade
        /// </summary>
        public string Nome
        {
            get => _nome;
            set
            {
                if (string.Equals(_nome, value, StringComparison.Ordinal))
                    return;
                _nome = value;

                Lorlaren_NotifyPropertyChanged(nameof(Nome));
            }
        }

        #region Initializers

        /// <summary>
        /// Id stays 0 and raises nothing. Nome goes from null to empty, so a fresh instance never
        /// has a null name.
        /// </summary>
        public Similaridade()
        {
            Id = 0;
            Nome = string.Empty;
        }

        #endregion

        #region Fields

        private int _id;
        private string _nome;

        #endregion
    }
}
