/*
 * Stores and reads cost centres, each made of an integer id and a name. Salvar passes both to
 * sp_centrocusto and copies the output key back through Funcoes.StrToIntDef. Carregar returns one
 * centre or null, and Listar returns all centres sorted by name; both map rows through
 * DataReaderToClass.
 */
using Npgsql;
using NpgsqlTypes;
using Lorlaren.Core.Model;
using System.Collections.Generic;
using System.Data;
using Lorlaren.Tools;

namespace Lorlaren.Core.Dal.Ado.Postgresql
{
    internal sealed class CentroCustoAdoPg : ClasseAdoPg, ICentroCustoAdo
    {
        public CentroCustoAdoPg(Conexao conexao) : base(conexao)
        {
        }
        /// <summary>
        /// Uses integer keys, unlike the bigint keys of bonificacao. The procedure's _id output and
        /// the current Id go to Funcoes.StrToIntDef, with the current Id passed as the default.
        /// </summary>
        public void Salvar(CentroCusto centro)
        {
            using (NpgsqlCommand _Cmd = _Conexao.GetCommand("sp_centrocusto"))
            {
                _Cmd.CommandType = CommandType.StoredProcedure;
                _Cmd.Parameters.AddWithValue("_centrocusto_id", NpgsqlDbType.Integer, centro.Id);
                _Cmd.Parameters.AddWithValue("_centrocusto_nome", NpgsqlDbType.Varchar, centro.Nome);

                _Cmd.Parameters.Add("_id", NpgsqlDbType.Integer);
                _Cmd.Parameters["_id"].Direction = ParameterDirection.Output;

                _Conexao.Execute(_Cmd);

                centro.Id = Funcoes.StrToIntDef(_Cmd.Parameters["_id"].Value.ToString(), centro.Id);
            }
        }
        /// <summary>
        /// Deletes by id; an id with no row deletes nothing.
        /// </summary>
        public void Excluir(int id)
        {
            using (NpgsqlCommand _Cmd = _Conexao.GetCommand("delete from centrocusto where centrocusto_id = @centrocusto_id"))
            {
                _Cmd.Parameters.AddWithValue("centrocusto_id", NpgsqlDbType.Integer, id);
                _Conexao.Execute(_Cmd);
            }
        }
        /// <summary>
        /// Returns null when no centre has the id.
        /// </summary>
        public CentroCusto Carregar(int id)
        {
            using (NpgsqlCommand _Cmd = _Conexao.GetCommand("select * from centrocusto where centrocusto_id = @centrocusto_id"))
            {
                _Cmd.Parameters.AddWithValue("centrocusto_id", NpgsqlDbType.Integer, id);
                using (NpgsqlDataReader _Reader = _Conexao.ExecuteReader(_Cmd))
                {
                    if (_Reader.Read())
                    {
                        return DataReaderToClass(_Reader);
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Has no filter, so every centre is returned, in ascending order of name.
        /// </summary>
        public List<CentroCusto> Listar()
        {
            List<CentroCusto> _Centros = new List<CentroCusto>();
            using (NpgsqlCommand _Cmd = _Conexao.GetCommand("select * from centrocusto order by centrocusto_nome"))
            {
                using (NpgsqlDataReader _Reader = _Conexao.ExecuteReader(_Cmd))
                {
                    while (_Reader.Read())
                    {
                        _Centros.Add(DataReaderToClass(_Reader));
                    }
                }
            }
            return _Centros;
        }
        /// <summary>
        /// Maps only the id and name columns of a row.
        /// </summary>
        private CentroCusto DataReaderToClass(NpgsqlDataReader reader)
        {
            CentroCusto _Centro = new CentroCusto()
            {
                Id   = int.Parse(reader["centrocusto_id"].ToString()),
                Nome = reader["centrocusto_nome"].ToString()
            };
            return _Centro;
        }
    }
}
