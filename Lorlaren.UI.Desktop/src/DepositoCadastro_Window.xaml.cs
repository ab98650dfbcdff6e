/*
 * Edit form for a Deposito, shown inside a PantherTabs tab or as a standalone window. On
 * initialisation a Deposito_ViewModel is created, its after-command event hooked, made the
 * DataContext and started with PantherTabs.Instancia.LastTag cast to Deposito. Escape routes to
 * the cancel prompt and F5 to the save command. After a successful save or a confirmed cancel, the
 * window closes itself if AbaUuid IsNull, or otherwise closes its tab through PantherTabs.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

using Lorlaren.Tools;

using Lorlaren.UI.Desktop.Shared;

using Lorlaren.UI.ViewModel;
using MahApps.Metro.Controls;


namespace Lorlaren.UI.Desktop.Window
{
  /// <summary>
  /// Interação lógica para DepositoCadastro_Window.xam
  /// </summary>
  public partial class DepositoCadastro_Window : MetroWindow, IPantherWindow
  {
    public DepositoCadastro_Window()
    {
      InitializeComponent();
    }

    public void OnInitialized(Object sender, RoutedEventArgs e)
    {
      Txtnome.SetarFoco();
      var vm = new Deposito_ViewModel();
      vm.DepoisExecutarComando += DepoisExecutarComando;
      DataContext = vm;
      vm.InicializarCommand.Execute((Core.Model.Deposito) PantherTabs.Instancia.LastTag);
    }

    public void PantherPreviewKeyDown(object sender, KeyEventArgs e)
    {
      // Only Escape and F5 are consumed: Handled is set up front and reset to false when neither
      // matched.
      e.Handled = true;
      if (e.Key == Key.Escape)
      {
        BtnCancelar_Click(sender, e);
        return;
      }

      if (e.Key == Key.F5)
      {
        (DataContext as ViewModel.Deposito_ViewModel).SalvarCommand.Execute(null);
        return;
      }
      e.Handled = false;
    }

    public string AbaUuid { get; set; }
    public List<string> AbasAguardando { get; set; }
    public void AoFecharUmaAba(object sender, EventArgs e)
    {

    }

    private void DepoisExecutarComando(object sender, EventArgs e)
    {
      var vm = (ViewModel.Deposito_ViewModel) sender;

      // An uncancelled failure shows RespostaComando and stops here, keeping the form open after a
      // failed save.
      if (!vm.ComandoCancelado && !vm.Sucesso)
      {
        LorlarenMessageBox.LorlarenBox.Show(vm.RespostaComando, "Processo não executado", MessageBoxButton.OK, MessageBoxImage.Warning);
        return;
      }

      if (vm.ComandoExecutado == vm.SalvarCommand)
      {
        // The close is invoked synchronously on the UI dispatcher at Background priority, so
        // higher-priority queued work runs first.
        if (vm.Sucesso)
          Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, (Action) (() =>
          {
            if (AbaUuid.IsNull())
            {
              Close();
              return;
            }
            PantherTabs.Instancia.FecharAba(AbaUuid);
          }));
      }
    }

    private void BtnCancelar_Click(object sender, RoutedEventArgs e)
    {
      if (LorlarenMessageBox.LorlarenBox.Show("Deseja cancelar a edição (as informações alteradas serão perdidadas)?", "Cancelar Operação", MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
      {
        if (AbaUuid.IsNull())
        {
          Close();
          return;
        }
        PantherTabs.Instancia.FecharAba(AbaUuid);
      }
    }
  }
}
