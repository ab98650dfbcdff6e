/*
 * Lists product groups through GrupoProduto_ViewModel and runs in one of two modes chosen by
 * AbaUuid. When AbaUuid is set, the window manages records: it can create, alter and delete
 * groups. When it is null, it acts as a picker that hands the chosen group back through Tag.
 * OnInitialized creates the view model, hooks its before and after command events and the shared
 * tab-close event, and initializes AbasAguardando, so every later handler depends on it having
 * run. Each search saves the selected group's id beforehand and selects that id again afterwards,
 * and closing an edit tab opened from here triggers a fresh search.
 */
using MahApps.Metro.Controls;
using LorlarenMessageBox;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Reports;
using Lorlaren.Tools;
using Lorlaren.UI.Desktop.Shared;
using Lorlaren.UI.ViewModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Xml.Schema;
using Lorlaren.Business;

namespace Lorlaren.UI.Desktop.Window
{
    public partial class GrupoProdutoListagem_Window : MetroWindow, IPantherWindow
    {
        public GrupoProdutoListagem_Window()
        {
            InitializeComponent();
        }

        public string TextoPesquisa { get; set; }

        public void OnInitialized(object sender, RoutedEventArgs e)
        {
            // With AbaUuid set, only the create, alter and delete buttons show. With it null, only
            // select and exit show.
            BtnCadastrar.Visibility = !AbaUuid.IsNull() ? Visibility.Visible : Visibility.Collapsed;
            BtnAlterar.Visibility = !AbaUuid.IsNull() ? Visibility.Visible : Visibility.Collapsed;
            BtnExcluir.Visibility = !AbaUuid.IsNull() ? Visibility.Visible : Visibility.Collapsed;
            BtnSelecionar.Visibility = AbaUuid.IsNull() ? Visibility.Visible : Visibility.Collapsed;
            BtnSair.Visibility = AbaUuid.IsNull() ? Visibility.Visible : Visibility.Collapsed;

            // A user who may view but not alter keeps the alter button, but it shows a monitor
            // icon and the label "Visualizar".
            if (!Sessao.Current.PermiteAcesso(NivelAcessoBll.NivGrupoProdutoAlterar) && Sessao.Current.PermiteAcesso(NivelAcessoBll.NivGrupoProdutoVisualizar))
            {
                BtnAlterar_Icone.Kind = MaterialDesignThemes.Wpf.PackIconKind.Monitor;
                BtnAlterar_Texto.Text = "Visualizar";
            }

            // The view model is built here rather than in the constructor, so the DataContext
            // casts in the other handlers only work after this point.
            this.DataContext = new GrupoProduto_ViewModel();

            (this.DataContext as Base_ViewModel).AntesExecutarComando += AntesExecutarComando;
            (this.DataContext as Base_ViewModel).DepoisExecutarComando += DepoisExecutarComando;

            AbasAguardando = new List<string>();
            // The subscription is on the shared tab host. It is removed only when this window's
            // own tab closes.
            PantherTabs.Instancia.AoFecharUmaAba += AoFecharUmaAba;

            (this.DataContext as GrupoProduto_ViewModel).ParametroBusca = TextoPesquisa;
            // A search text passed in before initialization runs the search at once.
            if (!TextoPesquisa.IsNull())
            {
                (this.DataContext as GrupoProduto_ViewModel).PesquisarCommand.Execute(null);
            }
            FuncoesDesktop.SetarFoco(TxtPesquisa);
        }

        /// <summary>
        /// e.Handled is set to true up front and reset for any other key, so normal typing still
        /// reaches the controls. F6 and Escape act only when their button is enabled and visible;
        /// BtnCadastrar_Click makes that check itself.
        /// </summary>
        public void PantherPreviewKeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = true;
            if (e.Key == Key.F5)
            {
                // Passing BtnCadastrar as sender leaves selecionado null, so the tab opens for a
                // new record.
                BtnCadastrar_Click(BtnCadastrar, e);
            }
            else if (e.Key == Key.F6)
            {
                if (BtnSelecionar.IsEnabled && BtnSelecionar.IsVisible)
                    BtnSelecionar_Click(BtnSelecionar, e);
            }
            else if (e.Key == Key.Escape)
            {
                if (BtnSair.IsEnabled && BtnSair.IsVisible)
                    BtnSair_Click(BtnSair, e);
            }
            else
            {
                e.Handled = false;
            }
        }

