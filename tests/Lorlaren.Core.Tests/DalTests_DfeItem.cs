/*
 * Exercises DfeItemDal and the DALs for the tables hung on a note item, each against the shared
 * test database. NovoItem makes a note through BaseAD.NovaDfe with one item on it, and the flag
 * picks the note kind; the purchase, stock and order-fulfilment tests pass false. Tables read by
 * the item alone (the taxes, fuel, vehicle and purchase data) load and delete by the item. Tables
 * with several rows per item pair the item with a second key such as a lot, drawback number or
 * import document, and armament, medicine and stock rows carry their own Id. Several tests save
 * the same object twice to check that the second save updates the row instead of adding one.
 */
using System;
using System.Linq;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Xunit;

namespace Lorlaren.Core.Tests
{
    /// <summary>The NF-e item (dfe_item) and every table keyed by it: taxes, traceability, import/export, fuel, vehicle, medicine, weapon, purchase and stock data.</summary>
    [Collection("Database")]
    public sealed class DalTests_DfeItem
    {
        readonly DatabaseFixture _db;
        public DalTests_DfeItem(DatabaseFixture db) { _db = db; BaseAD.Preparar(db); }

        /// <summary>
        /// Each call creates a new note, so items from different tests never share a note.
        /// </summary>
        DfeItem NovoItem(Conexao cn, bool propria = true) => BaseAD.NovoItem(cn, BaseAD.NovaDfe(cn, propria));

        [Fact]
        public void DfeItem_SalvaAjustaCarregaCompletoListaEExclui()
        {
            using var cn = _db.Abrir();
            var dfe = BaseAD.NovaDfe(cn, false);
            var item = BaseAD.NovoItem(cn, dfe);
            Assert.True(item.Id > 0);
            var dal = new DfeItemDal(cn);
            // Changes three fields after the first save. SalvarAjusteEmissao must persist them,
            // which the full load below checks.
            item.NumeroItem = 2;
            item.TributosValor = 1.23M;
            item.Cest = "1234567";
            dal.SalvarAjusteEmissao(item);

            // CargaBusca.Completa loads the note and the child collections. When there are no
            // child rows, Rastro and Estoques come back empty, not null.
            var lido = dal.Carregar(item.Id, CargaBusca.Completa, true);
            Assert.Equal(2, lido.NumeroItem);
            Assert.Equal(1.23M, lido.TributosValor);
            Assert.Equal("1234567", lido.Cest);
            Assert.Equal(dfe.Numero, lido.Dfe.Numero);
            Assert.Empty(lido.Rastro);
            Assert.Empty(lido.Estoques);

            // The ICMS row is added after the item, and the Grade listing must join it in: 35 ×
            // 18% = 6.3.
            new DfeItemIcmsDal(cn).Salvar(new DfeItemIcms { DfeItem = item, IcmsCstCsonsn = "00", IcmsBaseCalculo = 35, IcmsAliquota = 18, IcmsValor = 6.3M });
            // Filters by note, product and two flags, and exactly one item must match.
            var listado = Assert.Single(dal.Listar(dfe, false, BaseAD.Produto, true, CargaBusca.Grade));
            Assert.Equal(6.3M, listado.Icms.IcmsValor);
            Assert.Equal(dfe.Id, listado.Dfe.Id);

            // The stock-entry record for the note is saved before UltimaCompra is asked for the
            // product's last purchase, which must then exist.
            new DfeEntradaEstoqueDal(cn).Salvar(new DfeEntradaEstoque { Dfe = dfe, Observacao = "" });
            Assert.NotNull(dal.UltimaCompra(BaseAD.Produto));

            // The ICMS row is deleted before the item itself.
            new DfeItemIcmsDal(cn).Excluir(item);
            dal.Excluir(item.Id);
            Assert.Null(dal.Carregar(item.Id, CargaBusca.Simples));
        }

        [Fact]
        public void DfeItemArmamento_SalvaCarregaListaEExclui()
        {
            using var cn = _db.Abrir();
            var item = NovoItem(cn);
            var dal = new DfeItemArmamentoDal(cn);
            var arma = new DfeItemArmamento { DfeItem = item, NumeroSerie = "S1", NumeroCano = "C1", Descricao = "carabina" };
            // Armament rows get their own Id, and Listar by item must return the single row saved.
            dal.Salvar(arma);
            Assert.True(arma.Id > 0);
            Assert.Equal("C1", dal.Carregar(arma.Id).NumeroCano);
            Assert.Single(dal.Listar(item));
            dal.Excluir(arma.Id);
            Assert.Null(dal.Carregar(arma.Id));
        }

