/*
 * Lets the user preview and apply an extra discount across a sale's items. CarregarGrade builds
 * one grid row per item, each holding a new VendaItem built from that item, and checks every item
 * that is not on promotion. NumericUpDown_LostFocus keeps the percentage and value fields in step
 * and spreads the discount over the checked rows' VendaItems, leaving the sale unchanged.
 * Button_Click writes those discounts back to the sale and closes the child window that hosts this
 * control. All methods pair grid row i with sale item i, so the row order must match Itens.
 */
using Lorlaren.Tools;
using Lorlaren.UI.Desktop.Shared;
using Lorlaren.UI.ViewModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Lorlaren.UI.Desktop.Window
{
    /// <summary>
    /// Interação lógica para VendaItemDesconto_WindowUC.xam
    /// </summary>
    public partial class VendaItemDesconto_WindowUC : UserControl
    {
        public VendaItemDesconto_WindowUC()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Call this only after DataContext holds a Venda_ViewModel, because the cast result is
        /// used without a null check.
        /// </summary>
        public void CarregarGrade()
        {
            Venda_ViewModel viewModelContext = this.DataContext as Venda_ViewModel;

            List<ClasseSource> itensSource = new List<ClasseSource>();

            foreach (Core.Model.VendaItem item in viewModelContext.VendaSelecionada.Itens)
            {
                Core.Model.VendaItem newObj = new Core.Model.VendaItem(item);
                ClasseSource newClasseSource = new ClasseSource()
                {
                    Checado = !newObj.EmPromocao,
                    Content = newObj,
                };
                itensSource.Add(newClasseSource);
            }

            GradeItens.ItemsSource = itensSource;

            TxtDescontoValor.Value = 0;
            TxtDescontoPorcentagem.Value = 0;

            // Clearing both fields and recomputing as if the percentage field lost focus drops any
            // earlier preview and refreshes the total labels.
            NumericUpDown_LostFocus(TxtDescontoPorcentagem, new RoutedEventArgs());
        }

        private void NumericUpDown_LostFocus(object sender, RoutedEventArgs e)
        {
            Venda_ViewModel viewModelContext = this.DataContext as Venda_ViewModel;

            try
            {
                viewModelContext.IsBusy = true;

                List<Core.Model.VendaItem> originalSource = viewModelContext.VendaSelecionada.Itens;
                List<ClasseSource> itensSource = GradeItens.ItemsSource as List<ClasseSource>;

                decimal desconto = 0;
                decimal totalNotaAtual = 0;

                for (int i = 0; i < itensSource.Count; i++)
                {
                    if (itensSource[i].Checado)
                    {
                        // The base for the percentage is the net value of the checked rows only.
                        // For example, Quantidade 2, ValorUnitario 50 and Desconto 10 add 90 to
                        // the base.
                        totalNotaAtual += (originalSource[i].Quantidade * originalSource[i].ValorUnitario).Arredondar(2) - originalSource[i].Desconto;
                        desconto += originalSource[i].Desconto;
                    }
                }

                // Whichever field lost focus is the input, and the other is derived from it. With
                // a base of 200, 5% gives 10.00, and a value of 10 gives 5%.
                if (sender == TxtDescontoPorcentagem)
                {
                    TxtDescontoValor.Value = (double)(totalNotaAtual * (decimal)TxtDescontoPorcentagem.Value.Value / 100).Arredondar(2);
                }
                else
                {
                    TxtDescontoPorcentagem.Value = (double)((decimal)TxtDescontoValor.Value.Value / totalNotaAtual * 100).Arredondar(2);
                }

                // This stays -1 when no row is checked, in which case no remainder is applied.
                int valorAdicionado = -1;
                decimal valorTotalAdicionado = 0;

                for (int i = 0; i < itensSource.Count; i++)
                {
                    // Each pass starts again from the sale's stored discount, so recomputing
                    // several times does not stack discounts.
                    ClasseSource item = itensSource[i];

                    (item.Content as Core.Model.VendaItem).Desconto = originalSource[i].Desconto;

                    if (item.Checado)
                    {
                        // The percentage is applied to each row's own net value, so each checked
                        // row gets a share in proportion to its value.
                        decimal descontoAAdicionar = ((item.Content as Core.Model.VendaItem).Quantidade * (item.Content as Core.Model.VendaItem).ValorUnitario - (item.Content as Core.Model.VendaItem).Desconto) * (decimal)TxtDescontoPorcentagem.Value.Value / 100;
                        valorTotalAdicionado += descontoAAdicionar;
                        (item.Content as Core.Model.VendaItem).Desconto += descontoAAdicionar;
                        valorAdicionado = i;
                    }
                }

                // The last checked row absorbs the rounding gap. If the shares add up to 9.99
                // against an entered value of 10.00, that row gets an extra 0.01.
                if (valorAdicionado != -1)
                {
                    (itensSource[valorAdicionado].Content as Core.Model.VendaItem).Desconto += (decimal)TxtDescontoValor.Value.Value - valorTotalAdicionado;
                }

                // Both totals cover all rows, checked or not, and the new total adds each row's
                // FreteEAcrescimo.
                LblNovoDesconto.Text = itensSource.Sum(i => (i.Content as Core.Model.VendaItem).Desconto).ToString("C2");
                LblNovoTotal.Text = itensSource.Sum(i => ((i.Content as Core.Model.VendaItem).Quantidade * (i.Content as Core.Model.VendaItem).ValorUnitario - (i.Content as Core.Model.VendaItem).Desconto).Arredondar(2)
                + (i.Content as Core.Model.VendaItem).FreteEAcrescimo).ToString("C2");
            }
            catch (Exception ex)
            {
                // Any exception, for example from a null field value, is logged and shown to the
                // user instead of being thrown further.
                Funcoes.GravarLog(ex);
                LorlarenMessageBox.LorlarenBox.Show(ex.Message);
            }
            finally
            {
                // IsBusy is cleared even when an exception was shown.
                viewModelContext.IsBusy = false;
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Venda_ViewModel viewModelContext = this.DataContext as Venda_ViewModel;

            List<ClasseSource> itensSource = GradeItens.ItemsSource as List<ClasseSource>;

            for (int i = 0; i < itensSource.Count; i++)
            {
                if (itensSource[i].Checado)
                {
                    // Only checked rows are copied back, by index, so unchecked items keep their
                    // stored discount.
                    viewModelContext.VendaSelecionada.Itens[i].Desconto = (itensSource[i].Content as Core.Model.VendaItem).Desconto;
                }
            }
            (Parent as MahApps.Metro.SimpleChildWindow.ChildWindow).IsOpen = false;
        }

        private void GradeItens_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (sender == GradeItens)
            {
                if (e.Key == Key.Space)
                {
                    if (GradeItens.SelectedItem != null && GradeItens.SelectedItem is ClasseSource resource)
                    {
                        resource.Checado = !resource.Checado;
                        // The grid is passed as the sender, so the percentage is derived again
                        // from the current value field rather than the other way round.
                        NumericUpDown_LostFocus(sender, e);
                    }
                }
            }
        }
    }
}
