/*
 * Runs the window for editing one RomaneioEntrega, whose view model is created in OnInitialized
 * and seeded from PantherTabs.Instancia.LastTag. The view model raises AntesExecutarComando before
 * each command, where this window asks for confirmation and may set ComandoCancelado, and
 * DepoisExecutarComando afterwards, where it reports failures, refreshes grids, reloads or closes
 * the tab. Adding items spans two tabs: Button_Click opens a VendaItemListagem_Window tab, records
 * its id in AbasAguardando and marks this.Tag, and AoFecharUmaAba reads the List<VendaItem> left
 * in LastTag when that tab closes. Changing a reservation uses a separate VendaItem_ViewModel
 * whose own hooks open a stock window and write the result back.
 */
using MahApps.Metro.Controls;
using Lorlaren.Core.Model;
using Lorlaren.UI.Desktop.Shared;
using Lorlaren.UI.ViewModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace Lorlaren.UI.Desktop.Window
{
    /// <summary>
    /// Lógica interna para RomaneioEntregaCadastro_Window.xaml
    /// </summary>
    public partial class RomaneioEntregaCadastro_Window : MetroWindow, IPantherWindow
    {
        public RomaneioEntregaCadastro_Window()
        {
            InitializeComponent();
        }

        #region Metodos

        /// <summary>
        /// Both hooks are attached before InicializarCommand runs, because DepoisExecutarComando is
        /// what sets IsEditando after initialization; attaching them later would leave the form
        /// read-only. LastTag is the argument the tab opener passed, and the direct cast throws if
        /// it holds anything other than a RomaneioEntrega or null.
        /// </summary>
        public void OnInitialized(object sender, RoutedEventArgs e)
        {
            RomaneioEntrega_ViewModel contexto = new RomaneioEntrega_ViewModel();

            contexto.AntesExecutarComando += AntesExecutarComando;
            contexto.DepoisExecutarComando += DepoisExecutarComando;

            this.DataContext = contexto;
            contexto.InicializarCommand.Execute((RomaneioEntrega)PantherTabs.Instancia.LastTag);

            // The subscription stays until this window's own tab closes, when AoFecharUmaAba
            // removes it.
            PantherTabs.Instancia.AoFecharUmaAba += AoFecharUmaAba;
        }

        /// <summary>
        /// Keyboard shortcuts: F8 (add items), Ctrl+Delete (remove item) and F5 (save) only work
        /// while IsEditando is true, while Escape closes the tab in any state.
        /// </summary>
        public void PantherPreviewKeyDown(object sender, KeyEventArgs e)
        {
            FuncoesDesktop.ExecuteSafe(() => 
            {
                RomaneioEntrega_ViewModel contexto = this.DataContext as RomaneioEntrega_ViewModel;

                // The key is marked handled up front so every matched shortcut consumes it; the
                // final else hands unmatched keys back to normal processing.
                e.Handled = true;

                // Adicionar Item
                if (contexto.IsEditando && e.Key == Key.F8)
                    Button_Click(BtnAdicionarItens, e);
                // Remover Item
                else if (contexto.IsEditando && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)) && e.Key == Key.Delete)
                    contexto.RemoverItemCommand.Execute(null);
                // Salvar
                else if (contexto.IsEditando && e.Key == Key.F5)
                    contexto.SalvarCommand.Execute(null);
                // Cancelar
                else if (e.Key == Key.Escape)
                    Button_Click(BtnCancelar, e);

                else
                    e.Handled = false;
            });
        }

        /// <summary>
        /// Id of the tab hosting this window; compared with closed-tab ids and passed to FecharAba
        /// to close itself.
        /// </summary>
        public string AbaUuid { get; set; }
        /// <summary>
        /// Ids of tabs opened from this window whose closing it waits for. This class never creates
        /// the list, so it must be assigned before BtnAdicionarItens is used or another tab closes.
        /// </summary>
        public List<string> AbasAguardando { get; set; }
        
        /// <summary>
        /// Texto in the event args carries the id of the tab that closed; every tab close raises
        /// this handler.
        /// </summary>
        public void AoFecharUmaAba(object sender, EventArgs e)
        {
            // When the closed tab is this one, the handler detaches itself so the window no longer
            // reacts after it is gone.
            if ((e as PantherEventArgs).Texto == AbaUuid)
            {
                PantherTabs.Instancia.AoFecharUmaAba -= AoFecharUmaAba;
                return;
            }
            FuncoesDesktop.ExecuteSafe(() =>
            {
                RomaneioEntrega_ViewModel contexto = this.DataContext as RomaneioEntrega_ViewModel;

                string AbaFechar = ((PantherEventArgs)e).Texto;
                if (AbasAguardando.Contains(AbaFechar))
                {
                    // Reference comparison with the marker set in Button_Click: only an add-items
                    // wait triggers the import. If the listing tab closes leaving anything other
                    // than a List<VendaItem>, the busy overlay is simply cleared.
                    if (this.Tag == contexto.AdicionarItensCommand)
                    {
                        contexto.IsBusy = false;

                        if (PantherTabs.Instancia.LastTag is List<VendaItem>)
                        {
                            contexto.Tag = PantherTabs.Instancia.LastTag;
                            contexto.AdicionarItensCommand.Execute(null);
                        }
                    }

                    // Clearing the marker keeps later tab closes from importing again.
                    this.Tag = null;
                }
            });
        }

        /// <summary>
        /// Each prompt sets ComandoCancelado to abort the command. Removing an item is cancelled
        /// only on an explicit No, while the status and client commands are cancelled on any answer
        /// other than Yes, so a dismissed dialog still removes an item but blocks the others.
        /// </summary>
        private void AntesExecutarComando(object sender, EventArgs e)
        {
            RomaneioEntrega_ViewModel contexto = (RomaneioEntrega_ViewModel)sender;


            if (contexto.ComandoExecutado == contexto.RemoverItemCommand)
                contexto.ComandoCancelado = LorlarenMessageBox.LorlarenBox.Show("Deseja remover este produto?", "Remover", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No;

            else if (contexto.ComandoExecutado == contexto.FecharRomaneioCommand)
                contexto.ComandoCancelado = LorlarenMessageBox.LorlarenBox.Show("Você realmente deseja FECHAR este romaneio?", "Fechar Carga", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes;

            else if (contexto.ComandoExecutado == contexto.FaturarRomaneioCommand)
                contexto.ComandoCancelado = LorlarenMessageBox.LorlarenBox.Show("Você realmente deseja FATURAR este romaneio?", "Faturar Carga", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes;

            else if (contexto.ComandoExecutado == contexto.EmTransitoRomaneioCommand)
                contexto.ComandoCancelado = LorlarenMessageBox.LorlarenBox.Show("Você realmente deseja colocar Em Transito este romaneio?", "Colocar carga Em Transito", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes;

            else if (contexto.ComandoExecutado == contexto.FinalizarRomaneioCommand)
                contexto.ComandoCancelado = LorlarenMessageBox.LorlarenBox.Show("Você realmente deseja FINALIZAR este romaneio?", "Finalizar Carga", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes;

            else if (contexto.ComandoExecutado == contexto.RemoverClienteCommand)
                contexto.ComandoCancelado = LorlarenMessageBox.LorlarenBox.Show("Você realmente deseja REMOVER este CLIENTE?", "Remover Cliente", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes;
        }

        /// <summary>
        /// Cancelled commands end silently and failures show RespostaComando. On success the branch
        /// depends on the command: item changes refresh grids, saving confirms and closes the tab,
        /// status changes reload the record, and initialization decides editability.
        /// </summary>
        private void DepoisExecutarComando(object sender, EventArgs e)
        {
            RomaneioEntrega_ViewModel contexto = (RomaneioEntrega_ViewModel)sender;

            if (contexto.ComandoCancelado)
                return;

            if (!contexto.Sucesso)
            {
                LorlarenMessageBox.LorlarenBox.Show(contexto.RespostaComando, "Ação não executada", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            if (contexto.ComandoExecutado == contexto.RemoverItemCommand || contexto.ComandoExecutado == contexto.AdicionarItensCommand)
            {
                // Sem o delay gerava um erro na hora de executar o comando commit dos itens inseridos ou removidos
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, (Action)delegate { 
                    GradeRomaneioItem.Items.Refresh();
                    GradeClienteItem.Items.Refresh();
                });
            }

            else if (contexto.SalvarCommand == contexto.ComandoExecutado)
            {
                LorlarenMessageBox.LorlarenBox.Show("Registro salvo com sucesso", "Salvar", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, (Action)delegate {
                    // Closing is queued on the dispatcher so it runs after the message box has
                    // returned.
                    PantherTabs.Instancia.FecharAba(this.AbaUuid);
                });
            }

            else if (new ICommand[] { contexto.FecharRomaneioCommand, contexto.FecharRomaneioCommand, contexto.FaturarRomaneioCommand, contexto.EmTransitoRomaneioCommand, contexto.FinalizarRomaneioCommand }.Contains(contexto.ComandoExecutado))
                contexto.CarregarCommand.Execute(null);

            else if (new ICommand[] { contexto.InicializarCommand }.Contains(contexto.ComandoExecutado))
                contexto.IsEditando = contexto.RomaneioSelecionado.Status == RomaneioStatus.Programado;

            // Kept outside the else chain, this refresh also covers GradeCliente because removing
            // a client changes the client list as well as both item grids.
            if (contexto.ComandoExecutado == contexto.RemoverClienteCommand)
            {
                // Sem o delay gerava um erro na hora de executar o comando commit dos itens inseridos ou removidos
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, (Action)delegate {
                    GradeRomaneioItem.Items.Refresh();
                    GradeCliente.Items.Refresh();
                    GradeClienteItem.Items.Refresh();
                });
            }
        }

        #endregion

        #region Eventos

        /// <summary>
        /// A double-click on a grid row opens the details panel.
        /// </summary>
        private void DataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            FuncoesDesktop.ExecuteSafe(() => {
                PanelDetalhes.IsOpen = true; 
            });
        }

        /// <summary>
        /// Shared by several buttons and by the keyboard handlers, which call it with a button as
        /// sender to reuse its branches.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            FuncoesDesktop.ExecuteSafe(() => {
                RomaneioEntrega_ViewModel contexto = (RomaneioEntrega_ViewModel)this.DataContext;

                if (sender == BtnAdicionarItens)
                {
                    // The busy overlay stays on until AoFecharUmaAba sees the listing tab close.
                    contexto.TextoAguardar = "Aguarando...";
                    contexto.IsBusy = true;
                    this.Tag = contexto.AdicionarItensCommand;
                    // AbrirAba returns the new tab's id; the selected romaneio is passed so the
                    // listing tab can use it.
                    string AbaAberta = PantherTabs.Instancia.AbrirAba(typeof(VendaItemListagem_Window), null, true, contexto.RomaneioSelecionado);

                    AbasAguardando.Add(AbaAberta);
                }

                if (sender == BtnMotorista)
                {
                    // Modal picker limited to active drivers; it reports the chosen Pessoa through
                    // its Tag, and a null Tag leaves the current driver unchanged.
                    PessoaListagem_Window Window = new PessoaListagem_Window() { _TipoDePessoaBusca = PessoaListagem_Window.TipoDePessoaBusca.Motorista, SomenteAtivos = true };
                    Window.ShowDialog();

                    if (Window.Tag != null)
                        contexto.RomaneioSelecionado.Motorista = (Pessoa)Window.Tag;
                }

                if (sender == BtnVeiculo)
                {
                    // Same pattern as the driver picker: the chosen Veiculo comes back through
                    // Tag.
                    VeiculoListagem_Window Window = new VeiculoListagem_Window();
                    Window.ShowDialog();

                    if (Window.Tag != null)
                        contexto.RomaneioSelecionado.Veiculo = (Veiculo)Window.Tag;
                }

                if (sender == BtnCancelar)
                    PantherTabs.Instancia.FecharAba(this.AbaUuid);
            });
        }

        /// <summary>
        /// Ignored while busy, such as during an add-items wait. The work is done by the item view
        /// model's hooks: executing SalvarCommand triggers the stock window and reload in
        /// ContextoItem_AntesExecutarComando.
        /// </summary>
        private void BtnAlterarReserva_Click(object sender, RoutedEventArgs e)
        {
            RomaneioEntrega_ViewModel contextoPai = (RomaneioEntrega_ViewModel)this.DataContext;

            if (contextoPai.IsBusy)
                return;

            // An Id of 0 marks a sale item without a stored record, which has nothing to reload.
            if (contextoPai.RomaneioItemSelecionado == null || contextoPai.RomaneioItemSelecionado.VendaItem.Id == 0)
            {
                LorlarenMessageBox.LorlarenBox.Show("Selecione um item para continuar", "Nenhum item selecionado", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            VendaItem_ViewModel contexto = new VendaItem_ViewModel();
            contexto.AntesExecutarComando += ContextoItem_AntesExecutarComando;
            contexto.DepoisExecutarComando += ContextoItem_DepoisExecutarComando;

            contexto.VendaItemSelecionado = contextoPai.RomaneioItemSelecionado.VendaItem;
            contexto.SalvarCommand.Execute(null);
        }

        /// <summary>
        /// Before saving, the item and its sale are reloaded from the database, then the user picks
        /// stock in a modal window; closing it without a result cancels the save.
        /// </summary>
        private void ContextoItem_AntesExecutarComando(object sender, EventArgs e)
        {
            VendaItem_ViewModel contextoItem = (VendaItem_ViewModel)sender;

            if (contextoItem.ComandoExecutado == contextoItem.SalvarCommand)
            {
                if (contextoItem.VendaItemSelecionado == null || contextoItem.VendaItemSelecionado.Id == 0)
                    throw new ArgumentException("Selecione um item para continuar");

                // One connection serves both loads and is disposed before any window opens.
                using (Core.Dal.Conexao conexao = new Core.Dal.Conexao())
                {
                    contextoItem.VendaItemSelecionado = new Core.Dal.VendaItemDal(conexao).Carregar(contextoItem.VendaItemSelecionado.Id, CargaBusca.Completa);
                    // The sale is loaded by company and id taken from the freshly loaded item,
                    // with CargaBusca.Grade instead of Completa.
                    contextoItem.VendaItemSelecionado.Venda = new Core.Dal.VendaDal(conexao).Carregar(contextoItem.VendaItemSelecionado.Venda.IdEmpresa, contextoItem.VendaItemSelecionado.Venda.Id, CargaBusca.Grade);
                }

                // Dispatcher.Invoke is synchronous, so ComandoCancelado is already set when the
                // check below reads it.
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, (Action)delegate {
                    EstoqueProdutoListagem_Window Janela = new EstoqueProdutoListagem_Window();
                    Janela.Title = string.Format("{0} - {1}", contextoItem.VendaItemSelecionado.Produto.Id, contextoItem.VendaItemSelecionado.Produto.Nome);
                    // For paint items the stock window works on the base product, not the item's
                    // product.
                    Janela.Produto = (contextoItem.VendaItemSelecionado.IsTinta ? contextoItem.VendaItemSelecionado.BaseTinta : contextoItem.VendaItemSelecionado.Produto);
                    Janela.Venda = contextoItem.VendaItemSelecionado.Venda;
                    Janela.VendaItem = contextoItem.VendaItemSelecionado;
                    Janela.ShowDialog();
                    contextoItem.ComandoCancelado = Janela.Tag == null;
                });

                // When the item view model's Tag holds true and the item is not an Encomenda, the
                // user must also confirm unlinking the purchase order; answering No cancels the
                // save.
                if (!contextoItem.ComandoCancelado && (contextoItem.Tag as bool?) == true && !contextoItem.VendaItemSelecionado.Encomenda)
                {
                    contextoItem.ComandoCancelado = LorlarenMessageBox.LorlarenBox.Show("O produto já foi atendido por um pedido de compra. Deseja desatender o pedido?", "Desatender encomenda", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No;
                }
            }
        }

        /// <summary>
        /// Mirrors DepoisExecutarComando: on success the saved item replaces the one on the
        /// selected romaneio row and both item grids are refreshed.
        /// </summary>
        private void ContextoItem_DepoisExecutarComando(object sender, EventArgs e)
        {
            VendaItem_ViewModel contextoItem = (VendaItem_ViewModel)sender;

            if (contextoItem.ComandoCancelado)
                return;

            if (!contextoItem.Sucesso)
            {
                LorlarenMessageBox.LorlarenBox.Show(contextoItem.RespostaComando, "Ação não executada", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Sem o delay gerava um erro na hora de executar o comando commit dos itens inseridos ou removidos
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, (Action)delegate {
                ((RomaneioEntrega_ViewModel)this.DataContext).RomaneioItemSelecionado.VendaItem = contextoItem.VendaItemSelecionado;
                GradeRomaneioItem.Items.Refresh();
                GradeClienteItem.Items.Refresh();
            });
        }

        /// <summary>
        /// F3 opens the picker for the driver or vehicle field and Delete clears that field on the
        /// romaneio.
        /// </summary>
        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F3)
            {
                if (sender == TxtMotorista)
                    Button_Click(BtnMotorista, e);

                if (sender == TxtVeiculo)
                    Button_Click(BtnVeiculo, e);
            }

            else if (e.Key == Key.Delete)
            {
                if (sender == TxtMotorista)
                    (this.DataContext as RomaneioEntrega_ViewModel).RomaneioSelecionado.Motorista = null;

                if (sender == TxtVeiculo)
                    (this.DataContext as RomaneioEntrega_ViewModel).RomaneioSelecionado.Veiculo = null;
            }
        }

        #endregion
    }
}