        [Fact]
        public void DfeItemPisCofinsESt_SalvaRegravaCarregaEExclui()
        {
            using var cn = _db.Abrir();
            var item = NovoItem(cn);
            // 35 at 1.65% is 0.5775, which is given as 0.58. The second Salvar then overwrites it
            // with 0.57 on the same item's row.
            var pis = new DfeItemPis { DfeItem = item, Cst = "01", BaseCalculo = 35, Aliquota = 1.65M, Valor = 0.58M };
            new DfeItemPisDal(cn).Salvar(pis);
            pis.Valor = 0.57M;
            new DfeItemPisDal(cn).Salvar(pis);
            // COFINS is 35 × 7.6% = 2.66. The ST rows use a base of 10 at 1% and 2%, giving 0.1
            // and 0.2, and the loads below compare these stored figures unchanged.
            new DfeItemCofinsDal(cn).Salvar(new DfeItemCofins { DfeItem = item, Cst = "01", BaseCalculo = 35, Aliquota = 7.6M, Valor = 2.66M });
            new DfeItemPisStDal(cn).Salvar(new DfeItemPisSt { DfeItem = item, BaseCalculo = 10, Aliquota = 1, Valor = 0.1M });
            new DfeItemCofinsStDal(cn).Salvar(new DfeItemCofinsSt { DfeItem = item, BaseCalculo = 10, Aliquota = 2, Valor = 0.2M });

            Assert.Equal(0.57M, new DfeItemPisDal(cn).Carregar(item).Valor);
            Assert.Equal(2.66M, new DfeItemCofinsDal(cn).Carregar(item).Valor);
            Assert.Equal(0.1M, new DfeItemPisStDal(cn).Carregar(item).Valor);
            Assert.Equal(0.2M, new DfeItemCofinsStDal(cn).Carregar(item).Valor);

            // Each tax table is cleared separately by item, while the item row itself stays in
            // place.
            new DfeItemPisDal(cn).Excluir(item);
            new DfeItemCofinsDal(cn).Excluir(item);
            new DfeItemPisStDal(cn).Excluir(item);
            new DfeItemCofinsStDal(cn).Excluir(item);
            Assert.Null(new DfeItemPisDal(cn).Carregar(item));
            Assert.Null(new DfeItemCofinsDal(cn).Carregar(item));
            Assert.Null(new DfeItemPisStDal(cn).Carregar(item));
            Assert.Null(new DfeItemCofinsStDal(cn).Carregar(item));
        }

        [Fact]
        public void DfeItemCombustivel_SalvaCarregaEExclui()
        {
            using var cn = _db.Abrir();
            var item = NovoItem(cn);
            var dal = new DfeItemCombustivelDal(cn);
            // The UF is stored as an enum and the meter reading with a fraction; both are checked
            // on load.
            dal.Salvar(new DfeItemCombustivel { DfeItem = item, CodigoAnp = "320102001", DescricaoAnp = "GASOLINA C COMUM", UfConsumo = UnidadeFederativa.SP, EncerranteNumeroBico = 2, EncerranteValorFim = 1000.5M });
            var lido = dal.Carregar(item);
            Assert.Equal(UnidadeFederativa.SP, lido.UfConsumo);
            Assert.Equal(1000.5M, lido.EncerranteValorFim);
            dal.Excluir(item);
            Assert.Null(dal.Carregar(item));
        }

        [Fact]
        public void DfeItemCompra_SalvaCarregaEExclui()
        {
            using var cn = _db.Abrir();
            var item = NovoItem(cn, false);
            var dal = new DfeItemCompraDal(cn);
            // The purchase row references a unit of measure, and loading with Grade brings it
            // back.
            dal.Salvar(new DfeItemCompra { DfeItem = item, UnidadeMedida = BaseAD.Unidade, Conversao = 12, IcmsDestacado = 1.5M, ValorUnitario2 = 0.3M });
            var lido = dal.Carregar(item, CargaBusca.Grade);
            Assert.Equal(12, lido.Conversao);
            Assert.Equal(BaseAD.Unidade.Id, lido.UnidadeMedida.Id);
            dal.Excluir(item);
            Assert.Null(dal.Carregar(item, CargaBusca.Simples));
        }

