using Npgsql;

using System;
using System.Collections.Generic;

using Lorlaren.Core.Model;

namespace Lorlaren.Core.Dal.Ado.Postgresql
{
    /// <summary>
    /// PostgreSQL Usuario Modulo implementation
    /// </summary>
    /// <seealso cref="Lorlaren.Core.Dal.Ado.Postgresql.ClasseAdoPg" />
    /// <seealso cref="Lorlaren.Core.Dal.Ado.IUsuarioModuloAdo" />
    internal sealed class UsuarioModuloAdoPg : ClasseAdoPg, IUsuarioModuloAdo
    {
        /// <summary>
        /// Construtor.
        /// </summary>
        /// <param name="conexao">
        /// Conexao com o banco de dados.
        /// </param>
        public UsuarioModuloAdoPg(Conexao conexao) : base(conexao)
        {
        }

        /// <summary>
        /// Salva o <paramref name="modulo"/> do <paramref name="usuario"/>.
        /// </summary>
        /// <param name="usuario"></param>
        /// <param name="modulo"></param>
        public void Salvar(Usuario usuario, Modulo modulo)
        {
            using NpgsqlCommand cmd = _Conexao.GetCommand("sp_usuario_modulo");
            // Runs as a stored procedure call, so the parameter names must match the argument
            // names of sp_usuario_modulo, including the leading underscore.
            cmd.CommandType = System.Data.CommandType.StoredProcedure;
            cmd.Parameters.AddWithValue("_usuario_id", NpgsqlTypes.NpgsqlDbType.Integer, usuario.Id);
            // The module is stored as its numeric enum value. Renumbering Modulo members would
            // change the meaning of rows already saved.
            cmd.Parameters.AddWithValue("_modulo", NpgsqlTypes.NpgsqlDbType.Integer, Convert.ToInt32(modulo));

            _Conexao.Execute(cmd);
        }

        /// <summary>
        /// Exclui o <paramref name="modulo"/> do <paramref name="usuario"/>.
        /// </summary>
        /// <param name="usuario"></param>
        /// <param name="modulo"></param>
        public void Excluir(Usuario usuario, Modulo modulo)
        {
            using NpgsqlCommand cmd = _Conexao.GetCommand("delete from usuario_modulo where usuario_id = @usuario_id and modulo = @modulo");
            // Npgsql binds these names without the "@" to the @usuario_id and @modulo placeholders
            // in the text.
            cmd.Parameters.AddWithValue("usuario_id", NpgsqlTypes.NpgsqlDbType.Integer, usuario.Id);
            cmd.Parameters.AddWithValue("modulo", NpgsqlTypes.NpgsqlDbType.Integer, Convert.ToInt32(modulo));

            _Conexao.Execute(cmd);
        }

        /// <summary>
        /// Lista os modulos que o <paramref name="usuario"/> possui acesso.
        /// </summary>
        /// <param name="usuario"></param>
        /// <returns>
        /// Um <c>List&lt;<see cref="Modulo"/>&gt;</c> contendo os modulos.
        /// </returns>
        public List<Modulo> Listar(Usuario usuario)
        {
            // A user with no rows gets an empty list, never null.
            List<Modulo> modulos = new List<Modulo>();
            using (NpgsqlCommand cmd = _Conexao.GetCommand("select * from usuario_modulo where usuario_id = @usuario_id"))
            {
                cmd.Parameters.AddWithValue("usuario_id", NpgsqlTypes.NpgsqlDbType.Integer, usuario.Id);
                using (NpgsqlDataReader reader = _Conexao.ExecuteReader(cmd))
                {
                    while (reader.Read())
                    {
                        modulos.Add(DataReaderToClass(reader));
                    }
                }
            }

            return modulos;
        }

        /// <summary>
        /// Converte um <see cref="NpgsqlDataReader"/> em um <see cref="Modulo"/>
        /// </summary>
        /// <param name="reader"></param>
        /// <returns>
        /// Um <c><see cref="Modulo"/></c>
        /// </returns>
        private Modulo DataReaderToClass(System.Data.Common.DbDataReader reader)
        {
            // This reads back the number written by Salvar and casts it to Modulo. It must stay
            // consistent with the Convert.ToInt32 used there.
            return (Modulo)int.Parse(reader["modulo"].ToString());
        }
    }
}
