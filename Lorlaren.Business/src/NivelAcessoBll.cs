/*
 * Declares a flat table of named integer codes, grouped by subject, with no state and no methods.
 * Each member is a public const int, so the C# compiler copies its value into every caller that
 * reads it, and changing a value only takes effect in callers once they are rebuilt. Related names
 * sit together in numeric bands, roughly one subject area per ten-thousand, and the Rel-prefixed
 * report codes use the part of a band from x9000 up. The class is partial, so other declarations
 * of it can add constants to the same set of names. The compiler rejects a repeated name but not a
 * repeated value.
 */
namespace Lorlaren.Business
{
    public static partial class NivelAcessoBll
    {
        /// <summary>
        /// Values 1 to 36 come in runs of four per subject, always in the order Cadastrar, Alterar,
        /// Visualizar, Excluir. The run at position n (counting from 0) therefore starts at 4n+1:
        /// Cidade is 1–4, Pessoa 5–8, and Produto, the eighth run (n = 7), starts at 4·7+1 = 29.
        /// </summary>
        public const int NivCidadeCadastrar = 1;
        public const int NivCidadeAlterar = 2;
        public const int NivCidadeVisualizar = 3;
        public const int NivCidadeExcluir = 4;

        /// <summary>
        /// Not every Pessoa-named code is in this run. NivPessoaBloquear is 58 and the
        /// PessoaContato codes are 63–65, so a subject's codes cannot be collected by value range
        /// alone.
        /// </summary>
        public const int NivPessoaCadastrar = 5;
        public const int NivPessoaAlterar = 6;
        public const int NivPessoaVisualizar = 7;
        public const int NivPessoaExcluir = 8;

        public const int NivGrupoPessoaCadastrar = 9;
        public const int NivGrupoPessoaAlterar = 10;
        public const int NivGrupoPessoaVisualizar = 11;
        public const int NivGrupoPessoaExcluir = 12;

        public const int NivMarcaCadastrar = 13;
        public const int NivMarcaAlterar = 14;
        public const int NivMarcaVisualizar = 15;
        public const int NivMarcaExcluir = 16;

        public const int NivDepartamentoCadastrar = 17;
        public const int NivDepartamentoAlterar = 18;
        public const int NivDepartamentoVisualizar = 19;
        public const int NivDepartamentoExcluir = 20;

        public const int NivGrupoProdutoCadastrar = 21;
        public const int NivGrupoProdutoAlterar = 22;
        public const int NivGrupoProdutoVisualizar = 23;
        public const int NivGrupoProdutoExcluir = 24;

        public const int NivUnidadeMedidaCadastrar = 25;
        public const int NivUnidadeMedidaAlterar = 26;
        public const int NivUnidadeMedidaVisualizar = 27;
        public const int NivUnidadeMedidaExcluir = 28;

        /// <summary>
        /// Produto has more codes further down, at 45, 46, 49–52, 57 and 67. They are declared in
        /// ascending order between the other subjects.
        /// </summary>
        public const int NivProdutoCadastrar = 29;
        public const int NivProdutoAlterar = 30;
        public const int NivProdutoVisualizar = 31;
        public const int NivProdutoExcluir = 32;

        public const int NivPessoaAutorizadoCadastrar = 33;
        public const int NivPessoaAutorizadoAlterar = 34;
        public const int NivPessoaAutorizadoVisualizar = 35;
        public const int NivPessoaAutorizadoExcluir = 36;

        /// <summary>
        /// This code stands alone at 37. The next value declared is 42, so none of the constants
        /// listed here uses 38 to 41.
        /// </summary>
        public const int NivSherwinWilliamsImportarTxt = 37;

        /// <summary>
        /// The Promocao group does not follow the four-step pattern. Cadastrar, Alterar and Excluir
        /// are 42–44, while Visualizar and Imprimir are 47 and 48. Its view code cannot be found by
        /// counting slots from Cadastrar.
        /// </summary>
        public const int NivPromocaoCadastrar = 42;
        public const int NivPromocaoAlterar = 43;
        public const int NivPromocaoExcluir = 44;

        /// <summary>
        /// From here up to 71, single codes for Produto, Promocao and Pessoa sit between whole
        /// groups. Every value from 42 to 71 is taken exactly once.
        /// </summary>
        public const int NivProdutoListagem = 45;

        public const int NivProdutoCadastrarMaquinaTintas = 46;

        public const int NivPromocaoVisualizar = 47;
        public const int NivPromocaoImprimir = 48;
        public const int NivProdutoAlteracaoMassa = 49;

        public const int NivProdutoImprimirEtiqueta = 50;
        public const int NivProdutoHistoricoCustoMedio = 51;
        public const int NivProdutoHistoricoCompras = 52;

        public const int NivSimilaridadeCadastrar = 53;
        public const int NivSimilaridadeAlterar = 54;
        public const int NivSimilaridadeVisualizar = 55;
        public const int NivSimilaridadeExcluir = 56;

