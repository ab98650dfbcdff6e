/*
 * Searchable list of CFOP records that runs in one of two modes, chosen by whether AbaUuid is set.
 * As a tab it shows Cadastrar, Alterar and Excluir and opens TabelaCfopCadastro_Window tabs; as a
 * standalone window it shows Selecionar and Sair and hands the chosen record back through Tag. A
 * TabelaCfop_ViewModel performs searches and deletes. AntesExecutarComando and
 * DepoisExecutarComando wrap each command to confirm deletions and to keep the selected row across
 * a re-search using _CfopNumero. Each edit tab it opens is recorded in AbasAguardando, and when
 * PantherTabs reports that tab closed, the list is searched again.
 */
using Lorlaren.Business;
using Lorlaren.Core.Model;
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

namespace Lorlaren.UI.Desktop.Window
{
    /// <summary>
    /// Interaction logic for TabelaCfopListagem_Window.xaml
    /// </summary>
    public partial class TabelaCfopListagem_Window : MahApps.Metro.Controls.MetroWindow, IPantherWindow
    {
        /// <summary>
        /// Numero of the row that was selected before a search, or -1 when there was none.
        /// AntesExecutarComando writes it and DepoisExecutarComando reads it to reselect the same
        /// CFOP in the new results.
        /// </summary>
        private int _CfopNumero = -1;

        public TabelaCfopListagem_Window()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Initial search text. When set before OnInitialized, it is copied into ParametroBusca and
        /// triggers an immediate search.
        /// </summary>
        public string TextoPesquisa { get; set; }

        public void OnInitialized(object sender, RoutedEventArgs e)
        {
            // Verificar se a janela foi aberta originalmente no Shell
            BtnCadastrar.Visibility = !Funcoes.IsNull(this.AbaUuid) ? Visibility.Visible : Visibility.Collapsed;
            BtnAlterar.Visibility = !Funcoes.IsNull(this.AbaUuid) ? Visibility.Visible : Visibility.Collapsed;
            BtnExcluir.Visibility = !Funcoes.IsNull(this.AbaUuid) ? Visibility.Visible : Visibility.Collapsed;

            // Selecionar and Sair use the opposite condition from the edit buttons, so the two
            // button sets never appear together.
            BtnSelecionar.Visibility = Funcoes.IsNull(this.AbaUuid) ? Visibility.Visible : Visibility.Collapsed;
            BtnSair.Visibility = Funcoes.IsNull(this.AbaUuid) ? Visibility.Visible : Visibility.Collapsed;

            // Verificando a permissão para alterar
            if (!Sessao.Current.PermiteAcesso(NivelAcessoBll.NivTabelaCfopAlterar) && Sessao.Current.PermiteAcesso(NivelAcessoBll.NivTabelaCfopVisualizar))
            {
                // With view permission but no alter permission, only Alterar's icon and label
                // change; its click handling stays the same.
                BtnAlterar_Icone.Kind = MaterialDesignThemes.Wpf.PackIconKind.Find;
                BtnAlterar_Texto.Text = "Visualizar";
            }
            
            // The handlers are attached right after DataContext is set, so the search started
            // below in this method already passes through them.
            this.DataContext = new TabelaCfop_ViewModel();

            ((TabelaCfop_ViewModel)this.DataContext).AntesExecutarComando += AntesExecutarComando;
            ((TabelaCfop_ViewModel)this.DataContext).DepoisExecutarComando += DepoisExecutarComando;

            this.AbasAguardando = new List<string>();
            // The subscription lasts for the window's lifetime; AoFecharUmaAba removes it when the
            // tab holding this listing closes.
            PantherTabs.Instancia.AoFecharUmaAba += AoFecharUmaAba;

            ((TabelaCfop_ViewModel)this.DataContext).ParametroBusca = this.TextoPesquisa;
            if (!Funcoes.IsNull(this.TextoPesquisa))
            {
                ((TabelaCfop_ViewModel)this.DataContext).PesquisarCommand.Execute(null);
            }

            FuncoesDesktop.SetarFoco(this.TxtPesquisa);
        }

        public void PantherPreviewKeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = true;

