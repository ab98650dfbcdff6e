/*
 * Holds a product group's id, name and list of subgroups. Each setter raises
 * Lorlaren_NotifyPropertyChanged only when the new value differs from the stored one.
 */
using System.Collections.Generic;

namespace Lorlaren.Core.Model
{
    /// <summary>
    /// Models a group product.
    /// </summary>
    public sealed class GrupoProduto : ModelBase
    {
        private int _Id;
        /// <summary>
        /// Id of group product.
        /// </summary>
        public int Id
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

        private string _Nome;
        /// <summary>
        /// Group product name
        /// </summary>
        public string Nome
        {
            get => _Nome;
            set
            {
                // With an ordinal comparison, a name that differs only in letter case still counts
                // as a change and raises a notification.
                if (string.Equals(_Nome, value, System.StringComparison.Ordinal))
                    return;

                _Nome = value;
                Lorlaren_NotifyPropertyChanged(nameof(Nome));
            }
        }

        private List<SubGrupoProduto> _SubGrupos;
        /// <summary>
        /// Subgroups of the product group.
        /// </summary>
        public List<SubGrupoProduto> SubGrupos
        {
            get => _SubGrupos;
            set
            {
                // Equals on a List compares references. Adding or removing items in the current
                // list raises nothing; only assigning a different list instance notifies.
                if (Equals(_SubGrupos, value))
                    return;

                _SubGrupos = value;
                Lorlaren_NotifyPropertyChanged(nameof(SubGrupos));
            }
        }

        /// <summary>
        /// Sets values for properties.
        /// </summary>
        public GrupoProduto()
        {
            Id = 0;
            Nome = string.Empty;
            // SubGrupos starts as an empty list rather than null, so callers can add subgroups
            // right away.
            SubGrupos = new List<SubGrupoProduto>();
        }
    }
}