        public const int NivProdutoHistoricoVendas = 57;
        public const int NivPessoaBloquear = 58;

        /// <summary>
        /// Veiculo goes back to the four-step Cadastrar, Alterar, Visualizar, Excluir order, at
        /// 59–62.
        /// </summary>
        public const int NivVeiculoCadastrar = 59;
        public const int NivVeiculoAlterar = 60;
        public const int NivVeiculoVisualizar = 61;
        public const int NivVeiculoExcluir = 62;

        /// <summary>
        /// The contact codes use Adicionar, Alterar and Remover instead of the usual suffixes. A
        /// search by suffix such as Cadastrar or Excluir misses them.
        /// </summary>
        public const int NivPessoaContatoAdicionar = 63;
        public const int NivPessoaContatoAlterar = 64;
        public const int NivPessoaContatoRemover = 65;

        public const int NivHabilitaPessoaControleParceiro = 66;
        public const int NivProdutoHistoricoDevolucao = 67;

        /// <summary>
        /// Indicacao, at 68–71, is the last four-step run of the low block. The next value declared
        /// is 1001.
        /// </summary>
        public const int NivIndicacaoCadastrar = 68;
        public const int NivIndicacaoAlterar = 69;
        public const int NivIndicacaoVisualizar = 70;
        public const int NivIndicacaoExcluir = 71;

        /// <summary>
        /// Notificacao-prefixed codes run from 1001 to 1012 without gaps. Several share a name stem
        /// with a code in another band but have a different value. For example,
        /// NivNotificacaoVendaLimiteExcedido is 1011 while NivVendaLimiteExcedido is 30009, so one
        /// cannot stand in for the other.
        /// </summary>
        public const int NivNotificacaoFaturaJurosDesconto = 1001;
        public const int NivNotificacaoAltecaoItem = 1002;
        /// <summary>
        /// NivNotificacaoAcertoEstoque is 1003, while NivAcertoEstoqueCadastrar is 10006 in the
        /// stock band.
        /// </summary>
        public const int NivNotificacaoAcertoEstoque = 1003;
        public const int NivNotificacaoDiferencaEntradaDfe = 1004;
        public const int NivNotificacaoImprimir = 1005;
        public const int NivNotificacaoEncomendaCancelada = 1006;
        /// <summary>
        /// Three of these pair by name with codes elsewhere, each with its own value: 1007 with
        /// NivCompraPedidoDesatenderVenda (40005), 1008 with NivDfeNfentradaAlterar (43002) and
        /// 1009 with NivOcorrenciaAtender (32004).
        /// </summary>
        public const int NivNotificacaoCompraPedidoDesatenderVenda = 1007;
        public const int NivNotificacaoDfeNfentradaAlterar = 1008;
        public const int NivNotificacaoOcorrenciaAtender = 1009;
        /// <summary>
        /// 1010 pairs by name with NivVendaDescontoAcimaLimite, whose value is 30011.
        /// </summary>
        public const int NivNotificacaoVendaDescontoAcimaLimite = 1010;
        public const int NivNotificacaoVendaLimiteExcedido = 1011;
        /// <summary>
        /// 1012 is the highest value in this block. The similarly named
        /// NivNotificacaoObraEnderecoCepInvalido is 34100, beside the Obra codes, so listing every
        /// Notificacao code means looking in both places.
        /// </summary>
        public const int NivNotificacaoPessoaEnderecoCepInvalido = 1012;

        /// <summary>
        /// The 2000s give each subject its own ten: ControleAmostra uses 2000–2002,
        /// OcorrenciaAmostra 2010–2014 and AmostraEntrada 2020–2024. The transfer pair continues
        /// that last ten at 2025 and 2026 instead of starting 2030.
        /// </summary>
        public const int NivControleAmostraVisualizarOutrasEmpresas = 2000;
        public const int NivControleAmostraEditar = 2001;
        public const int NivControleAmostraVisualizar = 2002;

        public const int NivOcorrenciaAmostraVisualizar = 2010;
        public const int NivOcorrenciaAmostraCadastrar = 2011;
        public const int NivOcorrenciaAmostraAlterar = 2012;
        public const int NivOcorrenciaAmostraResolver = 2013;
        public const int NivOcorrenciaAmostraExcluir = 2014;

        public const int NivAmostraEntradaVisualizar = 2020;
        public const int NivAmostraEntradaCadastrar = 2021;
        public const int NivAmostraEntradaAlterar = 2022;
        public const int NivAmostraEntradaCancelar = 2023;
        public const int NivAmostraEntradaExcluir = 2024;

        public const int NivAmostraTransferir = 2025;
        public const int NivAmostraTransferenciaVisualizar = 2026;

