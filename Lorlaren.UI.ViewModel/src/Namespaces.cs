// Namespaces that files of the first commit name in their usings but that hold none of the types
// those files use.
namespace Lorlaren.Tools.Auxiliar { }
namespace Lorlaren.Business.Extensions { }
namespace Lorlaren.Core.Extensions { }
namespace Lorlaren.Excel.Comparator { }
namespace Lorlaren.Core.Model.SearchEdit { }
namespace Lorlaren.Excel.Core { }
namespace Lorlaren.Core.Utils { }
namespace Lorlaren.Core.Resources { }
