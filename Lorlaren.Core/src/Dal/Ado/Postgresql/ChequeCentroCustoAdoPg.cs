/*
 * Keeps the split of a cheque across cost centres in cheque_centrocusto, where each row pairs a
 * cheque_id with a centrocusto_id and a percentage. Salvar writes a row through the
 * sp_cheque_centrocusto procedure. Excluir and Carregar find a row by that pair of ids, and Listar
 * returns every row for one cheque. Rows are read back through DataReaderToClass, which gives
 * Cheque and CentroCusto only their Id.
 */
using Npgsql;
using NpgsqlTypes;
using Lorlaren.Core.Model;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;

namespace Lorlaren.Core.Dal.Ado.Postgresql
{
    internal sealed class ChequeCentroCustoAdoPg : ClasseAdoPg, IChequeCentroCustoAdo
    {
        public ChequeCentroCustoAdoPg(Conexao conexao)
            : base(conexao)
        {
        }

        /// <summary>
        /// Sends the pair of ids and Porcentagem to sp_cheque_centrocusto. Nothing is read back, so
        /// the object is left unchanged. Cheque and CentroCusto must both be non-null.
        /// </summary>
        public void Salvar(ChequeCentroCusto chequecentro)
        {
            using (var cmd = _Conexao.GetCommand("sp_cheque_centrocusto"))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("_cheque_id", NpgsqlDbType.Bigint, chequecentro.Cheque.Id);
                cmd.Parameters.AddWithValue("_centrocusto_id", NpgsqlDbType.Integer, chequecentro.CentroCusto.Id);
                cmd.Parameters.AddWithValue("_chequecentrocusto_porcentagem", NpgsqlDbType.Numeric, chequecentro.Porcentagem);

                _Conexao.Execute(cmd);
            }
        }

        public void Excluir(ChequeCentroCusto chequecentro)
        {
            using (var cmd = _Conexao.GetCommand("delete from cheque_centrocusto where cheque_id = @cheque_id and centrocusto_id = @centrocusto_id"))
            {
                cmd.Parameters.AddWithValue("cheque_id", NpgsqlDbType.Bigint, chequecentro.Cheque.Id);
                cmd.Parameters.AddWithValue("centrocusto_id", NpgsqlDbType.Integer, chequecentro.CentroCusto.Id);
                _Conexao.Execute(cmd);
            }
        }

        /// <summary>
        /// The argument serves only as a key: its Cheque.Id and CentroCusto.Id select the row. A
        /// new object built from that row is returned, or null when no row matches.
        /// </summary>
        public ChequeCentroCusto Carregar(ChequeCentroCusto chequecentro)
        {
            using (var cmd = _Conexao.GetCommand("select * from cheque_centrocusto where cheque_id = @cheque_id and centrocusto_id = @centrocusto_id"))
            {
                cmd.Parameters.AddWithValue("cheque_id", NpgsqlDbType.Bigint, chequecentro.Cheque.Id);
                cmd.Parameters.AddWithValue("centrocusto_id", NpgsqlDbType.Integer, chequecentro.CentroCusto.Id);
                using (var dr = _Conexao.ExecuteReader(cmd))
                {
                    if (dr.Read())
                    {
                        return DataReaderToClass(dr);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// The Grade load joins centrocusto to fill CentroCusto.Nome, and the inner join leaves out
        /// rows whose centrocusto_id has no match. The query has no order by, so rows come back in
        /// whatever order the database returns.
        /// </summary>
        public List<ChequeCentroCusto> Listar(Cheque cheque, CargaBusca carga)
        {
            var sql = new StringBuilder();
            sql.AppendLine("select * from cheque_centrocusto");
            if (carga == CargaBusca.Grade)
            {
                sql.Clear();
                sql.AppendLine("select cheque_centrocusto.*, centrocusto.centrocusto_nome from cheque_centrocusto");
                sql.AppendLine("inner join centrocusto on centrocusto.centrocusto_id = cheque_centrocusto.centrocusto_id");
            }
            // The column is qualified with its table so that the same clause works in both forms
            // of the query, including the one where centrocusto is joined.
            sql.AppendLine("where cheque_centrocusto.cheque_id = @cheque_id");

            var lst = new List<ChequeCentroCusto>();
            using (var cmd = _Conexao.GetCommand(sql.ToString()))
            {
                cmd.Parameters.AddWithValue("cheque_id", NpgsqlDbType.Bigint, cheque.Id);
                using (var dr = _Conexao.ExecuteReader(cmd))
                {
                    while (dr.Read())
                    {
                        var item = DataReaderToClass(dr);
                        if (carga == CargaBusca.Grade)
                        {
                            item.CentroCusto.Nome = dr["centrocusto_nome"].ToString();
                        }
                        lst.Add(item);
                    }
                }
            }

            return lst;
        }

        /// <summary>
        /// Each column is parsed from its string form, so Porcentagem goes through the current
        /// culture's decimal format in both directions. Cheque and CentroCusto are new stubs
        /// holding only their Id.
        /// </summary>
        private ChequeCentroCusto DataReaderToClass(DbDataReader reader)
        {
            return new ChequeCentroCusto
            {
                Cheque = new Cheque { Id = long.Parse(reader["cheque_id"].ToString()) },
                CentroCusto = new CentroCusto { Id = int.Parse(reader["centrocusto_id"].ToString()) },
                Porcentagem = decimal.Parse(reader["chequecentrocusto_porcentagem"].ToString())
            };
        }
    }
}
