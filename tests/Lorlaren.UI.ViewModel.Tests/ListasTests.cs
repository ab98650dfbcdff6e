using System;
using System.Linq;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Xunit;
using static Lorlaren.UI.ViewModel.Tests.ViewModelFixture;

namespace Lorlaren.UI.ViewModel.Tests
{
    /// <summary>
    /// The lists the windows' combo boxes show, chosen from as the windows do: the company filter
    /// of Depósitos and the expense group of Despesas.
    /// </summary>
    [Collection("ViewModel")]
    public class ListasTests
    {
        readonly ViewModelFixture _f;
        public ListasTests(ViewModelFixture f) { _f = f; }

        [Fact]
        public void DepositosFiltradosPelaEmpresaDaLista()
        {
            var deposito = new Deposito { IdEmpresa = _f.Empresa.Id, Nome = Unico("Deposito") };
            using (var cx = new Conexao()) new DepositoDal(cx).Salvar(deposito);

            var vm = new Deposito_ViewModel { NomeFiltro = deposito.Nome };
            // The combo starts on the session's company, as an item of its own list.
            Assert.Same(vm.Empresas.Single(e => e.Id == _f.Empresa.Id), vm.EmpresaFiltro);
            Comando.Ok(vm, vm.PesquisarCommand);
            Assert.Equal(deposito.Id, Assert.Single(vm.Depositos).Id);
        }

        [Fact]
        public void DespesaComGrupoDaLista()
        {
            var grupo = new GrupoDespesa { Nome = Unico("Grupo"), Tipo = TipoGrupoDespesa.Agua };
            using (var cx = new Conexao()) new GrupoDespesaDal(cx).Salvar(grupo);

            var vm = new Despesa_ViewModel();
            Comando.Ok(vm, vm.InicializarCommand);
            var d = vm.DespesaSelecionada;
            d.Pessoa = _f.NovaPessoa(fornecedor: true); d.Numero = 321; d.DataDocumento = DateTime.Today; d.DataVencimento = DateTime.Today; d.Valor = 10m;
            Comando.Falha(vm, vm.SalvarCommand, "O grupo não foi selecionado");
            d.Grupo = vm.Grupos.Single(g => g.Id == grupo.Id);
            Comando.Ok(vm, vm.SalvarCommand);

            // Reopened for editing, the expense's group is the combo's item, name included, and its supplier is named.
            var edicao = new Despesa_ViewModel();
            Comando.Ok(edicao, edicao.InicializarCommand, new Despesa { Id = d.Id });
            Assert.Same(edicao.Grupos.Single(g => g.Id == grupo.Id), edicao.DespesaSelecionada.Grupo);
            Assert.Equal(grupo.Nome, edicao.DespesaSelecionada.Grupo.Nome);
            Assert.Equal(d.Pessoa.RazaoSocial, edicao.DespesaSelecionada.Pessoa.RazaoSocial);
        }
    }
}
