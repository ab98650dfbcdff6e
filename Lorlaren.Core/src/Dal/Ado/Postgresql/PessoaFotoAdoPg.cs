/*
 * Saves, deletes and loads person photos keyed by person id. Salvar hands the person id and raw
 * bytes to a stored procedure, Excluir removes every photo row of that person, and Carregar
 * returns the first matching row or null.
 */
using Npgsql;
using NpgsqlTypes;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using System.Data.Common;
using System.Linq;

namespace Lorlaren.Core.Dal.Ado.Postgresql
{
    internal sealed class PessoaFotoAdoPg : ClasseAdoPg, IPessoaFotoAdo
    {
        public PessoaFotoAdoPg(Conexao conexao) : base(conexao) { }

        public void Salvar(PessoaFoto foto)
        {
            using var cmd = _Conexao.GetCommand("sp_pessoafoto");
            cmd.CommandType = System.Data.CommandType.StoredProcedure;
            cmd.Parameters.AddWithValue("_pessoa_id", NpgsqlDbType.Bigint, foto.PessoaId);
            cmd.Parameters.AddWithValue("_pessoafoto_foto", NpgsqlDbType.Bytea, foto.Foto);
            _Conexao.Execute(cmd);
        }
        public void Excluir(long id)
        {
            // The id here is a person id, not a photo id, so all photo rows of that person are
            // deleted.
            using var cmd = _Conexao.GetCommand("delete from pessoafoto where pessoa_id = @pessoa_id");
            cmd.Parameters.AddWithValue("pessoa_id", NpgsqlDbType.Bigint, id);
            _Conexao.Execute(cmd);
        }
        public PessoaFoto Carregar(long id)
        {
            using var cmd = _Conexao.GetCommand("select * from pessoafoto where pessoa_id = @pessoa_id");
            cmd.Parameters.AddWithValue("pessoa_id", NpgsqlDbType.Bigint, id);

            using var reader = _Conexao.ExecuteReader(cmd);
            if (reader.Read())
                return DataReaderToClass(reader);
            return null;
        }
        /// <summary>
        /// The photo column is cast straight to byte[], so a NULL value (DBNull) makes the cast
        /// throw instead of yielding null.
        /// </summary>
        private PessoaFoto DataReaderToClass(DbDataReader reader)
        {
            return new PessoaFoto
            {
                PessoaId = long.Parse(reader["pessoa_id"].ToString()),
                Foto = (byte[])reader["pessoafoto_foto"]
            };

        }
    }
}
