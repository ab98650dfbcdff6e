/*
 * Persists and queries compra_pedidofatura rows, each tied to a compra_pedido through empresa_id
 * and comprapedido_id and keyed on its own by comprapedidofatura_id. Salvar runs the
 * sp_compra_pedidofatura procedure and copies the returned key back, while Excluir and Carregar
 * work on the single-column key. Listar filters by order and by vencimento range. Grid loads join
 * the order and its supplier to fill display fields, and all rows map through DataReaderToClass.
 */
using NpgsqlTypes;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Text;
using Npgsql;
using Lorlaren.Core.Model;
using Lorlaren.Tools;

namespace Lorlaren.Core.Dal.Ado.Postgresql
{
    internal sealed class CompraPedidoFaturaAdoPg : ClasseAdoPg, ICompraPedidoFaturaAdo
    {
        public CompraPedidoFaturaAdoPg(Conexao conexao) : base(conexao) { }

        /// <summary>
        /// fatura.Pedido must be set, because its company and order keys are read unconditionally
        /// to link the fatura to its order.
        /// </summary>
        public void Salvar(CompraPedidoFatura fatura)
        {
            using (var cmd = _Conexao.GetCommand("sp_compra_pedidofatura"))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("_comprapedidofatura_id", NpgsqlDbType.Bigint, fatura.Id);
                cmd.Parameters.AddWithValue("_empresa_id", NpgsqlDbType.Integer, fatura.Pedido.IdEmpresa);
                cmd.Parameters.AddWithValue("_comprapedido_id", NpgsqlDbType.Bigint, fatura.Pedido.Id);
                cmd.Parameters.AddWithValue("_comprapedidofatura_documento", NpgsqlDbType.Varchar, fatura.Documento);
                cmd.Parameters.AddWithValue("_comprapedidofatura_vencimento", NpgsqlDbType.Date, fatura.Vencimento);
                cmd.Parameters.AddWithValue("_comprapedidofatura_valor", NpgsqlDbType.Numeric, fatura.Valor);
                cmd.Parameters.Add("_id", NpgsqlDbType.Bigint);
                cmd.Parameters["_id"].Direction = ParameterDirection.Output;

                _Conexao.Execute(cmd);
                // The bigint _id output is read as text and converted by Funcoes.StrToLongDef with
                // the current Id as its second argument, and the result replaces fatura.Id.
                fatura.Id = Funcoes.StrToLongDef(cmd.Parameters["_id"].Value.ToString(), fatura.Id);
            }
        }

        public void Excluir(long id)
        {
            // The fatura's own Id is enough to remove it; no company key is part of this filter.
            using (var cmd = _Conexao.GetCommand("delete from compra_pedidofatura where comprapedidofatura_id = @comprapedidofatura_id"))
            {
                cmd.Parameters.AddWithValue("comprapedidofatura_id", NpgsqlDbType.Bigint, id);
                _Conexao.Execute(cmd);
            }
        }

