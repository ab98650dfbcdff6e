/*
 * Edits a single person group (GrupoPessoa), either in a PantherTabs tab or as a standalone
 * window. A GrupoPessoa_ViewModel is created in OnInitialized and initialized with the object
 * taken from PantherTabs.Instancia.LastTag. F5 saves it, and Escape abandons it after
 * confirmation. A successful save or a confirmed cancel closes the tab named by AbaUuid, or the
 * window when AbaUuid is not set.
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
    /// Lógica interna para GrupoPessoaCadastro_Window.xaml
    /// </summary>
    public partial class GrupoPessoaCadastro_Window : MahApps.Metro.Controls.MetroWindow, IPantherWindow
    {
        public GrupoPessoaCadastro_Window()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The handler is attached and DataContext is set before InicializarCommand runs. A LastTag
        /// of another type makes the cast throw, while null passes through.
        /// </summary>
        public void OnInitialized(object sender, RoutedEventArgs e)
        {
            FuncoesDesktop.SetarFoco(Txtnome);

            var _ViewModel = new GrupoPessoa_ViewModel();
            _ViewModel.DepoisExecutarComando += DepoisExecutarComando;
            this.DataContext = _ViewModel;

            (_ViewModel).InicializarCommand.Execute((GrupoPessoa)PantherTabs.Instancia.LastTag);
        }

        public void PantherPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Only Escape and F5 are consumed; any other key has Handled reset to false.
            e.Handled = true;
            if (e.Key == Key.Escape)
            {
                BtnCancelar_Click(sender, e);
            }
            else if (e.Key == Key.F5)
            {
                (this.DataContext as GrupoPessoa_ViewModel).SalvarCommand.Execute(null);
            }
            else
            {
                e.Handled = false;
            }
        }

        public string AbaUuid { get; set; }
        public List<string> AbasAguardando { get; set; }
        /// <summary>
        /// Opens no other tabs, so tab-close notifications need no action.
        /// </summary>
        public void AoFecharUmaAba(object sender, EventArgs e) { }

        #region Metodos Privados

        private void DepoisExecutarComando(object sender, EventArgs e)
        {
            GrupoPessoa_ViewModel _ViewModel = (GrupoPessoa_ViewModel)sender;

            // A failure that was not cancelled shows RespostaComando and ends here; only a
            // successful SalvarCommand leads to closing.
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
                    // With no tab id the window closes itself; otherwise PantherTabs closes the
                    // tab.
                    if (Funcoes.IsNull(AbaUuid) == true)
                    {
                        this.Close();
                        return;
                    }

                    PantherTabs.Instancia.FecharAba(AbaUuid);
                }));
            }
        }

        #endregion Metodos Privados

        private void BtnCancelar_Click(object sender, RoutedEventArgs e)
        {
            // Answering No keeps the edit open with its changes.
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
