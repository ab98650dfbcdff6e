/*
 * Stores and reads a person's addresses. Salvar sends every address field to a stored procedure
 * and writes the id from its output parameter back onto the entity. Excluir and Carregar act on
 * one address by its id. Listar returns a person's addresses joined to their city, optionally
 * filtered by the show-on-sale flag. DataReaderToClass maps the address columns of one row, and
 * Listar adds the city from the same row through CidadeAdoPg's mapper.
 */
using Npgsql;
using NpgsqlTypes;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Text;

namespace Lorlaren.Core.Dal.Ado.Postgresql
{
    internal sealed class PessoaEnderecoAdoPg : ClasseAdoPg, IPessoaEnderecoAdo
    {
        public PessoaEnderecoAdoPg(Conexao conexao) : base(conexao) { }
        public void Salvar(PessoaEndereco endereco)
        {
            using var cmd = _Conexao.GetCommand("sp_pessoaendereco");
            cmd.CommandType = System.Data.CommandType.StoredProcedure;
            cmd.Parameters.AddWithValue("_pessoaendereco_id", NpgsqlDbType.Bigint, endereco.Id);
            cmd.Parameters.AddWithValue("_pessoa_id", NpgsqlDbType.Bigint, endereco.IdPessoa);
            // The enum is sent as its short value, and DataReaderToClass casts the stored short
            // back to TipoEndereco.
            cmd.Parameters.AddWithValue("_pessoaendereco_tipo", NpgsqlDbType.Smallint, Convert.ToInt16(endereco.Tipo));
            cmd.Parameters.AddWithValue("_pessoaendereco_logradouro", NpgsqlDbType.Varchar, endereco.Endereco.Logradouro);
            cmd.Parameters.AddWithValue("_pessoaendereco_numero", NpgsqlDbType.Varchar, endereco.Endereco.Numero);
            cmd.Parameters.AddWithValue("_pessoaendereco_complemento", NpgsqlDbType.Varchar, endereco.Endereco.Complemento);
            cmd.Parameters.AddWithValue("_pessoaendereco_pontoreferencia", NpgsqlDbType.Varchar, endereco.Endereco.PontoReferencia);
            cmd.Parameters.AddWithValue("_pessoaendereco_cep", NpgsqlDbType.Varchar, endereco.Endereco.Cep);
            cmd.Parameters.AddWithValue("_pessoaendereco_bairro", NpgsqlDbType.Varchar, endereco.Endereco.Bairro);
            // Both flags are stored as smallint 1 or 0. Reading compares the text to "1", so any
            // other stored value reads back as false.
            cmd.Parameters.AddWithValue("_pessoaendereco_mostranavenda", NpgsqlDbType.Smallint, endereco.Endereco.MostraNaVenda ? 1 : 0);
            cmd.Parameters.AddWithValue("_pessoaendereco_isvalidado", NpgsqlDbType.Smallint, endereco.IsValidado ? 1 : 0);
            cmd.Parameters.AddWithValue("_cidade_id", NpgsqlDbType.Integer, endereco.Endereco.Cidade.Id);
            // The output parameter must be added before Execute so the procedure's _id result has
            // somewhere to land.
            cmd.Parameters.Add("_id", NpgsqlDbType.Bigint);
            cmd.Parameters["_id"].Direction = System.Data.ParameterDirection.Output;
            _Conexao.Execute(cmd);
            // The output value's text is converted with StrToLongDef, with the entity's current Id
            // as the second argument.
            endereco.Id = cmd.Parameters["_id"].Value.ToString().StrToLongDef(endereco.Id);
        }
        public void Excluir(long id)
        {
            using var cmd = _Conexao.GetCommand("delete from pessoaendereco where pessoaendereco_id = @pessoaendereco_id");
            cmd.Parameters.AddWithValue("pessoaendereco_id", NpgsqlDbType.Bigint, id);
            _Conexao.Execute(cmd);

        }
        /// <summary>
        /// The result carries a Cidade holding only its id; Listar is the method that fills the
        /// full city.
        /// </summary>
        public PessoaEndereco Carregar(long id)
        {
            using var cmd = _Conexao.GetCommand("select * from pessoaendereco where pessoaendereco_id = @pessoaendereco_id");
            cmd.Parameters.AddWithValue("pessoaendereco_id", NpgsqlDbType.Bigint, id);

            using var reader = _Conexao.ExecuteReader(cmd);
            if (reader.Read())
                return DataReaderToClass(reader);
            return null;

        }
        /// <summary>
        /// A null mostranavenda means no filter. For example, Listar(p, true) adds the extra clause
        /// and binds 1, and false binds 0. The clause and its parameter are added under the same
        /// condition, so they must be changed together.
        /// </summary>
        public List<PessoaEndereco> Listar(Pessoa pessoa, bool? mostranavenda)
        {
            StringBuilder sql = new StringBuilder();
            sql.AppendLine("select pessoaendereco.*, cidade.* from pessoaendereco");
            sql.AppendLine("inner join cidade on cidade.cidade_id = pessoaendereco.cidade_id");
            sql.AppendLine("where pessoa_id = @pessoa_id");
            if (mostranavenda != null)
                sql.AppendLine("and pessoaendereco.pessoaendereco_mostranavenda =@pessoaendereco_mostranavenda");

            var lista = new List<PessoaEndereco>();

            using var cmd = _Conexao.GetCommand(sql.ToString());
            cmd.Parameters.AddWithValue("pessoa_id", NpgsqlDbType.Bigint, pessoa.Id);
            if (mostranavenda != null)
                cmd.Parameters.AddWithValue("pessoaendereco_mostranavenda", NpgsqlDbType.Smallint, mostranavenda.Value ? 1 : 0);

            using var reader = _Conexao.ExecuteReader(cmd);
            while (reader.Read())
            {
                var pesquisa = DataReaderToClass(reader);
                // This replaces the id-only Cidade set by DataReaderToClass with one mapped from
                // the cidade.* columns of the same row. A new CidadeAdoPg is built per row on
                // _ConexaoOrigem.
                pesquisa.Endereco.Cidade = new CidadeAdoPg(_ConexaoOrigem).DataReaderToClass(reader);
                lista.Add(pesquisa);
            }
            return lista;
        }
        /// <summary>
        /// NULL text columns come back as empty strings. NULL ids, type or city id make Parse
        /// throw.
        /// </summary>
        public PessoaEndereco DataReaderToClass(DbDataReader reader)
        {
            return new PessoaEndereco
            {
                Id = long.Parse(reader["pessoaendereco_id"].ToString()),
                IdPessoa = long.Parse(reader["pessoa_id"].ToString()),
                Tipo = (TipoEndereco)short.Parse(reader["pessoaendereco_tipo"].ToString()),
                IsValidado = reader["pessoaendereco_isvalidado"].ToString() == "1",
                Endereco = new Endereco
                {
                    Logradouro = reader["pessoaendereco_logradouro"].ToString(),
                    Numero = reader["pessoaendereco_numero"].ToString(),
                    Complemento = reader["pessoaendereco_complemento"].ToString(),
                    PontoReferencia = reader["pessoaendereco_pontoreferencia"].ToString(),
                    Cep = reader["pessoaendereco_cep"].ToString(),
                    Bairro = reader["pessoaendereco_bairro"].ToString(),
                    Cidade = new Cidade { Id = int.Parse(reader["cidade_id"].ToString()) },
                    MostraNaVenda = reader["pessoaendereco_mostranavenda"].ToString() == "1"
                }
            };
        }
    }
}
