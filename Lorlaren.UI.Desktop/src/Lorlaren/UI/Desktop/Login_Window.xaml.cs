/*
 * Drives the login screen through a Login_ViewModel. OnInitialized subscribes to the model's
 * before- and after-command events, then prefills the company and user name from the saved local
 * configuration. Before LoginCommand runs, the window checks that a company was chosen, loads that
 * company in full, and copies in the password. After a successful login, it saves the last company
 * and user to configuracao.json. It then prepares the temp folder, optionally starts a background
 * backup, and hands a new main window to PantherTabs before closing itself. A failed login leaves
 * the window open and shows the model's response text.
 */
using MahApps.Metro.Controls;
using Newtonsoft.Json;
using Lorlaren.Business;
using Lorlaren.Core;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.UI.Desktop.Shared;
using Lorlaren.UI.ViewModel;
using LorlarenMessageBox;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace Lorlaren.UI.Desktop
{
    /// <summary>
    /// Interação lógica para Login_Window.xaml
    /// </summary>
    public partial class Login_Window : MetroWindow, IPantherWindow
    {
        public Login_Window()
        {
            InitializeComponent();
        }

        public string AbaUuid { get; set; }
        public List<string> AbasAguardando { get; set; }

        public void OnInitialized(object sender, RoutedEventArgs e)
        {
            var contexto = new Login_ViewModel();
            contexto.AntesExecutarComando += AntesExecutarComando;
            contexto.DepoisExecutarComando += DepoisExecutarComando;
            DataContext = contexto;
            // When no login has been saved, company Id 1 is preselected and the user name starts
            // empty.
            contexto.EmpresaSelecionada = new Empresa() { Id = ConfiguracaoLocal.Current.ConfiguracaoLogin?.Empresa ?? 1 };
            contexto.UsuarioSelecionado.Nome = ConfiguracaoLocal.Current.ConfiguracaoLogin?.Usuario ?? string.Empty;

            FuncoesDesktop.SetarFoco(CmbEmpresa);
        }


        public void PantherPreviewKeyDown(object sender, KeyEventArgs e)
        {

        }

        public void AoFecharUmaAba(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Reacts only to LoginCommand. The company holds just an Id up to this point, so it is
        /// checked here and then replaced by the full record.
        /// </summary>
        private void AntesExecutarComando(object sender, EventArgs e)
        {
            var contexto = (Login_ViewModel)sender;
            if (contexto.ComandoExecutado == contexto.LoginCommand)
            {
                if (contexto.EmpresaSelecionada == null || contexto.EmpresaSelecionada.Id == 0)
                {
                    // An Id of 0 counts as no selection, the same as null.
                    throw new ArgumentException("A empresa não foi selecionada");
                }

                using (var conexao = new Conexao())
                {
                    // The connection is disposed once the company is loaded.
                    contexto.EmpresaSelecionada = new EmpresaDal(conexao).Carregar(contexto.EmpresaSelecionada.Id, CargaBusca.Completa);
                }

                // The PasswordBox belongs to the UI thread. Dispatcher.Invoke is synchronous, so
                // SenhaInformada is set before the command goes on.
                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                {
                    contexto.SenhaInformada = TxtSenha.Password;
                }));


            }
        }

        private void DepoisExecutarComando(object sender, EventArgs e)
        {
            var contexto = (Login_ViewModel)sender;
            if (contexto.ComandoExecutado == contexto.LoginCommand)
            {
                // On failure the handler returns early, so nothing is saved and the login window
                // stays open.
                if (!contexto.Sucesso)
                {
                    LorlarenBox.Show(contexto.RespostaComando, "Falha ao efetuar login", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }

                contexto.UsuarioSelecionado = Sessao.Current.Acesso.Usuario;
                // Saves the whole ConfiguracaoLocal with the new company Id and user name. These
                // are the same ConfiguracaoLogin values OnInitialized uses to prefill the form
                // next time.
                ConfiguracaoLocal.Current.ConfiguracaoLogin = new ConfiguracaoLogin() { Empresa = contexto.EmpresaSelecionada.Id, Usuario = contexto.UsuarioSelecionado.Nome };
                File.WriteAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "configuracao.json"), JsonConvert.SerializeObject(ConfiguracaoLocal.Current), Encoding.UTF8);

                if (!Directory.Exists(Sessao.Current.Temp))
                {
                    Directory.CreateDirectory(Sessao.Current.Temp);
                }
                if (ConfiguracaoLocal.Current.ConexaoConfiguracao.AutoBackup)
                {
                    // The backup runs on a thread-pool task and is not awaited, so the main window
                    // opens without waiting for it.
                    Task.Run(() =>
                    {
                        Sessao.AutoBackup();
                    });
                }

                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                {
                    var mainWindow = new MainWindow_Content();
                    mainWindow.WindowStyle = WindowStyle.None;
                    mainWindow.WindowState = WindowState.Maximized;

                    // The login view model is passed as the sender to the main window's
                    // initialization.
                    mainWindow.OnInitialized(sender, new RoutedEventArgs());
                    if (Sessao.Current.Acesso.Empresa.LogotipoSistema != null)
                    {
                        mainWindow.ImageLogotipo.Source = FuncoesDesktop.GetBitmap(Sessao.Current.Acesso.Empresa.LogotipoSistema);
                    }

                    PantherTabs.Instancia.SetMenuContent(mainWindow);
                }));

                // This check runs after the main window has been built. If the session is not
                // logged in, the process ends with exit code 0.
                if (!Sessao.Current.IsLogado)
                {
                    Environment.Exit(0);
                }

                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                {
                    // The login window closes only after the main window has been handed to
                    // PantherTabs.
                    this.Close();
                }));


            }
        }

        private void BtnSair_Click(object sender, RoutedEventArgs e)
        {
            // Ends the whole process instead of just closing this window.
            Environment.Exit(0);
        }
    }
}
