/*
 * Edits one address through an Endereco_ViewModel built from the optional address passed in. The
 * CEP is shown formatted, but it is stripped back to digits just before the confirm command runs.
 * A failed command shows its reply and returns focus to the CEP box. F3 or the button opens a
 * modal city list, and its Tag, when set, becomes the address's city. F2 in the CEP box runs the
 * CEP lookup.
 */
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using Lorlaren.UI.Desktop.Shared;
using Lorlaren.UI.ViewModel;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Lorlaren.UI.Desktop.Window
{
    /// <summary>
    /// Lógica interna para EnderecoCadastro_Window.xaml
    /// </summary>
    public partial class EnderecoCadastro_Window : UserControl
    {
        public EnderecoCadastro_Window(Endereco endereco = null)
        {
            InitializeComponent();

            // The stored CEP is reduced to digits and then reformatted for display.
            DataContext = new Endereco_ViewModel(endereco);
            (DataContext as Endereco_ViewModel).EnderecoSelecionado.Cep = (DataContext as Endereco_ViewModel).EnderecoSelecionado.Cep.OnlyNumber().FormatoCep();
            (DataContext as Endereco_ViewModel).AntesExecutarComando += AntesExecutarComando;
            (DataContext as Endereco_ViewModel).DepoisExecutarComando += DepoisExecutarComando;
        }

        private void AntesExecutarComando(object sender, EventArgs e)
        {
            var entidade = (Endereco_ViewModel)sender;

            if (entidade.ComandoExecutado == entidade.ConfirmarCommand)
            {
                // Dispatcher.Invoke blocks until the text is replaced, so the box holds only
                // digits before confirmation continues.
                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() => { TxtCep.Text = TxtCep.Text.OnlyNumber(); }));
            }
        }

        private void DepoisExecutarComando(object sender, EventArgs e)
        {
            var entidade = (Endereco_ViewModel)sender;

            // A cancelled command shows nothing.
            if (entidade.ComandoCancelado) return;

            if (!entidade.Sucesso)
            {
                LorlarenMessageBox.LorlarenBox.Show(entidade.RespostaComando, "Ação não executada", MessageBoxButton.OK, MessageBoxImage.Warning);
                FuncoesDesktop.SetarFoco(TxtCep);
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            var cidadeListagemWindow = new CidadeListagem_Window();
            cidadeListagemWindow.ShowDialog();
            // A null Tag means the city list closed without a choice, so the current city stays.
            if (cidadeListagemWindow.Tag != null)
            {
                (DataContext as Endereco_ViewModel).EnderecoSelecionado.Cidade = (Cidade)(cidadeListagemWindow.Tag);
            }
            // TxtCidade is refreshed in both cases so it matches the view model.
            FuncoesDesktop.AtualizarElemento(TxtCidade);
        }

        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            var mainViewModel = (Endereco_ViewModel)DataContext;
            if (e.Key == Key.F3)
            {
                Button_Click(sender, e);
            }
            // F2 acts only in the CEP box, while F3 works from any box wired to this handler.
            // Neither key is marked handled.
            if (e.Key == Key.F2 && sender == TxtCep)
            {
                mainViewModel.BuscaCepCommand.Execute(null);
                FuncoesDesktop.AtualizarElemento(TxtCidade);
            }
        }
    }
}
