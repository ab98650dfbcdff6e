/*
 * Reads and writes the phone numbers attached to an Obra in PostgreSQL through the inherited
 * _Conexao, creating one command per call and disposing it at the end of the call. Saving goes
 * through the stored procedure sp_obratelefone, and deleting, loading one record and listing an
 * obra's phones use plain SQL on the obratelefone table. Rows are mapped by DataReaderToClass,
 * which links each phone to an Obra that holds only its id.
 */
using Lorlaren.Tools;
using Npgsql;
using Lorlaren.Core.Model;
using System.Data;
using System.Collections.Generic;

namespace Lorlaren.Core.Dal.Ado.Postgresql
{
    sealed class ObraTelefoneAdoPg : ClasseAdoPg, IObraTelefoneAdo
    {
        #region Construtor
        public ObraTelefoneAdoPg(Conexao conexao) : base(conexao) { }
        #endregion

        #region SALVAR
        /// <summary>
        /// telefone.Obra must not be null, because its Id is read to fill _obra_id.
        /// </summary>
        public void Salvar(ObraTelefone telefone)
        {
            using (var cmd = _Conexao.GetCommand("sp_obratelefone"))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("_obratelefone_id", NpgsqlTypes.NpgsqlDbType.Bigint, telefone.Id);
                cmd.Parameters.AddWithValue("_obra_id", NpgsqlTypes.NpgsqlDbType.Bigint, telefone.Obra.Id);
                cmd.Parameters.AddWithValue("_obratelefone_nome", NpgsqlTypes.NpgsqlDbType.Varchar, telefone.Nome);
                cmd.Parameters.AddWithValue("_obratelefone_numero", NpgsqlTypes.NpgsqlDbType.Varchar, telefone.Numero);
                cmd.Parameters.Add("_id", NpgsqlTypes.NpgsqlDbType.Integer);
                cmd.Parameters["_id"].Direction = System.Data.ParameterDirection.Output;
                _Conexao.Execute(cmd);
                // Writes the procedure's _id output back into telefone.Id, with the current Id
                // passed to StrToLongDef as its second argument.
                telefone.Id = Funcoes.StrToLongDef(cmd.Parameters["_id"].Value.ToString(), telefone.Id);
            }
        }
        #endregion

        #region Excluir
        public void Excluir(long id)
        {
            using (var cmd = _Conexao.GetCommand("delete from obratelefone where obratelefone_id = @obratelefone_id"))
            {
                cmd.Parameters.AddWithValue("obratelefone_id", NpgsqlTypes.NpgsqlDbType.Bigint, id);
                _Conexao.Execute(cmd);
            }
        }
        #endregion

        #region Carregar
        /// <summary>
        /// Returns the first row found mapped to an ObraTelefone, or null when no row matches the
        /// id.
        /// </summary>
        public ObraTelefone Carregar(long id)
        {
            using (var cmd = _Conexao.GetCommand("select * from obratelefone where obratelefone_id = @obratelefone_id"))
            {
                cmd.Parameters.AddWithValue("obratelefone_id", NpgsqlTypes.NpgsqlDbType.Bigint, id);
                using (var reader = _Conexao.ExecuteReader(cmd))
                    if (reader.Read())
                        return DataReaderToClass(reader);
            }

            return null;
        }
        #endregion

        #region Listar
        /// <summary>
        /// obra must not be null. With no matching rows the result is an empty list, and since the
        /// query has no order by, the rows come back in whatever order the database returns them.
        /// </summary>
        public List<ObraTelefone> Listar(Obra obra)
        {
            List<ObraTelefone> telefones = new List<ObraTelefone>();
            using (var cmd = _Conexao.GetCommand("select * from obratelefone where obra_id = @obra_id"))
            {
                cmd.Parameters.AddWithValue("obra_id", NpgsqlTypes.NpgsqlDbType.Bigint, obra.Id);
                using (var reader = _Conexao.ExecuteReader(cmd))
                {
                    while (reader.Read())
                    {
                        telefones.Add(DataReaderToClass(reader));
                    }
                }
            }

            return telefones;
        }
        #endregion

        #region DataReaderToClass
        /// <summary>
        /// A NULL in obratelefone_id or obra_id turns into an empty string, and long.Parse throws
        /// on it. Nome and Numero become empty strings when their columns are NULL.
        /// </summary>
        private ObraTelefone DataReaderToClass(NpgsqlDataReader reader)
        {
            return new ObraTelefone
            {
                Id = long.Parse(reader["obratelefone_id"].ToString()),
                Obra = new Obra { Id = long.Parse(reader["obra_id"].ToString()) },
                Nome = reader["obratelefone_nome"].ToString(),
                Numero = reader["obratelefone_numero"].ToString()
            };
        }
        #endregion
    }
}
