/*
 * Lists stock transfers through an EstoqueTransferencia_ViewModel and runs in one of two modes
 * chosen by AbaUuid. With no AbaUuid it acts as a modal picker: the selected transfer comes back
 * to the caller through Tag. With an AbaUuid it acts as a tab and opens the selected transfer in a
 * EstoqueTransferenciaCadastro_Window tab. Filters are filled from lookup dialogs, cleared with
 * Delete, and can be opened with F3. A transfer's items are loaded in the background on demand and
 * shown in PanelItens, and view-model command results are reported in message boxes.
 */
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using Lorlaren.UI.Desktop.Shared;
using Lorlaren.UI.ViewModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace Lorlaren.UI.Desktop.Window
{
    public partial class EstoqueTransferenciaListagem_Window : MahApps.Metro.Controls.MetroWindow, IPantherWindow
    {
        public EstoqueTransferenciaListagem_Window()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Button visibility is fixed here from AbaUuid, so AbaUuid must be assigned before this
        /// runs. A null AbaUuid shows Selecionar and Sair (picker mode). Otherwise only Carregar is
        /// shown (tab mode).
        /// </summary>
        public void OnInitialized(object sender, RoutedEventArgs e)
        {
            BtnSelecionar.Visibility = AbaUuid.IsNull() ? Visibility.Visible : Visibility.Collapsed;
            BtnSair.Visibility = AbaUuid.IsNull() ? Visibility.Visible : Visibility.Collapsed;
            BtnCarrregar.Visibility = AbaUuid.IsNotNull() ? Visibility.Visible : Visibility.Collapsed;
            PanelMaisFiltros1.Visibility = Visibility.Collapsed;

            // A fresh view model is created on every call. The command events are wired before it
            // becomes the DataContext, so the commands run below already report through
            // DepoisExecutarComando.
            var contexto = new EstoqueTransferencia_ViewModel();
            contexto.AntesExecutarComando += AntesExecutarComando;
            contexto.DepoisExecutarComando += DepoisExecutarComando;
            this.DataContext = contexto;

            // Restores the transfer stored in the tab's last tag. An Id above zero reloads that
            // record from its Id. Zero or a negative Id starts an edit instead, for an unsaved
            // record.
            if (PantherTabs.Instancia.LastTag is EstoqueTransferencia)
            {
                var item = PantherTabs.Instancia.LastTag as EstoqueTransferencia;
                contexto.TransferenciaSelecionada = item;

                if (item.Id > 0)
                {
                    // Carregando o cadastro do item que estava selecionado anteriormente
                    contexto.CarregarTransferenciaCommand.Execute(item.Id);
                }
                else
                {
                    // Carregando um cadastro novo do item que estava aguardando
                    contexto.IniciarEdicaoCommand.Execute(null);
                }
            }
        }

        public void PantherPreviewKeyDown(object sender, KeyEventArgs e)
        {
        }

        public void AoFecharUmaAba(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Null means picker mode; see OnInitialized.
        /// </summary>
        public string AbaUuid { get; set; }
        public List<string> AbasAguardando { get; set; }

        private void AntesExecutarComando(object sender, EventArgs e)
        {
            var contexto = (EstoqueTransferencia_ViewModel)sender;
        }

        /// <summary>
        /// Checks run in order and stop at the first match. A cancelled command shows nothing. A
        /// failed one shows RespostaComando. A successful one with warnings shows AvisosComando.
        /// </summary>
        private void DepoisExecutarComando(object sender, EventArgs e)
        {
            var contexto = (EstoqueTransferencia_ViewModel)sender;
            if (contexto.ComandoCancelado == true)
                return;

            if (contexto.Sucesso == false)
            {
                LorlarenMessageBox.LorlarenBox.Show(contexto.RespostaComando, "Ação não executada", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            if (contexto.AvisosComando.IsNotNull())
            {
                LorlarenMessageBox.LorlarenBox.Show(contexto.AvisosComando, "Avisos", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
        }

        private void BtnMaisFiltro_Click(object sender, RoutedEventArgs e)
        {
            // flag is true when the panel is hidden now, so one click shows it with a minus icon
            // and "Menos Filtros", and the next click reverses all three.
            var flag = PanelMaisFiltros1.IsVisible == false;
            PanelMaisFiltros1.Visibility = flag ? Visibility.Visible : Visibility.Collapsed;
            ImgMaisFiltro.Kind = flag ? MaterialDesignThemes.Wpf.PackIconKind.Minus : MaterialDesignThemes.Wpf.PackIconKind.Plus;
            LblMaisFiltro.Text = flag ? "Menos Filtros" : "Mais Filtros";
        }

        /// <summary>
        /// Opens the items panel for the selected transfer. Clicks are ignored while a load is
        /// running or when the selection has Id 0.
        /// </summary>
        private void DataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var contexto = (EstoqueTransferencia_ViewModel)this.DataContext;
            if (contexto.IsBusy)
                return;

            if (contexto.TransferenciaSelecionada == null || contexto.TransferenciaSelecionada.Id == 0)
                return;

            ListarItens();
        }
        /// <summary>
        /// Only refreshes the items while PanelItens is already open, so moving through the grid
        /// keeps the panel in step without ever opening it.
        /// </summary>
        private void DataGrid_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            var contexto = (EstoqueTransferencia_ViewModel)this.DataContext;
            if (contexto.IsBusy)
                return;

            if (contexto.TransferenciaSelecionada == null || contexto.TransferenciaSelecionada.Id == 0)
                return;

            if (PanelItens.IsOpen == false)
                return;

            ListarItens();
        }

        /// <summary>
        /// Runs on a thread-pool thread so the grid stays responsive. IsBusy is set at the start,
        /// and the busy checks in both handlers skip new requests until the finally block clears
        /// it, even after an error. Items are read from the database only when the transfer's list
        /// is empty. Once loaded they stay on the transfer object, so reselecting it opens the
        /// panel with no query.
        /// </summary>
        private void ListarItens()
        {
            var contexto = (EstoqueTransferencia_ViewModel)this.DataContext;
            Task.Run(() =>
            {
                try
                {
                    contexto.IsBusy = true;

                    if (contexto.TransferenciaSelecionada.Itens.Any() == false)
                    {
                        using (var conexao = new Conexao())
                        {
                            contexto.TransferenciaSelecionada.Itens = new EstoqueTransferenciaItemDal(conexao).Listar(contexto.TransferenciaSelecionada, null, null, CargaBusca.Completa);
                        }
                    }

                    // PanelItens is a UI element, so opening it is marshalled to the dispatcher
                    // thread instead of being set from the background task.
                    Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background,
                    new Action(() =>
                    {
                        PanelItens.IsOpen = true;
                    }));
                }
                catch (Exception ex)
                {
                    // A failed load is logged and shown as a warning, and the panel stays as it
                    // was.
                    Funcoes.GravarLog(ex);
                    LorlarenMessageBox.LorlarenBox.Show(ex.Message, "Processo não executado", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                finally
                {
                    contexto.IsBusy = false;
                }
            });
        }

        /// <summary>
        /// F3 passes the same sender on to Button_Click, so the matching lookup dialog opens from
        /// its text box as well as its button. Delete clears only the filter tied to the control
        /// that raised the event. Other keys are ignored.
        /// </summary>
        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            var context = (EstoqueTransferencia_ViewModel)this.DataContext;

            if (e.Key == Key.F3)
            {
                Button_Click(sender, e);
                return;
            }

            if (e.Key == Key.Delete)
            {
                if (sender == CmbStatus)
                    context.FiltroStatus = null;
                else if (new object[] { TxtDestino, BtnDestino }.Contains(sender))
                    context.FiltroDestino = null;
                else if (new object[] { TxtOrigem, BtnOrigem }.Contains(sender))
                    context.FiltroOrigem = null;
                else if (new object[] { TxtMotorista, BtnMotorista }.Contains(sender))
                    context.FiltroMotorista = null;
                else if (new object[] { TxtProduto, BtnProduto }.Contains(sender))
                    context.FiltroProduto = null;
                return;
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            var context = (EstoqueTransferencia_ViewModel)this.DataContext;

            // Each lookup dialog is modal. A null Tag when it closes means nothing was picked, and
            // the current filter is kept. Otherwise Tag is cast to the filter's type.
            if (new object[] { TxtDestino, BtnDestino }.Contains(sender))
            {
                var w = new DepositoListagem_Window();
                w.ShowDialog();

                if (w.Tag != null)
                    context.FiltroDestino = (Deposito)w.Tag;
            }
            else if (new object[] { TxtOrigem, BtnOrigem }.Contains(sender))
            {
                var w = new DepositoListagem_Window();
                w.ShowDialog();

                if (w.Tag != null)
                    context.FiltroOrigem = (Deposito)w.Tag;
            }
            else if (new object[] { TxtMotorista, BtnMotorista }.Contains(sender))
            {
                var w = new PessoaListagem_Window();
                // Limits the person lookup to the Funcionario type, so the driver filter is chosen
                // only from those records.
                w._TipoDePessoaBusca = PessoaListagem_Window.TipoDePessoaBusca.Funcionario;
                w.ShowDialog();

                if (w.Tag != null)
                    context.FiltroMotorista = (Pessoa)w.Tag;
            }
            else if (new object[] { TxtProduto, BtnProduto }.Contains(sender))
            {
                var w = new ProdutoListagem_Window();
                w.ShowDialog();

                if (w.Tag != null)
                    context.FiltroProduto = (Produto)w.Tag;
            }
        }

        /// <summary>
        /// Picker mode: hands the selected transfer to the caller through Tag and closes. With no
        /// selection or Id 0 it shows a warning and leaves the window open.
        /// </summary>
        private void BtnSelecionar_Click(object sender, RoutedEventArgs e)
        {
            var context = (EstoqueTransferencia_ViewModel)this.DataContext;
            if (context.TransferenciaSelecionada == null || context.TransferenciaSelecionada.Id == 0)
            {
                LorlarenMessageBox.LorlarenBox.Show("Selecione um registro para continuar", "Nenhum registro selecionada", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            Tag = context.TransferenciaSelecionada;
            Close();
        }

        /// <summary>
        /// Tab mode: opens a cadastro tab with the selected transfer as its tag. With no selection
        /// or Id 0 it does nothing, without a message.
        /// </summary>
        private void BtnCarrregar_Click(object sender, RoutedEventArgs e)
        {
            var context = (EstoqueTransferencia_ViewModel)this.DataContext;
            if (context.TransferenciaSelecionada != null && context.TransferenciaSelecionada.Id != 0)
                PantherTabs.Instancia.AbrirAba(typeof(EstoqueTransferenciaCadastro_Window), null, context.TransferenciaSelecionada);

        }

        private void BtnSair_Click(object sender, RoutedEventArgs e)
        {
            // Tag is cleared so the caller reads the close as no selection, even if an earlier
            // step had set it.
            this.Tag = null;
            this.Close();
        }

    }
}
