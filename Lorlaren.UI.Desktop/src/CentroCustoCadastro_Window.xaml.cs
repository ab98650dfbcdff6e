/*
 * Edits a CentroCusto record, either inside a tab or as a standalone window. OnInitialized creates
 * the view model, hooks its post-command event and passes PantherTabs.Instancia.LastTag to
 * InicializarCommand. F5 runs SalvarCommand and Escape asks to cancel. A successful save or a
 * confirmed cancel closes the tab through FecharAba when AbaUuid is set, and otherwise closes the
 * window.
 */
using MahApps.Metro.Controls;
using Lorlaren.UI.Desktop.Shared;
using Lorlaren.UI.ViewModel;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace Lorlaren.UI.Desktop.Window
{
    public partial class CentroCustoCadastro_Window : MetroWindow, IPantherWindow
    {
        public CentroCustoCadastro_Window()
        {
            InitializeComponent();
        }
        public void OnInitialized(object sender, RoutedEventArgs e)
        {
            FuncoesDesktop.SetarFoco(Txtnome);
            var contexto = new CentroCusto_ViewModel();
            contexto.DepoisExecutarComando += DepoisExecutarComando;
            DataContext = contexto;
            // The direct cast lets null through but throws if LastTag holds any object that is not
            // a CentroCusto.
            contexto.InicializarCommand.Execute((CentroCusto)PantherTabs.Instancia.LastTag);
        }
        public void PantherPreviewKeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = true;
            // Handled is cleared again for every key besides Escape and F5, so only these two are
            // consumed.
            if (e.Key == Key.Escape) BtnCancelar_Click(sender, e);
            else if (e.Key == Key.F5) (DataContext as CentroCusto_ViewModel).SalvarCommand.Execute(null);
            else e.Handled = false;
        }

        public string AbaUuid { get; set; }
        public List<string> AbasAguardando { get; set; }

        public void AoFecharUmaAba(object sender, EventArgs e)
        {
        }
        /// <summary>
        /// Only a failure that was not cancelled shows a message. Of the successful commands, only
        /// SalvarCommand closes the editor; the others leave it open.
        /// </summary>
        private void DepoisExecutarComando(object sender, EventArgs e)
        {
            var contexto = (CentroCusto_ViewModel)sender;
            if (!contexto.ComandoCancelado && !contexto.Sucesso)
            {
                LorlarenMessageBox.LorlarenBox.Show(contexto.RespostaComando, "Processo não executado", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }
            if (contexto.ComandoExecutado == contexto.SalvarCommand && contexto.Sucesso)
            {
                // The close runs through the UI dispatcher at Background priority, so it happens
                // after pending higher-priority work.
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                {
                    if (Funcoes.IsNull(AbaUuid)) this.Close(); else PantherTabs.Instancia.FecharAba(AbaUuid);
                }));
            }
        }
        private void BtnCancelar_Click(object sender, RoutedEventArgs e)
        {
            // Anything but Yes keeps the editor open with its unsaved changes.
            if (LorlarenMessageBox.LorlarenBox.Show("Deseja cancelar a edição (as informações alteradas serão perdidadas)?", "Cancelar Operação", MessageBoxButton.YesNo, MessageBoxImage.Asterisk) == MessageBoxResult.Yes)
            {
                if (Funcoes.IsNull(AbaUuid)) this.Close(); else PantherTabs.Instancia.FecharAba(AbaUuid);
            }
        }
    }
}
