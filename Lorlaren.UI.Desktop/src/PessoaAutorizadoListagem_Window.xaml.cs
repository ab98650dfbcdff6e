/*
 * Lists the PessoaAutorizado records of one Pessoa in one of two modes chosen by AbaUuid. Hosted
 * in a tab, it offers register, edit and delete; standalone, it acts as a picker that returns the
 * chosen record through Tag. Pessoa, SomenteAtivos and TextoPesquisa are read by OnInitialized,
 * which builds the view model, hooks its command events and may run the first search. Register and
 * edit open PessoaAutorizadoCadastro_Window in a tab and queue its uuid in AbasAguardando, and
 * AoFecharUmaAba searches again when that tab closes. Around each search, the selected Id is kept
 * in _PessoaAutorizadoId and reselected afterwards.
 */
using MahApps.Metro.Controls;
using Lorlaren.Business;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using Lorlaren.UI.Desktop.Shared;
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
    /// Interação lógica para PessoaAutorizadoListagem_Window.xam
    /// </summary>
    public partial class PessoaAutorizadoListagem_Window : MetroWindow, IPantherWindow
    {
        public PessoaAutorizadoListagem_Window()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Usado p passar a pessoa p essa janela
        /// </summary>
        public Core.Model.Pessoa Pessoa { get; set; }
        

        /// <summary>
        /// Indica se deve filtrar apenas os ativos
        /// </summary>
        public bool SomenteAtivos { get; set; }

        /// <summary>
        /// Define o texto de pesquisa
        /// </summary>
        public string TextoPesquisa { get; set; }

        public void OnInitialized(object sender, RoutedEventArgs e)
        {
            // Tab mode (AbaUuid set) shows the maintenance buttons; standalone mode shows only
            // Selecionar and Sair.
            BtnCadastrar.Visibility = Funcoes.IsNull(AbaUuid) == false ? Visibility.Visible : Visibility.Collapsed;
            BtnAlterar.Visibility = Funcoes.IsNull(AbaUuid) == false ? Visibility.Visible : Visibility.Collapsed;
            BtnExcluir.Visibility = Funcoes.IsNull(AbaUuid) == false ? Visibility.Visible : Visibility.Collapsed;
            BtnSelecionar.Visibility = Funcoes.IsNull(AbaUuid) == true ? Visibility.Visible : Visibility.Collapsed;
            BtnSair.Visibility = Funcoes.IsNull(AbaUuid) == true ? Visibility.Visible : Visibility.Collapsed;

            FuncoesDesktop.SetarFoco(TxtPesquisa);

            // In tab mode the Pessoa comes from LastTag and replaces anything set on the property;
            // standalone callers must set Pessoa themselves.
            if (!Funcoes.IsNull(AbaUuid))
                Pessoa = (Core.Model.Pessoa)PantherTabs.Instancia.LastTag;

            //Inicializando o ViewModel...
            DataContext = new ViewModel.PessoaAutorizado_ViewModel(Pessoa);
            var viewModel = DataContext as ViewModel.PessoaAutorizado_ViewModel;

            viewModel.AntesExecutarComando += AntesExecutarComando;
            viewModel.DepoisExecutarComando += DepoisExecutarComando;

            // A user who may view but not alter keeps the Alterar button, relabelled Visualizar
            // with an eye icon; it still opens the same edit window.
            if (!Sessao.Current.PermiteAcesso(Lorlaren.Business.NivelAcessoBll.NivPessoaAutorizadoAlterar) && Sessao.Current.PermiteAcesso(Lorlaren.Business.NivelAcessoBll.NivPessoaAutorizadoVisualizar))
            {
                BtnAlterar_Icone.Kind = MaterialDesignThemes.Wpf.PackIconKind.Eye;
                BtnAlterar_Texto.Text = "Visualizar";
            }

            AbasAguardando = new List<string>();
            // Tab closings are watched so that tabs opened from here can trigger a refresh.
            PantherTabs.Instancia.AoFecharUmaAba += AoFecharUmaAba;

            // Limiting to active records fixes the status filter and disables its combo, so the
            // user cannot widen it.
            if (SomenteAtivos)
            {
                viewModel.StatusFiltro = AtivoInativo.Ativo;
                CmbAtivoInativo.IsEnabled = false;
            }

            viewModel.NomeFiltro = TextoPesquisa;

            // A search runs at start only when a text was supplied.
            if (!Funcoes.IsNull(TextoPesquisa))
            {
                viewModel.PesquisarCommand.Execute(null);
            }
        }

        public void PantherPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // F5 goes through BtnCadastrar_Click, which returns at once when that button is
            // hidden, so in picker mode F5 is swallowed with no effect. F6 and Escape act only in
            // picker mode, and every other key is passed on.
            e.Handled = true;
            if (e.Key == Key.F5)
            {
                this.BtnCadastrar_Click(BtnCadastrar, e);
            }
            else if (e.Key == Key.F6 && Funcoes.IsNull(AbaUuid))
            {
                this.BtnSelecionar_Click(BtnSelecionar, e);
            }
            else if (e.Key == Key.Escape && Funcoes.IsNull(AbaUuid))
            {
                this.BtnSair_Click(BtnSair, e);
            }
            else
            {
                e.Handled = false;
            }
        }

        public void AoFecharUmaAba(object sender, EventArgs e)
        {
            // e must be a PantherEventArgs whose Texto is the closed tab's uuid. Example:
            // BtnCadastrar_Click queued "a1"; closing tab "a1" re-searches and removes it, while
            // closing any other tab does nothing.
            string Texto = ((Shared.PantherEventArgs)e).Texto;

            if (AbasAguardando.Contains(Texto))
            {
                (DataContext as ViewModel.PessoaAutorizado_ViewModel).PesquisarCommand.Execute(null);
                AbasAguardando.Remove(Texto);

                FuncoesDesktop.SetarFoco(TxtPesquisa);
            }
        }

        #region Implementation Panther
        public string AbaUuid { get; set; }

        public List<string> AbasAguardando { get; set; }
        private void AntesExecutarComando(object sender, EventArgs e)
        {
            ViewModel.PessoaAutorizado_ViewModel contexto = sender as ViewModel.PessoaAutorizado_ViewModel;
            // Deletion needs a saved selection (not null, Id not 0); otherwise it is cancelled
            // with a warning. With one, the user confirms by name, and any answer but Yes cancels.
            if (contexto.ComandoExecutado == contexto.ExcluirCommand)
            {
                if (contexto.PessoaAutorizadoSelecionado == null || contexto.PessoaAutorizadoSelecionado.Id == 0)
                {
                    LorlarenMessageBox.LorlarenBox.Show("Selecione um registro para continuar", "Nenhuma registro selecionado", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    contexto.ComandoCancelado = true;
                }
                
                if (!contexto.ComandoCancelado)
                {
                    contexto.ComandoCancelado = LorlarenMessageBox.LorlarenBox.Show("Você realmente deseja excluir este registro \"" + contexto.PessoaAutorizadoSelecionado.Nome + "\"?", "Excluir", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes;
                }
            }
            else if (contexto.ComandoExecutado == contexto.PesquisarCommand)
            {
                // The selected Id is remembered, or -1 when none has a positive Id, and the
                // selection is cleared before the search. DepoisExecutarComando restores it.
                _PessoaAutorizadoId = -1;
                if (contexto.PessoaAutorizadoSelecionado?.Id > 0)
                {
                    _PessoaAutorizadoId = contexto.PessoaAutorizadoSelecionado.Id;
                }
                contexto.PessoaAutorizadoSelecionado = null;
            }
        }

        private void DepoisExecutarComando(object sender, EventArgs e)
        {
            ViewModel.PessoaAutorizado_ViewModel contexto = sender as ViewModel.PessoaAutorizado_ViewModel;
            if (contexto.ComandoExecutado == contexto.ExcluirCommand)
            {
                // A failure is reported only if the user did not cancel. After every attempted
                // delete, failed or not, the list is searched again.
                if (!contexto.ComandoCancelado && !contexto.Sucesso)
                {
                    LorlarenMessageBox.LorlarenBox.Show(contexto.RespostaComando, "Processo não executado", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }

                if (!contexto.ComandoCancelado)
                {
                    contexto.PesquisarCommand.Execute(null);
                }
            }

            else if (contexto.ComandoExecutado == contexto.PesquisarCommand)
            {
                // Example: if Id 7 was selected before searching, it is looked up in the new
                // Autorizados and selected again. With -1, the first result, if any, is selected
                // instead.
                if (_PessoaAutorizadoId != -1)
                {
                    contexto.PessoaAutorizadoSelecionado = contexto.Autorizados.Find((Core.Model.PessoaAutorizado cid) => { return cid.Id == _PessoaAutorizadoId; });
                }
                else
                {
                    if (contexto.Autorizados.Any())
                        contexto.PessoaAutorizadoSelecionado = contexto.Autorizados.First();
                }
            }
        }
        #endregion

        #region Eventos Client
        private void DataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A double-click picks the row only in picker mode, where Selecionar is visible.
            if (BtnSelecionar.IsEnabled && BtnSelecionar.IsVisible)
                BtnSelecionar_Click(sender, e);
        }

        private void ComboBox_KeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = true;
            // Delete sets StatusFiltro to null; other keys keep routing.
            if (e.Key == Key.Delete)
            {
                (DataContext as ViewModel.PessoaAutorizado_ViewModel).StatusFiltro = null;
            }
            else
            {
                e.Handled = false;
            }
        }

        private void BtnCadastrar_Click(object sender, RoutedEventArgs e)
        {
            // This guard also covers the F5 shortcut and BtnAlterar, whose visibility matches
            // BtnCadastrar's.
            if (BtnCadastrar.IsEnabled == false || BtnCadastrar.IsVisible == false) return;

            ViewModel.PessoaAutorizado_ViewModel ViewModelCurrent = (DataContext as ViewModel.PessoaAutorizado_ViewModel);
            PessoaAutorizado objSelecionado = null;
            // When BtnAlterar is the sender, the current selection is edited and must be a saved
            // record. Any other sender creates a new PessoaAutorizado bound to the view model's
            // PessoaSelecionada.
            if (sender == BtnAlterar)
            {
                objSelecionado = ViewModelCurrent.PessoaAutorizadoSelecionado;
                if (objSelecionado == null || objSelecionado.Id == 0)
                {
                    LorlarenMessageBox.LorlarenBox.Show("Selecione um registro para continuar", "Nenhuma pessoa selecionada", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }
            }

            objSelecionado = objSelecionado ?? new PessoaAutorizado()
            {
                Pessoa = (DataContext as ViewModel.PessoaAutorizado_ViewModel).PessoaSelecionada
            };
            // The record is passed to AbrirAba, and the edit window expects a PessoaAutorizado in
            // LastTag. The returned uuid is queued so AoFecharUmaAba can refresh when that tab
            // closes.
            string uuid = PantherTabs.Instancia.AbrirAba(typeof(PessoaAutorizadoCadastro_Window), null, objSelecionado);
            AbasAguardando.Add(uuid);
        }

        private void BtnSelecionar_Click(object sender, RoutedEventArgs e)
        {
            Core.Model.PessoaAutorizado pessoaAutorizado = (DataContext as ViewModel.PessoaAutorizado_ViewModel).PessoaAutorizadoSelecionado;
            if (pessoaAutorizado == null || pessoaAutorizado.Id == 0)
            {
                LorlarenMessageBox.LorlarenBox.Show("Selecione um registro para continuar", "Nenhuma pessoa selecionada", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            // Tag holds the chosen record once the window closes; Sair leaves it null instead.
            Tag = pessoaAutorizado;
            Close();
        }

        private void BtnSair_Click(object sender, RoutedEventArgs e)
        {
            Tag = null;
            Close();
        }

        private void CmbAtivoInativo_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // The sender check limits Delete handling to CmbAtivoInativo, applying the same
            // clearing of StatusFiltro that ComboBox_KeyDown does.
            if (sender ==  CmbAtivoInativo)
            {
                e.Handled = true;
                if (e.Key == Key.Delete)
                {
                    (DataContext as ViewModel.PessoaAutorizado_ViewModel).StatusFiltro = null;
                }
                else
                {
                    e.Handled = false;
                }
            }
        }

        private void TxtPesquisa_KeyDown(object sender, KeyEventArgs e)
        {
            //Ctrl+Enter leva o foco para o resultado da pesquisa
            if (e.Key == Key.Return && e.KeyboardDevice.Modifiers == ModifierKeys.Control)
            {
                // With an empty grid, Ctrl+Enter is left unhandled. Otherwise the first row is
                // selected if none is, and the current cell moves to the selected row's first
                // column.
                if (GradeResultado.Items.Count > 0)
                {
                    if (GradeResultado.SelectedItem == null)
                        GradeResultado.SelectedItem = GradeResultado.Items[0];

                    GradeResultado.Focus();
                    GradeResultado.CurrentCell = new DataGridCellInfo(GradeResultado.Items[GradeResultado.SelectedIndex], GradeResultado.Columns[0]);
                    GradeResultado.BeginEdit();
                    GradeResultado.CommitEdit();

                    e.Handled = true;
                }
            }
        }
        #endregion

        #region PrivateMembers
        /// <summary>
        /// -1 means there is no record to reselect; it is set before each search and read after it.
        /// </summary>
        private long _PessoaAutorizadoId = -1;
        #endregion
    }
}
