/*
 * Stores and reads a person's contact records in pessoa_contato as PessoaContato objects. Salvar
 * calls the sp_pessoa_contato procedure and takes the id from its output parameter. Excluir and
 * Carregar work on the primary key, and Listar returns one person's contacts in date order, with
 * every read mapped by DataReaderToClass.
 */
using Npgsql;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Dal.Ado;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace Lorlaren.Core.Dal.Ado.Postgresql
{
    sealed class PessoaContatoAdoPg : ClasseAdoPg, IPessoaContatoAdo
    {
        public PessoaContatoAdoPg(Conexao conexao) : base(conexao) { }

        /// <summary>
        /// Parceiro must be non-null. The current Id goes in, and the _id output comes back through
        /// StrToLongDef with the previous Id as the default.
        /// </summary>
        public void Salvar(PessoaContato contato)
        {
            using (NpgsqlCommand cmd = _Conexao.GetCommand("sp_pessoa_contato"))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("_pessoacontato_id", NpgsqlTypes.NpgsqlDbType.Bigint, contato.Id);
                cmd.Parameters.AddWithValue("_pessoa_id", NpgsqlTypes.NpgsqlDbType.Bigint, contato.Parceiro.Id);
                // Tipo is sent as its numeric enum value, and DataReaderToClass casts the smallint
                // back to TipoPessoaContato.
                cmd.Parameters.AddWithValue("_pessoacontato_tipo", NpgsqlTypes.NpgsqlDbType.Smallint, Convert.ToInt16(contato.Tipo));
                // The flag is stored as 1 or 0. On read only 1 counts as true, so any other stored
                // value reads as false.
                cmd.Parameters.AddWithValue("_pessoacontato_hasbrinde", NpgsqlTypes.NpgsqlDbType.Smallint, contato.HasBrinde ? 1 : 0);
                cmd.Parameters.AddWithValue("_pessoacontato_data", NpgsqlTypes.NpgsqlDbType.Date, contato.Data);
                cmd.Parameters.AddWithValue("_pessoacontato_observacao", NpgsqlTypes.NpgsqlDbType.Varchar, contato.Observacao);
                cmd.Parameters.Add("_id", NpgsqlTypes.NpgsqlDbType.Integer);
                cmd.Parameters["_id"].Direction = ParameterDirection.Output;
                _Conexao.Execute(cmd);
                contato.Id = cmd.Parameters["_id"].Value.ToString().StrToLongDef(contato.Id);
            }
        }
        public void Excluir(long id)
        {
            using (var cmd = _Conexao.GetCommand("delete from pessoa_contato where pessoacontato_id = @pessoacontato_id"))
            {
                cmd.Parameters.AddWithValue("pessoacontato_id", NpgsqlTypes.NpgsqlDbType.Integer, id);
                _Conexao.Execute(cmd);
            }
        }
        /// <summary>
        /// Returns null when no contact has that id.
        /// </summary>
        public PessoaContato Carregar(long id)
        {
            using (var cmd = _Conexao.GetCommand("select * from pessoa_contato where pessoacontato_id = @pessoacontato_id"))
            {
                cmd.Parameters.AddWithValue("pessoacontato_id", NpgsqlTypes.NpgsqlDbType.Integer, id);
                using (var reader = _Conexao.ExecuteReader(cmd))
                {
                    if (reader.Read())
                        return DataReaderToClass(reader);
                }
            }
            return null;
        }
        public List<PessoaContato> Listar(Pessoa pessoa)
        {
            List<PessoaContato> lista = new List<PessoaContato>();
            // Results are ordered by contact date, and contacts on the same date have no fixed
            // order among themselves.
            using (var cmd = _Conexao.GetCommand("select * from pessoa_contato where pessoa_id = @pessoa_id order by pessoacontato_data"))
            {
                cmd.Parameters.AddWithValue("pessoa_id", NpgsqlTypes.NpgsqlDbType.Bigint, pessoa.Id);
                using (var reader = _Conexao.ExecuteReader(cmd))
                {
                    while (reader.Read())
                    {
                        lista.Add(DataReaderToClass(reader));
                    }
                }
            }
            return lista;
        }

        /// <summary>
        /// Every column except observacao is parsed directly, so a null in any of them makes the
        /// parse throw. Data is obtained by DateTime.Parse of the value's text form.
        /// </summary>
        PessoaContato DataReaderToClass(Npgsql.NpgsqlDataReader reader)
        {
            PessoaContato c = new PessoaContato()
            {
                Id = long.Parse(reader["pessoacontato_id"].ToString()),
                Parceiro = new Pessoa() { Id = long.Parse(reader["pessoa_id"].ToString()) },
                Tipo = (TipoPessoaContato)short.Parse(reader["pessoacontato_tipo"].ToString()),
                HasBrinde = short.Parse(reader["pessoacontato_hasbrinde"].ToString()) == 1,
                Data = DateTime.Parse(reader["pessoacontato_data"].ToString()),
                Observacao = reader["pessoacontato_observacao"].ToString()
            };
            return c;
        }
    }
}
