/*
 * Code-behind for a stock count listing window. It builds the count view model on initialization
 * and answers its before and after command events. Before cancel or process, it loads the grid
 * items into the view model's Tag and asks for confirmation. After a command, it warns on failure,
 * fills the grid after a search, and searches again after save, cancel or process. Buttons open
 * lookup dialogs for the filters and the count's product, and print the divergences report. Keys
 * open lookups, clear filters or toggle grid rows.
 */
using MahApps.Metro.Controls;
using Lorlaren.Reports.ReportClass;
using Lorlaren.UI.Desktop.Shared;
using Lorlaren.UI.ViewModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using OpenAC.Net.Core.Extensions;
using Lorlaren.Business;
using System.IO;

namespace Lorlaren.UI.Desktop.Window
{
    /// <summary>
    /// Lógica interna para EstoqueCotagemListagem_Window.xaml
    /// </summary>
    public partial class EstoqueCotagemListagem_Window : MetroWindow, IPantherWindow
    {
        #region "Construtores"
        /// <summary>
        /// Construtor principal
        /// </summary>
        public EstoqueCotagemListagem_Window()
        {
            InitializeComponent();
        }
        #endregion

        #region "Métodos de ciclos de vida"
        /// <summary>
        /// Executa as operações de inicialização da janela
        /// </summary>
        /// <param name="sender">Janela que chamou o evento</param>
        /// <param name="e">Argumentos extras</param>
        public void OnInitialized(object sender, RoutedEventArgs e)
        {
            // Both handlers are attached before the view model becomes the DataContext, so any
            // command run through bindings already reaches them; each handler casts its sender
            // back to this view model type.
            EstoqueContagem_ViewModel viewModel = new EstoqueContagem_ViewModel();
            viewModel.AntesExecutarComando += AntesExecutarComando;
            viewModel.DepoisExecutarComando += DepoisExecutarComando;

            DataContext = viewModel;
        }

