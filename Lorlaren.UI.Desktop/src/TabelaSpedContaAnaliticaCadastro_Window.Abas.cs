/*
 * AbaUuid holds the identifier of the tab hosting this window; cancelling and a successful save
 * both close that tab.
 */
using System.Collections.Generic;

namespace Lorlaren.UI.Desktop.Window
{
    public partial class TabelaSpedContaAnaliticaCadastro_Window
    {
        public string AbaUuid { get; set; }
        public List<string> AbasAguardando { get; set; }
    }
}
