/*
 * Exercises FaturaBll, PessoaCreditoBll, VendaBll and the Validar methods of Fatura and
 * CondicaoPagamento against the shared database. Each business call is wrapped in a
 * StartTransaction/Commit pair on one Conexao, and RollBack follows a call that is expected to
 * throw. NovaFatura supplies a receivable of a given value built from the fixture's company,
 * client, collection form and chart of accounts. It gives each invoice a unique document so saved
 * rows never collide. The permission test adds a level to the logged-in session user and removes
 * it in a finally block, because Sessao.Current is shared with the other tests of the collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Xunit;

namespace Lorlaren.Business.Tests
{
    /// <summary>Accounts receivable/payable and payment conditions, through the calls of Fatura_ViewModel and CondicaoPagamento_ViewModel.</summary>
    [Collection("Database")]
    public sealed class FaturaTests
    {
        readonly DatabaseFixture _db;
        public FaturaTests(DatabaseFixture db) { _db = db; }

        /// <summary>
        /// Builds an unsaved receivable due in 30 days as installment 1, and every call gets a new
        /// unique Documento.
        /// </summary>
        Fatura NovaFatura(decimal valor) => new Fatura
        {
            Tipo = FaturaTipo.ContasReceber, IdEmpresa = _db.Empresa.Id, Pessoa = _db.Cliente, Lancamento = DateTimeOffset.Now,
            Vencimento = DateTime.Today.AddDays(30), FormaCobranca = _db.Forma, PlanoConta = _db.Plano,
            Documento = DatabaseFixture.Unico("DOC"), Parcela = 1, Valor = valor,
        };

        [Fact]
        public void FaturaBll_Salvar_BaixaQuandoNadaFicaEmAbertoEDepoisNaoAltera()
        {
            using var cx = new Conexao();
            var fatura = NovaFatura(100);
            // Validated before the first save, since a valid invoice is the starting point for the
            // saves below.
            fatura.Validar();
            cx.StartTransaction();
            FaturaBll.Salvar(fatura, cx);
            cx.Commit();
            Assert.False(new FaturaDal(cx).Carregar(fatura.Id).Baixado);

            // A discount of the whole value leaves nothing open: the invoice is settled now.
            fatura.Desconto = 100;
            cx.StartTransaction();
            FaturaBll.Salvar(fatura, cx);
            cx.Commit();
            var salva = new FaturaDal(cx).Carregar(fatura.Id);
            // Valor 100 minus Desconto 100 leaves 0 open, and the test expects that same save to
            // set Baixado and fill Baixa.
            Assert.True(salva.Baixado);
            Assert.NotNull(salva.Baixa);

            cx.StartTransaction();
            // A third save of the settled invoice must be refused, and RollBack then discards the
            // open transaction.
            var ex = Assert.Throws<ArgumentException>(() => FaturaBll.Salvar(fatura, cx));
            cx.RollBack();
            Assert.Equal("Não é possível alterar uma fatura já baixada", ex.Message);
        }

        [Fact]
        public void FaturaBll_Salvar_ExcluiCentrosDeCustoEComissoesRetirados()
        {
            using var cx = new Conexao();
            var centro = new CentroCusto { Nome = DatabaseFixture.Unico("Centro") };
            new CentroCustoDal(cx).Salvar(centro);
            var fatura = NovaFatura(100);
            fatura.CentrosCusto.Add(new FaturaCentroCusto { Fatura = fatura, CentroCusto = centro, Porcentagem = 100 });
            fatura.Comissoes.Add(new FaturaComissao { Fatura = fatura, Pessoa = _db.Cliente, Tipo = ComissionadoTipo.Vendedor, ParticipacaoPorcentagem = 100, ComissaoPorcentagem = 5 });
            cx.StartTransaction();
            FaturaBll.Salvar(fatura, cx);
            cx.Commit();

            // Clearing both lists and saving again must delete the rows stored by the first save.
            fatura.CentrosCusto.Clear();
            fatura.Comissoes.Clear();
            cx.StartTransaction();
            FaturaBll.Salvar(fatura, cx);
            cx.Commit();
            var salva = new FaturaDal(cx).Carregar(fatura.Id);
            Assert.Empty(salva.CentrosCusto);
            Assert.Empty(salva.Comissoes);
        }

        [Fact]
        public void FaturaBll_AlterarStatus_NegociadoEFinalECanceladoNaoViraNegociado()
        {
            using var cx = new Conexao();
            var negociada = NovaFatura(50);
            var cancelada = NovaFatura(50);
            cx.StartTransaction();
            FaturaBll.Salvar(negociada, cx);
            FaturaBll.Salvar(cancelada, cx);
            FaturaBll.AlterarStatus(negociada.Id, FaturaStatus.Negociado, cx);
            // The second Negociado call on the same invoice must not throw, so repeating the
            // current status is allowed.
            FaturaBll.AlterarStatus(negociada.Id, FaturaStatus.Negociado, cx);
            FaturaBll.AlterarStatus(cancelada.Id, FaturaStatus.Cancelado, cx);
            cx.Commit();
            Assert.Equal(FaturaStatus.Negociado, new FaturaDal(cx).Carregar(negociada.Id).Status);

            cx.StartTransaction();
            // Both refusals run inside the transaction opened above, which is still committed
            // afterwards together with the Cancelado to Ativo change.
            Assert.Equal("Não é possível alterar o status de uma fatura já negociada",
                Assert.Throws<ArgumentException>(() => FaturaBll.AlterarStatus(negociada.Id, FaturaStatus.Ativo, cx)).Message);
            Assert.Equal("Não é possível alterar o status de cancelado para negociado",
                Assert.Throws<ArgumentException>(() => FaturaBll.AlterarStatus(cancelada.Id, FaturaStatus.Negociado, cx)).Message);
            // Cancelado may go back to Ativo even though it may not go to Negociado.
            FaturaBll.AlterarStatus(cancelada.Id, FaturaStatus.Ativo, cx);
            cx.Commit();
            Assert.Equal(FaturaStatus.Ativo, new FaturaDal(cx).Carregar(cancelada.Id).Status);
        }

        [Fact]
        public void FaturaBll_AlterarDescontado_PedePermissaoELancaAComissao()
        {
            using var cx = new Conexao();
            var vendedor = new Pessoa { RazaoSocial = DatabaseFixture.Unico("Vendedor"), NomeFantasia = "Vendedor", IsVendedor = true };
            new PessoaDal(cx).Salvar(vendedor);
            var fatura = NovaFatura(1000);
            fatura.Comissoes.Add(new FaturaComissao { Fatura = fatura, Pessoa = vendedor, Tipo = ComissionadoTipo.Vendedor, ParticipacaoPorcentagem = 50, ComissaoPorcentagem = 10 });
            cx.StartTransaction();
            FaturaBll.Salvar(fatura, cx);
            cx.Commit();

            cx.StartTransaction();
            // Assert.Throws matches the exact type, so the missing permission must raise a plain
            // Exception, not an ArgumentException like the other refusals.
            var semPermissao = Assert.Throws<Exception>(() => FaturaBll.AlterarDescontado(fatura.Id, true, cx));
            cx.RollBack();
            Assert.Equal("Usuário sem permissão para descontar boletos", semPermissao.Message);

            var niveis = Sessao.Current.Acesso.Usuario.NiveisAcesso;
            // The level is taken from the NivelAcessoBll.Niveis catalog and added to the session
            // user's own list. That is why the finally block must remove it for later tests.
            niveis.Add(NivelAcessoBll.Niveis.Find(n => n.Id == NivelAcessoBll.NivContasReceberDescontar));
            try
            {
                cx.StartTransaction();
                FaturaBll.AlterarDescontado(fatura.Id, true, cx);
                cx.Commit();
                Assert.True(new FaturaDal(cx).Carregar(fatura.Id).IsDescontado);
                // A value of 1000 with 50% participation and 10% commission gives 1000 × 0.50 ×
                // 0.10 = 50.00 booked for the seller.
                Assert.Equal(50.00m, Assert.Single(new PessoaComissaoDal(cx).Listar(pessoa: vendedor)).Valor);

                cx.StartTransaction();
                // Discounting an invoice that is already discounted is refused, and the message
                // carries its Id.
                var denovo = Assert.Throws<ArgumentException>(() => FaturaBll.AlterarDescontado(fatura.Id, true, cx));
                cx.RollBack();
                Assert.Equal($"A fatura já está descontada. Fatura Id.: {fatura.Id}", denovo.Message);

                // Taking the discount back books the commission back.
                cx.StartTransaction();
                FaturaBll.AlterarDescontado(fatura.Id, false, cx);
                cx.Commit();
                // The sum runs over all of the seller's rows, so either a reversing entry of
                // -50.00 or a removed row leaves it at 0.
                Assert.Equal(0m, new PessoaComissaoDal(cx).Listar(pessoa: vendedor).Sum(c => c.Valor));
            }
            finally
            {
                niveis.RemoveAll(n => n.Id == NivelAcessoBll.NivContasReceberDescontar);
            }
        }

        [Fact]
        public void PessoaCreditoBll_Salvar_AlterarODebitoNaoContaSeuValorDuasVezes()
        {
            using var cx = new Conexao();
            var pessoa = new Pessoa { RazaoSocial = DatabaseFixture.Unico("Cliente"), NomeFantasia = DatabaseFixture.Unico("Cliente"), IsCliente = true };
            new PessoaDal(cx).Salvar(pessoa);
            var credito = new PessoaCredito { IdEmpresa = _db.Empresa.Id, Pessoa = pessoa, Descricao = "Crédito", Valor = 50 };
            var debito = new PessoaCredito { IdEmpresa = _db.Empresa.Id, Pessoa = pessoa, Descricao = "Débito", Valor = -50 };
            cx.StartTransaction();
            PessoaCreditoBll.Salvar(credito, cx);
            PessoaCreditoBll.Salvar(debito, cx);
            cx.Commit();

            // The balance is 0 with the debit in it; changing only the description keeps it at 0.
            debito.Descricao = "Débito corrigido";
            cx.StartTransaction();
            // Re-saving the stored debit must succeed and keep its new description, and only the
            // stored description is checked.
            PessoaCreditoBll.Salvar(debito, cx);
            cx.Commit();
            Assert.Equal("Débito corrigido", new PessoaCreditoDal(cx).Carregar(debito.Id).Descricao);
        }

        [Fact]
        public void FaturaECondicao_Validar_ListamCadaRegraQuebrada()
        {
            // Valor -1, Desconto 0 and Juros -2 give a net of -1 - 0 + (-2) = -3, so the net rule
            // fails too, and no pessoa, form, plan or document is set.
            var fatura = new Fatura { Valor = -1, Desconto = 0, Juros = -2, Parcela = 0 };
            // A single cost center at 60% leaves the sum short of 100.
            fatura.CentrosCusto.Add(new FaturaCentroCusto { Fatura = fatura, CentroCusto = new CentroCusto { Id = 1 }, Porcentagem = 60 });
            string resposta = null;
            // The ref overload returns false and puts every broken rule in resposta, one per line
            // and in this order, instead of stopping at the first.
            Assert.False(fatura.Validar(ref resposta));
            Assert.Equal(new[]
            {
                "A pessoa não foi selecionada",
                "A forma de cobrança não foi selecionada",
                "O plano de contas não foi selecionado",
                "O documento não foi preenchido",
                "A parcela deve ser maior que zero",
                "O valor deve ser maior que zero",
                "O juros deve ser maior ou igual a zero",
                "O valor líquido (valor - desconto + juros) deve ser maior ou igual a zero",
                "A soma das porcentagens do centro de custo deve ser 100",
            }, resposta.Split(Environment.NewLine));

            // A name made only of a space counts as blank, and resposta holds just this message,
            // not the invoice's earlier ones.
            Assert.False(new CondicaoPagamento { Nome = " ", Parcelas = "30" }.Validar(ref resposta));
            Assert.Equal("O nome não pode ficar em branco", resposta);
        }

        [Fact]
        public void VendaBll_CalcularFaturas_ParcelasMalEscritasSaoRecusadas()
        {
            // Parcelas holds the days of each installment, separated by dots.
            using var cx = new Conexao();
            // "30..60" has an empty part between the dots, and CalcularFaturas must throw
            // FormatException for it.
            var venda = new Venda { FormaCobranca = _db.Forma, CondicaoPagamento = _db.NovaCondicao(cx, "30..60"), Total = 90 };
            Assert.Throws<FormatException>(() => VendaBll.CalcularFaturas(venda, cx));

            venda.CondicaoPagamento = _db.NovaCondicao(cx, "0.30");
            // "0.30" gives two installments, due today and in 30 days, with the total of 90 split
            // as 45 and 45.
            VendaBll.CalcularFaturas(venda, cx);
            Assert.Equal(new[] { DateTime.Today, DateTime.Today.AddDays(30) }, venda.Faturas.Select(f => f.Vencimento));
            Assert.Equal(new[] { 45m, 45m }, venda.Faturas.Select(f => f.Valor));
        }
    }
}
