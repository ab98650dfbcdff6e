/*
 * Edits a product group together with its subgroups. OnInitialized creates a
 * GrupoProduto_ViewModel, seeds it from PantherTabs.Instancia.LastTag, and gives the ChildSubGrupo
 * panel its own SubGrupoProduto_ViewModel. Subgroups are added or edited in that panel and merged
 * into GrupoSelecionado.SubGrupos only after its Confirmar command succeeds. Deleting assigns a
 * new list that leaves out the selected subgroup. A successful save, or a confirmed cancel, closes
 * the form either as a window or as its tab, depending on whether AbaUuid is set.
 */
using MahApps.Metro.Controls;
using LorlarenMessageBox;
using Lorlaren.Core.Model;
using Lorlaren.UI.Desktop.Shared;
using Lorlaren.UI.ViewModel;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;

namespace Lorlaren.UI.Desktop.Window
{
    /// <summary>
    /// Lógica interna para GrupoProdutoCadastro_Window.xaml
    /// </summary>
    public partial class GrupoProdutoCadastro_Window : MetroWindow, IPantherWindow
    {
        public GrupoProdutoCadastro_Window()
        {
            InitializeComponent();
        }

        public void OnInitialized(object sender, RoutedEventArgs e)
        {
            FuncoesDesktop.SetarFoco(TxtNome);

            GrupoProduto_ViewModel contexto = new GrupoProduto_ViewModel();
            contexto.DepoisExecutarComando += DepoisExecutarComando;

            // The subgroup panel has a separate view model, so its commands report through
            // SubGrupo_DepoisExecutarComando rather than the group handler.
            ChildSubGrupo.DataContext = new SubGrupoProduto_ViewModel();
            (ChildSubGrupo.DataContext as SubGrupoProduto_ViewModel).DepoisExecutarComando += SubGrupo_DepoisExecutarComando;
            // The panel starts closed; Escape and Cancelar are ignored while it is open.
            ChildSubGrupo.IsOpen = false;

            DataContext = contexto;

            // LastTag is cast to GrupoProduto, so it must be null or a GrupoProduto; any other
            // type throws InvalidCastException.
            contexto.InicializarCommand.Execute((GrupoProduto)PantherTabs.Instancia.LastTag);
        }

        public void PantherPreviewKeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = true;

            // While the subgroup panel is open, Escape falls through and is reset to unhandled,
            // leaving it to the panel.
            if (e.Key == Key.Escape && !ChildSubGrupo.IsOpen)
            {
                BtnCancelar_Click(sender, e);
                return;
            }

            if (e.Key == Key.F5)
            {
                (DataContext as GrupoProduto_ViewModel).SalvarCommand.Execute(null);
                return;
            }

            e.Handled = false;
        }


        public string AbaUuid { get; set; }
        public List<string> AbasAguardando { get; set; }
        /// <summary>
        /// This form opens no tabs it waits on, so tab closures need no handling.
        /// </summary>
        public void AoFecharUmaAba(object sender, EventArgs e) { }

