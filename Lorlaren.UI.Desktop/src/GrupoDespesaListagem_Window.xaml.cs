/*
 * Lists expense groups and works in one of two modes, chosen by AbaUuid. Inside a PantherTabs tab
 * it offers create, edit and delete; without a tab it acts as a picker that leaves its result in
 * Tag when the window closes. The ids of edit tabs it opens are kept in AbasAguardando, and when
 * PantherTabs reports one of them closed, the list is searched again. AntesExecutarComando and
 * DepoisExecutarComando wrap the view-model commands: they guard and confirm deletions, and carry
 * the selected group's Id across each search through _GrupoDespesaId so the same row is selected
 * again afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Lorlaren.UI.ViewModel;
using Lorlaren.UI.Desktop.Shared;
using Lorlaren.Core.Model;
using Lorlaren.Tools;

namespace Lorlaren.UI.Desktop.Window
{
    /// <summary>
    /// Lógica interna para GrupoDespesaListagem_Window.xaml
    /// </summary>
    public partial class GrupoDespesaListagem_Window : MahApps.Metro.Controls.MetroWindow, IPantherWindow
    {
        public GrupoDespesaListagem_Window()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Id of the group selected before the last search, or -1 when there was none. It is
        /// written in AntesExecutarComando and read in DepoisExecutarComando.
        /// </summary>
        private int _GrupoDespesaId = -1;

        public void OnInitialized(object sender, RoutedEventArgs e)
        {
            ///Se estiver janela estiver em uma aba é ativado as operações inseridas/removidas/alteradas
            BtnCadastrar.Visibility = Funcoes.IsNull(AbaUuid) == false ? Visibility.Visible : Visibility.Collapsed;
            BtnAlterar.Visibility = Funcoes.IsNull(AbaUuid) == false ? Visibility.Visible : Visibility.Collapsed;
            BtnExcluir.Visibility = Funcoes.IsNull(AbaUuid) == false ? Visibility.Visible : Visibility.Collapsed;
            BtnSelecionar.Visibility = Funcoes.IsNull(AbaUuid) == true ? Visibility.Visible : Visibility.Collapsed;
            BtnSair.Visibility = Funcoes.IsNull(AbaUuid) == true ? Visibility.Visible : Visibility.Collapsed;

            this.DataContext = new GrupoDespesa_ViewModel();
            ((GrupoDespesa_ViewModel)DataContext).AntesExecutarComando += AntesExecutarComando;
            ((GrupoDespesa_ViewModel)DataContext).DepoisExecutarComando += DepoisExecutarComando;

            // The list must exist before subscribing, because AoFecharUmaAba reads it as soon as
            // any tab closes.
            AbasAguardando = new List<string>();
            PantherTabs.Instancia.AoFecharUmaAba += AoFecharUmaAba;

            FuncoesDesktop.SetarFoco(TxtNome);
        }

        public void PantherPreviewKeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = true;
            // F5 goes straight to BtnCadastrar_Click, which checks the button's state itself. F6
            // and Escape are checked here, so they do nothing while their buttons are hidden in
            // tab mode.
            if (e.Key == Key.F5)
            {
                BtnCadastrar_Click(BtnCadastrar, e);
            }
            else if (e.Key == Key.F6)
            {
                if (BtnSelecionar.IsEnabled == true && BtnSelecionar.IsVisible == true)
                    BtnSelecionar_Click(BtnSelecionar, e);
            }
            else if (e.Key == Key.Escape)
            {
                if (BtnSair.IsEnabled == true && BtnSair.IsVisible == true)
                    BtnSair_Click(BtnSair, e);
            }
            else
            {
                e.Handled = false;
            }
        }

        public void AoFecharUmaAba(object sender, EventArgs e)
        {
            // Every tab close in PantherTabs arrives here. Only ids this window stored when
            // opening an edit tab trigger a new search, and the id is then removed so a later
            // event for it is ignored.
            string texto = ((PantherEventArgs)e).Texto;
            if (AbasAguardando.Contains(texto))
            {
                (DataContext as Lorlaren.UI.ViewModel.GrupoDespesa_ViewModel).PesquisarCommand.Execute(null);

                AbasAguardando.Remove(texto);

                FuncoesDesktop.SetarFoco(TxtNome);

            }
        }

        public string AbaUuid { get; set; }
        public List<string> AbasAguardando { get; set; }

        #region Metodos Privados

        #region Eventos

        private void AntesExecutarComando(object sender, EventArgs e)
        {
            GrupoDespesa_ViewModel _ViewModel = (GrupoDespesa_ViewModel)sender;

            if (_ViewModel.ComandoExecutado == _ViewModel.ExcluirCommand)
            {
                // Deletion needs a selected group with a nonzero Id; otherwise the command is
                // cancelled before the user is asked anything.
                if (_ViewModel.GrupoSelecionado == null
                    || _ViewModel.GrupoSelecionado.Id == 0)
                {
                    LorlarenMessageBox.LorlarenBox.Show("Selecione um grupo para continuar", "Nenhum grupo selecionado", MessageBoxButton.OK, MessageBoxImage.Warning);
                    _ViewModel.ComandoCancelado = true;
                    return;
                }

                if (_ViewModel.ComandoCancelado == false)
                {
                    // ComandoCancelado becomes true for any answer other than Yes.
                    _ViewModel.ComandoCancelado = (LorlarenMessageBox.LorlarenBox.Show("Você realmente deseja excluir o grupo \"" + _ViewModel.GrupoSelecionado.Nome + "\"?", "Excluir", MessageBoxButton.YesNo, MessageBoxImage.Question)
                        != MessageBoxResult.Yes);

                    return;
                }
            }
            else if (_ViewModel.ComandoExecutado == _ViewModel.PesquisarCommand)
            {
                // Example: with the group of Id 7 selected, _GrupoDespesaId becomes 7 and the
                // selection is cleared. With nothing selected, or a group with Id 0, it stays -1.
                _GrupoDespesaId = -1;
                if (_ViewModel.GrupoSelecionado?.Id > 0)
                    _GrupoDespesaId = _ViewModel.GrupoSelecionado.Id;

                _ViewModel.GrupoSelecionado = null;
            }
        }

        private void DepoisExecutarComando(object sender, EventArgs e)
        {
            GrupoDespesa_ViewModel _ViewModel = (GrupoDespesa_ViewModel)sender;

            if (_ViewModel.ComandoCancelado == true)
            {
                return;
            }

            // A failure shows the message but does not return, so the branches below still run.
            if (_ViewModel.Sucesso == false)
            {
                LorlarenMessageBox.LorlarenBox.Show(_ViewModel.RespostaComando, "Processo não executado", MessageBoxButton.OK, MessageBoxImage.Warning);
            }

            if (_ViewModel.ComandoExecutado == _ViewModel.ExcluirCommand)
            {
                if (_ViewModel.ComandoCancelado == false)
                {
                    // Reloads the list after a deletion. That search passes through
                    // AntesExecutarComando again, which stores the Id of the group that was
                    // selected.
                    _ViewModel.PesquisarCommand.Execute(sender);
                }
            }
            else if (_ViewModel.ComandoExecutado == _ViewModel.PesquisarCommand)
            {
                // After a search, the stored Id is looked up in Grupos, which leaves no selection
                // if that group is gone. With no stored Id, the first group is selected, and an
                // empty list selects nothing.
                if (_GrupoDespesaId != -1)
                    _ViewModel.GrupoSelecionado = _ViewModel.Grupos.Find(cid => cid.Id == _GrupoDespesaId);
                else if (_ViewModel.Grupos.Any())
                    _ViewModel.GrupoSelecionado = _ViewModel.Grupos.First();
            }
        }

        #endregion Eventos

        /// <summary>
        /// Delete is marked handled for whichever control raised it, but it clears FiltroTipo only
        /// when the sender is CmbTipo. Other keys pass on.
        /// </summary>
        private void TxtNome_KeyDown(object sender, KeyEventArgs e)
        {
            GrupoDespesa_ViewModel _ViewModel = (GrupoDespesa_ViewModel)this.DataContext;

            e.Handled = true;
            if (e.Key == Key.Delete)
            {
                if (sender == CmbTipo)
                {
                    _ViewModel.FiltroTipo = null;
                }
            }
            else
            {
                e.Handled = false;
            }
        }

        #region Comandos

        /// <summary>
        /// Serves both BtnCadastrar and BtnAlterar. From BtnAlterar the selected group is passed to
        /// the new tab; otherwise null is passed. Nothing happens while the view model is busy or
        /// while BtnCadastrar is disabled or hidden, so in picker mode neither button nor F5 opens
        /// a tab.
        /// </summary>
        private void BtnCadastrar_Click(object sender, RoutedEventArgs e)
        {
            GrupoDespesa_ViewModel _ViewModel = (GrupoDespesa_ViewModel)this.DataContext;

            if (_ViewModel.IsBusy)
                return;

            if ((BtnCadastrar.IsEnabled == false)
                || BtnCadastrar.IsVisible == false)
            {
                return;
            }

            ///Pega o grupo a ser alterado
            GrupoDespesa Grupo = null;

            ///Se o botão for o de alterar 
            if (sender == BtnAlterar)
            {
                ///Pega no GrupoSelecionado no ViewModel
                Grupo = _ViewModel.GrupoSelecionado;
                ///Se for nulo ou igual a 0 manda mensagem
                if (Grupo == null || Grupo.Id == 0)
                {
                    LorlarenMessageBox.LorlarenBox.Show("Selecione um registro para continuar", "Nenhum registro selecionado", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
            }
            ///Guarda no AbasAguardando a identificação da aba
            string abaId = PantherTabs.Instancia.AbrirAba(typeof(GrupoDespesaCadastro_Window), null, Grupo);
            AbasAguardando.Add(abaId);
        }

        private void BtnSelecionar_Click(object sender, RoutedEventArgs e)
        {
            // The chosen group is left in Tag before Close; BtnSair_Click leaves null there
            // instead.
            GrupoDespesa group = (this.DataContext as GrupoDespesa_ViewModel).GrupoSelecionado;

            ///Se grupo for nulo ou igual a 0
            if (group == null || group.Id == 0)
            {
                LorlarenMessageBox.LorlarenBox.Show("Selecione um registro para continuar", "Nenhum registro selecionado", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            ///Retorna group
            this.Tag = group;
            this.Close();
        }


        private void BtnSair_Click(object sender, RoutedEventArgs e)
        {
            ///Retorna null
            this.Tag = null;
            this.Close();
        }

        private void DataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Double-click selects a group only in picker mode, where BtnSelecionar is visible.
            if (BtnSelecionar.IsEnabled == true
                && BtnSelecionar.IsVisible == true)
            {
                BtnSelecionar_Click(sender, e);
            }
        }


        #endregion Comandos

        #endregion Metodos Privados
    }
}
