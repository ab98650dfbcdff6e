using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Lorlaren.Business;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using Xunit;
using static Lorlaren.UI.ViewModel.Tests.ViewModelFixture;

namespace Lorlaren.UI.ViewModel.Tests
{
    /// <summary>Issue 16, items 1-5: jobs that loaded too little or hid the sysadmin's work.</summary>
    [Collection("ViewModel")]
    public class Issue16aTests
    {
        readonly ViewModelFixture _f;
        public Issue16aTests(ViewModelFixture f) { _f = f; }

        /// <summary>Histórico lists the sysadmin's login with the sysadmin's name.</summary>
        [Fact]
        public void HistoricoListaOLoginDoSysadmin()
        {
            Assert.True(ViewModelFixture.Login(_f.Empresa).Sucesso);
            var vm = new Log_ViewModel { FiltroOrigem = "Acesso", FiltroCodigo1 = Sessao.Current.Acesso.Id };
            Comando.Ok(vm, vm.PesquisarCommand);
            Assert.Equal("SysAdmin", Assert.Single(vm.Logs).Usuario.Nome);
        }

        /// <summary>A receipts file with the NSUs of two stored movements reconciles both.</summary>
        [Fact]
        public void ArquivoDeRecebimentosConciliaAsMovimentacoes()
        {
            var adquirente = new Adquirente { Nome = Unico("ADQ"), IdEmpresa = _f.Empresa.Id, Pessoa = _f.NovaPessoa(fornecedor: true) };
            var nsus = new[] { Unico("").Trim(), Unico("").Trim() };
            using (var cx = new Conexao())
            {
                new AdquirenteDal(cx).Salvar(adquirente);
                foreach (var nsu in nsus)
                    new AdquirenteMovimentacaoDal(cx).Salvar(new AdquirenteMovimentacao { IdEmpresa = _f.Empresa.Id, Adquirente = adquirente, Tipo = TipoMovimentacaoAdquirente.Credito, NsuTransacao = nsu, Valor = 30m, DataHora = DateTimeOffset.Now });
            }
            string arquivo = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".csv");
            File.WriteAllLines(arquivo, new[] { "Data;NSU;Valor" }.Concat(nsus.Select(n => $"{DateTime.Today:dd/MM/yyyy};{n};30,00")));

            var lidas = AdquirenteBll.LerRecebimentos(adquirente, arquivo);
            var conta = new ContaMovimentacao { IdEmpresa = _f.Empresa.Id, Conta = FinanceiroTests.NovoCaixa(_f), PlanoConta = _f.Plano, Documento = "Conciliação Cartões", Valor = lidas.Sum(m => m.Valor) };
            var vm = new AdquirenteMovimentacao_ViewModel();
            // The window calls the two-parameter Execute of the command.
            Comando.Ok(vm, new CommandHandler(_ => ((CommandHandler)vm.CompensarCommand).Execute(lidas, conta)));
            using (var cx = new Conexao())
                Assert.Equal(2, new AdquirenteMovimentacaoDal(cx).Listar(adquirente: adquirente, conciliado: true).Count);
        }

        /// <summary>The details of a settled receivable list its settlement (and its negotiations, none).</summary>
        [Fact]
        public void DetalhesDaFaturaListamABaixa()
        {
            var vm = new Fatura_ViewModel(FaturaTipo.ContasReceber);
            Comando.Ok(vm, vm.InicializarCommand);
            var f = vm.FaturaSelecionada;
            f.Pessoa = _f.NovaPessoa(); f.FormaCobranca = _f.Forma; f.PlanoConta = _f.Plano; f.Documento = Unico("Doc"); f.Parcela = 1;
            f.Valor = 40m; f.Vencimento = DateTime.Today; f.Descricao = "Teste";
            Comando.Ok(vm, vm.SalvarCommand);
            var baixa = new FaturaBaixa_ViewModel(FaturaTipo.ContasReceber);
            Comando.Ok(baixa, baixa.InicializarCommand, new List<Fatura> { vm.FaturaSelecionada });
            baixa.BaixaSelecionada.ContaMovimentacao = new ContaMovimentacao { Conta = FinanceiroTests.NovoCaixa(_f), Valor = 40m, Documento = f.Documento };
            Comando.Ok(baixa, baixa.SalvarTransacaoCommand);

            Comando.Ok(vm, vm.CarregarDetalhesCommand);
            Assert.Equal(40m, Assert.Single(vm.FaturaSelecionada.Baixas).Valor);
            Assert.Empty(vm.FaturaSelecionada.Negociacoes);
        }

        /// <summary>The available commission balance of the person searched is the sum of their commissions.</summary>
        [Fact]
        public void SaldoDisponivelDeComissoes()
        {
            var vendedor = _f.NovaPessoa();
            using (var cx = new Conexao())
                foreach (var valor in new[] { 12.5m, 7.5m })
                    new PessoaComissaoDal(cx).Salvar(new PessoaComissao { Pessoa = vendedor, DataHora = DateTimeOffset.Now.AddMinutes(-1), Origem = "Manual", Descricao = "Comissão", Valor = valor });
            var vm = new PessoaComissao_ViewModel { FiltroPessoa = vendedor };
            Comando.Ok(vm, vm.PesquisarCommand);
            Assert.Equal(20m, vm.SaldoDisponivel);
        }

        /// <summary>Pesquisar Vendas lists the sale with its client's name and its total.</summary>
        [Fact]
        public void PesquisaDeVendasTrazClienteETotal()
        {
            var cliente = _f.NovoCliente();
            VendaTests.Vender(_f, cliente, _f.NovoProduto(estoque: 5), 2);
            var vm = new Venda_ViewModel { ClienteFiltro = cliente, DataInicialFiltro = DateTime.Today, DataFinalFiltro = DateTime.Today.AddDays(1) };
            Comando.Ok(vm, vm.PesquisarCommand);
            var venda = Assert.Single(vm.ListaVendas);
            Assert.Equal(cliente.NomeFantasia, venda.Cliente.NomeFantasia);
            Assert.Equal(20m, venda.Total);
        }
    }
}
