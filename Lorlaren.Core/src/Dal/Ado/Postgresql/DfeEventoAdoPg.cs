/*
 * Stores the events of a Dfe in dfe_evento, where each event is found by its own key string and
 * linked to its Dfe by the Dfe key, not by a numeric id. Saving calls the sp_dfe_evento procedure,
 * while loading and deleting work on the event key and listing returns the events for one Dfe key.
 * The event time is sent as UTC and returned in the local time of the running process.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Npgsql;
using Lorlaren.Core.Model;
using Lorlaren.Tools;

namespace Lorlaren.Core.Dal.Ado.Postgresql
{
    /// <summary>
    /// Uses the connection from the ClasseAdoPg base and keeps no state of its own.
    /// </summary>
    internal sealed class DfeEventoAdoPg : ClasseAdoPg, IDfeEventoAdo
    {
        #region Construtores
        public DfeEventoAdoPg(Conexao conexao)
            : base(conexao)
        {
        }
        # endregion

        #region Membros de IDfeEventoAdo
        /// <summary>
        /// Sends the five columns with no output parameter, so the event key given by the caller is
        /// the row's only identity here.
        /// </summary>
        public void Salvar(DfeEvento evento)
        {
            // Monta a consulta sql
            using (var cmd = _Conexao.GetCommand("sp_dfe_evento"))
            {
                cmd.CommandType = CommandType.StoredProcedure;

                cmd.Parameters.AddWithValue("_dfeevento_chave", NpgsqlTypes.NpgsqlDbType.Varchar, evento.ChaveEvento);
                cmd.Parameters.AddWithValue("_dfeevento_chavedfe", NpgsqlTypes.NpgsqlDbType.Varchar, evento.ChaveDfe);
                // TipoEvento is sent as bigint and read back with long.Parse in DataReaderToClass.
                cmd.Parameters.AddWithValue("_dfeevento_tipoevento", NpgsqlTypes.NpgsqlDbType.Bigint,
                    evento.TipoEvento);
                // UtcDateTime turns the offset time into UTC before it goes into the timestamptz
                // column; for example 15:00 at offset -03:00 is sent as 18:00 UTC.
                cmd.Parameters.AddWithValue("_dfeevento_datahora", NpgsqlTypes.NpgsqlDbType.TimestampTz,
                    evento.DataHora.UtcDateTime);
                cmd.Parameters.AddWithValue("_dfeevento_motivo", NpgsqlTypes.NpgsqlDbType.Varchar, evento.Motivo);

                // Execute a query
                _Conexao.Execute(cmd);
            }
        }

        /// <summary>
        /// Deletes the rows whose event key equals the argument exactly.
        /// </summary>
        public void Excluir(string chaveevento)
        {
            // Monta a consulta sql
            using (var cmd =
                _Conexao.GetCommand(" delete from dfe_evento " +
                                    "  where dfeevento_chave = @dfeevento_chave"))
            {
                // Substitui os parametros na consulta
                cmd.Parameters.AddWithValue("dfeevento_chave", NpgsqlTypes.NpgsqlDbType.Varchar, chaveevento);

                // Executa a instrução sql
                _Conexao.Execute(cmd);
            }
        }

        /// <summary>
        /// Returns the first event with that key, or null when none matches; the reader and command
        /// are disposed on both paths.
        /// </summary>
        public DfeEvento Carregar(string chaveevento)
        {
            // Monta a consulta sql
            using (var cmd =
                _Conexao.GetCommand(" select * from dfe_evento " +
                                    "  where dfeevento_chave = @dfeevento_chave"))
            {
                // Substitui os parametros na consulta
                cmd.Parameters.AddWithValue("dfeevento_chave", NpgsqlTypes.NpgsqlDbType.Varchar, chaveevento);


                // Executa a instrução sql
                using (DbDataReader reader = _Conexao.ExecuteReader(cmd))
                    if (reader.Read())
                    {
                        return DataReaderToClass(reader);
                    }
            }
            return null;
        }

        /// <summary>
        /// Lists the events by Dfe key with no ORDER BY, so the order is not fixed by the query; a
        /// key with no events gives an empty list.
        /// </summary>
        public List<DfeEvento> Listar(string chavedfe)
        {
            // Cria uma lista de eventos que será o retorno da função
            List<DfeEvento> DfeEventoCollection = new List<DfeEvento>();

            // Monta a consulta sql
            using (var cmd =
                _Conexao.GetCommand(" select * from dfe_evento " +
                                    "  where dfeevento_chavedfe = @dfeevento_chavedfe"))
            {
                cmd.Parameters.AddWithValue("dfeevento_chavedfe", NpgsqlTypes.NpgsqlDbType.Varchar, chavedfe);

                // Executa a instrução sql
                using (NpgsqlDataReader reader = _Conexao.ExecuteReader(cmd))
                    // Percorre os registros retornados
                    while (reader.Read())
                    {
                        // carrega o DfeEvento da linha atual para dentro da coleção
                        DfeEventoCollection.Add(DataReaderToClass(reader));
                    }
            }

            return DfeEventoCollection;
        }
        # endregion

        #region Metodos de manipulação dos dados

        private DfeEvento DataReaderToClass(DbDataReader reader)
        {
            // ToLocalTime converts the stored time to the local zone of the process; on a machine
            // at UTC-03:00 the event sent above as 18:00 UTC reads back as 15:00. NULL text
            // columns become empty strings, and an empty tipoevento would make long.Parse throw.
            var evento = new DfeEvento
            {
                ChaveEvento = reader["dfeevento_chave"].ToString(),
                ChaveDfe = reader["dfeevento_chavedfe"].ToString(),
                TipoEvento = long.Parse(reader["dfeevento_tipoevento"].ToString()),
                DataHora = Convert.ToDateTime(reader["dfeevento_datahora"]).ToLocalTime(),
                Motivo = reader["dfeevento_motivo"].ToString()
            };
            return evento;
        }

        #endregion
    }
}
