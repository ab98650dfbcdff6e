/*
 * Builds a view model for a person and invoice type, then fills a grid with its open invoices and
 * a set of summary text boxes with values computed over them. The constructor runs the whole load
 * once. AtualizarGradesFatura is public, so another caller can pass a different view model to
 * refill the same controls.
 */
namespace Lorlaren.UI.Desktop.Window
{
    using System;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using Lorlaren.Core.Model;
    using Lorlaren.UI.Desktop.Shared;
    using Lorlaren.UI.ViewModel;

    /// <summary>
    /// Lógica interna para FaturaPessoaPendente_Window.xaml
    /// </summary>
    public partial class FaturaPessoaPendente_Window : UserControl
    {
        /// <summary>
        /// Loads the person's pending invoices of the given type and open cheques into the grid and
        /// the summary.
        /// </summary>
        public FaturaPessoaPendente_Window(Pessoa pessoa, FaturaTipo tipo)
        {
            InitializeComponent();
            AtualizarGradesFatura(new FaturaPessoa_ViewModel(pessoa, tipo));
        }

        #region + Ações da Tela +

        public void AtualizarGradesFatura(FaturaPessoa_ViewModel _vm)
        {
            GradeFaturaAberta.ItemsSource = _vm.CurrentItem.FaturasAbertas;

            TxtClienteFaturaQuantidade.Text = _vm.CurrentItem.FaturasAbertas.Count().ToString();
            // Each money total is formatted with "##,##0.00": two decimals, with group separators
            // from the current culture, so 1234.5 shows as 1,234.50 under an English culture. An
            // empty invoice list sums to 0 and shows 0.00.
            TxtClienteFaturaValorPuro.Text = _vm.CurrentItem.FaturasAbertas.Sum(f => f.Valor).ToString("##,##0.00");
            TxtClienteFaturaJuros.Text = _vm.CurrentItem.FaturasAbertas.Sum(f => f.Juros).ToString("##,##0.00");
            TxtClienteFaturaDesconto.Text = _vm.CurrentItem.FaturasAbertas.Sum(f => f.Desconto).ToString("##,##0.00");
            TxtClienteFaturaLiquido.Text = _vm.CurrentItem.FaturasAbertas.Sum(f => f.ValorLiquido).ToString("##,##0.00");
            TxtClienteFaturaBaixado.Text = _vm.CurrentItem.FaturasAbertas.Sum(f => f.ValorBaixado).ToString("##,##0.00");
            TxtClienteFaturaAberto.Text = _vm.CurrentItem.FaturasAbertas.Sum(f => f.ValorAberto).ToString("##,##0.00");
            TxtClienteFaturaAbertoSaldo.Text = _vm.CurrentItem.ChequesNaoLiquidadoAberto.Count().ToString(); // Cheques Saldo
        }

        #endregion
    }
}
