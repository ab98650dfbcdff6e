/*
 * Stores and reads links between a Negociacao and a Fatura in the negociacao_fatura table, and
 * each link also carries an AntesDepois value. Saves go through the sp_negociacao_fatura stored
 * procedure. Deletes and lookups use inline SQL keyed on both ids. Every read path turns rows into
 * objects through DataReaderToClass, which fills in only the ids of the linked objects.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Npgsql;
using Lorlaren.Core.Model;
using static Lorlaren.Tools.Funcoes;

namespace Lorlaren.Core.Dal.Ado.Postgresql
{
    internal sealed class NegociacaoFaturaAdoPg : ClasseAdoPg, INegociacaoFaturaAdo
    {
        public NegociacaoFaturaAdoPg(Conexao conexao) : base(conexao) { }

        /// <summary>
        /// Sends both ids and the integer value of the AntesDepois enum to the stored procedure. No
        /// output parameter is read, so the link is known only by its pair of ids. Negociacao and
        /// Fatura must both be set, or reading their Id throws.
        /// </summary>
        public void Salvar(NegociacaoFatura negociacaoFatura)
        {
            using (var comando = _Conexao.GetCommand("sp_negociacao_fatura"))
            {
                comando.CommandType = System.Data.CommandType.StoredProcedure;
                comando.Parameters.AddWithValue("_negociacao_id", NpgsqlTypes.NpgsqlDbType.Bigint, negociacaoFatura.Negociacao.Id);
                comando.Parameters.AddWithValue("_fatura_id", NpgsqlTypes.NpgsqlDbType.Bigint, negociacaoFatura.Fatura.Id);
                comando.Parameters.AddWithValue("_negociacaofatura_antesdepois", NpgsqlTypes.NpgsqlDbType.Smallint, Convert.ToInt32(negociacaoFatura.AntesDepois));
                _Conexao.Execute(comando);
            }
        }

        /// <summary>
        /// Removes the link for the exact pair of ids. This method checks no row count.
        /// </summary>
        public void Excluir(Negociacao negociacao, Fatura fatura)
        {
            using (var comando = _Conexao.GetCommand("delete from negociacao_fatura where negociacao_id = @negociacao_id and fatura_id = @fatura_id"))
            {
                comando.Parameters.AddWithValue("negociacao_id", NpgsqlTypes.NpgsqlDbType.Bigint, negociacao.Id);
                comando.Parameters.AddWithValue("fatura_id", NpgsqlTypes.NpgsqlDbType.Bigint, fatura.Id);
                _Conexao.Execute(comando);
            }
        }

        /// <summary>
        /// Returns the first matching row as an object, or null when the pair has no link. Both
        /// arguments must be non-null.
        /// </summary>
        public NegociacaoFatura Carregar(Negociacao negociacao, Fatura fatura)
        {
            using (var comando = _Conexao.GetCommand("select * from negociacao_fatura where negociacao_id = @negociacao_id and fatura_id = @fatura_id"))
            {
                comando.Parameters.AddWithValue("negociacao_id", NpgsqlTypes.NpgsqlDbType.Bigint, negociacao.Id);
                comando.Parameters.AddWithValue("fatura_id", NpgsqlTypes.NpgsqlDbType.Bigint, fatura.Id);
                using (var reader = _Conexao.ExecuteReader(comando))
                    if (reader.Read())
                        return DataReaderToClass(reader);
            }
            return null;
        }

        /// <summary>
        /// A filter is skipped when its object is null or its Id is zero or less, and the third
        /// filter is skipped when antesdepois is null. The leading where 1 = 1 lets every optional
        /// clause start with and. For example, a Negociacao with Id 7 and nulls for the rest gives
        /// the single clause negociacao_id = 7. All nulls return the whole table.
        /// </summary>
        public List<NegociacaoFatura> Listar(Negociacao negociacao, Fatura fatura, AntesDepois? antesdepois)
        {
            var sql = new StringBuilder();
            sql.AppendLine("select * from negociacao_fatura");
            sql.AppendLine("where 1 = 1");
            if (negociacao?.Id > 0) sql.AppendLine("and negociacao_id = @negociacao_id");
            if (fatura?.Id > 0) sql.AppendLine("and fatura_id = @fatura_id");
            if (antesdepois.HasValue) sql.AppendLine("and negociacaofatura_antesdepois = @negociacaofatura_antesdepois");

            var retorno = new List<NegociacaoFatura>();
            using (var comando = _Conexao.GetCommand(sql.ToString()))
            {
                // These conditions must match the ones that appended the SQL clauses, so that each
                // placeholder gets exactly one parameter.
                if (negociacao?.Id > 0) comando.Parameters.AddWithValue("negociacao_id", NpgsqlTypes.NpgsqlDbType.Bigint, negociacao.Id);
                if (fatura?.Id > 0) comando.Parameters.AddWithValue("fatura_id", NpgsqlTypes.NpgsqlDbType.Bigint, fatura.Id);
                if (antesdepois.HasValue) comando.Parameters.AddWithValue("negociacaofatura_antesdepois", NpgsqlTypes.NpgsqlDbType.Smallint, Convert.ToInt32(antesdepois.Value));
                using (var reader = _Conexao.ExecuteReader(comando))
                    while (reader.Read())
                        retorno.Add(DataReaderToClass(reader));
            }
            return retorno;
        }

        /// <summary>
        /// A database null in any of these columns becomes an empty string, and Parse throws on it.
        /// </summary>
        private NegociacaoFatura DataReaderToClass(System.Data.Common.DbDataReader reader)
        {
            return new NegociacaoFatura
            {
                Negociacao = new Negociacao { Id = long.Parse(reader["negociacao_id"].ToString()) },
                Fatura = new Fatura { Id = long.Parse(reader["fatura_id"].ToString()) },
                AntesDepois = (AntesDepois)short.Parse(reader["negociacaofatura_antesdepois"].ToString())
            };
        }
    }
}