        /// <summary>
        /// Método executado ao fechar um aba
        /// </summary>
        /// <param name="sender">Janela que chamou o evento</param>
        /// <param name="e">Argumentos extras</param>
        public void AoFecharUmaAba(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Captura a tecla pressionada de hotkey
        /// </summary>
        /// <param name="sender">Janela que chamou o evento</param>
        /// <param name="e">Argumentos extras</param>
        public void PantherPreviewKeyDown(object sender, KeyEventArgs e)
        {
        }
        #endregion

        #region "Propriedades"
        /// <summary>
        /// Captura o id da aba de um controle filho
        /// </summary>
        public string AbaUuid { get; set; }

        /// <summary>
        /// Obtém as abas que estão no grupo aguardando para ser retiradas da tela
        /// </summary>
        public List<string> AbasAguardando { get; set; }
        #endregion

        #region "Eventos e métodos dos controles"
        /// <summary>
        /// Evento do comando enviado pela ViewModel
        /// </summary>
        /// <param name="sender">Janela que chamou o evento</param>
        /// <param name="e">Argumentos extras</param>
        private void AntesExecutarComando(object sender, EventArgs e)
        {
            EstoqueContagem_ViewModel contexto = (EstoqueContagem_ViewModel)sender;

            // Commands are told apart by reference: ComandoExecutado is compared with the view
            // model's own command instances, and any other command passes through here untouched.
            if(contexto.ComandoExecutado == contexto.CancelarCommand)
            {
                // Dispatcher.Invoke is synchronous, so Tag holds the grid content taken by
                // ClasseSource.GetContent before the question is shown and before this handler
                // returns.
                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new System.Action(() => {
                    contexto.Tag = ClasseSource.GetContent<Core.Model.EstoqueContagem>(GradeResultado.ItemsSource, true);               
                }));

                // ComandoCancelado becomes true only on a No answer; DepoisExecutarComando then
                // returns at its first check, so no warning or refresh follows a declined cancel.
                contexto.ComandoCancelado = LorlarenMessageBox.LorlarenBox.Show("Deseja cancelar as contagens selecionadas?", "Cancelar contagens", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No;
            }                      
            else if(contexto.ComandoExecutado == contexto.ProcessarCommand)
            {
                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new System.Action(() => {
                    contexto.Tag = ClasseSource.GetContent<Core.Model.EstoqueContagem>(GradeResultado.ItemsSource, true);
                }));

                contexto.ComandoCancelado = LorlarenMessageBox.LorlarenBox.Show("Deseja processar as contagens selecionadas?", "Processar contagens", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No;
            }
        }

        /// <summary>
        /// Evento do comando enviado pela ViewModel
        /// </summary>
        /// <param name="sender">Janela que chamou o evento</param>
        /// <param name="e">Argumentos extras</param>
        private void DepoisExecutarComando(object sender, EventArgs e)
        {
            EstoqueContagem_ViewModel contexto = (EstoqueContagem_ViewModel)sender;

            // A cancelled command also carries no meaningful Sucesso, so this check has to come
            // before the failure warning.
            if (contexto.ComandoCancelado)
                return;

            // On failure the view model's RespostaComando is shown as is and none of the refresh
            // branches below run.
            if (!contexto.Sucesso)
            {
                LorlarenMessageBox.LorlarenBox.Show(contexto.RespostaComando, "Processo não executado", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            if(contexto.ComandoExecutado == contexto.PesquisarCommand)
            {
                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new System.Action(() => {
                    // The grid is rebuilt from Contagens through ClasseSource.GetSource rather
                    // than bound to the list directly, so the items the other handlers read are
                    // wrappers with a Checado flag.
                    GradeResultado.ItemsSource = ClasseSource.GetSource(contexto.Contagens);
                }));
            }
            else if (contexto.ComandoExecutado == contexto.SalvarCommand)
            {
                // A new count is started, as the view model's constructor does, and the search runs
                // again to show the saved one.
                contexto.ContagemSelecionada = new Core.Model.EstoqueContagem();
                contexto.PesquisarCommand.Execute(null);
            }
            else if (new object[] { contexto.CancelarCommand, contexto.ProcessarCommand }.Contains(contexto.ComandoExecutado))
            {
                // After cancelling or processing, the search runs again, and its own after event
                // lands in the search branch above and reloads the grid.
                contexto.PesquisarCommand.Execute(null);
            }
        }

        /// <summary>
        /// Método do clique dos botões
        /// </summary>
        /// <param name="sender">Controles</param>
        /// <param name="e">Argumentos extras</param>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            EstoqueContagem_ViewModel viewModel = (EstoqueContagem_ViewModel)DataContext;

            // The text box and its button open the same lookup; the text box arrives here as
            // sender when F3 is pressed in it.
            if (new object[] { TxtDeposito, BtnDeposito }.Contains(sender))
            {
                var window = new DepositoListagem_Window();
                window.ShowDialog();

                // A null Tag on the closed dialog leaves the current filter unchanged.
                if (window.Tag != null)
                    viewModel.FiltroDeposito = (Core.Model.Deposito)window.Tag;                
            }
            else if (new object[] { TxtProduto, BtnProduto }.Contains(sender))
            {
                var window = new ProdutoListagem_Window();
                window.ShowDialog();

                if (window.Tag != null)
                    viewModel.FiltroProduto = (Core.Model.Produto)window.Tag;             
            }
            else if (sender == BtnContagemProduto)
            {
                // Same product lookup as the filter, but the result goes to the count being edited
                // instead of the search filter.
                var window = new ProdutoListagem_Window();
                window.ShowDialog();

                if (window.Tag != null)
                    viewModel.ContagemSelecionada.Produto = (Core.Model.Produto)window.Tag;
            }
            else if(sender == BtnImprimirDivergencias)
            {
                // Printing stops when the view model is busy or the search returned no counts; the
                // report itself is fed from Divergencias.
                if (viewModel.IsBusy || viewModel.Contagens.Count.Equals(0))
                    return;

                var acao = FuncoesDesktop.GetAcaoRelatorio();
                // Cancelar ends the click before any report object is created.
                if (acao.Equals(AcaoRelatorio.Cancelar))
                    return;

                using (EstoqueContagemRpt relatorio = new EstoqueContagemRpt())
                {
                    #region "Pré-preenche o caminho para exportar"
                    if (acao == AcaoRelatorio.ExportarPdf)
                    {
                        relatorio.PathExportar = FuncoesDesktop.SalvarArquivo("PDF");

                        // When no export path comes back, the report is disposed without being
                        // generated.
                        if (relatorio.PathExportar.IsNull())
                            return;
                    }
                    else if(acao == AcaoRelatorio.EnviarEmail)
                    {
                        // A new GUID as file name gives each e-mail attachment its own file in the
                        // session's temp folder.
                        relatorio.PathExportar = Path.Combine(Sessao.Current.Temp, string.Format("{0}.pdf", Guid.NewGuid()));
                    }
                    #endregion

                    #region "Processa o relatório"
                    // Acao has to be set before DivergenciasNaContagem, which builds the report
                    // for that action.
                    relatorio.Acao = acao;
                    relatorio.DivergenciasNaContagem(viewModel.Divergencias);
                    #endregion

                    #region "Pós processamento"
                    if(acao == AcaoRelatorio.Visualizar)
                    {
                        // Only the prepared file path is handed to the viewer tab, so the report
                        // object can be disposed when the using block ends.
                        PantherTabs.Instancia.AbrirAba(typeof(VisualizadorRelatorio_Window), "Contagem de Estoque - Impressão de Divergências", relatorio.PathPrepared);
                    }
                    else if(acao == AcaoRelatorio.EnviarEmail)
                    {
                        var email = new Email_Window.AtributosEnvioEmail();
                        // The recipient is left empty for the user to fill in the e-mail tab; the
                        // subject uses the company's trade name from the session.
                        email.Destinatario = string.Empty;
                        email.Assunto = $"[{Sessao.Current.Acesso.Empresa.NomeFantasia}] Divergências na Contagem de Estoque";
                        email.Anexos = new List<string> { relatorio.PathExportar };

                        PantherTabs.Instancia.AbrirAba(typeof(Email_Window), "Enviar Email - Divergências na Contagem de Estoque", email);
                    }
                    #endregion
                }
            }
        }

        /// <summary>
        /// Método da tecla pressionada do texto
        /// </summary>
        /// <param name="sender">Controles</param>
        /// <param name="e">Argumentos extras</param>
        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            EstoqueContagem_ViewModel viewModel = (EstoqueContagem_ViewModel)DataContext;

            if (e.Key.Equals(Key.F3))
            {
                // F3 reuses the click logic with the text box as sender; for any sender
                // Button_Click does not list, including the grid, nothing happens.
                Button_Click(sender, e);
            }
            else if (e.Key.Equals(Key.Delete))
            {
                // Delete clears only the two filters; on other controls it does nothing, and it
                // never reaches the grid branch below.
                if (sender == TxtDeposito)
                {
                    viewModel.FiltroDeposito = null;
                }
                else if (sender == TxtProduto)
                {
                    viewModel.FiltroProduto = null;
                }
            }
            else if(sender == GradeResultado)
            {
                // Space toggles the selected row's Checado only when that row is a ClasseSource
                // wrapper, as produced by the search branch.
                if(e.Key == Key.Space && GradeResultado.SelectedItem != null && GradeResultado.SelectedItem is ClasseSource)
                {
                    ((ClasseSource)GradeResultado.SelectedItem).Checado = !((ClasseSource)GradeResultado.SelectedItem).Checado;
                }
            }
        }

        /// <summary>
        /// Método do checked do datagrid
        /// </summary>
        /// <param name="sender">Controles</param>
        /// <param name="e">Argumentos extras</param>
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            (GradeResultado.ItemsSource as List<ClasseSource>)?.ForEach(f => {
                // The header box copies its own state to every row; when ItemsSource is not a List
                // of ClasseSource, the null-conditional call skips the loop.
                f.Checado = (sender as System.Windows.Controls.CheckBox).IsChecked.Value;
            });
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {

        }
        #endregion
    }
}
