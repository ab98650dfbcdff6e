/*
 * Collects the filters for a commercial sales report and runs its print and Excel export through
 * RelatorioComercialVenda_ViewModel. OnInitialized makes that view model the DataContext and hooks
 * its before and after command events. Before the print command, the user picks an action, and the
 * path and action go back to the view model. Afterwards the window shows a failure, opens a
 * preview tab, or opens an email tab with the report attached. Key and button handlers fill
 * filters from modal listing windows or clear them, and the sales type choice shows or hides the
 * quote status combo.
 */
using Lorlaren.Core.Model;
using Lorlaren.Reports.ReportClass;
using Lorlaren.Reports.ViewModel;
using Lorlaren.UI.Desktop.Shared;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using LorlarenMessageBox;

namespace Lorlaren.UI.Desktop.Window
{
    /// <summary>
    /// Lógica interna para RelatorioComercialVenda_Window.xaml
    /// </summary>
    public partial class RelatorioComercialVenda_Window : MahApps.Metro.Controls.MetroWindow, IPantherWindow
    {
        #region Interface ILorlarenWindow
        /// <summary>
        /// Every other handler reads the view model from DataContext, so this must run before any
        /// of them. Each call builds a new view model and hooks both events on it.
        /// </summary>
        public void OnInitialized(object sender, RoutedEventArgs e)
        {
            this.DataContext = new RelatorioComercialVenda_ViewModel();
            (this.DataContext as RelatorioComercialVenda_ViewModel).AntesExecutarComando += RelatorioComercialVenda_Window_AntesExecutarComando;
            (this.DataContext as RelatorioComercialVenda_ViewModel).DepoisExecutarComando += RelatorioComercialVenda_Window_DepoisExecutarComando;
        }

        /// <summary>
        /// Left empty on purpose. The window adds no keyboard handling of its own here.
        /// </summary>
        public void PantherPreviewKeyDown(object sender, KeyEventArgs e)
        {
        }

        /// <summary>
        /// Left empty. Closing a tab needs no cleanup in this window.
        /// </summary>
        public void AoFecharUmaAba(object sender, EventArgs e)
        {
        }

        #endregion

        #region Initialized
        /// <summary>
        /// Only loads the XAML. DataContext stays unset until OnInitialized runs.
        /// </summary>
        public RelatorioComercialVenda_Window()
        {
            InitializeComponent();
        }
        #endregion

        #region Chamadas da janela main
        /// <summary>
        /// Settable from outside the window. The code here never reads either property.
        /// </summary>
        public string AbaUuid { get; set; }
        public System.Collections.Generic.List<string> AbasAguardando { get; set; }
        #endregion

