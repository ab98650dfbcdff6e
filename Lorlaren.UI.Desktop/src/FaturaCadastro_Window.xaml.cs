/*
 * Code-behind for the window that creates or edits a Fatura through a Fatura_ViewModel set as its
 * DataContext. The fatura type and the fatura itself are read from PantherTabs.Instancia when the
 * window initializes. Lookup fields open modal listing windows and read the chosen entity back
 * from their Tag. Saving either runs the view model's SalvarCommand, with DepoisExecutarComando
 * closing the window on success, or validates with FaturaBll and hands the fatura back through
 * this window's Tag. Closing uses Close() when AbaUuid is empty and otherwise closes that tab
 * through PantherTabs.
 */
using Lorlaren.Business;
using Lorlaren.Core;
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
using Window = MahApps.Metro.Controls.MetroWindow;

namespace Lorlaren.UI.Desktop.Window
{
#pragma warning disable IDE1006 // Estilos de Nomenclatura

    /// <summary>
    /// Interação lógica para FaturaCadastro_Window.xaml
    /// </summary>
    public partial class FaturaCadastro_Window : MahApps.Metro.Controls.MetroWindow, IPantherWindow
    {
        /// <summary>
        /// When true, saving runs SalvarCommand. When false, the fatura is only validated and
        /// returned to the caller through Tag.
        /// </summary>
        public bool GravarMovimentacao { get; set; } = true;

        public FaturaCadastro_Window()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Informa que o valor de uma fatura filho foi alterado e não pode ser mais editado.
        /// </summary>
        public bool BloquearAlterarValor { get; set; }

        public void OnInitialized(object sender, RoutedEventArgs e)
        {
            FuncoesDesktop.SetarFoco(TxtPessoaId);

            // LastTag2 and LastTag must be set by whoever opened this window. The unboxing cast
            // throws if LastTag2 is not a FaturaTipo.
            Fatura_ViewModel fatura_viewModel = new Fatura_ViewModel((FaturaTipo)PantherTabs.Instancia.LastTag2);
            // The handler is attached before InicializarCommand runs, so notifications raised
            // during initialization also reach this window.
            fatura_viewModel.DepoisExecutarComando += DepoisExecutarComando;
            DataContext = fatura_viewModel;

            Fatura fatura = (Fatura)PantherTabs.Instancia.LastTag;

            // With no fatura passed in, the selected fatura's pessoa is cleared before
            // initialization.
            if (fatura == null)
            {
                fatura_viewModel.FaturaSelecionada.Pessoa = null;
            }

            fatura_viewModel.InicializarCommand.Execute(fatura);
        }

        public void PantherPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // The key is marked handled first and released only in the last branch, so Escape and
            // F5 are consumed while other keys keep propagating.
            e.Handled = true;

            if (e.Key == Key.Escape)
            {
                BtnCancelar_Click(sender, e);
            }
            else if (e.Key == Key.F5)
            {
                BtnSalvar_Click(sender, e);
            }
            else
            {
                e.Handled = false;
            }
        }

