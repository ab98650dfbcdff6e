using System.ComponentModel;

namespace Lorlaren.Core.Dal
{
    /// <summary>
    /// There is only one member. Because it is 0, it is also the default value of an unset field.
    /// </summary>
    public enum ModeloDatabase
    {
        /// <summary>
        /// Banco de dados PostgreSQL via ADO.NET
        /// </summary>
        [Description("PostgreSQL")]
        AdoPostgreSQL = 0
    }
}
