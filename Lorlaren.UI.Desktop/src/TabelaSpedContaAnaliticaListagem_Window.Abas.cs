/*
 * AbaUuid is this listing's own tab; AbasAguardando collects the edit tabs it opened.
 */
using System.Collections.Generic;

namespace Lorlaren.UI.Desktop.Window
{
    public partial class TabelaSpedContaAnaliticaListagem_Window
    {
        public string AbaUuid { get; set; }
        public List<string> AbasAguardando { get; set; }
    }
}
