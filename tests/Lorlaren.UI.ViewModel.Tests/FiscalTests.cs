/*
 * Covers the fiscal register screens: natures of operation, CFOP, tax tables and their rules, NCM
 * import, CEST search, the SPED conversion, equivalence and account tables, and document
 * numbering. Several tests go through Cadastro.Executar. Others set the record on the screen by
 * hand and run save, search and delete themselves. Values drawn from Random vary the CFOP, NCM,
 * conversion and account codes between runs.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Xunit;
using static Lorlaren.UI.ViewModel.Tests.ViewModelFixture;

namespace Lorlaren.UI.ViewModel.Tests
{
    [Collection("ViewModel")]
    public class FiscalTests
    {
        readonly ViewModelFixture _f;
        public FiscalTests(ViewModelFixture f) { _f = f; }

        [Fact]
        public void NaturezasDeOperacao()
        {
            var vm = new NaturezaOperacao_ViewModel();
            // The nature is found by its name, with EntradaSaidaBusca null so the direction
            // doesn't narrow the search.
            Cadastro.Executar(vm, vm.InicializarCommand, vm.SalvarCommand, vm.PesquisarCommand, vm.ExcluirCommand, () => vm.NaturezaSelecionada,
                "O nome/descrição não pode ficar em branco", n => { n.Nome = Unico("Natureza"); n.EntradaSaida = EntradaSaida.Saida; },
                n => { vm.NomeBusca = n.Nome; vm.EntradaSaidaBusca = null; }, () => vm.Naturezas, n => n.Id);
        }

        [Fact]
        public void TabelaCfop()
        {
            var vm = new TabelaCfop_ViewModel();
            // Next(900) gives 0 to 899, so the number runs from 5000 to 5899; the id selector
            // below returns Numero, so the round trip matches on the CFOP number itself.
            int numero = 5000 + new System.Random().Next(900);
            Cadastro.Executar(vm, vm.InicializarCommand, vm.SalvarCommand, vm.PesquisarCommand, vm.ExcluirCommand, () => vm.CfopSelecionado,
                "O número não pode ser igual a zero", c => { c.Numero = numero; c.Nome = Unico("Cfop"); c.Descricao = "Venda de teste"; },
                c => vm.ParametroBusca = c.Nome, () => vm.Cfops, c => c.Numero);
        }
            [Fact]
        public void TabelasFiscais()
        {
            var vm = new TabelaFiscal_ViewModel();
            var natureza = new NaturezaOperacao { Nome = Unico("Natureza"), EntradaSaida = EntradaSaida.Saida };
            // The nature used by the rule is stored first.
            using (var cx = new Conexao()) new NaturezaOperacaoDal(cx).Salvar(natureza);
            // No Excluir is passed, so the table stays stored and the row returned is loaded back
            // below.
            var tabela = Cadastro.Executar(vm, vm.InicializarCommand, vm.SalvarCommand, vm.PesquisarCommand, null, () => vm.TabelaSelecionada,
                "O nome/descrição não pode ficar em branco",
                t => { t.Nome = Unico("Tabela"); t.Itens.Add(new TabelaFiscalItem { Natureza = natureza, Uf = UnidadeFederativa.SP, Cfop = 5102, IcmsCst = "00", IcmsAliquota = 18, PisCst = "01", CofinsCst = "01", IpiCst = "99" }); },
                t => vm.NomeBusca = t.Nome, () => vm.Tabelas, t => t.Id);
            // Loading the found table brings back its single rule with CFOP 5102 and ICMS rate 18,
            // as saved.
            Comando.Ok(vm, vm.InicializarCommand, tabela);
            var item = Assert.Single(vm.TabelaSelecionada.Itens);
            Assert.Equal(5102, item.Cfop);
            Assert.Equal(18m, item.IcmsAliquota);
            // The Excel export: the headers fill row 1, and each item names its operation nature.
            var arquivo = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xlsx");
            // Tag holds the table to export, and the target path goes as the command parameter.
            vm.Tag = tabela;
            Comando.Ok(vm, vm.ExportarExcelCommand, arquivo);
            var planilha = new Lorlaren.Excel.Leitura(arquivo);
            // Indices start at 0: row 0 holds the headers in columns 0 to 3, with column 2 empty.
            Assert.Equal(new[] { "# ID", "Nome", "", "Empresa" }, Enumerable.Range(0, 4).Select(c => (string)planilha.Ler(0, c)));
            // Row 1 is the first item, and column 4 holds its nature's name.
            Assert.Equal(natureza.Nome, (string)planilha.Ler(1, 4));
        }

        /// <summary>
        /// Confirming a rule on the tax-table screen: a deferred CST 51 with its deferral rate, an
        /// exempt CST 40 without one, a CST 70 with ST and its IVA, and a CST 30 with ST and no
        /// reduction are all accepted.
        /// </summary>
        [Fact]
        public void ItemDaTabelaFiscalComDiferimentoOuSubstituicaoTributariaEConfirmado()
        {
            var natureza = new NaturezaOperacao { Nome = Unico("Natureza"), EntradaSaida = EntradaSaida.Saida };
            using (var cx = new Conexao()) new NaturezaOperacaoDal(cx).Salvar(natureza);
            foreach (var item in new[]
            {
                new TabelaFiscalItem { Natureza = natureza, Uf = UnidadeFederativa.SP, Cfop = 5102, IcmsCst = "51", IcmsAliquotaDiferimento = 100, PisCst = "07", CofinsCst = "07", IpiCst = "99" },
                new TabelaFiscalItem { Natureza = natureza, Uf = UnidadeFederativa.SP, Cfop = 5102, IcmsCst = "40", IcmsMotivoDesoneracao = "9", PisCst = "07", CofinsCst = "07", IpiCst = "99" },
                new TabelaFiscalItem { Natureza = natureza, Uf = UnidadeFederativa.SP, Cfop = 5102, IcmsCst = "70", IcmsReducao = 10, IcmsAliquota = 18, IcmsStIva = 40, IcmsStAliquota = 18, PisCst = "07", CofinsCst = "07", IpiCst = "99" },
                new TabelaFiscalItem { Natureza = natureza, Uf = UnidadeFederativa.SP, Cfop = 5102, IcmsCst = "30", IcmsStIva = 40, IcmsStAliquota = 18, PisCst = "07", CofinsCst = "07", IpiCst = "99" },
            })
            {
                // Each rule gets a screen of its own, and each must confirm.
                var vm = new TabelaFiscalItem_ViewModel(item);
                Comando.Ok(vm, vm.ConfirmarCommand);
            }
        }

        /// <summary>
        /// Clonar on the listing: the copy of a stored table, saved as a new one, keeps each rule's
        /// IBS/CBS situation and classification codes.
        /// </summary>
        [Fact]
        public void TabelaFiscalClonadaGuardaOsCodigosIbsCbs()
        {
            var natureza = new NaturezaOperacao { Nome = Unico("Natureza"), EntradaSaida = EntradaSaida.Saida };
            using (var cx = new Conexao()) new NaturezaOperacaoDal(cx).Salvar(natureza);
            var vm = new TabelaFiscal_ViewModel();
            Comando.Ok(vm, vm.InicializarCommand);
            vm.TabelaSelecionada.Nome = Unico("Tabela");
            // The rule carries IBS/CBS CST 200 and class 200001, the values checked after the
            // copy.
            vm.TabelaSelecionada.Itens.Add(new TabelaFiscalItem { Natureza = natureza, Uf = UnidadeFederativa.SP, Cfop = 5102, IcmsCst = "00", PisCst = "01", CofinsCst = "01", IpiCst = "99", IbsCbsCst = 200, IbsCbsClassTrib = 200001 });
            Comando.Ok(vm, vm.SalvarCommand);

            // As the listing clones it: the stored table is copied and the ids are cleared.
            TabelaFiscal clone;
            using (var cx = new Conexao()) clone = new TabelaFiscal().Clonar(new TabelaFiscalDal(cx).Carregar(vm.TabelaSelecionada.Id));
            // The ids are set to 0 so the save stores the copy as a new table; clone.Id then holds
            // the new table's id, which is loaded below.
            clone.Id = 0;
            clone.Itens.ForEach(i => i.Id = 0);
            var copia = new TabelaFiscal_ViewModel();
            // Inicializar with the clone puts it on the screen as the record to save.
            Comando.Ok(copia, copia.InicializarCommand, clone);
            Comando.Ok(copia, copia.SalvarCommand);

            using (var cx = new Conexao())
            {
                var item = Assert.Single(new TabelaFiscalDal(cx).Carregar(clone.Id).Itens);
                Assert.Equal(200, item.IbsCbsCst);
                Assert.Equal(200001, item.IbsCbsClassTrib);
            }
        }

        [Fact]
        public void TabelaNcm()
        {
            var vm = new TabelaNcm_ViewModel();
            // A path made from a fresh Guid names no file, so the import is refused.
            Comando.Falha(vm, vm.ImportarTabelaCommand, "Arquivo não localizado", Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".csv"));

            var arquivo = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".csv");
            // The file uses semicolon separators and comma decimals in code page 1252; the second
            // data row has tipo 1.
            File.WriteAllLines(arquivo, new[]
            {
                "codigo;ex;tipo;descricao;nacionalfederal;importadosfederal;estadual;municipal;vigenciainicio;vigenciafim;chave;versao;fonte",
                "32081010;;0;Tintas a base de poliesteres;13,45;15,45;18,00;0,00;01/01/2025;31/12/2025;ABC123;25.1.A;IBPT",
                "32089010;;1;Servico que nao entra;1,00;1,00;1,00;0,00;01/01/2025;31/12/2025;ABC124;25.1.A;IBPT",
            }, System.Text.CodePagesEncodingProvider.Instance.GetEncoding(1252));
            Comando.Ok(vm, vm.ImportarTabelaCommand, arquivo);

            vm.NumeroBusca = "32081010";
            Comando.Ok(vm, vm.PesquisarCommand);
            var ncm = Assert.Single(vm.Tabelas);
            // Comma decimals are read as numbers: "13,45" gives 13.45 and "18,00" gives 18.
            Assert.Equal(13.45m, ncm.Nacional);
            Assert.Equal(18m, ncm.Estadual);
            Assert.Equal("ABC123", ncm.Chave);

            // The row with tipo 1 isn't imported, so its code finds nothing.
            vm.NumeroBusca = "32089010";
            Comando.Ok(vm, vm.PesquisarCommand);
            Assert.Empty(vm.Tabelas);
        }

        [Fact]
        public void TabelaCest()
        {
            // Next(1000, 9999) gives 1000 to 9998, so the NCM runs from 32081000 to 32089998.
            string ncm = "3208" + new Random().Next(1000, 9999);
            // The CEST table ships as data, with no screen to write it.
            ViewModelFixture.Sql("insert into tabela_cest (cest_numero, cest_ncm, cest_descricao) values (@p0, @p1, @p2)", "2400100", ncm, "Tintas e vernizes");
            // Searching by this NCM finds only the row inserted above.
            var vm = new TabelaCest_ViewModel { NcmBusca = ncm };
            Comando.Ok(vm, vm.PesquisarCommand);
            Assert.Equal("2400100", Assert.Single(vm.Tabelas).Numero);
        }

        [Fact]
        public void SpedConversao()
        {
            var vm = new TabelaSpedConversao_ViewModel();
            vm.ConversaoSelecionada = new TabelaSpedConversao { Tipo = SpedConversaoTipo.Cfop, Original = 5102, Resultado = 12 };
            // A result of 12 is refused as an invalid CFOP; with a result of 1102 below, the same
            // kind of record saves.
            Comando.Falha(vm, vm.SalvarCommand, "O CFOP informado não é válido");
            // Next(1, 99) gives 1 to 98, so the original runs from 5101 to 5198.
            int original = 5100 + new Random().Next(1, 99);
            vm.ConversaoSelecionada = new TabelaSpedConversao { Tipo = SpedConversaoTipo.Cfop, Original = original, Resultado = 1102 };
            Comando.Ok(vm, vm.SalvarCommand);
            vm.FiltroTipo = SpedConversaoTipo.Cfop;
            // The original filter is text, so the number is passed as a string.
            vm.FiltroOriginal = original.ToString();
            Comando.Ok(vm, vm.PesquisarCommand);
            Assert.Equal(1102, Assert.Single(vm.Conversoes).Resultado);
            // The single row found is selected and deleted, and the next search confirms it is
            // gone.
            vm.ConversaoSelecionada = vm.Conversoes.Single();
            Comando.Ok(vm, vm.ExcluirCommand);
            Comando.Ok(vm, vm.PesquisarCommand);
            Assert.Empty(vm.Conversoes);
        }

        [Fact]
        public void SpedEquivalencia()
        {
            var vm = new TabelaSpedEquivalencia_ViewModel();
            vm.EquivalenciaSelecionada = new TabelaSpedEquivalencia { Tipo = SpedEquivalenciaTipo.CstPis, Saida = 1, Entradas = new List<string> { "77" } };
            // The entry code 77 is refused; the codes 50 and 51 below are accepted.
            Comando.Falha(vm, vm.SalvarCommand, "não é válido");
            vm.EquivalenciaSelecionada = new TabelaSpedEquivalencia { Tipo = SpedEquivalenciaTipo.CstPis, Saida = 1, Entradas = new List<string> { "50", "51" } };
            Comando.Ok(vm, vm.SalvarCommand);
            vm.FiltroTipo = SpedEquivalenciaTipo.CstPis;
            Comando.Ok(vm, vm.PesquisarCommand);
            // Other equivalences of the CstPis type may exist, so the one with Saida 1 is picked.
            var eq = vm.Equivalencias.Single(e => e.Saida == 1);
            Assert.Equal(new[] { "50", "51" }, eq.Entradas);
            vm.EquivalenciaSelecionada = eq;
            Comando.Ok(vm, vm.ExcluirCommand);
        }

        [Fact]
        public void SpedContaAnalitica()
        {
            var vm = new TabelaSpedContaAnalitica_ViewModel();
            // Next(100, 999) gives 100 to 998, so the code runs from 1.100 to 1.998.
            string codigo = "1." + new Random().Next(100, 999);
            vm.ContaSelecionada = new TabelaSpedContaAnalitica { Codigo = codigo, Data = DateTime.Today, Natureza = SpedContaAnaliticaNatureza.ContasAtivo, Indicador = SpedContaAnaliticaIndicador.Analitica, Nivel = 2, Cfops = new List<int> { 5102 } };
            // Every other field is filled, so the refusal comes from the missing name.
            Comando.Falha(vm, vm.SalvarCommand, "O nome não foi preenchido");
            vm.ContaSelecionada.Nome = Unico("Conta");
            Comando.Ok(vm, vm.SalvarCommand);
            vm.FiltroCodigo = codigo;
            Comando.Ok(vm, vm.PesquisarCommand);
            // The account's CFOP list is stored and read back as given.
            Assert.Equal(new[] { 5102 }, Assert.Single(vm.Contas).Cfops);
            vm.ContaSelecionada = vm.Contas.Single();
            Comando.Ok(vm, vm.ExcluirCommand);
        }

        /// <summary>Ajustar Numeração: DfeNumeracao_Window drives DfeNumeracao_ViewModel.</summary>
        [Fact]
        public void AjustarNumeracao()
        {
            var vm = new DfeNumeracao_ViewModel { FiltroEmpresa = _f.Empresa.Id };
            // Atualizar loads the numbering of the filtered company before a new one is set.
            Comando.Ok(vm, vm.AtualizarCommand);
            // The NFC-e numbering is set to series 2 and number 150, saved with IsEditando on, and
            // read back after another Atualizar.
            vm.DfeNumeracaoSelecionado = new DfeNumeracao { IdEmpresa = _f.Empresa.Id, Modelo = DfeModelo.NFCe, Serie = 2, Numero = 150 };
            vm.IsEditando = true;
            Comando.Ok(vm, vm.SalvarCommand);
            Comando.Ok(vm, vm.AtualizarCommand);
            var numeracao = vm.DfeNumeracoes.Single(n => n.Modelo == DfeModelo.NFCe);
            Assert.Equal(2, numeracao.Serie);
            Assert.Equal(150, numeracao.Numero);
        }
    }
}
