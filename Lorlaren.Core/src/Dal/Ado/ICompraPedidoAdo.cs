/*
 * Contract for CompraPedido records, where delete, status change and load each need the int
 * empresa id along with the long pedido id, while Salvar and Listar take whole objects.
 */
using Lorlaren.Core.Model;
using System;
using System.Collections.Generic;

namespace Lorlaren.Core.Dal.Ado
{
    internal interface ICompraPedidoAdo
    {
        void Salvar(CompraPedido pedido);
        void Excluir(int idEmpresa, long id);
        void AlterarStatus(int idEmpresa, long id, CompraPedidoStatus status);
        CompraPedido Carregar(int idEmpresa, long id);
        /// <summary>
        /// previsaoI and previsaoF are DateTime bounds, while datai and dataf are DateTimeOffset.
        /// </summary>
        List<CompraPedido> Listar(Empresa empresa, CompraPedidoStatus? status, string observacao, DateTimeOffset? datai, DateTimeOffset? dataf, DateTime? previsaoI, DateTime? previsaoF, Pessoa fornecedor, GrupoPessoa grupofornecedor, Produto produto, Venda venda, Pessoa cliente, CargaBusca carga);
    }
}
