/*
 * Edits one vehicle, hosted either as a tab or as a standalone window. OnInitialized takes the
 * record from PantherTabs.Instancia.LastTag and passes it to InicializarCommand of a new
 * Veiculo_ViewModel. F5 saves and Escape asks before discarding; after a successful save the
 * window closes itself or its tab. The owner is picked through a modal PessoaListagem_Window,
 * opened by button or F3, and cleared with Delete.
 */
using MahApps.Metro.Controls;
using Lorlaren.Boleto;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using Lorlaren.UI.Desktop.Shared;
using Lorlaren.UI.ViewModel;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;

namespace Lorlaren.UI.Desktop.Window
{
    /// <summary>
    /// Lógica interna para VeiculoCadastro_Window.xaml
    /// </summary>
    public partial class VeiculoCadastro_Window : MetroWindow, IPantherWindow
    {
        public VeiculoCadastro_Window()
        {
            InitializeComponent();
        }

        public void OnInitialized(object sender, RoutedEventArgs e)
        {
            FuncoesDesktop.SetarFoco(this.TxtPlaca);

            var viewModel = new Veiculo_ViewModel();
            viewModel.DepoisExecutarComando += DepoisExecutarComando;
            // A null LastTag casts to a null Veiculo without error, which InicializarCommand then
            // receives.
            var instancia = (Veiculo)PantherTabs.Instancia.LastTag;

            this.DataContext = viewModel;
            viewModel.InicializarCommand.Execute(instancia);
        }

        public void PantherPreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            e.Handled = true;
            // Escape goes through the same confirmation as the Cancelar button.
            if (e.Key == System.Windows.Input.Key.Escape)
            {
                this.BtnCancelar_Click(sender, e);
                return;
            }
            else if (e.Key == System.Windows.Input.Key.F5)
            {
                (this.DataContext as Veiculo_ViewModel).SalvarCommand.Execute(null);
                return;
            }
            e.Handled = false;
        }

        public void AoFecharUmaAba(object sender, EventArgs e)
        {

        }

        public string AbaUuid { get; set; }
        public List<string> AbasAguardando { get; set; }

        void DepoisExecutarComando(object sender, EventArgs e)
        {
            var senderObject = (Veiculo_ViewModel)sender;

            // The else branch runs when the command was cancelled or succeeded, and only a
            // successful save closes the form.
            if (!senderObject.ComandoCancelado && !senderObject.Sucesso)
                LorlarenMessageBox.LorlarenBox.Show(senderObject.RespostaComando, "Processo não executado", MessageBoxButton.OK, MessageBoxImage.Warning);

            else
            {
                if (senderObject.ComandoExecutado == senderObject.SalvarCommand && senderObject.Sucesso)
                {
                    var action = new Action(() =>
                    {
                        if (AbaUuid.IsNull())
                            this.Close();
                        else
                            PantherTabs.Instancia.FecharAba(this.AbaUuid);
                    });
                    // Invoke waits while the close runs on the UI thread at Background priority,
                    // after any pending higher-priority dispatcher work.
                    System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, action);
                }
            }
        }

        private void BtnProprietario_Click(object sender, RoutedEventArgs e)
        {
            var viewModel = this.DataContext as Veiculo_ViewModel;

            var window = new PessoaListagem_Window();
            window.SomenteAtivos = true;
            // ShowDialog blocks until the picker closes; its Tag stays null when the user leaves
            // without choosing.
            window.ShowDialog();

            if (window.Tag != null)
                viewModel.VeiculoSelecionado.Proprietario = (Pessoa)window.Tag;
        }

        private void BtnCancelar_Click(object sender, RoutedEventArgs e)
        {
            if (LorlarenMessageBox.LorlarenBox.Show("Deseja cancelar a edição (as informações alteradas serão perdidadas)?", "Cancelar Operação", MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
            {
                if (AbaUuid.IsNull())
                    this.Close();
                else
                    PantherTabs.Instancia.FecharAba(this.AbaUuid);
            }
        }

        private void TextBox_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            var viewModel = this.DataContext as Veiculo_ViewModel;

            // Delete clears the owner and F3 opens the picker, and for either key the sender
            // element is then refreshed.
            if (e.Key == System.Windows.Input.Key.Delete)
                viewModel.VeiculoSelecionado.Proprietario = null;
            else if (e.Key == System.Windows.Input.Key.F3)
                this.BtnProprietario_Click(sender, e);

            if (e.Key.IsIn(System.Windows.Input.Key.F3, System.Windows.Input.Key.Delete) && sender is UIElement)
                FuncoesDesktop.AtualizarElemento(sender as UIElement);
        }
    }
}
