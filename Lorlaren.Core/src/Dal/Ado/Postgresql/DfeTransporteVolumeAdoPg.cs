/*
 * Stores the transport volumes of a fiscal document in PostgreSQL, one row per volume. Salvar
 * sends a volume through the sp_dfe_transporte_volume procedure and writes the returned id back
 * into the object, so later calls with that instance target the same row. Carregar reads one
 * volume by id and Listar reads every volume of a document. Both map rows through
 * DataReaderToClass.
 */
using NpgsqlTypes;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using System;
using System.Collections.Generic;
using System.Data;

namespace Lorlaren.Core.Dal.Ado.Postgresql
{
    internal sealed class DfeTransporteVolumeAdoPg : ClasseAdoPg, IDfeTransporteVolumeAdo
    {
        public DfeTransporteVolumeAdoPg(Conexao conexao) : base(conexao)
        {
        }

        public void Salvar(DfeTransporteVolume volume)
        {           
             
            using (var comm = _Conexao.GetCommand("sp_dfe_transporte_volume"))
            {
                comm.CommandType = CommandType.StoredProcedure;
                comm.Parameters.AddWithValue("_dfetransportevolume_id", NpgsqlDbType.Bigint, volume.Id);
                comm.Parameters.AddWithValue("_dfe_id", NpgsqlDbType.Bigint, volume.Dfe.Id);
                comm.Parameters.AddWithValue("_dfetransportevolume_quantidade", NpgsqlDbType.Integer, volume.QuantidadeVolumes);
                // Text fields that Funcoes.IsNotNull rejects are sent as DBNull. On reading,
                // DBNull.ToString yields an empty string, so such a field comes back as an empty
                // string, not null.
                comm.Parameters.AddWithValue("_dfetransportevolume_especie", NpgsqlDbType.Varchar, Funcoes.IsNotNull(volume.Especie) ? volume.Especie : (object)DBNull.Value);
                comm.Parameters.AddWithValue("_dfetransportevolume_marca", NpgsqlDbType.Varchar, Funcoes.IsNotNull(volume.Marca) ? volume.Marca : (object)DBNull.Value);
                comm.Parameters.AddWithValue("_dfetransportevolume_numeracao", NpgsqlDbType.Varchar, Funcoes.IsNotNull(volume.Numeracao) ? volume.Numeracao : (object)DBNull.Value);
                comm.Parameters.AddWithValue("_dfetransportevolume_pesoliquido", NpgsqlDbType.Numeric, volume.PesoLiquido);
                comm.Parameters.AddWithValue("_dfetransportevolume_pesobruto", NpgsqlDbType.Numeric, volume.PesoBruto);
                // _id must be added with Direction Output before Execute so the id produced by the
                // procedure can be read afterwards.
                comm.Parameters.Add("_id", NpgsqlDbType.Bigint);
                comm.Parameters["_id"].Direction = ParameterDirection.Output;                 

                _Conexao.Execute(comm);

                // The current Id is passed as the fallback to Funcoes.StrToLongDef. If the output
                // value does not parse as a number, the volume keeps the id it already had.
                volume.Id = Funcoes.StrToLongDef(comm.Parameters["_id"].Value.ToString(), volume.Id);
            }
        }

        public void Excluir(long id)
        {
            using (var comm = _Conexao.GetCommand("delete from dfe_transporte_volume where dfetransportevolume_id = @dfetransportevolume_id"))
            {                
                comm.Parameters.AddWithValue("dfetransportevolume_id", NpgsqlDbType.Bigint, id);
                _Conexao.Execute(comm);
            }
        }

        public DfeTransporteVolume Carregar(long id)
        {
            using (var comm = _Conexao.GetCommand("select * from dfe_transporte_volume where dfetransportevolume_id = @dfetransportevolume_id"))
            {
                comm.Parameters.AddWithValue("dfetransportevolume_id", NpgsqlDbType.Bigint, id);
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
        /// The argument is the transport record, and its Dfe.Id selects the rows. Ordering by
        /// volume id keeps the list order the same between calls. An empty list, not null, is
        /// returned when nothing matches.
        /// </summary>
        public List<DfeTransporteVolume> Listar(DfeTransporte dfe)
        {
            var _return = new List<DfeTransporteVolume>();

            using (var comm = _Conexao.GetCommand("select * from dfe_transporte_volume where dfe_id = @dfe_id order by dfetransportevolume_id"))
            {
                comm.Parameters.AddWithValue("@dfe_id", NpgsqlDbType.Bigint, dfe.Dfe.Id);

                using (var reader = _Conexao.ExecuteReader(comm))
                {
                    while (reader.Read())
                    {
                        _return.Add(DataReaderToClass(reader));
                    }
                }
            }

            return _return;
        }

        /// <summary>
        /// int.Parse and decimal.Parse throw on the empty string that a NULL column produces, so
        /// quantity and both weights must be stored non-null. Dfe gets only its id.
        /// </summary>
        private DfeTransporteVolume DataReaderToClass(Npgsql.NpgsqlDataReader reader)
        {
            return new DfeTransporteVolume()
            {
                Id = long.Parse(reader["dfetransportevolume_id"].ToString()),
                Dfe = new Dfe() { Id = long.Parse(reader["dfe_id"].ToString()) },
                QuantidadeVolumes = int.Parse(reader["dfetransportevolume_quantidade"].ToString()),
                Especie = reader["dfetransportevolume_especie"].ToString(),
                Marca = reader["dfetransportevolume_marca"].ToString(),
                Numeracao = reader["dfetransportevolume_numeracao"].ToString(),
                PesoLiquido = decimal.Parse(reader["dfetransportevolume_pesoliquido"].ToString()),
                PesoBruto = decimal.Parse(reader["dfetransportevolume_pesobruto"].ToString()),

            };
        }

    }
}
