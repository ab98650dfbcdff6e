/*
 * Lists brands (Marca) through a Marca_ViewModel and lets the user search, add, edit, delete or
 * pick one. When AbaUuid is set, the window runs as a tab and shows the add, edit and delete
 * buttons. Otherwise it runs as a picker: the select and exit buttons close it and leave the
 * chosen Marca, or null, in Tag. Hooks before and after each view model command confirm deletes,
 * keep the selected id across a search and restore the selection once results arrive. Each edit
 * tab opened from here is tracked in AbasAguardando, so closing it triggers a new search.
 */
using MahApps.Metro.Controls;
using Notification.Wpf;
using Lorlaren.Tools;
using Lorlaren.Core.Model;
using Lorlaren.UI.Desktop.Shared;
using Lorlaren.UI.ViewModel;
using LorlarenMessageBox;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Lorlaren.UI.Desktop.Window
{
    /// <summary>
    /// Interação lógica para MarcaListagem_Window.xam
    /// </summary>
    public partial class MarcaListagem_Window : MetroWindow, IPantherWindow
    {
        /// <summary>
        /// Id of the brand that was selected before a search, or -1 for none; AntesExecutarComando
        /// sets it and DepoisExecutarComando uses it to reselect that row.
        /// </summary>
        private int _MarcaId = -1;
        public MarcaListagem_Window()
        {
            InitializeComponent();
        }

        public string TextoPesquisa { get; set; }
        public void OnInitialized(object sender, RoutedEventArgs e)
        {
            // A set AbaUuid means tab mode, which shows the three maintenance buttons; without it
            // only the select and exit buttons show, so each button is visible in exactly one
            // mode.
            BtnCadastrar.Visibility = (!Funcoes.IsNull(AbaUuid)) ? Visibility.Visible : Visibility.Collapsed;
            BtnAlterar.Visibility = (!Funcoes.IsNull(AbaUuid)) ? Visibility.Visible : Visibility.Collapsed;
            BtnExcluir.Visibility = (!Funcoes.IsNull(AbaUuid)) ? Visibility.Visible : Visibility.Collapsed;
            BtnSelecionar.Visibility = (Funcoes.IsNull(AbaUuid)) ? Visibility.Visible : Visibility.Collapsed;
            BtnSair.Visibility = (Funcoes.IsNull(AbaUuid)) ? Visibility.Visible : Visibility.Collapsed;

            // A user who may view brands but not alter them keeps the Alterar button, relabelled
            // "Visualizar" with an eye icon, so the form still opens.
            if (!Lorlaren.Business.Sessao.Current.PermiteAcesso(Lorlaren.Business.NivelAcessoBll.NivMarcaAlterar) && Lorlaren.Business.Sessao.Current.PermiteAcesso(Lorlaren.Business.NivelAcessoBll.NivMarcaVisualizar))
            {
                BtnAlterar_Icone.Kind = MaterialDesignThemes.Wpf.PackIconKind.EyeOutline;
                BtnAlterar_Texto.Text = "Visualizar";
            }

            DataContext = new Marca_ViewModel();
            (DataContext as Marca_ViewModel).AntesExecutarComando += AntesExecutarComando;
            (DataContext as Marca_ViewModel).DepoisExecutarComando += DepoisExecutarComando;

            // Created before the subscription below, since AoFecharUmaAba and BtnCadastrar_Click
            // both use it.
            AbasAguardando = new List<string>();
            // Listens to the closing of every tab, not only tabs opened here; AoFecharUmaAba
            // filters the events and unsubscribes when this window's own tab closes.
            PantherTabs.Instancia.AoFecharUmaAba += AoFecharUmaAba;

            (DataContext as Marca_ViewModel).ParametroBusca = TextoPesquisa;
            // A preset TextoPesquisa runs the search at once, so the caller's term is already
            // applied on opening.
            if (!Funcoes.IsNull(TextoPesquisa)) (DataContext as Marca_ViewModel).PesquisarCommand.Execute(null);
            FuncoesDesktop.SetarFoco(TxtPesquisa);
        }
        public void PantherPreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Marked handled up front; the final else clears it so unlisted keys pass through. F5
            // goes through BtnCadastrar_Click, whose own guard makes it do nothing in picker mode.
            e.Handled = true;
            if (e.Key == Key.F5)
            {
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

        //Controle de Abas - INICIO
        public string AbaUuid { get; set; }
        public List<string> AbasAguardando { get; set; }
        public void AoFecharUmaAba(object sender, System.EventArgs e)
        {
            // Closing this window's own tab ends the subscription, so the shared PantherTabs
            // instance stops calling into the closed window.
            if ((e as PantherEventArgs).Texto == AbaUuid)
            {
                PantherTabs.Instancia.AoFecharUmaAba -= AoFecharUmaAba;
                return;
            }
            string Uuid = ((PantherEventArgs)e).Texto;
            // Only tabs opened from this list trigger a refresh, and the uuid is removed so each
            // tab refreshes the list at most once.
            if (AbasAguardando.Contains(Uuid))
            {
                (DataContext as Marca_ViewModel).PesquisarCommand.Execute(null);
                AbasAguardando.Remove(Uuid);
                FuncoesDesktop.SetarFoco(TxtPesquisa);
            }
        }
        //Controle de Abas - FIM

        private void AntesExecutarComando(object sender, System.EventArgs e)
        {
            Marca_ViewModel vm = (Marca_ViewModel)sender;
            // A delete needs a saved record, where Id 0 counts as no selection, plus a Yes answer;
            // otherwise ComandoCancelado stops the command.
            if (vm.ComandoExecutado == vm.ExcluirCommand)
            {
                if (vm.MarcaSelecionada == null || vm.MarcaSelecionada.Id == 0)
                {
                    LorlarenBox.Show("Selecione uma marca para continuar", "Nenhuma marca selecionada",
                                          MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    vm.ComandoCancelado = true;
                }

                // Skipped once cancelled, which also keeps Nome from being read from a null
                // selection.
                if (!vm.ComandoCancelado)
                {
                    vm.ComandoCancelado = LorlarenBox.Show("Você realmente deseja excluir a marca \"" + vm.MarcaSelecionada.Nome + "\"?", "Excluir",
                                          MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes ? false : true;
                }
            }
            else if (vm.ComandoExecutado == vm.PesquisarCommand)
            {
                // Only positive ids are remembered. The selection is then cleared, so it can be
                // found again by id in the reloaded list. For example, with Id 7 selected,
                // _MarcaId becomes 7 and the row with Id 7 is reselected after the search.
                _MarcaId = -1;
                if ((vm.MarcaSelecionada?.Id ?? -1) > 0)
                {
                    _MarcaId = vm.MarcaSelecionada.Id;
                }
                vm.MarcaSelecionada = null;
            }
        }

        private void DepoisExecutarComando(object sender, System.EventArgs e)
        {
            Marca_ViewModel vm = (Marca_ViewModel)sender;

            if (vm.ComandoCancelado) return;
            // A failure is reported without returning, so the branches below still run.
            if (!vm.Sucesso)
            {
                LorlarenBox.Show(vm.RespostaComando, "Processo não executado", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }

            if (vm.ComandoExecutado == vm.ExcluirCommand)
            {
                if (!vm.ComandoCancelado)
                {
                    // After a confirmed delete, the list is searched again; AntesExecutarComando
                    // records the deleted brand's id before that search.
                    vm.PesquisarCommand.Execute(sender);
                }
            }
            else if (vm.ComandoExecutado == vm.PesquisarCommand)
            {
                // Restores the remembered id. With no remembered id, the first row is selected
                // when results exist, and the selection stays empty when they don't.
                if (_MarcaId != -1)
                {
                    vm.MarcaSelecionada = vm.Marcas.Find(cid => cid.Id == _MarcaId);
                }
                else
                {
                    if (vm.Marcas.Any()) vm.MarcaSelecionada = vm.Marcas.First();
                }
            }
        }

        /// <summary>
        /// Opens MarcaCadastro_Window in a new tab, empty for a new brand or with the selected
        /// brand when sender is BtnAlterar. The BtnCadastrar guard applies to both cases.
        /// </summary>
        private void BtnCadastrar_Click(object sender, RoutedEventArgs e)
        {
            if (!BtnCadastrar.IsEnabled || !BtnCadastrar.IsVisible)
            {
                return;
            }

            Marca_ViewModel vm = DataContext as Marca_ViewModel;

            Core.Model.Marca marcaAlterar = null;
            if (sender == BtnAlterar)
            {
                marcaAlterar = vm.MarcaSelecionada;
                if (marcaAlterar == null || marcaAlterar.Id == 0)
                {
                    LorlarenBox.Show("Selecione um registro para continuar", "Nenhum registro selecionada",
                                          MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }
            }

            // The returned tab uuid is stored so that closing this tab makes AoFecharUmaAba search
            // again.
            string Uuid = PantherTabs.Instancia.AbrirAba(typeof(MarcaCadastro_Window), null, marcaAlterar, null);
            AbasAguardando.Add(Uuid);
        }
        /// <summary>
        /// In picker mode a double-click on a row acts like the select button; in tab mode it does
        /// nothing.
        /// </summary>
        private void DataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (BtnSelecionar.IsEnabled && BtnSelecionar.IsVisible)
            {
                BtnSelecionar_Click(sender, e);
            }
        }
        private void TxtPesquisa_KeyDown(object sender, KeyEventArgs e)
        {
            // Ctrl+Enter moves from the search box into the grid. It selects the first row if none
            // is selected, then sets the current cell to that row's first column.
            if (e.Key == Key.Return && e.KeyboardDevice.Modifiers == ModifierKeys.Control)
            {
                if (GradeResultado.Items.Count > 0)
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

        private void BtnSelecionar_Click(object sender, RoutedEventArgs e)
        {
            Marca_ViewModel vm = DataContext as Marca_ViewModel;
            Core.Model.Marca marcaSelecionada = vm.MarcaSelecionada;
            if (marcaSelecionada == null || marcaSelecionada.Id == 0)
            {
                LorlarenBox.Show("Selecione um registro para continuar", "Nenhum registro selecionada",
                                      MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            // Tag hands the chosen brand back to the opener; BtnSair_Click sets it to null to mean
            // nothing was chosen.
            Tag = marcaSelecionada;
            Close();
        }

        private void BtnSair_Click(object sender, RoutedEventArgs e)
        {
            Tag = null;
            Close();
        }
    }
}
