/*
 * Handles the desktop application's startup and shutdown from the main window. The constructor
 * fixes the pt-BR culture, sets an empty view model as data context, and exposes PantherTabs
 * through a static member. On load, it reads configuracao.json, loads the configuration and
 * compares the app version with the database version. It swaps in pending NEW updater files on a
 * background task. It then requires at least one active Empresa and a successful login before the
 * window stays open. Closing asks for confirmation and ends the process.
 */
using MahApps.Metro.Controls;
using Newtonsoft.Json;
using Lorlaren.Business;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using Lorlaren.UI.Desktop.Shared;
using Lorlaren.UI.ViewModel;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using LorlarenMessageBox;

namespace Lorlaren.UI.Desktop
{

    public partial class MainWindow : MetroWindow
    {

        public MainWindow()
        {
            InitializeComponent();

            this.DataContext = new MainContext();

            // Sets pt-BR on this thread and, below, as the default for threads created later, so
            // background work such as the update task uses the same culture.
            Thread.CurrentThread.CurrentUICulture = new CultureInfo("pt-Br");
            Thread.CurrentThread.CurrentCulture = new CultureInfo("pt-Br");           
            
            System.Globalization.CultureInfo.DefaultThreadCurrentCulture = new System.Globalization.CultureInfo("pt-Br");
            System.Globalization.CultureInfo.DefaultThreadCurrentUICulture = new System.Globalization.CultureInfo("pt-Br");

            // The application ends when this window closes, not when the last open window closes.
            Application.Current.ShutdownMode = ShutdownMode.OnMainWindowClose;

            PantherTabs.Instancia = PantherTabs;

        }

        private void MetroWindow_Loaded(object sender, RoutedEventArgs e)
        {

            try
            {
                // Any failure from here to the version checks falls to the catch below. That
                // includes a missing file, bad JSON or a load error. The catch logs the error,
                // shows its message and terminates the process.
                ConfiguracaoLocal.Current = JsonConvert.DeserializeObject<ConfiguracaoLocal>(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "configuracao.json"), Encoding.UTF8));

                Core.Dal.ConexaoConfiguracao.Current = ConfiguracaoLocal.Current.ConexaoConfiguracao;

                ConfiguracaoBll.Carregar(Configuracao.Current);

                // With VersaoApp 5 and VersaoSistema 4, startup stops through the catch. With 4
                // and 5, the branch below launches the updater. Equal values continue.
                if (Configuracao.Current.VersaoApp > Configuracao.Current.VersaoSistema)
                {
                    throw new ArgumentException("A sua versão é superior à versão do banco de dados, contate o suporte");
                }

                var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Lorlaren.Atualizador.exe");
                var selecthtml = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Select.Html.dep");

                // This task is not awaited. It replaces Lorlaren.Atualizador.exe, its .config and
                // Select.Html.dep with their NEW copies. It deletes the old files first because
                // File.Move throws if the target exists.
                Task.Run(async () =>
                {
                    var pathNew = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Lorlaren.AtualizadorNEW.exe");
                    var selecthtmlNew = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Select.Html.depNEW");

                    if (File.Exists(pathNew))
                    {
                        if (File.Exists(path))
                        {
                            File.Delete(path);
                        }

                        if (File.Exists(path + ".config"))
                        {
                            File.Delete(path + ".config");
                        }

                        await Task.Delay(1000);

                        File.Move(pathNew, path);
                        File.Move(pathNew + ".config", path + ".config");


                        Funcoes.GravarLog("Atualizou Lorlaren.Atualizador");
                    }

                    if (File.Exists(selecthtmlNew))
                    {
                        if (File.Exists(selecthtml))
                        {
                            File.Delete(selecthtml);
                        }
                        await Task.Delay(1000);

                        File.Move(selecthtmlNew, selecthtml);

                        Funcoes.GravarLog("Atualizou Select.Html.dep");
                    }
                });

                if (Configuracao.Current.VersaoApp < Configuracao.Current.VersaoSistema)
                {
                    LorlarenBox.Show("A sua versão é inferior à versão do banco de dados. Atualize o sistema para continuar", "Sistema desatualizado", MessageBoxButton.OK, MessageBoxImage.Error);

                    // Waits a second, starts the updater at path and ends this process without
                    // running the rest of startup.
                    Thread.Sleep(1000);

                    Process.Start(path);
                    Environment.Exit(0);
                }

            }
            catch (Exception ex)
            {
                Funcoes.GravarLog(ex);

                LorlarenBox.Show(ex.Message, "Carregar informações", MessageBoxButton.OK, MessageBoxImage.Warning);

                Environment.Exit(0);
            }

            FuncoesDesktop.AplicarVisual();

            List<Empresa> lista;

            using (Core.Dal.Conexao c = new Core.Dal.Conexao())
            {
                lista = new EmpresaDal(c).Listar(AtivoInativo.Ativo, CargaBusca.Completa);
            }

            if (!lista.Any())
            {
                new Window.EmpresaCadastro_Window().ShowDialog();
            }

            // Queried again because the registration dialog may have added a company. If the list
            // is still empty, the process exits.
            using (Core.Dal.Conexao c = new Core.Dal.Conexao())
            {
                lista = new EmpresaDal(c).Listar(AtivoInativo.Ativo, CargaBusca.Completa);
            }

            if (!lista.Any())
            {
                Environment.Exit(0);
            }

            Login_Window janelaLogin = new Login_Window();
            janelaLogin.ShowDialog();

            // The login dialog is modal, and the Sessao state it leaves decides whether the main
            // window stays open.
            if (!Sessao.Current.IsLogado)
            {
                Environment.Exit(0);
            }
        }

        class MainContext : Base_ViewModel
        {
            public MainContext()
            {


            }

        }

        private void _AbrirPendencia()
        {
        }

        private void MetroWindow_Closing(object sender, CancelEventArgs e)
        {
            // Answering No cancels the close. Any other answer ends the whole process immediately.
            e.Cancel = LorlarenBox.Show("Deseja realmente sair do sistema?", "Efetuar Logoff", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No;

            if (!e.Cancel)
            {
                Environment.Exit(0);
            }
        }
    }
}
