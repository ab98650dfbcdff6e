/*
 * Stores, loads and lists supplier-return items in PostgreSQL, and lists NF-e note items that a
 * return item can point to, with the quantity already returned against each. Salvar sends the item
 * to the sp_devolucaofornecedoritem stored procedure and copies the key it returns back into the
 * item. Excluir, Carregar and Listar run plain SQL on devolucaofornecedoritem and build items
 * through DataReaderToClass. The objects linked to an item hold only their ids unless Listar runs
 * in Grade mode. BloquearSaldos takes transaction-scoped advisory locks keyed by note item, so two
 * transactions that lock the same note item wait on each other until the first one ends.
 */
using Lorlaren.Core.Dal.Ado.Interfaces;
using Lorlaren.Core.Model;
using Npgsql;
using NpgsqlTypes;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;
using Lorlaren.Tools;

namespace Lorlaren.Core.Dal.Ado.Postgresql
{
    internal sealed class DevolucaoFornecedorItemAdoPg : ClasseAdoPg, IDevolucaoFornecedorItemAdo
    {
        public DevolucaoFornecedorItemAdoPg(Conexao conexao)
            : base(conexao)
        {

        }

        /// <summary>
        /// Inserts or updates one item through the stored procedure. item.DevolucaoFornecedor and
        /// item.Produto must not be null, because their Id is read directly. DfeItemEntrada may be
        /// null.
        /// </summary>
        public void Salvar(DevolucaoFornecedorItem item)
        {
            using (var cmd = _Conexao.GetCommand("sp_devolucaofornecedoritem"))
            {
                cmd.CommandType = CommandType.StoredProcedure;

                cmd.Parameters.AddWithValue("_devolucaofornecedoritem_id", NpgsqlDbType.Bigint, item.Id);
                cmd.Parameters.AddWithValue("_devolucaofornecedor_id", NpgsqlDbType.Bigint, item.DevolucaoFornecedor.Id);
                cmd.Parameters.AddWithValue("_produto_id", NpgsqlDbType.Bigint, item.Produto.Id);
                // A missing note item, or one whose Id is zero or negative, is sent as SQL NULL
                // rather than 0. For example, DfeItemEntrada = null gives DBNull.Value, and Id =
                // 57 gives 57.
                cmd.Parameters.AddWithValue("_dfeitem_id", NpgsqlDbType.Bigint, item.DfeItemEntrada?.Id > 0 ? (object)item.DfeItemEntrada.Id : DBNull.Value);
                // The access key is passed through Funcoes.OnlyNumber before it is stored, so the
                // column holds whatever that helper returns for item.ChaveAcesso.
                cmd.Parameters.AddWithValue("_devolucaofornecedoritem_chaveacesso", NpgsqlDbType.Varchar, Funcoes.OnlyNumber(item.ChaveAcesso, false, false));
                cmd.Parameters.AddWithValue("_devolucaofornecedoritem_quantidade", NpgsqlDbType.Numeric, item.Quantidade);
                cmd.Parameters.AddWithValue("_devolucaofornecedoritem_valorunitario", NpgsqlDbType.Numeric, item.ValorUnitario);
                // The enum is converted to its integer value and sent typed as Smallint, which is
                // the same width DataReaderToClass reads back with short.Parse.
                cmd.Parameters.AddWithValue("_devolucaofornecedoritem_tipo", NpgsqlDbType.Smallint, Convert.ToInt32(item.Tipo));
                // An output parameter carries the key that the procedure reports. It must be
                // declared before Execute so that its Value can be read afterwards.
                cmd.Parameters.Add("_id", NpgsqlDbType.Bigint);
                cmd.Parameters["_id"].Direction = ParameterDirection.Output;

                _Conexao.Execute(cmd);

                // The returned key replaces item.Id, and the current item.Id is given to
                // StrToLongDef as the fallback. A caller can therefore read the new key from the
                // same object after saving.
                item.Id = Funcoes.StrToLongDef(cmd.Parameters["_id"].Value.ToString(), item.Id);
            }
        }

        public void Excluir(long id)
        {
            using (var cmd = _Conexao.GetCommand("delete from devolucaofornecedoritem where devolucaofornecedoritem_id = @devolucaofornecedoritem_id"))
            {
                cmd.Parameters.AddWithValue("devolucaofornecedoritem_id", NpgsqlDbType.Bigint, id);

                _Conexao.Execute(cmd);
            }
        }

