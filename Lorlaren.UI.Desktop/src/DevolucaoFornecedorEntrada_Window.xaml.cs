/*
 * Modal picker that lists supplier-return entry notes for one product and hands the chosen
 * DevolucaoFornecedorEntrada back through the window's Tag. The caller passes the list and the
 * product to the constructor, calls ShowDialog, and then reads Tag. Tag holds the chosen entry
 * after Selecionar and stays null in every other case.
 */
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.UI.Desktop.Shared;
using Lorlaren.UI.ViewModel;
using Lorlaren.Tools;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace Lorlaren.UI.Desktop.Window
{
    public partial class DevolucaoFornecedorEntrada_Window : MahApps.Metro.Controls.MetroWindow
    {
        public DevolucaoFornecedorEntrada_Window(List<DevolucaoFornecedorEntrada> entradas, Produto produto)
        {
            InitializeComponent();
            Title = $"Notas de Entrada - {produto.Id} {produto.Nome}";
            GradeEntradas.ItemsSource = entradas;
            // The first entry with HasSaldo is preselected, falling back to the first entry. An
            // empty list leaves nothing selected.
            GradeEntradas.SelectedItem = entradas.FirstOrDefault(x => x.HasSaldo) ?? entradas.FirstOrDefault();

            // Focus and scrolling wait for Loaded because the grid has no rendered rows inside the
            // constructor.
            Loaded += (s, e) =>
            {
                GradeEntradas.Focus();
                if (GradeEntradas.SelectedItem != null)
                    GradeEntradas.ScrollIntoView(GradeEntradas.SelectedItem);
            };
        }

        private void Selecionar()
        {
            // With no row selected the window stays open, so Enter or a double click on empty
            // space does nothing.
            if (!(GradeEntradas.SelectedItem is DevolucaoFornecedorEntrada selecionada))
                return;

            Tag = selecionada;
            Close();
        }

        private void Fechar()
        {
            // A null Tag tells the caller that no entry was chosen.
            Tag = null;
            Close();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (sender == BtnSelecionar)
                Selecionar();
            else if (sender == BtnFechar)
                Fechar();
        }

        private void GradeEntradas_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            Selecionar();
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Handling Return here stops the DataGrid from moving to the next row before the
                // selection is taken.
                e.Handled = true;
                Selecionar();
            }
            else if (e.Key == Key.Escape)
            {
                e.Handled = true;
                Fechar();
            }
        }
    }
}
