/*
 * Shows a grid of pending purchase order items passed in through PantherTabs.LastTag and lets the
 * user pick one. The choice is returned through the window's Tag, and the window then closes. F6
 * or a double-click selects the current row, while Escape closes with Tag set to null.
 */
using MahApps.Metro.Controls;
using LorlarenMessageBox;
using Lorlaren.Business;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.UI.Desktop.Shared;
using Lorlaren.UI.ViewModel;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Lorlaren.UI.Desktop.Window
{
    public partial class CompraPedidoItem_AtendimentoPendente : MetroWindow , IPantherWindow
    {
        public CompraPedidoItem_AtendimentoPendente()
        {
            this.InitializeComponent();
        }

        public void OnInitialized(object sender, RoutedEventArgs e)
        {
            // LastTag must hold a List<CompraPedidoItem>, otherwise the cast throws.
            GradePendencias.ItemsSource = (List<CompraPedidoItem>)PantherTabs.Instancia.LastTag;
            if (GradePendencias.Items.Count > 0)
            {
                // Selecting the first row lets F6 or Select work without a click.
                GradePendencias.SelectedItem = GradePendencias.Items[0];
            }
        }

        public void PantherPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Handled starts as true and is reset only for keys other than F6 and Escape.
            e.Handled = true;

            if (e.Key == System.Windows.Input.Key.F6)
            {
                this.BtnSelecionar_Click(sender, e);
            }
            else if (e.Key == System.Windows.Input.Key.Escape)
            {
                this.BtnSair_Click(sender, e);
            }
            else
            {
                e.Handled = false;
            }
        }

        public string AbaUuid { get; set; }

        public List<string> AbasAguardando { get; set; }

        public void AoFecharUmaAba(object sender, EventArgs e)
        {
        }

        private void BtnSelecionar_Click(object sender, RoutedEventArgs e)
        {
            // SelectedItem can be null if the list was empty, which reads the same as exiting.
            this.Tag = this.GradePendencias.SelectedItem;
            this.Close();
        }

        private void BtnSair_Click(object sender, RoutedEventArgs e)
        {
            this.Tag = null;
            this.Close();
        }

        private void GradePendencias_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A double-click behaves exactly like the Select button.
            this.BtnSelecionar_Click(sender, e);
        }
    }
}
