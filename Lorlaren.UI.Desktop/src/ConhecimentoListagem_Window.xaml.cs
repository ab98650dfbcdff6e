/*
 * Lists ConhecimentoTransporte records in a grid and hands the chosen one back through the
 * window's Tag when it closes. On initialization the window creates a
 * ConhecimentoTransporte_ViewModel, subscribes to its before- and after-command events and binds
 * it as DataContext. Before a search it remembers the selected record's Id and clears the
 * selection. After a successful search it rebinds the grid and reselects that record. The emitter
 * filter is resolved either directly from the typed Id or document digits, or through a
 * PessoaListagem_Window dialog, and grid selection is copied back into ConhecimentoSelecionado.
 */
using System;
using System.Windows;
using System.Windows.Input;
using MahApps.Metro.Controls;
using MaterialDesignThemes.Wpf;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using Lorlaren.UI.Desktop.Shared;
using Lorlaren.UI.ViewModel;
using LorlarenMessageBox;
using System.Windows.Threading;

namespace Lorlaren.UI.Desktop.Window
{
    /// <summary>
    /// Interaction logic for ConhecimentoListagem_Window.xaml
    /// </summary>
    public partial class ConhecimentoListagem_Window : MetroWindow, IPantherWindow
    {
        #region Inicializar e fechar tela

        public ConhecimentoListagem_Window()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Handlers are attached before DataContext is assigned, so no command can run unobserved;
        /// the extra-filter panel starts collapsed, which is the state BtnMaisMenosFiltros_Click
        /// toggles from.
        /// </summary>
        public void OnInitialized(object sender, RoutedEventArgs e)
        {
            var viewModel = new ConhecimentoTransporte_ViewModel { };
            viewModel.AntesExecutarComando += AntesExecutarComando;
            viewModel.DepoisExecutarComando += DepoisExecutarComando;

            DataContext = viewModel;

            PanelMaisFiltros1.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// F6 behaves like the select button and Escape like the exit button; Handled is set back
        /// to false at the end in every case, so the key still continues to other handlers.
        /// </summary>
        public void PantherPreviewKeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = true;

            if (e.Key == Key.F6)
            {
                BtnSelecionar_Click(sender, e);
            }
            else if (e.Key == Key.Escape)
            {
                BtnSair_Click(sender, e);
            }

            e.Handled = false;
        }

        public string AbaUuid { get; set; }

        public System.Collections.Generic.List<string> AbasAguardando { get; set; }

        public void AoFecharUmaAba(object sender, EventArgs e)
        { }

        #endregion

        #region ViewModel

        /// <summary>
        /// Id of the record that was selected when the last search started; -1 means there was none
        /// to restore.
        /// </summary>
        private long? _Conhecimento = -1;

        /// <summary>
        /// Acts only on PesquisarCommand: a selected record with Id 42 leaves _Conhecimento at 42,
        /// and a missing record or an Id of 0 leaves it at -1. The view model's selection is then
        /// cleared before the search runs.
        /// </summary>
        private void AntesExecutarComando(object sender, EventArgs e)
        {
            if (((Base_ViewModel)sender).ComandoExecutado == (sender as ConhecimentoTransporte_ViewModel).PesquisarCommand)
            {
                _Conhecimento = -1;

                if ((sender as ConhecimentoTransporte_ViewModel).ConhecimentoSelecionado?.Id > 0)
                    _Conhecimento = (sender as ConhecimentoTransporte_ViewModel).ConhecimentoSelecionado.Id;

                (sender as ConhecimentoTransporte_ViewModel).ConhecimentoSelecionado = null;
            }
        }

        /// <summary>
        /// A cancelled command does nothing, and a failed one shows RespostaComando as a warning;
        /// only a successful search reaches the grid refresh below.
        /// </summary>
        private void DepoisExecutarComando(object sender, EventArgs e)
        {
            var contexto = sender as ConhecimentoTransporte_ViewModel;

            if (contexto.ComandoCancelado) return;

            if (!contexto.Sucesso)
            {
                LorlarenBox.Show(contexto.RespostaComando, "Ação não executada",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            //somente se foi realizar a pesquisa
            if (((Base_ViewModel)sender).ComandoExecutado == contexto.PesquisarCommand)
            {
                // Invoke is synchronous and runs the grid update on the UI thread at Background
                // priority.
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                {
                    // Each grid item is a ClasseSource wrapper, which
                    // GradeResultado_SelectionChanged unwraps through Content.
                    GradeResultado.ItemsSource = ClasseSource.GetSource(contexto.Conhecimentos);

                    var idx = 0;

                    // With no remembered Id the first row is chosen. Otherwise FindIndex locates
                    // it: Id 42 in the fourth position gives 3, and an Id no longer in the results
                    // gives -1, which leaves nothing selected.
                    if (_Conhecimento != null && _Conhecimento > 0)
                        idx = contexto.Conhecimentos.FindIndex(v => v.Id == _Conhecimento.Value);

                    GradeResultado.SelectedIndex = idx;
                }));
            }
        }
        #endregion

        #region funcões 

        /// <summary>
        /// Handled is set up front so F3, Delete and Ctrl+Enter are swallowed; it is reset at the
        /// end so every other key reaches the text box normally.
        /// </summary>
        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            var viewModel = (ConhecimentoTransporte_ViewModel)DataContext;
            e.Handled = true;

            if (e.Key == Key.F3)
            {
                Button_Click(sender, e);

                return;
            }

