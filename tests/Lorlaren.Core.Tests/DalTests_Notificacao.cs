/*
 * Checks notifications and their history. A new pending notification shows among the user's
 * pending items, and once a Lido history row exists it no longer does. Each notification gets a
 * Unico title, so listings filtered by title expect exactly one row.
 */
using System;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Xunit;

namespace Lorlaren.Core.Tests
{
    [Collection("Database")]
    public sealed class DalTests_Notificacao
    {
        readonly DatabaseFixture _db;
        public DalTests_Notificacao(DatabaseFixture db) { _db = db; }

        /// <summary>
        /// Saves a pending Liberacao notification for the scenario company and user, with Origem
        /// "Venda", Id1 11 and Id2 22; the filtered Listar call below repeats these values.
        /// </summary>
        Notificacao Nova(Conexao cx, CenarioEz b)
        {
            var n = new Notificacao
            {
                DataHora = DateTimeOffset.Now, Empresa = b.Empresa, Usuario = b.Usuario, Tipo = NotificacaoTipo.Liberacao,
                Status = StatusNotificacao.Pendente, Origem = "Venda", Id1 = 11, Id2 = 22, Titulo = CenarioEz.Unico("Titulo"), Descricao = "Liberar desconto",
            };
            new NotificacaoDal(cx).Salvar(n);
            return n;
        }

        [Fact]
        public void NotificacaoDal_SalvaCarregaListaExclui()
        {
            var b = CenarioEz.Obter(_db);
            using var cx = _db.Abrir();
            var dal = new NotificacaoDal(cx);
            var n = Nova(cx, b);

            var lida = dal.Carregar(n.Id);
            Assert.Equal(n.Titulo, lida.Titulo);
            // Permissao is never set, so it is expected to load as null.
            Assert.Null(lida.Permissao);
            Assert.Contains(dal.ListarPendencias(b.Empresa, b.Usuario), x => x.Id == n.Id && x.Usuario.Nome == b.Usuario.Nome);
            Assert.Single(dal.Listar(DateTime.Now.AddHours(-1), DateTime.Now.AddHours(1), StatusNotificacao.Pendente, b.Empresa, b.Usuario, NotificacaoTipo.Liberacao, "Venda", 11, 22, n.Titulo));

            dal.Excluir(n.Id);
            Assert.Null(dal.Carregar(n.Id));
        }

        [Fact]
        public void NotificacaoHistoricoDal_TiraDasPendencias()
        {
            var b = CenarioEz.Obter(_db);
            using var cx = _db.Abrir();
            var n = Nova(cx, b);
            var dal = new NotificacaoHistoricoDal(cx);
            var h = new NotificacaoHistorico { Notificacao = n, DataHora = DateTimeOffset.Now, Usuario = b.Usuario, Tipo = NotificacaoHistoricoTipo.Lido, Observacao = "Visto" };
            dal.Salvar(h);

            Assert.Equal(NotificacaoHistoricoTipo.Lido, dal.Carregar(h.Id).Tipo);
            Assert.Equal(b.Usuario.Nome, Assert.Single(dal.Listar(n, CargaBusca.Grade)).Usuario.Nome);
            Assert.DoesNotContain(new NotificacaoDal(cx).ListarPendencias(b.Empresa, b.Usuario), x => x.Id == n.Id);
            // Filters by the history user, date window and type, passing null for the notification
            // status and ids.
            Assert.Single(new NotificacaoDal(cx).Listar(DateTime.Now.AddHours(-1), DateTime.Now.AddHours(1), null, titulo: n.Titulo, id1: null, id2: null,
                usuarioHistorico: b.Usuario, dataiHistorico: DateTime.Now.AddHours(-1), datafHistorico: DateTime.Now.AddHours(1), tipoHistorico: NotificacaoHistoricoTipo.Lido));

            dal.Excluir(h.Id);
            Assert.Null(dal.Carregar(h.Id));
        }
    }
}