        void DepoisExecutarComando(object sender, EventArgs e)
        {
            GrupoProduto_ViewModel contexto = (GrupoProduto_ViewModel)sender;

            // A failed command that was not cancelled shows its message and stops there.
            if (!contexto.ComandoCancelado && !contexto.Sucesso)
            {
                LorlarenBox.Show(contexto.RespostaComando, "Processo não executado", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            if (contexto.ComandoExecutado == contexto.SalvarCommand)
            {
                if (contexto.Sucesso)
                {
                    // The close runs on the UI thread at Background priority; with no tab id the
                    // form closes as a window, otherwise its tab is closed.
                    Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(delegate
                    {
                        if (Tools.Funcoes.IsNull(AbaUuid))
                        {
                            Close();
                        }
                        else
                        {
                            PantherTabs.Instancia.FecharAba(AbaUuid);
                        }
                    }));
                }
            }
        }

        void SubGrupo_DepoisExecutarComando(object sender, EventArgs e)
        {
            SubGrupoProduto_ViewModel contexto = (SubGrupoProduto_ViewModel)sender;

            if (!contexto.ComandoCancelado && !contexto.Sucesso)
            {
                LorlarenBox.Show(contexto.RespostaComando, "Processo não executado", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            if (contexto.ComandoExecutado == contexto.ConfirmarCommand)
            {
                if (contexto.Sucesso)
                {
                    Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(delegate
                    {
                        ChildSubGrupo.IsOpen = false;

                        if (contexto.Editando)
                        {
                            // While editing, the entry in the list is found by comparing it with
                            // == against the grid's selected item, then replaced by the panel's
                            // subgroup.
                            int indice = (DataContext as GrupoProduto_ViewModel).GrupoSelecionado.SubGrupos.FindIndex(sub => sub == (SubGrupoProduto)GradeSubGrupo.SelectedItem);
                            (DataContext as GrupoProduto_ViewModel).GrupoSelecionado.SubGrupos[indice] = contexto.SubGrupoProdutoSelecionado;
                        }
                        else
                        {
                            (DataContext as GrupoProduto_ViewModel).GrupoSelecionado.SubGrupos.Add(contexto.SubGrupoProdutoSelecionado);
                        }

                        // The grid is refreshed by hand because changes to a List<T> do not notify
                        // the bound grid.
                        GradeSubGrupo.Items.Refresh();
                    }));
                }
            }
        }

        private void BtnAdicionar_Click(object sender, RoutedEventArgs e)
        {
            GrupoProduto_ViewModel contexto = (GrupoProduto_ViewModel)DataContext;

            // Shared by Adicionar and Alterar; only Alterar needs a selected row.
            if (sender == BtnAlterar && GradeSubGrupo.SelectedItem == null)
            {
                LorlarenBox.Show("Selecione um registro para continuar", "Ação não executada", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            (ChildSubGrupo.DataContext as SubGrupoProduto_ViewModel).Editando = sender == BtnAlterar;
            (ChildSubGrupo.DataContext as SubGrupoProduto_ViewModel).SubGrupoProdutoSelecionado = sender == BtnAlterar ? (SubGrupoProduto)GradeSubGrupo.SelectedItem : new SubGrupoProduto();

            ChildSubGrupo.IsOpen = true;
            ChildSubGrupo.Visibility = Visibility.Visible;
            ChildSubGrupo.BringIntoView();
        }

        private void BtnExcluir_Click(object sender, RoutedEventArgs e)
        {
            GrupoProduto_ViewModel contexto = (GrupoProduto_ViewModel)DataContext;

            if (GradeSubGrupo.SelectedItem == null)
            {
                LorlarenBox.Show("Selecione um registro para continuar", "Ação não executada", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // A copy without the selected item is assigned back to SubGrupos, so the property
            // receives a new list instead of the existing one being changed; Remove drops only the
            // first matching entry.
            List<SubGrupoProduto> lista = new List<SubGrupoProduto>();
            lista.AddRange(contexto.GrupoSelecionado.SubGrupos);
            lista.Remove((SubGrupoProduto)GradeSubGrupo.SelectedItem);

            contexto.GrupoSelecionado.SubGrupos = lista;
        }

        private void BtnCancelar_Click(object sender, RoutedEventArgs e)
        {
            // Cancel is ignored while the subgroup panel is open.
            if (ChildSubGrupo.IsOpen) { return; }

            // Closing after a Yes answer discards unsaved changes without running SalvarCommand.
            if (LorlarenBox.Show("Deseja cancelar a edição (as informações alteradas serão perdidadas)?", "Cancelar Operação", MessageBoxButton.YesNo, MessageBoxImage.Asterisk) == MessageBoxResult.Yes)
            {
                if (Tools.Funcoes.IsNull(AbaUuid))
                {
                    Close();
                }
                else
                {
                    PantherTabs.Instancia.FecharAba(AbaUuid);
                }
            }
        }

    }
}
