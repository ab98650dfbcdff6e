/*
 * Handles every tab closing through PantherTabs. When the closed tab is this window's own, the
 * handler unsubscribes itself so it stops receiving notices.
 */
using Lorlaren.UI.Desktop.Shared;
using Lorlaren.UI.ViewModel;
using System;
using System.Windows;

namespace Lorlaren.UI.Desktop.Window
{
    public partial class TabelaSpedContaAnaliticaListagem_Window
    {
        public void AoFecharUmaAba(object sender, EventArgs e)
        {
            if ((e as PantherEventArgs).Texto == AbaUuid)
            {
                PantherTabs.Instancia.AoFecharUmaAba -= AoFecharUmaAba;
                return;
            }
            string uuid = ((PantherEventArgs)e).Texto;

            // When an edit tab this window opened closes, the handler reruns the search, stops
            // waiting on that tab and returns focus to TxtCodigo.
            if (AbasAguardando.Contains(uuid))
            {
                ((TabelaSpedContaAnalitica_ViewModel)DataContext).PesquisarCommand.Execute(null);
                AbasAguardando.Remove(uuid);
                TxtCodigo.SetarFoco();
            }
        }
    }
}
