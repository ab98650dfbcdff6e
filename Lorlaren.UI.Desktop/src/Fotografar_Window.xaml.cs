/*
 * Shows a live webcam preview and returns a single frame as the window's Tag. The constructor
 * starts capture on the first device found and launches a background loop that copies the current
 * frame into MinhaFoto through the dispatcher about every 600 ms. StopCamera is the shared
 * shutdown path: it clears _Atualizar so queued frame updates do nothing, stops capture, and sets
 * webControl to null, which ends the loop. The photo button, the exit button and the window's
 * Closed event all call it.
 */
namespace Lorlaren.UI.Desktop.Window
{
    using System;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows;
    using LorlarenMessageBox;
    using Lorlaren.Tools;
    using Lorlaren.UI.Desktop.Shared;
    using WebEye.Controls.Wpf;

    public partial class Fotografar_Window : MahApps.Metro.Controls.MetroWindow
    {
        #region + Variaveis +

        private WebCameraControl webControl;

        #endregion

        #region + Construtores +

        public Fotografar_Window()
        {
            this.InitializeComponent();

            webControl = new WebCameraControl();
            var WebCam = webControl.GetVideoCaptureDevices().ToList();

            // With no capture device the constructor throws, so the window is never created and
            // the caller has to handle the exception.
            if (!WebCam.Any())
            {
                throw new Exception("Ops, não existe nenhuma WebCam instalada =(");
            }

            // Varias WebCam.
            if (WebCam.Count() > 1)
            {
                var WebCamName = new string[WebCam.Count()];

                for (int i = 0; i < WebCam.Count(); ++i)
                {
                    WebCamName[i] = WebCam[i].Name;
                }
            }

            try
            {
                // The first device in the list is used. If starting it fails, the error is logged
                // and shown and the camera is stopped, leaving the window open without a preview.
                var Camera = WebCam[0];
                webControl.StartCapture(Camera);
                _Atualizar = true;
                this.MostrarFoto();
            }
            catch (Exception ex)
            {
                Funcoes.GravarLog(ex);
                LorlarenBox.Show(ex.Message, "Falha ao inicializar webcam", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                this.StopCamera();
            }
        }

        private void MostrarFoto()
        {
            var TaskFotografar = Task.Run(async () =>
            {
                do
                {
                    Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(delegate ()
                    {
                        // The flag is checked on the UI thread, so an update that was already
                        // queued when StopCamera ran does nothing.
                        if (!_Atualizar) { return; }
                        try { MinhaFoto.Source = FuncoesDesktop.Bitmap2BitmapSource(webControl.GetCurrentImage()); }
                        catch { }
                    }));

                    await Task.Delay(600);
                } while (webControl != null);
            });
        }

        private void StopCamera()
        {
            try
            {
                _Atualizar = false;
                if (webControl != null)
                {
                    webControl.StopCapture();
                    // Setting webControl to null ends the preview loop. It also makes later calls
                    // skip StopCapture, such as the call from MetroWindow_Closed after a button
                    // has already closed the window.
                    webControl = null;
                }
            }
            catch (Exception ex)
            {
                Funcoes.GravarLog(ex);
            }
        }

        #endregion

        #region + Propriedades +
        private bool _Atualizar { get; set; }
        #endregion

        #region + Eventos +

        private void BtnFotografar_Click(object sender, RoutedEventArgs e)
        {
            this.StopCamera();
            // Capture stops before MinhaFoto.Source is read, so Tag holds the last frame that was
            // displayed, converted back to a bitmap.
            Tag = FuncoesDesktop.BitmapSource2Bitmap((System.Windows.Media.Imaging.BitmapSource)MinhaFoto.Source);
            this.Close();
        }

        private void MetroWindow_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.F2)
            {
                BtnFotografar_Click(sender, e);
            }
            else if (e.Key == System.Windows.Input.Key.Escape)
            {
                BtnSair_Click(sender, e);
            }
        }

        private void BtnSair_Click(object sender, RoutedEventArgs e)
        {
            // Fechar acesso a câmera
            this.StopCamera();

            Tag = null;
            this.Close();
        }

        private void MetroWindow_Closed(object sender, EventArgs e)
        {
            // Fechar acesso a câmera
            this.StopCamera();
        }

        #endregion
    }
}
