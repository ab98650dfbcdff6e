/*
 * Tab-close handler with an empty body, so closing any tab leaves this conversion edit window
 * unaffected.
 */
using Lorlaren.UI.Desktop.Shared;
using System;

namespace Lorlaren.UI.Desktop.Window
{
    public partial class TabelaSpedConversaoCadastro_Window
    {
        public void AoFecharUmaAba(object sender, EventArgs e)
        { }
    }
}
