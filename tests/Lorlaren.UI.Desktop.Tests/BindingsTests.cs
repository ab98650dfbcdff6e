/*
 * Checks, without running WPF, that every {Binding} in a desktop window's XAML names a chain of
 * properties that exists on the view-model type the window uses. The test finds the XAML by
 * climbing up from the test output folder, then hands the root element to Percorrer, which
 * recurses through the tree. For each attribute, Percorrer uses Caminho to pull out a plain
 * binding path, resolves it segment by segment by reflection, and adds it to either the found list
 * or the lost list. A DataContext binding changes the starting type for its element and that
 * element's children, and an ItemsSource binding moves the children to the list's item type. The
 * test fails if any path is lost or if any expected path was never found.
 */
using Lorlaren.Reports.ViewModel;
using Lorlaren.UI.ViewModel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Xunit;

namespace Lorlaren.UI.Desktop.Tests
{
    /// <summary>
    /// Reads each window's .xaml (WPF does not run here) and follows every {Binding} path from the
    /// type the window sets as DataContext; below an ItemsSource bound to a list the paths start
    /// from the list's item type (written "Lista[].Membro").
    /// </summary>
    public class BindingsTests
    {
        /// <summary>
        /// Each case gives the XAML file name, the view-model type the window uses as DataContext,
        /// and a comma-separated list of paths that the walk must find. The list is a minimum and
        /// not the full set: other bindings in the file may be present as long as they resolve. A
        /// path counts only if it is reached with the same prefix, so a path written under the
        /// wrong list or DataContext still fails.
        /// </summary>
        [Theory]
        [InlineData("tabelaspedconversaocadastro_window.xaml", typeof(TabelaSpedConversao_ViewModel), "ConversaoSelecionada.Tipo,ConversaoSelecionada.OriginalProxy,ConversaoSelecionada.ResultadoProxy,SalvarCommand")]
        [InlineData("tabelaspedcontaanaliticacadastro_window.xaml", typeof(TabelaSpedContaAnalitica_ViewModel), "ContaSelecionada.Nome,ContaSelecionada.Data,ContaSelecionada.CfopsProxy,ContaSelecionada.Natureza,ContaSelecionada.Indicador,ContaSelecionada.Nivel")]
        [InlineData("tabelaspedcontaanaliticalistagem_window.xaml", typeof(TabelaSpedContaAnalitica_ViewModel), "Contas[].Indicador,Contas[].CfopsProxy")]
        [InlineData("ProdutoCustoMedio_Window.xaml", typeof(ProdutoCustoMedio_ViewModel), "Custos[].DataHora,Custos[].Descricao,Custos[].QuantidadeEntrada,Custos[].CustoEntrada,Custos[].EstoqueAnterior,Custos[].CustoAnterior,Custos[].EstoqueFinal,Custos[].CustoFinal")]
        [InlineData("SherwinWilliams_Window.xaml", typeof(SherwinWilliams_ViewModel), "ProdutoFiltro,CodCorFiltro,NomeCorFiltro,BaseFiltro,EmbalagemFiltro,ColecaoFiltro,Lista[].CodCor,Lista[].NomeCor,Lista[].Produto,Lista[].Base,Lista[].Embalagem")]
        [InlineData("PromocaoListagem_Window.xaml", typeof(Promocao_ViewModel), "PromocaoSelecionada.Itens[].Produto.Nome,PromocaoSelecionada.Itens[].Valor")]
        [InlineData("BonificacaoListagem_Window.xaml", typeof(Bonificacao_ViewModel), "FiltroDataInicial,FiltroDataFinal")]
        [InlineData("DevolucaoFornecedorListagem_Window.xaml", typeof(DevolucaoFornecedor_ViewModel), "FiltroDataI,FiltroDataF")]
        [InlineData("CompraPedidoCadastro_Window.xaml", typeof(CompraPedido_ViewModel), "PedidoSelecionado.Fornecedor.Id,Valor1Ou2Command")]
        [InlineData("VendaEndereco_Window.xaml", typeof(VendaEndereco_ViewModel), "VendaEndereco.Endereco.Logradouro,VendaEndereco.Endereco.Numero,VendaEndereco.Endereco.Bairro")]
        [InlineData("BonificacaoCadastro_Window.xaml", typeof(Bonificacao_ViewModel), "NotaFiscalCommand")]
        [InlineData("VendaCadastro_Window.xaml", typeof(Venda_ViewModel), "ClonarVendaCommand,JustificarOrcamentoCommand,VendaSelecionada.Cliente.Id")]
        [InlineData("VendaFaturamento_Window.xaml", typeof(Venda_ViewModel), "FaturarCommand")]
        [InlineData("RomaneioEntregaListagem_Window.xaml", typeof(RomaneioEntrega_ViewModel), "FiltroPrevisaoI,FiltroPrevisaoF,ReabrirRomaneioCommand")]
        [InlineData("RelatorioAdministrativo_Window.xaml", typeof(RelatorioAdministrativo_ViewModel), "Relatorios,RelatorioSelecionado,FiltroPessoaCidade.Nome,FiltroPessoaRepresentante.RazaoSocial,FiltroPessoaVendedor.RazaoSocial,FiltroPessoaFicha.RazaoSocial,FiltroProdutoDepartamento.Nome,FiltroProdutoGrupo.Nome,FiltroProdutoMarca.Nome,FiltroProdutoFornecedor.RazaoSocial,FiltroPessoaGrupoPessoa.Nome,FiltroIndicacao.Nome,FiltroPessoaIsCliente,FiltroPessoaIsFuncionario,FiltroPessoaIsVendedor,FiltroPessoaIsFornecedor,FiltroPessoaIsTransportadora,FiltroPessoaIsRepresentante,FiltroPessoaIsMotorista,FiltroStatusPessoa,AniversarioI,AniversarioF,FiltroProdutoIsAtivo,FiltroProdutoIsForaDeLinha,FiltroProdutoIsInativo,FiltroProdutoIsOcultarTinta,FiltroProdutoIsSomenteComEstoque")]
        [InlineData("RelatorioComercialCompra_Window.xaml", typeof(RelatorioComercialCompra_ViewModel), "Relatorios,RelatorioSelecionado,FiltroDataInicial,FiltroDataFinal,FiltroIsEntradaPendente,FiltroFornecedor.RazaoSocial,FiltroGrupoFornecedor.Nome,FiltroMarca.Nome,FiltroDepartamento.Nome,FiltroProduto.Nome,FiltroGrupoProduto.Nome,FiltroEmitente.RazaoSocial,FiltroDfePeriodoFiltro")]
        [InlineData("RelatorioComercialVenda_Window.xaml", typeof(RelatorioComercialVenda_ViewModel), "Relatorios,RelatorioSelecionado,FiltroDataInicial,FiltroDataFinal,FiltroDataInicialP2,FiltroDataFinalP2,FiltroDias,FiltroFormaCobranca.Nome,FiltroCondicaoPagamento.Nome,FiltroComissionado.RazaoSocial,FiltroIsFiscal,FiltroCliente.RazaoSocial,FiltroIndicacao.Nome,FiltroGrupoCliente.Nome,FiltroFornecedor.RazaoSocial,FiltroGrupoFornecedor.Nome,FiltroMarca.Nome,FiltroDepartamento.Nome,FiltroProduto.Nome,FiltroIsTinta,ParametroIsIncluirDevolucoes,FiltroProdutosComEstoque,FiltroProdutosComSaldo,FiltroProdutosIsEstoque,FiltroGrupoProduto.Nome,FiltroIsEmitidoBonificacao,FiltroProdutosAmostras,FiltroExibirProdutosSemVendas,FiltroSomenteSemVendasPeriodo,FiltroSomenteComVendasPeriodo")]
        [InlineData("RelatorioFinanceiro_Window.xaml", typeof(RelatorioFinanceiro_ViewModel), "Relatorios,RelatorioSelecionado,FiltroDataInicial,FiltroDataFinal,FiltroDias,FiltroFormaCobranca.Nome,FiltroPessoa.RazaoSocial,FiltroPlanoContas.Nome,FiltroVenda.Id,FiltroIsBaixado,FiltroIsBoletoEmitido,FiltroIsProgramado,FiltroIsDescontado,FiltroIsConciliado,FiltroSomenteComMovimentacao,FiltroComissionado.RazaoSocial,FiltroDfe.Numero,FiltroConhecimentoTransporte.Numero,FiltroContaCaixa.Nome,FiltroGrupoPessoa.Nome,FiltroSomenteComSaldo,FiltroDocumento")]
        [InlineData("RelatorioFiscal_Window.xaml", typeof(RelatorioFiscal_ViewModel), "Relatorios,RelatorioSelecionado,FiltroDataInicial,FiltroDataFinal,FiltroCliente.RazaoSocial,FiltroGrupoCliente.Nome,FiltroMarca.Nome,FiltroDepartamento.Nome,FiltroProduto.Nome,FiltroGrupoProduto.Nome,FiltroDfePeriodoFiltro")]
        [InlineData("RelatorioGerencial_Window.xaml", typeof(RelatorioGerencial_ViewModel), "Relatorios,RelatorioSelecionado,FiltroDataInicial,FiltroDataFinal,FiltroComissionado.RazaoSocial,FiltroCliente.RazaoSocial,FiltroGrupoCliente.Nome,FiltroFornecedor.RazaoSocial,FiltroGrupoFornecedor.Nome,FiltroMarca.Nome,FiltroDepartamento.Nome,FiltroGrupoProduto.Nome,FiltroIsFiscal,FiltroIgnorarDevolucao")]
        [InlineData("EstoqueTransferenciaListagem_Window.xaml", typeof(EstoqueTransferencia_ViewModel), "FiltroDataInicial,FiltroDataFinal")]
        [InlineData("TabelaFiscalCadastro_Window.xaml", typeof(TabelaFiscal_ViewModel), "TabelaSelecionada.Itens[].IdEmpresa,TabelaSelecionada.Itens[].Uf,TabelaSelecionada.Itens[].RegimeTributario,TabelaSelecionada.Itens[].ContribuinteIcms,TabelaSelecionada.Itens[].Cfop,TabelaSelecionada.Itens[].IcmsCst,TabelaSelecionada.Itens[].IcmsReducao,TabelaSelecionada.Itens[].IcmsAliquota,TabelaSelecionada.Itens[].PisCst,TabelaSelecionada.Itens[].PisAliquota,TabelaSelecionada.Itens[].CofinsCst,TabelaSelecionada.Itens[].CofinsAliquota,TabelaSelecionada.Itens[].IcmsAliquotaInterna,TabelaSelecionada.Itens[].IcmsMotivoDesoneracao,TabelaSelecionada.Itens[].IcmsAliquotaDiferimento,TabelaSelecionada.Itens[].IcmsCredito,TabelaSelecionada.Itens[].IcmsStIva,TabelaSelecionada.Itens[].IcmsStReducao,TabelaSelecionada.Itens[].IcmsStAliquota,TabelaSelecionada.Itens[].Fcp,TabelaSelecionada.Itens[].FcpInterno,TabelaSelecionada.Itens[].FcpSt,TabelaSelecionada.Itens[].FcpStInterno,TabelaSelecionada.Itens[].PSt,TabelaSelecionada.Itens[].IcmsEfetivoReducao,TabelaSelecionada.Itens[].IcmsEfetivoAliquota,TabelaSelecionada.Itens[].IpiCst,TabelaSelecionada.Itens[].IpiEnquadramento,TabelaSelecionada.Itens[].IpiAliquota")]
        [InlineData("ItensEstoqueAbaixoMinimoListagem_Window.xaml", typeof(ItensEstoqueAbaixoMinimo_ViewModel), "IsSomenteComEstoqueFiltro,IsInativoFiltro,PesquisarCommand,QuantidadeMeses,RecalcularCommand,ImprimirCommand,AplicarSugestaoCommand")]
        [InlineData("SugestaoCompraListagem_Window.xaml", typeof(SugestaoCompra_ViewModel), "IsSomenteComEstoqueFiltro,IsInativoFiltro,PesquisarCommand,AplicarSugestaoCommand,DiasCobertura,RecalcularCommand,IsOcultarSemSugestao,ListaItens[].Produto.Nome,ListaItens[].SugestaoCompraProxy,ListaItens[].QuantidadeCompra")]
        [InlineData("ControleAmostras_Window.xaml", typeof(ControleAmostras_ViewModel), "Amostras[].Nome,AmostrasNaoAtivas[].Nome,EmpresaAmostraSelecionada,AmostraSelecionada.EmpresasAmostra[].Empresa.NomeFantasia,AmostraSelecionada.EmpresasAmostra[].QuantidadeFaltante,AmostraSelecionada.EmpresasAmostra[].IsEmFalta,AmostraSelecionada.EmpresasAmostra[].IsShowRoom,AmostraSelecionada.EmpresasAmostra[].IsLivro")]
        [InlineData("AmostraCadastro_Window.xaml", typeof(Amostra_ViewModel), "ItemSelecionado")]
        [InlineData("SacListagem_Window.xaml", typeof(Sac_ViewModel), "FiltroDataInicial,FiltroDataFinal")]
        [InlineData("FaturaBaixa_Window.xaml", typeof(FaturaBaixa_ViewModel), "Baixas[].AdquirenteMovimentacao.Tipo,Baixas[].AdquirenteMovimentacao.Parcela,Baixas[].AdquirenteMovimentacao.NsuTransacao")]
        [InlineData("GrupoDespesaListagem_Window.xaml", typeof(GrupoDespesa_ViewModel), "FiltroNome,PesquisarCommand")]
        [InlineData("DespesaListagem_Window.xaml", typeof(Despesa_ViewModel), "FiltroDataDocumentoInicial,FiltroDataDocumentoFinal")]
        [InlineData("ContaEmissoesBoletoApiListagem_Window.xaml", typeof(Conta_ViewModel), "TiposFiltroDataFaturaBoleto,TipoFiltroDataSelecionado,DataIBoletoApiFiltro,DataFBoletoApiFiltro,PesquisarEmissoesViaApiCommand")]
        [InlineData("ContaRemessaListagem_Window.xaml", typeof(ContaRemessa_ViewModel), "FiltroDataI,FiltroDataF")]
        [InlineData("FormaCobrancaCadastro_Window.xaml", typeof(FormaCobranca_ViewModel), "FormaCobrancaSelecionada.FormaFiscal,FormaCobrancaSelecionada.IsAVista,FormaCobrancaSelecionada.PermiteDescontoFinanceiro,FormaCobrancaSelecionada.PermiteDescontoVenda,FormaCobrancaSelecionada.Status")]
        [InlineData("DevolucaoCadastro_Window.xaml", typeof(Devolucao_ViewModel), "ItemLancando.QuantidadeProxy,AlteraDevolucaoCommand,CancelarDevolucaoCommand")]
        [InlineData("OcorrenciaListagem_Window.xaml", typeof(Ocorrencia_ViewModel), "FiltroDataI,FiltroDataF,ExcluirCommand,OcorrenciaDaOcorrenciaCommand")]
        [InlineData("DfeNfeNsu_Window.xaml", typeof(DfeNfeNsu_ViewModel), "FiltroDataI,FiltroDataF,FiltroOcultarEventos,FiltroOcultarIgnorados")]
        [InlineData("EstoqueTransferenciaCadastro_Window.xaml", typeof(EstoqueTransferencia_ViewModel), "TransferenciaSelecionada.Destino.Nome,NotaFiscalCommand")]
        [InlineData("EstoqueCotagemListagem_Window.xaml", typeof(EstoqueContagem_ViewModel), "FiltroDataI,FiltroDataF,FiltroDeposito.Nome,FiltroProduto.Nome,SalvarCommand,ContagemSelecionada.Quantidade,ContagemSelecionada.Lote")]
        [InlineData("Inventario_Window.xaml", typeof(Inventario_ViewModel), "FiltroData,FiltroSomenteComSaldo,FiltroIgnorarReserva,FiltroSepararDeposito,FiltroSepararLote")]
        [InlineData("CompraPedidoListagem_Window.xaml", typeof(CompraPedido_ViewModel), "PedidoSelecionado,FiltroDataI,FiltroDataF")]
        [InlineData("FaturaListagem_Window.xaml", typeof(Fatura_ViewModel), "FiltroFaturaStatus")]
        [InlineData("adquirentemovimentacaolistagem_window.xaml", typeof(AdquirenteMovimentacao_ViewModel), "FiltroDataI,FiltroDataF,MovimentacaoSelecionada,ExcluirCommand")]
        [InlineData("ChequeListagem_Window.xaml", typeof(Cheque_ViewModel), "ExcluirCommand")]
        [InlineData("FaturaDetalhes_UserControl.xaml", typeof(Fatura_ViewModel), "FaturaSelecionada.Baixas[].DataHora,FaturaSelecionada.Baixas[].Valor")]
        [InlineData("EstoqueMovimentacaoListagem_Window.xaml", typeof(EstoqueMovimentacao_ViewModel), "PesquisarCommand")]
        [InlineData("NotificacaoSolicitarPermissao_Window.xaml", typeof(Notificacao_ViewModel), "UsuarioLiberacao")]
        [InlineData("NotificacaoCentral_Window.xaml", typeof(Notificacao_ViewModel), "FiltroDataI,FiltroDataF")]
        [InlineData("PessoaCadastro_Window.xaml", typeof(Pessoa_ViewModel), "PessoaSelecionada.Email,PessoaSelecionada.ContribuinteIcms,PessoaSelecionada.IsFuncionario,PessoaSelecionada.IsVendedor,PessoaSelecionada.IsTransportadora,PessoaSelecionada.IsRepresentante,PessoaSelecionada.IsMotorista,PessoaSelecionada.Enderecos[].Tipo,PessoaSelecionada.ProdutosFornecidos[].UnidadeMedida.Id")]
        [InlineData("ProdutoCadastro_Window.xaml", typeof(Produto_ViewModel), "ProdutoSelecionado.Status,ProdutoSelecionado.CustoAcrescimoFinanceiro,ProdutoSelecionado.CustoDesconto01,ProdutoSelecionado.CustoDesconto02,ProdutoSelecionado.CustoDesconto03,ProdutoSelecionado.CustoDesconto04,ProdutoSelecionado.CustoDesconto05,ProdutoSelecionado.CustoDesconto06,ProdutoSelecionado.CustoPorcentagemCompra,ProdutoSelecionado.CustoDescontoDiferenciado,ProdutoSelecionado.CustoIpiAliquota,ProdutoSelecionado.CustoIcmsStAliquota,ProdutoSelecionado.CustoFrete,ProdutoSelecionado.EstoqueMinimo,ProdutoSelecionado.MultiploDescontoQuantidade,ProdutoSelecionado.MultiploDescontoCustoBase,ProdutoSelecionado.Fornecedores[].UnidadeMedida.Id,ProdutoSelecionado.SherwinTipo,ProdutoSelecionado.SherwinBase,ProdutoSelecionado.SherwinEmbalagem,ProdutoSelecionado.SherwinCorante,ProdutoSelecionado.SherwinCoranteMls")]
        [InlineData("UnidadeMedidaCadastro_Window.xaml", typeof(UnidadeMedida_ViewModel), "UnidadeMedidaSelecionada.Nome")]
        [InlineData("UsuarioListagem_Window.xaml", typeof(Usuario_ViewModel), "PesquisarCommand,StatusBusca")]
        [InlineData("EmpresaListagem_Window.xaml", typeof(Empresa_ViewModel), "PesquisarCommand")]
        [InlineData("EmpresaCadastro_Window.xaml", typeof(Empresa_ViewModel), "EmpresaSelecionada.ConfiguracaoDfe.ModeloCupomFiscal,EmpresaSelecionada.ConfiguracaoDfe.CscId,EmpresaSelecionada.ConfiguracaoDfe.CscToken,EmpresaSelecionada.ConfiguracaoDfe.SatCodigoAtivacao,EmpresaSelecionada.ConfiguracaoDfe.SatChaveAssinatura,EmpresaSelecionada.DadosCertificado.Tipo,EmpresaSelecionada.DadosSped.ContadorNome,EmpresaSelecionada.DadosSped.ContadorCrc,EmpresaSelecionada.DadosSped.ContadorCpf,EmpresaSelecionada.DadosSped.Perfil,EmpresaSelecionada.DadosSped.Atividade,EmpresaSelecionada.DadosSped.ContadorCnpj,EmpresaSelecionada.DadosSped.ContadorEndereco.Logradouro,EmpresaSelecionada.DadosSped.ContadorEndereco.Numero,EmpresaSelecionada.DadosSped.ContadorEndereco.Complemento,EmpresaSelecionada.DadosSped.ContadorEndereco.Bairro,EmpresaSelecionada.DadosSped.ContadorEndereco.Cep,EmpresaSelecionada.DadosSped.ContadorTelefone,EmpresaSelecionada.DadosSped.ContadorFax,EmpresaSelecionada.DadosSped.ContadorEmail")]
        [InlineData("Configuracao_Window.xaml", typeof(Configuracao_ViewModel), "ConfiguracaoSelecionada.ConfiguracaoFinanceiro.FormaCobrancaComissao,ConfiguracaoSelecionada.ConfiguracaoFinanceiro.DiasComissao,ConfiguracaoSelecionada.ConfiguracaoFinanceiro.PorcentagemMaximaDesconto,ConfiguracaoSelecionada.ConfiguracaoDevolucao.MaximoDias")]
        [InlineData("PromocaoCadastro_Window.xaml", typeof(Promocao_ViewModel), "RemoverProdutoCommand")]
        [InlineData("PessoaAutorizadoCadastro_Window.xaml", typeof(PessoaAutorizado_ViewModel), "PessoaAutorizadoSelecionado.Inicio,PessoaAutorizadoSelecionado.Fim")]
        [InlineData("ProdutoFoto_Window.xaml", typeof(Produto_ViewModel), "ProdutoSelecionado.Fotos,FotoSelecionada,ProdutoSelecionado.Fotos[].Foto,FotoSelecionada.Foto")]
        [InlineData("ProdutoAlteracaoMassa_Window.xaml", typeof(Produto_ViewModel), "NomeFiltro,IsInativoFiltro")]
        [InlineData("ConhecimentoCadastro_Window.xaml", typeof(ConhecimentoTransporte_ViewModel), "GerarFaturasCommand,RatearValorFreteCommand,ConhecimentoSelecionado.Emitente.Id")]
        [InlineData("DfeNfeCompraLigacao_Window.xaml", typeof(DfeTerceiro_ViewModel), "AutoAtenderItemCommand,RemoverAtendimentosItemCommand,RemoverAtendimentosCommand")]
        [InlineData("DevolucaoFornecedorCadastro_Window.xaml", typeof(DevolucaoFornecedor_ViewModel), "ExcluirItemCommand")]
        [InlineData("SacCadastro_Window.xaml", typeof(Sac_ViewModel), "ExcluirCommand")]
        [InlineData("romaneioentregacadastro_window.xaml", typeof(RomaneioEntrega_ViewModel), "PessoasRomaneioProxy,PessoaRomaneioAtualProxy")]
        [InlineData("ObraTelefone_Window.xaml", typeof(ObraTelefone_ViewModel), "TelefoneSelecionado.Nome")]
        public void Cada_binding_da_janela_chega_a_um_membro_do_seu_DataContext(string xaml, Type dataContext, string esperados)
        {
            // Climbs from the test binary's folder through parent folders until one contains
            // Lorlaren.UI.Desktop. If no folder does, Path.GetDirectoryName finally returns null
            // and Path.Combine throws ArgumentNullException, so the test fails instead of looping
            // forever.
            string pasta = AppContext.BaseDirectory;
            while (!Directory.Exists(Path.Combine(pasta, "Lorlaren.UI.Desktop"))) pasta = Path.GetDirectoryName(pasta);
            // The file is taken from the project's src folder by the exact name in InlineData, and
            // only its root element is kept; the walk starts there with the given view-model type
            // and an empty prefix.
            var raiz = XDocument.Load(Path.Combine(pasta, "Lorlaren.UI.Desktop", "src", xaml)).Root;

            // Every resolved path, written with its prefix from the window's DataContext, for
            // example "Contas[].Indicador".
            var achados = new List<string>();
            // Each unresolved binding, written as "Element.Attribute: path" so a failure shows
            // exactly where it is in the XAML.
            var perdidos = new List<string>();
            Percorrer(raiz, dataContext, "", achados, perdidos);

            // Any binding that reads a property the type lacks fails here, whether or not it was
            // listed as expected.
            Assert.Empty(perdidos);
            // Except removes the found paths and also removes duplicates. Anything left over is an
            // expected binding that is missing from the XAML, that was skipped by Caminho, or that
            // was reached under a different prefix.
            Assert.Empty(esperados.Split(',').Except(achados));
        }