        /// <summary>
        /// Rel-prefixed report codes follow one pattern across bands: RelAdmin 9000–9003 here,
        /// RelEstoque 19000, RelVenda 39000–39035, RelCompra 49001–49013, RelDfe 59000–59007,
        /// RelFinan 69000–69027 and RelGerencial 79000. A report's band is the ten-thousand of its
        /// subject plus 9000.
        /// </summary>
        public const int NivRelAdmin_PessoaListagemSimples = 9000;
        public const int NivRelAdmin_PessoaFichaCadastro = 9001;
        public const int NivRelAdmin_ProdutoListagemSimples = 9002;
        public const int NivRelAdmin_PessoaListagemEmailsinvalidos = 9003;

        /// <summary>
        /// The Deposito group skips 10002. Alterar is 10001 and Visualizar 10003, so unlike the
        /// runs starting at 1, Visualizar is Cadastrar plus 3, not plus 2.
        /// </summary>
        public const int NivDepositoCadastrar = 10000;
        public const int NivDepositoAlterar = 10001;
        public const int NivDepositoVisualizar = 10003;
        public const int NivDepositoExcluir = 10004;
        public const int NivDepositoOutraEmpresa = 10005;

        /// <summary>
        /// From 10006 up to 10026, the stock band rises in steps of one with no gaps. It mixes the
        /// AcertoEstoque, EstoqueInventario, EstoqueContagem, EstoqueTransferencia and EstoqueSac
        /// codes.
        /// </summary>
        public const int NivAcertoEstoqueCadastrar = 10006;

        public const int NivEstoqueInventario = 10007;
        public const int NivEstoqueInventarioImprimir = 10008;
        public const int NivEstoqueInventarioExportarExcel = 10009;

        public const int NivEstoqueContagemCadastrar = 10010;
        public const int NivEstoqueContagemProcessar = 10011;
        public const int NivEstoqueContagemCancelar = 10012;

        public const int NivEstoqueTransferenciaCadastrar = 10013;
        public const int NivEstoqueTransferenciaAlterar = 10014;
        public const int NivEstoqueTransferenciaConfirmar = 10015;
        public const int NivEstoqueTransferenciaCancelar = 10016;
        public const int NivEstoqueTransferenciaImprimir = 10017;

        public const int NivEstoqueSacCadastrar = 10018;
        public const int NivEstoqueSacAlterar = 10019;
        public const int NivEstoqueSacExcluir = 10020;
        public const int NivEstoqueSacCancelar = 10021;
        public const int NivEstoqueSacAtender = 10022;
        public const int NivEstoqueSacConcluir = 10023;

        /// <summary>
        /// 10024 is apart from the other EstoqueInventario codes (10007–10009), with the
        /// EstoqueContagem, EstoqueTransferencia and EstoqueSac runs between them.
        /// </summary>
        public const int NivEstoqueInventarioExportarSped = 10024;

        public const int NivEstoqueVisualizarItensAbaixoMinimo = 10025;
        public const int NivEstoqueVisualizarSugestaoCompra = 10026;

        /// <summary>
        /// 19000 is the only RelEstoque code. It is the 10000s band's value in the x9000 report
        /// pattern.
        /// </summary>
        public const int NivRelEstoque_EstouroEstoqueMinimo = 19000;

        /// <summary>
        /// The 20000s hold Empresa (20000–20003) and Usuario (20004–20007) in the four-step order,
        /// then single codes up to 20011, with no gaps.
        /// </summary>
        public const int NivEmpresaCadastrar = 20000;
        public const int NivEmpresaAlterar = 20001;
        public const int NivEmpresaVisualizar = 20002;
        public const int NivEmpresaExcluir = 20003;

        public const int NivUsuarioCadastrar = 20004;
        public const int NivUsuarioAlterar = 20005;
        public const int NivUsuarioVisualizar = 20006;
        public const int NivUsuarioExcluir = 20007;

        public const int NivLogImprimir = 20008;

        public const int NivBackupDatabase = 20009;
        public const int NivConfiguracao = 20010;
        public const int NivConfiguracaoLocal = 20011;


        /// <summary>
        /// Venda codes start at 30001 rather than 30000, and 30006 is skipped, so NivVendaFaturar
        /// is 30007. Within 30001–30031, 30006 is the only value no constant here uses. The
        /// Devolucao and Bonificacao codes fill slots in the same range.
        /// </summary>
        public const int NivVendaVender = 30001;
        public const int NivVendaAlterar = 30002;
        public const int NivVendaCancelar = 30003;
        public const int NivVendaImprimir = 30004;
        public const int NivVendaItemListagem = 30005;
        public const int NivVendaFaturar = 30007;
        public const int NivVendaRetirada = 30008;

        /// <summary>
        /// These three share name stems with Notificacao codes 1010 and 1011 but have values 30009
        /// and 30011.
        /// </summary>
        public const int NivVendaLimiteExcedido = 30009;
        public const int NivVendaClienteEmAtraso = 30010;
        public const int NivVendaDescontoAcimaLimite = 30011;

