/*
 * Hosts the sales dashboard, either as its own window or inside a tab. OnInitialized makes a
 * Dashboard_ViewModel the data context and subscribes to its after-command event, which warns the
 * user when a command neither succeeded nor was cancelled. Escape closes the window, or the tab
 * when AbaUuid is set.
 */
using Lorlaren.UI.Desktop.Shared;
using Lorlaren.UI.ViewModel;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace Lorlaren.UI.Desktop.Window
{
    /// <summary>
    /// Sales dashboard of the session company: net sales against cost and gross sales against
    /// returns, by weekday, day of the month and hour, for the chosen period.
    /// </summary>
    public partial class Dashboard_Window : MahApps.Metro.Controls.MetroWindow, IPantherWindow
    {
        public Dashboard_Window()
        {
            InitializeComponent();
        }

        public string AbaUuid { get; set; }
        public List<string> AbasAguardando { get; set; }

        public void OnInitialized(object sender, RoutedEventArgs e)
        {
            var contexto = new Dashboard_ViewModel();
            // The handler casts its sender back to Dashboard_ViewModel, so it expects only this
            // context to raise the event.
            contexto.DepoisExecutarComando += DepoisExecutarComando;
            DataContext = contexto;
        }

        public void PantherPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Escape) return;
            // Marking the key handled keeps Escape from going on to other handlers.
            e.Handled = true;
            // A null AbaUuid closes the window itself; otherwise PantherTabs closes the tab with
            // that id.
            if (AbaUuid == null)
                Close();
            else
                PantherTabs.Instancia.FecharAba(AbaUuid);
        }

        private void DepoisExecutarComando(object sender, EventArgs e)
        {
            var contexto = (Dashboard_ViewModel)sender;
            // A cancelled command shows nothing; a failed one shows RespostaComando as a warning.
            if (!contexto.ComandoCancelado && !contexto.Sucesso)
                LorlarenMessageBox.LorlarenBox.Show(contexto.RespostaComando, "Processo não executado", MessageBoxButton.OK, MessageBoxImage.Warning);
        }
    }
}
