/*
 * Edit form for a single CFOP record, hosted either as a standalone window or as a PantherTabs
 * tab. OnInitialized builds a TabelaCfop_ViewModel, subscribes to its DepoisExecutarComando event,
 * and passes it the record read from PantherTabs.Instancia.LastTag. PantherPreviewKeyDown sends
 * Escape to the cancel confirmation and F5 to SalvarCommand. After a successful save or a
 * confirmed cancel, the form closes itself or its tab, depending on AbaUuid.
 */
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using Lorlaren.UI.Desktop.Shared;
using Lorlaren.UI.ViewModel;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace Lorlaren.UI.Desktop.Window
{
    /// <summary>
    /// Interaction logic for TabelaCfopCadastro_Window.xaml
    /// </summary>
    public partial class TabelaCfopCadastro_Window : MahApps.Metro.Controls.MetroWindow, IPantherWindow
    {
        public TabelaCfopCadastro_Window()
        {
            this.InitializeComponent();
        }

        public void OnInitialized(object sender, RoutedEventArgs e)
        {
            FuncoesDesktop.SetarFoco(this.TxtNumero);

            // The handler is attached before InicializarCommand runs, so any DepoisExecutarComando
            // raised during initialization is already observed.
            TabelaCfop_ViewModel viewModel = new TabelaCfop_ViewModel();
            viewModel.DepoisExecutarComando += DepoisExecutarComando;
            this.DataContext = viewModel;

            // The cast requires LastTag to be null or a TabelaCfop. A null tag is passed through
            // unchanged, as happens when the listing opens a new, blank record.
            viewModel.InicializarCommand.Execute((TabelaCfop)(PantherTabs.Instancia.LastTag));
        }

        public void PantherPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Handled is set up front and reset only at the end, so Escape and F5 are consumed
            // while every other key continues to normal processing.
            e.Handled = true;

            if (e.Key == Key.Escape)
            {
                // Escape goes through the same Yes/No confirmation as the Cancel button, so
                // answering No keeps the form and its edits.
                BtnCancelar_Click(sender, e);
                return;
            }
            else if (e.Key == Key.F5)
            {
                ((TabelaCfop_ViewModel)this.DataContext).SalvarCommand.Execute(null);

                return;
            }

            e.Handled = false;
        }

        public void AoFecharUmaAba(object sender, EventArgs e)
        {
            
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

        private void DepoisExecutarComando(object sender, EventArgs e)
        {
            TabelaCfop_ViewModel viewModel = (TabelaCfop_ViewModel)sender;

            // Caso ocorra algum erro
            if (!viewModel.ComandoCancelado && !viewModel.Sucesso)
            {
                // A cancelled command is not treated as an error, so only an uncancelled failure
                // shows RespostaComando. The return skips the close logic, leaving the form open
                // with its edits.
                LorlarenMessageBox.LorlarenBox.Show(viewModel.RespostaComando, "Processo não executado", MessageBoxButton.OK, MessageBoxImage.Exclamation, null);

                return;
            }

            // Caso o comando executado seja salvar e o processo tenha sido um sucesso, fechar a janela
            if (viewModel.ComandoExecutado == viewModel.SalvarCommand && viewModel.Sucesso)
            {
                // The close is marshalled onto the application dispatcher at Background priority
                // instead of running directly inside the event handler.
                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                {
                    // When Funcoes.IsNull reports no AbaUuid, the form is a plain window and
                    // closes itself; otherwise it asks PantherTabs to close the tab identified by
                    // AbaUuid.
                    if (Funcoes.IsNull(this.AbaUuid))
                    {
                        this.Close();
                    }
                    else
                    {
                        PantherTabs.Instancia.FecharAba(this.AbaUuid);
                    }
                }));
            }
        }

        private void BtnCancelar_Click(object sender, RoutedEventArgs e)
        {
            // Only a Yes answer closes, using the same window-or-tab rule as after a successful
            // save.
            if (LorlarenMessageBox.LorlarenBox.Show("Deseja cancelar a edição (as informações alteradas serão perdidadas)?", "Cancelar Operação",
                MessageBoxButton.YesNo, MessageBoxImage.Asterisk, null) == MessageBoxResult.Yes)
            {
                if (Funcoes.IsNull(this.AbaUuid))
                {
                    this.Close();
                }
                else
                {
                    PantherTabs.Instancia.FecharAba(this.AbaUuid);
                }
            }
        }
    }
}
