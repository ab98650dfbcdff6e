/*
 * Edits a single expense group (GrupoDespesa), shown either in a PantherTabs tab or as a
 * standalone window. OnInitialized builds a GrupoDespesa_ViewModel, hooks its
 * DepoisExecutarComando event and runs InicializarCommand with the object taken from
 * PantherTabs.Instancia.LastTag. F5 runs SalvarCommand and Escape asks before discarding. After a
 * successful save or a confirmed cancel, the tab named by AbaUuid is closed, or the window itself
 * when no AbaUuid is set.
 */
using System;
using System.Collections.Generic;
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
    /// Lógica interna para GrupoDespesaCadastro_Window.xaml
    /// </summary>
    public partial class GrupoDespesaCadastro_Window : MahApps.Metro.Controls.MetroWindow, IPantherWindow
    {
        public GrupoDespesaCadastro_Window()
        {
            InitializeComponent();
        }

        /// <summary>
        /// DataContext and the DepoisExecutarComando handler are set before InicializarCommand
        /// runs, so bindings and error reporting are in place for that first command. The cast of
        /// LastTag accepts null but throws if LastTag holds another type.
        /// </summary>
        public void OnInitialized(object sender, RoutedEventArgs e)
        {
            FuncoesDesktop.SetarFoco(Txtnome);

            var _ViewModel = new GrupoDespesa_ViewModel();
            _ViewModel.DepoisExecutarComando += DepoisExecutarComando;
            this.DataContext = _ViewModel;

            (_ViewModel).InicializarCommand.Execute((GrupoDespesa)PantherTabs.Instancia.LastTag);
        }

        public void PantherPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Handled starts as true and is reset only for keys other than Escape and F5, so those
            // two keys never reach later handlers.
            e.Handled = true;
            if (e.Key == Key.Escape)
            {
                BtnCancelar_Click(sender, e);
            }
            else if (e.Key == Key.F5)
            {
                (this.DataContext as GrupoDespesa_ViewModel).SalvarCommand.Execute(null);
            }
            else
            {
                e.Handled = false;
            }
        }

        public void AoFecharUmaAba(object sender, EventArgs e) { }
        public string AbaUuid { get; set; }
        public List<string> AbasAguardando { get; set; }

        #region Metodos Privados

        private void DepoisExecutarComando(object sender, EventArgs e)
        {
            GrupoDespesa_ViewModel _ViewModel = (GrupoDespesa_ViewModel)sender;

            // A failed command that was not cancelled shows RespostaComando and stops here. A
            // cancelled command falls through, but nothing below acts unless SalvarCommand
            // succeeded.
            if (_ViewModel.ComandoCancelado == false
                && ((_ViewModel.Sucesso == false)))
            {
                LorlarenMessageBox.LorlarenBox.Show(_ViewModel.RespostaComando, "Processo não executado", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            if ((_ViewModel.ComandoExecutado == _ViewModel.SalvarCommand)
                && _ViewModel.Sucesso == true)
            {
                // Espera todas as operações do Dispatcher com nível de prioridade mais alto que Background serem processadas 
                System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(delegate
                {
                    // Funcoes.IsNull(AbaUuid) decides whether the window lives in a tab. Without a
                    // tab id the window closes itself; otherwise PantherTabs closes the tab by its
                    // id.
                    if (Funcoes.IsNull(AbaUuid) == true)
                    {
                        this.Close();
                        return;
                    }

                    PantherTabs.Instancia.FecharAba(AbaUuid);
                }));
            }
        }

        /// <summary>
        /// Delete on CmbTabela clears the group's TabelaSped. Handled is left untouched, so the key
        /// still reaches the combo box.
        /// </summary>
        private void CmbTabela_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            var _ViewModel = (GrupoDespesa_ViewModel)this.DataContext;

            if (e.Key == Key.Delete)
            {
                if (sender == CmbTabela)
                {
                    _ViewModel.GrupoSelecionado.TabelaSped = null;
                }
            }
        }


        #endregion Metodos Privados

        private void BtnCancelar_Click(object sender, RoutedEventArgs e)
        {
            if (LorlarenMessageBox.LorlarenBox.Show("Deseja cancelar a edição (as informações alteradas serão perdidadas)?", "Cancelar Operação", MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
            {
                if (Funcoes.IsNull(AbaUuid) == true)
                {
                    this.Close();
                    return;
                }

                PantherTabs.Instancia.FecharAba(AbaUuid);
            }
        }
    }
}