        public string AbaUuid { get; set; }
        public List<string> AbasAguardando { get; set; }
        public void AoFecharUmaAba(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Runs after view model commands. A failure that was not a cancellation shows
        /// RespostaComando as a warning and stops. Only a successful SalvarCommand closes the
        /// window or its tab; other successful commands leave it open.
        /// </summary>
        private void DepoisExecutarComando(object sender, EventArgs e)
        {
            Fatura_ViewModel fatura_ViewModel = (Fatura_ViewModel)sender;

            if (!fatura_ViewModel.ComandoCancelado && !fatura_ViewModel.Sucesso)
            {
                LorlarenBox.Show(fatura_ViewModel.RespostaComando, "Processo não executado", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            if (fatura_ViewModel.ComandoExecutado == fatura_ViewModel.SalvarCommand && fatura_ViewModel.Sucesso)
            {
                // The close is queued at Background priority instead of running inline, so it
                // happens after pending higher-priority dispatcher work.
                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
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

        private void TxtPessoaId_LostFocus(object sender, RoutedEventArgs e)
        {
            // While editing an existing fatura, the pessoa field is not resolved here.
            Fatura_ViewModel fatura_ViewModel = (Fatura_ViewModel)DataContext;
            if (fatura_ViewModel.Editando)
            {
                return;
            }

            Pessoa pessoa = null;

            if (!Funcoes.IsNull(TxtPessoaId.Text))
            {
                using (Core.Dal.Conexao Conn = new Core.Dal.Conexao())
                {
                    // Text made only of digits is first tried as a pessoa id, so "123" loads id
                    // 123. Text with punctuation skips this lookup.
                    if (Funcoes.OnlyNumber(TxtPessoaId.Text, false, false) == TxtPessoaId.Text.Trim())
                        pessoa = new Core.Dal.PessoaDal(Conn).Carregar(Funcoes.StrToLongDef(TxtPessoaId.Text, 0), 0);

                    string doc = Funcoes.OnlyNumber(TxtPessoaId.Text, false, false);
                    if (pessoa == null)
                    {
                        // If the id lookup found nothing, the digits alone are tried as a
                        // document, but only when there are 11 or 14 of them. For example,
                        // "12.345" strips to 5 digits, so no document lookup is made.
                        if (doc.Length == 11 || doc.Length == 14)
                            pessoa = new Core.Dal.PessoaDal(Conn).Carregar(doc, 0);
                    }
                }

                if (pessoa != null)
                {
                    // An inactive pessoa is rejected and the fatura keeps its previous pessoa.
                    if (!pessoa.IsAtivo)
                    {
                        LorlarenBox.Show($"A pessoa selecionado não está ativa", "Operação não realizada", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }

                    fatura_ViewModel.FaturaSelecionada.Pessoa = pessoa;
                }
                else
                {
                    // When nothing is found, the pessoa search dialog opens with the typed text as
                    // its filter, because sender is TxtPessoaId. If the user picks nothing, focus
                    // returns to the field.
                    Button_Click(sender, e);
                    if (fatura_ViewModel.FaturaSelecionada.Pessoa == null)
                    {
                        FuncoesDesktop.SetarFoco(TxtPessoaId);
                    }
                }
            }
            else
            {
                // An empty field removes the pessoa from the fatura.
                fatura_ViewModel.FaturaSelecionada.Pessoa = null;
            }
        }

        /// <summary>
        /// Shared handler for the lookup buttons and their text boxes, with the branch chosen by
        /// sender. Each branch opens a listing dialog modally, and a null Tag on return leaves the
        /// current value unchanged.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Fatura_ViewModel fatura_ViewModel = (Fatura_ViewModel)DataContext;
            if (sender == TxtPessoaId || sender == BtnPessoa)
            {
                if (fatura_ViewModel.Editando)
                {
                    return;
                }

                PessoaListagem_Window window = new PessoaListagem_Window();
                window.TextoPesquisa = TxtPessoaId.Text;
                window.SomenteAtivos = true;
                // ContasReceber faturas search clients; any other type searches suppliers.
                window._TipoDePessoaBusca = fatura_ViewModel.TipoFatura == FaturaTipo.ContasReceber ? PessoaListagem_Window.TipoDePessoaBusca.Cliente : PessoaListagem_Window.TipoDePessoaBusca.Fornecedor;
                window.ShowDialog();

                if (window.Tag != null)
                {
                    fatura_ViewModel.FaturaSelecionada.Pessoa = (Pessoa)window.Tag;
                }
            }
            else if (sender == TxtFormaCobranca || sender == BtnFormaCobranca)
            {
                FormaCobrancaListagem_Window formaCobrancaListagem_Window = new FormaCobrancaListagem_Window();
                formaCobrancaListagem_Window.ShowDialog();
                if (formaCobrancaListagem_Window.Tag != null)
                {
                    fatura_ViewModel.FaturaSelecionada.FormaCobranca = (FormaCobranca)formaCobrancaListagem_Window.Tag;
                }
            }
            else if (sender == TxtPlanoContas || sender == BtnPlanoContas)
            {
                PlanoContaListagem_Window planoContaListagem_Window = new PlanoContaListagem_Window();
                planoContaListagem_Window.ShowDialog();
                if (planoContaListagem_Window.Tag != null)
                {
                    fatura_ViewModel.FaturaSelecionada.PlanoConta = (PlanoConta)planoContaListagem_Window.Tag;
                }
            }
        }

        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            Lorlaren.UI.ViewModel.Fatura_ViewModel fatura_ViewModel = (Lorlaren.UI.ViewModel.Fatura_ViewModel)DataContext;
            // F3 on one of the three lookup boxes runs the matching search by passing its button
            // as sender. Every other key is left unhandled.
            e.Handled = true;

            //Busca
            if (e.Key == Key.F3)
            {
                if (sender == TxtPessoaId)
                {
                    Button_Click(BtnPessoa, e);
                }
                else if (sender == TxtFormaCobranca)
                {
                    Button_Click(BtnFormaCobranca, e);
                }
                else if (sender == TxtPlanoContas)
                {
                    Button_Click(BtnPlanoContas, e);
                }
                else
                {
                    e.Handled = false;
                }
            }
            else
            {
                e.Handled = false;
            }
        }

        private void BtnSalvar_Click(object sender, RoutedEventArgs e)
        {
            Lorlaren.UI.ViewModel.Fatura_ViewModel fatura_ViewModel = (Lorlaren.UI.ViewModel.Fatura_ViewModel)DataContext;

            if (GravarMovimentacao)
            {
                fatura_ViewModel.SalvarCommand.Execute(null);
                return;
            }

            string err = string.Empty;
            // FaturaBll.Validar writes its message into err when the fatura is rejected.
            if (!FaturaBll.Validar(fatura_ViewModel.FaturaSelecionada, ref err))
            {
                LorlarenBox.Show(err, "Dados incorretos", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Nothing is persisted on this path; the caller reads the edited fatura from Tag after
            // the window closes.
            Tag = fatura_ViewModel.FaturaSelecionada;
            Close();
        }

        private void BtnCancelar_Click(object sender, RoutedEventArgs e)
        {
            // Asks before discarding changes, then closes the window or its tab the same way a
            // successful save does.
            if (LorlarenMessageBox.LorlarenBox.Show("Deseja cancelar a edição (as informações alteradas serão perdidadas)?", "Cancelar Operação", MessageBoxButton.YesNo, MessageBoxImage.Asterisk) == MessageBoxResult.Yes)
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

        private void CentroCustoAdicionar_Click(object sender, RoutedEventArgs e)
        {
            Fatura_ViewModel fatura_ViewModel = (Fatura_ViewModel)DataContext;
            // Centro de custo changes are ignored while the view model is busy.
            if (fatura_ViewModel.IsBusy)
            {
                return;
            }

            CentroCustoListagem_Window window = new CentroCustoListagem_Window();
            window.ShowDialog();

            if (window.Tag == null)
            {
                return;
            }

            CentroCusto centro = (CentroCusto)window.Tag;
            // A centro de custo already linked by the same Id is skipped without a message.
            if (fatura_ViewModel.FaturaSelecionada.CentrosCusto.Exists(c => c.CentroCusto.Id == centro.Id))
            {
                return;
            }

            fatura_ViewModel.FaturaSelecionada.CentrosCusto.Add(new FaturaCentroCusto()
            {
                Fatura = fatura_ViewModel.FaturaSelecionada,
                CentroCusto = centro
            });
            // Refresh makes the grid re-read CentrosCusto so the added row appears.
            GradeCentroCusto.Items.Refresh();
        }

        private void CentroCustoRemover_Click(object sender, RoutedEventArgs e)
        {
            Fatura_ViewModel fatura_ViewModel = (Fatura_ViewModel)DataContext;
            if (fatura_ViewModel.IsBusy)
            {
                return;
            }

            // With no row selected there is nothing to remove.
            if (GradeCentroCusto.SelectedItem == null)
            {
                return;
            }

            if (LorlarenMessageBox.LorlarenBox.Show("Deseja remover este centro de custo?", "Remover Centro de Custo", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                // The selected grid item is the FaturaCentroCusto object itself, so it is removed
                // from the fatura's list directly.
                fatura_ViewModel.FaturaSelecionada.CentrosCusto.Remove((FaturaCentroCusto)GradeCentroCusto.SelectedItem);
                GradeCentroCusto.Items.Refresh();
            }
        }
    }
}
