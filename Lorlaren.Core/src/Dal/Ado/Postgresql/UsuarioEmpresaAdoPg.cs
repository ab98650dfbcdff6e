/*
 * Maintains the links between users and companies in table usuario_empresa, one row per
 * (usuario_id, empresa_id) pair. Salvar adds a pair through the stored procedure
 * sp_usuario_empresa, Excluir deletes one pair, and Listar returns the company ids linked to one
 * user. Only usuario.Id is read from the Usuario argument, so it must carry the id the user has in
 * the database.
 */
namespace Lorlaren.Core.Dal.Ado.Postgresql
{
    using System.Collections.Generic;
    using Npgsql;
    using Lorlaren.Core.Model;
    using Lorlaren.Tools;

    internal sealed class UsuarioEmpresaAdoPg : ClasseAdoPg, IUsuarioEmpresaAdo
    {
        public UsuarioEmpresaAdoPg(Conexao conexao) : base(conexao) { }

        public void Salvar(Usuario usuario, int empresa)
        {
            using (NpgsqlCommand command = _Conexao.GetCommand("sp_usuario_empresa"))
            {
                command.CommandType = System.Data.CommandType.StoredProcedure;
                command.Parameters.AddWithValue("_usuario_id", NpgsqlTypes.NpgsqlDbType.Integer, usuario.Id);
                command.Parameters.AddWithValue("_empresa_id", NpgsqlTypes.NpgsqlDbType.Integer, empresa);
                _Conexao.Execute(command);
            }
        }

        public void Excluir(Usuario usuario, int empresa)
        {
            using (NpgsqlCommand command = _Conexao.GetCommand("delete from usuario_empresa where usuario_id = @usuario_id and empresa_id = @empresa_id"))
            {
                command.Parameters.AddWithValue("usuario_id", NpgsqlTypes.NpgsqlDbType.Integer, usuario.Id);
                command.Parameters.AddWithValue("empresa_id", NpgsqlTypes.NpgsqlDbType.Integer, empresa);
                _Conexao.Execute(command);
            }
        }

        /// <summary>
        /// Returns one int per linked row, in database order. A user with no links yields an empty
        /// list.
        /// </summary>
        public List<int> Listar(Usuario usuario)
        {
            List<int> list = new List<int>();
            using (NpgsqlCommand command = _Conexao.GetCommand("select * from usuario_empresa where usuario_id = @usuario_id"))
            {
                command.Parameters.AddWithValue("usuario_id", NpgsqlTypes.NpgsqlDbType.Integer, usuario.Id);

                using (NpgsqlDataReader reader = _Conexao.ExecuteReader(command))
                {
                    while (reader.Read())
                        list.Add(int.Parse(reader["empresa_id"].ToString()));
                }

                _Conexao.Execute(command);
            }

            return (list);
        }
    }
}
