/*
 * A modal window that shows the details of a fatura passed in through Tag. On initialization it
 * creates a Fatura_ViewModel for the fatura's Tipo, subscribes its own after-command handler and
 * lets the embedded Detalhes control subscribe. It then runs InicializarCommand with the fatura,
 * and a successful initialization triggers CarregarDetalhesCommand.
 */
using Lorlaren.Core.Model;
using Lorlaren.UI.Desktop.Shared;
using Lorlaren.UI.ViewModel;
using System;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace Lorlaren.UI.Desktop.Window
{
    /// <summary>
    /// Lógica interna para FaturaDetalhes_Window.xaml
    /// </summary>
    public partial class FaturaDetalhes_Window : MahApps.Metro.Controls.MetroWindow
    {
        public FaturaDetalhes_Window()
        {
            InitializeComponent();            
        }

        private void OnInitialized(object sender, RoutedEventArgs e)
        {
            Fatura fatura = (Fatura)this.Tag;
            Fatura_ViewModel contexto = new Fatura_ViewModel(fatura.Tipo);
            contexto.DepoisExecutarComando += this.DepoisExecutarComando;
            this.DataContext = contexto;
            // Must run after DataContext is assigned, because the control casts DataContext to
            // subscribe. This window subscribed first, so its handler runs before the control's.
            this.Detalhes.OnInitialized(sender, e);
            contexto.InicializarCommand.Execute(fatura);
        }

        private void DepoisExecutarComando(object sender, EventArgs e)
        {
            var contexto = (Fatura_ViewModel)sender;

            if (contexto.ComandoCancelado == true)
            {
                return;
            }

            // A failed command of any kind is reported here with RespostaComando.
            if (contexto.Sucesso == false)
            {
                LorlarenMessageBox.LorlarenBox.Show(contexto.RespostaComando, "Processo não executado", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Details load only after initialization succeeds, because a failure returns above.
            if (contexto.ComandoExecutado == contexto.InicializarCommand)
            {
                contexto.CarregarDetalhesCommand.Execute(null);
            }
        }
    }
}
