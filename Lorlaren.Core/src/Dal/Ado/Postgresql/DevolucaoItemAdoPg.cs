/*
 * Stores, loads and lists the items of sales returns in PostgreSQL. Salvar goes through the
 * sp_devolucaoitem stored procedure and writes the returned key back into the item, while Excluir,
 * Carregar and Listar use SQL on devolucaoitem. Listar builds its SQL from whichever filters are
 * set and adds the matching parameters under the same conditions. In Grade mode it joins the
 * return, sale, product and depot, and lets DevolucaoAdoPg map the return columns from the same
 * row. DataReaderToClass maps a row into an item whose linked objects carry only their keys.
 */
using Lorlaren.Core.Dal.Ado.Interfaces;
using Lorlaren.Core.Model;
using Npgsql;
using NpgsqlTypes;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Text;
using Lorlaren.Tools;

namespace Lorlaren.Core.Dal.Ado.Postgresql
{
    internal sealed class DevolucaoItemAdoPg : ClasseAdoPg, IDevolucaoItemAdo
    {
        public DevolucaoItemAdoPg(Conexao conexao)
            : base(conexao)
        {

        }

        /// <summary>
        /// Inserts or updates one item. item.Devolucao, item.VendaItem, item.VendaItem.Venda and
        /// item.Produto must not be null. The company sent is the one on the return.
        /// </summary>
        public void Salvar(DevolucaoItem item)
        {
            using (var cmd = _Conexao.GetCommand("sp_devolucaoitem"))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("_devolucaoitem_id", NpgsqlDbType.Bigint, item.Id);
                cmd.Parameters.AddWithValue("_empresa_id", NpgsqlDbType.Integer, item.Devolucao.IdEmpresa);
                cmd.Parameters.AddWithValue("_devolucao_id", NpgsqlDbType.Bigint, item.Devolucao.Id);
                cmd.Parameters.AddWithValue("_venda_id", NpgsqlDbType.Bigint, item.VendaItem.Venda.Id);
                cmd.Parameters.AddWithValue("_vendaitem_id", NpgsqlDbType.Bigint, item.VendaItem.Id);
                cmd.Parameters.AddWithValue("_produto_id", NpgsqlDbType.Bigint, item.Produto.Id);
                cmd.Parameters.AddWithValue("_devolucaoitem_lote", NpgsqlDbType.Varchar, item.Lote);
                // A null depot, or one whose Id is not positive, is stored as SQL NULL.
                // DataReaderToClass then turns that NULL back into a null Deposito.
                cmd.Parameters.AddWithValue("_deposito_id", NpgsqlDbType.Integer, item.Deposito?.Id > 0 ? item.Deposito.Id : (object)DBNull.Value);
                cmd.Parameters.AddWithValue("_devolucaoitem_tipo", NpgsqlDbType.Smallint, Convert.ToInt32(item.Tipo));
                cmd.Parameters.AddWithValue("_devolucaoitem_quantidade", NpgsqlDbType.Numeric, item.Quantidade);
                cmd.Parameters.AddWithValue("_devolucaoitem_valorunitario", NpgsqlDbType.Numeric, item.ValorUnitario);
                cmd.Parameters.AddWithValue("_devolucaoitem_total", NpgsqlDbType.Numeric, item.Total);
                cmd.Parameters.Add("_id", NpgsqlDbType.Bigint);
                cmd.Parameters["_id"].Direction = ParameterDirection.Output;

                _Conexao.Execute(cmd);

                // The key reported in _id replaces item.Id, and the current item.Id is given to
                // StrToLongDef as the fallback.
                item.Id = Funcoes.StrToLongDef(cmd.Parameters["_id"].Value.ToString(), item.Id);
            }
        }

        public void Excluir(long id)
        {
            using (var cmd = _Conexao.GetCommand("delete from devolucaoitem where devolucaoitem_id = @devolucaoitem_id"))
            {
                cmd.Parameters.AddWithValue("devolucaoitem_id", NpgsqlDbType.Bigint, id);

                _Conexao.Execute(cmd);
            }
        }

