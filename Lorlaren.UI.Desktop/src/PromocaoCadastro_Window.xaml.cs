/*
 * A WPF window for editing a promotion and its products, bound to a Promocao_ViewModel that is
 * created in OnInitialized. The window hooks the view model's before and after command events.
 * Before a command runs, it confirms a product removal, or, on save, checks each item against the
 * other stored promotions and lets the user keep the product here or drop it. After a successful
 * save, it deletes the other promotions' links that the user chose to override, then closes the
 * window or its tab. The vinculosExcluir list carries those links from the before handler to the
 * after handler of the same save.
 */
using MahApps.Metro.Controls;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using Lorlaren.UI.Desktop.Shared;
using Lorlaren.UI.ViewModel;
using LorlarenMessageBox;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace Lorlaren.UI.Desktop.Window
{
    /// <summary>
    /// Lógica interna para PromocaoCadastro_Window.xaml
    /// </summary>
    public partial class PromocaoCadastro_Window : MetroWindow, IPantherWindow
    {
        public PromocaoCadastro_Window()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The promotion to edit comes from PantherTabs.Instancia.LastTag, cast to Promocao. The
        /// handlers are attached before InicializarCommand runs, so any events raised for that
        /// command reach them as well.
        /// </summary>
        public void OnInitialized(object sender, RoutedEventArgs e)
        {
            Promocao_ViewModel contexto = new Promocao_ViewModel();
            contexto.AntesExecutarComando += AntesExecutarComando;
            contexto.DepoisExecutarComando += DepoisExecutarComando;
            DataContext = contexto;
            contexto.InicializarCommand.Execute((Core.Model.Promocao)PantherTabs.Instancia.LastTag);
        }

        public void PantherPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // F5 saves and Escape goes through the cancel confirmation; any other key is passed on
            // as unhandled.
            e.Handled = true; // assume handled true then change if wrong
            if (e.Key == Key.F5)
                (DataContext as Promocao_ViewModel).SalvarCommand.Execute(null);
            else if (e.Key == Key.Escape)
                BtnCancelar_Click(sender, e);
            else
                e.Handled = false;
        }

        /// <summary>
        /// When Funcoes.IsNull reports this empty, the window closes itself; otherwise it closes
        /// its tab through PantherTabs.
        /// </summary>
        public string AbaUuid { get; set; }

        public List<string> AbasAguardando { get; set; }

        /// <summary>
        /// Each pair holds an item of this promotion (Key) and the matching item in another
        /// promotion (Value). AntesExecutarComando fills the list during a save, and
        /// DepoisExecutarComando deletes each Value after the save succeeds.
        /// </summary>
        private List<KeyValuePair<PromocaoItem, PromocaoItem>> vinculosExcluir = new List<KeyValuePair<PromocaoItem, PromocaoItem>>();

        public void AoFecharUmaAba(object sender, EventArgs e)
        { }

        private void AntesExecutarComando(object sender, EventArgs e)
        {
            Promocao_ViewModel contexto = (Promocao_ViewModel)sender;
            if (contexto.ComandoExecutado == contexto.RemoverProdutoCommand)
            {
                // A selected item whose product Id is 0 counts as no selection, and the command is
                // cancelled.
                if (contexto.PromocaoItemSelecionado == null || contexto.PromocaoItemSelecionado.Produto.Id == 0)
                {
                    LorlarenBox.Show("Nenhum produto foi selecionado para remover", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    contexto.ComandoCancelado = true;
                    return;
                }

                // The removal is cancelled unless the user answers Yes.
                contexto.ComandoCancelado = LorlarenBox.Show($"Deseja remover o produto \"{ contexto.PromocaoItemSelecionado.Produto.Nome}\" da promoção?",
                    "Remover Produto", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes;
            }
            else if (contexto.ComandoExecutado == contexto.SalvarCommand)
            {
                using (Conexao conexao = new Conexao())
                {
                    List<Promocao> promocoesConsulta = new List<Promocao>();
                    List<PromocaoItem> itensRemover = new List<PromocaoItem>();
                    // The list is cleared so that pairs left from an earlier save that failed or
                    // was cancelled are not deleted now.
                    vinculosExcluir.Clear();
                    promocoesConsulta = new PromocaoDal(conexao).Listar(CargaBusca.Grade);

                    // An existing promotion's own stored copy is dropped from the list, so its
                    // items are not reported as clashing with themselves. For a promotion with Id
                    // 0, nothing is dropped.
                    if (contexto.PromocaoSelecionada?.Id > 0)
                        promocoesConsulta.RemoveAll(x => x.Id == contexto.PromocaoSelecionada.Id);

                    for (int i = 0; i < contexto.PromocaoSelecionada.Itens.Count; i++)
                    {
                        PromocaoItem itemAtual = contexto.PromocaoSelecionada.Itens[i];
                        foreach (Promocao p in promocoesConsulta)
                        {
                            // Reloaded on every pass from the database.
                            p.Itens = new PromocaoItemDal(conexao).Listar(p, CargaBusca.Grade);
                            if (p.Itens.Exists(x => x.Produto.Id == itemAtual.Produto.Id))
                            {

                                // Yes marks the product's link to the other promotion for deletion
                                // once this save succeeds, so it stays here. No drops it from
                                // this promotion instead.
                                if (LorlarenBox.Show($"O produto {itemAtual.Produto.Id} - {itemAtual.Produto.Nome} já está ligado a promoção {p.Id} = {p.Nome}, deseja manter o item?",
                                    "Atenção", MessageBoxButton.YesNo, MessageBoxImage.Asterisk) == MessageBoxResult.Yes)
                                    vinculosExcluir.Add(new KeyValuePair<PromocaoItem, PromocaoItem>(itemAtual, p.Itens.Find(x => x.Produto.Id == itemAtual.Produto.Id)));
                                else itensRemover.Add(itemAtual);
                            }

                        }

                    }

                    // Items are removed only after the indexed loop ends, because removing them
                    // inside it would shift the indexes and skip items.
                    foreach (PromocaoItem item in itensRemover)
                        contexto.PromocaoSelecionada.Itens.Remove(item);
                    // A product dropped from this promotion keeps its link in the other promotion,
                    // so its pending deletions are discarded.
                    vinculosExcluir.RemoveAll(v => itensRemover.Contains(v.Key));
                }
            }

        }

        private void DepoisExecutarComando(object sender, EventArgs e)
        {
            Promocao_ViewModel contexto = (Promocao_ViewModel)sender;
            // A cancelled command ends silently, because the before handler already told the user
            // why.
            if (contexto.ComandoCancelado) return;

            if (!contexto.Sucesso)
            {
                LorlarenBox.Show(contexto.RespostaComando, "Operação não realizada", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            if (contexto.ComandoExecutado == contexto.RemoverProdutoCommand)
            {
                // The grid is refreshed through the dispatcher at Background priority so that it
                // shows the item list without the removed product.
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                {
                    GradePromocao.Items.Refresh();
                }));
            }
            else if (contexto.ComandoExecutado == contexto.SalvarCommand)
            {
                // This runs after the command's own try, so a failure here is shown rather than
                // left to escape.
                FuncoesDesktop.ExecuteSafe(() =>
                {
                    // One connection serves all deletions. Each call deletes the other promotion's
                    // item (v.Value), not this promotion's item.
                    using (Conexao conexao = new Conexao())
                        foreach (KeyValuePair<PromocaoItem, PromocaoItem> v in vinculosExcluir)
                            new PromocaoItemDal(conexao).Excluir(v.Value);
                });
                // The list is cleared even if a deletion threw, so the next save starts empty.
                vinculosExcluir.Clear();

                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                {
                    if (Funcoes.IsNull(AbaUuid))
                    {
                        this.Close();
                    }
                    else
                    {
                        PantherTabs.Instancia.FecharAba(AbaUuid);
                    }

                }));
            }
        }

        /// <summary>
        /// Opens the product list as a modal dialog, which returns the chosen product through its
        /// Tag. A null Tag or a product already in the promotion adds nothing. A new item is priced
        /// at the product's VendaValor and passes through contexto.Tag before it is added.
        /// </summary>
        private void BtnAdicionar_Click(object sender, RoutedEventArgs e)
        {
            Promocao_ViewModel contexto = (Promocao_ViewModel)DataContext;
            FuncoesDesktop.ExecuteSafe(() =>
            {
                ProdutoListagem_Window janelaProduto = new ProdutoListagem_Window();
                janelaProduto.ShowDialog();
                if (janelaProduto.Tag == null)
                    return;

                Produto produto = (Produto)janelaProduto.Tag;
                if (contexto.PromocaoSelecionada.Itens.Exists(p => p.Produto.Id == produto.Id))
                    return;

                contexto.Tag = new PromocaoItem
                {
                    Promocao = contexto.PromocaoSelecionada,
                    Produto = produto,
                    Valor = produto.VendaValor
                };

                contexto.PromocaoSelecionada.Itens.Add((PromocaoItem)contexto.Tag);
                GradePromocao.Items.Refresh();
            });
        }

        /// <summary>
        /// Escape in PantherPreviewKeyDown also comes here. Answering No keeps the window open with
        /// its edits.
        /// </summary>
        private void BtnCancelar_Click(object sender, RoutedEventArgs e)
        {
            if (LorlarenBox.Show("Deseja cancelar a edição (as informações alteradas serão perdidadas)?", "Cancelar Operação", MessageBoxButton.YesNo, MessageBoxImage.Asterisk) == MessageBoxResult.Yes)
            {
                if (Funcoes.IsNull(AbaUuid))
                {
                    this.Close();
                }
                else
                {
                    PantherTabs.Instancia.FecharAba(AbaUuid);
                }
            }
        }

    }
}
