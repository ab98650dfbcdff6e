/*
 * Edit form for a TabelaFiscal record and its list of TabelaFiscalItem rows, opened as a window or
 * a tab, with the record taken from PantherTabs.Instancia.LastTag. A TabelaFiscal_ViewModel
 * performs initialization and saving; its DepoisExecutarComando handler reports failures and
 * closes the form after a successful save. Adding, cloning and removing items each copy
 * TabelaSelecionada.Itens into a new list, change the copy, and assign it back whole. F3 on the
 * Natureza.Nome column opens NaturezaOperacaoListagem_Window as a modal picker and writes the
 * chosen NaturezaOperacao into the current item.
 */
using Lorlaren.Business;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using Lorlaren.UI.Desktop.Shared;
using Lorlaren.UI.ViewModel;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace Lorlaren.UI.Desktop.Window
{
    /// <summary>
    /// Interaction logic for TabelaFiscalCadastro_Window.xaml
    /// </summary>
    public partial class TabelaFiscalCadastro_Window : MahApps.Metro.Controls.MetroWindow, IPantherWindow
    {
        public TabelaFiscalCadastro_Window()
        {
            this.InitializeComponent();
        }

        public void OnInitialized(object sender, RoutedEventArgs e)
        {
            FuncoesDesktop.SetarFoco(this.TxtNome);

            TabelaFiscal_ViewModel viewModel = new TabelaFiscal_ViewModel();
            viewModel.DepoisExecutarComando += DepoisExecutarComando;
            this.DataContext = viewModel;

            // The cast requires LastTag to be null or a TabelaFiscal.
            viewModel.InicializarCommand.Execute((TabelaFiscal)(PantherTabs.Instancia.LastTag));
        }

        public void PantherPreviewKeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = true;

            if (e.Key == Key.F5)
            {
                ((TabelaFiscal_ViewModel)this.DataContext).SalvarCommand.Execute(null);

                return;
            }
            else if (e.Key == Key.F6)
            {
                // F6 forwards its own sender to Button_Click, which treats any sender other than
                // BtnClonar as a request to add an empty item.
                Button_Click(sender, e);
                return;
            }
            else if (e.Key == Key.F3)
            {
                // F3 is caught here wherever focus is; GradeItens_PreviewKeyDown then checks the
                // grid's current column itself.
                GradeItens_PreviewKeyDown(sender, e);
                return;
            }

            e.Handled = false;
        }

        public string AbaUuid
        {
            get;
            set;
        }

        public List<string> AbasAguardando
        {
            get;
            set;
        }

        public void AoFecharUmaAba(object sender, EventArgs e)
        {
            
        }

        private void DepoisExecutarComando(object sender, EventArgs e)
        {
            TabelaFiscal_ViewModel viewModel = (TabelaFiscal_ViewModel)sender;

            // Caso ocorra algum erro
            if (!viewModel.ComandoCancelado && !viewModel.Sucesso)
            {
                // A failed command returns before the save check, so the form stays open with its
                // edits for correction.
                LorlarenMessageBox.LorlarenBox.Show(viewModel.RespostaComando, "Processo não executado", MessageBoxButton.OK, MessageBoxImage.Exclamation, null);

                return;
            }

            // Caso o comando executado seja salvar e o processo tenha sido um sucesso, fechar a janela
            if (viewModel.ComandoExecutado == viewModel.SalvarCommand && viewModel.Sucesso)
            {
                // The close is marshalled onto the application dispatcher at Background priority;
                // the window-or-tab choice follows AbaUuid, as in BtnCancelar_Click.
                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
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

        /// <summary>
        /// Reports failures of a TabelaFiscalItem_ViewModel command in the same way as the table
        /// handler, but never closes the form.
        /// </summary>
        private void Item_DepoisExecutarComando(object sender, EventArgs e)
        {
            TabelaFiscalItem_ViewModel viewModel = (TabelaFiscalItem_ViewModel)sender;

            // Caso ocorra algum erro
            if (!viewModel.ComandoCancelado && !viewModel.Sucesso)
            {
                LorlarenMessageBox.LorlarenBox.Show(viewModel.RespostaComando, "Processo não executado", MessageBoxButton.OK, MessageBoxImage.Exclamation, null);

                return;
            }
        }

        private void GradeItens_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            TabelaFiscal_ViewModel viewModel = (TabelaFiscal_ViewModel)this.DataContext;
            // While the view model is busy, F3 is ignored and left unhandled.
            if (viewModel == null || viewModel.IsBusy) { return; }

            if (e.Key == Key.F3)
            {
                e.Handled = true;

                // Coluna para selecionar
                if (this.GradeItens.CurrentColumn?.SortMemberPath == "Natureza.Nome")
                {
                    Lorlaren.UI.Desktop.Window.NaturezaOperacaoListagem_Window telaSelecionar = new NaturezaOperacaoListagem_Window();
                    // ShowDialog blocks until the listing closes; the listing sets Tag to the
                    // chosen record, or to null through Sair.
                    telaSelecionar.ShowDialog();

                    // Leaving the picker without a choice leaves Tag null, so the item's current
                    // Natureza is kept.
                    if (telaSelecionar.Tag != null)
                    {
                        NaturezaOperacao registroSelecionado = (NaturezaOperacao)telaSelecionar.Tag;
                        viewModel.TabelaItemSelecionado.Natureza = registroSelecionado;
                    }
                }
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // The selection check applies only to cloning; adding an empty item needs no selected
            // row.
            if (sender == BtnClonar && this.GradeItens.SelectedItem == null)
            {
                LorlarenMessageBox.LorlarenBox.Show("Selecione um registro para continuar", "Ação não executada", MessageBoxButton.OK, MessageBoxImage.Exclamation, null);
                return;
            }

            TabelaFiscal_ViewModel viewModel = (TabelaFiscal_ViewModel)this.DataContext;

            // Adicionar itens à tabela (variável auxiliar para adicionar ao invés de editar uma propriedade existente)
            List<TabelaFiscalItem> lstAuxiliar = new List<TabelaFiscalItem>();
            // Example: with 3 items, the copy ends up holding those 3 plus the new one, and
            // assigning it back replaces Itens through its setter rather than changing the
            // existing list in place.
            lstAuxiliar.AddRange(viewModel.TabelaSelecionada.Itens);

            // Item deve ser clonado (do item selecionado), caso contrário, será apenas um item vazio
            if (sender == this.BtnClonar)
            {
                // Clonar is called on a fresh instance with the selected grid row as its source;
                // the cast assumes the grid rows are TabelaFiscalItem objects.
                TabelaFiscalItem clone = new TabelaFiscalItem().Clonar((TabelaFiscalItem)this.GradeItens.SelectedItem);
                // Clonar keeps the source's Id; it is cleared, as the listing's table clone does, so
                // the copy is saved as a new rule.
                clone.Id = 0;
                lstAuxiliar.Add(clone);
            }
            // Item vazio
            else
            {
                lstAuxiliar.Add(new TabelaFiscalItem());
            }

            // Agora colocar a lista na variável posicionada da viewModel
            viewModel.TabelaSelecionada.Itens = lstAuxiliar;
        }

        private void BtnRemoverItem_Click(object sender, RoutedEventArgs e)
        {
            if (this.GradeItens.SelectedItem == null)
            {
                LorlarenMessageBox.LorlarenBox.Show("Selecione um registro para continuar", "Ação não executada", MessageBoxButton.OK, MessageBoxImage.Exclamation, null);
                return;
            }

            if (LorlarenMessageBox.LorlarenBox.Show("Deseja remover este item?", "Remover item", MessageBoxButton.YesNo, MessageBoxImage.Exclamation, null) == MessageBoxResult.No)
            {
                return;
            }

            TabelaFiscal_ViewModel viewModel = (TabelaFiscal_ViewModel)this.DataContext;

            // Remover itens da tabela (variável auxiliar para remover ao invés de editar uma propriedade existente)
            List<TabelaFiscalItem> lstAuxiliar = new List<TabelaFiscalItem>();
            lstAuxiliar.AddRange(viewModel.TabelaSelecionada.Itens);

            // List.Remove removes only the first element equal to the selected row; the other
            // items keep their order.
            lstAuxiliar.Remove((TabelaFiscalItem)this.GradeItens.SelectedItem);

            // Agora colocar a lista na variável posicionada da viewModel
            viewModel.TabelaSelecionada.Itens = lstAuxiliar;
        }

        private void BtnCancelar_Click(object sender, RoutedEventArgs e)
        {
            // Only a Yes answer discards the edits, then the form closes or its tab is closed,
            // depending on AbaUuid.
            if (LorlarenMessageBox.LorlarenBox.Show("Deseja cancelar a edição (as informações alteradas serão perdidadas)?", "Cancelar Operação",
                MessageBoxButton.YesNo, MessageBoxImage.Asterisk, null) == MessageBoxResult.Yes)
            {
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
}
