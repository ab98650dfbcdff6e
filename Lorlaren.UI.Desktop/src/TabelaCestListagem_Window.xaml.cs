/*
 * Search-and-pick list for the CEST table. A combo bound to the private TipoFiltroCest enum picks
 * which field the text box searches. Before each search the text is copied, on the UI thread, into
 * the matching view-model search property, and the other two are cleared. Select and exit appear
 * only without a tab id, and the chosen row is returned in Tag before the window closes. Failed
 * commands show a warning, and the tab-close handler only detaches itself.
 */
#nullable disable
using MahApps.Metro.Controls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using LorlarenMessageBox;
using Lorlaren.UI.Desktop.Shared;
using Lorlaren.UI.ViewModel;

namespace Lorlaren.UI.Desktop.Window;
public partial class TabelaCestListagem_Window : MetroWindow, IPantherWindow
{
    /// <summary>
    /// Filter choices offered in CmbPesquisa; each carries a DescriptionAttribute label.
    /// </summary>
    private enum TipoFiltroCest
    {
        [Description("Nome/Descrição")]
        Nome,
        [Description("Número NCM")]
        Ncm,
        [Description("Número CEST")]
        Cest
    }

    public TabelaCestListagem_Window()
    {
        InitializeComponent();
    }
    public void OnInitialized(object sender, RoutedEventArgs e)
    {
        BtnSelecionar.Visibility = Funcoes.IsNull(AbaUuid) ? Visibility.Visible : Visibility.Collapsed;
        BtnSair.Visibility = Funcoes.IsNull(AbaUuid) ? Visibility.Visible : Visibility.Collapsed;

        DataContext = new TabelaCest_ViewModel();

        (DataContext as TabelaCest_ViewModel).AntesExecutarComando += AntesExecutarComando;
        (DataContext as TabelaCest_ViewModel).DepoisExecutarComando += DepoisExecutarComando;

        AbasAguardando = [];
        PantherTabs.Instancia.AoFecharUmaAba += AoFecharUmaAba;

        // All three enum values become the combo items, and Nome is preselected.
        CmbPesquisa.ItemsSource = Enum.GetValues(typeof(TipoFiltroCest)).Cast<TipoFiltroCest>();
        CmbPesquisa.SelectedItem = TipoFiltroCest.Nome;
        FuncoesDesktop.SetarFoco(TxtValor);
    }
    public void PantherPreviewKeyDown(object sender, KeyEventArgs e)
    {
        e.Handled = true;
        // F6 passes BtnSair as sender, but BtnSelecionar_Click ignores its sender.
        if (e.Key == Key.F6 && BtnSelecionar.IsEnabled && BtnSelecionar.IsVisible)
            BtnSelecionar_Click(BtnSair, e);
        else if (e.Key == Key.Escape && BtnSair.IsEnabled && BtnSair.IsVisible)
            BtnSair_Click(BtnSair, e);
        else e.Handled = false;
    }
    public string AbaUuid { get; set; }
    public List<string> AbasAguardando { get; set; }
    /// <summary>
    /// No child tabs are opened from here, so closing this window's own tab is the only case
    /// handled.
    /// </summary>
    public void AoFecharUmaAba(object sender, EventArgs e)
    {
        if ((e as PantherEventArgs).Texto == AbaUuid)
            PantherTabs.Instancia.AoFecharUmaAba -= AoFecharUmaAba;
    }
    private void AntesExecutarComando(object sender, EventArgs e)
    {
        var viewModel = (TabelaCest_ViewModel)sender;
        // Exactly one search property gets the text and the other two become null; for example,
        // with Ncm chosen and "2203" typed, NcmBusca is "2203" while CestBusca and NomeBusca are
        // null.
        if (viewModel.ComandoExecutado == viewModel.PesquisarCommand)
        {
            //Troca a thread para a thread principal
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
            {
                (sender as TabelaCest_ViewModel).CestBusca = (TipoFiltroCest)CmbPesquisa.SelectedItem == TipoFiltroCest.Cest ? TxtValor.Text : null;
                (sender as TabelaCest_ViewModel).NomeBusca = (int)(TipoFiltroCest)CmbPesquisa.SelectedItem == (int)TipoFiltroCest.Nome ? TxtValor.Text : null;
                (sender as TabelaCest_ViewModel).NcmBusca = (TipoFiltroCest)CmbPesquisa.SelectedItem == TipoFiltroCest.Ncm ? TxtValor.Text : null;
            }));
        }
    }
    private void DepoisExecutarComando(object sender, EventArgs e)
    {
        var viewModel = (TabelaCest_ViewModel)sender;
        if (viewModel.ComandoCancelado) return;
        // Only failures show a warning, and cancelled commands show nothing.
        if (!viewModel.Sucesso)
            LorlarenBox.Show(viewModel.RespostaComando, "Processo não executado", MessageBoxButton.OK, MessageBoxImage.Warning);
    }
    private void DataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        if (BtnSelecionar.IsEnabled && BtnSelecionar.IsVisible)
            BtnSelecionar_Click(sender, e);
    }
    private void BtnSelecionar_Click(object sender, RoutedEventArgs e)
    {
        var tabelaSelecionado = (DataContext as TabelaCest_ViewModel).TabelaSelecionada;
        // Unlike the Similaridade list, only null is rejected here, with no Id check.
        if (tabelaSelecionado is null)
        {
            LorlarenBox.Show("Selecione um registro para continuar", "Nenhum registro selecionada", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }
        Tag = tabelaSelecionado;
        Close();
    }
    private void BtnSair_Click(object sender, RoutedEventArgs e)
    {
        Tag = null;
        Close();
    }

    private void TxtValor_KeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Return && e.KeyboardDevice.Modifiers == ModifierKeys.Control && GradeResultado.Items.Count > 0)
        {
            // A row is selected first when none is, so SelectedIndex below is never -1 while the
            // grid has items.
            if (GradeResultado.SelectedItem is null)
                GradeResultado.SelectedItem = GradeResultado.Items[0];
            GradeResultado.Focus();
            // Moves the current cell to the first column of the selected row, then starts and
            // commits an edit on it.
            GradeResultado.CurrentCell = new DataGridCellInfo(GradeResultado.Items[GradeResultado.SelectedIndex], GradeResultado.Columns[0]);
            GradeResultado.BeginEdit();
            GradeResultado.CommitEdit();
            e.Handled = true;
        }
    }
}
