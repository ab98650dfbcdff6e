/*
 * Registers payments against a list of Fatura objects handed over through
 * PantherTabs.Instancia.LastTag, with a FaturaBaixa_ViewModel as DataContext. OnInitialized
 * subscribes to the view model's before and after command events and then runs InicializarCommand.
 * Saving copies the observation text into every payment row first; afterwards it either shows the
 * error and reloads paid amounts from the database, or prints a receipt when a thermal printer is
 * set and closes the tab or window. The remaining handlers edit the payment rows, cheques and cost
 * centres, and drive a discount/interest panel that recalculates its fields and spreads the result
 * over the invoices.
 */
using Lorlaren.Business;
using Lorlaren.Core;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Reports.ReportClass;
using Lorlaren.Tools;
using Lorlaren.UI.Desktop.Shared;
using Lorlaren.UI.ViewModel;
using LorlarenMessageBox;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Lorlaren.UI.Desktop.Window
{
    public partial class FaturaBaixa_Window : MahApps.Metro.Controls.MetroWindow, IPantherWindow
    {
        public FaturaBaixa_Window()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Built from each incoming invoice with the Fatura(Fatura) constructor before the view
        /// model runs. When ChbLimparAlteracoes is checked, the discount/interest panel sums these
        /// objects instead of the live invoices, so its figures start from the values the window
        /// received.
        /// </summary>
        private List<Fatura> Originais { get;set;}
        public void OnInitialized(object sender, RoutedEventArgs e)
        {
            // LastTag must hold a List<Fatura> with at least one item: First() throws on an empty
            // list, and the first invoice's Tipo chooses the view model's kind.
            var faturas = (List<Fatura>)PantherTabs.Instancia.LastTag;
            var contexto = new FaturaBaixa_ViewModel(faturas.First().Tipo);
            this.Originais = new List<Fatura>();
            foreach (var item in faturas)
            {
                this.Originais.Add(new Fatura(item));
            }
            this.DataContext = contexto;
            // Both handlers are attached before InicializarCommand runs, so the after-command
            // event of the initialization reaches DepoisExecutarComando and the focus logic there
            // runs.
            contexto.AntesExecutarComando += this.AntesExecutarComando;
            contexto.DepoisExecutarComando += this.DepoisExecutarComando;
            (contexto.InicializarCommand as CommandHandler).Execute(faturas);
        }
        /// <summary>
        /// F5 saves, F4 opens the discount/interest panel and F8 applies it; the apply handler
        /// returns at once while the panel is closed.
        /// </summary>
        public void PantherPreviewKeyDown(object sender, KeyEventArgs e)
        {
            var contexto = this.DataContext as FaturaBaixa_ViewModel;
            if (e.Key == System.Windows.Input.Key.F5)
            {
                contexto.SalvarTransacaoCommand.Execute(null);
            }
            else if (e.Key == System.Windows.Input.Key.F4)
            {
                this.BtnJurosDesconto_Click(sender, e);
            }
            else if (e.Key == System.Windows.Input.Key.F8)
            {
                this.BtnAplicarJurosDesconto_Click(sender, e);
            }
        }

        public void AoFecharUmaAba(object sender, EventArgs e) { }

        public string AbaUuid { get; set; }

        public List<string> AbasAguardando { get; set; }

        #region Métodos de Eventos
        /// <summary>
        /// Only the save command is handled. Dispatcher.Invoke runs synchronously, so every Baixa
        /// carries the observation text as its Descricao before the save goes on.
        /// </summary>
        private void AntesExecutarComando(object sender, EventArgs e)
        {
            FaturaBaixa_ViewModel contexto = (FaturaBaixa_ViewModel)sender;
            if(contexto.ComandoExecutado == contexto.SalvarTransacaoCommand)
            {
                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                {
                    foreach (var baixa in contexto.Baixas)
                    {
                        baixa.Descricao = TxtObservacao.Text;
                    }
                }));

            }
        }
        /// <summary>
        /// A cancelled command does nothing. On failure the message is shown, and after a failed
        /// save each invoice's ValorBaixado is reloaded. A successful save prints and closes. A
        /// successful initialization refreshes the payment list and focuses a field in the selected
        /// row.
        /// </summary>
        private async void DepoisExecutarComando(object sender, EventArgs e)
        {
            FaturaBaixa_ViewModel contexto = (FaturaBaixa_ViewModel)sender;
            if (contexto.ComandoCancelado) { return; }
            if (!contexto.Sucesso)
            {
                LorlarenBox.Show(contexto.RespostaComando, "Processo não executado", MessageBoxButton.OK, MessageBoxImage.Warning);
                if (contexto.ComandoExecutado == contexto.SalvarTransacaoCommand)
                {
                    using (var conexao = new Conexao())
                    {
                        // One connection serves a FaturaDal load for every invoice, so the screen
                        // again shows what the database holds after a save that did not go
                        // through.
                        foreach (var fatura in contexto.Faturas)
                        {                            
                            var refreshFatura = new FaturaDal(conexao).Carregar(fatura.Id);
                            fatura.ValorBaixado = refreshFatura.ValorBaixado;
                            // An invoice counts as paid once its ValorAberto is zero or less after
                            // the reload, and a paid invoice loses its pending Baixa object.
                            fatura.Baixado = fatura.ValorAberto <= 0;
                            if (fatura.Baixado)
                            {
                                fatura.Baixa = null;
                            }
                        }
                    }
                }
            }
            else if (contexto.ComandoExecutado == contexto.SalvarTransacaoCommand)
            {
                // The receipt step runs only when a thermal printer is configured locally; without
                // one the success message appears straight away.
                if (Funcoes.IsNotNull(ConfiguracaoLocal.Current.ConfiguracaoImpressao.ImpressoraTermica)) {
                    await Task.Run(() =>
                    {
                        // Task.Run only hands the work back to the UI dispatcher at Background
                        // priority, so the printing itself runs on the UI thread, and the await
                        // holds the success message until it ends.
                        Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                        {
                            try
                            {
                                contexto.IsBusy = true;
                                FaturaBaixa baixa;
                                using (var conexao = new Conexao())
                                {
                                    // The payment saved under IdTransacao is read back for the
                                    // receipt; First() throws when none is found, and the catch
                                    // below turns that into a log entry.
                                    baixa = new FaturaBaixaDal(conexao)
                                         .Listar(null, contexto.IdTransacao)
                                         .First();
                                }
                                using (var _reportClass = new FaturaBaixaRpt())
                                {
                                    _reportClass.Acao = Reports.ReportClass.AcaoRelatorio.Imprimir;
                                    _reportClass.ImprimirRecibo(baixa);
                                }
                            }
                            catch (Exception ex)
                            {
                                // Print errors are logged and not shown; the save has already
                                // succeeded, so the message and closing still follow.
                                Funcoes.GravarLog(ex);
                            }
                            finally
                            {
                                contexto.IsBusy = false;
                            }
                        }));
                    });
                }
                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                {
                    LorlarenMessageBox.LorlarenBox.Show("Baixa realizada com sucesso", "Baixar faturas", MessageBoxButton.OK, MessageBoxImage.Information);
                    // With an AbaUuid the window was opened as a tab and its tab is closed;
                    // otherwise the window itself closes.
                    if (!Funcoes.IsNull(AbaUuid))
                    {
                        PantherTabs.Instancia.FecharAba(AbaUuid);
                    }
                    else
                    {
                        this.Close();
                    }
                }));
            }
            else if (contexto.ComandoExecutado == contexto.InicializarCommand)
            {
                try
                {
                    contexto.IsBusy = true;
                    Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                    {
                        // Both bindings are pushed to the list again because InicializarCommand
                        // filled the payment rows and the selected row after the list was bound.
                        this.ListaPagamentos.GetBindingExpression(ListBox.ItemsSourceProperty).UpdateTarget();
                        this.ListaPagamentos.GetBindingExpression(ListBox.SelectedItemProperty).UpdateTarget();
                    }));
                    // The one-second pause gives the ListBox time to generate item containers.
                    // ContainerFromItem returns null for an item with no container yet, and in
                    // that case focusing is skipped.
                    await Task.Delay(1000);
                    Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                    {
                        var item = (ListBoxItem)this.ListaPagamentos.ItemContainerGenerator.ContainerFromItem(this.ListaPagamentos.SelectedItem);
                        if (item != null)
                        {
                            // Three steps down the first visual child reach the panel of the item
                            // template. For receivables the focus goes to its second child,
                            // otherwise to its third, so any change to the template layout must
                            // keep these positions.
                            DependencyObject child = VisualTreeHelper.GetChild(item, 0);
                            child = VisualTreeHelper.GetChild(child, 0);
                            child = VisualTreeHelper.GetChild(child, 0);
                            FuncoesDesktop.SetarFoco((Control)(contexto.IsContasReceber ? ((child as Panel).Children[0] as Panel).Children[1] : ((child as Panel).Children[0] as Panel).Children[2]));
                        }
                    }));
                }
                finally
                {
                    contexto.IsBusy = false;
                    // Runs in finally, after IsBusy is cleared, so the commands are enabled again
                    // even if the focus code throws.
                    contexto.CanExecuteAllCommands();
                }
            }
        }
        private async void DataGrid_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            // The 300 ms pause lets the edited cell commit to its bound object before the commands
            // re-check whether they can run.
            await Task.Delay(300);
            (this.DataContext as FaturaBaixa_ViewModel).CanExecuteAllCommands();
        }
        #endregion

        #region Métodos de componentes
        
        /// <summary>
        /// Opens the selected invoice's details through a separate Fatura_ViewModel;
        /// FaturaContexto_DepoisExecutarComando then runs CarregarDetalhesCommand once its
        /// initialization succeeds.
        /// </summary>
        private void BtnDetalhesFatura_Click(object sender, RoutedEventArgs e)
        {
            var contexto = this.DataContext as FaturaBaixa_ViewModel;
            Fatura item = (Fatura)this.DataGridFaturas.SelectedItem;
            Fatura_ViewModel newContexto = new Fatura_ViewModel(item.Tipo);
            newContexto.DepoisExecutarComando += this.FaturaContexto_DepoisExecutarComando;
            newContexto.InicializarCommand.Execute(item);
        }
        private void FaturaContexto_DepoisExecutarComando(object sender, EventArgs e)
        {
            Fatura_ViewModel contexto = (Fatura_ViewModel)sender;
            if (contexto.ComandoCancelado) { return; }
            if (!contexto.Sucesso)
            {
                LorlarenMessageBox.LorlarenBox.Show(contexto.RespostaComando, "Processo não executado", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            else if (contexto.ComandoExecutado == contexto.InicializarCommand)
            {
                contexto.CarregarDetalhesCommand.Execute(null);
            }
        }
        private void ContaCaixa_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F3)
            {
                BtnContaCaixa_KeyDown(sender, e);
            }
        }

        /// <summary>
        /// Serves both the button and F3. The control's Tag must be the payment row it belongs to.
        /// The listing dialog returns its choice in Tag, and null means nothing was chosen.
        /// </summary>
        private void BtnContaCaixa_KeyDown(object sender, RoutedEventArgs e)
        {
            var contexto = this.DataContext as FaturaBaixa_ViewModel;
            var window = new ContaListagem_Window();
            window.SomenteAtivos = true;
            window.ShowDialog();
            if (window.Tag != null)
            {
                ((sender as Control).Tag as FaturaBaixa).ContaMovimentacao.Conta = (Conta)window.Tag;
            }
        }

        private void Adquirente_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F3)
            {
                BtnAdquirente_Click(sender, e);
            }
        }

        /// <summary>
        /// Same pattern as the account picker: the chosen Adquirente is placed on the
        /// AdquirenteMovimentacao of the row held in the sender's Tag.
        /// </summary>
        private void BtnAdquirente_Click(object sender, RoutedEventArgs e)
        {
            var window = new AdquirenteListagem_Window();
            window.ShowDialog();
            if (window.Tag != null)
            {
                ((sender as Control).Tag as FaturaBaixa).AdquirenteMovimentacao.Adquirente = (Adquirente)window.Tag;
            }
        }

        /// <summary>
        /// Receivables edit one cheque for the row in ChequeCadastro_Window. Payables pick open
        /// cheques from a listing: the first goes to this row and each further one gets a new
        /// payment row.
        /// </summary>
        private void Cheque_Click(object sender, RoutedEventArgs e)
        {
            var contexto = this.DataContext as FaturaBaixa_ViewModel;
            if (contexto.IsContasReceber)
            {
                FaturaBaixa baixa = (sender as Control).Tag as FaturaBaixa;
                Cheque cheque = new Cheque().Clonar(baixa.Cheque);
                // A row with no cheque number reuses another row's cheque data with the number
                // cleared, so issuer details need not be typed again for each cheque.
                if (Funcoes.IsNull(cheque.Numero) && contexto.Baixas.Exists(b => !Funcoes.IsNull(b.Cheque?.Numero)))
                {
                    var baixaComCheque = contexto.Baixas.Find(b => !Funcoes.IsNull(b.Cheque?.Numero));
                    cheque = new Cheque().Clonar(baixaComCheque.Cheque);
                    cheque.Numero = String.Empty;
                }
                else if (Funcoes.IsNull(cheque.Numero))
                {
                    // With no cheque to copy, the holder comes from the first invoice's Pessoa,
                    // reloaded from the database to fill the CNPJ and name.
                    var fatura = contexto.Faturas.FirstOrDefault();
                    cheque.IdEmpresa = Sessao.Current.Acesso.Empresa.Id;
                    cheque.Pessoa = fatura.Pessoa;
                    cheque.PlanoConta = fatura.PlanoConta;
                    cheque.IsFiscal = fatura.IsFiscal;
                    using (var conexao = new Conexao())
                    {
                        cheque.Pessoa = new PessoaDal(conexao).Carregar(cheque.Pessoa.Id);
                    }
                    cheque.TitularCnpj = cheque.Pessoa.Cnpj.FormatoCpfCnpj();
                    cheque.TitularNome = cheque.Pessoa.RazaoSocial;
                    cheque.Observacao = "Baixa de " + fatura.Tipo.GetEnumDescription();
                   
                }
                // The cheque reaches ChequeCadastro_Window through LastTag. GravarMovimentacao is
                // false, so the dialog only returns the edited cheque in Tag, and the row keeps
                // it.
                PantherTabs.Instancia.LastTag = cheque;
                var window = new ChequeCadastro_Window();
                window.GravarMovimentacao = false;
                window.ShowDialog();
                if (window.Tag != null)
                {
                    ((sender as Control).Tag as FaturaBaixa).Cheque = (Cheque)window.Tag;
                }
            }
            else
            {
                var window = new ChequeListagem_Window();
                window.SelecionarVarios = true;
                window.ShowDialog();
                if (window.Tag != null)
                {
                    var cheques = (List<Cheque>)window.Tag;
                    if (!cheques.Any()) { return; }
                    // If any selected cheque is not Aberto, the whole selection is refused and no
                    // row changes.
                    if (cheques.Exists(chq => chq.Status != StatusCheque.Aberto))
                    {
                        LorlarenMessageBox.LorlarenBox.Show("Não é possível usar um cheque com status diferente de aberto para baixar uma fatura", "Baixar com cheque de terceiros", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }
                    ((sender as Control).Tag as FaturaBaixa).Cheque = cheques[0];
                    // The first cheque is already on the clicked row; removing it leaves only the
                    // extra cheques, which become new Cheque-type rows dated now.
                    cheques.RemoveAt(0);
                    foreach (Cheque item in cheques)
                    {
                        FaturaBaixa fBaixa = new FaturaBaixa()
                        {
                            IdEmpresa = Sessao.Current.Acesso.Empresa.Id,
                            TipoMovimentacaoProxy = FaturaBaixaTipoMovimentacao.Cheque,
                            DataHoraProxy = DateTime.Now,
                            Cheque = item
                        };
                        contexto.Baixas.Add(fBaixa);
                    }
                    contexto.CanExecuteAllCommands();
                    // The rows are added straight to the list, so the ListBox is refreshed by
                    // hand.
                    this.ListaPagamentos.Items.Refresh();
                }
            }
        }

        private void AdicionarPagamento_Click(object sender, RoutedEventArgs e)
        {
            var contexto = this.DataContext as FaturaBaixa_ViewModel;
            // The new row proposes the amount still uncovered. For example, invoices open for 150
            // and 50 with 120 already in rows give 200 - 120 = 80. The document is filled only
            // when there is exactly one invoice.
            FaturaBaixa pagamento = new FaturaBaixa()
            {
                IdEmpresa = Sessao.Current.Acesso.Empresa.Id,
                DataHoraProxy = DateTime.Now,
                DocumentoProxy = contexto.Faturas.Count == 1 ? contexto.Faturas.FirstOrDefault().Documento : string.Empty,
                Valor = contexto.Faturas.Sum(f => f.ValorAberto) - contexto.Baixas.Sum(b => b.ValorProxy),
                // The type comes last, so the new account movement takes the document and amount above.
                TipoMovimentacaoProxy = FaturaBaixaTipoMovimentacao.ContaMovimentacao
            };
            contexto.Baixas.Add(pagamento);
            contexto.CanExecuteAllCommands();
            this.ListaPagamentos.Items.Refresh();
        }
        private void BtnCancelar_Click(object sender, RoutedEventArgs e)
        {
            // Same closing rule as after a successful save: close the tab when there is an
            // AbaUuid, otherwise the window.
            if (Funcoes.IsNull(AbaUuid)) this.Close(); else PantherTabs.Instancia.FecharAba(AbaUuid);
        }

        private void BtnJurosDesconto_Click(object sender, RoutedEventArgs e)
        {

            // Each invoice's FormaCobranca is reloaded. If any of them disallows a financial
            // discount, the panel does not open, even when only interest is wanted.
            foreach (var fatura in ((FaturaBaixa_ViewModel)this.DataContext).Faturas)
            {
                using (var conexao = new Conexao())
                {
                    fatura.FormaCobranca = new FormaCobrancaDal(conexao).Carregar(fatura.FormaCobranca.Id);
                }
                if (fatura.FormaCobranca.PermiteDescontoFinanceiro == false)
                {
                    LorlarenMessageBox.LorlarenBox.Show(string.Format("A forma de cobrança {0} da fatura {1} não permite desconto na baixa", fatura.FormaCobranca.Nome, fatura.Id), 
                        "Atenção", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
            }

            // The fields are zeroed while the panel is still closed, so the recalculation guard
            // ignores these changes.
            this.TxtDescontoPorcentagem.Value = 0;
            this.TxtDescontoValor.Value = 0;
            this.TxtJurosPorcentagem.Value = 0;
            this.TxtJurosValor.Value = 0;
            this.ChildJurosDesconto.IsOpen = true;
            this.ChildJurosDesconto.Visibility = Visibility.Visible;
            // With every input at zero, this call only sets the totals to the discount and
            // interest already on the invoices, unless the sender is one of the inputs.
            this.ChbLimparAlteracoes_Checked(sender, e);
        }
        /// <summary>
        /// Handles the checkbox and the four inputs. The sender tells which field the user changed,
        /// and its counterpart is derived from it. For example, an open total of 1000 with 5% gives
        /// a discount of 50.00. Interest of 2% is then taken on the remaining 950, giving 19.00,
        /// and typing 30 as the discount gives 3.0000%.
        /// </summary>
        private void ChbLimparAlteracoes_Checked(object sender, RoutedEventArgs e)
        {
            // Returns while the panel is closed or hidden, so values set in code before opening it
            // trigger no recalculation.
            if (this.ChildJurosDesconto.IsOpen == false || this.ChildJurosDesconto.IsVisible == false)
            {
                return;
            }
            var contexto = this.DataContext as FaturaBaixa_ViewModel;
            var faturasUsar = this.ChbLimparAlteracoes.IsChecked.Value ? this.Originais : contexto.Faturas;
            decimal valorAberto = faturasUsar.Sum(f => f.ValorAberto);
            decimal descontoAnterior = faturasUsar.Sum(f => f.Desconto);
            decimal jurosAnterior = faturasUsar.Sum(f => f.Juros);

            // Checking the box recalculates both values from their percentages, using the totals
            // of the chosen invoice set.
            if (sender == this.ChbLimparAlteracoes || sender == this.TxtDescontoPorcentagem)
            {
                this.TxtDescontoValor.Value = (double)(valorAberto * (decimal)this.TxtDescontoPorcentagem.Value / 100).Arredondar(2);
            }
            else if (sender == this.TxtDescontoValor)
            {
                this.TxtDescontoPorcentagem.Value = (double)((decimal)this.TxtDescontoValor.Value / valorAberto * 100).Arredondar(4);
            }
            // Interest is worked out on the open amount less the new discount, so a change in the
            // discount also changes the interest value.
            valorAberto -= (decimal)this.TxtDescontoValor.Value;
            if (sender == this.TxtJurosPorcentagem || sender == this.ChbLimparAlteracoes || sender == this.TxtDescontoPorcentagem)
            {
                this.TxtJurosValor.Value = (double)(valorAberto * (decimal)this.TxtJurosPorcentagem.Value / 100).Arredondar(2);
            }
            else if (sender == this.TxtJurosValor)
            {
                this.TxtJurosPorcentagem.Value = (double)((decimal)this.TxtJurosValor.Value / valorAberto * 100).Arredondar(4);
            }
            // The totals add the new amounts to the discount and interest already on the chosen
            // invoices.
            this.TxtDescontoTotal.Value = (double)descontoAnterior + this.TxtDescontoValor.Value;
            this.TxtJurosTotal.Value = (double)jurosAnterior + this.TxtJurosValor.Value;
        }
        private void BtnAplicarJurosDesconto_Click(object sender, RoutedEventArgs e)
        {
            if (this.ChildJurosDesconto.IsOpen == false || this.ChildJurosDesconto.IsVisible == false)
            {
                return;
            }
            // The maximum applies only when it is set above zero; only the discount percentage is
            // checked against it.
            var porcentagemMaximaDesconto = Configuracao.Current.ConfiguracaoFinanceiro.PorcentagemMaximaDesconto;
            if (porcentagemMaximaDesconto > 0)
            {
                if ((decimal)TxtDescontoPorcentagem.Value > porcentagemMaximaDesconto)
                {
                    LorlarenMessageBox.LorlarenBox.Show(string.Format("Você não pode dar um desconto maior que o máximo permitido. Desconto Máximo: {0:N1} %", porcentagemMaximaDesconto), "Baixar com cheque de terceiros", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
            }
            var contexto = this.DataContext as FaturaBaixa_ViewModel;
            var faturas = contexto.Faturas;
            decimal descontoAplicado = 0;
            decimal jurosAplicado = 0;
            foreach (var fatura in faturas)
            {
                // Each invoice gets its own share, rounded to two places, of the percentages
                // applied to its ValorAberto, added to what it already has.
                decimal desconto = Funcoes.Arredondar(fatura.ValorAberto * (decimal)this.TxtDescontoPorcentagem.Value / 100, 2);
                descontoAplicado += desconto;
                fatura.Desconto = fatura.Desconto + desconto;
                decimal juros = Funcoes.Arredondar(fatura.ValorAberto * (decimal)this.TxtJurosPorcentagem.Value / 100,2);
                jurosAplicado += juros;
                fatura.Juros = fatura.Juros + juros;
            }
            // The rounding difference goes to the last invoice, so the totals match the typed
            // values. For example, a 1.00 discount on three invoices of 10.00 is 3.3333%, which
            // gives 0.33 each; the last invoice receives the extra 0.01.
            faturas.Last().Desconto += ((decimal)this.TxtDescontoValor.Value - descontoAplicado);
            faturas.Last().Juros += ((decimal)this.TxtJurosValor.Value - jurosAplicado);

            this.ChildJurosDesconto.IsOpen = false;
            this.ChildJurosDesconto.Visibility = Visibility.Collapsed;
            contexto.CanExecuteAllCommands();
        }
        /// <summary>
        /// Ignored while busy. A cost centre whose Id is already listed is not added twice.
        /// </summary>
        private void CentroCustoAdicionar_Click(object sender, RoutedEventArgs e)
        {
            var contexto = this.DataContext as FaturaBaixa_ViewModel;
            if (contexto.IsBusy) { return; }
            CentroCustoListagem_Window window = new CentroCustoListagem_Window();
            window.ShowDialog();
            if (window.Tag == null) { return; }
            CentroCusto centro = (CentroCusto)window.Tag;
            if (contexto.CentrosCusto.Exists(c => c.CentroCusto.Id == centro.Id)) { return; }
            contexto.CentrosCusto.Add(new ContaMovimentacaoCentroCusto() { CentroCusto = centro });
            this.GradeCentroCusto.Items.Refresh();
        }

        private void CentroCustoRemover_Click(object sender, RoutedEventArgs e)
        {
            var contexto = this.DataContext as FaturaBaixa_ViewModel;
            if (contexto.IsBusy) { return; }
            if (this.GradeCentroCusto.SelectedItem == null) { return; }
            // The row is removed only after confirmation. The grid is refreshed by hand because
            // the list is changed directly.
            if (LorlarenBox.Show("Deseja remover este centro de custo?", "Remover Centro de Custo", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                contexto.CentrosCusto.Remove((ContaMovimentacaoCentroCusto)this.GradeCentroCusto.SelectedItem);
                this.GradeCentroCusto.Items.Refresh();
            }
        }

        #endregion
    }
}
