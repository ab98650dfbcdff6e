/*
 * Code-behind for a window that creates and edits a Dfe, either of own emission or from a third
 * party, driving a view model through its command hooks. OnInitialized reads
 * PantherTabs.Instancia.LastTag to choose DfePropria_ViewModel or DfeTerceiro_ViewModel, makes it
 * the DataContext, subscribes AntesExecutarComando and DepoisExecutarComando and sets controls for
 * that kind. Before a command runs, the before hook asks the user for confirmation or input, puts
 * that input in the view model's Tag and sets ComandoCancelado to stop it. After a command, the
 * after hook reports the result, rebuilds the grids, opens child tabs and often runs a follow-up
 * command, which raises both hooks again. Shared state is indiceatual, which restores the product
 * grid selection after a rebuild, and AbasAguardando with _UltimoComando, which tie a closed child
 * tab back to the action that opened it.
 */
using Lorlaren.Business;
using Lorlaren.Core;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Reports.ReportClass;
using Lorlaren.Tools;
using Lorlaren.UI.Desktop.Shared;
using Lorlaren.UI.ViewModel;
using LorlarenMessageBox;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using ComboBox = System.Windows.Controls.ComboBox;
using MenuItem = System.Windows.Controls.MenuItem;
using TextBox = System.Windows.Controls.TextBox;

namespace Lorlaren.UI.Desktop.Window
{
    /// <summary>
    /// Interação lógica para DfeCadastro_Window.xam
    /// </summary>
    public partial class DfeCadastro_Window : MahApps.Metro.Controls.MetroWindow, IPantherWindow
    {
        /// <summary>
        /// Index of the product grid row to reselect after the grid is rebuilt.
        /// AntesExecutarComando stores it before altering or removing an item, and
        /// DepoisExecutarComando uses it only while it is below the row count. It starts at 0, so
        /// the first row is selected until a row is stored.
        /// </summary>
        private int indiceatual = 0;

        /// <summary>
        /// Only loads the XAML. The view model depends on the tab tag, so it is built later in
        /// OnInitialized.
        /// </summary>
        public DfeCadastro_Window() => InitializeComponent();

        // Variáveis
        private object _UltimoComando { get; set; }

        // Eventos
        public void OnInitialized(object sender, RoutedEventArgs e)
        {
            // Stays null unless LastTag is a Dfe. The later block that reads it repeats that same
            // type test, so it is always set wherever it is read.
            Core.Model.Dfe dfeEntradaLigacao = null;
            // Typed as the shared base, so the rest of the method works the same for both kinds of
            // document.
            Dfe_ViewModel contexto;
            // LastTag must be a Dfe (open or prefill a document) or a bool (start empty, true
            // meaning own emission). Any other value, including null, throws, and the window gets
            // no view model.
            if (PantherTabs.Instancia.LastTag is Core.Model.Dfe)
            {
                dfeEntradaLigacao = (Core.Model.Dfe)PantherTabs.Instancia.LastTag;
                // The document's EmissaoPropria flag picks the view model: false gives
                // DfeTerceiro_ViewModel, true gives DfePropria_ViewModel.
                contexto = !dfeEntradaLigacao.EmissaoPropria ? (Dfe_ViewModel)new DfeTerceiro_ViewModel() : new DfePropria_ViewModel();
            }
            else if (PantherTabs.Instancia.LastTag is bool)
            {
                // The tag is known to be a bool here, so the null fallback never applies. A true
                // value gives DfePropria_ViewModel and false gives DfeTerceiro_ViewModel.
                contexto = !((PantherTabs.Instancia.LastTag as bool?) ?? false) ? (Dfe_ViewModel)new DfeTerceiro_ViewModel() : new DfePropria_ViewModel();
            }
            else
                throw new ArgumentException("Valor de \"LastTag\" inválido");

            // The hooks are attached before any command runs, so the commands executed just below
            // go through the same before and after handling as ones the user triggers.
            contexto.AntesExecutarComando += AntesExecutarComando;
            contexto.DepoisExecutarComando += DepoisExecutarComando;

            // Bindings in the XAML resolve against this view model from here on. Every other
            // handler casts DataContext back to it.
            this.DataContext = contexto;

            // Only a Dfe tag carries a document to act on. With a bool tag the view model stays as
            // newly built.
            if (PantherTabs.Instancia.LastTag is Core.Model.Dfe)
            {
                // Adicionar item quando for ligação de entrada
                if (dfeEntradaLigacao.Id == 0)
                {
                    // An Id of 0 means a document not yet saved. It goes straight into editing
                    // mode and is passed to InicializarObjetosCommand as the selected document.
                    // The after hook then runs numbering for own documents or tax presumption for
                    // third-party ones.
                    contexto.IsEditando = true;
                    contexto.DfeSelecionado = dfeEntradaLigacao;
                    contexto.InicializarObjetosCommand.Execute(null);
                }
                else if (PantherTabs.Instancia.LastTag2 is bool && (bool)PantherTabs.Instancia.LastTag2)
                {
                    // A saved document is loaded only when LastTag2 is true. The document goes in
                    // Tag, the slot CarregarDfeCommand reads, and the after hook then runs
                    // InicializarObjetosCommand on the loaded document.
                    contexto.Tag = dfeEntradaLigacao;
                    contexto.CarregarDfeCommand.Execute(null);
                }
            }

            // Columns are shown or hidden once, from the emission kind fixed at creation. Own
            // emission shows only the description column; the other item columns and atendimento
            // buttons below appear only for third-party documents.
            GrdItemProdutoDescricao.Visibility = contexto.IsEmissaoPropria ? Visibility.Visible : Visibility.Collapsed;
            GrdItemProdutoNome.Visibility = contexto.IsNotEmissaoPropria ? Visibility.Visible : Visibility.Collapsed;
            GrdItemValorUnitario2.Visibility = contexto.IsNotEmissaoPropria ? Visibility.Visible : Visibility.Collapsed;
            GrdItemValorUnitario_1_2.Visibility = contexto.IsNotEmissaoPropria ? Visibility.Visible : Visibility.Collapsed;
            GrdItemTotal2.Visibility = contexto.IsNotEmissaoPropria ? Visibility.Visible : Visibility.Collapsed;
            GrdItemTotalGeral.Visibility = contexto.IsNotEmissaoPropria ? Visibility.Visible : Visibility.Collapsed;
            GrdItemParcial.Visibility = contexto.IsNotEmissaoPropria ? Visibility.Visible : Visibility.Collapsed;
            GrdItemParcialAtendimento.Visibility = contexto.IsNotEmissaoPropria ? Visibility.Visible : Visibility.Collapsed;

            // The conversion columns follow the same rule and appear only when the document is not
            // of own emission.
            GrdItemConversao.Visibility = contexto.IsNotEmissaoPropria ? Visibility.Visible : Visibility.Collapsed;
            GrdItemQuantidadeConvertida.Visibility = contexto.IsNotEmissaoPropria ? Visibility.Visible : Visibility.Collapsed;

            // The atendimento buttons act only on DfeTerceiro_ViewModel commands, so they are
            // hidden for own emission.
            BtnProduto_AutoAtender.Visibility = contexto.IsNotEmissaoPropria ? Visibility.Visible : Visibility.Collapsed;
            BtnProduto_RemoverAtendimentosItem.Visibility = contexto.IsNotEmissaoPropria ? Visibility.Visible : Visibility.Collapsed;
            BtnProduto_RemoverAtendimentos.Visibility = contexto.IsNotEmissaoPropria ? Visibility.Visible : Visibility.Collapsed;

            // The referenced-documents grid is collapsed for both kinds of document.
            GradeDfeDoctoReferenciado.Visibility = Visibility.Collapsed;

            // Evento quando fechar as abas-filhas
            PantherTabs.Instancia.AoFecharUmaAba += AoFecharUmaAba;

            // Menu
            MenuImportarXml.DataContext = contexto;
            // Each menu item gets the view model explicitly, so its bindings resolve against the
            // same instance as the window.
            MenuClonar.DataContext = contexto;
            MenuAlterar.DataContext = contexto;
            MenuExcluir.DataContext = contexto;
            MenuCartaCorrecao.DataContext = contexto;
            MenuImprimir.DataContext = contexto;
            MenuExibirConversoes.DataContext = contexto;
            MenuValidarEquivalencias.DataContext = contexto;

            // Series and number become editable only for third-party documents. For own emission
            // they are left untouched here, and numbering comes from NumeracaoCommand.
            if (contexto is DfeTerceiro_ViewModel)
            {
                TxtSerie.IsReadOnly = false;
                TxtNumero.IsReadOnly = false;
            }

            // Natureza
            BtnNaturezaCalcular.Visibility = contexto.IsEmissaoPropria ? Visibility.Visible : Visibility.Collapsed;
            // With the calculate button visible, the text gets 40 of right padding and BtnNatureza
            // moves 20 in. Without it, the text gets 20 and the button gets no margin. This keeps
            // text and buttons laid out consistently in both cases.
            TxtNatureza.Padding = contexto.IsEmissaoPropria ? new Thickness(0, 0, 40, 0) : new Thickness(0, 0, 20, 0);
            BtnNatureza.Margin = contexto.IsEmissaoPropria ? new Thickness(0, 0, 20, 0) : new Thickness(0, 0, 0, 0);
        }

