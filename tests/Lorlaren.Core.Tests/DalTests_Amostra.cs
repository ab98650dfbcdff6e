/*
 * Exercises the sample data-access classes against the shared test database: AmostraDal for the
 * sample header, AmostraItemDal for its items, AmostraItemLocalizacaoDal for the location history
 * of each unit, and ControleAmostraDal for unit counts per store. Each test opens its own
 * connection from the fixture and builds rows on the BaseAD records prepared in the constructor.
 * It checks what Carregar and Listar read back, then deletes what it created, and most tests
 * confirm that Carregar returns null afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Xunit;

namespace Lorlaren.Core.Tests
{
    /// <summary>Amostra, AmostraItem and the location history of each sample unit.</summary>
    [Collection("Database")]
    public sealed class DalTests_Amostra
    {
        readonly DatabaseFixture _db;
        /// <summary>
        /// xUnit builds a new instance for each test, so BaseAD.Preparar runs before every test,
        /// not once per class.
        /// </summary>
        public DalTests_Amostra(DatabaseFixture db) { _db = db; BaseAD.Preparar(db); }

        /// <summary>
        /// Builds an unsaved sample with an empty Itens list; the note number passed in, made by
        /// BaseAD.Marca, is what the later Listar call filters on.
        /// </summary>
        static Amostra NovaAmostra(string nota) => new Amostra
        {
            Empresa = BaseAD.Empresa, Fornecedor = BaseAD.Pessoa, Usuario = BaseAD.Usuario, NumeroNota = nota,
            DataEntrada = DateTimeOffset.Now, DataHora = DateTimeOffset.Now, Status = AmostraStatus.Ativo, Observacao = "mostruário",
            Itens = new List<AmostraItem>()
        };

        [Fact]
        public void Amostra_SalvaComItemCarregaListaEExcluiLevandoItensEUnidades()
        {
            using var cn = _db.Abrir();
            string nota = BaseAD.Marca("NF");
            var amostra = NovaAmostra(nota);
            amostra.Itens.Add(new AmostraItem { Produto = BaseAD.Produto, ValorUnitario = 12.5M });
            var dal = new AmostraDal(cn);
            // Saving the header also inserts the item added to Itens, which is why the item has an
            // Id right after this call.
            dal.Salvar(amostra);
            Assert.True(amostra.Id > 0);
            long item = amostra.Itens[0].Id;
            Assert.True(item > 0);

            var lida = dal.Carregar(amostra.Id, CargaBusca.Simples);
            Assert.Equal(nota, lida.NumeroNota);
            Assert.Equal("mostruário", lida.Observacao);
            var listada = Assert.Single(dal.Listar(BaseAD.Empresa, numeroNota: nota));
            // One item was saved, so the proxy piece count is 1.
            Assert.Equal(1, listada.TotalPecasProxy);
            // Listar fills the company with its trade name, which Preparar sets to "Base AD".
            Assert.Equal("Base AD", listada.Empresa.NomeFantasia);

            dal.AlterarStatus(amostra.Id, AmostraStatus.Cancelado);
            Assert.Equal(AmostraStatus.Cancelado, dal.Carregar(amostra.Id, CargaBusca.Simples).Status);

            // After Excluir both the sample and its item load as null, so deleting a sample takes
            // its items with it.
            dal.Excluir(amostra.Id);
            Assert.Null(dal.Carregar(amostra.Id, CargaBusca.Simples));
            Assert.Null(new AmostraItemDal(cn).Carregar(item, CargaBusca.Simples));
        }

        [Fact]
        public void AmostraItem_SalvaCarregaListaEExclui()
        {
            using var cn = _db.Abrir();
            var amostra = NovaAmostra(BaseAD.Marca("NF"));
            new AmostraDal(cn).Salvar(amostra);
            var dal = new AmostraItemDal(cn);
            var item = new AmostraItem { Amostra = amostra, Produto = BaseAD.Produto, ValorUnitario = 7.25M, Observacao = "cor azul" };
            // This item is saved on its own with AmostraItemDal, so the header's Itens list stays
            // empty.
            dal.Salvar(item);
            Assert.True(item.Id > 0);
            var lido = dal.Carregar(item.Id, CargaBusca.Simples);
            Assert.Equal(7.25M, lido.ValorUnitario);
            Assert.Equal("cor azul", lido.Observacao);
            // The Grade load is what fills Produto.UnidadeMedida, which the next assert reads.
            var listado = Assert.Single(dal.Listar(amostra, null, CargaBusca.Grade));
            Assert.Equal("UN", listado.Produto.UnidadeMedida.Sigla);
            dal.Excluir(item.Id);
            Assert.Null(dal.Carregar(item.Id, CargaBusca.Simples));
        }

        [Fact]
        public void AmostraItemLocalizacao_SalvaTransfereListaContaEExclui()
        {
            using var cn = _db.Abrir();
            var amostra = NovaAmostra(BaseAD.Marca("NF"));
            new AmostraDal(cn).Salvar(amostra);
            var item = new AmostraItem { Amostra = amostra, Produto = BaseAD.Produto, ValorUnitario = 1 };
            new AmostraItemDal(cn).Salvar(item);

            var dal = new AmostraItemLocalizacaoDal(cn);
            var uuid = Guid.NewGuid();
            // The first location is marked current and dated five minutes in the past; the Uuid
            // identifies the physical unit across all of its history rows.
            var local = new AmostraItemLocalizacao { Uuid = uuid, Item = item, Empresa = BaseAD.Empresa, Usuario = BaseAD.Usuario, DataHora = DateTimeOffset.Now.AddMinutes(-5), IsAtual = true, Observacao = "entrada" };
            dal.Salvar(local);
            Assert.True(local.Id > 0);
            Assert.Equal(uuid, dal.Carregar(local.Id, CargaBusca.Simples).Uuid);
            Assert.Equal(local.Id, dal.CarregarAtual(uuid, CargaBusca.Simples).Id);

            // Transferir writes a new current row for the same Uuid in Empresa2 and clears IsAtual
            // on the old row, as the next asserts show.
            dal.Transferir(uuid, BaseAD.Empresa2, BaseAD.Usuario, "para a filial");
            var atual = dal.CarregarAtual(uuid, CargaBusca.Simples);
            Assert.Equal(BaseAD.Empresa2.Id, atual.Empresa.Id);
            Assert.Equal("para a filial", atual.Observacao);
            Assert.False(dal.Carregar(local.Id, CargaBusca.Simples).IsAtual);
            // Two rows for the Uuid: the original entry and the one written by the transfer.
            Assert.Equal(2, dal.Listar(item, uuid: uuid, carga: CargaBusca.Grade).Count);
            // The counts are keyed by (product id, company id); the check is at least 1 because
            // the shared database can hold other current units of the same product.
            Assert.True(dal.ContarUnidadesAtuais(BaseAD.Empresa2)[(BaseAD.Produto.Id, BaseAD.Empresa2.Id)] >= 1);

            dal.Excluir(atual.Id);
            Assert.Null(dal.Carregar(atual.Id, CargaBusca.Simples));
        }
        [Fact]
        public void ControleAmostra_ContaAsUnidadesAtuaisDaLojaEFiltraPelaLojaDaAmostra()
        {
            using var cn = _db.Abrir();
            // A Produto carrying only the fixture product's id, used as the item's product.
            var produto = new Produto { Id = BaseAD.Produto.Id };
            var amostra = NovaAmostra(BaseAD.Marca("NF"));
            amostra.Itens.Add(new AmostraItem { Produto = produto, ValorUnitario = 1 });
            new AmostraDal(cn).Salvar(amostra);
            var naLoja = new Produto { Id = BaseAD.Produto.Id, EmpresasAmostra = new List<EmpresaProdutoAmostra> { new EmpresaProdutoAmostra { Empresa = BaseAD.Empresa, IsAmostra = true } } };
            // A second product whose id is offset away from the fixture product and whose store
            // entry leaves IsAmostra unset.
            var semAmostra = new Produto { Id = BaseAD.Produto.Id + 1000000, EmpresasAmostra = new List<EmpresaProdutoAmostra> { new EmpresaProdutoAmostra { Empresa = BaseAD.Empresa } } };

            // Filtrar keeps only the products flagged as samples for the filter company and fills
            // TotalPecasProxy on their store entries.
            var filtrados = new ControleAmostraDal(cn).Filtrar(new List<Produto> { naLoja, semAmostra }, filtroEmpresa: BaseAD.Empresa);

            // Assert.Same shows that Filtrar returns the caller's own instance, not a copy.
            Assert.Same(naLoja, Assert.Single(filtrados));
            Assert.True(naLoja.EmpresasAmostra[0].TotalPecasProxy >= 1);
            // The dropped product still gets its count set, to 0.
            Assert.Equal(0, semAmostra.EmpresasAmostra[0].TotalPecasProxy);
            // Removes the sample and its item so that later counts are not raised by this test.
            new AmostraDal(cn).Excluir(amostra.Id);
        }
    }
}
