/*
 * Edits a single cheque through Cheque_ViewModel, which OnInitialized loads from
 * PantherTabs.Instancia.LastTag. The holder's CNPJ is shown through FormatoCpfCnpj, reduced with
 * OnlyNumber just before saving, and passed through FormatoCpfCnpj again if the save fails. Saving
 * either runs SalvarCommand and closes the window or tab on success, or, when GravarMovimentacao
 * is false, only validates with ChequeBll and returns the cheque through Tag without running
 * SalvarCommand. Person, chart-of-accounts, cash-box and cost-center values come from listing
 * windows opened as modal pickers, whose Tag holds the choice.
 */
using MahApps.Metro.Controls;
using Lorlaren.Business;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using Lorlaren.UI.Desktop.Shared;
using Lorlaren.UI.ViewModel;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace Lorlaren.UI.Desktop.Window
{
    public partial class ChequeCadastro_Window : MetroWindow, IPantherWindow
    {
        #region Construtores

        /// <summary>
        /// True by default; callers set it to false to get the edited cheque back through Tag
        /// instead of having SalvarCommand run.
        /// </summary>
        public bool GravarMovimentacao { get; set; } = true;

        public ChequeCadastro_Window()
        {
            InitializeComponent();
        }

        #endregion

        #region Propriedades

        /// <summary>
        /// Read once in OnInitialized, so it must be set before the window is shown; true makes
        /// TxtValor read-only.
        /// </summary>
        public bool BloquearAlterarValor { get; set; }

        #endregion

        #region Eventos da Window

        public void OnInitialized(object sender, System.Windows.RoutedEventArgs e)
        {
            FuncoesDesktop.SetarFoco(this.TxtPessoaId);
            this.TxtValor.IsReadOnly = this.BloquearAlterarValor;

            Cheque_ViewModel viewmodel = new Cheque_ViewModel();
            viewmodel.AntesExecutarComando += this.AntesExecutarComando;
            viewmodel.DepoisExecutarComando += this.DepoisExecutarComando;

            // Runs OnlyNumber and then FormatoCpfCnpj on the initial ChequeSelecionado, the same
            // pair DepoisExecutarComando applies after a failed save.
            viewmodel.ChequeSelecionado.TitularCnpj = viewmodel.ChequeSelecionado.TitularCnpj.OnlyNumber(false, false).FormatoCpfCnpj();

            this.DataContext = viewmodel;
            // LastTag is cast to Cheque: a null tag passes through as null, while a non-Cheque
            // object throws.
            viewmodel.InicializarCommand.Execute((Cheque)PantherTabs.Instancia.LastTag);
        }

        public void PantherPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Escape asks whether to cancel and F5 saves; every other key has Handled reset to
            // false.
            e.Handled = true;

            if (e.Key == Key.Escape)
            {
                BtnCancelar_Click(sender, e);
            }
            else if (e.Key == Key.F5)
            {
                this.BtnSalvar_Click(sender, e);
            }
            else
            {
                e.Handled = false;
            }
        }

        #endregion

        #region Eventos da Tabs

        public string AbaUuid { get; set; }

        public List<string> AbasAguardando { get; set; }
        /// <summary>
        /// Left empty because this window opens no tabs whose closing it must wait for.
        /// </summary>
        public void AoFecharUmaAba(object sender, System.EventArgs e) { }

        #endregion

        #region Metodos dos comandos do ViewModel

        private void AntesExecutarComando(object sender, System.EventArgs e)
        {
            Cheque_ViewModel viewmodel = (Cheque_ViewModel)sender;

            if (viewmodel.ComandoExecutado == viewmodel.SalvarCommand) 
            {
                // The holder document is reduced with OnlyNumber just before saving;
                // DepoisExecutarComando reapplies FormatoCpfCnpj only if the save fails.
                viewmodel.ChequeSelecionado.TitularCnpj = viewmodel.ChequeSelecionado.TitularCnpj.OnlyNumber(false, false);
            }
        }

        private void DepoisExecutarComando(object sender, System.EventArgs e)
        {
            Cheque_ViewModel viewmodel = (Cheque_ViewModel)sender;

            // Any failed command that was not cancelled restores the formatted document and shows
            // RespostaComando; only a successful Salvar closes the editor.
            if (viewmodel.ComandoCancelado == false && viewmodel.Sucesso == false)
            {
                viewmodel.ChequeSelecionado.TitularCnpj = viewmodel.ChequeSelecionado.TitularCnpj.OnlyNumber(false, false).FormatoCpfCnpj();
                LorlarenMessageBox.LorlarenBox.Show(viewmodel.RespostaComando, "Processo não executado", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
            else if (viewmodel.ComandoExecutado == viewmodel.SalvarCommand && viewmodel.Sucesso == true)
            {
                // The close runs through the UI dispatcher at Background priority, so pending
                // higher-priority UI work is handled first. A window opened as a dialog closes
                // itself, while a tab is closed through PantherTabs.
                System.Windows.Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, (System.Action)(() =>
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

        #endregion

        #region Eventos dos controles

        /// <summary>
        /// Serves both the lookup buttons and their text boxes, reached through F3 and the
        /// LostFocus fallback, and the sender selects which picker opens. The cheque changes only
        /// when the picker's Tag is non-null, so dismissing a picker keeps the current value.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (sender == this.TxtPessoaId || sender == this.BtnPessoa)
            {
                var WindowConsulta = new PessoaListagem_Window();
                // The typed text becomes the picker's initial search, which PessoaListagem_Window
                // runs at once when it is not empty.
                WindowConsulta.TextoPesquisa = this.TxtPessoaId.Text;

                WindowConsulta.ShowDialog();
                if (WindowConsulta.Tag != null)
                {
                    (this.DataContext as Cheque_ViewModel).ChequeSelecionado.Pessoa = (Pessoa)WindowConsulta.Tag;
                }
            }
            else if (sender == this.TxtPlanoConta || sender == this.BtnPlanoConta)
            {
                var WindowConsulta = new PlanoContaListagem_Window();
                WindowConsulta.SomenteMovimentacao = true;

                WindowConsulta.ShowDialog();
                if (WindowConsulta.Tag != null)
                {
                    (this.DataContext as Cheque_ViewModel).ChequeSelecionado.PlanoConta = (PlanoConta)WindowConsulta.Tag;
                }
            }
            else if (sender == this.TxtCaixaLocalizacao || sender == this.BtnCaixaLocalizacao)
            {
                var WindowConsulta = new ContaListagem_Window();
                WindowConsulta.TipoFiltro = TipoConta.Caixa;

                WindowConsulta.ShowDialog();
                if (WindowConsulta.Tag != null)
                {
                    (this.DataContext as Cheque_ViewModel).ChequeSelecionado.CaixaLocalizacao = (Conta)WindowConsulta.Tag;
                }
            }
        }

        /// <summary>
        /// Resolves the typed text to a person. If OnlyNumber leaves the trimmed text unchanged, it
        /// is first loaded as an Id through StrToLongDef. If that finds nothing and the digits
        /// number 11 or 14, they are loaded as a document. Example: "12" is tried as Id 12, and a
        /// masked 11-digit CPF skips the Id lookup and goes straight to the document lookup.
        /// </summary>
        private void TxtPessoaId_LostFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            Cheque_ViewModel viewmodel = (Cheque_ViewModel)this.DataContext;
            Pessoa pessoa = null;

            if (Funcoes.IsNull(this.TxtPessoaId.Text) == false)
            {
                using (var conexao = new Conexao())
                {
                    if (this.TxtPessoaId.Text.OnlyNumber(false, false) == this.TxtPessoaId.Text.Trim())
                    {
                        pessoa = new PessoaDal(conexao).Carregar(this.TxtPessoaId.Text.StrToLongDef(0), CargaBusca.Simples);
                    }

                    string doc = this.TxtPessoaId.Text.OnlyNumber(false, false);
                    if (pessoa == null)
                    {
                        if (doc.Length == 11 || doc.Length == 14)
                        {
                            pessoa = new PessoaDal(conexao).Carregar(doc, CargaBusca.Simples);
                        }
                    }
                }

                if (pessoa != null)
                {
                    // An inactive person is rejected and the cheque keeps its previous person.
                    if (pessoa.IsAtivo == false)
                    {
                        LorlarenMessageBox.LorlarenBox.Show("A pessoa selecionado não está ativa", "Operação não realizada", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        return;
                    }

                    viewmodel.ChequeSelecionado.Pessoa = pessoa;
                }
                else
                {
                    // When no person matches, the person picker opens with the typed text; if the
                    // cheque still has no person afterwards, focus goes back to the field.
                    this.Button_Click(sender, e);
                    if (viewmodel.ChequeSelecionado.Pessoa == null)
                    {
                        FuncoesDesktop.SetarFoco(this.TxtPessoaId);
                    }
                }
            }
            else
            {
                // Clearing the field removes the person from the cheque.
                viewmodel.ChequeSelecionado.Pessoa = null;
            }
        }

        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F3) Button_Click(sender, e);
        }

        private void BtnSalvar_Click(object sender, RoutedEventArgs e)
        {
            Cheque_ViewModel viewmodel = (Cheque_ViewModel)this.DataContext;

            if (this.GravarMovimentacao == true)
            {
                // Success and failure are handled in DepoisExecutarComando, which closes the
                // editor only after a successful save.
                viewmodel.SalvarCommand.Execute(null);
            }
            else
            {
                string mensagem = string.Empty;
                // Without persisting, ChequeBll.Validar fills mensagem on failure; on success the
                // cheque goes back to the caller through Tag.
                if (ChequeBll.Validar(viewmodel.ChequeSelecionado, ref mensagem) == false)
                {
                    LorlarenMessageBox.LorlarenBox.Show(mensagem, "Dados incorretos", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
                else
                {
                    this.Tag = viewmodel.ChequeSelecionado;
                    this.Close();
                }
            }
        }

        private void BtnCancelar_Click(object sender, RoutedEventArgs e)
        {
            // Discarding asks for confirmation first; the editor then closes either as a window or
            // as its tab.
            if (LorlarenMessageBox.LorlarenBox.Show("Deseja cancelar a edição (as informações alteradas serão perdidadas)?", "Cancelar Operação", MessageBoxButton.YesNo, MessageBoxImage.Asterisk) == MessageBoxResult.Yes)
            {
                if (Funcoes.IsNull(this.AbaUuid))
                {
                    this.Close();
                }
                else
                {
                    PantherTabs.Instancia.FecharAba(this.AbaUuid);
                }
            }
        }

        private void CentroCustoAdicionar_Click(object sender, RoutedEventArgs e)
        {
            Cheque_ViewModel viewmodel = (Cheque_ViewModel)this.DataContext;

            // Ignored while the view model is busy so that the list is not changed during a
            // running command.
            if (viewmodel.IsBusy == true) return;

            var WindowConsulta = new CentroCustoListagem_Window();
            WindowConsulta.ShowDialog();

            if (WindowConsulta.Tag == null) return;

            CentroCusto centro = (CentroCusto)WindowConsulta.Tag;

            //Verificar se já existe já na lista
            if (viewmodel.ChequeSelecionado.CentrosCusto.Exists((c) => { return c.CentroCusto.Id == centro.Id; })) return;

            // The new link points back to the cheque. Items.Refresh redraws the grid, because
            // adding to the List does not raise a change notification.
            viewmodel.ChequeSelecionado.CentrosCusto.Add(new ChequeCentroCusto()
                {
                    Cheque = viewmodel.ChequeSelecionado,
                    CentroCusto = centro
                });

            this.GradeCentroCusto.Items.Refresh();
        }

        private void CentroCustoRemover_Click(object sender, RoutedEventArgs e)
        {
            Cheque_ViewModel viewmodel = (Cheque_ViewModel)this.DataContext;

            if (viewmodel.IsBusy == true) return;

            if (this.GradeCentroCusto.SelectedItem == null) return;

            if (LorlarenMessageBox.LorlarenBox.Show("Deseja remover este centro de custo?", "Remover Centro de Custo", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                // Removes the selected link object only after the user answers Yes, then redraws
                // the grid for the same reason as when adding.
                viewmodel.ChequeSelecionado.CentrosCusto.Remove((ChequeCentroCusto)this.GradeCentroCusto.SelectedItem);
                this.GradeCentroCusto.Items.Refresh();
            }
        }

        #endregion
    }
}
