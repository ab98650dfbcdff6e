/*
 * Window code-behind that lets the user set report filters and run a print command held by
 * RelatorioComercialCompra_ViewModel. On initialization it creates that view model as DataContext
 * and subscribes to its before-command and after-command events, so the window takes part in each
 * command run. Before a print runs, it asks the user how the report is to be delivered and passes
 * the chosen action and target path back to the view model. After a successful print, it opens a
 * viewer tab or an email tab depending on the report's action. Filter fields are filled through
 * modal lookup windows whose Tag carries the selected entity, and are cleared with the Delete key.
 */
using Lorlaren.Core.Model;
using Lorlaren.Reports.ReportClass;
using Lorlaren.Reports.ViewModel;
using Lorlaren.Tools;
using Lorlaren.UI.Desktop.Shared;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace Lorlaren.UI.Desktop.Window
{
    /// <summary>
    /// Lógica interna para RelatorioComercialCompra_Window.xaml
    /// </summary>
    public partial class RelatorioComercialCompra_Window : MahApps.Metro.Controls.MetroWindow, IPantherWindow
    {
        public RelatorioComercialCompra_Window()
        {
            InitializeComponent();
        }

        #region INICIALIZACAO

        /// <summary>
        /// Evento de Inicialização da Janela
        /// </summary>
        public void OnInitialized(object sender, RoutedEventArgs e)
        {
            // A new view model is created here, so filter values from an earlier initialization
            // are not kept. The two subscriptions follow it so that the handlers are attached
            // before any command runs.
            DataContext = new RelatorioComercialCompra_ViewModel();
            (DataContext as RelatorioComercialCompra_ViewModel).AntesExecutarComando += AntesExecutarComando;
            (DataContext as RelatorioComercialCompra_ViewModel).DepoisExecutarComando += DepoisExecutarComando;
        }

        #region UI

        public void PantherPreviewKeyDown(object sender, KeyEventArgs e)
        {
        }

        public void AoFecharUmaAba(object sender, EventArgs e)
        {
        }

        #endregion

        #endregion

        #region COMPORTAMENTOS

        #region ABAS

        public string AbaUuid { get; set; }
        public List<string> AbasAguardando { get; set; }

        #endregion

        #endregion

        #region COMPORTAMENTO DOS BOTOES

        /// <summary>
        /// Metodo chamado antes da execução de um comando
        /// </summary>
        /// <param name="sender">ViewModel que está fazendo a chamada</param>
        /// <param name="e">Argumentos do evento</param>
        private void AntesExecutarComando(object sender, EventArgs e)
        {
            // The sender is cast to Relatorio_ViewModel, so the view model raising the event must
            // be of that type or the cast throws InvalidCastException.
            Relatorio_ViewModel contexto = (Relatorio_ViewModel)sender;

            // Only the print command triggers the delivery prompt; any other command passes
            // through untouched.
            if (contexto.ComandoExecutado == contexto.ImprimirCommand)
            {
                // Dispatcher.Invoke runs the delegate synchronously on the UI thread. The dialogs
                // below can therefore be shown, and Tag set, before the handler returns, even when
                // the event comes from another thread.
                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(delegate ()
                {
                    AcaoRelatorio acao = FuncoesDesktop.GetAcaoRelatorio();
                    if (acao == AcaoRelatorio.ExportarPdf)
                    {
                        contexto.PathExportar = FuncoesDesktop.SalvarArquivo("PDF");
                        // Example: the user picks ExportarPdf and then closes the save dialog.
                        // When Funcoes.IsNull reports the path as null, acao becomes Cancelar, and
                        // that, not ExportarPdf, is what gets stored.
                        if (Funcoes.IsNull(contexto.PathExportar)) acao = AcaoRelatorio.Cancelar;
                    }
                    else if (acao == AcaoRelatorio.EnviarEmail)
                    {
                        // For email no dialog is shown; the PDF path is built from the report
                        // title so the file can later be attached.
                        contexto.PathExportar = FuncoesDesktop.GetNovoPathPdfEmail("Relatório - " + contexto.RelatorioSelecionado.Titulo);
                    }
                    // The final action, possibly Cancelar, is handed to the view model through its
                    // Tag. For Visualizar no path is set here.
                    contexto.Tag = acao;
                }));
            }
        }

        /// <summary>
        /// Metodo chamado depois da execução de um comando
        /// </summary>
        /// <param name="sender">ViewModel que está fazendo a chamada</param>
        /// <param name="e">Argumentos do evento</param>
        private void DepoisExecutarComando(object sender, EventArgs e)
        {
            Relatorio_ViewModel contexto = (Relatorio_ViewModel)sender;

            // A failed command shows RespostaComando as a warning and returns, so no tab is opened
            // for an unsuccessful print.
            if (!contexto.Sucesso)
            {
                LorlarenMessageBox.LorlarenBox.Show(contexto.RespostaComando, "Processo não executado", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            if (contexto.ComandoExecutado == contexto.ImprimirCommand)
            {
                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(delegate ()
                {
                    // Here the action is read from TheReport rather than from Tag. ExportarPdf and
                    // Cancelar match neither branch, so nothing more happens for them.
                    if (contexto.TheReport.Acao == AcaoRelatorio.Visualizar)
                    {
                        // The viewer tab receives PathPrepared as its argument.
                        PantherTabs.Instancia.AbrirAba(typeof(VisualizadorRelatorio_Window), "Relatório - " + contexto.RelatorioSelecionado.Titulo, contexto.TheReport.PathPrepared);
                    }
                    else if (contexto.TheReport.Acao == AcaoRelatorio.EnviarEmail)
                    {
                        Email_Window.AtributosEnvioEmail novoEmail = new Email_Window.AtributosEnvioEmail();
                        // The subject takes the form "[NomeFantasia] Titulo": the session
                        // company's trade name in brackets, then the report title.
                        novoEmail.Assunto = $"[{Business.Sessao.Current.Acesso.Empresa.NomeFantasia}] {contexto.RelatorioSelecionado.Titulo}";
                        // The single attachment is TheReport.PathExportar.
                        novoEmail.Anexos = new List<string> { contexto.TheReport.PathExportar };
                        PantherTabs.Instancia.AbrirAba(typeof(Email_Window), "Enviar Email - " + contexto.RelatorioSelecionado.Titulo, novoEmail);
                    }

                }));
            }
        }

        #endregion

        #region COMPORTAMENTO DOS CAMPOS

        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            RelatorioComercialCompra_ViewModel contexto = (RelatorioComercialCompra_ViewModel)DataContext;

            // F3 reuses Button_Click with the same sender, so pressing F3 in a field opens the
            // same lookup as its button. Senders that Button_Click has no branch for, such as the
            // combo boxes, produce no action.
            if (e.Key == System.Windows.Input.Key.F3)
            {
                Button_Click(sender, e);
            }
            else if (e.Key == Key.Delete)
            {
                // Delete sets to null only the filter bound to the control that raised the event;
                // all other filters keep their values.
                if (sender == CmbEmpresa) contexto.FiltroEmpresa = null;
                else if (sender == TxtFornecedor) contexto.FiltroFornecedor = null;
                else if (sender == TxtGrupoFornecedor) contexto.FiltroGrupoFornecedor = null;
                else if (sender == TxtMarca) contexto.FiltroMarca = null;
                else if (sender == TxtDepartamento) contexto.FiltroDepartamento = null;
                else if (sender == TxtProduto) contexto.FiltroProduto = null;
                else if (sender == CmbSubGrupo) contexto.FiltroSubGrupoProduto = null;
                else if (sender == TxtProdutoGrupo) contexto.FiltroGrupoProduto = null;
                else if (sender == CmbModelo) contexto.FiltroModeloDfe = null;
                else if (sender == CmbStatusPedido) contexto.FiltroPedidoStatus = null;
                else if (sender == TxtEmitente) contexto.FiltroEmitente = null;
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            RelatorioComercialCompra_ViewModel contexto = (RelatorioComercialCompra_ViewModel)DataContext;

            // Each branch matches either the text box or its button, so both open the same lookup.
            if (sender == TxtFornecedor || sender == BtnFornecedor)
            {
                PessoaListagem_Window busca = new PessoaListagem_Window();
                busca._TipoDePessoaBusca = PessoaListagem_Window.TipoDePessoaBusca.Fornecedor;
                // ShowDialog blocks until the lookup closes. Its Tag holds the selected entity,
                // and null means nothing was chosen, so the current filter is left as it was.
                busca.ShowDialog();
                if (busca.Tag != null)
                {
                    // The cast assumes the lookup placed a Pessoa in Tag; any other type throws
                    // here.
                    contexto.FiltroFornecedor = (Pessoa)busca.Tag;
                }
            }
            else if (sender == TxtGrupoFornecedor || sender == BtnGrupoFornecedor)
            {
                GrupoPessoaListagem_Window busca = new GrupoPessoaListagem_Window();
                busca.ShowDialog();
                if (busca.Tag != null)
                {
                    contexto.FiltroGrupoFornecedor = (GrupoPessoa)busca.Tag;
                }
            }
            else if (sender == TxtMarca || sender == BtnMarca)
            {
                MarcaListagem_Window busca = new MarcaListagem_Window();
                busca.ShowDialog();
                if (busca.Tag != null)
                {
                    contexto.FiltroMarca = (Marca)busca.Tag;
                }
            }
            else if (sender == TxtDepartamento || sender == BtnDepartamento)
            {
                DepartamentoListagem_Window busca = new DepartamentoListagem_Window();
                busca.ShowDialog();
                if (busca.Tag != null)
                {
                    contexto.FiltroDepartamento = (Departamento)busca.Tag;
                }
            }
            else if (sender == TxtProduto || sender == BtnProduto)
            {
                ProdutoListagem_Window busca = new ProdutoListagem_Window();
                busca.ShowDialog();
                if (busca.Tag != null)
                {
                    contexto.FiltroProduto = (Produto)busca.Tag;
                }
            }
            else if (sender == TxtProdutoGrupo || sender == BtnProdutoGrupo)
            {
                GrupoProdutoListagem_Window busca = new GrupoProdutoListagem_Window();
                busca.ShowDialog();
                if (busca.Tag != null)
                {
                    contexto.FiltroGrupoProduto = (GrupoProduto)busca.Tag;
                }
            }
            else if (sender == TxtEmitente || sender == BtnEmitente)
            {
                PessoaListagem_Window busca = new PessoaListagem_Window();
                // The emitente filter reuses the person lookup with its search type set to
                // Transportadora, while the supplier branch sets Fornecedor.
                busca._TipoDePessoaBusca = PessoaListagem_Window.TipoDePessoaBusca.Transportadora;
                busca.ShowDialog();
                if (busca.Tag != null)
                {
                    contexto.FiltroEmitente = (Pessoa)busca.Tag;
                }
            }
        }

        #endregion

    }
}