        /// <summary>
        /// Returns the single item with this key, or null when no row matches. Its related objects
        /// carry only their ids.
        /// </summary>
        public DevolucaoFornecedorItem Carregar(long id)
        {
            using (var cmd = _Conexao.GetCommand("select * from devolucaofornecedoritem where devolucaofornecedoritem_id = @devolucaofornecedoritem_id"))
            {
                cmd.Parameters.AddWithValue("devolucaofornecedoritem_id", NpgsqlDbType.Bigint, id);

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
        /// Lists items ordered by their key. A null return or product, or one whose Id is not
        /// positive, adds no filter, so passing both as null lists every item.
        /// </summary>
        public List<DevolucaoFornecedorItem> Listar(DevolucaoFornecedor devolucao, Produto produto, CargaBusca carga)
        {
            var sql = new StringBuilder();

            sql.AppendLine("select devolucaofornecedoritem.* from devolucaofornecedoritem");

            // Grade mode replaces the plain select with one that joins produto and unidademedida.
            // Because these are inner joins, an item whose product or unit row is missing is left
            // out of the result.
            if (carga == CargaBusca.Grade)
            {
                sql.Clear();

                sql.AppendLine("select devolucaofornecedoritem.*, produto.produto_nome, produto.unidademedida_id, unidademedida.unidademedida_sigla");
                sql.AppendLine("from devolucaofornecedoritem");
                sql.AppendLine("inner join produto       on produto.produto_id             = devolucaofornecedoritem.produto_id");
                sql.AppendLine("inner join unidademedida on unidademedida.unidademedida_id = produto.unidademedida_id");
            }

            // The always-true condition lets each optional filter below begin with "and" whether
            // or not an earlier filter was added.
            sql.AppendLine("where 1 = 1");

            if (devolucao?.Id > 0)
            {
                sql.AppendLine("and devolucaofornecedoritem.devolucaofornecedor_id = @devolucaofornecedor_id");
            }

            if (produto?.Id > 0)
            {
                sql.AppendLine("and devolucaofornecedoritem.produto_id = @produto_id");
            }

            sql.AppendLine("order by devolucaofornecedoritem.devolucaofornecedoritem_id");

            var lista = new List<DevolucaoFornecedorItem>();

            using (var cmd = _Conexao.GetCommand(sql.ToString()))
            {
                // Each parameter is added under exactly the same condition that added its
                // placeholder to the SQL, so the text and the parameters stay in step.
                if (devolucao?.Id > 0)
                {
                    cmd.Parameters.AddWithValue("devolucaofornecedor_id", NpgsqlDbType.Bigint, devolucao.Id);
                }

                if (produto?.Id > 0)
                {
                    cmd.Parameters.AddWithValue("produto_id", NpgsqlDbType.Bigint, produto.Id);
                }

                using (var reader = _Conexao.ExecuteReader(cmd))
                {
                    while (reader.Read())
                    {
                        var item = DataReaderToClass(reader);

                        // Only in Grade mode does the row contain produto_nome and the unit
                        // columns. The stub Produto created by DataReaderToClass is filled in from
                        // them.
                        if (carga == CargaBusca.Grade)
                        {
                            item.Produto.Nome = reader["produto_nome"].ToString();
                            item.Produto.UnidadeMedida = new UnidadeMedida
                            {
                                Id = int.Parse(reader["unidademedida_id"].ToString()),
                                Sigla = reader["unidademedida_sigla"].ToString()
                            };
                        }

                        lista.Add(item);
                    }
                }
            }

            return lista;
        }

        /// <summary>
        /// Lists NF-e note items from dfe_item that match the optional product, issuer and
        /// note-item filters, newest note first and then by item number. Each entry carries the
        /// quantity and unit price converted by the purchase conversion factor, together with the
        /// quantity already returned.
        /// </summary>
        public List<DevolucaoFornecedorEntrada> ListarEntradas(Produto produto, Pessoa fornecedor, long? idDfeItem, long idDevolucaoIgnorar)
        {
            var sql = new StringBuilder();

            sql.AppendLine("select dfe.dfe_id, dfe.empresa_id, dfe.dfe_chaveacesso, dfe.dfe_serie, dfe.dfe_numero, dfe.dfe_datahoraemissao, dfe.pessoa_emitente,");
            sql.AppendLine("pessoa.pessoa_razaosocial, pessoa.pessoa_nomefantasia, pessoa.pessoa_cnpj,");
            sql.AppendLine("dfe_item.produto_id, produto.produto_nome, produto.unidademedida_id, unidademedida.unidademedida_sigla,");
            sql.AppendLine("dfe_item.dfeitem_id, dfe_item.dfeitem_numeroitem, dfe_item.dfeitem_unidademedida, dfe_item.dfeitem_quantidade, dfe_item.dfeitem_valorunitario,");
            // A missing dfe_item_compra row and a conversion of zero both become 1. The division
            // in the mapping below therefore never divides by zero.
            sql.AppendLine("coalesce(nullif(dfe_item_compra.dfeitemcompra_conversao, 0), 1) as conversao,");
            // Adds up the quantities of return items that point to this note item, leaving out
            // cancelled returns and the return whose id is idDevolucaoIgnorar. An id that matches
            // no return leaves none out. When nothing matches, the sum is 0 instead of NULL.
            sql.AppendLine("coalesce((select sum(di.devolucaofornecedoritem_quantidade) from devolucaofornecedoritem di");
            sql.AppendLine("          inner join devolucaofornecedor d on d.devolucaofornecedor_id = di.devolucaofornecedor_id");
            sql.AppendLine("          where di.dfeitem_id = dfe_item.dfeitem_id");
            sql.AppendLine("            and d.devolucaofornecedor_status <> @status_cancelado");
            sql.AppendLine("            and d.devolucaofornecedor_id <> @devolucao_ignorar), 0) as devolvido");
            sql.AppendLine("from dfe_item");
            sql.AppendLine("inner join dfe               on dfe.dfe_id         = dfe_item.dfe_id");
            sql.AppendLine("inner join pessoa            on pessoa.pessoa_id   = dfe.pessoa_emitente");
            sql.AppendLine("inner join produto           on produto.produto_id = dfe_item.produto_id");
            sql.AppendLine("inner join unidademedida     on unidademedida.unidademedida_id = produto.unidademedida_id");
            sql.AppendLine("left  join dfe_item_compra   on dfe_item_compra.dfeitem_id = dfe_item.dfeitem_id");
            // Keeps only model-NFe notes that have dfe_isemissaopropria = 0, are neither cancelled
            // nor denied, and have an access key exactly 44 characters long. A null key counts as
            // length 0 and is excluded.
            sql.AppendLine("where dfe.dfe_isemissaopropria = 0");
            sql.AppendLine("and dfe.dfe_modelo = @dfe_modelo");
            sql.AppendLine("and dfe.dfe_status not in (@dfe_cancelado, @dfe_denegado)");
            sql.AppendLine("and length(coalesce(dfe.dfe_chaveacesso, '')) = 44");

            if (produto?.Id > 0)
            {
                sql.AppendLine("and dfe_item.produto_id = @produto_id");
            }

            if (fornecedor?.Id > 0)
            {
                sql.AppendLine("and dfe.pessoa_emitente = @pessoa_id");
            }
            // A null idDfeItem adds no filter. Any value that is present, including 0, filters on
            // that exact note item.
            if (idDfeItem.HasValue)
            {
                sql.AppendLine("and dfe_item.dfeitem_id = @dfeitem_id");
            }

            sql.AppendLine("order by dfe.dfe_datahoraemissao desc, dfe.dfe_id desc, dfe_item.dfeitem_numeroitem");

            var lista = new List<DevolucaoFornecedorEntrada>();

            using (var cmd = _Conexao.GetCommand(sql.ToString()))
            {
                // These five parameters are added unconditionally because the select list and the
                // where clause above always use them.
                cmd.Parameters.AddWithValue("status_cancelado", NpgsqlDbType.Smallint, Convert.ToInt32(StatusDevolucaoFornecedor.Cancelado));
                cmd.Parameters.AddWithValue("devolucao_ignorar", NpgsqlDbType.Bigint, idDevolucaoIgnorar);
                cmd.Parameters.AddWithValue("dfe_modelo", NpgsqlDbType.Smallint, Convert.ToInt32(DfeModelo.NFe));
                cmd.Parameters.AddWithValue("dfe_cancelado", NpgsqlDbType.Smallint, Convert.ToInt32(DfeStatus.Cancelado));
                cmd.Parameters.AddWithValue("dfe_denegado", NpgsqlDbType.Smallint, Convert.ToInt32(DfeStatus.Denegado));

                if (produto?.Id > 0)
                {
                    cmd.Parameters.AddWithValue("produto_id", NpgsqlDbType.Bigint, produto.Id);
                }

                if (fornecedor?.Id > 0)
                {
                    cmd.Parameters.AddWithValue("pessoa_id", NpgsqlDbType.Bigint, fornecedor.Id);
                }
                if (idDfeItem.HasValue)
                {
                    cmd.Parameters.AddWithValue("dfeitem_id", NpgsqlDbType.Bigint, idDfeItem.Value);
                }

                using (var reader = _Conexao.ExecuteReader(cmd))
                {
                    while (reader.Read())
                    {
                        // The factor read here turns note units into the product's unit. For
                        // example, 2 units at 60.00 with conversao 12 give Quantidade 24 and
                        // ValorUnitario 5.000000. QuantidadeNota stays 2.
                        var conversao = Convert.ToDecimal(reader["conversao"]);
                        var quantidadeNota = Convert.ToDecimal(reader["dfeitem_quantidade"]);

                        // DataEmissao is converted with ToLocalTime. QuantidadeDevolvida is copied
                        // as summed, so comparing it with Quantidade is left to the caller.
                        lista.Add(new DevolucaoFornecedorEntrada
                        {
                            IdDfe = long.Parse(reader["dfe_id"].ToString()),
                            IdEmpresa = int.Parse(reader["empresa_id"].ToString()),
                            IdDfeItem = long.Parse(reader["dfeitem_id"].ToString()),
                            ChaveAcesso = reader["dfe_chaveacesso"].ToString(),
                            Serie = int.Parse(reader["dfe_serie"].ToString()),
                            Numero = long.Parse(reader["dfe_numero"].ToString()),
                            DataEmissao = Convert.ToDateTime(reader["dfe_datahoraemissao"]).ToLocalTime(),
                            Emitente = new Pessoa
                            {
                                Id = long.Parse(reader["pessoa_emitente"].ToString()),
                                RazaoSocial = reader["pessoa_razaosocial"].ToString(),
                                NomeFantasia = reader["pessoa_nomefantasia"].ToString(),
                                Cnpj = reader["pessoa_cnpj"].ToString()
                            },
                            Produto = new Produto
                            {
                                Id = long.Parse(reader["produto_id"].ToString()),
                                Nome = reader["produto_nome"].ToString(),
                                UnidadeMedida = new UnidadeMedida
                                {
                                    Id = int.Parse(reader["unidademedida_id"].ToString()),
                                    Sigla = reader["unidademedida_sigla"].ToString()
                                }
                            },
                            NumeroItem = int.Parse(reader["dfeitem_numeroitem"].ToString()),
                            UnidadeMedidaNota = reader["dfeitem_unidademedida"].ToString(),
                            QuantidadeNota = quantidadeNota,
                            Quantidade = Math.Round(quantidadeNota * conversao, 4),
                            ValorUnitario = Math.Round(Convert.ToDecimal(reader["dfeitem_valorunitario"]) / conversao, 6),
                            QuantidadeDevolvida = Convert.ToDecimal(reader["devolvido"])
                        });
                    }
                }
            }

            return lista;
        }

        /// <summary>
        /// Takes one pg_advisory_xact_lock for each note-item id. The call waits while another
        /// transaction holds the same lock, and the lock is released only when the current
        /// transaction ends. A null list takes no locks.
        /// </summary>
        public void BloquearSaldos(List<long> idsDfeItem)
        {
            // Distinct avoids locking the same id twice. Ascending order makes transactions that
            // lock overlapping sets take their shared locks in the same sequence.
            foreach (var idDfeItem in (idsDfeItem ?? new List<long>()).Distinct().OrderBy(x => x).ToList())
            {
                using (var cmd = _Conexao.GetCommand("select pg_advisory_xact_lock(@tipo, @id)"))
                {
                    // The fixed first key separates these locks from other advisory locks that use
                    // the same second key.
                    cmd.Parameters.AddWithValue("tipo", NpgsqlDbType.Integer, 1850001);
                    // The lock key is a 32-bit integer, so the id is reduced modulo int.MaxValue.
                    // Ids that differ by a multiple of it share a lock. For example, 2147483650
                    // and 3 both map to 3.
                    cmd.Parameters.AddWithValue("id", NpgsqlDbType.Integer, (int)(idDfeItem % int.MaxValue));

                    _Conexao.Execute(cmd);
                }
            }
        }

        /// <summary>
        /// Builds an item from the current row, giving DevolucaoFornecedor, Produto and
        /// DfeItemEntrada only their Id. A NULL dfeitem_id gives DfeItemEntrada = null. The row
        /// must contain every devolucaofornecedoritem column, which both Carregar and Listar
        /// select.
        /// </summary>
        DevolucaoFornecedorItem DataReaderToClass(DbDataReader reader)
        {
            var item = new DevolucaoFornecedorItem
            {
                Id = long.Parse(reader["devolucaofornecedoritem_id"].ToString()),
                DevolucaoFornecedor = new DevolucaoFornecedor
                {
                    Id = long.Parse(reader["devolucaofornecedor_id"].ToString())
                },
                Produto = new Produto
                {
                    Id = long.Parse(reader["produto_id"].ToString())
                },
                DfeItemEntrada = reader["dfeitem_id"] is DBNull ? null : new DfeItem
                {
                    Id = long.Parse(reader["dfeitem_id"].ToString())
                },
                ChaveAcesso = reader["devolucaofornecedoritem_chaveacesso"].ToString(),
                Quantidade = Convert.ToDecimal(reader["devolucaofornecedoritem_quantidade"]),
                ValorUnitario = Convert.ToDecimal(reader["devolucaofornecedoritem_valorunitario"]),
                Tipo = (TipoItemDevolucaoFornecedor)short.Parse(reader["devolucaofornecedoritem_tipo"].ToString())
            };

            return item;
        }
    }
}
