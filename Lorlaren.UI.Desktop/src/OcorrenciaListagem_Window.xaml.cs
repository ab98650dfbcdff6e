/*
 * Lists occurrence records through an Ocorrencia_ViewModel and drives its commands from the view
 * model's before and after events. Before a command runs, the window asks the user to confirm,
 * checks that a row is selected, or collects a stock deposit. After the command runs, it reports
 * failures and refreshes the grid. Before a search the selected id is saved, and after the search
 * the grid is rebound and that row is selected again. Edit and new tabs opened from here are
 * tracked by uuid, and closing one of them reruns the search. OnInitialized must run first, since
 * the other handlers cast DataContext without checking it.
 */
using MahApps.Metro.Controls;
using MaterialDesignThemes.Wpf;
using Lorlaren.Business;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Reports.ReportClass;
using Lorlaren.UI.Desktop.Shared;
using Lorlaren.UI.ViewModel;
using LorlarenMessageBox;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace Lorlaren.UI.Desktop.Window
{
    /// <summary>
    /// Lógica interna para OcorrenciaListagem_Window.xaml
    /// </summary>
    public partial class OcorrenciaListagem_Window : MetroWindow, IPantherWindow
    {
        #region --- Propriedades

        /// <summary>
        /// Id of the row that was selected when a search started, or -1 when there was none.
        /// DepoisExecutarComando reads it to select the same row again, e.g. 42 stays selected if
        /// id 42 is still in the results.
        /// </summary>
        private long _OcorrenciaId = -1;

        /// <summary>
        /// Identifier of this window's own tab; BtnSelecionar closes the tab by this value once it
        /// has handed over the checked rows.
        /// </summary>
        public string AbaUuid { get; set; }
        /// <summary>
        /// Uuids of the edit and new tabs opened from this list; AoFecharUmaAba reruns the search
        /// when one of them closes, then drops its uuid.
        /// </summary>
        public List<string> AbasAguardando { get; set; }

        #endregion

        #region --- Construtores

        public OcorrenciaListagem_Window()
        {
            InitializeComponent();
        }

        #endregion

        #region --- Metodos

        /// <summary>
        /// Builds the view model, wires its command events and subscribes to tab closing, so the
        /// other handlers can rely on DataContext and AbasAguardando.
        /// </summary>
        public void OnInitialized(object sender, RoutedEventArgs e)
        {
            this.PanelMaisFiltros.Visibility = Visibility.Collapsed;
            this.DataContext = new Ocorrencia_ViewModel();
            (base.DataContext as Ocorrencia_ViewModel).AntesExecutarComando += AntesExecutarComando;
            (base.DataContext as Ocorrencia_ViewModel).DepoisExecutarComando += DepoisExecutarComando;
            AbasAguardando = new List<string>();
            PantherTabs.Instancia.AoFecharUmaAba += AoFecharUmaAba;

            // When the tab was opened with a Pessoa in PantherTabs.LastTag, the list starts
            // filtered to that supplier, with open status and pending purchase.
            if (PantherTabs.Instancia.LastTag is Pessoa)
            {
                (base.DataContext as Ocorrencia_ViewModel).FiltroFornecedor = PantherTabs.Instancia.LastTag as Pessoa;
                (base.DataContext as Ocorrencia_ViewModel).FiltroStatus = OcorrenciaStatus.Aberto;
                (base.DataContext as Ocorrencia_ViewModel).FiltroCompraPendente = true;
                this.ToogleBotoes.IsChecked = false;
            }

            // The menu items are given the same view model instance so their commands and bindings
            // act on the window's state.
            this.MenuAlterar.DataContext = this.DataContext;
            this.MenuCancelar.DataContext = this.DataContext;
            this.MenuDesvincularCompras.DataContext = this.DataContext;
            this.MenuDesatender.DataContext = this.DataContext;
            this.MenuOcorrenciaDaOcorrencia.DataContext = this.DataContext;

            // Para a página cadastro identificar se é uma nova instancia da lista aberta em nova aba
            this.Tag = null;
        }

        /// <summary>
        /// F5 runs Atender only when PermiteAtender is true, and F7 runs Entregar only when
        /// PermiteEntregar is true; any other key is left unhandled and passes on to other
        /// handlers.
        /// </summary>
        public void PantherPreviewKeyDown(object sender, KeyEventArgs e)
        {
            Ocorrencia_ViewModel contexto = this.DataContext as Ocorrencia_ViewModel;
            e.Handled = true;

            if (e.Key == Key.F5 /*Atender*/ && contexto.PermiteAtender) contexto.AtenderCommand.Execute(null);
            else if (e.Key == Key.F7 /*Fechar e entregar*/ && contexto.PermiteEntregar) contexto.EntregarCommand.Execute(null);
            else e.Handled = false;
        }

        /// <summary>
        /// Compares the Texto of the closed tab with the stored uuids; tabs not opened from this
        /// list are ignored.
        /// </summary>
        public void AoFecharUmaAba(object sender, EventArgs e)
        {
            string Texto = (e as PantherEventArgs).Texto;
            if (AbasAguardando.Contains(Texto))
            {
                (base.DataContext as Ocorrencia_ViewModel).PesquisarCommand.Execute(null);
                AbasAguardando.Remove(Texto);
            }
        }

        /// <summary>
        /// Runs before every view model command; setting ComandoCancelado to true vetoes the
        /// command, and later steps here and DepoisExecutarComando read that flag.
        /// </summary>
        private void AntesExecutarComando(object sender, EventArgs e)
        {
            Ocorrencia_ViewModel contexto = (Ocorrencia_ViewModel)sender;

            // Verificar se existe uma ocorrência selecionada
            if (new ICommand[] { contexto.ExcluirCommand, contexto.CancelarCommand, contexto.AtenderCommand, contexto.EntregarCommand }.Contains(contexto.ComandoExecutado))
            {
                if (contexto.OcorrenciaSelecionada == null || contexto.OcorrenciaSelecionada.Id == 0)
                {
                    LorlarenBox.Show("Selecione um registro para continuar", "Nenhuma registro selecionado", MessageBoxButton.OK, MessageBoxImage.Warning);
                    contexto.ComandoCancelado = true;
                }
            }

            // A command already vetoed gets no confirmation dialog.
            if (contexto.ComandoCancelado) return;

            // Verificar se já tem um registro selecionado antes de executar a pesquisa
            if (contexto.ComandoExecutado == contexto.PesquisarCommand)
            {
                // Saves the selected id (null or 0 give -1) and clears the selection, so
                // DepoisExecutarComando can choose the row again from the new results.
                _OcorrenciaId = -1;
                if (contexto.OcorrenciaSelecionada?.Id > 0)
                {
                    _OcorrenciaId = contexto.OcorrenciaSelecionada.Id;
                }

                contexto.OcorrenciaSelecionada = null;
                return;
            }

            // Perguntar quando necessário
            if (new ICommand[] { contexto.ExcluirCommand }.Contains(contexto.ComandoExecutado))
            {
                // Any answer other than Yes, including closing the box, cancels the delete.
                contexto.ComandoCancelado = LorlarenBox.Show("Você realmente deseja excluir esta ocorrência?", "Excluir", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes;
            }
            else if (new ICommand[] { contexto.DesatenderCommand }.Contains(contexto.ComandoExecutado))
            {
                contexto.ComandoCancelado = LorlarenBox.Show("Você realmente deseja desfazer o atendimento desta ocorrência?", "Desatender", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes;
            }
            else if (new ICommand[] { contexto.AtenderCommand }.Contains(contexto.ComandoExecutado))
            {
                // Invoke is synchronous, so the dialog closes and ComandoCancelado is set before
                // this handler returns and the command runs.
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, (Action)(() =>
                {
                    EstoqueProdutoListagem_Window EstoqueListagemDeposito = new EstoqueProdutoListagem_Window();
                    // The dialog title is the product id and name, joined by " - ".
                    EstoqueListagemDeposito.Title = string.Format("{0} - {1}", contexto.OcorrenciaSelecionada.Produto.Id, contexto.OcorrenciaSelecionada.Produto.Nome);

                    // A fresh connection loads the full product for the stock dialog and is
                    // disposed right after.
                    using (Conexao cx = new Conexao())
                    {
                        EstoqueListagemDeposito.Produto = new ProdutoDal(cx).Carregar(contexto.OcorrenciaSelecionada.Produto.Id, CargaBusca.Completa);
                    }

                    EstoqueListagemDeposito.Quantidade = contexto.OcorrenciaSelecionada.Quantidade;
                    EstoqueListagemDeposito.ShowDialog();

                    // Leaving the stock dialog without choosing a deposit cancels Atender;
                    // otherwise the chosen deposit and lot are written onto the selected
                    // occurrence for the command to use.
                    contexto.ComandoCancelado = EstoqueListagemDeposito.Deposito == null;

                    if (!contexto.ComandoCancelado)
                    {
                        contexto.OcorrenciaSelecionada.Deposito = EstoqueListagemDeposito.Deposito;
                        contexto.OcorrenciaSelecionada.Lote = EstoqueListagemDeposito.Lote;
                    }
                }));
            }
            else if (new ICommand[] { contexto.EntregarCommand }.Contains(contexto.ComandoExecutado))
            {
                contexto.ComandoCancelado = LorlarenBox.Show("Você realmente deseja entregar esta ocorrência?", "Entregar", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes;
            }
            else if (new ICommand[] { contexto.CancelarCommand }.Contains(contexto.ComandoExecutado))
            {
                contexto.ComandoCancelado = LorlarenBox.Show("Você realmente deseja cancelar esta ocorrência?", "Cancelar", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes;
            }
            else if (new ICommand[] { contexto.DesvincularComprasCommand }.Contains(contexto.ComandoExecutado))
            {
                contexto.ComandoCancelado = LorlarenBox.Show("Você realmente deseja desvincular TODAS as compras desta ocorrência?", "Desvincular compras", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes;
            }
        }

        /// <summary>
        /// Runs after every command that was not cancelled; it reports failures and decides how the
        /// grid is refreshed.
        /// </summary>
        private void DepoisExecutarComando(object sender, EventArgs e)
        {
            Ocorrencia_ViewModel contexto = (Ocorrencia_ViewModel)sender;
            if (contexto.ComandoCancelado == true) return;

            // On failure the view model's RespostaComando is shown. For Atender a new search runs
            // first, so the grid shows the row's current state.
            if (contexto.Sucesso == false)
            {
                // Repesquisar ao ter erro ao atender uma ocorrência, caso a ocorrência não tenha ido para outro usuário
                if (new ICommand[] { contexto.AtenderCommand }.Contains(contexto.ComandoExecutado))
                {
                    contexto.PesquisarCommand.Execute(null);
                }

                LorlarenBox.Show(contexto.RespostaComando, "Ação não executada", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            if (contexto.ComandoExecutado == contexto.PesquisarCommand)
            {
                // Carregar os valores
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, (Action)(() =>
                {
                    // Rebinds the grid to ClasseSource wrappers, which carry the Checado flag used
                    // by selection and printing.
                    GradeResultado.ItemsSource = ClasseSource.GetSource(contexto.Ocorrencias);
                }));


                // Selecionar o primeiro item ou selecionar o item que estava selecionado antes da pesquisa
                if (_OcorrenciaId != -1)
                {
                    contexto.OcorrenciaSelecionada = contexto.Ocorrencias.Find(p => p.Id == _OcorrenciaId);
                }
                else if (contexto.Ocorrencias.Any())
                {
                    contexto.OcorrenciaSelecionada = contexto.Ocorrencias.First();
                }

                if (contexto.OcorrenciaSelecionada?.Id > 0)
                {

                    // The row's position in Ocorrencias is applied to the grid; changing
                    // SelectedIndex raises SelectionChanged, which sets OcorrenciaSelecionada from
                    // the grid item again.
                    var index = contexto.Ocorrencias.IndexOf(contexto.OcorrenciaSelecionada);
                    Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, (Action)(() =>
                    {
                        GradeResultado.SelectedIndex = index;
                    }));

                }
            }
            else if (new ICommand[] { contexto.ExcluirCommand, contexto.AtenderCommand, contexto.DesatenderCommand, contexto.CancelarCommand, contexto.EntregarCommand, contexto.DesvincularComprasCommand }.Contains(contexto.ComandoExecutado))
            {
                // Commands that change an occurrence are followed by a new search, which passes
                // through both handlers again and keeps the row selected by id.
                contexto.PesquisarCommand.Execute(null);
            }
            else if (new ICommand[] { contexto.OcorrenciaDaOcorrenciaCommand }.Contains(contexto.ComandoExecutado))
            {
                // Opens a cadastro tab with the view model's Tag as payload; this tab is not added
                // to AbasAguardando, so closing it does not refresh the list.
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, (Action)(() =>
                {
                    PantherTabs.Instancia.AbrirAba(typeof(OcorrenciaCadastro_Window), null, contexto.Tag, true);
                }));
            }
        }

        #endregion

        #region --- Eventos

        /// <summary>
        /// One handler for buttons, text boxes and menu items, chosen by sender; TextBox_KeyDown
        /// also calls it on F3 with the text box as sender.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Ocorrencia_ViewModel contexto = this.DataContext as Ocorrencia_ViewModel;

            if (sender == this.BtnMaisFiltros)
            {
                // Toggles on current visibility: a hidden panel is shown and the label switches to
                // "Menos Filtros", and the reverse.
                bool Maismenos = !this.PanelMaisFiltros.IsVisible;
                this.PanelMaisFiltros.Visibility = Maismenos ? Visibility.Visible : Visibility.Collapsed;
                this.ImageMaisMenosFiltros.Kind = Maismenos ? PackIconKind.Minus : PackIconKind.Plus;
                this.TextMaisMenosFiltros.Text = Maismenos ? "Menos Filtros" : "Mais Filtros";
            }
            else if (sender == this.TxtPessoa || sender == this.BtnPessoa)
            {
                // The picker returns its choice in Tag; a null Tag, from closing without a choice,
                // leaves the current customer filter unchanged.
                PessoaListagem_Window Window = new PessoaListagem_Window();
                Window._TipoDePessoaBusca = PessoaListagem_Window.TipoDePessoaBusca.Cliente;
                Window.ShowDialog();
                if (Window.Tag != null)
                {
                    contexto.FiltroPessoa = (Pessoa)Window.Tag;
                }
            }
            else if (sender == this.TxtFornecedor || sender == this.BtnFornecedor)
            {
                // Same picker in supplier mode; the chosen Pessoa becomes the supplier filter.
                PessoaListagem_Window Window = new PessoaListagem_Window();
                Window._TipoDePessoaBusca = PessoaListagem_Window.TipoDePessoaBusca.Fornecedor;
                Window.ShowDialog();
                if (Window.Tag != null)
                {
                    contexto.FiltroFornecedor = (Pessoa)Window.Tag;
                }
            }
            else if (sender == this.TxtProduto || sender == this.BtnProduto)
            {
                ProdutoListagem_Window Window = new ProdutoListagem_Window();
                Window.ShowDialog();
                if (Window.Tag != null)
                {
                    contexto.FiltroProduto = (Produto)Window.Tag;
                }
            }
            else if (sender == this.MenuAlterar)
            {
                // Without a saved selected row nothing opens; otherwise the edit tab's uuid is
                // stored so closing that tab reruns the search.
                if (contexto.OcorrenciaSelecionada == null || contexto.OcorrenciaSelecionada.Id == 0) return;
                string Uuid = PantherTabs.Instancia.AbrirAba(typeof(OcorrenciaCadastro_Window), null, contexto.OcorrenciaSelecionada, true);
                AbasAguardando.Add(Uuid);
            }
            else if (sender == this.BtnSelecionar)
            {
                // Pega somente as linhas que estão selecionadas
                List<Ocorrencia> Ocorrencias = ClasseSource.GetContent<Ocorrencia>((GradeResultado.ItemsSource as List<ClasseSource> ?? new List<ClasseSource>()).Where(x => x.Checado == true));
                if (!Ocorrencias.Any()) return;

                // The checked occurrences go back to the caller through PantherTabs.LastTag, and
                // this tab then closes itself.
                PantherTabs.Instancia.LastTag = Ocorrencias;
                PantherTabs.Instancia.FecharAba(this.AbaUuid);
            }
            else if (sender == this.BtnImprimir)
            {
                FuncoesDesktop.ExecuteSafe(() =>
                {
                    // Config. Relatório
                    var Acao = FuncoesDesktop.GetAcaoRelatorio();
                    // Nenhuma means no report action was chosen, so nothing is printed.
                    if (Acao == AcaoRelatorio.Nenhuma)
                    {
                        return;
                    }

                    using (OcorrenciaRpt Report = new OcorrenciaRpt())
                    {
                        if (Acao == AcaoRelatorio.ExportarPdf) Report.PathExportar = FuncoesDesktop.SalvarArquivo("PDF");
                        else if (Acao == AcaoRelatorio.EnviarEmail) Report.PathExportar = FuncoesDesktop.GetNovoPathPdfEmail("Ocorrências");
                        // A PDF export whose save dialog returned no path stops here; the email
                        // path is generated and is not checked.
                        if (Acao == AcaoRelatorio.ExportarPdf && string.IsNullOrEmpty(Report.PathExportar)) return;

                        // Parametros
                        var objImprimir = FuncoesDesktop.GetItemsOrdenados<Ocorrencia>(GradeResultado.Items, true);

                        // Config. uma lista de classes para exportar
                        using (Conexao cx = new Conexao())
                        {
                            // Before printing, every listed occurrence gets its person's
                            // addresses, plus its full sale when it has a sale item with Id > 0,
                            // all through one connection.
                            foreach (Ocorrencia item in objImprimir)
                            {
                                item.Pessoa.Enderecos = new PessoaEnderecoDal(cx).Listar(item.Pessoa);

                                // Carrega dados para exportar
                                if (item.VendaItem?.Id > 0) item.VendaItem.Venda = new VendaDal(cx).Carregar(item.VendaItem.Venda.IdEmpresa, item.VendaItem.Venda.Id, CargaBusca.Completa);
                            }
                        }

                        // Pronto para imprimir
                        Report.Acao = Acao;
                        Report.Imprimir(objImprimir);

                        // Visualizar opens the prepared file in a viewer tab. EnviarEmail opens an
                        // email tab with the exported PDF attached, addressed to the selected
                        // occurrence's person, although the report covers every listed row.
                        if (Report.Acao == AcaoRelatorio.Visualizar)
                        {
                            PantherTabs.Instancia.AbrirAba(typeof(VisualizadorRelatorio_Window), "Ocorrência(s) - Impressão", Report.PathPrepared, null);
                        }
                        else if (Acao == AcaoRelatorio.EnviarEmail)
                        {
                            Email_Window.AtributosEnvioEmail item = new Email_Window.AtributosEnvioEmail();
                            item.Destinatario = contexto.OcorrenciaSelecionada.Pessoa.Email;
                            item.Assunto = $"[{Sessao.Current.Acesso.Empresa.NomeFantasia}] Ocorrência(s)";
                            item.Anexos = new List<string> { Report.PathExportar };
                            PantherTabs.Instancia.AbrirAba(typeof(Email_Window), "Enviar Email - Ocorrência(s)", item, null);
                        }
                    }
                });
            }
            else if (sender == this.BtnNovaOcorrencia)
            {
                // A new-occurrence tab is tracked like an edit tab, so saving and closing it
                // refreshes the list.
                string Uuid = PantherTabs.Instancia.AbrirAba(typeof(OcorrenciaCadastro_Window), null, null, true);
                AbasAguardando.Add(Uuid);
            }
        }

        /// <summary>
        /// F3 reuses Button_Click with the same sender, so only the text boxes it recognises open a
        /// picker. Delete clears the filter bound to the control that has focus. Space flips the
        /// Checado flag of the grid's current row.
        /// </summary>
        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            Ocorrencia_ViewModel contexto = this.DataContext as Ocorrencia_ViewModel;

            if (e.Key == Key.F3)
            {
                Button_Click(sender, e);
                return;
            }

            if (e.Key == Key.Delete)
            {
                if (sender == TxtPessoa) contexto.FiltroPessoa = null;
                else if (sender == CmbStatus) contexto.FiltroStatus = null;
                else if (sender == CmbEmpresa) contexto.FiltroEmpresa = null;
                else if (sender == TxtProduto) contexto.FiltroProduto = null;
                else if (sender == CmbCompraPendente) contexto.FiltroCompraPendente = null;
                else if (sender == TxtFornecedor) contexto.FiltroFornecedor = null;
            }
            else if (e.Key == Key.Space)
            {
                if (sender == GradeResultado && GradeResultado.SelectedItem != null)
                {
                    (GradeResultado.SelectedItem as ClasseSource).Checado = !(GradeResultado.SelectedItem as ClasseSource).Checado;
                }
            }
        }

        private void GradeResultado_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A double-click opens the details panel and does nothing when the panel is already
            // open.
            if (this.PanelDetalhes.IsOpen) return;
            this.PanelDetalhes.IsOpen = true;
        }

        /// <summary>
        /// Maps the grid's ClasseSource item back to its Ocorrencia; it is cleared first, so an
        /// empty selection leaves OcorrenciaSelecionada null.
        /// </summary>
        private void GradeResultado_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Ocorrencia_ViewModel contexto = this.DataContext as Ocorrencia_ViewModel;
            contexto.OcorrenciaSelecionada = null;
            if (GradeResultado.SelectedItem != null)
            {
                contexto.OcorrenciaSelecionada = (Ocorrencia)(GradeResultado.SelectedItem as ClasseSource).Content;
            }
        }

        /// <summary>
        /// Copies the sender checkbox's IsChecked value to the Checado flag of every row in the
        /// grid.
        /// </summary>
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            (GradeResultado.ItemsSource as List<ClasseSource>)?.ForEach(f => f.Checado = (sender as CheckBox).IsChecked.Value);
        }

        /// <summary>
        /// Opens the button's own context menu on a normal click instead of waiting for a
        /// right-click.
        /// </summary>
        private void BtnOutrasOperacaoes_Click(object sender, RoutedEventArgs e)
        {
            this.BtnOutrasOperacaoes.ContextMenu.IsOpen = true;
        }
        #endregion



    }
}
