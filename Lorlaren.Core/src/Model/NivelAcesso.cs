/*
 * Describes an access level by module, by whether it concerns a report, and by a description; a
 * new instance has id 0, the Administrativo module, no report flag and an empty description.
 */
using System;
using Lorlaren.Tools;
using PropertyChanged;

namespace Lorlaren.Core.Model
{
    [AddINotifyPropertyChangedInterface]
    public sealed class NivelAcesso : ModelBase
    {
        #region Constructors

        public NivelAcesso()
        {
            Id = 0;
            Modulo = Modulo.Administrativo;
            IsRelatorio = false;
            Descricao = String.Empty;
        }

        #endregion Constructors

        #region Properties

        public long Id { get; set; }
        public Modulo Modulo { get; set; }
        public bool IsRelatorio { get; set; }
        public string Descricao { get; set; }

        #endregion Properties
    }
}
