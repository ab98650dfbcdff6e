/*
 * Round-trip tests for the NF-e header and the tables that hang off it. Each test either builds a
 * header through BaseAD.NovaDfe or works on a standalone table, saves through a DAL, and reloads
 * through Carregar or Listar. Most tests then delete and check that Carregar returns null. Child
 * rows such as duplicates, deductions, payment details and volumes are saved after their parent
 * and deleted before it. Several tests save the same key twice and use Assert.Single to show that
 * Salvar updates rather than duplicates. The inutilização, NSU, numbering and XML tests leave
 * their rows in place, so their checks filter by a fresh key from Chave, use Contains, or rely on
 * Salvar overwriting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Xunit;

namespace Lorlaren.Core.Tests
{
    /// <summary>The NF-e header (dfe) and every table keyed by it, plus numbering, voided ranges, NSU queries, events and stored XML.</summary>
    [Collection("Database")]
    public sealed class DalTests_Dfe
    {
        readonly DatabaseFixture _db;
        public DalTests_Dfe(DatabaseFixture db) { _db = db; BaseAD.Preparar(db); }

        /// <summary>
        /// Builds a 44-character key from the fixed two-character prefix and the current tick
        /// count, left-padded with zeros to 42 digits. For example, 638500000000000000 (18 digits)
        /// becomes 24 zeros followed by those digits. A long has at most 19 digits, so Substring(0,
        /// 42) always keeps the whole padded string. Two calls within the same tick return the same
        /// key.
        /// </summary>
        static string Chave() => "35" + DateTime.Now.Ticks.ToString().PadLeft(42, '0').Substring(0, 42);

        [Fact]
        public void Dfe_SalvaAtualizaCamposCarregaCompletaListaEExclui()
        {
            using var cn = _db.Abrir();
            var dfe = BaseAD.NovaDfe(cn, false);
            Assert.True(dfe.Id > 0);
            // The totals row is saved first because both the Completa load and the Grade listing
            // below read Totais.
            new DfeTotalDal(cn).Salvar(new DfeTotal { Dfe = dfe, IcmsTotal = new DfeTotalIcms { ProdutosValor = 35, TotalValor = 35 }, IbsCbsTotal = new DfeTotalIbsCbs(), Total2 = 35 });
            var dal = new DfeDal(cn);
            dfe.ChaveAcesso = Chave();
            // The key, session number and protocol are written through their own DAL methods after
            // the header exists, and the Completa reload checks each one.
            dal.SalvarChave(dfe);
            dfe.NumeroSessao = 42;
            dal.SalvarNumeroSessao(dfe);
            dfe.ProtocoloEmissao = "135240000000001";
            dal.DefinirStatus(dfe);
            // Only the romaneio Id is linked. No romaneio row is saved, and the reload reads just
            // that Id back.
            dal.LinkarRomaneio(dfe, new RomaneioEntrega { Id = 987654 });

            var lida = dal.Carregar(dfe.Id, CargaBusca.Completa);
            Assert.Equal(dfe.ChaveAcesso, lida.ChaveAcesso);
            Assert.Equal(42, lida.NumeroSessao);
            Assert.Equal("135240000000001", lida.ProtocoloEmissao);
            Assert.Equal(987654, lida.RomaneioEntrega.Id);
            // Compared as Unix seconds, so a sub-second difference after the database round trip
            // does not fail the test.
            Assert.Equal(dfe.DataHoraEmissao.ToUnixTimeSeconds(), lida.DataHoraEmissao.ToUnixTimeSeconds());
            Assert.Equal(35, lida.Totais.IcmsTotal.TotalValor);
            // No items were saved, so the Completa load is expected to give an empty, non-null
            // Itens list.
            Assert.Empty(lida.Itens);

            // The Grade listing is expected to bring in the emitter, the nature of operation and
            // the totals. Single requires this number to be unique among the company's headers.
            var listada = Assert.Single(dal.Listar(false, BaseAD.Empresa, numero: dfe.Numero, carga: CargaBusca.Grade));
            Assert.Equal("Pessoa Base AD", listada.Emitente.RazaoSocial);
            Assert.Equal("Natureza Base AD", listada.NaturezaOperacao.Nome);
            Assert.Equal(35, listada.Totais.IcmsTotal.ProdutosValor);
            // No transport document was linked to this header, so HasConhecimento stays false.
            Assert.False(listada.HasConhecimento);
            // The key, romaneio and isEntradaEstoque: false filters must all hold for this one
            // header, which has no stock-entry row.
            Assert.Single(dal.Listar(false, BaseAD.Empresa, chave: dfe.ChaveAcesso, romaneio: new RomaneioEntrega { Id = 987654 }, isEntradaEstoque: false, carga: CargaBusca.Simples));

            // The totals row is deleted before the header, the same child-first order every test
            // here uses.
            new DfeTotalDal(cn).Excluir(dfe);
            dal.Excluir(dfe.Id);
            Assert.Null(dal.Carregar(dfe.Id, CargaBusca.Simples));
        }

        [Fact]
        public void DfeCana_DeducaoEFornecimentoDiario_SalvaCarregaListaEExclui()
        {
            using var cn = _db.Abrir();
            var dfe = BaseAD.NovaDfe(cn);
            // The cane row is saved before the deductions and daily supplies of the same header.
            // Assigning DadosCana afterwards only changes the in-memory object.
            var cana = new DfeCana { Dfe = dfe, Safra = "2024/2025", ReferenciaMesAno = "05/2024" };
            new DfeCanaDal(cn).Salvar(cana);
            dfe.DadosCana = cana;
            var deducaoDal = new DfeCanaDeducaoDal(cn);
            // The figures agree: 100 supplied minus 5 deducted gives the 95 net that is checked
            // later.
            var deducao = new DfeCanaDeducao { Dfe = dfe, Descricao = "taxa", ValorDeducao = 5, ValorFornecimentos = 100, ValorTotalDeducao = 5, ValorLiquidoFornecimento = 95 };
            deducaoDal.Salvar(deducao);
            Assert.True(deducao.Id > 0);
            var diarioDal = new DfeCanaFornecimentoDiarioDal(cn);
            var diario = new DfeCanaFornecimentoDiario { Dfe = dfe, Dia = 3, Quantidade = 12.5M, QuantidadeTotalMes = 12.5M, QuantidadeTotalAnterior = 0, QuantidadeTotalGeral = 12.5M };
            diarioDal.Salvar(diario);
            // Daily supply rows are keyed by header and day, so the second Salvar for day 3 is
            // expected to overwrite 12.5 with 13, and the listings below still hold one row.
            diario.Quantidade = 13;
            diarioDal.Salvar(diario);

            var lida = new DfeCanaDal(cn).Carregar(dfe, CargaBusca.Completa);
            Assert.Equal("05/2024", lida.ReferenciaMesAno);
            Assert.Equal(deducao.Id, Assert.Single(lida.Deducoes).Id);
            Assert.Equal(13, Assert.Single(lida.FornecimentoDiario).Quantidade);
            Assert.Equal(95, deducaoDal.Carregar(deducao.Id).ValorLiquidoFornecimento);
            // Carregar takes the cane object and the day, while Excluir below takes the header and
            // the day.
            Assert.Equal(13, diarioDal.Carregar(cana, 3).Quantidade);
            Assert.Single(deducaoDal.Listar(cana));
            Assert.Single(diarioDal.Listar(cana));

            deducaoDal.Excluir(deducao.Id);
            diarioDal.Excluir(dfe, 3);
            // The deduction and the day-3 supply are removed before the cane row itself.
            new DfeCanaDal(cn).Excluir(dfe);
            Assert.Null(new DfeCanaDal(cn).Carregar(dfe, CargaBusca.Simples));
            // The deduction was deleted by Id above, so this confirms that delete too.
            Assert.Null(deducaoDal.Carregar(deducao.Id));
        }

        [Fact]
        public void DfeCobranca_ComDuplicatas_SalvaCarregaListaEExclui()
        {
            using var cn = _db.Abrir();
            var dfe = BaseAD.NovaDfe(cn);
            var cobranca = new DfeCobranca { Dfe = dfe, NumeroFatura = "F-1", ValorOriginal = 100, ValorDesconto = 10, ValorLiquido = 90 };
            new DfeCobrancaDal(cn).Salvar(cobranca);
            var duplicataDal = new DfeCobrancaDuplicataDal(cn);
            // The due date is a date-only value 28 days ahead and is compared exactly on reload.
            var duplicata = new DfeCobrancaDuplicata { Dfe = dfe, NumeroDuplicata = "001", Vencimento = DateTime.Today.AddDays(28), Valor = 90 };
            duplicataDal.Salvar(duplicata);
            Assert.True(duplicata.Id > 0);

            // The Completa load is expected to fill Duplicatas from the duplicate table.
            var lida = new DfeCobrancaDal(cn).Carregar(dfe, CargaBusca.Completa);
            Assert.Equal(90, lida.ValorLiquido);
            Assert.Equal(DateTime.Today.AddDays(28), Assert.Single(lida.Duplicatas).Vencimento);
            Assert.Equal("001", duplicataDal.Carregar(duplicata.Id).NumeroDuplicata);
            Assert.Single(duplicataDal.Listar(cobranca));

            // The duplicate is deleted before its invoice row.
            duplicataDal.Excluir(duplicata.Id);
            new DfeCobrancaDal(cn).Excluir(dfe);
            Assert.Null(new DfeCobrancaDal(cn).Carregar(dfe, CargaBusca.Simples));
        }

        [Fact]
        public void DfeCompra_SalvaCarregaEExclui()
        {
            using var cn = _db.Abrir();
            var dfe = BaseAD.NovaDfe(cn);
            var dal = new DfeCompraDal(cn);
            // Contrato is saved as null and is expected back as an empty string, not null.
            dal.Salvar(new DfeCompra { Dfe = dfe, NotaEmpenho = "NE1", NumeroPedido = "P77", Contrato = null });
            var lida = dal.Carregar(dfe);
            Assert.Equal("P77", lida.NumeroPedido);
            Assert.Equal("", lida.Contrato);
            dal.Excluir(dfe);
            Assert.Null(dal.Carregar(dfe));
        }

        [Fact]
        public void DfeConhecimentoTransporte_LigaCarregaListaEExclui()
        {
            using var cn = _db.Abrir();
            var dfe = BaseAD.NovaDfe(cn, false);
            // DalTests_Conhecimento.Novo creates the linked record. The link row is keyed by the
            // header and that record together, as Carregar and Excluir show.
            var conhecimento = DalTests_Conhecimento.Novo(cn);
            var dal = new DfeConhecimentoTransporteDal(cn);
            dal.Salvar(new DfeConhecimentoTransporte { Dfe = dfe, Conhecimento = conhecimento, Valor = 40 });
            Assert.Equal(40, dal.Carregar(dfe, conhecimento).Valor);
            Assert.Single(dal.Listar(conhecimento: conhecimento));
            // The header still lists by number while the link is present.
            Assert.True(Assert.Single(new DfeDal(cn).Listar(false, BaseAD.Empresa, numero: dfe.Numero, carga: CargaBusca.Simples)).Id == dfe.Id);
            dal.Excluir(dfe, conhecimento);
            Assert.Null(dal.Carregar(dfe, conhecimento));
        }

        [Fact]
        public void DfeDoctoReferenciado_SalvaNotaFiscalCarregaListaEExclui()
        {
            using var cn = _db.Abrir();
            var dfe = BaseAD.NovaDfe(cn);
            var dal = new DfeDoctoReferenciadoDal(cn);
            var docto = new DfeDoctoReferenciado { Dfe = dfe, ModeloReferenciado = DfeModeloDoctoReferenciado.NotaFiscal, NotaFiscal = new DfeDoctoReferenciadoNotaFiscal { Uf = "SP", AnoMes = "2405", Cnpj = "11222333000181", Modelo = "01", Serie = 1, Numero = 321 } };
            dal.Salvar(docto);
            Assert.True(docto.Id > 0);
            var lido = dal.Carregar(docto.Id);
            Assert.Equal(DfeModeloDoctoReferenciado.NotaFiscal, lido.ModeloReferenciado);
            Assert.Equal(321, lido.NotaFiscal.Numero);
            Assert.Single(dal.Listar(dfe));
            dal.Excluir(docto.Id);
            Assert.Null(dal.Carregar(docto.Id));
        }

        [Fact]
        public void DfeEndereco_SalvaRegravaCarregaListaEExclui()
        {
            using var cn = _db.Abrir();
            var dfe = BaseAD.NovaDfe(cn);
            var dal = new DfeEnderecoDal(cn);
            // Address rows are keyed by header and Tipo. The city is only referenced, and it comes
            // from the fixture.
            var endereco = new DfeEndereco { Dfe = dfe, Tipo = DfeEnderecoTipo.Entrega, Cnpj = "22333444000181", RazaoSocial = "Obra", Endereco = new Endereco { Logradouro = "Rua A", Numero = "10", Bairro = "Centro", Cep = "01001000", Cidade = BaseAD.Cidade } };
            dal.Salvar(endereco);
            // Changing the number and saving again is expected to update the delivery address in
            // place, so Listar still holds one row.
            endereco.Endereco.Numero = "12";
            dal.Salvar(endereco);
            var lido = dal.Carregar(dfe, DfeEnderecoTipo.Entrega);
            Assert.Equal("12", lido.Endereco.Numero);
            // The city name comes from the fixture, so the load is expected to resolve the city
            // reference.
            Assert.Equal("Cidade Base AD", lido.Endereco.Cidade.Nome);
            Assert.Single(dal.Listar(dfe));
            dal.Excluir(dfe, DfeEnderecoTipo.Entrega);
            // This call passes CargaBusca.Simples, while the load above used the overload without
            // it.
            Assert.Null(dal.Carregar(dfe, DfeEnderecoTipo.Entrega, CargaBusca.Simples));
        }

        [Fact]
        public void DfeEntradaEstoque_SalvaCarregaFiltraAListaEExclui()
        {
            using var cn = _db.Abrir();
            var dfe = BaseAD.NovaDfe(cn, false);
            var dal = new DfeEntradaEstoqueDal(cn);
            dal.Salvar(new DfeEntradaEstoque { Dfe = dfe, Observacao = "conferido" });
            Assert.Equal("conferido", dal.Carregar(dfe).Observacao);
            // With a stock-entry row present, the isEntradaEstoque: true filter is expected to
            // return the header.
            Assert.Single(new DfeDal(cn).Listar(false, BaseAD.Empresa, numero: dfe.Numero, isEntradaEstoque: true, carga: CargaBusca.Simples));
            dal.Excluir(dfe);
            Assert.Null(dal.Carregar(dfe));
        }

        [Fact]
        public void DfeEvento_SalvaPelaChaveCarregaListaEExclui()
        {
            using var cn = _db.Abrir();
            var dal = new DfeEventoDal(cn);
            string chaveDfe = Chave();
            // The event key embeds the fresh access key, so each run gets a new one. Events are
            // stored and found by this string key rather than by a numeric Id.
            var evento = new DfeEvento { ChaveEvento = "ID110111" + chaveDfe + "01", ChaveDfe = chaveDfe, TipoEvento = 110111, DataHora = DateTimeOffset.Now, Motivo = "cancelamento" };
            dal.Salvar(evento);
            // Saving the same ChaveEvento again is expected to replace the reason, as Carregar
            // shows.
            evento.Motivo = "cancelamento por erro";
            dal.Salvar(evento);
            Assert.Equal("cancelamento por erro", dal.Carregar(evento.ChaveEvento).Motivo);
            // Events are listed by the document's access key.
            Assert.Equal(110111, Assert.Single(dal.Listar(chaveDfe)).TipoEvento);
            dal.Excluir(evento.ChaveEvento);
            Assert.Null(dal.Carregar(evento.ChaveEvento));
        }

        [Fact]
        public void DfeExportacao_SalvaCarregaEExclui()
        {
            using var cn = _db.Abrir();
            var dfe = BaseAD.NovaDfe(cn);
            var dal = new DfeExportacaoDal(cn);
            dal.Salvar(new DfeExportacao { Dfe = dfe, UfSaida = UnidadeFederativa.SP, LocalEmbarque = "Porto de Santos", LocalDespacho = "Santos" });
            var lida = dal.Carregar(dfe);
            Assert.Equal(UnidadeFederativa.SP, lida.UfSaida);
            Assert.Equal("Porto de Santos", lida.LocalEmbarque);
            dal.Excluir(dfe);
            Assert.Null(dal.Carregar(dfe));
        }

        [Fact]
        public void DfeFatura_LigaUmaVezListaNosDoisSentidosEDesliga()
        {
            using var cn = _db.Abrir();
            var dfe = BaseAD.NovaDfe(cn, false);
            var dal = new DfeFaturaDal(cn);
            // Linking the same header and invoice twice must leave one link, as the Single below
            // checks.
            dal.Salvar(dfe, BaseAD.Fatura);
            dal.Salvar(dfe, BaseAD.Fatura);
            Assert.Equal(BaseAD.Fatura.Id, Assert.Single(dal.Listar(dfe, false)).Id);
            // BaseAD.Fatura is shared with other tests, so only the presence of this header is
            // checked.
            Assert.Contains(dal.Listar(BaseAD.Fatura), d => d.Id == dfe.Id);
            dal.Excluir(dfe, BaseAD.Fatura);
            Assert.Empty(dal.Listar(dfe, false));
        }

        [Fact]
        public void DfeInutilizacao_SalvaCarregaELista()
        {
            using var cn = _db.Abrir();
            var dal = new DfeInutilizacaoDal(cn);
            // The range 10 to 15 is stored as given, and only NumeroFinal is checked on reload.
            var inutilizacao = new DfeInutilizacao { IdEmpresa = BaseAD.Empresa2.Id, DataHora = DateTimeOffset.Now, ChaveAcesso = "ID3524", Modelo = DfeModelo.NFCe, Ano = 24, Serie = 2, NumeroInicial = 10, NumeroFinal = 15, Justificativa = "falha na numeração do sistema" };
            dal.Salvar(inutilizacao);
            Assert.True(inutilizacao.Id > 0);
            Assert.Equal(15, dal.Carregar(inutilizacao.Id).NumeroFinal);
            // The window of one hour either side of now covers the DataHora just set. Contains is
            // used because earlier rows stay in the table.
            Assert.Contains(dal.Listar(BaseAD.Empresa2, DfeModelo.NFCe, DateTimeOffset.Now.AddHours(-1), DateTimeOffset.Now.AddHours(1)), i => i.Id == inutilizacao.Id);
        }

        [Fact]
        public void DfeNfeNsu_SalvaListaIgnoraEDaOUltimoDaEmpresa()
        {
            using var cn = _db.Abrir();
            var dal = new DfeNfeNsuDal(cn);
            // When the company has no NSU yet, Ultimo returns null and counting starts at 0, so
            // the new row gets NSU 1.
            long ultimo = dal.Ultimo(BaseAD.Empresa)?.Nsu ?? 0;
            string chave = Chave();
            var nsu = new DfeNfeNsu { IdEmpresa = BaseAD.Empresa.Id, Nsu = ultimo + 1, DataHoraConsulta = DateTimeOffset.Now, IsNfe = true, EmitenteCnpj = "22333444000181", EmienteRazaoSocial = "Fornecedor", NfeChave = chave, NfeNumero = 77, NfeEmissao = DateTimeOffset.Now, NfeValor = 10.5M, NfeSituacao = DfeNsuSituacao.Transmitido };
            dal.Salvar(nsu);
            Assert.True(nsu.Id > 0);
            // Listing by the fresh key and the company is expected to find just this row, which is
            // not ignored by default.
            var lido = Assert.Single(dal.Listar(chave, BaseAD.Empresa));
            Assert.Equal(77, lido.NfeNumero);
            Assert.False(lido.IsIgnorado);
            nsu.IsIgnorado = true;
            // IsIgnorado is set on the object first, and IgnorarNsu is expected to store that
            // flag.
            dal.IgnorarNsu(nsu);
            // Listar without a company still finds the row by its key.
            Assert.True(Assert.Single(dal.Listar(chave)).IsIgnorado);
            // An ignored NSU still counts as the company's last one.
            Assert.Equal(ultimo + 1, dal.Ultimo(BaseAD.Empresa).Nsu);
        }

        [Fact]
        public void DfeNfeNsu_ListaSoASituacaoPedida()
        {
            using var cn = _db.Abrir();
            var dal = new DfeNfeNsuDal(cn);
            string chave = Chave();
            // Uses Empresa2, whose NSU sequence is separate from the test above, and derives the
            // next NSU the same way.
            dal.Salvar(new DfeNfeNsu { IdEmpresa = BaseAD.Empresa2.Id, Nsu = (dal.Ultimo(BaseAD.Empresa2)?.Nsu ?? 0) + 1, DataHoraConsulta = DateTimeOffset.Now, IsNfe = true, NfeChave = chave, NfeSituacao = DfeNsuSituacao.Transmitido });
            Assert.Single(dal.Listar(chave, situacao: DfeNsuSituacao.Transmitido));
            // The situation filter must leave out the transmitted row when cancelled ones are
            // asked for.
            Assert.Empty(dal.Listar(chave, situacao: DfeNsuSituacao.Cancelado));
        }

        [Fact]
        public void DfeNumeracao_GuardaONumeroAtualPorModeloESerie()
        {
            using var cn = _db.Abrir();
            var dal = new DfeNumeracaoDal(cn);
            dal.Salvar(new DfeNumeracao { IdEmpresa = BaseAD.Empresa2.Id, Modelo = DfeModelo.NFCe, Serie = 3, Numero = 100 });
            // Both saves share company, model and series. The second is expected to overwrite the
            // first, so Carregar gives 101 and the listing holds one NFC-e entry even across runs.
            dal.Salvar(new DfeNumeracao { IdEmpresa = BaseAD.Empresa2.Id, Modelo = DfeModelo.NFCe, Serie = 3, Numero = 101 });
            // Carregar takes no series; the series comes back from the stored row.
            var numeracao = dal.Carregar(BaseAD.Empresa2, DfeModelo.NFCe);
            Assert.Equal(3, numeracao.Serie);
            Assert.Equal(101, numeracao.Numero);
            Assert.Single(dal.Listar(BaseAD.Empresa2), n => n.Modelo == DfeModelo.NFCe);
        }

        [Fact]
        public void DfePagamento_ComDetalhe_SalvaCarregaListaEExclui()
        {
            using var cn = _db.Abrir();
            var dfe = BaseAD.NovaDfe(cn);
            // Detalhes starts empty. Details are saved separately through their own DAL and are
            // picked up by the Completa load.
            var pagamento = new DfePagamento { Dfe = dfe, Troco = 2.5M, Detalhes = new List<DfePagamentoDetalhe>() };
            new DfePagamentoDal(cn).Salvar(pagamento);
            var detalheDal = new DfePagamentoDetalheDal(cn);
            var detalhe = new DfePagamentoDetalhe { Dfe = dfe, TipoPagamento = DfeIndicadorPagamentoDetalhePagamento.Vista, FormaPagamento = DfeFormaPagamento.CartaoCredito, ValorPagamento = 50 };
            // DadosCartao is used without being assigned, so a new detail is expected to create
            // it.
            detalhe.DadosCartao.IntegradoAutomacao = true;
            detalhe.DadosCartao.CnpjCredenciadora = "01027058000191";
            detalhe.DadosCartao.CodigoAutorizacao = "A1";
            detalheDal.Salvar(detalhe);
            Assert.True(detalhe.Id > 0);

            var lido = new DfePagamentoDal(cn).Carregar(dfe, CargaBusca.Completa);
            Assert.Equal(2.5M, lido.Troco);
            var lidoDetalhe = Assert.Single(lido.Detalhes);
            Assert.Equal(DfeFormaPagamento.CartaoCredito, lidoDetalhe.FormaPagamento);
            Assert.True(lidoDetalhe.DadosCartao.IntegradoAutomacao);
            // Loading a single detail is expected to include the card data as well.
            Assert.Equal("A1", detalheDal.Carregar(detalhe.Id).DadosCartao.CodigoAutorizacao);
            Assert.Single(detalheDal.Listar(pagamento));

            // The detail is deleted before the payment row.
            detalheDal.Excluir(detalhe.Id);
            new DfePagamentoDal(cn).Excluir(dfe);
            Assert.Null(new DfePagamentoDal(cn).Carregar(dfe, CargaBusca.Simples));
        }

        [Fact]
        public void DfeTotal_SalvaComIssqnERetencoesCarregaEExclui()
        {
            using var cn = _db.Abrir();
            var dfe = BaseAD.NovaDfe(cn);
            var dal = new DfeTotalDal(cn);
            // Only the ICMS and IBS/CBS parts are set on the first save.
            var total = new DfeTotal { Dfe = dfe, IcmsTotal = new DfeTotalIcms { ProdutosValor = 100, IcmsBaseCalculo = 100, IcmsValor = 18, TotalValor = 100 }, IbsCbsTotal = new DfeTotalIbsCbs { CbsValor = 0.9M }, IcmsDestacado = 18, Total2 = 100 };
            dal.Salvar(total);
            var lido = dal.Carregar(dfe);
            Assert.Equal(18, lido.IcmsTotal.IcmsValor);
            Assert.Equal(0.9M, lido.IbsCbsTotal.CbsValor);
            // Parts left null on save are expected to load as null, not as empty objects.
            Assert.Null(lido.IssqnTotal);
            Assert.Null(lido.RetencoesTotal);

            total.IssqnTotal = new DfeTotalIssqn { DataCompetencia = new DateTime(2024, 5, 1), ServicoValor = 30, IssValor = 1.5M };
            total.RetencoesTotal = new DfeTotalRetTrib { IrrfRetidoValor = 4 };
            // Saving again with the ISSQN and withholding parts added is expected to update the
            // existing totals row, so both parts now load.
            dal.Salvar(total);
            lido = dal.Carregar(dfe);
            Assert.Equal(new DateTime(2024, 5, 1), lido.IssqnTotal.DataCompetencia);
            Assert.Equal(1.5M, lido.IssqnTotal.IssValor);
            Assert.Equal(4, lido.RetencoesTotal.IrrfRetidoValor);

            dal.Excluir(dfe);
            Assert.Null(dal.Carregar(dfe));
        }

        [Fact]
        public void DfeTotal_IssqnSemRegimeVoltaSemRegime()
        {
            using var cn = _db.Abrir();
            var dfe = BaseAD.NovaDfe(cn);
            var dal = new DfeTotalDal(cn);
            dal.Salvar(new DfeTotal { Dfe = dfe, IcmsTotal = new DfeTotalIcms(), IbsCbsTotal = new DfeTotalIbsCbs(), IssqnTotal = new DfeTotalIssqn { ServicoValor = 30 } });
            var lido = dal.Carregar(dfe).IssqnTotal;
            Assert.Equal(30, lido.ServicoValor);
            // A null special-regime code is expected to stay null through the round trip rather
            // than turn into a default value.
            Assert.Null(lido.CodigoRegimeEspecial);
        }

        [Fact]
        public void DfeTransporte_ComVolume_SalvaCarregaListaEExclui()
        {
            using var cn = _db.Abrir();
            var dfe = BaseAD.NovaDfe(cn);
            // The carrier is the fixture's person, and its Id and VeiculoUf are checked on reload.
            var transporte = new DfeTransporte { Dfe = dfe, Modalidade = DfeModalidadeFrete.DestinatarioFOB, Transportadora = BaseAD.Pessoa, VeiculoPlaca = "ABC1D23", VeiculoUf = UnidadeFederativa.SP, VeiculoRntrc = "123", Volumes = new List<DfeTransporteVolume>() };
            new DfeTransporteDal(cn).Salvar(transporte);
            var volumeDal = new DfeTransporteVolumeDal(cn);
            // Marca is left null; only the species and the count are checked.
            var volume = new DfeTransporteVolume { Dfe = dfe, QuantidadeVolumes = 3, Especie = "CAIXA", Marca = null, PesoLiquido = 10, PesoBruto = 11 };
            volumeDal.Salvar(volume);
            Assert.True(volume.Id > 0);

            var lido = new DfeTransporteDal(cn).Carregar(dfe, CargaBusca.Completa);
            Assert.Equal(UnidadeFederativa.SP, lido.VeiculoUf);
            Assert.Equal(BaseAD.Pessoa.Id, lido.Transportadora.Id);
            Assert.Equal(3, Assert.Single(lido.Volumes).QuantidadeVolumes);
            Assert.Equal("CAIXA", volumeDal.Carregar(volume.Id).Especie);
            Assert.Single(volumeDal.Listar(transporte));

            volumeDal.Excluir(volume.Id);
            new DfeTransporteDal(cn).Excluir(dfe);
            Assert.Null(new DfeTransporteDal(cn).Carregar(dfe, CargaBusca.Simples));
        }

        [Fact]
        public void DfeXml_GuardaVersoesPelaChaveListaEMarcaExportado()
        {
            using var cn = _db.Abrir();
            var dal = new DfeXmlDal(cn);
            string chave = Chave();
            var primeiro = new DfeXml { EmissaoPropria = true, ChaveAcesso = chave, XmlBytes = Encoding.UTF8.GetBytes("<nfe>1</nfe>") };
            dal.Salvar(primeiro);
            var segundo = new DfeXml { EmissaoPropria = true, ChaveAcesso = chave, XmlBytes = Encoding.UTF8.GetBytes("<nfe>2</nfe>") };
            dal.Salvar(segundo);
            // Saving the same key twice keeps both versions, each with its own increasing Id.
            Assert.True(segundo.Id > primeiro.Id);
            Assert.Equal("<nfe>1</nfe>", Encoding.UTF8.GetString(dal.Carregar(primeiro.Id).XmlBytes));
            // Loading by key is expected to return the newest version, the one with the higher Id.
            Assert.Equal(segundo.Id, dal.Carregar(chave).Id);
            // Both versions are listed for the key when filtered as own emissions.
            Assert.Equal(2, dal.Listar(chave, emissaopropria: true).Count);
            // A newly saved XML is expected to be listed as not exported.
            Assert.Contains(dal.ListarNaoExportado(0), x => x.Id == primeiro.Id);
            // After MarcarExportado with true, the first version drops out of that list.
            dal.MarcarExportado(primeiro.Id, true);
            Assert.DoesNotContain(dal.ListarNaoExportado(0), x => x.Id == primeiro.Id);
        }
    }
}
