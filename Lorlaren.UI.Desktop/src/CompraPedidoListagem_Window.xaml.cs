/*
 * Lists purchase orders (CompraPedido) for searching, printing and picking. OnInitialized creates
 * a CompraPedido_ViewModel and hooks its before and after command events. Around a search,
 * AntesExecutarComando saves the selected pedido's id in PedidoId, and DepoisExecutarComando
 * rebinds GradePedido to ClasseSource rows and reselects that pedido. Without AbaUuid the window
 * acts as a picker that closes with its result in Tag: one CompraPedido, or a list when
 * SelecionarVarios is set. In a tab it prints a pedido or opens it for editing. Filters are filled
 * through other listing windows and cleared with Delete.
 */
using MahApps.Metro.Controls;
using MaterialDesignThemes.Wpf;
using Lorlaren.Business;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Reports.ReportClass;
using Lorlaren.Tools;
using Lorlaren.UI.Desktop.Shared;
using Lorlaren.UI.ViewModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;

namespace Lorlaren.UI.Desktop.Window
{
    public partial class CompraPedidoListagem_Window : MetroWindow, IPantherWindow
    {
        /// <summary>
        /// Id of the pedido selected when a search starts, so the same pedido can be selected again
        /// in the new results. It stays null if nothing was selected.
        /// </summary>
        private long? PedidoId;

        public CompraPedidoListagem_Window()
        {
            InitializeComponent();
        }

        /// <summary>
        /// When true, the ChbSelecao check box is shown and BtnSelecionar returns every Checado row
        /// instead of the single PedidoSelecionado. OnInitialized reads it once, so it must be set
        /// before that handler runs to affect the check box.
        /// </summary>
        public bool SelecionarVarios { get; set; }

        public void OnInitialized(object sender, RoutedEventArgs e)
        {
            // When Funcoes.IsNull(AbaUuid) holds, the window is not hosted in a tab, so Selecionar
            // and Sair are shown. In a tab, Imprimir and Carregar take their place.
            this.BtnSelecionar.Visibility = Funcoes.IsNull(this.AbaUuid) ? Visibility.Visible : Visibility.Collapsed;
            this.BtnSair.Visibility = Funcoes.IsNull(this.AbaUuid) ? Visibility.Visible : Visibility.Collapsed;
            this.BtnImprimir.Visibility = !Funcoes.IsNull(this.AbaUuid) ? Visibility.Visible : Visibility.Collapsed;
            this.BtnCarrregar.Visibility = !Funcoes.IsNull(this.AbaUuid) ? Visibility.Visible : Visibility.Collapsed;
            this.PanelMaisFiltros1.Visibility = Visibility.Collapsed;
            this.PanelMaisFiltros2.Visibility = Visibility.Collapsed;
            this.ChbSelecao.Visibility = this.SelecionarVarios ? Visibility.Visible : Visibility.Collapsed;
            // Every other handler casts DataContext back to this view model. The two subscriptions
            // are what make a search refresh the grid and a failed command show its message.
            this.DataContext = new CompraPedido_ViewModel();
            (this.DataContext as CompraPedido_ViewModel).AntesExecutarComando += this.AntesExecutarComando;
            (this.DataContext as CompraPedido_ViewModel).DepoisExecutarComando += this.DepoisExecutarComando;
            
        }

