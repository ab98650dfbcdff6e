/*
 * Tests the notices panel as the main window drives it. Notices are written through NotificacaoDal
 * and read back with Pendencias, which lists what is pending for the session's user and company.
 * Registrar marks each read, blocked, released or ignored notice inside a transaction opened by
 * the caller. The release test overrides the static CEP service URL, and the panel test logs in as
 * a new user. Both put that shared state back in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Lorlaren.Business;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using MimeKit;
using Xunit;
using static Lorlaren.UI.ViewModel.Tests.ViewModelFixture;

namespace Lorlaren.UI.ViewModel.Tests
{
    /// <summary>
    /// The notices panel of the main window (MainWindow_content): its list, mark/unmark/read,
    /// block and ignore, and the e-mail it opens. The release through the notification centre is
    /// in GerencialTests.CentralDeNotificacoes.
    /// </summary>
    [Collection("ViewModel")]
    public class NotificacaoTests
    {
        /// <summary>
        /// Shared by every test in the "ViewModel" collection: the test company, its city, and a
        /// session already logged in there.
        /// </summary>
        readonly ViewModelFixture _f;
        public NotificacaoTests(ViewModelFixture f) { _f = f; }

        /// <summary>BtnNotificacao_Click: what the logged-in user has pending in the logged-in company.</summary>
        static List<Notificacao> Pendencias()
        {
            // Depends on Sessao.Current, so it lists whatever the most recent Login made current.
            using (var cx = new Conexao())
                return new NotificacaoDal(cx).ListarPendencias(Sessao.Current.Acesso.Empresa, Sessao.Current.Acesso.Usuario, CargaBusca.Grade);
        }

        /// <summary>The history entry and status change the main window writes for one notice.</summary>
        static void Registrar(Notificacao notificacao, NotificacaoHistoricoTipo tipo, string motivo, Conexao cx)
        {
            // Uses the caller's connection, so the history row and the status change commit or
            // roll back together in the caller's transaction.
            new NotificacaoHistoricoDal(cx).Salvar(new NotificacaoHistorico { Notificacao = notificacao, Tipo = tipo, Usuario = Sessao.Current.Acesso.Usuario, Observacao = motivo });
            // Ignorar leaves the notice open.
            if (tipo != NotificacaoHistoricoTipo.Ignorado)
            {
                // A concluded notice no longer appears in Pendencias, as PainelDeAvisos checks
                // after reading one.
                notificacao.Status = StatusNotificacao.Concluida;
                new NotificacaoDal(cx).Salvar(notificacao);
            }
        }

        /// <summary>
        /// Titles and descriptions are unique, so a notice can be found by its Id or Titulo among
        /// rows left by other tests.
        /// </summary>
        Notificacao Nova(NotificacaoTipo tipo, int? permissao = null)
        {
            var n = new Notificacao { Empresa = _f.Empresa, Usuario = Sessao.Current.Acesso.Usuario, Tipo = tipo, Permissao = permissao, Origem = "Teste", Titulo = Unico("Aviso"), Descricao = Unico("Estoque abaixo do mínimo") };
            using (var cx = new Conexao()) new NotificacaoDal(cx).Salvar(n);
            return n;
        }

        /// <summary>
        /// A save held for release (the CEP service doesn't answer) goes on once the release is
        /// recorded: a new person's register, then the delivery address of a sale.
        /// </summary>
        [Fact]
        public void LiberacaoConcedidaDeixaSalvar()
        {
            // Stands in for the release window: it records Liberado for every notice in the
            // event's LorlarenAcessoEventArgs, in one transaction, so the held save can go on.
            EventHandler<EventArgs> liberar = (s, e) =>
            {
                using (var cx = new Conexao())
                {
                    cx.StartTransaction();
                    foreach (var n in ((LorlarenAcessoEventArgs)e).Notificacoes) Registrar(n, NotificacaoHistoricoTipo.Liberado, "Liberado", cx);
                    cx.Commit();
                }
            };
            // The URL is a static shared with other tests, so the original value is kept and put
            // back in finally.
            var url = Lorlaren.ConsultaPublica.BuscarCepService.UrlServico;
            // Points the lookup at a local address that does not answer, so saving with a CEP
            // needs a release.
            Lorlaren.ConsultaPublica.BuscarCepService.UrlServico = "http://127.0.0.1:9/{0}";
            try
            {
                var vm = new Pessoa_ViewModel();
                vm.AoSolicitarPermissaoComando += liberar;
                // Inicializar creates the PessoaSelecionada that the next lines fill in.
                Comando.Ok(vm, vm.InicializarCommand);
                var p = vm.PessoaSelecionada;
                p.RazaoSocial = p.NomeFantasia = Unico("Pessoa"); p.IsCliente = true; p.TipoPessoa = TipoPessoa.Fisica; p.Cnpj = "52998224725"; p.Email = "cliente@exemplo.com.br";
                p.Telefones = new List<Telefone> { new Telefone { Nome = "Celular", Numero = "11999990000" } };
                p.Indicacao = new Indicacao { Nome = Unico("Indicacao") };
                // The referral is saved first, so the person refers to a stored record.
                using (var cx = new Conexao()) new IndicacaoDal(cx).Salvar(p.Indicacao);
                p.Enderecos = new List<PessoaEndereco> { new PessoaEndereco { Tipo = TipoEndereco.Padrao, Endereco = new Endereco { Logradouro = "Rua B", Numero = "2", Bairro = "Centro", Cep = "01001000", Cidade = _f.Cidade } } };
                // Ok only passes if the save succeeded, which here depends on the liberar handler
                // having recorded the release.
                Comando.Ok(vm, vm.SalvarCommand);

                var cliente = _f.NovoCliente();
                // The site has a validated address, which gives the sale a delivery address to
                // change.
                var obra = new Obra { Nome = Unico("Obra"), Pessoa = cliente, IdEmpresa = _f.Empresa.Id, IsEnderecoValidado = true, Endereco = new Endereco { Logradouro = "Rua da Obra", Numero = "10", Bairro = "Centro", Cep = "01001000", Cidade = _f.Cidade } };
                using (var cx = new Conexao()) new ObraDal(cx).Salvar(obra);
                var endereco = new VendaEndereco_ViewModel();
                endereco.AoSolicitarPermissaoComando += liberar;
                Comando.Ok(endereco, endereco.InicializarCommand, VendaTests.Vender(_f, cliente, _f.NovoProduto(estoque: 1), 1));
                endereco.VendaSelecionada.Obra = obra;
                // Only waited on, not asserted. Success is checked on ConcluirCommand.
                Comando.Executar(endereco, endereco.AlterarEnderecoCommand);
                // A CEP different from the site's, so the reloaded value shows the change was
                // saved.
                endereco.VendaEndereco.Endereco.Cep = "01002000";
                Comando.Ok(endereco, endereco.ConcluirCommand);
                // Reloaded from the database by the VendaEndereco's Id, so the assert sees the
                // stored row, not the object in memory.
                using (var cx = new Conexao())
                    Assert.Equal("01002000", new PessoaEnderecoDal(cx).Carregar(endereco.VendaEndereco.Id, CargaBusca.Simples).Endereco.Cep);
            }
            finally
            {
                // Runs even when an assert above fails, so later tests get the real service.
                Lorlaren.ConsultaPublica.BuscarCepService.UrlServico = url;
            }
        }

        [Fact]
        public void PainelDeAvisos()
        {
            var aviso1 = Nova(NotificacaoTipo.Notificacao);
            var aviso2 = Nova(NotificacaoTipo.Notificacao);
            // A release request carries a permission number. The plain notices have none.
            var liberacao = Nova(NotificacaoTipo.Liberacao, 1010);
            var ids = new[] { aviso1.Id, aviso2.Id, liberacao.Id };
            // Other tests' notices may be pending too, so the list is narrowed to these three.
            var lista = Pendencias().Where(n => ids.Contains(n.Id)).ToList();
            Assert.Equal(3, lista.Count);

            // Marcar checks the notices only; Desmarcar clears all; the user then ticks one and reads.
            lista.Where(x => x.Tipo == NotificacaoTipo.Notificacao).ToList().ForEach(x => x.IsLendoProxy = true);
            // Marcar only ticks notices of type Notificacao, so the release request stays
            // unticked.
            Assert.False(lista.Single(n => n.Id == liberacao.Id).IsLendoProxy);
            lista.ForEach(x => x.IsLendoProxy = false);
            lista.Single(n => n.Id == aviso1.Id).IsLendoProxy = true;
            liberacao = lista.Single(n => n.Id == liberacao.Id);
            // Rebinds liberacao to the list's instance, so later calls work on the object that was
            // ticked.
            liberacao.IsLendoProxy = true;
            using (var cx = new Conexao())
            {
                cx.StartTransaction();
                // Reads only ticked plain notices, so the ticked release request stays pending.
                foreach (var n in lista.Where(x => x.IsLendoProxy && x.Tipo == NotificacaoTipo.Notificacao))
                    Registrar(n, NotificacaoHistoricoTipo.Lido, "Lido (multiplos)", cx);
                cx.Commit();
            }
            // The expected order is creation order, so the OrderBy matches when Ids grow with each
            // save.
            Assert.Equal(new[] { aviso2.Id, liberacao.Id }, Pendencias().Select(n => n.Id).Where(ids.Contains).OrderBy(i => i));

            // Bloquear closes the release request.
            using (var cx = new Conexao()) { cx.StartTransaction(); Registrar(liberacao, NotificacaoHistoricoTipo.Bloqueado, "Bloqueado", cx); cx.Commit(); }
            // The title is unique, so one match means this request is concluded with a Bloqueado
            // history entry.
            var central = new Notificacao_ViewModel { FiltroTitulo = liberacao.Titulo, FiltroStatus = StatusNotificacao.Concluida, FiltroHistoricoTipo = NotificacaoHistoricoTipo.Bloqueado };
            Comando.Ok(central, central.PesquisarCommand);
            Assert.Equal(liberacao.Id, Assert.Single(central.Notificacoes).Id);

            // Ignorar takes the notice off this user's list only: it stays open for the others.
            aviso2 = Pendencias().Single(n => n.Id == aviso2.Id);
            // Ignorado writes history without concluding the notice.
            using (var cx = new Conexao()) { cx.StartTransaction(); Registrar(aviso2, NotificacaoHistoricoTipo.Ignorado, "Ignorado", cx); cx.Commit(); }
            Assert.DoesNotContain(Pendencias(), n => ids.Contains(n.Id));
            var outro = ConfiguracaoTests.NovoUsuario(_f.Empresa, "outro1");
            // Another user of the same company still finds aviso2 pending, so ignoring applies per
            // user.
            using (var cx = new Conexao())
                Assert.Equal(aviso2.Id, Assert.Single(new NotificacaoDal(cx).ListarPendencias(_f.Empresa, outro, CargaBusca.Simples), n => ids.Contains(n.Id)).Id);

            // Enviar Email: the notice's type as subject and its text as message; the user types the
            // recipient and adds the attachment the system's e-mails require.
            var anexo = Path.Combine(Directory.CreateTempSubdirectory("lorlaren-aviso").FullName, "estoque.csv");
            File.WriteAllText(anexo, "produto;estoque");
            try
            {
                using (var servidor = EmailTests.ServidorDaEmpresa(_f.Empresa))
                {
                    // Starts as the window does, with no recipient. The subject falls back to an
                    // empty string when the enum has no description.
                    var email = new Email_ViewModel(EmailTests.ContaDeEnvio())
                    {
                        Destinatarios = string.Empty, Assunto = Lorlaren.Tools.Funcoes.GetEnumDescription(aviso2.Tipo) ?? "", Mensagem = aviso2.Descricao, Anexos = new List<string>(),
                    };
                    // Email_Window picks the file in the before-event.
                    email.AntesExecutarComando += (s, e) => { if (email.ComandoExecutado == email.AdicionarAnexoCommmand) email.PathAnexoAdicionando = anexo; };
                    email.Destinatarios = "estoque@exemplo.com.br";
                    Comando.Ok(email, email.AdicionarAnexoCommmand);
                    Comando.Ok(email, email.EnviarEmailCommand);

                    // The captured raw message is parsed as MIME, so subject, body and attachment
                    // can be checked.
                    var mensagem = MimeMessage.Load(new MemoryStream(Encoding.UTF8.GetBytes(Assert.Single(servidor.Recebidas).Dados)));
                    Assert.Equal("Notificação", mensagem.Subject);
                    Assert.Contains(aviso2.Descricao, mensagem.TextBody);
                    Assert.Equal("estoque.csv", Assert.Single(mensagem.Attachments).ContentDisposition.FileName);
                }
            }
            finally
            {
                // Logs back into the test company, whatever happened above, so later tests start
                // from the fixture's session.
                Assert.True(ViewModelFixture.Login(_f.Empresa).Sucesso);
                // Removes the whole temporary subdirectory along with the attachment.
                Directory.Delete(Path.GetDirectoryName(anexo), true);
            }
        }
    }
}
