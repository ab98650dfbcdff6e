// Namespaces that files of the first commit name in their usings but that hold none of the types
// those files use.
namespace Lorlaren.Core.DataBase { }
namespace Lorlaren.Core.Model.Base { }
namespace Lorlaren.Core.Resources { }
namespace Lorlaren.Core.Dal.ConnectionSource { }
namespace Lorlaren.Core.Exceptions { }
namespace Lorlaren.Core.Interfaces { }
namespace Lorlaren.Core.Dal.Ado.Interfaces { }
namespace Lorlaren.Core.Contracts { }
namespace Lorlaren.Core.Model.Helpers { }
namespace Lorlaren.Core.Common.Extra { }
namespace Lorlaren.Tools.Extension { }
namespace Lorlaren.Extensions { }
