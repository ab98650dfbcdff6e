/*
 * Builds the catalogue of access levels as a list of `NivelAcesso` records, one for each
 * permission the system can grant. Each record pairs a `Niv...` identifier constant with a
 * `Modulo` value and a human-readable `Descricao` that usually follows a "Subject - Action"
 * pattern. The `#region` blocks only fold the source in the editor and have no effect at run time.
 * Grouping by area comes solely from each entry's `Modulo` field, so the region an entry sits in
 * does not decide its module. For example, the last entry sits in a region named Comercial but
 * carries `Modulo.Gerencial`.
 */
using System.Collections.Generic;
using Lorlaren.Core.Model;

namespace Lorlaren.Business
{
    public static partial class NivelAcessoBll
    {
        /// <summary>
        /// Being expression-bodied, every read builds a new list of new `NivelAcesso` objects in
        /// declaration order. A caller can therefore add, remove or edit entries without affecting
        /// other callers, but each read allocates again, and two reads never return the same
        /// instances. Nothing here sorts the list or removes duplicates, so looking an entry up by
        /// `Id` depends on the `Niv...` constants being distinct. `IsRelatorio` is set to true only
        /// on entries whose `Descricao` begins with "Relatórios/Administrativo" or
        /// "Relatórios/Comercial". All other entries keep the type's default for that property.
        /// </summary>
        public static List<NivelAcesso> Niveis => new List<NivelAcesso>
        {
            #region Cidade

            new NivelAcesso { Id = NivCidadeCadastrar, Modulo = Modulo.Administrativo, Descricao = "Cidade - Cadastrar" },
            new NivelAcesso { Id = NivCidadeAlterar, Modulo = Modulo.Administrativo, Descricao = "Cidade - Alterar" },
            new NivelAcesso { Id = NivCidadeVisualizar, Modulo = Modulo.Administrativo, Descricao = "Cidade - Visualizar" },
            new NivelAcesso { Id = NivCidadeExcluir, Modulo = Modulo.Administrativo, Descricao = "Cidade - Excluir" },

            #endregion

            #region Pessoa

            new NivelAcesso { Id = NivPessoaCadastrar, Modulo = Modulo.Administrativo, Descricao = "Pessoa - Cadastrar" },
            new NivelAcesso { Id = NivPessoaAlterar, Modulo = Modulo.Administrativo, Descricao = "Pessoa - Alterar" },
            new NivelAcesso { Id = NivPessoaVisualizar, Modulo = Modulo.Administrativo, Descricao = "Pessoa - Visualizar" },
            new NivelAcesso { Id = NivPessoaExcluir, Modulo = Modulo.Administrativo, Descricao = "Pessoa - Excluir" },
            new NivelAcesso { Id = NivPessoaBloquear, Modulo = Modulo.Administrativo, Descricao = "Pessoa - Bloquear" },

            #endregion

            #region Grupo de Pessoa

            new NivelAcesso { Id = NivGrupoPessoaCadastrar, Modulo = Modulo.Administrativo, Descricao = "Grupo de Pessoa - Cadastrar" },
            new NivelAcesso { Id = NivGrupoPessoaAlterar, Modulo = Modulo.Administrativo, Descricao = "Grupo de Pessoa - Alterar" },
            new NivelAcesso { Id = NivGrupoPessoaVisualizar, Modulo = Modulo.Administrativo, Descricao = "Grupo de Pessoa - Visualizar" },
            new NivelAcesso { Id = NivGrupoPessoaExcluir, Modulo = Modulo.Administrativo, Descricao = "Grupo de Pessoa - Excluir" },

            #endregion

            #region Marca

            new NivelAcesso { Id = NivMarcaCadastrar, Modulo = Modulo.Administrativo, Descricao = "Marca - Cadastrar" },
            new NivelAcesso { Id = NivMarcaAlterar, Modulo = Modulo.Administrativo, Descricao = "Marca - Alterar" },
            new NivelAcesso { Id = NivMarcaVisualizar, Modulo = Modulo.Administrativo, Descricao = "Marca - Visualizar" },
            new NivelAcesso { Id = NivMarcaExcluir, Modulo = Modulo.Administrativo, Descricao = "Marca - Excluir" },

            #endregion

            #region Departamento

            new NivelAcesso { Id = NivDepartamentoCadastrar, Modulo = Modulo.Administrativo, Descricao = "Departamento - Cadastrar" },
            new NivelAcesso { Id = NivDepartamentoAlterar, Modulo = Modulo.Administrativo, Descricao = "Departamento - Alterar" },
            new NivelAcesso { Id = NivDepartamentoVisualizar, Modulo = Modulo.Administrativo, Descricao = "Departamento - Visualizar" },
            new NivelAcesso { Id = NivDepartamentoExcluir, Modulo = Modulo.Administrativo, Descricao = "Departamento - Excluir" },

            #endregion

            #region  Grupo de Produto

            new NivelAcesso { Id = NivGrupoProdutoCadastrar, Modulo = Modulo.Administrativo, Descricao = "Grupo de Produto - Cadastrar" },
            new NivelAcesso { Id = NivGrupoProdutoAlterar, Modulo = Modulo.Administrativo, Descricao = "Grupo de Produto - Alterar" },
            new NivelAcesso { Id = NivGrupoProdutoVisualizar, Modulo = Modulo.Administrativo, Descricao = "Grupo de Produto - Visualizar" },
            new NivelAcesso { Id = NivGrupoProdutoExcluir, Modulo = Modulo.Administrativo, Descricao = "Grupo de Produto - Excluir" },

            #endregion

            #region Similaridade

            new NivelAcesso { Id = NivSimilaridadeCadastrar, Modulo = Modulo.Administrativo, Descricao = "Similaridade - Cadastrar" },
            new NivelAcesso { Id = NivSimilaridadeAlterar, Modulo = Modulo.Administrativo, Descricao = "Similaridade - Alterar" },
            new NivelAcesso { Id = NivSimilaridadeVisualizar, Modulo = Modulo.Administrativo, Descricao = "Similaridade - Visualizar" },
            new NivelAcesso { Id = NivSimilaridadeExcluir, Modulo = Modulo.Administrativo, Descricao = "Similaridade - Excluir" },

            #endregion

            #region  Unidade de Medida

            new NivelAcesso { Id = NivUnidadeMedidaCadastrar, Modulo = Modulo.Administrativo, Descricao = "Unidade de Medida - Cadastrar" },
            new NivelAcesso { Id = NivUnidadeMedidaAlterar, Modulo = Modulo.Administrativo, Descricao = "Unidade de Medida - Alterar" },
            new NivelAcesso { Id = NivUnidadeMedidaVisualizar, Modulo = Modulo.Administrativo, Descricao = "Unidade de Medida - Visualizar" },
            new NivelAcesso { Id = NivUnidadeMedidaExcluir, Modulo = Modulo.Administrativo, Descricao = "Unidade de Medida - Excluir" },

            #endregion

            #region Produto

            new NivelAcesso { Id = NivProdutoCadastrar, Modulo = Modulo.Administrativo, Descricao = "Produto - Cadastrar" },
            new NivelAcesso { Id = NivProdutoAlterar, Modulo = Modulo.Administrativo, Descricao = "Produto - Alterar" },
            new NivelAcesso { Id = NivProdutoVisualizar, Modulo = Modulo.Administrativo, Descricao = "Produto - Visualizar" },
            new NivelAcesso { Id = NivProdutoExcluir, Modulo = Modulo.Administrativo, Descricao = "Produto - Excluir" },
            new NivelAcesso { Id = NivProdutoListagem, Modulo = Modulo.Administrativo, Descricao = "Produto - Listagem" },
            new NivelAcesso { Id = NivProdutoImprimirEtiqueta, Modulo = Modulo.Administrativo, Descricao = "Produto - Imprimir etiquetas" },
            new NivelAcesso { Id = NivProdutoCadastrarMaquinaTintas, Modulo = Modulo.Administrativo, Descricao = "Produto - Cadastrar Maquina de Tintas" },
            new NivelAcesso { Id = NivProdutoAlteracaoMassa, Modulo = Modulo.Administrativo, Descricao = "Produto - Alterar produtos em massa" },
            new NivelAcesso { Id = NivProdutoHistoricoCustoMedio, Modulo = Modulo.Administrativo, Descricao = "Produto - Visualizar histórico de custo médio" },
            new NivelAcesso { Id = NivProdutoHistoricoCompras, Modulo = Modulo.Administrativo, Descricao = "Produto - Visualizar histórico de compras" },
            new NivelAcesso { Id = NivProdutoHistoricoVendas, Modulo = Modulo.Administrativo, Descricao = "Produto - Visualizar histórico de vendas" },
            new NivelAcesso { Id = NivProdutoHistoricoDevolucao, Modulo = Modulo.Administrativo, Descricao = "Produto - Visualizar histórico de devolução" },

            #endregion

            #region Pessoa Autorizado

            new NivelAcesso { Id = NivPessoaAutorizadoCadastrar, Modulo = Modulo.Administrativo, Descricao = "Pessoa Autorizado - Cadastrar" },
            new NivelAcesso { Id = NivPessoaAutorizadoAlterar, Modulo = Modulo.Administrativo, Descricao = "Pessoa Autorizado - Alterar" },
            new NivelAcesso { Id = NivPessoaAutorizadoVisualizar, Modulo = Modulo.Administrativo, Descricao = "Pessoa Autorizado - Visualizar" },
            new NivelAcesso { Id = NivPessoaAutorizadoExcluir, Modulo = Modulo.Administrativo, Descricao = "Pessoa Autorizado - Excluir" },

            #endregion

            #region Sherwin Williams

            new NivelAcesso { Id = NivSherwinWilliamsImportarTxt, Modulo = Modulo.Administrativo, Descricao = "Sherwin Williams - Importar TXT" },

            #endregion

            #region Promoção

            new NivelAcesso { Id = NivPromocaoCadastrar, Modulo = Modulo.Administrativo, Descricao = "Promoção - Cadastrar" },
            new NivelAcesso { Id = NivPromocaoAlterar, Modulo = Modulo.Administrativo, Descricao = "Promoção - Alterar" },
            new NivelAcesso { Id = NivPromocaoVisualizar, Modulo = Modulo.Administrativo, Descricao = "Promoção - Visualizar" },
            new NivelAcesso { Id = NivPromocaoExcluir, Modulo = Modulo.Administrativo, Descricao = "Promoção - Excluir" },
            new NivelAcesso { Id = NivPromocaoImprimir, Modulo = Modulo.Administrativo, Descricao = "Promoção - Imprimir" },

            #endregion

            #region Veículo

            new NivelAcesso { Id = NivVeiculoCadastrar, Modulo = Modulo.Administrativo, Descricao = "Veículo - Cadastrar" },
            new NivelAcesso { Id = NivVeiculoAlterar, Modulo = Modulo.Administrativo, Descricao = "Veículo - Alterar" },
            new NivelAcesso { Id = NivVeiculoVisualizar, Modulo = Modulo.Administrativo, Descricao = "Veículo - Visualizar" },
            new NivelAcesso { Id = NivVeiculoExcluir, Modulo = Modulo.Administrativo, Descricao = "Veículo - Excluir" },

            #endregion

            #region PessoaContato

            new NivelAcesso { Id = NivPessoaContatoAdicionar, Modulo = Modulo.Administrativo, Descricao = "Pessoa Contato - Cadastrar" },
            new NivelAcesso { Id = NivPessoaContatoAlterar, Modulo = Modulo.Administrativo, Descricao = "Pessoa Contato - Alterar" },
            new NivelAcesso { Id = NivPessoaContatoRemover, Modulo = Modulo.Administrativo, Descricao = "Pessoa Contato - Excluir" },

            new NivelAcesso { Id = NivHabilitaPessoaControleParceiro, Modulo = Modulo.Administrativo, Descricao = "Controle de Parceiros - Habilitar" },
            #endregion

            #region Indicação

            new NivelAcesso { Id = NivIndicacaoCadastrar, Modulo = Modulo.Administrativo, Descricao = "Indicação - Cadastrar" },
            new NivelAcesso { Id = NivIndicacaoAlterar, Modulo = Modulo.Administrativo, Descricao = "Indicação - Alterar" },
            new NivelAcesso { Id = NivIndicacaoVisualizar, Modulo = Modulo.Administrativo, Descricao = "Indicação - Visualizar" },
            new NivelAcesso { Id = NivIndicacaoExcluir, Modulo = Modulo.Administrativo, Descricao = "Indicação - Excluir" },

            #endregion

            #region  Comercial - Amostras

            #region  Controle de Amostras

            new NivelAcesso { Id = NivControleAmostraVisualizar, Modulo = Modulo.Estoque, Descricao = "Amostra - Controle de Amostras - Visualizar" },
            new NivelAcesso { Id = NivControleAmostraVisualizarOutrasEmpresas, Modulo = Modulo.Estoque, Descricao = "Amostra - Controle de Amostras - Visualizar outras empresas" },
            new NivelAcesso { Id = NivControleAmostraEditar, Modulo = Modulo.Estoque, Descricao = "Amostra - Controle de Amostras - Editar" },

            #endregion

            #region Ocorrência de Amostra

            new NivelAcesso { Id = NivOcorrenciaAmostraVisualizar, Modulo = Modulo.Estoque, Descricao = "Amostra - Ocorrência de Amostra - Visualizar" },
            new NivelAcesso { Id = NivOcorrenciaAmostraCadastrar, Modulo = Modulo.Estoque, Descricao = "Amostra - Ocorrência de Amostra - Cadastrar" },
            new NivelAcesso { Id = NivOcorrenciaAmostraAlterar, Modulo = Modulo.Estoque, Descricao = "Amostra - Ocorrência de Amostra - Alterar" },
            new NivelAcesso { Id = NivOcorrenciaAmostraResolver, Modulo = Modulo.Estoque, Descricao = "Amostra - Ocorrência de Amostra - Resolver / Cancelar / Reabrir" },
            new NivelAcesso { Id = NivOcorrenciaAmostraExcluir, Modulo = Modulo.Estoque, Descricao = "Amostra - Ocorrência de Amostra - Excluir" },

            #endregion

            #region Entrada de Amostra

            new NivelAcesso { Id = NivAmostraEntradaVisualizar, Modulo = Modulo.Estoque, Descricao = "Amostra - Entrada de Amostra - Visualizar" },
            new NivelAcesso { Id = NivAmostraEntradaCadastrar, Modulo = Modulo.Estoque, Descricao = "Amostra - Entrada de Amostra - Cadastrar" },
            new NivelAcesso { Id = NivAmostraEntradaAlterar, Modulo = Modulo.Estoque, Descricao = "Amostra - Entrada de Amostra - Alterar" },
            new NivelAcesso { Id = NivAmostraEntradaCancelar, Modulo = Modulo.Estoque, Descricao = "Amostra - Entrada de Amostra - Cancelar / Reativar" },
            new NivelAcesso { Id = NivAmostraEntradaExcluir, Modulo = Modulo.Estoque, Descricao = "Amostra - Entrada de Amostra - Excluir" },

            #endregion

            #region  Transferência de Amostras

            new NivelAcesso { Id = NivAmostraTransferenciaVisualizar, Modulo = Modulo.Estoque, Descricao = "Amostra - Transferência de Amostras - Visualizar" },
            new NivelAcesso { Id = NivAmostraTransferir, Modulo = Modulo.Estoque, Descricao = "Amostra - Transferência de Amostras - Transferir entre lojas" },

            #endregion

            #endregion

            #region Notificações

            new NivelAcesso { Id = NivNotificacaoAltecaoItem, Modulo = Modulo.Administrativo, Descricao = "Notificações - Item alterado fora da venda" },
            new NivelAcesso { Id = NivNotificacaoFaturaJurosDesconto, Modulo = Modulo.Administrativo, Descricao = "Notificações - Alterado juros ou desconto da fatura" },
            new NivelAcesso { Id = NivNotificacaoAcertoEstoque, Modulo = Modulo.Administrativo, Descricao = "Notificações - Acerto de estoque" },
            new NivelAcesso { Id = NivNotificacaoDiferencaEntradaDfe, Modulo = Modulo.Administrativo, Descricao = "Notificações - Diferença na entrada de DFe" },
            new NivelAcesso { Id = NivNotificacaoImprimir, Modulo = Modulo.Administrativo, Descricao = "Notificações - Imprimir" },
            new NivelAcesso { Id = NivNotificacaoEncomendaCancelada, Modulo = Modulo.Administrativo, Descricao = "Notificações - Encomendas com devolução/cancelamento" },
            new NivelAcesso { Id = NivNotificacaoCompraPedidoDesatenderVenda, Modulo = Modulo.Administrativo, Descricao = "Notificações - Desatender pedido de venda" },
            new NivelAcesso { Id = NivNotificacaoDfeNfentradaAlterar, Modulo = Modulo.Administrativo, Descricao = "Notificações - Alterar entrada de nota fiscal" },

            new NivelAcesso { Id = NivNotificacaoOcorrenciaAtender, Modulo = Modulo.Administrativo, Descricao = "Notificações - Atender ocorrência" },

            new NivelAcesso { Id = NivNotificacaoVendaDescontoAcimaLimite, Modulo = Modulo.Administrativo, Descricao = "Notificações - Desconto acima do limite" },
            new NivelAcesso { Id = NivNotificacaoVendaLimiteExcedido, Modulo = Modulo.Administrativo, Descricao = "Notificações - Vender com limite do cliente excedido" },
            new NivelAcesso { Id = NivNotificacaoPessoaEnderecoCepInvalido, Modulo = Modulo.Administrativo, Descricao = "Notificações - Cep inválido no cadastro de pessoa" },
            #endregion

            #region Relatórios Administrativo

            new NivelAcesso { Id = NivRelAdmin_PessoaListagemSimples, Modulo = Modulo.Administrativo, IsRelatorio = true, Descricao = "Relatórios/Administrativo - Pessoas - Listagem Simples" },
            new NivelAcesso { Id = NivRelAdmin_PessoaListagemEmailsinvalidos, Modulo = Modulo.Administrativo, IsRelatorio = true, Descricao = "Relatórios/Administrativo - Pessoas - Listagem de E-mails inválidos" },
            new NivelAcesso { Id = NivRelAdmin_PessoaFichaCadastro, Modulo = Modulo.Administrativo, IsRelatorio = true, Descricao = "Relatórios/Administrativo - Pessoas - Ficha Cadastral" },
            new NivelAcesso { Id = NivRelAdmin_ProdutoListagemSimples, Modulo = Modulo.Administrativo, IsRelatorio = true, Descricao = "Relatórios/Administrativo - Produtos - Listagem Simples" },
            #endregion

            #region Comercial - Estoque

            #region Deposito

            new NivelAcesso { Id = NivDepositoCadastrar, Modulo = Modulo.Estoque, Descricao = "Deposito - Cadastrar" },
            new NivelAcesso { Id = NivDepositoAlterar, Modulo = Modulo.Estoque, Descricao = "Deposito - Alterar" },
            new NivelAcesso { Id = NivDepositoVisualizar, Modulo = Modulo.Estoque, Descricao = "Deposito - Visualizar" },
            new NivelAcesso { Id = NivDepositoExcluir, Modulo = Modulo.Estoque, Descricao = "Deposito - Excluir" },
            new NivelAcesso { Id = NivDepositoOutraEmpresa, Modulo = Modulo.Estoque, Descricao = "Deposito - Outras empresas" },

            #endregion

            #region Acerto de Estoque

            new NivelAcesso { Id = NivAcertoEstoqueCadastrar, Modulo = Modulo.Estoque, Descricao = "Acerto de Estoque - Cadastrar" },

            #endregion

            #region Inventário

            new NivelAcesso { Id = NivEstoqueInventario, Modulo = Modulo.Estoque, Descricao = "Estoque - Inventário" },
            new NivelAcesso { Id = NivEstoqueInventarioImprimir, Modulo = Modulo.Estoque, Descricao = "Estoque - Imprimir Inventário" },
            new NivelAcesso { Id = NivEstoqueInventarioExportarExcel, Modulo = Modulo.Estoque, Descricao = "Estoque - Inventário - Exportar para excel" },
            new NivelAcesso { Id = NivEstoqueInventarioExportarSped, Modulo = Modulo.Estoque, Descricao = "Estoque - Inventário - Exportar para sped" },

            #endregion

            #region Contagem

            new NivelAcesso { Id = NivEstoqueContagemCadastrar, Modulo = Modulo.Estoque, Descricao = "Estoque - Contagem - Cadastrar" },
            new NivelAcesso { Id = NivEstoqueContagemProcessar, Modulo = Modulo.Estoque, Descricao = "Estoque - Contagem - Processar" },
            new NivelAcesso { Id = NivEstoqueContagemCancelar, Modulo = Modulo.Estoque, Descricao = "Estoque - Contagem - Cancelar" },

            #endregion

            #region Transferência

            new NivelAcesso { Id = NivEstoqueTransferenciaCadastrar, Modulo = Modulo.Estoque, Descricao = "Estoque - Transferência - Cadastrar" },
            new NivelAcesso { Id = NivEstoqueTransferenciaAlterar, Modulo = Modulo.Estoque, Descricao = "Estoque - Transferência - Alterar" },
            new NivelAcesso { Id = NivEstoqueTransferenciaConfirmar, Modulo = Modulo.Estoque, Descricao = "Estoque - Transferência - Confirmar" },
            new NivelAcesso { Id = NivEstoqueTransferenciaCancelar, Modulo = Modulo.Estoque, Descricao = "Estoque - Transferência - Cancelar" },
            new NivelAcesso { Id = NivEstoqueTransferenciaImprimir, Modulo = Modulo.Estoque, Descricao = "Estoque - Transferência - Imprimir" },

            #endregion

            #region SAC

            new NivelAcesso { Id = NivEstoqueSacCadastrar, Modulo = Modulo.Estoque, Descricao = "Estoque - SAC - Cadastrar" },
            new NivelAcesso { Id = NivEstoqueSacAlterar, Modulo = Modulo.Estoque, Descricao = "Estoque - SAC - Alterar" },
            new NivelAcesso { Id = NivEstoqueSacExcluir, Modulo = Modulo.Estoque, Descricao = "Estoque - SAC - Excluir" },
            new NivelAcesso { Id = NivEstoqueSacCancelar, Modulo = Modulo.Estoque, Descricao = "Estoque - SAC - Cancelar" },
            new NivelAcesso { Id = NivEstoqueSacAtender, Modulo = Modulo.Estoque, Descricao = "Estoque - SAC - Atender" },
            new NivelAcesso { Id = NivEstoqueSacConcluir, Modulo = Modulo.Estoque, Descricao = "Estoque - SAC - Concluir" },

            #endregion

            #region Outras Operações

            new NivelAcesso { Id = NivEstoqueVisualizarItensAbaixoMinimo, Modulo = Modulo.Estoque, Descricao = "Estoque - Outras Operações - Visualizar Itens abaixo do Estoque Mínimo" },
            new NivelAcesso { Id = NivEstoqueVisualizarSugestaoCompra, Modulo = Modulo.Estoque, Descricao = "Estoque - Outras Operações - Visualizar Sugestão de Compra" },

            #endregion

            #region Relatorios

            new NivelAcesso { Id = NivRelEstoque_EstouroEstoqueMinimo, Modulo = Modulo.Estoque, Descricao = "Relatórios de Estoque - Estouro do estoque mínimo" },

            #endregion
            #endregion

            #region Administrativo

            #region Empresa

            new NivelAcesso { Id = NivEmpresaCadastrar, Modulo = Modulo.Configuracao, Descricao = "Empresa - Cadastrar" },
            new NivelAcesso { Id = NivEmpresaAlterar, Modulo = Modulo.Configuracao, Descricao = "Empresa - Alterar" },
            new NivelAcesso { Id = NivEmpresaVisualizar, Modulo = Modulo.Configuracao, Descricao = "Empresa - Visualizar" },
            new NivelAcesso { Id = NivEmpresaExcluir, Modulo = Modulo.Configuracao, Descricao = "Empresa - Excluir" },

            #endregion

            #region Usuário

            new NivelAcesso { Id = NivUsuarioCadastrar, Modulo = Modulo.Configuracao, Descricao = "Usuário - Cadastrar" },
            new NivelAcesso { Id = NivUsuarioAlterar, Modulo = Modulo.Configuracao, Descricao = "Usuário - Alterar" },
            new NivelAcesso { Id = NivUsuarioVisualizar, Modulo = Modulo.Configuracao, Descricao = "Usuário - Visualizar" },
            new NivelAcesso { Id = NivUsuarioExcluir, Modulo = Modulo.Configuracao, Descricao = "Usuário - Excluir" },

            #endregion

            new NivelAcesso { Id = NivLogImprimir, Modulo = Modulo.Configuracao, Descricao = "Log - Imprimir" },
            new NivelAcesso { Id = NivBackupDatabase, Modulo = Modulo.Configuracao, Descricao = "Backup do banco de dados" },
            new NivelAcesso { Id = NivConfiguracao, Modulo = Modulo.Configuracao, Descricao = "Configurações do Sistema" },
            new NivelAcesso { Id = NivConfiguracaoLocal, Modulo = Modulo.Configuracao, Descricao = "Configurações Locais" },

            #endregion

            #region Comercial

            #region Venda

            new NivelAcesso { Id = NivVendaVender, Modulo = Modulo.ComercialVenda, Descricao = "Comercial (Venda) - Vender" },
            new NivelAcesso { Id = NivVendaAlterar, Modulo = Modulo.ComercialVenda, Descricao = "Comercial (Venda) - Alterar" },
            new NivelAcesso { Id = NivVendaAlterarObseracaoEntrega, Modulo = Modulo.ComercialVenda, Descricao = "Comercial (Venda) - Alterar observação da entrega" },
            new NivelAcesso { Id = NivVendaCancelar, Modulo = Modulo.ComercialVenda, Descricao = "Comercial (Venda) - Cancelar" },
            new NivelAcesso { Id = NivVendaImprimir, Modulo = Modulo.ComercialVenda, Descricao = "Comercial (Venda) - Imprimir" },
            new NivelAcesso { Id = NivVendaDescontoAcimaLimite, Modulo = Modulo.ComercialVenda, Descricao = "Comercial (Venda) - Desconto acima do limite" },
            new NivelAcesso { Id = NivVendaLimiteExcedido, Modulo = Modulo.ComercialVenda, Descricao = "Comercial (Venda) - Vender com limite do cliente excedido" },
            new NivelAcesso { Id = NivVendaClienteEmAtraso, Modulo = Modulo.ComercialVenda, Descricao = "Comercial (Venda) - Vender para cliente em atraso" },
            new NivelAcesso { Id = NivVendaFaturar, Modulo = Modulo.ComercialVenda, Descricao = "Comercial (Venda) - Faturar Venda" },
            new NivelAcesso { Id = NivVendaRetirada, Modulo = Modulo.ComercialVenda, Descricao = "Comercial (Venda) - Retirada de Produtos" },
            new NivelAcesso { Id = NivVendaVerOutrasEmpresas, Modulo = Modulo.ComercialVenda, Descricao = "Comercial (Venda) - Ver outras empresas" },
            new NivelAcesso { Id = NivVendaVerResultados, Modulo = Modulo.ComercialVenda, Descricao = "Comercial (Venda) - Ver resultados da venda" },
            #endregion

            #region Devolução

            new NivelAcesso { Id = NivDevolucaoCadastrar, Modulo = Modulo.ComercialVenda, Descricao = "Devolução - Cadastrar Nova" },
            new NivelAcesso { Id = NivDevolucaoAlterar, Modulo = Modulo.ComercialVenda, Descricao = "Devolução - Alterar" },
            new NivelAcesso { Id = NivDevolucaoExcluir, Modulo = Modulo.ComercialVenda, Descricao = "Devoluçao - Excluir" },
            new NivelAcesso { Id = NivDevolucaoCancelar, Modulo = Modulo.ComercialVenda, Descricao = "Devolução - Cancelar" },
            new NivelAcesso { Id = NivDevolucaoFinalizar, Modulo = Modulo.ComercialVenda, Descricao = "Devolução - Finalizar" },
            new NivelAcesso { Id = NivDevolucaoImprimir, Modulo = Modulo.ComercialVenda, Descricao = "Devolução - Imprimir" },

            #endregion

            #region Item

            new NivelAcesso { Id = NivVendaItemAlterarItemForaDaVenda, Modulo = Modulo.ComercialVenda, Descricao = "Comercial (Venda - Item) - Alterar item (Fora da venda)" },
            new NivelAcesso { Id = NivVendaItemImprimir, Modulo = Modulo.ComercialVenda, Descricao = "Comercial (Venda - Item) - Imprimir" },
            new NivelAcesso { Id = NivVendaItemListagem, Modulo = Modulo.ComercialVenda, Descricao = "Comercial (Venda - Item) - Listagem" },
            new NivelAcesso { Id = NivVendaItemDesreservarEstoque, Modulo = Modulo.ComercialVenda, Descricao = "Comercial (Venda - Item) - Desfazer reserva de estoque" },

            #endregion 

            #region Bonificação

            new NivelAcesso { Id = NivBonificacaoCadastrar, Modulo = Modulo.ComercialVenda, Descricao = "Bonificação - Lançar" },
            new NivelAcesso { Id = NivBonificacaoAlterar, Modulo = Modulo.ComercialVenda, Descricao = "Bonificação - Alterar" },
            new NivelAcesso { Id = NivBonificacaoConfirmar, Modulo = Modulo.ComercialVenda, Descricao = "Bonificação - Confirmar" },
            new NivelAcesso { Id = NivBonificacaoCancelar, Modulo = Modulo.ComercialVenda, Descricao = "Bonificação - Cancelar" },
            new NivelAcesso { Id = NivBonificacaoImprimir, Modulo = Modulo.ComercialVenda, Descricao = "Bonificação - Imprimir" },
            #endregion

            new NivelAcesso { Id = NivVendaVerOutrosVendedores, Modulo = Modulo.ComercialVenda, Descricao = "Comercial (Venda) - Ver venda de outros vendedores" },
            new NivelAcesso { Id = NivVendaAnalise, Modulo = Modulo.ComercialVenda, Descricao = "Comercial (Venda) - Fazer análise" },
            new NivelAcesso { Id = NivVendaAlterarEnderecoVendaFaturada, Modulo = Modulo.ComercialVenda, Descricao = "Comercial (Venda) - Alterar endereço da venda faturada" },

            #region Romaneio de Entrega

            new NivelAcesso { Id = NivRomaneioEntregaCadastrar, Modulo = Modulo.ComercialVenda, Descricao = "Romaneio de Entrega - Cadastrar" },
            new NivelAcesso { Id = NivRomaneioEntregaAlterar, Modulo = Modulo.ComercialVenda, Descricao = "Romaneio de Entrega - Alterar" },
            new NivelAcesso { Id = NivRomaneioEntregaVizualizar, Modulo = Modulo.ComercialVenda, Descricao = "Romaneio de Entrega - Visualizar" },
            new NivelAcesso { Id = NivRomaneioEntregaExcluir, Modulo = Modulo.ComercialVenda, Descricao = "Romaneio de Entrega - Excluir" },
            new NivelAcesso { Id = NivRomaneioEntregaFecharCarga, Modulo = Modulo.ComercialVenda, Descricao = "Romaneio de Entrega - Fechar Carga" },
            new NivelAcesso { Id = NivRomaneioEntregaFaturar, Modulo = Modulo.ComercialVenda, Descricao = "Romaneio de Entrega - Faturar" },
            new NivelAcesso { Id = NivRomaneioEntregaFinalizar, Modulo = Modulo.ComercialVenda, Descricao = "Romaneio de Entrega - Finalizar" },
            new NivelAcesso { Id = NivRomaneioEntregaEstornar, Modulo = Modulo.ComercialVenda, Descricao = "Romaneio de Entrega - Estornar" },
            new NivelAcesso { Id = NivRomaneioEntregaImprimir, Modulo = Modulo.ComercialVenda, Descricao = "Romaneio de Entrega - Imprimir" },
            #endregion

            #region Ocorrencia

            new NivelAcesso { Id = NivOcorrenciaCadastrar, Modulo = Modulo.ComercialVenda, Descricao = "Ocorrência - Cadastrar" },
            new NivelAcesso { Id = NivOcorrenciaAlterar, Modulo = Modulo.ComercialVenda, Descricao = "Ocorrência - Alterar" },
            new NivelAcesso { Id = NivOcorrenciaExcluir, Modulo = Modulo.ComercialVenda, Descricao = "Ocorrência - Excluir" },
            new NivelAcesso { Id = NivOcorrenciaAtender, Modulo = Modulo.ComercialVenda, Descricao = "Ocorrência - Atender" },
            new NivelAcesso { Id = NivOcorrenciaDesatender, Modulo = Modulo.ComercialVenda, Descricao = "Ocorrência - Desatender" },
            new NivelAcesso { Id = NivOcorrenciaEntregar, Modulo = Modulo.ComercialVenda, Descricao = "Ocorrência - Entregar" },
            new NivelAcesso { Id = NivOcorrenciaDesvincularCompras, Modulo = Modulo.ComercialVenda, Descricao = "Ocorrência - Desvincular" },
            new NivelAcesso { Id = NivOcorrenciaImprimir, Modulo = Modulo.ComercialVenda, Descricao = "Ocorrência - Imprimir" },
            #endregion

            #region CRM

            new NivelAcesso { Id = NivCrmTipoCadastrar, Modulo = Modulo.ComercialVenda, Descricao = "CRM - Tipo de Ação - Cadastrar" },
            new NivelAcesso { Id = NivCrmTipoAlterar, Modulo = Modulo.ComercialVenda, Descricao = "CRM - Tipo de Ação - Alterar" },
            new NivelAcesso { Id = NivCrmTipoExcluir, Modulo = Modulo.ComercialVenda, Descricao = "CRM - Tipo de Ação - Excluir" },

            new NivelAcesso { Id = NivCrmCadastrar, Modulo = Modulo.ComercialVenda, Descricao = "CRM - Cadastrar" },
            new NivelAcesso { Id = NivCrmAlterar, Modulo = Modulo.ComercialVenda, Descricao = "CRM - Alterar" },
            new NivelAcesso { Id = NivCrmExcluir, Modulo = Modulo.ComercialVenda, Descricao = "CRM - Excluir" },
            new NivelAcesso { Id = NivCrmAtender, Modulo = Modulo.ComercialVenda, Descricao = "CRM - Atender" },
            new NivelAcesso { Id = NivCrmConcluir, Modulo = Modulo.ComercialVenda, Descricao = "CRM - Concluir" },
            new NivelAcesso { Id = NivCrmCancelar, Modulo = Modulo.ComercialVenda, Descricao = "CRM - Cancelar" },
            new NivelAcesso { Id = NivCrmEstornar, Modulo = Modulo.ComercialVenda, Descricao = "CRM - Estornar atendimento" },
            new NivelAcesso { Id = NivCrmOutrasEmpresas, Modulo = Modulo.ComercialVenda, Descricao = "CRM - Ver outras empresas" },
            new NivelAcesso { Id = NivCrmImprimir, Modulo = Modulo.ComercialVenda, Descricao = "CRM - Imprimir" },

            #endregion

            #region Obra

            new NivelAcesso { Id = NivObraCadastrar, Modulo = Modulo.ComercialVenda, Descricao = "Obra - Cadastrar" },
            new NivelAcesso { Id = NivObraAlterar, Modulo = Modulo.ComercialVenda, Descricao = "Obra - Alterar" },
            new NivelAcesso { Id = NivObraExcluir, Modulo = Modulo.ComercialVenda, Descricao = "Obra - Excluir" },
            new NivelAcesso { Id = NivNotificacaoObraEnderecoCepInvalido, Modulo = Modulo.ComercialVenda, Descricao = "Obra - Notificações - Endereço inválido na obra" },

            #endregion

            #region Relatórios

            new NivelAcesso { Id = NivRelVenda_VendaListagemSintetica, Modulo = Modulo.ComercialVenda, IsRelatorio = true, Descricao = "Relatórios/Comercial - Vendas - Listagem Sintética" },
            new NivelAcesso { Id = NivRelVenda_VendaListagemAnalitica, Modulo = Modulo.ComercialVenda, IsRelatorio = true, Descricao = "Relatórios/Comercial - Vendas - Listagem Analítica" },
            new NivelAcesso { Id = NivRelVenda_VendaSaldoVendedor, Modulo = Modulo.ComercialVenda, IsRelatorio = true, Descricao = "Relatórios/Comercial - Vendas - Saldo por Vendedor" },
            new NivelAcesso { Id = NivRelVenda_VendaSaldoMarca, Modulo = Modulo.ComercialVenda, IsRelatorio = true, Descricao = "Relatórios/Comercial - Vendas - Saldo por Marca" },
            new NivelAcesso { Id = NivRelVenda_VendaSaldoProduto, Modulo = Modulo.ComercialVenda, IsRelatorio = true, Descricao = "Relatórios/Comercial - Vendas - Saldo por Produto" },
            new NivelAcesso { Id = NivRelVenda_VendaSaldoGrupoProduto, Modulo = Modulo.ComercialVenda, IsRelatorio = true, Descricao = "Relatórios/Comercial - Vendas - Saldo por Grupo de Produto" },
            new NivelAcesso { Id = NivRelVenda_VendaSaldoSubGrupoProduto, Modulo = Modulo.ComercialVenda, IsRelatorio = true, Descricao = "Relatórios/Comercial - Vendas - Saldo por Subgrupo de Produto" },
            new NivelAcesso { Id = NivRelVenda_VendaSaldoParceiro, Modulo = Modulo.ComercialVenda, IsRelatorio = true, Descricao = "Relatórios/Comercial - Vendas - Saldo por parceiros" },
            new NivelAcesso { Id = NivRelVenda_VendaSaldoEmpresa, Modulo = Modulo.ComercialVenda, IsRelatorio = true, Descricao = "Relatórios/Comercial - Vendas - Saldo por empresas" },
            new NivelAcesso { Id = NivRelVenda_VendaSaldoDepartamento, Modulo = Modulo.ComercialVenda, IsRelatorio = true, Descricao = "Relatórios/Comercial - Vendas - Saldo por Departamento" },
            new NivelAcesso { Id = NivRelVenda_VendaFormaCobranca, Modulo = Modulo.ComercialVenda, IsRelatorio = true, Descricao = "Relatórios/Comercial - Vendas - Saldo por Forma de Cobrança" },
            new NivelAcesso { Id = NivRelVenda_VendaSaldoGrupoSubGrupoProduto, Modulo = Modulo.ComercialVenda, IsRelatorio = true, Descricao = "Relatórios/Comercial - Vendas - Saldo por Grupo e Subgrupo de Produto" },
            new NivelAcesso { Id = NivRelVenda_VendaSaldoIndicacao, Modulo = Modulo.ComercialVenda, IsRelatorio = true, Descricao = "Relatórios/Comercial - Vendas - Saldo por Indicação" },
            new NivelAcesso { Id = NivRelVenda_VendaProdutosNaoVendidosXdias, Modulo = Modulo.ComercialVenda, IsRelatorio = true, Descricao = "Relatórios/Comercial - Vendas - Produtos não vendidos a ... dias" },
            new NivelAcesso { Id = NivRelVenda_VendaParceirosNaoVenderamXdias, Modulo = Modulo.ComercialVenda, IsRelatorio = true, Descricao = "Relatórios/Comercial - Vendas - Parceiros não venderam a ... dias" },
            new NivelAcesso { Id = NivRelVenda_VendaParceirosNaoCompraramXdias, Modulo = Modulo.ComercialVenda, IsRelatorio = true, Descricao = "Relatórios/Comercial - Vendas - Parceiros não compraram a ... dias" },

            new NivelAcesso { Id = NivRelVenda_DevolucaoListagemSintetica, Modulo = Modulo.ComercialVenda, IsRelatorio = true, Descricao = "Relatórios/Comercial - Devoluções - Listagem Sintética" },
            new NivelAcesso { Id = NivRelVenda_DevolucaoListagemAnalitica, Modulo = Modulo.ComercialVenda, IsRelatorio = true, Descricao = "Relatórios/Comercial - Devoluções - Listagem Analítica" },
            new NivelAcesso { Id = NivRelVenda_DevolucaoSaldoVendedor, Modulo = Modulo.ComercialVenda, IsRelatorio = true, Descricao = "Relatórios/Comercial - Devoluções - Saldo por Vendedor" },
            new NivelAcesso { Id = NivRelVenda_DevolucaoSaldoMarca, Modulo = Modulo.ComercialVenda, IsRelatorio = true, Descricao = "Relatórios/Comercial - Devoluções - Saldo por Marca" },
            new NivelAcesso { Id = NivRelVenda_DevolucaoSaldoProduto, Modulo = Modulo.ComercialVenda, IsRelatorio = true, Descricao = "Relatórios/Comercial - Devoluções - Saldo por Produto" },
            new NivelAcesso { Id = NivRelVenda_DevolucaoSaldoGrupoProduto, Modulo = Modulo.ComercialVenda, IsRelatorio = true, Descricao = "Relatórios/Comercial - Devoluções - Saldo por Grupo de Produto" },
            new NivelAcesso { Id = NivRelVenda_DevolucaoSaldoParceiro, Modulo = Modulo.ComercialVenda, IsRelatorio = true, Descricao = "Relatórios/Comercial - Devoluções - Saldo por parceiros" },
            new NivelAcesso { Id = NivRelVenda_DevolucaoSaldoEmpresa, Modulo = Modulo.ComercialVenda, IsRelatorio = true, Descricao = "Relatórios/Comercial - Devoluções - Saldo por empresas" },
            new NivelAcesso { Id = NivRelVenda_DevolucaoSaldoSubGrupoProduto, Modulo = Modulo.ComercialVenda, IsRelatorio = true, Descricao = "Relatórios/Comercial - Devoluções - Saldo por Subgrupo de Produto" },
            new NivelAcesso { Id = NivRelVenda_DevolucaoSaldoDepartamento, Modulo = Modulo.ComercialVenda, IsRelatorio = true, Descricao = "Relatórios/Comercial - Devoluções - Saldo por Departamento" },
            new NivelAcesso { Id = NivRelVenda_DevolucaoSaldoGrupoSubGrupoProduto, Modulo = Modulo.ComercialVenda, IsRelatorio = true, Descricao = "Relatórios/Comercial - Devoluções - Saldo por Grupo e Subgrupo de Produto" },

            new NivelAcesso { Id = NivRelVenda_EntregaPendente, Modulo = Modulo.ComercialVenda, IsRelatorio = true, Descricao = "Relatórios/Comercial - Entregas - Entregas Pendentes" },
            new NivelAcesso { Id = NivRelVenda_EntregaRealizada, Modulo = Modulo.ComercialVenda, IsRelatorio = true, Descricao = "Relatórios/Comercial - Entregas - Entregas Realizadas" },
            new NivelAcesso { Id = NivRelVenda_EntregaSemNotaFiscal, Modulo = Modulo.ComercialVenda, IsRelatorio = true, Descricao = "Relatórios/Comercial - Entregas - Entregas sem Nota Fiscal" },
            new NivelAcesso { Id = NivRelVenda_EntregaPogramadoXNaoProgramado, Modulo = Modulo.ComercialVenda, IsRelatorio = true, Descricao = "Relatórios/Comercial - Entregas - Programado x Não Programado" },

            new NivelAcesso { Id = NivRelVenda_BonificacaoListagemSintetica, Modulo = Modulo.ComercialVenda, IsRelatorio = true, Descricao = "Relatórios/Comercial - Bonificações - Listagem Sintética" },
            new NivelAcesso { Id = NivRelVenda_BonificacaoListagemAnalitica, Modulo = Modulo.ComercialVenda, IsRelatorio = true, Descricao = "Relatórios/Comercial - Bonificações - Listagem Analitica" },

            new NivelAcesso { Id = NivRelVenda_AnaliseSortimento, Modulo = Modulo.ComercialVenda, IsRelatorio = true, Descricao = "Relatórios/Comercial - Vendas - Análise de Sortimento (EXCEL)" },
            new NivelAcesso { Id = NivRelVenda_AnaliseContribuicao, Modulo = Modulo.ComercialVenda, IsRelatorio = true, Descricao = "Relatórios/Comercial - Vendas - Análise de Contribuição (EXCEL)" },
            new NivelAcesso { Id = NivRelVenda_EstatisticaEstoqueProdutosVendidosMeses, Modulo = Modulo.ComercialVenda, IsRelatorio = true, Descricao = "Relatórios/Comercial - Vendas - Estatística de Estoque dos Produtos Vendidos em X Meses" },

            #endregion

            #endregion

            #region Compras

            #region Pedido de Compra

            new NivelAcesso { Id = NivCompraPedidoCadastrar, Modulo = Modulo.ComercialCompra, Descricao = "Comercial (Compras) - Pedido de Compra - Cadastrar" },
            new NivelAcesso { Id = NivCompraPedidoAlterar, Modulo = Modulo.ComercialCompra, Descricao = "Comercial (Compras) - Pedido de Compra - Alterar" },
            new NivelAcesso { Id = NivCompraPedidoExcluir, Modulo = Modulo.ComercialCompra, Descricao = "Comercial (Compras) - Pedido de Compra - Excluir" },
            new NivelAcesso { Id = NivCompraPedidoCancelar, Modulo = Modulo.ComercialCompra, Descricao = "Comercial (Compras) - Pedido de Compra - Cancelar" },
            new NivelAcesso { Id = NivCompraPedidoDesatenderVenda, Modulo = Modulo.ComercialCompra, Descricao = "Comercial (Compras) - Desatender pedido de venda" },
            new NivelAcesso { Id = NivCompraPedidoImprimir, Modulo = Modulo.ComercialCompra, Descricao = "Comercial (Compras) - Imprimir" },

            #endregion

            #region NSUs

            new NivelAcesso { Id = NivDfeNfeNsuCarregarNsu, Modulo = Modulo.ComercialCompra, Descricao = "Comercial (Compras) - NSUs - Carregar NSU" },
            new NivelAcesso { Id = NivDfeNfeNsuManifestar, Modulo = Modulo.ComercialCompra, Descricao = "Comercial (Compras) - NSUs - Manifestar" },
            new NivelAcesso { Id = NivDfeNfeNsuDownloadXml, Modulo = Modulo.ComercialCompra, Descricao = "Comercial (Compras) - NSUs - Download do XML" },

            #endregion

            #region Entrada de Nota Fiscal

            new NivelAcesso { Id = NivDfeNfentradaCadastrar, Modulo = Modulo.ComercialCompra, Descricao = "Comercial (Compras) - Entrada de Nota Fiscal - Cadastrar" },
            new NivelAcesso { Id = NivDfeNfentradaAlterar, Modulo = Modulo.ComercialCompra, Descricao = "Comercial (Compras) - Entrada de Nota Fiscal - Alterar" },
            new NivelAcesso { Id = NivDfeNfentradaExcluir, Modulo = Modulo.ComercialCompra, Descricao = "Comercial (Compras) - Entrada de Nota Fiscal - Excluir" },
            new NivelAcesso { Id = NivDfeNfentradaConfirmarEstoque, Modulo = Modulo.ComercialCompra, Descricao = "Comercial (Compras) - Entrada de Nota Fiscal - Confirmar entrada de estoque" },
            new NivelAcesso { Id = NivDfeNfentradaIgnorarNsu, Modulo = Modulo.ComercialCompra, Descricao = "Comercial (Compras) - Entrada de Nota Fiscal - Ignorar NSUs" },

            #endregion

            #region Conhecimento de Transporte

            new NivelAcesso { Id = NivConhecimentoTransporteCadastro, Modulo = Modulo.ComercialCompra, Descricao = "Comercial (Compras) - Conhecimento de Transporte - Cadastrar" },
            new NivelAcesso { Id = NivConhecimentoTransporteAlterar, Modulo = Modulo.ComercialCompra, Descricao = "Comercial (Compras) - Conhecimento de Transporte - Alterar" },
            new NivelAcesso { Id = NivConhecimentoTransporteVisualizar, Modulo = Modulo.ComercialCompra, Descricao = "Comercial (Compras) - Conhecimento de Transporte - Visualizar" },
            new NivelAcesso { Id = NivConhecimentoTransporteExcluir, Modulo = Modulo.ComercialCompra, Descricao = "Comercial (Compras) - Conhecimento de Transporte - Excluir" },

            #endregion

            #region Devolução ao Fornecedor

            new NivelAcesso { Id = NivDevolucaoFornecedorVisualizar, Modulo = Modulo.ComercialCompra, Descricao = "Comercial (Compras) - Devolução ao Fornecedor - Visualizar" },
            new NivelAcesso { Id = NivDevolucaoFornecedorCadastrar, Modulo = Modulo.ComercialCompra, Descricao = "Comercial (Compras) - Devolução ao Fornecedor - Cadastrar" },
            new NivelAcesso { Id = NivDevolucaoFornecedorAlterar, Modulo = Modulo.ComercialCompra, Descricao = "Comercial (Compras) - Devolução ao Fornecedor - Alterar" },
            new NivelAcesso { Id = NivDevolucaoFornecedorExcluir, Modulo = Modulo.ComercialCompra, Descricao = "Comercial (Compras) - Devolução ao Fornecedor - Excluir" },
            new NivelAcesso { Id = NivDevolucaoFornecedorCancelar, Modulo = Modulo.ComercialCompra, Descricao = "Comercial (Compras) - Devolução ao Fornecedor - Cancelar" },
            new NivelAcesso { Id = NivDevolucaoFornecedorFinalizar, Modulo = Modulo.ComercialCompra, Descricao = "Comercial (Compras) - Devolução ao Fornecedor - Finalizar" },
            new NivelAcesso { Id = NivDevolucaoFornecedorImprimir, Modulo = Modulo.ComercialCompra, Descricao = "Comercial (Compras) - Devolução ao Fornecedor - Imprimir" },
            new NivelAcesso { Id = NivDevolucaoFornecedorAlterarObservacaoFinalizada, Modulo = Modulo.ComercialCompra, Descricao = "Comercial (Compras) - Devolução ao Fornecedor - Alterar observação da finalizada" },

            #endregion

            #region Relatorios

            new NivelAcesso { Id = NivRelCompra_PedidoCompraSintetico, Modulo = Modulo.ComercialCompra, Descricao = "Relatório Comercial - Compras - Pedido de compra Sintético" },
            new NivelAcesso { Id = NivRelCompra_PedidoCompraAnalitico, Modulo = Modulo.ComercialCompra, Descricao = "Relatório Comercial - Compras - Pedido de compra Analítico" },
            new NivelAcesso { Id = NivRelCompra_EntradaNotaFiscalSintetico, Modulo = Modulo.ComercialCompra, Descricao = "Relatório Comercial - Compras - Entrada de nota fiscal Sintético" },
            new NivelAcesso { Id = NivRelCompra_EntradaNotaFiscalAnalitico, Modulo = Modulo.ComercialCompra, Descricao = "Relatório Comercial - Compras - Entrada de nota fiscal Analítico" },
            new NivelAcesso { Id = NivRelCompra_EntradasPorModelo, Modulo = Modulo.ComercialCompra, Descricao = "Relatório Comercial - Compras - Entradas por Modelo" },
            new NivelAcesso { Id = NivRelCompra_EntradasPorCfop, Modulo = Modulo.ComercialCompra, Descricao = "Relatório Comercial - Compras - Entradas por Cfop" },
            new NivelAcesso { Id = NivRelCompra_EntradasPorNcm, Modulo = Modulo.ComercialCompra, Descricao = "Relatório Comercial - Compras - Entradas por Ncm" },
            new NivelAcesso { Id = NivRelCompra_EntradasPorMarca, Modulo = Modulo.ComercialCompra, Descricao = "Relatório Comercial - Compras - Entradas por Marca" },
            new NivelAcesso { Id = NivRelCompra_EntradasPorFornecedor, Modulo = Modulo.ComercialCompra, Descricao = "Relatório Comercial - Compras - Entradas por Fornecedor" },
            new NivelAcesso { Id = NivRelCompra_EntradasPorSimilaridade, Modulo = Modulo.ComercialCompra, Descricao = "Relatório Comercial - Compras - Entradas por Similaridade" },
            new NivelAcesso { Id = NivRelCompra_EntradasPorProduto, Modulo = Modulo.ComercialCompra, Descricao = "Relatório Comercial - Compras - Entradas por Produto" },
            new NivelAcesso { Id = NivRelCompra_ConhecimentoTransporte, Modulo = Modulo.ComercialCompra, Descricao = "Relatório Comercial - Compras - Listagem de Conhecimento de Transporte" },
            new NivelAcesso { Id = NivRelCompra_EntradasPorMarcaReduzido, Modulo = Modulo.ComercialCompra, Descricao = "Relatório Comercial - Compras - Entradas por Marca (Reduzido)" },

            #endregion

            #endregion

            #region Fiscal

            #region Natureza da Operação

            new NivelAcesso { Id = NivNaturezaOperacaoCadastrar, Modulo = Modulo.Fiscal, Descricao = "Natureza da Operação - Cadastrar" },
            new NivelAcesso { Id = NivNaturezaOperacaoAlterar, Modulo = Modulo.Fiscal, Descricao = "Natureza da Operação - Alterar" },
            new NivelAcesso { Id = NivNaturezaOperacaoVisualizar, Modulo = Modulo.Fiscal, Descricao = "Natureza da Operação - Visualizar" },
            new NivelAcesso { Id = NivNaturezaOperacaoExcluir, Modulo = Modulo.Fiscal, Descricao = "Natureza da Operação - Excluir" },

            #endregion

            #region Tabela Fiscal

            new NivelAcesso { Id = NivTabelaFiscalCadastrar, Modulo = Modulo.Fiscal, Descricao = "Tabela Fiscal - Cadastrar" },
            new NivelAcesso { Id = NivTabelaFiscalAlterar, Modulo = Modulo.Fiscal, Descricao = "Tabela Fiscal - Alterar" },
            new NivelAcesso { Id = NivTabelaFiscalVisualizar, Modulo = Modulo.Fiscal, Descricao = "Tabela Fiscal - Visualizar" },
            new NivelAcesso { Id = NivTabelaFiscalExcluir, Modulo = Modulo.Fiscal, Descricao = "Tabela Fiscal - Excluir" },

            #endregion

            #region DFe Numeração

            new NivelAcesso { Id = NivDfeNumeracaoCadastrar, Modulo = Modulo.Fiscal, Descricao = "DFe Numeração - Cadastrar" },
            new NivelAcesso { Id = NivDfeNumeracaoAlterar, Modulo = Modulo.Fiscal, Descricao = "DFe Numeração - Alterar" },
            new NivelAcesso { Id = NivFiscalTabelaNcm, Modulo = Modulo.Fiscal, Descricao = "DFe Numeração - Atualizar tabela NCM" },
            new NivelAcesso { Id = NivFiscalTabelaCest, Modulo = Modulo.Fiscal, Descricao = "DFe Numeração - Atualizar tabela Cest" },

            #endregion

            #region Conversão SPED

            new NivelAcesso { Id = NivFiscalSpedConversaoCadastrar, Modulo = Modulo.Fiscal, Descricao = "Conversão SPED - Cadastrar" },
            new NivelAcesso { Id = NivFiscalSpedConversaoAlterar, Modulo = Modulo.Fiscal, Descricao = "Conversão SPED - Alterar" },
            new NivelAcesso { Id = NivFiscalSpedConversaoExcluir, Modulo = Modulo.Fiscal, Descricao = "Conversão SPED - Excluir" },

            #endregion

            #region Equivalência SPED

            new NivelAcesso { Id = NivFiscalSpedEquivalenciaCadastrar, Modulo = Modulo.Fiscal, Descricao = "Equivalência SPED - Cadastrar" },
            new NivelAcesso { Id = NivFiscalSpedEquivalenciaAlterar, Modulo = Modulo.Fiscal, Descricao = "Equivalência SPED - Alterar" },
            new NivelAcesso { Id = NivFiscalSpedEquivalenciaExcluir, Modulo = Modulo.Fiscal, Descricao = "Equivalência SPED - Excluir" },

            #endregion

            #region Conta Analítica SPED

            new NivelAcesso { Id = NivFiscalSpedContaAnaliticaCadastrar, Modulo = Modulo.Fiscal, Descricao = "Conta Analítica SPED - Cadastrar" },
            new NivelAcesso { Id = NivFiscalSpedContaAnaliticaAlterar, Modulo = Modulo.Fiscal, Descricao = "Conta Analítica SPED - Alterar" },
            new NivelAcesso { Id = NivFiscalSpedContaAnaliticaExcluir, Modulo = Modulo.Fiscal, Descricao = "Conta Analítica SPED - Excluir" },

            #endregion

            #region Tabela CFOP

            new NivelAcesso { Id = NivTabelaCfopCadastrar, Modulo = Modulo.Fiscal, Descricao = "Tabela CFOP - Cadastrar" },
            new NivelAcesso { Id = NivTabelaCfopAlterar, Modulo = Modulo.Fiscal, Descricao = "Tabela CFOP - Alterar" },
            new NivelAcesso { Id = NivTabelaCfopVisualizar, Modulo = Modulo.Fiscal, Descricao = "Tabela CFOP - Visualizar" },
            new NivelAcesso { Id = NivTabelaCfopExcluir, Modulo = Modulo.Fiscal, Descricao = "Tabela CFOP - Excluir" },

            #endregion

            #region DFe Emissão

            new NivelAcesso { Id = NivDfeSaidaCadastrar, Modulo = Modulo.Fiscal, Descricao = "Emissão de DFe - Cadastrar" },
            new NivelAcesso { Id = NivDfeSaidaAlterar, Modulo = Modulo.Fiscal, Descricao = "Emissão de DFe - Alterar" },
            new NivelAcesso { Id = NivDfeSaidaExcluir, Modulo = Modulo.Fiscal, Descricao = "Emissão de DFe - Excluir" },
            new NivelAcesso { Id = NivDfeSaidaEmitir, Modulo = Modulo.Fiscal, Descricao = "Emissão de DFe - Transmitir" },
            new NivelAcesso { Id = NivDfeSaidaCancelar, Modulo = Modulo.Fiscal, Descricao = "Emissão de DFe - Cancelar" },
            new NivelAcesso { Id = NivDfeSaidaCartaCorrecao, Modulo = Modulo.Fiscal, Descricao = "Emissão de DFe - Carta de Correção" },
            new NivelAcesso { Id = NivDfeSaidaImprimir, Modulo = Modulo.Fiscal, Descricao = "Emissão de DFe - Imprimir" },
            new NivelAcesso { Id = NivDfeInutilizacaoInutilizar, Modulo = Modulo.Fiscal, Descricao = "Emissão de DFe - Inutilização - Inutilizar" },
            new NivelAcesso { Id = NivDfeInutilizacaoExportar, Modulo = Modulo.Fiscal, Descricao = "Emissão de DFe - Inutilização - Exportar" },

            #endregion

            #region Escrituração

            new NivelAcesso { Id = NivEscrituracaoFiscal, Modulo = Modulo.Fiscal, Descricao = "Escrituração Fiscal" },

            #endregion

            #region Relatorios

            new NivelAcesso { Id = NivRelDfe_DocumentoEmitidosSintetico, Modulo = Modulo.Fiscal, Descricao = "Relatório Fiscal - Documentos Emitidos Sintético" },
            new NivelAcesso { Id = NivRelDfe_DocumentoEmitidosAnalitico, Modulo = Modulo.Fiscal, Descricao = "Relatório Fiscal - Documentos Emitidos Analítico" },
            new NivelAcesso { Id = NivRelDfe_MovimentacaoPorModelo, Modulo = Modulo.Fiscal, Descricao = "Relatório Fiscal - Movimentação por Modelo" },
            new NivelAcesso { Id = NivRelDfe_MovimentacaoPorCfop, Modulo = Modulo.Fiscal, Descricao = "Relatório Fiscal - Movimentação por CFOP" },
            new NivelAcesso { Id = NivRelDfe_MovimentacaoPorNcm, Modulo = Modulo.Fiscal, Descricao = "Relatório Fiscal - Movimentação por NCM" },
            new NivelAcesso { Id = NivRelDfe_MovimentacaoPorMarca, Modulo = Modulo.Fiscal, Descricao = "Relatório Fiscal - Movimentação por Marca" },
            new NivelAcesso { Id = NivRelDfe_MovimentacaoPorEmpresa, Modulo = Modulo.Fiscal, Descricao = "Relatório Fiscal - Movimentação por Empresa" },
            new NivelAcesso { Id = NivRelDfe_EntradasXSaidas, Modulo = Modulo.Fiscal, Descricao = "Relatório Fiscal - Entradas x Saídas" },

            #endregion

            #endregion

            #region Financeiro

            #region Forma de Cobrança

            new NivelAcesso { Id = NivFormaCobrancaCadastrar, Modulo = Modulo.Financeiro, Descricao = "Forma de Cobrança - Cadastrar" },
            new NivelAcesso { Id = NivFormaCobrancaAlterar, Modulo = Modulo.Financeiro, Descricao = "Forma de Cobrança - Alterar" },
            new NivelAcesso { Id = NivFormaCobrancaVisualizar, Modulo = Modulo.Financeiro, Descricao = "Forma de Cobrança - Visualizar" },
            new NivelAcesso { Id = NivFormaCobrancaExcluir, Modulo = Modulo.Financeiro, Descricao = "Forma de Cobrança - Excluir" },

            #endregion

            #region Condição de Pagamento

            new NivelAcesso { Id = NivCondicaoPagamentoCadastrar, Modulo = Modulo.Financeiro, Descricao = "Condição de Pagamento - Cadastrar" },
            new NivelAcesso { Id = NivCondicaoPagamentoAlterar, Modulo = Modulo.Financeiro, Descricao = "Condição de Pagamento - Alterar" },
            new NivelAcesso { Id = NivCondicaoPagamentoVisualizar, Modulo = Modulo.Financeiro, Descricao = "Condição de Pagamento - Visualizar" },
            new NivelAcesso { Id = NivCondicaoPagamentoExcluir, Modulo = Modulo.Financeiro, Descricao = "Condição de Pagamento - Excluir" },

            #endregion

            #region Centro de Custo 

            new NivelAcesso { Id = NivCentroCustoCadastrar, Modulo = Modulo.Financeiro, Descricao = "Centro de Custo - Cadastrar" },
            new NivelAcesso { Id = NivCentroCustoAlterar, Modulo = Modulo.Financeiro, Descricao = "Centro de Custo  - Alterar" },
            new NivelAcesso { Id = NivCentroCustoVisualizar, Modulo = Modulo.Financeiro, Descricao = "Centro de Custo - Visualizar" },
            new NivelAcesso { Id = NivCentroCustoExcluir, Modulo = Modulo.Financeiro, Descricao = "Centro de Custo  - Excluir" },

            #endregion

            #region Plano de Contas

            new NivelAcesso { Id = NivPlanoContaCadastrar, Modulo = Modulo.Financeiro, Descricao = "Plano de Contas - Cadastrar" },
            new NivelAcesso { Id = NivPlanoContaAlterar, Modulo = Modulo.Financeiro, Descricao = "Plano de Contas  - Alterar" },
            new NivelAcesso { Id = NivPlanoContaVisualizar, Modulo = Modulo.Financeiro, Descricao = "Plano de Contas - Visualizar" },
            new NivelAcesso { Id = NivPlanoContaExcluir, Modulo = Modulo.Financeiro, Descricao = "Plano de Contas  - Excluir" },

            #endregion
            new NivelAcesso { Id = NivAdquirenteCadastrar, Modulo = Modulo.Financeiro, Descricao = "Adquirente Cadastro - Cadastrar" },
            new NivelAcesso { Id = NivAdquirenteAlterar, Modulo = Modulo.Financeiro, Descricao = "Adquirente Cadastro - Alterar" },
            new NivelAcesso { Id = NivAdquirenteVisualizar, Modulo = Modulo.Financeiro, Descricao = "Adquirente Cadastro - Visualizar" },
            new NivelAcesso { Id = NivAdquirenteExcluir, Modulo = Modulo.Financeiro, Descricao = "Adquirente Cadastro - Excluir" },

            new NivelAcesso { Id = NivContaExcluirRemessa, Modulo = Modulo.Financeiro, Descricao = "Contas - Boletos - Excluir Remessas" },
            new NivelAcesso { Id = NivContaAgruparRemessa, Modulo = Modulo.Financeiro, Descricao = "Contas - Boletos - Agrupar Remessa" },
            new NivelAcesso { Id = NivContaGerenciarBoletosEmitidosApi, Modulo = Modulo.Financeiro, Descricao = "Contas - Boletos - Gerenciar Boletos Emitidos via Api" },

            #region Contas a Receber

            new NivelAcesso { Id = NivContasReceberCadastrar, Modulo = Modulo.Financeiro, Descricao = "Contas a Receber - Cadastrar" },
            new NivelAcesso { Id = NivContasReceberAlterar, Modulo = Modulo.Financeiro, Descricao = "Contas a Receber - Alterar" },
            new NivelAcesso { Id = NivContasReceberCancelar, Modulo = Modulo.Financeiro, Descricao = "Contas a Receber - Cancelar" },
            new NivelAcesso { Id = NivContasReceberReceber, Modulo = Modulo.Financeiro, Descricao = "Contas a Receber - Receber" },
            new NivelAcesso { Id = NivContasReceberNegociar, Modulo = Modulo.Financeiro, Descricao = "Contas a Receber - Negociar" },
            new NivelAcesso { Id = NivContasReceberEmitirBoleto, Modulo = Modulo.Financeiro, Descricao = "Contas a Receber - Emitir Boleto" },
            new NivelAcesso { Id = NivContasReceberDescontar, Modulo = Modulo.Financeiro, Descricao = "Contas a Receber - Descontar Boletos" },
            new NivelAcesso { Id = NivContasReceberEstornarDescontar, Modulo = Modulo.Financeiro, Descricao = "Contas a Receber - Estornar desconto de boletos" },
            new NivelAcesso { Id = NivContasReceberDesemitirBoleto, Modulo = Modulo.Financeiro, Descricao = "Contas a Receber - Desemitir Boleto" },
            new NivelAcesso { Id = NivContasReceberOutrasEmpresas, Modulo = Modulo.Financeiro, Descricao = "Contas a Receber - Ver faturas de outras empresas" },

            new NivelAcesso { Id = NivFaturaBaixa_ContasReceber_Salvar, Modulo = Modulo.Financeiro, Descricao = "Contas a Receber - Baixa - Incluir" },
            new NivelAcesso { Id = NivFaturaBaixa_ContasReceber_Excluir, Modulo = Modulo.Financeiro, Descricao = "Contas a Receber - Baixa - Excluir/Estornar" },

            new NivelAcesso { Id = NivContasReceberImprimir, Modulo = Modulo.Financeiro, Descricao = "Contas a Receber - Imprimir" },

            #endregion

            #region  Contas a Pagar

            new NivelAcesso { Id = NivContasPagarCadastrar, Modulo = Modulo.Financeiro, Descricao = "Contas a Pagar - Cadastrar" },
            new NivelAcesso { Id = NivContasPagarAlterar, Modulo = Modulo.Financeiro, Descricao = "Contas a Pagar - Alterar" },
            new NivelAcesso { Id = NivContasPagarCancelar, Modulo = Modulo.Financeiro, Descricao = "Contas a Pagar - Cancelar" },
            new NivelAcesso { Id = NivContasPagarPagar, Modulo = Modulo.Financeiro, Descricao = "Contas a Pagar - Pagar" },
            new NivelAcesso { Id = NivContasPagarNegociar, Modulo = Modulo.Financeiro, Descricao = "Contas a Pagar - Negociar" },

            new NivelAcesso { Id = NivFaturaBaixa_ContasPagar_Salvar, Modulo = Modulo.Financeiro, Descricao = "Contas a Pagar - Baixa - Incluir" },
            new NivelAcesso { Id = NivFaturaBaixa_ContasPagar_Excluir, Modulo = Modulo.Financeiro, Descricao = "Contas a Pagar - Baixa - Excluir/Estornar" },

            new NivelAcesso { Id = NivContasPagarImprimir, Modulo = Modulo.Financeiro, Descricao = "Contas a Pagar - Imprimir" },
            new NivelAcesso { Id = NivContasPagarPermitirDescontoNegociacao, Modulo = Modulo.Financeiro, Descricao = "Contas a Pagar - Negociacao - Permitir desconto" },
            new NivelAcesso { Id = NivContasReceberPermitirDescontoNegociacao, Modulo = Modulo.Financeiro, Descricao = "Contas a Receber - Negociacao - Permitir desconto" },

            #endregion

            #region Crédito de Pessoa

            new NivelAcesso { Id = NivPessoaCreditoCadastrar, Modulo = Modulo.Financeiro, Descricao = "Crédito de Pessoa - Cadastrar" },
            new NivelAcesso { Id = NivPessoaCreditoAlterar, Modulo = Modulo.Financeiro, Descricao = "Crédito de Pessoa  - Alterar" },
            new NivelAcesso { Id = NivPessoaCreditoExcluir, Modulo = Modulo.Financeiro, Descricao = "Crédito de Pessoa  - Excluir" },

            #endregion

            #region Comissão de Pessoa
            new NivelAcesso { Id = NivPessoaComissaoCadastrar, Modulo = Modulo.Financeiro, Descricao = "Comissão de Pessoa - Cadastrar" },
            new NivelAcesso { Id = NivPessoaComissaoAlterar, Modulo = Modulo.Financeiro, Descricao = "Comissão de Pessoa - Alterar" },
            new NivelAcesso { Id = NivPessoaComissaoExcluir, Modulo = Modulo.Financeiro, Descricao = "Comissão de Pessoa - Excluir" },
            new NivelAcesso { Id = NivPessoaComissaoImprimir, Modulo = Modulo.Financeiro, Descricao = "Comissão de Pessoa - Imprimir" },

            new NivelAcesso { Id = NivPessoaComissaoListagem, Modulo = Modulo.Financeiro, Descricao = "Comissão de Pessoa - Listagem" },
            new NivelAcesso { Id = NivPessoaComissaoVerOutrosVendedores, Modulo = Modulo.Financeiro, Descricao = "Comissão de Pessoa - Ver outros vendedores" },
            #endregion

            #region Adquirente Movimentação

            new NivelAcesso { Id = NivAdquirenteMovimentacaoCadastrar, Modulo = Modulo.Financeiro, Descricao = "Adquirente Movimentação - Cadastrar" },
            new NivelAcesso { Id = NivAdquirenteMovimentacaoAlterar, Modulo = Modulo.Financeiro, Descricao = "Adquirente Movimentação - Alterar" },
            new NivelAcesso { Id = NivAdquirenteMovimentacaoVisualizar, Modulo = Modulo.Financeiro, Descricao = "Adquirente Movimentação - Visualizar" },
            new NivelAcesso { Id = NivAdquirenteMovimentacaoExcluir, Modulo = Modulo.Financeiro, Descricao = "Adquirente Movimentação - Excluir" },
            new NivelAcesso { Id = NivAdquirenteMovimentacaoCompensar, Modulo = Modulo.Financeiro, Descricao = "Adquirente Movimentação - Compensar" },

            #region Imprimir

            new NivelAcesso { Id = NivAdquirenteMovimentacaoImprimir, Modulo = Modulo.Financeiro, Descricao = "Adquirente Movimentação - Imprimir" },

            #endregion
            #endregion

            #region Caixa

            new NivelAcesso { Id = NivContaCadastrar, Modulo = Modulo.Financeiro, Descricao = "Conta/Caixa Cadastro - Cadastrar" },
            new NivelAcesso { Id = NivContaAlterar, Modulo = Modulo.Financeiro, Descricao = "Conta/Caixa Cadastro - Alterar" },
            new NivelAcesso { Id = NivContaVisualizar, Modulo = Modulo.Financeiro, Descricao = "Conta/Caixa Cadastro- Visualizar" },
            new NivelAcesso { Id = NivContaExcluir, Modulo = Modulo.Financeiro, Descricao = "Conta/Caixa Cadastro - Excluir" },
            new NivelAcesso { Id = NivContaVisualizarTodos, Modulo = Modulo.Financeiro, Descricao = "Conta/Caixa Cadastro - Visualizar movimentação de todas as contas/caixas" },

            new NivelAcesso { Id = NivChequeCadastrar, Modulo = Modulo.Financeiro, Descricao = "Cheques - Cadastrar" },
            new NivelAcesso { Id = NivChequeAlterar, Modulo = Modulo.Financeiro, Descricao = "Cheques - Alterar" },
            new NivelAcesso { Id = NivChequeVisualizar, Modulo = Modulo.Financeiro, Descricao = "Cheques - Visualizar" },
            new NivelAcesso { Id = NivChequeExcluir, Modulo = Modulo.Financeiro, Descricao = "Cheques - Excluir" },
            new NivelAcesso { Id = NivChequeBaixar, Modulo = Modulo.Financeiro, Descricao = "Cheques - Baixar" },
            new NivelAcesso { Id = NivChequeEstornarBaixa, Modulo = Modulo.Financeiro, Descricao = "Cheques - Estornar Baixa" },
            new NivelAcesso { Id = NivChequeEstornarDevolucao, Modulo = Modulo.Financeiro, Descricao = "Cheques - Estornar Devolução" },
            new NivelAcesso { Id = NivChequeDevolver, Modulo = Modulo.Financeiro, Descricao = "Cheques - Devolver" },
            new NivelAcesso { Id = NivChequeImprimir, Modulo = Modulo.Financeiro, Descricao = "Cheques - Imprimir" },
            new NivelAcesso { Id = NivChequeImprimirTransferencia, Modulo = Modulo.Financeiro, Descricao = "Cheques - Imprimir Transferencia" },
            new NivelAcesso { Id = NivChequeInutilizar, Modulo = Modulo.Financeiro, Descricao = "Cheques - Inutilizar" },

            new NivelAcesso { Id = NivContaFechamentoFechar, Modulo = Modulo.Financeiro, Descricao = "Conta/Caixa Fechamento - Incluir fechamento" },
            new NivelAcesso { Id = NivContaFechamentoExcluirFechamento, Modulo = Modulo.Financeiro, Descricao = "Conta/Caixa Fechamento - Excluir Fechamento" },

            #region Imprimir

            new NivelAcesso { Id = NivContaMovimentacaoImprimir, Modulo = Modulo.Financeiro, Descricao = "Conta/Caixa Movimentação - Imprimir" },

            #endregion

            #endregion

            #region Despesas

            new NivelAcesso { Id = NivDespesaCadastrar, Modulo = Modulo.Financeiro, Descricao = "Despesas - Cadastrar" },
            new NivelAcesso { Id = NivDespesaAlterar, Modulo = Modulo.Financeiro, Descricao = "Despesas - Alterar" },
            new NivelAcesso { Id = NivDespesaExcluir, Modulo = Modulo.Financeiro, Descricao = "Despesas - Excluir" },

            #endregion

            #region Grupo de despesas

            new NivelAcesso { Id = NivGrupoDespesaCadastrar, Modulo = Modulo.Financeiro, Descricao = "Grupo de Despesas - Cadastrar" },
            new NivelAcesso { Id = NivGrupoDespesaAlterar, Modulo = Modulo.Financeiro, Descricao = "Grupo de Despesas - Alterar" },
            new NivelAcesso { Id = NivGrupoDespesaExcluir, Modulo = Modulo.Financeiro, Descricao = "Grupo de Despesas - Excluir" },

            #endregion

            #region Relatorios

            new NivelAcesso { Id = NivRelFinan_FaturaListagemPagar, Modulo = Modulo.Financeiro, Descricao = "Relatórios/Financeiro - Contas a Pagar - Listagem" },
            new NivelAcesso { Id = NivRelFinan_FaturaListagemReceber, Modulo = Modulo.Financeiro, Descricao = "Relatórios/Financeiro - Contas a Receber - Listagem" },
            new NivelAcesso { Id = NivRelFinan_BaixaFaturaPagar, Modulo = Modulo.Financeiro, Descricao = "Relatórios/Financeiro - Contas a Pagar - Baixa" },
            new NivelAcesso { Id = NivRelFinan_BaixaFaturaReceber, Modulo = Modulo.Financeiro, Descricao = "Relatórios/Financeiro - Contas a Receber - Baixa" },

            #region Contas a receber

            new NivelAcesso { Id = NivRelFinan_FaturaReceberSaldoCliente, Modulo = Modulo.Financeiro, Descricao = "Relatórios/Financeiro - Contas a Receber - Saldo em aberto por cliente" },
            new NivelAcesso { Id = NivRelFinan_FaturaReceberSaldoFormaCobranca, Modulo = Modulo.Financeiro, Descricao = "Relatórios/Financeiro - Contas a Receber - Saldo em aberto por forma de cobrança" },
            new NivelAcesso { Id = NivRelFinan_FaturaReceberSaldoVendedor, Modulo = Modulo.Financeiro, Descricao = "Relatórios/Financeiro - Contas a Receber - Saldo em aberto por vendedor" },
            new NivelAcesso { Id = NivRelFinan_FaturaReceberSaldoPlanoContas, Modulo = Modulo.Financeiro, Descricao = "Relatórios/Financeiro - Contas a Receber - Saldo em aberto por plano de contas" },
            new NivelAcesso { Id = NivRelFinan_FaturaReceberAtrasoCliente, Modulo = Modulo.Financeiro, Descricao = "Relatórios/Financeiro - Contas a Receber - Saldo em atraso por cliente" },
            new NivelAcesso { Id = NivRelFinan_FaturaReceberSaldoCreditos, Modulo = Modulo.Financeiro, Descricao = "Relatórios/Financeiro - Contas a Receber - Saldo de créditos por cliente" },

            #endregion

            #region Contas a Pagar

            new NivelAcesso { Id = NivRelFinan_FaturaPagarSaldoFornecedor, Modulo = Modulo.Financeiro, Descricao = "Relatórios/Financeiro - Contas a Pagar - Saldo em aberto por fornecedor" },
            new NivelAcesso { Id = NivRelFinan_FaturaPagarSaldoFormaCobranca, Modulo = Modulo.Financeiro, Descricao = "Relatórios/Financeiro - Contas a Pagar - Saldo em aberto por forma de cobrança" },
            new NivelAcesso { Id = NivRelFinan_FaturaPagarSaldoPlanoContas, Modulo = Modulo.Financeiro, Descricao = "Relatórios/Financeiro - Contas a Pagar - Saldo em aberto por plano de contas" },
            new NivelAcesso { Id = NivRelFinan_FaturaPagarAtrasoFornecedor, Modulo = Modulo.Financeiro, Descricao = "Relatórios/Financeiro - Contas a Pagar - Saldo em atraso por fornecedor" },
            new NivelAcesso { Id = NivRelFinan_FaturaPagarSaldoCreditos, Modulo = Modulo.Financeiro, Descricao = "Relatórios/Financeiro - Contas a Pagar - Saldo de créditos por fornecedor" },

            #endregion

            #region Movimentação
            new NivelAcesso { Id = NivRelFinan_MovimentacaoCaixaConta, Modulo = Modulo.Financeiro, Descricao = "Relatórios/Financeiro - Movimentações - Movimentação de caixa/contas analítico" },
            new NivelAcesso { Id = NivRelFinan_MovimentacaoCaixaContaPlano, Modulo = Modulo.Financeiro, Descricao = "Relatórios/Financeiro - Movimentações – Movimentações de caixa/conta por plano de contas" },
            new NivelAcesso { Id = NivRelFinan_MovimentacaoSaldoCaixaConta, Modulo = Modulo.Financeiro, Descricao = "Relatórios/Financeiro - Movimentações - Saldo em caixas/Contas no dia" },
            new NivelAcesso { Id = NivRelFinan_MovimentacaoLivroCaixaConta, Modulo = Modulo.Financeiro, Descricao = "Relatórios/Financeiro - Movimentações - Livro Caixa/Conta" },

            #endregion

            #region Faturamento

            new NivelAcesso { Id = NivRelFinan_ComissaoSintetica, Modulo = Modulo.Financeiro, Descricao = "Relatórios/Financeiro - Comissões - Comissões Sintético" },
            new NivelAcesso { Id = NivRelFinan_ComissaoSinteticaSemParceiros, Modulo = Modulo.Financeiro, Descricao = "Relatórios/Financeiro - Comissões - Comissões Sintético Sem Parceiros" },

            new NivelAcesso { Id = NivRelFinan_FluxoCaixa, Modulo = Modulo.Financeiro, Descricao = "Relatórios/Financeiro - Fluxo de Caixa" },

            new NivelAcesso { Id = NivRelFinan_DRE, Modulo = Modulo.Financeiro, Descricao = "Relatórios/Financeiro - D.R.E - Demonstração do Resultado do Exercício" },

            new NivelAcesso { Id = NivRelFinan_FaturaListagemPagarCentroCusto, Modulo = Modulo.Financeiro, Descricao = "Relatórios/Financeiro - Contas a Pagar com Centro de Custo - Listagem" },
            new NivelAcesso { Id = NivRelFinan_FaturaListagemReceberCentroCusto, Modulo = Modulo.Financeiro, Descricao = "Relatórios/Financeiro - Contas a Receber com Centro de Custo - Listagem" },

            new NivelAcesso { Id = NivRelFinan_FluxoCaixaAnalitico, Modulo = Modulo.Financeiro, Descricao = "Relatórios/Financeiro - Fluxo de Caixa Analítico" },

            new NivelAcesso { Id = NivRelFinan_NaoComissionadosXdias, Modulo = Modulo.Financeiro, Descricao = "Relatórios/Financeiro - Comissões - Não tem Comissão a mais de ... dias" },

            #endregion

            new NivelAcesso { Id = NivRelFinan_MovimentacaoCaixaContaExcel, Modulo = Modulo.Financeiro, Descricao = "Relatórios/Financeiro - Movimentações - Movimentação de caixa/contas (Exportar Excel)" },

            #endregion

            #endregion

            #region Gerencial

            new NivelAcesso { Id = NivGerencialLogs, Modulo = Modulo.Gerencial, Descricao = "Gerencial - Consultar Logs" },
            new NivelAcesso { Id = NivDashboardVisualizar, Modulo = Modulo.Gerencial, Descricao = "Gerencial - Dashboard" },

            #endregion

            #region Comercial

            new NivelAcesso { Id = NivRelGerencial_ResultadoVendaProduto, Modulo = Modulo.Gerencial, Descricao = "Gerencial - Relatórios - Resultado de vendas no período (por produto)" },

            #endregion
        };
    }
}
