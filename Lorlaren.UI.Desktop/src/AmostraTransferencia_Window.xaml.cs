/*
 * Runs a window that transfers sample units of a product to a destination company, with this
 * code-behind acting as a thin layer over AmostraTransferencia_ViewModel. OnInitialized builds the
 * view model, hooks its before and after command events, takes an optional Produto from
 * PantherTabs.Instancia.LastTag as the starting filter, and then runs the initialize command. When
 * that command succeeds, its after-handler chains a search. Before a transfer the user confirms
 * how many units are marked. After a command, the handler reports a failure, or on a successful
 * transfer shows the result and searches again. Input handlers do nothing while the view model
 * IsBusy.
 */
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.UI.Desktop.Shared;
using Lorlaren.UI.ViewModel;
using Lorlaren.Tools;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Lorlaren.UI.Desktop.Window
{
    public partial class AmostraTransferencia_Window : MahApps.Metro.Controls.MetroWindow, IPantherWindow
    {
        public AmostraTransferencia_Window()
        {
            InitializeComponent();
        }

        public void OnInitialized(object sender, RoutedEventArgs e)
        {
            AmostraTransferencia_ViewModel viewModel = new AmostraTransferencia_ViewModel();
            // The handlers are attached before InicializarCommand runs, so its completion already
            // reaches DepoisExecutarComando and triggers the first search.
            viewModel.AntesExecutarComando += AntesExecutarComando;
            viewModel.DepoisExecutarComando += DepoisExecutarComando;

            AbasAguardando = new System.Collections.Generic.List<string>();
            // A product left in LastTag by the opener becomes the filter and is shown in the
            // title; any other value, or null, leaves the filter unset.
            if (PantherTabs.Instancia.LastTag is Produto produto)
            {
                viewModel.FiltroProduto = produto;
                Title = $"Transferência de Amostras - {produto.Id} {produto.Nome}";
            }

            DataContext = viewModel;
            viewModel.InicializarCommand.Execute(null);
            // LastTag is cleared after use so a window opened later does not pick up this product.
            PantherTabs.Instancia.LastTag = null;
        }

        public void PantherPreviewKeyDown(object sender, KeyEventArgs e)
        {
            AmostraTransferencia_ViewModel viewModel = (AmostraTransferencia_ViewModel)DataContext;
            // The key is marked handled up front and released in the else branch, so only F5 is
            // consumed and every other key keeps routing.
            e.Handled = true;

            if (e.Key == Key.F5)
                viewModel.PesquisarCommand.Execute(null);
            else
                e.Handled = false;
        }

        public void AoFecharUmaAba(object sender, EventArgs e)
        {
        }

        public string AbaUuid { get; set; }
        public System.Collections.Generic.List<string> AbasAguardando { get; set; }

        private void AntesExecutarComando(object sender, EventArgs e)
        {
            AmostraTransferencia_ViewModel viewModel = (AmostraTransferencia_ViewModel)sender;
            // Only the transfer command asks for confirmation; every other command passes through
            // without touching ComandoCancelado.
            if (viewModel.ComandoExecutado != viewModel.TransferirCommand)
                return;

            int quantidade = viewModel.Unidades.Count(x => x.IsDestacadoProxy);
            // Any answer other than Yes cancels the transfer. With 3 marked units the text reads
            // "3 unidade(s)". N0 adds culture group separators to larger counts, and a null
            // EmpresaDestino leaves the company name blank.
            viewModel.ComandoCancelado =
                LorlarenMessageBox.LorlarenBox.Show(
                    $"Deseja transferir {quantidade:N0} unidade(s) de amostra para {viewModel.EmpresaDestino?.NomeFantasia}?",
                    "Transferir",
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Question) != MessageBoxResult.Yes;
        }

        private void DepoisExecutarComando(object sender, EventArgs e)
        {
            AmostraTransferencia_ViewModel viewModel = (AmostraTransferencia_ViewModel)sender;
            // A transfer refused in the confirmation ends here, with no message and no refresh.
            if (viewModel.ComandoCancelado)
                return;

            if (!viewModel.Sucesso)
            {
                LorlarenMessageBox.LorlarenBox.Show(
                    viewModel.RespostaComando,
                    "Ação não executada",
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);
                return;
            }

            if (viewModel.ComandoExecutado == viewModel.InicializarCommand)
            {
                // A successful initialize flows straight into a search, so the grid is filled
                // without any user action.
                viewModel.PesquisarCommand.Execute(null);
                return;
            }

            if (viewModel.ComandoExecutado == viewModel.TransferirCommand)
            {
                LorlarenMessageBox.LorlarenBox.Show(
                    viewModel.RespostaComando,
                    "Sucesso",
                    MessageBoxButton.OK,
                    MessageBoxImage.Information);
                // The search runs again after a successful transfer so the grid shows the units'
                // new state.
                viewModel.PesquisarCommand.Execute(null);
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            AmostraTransferencia_ViewModel viewModel = (AmostraTransferencia_ViewModel)DataContext;
            if (viewModel.IsBusy)
                return;

            if (sender == BtnProduto || sender == TxtProduto)
            {
                ProdutoListagem_Window produtoListagemWindow = new ProdutoListagem_Window { SomenteAmostras = true };
                produtoListagemWindow.ShowDialog();

                // Closing the picker without a choice leaves Tag without a Produto, so the current
                // filter stays as it is.
                if (produtoListagemWindow.Tag is Produto selecionado)
                    viewModel.FiltroProduto = selecionado;
            }
            else if (sender == BtnTransferir)
            {
                // Execution goes through the command so that AntesExecutarComando can still cancel
                // it after the confirmation.
                viewModel.TransferirCommand.Execute(null);
            }
        }

        private void GradeUnidades_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            AmostraTransferencia_ViewModel viewModel = (AmostraTransferencia_ViewModel)DataContext;
            // The null check covers selection events raised before OnInitialized assigns the
            // DataContext.
            if (viewModel == null || viewModel.IsBusy)
                return;

            viewModel.CarregarHistoricoCommand.Execute(null);
        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            AmostraTransferencia_ViewModel viewModel = DataContext as AmostraTransferencia_ViewModel;
            if (viewModel == null || viewModel.IsBusy)
                return;

            if (sender == ChbSelecao && viewModel.Unidades.Any())
                viewModel.Unidades.ForEach(x => x.IsDestacadoProxy = (sender as CheckBox).IsChecked.Value);

            // Command availability is re-evaluated for any checkbox, because the marked units feed
            // the transfer.
            viewModel.CanExecuteAllCommands();
        }

        private void CheckBoxGrid_Checked(object sender, RoutedEventArgs e)
        {
            AmostraTransferencia_ViewModel viewModel = DataContext as AmostraTransferencia_ViewModel;
            if (viewModel == null || viewModel.IsBusy)
                return;

            // A row checkbox only changes one unit's mark, so only command availability needs
            // refreshing.
            viewModel.CanExecuteAllCommands();
        }

        private void TxtProduto_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            AmostraTransferencia_ViewModel viewModel = (AmostraTransferencia_ViewModel)DataContext;
            if (viewModel.IsBusy)
                return;

            if (e.Key == Key.F3)
            {
                // F3 reuses the product button's path, including the samples-only picker.
                Button_Click(BtnProduto, e);
            }
            else if (e.Key == Key.Delete)
            {
                // Delete clears the product filter. The event is not marked handled, so the key
                // still reaches the text box.
                viewModel.FiltroProduto = null;
            }
        }

        private void CmbEmpresa_KeyDown(object sender, KeyEventArgs e)
        {
            AmostraTransferencia_ViewModel viewModel = (AmostraTransferencia_ViewModel)DataContext;
            if (viewModel.IsBusy)
                return;

            // Delete clears the company filter; no search is started here.
            if (e.Key == Key.Delete)
                viewModel.FiltroEmpresa = null;
        }
    }
}
