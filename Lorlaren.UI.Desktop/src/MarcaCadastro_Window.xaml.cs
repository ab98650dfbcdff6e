/*
 * Edit form for a Marca record, driven by Marca_ViewModel. On start it focuses the name box,
 * attaches DepoisExecutarComando and then runs InicializarCommand with the record left in
 * PantherTabs.Instancia.LastTag. Escape asks before discarding the edit and F5 saves; a successful
 * save closes the form's tab, or the window itself when it was not opened as a tab.
 */
using MahApps.Metro.Controls;
using Lorlaren.Tools;
using Lorlaren.UI.Desktop.Shared;
using Lorlaren.UI.ViewModel;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace Lorlaren.UI.Desktop.Window
{
    /// <summary>
    /// Lógica interna para MarcaCadastro_Window.xaml
    /// </summary>
    ///
    public partial class MarcaCadastro_Window : MetroWindow, IPantherWindow
    {
        public MarcaCadastro_Window()
        {
            InitializeComponent();
        }

        #region IPantherWindow Members

        public void OnInitialized(object sender, RoutedEventArgs e)
        {
            FuncoesDesktop.SetarFoco(this.Txtnome);
            Marca_ViewModel model = new Marca_ViewModel();
            // The handler is attached before InicializarCommand runs so that an initialization
            // failure is also shown to the user.
            model.DepoisExecutarComando += DepoisExecutarComando;
            this.DataContext = model;

            model.InicializarCommand.Execute((Core.Model.Marca)PantherTabs.Instancia.LastTag);
        }

        public void PantherPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Only Escape and F5 are consumed here; every other key reaches the focused control.
            e.Handled = true;

            if (e.Key == Key.Escape)
            {
                BtnCancelar_Click(sender, e);
                return;
            }

            if (e.Key == Key.F5)
            {
                (this.DataContext as Marca_ViewModel).SalvarCommand.Execute(null);
                return;
            }

            e.Handled = false;
        }

        public string AbaUuid { get; set; }
        public List<string> AbasAguardando { get; set; }

        public void AoFecharUmaAba(object sender, EventArgs e)
        {
        }

        #endregion IPantherWindow Members

        #region Metodos

        private void DepoisExecutarComando(object sender, EventArgs e)
        {
            Marca_ViewModel contexto = (Marca_ViewModel)sender;

            // Failures show the view model's RespostaComando unless the command was cancelled.
            if (!contexto.ComandoCancelado && !contexto.Sucesso)
            {
                LorlarenMessageBox.LorlarenBox.Show(contexto.RespostaComando, "Processo não executado", MessageBoxButton.OK, MessageBoxImage.Exclamation);

                return;
            }
            // Only a successful save closes the form; other successful commands, such as
            // initialization, leave it open.
            if (contexto.ComandoExecutado == contexto.SalvarCommand && contexto.Sucesso)
            {
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, (Action)(() =>
                {
                    if (Funcoes.IsNull(this.AbaUuid))
                    {
                        this.Close();
                        return;
                    }
                    PantherTabs.Instancia.FecharAba(this.AbaUuid);
                })); ;
            }
        }

        #endregion Metodos

        private void BtnCancelar_Click(object sender, RoutedEventArgs e)
        {
            // Answering No keeps the form open with the changes intact.
            if (LorlarenMessageBox.LorlarenBox.Show("Deseja cancelar a edição (as informações alteradas serão perdidadas)?", "Cancelar Operação", MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
            {
                if (Funcoes.IsNull(this.AbaUuid))
                {
                    this.Close();
                    return;
                }
                PantherTabs.Instancia.FecharAba(this.AbaUuid);
            }
        }
    }
}
