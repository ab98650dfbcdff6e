/*
 * Code-behind for a purchase-suggestion listing that can run as a plain window or as a PantherTabs
 * tab. OnInitialized creates the SugestaoCompra_ViewModel and subscribes to its
 * DepoisExecutarComando event and to the shared tab-closing event. F5, F6 and the buttons start
 * view-model commands. When a command finishes, DepoisExecutarComando shows failures, opens a
 * purchase-order tab, or builds a report and sends it to the chosen output. Filter fields are
 * filled from modal lookup windows, each returning its choice in Tag, and are cleared with Delete.
 */
using MahApps.Metro.Controls;
using Lorlaren.Core.Model;
using Lorlaren.Reports.ReportClass;
using Lorlaren.UI.Desktop.Shared;
using Lorlaren.UI.ViewModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Shapes;

namespace Lorlaren.UI.Desktop.Window
{
    /// <summary>
    /// Interaction logic for SugestaoCompraListagem_Window.xaml
    /// </summary>
    public partial class SugestaoCompraListagem_Window : MetroWindow, IPantherWindow
    {
        public string TextoPesquisa { get; set; }

        public SugestaoCompraListagem_Window()
        {
            InitializeComponent();
        }

        public bool Selecionar { get; set; }

        /// <summary>
        /// AbasAguardando is only created here, so AoFecharUmaAba must not run before this method.
        /// </summary>
        public void OnInitialized(object sender, RoutedEventArgs e)
        {
            DataContext = new SugestaoCompra_ViewModel();
            (DataContext as SugestaoCompra_ViewModel).DepoisExecutarComando += DepoisExecutarComando;
            AbasAguardando = new List<string>();
            // The handler is attached to the shared PantherTabs instance, so this window is told
            // about every tab that closes, not only tabs it opened.
            PantherTabs.Instancia.AoFecharUmaAba += AoFecharUmaAba;
        }

        public void PantherPreviewKeyDown(object sender, KeyEventArgs e)
        {
            SugestaoCompra_ViewModel _context = DataContext as SugestaoCompra_ViewModel;
            if (_context != null)
            {
                // Handled is set up front and reset in the last branch, so only F5, F6 and Escape
                // are consumed and other keys keep routing. Nothing is handled while DataContext
                // is not the view model.
                e.Handled = true;
                if (e.Key == Key.F5)
                    _context.GerarPedidoCompraCommand.Execute(null);
                else if (e.Key == Key.F6)
                    _context.ImprimirCommand.Execute(null);
                else if (e.Key == Key.Escape)
                    BtnSair_Click(BtnSair, e);
                else
                    e.Handled = false;
            }
        }

        #region Aba Propriedade
        public string AbaUuid { get; set; }
        public List<string> AbasAguardando { get; set; }
        /// <summary>
        /// Closing a tab whose id is in AbasAguardando reruns the search here.
        /// </summary>
        public void AoFecharUmaAba(object sender, EventArgs e)
        {
            // The event args are cast to PantherEventArgs, whose Texto holds the id of the closed
            // tab.
            var abaFechadaUuid = (e as PantherEventArgs).Texto;
            if (AbasAguardando.Contains(abaFechadaUuid))
            {
                var _context = DataContext as SugestaoCompra_ViewModel;
                _context.PesquisarCommand.Execute(null);
                // The id is removed once it is used, so a later close with the same id does not
                // search again.
                AbasAguardando.Remove(abaFechadaUuid);
            }
        }
        #endregion

