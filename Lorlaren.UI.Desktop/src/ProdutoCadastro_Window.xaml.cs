/*
 * Drives the product registration form: on start it takes the product handed over through
 * PantherTabs.Instancia.LastTag, binds a Produto_ViewModel and runs its InicializarCommand, then
 * reacts to the view model's before and after command events to fix purchase multiples, report
 * failures and close on a successful save. Most lookups open a listing window modally and read the
 * chosen record from that window's Tag, sometimes reloading it by Id through a DAL before
 * assigning it to ProdutoSelecionado. NumericUpDown_LostFocus is the shared cost and price
 * routine: it fills the cost labels and keeps sale price, gross margin and markup consistent, both
 * for the main price and for the multiple-discount price. The form runs either as a standalone
 * window or inside a tab, and AbaUuid decides which way it closes.
 */
using MahApps.Metro.Controls;
using Lorlaren.Business;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using Lorlaren.UI.Desktop.Shared;
using Lorlaren.UI.ViewModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace Lorlaren.UI.Desktop.Window
{
    /// <summary>
    /// Interação lógica para ProdutoCadastro_Window.xaml
    /// </summary>
    public partial class ProdutoCadastro_Window : MahApps.Metro.Controls.MetroWindow, IPantherWindow
    {
        public ProdutoCadastro_Window()
        {
            InitializeComponent();
        }

        public void OnInitialized(object sender, RoutedEventArgs e)
        {
            // Read before anything else, because the opener puts the product to edit in LastTag
            // and the same slot is later reused to pass the saved product back.
            var tag = PantherTabs.Instancia.LastTag;

            var viewModel = new Produto_ViewModel();
            // Both handlers are attached before InicializarCommand runs, so the after-event for
            // the initialize command reaches DepoisExecutarComando and the first cost calculation
            // happens.
            viewModel.AntesExecutarComando += AntesExecutarComando;
            viewModel.DepoisExecutarComando += DepoisExecutarComando;

            // The subscription is removed again in AoFecharUmaAba, but only when this form's own
            // tab closes.
            PantherTabs.Instancia.AoFecharUmaAba += AoFecharUmaAba;

            // Faz a primeira verificação nos campos ~>
            TextBox_LostFocus(TxtNcm, e);
            // Runs before DataContext is set: it normalises any text already in the NCM and CEST
            // boxes and fills their description boxes from the database.
            TextBox_LostFocus(TxtCest, e);
            // <~

            DataContext = viewModel;
            // The cast succeeds when the tag is null, so the view model receives null in that case
            // and decides how to start.
            viewModel.InicializarCommand.Execute((Produto)tag);
        }

        public void PantherPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Marks the key as handled up front, and only the final else branch gives it back, so
            // keys other than F5, Escape and F10 still reach the focused control.
            e.Handled = true;
            if (e.Key == Key.F5)
            {
                (DataContext as Produto_ViewModel).SalvarCommand.Execute(null);
            }
            else if (e.Key == Key.Escape)
            {
                // Escape goes through the same confirmation as the Cancel button, so unsaved edits
                // are never dropped without a prompt.
                BtnCancelar_Click(sender, e);
            }
            else if (e.SystemKey == Key.F10)
            {
                (FindResource("ListaUnidade") as System.Windows.Data.ObjectDataProvider).Refresh();
                // WPF reports F10 through SystemKey rather than Key. Any pending row edit is
                // cancelled before the supplier grid refresh, because WPF's Items.Refresh fails
                // while an edit is open.
                GradeFornecedores.CancelEdit();
                GradeFornecedores.Items.Refresh();
            }
            else
            {
                e.Handled = false;
            }
        }

        /// <summary>
        /// When empty the form is a standalone window and closes itself; otherwise it is the
        /// identifier of the tab hosting it, and closing goes through PantherTabs.
        /// </summary>
        public string AbaUuid { get; set; }

        public List<string> AbasAguardando { get; set; }

        /// <summary>
        /// Every open tab receives this event; comparing the closed tab's text with AbaUuid makes
        /// only this form's own tab detach the handler.
        /// </summary>
        public void AoFecharUmaAba(object sender, EventArgs e)
        {
            if ((e as PantherEventArgs).Texto == AbaUuid)
                PantherTabs.Instancia.AoFecharUmaAba -= AoFecharUmaAba;
        }

        /// <summary>
        /// Called by the view model before any command runs; only SalvarCommand is acted on here.
        /// </summary>
        private void AntesExecutarComando(object sender, EventArgs e)
        {
            var contexto = (Produto_ViewModel)sender;
            if (contexto.ComandoExecutado == contexto.SalvarCommand)
            {
                // Verifica se encontra registros com multiplos divergentes

                if (contexto.ProdutoSelecionado?.Fornecedores?.Count > 0 &&
                    contexto.ProdutoSelecionado.Fornecedores.Exists(pf => pf.MultiploCompra != contexto.ProdutoSelecionado.MultiploVenda))
                {
                    // Example: with MultiploVenda 12 and one supplier whose MultiploCompra is 6,
                    // answering Yes sets every supplier's MultiploCompra to 12 before the save
                    // goes on. Answering No saves the values unchanged.
                    if (LorlarenMessageBox.LorlarenBox.Show("Existe uma ou mais relações produto-fornecedor com o multiplo de compra diferente do multiplo de venda." + Environment.NewLine +
                        "Deseja igualar o(s) multiplo(s) de compra com o de venda?",
                        "Multiplo de compra: Relação produto-fornecedor", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        // Corrige os multiplos
                        contexto.ProdutoSelecionado.Fornecedores.ForEach(pf => pf.MultiploCompra = contexto.ProdutoSelecionado.MultiploVenda);
                    }
                }
            }
        }

        /// <summary>
        /// Called after each command runs. A cancelled command exits silently, a failed one shows
        /// the view model's RespostaComando, and a successful save or initialize gets its own
        /// follow-up step.
        /// </summary>
        private void DepoisExecutarComando(object sender, EventArgs e)
        {
            var contexto = (Produto_ViewModel)sender;
            if (contexto.ComandoCancelado)
            {
                return;
            }

            if (contexto.Sucesso == false)
            {
                LorlarenMessageBox.LorlarenBox.Show(contexto.RespostaComando, "Falha ao executar comando", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            // Para efeito rápido de atualização na tela por parte do usuário
            if (contexto.ComandoExecutado == contexto.SalvarCommand)
            {
                // Invoke is synchronous but queued at Background priority, so the window closes
                // only after pending higher-priority dispatcher work, such as rendering, has run.
                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                {
                    // In standalone mode the caller reads the saved product from Tag after
                    // ShowDialog. In tab mode it is handed back through LastTag before the tab is
                    // closed.
                    if (Funcoes.IsNull(AbaUuid))
                    {
                        Tag = contexto.ProdutoSelecionado;
                        Close();
                    }
                    else
                    {
                        PantherTabs.Instancia.LastTag = contexto.ProdutoSelecionado;
                        PantherTabs.Instancia.FecharAba(AbaUuid);
                    }
                }));

                return;
            }

            if (contexto.ComandoExecutado == contexto.InicializarCommand)
            {
                // Guarantees a non-null SubGrupoProduto so bindings on the subgroup combo have an
                // object to read and write.
                contexto.ProdutoSelecionado.SubGrupoProduto = contexto.ProdutoSelecionado.SubGrupoProduto ?? new SubGrupoProduto();

                // Carrega a última alteração do produto
                contexto.CarregarUltimaAlteracaoCommand.Execute(null);
                // Recalculates costs and prices once the loaded values have been bound. Passing
                // this as sender matches no specific field, so the markup branch derives the sale
                // price.
                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                {
                    NumericUpDown_LostFocus(this, new RoutedEventArgs());
                }));
            }
        }

        /// <summary>
        /// F3 opens the lookup that belongs to the focused field, Delete clears that field's value,
        /// and any other key is released back to the control.
        /// </summary>
        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = true;
            if (e.Key == Key.F3)
            {
                // Both the group text box and the subgroup combo open the group lookup, because
                // the subgroup depends on the chosen group.
                if (sender == TxtDepartamento)
                    BtnDepartamento_Click(sender, e);
                else if (sender == TxtUnidadeMedida)
                    BtnUnidadeMedida_Click(sender, e);
                else if (sender == TxtMarca)
                    BtnMarca_Click(sender, e);
                else if (sender == TxtSimilaridade)
                    BtnSimilaridade_Click(sender, e);
                else if (sender == TxtGrupo || sender == CmbSubGrupo)
                    BtnGrupo_Click(sender, e);
                else if (sender == TxtTabelaFiscal)
                    BtnTabelaFiscal_Click(sender, e);
                else if (sender == TxtNcm)
                    BtnNcm_Click(sender, e);
                else if (sender == TxtCest)
                    BtnCest_Click(sender, e);
                else if (sender == TxtSherwinProduto)
                    BtnSherwinProduto_Click(sender, e);
            }
            else if (e.Key == Key.Delete)
            {
                // Marca and IdEmpresa are cleared to null, while subgroup and similarity are
                // replaced with new empty objects, keeping a non-null instance for their bindings.
                if (sender == TxtMarca)
                    (DataContext as Produto_ViewModel).ProdutoSelecionado.Marca = null;
                else if (sender == CmbSubGrupo)
                    (DataContext as Produto_ViewModel).ProdutoSelecionado.SubGrupoProduto = new SubGrupoProduto();
                else if (sender == CmbEmpresa)
                    (DataContext as Produto_ViewModel).ProdutoSelecionado.IdEmpresa = null;
                else if (sender == TxtSimilaridade)
                    (DataContext as Produto_ViewModel).ProdutoSelecionado.Similaridade = new Similaridade();
            }
            else
            {
                e.Handled = false;
            }
        }

        /// <summary>
        /// Only the text boxes are filled here; the NCM value reaches the product through whatever
        /// binding TxtNcm has.
        /// </summary>
        private void BtnNcm_Click(object sender, RoutedEventArgs e)
        {
            var window = new TabelaNcmListagem_Window();
            window.ShowDialog();

            // A null Tag means the listing was closed without choosing a record.
            if (window.Tag != null)
            {
                var ncm = (TabelaNcm)window.Tag;

                // Para carregar o registro desejando aplica-lo
                using (var conn = new Conexao())
                {
                    TxtNcm.Text = ncm.Numero;
                    TxtNcmDescricao.Text = ncm.Descricao;
                }
            }
        }

        private void BtnCest_Click(object sender, RoutedEventArgs e)
        {
            var window = new TabelaCestListagem_Window();
            window.ShowDialog();

            if (window.Tag != null)
            {
                var cest = (TabelaCest)window.Tag;

                // Para carregar o registro desejando aplica-lo
                using (var conn = new Conexao())
                {
                    TxtCest.Text = cest.Numero;
                    TxtCestDescricao.Text = cest.Descricao;
                }
            }
        }

        /// <summary>
        /// The chosen unit is reloaded by Id through UnidadeMedidaDal, so the product gets the full
        /// database record rather than the listing row.
        /// </summary>
        private void BtnUnidadeMedida_Click(object sender, RoutedEventArgs e)
        {
            var window = new UnidadeMedidaListagem_Window();
            window.ShowDialog();

            if (window.Tag != null)
            {
                var um = (UnidadeMedida)window.Tag;

                // Para carregar o registro desejando aplica-lo
                using (var conn = new Conexao())
                {
                    var dao = new UnidadeMedidaDal(conn);

                    (DataContext as Produto_ViewModel).ProdutoSelecionado.UnidadeMedida = dao.Carregar(um.Id);
                }
            }
        }

        private void BtnDepartamento_Click(object sender, RoutedEventArgs e)
        {
            var window = new DepartamentoListagem_Window();
            window.ShowDialog();

            // Unlike the unit and group lookups, the chosen department and similarity are assigned
            // directly, without reloading them.
            if (window.Tag != null)
                (DataContext as Produto_ViewModel).ProdutoSelecionado.Departamento = (Departamento)window.Tag;
        }

        private void BtnSimilaridade_Click(object sender, RoutedEventArgs e)
        {
            var window = new SimilaridadeListagem_Window();
            window.ShowDialog();

            if (window.Tag != null)
                (DataContext as Produto_ViewModel).ProdutoSelecionado.Similaridade = (Similaridade)window.Tag;
        }

        private void BtnSherwinProduto_Click(object sender, RoutedEventArgs e)
        {
            // The Sherwin-Williams search is set to product mode, and only the Produto field of
            // the chosen entry is stored.
            var window = new SherwinWilliams_Window();
            window.TipoBusca = SherwinWilliams_Window.TipoBuscaSherwinWilliams.Produto;
            window.ShowDialog();

            if (window.Tag != null)
                (DataContext as Produto_ViewModel).ProdutoSelecionado.SherwinProduto = ((SherwinWilliams)window.Tag).Produto;
        }

        /// <summary>
        /// Shared LostFocus handler for the NCM and CEST boxes. Each branch first clears the
        /// description, so it stays blank when the code is empty or no record matches.
        /// </summary>
        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            if (sender == TxtNcm)
            {
                TxtNcmDescricao.Text = string.Empty;
                if (!Funcoes.IsNull(TxtNcm.Text))
                {
                    // The box is rewritten with Funcoes.OnlyNumber's result, so the lookup and the
                    // bound value both use the normalised code.
                    TxtNcm.Text = Funcoes.OnlyNumber(TxtNcm.Text, false, false);

                    // Para carregar o registro desejando aplica-lo
                    using (var conn = new Conexao())
                    {
                        var dao = new TabelaNcmDal(conn);
                        // NCM records are looked up by the logged-in company's state (the Uf of
                        // the company address in Sessao) together with the number.
                        var ncm = dao.Carregar(Sessao.Current.Acesso.Empresa.EnderecoCidade.Uf, TxtNcm.Text);

                        if (ncm != null)
                        {
                            TxtNcmDescricao.Text = ncm.Descricao;
                        }
                    }
                }
            }
            else if (sender == TxtCest)
            {
                TxtCestDescricao.Text = string.Empty;
                if (!Funcoes.IsNull(TxtCest.Text))
                {
                    TxtCest.Text = Funcoes.OnlyNumber(TxtCest.Text, false, false);

                    // Para carregar o registro desejando aplica-lo
                    using (var conn = new Conexao())
                    {
                        var dao = new TabelaCestDal(conn);
                        var cests = dao.ListarPeloCest(TxtCest.Text);

                        if (cests.Any())
                        {
                            // Several CEST records can share a number; the first one returned
                            // supplies the description.
                            TxtCestDescricao.Text = cests.First().Descricao;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Loads the base, package and colorant lists on a worker thread over one connection, then
        /// unlocks the tint-related controls. IsBusy is raised only while the queries run.
        /// </summary>
        private async void BtnAlterarBaseCorante_Click(object sender, RoutedEventArgs e)
        {
            List<SherwinWilliams> bases = new List<SherwinWilliams>();
            List<SherwinWilliams> embalagens = new List<SherwinWilliams>();
            List<SherwinWilliams> corantes = new List<SherwinWilliams>();

            (DataContext as Produto_ViewModel).IsBusy = true;
            await System.Threading.Tasks.Task.Run(() =>
            {
                using (var conn = new Conexao())
                {
                    bases = new SherwinWilliamsDal(conn).ListarBases();
                    embalagens = new SherwinWilliamsDal(conn).ListarEmbalagens();
                    corantes = new SherwinWilliamsDal(conn).ListarCorantes();
                }
            });
            (DataContext as Produto_ViewModel).IsBusy = false;

            // After the await the code is back on the UI thread, so the combos can be filled and
            // enabled here. IsEditable is false so only listed items can be chosen.
            CmbBase.ItemsSource = bases;
            CmbBase.IsEnabled = true;
            CmbBase.IsEditable = false;

            CmbEmbalagem.ItemsSource = embalagens;
            CmbEmbalagem.IsEnabled = true;
            CmbEmbalagem.IsEditable = false;

            CmbCorante.ItemsSource = corantes;
            CmbCorante.IsEnabled = true;
            CmbCorante.IsEditable = false;

            TxtCoranteMls.IsEnabled = true;
            TxtSherwinProduto.IsEnabled = true;
            BtnSherwinProduto.IsEnabled = true;
        }

        private void BtnMarca_Click(object sender, RoutedEventArgs e)
        {
            var window = new MarcaListagem_Window();
            window.ShowDialog();

            if (window.Tag != null)
                (DataContext as Produto_ViewModel).ProdutoSelecionado.Marca = (Marca)window.Tag;
        }

        private void BtnGrupo_Click(object sender, RoutedEventArgs e)
        {
            var window = new GrupoProdutoListagem_Window();
            window.ShowDialog();

            if (window.Tag != null)
            {
                // Although named sub, this is the chosen GrupoProduto. It is reloaded with
                // CargaBusca.Completa before it is assigned.
                var sub = (GrupoProduto)window.Tag;

                // Para carregar o registro desejando aplica-lo
                using (var conn = new Conexao())
                {
                    var dao = new GrupoProdutoDal(conn);

                    (DataContext as Produto_ViewModel).ProdutoSelecionado.GrupoProduto = dao.Carregar(sub.Id, Core.Model.CargaBusca.Completa);
                }
            }
        }

        private void BtnTabelaFiscal_Click(object sender, RoutedEventArgs e)
        {
            var window = new TabelaFiscalListagem_Window();
            window.ShowDialog();

            if (window.Tag != null)
            {
                var tf = (TabelaFiscal)window.Tag;

                // Para carregar o registro desejando aplica-lo
                using (var conn = new Conexao())
                {
                    var dao = new TabelaFiscalDal(conn);

                    (DataContext as Produto_ViewModel).ProdutoSelecionado.TabelaFiscal = dao.Carregar(tf.Id);
                }

                // The fiscal grid is refreshed explicitly so it redraws from the newly assigned
                // fiscal table.
                GradeFiscal.Items.Refresh();
            }
        }

        #region Buttons

        /// <summary>
        /// After confirmation the form closes the same way a save does: Close in standalone mode,
        /// otherwise FecharAba for its tab. Nothing is saved.
        /// </summary>
        private void BtnCancelar_Click(object sender, RoutedEventArgs e)
        {
            if (LorlarenMessageBox.LorlarenBox.Show("Deseja cancelar a edição (as informações alteradas serão perdidadas)?",
                "Cancelar Operação", MessageBoxButton.YesNo, MessageBoxImage.Asterisk) == MessageBoxResult.Yes)
            {
                if (Funcoes.IsNull(AbaUuid))
                    Close();
                else
                    PantherTabs.Instancia.FecharAba(AbaUuid);
            }
        }

        #endregion

        private void ComboBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Freight is shown as a two-decimal percentage when CustoTipoFrete is Porcentagem and
            // as currency otherwise. Sending TxtFreteValor makes the recalculation take the markup
            // branch.
            TxtFreteValor.StringFormat = (DataContext as Produto_ViewModel).ProdutoSelecionado.CustoTipoFrete == TipoFreteProduto.Porcentagem ? "{}{0:N2} %" : "C2";
            NumericUpDown_LostFocus(TxtFreteValor, e);
        }

        /// <summary>
        /// Central recalculation, run when a numeric field loses focus. It relies on
        /// ProdutoBll.CalcularCusto for the partial values, and the sender decides which of sale
        /// price, gross margin or markup is treated as the input.
        /// </summary>
        private void NumericUpDown_LostFocus(object sender, RoutedEventArgs e)
        {
            var viewModel = (DataContext as Produto_ViewModel);

            Produto produto = viewModel.ProdutoSelecionado;
            if (produto == null)
            {
                // A null product, for example before initialization finishes, leaves every label
                // and value as it is.
                return;
            }

            decimal parcial1 = 0, parcial2 = 0, parcialDescontoDiferenciado = 0, parcialIpi = 0, parcialIcms = 0, valorFrete = 0, porcentagemFrete = 0;
            ProdutoBll.CalcularCusto(produto, out parcial1, out parcial2, out parcialDescontoDiferenciado, out parcialIpi, out parcialIcms, out valorFrete, out porcentagemFrete);

            LblParcial1.Text = $"Parcial 1: {parcial1:C4}";
            LblParcial2.Text = $"Parcial 2: {parcial2:C4}";
            LblParcial3.Text = $"Parcial 3: {parcialDescontoDiferenciado:C4}";
            LblFinal.Text = $"Custo final: {produto.CustoFinal:C4}";
            // Shows the reduction from purchase price to final cost. Example: purchase 100 and
            // final cost 85 give (1 - 0.85) * 100 = 15.00 %. A purchase price of zero shows 0.
            LblFinalPorcentagem.Text = $"({((produto.CustoPrecoCompra > 0) ? ((1 - (produto.CustoFinal / produto.CustoPrecoCompra)) * 100) : 0).ToString("N2")} %)"; 

            if (viewModel.ProdutoSelecionado.CustoTipoFrete == TipoFreteProduto.Porcentagem)
            {
                // The label shows freight in the form opposite to how it was typed: a percentage
                // input shows the money amount, and a value input shows the percentage.
                LblFrete.Text = valorFrete.ToString("C2");
            }
            if (viewModel.ProdutoSelecionado.CustoTipoFrete == TipoFreteProduto.Valor)
            {
                // Example: freight 5 over parcialDescontoDiferenciado 200 gives 2.50 %. A zero
                // base shows 0 instead of dividing.
                decimal porcentagemFretePercentualBase = parcialDescontoDiferenciado != 0 ? ((valorFrete / parcialDescontoDiferenciado) * 100) : 0;
                LblFrete.Text = $"{porcentagemFretePercentualBase :N2} %";
            }

            // Compatibilizar margens
            produto.CustoFinal = produto.CustoFinal;
            if (produto.CustoFinal > 0)
            {
                // Gross margin is a markup over cost. Example: cost 80 and MargemBruta 25 give
                // price 80 * 1.25 = 100.00, and then MargemMarkup (100 - 80) / 100 * 100 = 20.
                if (sender == TxtMargemBruta)
                {
                    produto.VendaValor = Funcoes.Arredondar(produto.CustoFinal * (1 + (produto.MargemBruta / 100)), 2);
                    produto.MargemMarkup = Funcoes.Arredondar(((produto.VendaValor - produto.CustoFinal) / produto.VendaValor) * 100, 4);
                }
                else if (sender == TxtValorVenda && produto.VendaValor != 0)
                {
                    produto.MargemMarkup = Funcoes.Arredondar(((produto.VendaValor - produto.CustoFinal) / produto.VendaValor) * 100, 4);
                    produto.MargemBruta = Funcoes.Arredondar(((produto.VendaValor / produto.CustoFinal) - 1) * 100, 4);
                }
                else
                {
                    // MarkupMargem
                    produto.VendaValor = Funcoes.Arredondar(100 * (produto.CustoFinal / ((1 - (produto.MargemMarkup / 100)) * 100)), 2);
                    produto.MargemBruta = Funcoes.Arredondar((( produto.VendaValor / produto.CustoFinal) - 1) * 100, 4);
                }
            }
            else
            {
                // With no positive final cost only the price is zeroed; both margins keep their
                // current values.
                produto.VendaValor = 0;
            }

            // Compatibilizar margens do valor multiplo de desconto
            if (produto.MultiploDescontoCustoFinal > 0)
            {
                // When MultiploDescontoManterMargem is set, the main margins are copied and the
                // discounted price is rebuilt from them, so this flag overrides whichever field
                // the user edited.
                if (produto.MultiploDescontoManterMargem)
                {
                    produto.MultiploDescontoMargemBruta = produto.MargemBruta;
                    produto.MultiploDescontoMargemMarkup = produto.MargemMarkup;
                    produto.MultiploDescontoVendaValor = Funcoes.Arredondar(produto.MultiploDescontoCustoFinal * (1 + (produto.MultiploDescontoMargemBruta / 100)), 2);
                }
                else if (sender == TxtMultiploDescontoMargemBruta)
                {
                    produto.MultiploDescontoVendaValor = Funcoes.Arredondar(produto.MultiploDescontoCustoFinal * (1 + (produto.MultiploDescontoMargemBruta / 100)), 2);
                    // Markup is rounded to 2 decimals in this block, while the main block above
                    // rounds it to 4.
                    produto.MultiploDescontoMargemMarkup = Funcoes.Arredondar(((produto.MultiploDescontoVendaValor - produto.MultiploDescontoCustoFinal) / produto.MultiploDescontoVendaValor) * 100, 2);
                }
                else if (sender == TxtMultiploDescontoMargemMarkup)
                {
                    produto.MultiploDescontoVendaValor = Funcoes.Arredondar(100 * (produto.MultiploDescontoCustoFinal / ((1 - (produto.MultiploDescontoMargemMarkup / 100)) * 100)), 2);
                    produto.MultiploDescontoMargemBruta = Funcoes.Arredondar(((produto.MultiploDescontoVendaValor / produto.MultiploDescontoCustoFinal) - 1) * 100, 4);
                }
                else if (sender == TxtMultiploDescontoValorVenda && produto.MultiploDescontoVendaValor != 0)
                {
                    // Calcular as duas margens a partir do valor de venda
                    produto.MultiploDescontoMargemMarkup = Funcoes.Arredondar(((produto.MultiploDescontoVendaValor - produto.MultiploDescontoCustoFinal) / produto.MultiploDescontoVendaValor) * 100, 2);
                    produto.MultiploDescontoMargemBruta = Funcoes.Arredondar(((produto.MultiploDescontoVendaValor / produto.MultiploDescontoCustoFinal) - 1) * 100, 4);
                }
                else
                {
                    produto.MultiploDescontoVendaValor = Funcoes.Arredondar(100 * (produto.MultiploDescontoCustoFinal / ((1 - (produto.MultiploDescontoMargemMarkup / 100)) * 100)), 2);
                    produto.MultiploDescontoMargemBruta = Funcoes.Arredondar(((produto.MultiploDescontoVendaValor / produto.MultiploDescontoCustoFinal) - 1) * 100, 4);
                }
            }
            else
            {
                // Without a positive discounted cost, the three multiple-discount fields are reset
                // together.
                produto.MultiploDescontoMargemBruta = 0;
                produto.MultiploDescontoMargemMarkup = 0;
                produto.MultiploDescontoVendaValor = 0;
            }

            // Runs last, after both price blocks have been updated.
            ProdutoBll.CalcularCustoMultiplo(produto);
        }

        private void BtnFornecedorAdicionar_Click(object sender, RoutedEventArgs e)
        {
            var window = new PessoaListagem_Window();
            // Limits the person listing to suppliers. No check is made for a supplier already in
            // the list, so the same one can be added twice.
            window._TipoDePessoaBusca = PessoaListagem_Window.TipoDePessoaBusca.Fornecedor;

            window.ShowDialog();

            if (window.Tag != null)
                (DataContext as Produto_ViewModel).ProdutoSelecionado.Fornecedores.Add(new ProdutoFornecedor() { Fornecedor = (Pessoa)window.Tag });
            
            // The grid is refreshed even when nothing was chosen, because the list does not notify
            // the grid of changes by itself.
            GradeFornecedores.Items.Refresh();
        }

        private void BtnFornecedorExcluir_Click(object sender, RoutedEventArgs e)
        {
            // IndexOf returns -1 when nothing is selected or the selected row is not in the list,
            // and the method then exits before asking.
            var index = (DataContext as Produto_ViewModel).ProdutoSelecionado.Fornecedores.IndexOf((ProdutoFornecedor)GradeFornecedores.SelectedItem);

            if (index == -1)
                return;

            if (LorlarenMessageBox.LorlarenBox.Show("Deseja remover o registro selecionado?", "Remover", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                (DataContext as Produto_ViewModel).ProdutoSelecionado.Fornecedores.RemoveAt(index);
            
            GradeFornecedores.Items.Refresh();
        }

        private void LblCustoMedio_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var dataContextBase = (DataContext as Produto_ViewModel);

            var userControl = new ProdutoCustoMedio_Window();
            // The cost history view gets its own view model built from the product being edited.
            userControl.DataContext = new ProdutoCustoMedio_ViewModel(dataContextBase.ProdutoSelecionado);

            SimpleChild.Title = "Histórico de custo médio";
            // Shown inside the SimpleChild overlay of this window instead of a separate window.
            SimpleChild.Content = userControl;
            SimpleChild.IsOpen = true;
        }

        #region Fotos

        private void BtnFotoCarregar_Click(object sender, RoutedEventArgs e)
        {
            var viewModel = ((Produto_ViewModel)this.DataContext);

            string file = FuncoesDesktop.SelecionarArquivo("Imagem", new[] { "png", "jpg", "jpeg", "bmp", "gif" });
            // File.Exists is false for a null or empty path, which covers a cancelled file dialog.
            if (!System.IO.File.Exists(file)) return;

            // The whole image file is read into memory and stored as bytes on the new photo,
            // linked by the current product Id.
            viewModel.ProdutoSelecionado.Fotos.Add(new ProdutoFoto()
            {
                ProdutoId = viewModel.ProdutoSelecionado.Id,
                Foto = System.IO.File.ReadAllBytes(file)
            });
            GradeFoto.Items.Refresh();
            // Selects the first photo in the list, which is not necessarily the one just added.
            viewModel.FotoSelecionada = viewModel.ProdutoSelecionado.Fotos.FirstOrDefault();
        }

        private void BtnFotoRemover_Click(object sender, RoutedEventArgs e)
        {
            var viewModel = ((Produto_ViewModel)this.DataContext);

            if (viewModel.FotoSelecionada == null)
                return;

            if (LorlarenMessageBox.LorlarenBox.Show("Deseja remover a foto selecionada?", "Remover", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                viewModel.ProdutoSelecionado.Fotos.Remove(viewModel.FotoSelecionada);
                GradeFoto.Items.Refresh();
            }
        }
        #endregion

        private void TextBox_LostFocus_1(object sender, RoutedEventArgs e)
        {
            var viewModel = ((Produto_ViewModel)this.DataContext);
            // The short name is always rebuilt from Nome, limited by Funcoes.LimitarString to 20,
            // so manual edits to it are replaced whenever this box loses focus.
            viewModel.ProdutoSelecionado.NomeReduzido = Funcoes.LimitarString(viewModel.ProdutoSelecionado.Nome, 20);
        }

        #region Empresas Amostra

        /// <summary>
        /// Adiciona uma nova empresa na lista
        /// </summary>
        private void BtnEmpresaAmostraAdicionar_Click(object sender, RoutedEventArgs e)
        {
            var viewModel = (this.DataContext as Produto_ViewModel);
            if (viewModel == null)
                return;
            // Ignored while the view model is busy, for example during the base and colorant load.
            if (viewModel.IsBusy) return;

            var empresaListagem = new EmpresaListagem_Window();
            empresaListagem.Selecionar = true;
            empresaListagem.ShowDialog();

            if (empresaListagem.Tag != null)
            {
                var empresa = (Empresa)empresaListagem.Tag;

                // Duplicates are detected by company Id, not by object reference, so a company
                // reloaded from another listing still counts as already added.
                if (!viewModel.ProdutoSelecionado.EmpresasAmostra.Exists(emp => emp.Empresa.Id == empresa.Id))
                {
                    viewModel.ProdutoSelecionado.EmpresasAmostra.Add(new EmpresaProdutoAmostra()
                    {
                        Empresa = empresa
                    });
                    GradeEmpresaAmostra.Items.Refresh();
                }
                else
                {
                    LorlarenMessageBox.LorlarenBox.Show
                   (
                       "A empresa selecionada já foi adicionada na lista.",
                       "Empresa já adicionada",
                       MessageBoxButton.OK,
                       MessageBoxImage.Asterisk
                   );
                }
            }
        }

        /// <summary>
        /// Exclui uma empresa da lista
        /// </summary>
        private void BtnEmpresaAmostraExcluir_Click(object sender, RoutedEventArgs e)
        {
            var viewModel = (this.DataContext as Produto_ViewModel);
            if (viewModel == null)
                return;
            if (viewModel.IsBusy) return;

            // Removal needs a row selected in the grid, bound to EmpresaAmostraSelecionada.
            // Otherwise an explanatory message is shown.
            if (viewModel.EmpresaAmostraSelecionada != null)
            {
                if (LorlarenMessageBox.LorlarenBox.Show(
                    $"Deseja remover a empresa {viewModel.EmpresaAmostraSelecionada.Empresa.Id} - {viewModel.EmpresaAmostraSelecionada.Empresa.NomeFantasia} ?",
                    "Remover",
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    viewModel.ProdutoSelecionado.EmpresasAmostra.Remove(viewModel.EmpresaAmostraSelecionada);
                    // The selection is cleared after removal so it does not keep pointing at a
                    // company that is no longer in the list.
                    viewModel.EmpresaAmostraSelecionada = null;
                    GradeEmpresaAmostra.Items.Refresh();
                }
            }
            else
            {
                LorlarenMessageBox.LorlarenBox.Show
                (
                    "Nenhuma empresa foi selecionada.",
                    "Nenhum registro selecionado",
                    MessageBoxButton.OK,
                    MessageBoxImage.Asterisk
                );
            }
        }

        #endregion
    }
}
