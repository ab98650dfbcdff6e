/*
 * A modal dialog that edits one ObraTelefone received through Tag and hands the result back
 * through Tag. On initialization it wraps the phone in an ObraTelefone_ViewModel, formats the
 * number for display and hooks the view model's before and after events. Before ConfirmarCommand
 * it reduces the number to digits; after a successful confirm it copies the view model's Tag into
 * the window's Tag and closes.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using MahApps.Metro.Controls;
using Lorlaren.Core.Model;
using Lorlaren.UI.Desktop.Shared;
using LorlarenMessageBox;
using Lorlaren.Tools;
using BoletoNetCore.Util;

using System.Windows.Controls;
using Lorlaren.UI.ViewModel;

namespace Lorlaren.UI.Desktop.Window
{
    /// <summary>
    /// Lógica interna para ObraTelefone_Window.xaml
    /// </summary>
    public partial class ObraTelefone_Window : MetroWindow, IPantherWindow
    {
        public ObraTelefone_Window()
        {
            InitializeComponent();
        }

        public void OnInitialized(object sender, System.Windows.RoutedEventArgs e)
        {
            ObraTelefone telefone = new ObraTelefone();
            // Tag must be set before initialization, as ObraCadastro_Window does before
            // ShowDialog; with any other value a new ObraTelefone is edited.
            if (this.Tag is ObraTelefone) { telefone = (ObraTelefone)this.Tag; }
            DataContext = new ObraTelefone_ViewModel(telefone);
            (DataContext as ObraTelefone_ViewModel).TelefoneSelecionado.Numero = Funcoes.FormatoTelefone((DataContext as ObraTelefone_ViewModel).TelefoneSelecionado.Numero.OnlyNumber());
            (DataContext as ObraTelefone_ViewModel).AntesExecutarComando += AntesExecutarComando;
            (DataContext as ObraTelefone_ViewModel).DepoisExecutarComando += DepoisExecutarComando;
        }

        /// <summary>
        /// No shortcut keys are handled in this dialog.
        /// </summary>
        public void PantherPreviewKeyDown(object sender, KeyEventArgs e)
        {
        }

        #region Aba
        public string AbaUuid { get; set; }
        public List<string> AbasAguardando { get; set; }
        /// <summary>
        /// No tab-closing handling is needed for this dialog.
        /// </summary>
        public void AoFecharUmaAba(object sender, System.EventArgs e)
        {
        }
        #endregion

        /// <summary>
        /// For a confirm, the displayed formatted number is reduced to digits on the UI thread
        /// before the command proceeds, so the stored value carries no formatting.
        /// </summary>
        private void AntesExecutarComando(object sender, System.EventArgs e)
        {
            ObraTelefone_ViewModel contexto = (ObraTelefone_ViewModel)sender;

            if (contexto.ComandoExecutado == contexto.ConfirmarCommand)
            {
                System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background,
                    new Action(() =>
                    {
                        contexto.TelefoneSelecionado.Numero = contexto.TelefoneSelecionado.Numero.OnlyNumber();
                    }));
            }
        }

        private void DepoisExecutarComando(object sender, System.EventArgs e)
        {
            ObraTelefone_ViewModel contexto = (ObraTelefone_ViewModel)sender;
            
            // A cancelled command returns silently; a failure shows RespostaComando, refocuses
            // TxtNome and keeps the dialog open.
            if (contexto.ComandoCancelado) { return; }

            if (!contexto.Sucesso)
            {
                LorlarenMessageBox.LorlarenBox.Show(contexto.RespostaComando, "Ação não executada");
                FuncoesDesktop.SetarFoco(TxtNome);
                return;
            }

            if(contexto.ComandoExecutado == contexto.ConfirmarCommand)
            {
                System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background,
                    new Action(() =>
                    {
                        // The window's Tag is replaced with the view model's Tag, which
                        // ObraCadastro_Window reads after ShowDialog returns.
                        this.Tag = contexto.Tag;
                        Close();
                    }));
            }
        }        
    }
}