        [Fact]
        public void DfeItemCompraAtendimento_AtendePedidoDefineDepositoListaEExclui()
        {
            using var cn = _db.Abrir();
            var item = NovoItem(cn, false);
            // The purchase-order item comes from the DalTests_Compra helpers on the same
            // connection.
            var pedidoItem = DalTests_Compra.NovoItem(cn, DalTests_Compra.NovoPedido(cn));
            var dal = new DfeItemCompraAtendimentoDal(cn);
            // The fulfilment row is keyed by the note item and the order item, which Carregar and
            // Excluir take together.
            var atendimento = new DfeItemCompraAtendimento { DfeItem = item, PedidoCompraItem = pedidoItem, QuantidadeAtendimento = 4, Deposito = BaseAD.Deposito, Lote = "L9" };
            dal.Salvar(atendimento);
            dal.DefinirDepositoLote(atendimento);
            // Deposit and lot are written by DefinirDepositoLote but not read back by the Ado.
            Assert.Equal(4, dal.Carregar(item, pedidoItem).QuantidadeAtendimento);
            // Listing by the item's note and BaseAD.Produto must return just this fulfilment.
            Assert.Single(dal.Listar(dfe: item.Dfe, produto: BaseAD.Produto, carga: CargaBusca.Simples));
            dal.Excluir(item, pedidoItem);
            Assert.Null(dal.Carregar(item, pedidoItem));
        }

        [Fact]
        public void DfeItemEstoque_SalvaListaCarregaEExclui()
        {
            using var cn = _db.Abrir();
            var item = NovoItem(cn, false);
            var dal = new DfeItemEstoqueDal(cn);
            // Lote is null on purpose, and the Grade listing must keep it null.
            dal.Salvar(new DfeItemEstoque { DfeItem = item, Deposito = BaseAD.Deposito, Lote = null, Quantidade = 10 });
            var listado = Assert.Single(dal.Listar(item, CargaBusca.Grade));
            Assert.Equal("Deposito Base AD", listado.Deposito.Nome);
            Assert.Null(listado.Lote);
            // The Id is taken from the listing, because the object passed to Salvar was not kept.
            Assert.Equal(10, dal.Carregar(listado.Id, CargaBusca.Simples).Quantidade);
            dal.Excluir(listado.Id);
            Assert.Empty(dal.Listar(item));
        }

        [Fact]
        public void DfeItemExportacao_SalvaPorDrawbackCarregaListaEExclui()
        {
            using var cn = _db.Abrir();
            var item = NovoItem(cn);
            var dal = new DfeItemExportacaoDal(cn);
            var exportacao = new DfeItemExportacao { DfeItem = item, NumeroDrawback = "20240001", NumeroRegistroExportacao = "RE1", QuantidadeItemExportado = 5 };
            dal.Salvar(exportacao);
            // A second save with the same item and drawback number must change the quantity to 6
            // while leaving one row, as Listar confirms.
            exportacao.QuantidadeItemExportado = 6;
            dal.Salvar(exportacao);
            Assert.Equal(6, dal.Carregar(item, "20240001").QuantidadeItemExportado);
            Assert.Single(dal.Listar(item));
            dal.Excluir(item, "20240001");
            Assert.Null(dal.Carregar(item, "20240001"));
        }

        [Fact]
        public void DfeItemIbsCbs_SalvaCarregaEExclui()
        {
            using var cn = _db.Abrir();
            var item = NovoItem(cn);
            var dal = new DfeItemIbsCbsDal(cn);
            // IBS UF at 0.1% of 35 is 0.035, given as 0.04. CBS at 0.9% of 35 is 0.315, given as
            // 0.32.
            dal.Salvar(new DfeItemIbsCbs { DfeItem = item, Cst = 0, ClassTrib = 1, BaseCalculo = 35, IbsUfAliquota = 0.1M, IbsUfValor = 0.04M, CbsAliquota = 0.9M, CbsValor = 0.32M });
            var lido = dal.Carregar(item);
            Assert.Equal(1, lido.ClassTrib);
            Assert.Equal(0.32M, lido.CbsValor);
            dal.Excluir(item);
            Assert.Null(dal.Carregar(item));
        }

