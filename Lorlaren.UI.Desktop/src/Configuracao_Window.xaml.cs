/*
 * Code-behind for a configuration screen that can run as a standalone window or inside a tab.
 * OnInitialized creates the view model, attaches the window's before and after command handlers,
 * sets it as DataContext and runs its initialize command. Lookup text boxes and buttons, when
 * clicked or when F3 is pressed, open a modal listing window. When that window returns a non-null
 * Tag, the value is cast and stored in the matching property of one of the sections of
 * ConfiguracaoSelecionada, and then every bound TextBox is refreshed. After a successful save, or
 * on cancel, the screen closes itself or asks PantherTabs to close its tab, depending on AbaUuid.
 */
using MahApps.Metro.Controls;
using LorlarenMessageBox;
using Lorlaren.Core.Model;
using Lorlaren.UI.Desktop.Shared;
using Lorlaren.UI.ViewModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Lorlaren.Tools;
using Notification.Wpf;
using System.Windows.Threading;

namespace Lorlaren.UI.Desktop.Window
{
    /// <summary>
    /// Interaction logic for Configuracao_Window.xaml
    /// </summary>
    public partial class Configuracao_Window : MetroWindow, IPantherWindow
    {
        /// <summary>
        /// Only builds the XAML. DataContext stays unset until OnInitialized runs, so handlers that
        /// cast it rely on that call having happened first.
        /// </summary>
        public Configuracao_Window()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The before and after handlers are attached before InicializarCommand executes, so any
        /// notification raised while initializing is already routed to this window.
        /// </summary>
        public void OnInitialized(object sender, RoutedEventArgs e)
        {
            var viewModel = new Configuracao_ViewModel();
            viewModel.AntesExecutarComando += AntesExecutarComando;
            viewModel.DepoisExecutarComando += DepoisExecutarComando;
            DataContext = viewModel;
            viewModel.InicializarCommand.Execute(null);
        }

        /// <summary>
        /// Required by IPantherWindow. This screen does no extra key handling here; field keys are
        /// handled in TextBox_PreviewKeyDown.
        /// </summary>
        public void PantherPreviewKeyDown(object sender, KeyEventArgs e)
        {

        }

        /// <summary>
        /// Required by IPantherWindow and intentionally empty for this screen.
        /// </summary>
        public void AoFecharUmaAba(object sender, EventArgs e)
        { }

        /// <summary>
        /// When Funcoes.IsNull reports this as null, the screen is treated as a standalone window
        /// and closes itself. Otherwise the value identifies the tab that
        /// PantherTabs.Instancia.FecharAba should close.
        /// </summary>
        public string AbaUuid { get; set; }
        public List<string> AbasAguardando { get; set; } 

        /// <summary>
        /// The sender is cast to Configuracao_ViewModel, so raising this event from any other
        /// sender type throws InvalidCastException.
        /// </summary>
        private void AntesExecutarComando(object sender, EventArgs e)
        {
            var viewmodel = (Configuracao_ViewModel)sender;
        }

        /// <summary>
        /// Handles three outcomes in order. A cancelled command does nothing, a failed command
        /// shows RespostaComando as a warning, and a successful command only closes the screen when
        /// it was SalvarCommand.
        /// </summary>
        private void DepoisExecutarComando(object sender, EventArgs e)
        {
            var viewmodel = (Configuracao_ViewModel)sender;

            if (viewmodel.ComandoCancelado)
            {
                return;
            }
            else if (!viewmodel.Sucesso)
            {
                // The warning box only has OK, so the screen stays open after a failure and the
                // user can correct the data and save again.
                LorlarenBox.Show(viewmodel.RespostaComando, "Processo não executado", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            else
            {
                // This compares command instances, so a successful InicializarCommand, or any
                // other command, leaves the screen open.
                if (viewmodel.ComandoExecutado == viewmodel.SalvarCommand)
                {
                    // Closing is marshalled to the UI dispatcher at Background priority, so
                    // pending higher-priority dispatcher work runs first. Invoke blocks the caller
                    // until the close or tab removal has finished.
                    Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() => 
                    {
                        if (Funcoes.IsNull(this.AbaUuid))
                        {
                            this.Close();
                        }
                        else
                        {
                            PantherTabs.Instancia.FecharAba(this.AbaUuid);
                        }
                    }));
                }
            }
        } 

