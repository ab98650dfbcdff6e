using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Tools;

namespace Lorlaren.Business
{
    /// <summary>
    /// Declares no members; nothing here runs.
    /// </summary>
    public static class InventarioBll
    {
    }
}