        /// <summary>
        /// Devolucao codes are 30012–30016, plus NivDevolucaoImprimir at 30018. The
        /// NivDevolucaoFornecedor codes are a separate group at 45001–45008.
        /// </summary>
        public const int NivDevolucaoCadastrar = 30012;
        public const int NivDevolucaoAlterar = 30013;
        public const int NivDevolucaoExcluir = 30014;
        public const int NivDevolucaoCancelar = 30015;
        public const int NivDevolucaoFinalizar = 30016;

        public const int NivVendaItemAlterarItemForaDaVenda = 30017;
        public const int NivDevolucaoImprimir = 30018;

        public const int NivVendaItemImprimir = 30019;

        public const int NivVendaAlterarObseracaoEntrega = 30020;
        public const int NivVendaItemDesreservarEstoque = 30021;

        public const int NivVendaVerOutrasEmpresas = 30022;
        public const int NivVendaVerResultados = 30023;

        /// <summary>
        /// Bonificacao takes 30024–30028, between NivVendaVerResultados (30023) and
        /// NivVendaVerOutrosVendedores (30029).
        /// </summary>
        public const int NivBonificacaoCadastrar = 30024;
        public const int NivBonificacaoAlterar = 30025;
        public const int NivBonificacaoConfirmar = 30026;
        public const int NivBonificacaoCancelar = 30027;
        public const int NivBonificacaoImprimir = 30028;

        public const int NivVendaVerOutrosVendedores = 30029;

        public const int NivVendaAnalise = 30030;

        public const int NivVendaAlterarEnderecoVendaFaturada = 30031;

        /// <summary>
        /// The RomaneioEntrega codes start at 31000 and skip 31002, so the view code is 31003 and
        /// Excluir is 31004. The codes from 31005 to 31009 follow without gaps.
        /// </summary>
        public const int NivRomaneioEntregaCadastrar = 31000;
        public const int NivRomaneioEntregaAlterar = 31001;
        public const int NivRomaneioEntregaVizualizar = 31003;
        public const int NivRomaneioEntregaExcluir = 31004;

        public const int NivRomaneioEntregaFecharCarga = 31005;
        public const int NivRomaneioEntregaFaturar = 31006;
        public const int NivRomaneioEntregaFinalizar = 31007;
        public const int NivRomaneioEntregaEstornar = 31008;
        public const int NivRomaneioEntregaImprimir = 31009;

        /// <summary>
        /// Ocorrencia also skips its x002 value. Alterar is 32001 and Excluir 32003, and the run
        /// then goes on to 32008 without further gaps.
        /// </summary>
        public const int NivOcorrenciaCadastrar = 32000;
        public const int NivOcorrenciaAlterar = 32001;
        public const int NivOcorrenciaExcluir = 32003;
        public const int NivOcorrenciaAtender = 32004;
        public const int NivOcorrenciaEntregar = 32005;
        public const int NivOcorrenciaDesvincularCompras = 32006;
        public const int NivOcorrenciaImprimir = 32007;
        public const int NivOcorrenciaDesatender = 32008;

        /// <summary>
        /// CrmTipo takes 33000–33002 and the Crm codes continue at 33003–33011, one block with no
        /// gaps.
        /// </summary>
        public const int NivCrmTipoCadastrar = 33000;
        public const int NivCrmTipoAlterar = 33001;
        public const int NivCrmTipoExcluir = 33002;
        public const int NivCrmCadastrar = 33003;
        public const int NivCrmAlterar = 33004;
        public const int NivCrmExcluir = 33005;
        public const int NivCrmAtender = 33006;
        public const int NivCrmConcluir = 33007;
        public const int NivCrmCancelar = 33008;
        public const int NivCrmEstornar = 33009;
        public const int NivCrmOutrasEmpresas = 33010;
        public const int NivCrmImprimir = 33011;

        /// <summary>
        /// Obra has Cadastrar, Alterar and Excluir at 34000–34002, with no view code. The Obra
        /// notification sits a hundred higher, at 34100.
        /// </summary>
        public const int NivObraCadastrar = 34000;
        public const int NivObraAlterar = 34001;
        public const int NivObraExcluir = 34002;

        public const int NivNotificacaoObraEnderecoCepInvalido = 34100;

