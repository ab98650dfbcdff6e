/*
 * Runs a report screen with filters: on load it creates its view model and subscribes to the hooks
 * the view model raises before and after a command. Before the print command, it asks for a report
 * action on the UI dispatcher, picks an export path for PDF or email, and stores the chosen action
 * in the view model's Tag. After a command, a failure shows a warning; a successful print opens
 * either a viewer tab or an email tab with the exported file attached. Key and click handlers set
 * or clear the view model's filter properties, using modal lookup windows to pick values.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using Lorlaren.Reports.ViewModel;
using Lorlaren.UI.Desktop.Shared;
using Lorlaren.UI.ViewModel;
using LorlarenMessageBox;
using Key = System.Windows.Input.Key;

namespace Lorlaren.UI.Desktop.Window;

public partial class RelatorioGerencial_Window : IPantherWindow
{
    public RelatorioGerencial_Window() => InitializeComponent();

    public void OnInitialized(object sender, RoutedEventArgs e)
    {
        // The view model is assigned first so the two subscriptions below attach to this instance;
        // the later handlers read their state from the event sender.
        DataContext = new RelatorioGerencial_ViewModel();
        (DataContext as RelatorioGerencial_ViewModel)!.AntesExecutarComando += AntesExecutarComando;
        (DataContext as RelatorioGerencial_ViewModel)!.DepoisExecutarComando += DepoisExecutarComando;
    }

    public void PantherPreviewKeyDown(object sender, KeyEventArgs e)
    {
    }

    public void AoFecharUmaAba(object sender, System.EventArgs e)
    {
    }

    public string AbaUuid { get; set; }
    public List<string> AbasAguardando { get; set; }

    private void AntesExecutarComando(object? sender, System.EventArgs e)
    {
        // A direct cast, so a sender of any other type throws InvalidCastException rather than
        // being skipped.
        var contexto = (Lorlaren.Reports.ViewModel.Relatorio_ViewModel)sender!;
        if (contexto.ComandoExecutado == contexto.ImprimirCommand)
        {
            // Invoke is synchronous, so PathExportar and Tag are already set when this handler
            // returns.
            Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, () =>
            {
                var acao = FuncoesDesktop.GetAcaoRelatorio();
                if (acao == Lorlaren.Reports.ReportClass.AcaoRelatorio.ExportarPdf)
                {
                    contexto.PathExportar = FuncoesDesktop.SalvarArquivo("PDF");
                    // If the save dialog yields a null or empty path, the action becomes Cancel
                    // instead of exporting to nowhere.
                    if (string.IsNullOrEmpty(contexto.PathExportar)) acao = Lorlaren.Reports.ReportClass.AcaoRelatorio.Cancelar;
                }
                else if (acao == Lorlaren.Reports.ReportClass.AcaoRelatorio.EnviarEmail)
                {
                    // No prompt here: the email path is generated from the report title, for
                    // example "Relatório - Vendas" when the title is "Vendas".
                    contexto.PathExportar = FuncoesDesktop.GetNovoPathPdfEmail("Relatório - " + contexto.RelatorioSelecionado.Titulo);
                }

                // Tag carries the action back to the view model; actions other than PDF and email
                // pass through unchanged.
                contexto.Tag = acao;
            });
        }
    }
    
    private void DepoisExecutarComando(object? sender, System.EventArgs e)
    {
        var contexto = (Lorlaren.Reports.ViewModel.Relatorio_ViewModel)sender!;

        // A failure on any command shows RespostaComando and stops here, so no tab is opened.
        if (!contexto.Sucesso)
        {
            LorlarenBox.Show(contexto.RespostaComando, "Processo não executado", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }
        
        if (contexto.ComandoExecutado == contexto.ImprimirCommand)
        {
            Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, () =>
            {
                // The branch uses TheReport.Acao, the action recorded on the report, not the Tag
                // set before the command.
                if (contexto.TheReport.Acao == Lorlaren.Reports.ReportClass.AcaoRelatorio.Visualizar)
                    PantherTabs.Instancia.AbrirAba(typeof(VisualizadorRelatorio_Window), "Relatório - " + contexto.RelatorioSelecionado.Titulo, contexto.TheReport.PathPrepared);
                else if (contexto.TheReport.Acao == Lorlaren.Reports.ReportClass.AcaoRelatorio.EnviarEmail)
                {
                    Email_Window.AtributosEnvioEmail emailAtributos = new Email_Window.AtributosEnvioEmail();
                    // The subject becomes "[NomeFantasia] Titulo", for example "[Loja X] Vendas".
                    emailAtributos.Assunto =  "[" + Lorlaren.Business.Sessao.Current.Acesso.Empresa.NomeFantasia + "] " + contexto.RelatorioSelecionado.Titulo;
                    // The exported file is the only attachment.
                    emailAtributos.Anexos = [contexto.TheReport.PathExportar];
                    PantherTabs.Instancia.AbrirAba(typeof(Email_Window), "Enviar Email - " + contexto.RelatorioSelecionado.Titulo, emailAtributos);
                }
            });
        }
    }

    private void TextBox_KeyDown(object sender, KeyEventArgs e)
    {
        var contexto = (RelatorioGerencial_ViewModel)DataContext;//Mostrar tela de Listagem para Pesquisar
        // F3 reuses the click handler with the same sender, so it opens the lookup tied to the
        // focused field. CmbEmpresa and CmbSubGrupo match no branch there, so F3 on them does
        // nothing.
        if (e.Key == Key.F3)
        {
            Button_Click(sender, e);
            return;
        }

        if (e.Key == Key.Delete)
        {
            // Delete clears only the filter bound to the sending control. A sender that matches
            // none of these controls leaves every filter as it is.
            if (sender == CmbEmpresa)
                contexto.FiltroEmpresa = null;
            if (sender == TxtComssionado)
                contexto.FiltroComissionado = null;
            else if (sender == TxtCliente)
                contexto.FiltroCliente = null;
            else if (sender == TxtGrupoCliente)
                contexto.FiltroGrupoCliente = null;
            else if (sender == TxtFornecedor)
                contexto.FiltroFornecedor = null;
            else if (sender == TxtGrupoFornecedor)
                contexto.FiltroGrupoFornecedor = null;
            else if (sender == TxtMarca)
                contexto.FiltroMarca = null;
            else if (sender == TxtDepartamento)
                contexto.FiltroDepartamento = null;
            else if (sender == CmbSubGrupo)
                contexto.FiltroSubGrupoProduto = null;
            else if (sender == TxtProdutoGrupo)
                contexto.FiltroGrupoProduto = null;
        }
    }

    private void Button_Click(object sender, RoutedEventArgs e)
    {
        var contexto = (RelatorioGerencial_ViewModel)DataContext;

        // ReSharper disable once MergeIntoPattern
        if (sender == TxtComssionado || sender == BtnComssionado)
        {
            // Each lookup is modal, and its Tag holds the selected item afterward. A null Tag
            // means nothing was chosen, so the current filter is kept.
            var lista = new PessoaListagem_Window();
            // The search type must be set before ShowDialog so the listing opens in the right
            // mode; the client and supplier branches differ only in this value.
            lista._TipoDePessoaBusca = PessoaListagem_Window.TipoDePessoaBusca.VendedorOuRepresentante;
            lista.ShowDialog();
            if (lista.Tag != null) contexto.FiltroComissionado = (Lorlaren.Core.Model.Pessoa)lista.Tag;
        }
        else if (sender == TxtCliente || sender == BtnCliente)
        {
            var lista = new PessoaListagem_Window();
            lista._TipoDePessoaBusca = PessoaListagem_Window.TipoDePessoaBusca.Cliente;
            lista.ShowDialog();
            if (lista.Tag != null) contexto.FiltroCliente = (Lorlaren.Core.Model.Pessoa)lista.Tag;
        }
        else if (sender == TxtGrupoCliente || sender == BtnGrupCliente)
        {
            // Group lookups take no search type, so the client and supplier group branches open
            // the same window and differ only in the filter they fill.
            var lista = new GrupoPessoaListagem_Window();
            lista.ShowDialog();
            if (lista.Tag != null) contexto.FiltroGrupoCliente = (Lorlaren.Core.Model.GrupoPessoa)lista.Tag;
        }
        else if (sender == TxtFornecedor || sender == BtnFornecedor)
        {
            var lista = new PessoaListagem_Window();
            lista._TipoDePessoaBusca = PessoaListagem_Window.TipoDePessoaBusca.Fornecedor;
            lista.ShowDialog();
            if (lista.Tag != null) contexto.FiltroFornecedor = (Lorlaren.Core.Model.Pessoa)lista.Tag;
        }
        else if (sender == TxtGrupoFornecedor || sender == BtnGrupoFornecedor)
        {
            var lista = new GrupoPessoaListagem_Window();
            lista.ShowDialog();
            if (lista.Tag != null) contexto.FiltroGrupoFornecedor = (Lorlaren.Core.Model.GrupoPessoa)lista.Tag;
        }
        else if (sender == TxtMarca || sender == BtnMarca)
        {
            var lista = new MarcaListagem_Window();
            lista.ShowDialog();
            if (lista.Tag != null) contexto.FiltroMarca = (Lorlaren.Core.Model.Marca)lista.Tag;
        }
        else if (sender == TxtDepartamento || sender == BtnDepartamento)
        {
            var lista = new DepartamentoListagem_Window();
            lista.ShowDialog();
            if (lista.Tag != null) contexto.FiltroDepartamento = (Lorlaren.Core.Model.Departamento)lista.Tag;
        }
        else if (sender == TxtProdutoGrupo || sender == BtnProdutoGrupo)
        {
            var lista = new GrupoProdutoListagem_Window();
            lista.ShowDialog();
            if (lista.Tag != null) contexto.FiltroGrupoProduto = (Lorlaren.Core.Model.GrupoProduto)lista.Tag;
        }
    }
}
