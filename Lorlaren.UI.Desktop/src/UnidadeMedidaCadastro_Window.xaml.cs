/*
 * Edits a single unit of measure (UnidadeMedida) inside a MetroWindow whose logic lives in a
 * UnidadeMedida_ViewModel. OnInitialized creates the view model, subscribes to its
 * DepoisExecutarComando event and runs InicializarCommand with PantherTabs.Instancia.LastTag as
 * the record. Escape goes through the cancel confirmation and F5 runs SalvarCommand. After any
 * command, a failure that was not cancelled shows a warning, and a successful save closes either
 * the window or the tab registered under AbaUuid.
 */
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using Lorlaren.UI.Desktop.Shared;
using Lorlaren.UI.ViewModel;
using LorlarenMessageBox;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Lorlaren.UI.Desktop.Window
{
    /// <summary>
    /// Lógica interna para UnidadeMedidaCadastro_Window.xaml
    /// </summary>
    public partial class UnidadeMedidaCadastro_Window : MahApps.Metro.Controls.MetroWindow, IPantherWindow
    {
        public UnidadeMedidaCadastro_Window()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The handler is attached before InicializarCommand runs, so a DepoisExecutarComando
        /// raised by that first command already reaches this window.
        /// </summary>
        public void OnInitialized(object sender, RoutedEventArgs e)
        {
            FuncoesDesktop.SetarFoco(TxtSigla);

            this.DataContext = new UnidadeMedida_ViewModel();
            (this.DataContext as UnidadeMedida_ViewModel).DepoisExecutarComando += DepoisExecutarComando;

            (this.DataContext as UnidadeMedida_ViewModel).InicializarCommand.Execute(PantherTabs.Instancia.LastTag as UnidadeMedida); 
        }

        public void PantherPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Handled starts as true and stays true only for Escape and F5; every other key is
            // reset to false below so it keeps travelling to the focused control.
            e.Handled = true;
            if (e.Key == Key.Escape)
            {
                this.BtnCancelar_Click(sender, e);
                return;
            }
            else if (e.Key == Key.F5)
            {
                (this.DataContext as UnidadeMedida_ViewModel).SalvarCommand.Execute(null);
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
            UnidadeMedida_ViewModel _Vm = (UnidadeMedida_ViewModel)sender;

            // A cancelled command shows nothing, and a successful command other than SalvarCommand
            // falls through both checks without any effect.
            if (!_Vm.ComandoCancelado && !_Vm.Sucesso)
            {
                LorlarenBox.Show(_Vm.RespostaComando, "Processo não executado", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            if (_Vm.ComandoExecutado == _Vm.SalvarCommand && _Vm.Sucesso)
            {
                // The close is sent through the application dispatcher at Background priority
                // rather than run directly, which places it behind higher-priority dispatcher
                // work.
                System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                {
                    // Without a tab id the window closes itself; otherwise the tab is closed
                    // through PantherTabs by its id.
                    if (Funcoes.IsNull(this.AbaUuid)) { this.Close(); return; }
                    Shared.PantherTabs.Instancia.FecharAba(AbaUuid);
                }));

            }
        }

        #region Botoes
        private void BtnCancelar_Click(object sender, RoutedEventArgs e)
        {
            // Answering No leaves the window open with its edits intact.
            if (LorlarenBox.Show("Deseja cancelar a edição (as informações alteradas serão perdidadas)?",
                "Cancelar Operação", MessageBoxButton.YesNo, MessageBoxImage.Asterisk) == MessageBoxResult.Yes)
            {
                if (Funcoes.IsNull(this.AbaUuid)) { this.Close(); return; }
                Shared.PantherTabs.Instancia.FecharAba(AbaUuid);
            }
        }
        #endregion

    }
}
