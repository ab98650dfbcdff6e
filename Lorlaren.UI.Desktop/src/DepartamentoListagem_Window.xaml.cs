/*
 * Lists Departamento records in two modes chosen by AbaUuid: inside a tab it offers create, edit
 * and delete, and with AbaUuid null it acts as a chooser with select and exit.
 * AntesExecutarComando confirms deletions and remembers the selected id before a search.
 * DepoisExecutarComando reports failures, searches again after a delete and restores the selection
 * after a search. Edit tabs opened from here are tracked in AbasAguardando, and the list is
 * searched again when PantherTabs reports one of them closed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Lorlaren.Business;
using Lorlaren.Core.Model;

using Lorlaren.Tools;
using Lorlaren.UI.Desktop.Shared;

using Lorlaren.UI.ViewModel;
using MahApps.Metro.Controls;
using MaterialDesignThemes.Wpf;

namespace Lorlaren.UI.Desktop.Window
{
  /// <summary>
  /// Interação lógica para DepartamentoListagem_Window.xam
  /// </summary>
  public partial class DepartamentoListagem_Window : MetroWindow, IPantherWindow
  {
    /// <summary>
    /// Id selected before the last search, or -1 when there is nothing to restore.
    /// </summary>
    private int _DepartamentoId = -1;

    public DepartamentoListagem_Window()
    {
      InitializeComponent();
    }

    public String TextoPesquisa { get; set; }

    public void OnInitialized(Object sender, RoutedEventArgs e)
    {

      // With a tab id only the maintenance buttons show. Without one only select and exit show,
      // which the F6, Escape and double-click handlers check before acting.
      BtnCadastrar.Visibility = !AbaUuid.IsNull() ? Visibility.Visible : Visibility.Collapsed;
      BtnAlterar.Visibility = !AbaUuid.IsNull() ? Visibility.Visible : Visibility.Collapsed;
      BtnExcluir.Visibility = !AbaUuid.IsNull() ? Visibility.Visible : Visibility.Collapsed;

      BtnSelecionar.Visibility = AbaUuid.IsNull() ? Visibility.Visible : Visibility.Collapsed;
      BtnSair.Visibility = AbaUuid.IsNull() ? Visibility.Visible : Visibility.Collapsed;

      // A user who may view but not alter still gets the alter button, relabelled as view with an
      // eye icon.
      if (!Sessao.Current.PermiteAcesso(NivelAcessoBll.NivDepartamentoAlterar) && Sessao.Current.PermiteAcesso(NivelAcessoBll.NivDepartamentoVisualizar))
      {
        BtnAlterar_Icone.Kind = PackIconKind.Eye;
        BtnAlterar_Texto.Text = "Visualizar";
      }

      DataContext = new Departamento_ViewModel();
      (DataContext as Departamento_ViewModel).AntesExecutarComando += AntesExecutarComando;
      (DataContext as Departamento_ViewModel).DepoisExecutarComando += DepoisExecutarComando;
      AbasAguardando = new List<string>();

      // The handler unsubscribes itself when this window's own tab is the one closed.
      PantherTabs.Instancia.AoFecharUmaAba += AoFecharUmaAba;
      (DataContext as Departamento_ViewModel).ParametroBusca = TextoPesquisa;

      if (!TextoPesquisa.IsNull())
      {
        (DataContext as Departamento_ViewModel).PesquisarCommand.Execute(null);
      }

      TxtPesquisa.SetarFoco();
    }

    public void PantherPreviewKeyDown(object sender, KeyEventArgs e)
    {
      // Handled is cleared only when no key matched, so F5, F6 and Escape are consumed even when
      // their button is hidden or disabled.
      e.Handled = true;
      if (e.Key == Key.F5)
      {
        BtnCadastrar_Click(BtnCadastrar, e);
        return;
      }

      if (e.Key == Key.F6)
      {
        if (BtnSelecionar.IsEnabled && BtnSelecionar.IsVisible)
          BtnSelecionar_Click(BtnSelecionar, e);
        return;
      }

      if (e.Key == Key.Escape)
      {
        if (BtnSair.IsEnabled && BtnSair.IsVisible)
          BtnSair_Click(BtnSair, e);
        return;
      }

      e.Handled = false;
    }

    public string AbaUuid { get; set; }
    public List<string> AbasAguardando { get; set; }
    public void AoFecharUmaAba(object sender, EventArgs e)
    {
      if ((e as PantherEventArgs).Texto == AbaUuid)
      {
        PantherTabs.Instancia.AoFecharUmaAba -= AoFecharUmaAba;
        return;
      }
      // A closed edit tab opened from this list triggers a fresh search, is dropped from the list
      // and returns focus to the search box.
      String id = ((PantherEventArgs) e).Texto;
      if (AbasAguardando.Contains(id))
      {
        (DataContext as Departamento_ViewModel).PesquisarCommand.Execute(null);
        AbasAguardando.Remove(id);
        TxtPesquisa.SetarFoco();
      }
    }

    private void AntesExecutarComando(object sender, EventArgs e)
    {
      var vm = (Departamento_ViewModel) sender;
      // Deletion is cancelled unless a record with non-zero Id is selected and the user answers
      // Yes.
      if (vm.ComandoExecutado == vm.ExcluirCommand)
      {
        if (vm.DepartamentoSelecionado == null || vm.DepartamentoSelecionado.Id == 0)
        {
          LorlarenMessageBox.LorlarenBox.Show("Selecione uma departamento para continuar", "Nenhuma departamento selecionada", MessageBoxButton.OK, MessageBoxImage.Warning);
          vm.ComandoCancelado = true;
        }

        if (!vm.ComandoCancelado)
        {
          vm.ComandoCancelado = (LorlarenMessageBox.LorlarenBox.Show("Você realmente deseja excluir a departamento \"" + vm.DepartamentoSelecionado.Nome + "\"?", "Excluir", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes);
        }
        return;
      }
      if (vm.ComandoExecutado == vm.PesquisarCommand)
      {
        // Saves the selection before the search clears it: a selected Id of 7 is stored and looked
        // up again afterwards, while no selection or Id 0 leaves -1.
        _DepartamentoId = -1;
        if (vm.DepartamentoSelecionado?.Id > 0)
        {
          _DepartamentoId = vm.DepartamentoSelecionado.Id;
        }

        vm.DepartamentoSelecionado = null;
      }
    }

    private void DepoisExecutarComando(object sender, EventArgs e)
    {
      var vm = (Departamento_ViewModel) sender;
      if (vm.ComandoCancelado)
        return;

      // A failure is reported without returning, so the branches below still run.
      if (!vm.Sucesso)
      {
        LorlarenMessageBox.LorlarenBox.Show(vm.RespostaComando, "Processo não executado", MessageBoxButton.OK, MessageBoxImage.Warning);
      }

      if (vm.ComandoExecutado == vm.ExcluirCommand)
      {
        if (!vm.ComandoCancelado)
        {
          // A delete that was not cancelled is followed by a new search to refresh the grid.
          vm.PesquisarCommand.Execute(sender);
        }
        return;
      }

      if (vm.ComandoExecutado == vm.PesquisarCommand)
      {
        // The remembered Id is looked up again. With -1, the first item is selected when the list
        // is not empty.
        if (_DepartamentoId != -1)
        {
          vm.DepartamentoSelecionado = vm.Departamentos.Find(cid => cid.Id == _DepartamentoId);
        }
        else if (vm.Departamentos.GetEnumerator().MoveNext())
        {
          vm.DepartamentoSelecionado = vm.Departamentos.First();
        }
      }
    }

    private void BtnCadastrar_Click(object sender, RoutedEventArgs e)
    {
      // BtnCadastrar and BtnAlterar share the same visibility, so this guard blocks F5 and clicks
      // outside tab mode.
      if (!BtnCadastrar.IsEnabled || !BtnCadastrar.IsVisible)
        return;
      var vm = DataContext as Departamento_ViewModel;
      Departamento registro = null;
      // With BtnAlterar as sender the selected record, with a non-zero Id, is opened. Any other
      // sender opens the form with a null record.
      if (sender == BtnAlterar)
      {
        registro = vm.DepartamentoSelecionado;
        if (registro == null || registro.Id == 0)
        {
          LorlarenMessageBox.LorlarenBox.Show("Selecione um registro para continuar", "Nenhum registro selecionada", MessageBoxButton.OK, MessageBoxImage.Warning);
          return;
        }
      }

      var aba = PantherTabs.Instancia.AbrirAba(typeof(DepartamentoCadastro_Window), null, registro, null);
      // Keeping the new tab's id lets AoFecharUmaAba refresh this list when that tab closes.
      AbasAguardando.Add(aba);
    }

    private void DataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
      if (BtnSelecionar.IsEnabled && BtnSelecionar.IsVisible)
      {
        BtnSelecionar_Click(sender, e);
      }
    }

    private void BtnSelecionar_Click(object sender, RoutedEventArgs e)
    {
      var registro = (DataContext as Departamento_ViewModel).DepartamentoSelecionado;
      if (registro == null || registro.Id == 0)
      {
        LorlarenMessageBox.LorlarenBox.Show("Selecione um registro para continuar", "Nenhum registro selecionada", MessageBoxButton.OK, MessageBoxImage.Warning);
        return;
      }

      // The chosen record is left in Tag for the opener. BtnSair_Click leaves null there instead.
      Tag = registro;
      Close();
    }

    private void BtnSair_Click(object sender, RoutedEventArgs e)
    {
      Tag = null;
      Close();
    }

    private void TxtPesquisa_KeyDown(object sender, KeyEventArgs e)
    {
      if (sender == TxtPesquisa)
      {
        // Ctrl+Enter, with Control as the only modifier, moves from the search box into a
        // non-empty grid at the first row's first column.
        if (e.KeyboardDevice.Modifiers == ModifierKeys.Control && e.Key == Key.Return && GradeResultado.Items.Count > 0)
        {
          GradeResultado.Focus();
          GradeResultado.CurrentCell = new DataGridCellInfo(GradeResultado.Items[0], GradeResultado.Columns[0]);
          GradeResultado.BeginEdit();
          GradeResultado.CommitEdit();
          e.Handled = true;
        }
      }
    }
  }
}
