using System.Collections.Generic;
using System.Threading.Tasks;
using Lorlaren.Core.Model;
using Xunit;

namespace Lorlaren.Atualizador.Tests
{
    public sealed partial class AtualizadorTests
    {
        /// <summary>
        /// The program keeps its .dll files beside the exe, outside the delete list: a package that
        /// carries one replaces it.
        /// </summary>
        [Fact]
        public async Task Atualizar_PacoteComArquivoQueJaEstaNaPasta_SubstituiOArquivo()
        {
            Escrever("Lorlaren.UI.Desktop.dll", "dll 185");
            var versao = Configuracao.Current.VersaoApp + 1;
            GravarVersao(versao.ToString());
            Publicar(versao, new Dictionary<string, string> { ["Lorlaren.UI.Desktop.dll"] = "dll nova" });

            var vm = await Atualizar();

            Assert.True(vm.Sucesso, vm.RespostaComando);
            Assert.Equal("dll nova", Ler("Lorlaren.UI.Desktop.dll"));
        }
    }
}
