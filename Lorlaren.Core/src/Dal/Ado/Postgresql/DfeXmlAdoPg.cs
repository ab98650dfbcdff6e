/*
 * Keeps the raw XML of fiscal documents as bytea rows in dfe_xml, identified by a generated id and
 * searchable by access key. Salvar inserts through the sp_dfe_xml procedure and copies the
 * returned id into the object. The two Carregar overloads fetch one row by id or by key, and
 * Listar builds a filtered query; all of them map rows through the shared DataReaderToClass.
 * MarcarExportado and ListarNaoExportado work as a pair around the dfexml_isexportado flag: rows
 * at 0 are listed, and a row can be set to 1 so it no longer appears.
 */
using NpgsqlTypes;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Text;

namespace Lorlaren.Core.Dal.Ado.Postgresql
{
    internal sealed class DfeXmlAdoPg : ClasseAdoPg, IDfeXmlAdo
    {
        public DfeXmlAdoPg(Conexao conexao) : base(conexao)
        {
        }

        public void Salvar(DfeXml dfexml)
        {
            using (var comm = _Conexao.GetCommand("sp_dfe_xml"))
            {
                comm.CommandType = CommandType.StoredProcedure;
                // Booleans are stored as smallint 1 or 0; DataReaderToClass reads only 1 as true.
                comm.Parameters.AddWithValue("_dfexml_emissaopropria", NpgsqlDbType.Smallint, dfexml.EmissaoPropria ? 1 : 0);
                comm.Parameters.AddWithValue("_dfexml_chave", NpgsqlDbType.Varchar, dfexml.ChaveAcesso);                
                comm.Parameters.AddWithValue("_dfexml_xmlbytes", NpgsqlDbType.Bytea, dfexml.XmlBytes);
                comm.Parameters.Add("_id", NpgsqlDbType.Bigint);
                comm.Parameters["_id"].Direction = ParameterDirection.Output;                

                _Conexao.Execute(comm);

                // The output _id is read after Execute. The existing Id is kept when that value
                // does not parse as a number.
                dfexml.Id = Funcoes.StrToLongDef(comm.Parameters["_id"].Value.ToString(), dfexml.Id);
            }
        }