        /// <summary>
        /// Venda and Devolucao report codes interleave across 39000–39035, and the gap between a
        /// pair is not fixed. VendaSaldoMarca 39003 pairs with DevolucaoSaldoMarca 39010 (+7), as
        /// do the first six pairs. VendaSaldoParceiro 39015 pairs with 39016 (+1), and
        /// VendaSaldoSubGrupoProduto 39021 with 39023 (+2). One value cannot be computed from the
        /// other.
        /// </summary>
        public const int NivRelVenda_VendaListagemSintetica = 39000;
        public const int NivRelVenda_VendaListagemAnalitica = 39001;
        public const int NivRelVenda_VendaSaldoVendedor = 39002;
        public const int NivRelVenda_VendaSaldoMarca = 39003;
        public const int NivRelVenda_VendaSaldoProduto = 39004;
        public const int NivRelVenda_VendaSaldoGrupoProduto = 39005;
        public const int NivRelVenda_VendaProdutosNaoVendidosXdias = 39006;
        public const int NivRelVenda_DevolucaoListagemSintetica = 39007;
        public const int NivRelVenda_DevolucaoListagemAnalitica = 39008;
        public const int NivRelVenda_DevolucaoSaldoVendedor = 39009;
        public const int NivRelVenda_DevolucaoSaldoMarca = 39010;
        public const int NivRelVenda_DevolucaoSaldoProduto = 39011;
        public const int NivRelVenda_DevolucaoSaldoGrupoProduto = 39012;
        public const int NivRelVenda_EntregaPendente = 39013;
        public const int NivRelVenda_EntregaRealizada = 39014;
        public const int NivRelVenda_VendaSaldoParceiro = 39015;
        public const int NivRelVenda_DevolucaoSaldoParceiro = 39016;
        public const int NivRelVenda_VendaSaldoEmpresa = 39017;
        public const int NivRelVenda_DevolucaoSaldoEmpresa = 39018;
        public const int NivRelVenda_BonificacaoListagemSintetica = 39019;
        public const int NivRelVenda_BonificacaoListagemAnalitica = 39020;
        public const int NivRelVenda_VendaSaldoSubGrupoProduto = 39021;
        public const int NivRelVenda_VendaSaldoDepartamento = 39022;
        public const int NivRelVenda_DevolucaoSaldoSubGrupoProduto = 39023;
        public const int NivRelVenda_DevolucaoSaldoDepartamento = 39024;
        public const int NivRelVenda_AnaliseSortimento = 39025;
        public const int NivRelVenda_AnaliseContribuicao = 39026;
        public const int NivRelVenda_VendaFormaCobranca = 39027;
        public const int NivRelVenda_VendaSaldoGrupoSubGrupoProduto = 39028;
        public const int NivRelVenda_DevolucaoSaldoGrupoSubGrupoProduto = 39029;
        public const int NivRelVenda_VendaParceirosNaoVenderamXdias = 39030;
        public const int NivRelVenda_VendaParceirosNaoCompraramXdias = 39031;
        public const int NivRelVenda_EntregaSemNotaFiscal = 39032;
        public const int NivRelVenda_EntregaPogramadoXNaoProgramado = 39033;
        public const int NivRelVenda_EstatisticaEstoqueProdutosVendidosMeses = 39034;
        public const int NivRelVenda_VendaSaldoIndicacao = 39035;

        /// <summary>
        /// CompraPedido takes 40001–40006. The subjects after it each start at a new thousand plus
        /// one: 42001, 43001, 44001 and 45001.
        /// </summary>
        public const int NivCompraPedidoCadastrar = 40001;
        public const int NivCompraPedidoAlterar = 40002;
        public const int NivCompraPedidoExcluir = 40003;
        public const int NivCompraPedidoCancelar = 40004;
        public const int NivCompraPedidoDesatenderVenda = 40005;
        public const int NivCompraPedidoImprimir = 40006;

        public const int NivDfeNfeNsuCarregarNsu = 42001;
        public const int NivDfeNfeNsuManifestar = 42002;
        public const int NivDfeNfeNsuDownloadXml = 42003;

        /// <summary>
        /// NivDfeNfentradaIgnorarNsu is 43005, in the Nfentrada thousand, even though the DfeNfeNsu
        /// codes are 42001–42003.
        /// </summary>
        public const int NivDfeNfentradaCadastrar = 43001;
        public const int NivDfeNfentradaAlterar = 43002;
        public const int NivDfeNfentradaExcluir = 43003;
        public const int NivDfeNfentradaConfirmarEstoque = 43004;
        public const int NivDfeNfentradaIgnorarNsu = 43005;

        /// <summary>
        /// This group's first code is named with Cadastro rather than Cadastrar. A search by the
        /// Cadastrar suffix misses it.
        /// </summary>
        public const int NivConhecimentoTransporteCadastro = 44001;
        public const int NivConhecimentoTransporteAlterar = 44002;
        public const int NivConhecimentoTransporteVisualizar = 44003;
        public const int NivConhecimentoTransporteExcluir = 44004;

        public const int NivDevolucaoFornecedorVisualizar = 45001;
        public const int NivDevolucaoFornecedorCadastrar = 45002;
        public const int NivDevolucaoFornecedorAlterar = 45003;
        public const int NivDevolucaoFornecedorExcluir = 45004;
        public const int NivDevolucaoFornecedorCancelar = 45005;
        public const int NivDevolucaoFornecedorFinalizar = 45006;
        public const int NivDevolucaoFornecedorImprimir = 45007;
        public const int NivDevolucaoFornecedorAlterarObservacaoFinalizada = 45008;

