/*
 * Lists supplier returns in one of two modes, chosen by whether AbaUuid is null. Opened in a tab,
 * the window offers a Load button that opens the selected return in a registration tab. Opened as
 * a dialog, it offers Select and Exit buttons that put the chosen return, or null, in Tag and
 * close. OnInitialized builds the view model, subscribes to its after-command event and runs the
 * search at once. A successful search loads the selected return's items, and a failed command
 * shows a message box. Keyboard shortcuts, grid double-click and the filter boxes all route into
 * Button_Click, passing the matching button as sender.
 */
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
    /// <summary>
    /// Lógica interna para DevolucaoFornecedorListagem_Window.xaml
    /// </summary>
    public partial class DevolucaoFornecedorListagem_Window : MahApps.Metro.Controls.MetroWindow, IPantherWindow
    {
        public DevolucaoFornecedorListagem_Window()
        {
            InitializeComponent();
        }

        /// <summary>
        /// True when no tab id was assigned; OnInitialized reads it once to fix button visibility,
        /// so AbaUuid has to be set before the window initializes for the buttons to match the
        /// mode.
        /// </summary>
        private bool IsDialogo => Tools.Funcoes.IsNull(this.AbaUuid);

        public void OnInitialized(object sender, RoutedEventArgs e)
        {
            DevolucaoFornecedor_ViewModel contexto = new DevolucaoFornecedor_ViewModel();
            // The subscription comes before the search at the end of this method so that the first
            // search's outcome reaches DepoisExecutarComando.
            contexto.DepoisExecutarComando += DepoisExecutarComando;

            this.BtnCarregar.Visibility = IsDialogo ? Visibility.Collapsed : Visibility.Visible;
            this.BtnSelecionar.Visibility = IsDialogo ? Visibility.Visible : Visibility.Collapsed;
            this.BtnSair.Visibility = IsDialogo ? Visibility.Visible : Visibility.Collapsed;

            this.DataContext = contexto;

            contexto.PesquisarCommand.Execute(null);

            PantherTabs.Instancia.LastTag = null;
        }

        public void PantherPreviewKeyDown(object sender, KeyEventArgs e)
        {
            DevolucaoFornecedor_ViewModel? contexto = (DevolucaoFornecedor_ViewModel?)this.DataContext;
            if (contexto == null || contexto.IsBusy) return;

            // Marked handled up front and reset in the final else, so only F5, and F6 or Escape in
            // dialog mode, are swallowed; every other key continues to the focused control.
            e.Handled = true;
            if (e.Key == Key.F5)
            {
                contexto.PesquisarCommand.Execute(null);
            }
            else if (e.Key == Key.F6 && IsDialogo)
            {
                // Button_Click branches on sender identity, so passing the button reproduces a
                // click on it.
                Button_Click(this.BtnSelecionar, e);
            }
            else if (e.Key == Key.Escape && IsDialogo)
            {
                Button_Click(this.BtnSair, e);
            }
            else
                e.Handled = false;
        }

        public string? AbaUuid { get; set; }
        public List<string>? AbasAguardando { get; set; }

        public void AoFecharUmaAba(object? sender, EventArgs e)
        {
        }

        private void DepoisExecutarComando(object? sender, EventArgs e)
        {
            DevolucaoFornecedor_ViewModel contexto = (DevolucaoFornecedor_ViewModel)sender!;
            // A cancelled command produces neither a refresh nor a message.
            if (contexto.ComandoCancelado) return;

            if (contexto.Sucesso)
            {
                if (contexto.ComandoExecutado == contexto.PesquisarCommand)
                {
                    // Only a successful search triggers item loading; other successful commands do
                    // nothing here. Invoke runs the load on the window's UI thread.
                    this.Dispatcher.Invoke(() => FuncoesDesktop.ExecuteSafe(contexto.CarregarItensSelecionada));
                }
            }
            else
            {
                LorlarenMessageBox.LorlarenBox.Show(contexto.RespostaComando, "Ação não executada", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            DevolucaoFornecedor_ViewModel contexto = (DevolucaoFornecedor_ViewModel)this.DataContext;
            if (contexto.IsBusy) return;

            if (sender == this.BtnFornecedor || sender == this.TxtFornecedor)
            {
                PessoaListagem_Window win = new PessoaListagem_Window() { _TipoDePessoaBusca = PessoaListagem_Window.TipoDePessoaBusca.Fornecedor };
                win.ShowDialog();

                // A Tag that is null or not a Pessoa leaves the current supplier filter unchanged.
                Pessoa? fornecedor = win.Tag as Pessoa;
                if (fornecedor != null)
                    contexto.FiltroFornecedor = fornecedor;
                return;
            }

            if (sender == this.BtnProduto || sender == this.TxtProduto)
            {
                ProdutoListagem_Window win = new ProdutoListagem_Window();
                win.ShowDialog();

                Produto? produto = win.Tag as Produto;
                if (produto != null)
                    contexto.FiltroProduto = produto;
                return;
            }

            if (sender == this.BtnMaisFiltro)
            {
                // The flag holds the new state, so the panel, icon and label flip together between
                // expanded and collapsed.
                bool visivel = this.PanelMaisFiltros.Visibility != Visibility.Visible;
                this.PanelMaisFiltros.Visibility = visivel ? Visibility.Visible : Visibility.Collapsed;
                this.ImgMaisFiltro.Kind = visivel ? MaterialDesignThemes.Wpf.PackIconKind.Minus : MaterialDesignThemes.Wpf.PackIconKind.Plus;
                this.LblMaisFiltro.Text = visivel ? "Menos Filtros" : "Mais Filtros";
                return;
            }

            if (sender == this.BtnCarregar)
            {
                // The lifted comparison is false when nothing is selected or the Id is zero or
                // negative, so no tab opens then; N0 formats the title number with group
                // separators, e.g. 1234 as 1,234 or 1.234 by culture.
                if (contexto.DevolucaoSelecionada?.Id > 0)
                    PantherTabs.Instancia.AbrirAba(typeof(DevolucaoFornecedorCadastro_Window), $"Devolução ao Fornecedor {contexto.DevolucaoSelecionada.Id:N0}", contexto.DevolucaoSelecionada);
                return;
            }

            if (sender == this.BtnSelecionar)
            {
                if (contexto.DevolucaoSelecionada?.Id > 0)
                {
                    // The caller reads the choice from Tag after ShowDialog returns, the same way
                    // this window reads Tag from its own pickers.
                    this.Tag = contexto.DevolucaoSelecionada;
                    this.Close();
                }
                return;
            }

            if (sender == this.BtnSair)
            {
                // A null Tag tells the caller that nothing was chosen.
                this.Tag = null;
                this.Close();
                return;
            }
        }

        private void GradeDevolucao_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Double-click follows the mode: select and close in a dialog, open a tab otherwise.
            Button_Click(this.IsDialogo ? this.BtnSelecionar : this.BtnCarregar, e);
        }

        private void GradeDevolucao_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            DevolucaoFornecedor_ViewModel contexto = (DevolucaoFornecedor_ViewModel)this.DataContext;
            if (contexto == null || contexto.IsBusy) return;

            // Each selection change reloads the items of the newly selected return unless a
            // command is running.
            FuncoesDesktop.ExecuteSafe(contexto.CarregarItensSelecionada);
        }

        private void TxtFornecedor_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            DevolucaoFornecedor_ViewModel contexto = (DevolucaoFornecedor_ViewModel)this.DataContext;
            if (contexto.IsBusy) return;

            // F3 opens the supplier picker; Delete clears the filter but is not marked handled, so
            // the key still reaches the text box.
            if (e.Key == Key.F3)
            {
                e.Handled = true;
                Button_Click(this.BtnFornecedor, e);
            }
            else if (e.Key == Key.Delete)
                contexto.FiltroFornecedor = null;
        }

        private void TxtProduto_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            DevolucaoFornecedor_ViewModel contexto = (DevolucaoFornecedor_ViewModel)this.DataContext;
            if (contexto.IsBusy) return;

            // Same key scheme as the supplier box, applied to the product filter and picker.
            if (e.Key == Key.F3)
            {
                e.Handled = true;
                Button_Click(this.BtnProduto, e);
            }
            else if (e.Key == Key.Delete)
                contexto.FiltroProduto = null;
        }

        private void CmbStatus_KeyDown(object sender, KeyEventArgs e)
        {
            DevolucaoFornecedor_ViewModel contexto = (DevolucaoFornecedor_ViewModel)this.DataContext;
            if (contexto.IsBusy) return;

            // Delete resets the status filter to null, meaning no status is chosen.
            if (e.Key == Key.Delete)
                contexto.FiltroStatus = null;
        }
    }
}
