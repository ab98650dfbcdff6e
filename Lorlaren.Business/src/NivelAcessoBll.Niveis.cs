using System.Collections.Generic;
using Lorlaren.Core.Model;

namespace Lorlaren.Business
{
    /// <summary>
    /// Holds the fixed catalogue of access levels and keeps no state of its own. Its only member is
    /// Niveis, so the catalogue changes only when this file is edited. Being static, the class
    /// cannot be instantiated, and callers reach the list through the type name.
    /// </summary>
    public static partial class NivelAcessoBll
    {
        public static List<NivelAcesso> Niveis => new List<NivelAcesso>
        {
            #region Cidade

            new NivelAcesso { Id = 1, Modulo = Modulo.Administrativo, Descricao = "Cidade - Cadastrar" },
            new NivelAcesso { Id = 2, Modulo = Modulo.Administrativo, Descricao = "Cidade - Alterar" },
            new NivelAcesso { Id = 3, Modulo = Modulo.Administrativo, Descricao = "Cidade - Visualizar" },
            new NivelAcesso { Id = 4, Modulo = Modulo.Administrativo, Descricao = "Cidade - Excluir" },

            #endregion

            #region Pessoa

            new NivelAcesso { Id = 5, Modulo = Modulo.Administrativo, Descricao = "Pessoa - Cadastrar" },
            new NivelAcesso { Id = 6, Modulo = Modulo.Administrativo, Descricao = "Pessoa - Alterar" },
            new NivelAcesso { Id = 7, Modulo = Modulo.Administrativo, Descricao = "Pessoa - Visualizar" },
            new NivelAcesso { Id = 8, Modulo = Modulo.Administrativo, Descricao = "Pessoa - Excluir" },
            new NivelAcesso { Id = 58, Modulo = Modulo.Administrativo, Descricao = "Pessoa - Bloquear" },

            #endregion

            #region Grupo de Pessoa

            new NivelAcesso { Id = 9, Modulo = Modulo.Administrativo, Descricao = "Grupo de Pessoa - Cadastrar" },
            new NivelAcesso { Id = 10, Modulo = Modulo.Administrativo, Descricao = "Grupo de Pessoa - Alterar" },
            new NivelAcesso { Id = 11, Modulo = Modulo.Administrativo, Descricao = "Grupo de Pessoa - Visualizar" },
            new NivelAcesso { Id = 12, Modulo = Modulo.Administrativo, Descricao = "Grupo de Pessoa - Excluir" },

            #endregion

            #region Marca

            new NivelAcesso { Id = 13, Modulo = Modulo.Administrativo, Descricao = "Marca - Cadastrar" },
            new NivelAcesso { Id = 14, Modulo = Modulo.Administrativo, Descricao = "Marca - Alterar" },
            new NivelAcesso { Id = 15, Modulo = Modulo.Administrativo, Descricao = "Marca - Visualizar" },
            new NivelAcesso { Id = 16, Modulo = Modulo.Administrativo, Descricao = "Marca - Excluir" },

            #endregion

            #region Departamento

            new NivelAcesso { Id = 17, Modulo = Modulo.Administrativo, Descricao = "Departamento - Cadastrar" },
            new NivelAcesso { Id = 18, Modulo = Modulo.Administrativo, Descricao = "Departamento - Alterar" },
            new NivelAcesso { Id = 19, Modulo = Modulo.Administrativo, Descricao = "Departamento - Visualizar" },
            new NivelAcesso { Id = 20, Modulo = Modulo.Administrativo, Descricao = "Departamento - Excluir" },

            #endregion

            #region  Grupo de Produto

            new NivelAcesso { Id = 21, Modulo = Modulo.Administrativo, Descricao = "Grupo de Produto - Cadastrar" },
            new NivelAcesso { Id = 22, Modulo = Modulo.Administrativo, Descricao = "Grupo de Produto - Alterar" },
            new NivelAcesso { Id = 23, Modulo = Modulo.Administrativo, Descricao = "Grupo de Produto - Visualizar" },
            new NivelAcesso { Id = 24, Modulo = Modulo.Administrativo, Descricao = "Grupo de Produto - Excluir" },

            #endregion

            #region Similaridade

            new NivelAcesso { Id = 53, Modulo = Modulo.Administrativo, Descricao = "Similaridade - Cadastrar" },
            new NivelAcesso { Id = 54, Modulo = Modulo.Administrativo, Descricao = "Similaridade - Alterar" },
            new NivelAcesso { Id = 55, Modulo = Modulo.Administrativo, Descricao = "Similaridade - Visualizar" },
            new NivelAcesso { Id = 56, Modulo = Modulo.Administrativo, Descricao = "Similaridade - Excluir" },

            #endregion

            #region  Unidade de Medida

            new NivelAcesso { Id = 25, Modulo = Modulo.Administrativo, Descricao = "Unidade de Medida - Cadastrar" },
            new NivelAcesso { Id = 26, Modulo = Modulo.Administrativo, Descricao = "Unidade de Medida - Alterar" },
            new NivelAcesso { Id = 27, Modulo = Modulo.Administrativo, Descricao = "Unidade de Medida - Visualizar" },
            new NivelAcesso { Id = 28, Modulo = Modulo.Administrativo, Descricao = "Unidade de Medida - Excluir" },

            #endregion

            #region Produto

            new NivelAcesso { Id = 29, Modulo = Modulo.Administrativo, Descricao = "Produto - Cadastrar" },
            new NivelAcesso { Id = 30, Modulo = Modulo.Administrativo, Descricao = "Produto - Alterar" },
            new NivelAcesso { Id = 31, Modulo = Modulo.Administrativo, Descricao = "Produto - Visualizar" },
            new NivelAcesso { Id = 32, Modulo = Modulo.Administrativo, Descricao = "Produto - Excluir" },
            new NivelAcesso { Id = 45, Modulo = Modulo.Administrativo, Descricao = "Produto - Listagem" },
            new NivelAcesso { Id = 50, Modulo = Modulo.Administrativo, Descricao = "Produto - Imprimir etiquetas" },
            new NivelAcesso { Id = 46, Modulo = Modulo.Administrativo, Descricao = "Produto - Cadastrar Maquina de Tintas" },
            new NivelAcesso { Id = 49, Modulo = Modulo.Administrativo, Descricao = "Produto - Alterar produtos em massa" },
            new NivelAcesso { Id = 51, Modulo = Modulo.Administrativo, Descricao = "Produto - Visualizar histórico de custo médio" },
            new NivelAcesso { Id = 52, Modulo = Modulo.Administrativo, Descricao = "Produto - Visualizar histórico de compras" },
            new NivelAcesso { Id = 57, Modulo = Modulo.Administrativo, Descricao = "Produto - Visualizar histórico de vendas" },
            new NivelAcesso { Id = 67, Modulo = Modulo.Administrativo, Descricao = "Produto - Visualizar histórico de devolução" },

            #endregion

            #region Pessoa Autorizado

            new NivelAcesso { Id = 33, Modulo = Modulo.Administrativo, Descricao = "Pessoa Autorizado - Cadastrar" },
            new NivelAcesso { Id = 34, Modulo = Modulo.Administrativo, Descricao = "Pessoa Autorizado - Alterar" },
            new NivelAcesso { Id = 35, Modulo = Modulo.Administrativo, Descricao = "Pessoa Autorizado - Visualizar" },
            new NivelAcesso { Id = 36, Modulo = Modulo.Administrativo, Descricao = "Pessoa Autorizado - Excluir" },

            #endregion

            #region Sherwin Williams

            new NivelAcesso { Id = 37, Modulo = Modulo.Administrativo, Descricao = "Sherwin Williams - Importar TXT" },

            #endregion

            #region Promoção

            new NivelAcesso { Id = 42, Modulo = Modulo.Administrativo, Descricao = "Promoção - Cadastrar" },
            new NivelAcesso { Id = 43, Modulo = Modulo.Administrativo, Descricao = "Promoção - Alterar" },
            new NivelAcesso { Id = 47, Modulo = Modulo.Administrativo, Descricao = "Promoção - Visualizar" },
            new NivelAcesso { Id = 44, Modulo = Modulo.Administrativo, Descricao = "Promoção - Excluir" },
            new NivelAcesso { Id = 48, Modulo = Modulo.Administrativo, Descricao = "Promoção - Imprimir" },

            #endregion

            #region Veículo

            new NivelAcesso { Id = 59, Modulo = Modulo.Administrativo, Descricao = "Veículo - Cadastrar" },
            new NivelAcesso { Id = 60, Modulo = Modulo.Administrativo, Descricao = "Veículo - Alterar" },
            new NivelAcesso { Id = 61, Modulo = Modulo.Administrativo, Descricao = "Veículo - Visualizar" },
            new NivelAcesso { Id = 62, Modulo = Modulo.Administrativo, Descricao = "Veículo - Excluir" },

            #endregion

            #region PessoaContato

            new NivelAcesso { Id = 63, Modulo = Modulo.Administrativo, Descricao = "Pessoa Contato - Cadastrar" },
            new NivelAcesso { Id = 64, Modulo = Modulo.Administrativo, Descricao = "Pessoa Contato - Alterar" },
            new NivelAcesso { Id = 65, Modulo = Modulo.Administrativo, Descricao = "Pessoa Contato - Excluir" },

            new NivelAcesso { Id = 66, Modulo = Modulo.Administrativo, Descricao = "Controle de Parceiros - Habilitar" },
            #endregion

            #region Indicação

            new NivelAcesso { Id = 68, Modulo = Modulo.Administrativo, Descricao = "Indicação - Cadastrar" },
            new NivelAcesso { Id = 69, Modulo = Modulo.Administrativo, Descricao = "Indicação - Alterar" },
            new NivelAcesso { Id = 70, Modulo = Modulo.Administrativo, Descricao = "Indicação - Visualizar" },
            new NivelAcesso { Id = 71, Modulo = Modulo.Administrativo, Descricao = "Indicação - Excluir" },

            #endregion

            #region  Comercial - Amostras

            #region  Controle de Amostras

            new NivelAcesso { Id = 2002, Modulo = Modulo.Estoque, Descricao = "Amostra - Controle de Amostras - Visualizar" },
            new NivelAcesso { Id = 2000, Modulo = Modulo.Estoque, Descricao = "Amostra - Controle de Amostras - Visualizar outras empresas" },
            new NivelAcesso { Id = 2001, Modulo = Modulo.Estoque, Descricao = "Amostra - Controle de Amostras - Editar" },

            #endregion

            #region Ocorrência de Amostra

            new NivelAcesso { Id = 2010, Modulo = Modulo.Estoque, Descricao = "Amostra - Ocorrência de Amostra - Visualizar" },
            new NivelAcesso { Id = 2011, Modulo = Modulo.Estoque, Descricao = "Amostra - Ocorrência de Amostra - Cadastrar" },
            new NivelAcesso { Id = 2012, Modulo = Modulo.Estoque, Descricao = "Amostra - Ocorrência de Amostra - Alterar" },
            new NivelAcesso { Id = 2013, Modulo = Modulo.Estoque, Descricao = "Amostra - Ocorrência de Amostra - Resolver / Cancelar / Reabrir" },
            new NivelAcesso { Id = 2014, Modulo = Modulo.Estoque, Descricao = "Amostra - Ocorrência de Amostra - Excluir" },

            #endregion

            #region Entrada de Amostra

            new NivelAcesso { Id = 2020, Modulo = Modulo.Estoque, Descricao = "Amostra - Entrada de Amostra - Visualizar" },
            new NivelAcesso { Id = 2021, Modulo = Modulo.Estoque, Descricao = "Amostra - Entrada de Amostra - Cadastrar" },
            new NivelAcesso { Id = 2022, Modulo = Modulo.Estoque, Descricao = "Amostra - Entrada de Amostra - Alterar" },
            new NivelAcesso { Id = 2023, Modulo = Modulo.Estoque, Descricao = "Amostra - Entrada de Amostra - Cancelar / Reativar" },
            new NivelAcesso { Id = 2024, Modulo = Modulo.Estoque, Descricao = "Amostra - Entrada de Amostra - Excluir" },

            #endregion

            #region  Transferência de Amostras

            new NivelAcesso { Id = 2026, Modulo = Modulo.Estoque, Descricao = "Amostra - Transferência de Amostras - Visualizar" },
            new NivelAcesso { Id = 2025, Modulo = Modulo.Estoque, Descricao = "Amostra - Transferência de Amostras - Transferir entre lojas" },

            #endregion

            #endregion

            #region Notificações

            new NivelAcesso { Id = 1002, Modulo = Modulo.Administrativo, Descricao = "Notificações - Item alterado fora da venda" },
            new NivelAcesso { Id = 1001, Modulo = Modulo.Administrativo, Descricao = "Notificações - Alterado juros ou desconto da fatura" },
            new NivelAcesso { Id = 1003, Modulo = Modulo.Administrativo, Descricao = "Notificações - Acerto de estoque" },
            new NivelAcesso { Id = 1004, Modulo = Modulo.Administrativo, Descricao = "Notificações - Diferença na entrada de DFe" },
            new NivelAcesso { Id = 1005, Modulo = Modulo.Administrativo, Descricao = "Notificações - Imprimir" },
            new NivelAcesso { Id = 1006, Modulo = Modulo.Administrativo, Descricao = "Notificações - Encomendas com devolução/cancelamento" },
            new NivelAcesso { Id = 1007, Modulo = Modulo.Administrativo, Descricao = "Notificações - Desatender pedido de venda" },
            new NivelAcesso { Id = 1008, Modulo = Modulo.Administrativo, Descricao = "Notificações - Alterar entrada de nota fiscal" },

            new NivelAcesso { Id = 1009, Modulo = Modulo.Administrativo, Descricao = "Notificações - Atender ocorrência" },

            new NivelAcesso { Id = 1010, Modulo = Modulo.Administrativo, Descricao = "Notificações - Desconto acima do limite" },
            new NivelAcesso { Id = 1011, Modulo = Modulo.Administrativo, Descricao = "Notificações - Vender com limite do cliente excedido" },
            new NivelAcesso { Id = 1012, Modulo = Modulo.Administrativo, Descricao = "Notificações - Cep inválido no cadastro de pessoa" },
            #endregion

            #region Relatórios Administrativo

            new NivelAcesso { Id = 9000, Modulo = Modulo.Administrativo, IsRelatorio = true, Descricao = "Relatórios/Administrativo - Pessoas - Listagem Simples" },
            new NivelAcesso { Id = 9003, Modulo = Modulo.Administrativo, IsRelatorio = true, Descricao = "Relatórios/Administrativo - Pessoas - Listagem de E-mails inválidos" },
            new NivelAcesso { Id = 9001, Modulo = Modulo.Administrativo, IsRelatorio = true, Descricao = "Relatórios/Administrativo - Pessoas - Ficha Cadastral" },
            new NivelAcesso { Id = 9002, Modulo = Modulo.Administrativo, IsRelatorio = true, Descricao = "Relatórios/Administrativo - Produtos - Listagem Simples" },
            #endregion

            #region Comercial - Estoque

            #region Deposito

            new NivelAcesso { Id = 10000, Modulo = Modulo.Estoque, Descricao = "Deposito - Cadastrar" },
            new NivelAcesso { Id = 10001, Modulo = Modulo.Estoque, Descricao = "Deposito - Alterar" },
            new NivelAcesso { Id = 10003, Modulo = Modulo.Estoque, Descricao = "Deposito - Visualizar" },
            new NivelAcesso { Id = 10004, Modulo = Modulo.Estoque, Descricao = "Deposito - Excluir" },
            new NivelAcesso { Id = 10005, Modulo = Modulo.Estoque, Descricao = "Deposito - Outras empresas" },

            #endregion

            #region Acerto de Estoque

            new NivelAcesso { Id = 10006, Modulo = Modulo.Estoque, Descricao = "Acerto de Estoque - Cadastrar" },

            #endregion

            #region Inventário

            new NivelAcesso { Id = 10007, Modulo = Modulo.Estoque, Descricao = "Estoque - Inventário" },
            new NivelAcesso { Id = 10008, Modulo = Modulo.Estoque, Descricao = "Estoque - Imprimir Inventário" },
            new NivelAcesso { Id = 10009, Modulo = Modulo.Estoque, Descricao = "Estoque - Inventário - Exportar para excel" },
            new NivelAcesso { Id = 10024, Modulo = Modulo.Estoque, Descricao = "Estoque - Inventário - Exportar para sped" },

            #endregion

            #region Contagem

            new NivelAcesso { Id = 10010, Modulo = Modulo.Estoque, Descricao = "Estoque - Contagem - Cadastrar" },
            new NivelAcesso { Id = 10011, Modulo = Modulo.Estoque, Descricao = "Estoque - Contagem - Processar" },
            new NivelAcesso { Id = 10012, Modulo = Modulo.Estoque, Descricao = "Estoque - Contagem - Cancelar" },

            #endregion

            #region Transferência

            new NivelAcesso { Id = 10013, Modulo = Modulo.Estoque, Descricao = "Estoque - Transferência - Cadastrar" },
            new NivelAcesso { Id = 10014, Modulo = Modulo.Estoque, Descricao = "Estoque - Transferência - Alterar" },
            new NivelAcesso { Id = 10015, Modulo = Modulo.Estoque, Descricao = "Estoque - Transferência - Confirmar" },
            new NivelAcesso { Id = 10016, Modulo = Modulo.Estoque, Descricao = "Estoque - Transferência - Cancelar" },
            new NivelAcesso { Id = 10017, Modulo = Modulo.Estoque, Descricao = "Estoque - Transferência - Imprimir" },

            #endregion

            #region SAC

            new NivelAcesso { Id = 10018, Modulo = Modulo.Estoque, Descricao = "Estoque - SAC - Cadastrar" },
            new NivelAcesso { Id = 10019, Modulo = Modulo.Estoque, Descricao = "Estoque - SAC - Alterar" },
            new NivelAcesso { Id = 10020, Modulo = Modulo.Estoque, Descricao = "Estoque - SAC - Excluir" },
            new NivelAcesso { Id = 10021, Modulo = Modulo.Estoque, Descricao = "Estoque - SAC - Cancelar" },
            new NivelAcesso { Id = 10022, Modulo = Modulo.Estoque, Descricao = "Estoque - SAC - Atender" },
            new NivelAcesso { Id = 10023, Modulo = Modulo.Estoque, Descricao = "Estoque - SAC - Concluir" },

            #endregion

            #region Outras Operações

            new NivelAcesso { Id = 10025, Modulo = Modulo.Estoque, Descricao = "Estoque - Outras Operações - Visualizar Itens abaixo do Estoque Mínimo" },
            new NivelAcesso { Id = 10026, Modulo = Modulo.Estoque, Descricao = "Estoque - Outras Operações - Visualizar Sugestão de Compra" },

            #endregion

            #region Relatorios

            new NivelAcesso { Id = 19000, Modulo = Modulo.Estoque, Descricao = "Relatórios de Estoque - Estouro do estoque mínimo" },

            #endregion
            #endregion

            #region Administrativo

            #region Empresa

            new NivelAcesso { Id = 20000, Modulo = Modulo.Configuracao, Descricao = "Empresa - Cadastrar" },
            new NivelAcesso { Id = 20001, Modulo = Modulo.Configuracao, Descricao = "Empresa - Alterar" },
            new NivelAcesso { Id = 20002, Modulo = Modulo.Configuracao, Descricao = "Empresa - Visualizar" },
            new NivelAcesso { Id = 20003, Modulo = Modulo.Configuracao, Descricao = "Empresa - Excluir" },

            #endregion

            #region Usuário

            new NivelAcesso { Id = 20004, Modulo = Modulo.Configuracao, Descricao = "Usuário - Cadastrar" },
            new NivelAcesso { Id = 20005, Modulo = Modulo.Configuracao, Descricao = "Usuário - Alterar" },
            new NivelAcesso { Id = 20006, Modulo = Modulo.Configuracao, Descricao = "Usuário - Visualizar" },
            new NivelAcesso { Id = 20007, Modulo = Modulo.Configuracao, Descricao = "Usuário - Excluir" },

            #endregion

            new NivelAcesso { Id = 20008, Modulo = Modulo.Configuracao, Descricao = "Log - Imprimir" },
            new NivelAcesso { Id = 20009, Modulo = Modulo.Configuracao, Descricao = "Backup do banco de dados" },
            new NivelAcesso { Id = 20010, Modulo = Modulo.Configuracao, Descricao = "Configurações do Sistema" },
            new NivelAcesso { Id = 20011, Modulo = Modulo.Configuracao, Descricao = "Configurações Locais" },

            #endregion

            #region Comercial

            #region Venda

            new NivelAcesso { Id = 30001, Modulo = Modulo.ComercialVenda, Descricao = "Comercial (Venda) - Vender" },
            new NivelAcesso { Id = 30002, Modulo = Modulo.ComercialVenda, Descricao = "Comercial (Venda) - Alterar" },
            new NivelAcesso { Id = 30020, Modulo = Modulo.ComercialVenda, Descricao = "Comercial (Venda) - Alterar observação da entrega" },
            new NivelAcesso { Id = 30003, Modulo = Modulo.ComercialVenda, Descricao = "Comercial (Venda) - Cancelar" },
            new NivelAcesso { Id = 30004, Modulo = Modulo.ComercialVenda, Descricao = "Comercial (Venda) - Imprimir" },
            new NivelAcesso { Id = 30011, Modulo = Modulo.ComercialVenda, Descricao = "Comercial (Venda) - Desconto acima do limite" },
            new NivelAcesso { Id = 30009, Modulo = Modulo.ComercialVenda, Descricao = "Comercial (Venda) - Vender com limite do cliente excedido" },
            new NivelAcesso { Id = 30010, Modulo = Modulo.ComercialVenda, Descricao = "Comercial (Venda) - Vender para cliente em atraso" },
            new NivelAcesso { Id = 30007, Modulo = Modulo.ComercialVenda, Descricao = "Comercial (Venda) - Faturar Venda" },
            new NivelAcesso { Id = 30008, Modulo = Modulo.ComercialVenda, Descricao = "Comercial (Venda) - Retirada de Produtos" },
            new NivelAcesso { Id = 30022, Modulo = Modulo.ComercialVenda, Descricao = "Comercial (Venda) - Ver outras empresas" },
            new NivelAcesso { Id = 30023, Modulo = Modulo.ComercialVenda, Descricao = "Comercial (Venda) - Ver resultados da venda" },
            #endregion

            #region Devolução

            new NivelAcesso { Id = 30012, Modulo = Modulo.ComercialVenda, Descricao = "Devolução - Cadastrar Nova" },
            new NivelAcesso { Id = 30013, Modulo = Modulo.ComercialVenda, Descricao = "Devolução - Alterar" },
            new NivelAcesso { Id = 30014, Modulo = Modulo.ComercialVenda, Descricao = "Devoluçao - Excluir" },
            new NivelAcesso { Id = 30015, Modulo = Modulo.ComercialVenda, Descricao = "Devolução - Cancelar" },
            new NivelAcesso { Id = 30016, Modulo = Modulo.ComercialVenda, Descricao = "Devolução - Finalizar" },
            new NivelAcesso { Id = 30018, Modulo = Modulo.ComercialVenda, Descricao = "Devolução - Imprimir" },

            #endregion

            #region Item

            new NivelAcesso { Id = 30017, Modulo = Modulo.ComercialVenda, Descricao = "Comercial (Venda - Item) - Alterar item (Fora da venda)" },
            new NivelAcesso { Id = 30019, Modulo = Modulo.ComercialVenda, Descricao = "Comercial (Venda - Item) - Imprimir" },
            new NivelAcesso { Id = 30005, Modulo = Modulo.ComercialVenda, Descricao = "Comercial (Venda - Item) - Listagem" },
            new NivelAcesso { Id = 30021, Modulo = Modulo.ComercialVenda, Descricao = "Comercial (Venda - Item) - Desfazer reserva de estoque" },

            #endregion 

            #region Bonificação

            new NivelAcesso { Id = 30024, Modulo = Modulo.ComercialVenda, Descricao = "Bonificação - Lançar" },
            new NivelAcesso { Id = 30025, Modulo = Modulo.ComercialVenda, Descricao = "Bonificação - Alterar" },
            new NivelAcesso { Id = 30026, Modulo = Modulo.ComercialVenda, Descricao = "Bonificação - Confirmar" },
            new NivelAcesso { Id = 30027, Modulo = Modulo.ComercialVenda, Descricao = "Bonificação - Cancelar" },
            new NivelAcesso { Id = 30028, Modulo = Modulo.ComercialVenda, Descricao = "Bonificação - Imprimir" },
            #endregion

            new NivelAcesso { Id = 30029, Modulo = Modulo.ComercialVenda, Descricao = "Comercial (Venda) - Ver venda de outros vendedores" },
            new NivelAcesso { Id = 30030, Modulo = Modulo.ComercialVenda, Descricao = "Comercial (Venda) - Fazer análise" },
            new NivelAcesso { Id = 30031, Modulo = Modulo.ComercialVenda, Descricao = "Comercial (Venda) - Alterar endereço da venda faturada" },

            #region Romaneio de Entrega

            new NivelAcesso { Id = 31000, Modulo = Modulo.ComercialVenda, Descricao = "Romaneio de Entrega - Cadastrar" },
            new NivelAcesso { Id = 31001, Modulo = Modulo.ComercialVenda, Descricao = "Romaneio de Entrega - Alterar" },
            new NivelAcesso { Id = 31003, Modulo = Modulo.ComercialVenda, Descricao = "Romaneio de Entrega - Visualizar" },
            new NivelAcesso { Id = 31004, Modulo = Modulo.ComercialVenda, Descricao = "Romaneio de Entrega - Excluir" },
            new NivelAcesso { Id = 31005, Modulo = Modulo.ComercialVenda, Descricao = "Romaneio de Entrega - Fechar Carga" },
            new NivelAcesso { Id = 31006, Modulo = Modulo.ComercialVenda, Descricao = "Romaneio de Entrega - Faturar" },
            new NivelAcesso { Id = 31007, Modulo = Modulo.ComercialVenda, Descricao = "Romaneio de Entrega - Finalizar" },
            new NivelAcesso { Id = 31008, Modulo = Modulo.ComercialVenda, Descricao = "Romaneio de Entrega - Estornar" },
            new NivelAcesso { Id = 31009, Modulo = Modulo.ComercialVenda, Descricao = "Romaneio de Entrega - Imprimir" },
            #endregion

            #region Ocorrencia

            new NivelAcesso { Id = 32000, Modulo = Modulo.ComercialVenda, Descricao = "Ocorrência - Cadastrar" },
            new NivelAcesso { Id = 32001, Modulo = Modulo.ComercialVenda, Descricao = "Ocorrência - Alterar" },
            new NivelAcesso { Id = 32003, Modulo = Modulo.ComercialVenda, Descricao = "Ocorrência - Excluir" },
            new NivelAcesso { Id = 32004, Modulo = Modulo.ComercialVenda, Descricao = "Ocorrência - Atender" },
            new NivelAcesso { Id = 32008, Modulo = Modulo.ComercialVenda, Descricao = "Ocorrência - Desatender" },
            new NivelAcesso { Id = 32005, Modulo = Modulo.ComercialVenda, Descricao = "Ocorrência - Entregar" },
            new NivelAcesso { Id = 32006, Modulo = Modulo.ComercialVenda, Descricao = "Ocorrência - Desvincular" },
            new NivelAcesso { Id = 32007, Modulo = Modulo.ComercialVenda, Descricao = "Ocorrência - Imprimir" },
            #endregion

            #region CRM

            new NivelAcesso { Id = 33000, Modulo = Modulo.ComercialVenda, Descricao = "CRM - Tipo de Ação - Cadastrar" },
            new NivelAcesso { Id = 33001, Modulo = Modulo.ComercialVenda, Descricao = "CRM - Tipo de Ação - Alterar" },
            new NivelAcesso { Id = 33002, Modulo = Modulo.ComercialVenda, Descricao = "CRM - Tipo de Ação - Excluir" },

            new NivelAcesso { Id = 33003, Modulo = Modulo.ComercialVenda, Descricao = "CRM - Cadastrar" },
            new NivelAcesso { Id = 33004, Modulo = Modulo.ComercialVenda, Descricao = "CRM - Alterar" },
            new NivelAcesso { Id = 33005, Modulo = Modulo.ComercialVenda, Descricao = "CRM - Excluir" },
            new NivelAcesso { Id = 33006, Modulo = Modulo.ComercialVenda, Descricao = "CRM - Atender" },
            new NivelAcesso { Id = 33007, Modulo = Modulo.ComercialVenda, Descricao = "CRM - Concluir" },
            new NivelAcesso { Id = 33008, Modulo = Modulo.ComercialVenda, Descricao = "CRM - Cancelar" },
            new NivelAcesso { Id = 33009, Modulo = Modulo.ComercialVenda, Descricao = "CRM - Estornar atendimento" },
            new NivelAcesso { Id = 33010, Modulo = Modulo.ComercialVenda, Descricao = "CRM - Ver outras empresas" },
            new NivelAcesso { Id = 33011, Modulo = Modulo.ComercialVenda, Descricao = "CRM - Imprimir" },

            #endregion

            #region Obra

            new NivelAcesso { Id = 34000, Modulo = Modulo.ComercialVenda, Descricao = "Obra - Cadastrar" },
            new NivelAcesso { Id = 34001, Modulo = Modulo.ComercialVenda, Descricao = "Obra - Alterar" },
            new NivelAcesso { Id = 34002, Modulo = Modulo.ComercialVenda, Descricao = "Obra - Excluir" },
            new NivelAcesso { Id = 34100, Modulo = Modulo.ComercialVenda, Descricao = "Obra - Notificações - Endereço inválido na obra" },

            #endregion

            #region Relatórios

            new NivelAcesso { Id = 39000, Modulo = Modulo.ComercialVenda, IsRelatorio = true, Descricao = "Relatórios/Comercial - Vendas - Listagem Sintética" },
            new NivelAcesso { Id = 39001, Modulo = Modulo.ComercialVenda, IsRelatorio = true, Descricao = "Relatórios/Comercial - Vendas - Listagem Analítica" },
            new NivelAcesso { Id = 39002, Modulo = Modulo.ComercialVenda, IsRelatorio = true, Descricao = "Relatórios/Comercial - Vendas - Saldo por Vendedor" },
            new NivelAcesso { Id = 39003, Modulo = Modulo.ComercialVenda, IsRelatorio = true, Descricao = "Relatórios/Comercial - Vendas - Saldo por Marca" },
            new NivelAcesso { Id = 39004, Modulo = Modulo.ComercialVenda, IsRelatorio = true, Descricao = "Relatórios/Comercial - Vendas - Saldo por Produto" },
            new NivelAcesso { Id = 39005, Modulo = Modulo.ComercialVenda, IsRelatorio = true, Descricao = "Relatórios/Comercial - Vendas - Saldo por Grupo de Produto" },
            new NivelAcesso { Id = 39021, Modulo = Modulo.ComercialVenda, IsRelatorio = true, Descricao = "Relatórios/Comercial - Vendas - Saldo por Subgrupo de Produto" },
            new NivelAcesso { Id = 39015, Modulo = Modulo.ComercialVenda, IsRelatorio = true, Descricao = "Relatórios/Comercial - Vendas - Saldo por parceiros" },
            new NivelAcesso { Id = 39017, Modulo = Modulo.ComercialVenda, IsRelatorio = true, Descricao = "Relatórios/Comercial - Vendas - Saldo por empresas" },
            new NivelAcesso { Id = 39022, Modulo = Modulo.ComercialVenda, IsRelatorio = true, Descricao = "Relatórios/Comercial - Vendas - Saldo por Departamento" },
            new NivelAcesso { Id = 39027, Modulo = Modulo.ComercialVenda, IsRelatorio = true, Descricao = "Relatórios/Comercial - Vendas - Saldo por Forma de Cobrança" },
            new NivelAcesso { Id = 39028, Modulo = Modulo.ComercialVenda, IsRelatorio = true, Descricao = "Relatórios/Comercial - Vendas - Saldo por Grupo e Subgrupo de Produto" },
            new NivelAcesso { Id = 39035, Modulo = Modulo.ComercialVenda, IsRelatorio = true, Descricao = "Relatórios/Comercial - Vendas - Saldo por Indicação" },
            new NivelAcesso { Id = 39006, Modulo = Modulo.ComercialVenda, IsRelatorio = true, Descricao = "Relatórios/Comercial - Vendas - Produtos não vendidos a ... dias" },
            new NivelAcesso { Id = 39030, Modulo = Modulo.ComercialVenda, IsRelatorio = true, Descricao = "Relatórios/Comercial - Vendas - Parceiros não venderam a ... dias" },
            new NivelAcesso { Id = 39031, Modulo = Modulo.ComercialVenda, IsRelatorio = true, Descricao = "Relatórios/Comercial - Vendas - Parceiros não compraram a ... dias" },

            new NivelAcesso { Id = 39007, Modulo = Modulo.ComercialVenda, IsRelatorio = true, Descricao = "Relatórios/Comercial - Devoluções - Listagem Sintética" },
            new NivelAcesso { Id = 39008, Modulo = Modulo.ComercialVenda, IsRelatorio = true, Descricao = "Relatórios/Comercial - Devoluções - Listagem Analítica" },
            new NivelAcesso { Id = 39009, Modulo = Modulo.ComercialVenda, IsRelatorio = true, Descricao = "Relatórios/Comercial - Devoluções - Saldo por Vendedor" },
            new NivelAcesso { Id = 39010, Modulo = Modulo.ComercialVenda, IsRelatorio = true, Descricao = "Relatórios/Comercial - Devoluções - Saldo por Marca" },
            new NivelAcesso { Id = 39011, Modulo = Modulo.ComercialVenda, IsRelatorio = true, Descricao = "Relatórios/Comercial - Devoluções - Saldo por Produto" },
            new NivelAcesso { Id = 39012, Modulo = Modulo.ComercialVenda, IsRelatorio = true, Descricao = "Relatórios/Comercial - Devoluções - Saldo por Grupo de Produto" },
            new NivelAcesso { Id = 39016, Modulo = Modulo.ComercialVenda, IsRelatorio = true, Descricao = "Relatórios/Comercial - Devoluções - Saldo por parceiros" },
            new NivelAcesso { Id = 39018, Modulo = Modulo.ComercialVenda, IsRelatorio = true, Descricao = "Relatórios/Comercial - Devoluções - Saldo por empresas" },
            new NivelAcesso { Id = 39023, Modulo = Modulo.ComercialVenda, IsRelatorio = true, Descricao = "Relatórios/Comercial - Devoluções - Saldo por Subgrupo de Produto" },
            new NivelAcesso { Id = 39024, Modulo = Modulo.ComercialVenda, IsRelatorio = true, Descricao = "Relatórios/Comercial - Devoluções - Saldo por Departamento" },
            new NivelAcesso { Id = 39029, Modulo = Modulo.ComercialVenda, IsRelatorio = true, Descricao = "Relatórios/Comercial - Devoluções - Saldo por Grupo e Subgrupo de Produto" },

            new NivelAcesso { Id = 39013, Modulo = Modulo.ComercialVenda, IsRelatorio = true, Descricao = "Relatórios/Comercial - Entregas - Entregas Pendentes" },
            new NivelAcesso { Id = 39014, Modulo = Modulo.ComercialVenda, IsRelatorio = true, Descricao = "Relatórios/Comercial - Entregas - Entregas Realizadas" },
            new NivelAcesso { Id = 39032, Modulo = Modulo.ComercialVenda, IsRelatorio = true, Descricao = "Relatórios/Comercial - Entregas - Entregas sem Nota Fiscal" },
            new NivelAcesso { Id = 39033, Modulo = Modulo.ComercialVenda, IsRelatorio = true, Descricao = "Relatórios/Comercial - Entregas - Programado x Não Programado" },

            new NivelAcesso { Id = 39019, Modulo = Modulo.ComercialVenda, IsRelatorio = true, Descricao = "Relatórios/Comercial - Bonificações - Listagem Sintética" },
            new NivelAcesso { Id = 39020, Modulo = Modulo.ComercialVenda, IsRelatorio = true, Descricao = "Relatórios/Comercial - Bonificações - Listagem Analitica" },

            new NivelAcesso { Id = 39025, Modulo = Modulo.ComercialVenda, IsRelatorio = true, Descricao = "Relatórios/Comercial - Vendas - Análise de Sortimento (EXCEL)" },
            new NivelAcesso { Id = 39026, Modulo = Modulo.ComercialVenda, IsRelatorio = true, Descricao = "Relatórios/Comercial - Vendas - Análise de Contribuição (EXCEL)" },
            new NivelAcesso { Id = 39034, Modulo = Modulo.ComercialVenda, IsRelatorio = true, Descricao = "Relatórios/Comercial - Vendas - Estatística de Estoque dos Produtos Vendidos em X Meses" },

            #endregion

            #endregion

            #region Compras

            #region Pedido de Compra

            new NivelAcesso { Id = 40001, Modulo = Modulo.ComercialCompra, Descricao = "Comercial (Compras) - Pedido de Compra - Cadastrar" },
            new NivelAcesso { Id = 40002, Modulo = Modulo.ComercialCompra, Descricao = "Comercial (Compras) - Pedido de Compra - Alterar" },
            new NivelAcesso { Id = 40003, Modulo = Modulo.ComercialCompra, Descricao = "Comercial (Compras) - Pedido de Compra - Excluir" },
            new NivelAcesso { Id = 40004, Modulo = Modulo.ComercialCompra, Descricao = "Comercial (Compras) - Pedido de Compra - Cancelar" },
            new NivelAcesso { Id = 40005, Modulo = Modulo.ComercialCompra, Descricao = "Comercial (Compras) - Desatender pedido de venda" },
            new NivelAcesso { Id = 40006, Modulo = Modulo.ComercialCompra, Descricao = "Comercial (Compras) - Imprimir" },

            #endregion

            #region NSUs

            new NivelAcesso { Id = 42001, Modulo = Modulo.ComercialCompra, Descricao = "Comercial (Compras) - NSUs - Carregar NSU" },
            new NivelAcesso { Id = 42002, Modulo = Modulo.ComercialCompra, Descricao = "Comercial (Compras) - NSUs - Manifestar" },
            new NivelAcesso { Id = 42003, Modulo = Modulo.ComercialCompra, Descricao = "Comercial (Compras) - NSUs - Download do XML" },

            #endregion

            #region Entrada de Nota Fiscal

            new NivelAcesso { Id = 43001, Modulo = Modulo.ComercialCompra, Descricao = "Comercial (Compras) - Entrada de Nota Fiscal - Cadastrar" },
            new NivelAcesso { Id = 43002, Modulo = Modulo.ComercialCompra, Descricao = "Comercial (Compras) - Entrada de Nota Fiscal - Alterar" },
            new NivelAcesso { Id = 43003, Modulo = Modulo.ComercialCompra, Descricao = "Comercial (Compras) - Entrada de Nota Fiscal - Excluir" },
            new NivelAcesso { Id = 43004, Modulo = Modulo.ComercialCompra, Descricao = "Comercial (Compras) - Entrada de Nota Fiscal - Confirmar entrada de estoque" },
            new NivelAcesso { Id = 43005, Modulo = Modulo.ComercialCompra, Descricao = "Comercial (Compras) - Entrada de Nota Fiscal - Ignorar NSUs" },

            #endregion

            #region Conhecimento de Transporte

            new NivelAcesso { Id = 44001, Modulo = Modulo.ComercialCompra, Descricao = "Comercial (Compras) - Conhecimento de Transporte - Cadastrar" },
            new NivelAcesso { Id = 44002, Modulo = Modulo.ComercialCompra, Descricao = "Comercial (Compras) - Conhecimento de Transporte - Alterar" },
            new NivelAcesso { Id = 44003, Modulo = Modulo.ComercialCompra, Descricao = "Comercial (Compras) - Conhecimento de Transporte - Visualizar" },
            new NivelAcesso { Id = 44004, Modulo = Modulo.ComercialCompra, Descricao = "Comercial (Compras) - Conhecimento de Transporte - Excluir" },

            #endregion

            #region Devolução ao Fornecedor

            new NivelAcesso { Id = 45001, Modulo = Modulo.ComercialCompra, Descricao = "Comercial (Compras) - Devolução ao Fornecedor - Visualizar" },
            new NivelAcesso { Id = 45002, Modulo = Modulo.ComercialCompra, Descricao = "Comercial (Compras) - Devolução ao Fornecedor - Cadastrar" },
            new NivelAcesso { Id = 45003, Modulo = Modulo.ComercialCompra, Descricao = "Comercial (Compras) - Devolução ao Fornecedor - Alterar" },
            new NivelAcesso { Id = 45004, Modulo = Modulo.ComercialCompra, Descricao = "Comercial (Compras) - Devolução ao Fornecedor - Excluir" },
            new NivelAcesso { Id = 45005, Modulo = Modulo.ComercialCompra, Descricao = "Comercial (Compras) - Devolução ao Fornecedor - Cancelar" },
            new NivelAcesso { Id = 45006, Modulo = Modulo.ComercialCompra, Descricao = "Comercial (Compras) - Devolução ao Fornecedor - Finalizar" },
            new NivelAcesso { Id = 45007, Modulo = Modulo.ComercialCompra, Descricao = "Comercial (Compras) - Devolução ao Fornecedor - Imprimir" },
            new NivelAcesso { Id = 45008, Modulo = Modulo.ComercialCompra, Descricao = "Comercial (Compras) - Devolução ao Fornecedor - Alterar observação da finalizada" },

            #endregion

            #region Relatorios

            new NivelAcesso { Id = 49001, Modulo = Modulo.ComercialCompra, Descricao = "Relatório Comercial - Compras - Pedido de compra Sintético" },
            new NivelAcesso { Id = 49002, Modulo = Modulo.ComercialCompra, Descricao = "Relatório Comercial - Compras - Pedido de compra Analítico" },
            new NivelAcesso { Id = 49003, Modulo = Modulo.ComercialCompra, Descricao = "Relatório Comercial - Compras - Entrada de nota fiscal Sintético" },
            new NivelAcesso { Id = 49004, Modulo = Modulo.ComercialCompra, Descricao = "Relatório Comercial - Compras - Entrada de nota fiscal Analítico" },
            new NivelAcesso { Id = 49005, Modulo = Modulo.ComercialCompra, Descricao = "Relatório Comercial - Compras - Entradas por Modelo" },
            new NivelAcesso { Id = 49006, Modulo = Modulo.ComercialCompra, Descricao = "Relatório Comercial - Compras - Entradas por Cfop" },
            new NivelAcesso { Id = 49007, Modulo = Modulo.ComercialCompra, Descricao = "Relatório Comercial - Compras - Entradas por Ncm" },
            new NivelAcesso { Id = 49008, Modulo = Modulo.ComercialCompra, Descricao = "Relatório Comercial - Compras - Entradas por Marca" },
            new NivelAcesso { Id = 49009, Modulo = Modulo.ComercialCompra, Descricao = "Relatório Comercial - Compras - Entradas por Fornecedor" },
            new NivelAcesso { Id = 49011, Modulo = Modulo.ComercialCompra, Descricao = "Relatório Comercial - Compras - Entradas por Similaridade" },
            new NivelAcesso { Id = 49013, Modulo = Modulo.ComercialCompra, Descricao = "Relatório Comercial - Compras - Entradas por Produto" },
            new NivelAcesso { Id = 49010, Modulo = Modulo.ComercialCompra, Descricao = "Relatório Comercial - Compras - Listagem de Conhecimento de Transporte" },
            new NivelAcesso { Id = 49012, Modulo = Modulo.ComercialCompra, Descricao = "Relatório Comercial - Compras - Entradas por Marca (Reduzido)" },

            #endregion

            #endregion

            #region Fiscal

            #region Natureza da Operação

            new NivelAcesso { Id = 50001, Modulo = Modulo.Fiscal, Descricao = "Natureza da Operação - Cadastrar" },
            new NivelAcesso { Id = 50002, Modulo = Modulo.Fiscal, Descricao = "Natureza da Operação - Alterar" },
            new NivelAcesso { Id = 50003, Modulo = Modulo.Fiscal, Descricao = "Natureza da Operação - Visualizar" },
            new NivelAcesso { Id = 50004, Modulo = Modulo.Fiscal, Descricao = "Natureza da Operação - Excluir" },

            #endregion

            #region Tabela Fiscal

            new NivelAcesso { Id = 50005, Modulo = Modulo.Fiscal, Descricao = "Tabela Fiscal - Cadastrar" },
            new NivelAcesso { Id = 50006, Modulo = Modulo.Fiscal, Descricao = "Tabela Fiscal - Alterar" },
            new NivelAcesso { Id = 50007, Modulo = Modulo.Fiscal, Descricao = "Tabela Fiscal - Visualizar" },
            new NivelAcesso { Id = 50008, Modulo = Modulo.Fiscal, Descricao = "Tabela Fiscal - Excluir" },

            #endregion

            #region DFe Numeração

            new NivelAcesso { Id = 50009, Modulo = Modulo.Fiscal, Descricao = "DFe Numeração - Cadastrar" },
            new NivelAcesso { Id = 50010, Modulo = Modulo.Fiscal, Descricao = "DFe Numeração - Alterar" },
            new NivelAcesso { Id = 50010, Modulo = Modulo.Fiscal, Descricao = "DFe Numeração - Atualizar tabela NCM" },
            new NivelAcesso { Id = 50011, Modulo = Modulo.Fiscal, Descricao = "DFe Numeração - Atualizar tabela Cest" },

            #endregion

            #region Conversão SPED

            new NivelAcesso { Id = 50012, Modulo = Modulo.Fiscal, Descricao = "Conversão SPED - Cadastrar" },
            new NivelAcesso { Id = 50013, Modulo = Modulo.Fiscal, Descricao = "Conversão SPED - Alterar" },
            new NivelAcesso { Id = 50014, Modulo = Modulo.Fiscal, Descricao = "Conversão SPED - Excluir" },

            #endregion

            #region Equivalência SPED

            new NivelAcesso { Id = 50015, Modulo = Modulo.Fiscal, Descricao = "Equivalência SPED - Cadastrar" },
            new NivelAcesso { Id = 50016, Modulo = Modulo.Fiscal, Descricao = "Equivalência SPED - Alterar" },
            new NivelAcesso { Id = 50017, Modulo = Modulo.Fiscal, Descricao = "Equivalência SPED - Excluir" },

            #endregion

            #region Conta Analítica SPED

            new NivelAcesso { Id = 50018, Modulo = Modulo.Fiscal, Descricao = "Conta Analítica SPED - Cadastrar" },
            new NivelAcesso { Id = 50019, Modulo = Modulo.Fiscal, Descricao = "Conta Analítica SPED - Alterar" },
            new NivelAcesso { Id = 50020, Modulo = Modulo.Fiscal, Descricao = "Conta Analítica SPED - Excluir" },

            #endregion

            #region Tabela CFOP

            new NivelAcesso { Id = 50021, Modulo = Modulo.Fiscal, Descricao = "Tabela CFOP - Cadastrar" },
            new NivelAcesso { Id = 50022, Modulo = Modulo.Fiscal, Descricao = "Tabela CFOP - Alterar" },
            new NivelAcesso { Id = 50023, Modulo = Modulo.Fiscal, Descricao = "Tabela CFOP - Visualizar" },
            new NivelAcesso { Id = 50024, Modulo = Modulo.Fiscal, Descricao = "Tabela CFOP - Excluir" },

            #endregion

            #region DFe Emissão

            new NivelAcesso { Id = 51001, Modulo = Modulo.Fiscal, Descricao = "Emissão de DFe - Cadastrar" },
            new NivelAcesso { Id = 51002, Modulo = Modulo.Fiscal, Descricao = "Emissão de DFe - Alterar" },
            new NivelAcesso { Id = 51003, Modulo = Modulo.Fiscal, Descricao = "Emissão de DFe - Excluir" },
            new NivelAcesso { Id = 51004, Modulo = Modulo.Fiscal, Descricao = "Emissão de DFe - Transmitir" },
            new NivelAcesso { Id = 51005, Modulo = Modulo.Fiscal, Descricao = "Emissão de DFe - Cancelar" },
            new NivelAcesso { Id = 51006, Modulo = Modulo.Fiscal, Descricao = "Emissão de DFe - Carta de Correção" },
            new NivelAcesso { Id = 51007, Modulo = Modulo.Fiscal, Descricao = "Emissão de DFe - Imprimir" },
            new NivelAcesso { Id = 51008, Modulo = Modulo.Fiscal, Descricao = "Emissão de DFe - Inutilização - Inutilizar" },
            new NivelAcesso { Id = 51009, Modulo = Modulo.Fiscal, Descricao = "Emissão de DFe - Inutilização - Exportar" },

            #endregion

            #region Escrituração

            new NivelAcesso { Id = 52000, Modulo = Modulo.Fiscal, Descricao = "Escrituração Fiscal" },

            #endregion

            #region Relatorios

            new NivelAcesso { Id = 59000, Modulo = Modulo.Fiscal, Descricao = "Relatório Fiscal - Documentos Emitidos Sintético" },
            new NivelAcesso { Id = 59001, Modulo = Modulo.Fiscal, Descricao = "Relatório Fiscal - Documentos Emitidos Analítico" },
            new NivelAcesso { Id = 59002, Modulo = Modulo.Fiscal, Descricao = "Relatório Fiscal - Movimentação por Modelo" },
            new NivelAcesso { Id = 59003, Modulo = Modulo.Fiscal, Descricao = "Relatório Fiscal - Movimentação por CFOP" },
            new NivelAcesso { Id = 59004, Modulo = Modulo.Fiscal, Descricao = "Relatório Fiscal - Movimentação por NCM" },
            new NivelAcesso { Id = 59005, Modulo = Modulo.Fiscal, Descricao = "Relatório Fiscal - Movimentação por Marca" },
            new NivelAcesso { Id = 59006, Modulo = Modulo.Fiscal, Descricao = "Relatório Fiscal - Movimentação por Empresa" },
            new NivelAcesso { Id = 59007, Modulo = Modulo.Fiscal, Descricao = "Relatório Fiscal - Entradas x Saídas" },

            #endregion

            #endregion

            #region Financeiro

            #region Forma de Cobrança

            new NivelAcesso { Id = 60001, Modulo = Modulo.Financeiro, Descricao = "Forma de Cobrança - Cadastrar" },
            new NivelAcesso { Id = 60002, Modulo = Modulo.Financeiro, Descricao = "Forma de Cobrança - Alterar" },
            new NivelAcesso { Id = 60003, Modulo = Modulo.Financeiro, Descricao = "Forma de Cobrança - Visualizar" },
            new NivelAcesso { Id = 60004, Modulo = Modulo.Financeiro, Descricao = "Forma de Cobrança - Excluir" },

            #endregion

            #region Condição de Pagamento

            new NivelAcesso { Id = 60005, Modulo = Modulo.Financeiro, Descricao = "Condição de Pagamento - Cadastrar" },
            new NivelAcesso { Id = 60006, Modulo = Modulo.Financeiro, Descricao = "Condição de Pagamento - Alterar" },
            new NivelAcesso { Id = 60007, Modulo = Modulo.Financeiro, Descricao = "Condição de Pagamento - Visualizar" },
            new NivelAcesso { Id = 60008, Modulo = Modulo.Financeiro, Descricao = "Condição de Pagamento - Excluir" },

            #endregion

            #region Centro de Custo 

            new NivelAcesso { Id = 60009, Modulo = Modulo.Financeiro, Descricao = "Centro de Custo - Cadastrar" },
            new NivelAcesso { Id = 60010, Modulo = Modulo.Financeiro, Descricao = "Centro de Custo  - Alterar" },
            new NivelAcesso { Id = 60011, Modulo = Modulo.Financeiro, Descricao = "Centro de Custo - Visualizar" },
            new NivelAcesso { Id = 60012, Modulo = Modulo.Financeiro, Descricao = "Centro de Custo  - Excluir" },

            #endregion

            #region Plano de Contas

            new NivelAcesso { Id = 60013, Modulo = Modulo.Financeiro, Descricao = "Plano de Contas - Cadastrar" },
            new NivelAcesso { Id = 60014, Modulo = Modulo.Financeiro, Descricao = "Plano de Contas  - Alterar" },
            new NivelAcesso { Id = 60015, Modulo = Modulo.Financeiro, Descricao = "Plano de Contas - Visualizar" },
            new NivelAcesso { Id = 60016, Modulo = Modulo.Financeiro, Descricao = "Plano de Contas  - Excluir" },

            #endregion
            new NivelAcesso { Id = 60033, Modulo = Modulo.Financeiro, Descricao = "Adquirente Cadastro - Cadastrar" },
            new NivelAcesso { Id = 60034, Modulo = Modulo.Financeiro, Descricao = "Adquirente Cadastro - Alterar" },
            new NivelAcesso { Id = 60035, Modulo = Modulo.Financeiro, Descricao = "Adquirente Cadastro - Visualizar" },
            new NivelAcesso { Id = 60036, Modulo = Modulo.Financeiro, Descricao = "Adquirente Cadastro - Excluir" },

            new NivelAcesso { Id = 60042, Modulo = Modulo.Financeiro, Descricao = "Contas - Boletos - Excluir Remessas" },
            new NivelAcesso { Id = 60043, Modulo = Modulo.Financeiro, Descricao = "Contas - Boletos - Agrupar Remessa" },
            new NivelAcesso { Id = 60044, Modulo = Modulo.Financeiro, Descricao = "Contas - Boletos - Gerenciar Boletos Emitidos via Api" },

            #region Contas a Receber

            new NivelAcesso { Id = 61000, Modulo = Modulo.Financeiro, Descricao = "Contas a Receber - Cadastrar" },
            new NivelAcesso { Id = 61001, Modulo = Modulo.Financeiro, Descricao = "Contas a Receber - Alterar" },
            new NivelAcesso { Id = 61002, Modulo = Modulo.Financeiro, Descricao = "Contas a Receber - Cancelar" },
            new NivelAcesso { Id = 61003, Modulo = Modulo.Financeiro, Descricao = "Contas a Receber - Receber" },
            new NivelAcesso { Id = 61004, Modulo = Modulo.Financeiro, Descricao = "Contas a Receber - Negociar" },
            new NivelAcesso { Id = 61005, Modulo = Modulo.Financeiro, Descricao = "Contas a Receber - Emitir Boleto" },
            new NivelAcesso { Id = 61006, Modulo = Modulo.Financeiro, Descricao = "Contas a Receber - Descontar Boletos" },
            new NivelAcesso { Id = 61007, Modulo = Modulo.Financeiro, Descricao = "Contas a Receber - Estornar desconto de boletos" },
            new NivelAcesso { Id = 61018, Modulo = Modulo.Financeiro, Descricao = "Contas a Receber - Desemitir Boleto" },
            new NivelAcesso { Id = 61015, Modulo = Modulo.Financeiro, Descricao = "Contas a Receber - Ver faturas de outras empresas" },

            new NivelAcesso { Id = 61900, Modulo = Modulo.Financeiro, Descricao = "Contas a Receber - Baixa - Incluir" },
            new NivelAcesso { Id = 61901, Modulo = Modulo.Financeiro, Descricao = "Contas a Receber - Baixa - Excluir/Estornar" },

            new NivelAcesso { Id = 61013, Modulo = Modulo.Financeiro, Descricao = "Contas a Receber - Imprimir" },

            #endregion

            #region  Contas a Pagar

            new NivelAcesso { Id = 61008, Modulo = Modulo.Financeiro, Descricao = "Contas a Pagar - Cadastrar" },
            new NivelAcesso { Id = 61009, Modulo = Modulo.Financeiro, Descricao = "Contas a Pagar - Alterar" },
            new NivelAcesso { Id = 61010, Modulo = Modulo.Financeiro, Descricao = "Contas a Pagar - Cancelar" },
            new NivelAcesso { Id = 61011, Modulo = Modulo.Financeiro, Descricao = "Contas a Pagar - Pagar" },
            new NivelAcesso { Id = 61012, Modulo = Modulo.Financeiro, Descricao = "Contas a Pagar - Negociar" },

            new NivelAcesso { Id = 61902, Modulo = Modulo.Financeiro, Descricao = "Contas a Pagar - Baixa - Incluir" },
            new NivelAcesso { Id = 61903, Modulo = Modulo.Financeiro, Descricao = "Contas a Pagar - Baixa - Excluir/Estornar" },

            new NivelAcesso { Id = 61014, Modulo = Modulo.Financeiro, Descricao = "Contas a Pagar - Imprimir" },
            new NivelAcesso { Id = 61016, Modulo = Modulo.Financeiro, Descricao = "Contas a Pagar - Negociacao - Permitir desconto" },
            new NivelAcesso { Id = 61017, Modulo = Modulo.Financeiro, Descricao = "Contas a Receber - Negociacao - Permitir desconto" },

            #endregion

            #region Crédito de Pessoa

            new NivelAcesso { Id = 62000, Modulo = Modulo.Financeiro, Descricao = "Crédito de Pessoa - Cadastrar" },
            new NivelAcesso { Id = 62001, Modulo = Modulo.Financeiro, Descricao = "Crédito de Pessoa  - Alterar" },
            new NivelAcesso { Id = 62002, Modulo = Modulo.Financeiro, Descricao = "Crédito de Pessoa  - Excluir" },

            #endregion

            #region Comissão de Pessoa
            new NivelAcesso { Id = 62018, Modulo = Modulo.Financeiro, Descricao = "Comissão de Pessoa - Cadastrar" },
            new NivelAcesso { Id = 62019, Modulo = Modulo.Financeiro, Descricao = "Comissão de Pessoa - Alterar" },
            new NivelAcesso { Id = 62020, Modulo = Modulo.Financeiro, Descricao = "Comissão de Pessoa - Excluir" },
            new NivelAcesso { Id = 62024, Modulo = Modulo.Financeiro, Descricao = "Comissão de Pessoa - Imprimir" },

            new NivelAcesso { Id = 62026, Modulo = Modulo.Financeiro, Descricao = "Comissão de Pessoa - Listagem" },
            new NivelAcesso { Id = 62027, Modulo = Modulo.Financeiro, Descricao = "Comissão de Pessoa - Ver outros vendedores" },
            #endregion

            #region Adquirente Movimentação

            new NivelAcesso { Id = 62003, Modulo = Modulo.Financeiro, Descricao = "Adquirente Movimentação - Cadastrar" },
            new NivelAcesso { Id = 62004, Modulo = Modulo.Financeiro, Descricao = "Adquirente Movimentação - Alterar" },
            new NivelAcesso { Id = 62005, Modulo = Modulo.Financeiro, Descricao = "Adquirente Movimentação - Visualizar" },
            new NivelAcesso { Id = 62006, Modulo = Modulo.Financeiro, Descricao = "Adquirente Movimentação - Excluir" },
            new NivelAcesso { Id = 62007, Modulo = Modulo.Financeiro, Descricao = "Adquirente Movimentação - Compensar" },

            #region Imprimir

            new NivelAcesso { Id = 62021, Modulo = Modulo.Financeiro, Descricao = "Adquirente Movimentação - Imprimir" },

            #endregion
            #endregion

            #region Caixa

            new NivelAcesso { Id = 60037, Modulo = Modulo.Financeiro, Descricao = "Conta/Caixa Cadastro - Cadastrar" },
            new NivelAcesso { Id = 60038, Modulo = Modulo.Financeiro, Descricao = "Conta/Caixa Cadastro - Alterar" },
            new NivelAcesso { Id = 60039, Modulo = Modulo.Financeiro, Descricao = "Conta/Caixa Cadastro- Visualizar" },
            new NivelAcesso { Id = 60040, Modulo = Modulo.Financeiro, Descricao = "Conta/Caixa Cadastro - Excluir" },
            new NivelAcesso { Id = 60041, Modulo = Modulo.Financeiro, Descricao = "Conta/Caixa Cadastro - Visualizar movimentação de todas as contas/caixas" },

            new NivelAcesso { Id = 62008, Modulo = Modulo.Financeiro, Descricao = "Cheques - Cadastrar" },
            new NivelAcesso { Id = 62009, Modulo = Modulo.Financeiro, Descricao = "Cheques - Alterar" },
            new NivelAcesso { Id = 62010, Modulo = Modulo.Financeiro, Descricao = "Cheques - Visualizar" },
            new NivelAcesso { Id = 62011, Modulo = Modulo.Financeiro, Descricao = "Cheques - Excluir" },
            new NivelAcesso { Id = 62012, Modulo = Modulo.Financeiro, Descricao = "Cheques - Baixar" },
            new NivelAcesso { Id = 62013, Modulo = Modulo.Financeiro, Descricao = "Cheques - Estornar Baixa" },
            new NivelAcesso { Id = 62014, Modulo = Modulo.Financeiro, Descricao = "Cheques - Estornar Devolução" },
            new NivelAcesso { Id = 62015, Modulo = Modulo.Financeiro, Descricao = "Cheques - Devolver" },
            new NivelAcesso { Id = 62022, Modulo = Modulo.Financeiro, Descricao = "Cheques - Imprimir" },
            new NivelAcesso { Id = 62023, Modulo = Modulo.Financeiro, Descricao = "Cheques - Imprimir Transferencia" },
            new NivelAcesso { Id = 62028, Modulo = Modulo.Financeiro, Descricao = "Cheques - Inutilizar" },

            new NivelAcesso { Id = 62016, Modulo = Modulo.Financeiro, Descricao = "Conta/Caixa Fechamento - Incluir fechamento" },
            new NivelAcesso { Id = 62017, Modulo = Modulo.Financeiro, Descricao = "Conta/Caixa Fechamento - Excluir Fechamento" },

            #region Imprimir

            new NivelAcesso { Id = 62025, Modulo = Modulo.Financeiro, Descricao = "Conta/Caixa Movimentação - Imprimir" },

            #endregion

            #endregion

            #region Despesas

            new NivelAcesso { Id = 63000, Modulo = Modulo.Financeiro, Descricao = "Despesas - Cadastrar" },
            new NivelAcesso { Id = 63001, Modulo = Modulo.Financeiro, Descricao = "Despesas - Alterar" },
            new NivelAcesso { Id = 63002, Modulo = Modulo.Financeiro, Descricao = "Despesas - Excluir" },

            #endregion

            #region Grupo de despesas

            new NivelAcesso { Id = 63003, Modulo = Modulo.Financeiro, Descricao = "Grupo de Despesas - Cadastrar" },
            new NivelAcesso { Id = 63004, Modulo = Modulo.Financeiro, Descricao = "Grupo de Despesas - Alterar" },
            new NivelAcesso { Id = 63005, Modulo = Modulo.Financeiro, Descricao = "Grupo de Despesas - Excluir" },

            #endregion

            #region Relatorios

            new NivelAcesso { Id = 69000, Modulo = Modulo.Financeiro, Descricao = "Relatórios/Financeiro - Contas a Pagar - Listagem" },
            new NivelAcesso { Id = 69001, Modulo = Modulo.Financeiro, Descricao = "Relatórios/Financeiro - Contas a Receber - Listagem" },
            new NivelAcesso { Id = 69002, Modulo = Modulo.Financeiro, Descricao = "Relatórios/Financeiro - Contas a Pagar - Baixa" },
            new NivelAcesso { Id = 69003, Modulo = Modulo.Financeiro, Descricao = "Relatórios/Financeiro - Contas a Receber - Baixa" },

            #region Contas a receber

            new NivelAcesso { Id = 69004, Modulo = Modulo.Financeiro, Descricao = "Relatórios/Financeiro - Contas a Receber - Saldo em aberto por cliente" },
            new NivelAcesso { Id = 69005, Modulo = Modulo.Financeiro, Descricao = "Relatórios/Financeiro - Contas a Receber - Saldo em aberto por forma de cobrança" },
            new NivelAcesso { Id = 69006, Modulo = Modulo.Financeiro, Descricao = "Relatórios/Financeiro - Contas a Receber - Saldo em aberto por vendedor" },
            new NivelAcesso { Id = 69007, Modulo = Modulo.Financeiro, Descricao = "Relatórios/Financeiro - Contas a Receber - Saldo em aberto por plano de contas" },
            new NivelAcesso { Id = 69008, Modulo = Modulo.Financeiro, Descricao = "Relatórios/Financeiro - Contas a Receber - Saldo em atraso por cliente" },
            new NivelAcesso { Id = 69025, Modulo = Modulo.Financeiro, Descricao = "Relatórios/Financeiro - Contas a Receber - Saldo de créditos por cliente" },

            #endregion

            #region Contas a Pagar

            new NivelAcesso { Id = 69009, Modulo = Modulo.Financeiro, Descricao = "Relatórios/Financeiro - Contas a Pagar - Saldo em aberto por fornecedor" },
            new NivelAcesso { Id = 69010, Modulo = Modulo.Financeiro, Descricao = "Relatórios/Financeiro - Contas a Pagar - Saldo em aberto por forma de cobrança" },
            new NivelAcesso { Id = 69011, Modulo = Modulo.Financeiro, Descricao = "Relatórios/Financeiro - Contas a Pagar - Saldo em aberto por plano de contas" },
            new NivelAcesso { Id = 69012, Modulo = Modulo.Financeiro, Descricao = "Relatórios/Financeiro - Contas a Pagar - Saldo em atraso por fornecedor" },
            new NivelAcesso { Id = 69026, Modulo = Modulo.Financeiro, Descricao = "Relatórios/Financeiro - Contas a Pagar - Saldo de créditos por fornecedor" },

            #endregion

            #region Movimentação
            new NivelAcesso { Id = 69013, Modulo = Modulo.Financeiro, Descricao = "Relatórios/Financeiro - Movimentações - Movimentação de caixa/contas analítico" },
            new NivelAcesso { Id = 69014, Modulo = Modulo.Financeiro, Descricao = "Relatórios/Financeiro - Movimentações – Movimentações de caixa/conta por plano de contas" },
            new NivelAcesso { Id = 69015, Modulo = Modulo.Financeiro, Descricao = "Relatórios/Financeiro - Movimentações - Saldo em caixas/Contas no dia" },
            new NivelAcesso { Id = 69016, Modulo = Modulo.Financeiro, Descricao = "Relatórios/Financeiro - Movimentações - Livro Caixa/Conta" },

            #endregion

            #region Faturamento

            new NivelAcesso { Id = 69017, Modulo = Modulo.Financeiro, Descricao = "Relatórios/Financeiro - Comissões - Comissões Sintético" },
            new NivelAcesso { Id = 69023, Modulo = Modulo.Financeiro, Descricao = "Relatórios/Financeiro - Comissões - Comissões Sintético Sem Parceiros" },

            new NivelAcesso { Id = 69018, Modulo = Modulo.Financeiro, Descricao = "Relatórios/Financeiro - Fluxo de Caixa" },

            new NivelAcesso { Id = 69019, Modulo = Modulo.Financeiro, Descricao = "Relatórios/Financeiro - D.R.E - Demonstração do Resultado do Exercício" },

            new NivelAcesso { Id = 69020, Modulo = Modulo.Financeiro, Descricao = "Relatórios/Financeiro - Contas a Pagar com Centro de Custo - Listagem" },
            new NivelAcesso { Id = 69021, Modulo = Modulo.Financeiro, Descricao = "Relatórios/Financeiro - Contas a Receber com Centro de Custo - Listagem" },

            new NivelAcesso { Id = 69022, Modulo = Modulo.Financeiro, Descricao = "Relatórios/Financeiro - Fluxo de Caixa Analítico" },

            new NivelAcesso { Id = 69024, Modulo = Modulo.Financeiro, Descricao = "Relatórios/Financeiro - Comissões - Não tem Comissão a mais de ... dias" },

            #endregion

            new NivelAcesso { Id = 69027, Modulo = Modulo.Financeiro, Descricao = "Relatórios/Financeiro - Movimentações - Movimentação de caixa/contas (Exportar Excel)" },

            #endregion

            #endregion

            #region Gerencial

            new NivelAcesso { Id = 70000, Modulo = Modulo.Gerencial, Descricao = "Gerencial - Consultar Logs" },
            new NivelAcesso { Id = 70001, Modulo = Modulo.Gerencial, Descricao = "Gerencial - Dashboard" },

            #endregion

            #region Comercial

            new NivelAcesso { Id = 79000, Modulo = Modulo.Gerencial, Descricao = "Gerencial - Relatórios - Resultado de vendas no período (por produto)" },

            #endregion
        };
    }
}