        public string AbaUuid { get; set; }
        public List<string> AbasAguardando { get; set; }

        /// <summary>
        /// When this window's own tab is the one closing, it only unsubscribes. For any other tab,
        /// only uuids recorded in AbasAguardando trigger a refresh, and each is removed so it
        /// refreshes once.
        /// </summary>
        public void AoFecharUmaAba(object sender, EventArgs e)
        {
            if ((e as PantherEventArgs).Texto == AbaUuid)
            {
                PantherTabs.Instancia.AoFecharUmaAba -= AoFecharUmaAba;
                return;
            }
            var Texto = (e as PantherEventArgs).Texto;
            if (!AbasAguardando.Contains(Texto))
            {
                return;
            }
            (this.DataContext as GrupoProduto_ViewModel).PesquisarCommand.Execute(null);
            AbasAguardando.Remove(Texto);
            FuncoesDesktop.SetarFoco(TxtPesquisa);
        }

        /// <summary>
        /// -1 means no group id is remembered across a search.
        /// </summary>
        private int _GrupoProdutoId = -1;

        /// <summary>
        /// Runs before the view model executes a command. Setting ComandoCancelado here stops the
        /// command.
        /// </summary>
        private void AntesExecutarComando(object sender, EventArgs e)
        {
            var viewmodel = (GrupoProduto_ViewModel)sender;

            if (viewmodel.ComandoExecutado == viewmodel.ExcluirCommand)
            {
                // An Id of 0 counts as no record. Cancelling here also skips the confirmation
                // question below.
                if (viewmodel.GrupoSelecionado == null || viewmodel.GrupoSelecionado.Id == 0)
                {
                    LorlarenBox.Show("Selecione uma grupo para continuar", "Nenhuma grupo selecionada", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    viewmodel.ComandoCancelado = true;
                }

                if (!viewmodel.ComandoCancelado)
                {
                    viewmodel.ComandoCancelado = !(LorlarenBox.Show("Você realmente deseja excluir a grupo \"" + viewmodel.GrupoSelecionado.Nome + "\"?", "Excluir", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes);
                }
            }
            else if (viewmodel.ComandoExecutado == viewmodel.PesquisarCommand)
            {
                // The selected id is saved and the selection cleared before the list reloads. For
                // example, if group 7 is selected, _GrupoProdutoId becomes 7 and
                // DepoisExecutarComando picks id 7 again from the new list.
                _GrupoProdutoId = -1;
                if (viewmodel.GrupoSelecionado?.Id > 0)
                {
                    _GrupoProdutoId = viewmodel.GrupoSelecionado.Id;
                }
                viewmodel.GrupoSelecionado = null;
            }
        }

        private void DepoisExecutarComando(object sender, EventArgs e)
        {
            var viewmodel = (GrupoProduto_ViewModel)sender;
            // A cancelled command does nothing more. A failed one shows its message and then still
            // goes through the branches below.
            if (viewmodel.ComandoCancelado)
            {
                return;
            }
            if (!viewmodel.Sucesso)
            {
                LorlarenBox.Show(viewmodel.RespostaComando, "Processo não executado", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }


            if (viewmodel.ComandoExecutado == viewmodel.ExcluirCommand)
            {
                if (!viewmodel.ComandoCancelado)
                {
                    // After a delete the list is searched again; that search goes through both
                    // handlers and restores the selection.
                    viewmodel.PesquisarCommand.Execute(sender);
                }
            }
            else if (viewmodel.ComandoExecutado == viewmodel.PesquisarCommand)
            {
                if (_GrupoProdutoId != -1)
                {
                    // Find returns null when the remembered id is no longer in Grupos, for example
                    // after it was deleted, which leaves no row selected.
                    viewmodel.GrupoSelecionado = viewmodel.Grupos.Find(cid => cid.Id == _GrupoProdutoId);
                }
                else if (viewmodel.Grupos.Any())
                {
                    // With no remembered id, the first row is selected whenever the list has any
                    // rows.
                    viewmodel.GrupoSelecionado = viewmodel.Grupos.First();
                }
            }
        }

        /// <summary>
        /// Serves both create and alter. Only when sender is BtnAlterar is the current group passed
        /// to the cadastro tab. The guard is needed because F5 calls this directly.
        /// </summary>
        private void BtnCadastrar_Click(object sender, RoutedEventArgs e)
        {
            if (!BtnCadastrar.IsEnabled || !BtnCadastrar.IsVisible)
            {
                return;
            }
            var viewmodel = (this.DataContext as GrupoProduto_ViewModel);
            GrupoProduto selecionado = null;
            if (sender == BtnAlterar)
            {
                selecionado = viewmodel.GrupoSelecionado;
                if (selecionado == null || selecionado.Id == 0)
                {
                    LorlarenBox.Show("Selecione um registro para continuar", "Nenhum registro selecionada", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }
            }

            // This local AbaUuid hides the property. Recording the new tab's uuid lets
            // AoFecharUmaAba refresh the list when that tab closes.
            var AbaUuid = PantherTabs.Instancia.AbrirAba(typeof(GrupoProdutoCadastro_Window), null, selecionado);
            AbasAguardando.Add(AbaUuid);
        }

        private void DataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // In picker mode a double-click acts as the select button.
            if (BtnSelecionar.IsEnabled && BtnSelecionar.IsVisible)
            {
                BtnSelecionar_Click(sender, e);
                return;
            }

            var selecionado = (this.DataContext as GrupoProduto_ViewModel).GrupoSelecionado;
            if (selecionado is null)
            {
                return;
            }

            PanelDetalhes.Header = "Sub grupos do grupo \"" + selecionado.Nome + "\"";

            // The subgroups are loaded into the group's SubGrupos, and the connection is disposed
            // as soon as the listing ends.
            using (Conexao conn = new Conexao())
            {
                selecionado.SubGrupos = new SubGrupoProdutoDal(conn).Listar(selecionado);
            }

            PanelDetalhes.IsOpen = true;
        }

        private void DataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Any change of selection closes the panel, so it never shows another group's
            // subgroups.
            PanelDetalhes.IsOpen = false;
        }

        private void BtnSelecionar_Click(object sender, RoutedEventArgs e)
        {
            var selecionado = (this.DataContext as GrupoProduto_ViewModel).GrupoSelecionado;

            if (selecionado is null || selecionado.Id == 0)
            {
                LorlarenBox.Show("Selecione um registro para continuar", "Nenhum registro selecionada", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            // Tag carries the chosen group back to whoever opened this window. BtnSair_Click sets
            // it to null to mean nothing was chosen.
            this.Tag = selecionado;
            this.Close();
        }

        private void BtnSair_Click(object sender, RoutedEventArgs e)
        {
            this.Tag = null;
            this.Close();
        }

        private void TxtPesquisa_KeyDown(object sender, KeyEventArgs e)
        {
            // Ctrl+Enter in the search box moves to the grid when it has rows. It selects the
            // first row if none is selected and makes the first column of the selected row the
            // current cell.
            if (e.Key == Key.Enter && e.KeyboardDevice.Modifiers == ModifierKeys.Control && GradeResultado.Items.Count > 0)
            {
                if (GradeResultado.SelectedItem == null)
                {
                    GradeResultado.SelectedItem = GradeResultado.Items[0];
                }
                GradeResultado.Focus();
                GradeResultado.CurrentCell = new DataGridCellInfo(GradeResultado.Items[GradeResultado.SelectedIndex], GradeResultado.Columns[0]);
                GradeResultado.BeginEdit();
                GradeResultado.CommitEdit();
                e.Handled = true;
            }
        }
    }
}