        public DfeXml Carregar(long id)
        {
            var sql = new StringBuilder();

            sql.AppendLine("select dfexml_id, dfexml_inclusao, dfexml_emissaopropria,");
            sql.AppendLine("dfexml_chave, dfexml_xmlbytes from dfe_xml");
            sql.AppendLine("where dfexml_id = @dfexml_id");

            using (var comm = _Conexao.GetCommand(sql.ToString()))
            {
                comm.Parameters.AddWithValue("dfexml_id", NpgsqlDbType.Bigint, id);

                using (var dr = _Conexao.ExecuteReader(comm))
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
        /// Several rows can share one key. Ordering by dfexml_inclusao descending with limit 1
        /// returns the most recently included row, or null when the key has no row.
        /// </summary>
        public DfeXml Carregar(string chave)
        {
            var sql = new StringBuilder();

            sql.AppendLine("select dfexml_id, dfexml_inclusao, dfexml_emissaopropria,");
            sql.AppendLine("dfexml_chave, dfexml_xmlbytes from dfe_xml");
            sql.AppendLine("where dfexml_chave = @dfexml_chave order by dfexml_inclusao desc limit 1");

            using (var comm = _Conexao.GetCommand(sql.ToString()))
            {
                comm.Parameters.AddWithValue("dfexml_chave", NpgsqlDbType.Varchar, chave);

                using (var dr = _Conexao.ExecuteReader(comm))
                {
                    if (dr.Read())
                    {
                        return DataReaderToClass(dr);
                    }
                }
            }

            return null;
        }

        public List<DfeXml> Listar(string chave, DateTimeOffset? datai, DateTimeOffset? dataf, bool? emissaopropria)
        {
            var sql = new StringBuilder();

            sql.AppendLine("select dfexml_id, dfexml_inclusao, dfexml_emissaopropria,");
            sql.AppendLine("dfexml_chave, dfexml_xmlbytes from dfe_xml");
            // "where 1 = 1" lets every optional filter below start with "and", whatever
            // combination is active. With no filters, all rows are returned.
            sql.AppendLine("where 1 = 1");

            if (!Funcoes.IsNull(chave))
            {
                sql.AppendLine("and dfexml_chave = @dfexml_chave");
            }

            if (emissaopropria.HasValue)
            {
                sql.AppendLine("and dfexml_emissaopropria = @dfexml_emissaopropria");
            }

            // With both dates the range is inclusive at both ends through between; with only one
            // date, only that side is bounded.
            if (datai != null && dataf != null)
            {
                sql.AppendLine("and dfexml_inclusao between @datai and @dataf");            
            }
            else if(datai != null)
            {
                sql.AppendLine("and dfexml_inclusao >= @datai");              
            }
            else if (dataf != null)
            {
                sql.AppendLine("and dfexml_inclusao <= @dataf");
            }

            var _return = new List<DfeXml>();

            using (var comm = _Conexao.GetCommand(sql.ToString()))
            {
                // Each parameter is added under the same condition that appended its placeholder,
                // so the two blocks must change together. The dates are added independently, which
                // matches because each date branch above references exactly the dates that are
                // set.
                if (!Funcoes.IsNull(chave))
                {
                    comm.Parameters.AddWithValue("dfexml_chave", NpgsqlDbType.Varchar, chave);
                }

                if (emissaopropria.HasValue)
                {
                    comm.Parameters.AddWithValue("dfexml_emissaopropria", NpgsqlDbType.Smallint, emissaopropria.Value ? 1 : 0);
                }

                if (datai != null)
                {
                    // Dates are sent as their UTC instant to a timestamptz parameter, so the
                    // offset carried by the DateTimeOffset does not change which rows match. For
                    // example, 10:00 at -03:00 compares as 13:00 UTC.
                    comm.Parameters.AddWithValue("datai", NpgsqlDbType.TimestampTz, datai.Value.UtcDateTime);
                }

                if (dataf != null)
                {
                    comm.Parameters.AddWithValue("dataf", NpgsqlDbType.TimestampTz, dataf.Value.UtcDateTime);
                }

                using (var dr = _Conexao.ExecuteReader(comm))
                {
                    while (dr.Read())
                    {
                        _return.Add(DataReaderToClass(dr));
                    }
                }
            }

            return _return;
        }

        /// <summary>
        /// Inclusao is converted to local time for callers. Every query that uses this mapper must
        /// select these five columns, which the explicit lists and the select * in
        /// ListarNaoExportado both do.
        /// </summary>
        private DfeXml DataReaderToClass(DbDataReader reader)
        {
            return new DfeXml()
            {
                Id = long.Parse(reader["dfexml_id"].ToString()),
                Inclusao = Convert.ToDateTime(reader["dfexml_inclusao"]).ToLocalTime(),
                EmissaoPropria = int.Parse(reader["dfexml_emissaopropria"].ToString()) == 1,
                ChaveAcesso = reader["dfexml_chave"].ToString(),                
                XmlBytes = (byte[])reader["dfexml_xmlbytes"],
            };
        }

        /// <summary>
        /// Sets the export flag of one row to 1 or 0; a row set back to 0 is returned again by
        /// ListarNaoExportado.
        /// </summary>
        public void MarcarExportado(long id, bool expotado)
        {
            using (var comm = _Conexao.GetCommand("update dfe_xml set dfexml_isexportado = @dfexml_isexportado where dfexml_id = @dfexml_id"))
            {
                comm.Parameters.AddWithValue("dfexml_isexportado", NpgsqlDbType.Smallint, expotado ? 1 : 0);
                comm.Parameters.AddWithValue("dfexml_id", NpgsqlDbType.Bigint, id);
                _Conexao.Execute(comm);
            }
        }

        /// <summary>
        /// Returns unexported rows whose key has length 44, 41 or 52, in ascending id order. A
        /// limit of 0 or less omits the limit clause, so every matching row is returned.
        /// </summary>
        public List<DfeXml> ListarNaoExportado(int limit)
        {
            var sql = new StringBuilder();

            sql.AppendLine($"select * from dfe_xml where length(dfexml_chave) in (44,41,52) ");
            sql.AppendLine($"and dfexml_isexportado = 0 order by dfexml_id {(limit > 0 ? $"limit {limit}" : string.Empty)}");                       

            var _return = new List<DfeXml>();

            using (var comm = _Conexao.GetCommand(sql.ToString()))
            {
                using (var dr = _Conexao.ExecuteReader(comm))
                {
                    while (dr.Read())
                    {
                        _return.Add(DataReaderToClass(dr));
                    }
                }
            }

            return _return;
        }
    }
}
