/*
 * Edits an Ocorrencia that links a client Pessoa, a Produto and a quantity, working through
 * Ocorrencia_ViewModel. OnInitialized reads the record from PantherTabs.Instancia.LastTag and an
 * edit flag from LastTag2, then runs the initialize command. The person and product boxes resolve
 * typed text when they lose focus and fall back to picker dialogs through Button_Click. The
 * quantity is rounded up to the product's sale multiple. A successful save closes the hosting tab,
 * or the window itself when AbaUuid is not set.
 */
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.UI.Desktop.Shared;
using Lorlaren.UI.ViewModel;
using Lorlaren.Tools;
using System;
using System.Windows;
using System.Windows.Input;

namespace Lorlaren.UI.Desktop.Window
{
    public partial class OcorrenciaCadastro_Window : MahApps.Metro.Controls.MetroWindow, IPantherWindow
    {
        public OcorrenciaCadastro_Window()
        {
            InitializeComponent();
        }

        public void OnInitialized(object sender, RoutedEventArgs e)
        {
            Ocorrencia_ViewModel viewModel = new Ocorrencia_ViewModel();
            viewModel.AntesExecutarComando += AntesExecutarComando;
            viewModel.DepoisExecutarComando += DepoisExecutarComando;

            // Editing is switched on only when LastTag2 is the boolean true; any other value keeps
            // the view model's default.
            if (PantherTabs.Instancia.LastTag2 is bool && (bool)PantherTabs.Instancia.LastTag2)
                viewModel.IsEditando = true;

            DataContext = viewModel;
            // The cast lets a null LastTag through, but a non-null value of another type throws
            // InvalidCastException.
            viewModel.InicializarCommand.Execute((Ocorrencia)PantherTabs.Instancia.LastTag);
        }

        public void PantherPreviewKeyDown(object sender, KeyEventArgs e)
        {
            Ocorrencia_ViewModel viewModel = (Ocorrencia_ViewModel)DataContext;
            e.Handled = true;
            // Escape goes through the cancel button's path, so it is ignored while busy or not
            // editing. Other keys are released so they keep routing.
            if (e.Key == Key.Escape)
                Button_Click(BtnCancelar, e);
            else if (e.Key == Key.F5)
                viewModel.SalvarCommand.Execute(null);
            else
                e.Handled = false;
        }

        public void AoFecharUmaAba(object sender, EventArgs e)
        {
        }

        public string AbaUuid { get; set; }
        public System.Collections.Generic.List<string> AbasAguardando { get; set; }

        private void AntesExecutarComando(object sender, EventArgs e)
        {
            Ocorrencia_ViewModel viewModel = (Ocorrencia_ViewModel)sender;
        }