        [Fact]
        public void DfeItemIcmsEIcmsUfDest_SalvaCarregaEExclui()
        {
            using var cn = _db.Abrir();
            var item = NovoItem(cn);
            // CST 10 carries an ST margin of 40, and both must be read back as saved.
            var icms = new DfeItemIcms { DfeItem = item, OrigemMercadoria = OrigemMercadoriaNF.Nacional, IcmsCstCsonsn = "10", IcmsBaseCalculo = 35, IcmsAliquota = 18, IcmsValor = 6.3M, IcmsStIva = 40, IcmsStValor = 2 };
            new DfeItemIcmsDal(cn).Salvar(icms);
            // The destination-UF ICMS row sits in its own table, keyed by the same item.
            new DfeItemIcmsUfDestDal(cn).Salvar(new DfeItemIcmsUfDest { DfeItem = item, AliquotaInterestadual = 12, UfDestValor = 1.1M });
            var lido = new DfeItemIcmsDal(cn).Carregar(item);
            Assert.Equal("10", lido.IcmsCstCsonsn);
            Assert.Equal(40, lido.IcmsStIva);
            Assert.Equal(1.1M, new DfeItemIcmsUfDestDal(cn).Carregar(item).UfDestValor);
            new DfeItemIcmsDal(cn).Excluir(item);
            new DfeItemIcmsUfDestDal(cn).Excluir(item);
            Assert.Null(new DfeItemIcmsDal(cn).Carregar(item));
            Assert.Null(new DfeItemIcmsUfDestDal(cn).Carregar(item));
        }

        [Fact]
        public void DfeItemIiIpiImpostoDevolEIssqn_SalvaCarregaEExclui()
        {
            using var cn = _db.Abrir();
            var item = NovoItem(cn);
            // II is 14 on a base of 100, with IOF and customs expenses held as separate fields.
            new DfeItemIiDal(cn).Salvar(new DfeItemIi { DfeItem = item, BaseCalculo = 100, Valor = 14, Iof = 1, DespesasAduaneiras = 2 });
            // IPI is 35 × 5% = 1.75, and the same 1.75 is given as the IPI returned in the
            // return-tax row.
            new DfeItemIpiDal(cn).Salvar(new DfeItemIpi { DfeItem = item, Cst = "50", BaseCalculo = 35, Aliquota = 5, Valor = 1.75M, CodigoEnquadramento = "999", SeloQuantidade = 3 });
            new DfeItemImpostoDevolDal(cn).Salvar(new DfeItemImpostoDevol { DfeItem = item, PercentualDevolvido = 100, IpiDevolvidoValor = 1.75M });
            // Generator and incidence use the same municipality code. Only the generator code and
            // the incentive flag are checked on load.
            new DfeItemIssqnDal(cn).Salvar(new DfeItemIssqn { DfeItem = item, BaseCalculo = 35, Aliquota = 5, ValorIssqn = 1.75M, IbgeMunicipioGerador = 3550308, ItemListaServico = "14.01", IbgeMunicipioIncidencia = 3550308, PaisServico = 1058, IndicadorIncentivoFiscal = true });

            Assert.Equal(14, new DfeItemIiDal(cn).Carregar(item).Valor);
            var ipi = new DfeItemIpiDal(cn).Carregar(item);
            Assert.Equal("999", ipi.CodigoEnquadramento);
            Assert.Equal(3, ipi.SeloQuantidade);
            Assert.Equal(100, new DfeItemImpostoDevolDal(cn).Carregar(item).PercentualDevolvido);
            var issqn = new DfeItemIssqnDal(cn).Carregar(item);
            Assert.Equal(3550308, issqn.IbgeMunicipioGerador);
            Assert.True(issqn.IndicadorIncentivoFiscal);

            new DfeItemIiDal(cn).Excluir(item);
            new DfeItemIpiDal(cn).Excluir(item);
            new DfeItemImpostoDevolDal(cn).Excluir(item);
            new DfeItemIssqnDal(cn).Excluir(item);
            Assert.Null(new DfeItemIiDal(cn).Carregar(item));
            Assert.Null(new DfeItemIpiDal(cn).Carregar(item));
            Assert.Null(new DfeItemImpostoDevolDal(cn).Carregar(item));
            Assert.Null(new DfeItemIssqnDal(cn).Carregar(item));
        }

