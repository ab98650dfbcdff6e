/*
 * Stores the addresses attached to a Dfe in the dfe_endereco table, one row per address kind,
 * found by the pair of Dfe id and DfeEnderecoTipo rather than by a row id of its own. Saving calls
 * the sp_dfe_endereco procedure with the address and party data. Deleting and loading use that
 * same pair as the key, and listing returns every kind for one Dfe. Each row read is turned into
 * an object by DataReaderToClass.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Npgsql;
using Lorlaren.Core.Model;
using Lorlaren.Tools;

namespace Lorlaren.Core.Dal.Ado.Postgresql
{
    /// <summary>
    /// Uses the connection from the ClasseAdoPg base and keeps no state of its own, so each call
    /// builds and disposes its own command.
    /// </summary>
    internal sealed class DfeEnderecoAdoPg : ClasseAdoPg, IDfeEnderecoAdo
    {
        #region Construtores
        public DfeEnderecoAdoPg(Conexao conexao)
            : base(conexao)
        {
        }
        # endregion

        #region Membros de IDfeEnderecoAdo
        /// <summary>
        /// Requires endereco.Dfe, endereco.Endereco and endereco.Endereco.Cidade to be set, since
        /// their members are read without checks; no output parameter is read, so nothing is
        /// written back onto the object.
        /// </summary>
        public void Salvar(DfeEndereco endereco)
        {
            // Monta a consulta sql
            using (var cmd = _Conexao.GetCommand("sp_dfe_endereco"))
            {
                cmd.CommandType = CommandType.StoredProcedure;

                // _dfe_id together with _dfeendereco_tipo is the pair that Carregar and Excluir
                // use to find this row again.
                cmd.Parameters.AddWithValue("_dfe_id", NpgsqlTypes.NpgsqlDbType.Bigint, endereco.Dfe.Id);
                // The kind is sent as its integer in a smallint column, and Excluir and Carregar
                // use the same Convert.ToInt32 so the values match; for example a tipo with
                // underlying value 1 is stored and searched as 1.
                cmd.Parameters.AddWithValue("_dfeendereco_tipo", NpgsqlTypes.NpgsqlDbType.Smallint,
                    Convert.ToInt32(endereco.Tipo));
                // The address text fields are taken straight from the nested Endereco object, with
                // no DBNull substitution.
                cmd.Parameters.AddWithValue("_dfeendereco_logradouro", NpgsqlTypes.NpgsqlDbType.Varchar,
                    endereco.Endereco.Logradouro);
                cmd.Parameters.AddWithValue("_dfeendereco_numero", NpgsqlTypes.NpgsqlDbType.Varchar,
                    endereco.Endereco.Numero);
                cmd.Parameters.AddWithValue("_dfeendereco_complemento", NpgsqlTypes.NpgsqlDbType.Varchar,
                    endereco.Endereco.Complemento);
                cmd.Parameters.AddWithValue("_dfeendereco_referencia", NpgsqlTypes.NpgsqlDbType.Varchar,
                    endereco.Endereco.PontoReferencia);
                cmd.Parameters.AddWithValue("_dfeendereco_cep", NpgsqlTypes.NpgsqlDbType.Varchar,
                    endereco.Endereco.Cep);
                cmd.Parameters.AddWithValue("_dfeendereco_bairro", NpgsqlTypes.NpgsqlDbType.Varchar,
                    endereco.Endereco.Bairro);
                // The city is stored only as its id; DataReaderToClass rebuilds a Cidade holding
                // just that id.
                cmd.Parameters.AddWithValue("_cidade_id", NpgsqlTypes.NpgsqlDbType.Integer,
                    endereco.Endereco.Cidade.Id);

                // These party fields sit on DfeEndereco itself, not on the nested Endereco, and
                // are read back from the same row.
                cmd.Parameters.AddWithValue("_dfeendereco_cnpj", NpgsqlTypes.NpgsqlDbType.Varchar, endereco.Cnpj);
                cmd.Parameters.AddWithValue("_dfeendereco_inscricaoestadual", NpgsqlTypes.NpgsqlDbType.Varchar,
                    endereco.InscricaoEstadual);
                cmd.Parameters.AddWithValue("_dfeendereco_razaosocial", NpgsqlTypes.NpgsqlDbType.Varchar,
                    endereco.RazaoSocial);
                cmd.Parameters.AddWithValue("_dfeendereco_telefone", NpgsqlTypes.NpgsqlDbType.Varchar,
                    endereco.Telefone);
                cmd.Parameters.AddWithValue("_dfeendereco_email", NpgsqlTypes.NpgsqlDbType.Varchar, endereco.Email);

                // Execute a query
                _Conexao.Execute(cmd);
            }
        }

        /// <summary>
        /// Removes the address of one kind for the Dfe; rows of other kinds for the same Dfe are
        /// kept.
        /// </summary>
        public void Excluir(Dfe dfe, DfeEnderecoTipo tipo)
        {
            // Monta a consulta sql
            using (var cmd =
                _Conexao.GetCommand(" delete from dfe_endereco " +
                                    " where dfe_id = @dfe_id and dfeendereco_tipo = @dfeendereco_tipo"))
            {
                // Substitui os parametros na consulta
                cmd.Parameters.AddWithValue("dfe_id", NpgsqlTypes.NpgsqlDbType.Bigint, dfe.Id);
                // Converted exactly as in Salvar, so the smallint compared here is the same number
                // that was stored.
                cmd.Parameters.AddWithValue("dfeendereco_tipo", NpgsqlTypes.NpgsqlDbType.Smallint, Convert.ToInt32(tipo));

                _Conexao.Execute(cmd);
            }
        }

        /// <summary>
        /// Returns the first row matching the Dfe and kind, or null when there is none; the reader
        /// and command are disposed on both paths.
        /// </summary>
        public DfeEndereco Carregar(Dfe dfe, DfeEnderecoTipo tipo)
        {
            // Monta a consulta sql
            using (var cmd =
                _Conexao.GetCommand(" select * from dfe_endereco " +
                                    " where dfe_id = @dfe_id and dfeendereco_tipo = @dfeendereco_tipo"))
            {
                // Substitui os parametros na consulta
                cmd.Parameters.AddWithValue("dfe_id", NpgsqlTypes.NpgsqlDbType.Bigint, dfe.Id);
                cmd.Parameters.AddWithValue("dfeendereco_tipo", NpgsqlTypes.NpgsqlDbType.Smallint, Convert.ToInt32(tipo));

                // Executa a instrução sql
                using (NpgsqlDataReader reader = _Conexao.ExecuteReader(cmd))
                    // Percorre os registros retornados
                    if (reader.Read())
                        return DataReaderToClass(reader);
            }

            // caso não encontre o registro retorna null
            return null;
        }

        /// <summary>
        /// The query has no ORDER BY, so the order of kinds in the list is whatever PostgreSQL
        /// returns; a Dfe with no addresses yields an empty list.
        /// </summary>
        public List<DfeEndereco> Listar(Dfe dfe)
        {
            // Cria uma lista de endereços que será o retorno da função
            var l_DfeEnderecoCollection = new List<DfeEndereco>();

            // Monta a consulta sql
            using (var cmd =
                _Conexao.GetCommand(" select * from dfe_endereco where dfe_id = @dfe_id"))
            {
                cmd.Parameters.AddWithValue("dfe_id", NpgsqlTypes.NpgsqlDbType.Bigint, dfe.Id);

                // Executa a instrução sql
                using (NpgsqlDataReader reader = _Conexao.ExecuteReader(cmd))
                    // Percorre os registros retornados
                    while (reader.Read())
                    {
                        // carrega o DfeEndereco da linha atual para dentro da coleção
                        l_DfeEnderecoCollection.Add(DataReaderToClass(reader));
                    }
            }

            return l_DfeEnderecoCollection;
        }
        # endregion

        #region Metodos de manipulação dos dados

        /// <summary>
        /// Reads the current row; Dfe and Cidade are new objects holding only their ids. NULL text
        /// columns become empty strings through DBNull.ToString, while dfe_id, dfeendereco_tipo and
        /// cidade_id must hold numbers, because long.Parse and int.Parse throw FormatException on
        /// empty text.
        /// </summary>
        private DfeEndereco DataReaderToClass(NpgsqlDataReader reader)
        {
            var endereco =
                new DfeEndereco
                {
                    Dfe = new Dfe
                    {
                        Id = long.Parse(reader["dfe_id"].ToString())
                    },
                    Tipo = (DfeEnderecoTipo)int.Parse(reader["dfeendereco_tipo"].ToString()),
                    Endereco = new Endereco
                    {
                        Logradouro = reader["dfeendereco_logradouro"].ToString(),
                        Numero = reader["dfeendereco_numero"].ToString(),
                        Complemento = reader["dfeendereco_complemento"].ToString(),
                        PontoReferencia = reader["dfeendereco_referencia"].ToString(),
                        Cep = reader["dfeendereco_cep"].ToString(),
                        Bairro = reader["dfeendereco_bairro"].ToString(),
                        Cidade = new Cidade
                        {
                            Id = int.Parse(reader["cidade_id"].ToString())
                        }
                    },
                    Cnpj = reader["dfeendereco_cnpj"].ToString(),
                    InscricaoEstadual = reader["dfeendereco_inscricaoestadual"].ToString(),
                    RazaoSocial = reader["dfeendereco_razaosocial"].ToString(),
                    Telefone = reader["dfeendereco_telefone"].ToString(),
                    Email = reader["dfeendereco_email"].ToString()
                };
            return endereco;
        }

        #endregion
    }
}
