/*
 * Fails if any RotinaDesktop value has no NivelAcessoBll.Niveis entry whose Id equals the value's
 * integer, and lists the names of the values that are missing.
 */
using Lorlaren.Business;
using Lorlaren.UI.Desktop.Shared;
using System;
using System.Linq;
using Xunit;

namespace Lorlaren.UI.Desktop.Tests
{
    public class RotinaDesktopTests
    {
        [Fact]
        public void Cada_rotina_do_menu_e_um_nivel_de_acesso_que_o_cadastro_de_usuarios_concede()
        {
            var niveis = NivelAcessoBll.Niveis.Select(n => n.Id).ToHashSet();
            var semNivel = Enum.GetValues<RotinaDesktop>().Where(r => !niveis.Contains((int)r)).Select(r => r.ToString()).ToList();

            Assert.Empty(semNivel);
        }
    }
}
