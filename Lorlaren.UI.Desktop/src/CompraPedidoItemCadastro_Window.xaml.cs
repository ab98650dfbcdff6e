/*
 * Lets the user edit one purchase order item in a tab, exchanging data with the opening tab
 * through the shared PantherTabs instance. OnInitialized takes the item from LastTag and the order
 * from LastTag2, then records the starting product id. The product is resolved in two ways. When
 * the code field loses focus, the typed text is looked up directly and the search dialog opens
 * only if nothing is found. The F3 key or the product button always opens the search dialog.
 * Saving validates the item, puts it back into LastTag and closes the tab. Cancelling leaves
 * LastTag null.
 */
using MahApps.Metro.Controls;
using Lorlaren.Business;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using LorlarenMessageBox;
using Lorlaren.UI.Desktop.Shared;
using Lorlaren.UI.ViewModel;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Lorlaren.UI.Desktop.Window
{
    public partial class CompraPedidoItemCadastro_Window : MetroWindow, IPantherWindow
    {
        public CompraPedidoItemCadastro_Window()
        {
            this.InitializeComponent();
        }

        public void OnInitialized(object sender, RoutedEventArgs e)
        {
            CompraPedido_ViewModel Contexto = new CompraPedido_ViewModel();
            // Subscribing here lets DepoisExecutarComando report the outcome of every command the
            // view model runs.
            Contexto.AntesExecutarComando += this.AntesExecutarComando;
            Contexto.DepoisExecutarComando += this.DepoisExecutarComando;
            this.DataContext = Contexto;

            // This item is the fallback when LastTag does not hold a CompraPedidoItem, so the form
            // opens with no product chosen.
            Contexto.PedidoItemAlterando = new CompraPedidoItem() { Produto = null };

            if (PantherTabs.Instancia.LastTag as CompraPedidoItem != null)
            {
                // The item is built from the one the opening tab placed in LastTag.
                Contexto.PedidoItemAlterando = new CompraPedidoItem(PantherTabs.Instancia.LastTag as CompraPedidoItem);
            }

            // The cast yields null if LastTag2 is not a CompraPedido, and the item is then linked
            // to a null order.
            Contexto.PedidoSelecionado = PantherTabs.Instancia.LastTag2 as CompraPedido;
            Contexto.PedidoItemAlterando.Pedido = Contexto.PedidoSelecionado;

            // This sets the baseline product id that the lost-focus handler compares against
            // before recalculating the item.
            CodigoProdutoAntes = Contexto.PedidoItemAlterando?.Produto?.Id;

            // Clearing LastTag here leaves it free to carry the result back: Save sets it to the
            // edited item and Cancel sets it to null.
            PantherTabs.Instancia.LastTag = null;
        }

        public void PantherPreviewKeyDown(object sender, KeyEventArgs e)
        {
        }

        public void AoFecharUmaAba(object sender, EventArgs e)
        {
        }

        public string AbaUuid { get; set; }

        public List<string> AbasAguardando { get; set; }

        private void AntesExecutarComando(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Checks run in order: a cancelled command shows nothing, a failed one shows its response,
        /// and a successful one shows its warnings only when there are any.
        /// </summary>
        private void DepoisExecutarComando(object sender, EventArgs e)
        {
            CompraPedido_ViewModel Contexto = sender as CompraPedido_ViewModel;

            if (Contexto.ComandoCancelado)
            {
                return;
            }

            if (!Contexto.Sucesso)
            {
                LorlarenBox.Show(Contexto.RespostaComando, "Ação não executada", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            if (Funcoes.IsNotNull(Contexto.AvisosComando))
            {
                LorlarenBox.Show(Contexto.AvisosComando, "Avisos", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }

        /// <summary>
        /// The value is replaced in OnInitialized and again each time the code field gains focus.
        /// </summary>
        private long? CodigoProdutoAntes = 0;

        private void TxtProdutoId_GotFocus(object sender, RoutedEventArgs e)
        {
            CompraPedido_ViewModel Contexto = this.DataContext as CompraPedido_ViewModel;

            if (Contexto == null || Contexto.IsBusy)
            {
                return;
            }

            if (sender == this.TxtProdutoId)
            {
                // Recording the id on focus means that leaving the field with the same product
                // avoids a second Calcular.
                CodigoProdutoAntes = Contexto.PedidoItemAlterando.Produto?.Id;
            }
        }

        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            CompraPedido_ViewModel Contexto = this.DataContext as CompraPedido_ViewModel;

            if (Contexto == null || Contexto.IsBusy)
            {
                return;
            }

            FuncoesDesktop.ExecuteSafe(delegate ()
            {
                if (sender == this.TxtProdutoId)
                {
                    // A code of "0" or an empty field means no product, so the product is cleared
                    // without a database lookup.
                    if (this.TxtProdutoId.Text == "0" || Funcoes.IsNull(this.TxtProdutoId.Text))
                    {
                        Contexto.PedidoItemAlterando.Produto = null;
                        return;
                    }
                    using (Conexao Conn = new Conexao())
                    {
                        ProdutoDal Dal = new ProdutoDal(Conn);
                        // For example, if the baseline is 15 and the user types 15, the product is
                        // reloaded but Calcular is skipped. If the user types 20, Calcular runs.
                        Produto Resultado = Dal.Pesquisar(this.TxtProdutoId.Text);
                        if (Resultado != null)
                        {
                            Contexto.PedidoItemAlterando.Produto = Resultado;
                            if (Resultado.Id != CodigoProdutoAntes)
                            {
                                CompraPedidoItemBll.Calcular(Contexto.PedidoItemAlterando, Conn);
                            }
                            return;
                        }
                        else
                        {
                            // When nothing matches, the search dialog opens prefilled with the
                            // typed text. It shows out-of-line products but hides inactive ones.
                            ProdutoListagem_Window TelaPesquisa = new ProdutoListagem_Window();
                            TelaPesquisa.TextoPesquisa = this.TxtProdutoId.Text;
                            TelaPesquisa.OcultarForaDeLinha = false;
                            TelaPesquisa.OcultarInativos = true;
                            TelaPesquisa.ShowDialog();

                            // A null Tag means the dialog closed without a choice, so focus goes
                            // back to the code field.
                            if (TelaPesquisa.Tag != null)
                            {
                                Resultado = (Produto)TelaPesquisa.Tag;
                                Contexto.PedidoItemAlterando.Produto = Resultado;
                                if (Resultado.Id != CodigoProdutoAntes)
                                {
                                    CompraPedidoItemBll.Calcular(Contexto.PedidoItemAlterando, Conn);
                                }
                            }
                            else
                            {
                                FuncoesDesktop.SetarFoco(this.TxtProdutoId);
                            }
                        }
                    }
                }
            });
        }

        /// <summary>
        /// F3 passes the text box as sender, which sends Button_Click into its product search
        /// branch.
        /// </summary>
        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            CompraPedido_ViewModel Contexto = this.DataContext as CompraPedido_ViewModel;

            if (Contexto.IsBusy)
            {
                return;
            }

            if (e.Key == System.Windows.Input.Key.F3)
            {
                this.Button_Click(sender, e);
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            CompraPedido_ViewModel Contexto = this.DataContext as CompraPedido_ViewModel;

            if (Contexto.IsBusy)
            {
                return;
            }

            FuncoesDesktop.ExecuteSafe(delegate ()
            {
                if (sender == this.TxtProdutoId || sender == this.BtnProduto)
                {
                    ProdutoListagem_Window TelaPesquisa = new ProdutoListagem_Window();
                    TelaPesquisa.TextoPesquisa = this.TxtProdutoId.Text;
                    TelaPesquisa.OcultarForaDeLinha = false;
                    TelaPesquisa.OcultarInativos = true;
                    TelaPesquisa.ShowDialog();
                    // Unlike the lost-focus path, this branch runs Calcular for any picked product
                    // without comparing it to CodigoProdutoAntes.
                    if (TelaPesquisa.Tag != null)
                    {
                        Produto Resultado = (Produto)TelaPesquisa.Tag;
                        Contexto.PedidoItemAlterando.Produto = Resultado;
                        using (Conexao Conn = new Conexao())
                        {
                            CompraPedidoItemBll.Calcular(Contexto.PedidoItemAlterando, Conn);
                        }
                    }
                }
                else if (sender == this.BtnProdutoEditar)
                {
                    // An id of 0 also counts as no product selected.
                    if (Contexto.PedidoItemAlterando.Produto == null || Contexto.PedidoItemAlterando.Produto.Id == 0)
                    {
                        LorlarenBox.Show("Selecione um produto para continuar", "Produto não selecionado", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        return;
                    }

                    // If access is denied, the handler simply returns with no message shown here.
                    if (!Sessao.Current.PermiteAcesso(NivelAcessoBll.NivProdutoAlterar))
                    {
                        return;
                    }

                    PantherTabs.Instancia.AbrirAba(typeof(ProdutoCadastro_Window), null, Contexto.PedidoItemAlterando.Produto);
                }
                else if (sender == this.BtnSalvar)
                {
                    using (Conexao Conn = new Conexao())
                    {
                        // If Validar throws, the next two lines are not reached: LastTag is not
                        // set and the tab stays open.
                        CompraPedidoItemBll.Validar(Contexto.PedidoItemAlterando, Conn);
                    }
                    // The opening tab can read the edited item from LastTag after this tab closes.
                    PantherTabs.Instancia.LastTag = Contexto.PedidoItemAlterando;
                    PantherTabs.Instancia.FecharAba(this.AbaUuid);
                }
                else if (sender == this.BtnCancelar)
                {
                    PantherTabs.Instancia.LastTag = null;
                    PantherTabs.Instancia.FecharAba(this.AbaUuid);
                }
                else if (sender == this.BtnDesfazerLigacao)
                {
                    // This removes the item's link to a sale item and to an occurrence, and leaves
                    // the product unchanged.
                    Contexto.PedidoItemAlterando.VendaItem = null;
                    Contexto.PedidoItemAlterando.Ocorrencia = null;
                }
            });
        }
    }
}
