/*
 * Window code for an administrative report screen. It creates the report view model on
 * initialization and fills report filters from lookup dialogs or clears them with the Delete key.
 * It also hooks in before and after the view model runs a command. Before the print command runs,
 * AntesExecutarComando asks for the report action and output path and stores them on the view
 * model. After it runs, DepoisExecutarComando shows the failure message or, on success, opens a
 * viewer tab or an email tab with the exported file attached. Both hooks work only through the
 * view model passed as sender.
 */
using MahApps.Metro.SimpleChildWindow;
using Notification.Wpf;
using Lorlaren.Business;
using Lorlaren.Core.Model;
using Lorlaren.Reports.ReportClass;
using Lorlaren.Reports.ViewModel;
using Lorlaren.UI.Desktop.Shared;
using Lorlaren.UI.ViewModel;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using static System.Net.Mime.MediaTypeNames;

namespace Lorlaren.UI.Desktop.Window
{
    /// <summary>
    /// Lógica interna para RelatorioAdministrativo_Window.xaml
    /// </summary>
    public partial class RelatorioAdministrativo_Window : MahApps.Metro.Controls.MetroWindow, Shared.IPantherWindow
    {
        public RelatorioAdministrativo_Window()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A new view model is created here, and both command hooks are attached to that instance,
        /// so a DataContext replaced later would not carry the subscriptions.
        /// </summary>
        public void OnInitialized(object sender, RoutedEventArgs e)
        {
            DataContext = new RelatorioAdministrativo_ViewModel();
            (this.DataContext as Relatorio_ViewModel).AntesExecutarComando += AntesExecutarComando;
            (this.DataContext as Relatorio_ViewModel).DepoisExecutarComando += DepoisExecutarComando;
        }

        /// <summary>
        /// Empty handlers: this window takes no action on preview key presses or when a tab closes.
        /// </summary>
        public void PantherPreviewKeyDown(object sender, KeyEventArgs e)
        {
        }
        public void AoFecharUmaAba(object sender, EventArgs e) { }

        /// <summary>
        /// Plain auto-properties with no logic here; this class never reads or writes them.
        /// </summary>
        public string AbaUuid { get; set; }
        public List<string> AbasAguardando { get; set; }