        public CompraPedidoFatura Carregar(long id)
        {
            using (var cmd = _Conexao.GetCommand("select * from compra_pedidofatura where comprapedidofatura_id = @comprapedidofatura_id"))
            {
                cmd.Parameters.AddWithValue("comprapedidofatura_id", NpgsqlDbType.Bigint, id);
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

        public List<CompraPedidoFatura> Listar(CompraPedido pedido, DateTime? datai, DateTime? dataf, CargaBusca carga)
        {
            var sql = new StringBuilder();
            sql.AppendLine("select * from compra_pedidofatura");
            // For CargaBusca.Grade the select is rebuilt to join the parent order and its
            // supplier; the inner joins drop faturas whose order or supplier row is absent.
            if (carga == CargaBusca.Grade)
            {
                sql.Clear();
                sql.AppendLine("select compra_pedidofatura.*, compra_pedido.comprapedido_datahora, compra_pedido.comprapedido_previsao,");
                sql.AppendLine("pessoa.pessoa_razaosocial, pessoa.pessoa_nomefantasia from compra_pedidofatura");
                sql.AppendLine("inner join compra_pedido on compra_pedido.empresa_id = compra_pedidofatura.empresa_id");
                sql.AppendLine("                        and compra_pedido.comprapedido_id = compra_pedidofatura.comprapedido_id");
                sql.AppendLine("inner join pessoa on pessoa.pessoa_id = compra_pedido.pessoa_id");

            }

            sql.AppendLine("where 1 = 1");
            // The order filter is switched on by pedido.Id alone but also compares
            // pedido.IdEmpresa, because the order key is the company and order pair.
            if (pedido?.Id > 0)
            {
                sql.AppendLine("and compra_pedidofatura.empresa_id = @empresa_id and compra_pedidofatura.comprapedido_id = @comprapedido_id");
            }
            // Vencimento bounds behave as in the order list: both bounds give an inclusive
            // between, and either one alone gives an open-ended comparison.
            if (datai.HasValue && dataf.HasValue)
            {
                sql.AppendLine("and compra_pedidofatura.comprapedidofatura_vencimento between @datai and @dataf");
            }
            else if (datai.HasValue)
            {
                sql.AppendLine("and compra_pedidofatura.comprapedidofatura_vencimento >= @datai");
            }
            else if (dataf.HasValue)
            {
                sql.AppendLine("and compra_pedidofatura.comprapedidofatura_vencimento <= @dataf");
            }

            var lista = new List<CompraPedidoFatura>();
            using (var cmd = _Conexao.GetCommand(sql.ToString()))
            {
                if (pedido?.Id > 0)
                {
                    cmd.Parameters.AddWithValue("empresa_id", NpgsqlDbType.Integer, pedido.IdEmpresa);
                    cmd.Parameters.AddWithValue("comprapedido_id", NpgsqlDbType.Bigint, pedido.Id);
                }
                if (datai.HasValue)
                {
                    // The bounds are bound as dates, matching the date type Salvar uses for
                    // Vencimento.
                    cmd.Parameters.AddWithValue("datai", NpgsqlDbType.Date, datai.Value);
                }
                if (dataf.HasValue)
                {
                    cmd.Parameters.AddWithValue("dataf", NpgsqlDbType.Date, dataf.Value);
                }

                // Every row becomes one fatura; an empty result yields an empty list, not null.
                using (var reader = _Conexao.ExecuteReader(cmd))
                {
                    while (reader.Read())
                    {
                        var item = DataReaderToClass(reader);
                        // Grade rows copy the joined order timestamp, previsao and supplier names
                        // onto the Pedido stub that DataReaderToClass built. As in
                        // CompraPedidoAdoPg, the timestamp is shifted to local time and an empty
                        // previsao becomes null.
                        if (carga == CargaBusca.Grade)
                        {
                            item.Pedido.Previsao = Funcoes.IsNull(reader["comprapedido_previsao"].ToString()) ? (DateTime?)null : DateTime.Parse(reader["comprapedido_previsao"].ToString());
                            item.Pedido.DataHora = Convert.ToDateTime(reader["comprapedido_datahora"]).ToLocalTime();
                            item.Pedido.Fornecedor.RazaoSocial = reader["pessoa_razaosocial"].ToString();
                            item.Pedido.Fornecedor.NomeFantasia = reader["pessoa_nomefantasia"].ToString();
                        }
                        lista.Add(item);
                    }
                }
            }

            return lista;
        }

        /// <summary>
        /// Pedido is built with just its two keys, while Documento, Vencimento and Valor are parsed
        /// from the columns' text.
        /// </summary>
        private CompraPedidoFatura DataReaderToClass(DbDataReader reader)
        {
            return new CompraPedidoFatura()
            {
                Id = long.Parse(reader["comprapedidofatura_id"].ToString()),
                Pedido = new CompraPedido() { IdEmpresa = int.Parse(reader["empresa_id"].ToString()), Id = long.Parse(reader["comprapedido_id"].ToString()) },
                Documento = reader["comprapedidofatura_documento"].ToString(),
                Vencimento = DateTime.Parse(reader["comprapedidofatura_vencimento"].ToString()),
                Valor = decimal.Parse(reader["comprapedidofatura_valor"].ToString())
            };
        }

    }
}