        /// <summary>
        /// F6 and F2 call the click handlers only while their button is shown: Selecionar in the
        /// picker, Carregar in a tab.
        /// </summary>
        public void PantherPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F6)
            {
                if (this.BtnSelecionar.IsVisible)
                    this.BtnSelecionar_Click(sender, e);
                return;
            }
            if (e.Key == Key.F2)
            {
                if (this.BtnCarrregar.IsVisible)
                    this.BtnCarrregar_Click(sender, e);
                return;
            }
            // Escape runs BtnSair_Click in either mode, clearing Tag and closing the window.
            if (e.Key == Key.Escape)
                this.BtnSair_Click(sender, e);
        }

        public void AoFecharUmaAba(object sender, EventArgs e)
        { }

        /// <summary>
        /// Set when the window is opened inside a tab; whether it is set decides which buttons
        /// OnInitialized shows.
        /// </summary>
        public string AbaUuid { get; set; }

        public List<string> AbasAguardando { get; set; }

        private void AntesExecutarComando(object sender, EventArgs e)
        {
            CompraPedido_ViewModel viewModel = (CompraPedido_ViewModel)sender;

            // Only a search is handled. The current selection's id is kept and the selection is
            // cleared, because the grid is about to get a new item list.
            if (viewModel.ComandoExecutado == viewModel.PesquisarCommand)
            {
                this.PedidoId = viewModel.PedidoSelecionado?.Id;
                viewModel.PedidoSelecionado = null;
            }
        }

        private void DepoisExecutarComando(object sender, EventArgs e)
        {
            CompraPedido_ViewModel viewModel = sender as CompraPedido_ViewModel;

            // A cancelled command shows nothing. A failed one shows RespostaComando and leaves the
            // grid as it was.
            if (viewModel.ComandoCancelado)
                return;

            if (!viewModel.Sucesso)
            {
                LorlarenMessageBox.LorlarenBox.Show(viewModel.RespostaComando, "Processo não executado", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            if (viewModel.ComandoExecutado == viewModel.PesquisarCommand)
            {
                // Dispatcher.Invoke blocks until the delegate has run, so IsBusy goes back to
                // false only after the grid has been rebound. BtnImprimir checks that flag.
                viewModel.IsBusy = true;
                int idx = 0;

                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background,
                    new Action(() =>
                    {
                        // Each pedido is wrapped in a ClasseSource row. The selection handlers
                        // read the pedido back from Content, and multi-select reads Checado.
                        this.GradePedido.ItemsSource = ClasseSource.GetSource<CompraPedido>(viewModel.Pedidos, false);

                        if (viewModel.Pedidos.Any())
                            idx = 0;

                        // Reselects the saved pedido by position. If PedidoId is 42 and that
                        // pedido is the fourth result, idx becomes 3. If it is not among the
                        // results, FindIndex gives -1 and no row is selected. Without a saved id,
                        // idx stays 0 and the first row is selected.
                        if (this.PedidoId.HasValue && PedidoId > 0)
                            idx = viewModel.Pedidos.FindIndex(v => v.Id == PedidoId.Value);
                        this.GradePedido.SelectedIndex = idx;
                    }));

                viewModel.IsBusy = false;
            }
        }

        /// <summary>
        /// Key handler shared by the filter controls and the grid. F3 reuses Button_Click, which
        /// picks the lookup dialog by comparing the sender, so F3 opens a dialog only from the
        /// supplier, group, sale, client and product text boxes. Space on the grid flips Checado on
        /// the selected row, and that flag is what BtnSelecionar collects in multi-select mode.
        /// </summary>
        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            CompraPedido_ViewModel viewModel = (CompraPedido_ViewModel)this.DataContext;

            // Delete clears the filter of the focused control together with its text, so a picked
            // record can be removed without a dialog. For CmbStatus only the view model value is
            // reset.
            if (e.Key == Key.Delete)
            {
                if (sender == this.CmbStatus)
                {
                    viewModel.FiltroStatus = null;
                }
                else if (sender == this.TxtFornecedor)
                {
                    viewModel.FiltroFornecedor = null;
                    this.TxtFornecedor.Text = string.Empty;
                }
                else if (sender == this.TxtGrupoFornecedor)
                {
                    viewModel.FiltroGrupoFornecedor = null;
                    this.TxtGrupoFornecedor.Text = string.Empty;
                }
                else if (sender == this.TxtCliente)
                {
                    viewModel.FiltroCliente = null;
                    this.TxtCliente.Text = string.Empty;
                }
                else if (sender == this.TxtVenda)
                {
                    viewModel.FiltroVenda = null;
                    this.TxtVenda.Text = string.Empty;
                }
                else if (sender == this.TxtProduto)
                {
                    viewModel.FiltroProduto = null;
                    this.TxtProduto.Text = string.Empty;
                }
                else if (sender == this.CmbEmpresa)
                {
                    viewModel.FiltroEmpresa = null;
                    this.CmbEmpresa.SelectedItem = null;
                }
            }
            else if (e.Key == Key.F3)
                this.Button_Click(sender, e);
            else if ((sender == this.GradePedido) & (e.Key == Key.Space) && this.GradePedido.SelectedItem != null && this.GradePedido.SelectedItem is ClasseSource)
            {
               ((ClasseSource)this.GradePedido.SelectedItem).Checado = !((ClasseSource)this.GradePedido.SelectedItem).Checado;
                this.CheckBox_Checked(sender, e);
            }
        }

        /// <summary>
        /// Opens the lookup window that matches the sender (a text box or its search button) with
        /// ShowDialog. When that window leaves a record in Tag, the record becomes the filter; if
        /// Tag is null, the previous filter stays.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            CompraPedido_ViewModel viewModel = (CompraPedido_ViewModel)this.DataContext;

            if (sender == this.TxtFornecedor || sender == this.BtnPesquisarFornecedor)
            {
                PessoaListagem_Window pessoaListagem = new PessoaListagem_Window { _TipoDePessoaBusca = PessoaListagem_Window.TipoDePessoaBusca.Fornecedor };
                pessoaListagem.ShowDialog();

                if (pessoaListagem.Tag != null)
                {
                    viewModel.FiltroFornecedor = (Pessoa)pessoaListagem.Tag;
                    return;
                }
            }
            else if (sender == this.TxtGrupoFornecedor || sender == this.BtnPesquisarGrupoFornecedor)
            {
                GrupoPessoaListagem_Window grupoListagem = new GrupoPessoaListagem_Window();
                grupoListagem.ShowDialog();

                if (grupoListagem.Tag != null)
                {
                    viewModel.FiltroGrupoFornecedor = (GrupoPessoa)grupoListagem.Tag;
                    return;
                }
            }
            else if (sender == this.TxtVenda || sender == this.BtnVenda)
            {
                VendaListagem_Window vendaListagem = new VendaListagem_Window();
                vendaListagem.ShowDialog();

                if (vendaListagem.Tag != null)
                {
                    viewModel.FiltroVenda = (Venda)vendaListagem.Tag;
                    return;
                }
            }
            else if (sender == this.TxtCliente || sender == this.BtnCliente)
            {
                PessoaListagem_Window pessoaListagem = new PessoaListagem_Window { _TipoDePessoaBusca = PessoaListagem_Window.TipoDePessoaBusca.Cliente };
                pessoaListagem.ShowDialog();

                if (pessoaListagem.Tag != null)
                {
                    viewModel.FiltroCliente = (Pessoa)pessoaListagem.Tag;
                    return;
                }
            }
            else if (sender == this.TxtProduto || sender == this.BtnProduto)
            {
                ProdutoListagem_Window produtoListagem = new ProdutoListagem_Window();
                produtoListagem.ShowDialog();

                if (produtoListagem.Tag != null)
                {
                    viewModel.FiltroProduto = (Produto)produtoListagem.Tag;
                }
            }
        }

        private void BtnMaisFiltro_Click(object sender, RoutedEventArgs e)
        {
            // Both extra filter panels follow the first panel's current visibility, so one click
            // shows both and the next hides both, with the icon and label switched to match.
            bool visible = !this.PanelMaisFiltros1.IsVisible;

            this.PanelMaisFiltros1.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
            this.PanelMaisFiltros2.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
            this.ImgMaisFiltro.Kind = visible ? PackIconKind.Minus : PackIconKind.Plus;
            this.LblMaisFiltro.Text = visible ? "Menos Filtros" : "Mais Filtros";
        }

        private void DataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            CompraPedido_ViewModel viewModel = (CompraPedido_ViewModel)this.DataContext;
            
            // The selected pedido and its items are updated only while the item panel is open.
            // Otherwise, selecting a row leaves PedidoSelecionado as it was.
            if (this.PanelItens.IsOpen)
            {
                viewModel.PedidoSelecionado               = null;

                if (this.GradePedido.SelectedItem != null)
                {
                    viewModel.PedidoSelecionado = (CompraPedido)((ClasseSource)this.GradePedido.SelectedItem).Content;

                    // Items are fetched with a simple load and stored on the pedido, so selecting
                    // the same row again reuses them. A pedido whose list is still empty is
                    // queried again.
                    if (!viewModel.PedidoSelecionado.Itens.Any())
                    {
                        using (Conexao conn = new Conexao())
                        {
                            viewModel.PedidoSelecionado.Itens = new CompraPedidoItemDal(conn).Listar(viewModel.PedidoSelecionado, null, null, null, null, null, null, null, null, CargaBusca.Simples);
                        }
                    }
                }

                // Makes the grid re-read its rows after the selected pedido and its items have
                // changed.
                this.GradePedido.Items.Refresh();
            }
        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // The check box sits in each row, so it marks only its own row.
            if (sender is CheckBox chb && chb.DataContext is ClasseSource item)
                item.Checado = chb.IsChecked == true;
        }

        private void BtnSelecionar_Click(object sender, RoutedEventArgs e)
        {

            if (this.SelecionarVarios)
            {
                // Only rows whose Checado is set are returned. If the grid source is not a
                // List<ClasseSource>, the selection counts as empty and the warning is shown.
                var checadoonly = ((this.GradePedido.ItemsSource as List<ClasseSource>) ?? new List<ClasseSource>()).Where(x => x.Checado);

                if (!checadoonly.Any())
                {
                    LorlarenMessageBox.LorlarenBox.Show("Selecione ao menos um registro para continuar", "Nenhum registro selecionada", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }

                // Tag hands the chosen pedidos to whoever opened the window, the same way the
                // lookup windows in Button_Click hand back their records.
                this.Tag = ClasseSource.GetContent<CompraPedido>(checadoonly.ToList());
            }
            else
            {
                CompraPedido viewModel = (this.DataContext as CompraPedido_ViewModel).PedidoSelecionado;

                // An Id of 0 counts as no selection, the same as null.
                if (viewModel == null || viewModel.Id == 0)
                {
                    LorlarenMessageBox.LorlarenBox.Show("Selecione um registro para continuar", "Nenhum registro selecionada", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }

                this.Tag = viewModel;
            }

            this.Close();
        }

        private void BtnImprimir_Click(object sender, RoutedEventArgs e)
        {
            CompraPedido_ViewModel viewmodel = this.DataContext as CompraPedido_ViewModel;

            // The click is ignored while a search is rebinding the grid.
            if (viewmodel.IsBusy)
                return;

            if (viewmodel.PedidoSelecionado == null)
            {
                LorlarenMessageBox.LorlarenBox.Show("Nenhuma pedido selecionado para impressão",
                    "Comando não executado", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            // Before the report action is chosen, the pedido is loaded again with full items, and
            // its supplier with addresses and phones, all on one connection. Grid rows may hold
            // only the simple item load. PedidoSelecionado is set to the loaded object.
            using (Conexao conn = new Conexao())
            {
                viewmodel.PedidoSelecionado = new CompraPedidoDal(conn).Carregar(viewmodel.PedidoSelecionado.IdEmpresa, viewmodel.PedidoSelecionado.Id);

                viewmodel.PedidoSelecionado.Itens = new CompraPedidoItemDal(conn).Listar(viewmodel.PedidoSelecionado, null, null, null, null, null, null, null, null, CargaBusca.Completa);

                viewmodel.PedidoSelecionado.Fornecedor = new PessoaDal(conn).Carregar(viewmodel.PedidoSelecionado.Fornecedor.Id);

                viewmodel.PedidoSelecionado.Fornecedor.Enderecos = new PessoaEnderecoDal(conn).Listar(viewmodel.PedidoSelecionado.Fornecedor);

                viewmodel.PedidoSelecionado.Fornecedor.Telefones = new PessoaTelefoneDal(conn).Listar(viewmodel.PedidoSelecionado.Fornecedor);
            }

            AcaoRelatorio? acao = FuncoesDesktop.GetAcaoRelatorio();

            // Choosing Nenhuma ends the command after the data has already been loaded.
            if (acao == AcaoRelatorio.Nenhuma)
                return;

            using (CompraPedidoRpt report = new CompraPedidoRpt())
            {
                // ExportarPdf asks the user for a path, and cancelling that dialog prints nothing.
                // EnviarEmail builds one for the e-mail attachment: with IdEmpresa 7 and Id 12345
                // under pt-BR formatting the name is "PedidoCompra_007-12.345".
                if (acao == AcaoRelatorio.ExportarPdf)
                {
                    report.PathExportar = FuncoesDesktop.SalvarArquivo("PDF");
                    if (Funcoes.IsNull(report.PathExportar))
                        return;
                }
                else if (acao == AcaoRelatorio.EnviarEmail)
                    report.PathExportar = FuncoesDesktop.GetNovoPathPdfEmail(string.Format("PedidoCompra_{0:D3}-{1:N0}", viewmodel.PedidoSelecionado.IdEmpresa, viewmodel.PedidoSelecionado.Id));

                // The action is set on the report before Imprimir runs. Actions other than
                // Visualizar and EnviarEmail end after that call, with no tab opened.
                report.Acao = (AcaoRelatorio)acao;
                report.Imprimir(viewmodel.PedidoSelecionado);

                // Imprimir opens a preview tab on the prepared report. EnviarEmail opens an e-mail
                // tab addressed to the supplier with the PDF attached.
                if (report.Acao == AcaoRelatorio.Visualizar)
                    PantherTabs.Instancia.AbrirAba(typeof(VisualizadorRelatorio_Window), "Pedido de Compra - Impressão", report.PathPrepared);
                else if (acao == AcaoRelatorio.EnviarEmail)
                {
                    // The subject joins the session company's NomeFantasia with the number in the
                    // attachment's format, for example "[NomeFantasia]  N. 007/12.345" under pt-BR
                    // formatting.
                    Email_Window.AtributosEnvioEmail emailClass = new Email_Window.AtributosEnvioEmail()
                    {
                        Destinatario = viewmodel.PedidoSelecionado.Fornecedor.Email,
                        Assunto = string.Format("[{0}]  N. {1:D3}/{2:N0}", Sessao.Current.Acesso.Empresa.NomeFantasia, viewmodel.PedidoSelecionado.IdEmpresa, viewmodel.PedidoSelecionado.Id),
                        Anexos = new List<string> { report.PathExportar }
                    };

                    PantherTabs.Instancia.AbrirAba(typeof(Email_Window), string.Format("Enviar Email - Pedido de Compra N. {0:D3}/{1:N0}", viewmodel.PedidoSelecionado.IdEmpresa, viewmodel.PedidoSelecionado.Id), emailClass);
                }
            }
        }

        private void BtnSair_Click(object sender, RoutedEventArgs e)
        {
            this.Tag = null;
            // A null Tag tells the opener that nothing was chosen.
            this.Close();
        }

        private void GradePedido_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Opening the panel first means later selection changes also load items through
            // DataGrid_SelectionChanged. The rest repeats that handler's load for the clicked row.
            this.PanelItens.IsOpen = true;

            CompraPedido_ViewModel viewModel = (CompraPedido_ViewModel)this.DataContext;

            viewModel.PedidoSelecionado = null;

            if (this.GradePedido.SelectedItem != null)
            {
                viewModel.PedidoSelecionado = (CompraPedido)((ClasseSource)this.GradePedido.SelectedItem).Content;

                if (!viewModel.PedidoSelecionado.Itens.Any())
                {
                    using (Conexao conn = new Conexao())
                    {
                        viewModel.PedidoSelecionado.Itens = new CompraPedidoItemDal(conn).Listar(viewModel.PedidoSelecionado, null, null, null, null, null, null, null, null, CargaBusca.Simples);
                    }
                }
            }

            this.GradePedido.Items.Refresh();
        }   

        private void BtnCarrregar_Click(object sender, RoutedEventArgs e)
        {
            var viewModel = this.DataContext as CompraPedido_ViewModel;

            // Nothing opens when no row is selected.
            if (this.GradePedido.SelectedItem == null)
                return;

            var viewPedido = (CompraPedido)((ClasseSource)this.GradePedido.SelectedItem).Content;

            viewModel.PedidoSelecionado = viewPedido;

            // The grid's pedido object is passed to the edit tab as it is, without being loaded
            // again from the database.
            PantherTabs.Instancia.AbrirAba(typeof(CompraPedidoCadastro_Window), null, viewModel.PedidoSelecionado);
        }
    }
}