        /// <summary>
        /// Returns the item with this key, or null when no row matches.
        /// </summary>
        public DevolucaoItem Carregar(long id)
        {
            using (var cmd = _Conexao.GetCommand("select * from devolucaoitem where devolucaoitem_id = @devolucaoitem_id"))
            {
                cmd.Parameters.AddWithValue("devolucaoitem_id", NpgsqlDbType.Bigint, id);

                using (var reader = _Conexao.ExecuteReader(cmd))
                {
                    if (reader.Read())
                    {
                        return DataReaderToClass(reader);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Lists return items for any combination of filters. A filter is ignored when its object
        /// is null, its Id is not positive, or the lot is judged empty by Funcoes.IsNull.
        /// </summary>
        public List<DevolucaoItem> Listar(Devolucao devolucao, Empresa empresa, Venda venda, VendaItem vendaItem, Pessoa comissionado, Produto produto, string lote, Deposito deposito, CargaBusca carga)
        {
            var stbSql = new StringBuilder();

            stbSql.AppendLine("select * from devolucaoitem");

            if (carga == CargaBusca.Grade)
            {
                stbSql.Clear();

                stbSql.AppendLine("select devolucaoitem.*, devolucao.*, venda.venda_datahora,");
                stbSql.AppendLine("produto.produto_nome, deposito.deposito_nome from devolucaoitem");
                stbSql.AppendLine("inner join devolucao on devolucao.empresa_id = devolucaoitem.empresa_id and devolucao.devolucao_id = devolucaoitem.devolucao_id");
                stbSql.AppendLine("inner join produto on produto.produto_id = devolucaoitem.produto_id");
                stbSql.AppendLine("left join deposito on deposito.deposito_id = devolucaoitem.deposito_id");
            }

            // The venda join is added whenever Grade needs venda_datahora or a commission filter
            // is given. The exists check sits in the join condition, so an item is kept only when
            // its sale has a vendacomissionado row for that person.
            if (carga == CargaBusca.Grade || comissionado?.Id > 0)
            {
                stbSql.AppendLine("inner join venda on venda.empresa_id = devolucaoitem.empresa_id and venda.venda_id = devolucaoitem.venda_id");

                if (comissionado?.Id > 0)
                {
                    stbSql.AppendLine("and exists(");
                    stbSql.AppendLine("    select from vendacomissionado comis");
                    stbSql.AppendLine("    where comis.empresa_id = venda.empresa_id and comis.venda_id = venda.venda_id");
                    stbSql.AppendLine("    and comis.pessoa_id = @pessoa_comissionado  limit 1");
                    stbSql.AppendLine(")");
                }
            }

            stbSql.AppendLine("where 1 = 1");

            // A sale item is enough to pick the rows, so when it is set, the return, sale,
            // company, product and lot filters are skipped. The commission and depot filters still
            // apply.
            if (vendaItem?.Id > 0)
            {
                stbSql.AppendLine("and devolucaoitem.vendaitem_id = @vendaitem_id");
            }
            else
            {
                if (devolucao?.Id > 0)
                {
                    // Returns and sales are keyed by company plus id, so each filter matches both
                    // columns. Without the company, the same id could match rows of another
                    // company.
                    stbSql.AppendLine("and devolucaoitem.empresa_id = @empresadevolucao and devolucaoitem.devolucao_id = @devolucao_id");
                }

                if (venda?.Id > 0)
                {
                    stbSql.AppendLine("and devolucaoitem.empresa_id = @empresavenda and devolucaoitem.venda_id = @venda_id");
                }

                if (empresa?.Id > 0)
                {
                    stbSql.AppendLine("and devolucaoitem.empresa_id = @empresa_id");
                }

                if (produto?.Id > 0)
                {
                    stbSql.AppendLine("and devolucaoitem.produto_id = @produto_id");
                }

                if (!Funcoes.IsNull(lote))
                {
                    stbSql.AppendLine("and devolucaoitem.devolucaoitem_lote = @devolucaoitem_lote");
                }
            }

            if (deposito?.Id > 0)
            {
                stbSql.AppendLine("and devolucaoitem.deposito_id = @deposito_id");
            }

            var lista = new List<DevolucaoItem>();

            using (var cmd = _Conexao.GetCommand(stbSql.ToString()))
            {
                if (vendaItem?.Id > 0)
                {
                    cmd.Parameters.AddWithValue("vendaitem_id", NpgsqlDbType.Bigint, vendaItem.Id);

                    // The commission parameter is added in both branches because the join that
                    // uses it does not depend on the sale-item choice.
                    if (comissionado?.Id > 0)
                    {
                        cmd.Parameters.AddWithValue("pessoa_comissionado", NpgsqlDbType.Bigint, comissionado.Id);
                    }
                }
                else
                {
                    if (comissionado?.Id > 0)
                    {
                        cmd.Parameters.AddWithValue("pessoa_comissionado", NpgsqlDbType.Bigint, comissionado.Id);
                    }

                    if (devolucao?.Id > 0)
                    {
                        // A return filter without its company id fails here, before the query is
                        // run, instead of silently matching no rows. The same check is made for a
                        // sale filter just below.
                        if (devolucao.IdEmpresa == 0)
                        {
                            throw new ArgumentException("Id da Empresa da devolução não informado em Listar de DevolucaoItemAdoPg");
                        }

                        cmd.Parameters.AddWithValue("empresadevolucao", NpgsqlDbType.Integer, devolucao.IdEmpresa);
                        cmd.Parameters.AddWithValue("devolucao_id", NpgsqlDbType.Bigint, devolucao.Id);
                    }

                    if (venda?.Id > 0)
                    {
                        if (venda.IdEmpresa == 0)
                        {
                            throw new ArgumentException("Id da Empresa da devolução não informado em Listar de DevolucaoItemAdoPg");
                        }

                        cmd.Parameters.AddWithValue("empresavenda", NpgsqlDbType.Integer, venda.IdEmpresa);
                        cmd.Parameters.AddWithValue("venda_id", NpgsqlDbType.Bigint, venda.Id);
                    }

                    if (empresa?.Id > 0)
                    {
                        cmd.Parameters.AddWithValue("empresa_id", NpgsqlDbType.Integer, empresa.Id);
                    }

                    if (produto?.Id > 0)
                    {
                        cmd.Parameters.AddWithValue("produto_id", NpgsqlDbType.Bigint, produto.Id);
                    }

                    if (!Funcoes.IsNull(lote))
                    {
                        cmd.Parameters.AddWithValue("devolucaoitem_lote", NpgsqlDbType.Varchar, lote);
                    }
                }

                if (deposito?.Id > 0)
                {
                    cmd.Parameters.AddWithValue("deposito_id", NpgsqlDbType.Integer, deposito.Id);
                }

                using (var reader = _Conexao.ExecuteReader(cmd))
                {
                    while (reader.Read())
                    {
                        var item = DataReaderToClass(reader);

                        // Grade rows contain devolucao.* as well. The same reader is passed to
                        // DevolucaoAdoPg, built on _ConexaoOrigem, which replaces the stub
                        // Devolucao with a fully mapped one.
                        if (carga == CargaBusca.Grade)
                        {
                            item.Devolucao = new DevolucaoAdoPg(_ConexaoOrigem).DataReaderToClass(reader);
                            item.VendaItem.Venda.DataHora = Convert.ToDateTime(reader["venda_datahora"]).ToLocalTime();
                            item.Produto.Nome = reader["produto_nome"].ToString();

                            // The depot is joined with a left join, so its name is read only when
                            // the item actually has a depot.
                            if (item.Deposito?.Id > 0)
                            {
                                item.Deposito.Nome = reader["deposito_nome"].ToString();
                            }
                        }

                        lista.Add(item);
                    }
                }
            }

            return lista;
        }

        /// <summary>
        /// Builds an item from the current row. The table keeps a single empresa_id and a single
        /// produto_id, so both are reused: empresa_id for the return and the sale, and produto_id
        /// for the sale item and the item itself. Lot and depot become null when their text is
        /// judged empty by Funcoes.IsNull, and a NULL column reads as an empty string through
        /// ToString().
        /// </summary>
        DevolucaoItem DataReaderToClass(DbDataReader reader)
        {
            var item = new DevolucaoItem
            {
                Id = long.Parse(reader["devolucaoitem_id"].ToString()),
                Devolucao = new Devolucao
                {
                    IdEmpresa = int.Parse(reader["empresa_id"].ToString()),
                    Id = long.Parse(reader["devolucao_id"].ToString())
                },
                VendaItem = new VendaItem
                {
                    Id = long.Parse(reader["vendaitem_id"].ToString()),
                    Venda = new Venda
                    {
                        IdEmpresa = int.Parse(reader["empresa_id"].ToString()),
                        Id = long.Parse(reader["venda_id"].ToString())
                    },
                    Produto = new Produto
                    {
                        Id = long.Parse(reader["produto_id"].ToString())
                    }
                },
                Produto = new Produto
                {
                    Id = long.Parse(reader["produto_id"].ToString())
                },
                Lote = Funcoes.IsNull(reader["devolucaoitem_lote"].ToString()) ? null : reader["devolucaoitem_lote"].ToString(),
                Deposito = Funcoes.IsNull(reader["deposito_id"].ToString()) ? null : (new Deposito { Id = int.Parse(reader["deposito_id"].ToString()) }),
                Tipo = (TipoDevolucaoItem)int.Parse(reader["devolucaoitem_tipo"].ToString()),
                Quantidade = decimal.Parse(reader["devolucaoitem_quantidade"].ToString()),
                ValorUnitario = decimal.Parse(reader["devolucaoitem_valorunitario"].ToString())
            };

            return item;
        }
    }
}
