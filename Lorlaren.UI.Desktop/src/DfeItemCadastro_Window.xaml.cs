/*
 * A WPF window that edits one item of a document held by a Dfe_ViewModel. On load it reads the
 * opener's view model from PantherTabs.Instancia.LastTag and builds a fresh view model for this
 * window, of the own-emission or third-party kind. It copies the document, the editing flag and
 * the item into it, then listens to its command events. Keys and XAML events run view-model
 * commands, and DepoisExecutarComando reacts to each finished command by warning, focusing fields
 * or refreshing totals. The result goes back through LastTag before FecharAba(AbaUuid) closes the
 * tab: the edited item on validation, null on cancel.
 */
using Lorlaren.Business;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Reports;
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
    /// Lógica interna para DfeItemCadastro_Window.xaml
    /// </summary>
    public partial class DfeItemCadastro_Window : MahApps.Metro.Controls.MetroWindow, IPantherWindow
    {
        /// <summary>
        /// Product Id recorded at load and whenever TxtProdutoId gets focus; TextBox_LostFocus
        /// compares the typed code with it to decide whether to search for a product again, and a
        /// value of 0 always forces a search.
        /// </summary>
        private long CodigoProdutoAntes;
        public DfeItemCadastro_Window()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The opener must put a Dfe_ViewModel in LastTag before this tab opens, or the cast fails;
        /// the value is cleared at once so the next reader of LastTag does not get it.
        /// </summary>
        public void OnInitialized(object sender, RoutedEventArgs e)
        {
            Dfe_ViewModel ViewModelOrigem = (Dfe_ViewModel)PantherTabs.Instancia.LastTag;
            PantherTabs.Instancia.LastTag = null;
            // This window gets its own view model instance; only DfeSelecionado, IsEditando and
            // the item below are carried over from the opener's.
            this.DataContext = ViewModelOrigem.DfeSelecionado.EmissaoPropria ? new DfePropria_ViewModel() as Dfe_ViewModel
                                                                             : new DfeTerceiro_ViewModel() as Dfe_ViewModel;
            Dfe_ViewModel ViewModel = (this.DataContext as Dfe_ViewModel);

            // Subscribing before any command runs means the initialization command below already
            // reaches DepoisExecutarComando, which puts focus on TxtProdutoId.
            ViewModel.AntesExecutarComando += AntesExecutarComando;
            ViewModel.DepoisExecutarComando += DepoisExecutarComando;
            ViewModel.DfeSelecionado = ViewModelOrigem.DfeSelecionado;
            ViewModel.IsEditando = ViewModelOrigem.IsEditando;
            // The opener's Tag holds the item to edit; when it is null or not a DfeItem, a new
            // empty DfeItem is edited instead.
            ViewModel.DfeItemAlterando = (ViewModelOrigem.Tag as DfeItem ?? new DfeItem());
            ViewModel.InicializarItemAlterandoCommand.Execute(null);
            // Both properties now refer to the same object, so F6, F7 and CalcularIcmsDestacado,
            // which read DfeItemSelecionado, act on the item being edited.
            ViewModel.DfeItemSelecionado = ViewModel.DfeItemAlterando;
            // Produto is read without a null check, so it must be set once
            // InicializarItemAlterandoCommand has run.
            CodigoProdutoAntes = ViewModel.DfeItemAlterando.Produto.Id;
            if (ViewModel.IsEmissaoPropria == true)
            {
                // For own emission the TabOutros tab at index 7, counted from zero, is shown
                // first.
                TabOutros.SelectedIndex = 7;
            }
        }

        /// <summary>
        /// Keys are ignored while busy or when not editing. Handled is set up front and reset in
        /// the final else, so only F5, Escape, F2, F6 and F7 are swallowed.
        /// </summary>
        public void PantherPreviewKeyDown(object sender, KeyEventArgs e)
        {
            Dfe_ViewModel ViewModel = ((Dfe_ViewModel)this.DataContext);
            if (ViewModel.IsBusy || ViewModel.IsNotEditando) return;

            e.Handled = true;
            if (e.Key == Key.F5)
            {
                // Validation runs in the view model; its outcome, including warnings and the tab
                // closing, is handled in DepoisExecutarComando.
                ViewModel.ValidarItemCommand.Execute(null);
            }
            else if (e.Key == Key.Escape)
            {
                // Escape goes through the same Yes/No confirmation as the cancel button.
                BtnCancelar_Click(sender, e);
            }
            else if (e.Key == Key.F2)
            {
                if (TxtValorUnitario2.Focusable)
                {
                    FuncoesDesktop.SetarFoco(TxtValorUnitario2);
                }
            }
            else if (e.Key == Key.F6)
            {
                // F6 moves the value between ValorUnitario and DadosCompra.ValorUnitario2. With
                // ValorUnitario 10 and ValorUnitario2 2, one press gives ValorUnitario2 12 and
                // ValorUnitario 0. A second press takes the else branch and gives ValorUnitario 12
                // and ValorUnitario2 0.
                if (ViewModel.DfeItemSelecionado.DadosCompra != null)
                {
                    if (ViewModel.DfeItemSelecionado.ValorUnitario > 0)
                    {
                        ViewModel.DfeItemSelecionado.DadosCompra.ValorUnitario2 += ViewModel.DfeItemSelecionado.ValorUnitario;
                        ViewModel.DfeItemSelecionado.ValorUnitario = 0;
                    }
                    else
                    {
                        // Reached whenever ValorUnitario is not positive, so a zero or negative
                        // ValorUnitario is overwritten by ValorUnitario2.
                        ViewModel.DfeItemSelecionado.ValorUnitario = ViewModel.DfeItemSelecionado.DadosCompra.ValorUnitario2;
                        ViewModel.DfeItemSelecionado.DadosCompra.ValorUnitario2 = 0;
                    }
                }
            }
            else if (e.Key == Key.F7)
            {
                CalcularIcmsDestacado(ViewModel);
            }
            else
            {
                 e.Handled = false;
            }
        }

        #region OnInitialized

        /// <summary>
        /// Tab key passed to FecharAba by both closing paths, validation and cancel.
        /// </summary>
        public string AbaUuid { get; set; }
        public List<string> AbasAguardando { get; set; }
        public void AoFecharUmaAba(object sender, EventArgs e)
        {
        }
        #endregion

        #region Metodos de Escuta de comandos

        private void AntesExecutarComando(object sender, EventArgs e)
        {
            var ViewModel = (sender as Dfe_ViewModel);
        }

        /// <summary>
        /// Runs after each view-model command. Cancelled commands are ignored, and a failed one
        /// only shows RespostaComando, so the branches below run only on success; each branch is
        /// picked by comparing ComandoExecutado with a command instance.
        /// </summary>
        private void DepoisExecutarComando(object sender, EventArgs e)
        {
            var contexto = (sender as Dfe_ViewModel);
            if (contexto.ComandoCancelado == true) return;

            if (contexto.Sucesso == false)
            {
                LorlarenMessageBox.LorlarenBox.Show(contexto.RespostaComando, "Processo não executado", MessageBoxButton.OK, MessageBoxImage.Warning, null);
               return;
            }

            if (contexto.ComandoExecutado == contexto.ValidarItemCommand)
            {
                //FAZ TODAS AS VALIDACOES DE REGRAS DE NEGOCIO
                try
                {
                    contexto.IsBusy = true;

                    // verificando as regras de negócio
                    if (Funcoes.IsNotNull(contexto.AvisosComando))
                    {
                        // uma mensagem de aviso e se o usuario decidir seguir em frente, continua...
                        var Retorno = LorlarenMessageBox.LorlarenBox.Show("As validações abaixo nem sempre estão corretas e podem ser ignoradas." + Environment.NewLine + Environment.NewLine +
                                                                          contexto.AvisosComando + Environment.NewLine + Environment.NewLine +
                                                                          "Deseja IGNORAR as validações e continuar?",
                            "Validação de regras de Negócio", MessageBoxButton.YesNo, MessageBoxImage.Information);
                        if (Retorno == MessageBoxResult.No)
                        {
                            contexto.IsBusy = false;
                            return;
                        }
                    }

                    // The edited item is placed in LastTag before the tab closes so the opener can
                    // read it as the result.
                    PantherTabs.Instancia.LastTag = contexto.DfeItemAlterando;
                    // The close is sent through the dispatcher at Background priority instead of
                    // being called directly.
                    Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                    {
                        PantherTabs.Instancia.FecharAba(this.AbaUuid);
                    }));
                }
                catch (Exception ex)
                {
                    // A failure clears IsBusy here, as a No above does. On success the tab is
                    // closing.
                    contexto.IsBusy = false;
                    throw ex;
                }
            }
            else if (contexto.ComandoExecutado == contexto.InicializarItemAlterandoCommand)
            {
                // After initialization the product code field gets focus with its text selected,
                // so typing replaces the current code.
                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                {
                    if (TxtProdutoId.Focusable)
                    {
                        FuncoesDesktop.SetarFoco(TxtProdutoId);
                        TxtProdutoId.SelectAll();
                    }
                }));
            }
            else if (contexto.IsNotEmissaoPropria && (contexto.ComandoExecutado == contexto.CalculaItemAlterandoCommand))
            {
                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                {
                    if (contexto.DfeItemAlterando?.DadosCompra != null)
                    {
                        TxtTotal_2.Value = (double)contexto.DfeItemAlterando.DadosCompra.TotalSimples2;
                        TxtTotal_1_2.Value = (double)contexto.DfeItemAlterando.DadosCompra.TotalGeral;
                    }
                }));
            }
            else if (contexto.ComandoExecutado == contexto.AlterarProdutoCommand)
            {
                // A product change recalculates IcmsDestacado for the new product, then moves
                // focus to the quantity field.
                CalcularIcmsDestacado(contexto);
                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                {
                    FuncoesDesktop.SetarFoco(TxtQuantidade);
                }));
            }
        }
        #endregion

        #region Eventos XAML

        /// <summary>
        /// When the quantity changes and the item has DadosCompra, TxtQuantidadeConvertida is
        /// re-read from its binding source so it shows the value for the new quantity; nothing
        /// happens while busy.
        /// </summary>
        private void NumericUpDown_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double?> e)
        {
            var contexto = (Dfe_ViewModel)this.DataContext;
            FuncoesDesktop.ExecuteSafe(() =>
            {
                if (contexto.IsBusy) return;

                if (sender == TxtQuantidade)
                {
                    if (contexto.DfeItemAlterando.DadosCompra != null)
                    {
                        TxtQuantidadeConvertida.GetBindingExpression(MahApps.Metro.Controls.NumericUpDown.ValueProperty).UpdateTarget();
                    }
                }
            });
        }

        /// <summary>
        /// F3 in a text box is treated as a click from that same text box, so Button_Click's sender
        /// tests pick the action; from TxtProdutoId or TxtProdutoNome it opens the product search.
        /// </summary>
        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            var contexto = (Dfe_ViewModel)this.DataContext;
            e.Handled = true;
            if (e.Key == Key.F3)
            {
                Button_Click(sender, e);
            }
            else
            {
                e.Handled = false;
            }
        }

        /// <summary>
        /// Shared handler for the search, edit and grid add/remove buttons, chosen by sender
        /// identity; it does nothing while busy or when not editing.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            var contexto = (Dfe_ViewModel)this.DataContext;
            FuncoesDesktop.ExecuteSafe(() =>
            {
                if (contexto.IsBusy || contexto.IsNotEditando) return;

                if (sender == TxtProdutoId || sender == TxtProdutoNome || sender == BtnProduto)
                {
                    // The product list hides inactive products but shows out-of-line ones. A
                    // choice comes back in Janela.Tag and goes to AlterarProdutoCommand; closing
                    // without choosing leaves Tag null and the item unchanged.
                    var Janela = new ProdutoListagem_Window();
                    Janela.OcultarForaDeLinha = false;
                    Janela.OcultarInativos = true;
                    Janela.ShowDialog();
                    if (Janela.Tag != null)
                    {
                        contexto.AlterarProdutoCommand.Execute(Janela.Tag);
                    }
                }
                else if (sender == BtnProdutoEditar)
                {
                    // Opening the product form needs a chosen product with a non-zero Id and the
                    // product-change access level; without access it just returns.
                    if (contexto.DfeItemAlterando.Produto == null || contexto.DfeItemAlterando.Produto.Id == 0)
                    {
                        LorlarenMessageBox.LorlarenBox.Show("Selecione um produto para continuar", "Produto não selecionado", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }
                    if (Sessao.Current.PermiteAcesso(NivelAcessoBll.NivProdutoAlterar) == false) return;

                    PantherTabs.Instancia.AbrirAba(typeof(ProdutoCadastro_Window), null, contexto.DfeItemAlterando.Produto);
                }
                else if (sender == BtnMedicamento_Adicionar)
                {
                    // The list is created on first use. The grid is refreshed by hand because
                    // List<T> raises no change notifications.
                    contexto.DfeItemAlterando.DadosMedicamento = contexto.DfeItemAlterando.DadosMedicamento ?? new List<DfeItemMedicamento>();
                    contexto.DfeItemAlterando.DadosMedicamento.Add(new DfeItemMedicamento());
                    GradeMedicamento.Items.Refresh();
                }
                else if (sender == BtnMedicamento_Remover)
                {
                    // Each remove needs a selected row and a Yes answer; this same pattern repeats
                    // for the other grids below.
                    if (GradeMedicamento.SelectedItem == null) return;
                    if (LorlarenMessageBox.LorlarenBox.Show("Deseja remover este registro?", "Remover", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                    {
                        contexto.DfeItemAlterando.DadosMedicamento.Remove((DfeItemMedicamento)GradeMedicamento.SelectedItem);
                        GradeMedicamento.Items.Refresh();
                    }
                }
                else if (sender == BtnArmamento_Adicionar)
                {
                    contexto.DfeItemAlterando.DadosArmamento = contexto.DfeItemAlterando.DadosArmamento ?? new List<DfeItemArmamento>();
                    contexto.DfeItemAlterando.DadosArmamento.Add(new DfeItemArmamento());
                    GradeArmamento.Items.Refresh();
                }
                else if (sender == BtnArmamento_Excluir)
                {
                    if (GradeArmamento.SelectedItem == null) return;
                    if (LorlarenMessageBox.LorlarenBox.Show("Deseja remover este registro?", "Remover", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                    {
                        contexto.DfeItemAlterando.DadosArmamento.Remove((DfeItemArmamento)GradeArmamento.SelectedItem);
                        GradeArmamento.Items.Refresh();
                    }
                }
                else if (sender == BtnImportacao_Adicionar)
                {
                    contexto.DfeItemAlterando.DadosImportacao = contexto.DfeItemAlterando.DadosImportacao ?? new List<DfeItemImportacao>();
                    contexto.DfeItemAlterando.DadosImportacao.Add(new DfeItemImportacao());
                    GradeImportacao.Items.Refresh();
                }
                else if (sender == BtnImportacao_Remover)
                {
                    if (GradeImportacao.SelectedItem == null) return;
                    if (LorlarenMessageBox.LorlarenBox.Show("Deseja remover este registro?", "Remover", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                    {
                        contexto.DfeItemAlterando.DadosImportacao.Remove((DfeItemImportacao)GradeImportacao.SelectedItem);
                        GradeImportacao.Items.Refresh();
                    }
                }
                else if (sender == BtnDadosExportacao_Adicionar)
                {
                    contexto.DfeItemAlterando.DadosExportacao = contexto.DfeItemAlterando.DadosExportacao ?? new List<DfeItemExportacao>();
                    contexto.DfeItemAlterando.DadosExportacao.Add(new DfeItemExportacao());
                    GradeExportacao.Items.Refresh();
                }
                else if (sender == BtnDadosExportacao_Remover)
                {
                    if (GradeExportacao.SelectedItem == null) return;
                    if (LorlarenMessageBox.LorlarenBox.Show("Deseja remover este registro?", "Remover", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                    {
                        contexto.DfeItemAlterando.DadosExportacao.Remove((DfeItemExportacao)GradeExportacao.SelectedItem);
                        GradeExportacao.Items.Refresh();
                    }
                }
                else if (sender == BtnRastreabilidade_Adicionar)
                {
                    contexto.DfeItemAlterando.Rastro = contexto.DfeItemAlterando.Rastro ?? new List<DfeItemRastro>();
                    // New trace rows start with lot "000000", today's date and quantity 0, for the
                    // user to edit in the grid.
                    contexto.DfeItemAlterando.Rastro.Add(new DfeItemRastro { NumeroLote = "000000", DataFabricacao = DateTime.Today, QuantidadeLote = 0});
                    GradeRastro.Items.Refresh();
                }
                else if (sender == BtnRastreabilidade_Excluir)
                {
                    if (GradeRastro.SelectedItem == null) return;
                    if (LorlarenMessageBox.LorlarenBox.Show("Deseja remover este registro?", "Remover", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                    {
                        contexto.DfeItemAlterando.Rastro.Remove((DfeItemRastro)GradeRastro.SelectedItem);
                        GradeRastro.Items.Refresh();
                    }
                }
            });
        }

        /// <summary>
        /// A selection change recalculates the item's taxes through the same path as the other
        /// tax-triggering controls.
        /// </summary>
        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            FuncoesDesktop.ExecuteSafe(() =>
            {
                CalcularImposto_Event(sender, e);
            });
        }

        /// <summary>
        /// The sender's Tag is the command parameter, so the sender must be a FrameworkElement.
        /// </summary>
        private void CalcularImposto_Event(object sender, RoutedEventArgs e)
        {
            (this.DataContext as Dfe_ViewModel).CalculaItemAlterandoCommand.Execute((sender as FrameworkElement).Tag);
        }

        /// <summary>
        /// Records the product Id on entering the code field, so leaving it unchanged causes no new
        /// search.
        /// </summary>
        private void TxtProdutoId_GotFocus(object sender, RoutedEventArgs e)
        {
            FuncoesDesktop.ExecuteSafe(() =>
            {
                if (this.DataContext == null) return;
                if (sender == TxtProdutoId)
                {
                    CodigoProdutoAntes = (this.DataContext as Dfe_ViewModel).DfeItemAlterando.Produto.Id;
                }
            });
        }

        /// <summary>
        /// Searches only when the typed code differs from the recorded one, or when the recorded
        /// one is 0. If product 15 was recorded, leaving with "15" does nothing and "20" searches.
        /// Text that does not parse as a long gives 0, which differs from any recorded non-zero Id.
        /// </summary>
        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            var contexto = (Dfe_ViewModel)this.DataContext;
            if (contexto.IsBusy) return;
            if (sender == TxtProdutoId)
            {
                if (Funcoes.StrToLongDef(TxtProdutoId.Text, 0) != CodigoProdutoAntes || CodigoProdutoAntes == 0)
                {
                    Produto Item = null;
                    try
                    {
                        // IsBusy is set during the database search and cleared in finally even if
                        // Pesquisar throws.
                        contexto.IsBusy = true;
                        using (var conexao = new Conexao())
                        {
                            var dal = new ProdutoDal(conexao);
                            Item = dal.Pesquisar(TxtProdutoId.Text);
                        }
                    }
                    finally
                    {
                        contexto.IsBusy = false;
                    }

                    // A found product is applied; empty text or "0" leaves the item as it is. Any
                    // other text opens the list pre-filled with it, and closing that list without
                    // a choice returns focus to the code field.
                    if (Item != null)
                    {
                        contexto.AlterarProdutoCommand.Execute(Item);
                    }
                    else if (TxtProdutoId.Text == "0" || Funcoes.IsNull(TxtProdutoId.Text))
                    {
                        return;
                    }
                    else
                    {
                        var Janela = new ProdutoListagem_Window();
                        Janela.TextoPesquisa = TxtProdutoId.Text;
                        Janela.OcultarForaDeLinha = false;
                        Janela.OcultarInativos = true;
                        Janela.ShowDialog();
                        if (Janela.Tag != null)
                        {
                            contexto.AlterarProdutoCommand.Execute(Janela.Tag);
                        }
                        else
                        {
                            FuncoesDesktop.SetarFoco(TxtProdutoId);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Answering Yes puts null in LastTag so the opener gets no item, then closes the tab; No
        /// keeps editing.
        /// </summary>
        private void BtnCancelar_Click(object sender, RoutedEventArgs e)
        {
            if (LorlarenMessageBox.LorlarenBox.Show("Deseja cancelar as alterações realizadas no item?", "Cancelar Alterações", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
            {
                PantherTabs.Instancia.LastTag = null;
                PantherTabs.Instancia.FecharAba(this.AbaUuid);
            }
        }

        /// <summary>
        /// Sets IcmsDestacado to TotalSimples times CustoIcmsStAliquota divided by 100, rounded to
        /// 2 places. For example, 123.45 at 12 gives 14.814, rounded to 14.81. It is skipped for
        /// model SN, without DadosCompra, or when Produto is null or its Id is not above 0.
        /// </summary>
        private void CalcularIcmsDestacado(Dfe_ViewModel contexto)
        {
           if (contexto.DfeSelecionado.Modelo == DfeModelo.SN) return; // Inventario
           if (contexto.DfeItemSelecionado.DadosCompra != null)
           {
                if (contexto.DfeItemSelecionado.Produto?.Id > 0)
                {
                    contexto.DfeItemSelecionado.DadosCompra.IcmsDestacado = Funcoes.Arredondar((contexto.DfeItemSelecionado.TotalSimples * contexto.DfeItemSelecionado.Produto.CustoIcmsStAliquota) / 100, 2);
                }
           }
        }


        #endregion

    }
}
