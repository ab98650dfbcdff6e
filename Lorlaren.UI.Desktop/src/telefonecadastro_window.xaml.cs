/*
 * Phone entry form hosted as a UserControl and backed by a Telefone_ViewModel built from the
 * optional telefone argument. Numero is passed through Funcoes.OnlyNumber and then
 * Funcoes.FormatoTelefone when the control is built. Before ConfirmarCommand runs it goes through
 * OnlyNumber alone, so the confirm step receives the number without the formatting the form shows.
 * A failed command shows the view model's response and moves focus to TxtNome.
 */
using MahApps.Metro.Controls;
using MaterialDesignThemes.Wpf;
using Lorlaren.UI.Desktop.Shared;
using Lorlaren.UI.ViewModel;
using System;
using System.Windows;
using System.Windows.Controls;
using Lorlaren.Tools;
using Lorlaren.Core.Model;

namespace Lorlaren.UI.Desktop.Window
{
    /// <summary>
    /// Interaction logic for TelefoneCadastro_Window.xaml
    /// </summary>
    public partial class TelefoneCadastro_Window : UserControl
    {
        public TelefoneCadastro_Window(Telefone telefone = null)
        {
            InitializeComponent();
            this.DataContext = new Telefone_ViewModel(telefone);
            (this.DataContext as Telefone_ViewModel).TelefoneSelecionado.Numero = Funcoes.FormatoTelefone(Funcoes.OnlyNumber((this.DataContext as Telefone_ViewModel).TelefoneSelecionado.Numero, false, false));

            (this.DataContext as Telefone_ViewModel).AntesExecutarComando += AntesExecutarComando;
            (this.DataContext as Telefone_ViewModel).DepoisExecutarComando += DepoisExecutarComando;
        }

        private void AntesExecutarComando(object sender, EventArgs e)
        {
            Telefone_ViewModel vm = (Telefone_ViewModel)sender;
            
            if (vm.ComandoExecutado == vm.ConfirmarCommand)
            {
                // The rewrite runs through the UI dispatcher at Background priority, before the
                // command continues.
                System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background,
                    new System.Action(() => { (this.DataContext as Telefone_ViewModel).TelefoneSelecionado.Numero = Funcoes.OnlyNumber((this.DataContext as Telefone_ViewModel).TelefoneSelecionado.Numero, false, false); }));
            }
        }

        private void DepoisExecutarComando(object sender, EventArgs e)
        {
            Telefone_ViewModel vm = (Telefone_ViewModel)sender;

            // A cancelled command shows no message.
            if (vm.ComandoCancelado)
                return;

            if (vm.Sucesso == false)
            {
                LorlarenMessageBox.LorlarenBox.Show(vm.RespostaComando, "Ação não executada", MessageBoxButton.OK, MessageBoxImage.Warning);
                FuncoesDesktop.SetarFoco(TxtNome);
            }
        }
    }
}
