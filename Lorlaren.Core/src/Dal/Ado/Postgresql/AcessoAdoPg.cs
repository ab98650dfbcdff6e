/*
 * Stores and reads access records in PostgreSQL. Salvar sends every field of an Acesso to the
 * sp_acesso stored procedure and writes the id it returns back into the object. Carregar selects
 * one row by id and maps it through DataReaderToClass. Both methods create and run their commands
 * through the shared _Conexao from the base class.
 */
using Npgsql;
using NpgsqlTypes;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using System;
using System.Data;

namespace Lorlaren.Core.Dal.Ado.Postgresql
{
    internal sealed class AcessoAdoPg : ClasseAdoPg, IAcessoAdo
    {
        public AcessoAdoPg(Conexao conexao) : base(conexao)
        {

        }

        public void Salvar(Acesso acesso)
        {
            using (var cmd = _Conexao.GetCommand("sp_acesso"))
            {
                cmd.CommandType = CommandType.StoredProcedure;

                cmd.Parameters.AddWithValue("_acesso_id", NpgsqlDbType.Bigint, acesso.Id);
                // The timestamp is sent as its UTC DateTime into a timestamptz parameter, and
                // DataReaderToClass converts the value read back with ToLocalTime, so a loaded
                // Acesso holds local time.
                cmd.Parameters.AddWithValue("_acesso_datahora", NpgsqlDbType.TimestampTz, acesso.DataHora.UtcDateTime);
                cmd.Parameters.AddWithValue("_usuario_id", NpgsqlDbType.Integer, acesso.Usuario.Id);
                cmd.Parameters.AddWithValue("_empresa_id", NpgsqlDbType.Integer, acesso.Empresa.Id);
                cmd.Parameters.AddWithValue("_acesso_nomemaquina", NpgsqlDbType.Varchar, acesso.NomeMaquina);
                cmd.Parameters.AddWithValue("_acesso_sistemaoperacional", NpgsqlDbType.Varchar, acesso.SistemaOperacional);
                cmd.Parameters.AddWithValue("_acesso_iplocal", NpgsqlDbType.Varchar, acesso.IpLocal);
                cmd.Parameters.AddWithValue("_acesso_versaoapp", NpgsqlDbType.Integer, acesso.Versao);

                // _id is an output parameter that the procedure fills. After Execute, its text is
                // passed to Funcoes.StrToLongDef with the current Id as the second argument, and
                // the result becomes acesso.Id.
                cmd.Parameters.Add("_id", NpgsqlDbType.Bigint);
                cmd.Parameters["_id"].Direction = ParameterDirection.Output;

                _Conexao.Execute(cmd);

                acesso.Id = Funcoes.StrToLongDef(cmd.Parameters["_id"].Value.ToString(), acesso.Id);
            }
        }

        public Acesso Carregar(long id)
        {
            var cmd = @"select * from acesso where acesso_id = @acesso_id";

            using (var command = _Conexao.GetCommand(cmd))
            {
                command.Parameters.AddWithValue("acesso_id", NpgsqlDbType.Bigint, id);
                using (var reader = _Conexao.ExecuteReader(command))
                {
                    // Only the first row is mapped. When no row has that id, the method falls
                    // through and returns null.
                    if (reader.Read())
                    {
                        return DataReaderToClass(reader);
                    }
                }
            }
            return null;
        }

        private Acesso DataReaderToClass(System.Data.Common.DbDataReader reader)
        {
            // Usuario and Empresa come back as new objects that hold only their Id; none of their
            // other fields are loaded here.
            return new Acesso
            {
                Id = long.Parse(reader["acesso_id"].ToString()),
                DataHora = Convert.ToDateTime(reader["acesso_datahora"]).ToLocalTime(),
                Usuario = new Usuario() { Id = int.Parse(reader["usuario_id"].ToString()) },
                Empresa = new Empresa() { Id = int.Parse(reader["empresa_id"].ToString()) },
                NomeMaquina = reader["acesso_nomemaquina"].ToString(),
                SistemaOperacional = reader["acesso_sistemaoperacional"].ToString(),
                IpLocal = reader["acesso_iplocal"].ToString(),
                Versao = int.Parse(reader["acesso_versaoapp"].ToString())
            };
        }
    }
}
