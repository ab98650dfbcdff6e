/*
 * Declares persistence for sale items: save and delete by long id, single-purpose updates for
 * cancelled, returned, bought and delivered quantities and encomenda state, loading by id with a
 * CargaBusca level, a wide filtered listing and an aggregate demand query per product.
 */
using System;
using System.Collections.Generic;
using Lorlaren.Core.Model;

namespace Lorlaren.Core.Dal.Ado
{
    internal interface IVendaItemAdo
    {
        void Salvar(VendaItem item);
        void Excluir(long id);

        /// <summary>
        /// The three setters starting here take an item id and a decimal quantity; the four after
        /// them take a whole VendaItem instead.
        /// </summary>
        void AlterarCancelamento(long id, decimal quantidadeCancelada);
        void AlterarDevolucao(long id, decimal quantidadeDevolvida);
        void AlterarQuantidadeComprada(long id, decimal quantidadeComprada);
        void AtenderEncomenda(VendaItem item);
        void AlterarCustoFrete(VendaItem item);
        void AlterarQuantidadeEntregue(VendaItem item);
        void AlterarEncomendaIgnorada(VendaItem item);

        VendaItem Carregar(long id, CargaBusca carga);
        /// <summary>
        /// ignorarItensRomaneioPendente is the only plain bool in this list, so unlike the bool?
        /// filters it always carries a value, and it is followed by more criteria, so arguments
        /// must be passed in this exact order.
        /// </summary>
        List<VendaItem> Listar(Empresa empresa, Venda venda, 
            Pessoa cliente, GrupoPessoa grupocliente, 
            Produto produto, Produto baseproduto, GrupoProduto grupoproduto, 
            SubGrupoProduto subgrupoproduto, 
            Marca marca, Departamento departamento, 
            Pessoa fornecedor, GrupoPessoa grupofornecedor, 
            Pessoa comissionado, 
            CargaBusca carga,
            DateTimeOffset? datai,
            DateTimeOffset? dataf,
            TipoVenda? tipoVenda,
            StatusVenda? statusVenda,
            bool? ativo,
            bool? entregaPendente, bool? encomenda,
            bool? encomendaPendente,
            bool? encomendaIgnorada,
            Cidade cidadecliente,
            bool ignorarItensRomaneioPendente, // Ignora os itens que entraram no romaneio, porém ainda estão pendentes.
            bool? isFiscal,
            string ambiente,
            Indicacao indicacao);

        /// <summary>
        /// Returns ProdutoDemandaVenda rows rather than items; apart from somenteAtivos, a plain
        /// bool, every filter also appears in Listar, where the closest match is the nullable
        /// ativo.
        /// </summary>
        List<ProdutoDemandaVenda> ListarDemandaPorProduto(Empresa empresa,
            GrupoProduto grupoproduto,
            SubGrupoProduto subgrupoproduto,
            Marca marca,
            Departamento departamento,
            Pessoa fornecedor,
            DateTimeOffset? datai,
            DateTimeOffset? dataf,
            TipoVenda? tipoVenda,
            bool somenteAtivos);
    }
}
