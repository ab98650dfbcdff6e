/*
 * Builds installments (Fatura objects) for a new receivable or payable, or for a renegotiation of
 * open invoices, in a window or tab backed by Negociacao_ViewModel. On open,
 * PantherTabs.Instancia.LastTag supplies the invoice type and LastTag2 the source (a list of
 * invoices, a Dfe, a ConhecimentoTransporte or one Fatura); these prefill and lock the form
 * fields. BtnGerarParcelas_Click turns the form into a template Fatura and runs
 * GerarParcelasCommand. The view model then raises AntesExecutarComando and DepoisExecutarComando,
 * which this window handles. After generation, DepoisExecutarComando spreads totals, interest and
 * discount over the new installments; before saving, AntesExecutarComando copies the cost-center
 * grid onto each installment.
 */
using Lorlaren.Business;
using Lorlaren.Core.Model;
using Lorlaren.UI.Desktop.Shared;
using Lorlaren.UI.ViewModel;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Linq;
using Lorlaren.Tools;
using System.Windows.Input;
using LorlarenMessageBox;
using System.Windows.Threading;
using MahApps.Metro.Controls;

namespace Lorlaren.UI.Desktop.Window
{
    /// <summary>
    /// Interação lógica para FaturaGerarParcelas_Window.xaml
    /// </summary>
    public partial class FaturaGerarParcelas_Window : MetroWindow, IPantherWindow
    {

