/*
 * Drives the financial screens' view models through the Comando and Cadastro helpers. The screens
 * covered are registrations with their blank-field refusals, search and delete, then account
 * movements and closings, payables and receivables with their settlements and reversals, bank
 * remittances, customer credits, commissions, cheques and card acquirer movements. Many results
 * are checked a second time on rows reloaded through the Dal classes over a new Conexao.
 * Permission tests create a limited user with ConfiguracaoTests.NovoUsuario, log in as that user
 * and log back in to the fixture's company in a finally block, so later tests run unrestricted.
 * NovoCaixa, Movimentar and NovaFatura build the accounts, movements and invoices the tests need
 * through the same screens.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Xunit;
using static Lorlaren.UI.ViewModel.Tests.ViewModelFixture;

namespace Lorlaren.UI.ViewModel.Tests
{
    [Collection("ViewModel")]
    public class FinanceiroTests
    {
        readonly ViewModelFixture _f;
        public FinanceiroTests(ViewModelFixture f) { _f = f; }

        [Fact]
        public void FormasDeCobranca()
        {
            var vm = new FormaCobranca_ViewModel();
            // The arguments, in order, are: the screen model; its initialize, save, search and
            // delete commands; the selected record; the message expected when saving blank; how to
            // fill a valid record; how to set the filter that finds it; the result list; and the
            // record's key.
            Cadastro.Executar(vm, vm.InicializarCommand, vm.SalvarCommand, vm.PesquisarCommand, vm.ExcluirCommand, () => vm.FormaCobrancaSelecionada,
                "O nome não pode ficar em branco", c => { c.Nome = Unico("Forma"); c.Status = AtivoInativo.Ativo; },
                c => { vm.NomeFiltro = c.Nome; vm.StatusFiltro = null; }, () => vm.FormasCobranca, c => c.Id);
        }

        [Fact]
        public void CondicoesDePagamento()
        {
            var vm = new CondicaoPagamento_ViewModel();
            // Null stands where the delete command goes. The returned record is checked for the
            // installments text and the interest exactly as filled in.
            var condicao = Cadastro.Executar(vm, vm.InicializarCommand, vm.SalvarCommand, vm.PesquisarCommand, null, () => vm.CondicaoPagamentoSelecionada,
                "O nome não pode ficar em branco", c => { c.Nome = Unico("Condicao"); c.Parcelas = "30.60"; c.Juros = 2; c.Status = AtivoInativo.Ativo; },
                c => { vm.NomeFiltro = c.Nome; vm.StatusFiltro = null; }, () => vm.CondicoesPagamento, c => c.Id);
            Assert.Equal("30.60", condicao.Parcelas);
            Assert.Equal(2m, condicao.Juros);
        }

        [Fact]
        public void CentrosDeCusto()
        {
            var vm = new CentroCusto_ViewModel();
            // Cost centers are found through the single ParametroBusca text rather than a name and
            // status filter.
            Cadastro.Executar(vm, vm.InicializarCommand, vm.SalvarCommand, vm.PesquisarCommand, vm.ExcluirCommand, () => vm.CentroCustoSelecionado,
                "O nome/descrição não pode ficar em branco", c => c.Nome = Unico("Centro"), c => vm.ParametroBusca = c.Nome, () => vm.CentrosCusto, c => c.Id);
        }

        [Fact]
        public void PlanoDeContas()
        {
            var vm = new PlanoConta_ViewModel();
            Cadastro.Executar(vm, vm.InicializarCommand, vm.SalvarCommand, vm.PesquisarCommand, vm.ExcluirCommand, () => vm.PlanoContaSelecionado,
                "O número não pode ficar em branco", p => { p.Numero = "07"; p.Nome = Unico("Plano"); p.IsMovimentacao = false; },
                p => { vm.NomeFiltro = p.Nome; vm.IsMovimentacaoFiltro = null; }, () => vm.PlanosConta, p => p.Id);
        }

        [Fact]
        public void Adquirentes()
        {
            var vm = new Adquirente_ViewModel();
            // The name is upper-cased before saving, and the filter searches with that same
            // upper-cased text. The acquirer also gets the fixture's company and a new supplier
            // person.
            Cadastro.Executar(vm, vm.InicializarCommand, vm.SalvarCommand, vm.PesquisarCommand, vm.ExcluirCommand, () => vm.AdquirenteSelecionado,
                "O nome não pode ficar em branco", a => { a.Nome = Unico("ADQUIRENTE").ToUpper(); a.IdEmpresa = _f.Empresa.Id; a.Pessoa = _f.NovaPessoa(fornecedor: true); },
                a => vm.NomeFiltro = a.Nome, () => vm.Adquirentes, a => a.Id);
        }

        [Fact]
        public void GruposDeDespesa()
        {
            var vm = new GrupoDespesa_ViewModel();
            // Setting the type filter to null leaves the name as the only criterion, as the null
            // status filters do in the registrations above.
            Cadastro.Executar(vm, vm.InicializarCommand, vm.SalvarCommand, vm.PesquisarCommand, vm.ExcluirCommand, () => vm.GrupoSelecionado,
                "O nome não pode ficar em branco", g => { g.Nome = Unico("Despesa"); g.Tipo = TipoGrupoDespesa.EnergiaEletrica; },
                g => { vm.FiltroNome = g.Nome; vm.FiltroTipo = null; }, () => vm.Grupos, g => g.Id);
        }
            /// <summary>A cash account of the test company, saved through Conta_ViewModel.</summary>
        internal static Conta NovoCaixa(ViewModelFixture f)
        {
            var vm = new Conta_ViewModel();
            Comando.Ok(vm, vm.InicializarCommand);
            vm.ContaSelecionada.Nome = Unico("Caixa");
            vm.ContaSelecionada.Tipo = TipoConta.Caixa;
            vm.ContaSelecionada.Status = AtivoInativo.Ativo;
            Comando.Ok(vm, vm.SalvarCommand);
            // The account is returned after the save, so callers get the record the screen just
            // stored.
            return vm.ContaSelecionada;
        }

        ContaMovimentacao_ViewModel Movimentar(Conta conta, decimal valor, DateTime data)
        {
            var vm = new ContaMovimentacao_ViewModel();
            Comando.Ok(vm, vm.InicializarCommand);
            var m = vm.MovimentacaoSelecionada;
            m.Conta = conta; m.IdEmpresa = _f.Empresa.Id; m.PlanoConta = _f.Plano; m.Documento = Unico("Doc"); m.Valor = valor; m.DataHora = data;
            // Executar is used instead of Ok so the outcome is left to the caller, which checks
            // Sucesso for valid movements and RespostaComando when a closing refuses one.
            Comando.Executar(vm, vm.SalvarCommand);
            return vm;
        }

        [Fact]
        public void ContasECaixas()
        {
            var vm = new Conta_ViewModel();
            // No delete command is passed for accounts; the bank case after this is checked by
            // hand.
            Cadastro.Executar(vm, vm.InicializarCommand, vm.SalvarCommand, vm.PesquisarCommand, null, () => vm.ContaSelecionada,
                "O nome não pode ficar em branco", c => { c.Nome = Unico("Caixa"); c.Tipo = TipoConta.Caixa; c.Status = AtivoInativo.Ativo; },
                c => vm.ParametroBusca = c.Nome, () => vm.Contas, c => c.Id);
            var banco = new Conta_ViewModel();
            Comando.Ok(banco, banco.InicializarCommand);
            banco.ContaSelecionada.Nome = Unico("Banco");
            banco.ContaSelecionada.Tipo = TipoConta.ContaBancaria;
            // A bank account saved with no bank number is refused, while the cash account above
            // needs none.
            Comando.Falha(banco, banco.SalvarCommand, "O número do banco não pode ser zero");
        }

        /// <summary>
        /// A user who may register accounts but not change them opens a stored account and then
        /// starts a new one on the same screen model: saving the new one is allowed. Saving the
        /// stored one and deleting it are refused, and reported as refused although the command
        /// before them succeeded.
        /// </summary>
        [Fact]
        public void ContaNovaDepoisDeUmaAbertaPedeNivelDeCadastro()
        {
            var caixa = NovoCaixa(_f);
            // This user holds only the account-registration level.
            var usuario = ConfiguracaoTests.NovoUsuario(_f.Empresa, "conta1", Lorlaren.Business.NivelAcessoBll.NivContaCadastrar);
            var login = new Login_ViewModel { EmpresaSelecionada = _f.Empresa, UsuarioSelecionado = new Usuario { Nome = usuario.Nome }, SenhaInformada = "conta1" };
            Comando.Ok(login, login.LoginCommand);
            try
            {
                var vm = new Conta_ViewModel();
                // A stored account is opened first, then the same view model starts a new one.
                Comando.Ok(vm, vm.InicializarCommand, caixa);
                Comando.Ok(vm, vm.InicializarCommand);
                vm.ContaSelecionada.Nome = Unico("Caixa");
                vm.ContaSelecionada.Tipo = TipoConta.Caixa;
                vm.ContaSelecionada.Status = AtivoInativo.Ativo;
                Comando.Ok(vm, vm.SalvarCommand);
                // The response text becomes the assertion message if the new account got no Id.
                Assert.True(vm.ContaSelecionada.Id > 0, vm.RespostaComando);
                Comando.Ok(vm, vm.InicializarCommand, caixa);
                // Executar is used so the refusal itself can be asserted.
                Comando.Executar(vm, vm.SalvarCommand);
                Assert.False(vm.Sucesso);
                Assert.Contains("Usuário sem permissão", vm.RespostaComando);
                // A successful search runs between the two refusals, so the delete's failure is
                // checked right after a command that succeeded.
                Comando.Ok(vm, vm.PesquisarCommand);
                Comando.Executar(vm, vm.ExcluirCommand);
                Assert.False(vm.Sucesso);
                Assert.Contains("Usuário sem permissão", vm.RespostaComando);
            }
            finally
            {
                // The fixture's login is restored even when an assertion above fails.
                Assert.True(ViewModelFixture.Login(_f.Empresa).Sucesso);
            }
        }

        /// <summary>
        /// Gerar PDFs pendentes run after a search reports itself, not the search, to the
        /// listeners of its events.
        /// </summary>
        [Fact]
        public void GerarPdfPendentesInformaOComandoExecutado()
        {
            var vm = new Conta_ViewModel();
            Comando.Ok(vm, vm.PesquisarCommand);
            Comando.Ok(vm, vm.GerarPdfPendentesCommand);
            Assert.Same(vm.GerarPdfPendentesCommand, vm.ComandoExecutado);
        }

        /// <summary>
        /// The settled-slip queries refuse an account that does not issue through the API, and
        /// Gerar PDFs pendentes refuses slips with no account to search: each refusal is reported
        /// as such after a search that succeeded.
        /// </summary>
        [Fact]
        public void ConsultasDeBoletosRecusadasDepoisDeUmaPesquisa()
        {
            var vm = new Conta_ViewModel();
            // A newly made cash account is the selected account for the slip queries below.
            vm.ContaSelecionada = NovoCaixa(_f);
            foreach (var comando in new[] { vm.ConsultarBoletosLiquidadosCommand, vm.ConsultarBoletosLiquidadosUltimos7DiasCommand })
            {
                // Each query comes right after a successful search, so the failure asserted
                // belongs to the query.
                Comando.Ok(vm, vm.PesquisarCommand);
                Comando.Executar(vm, comando);
                Assert.False(vm.Sucesso);
                Assert.Equal("Forma de emissão de boleto não é via API", vm.RespostaComando);
            }
            Comando.Ok(vm, vm.PesquisarCommand);
            // One slip is in the pending list, tied to the cash account and marked through
            // IsDestacadoProxy; the command still refuses with the no-account message.
            vm.Emitidos = new List<FaturaBoleto> { new FaturaBoleto { ContaApi = vm.ContaSelecionada, IsDestacadoProxy = true } };
            Comando.Executar(vm, vm.GerarPdfPendentesCommand);
            Assert.False(vm.Sucesso);
            Assert.Equal("Selecione uma conta para a busca", vm.RespostaComando);
        }

        /// <summary>
        /// Movimentação de Contas: movements in a cash account, then its closing
        /// (ContaFechamento_ViewModel); after the closing a movement dated before it is refused.
        /// </summary>
        [Fact]
        public void MovimentacaoEFechamentoDeContas()
        {
            var caixa = NovoCaixa(_f);
            // The movement is dated two hours back, within the date range searched below.
            Assert.True(Movimentar(caixa, 50m, DateTime.Now.AddHours(-2)).Sucesso);
            var vm = new ContaMovimentacao_ViewModel();
            Comando.Ok(vm, vm.InicializarCommand);
            vm.MovimentacaoSelecionada.Conta = caixa;
            vm.MovimentacaoSelecionada.PlanoConta = _f.Plano;
            vm.MovimentacaoSelecionada.Valor = 10m;
            // With no Documento, this 10.00 movement is refused and never stored, so it does not
            // count in the total.
            Comando.Falha(vm, vm.SalvarCommand, "O documento não pode ficar em branco");
            Assert.True(Movimentar(caixa, -20m, DateTime.Now.AddHours(-1)).Sucesso);

            vm.FiltroConta = caixa;
            // The range runs from yesterday to today, so movements a few hours old are found even
            // shortly after midnight.
            vm.FiltroDataI = DateTime.Today.AddDays(-1);
            vm.FiltroDataF = DateTime.Today;
            vm.FiltroEmpresaAtual = true;
            Comando.Ok(vm, vm.PesquisarCommand);
            // The total is 50 − 20 = 30: only the two saved movements count, on a new account with
            // nothing else in it.
            Assert.Equal(30m, vm.Movimentacoes.Sum(m => m.Valor));

            var fechamento = new ContaFechamento_ViewModel();
            fechamento.FechamentoSelecionado = new ContaFechamento { DataHora = DateTimeOffset.Now };
            // A closing without an account is refused. The next one, for the cash account at the
            // current time, saves and is the only closing listed.
            Comando.Falha(fechamento, fechamento.IncluirFechamentoCommand, "A conta/caixa não foi selecionada");
            fechamento.FechamentoSelecionado = new ContaFechamento { Conta = caixa, DataHora = DateTimeOffset.Now };
            Comando.Ok(fechamento, fechamento.IncluirFechamentoCommand);
            fechamento.FiltroConta = caixa;
            Comando.Ok(fechamento, fechamento.ListarFechamentos);
            Assert.Single(fechamento.Fechamentos);

            // Three hours back falls before the closing just saved, so this movement is refused
            // with the closing message.
            Assert.Contains("Existe um fechamento para a conta/caixa", Movimentar(caixa, 5m, DateTime.Now.AddHours(-3)).RespostaComando);
        }

        Fatura NovaFatura(FaturaTipo tipo, Pessoa pessoa, decimal valor)
        {
            var vm = new Fatura_ViewModel(tipo);
            Comando.Ok(vm, vm.InicializarCommand);
            var f = vm.FaturaSelecionada;
            // Each invoice here is a single installment due in ten days, with the fixture's
            // collection form and plan account and a document name from Unico.
            f.Tipo = tipo; f.Pessoa = pessoa; f.FormaCobranca = _f.Forma; f.PlanoConta = _f.Plano; f.Documento = Unico("Doc"); f.Parcela = 1;
            f.Valor = valor; f.Vencimento = DateTime.Today.AddDays(10); f.Descricao = "Teste";
            Comando.Ok(vm, vm.SalvarCommand);
            return vm.FaturaSelecionada;
        }

        /// <summary>Contas a Receber: register, search, settle it into a cash account, then its details list the settlement.</summary>
        [Fact]
        public void ContasAReceber()
        {
            var cliente = _f.NovaPessoa();
            var vm = new Fatura_ViewModel(FaturaTipo.ContasReceber);
            Comando.Ok(vm, vm.InicializarCommand);
            // A blank invoice with no person is refused before the real one is saved.
            Comando.Falha(vm, vm.SalvarCommand, "A pessoa não foi selecionada");
            var fatura = NovaFatura(FaturaTipo.ContasReceber, cliente, 80m);

            vm.FiltroPessoa = cliente;
            vm.FiltroFaturaStatus = FaturaStatus.Ativo;
            // The search filters on the new customer, active status and a launch date of today;
            // the customer has no other invoice.
            vm.FiltroFaturaData = FaturaFiltroData.Lancamento;
            vm.FiltroDataI = vm.FiltroDataF = DateTime.Today;
            Comando.Ok(vm, vm.PesquisarCommand);
            Assert.Equal(fatura.Id, Assert.Single(vm.Faturas).Id);

            var caixa = NovoCaixa(_f);
            var baixa = new FaturaBaixa_ViewModel(FaturaTipo.ContasReceber);
            Comando.Ok(baixa, baixa.InicializarCommand, vm.Faturas);
            // The settlement proposes the full 80.00 of the selected invoice.
            Assert.Equal(80m, baixa.BaixaSelecionada.Valor);
            baixa.BaixaSelecionada.ContaMovimentacao = new ContaMovimentacao { Conta = caixa, Valor = 80m, Documento = fatura.Documento };
            Comando.Ok(baixa, baixa.SalvarTransacaoCommand);

            // With FiltroBaixado on, the search finds the settled invoice, whose open amount is
            // then 0.
            vm.FiltroBaixado = true;
            Comando.Ok(vm, vm.PesquisarCommand);
            vm.FaturaSelecionada = Assert.Single(vm.Faturas);
            Assert.Equal(0m, vm.FaturaSelecionada.ValorAberto);
            // Loading the details fills the settlement list, which holds one entry of 80.00.
            Comando.Ok(vm, vm.CarregarDetalhesCommand);
            Assert.Equal(80m, Assert.Single(vm.FaturaSelecionada.Baixas).Valor);
            // The new cash account holds a single 80.00 movement, made by the settlement.
            var mov = new ContaMovimentacao_ViewModel { FiltroConta = caixa, FiltroDataI = DateTime.Today, FiltroDataF = DateTime.Today };
            Comando.Ok(mov, mov.PesquisarCommand);
            Assert.Equal(80m, Assert.Single(mov.Movimentacoes).Valor);
        }

        /// <summary>
        /// Remessa Bancária: deleting a remessa takes its boletos back, so its invoice can go
        /// into a new remessa.
        /// </summary>
        [Fact]
        public void ExcluirRemessaDeixaAFaturaEmitirDeNovo()
        {
            // The paying person and the bank account are saved directly through the Dal classes,
            // with address, bank, holder and layout data.
            var cliente = new Pessoa { RazaoSocial = Unico("Pagadora"), NomeFantasia = Unico("Pagadora"), Cnpj = "22333444000181", TipoPessoa = TipoPessoa.Juridica, IsCliente = true, Status = StatusPessoa.Ativo };
            var conta = new Conta
            {
                IdEmpresa = _f.Empresa.Id, Nome = Unico("Banco"), Tipo = TipoConta.ContaBancaria, Status = AtivoInativo.Ativo, BancoNumero = 237, BancoNome = "Bradesco",
                TitularCnpj = _f.Empresa.Cnpj, TitularNome = _f.Empresa.RazaoSocial, TitularLogradouro = "Rua A", TitularNumero = "1", TitularBairro = "Centro", TitularCep = "01001000", TitularCidade = _f.Cidade,
                AgenciaNumero = "1234", ContaNumero = "0012345", ContaDigito = "6", Carteira = "09", Cedente = "4567890", LayoutBoleto = LayoutRemessa.Cnab400, Sequencial = 1,
            };
            using (var cx = new Conexao())
            {
                new PessoaDal(cx).Salvar(cliente);
                new PessoaEnderecoDal(cx).Salvar(new PessoaEndereco { IdPessoa = cliente.Id, Tipo = TipoEndereco.Padrao, Endereco = new Endereco { Logradouro = "Rua B", Numero = "2", Bairro = "Centro", Cep = "01001000", Cidade = _f.Cidade } });
                new ContaDal(cx).Salvar(conta);
            }
            var fatura = NovaFatura(FaturaTipo.ContasReceber, cliente, 100m);
            // This builds a remittance for the invoice, reloaded from storage, inside a
            // transaction committed before returning; each call opens its own connection.
            ContaRemessa Remessa()
            {
                using (var cx = new Conexao())
                {
                    cx.StartTransaction();
                    var remessa = Lorlaren.Boleto.BoletoBll.GerarRemessa(conta, new List<Fatura> { new FaturaDal(cx).Carregar(fatura.Id) }, cx);
                    cx.Commit();
                    return remessa;
                }
            }

            var vm = new ContaRemessa_ViewModel(conta) { RemessaSelecionada = Remessa() };
            // Once the first remittance is deleted, a second generation for the same invoice
            // yields exactly one slip.
            Comando.Ok(vm, vm.ExcluiRemessaCommand);
            Assert.Single(Remessa().Boletos);
        }

        /// <summary>
        /// Baixa of two receivables after a discount on one: the amount and document typed in the
        /// payment reach the account movement, a payment of zero is refused, and a partial amount
        /// settles the invoices in due order.
        /// </summary>
        [Fact]
        public void BaixaGuardaOValorEODocumentoDigitados()
        {
            var cliente = _f.NovaPessoa();
            // The two invoices are 100.00 and 50.00 for the same customer; ids keeps their keys
            // for reloading.
            var faturas = new List<Fatura> { NovaFatura(FaturaTipo.ContasReceber, cliente, 100m), NovaFatura(FaturaTipo.ContasReceber, cliente, 50m) };
            var ids = faturas.Select(f => f.Id).ToList();
            var caixa = NovoCaixa(_f);
            var baixa = new FaturaBaixa_ViewModel(FaturaTipo.ContasReceber);
            Comando.Ok(baixa, baixa.InicializarCommand, faturas);
            // A 10.00 discount on the second leaves 40.00 open on it, 140.00 over both.
            baixa.Faturas[1].Desconto = 10m;
            var pagamento = baixa.BaixaSelecionada;
            pagamento.ContaMovimentacao.Conta = caixa;
            pagamento.DocumentoProxy = Unico("Doc");
            // A zero amount is refused before 120.00 is typed and saved.
            pagamento.ValorProxy = 0m;
            Comando.Falha(baixa, baixa.SalvarTransacaoCommand, "O valor de cada pagamento deve ser maior que zero");
            pagamento.ValorProxy = 120m;
            Comando.Ok(baixa, baixa.SalvarTransacaoCommand);

            using (var cx = new Conexao())
            {
                // The 120.00 goes first to the 100.00 invoice, settling it, and the remaining
                // 20.00 goes to the second, which keeps its 10.00 discount and 20.00 still open.
                Assert.Equal(100m, new FaturaDal(cx).Carregar(ids[0]).ValorBaixado);
                var segunda = new FaturaDal(cx).Carregar(ids[1]);
                Assert.Equal((20m, 10m), (segunda.ValorBaixado, segunda.Desconto));
            }
            var mov = new ContaMovimentacao_ViewModel { FiltroConta = caixa, FiltroDataI = DateTime.Today, FiltroDataF = DateTime.Today };
            Comando.Ok(mov, mov.PesquisarCommand);
            var movimento = Assert.Single(mov.Movimentacoes);
            // The single movement carries the typed 120.00 and document, not the invoices' 140.00
            // open total.
            Assert.Equal((120m, pagamento.DocumentoProxy), (movimento.Valor, movimento.Documento));
        }

        /// <summary>
        /// A user who may change credits but not register them edits a stored credit and then
        /// starts a new one on the same screen model: saving the new one is refused.
        /// </summary>
        [Fact]
        public void CreditoNovoDepoisDeUmEditadoPedeNivelDeCadastro()
        {
            var cliente = _f.NovaPessoa();
            var credito = new PessoaCredito_ViewModel { PessoaSelecionada = cliente, Tipo = FaturaTipo.ContasReceber };
            // The credit is created while logged in as the fixture's user, before the limited
            // login.
            Comando.Ok(credito, credito.InicializarCommand);
            credito.CreditoSelecionado.Valor = 30m;
            credito.CreditoSelecionado.Descricao = "Crédito";
            Comando.Ok(credito, credito.SalvarCommand);
            // This user holds only the credit-change level.
            var usuario = ConfiguracaoTests.NovoUsuario(_f.Empresa, "cred1", Lorlaren.Business.NivelAcessoBll.NivPessoaCreditoAlterar);
            var login = new Login_ViewModel { EmpresaSelecionada = _f.Empresa, UsuarioSelecionado = new Usuario { Nome = usuario.Nome }, SenhaInformada = "cred1" };
            Comando.Ok(login, login.LoginCommand);
            try
            {
                var edicao = new PessoaCredito_ViewModel { PessoaSelecionada = cliente, Tipo = FaturaTipo.ContasReceber };
                Comando.Ok(edicao, edicao.InicializarCommand, credito.CreditoSelecionado);
                Comando.Ok(edicao, edicao.InicializarCommand);
                edicao.CreditoSelecionado.Valor = 10m;
                edicao.CreditoSelecionado.Descricao = "Outro crédito";
                Comando.Falha(edicao, edicao.SalvarCommand, "Usuário sem permissão");
            }
            finally
            {
                Assert.True(ViewModelFixture.Login(_f.Empresa).Sucesso);
            }
        }

        /// <summary>
        /// Detalhes → Excluir Baixa reverses a settlement paid in cash, by card and with the
        /// customer's credit, each leaving its invoice open with its amount.
        /// </summary>
        [Fact]
        public void ExcluirBaixaReabreAFatura()
        {
            var cliente = _f.NovaPessoa();
            var credito = new PessoaCredito_ViewModel { PessoaSelecionada = cliente, Tipo = FaturaTipo.ContasReceber };
            Comando.Ok(credito, credito.InicializarCommand);
            credito.CreditoSelecionado.Valor = 30m;
            credito.CreditoSelecionado.Descricao = "Crédito";
            Comando.Ok(credito, credito.SalvarCommand);
            // After refreshing, the customer's only credit is 30.00, enough to pay the loop's
            // third invoice.
            Comando.Ok(credito, credito.AtualizarCommand);
            Assert.Equal(30m, Assert.Single(credito.Creditos).Valor);
            Assert.Equal(30m, credito.TotalCreditos);
            var adquirente = new Adquirente { Nome = Unico("ADQ"), IdEmpresa = _f.Empresa.Id, Pessoa = _f.NovaPessoa(fornecedor: true) };
            using (var cx = new Conexao()) new AdquirenteDal(cx).Salvar(adquirente);

            // Each pass pays a new 30.00 invoice: by cash account, by card acquirer, then with the
            // customer's 30.00 credit.
            foreach (var tipo in new[] { FaturaBaixaTipoMovimentacao.ContaMovimentacao, FaturaBaixaTipoMovimentacao.AdquirenteMovimentacao, FaturaBaixaTipoMovimentacao.PessoaCredito })
            {
                var fatura = NovaFatura(FaturaTipo.ContasReceber, cliente, 30m);
                var baixa = new FaturaBaixa_ViewModel(FaturaTipo.ContasReceber);
                Comando.Ok(baixa, baixa.InicializarCommand, new List<Fatura> { fatura });
                var p = baixa.BaixaSelecionada;
                p.TipoMovimentacaoProxy = tipo;
                p.ValorProxy = 30m;
                // Only the movement object present after the type switch is filled: a new cash
                // account for cash, or the acquirer and an NSU from Unico for the card.
                if (p.ContaMovimentacao != null) p.ContaMovimentacao.Conta = NovoCaixa(_f);
                if (p.AdquirenteMovimentacao != null) { p.AdquirenteMovimentacao.Adquirente = adquirente; p.AdquirenteMovimentacao.NsuTransacao = Unico("").Trim(); }
                Comando.Ok(baixa, baixa.SalvarTransacaoCommand);

                var vm = new Fatura_ViewModel(FaturaTipo.ContasReceber) { FaturaSelecionada = fatura };
                Comando.Ok(vm, vm.CarregarDetalhesCommand);
                vm.BaixaSelecionada = Assert.Single(vm.FaturaSelecionada.Baixas);
                // The reversal is run from the invoice's details, and the stored invoice must show
                // its full 30.00 open again.
                Comando.Ok(vm, vm.ExcluirBaixaComamnd);
                using (var cx = new Conexao())
                    Assert.Equal(30m, new FaturaDal(cx).Carregar(fatura.Id).ValorAberto);
            }
        }

        /// <summary>
        /// A settlement refused for its second payment (a card without NSU after a cash payment
        /// or after a new cheque) is saved once the NSU is typed, in the same window.
        /// </summary>
        [Fact]
        public void BaixaRecusadaESalvaDepoisDeCorrigida()
        {
            var adquirente = new Adquirente { Nome = Unico("ADQ"), IdEmpresa = _f.Empresa.Id, Pessoa = _f.NovaPessoa(fornecedor: true) };
            using (var cx = new Conexao()) new AdquirenteDal(cx).Salvar(adquirente);
            // The first payment is by cash in one pass and by a new cheque in the other.
            foreach (var tipo in new[] { FaturaBaixaTipoMovimentacao.ContaMovimentacao, FaturaBaixaTipoMovimentacao.Cheque })
            {
                var cliente = _f.NovaPessoa();
                var fatura = NovaFatura(FaturaTipo.ContasReceber, cliente, 100m);
                var baixa = new FaturaBaixa_ViewModel(FaturaTipo.ContasReceber);
                Comando.Ok(baixa, baixa.InicializarCommand, new List<Fatura> { fatura });
                var p = baixa.BaixaSelecionada;
                p.TipoMovimentacaoProxy = tipo;
                if (p.ContaMovimentacao != null) p.ContaMovimentacao.Conta = NovoCaixa(_f);
                // As ChequeCadastro_Window returns it, not saved.
                if (p.Cheque != null)
                {
                    var c = p.Cheque;
                    c.IdEmpresa = _f.Empresa.Id; c.Pessoa = cliente; c.BancoNumero = "001"; c.Agencia = "1234"; c.NumeroConta = "55555"; c.Numero = "000778";
                    c.TitularNome = cliente.RazaoSocial; c.TitularCnpj = "52998224725"; c.DataCheque = DateTime.Today; c.Vencimento = DateTime.Today; c.PlanoConta = _f.Plano; c.CaixaLocalizacao = NovoCaixa(_f);
                }
                // A first payment of 60.00 plus the 40.00 card payment settle the whole 100.00.
                p.ValorProxy = 60m;
                // The card payment is added to Baixas with no NSU, so the whole save is refused.
                // Typing the NSU on the same object then lets the next save go through.
                var cartao = new FaturaBaixa { IdEmpresa = _f.Empresa.Id, TipoMovimentacaoProxy = FaturaBaixaTipoMovimentacao.AdquirenteMovimentacao };
                cartao.ValorProxy = 40m;
                cartao.AdquirenteMovimentacao.Adquirente = adquirente;
                baixa.Baixas.Add(cartao);
                Comando.Falha(baixa, baixa.SalvarTransacaoCommand, "O NSU da transação não foi preenchido");
                cartao.AdquirenteMovimentacao.NsuTransacao = Unico("").Trim();
                Comando.Ok(baixa, baixa.SalvarTransacaoCommand);
                using (var cx = new Conexao())
                    Assert.Equal(100m, new FaturaDal(cx).Carregar(fatura.Id).ValorBaixado);
            }
        }

        /// <summary>
        /// Paying the proposed amount by card: switching the settlement to the card type carries
        /// its amount into the new card movement, so it is saved without retyping it.
        /// </summary>
        [Fact]
        public void BaixaNoCartaoLevaOValorDaBaixa()
        {
            var adquirente = new Adquirente { Nome = Unico("ADQ"), IdEmpresa = _f.Empresa.Id, Pessoa = _f.NovaPessoa(fornecedor: true) };
            using (var cx = new Conexao()) new AdquirenteDal(cx).Salvar(adquirente);
            var fatura = NovaFatura(FaturaTipo.ContasReceber, _f.NovaPessoa(), 80m);
            var baixa = new FaturaBaixa_ViewModel(FaturaTipo.ContasReceber);
            Comando.Ok(baixa, baixa.InicializarCommand, new List<Fatura> { fatura });
            var p = baixa.BaixaSelecionada;
            p.TipoMovimentacaoProxy = FaturaBaixaTipoMovimentacao.AdquirenteMovimentacao;
            // The switch to the card type has already carried the proposed 80.00 into ValorProxy.
            Assert.Equal(80m, p.ValorProxy);
            p.AdquirenteMovimentacao.Adquirente = adquirente;
            p.AdquirenteMovimentacao.NsuTransacao = Unico("").Trim();
            Comando.Ok(baixa, baixa.SalvarTransacaoCommand);
            using (var cx = new Conexao())
                Assert.Equal(80m, new FaturaDal(cx).Carregar(fatura.Id).ValorBaixado);
        }

        [Fact]
        public void ContasAPagar()
        {
            var fornecedor = _f.NovaPessoa(fornecedor: true);
            var vm = new Fatura_ViewModel(FaturaTipo.ContasPagar);
            Comando.Ok(vm, vm.InicializarCommand);
            vm.FaturaSelecionada.Pessoa = fornecedor;
            // A payable with a person but no collection form is refused.
            Comando.Falha(vm, vm.SalvarCommand, "A forma de cobrança não foi selecionada");
            NovaFatura(FaturaTipo.ContasPagar, fornecedor, 35m);
            vm.FiltroPessoa = fornecedor;
            vm.FiltroFaturaStatus = FaturaStatus.Ativo;
            Comando.Ok(vm, vm.PesquisarCommand);
            Assert.Equal(FaturaTipo.ContasPagar, Assert.Single(vm.Faturas).Tipo);
            // The receivables screen finds nothing for the same supplier, so the payable only
            // shows on the payables screen.
            var receber = new Fatura_ViewModel(FaturaTipo.ContasReceber) { FiltroPessoa = fornecedor, FiltroFaturaStatus = FaturaStatus.Ativo };
            Comando.Ok(receber, receber.PesquisarCommand);
            Assert.Empty(receber.Faturas);
        }

        [Fact]
        public void Despesas()
        {
            var grupo = new GrupoDespesa { Nome = Unico("Grupo"), Tipo = TipoGrupoDespesa.Agua };
            using (var cx = new Conexao()) new GrupoDespesaDal(cx).Salvar(grupo);
            var vm = new Despesa_ViewModel();
            // The record is found by group id and by a document date range from today to tomorrow.
            Cadastro.Executar(vm, vm.InicializarCommand, vm.SalvarCommand, vm.PesquisarCommand, vm.ExcluirCommand, () => vm.DespesaSelecionada,
                "O grupo não foi selecionado",
                d => { d.Grupo = grupo; d.Pessoa = _f.NovaPessoa(fornecedor: true); d.IdEmpresa = _f.Empresa.Id; d.Numero = 123; d.DataDocumento = DateTime.Today; d.DataVencimento = DateTime.Today; d.Valor = 99m; },
                d => { vm.FiltroGrupo = grupo.Id; vm.FiltroDataDocumentoInicial = DateTime.Today; vm.FiltroDataDocumentoFinal = DateTime.Today.AddDays(1); }, () => vm.Despesas, d => d.Id);
        }

        [Fact]
        public void Comissoes()
        {
            var vendedor = _f.NovaPessoa();
            var vm = new PessoaComissao_ViewModel();
            Comando.Ok(vm, vm.InicializarCommand);
            vm.ComissaoSelecionada.Pessoa = vendedor;
            // A commission with only a person is refused because the origin is required.
            Comando.Falha(vm, vm.SalvarCommand, "A origem é obrigatória");
            vm.ComissaoSelecionada.Origem = "Manual";
            vm.ComissaoSelecionada.Descricao = "Comissão avulsa";
            vm.ComissaoSelecionada.Valor = 12.5m;
            Comando.Ok(vm, vm.SalvarCommand);
            vm.FiltroPessoa = vendedor;
            vm.FiltroDataI = DateTime.Today;
            vm.FiltroDataF = DateTime.Today;
            Comando.Ok(vm, vm.PesquisarCommand);
            Assert.Equal(12.5m, Assert.Single(vm.Comissoes).Valor);
            // The salesperson is new, so the available balance equals this single 12.50.
            Assert.Equal(12.5m, vm.SaldoDisponivel);
        }

        [Fact]
        public void Cheques()
        {
            var emitente = _f.NovaPessoa();
            var vm = new Cheque_ViewModel();
            Comando.Ok(vm, vm.InicializarCommand);
            Comando.Falha(vm, vm.SalvarCommand, "Nenhuma pessoa foi relacionada ao cheque");
            var c = vm.ChequeSelecionado;
            c.IdEmpresa = _f.Empresa.Id; c.Pessoa = emitente; c.BancoNumero = "001"; c.Agencia = "1234"; c.NumeroConta = "55555"; c.Numero = "000777";
            c.TitularNome = emitente.RazaoSocial; c.TitularCnpj = "52998224725"; c.DataCheque = DateTime.Today; c.Vencimento = DateTime.Today.AddDays(30); c.Valor = 150m;
            c.CaixaLocalizacao = NovoCaixa(_f); c.PlanoConta = _f.Plano;
            Comando.Ok(vm, vm.SalvarCommand);
            vm.FiltroPessoa = emitente;
            vm.FiltroEmpresaAtual = true;
            Comando.Ok(vm, vm.PesquisarCommand);
            Assert.Equal(150m, Assert.Single(vm.Cheques).Valor);

            // Settled into a cash account; the same listed cheque, still open in memory, is then
            // refused by its stored status instead of being settled a second time.
            vm.ChequeSelecionado = vm.Cheques[0];
            var caixa = NovoCaixa(_f);
            // Each call builds a new movement object, so the refused second settlement does not
            // reuse the first one's object.
            ContaMovimentacao Baixa() => new ContaMovimentacao { Conta = caixa, IdEmpresa = _f.Empresa.Id, PlanoConta = _f.Plano, Valor = 150m, Documento = "Cheque 000777", DataHora = DateTime.Now };
            Comando.Ok(vm, vm.BaixarCommand, Baixa());
            Comando.Falha(vm, vm.BaixarCommand, "Não é possível baixar um cheque com status", Baixa());
            // Only the first settlement stored a movement in this new account.
            using (var cx = new Conexao())
                Assert.Single(new ContaMovimentacaoDal(cx).Listar(conta: caixa));
        }

        /// <summary>Movimentação de Adquirentes: AdquirenteMovimentacaoListagem_Window drives AdquirenteMovimentacao_ViewModel.</summary>
        [Fact]
        public void MovimentacaoDeAdquirentes()
        {
            var adquirente = new Adquirente { Nome = Unico("ADQ"), IdEmpresa = _f.Empresa.Id, Pessoa = _f.NovaPessoa(fornecedor: true) };
            using (var cx = new Conexao()) new AdquirenteDal(cx).Salvar(adquirente);
            var vm = new AdquirenteMovimentacao_ViewModel();
            Comando.Ok(vm, vm.InicializarCommand);
            vm.MovimentacaoSelecionada.Adquirente = adquirente;
            vm.MovimentacaoSelecionada.Valor = 42m;
            vm.MovimentacaoSelecionada.DataHora = DateTimeOffset.Now;
            Comando.Falha(vm, vm.SalvarCommand, "O NSU da transação não foi preenchido");
            string nsu = Unico("").Trim();
            vm.MovimentacaoSelecionada.NsuTransacao = nsu;
            var centro = new CentroCusto { Nome = Unico("Centro") };
            using (var cx = new Conexao()) new CentroCustoDal(cx).Salvar(centro);
            // A single cost center carries 100% of the movement.
            vm.MovimentacaoSelecionada.CentrosCusto.Add(new AdquirenteMovimentacaoCentroCusto { CentroCusto = centro, Porcentagem = 100 });
            Comando.Ok(vm, vm.SalvarCommand);
            vm.FiltroAdquirente = adquirente;
            vm.FiltroNsu = nsu;
            Comando.Ok(vm, vm.PesquisarCommand);
            Assert.Equal(42m, Assert.Single(vm.Movimentacoes).Valor);

            // Opened for editing with its acquirer and split, and saved again unchanged.
            var edicao = new AdquirenteMovimentacao_ViewModel();
            // The listed movement is opened on a new view model, as for editing.
            Comando.Ok(edicao, edicao.InicializarCommand, vm.Movimentacoes[0]);
            Assert.Equal(adquirente.Nome, edicao.MovimentacaoSelecionada.Adquirente.Nome);
            Comando.Ok(edicao, edicao.SalvarCommand);
            using (var cx = new Conexao())
                Assert.Equal(centro.Id, Assert.Single(new AdquirenteMovimentacaoCentroCustoDal(cx).Listar(edicao.MovimentacaoSelecionada)).CentroCusto.Id);

            // Visualizar (62005) does not let a user delete; Excluir (62006) does.
            foreach (var (nivel, senha) in new[] { (62005L, "adq1"), (62006L, "adq2") })
            {
                // One limited user per pass, each holding only the level named in the tuple, with
                // its password.
                var usuario = ConfiguracaoTests.NovoUsuario(_f.Empresa, senha, nivel);
                var login = new Login_ViewModel { EmpresaSelecionada = _f.Empresa, UsuarioSelecionado = new Usuario { Nome = usuario.Nome }, SenhaInformada = senha };
                Comando.Ok(login, login.LoginCommand);
                try
                {
                    var exclusao = new AdquirenteMovimentacao_ViewModel();
                    Comando.Ok(exclusao, exclusao.InicializarCommand, vm.Movimentacoes[0]);
                    if (nivel == 62005L)
                        Comando.Falha(exclusao, exclusao.ExcluirCommand, "Usuário sem permissão");
                    else
                        Comando.Ok(exclusao, exclusao.ExcluirCommand);
                }
                finally
                {
                    Assert.True(ViewModelFixture.Login(_f.Empresa).Sucesso);
                }
            }
            // The movement was deleted by the user holding level 62006, so the search by acquirer
            // and NSU now finds nothing.
            Comando.Ok(vm, vm.PesquisarCommand);
            Assert.Empty(vm.Movimentacoes);
        }

        /// <summary>
        /// A receipts file with the NSUs of two stored movements reconciles both; deleting the
        /// reconciliation movement frees them.
        /// </summary>
        [Fact]
        public void ArquivoDeRecebimentosConciliaAsMovimentacoes()
        {
            var adquirente = new Adquirente { Nome = Unico("ADQ"), IdEmpresa = _f.Empresa.Id, Pessoa = _f.NovaPessoa(fornecedor: true) };
            // Two NSUs from Unico are saved as 30.00 credit movements of a new acquirer.
            var nsus = new[] { Unico("").Trim(), Unico("").Trim() };
            using (var cx = new Conexao())
            {
                new AdquirenteDal(cx).Salvar(adquirente);
                foreach (var nsu in nsus)
                    new AdquirenteMovimentacaoDal(cx).Salvar(new AdquirenteMovimentacao { IdEmpresa = _f.Empresa.Id, Adquirente = adquirente, Tipo = TipoMovimentacaoAdquirente.Credito, NsuTransacao = nsu, Valor = 30m, DataHora = DateTimeOffset.Now });
            }
            string arquivo = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".csv");
            // The file has a header plus one semicolon-separated line per NSU, with today's date
            // as dd/MM/yyyy and the amount with a decimal comma, 30,00.
            System.IO.File.WriteAllLines(arquivo, new[] { "Data;NSU;Valor" }.Concat(nsus.Select(n => $"{DateTime.Today:dd/MM/yyyy};{n};30,00")));

            var lidas = Business.AdquirenteBll.LerRecebimentos(adquirente, arquivo);
            // The account movement's amount is the sum of what was read, 60.00 when both lines
            // come back at 30.00.
            var conta = new ContaMovimentacao { IdEmpresa = _f.Empresa.Id, Conta = NovoCaixa(_f), PlanoConta = _f.Plano, Documento = "Conciliação Cartões", Valor = lidas.Sum(m => m.Valor) };
            // The two-parameter call is wrapped in a CommandHandler so Comando.Ok can run and
            // check it like any other command.
            var vm = new AdquirenteMovimentacao_ViewModel();
            // The window calls the two-parameter Execute of the command.
            Comando.Ok(vm, new Tools.CommandHandler(_ => ((Tools.CommandHandler)vm.CompensarCommand).Execute(lidas, conta)));
            using (var cx = new Conexao())
            {
                // Both movements are listed as reconciled after the compensation.
                Assert.Equal(2, new AdquirenteMovimentacaoDal(cx).Listar(adquirente: adquirente, conciliado: true).Count);
                // Excluir of Movimentação de Contas.
                cx.StartTransaction();
                // Deleting the reconciliation's account movement inside a committed transaction
                // returns both acquirer movements to unreconciled.
                Business.ContaMovimentacaoBll.Excluir(conta.Id, cx, true);
                cx.Commit();
                Assert.Equal(2, new AdquirenteMovimentacaoDal(cx).Listar(adquirente: adquirente, conciliado: false).Count);
            }
        }
    }
}
