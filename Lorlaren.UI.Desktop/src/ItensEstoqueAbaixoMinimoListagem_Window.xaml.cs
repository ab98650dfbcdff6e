/*
 * Code-behind for a WPF tab or window that lists stock items below their minimum level and hands
 * the work to ItensEstoqueAbaixoMinimo_ViewModel. OnInitialized creates that view model as the
 * DataContext. It then subscribes to the model's DepoisExecutarComando event and to PantherTabs
 * tab-close events. After each command finishes, DepoisExecutarComando shows failures, opens a
 * purchase-order tab, or builds the report and then previews, exports or emails it. Filter buttons
 * open modal pickers whose Tag becomes the view model's selection, and Delete clears a filter.
 * When a tab listed in AbasAguardando closes, the search runs again.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Interop;
using Lorlaren.UI.ViewModel;
using Lorlaren.UI.Desktop.Shared;
using System.Collections.Generic;
using Lorlaren.Core.Model;
using Lorlaren.Reports.ReportClass;
using Lorlaren.Tools;
using System.IO;
using Lorlaren.Business;
using System.Windows.Threading;

namespace Lorlaren.UI.Desktop.Window
{
    public partial class ItensEstoqueAbaixoMinimoListagem_Window : MahApps.Metro.Controls.MetroWindow, Shared.IPantherWindow
    {
        public string TextoPesquisa { get; set; }

        public ItensEstoqueAbaixoMinimoListagem_Window()
        {
            InitializeComponent();
        }

        public bool Selecionar { get; set; }

        public void OnInitialized(object sender, RoutedEventArgs e)
        {
            // The view model is created here rather than in the constructor, so handlers that cast
            // DataContext get null, and do nothing, if they fire before initialization.
            DataContext = new ItensEstoqueAbaixoMinimo_ViewModel();

            (DataContext as ItensEstoqueAbaixoMinimo_ViewModel).DepoisExecutarComando += DepoisExecutarComando;

            // The list must exist before the tab-close subscription, because AoFecharUmaAba calls
            // Contains on it.
            AbasAguardando = new List<string>();
            PantherTabs.Instancia.AoFecharUmaAba += AoFecharUmaAba;
        }

        public void PantherPreviewKeyDown(object sender, KeyEventArgs e)
        {
            var contexto = DataContext as ItensEstoqueAbaixoMinimo_ViewModel;
            if (contexto != null)
            {
                // Handled is set up front and reset to false for any other key, so only F5 and
                // Escape are consumed and every other key keeps routing to the focused control.
                e.Handled = true;
                if (e.Key == Key.F5)
                {
                    contexto.GerarPedidoCompraCommand.Execute(null);
                }
                else if (e.Key == Key.Escape)
                {
                    // Escape reuses the exit button's logic, including clearing Tag and choosing
                    // between closing the window and closing the tab.
                    BtnSair_Click(BtnSair, e);
                }
                else
                {
                    e.Handled = false;
                }
            }
        }
        public string AbaUuid { get; set; }
        public List<string> AbasAguardando { get; set; }


        /// <summary>
        /// Expects the event args to be a PantherEventArgs whose Texto identifies the closed tab. A
        /// match reruns the search and removes the entry, so each awaited tab triggers one refresh.
        /// </summary>
        public void AoFecharUmaAba(object sender, EventArgs e)
        {
            var aba = (e as PantherEventArgs).Texto;
            if (AbasAguardando.Contains(aba))
            {
                (DataContext as ItensEstoqueAbaixoMinimo_ViewModel).PesquisarCommand.Execute(null);
                AbasAguardando.Remove(aba);
            }
        }

        /// <summary>
        /// Raised by the view model after a command, with the view model as sender. Returning while
        /// IsBusy means it acts only once the command has finished. The branch is chosen by
        /// comparing ComandoExecutado by reference with each command property.
        /// </summary>
        private void DepoisExecutarComando(object sender, EventArgs e)
        {
            var contexto = sender as ItensEstoqueAbaixoMinimo_ViewModel;
            if (contexto != null)
            {
                if (contexto.IsBusy)
                    return;

                if (contexto.ComandoExecutado == contexto.GerarPedidoCompraCommand)
                {
                    // The purchase-order result is handled only when the list has items. The
                    // failure message does not return, so an order left in Tag still opens its tab
                    // after the message.
                    if (contexto.ListaItens.Count() > 0)
                    {
                        if (!contexto.Sucesso)
                        {
                            LorlarenMessageBox.LorlarenBox.Show(contexto.RespostaComando, caption: "Falha ao processar", icon: MessageBoxImage.Asterisk);
                        }
                        if ((CompraPedido)contexto.Tag != null)
                        {
                            // The tab is opened through the application dispatcher so the window
                            // is created on the UI thread even if the command completed elsewhere.
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                PantherTabs.Instancia.AbrirAba(typeof(CompraPedidoCadastro_Window), null, (CompraPedido)contexto.Tag);
                            });
                        }
                    }
                }
                else if (contexto.ComandoExecutado == contexto.RecalcularCommand)
                {
                    // After a recalculation, only a failure needs action here. Success adds no
                    // step in this handler.
                    if (!contexto.Sucesso)
                    {
                        LorlarenMessageBox.LorlarenBox.Show(contexto.RespostaComando, "Falha ao processar");
                        return;
                    }
                }
                else if (contexto.ComandoExecutado == contexto.ImprimirCommand)
                {
                    if (!contexto.Sucesso)
                    {
                        LorlarenMessageBox.LorlarenBox.Show(contexto.RespostaComando, "Falha ao processar");
                        return;
                    }
                    // For printing, Tag must hold the list of report items. Any other value or
                    // null ends the handler silently.
                    var itensRelatorio = contexto.Tag as List<ItemEstoqueAbaixoMinimo>;
                    if (itensRelatorio != null)
                    {
                        // Queued at Background priority, so the action prompt runs after pending
                        // UI work such as rendering.
                        Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(delegate
                        {
                            var acaoRelatorio = FuncoesDesktop.GetAcaoRelatorio();
                            //clicou cancelar
                            if (acaoRelatorio == default(AcaoRelatorio))
                                return;


                            // The report object is disposed when this block ends, after the
                            // preview or email tab has been given its file path.
                            using (var rpt = new VendaRpt())
                            {
                                rpt.SetarParametro("Filtros", "");
                                rpt.Titulo = "Itens Abaixo do Estoque Mínimo";

                                if (acaoRelatorio == AcaoRelatorio.ExportarPdf)
                                {
                                    // For PDF export the user picks the target file, and a null
                                    // result from SalvarArquivo (judged by IsNull) stops before
                                    // any report is generated.
                                    rpt.PathExportar = FuncoesDesktop.SalvarArquivo("PDF");
                                    if (rpt.PathExportar.IsNull())
                                    {
                                        return;
                                    }
                                }
                                else if (acaoRelatorio == AcaoRelatorio.EnviarEmail)
                                {
                                    // Email attachments go to a temp file named with a new GUID,
                                    // so repeated sends never overwrite each other's files.
                                    rpt.PathExportar = Path.Combine(Sessao.Current.Temp, $"{Guid.NewGuid()}.pdf");
                                }

                                // Acao and PathExportar are set before
                                // ListagemEstatisticaEstoqueProdutosXMeses is called, because the
                                // generation step follows them.
                                rpt.Acao = acaoRelatorio;

                                rpt.ListagemEstatisticaEstoqueProdutosXMeses(itensRelatorio);
                                // Only preview and email open another tab. A PDF export ends after
                                // generation.
                                if (acaoRelatorio == AcaoRelatorio.Visualizar)
                                {
                                    PantherTabs.Instancia.AbrirAba(typeof(VisualizadorRelatorio_Window), $"Listagem de Itens Abaixo do Estoque Mínimo - Impressão", rpt.PathPrepared);
                                }
                                else if (acaoRelatorio == AcaoRelatorio.EnviarEmail)
                                {
                                    var email = new Email_Window.AtributosEnvioEmail();
                                    email.Destinatario = "";
                                    // The subject uses the selected company's trade name, or the
                                    // session company's when no filter is set. For example, a
                                    // trade name of ABC gives "[ABC] Listagem de Itens Abaixo do
                                    // Estoque Mínimo".
                                    email.Assunto = "[" + (contexto.EmpresaSelecionada?.NomeFantasia ?? Sessao.Current.Acesso.Empresa.NomeFantasia) + $"] Listagem de Itens Abaixo do Estoque Mínimo";
                                    email.Anexos = new List<string> { rpt.PathExportar };
                                    PantherTabs.Instancia.AbrirAba(typeof(Email_Window), $"Enviar Email - Listagem de Itens Abaixo do Estoque Mínimo", email);
                                }
                            }
                        }));
                    }
                }
            }
        }

        private void BtnSair_Click(object sender, RoutedEventArgs e)
        {
            // Tag is cleared so a caller reading it after closing sees no selection.
            Tag = null;
            // Without a tab identifier the view is treated as a standalone window and closed
            // directly. Otherwise PantherTabs closes the hosting tab.
            if (Funcoes.IsNull(AbaUuid))
                Close();
            else
                PantherTabs.Instancia.FecharAba(AbaUuid);
        }

        private void GradeResultado_KeyDown(object sender, KeyEventArgs e)
        {
            var contexto = DataContext as ItensEstoqueAbaixoMinimo_ViewModel;
            if (contexto != null)
            {
                // Space toggles the highlight flag of the selected row, the same flag that the
                // check-all and uncheck-all handlers set in bulk.
                if (e.Key == Key.Space && contexto.ItemSelecionado != null)
                {
                    contexto.ItemSelecionado.IsDestacadoProxy = !contexto.ItemSelecionado.IsDestacadoProxy;
                }
            }
        }

        /// <summary>
        /// Shared by all filter picker buttons and told apart by sender. Each picker is modal, and
        /// its Tag holds the chosen entity after it closes. A null Tag, as on cancel, leaves the
        /// current filter unchanged.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            var contexto = DataContext as ItensEstoqueAbaixoMinimo_ViewModel;
            if (contexto != null)
            {
                if (sender == BtnFornecedor)
                {
                    PessoaListagem_Window lista = new PessoaListagem_Window();
                    lista._TipoDePessoaBusca = PessoaListagem_Window.TipoDePessoaBusca.Fornecedor;
                    lista.ShowDialog();
                    if (lista.Tag != null)
                    {
                        contexto.FornecedorSelecionado = (Pessoa)lista.Tag;
                    }
                }
                else if (sender == BtnEmpresa)
                {
                    EmpresaListagem_Window lista = new EmpresaListagem_Window();
                    lista.ShowDialog();
                    if (lista.Tag != null)
                    {
                        contexto.EmpresaSelecionada = (Empresa)lista.Tag;
                    }
                }
                else if (sender == BtnDepartamento)
                {
                    DepartamentoListagem_Window lista = new DepartamentoListagem_Window();
                    lista.ShowDialog();
                    if (lista.Tag != null)
                    {
                        contexto.DepartamentoSelecionado = (Departamento)lista.Tag;
                    }
                }
                else if (sender == BtnGrupo)
                {
                    GrupoProdutoListagem_Window lista = new GrupoProdutoListagem_Window();
                    lista.ShowDialog();
                    if (lista.Tag != null)
                    {
                        contexto.GrupoSelecionado = (GrupoProduto)lista.Tag;
                    }
                }
                else if (sender == BtnMarca)
                {
                    MarcaListagem_Window lista = new MarcaListagem_Window();
                    lista.ShowDialog();
                    if (lista.Tag != null)
                    {
                        contexto.MarcaSelecionada = (Marca)lista.Tag;
                    }
                }
            }
        }

        private void CheckAll_Check(object sender, RoutedEventArgs e)
        {
            var contexto = DataContext as ItensEstoqueAbaixoMinimo_ViewModel;
            if (contexto != null)
            {
                // Skipped while a command runs, so the list is not changed under it. Otherwise
                // every listed item is highlighted.
                if (contexto.IsBusy)
                    return;

                foreach (var item in contexto.ListaItens)
                {
                    item.IsDestacadoProxy = true;
                }
            }
        }

        private void UnCheckAll_Check(object sender, RoutedEventArgs e)
        {
            var contexto = DataContext as ItensEstoqueAbaixoMinimo_ViewModel;
            if (contexto != null)
            {
                // Same busy guard as check-all, clearing the highlight on every item.
                if (contexto.IsBusy)
                    return;

                foreach (var item in contexto.ListaItens)
                {
                    item.IsDestacadoProxy = false;
                }
            }
        }

        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            var contexto = DataContext as ItensEstoqueAbaixoMinimo_ViewModel;
            if (contexto != null)
            {
                if (contexto.IsBusy)
                    return;

                // Only Delete is acted on, and it clears the filter bound to the control that
                // raised the event. Other keys and unmatched senders have no effect.
                if (e.Key == Key.Delete)
                {
                    if (sender == CmbTipo)
                    {
                        contexto.TipoProdutoSelecionado = null;
                    }
                    else if (sender == TxtFornecedor)
                    {
                        contexto.FornecedorSelecionado = null;
                    }
                    else if (sender == TxtGrupo)
                    {
                        contexto.GrupoSelecionado = null;
                    }
                    else if (sender == TxtMarca)
                    {
                        contexto.MarcaSelecionada = null;
                    }
                    else if (sender == TxtDepartamento)
                    {
                        contexto.DepartamentoSelecionado = null;
                    }
                    else if (sender == TxtEmpresa)
                    {
                        contexto.EmpresaSelecionada = null;
                    }

                }

            }
        }

        private void BtnMaisMenosFiltros_Click(object sender, RoutedEventArgs e)
        {
            // Toggles the extra-filters panel between Collapsed and Visible. A Hidden panel counts
            // as not Collapsed and becomes Collapsed.
            PanelMaisFiltros.Visibility = PanelMaisFiltros.Visibility == Visibility.Collapsed ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