        /// <summary>
        /// Runs before every command, but only the print command is handled; other commands pass
        /// through untouched.
        /// </summary>
        private void AntesExecutarComando(object sender, EventArgs e)
        {
            var contexto = (Relatorio_ViewModel)sender;
            if (contexto.ComandoExecutado == contexto.ImprimirCommand)
            {
                // Dispatcher.Invoke is synchronous, so the action and path are set on the view
                // model before this handler returns, and the dialogs run on the UI thread.
                System.Windows.Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                {
                    //Grava tipo relatorio
                    AcaoRelatorio p = FuncoesDesktop.GetAcaoRelatorio();
                    if (p == AcaoRelatorio.ExportarPdf)
                    {
                        // If the save dialog gives back null or an empty string, for example when
                        // the user cancels, the stored action becomes Cancelar instead of
                        // ExportarPdf.
                        contexto.PathExportar = FuncoesDesktop.SalvarArquivo("PDF");
                        if (string.IsNullOrEmpty(contexto.PathExportar)) p = AcaoRelatorio.Cancelar;
                    }
                    else if (p == AcaoRelatorio.EnviarEmail)
                    {
                        // No dialog is shown for email; a path is generated from the report title,
                        // e.g. a title "Vendas" passes the name "Relatório - Vendas".
                        contexto.PathExportar = FuncoesDesktop.GetNovoPathPdfEmail("Relatório - " + contexto.RelatorioSelecionado.Titulo);
                    }
                    // The chosen action, possibly turned into Cancelar, is handed to the view
                    // model through Tag; for other actions such as Visualizar, PathExportar is
                    // left as it was.
                    contexto.Tag = p;
                }));
            }
        }

        /// <summary>
        /// Runs after every command; a failure is reported for any command, while the success
        /// handling below applies to print only.
        /// </summary>
        private void DepoisExecutarComando(object sender, EventArgs e)
        {
            var contexto = (Relatorio_ViewModel)sender;
            if (!contexto.Sucesso)
            {
                // Shows the view model's response text as a warning and returns, so no tab is
                // opened.
                LorlarenMessageBox.LorlarenBox.Show(contexto.RespostaComando, "Processo não executado", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            if (contexto.ComandoExecutado == contexto.ImprimirCommand)
            {
                System.Windows.Application.Current.Dispatcher.Invoke(DispatcherPriority.Background,
                    new Action(() =>
                    {
                        // The action is read from TheReport, not from Tag. Visualizar opens a
                        // viewer tab with the prepared report path, and EnviarEmail opens an email
                        // tab. Any other action, such as ExportarPdf or Cancelar, opens nothing
                        // here.
                        if (contexto.TheReport.Acao == AcaoRelatorio.Visualizar)
                        {
                            PantherTabs.Instancia.AbrirAba(
                                typeof(VisualizadorRelatorio_Window),
                                "Relatório - " + contexto.RelatorioSelecionado.Titulo,
                                contexto.TheReport.PathPrepared);
                        }
                        else if (contexto.TheReport.Acao == AcaoRelatorio.EnviarEmail)
                        {
                            Email_Window.AtributosEnvioEmail emailInfo = new Email_Window.AtributosEnvioEmail();
                            // The subject is the company trade name in brackets followed by the
                            // title, e.g. "[Loja] Vendas".
                            emailInfo.Assunto = "[" + Sessao.Current.Acesso.Empresa.NomeFantasia + "] " + contexto.RelatorioSelecionado.Titulo;
                            // The only attachment is the report's export path.
                            emailInfo.Anexos = new List<string>() { contexto.TheReport.PathExportar };
                            PantherTabs.Instancia.AbrirAba(typeof(Email_Window), "Enviar Email - " + contexto.RelatorioSelecionado.Titulo, emailInfo);
                        }
                    }));
            }

        }

        /// <summary>
        /// F3 opens the same lookup dialog as a click on that control, and Delete clears the filter
        /// tied to the sender; senders not listed are ignored.
        /// </summary>
        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            var contexto = (RelatorioAdministrativo_ViewModel)DataContext;
            // KeyEventArgs derives from RoutedEventArgs, so the key event can be passed straight
            // to the click handler.
            if (e.Key == Key.F3)
                Button_Click(sender, e);

            // Setting a filter to null removes it; the combo boxes have no lookup dialog in
            // Button_Click and are only cleared here.
            if (e.Key == Key.Delete)
            {
                if (sender == CmbEmpresa)
                    contexto.FiltroEmpresa = null;
                else if (sender == TxtCidade || sender == BtnCidade)
                    contexto.FiltroPessoaCidade = null;
                else if (sender == TxtRepresentante || sender == BtnRepresentante)
                    contexto.FiltroPessoaRepresentante = null;
                else if (sender == TxtVendedor || sender == BtnVendedor)
                    contexto.FiltroPessoaVendedor = null;
                else if (sender == CmbAtivoInativo)
                    contexto.FiltroPessoaAtivoInativo = null;
                else if (sender == TxtPessoaFicha || sender == BtnPessoaFicha)
                    contexto.FiltroPessoaFicha = null;
                else if (sender == TxtDepartamento || sender == BtnDepartamento)
                    contexto.FiltroProdutoDepartamento = null;
                else if (sender == TxtProdutoGrupo || sender == BtnProdutoGrupo)
                    contexto.FiltroProdutoGrupo = null;
                else if (sender == CmbSubGrupo)
                    contexto.FiltroProdutoSubGrupo = null;
                else if (sender == TxtMarca || sender == BtnMarca)
                    contexto.FiltroProdutoMarca = null;
                else if (sender == TxtFornecedor || sender == BtnFornecedor)
                    contexto.FiltroProdutoFornecedor = null;
                else if (sender == CmbTipoProduto)
                    contexto.FiltroProdutoTipo = null;
                else if (sender == TxtGrupoPessoa || sender == BtnGrupPessoa)
                    contexto.FiltroPessoaGrupoPessoa = null;
                else if (sender == TxtIndicacao)
                    contexto.FiltroIndicacao = null;
            }
        }

        /// <summary>
        /// Each branch opens a modal lookup window. When that window returns a selection in its
        /// Tag, the selection is cast to the filter's type and assigned. A null Tag, for example
        /// after closing without choosing, leaves the current filter unchanged.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            var contexto = (RelatorioAdministrativo_ViewModel)DataContext;

            if (sender == TxtCidade || sender == BtnCidade)
            {
                CidadeListagem_Window child = new CidadeListagem_Window();
                child.ShowDialog();
                if (child.Tag != null)
                    contexto.FiltroPessoaCidade = (Cidade)child.Tag;
            }
            else if (sender == TxtRepresentante || sender == BtnRepresentante)
            {
                var child = new PessoaListagem_Window();
                // Representative and seller lookups use the same search type, so either filter can
                // receive a person of either kind.
                child._TipoDePessoaBusca = PessoaListagem_Window.TipoDePessoaBusca.VendedorOuRepresentante;
                child.ShowDialog();
                if (child.Tag != null)
                    contexto.FiltroPessoaRepresentante = (Pessoa)child.Tag;
            }
            else if (sender == TxtVendedor || sender == BtnVendedor)
            {
                var child = new PessoaListagem_Window();
                child._TipoDePessoaBusca = PessoaListagem_Window.TipoDePessoaBusca.VendedorOuRepresentante;
                child.ShowDialog();
                if (child.Tag != null)
                    contexto.FiltroPessoaVendedor = (Pessoa)child.Tag;
            }
            else if (sender == TxtPessoaFicha || sender == BtnPessoaFicha)
            {
                // No search type is set for this lookup, so the window's own default person search
                // applies.
                var child = new PessoaListagem_Window();
                child.ShowDialog();
                if (child.Tag != null)
                    contexto.FiltroPessoaFicha = (Pessoa)child.Tag;
            }
            else if (sender == TxtDepartamento || sender == BtnDepartamento)
            {
                DepartamentoListagem_Window child = new DepartamentoListagem_Window();
                child.ShowDialog();
                if (child.Tag != null)
                    contexto.FiltroProdutoDepartamento = (Departamento)child.Tag;
            }
            else if (sender == TxtProdutoGrupo || sender == BtnProdutoGrupo)
            {
                GrupoProdutoListagem_Window child = new GrupoProdutoListagem_Window();
                child.ShowDialog();
                if (child.Tag != null)
                    contexto.FiltroProdutoGrupo = (GrupoProduto)child.Tag;
            }
            else if (sender == TxtMarca || sender == BtnMarca)
            {
                MarcaListagem_Window child = new MarcaListagem_Window();
                child.ShowDialog();
                if (child.Tag != null)
                    contexto.FiltroProdutoMarca = (Marca)child.Tag;
            }
            else if (sender == TxtFornecedor || sender == BtnFornecedor)
            {
                PessoaListagem_Window child = new PessoaListagem_Window();
                // The supplier filter restricts the person lookup to the Fornecedor type.
                child._TipoDePessoaBusca = PessoaListagem_Window.TipoDePessoaBusca.Fornecedor;
                child.ShowDialog();
                if (child.Tag != null)
                    contexto.FiltroProdutoFornecedor = (Pessoa)child.Tag;
            }
            else if (sender == TxtGrupoPessoa || sender == BtnGrupPessoa)
            {
                GrupoPessoaListagem_Window child = new GrupoPessoaListagem_Window();
                child.ShowDialog();
                if (child.Tag != null)
                    contexto.FiltroPessoaGrupoPessoa = (GrupoPessoa)child.Tag;
            }
            else if (sender == TxtIndicacao || sender == BtnIndicacao)
            {
                IndicacaoListagem_Window child = new IndicacaoListagem_Window();
                child.ShowDialog();
                if (child.Tag != null)
                    contexto.FiltroIndicacao = (Indicacao)child.Tag;
            }
        }
    }
}
