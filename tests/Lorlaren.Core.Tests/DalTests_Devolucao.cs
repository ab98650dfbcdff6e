/*
 * Exercises the DALs for customer returns, their items, supplier returns and supplier-return items
 * against the shared test database. Customer-return calls pass the company along with the Id,
 * while supplier returns are addressed by Id alone and can be tied to a DFe note. The
 * supplier-item test builds an incoming note with one item, returns 4 units against it and reads
 * the remaining balance per note item through ListarEntradas. Each test builds its rows through
 * NovaDevolucao or NovaDevolucaoFornecedor on the connection it opened.
 */
using System;
using System.Collections.Generic;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Xunit;

namespace Lorlaren.Core.Tests
{
    /// <summary>Devolucao (customer returns) and DevolucaoFornecedor (returns to a supplier), with their items.</summary>
    [Collection("Database")]
    public sealed class DalTests_Devolucao
    {
        readonly DatabaseFixture _db;
        public DalTests_Devolucao(DatabaseFixture db) { _db = db; BaseAD.Preparar(db); }

        static Devolucao NovaDevolucao(Conexao cn)
        {
            // Status is left unset, and the test expects a new return to load as Pendente.
            // Observacao comes from BaseAD.Marca so the saved value can be compared on load.
            var devolucao = new Devolucao { IdEmpresa = BaseAD.Empresa.Id, DataHora = DateTimeOffset.Now, Cliente = BaseAD.Pessoa, Observacao = BaseAD.Marca("troca") };
            new DevolucaoDal(cn).Salvar(devolucao);
            return devolucao;
        }

        static DevolucaoFornecedor NovaDevolucaoFornecedor(Conexao cn)
        {
            // Itens starts as an empty list, so the header is saved with no items. Items are added
            // afterwards through DevolucaoFornecedorItemDal.
            var devolucao = new DevolucaoFornecedor { IdEmpresa = BaseAD.Empresa.Id, Fornecedor = BaseAD.Pessoa, Usuario = BaseAD.Usuario, NaturezaOperacao = BaseAD.Natureza, Data = DateTimeOffset.Now, DataHora = DateTimeOffset.Now, Status = StatusDevolucaoFornecedor.Pendente, Observacao = "avaria", Itens = new List<DevolucaoFornecedorItem>() };
            new DevolucaoFornecedorDal(cn).Salvar(devolucao);
            return devolucao;
        }

        [Fact]
        public void Devolucao_NumeraPorEmpresaCarregaListaAlteraStatusEExclui()
        {
            using var cn = _db.Abrir();
            var devolucao = NovaDevolucao(cn);
            Assert.True(devolucao.Id > 0);
            var dal = new DevolucaoDal(cn);
            // Carregar is called here with the company object and below with its Id; both calls
            // must reach the same row.
            var lida = dal.Carregar(BaseAD.Empresa, devolucao.Id, CargaBusca.Simples);
            Assert.Equal(devolucao.Observacao, lida.Observacao);
            Assert.Equal(StatusDevolucao.Pendente, lida.Status);
            Assert.Contains(dal.Listar(BaseAD.Empresa, DateTimeOffset.Now.AddHours(-1), DateTimeOffset.Now.AddHours(1), BaseAD.Pessoa, StatusDevolucao.Pendente), d => d.Id == devolucao.Id);
            // Status moves from Pendente to Finalizado, and the reload by company Id must show the
            // change.
            dal.AlterarStatus(BaseAD.Empresa, devolucao.Id, StatusDevolucao.Finalizado);
            Assert.Equal(StatusDevolucao.Finalizado, dal.Carregar(BaseAD.Empresa.Id, devolucao.Id, CargaBusca.Simples).Status);
            dal.Excluir(BaseAD.Empresa, devolucao.Id);
            Assert.Null(dal.Carregar(BaseAD.Empresa, devolucao.Id, CargaBusca.Simples));
        }

        [Fact]
        public void DevolucaoItem_SalvaCarregaListaPelaVendaEExclui()
        {
            using var cn = _db.Abrir();
            var devolucao = NovaDevolucao(cn);
            var dal = new DevolucaoItemDal(cn);
            // The item references a sale item, a product and a deposit from BaseAD, with one unit
            // at 10.
            var item = new DevolucaoItem { Devolucao = devolucao, VendaItem = BaseAD.VendaItem, Produto = BaseAD.Produto, Lote = "A1", Deposito = BaseAD.Deposito, Tipo = TipoDevolucaoItem.Devolucao, Quantidade = 1, ValorUnitario = 10 };
            dal.Salvar(item);
            Assert.True(item.Id > 0);
            var lido = dal.Carregar(item.Id, CargaBusca.Simples);
            Assert.Equal("A1", lido.Lote);
            Assert.Equal(BaseAD.Deposito.Id, lido.Deposito.Id);
            Assert.Equal(TipoDevolucaoItem.Devolucao, lido.Tipo);
            var listado = Assert.Single(dal.Listar(devolucao, carga: CargaBusca.Grade));
            Assert.Equal("Deposito Base AD", listado.Deposito.Nome);
            // Listing by BaseAD.Venda must find the item, even though the item references only
            // BaseAD.VendaItem.
            Assert.Contains(dal.Listar(venda: BaseAD.Venda, carga: CargaBusca.Simples), i => i.Id == item.Id);
            // With one item of 1 unit at 10, the return's Total in the Grade listing must be 10.
            // The null arguments leave only the company filter.
            Assert.Equal(10M, Assert.Single(new DevolucaoDal(cn).Listar(BaseAD.Empresa, null, null, null, null, carga: CargaBusca.Grade), d => d.Id == devolucao.Id).Total);
            dal.Excluir(item.Id);
            Assert.Null(dal.Carregar(item.Id, CargaBusca.Simples));
        }