            // F5 always calls BtnCadastrar_Click, which returns at once in standalone mode because
            // Cadastrar is hidden there.
            if (e.Key == Key.F5)
            {
                BtnCadastrar_Click(this.BtnCadastrar, e);

                return;
            }
            else if (e.Key == Key.F6)
            {
                // F6 and Escape act only when their buttons are enabled and visible. In tab mode
                // they are still marked Handled, so the keys are consumed with no effect.
                if (BtnSelecionar.IsEnabled && BtnSelecionar.IsVisible)
                    BtnSelecionar_Click(this.BtnSelecionar, e);
                return;
            }
            else if (e.Key == Key.Escape)
            {
                if (BtnSair.IsEnabled && BtnSair.IsVisible)
                    BtnSair_Click(BtnSair, e);
                return;
            }

            e.Handled = false;
        }

        public void AoFecharUmaAba(object sender, EventArgs e)
        {
            // Texto carries the uuid of the tab that closed. When that tab is this listing's own,
            // the handler detaches itself and does nothing more.
            if ((e as PantherEventArgs).Texto == AbaUuid)
            {
                PantherTabs.Instancia.AoFecharUmaAba -= AoFecharUmaAba;
                return;
            }
            string uuid = ((PantherEventArgs)e).Texto;

            // Verificando se é uma aba que este componente originou
            if (this.AbasAguardando.Contains(uuid))
            {
                ((TabelaCfop_ViewModel)this.DataContext).PesquisarCommand.Execute(null);
                // Removing the uuid means each edit tab triggers at most one refresh. Foreign
                // tabs, which are never in the list, trigger none.
                this.AbasAguardando.Remove(uuid);
                FuncoesDesktop.SetarFoco(this.TxtPesquisa);
            }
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

        private void AntesExecutarComando(object sender, EventArgs e)
        {
            TabelaCfop_ViewModel viewModel = (TabelaCfop_ViewModel)sender;

            // Excluir
            if (viewModel.ComandoExecutado == viewModel.ExcluirCommand)
            {
                // A Numero of 0 counts as no selection, the same rule used in BtnCadastrar_Click
                // and BtnSelecionar_Click.
                if (viewModel.CfopSelecionado == null || viewModel.CfopSelecionado.Numero == 0)
                {
                    LorlarenMessageBox.LorlarenBox.Show("Selecione um CFOP para continuar", "Nenhum CFOP selecionada", MessageBoxButton.OK, MessageBoxImage.Exclamation, null);
                    viewModel.ComandoCancelado = true;
                }

                // The confirmation only appears when the selection check did not already cancel.
                // Any answer other than Yes sets ComandoCancelado, which makes
                // DepoisExecutarComando return early.
                if (!viewModel.ComandoCancelado)
                {
                    viewModel.ComandoCancelado = !(LorlarenMessageBox.LorlarenBox.Show($"Você realmente deseja excluir o CFOP \"{viewModel.CfopSelecionado.Numero}\"?", 
                        "Excluir", MessageBoxButton.YesNo, MessageBoxImage.Question, null) == MessageBoxResult.Yes);
                }
            }
            // Pesquisar
            else if (viewModel.ComandoExecutado == viewModel.PesquisarCommand)
            {
                // Example: with CFOP 5102 selected, _CfopNumero becomes 5102 and the selection is
                // cleared; after the search, 5102 is looked up in the new Cfops. With no
                // selection, or a Numero of 0, it stays -1 and the first row is chosen instead.
                _CfopNumero = -1;
                
                if (viewModel.CfopSelecionado?.Numero > 0)
                {
                    _CfopNumero = viewModel.CfopSelecionado.Numero;
                }

                viewModel.CfopSelecionado = null;
            }
        }

        private void DepoisExecutarComando(object sender, EventArgs e)
        {
            TabelaCfop_ViewModel viewModel = (TabelaCfop_ViewModel)sender;

            // A cancelled command, such as a declined delete, skips both the error message and the
            // follow-up steps below.
            if (viewModel.ComandoCancelado)
            {
                return;
            }

            // Caso ocorra algum erro
            if (!viewModel.Sucesso)
            {
                // The method does not return after a failure, so the Excluir and Pesquisar
                // branches below still run.
                LorlarenMessageBox.LorlarenBox.Show(viewModel.RespostaComando, "Processo não executado", MessageBoxButton.OK, MessageBoxImage.Exclamation, null);
            }

            // Excluir
            if (viewModel.ComandoExecutado == viewModel.ExcluirCommand)
            {
                if (!viewModel.ComandoCancelado)
                {
                    // The refresh is a full Pesquisar run, so it passes through
                    // AntesExecutarComando and this handler again, including their selection
                    // logic.
                    viewModel.PesquisarCommand.Execute(sender);
                }
            }
            // Pesquisar
            else if (viewModel.ComandoExecutado == viewModel.PesquisarCommand)
            {
                if (_CfopNumero != -1)
                {
                    // The first-row fallback applies only when no row was remembered, not when the
                    // remembered CFOP is missing from the new results.
                    viewModel.CfopSelecionado = viewModel.Cfops.Find(x => x.Numero == _CfopNumero);
                }
                else if (viewModel.Cfops.Any())
                {
                    viewModel.CfopSelecionado = viewModel.Cfops.First();
                }
            }
        }

        private void DataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Double-click picks a row only in standalone mode, where Selecionar is visible.
            if (BtnSelecionar.IsEnabled && BtnSelecionar.IsVisible)
            {
                BtnSelecionar_Click(sender, e);
            }
        }

