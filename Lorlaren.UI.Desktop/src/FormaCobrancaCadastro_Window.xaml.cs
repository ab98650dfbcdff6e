/*
 * Edit form for a FormaCobranca record that runs either as a standalone window or inside a tab.
 * OnInitialized creates the view model, subscribes to its after-command event and initializes it
 * with the last tag stored by PantherTabs. Saving, through F5 or the view model's own bindings,
 * ends in DepoisExecutarComando, which either reports a failure or closes the form. AbaUuid
 * decides whether closing means Close() or closing the tab.
 */
namespace Lorlaren.UI.Desktop.Window
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Input;
    using MahApps.Metro.Controls;
    using LorlarenMessageBox;
    using Lorlaren.Core.Model;
    using Lorlaren.Tools;
    using Lorlaren.UI.Desktop.Shared;
    using Lorlaren.UI.ViewModel;

    /// <summary>
    /// Lógica interna para FormaCobrancaCadastro_Window.xaml
    /// </summary>
    public partial class FormaCobrancaCadastro_Window : MetroWindow, IPantherWindow
    {
        #region + Construtor +

        public FormaCobrancaCadastro_Window()
        {
            InitializeComponent();
        }

        #endregion

        #region + Eventos Tela +

        public void OnInitialized(object sender, RoutedEventArgs e)
        {
            FuncoesDesktop.SetarFoco(Txtnome);

            FormaCobranca_ViewModel _vm = new FormaCobranca_ViewModel();
            // The handler is attached before InicializarCommand executes, so any after-command
            // notification from initialization already reaches this window.
            _vm.DepoisExecutarComando += DepoisExecutarComando;
            this.DataContext = _vm;

            // This is a direct cast: a null tag passes through as null, while a tag of any other
            // type throws InvalidCastException.
            var tag = (FormaCobranca)PantherTabs.Instancia.LastTag;
            _vm.InicializarCommand.Execute(tag);
        }

        public void PantherPreviewKeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = true; // Define o evento como já tratado

            // Handled is reset only in the fallback branch, so Escape and F5 are consumed here and
            // every other key continues to the focused control.
            if (e.Key == Key.Escape)
            {
                BtnCancelar_Click(sender, e);
            }
            else if (e.Key == Key.F5)
            {
                var _vm = this.DataContext as FormaCobranca_ViewModel;
                _vm.SalvarCommand.Execute(null);
            }
            else
            {
                e.Handled = false; // Desta forma, a sinalização indica que não existe tratativa para a tecla indica neste evento
            }
        }

        #endregion

        #region + Tratar Abas +

        public string AbaUuid { get; set; }
        public List<string> AbasAguardando { get; set; }
        public void AoFecharUmaAba(object sender, EventArgs e)
        {

        }

        #endregion

        #region + Eventos da janelas +

        private void DepoisExecutarComando(object sender, EventArgs e)
        {
            var _vm = (FormaCobranca_ViewModel)sender;

            // A cancelled command ends silently. Only a failure that was not cancelled shows the
            // RespostaComando text, and the early return keeps the closing logic from running.
            if (!_vm.ComandoCancelado && !_vm.Sucesso)
            {
                LorlarenBox.Show(_vm.RespostaComando, "Processo não executado", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            if (_vm.ComandoExecutado == _vm.SalvarCommand && _vm.Sucesso)
            {
                // Closing is queued on the dispatcher at Background priority, which lets pending
                // higher-priority UI work finish before the window or tab goes away.
                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(delegate ()
                {
                    if (Funcoes.IsNull(AbaUuid))
                    {
                        Close();
                    }
                    else
                    {
                        PantherTabs.Instancia.FecharAba(AbaUuid);
                    }
                }));
            }
        }

        private void BtnCancelar_Click(object sender, RoutedEventArgs e)
        {
            // Cancelling always asks for confirmation, and only Yes closes. As after a save, a
            // null AbaUuid closes the standalone window and a set one closes the tab.
            var resultado = LorlarenBox.Show("Deseja cancelar a edição (as informações alteradas serão perdidadas)?", "Cancelar Operação", MessageBoxButton.YesNo, MessageBoxImage.Asterisk);

            if (resultado == MessageBoxResult.Yes)
            {
                if (Funcoes.IsNull(AbaUuid))
                {
                    Close();
                }
                else
                {
                    PantherTabs.Instancia.FecharAba(AbaUuid);
                }
            }
        }

        #endregion
    }
}
