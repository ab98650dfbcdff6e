/*
 * Runs electronic fiscal documents end to end through the Dfe collection's shared DfeFixture.
 * Fixture sales become NF-e, NFC-e or SAT documents, which Emitir loads, adjusts and sends with
 * Nfe or Sat. The tests then read back status, access key and stored XML through DfeDal and
 * DfeXmlDal. Cancellation, number voiding, NSU download and XML import go through the same Nfe
 * class against the fixture's Sefaz. Tests that change the issuer's tax regime or the local
 * environment restore it in finally, and document numbers come from DfeNumeracaoBll, whose
 * sequence every test advances.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DFe.Classes.Flags;
using DFe.Utils;
using Lorlaren.Business;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using NFe.Classes;
using Xunit;

namespace Lorlaren.DFe.Tests
{
    [Collection("Dfe")]
    public sealed class DfeTests
    {
        private readonly DfeFixture _f;

        public DfeTests(DfeFixture f) { _f = f; }

        [Fact]
        public void NfeDaVenda_AutorizadaNaSefaz_GuardaProtocoloEXml()
        {
            // The issued note is expected to have status Emitido, a 44-digit key beginning 35, and
            // protocol cStat 100 whose number matches ProtocoloEmissao. It must also carry the
            // fixture sale's 2 units totalling 50.
            var dfe = NfeDaVenda();

            Assert.Equal("Documento emitido com sucesso", Emitir(dfe));

            using (var cx = new Conexao())
            {
                var lida = new DfeDal(cx).Carregar(dfe.Id, CargaBusca.Simples);
                Assert.Equal(DfeStatus.Emitido, lida.Status);
                Assert.Matches("^35[0-9]{42}$", lida.ChaveAcesso);
                var proc = new DfeXmlDal(cx).Carregar(lida.ChaveAcesso).XmlContent.XmlStringParaClasse<nfeProc>();
                Assert.Equal(100, proc.protNFe.infProt.cStat);
                Assert.Equal(lida.ProtocoloEmissao, proc.protNFe.infProt.nProt);
                Assert.Equal(_f.Cliente.Cnpj, proc.NFe.infNFe.dest.CNPJ);
                Assert.Equal(2m, Assert.Single(proc.NFe.infNFe.det).prod.qCom);
                Assert.Equal(50m, proc.NFe.infNFe.total.ICMSTot.vNF);
            }
        }

        [Fact]
        public void NfeDaVenda_NumeroDeOitoDigitos_AutorizadaComCodigoNumericoDeOitoDigitos()
        {
            // The company's NF-e numbering is moved past 10,000,000, as its settings allow.
            using (var cx = new Conexao())
            {
                var numeracao = DfeNumeracaoBll.Carregar(_f.Emitente.Id, DfeModelo.NFe, cx);
                // Adds 20,000,000 to the stored sequence, so the next number has eight digits, the
                // same width as cNF. The test checks that cNF is still an eight-digit code that
                // differs from nNF.
                numeracao.Numero += 20000000;
                new DfeNumeracaoDal(cx).Salvar(numeracao);
            }
            var dfe = NfeDaVenda();

            Assert.Equal("Documento emitido com sucesso", Emitir(dfe));

            using (var cx = new Conexao())
            {
                var lida = new DfeDal(cx).Carregar(dfe.Id, CargaBusca.Simples);
                Assert.Matches("^35[0-9]{42}$", lida.ChaveAcesso);
                var ide = new DfeXmlDal(cx).Carregar(lida.ChaveAcesso).XmlContent.XmlStringParaClasse<nfeProc>().NFe.infNFe.ide;
                Assert.True(ide.nNF > 20000000);
                Assert.Matches("^[0-9]{8}$", ide.cNF);
                Assert.NotEqual(ide.nNF.ToString(), ide.cNF);
            }
        }

        [Fact]
        public void Cancelar_RegistraEventoEConsultaDevolveCancelada()
        {
            var dfe = NfeDaVenda();
            Emitir(dfe);
            using (var cx = new Conexao())
                dfe = new DfeDal(cx).Carregar(dfe.Id, CargaBusca.Simples);

            var resposta = string.Empty;
            using (var nfe = new Nfe(DfeModelo.NFe, CarregarEmpresa(dfe.IdEmpresa)))
                nfe.Cancelar(dfe, "Cancelamento de teste pelo cliente", ref resposta);

            Assert.Equal("135 Evento registrado e vinculado a NF-e", resposta);
            using (var cx = new Conexao())
            {
                // After the cancel, the document is Cancelado and exactly one event exists for its
                // key, with the event's XML stored under the event key.
                Assert.Equal(DfeStatus.Cancelado, new DfeDal(cx).Carregar(dfe.Id, CargaBusca.Simples).Status);
                var evento = Assert.Single(new DfeEventoDal(cx).Listar(dfe.ChaveAcesso));
                Assert.Equal(110111, evento.TipoEvento);
                Assert.Contains("<procEventoNFe", new DfeXmlDal(cx).Carregar(evento.ChaveEvento).XmlContent);
            }

            using (var nfe = new Nfe(DfeModelo.NFe, CarregarEmpresa(dfe.IdEmpresa)))
                nfe.Consultar(dfe, ref resposta);
            Assert.Equal("Cancelamento de NF-e homologado", resposta);
        }

        [Fact]
        public void Inutilizar_HomologaFaixaEGuardaXml_ERecusaAMesmaFaixa()
        {
            long inicio;
            using (var cx = new Conexao())
                inicio = DfeNumeracaoBll.Carregar(_f.Emitente.Id, DfeModelo.NFe, cx).Numero + 500;
            var inutilizacao = new DfeInutilizacao
            {
                IdEmpresa = _f.Emitente.Id, Modelo = DfeModelo.NFe, Serie = 1, Ano = DateTime.Today.Year,
                NumeroInicial = inicio, NumeroFinal = inicio + 4, Justificativa = "Numeracao pulada por falha no sistema"
            };

            var resposta = string.Empty;
            using (var nfe = new Nfe(DfeModelo.NFe, CarregarEmpresa(_f.Emitente.Id)))
                nfe.Inutilizar(inutilizacao, ref resposta);

            Assert.Equal("Inutilização de número homologado", resposta);
            // The key ends with 55001 followed by both range ends padded to nine digits; for
            // example, inicio 1234 gives ...55001000001234000001238.
            Assert.EndsWith($"55001{inicio:000000000}{inicio + 4:000000000}", inutilizacao.ChaveAcesso);
            using (var cx = new Conexao())
            {
                Assert.Contains(new DfeInutilizacaoDal(cx).Listar(_f.Emitente, DfeModelo.NFe), i => i.ChaveAcesso == inutilizacao.ChaveAcesso);
                Assert.Contains("<procInutNFe", new DfeXmlDal(cx).Carregar(inutilizacao.ChaveAcesso).XmlContent);
            }

            using (var nfe = new Nfe(DfeModelo.NFe, CarregarEmpresa(_f.Emitente.Id)))
            {
                // Voiding the same range again throws with the SEFAZ rejection text.
                var repetida = Assert.Throws<Exception>(() => nfe.Inutilizar(inutilizacao, ref resposta));
                Assert.Equal("Rejeição: Uma NF-e da faixa já está inutilizada na Base de dados da SEFAZ", repetida.Message);
            }
        }

        [Fact]
        public void CarregarNsu_DestinatarioRecebeANotaEmitidaParaEle()
        {
            var dfe = NfeDaVenda();
            Emitir(dfe);
            string chave;
            using (var cx = new Conexao())
                chave = new DfeDal(cx).Carregar(dfe.Id, CargaBusca.Simples).ChaveAcesso;

            long ultimo;
            using (var cx = new Conexao())
                ultimo = new DfeNfeNsuDal(cx).Ultimo(_f.EmpresaCliente)?.Nsu ?? 0;
            using (var nfe = new Nfe(DfeModelo.NFe, CarregarEmpresa(_f.EmpresaCliente.Id)))
                nfe.CarregarNsu(ultimo);

            using (var cx = new Conexao())
            {
                // The customer's NSU row for that key records the issuer's CNPJ, the 50 total and
                // situation Transmitido.
                var nsu = Assert.Single(new DfeNfeNsuDal(cx).Listar(chave, _f.EmpresaCliente));
                Assert.True(nsu.IsNfe);
                Assert.True(nsu.Nsu > ultimo);
                Assert.Equal(_f.Emitente.Cnpj, nsu.EmitenteCnpj);
                Assert.Equal(50m, nsu.NfeValor);
                Assert.Equal(DfeNsuSituacao.Transmitido, nsu.NfeSituacao);
            }
        }

        [Fact]
        public void CarregarDeXml_NfeProcessada_TrazAFormaDoDetalheEOStatusDoProtocolo()
        {
            var dfe = NfeDaVenda();
            // A cash payment of 50 is set on the in-memory document just before sending, so it
            // appears only in the issued XML.
            Emitir(dfe, d => d.DadosPagamento = new DfePagamento
            {
                Detalhes = new List<DfePagamentoDetalhe> { new DfePagamentoDetalhe { FormaPagamento = DfeFormaPagamento.Dinheiro, ValorPagamento = 50m } }
            });
            string xml;
            using (var cx = new Conexao())
                xml = new DfeXmlDal(cx).Carregar(new DfeDal(cx).Carregar(dfe.Id, CargaBusca.Simples).ChaveAcesso).XmlContent;

            using (var nfe = new Nfe(DfeModelo.NFe, CarregarEmpresa(_f.Emitente.Id)))
            {
                // Importing the stored processed XML yields Emitido and the cash payment detail.
                var importada = nfe.CarregarDeXml(xml);
                Assert.Equal(DfeStatus.Emitido, importada.Status);
                Assert.Equal(DfeFormaPagamento.Dinheiro, Assert.Single(importada.DadosPagamento.Detalhes).FormaPagamento);

                // The same document as the SEFAZ returns it when it denies the use.
                foreach (var cStat in new[] { 110, 205, 301, 303 })
                {
                    // The XML is parsed again for each code, so every pass changes only the
                    // protocol status of a fresh copy.
                    var proc = xml.XmlStringParaClasse<nfeProc>();
                    proc.protNFe.infProt.cStat = cStat;
                    Assert.Equal(DfeStatus.Denegado, nfe.CarregarDeXml(FuncoesXml.ClasseParaXmlString(proc)).Status);
                }
            }
        }

        [Fact]
        public void Nfce_EmitidaComQrCode()
        {
            var dfe = CupomDaVenda(DfeModelo.NFCe);

            Assert.Equal("Documento emitido com sucesso", Emitir(dfe));

            using (var cx = new Conexao())
            {
                var lida = new DfeDal(cx).Carregar(dfe.Id, CargaBusca.Simples);
                Assert.Equal(DfeStatus.Emitido, lida.Status);
                var proc = new DfeXmlDal(cx).Carregar(lida.ChaveAcesso).XmlContent.XmlStringParaClasse<nfeProc>();
                Assert.Equal(ModeloDocumento.NFCe, proc.NFe.infNFe.ide.mod);
                // The QR code starts with the Sefaz URL path, the document key and the asserted
                // fixed parameters.
                Assert.StartsWith($"{_f.Sefaz.Url}nfce/qrcode?p={lida.ChaveAcesso}|2|2|1|", proc.NFe.infNFeSupl.qrCode);
            }
        }

        [Fact]
        public void Sat_VendaEmitidaGuardaCupomENumeroDoEquipamento()
        {
            var dfe = CupomDaVenda(DfeModelo.Sat);

            Assert.Equal("Documento emitido com sucesso", Emitir(dfe));

            using (var cx = new Conexao())
            {
                var lida = new DfeDal(cx).Carregar(dfe.Id, CargaBusca.Simples);
                Assert.Equal(DfeStatus.Emitido, lida.Status);
                Assert.Matches("^35[0-9]{42}$", lida.ChaveAcesso);
                // Characters 21–22 of the key hold 59, and characters 32–37 hold the document
                // number that is stored in Numero.
                Assert.Equal("59", lida.ChaveAcesso.Substring(20, 2));
                Assert.Equal(long.Parse(lida.ChaveAcesso.Substring(31, 6)), lida.Numero);
                // NumeroSessao is filled in by the SAT issue.
                Assert.True(lida.NumeroSessao > 0);
                Assert.Contains("<CFe>", new DfeXmlDal(cx).Carregar(lida.ChaveAcesso).XmlContent);
            }
        }

        [Fact]
        public void Sat_EmProducao_CupomEmitidoNoAmbienteDeProducao()
        {
            // Switches the global local setting to production for this test only; finally sets it
            // back to false.
            ConfiguracaoLocal.Current.ConfiguracaoDfe.AmbienteProducao = true;
            try
            {
                var dfe = CupomDaVenda(DfeModelo.Sat);

                Assert.Equal("Documento emitido com sucesso", Emitir(dfe));

                using (var cx = new Conexao())
                    Assert.Contains("<tpAmb>1</tpAmb>", new DfeXmlDal(cx).Carregar(new DfeDal(cx).Carregar(dfe.Id, CargaBusca.Simples).ChaveAcesso).XmlContent);
            }
            finally
            {
                ConfiguracaoLocal.Current.ConfiguracaoDfe.AmbienteProducao = false;
            }
        }

        [Fact]
        public void Sat_CupomLevaORegimeTributarioDoEmitente()
        {
            var dfe = CupomDaVenda(DfeModelo.Sat);

            Assert.Equal("Documento emitido com sucesso", Emitir(dfe));

            using (var cx = new Conexao())
                Assert.Contains(_f.Emitente.RegimeTributario == RegimeTributario.SimplesNacional ? "<cRegTrib>1</cRegTrib>" : "<cRegTrib>3</cRegTrib>",
                    new DfeXmlDal(cx).Carregar(new DfeDal(cx).Carregar(dfe.Id, CargaBusca.Simples).ChaveAcesso).XmlContent);
        }

        [Fact]
        public void Sat_EmitenteDoSimplesComItemCsosn400_ItemVaiNoGrupoSemAliquota()
        {
            var regime = _f.Emitente.RegimeTributario;
            // The regime is saved in the database, so the old value is kept and restored in
            // finally.
            MudarRegimeDoEmitente(RegimeTributario.SimplesNacional);
            try
            {
                var dfe = CupomDaVenda(DfeModelo.Sat);

                // CSOSN 400, set on the first item just before sending, must be written in the
                // ICMSSN102 group with origin 0 and no rate.
                Assert.Equal("Documento emitido com sucesso", Emitir(dfe, d => d.Itens.First().Icms.IcmsCstCsonsn = "400"));

                using (var cx = new Conexao())
                    Assert.Contains("<ICMSSN102><Orig>0</Orig><CSOSN>400</CSOSN></ICMSSN102>",
                        new DfeXmlDal(cx).Carregar(new DfeDal(cx).Carregar(dfe.Id, CargaBusca.Simples).ChaveAcesso).XmlContent);
            }
            finally
            {
                MudarRegimeDoEmitente(regime);
            }
        }

        /// <summary>
        /// Each case pairs a regime with an ICMS code for items under tax substitution. The 40% MVA
        /// set on the item must appear in pMVAST.
        /// </summary>
        [Theory]
        [InlineData(RegimeTributario.LucroPresumido, "10")]
        [InlineData(RegimeTributario.LucroPresumido, "30")]
        [InlineData(RegimeTributario.LucroPresumido, "70")]
        [InlineData(RegimeTributario.LucroPresumido, "90")]
        [InlineData(RegimeTributario.SimplesNacional, "201")]
        [InlineData(RegimeTributario.SimplesNacional, "202")]
        public void NfeComItemComSubstituicaoTributaria_LevaAMvaDoItemNoPercentualDeMva(RegimeTributario regime, string cst)
        {
            var anterior = _f.Emitente.RegimeTributario;
            MudarRegimeDoEmitente(regime);
            try
            {
                var dfe = NfeDaVenda();

                Assert.Equal("Documento emitido com sucesso", Emitir(dfe, d =>
                {
                    var icms = d.Itens.First().Icms;
                    icms.IcmsCstCsonsn = cst;
                    icms.IcmsModalidadeBc = DfeDeterminacaoBaseIcms.ValorOperacao;
                    icms.IcmsStModalidadeBc = DfeDeterminacaoBaseIcmsSt.MargemValorAgregado;
                    icms.IcmsStIva = 40m;
                    icms.IcmsStAliquota = 18m;
                }));

                using (var cx = new Conexao())
                    Assert.Contains("<pMVAST>40", new DfeXmlDal(cx).Carregar(new DfeDal(cx).Carregar(dfe.Id, CargaBusca.Simples).ChaveAcesso).XmlContent);
            }
            finally
            {
                MudarRegimeDoEmitente(anterior);
            }
        }

        [Fact]
        public void NfeReferenciandoCupomFiscal_LevaONumeroDaEcfEODoCoo()
        {
            var dfe = NfeDaVenda();

            // References a fiscal coupon (model 2D, ECF 3, COO 1234), which is read back from
            // NFref.refECF.
            Assert.Equal("Documento emitido com sucesso", Emitir(dfe, d => d.DocumentosReferenciados.Add(new DfeDoctoReferenciado
            {
                ModeloReferenciado = DfeModeloDoctoReferenciado.CupomFiscalECF,
                DadosEcf = new DfeDoctoReferenciadoEcf { Modelo = "2D", NumeroEcf = 3, NumeroCoo = 1234 }
            })));

            using (var cx = new Conexao())
            {
                var chave = new DfeDal(cx).Carregar(dfe.Id, CargaBusca.Simples).ChaveAcesso;
                var ecf = Assert.Single(new DfeXmlDal(cx).Carregar(chave).XmlContent.XmlStringParaClasse<nfeProc>().NFe.infNFe.ide.NFref).refECF;
                Assert.Equal(3, ecf.nECF);
                Assert.Equal(1234, ecf.nCOO);
            }
        }

        [Fact]
        public void Emitir_ItemSemCstDePis_RecusadoSemEnviarNemGuardar()
        {
            var dfe = NfeDaVenda();

            // An empty PIS CST stops the issue with ArgumentException. The stored document stays
            // Pendente with no key, since the callback's change is applied only to the copy being
            // sent.
            var erro = Assert.Throws<ArgumentException>(() => Emitir(dfe, d => d.Itens.First().Pis.Cst = string.Empty));

            Assert.Equal("Cst do Pis \"\" não existe ou não foi implementado", erro.Message);
            using (var cx = new Conexao())
            {
                var lida = new DfeDal(cx).Carregar(dfe.Id, CargaBusca.Simples);
                Assert.Equal(DfeStatus.Pendente, lida.Status);
                Assert.True(string.IsNullOrEmpty(lida.ChaveAcesso));
            }
        }

        [Fact]
        public void RomaneioComItemEmDepositoDeOutraEmpresa_TransferenciaEmitidaPelaEmpresaDoDeposito()
        {
            using (var cx = new Conexao())
            {
                // The run belongs to the customer's company; its item is stocked in a deposit of the issuing company.
                var loja = new Empresa { RazaoSocial = DfeFixture.Unico("Empresa"), NomeFantasia = DfeFixture.Unico("Loja"), EnderecoCidade = _f.Emitente.EnderecoCidade, PessoaEmpresa = _f.Cliente };
                // The shop company has the fixture client as its person, so a transfer to it is
                // addressed to that client.
                new EmpresaDal(cx).Salvar(loja);
                // The global transfer nature of operation is set to the same value as the sale
                // one.
                Configuracao.Current.ConfiguracaoDfe.NaturezaOperacaoTransferencia = Configuracao.Current.ConfiguracaoDfe.NaturezaOperacaoVenda;
                var venda = _f.NovaVenda(cx);
                // The sale is marked fiscal before the run is built.
                new VendaDal(cx).AtualizarIsFiscal(venda.Id, true);
                var produto = new ProdutoDal(cx).Carregar(_f.Produto.Id, CargaBusca.Completa);
                // Cost 12.5 is set on the in-memory product that goes into the run item.
                produto.CustoFinal = 12.5m;
                var romaneio = new RomaneioEntrega { IdEmpresa = loja.Id };
                romaneio.Itens.Add(new RomaneioEntregaItem { VendaItem = new VendaItem { Venda = venda, Produto = produto, Deposito = _f.Deposito }, Quantidade = 2 });
                // The sequence is read before generation, so the transfer is expected to take the
                // next number, Numero + 1.
                var numeracao = DfeNumeracaoBll.Carregar(_f.Emitente.Id, DfeModelo.NFe, cx);

                cx.StartTransaction();
                RomaneioEntregaBll.GerarDfesTransferencia(romaneio, cx);
                cx.Commit();

                // Exactly one NF-e from the fixture issuer with that series and number, addressed
                // to the fixture client, shows that the deposit's company issued the transfer.
                var dfe = Assert.Single(new DfeDal(cx).Listar(true, _f.Emitente, modelos: new[] { DfeModelo.NFe }, serie: numeracao.Serie, numero: numeracao.Numero + 1));
                Assert.Equal(_f.Cliente.Id, dfe.Destinatario.Id);
            }
        }

        #region Auxiliares

        /// <summary>The NF-e of a stored sale, made and saved as the sales screen does.</summary>
        private Dfe NfeDaVenda()
        {
            // Creates a fixture sale and its NF-e in one transaction. DfeBll.Novo, given the list
            // of sales, builds and stores the document, whose Id Emitir later reloads.
            using (var cx = new Conexao())
            {
                var venda = _f.NovaVenda(cx);
                cx.StartTransaction();
                var dfe = DfeBll.Novo(new List<Venda> { venda }, cx, true);
                cx.Commit();
                return dfe;
            }
        }

        /// <summary>The receipt (NFC-e or SAT) of a stored sale, made as the sale's pickup does.</summary>
        private Dfe CupomDaVenda(DfeModelo modelo)
        {
            // Builds the receipt item by item. Each sale line becomes a document item with the
            // sale's quantity and price and taxes from its product's fiscal table; totals are then
            // computed and one payment in the fixture form covers the whole value.
            using (var cx = new Conexao())
            {
                var venda = _f.NovaVenda(cx);
                cx.StartTransaction();
                var dfe = DfeBll.Novo(venda.IdEmpresa, true);
                dfe.Destinatario = _f.Cliente;
                dfe.Modelo = modelo;
                dfe.CnpjCupom = _f.Cliente.Cnpj;
                dfe.NomeCupom = _f.Cliente.RazaoSocial;
                foreach (var item in new VendaItemDal(cx).Listar(null, venda))
                {
                    var dfeItem = DfeItemBll.Novo(dfe, new ProdutoDal(cx).Carregar(item.Produto.Id, CargaBusca.Completa));
                    dfeItem.Quantidade = item.Quantidade;
                    dfeItem.ValorUnitario = item.ValorUnitario;
                    DfeItemBll.CalcularImpostosItem(dfeItem, "Produto", TabelaFiscalItemBll.GetTabelaFiscalByDfeItem(dfeItem, cx));
                    dfe.Itens.Add(dfeItem);
                }
                DfeBll.CalcularTotais(dfe);
                dfe.DadosPagamento = new DfePagamento
                {
                    Detalhes = new List<DfePagamentoDetalhe> { new DfePagamentoDetalhe { FormaPagamento = _f.Forma.FormaFiscal, ValorPagamento = dfe.Totais.IcmsTotal.TotalValor } }
                };
                // The number is taken from the sequence with Incrementar before saving, inside the
                // same transaction.
                var numeracao = DfeNumeracaoBll.Incrementar(dfe.IdEmpresa, dfe.Modelo, cx);
                dfe.Serie = numeracao.Serie;
                dfe.Numero = numeracao.Numero;
                DfeBll.Salvar(dfe, cx);
                cx.Commit();
                return dfe;
            }
        }

        /// <summary>
        /// Issues the document as the own-documents screen does: the issuer and the document are loaded in full,
        /// adjusted for issue, and sent by Nfe (NF-e, NFC-e) or Sat.
        /// </summary>
        private string Emitir(Dfe dfe, Action<Dfe> antesDeEnviar = null)
        {
            // The issuer is loaded in full on its own connection. The document is reloaded
            // complete and adjusted inside a transaction that is committed before the callback, so
            // antesDeEnviar changes only the copy being sent, never the stored row.
            var emitente = CarregarEmpresa(dfe.IdEmpresa);
            var lista = new List<Dfe>();
            using (var cx = new Conexao())
            {
                cx.StartTransaction();
                lista.Add(new DfeDal(cx).Carregar(dfe.Id, CargaBusca.Completa));
                DfeBll.AjustarParaEmitir(lista[0], emitente, cx);
                cx.Commit();
            }
            antesDeEnviar?.Invoke(lista[0]);

            var avisos = string.Empty;
            // SAT goes through Sat, while NF-e and NFC-e go through Nfe with their model. The
            // result message comes back in avisos, which the tests compare with the success text.
            using (IDfe idfe = dfe.Modelo == DfeModelo.Sat ? new Sat(emitente) : (IDfe)new Nfe(dfe.Modelo, emitente))
                idfe.Emitir(lista, ref avisos);
            return avisos;
        }

        /// <summary>Changes the issuer's tax regime and saves it, as the company screen does.</summary>
        private void MudarRegimeDoEmitente(RegimeTributario regime)
        {
            // Loads the issuer complete and saves it back with only the regime changed.
            var emitente = CarregarEmpresa(_f.Emitente.Id);
            emitente.RegimeTributario = regime;
            using (var cx = new Conexao())
                new EmpresaDal(cx).Salvar(emitente);
        }

        /// <summary>
        /// Loads a company in full on a fresh connection; it serves as the issuer for every Nfe and
        /// Sat here.
        /// </summary>
        private static Empresa CarregarEmpresa(int id)
        {
            using (var cx = new Conexao())
                return new EmpresaDal(cx).Carregar(id, CargaBusca.Completa);
        }

        #endregion
    }
}
