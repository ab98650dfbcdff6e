/*
 * A form that creates or edits a single PlanoConta, hosted either in a tab or as a standalone
 * window. OnInitialized builds a PlanoConta_ViewModel, hooks its before/after command events and
 * runs InicializarCommand with the record left in PantherTabs.Instancia.LastTag. Throughout
 * editing the account's Grupo holds an empty PlanoConta as a placeholder. Only just before a save
 * is a placeholder with Id 0 turned into null. It is put back if the save fails, and the form
 * closes if the save succeeds. A group comes either from the modal listing window or from a typed
 * number looked up through PlanoContaDal when the box loses focus.
 */
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using Lorlaren.UI.Desktop.Shared;
using Lorlaren.UI.ViewModel;
using MahApps.Metro.Controls;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace Lorlaren.UI.Desktop.Window
{
    /// <summary>
    /// Interação lógica para PlanoContaCadastro_Window.xaml
    /// </summary>
    public partial class PlanoContaCadastro_Window : MetroWindow, IPantherWindow
    {
        public PlanoContaCadastro_Window()
        {
            this.InitializeComponent();
        }

        #region IPantherWindow
        public void OnInitialized(object sender, RoutedEventArgs e)
        {
            // A null LastTag passes this cast as null. Any other non-PlanoConta value throws
            // InvalidCastException.
            FuncoesDesktop.SetarFoco(TxtNumero);

            PlanoConta_ViewModel vm = new PlanoConta_ViewModel();            

            // Both handlers are attached before InicializarCommand runs on the last line, so that
            // first command already reaches DepoisExecutarComando.
            vm.AntesExecutarComando += AntesExecutarComando;
            vm.DepoisExecutarComando += DepoisExecutarComando;

            this.DataContext = vm;

            PlanoConta tag = (PlanoConta)PantherTabs.Instancia.LastTag;

            vm.InicializarCommand.Execute(tag);
        }

        /// <summary>
        /// Escape goes through the cancel confirmation rather than closing directly. Every key
        /// other than Escape and F5 is marked unhandled again so it keeps routing.
        /// </summary>
        public void PantherPreviewKeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = true;

            if (e.Key == Key.Escape)
                BtnCancelar_Click(sender, e);
            else if (e.Key == Key.F5)
                (this.DataContext as PlanoConta_ViewModel).SalvarCommand.Execute(null);
            else
                e.Handled = false;
        }

        /// <summary>
        /// When Funcoes.IsNull(AbaUuid) holds, the form runs as its own window and closes itself;
        /// otherwise it asks PantherTabs to close that tab.
        /// </summary>
        public string AbaUuid { get; set; }
        public List<string> AbasAguardando { get; set; }

        public void AoFecharUmaAba(object sender, EventArgs e)
        {
            // ... nao faz nada
        }
        #endregion

        #region AntesExecutarComando / DepoisExecutarComando
        private void AntesExecutarComando(object sender, EventArgs e)
        {
            PlanoConta_ViewModel vm = (PlanoConta_ViewModel)sender;

            // Only for a save: an Id of 0 marks the empty placeholder group, so it is cleared to
            // null and the placeholder is not saved as a real group.
            if (vm.ComandoExecutado == vm.SalvarCommand && vm.PlanoContaSelecionado.Grupo != null && vm.PlanoContaSelecionado.Grupo.Id == 0)
                vm.PlanoContaSelecionado.Grupo = null;
        }

        private void DepoisExecutarComando(object sender, EventArgs e)
        {
            PlanoConta_ViewModel vm = (PlanoConta_ViewModel)sender;

            // On a failed, uncancelled command the placeholder is restored, because
            // AntesExecutarComando may have nulled Grupo just before the failed save.
            if (!vm.ComandoCancelado && !vm.Sucesso)
            {
                LorlarenMessageBox.LorlarenBox.Show(vm.RespostaComando, "Processo não executado", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                vm.PlanoContaSelecionado.Grupo = vm.PlanoContaSelecionado.Grupo ?? new PlanoConta();
            }
            else
            {
                // InicializarCommand replaces the account, so Grupo is given an empty placeholder
                // here; bindings to Grupo.Numero and the lookup in TextBox_LostFocus then never
                // meet a null group.
                if (vm.ComandoExecutado == vm.InicializarCommand)
                    vm.PlanoContaSelecionado.Grupo = vm.PlanoContaSelecionado.Grupo ?? new PlanoConta();

                if (vm.ComandoExecutado == vm.SalvarCommand && vm.Sucesso)
                {
                    // The close is queued at Background priority, so pending higher-priority
                    // dispatcher work runs before the window or tab goes away.
                    Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background,
                    new Action(() =>
                    {
                        if (Funcoes.IsNull(AbaUuid))
                            this.Close();
                        else
                            PantherTabs.Instancia.FecharAba(AbaUuid);
                    }));

                    return;
                }
            }
        }
        #endregion

        /// <summary>
        /// The listing opens modally and, with no AbaUuid, shows its Selecionar/Sair buttons. Sair
        /// leaves Tag null, so only a record actually chosen replaces the group.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            PlanoConta_ViewModel vm = this.DataContext as PlanoConta_ViewModel;

            PlanoContaListagem_Window tela = new PlanoContaListagem_Window();

            tela.ShowDialog();

            if (tela.Tag != null)
                vm.PlanoContaSelecionado.Grupo = (PlanoConta)tela.Tag;
        }
        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            PlanoConta_ViewModel vm = this.DataContext as PlanoConta_ViewModel;

            // An empty group number leaves the placeholder alone and skips the database.
            if (vm.PlanoContaSelecionado.Grupo.Numero.IsNull())
                return;

            PlanoConta grupo;

            // The connection lives only for this lookup and is disposed by the using block.
            using (Conexao cnn = new Conexao())
            {
                PlanoContaDal dal = new PlanoContaDal(cnn);

                grupo = dal.Carregar(vm.PlanoContaSelecionado.Grupo.Numero);
            }

            if (grupo == null)
                LorlarenMessageBox.LorlarenBox.Show("Número do plano de contas não foi localizado", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);

            // An unknown number resets Grupo to an empty placeholder, which also clears the typed
            // number from the box.
            vm.PlanoContaSelecionado.Grupo = grupo ?? new PlanoConta();
        }

        private void BtnCancelar_Click(object sender, RoutedEventArgs e)
        {
            MessageBoxResult res = LorlarenMessageBox.LorlarenBox.Show("Deseja cancelar a edição (as informações alteradas serão perdidadas)?", "Cancelar Operação", MessageBoxButton.YesNo, MessageBoxImage.Asterisk);

            if (res == MessageBoxResult.Yes)
            {
                if (Funcoes.IsNull(AbaUuid))
                    this.Close();
                else
                    PantherTabs.Instancia.FecharAba(AbaUuid);
            }
        }
    }
}
