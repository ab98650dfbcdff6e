/*
 * Keeps document numbering per company and model in dfe_numeracao. Salvar writes series and number
 * through the sp_dfe_numeracao procedure, Carregar reads the row for one company and model, and
 * Listar reads all of a company's rows ordered by model; both reads share DataReaderToClass. The
 * model enum is stored as its numeric value, so writes and filters convert it with Convert.ToInt32
 * and reads cast it back.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Npgsql;
using Lorlaren.Core.Model;

namespace Lorlaren.Core.Dal.Ado.Postgresql
{
    internal sealed class DfeNumeracaoAdoPg : ClasseAdoPg, IDfeNumeracaoAdo
    {
        public DfeNumeracaoAdoPg(Conexao conexao) : base(conexao)
        {
        }

        /// <summary>
        /// Sends company, model, series and number to the procedure; nothing is read back, so how
        /// an existing company and model pair is handled is left to the procedure.
        /// </summary>
        public void Salvar(DfeNumeracao numeracao)
        {
            using (var cmd = _Conexao.GetCommand("sp_dfe_numeracao"))
            {
                cmd.CommandType = CommandType.StoredProcedure;

                cmd.Parameters.AddWithValue("_empresa_id", NpgsqlTypes.NpgsqlDbType.Integer, numeracao.IdEmpresa);
                cmd.Parameters.AddWithValue("_dfenumeracao_modelo", NpgsqlTypes.NpgsqlDbType.Smallint, Convert.ToInt32(numeracao.Modelo));
                cmd.Parameters.AddWithValue("_dfenumeracao_serie", NpgsqlTypes.NpgsqlDbType.Smallint, numeracao.Serie);
                cmd.Parameters.AddWithValue("_dfenumeracao_numero", NpgsqlTypes.NpgsqlDbType.Bigint, numeracao.Numero);

                _Conexao.Execute(cmd);
            }
        }

        /// <summary>
        /// Returns the numbering for the company and model, or null when none exists; only the
        /// first matching row is read.
        /// </summary>
        public DfeNumeracao Carregar(Empresa empresa, DfeModelo modelo)
        {
            using (var cmd = _Conexao.GetCommand("select * from dfe_numeracao where empresa_id = @empresa_id and dfenumeracao_modelo = @dfenumeracao_modelo"))
            {
                cmd.Parameters.AddWithValue("empresa_id", NpgsqlTypes.NpgsqlDbType.Integer, empresa.Id);
                cmd.Parameters.AddWithValue("dfenumeracao_modelo", NpgsqlTypes.NpgsqlDbType.Smallint, Convert.ToInt32(modelo));
                
                using (var reader = _Conexao.ExecuteReader(cmd))
                {
                    if(reader.Read())
                        return DataReaderToClass(reader);
                }
            }

            return null;
        }

        /// <summary>
        /// Returns an empty list when the company has no rows.
        /// </summary>
        public List<DfeNumeracao> Listar(Empresa empresa)
        {
            var retorno = new List<DfeNumeracao>();

            using (var cmd = _Conexao.GetCommand("select * from dfe_numeracao where empresa_id = @empresa_id order by dfenumeracao_modelo"))
            {
                cmd.Parameters.AddWithValue("empresa_id", NpgsqlTypes.NpgsqlDbType.Integer, empresa.Id);

                using (var reader = _Conexao.ExecuteReader(cmd))
                {
                    while (reader.Read())
                    {
                        retorno.Add(DataReaderToClass(reader));
                    }
                }
            }

            return retorno;
        }

        /// <summary>
        /// Each column is parsed from its text form; the model goes through short before the cast
        /// to DfeModelo, matching the Smallint that Salvar writes.
        /// </summary>
        private DfeNumeracao DataReaderToClass(System.Data.Common.DbDataReader reader)
        {
            return new DfeNumeracao
            {
                IdEmpresa = int.Parse(reader["empresa_id"].ToString()),
                Modelo = (DfeModelo) short.Parse(reader["dfenumeracao_modelo"].ToString()),
                Serie = int.Parse(reader["dfenumeracao_serie"].ToString()),
                Numero = long.Parse(reader["dfenumeracao_numero"].ToString())
            };
        }
    }
}
