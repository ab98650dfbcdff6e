/*
 * Edits one CrmTipo record in a window that can run on its own or as a tab. OnInitialized creates
 * the view model, subscribes to its after-command event and runs InicializarCommand with
 * PantherTabs.Instancia.LastTag. F5 runs SalvarCommand. After a successful save, or a confirmed
 * cancel, the window closes itself when AbaUuid is null, and otherwise asks PantherTabs to close
 * the tab whose id is AbaUuid.
 */
using OpenAC.Net.Core.Extensions;
using Lorlaren.Core.Model;
using Lorlaren.UI.Desktop.Shared;
using Lorlaren.UI.ViewModel;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace Lorlaren.UI.Desktop.Window
{
    /// <summary>
    /// Lógica interna para CrmTipoCadastro_Window.xaml
    /// </summary>
    public partial class CrmTipoCadastro_Window : MahApps.Metro.Controls.MetroWindow, IPantherWindow
    {
        #region .: Propriedades que implementam a interface :.

        public string AbaUuid { get; set; }
        public List<string> AbasAguardando { get; set; }

        #endregion

        #region .: Construtor :.

        public CrmTipoCadastro_Window()
        {
            InitializeComponent();
        }

        #endregion

        #region .: Eventos :.

        /// <summary>
        /// The handler is subscribed before DataContext is set and before InicializarCommand runs.
        /// A null LastTag passes through the cast as null, but a LastTag of any other type throws
        /// InvalidCastException.
        /// </summary>
        public void OnInitialized(object sender, RoutedEventArgs e)
        {
            CrmTipo_ViewModel viewModel = new CrmTipo_ViewModel();
            viewModel.DepoisExecutarComando += DepoisExecutarComando;
            DataContext = viewModel;

            viewModel.InicializarCommand.Execute((CrmTipo)PantherTabs.Instancia.LastTag);
        }

        /// <summary>
        /// Keys are ignored while the view model is missing or busy. Handled is left true only for
        /// F5, which saves; every other key is handed back unhandled so normal input continues.
        /// </summary>
        public void PantherPreviewKeyDown(object sender, KeyEventArgs e)
        {
            var viewModel = (CrmTipo_ViewModel)this.DataContext;
            if (viewModel == null || viewModel.IsBusy)
                return;

            e.Handled = true;
            if (e.Key == Key.F5)
            {
                viewModel.SalvarCommand.Execute(null);
                return;
            }
            e.Handled = false;
        }

        public void AoFecharUmaAba(object sender, System.EventArgs e)
        {
        }

        /// <summary>
        /// A cancelled command ends silently and a failed one shows RespostaComando. Only a
        /// successful SalvarCommand goes on to close the editor.
        /// </summary>
        private void DepoisExecutarComando(object sender, System.EventArgs e)
        {
            var viewModel = (CrmTipo_ViewModel)sender;
            if (viewModel.ComandoCancelado)
                return;

            if (!viewModel.Sucesso)
            {
                LorlarenMessageBox.LorlarenBox.Show(viewModel.RespostaComando, "Processo não executado", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            if (viewModel.ComandoExecutado.IsIn(viewModel.SalvarCommand))
            {
                // The close runs through the application dispatcher at Background priority. Invoke
                // returns only after the action has run.
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new System.Action(() =>
                {
                    if (AbaUuid.IsNull())
                    {
                        this.Close();
                    }
                    else
                    {
                        PantherTabs.Instancia.FecharAba(AbaUuid);
                    }
                }));
            }
        }

        #endregion

        #region .: Métodos :.



        #endregion
        private void ComboBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            var viewModel = (CrmTipo_ViewModel)this.DataContext;
        }
        #region .: Eventos dos componentes :.


        /// <summary>
        /// Any answer other than Yes keeps the editor open. After a Yes, it closes by the same rule
        /// as after a save: close the window when AbaUuid is null, otherwise close the tab.
        /// </summary>
        private void BtnCancelar_Click(object sender, RoutedEventArgs e)
        {
            if (LorlarenMessageBox.LorlarenBox.Show("Deseja cancelar a edição (as informações alteradas serão perdidadas)?",
                "Cancelar Operação", MessageBoxButton.YesNo, MessageBoxImage.Asterisk) != MessageBoxResult.Yes)
                return;

            if (AbaUuid.IsNull())
            {
                this.Close();
            }
            else
            {
                // fecha a TabItem da entidade
                PantherTabs.Instancia.FecharAba(AbaUuid);
            }
        }
        #endregion
    }
}
