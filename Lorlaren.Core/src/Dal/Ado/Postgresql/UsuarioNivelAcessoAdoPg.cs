using Npgsql;

using System.Collections.Generic;

using Lorlaren.Core.Model;

namespace Lorlaren.Core.Dal.Ado.Postgresql
{
    /// <summary>
    /// PostgreSQL UsuarioNivelAcesso implementation
    /// </summary>
    /// <seealso cref="Lorlaren.Core.Dal.Ado.Postgresql.ClasseAdoPg" />
    /// <seealso cref="Lorlaren.Core.Dal.Ado.IUsuarioNivelAcessoAdo" />
    internal sealed class UsuarioNivelAcessoAdoPg : ClasseAdoPg, IUsuarioNivelAcessoAdo
    {
        /// <summary>
        /// Construtor.
        /// </summary>
        /// <param name="conexao">
        /// Conexao com o banco de dados.
        /// </param>
        public UsuarioNivelAcessoAdoPg(Conexao conexao) : base(conexao)
        {
        }

        /// <summary>
        /// Salva o <paramref name="nivel"/> de acesso do <paramref name="usuario"/>.
        /// </summary>
        /// <param name="usuario"></param>
        /// <param name="nivel"></param>
        public void Salvar(Usuario usuario, NivelAcesso nivel)
        {
            using NpgsqlCommand cmd = _Conexao.GetCommand("sp_usuario_nivelacesso");
            // Runs as a stored procedure call, so the parameter names must match the argument
            // names of sp_usuario_nivelacesso.
            cmd.CommandType = System.Data.CommandType.StoredProcedure;
            cmd.Parameters.AddWithValue("_usuario_id", NpgsqlTypes.NpgsqlDbType.Integer, usuario.Id);
            // Only the level's Id is sent. Any other data in the NivelAcesso instance is not
            // written here.
            cmd.Parameters.AddWithValue("_nivel_id", NpgsqlTypes.NpgsqlDbType.Integer, nivel.Id);

            _Conexao.Execute(cmd);
        }

        /// <summary>
        /// Exclui o <paramref name="nivel"/> de acesso do <paramref name="usuario"/>.
        /// </summary>
        /// <param name="usuario"></param>
        /// <param name="nivel"></param>
        public void Excluir(Usuario usuario, NivelAcesso nivel)
        {
            using NpgsqlCommand cmd = _Conexao.GetCommand("delete from usuario_nivelacesso where usuario_id = @usuario_id and nivel_id = @nivel_id");
            // The row is identified by the user and level pair, so only that one link is removed.
            // Other levels of the same user stay.
            cmd.Parameters.AddWithValue("usuario_id", NpgsqlTypes.NpgsqlDbType.Integer, usuario.Id);
            cmd.Parameters.AddWithValue("nivel_id", NpgsqlTypes.NpgsqlDbType.Integer, nivel.Id);

            _Conexao.Execute(cmd);
        }

        /// <summary>
        /// Lista os acessos do <paramref name="usuario"/>.
        /// </summary>
        /// <param name="usuario"></param>
        /// <returns>
        /// Um <c>List&lt;<see cref="NivelAcesso"/>&gt;</c> contendo os niveis de acesso.
        /// </returns>
        public List<NivelAcesso> Listar(Usuario usuario)
        {
            // A user with no rows gets an empty list, never null.
            List<NivelAcesso> niveis = new List<NivelAcesso>();
            using (NpgsqlCommand cmd = _Conexao.GetCommand("select * from usuario_nivelacesso where usuario_id = @usuario_id"))
            {
                cmd.Parameters.AddWithValue("usuario_id", NpgsqlTypes.NpgsqlDbType.Integer, usuario.Id);
                using (NpgsqlDataReader reader = _Conexao.ExecuteReader(cmd))
                {
                    while (reader.Read())
                    {
                        niveis.Add(DataReaderToClass(reader));
                    }
                }
            }

            return niveis;
        }

        /// <summary>
        /// Converte um <see cref="NpgsqlDataReader"/> em um <see cref="NivelAcesso"/>
        /// </summary>
        /// <param name="reader"></param>
        /// <returns>
        /// Um <c><see cref="NivelAcesso"/></c>
        /// </returns>
        private NivelAcesso DataReaderToClass(System.Data.Common.DbDataReader reader)
        {
            // Only Id is filled from usuario_nivelacesso. Callers that need other NivelAcesso
            // fields must load them separately.
            NivelAcesso nivel = new NivelAcesso
            {
                Id = int.Parse(reader["nivel_id"].ToString()),
            };

            return nivel;
        }
    }
}
