/*
 * Lists person groups through a GrupoPessoa_ViewModel in one of two modes, chosen by whether
 * AbaUuid is set. With a tab id it shows register, alter and delete buttons; without one it acts
 * as a picker with select and exit buttons and hands the chosen group back through Tag.
 * OnInitialized builds the view model and hooks its before and after command events. The before
 * hook confirms deletions and remembers the selected id before a search; the after hook searches
 * again after a delete and restores that selection. Tabs opened for editing are kept in
 * AbasAguardando, and when one of them closes the list is searched again.
 */
using MahApps.Metro.Controls;
using Lorlaren.Core.Model;
using Lorlaren.UI.Desktop.Shared;
using Lorlaren.UI.ViewModel;
using LorlarenMessageBox;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace Lorlaren.UI.Desktop.Window
{
    /// <summary>
    /// Lógica interna para GrupoPessoaListagem_Window.xaml
    /// </summary>
    public partial class GrupoPessoaListagem_Window : MetroWindow, IPantherWindow
    {
        public GrupoPessoaListagem_Window()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Id of the group selected before a search, or -1 when there was none.
        /// AntesExecutarComando sets it and DepoisExecutarComando reads it to select the same row
        /// after the results reload.
        /// </summary>
        int _GrupoId = -1;

        public string TextoPesquisa { get; set; }

        public void OnInitialized(object sender, RoutedEventArgs e)
        {

            // With no tab id the window is a picker, so the editing buttons are hidden and
            // Selecionar/Sair are shown; with a tab id it is the reverse.
            BtnCadastrar.Visibility = Tools.Funcoes.IsNull(AbaUuid) ? Visibility.Collapsed : Visibility.Visible;
            BtnAlterar.Visibility = Tools.Funcoes.IsNull(AbaUuid) ? Visibility.Collapsed : Visibility.Visible;
            BtnExcluir.Visibility = Tools.Funcoes.IsNull(AbaUuid) ? Visibility.Collapsed : Visibility.Visible;

            BtnSelecionar.Visibility = Tools.Funcoes.IsNull(AbaUuid) ? Visibility.Visible : Visibility.Collapsed;
            BtnSair.Visibility = Tools.Funcoes.IsNull(AbaUuid) ? Visibility.Visible : Visibility.Collapsed;

            // A user who may view but not alter keeps the Alterar button, relabelled and re-iconed
            // as a view action.
            if (!Business.Sessao.Current.PermiteAcesso(Business.NivelAcessoBll.NivGrupoPessoaAlterar) && Business.Sessao.Current.PermiteAcesso(Business.NivelAcessoBll.NivGrupoPessoaVisualizar))
            {
                BtnAlterar_Icone.Kind = MaterialDesignThemes.Wpf.PackIconKind.AccountCard;
                BtnAlterar_Texto.Text = "Visualizar";
            }

            // The command handlers are attached before PesquisarCommand may run below, so even the
            // first search goes through the selection logic.
            DataContext = new GrupoPessoa_ViewModel();
            (DataContext as GrupoPessoa_ViewModel).AntesExecutarComando += AntesExecutarComando;
            (DataContext as GrupoPessoa_ViewModel).DepoisExecutarComando += DepoisExecutarComando;

            // The list must exist before any click handler adds to it or AoFecharUmaAba reads it.
            AbasAguardando = new List<string>();

            PantherTabs.Instancia.AoFecharUmaAba += AoFecharUmaAba;

            (DataContext as GrupoPessoa_ViewModel).ParametroBusca = TextoPesquisa;

            // An initial search runs only when a search text was supplied before initialisation.
            if (!Tools.Funcoes.IsNull(TextoPesquisa))
            {
                (DataContext as GrupoPessoa_ViewModel).PesquisarCommand.Execute(null);
            }

            FuncoesDesktop.SetarFoco(TxtPesquisa);
        }

        public void PantherPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // The key is marked handled up front and reset only at the end, so a matched shortcut
            // is consumed even when its button is hidden or disabled.
            e.Handled = true;

            if (e.Key == Key.F5)
            {
                // F5 calls the handler directly; BtnCadastrar_Click checks for itself whether the
                // button is enabled and visible.
                BtnCadastrar_Click(BtnCadastrar, e);
                return;
            }

            if (e.Key == Key.F6)
            {
                if (BtnSelecionar.IsEnabled && BtnSelecionar.IsVisible)
                    BtnSelecionar_Click(BtnSelecionar, e);
                return;
            }

            if (e.Key == Key.Escape)
            {
                if (BtnSair.IsEnabled && BtnSair.IsVisible)
                    BtnSair_Click(BtnSair, e);
                return;
            }

            e.Handled = false;
        }

        public string AbaUuid { get; set; }

        public List<string> AbasAguardando { get; set; }

        public void AoFecharUmaAba(object sender, EventArgs e)
        {
            // When the closing tab is this window's own, it unsubscribes from the shared
            // PantherTabs instance and stops reacting to further closures.
            if ((e as PantherEventArgs).Texto == AbaUuid)
            {
                PantherTabs.Instancia.AoFecharUmaAba -= AoFecharUmaAba;
                return;
            }
            string abaFechada = ((PantherEventArgs)e).Texto;
            // Only tabs opened from this list trigger a refresh, and each tag is removed after
            // use, so it refreshes once per tab.
            if (AbasAguardando.Contains(abaFechada))
            {
                (DataContext as GrupoPessoa_ViewModel).PesquisarCommand.Execute(null);
                AbasAguardando.Remove(abaFechada);
                FuncoesDesktop.SetarFoco(TxtPesquisa);
            }
        }

        void AntesExecutarComando(object sender, EventArgs e)
        {
            GrupoPessoa_ViewModel contexto = (GrupoPessoa_ViewModel)sender;
            // A delete needs a selected, saved group (Id 0 counts as none) and a Yes answer;
            // otherwise ComandoCancelado stops the command.
            if (contexto.ComandoExecutado == contexto.ExcluirCommand)
            {
                if (contexto.GrupoSelecionado == null || contexto.GrupoSelecionado.Id == 0)
                {
                    LorlarenBox.Show("Selecione uma grupo para continuar", "Nenhuma grupo selecionada", MessageBoxButton.OK, MessageBoxImage.Warning);
                    contexto.ComandoCancelado = true;
                }

                // The question is skipped when the selection check has already cancelled, which
                // also keeps Nome from being read on a null group.
                if (!contexto.ComandoCancelado)
                {
                    contexto.ComandoCancelado = LorlarenBox.Show("Você realmente deseja excluir o grupo \"" + contexto.GrupoSelecionado.Nome + "\"?", "Excluir", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes;
                }
            }
            else if (contexto.ComandoExecutado == contexto.PesquisarCommand)
            {
                // Before a search the current id is remembered and the selection cleared; if group
                // 7 was selected, DepoisExecutarComando looks for 7 in the new results.
                _GrupoId = -1;
                if (contexto.GrupoSelecionado?.Id > 0)
                {
                    _GrupoId = contexto.GrupoSelecionado.Id;
                }
                contexto.GrupoSelecionado = null;
            }
        }

        void DepoisExecutarComando(object sender, EventArgs e)
        {
            GrupoPessoa_ViewModel contexto = (GrupoPessoa_ViewModel)sender;
            // A cancelled command shows nothing and triggers no follow-up.
            if (contexto.ComandoCancelado)
            {
                return;
            }

            // A failure message does not return, so after a failed delete the list is still
            // searched again.
            if (!contexto.Sucesso)
            {
                LorlarenBox.Show(contexto.RespostaComando, "Processo não executado", MessageBoxButton.OK, MessageBoxImage.Warning);
            }

            if (contexto.ComandoExecutado == contexto.ExcluirCommand)
            {
                if (!contexto.ComandoCancelado)
                {
                    contexto.PesquisarCommand.Execute(sender);
                }
            }
            else if (contexto.ComandoExecutado == contexto.PesquisarCommand)
            {
                // If the remembered group is no longer in the results, Find returns null and
                // nothing is selected; with no remembered id the first result is taken.
                if (_GrupoId != -1)
                {
                    contexto.GrupoSelecionado = contexto.Grupos.Find(cid => cid.Id == _GrupoId);
                }
                else if (contexto.Grupos.Any())
                {
                    contexto.GrupoSelecionado = contexto.Grupos.First();
                }
            }
        }

        private void TxtPesquisa_KeyDown(object sender, KeyEventArgs e)
        {
            // Ctrl+Enter in the search box moves into a non-empty results grid, selecting the
            // first row if none is selected.
            if (e.Key == Key.Return && e.KeyboardDevice.Modifiers == ModifierKeys.Control && GradeResultado.Items.Count > 0)
            {
                if (GradeResultado.SelectedItem == null)
                {
                    GradeResultado.SelectedItem = GradeResultado.Items[0];
                }
                GradeResultado.Focus();
                // The current cell is put in the first column of the selected row; BeginEdit
                // followed at once by CommitEdit leaves no edit pending.
                GradeResultado.CurrentCell = new DataGridCellInfo(GradeResultado.Items[GradeResultado.SelectedIndex], GradeResultado.Columns[0]);
                GradeResultado.BeginEdit();
                GradeResultado.CommitEdit();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Shared by Cadastrar and Alterar: the sender decides whether a null group (new record) or
        /// the selected group goes to the edit tab.
        /// </summary>
        private void BtnCadastrar_Click(object sender, RoutedEventArgs e)
        {
            // The guard matters for the F5 path, which calls this without a real click, and it
            // checks BtnCadastrar whatever the sender.
            if (!BtnCadastrar.IsEnabled || !BtnCadastrar.IsVisible) { return; }

            GrupoPessoa_ViewModel contexto = DataContext as GrupoPessoa_ViewModel;
            GrupoPessoa grupo = null;

            if (sender == BtnAlterar)
            {
                grupo = contexto.GrupoSelecionado;
                if (grupo == null || grupo.Id == 0)
                {
                    LorlarenBox.Show("Selecione um registro para continuar", "Nenhum registro selecionada", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
            }

            // The returned tab tag is stored so that AoFecharUmaAba refreshes the list when that
            // tab closes.
            var tag = PantherTabs.Instancia.AbrirAba(typeof(GrupoPessoaCadastro_Window), null, grupo);
            AbasAguardando.Add(tag);
        }

        private void DataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Double-click selects only in picker mode, where BtnSelecionar is visible.
            if (BtnSelecionar.IsEnabled && BtnSelecionar.IsVisible)
            {
                BtnSelecionar_Click(sender, e);
            }
        }

        private void BtnSelecionar_Click(object sender, RoutedEventArgs e)
        {
            GrupoPessoa grupo = (DataContext as GrupoPessoa_ViewModel).GrupoSelecionado;
            if (grupo == null || grupo.Id == 0)
            {
                LorlarenBox.Show("Selecione um registro para continuar", "Nenhum registro selecionada", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // The caller reads the chosen group from Tag after the window closes; BtnSair_Click
            // leaves Tag null to mean no choice.
            this.Tag = grupo;

            this.Close();
        }

        private void BtnSair_Click(object sender, RoutedEventArgs e)
        {
            this.Tag = null;

            this.Close();
        }
    }
}