        [Fact]
        public void DevolucaoFornecedor_SalvaVinculaNotaCarregaListaEExclui()
        {
            using var cn = _db.Abrir();
            var devolucao = NovaDevolucaoFornecedor(cn);
            Assert.True(devolucao.Id > 0);
            var dal = new DevolucaoFornecedorDal(cn);
            var dfe = BaseAD.NovaDfe(cn);
            // Linking the note lets CarregarPorDfe find the return from the note side.
            dal.VincularDfe(devolucao.Id, dfe);
            dal.AlterarObservacao(devolucao.Id, "avaria na entrega");
            Assert.Equal(devolucao.Id, dal.CarregarPorDfe(dfe).Id);

            var lida = dal.Carregar(devolucao.Id, CargaBusca.Simples);
            Assert.Equal("avaria na entrega", lida.Observacao);
            Assert.Equal(BaseAD.Natureza.Id, lida.NaturezaOperacao.Id);
            Assert.Equal(dfe.Id, lida.Dfe.Id);
            var listada = Assert.Single(dal.Listar(BaseAD.Empresa, BaseAD.Pessoa, status: StatusDevolucaoFornecedor.Pendente, carga: CargaBusca.Grade), d => d.Id == devolucao.Id);
            // The Grade listing carries the linked note, so its Numero must match.
            Assert.Equal(dfe.Numero, listada.Dfe.Numero);

            // The note link is cleared before the return is deleted. After that, no return is
            // found for the note.
            dal.VincularDfe(devolucao.Id, null);
            dal.Excluir(devolucao.Id);
            Assert.Null(dal.CarregarPorDfe(dfe));
        }

        [Fact]
        public void DevolucaoFornecedorItem_SalvaSobreNotaDeEntradaListaSaldoEExclui()
        {
            using var cn = _db.Abrir();
            // Builds a 44-character access key from a fixed six-digit prefix and the current tick
            // count, left-padded with zeros to 38 digits. Keys made at different instants
            // therefore differ.
            var entrada = BaseAD.NovaDfe(cn, false, "352405" + DateTime.Now.Ticks.ToString().PadLeft(38, '0').Substring(0, 38));
            var itemEntrada = BaseAD.NovoItem(cn, entrada);
            var devolucao = NovaDevolucaoFornecedor(cn);
            var dal = new DevolucaoFornecedorItemDal(cn);
            // Returns 4 units at 3.5 against the incoming note item, marked as a financial return.
            var item = new DevolucaoFornecedorItem { DevolucaoFornecedor = devolucao, Produto = BaseAD.Produto, DfeItemEntrada = itemEntrada, ChaveAcesso = entrada.ChaveAcesso, Quantidade = 4, ValorUnitario = 3.5M, Tipo = TipoItemDevolucaoFornecedor.DevolucaoFinanceira };
            dal.Salvar(item);
            Assert.True(item.Id > 0);
            var lido = dal.Carregar(item.Id, CargaBusca.Simples);
            Assert.Equal(itemEntrada.Id, lido.DfeItemEntrada.Id);
            Assert.Equal(entrada.ChaveAcesso, lido.ChaveAcesso);
            Assert.Equal("UN", Assert.Single(dal.Listar(devolucao, null, CargaBusca.Grade)).Produto.UnidadeMedida.Sigla);

            // The balance row for this product, supplier and note item reports what the note held
            // and how much has been returned so far: 10 on the note and 4 returned, which leaves
            // 6.
            var saldo = Assert.Single(dal.ListarEntradas(BaseAD.Produto, BaseAD.Pessoa, itemEntrada.Id));
            Assert.Equal(10, saldo.QuantidadeNota);
            Assert.Equal(4, saldo.QuantidadeDevolvida);
            // Passing this return's Id as the one to ignore drops its 4 units from the count, so
            // the returned quantity falls to 0.
            Assert.Equal(0, Assert.Single(dal.ListarEntradas(idDfeItem: itemEntrada.Id, idDevolucaoIgnorar: devolucao.Id)).QuantidadeDevolvida);
            // The supplier-return listing can also be filtered by the access key of a note that
            // items were returned against.
            Assert.Contains(new DevolucaoFornecedorDal(cn).Listar(chaveAcesso: entrada.ChaveAcesso, carga: CargaBusca.Simples), d => d.Id == devolucao.Id);

            dal.Excluir(item.Id);
            Assert.Null(dal.Carregar(item.Id, CargaBusca.Simples));
        }
    }
}
