/*
 * Search list for Similaridade records with two modes chosen by AbaUuid. With a tab id it shows
 * register, edit and delete buttons and opens SimilaridadeCadastro_Window tabs. Without one it
 * shows select and exit, and puts the chosen record in Tag before closing. View-model hooks
 * confirm deletes and keep the selected row across a search by remembering its id before the
 * search and finding it again afterwards. Edit tabs opened from here are tracked in
 * AbasAguardando, and when one closes the list searches again.
 */
#nullable disable
using MahApps.Metro.Controls;
using System.Windows;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.Windows.Controls;
using LorlarenMessageBox;
using Lorlaren.UI.Desktop.Shared;
using Lorlaren.UI.ViewModel;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using Lorlaren.Business;

namespace Lorlaren.UI.Desktop.Window;
public partial class SimilaridadeListagem_Window : MetroWindow, IPantherWindow
{
    /// <summary>
    /// Must be set before OnInitialized runs; a non-empty value becomes the view model's
    /// ParametroBusca and starts a search at once.
    /// </summary>
    public string TextoPesquisa { get; set; }
    public SimilaridadeListagem_Window()
    {
        InitializeComponent();
    }
    public void OnInitialized(object sender, RoutedEventArgs e)
    {
        // Tab mode shows the three editing buttons and hides select and exit, and selection mode
        // does the reverse.
        BtnCadastrar.Visibility = !Funcoes.IsNull(AbaUuid) ? Visibility.Visible : Visibility.Collapsed;
        BtnAlterar.Visibility = !Funcoes.IsNull(AbaUuid) ? Visibility.Visible : Visibility.Collapsed;
        BtnExcluir.Visibility = !Funcoes.IsNull(AbaUuid) ? Visibility.Visible : Visibility.Collapsed;
        BtnSelecionar.Visibility = Funcoes.IsNull(AbaUuid) ? Visibility.Visible : Visibility.Collapsed;
        BtnSair.Visibility = Funcoes.IsNull(AbaUuid) ? Visibility.Visible : Visibility.Collapsed;

        // A user with view permission but no change permission gets the edit button relabelled
        // Visualizar; it still opens the same form.
        if (!Sessao.Current.PermiteAcesso(NivelAcessoBll.NivSimilaridadeAlterar) && Sessao.Current.PermiteAcesso(NivelAcessoBll.NivSimilaridadeVisualizar))
        {
            BtnAlterar_Icone.Kind = MaterialDesignThemes.Wpf.PackIconKind.Eye;
            BtnAlterar_Texto.Text = "Visualizar";
        }

        DataContext = new Similaridade_ViewModel();

        (DataContext as Similaridade_ViewModel).AntesExecutarComando += AntesExecutarComando;
        (DataContext as Similaridade_ViewModel).DepoisExecutarComando += DepoisExecutarComando;

        // Created before the tab-close handler is attached, because AoFecharUmaAba reads this
        // list.
        AbasAguardando = [];
        // The PantherTabs handler is detached in AoFecharUmaAba when this list's own tab closes.
        PantherTabs.Instancia.AoFecharUmaAba += AoFecharUmaAba;

        (DataContext as Similaridade_ViewModel).ParametroBusca = TextoPesquisa;
        if (!Funcoes.IsNull(TextoPesquisa))
            (DataContext as Similaridade_ViewModel).PesquisarCommand.Execute(null);

        FuncoesDesktop.SetarFoco(TxtPesquisa);
    }
    public void PantherPreviewKeyDown(object sender, KeyEventArgs e)
    {
        e.Handled = true;
        // F5 goes through BtnCadastrar_Click, which returns while the button is hidden, so in
        // selection mode F5 does nothing.
        if (e.Key == Key.F5)
            BtnCadastrar_Click(BtnCadastrar, e);
        else if (e.Key == Key.F6 && BtnSelecionar.IsEnabled && BtnSelecionar.IsVisible)
            BtnSelecionar_Click(BtnSelecionar, e);
        else if (e.Key == Key.Escape && BtnSair.IsEnabled && BtnSair.IsVisible)
            BtnSair_Click(BtnSair, e);
        else e.Handled = false;
    }
    public string AbaUuid { get; set; }
    public List<string> AbasAguardando { get; set; }
    public void AoFecharUmaAba(object sender, EventArgs e)
    {
        // The closing tab is this list itself, so it stops listening to tab closes.
        if ((e as PantherEventArgs).Texto == AbaUuid)
        {
            PantherTabs.Instancia.AoFecharUmaAba -= AoFecharUmaAba;
            return;
        }
        var aba = ((PantherEventArgs)e).Texto;
        // Only tabs opened from this list trigger a refresh, and each id is removed after its
        // refresh.
        if (AbasAguardando.Contains(aba))
        {
            (DataContext as Similaridade_ViewModel).PesquisarCommand.Execute(null);
            AbasAguardando.Remove(aba);
            FuncoesDesktop.SetarFoco(TxtPesquisa);
        }
    }
    /// <summary>
    /// Id of the row that was selected before the last search; -1 means none is remembered.
    /// </summary>
    private int _SimilaridadeId = -1;
    private void AntesExecutarComando(object sender, EventArgs e)
    {
        var viewModel = (Similaridade_ViewModel)sender;
        if (viewModel.ComandoExecutado == viewModel.ExcluirCommand)
        {
            // A record with Id 0 counts as no selection, and the command is cancelled before any
            // confirmation is asked.
            if (viewModel.SimilaridadeSelecionada is null || viewModel.SimilaridadeSelecionada.Id == 0)
            {
                LorlarenBox.Show("Selecione um produto similar para continuar", "Nenhum produto similar selecionado", MessageBoxButton.OK, MessageBoxImage.Warning);
                viewModel.ComandoCancelado = true;
            }

            // ComandoCancelado stays true unless the user answers Yes.
            if (!viewModel.ComandoCancelado)
                viewModel.ComandoCancelado = LorlarenBox.Show($"Você realmente deseja excluir o produto similar \"{viewModel.SimilaridadeSelecionada.Nome}\"?", "Excluir", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes;
        }
        else if (viewModel.ComandoExecutado == viewModel.PesquisarCommand)
        {
            // Any previous id is cleared first, so a search with no valid selection falls back to
            // the first row afterwards.
            _SimilaridadeId = -1;
            if (viewModel.SimilaridadeSelecionada?.Id > 0)
                _SimilaridadeId = viewModel.SimilaridadeSelecionada.Id;

            // Selection is cleared before the list is replaced; DepoisExecutarComando restores it
            // from _SimilaridadeId.
            viewModel.SimilaridadeSelecionada = null;
        }
    }
    private void DepoisExecutarComando(object sender, EventArgs e)
    {
        var viewModel = (Similaridade_ViewModel)sender;
        // Cancelled deletes and searches skip both the warning and the follow-up below.
        if (viewModel.ComandoCancelado) return;
        if (!viewModel.Sucesso)
            LorlarenBox.Show(viewModel.RespostaComando, "Processo não executado", MessageBoxButton.OK, MessageBoxImage.Warning);

        // After a delete that was not cancelled the list is searched again, even when the delete
        // failed and its warning was shown.
        if (viewModel.ComandoExecutado == viewModel.ExcluirCommand)
        {
            if (!viewModel.ComandoCancelado)
                viewModel.PesquisarCommand.Execute(sender);
        }
        else if (viewModel.ComandoExecutado == viewModel.PesquisarCommand)
        {
            if (_SimilaridadeId != -1)
            {
                // Example: with row 42 selected, the search stores 42, and Find selects it again;
                // if 42 is no longer in the results, Find returns null and nothing is selected.
                viewModel.SimilaridadeSelecionada = viewModel.Similaridades.Find(si => si.Id == _SimilaridadeId);
            }
            else if (viewModel.Similaridades.Any())
                viewModel.SimilaridadeSelecionada = viewModel.Similaridades.First();
        }
    }
    private void TxtPesquisa_KeyDown(object sender, KeyEventArgs e)
    {
        // Ctrl+Enter in the search box moves focus into the grid, but only when there are results.
        if (sender == TxtPesquisa && e.KeyboardDevice.Modifiers == ModifierKeys.Control && e.Key == Key.Return && GradeResultado.Items.Count > 0)
        {
            GradeResultado.Focus();
            // The current cell is set to the first column of the first row, and an edit is started
            // and committed at once on that cell.
            GradeResultado.CurrentCell = new DataGridCellInfo(GradeResultado.Items[0], GradeResultado.Columns[0]);
            GradeResultado.BeginEdit();
            GradeResultado.CommitEdit();
            e.Handled = true;
        }
    }
    /// <summary>
    /// Also wired to the edit button; sender tells the cases apart, and only the visibility of
    /// BtnCadastrar is checked.
    /// </summary>
    private void BtnCadastrar_Click(object sender, RoutedEventArgs e)
    {
        if (!BtnCadastrar.IsEnabled || !BtnCadastrar.IsVisible) return;

        var viewModel = (Similaridade_ViewModel)DataContext;
        Similaridade similaridadeAtual = null;
        // For editing, the selected record is passed to the new tab; for a new record null is
        // passed.
        if (sender == BtnAlterar)
        {
            similaridadeAtual = viewModel.SimilaridadeSelecionada;
            if (similaridadeAtual is null || similaridadeAtual.Id == 0)
            {
                LorlarenBox.Show("Selecione um registro para continuar", "Nenhum registro selecionada", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
        }
        // The returned tab id is stored so that closing that tab refreshes this list.
        var uuid = PantherTabs.Instancia.AbrirAba(typeof(SimilaridadeCadastro_Window), null, similaridadeAtual);
        AbasAguardando.Add(uuid);
    }
    private void DataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        // A double-click selects a row only in selection mode.
        if (BtnSelecionar.IsEnabled && BtnSelecionar.IsVisible)
            BtnSelecionar_Click(sender, e);
    }
    private void BtnSelecionar_Click(object sender, RoutedEventArgs e)
    {
        var similaridadeSelecionada = (DataContext as Similaridade_ViewModel).SimilaridadeSelecionada;
        if (similaridadeSelecionada is null || similaridadeSelecionada.Id == 0)
        {
            LorlarenBox.Show("Selecione um registro para continuar", "Nenhum registro selecionada", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }
        // Tag carries the chosen record back to whoever opened this window, and BtnSair_Click sets
        // it to null.
        Tag = similaridadeSelecionada;
        Close();
    }
    private void BtnSair_Click(object sender, RoutedEventArgs e)
    {
        Tag = null;
        Close();
    }
}
