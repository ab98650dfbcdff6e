/*
 * Edit dialog for a single person contact that works on a PessoaControleParceiro_ViewModel already
 * placed in its DataContext by the opener (the partner control window passes its own instance). On
 * initialization it hooks the view model's after-command event, unhooks it when the window closes,
 * and takes the selected contact from the last tab tag when that tag is a PessoaContato. A
 * successful save closes the dialog or its tab. Escape asks before cancelling and F5 runs the save
 * command.
 */
using OpenAC.Net.Core.Extensions;
using Lorlaren.Core.Model;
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
    /// Interação lógica para PessoaContatoCadastro_Window.xam
    /// </summary>
    public partial class PessoaContatoCadastro_Window : MahApps.Metro.Controls.MetroWindow, IPantherWindow
    {
        #region Propriedades Abstratas

        public PessoaContatoCadastro_Window()
        {
            InitializeComponent();
        }

        public void OnInitialized(object sender, RoutedEventArgs e)
        {
            // The cast requires DataContext to hold a PessoaControleParceiro_ViewModel before this
            // runs; any other object throws here.
            var contexto = (PessoaControleParceiro_ViewModel)DataContext;
            contexto.DepoisExecutarComando += DepoisExecutarComando;
            // The view model outlives this dialog because the opener keeps using it, so without
            // this unhook its later commands would still call into the closed window.
            Closed += (s, a) => contexto.DepoisExecutarComando -= DepoisExecutarComando;

            // When the last tag is not a contact, the selection the opener set, such as a fresh
            // PessoaContato for a new record, is kept.
            if (PantherTabs.Instancia.LastTag is PessoaContato)
            {
                contexto.ContatoSelecionado = (PessoaContato)PantherTabs.Instancia.LastTag;
            }

            DataContext = contexto;
        }

        private void DepoisExecutarComando(object sender, EventArgs e)
        {
            var contexto = (PessoaControleParceiro_ViewModel)sender;

            // A cancelled command shows no message; any other failed command stops here after
            // showing the view model's response.
            if (contexto.ComandoCancelado == false && contexto.Sucesso == false)
            {
                LorlarenMessageBox.LorlarenBox.Show(contexto.RespostaComando, "Processo não executado", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            // Only a successful save ends the edit; the close is queued on the dispatcher at
            // Background priority.
            if (contexto.ComandoExecutado == contexto.SalvarContatoCommand && contexto.Sucesso)
            {
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                {
                    // With no tab id the dialog was opened as a plain window, for example through
                    // ShowDialog, so the window closes itself instead of its tab.
                    if (AbaUuid.IsNull())
                    {
                        Close();
                        return;
                    }

                    PantherTabs.Instancia.FecharAba(AbaUuid);
                }));
            }
        }

        public void PantherPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // The key is marked handled up front and released in the last branch, so only Escape
            // and F5 are consumed.
            e.Handled = true;

            if (e.Key == Key.Escape)
            {
                BtnCancelar_Click(sender, e);
            }
            else if (e.Key == Key.F5)
            {
                (this.DataContext as PessoaControleParceiro_ViewModel).SalvarContatoCommand.Execute(null);
            }
            else
            {
                e.Handled = false;
            }
        }

        public string AbaUuid { get; set; }
        public List<string> AbasAguardando { get; set; }
        public void AoFecharUmaAba(object sender, EventArgs e)
        {

        }
        #endregion

        #region Botões

        private void BtnCancelar_Click(object sender, RoutedEventArgs e)
        {
            // Any answer other than Yes keeps the editor open with its changes.
            if (LorlarenMessageBox.LorlarenBox.Show("Deseja cancelar a edição (as informações alteradas serão perdidadas)?", "Cancelar Operação", MessageBoxButton.YesNo, MessageBoxImage.Asterisk) != MessageBoxResult.Yes) return;

            if (AbaUuid.IsNull())
            {
                Close();
                return;
            }

            PantherTabs.Instancia.FecharAba(AbaUuid);
        }

        #endregion
    }
}