        /// <summary>
        /// RelCompra starts at 49001, one above the x9000 start that the RelVenda, RelDfe and
        /// RelFinan reports use.
        /// </summary>
        public const int NivRelCompra_PedidoCompraSintetico = 49001;
        public const int NivRelCompra_PedidoCompraAnalitico = 49002;
        public const int NivRelCompra_EntradaNotaFiscalSintetico = 49003;
        public const int NivRelCompra_EntradaNotaFiscalAnalitico = 49004;
        public const int NivRelCompra_EntradasPorModelo = 49005;
        public const int NivRelCompra_EntradasPorCfop = 49006;
        public const int NivRelCompra_EntradasPorNcm = 49007;
        public const int NivRelCompra_EntradasPorMarca = 49008;
        public const int NivRelCompra_EntradasPorFornecedor = 49009;
        public const int NivRelCompra_ConhecimentoTransporte = 49010;
        public const int NivRelCompra_EntradasPorSimilaridade = 49011;
        public const int NivRelCompra_EntradasPorMarcaReduzido = 49012;
        public const int NivRelCompra_EntradasPorProduto = 49013;
        /// <summary>
        /// NaturezaOperacao (50001–50004) and TabelaFiscal (50005–50008) use the four-step order,
        /// then DfeNumeracao takes 50009 and 50010.
        /// </summary>
        public const int NivNaturezaOperacaoCadastrar = 50001;        
        public const int NivNaturezaOperacaoAlterar = 50002;
        public const int NivNaturezaOperacaoVisualizar = 50003;
        public const int NivNaturezaOperacaoExcluir = 50004;
        
        public const int NivTabelaFiscalCadastrar = 50005;        
        public const int NivTabelaFiscalAlterar = 50006;
        public const int NivTabelaFiscalVisualizar = 50007;
        public const int NivTabelaFiscalExcluir = 50008;

        public const int NivDfeNumeracaoCadastrar = 50009;
        public const int NivDfeNumeracaoAlterar = 50010;

        /// <summary>
        /// NivFiscalTabelaNcm is 50025, higher than every other 50000s value even though
        /// 50011–50024 are declared after it. Numeric order and declaration order differ here, and
        /// the top value of this band is 50025, not 50024.
        /// </summary>
        public const int NivFiscalTabelaNcm = 50025;
        public const int NivFiscalTabelaCest = 50011;

        public const int NivFiscalSpedConversaoCadastrar = 50012;
        public const int NivFiscalSpedConversaoAlterar = 50013;
        public const int NivFiscalSpedConversaoExcluir = 50014;

        public const int NivFiscalSpedEquivalenciaCadastrar = 50015;
        public const int NivFiscalSpedEquivalenciaAlterar = 50016;
        public const int NivFiscalSpedEquivalenciaExcluir = 50017;

        public const int NivFiscalSpedContaAnaliticaCadastrar = 50018;
        public const int NivFiscalSpedContaAnaliticaAlterar = 50019;
        public const int NivFiscalSpedContaAnaliticaExcluir = 50020;

        /// <summary>
        /// TabelaCfop takes 50021–50024 in the four-step order, the last run declared in the
        /// 50000s.
        /// </summary>
        public const int NivTabelaCfopCadastrar = 50021;
        public const int NivTabelaCfopAlterar = 50022;
        public const int NivTabelaCfopVisualizar = 50023;
        public const int NivTabelaCfopExcluir = 50024;

        /// <summary>
        /// DfeSaida uses 51001–51007, and the Inutilizacao pair continues the same thousand at
        /// 51008 and 51009.
        /// </summary>
        public const int NivDfeSaidaCadastrar = 51001;
        public const int NivDfeSaidaAlterar = 51002;
        public const int NivDfeSaidaExcluir = 51003;
        public const int NivDfeSaidaEmitir = 51004;
        public const int NivDfeSaidaCancelar = 51005;
        public const int NivDfeSaidaCartaCorrecao = 51006;
        public const int NivDfeSaidaImprimir = 51007;

        public const int NivDfeInutilizacaoInutilizar = 51008;
        public const int NivDfeInutilizacaoExportar = 51009;        

        /// <summary>
        /// 52000 is the only code in its thousand.
        /// </summary>
        public const int NivEscrituracaoFiscal = 52000;

        public const int NivRelDfe_DocumentoEmitidosSintetico = 59000;
        public const int NivRelDfe_DocumentoEmitidosAnalitico = 59001;
        public const int NivRelDfe_MovimentacaoPorModelo = 59002;
        public const int NivRelDfe_MovimentacaoPorCfop = 59003;
        public const int NivRelDfe_MovimentacaoPorNcm = 59004;
        public const int NivRelDfe_MovimentacaoPorMarca = 59005;
        public const int NivRelDfe_MovimentacaoPorEmpresa = 59006;
        public const int NivRelDfe_EntradasXSaidas = 59007;

