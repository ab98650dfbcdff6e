/*
 * Lists devolucoes filtered by a date range and optional status, client, group and product, and
 * either returns a choice to its caller or prints the selected one. The window works in two modes
 * chosen by AbaUuid: with no tab id it acts as a selection dialog that puts its result in Tag
 * before closing, and with a tab id it shows printing and DFe buttons instead. Searching is done
 * by the Devolucao_ViewModel commands, and this window hooks their before and after events to pass
 * in the dates and to restore the selected row once the grid is refilled. Picking a row loads its
 * items on demand, and printing loads the full record on a background task before building the
 * report.
 */
using MaterialDesignThemes.Wpf;
using Lorlaren.Business;
using Lorlaren.Core.Model;
using Lorlaren.Reports.ReportClass;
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
    /// Interaction logic for DevolucaoListagem_Window.xaml
    /// </summary>
    public partial class DevolucaoListagem_Window : MahApps.Metro.Controls.MetroWindow, IPantherWindow
    {
        /// <summary>
        /// Id of the row that was selected when a search started, kept so the same devolucao can be
        /// selected again after the grid is refilled.
        /// </summary>
        private long? DevolucaoId;

        /// <summary>
        /// Must be set before the window loads, because OnInitialized reads it once to show the
        /// check-all box, and BtnSelecionar_Click reads it to return either a list of checked rows
        /// or a single devolucao.
        /// </summary>
        public bool SelecionarVarias { get; set; }

        /// <summary>
        /// Construtor
        /// </summary>
        public DevolucaoListagem_Window()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Chamado no evento Loaded do formulario
        /// </summary>
        public void OnInitialized(object sender, RoutedEventArgs e)
        {
            // The extra filters start hidden, and both dates default to today so a first search
            // covers the current day only.
            PanelMaisFiltros.Visibility = Visibility.Collapsed;
            TxtDataI.SelectedDate = DateTime.Today;
            TxtDataF.SelectedDate = DateTime.Today;
            ChbSelecao.Visibility = this.SelecionarVarias ? Visibility.Visible : Visibility.Collapsed;
            this.DataContext = new Devolucao_ViewModel();

            (this.DataContext as Devolucao_ViewModel).AntesExecutarComando += AntesExecutarComando;
            (this.DataContext as Devolucao_ViewModel).DepoisExecutarComando += DepoisExecutarComando;


            // A null AbaUuid means the window was opened as a dialog, so only Selecionar and Sair
            // are shown; with a tab id, only Imprimir and GerarDFe are shown.
            this.BtnSelecionar.Visibility = Funcoes.IsNull(AbaUuid) ? Visibility.Visible : Visibility.Collapsed;
            this.BtnSair.Visibility = Funcoes.IsNull(AbaUuid) ? Visibility.Visible : Visibility.Collapsed;
            this.BtnImprimir.Visibility = Funcoes.IsNotNull(AbaUuid) ? Visibility.Visible : Visibility.Collapsed;
            this.BtnGerarDFe.Visibility = Funcoes.IsNotNull(AbaUuid) ? Visibility.Visible : Visibility.Collapsed;


            FuncoesDesktop.SetarFoco(TxtDataI);
        }

        /// <summary>
        /// Chamado no PreviewKeyDown do formulario
        /// </summary>
        public void PantherPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // F6 and Escape call the same handlers as the Selecionar and Sair buttons.
            if (e.Key == Key.F6)
            {
                this.BtnSelecionar_Click(sender, e);
            }
            else if (e.Key == Key.Escape)
            {
                this.BtnSair_Click(sender, e);
            }
        }

        /// <summary>
        /// Chamado qunado uma aba para esse windows for fechada
        /// </summary>
        public void AoFecharUmaAba(object sender, EventArgs e) { }

        /// <summary>
        /// Identificador da aba que está abrindo este windows. 
        /// </summary>
        public string AbaUuid { get; set; }
        public List<string> AbasAguardando { get; set; }

        /// <summary>
        /// Ocorre antes da execução dos comandos do ViewModel
        /// </summary>
        private void AntesExecutarComando(object sender, EventArgs e)
        {
            Devolucao_ViewModel contexto = ((Devolucao_ViewModel)sender);
            // Commands are told apart by reference against the view model's command properties.
            if (contexto.ComandoExecutado == contexto.PesquisarCommand)
            {
                // The command may run off the UI thread, so the date pickers are read through the
                // dispatcher. An empty picker cancels the search with a message.
                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background,
                   new Action(delegate ()
                   {
                       // Two example dates, 01/03 and 31/03, would be copied into
                       // DataInicialFiltro and DataFinalFiltro; if either picker is empty, the
                       // search is cancelled instead.
                       if (!TxtDataI.SelectedDate.HasValue || !TxtDataF.SelectedDate.HasValue)
                       {
                           LorlarenMessageBox.LorlarenBox.Show("Informe o período da pesquisa.", "Processo não executado", MessageBoxButton.OK, MessageBoxImage.Warning);
                           contexto.ComandoCancelado = true;
                           return;
                       }
                       contexto.DataInicialFiltro = TxtDataI.SelectedDate.Value;
                       contexto.DataFinalFiltro = TxtDataF.SelectedDate.Value;
                   }));
                // The return inside the delegate only leaves the delegate, so the cancel flag is
                // checked again here to stop the rest of this handler.
                if (contexto.ComandoCancelado)
                    return;

                // The current id is kept for DepoisExecutarComando, and the selection is cleared
                // before the list is replaced so it does not point at a record from the old
                // result.
                this.DevolucaoId = contexto.DevolucaoSelecionada?.Id;
                contexto.DevolucaoSelecionada = null;
            }
        }

        /// <summary>
        /// Ocorre depois da execução dos comandos do ViewModel
        /// </summary>
        private void DepoisExecutarComando(object sender, EventArgs e)
        {
            Devolucao_ViewModel contexto = ((Devolucao_ViewModel)sender);
            // A search cancelled in AntesExecutarComando ends here with no message, because one
            // was already shown.
            if (contexto.ComandoCancelado) //Comando explicitamente cancelado - apenas cai fora
                return;

            if (!contexto.Sucesso) //Comando com erro
            {
                LorlarenMessageBox.LorlarenBox.Show(contexto.RespostaComando, "Processo não executado", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            else //Comando sucesso
            {
                //Para alguns comandos aparecer alguma coisa, se necessario
                if (contexto.ComandoExecutado == contexto.PesquisarCommand)
                {
                    // IsBusy brackets the grid refill so the print button ignores clicks while
                    // rows are being replaced.
                    contexto.IsBusy = true;
                    //Listagem
                    int idx = 0;
                    Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background,
                       new Action(delegate ()
                       {
                           GradeDevolucao.ItemsSource = ClasseSource.GetSource(contexto.ListaDevolucoes, false);
                           if (contexto.ListaDevolucoes.Any()) idx = 0;
                           if (this.DevolucaoId.HasValue && this.DevolucaoId.Value > 0)
                           {
                               // FindIndex gives -1 when the remembered id is not in the new
                               // result, which leaves the grid with no selection; for ids [7, 12,
                               // 30] and a remembered id 12, it gives row 1.
                               idx = contexto.ListaDevolucoes.FindIndex(0, contexto.ListaDevolucoes.Count, v => v.Id == this.DevolucaoId.Value);
                           }
                           this.GradeDevolucao.SelectedIndex = idx;
                       }));
                    contexto.IsBusy = false;
                }
                else if (contexto.ComandoExecutado == contexto.GerarDFeCommand)
                {
                    // Warnings from DFe generation are shown as information even though the
                    // command succeeded.
                    if (contexto.AvisosComando.IsNotNull())
                        LorlarenMessageBox.LorlarenBox.Show(contexto.AvisosComando, "Gerar DFe", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
        }

        /// <summary>
        /// Chamado qunado clica no botão de mais filtros
        /// </summary>
        private void BtnMaisFiltro_Click(object sender, RoutedEventArgs e)
        {
            // IsVisible is false while the panel is collapsed, so each click toggles it between
            // shown and hidden.
            bool abrir = PanelMaisFiltros.IsVisible == false;

            PanelMaisFiltros.Visibility = abrir ? Visibility.Visible : Visibility.Collapsed;
            this.ImgMaisFiltro.Kind = abrir ? PackIconKind.ChevronDown : PackIconKind.ChevronLeft;
            this.LblMaisFiltro.Text = abrir ? "Menos Filtros" : "Mais Filtros";
        }

        /// <summary>
        /// Chamado no PreviewKeyDown dos filtros e da grade de devolucao
        /// </summary>
        private void ComboBox_KeyDown(object sender, KeyEventArgs e)
        {
            // One handler serves all filter fields and the grid, telling them apart by the sender.
            Devolucao_ViewModel contexto = (this.DataContext as Devolucao_ViewModel);

            if (e.Key == Key.Delete)
            {
                //Para limpar o filtro
                if (sender == this.TxtStatus)
                {
                    // Delete clears a filter. The client and product boxes also need their text
                    // cleared, because that text is written by hand from the chosen record in
                    // BtnPesquisaFiltro_Click and not from the view model.
                    contexto.StatusDevolucaoFiltro = null;
                }
                else if (sender == this.TxtCliente)
                {
                    contexto.ClienteFiltro = null;
                    this.TxtCliente.Text = string.Empty;
                }
                else if (sender == this.TxtGrupoPessoa)
                {
                    contexto.GrupoPessoaFiltro = null;
                }
                else if (sender == this.TxtProduto)
                {
                    contexto.ProdutoFiltro = null;
                    this.TxtProduto.Text = string.Empty;
                }
            }
            else if (e.Key == Key.F3)
            {
                // F3 on a filter field opens the same search window as that field's button.
                if (sender == this.TxtCliente)
                {
                    this.BtnPesquisaFiltro_Click(this.TxtCliente, e);
                }
                else if (sender == this.TxtGrupoPessoa)
                {
                    this.BtnPesquisaFiltro_Click(this.TxtGrupoPessoa, e);
                }
                else if (sender == this.TxtProduto)
                {
                    this.BtnPesquisaFiltro_Click(this.TxtProduto, e);
                }
            }
            else if (e.Key == Key.Return)
            {
                // Return from any of these controls runs the search with the current filters.
                contexto.PesquisarCommand.Execute(null);
            }
            else if (sender == this.GradeDevolucao)
            {
                // Space on the grid flips the check mark of the current row, for use in
                // multi-select mode.
                if (e.Key == Key.Space)
                {
                    if (this.GradeDevolucao.SelectedItem != null)
                    {
                        if (this.GradeDevolucao.SelectedItem is ClasseSource)
                        {
                            (this.GradeDevolucao.SelectedItem as ClasseSource).Checado = !(this.GradeDevolucao.SelectedItem as ClasseSource).Checado;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Chamado qunado clica na chechbox da lista de devolucao
        /// </summary>
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // The header check box copies its own state to every row that is currently in the
            // grid.
            this.GradeDevolucao.Items.OfType<ClasseSource>().ToList().ForEach(x => x.Checado = (sender as CheckBox).IsChecked.Value);
        }

        /// <summary>
        /// Abre o windows de pesquisa pelo filtro passado
        /// </summary>
        private void BtnPesquisaFiltro_Click(object sender, RoutedEventArgs e)
        {
            Devolucao_ViewModel contexto = (this.DataContext as Devolucao_ViewModel);

            // Each search window returns its choice in Tag, and a null Tag means it was closed
            // without choosing, which leaves the current filter as it was.
            if (sender == this.TxtCliente || sender == this.BtnCliente)
            {
                var window = new PessoaListagem_Window();
                // The client search is limited to people of type client and also lists inactive
                // ones.
                window._TipoDePessoaBusca = PessoaListagem_Window.TipoDePessoaBusca.Cliente;
                window.SomenteAtivos = false;
                window.ShowDialog();
                if (window.Tag != null)
                {
                    contexto.ClienteFiltro = (Pessoa)window.Tag;
                    this.TxtCliente.Text = $"{contexto.ClienteFiltro.Id} - {contexto.ClienteFiltro.NomeFantasia}";
                }
            }
            else if (sender == this.TxtGrupoPessoa || sender == this.BtnGrupoPessoa)
            {
                var window = new GrupoPessoaListagem_Window();
                window.ShowDialog();
                if (window.Tag != null)
                {
                    contexto.GrupoPessoaFiltro = (GrupoPessoa)window.Tag;
                }
            }
            else if (sender == this.TxtProduto || sender == this.BtnProduto)
            {
                var window = new ProdutoListagem_Window();
                window.ShowDialog();
                if (window.Tag != null)
                {
                    contexto.ProdutoFiltro = (Produto)window.Tag;
                    this.TxtProduto.Text = $"{contexto.ProdutoFiltro.Id} - {contexto.ProdutoFiltro.Nome}";
                }
            }
        }

        /// <summary>
        /// Chamado qunado troca o item da grid de devolucao
        /// </summary>
        private void DataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Devolucao_ViewModel contexto = (this.DataContext as Devolucao_ViewModel);
            // The selection is cleared first so an empty grid selection leaves the view model with
            // no devolucao.
            contexto.DevolucaoSelecionada = null;
            if (this.GradeDevolucao.SelectedItem != null)
            {
                contexto.DevolucaoSelecionada = (Devolucao)(this.GradeDevolucao.SelectedItem as ClasseSource).Content;
                // Items are loaded only when the devolucao has none yet, with a grid-level load,
                // so returning to a row already visited does not hit the database again.
                if (contexto.DevolucaoSelecionada.Itens.Any() == false)
                {
                    using (var c = new Core.Dal.Conexao())
                    {
                        contexto.DevolucaoSelecionada.Itens = new Core.Dal.DevolucaoItemDal(c).Listar(contexto.DevolucaoSelecionada, null, null, null, null, null, null, null, CargaBusca.Grade);
                    }
                }
            }
            // The items grid is refreshed so it shows the Itens list that may have just been set
            // on the selected devolucao.
            this.GradeItens.Items.Refresh();
        }

        /// <summary>
        /// Chamado qunado clica com o mouse duas vezes no item da grade
        /// </summary>
        private void DataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Double-click acts as Selecionar only while that button is visible and enabled, which
            // is dialog mode.
            if (this.BtnSelecionar.IsEnabled == true && this.BtnSelecionar.IsVisible == true)
            {
                this.BtnSelecionar_Click(sender, e);
            }
        }

        /// <summary>
        /// Chamado para imprimir
        /// </summary>
        private async void BtnImprimir_Click(object sender, RoutedEventArgs e)
        {
            Devolucao_ViewModel contexto = this.DataContext as Devolucao_ViewModel;
            // A click while a search or another print is running is ignored.
            if (contexto.IsBusy)
                return;
            if (contexto.DevolucaoSelecionada == null)
            {
                LorlarenMessageBox.LorlarenBox.Show("Nenhum registro selecionado para impressão", "Comando não executado", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }
            //Pergunta o que deseja fazer
            var acao = FuncoesDesktop.GetAcaoRelatorio();
            if (acao == AcaoRelatorio.Nenhuma)
                return;
            //Carrega a classe inteira
            try
            {
                // The full record is loaded on a pool thread so the window stays responsive, and
                // the finally block clears IsBusy whether or not the load failed.
                await Task.Run(() =>
                {
                    contexto.IsBusy = true;
                    contexto.TextoAguardar = "Aguarde, carregando...";
                    using (var c = new Core.Dal.Conexao())
                    {
                        // The grid holds a partly loaded devolucao, so it is replaced by a
                        // complete load by company and id before the report is built from it.
                        contexto.DevolucaoSelecionada = new Core.Dal.DevolucaoDal(c).Carregar(contexto.DevolucaoSelecionada.IdEmpresa, contexto.DevolucaoSelecionada.Id, CargaBusca.Completa);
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
                contexto.IsBusy = false;
            }
            //Carregou, vai continuar
            using (var rel = new DevolucaoRpt())
            {
                //Tratamento dependendo da opcao escolhida
                if (acao == AcaoRelatorio.ExportarPdf)
                    rel.PathExportar = FuncoesDesktop.SalvarArquivo("PDF");
                else if (acao == AcaoRelatorio.EnviarEmail)
                    rel.PathExportar = FuncoesDesktop.GetNovoPathPdfEmail($"Devolucao_{contexto.DevolucaoSelecionada.Id}");
                // For PDF export an empty path means the save dialog was cancelled, so nothing is
                // printed; the using block still disposes the report.
                if (acao == AcaoRelatorio.ExportarPdf && Funcoes.IsNull(rel.PathExportar)) return;

                //Atribuir acao ao relatorio
                rel.Acao = acao;
                //Dispara a impressao
                rel.Imprimir(contexto.DevolucaoSelecionada);

                // Viewing opens a preview tab on the prepared report file.
                if (rel.Acao == AcaoRelatorio.Visualizar)
                {
                    PantherTabs.Instancia.AbrirAba(typeof(VisualizadorRelatorio_Window), "Devolução - Impressão", rel.PathPrepared);
                }
                else if (acao == AcaoRelatorio.EnviarEmail)
                {
                    // The e-mail tab gets the client's address and the exported PDF as its
                    // attachment. N0 formats the id with the culture's thousands separator and no
                    // decimals, so 1234 becomes 1,234 under an English culture.
                    var att = new Email_Window.AtributosEnvioEmail()
                    {
                        Destinatario = contexto.DevolucaoSelecionada.Cliente.Email,
                        Assunto = "[" + Sessao.Current.Acesso.Empresa.NomeFantasia + "] Devolução N. " + contexto.DevolucaoSelecionada.Id.ToString("N0"),
                        Anexos = new List<string>() { rel.PathExportar },
                    };
                    PantherTabs.Instancia.AbrirAba(typeof(Email_Window), "Enviar Email - Devolução N. " + contexto.DevolucaoSelecionada.Id.ToString("N0"), att);
                }
            }
        }

        /// <summary>
        /// Chamado para relacionar
        /// </summary>
        private void BtnSelecionar_Click(object sender, RoutedEventArgs e)
        {
            // In multi-select mode the result is the list of checked rows, and at least one must
            // be checked before the window closes.
            if (this.SelecionarVarias)
            {
                var checados = this.GradeDevolucao.Items.OfType<ClasseSource>().Where(x => x.Checado);
                if (checados.Any() == false)
                {
                    LorlarenMessageBox.LorlarenBox.Show("Selecione ao menos um registro para continuar", "Nenhum registro selecionada", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }
                this.Tag = ClasseSource.GetContent<Devolucao>(checados.ToList());
            }
            else
            {
                Devolucao rRegistroSelecionada = (this.DataContext as Devolucao_ViewModel).DevolucaoSelecionada;
                // In single mode a missing selection or an id of 0 counts as no selection, and the
                // window stays open.
                if (rRegistroSelecionada == null || rRegistroSelecionada.Id == 0)
                {
                    LorlarenMessageBox.LorlarenBox.Show("Selecione um registro para continuar", "Nenhum registro selecionada", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }
                this.Tag = rRegistroSelecionada;
            }
            // The caller reads Tag after ShowDialog returns; a null Tag, as set by BtnSair_Click,
            // means nothing was chosen.
            this.Close();
        }

        /// <summary>
        /// Chamado qunado clica no botão cancelar
        /// </summary>
        private void BtnSair_Click(object sender, RoutedEventArgs e)
        {
            // Clearing Tag tells the caller that the dialog was cancelled.
            this.Tag = null;
            this.Close();
        }
    }
}
