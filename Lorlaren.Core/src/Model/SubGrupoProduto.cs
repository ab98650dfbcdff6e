/*
 * Holds a product subgroup with its Id, its name and the id of its group. Setters skip equal
 * values and otherwise call Lorlaren_NotifyPropertyChanged.
 */
using System;

namespace Lorlaren.Core.Model
{
    public sealed class SubGrupoProduto : ModelBase
    {
        /// <summary>
        /// (PK) ID do Subgrupo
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
        /// ID do Grupo
        /// </summary>
        public int IdGrupo
        {
            get => _idGrupo;
            set
            {
                // The group is kept as an int id rather than a group object, and nothing here
                // checks that a group with this id exists.
                if (_idGrupo == value)
                    return;
                _idGrupo = value;

                Lorlaren_NotifyPropertyChanged(nameof(IdGrupo));
            }
        }

        /// <summary>
        /// (TAM: 100) Nome do Subgrupo
        /// </summary>
        public string Nome
        {
            get => _nome;
            set
            {
                // The comparison is ordinal, so changing only letter case still counts as a change
                // and notifies.
                if (string.Equals(_nome, value, StringComparison.Ordinal))
                    return;
                _nome = value;

                Lorlaren_NotifyPropertyChanged(nameof(Nome));
            }
        }

        #region Initializers

        /// <summary>
        /// Id and IdGrupo match their field defaults and raise nothing; Nome goes from null to
        /// empty and notifies.
        /// </summary>
        public SubGrupoProduto()
        {
            Id = 0;
            IdGrupo = 0;
            Nome = string.Empty;
        }

        #endregion

        #region Fields

        private int _id;
        private int _idGrupo;
        private string _nome;

        #endregion
    }
}
