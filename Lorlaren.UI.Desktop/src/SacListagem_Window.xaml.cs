/*
 * Lists Sac records through Sac_ViewModel in one of two modes chosen by AbaUuid. Opened as a tab,
 * it opens the selected record in SacCadastro_Window; opened as a picker, it hands the selected
 * record back through Tag and closes. OnInitialized sets the mode-dependent buttons and creates
 * the view model, so AbaUuid must be assigned before it runs, and every handler that casts
 * DataContext relies on it having run. Filter lookups open other listing windows modally and read
 * the choice back from their Tag, the same contract this window offers its own callers.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using MahApps.Metro.Controls;
using Lorlaren.Tools;
using Lorlaren.UI.Desktop.Shared;
using Lorlaren.UI.ViewModel;

namespace Lorlaren.UI.Desktop.Window
{
    /// <summary>
    /// Lógica interna para SacListagem_Window.xaml
    /// </summary>
    public partial class SacListagem_Window : MetroWindow, IPantherWindow
    {
        public SacListagem_Window()
        {
            InitializeComponent();
        }
        public void OnInitialized(object sender, RoutedEventArgs e)
        {
            // Select and Exit are shown only in picker mode (AbaUuid.IsNull() true) and Load only
            // in tab mode, so exactly one way of acting on a row is offered.
            BtnSelecionar.Visibility = AbaUuid.IsNull() ? Visibility.Visible : Visibility.Collapsed;
            BtnSair.Visibility = AbaUuid.IsNull() ? Visibility.Visible : Visibility.Collapsed;
            BtnCarrregar.Visibility = AbaUuid.IsNotNull() ? Visibility.Visible : Visibility.Collapsed;
            PanelMaisFiltros1.Visibility = Visibility.Collapsed;
            Sac_ViewModel contexto = new();
            DataContext = contexto;
            // Subscribing to the command events lets the window react to commands the view model
            // runs, such as showing failures and warnings.
            contexto.AntesExecutarComando += AntesExecutarComando;
            contexto.DepoisExecutarComando += DepoisExecutarComando;
        }

        public void PantherPreviewKeyDown(object sender, KeyEventArgs e)
        {
        }

        public void AoFecharUmaAba(object sender, System.EventArgs e)
        {
        }

        /// <summary>
        /// Set by the caller before OnInitialized; when present the window behaves as a tab,
        /// otherwise as a modal picker.
        /// </summary>
        public string AbaUuid { get; set; }
        public List<string> AbasAguardando { get; set; }

        private void AntesExecutarComando(object sender, System.EventArgs e)
        {
            Sac_ViewModel contexto = (Sac_ViewModel)sender;
        }
        
        private void DepoisExecutarComando(object sender, System.EventArgs e)
        {
            Sac_ViewModel contexto = (Sac_ViewModel)sender;
            // A command the view model marked as cancelled produces no message at all.
            if (contexto.ComandoCancelado) return;
            // The return after the failure message skips the warnings below, so AvisosComando is
            // shown only after a successful command.
            if (!contexto.Sucesso)
            {
                LorlarenMessageBox.LorlarenBox.Show(contexto.RespostaComando, "Ação não executada", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            if (contexto.AvisosComando.IsNotNull())
            {
                LorlarenMessageBox.LorlarenBox.Show(contexto.AvisosComando, "Avisos", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }
        private void BtnMaisFiltro_Click(object sender, RoutedEventArgs e)
        {
            // The new state is the opposite of the panel's current visibility, and the icon and
            // label follow it: opening shows Minus and "Menos Filtros", closing restores Plus and
            // "Mais Filtros".
            bool exibir = !PanelMaisFiltros1.IsVisible;
            PanelMaisFiltros1.Visibility = exibir ? Visibility.Visible : Visibility.Collapsed;
            ImgMaisFiltro.Kind = exibir ? MaterialDesignThemes.Wpf.PackIconKind.Minus : MaterialDesignThemes.Wpf.PackIconKind.Plus;
            LblMaisFiltro.Text = exibir ? "Menos Filtros" : "Mais Filtros";
        }
        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            Sac_ViewModel contexto = (Sac_ViewModel)DataContext;
            // Delete clears only the filter tied to the control that raised the event. F3 forwards
            // the same sender to Button_Click, which opens a lookup only for the three text boxes,
            // so F3 on a combo box does nothing.
            if (e.Key == Key.Delete)
            {
                if (sender == CmbStatus) contexto.FiltroStatus = null;
                else if (sender == CmbTipo) contexto.FiltroTipo = null;
                else if (sender == CmbEmpresa) contexto.FiltroEmpresa = null;
                else if (sender == TxtPessoa) contexto.FiltroPessoa = null;
                else if (sender == TxtProduto) contexto.FiltroProduto = null;
                else if (sender == TxtDeposito) contexto.FiltroDeposito = null;
            }
            else if (e.Key == Key.F3) Button_Click(sender, e);
        }
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Sac_ViewModel contexto = (Sac_ViewModel)DataContext;
            // Each text box and its button open the same lookup; BtnDestino pairs with the deposit
            // filter.
            if (sender == TxtPessoa || sender == BtnPessoa)
            {
                PessoaListagem_Window win = new()
                {
                    _TipoDePessoaBusca = PessoaListagem_Window.TipoDePessoaBusca.Cliente
                };
                win.ShowDialog();
                // A null Tag means the lookup closed without a choice, so the current filter is
                // left as it was.
                if (win.Tag != null) contexto.FiltroPessoa = (Core.Model.Pessoa)win.Tag;
            }
            else if (sender == TxtProduto || sender == BtnProduto)
            {
                ProdutoListagem_Window win = new();
                win.ShowDialog();
                if (win.Tag != null) contexto.FiltroProduto = (Core.Model.Produto)win.Tag;
            }
            else if (sender == TxtDeposito || sender == BtnDestino)
            {
                DepositoListagem_Window win = new();
                win.ShowDialog();
                if (win.Tag != null) contexto.FiltroDeposito = (Core.Model.Deposito)win.Tag;
            }
        }
        private void DataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Double-click does what the visible button would do: load in tab mode, select in
            // picker mode.
            if (AbaUuid.IsNotNull()) BtnCarrregar_Click(sender, e);
            else BtnSelecionar_Click(sender, e);
        }
        private void BtnSelecionar_Click(object sender, RoutedEventArgs e)
        {
            Sac_ViewModel contexto = (Sac_ViewModel)DataContext;
            // A record with Id 0 is rejected the same as no selection.
            if (contexto.SacSelecionado is null || contexto.SacSelecionado.Id == 0)
            {
                LorlarenMessageBox.LorlarenBox.Show("Selecione um registro para continuar", "Nenhum registro selecionada");
                return;
            }
            // The caller reads Tag after ShowDialog returns, as Button_Click does with the lookup
            // windows.
            Tag = contexto.SacSelecionado;
            Close();
        }
        private void BtnCarrregar_Click(object sender, RoutedEventArgs e)
        {
            Sac_ViewModel contexto = (Sac_ViewModel)DataContext;
            if (contexto.SacSelecionado is null || contexto.SacSelecionado.Id == 0)
            {
                LorlarenMessageBox.LorlarenBox.Show("Selecione um registro para continuar", "Nenhum registro selecionada");
                return;
            }
            // The listing stays open while the selected record is passed to a new
            // SacCadastro_Window tab.
            PantherTabs.Instancia.AbrirAba(typeof(SacCadastro_Window), null, contexto.SacSelecionado);
        }

        private void BtnSair_Click(object sender, RoutedEventArgs e)
        {
            // Clearing Tag tells the caller that no record was chosen.
            Tag = null;
            Close();
        }
    }
}
