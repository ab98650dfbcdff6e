// Stand-in for the NF-e library: namespaces that the program's files name in their usings but that hold
// none of the types those files use. A namespace exists in an assembly only through a type, hence the
// empty marker in each.
namespace NFe.Classes.Informacoes.Transporte.Rodo { internal static class Marcador { } }
namespace NFe.Classes.Informacoes.InformacoesSuplementares { internal static class Marcador { } }
namespace NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.ICMS { internal static class Marcador { } }
namespace NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.IPI { internal static class Marcador { } }
namespace NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.PIS { internal static class Marcador { } }
namespace NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.COFINS { internal static class Marcador { } }
namespace NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.ISSQN { internal static class Marcador { } }
