/*
 * Saves two log entries under one Unico origin and reads them back through the filtered listing
 * and the first and last lookups.
 */
using System;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Xunit;

namespace Lorlaren.Core.Tests
{
    [Collection("Database")]
    public sealed class DalTests_Log
    {
        readonly DatabaseFixture _db;
        public DalTests_Log(DatabaseFixture db) { _db = db; }

        [Fact]
        public void LogDal_SalvaListaPrimeiroEUltimo()
        {
            var b = CenarioEz.Obter(_db);
            using var cx = _db.Abrir();
            var dal = new LogDal(cx);
            var origem = CenarioEz.Unico("Origem");
            // Neither entry sets a user, yet the listed and loaded rows are expected to carry the
            // scenario user that Obter put in Log.UsuarioAtual. Both share Codigo 7, so Primeiro
            // must find the inclusion and Ultimo the alteration, matched here by the start of its
            // description.
            var primeiro = new Log { Origem = origem, Operacao = TipoOperacaoLog.Inclusao, Codigo = 7, Descricao = "Primeiro registro" };
            dal.Salvar(primeiro);
            var ultimo = new Log { Origem = origem, Operacao = TipoOperacaoLog.Alteracao, Codigo = 7, Codigo2 = 3, Descricao = "Último registro" };
            dal.Salvar(ultimo);

            var lista = dal.Listar(b.Empresa, DateTimeOffset.Now.AddHours(-1), DateTimeOffset.Now.AddHours(1), b.Usuario, origem, carga: CargaBusca.Grade);
            Assert.Equal(2, lista.Count);
            Assert.Equal(b.Usuario.Nome, lista[0].Usuario.Nome);
            Assert.Equal(TipoOperacaoLog.Alteracao, lista[1].Operacao);
            Assert.Equal(3L, lista[1].Codigo2);
            Assert.Equal(primeiro.Id, dal.Primeiro(origem: origem, codigo: 7).Id);
            var lido = dal.Ultimo(origem: origem, codigo: 7, descricao: "Último");
            Assert.Equal(ultimo.Id, lido.Id);
            Assert.Equal(b.Usuario.Nome, lido.Usuario.Nome);
            // Allows up to one second between the stored time and the one on the object.
            Assert.True(Math.Abs((lido.DataHora - ultimo.DataHora).TotalSeconds) < 1);
        }
    }
}
