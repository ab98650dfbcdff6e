/*
 * Code-behind for a WPF window that applies one set of field changes to many products at once, in
 * three stages. OnInitialized installs a Produto_ViewModel as DataContext and loads the active
 * companies; the view model's search then fills GradeProdutos, where rows are ticked with Space or
 * a select-all checkbox. Button_Click validates the chosen options and builds one AlteracaoMassa
 * per ticked row on a background task, marshalling each item's control reads and price
 * recalculation back to the UI thread, then shows the results in GradePAlteracoes. BtnSalvar_Click
 * persists the marked results, their supplier links and their sample-company links inside one
 * transaction and closes the tab. Lookup dialogs hand back their pick through the dialog's Tag,
 * which the handlers copy either into a view-model filter or into a text box's Tag that later
 * serves as the new value.
 */
using Lorlaren.Business;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using Lorlaren.UI.Desktop.Shared;
using Lorlaren.UI.ViewModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Lorlaren.UI.Desktop.Window
{
    /// <summary>
    /// Lógica interna para ProdutoAlteracaoMassa_Window.xaml
    /// </summary>
    public partial class ProdutoAlteracaoMassa_Window : MahApps.Metro.Controls.MetroWindow, IPantherWindow
    {
        #region AlteracaoMassa
        /// <summary>
        /// One row of the preview grid: the product as loaded, the product as it will be saved, and
        /// the suppliers to link or unlink. Button_Click builds these and BtnSalvar_Click consumes
        /// them.
        /// </summary>
        class AlteracaoMassa
        {
            /// <summary>
            /// Set to true when the row is built. BtnSalvar_Click counts and saves only rows where
            /// this is still true, so a row whose flag is cleared afterwards is skipped.
            /// </summary>
            public Boolean Marcado { get; set; }
            /// <summary>
            /// The same object as the ClasseSource's Content. Button_Click may replace its Marca,
            /// Similaridade, Departamento, GrupoProduto, SubGrupoProduto and TabelaFiscal with
            /// freshly loaded entities, and BtnSalvar_Click diffs its EmpresasAmostra against
            /// Depois.
            /// </summary>
            public Produto Antes { get; set; }
            /// <summary>
            /// Built from Antes through Produto's constructor that takes a Produto, then edited
            /// field by field; this is the object handed to ProdutoDal.Salvar.
            /// </summary>
            public Produto Depois { get; set; }
            /// <summary>
            /// Copied from TxtFornecedorIncluir.Tag for every row; BtnSalvar_Click links it only
            /// when the include option is ticked and no relation already exists.
            /// </summary>
            public Pessoa FornecedorIncluir { get; set; }
            /// <summary>
            /// Copied from TxtFornecedorRemover.Tag for every row; BtnSalvar_Click deletes each
            /// existing relation with this supplier when the remove option is ticked.
            /// </summary>
            public Pessoa FornecedorRemover { get; set; }
        }
        #endregion

        #region Construtor

        public ProdutoAlteracaoMassa_Window()
        {
            InitializeComponent();
        }
        #endregion

        #region Abertura padrão do Window

        /// <summary>
        /// Initialisation runs in a fixed order: the view model must exist and have
        /// DepoisExecutarComando attached before any search, because that handler is what fills
        /// GradeProdutos with the results.
        /// </summary>
        public void OnInitialized(object sender, RoutedEventArgs e)
        {
            FuncoesDesktop.SetarFoco(TxtNome);
            // Everything below and most handlers reach the view model by casting DataContext, so
            // this assignment has to come before any of them.
            DataContext = new Produto_ViewModel();
            (DataContext as Produto_ViewModel).DepoisExecutarComando += DepoisExecutarComando;

            ChbValorCompra_Checked(sender, e);

            // Selecting a freight type here fires CmbTipoFrete_SelectionChanged, which sets the
            // display formats of the compra, frete and venda value boxes.
            CmbTipoFrete.SelectedItem = TipoFreteProduto.Porcentagem;

            #region Empresas amostra
            // The company list is read once, ordered by Id, and the company with Id 99 is filtered
            // out. ChbGradeEmpresasAmostra and Button_Click later read the IsDestacadoProxy flag
            // on these same objects.
            using (Conexao conexao = new Conexao())
            {
                (DataContext as Produto_ViewModel).EmpresasAmostra = new EmpresaDal(conexao).Listar(AtivoInativo.Ativo).OrderBy(x => x.Id).ToList();
                (DataContext as Produto_ViewModel).EmpresasAmostra = (DataContext as Produto_ViewModel).EmpresasAmostra.Where(x => x.Id != 99).ToList();
            }
            #endregion
        }
        #endregion

        #region PreviewKeyDown

        public void PantherPreviewKeyDown(object sender, KeyEventArgs e)
        {

        }
        #endregion

        #region IPantherWindow

        /// <summary>
        /// Identifier of the tab hosting this window; BtnSalvar_Click passes it to
        /// PantherTabs.Instancia.FecharAba to close the window after a successful save.
        /// </summary>
        public String AbaUuid { get; set; }
        /// <summary>
        /// Identifiers of other tabs this window waits on. AoFecharUmaAba reacts only to closing
        /// tabs whose identifier is listed here.
        /// </summary>
        public List<String> AbasAguardando { get; set; }

        /// <summary>
        /// The closed tab's identifier arrives in PantherEventArgs.Texto. When it is one this
        /// window waits on, the product search is re-run so the grid reflects any changes made
        /// there, the identifier is dropped from the list so it triggers only once, and focus
        /// returns to the name box.
        /// </summary>
        public void AoFecharUmaAba(object sender, EventArgs e)
        {
            var uuid = (e as PantherEventArgs).Texto;
            if (AbasAguardando.Contains(uuid))
            {
                (DataContext as Produto_ViewModel).PesquisarCommand.Execute(null);
                AbasAguardando.Remove(uuid);

                FuncoesDesktop.SetarFoco(TxtNome);
            }
        }
        #endregion

        #region Eventos do ViewModel

        /// <summary>
        /// Runs after every command of the view model. A cancelled command is ignored, a failed one
        /// shows RespostaComando as a warning, and a successful search rebuilds GradeProdutos;
        /// other successful commands fall through with no action.
        /// </summary>
        void DepoisExecutarComando(object sender, EventArgs e)
        {
            var contexto = sender as Produto_ViewModel;
            if (contexto.ComandoCancelado)
            {
                return;
            }

            if (!contexto.Sucesso)
            {
                LorlarenMessageBox.LorlarenBox.Show(contexto.RespostaComando, "Ação não executada", MessageBoxButton.OK, MessageBoxImage.Warning);

                return;
            }
         
            if (contexto.ComandoExecutado == contexto.PesquisarCommand)
            {
                // The grid is assigned through the dispatcher at Background priority, so the
                // update is queued behind pending UI work rather than run inline. The new list of
                // ClasseSource wrappers replaces the old one, so earlier ticks are lost after each
                // search.
                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(delegate
                {
                    List<ClasseSource> itens = ClasseSource.GetSource<Produto>(contexto.Produtos, true);

                    GradeProdutos.ItemsSource = itens;
                }));

                return;
            }
        }
        #endregion

        #region TextBox_KeyDown     
        /// <summary>
        /// Handled is set up front and cleared only at the end, so F3 and Delete are consumed for
        /// every sender, including boxes with no matching branch, while all other keys reach the
        /// control normally.
        /// </summary>
        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = true;
            var contexto = DataContext as Produto_ViewModel;

            // F3 opens the lookup for the box. Filter boxes and their Valor counterparts share the
            // same button handler, which uses the sender to decide whether the pick becomes a
            // filter or a new value.
            if (e.Key == Key.F3)
            {
                if ((sender == TxtDepartamento) || (sender == TxtDepartamentoValor))
                {
                    BtnDepartamento_Click(sender, e);
                }
                else if ((sender == TxtGrupo) || (sender == TxtGrupoValor))
                {
                    BtnGrupo_Click(sender, e);
                }
                else if ((sender == TxtMarca) || (sender == TxtMarcaValor))
                {
                    BtnMarca_Click(sender, e);
                }
                else if (sender == TxtFornecedor)
                {
                    BtnFornecedor_Click(sender, e);
                }
                else if (sender == TxtTabelaFiscalValor)
                {
                    BtnTabelaFiscalValor_Click(sender, e);
                }
                else if (sender == TxtSimilaridadeValor)
                {
                    BtnSimilaridde_Click(sender, e);
                }
                return;
            }

            // Delete clears the matching filter in the view model; the Valor boxes have no branch
            // here, so their picks can only be replaced, not cleared, from the keyboard.
            if (e.Key == Key.Delete)
            {
                if (sender == TxtDepartamento)
                {
                    contexto.DepartamentoFiltro = null;
                }
                else if (sender == TxtGrupo)
                {
                    contexto.GrupoProdutoFiltro = null;
                }
                else if (sender == TxtMarca)
                {
                    contexto.MarcaFiltro = null;
                }
                else if (sender == TxtFornecedor)
                {
                    contexto.FornecedorFiltro = null;
                }
                return;
            }

            e.Handled = false;
        }
        #endregion      

        #region BtnGrupo_Click
        /// <summary>
        /// A lookup dialog returns its pick through its Tag and leaves it null when nothing was
        /// chosen. Sent from TxtGrupoValor or BtnGrupoValor, the pick becomes the new group and
        /// CmbSubGrupo is reloaded with that group's subgroups; from any other sender it becomes
        /// the search filter.
        /// </summary>
        private void BtnGrupo_Click(object sender, RoutedEventArgs e)
        {
            GrupoProdutoListagem_Window window = new GrupoProdutoListagem_Window();
            window.ShowDialog();
            if (window.Tag != null)
            {
                if ((sender == TxtGrupoValor) || (sender == BtnGrupoValor))
                {
                    TxtGrupoValor.Tag = (window.Tag as GrupoProduto);
                    TxtGrupoValor.Text = (window.Tag as GrupoProduto).Nome;
                    using (Conexao conexao = new Conexao())
                    {
                        // The subgroup combo is repopulated on every group pick, so a subgroup
                        // chosen for an earlier group is no longer offered; Button_Click later
                        // reads CmbSubGrupo.SelectedItem as the new subgroup.
                        CmbSubGrupo.ItemsSource = new SubGrupoProdutoDal(conexao).Listar((GrupoProduto)TxtGrupoValor.Tag);
                        CmbSubGrupo.SelectedValuePath = "Id";
                        CmbSubGrupo.DisplayMemberPath = "Nome";
                    }
                }
                else
                {
                    (DataContext as Produto_ViewModel).GrupoProdutoFiltro = (window.Tag as GrupoProduto);
                }
            }
        }
        #endregion

        #region BtnFornecedor_Click
        /// <summary>
        /// Opens the person lookup restricted to suppliers and uses the pick as the search filter
        /// only; the suppliers to include or remove have their own handlers further down.
        /// </summary>
        private void BtnFornecedor_Click(object sender, RoutedEventArgs e)
        {
            PessoaListagem_Window window = new PessoaListagem_Window();
            window._TipoDePessoaBusca = PessoaListagem_Window.TipoDePessoaBusca.Fornecedor;
            window.ShowDialog();
            if (window.Tag != null)
            {
                (DataContext as Produto_ViewModel).FornecedorFiltro = (window.Tag as Pessoa);
            }
        }
        #endregion

        #region BtnMarca_Click
        /// <summary>
        /// Same pattern as BtnGrupo_Click: from TxtMarcaValor or BtnMarcaValor the pick is stored
        /// as the new brand in TxtMarcaValor.Tag, otherwise it becomes the brand filter.
        /// </summary>
        private void BtnMarca_Click(object sender, RoutedEventArgs e)
        {
            MarcaListagem_Window window = new MarcaListagem_Window();
            window.ShowDialog();
            if (window.Tag != null)
            {
                if (window.Tag != null)
                {
                    if ((sender == TxtMarcaValor) || (sender == BtnMarcaValor))
                    {
                        TxtMarcaValor.Tag = (window.Tag as Marca);
                        TxtMarcaValor.Text = (window.Tag as Marca).Nome;
                    }
                    else
                    {
                        (DataContext as Produto_ViewModel).MarcaFiltro = (window.Tag as Marca);
                    }
                }
            }
        }
        #endregion

        #region BtnSimilaridde_Click
        /// <summary>
        /// The similarity pick is used only as a new value, kept in TxtSimilaridadeValor.Tag for
        /// Button_Click; it is never a search filter.
        /// </summary>
        private void BtnSimilaridde_Click(object sender, RoutedEventArgs e)
        {
            SimilaridadeListagem_Window window = new SimilaridadeListagem_Window();
            window.ShowDialog();
            if (window.Tag != null)
            {
                if (window.Tag != null)
                {
                    TxtSimilaridadeValor.Tag = (window.Tag as Similaridade);
                    TxtSimilaridadeValor.Text = (window.Tag as Similaridade).Nome;
                }
            }
        }
        #endregion

        #region BtnDepartamento_Click
        /// <summary>
        /// From TxtDepartamentoValor or BtnDepartamentoValor the pick is the new department in
        /// TxtDepartamentoValor.Tag; from the filter box it becomes the department filter.
        /// </summary>
        private void BtnDepartamento_Click(object sender, RoutedEventArgs e)
        {
            DepartamentoListagem_Window window = new DepartamentoListagem_Window();
            window.ShowDialog();
            if (window.Tag != null)
            {
                if ((sender == TxtDepartamentoValor) || (sender == BtnDepartamentoValor))
                {
                    TxtDepartamentoValor.Tag = (window.Tag as Departamento);
                    TxtDepartamentoValor.Text = (window.Tag as Departamento).Nome;
                }
                else
                {
                    (DataContext as Produto_ViewModel).DepartamentoFiltro = (window.Tag as Departamento);
                }
            }
        }
        #endregion

        #region BtnTabelaFiscalValor_Click
        /// <summary>
        /// Stores the chosen fiscal table in TxtTabelaFiscalValor.Tag; Button_Click checks that Tag
        /// before allowing the fiscal-table change.
        /// </summary>
        private void BtnTabelaFiscalValor_Click(object sender, RoutedEventArgs e)
        {
            TabelaFiscalListagem_Window window = new TabelaFiscalListagem_Window();
            window.ShowDialog();
            if (window.Tag != null)
            {
                TxtTabelaFiscalValor.Tag = (window.Tag as TabelaFiscal);
                TxtTabelaFiscalValor.Text = (window.Tag as TabelaFiscal).Nome;
            }
        }   
        #endregion

        #region GradeProdutos_KeyDown

        /// <summary>
        /// Space toggles the tick of the selected row; any other key, or no selected row, leaves
        /// the grid untouched. The tick is the Checado flag Button_Click filters on.
        /// </summary>
        private void GradeProdutos_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Space)
            {
                return;
            }

            if (GradeProdutos.SelectedItem == null)
            {
                return;
            }

            ClasseSource origem = GradeProdutos.SelectedItem as ClasseSource;
            origem.Checado = !origem.Checado;
        }

        #endregion

        #region RdbValorCompra_Real_Checked

        /// <summary>
        /// Returns while the window is still initialising, because checked events can fire during
        /// XAML loading before the other controls named here are assigned.
        /// </summary>
        private void RdbValorCompra_Real_Checked(object sender, RoutedEventArgs e)
        {
            if (!this.IsInitialized)
            {
                return;
            }

            // "C2" shows the value as currency and the other format as a percentage. For compra
            // and venda it follows the Real radio button; for frete it follows the freight type,
            // so TipoFreteProduto.Valor shows currency and any other type a percentage.
            TxtCompraValor.StringFormat = (RdbValorCompra_Real.IsChecked.Value ? "C2" : "{}{0:N2} %");
            TxtFrete.StringFormat = ((TipoFreteProduto)CmbTipoFrete.SelectedItem == TipoFreteProduto.Valor ? "C2" : "{}{0:N2} %");
            TxtVendaValor.StringFormat = (RdbVendaValor_Real.IsChecked.Value ? "C2" : "{}{0:N2} %");
        }

        /// <summary>
        /// Reuses the format handler so the freight box switches between currency and percentage as
        /// soon as the freight type changes.
        /// </summary>
        private void CmbTipoFrete_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            RdbValorCompra_Real_Checked(sender, e);
        }
        #endregion

        #region BtnNcm_Click
        /// <summary>
        /// Copies the chosen NCM's number and description into the text boxes; Button_Click reads
        /// only the number, stripped to digits.
        /// </summary>
        private void BtnNcm_Click(object sender, RoutedEventArgs e)
        {
            TabelaNcmListagem_Window window = new TabelaNcmListagem_Window();
            window.ShowDialog();
            if (window.Tag != null)
            {
                var instancia = (window.Tag as TabelaNcm);
                using (Conexao conexao = new Conexao())
                {
                    TxtNcm.Text = instancia.Numero;
                    TxtNcmDescricao.Text = instancia.Descricao;
                }
            }
        }
        #endregion

        #region BtnCest_Click  
        /// <summary>
        /// Copies the chosen CEST's number and description into the text boxes; Button_Click reads
        /// only the number, stripped to digits.
        /// </summary>
        private void BtnCest_Click(object sender, RoutedEventArgs e)
        {
            TabelaCestListagem_Window window = new TabelaCestListagem_Window();
            window.ShowDialog();
            if (window.Tag != null)
            {
                var instancia = (window.Tag as TabelaCest);
                using (Conexao conexao = new Conexao())
                {
                    TxtCest.Text = instancia.Numero;
                    TxtCestDescricao.Text = instancia.Descricao;
                }
            }
        }     
        #endregion

        #region TxtNcm_LostFocus
        /// <summary>
        /// The description is cleared first so a stale one never remains beside a new or empty
        /// code. The text is reduced to digits and looked up by the current company's state (Uf)
        /// and that number; the description shows only when a row is found.
        /// </summary>
        private void TxtNcm_LostFocus(object sender, RoutedEventArgs e)
        {
            TxtNcmDescricao.Text = string.Empty;

            if (Funcoes.IsNull(TxtNcm.Text))
            {
                return;
            }

            TxtNcm.Text = TxtNcm.Text.OnlyNumber();
            using (Conexao conexao = new Conexao())
            {
                var instancia = new TabelaNcmDal(conexao).Carregar(Sessao.Current.Acesso.Empresa.EnderecoCidade.Uf, TxtNcm.Text);
                if (instancia != null)
                {
                    TxtNcmDescricao.Text = instancia.Descricao;
                }
            }
        }         
        #endregion

        #region TxtCest_LostFocus
        /// <summary>
        /// Clears the description, keeps only the digits of the typed code, and shows the
        /// description of the first matching CEST row; when none matches the description stays
        /// empty.
        /// </summary>
        private void TxtCest_LostFocus(object sender, RoutedEventArgs e)
        {
            TxtCestDescricao.Text = string.Empty;
            if (Funcoes.IsNull(TxtCest.Text))
            {
                return;
            }

            TxtCest.Text = TxtCest.Text.OnlyNumber();
            using (Conexao conexao = new Conexao())
            {
                var instancia = new TabelaCestDal(conexao).ListarPeloCest(TxtCest.Text);
                if (instancia.Any())
                {
                    TxtCestDescricao.Text = instancia.First().Descricao;
                }
            }
        }
        #endregion

        #region ChbValorCompra_Checked
        private void ChbValorCompra_Checked(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Select-all checkbox: gives every row in GradeProdutos the checkbox's own state; with no
        /// search results yet the null-conditional skips the loop.
        /// </summary>
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            (GradeProdutos.ItemsSource as List<ClasseSource>)?.ForEach(p =>
            {
                p.Checado = (sender as CheckBox).IsChecked.Value;
            });
        }
        #endregion

        #region BtnCalcular_Click

        /// <summary>
        /// Builds the preview of the changes. The busy flag is raised before validation, so each
        /// early return below still passes through finally and lowers it. Exceptions, including the
        /// ArgumentExceptions thrown further down, are logged and shown as a warning.
        /// </summary>
        private async void Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                #region O Controlar o que aparece e o que não aparece, mostrado os campos que serão alterados nas massas
                var contexto = DataContext as Produto_ViewModel;
                contexto.IsBusy = true;
              
                #region Verifica Campos alterados e alertar o usuário
                // Validations run in order and the first failure shows its message and stops; the
                // choices are read once more, item by item, while the preview is built.
                if ((ChbTipoFrete.IsChecked.Value) && (CmbTipoFrete.SelectedItem == null))
                {
                    LorlarenMessageBox.LorlarenBox.Show("O tipo do frete não foi selecionado", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }

                if (ChbTipoFrete.IsChecked.Value)
                {
                    if (ChbFrete.IsChecked.Value)
                    {
                        if (!ChbTipoFrete.IsChecked.Value)
                        {
                            LorlarenMessageBox.LorlarenBox.Show("O tipo do frete deve ser selecionado para alterar o valor do frete", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            return;
                        }
                    }
                }

                // Margin and sale value cannot both be ticked, because each drives the other: the
                // margin path derives the sale value from the cost, and the sale-value path
                // derives the margins from the price.
                if (ChbMargem.IsChecked.Value)
                {
                    if (ChbVendaValor.IsChecked.Value)
                    {
                        LorlarenMessageBox.LorlarenBox.Show("Não é possível alterer a margem e o valor de venda ao mesmo tempo", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return;
                    }
                }

                if ((ChbStatus.IsChecked.Value) && (CmbStatus.SelectedItem == null))
                {
                    LorlarenMessageBox.LorlarenBox.Show("O novo status não foi selecionado", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }

                if ((ChbMarca.IsChecked.Value) && (TxtMarcaValor.Tag == null))
                {
                    LorlarenMessageBox.LorlarenBox.Show("A marca não foi selecionada", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }

                if ((ChbDepartamento.IsChecked.Value) && (TxtDepartamentoValor.Tag == null))
                {
                    LorlarenMessageBox.LorlarenBox.Show("O departamento não foi selecionado", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }

                if ((ChbGrupo.IsChecked.Value) && (TxtGrupoValor.Tag == null))
                {
                    LorlarenMessageBox.LorlarenBox.Show("O grupo não foi selecionado", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }

                if ((ChbSubGrupo.IsChecked.Value) && (CmbSubGrupo.SelectedItem == null))
                {
                    LorlarenMessageBox.LorlarenBox.Show("O subgrupo não foi selecionado", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }

                if ((ChbTipoProduto.IsChecked.Value) && (CmbTipoProdutoValor.SelectedItem == null))
                {
                    LorlarenMessageBox.LorlarenBox.Show("O tipo de produto não foi selecionado", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }

                if ((ChbOrigemMercadoria.IsChecked.Value) && (CmbOrigemMercadoriaValor.SelectedItem == null))
                {
                    LorlarenMessageBox.LorlarenBox.Show("A origem da mercadoria não foi selecionada", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }

                if ((ChbTabelaFiscal.IsChecked.Value) && (TxtTabelaFiscalValor.Tag == null))
                {
                    LorlarenMessageBox.LorlarenBox.Show("A tabela fiscal não foi selecionada", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }

                if ((ChbNcm.IsChecked.Value) && (Funcoes.IsNull(TxtNcm.Text)))
                {
                    LorlarenMessageBox.LorlarenBox.Show("O NCM não foi preenchido", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }

                if ((ChbCest.IsChecked.Value) && (Funcoes.IsNull(TxtCest.Text)))
                {
                    LorlarenMessageBox.LorlarenBox.Show("O Cest não foi preenchido", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }

                // Same rule for the multiple-discount block: its margin and its sale value cannot
                // both be set at once.
                if (ChbMultiploDesconto_Margem.IsChecked.Value)
                {
                    if (ChbMultiploDesconto_ValorVenda.IsChecked.Value)
                    {
                        LorlarenMessageBox.LorlarenBox.Show("Não é possível alterar a margem e o valor do multiplo de desconto de venda ao mesmo tempo", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return;
                    }
                }

                if (ChbFornecedorIncluir.IsChecked.Value && (TxtFornecedorIncluir.Tag == null))
                {
                    LorlarenMessageBox.LorlarenBox.Show("O fornecedor não foi preenchido", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }

                if (ChbFornecedorRemover.IsChecked.Value && (TxtFornecedorRemover.Tag == null))
                {
                    LorlarenMessageBox.LorlarenBox.Show("O fornecedor não foi preenchido", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }
                #endregion Verifica Campos


                // Each pair of grid columns for one field is shown or hidden together, following
                // that field's checkbox, so the preview shows only the fields being changed.
                ColStatusA.Visibility = ChbStatus.IsChecked.Value ? Visibility.Visible : Visibility.Collapsed;
                ColStatusD.Visibility = ColStatusA.Visibility;

                ColDepartamentoA.Visibility = ChbDepartamento.IsChecked.Value ? Visibility.Visible : Visibility.Collapsed;
                ColDepartamentoD.Visibility = ColDepartamentoA.Visibility;

                ColGrupoProdutoA.Visibility = ChbGrupo.IsChecked.Value ? Visibility.Visible : Visibility.Collapsed;
                ColGrupoProdutoD.Visibility = ColGrupoProdutoA.Visibility;

                ColSubGrupoProdutoA.Visibility = ChbSubGrupo.IsChecked.Value ? Visibility.Visible : Visibility.Collapsed;
                ColSubGrupoProdutoD.Visibility = ColSubGrupoProdutoA.Visibility;

                ColMarcaA.Visibility = ChbMarca.IsChecked.Value ? Visibility.Visible : Visibility.Collapsed;
                ColMarcaD.Visibility = ColMarcaA.Visibility;

                ColSimilaridadeA.Visibility = ChbSimilaridade.IsChecked.Value ? Visibility.Visible : Visibility.Collapsed;
                ColSimilaridadeD.Visibility = ColSimilaridadeA.Visibility;

                ColValorCompraA.Visibility = ChbValorCompra.IsChecked.Value ? Visibility.Visible : Visibility.Collapsed;
                ColValorCompraD.Visibility = ColValorCompraA.Visibility;

                ColAcrescimoFinanceiroA.Visibility = ChbAcrescimoFinanceiro.IsChecked.Value ? Visibility.Visible : Visibility.Collapsed;
                ColAcrescimoFinanceiroD.Visibility = ColAcrescimoFinanceiroA.Visibility;

                ColDesconto01A.Visibility = ChbDesconto01.IsChecked.Value ? Visibility.Visible : Visibility.Collapsed;
                ColDesconto01D.Visibility = ColDesconto01A.Visibility;

                ColDesconto02A.Visibility = ChbDesconto02.IsChecked.Value ? Visibility.Visible : Visibility.Collapsed;
                ColDesconto02D.Visibility = ColDesconto02A.Visibility;

                ColDesconto03A.Visibility = ChbDesconto03.IsChecked.Value ? Visibility.Visible : Visibility.Collapsed;
                ColDesconto03D.Visibility = ColDesconto03A.Visibility;

                ColDesconto04A.Visibility = ChbDesconto04.IsChecked.Value ? Visibility.Visible : Visibility.Collapsed;
                ColDesconto04D.Visibility = ColDesconto04A.Visibility;

                ColDesconto05A.Visibility = ChbDesconto05.IsChecked.Value ? Visibility.Visible : Visibility.Collapsed;
                ColDesconto05D.Visibility = ColDesconto05A.Visibility;

                ColDesconto06A.Visibility = ChbDesconto06.IsChecked.Value ? Visibility.Visible : Visibility.Collapsed;
                ColDesconto06D.Visibility = ColDesconto06A.Visibility;

                ColCustoPorcentagemCompraA.Visibility = ChbPorcentagemCompra.IsChecked.Value ? Visibility.Visible : Visibility.Collapsed;
                ColCustoPorcentagemCompraD.Visibility = ColCustoPorcentagemCompraA.Visibility;

                ColCustoDescontoDiferenciadoA.Visibility = ChbDescontoDiferenciado.IsChecked.Value ? Visibility.Visible : Visibility.Collapsed;
                ColCustoDescontoDiferenciadoD.Visibility = ColCustoDescontoDiferenciadoA.Visibility;

                ColCustoIpiAliquotaA.Visibility = ChbIpi.IsChecked.Value ? Visibility.Visible : Visibility.Collapsed;
                ColCustoIpiAliquotaD.Visibility = ColCustoIpiAliquotaA.Visibility;

                ColCustoIcmsStAliquotaA.Visibility = ChbIcmsSt.IsChecked.Value ? Visibility.Visible : Visibility.Collapsed;
                ColCustoIcmsStAliquotaD.Visibility = ColCustoIcmsStAliquotaA.Visibility;

                ColCustoTipoFreteA.Visibility = ChbTipoFrete.IsChecked.Value ? Visibility.Visible : Visibility.Collapsed;
                ColCustoTipoFreteD.Visibility = ColCustoTipoFreteA.Visibility;

                // The freight amount can only be applied together with the freight type, so its
                // columns follow both checkboxes.
                ColCustoFreteA.Visibility = ((ChbTipoFrete.IsChecked.Value && (ChbFrete.IsChecked.Value)) ? Visibility.Visible : Visibility.Collapsed); 
                ColCustoFreteD.Visibility = ColCustoFreteA.Visibility;

                // The second column of the margin and sale-value pairs stays visible because every
                // item has its sale value and margins recomputed, even when neither option is
                // ticked.
                ColMargemBrutaA.Visibility = ((ChbMargem.IsChecked.Value && (!ChbVendaValor.IsChecked.Value)) ? Visibility.Visible : Visibility.Collapsed);
                ColMargemBrutaD.Visibility = Visibility.Visible;

                ColMargemMarkupA.Visibility = ((ChbMargem.IsChecked.Value && (RdbMargem_Markup.IsChecked.Value) && (!ChbVendaValor.IsChecked.Value)) ? Visibility.Visible : Visibility.Collapsed);
                ColMargemMarkupD.Visibility = Visibility.Visible;

                ColVendaValorA.Visibility = ((ChbVendaValor.IsChecked.Value  && ((RdbVendaValor_Porcentagem.IsChecked.Value) || (RdbVendaValor_Real.IsChecked.Value)) && (!ChbMargem.IsChecked.Value)) ? Visibility.Visible : Visibility.Collapsed);
                ColVendaValorD.Visibility = Visibility.Visible;

                ColComissaoAliquotaA.Visibility = ChbComissao.IsChecked.Value ? Visibility.Visible : Visibility.Collapsed;
                ColComissaoAliquotaD.Visibility = ColComissaoAliquotaA.Visibility;

                ColDescontoMaximoA.Visibility = ChbDescontoMaximo.IsChecked.Value ? Visibility.Visible : Visibility.Collapsed;
                ColDescontoMaximoD.Visibility = ColDescontoMaximoA.Visibility;

                ColOrigemMercadoriaA.Visibility = ChbOrigemMercadoria.IsChecked.Value ? Visibility.Visible : Visibility.Collapsed;
                ColOrigemMercadoriaD.Visibility = ColOrigemMercadoriaA.Visibility;

                ColNcmA.Visibility = ChbNcm.IsChecked.Value ? Visibility.Visible : Visibility.Collapsed;
                ColNcmD.Visibility = ColNcmA.Visibility;

                ColCestA.Visibility = ChbCest.IsChecked.Value ? Visibility.Visible : Visibility.Collapsed;
                ColCestD.Visibility = ColCestA.Visibility;

                ColTabelaFiscalA.Visibility = ChbTabelaFiscal.IsChecked.Value ? Visibility.Visible : Visibility.Collapsed;
                ColTabelaFiscalD.Visibility = ColTabelaFiscalA.Visibility;

                ColPossuiLoteA.Visibility = ChbPossuiLote.IsChecked.Value ? Visibility.Visible : Visibility.Collapsed;
                ColPossuiLoteD.Visibility = ColPossuiLoteA.Visibility;

                ColControlaEstoqueA.Visibility = ChbControleEstoque.IsChecked.Value ? Visibility.Visible : Visibility.Collapsed;
                ColControlaEstoqueD.Visibility = ColControlaEstoqueA.Visibility;

                ColTipoProdutoA.Visibility = ChbTipoProduto.IsChecked.Value ? Visibility.Visible : Visibility.Collapsed;
                ColTipoProdutoD.Visibility = ColTipoProdutoA.Visibility;

                ColMultiploVendaA.Visibility = ChbMultiploVenda.IsChecked.Value ? Visibility.Visible : Visibility.Collapsed;
                ColMultiploVendaD.Visibility = ColMultiploVendaA.Visibility;

                ColPesoUnitarioA.Visibility = ChbPeso.IsChecked.Value ? Visibility.Visible : Visibility.Collapsed;
                ColPesoUnitarioD.Visibility = ColPesoUnitarioA.Visibility;

                ColMultDescQuantidadeA.Visibility = ChbMultiploDesconto_Quantidade.IsChecked.Value ? Visibility.Visible : Visibility.Collapsed;
                ColMultDescQuantidadeD.Visibility = ColMultDescQuantidadeA.Visibility;

                ColMultDescCustoBaseA.Visibility = ChbMultiploDesconto_CustoBase.IsChecked.Value ? Visibility.Visible : Visibility.Collapsed;
                ColMultDescCustoBaseD.Visibility = ColMultDescCustoBaseA.Visibility;

                ColMultiploDescontoMargemBrutaA.Visibility = ((ChbMultiploDesconto_Margem.IsChecked.Value && (RdbMultiploDescontoMargem_Markup.IsChecked.Value)) ? Visibility.Visible : Visibility.Collapsed);
                ColMultiploDescontoMargemBrutaD.Visibility = ColMultiploDescontoMargemBrutaA.Visibility;

                ColMultiploDescontoMargemMarkupA.Visibility = ((ChbMultiploDesconto_Margem.IsChecked.Value && (RdbMultiploDescontoMargem_Bruta.IsChecked.Value)) ? Visibility.Visible : Visibility.Collapsed);
                ColMultiploDescontoMargemMarkupD.Visibility = ColMultiploDescontoMargemMarkupA.Visibility;

                ColMultiploDescontoVendaValorA.Visibility = ChbMultiploDesconto_ValorVenda.IsChecked.Value ? Visibility.Visible : Visibility.Collapsed;
                ColMultiploDescontoVendaValorD.Visibility = ColMultiploDescontoVendaValorA.Visibility;

                ColStDiferenciadoA.Visibility = ChbStDiferenciado.IsChecked.Value ? Visibility.Visible : Visibility.Collapsed;
                ColStDiferenciadoD.Visibility = ColStDiferenciadoA.Visibility;

                ColFornecedorIncluir.Visibility = ChbFornecedorIncluir.IsChecked.Value ? Visibility.Visible : Visibility.Collapsed;
                ColFornecedorRemover.Visibility = ChbFornecedorRemover.IsChecked.Value ? Visibility.Visible : Visibility.Collapsed;

                ColIsAmostraA.Visibility = ChbIsAmostra.IsChecked.Value ? Visibility.Visible : Visibility.Collapsed;
                ColIsAmostraD.Visibility = ColIsAmostraA.Visibility;

                ColEmpresasAmostraA.Visibility = ChbEmpresasAmostra.IsChecked.Value ? Visibility.Visible : Visibility.Collapsed;
                ColEmpresasAmostraD.Visibility = ColEmpresasAmostraA.Visibility;
                #endregion O Controlar o que aparece e o que não aparece, mostrado os campos que serão alterados nas massas

                // The previous preview is cleared first so a failed run does not leave stale
                // results on screen.
                GradePAlteracoes.ItemsSource = null;
                // A deferred query over the ticked rows; a missing item source counts as an empty
                // list and ends in the "no item selected" error.
                var origem = (GradeProdutos.ItemsSource as List<ClasseSource> ?? new List<ClasseSource>()).Where(x => x.Checado);
                if (!origem.Any())
                {
                    throw new ArgumentException("Nenhum item selecionado na aba \"Selecionar Produtos\"");
                }

                if (ChbFornecedorIncluir.IsChecked.Value && (TxtFornecedorIncluir.Tag == null))
                {
                    throw new ArgumentException("Selecione um fornecedor para incluir ou desmarque a opção para incluir fornecedor");
                }

                if (ChbFornecedorRemover.IsChecked.Value && (TxtFornecedorRemover.Tag == null))
                {
                    throw new ArgumentException("Selecione um fornecedor para remover ou desmarque a opção para remover fornecedor");
                }

                var listaMassa = new List<AlteracaoMassa>();
                // The supplier picks are read from the controls here, on the UI thread, before the
                // background task starts.
                Pessoa fornecedorincluir = TxtFornecedorIncluir.Tag as Pessoa;
                Pessoa fornecedorremover = TxtFornecedorRemover.Tag as Pessoa;

                // The loop runs on a worker thread, but the per-item work is sent back to the UI
                // thread because it reads the checkboxes and numeric boxes; the single connection
                // opened here is used by every item's entity reloads.
                await Task.Run(() =>
                {
                    // Count() runs the deferred query once for the progress total; the foreach
                    // below runs it again.
                    int qtde = origem.Count();
                    int idx = 0;
                    using (Conexao conexao = new Conexao())
                    {
                        foreach (ClasseSource i in origem)
                        {
                            Produto produto = (i.Content as Produto);
                            i.Content = produto;
                            // The preview entry starts from the product as loaded; only the fields
                            // whose checkbox is ticked are overwritten on Depois below.
                            AlteracaoMassa massa = new AlteracaoMassa
                            {
                                Marcado = true,
                                Antes = (i.Content as Produto),
                                Depois = new Produto((i.Content as Produto)),
                                FornecedorIncluir = fornecedorincluir,
                                FornecedorRemover = fornecedorremover
                            };

                            // Cleared inside the UI-thread delegate when an item fails a check; a
                            // return there leaves only the delegate, so the loop moves on and just
                            // that item is left out of the preview.
                            bool valido = true;
                            Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(delegate
                            {
                                // idx is incremented on the UI thread, where each item's work runs
                                // in turn, and feeds the progress text "Processando... [n/total]".
                                idx++;
                                contexto.TextoAguardar = string.Format("Processando... [{0:N0}/{1:N0}]", idx, qtde);

                                if (ChbValorCompra.IsChecked.Value)
                                {
                                    // In percentage mode the typed value adjusts the current
                                    // purchase price, otherwise it replaces it. Example: price
                                    // 50.00 and 10 in percentage mode gives 50 × (1 + 10/100) =
                                    // 55.00; in Real mode 10 gives 10.00.
                                    massa.Depois.CustoPrecoCompra = (RdbValorCompra_Porcentabem.IsChecked.Value ? (massa.Antes.CustoPrecoCompra * (Decimal.One + (Decimal)(TxtCompraValor.Value.Value / 100))) : (Decimal)TxtCompraValor.Value.Value);
                                }

                                if (ChbAcrescimoFinanceiro.IsChecked.Value)
                                {
                                    massa.Depois.CustoAcrescimoFinanceiro = (Decimal)TxtAcrescimoFinanceiro.Value.Value;
                                }

                                if (ChbDesconto01.IsChecked.Value)
                                {
                                    massa.Depois.CustoDesconto01 = (Decimal)TxtDesconto01.Value.Value;
                                }

                                if (ChbDesconto02.IsChecked.Value)
                                {
                                    massa.Depois.CustoDesconto02 = (Decimal)TxtDesconto02.Value.Value;
                                }

                                if (ChbDesconto03.IsChecked.Value)
                                {
                                    massa.Depois.CustoDesconto03 = (Decimal)TxtDesconto03.Value.Value;
                                }

                                if (ChbDesconto04.IsChecked.Value)
                                {
                                    massa.Depois.CustoDesconto04 = (Decimal)TxtDesconto04.Value.Value;
                                }

                                if (ChbDesconto05.IsChecked.Value)
                                {
                                    massa.Depois.CustoDesconto05 = (Decimal)TxtDesconto05.Value.Value;
                                }

                                if (ChbDesconto06.IsChecked.Value)
                                {
                                    massa.Depois.CustoDesconto06 = (Decimal)TxtDesconto06.Value.Value;
                                }

                                if (ChbPorcentagemCompra.IsChecked.Value)
                                {
                                    massa.Depois.CustoPorcentagemCompra = (Decimal)TxtPorcentagemCompra.Value.Value;
                                }

                                if (ChbDescontoDiferenciado.IsChecked.Value)
                                {
                                    massa.Depois.CustoDescontoDiferenciado = (Decimal)TxtDescontoDiferenciado.Value.Value;
                                }

                                if (ChbIpi.IsChecked.Value)
                                {
                                    massa.Depois.CustoIpiAliquota = (Decimal)TxtIpi.Value.Value;
                                }

                                if (ChbIcmsSt.IsChecked.Value)
                                {
                                    massa.Depois.CustoIcmsStAliquota = (Decimal)TxtIcmsSt.Value.Value;
                                }

                                // The freight type and the freight amount are written in separate
                                // checks: the type can change alone, while the amount is written
                                // only when the type is also ticked, matching the validation
                                // above.
                                if (ChbTipoFrete.IsChecked.Value)
                                {
                                    massa.Depois.CustoTipoFrete = (TipoFreteProduto)CmbTipoFrete.SelectedItem;
                                }

                                if (ChbTipoFrete.IsChecked.Value)
                                {
                                    if (ChbFrete.IsChecked.Value)
                                    {
                                        massa.Depois.CustoFrete = (Decimal)TxtFrete.Value.Value;
                                    }
                                }

                                // Only the margin kind picked by the radio button is stored here;
                                // the other one is derived further down after the cost is
                                // recalculated.
                                if (ChbMargem.IsChecked.Value)
                                {
                                    if (RdbMargem_Bruta.IsChecked.Value)
                                    {
                                        massa.Depois.MargemBruta = (Decimal)TxtMargem.Value.Value;
                                    }
                                    else if (RdbMargem_Markup.IsChecked.Value)
                                    {
                                        massa.Depois.MargemMarkup = (Decimal)TxtMargem.Value.Value;
                                    }
                                }

                                if (ChbVendaValor.IsChecked.Value)
                                {
                                    if (RdbVendaValor_Porcentagem.IsChecked.Value)
                                    {
                                        // Percentage mode scales the current sale value. Example:
                                        // 100.00 with 5 gives 100 × 1.05 = 105.00; otherwise the
                                        // typed amount becomes the new price. The margins are then
                                        // derived from this price further down.
                                        massa.Depois.VendaValor = massa.Antes.VendaValor * (Decimal.One + (Decimal)(TxtVendaValor.Value.Value / 100));
                                    }
                                    else
                                    {
                                        massa.Depois.VendaValor = (Decimal)TxtVendaValor.Value.Value;
                                    }
                                }

                                if (ChbPeso.IsChecked.Value)
                                {
                                    massa.Depois.PesoUnitario = (Decimal)TxtPeso.Value.Value;
                                }

                                if (ChbMultiploVenda.IsChecked.Value)
                                {
                                    massa.Depois.MultiploVenda = (Decimal)TxtMultiploVenda.Value.Value;
                                }

                                if (ChbStatus.IsChecked.Value)
                                {
                                    massa.Depois.Status = (StatusProduto)CmbStatus.SelectedItem;
                                }

                                if (ChbPossuiLote.IsChecked.Value)
                                {
                                    massa.Depois.PossuiLote = ChbPossuiLoteValor.IsChecked.Value;
                                }

                                if (ChbControleEstoque.IsChecked.Value)
                                {
                                    massa.Depois.IsEstoque = ChbControleEstoqueValor.IsChecked.Value;
                                }

                                if (ChbIsAmostra.IsChecked.Value)
                                {
                                    massa.Depois.IsAmostra = ChbIsAmostraValor.IsChecked.Value;
                                }

                                // produto is the same object as massa.Antes, so reloading its
                                // brand by Id refreshes the related entity on the Antes side; the
                                // new brand comes from the picked Tag.
                                if (ChbMarca.IsChecked.Value)
                                {
                                    if ((produto.Marca?.Id > 0))
                                    {
                                        produto.Marca = new MarcaDal(conexao).Carregar(produto.Marca.Id);
                                    }

                                    massa.Depois.Marca = (TxtMarcaValor.Tag as Marca);
                                }

                                // Same pattern for similarity: the current one is reloaded on the
                                // product as loaded, then the picked one is set on Depois.
                                if (ChbSimilaridade.IsChecked.Value)
                                {
                                    if ((produto.Similaridade?.Id > 0))
                                    {
                                        produto.Similaridade = new SimilaridadeDal(conexao).Carregar(produto.Similaridade.Id);
                                    }

                                    massa.Depois.Similaridade = (TxtSimilaridadeValor.Tag as Similaridade);
                                }

                                // Same pattern for department: reload the current one by Id when
                                // it has one, then apply the pick.
                                if (ChbDepartamento.IsChecked.Value)
                                {
                                    if ((produto.Departamento?.Id > 0))
                                    {
                                        produto.Departamento = new DepartamentoDal(conexao).Carregar(produto.Departamento.Id);
                                    }

                                    massa.Depois.Departamento = (TxtDepartamentoValor.Tag as Departamento);
                                }

                                // The current group is loaded with CargaBusca.Completa and the
                                // current subgroup by Id on the product as loaded. The new group
                                // always comes from the pick, but the new subgroup is applied only
                                // when its own checkbox is ticked, so the subgroup is changed only
                                // together with the group.
                                if (ChbGrupo.IsChecked.Value)
                                {
                                    produto.GrupoProduto = new GrupoProdutoDal(conexao).Carregar(produto.GrupoProduto.Id, CargaBusca.Completa);
                                    if ((produto.SubGrupoProduto != null) && (produto.SubGrupoProduto?.Id > 0))
                                    {
                                        produto.SubGrupoProduto = new SubGrupoProdutoDal(conexao).Carregar(produto.SubGrupoProduto.Id);
                                    }

                                    massa.Depois.GrupoProduto = (TxtGrupoValor.Tag as GrupoProduto);
                                    if (ChbSubGrupo.IsChecked.Value)
                                    {
                                        massa.Depois.SubGrupoProduto = (CmbSubGrupo.SelectedItem as SubGrupoProduto);
                                    }
                                }

                                if (ChbTipoProduto.IsChecked.Value)
                                {
                                    massa.Depois.TipoProduto = (TipoProduto)CmbTipoProdutoValor.SelectedItem;
                                }

                                if (ChbOrigemMercadoria.IsChecked.Value)
                                {
                                    massa.Depois.OrigemMercadoria = (OrigemMercadoriaNF)CmbOrigemMercadoriaValor.SelectedItem;
                                }

                                // Reloads the product's current fiscal table by Id, then applies
                                // the picked one to Depois.
                                if (ChbTabelaFiscal.IsChecked.Value)
                                {
                                    produto.TabelaFiscal = new TabelaFiscalDal(conexao).Carregar(produto.TabelaFiscal.Id);

                                    massa.Depois.TabelaFiscal = (TxtTabelaFiscalValor.Tag as TabelaFiscal);
                                }

                                // NCM and CEST are stored as digits only, the same normalisation
                                // the LostFocus handlers apply.
                                if (ChbNcm.IsChecked.Value)
                                {
                                    massa.Depois.Ncm = TxtNcm.Text.OnlyNumber();
                                }

                                if (ChbCest.IsChecked.Value)
                                {
                                    massa.Depois.Cest = TxtCest.Text.OnlyNumber();
                                }

                                if (ChbComissao.IsChecked.Value)
                                {
                                    massa.Depois.ComissaoAliquota = (Decimal)TxtComissao.Value.Value;
                                }

                                if (ChbDescontoMaximo.IsChecked.Value)
                                {
                                    massa.Depois.DescontoMaximo = (Decimal)TxtDescontoMaximo.Value.Value;
                                }

                                if (ChbStDiferenciado.IsChecked.Value)
                                {
                                    massa.Depois.IsStDiferenciado = ChbStDiferenciadoValue.IsChecked.Value;
                                }

                                // The cost is recalculated from the edited cost fields before any
                                // margin work, since every margin and price formula below is based
                                // on CustoFinal.
                                ProdutoBll.CalcularCusto(massa.Depois);

                                // A final cost of zero or less rejects the item with a message,
                                // which also keeps the divisions by CustoFinal below from ever
                                // running with a zero divisor.
                                if (massa.Depois.CustoFinal <= Decimal.Zero)
                                {
                                    LorlarenMessageBox.LorlarenBox.Show(string.Format("Com as alterações o produto \"{0}\" o custo final será zero. Ajuste os calculos para continuar", massa.Depois.Nome), "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    valido = false;
                                    return;
                                }

                                // Three ways to derive price and margins. With MargemBruta given:
                                // price = cost × (1 + MB/100); cost 80, MB 25 gives 100.00, and
                                // markup = (100 − 80)/100 × 100 = 20. With MargemMarkup given:
                                // price = cost / (1 − MM/100); cost 80, MM 20 gives 100.00, and MB
                                // = (100/80 − 1) × 100 = 25.
                                if (ChbMargem.IsChecked.Value)
                                {
                                    if (RdbMargem_Bruta.IsChecked.Value)
                                    {
                                        massa.Depois.VendaValor = Funcoes.Arredondar(massa.Depois.CustoFinal * (Decimal.One + (massa.Depois.MargemBruta / 100)), 2);
                                        massa.Depois.MargemMarkup = Funcoes.Arredondar(((massa.Depois.VendaValor - massa.Depois.CustoFinal) / massa.Depois.VendaValor) * 100, 4);
                                    }
                                    else
                                    {
                                        massa.Depois.VendaValor = Funcoes.Arredondar(100 * (massa.Depois.CustoFinal / ((1 - (massa.Depois.MargemMarkup / 100)) * 100)), 2);
                                        massa.Depois.MargemBruta = Funcoes.Arredondar(((massa.Depois.VendaValor / massa.Depois.CustoFinal) - 1) * 100, 4);
                                    }
                                }
                                else if (ChbVendaValor.IsChecked.Value)
                                {
                                    massa.Depois.MargemMarkup = Funcoes.Arredondar(((massa.Depois.VendaValor - massa.Depois.CustoFinal) / massa.Depois.VendaValor) * 100, 4);
                                    massa.Depois.MargemBruta = Funcoes.Arredondar(((massa.Depois.VendaValor / massa.Depois.CustoFinal) - 1) * 100, 4);
                                }
                                else
                                {
                                    massa.Depois.VendaValor = Funcoes.Arredondar(100 * (massa.Depois.CustoFinal / ((1 - (massa.Depois.MargemMarkup / new Decimal(100))) * 100)), 2);
                                    massa.Depois.MargemBruta = Funcoes.Arredondar(((massa.Depois.VendaValor / massa.Depois.CustoFinal) - 1) * 100, 4);
                                }

                                if (ChbMultiploDesconto_Quantidade.IsChecked.Value)
                                {
                                    massa.Depois.MultiploDescontoQuantidade = (Decimal)TxtMultiploDesconto_Quantidade.Value.Value;
                                }

                                if (ChbMultiploDesconto_CustoBase.IsChecked.Value)
                                {
                                    massa.Depois.MultiploDescontoCustoBase = (Decimal)TxtMultiploDesconto_CustoBase.Value.Value;
                                }

                                // A product set to keep its multiple-discount margin in line with
                                // the main margin gets the new main margins copied across.
                                // Changing the multiple's margin explicitly at the same time is
                                // contradictory, so that item is rejected.
                                if (ChbMargem.IsChecked.Value && massa.Depois.MultiploDescontoManterMargem)
                                {
                                    massa.Depois.MultiploDescontoMargemBruta = massa.Depois.MargemBruta;
                                    massa.Depois.MultiploDescontoMargemMarkup = massa.Depois.MargemMarkup;
                                    if (ChbMultiploDesconto_Margem.IsChecked.Value)
                                    {
                                        LorlarenMessageBox.LorlarenBox.Show(string.Format("O produto \"{0}\" está marcado para manter margem, a margem está sendo alterada e está sendo alterado também a margem do multiplo. Isto não é válido.", massa.Depois.Nome), "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                        valido = false;
                                        return;
                                    }
                                }

                                // An explicit multiple-discount margin switches off keeping the
                                // multiple's margin in line with the main margin on the saved
                                // product.
                                if (ChbMultiploDesconto_Margem.IsChecked.Value)
                                {
                                    massa.Depois.MultiploDescontoManterMargem = false;
                                }

                                // The multiple-discount cost is recalculated before its price and
                                // margins, using the same three-way rule as the main price: given
                                // margin, given sale value, or keep the markup and follow the
                                // cost.
                                ProdutoBll.CalcularCustoMultiplo(massa.Depois);
                                if (ChbMultiploDesconto_Margem.IsChecked.Value)
                                {
                                    if (RdbMultiploDescontoMargem_Bruta.IsChecked.Value)
                                    {
                                        massa.Depois.MultiploDescontoMargemBruta = (Decimal)TxtMultiploDesconto_Margem.Value.Value;
                                        massa.Depois.MultiploDescontoVendaValor = Funcoes.Arredondar(massa.Depois.MultiploDescontoCustoFinal * (Decimal.One + (massa.Depois.MultiploDescontoMargemBruta / 100)), 2);
                                        massa.Depois.MultiploDescontoMargemMarkup = Funcoes.Arredondar(((massa.Depois.MultiploDescontoVendaValor - massa.Depois.MultiploDescontoCustoFinal) / massa.Depois.MultiploDescontoVendaValor) * 100, 4);
                                    }
                                    else
                                    {
                                        massa.Depois.MultiploDescontoMargemMarkup = (Decimal)TxtMultiploDesconto_Margem.Value.Value;
                                        massa.Depois.MultiploDescontoVendaValor = Funcoes.Arredondar(100 * (massa.Depois.MultiploDescontoCustoFinal / ((1 - (massa.Depois.MultiploDescontoMargemMarkup / 100)) * 100)), 2);
                                        massa.Depois.MultiploDescontoMargemBruta = Funcoes.Arredondar(((massa.Depois.MultiploDescontoVendaValor / massa.Depois.MultiploDescontoCustoFinal) - 1) * 100, 4);
                                    }
                                }
                                else if (ChbMultiploDesconto_ValorVenda.IsChecked.Value)
                                {
                                    massa.Depois.MultiploDescontoVendaValor = (Decimal)TxtMultiploDesconto_ValorVenda.Value.Value;
                                    massa.Depois.MultiploDescontoMargemMarkup = Funcoes.Arredondar(((massa.Depois.MultiploDescontoVendaValor - massa.Depois.MultiploDescontoCustoFinal) / massa.Depois.MultiploDescontoVendaValor) * 100, 4);
                                    massa.Depois.MultiploDescontoMargemBruta = Funcoes.Arredondar(((massa.Depois.MultiploDescontoVendaValor / massa.Depois.MultiploDescontoCustoFinal) - 1) * 100, 4);
                                }
                                else if (massa.Depois.ContemDescontoMultiplo)
                                {
                                    massa.Depois.MultiploDescontoVendaValor = Funcoes.Arredondar(100 * (massa.Depois.MultiploDescontoCustoFinal / ((1 - (massa.Depois.MultiploDescontoMargemMarkup / 100)) * 100)), 2);
                                    massa.Depois.MultiploDescontoMargemBruta = Funcoes.Arredondar(((massa.Depois.MultiploDescontoVendaValor / massa.Depois.MultiploDescontoCustoFinal) - 1) * 100, 4);
                                }

                                // The supplier link is added to Depois.Fornecedores here; the
                                // relation saved to the database is created in BtnSalvar_Click,
                                // and only when no link with that supplier already exists.
                                if (ChbFornecedorIncluir.IsChecked.Value)
                                {
                                    ProdutoFornecedor relacao = new ProdutoFornecedor();
                                    relacao.Produto = massa.Depois;
                                    relacao.Fornecedor = fornecedorincluir;
                                    massa.Depois.Fornecedores.Add(relacao);
                                }

                                // The persisted removal of supplier links is done in
                                // BtnSalvar_Click, which deletes every existing relation between
                                // the product and this supplier.
                                if (ChbFornecedorRemover.IsChecked.Value)
                                {
                                    ProdutoFornecedor relacao = new ProdutoFornecedor();
                                    relacao.Produto = massa.Depois;
                                    relacao.Fornecedor = fornecedorremover;
                                    massa.Depois.Fornecedores.Remove(relacao);
                                }

                                // The sample companies are replaced with the companies highlighted
                                // in the view model's list, the same selection for every item;
                                // BtnSalvar_Click then compares this list with Antes by company
                                // Id.
                                if (ChbEmpresasAmostra.IsChecked.Value)
                                {
                                    massa.Depois.EmpresasAmostra = new List<EmpresaProdutoAmostra>();

                                    foreach (Empresa empresa in (this.DataContext as Produto_ViewModel).EmpresasAmostra.Where(x => x.IsDestacadoProxy))
                                    {
                                        var novoRelacionamento = new EmpresaProdutoAmostra();
                                        novoRelacionamento.Empresa = empresa;

                                        (massa.Depois.EmpresasAmostra).Add(novoRelacionamento);
                                    }
                                }
                            }));

                            if (valido)
                            {
                                listaMassa.Add(massa);
                            }
                        }
                    }
                });

                // The preview list and the switch to the results tab happen back on the UI thread
                // after the await; items rejected above are missing from the list.
                GradePAlteracoes.ItemsSource = listaMassa;
                TabControlPrincipal.SelectedIndex = 2;
            }
            catch (Exception ex)
            {
                Funcoes.GravarLog(ex);
                LorlarenMessageBox.LorlarenBox.Show(ex.Message, "Falha ao processar", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            finally
            {
                (DataContext as Produto_ViewModel).IsBusy = false;
            }
        }
        #endregion

        #region ControleEventos             
        private void ChbControlaEstoque_Checked(object sender, RoutedEventArgs e)
        {
        }

        private void ChbIsAmostra_Checked(object sender, RoutedEventArgs e)
        {
        }

        private void ChbPossuiLoteValor_Checked(object sender, RoutedEventArgs e)
        {
        }
        #endregion

        #region BtnSalvar_Click
        /// <summary>
        /// Saves the preview. An empty or missing list returns silently; a list with no marked row
        /// warns instead.
        /// </summary>
        private async void BtnSalvar_Click(object sender, RoutedEventArgs e)
        {
            var massas = (List<AlteracaoMassa>)GradePAlteracoes.ItemsSource;
            if ((massas == null) || (massas?.Count == 0))
            {
                return;
            }

            if (!massas.Any() || !massas.Exists(m => m.Marcado))
            {
                LorlarenMessageBox.LorlarenBox.Show("Nenhum na lista para alteração", "Nenhum item selecionado", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            try
            {
                var contexto = DataContext as Produto_ViewModel;
                contexto.IsBusy = true;

                // The option checkboxes are read on the UI thread before the background task,
                // which cannot read controls.
                var incluifornecedor = ChbFornecedorIncluir.IsChecked.Value;
                var removefornecedor = ChbFornecedorRemover.IsChecked.Value;
                var alterarempresasamostra = ChbEmpresasAmostra.IsChecked.Value;

                await Task.Run(() =>
                {
                    // All items share one connection and one transaction. Commit is reached only
                    // after every marked item has been saved; an exception skips it and lands in
                    // the catch, which logs it and shows the message.
                    using (Conexao conexao = new Conexao())
                    {
                        conexao.StartTransaction();
                        int qtde = massas.Count(m => m.Marcado);
                        int idx = 0;

                        foreach (AlteracaoMassa i in massas.Where(m => m.Marcado))
                        {
                            // Only the progress text is sent to the UI thread; the saves run on
                            // the worker thread.
                            Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(delegate
                            {
                                idx++;
                                contexto.TextoAguardar = string.Format("Salvando... [{0:N0}/{1:N0}]", idx, qtde);
                            }));

                            // The product is saved before its supplier and sample-company links
                            // are written.
                            new ProdutoDal(conexao).Salvar(i.Depois);

                            // The link is created only when no relation between the product and
                            // this supplier is listed yet, so re-running the save does not
                            // duplicate it. The new link copies the unit and uses the sale
                            // multiple as the purchase multiple, with a conversion factor of 1.
                            if (incluifornecedor && !new ProdutoFornecedorDal(conexao).Listar(i.Depois, i.FornecedorIncluir, null, CargaBusca.Grade).Any())
                            {
                                ProdutoFornecedor relacao = new ProdutoFornecedor()
                                {
                                    Produto = i.Depois,
                                    Fornecedor = i.FornecedorIncluir,
                                    UnidadeMedida = i.Depois.UnidadeMedida,
                                    MultiploCompra = i.Depois.MultiploVenda,
                                    ConversaoUnidade = Decimal.One
                                };
                                new ProdutoFornecedorDal(conexao).Salvar(relacao);
                            }

                            // Every listed relation between the product and the supplier to remove
                            // is deleted by Id.
                            if (removefornecedor)
                            {
                                foreach (var relacao in new ProdutoFornecedorDal(conexao).Listar(i.Depois, i.FornecedorRemover, null, CargaBusca.Grade))
                                {
                                    new ProdutoFornecedorDal(conexao).Excluir(relacao.Id);
                                }
                            }

                            // Sample companies are synced only for products that end up flagged as
                            // samples, as a diff by company Id. Example: Antes {1, 2} and Depois
                            // {2, 3} deletes company 1, saves company 3 and leaves company 2
                            // untouched.
                            if (alterarempresasamostra && i.Depois.IsAmostra)
                            {
                                #region Remove empresas nao selecionadas
                                foreach (var empresaAntes in i.Antes.EmpresasAmostra)
                                {
                                    if (!i.Depois.EmpresasAmostra.Exists(x => x.Empresa.Id == empresaAntes.Empresa.Id))
                                    {
                                        new ProdutoAmostraEmpresaDal(conexao).Excluir(i.Antes.Id, empresaAntes.Empresa.Id);
                                    }
                                }
                                #endregion

                                #region Adiciona novas empresas
                                foreach (var relacao in i.Depois.EmpresasAmostra)
                                {
                                    if (!i.Antes.EmpresasAmostra.Exists(x => x.Empresa.Id == relacao.Empresa.Id))
                                    {
                                        new ProdutoAmostraEmpresaDal(conexao).Salvar(i.Depois, relacao);
                                    }
                                }
                                #endregion
                            }
                        }
                        conexao.Commit();
                    }
                });
                LorlarenMessageBox.LorlarenBox.Show("Registros gravados com sucesso", "Processo concluído", MessageBoxButton.OK, MessageBoxImage.Information);
                // A successful save closes this window's own tab; after a failure the tab stays
                // open with the preview intact.
                PantherTabs.Instancia.FecharAba(AbaUuid);
            }
            catch (Exception ex)
            {
                Funcoes.GravarLog(ex);
                LorlarenMessageBox.LorlarenBox.Show(ex.Message, "Falha ao salvar", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            finally
            {
                (DataContext as Produto_ViewModel).IsBusy = false;
            }
        }
        #endregion
        
        #region BtnFornecedorIncluir_Click
        /// <summary>
        /// Stores the supplier to link in TxtFornecedorIncluir.Tag, which Button_Click requires
        /// before building the preview, and shows its corporate name.
        /// </summary>
        private void BtnFornecedorIncluir_Click(object sender, RoutedEventArgs e)
        {
            PessoaListagem_Window window = new PessoaListagem_Window();
            window._TipoDePessoaBusca = PessoaListagem_Window.TipoDePessoaBusca.Fornecedor;
            window.ShowDialog();
            if (window.Tag != null)
            {
                TxtFornecedorIncluir.Text = (window.Tag as Pessoa).RazaoSocial;
                TxtFornecedorIncluir.Tag = (window.Tag as Pessoa);
            }
        }
        #endregion

        #region BtnFornecedorRemover_Click
        /// <summary>
        /// Stores the supplier to unlink in TxtFornecedorRemover.Tag, which Button_Click requires
        /// before building the preview, and shows its corporate name.
        /// </summary>
        private void BtnFornecedorRemover_Click(object sender, RoutedEventArgs e)
        {
            PessoaListagem_Window window = new PessoaListagem_Window();
            window._TipoDePessoaBusca = PessoaListagem_Window.TipoDePessoaBusca.Fornecedor;
            window.ShowDialog();
            if (window.Tag != null)
            {
                TxtFornecedorRemover.Text = (window.Tag as Pessoa).RazaoSocial;
                TxtFornecedorRemover.Tag = (window.Tag as Pessoa);
            }
        }
        #endregion

        /// <summary>
        /// Enables the sample-company grid only while the checkbox is ticked; the DataContext check
        /// skips calls that arrive before OnInitialized has set up the view model.
        /// </summary>
        private void ChbValorEmpresaAmostra_Checked(object sender, RoutedEventArgs e)
        {
            if (DataContext as Produto_ViewModel != null)
            {
                GradeEmpresasAmostra.IsEnabled = ((sender as CheckBox).IsChecked.Value);
            }
        }

        /// <summary>
        /// Select-all for the sample companies: sets IsDestacadoProxy on every company in the view
        /// model's list, which is the flag Button_Click filters on.
        /// </summary>
        private void ChbGradeEmpresasAmostra(object sender, RoutedEventArgs e)
        {
            var contexto = DataContext as Produto_ViewModel;

            if (contexto != null)
            {
                foreach (Empresa empresa in contexto.EmpresasAmostra)
                {
                    empresa.IsDestacadoProxy = (sender as CheckBox).IsChecked.Value;
                }
            }
        }
    }
}
