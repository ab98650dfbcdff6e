using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace Lorlaren.UI.Desktop.Shared
{
    /// <summary>
    /// A window whose content PantherTabs shows in a tab. AbrirAba sets AbaUuid and AbasAguardando,
    /// hooks PantherPreviewKeyDown to the tab and runs OnInitialized once the tab is on screen.
    /// </summary>
    public interface IPantherWindow
    {
        string AbaUuid { get; set; }
        List<string> AbasAguardando { get; set; }
        void OnInitialized(object sender, RoutedEventArgs e);
        void PantherPreviewKeyDown(object sender, KeyEventArgs e);
    }

    /// <summary>
    /// Carries the uuid of the tab that closed to PantherTabs.AoFecharUmaAba handlers.
    /// </summary>
    public class PantherEventArgs : EventArgs
    {
        public PantherEventArgs(string texto)
        {
            Texto = texto;
        }

        public string Texto { get; }
    }
}
