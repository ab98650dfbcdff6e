using Npgsql;
using System;
using System.Collections.Generic;
using Lorlaren.Core.Model;

namespace Lorlaren.Core.Dal
{

    /// <summary>
    /// Controles de estoque
    /// </summary>
    public sealed class EstoqueDal : ClasseDal
    {
        private Dal.Ado.IEstoqueAdo _IEstoqueAdo;

        /// <summary>
        /// Construtor 
        /// </summary>
        /// <param name="conexao">A conexão</param>
        public EstoqueDal(Conexao conexao) : base(conexao)
        {
            // Same dispatch as the other DALs; an unsupported model throws NotSupportedException
            // here.
            switch (_Conexao.Configuracao.ModeloDatabase)
            {
                case ModeloDatabase.AdoPostgreSQL:
                    _IEstoqueAdo = new Dal.Ado.Postgresql.EstoqueAdoPg(_Conexao);
                    break;

                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Carrega o estoque atual de um determinado produto
        /// </summary>
        /// <param name="produto">O produto</param>
        /// <param name="deposito">O deposito</param>
        /// <param name="lote"> O lote</param>
        /// <returns>O estoque</returns>
        public Estoque Carregar(Produto produto, Deposito deposito, string lote)
        {
            // Passed straight to the ADO; no related product or deposit is loaded.
            return _IEstoqueAdo.Carregar(produto, deposito, lote);
        }

        /// <summary>
        /// Lista o estoque atual do produto
        /// </summary>
        /// <param name="produto">O produto</param>
        /// <param name="carga">O tipo de carga</param>
        /// <returns>Lista com o estoque</returns>
        public List<Estoque> Listar(Produto produto, CargaBusca carga)
        {
            List<Estoque> estoque = _IEstoqueAdo.Listar(produto, carga);
            // A full load fills the deposit and the product for each balance line, two extra loads
            // per item. The product is loaded Completa here, deeper than the Simples load used for
            // counts and movements.
            if (carga == CargaBusca.Completa)
            {
                foreach (var item in estoque)
                {
                    item.Deposito = new DepositoDal(_Conexao).Carregar(item.Deposito.Id);
                    item.Produto = new ProdutoDal(_Conexao).Carregar(item.Produto.Id, CargaBusca.Completa);
                }
            }
            return estoque;
        }

        /// <summary>
        /// Lista  os depositos e os lotes do produto
        /// </summary>
        /// <param name="produto">O produto</param>
        /// <returns>Lista com o estoque</returns>
        public List<Estoque> ListarDepositos(Produto produto)
        {
            // Returned as the ADO builds it, with no related objects filled.
            return _IEstoqueAdo.ListarDepositos(produto);
        }

        /// <summary>
        /// Lista os lotes de um produto em determinado depósito
        /// </summary>
        /// <param name="produto">O produto</param>
        /// <param name="deposito">O deposito </param>
        /// <returns>Lista com o estoque</returns>
        public List<Estoque> ListarLotes(Produto produto, Deposito deposito)
        {
            return _IEstoqueAdo.ListarLotes(produto, deposito);
        }

        /// <summary>
        /// Lista os itens de um estoque 
        /// </summary>
        /// <param name="empresa">Empresa dona do estoque</param>
        /// <param name="deposito">O deposito</param>
        /// <param name="carga">O tipo de carga</param>
        /// <returns>Lista com o estoque</returns>
        public List<Estoque> Listar(Empresa empresa, Deposito deposito, CargaBusca carga)
        {
            // Carrega os dados no Banco de dados
            List<Estoque> lista = _IEstoqueAdo.Listar(empresa, deposito, carga);
            // Same enrichment as the product listing: two extra loads per balance line, product at
            // Completa depth.
            if (carga == CargaBusca.Completa)
            {
                foreach (var item in lista)
                {
                    item.Deposito = new DepositoDal(_Conexao).Carregar(item.Deposito.Id);
                    item.Produto = new ProdutoDal(_Conexao).Carregar(item.Produto.Id, CargaBusca.Completa);
                }
            }
            //Retona a lista
            return lista;
        }
    }
}
