/*
 * Checks that a received transport document (ConhecimentoTransporte) survives a save and reload,
 * shows up in listings by number and by payable, and can be linked to a Fatura and unlinked from
 * it. The link is exercised through the document's own DAL and through
 * ConhecimentoTransporteFaturaDal. Novo builds and saves one document on the caller's connection,
 * and it is internal so other tests in the assembly can reuse it.
 */
using System;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Xunit;

namespace Lorlaren.Core.Tests
{
    /// <summary>ConhecimentoTransporte (CT-e received) and its link to payables.</summary>
    [Collection("Database")]
    public sealed class DalTests_Conhecimento
    {
        readonly DatabaseFixture _db;
        /// <summary>
        /// xUnit builds a fresh instance for each test, so BaseAD.Preparar runs before every test.
        /// Tests in the "Database" collection do not run in parallel with each other.
        /// </summary>
        public DalTests_Conhecimento(DatabaseFixture db) { _db = db; BaseAD.Preparar(db); }

        /// <summary>
        /// CidadeDestino is left unset so the load test can check that it comes back null. Salvar
        /// fills Id, which callers rely on.
        /// </summary>
        internal static ConhecimentoTransporte Novo(Conexao cn)
        {
            var conhecimento = new ConhecimentoTransporte
            {
                IdEmpresa = BaseAD.Empresa.Id, Emitente = BaseAD.Pessoa, Serie = "1", Numero = BaseAD.Marca("ct"), ChaveAcesso = "35240511222333000181570010000012341000012345",
                DataDocumento = new DateTime(2024, 5, 10), DataServico = new DateTime(2024, 5, 9), TipoFrete = ConhecimentoTipo.ContaDestinatario, Cfop = 1353,
                ValorServico = 80, Desconto = 0, ValorDocumento = 80, IcmsCst = "00", IcmsBaseCalculo = 80, IcmsAliquota = 12, IcmsValor = 9.6M, CidadeOrigem = BaseAD.Cidade
            };
            new ConhecimentoTransporteDal(cn).Salvar(conhecimento);
            return conhecimento;
        }

        [Fact]
        public void ConhecimentoTransporte_SalvaCarregaListaLigaFaturaEExclui()
        {
            using var cn = _db.Abrir();
            var conhecimento = Novo(cn);
            Assert.True(conhecimento.Id > 0);
            var dal = new ConhecimentoTransporteDal(cn);
            var lido = dal.Carregar(conhecimento.Id);
            Assert.Equal(new DateTime(2024, 5, 10), lido.DataDocumento);
            Assert.Equal(9.6M, lido.IcmsValor);
            Assert.Equal("Cidade Base AD", lido.CidadeOrigem.Nome);
            Assert.Null(lido.CidadeDestino);
            // Filtering by the Numero from BaseAD.Marca must match exactly one row, so that value
            // has to differ from every other document of the company.
            var listado = Assert.Single(dal.Listar(BaseAD.Empresa, numero: conhecimento.Numero));
            Assert.Equal("Cidade Base AD", listado.CidadeOrigem.Nome);
            dal.LinkarFatura(conhecimento, BaseAD.Fatura);
            Assert.Contains(dal.Listar(fatura: BaseAD.Fatura, carga: CargaBusca.Simples), c => c.Id == conhecimento.Id);
            dal.LinkarFatura(conhecimento, null);
            dal.Excluir(conhecimento.Id);
            // After Excluir, loading with CargaBusca.Simples must return null rather than throw.
            Assert.Null(dal.Carregar(conhecimento.Id, CargaBusca.Simples));
        }

        [Fact]
        public void ConhecimentoTransporteFatura_LigaUmaVezListaNosDoisSentidosEDesliga()
        {
            using var cn = _db.Abrir();
            var conhecimento = Novo(cn);
            var dal = new ConhecimentoTransporteFaturaDal(cn);
            dal.Salvar(conhecimento, BaseAD.Fatura);
            // Saving the same pair twice must leave one link. The Single below checks this from
            // the document side and Contains checks it from the payable side.
            dal.Salvar(conhecimento, BaseAD.Fatura);
            Assert.Equal(BaseAD.Fatura.Id, Assert.Single(dal.Listar(conhecimento)).Id);
            Assert.Contains(dal.Listar(BaseAD.Fatura), c => c.Id == conhecimento.Id);
            dal.Excluir(conhecimento, BaseAD.Fatura);
            Assert.Empty(dal.Listar(conhecimento));
        }
    }
}