            if (e.Key == Key.Delete)
            {
                // Delete clears only the filter that belongs to the control that raised the event.
                if (sender == CmbEmpresa)
                    viewModel.FiltroEmpresa = null;
                else if (sender == TxtPessoaId || sender == TxtPessoaRazao)
                    viewModel.FiltroEmitente = null;

                return;
            }

            // Requires at least one row; if none is selected the first row is used, so the
            // SelectedIndex read below is not -1.
            if (e.Key == Key.Enter && e.KeyboardDevice.Modifiers == ModifierKeys.Control && GradeResultado.Items.Count > 0)
            {
                if (GradeResultado.SelectedItem == null)
                    GradeResultado.SelectedItem = GradeResultado.Items[0];

                GradeResultado.Focus();
                GradeResultado.CurrentCell = new System.Windows.Controls.DataGridCellInfo(
                    GradeResultado.Items[GradeResultado.SelectedIndex],
                    GradeResultado.Columns[0]);
                GradeResultado.BeginEdit();
                GradeResultado.CommitEdit();

                return;
            }

            e.Handled = false;
        }

        /// <summary>
        /// Empty text clears the emitter filter. For non-empty text, an all-digit value is tried
        /// first as a person Id. If that finds nothing and the digits number 11 or 14, they are
        /// looked up as a document number, so punctuated input still reaches the document lookup.
        /// </summary>
        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            var viewModel = (ConhecimentoTransporte_ViewModel)DataContext;

            if (Funcoes.IsNotNull(TxtPessoaId.Text))
            {
                Pessoa pessoa = null;

                // The connection is disposed before any message box or dialog is shown.
                using (var conn = new Conexao())
                {
                    if (Funcoes.OnlyNumber(TxtPessoaId.Text) == TxtPessoaId.Text.Trim())
                        pessoa = new PessoaDal(conn).Carregar(Funcoes.StrToLongDef(TxtPessoaId.Text), CargaBusca.Simples);

                    var cnpj = Funcoes.OnlyNumber(TxtPessoaId.Text);

                    if (pessoa is null)
                    {
                        if (cnpj.Length == 11 || cnpj.Length == 14)
                            pessoa = new PessoaDal(conn).Carregar(cnpj, CargaBusca.Simples);
                    }
                }

                if (pessoa != null)
                {
                    // An inactive person is rejected with a warning and the current filter is
                    // kept.
                    if (!pessoa.IsAtivo)
                    {
                        LorlarenBox.Show("A pessoa selecionado não está ativa", "Operação não realizada",
                            MessageBoxButton.OK, MessageBoxImage.Warning);

                        return;
                    }

                    viewModel.FiltroEmitente = pessoa;
                    return;
                }

                // No match opens the search dialog, pre-filled with the typed text.
                Button_Click(sender, e);

                if (TxtPessoaId.Tag == null)
                    FuncoesDesktop.SetarFoco(TxtPessoaId);
            }
            else
                viewModel.FiltroEmitente = null;
        }

        /// <summary>
        /// Opens the person search modally; a non-null Tag on return is taken as the chosen Pessoa,
        /// and a null Tag leaves the filter unchanged.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            var viewModel = (ConhecimentoTransporte_ViewModel)DataContext;

            var listagem = new PessoaListagem_Window();
            listagem.TextoPesquisa = TxtPessoaId.Text;
            listagem.ShowDialog();

            if (listagem.Tag != null)
                viewModel.FiltroEmitente = (Pessoa)listagem.Tag;
        }

        private void BtnMaisMenosFiltros_Click(object sender, RoutedEventArgs e)
        {
            // The icon and label are chosen from the panel's IsVisible read after the toggle.
            PanelMaisFiltros1.Visibility = PanelMaisFiltros1.IsVisible ? Visibility.Collapsed : Visibility.Visible;
            ImageMaisMenosFiltros.Kind = PanelMaisFiltros1.IsVisible ? PackIconKind.ArrowTopBoldOutline : PackIconKind.ArrowDownBoldOutline;
            TextMaisMenosFiltros.Text = PanelMaisFiltros1.IsVisible ? "Menos Filtros" : "Mais Filtros";
        }

        /// <summary>
        /// The selection is cleared first, so an empty grid selection leaves
        /// ConhecimentoSelecionado null.
        /// </summary>
        private void GradeResultado_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            var viewModel = (ConhecimentoTransporte_ViewModel)DataContext;
            viewModel.ConhecimentoSelecionado = null;

            if (GradeResultado.SelectedItem != null)
                viewModel.ConhecimentoSelecionado = (ConhecimentoTransporte)((ClasseSource)GradeResultado.SelectedItem).Content;
        }

        /// <summary>
        /// A record with Id 0 counts as no selection. Otherwise the record is stored in Tag for the
        /// caller to read after Close.
        /// </summary>
        private void BtnSelecionar_Click(object sender, RoutedEventArgs e)
        {
            var viewModel = (ConhecimentoTransporte_ViewModel)DataContext;

            if (viewModel.ConhecimentoSelecionado is null || viewModel.ConhecimentoSelecionado.Id == 0)
            {
                LorlarenBox.Show("Selecione um registro para continuar", "Nenhum registro selecionada",
                    MessageBoxButton.OK, MessageBoxImage.Warning);

                return;
            }

            Tag = viewModel.ConhecimentoSelecionado;
            Close();
        }

        /// <summary>
        /// A null Tag tells the caller that nothing was chosen.
        /// </summary>
        private void BtnSair_Click(object sender, RoutedEventArgs e)
        {
            Tag = null;

            Close();
        }

        #endregion
    }
}
