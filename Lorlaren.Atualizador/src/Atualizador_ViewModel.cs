/*
 * Runs a single update of the installed application. It reads the local configuration and requires
 * the application version to be lower than the system version loaded through ConfiguracaoBll. It
 * then backs up a fixed list of files and folders, downloads a zip named after the system version,
 * deletes the entries marked for removal and extracts the zip over the application folder.
 * AtualizarCommandExecute calls Inicializar, BackupArquivos, DownloadArquivos and
 * SubstituirArquivos in that order on a worker task, and the first exception stops the chain. Each
 * step reports through a Texto string and a nullable flag: null before it runs, false while
 * running or after a failure, and true when done.
 */
using Newtonsoft.Json;
using Lorlaren.Business;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using Lorlaren.UI.ViewModel;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Lorlaren.Atualizador {
    public sealed class Atualizador_ViewModel : Base_ViewModel {

        #region Constantes

        private const string AplicacaoPrincipal = "Lorlaren.UI.Desktop";
        private const string AplicacaoAtualizador = "Lorlaren.Atualizador";
        private const string SelectHml = "Select.Html.dep";
        /// <summary>
        /// Read from the LORLAREN_ATUALIZACAO_URL environment variable on every access, falling
        /// back to a fixed default when the variable is unset.
        /// </summary>
        private static string Site => Environment.GetEnvironmentVariable("LORLAREN_ATUALIZACAO_URL") ?? "https://atualizacoes.example";

        #endregion

        #region Propriedades privadas

        /// <summary>
        /// The system version is padded to four digits, so VersaoSistema 57 gives "0057.zip"; a
        /// version above 9999 keeps all of its digits.
        /// </summary>
        private string ArquivoDownload { get { return string.Format("{0:D4}.zip", VersaoSistema); } }
        /// <summary>
        /// Depends on Configuracao.Current, so it is only meaningful after Inicializar has called
        /// ConfiguracaoBll.Carregar.
        /// </summary>
        private string Url { get { return Site + "/lorlaren/" + Configuracao.Current.CurrentBranch + "/binarios/"; } }

        #endregion

        #region Propriedades públicas

        private string _PathBackup;
        public string PathBackup { get { return _PathBackup; } private set { _PathBackup = value; } }

        private string _PathDownload;
        /// <summary>
        /// Inicializar first sets this to the Download folder and then to the zip file inside it;
        /// DownloadArquivos writes that file and SubstituirArquivos extracts it.
        /// </summary>
        public string PathDownload { get { return _PathDownload; } private set { _PathDownload = value; } }

        private string _PathAtualizacao;
        /// <summary>
        /// A timestamped folder created for each run that holds both Backup and Download.
        /// </summary>
        public string PathAtualizacao { get { return _PathAtualizacao; } private set { _PathAtualizacao = value; } }

        private bool _IsConcluido;
        /// <summary>
        /// Set to true only after all four steps finish without throwing.
        /// </summary>
        public bool IsConcluido { get { return _IsConcluido; } private set { _IsConcluido = value; } }

        private string _TextoBackup;
        public string TextoBackup { get { return _TextoBackup; } private set { _TextoBackup = value; } }
        private bool? _BackupRealizado;
        public bool? BackupRealizado { get { return _BackupRealizado; } private set { _BackupRealizado = value; } }

        private bool? _DownloadRealizado;
        public bool? DownloadRealizado { get { return _DownloadRealizado; } private set { _DownloadRealizado = value; } }
        private string _TextoDownload;
        public string TextoDownload { get { return _TextoDownload; } private set { _TextoDownload = value; } }

        private string _TextoAtualizacao;
        public string TextoAtualizacao { get { return _TextoAtualizacao; } private set { _TextoAtualizacao = value; } }
        private bool? _AtualizacaoRealizada;
        public bool? AtualizacaoRealizada { get { return _AtualizacaoRealizada; } private set { _AtualizacaoRealizada = value; } }
        /// <summary>
        /// The target version, taken from the loaded configuration; it also names the downloaded
        /// zip.
        /// </summary>
        private int _VersaoSistema;
        public int VersaoSistema { get { return _VersaoSistema; } private set { _VersaoSistema = value; } }

        /// <summary>
        /// The installed version; Inicializar rejects the run unless it is strictly lower than
        /// VersaoSistema.
        /// </summary>
        private int _VersaoApp;
        public int VersaoApp { get { return _VersaoApp; } private set { _VersaoApp = value; } }

        private List<Arquivo> _Arquivos;
        public List<Arquivo> Arquivos { get { return _Arquivos; } private set { _Arquivos = value; } }

        #endregion

        #region Propriedades - Comandos

        private ICommand _AtualizarCommand;

        public ICommand AtualizarCommand {
            get {
                // Created on first access and cached, so the instance stored in ComandoExecutado
                // is the same one the view binds to.
                return _AtualizarCommand ?? (_AtualizarCommand = new CommandHandler(
                     () => AtualizarCommandExecute()
                 ));
            }
        }

        #endregion

        #region Construtor

        /// <summary>
        /// Every entry is backed up when it exists, but only entries with IsExcluir are deleted
        /// before extraction. configuracao.json, the updater's own exe and config, and
        /// Select.Html.dep are never deleted here, although extraction overwrites them if the zip
        /// contains them.
        /// </summary>
        public Atualizador_ViewModel() {
            this.Arquivos = new List<Atualizador_ViewModel.Arquivo>();

            // Folder entries are zipped into the backup and deleted as a whole tree before
            // extraction.
            this.Arquivos.Add(new Atualizador_ViewModel.Arquivo {
                Nome = "Schemas",
                IsPasta = true,
                IsExcluir = true
            });
            this.Arquivos.Add(new Atualizador_ViewModel.Arquivo {
                Nome = "Lib",
                IsPasta = true,
                IsExcluir = true
            });
            this.Arquivos.Add(new Atualizador_ViewModel.Arquivo {
                Nome = "configuracao.json",
                IsPasta = false
            });

            this.Arquivos.Add(new Atualizador_ViewModel.Arquivo {
                Nome = AplicacaoAtualizador + ".exe",
                IsPasta = false
            });
            this.Arquivos.Add(new Atualizador_ViewModel.Arquivo {
                Nome = AplicacaoAtualizador + ".exe.config",
                IsPasta = false
            });

            // The "NEW" variants are deleted if present and are not kept.
            this.Arquivos.Add(new Atualizador_ViewModel.Arquivo {
                Nome = AplicacaoAtualizador + "NEW" + ".exe",
                IsPasta = false,
                IsExcluir = true
            });
            this.Arquivos.Add(new Atualizador_ViewModel.Arquivo {
                Nome = AplicacaoAtualizador + "NEW" + ".exe.config",
                IsPasta = false,
                IsExcluir = true
            });

            this.Arquivos.Add(new Atualizador_ViewModel.Arquivo {
                Nome = SelectHml,
                IsPasta = false
            });

            this.Arquivos.Add(new Atualizador_ViewModel.Arquivo {
                Nome = SelectHml + "NEW",
                IsPasta = false,
                IsExcluir = true
            });

            this.Arquivos.Add(new Atualizador_ViewModel.Arquivo {
                Nome = AplicacaoPrincipal + ".exe",
                IsPasta = false,
                IsExcluir = true
            });
            this.Arquivos.Add(new Atualizador_ViewModel.Arquivo {
                Nome = AplicacaoPrincipal + ".exe.config",
                IsPasta = false,
                IsExcluir = true
            });
        }

        #endregion

        #region Métodos

        private async void AtualizarCommandExecute() {
            // Ignores the command while an earlier run is still flagged busy.
            if (this.IsBusy) return;

            // Everything runs on a thread-pool thread, so the text and flag properties and both
            // events are raised from that thread. Exceptions are caught inside, so the awaited
            // task does not fault.
            await Task.Run(() => {
                try {
                    this.IsBusy = true;
                    this.ComandoExecutado = this._AtualizarCommand;
                    this.TextoAguardar = "Aguarde, atualizando...";
                    // Handlers of this event can set ComandoCancelado, which is checked
                    // immediately afterwards.
                    AntesExecutarComandoRaise(this, new EventArgs());

                    // Returning here still runs the finally block, so IsBusy is cleared and the
                    // after-command event fires with ComandoCancelado set.
                    if (this.ComandoCancelado) return;

                    // The order is required: Inicializar sets the paths and versions, and the
                    // download must exist before SubstituirArquivos extracts it.
                    Inicializar();
                    BackupArquivos();
                    DownloadArquivos();
                    SubstituirArquivos();

                    this.RespostaComando = "Processo finalizado";
                    this.Sucesso = true;
                    this.IsConcluido = true;
                } catch (Exception ex) {
                    // The exception from any step ends up here; its message is what MainWindow
                    // shows when Sucesso is not true.
                    this.RespostaComando = ex.Message;
                    Funcoes.GravarLog(ex);
                } finally {
                    this.IsBusy = false;
                    DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }

        private void Inicializar() {
            // Reads configuracao.json as UTF-8 from the application folder. A missing file or
            // invalid JSON throws and aborts the run before any backup is made.
            ConfiguracaoLocal.Current = JsonConvert.DeserializeObject<ConfiguracaoLocal>(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "configuracao.json"), System.Text.Encoding.UTF8));

            ConexaoConfiguracao.Current = ConfiguracaoLocal.Current.ConexaoConfiguracao;
            ConfiguracaoBll.Carregar(Configuracao.Current);

            this.VersaoSistema = Configuracao.Current.VersaoSistema;
            this.VersaoApp = Configuracao.Current.VersaoApp;

            // Only an older application continues. For example, VersaoApp 56 with VersaoSistema 57
            // proceeds, while 57/57 or 58/57 throws with a message for the user.
            if (this.VersaoApp > this.VersaoSistema)
                throw new ArgumentException("A sua versão é superior à versão dp banco de dados, contate o suporte");

            if (this.VersaoApp == this.VersaoSistema)
                throw new ArgumentException("A sua versão já está compatível com o banco de dados");

            // Resets the progress state so a second run in the same window starts clean.
            this.IsConcluido = false;

            this.BackupRealizado = null;
            this.DownloadRealizado = null;
            this.AtualizacaoRealizada = null;

            this.TextoBackup = string.Empty;
            this.TextoDownload = string.Empty;
            this.TextoAtualizacao = string.Empty;

            // The folder name follows a yyyy-MM-dd_HHmmss pattern, so each run gets its own folder
            // unless two runs start within the same second.
            this.PathAtualizacao = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Atualizacao", string.Format("{0:yyyy-MM-dd_HHmmss}", DateTime.Now));
            this.PathBackup = Path.Combine(this.PathAtualizacao, "Backup");
            this.PathDownload = Path.Combine(this.PathAtualizacao, "Download");


            // CreateDirectory also creates the missing parents, including PathAtualizacao itself.
            if (!Directory.Exists(this._PathBackup)) Directory.CreateDirectory(this._PathBackup);
            if (!Directory.Exists(this._PathDownload)) Directory.CreateDirectory(this._PathDownload);

            // From this point PathDownload is the path of the file itself, for example
            // ...\Download\0057.zip.
            this.PathDownload = Path.Combine(this.PathDownload, this.ArquivoDownload);
        }

        private void BackupArquivos() {
            try {
                this.BackupRealizado = false;
                this.TextoBackup = "Fazendo backup dos arquivos...";

                this.PathBackup = Path.Combine(this._PathAtualizacao, "Backup");

                foreach (var a in this.Arquivos) {
                    string origem;
                    string destino;

                    this.TextoBackup = "Copiando \"" + a.Nome + "\"...";

                    origem = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, a.Nome);
                    if (a.IsPasta) {
                        // Missing entries are skipped without writing any log line.
                        if (!Directory.Exists(origem)) continue;
                        destino = Path.Combine(this._PathBackup, a.Nome + ".zip");

                        // With includeBaseDirectory false, the zip holds the folder's contents
                        // rather than the folder itself. This call throws if the destination zip
                        // already exists.
                        ZipFile.CreateFromDirectory(origem, destino, CompressionLevel.Fastest, false);
                    } else {
                        if (!File.Exists(origem)) continue;
                        destino = Path.Combine(this._PathBackup, a.Nome);

                        // Overwrite is false, so an existing backup file throws; the fresh
                        // timestamped folder normally prevents that.
                        File.Copy(origem, destino, false);
                    }
                    Funcoes.GravarLog("Backup de \"" + origem + "\" para \"" + destino + "\"");

                }

                this.TextoBackup = "Backup concluido";
                this.BackupRealizado = true;

            } catch (Exception ex) {
                // Leaves the error text visible with BackupRealizado still false, then rethrows so
                // the later steps do not run.
                this.TextoBackup = ex.Message;
                throw;
            }
        }

        private void DownloadArquivos() {
            try {
                this.DownloadRealizado = false;
                this.TextoDownload = "Iniciando processo de download";

                // Sets TLS 1.2 for the whole process through ServicePointManager, not only for
                // this client.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                var url = this.Url + "/" + ArquivoDownload;

                using (WebClient client = new WebClient()) {
                    client.DownloadProgressChanged += DownloadProgressChanged;
                    // Wait blocks the worker thread until the file is fully written, and a failure
                    // surfaces wrapped in an AggregateException.
                    client.DownloadFileTaskAsync(new Uri(url), this._PathDownload).Wait();
                }

                this.TextoDownload = "Download concluído";
                this.DownloadRealizado = true;
            } catch (Exception ex) {
                this.TextoDownload = ex.Message;
                throw;
            }
        }

        private void SubstituirArquivos() {
            // There is no catch here, so after a failure the flag stays false and TextoAtualizacao
            // keeps the last progress text.
            this.AtualizacaoRealizada = false;

            this.TextoAtualizacao = "Matando aplicação (se aberta)";
            // The main application is stopped first so its exe and config are not held by a
            // running process when they are deleted.
            Funcoes.MatarAplicacao(AplicacaoPrincipal);

            this.TextoAtualizacao = "Removendo arquivos antigos...";

            // Removed before extraction, so any of these entries that the new zip lacks stays
            // absent.
            foreach (var a in this.Arquivos.Where(a => a.IsExcluir)) {
                string caminho;

                //excluindo
                caminho = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, a.Nome);
                if (a.IsPasta) {
                    if (!Directory.Exists(caminho)) continue;

                    Funcoes.ExcluirDiretorio(caminho);
                } else {
                    if (!File.Exists(caminho)) continue;

                    File.Delete(caminho);
                }
                // Pauses one second after each deletion; with all seven marked entries present,
                // that adds seven seconds.
                Thread.Sleep(1000);
                Funcoes.GravarLog("Excluído \"" + caminho + "\"");
            }

            this.TextoAtualizacao = "Extraindo novos arquivos...";
            // The overwrite overload replaces existing files, including the kept entries, whenever
            // the zip contains them.
            ZipFile.ExtractToDirectory(this._PathDownload, AppDomain.CurrentDomain.BaseDirectory, true);

            this.TextoAtualizacao = "Substituição concluída";
            this.AtualizacaoRealizada = true;
        }

        private void DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e) {
            // Bytes are divided by 1048576, so 5242880 of 20971520 bytes shows 5.0/20.0MB (25%) in
            // the current culture's number format.
            this.TextoDownload = string.Format("{0:N1}/{1:N1}MB ({2}%)", (decimal)e.BytesReceived / 1048576M, (decimal)e.TotalBytesToReceive / 1048576M, e.ProgressPercentage);
        }

        #endregion

        #region Classes

        /// <summary>
        /// A name relative to the application folder. IsPasta selects folder handling (zip backup,
        /// recursive delete), and IsExcluir marks the entry for deletion before extraction.
        /// </summary>
        public sealed class Arquivo {

            #region Propriedades 

            public string Nome {
                get;
                set;
            }

            public bool IsPasta {
                get;
                set;
            }

            public bool IsExcluir {
                get;
                set;
            }

            #endregion

            #region Construtor

            public Arquivo() {
                this.Nome = string.Empty;
                this.IsPasta = false;
                this.IsExcluir = false;
            }

            #endregion
        }

        #endregion

    }
}
