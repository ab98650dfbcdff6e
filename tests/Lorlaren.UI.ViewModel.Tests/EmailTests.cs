/*
 * Sends a report by e-mail through Email_ViewModel to an SMTP server run by the test, then checks
 * what that server received and the log entry. ServidorDaEmpresa stores the server's host, port
 * and account on the company through the company register. It then logs in again so the session
 * carries them. ContaDeEnvio picks the account the screen will use. The finally block restores the
 * fixture's login and deletes the temp folder even if the test fails.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Lorlaren.Business;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using MimeKit;
using SmtpServer;
using Xunit;
using static Lorlaren.UI.ViewModel.Tests.ViewModelFixture;

namespace Lorlaren.UI.ViewModel.Tests
{
    [Collection("ViewModel")]
    public class EmailTests
    {
        readonly ViewModelFixture _f;
        public EmailTests(ViewModelFixture f) { _f = f; }

        /// <summary>Email_Window sends through the user's account, or the company's when the user has none.</summary>
        internal static EmailConfiguracao ContaDeEnvio()
        {
            var conta = Sessao.Current.Acesso.Usuario.EmailConfiguracao;
            return conta.Smtp.IsNull() ? Sessao.Current.Acesso.Empresa.EmailConfiguracao : conta;
        }

        /// <summary>
        /// The company's SMTP account, saved through the company register, points at the stand-in
        /// server; after a new login Email_Window sends with it.
        /// </summary>
        internal static ServidorSmtp ServidorDaEmpresa(Empresa empresa)
        {
            // The account given to the server here matches the one the company is given below, so
            // the server accepts it.
            var servidor = new ServidorSmtp("loja@empresa.test", "s3nha");
            using (var cx = new Conexao())
                empresa = new EmpresaDal(cx).Carregar(empresa.Id);
            empresa.EmailConfiguracao.Smtp = servidor.Host;
            empresa.EmailConfiguracao.Porta = servidor.Porta;
            empresa.EmailConfiguracao.Usuario = "loja@empresa.test";
            empresa.EmailConfiguracao.Senha = "s3nha";
            empresa.EmailConfiguracao.EmailOrigem = "loja@empresa.test";
            empresa.EmailConfiguracao.Mensagem = "Atenciosamente, a loja";
            var cadastro = new Empresa_ViewModel { EmpresaSelecionada = empresa };
            Comando.Ok(cadastro, cadastro.SalvarCommand);
            using (var cx = new Conexao())
                empresa = new EmpresaDal(cx).Carregar(empresa.Id);
            Assert.True(ViewModelFixture.Login(empresa).Sucesso);
            return servidor;
        }

        /// <summary>
        /// A report sent by e-mail: the window opens with the subject and the exported file, the
        /// user types the recipients and sends; the message reaches the server and a log entry is
        /// stored. No recipient and a wrong account password are refused.
        /// </summary>
        [Fact]
        public void EnviarEmailComAnexo()
        {
            var anexo = Path.Combine(Directory.CreateTempSubdirectory("lorlaren-email").FullName, "Relatorio_Notificacoes.pdf");
            File.WriteAllText(anexo, "%PDF-1.4 relatório");
            try
            {
                // Leaving this using block disposes the server before the finally block runs.
                using (var servidor = ServidorDaEmpresa(_f.Empresa))
                {
                    // Recipients and message start as null; only the subject and the attachment
                    // are preset.
                    var vm = new Email_ViewModel(ContaDeEnvio()) { Destinatarios = null, Assunto = Unico("Central de Notificação"), Mensagem = null, Anexos = new List<string> { anexo } };
                    Comando.Falha(vm, vm.EnviarEmailCommand, "O destinatário não foi preenchido");

                    // Two recipients typed with a semicolon and a space reach the server as two
                    // separate addresses, in order.
                    vm.Destinatarios = "cliente@exemplo.com.br; gerente@exemplo.com.br";
                    Comando.Ok(vm, vm.EnviarEmailCommand);

                    var recebida = Assert.Single(servidor.Recebidas);
                    Assert.Equal("loja@empresa.test", recebida.Usuario);
                    Assert.Equal(new[] { "cliente@exemplo.com.br", "gerente@exemplo.com.br" }, recebida.Destinatarios);
                    // The raw message data is parsed with MimeKit to read its subject and the
                    // attachment's file name.
                    var mensagem = MimeMessage.Load(new MemoryStream(Encoding.UTF8.GetBytes(recebida.Dados)));
                    Assert.Equal(vm.Assunto, mensagem.Subject);
                    Assert.Equal("Relatorio_Notificacoes.pdf", Assert.Single(mensagem.Attachments).ContentDisposition.FileName);
                    // The log origin includes the subject, so the latest entry for that origin
                    // names the attached file.
                    using (var cx = new Conexao())
                        Assert.Contains("Relatorio_Notificacoes.pdf", new LogDal(cx).Ultimo(origem: $"Enviar e-mail - {vm.Assunto}", operacao: TipoOperacaoLog.EnviarEmail, carga: CargaBusca.Simples).Descricao);

                    var conta = ContaDeEnvio();
                    // This is a copy of the same account with a different password; the server
                    // refuses it, so the received count stays at 1.
                    var senhaErrada = new Email_ViewModel(new EmailConfiguracao { Smtp = conta.Smtp, Porta = conta.Porta, Usuario = conta.Usuario, EmailOrigem = conta.EmailOrigem, Senha = "errada" })
                    { Assunto = vm.Assunto, Destinatarios = "cliente@exemplo.com.br", Anexos = new List<string> { anexo } };
                    Comando.Falha(senhaErrada, senhaErrada.EnviarEmailCommand, "Authentication credentials invalid");
                    Assert.Single(servidor.Recebidas);
                }
            }
            finally
            {
                Assert.True(ViewModelFixture.Login(_f.Empresa).Sucesso);
                Directory.Delete(Path.GetDirectoryName(anexo), true);
            }
        }
    }
}
