/*
 * Manages the products placed in a promotion, where each promocaoitem row ties a promotion id and
 * a product id to a promotional value and a flag for selling only with stock on hand. That pair of
 * ids identifies a row: Excluir deletes by both, and Salvar passes both to sp_promocaoitem with no
 * id to read back. Carregar looks up a row by product alone. Listar looks up by promotion and can
 * join produto to fill in the name, final cost, sale price and promotion description for display.
 */
using System;
using System.Collections.Generic;
using Npgsql;
using NpgsqlTypes;
using Lorlaren.Core.Model;
using System.Data.Common;
using System.Text;

namespace Lorlaren.Core.Dal.Ado.Postgresql
{
    internal sealed class PromocaoItemAdoPg : ClasseAdoPg, IPromocaoItemAdo
    {
        #region Construtores

        public PromocaoItemAdoPg(Conexao conexao)
            : base(conexao)
        {

        }

        #endregion

        #region Generic Implementation

        /// <summary>
        /// Both item.Promocao and item.Produto must be set, and SomenteComEstoque is sent as 1 or
        /// 0.
        /// </summary>
        public void Salvar(PromocaoItem item)
        {
            using (NpgsqlCommand cmm = _Conexao.GetCommand("sp_promocaoitem"))
            {
                cmm.CommandType = System.Data.CommandType.StoredProcedure;
                cmm.Parameters.AddWithValue("_promocao_id", NpgsqlDbType.Integer, item.Promocao.Id);
                cmm.Parameters.AddWithValue("_produto_id", NpgsqlDbType.Bigint, item.Produto.Id);
                cmm.Parameters.AddWithValue("_promocaoitem_valor", NpgsqlDbType.Numeric, item.Valor);
                cmm.Parameters.AddWithValue("_promocaoitem_somentecomestoque", NpgsqlDbType.Smallint, Convert.ToInt32(item.SomenteComEstoque));
                _Conexao.Execute(cmm);
            }
        }

        /// <summary>
        /// Deletes the promocaoitem row of that product in item.Promocao only.
        /// </summary>
        public void Excluir(PromocaoItem item)
        {
            using (NpgsqlCommand cmm = _Conexao.GetCommand("delete from promocaoitem where produto_id = @produto_id and promocao_id = @promocao_id"))
            {
                cmm.Parameters.AddWithValue("produto_id", NpgsqlDbType.Bigint, item.Produto.Id);
                cmm.Parameters.AddWithValue("promocao_id", NpgsqlDbType.Integer, item.Promocao.Id);
                _Conexao.Execute(cmm);
            }
        }

        /// <summary>
        /// Filters only by produto_id and keeps the first row read. If the product is in several
        /// promotions, the query does not fix which one comes back, and null is returned when it is
        /// in none.
        /// </summary>
        public PromocaoItem Carregar(Produto produto)
        {
            using (NpgsqlCommand cmm = _Conexao.GetCommand("select * from promocaoitem where produto_id = @produto_id"))
            {
                cmm.Parameters.AddWithValue("produto_id", NpgsqlDbType.Bigint, produto.Id);
                using (NpgsqlDataReader reader = _Conexao.ExecuteReader(cmm))
                {
                    if (reader.Read())
                    {
                        return DataReaderToClass(reader);
                    }
                }
            }
            return null;
        }

        public List<PromocaoItem> Listar(Promocao promocao, CargaBusca carga)
        {
            StringBuilder cmmtxt = new StringBuilder();
            cmmtxt.AppendLine("select * from promocaoitem where promocao_id = @promocao_id");
            // Grade swaps the text for a join with produto, and the inner join drops any item
            // whose product row is missing.
            if(carga == CargaBusca.Grade)
            {
                cmmtxt.Clear();
                cmmtxt.AppendLine("select promocaoitem.*, produto.produto_nome, produto.produto_custo_final, produto.produto_venda_valor, produto.produto_descricaopromocao from promocaoitem");
                cmmtxt.AppendLine("inner join produto on produto.produto_id = promocaoitem.produto_id");
                cmmtxt.AppendLine("where promocaoitem.promocao_id = @promocao_id");
            }
            List<PromocaoItem> lista = new List<PromocaoItem>();
            using (NpgsqlCommand cmm = _Conexao.GetCommand(cmmtxt.ToString()))
            {
                cmm.Parameters.AddWithValue("promocao_id", NpgsqlDbType.Integer, promocao.Id);
                using (NpgsqlDataReader reader = _Conexao.ExecuteReader(cmm))
                {
                    while (reader.Read())
                    {
                        PromocaoItem item = DataReaderToClass(reader);
                        // The four product columns exist only in the Grade query, so they are read
                        // only under the same test. Cost and price go through decimal.Parse, which
                        // throws on NULL.
                        if(carga == CargaBusca.Grade)
                        {
                            item.Produto.Nome = reader["produto_nome"].ToString();
                            item.Produto.CustoFinal = decimal.Parse(reader["produto_custo_final"].ToString());
                            item.Produto.VendaValor = decimal.Parse(reader["produto_venda_valor"].ToString());
                            item.Produto.DescricaoPromocao = reader["produto_descricaopromocao"].ToString();
                        }
                        lista.Add(item);
                    }
                }
            }
            return lista;
        }

        #endregion

        #region Specialized Implementation

        /// <summary>
        /// SomenteComEstoque parses the column as a short and compares it with 1, so any value
        /// other than 1 reads as false and a NULL throws. The Promocao and Produto set here are
        /// objects holding only their ids.
        /// </summary>
        internal PromocaoItem DataReaderToClass(DbDataReader reader)
        {
            var model = new PromocaoItem()
            {
                Promocao = new Promocao() { Id = Int32.Parse(reader["promocao_id"].ToString()) },
                Produto = new Produto() { Id = long.Parse(reader["produto_id"].ToString()) },
                Valor = decimal.Parse(reader["promocaoitem_valor"].ToString()),
                SomenteComEstoque = short.Parse(reader["promocaoitem_somentecomestoque"].ToString()) == 1
            };
            return model;
        }

        #endregion

    }
}
