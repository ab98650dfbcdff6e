/*
 * Edit form for one Similaridade record, opened as a tab or as a plain window. OnInitialized
 * builds the view model, hooks its after-command event, and runs InicializarCommand with the
 * record that PantherTabs left in LastTag. Escape asks before discarding and F5 saves. After each
 * command the handler warns on failure, and a successful save closes the form the same way a
 * confirmed cancel does.
 */
#nullable disable
using MahApps.Metro.Controls;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using LorlarenMessageBox;
using Lorlaren.Tools;
using Lorlaren.UI.Desktop.Shared;
using Lorlaren.UI.ViewModel;

namespace Lorlaren.UI.Desktop.Window;
public partial class SimilaridadeCadastro_Window : MetroWindow, IPantherWindow
{
    public SimilaridadeCadastro_Window()
    {
        InitializeComponent();
    }
    public void OnInitialized(object sender, RoutedEventArgs e)
    {
        FuncoesDesktop.SetarFoco(Txtnome);

        Similaridade_ViewModel viewModel = new();
        // Subscribed before InicializarCommand runs, so a failed initialization already reaches
        // DepoisExecutarComando and shows its warning.
        viewModel.DepoisExecutarComando += DepoisExecutarComando;
        DataContext = viewModel;
        // LastTag is cast directly, so it must hold a Similaridade or null; any other type throws
        // InvalidCastException here.
        viewModel.InicializarCommand.Execute((Core.Model.Similaridade)PantherTabs.Instancia.LastTag);
    }
    public void PantherPreviewKeyDown(object sender, KeyEventArgs e)
    {
        // Handled is set first and reset only in the last branch, so keys other than Escape and F5
        // keep travelling to other handlers.
        e.Handled = true;
        if (e.Key == Key.Escape)
            BtnCancelar_Click(sender, e);
        else if (e.Key == Key.F5)
            (DataContext as Similaridade_ViewModel).SalvarCommand.Execute(null);
        else e.Handled = false;
    }
    public string AbaUuid { get; set; }
    public List<string> AbasAguardando { get; set; }
    /// <summary>
    /// The form opens no child tabs, so other tabs closing needs no reaction.
    /// </summary>
    public void AoFecharUmaAba(object sender, EventArgs e)
    {
    }
    private void DepoisExecutarComando(object sender, EventArgs e)
    {
        var viewModel = (Similaridade_ViewModel)sender;
        // A command the view model marks as cancelled shows no warning, even though Sucesso is
        // false.
        if (!viewModel.ComandoCancelado && !viewModel.Sucesso)
        {
            LorlarenBox.Show(viewModel.RespostaComando, "Processo não executado", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }
        // Only a successful save closes the form; other commands leave it open.
        if (viewModel.ComandoExecutado == viewModel.SalvarCommand && viewModel.Sucesso)
        {
            // Invoke runs the close on the UI dispatcher thread and blocks the caller until it
            // finishes.
            Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
            {
                // Without a tab id the window itself is closed; otherwise PantherTabs closes the
                // tab that hosts it.
                if (Funcoes.IsNull(AbaUuid))
                    Close();
                else
                    PantherTabs.Instancia.FecharAba(AbaUuid);
            }));
        }
    }
    private void BtnCancelar_Click(object sender, RoutedEventArgs e)
    {
        // Anything other than Yes leaves the form open with its edits intact.
        if (LorlarenBox.Show("Deseja cancelar a edição (as informações alteradas serão perdidadas)?", "Cancelar Operação", MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
        {
            if (Funcoes.IsNull(AbaUuid))
                Close();
            else
                PantherTabs.Instancia.FecharAba(AbaUuid);
        }
    }
}
