/*
 * Edit form for one NaturezaOperacao, bound to a NaturezaOperacao_ViewModel. On start,
 * PantherTabs.Instancia.LastTag is passed to InicializarCommand as the record to edit. After a
 * successful save, the window closes itself, or asks PantherTabs to close its tab when AbaUuid is
 * set. Escape asks before cancelling and F5 saves.
 */
using MahApps.Metro.Controls;
using Lorlaren.Tools;
using Lorlaren.Core.Model;
using Lorlaren.UI.Desktop.Shared;
using Lorlaren.UI.ViewModel;
using LorlarenMessageBox;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace Lorlaren.UI.Desktop.Window
{
    /// <summary>
    /// Interação lógica para NaturezaOperacaoCadastro_Window.xam
    /// </summary>
    public partial class NaturezaOperacaoCadastro_Window : MetroWindow, IPantherWindow
    {
        public NaturezaOperacaoCadastro_Window()
        {
            InitializeComponent();
        }
        public void OnInitialized(object sender, RoutedEventArgs e)
        {
            FuncoesDesktop.SetarFoco(CmbEntradaSaida);

            NaturezaOperacao_ViewModel vm = new NaturezaOperacao_ViewModel();
            vm.DepoisExecutarComando += DepoisExecutarComando;
            DataContext = vm;
            // LastTag is cast directly, so it must be null or a NaturezaOperacao; any other type
            // throws InvalidCastException here.
            vm.InicializarCommand.Execute((NaturezaOperacao)PantherTabs.Instancia.LastTag);
        }
        public void PantherPreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Handled is cleared in the final else so other keys reach the focused control.
            e.Handled = true;
            if (e.Key == Key.Escape)
            {
                BtnCancelar_Click(sender, e);
            }
            else if (e.Key == Key.F5)
            {
                (DataContext as NaturezaOperacao_ViewModel).SalvarCommand.Execute(null);
            }
            else
            {
                e.Handled = false;
            }
        }
        //Controle de Abas - INICIO
        public string AbaUuid { get; set; }
        public List<string> AbasAguardando { get; set; }
        /// <summary>
        /// Empty because this form opens no tabs of its own to wait for.
        /// </summary>
        public void AoFecharUmaAba(object sender, System.EventArgs e)
        {
        }
        //Controle de Abas - FIM

        private void DepoisExecutarComando(object sender, System.EventArgs e)
        {
            NaturezaOperacao_ViewModel vm = (NaturezaOperacao_ViewModel)sender;
            // A failed command that was not cancelled shows the view model's message and stops;
            // the form stays open for correction.
            if (!vm.ComandoCancelado && !vm.Sucesso)
            {
                LorlarenBox.Show(vm.RespostaComando, "Processo não executado", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            if (vm.ComandoExecutado == vm.SalvarCommand && vm.Sucesso)
            {
                //Retorna para thread primária
                System.Windows.Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, (System.Action)(() =>
                {
                    // Same rule as BtnCancelar_Click: a window without a tab id closes directly,
                    // and a tab is closed through PantherTabs.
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
            // Only Yes discards the edits; No leaves the form open unchanged.
            if (LorlarenBox.Show("Deseja cancelar a edição (as informações alteradas serão perdidadas)?", "Cancelar Operação",
                                  MessageBoxButton.YesNo, MessageBoxImage.Asterisk) == MessageBoxResult.Yes)
            {
                if (Funcoes.IsNull(AbaUuid))
                {
                    Close();
                    return;
                }
                PantherTabs.Instancia.FecharAba(AbaUuid);
            }
        }
    }
}
