/*
 * Once initialized, the window builds a DfeTerceiro_ViewModel as its data context, gives it the
 * Dfe held in PantherTabs.Instancia.LastTag and immediately runs its conversion command. Only the
 * view model's after-command event has an effect: it shows the command's reply when the command
 * reports failure. The key and tab-closing handlers just return.
 */
using MahApps.Metro.Controls;
using Lorlaren.Core;
using Lorlaren.UI.Desktop.Shared;
using Lorlaren.UI.ViewModel;
using System;
using System.Windows;
using System.Windows.Input;

namespace Lorlaren.UI.Desktop.Window
{
    public partial class DfeItemConvertido_Window : MetroWindow, IPantherWindow
    {
        public string AbaUuid { get; set; }
        public System.Collections.Generic.List<string> AbasAguardando { get; set; }

        public DfeItemConvertido_Window()
        {
            InitializeComponent();
        }

        public void OnInitialized(object sender, RoutedEventArgs e)
        {
            var vmDfeTerceiro = new DfeTerceiro_ViewModel();

            // Subscribe before executing the command so that a failure from the conversion run
            // below is still reported.
            vmDfeTerceiro.AntesExecutarComando += AntesExecutarComando;
            vmDfeTerceiro.DepoisExecutarComando += DepoisExecutarComando;

            this.DataContext = vmDfeTerceiro;

            // The cast throws if LastTag holds anything other than a Dfe; a null LastTag passes
            // through unchanged.
            vmDfeTerceiro.DfeSelecionado = (Core.Model.Dfe)PantherTabs.Instancia.LastTag;
            vmDfeTerceiro.AplicarConversoesCommand.Execute(null);

            return;
        }

        public void PantherPreviewKeyDown(object sender, KeyEventArgs e)
        {
            return;
        }

        public void AoFecharUmaAba(object sender, EventArgs e)
        {
            return;
        }

        private void AntesExecutarComando(object sender, EventArgs e)
        {
            return;
        }

        private void DepoisExecutarComando(object sender, EventArgs e)
        {
            var vmDfe = (DfeTerceiro_ViewModel)sender;
            var mensagemRetorno = vmDfe.RespostaComando;

            // On success nothing is shown.
            if (vmDfe.Sucesso == false)
            {
                LorlarenMessageBox.LorlarenBox.Show(mensagemRetorno, "Falha ao executar", MessageBoxButton.OK, MessageBoxImage.Exclamation);

                return;
            }
        }
    }
}
