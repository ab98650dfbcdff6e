/*
 * A MahApps window for entering or editing an account movement, bound to a
 * ContaMovimentacao_ViewModel that OnInitialized creates and installs as DataContext. On open it
 * reads PantherTabs.Instancia.LastTag and LastTag2 to preload an existing movement or an account.
 * It subscribes to the view model's DepoisExecutarComando to report failed commands and close
 * after a successful save. Saving either runs SalvarCommand or, when GravarMovimentacao is false,
 * only validates and hands the movement back through Tag. Account, chart-of-accounts and
 * cost-center lookups open modally, and the Tag each one returns is copied into the movement.
 */
namespace Lorlaren.UI.Desktop.Window
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Threading;
    using MahApps.Metro.Controls;
    using Lorlaren.Business;
    using Lorlaren.Core.Model;
    using Lorlaren.Tools;
    using Lorlaren.UI.Desktop.Shared;
    using Lorlaren.UI.ViewModel;

    public partial class ContaMovimentacaoCadastro_Window : MetroWindow, IPantherWindow
    {
        /// <summary>
        /// Defaults to true. When false, BtnSalvar_Click persists nothing: it validates the
        /// movement and returns it in this window's Tag for the caller to read after the window
        /// closes.
        /// </summary>
        public bool GravarMovimentacao { get; set; } = true;

        public ContaMovimentacaoCadastro_Window()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Only read in OnInitialized, so it must be set before that handler runs to make TxtValor
        /// read-only.
        /// </summary>
        public bool BloquearAlterarValor { get; set; }

        /// <summary>
        /// Captures the value already in TxtValor before installing the view model. An existing
        /// movement found in LastTag wins over that captured value.
        /// </summary>
        public void OnInitialized(object sender, RoutedEventArgs e)
        {
            FuncoesDesktop.SetarFoco(this.TxtConta);

            ContaMovimentacao_ViewModel viewModel = new ContaMovimentacao_ViewModel();
            viewModel.DepoisExecutarComando += this.DepoisExecutarComando;

            // A null Value counts as 0, and the double is cast to decimal, so 12.5 becomes 12.5m.
            // A result of 0 leaves the view model's own value untouched.
            decimal valor = (decimal)(this.TxtValor.Value.HasValue ? this.TxtValor.Value.Value : 0d);

            this.TxtValor.IsReadOnly = this.BloquearAlterarValor;

            this.DataContext = viewModel;

            // Runs when LastTag is null or LastTag2 is set. If both are null, Conta is explicitly
            // set to null.
            if (PantherTabs.Instancia.LastTag == null || PantherTabs.Instancia.LastTag2 != null)
            {
                viewModel.MovimentacaoSelecionada.Conta = (Conta)PantherTabs.Instancia.LastTag2;
            }

            // The early return skips the captured-value step, so a loaded movement keeps its
            // stored Valor.
            if (PantherTabs.Instancia.LastTag != null && PantherTabs.Instancia.LastTag is ContaMovimentacao)
            {
                viewModel.InicializarCommand.Execute((ContaMovimentacao)PantherTabs.Instancia.LastTag);
                return;
            }

            if (valor != 0)
            {
                viewModel.MovimentacaoSelecionada.Valor = valor;
            }
        }

        /// <summary>
        /// Handled is set first so Escape and F5 stop here. Every other key gets Handled reset to
        /// false and keeps routing. Escape goes through the cancel confirmation rather than closing
        /// directly.
        /// </summary>
        public void PantherPreviewKeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = true;

            if (e.Key == Key.Escape)
            {
                this.BtnCancelar_Click(sender, e);
                return;
            }

            if (e.Key == Key.F5)
            {
                this.BtnSalvar_Click(sender, e);
                return;
            }

            e.Handled = false;
        }

        public string AbaUuid { get; set; }

        public System.Collections.Generic.List<string> AbasAguardando { get; set; }

        public void AoFecharUmaAba(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// The sender is the view model that raised the event. A cancelled command does nothing,
        /// and a failed one shows RespostaComando. Only a successful SalvarCommand closes the
        /// window; other successful commands leave it open.
        /// </summary>
        private void DepoisExecutarComando(object sender, EventArgs e)
        {
            ContaMovimentacao_ViewModel contaMovimentacaoViewModel = (ContaMovimentacao_ViewModel)sender;

            if (contaMovimentacaoViewModel.ComandoCancelado)
            {
                return;
            }

            if (!contaMovimentacaoViewModel.Sucesso)
            {
                LorlarenMessageBox.LorlarenBox.Show(contaMovimentacaoViewModel.RespostaComando, "Processo não executado", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            if (contaMovimentacaoViewModel.ComandoExecutado == contaMovimentacaoViewModel.SalvarCommand)
            {
                // Invoke is synchronous and queues the close at Background priority, so
                // higher-priority UI work already pending runs first.
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, (Action)(() =>
                {
                    // When Funcoes.IsNull reports no AbaUuid, the window is closed directly;
                    // otherwise its tab is closed through PantherTabs.
                    if (Funcoes.IsNull(this.AbaUuid))
                    {
                        this.Close();
                        return;
                    }

                    PantherTabs.Instancia.FecharAba(this.AbaUuid);
                }));
            }
        }

        /// <summary>
        /// F3 opens the lookup only from TxtPlanoContas or TxtConta, via Button_Click with the text
        /// box as sender. F3 elsewhere, and every other key, is left unhandled.
        /// </summary>
        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = true;
            if (e.Key == Key.F3)
            {
                if (sender == this.TxtPlanoContas || sender == this.TxtConta)
                {
                    this.Button_Click(sender, e);
                    return;
                }
                else
                {
                    e.Handled = false;
                }
                return;
            }
            e.Handled = false;
        }

        /// <summary>
        /// The text box and its button map to the same lookup. A null Tag on the lookup window
        /// means nothing was picked, and the movement stays unchanged.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (sender == this.TxtPlanoContas || sender == this.BtnPlanoContas)
            {
                PlanoContaListagem_Window planoContaListagemWindow = new PlanoContaListagem_Window();
                planoContaListagemWindow.SomenteMovimentacao = true;
                planoContaListagemWindow.ShowDialog();

                if (planoContaListagemWindow.Tag != null)
                {
                    (this.DataContext as ContaMovimentacao_ViewModel).MovimentacaoSelecionada.PlanoConta = (PlanoConta)planoContaListagemWindow.Tag;
                }
            }
            else if (sender == this.TxtConta || sender == this.BtnConta)
            {
                ContaListagem_Window windowContaListagem = new ContaListagem_Window();
                windowContaListagem.ShowDialog();

                if (windowContaListagem.Tag != null)
                {
                    (this.DataContext as ContaMovimentacao_ViewModel).MovimentacaoSelecionada.Conta = (Conta)windowContaListagem.Tag;
                }
            }
        }

        bool NovoRegistro { get; set; }
        private void BtnSalvar_Click(object sender, RoutedEventArgs e)
        {
            ContaMovimentacao_ViewModel viewModel = (ContaMovimentacao_ViewModel)this.DataContext;

            // The IsBusy guard stops a second save from starting while a command is still running.
            if (viewModel == null || viewModel.IsBusy)
            {
                return;
            }

            if (this.GravarMovimentacao)
            {
                // An Id of 0 marks a movement not yet persisted. This is recorded before the
                // command runs.
                this.NovoRegistro = viewModel.MovimentacaoSelecionada.Id == 0;
                viewModel.SalvarCommand.Execute(null);
                return;
            }

            // Validar fills mensagem through ref with the reason when validation fails.
            string mensagem = string.Empty;

            if (!ContaMovimentacaoBll.Validar(viewModel.MovimentacaoSelecionada, ref mensagem))
            {
                LorlarenMessageBox.LorlarenBox.Show(mensagem, "Dados incorretos", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // The caller reads the validated movement from Tag after the window closes.
            this.Tag = viewModel.MovimentacaoSelecionada;
            this.Close();
        }

        private void BtnCancelar_Click(object sender, RoutedEventArgs e)
        {
            // Answering No leaves the window and its edits untouched.
            if (LorlarenMessageBox.LorlarenBox.Show("Deseja cancelar a edição (as informações alteradas serão perdidadas)?",
                                                    "Cancelar Operação",
                                                    MessageBoxButton.YesNo,
                                                    MessageBoxImage.Asterisk) == MessageBoxResult.Yes)
            {
                if (Funcoes.IsNull(this.AbaUuid))
                {
                    this.Close();
                    return;
                }

                PantherTabs.Instancia.FecharAba(this.AbaUuid);
            }
        }

        private void CentroCustoAdicionar_Click(object sender, RoutedEventArgs e)
        {
            ContaMovimentacao_ViewModel viewModel = (ContaMovimentacao_ViewModel)this.DataContext;

            if (viewModel == null || viewModel.IsBusy)
            {
                return;
            }

            CentroCustoListagem_Window centroCustoListagemWindow = new CentroCustoListagem_Window();
            centroCustoListagemWindow.ShowDialog();

            if (centroCustoListagemWindow.Tag == null)
            {
                return;
            }

            CentroCusto centro = (CentroCusto)centroCustoListagemWindow.Tag;

            // Duplicates are detected by CentroCusto.Id, so choosing the same center again is
            // silently ignored.
            if (viewModel.MovimentacaoSelecionada.CentrosCusto.Exists(c => c.CentroCusto.Id == centro.Id))
            {
                return;
            }

            viewModel.MovimentacaoSelecionada.CentrosCusto.Add(new ContaMovimentacaoCentroCusto()
            {
                Movimentacao = viewModel.MovimentacaoSelecionada,
                CentroCusto = centro
            });

            // CentrosCusto is a List, which raises no change notifications, so the grid must be
            // refreshed by hand after Add.
            this.GradeCentroCusto.Items.Refresh();
        }

        private void CentroCustoRemover_Click(object sender, RoutedEventArgs e)
        {
            ContaMovimentacao_ViewModel viewModel = (ContaMovimentacao_ViewModel)this.DataContext;

            if (viewModel == null || viewModel.IsBusy)
            {
                return;
            }

            if (this.GradeCentroCusto.SelectedItem == null)
            {
                return;
            }

            if (LorlarenMessageBox.LorlarenBox.Show("Deseja remover este centro de custo?", "Remover Centro de Custo", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                // Removes the exact instance selected in the grid. A refresh is needed for the
                // same reason as after Add.
                viewModel.MovimentacaoSelecionada.CentrosCusto.Remove((ContaMovimentacaoCentroCusto)this.GradeCentroCusto.SelectedItem);
                this.GradeCentroCusto.Items.Refresh();
            }
        }
    }
}
