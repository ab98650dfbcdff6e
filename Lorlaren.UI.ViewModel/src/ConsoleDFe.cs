/*
 * Launches an executable found in the application's base folder and collects every line it writes
 * to stdout or stderr into one shared buffer that Respostas exposes. The constructor must run
 * while a session is current, because it reads Sessao.Current.Acesso.Id. Execute passes the method
 * name, access id, DFe id and complement as command-line arguments and blocks until the process
 * exits. Each received line also sets EstadoAtual, which raises EstadoAtualChanged, and is written
 * to the log.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using Lorlaren.Business;
using Lorlaren.Core;
using Lorlaren.Core.Model;
using Lorlaren.Tools;

namespace Lorlaren.UI.ViewModel
{
    /// <summary>
    /// Runs Lorlaren.DFe.Console.exe from the application folder and gathers every line it writes to
    /// stdout or stderr. Execute blocks until the process exits.
    /// </summary>
    public sealed class ConsoleDFe : IEstadoAtual
    {
        #region Campos privados  

        private readonly string PathExecutavel;
        private string _EstadoAtual;

        #endregion

        #region Propriedades

        public string EstadoAtual
        {
            get { return _EstadoAtual; }
            set {
                _EstadoAtual = value;
                EstadoAtualChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        // Define o evento. Necessidade da inteface IEstadoAtual
        public event EventHandler<EventArgs> EstadoAtualChanged;
        public string Metodo { get; set; }
        public long Acesso_Id { get; set; }
        public long Dfe_Id { get; set; }
        public string Complemento { get; set; }
        private StringBuilder _Respostas { get; set; }
        public string Respostas
        {
            get { return _Respostas.ToString(); }
        }
        #endregion Propriedades

        #region Construtores

        public ConsoleDFe(string metodo, Dfe dfe = null, string complemento = null)
        {
            PathExecutavel = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Lorlaren.DFe.Console.exe");
            Metodo = metodo ?? string.Empty;
            Acesso_Id = Sessao.Current.Acesso.Id;
            // Without a Dfe the id is sent as 0.
            Dfe_Id = dfe?.Id ?? 0;
            Complemento = complemento ?? string.Empty;
            _Respostas = new StringBuilder();
        }
        #endregion


        /// <summary>
        /// Handles both streams, and its calls can come from different pool threads, so appends to
        /// the shared buffer are locked. When a stream closes, Data arrives as null, so EstadoAtual
        /// ends as null and an empty line is appended.
        /// </summary>
        private void OutputHandler(object sendingProcess, DataReceivedEventArgs outLine)
        {
            EstadoAtual = outLine.Data;
            lock (_Respostas) _Respostas.AppendLine(outLine.Data);
            Funcoes.GravarLog("[ConsoleDFe]"+Environment.NewLine+ outLine.Data);
        }

        /// <summary>
        /// Escapes a value for a double-quoted Windows argument. Backslashes before a quote are
        /// doubled plus one, and trailing backslashes are doubled so the closing quote added by the
        /// caller stays a quote. For example, a\"b becomes a\\\"b and C:\dir\ becomes C:\dir\\.
        /// Null or empty input is returned unchanged.
        /// </summary>
        private static string EscaparArgumento(string valor)
        {
            if (string.IsNullOrEmpty(valor)) return valor;
            StringBuilder sb = new StringBuilder();
            int barras = 0;
            foreach (char c in valor)
            {
                if (c == '\\') { barras++; continue; }
                if (c == '"') sb.Append('\\', barras * 2 + 1);
                else sb.Append('\\', barras);
                barras = 0;
                sb.Append(c);
            }
            sb.Append('\\', barras * 2);
            return sb.ToString();
        }

        public void Execute()
        {
            try
            {
                Funcoes.GravarLog(string.Format("[ConsoleDFe] \"{0}\" {1} {2} \"{3}\"", Metodo, Acesso_Id, Dfe_Id, Complemento));
                ProcessStartInfo startinfo = new ProcessStartInfo();
                startinfo.FileName = PathExecutavel;   //executable path goes here
                // The numeric ids are left unquoted, while the two text values are quoted after
                // escaping.
                startinfo.Arguments = string.Format("\"{0}\" {1} {2} \"{3}\"", EscaparArgumento(Metodo), Acesso_Id, Dfe_Id, EscaparArgumento(Complemento));                 //arguments for the exe
                startinfo.CreateNoWindow = true;
                startinfo.UseShellExecute = false;
                startinfo.WindowStyle = ProcessWindowStyle.Hidden;
                startinfo.RedirectStandardOutput = true;
                startinfo.RedirectStandardError = true;

                using (Process process = new Process())
                {
                    process.StartInfo = startinfo;
                    process.OutputDataReceived += new DataReceivedEventHandler(OutputHandler);
                    process.ErrorDataReceived += new DataReceivedEventHandler(OutputHandler);

                    process.Start();
                    // Asynchronous reading can only begin after Start, and output is read as it
                    // arrives.
                    process.BeginOutputReadLine();
                    process.BeginErrorReadLine();
                    // The parameterless wait also waits for the redirected streams to reach their
                    // end.
                    process.WaitForExit();
                }
            }
            catch (Exception ex)
            {
                Funcoes.GravarLog(ex);
                // The exception is logged, then rethrown with its original stack.
                throw;
            }
        }



    }
}
