/*
 * Lists sales (Venda) in the GradeVenda grid, filtered through a Venda_ViewModel that this window
 * creates and whose command events it handles. When AbaUuid is set the window works as a tab and
 * shows Imprimir and GerarDFe; otherwise it works as a picker and hands the chosen sale or sales
 * back to its caller through Tag. Before a search runs, AntesExecutarComando copies the date
 * pickers into the model's filters and saves the selected id. After the search,
 * DepoisExecutarComando rebinds the grid and selects that sale again. Lookup filters open child
 * listing windows as modal dialogs and read the choice from their Tag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Lorlaren.Business;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Reports.ReportClass;
using Lorlaren.Tools;
using Lorlaren.UI.Desktop.Shared;
using Lorlaren.UI.ViewModel;

namespace Lorlaren.UI.Desktop.Window
{
    public partial class VendaListagem_Window : MahApps.Metro.Controls.MetroWindow, IPantherWindow
    {
        /// <summary>
        /// When true, Space toggles a row's check mark and BtnSelecionar returns every checked sale
        /// as a list. When false, it returns only the single selected sale.
        /// </summary>
        public bool SelecionarVarias { get; set; }

        /// <summary>
        /// Holds the id of the sale that was selected before a search, so DepoisExecutarComando can
        /// find and select it again in the new result list.
        /// </summary>
        private long? VendaId;

        public VendaListagem_Window()
        {
            InitializeComponent();
        }

        #region Controle de Janela

        /// <summary>
        /// Picker mode (no AbaUuid) shows Selecionar and Sair. Tab mode shows Imprimir and GerarDFe
        /// instead. The extra filter panel starts collapsed and both dates start at today.
        /// </summary>
        public void OnInitialized(object sender, RoutedEventArgs e)
        {
            BtnSelecionar.Visibility = (Funcoes.IsNull(this.AbaUuid) ? Visibility.Visible : Visibility.Collapsed);
            BtnSair.Visibility = (Funcoes.IsNull(this.AbaUuid) ? Visibility.Visible : Visibility.Collapsed);
            BtnImprimir.Visibility = Funcoes.IsNotNull(this.AbaUuid) ? Visibility.Visible : Visibility.Collapsed;
            BtnGerarDFe.Visibility = Funcoes.IsNotNull(this.AbaUuid) ? Visibility.Visible : Visibility.Collapsed;
            PanelMaisFiltros.Visibility = Visibility.Collapsed;

            TxtDataI.SelectedDate = DateTime.Today;
            TxtDataF.SelectedDate = DateTime.Today;

            // Every other handler casts DataContext to Venda_ViewModel, so this assignment and the
            // two event subscriptions must happen before any command or key handler can run.
            DataContext = new Venda_ViewModel();
            (DataContext as Venda_ViewModel).AntesExecutarComando += this.AntesExecutarComando;
            (DataContext as Venda_ViewModel).DepoisExecutarComando += this.DepoisExecutarComando;

            //Se tiver obra no panel list, carregar as vendas da obra.
            var o = PantherTabs.Instancia.LastTag as Core.Model.Obra;
            // When the last tab tag is an Obra, the window opens already filtered by that work. It
            // shows the extra filters, sets the period to "Sempre", drops the company filter if
            // the user may see other companies, and runs the search at once.
            if (o != null)
            {
                (DataContext as Venda_ViewModel).ObraFiltro = o;
                // The panel was collapsed just above, so this toggle always opens it here.
                BtnMaisFiltro_Click(BtnMaisFiltro, e);
                CmbPeriodo.SelectedIndex = 3; //Sempre
                if ((DataContext as Venda_ViewModel).PermiteVerOutrasEmpresas) (DataContext as Venda_ViewModel).FiltroEmpresa = null;
                (DataContext as Venda_ViewModel).PesquisarCommand.Execute(null);
            }

            FuncoesDesktop.SetarFoco(TxtDataI);
        }

        /// <summary>
        /// F6 and Escape call the select and exit handlers even in tab mode, where those buttons
        /// are collapsed.
        /// </summary>
        public void PantherPreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.F6) BtnSelecionar_Click(sender, e);
            else if (e.Key == Key.Escape) BtnSair_Click(sender, e);

        }

        public void AoFecharUmaAba(object sender, EventArgs e)
        {

        }

        public string AbaUuid { get; set; }
        public List<string> AbasAguardando { get; set; }

        #endregion

        #region Eventos de botões

        /// <summary>
        /// Runs before the model executes a command. Control values are read inside
        /// Dispatcher.Invoke so the code touches WPF controls on the UI thread, whichever thread
        /// raised the event.
        /// </summary>
        private void AntesExecutarComando(object sender, EventArgs e)
        {
            var contexto = (Venda_ViewModel)sender;
            if (contexto.ComandoExecutado == contexto.PesquisarCommand)
            {
                System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                {
                    // Index 0 filters by issue date and index 1 by both forecast and validity;
                    // indexes 2 and 3 clear all six. With index 0 or 1, an empty picker leaves its
                    // filter null.
                    contexto.DataInicialFiltro = (CmbPeriodo.SelectedIndex == 0) ? TxtDataI.SelectedDate : (DateTime?)null;
                    contexto.DataFinalFiltro = (CmbPeriodo.SelectedIndex == 0) ? TxtDataF.SelectedDate : (DateTime?)null;
                    contexto.PrevisaoInicialFiltro = (CmbPeriodo.SelectedIndex == 1) ? TxtDataI.SelectedDate : (DateTime?)null;
                    contexto.PrevisaoFinalFiltro = (CmbPeriodo.SelectedIndex == 1) ? TxtDataF.SelectedDate : (DateTime?)null;
                    contexto.ValidadeIncialFiltro = (CmbPeriodo.SelectedIndex == 1) ? TxtDataI.SelectedDate : (DateTime?)null;
                    contexto.ValidadeFinalFiltro = (CmbPeriodo.SelectedIndex == 1) ? TxtDataF.SelectedDate : (DateTime?)null;
                }));

                // Clearing VendaSelecionada means no stale selection survives the search. The
                // saved id is what lets the new list be positioned on the same sale.
                VendaId = contexto.VendaSelecionada?.Id;
                contexto.VendaSelecionada = null;

            }
            else if (contexto.ComandoExecutado == contexto.GerarDFeCommand)
            {
                System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                {
                    // Passes the Venda content of the checked rows to the DFe command through Tag.
                    // A grid with no list bound yields an empty sequence rather than null.
                    contexto.Tag = ClasseSource.GetContent<Core.Model.Venda>((GradeVenda.ItemsSource as List<ClasseSource> ?? new List<ClasseSource>()).Where(c => c.Checado));
                }));
            }
        }

        /// <summary>
        /// Runs after the model executes a command. A cancelled command shows nothing, a failed one
        /// shows the model's response, and a successful search or DFe run updates the UI.
        /// </summary>
        private void DepoisExecutarComando(object sender, EventArgs e)
        {
            var contexto = (Venda_ViewModel)sender;
            if (contexto.ComandoCancelado) return;
            if (!contexto.Sucesso)
            {
                LorlarenMessageBox.LorlarenBox.Show(
                    contexto.RespostaComando, "Processo não executado", MessageBoxButton.OK,
                    MessageBoxImage.Exclamation);
            }
            else if (contexto.ComandoExecutado == contexto.PesquisarCommand)
            {
                // IsBusy is held on while the grid is rebound, which makes GradeVenda_KeyDown and
                // BtnImprimir_Click ignore input during that time.
                contexto.IsBusy = true;
                int idx = 0;
                System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                {
                    GradeVenda.ItemsSource = ClasseSource.GetSource<Venda>(contexto.ListaVendas);
                    if (contexto.ListaVendas.Any()) idx = 0;

                    // FindIndex returns -1 when the saved sale is not in the new list, and index
                    // -1 leaves the grid with no selection. For example, if sale 42 comes back at
                    // position 3, idx is 3; if it comes back not at all, idx is -1.
                    if (this.VendaId.HasValue && this.VendaId.Value > 0)
                        idx = contexto.ListaVendas.FindIndex((v) => v.Id == this.VendaId.Value);

                    GradeVenda.SelectedIndex = idx;
                }));
                contexto.IsBusy = false;
            }
            else if (contexto.ComandoExecutado == contexto.GerarDFeCommand && Funcoes.IsNotNull(contexto.AvisosComando))
            {
                LorlarenMessageBox.LorlarenBox.Show(
                    contexto.AvisosComando, "Gerar DFe", MessageBoxButton.OK,
                    MessageBoxImage.Information);
            }
        }

        #endregion

        //------Botões usados para filtros------//

        #region Mais Filtros

        private void BtnMaisFiltro_Click(object sender, RoutedEventArgs e)
        {
            // Toggles the panel from its current visibility, and keeps the chevron icon and label
            // in step with it.
            bool maisFiltro = !PanelMaisFiltros.IsVisible;
            PanelMaisFiltros.Visibility = maisFiltro ? Visibility.Visible : Visibility.Collapsed;
            ImgMaisFiltro.Kind = maisFiltro ? MaterialDesignThemes.Wpf.PackIconKind.ChevronUp : MaterialDesignThemes.Wpf.PackIconKind.ChevronDown;
            LblMaisFiltro.Text = maisFiltro ? "Menos Filtros" : "Mais Filtros";
        }

        #endregion

        #region Pesquisar

        /// <summary>
        /// Shared key handler for the filter inputs and the grid. Delete clears the filter of the
        /// control that sent the key. F3 opens that control's lookup. Space on the grid in
        /// multi-select mode toggles a check. Enter from any of these controls runs the search.
        /// </summary>
        private void ComboBox_KeyDown(object sender, KeyEventArgs e)
        {
            var contexto = (Venda_ViewModel)DataContext;
            if (e.Key == Key.Delete)
            {
                if (sender == TxtTipo) contexto.TipoVendaFiltro = null;
                else if (sender == CmbEmpresa) contexto.FiltroEmpresa = null;
                else if (sender == TxtStatus) contexto.StatusVendaFiltro = null;
                else if (sender == TxtCliente)
                {
                    // Cliente and Produto text is written by hand after a lookup, so clearing the
                    // filter must also blank the text. The other inputs have no such extra step
                    // here.
                    contexto.ClienteFiltro = null; TxtCliente.Text = string.Empty;
                }
                else if (sender == TxtVendedor) contexto.ComissionadoFiltro = null;
                else if (sender == TxtGrupoPessoa) contexto.GrupoPessoaFiltro = null;
                else if (sender == TxtProduto)
                {
                    contexto.ProdutoFiltro = null; TxtProduto.Text = string.Empty;
                }
                else if (sender == TxtIndicacao) contexto.IndicacaoFiltro = null;
                else if (sender == TxtObra) contexto.ObraFiltro = null;
            }
            else if (e.Key == Key.F3)
            {
                if (sender == TxtCliente) BtnPesquisaFiltro_Click(TxtCliente, e);
                else if (sender == TxtVendedor) BtnPesquisaFiltro_Click(TxtVendedor, e);
                else if (sender == TxtGrupoPessoa) BtnPesquisaFiltro_Click(TxtGrupoPessoa, e);
                else if (sender == TxtProduto) BtnPesquisaFiltro_Click(TxtProduto, e);
                else if (sender == TxtIndicacao) BtnPesquisaFiltro_Click(TxtIndicacao, e);
                else if (sender == TxtObra) BtnPesquisaFiltro_Click(TxtObra, e);
            }
            else if (sender == GradeVenda && e.Key == Key.Space && GradeVenda.SelectedItem != null &&
                        GradeVenda.SelectedItem is ClasseSource && SelecionarVarias)
            {
                var c = (ClasseSource)GradeVenda.SelectedItem;
                c.Checado = !c.Checado;
                e.Handled = true;
            }
            else if (e.Key == Key.Enter)
            {
                contexto.PesquisarCommand.Execute(null);
            }
        }

        /// <summary>
        /// Both the text box (through F3) and its button lead here. Each lookup window is shown
        /// modally, and a null Tag after it closes means nothing was chosen, so the current filter
        /// stays as it was.
        /// </summary>
        private void BtnPesquisaFiltro_Click(object sender, RoutedEventArgs e)
        {
            var contexto = (Venda_ViewModel)DataContext;
            if (sender == TxtCliente || sender == BtnCliente)
            {
                var vw = new PessoaListagem_Window();
                vw._TipoDePessoaBusca = PessoaListagem_Window.TipoDePessoaBusca.Cliente;
                // SomenteAtivos set to false lets inactive clients be chosen as a filter, so sales
                // of past clients can still be found.
                vw.SomenteAtivos = false;
                vw.ShowDialog();
                if (vw.Tag != null)
                {
                    contexto.ClienteFiltro = (Pessoa)vw.Tag;
                    TxtCliente.Text = string.Format("{0} - {1}", contexto.ClienteFiltro.Id,
                        contexto.ClienteFiltro.NomeFantasia);
                }
            }
            else if (sender == TxtVendedor || sender == BtnVendedor)
            {
                var vw = new PessoaListagem_Window();
                vw._TipoDePessoaBusca = PessoaListagem_Window.TipoDePessoaBusca.Vendedor;
                vw.SomenteAtivos = false;
                vw.ShowDialog();
                if (vw.Tag != null) contexto.ComissionadoFiltro = (Pessoa)vw.Tag;
            }
            else if (sender == TxtGrupoPessoa || sender == BtnGrupoPessoa)
            {
                var vw = new GrupoPessoaListagem_Window();
                vw.ShowDialog();
                if (vw.Tag != null) contexto.GrupoPessoaFiltro = (GrupoPessoa)vw.Tag;
            }
            else if (sender == TxtProduto || sender == BtnProduto)
            {
                var vw = new ProdutoListagem_Window();
                vw.ShowDialog();
                if (vw.Tag != null)
                {
                    contexto.ProdutoFiltro = (Produto)vw.Tag;
                    TxtProduto.Text = string.Format("{0} - {1}", contexto.ProdutoFiltro.Id, contexto.ProdutoFiltro.Nome);
                }
            }
            else if (sender == TxtIndicacao || sender == BtnIndicacao)
            {
                var vw = new IndicacaoListagem_Window();
                vw.ShowDialog();
                if (vw.Tag != null) contexto.IndicacaoFiltro = (Indicacao)vw.Tag;
            }
            else if (sender == TxtObra || sender == BtnObra)
            {
                var vw = new ObraListagem_Window();
                vw.ShowDialog();
                if (vw.Tag != null) contexto.ObraFiltro = (Obra)vw.Tag;
            }
        }

        /// <summary>
        /// Sets every row's check mark to match the header checkbox, so one click checks or
        /// unchecks the whole current list.
        /// </summary>
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            (GradeVenda.ItemsSource as List<ClasseSource>)?.ForEach(x => x.Checado = (sender as CheckBox).IsChecked.Value);
        }

        #endregion

        #region Gride

        /// <summary>
        /// Keeps VendaSelecionada in step with the grid. It is reset first so that an empty
        /// selection leaves it null.
        /// </summary>
        private void DataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var contexto = (Venda_ViewModel)DataContext;
            contexto.VendaSelecionada = null;
            if (GradeVenda.SelectedItem != null)
            {
                contexto.VendaSelecionada = ((Venda)((ClasseSource)GradeVenda.SelectedItem).Content);
                // Items load lazily. They are fetched only while the items panel is open and the
                // sale has none loaded yet, so moving through rows with the panel closed does no
                // database work.
                if (PanelItens.IsOpen && !contexto.VendaSelecionada.Itens.Any()) AtualizarItens();
            }
            GradeItens.Items.Refresh();
        }

        /// <summary>
        /// A double click always opens the panel and reloads items, even if the sale already has
        /// some loaded.
        /// </summary>
        private void DataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            PanelItens.IsOpen = true;
            AtualizarItens();
        }

        /// <summary>
        /// Replaces the selected sale's Itens with a fresh list from VendaItemDal, filtered only by
        /// that sale and using a simple load. It relies on VendaSelecionada being set.
        /// </summary>
        private void AtualizarItens()
        {
            var contexto = (Venda_ViewModel)DataContext;
            try
            {
                contexto.IsBusy = true;
                // ExecuteSafe wraps the query. The finally block still clears IsBusy whatever
                // happens inside it.
                FuncoesDesktop.ExecuteSafe(() =>
                {
                    using (var cnx = new Conexao())
                    {
                        contexto.VendaSelecionada.Itens = new VendaItemDal(cnx).Listar(null, contexto.VendaSelecionada, null, null, null,
                            null, null, null, null, null, null, null, null, CargaBusca.Simples);
                    }
                });
            }
            finally
            {
                contexto.IsBusy = false;
            }
        }

        #endregion

        /// <summary>
        /// Printing needs an idle model and a selected sale. It asks about reduced product names
        /// only for quotes, then asks for the report action. Next it reloads the sale in full on a
        /// background task, and only then builds the report.
        /// </summary>
        private async void BtnImprimir_Click(object sender, RoutedEventArgs e)
        {
            var contexto = this.DataContext as Venda_ViewModel;
            if (contexto.IsBusy)
                return;

            if (contexto.VendaSelecionada == null)
            {
                LorlarenMessageBox.LorlarenBox.Show("Nenhuma venda selecionada para impressão",
                    "Comando não executado", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            bool imprimirNomeReduzido = false;
            if (contexto.VendaSelecionada.IsOrcamento)
            {
                imprimirNomeReduzido = LorlarenMessageBox.LorlarenBox.Show("Deseja imprimir o nome reduzido nos produtos?", "Nome Reduzido",
                        MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;
            }

            var acao = FuncoesDesktop.GetAcaoRelatorio();
            if (acao == AcaoRelatorio.Cancelar)
                return;

            try
            {
                // The full load runs off the UI thread. Its result replaces VendaSelecionada, so
                // the report and the email below use the complete sale, client included.
                await Task.Run(() =>
                {
                    contexto.IsBusy = true;
                    contexto.TextoAguardar = "Aguarde, carregando venda...";
                    using (var cnx = new Conexao())
                    {
                        contexto.VendaSelecionada = new VendaDal(cnx).Carregar(contexto.VendaSelecionada.IdEmpresa, contexto.VendaSelecionada.Id, CargaBusca.Completa);
                    }
                });
            }
            catch (Exception ex)
            {
                // A failed load is shown as ExecuteSafe shows it, and nothing is printed.
                Funcoes.GravarLog(ex);
                LorlarenMessageBox.LorlarenBox.Show(ex.Message, "Falha ao executar a operação", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            finally
            {
                // IsBusy is cleared whether the load succeeded, failed or returned early.
                contexto.IsBusy = false;
            }

            using (var relatorio = new VendaRpt())
            {
                if (acao == AcaoRelatorio.ExportarPdf)
                {
                    // An empty path from the save dialog means the user cancelled, and nothing is
                    // printed.
                    relatorio.PathExportar = FuncoesDesktop.SalvarArquivo("PDF");
                    if (Funcoes.IsNull(relatorio.PathExportar)) return;
                }
                else if (acao == AcaoRelatorio.EnviarEmail)
                {
                    // The email attachment file name is built from the sale type's description and
                    // its id.
                    relatorio.PathExportar = FuncoesDesktop.GetNovoPathPdfEmail(string.Format("{0}_{1}", Funcoes.GetEnumDescription(contexto.VendaSelecionada.Tipo), contexto.VendaSelecionada.Id));
                }

                relatorio.SetarParametro("NomeReduzido", imprimirNomeReduzido);
                relatorio.Acao = acao;
                relatorio.Imprimir(contexto.VendaSelecionada);
                // A preview opens a viewer tab on the prepared report file. Printing directly or
                // exporting to PDF needs no further step here.
                if (relatorio.Acao == AcaoRelatorio.Visualizar)
                {
                    PantherTabs.Instancia.AbrirAba(typeof(VisualizadorRelatorio_Window), Funcoes.GetEnumDescription(contexto.VendaSelecionada.Tipo) + " - Impressão", relatorio.PathPrepared);
                }
                else if (acao == AcaoRelatorio.EnviarEmail)
                {
                    var attr = new Email_Window.AtributosEnvioEmail();
                    attr.Destinatario = contexto.VendaSelecionada.Cliente.Email;
                    // The subject takes the form "[company] type N. id", with the id formatted N0,
                    // so it has group separators for the current culture, for example 1234 as
                    // "1,234" in an English culture.
                    attr.Assunto = "[" + Sessao.Current.Acesso.Empresa.NomeFantasia + "] " + Funcoes.GetEnumDescription(contexto.VendaSelecionada.Tipo) + " N. " + contexto.VendaSelecionada.Id.ToString("N0");
                    attr.Anexos = new List<string>() { relatorio.PathExportar };
                    PantherTabs.Instancia.AbrirAba(typeof(Email_Window), "Enviar Email - " + Funcoes.GetEnumDescription(contexto.VendaSelecionada.Tipo) + " N. " + contexto.VendaSelecionada.Id.ToString("N0"), attr);
                }
            }
        }

        /// <summary>
        /// In picker mode the result goes into Tag before Close, which is how this window's caller
        /// gets the choice, just as the lookups above read their child windows' Tag.
        /// </summary>
        private void BtnSelecionar_Click(object sender, RoutedEventArgs e)
        {
            if (SelecionarVarias)
            {
                // A grid with no list bound counts as nothing checked, so the warning is shown
                // instead of an exception.
                var selecionadas = (GradeVenda.ItemsSource as List<ClasseSource> ?? new List<ClasseSource>()).Where(x => x.Checado);
                if (!selecionadas.Any())
                {
                    LorlarenMessageBox.LorlarenBox.Show("Selecione ao menos um registro para continuar",
                    "Nenhum registro selecionada", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }
                Tag = ClasseSource.GetContent<Core.Model.Venda>(selecionadas.ToList());
            }
            else
            {
                var selecionada = (this.DataContext as Venda_ViewModel).VendaSelecionada;
                // A sale with Id 0 counts as no selection.
                if (selecionada == null || selecionada.Id == 0)
                {
                    LorlarenMessageBox.LorlarenBox.Show("Selecione um registro para continuar",
                        "Nenhum registro selecionada", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }
                Tag = selecionada;
            }

            Close();
        }

        private void BtnSair_Click(object sender, RoutedEventArgs e)
        {
            // A null Tag tells the caller that nothing was chosen.
            Tag = null;
            Close();
        }

        /// <summary>
        /// While the model is idle, every key reaching this handler is marked handled. Space
        /// toggles the selected row's check mark, and Space is passed on only when it did not come
        /// from the grid or no row is selected. Unlike ComboBox_KeyDown, this handler does not
        /// check SelecionarVarias.
        /// </summary>
        private void GradeVenda_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            var contexto = (Venda_ViewModel)this.DataContext;

            if (contexto.IsBusy)
                return;

            e.Handled = true;

            if (e.Key == System.Windows.Input.Key.Space)
            {
                if (sender == GradeVenda && GradeVenda.SelectedItem != null)
                {
                    var row = ((ClasseSource)GradeVenda.SelectedItem);
                    row.Checado = !row.Checado;
                }
                else
                    e.Handled = false;
            }
        }
    }
}