        /// <summary>
        /// Keyboard shortcuts for lookup fields. F3 behaves like clicking the field's lookup, and
        /// Delete clears the default product type. Input is ignored while there is no view model or
        /// while it is busy.
        /// </summary>
        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            var viewmodel = (Configuracao_ViewModel)this.DataContext;

            if (viewmodel == null || viewmodel.IsBusy)
            {
                return;
            }

            if (e.Key == Key.F3)
            {
                // The sender passes through unchanged, so Button_Click can tell which field's
                // lookup to open. KeyEventArgs is accepted because it derives from
                // RoutedEventArgs.
                Button_Click(sender, e);
            }
            else if (e.Key == Key.Delete && new List<object>() { CmbTipoProduto }.Contains(sender))
            {
                // Only the CmbTipoProduto combo clears its value on Delete. The key is not marked
                // handled, so Delete still reaches whichever control has focus.
                viewmodel.ConfiguracaoSelecionada.ConfiguracaoVenda.TipoProdutoPadrao = null;
            }

            if (Funcoes.IsIn(e.Key, Key.F3, Key.Delete) && sender is UIElement)
            {
                // This runs after F3 or Delete even when nothing changed, for example when a
                // lookup dialog was closed without a choice.
                FuncoesDesktop.AtualizarElemento((UIElement)sender);
            }
        }

        /// <summary>
        /// Each lookup text box and its button share one branch, and the sender picks the target
        /// property. A null Tag from the dialog means nothing was chosen, and the existing value is
        /// kept. Clicks are ignored while the view model is busy.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            var viewModel = (Configuracao_ViewModel)this.DataContext;

            if (viewModel.IsBusy)
            {
                return;
            }

