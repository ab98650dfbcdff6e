// Namespaces that files of the first commit name in their usings but that hold none of the types
// those files use.
namespace BancosIntegracao.API.Bancoob { }
namespace BancosIntegracao.API.Core { }
namespace BancosIntegracao.API.Core.Enums { }
namespace Lorlaren.Core.Excecao { }
namespace Lorlaren.Boleto.BancosApi.Response.Itau { }