        private void DepoisExecutarComando(object sender, EventArgs e)
        {
            Ocorrencia_ViewModel viewModel = (Ocorrencia_ViewModel)sender;
            if (viewModel.ComandoCancelado)
                return;

            if (!viewModel.Sucesso)
            { 
                LorlarenMessageBox.LorlarenBox.Show(viewModel.RespostaComando, "Processo não executado", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            if (viewModel.ComandoExecutado == viewModel.SalvarCommand && viewModel.Sucesso)
            {
                // The close is dispatched at Background priority, so it runs after pending
                // higher-priority dispatcher work such as binding updates.
                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                {
                    if (Funcoes.IsNotNull(AbaUuid))
                        PantherTabs.Instancia.FecharAba(AbaUuid);
                    else
                        Close();
                }));
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Ocorrencia_ViewModel viewModel = (Ocorrencia_ViewModel)DataContext;
            // This guard covers every branch, including Cancel, so no picker opens and nothing
            // closes while the record is not in edit mode.
            if (viewModel.IsBusy || viewModel.IsNotEditando)
                return;

            if (sender == TxtPessoa || sender == BtnPessoa)
            {
                // The picker starts with the typed text and lists only active clients.
                PessoaListagem_Window pessoaListagemWindow = new PessoaListagem_Window()
                {
                    TextoPesquisa = TxtPessoa.Text,
                    SomenteAtivos = true,
                    _TipoDePessoaBusca = PessoaListagem_Window.TipoDePessoaBusca.Cliente
                };
                pessoaListagemWindow.ShowDialog();

                // A non-null Tag replaces the person; cancelling the picker keeps the current one.
                if (pessoaListagemWindow.Tag != null)
                    viewModel.OcorrenciaSelecionada.Pessoa = (Pessoa)pessoaListagemWindow.Tag;
            }
            else if (sender == TxtProduto || sender == BtnProduto)
            {
                ProdutoListagem_Window produtoListagemWindow = new ProdutoListagem_Window()
                {
                    TextoPesquisa = TxtProduto.Text,
                    OcultarInativos = true
                };
                produtoListagemWindow.ShowDialog();

                if (produtoListagemWindow.Tag != null)
                    viewModel.OcorrenciaSelecionada.Produto = (Produto)produtoListagemWindow.Tag;
            }
            else if (sender == BtnCancelar)
            {
                // Cancel closes the hosting tab when the window runs inside one, and the window
                // itself otherwise.
                if (Funcoes.IsNotNull(AbaUuid))
                    PantherTabs.Instancia.FecharAba(AbaUuid);
                else
                    Close();
            }
        }

        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            Ocorrencia_ViewModel viewModel = (Ocorrencia_ViewModel)DataContext;
            if (viewModel.IsBusy || viewModel.IsNotEditando)
                return;

            if (sender == TxtPessoa)
            {
                if (!TxtPessoa.Text.IsNull())
                {
                    Pessoa pessoa = null;

                    using (Conexao conn = new Conexao())
                    {
                        // A numeric id is tried only when the OnlyNumber form of the text equals
                        // the trimmed text. A text that does not parse gives StrToLongDef's
                        // default of 0.
                        if (TxtPessoa.Text.OnlyNumber(false, false) == TxtPessoa.Text.Trim())
                        {
                            pessoa = new PessoaDal(conn).Carregar(TxtPessoa.Text.StrToLongDef(0), CargaBusca.Simples);
                        }

                        var texto = TxtPessoa.Text.OnlyNumber(false, false);
                        if (pessoa == null)
                        {
                            // When no person was found by id, an OnlyNumber form of exactly 11 or
                            // 14 characters is looked up through the string overload; any other
                            // length skips it.
                            if (texto.Length == 11 || texto.Length == 14)
                                pessoa = new PessoaDal(conn).Carregar(texto, CargaBusca.Simples);
                        }
                    }

                    if (pessoa != null)
                    {
                        // An inactive person is rejected with a warning and the previous person is
                        // kept.
                        if (!pessoa.IsAtivo)
                        {
                            LorlarenMessageBox.LorlarenBox.Show("A pessoa selecionado não está ativa", "Operação não realizada", MessageBoxButton.OK, MessageBoxImage.Warning);
                            return;
                        }

                        viewModel.OcorrenciaSelecionada.Pessoa = pessoa;
                    }
                    else
                    {
                        // Calling Button_Click with TxtPessoa as the sender opens the client
                        // picker prefilled with the typed text.
                        Button_Click(sender, e);

                        // Focus goes back to the box only when the record still has no person
                        // after the picker closes.
                        if (viewModel.OcorrenciaSelecionada.Pessoa == null)
                            FuncoesDesktop.SetarFoco(TxtPessoa);
                    }
                }
            }
            else if (sender == TxtProduto)
            {
                Produto produto;
                using (Conexao conn = new Conexao())
                {
                    // This lookup runs on every focus loss, even for empty text; no match opens
                    // the product picker.
                    produto = new ProdutoDal(conn).Pesquisar(TxtProduto.Text, CargaBusca.Simples);
                }

                if (produto == null)
                {
                    Button_Click(sender, e);
                }
                else
                    viewModel.OcorrenciaSelecionada.Produto = produto;
            }
            else if (sender == TxtQuantidade)
            {
                var produto = viewModel.OcorrenciaSelecionada.Produto;
                // The quantity is rounded up to the next multiple of MultiploVenda. For example,
                // with quantity 7 and multiple 3, 7 % 3 is 1, the quotient truncates to 2, adding
                // 1 gives 3, and the quantity becomes 9. Exact multiples, and products with no
                // positive Id, are left unchanged.
                if (produto?.Id > 0 && viewModel.OcorrenciaSelecionada.Quantidade % produto.MultiploVenda != 0)
                {
                    long qtd = (long)(viewModel.OcorrenciaSelecionada.Quantidade / produto.MultiploVenda) + 1;
                    viewModel.OcorrenciaSelecionada.Quantidade = qtd * produto.MultiploVenda;
                }
            }
        }

        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            // F3 passes the text box itself as the sender, so it opens the matching picker only
            // from TxtPessoa or TxtProduto.
            if (e.Key == Key.F3)
                Button_Click(sender, e);
        }
    }
}