        [Fact]
        public void DfeItemImportacao_ComAdicao_SalvaCarregaListaEExclui()
        {
            using var cn = _db.Abrir();
            var item = NovoItem(cn);
            // The import declaration is keyed by the item and NumeroDocumento "DI123", which
            // Carregar and Excluir both take.
            var importacao = new DfeItemImportacao { DfeItem = item, NumeroDocumento = "DI123", DataRegistroDocumento = new DateTime(2024, 4, 1), LocalDesembaraco = "Santos", UfDesembaraco = UnidadeFederativa.SP, DataDesembaraco = new DateTime(2024, 4, 3), ValorAfrmm = 10, CnpjAdquirente = "", UfAdquirente = UnidadeFederativa.SP, CodigoExportador = "EX1" };
            new DfeItemImportacaoDal(cn).Salvar(importacao);
            var adicaoDal = new DfeItemImportacaoAdicaoDal(cn);
            // The addition belongs to the import object and is keyed by it together with
            // NumeroAdicao 1.
            var adicao = new DfeItemImportacaoAdicao { DfeItemImportacao = importacao, NumeroAdicao = 1, Sequencial = 1, CodigoFabricante = "FAB", ValorDescontoDI = 0 };
            adicaoDal.Salvar(adicao);
            // The second save must update Sequencial to 2 rather than add a second addition.
            adicao.Sequencial = 2;
            adicaoDal.Salvar(adicao);

            var lida = new DfeItemImportacaoDal(cn).Carregar(item, "DI123");
            Assert.Equal(new DateTime(2024, 4, 3), lida.DataDesembaraco);
            Assert.Single(new DfeItemImportacaoDal(cn).Listar(item));
            Assert.Equal(2, adicaoDal.Carregar(importacao, 1).Sequencial);
            Assert.Single(adicaoDal.Listar(importacao));

            // The addition is removed before the import declaration it belongs to.
            adicaoDal.Excluir(importacao, 1);
            Assert.Null(adicaoDal.Carregar(importacao, 1));
            new DfeItemImportacaoDal(cn).Excluir(item, "DI123");
            Assert.Null(new DfeItemImportacaoDal(cn).Carregar(item, "DI123"));
        }

        [Fact]
        public void DfeItemMedicamento_SalvaCarregaListaEExclui()
        {
            using var cn = _db.Abrir();
            var item = NovoItem(cn);
            var dal = new DfeItemMedicamentoDal(cn);
            var medicamento = new DfeItemMedicamento { DfeItem = item, CodigoAnvisa = "1234567890123", ValorMaximoConsumidor = 19.9M, NumeroLote = "LT1", QuantidadeLote = 5, DataFabricacao = new DateTime(2024, 1, 1), DataValidade = new DateTime(2026, 1, 1) };
            // Medicine rows get their own Id, and the expiry date must come back as the same
            // DateTime.
            dal.Salvar(medicamento);
            Assert.True(medicamento.Id > 0);
            Assert.Equal(new DateTime(2026, 1, 1), dal.Carregar(medicamento.Id).DataValidade);
            Assert.Single(dal.Listar(item));
            dal.Excluir(medicamento.Id);
            Assert.Null(dal.Carregar(medicamento.Id));
        }

        [Fact]
        public void DfeItemRastro_SalvaDoisLotesListaEExclui()
        {
            using var cn = _db.Abrir();
            var item = NovoItem(cn);
            var dal = new DfeItemRastroDal(cn);
            // Two lots on the same item, keyed by item and lot number.
            dal.Salvar(new DfeItemRastro { DfeItem = item, NumeroLote = "A", QuantidadeLote = 1, DataFabricacao = new DateTime(2024, 2, 1), DataValidade = new DateTime(2025, 2, 1) });
            dal.Salvar(new DfeItemRastro { DfeItem = item, NumeroLote = "B", QuantidadeLote = 2, DataFabricacao = new DateTime(2024, 2, 1), DataValidade = new DateTime(2025, 2, 1) });
            // The test does not rely on any order from Listar, so the lot numbers are sorted
            // before comparing.
            Assert.Equal(new[] { "A", "B" }, dal.Listar(item).Select(r => r.NumeroLote).OrderBy(l => l).ToArray());
            Assert.NotNull(dal.Carregar(item, "A"));
            Assert.Equal(2, dal.Carregar(item, "B").QuantidadeLote);
            // Deleting lot A by item and lot must leave only lot B.
            dal.Excluir(item, "A");
            Assert.Equal("B", Assert.Single(dal.Listar(item)).NumeroLote);
        }

        [Fact]
        public void DfeItemVeiculoNovo_SalvaCarregaEExclui()
        {
            using var cn = _db.Abrir();
            var item = NovoItem(cn);
            var dal = new DfeItemVeiculoNovoDal(cn);
            // The chassis is stored as text and the model year as a number; both are checked on
            // load.
            dal.Salvar(new DfeItemVeiculoNovo { DfeItem = item, Chassi = "9BWZZZ377VT004251", CodigoCor = "01", DescricaoCor = "BRANCO", AnoModelo = 2025, AnoFabricacao = 2024, CapacidadeLotacao = 5, PesoBruto = 1200 });
            var lido = dal.Carregar(item);
            Assert.Equal("9BWZZZ377VT004251", lido.Chassi);
            Assert.Equal(2025, lido.AnoModelo);
            dal.Excluir(item);
            Assert.Null(dal.Carregar(item));
        }
    }
}