        /// <summary>
        /// FormaCobranca, CondicaoPagamento, CentroCusto and PlanoConta fill 60001–60016 as
        /// four-step runs. The run for subject k (from 0) starts at 60001+4k, so PlanoConta (k = 3)
        /// starts at 60013. The next value declared is 60033.
        /// </summary>
        public const int NivFormaCobrancaCadastrar = 60001;
        public const int NivFormaCobrancaAlterar = 60002;
        public const int NivFormaCobrancaVisualizar = 60003;
        public const int NivFormaCobrancaExcluir = 60004;


        public const int NivCondicaoPagamentoCadastrar = 60005;
        public const int NivCondicaoPagamentoAlterar = 60006;
        public const int NivCondicaoPagamentoVisualizar = 60007;
        public const int NivCondicaoPagamentoExcluir = 60008;

        public const int NivCentroCustoCadastrar = 60009;
        public const int NivCentroCustoAlterar = 60010;
        public const int NivCentroCustoVisualizar = 60011;
        public const int NivCentroCustoExcluir = 60012;

        public const int NivPlanoContaCadastrar = 60013;
        public const int NivPlanoContaAlterar = 60014;
        public const int NivPlanoContaVisualizar = 60015;
        public const int NivPlanoContaExcluir = 60016;

        public const int NivAdquirenteCadastrar = 60033;
        public const int NivAdquirenteAlterar = 60034;
        public const int NivAdquirenteVisualizar = 60035;
        public const int NivAdquirenteExcluir = 60036;

        /// <summary>
        /// Conta continues from Adquirente's 60033–60036 with the four-step run 60037–60040 and
        /// four more codes up to 60044.
        /// </summary>
        public const int NivContaCadastrar = 60037;
        public const int NivContaAlterar = 60038;
        public const int NivContaVisualizar = 60039;
        public const int NivContaExcluir = 60040;
        public const int NivContaVisualizarTodos = 60041;
        public const int NivContaExcluirRemessa = 60042;
        public const int NivContaAgruparRemessa = 60043;
        public const int NivContaGerenciarBoletosEmitidosApi = 60044;

        /// <summary>
        /// ContasReceber and ContasPagar interleave in 61000–61018, so which one a code belongs to
        /// cannot be read from its value. Receber has 61000–61007, Pagar 61008–61012, and after
        /// that 61013, 61015, 61017 and 61018 are Receber while 61014 and 61016 are Pagar.
        /// </summary>
        public const int NivContasReceberCadastrar = 61000;
        public const int NivContasReceberAlterar = 61001;
        public const int NivContasReceberCancelar = 61002;
        public const int NivContasReceberReceber = 61003;
        public const int NivContasReceberNegociar = 61004;
        public const int NivContasReceberEmitirBoleto = 61005;
        public const int NivContasReceberDescontar = 61006;
        public const int NivContasReceberEstornarDescontar = 61007;

        public const int NivContasPagarCadastrar = 61008;
        public const int NivContasPagarAlterar = 61009;
        public const int NivContasPagarCancelar = 61010;
        public const int NivContasPagarPagar = 61011;
        public const int NivContasPagarNegociar = 61012;

        public const int NivContasReceberImprimir = 61013;
        public const int NivContasPagarImprimir = 61014;

        public const int NivContasReceberOutrasEmpresas = 61015;

        public const int NivContasPagarPermitirDescontoNegociacao = 61016;
        public const int NivContasReceberPermitirDescontoNegociacao = 61017;

        public const int NivContasReceberDesemitirBoleto = 61018;

        /// <summary>
        /// These names carry an underscore like the report codes but use 61900–61903, not an x9000
        /// value. The ContasReceber pair comes first, then ContasPagar.
        /// </summary>
        public const int NivFaturaBaixa_ContasReceber_Salvar = 61900;
        public const int NivFaturaBaixa_ContasReceber_Excluir = 61901;

        public const int NivFaturaBaixa_ContasPagar_Salvar = 61902;
        public const int NivFaturaBaixa_ContasPagar_Excluir = 61903;

        /// <summary>
        /// 62000 to 62028 is one gapless run mixing PessoaCredito, AdquirenteMovimentacao, Cheque,
        /// ContaFechamento and PessoaComissao codes. Some print and listing codes sit apart from
        /// their group, such as NivAdquirenteMovimentacaoImprimir at 62021 against the group's
        /// 62003–62007.
        /// </summary>
        public const int NivPessoaCreditoCadastrar = 62000;
        public const int NivPessoaCreditoAlterar = 62001;
        public const int NivPessoaCreditoExcluir = 62002;

