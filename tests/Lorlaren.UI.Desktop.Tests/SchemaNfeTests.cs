using System;
using System.IO;
using Xunit;

namespace Lorlaren.UI.Desktop.Tests
{
    public class SchemaNfeTests
    {
        /// <summary>Lorlaren.DFe.Nfe reads Schemas/NFe beside the program: the program's build output carries it.</summary>
        [Fact]
        public void A_saida_do_programa_traz_o_schema_da_NFe()
        {
            var programa = AppContext.BaseDirectory.Replace(Path.Combine("tests", "Lorlaren.UI.Desktop.Tests"), "Lorlaren.UI.Desktop");

            Assert.True(File.Exists(Path.Combine(programa, "Schemas", "NFe", "nfe_v4.00.xsd")), programa);
        }
    }
}