        /// <summary>
        /// The sender is the view model. The command that ran is found by comparing
        /// ComandoExecutado by reference with each command property. Nothing happens while IsBusy
        /// is still true.
        /// </summary>
        private void DepoisExecutarComando(object sender, EventArgs e)
        {
            var _context = sender as SugestaoCompra_ViewModel;
            if (_context != null)
            {
                if (_context.IsBusy)
                    return;
                if (_context.ComandoExecutado == _context.GerarPedidoCompraCommand)
                {
                    if (!_context.Sucesso)
                    {
                        LorlarenMessageBox.LorlarenBox.Show(_context.RespostaComando, "Falha ao processar");
                        return;
                    }
                    // On success Tag holds the result. Only a CompraPedido opens the order-entry
                    // tab; any other value is ignored without a message.
                    var retorno = _context.Tag;
                    if (retorno is CompraPedido pedido)
                    {
                        // Dispatcher.Invoke opens the tab on the UI thread, whatever thread raised
                        // the event.
                        Application.Current.Dispatcher.Invoke(new Action(() => {
                            PantherTabs.Instancia.AbrirAba(typeof(CompraPedidoCadastro_Window), objTag: pedido);
                        }));
                    }
                }
                else if (_context.ComandoExecutado == _context.PesquisarCommand)
                {
                    // A successful search needs no follow-up here; only failures are shown.
                    if (!_context.Sucesso)
                    {
                        LorlarenMessageBox.LorlarenBox.Show(_context.RespostaComando, "Falha ao pesquisar");
                        return;
                    }
                }
                else if (_context.ComandoExecutado == _context.ImprimirCommand)
                {
                    if (!_context.Sucesso)
                    {
                        LorlarenMessageBox.LorlarenBox.Show(_context.RespostaComando, "Falha ao processar");
                        return;
                    }
                    var retorno = _context.Tag;
                    // Printing needs the item list in Tag; any other value ends the handler
                    // silently.
                    if (!(retorno is List<ItemSugestaoCompra> listaProdutos)) return;
                    // The report work runs on the UI dispatcher at Background priority, so pending
                    // higher-priority work such as rendering runs first. Invoke still blocks until
                    // the work is done.
                    Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() => {
                        var acao = FuncoesDesktop.GetAcaoRelatorio();
                        // The user picks the output first; Cancelar leaves before a report object
                        // is created.
                        if (acao == AcaoRelatorio.Cancelar) return; // Fechar sem imprimir
                        // The using block disposes the report on every exit, including the return
                        // when no PDF path is chosen.
                        using (EstoqueRpt rpt = new EstoqueRpt())
                        {
                            rpt.SetarParametro("Filtros", _context.MontarFiltrosRelatorio());
                            rpt.Titulo = "Sugestão de Compra";
                            switch (acao)
                            {
                                case AcaoRelatorio.ExportarPdf:
                                    // PDF export asks for a target file. If IsNull flags the path,
                                    // the dialog was dismissed and the report is dropped.
                                    rpt.PathExportar = FuncoesDesktop.SalvarArquivo("PDF");
                                    if (Tools.Funcoes.IsNull(rpt.PathExportar))
                                        return;
                                    break;
                                case AcaoRelatorio.EnviarEmail:
                                    // E-mail output goes to the session temp folder under a Guid
                                    // file name, so repeated sends never overwrite each other. The
                                    // file is attached below.
                                    rpt.PathExportar = System.IO.Path.Combine(Business.Sessao.Current.Temp, string.Format("{0}.pdf", Guid.NewGuid()));
                                    break;
                            }
                            // Acao and PathExportar are set before ListagemSugestaoCompra builds
                            // the report from the item list.
                            rpt.Acao = acao;
                            rpt.ListagemSugestaoCompra(listaProdutos);
                            // Only Visualizar and EnviarEmail need another step in this window;
                            // other actions end once the report is built.
                            switch (acao)
                            {
                                case AcaoRelatorio.Visualizar:
                                    // The viewer tab is given rpt.PathPrepared.
                                    PantherTabs.Instancia.AbrirAba(typeof(VisualizadorRelatorio_Window), "Sugestão de Compra - Impressão", rpt.PathPrepared);
                                    break;
                                case AcaoRelatorio.EnviarEmail:
                                    Email_Window.AtributosEnvioEmail email = new Email_Window.AtributosEnvioEmail();
                                    // The recipient is left blank for the user to fill in.
                                    email.Destinatario = "";
                                    // The subject uses the filter company's NomeFantasia and falls
                                    // back to the session company when no company filter is set.
                                    // For example, a selected company "X" gives "[X] Sugestão de
                                    // Compra".
                                    email.Assunto = string.Format("[{0}] Sugestão de Compra", _context.EmpresaSelecionada?.NomeFantasia ?? Business.Sessao.Current.Acesso.Empresa.NomeFantasia);
                                    email.Anexos = new List<string>() { rpt.PathExportar };
                                    PantherTabs.Instancia.AbrirAba(typeof(Email_Window), "Enviar Email - Sugestão de Compra", email);
                                    break;
                            }
                        }
                    }));
                }
            }
        }

        private void BtnSair_Click(object sender, RoutedEventArgs e)
        {
            // A null Tag means nothing was chosen. When hosted as a tab (AbaUuid set), the tab is
            // closed through PantherTabs instead of closing the window.
            Tag = null;
            if (Tools.Funcoes.IsNull(AbaUuid))
                Close();
            else
                PantherTabs.Instancia.FecharAba(AbaUuid);
        }

        private void GradeResultado_KeyDown(object sender, KeyEventArgs e)
        {
            var _context = DataContext as SugestaoCompra_ViewModel;
            if (_context != null)
            {
                // Space toggles the highlight flag on the selected row; nothing happens when no
                // row is selected.
                if (e.Key == Key.Space)
                {
                    if (_context.ItemSelecionado != null)
                        _context.ItemSelecionado.IsDestacadoProxy = !(_context.ItemSelecionado.IsDestacadoProxy);
                }
            }
        }

        /// <summary>
        /// Each filter button opens its lookup window modally; ShowDialog blocks until it closes. A
        /// non-null Tag is cast to that filter's type and stored. A null Tag leaves the current
        /// filter as it was.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            var _context = DataContext as SugestaoCompra_ViewModel;
            if (_context != null)
            {
                if (sender == BtnFornecedor)
                {
                    PessoaListagem_Window win = new PessoaListagem_Window();
                    // The person lookup is limited to suppliers.
                    win._TipoDePessoaBusca = PessoaListagem_Window.TipoDePessoaBusca.Fornecedor;
                    win.ShowDialog();
                    if (win.Tag != null)
                    {
                        _context.FornecedorSelecionado = (Pessoa)win.Tag;
                    }
                }
                else if (sender == BtnEmpresa)
                {
                    EmpresaListagem_Window win = new EmpresaListagem_Window();
                    win.ShowDialog();
                    if (win.Tag != null)
                    {
                        _context.EmpresaSelecionada = (Empresa)win.Tag;
                    }
                }
                else if (sender == BtnDepartamento)
                {
                    DepartamentoListagem_Window win = new DepartamentoListagem_Window();
                    win.ShowDialog();
                    if (win.Tag != null)
                    {
                        _context.DepartamentoSelecionado = (Departamento)win.Tag;
                    }
                }
                else if (sender == BtnGrupo)
                {
                    GrupoProdutoListagem_Window win = new GrupoProdutoListagem_Window();
                    win.ShowDialog();
                    if (win.Tag != null)
                    {
                        _context.GrupoSelecionado = (GrupoProduto)win.Tag;
                    }
                }
                else if (sender == BtnMarca)
                {
                    MarcaListagem_Window win = new MarcaListagem_Window();
                    win.ShowDialog();
                    if (win.Tag != null)
                    {
                        _context.MarcaSelecionada = (Marca)win.Tag;
                    }
                }
            }
        }

        private void CheckAll_Check(object sender, RoutedEventArgs e)
        {
            var _context = DataContext as SugestaoCompra_ViewModel;
            if (_context != null)
            {
                // Skipped while IsBusy, so ListaItens is not changed during a running command.
                if (_context.IsBusy) return;
                foreach (var item in _context.ListaItens)
                {
                    item.IsDestacadoProxy = true;
                }
            }
        }

        private void UnCheckAll_Check(object sender, RoutedEventArgs e)
        {
            var _context = DataContext as SugestaoCompra_ViewModel;
            if (_context != null)
            {
                // Same busy guard as CheckAll_Check, clearing the flag on every item instead of
                // setting it.
                if (_context.IsBusy) return;
                foreach (var item in _context.ListaItens)
                {
                    item.IsDestacadoProxy = false;
                }
            }
        }

        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            var _context = DataContext as SugestaoCompra_ViewModel;
            if (_context != null)
            {
                if (_context.IsBusy) return;
                // Delete clears only the filter bound to the control that raised the event,
                // including the product-type combo. Other keys and unlisted controls do nothing.
                if (e.Key == Key.Delete)
                {
                    if (sender == CmbTipo)
                    {
                        _context.TipoProdutoSelecionado = null;
                    }
                    else if (sender == TxtFornecedor)
                    {
                        _context.FornecedorSelecionado = null;
                    }
                    else if (sender == TxtGrupo)
                    {
                        _context.GrupoSelecionado = null;
                    }
                    else if (sender == TxtMarca)
                    {
                        _context.MarcaSelecionada = null;
                    }
                    else if (sender == TxtDepartamento)
                    {
                        _context.DepartamentoSelecionado = null;
                    }
                    else if (sender == TxtEmpresa)
                    {
                        _context.EmpresaSelecionada = null;
                    }
                }
            }
        }

        private void BtnMaisMenosFiltros_Click(object sender, RoutedEventArgs e)
        {
            // Toggles the extra-filters panel between collapsed and visible.
            PanelMaisFiltros.Visibility = PanelMaisFiltros.Visibility == Visibility.Collapsed
                ? Visibility.Visible
                : Visibility.Collapsed;
        }
    }
}