            if (new List<object>() { TxtGrupoMaquinaTinta, BtnGrupoMaquinaTinta }.Contains(sender))
            {
                // For example, clicking BtnGrupoMaquinaTinta and picking a group stores that
                // GrupoProduto in GrupoProdutoMaquinaTintas.
                var buscaWindow = new GrupoProdutoListagem_Window();
                buscaWindow.ShowDialog();
                if (buscaWindow.Tag != null)
                {
                    viewModel.ConfiguracaoSelecionada.GrupoProdutoMaquinaTintas = (GrupoProduto)buscaWindow.Tag;
                }
            }
            else if (new List<object>() {TxtPlanoContasComissao,  BtnPlanoContasComissao,
                                         TxtPlanoContasCompra,  BtnPlanoContasCompra,
                                         TxtPlanoContasFrete,  BtnPlanoContasFrete,
                                         TxtPlanoContasVenda,  BtnPlanoContasVenda,
                                         TxtPlanoContasBoletoDescontado,  BtnPPlanoContasBoletoDescontado,
                                         TxtPlanoContasDesdescontoBoleto,  BtnPlanoContasDesdescontoBoleto
            }.Contains(sender))
            {
                var buscaWindow = new PlanoContaListagem_Window();
                // Set before ShowDialog so the listing is already configured when it opens.
                buscaWindow.SomenteMovimentacao = true;
                buscaWindow.ShowDialog();

                if (buscaWindow.Tag != null)
                {
                    var conta = (PlanoConta)buscaWindow.Tag;

                    // The outer list only chooses which listing to open. This inner chain then
                    // maps the sender to the account field, for example TxtPlanoContasFrete or
                    // BtnPlanoContasFrete to PlanoContasFrete.
                    if (new List<object>() { TxtPlanoContasComissao, BtnPlanoContasComissao }.Contains(sender))
                    {
                        viewModel.ConfiguracaoSelecionada.ConfiguracaoFinanceiro.PlanoContasComissao = conta;
                    }
                    else if (new List<object>() { TxtPlanoContasCompra, BtnPlanoContasCompra }.Contains(sender))
                    {
                        viewModel.ConfiguracaoSelecionada.ConfiguracaoFinanceiro.PlanoContasCompra = conta;
                    }
                    else if (new List<object>() { TxtPlanoContasFrete, BtnPlanoContasFrete }.Contains(sender))
                    {
                        viewModel.ConfiguracaoSelecionada.ConfiguracaoFinanceiro.PlanoContasFrete = conta;
                    }
                    else if (new List<object>() { TxtPlanoContasVenda, BtnPlanoContasVenda }.Contains(sender))
                    {
                        viewModel.ConfiguracaoSelecionada.ConfiguracaoFinanceiro.PlanoContasVenda = conta;
                    }
                    else if (new List<object>() { TxtPlanoContasBoletoDescontado, BtnPPlanoContasBoletoDescontado }.Contains(sender))
                    {
                        viewModel.ConfiguracaoSelecionada.ConfiguracaoFinanceiro.PlanoContasBoletoDescontado = conta;
                    }
                    else if (new List<object>() { TxtPlanoContasDesdescontoBoleto, BtnPlanoContasDesdescontoBoleto }.Contains(sender))
                    {
                        viewModel.ConfiguracaoSelecionada.ConfiguracaoFinanceiro.PlanoContasDesdescontoBoleto = conta;
                    }
                }
            }
            else if (new List<object>() {TxtFormaCobrancaCompra,  BtnFormaCobrancaCompra,
                                         TxtFormaCobrancaCompraFrio,  BtnFormaCobrancaCompraFrio,
                                         TxtFormaCobrancaVenda,  BtnFormaCobrancaVenda,
                                         TxtFormaCobrancaDesdescontoBoleto,  BtnFormaCobrancaDesdescontoBoleto,
                                         TxtFormaCobrancaComissao,  BtnFormaCobrancaComissao
            }.Contains(sender))
            {
                var buscaWindow = new FormaCobrancaListagem_Window();
                buscaWindow.ShowDialog();
                if (buscaWindow.Tag != null)
                {
                    var retorno = (FormaCobranca)buscaWindow.Tag;

                    if (new List<object>() { TxtFormaCobrancaCompra, BtnFormaCobrancaCompra }.Contains(sender))
                    {
                        viewModel.ConfiguracaoSelecionada.ConfiguracaoFinanceiro.FormaCobrancaCompra = retorno;
                    }
                    else if (new List<object>() { TxtFormaCobrancaCompraFrio, BtnFormaCobrancaCompraFrio }.Contains(sender))
                    {
                        viewModel.ConfiguracaoSelecionada.ConfiguracaoFinanceiro.FormaCobrancaCompraFrio = retorno;
                    }
                    else if (new List<object>() { TxtFormaCobrancaVenda, BtnFormaCobrancaVenda }.Contains(sender))
                    {
                        // Unlike the other payment-method lookups, which go to
                        // ConfiguracaoFinanceiro, the sale method is stored in ConfiguracaoVenda.
                        viewModel.ConfiguracaoSelecionada.ConfiguracaoVenda.FormaCobrancaVenda = retorno;
                    }
                    else if (new List<object>() { TxtFormaCobrancaDesdescontoBoleto, BtnFormaCobrancaDesdescontoBoleto }.Contains(sender))
                    {
                        viewModel.ConfiguracaoSelecionada.ConfiguracaoFinanceiro.FormaCobrancaDesdescontoBoleto = retorno;
                    }
                    else if (new List<object>() { TxtFormaCobrancaComissao, BtnFormaCobrancaComissao }.Contains(sender))
                    {
                        viewModel.ConfiguracaoSelecionada.ConfiguracaoFinanceiro.FormaCobrancaComissao = retorno;
                    }
                }
            }
            else if (new List<object>() {TxtNaturezaOperacaoCompra,  BtnNaturezaOperacaoCompra,
                                         TxtNaturezaOperacaoTransferencia,  BtnNaturezaOperacaoTransferencia,
                                         TxtNaturezaOperacaoVenda,  BtnNaturezaOperacaoVenda,
                                         TxtNaturezaOperacaoDevolucao,  BtnNaturezaOperacaoDevolucao
            }.Contains(sender))
            {
                var buscaWindow = new NaturezaOperacaoListagem_Window();
                buscaWindow.ShowDialog();
                if (buscaWindow.Tag != null)
                {
                    var retorno = (NaturezaOperacao)buscaWindow.Tag;

                    if (new List<object>() { TxtNaturezaOperacaoCompra, BtnNaturezaOperacaoCompra }.Contains(sender))
                    {
                        // All four operation-nature lookups write to ConfiguracaoDfe, each chosen
                        // by its own text box and button pair.
                        viewModel.ConfiguracaoSelecionada.ConfiguracaoDfe.NaturezaOperacaoCompra = retorno;
                    }
                    else if (new List<object>() { TxtNaturezaOperacaoTransferencia, BtnNaturezaOperacaoTransferencia }.Contains(sender))
                    {
                        viewModel.ConfiguracaoSelecionada.ConfiguracaoDfe.NaturezaOperacaoTransferencia = retorno;
                    }
                    else if (new List<object>() { TxtNaturezaOperacaoVenda, BtnNaturezaOperacaoVenda }.Contains(sender))
                    {
                        viewModel.ConfiguracaoSelecionada.ConfiguracaoDfe.NaturezaOperacaoVenda = retorno;
                    }
                    else if (new List<object>() { TxtNaturezaOperacaoDevolucao, BtnNaturezaOperacaoDevolucao }.Contains(sender))
                    {
                        viewModel.ConfiguracaoSelecionada.ConfiguracaoDfe.NaturezaOperacaoDevolucao = retorno;
                    }
                }
            }
            else if (new List<object>() { TxtClienteConsumidor, BtnClienteConsumidor }.Contains(sender))
            {
                var buscaWindow = new PessoaListagem_Window();
                // The search type is set before the dialog opens, so the listing searches with the
                // Cliente type for the default consumer.
                buscaWindow._TipoDePessoaBusca = PessoaListagem_Window.TipoDePessoaBusca.Cliente;
                buscaWindow.ShowDialog();
                if (buscaWindow.Tag != null)
                {
                    viewModel.ConfiguracaoSelecionada.ConfiguracaoVenda.ClienteConsumidor = (Pessoa)buscaWindow.Tag;
                }
            }
            else if (new List<object>() { TxtCondicaoPagamentoVenda, BtnCondicaoPagamentoVenda }.Contains(sender))
            {
                var buscaWindow = new CondicaoPagamentoListagem_Window();
                buscaWindow.ShowDialog();
                if (buscaWindow.Tag != null)
                {
                    // The chosen payment condition becomes the sales default, in
                    // ConfiguracaoVenda.
                    viewModel.ConfiguracaoSelecionada.ConfiguracaoVenda.CondicaoPagamentoVenda = (CondicaoPagamento)buscaWindow.Tag;
                }
            }
            else if (new List<object>() { TxtObraPadrao, BtnObraPadrao }.Contains(sender))
            {
                var buscaWindow = new ObraListagem_Window();
                buscaWindow.ShowDialog();
                if (buscaWindow.Tag != null)
                {
                    // The chosen Obra becomes the default sales site, in ConfiguracaoVenda.
                    viewModel.ConfiguracaoSelecionada.ConfiguracaoVenda.ObraPadrao = (Obra)buscaWindow.Tag;
                }
            }

            // Every TextBox under PanelPrincipal that has a Text binding re-reads its source
            // value, so the shown text matches any value assigned above. This runs after every
            // call, even when no branch matched or the dialog returned nothing.
            foreach (var item in FuncoesDesktop.GetChildren<TextBox>(PanelPrincipal))
            {
                var textBoxBind = item.GetBindingExpression(TextBox.TextProperty);
                if (textBoxBind != null)
                    textBoxBind.UpdateTarget();
            }
        }
        
        /// <summary>
        /// Leaves without saving, using the same close-or-tab rule as a successful save. The
        /// request is ignored while the view model is busy, so a running command is not cut off by
        /// closing.
        /// </summary>
        private void BtnCancelar_Click(object sender, RoutedEventArgs e)
        {
            var viewModel = (Configuracao_ViewModel)this.DataContext;
            if (viewModel.IsBusy)
            {
                return;
            }

            if (Funcoes.IsNull(this.AbaUuid))
            {
                this.Close();
            }
            else
            {
                PantherTabs.Instancia.FecharAba(this.AbaUuid);
            }
        }
    }
}
