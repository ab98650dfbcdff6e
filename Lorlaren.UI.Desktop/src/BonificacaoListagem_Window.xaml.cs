/*
 * Lists Bonificacao records through Bonificacao_ViewModel and plays one of two roles, chosen by
 * whether AbaUuid is set. Inside a tab it offers Carregar, which opens the selected record in a
 * BonificacaoCadastro_Window tab. Opened directly, it acts as a picker: Selecionar or Sair hands
 * the chosen record, or null, back through Tag and closes. OnInitialized builds the view model and
 * hooks its post-command event, then loads or starts editing any Bonificacao left in
 * PantherTabs.Instancia.LastTag. Item lines are fetched on a background task the first time a
 * record's items panel opens.
 */
using MaterialDesignThemes.Wpf;
using MahApps.Metro.Controls;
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
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace Lorlaren.UI.Desktop.Window
{
    public partial class BonificacaoListagem_Window : MetroWindow, IPantherWindow
    {
        public BonificacaoListagem_Window()
        {
            InitializeComponent();
        }

        public void OnInitialized(object sender, RoutedEventArgs e)
        {
            // AbaUuid is read here, so it must be assigned before this handler runs. When it is
            // null the window is a picker and shows Selecionar and Sair; when it is set, only
            // Carregar shows.
            BtnSelecionar.Visibility = Funcoes.IsNull(AbaUuid) ? Visibility.Visible : Visibility.Collapsed;
            BtnSair.Visibility = Funcoes.IsNull(AbaUuid) ? Visibility.Visible : Visibility.Collapsed;
            BtnCarregar.Visibility = Funcoes.IsNotNull(AbaUuid) ? Visibility.Visible : Visibility.Collapsed;
            PanelMaisFiltros.Visibility = Visibility.Collapsed;
            var model = new Bonificacao_ViewModel();
            model.DepoisExecutarComando += DepoisExecutarComando;
            DataContext = model;
            // A record with Id above zero is reloaded from its Id; an Id of zero or less starts
            // editing the passed object as it stands.
            if (PantherTabs.Instancia.LastTag is Bonificacao)
            {
                var dto = PantherTabs.Instancia.LastTag as Bonificacao;
                model.BonificacaoSelecionada = dto;
                if (dto.Id > 0)
                    model.CarregarCommand.Execute(dto.Id);
                else
                    model.IniciarEdicaoCommand.Execute(null);
            }
        }

        /// <summary>
        /// Runs after every view model command. A cancelled command shows nothing. A failure shows
        /// RespostaComando and stops, so warnings appear only after a success.
        /// </summary>
        private void DepoisExecutarComando(object sender, EventArgs e)
        {
            var contexto = (Bonificacao_ViewModel)sender;
            if (contexto.ComandoCancelado) return;
            if (!contexto.Sucesso)
            {
                LorlarenMessageBox.LorlarenBox.Show(contexto.RespostaComando, "Ação não executada", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }
            if (Funcoes.IsNotNull(contexto.AvisosComando))
            {
                LorlarenMessageBox.LorlarenBox.Show(contexto.AvisosComando, "Avisos", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }

        /// <summary>
        /// F3 opens the same picker a click would. Delete clears the filter tied to the sender; on
        /// any other control it changes nothing.
        /// </summary>
        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            var contexto = (Bonificacao_ViewModel)DataContext;
            if (e.Key == Key.F3)
            {
                Button_Click(sender, e);
                return;
            }
            if (e.Key == Key.Delete)
            {
                if (sender == CmbStatus)
                    contexto.FiltroStatus = null;
                else if (new object[] { TxtCliente, BtnCliente }.Contains(sender))
                    contexto.FiltroCliente = null;
                else if (new object[] { TxtProduto, BtnProduto }.Contains(sender))
                    contexto.FiltroProduto = null;

                if (sender == CmbEmpresa)
                    contexto.FiltroEmpresa = null;
            }
        }

        /// <summary>
        /// A double-click opens the items panel, but only when not busy and when the selected
        /// record has a nonzero Id.
        /// </summary>
        private void DataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var contexto = (Bonificacao_ViewModel)DataContext;
            if (contexto.IsBusy || contexto.BonificacaoSelecionada == null || contexto.BonificacaoSelecionada.Id == 0) return;
            ListarItens();
        }

        /// <summary>
        /// Selection changes reload items only while the panel is already open, so a single click
        /// never opens it.
        /// </summary>
        private void DataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var contexto = (Bonificacao_ViewModel)DataContext;
            if (contexto.IsBusy || contexto.BonificacaoSelecionada == null
                || contexto.BonificacaoSelecionada.Id == 0 || !PanelItens.IsOpen) return;
            ListarItens();
        }

        /// <summary>
        /// The record is captured before Task.Run, so a later selection change cannot swap it
        /// mid-load. IsBusy stays true for the whole task, which makes both grid handlers skip
        /// while loading.
        /// </summary>
        private void ListarItens()
        {
            var contexto = (Bonificacao_ViewModel)DataContext;
            var bonificacao = contexto.BonificacaoSelecionada;
            Task.Run(() =>
            {
                try
                {
                    contexto.IsBusy = true;
                    // Loaded items stay cached on the record, so the database is queried only
                    // while the list is empty. A record that truly has no items is therefore
                    // queried again on every open.
                    if (!bonificacao.Itens.Any())
                    {
                        using (var conexao = new Conexao())
                        {
                            var itensResposta = new BonificacaoItemDal(conexao)
                                        .Listar(bonificacao);
                            bonificacao.Itens = itensResposta;
                        }
                    }

                    // The popup is a UI element, so opening it is marshalled back to the
                    // dispatcher thread from the worker task.
                    Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                    {
                        PanelItens.IsOpen = true;
                    }));
                }
                catch (Exception ex)
                {
                    Funcoes.GravarLog(ex);
                    LorlarenMessageBox.LorlarenBox.Show(ex.Message, "Processo não executado",
                                    MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
                finally
                {
                    // The finally block clears IsBusy even when loading throws, so the grid
                    // handlers are not blocked afterwards.
                    contexto.IsBusy = false;
                }
            });
        }

        private void BtnSelecionar_Click(object sender, RoutedEventArgs e)
        {
            var contexto = (Bonificacao_ViewModel)DataContext;
            if (contexto.BonificacaoSelecionada == null || contexto.BonificacaoSelecionada.Id == 0)
            {
                LorlarenMessageBox.LorlarenBox.Show("Selecione um registro para continuar", "Nenhum registro selecionada",
                                                    MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }
            // The caller reads Tag after ShowDialog returns, the same way Button_Click reads the
            // Pessoa and Produto pickers.
            Tag = contexto.BonificacaoSelecionada;
            Close();
        }

        private void BtnCarregar_Click(object sender, RoutedEventArgs e)
        {
            var contexto = (Bonificacao_ViewModel)DataContext;
            if (contexto.BonificacaoSelecionada != null && contexto.BonificacaoSelecionada.Id != 0)
                PantherTabs.Instancia.AbrirAba(typeof(BonificacaoCadastro_Window), null,
                    contexto.BonificacaoSelecionada);
        }

        private void BtnSair_Click(object sender, RoutedEventArgs e)
        {
            // A null Tag tells the caller that nothing was chosen.
            Tag = null;
            Close();
        }

        private void BtnMaisFiltro_Click(object sender, RoutedEventArgs e)
        {
            // The toggle is based on current visibility, and the icon and label follow it: Minus
            // and "Menos Filtros" while the panel is shown.
            var exibir = !PanelMaisFiltros.IsVisible;
            PanelMaisFiltros.Visibility = exibir ? Visibility.Visible : Visibility.Collapsed;
            ImgMaisFiltro.Kind = exibir ? PackIconKind.Minus : PackIconKind.Plus;
            LblMaisFiltro.Text = exibir ? "Menos Filtros" : "Mais Filtros";
        }

        /// <summary>
        /// Each picker is modal. A null Tag from it leaves the current filter unchanged, so closing
        /// without a choice keeps the old value.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            var contexto = (Bonificacao_ViewModel)DataContext;
            if (new object[] { TxtCliente, BtnCliente }.Contains(sender))
            {
                var wPessoa = new PessoaListagem_Window
                {
                    _TipoDePessoaBusca = PessoaListagem_Window.TipoDePessoaBusca.Cliente
                };
                wPessoa.ShowDialog();
                if (wPessoa.Tag != null)
                    contexto.FiltroCliente = (Pessoa)wPessoa.Tag;
            }
            else if (new object[] { TxtProduto, BtnProduto }.Contains(sender))
            {
                var wProduto = new ProdutoListagem_Window();
                wProduto.ShowDialog();
                if (wProduto.Tag != null)
                    contexto.FiltroProduto = (Produto)wProduto.Tag;
            }
        }

        public void PantherPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Handled is reset only for keys not listed here, so F2, F6 and Escape never reach
            // other handlers. Escape calls BtnSair_Click even in a tab, where its button is
            // hidden.
            e.Handled = true;
            // F2 and F6 act only while their button is shown: Carregar in a tab, Selecionar in
            // the picker.
            if (e.Key == Key.F2) { if (BtnCarregar.IsVisible) BtnCarregar_Click(BtnCarregar, e); }
            else if (e.Key == Key.F6) { if (BtnSelecionar.IsVisible) BtnSelecionar_Click(BtnSelecionar, e); }
            else if (e.Key == Key.Escape) BtnSair_Click(BtnSair, e);
            else e.Handled = false;
        }

        public string AbaUuid { get; set; }
        public List<string> AbasAguardando { get; set; }
        public void AoFecharUmaAba(object sender, EventArgs e)
        {
        }
    }
}
