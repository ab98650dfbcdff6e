/*
 * Persists bonificacao items, each linking a bonificacao to a product, a deposit, a lot, a
 * quantity and a unit value. Salvar goes through the sp_bonificacao_item procedure and takes back
 * the generated key, while Excluir and Carregar work by the item's own id. Listar filters by
 * parent, product and lot; a grade load also joins the product and deposit tables to add their
 * names. Every read maps rows through DataReader2Class, which sets only the ids of the related
 * objects.
 */
using Npgsql;
using NpgsqlTypes;
using Lorlaren.Core.Model;
using System.Collections.Generic;
using System.Data;
using System.Text;
using Lorlaren.Tools;

namespace Lorlaren.Core.Dal.Ado.Postgresql
{
    internal sealed class BonificacaoItemAdoPg : ClasseAdoPg, IBonificacaoItemAdo
    {
        public BonificacaoItemAdoPg(Conexao conexao) : base(conexao)
        {
        }
        /// <summary>
        /// Bonificacao, Produto and Deposito must all be set, since their Ids are sent. The
        /// parent's current Id is used as is, so the item is linked to whatever key that
        /// Bonificacao object holds at this point, such as one set by BonificacaoAdoPg.Salvar.
        /// </summary>
        public void Salvar(BonificacaoItem item)
        {
            using (NpgsqlCommand _Cmd = _Conexao.GetCommand("sp_bonificacao_item"))
            {
                _Cmd.CommandType = CommandType.StoredProcedure;
                _Cmd.Parameters.AddWithValue("_bonificacaoitem_id", NpgsqlDbType.Bigint, item.Id);
                _Cmd.Parameters.AddWithValue("_bonificacao_id", NpgsqlDbType.Bigint, item.Bonificacao.Id);
                _Cmd.Parameters.AddWithValue("_produto_id", NpgsqlDbType.Bigint, item.Produto.Id);
                _Cmd.Parameters.AddWithValue("_deposito_id", NpgsqlDbType.Integer, item.Deposito.Id);
                _Cmd.Parameters.AddWithValue("_bonificacaoitem_lote", NpgsqlDbType.Varchar, item.Lote);
                // Quantity and unit value go as Numeric, so their decimal values are sent without
                // a floating-point conversion.
                _Cmd.Parameters.AddWithValue("_bonificacaoitem_quantidade", NpgsqlDbType.Numeric, item.Quantidade);
                _Cmd.Parameters.AddWithValue("_bonificacaoitem_valorunitario", NpgsqlDbType.Numeric, item.ValorUnitario);

                // The output key works as in BonificacaoAdoPg.Salvar: it is read after Execute,
                // with the current Id passed as the default.
                _Cmd.Parameters.Add("_id", NpgsqlDbType.Bigint);
                _Cmd.Parameters["_id"].Direction = ParameterDirection.Output;

                _Conexao.Execute(_Cmd);

                item.Id = Funcoes.StrToLongDef(_Cmd.Parameters["_id"].Value.ToString(), item.Id);
            }
        }
        public void Excluir(long id)
        {
            using (NpgsqlCommand _Cmd = _Conexao.GetCommand("delete from bonificacao_item where bonificacaoitem_id = @bonificacaoitem_id"))
            {
                _Cmd.Parameters.AddWithValue("bonificacaoitem_id", NpgsqlDbType.Bigint, id);
                _Conexao.Execute(_Cmd);
            }
        }
        /// <summary>
        /// Returns null when no item has the id; otherwise only the first row is mapped.
        /// </summary>
        public BonificacaoItem Carregar(long id)
        {
            using (NpgsqlCommand _Cmd = _Conexao.GetCommand("select * from bonificacao_item where bonificacaoitem_id = @bonificacaoitem_id"))
            {
                _Cmd.Parameters.AddWithValue("bonificacaoitem_id", NpgsqlDbType.Bigint, id);
                using (NpgsqlDataReader _Reader = _Conexao.ExecuteReader(_Cmd))
                {
                    if (_Reader.Read())
                    {
                        return DataReader2Class(_Reader);
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// A null reference or an Id of zero or less for bonificacao or produto skips that filter,
        /// and the lot filter applies only when lote.IsNotNull() is true. With no filters, every
        /// item is returned.
        /// </summary>
        public List<BonificacaoItem> Listar(Bonificacao bonificacao, Produto produto, string lote, CargaBusca carga)
        {
            StringBuilder _Sql = new StringBuilder();
            List<BonificacaoItem> _Itens = new List<BonificacaoItem>();

            _Sql.AppendLine("select * from bonificacao_item");

            // The grade load uses inner joins, so an item whose bonificacao, product or deposit
            // row is missing is left out of the result.
            if (carga == CargaBusca.Grade)
            {
                _Sql.Clear();
                _Sql.AppendLine("select bonificacao_item.*, produto.produto_nome, produto.produto_custo_precocompra,");
                _Sql.AppendLine("deposito.deposito_nome from bonificacao_item");
                _Sql.AppendLine("inner join bonificacao on bonificacao.bonificacao_id = bonificacao_item.bonificacao_id");
                _Sql.AppendLine("inner join produto     on produto.produto_id = bonificacao_item.produto_id");
                _Sql.AppendLine("inner join deposito    on deposito.deposito_id = bonificacao_item.deposito_id");
            }

            // The always-true condition lets each optional filter below start with "and",
            // whichever of them are present.
            _Sql.AppendLine("where 1 = 1");

            if (bonificacao?.Id > 0)
            {
                _Sql.AppendLine("and bonificacao_item.bonificacao_id = @bonificacao_id");
            }
            if (produto?.Id > 0)
            {
                _Sql.AppendLine("and bonificacao_item.produto_id = @produto_id");
            }
            if (lote.IsNotNull())
            {
                _Sql.AppendLine("and bonificacao_item.bonificacaoitem_lote = @bonificacaoitem_lote");
            }
            // Parameters are added under the same conditions that added their placeholders to the
            // text above.
            using (NpgsqlCommand _Cmd = _Conexao.GetCommand(_Sql.ToString()))
            {
                if (bonificacao?.Id > 0)
                {
                    _Cmd.Parameters.AddWithValue("bonificacao_id", NpgsqlDbType.Bigint, bonificacao.Id);
                }
                if (produto?.Id > 0)
                {
                    _Cmd.Parameters.AddWithValue("produto_id", NpgsqlDbType.Bigint, produto.Id);
                }
                if (lote.IsNotNull())
                {
                    _Cmd.Parameters.AddWithValue("bonificacaoitem_lote", NpgsqlDbType.Varchar, lote);
                }

                using (NpgsqlDataReader _Reader = _Conexao.ExecuteReader(_Cmd))
                {
                    while (_Reader.Read())
                    {
                        BonificacaoItem _Item = DataReader2Class(_Reader);
                        // produto_nome and deposito_nome exist only in the grade query, so they
                        // are read only here.
                        if (carga == CargaBusca.Grade)
                        {
                            _Item.Produto.Nome  = _Reader["produto_nome"].ToString();
                            _Item.Deposito.Nome = _Reader["deposito_nome"].ToString();
                        }
                        _Itens.Add(_Item);
                    }
                }
            }
            return _Itens;
        }
        /// <summary>
        /// Builds the item from its own columns; Bonificacao, Produto and Deposito get just their
        /// Ids, and quantity and value are parsed from their text as decimals.
        /// </summary>
        private BonificacaoItem DataReader2Class(NpgsqlDataReader reader)
        {
            BonificacaoItem _Item = new BonificacaoItem()
            {
                Id            = long.Parse(reader["bonificacaoitem_id"].ToString()),
                Bonificacao   = new Bonificacao() { Id = long.Parse(reader["bonificacao_id"].ToString()) },
                Produto       = new Produto() { Id = long.Parse(reader["produto_id"].ToString()) },
                Deposito      = new Deposito() { Id = int.Parse(reader["deposito_id"].ToString()) },
                Lote          = reader["bonificacaoitem_lote"].ToString(),
                Quantidade    = decimal.Parse(reader["bonificacaoitem_quantidade"].ToString()),
                ValorUnitario = decimal.Parse(reader["bonificacaoitem_valorunitario"].ToString())
            };
            return _Item;
        }
    }
}