        /// <summary>
        /// Handles one element. It first resolves each of the element's attributes against tipo and
        /// records them with prefixo in front, then recurses into the children with the type and
        /// prefix that those attributes chose. tipo and prefixo are parameters, so a DataContext
        /// changes them only for this element's later attributes and its descendants, never for its
        /// siblings or its parent.
        /// </summary>
        static void Percorrer(XElement elemento, Type tipo, string prefixo, List<string> achados, List<string> perdidos)
        {
            // These stay null unless an ItemsSource on this element resolves; while they are null,
            // the children keep tipo and prefixo.
            Type tipoItens = null;
            string prefixoItens = null;
            // The key is false only for DataContext, and OrderBy puts false first, so DataContext
            // is handled before every other attribute. Its new type then also applies to an
            // ItemsSource or other binding on the same element. The sort is stable, so the other
            // attributes keep their document order.
            foreach (var atributo in elemento.Attributes().OrderBy(a => a.Name.LocalName != "DataContext"))
            {
                // Values that are not bindings, and bindings with Source, ElementName or
                // RelativeSource, give null and are not checked.
                string caminho = Caminho(atributo.Value);
                if (caminho == null) continue;
                Type alvo = tipo;
                // Each dotted segment must be a public property with exactly that name on the type
                // reached so far. Fields and methods do not count. A missing segment makes alvo
                // null, and the ?. operators carry that null through the remaining segments. For
                // example, "PedidoSelecionado.Fornecedor.Id" steps from the view model to the type
                // of PedidoSelecionado, then to the type of Fornecedor, then to the type of Id.
                foreach (string membro in caminho.Split('.'))
                    alvo = alvo?.GetProperties().FirstOrDefault(p => p.Name == membro)?.PropertyType;
                // The failure is recorded and the attribute skipped, so a DataContext that fails
                // to resolve leaves tipo and prefixo unchanged for the children.
                if (alvo == null) { perdidos.Add($"{elemento.Name.LocalName}.{atributo.Name}: {prefixo}{caminho}"); continue; }
                // The path is stored with its prefix, so the expected lists are always written
                // from the window's own view model.
                achados.Add(prefixo + caminho);
                // Um DataContext próprio muda o ponto de partida do elemento e dos seus filhos.
                if (atributo.Name.LocalName == "DataContext") { tipo = alvo; prefixo += caminho + "."; }
                else if (atributo.Name.LocalName == "ItemsSource")
                {
                    // Looks for IEnumerable<T> among the property type's interfaces and the type
                    // itself, which covers a property declared directly as IEnumerable<T>; for
                    // List<Item> this gives Item. A collection that is not generic gives null, and
                    // then the children keep the parent's type.
                    tipoItens = alvo.GetInterfaces().Append(alvo).FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>))?.GetGenericArguments()[0];
                    // The item prefix applies only to the children. Because any DataContext on
                    // this element was handled first, prefixo here already includes that
                    // DataContext's path.
                    prefixoItens = prefixo + caminho + "[].";
                }
            }
            // O ContextMenu de uma lista lê o DataContext da própria lista, não o do item; as colunas de
            // uma grade que o código preenche não têm tipo de item a seguir.
            foreach (var filho in elemento.Elements())
                if (filho.Name.LocalName.EndsWith(".ContextMenu")) Percorrer(filho, tipo, prefixo, achados, perdidos);
                else if (tipoItens != null || !filho.Name.LocalName.EndsWith(".Columns")) Percorrer(filho, tipoItens ?? tipo, prefixoItens ?? prefixo, achados, perdidos);
        }

        /// <summary>The path of a {Binding} that reads the DataContext; null for any other value.</summary>
        static string Caminho(string valor)
        {
            // The pattern accepts "{Binding X}", "{Binding Path=X}" and forms that go on after a
            // comma, such as "{Binding X, Mode=TwoWay}". The path may hold only letters, digits,
            // underscores and dots. A bare "{Binding}", an indexer, or a Path= placed after other
            // settings does not match, so those bindings return null and are never checked. For
            // example, "{Binding Path=Contas, Mode=OneWay}" gives "Contas".
            var m = Regex.Match(valor, @"^\{Binding\s+(?:Path=)?([\w.]+)\s*(,|\}$)");
            // A binding that names Source, ElementName or RelativeSource reads something other
            // than the DataContext, so it returns null even when the path part matched; \b and "="
            // limit the check to those setting names.
            return m.Success && !Regex.IsMatch(valor, @"\b(Source|ElementName|RelativeSource)=") ? m.Groups[1].Value : null;
        }
    }
}