        /// <summary>
        /// Window shortcuts. Nothing happens while the view model is busy. The key is marked
        /// handled up front and released only when it matches no shortcut, so unmatched keys keep
        /// their normal behaviour.
        /// </summary>
        public void PantherPreviewKeyDown(object sender, KeyEventArgs e)
        {
            FuncoesDesktop.ExecuteSafe(() =>
            {
                // This cast throws if DataContext is not a Dfe_ViewModel, so it needs
                // OnInitialized to have run first.
                var contexto = (Dfe_ViewModel)DataContext;
                if (contexto.IsBusy)
                    return;

                e.Handled = true;
                if (contexto.IsEditando)
                {
                    // In editing mode: F4 sums totals, F5 saves, F6 validates, F8 adds a product
                    // through the same click path as its button, and Escape cancels editing.
                    if (e.Key == Key.F4)
                        contexto.AutoCalcularCommand.Execute("Somar-Totais");
                    else if (e.Key == Key.F5)
                        contexto.SalvarDfeCommand.Execute(null);
                    else if (e.Key == Key.F6)
                        contexto.ValidarDfeCommand.Execute(null);
                    else if (e.Key == Key.F8)
                        this.Button_Click(BtnProduto_Adicionar, e);
                    else if (e.Key == Key.Escape)
                        contexto.CancelarEdicaoCommand.Execute(null);
                    else
                        e.Handled = false;
                }
                else
                {
                    // Out of editing mode, F5 starts a new document only when the view model
                    // permits it. F3 goes through the search button's click handler, so it behaves
                    // exactly like a click.
                    if (e.Key == Key.F5 && contexto.PermiteCadastrar)
                        contexto.CadastrarCommand.Execute(null);
                    else if (e.Key == Key.F3)
                        this.Button_Click(BtnPesquisar, e);
                    else e.Handled = false;
                }
            });
        }

        // Fecha uma tela filha (Aba)
        public string AbaUuid { get; set; }
        /// <summary>
        /// Uuids of child tabs this window waits on. A tab close is acted on only when its uuid is
        /// in this list, and the uuid is removed after handling.
        /// </summary>
        public List<string> AbasAguardando { get; set; }
        /// <summary>
        /// Runs for every closed tab in the application. The uuid comes from
        /// PantherEventArgs.Texto, and e must be of that type or the cast throws.
        /// </summary>
        public void AoFecharUmaAba(object sender, EventArgs e)
        {
            FuncoesDesktop.ExecuteSafe(() =>
            {
                var contexto = (Dfe_ViewModel)DataContext;
                var uuid = ((PantherEventArgs)e).Texto;
                if (AbasAguardando.Contains(uuid))
                {
                    // Clears the view model's parameter slot, so a value left by an earlier
                    // command is not passed to a command that follows.
                    contexto.Tag = null;

                    // Only when the last action was adding or altering a product is the result
                    // read back. The child tab hands its DfeItem back through LastTag, and any
                    // other type leaves Tag null.
                    if (_UltimoComando == BtnProduto_Adicionar || _UltimoComando == BtnProduto_Alterar)
                    {
                        contexto.Tag = null;
                        if (PantherTabs.Instancia.LastTag is DfeItem)
                            contexto.Tag = (DfeItem)PantherTabs.Instancia.LastTag;

                        // IsBusy is cleared whether or not an item came back. The add or alter
                        // command then runs only when the child tab returned a DfeItem.
                        contexto.IsBusy = false;
                        if (contexto.Tag != null)
                        {
                            if (_UltimoComando == BtnProduto_Adicionar)
                                contexto.AdicionarItemCommand.Execute(null);
                            else if (_UltimoComando == BtnProduto_Alterar)
                                contexto.AlterarItemCommand.Execute(null);
                        }
                    }
                    
                    // Removing the uuid means a later event for the same tab is ignored. Uuids the
                    // window never waited on are never touched.
                    AbasAguardando.Remove(uuid);
                }
            });
        }

        #region Eventos Semáforo

