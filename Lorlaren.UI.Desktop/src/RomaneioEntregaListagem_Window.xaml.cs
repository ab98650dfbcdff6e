/*
 * Lists romaneios in a window bound to a RomaneioEntrega_ViewModel, and passes each of that view
 * model's commands through two handlers. AntesExecutarComando asks for confirmation or extra input
 * and may set ComandoCancelado. DepoisExecutarComando then reports failures, restores the
 * selection after a search, reruns the search after state changes and refreshes the DFe panel.
 * Register tabs opened from here are remembered in AbasAguardando, and closing one reruns the
 * search through AoFecharUmaAba. Printing loads data on a worker task and then hands it to report
 * classes to print, export to PDF, preview or email. Many handlers wrap their work in
 * FuncoesDesktop.ExecuteSafe.
 */
using MahApps.Metro.Controls;
using Lorlaren.Business;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Reports.ReportClass;
using Lorlaren.Tools;
using Lorlaren.UI.Desktop.Shared;
using Lorlaren.UI.ViewModel;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace Lorlaren.UI.Desktop.Window
{
    /// <summary>
    /// Interaction logic for RomaneioEntregaListagem_Window.xaml
    /// </summary>
    public partial class RomaneioEntregaListagem_Window : MetroWindow, IPantherWindow
    {
        #region VARIÁVEIS
        /// <summary>
        /// Id of the row that was selected when a search started. AntesExecutarComando saves it so
        /// that DepoisExecutarComando can select the same record in the new results. -1 means there
        /// is nothing to restore, and ids of 0 or less are never saved.
        /// </summary>
        long _RomaneioId = -1;
        #endregion


        #region CONSTRUTORES


        public RomaneioEntregaListagem_Window()
        {
            InitializeComponent();
        }
        #endregion

        #region Eventos

        /// <summary>
        /// This must run before any other handler. It creates the view model that every handler
        /// reads from DataContext, and the AbasAguardando list that BtnCadastrar_Click and
        /// AoFecharUmaAba use. Hooking the view model's before and after events here is what routes
        /// each command through the confirmation and result handlers below.
        /// </summary>
        public void OnInitialized(object sender, RoutedEventArgs e)
        {
            // The extra filter panel starts hidden; the BtnMaisFiltros branch of Button_Click
            // toggles it.
            PanelMaisFiltros.Visibility = Visibility.Collapsed;
            DataContext = new RomaneioEntrega_ViewModel();
            (DataContext as RomaneioEntrega_ViewModel).AntesExecutarComando += AntesExecutarComando;
            (DataContext as RomaneioEntrega_ViewModel).DepoisExecutarComando += DepoisExecutarComando;
            AbasAguardando = new List<string>();
            // AoFecharUmaAba is called with the identifier of the closed tab in
            // PantherEventArgs.Texto and uses it to tell this window's own tab apart from the tabs
            // it opened.
            PantherTabs.Instancia.AoFecharUmaAba += AoFecharUmaAba;
        }

        #endregion

        /// <summary>
        /// F5 takes the same path as clicking BtnCadastrar, but only when the view model reports
        /// PermiteSalvar. Because the sender is BtnCadastrar, a new, empty register tab opens.
        /// Handled is preset to true and reset to false for every other key, so those keep their
        /// normal handling.
        /// </summary>
        public void PantherPreviewKeyDown(object sender, KeyEventArgs e)
        {
            FuncoesDesktop.ExecuteSafe(() =>
            {
                RomaneioEntrega_ViewModel contexto = DataContext as RomaneioEntrega_ViewModel;
                e.Handled = true;
                if (e.Key == Key.F5 && contexto.PermiteSalvar)
                {
                    BtnCadastrar_Click(BtnCadastrar, e);
                }
                else
                    e.Handled = false;
            });
        }

        /// <summary>
        /// Identifier of this window's own tab, compared against the closed tab in AoFecharUmaAba.
        /// </summary>
        public string AbaUuid { get; set; }
        /// <summary>
        /// Identifiers of register tabs opened by BtnCadastrar_Click whose closing must refresh the
        /// list.
        /// </summary>
        public List<string> AbasAguardando { get; set; }

        /// <summary>
        /// When the closed tab is this window's own tab, the handler unsubscribes, so the container
        /// stops calling back into the closed window, and stops there. Otherwise the search reruns
        /// only when the closed tab is one still waited on. The identifier is then removed, so each
        /// opened tab triggers at most one refresh, and closing an unrelated tab does nothing.
        /// </summary>
        public void AoFecharUmaAba(object sender, EventArgs e)
        {
            if ((e as PantherEventArgs).Texto == AbaUuid)
            {
                PantherTabs.Instancia.AoFecharUmaAba -= AoFecharUmaAba;
                return;
            }
            FuncoesDesktop.ExecuteSafe(() =>
            {
                string uuid = (e as PantherEventArgs).Texto;
                if (AbasAguardando.Contains(uuid))
                {
                    (DataContext as RomaneioEntrega_ViewModel).PesquisarCommand.Execute(null);
                    AbasAguardando.Remove(uuid);
                }
            });
        }
        /// <summary>
        /// Rotina para preparar o sistema para execução dos commandos da classe base
        /// </summary>
        /// <param name="sender">Objeto que requisitou o evento</param>
        /// <param name="e">parametros do evento</param>
        private void AntesExecutarComando(object sender, EventArgs e)
        {
            // Runs before each view model command; the command is identified by comparing
            // ComandoExecutado with the view model's command properties. Any answer other than Yes
            // in a confirmation sets ComandoCancelado, which DepoisExecutarComando reads back so
            // that it does nothing. Commands without a branch here pass through untouched.
            RomaneioEntrega_ViewModel contexto = (RomaneioEntrega_ViewModel)sender;
            if (contexto.ComandoExecutado == contexto.PesquisarCommand)
            {
                // The selection is saved and then cleared, so the new results start unselected.
                // For example, a selected id 57 becomes _RomaneioId 57 and is restored after the
                // search. A null selection or an id of 0 leaves -1, which makes
                // DepoisExecutarComando pick the first row instead.
                _RomaneioId = -1;
                if (contexto.RomaneioSelecionado?.Id > 0)
                {
                    _RomaneioId = contexto.RomaneioSelecionado.Id;
                }
                contexto.RomaneioSelecionado = null;
            }
            else if (contexto.ComandoExecutado == contexto.ExcluirCommand)
            {
                // Deleting needs a saved record. With no selection, or Id 0, a warning is shown
                // and the command is cancelled, and the check below then skips the confirmation,
                // so only one dialog appears.
                if (contexto.RomaneioSelecionado == null || contexto.RomaneioSelecionado.Id == 0)
                {
                    LorlarenMessageBox.LorlarenBox.Show("Selecione um registro para continuar", "Nenhuma registro selecionado", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    contexto.ComandoCancelado = true;
                }

                if (!contexto.ComandoCancelado)
                {
                    contexto.ComandoCancelado = LorlarenMessageBox.LorlarenBox.Show("Você realmente deseja excluir este romaneio?", "Excluir", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes;
                }
            }
            else if (contexto.ComandoExecutado == contexto.FecharRomaneioCommand)
            {
                // Closing uses the same selection check, but returns at once. Once the user
                // confirms, every item whose sale line has no deposit must be given one before the
                // command goes on.
                if (contexto.RomaneioSelecionado == null || contexto.RomaneioSelecionado.Id == 0)
                {
                    LorlarenMessageBox.LorlarenBox.Show("Selecione um registro para continuar", "Nenhuma registro selecionado", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    contexto.ComandoCancelado = true;
                }

                if (contexto.ComandoCancelado)
                    return;

                contexto.ComandoCancelado = LorlarenMessageBox.LorlarenBox.Show("Você realmente deseja FECHAR este romaneio?", "Fechar Carga", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes;

                if (contexto.ComandoCancelado)
                    return;
                // Items are reloaded with CargaBusca.Simples so each VendaItem has its Deposito
                // filled in before the filter below. This connection is closed before any dialog
                // opens.
                List<RomaneioEntregaItem> itens;
                using (Conexao cn = new Conexao())
                {
                    itens = new RomaneioEntregaItemDal(cn).Listar(contexto.RomaneioSelecionado);

                    foreach (RomaneioEntregaItem item in itens)
                    {
                        item.VendaItem = new VendaItemDal(cn).Carregar(item.VendaItem.Id, CargaBusca.Simples);
                    }
                }


                // A Deposito that is null or has Id 0 both count as missing.
                List<RomaneioEntregaItem> itensSemDeposito = itens.Where(i => i.VendaItem.Deposito == null || i.VendaItem.Deposito.Id == 0).ToList();

                // Each item without a deposit gets its full sale line and its sale loaded on a new
                // connection. The stock listing window is then shown modally. If that window
                // closes with a null Tag, no stock was chosen and that item is skipped without
                // saving. A skipped item does not cancel closing the romaneio, because
                // contexto.ComandoCancelado is not changed in this loop.
                foreach (RomaneioEntregaItem item in itensSemDeposito)
                {
                    VendaItem_ViewModel vendacontexto = new VendaItem_ViewModel();
                    using (Conexao cn = new Conexao())
                    {
                        vendacontexto.VendaItemSelecionado = new VendaItemDal(cn).Carregar(item.VendaItem.Id, CargaBusca.Completa);
                        // The sale loaded with the line is replaced by a CargaBusca.Grade load,
                        // keyed by that sale's IdEmpresa and Id.
                        vendacontexto.VendaItemSelecionado.Venda = new VendaDal(cn).Carregar(vendacontexto.VendaItemSelecionado.Venda.IdEmpresa, vendacontexto.VendaItemSelecionado.Venda.Id, CargaBusca.Grade);
                    }
                    // Dispatcher.Invoke runs the delegate synchronously, so the ComandoCancelado
                    // value set inside it is already in place when the check below reads it.
                    Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                    {
                        EstoqueProdutoListagem_Window estoqueproduto = new EstoqueProdutoListagem_Window();
                        estoqueproduto.Title = string.Format("{0} - {1}", vendacontexto.VendaItemSelecionado.Produto.Id, vendacontexto.VendaItemSelecionado.Produto.Nome);
                        // When IsTinta is true, stock is looked up for BaseTinta rather than
                        // Produto. The quantity is preset to the line's SaldoEntregaPendente.
                        estoqueproduto.Produto = vendacontexto.VendaItemSelecionado.IsTinta ? vendacontexto.VendaItemSelecionado.BaseTinta : vendacontexto.VendaItemSelecionado.Produto;
                        estoqueproduto.Venda = vendacontexto.VendaItemSelecionado.Venda;
                        estoqueproduto.VendaItem = vendacontexto.VendaItemSelecionado;
                        estoqueproduto.Quantidade = vendacontexto.VendaItemSelecionado.SaldoEntregaPendente;
                        estoqueproduto.ShowDialog();
                        vendacontexto.ComandoCancelado = estoqueproduto.Tag == null;
                    }));

                    if (!vendacontexto.ComandoCancelado)
                    {
                        // Once stock is chosen, the sale-line view model saves through its own
                        // SalvarCommand, and then AguardarRespostaCommand is called on it.
                        vendacontexto.SalvarCommand.Execute(null);
                        vendacontexto.AguardarRespostaCommand();
                    }
                }
            }
            else if (contexto.ComandoExecutado == contexto.FaturarRomaneioCommand)
            {
                // Billing, putting in transit and finishing only ask for confirmation here; they
                // run no selection check before the question.
                contexto.ComandoCancelado = LorlarenMessageBox.LorlarenBox.Show("Você realmente deseja FATURAR este romaneio?", "Faturar Carga", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes;
            }
            else if (contexto.ComandoExecutado == contexto.EmTransitoRomaneioCommand)
            {
                contexto.ComandoCancelado = LorlarenMessageBox.LorlarenBox.Show("Você realmente deseja COLOCAR EM TRÂNSITO este romaneio?", "Colocar carga Em Transito", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes;
            }
            else if (contexto.ComandoExecutado == contexto.FinalizarRomaneioCommand)
            {
                contexto.ComandoCancelado = LorlarenMessageBox.LorlarenBox.Show("Você realmente deseja FINALZIAR este romaneio?", "Finalizar Carga", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes;
            }
            else if (contexto.ComandoExecutado == contexto.GerarDfesCommand)
            {
                // The question names EmpresaDfeSelecionada, which GerarDfeButton_Click preset and
                // the company selection panel lets the user change.
                contexto.ComandoCancelado = LorlarenMessageBox.LorlarenBox.Show($"Você realmente deseja gerar Dfe das vendas selecionadas para a empresa {contexto.EmpresaDfeSelecionada.Id} - {contexto.EmpresaDfeSelecionada.NomeFantasia}?", "Gerar Dfe", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes;
            }
            else if (contexto.ComandoExecutado == contexto.FinalizarDfesRomaneioCommand)
            {
                // The question is asked only when the romaneio is not yet Finalizado. For a
                // Finalizado romaneio the command goes ahead without asking.
                if (contexto.RomaneioSelecionado.Status != RomaneioStatus.Finalizado)
                    contexto.ComandoCancelado = LorlarenMessageBox.LorlarenBox.Show($"Você realmente deseja finalizar a emissão de DFE do romaneio {contexto.RomaneioSelecionado.Id}?{Environment.NewLine}O mesmo irá para *EM TRÂNSITO* mas ainda será possível gerar DFE dos itens pendentes.", "Finalizar Emissão Dfe Romaneio", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes;
            }
        }

        /// <summary>
        /// Rotina para tratar os comandos executados
        /// </summary>
        private void DepoisExecutarComando(object sender, EventArgs e)
        {
            // Runs after each command. A cancelled command does nothing, and a failed one shows
            // RespostaComando and stops. For a successful command, the branch is chosen by
            // comparing ComandoExecutado with the command properties.
            RomaneioEntrega_ViewModel contexto = (RomaneioEntrega_ViewModel)sender;

            if (contexto.ComandoCancelado)
                return;

            if (!contexto.Sucesso)
            {
                LorlarenMessageBox.LorlarenBox.Show(contexto.RespostaComando, "Ação não executada", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }
            if (contexto.ComandoExecutado == contexto.PesquisarCommand)
            {
                // Find returns null when the saved id is no longer in the new results, for example
                // after a delete, which leaves nothing selected. With no saved id the first row is
                // selected, and empty results leave the selection null, as AntesExecutarComando
                // left it.
                if (_RomaneioId != -1)
                {
                    contexto.RomaneioSelecionado = contexto.Romaneios.Find(x => x.Id == _RomaneioId);
                }
                else if (contexto.Romaneios.Any())
                {
                    contexto.RomaneioSelecionado = contexto.Romaneios.First();
                }
                // The detail panel closes after every search; a double click on the grid reopens
                // it and loads the items of the current row.
                Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                {
                    PanelDetalhes.IsOpen = false;
                }));
            }
            else if (new ICommand[] { contexto.ExcluirCommand, contexto.FecharRomaneioCommand, contexto.FaturarRomaneioCommand, contexto.EmTransitoRomaneioCommand, contexto.FinalizarRomaneioCommand }.Contains(contexto.ComandoExecutado))
            {
                // Commands that change a romaneio rerun the search. That search goes through both
                // handlers again, so the record that was selected is found and selected again.
                contexto.PesquisarCommand.Execute(null);
            }
            else if (new ICommand[] { contexto.OcorrenciaCommand }.Contains(contexto.ComandoExecutado))
            {
                Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                {
                    // The occurrence register tab receives the view model's Tag as its parameter.
                    PantherTabs.Instancia.AbrirAba(typeof(OcorrenciaCadastro_Window), null, contexto.Tag, true);
                }));

            }

            // This block sits outside the chain above, so it runs after every successful DFe
            // command. Totals are recalculated first. The company panel is hidden when no DFe
            // sales remain, for example after DFes were generated for every listed sale, or after
            // FinalizarDfesRomaneioCommand. Generating also shows RespostaComando, even on
            // success.
            if (contexto.ComandoExecutado == contexto.GerarDfesCommand || contexto.ComandoExecutado == contexto.FinalizarDfesRomaneioCommand)
            {
                Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                {
                    DoCalcularTotalRomaneioDfe();
                }));

                if (contexto.RomaneioVendasDfe.Count() == 0 || contexto.ComandoExecutado == contexto.FinalizarDfesRomaneioCommand)
                {
                    Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                    {
                        ChildEmpresaSelecao.Visibility = Visibility.Hidden;
                        ChildEmpresaSelecao.IsOpen = false;
                    }));
                }
                if (contexto.ComandoExecutado == contexto.GerarDfesCommand)
                {
                    LorlarenMessageBox.LorlarenBox.Show(contexto.RespostaComando, "DFE - Romaneio", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
            }


        }



        /// <summary>
        /// Delete clears the filter bound to the focused control: company, status, person or
        /// product. F3 opens the same lookup as a click, and Ctrl+Enter moves into the result grid.
        /// Handled is preset to true and reset to false for all other keys.
        /// </summary>
        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            FuncoesDesktop.ExecuteSafe(() =>
            {
                RomaneioEntrega_ViewModel contexto = DataContext as RomaneioEntrega_ViewModel;
                e.Handled = true;
                if (e.Key == Key.Delete && sender == CmbEmpresa)
                {
                    contexto.FiltroEmpresa = null;
                }
                else if (e.Key == Key.Delete && sender == CmbStatus)
                {
                    contexto.FiltroStatus = null;
                }
                else if (e.Key == Key.Delete && sender == TxtPessoa)
                {
                    contexto.FiltroPessoa = null;
                }
                else if (e.Key == Key.Delete && sender == TxtProduto)
                {
                    contexto.FiltroProduto = null;
                }
                else if (e.Key == Key.F3)
                {
                    // The same sender is forwarded, so F3 on TxtPessoa or TxtProduto opens that
                    // lookup. For other senders no branch in Button_Click matches and nothing
                    // happens.
                    Button_Click(sender, e);
                }
                else if (e.Key == Key.Return && e.KeyboardDevice.Modifiers == ModifierKeys.Control && GradeResultado.Items.Count > 0)
                {
                    // The first row is selected when none is, which keeps SelectedIndex valid for
                    // building the current cell in the first column. Focus plus BeginEdit and
                    // CommitEdit then place the cursor on that cell.
                    if (GradeResultado.SelectedItem == null)
                    {
                        GradeResultado.SelectedItem = GradeResultado.Items[0];
                    }
                    GradeResultado.Focus();
                    GradeResultado.CurrentCell = new DataGridCellInfo(GradeResultado.Items[GradeResultado.SelectedIndex], GradeResultado.Columns[0]);
                    GradeResultado.BeginEdit();
                    GradeResultado.CommitEdit();
                }
                else
                    e.Handled = false;
            });
        }
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            FuncoesDesktop.ExecuteSafe(() =>
            {
                RomaneioEntrega_ViewModel contexto = DataContext as RomaneioEntrega_ViewModel;
                if (sender == BtnMaisFiltros)
                {
                    // The toggle reads the panel's current IsVisible. The icon kind and the label
                    // switch between two fixed values to match.
                    bool maisfiltros = !PanelMaisFiltros.IsVisible;
                    PanelMaisFiltros.Visibility = maisfiltros ? Visibility.Visible : Visibility.Collapsed;
                    ImageMaisMenosFiltros.Kind = maisfiltros ? (MaterialDesignThemes.Wpf.PackIconKind)4528 : (MaterialDesignThemes.Wpf.PackIconKind)5240;
                    TextMaisMenosFiltros.Text = maisfiltros ? "Menos Filtros" : "Mais Filtros";
                }

                else if (sender == TxtPessoa || sender == BtnPessoa)
                {
                    // Lookup windows return the chosen record in Tag. A null Tag, meaning the
                    // window closed without a choice, leaves the current filter unchanged.
                    PessoaListagem_Window window = new PessoaListagem_Window();
                    window.ShowDialog();
                    if (window.Tag != null)
                    {
                        contexto.FiltroPessoa = (Pessoa)window.Tag;
                    }
                }
                else if (sender == TxtProduto || sender == BtnProduto)
                {
                    ProdutoListagem_Window window = new ProdutoListagem_Window();
                    window.ShowDialog();
                    if (window.Tag != null)
                    {
                        contexto.FiltroProduto = (Produto)window.Tag;
                    }

                }
                else if (sender == BtnImprimir)
                {
                    // The menu items of this context menu are handled by MenuImprimir_Click.
                    BtnImprimir.ContextMenu.IsOpen = true;
                }
            });
        }
        /// <summary>
        /// Handles the new, alter and view buttons and the F5 shortcut. The enabled and visible
        /// check reads BtnCadastrar whatever the sender is, so when that button is hidden or
        /// disabled, altering and viewing are blocked too. Alter and view pass the selected
        /// romaneio and new passes null. The opened tab's identifier is kept so that closing it
        /// refreshes the list.
        /// </summary>
        private void BtnCadastrar_Click(object sender, RoutedEventArgs e)
        {
            FuncoesDesktop.ExecuteSafe(() =>
            {
                if (!BtnCadastrar.IsEnabled || !BtnCadastrar.IsVisible)
                    return;
                RomaneioEntrega_ViewModel contexto = DataContext as RomaneioEntrega_ViewModel;
                RomaneioEntrega romaneioSelecionado = null;
                if (sender == BtnAlterar || sender == BtnVisualizar)
                {
                    romaneioSelecionado = contexto.RomaneioSelecionado;
                    if (romaneioSelecionado == null || romaneioSelecionado.Id == 0)
                    {
                        LorlarenMessageBox.LorlarenBox.Show("Selecione um registro para continuar", "Nenhum registro selecionado", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        return;
                    }
                    // Only a romaneio with status Fechado can be altered; viewing has no status
                    // limit.
                    if (sender == BtnAlterar && romaneioSelecionado.Status != RomaneioStatus.Fechado)
                    {
                        LorlarenMessageBox.LorlarenBox.Show("Não é possivel alterar um romaneio de entrega com status \"" + romaneioSelecionado.Status.GetEnumDescription() + "\".", "Alterar romaneio de entrega", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        return;
                    }
                }

                string uuid = PantherTabs.Instancia.AbrirAba(typeof(RomaneioEntregaCadastro_Window), null, romaneioSelecionado);
                AbasAguardando.Add(uuid);
                PanelDetalhes.IsOpen = false;
            });
        }
        private void BtnSelecionar_Click(object sender, RoutedEventArgs e)
        {
            FuncoesDesktop.ExecuteSafe(() =>
            {
                RomaneioEntrega selecionado = (DataContext as RomaneioEntrega_ViewModel).RomaneioSelecionado;
                if (selecionado == null || selecionado.Id == 0)
                {
                    LorlarenMessageBox.LorlarenBox.Show("Selecione um registro para continuar", "Nenhuma registro selecionada", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }
                // When this window is used as a picker, the caller reads the chosen record from
                // Tag after Close. BtnSair_Click closes with a null Tag to mean no choice.
                Tag = selecionado;
                Close();
            });
        }
        private void GradeResultado_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            FuncoesDesktop.ExecuteSafe(() =>
            {
                RomaneioEntrega_ViewModel contexto = DataContext as RomaneioEntrega_ViewModel;
                // While the panel is open, a double click does nothing; a change of selection
                // reloads the items instead.
                if (PanelDetalhes.IsOpen)
                    return;
                PanelDetalhes.IsOpen = true;
                contexto.CarregarItensCommand.Execute(null);
            });
        }
        private void GradeResultado_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            FuncoesDesktop.ExecuteSafe(() =>
            {
                RomaneioEntrega_ViewModel contexto = DataContext as RomaneioEntrega_ViewModel;
                if (PanelDetalhes.IsOpen)
                {
                    contexto.CarregarItensCommand.Execute(null);
                }
            });
        }
        private void MenuImprimir_Click(object sender, RoutedEventArgs e)
        {
            FuncoesDesktop.ExecuteSafe(async () =>
            {
                RomaneioEntrega_ViewModel contexto = DataContext as RomaneioEntrega_ViewModel;
                // Nothing happens while the view model is busy or editing. The print action comes
                // from FuncoesDesktop.GetAcaoRelatorio, and Nenhuma stops here.
                if (contexto.IsBusy || contexto.IsEditando)
                    return;
                if (contexto.RomaneioSelecionado == null)
                {
                    LorlarenMessageBox.LorlarenBox.Show("Nenhuma romaneio selecionada para impressão", "Comando não executado", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }
                AcaoRelatorio acao = FuncoesDesktop.GetAcaoRelatorio();
                if (acao == AcaoRelatorio.Nenhuma)
                {
                    return;
                }
                // The placeholder is replaced inside the task. IsBusy is set on the worker thread
                // and cleared once loading ends, so the busy check above rejects a second print in
                // the meantime.
                RomaneioEntrega _romaneioEntrega = new RomaneioEntrega();
                await Task.Run(() =>
                {
                    contexto.IsBusy = true;
                    FuncoesDesktop.ExecuteSafe(() =>
                    {
                        using (Conexao cn = new Conexao())
                        {
                            if (sender == MenuImprimirRomaneio || sender == MenuImprimirPedidoVenda)
                            {
                                // Each distinct sale, matched by the pair Id and IdEmpresa, is
                                // loaded once with its client and address, and every item then
                                // points to that shared instance. For example, five items drawn
                                // from two sales cause two sale loads. Items pending return are
                                // then listed for each client and appended to
                                // ItensPendentesDevolucaoProxy.
                                _romaneioEntrega = new RomaneioEntregaDal(cn).Carregar(contexto.RomaneioSelecionado.Id, CargaBusca.Completa);
                                List<Venda> vendas = new List<Venda>();
                                foreach (RomaneioEntregaItem item in _romaneioEntrega.Itens)
                                {
                                    if (!vendas.Exists(v => v.Id == item.VendaItem.Venda.Id && v.IdEmpresa == item.VendaItem.Venda.IdEmpresa))
                                    {
                                        Venda venda = new VendaDal(cn).Carregar(item.VendaItem.Venda.IdEmpresa, item.VendaItem.Venda.Id);
                                        venda.Cliente = new PessoaDal(cn).Carregar(venda.Cliente.Id, CargaBusca.Completa);
                                        venda.ClienteEndereco = new PessoaEnderecoDal(cn).Carregar(venda.ClienteEndereco.Id, CargaBusca.Completa);
                                        vendas.Add(venda);
                                    }
                                    item.VendaItem.Venda = vendas.Find(v => v.Id == item.VendaItem.Venda.Id && v.IdEmpresa == item.VendaItem.Venda.IdEmpresa);
                                }
                                foreach(var pessoa in vendas.Select(x => x.Cliente).Distinct().ToList())
                                {
                                    var itens = new RomaneioEntregaDal(cn).ListarItensPendentesDevolucao(pessoa);
                                    if(itens.Count > 0)
                                    {
                                        _romaneioEntrega.ItensPendentesDevolucaoProxy.AddRange(itens);
                                    }
                                }
                                

                            }
                            else if (sender == MenuImprimirListagemSeparacao)
                            {
                                // The view model's selected romaneio is replaced by its full load.
                                // The copy printed for the separation listing merges items that
                                // share product, deposit and lote by adding their Quantidade. For
                                // example, quantities 3 and 4 of product 10 from deposit 2 with
                                // the same lote give one item of 7. Every item needs a non-null
                                // Deposito here, because the match reads Deposito.Id.
                                contexto.RomaneioSelecionado = new RomaneioEntregaDal(cn).Carregar(contexto.RomaneioSelecionado.Id, CargaBusca.Completa);
                                _romaneioEntrega = new RomaneioEntrega(contexto.RomaneioSelecionado);
                                _romaneioEntrega.Itens = new List<RomaneioEntregaItem>();
                                foreach (var item in contexto.RomaneioSelecionado.Itens)
                                {
                                    RomaneioEntregaItem itemagrupado = _romaneioEntrega.Itens.Find(i => i.VendaItem.Produto.Id == item.VendaItem.Produto.Id && i.VendaItem.Deposito.Id == item.VendaItem.Deposito.Id && i.VendaItem.Lote == item.VendaItem.Lote);
                                    if (itemagrupado != null)
                                    {
                                        itemagrupado.Quantidade = itemagrupado.Quantidade + item.Quantidade;
                                    }
                                    else
                                    {
                                        itemagrupado = new RomaneioEntregaItem(item);
                                        _romaneioEntrega.Itens.Add(itemagrupado);
                                    }
                                }
                            }
                        }
                    });

                    contexto.IsBusy = false;
                });

                if (sender == MenuImprimirPedidoVenda)
                {
                    // The sales-order print drops the items of fiscal sales. When none remain, the
                    // user is told to print the invoice instead and no report runs.
                    _romaneioEntrega.Itens.RemoveAll(i => i.VendaItem.Venda.IsFiscal);
                    if (!_romaneioEntrega.Itens.Any())
                    {
                        LorlarenMessageBox.LorlarenBox.Show("Nenhum item para imprimir. Imprima a nota fiscal", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return;
                    }
                }
                // ExportarPdf asks for a save path, and an empty answer stops before printing.
                // EnviarEmail gets a new path named after the romaneio id. After printing,
                // Visualizar opens a preview tab from PathPrepared. Email opens a tab with the
                // exported file attached; the :N0 format writes the id with the current culture's
                // group separators, for example 1234 as 1,234 in en-US.
                using (RomaneioEntregaRpt relatorio = new RomaneioEntregaRpt())
                {
                    if (acao == AcaoRelatorio.ExportarPdf)
                    {
                        relatorio.PathExportar = FuncoesDesktop.SalvarArquivo("PDF");
                        if (Funcoes.IsNull(relatorio.PathExportar)) return;
                    }
                    else if (acao == AcaoRelatorio.EnviarEmail)
                    {
                        relatorio.PathExportar = FuncoesDesktop.GetNovoPathPdfEmail($"RomaneioEntrega_{contexto.RomaneioSelecionado.Id}");
                    }
                    relatorio.Acao = acao;
                    if (sender == MenuImprimirRomaneio)
                    {
                        relatorio.ImprimirRomaneio(_romaneioEntrega);
                    }
                    else if (sender == MenuImprimirListagemSeparacao)
                    {
                        relatorio.ImprimirListagemSeparacao(_romaneioEntrega);
                    }
                    else if(sender == MenuImprimirPedidoVenda)
                    {
                        relatorio.ImprimirPedidosVenda(_romaneioEntrega);
                    }

                    if (relatorio.Acao == AcaoRelatorio.Visualizar)
                    {
                        PantherTabs.Instancia.AbrirAba(typeof(VisualizadorRelatorio_Window), $"RomaneioEntrega {contexto.RomaneioSelecionado.Id} - Impressão", relatorio.PathPrepared);
                    }
                    else
                    if (acao == AcaoRelatorio.EnviarEmail)
                    {
                        Email_Window.AtributosEnvioEmail atributosEmail = new Email_Window.AtributosEnvioEmail();
                        atributosEmail.Assunto = $"[{Sessao.Current.Acesso.Empresa.NomeFantasia}] RomaneioEntrega No. {contexto.RomaneioSelecionado.Id:N0}";
                        atributosEmail.Anexos = new List<string>() { relatorio.PathExportar };
                        PantherTabs.Instancia.AbrirAba(typeof(Email_Window), $"Enviar Email - RomaneioEntrega No. {contexto.RomaneioSelecionado.Id:N0}", atributosEmail);
                    }
                }
            });
        }
        private void BtnSair_Click(object sender, RoutedEventArgs e)
        {
            FuncoesDesktop.ExecuteSafe(() =>
            {
                Tag = null;
                Close();
            });
        }


        /// <summary>
        /// Prints each checked sale in RomaneioVendas with VendaRpt, passing a copy of the romaneio
        /// cut down to that sale's items. The romaneio is reloaded for every sale because RemoveAll
        /// trims the loaded copy. For a romaneio holding sales 1, 2 and 3, the print of sale 2
        /// keeps only the items of sale 2.
        /// </summary>
        private void BtnImprimirVenda_Click(object sender, RoutedEventArgs e)
        {
            RomaneioEntrega_ViewModel contexto = DataContext as RomaneioEntrega_ViewModel;
            if (contexto.IsBusy)
                return;
            List<Venda> selecionados = contexto.RomaneioVendas.Where(x => x.IsSelecionadoProxy).ToList();

            if (!selecionados.Any())
            {
                LorlarenMessageBox.LorlarenBox.Show("Selecione ao menos um registro para continuar", "Nenhum registro selecionada", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            AcaoRelatorio acao = FuncoesDesktop.GetAcaoRelatorio();
            if (acao == AcaoRelatorio.Nenhuma)
            {
                return;
            }

            RomaneioEntrega _romaneioEntrega = new RomaneioEntrega();
            Venda venda = new Venda();
            string pathPdf = string.Empty;
            List<string> pathsPdf = new List<string>();
            FuncoesDesktop.ExecuteSafe(async () =>
            {
                await Task.Run(() =>
                {
                    contexto.IsBusy = true;

                    FuncoesDesktop.ExecuteSafe(() =>
                    {
                        using (Conexao cn = new Conexao())
                        {
                            using (VendaRpt rel = new VendaRpt())
                            {
                                foreach (Venda vendaSelecionada in selecionados)
                                {
                                    Venda _venda = new VendaDal(cn).Carregar(vendaSelecionada.IdEmpresa, vendaSelecionada.Id);
                                    _romaneioEntrega = new RomaneioEntregaDal(cn).Carregar(contexto.RomaneioSelecionado.Id, CargaBusca.Completa);
                                    
                                    _romaneioEntrega.Itens.RemoveAll(x => x.VendaItem.Venda.Id != _venda.Id);

                                    // Keeps the chosen action so the preview check below can use
                                    // it for each sale.
                                    AcaoRelatorio _acao = acao;
                                    if (acao == AcaoRelatorio.ExportarPdf)
                                    {
                                        rel.PathExportar = FuncoesDesktop.SalvarArquivo("PDF", vendaSelecionada.Id.ToString());
                                        // This return leaves the whole worker delegate, so
                                        // cancelling the save dialog for one sale also skips every
                                        // sale after it.
                                        if (Funcoes.IsNull(rel.PathExportar)) return;
                                        rel.Acao = AcaoRelatorio.ExportarPdf | AcaoRelatorio.ExportarPdf;
                                    }
                                    else if (acao == AcaoRelatorio.EnviarEmail)
                                    {
                                        // A new path is made when there is none yet or when more
                                        // than one sale is checked, so a single sale yields
                                        // exactly one attachment. The email tab opens once, after
                                        // the last checked sale. It attaches every path collected
                                        // and addresses each client's Email, joined with
                                        // semicolons.
                                        if (string.IsNullOrEmpty(pathPdf) || selecionados.Count > 1)
                                        {
                                            rel.PathExportar = pathPdf = FuncoesDesktop.GetNovoPathPdfEmail($"Pedidos_{_romaneioEntrega.Id}");
                                            pathsPdf.Add(pathPdf);
                                        }
                                        rel.Acao = AcaoRelatorio.ExportarPdf | AcaoRelatorio.ExportarPdf;
                                    }
                                    else if (acao == AcaoRelatorio.Imprimir || acao == AcaoRelatorio.Visualizar)
                                    {
                                        rel.Acao = acao;
                                    }

                                    // A sale is printed only when it has lines.
                                    List<VendaItem> itens = new VendaItemDal(cn).Listar(venda: vendaSelecionada);
                                    if (itens.Any())
                                    {
                                        rel.Imprimir(_venda, _romaneioEntrega);
                                    }
                                    // A preview tab opens for each sale.
                                    if (_acao == AcaoRelatorio.Visualizar)
                                    {
                                        PantherTabs.Instancia.AbrirAba(typeof(VisualizadorRelatorio_Window), $"Venda {vendaSelecionada.Id} - Impressão", rel.PathPrepared);
                                    }
                                    else
                                    if (acao == AcaoRelatorio.EnviarEmail && selecionados.IndexOf(vendaSelecionada) == (selecionados.Count - 1))
                                    {
                                        Email_Window.AtributosEnvioEmail atributosEmail = new Email_Window.AtributosEnvioEmail();
                                        atributosEmail.Assunto = $"[{Sessao.Current.Acesso.Empresa.NomeFantasia}] Pedidos No. RE {_romaneioEntrega.Id}";
                                        atributosEmail.Destinatario = string.Join(";", selecionados.Select(x => x.Cliente.Email));
                                        atributosEmail.Anexos = new List<string>(pathsPdf);
                                        PantherTabs.Instancia.AbrirAba(typeof(Email_Window), $"Enviar Email - Pedidos No. RE {_romaneioEntrega.Id}", atributosEmail);
                                    }
                                }
                            }

                        }
                    });

                    contexto.IsBusy = false;
                });
            });
        }

        private void GradeVendas_KeyDown(object sender, KeyEventArgs e)
        {
            RomaneioEntrega_ViewModel contexto = (RomaneioEntrega_ViewModel)DataContext;
            if (contexto.IsBusy)
                return;
            // Space toggles the checked flag of the current sale row; this is ignored while the
            // view model is busy.
            if (e.Key == Key.Space && contexto.RomaneioVendaSelecionada != null)
            {
                contexto.RomaneioVendaSelecionada.IsSelecionadoProxy = !contexto.RomaneioVendaSelecionada.IsSelecionadoProxy;
            }

        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            (DataContext as RomaneioEntrega_ViewModel).RomaneioVendas.ForEach(
                m =>
                {
                    // The header checkbox copies its own state to every sale row.
                    m.IsSelecionadoProxy = (sender as CheckBox).IsChecked.Value;
                }
            );
        }

        private void GerarDfeButton_Click(object sender, RoutedEventArgs e)
        {
            // Status and IsDfesGerados are read from a fresh load rather than from the grid row.
            // DFes can be generated only for a romaneio that is Finalizado or EmTransito and does
            // not have them yet.
            if (this.DataContext is RomaneioEntrega_ViewModel contexto)
            {
                if (contexto.IsBusy)
                    return;

                if (contexto.RomaneioSelecionado == null)
                {
                    LorlarenMessageBox.LorlarenBox.Show("Selecione um registro para continuar", "Nenhum registro selecionado", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }

                using (Conexao cn = new Conexao())
                {
                    var resultado = new RomaneioEntregaDal(cn).Carregar(contexto.RomaneioSelecionado.Id, CargaBusca.Completa);

                    if (resultado.Status != RomaneioStatus.Finalizado && resultado.Status != RomaneioStatus.EmTransito)
                    {
                        LorlarenMessageBox.LorlarenBox.Show($"Não é possível gerar DFes de um romaneio com status \"" + contexto.RomaneioSelecionado.Status.GetEnumDescription() + "\"", "Erro ao processar", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        return;
                    }

                    if (resultado.IsDfesGerados)
                    {
                        LorlarenMessageBox.LorlarenBox.Show("Os DFes desse romaneio já foram gerados", "Erro ao processar", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        return;
                    }
                }

                // The DFe proxies are built first. The company is then preset to the one whose Id
                // matches the romaneio's IdEmpresa, or to null when EmpresasDfe has no match, and
                // the selection panel opens.
                contexto.GerarProxysDfeCommand.Execute(null);
                contexto.EmpresaDfeSelecionada = contexto.EmpresasDfe.FirstOrDefault(x => x.Id == contexto.RomaneioSelecionado.IdEmpresa);
                ChildEmpresaSelecao.IsOpen = true;
                ChildEmpresaSelecao.Visibility = Visibility.Visible;
            }
        }

        private void CheckBoxVenda_Checked(object sender, RoutedEventArgs e)
        {
            // The header checkbox marks every DFe row when the list exists; totals are
            // recalculated either way.
            if ((this.DataContext as RomaneioEntrega_ViewModel).RomaneioVendasDfe != null)
            {
                (this.DataContext as RomaneioEntrega_ViewModel).RomaneioVendasDfe.ForEach(
                    m =>
                    {
                        m.IsDestacadoProxy = (sender as CheckBox).IsChecked.Value;
                    }
                );
            }
            DoCalcularTotalRomaneioDfe();
        }

        /// <summary>
        /// Adds up the Total of the marked DFe sales, split by IsFiscal. For example, marked fiscal
        /// sales of 100 and 50 and a marked non-fiscal sale of 30 give 150 and 30. While the view
        /// model is busy it does nothing, and the previous totals stay.
        /// </summary>
        private void DoCalcularTotalRomaneioDfe()
        {
            if (this.DataContext is RomaneioEntrega_ViewModel contexto)
            {
                if (contexto.IsBusy)
                    return;

                contexto.TotalProgramadoSelecionado = contexto.RomaneioVendasDfe.Where(x => x.IsDestacadoProxy && x.IsFiscal).Sum(x => x.Total);
                contexto.TotalNaoProgramadoSelecionado = contexto.RomaneioVendasDfe.Where(x => x.IsDestacadoProxy && !x.IsFiscal).Sum(x => x.Total);
            }
        }

        private void CheckBoxGridDfe_Checked(object sender, RoutedEventArgs e)
        {
            // Each row checkbox recalculates the totals for the new marking.
            DoCalcularTotalRomaneioDfe();
        }
        /// <summary>
        /// Closing the company panel clears the DFe list and both totals. While the view model is
        /// busy nothing is cleared, so a running command keeps its data.
        /// </summary>
        private void ChildEmpresaSelecao_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            RomaneioEntrega_ViewModel contexto = this.DataContext as RomaneioEntrega_ViewModel;

            if (contexto == null || contexto.IsBusy)
                return;

            contexto.RomaneioVendasDfe.Clear();
            contexto.TotalNaoProgramadoSelecionado = 0;
            contexto.TotalProgramadoSelecionado = 0;
        }
    }
}
