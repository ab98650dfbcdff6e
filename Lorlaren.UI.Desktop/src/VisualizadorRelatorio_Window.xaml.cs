using Lorlaren.Tools;
using Lorlaren.UI.Desktop.Shared;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Input;

namespace Lorlaren.UI.Desktop.Window
{
    /// <summary>
    /// Shows a prepared report. The tab is opened with the path of the prepared file (the report's
    /// PathPrepared) in LastTag; a missing path or file shows nothing.
    /// </summary>
    public partial class VisualizadorRelatorio_Window : MahApps.Metro.Controls.MetroWindow, IPantherWindow
    {
        public VisualizadorRelatorio_Window()
        {
            InitializeComponent();
        }

        public string AbaUuid { get; set; }
        public List<string> AbasAguardando { get; set; }

        public void OnInitialized(object sender, RoutedEventArgs e)
        {
            string caminho = PantherTabs.Instancia?.LastTag as string;
            if (!Funcoes.IsNull(caminho) && File.Exists(caminho))
                TxtRelatorio.Text = File.ReadAllText(caminho);
        }

        public void PantherPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                e.Handled = true;
                BtnFechar_Click(sender, e);
            }
        }

        private void BtnFechar_Click(object sender, RoutedEventArgs e)
        {
            if (Funcoes.IsNull(AbaUuid))
                Close();
            else
                PantherTabs.Instancia.FecharAba(AbaUuid);
        }
    }
}
