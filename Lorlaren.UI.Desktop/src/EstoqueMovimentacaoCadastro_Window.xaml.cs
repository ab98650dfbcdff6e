using MahApps.Metro.Controls;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using Lorlaren.UI.Desktop.Shared;
using Lorlaren.UI.ViewModel;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace Lorlaren.UI.Desktop.Window
{
    /// <summary>
    /// Lógica interna para EstoqueMovimentacaoCadastro_Window.xaml
    /// </summary>
    public partial class EstoqueMovimentacaoCadastro_Window : MetroWindow, IPantherWindow
    {
        #region "Construtores"
        /// <summary>
        /// Construtor principal
        /// </summary>
        public EstoqueMovimentacaoCadastro_Window()
        {
            InitializeComponent();
        }
        #endregion

        #region "Métodos de ciclos de vida"
        /// <summary>
        /// Executa as operações de inicialização da janela
        /// </summary>
        /// <param name="sender">Janela que chamou o evento</param>
        /// <param name="e">Argumentos extras</param>
        public void OnInitialized(object sender, RoutedEventArgs e)
        {
            // Product is the first field for a new movement. An edit moves focus below.
            FuncoesDesktop.SetarFoco(TxtProduto);
            DataContext = new EstoqueMovimentacao_ViewModel();
            ((EstoqueMovimentacao_ViewModel)DataContext).DepoisExecutarComando += DepoisExecutarComando;

            // A movement left in LastTag means an existing record is being edited. Its origin is
            // locked and focus moves to the first editable field.
            if (PantherTabs.Instancia.LastTag is EstoqueMovimentacao)
            {
                ((EstoqueMovimentacao_ViewModel)DataContext).MovimentacaoSelecionada = (EstoqueMovimentacao)PantherTabs.Instancia.LastTag;

                TxtOrigem.IsTabStop = false;
                TxtOrigem.IsReadOnly = true;

                // Products with lots start at the lot field. Other products go straight to
                // quantity.
                if (((EstoqueMovimentacao_ViewModel)DataContext).MovimentacaoSelecionada.Produto.PossuiLote)
                {
                    FuncoesDesktop.SetarFoco(TxtLote);
                }
                else
                {
                    FuncoesDesktop.SetarFoco(TxtQuantidade);
                }
            }
        }

        /// <summary>
        /// Captura a tecla pressionada de hotkey
        /// </summary>
        /// <param name="sender">Janela que chamou o evento</param>
        /// <param name="e">Argumentos extras</param>
        public void PantherPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // The key is marked handled first and released at the end, so only Escape and F5 are
            // swallowed. Every other key keeps routing.
            e.Handled = true;

            if (e.Key == Key.Escape)
            {
                BtnCancelar_Click(sender, e);
                return;
            }

            //F5 - Salvar
            if (e.Key == Key.F5)
            {
                ((EstoqueMovimentacao_ViewModel)DataContext).SalvarCommand.Execute(null);
                return;
            }

            e.Handled = false;
        }

        /// <summary>
        /// Método executado ao fechar um aba
        /// </summary>
        /// <param name="sender">Janela que chamou o evento</param>
        /// <param name="e">Argumentos extras</param>
        public void AoFecharUmaAba(object sender, EventArgs e)
        {
        }
        #endregion

        #region "Propriedades"
        /// <summary>
        /// Captura o id da aba de um controle filho
        /// </summary>
        public string AbaUuid { get; set; }

        /// <summary>
        /// Obtém as abas que estão no grupo aguardando para ser retiradas da tela
        /// </summary>
        public List<string> AbasAguardando { get; set; }
        #endregion

        #region "Eventos e métodos dos controles"
        /// <summary>
        /// Evento do comando enviado pela ViewModel
        /// </summary>
        /// <param name="sender">Janela que chamou o evento</param>
        /// <param name="e">Argumentos extras</param>
        private void DepoisExecutarComando(object sender, EventArgs e)
        {
            EstoqueMovimentacao_ViewModel contexto = (EstoqueMovimentacao_ViewModel)sender;

            // A failed command shows its message only when it was not cancelled.
            if (!contexto.ComandoCancelado && !contexto.Sucesso)
            {
                LorlarenMessageBox.LorlarenBox.Show(contexto.RespostaComando, "Processo não executado", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Runs only after a successful save.
            if (contexto.ComandoExecutado == contexto.SalvarCommand && contexto.Sucesso)
            {
                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new System.Action(() => {
                    // Without a tab id, the window is standalone and closes itself. Otherwise its
                    // tab is removed through PantherTabs.
                    if (AbaUuid.IsNull())
                        Close();
                    else
                        PantherTabs.Instancia.FecharAba(AbaUuid);
                }));
            }
        }

        /// <summary>
        /// Método da tecla pressionada do texto
        /// </summary>
        /// <param name="sender">Controles</param>
        /// <param name="e">Argumentos extras</param>
        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key.Equals(Key.F3))
            {
                // F3 in either read-only field opens the same picker as its button.
                Button_Click(sender, e);
            }
        }

        /// <summary>
        /// Método do clique do botão
        /// </summary>
        /// <param name="sender">Controles</param>
        /// <param name="e">Argumentos extras</param>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            EstoqueMovimentacao_ViewModel viewModel = (EstoqueMovimentacao_ViewModel)DataContext;

            if (sender == TxtProduto || sender == BtnProduto)
            {
                var window = new ProdutoListagem_Window();
                window.ShowDialog();

                // A null Tag means nothing was picked, and the current product stays.
                if (window.Tag != null)
                    viewModel.MovimentacaoSelecionada.Produto = (Produto)window.Tag;
            }
            else if (sender == TxtDeposito || sender == BtnDeposito)
            {
                var window = new DepositoListagem_Window();
                window.ShowDialog();

                // A null Tag means nothing was picked, and the current warehouse stays.
                if (window.Tag != null)
                    viewModel.MovimentacaoSelecionada.Deposito = (Deposito)window.Tag;
            }
        }

        /// <summary>
        /// Método do lost focus do campo de quantidade
        /// </summary>
        /// <param name="sender">Controles</param>
        /// <param name="e">Argumentos extras</param>
        private void TxtQuantidade_LostFocus(object sender, RoutedEventArgs e)
        {
            EstoqueMovimentacao_ViewModel viewModel = (EstoqueMovimentacao_ViewModel)DataContext;

            // Rounds a quantity that is not a multiple of MultiploVenda up to the next multiple,
            // away from zero, and keeps its sign. Example: MultiploVenda 3, Estoque 7 gives 9, and
            // -7 gives -9. Exact multiples, zero included, are left unchanged.
            if (viewModel.MovimentacaoSelecionada.Estoque % viewModel.MovimentacaoSelecionada.Produto.MultiploVenda != 0)
            {
                // The sign is saved here because ForcaPositivo removes it and the rounding below
                // works on the absolute value.
                bool isNegativo = viewModel.MovimentacaoSelecionada.Estoque < 0;
                viewModel.MovimentacaoSelecionada.Estoque = viewModel.MovimentacaoSelecionada.Estoque.ForcaPositivo();

                // The cast drops the fraction, so this is the whole multiples already held plus
                // one. Example: 7 / 3 = 2.33, so partes = 2 + 1 = 3.
                long partes = (long)(viewModel.MovimentacaoSelecionada.Estoque / viewModel.MovimentacaoSelecionada.Produto.MultiploVenda) + 1;
                viewModel.MovimentacaoSelecionada.Estoque = (partes * viewModel.MovimentacaoSelecionada.Produto.MultiploVenda);

                if (isNegativo)
                    viewModel.MovimentacaoSelecionada.Estoque = -viewModel.MovimentacaoSelecionada.Estoque;
            }
        }

        /// <summary>
        /// Método do botão de cancelada da operação
        /// </summary>
        /// <param name="sender">Controles</param>
        /// <param name="e">Argumentos extras</param>
        private void BtnCancelar_Click(object sender, RoutedEventArgs e)
        {
            // Closes the same way as after a save, but only once the user confirms losing the
            // changes.
            if (LorlarenMessageBox.LorlarenBox.Show("Deseja cancelar a edição (as informações alteradas serão perdidadas)?", "Cancelar Operação", MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
            {
                if (AbaUuid.IsNull())
                    Close();
                else
                    PantherTabs.Instancia.FecharAba(AbaUuid);
            }            
        }
        #endregion
    }
}