        #region Events
        /// <summary>
        /// Reacts only to the print command, so other commands pass through untouched. The sender
        /// is cast to the base Relatorio_ViewModel, so any view model raising this event must
        /// derive from it.
        /// </summary>
        private void RelatorioComercialVenda_Window_AntesExecutarComando(object sender, EventArgs e)
        {
            var contexto = (Relatorio_ViewModel)sender;
            if (contexto.ComandoExecutado == contexto.ImprimirCommand)
            {
                // Invoke blocks until the delegate finishes on the UI thread. The save dialog can
                // therefore open, and Tag is set, before this handler returns to the view model.
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                {
                    AcaoRelatorio acao = FuncoesDesktop.GetAcaoRelatorio();


                    // For a PDF export, a null or empty path means the save dialog was dismissed.
                    // The action then becomes Cancelar. Other actions, such as Visualizar, leave
                    // PathExportar as it was.
                    if (acao == AcaoRelatorio.ExportarPdf)
                    {
                        contexto.PathExportar = FuncoesDesktop.SalvarArquivo("PDF");
                        if (string.IsNullOrEmpty(contexto.PathExportar)) acao = AcaoRelatorio.Cancelar;
                    }
                    else if (acao == AcaoRelatorio.EnviarEmail)
                    {
                        // The email path comes from the report title. No dialog is shown, so this
                        // action cannot turn into Cancelar here.
                        contexto.PathExportar = FuncoesDesktop.GetNovoPathPdfEmail($"Relatório - {contexto.RelatorioSelecionado.Titulo}");
                    }

                    // The chosen action goes back to the view model through Tag, including
                    // Cancelar.
                    contexto.Tag = acao;
                }));
            }
        }

        /// <summary>
        /// A failure of any command shows RespostaComando and stops. Only a successful print goes
        /// on to pick a follow-up from TheReport.Acao, and actions other than Visualizar and
        /// EnviarEmail lead to nothing here.
        /// </summary>
        private void RelatorioComercialVenda_Window_DepoisExecutarComando(object sender, EventArgs e)
        {
            var contexto = (Relatorio_ViewModel)sender;

            if (!contexto.Sucesso)
            {
                LorlarenBox.Show(contexto.RespostaComando, "Processo não executado", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            if (contexto.ComandoExecutado == contexto.ImprimirCommand)
            {
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                {
                    if (contexto.TheReport.Acao == AcaoRelatorio.Visualizar)
                    {
                        // The viewer tab gets the prepared report path as its parameter, and the
                        // handler returns so the email branch is skipped.
                        PantherTabs.Instancia.AbrirAba(typeof(VisualizadorRelatorio_Window), $"Relatório - {contexto.RelatorioSelecionado.Titulo}", contexto.TheReport.PathPrepared);
                        return;
                    }

                    if (contexto.TheReport.Acao == AcaoRelatorio.EnviarEmail)
                    {
                        Email_Window.AtributosEnvioEmail parametros = new Email_Window.AtributosEnvioEmail();

                        // With trade name "Loja" and title "Vendas", the subject is "[Loja]
                        // Vendas".
                        parametros.Assunto = $"[{Business.Sessao.Current.Acesso.Empresa.NomeFantasia}] {contexto.RelatorioSelecionado.Titulo}";
                        // The single attachment is the report's export path.
                        parametros.Anexos = new System.Collections.Generic.List<string>() { contexto.TheReport.PathExportar };

                        PantherTabs.Instancia.AbrirAba(typeof(Email_Window), $"Enviar Email - {contexto.RelatorioSelecionado.Titulo}", parametros);
                    }
                }));
            }
        }
        #endregion

        #region Usabilidade
        /// <summary>
        /// F3 passes the same sender to Button_Click, so pressing it in a lookup text box opens
        /// that box's listing window. Delete clears the filter bound to the sender, stopping at the
        /// first match. Combo filters reset to default and lookup filters to null. Any other key
        /// does nothing.
        /// </summary>
        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {

            var context = (RelatorioComercialVenda_ViewModel)this.DataContext;

            if (e.Key == Key.F3)
            {
                Button_Click(sender, e);
                return;
            }
            else if (e.Key == Key.Delete)
            {
                if (sender == CmbEmpresa) { context.FiltroEmpresa = default; return; }
                if (sender == CmbStatusVenda) { context.FiltroStatusVenda = default; return; }
                if (sender == CmbTipoVenda) { context.FiltroTipoVenda = default; return; }
                if (sender == TxtFormaCobranca) { context.FiltroFormaCobranca = null; return; }
                if (sender == TxtCondicaoPagamento) { context.FiltroCondicaoPagamento = null; return; }
                if (sender == TxtComssionado) { context.FiltroComissionado = null; return; }
                if (sender == TxtCliente) { context.FiltroCliente = null; return; }
                if (sender == TxtGrupoCliente) { context.FiltroGrupoCliente = null; return; }
                if (sender == TxtFornecedor) { context.FiltroFornecedor = null; return; }
                if (sender == TxtGrupoFornecedor) { context.FiltroGrupoFornecedor = null; return; }
                if (sender == TxtMarca) { context.FiltroMarca = null; return; }
                if (sender == TxtDepartamento) { context.FiltroDepartamento = null; return; }
                if (sender == TxtProduto) { context.FiltroProduto = null; return; }
                if (sender == CmbStatusProduto) { context.FiltroStatusProduto = default; return; }
                if (sender == CmbTipoProduto) { context.FiltroStatusProduto = default; return; }
                if (sender == CmbSubGrupo) { context.FiltroSubGrupoProduto = null; return; }
                if (sender == TxtProdutoGrupo) { context.FiltroGrupoProduto = null; return; }
                if (sender == CmbStatusDevolucao) { context.FiltroStatusDevolucao = default; return; }
                if (sender == CmbStatusOrcamento) { context.FiltroStatusOrcamento = default; return; }
                if (sender == CmbTipoOrdenacao) { context.FiltroTipoOrdenacao = default; return; }
                if (sender == TxtIndicacao) { context.FiltroIndicacao = null; return; }
            }
        }
        /// <summary>
        /// Each filter is matched by either its text box or its button, which opens a modal listing
        /// window. ShowDialog blocks until that window closes. A null Tag means nothing was picked,
        /// so the current filter is kept. Otherwise the Tag is cast to the filter's entity type. A
        /// sender that matches nothing does nothing.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            RelatorioComercialVenda_ViewModel context = (RelatorioComercialVenda_ViewModel)this.DataContext;

            if (sender == this.TxtFormaCobranca || sender == this.BtnFormaCobranca)
            {
                var janela = new FormaCobrancaListagem_Window();
                janela.ShowDialog();
                if (janela.Tag != null)
                    context.FiltroFormaCobranca = (FormaCobranca)janela.Tag;

                return;
            }
            if (sender == this.TxtCondicaoPagamento || sender == this.BtnCondicaoPagamento)
            {
                var janela = new CondicaoPagamentoListagem_Window();
                janela.ShowDialog();
                if (janela.Tag != null)
                    context.FiltroCondicaoPagamento = (CondicaoPagamento)janela.Tag;

                return;
            }
            if (sender == TxtComssionado || sender == this.BtnComssionado)
            {
                var janela = new PessoaListagem_Window();
                // The same person listing window serves commissioned, client and supplier filters.
                // Only this search mode sets which kind of person it lists.
                janela._TipoDePessoaBusca = PessoaListagem_Window.TipoDePessoaBusca.VendedorOuRepresentante;
                janela.ShowDialog();
                if (janela.Tag != null)
                    context.FiltroComissionado = (Pessoa)janela.Tag;

                return;
            }
            if (sender == this.TxtCliente || sender == this.BtnCliente)
            {
                var janela = new PessoaListagem_Window();
                // Limits the listing to clients, so FiltroCliente receives a client.
                janela._TipoDePessoaBusca = PessoaListagem_Window.TipoDePessoaBusca.Cliente;
                janela.ShowDialog();

                if (janela.Tag != null)
                    context.FiltroCliente = (Pessoa)janela.Tag;

                return;
            }
            if (sender == TxtGrupoCliente || sender == BtnGrupCliente)
            {
                var janela = new GrupoPessoaListagem_Window();
                janela.ShowDialog();
                if (janela.Tag != null)
                    context.FiltroGrupoCliente = (GrupoPessoa)janela.Tag;

                return;
            }
            if (sender == TxtFornecedor || sender == this.BtnFornecedor)
            {
                var janela = new PessoaListagem_Window();
                // Limits the listing to suppliers, so FiltroFornecedor receives a supplier.
                janela._TipoDePessoaBusca = PessoaListagem_Window.TipoDePessoaBusca.Fornecedor;
                janela.ShowDialog();

                if (janela.Tag != null)
                    context.FiltroFornecedor = (Pessoa)janela.Tag;

                return;
            }
            if (sender == this.TxtGrupoFornecedor || sender == this.BtnGrupoFornecedor)
            {
                var janela = new GrupoPessoaListagem_Window();
                janela.ShowDialog();
                if (janela.Tag != null)
                    context.FiltroGrupoFornecedor = (GrupoPessoa)janela.Tag;

                return;
            }
            if (sender == TxtMarca || sender == BtnMarca)
            {
                var janela = new MarcaListagem_Window();
                janela.ShowDialog();
                if (janela.Tag != null)
                    context.FiltroMarca = (Marca)janela.Tag;

                return;
            }
            if (sender == TxtDepartamento || sender == this.BtnDepartamento)
            {
                var janela = new DepartamentoListagem_Window();
                janela.ShowDialog();
                if (janela.Tag != null)
                    context.FiltroDepartamento = (Departamento)janela.Tag;

                return;
            }
            if (sender == TxtProduto || sender == this.BtnProduto)
            {
                var janela = new ProdutoListagem_Window();
                janela.ShowDialog();
                if (janela.Tag != null)
                    context.FiltroProduto = (Produto)janela.Tag;

                return;
            }
            if (sender == this.TxtProdutoGrupo || sender == this.BtnProdutoGrupo)
            {
                var janela = new GrupoProdutoListagem_Window();
                janela.ShowDialog();
                if (janela.Tag != null)
                    context.FiltroGrupoProduto = (GrupoProduto)janela.Tag;

                return;
            }

            if (sender == this.TxtIndicacao || sender == this.BtnIndicacao)
            {
                var janela = new IndicacaoListagem_Window();
                janela.ShowDialog();
                if (janela.Tag != null)
                    context.FiltroIndicacao = (Indicacao)janela.Tag;

                return;
            }
        }

        /// <summary>
        /// Asks for an .xlsx path first. A null or empty path means the dialog was dismissed, and
        /// the export command never runs. Otherwise the path becomes the command parameter.
        /// </summary>
        private void BtnImprimirExcel_Click(object sender, RoutedEventArgs e)
        {
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
            {
                var pathExportar = FuncoesDesktop.SalvarArquivo("xlsx");
                if (pathExportar == string.Empty || pathExportar == null)
                {
                    return;
                }

                (this.DataContext as RelatorioComercialVenda_ViewModel).ExportarExcelCommand.Execute(pathExportar);
            }));
        }

        /// <summary>
        /// The cast with "as" and the null check keep this handler from failing while DataContext
        /// does not hold the view model.
        /// </summary>
        private void CmbTipoVenda_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var contexto = this.DataContext as RelatorioComercialVenda_ViewModel;

            if (contexto != null)
            {
                // A null sales type leaves the combo's visibility as it was. Only Orcamento shows
                // it.
                if (contexto.FiltroTipoVenda != null)
                {
                    if (contexto.FiltroTipoVenda == TipoVenda.Orcamento)
                    {
                        this.CmbStatusOrcamento.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        this.CmbStatusOrcamento.Visibility = Visibility.Collapsed;
                        // Hiding the combo also clears the quote status filter, so a hidden combo
                        // cannot keep filtering. For example, switching from Orcamento to another
                        // type drops any chosen quote status.
                        contexto.FiltroStatusOrcamento = null;
                    }
                }

                // The surrounding panel always copies the combo's visibility, so both appear and
                // disappear together.
                this.stkStatusOrcamento.Visibility = this.CmbStatusOrcamento.Visibility;
            }
        }


        #endregion
    }
}