        /// <summary>
        /// Raised by the view model before each command, with the view model as sender. Setting
        /// ComandoCancelado stops the command, and Tag carries the input the command needs. The
        /// branches are exclusive and are tested in this order, so the first matching command wins.
        /// </summary>
        private void AntesExecutarComando(object sender, EventArgs e)
        {
            // The sender is the view model whose command is about to run.
            var contexto = (Dfe_ViewModel)sender;

            // Grid access goes through the application dispatcher, so it runs on the UI thread
            // whichever thread raises this event.
            System.Windows.Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
            {
                // Grid rows are ClasseSource wrappers whose Content is the DfeItem. The selected
                // row is copied into the view model before any item command reads it.
                if (GradeProdutos.SelectedItem != null)
                    contexto.DfeItemSelecionado = (DfeItem)((GradeProdutos.SelectedItem as ClasseSource).Content);
            }));

            // Alterar / Remover Item
            if (contexto.ComandoExecutado == contexto.AlterarItemCommand || contexto.ComandoExecutado == contexto.RemoverItemCommand)
            {
                // With no selected item, a warning is shown and the alter or remove command is
                // cancelled.
                if (contexto.DfeItemSelecionado == null)
                {
                    LorlarenBox.Show("Selecione um item para continuar", "Nenhum item selecionado", MessageBoxButton.OK, MessageBoxImage.Warning);
                    contexto.ComandoCancelado = true;
                }

                System.Windows.Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                {
                    // Stores the row position here, and the after hook restores it once the grid
                    // is rebuilt.
                    this.indiceatual = GradeProdutos.SelectedIndex;
                }));

                // For removal, answering No to the confirmation cancels the command.
                if (contexto.ComandoExecutado == contexto.RemoverItemCommand)
                    contexto.ComandoCancelado = LorlarenBox.Show("Deseja remover o item selecionado?", "Remover item", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.No;
            }

            // Importar xml
            else if (contexto is DfeTerceiro_ViewModel && ((DfeTerceiro_ViewModel)contexto).ComandoExecutado == ((DfeTerceiro_ViewModel)contexto).ImportarXmlCommand)
            {
                // The chosen XML file path goes in Tag for the import command. An empty result
                // from the picker cancels the import.
                System.Windows.Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                {
                    contexto.Tag = FuncoesDesktop.SelecionarArquivo("Arquivo Xml", "xml");
                    contexto.ComandoCancelado = Lorlaren.Tools.Funcoes.IsNull(contexto.Tag.ToString());
                }));
            }

            // Salvar/Validar
            else if (contexto.ComandoExecutado == contexto.SalvarDfeCommand || contexto.ComandoExecutado == contexto.ValidarDfeCommand)
            {
                // The Cep fields are reduced to digits before saving or validating. The after hook
                // formats them again with FormatoCep once the command succeeds.
                if (contexto.DfeSelecionado.EnderecoEntrega != null && contexto.DfeSelecionado.EnderecoEntrega.IsPreenchido)
                    contexto.DfeSelecionado.EnderecoEntrega.Endereco.Cep = Funcoes.OnlyNumber(contexto.DfeSelecionado.EnderecoEntrega.Endereco.Cep, false, false);

                // Same digits-only step for the retrieval address, applied only when it exists and
                // is filled in.
                if (contexto.DfeSelecionado.EnderecoRetirada != null && contexto.DfeSelecionado.EnderecoRetirada.IsPreenchido)
                    contexto.DfeSelecionado.EnderecoRetirada.Endereco.Cep = Funcoes.OnlyNumber(contexto.DfeSelecionado.EnderecoRetirada.Endereco.Cep, false, false);
            }

            // Excluir
            else if (contexto.ComandoExecutado == contexto.ExcluirCommand)
                contexto.ComandoCancelado = LorlarenBox.Show("Deseja excluir este documento?", "Excluir DFe", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.No;

            // Gerar faturas
            else if (contexto is DfeTerceiro_ViewModel && ((DfeTerceiro_ViewModel)contexto).ComandoExecutado == ((DfeTerceiro_ViewModel)contexto).GerarFaturasCommand)
            {
                // Here Tag must already hold a List<Fatura>, or the cast throws. If it has any
                // entries, generation is cancelled and the Contas a Pagar listing opens for this
                // document instead. An empty list lets the generation run.
                if (((List<Fatura>)contexto.Tag).Any())
                {
                    contexto.ComandoCancelado = true;
                    System.Windows.Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                    {
                        PantherTabs.Instancia.AbrirAba(typeof(FaturaListagem_Window), "Contas a Pagar", FaturaTipo.ContasPagar, contexto.DfeSelecionado);
                    }));
                    return;
                }
            }

            // Emitir Documento
            else if (contexto is DfePropria_ViewModel && ((DfePropria_ViewModel)contexto).ComandoExecutado == ((DfePropria_ViewModel)contexto).EmitirCommand)
            {
                // Answering No cancels. On Yes the command receives a one-element list with the
                // current document in Tag.
                contexto.ComandoCancelado = LorlarenBox.Show("Deseja emitir este documento documento?", "Emitir Documento", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.No;
                if (!contexto.ComandoCancelado)
                    contexto.Tag = new List<Core.Model.Dfe>() { contexto.DfeSelecionado };
            }

            // Cancelar documento
            else if (contexto is DfePropria_ViewModel && ((DfePropria_ViewModel)contexto).ComandoExecutado == ((DfePropria_ViewModel)contexto).CancelarCommand)
            {
                // An NFCe is cancelled after a plain Yes or No. Any other model needs a
                // justification text in Tag. An empty or null answer cancels, and the 15-character
                // minimum in the prompt is not checked here.
                if (!contexto.ComandoCancelado)
                {
                    if (contexto.DfeSelecionado.Modelo == DfeModelo.NFCe)
                    {
                        contexto.ComandoCancelado = LorlarenBox.Show("Deseja cancelar o documento atual?", "Cancelar DFe", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.No;
                    }
                    else
                    {
                        // Prompt for the justification text, starting empty.
                        var justificativa = LorlarenInputBox.Show("Informe a justificativa para o cancelamento (no mínimo 15 caracteres):", "Justificativa cancelamento", MessageBoxImage.Information, "", false);
                        if (justificativa.IsNull())
                        {
                            contexto.ComandoCancelado = true;
                            return;
                        }

                        contexto.Tag = justificativa;
                    }
                }
            }
            
            // Carta correção
            else if (contexto is DfePropria_ViewModel && ((DfePropria_ViewModel)contexto).ComandoExecutado == ((DfePropria_ViewModel)contexto).CartaCorrecaoCommand)
            {
                // The correction text becomes the command's Tag. Closing the prompt or leaving it
                // empty cancels the command.
                if (!contexto.ComandoCancelado)
                {
                    var justificativa = LorlarenInputBox.Show("Informe a correção", "Carta de Correção", MessageBoxImage.Information, "", false, true);
                    if (justificativa.IsNull())
                    {
                        contexto.ComandoCancelado = true;
                        return;
                    }

                    contexto.Tag = justificativa;
                }
            }

            // Dfe Terceiro similares
            else if (contexto is DfeTerceiro_ViewModel)
            {
                // Atendimento commands exist only on the third-party view model, so the cast is
                // made once for the checks below.
                var contextoTerceiro = (DfeTerceiro_ViewModel)contexto;

                // Adicionar / Remover atendimentos
                if (contextoTerceiro.ComandoExecutado == contextoTerceiro.AdicionarAtendimentoCompraCommand)
                {
                    System.Windows.Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                    {
                        // Adding an atendimento needs a selected pending row, or the command is
                        // cancelled. Tag is set to the selection either way, so it is null when
                        // cancelled.
                        if (GradePendencias.SelectedItem == null)
                            contexto.ComandoCancelado = true;

                        contexto.Tag = GradePendencias.SelectedItem;
                    }));
                }
                else if (contextoTerceiro.ComandoExecutado == contextoTerceiro.AutoAtenderItemCommand)
                {
                    // The atendimento commands below each ask for confirmation, and answering No
                    // cancels them.
                    contexto.ComandoCancelado = LorlarenBox.Show("Deseja auto atender este item?", "Auto-atender item", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No;
                }
                else if (contextoTerceiro.ComandoExecutado == contextoTerceiro.RemoverAtendimentosItemCommand)
                {
                    contexto.ComandoCancelado = LorlarenBox.Show("Deseja remover os atendimentos deste item?", "Remover atendimentos do item", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No;
                }
                else if (contextoTerceiro.ComandoExecutado == contextoTerceiro.RemoverAtendimentosCommand)
                {
                    contexto.ComandoCancelado = LorlarenBox.Show("Deseja remover todos os atendimentos?", "Remover atendimentos", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No;
                }
            }

            // Dfe emitido
            else if (contexto is DfePropria_ViewModel && ((DfePropria_ViewModel)contexto).ComandoExecutado == ((DfePropria_ViewModel)contexto).RecalcularNaturezaCommand)
                contexto.ComandoCancelado = LorlarenBox.Show("Deseja recalcular a tributação do documento fiscal com base na natureza da operação?", "Recalcular Documento", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No;
        }
        /// <summary>
        /// Raised after each command with the view model as sender. A cancelled command does
        /// nothing here, and a failed one shows RespostaComando. Several branches run another
        /// command, which raises both hooks again. Because the method is async void, anything after
        /// the await in the save branch runs later, after this call has returned.
        /// </summary>
        private async void DepoisExecutarComando(object sender, EventArgs e)
        {
            // The sender is the view model whose command just finished.
            var contexto = (Dfe_ViewModel)sender;

            // A command cancelled in the before hook has no result to show.
            if (contexto.ComandoCancelado)
                return;

            // Failures stop here, so none of the follow-ups below run after an unsuccessful
            // command.
            if (!contexto.Sucesso)
            {
                LorlarenBox.Show(contexto.RespostaComando, "Processo não executado", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            // These commands change the item list, so the grid gets a new source from
            // DfeSelecionado.Itens. This runs before the command-specific branches below.
            if (new[] { contexto.AdicionarItemCommand, contexto.AlterarItemCommand, contexto.RemoverItemCommand, contexto.ClonarDfeCommand, 
                contexto.PresumirImpostosCommand, contexto.CarregarDfeCommand, contexto.InicializarObjetosCommand }.Contains(contexto.ComandoExecutado))
            {
                // Grid updates go through the UI dispatcher, like the grid reads in the before
                // hook.
                System.Windows.Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                {
                    GradeProdutos.ItemsSource = ClasseSource.GetSource<DfeItem>(contexto.DfeSelecionado.Itens);
                    // The stored index is reselected only if it is in range. With 3 rows, an index
                    // of 2 selects the third row, while an index of 5 leaves no selection.
                    if (GradeProdutos.Items.Count > 0 && GradeProdutos.Items.Count > indiceatual)
                        GradeProdutos.SelectedItem = GradeProdutos.Items[indiceatual];
                }));
            }
            
            // Cadastrar
            if (contexto.ComandoExecutado == contexto.CadastrarCommand)
                contexto.InicializarObjetosCommand.Execute(null);

            // Clonar
            else if (contexto.ComandoExecutado == contexto.ClonarDfeCommand)
            {
                // A cloned own-emission document needs a new number, so NumeracaoCommand runs
                // right after cloning.
                if (contexto is DfePropria_ViewModel)
                    ((DfePropria_ViewModel)contexto).NumeracaoCommand.Execute(null);
            }

            // Inicializar objetos/presumir impostos
            else if (contexto.ComandoExecutado == contexto.InicializarObjetosCommand)
            {
                // Commands chain here: Cadastrar and CarregarDfe both run InicializarObjetos. Its
                // pass then runs NumeracaoCommand for an own document still numbered 0, or
                // PresumirImpostosCommand for a third-party one. An own document that already has
                // a number gets no follow-up.
                if (contexto is DfePropria_ViewModel && contexto.DfeSelecionado.Numero == 0)
                    ((DfePropria_ViewModel)contexto).NumeracaoCommand.Execute(null);

                else if (contexto is DfeTerceiro_ViewModel)
                    contexto.PresumirImpostosCommand.Execute(null);
            }

            // Validar Dfe
            else if (contexto.ComandoExecutado == contexto.ValidarDfeCommand)
            {
                // Exibe avisos
                if (contexto.AvisosComando.IsNotNull())
                    LorlarenBox.Show(contexto.AvisosComando, "Validações não obrigatórias (podem ser ignoradas)", MessageBoxButton.OK, MessageBoxImage.Information);
                else
                    LorlarenBox.Show("Documento validado com sucesso", "Documento validado", MessageBoxButton.OK, MessageBoxImage.Information);

                // Cep em Endereço Entrega / Retirada
                if (contexto.DfeSelecionado.EnderecoEntrega != null && contexto.DfeSelecionado.EnderecoEntrega.IsPreenchido)
                    contexto.DfeSelecionado.EnderecoEntrega.Endereco.Cep = Funcoes.FormatoCep(contexto.DfeSelecionado.EnderecoEntrega.Endereco.Cep);

                // After validation, the Cep values reduced to digits in the before hook are
                // formatted again, so the form shows them formatted.
                if (contexto.DfeSelecionado.EnderecoRetirada != null && contexto.DfeSelecionado.EnderecoRetirada.IsPreenchido)
                    contexto.DfeSelecionado.EnderecoRetirada.Endereco.Cep = Funcoes.FormatoCep(contexto.DfeSelecionado.EnderecoRetirada.Endereco.Cep);
            }
            // Carregar Dfe
            else if (contexto.ComandoExecutado == contexto.CarregarDfeCommand)
            {
                // A load is always followed by initialization, which then triggers numbering or
                // tax presumption as in the branch above.
                contexto.InicializarObjetosCommand.Execute(null);
            }

            // Importar xml
            else if (contexto is DfeTerceiro_ViewModel && ((DfeTerceiro_ViewModel)contexto).ComandoExecutado == ((DfeTerceiro_ViewModel)contexto).ImportarXmlCommand)
            {
                // After import, the link window opens with the Tag value set by the before hook
                // and the command, and this tab closes itself through AbaUuid.
                System.Windows.Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                {
                    PantherTabs.Instancia.AbrirAba(typeof(DfeNfeCompraLigacao_Window), null, contexto.Tag, null);
                    PantherTabs.Instancia.FecharAba(this.AbaUuid);
                }));
            }

            // Salvar Dfe
            else if (contexto.ComandoExecutado == contexto.SalvarDfeCommand)
            {
                // Dfe salvo
                LorlarenBox.Show("Documento salvo com sucesso", "Salvar Dfe", MessageBoxButton.OK, MessageBoxImage.Information);

                // Cep em Endereço Entrega / Retirada
                if (contexto.DfeSelecionado.EnderecoEntrega != null && contexto.DfeSelecionado.EnderecoEntrega.IsPreenchido)
                    contexto.DfeSelecionado.EnderecoEntrega.Endereco.Cep = Funcoes.FormatoCep(contexto.DfeSelecionado.EnderecoEntrega.Endereco.Cep);

                // Same Cep reformatting as after validation, for the retrieval address.
                if (contexto.DfeSelecionado.EnderecoRetirada != null && contexto.DfeSelecionado.EnderecoRetirada.IsPreenchido)
                    contexto.DfeSelecionado.EnderecoRetirada.Endereco.Cep = Funcoes.FormatoCep(contexto.DfeSelecionado.EnderecoRetirada.Endereco.Cep);

                // Adicionar NCM para notas de entrada
                if (contexto is DfeTerceiro_ViewModel)
                {
                    // After a third-party document is saved, the NCM tab opens for it. One second
                    // later GerarFaturasCommand runs. The await does not block the UI thread
                    // during that second.
                    System.Windows.Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                    {
                        PantherTabs.Instancia.AbrirAba(typeof(DfeEntradaNcm_Window), null, contexto.DfeSelecionado, null);
                    }));

                    // Gerar as faturas
                    await System.Threading.Tasks.Task.Delay(1000);
                    ((DfeTerceiro_ViewModel)contexto).GerarFaturasCommand.Execute(null);
                }
            }
            // Excluir Dfe
            else if (contexto.ComandoExecutado == contexto.ExcluirCommand)
                LorlarenBox.Show("Documento excluído com sucesso", "Excluir DFe", MessageBoxButton.OK, MessageBoxImage.Information);

            // Gerar faturas terceiro
            else if (contexto is DfeTerceiro_ViewModel && ((DfeTerceiro_ViewModel)contexto).ComandoExecutado == ((DfeTerceiro_ViewModel)contexto).GerarFaturasCommand)
            {
                // Opens up to three payables tabs, one for each positive amount: the main total
                // with the document itself, the ICMS destacado amount as a "-ST" Fatura, and
                // Total2 as a "-F" Fatura. Each Thread.Sleep blocks the running thread for one
                // second, so when all three amounts are positive the branch waits five seconds in
                // all.
                if (contexto.DfeSelecionado.Totais.IcmsTotal.TotalValor > 0)
                {
                    System.Windows.Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                    {
                        // The N0 format adds the culture's group separators and no decimals, so a
                        // Numero of 1234 shows as 1.234 under pt-BR or 1,234 under en-US.
                        PantherTabs.Instancia.AbrirAba(typeof(FaturaGerarParcelas_Window), $"Contas a Pagar - NFe no {contexto.DfeSelecionado.Numero:N0} - Valor 1", FaturaTipo.ContasPagar, contexto.DfeSelecionado);
                    }));

                    // One-second pause before the next tab can open.
                    System.Threading.Thread.Sleep(1000);
                }

                // The ST Fatura is prefilled rather than taken from the document: one parcel for
                // IcmsDestacado, due 30 days after DataHoraEmissaoProxy, using the purchase
                // collection form and account plan from configuration. It is marked non-fiscal and
                // linked through DfeProxy.
                if (contexto.DfeSelecionado.Totais.IcmsDestacado > 0)
                {
                    System.Threading.Thread.Sleep(1000);
                    System.Windows.Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                    {
                        PantherTabs.Instancia.AbrirAba(typeof(FaturaGerarParcelas_Window), $"Contas a Pagar - NFe no {contexto.DfeSelecionado.Numero:N0} - ST Dif.", FaturaTipo.ContasPagar, new Fatura()
                        {
                            Tipo = FaturaTipo.ContasPagar,
                            IdEmpresa = Sessao.Current.Acesso.Empresa.Id,
                            Pessoa = contexto.DfeSelecionado.Emitente,
                            Vencimento = contexto.DfeSelecionado.DataHoraEmissaoProxy.AddDays(30),
                            FormaCobranca = Configuracao.Current.ConfiguracaoFinanceiro.FormaCobrancaCompraFrio,
                            Documento = $"{contexto.DfeSelecionado.Numero}-ST",
                            Parcela = 1,
                            Descricao = $"Documento gerado pelo DFe Id {contexto.DfeSelecionado.Id}",
                            Valor = contexto.DfeSelecionado.Totais.IcmsDestacado,
                            PlanoConta = Configuracao.Current.ConfiguracaoFinanceiro.PlanoContasCompra,
                            IsFiscal = false,
                            DfeProxy = contexto.DfeSelecionado                            
                        });
                    }));

                    System.Threading.Thread.Sleep(1000);
                }

                // Same prefilled Fatura for Total2, told apart only by its "-F" suffix on
                // Documento and by its value.
                if (contexto.DfeSelecionado.Totais.Total2 > 0)
                {
                    System.Threading.Thread.Sleep(1000);
                    System.Windows.Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                    {
                        PantherTabs.Instancia.AbrirAba(typeof(FaturaGerarParcelas_Window), $"Contas a Pagar - NFe no {contexto.DfeSelecionado.Numero:N0} - Valor 2", FaturaTipo.ContasPagar, new Fatura()
                        {
                            Tipo = FaturaTipo.ContasPagar,
                            IdEmpresa = Sessao.Current.Acesso.Empresa.Id,
                            Pessoa = contexto.DfeSelecionado.Emitente,
                            Vencimento = contexto.DfeSelecionado.DataHoraEmissaoProxy.AddDays(30),
                            FormaCobranca = Configuracao.Current.ConfiguracaoFinanceiro.FormaCobrancaCompraFrio,
                            Documento = $"{contexto.DfeSelecionado.Numero}-F",
                            Parcela = 1,
                            Descricao = $"Documento gerado pelo DFe Id {contexto.DfeSelecionado.Id}",
                            Valor = contexto.DfeSelecionado.Totais.Total2,
                            PlanoConta = Configuracao.Current.ConfiguracaoFinanceiro.PlanoContasCompra,
                            IsFiscal = false,
                            DfeProxy = contexto.DfeSelecionado
                        });
                    }));

                    System.Threading.Thread.Sleep(1000);
                }
            }
            // Lançar conhecimento de transporte
            else if (contexto is DfeTerceiro_ViewModel && ((DfeTerceiro_ViewModel)contexto).ComandoExecutado == ((DfeTerceiro_ViewModel)contexto).ConhecimentoTransporteCommand)
            {
                // The transport document window opens with the Tag value the command left in the
                // view model.
                System.Windows.Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                {
                    PantherTabs.Instancia.AbrirAba(typeof(ConhecimentoCadastro_Window), null, contexto.Tag, null);
                }));
            }

            // Dfe emitido
            else if (contexto is DfePropria_ViewModel)
            {
                // Emitir/consultar/cancelar
                if (((DfePropria_ViewModel)contexto).ComandoExecutado == ((DfePropria_ViewModel)contexto).EmitirCommand ||
                    ((DfePropria_ViewModel)contexto).ComandoExecutado == ((DfePropria_ViewModel)contexto).ConsultarCommand ||
                    ((DfePropria_ViewModel)contexto).ComandoExecutado == ((DfePropria_ViewModel)contexto).CancelarCommand)
                {
                    // After emitting, consulting or cancelling, the notices are shown and the
                    // document is reloaded from itself through Tag. AguardarRespostaCommand is
                    // then called directly, not executed as a command. If the status is anything
                    // but Pendente, printing runs through the print menu's click handler.
                    LorlarenBox.Show(contexto.AvisosComando, "", MessageBoxButton.OK, MessageBoxImage.Information);
                    // recarregar
                    contexto.Tag = contexto.DfeSelecionado;
                    contexto.CarregarDfeCommand.Execute(null);

                    // Aguarda processar
                    contexto.AguardarRespostaCommand();
                    // A document still Pendente is not printed automatically.
                    if (contexto.DfeSelecionado.Status != DfeStatus.Pendente)
                    {
                        System.Windows.Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                        {
                            Button_Click(MenuImprimir, new RoutedEventArgs());
                        }));
                    }
                }

                // Recalcular natureza
                else if (((DfePropria_ViewModel)contexto).ComandoExecutado == ((DfePropria_ViewModel)contexto).RecalcularNaturezaCommand)
                {
                    // Alterar a linha
                    System.Windows.Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                    {
                        // Recalculating the natureza changes items, so the grid is rebuilt and the
                        // selection restored by the same range check. Totals are then summed
                        // again.
                        GradeProdutos.ItemsSource = ClasseSource.GetSource<DfeItem>(contexto.DfeSelecionado.Itens);
                        if (GradeProdutos.Items.Count > 0 && GradeProdutos.Items.Count > indiceatual)
                            GradeProdutos.SelectedItem = GradeProdutos.Items[indiceatual];
                    }));

                    // Same argument as the F4 shortcut.
                    contexto.AutoCalcularCommand.Execute("Somar-Totais");
                }

                // Carta de Correção
                else if (((DfePropria_ViewModel)contexto).ComandoExecutado == ((DfePropria_ViewModel)contexto).CartaCorrecaoCommand)
                {
                    System.Windows.Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                    {
                        // After a correction letter, printing goes through the MenuImprimir_Evento
                        // handler, not the document's own print menu.
                        Button_Click(MenuImprimir_Evento, new RoutedEventArgs());
                    }));
                }
            }
            
            // Dfe Terceiro similares
            else if (contexto is DfeTerceiro_ViewModel)
            {
                // The remaining follow-ups exist only for third-party documents.
                var contextoTerceiro = (DfeTerceiro_ViewModel)contexto;

                // Any command that changes atendimentos refreshes the atendimento grid and reloads
                // the pending list. That reload raises this hook again and lands in the
                // CarregarPendenciasAtendimento branch below.
                if (new[] { contextoTerceiro.AdicionarAtendimentoCompraCommand, contextoTerceiro.RemoverAtendimentoCommand, contextoTerceiro.RemoverAtendimentosItemCommand, contextoTerceiro.AutoAtenderItemCommand,
                            contexto.RemoverItemCommand, contextoTerceiro.RelacionarItemCommand, contextoTerceiro.AtualizarProdutosCommand }.Contains(contexto.ComandoExecutado))
                {
                    // Recarregar grade/atendimentos comuns
                    System.Windows.Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                    {
                        GradeAtendimento.Items.Refresh();
                    }));
                    contextoTerceiro.CarregarPendenciasAtendimentoCommand.Execute(null);
                }
                else if (contextoTerceiro.ComandoExecutado == contextoTerceiro.CarregarPendenciasAtendimentoCommand)
                {
                    // Links the selected item's atendimentos to the freshly loaded pending
                    // entries, and only when an item is selected.
                    if (contextoTerceiro.DfeItemSelecionado != null)
                    {
                        // First pass: each atendimento whose PedidoCompraItem is null or has Id 0
                        // is swapped for the pending entry with the same Id. When none matches, it
                        // keeps its current object.
                        contextoTerceiro.DfeItemSelecionado.DadosAtendimentos.Where(x => x.PedidoCompraItem?.Id == 0 || x.PedidoCompraItem == null).ToList().ForEach(a =>
                        {
                            a.PedidoCompraItem = contextoTerceiro.PendenciasAtendimento.Find(p => p.Id == a.PedidoCompraItem?.Id) ?? a.PedidoCompraItem;
                        });

                        // Second pass over entries still null or with Id 0: each takes the pending
                        // entry whose VendaItem Id matches its own. When none matches, Find
                        // returns null and PedidoCompraItem becomes null.
                        contextoTerceiro.DfeItemSelecionado.DadosAtendimentos.Where(x => x.PedidoCompraItem?.Id == 0 || x.PedidoCompraItem == null).ToList().ForEach(a =>
                        {
                            a.PedidoCompraItem = contextoTerceiro.PendenciasAtendimento.Find(p => p.VendaItem != null && p.VendaItem.Id == a.PedidoCompraItem?.VendaItem?.Id);
                        });
                    }

                    // Recarregar grade (atendimentos)
                    System.Windows.Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                    {
                        // Refresh only redraws the existing rows, so the grid shows the relinked
                        // objects without getting a new source.
                        GradeAtendimento.Items.Refresh();
                    }));
                }
                else if (new[] { contextoTerceiro.AutoAtenderCommand, contextoTerceiro.RemoverAtendimentosCommand }.Contains(contexto.ComandoExecutado))
                {
                    // Recarregar grade
                    System.Windows.Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                    {
                        // Auto-attend and remove-all change the atendimentos in place, so only a
                        // redraw is needed.
                        GradeAtendimento.Items.Refresh();
                    }));
                }
            }
        }
        #endregion

        #region Eventos controles

        /// <summary>
        /// Resolves the typed text of the emitente, destinatario or transportadora field into a
        /// Pessoa. Nothing happens outside editing mode or while busy. Empty text clears the linked
        /// person. An inactive person shows a warning and leaves the document unchanged. When
        /// nothing is found, the search opens through Button_Click.
        /// </summary>
        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            FuncoesDesktop.ExecuteSafe(() =>
            {
                var contexto = (Dfe_ViewModel)this.DataContext;

                if (!contexto.IsEditando || contexto.IsBusy)
                    return;

                if (sender == TxtEmitenteId)
                {
                    // Lookup order: text made only of digits is first tried as an Id. If that
                    // finds nothing, its digits are tried as a document number when there are 11
                    // or 14 of them. For example, "123" is tried as Id 123, and if that is missing
                    // the search opens, since 3 digits allow no document lookup. A masked value
                    // with 14 digits skips the Id step and goes straight to the document lookup.
                    if (Lorlaren.Tools.Funcoes.IsNotNull(TxtEmitenteId.Text))
                    {
                        Pessoa pessoa = null;
                        // The connection is disposed as soon as the lookups end, before any
                        // message or search dialog opens.
                        using (var db = new Conexao())
                        {
                            if (Lorlaren.Tools.Funcoes.OnlyNumber(TxtEmitenteId.Text, false, false) == TxtEmitenteId.Text.Trim())
                                pessoa = new PessoaDal(db).Carregar(Lorlaren.Tools.Funcoes.StrToLongDef(TxtEmitenteId.Text, 0), CargaBusca.Simples);

                            string cpfcnpj = Lorlaren.Tools.Funcoes.OnlyNumber(TxtEmitenteId.Text, false, false);
                            if (pessoa == null)
                            {
                                if (cpfcnpj.Length == 11 || cpfcnpj.Length == 14)
                                    pessoa = new PessoaDal(db).Carregar(cpfcnpj, CargaBusca.Simples);

                            }
                        }

                        if (pessoa != null)
                        {
                            if (!pessoa.IsAtivo)
                            {
                                LorlarenBox.Show("A pessoa selecionado não está ativa", "Operação não realizada", MessageBoxButton.OK, MessageBoxImage.Warning);
                                return;
                            }

                            // Only an active person is assigned.
                            contexto.DfeSelecionado.Emitente = pessoa;
                        }
                        else
                        {
                            // Abrir busca
                            this.Button_Click(sender, e);
                            // Focus returns to the field when the search also left no emitente, so
                            // the user can type again.
                            if (contexto.DfeSelecionado.Emitente == null)
                                FuncoesDesktop.SetarFoco(TxtEmitenteId);
                        }
                    }
                    else
                        contexto.DfeSelecionado.Emitente = null;
                }
                else if (sender == TxtDestinatarioId)
                {
                    // Same resolution as for the emitente, assigning the destinatario.
                    if (Lorlaren.Tools.Funcoes.IsNotNull(TxtDestinatarioId.Text))
                    {
                        Pessoa pessoa = null;
                        using (var db = new Conexao())
                        {
                            // Id
                            if (Lorlaren.Tools.Funcoes.OnlyNumber(TxtDestinatarioId.Text, false, false) == TxtDestinatarioId.Text.Trim())
                                pessoa = new PessoaDal(db).Carregar(Lorlaren.Tools.Funcoes.StrToLongDef(TxtDestinatarioId.Text, 0), CargaBusca.Simples);

                            // Cpf/Cnpj
                            string cpfcnpj = Lorlaren.Tools.Funcoes.OnlyNumber(TxtDestinatarioId.Text, false, false);
                            if (pessoa == null)
                            {
                                if (cpfcnpj.Length == 11 || cpfcnpj.Length == 14)
                                    pessoa = new PessoaDal(db).Carregar(cpfcnpj, CargaBusca.Simples);
                            }
                        }

                        if (pessoa != null)
                        {
                            if (!pessoa.IsAtivo)
                            {
                                LorlarenBox.Show("A pessoa selecionado não está ativa", "Operação não realizada", MessageBoxButton.OK, MessageBoxImage.Warning);
                                return;
                            }

                            contexto.DfeSelecionado.Destinatario = pessoa;
                        }
                        else
                        {
                            // Abrir busca
                            this.Button_Click(sender, e);
                            if (contexto.DfeSelecionado.Destinatario == null)
                                FuncoesDesktop.SetarFoco(TxtDestinatarioId);
                        }
                    }
                    else
                        contexto.DfeSelecionado.Destinatario = null;
                }
                else if (sender == TxtTransportadoraId)
                {
                    // Same resolution, but the result goes into DadosTransporte.Transportadora,
                    // which must not be null here.
                    if (Lorlaren.Tools.Funcoes.IsNotNull(TxtTransportadoraId.Text))
                    {
                        Pessoa pessoa = null;
                        using (var db = new Conexao())
                        {
                            if (Lorlaren.Tools.Funcoes.OnlyNumber(TxtTransportadoraId.Text, false, false) == TxtTransportadoraId.Text.Trim())
                                pessoa = new PessoaDal(db).Carregar(Lorlaren.Tools.Funcoes.StrToLongDef(TxtTransportadoraId.Text, 0), CargaBusca.Simples);

                            string cpfcnpj = Lorlaren.Tools.Funcoes.OnlyNumber(TxtTransportadoraId.Text, false, false);
                            if (pessoa == null)
                            {
                                if (cpfcnpj.Length == 11 || cpfcnpj.Length == 14)
                                    pessoa = new PessoaDal(db).Carregar(cpfcnpj, CargaBusca.Simples);
                            }
                        }

                        if (pessoa != null)
                        {
                            if (!pessoa.IsAtivo)
                            {
                                LorlarenBox.Show("A pessoa selecionado não está ativa", "Operação não realizada", MessageBoxButton.OK, MessageBoxImage.Warning);
                                return;
                            }

                            contexto.DfeSelecionado.DadosTransporte.Transportadora = pessoa;
                        }
                        else
                        {
                            // Abrir busca
                            this.Button_Click(sender, e);
                            if (contexto.DfeSelecionado.DadosTransporte.Transportadora == null)
                                FuncoesDesktop.SetarFoco(TxtTransportadoraId);
                        }
                    }
                    else
                        contexto.DfeSelecionado.DadosTransporte.Transportadora = null;
                }
            });
        }
        /// <summary>
        /// Keys for the lookup fields. F3 opens the search for the sender. F2 registers a transport
        /// company that has a CNPJ but no Id yet. Delete clears the value tied to that field. The
        /// key is marked handled up front and released when no action applies.
        /// </summary>
        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            FuncoesDesktop.ExecuteSafe(() =>
            {
                var contexto = (Dfe_ViewModel)this.DataContext;

                e.Handled = true;
                if (e.Key == Key.F3)
                    Button_Click(sender, e);
                else if (e.Key == Key.F2)
                {
                    // Abrir tela de pessoa para cadastrar a transportadora
                    if ((sender == TxtTransportadoraId || sender == TxtTransportadoraRazao) && contexto.DfeSelecionado.DadosTransporte.Transportadora != null && contexto.DfeSelecionado.DadosTransporte.Transportadora.Id == 0 && contexto.DfeSelecionado.DadosTransporte.Transportadora.Cnpj.IsNotNull())
                    {
                        // The unsaved company is passed to the register window through the shared
                        // LastTag. The window opens modally, and a non-null Tag on it replaces the
                        // company in the document.
                        PantherTabs.Instancia.LastTag = contexto.DfeSelecionado.DadosTransporte.Transportadora;
                        var janela = new PessoaCadastro_Window();
                        janela.ShowDialog();
                        if (janela.Tag != null)
                            contexto.DfeSelecionado.DadosTransporte.Transportadora = (Pessoa)janela.Tag;
                    }
                }
                else if (e.Key == Key.Delete)
                {
                    // Delete clears only the target tied to the field: vehicle state, transport
                    // company, delivery or pickup city, or export exit state.
                    if (sender == CmbTransporteUf)
                        contexto.DfeSelecionado.DadosTransporte.VeiculoUf = null;

                    else if (sender == TxtTransportadoraId || sender == TxtTransportadoraRazao)
                        contexto.DfeSelecionado.DadosTransporte.Transportadora = null;

                    else if (sender == TxtCidadeEntrega)
                        contexto.DfeSelecionado.EnderecoEntrega.Endereco.Cidade = null;

                    else if (sender == TxtCidadeRetirada)
                        contexto.DfeSelecionado.EnderecoRetirada.Endereco.Cidade = null;

                    else if (sender == CmbExportacaoUf)
                        contexto.DfeSelecionado.DadosExportacao.UfSaida = null;

                    else
                        e.Handled = false;
                }
                else
                    e.Handled = false;
            });
        }

        /// <summary>
        /// Opens the button's context menu on click.
        /// </summary>
        private void BtnOutrasOperacaoes_Click(object sender, EventArgs e)
        {
            FuncoesDesktop.ExecuteSafe(() =>
            {
                BtnOutrasOperacaoes.ContextMenu.IsOpen = true;
            });
        }


        /// <summary>
        /// The cast sits outside ExecuteSafe and expects the third-party view model. Showing
        /// conversions needs a saved document, and one with Id 0 raises an ArgumentException
        /// carrying a message.
        /// </summary>
        private void MenuExibirConversoes_Click(object sender, RoutedEventArgs e)
        {
            var contexto = (DfeTerceiro_ViewModel)DataContext;

            FuncoesDesktop.ExecuteSafe(() =>
            {
                if (contexto.DfeSelecionado == null || contexto.DfeSelecionado.Id == 0)
                    throw new ArgumentException("Selecione um documento para continuar");

                PantherTabs.Instancia.AbrirAba(typeof(DfeItemConvertido_Window), null, contexto.DfeSelecionado);
            });
        }

        /// <summary>
        /// A double-click on an atendimento removes the selected one. It is ignored for own
        /// emission, while busy or outside editing mode.
        /// </summary>
        private void GradeAtendimento_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var contexto = DataContext as DfeTerceiro_ViewModel;

            FuncoesDesktop.ExecuteSafe(() =>
            {
                if (contexto.IsEmissaoPropria || contexto.IsBusy || contexto.IsNotEditando)
                    return;

                if (contexto.AtendimentoCompraSelecionado != null)
                    contexto.RemoverAtendimentoCommand.Execute(null);
            });
        }
        /// <summary>
        /// A double-click on a pending row adds it as an atendimento under the same conditions. The
        /// before hook cancels it when no pending row is selected.
        /// </summary>
        private void GradePendencias_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var contexto = (Dfe_ViewModel)DataContext;

            if (contexto.IsEmissaoPropria || contexto.IsBusy || contexto.IsNotEditando)
                return;

            FuncoesDesktop.ExecuteSafe(() =>
            {
                (DataContext as DfeTerceiro_ViewModel).AdicionarAtendimentoCompraCommand.Execute(null);
            });
        }

        /// <summary>
        /// A double-click on a product loads its pending list and opens the atendimentos panel. It
        /// is ignored for own emission or while busy, so the cast below only sees third-party view
        /// models.
        /// </summary>
        private void GradeProdutos_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var contexto = (Dfe_ViewModel)DataContext;

            if (contexto.IsEmissaoPropria || contexto.IsBusy)
                return;

            ((DfeTerceiro_ViewModel)contexto).CarregarPendenciasAtendimentoCommand.Execute(null);
            PanelAtendimentos.IsOpen = true;
        }
        /// <summary>
        /// Keeps DfeItemSelecionado in step with the grid for both kinds of document. Pending
        /// entries reload only while the atendimentos panel is open, so the panel follows the
        /// selected item.
        /// </summary>
        private void GradeProdutos_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var contexto = (Dfe_ViewModel)DataContext;

            if (GradeProdutos.SelectedItem != null)
                contexto.DfeItemSelecionado = (DfeItem)((GradeProdutos.SelectedItem as ClasseSource).Content);

            if (contexto.IsEmissaoPropria || contexto.IsBusy)
                return;


            if (PanelAtendimentos.IsOpen)
                ((DfeTerceiro_ViewModel)contexto).CarregarPendenciasAtendimentoCommand.Execute(null);
        }

        /// <summary>
        /// Routed clicks and keyboard shortcuts pass through here to the Button_Click overload that
        /// takes EventArgs, so both paths share one handler keyed on the sender.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Button_Click(sender, (EventArgs)e);
        }
        #endregion
    }
}