        /// <summary>
        /// Construtor que inicializa a janela e seus componentes.
        /// </summary>
        public FaturaGerarParcelas_Window()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Sets up the view model and prefills the form from the object left in PantherTabs. The
        /// DataContext must exist before the view-model events are subscribed and before any field
        /// on it is read.
        /// </summary>
        public void OnInitialized(object sender, RoutedEventArgs e)
        {
            // Unboxing cast: LastTag must hold a FaturaTipo, or this line throws
            // InvalidCastException.
            FaturaTipo tipo = (FaturaTipo)PantherTabs.Instancia.LastTag;
            System.Collections.Generic.List<Fatura> faturasAntes = null;
            base.DataContext = new Negociacao_ViewModel(tipo, faturasAntes);
            Negociacao_ViewModel contexto = base.DataContext as Negociacao_ViewModel;

            // Both handlers stay attached for the window's lifetime; they are the only place where
            // command results reach the UI.
            contexto.AntesExecutarComando += AntesExecutarComando;
            contexto.DepoisExecutarComando += DepoisExecutarComando;

            // Only one of these type tests can match, because LastTag2 holds a single object; a
            // list of invoices marks this as a renegotiation.
            if (PantherTabs.Instancia.LastTag2 != null && PantherTabs.Instancia.LastTag2 is System.Collections.Generic.List<Fatura>)
            {
                faturasAntes = (PantherTabs.Instancia.LastTag2 as System.Collections.Generic.List<Fatura>);
                contexto.FaturasAntes = faturasAntes;
            }
            else if (PantherTabs.Instancia.LastTag2 != null && PantherTabs.Instancia.LastTag2 is Dfe)
                contexto.DfeProxy = PantherTabs.Instancia.LastTag2 as Dfe;
            else if (PantherTabs.Instancia.LastTag2 != null && PantherTabs.Instancia.LastTag2 is ConhecimentoTransporte)
                contexto.ConhecimentoProxy = PantherTabs.Instancia.LastTag2 as ConhecimentoTransporte;

            // The discount, interest and balance columns only make sense when old invoices are
            // being renegotiated, so they stay collapsed otherwise.
            this.ColunaDesconto.Visibility = contexto.IsNegociacao ? Visibility.Visible : Visibility.Collapsed;
            this.ColunaJuros.Visibility = contexto.IsNegociacao ? Visibility.Visible : Visibility.Collapsed;
            this.ColunaSaldo.Visibility = contexto.IsNegociacao ? Visibility.Visible : Visibility.Collapsed;

            if (contexto.IsNegociacao)
                LblTotalAntes.Text = $"Total {contexto.FaturasAntes.Sum(f => f.ValorAberto):C2}";

            // A plain List is used so the cost-center handlers can cast ItemsSource back to
            // List<FaturaCentroCusto>; that is why those handlers call Items.Refresh by hand.
            this.GradeCentroCusto.ItemsSource = new List<FaturaCentroCusto>();
            // The branches are checked in this order: renegotiated invoices, then Dfe, then
            // transport document, then a single Fatura. The first one that matches decides how the
            // form is prefilled.
            if (contexto.FaturasAntes != null && contexto.FaturasAntes.Any())
            {
                // The person and chart-of-accounts entry come from the first old invoice. The
                // pessoa field is locked, so every new installment goes to that same person.
                Fatura faturaProxy = faturasAntes.First();

                TxtPessoaId.Tag = faturaProxy.Pessoa;
                TxtPessoaId.Text = faturaProxy.Pessoa.Id.ToString();
                TxtPessoaNome.Text = faturaProxy.Pessoa.NomeFantasia;
                TxtPessoaId.IsReadOnly = true;
                BtnPessoa.IsEnabled = false;

                TxtPlanoContas.Tag = faturaProxy.PlanoConta;
                TxtPlanoContas.Text = faturaProxy.PlanoConta.Nome;

                // The default amount is the whole open balance, entered in total mode, so
                // generation divides it across the installments.
                TxtValor.Value = (double)faturasAntes.Sum(f => f.ValorAberto);
                RadioTotal.IsChecked = true;
                FuncoesDesktop.SetarFoco(TxtDocumento);
            }
            else if (contexto.DfeProxy?.Id > 0)
            {
                TxtPessoaId.Tag = contexto.DfeProxy.PessoaProxy;
                TxtPessoaId.Text = contexto.DfeProxy.PessoaProxy.Id.ToString();
                TxtPessoaNome.Text = contexto.DfeProxy.PessoaProxy.NomeFantasia;
                TxtPessoaId.IsReadOnly = true;
                BtnPessoa.IsEnabled = false;
                ChbProgramado.IsChecked = true;

                // Format "N0" writes the number as an integer with group separators.
                TxtDocumento.Text = contexto.DfeProxy.Numero.ToString("N0");
                TxtValor.Value = (double)contexto.DfeProxy.Totais.IcmsTotal.TotalValor;
                RadioTotal.IsChecked = true;

                // The purchase account and billing form come from the financial configuration, not
                // from the Dfe.
                TxtPlanoContas.Tag = Configuracao.Current.ConfiguracaoFinanceiro.PlanoContasCompra;
                TxtPlanoContas.Text = Configuracao.Current.ConfiguracaoFinanceiro.PlanoContasCompra.Nome;

                TxtFormaCobranca.Tag = Configuracao.Current.ConfiguracaoFinanceiro.FormaCobrancaCompra;
                TxtFormaCobranca.Text = Configuracao.Current.ConfiguracaoFinanceiro.FormaCobrancaCompra.Nome;

                TxtDescricao.Text = $"Referente à NFe no. {contexto.DfeProxy.Numero}";

                // Carregar as parcelas calculadas a partir da NFe
                contexto.FaturasNovas = DfeBll.CalcularFaturas(contexto.DfeProxy);
            }
            else if (contexto.ConhecimentoProxy?.Id > 0)
            {
                // For a transport document, the issuer (Emitente) is the person billed. The
                // account used is the freight account from configuration.
                TxtPessoaId.Tag = contexto.ConhecimentoProxy.Emitente;
                TxtPessoaId.Text = contexto.ConhecimentoProxy.Emitente.Id.ToString();
                TxtPessoaNome.Text = contexto.ConhecimentoProxy.Emitente.NomeFantasia;
                TxtPessoaId.IsReadOnly = true;
                BtnPessoa.IsEnabled = false;
                ChbProgramado.IsChecked = true;

                TxtDocumento.Text = contexto.ConhecimentoProxy.Numero;
                TxtValor.Value = (double)contexto.ConhecimentoProxy.ValorServico;
                RadioTotal.IsChecked = true;

                TxtFormaCobranca.Tag = Configuracao.Current.ConfiguracaoFinanceiro.FormaCobrancaCompra;
                TxtFormaCobranca.Text = Configuracao.Current.ConfiguracaoFinanceiro.FormaCobrancaCompra.Nome;

                TxtPlanoContas.Tag = Configuracao.Current.ConfiguracaoFinanceiro.PlanoContasFrete;
                TxtPlanoContas.Text = Configuracao.Current.ConfiguracaoFinanceiro.PlanoContasFrete.Nome;

                TxtDescricao.Text = "Referente ao conhecimento de transpote no. " + contexto.ConhecimentoProxy.Numero;
            }
            else if (PantherTabs.Instancia.LastTag2 != null && PantherTabs.Instancia.LastTag2 is Fatura)
            {
                // An existing invoice is loaded for editing. It is added as the only new
                // installment, and its DfeProxy is copied so the link to the Dfe is kept.
                Fatura fatura = PantherTabs.Instancia.LastTag2 as Fatura;

                TxtPessoaId.Tag = fatura.Pessoa;
                TxtPessoaId.Text = fatura.Pessoa.Id.ToString();
                TxtPessoaNome.Text = fatura.Pessoa.NomeFantasia;
                TxtPessoaId.IsReadOnly = true;
                BtnPessoa.IsEnabled = false;
                ChbProgramado.IsChecked = true;

                TxtDocumento.Text = fatura.Documento;
                TxtValor.Value = (double)fatura.Valor;
                RadioTotal.IsChecked = true;

                TxtPlanoContas.Tag = Configuracao.Current.ConfiguracaoFinanceiro.PlanoContasCompra;
                TxtPlanoContas.Text = Configuracao.Current.ConfiguracaoFinanceiro.PlanoContasCompra.Nome;

                TxtDescricao.Text = fatura.Descricao;

                contexto.FaturasNovas.Add(fatura);
                contexto.DfeProxy = fatura.DfeProxy;
            }
            else
                FuncoesDesktop.SetarFoco(TxtPessoaId);

            // Shows the total of any installments already present, for example those computed from
            // the Dfe.
            CalcularTotal();
        }