        private void BtnCadastrar_Click(object sender, RoutedEventArgs e)
        {
            // Cadastrar is hidden in standalone mode, so calls made from F5 stop here.
            if (!BtnCadastrar.IsEnabled || !BtnCadastrar.IsVisible)
            {
                return;
            }

            TabelaCfop_ViewModel viewModel = (this.DataContext as TabelaCfop_ViewModel);

            TabelaCfop registro = null;
            // When the sender is BtnAlterar, the selected record is passed to the edit tab.
            // Otherwise registro stays null and the tab opens with a blank record.
            if (sender == BtnAlterar)
            {
                registro = viewModel.CfopSelecionado;
                if (registro == null || registro.Numero == 0)
                {
                    LorlarenMessageBox.LorlarenBox.Show("Selecione um registro para continuar", "Nenhum registro selecionado", MessageBoxButton.OK, MessageBoxImage.Exclamation, null);
                    return;
                }
            }

            // AbrirAba returns the uuid of the new tab. The edit window reads its record from
            // PantherTabs.Instancia.LastTag.
            string NovaAba = PantherTabs.Instancia.AbrirAba(typeof(TabelaCfopCadastro_Window), null, registro, null);
            // Recording the uuid is what lets AoFecharUmaAba refresh this list when that tab
            // closes.
            this.AbasAguardando.Add(NovaAba);
        }

        private void BtnSelecionar_Click(object sender, RoutedEventArgs e)
        {
            TabelaCfop cfopSelecionado = (this.DataContext as TabelaCfop_ViewModel).CfopSelecionado;
            if (cfopSelecionado == null || cfopSelecionado.Numero == 0)
            {
                LorlarenMessageBox.LorlarenBox.Show("Selecione um registro para continuar", "Nenhum registro selecionado", MessageBoxButton.OK, MessageBoxImage.Exclamation, null);
                return;
            }

            // The caller reads the chosen record from Tag after the window closes, the same
            // pattern TabelaFiscalCadastro_Window uses with NaturezaOperacaoListagem_Window.
            this.Tag = cfopSelecionado;
            this.Close();
        }

        private void BtnSair_Click(object sender, RoutedEventArgs e)
        {
            // A null Tag tells the caller that nothing was chosen.
            this.Tag = null;
            this.Close();
        }

        private void TxtPesquisa_KeyDown(object sender, KeyEventArgs e)
        {
            // Only Ctrl+Enter in the search box is intercepted, moving focus to the first cell of
            // the first row. Handled is set only when the grid has rows, so with an empty grid the
            // key passes through.
            if (sender == TxtPesquisa && e.KeyboardDevice.Modifiers == ModifierKeys.Control && e.Key == Key.Return)
            {
                if (GradeResultado.Items.Count > 0)
                {
                    GradeResultado.Focus();
                    GradeResultado.CurrentCell = new DataGridCellInfo(GradeResultado.Items[0], GradeResultado.Columns[0]);
                    GradeResultado.BeginEdit();
                    GradeResultado.CommitEdit();
                    e.Handled = true;
                }
            }
        }
    }
}