        public const int NivAdquirenteMovimentacaoCadastrar = 62003;
        public const int NivAdquirenteMovimentacaoAlterar = 62004;
        public const int NivAdquirenteMovimentacaoVisualizar = 62005;
        public const int NivAdquirenteMovimentacaoExcluir = 62006;
        public const int NivAdquirenteMovimentacaoCompensar = 62007;

        public const int NivChequeCadastrar = 62008;
        public const int NivChequeAlterar = 62009;
        public const int NivChequeVisualizar = 62010;
        public const int NivChequeExcluir = 62011;
        public const int NivChequeBaixar = 62012;        
        public const int NivChequeEstornarBaixa = 62013;
        public const int NivChequeEstornarDevolucao = 62014;
        public const int NivChequeDevolver = 62015;     

        public const int NivContaFechamentoFechar = 62016;
        public const int NivContaFechamentoExcluirFechamento = 62017;
   
        public const int NivPessoaComissaoCadastrar = 62018;
        public const int NivPessoaComissaoAlterar = 62019;
        public const int NivPessoaComissaoExcluir = 62020;

        public const int NivAdquirenteMovimentacaoImprimir = 62021;
        public const int NivChequeImprimir = 62022;
        public const int NivChequeImprimirTransferencia = 62023;
        public const int NivPessoaComissaoImprimir = 62024;

        public const int NivContaMovimentacaoImprimir = 62025;
        public const int NivPessoaComissaoListagem = 62026;

        public const int NivPessoaComissaoVerOutrosVendedores = 62027;
        public const int NivChequeInutilizar = 62028;

        /// <summary>
        /// Despesa and GrupoDespesa each have three codes, Cadastrar, Alterar and Excluir, at
        /// 63000–63005, with no view code.
        /// </summary>
        public const int NivDespesaCadastrar = 63000;
        public const int NivDespesaAlterar = 63001;
        public const int NivDespesaExcluir = 63002;

        public const int NivGrupoDespesaCadastrar = 63003;
        public const int NivGrupoDespesaAlterar = 63004;
        public const int NivGrupoDespesaExcluir = 63005;

        /// <summary>
        /// RelFinan codes run from 69000 to 69027 without gaps. Pagar and Receber variants are
        /// mixed in the same way as in the 61000s, so each must be picked by name.
        /// </summary>
        public const int NivRelFinan_FaturaListagemPagar = 69000;
        public const int NivRelFinan_FaturaListagemReceber = 69001;
        public const int NivRelFinan_BaixaFaturaPagar = 69002;
        public const int NivRelFinan_BaixaFaturaReceber = 69003;
        public const int NivRelFinan_FaturaReceberSaldoCliente = 69004;
        public const int NivRelFinan_FaturaReceberSaldoFormaCobranca = 69005;
        public const int NivRelFinan_FaturaReceberSaldoVendedor = 69006;
        public const int NivRelFinan_FaturaReceberSaldoPlanoContas = 69007;
        public const int NivRelFinan_FaturaReceberAtrasoCliente = 69008;
        public const int NivRelFinan_FaturaPagarSaldoFornecedor = 69009;
        public const int NivRelFinan_FaturaPagarSaldoFormaCobranca = 69010;
        public const int NivRelFinan_FaturaPagarSaldoPlanoContas = 69011;
        public const int NivRelFinan_FaturaPagarAtrasoFornecedor = 69012;
        public const int NivRelFinan_MovimentacaoCaixaConta = 69013;
        public const int NivRelFinan_MovimentacaoCaixaContaPlano = 69014;
        public const int NivRelFinan_MovimentacaoSaldoCaixaConta = 69015;       
        public const int NivRelFinan_MovimentacaoLivroCaixaConta = 69016;       
        public const int NivRelFinan_ComissaoSintetica = 69017;
        public const int NivRelFinan_FluxoCaixa = 69018;
        public const int NivRelFinan_DRE = 69019;
        public const int NivRelFinan_FaturaListagemPagarCentroCusto = 69020;
        public const int NivRelFinan_FaturaListagemReceberCentroCusto = 69021;
        public const int NivRelFinan_FluxoCaixaAnalitico = 69022;
        public const int NivRelFinan_ComissaoSinteticaSemParceiros = 69023;
        public const int NivRelFinan_NaoComissionadosXdias = 69024;
        public const int NivRelFinan_FaturaReceberSaldoCreditos = 69025;
        public const int NivRelFinan_FaturaPagarSaldoCreditos = 69026;
        public const int NivRelFinan_MovimentacaoCaixaContaExcel = 69027;

        /// <summary>
        /// 79000, the RelGerencial report, is the highest value in this class. Every value here is
        /// positive and well within the range of int.
        /// </summary>
        public const int NivGerencialLogs = 70000;
        public const int NivDashboardVisualizar = 70001;
        public const int NivRelGerencial_ResultadoVendaProduto = 79000;
    }
}