        /// <summary>
        /// Escape goes through the cancel button, so the user is still asked to confirm before
        /// losing changes.
        /// </summary>
        public void PantherPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
                this.BtnCancelar_Click(sender, e);
        }

        # region :: Funções Threads ::
        /// <summary>
        /// Runs before a view-model command. For a save, it copies the grid's cost centers onto
        /// each new installment.
        /// </summary>
        private void AntesExecutarComando(object sender, EventArgs e)
        {
            var contexto = (Negociacao_ViewModel)sender;

            if (contexto.ComandoExecutado == contexto.SalvarCommand)
            {
                List<FaturaCentroCusto> centros = null;
                // The grid is read through the dispatcher so the access happens on the UI thread
                // that owns the control, whatever thread raises this event.
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() => centros = (List<FaturaCentroCusto>)GradeCentroCusto.ItemsSource));

                foreach (Fatura fatura in contexto.FaturasNovas)
                {
                    // Clearing first makes repeated saves replace the allocation instead of adding
                    // to it. Each installment gets its own FaturaCentroCusto copies, so no entry
                    // points to two invoices.
                    fatura.CentrosCusto.Clear();
                    foreach (FaturaCentroCusto centro in centros)
                    {
                        FaturaCentroCusto item = new FaturaCentroCusto();
                        item.Fatura = fatura;
                        item.CentroCusto = centro.CentroCusto;
                        item.Porcentagem = centro.Porcentagem;
                        fatura.CentrosCusto.Add(item);
                    }
                }

            }
        }

        /// <summary>
        /// Handles the result of a command: a cancelled command is ignored, a failure shows
        /// RespostaComando, a successful save closes the view, and a generation fixes the amounts.
        /// </summary>
        private void DepoisExecutarComando(object sender, EventArgs e)
        {
            var contexto = (Negociacao_ViewModel)sender;

            // Cancellation is checked before Sucesso, so a cancelled command never shows an error
            // box.
            if (contexto.ComandoCancelado)
                return;

            if (!contexto.Sucesso)
            {
                LorlarenMessageBox.LorlarenBox.Show(contexto.RespostaComando, "Processo não executado", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            if (contexto.ComandoExecutado == contexto.SalvarCommand)
            {
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                {
                    // An empty AbaUuid means the view was opened as a window and not as a tab.
                    if (Funcoes.IsNull(this.AbaUuid))
                        this.Close();
                    else
                        PantherTabs.Instancia.FecharAba(this.AbaUuid);
                }));
            }
            else if (contexto.ComandoExecutado == contexto.GerarParcelasCommand)
            {
                // If no installment was generated there is nothing to spread, and the rest of the
                // method would fail on Last().
                if (contexto.FaturasNovas.Any() == false)
                    return;

                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() => 
                {
                    try
                    {
                        if (contexto.IsNegociacao)
                        {
                            // In a renegotiation, the open balance of the old invoices is divided
                            // evenly. Any rounding remainder goes to the installment due last, so
                            // the installments always add up to the old balance. Example: with
                            // 100.00 over 3 installments, if each comes out at 33.33, the last one
                            // gets 33.34.
                            contexto.FaturasNovas.ForEach(f => f.Valor = Funcoes.Arredondar(contexto.FaturasAntes.Sum(a => a.ValorAberto) / contexto.FaturasNovas.Count, 2));
                            var valorCorrigido = contexto.FaturasAntes.Sum(a => a.ValorAberto) - contexto.FaturasNovas.Sum(f => f.Valor);
                            contexto.FaturasNovas.OrderBy(f => f.Vencimento).Last().Valor += valorCorrigido;

                            // In total mode, the amount typed is the new total; in per-installment
                            // mode it is multiplied by the number of installments. Example: 110
                            // typed for 3 installments gives 330.
                            decimal empAnterior = RadioTotal.IsChecked.Value ? (decimal)TxtValor.Value : (decimal)TxtValor.Value * contexto.FaturasNovas.Count;
                            decimal empNovo = contexto.FaturasNovas.Sum(f => f.ValorAberto);

                            // If the agreed amount is above what the installments carry, the
                            // difference becomes interest. If the installments sum to 300 and 330
                            // was agreed, each gets 10 in interest, and any rounding remainder
                            // goes to the last due.
                            if (empAnterior > empNovo)
                            {
                                decimal juros = empAnterior - empNovo;
                                contexto.FaturasNovas.ForEach(f => f.Juros = Funcoes.Arredondar(juros / contexto.FaturasNovas.Count, 2));

                                decimal valorJurosCorrigido = juros - contexto.FaturasNovas.Sum(f => f.Juros);
                                contexto.FaturasNovas.OrderBy(f => f.Vencimento).Last().Juros += valorJurosCorrigido;
                            }

                            // The opposite case becomes a discount, split the same way. When both
                            // amounts are equal, neither interest nor discount is set.
                            if (empNovo > empAnterior)
                            {
                                decimal desconto = empNovo - empAnterior;
                                contexto.FaturasNovas.ForEach(f => f.Desconto = Funcoes.Arredondar(desconto / contexto.FaturasNovas.Count, 2));

                                decimal valorDescontoCorrigido = desconto - contexto.FaturasNovas.Sum(f => f.Desconto);
                                contexto.FaturasNovas.OrderBy(f => f.Vencimento).Last().Desconto += valorDescontoCorrigido;
                            }
                        }
                        else if (RadioTotal.IsChecked.Value)
                        {
                            // In total mode outside a renegotiation, the typed amount is split
                            // evenly with the same remainder rule. In per-installment mode nothing
                            // is changed here, because the template already carries the amount for
                            // each installment.
                            contexto.FaturasNovas.ForEach(f => f.Valor = Funcoes.Arredondar((decimal)TxtValor.Value / contexto.FaturasNovas.Count, 2));
                            var valorCorrigido = (decimal)TxtValor.Value - contexto.FaturasNovas.Sum(f => f.Valor);
                            contexto.FaturasNovas.OrderBy(f => f.Vencimento).Last().Valor += valorCorrigido;
                        }

                        // Runs only after the amounts are final, since it takes the old invoices
                        // and the adjusted new ones.
                        if (contexto.IsNegociacao)
                            NegociacaoBll.CalcularCentroCusto_e_Comissao(contexto.FaturasAntes, contexto.FaturasNovas);

                        this.CalcularTotal();
                    }
                    catch (Exception ex)
                    {
                        // Any error from the spreading or from NegociacaoBll is shown to the user
                        // and does not close the view, so the installments can be generated again.
                        LorlarenMessageBox.LorlarenBox.Show(ex.Message, "Processo não executado", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    }
                }));
            }
        }
        # endregion

        # region :: Funções TextBox ::
        /// <summary>
        /// Resolves the person typed in TxtPessoaId when the field loses focus. Nothing happens
        /// when the field is locked by a prefilled source.
        /// </summary>
        private void TxtPessoaId_LostFocus(object sender, RoutedEventArgs e)
        {
            Pessoa pessoa = null;

            if (TxtPessoaId.IsReadOnly)
                return;

            if (Funcoes.IsNull(TxtPessoaId.Text) == false)
            {
                using (var conexao = new Core.Dal.Conexao())
                {
                    // Text whose OnlyNumber form matches its trimmed self is treated as an id.
                    // StrToLongDef falls back to 0 when parsing fails.
                    if (Funcoes.OnlyNumber(TxtPessoaId.Text, false, false) == TxtPessoaId.Text.Trim())
                        pessoa = new Core.Dal.PessoaDal(conexao).Carregar(Funcoes.StrToLongDef(TxtPessoaId.Text, 0), CargaBusca.Simples);

                    var text = Funcoes.OnlyNumber(TxtPessoaId.Text, false, false);
                    // If the id finds nothing, a digit string of 11 or 14 characters is tried
                    // through the string overload of Carregar.
                    if (pessoa == null && (text.Length == 11 || text.Length ==14))
                        pessoa = new Core.Dal.PessoaDal(conexao).Carregar(text, CargaBusca.Simples);
                }

                if (pessoa != null)
                {
                    // An inactive person is rejected and the earlier Tag and name are left as they
                    // were.
                    if (pessoa.IsAtivo == false)
                    {
                        LorlarenBox.Show("A pessoa selecionado não está ativa", "Operação não realizada", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        return;
                    }

                    TxtPessoaId.Tag = pessoa;
                    TxtPessoaId.Text = pessoa.Id.ToString();
                    TxtPessoaNome.Text = pessoa.NomeFantasia;
                }
                else
                {
                    // With no match, the search dialog opens prefilled with the typed text.
                    // TxtPessoaId as sender selects the person branch of Button_Click.
                    Button_Click(sender, e);

                    if (pessoa == null)
                        FuncoesDesktop.SetarFoco(TxtPessoaId);
                }
            }
            else
            {
                // An empty field clears the selected person, so BtnGerarParcelas_Click will read a
                // null Tag.
                TxtPessoaId.Tag = null;
                TxtPessoaId.Text = string.Empty;
                TxtPessoaNome.Text = string.Empty;
            }
        }

        /// <summary>
        /// F3 on one of the three lookup fields opens its search dialog; the key is only marked as
        /// handled in that case.
        /// </summary>
        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = true;

            if (e.Key == Key.F3)
            {
                if (sender == TxtPessoaId)
                    this.Button_Click(BtnPessoa, e);
                else if (sender == TxtFormaCobranca)
                    this.Button_Click(BtnFormaCobranca, e);
                else if (sender == TxtPlanoContas)
                    this.Button_Click(BtnPlanoContas, e);
                else
                    e.Handled = false;
            }
            else
                e.Handled = false;
        }
        # endregion

        # region :: Funções Botões ::
        /// <summary>
        /// Routes text boxes and buttons by sender to their search dialog. Each dialog returns its
        /// choice in Tag, and a null Tag leaves the field as it was.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Negociacao_ViewModel contexto = (Negociacao_ViewModel)base.DataContext;

            if (sender == TxtPessoaId || sender == TxtPessoaNome || sender == BtnPessoa)
            {
                // The person cannot be changed once a source document or old invoice has fixed it.
                if (TxtPessoaId.IsReadOnly)
                    return;

                PessoaListagem_Window pesquisar = new PessoaListagem_Window();
                pesquisar.TextoPesquisa = TxtPessoaId.Text;
                pesquisar.SomenteAtivos = true;
                // Receivables search among clients; every other invoice type searches among
                // suppliers.
                pesquisar._TipoDePessoaBusca = contexto.TipoDeFatura == FaturaTipo.ContasReceber ? PessoaListagem_Window.TipoDePessoaBusca.Cliente : PessoaListagem_Window.TipoDePessoaBusca.Fornecedor;
                pesquisar.ShowDialog();

                if (pesquisar.Tag != null)
                {
                    TxtPessoaId.Tag = pesquisar.Tag as Pessoa;
                    TxtPessoaId.Text = (pesquisar.Tag as Pessoa).Id.ToString();
                    TxtPessoaNome.Text = (pesquisar.Tag as Pessoa).NomeFantasia;
                }
            }
            else if (sender == TxtFormaCobranca || sender == BtnFormaCobranca)
            {
                FormaCobrancaListagem_Window pesquisar = new FormaCobrancaListagem_Window();
                pesquisar.ShowDialog();

                if (pesquisar.Tag != null)
                {
                    TxtFormaCobranca.Tag = pesquisar.Tag as FormaCobranca;
                    TxtFormaCobranca.Text = (pesquisar.Tag as FormaCobranca).Nome;
                }
            }
            else if (sender == TxtPlanoContas || sender == BtnPlanoContas)
            {
                PlanoContaListagem_Window pesquisar = new PlanoContaListagem_Window();
                // SomenteMovimentacao is set, so the plan-of-accounts search is limited to that
                // option.
                pesquisar.SomenteMovimentacao = true;
                pesquisar.ShowDialog();

                if (pesquisar.Tag != null)
                {
                    TxtPlanoContas.Tag = pesquisar.Tag as PlanoConta;
                    TxtPlanoContas.Text = (pesquisar.Tag as PlanoConta).Nome;
                }
            }
        }
        # endregion

        # region " :: Botões Centro de Custo :: "
        /// <summary>
        /// Adds a cost center picked in the dialog. A center whose Id is already in the grid is
        /// ignored, and the new row starts with no percentage set.
        /// </summary>
        private void CentroCustoAdicionar_Click(object sender, RoutedEventArgs e)
        {
            CentroCustoListagem_Window pesquisar = new CentroCustoListagem_Window();
            pesquisar.ShowDialog();

            if (pesquisar.Tag == null)
                return;

            CentroCusto centro = (CentroCusto)pesquisar.Tag;

            if ((GradeCentroCusto.ItemsSource as List<FaturaCentroCusto>).Exists(c => c.CentroCusto.Id == centro.Id))
                return;

            (GradeCentroCusto.ItemsSource as List<FaturaCentroCusto>).Add(new FaturaCentroCusto() { CentroCusto = centro });
            // List<T> raises no change notifications, so the grid has to be refreshed by hand
            // after every add or remove.
            GradeCentroCusto.Items.Refresh();
        }

        /// <summary>
        /// Removes the selected row only after the user confirms.
        /// </summary>
        private void CentroCustoRemover_Click(object sender, RoutedEventArgs e)
        {
            if (GradeCentroCusto.SelectedItem == null)
                return;

            if (LorlarenBox.Show("Deseja remover este centro de custo?", "Remover Centro de Custo", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                (GradeCentroCusto.ItemsSource as List<FaturaCentroCusto>).Remove((FaturaCentroCusto)GradeCentroCusto.SelectedItem);
                GradeCentroCusto.Items.Refresh();
            }
        }
        # endregion

        # region :: Botões Basicos ::
        /// <summary>
        /// Builds a template Fatura from the form and hands it to GerarParcelasCommand together
        /// with the installment count text. DepoisExecutarComando then adjusts the generated
        /// installments.
        /// </summary>
        private void BtnGerarParcelas_Click(object sender, RoutedEventArgs e)
        {
            Negociacao_ViewModel contexto = (Negociacao_ViewModel)base.DataContext;
            var command = contexto.GerarParcelasCommand as CommandHandler;
            var parcelas = TxtParcelas.Text;
            var fatura = new Fatura();
            fatura.Tipo = contexto.TipoDeFatura;
            // A renegotiation keeps the company of the first old invoice; anything else uses the
            // company of the current session.
            fatura.IdEmpresa = contexto.FaturasAntes?.Any() == true ? contexto.FaturasAntes.FirstOrDefault().IdEmpresa : Sessao.Current.Acesso.Empresa.Id;

            // These casts read null when no selection was made; the view model receives the
            // template with those null references.
            fatura.Pessoa = (Pessoa)TxtPessoaId.Tag;
            fatura.FormaCobranca = (FormaCobranca)TxtFormaCobranca.Tag;
            fatura.Documento = TxtDocumento.Text.Trim();
            fatura.Descricao = TxtDescricao.Text.Trim();
            // Only per-installment mode outside a renegotiation sets a value here. Otherwise Valor
            // is 0, and the amounts are filled in after generation.
            fatura.Valor = RadioParcela.IsChecked.Value && contexto.IsNegociacao == false ? (decimal)TxtValor.Value : 0;

            fatura.PlanoConta = (PlanoConta)TxtPlanoContas.Tag;
            // The template holds the grid's own list, not a copy. AntesExecutarComando later gives
            // each installment separate entries.
            fatura.CentrosCusto = (List<FaturaCentroCusto>)GradeCentroCusto.ItemsSource;

            command.Execute(parcelas, fatura);
        }

        private void DataGrid_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            // CellEditEnding fires before the edited value is committed, so the total is counted
            // after the commit.
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(this.CalcularTotal));
        }

        /// <summary>
        /// Sums the open amount of the new installments and shows it as currency with two decimals.
        /// </summary>
        private void CalcularTotal()
        {
            Negociacao_ViewModel contexto = (Negociacao_ViewModel)base.DataContext;

            LblTotal.Text = $"Total: {contexto.FaturasNovas.Sum(f => f.ValorAberto):C2}";
        }

        /// <summary>
        /// The renegotiation description goes in as the command parameter. The cost centers are
        /// copied in AntesExecutarComando before the save runs.
        /// </summary>
        private void BtnSalvar_Click(object sender, RoutedEventArgs e)
        {
            Negociacao_ViewModel contexto = (Negociacao_ViewModel)base.DataContext;
            contexto.SalvarCommand.Execute(TxtDescricaoNegociacao.Text);
        }

        /// <summary>
        /// Asks before discarding changes, then closes the window or the tab in the same way as a
        /// successful save.
        /// </summary>
        private void BtnCancelar_Click(object sender, RoutedEventArgs e)
        {
            if (LorlarenBox.Show("Deseja cancelar a edição (as informações alteradas serão perdidadas)?", "Cancelar Operação", MessageBoxButton.YesNo, MessageBoxImage.Asterisk) == MessageBoxResult.Yes)
            {
                if (Funcoes.IsNull(this.AbaUuid))
                    this.Close();
                else
                    PantherTabs.Instancia.FecharAba(this.AbaUuid);
            }
        }
        # endregion
        # region :: Implementação de tabs ::
        /// <summary>
        /// Set by the tab host when the view runs as a tab; the close logic checks it to choose
        /// between Close and FecharAba.
        /// </summary>
        public string AbaUuid { get; set; }
        public List<string> AbasAguardando { get; set; }

        public void AoFecharUmaAba(object sender, EventArgs e)
        {

        }
        # endregion

    }
}
