/*
 * Edit form for one Adquirente, hosted either in a PantherTabs tab or as a standalone window. On
 * initialization it creates an Adquirente_ViewModel, subscribes to its after-command event and
 * runs InicializarCommand with the Adquirente held in PantherTabs.Instancia.LastTag. The linked
 * Pessoa is chosen by typing an Id or a document number into TxtPessoaId, which is resolved
 * through PessoaDal when the field loses focus, or through a modal PessoaListagem_Window. Esc asks
 * before discarding and F5 saves. A successful save closes the tab when AbaUuid is set, and
 * otherwise closes the window.
 */
using MahApps.Metro.Controls;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using Lorlaren.UI.Desktop.Shared;
using Lorlaren.UI.ViewModel;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace Lorlaren.UI.Desktop.Window
{
    /// <summary>
    /// Interação lógica para AdquirenteCadastro_Window.xam
    /// </summary>
    public partial class AdquirenteCadastro_Window : MetroWindow, IPantherWindow
    {
        public AdquirenteCadastro_Window()
        {
            InitializeComponent();
        }

        #region "Eventos"

        /// <summary>
        /// Identifier of the hosting tab. When Funcoes.IsNull reports it empty, the form treats
        /// itself as a standalone window, so closing calls Close instead of PantherTabs.FecharAba.
        /// </summary>
        public string AbaUuid { get; set; }

        public List<string> AbasAguardando { get; set; }

        /// <summary>
        /// The handler is attached before InicializarCommand runs, so a failure during
        /// initialization is already reported. LastTag is cast directly, so it must be an
        /// Adquirente or null; a null tag passes the cast.
        /// </summary>
        public void OnInitialized(object sender, RoutedEventArgs e)
        {
            FuncoesDesktop.SetarFoco(Txtnome);

            var viewModel = new Adquirente_ViewModel();
            viewModel.DepoisExecutarComando += DepoisExecutarComando;
            DataContext = viewModel;
            viewModel.InicializarCommand.Execute((Adquirente)PantherTabs.Instancia.LastTag);
        }

        public void PantherPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // The key is marked handled up front. Only Esc and F5 stay handled; every other key is
            // released in the final else so normal processing still sees it.
            e.Handled = true;

            if (e.Key == Key.Escape)
            {
                BtnCancelar_Click(sender, e);
            }
            else if (e.Key == Key.F5)
            {
                (DataContext as Adquirente_ViewModel).SalvarCommand.Execute(null);
            }
            else
                e.Handled = false;
        }

        /// <summary>
        /// Left empty because this form opens no child tabs that it needs to wait on.
        /// </summary>
        public void AoFecharUmaAba(object sender, EventArgs e)
        {
        }

        private void DepoisExecutarComando(object sender, EventArgs e)
        {
            Adquirente_ViewModel viewModel = (Adquirente_ViewModel)sender;

            // Failures are reported only when the command was not cancelled, so cancelled commands
            // stay silent.
            if (!viewModel.ComandoCancelado && !viewModel.Sucesso)
            {
                LorlarenMessageBox.LorlarenBox.Show(viewModel.RespostaComando, "Processo não executado",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            else if (viewModel.ComandoExecutado == viewModel.SalvarCommand && viewModel.Sucesso)
            {
                // The close is dispatched at Background priority, so higher-priority pending work
                // on the dispatcher is processed before the tab or window goes away.
                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                {
                    if (Funcoes.IsNull(this.AbaUuid))
                    {
                        this.Close();
                    }
                    else
                    {
                        PantherTabs.Instancia.FecharAba(this.AbaUuid);
                    }
                }));
            }
        }

        #endregion "Eventos"

        #region "Funcoes de tela"

        private void BtnCancelar_Click(object sender, RoutedEventArgs e)
        {
            // Answering anything but Yes leaves the form open with its edits intact.
            if (LorlarenMessageBox.LorlarenBox.Show("Deseja cancelar a edição (as informações alteradas serão perdidadas)?",
                "Cancelar Operação", MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
            {
                if (Funcoes.IsNull(AbaUuid))
                {
                    this.Close();
                }
                else
                {
                    PantherTabs.Instancia.FecharAba(this.AbaUuid);
                }
            }
        }

        /// <summary>
        /// F3 opens the same Pessoa search as the button. Delete clears the linked Pessoa only when
        /// the sender is TxtPessoaId or TxtPessoaRazao.
        /// </summary>
        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            Adquirente_ViewModel viewModel = (Adquirente_ViewModel)DataContext;
            e.Handled = true;
            if (e.Key == Key.F3)
            {
                Button_Click(sender, e);
            }
            else if (e.Key == Key.Delete)
            {
                if (sender == TxtPessoaId || sender == TxtPessoaRazao)
                {
                    viewModel.AdquirenteSelecionado.Pessoa = null;
                }
            }
            else
                e.Handled = false;
        }

        /// <summary>
        /// Resolves the typed text to a Pessoa. Purely numeric text (ignoring surrounding spaces)
        /// is first tried as an Id. If that finds nothing, the digits are tried as a document when
        /// there are 11 or 14 of them. For example, "123.456.789-09" is not purely numeric, so the
        /// Id lookup is skipped; its 11 digits are then used for the document lookup. Text "42" is
        /// tried as Id 42, and if no record matches, its 2 digits are too few for a document
        /// lookup. An empty field clears the link.
        /// </summary>
        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            Adquirente_ViewModel viewModel = (Adquirente_ViewModel)DataContext;

            //O campo de Documento não está vazio
            if (Funcoes.IsNotNull(TxtPessoaId.Text))
            {
                Pessoa pessoa = null;
                // One connection serves both lookups and is disposed before any message box or
                // dialog is shown.
                using (Core.Dal.Conexao conn = new Core.Dal.Conexao())
                {
                    //Verifica se o campo de Documento possui somente números, se possuir carrega o documento com o respectivo Id informado.
                    if (Funcoes.OnlyNumber(TxtPessoaId.Text) == TxtPessoaId.Text.Trim())
                    {
                        pessoa = new Core.Dal.PessoaDal(conn).Carregar(Funcoes.StrToLongDef(TxtPessoaId.Text, 0));
                    }

                    //Pode ter sido passado o CPF ou CNPJ com caracteres especiais, então trata isso chamando o método Only Numbers
                    string textoPesquisa = Funcoes.OnlyNumber(TxtPessoaId.Text);

                    //Caso não tenha carregado a pessoa por Id e a string possua 11 ou 14 caracteres (velicidade x certeza)
                    if (pessoa == null)
                    {
                        if (textoPesquisa.Length == 11 || textoPesquisa.Length == 14)
                        {
                            pessoa = new Core.Dal.PessoaDal(conn).Carregar(textoPesquisa);
                        }
                    }
                }
                if (pessoa != null)
                {
                    // An inactive Pessoa is rejected, and the previous selection is kept.
                    if (!pessoa.IsAtivo)
                    {
                        LorlarenMessageBox.LorlarenBox.Show("A pessoa selecionado não está ativa",
                            "Operação não realizada", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }
                    (DataContext as Adquirente_ViewModel).AdquirenteSelecionado.Pessoa = pessoa;
                }
                else
                {
                    // When nothing is found, the search dialog opens seeded with the typed text.
                    // If the user still picks no one, focus returns to the field.
                    Button_Click(sender, e);
                    if (viewModel.AdquirenteSelecionado.Pessoa == null)
                    {
                        FuncoesDesktop.SetarFoco(TxtPessoaId);
                    }
                }
            }
            else
                viewModel.AdquirenteSelecionado.Pessoa = null;
        }

        /// <summary>
        /// Shared by BtnPessoa and both Pessoa text boxes; calls from any other sender do nothing.
        /// The modal list is limited to Fornecedor-type, active records and returns the choice in
        /// its Tag. A null Tag leaves the current link unchanged.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {

            Adquirente_ViewModel viewModel = (Adquirente_ViewModel)DataContext;
            if (sender == BtnPessoa || sender == TxtPessoaId || sender == TxtPessoaRazao)
            {
                PessoaListagem_Window window = new PessoaListagem_Window();
                window.TextoPesquisa = TxtPessoaId.Text;
                window._TipoDePessoaBusca = PessoaListagem_Window.TipoDePessoaBusca.Fornecedor;
                window.SomenteAtivos = true;
                window.ShowDialog();
                if (window.Tag != null)
                {
                    (DataContext as Adquirente_ViewModel).AdquirenteSelecionado.Pessoa = (Pessoa)window.Tag;
                }
            }
        }
        #endregion


    }
}
