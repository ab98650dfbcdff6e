/*
 * Registers an issuing company once per test run, with a freshly made self-signed A1 certificate,
 * a sale nature, fiscal and NCM rows and a customer. The tests then drive the document screens'
 * view models the way their windows do: they save and issue NFe and NFC-e documents, enter a
 * third-party document and void a range of numbers. Static fields carry that setup across test
 * instances, and the constructor logs in as the issuing company before each test. Documento opens
 * a document, Item builds an item in a second view model and hands it over through Tag, and Emitir
 * issues the document and reloads it. Two tests call the business classes directly to check CFOP
 * validation and the PIS, COFINS and IBS arithmetic.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Lorlaren.Business;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Xunit;

namespace Lorlaren.UI.ViewModel.Tests
{
    /// <summary>
    /// DFe Avulso and Entrada Manual (DfeCadastro_Window with DfeItemCadastro_Window) and Inutilização, against
    /// the SEFAZ stand-in, logged in to an issuing company registered once through the Empresas window with its
    /// address, state registration, A1 certificate and NFC-e code; the fiscal table gets CFOP 5102 for a sale
    /// nature. Each test logs back in to the fixture's company when it ends.
    /// </summary>
    [Collection("ViewModel")]
    public sealed class DfeEmissaoTests : IDisposable
    {
        /// <summary>
        /// These fields are static because xUnit builds a new instance for each test. A null server
        /// means Preparar has not run yet, and Preparar fills the other three statics.
        /// </summary>
        static SefazServer.Servidor _sefaz;
        static Empresa _emitente;
        static NaturezaOperacao _natureza;
        static Pessoa _cliente;
        readonly ViewModelFixture _f;

        public DfeEmissaoTests(ViewModelFixture f)
        {
            _f = f;
            // Only the first instance prepares. Later ones reuse the same company, nature and
            // customer, so every test in the class shares the same stored rows.
            if (_sefaz == null) Preparar(f);
            // Every test runs logged in as the issuing company; a failed login stops the test
            // here.
            Assert.True(ViewModelFixture.Login(_emitente).Sucesso);
        }

        /// <summary>
        /// The result of this login is not checked.
        /// </summary>
        public void Dispose() => ViewModelFixture.Login(_f.Empresa);

        static void Preparar(ViewModelFixture f)
        {
            _sefaz = new SefazServer.Servidor();
            // Environment variables apply to the whole process, so the server's Url set here stays
            // in force for every later test in the run.
            Environment.SetEnvironmentVariable("LORLAREN_SEFAZ_URL", _sefaz.Url);
            // This is set on the shared local configuration before the company is saved or any
            // document is issued.
            ConfiguracaoLocal.Current.ConfiguracaoDfe.AmbienteProducao = false;
            byte[] pfx;
            // The certificate's subject carries the same CNPJ as the company below. Its validity
            // starts a day back, so it is already valid when used, and it runs for a year. The PFX
            // is exported with the password 1234, the same Senha stored in DadosCertificado, and
            // the key and certificate are disposed once the bytes are taken.
            using (var rsa = RSA.Create(2048))
            using (var certificado = new CertificateRequest("CN=EMPRESA DE TESTE:11222333000181", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1).CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(1)))
                pfx = certificado.Export(X509ContentType.Pfx, "1234");
            // The company is saved through the Empresas screen's view model, so the screen's
            // validation and save run as they do for a user.
            var empresa = new Empresa_ViewModel
            {
                EmpresaSelecionada = new Empresa
                {
                    RazaoSocial = ViewModelFixture.Unico("Emitente"), NomeFantasia = ViewModelFixture.Unico("Loja"), Cnpj = "11222333000181", InscricaoEstadual = "111222333444",
                    EnderecoLogradouro = "Rua da Loja", EnderecoNumero = "100", EnderecoBairro = "Centro", EnderecoCep = "01002000", EnderecoCidade = f.Cidade, Telefone1 = "1133334444",
                    DadosCertificado = new EmpresaDadosCertificado { Tipo = TipoCertificadoDigital.A1ArrayBytes, Senha = "1234", Arquivo = pfx },
                    ConfiguracaoDfe = new EmpresaConfiguracaoDfe { CscId = "000001", CscToken = "0123456789ABCDEF" },
                }
            };
            Comando.Ok(empresa, empresa.SalvarCommand);
            // The selected company after the save is the one kept, so later logins use the stored
            // record.
            _emitente = empresa.EmpresaSelecionada;

            using (var cx = new Conexao())
            {
                _natureza = new NaturezaOperacao { Nome = ViewModelFixture.Unico("Venda") };
                new NaturezaOperacaoDal(cx).Salvar(_natureza);
                // This row ties the new nature to the fixture's tax table for SP with CFOP 5102
                // and the ICMS, PIS and COFINS CSTs 40, 07 and 07.
                new TabelaFiscalItemDal(cx).Salvar(new TabelaFiscalItem
                {
                    Tabela = f.TabelaFiscal, Natureza = _natureza, Uf = UnidadeFederativa.SP, Cfop = 5102, IcmsCst = "40", PisCst = "07", CofinsCst = "07"
                });
                new TabelaNcmDal(cx).Salvar(new TabelaNcm { Uf = UnidadeFederativa.SP, Numero = "32081010", Descricao = "Tintas", Nacional = 13.45m, Estadual = 18m });

                // The customer is both client and supplier. The own-document tests use it as
                // recipient, and the manual entry test uses it as issuer.
                _cliente = new Pessoa
                {
                    RazaoSocial = ViewModelFixture.Unico("Cliente"), NomeFantasia = ViewModelFixture.Unico("Cliente"), Cnpj = "11444777000161", TipoPessoa = TipoPessoa.Juridica,
                    ContribuinteIcms = ContribuinteIcms.NaoContribuinte, IsCliente = true, IsFornecedor = true, Status = StatusPessoa.Ativo,
                };
                new PessoaDal(cx).Salvar(_cliente);
                new PessoaEnderecoDal(cx).Salvar(new PessoaEndereco { IdPessoa = _cliente.Id, Tipo = TipoEndereco.Padrao, Endereco = new Endereco { Logradouro = "Rua do Cliente", Numero = "10", Bairro = "Centro", Cep = "01001000", Cidade = f.Cidade } });
                // The person is reloaded with CargaBusca.Completa, so the static holds the stored
                // person together with the address saved just above, not the object built here.
                _cliente = new PessoaDal(cx).Carregar(_cliente.Id, CargaBusca.Completa);
            }
        }

        [Fact]
        public void NFe_com_dois_itens_escolhidos_pela_tela_e_autorizada()
        {
            var vm = Documento(DfeModelo.NFe);
            Item(vm, _f.NovoProduto());
            Item(vm, _f.NovoProduto());
            // The document is saved first, and Emitir is then passed this saved document.
            Comando.Ok(vm, vm.SalvarDfeCommand);

            var dfe = Emitir(vm);
            // Status and item count come from the reloaded record, so they show what was stored,
            // not the view model's copy.
            Assert.Equal(DfeStatus.Emitido, dfe.Status);
            Assert.Equal(2, dfe.Itens.Count);
        }

        [Fact]
        public void NFCe_com_cnpj_do_cupom_invalido_e_recusada_e_com_cnpj_valido_salva()
        {
            var vm = Documento(DfeModelo.NFCe);
            Item(vm, _f.NovoProduto());
            // This differs from the customer's CNPJ only in its last digit, one of the check
            // digits, so the save is refused. The next assignment puts back the customer's own
            // CNPJ, which saves.
            vm.DfeSelecionado.CnpjCupom = "11444777000160";
            Comando.Falha(vm, vm.SalvarDfeCommand, "O Cpf/Cnpj do cupom fiscal é inválido");

            vm.DfeSelecionado.CnpjCupom = "11444777000161";
            Comando.Ok(vm, vm.SalvarDfeCommand);
        }

        [Fact]
        public void Cfop_de_entrada_numa_NFe_de_saida_e_recusado()
        {
            // The item is built directly on the business classes, with no screen: a new document
            // for the issuing company, set to NFe, with an item carrying CFOP 1102.
            var item = new DfeItem { Dfe = DfeBll.Novo(_emitente.Id, true), Cfop = 1102 };
            item.Dfe.Modelo = DfeModelo.NFe;
            // The refusal is expected as an ArgumentException whose message is checked; this ref
            // string is not asserted.
            var resposta = string.Empty;
            using (var cx = new Conexao())
                Assert.StartsWith("O CFOP informado está incorreto", Assert.Throws<ArgumentException>(() => DfeItemBll.ValidarRegrasNegocio(item, cx, ref resposta)).Message);
        }

        [Fact]
        public void Pis_e_Cofins_por_quantidade_valem_a_quantidade_vezes_o_valor_por_unidade()
        {
            var item = DfeItemBll.Novo(DfeBll.Novo(_emitente.Id, true), _f.NovoProduto());
            item.Quantidade = 10;
            item.Pis.Cst = "03";
            item.Pis.AliquotaEmReais = 0.50m;
            item.Cofins.Cst = "03";
            item.Cofins.AliquotaEmReais = 2.30m;

            // With 10 units, PIS is 10 × 0.50 = 5.00 and COFINS is 10 × 2.30 = 23.00.
            DfeItemBll.CalcularImpostosItem(item, "Quantidade", new TabelaFiscalItem());

            Assert.Equal(5.00m, item.Pis.Valor);
            Assert.Equal(23.00m, item.Cofins.Valor);
        }

        [Fact]
        public void Diferimento_do_Ibs_com_reducao_vale_a_base_vezes_a_aliquota_efetiva_e_o_percentual_diferido()
        {
            var item = DfeItemBll.Novo(DfeBll.Novo(_emitente.Id, true), _f.NovoProduto());
            item.Quantidade = 10;
            item.ValorUnitario = 100;

            // The effective rates of 0.05 equal the 0.10 rates reduced by 50%. The state and
            // municipal settings are identical, so both deferred values come out the same.
            DfeItemBll.CalcularImpostosItem(item, "Produto", new TabelaFiscalItem
            {
                IcmsCst = "40", PisCst = "07", CofinsCst = "07", IbsCbsCst = 510,
                IbsUfAliquota = 0.10m, IbsUfReducaoAliquota = 50, IbsUfEfetivaAliquota = 0.05m, IbsUfDiferimentoAliquota = 40,
                IbsMunAliquota = 0.10m, IbsMunReducaoAliquota = 50, IbsMunEfetivaAliquota = 0.05m, IbsMunDiferimentoAliquota = 40,
            });

            // 1000.00 × 0.05% × 40% = 0.20.
            Assert.Equal(1000.00m, item.IbsCbs.BaseCalculo);
            Assert.Equal(0.20m, item.IbsCbs.IbsUfDiferimentoValor);
            Assert.Equal(0.20m, item.IbsCbs.IbsMunDiferimentoValor);
        }

        [Fact]
        public void Entrada_manual_salva_com_chave_valida_e_recusa_digito_errado()
        {
            // On the third-party screen model the customer is the document's issuer, and model,
            // series and number are typed by hand instead of drawn from the company's numbering.
            var vm = new DfeTerceiro_ViewModel();
            Comando.Ok(vm, vm.CadastrarCommand);
            Comando.Ok(vm, vm.InicializarObjetosCommand);
            vm.DfeSelecionado.Emitente = _cliente;
            vm.DfeSelecionado.NaturezaOperacao = _natureza;
            vm.DfeSelecionado.Modelo = DfeModelo.NFe;
            vm.DfeSelecionado.Serie = 1;
            vm.DfeSelecionado.Numero = 123;
            Item(vm, _f.NovoProduto());
            // The two keys differ only in their final digit. The first is refused with the
            // invalid-key message; the second saves and gets an Id.
            vm.DfeSelecionado.ChaveAcesso = "35240111444777000161550010000001231000000127";
            Comando.Falha(vm, vm.SalvarDfeCommand, "A chave de acesso do DFe está inválida");

            vm.DfeSelecionado.ChaveAcesso = "35240111444777000161550010000001231000000126";
            Comando.Ok(vm, vm.SalvarDfeCommand);
            Assert.True(vm.DfeSelecionado.Id > 0);
        }

        [Fact]
        public void Inutilizacao_pela_tela_e_homologada()
        {
            var vm = new DfeInutilizacao_ViewModel(null);
            long inicio;
            // Starting 500 past the company's current NFe number places the three-number range,
            // from inicio to inicio + 2, beyond the numbering in use.
            using (var cx = new Conexao())
                inicio = DfeNumeracaoBll.Carregar(_emitente.Id, DfeModelo.NFe, cx).Numero + 500;
            vm.InutilizacaoSelecionada.Modelo = DfeModelo.NFe;
            vm.InutilizacaoSelecionada.Serie = 1;
            vm.InutilizacaoSelecionada.Ano = DateTime.Today.Year;
            vm.InutilizacaoSelecionada.NumeroInicial = inicio;
            vm.InutilizacaoSelecionada.NumeroFinal = inicio + 2;
            vm.InutilizacaoSelecionada.Justificativa = "Numeracao pulada por falha no sistema";

            Comando.Ok(vm, vm.InutilizarCommand);
            Assert.Equal("Inutilização de número homologado", vm.RespostaComando);
        }

        /// <summary>DfeCadastro_Window: Cadastrar, then the recipient, the nature, the model and its numbering.</summary>
        DfePropria_ViewModel Documento(DfeModelo modelo)
        {
            var vm = new DfePropria_ViewModel();
            Comando.Ok(vm, vm.CadastrarCommand);
            Comando.Ok(vm, vm.InicializarObjetosCommand);
            vm.DfeSelecionado.Destinatario = _cliente;
            vm.DfeSelecionado.NaturezaOperacao = _natureza;
            vm.DfeSelecionado.Modelo = modelo;
            // The model is set before NumeracaoCommand, so the numbering is taken for that model.
            Comando.Ok(vm, vm.NumeracaoCommand);
            return vm;
        }

        /// <summary>
        /// DfeItemCadastro_Window: its own view model on the caller's document, the product chosen, the quantity
        /// typed, F5; the caller then adds the item it returns.
        /// </summary>
        static void Item(Dfe_ViewModel documento, Produto produto)
        {
            // A separate view model of the same kind as the caller's stands for the item window
            // and shares the caller's DfeSelecionado.
            var vm = documento is DfePropria_ViewModel ? (Dfe_ViewModel)new DfePropria_ViewModel() : new DfeTerceiro_ViewModel();
            vm.DfeSelecionado = documento.DfeSelecionado;
            vm.IsEditando = true;
            vm.DfeItemAlterando = new DfeItem();
            Comando.Ok(vm, vm.InicializarItemAlterandoCommand);
            // The item being edited is also made the selected one before the product is changed on
            // it.
            vm.DfeItemSelecionado = vm.DfeItemAlterando;
            Comando.Ok(vm, vm.AlterarProdutoCommand, produto);
            // Each item is 2 units at 10.00, and the calculation then runs with "Quantidade".
            vm.DfeItemAlterando.Quantidade = 2;
            vm.DfeItemAlterando.ValorUnitario = 10;
            Comando.Ok(vm, vm.CalculaItemAlterandoCommand, "Quantidade");
            Comando.Ok(vm, vm.ValidarItemCommand);
            // Tag carries the finished item to the caller's AdicionarItemCommand, the way the
            // window hands it over.
            documento.Tag = vm.DfeItemAlterando;
            Comando.Ok(documento, documento.AdicionarItemCommand);
        }

        /// <summary>Emitir on the saved document, as the window passes it; returns the stored document.</summary>
        static Dfe Emitir(DfePropria_ViewModel vm)
        {
            // Tag carries a one-element list holding the current document.
            vm.Tag = new List<Dfe> { vm.DfeSelecionado };
            Comando.Ok(vm, vm.EmitirCommand);
            // The document is reloaded with its full load, so Status and Itens reflect what was
            // stored.
            using (var cx = new Conexao())
                return new DfeDal(cx).Carregar(vm.DfeSelecionado.Id, CargaBusca.Completa);
        }
    }
}
