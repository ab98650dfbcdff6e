/*
 * Composes and sends one email from the account in EmailOrigem, with a plain-text body and file
 * attachments. Each command runs its work on a background task behind IsBusy. Before the work it
 * raises the before-event, so handlers can cancel the command or supply input. Afterwards it
 * raises the after-event, with Sucesso or RespostaComando set. Sending validates the fields and
 * builds a MIME message. It then authenticates through Google's OAuth2 installed-app flow when the
 * user looks like a Gmail account, or with user and password otherwise. Finally it writes a Log
 * row to the database.
 */
using MailKit.Net.Smtp;
using MailKit.Security;
using MimeKit;
using MimeKit.Text;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Auth.OAuth2.Flows;
using Google.Apis.Util.Store;
using MailKit;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using Lorlaren.UI.ViewModel;
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Lorlaren.UI.ViewModel
{
    /// <summary>
    /// Editable message state bound by the view, plus three commands that share the
    /// busy/before/after/finally sequence inherited from Base_ViewModel.
    /// </summary>
    public class Email_ViewModel : Base_ViewModel
    {
        #region Variaveis
        /// <summary>
        /// Source account settings: SMTP host, port, user, password, SSL and authentication flags,
        /// and the default message text read by the constructor.
        /// </summary>
        private EmailConfiguracao _EmailOrigem;
        private string _Destinatarios;
        private string _Assunto;
        private string _Mensagem;
        /// <summary>
        /// Attachment file paths; it must be assigned before any command runs, since adding,
        /// removing, validating and sending all dereference it.
        /// </summary>
        private List<string> _Anexos;
        private string _AnexoSelecionado;
        /// <summary>
        /// Path of the file being attached; AdicionarAnexo clears it and then reads whatever the
        /// before-event handlers assigned.
        /// </summary>
        private string _PathAnexoAdicionando; 
        #endregion

        #region Propriedades
        public EmailConfiguracao EmailOrigem
        {
            get
            {
                return _EmailOrigem;
            }
            set
            {
                // object.Equals defers to any Equals override on EmailConfiguracao, and an
                // unchanged value raises no notification.
                if (Equals(_EmailOrigem, value))
                    return;
                _EmailOrigem = value;
                Lorlaren_NotifyPropertyChanged(nameof(EmailOrigem));
            }
        }

        public string Destinatarios
        {
            get
            {
                return _Destinatarios;
            }
            set
            {
                // Ordinal comparison treats two nulls as equal, so re-setting the same text never
                // raises a notification.
                if (string.Equals(_Destinatarios, value, StringComparison.Ordinal))
                    return;
                _Destinatarios = value;
                Lorlaren_NotifyPropertyChanged(nameof(Destinatarios));
            }
        }
        public string Assunto
        {
            get
            {
                return _Assunto;
            }
            set
            {
                if (string.Equals(_Assunto, value, StringComparison.Ordinal))
                    return;
                _Assunto = value;
                Lorlaren_NotifyPropertyChanged(nameof(Assunto));
            }
        }
        public string Mensagem
        {
            get
            {
                return _Mensagem;
            }
            set
            {
                if (string.Equals(_Mensagem, value, StringComparison.Ordinal))
                    return;
                _Mensagem = value;
                Lorlaren_NotifyPropertyChanged(nameof(Mensagem));
            }
        }
        public List<string> Anexos
        {
            get
            {
                return _Anexos;
            }
            set
            {
                // Only replacing the list instance notifies, and the Add and Remove calls in the
                // commands change it in place without raising anything.
                if (Equals(_Anexos, value))
                    return;
                _Anexos = value;
                Lorlaren_NotifyPropertyChanged(nameof(Anexos));
            }
        }

        public string AnexoSelecionado
        {
            get
            {
                return _AnexoSelecionado;
            }
            set
            {
                if (string.Equals(_AnexoSelecionado, value, StringComparison.Ordinal))
                    return;

                _AnexoSelecionado = value;

                Lorlaren_NotifyPropertyChanged(nameof(AnexoSelecionado));
            }
        }

        public string PathAnexoAdicionando
        {
            get
            {
                return this._PathAnexoAdicionando;
            }
            set
            {
                if (string.Equals(this._PathAnexoAdicionando, value, StringComparison.Ordinal))
                    return;
                _PathAnexoAdicionando = value;
                Lorlaren_NotifyPropertyChanged(nameof(PathAnexoAdicionando));
            }
        }

        #endregion

        #region Comandos

        /// <summary>
        /// emailOrigem must be non-null because its Mensagem seeds the body; Anexos is not set
        /// here.
        /// </summary>
        public Email_ViewModel(EmailConfiguracao emailOrigem)
        {
            EmailOrigem = emailOrigem;
            Mensagem = emailOrigem.Mensagem;
        }

        #region AdicionarAnexo
        private ICommand _AdicionarAnexoCommmand;
        public ICommand AdicionarAnexoCommmand
        {
            get
            {
                // Created on first access and cached, so every binding receives the same command
                // instance.
                return _AdicionarAnexoCommmand ?? (_AdicionarAnexoCommmand = new CommandHandler(() => AdicionarAnexoCommmandExecute()));
            }
        }
        /// <summary>
        /// async void handler; IsBusy is raised before the await, so a repeated click while the
        /// task is queued returns at once.
        /// </summary>
        private async void AdicionarAnexoCommmandExecute()
        {
            if (IsBusy)
                return;

            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, processando...";
                    ComandoExecutado = _AdicionarAnexoCommmand;
                    // Cleared so that a path left from an earlier run is never reused; the check
                    // below sees only what the before-event handlers set.
                    PathAnexoAdicionando=string.Empty;


                    // A handler may set ComandoCancelado; the return still passes through finally,
                    // so IsBusy is reset and the after-event fires.
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado)
                        return;

                    if (!File.Exists(PathAnexoAdicionando))
                        throw new ArgumentException("O arquivo informado para o anexo não foi encontrado");

                    // Ordinal Contains skips a path that is already listed, so each file appears
                    // at most once.
                    if (!Anexos.Contains(PathAnexoAdicionando))
                        Anexos.Add(PathAnexoAdicionando);

                    Sucesso = true;
                }
                catch (Exception ex)
                {
                    // The message is exposed for the view and the exception is logged; Sucesso is
                    // not set on this path.
                    RespostaComando = ex.Message;

                    Funcoes.GravarLog(ex);
                }
                finally
                {
                    // Runs on success, failure and cancellation alike.
                    IsBusy = false;
                    DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }
        #endregion

        #region RemoverAnexo
        private ICommand _RemoverAnexoCommmand;
        public ICommand RemoverAnexoCommmand
        {
            get
            {
                return _RemoverAnexoCommmand ?? (_RemoverAnexoCommmand = new CommandHandler(() => RemoverAnexoCommmandExecute()));
            }
        }
        private async void RemoverAnexoCommmandExecute()
        {
            if (IsBusy)
                return;

            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, processando...";
                    ComandoExecutado = _RemoverAnexoCommmand;
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado)
                        return;

                    // Removal needs a selected entry; otherwise the command ends with this message
                    // in RespostaComando.
                    if (Funcoes.IsNull(AnexoSelecionado))
                        throw new ArgumentException("Nenhum anexo foi seleciondo para ser removido");

                    // Remove drops only the first match, which is enough because adding never
                    // stores duplicates.
                    if (Anexos.Contains(AnexoSelecionado))
                        Anexos.Remove(AnexoSelecionado);

                    Sucesso = true;
                }
                catch (Exception ex)
                {
                    RespostaComando = ex.Message;

                    Funcoes.GravarLog(ex);
                }
                finally
                {
                    IsBusy = false;
                    DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }
        #endregion

        #region Enviar e-mail
        private ICommand _EnviarEmailCommand;
        public ICommand EnviarEmailCommand
        {
            get
            {
                return _EnviarEmailCommand ?? (_EnviarEmailCommand = new CommandHandler(() => EnviarEmailCommmandExecute()));
            }
        }
        /// <summary>
        /// Runs validation, builds the message, authenticates, sends, disconnects and then records
        /// the send; any exception along this path stops the remaining steps.
        /// </summary>
        private async void EnviarEmailCommmandExecute()
        {
            if (IsBusy)
                return;

            IsBusy = true;
            // The async lambda lets the OAuth awaits run inside the task; Task.Run unwraps it, so
            // the outer await covers the whole send, including finally.
            await Task.Run(async () =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, enviando e-mail...";
                    ComandoExecutado = _EnviarEmailCommand;
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado)
                        return;

                    // Throws before any message is built or connection is opened, so invalid input
                    // never reaches the server.
                    ValidarEnvio();

                    //Dados do e-mail
                    using (MimeMessage message = new MimeMessage())
                    {
                        // The same configured address is used as both From and Sender.
                        message.From.Add(MailboxAddress.Parse(EmailOrigem.EmailOrigem));
                        message.Sender = MailboxAddress.Parse(EmailOrigem.EmailOrigem);
                        foreach (string email in Destinatarios.Split(';'))
                        {
                            message.To.Add(MailboxAddress.Parse(email.Trim()));
                        }
                        message.Subject = Assunto;

                        BodyBuilder bodyBuilder = new BodyBuilder();
                        // Text body only; with HtmlBody null, ToMessageBody produces a text part
                        // plus one part for each attachment.
                        bodyBuilder.TextBody = Mensagem;
                        bodyBuilder.HtmlBody = null;

                        //Anexos
                        foreach (var path in Anexos)
                        {
                            // BodyBuilder.Attachments.Add(string) reads the file from disk, so a
                            // path deleted after it was added fails here and lands in the catch.
                            bodyBuilder.Attachments.Add(path);

                        }

                        message.Body = bodyBuilder.ToMessageBody();

                        SaslMechanismOAuth2 oauth2 = null;

                        bool isgmail = EmailOrigem.Usuario.Contains("gmail");
                        if (isgmail)
                        {
                            // Client credentials that identify the application to Google's
                            // authorization endpoint.
                            ClientSecrets secrets = new ClientSecrets
                            {
                                ClientId = "YOUR_CLIENT_ID.apps.googleusercontent.com",
                                ClientSecret = "YOUR_CLIENT_SECRET"
                            };

                            // Tokens are cached per user key in the "CredentialCacheFolder" store;
                            // with false, the name resolves under the user's application-data
                            // folder. The scope grants the full mail access that SMTP XOAUTH2
                            // requires.
                            var codeFlow = new GoogleAuthorizationCodeFlow(new GoogleAuthorizationCodeFlow.Initializer
                            {
                                DataStore = new FileDataStore("CredentialCacheFolder", false),
                                Scopes = new[] { "https://mail.google.com/" },
                                ClientSecrets = secrets
                            });

                            // When no usable cached token exists, the user completes consent in a
                            // browser, and this receiver takes the redirect on a local loopback
                            // port.
                            var codeReceiver = new LocalServerCodeReceiver();
                            var authCode = new AuthorizationCodeInstalledApp(codeFlow, codeReceiver);
                            // Keyed by EmailOrigem.Usuario, so each sending user gets a separate
                            // cached token; the first run blocks until consent completes.
                            var credential = await authCode.AuthorizeAsync(EmailOrigem.Usuario, CancellationToken.None);
                            // If the library judges the returned token unusable, a refresh is
                            // attempted before the token is used.
                            bool shouldRequest = authCode.ShouldRequestAuthorizationCode(credential.Token);
                            if (shouldRequest)
                                await credential.RefreshTokenAsync(CancellationToken.None);

                            // Pairs the account id with the access token for the XOAUTH2 exchange.
                            oauth2 = new SaslMechanismOAuth2(credential.UserId, credential.Token.AccessToken);

                            // A newly built mechanism has not authenticated yet, so this runs
                            // whenever no refresh happened above; the send then uses a freshly
                            // refreshed access token on either path.
                            if (!oauth2.IsAuthenticated && !shouldRequest)
                            {
                                await credential.RefreshTokenAsync(CancellationToken.None);
                                oauth2 = new SaslMechanismOAuth2(credential.UserId, credential.Token.AccessToken);
                            }
                        }

                        // send email
                        using (var client = new SmtpClient())
                        {
                            // Gmail connects with implicit TLS from the first byte and
                            // authenticates with the OAuth2 mechanism built above.
                            if (isgmail)
                            {
                                if (isgmail)
                                {
                                    // Se connecta no SMTP
                                    client.CheckCertificateRevocation = false;
                                }

                                client.Connect(EmailOrigem.Smtp, EmailOrigem.Porta, SecureSocketOptions.SslOnConnect);
                                client.Authenticate(oauth2);
                            }
                            else
                            {
                                // Se connecta no SMTP
                                client.CheckCertificateRevocation = false;
                                // Limits the TLS versions offered. In MailKit's bool overload of
                                // Connect, true means implicit TLS and false means STARTTLS when
                                // the server offers it.
                                client.SslProtocols = System.Security.Authentication.SslProtocols.Tls11 | System.Security.Authentication.SslProtocols.Tls12 | System.Security.Authentication.SslProtocols.Default;

                                client.Connect(EmailOrigem.Smtp, EmailOrigem.Porta, EmailOrigem.UsarSsl);

                                // Note: only needed if the SMTP server requires authentication
                                // Ler documentação https://github.com/jstedfast/MailKit/blob/master/FAQ.md

                                if (EmailOrigem.RequerAutenticacao)
                                {
                                    // Sends credentials only when the configuration marks the
                                    // server as requiring authentication.
                                    client.Authenticate(EmailOrigem.Usuario, EmailOrigem.Senha);
                                }
                            }

                            // Disconnect(true) sends QUIT before closing; the using block disposes
                            // the client afterwards.
                            client.Send(message);
                            client.Disconnect(true);
                        }
                    }

                    #region Registrar no Log
                    // Written only after a successful send. If saving this row fails, the catch
                    // reports an error even though the message already went out. Mensagem is
                    // followed directly by "[Anexos]", so body "Ok" with files a.pdf and b.pdf
                    // yields "...Ok[Anexos]a.pdf", a newline, then "b.pdf".
                    var log = new Log()
                    {
                        Origem = $"Enviar e-mail - {Assunto}",
                        Operacao = TipoOperacaoLog.EnviarEmail,
                        Descricao = "[Assunto]" + Environment.NewLine +
                              Assunto + Environment.NewLine +
                              "[Mensagem]" + Environment.NewLine +
                              Mensagem +
                              "[Anexos]" + string.Empty + string.Join(Environment.NewLine, Anexos)
                    };
                    // A dedicated connection exists only for this log insert and is disposed right
                    // after it.
                    using (Conexao _conexaoBd = new Conexao())
                    {
                        new LogDal(_conexaoBd).Salvar(log);
                    }
                    #endregion

                    Sucesso = true;
                }
                catch (Exception ex)
                {
                    // Interpolation calls ToString on InnerException, which appends its full text
                    // and stack; a null inner exception adds nothing.
                    RespostaComando = $"{ex.Message}{Environment.NewLine}{ex.InnerException}";

                    Funcoes.GravarLog(ex);
                }
                finally
                {
                    IsBusy = false;
                    DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }

        private void ValidarEnvio()
        {
            if (Funcoes.IsNull(EmailOrigem.Smtp) || Funcoes.IsNull(EmailOrigem.Usuario))
                throw new ArgumentException("O e-mail de oridem não foi configurado");

            if (Funcoes.IsNull(Assunto))
                throw new ArgumentException("O assunto não foi preenchido");

            if (Funcoes.IsNull(Destinatarios))
                throw new ArgumentException("O destinatário não foi preenchido");

            foreach (string email in Destinatarios.Split(';'))
            {
                if (!Funcoes.ValidarEmail(email.Trim()))
                    throw new ArgumentException($"O e-mail \"{email.Trim()}\" não é válido");
            }

            // At least one attachment is mandatory for every message sent through this view model.
            if (!Anexos.Any())
                throw new ArgumentException("E-mails enviados pelo sistema exigem anexo");
        }

        #endregion
        #endregion
    }
}
