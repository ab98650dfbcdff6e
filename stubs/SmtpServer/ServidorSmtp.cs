// Stand-in for an SMTP server (replaces the mail server of the company's or user's e-mail account,
// EmailConfiguracao.Smtp/Porta, that Email_ViewModel sends through with MailKit). A TCP listener on
// 127.0.0.1 and a free port speaking plain SMTP without TLS: EHLO/HELO (advertising AUTH PLAIN and
// LOGIN), AUTH, MAIL FROM, RCPT TO, DATA, RSET, NOOP and QUIT. When it was given a user and password it
// checks the credentials sent and refuses mail from a session that hasn't authenticated. Each message
// accepted is kept (envelope and raw data) for the caller to read.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace SmtpServer
{
    public sealed class ServidorSmtp : IDisposable
    {
        /// <summary>A message accepted by the server: the envelope and the data as sent, without the dot-stuffing.</summary>
        public sealed class Mensagem
        {
            public string Usuario { get; set; }
            public string Remetente { get; set; }
            public List<string> Destinatarios { get; } = new List<string>();
            public string Dados { get; set; }
        }

        private readonly TcpListener _listener;
        private readonly string _usuario;
        private readonly string _senha;
        private readonly List<Mensagem> _recebidas = new List<Mensagem>();

        public string Host => "127.0.0.1";
        public int Porta { get; }

        /// <summary>Messages accepted so far, in order of arrival.</summary>
        public List<Mensagem> Recebidas { get { lock (_recebidas) return new List<Mensagem>(_recebidas); } }

        /// <summary>
        /// Starts listening. With a user given, only that user and password authenticate and mail
        /// needs an authenticated session; with none, mail is taken without AUTH.
        /// </summary>
        public ServidorSmtp(string usuario = null, string senha = null)
        {
            _usuario = usuario;
            _senha = senha;
            _listener = new TcpListener(IPAddress.Loopback, 0);
            _listener.Start();
            Porta = ((IPEndPoint)_listener.LocalEndpoint).Port;
            _ = Task.Run(Aceitar);
        }

        private async Task Aceitar()
        {
            while (true)
            {
                TcpClient cliente;
                try
                {
                    cliente = await _listener.AcceptTcpClientAsync();
                }
                catch (Exception)
                {
                    return;
                }
                _ = Task.Run(() => Atender(cliente));
            }
        }

        private void Atender(TcpClient cliente)
        {
            using (cliente)
            using (var stream = cliente.GetStream())
            using (var leitor = new StreamReader(stream, new UTF8Encoding(false)))
            using (var escritor = new StreamWriter(stream, new UTF8Encoding(false)) { NewLine = "\r\n", AutoFlush = true })
            {
                try
                {
                    Sessao(leitor, escritor);
                }
                catch (IOException)
                {
                    // The client dropped the connection.
                }
            }
        }

        private void Sessao(StreamReader leitor, StreamWriter escritor)
        {
            bool saudado = false;
            string autenticado = null;
            Mensagem atual = null;

            escritor.WriteLine($"220 {Host} ESMTP pronto");
            string linha;
            while ((linha = leitor.ReadLine()) != null)
            {
                int espaco = linha.IndexOf(' ');
                string verbo = (espaco < 0 ? linha : linha.Substring(0, espaco)).ToUpperInvariant();
                string argumento = espaco < 0 ? string.Empty : linha.Substring(espaco + 1).Trim();

                switch (verbo)
                {
                    case "EHLO":
                        if (argumento.Length == 0) { escritor.WriteLine("501 5.5.4 EHLO requires a domain"); break; }
                        saudado = true;
                        atual = null;
                        escritor.WriteLine($"250-{Host} Hello {argumento}");
                        escritor.WriteLine("250-AUTH PLAIN LOGIN");
                        escritor.WriteLine("250 ENHANCEDSTATUSCODES");
                        break;
                    case "HELO":
                        if (argumento.Length == 0) { escritor.WriteLine("501 5.5.4 HELO requires a domain"); break; }
                        saudado = true;
                        atual = null;
                        escritor.WriteLine($"250 {Host}");
                        break;
                    case "AUTH":
                        // AUTH is accepted even while a transaction begun by MAIL is open, whereas
                        // RFC 4954 has a server refuse AUTH during a mail transaction with 503.
                        if (!saudado) { escritor.WriteLine("503 5.5.1 Send EHLO first"); break; }
                        if (autenticado != null) { escritor.WriteLine("503 5.5.1 Already authenticated"); break; }
                        string usuario = Autenticar(argumento, leitor, escritor);
                        if (usuario != null)
                        {
                            autenticado = usuario;
                            escritor.WriteLine("235 2.7.0 Authentication successful");
                        }
                        break;
                    case "MAIL":
                        if (!saudado) { escritor.WriteLine("503 5.5.1 Send EHLO first"); break; }
                        if (_usuario != null && autenticado == null) { escritor.WriteLine("530 5.7.0 Authentication required"); break; }
                        if (atual != null) { escritor.WriteLine("503 5.5.1 Sender already given"); break; }
                        string remetente = Endereco(argumento, "FROM:");
                        if (remetente == null) { escritor.WriteLine("501 5.5.4 Syntax: MAIL FROM:<address>"); break; }
                        atual = new Mensagem { Usuario = autenticado, Remetente = remetente };
                        escritor.WriteLine("250 2.1.0 Ok");
                        break;
                    case "RCPT":
                        if (atual == null) { escritor.WriteLine("503 5.5.1 Need MAIL command"); break; }
                        string destinatario = Endereco(argumento, "TO:");
                        if (string.IsNullOrEmpty(destinatario)) { escritor.WriteLine("501 5.5.4 Syntax: RCPT TO:<address>"); break; }
                        atual.Destinatarios.Add(destinatario);
                        escritor.WriteLine("250 2.1.5 Ok");
                        break;
                    case "DATA":
                        if (atual == null || atual.Destinatarios.Count == 0) { escritor.WriteLine("503 5.5.1 Need RCPT command"); break; }
                        escritor.WriteLine("354 End data with <CR><LF>.<CR><LF>");
                        var dados = new StringBuilder();
                        // ReadLine also ends a line at a lone CR or LF. So here a lone dot line
                        // ends the data even without CRLF, and every line end is stored as CRLF;
                        // SMTP itself ends lines only with CRLF.
                        while ((linha = leitor.ReadLine()) != null && linha != ".")
                            dados.Append(linha.StartsWith(".") ? linha.Substring(1) : linha).Append("\r\n");
                        if (linha == null) return;
                        atual.Dados = dados.ToString();
                        lock (_recebidas) _recebidas.Add(atual);
                        atual = null;
                        escritor.WriteLine("250 2.0.0 Ok: queued");
                        break;
                    case "RSET":
                        atual = null;
                        escritor.WriteLine("250 2.0.0 Ok");
                        break;
                    case "NOOP":
                        escritor.WriteLine("250 2.0.0 Ok");
                        break;
                    case "QUIT":
                        escritor.WriteLine("221 2.0.0 Bye");
                        return;
                    default:
                        escritor.WriteLine("502 5.5.2 Command not recognized");
                        break;
                }
            }
        }

        /// <summary>
        /// Runs the AUTH exchange (PLAIN or LOGIN, with or without an initial response) and
        /// returns the user when the credentials match, else writes the refusal and returns null.
        /// </summary>
        private string Autenticar(string argumento, StreamReader leitor, StreamWriter escritor)
        {
            string[] partes = argumento.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            string mecanismo = partes.Length > 0 ? partes[0].ToUpperInvariant() : string.Empty;
            string inicial = partes.Length > 1 ? partes[1] : null;
            string usuario, senha;
            try
            {
                if (mecanismo == "PLAIN")
                {
                    string resposta = inicial ?? Desafio(string.Empty, leitor, escritor);
                    if (resposta == null) return null;
                    // authzid \0 authcid \0 passwd
                    string[] campos = Decodificar(resposta).Split('\0');
                    if (campos.Length != 3) { escritor.WriteLine("501 5.5.2 Malformed PLAIN response"); return null; }
                    usuario = campos[1];
                    senha = campos[2];
                }
                else if (mecanismo == "LOGIN")
                {
                    string resposta = inicial ?? Desafio(Codificar("Username:"), leitor, escritor);
                    if (resposta == null) return null;
                    usuario = Decodificar(resposta);
                    resposta = Desafio(Codificar("Password:"), leitor, escritor);
                    if (resposta == null) return null;
                    senha = Decodificar(resposta);
                }
                else
                {
                    escritor.WriteLine("504 5.5.4 Unrecognized authentication type");
                    return null;
                }
            }
            catch (FormatException)
            {
                escritor.WriteLine("501 5.5.2 Cannot decode response");
                return null;
            }

            // With no user configured, any user name and password pass, and that name is recorded
            // as Usuario of the messages sent later in the session; a real mail server checks them
            // against its accounts.
            if (_usuario == null || (usuario == _usuario && senha == _senha))
                return usuario;
            escritor.WriteLine("535 5.7.8 Authentication credentials invalid");
            return null;
        }

        /// <summary>Sends a 334 challenge and reads the answer; "*" cancels the exchange.</summary>
        private static string Desafio(string desafio, StreamReader leitor, StreamWriter escritor)
        {
            escritor.WriteLine(desafio.Length == 0 ? "334 " : "334 " + desafio);
            string resposta = leitor.ReadLine();
            if (resposta == null) throw new IOException("Connection closed during AUTH");
            if (resposta.Trim() == "*")
            {
                escritor.WriteLine("501 5.7.0 Authentication cancelled");
                return null;
            }
            return resposta.Trim();
        }

        /// <summary>The address between angle brackets after the keyword ("FROM:<a@b> SIZE=10" gives "a@b").</summary>
        private static string Endereco(string argumento, string chave)
        {
            if (!argumento.StartsWith(chave, StringComparison.OrdinalIgnoreCase)) return null;
            string resto = argumento.Substring(chave.Length).Trim();
            int abre = resto.IndexOf('<'), fecha = resto.IndexOf('>');
            if (abre != 0 || fecha < abre) return null;
            return resto.Substring(1, fecha - 1);
        }

        private static string Codificar(string texto) => Convert.ToBase64String(Encoding.UTF8.GetBytes(texto));

        private static string Decodificar(string base64) => Encoding.UTF8.GetString(Convert.FromBase64String(base64));

        public void Dispose()
        {
            _listener.Stop();
        }
    }
}
