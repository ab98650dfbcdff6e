/*
 * Persists the single transport record of a fiscal document (Dfe) in PostgreSQL, keyed by the
 * document id. Salvar passes every field to the sp_dfe_transporte stored procedure. Excluir
 * deletes by dfe_id. Carregar selects by dfe_id and rebuilds the object through DataReaderToClass,
 * using the connection held by the base class.
 */
using NpgsqlTypes;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using System;
using System.Data;

namespace Lorlaren.Core.Dal.Ado.Postgresql
{
    internal sealed class DfeTransporteAdoPg : ClasseAdoPg, IDfeTransporteAdo
    {
        public DfeTransporteAdoPg(Conexao conexao) : base(conexao)
        {
        }
        #region DfeTransporte

        public void Salvar(DfeTransporte transporte)
        {           
             
            using (var comm = _Conexao.GetCommand("sp_dfe_transporte"))
            {
                comm.CommandType = CommandType.StoredProcedure;
                comm.Parameters.AddWithValue("_dfe_id", NpgsqlDbType.Bigint, transporte.Dfe.Id);
                comm.Parameters.AddWithValue("_dfetransporte_modalidade", NpgsqlDbType.Smallint, Convert.ToInt32(transporte.Modalidade));
                // The lifted comparison is false both when Transportadora is null and when its Id
                // is 0 or less. So an unsaved carrier with Id 0 is sent as DBNull, not 0.
                comm.Parameters.AddWithValue("_pessoa_transportadora", NpgsqlDbType.Bigint, transporte.Transportadora?.Id > 0 ? transporte.Transportadora.Id : (object)DBNull.Value);
                comm.Parameters.AddWithValue("_dfetransporte_veiculoplaca", NpgsqlDbType.Varchar, transporte.VeiculoPlaca);
                // A null VeiculoUf is sent as an empty string, because a nullable with no value
                // returns empty from ToString. Carregar uses Funcoes.IsNotNull on the text to
                // decide whether to parse it back.
                comm.Parameters.AddWithValue("_dfetransporte_veiculouf", NpgsqlDbType.Varchar, transporte.VeiculoUf.ToString());
                comm.Parameters.AddWithValue("_dfetransporte_veiculorntrc", NpgsqlDbType.Varchar, transporte.VeiculoRntrc);
                 
                _Conexao.Execute(comm);
            }
        }

        public void Excluir(Dfe dfe)
        {
            using (var comm = _Conexao.GetCommand("delete from dfe_transporte where dfe_id = @dfe_id"))
            {                
                comm.Parameters.AddWithValue("dfe_id", NpgsqlDbType.Bigint, dfe.Id);
                _Conexao.Execute(comm);
            }
        }

        /// <summary>
        /// Returns null when no row has the document's id; otherwise only the first row read is
        /// used.
        /// </summary>
        public DfeTransporte Carregar(Dfe dfe)
        {
            using (var comm = _Conexao.GetCommand("select * from dfe_transporte where dfe_id = @dfe_id"))
            {
                comm.Parameters.AddWithValue("dfe_id", NpgsqlDbType.Bigint, dfe.Id);
                using (var reader = _Conexao.ExecuteReader(comm))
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
        /// Only the ids are restored into Dfe and Transportadora, so their other fields stay at
        /// defaults. VeiculoUf is parsed by enum name, matching how Salvar writes it with ToString.
        /// </summary>
        private DfeTransporte DataReaderToClass(Npgsql.NpgsqlDataReader reader)
        {
            return new DfeTransporte()
            {
                Dfe = new Dfe() { Id = long.Parse(reader["dfe_id"].ToString()) },
                Modalidade = (DfeModalidadeFrete)int.Parse(reader["dfetransporte_modalidade"].ToString()),
                Transportadora = Funcoes.IsNotNull(reader["pessoa_transportadora"].ToString()) ? new Pessoa()
                {
                    Id = long.Parse(reader["pessoa_transportadora"].ToString())
                } : null,
                VeiculoPlaca = reader["dfetransporte_veiculoplaca"].ToString(),
                VeiculoUf = Funcoes.IsNotNull(reader["dfetransporte_veiculouf"].ToString()) ? (UnidadeFederativa?)Enum.Parse(typeof(UnidadeFederativa), reader["dfetransporte_veiculouf"].ToString()) : null,
                VeiculoRntrc = reader["dfetransporte_veiculorntrc"].ToString(),

            };
        }

        #endregion

    }
}
