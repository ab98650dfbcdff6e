/*
 * Holds a color formula: a base Produto, a color code and a list of SherwinWilliamsFormulaCorante
 * entries. Each setter skips equal values and otherwise calls Lorlaren_NotifyPropertyChanged.
 */
using System;
using System.Collections.Generic;

namespace Lorlaren.Core.Model
{
    public sealed class SherwinWilliamsFormula : ModelBase
    {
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
        /// Base | Produto
        /// </summary>
        public Produto Base
        {
            get => _base;
            set
            {
                if (Equals(_base, value))
                    return;
                _base = value;

                Lorlaren_NotifyPropertyChanged(nameof(Base));
            }
        }

        /// <summary>
        /// (TAM: 10) Código da Cor | NomeCor
        /// </summary>
        public string CodCor
        {
            get => _codCor;
            set
            {
                if (string.Equals(_codCor, value, StringComparison.Ordinal))
                    return;
                _codCor = value;

                Lorlaren_NotifyPropertyChanged(nameof(CodCor));
            }
        }

        /// <summary>
        /// Listagem de Corantes
        /// </summary>
        public List<SherwinWilliamsFormulaCorante> Corantes
        {
            get => _corantes;
            set
            {
                // List<T> does not override Equals, so this is reference equality. Adding or
                // removing entries in the current list raises no notification; only assigning a
                // different list does.
                if (Equals(_corantes, value))
                    return;
                _corantes = value;

                Lorlaren_NotifyPropertyChanged(nameof(Corantes));
            }
        }

        #region Initializers

        /// <summary>
        /// Starts with a new Produto and an empty list, so Base and Corantes are not null on a
        /// fresh instance and entries can be added at once.
        /// </summary>
        public SherwinWilliamsFormula()
        {
            Id = 0;
            Base = new Produto();
            CodCor = string.Empty;
            Corantes = new List<SherwinWilliamsFormulaCorante>();
        }

        #endregion

        #region Fields

        private long _id;
        private Produto _base;
        private string _codCor;
        private List<SherwinWilliamsFormulaCorante> _corantes;

        #endregion
    }
}
