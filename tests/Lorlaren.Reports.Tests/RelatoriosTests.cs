/*
 * Tests that report classes and report screens print the right data. Each test stores rows through
 * the fixture and the Dal classes, runs a report over them, and reads back the text it wrote. That
 * text has a first line naming the report, "Parameter" lines, and "DataSource" blocks whose fields
 * are indented by two spaces. A report runs in one of four ways: through Visualizar with a lambda
 * calling the report method, through a screen view model whose ImprimirCommand is run by Executar
 * and whose TheReport.PathPrepared then names the file, through
 * ComercialVendaAgrupadoTests.Imprimir, or by calling the report object directly. PDF output is
 * read as Latin-1 text so the same strings can be searched.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using DFe.Classes.Flags;
using DFe.Utils;
using Lorlaren.Business;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Reports.ReportClass;
using Lorlaren.Reports.ViewModel;
using NFe.Classes;
using NFe.Classes.Informacoes;
using NFe.Classes.Informacoes.Destinatario;
using NFe.Classes.Informacoes.Identificacao;
using NFe.Classes.Informacoes.Identificacao.Tipos;
using NFe.Classes.Informacoes.Total;
using NFe.Classes.Protocolo;
using Xunit;
using static Lorlaren.Reports.Tests.ReportsFixture;

namespace Lorlaren.Reports.Tests
{
    /// <summary>
    /// One report of each family runs on rows stored in the database, as the report screens and the
    /// document windows load them, and the file the report writes is read back: the parameters and
    /// the data sources with their rows.
    /// </summary>
    [Collection("Reports")]
    public sealed class RelatoriosTests
    {
        /// <summary>
        /// Shared fixture from the "Reports" collection. It supplies the company, city, billing
        /// form and account plan rows, and the factories NovaPessoa, NovoProduto and NovaVenda used
        /// throughout.
        /// </summary>
        readonly ReportsFixture f;
        public RelatoriosTests(ReportsFixture fixture) { f = fixture; }

        [Fact]
        public void Administrativo_FichaCadastral_ListaSoInstituicoesComCnpjValido()
        {
            var pessoa = f.NovaPessoa();
            // An active company in the same database as the fixture's company, with a CNPJ the
            // cadastral sheet must leave out. The last two assertions check that the fixture
            // company is listed and this one is not.
            var invalida = new Empresa { RazaoSocial = Unico("Sem CNPJ"), NomeFantasia = Unico("Sem CNPJ"), Cnpj = "11222333000100", EnderecoCidade = f.Cidade, Status = AtivoInativo.Ativo };
            Pessoa lida;
            using (var cx = new Conexao())
            {
                new EmpresaDal(cx).Salvar(invalida);
                lida = new PessoaDal(cx).Carregar(pessoa.Id, CargaBusca.Completa);
            }

            var linhas = Visualizar(new PessoaRpt(), r => r.FichaCadastral(lida));

            Assert.Equal("Report rptPessoaFichaCadastral_A4", linhas[0]);
            // The title is formatted here with the same pattern and the current culture, so
            // "{0:N0}" gives matching group separators on both sides, e.g. 1234 becomes "1,234" or
            // "1.234".
            Assert.Contains($"Parameter Titulo = {string.Format("Ficha cadastral no. {0:N0}", pessoa.Id)}", linhas);
            Assert.Contains($"  RazaoSocial = {pessoa.RazaoSocial}", linhas);
            Assert.Contains($"  RazaoSocial = {f.Empresa.RazaoSocial}", linhas);
            Assert.DoesNotContain($"  RazaoSocial = {invalida.RazaoSocial}", linhas);
        }

        [Fact]
        public void Financeiro_ListagemDeFaturas_ExportaPdfComAsFaturas()
        {
            var pessoa = f.NovaPessoa();
            var fatura = new Fatura
            {
                Tipo = FaturaTipo.ContasReceber, IdEmpresa = f.Empresa.Id, Pessoa = pessoa, Lancamento = DateTimeOffset.Now, Vencimento = DateTime.Today.AddDays(30),
                FormaCobranca = f.Forma, PlanoConta = f.Plano, Documento = Unico("DOC"), Parcela = 1, Descricao = "Teste", Valor = 321.45m,
            };
            List<Fatura> faturas;
            using (var cx = new Conexao())
            {
                new FaturaDal(cx).Salvar(fatura);
                faturas = new FaturaDal(cx).Listar(FaturaTipo.ContasReceber, f.Empresa, pessoa: pessoa);
            }
            // A fresh GUID file name keeps repeated or parallel runs from reading each other's
            // PDF.
            string pdf = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".pdf");

            // ExportarPdf with PathExportar makes the report write a PDF file to that path instead
            // of a preview file.
            new FaturaRpt { Acao = AcaoRelatorio.ExportarPdf, PathExportar = pdf }.ImprimirListagemA4(faturas);

            // Latin-1 maps each byte to one char, so the file decodes without loss and its ASCII
            // text stays searchable.
            string texto = Encoding.Latin1.GetString(File.ReadAllBytes(pdf));
            Assert.StartsWith("%PDF-1.4", texto);
            Assert.Contains($"/Author ({f.Empresa.RazaoSocial})", texto);
            // Inside PDF string literals parentheses are escaped with a backslash, hence "\\(1
            // rows\\)". The trailing " '" is the PDF operator that shows the string on a new line.
            Assert.Contains("(DataSource Faturas \\(1 rows\\)) '", texto);
            Assert.Contains($"(  Documento = {fatura.Documento}) '", texto);
            Assert.Contains("(  Valor = 321.45) '", texto);
        }

        [Fact]
        public void Financeiro_TelaImprime_ListagemDoTipoEscolhidoESaldoAbertoPorPessoa()
        {
            var pessoa = f.NovaPessoa();
            // Saves each invoice on its own connection for the same person and company, and
            // returns it so the test can look up its Documento.
            Fatura Nova(FaturaTipo tipo, decimal valor)
            {
                var fatura = new Fatura
                {
                    Tipo = tipo, IdEmpresa = f.Empresa.Id, Pessoa = pessoa, Lancamento = DateTimeOffset.Now, Vencimento = DateTime.Today.AddDays(10),
                    FormaCobranca = f.Forma, PlanoConta = f.Plano, Documento = Unico("FIN"), Parcela = 1, Descricao = "Teste", Valor = valor,
                };
                using (var cx = new Conexao()) new FaturaDal(cx).Salvar(fatura);
                return fatura;
            }
            // Two receivables (150 and 50) and one payable (80) for the same person. The saldo
            // report below must sum only the receivables.
            var receber = Nova(FaturaTipo.ContasReceber, 150m);
            Nova(FaturaTipo.ContasReceber, 50m);
            var pagar = Nova(FaturaTipo.ContasPagar, 80m);
            // The Tag carries the action the print command uses. Visualizar produces a prepared
            // file instead of printing.
            var vm = new RelatorioFinanceiro_ViewModel { FiltroPessoa = pessoa, Tag = AcaoRelatorio.Visualizar };
            string[] Imprimir(TipoRelatorio tipo)
            {
                // Screen entries are matched by Id, which here equals the TipoRelatorio value cast
                // to int.
                vm.RelatorioSelecionado = vm.Relatorios.Single(r => r.Id == (int)tipo);
                Executar(vm, vm.ImprimirCommand);
                // RespostaComando is the assertion message, so a failed command shows the screen's
                // own error text.
                Assert.True(vm.Sucesso, vm.RespostaComando);
                return File.ReadAllLines(vm.TheReport.PathPrepared);
            }

            var pagas = Imprimir(TipoRelatorio.ContaPagar);
            Assert.Equal("Report rptFatura_ListagemA4", pagas[0]);
            Assert.Contains("DataSource Faturas (1 rows)", pagas);
            Assert.Contains($"  Documento = {pagar.Documento}", pagas);
            Assert.DoesNotContain($"  Documento = {receber.Documento}", pagas);

            // Open receivables of the company, one line per person.
            var saldos = Imprimir(TipoRelatorio.ContaSaldoReceberCliente);
            Assert.Equal("Report rptFaturaAgrupada_ListagemA4", saldos[0]);
            // The lines after the person's name hold that person's aggregates. If the name is
            // absent, IndexOf returns -1, Skip(0) takes the first two lines of the file, and the
            // assertion fails.
            int linha = Array.IndexOf(saldos, $"  Nome = {pessoa.RazaoSocial}");
            // Quantidade 2 counts the two receivables, and Valor 200 is 150 + 50. The 80 payable
            // is excluded.
            Assert.Equal(new[] { "  Quantidade = 2", "  Valor = 200" }, saldos.Skip(linha + 1).Take(2));
        }

        [Fact]
        public void Financeiro_CaixaELivro_SoAContaEscolhidaNaTela()
        {
            // Saves the account and one movement of 10, then returns the movement's Documento so
            // the reports can be searched for it. The "using var" connection is disposed when the
            // local function returns.
            string Movimentar(Conta conta)
            {
                string documento = Unico("MOV");
                using var cx = new Conexao();
                new ContaDal(cx).Salvar(conta);
                new ContaMovimentacaoDal(cx).Salvar(new ContaMovimentacao { Conta = conta, IdEmpresa = f.Empresa.Id, Inclusao = DateTimeOffset.Now, DataHora = DateTime.Now, PlanoConta = f.Plano, Documento = documento, Valor = 10m, TipoMovimentacao = TipoMovimentacaoConta.Normal });
                return documento;
            }
            var caixa = new Conta { IdEmpresa = f.Empresa.Id, Nome = Unico("Caixa"), Tipo = TipoConta.Caixa, Status = AtivoInativo.Ativo };
            string escolhida = Movimentar(caixa);
            // A second cash account of the same company with its own movement. It must not appear
            // when only the first account is chosen on the screen.
            var outraConta = new Conta { IdEmpresa = f.Empresa.Id, Nome = Unico("Caixa"), Tipo = TipoConta.Caixa, Status = AtivoInativo.Ativo };
            string outra = Movimentar(outraConta);

            foreach (var tipo in new[] { TipoRelatorio.ContaMovimentacaoCaixaAnalitico, TipoRelatorio.ContaMovimentacaoLivro })
            {
                // Both the analytical cash report and the book report are filtered by
                // FiltroContaCaixa. Each must show the chosen account's movement and not the
                // other's.
                var linhas = ComercialVendaAgrupadoTests.Imprimir(new RelatorioFinanceiro_ViewModel { FiltroContaCaixa = caixa }, (int)tipo);
                Assert.Contains($"  Documento = {escolhida}", linhas);
                Assert.DoesNotContain($"  Documento = {outra}", linhas);
            }
            // The cash-flow report shows account names instead of documents, so the filter is
            // checked through Conta.Nome.
            var fluxo = ComercialVendaAgrupadoTests.Imprimir(new RelatorioFinanceiro_ViewModel { FiltroContaCaixa = caixa }, (int)TipoRelatorio.ContaMovimentacaoFluxoCaixa);
            Assert.Contains($"  Conta.Nome = {caixa.Nome}", fluxo);
            Assert.DoesNotContain($"  Conta.Nome = {outraConta.Nome}", fluxo);
        }

        [Fact]
        public void Fiscal_ListagemPropria_ListaOsDocumentosEmitidos()
        {
            // The nature of operation is saved before the document that refers to it, inside the
            // same connection block.
            var natureza = new NaturezaOperacao { Nome = Unico("Venda"), EntradaSaida = EntradaSaida.Saida };
            var dfe = new Dfe
            {
                IdEmpresa = f.Empresa.Id, EmissaoPropria = true, Modelo = DfeModelo.NFe, Status = DfeStatus.Emitido, Versao = "4.00", VersaoAplicativo = "185",
                Serie = 1, Numero = new Random().Next(1, int.MaxValue), NaturezaOperacao = natureza, Destinatario = f.NovaPessoa(), Tipo = DfeTipo.Saida,
                ChaveAcesso = Chave(), DataHoraEmissao = DateTimeOffset.Now, DataHoraOperacao = DateTimeOffset.Now,
            };
            List<Dfe> dfes;
            using (var cx = new Conexao())
            {
                new NaturezaOperacaoDal(cx).Salvar(natureza);
                new DfeDal(cx).Salvar(dfe);
                // Filtered by company and number with the simple load, as a listing screen would
                // pass the documents to ListagemPropria.
                dfes = new DfeDal(cx).Listar(true, f.Empresa, numero: dfe.Numero, carga: CargaBusca.Simples);
            }

            var linhas = Visualizar(new DfeRpt(), r => r.ListagemPropria(dfes));

            Assert.Equal("Report rptDfeListagemPropria_A4", linhas[0]);
            Assert.Contains("DataSource Dfe (1 rows)", linhas);
            Assert.Contains($"  Numero = {dfe.Numero}", linhas);
            Assert.Contains($"  Status = {DfeStatus.Emitido}", linhas);
        }

        [Fact]
        public void Compra_PedidoDeCompra_TituloComEmpresaENumero()
        {
            var pedido = new CompraPedido { IdEmpresa = f.Empresa.Id, Fornecedor = f.NovaPessoa(), DataHora = DateTimeOffset.Now, Previsao = DateTime.Today.AddDays(10), Observacao = Unico("pedido") };
            CompraPedido lido;
            using (var cx = new Conexao())
            {
                new CompraPedidoDal(cx).Salvar(pedido);
                lido = new CompraPedidoDal(cx).Carregar(f.Empresa.Id, pedido.Id);
            }

            var linhas = Visualizar(new CompraPedidoRpt(), r => r.Imprimir(lido));

            // "{0:D3}" pads the company id to three digits, e.g. 7 becomes "007". "{1:N0}" formats
            // the order id with the culture's group separator.
            Assert.Contains($"Parameter Titulo = {string.Format("Pedido de Compra {0:D3}/{1:N0}", f.Empresa.Id, pedido.Id)}", linhas);
            Assert.Contains("DataSource CompraPedido (1 rows)", linhas);
            Assert.Contains($"  Observacao = {pedido.Observacao}", linhas);
        }

        [Fact]
        public void Venda_Listagem_RegistraVendasDevolucoesEAnalitico()
        {
            var cliente = f.NovaPessoa();
            // A sale of four units of a new product to a new customer. The analytical listing must
            // show it by Id.
            var venda = f.NovaVenda(cliente, f.NovoProduto(), 4);
            // The sale screen's Print, as RelatorioComercialVenda_Window runs it.
            var vm = new RelatorioComercialVenda_ViewModel { FiltroCliente = cliente, FiltroStatusVenda = null, Tag = AcaoRelatorio.Visualizar };
            // The report is picked by its access-level id from the screen's list. Single throws if
            // the list has none or more than one match.
            vm.RelatorioSelecionado = vm.Relatorios.Single(r => r.Id == NivelAcessoBll.NivRelVenda_VendaListagemAnalitica);

            Executar(vm, vm.ImprimirCommand);

            Assert.True(vm.Sucesso, vm.RespostaComando);
            // The busy flag must be cleared once the command has finished, whether or not the
            // report succeeded.
            Assert.False(vm.IsBusy);
            var linhas = File.ReadAllLines(vm.TheReport.PathPrepared);
            Assert.Equal("Report rptVendaListagem_A4", linhas[0]);
            Assert.Contains("Parameter Analitico = True", linhas);
            Assert.Contains("DataSource Vendas (1 rows)", linhas);
            Assert.Contains($"  Id = {venda.Id}", linhas);
            // The returns data source is written even when empty, as a block with 0 rows.
            Assert.Contains("DataSource Devolucoes (0 rows)", linhas);
        }

        [Fact]
        public void Estoque_EstouroDoMinimo_ImprimeNaTermicaSoOsAbaixoDoMinimo()
        {
            // Minimum 5 makes this product match the filter below when its stock balance is under
            // 5. The second product keeps its default minimum and fails "EstoqueMinimo > 0".
            var abaixo = f.NovoProduto(estoqueMinimo: 5);
            var semMinimo = f.NovoProduto();
            List<Produto> produtos;
            using (var c = new Conexao())
            {
                // The query and the filter of the stock report screen (19000).
                produtos = (from pro in new ProdutoDal(c).Listar(tipo: TipoProduto.Produto, status: new[] { StatusProduto.Ativo })
                            where pro.EstoqueMinimo > 0 && pro.EstoqueSaldo < pro.EstoqueMinimo
                            select pro).ToList();
            }
            // A distinct printer name gives this run its own output folder under the temp path, so
            // exactly one file is expected there.
            string impressora = Unico("Termica");
            // The thermal printer is a global local setting. It is restored in finally even if the
            // report throws, so later tests do not print to this name.
            var anterior = ConfiguracaoLocal.Current.ConfiguracaoImpressao.ImpressoraTermica;
            ConfiguracaoLocal.Current.ConfiguracaoImpressao.ImpressoraTermica = impressora;
            var rpt = new EstoqueRpt();
            try
            {
                rpt.EstouroEstoqueMinimo(produtos);
            }
            finally
            {
                ConfiguracaoLocal.Current.ConfiguracaoImpressao.ImpressoraTermica = anterior;
            }

            // A thermal report with no action chosen goes straight to the thermal printer.
            Assert.Equal(AcaoRelatorio.Imprimir, rpt.Acao);
            // Assert.Single fails if the folder holds no file or more than one. Its result is the
            // path whose lines are read.
            var linhas = File.ReadAllLines(Assert.Single(Directory.GetFiles(Path.Combine(Path.GetTempPath(), "FastReport.Print", impressora))));
            Assert.Contains("Parameter Titulo = Estouro do estoque mínimo", linhas);
            Assert.Contains($"  Nome = {abaixo.Nome}", linhas);
            Assert.DoesNotContain($"  Nome = {semMinimo.Nome}", linhas);
        }

        [Fact]
        public void Gerencial_ResultadoDeVendas_AgrupaOsItensPorProduto()
        {
            var cliente = f.NovaPessoa();
            var produto = f.NovoProduto();
            // Two units and three units of the same product. Grouping by product must give one row
            // with Quantidade 5.
            f.NovaVenda(cliente, produto, 2, 3);
            var vm = new RelatorioGerencial_ViewModel { FiltroCliente = cliente, FiltroIgnorarDevolucao = false };
            vm.RelatorioSelecionado = vm.Relatorios.Single(r => r.Id == NivelAcessoBll.NivRelGerencial_ResultadoVendaProduto);
            // The action is set after the report is chosen and before the command runs.
            vm.Tag = AcaoRelatorio.Visualizar;

            Executar(vm, vm.ImprimirCommand);

            Assert.True(vm.Sucesso, vm.RespostaComando);
            var linhas = File.ReadAllLines(vm.TheReport.PathPrepared);
            Assert.Contains($"Parameter Titulo = {vm.RelatorioSelecionado.Titulo}", linhas);
            Assert.Contains("DataSource Registro (1 rows)", linhas);
            Assert.Contains($"  Nome = {produto.Nome}", linhas);
            Assert.Contains("  Quantidade = 5", linhas);
        }

        [Fact]
        public void DocumentoVenda_SemAcaoEscolhida_VisualizaAVendaComItens()
        {
            var venda = f.NovaVenda(f.NovaPessoa(), f.NovoProduto(), 4);
            Venda lida;
            using (var cx = new Conexao())
                lida = new VendaDal(cx).Carregar(f.Empresa, venda.Id);
            var rpt = new VendaRpt();

            // Acao is left unset, so the report chooses its own action. The assertion below shows
            // it becomes Visualizar.
            rpt.Imprimir(lida);

            // An A4 report with no action chosen is previewed.
            Assert.Equal(AcaoRelatorio.Visualizar, rpt.Acao);
            var linhas = File.ReadAllLines(rpt.PathPrepared);
            Assert.Equal("Report rptvenda_A4", linhas[0]);
            Assert.Contains("DataSource Venda (1 rows)", linhas);
            Assert.Contains($"  Id = {venda.Id}", linhas);
            // Items are printed as a count line followed by indexed fields, e.g.
            // "Itens[0].Quantidade".
            Assert.Contains("  Itens: 1 items", linhas);
            Assert.Contains("  Itens[0].Quantidade = 4", linhas);
        }

        [Fact]
        public void DocumentoBoleto_PagadorIncompleto_RecarregaDaFaturaEGeraPdf()
        {
            var pessoa = f.NovaPessoa();
            var fatura = new Fatura
            {
                Tipo = FaturaTipo.ContasReceber, IdEmpresa = f.Empresa.Id, Pessoa = pessoa, Lancamento = DateTimeOffset.Now, Vencimento = DateTime.Today.AddDays(30),
                FormaCobranca = f.Forma, PlanoConta = f.Plano, Documento = Unico("BOL"), Parcela = 1, Descricao = "Boleto", Valor = 99.9m,
            };
            using (var cx = new Conexao())
                new FaturaDal(cx).Salvar(fatura);
            // The boleto's invoice and the payer passed to GerarPdf hold only ids. The payer's
            // RazaoSocial in the PDF must therefore come from the stored rows.
            var boleto = new FaturaBoleto
            {
                Fatura = new Fatura { Id = fatura.Id }, Documento = "123456", Sacado = "Sacado", Vencimento = fatura.Vencimento, Valor = 99.9m,
                ContaApi = new Conta { BancoNumero = 756, AgenciaNumero = "1234", Cedente = "99999", MostrarComprovanteEntregaBoleto = true },
            };

            byte[] pdf = new BoletoRpt().GerarPdf(boleto, f.Empresa, new Pessoa { Id = pessoa.Id });

            string texto = Encoding.Latin1.GetString(pdf);
            Assert.StartsWith("%PDF-1.4", texto);
            Assert.Contains("(Parameter ImprimeViaEntrega = Sim) '", texto);
            Assert.Contains("(DataSource Pagador \\(1 rows\\)) '", texto);
            Assert.Contains($"(  RazaoSocial = {pessoa.RazaoSocial}) '", texto);
            // The logo field is printed as its byte count, and the pattern requires a non-zero
            // count, e.g. "byte[2048]".
            Assert.Matches(@"\(  LogoBanco = byte\[[1-9][0-9]*\]\) '", texto);

            // With only the bank number changed, GerarPdf throws NotImplementedException.
            boleto.ContaApi.BancoNumero = 1;
            Assert.Throws<NotImplementedException>(() => new BoletoRpt().GerarPdf(boleto, f.Empresa, new Pessoa { Id = pessoa.Id }));
        }

        [Fact]
        public void DocumentoDfe_NFeDeHomologacao_ImprimeOXmlGuardadoComAsMensagens()
        {
            string chave = Chave();
            // A fixed instant with a -3 h offset, so the expected protocol text below formats the
            // same date and time the report reads from the XML.
            var recebimento = new DateTimeOffset(2024, 5, 10, 10, 5, 0, TimeSpan.FromHours(-3));
            // A minimal processed NFe in the homologation environment. It carries only issue data,
            // recipient name, ICMS total and an authorisation protocol with status 100.
            var proc = new nfeProc
            {
                versao = "4.00",
                NFe = new NFe.Classes.NFe
                {
                    infNFe = new infNFe
                    {
                        versao = "4.00", Id = "NFe" + chave,
                        ide = new ide { dhEmi = recebimento, tpAmb = TipoAmbiente.Homologacao, tpEmis = TipoEmissao.teNormal, nNF = 77, serie = 1 },
                        dest = new dest { xNome = Unico("Destinatario") },
                        total = new total { ICMSTot = new ICMSTot { vNF = 123.45m } },
                    },
                },
                protNFe = new protNFe { versao = "4.00", infProt = new infProt { chNFe = chave, nProt = "135000000000001", cStat = 100, dhRecbto = recebimento, tpAmb = TipoAmbiente.Homologacao } },
            };
            // The XML is serialized by FuncoesXml, stored as UTF-8 bytes under the generated key,
            // and flagged as own issue.
            using (var cx = new Conexao())
                new DfeXmlDal(cx).Salvar(new DfeXml { EmissaoPropria = true, ChaveAcesso = chave, XmlBytes = Encoding.UTF8.GetBytes(FuncoesXml.ClasseParaXmlString(proc)) });

            // The Dfe passed holds only model, status, key and own-issue flag. Everything else on
            // the page must come from the XML saved above under the same key.
            var linhas = Visualizar(new DfeRpt(), r => r.ImprimirNFe(new Dfe { Modelo = DfeModelo.NFe, Status = DfeStatus.Emitido, ChaveAcesso = chave, EmissaoPropria = true }));

            Assert.Equal("Report rptNFeRetrato", linhas[0]);
            Assert.Contains("Parameter Mensagem = NFe sem Valor Fiscal - HOMOLOGAÇÃO", linhas);
            Assert.Contains("Parameter ContingenciaDescricao = PROTOCOLO DE AUTORIZAÇÃO DE USO", linhas);
            // Protocol number and receipt time joined with " - ", the time as dd/MM/yyyy HH:mm:ss.
            Assert.Contains($"Parameter ContingenciaValor = 135000000000001 - {recebimento:dd/MM/yyyy HH:mm:ss}", linhas);
            // The total holds only ICMSTot, and the ISSQN section is expected off.
            Assert.Contains("Parameter ImprimirISSQN = False", linhas);
            Assert.Contains($"  NFe.infNFe.dest.xNome = {proc.NFe.infNFe.dest.xNome}", linhas);
        }

        [Fact]
        public void DocumentoDfe_NFePendente_PreviaComACidadeDoEmitente()
        {
            Produto produto;
            // The product is reloaded with the full load before it becomes an invoice item.
            using (var cx = new Conexao())
                produto = new ProdutoDal(cx).Carregar(f.NovoProduto().Id, CargaBusca.Completa);
            var destinatario = f.NovaPessoa();
            // The address is added only in memory. The pending NFe is printed from these objects,
            // not from stored XML.
            destinatario.Enderecos.Add(new PessoaEndereco { Tipo = TipoEndereco.Padrao, Endereco = new Endereco { Logradouro = "Rua B", Numero = "2", Bairro = "Centro", Cep = "01001000", Cidade = f.Cidade } });
            var dfe = DfeBll.Novo(f.Empresa.Id, true);
            dfe.Modelo = DfeModelo.NFe;
            dfe.Status = DfeStatus.Pendente;
            dfe.Destinatario = destinatario;
            dfe.NaturezaOperacao = new NaturezaOperacao { Nome = "Venda" };
            // The item is built, priced, taxed with the given fiscal table row and added to Itens.
            // Only then does CalcularTotais run over the document.
            var item = DfeItemBll.Novo(dfe, produto);
            item.Quantidade = 1;
            item.ValorUnitario = 10;
            DfeItemBll.CalcularImpostosItem(item, "Produto", new TabelaFiscalItem { Cfop = 5102, IcmsCst = "40", PisCst = "07", CofinsCst = "07" });
            dfe.Itens.Add(item);
            DfeBll.CalcularTotais(dfe);

            var linhas = Visualizar(new DfeRpt(), r => r.ImprimirNFe(dfe));

            // The emitter's municipality code must equal the IBGE code of the fixture city.
            Assert.Contains($"  NFe.infNFe.emit.enderEmit.cMun = {f.Cidade.Ibge}", linhas);
        }

        [Fact]
        public void DocumentoEntrega_Romaneio_TituloComNumeroEPrevisao()
        {
            var venda = f.NovaVenda(f.NovaPessoa(), f.NovoProduto(), 5);
            var romaneio = new RomaneioEntrega { IdEmpresa = f.Empresa.Id, Previsao = DateTime.Today.AddDays(1), Observacao = Unico("Manhã") };
            RomaneioEntrega lido;
            using (var cx = new Conexao())
            {
                new RomaneioEntregaDal(cx).Salvar(romaneio);
                // Single throws unless the sale has exactly one item, which is linked to the route
                // with all 5 units.
                var item = new VendaItemDal(cx).Listar(venda: venda).Single();
                new RomaneioEntregaItemDal(cx).Salvar(new RomaneioEntregaItem { Romaneio = romaneio, VendaItem = item, Quantidade = 5 });
                lido = new RomaneioEntregaDal(cx).Carregar(romaneio.Id);
            }

            var linhas = Visualizar(new RomaneioEntregaRpt(), r => r.ImprimirRomaneio(lido));

            // Title with the route id and its expected date, e.g. "Romaneio de Entrega 12 de
            // 05/03/2025".
            Assert.Contains($"Parameter Titulo = {string.Format("Romaneio de Entrega {0:N0} de {1:dd/MM/yyyy}", romaneio.Id, romaneio.Previsao)}", linhas);
            Assert.Contains("DataSource Romaneio (1 rows)", linhas);
            Assert.Contains($"  Observacao = {romaneio.Observacao}", linhas);
            Assert.Contains("  Itens: 1 items", linhas);
        }

        /// <summary>
        /// Builds a 42-character key from "3526", 20 digits of the current ticks padded with zeros,
        /// a 9-digit random number, "55" and "0000001". The ticks and the random part make keys
        /// differ between calls.
        /// </summary>
        static string Chave() => "3526" + DateTime.Now.Ticks.ToString().PadLeft(20, '0').Substring(0, 20) + new Random().Next(100000000, 999999999) + "55" + "0000001";

        [Fact]
        public void TelasDeRelatorio_ImprimemEmpresaEPeriodoDosFiltros()
        {
            // A period from 40 days ago to 3 days ago, so the start and end dates print as
            // distinct values.
            DateTime ini = DateTime.Today.AddDays(-40), fim = DateTime.Today.AddDays(-3);
            // One report per screen, each screen given the same company and period. ContaPagar
            // also filters by due date.
            var telas = new (Relatorio_ViewModel vm, int id)[]
            {
                (new RelatorioFinanceiro_ViewModel { FiltroEmpresa = f.Empresa.Id, FiltroDataInicial = ini, FiltroDataFinal = fim, FiltroFaturaData = FaturaFiltroData.Vencimento }, (int)TipoRelatorio.ContaPagar),
                (new RelatorioFiscal_ViewModel { FiltroEmpresa = f.Empresa.Id, FiltroDataInicial = ini, FiltroDataFinal = fim }, NivelAcessoBll.NivRelDfe_DocumentoEmitidosSintetico),
                (new RelatorioComercialCompra_ViewModel { FiltroEmpresa = f.Empresa.Id, FiltroDataInicial = ini, FiltroDataFinal = fim }, NivelAcessoBll.NivRelCompra_PedidoCompraSintetico),
                (new RelatorioComercialVenda_ViewModel { FiltroEmpresa = f.Empresa.Id, FiltroDataInicial = ini, FiltroDataFinal = fim }, NivelAcessoBll.NivRelVenda_VendaListagemSintetica),
                (new RelatorioGerencial_ViewModel { FiltroEmpresa = f.Empresa.Id, FiltroDataInicial = ini, FiltroDataFinal = fim }, NivelAcessoBll.NivRelGerencial_ResultadoVendaProduto),
            };
            foreach (var (vm, id) in telas)
            {
                // Each screen must write exactly one "Filtros" parameter line.
                string filtros = Assert.Single(ComercialVendaAgrupadoTests.Imprimir(vm, id), l => l.StartsWith("Parameter Filtros = "));
                // The company id is padded to three digits, e.g. 12 becomes "012", and followed by
                // the " |" separator.
                Assert.Contains($"Empresa: {f.Empresa.Id:D3} |", filtros);
                Assert.Contains($"{ini:dd/MM/yyyy} a {fim:dd/MM/yyyy} |", filtros);
            }
        }

        [Fact]
        public void ListagensSinteticaEAnalitica_DiferemNoModoAnalitico()
        {
            // Each pair shares one view model, so both reports run with the same default filters
            // and differ only in the chosen id.
            var pares = new (Relatorio_ViewModel vm, int sintetico, int analitico)[]
            {
                (new RelatorioComercialCompra_ViewModel(), NivelAcessoBll.NivRelCompra_PedidoCompraSintetico, NivelAcessoBll.NivRelCompra_PedidoCompraAnalitico),
                (new RelatorioComercialCompra_ViewModel(), NivelAcessoBll.NivRelCompra_EntradaNotaFiscalSintetico, NivelAcessoBll.NivRelCompra_EntradaNotaFiscalAnalitico),
                (new RelatorioFiscal_ViewModel(), NivelAcessoBll.NivRelDfe_DocumentoEmitidosSintetico, NivelAcessoBll.NivRelDfe_DocumentoEmitidosAnalitico),
                (new RelatorioComercialVenda_ViewModel(), NivelAcessoBll.NivRelVenda_BonificacaoListagemSintetica, NivelAcessoBll.NivRelVenda_BonificacaoListagemAnalitica),
            };
            foreach (var (vm, sintetico, analitico) in pares)
            {
                var resumo = ComercialVendaAgrupadoTests.Imprimir(vm, sintetico);
                var detalhe = ComercialVendaAgrupadoTests.Imprimir(vm, analitico);
                // Summary and detailed listings use the same report layout. Only the Analitico
                // parameter tells them apart.
                Assert.Equal(resumo[0], detalhe[0]);
                Assert.Contains("Parameter Analitico = False", resumo);
                Assert.Contains("Parameter Analitico = True", detalhe);
            }
        }
    }
}
