/*
 * Stores equivalence rules in tabelasped_equivalencia, keyed by equivalence type and an output
 * value held as text in equivalencia_saida. Each rule carries a list of input strings, saved as a
 * varchar array, and two failure messages, one internal and one interstate. Salvar hands
 * everything to the stored procedure sp_tabelasped_equivalencia. Excluir and Carregar find a row
 * by type and the nullable output integer converted to text. DataReaderToClass rebuilds objects
 * for both Carregar and Listar.
 */
namespace Lorlaren.Core.Dal.Ado.Postgresql
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Npgsql;
    using Lorlaren.Core.Model;
    using Lorlaren.Tools;

    internal sealed class TabelaSpedEquivalenciaAdoPg : ClasseAdoPg, ITabelaSpedEquivalenciaAdo
    {
        public TabelaSpedEquivalenciaAdoPg(Conexao conexao) : base(conexao) { }

        public void Salvar(TabelaSpedEquivalencia equivalencia)
        {
            using (NpgsqlCommand command = _Conexao.GetCommand("sp_tabelasped_equivalencia"))
            {
                command.CommandType = System.Data.CommandType.StoredProcedure;
                command.Parameters.AddWithValue("_equivalencia_tipo", NpgsqlTypes.NpgsqlDbType.Smallint, Convert.ToInt32(equivalencia.Tipo));
                // The column receives SaidaProxy, while reading back sets Saida through int.Parse.
                // The stored text must therefore be an integer for Carregar and Listar to succeed.
                command.Parameters.AddWithValue("_equivalencia_saida", NpgsqlTypes.NpgsqlDbType.Varchar, equivalencia.SaidaProxy);
                // A null Entradas list is sent as DBNull, so the column becomes NULL rather than
                // an empty array. The object cast gives both branches of the conditional one type.
                command.Parameters.AddWithValue("_equivalencia_entrada", NpgsqlTypes.NpgsqlDbType.Array | NpgsqlTypes.NpgsqlDbType.Varchar, equivalencia.Entradas == null ? DBNull.Value : (object)equivalencia.Entradas);
                command.Parameters.AddWithValue("_equivalencia_mensageminterna", NpgsqlTypes.NpgsqlDbType.Varchar, equivalencia.MensagemFalhaInterna);
                command.Parameters.AddWithValue("_equivalencia_mensageminterestadual", NpgsqlTypes.NpgsqlDbType.Varchar, equivalencia.MensagemFalhaInterestadual);
                _Conexao.Execute(command);
            }
        }

        /// <summary>
        /// original is compared with equivalencia_saida as its decimal text, or as an empty string
        /// when null, which mirrors the text key Carregar uses.
        /// </summary>
        public void Excluir(SpedEquivalenciaTipo tipo, int? original)
        {
            using (NpgsqlCommand command = _Conexao.GetCommand("delete from tabelasped_equivalencia where equivalencia_tipo = @equivalencia_tipo and equivalencia_saida = @equivalencia_saida"))
            {
                command.Parameters.AddWithValue("equivalencia_tipo", NpgsqlTypes.NpgsqlDbType.Smallint, Convert.ToInt32(tipo));
                command.Parameters.AddWithValue("equivalencia_saida", NpgsqlTypes.NpgsqlDbType.Varchar, original.HasValue ? original.ToString() : string.Empty);
                _Conexao.Execute(command);
            }
        }

        public TabelaSpedEquivalencia Carregar(SpedEquivalenciaTipo tipo, int? original)
        {
            using (NpgsqlCommand command = _Conexao.GetCommand("select * from tabelasped_equivalencia where equivalencia_tipo = @equivalencia_tipo and equivalencia_saida = @equivalencia_saida"))
            {
                command.Parameters.AddWithValue("equivalencia_tipo", NpgsqlTypes.NpgsqlDbType.Smallint, Convert.ToInt32(tipo));
                command.Parameters.AddWithValue("equivalencia_saida", NpgsqlTypes.NpgsqlDbType.Varchar, original.HasValue ? original.ToString() : string.Empty);

                using (NpgsqlDataReader reader = _Conexao.ExecuteReader(command))
                {
                    if (reader.Read())
                        return (DataReaderToClass(reader));
                }
            }

            return (null);
        }

        /// <summary>
        /// Returns every rule unfiltered and unordered.
        /// </summary>
        public List<TabelaSpedEquivalencia> Listar()
        {
            List<TabelaSpedEquivalencia> lista = new List<TabelaSpedEquivalencia>();
            using (NpgsqlCommand command = _Conexao.GetCommand("select * from tabelasped_equivalencia"))
            {
                using (NpgsqlDataReader reader = _Conexao.ExecuteReader(command))
                {
                    while (reader.Read())
                        lista.Add(DataReaderToClass(reader));
                }
            }

            return (lista);
        }

        /// <summary>
        /// A NULL entrada column comes back as a null list, not an empty one, matching what Salvar
        /// writes for a null list. Both message columns become empty strings when NULL, because
        /// DBNull.ToString is empty.
        /// </summary>
        private TabelaSpedEquivalencia DataReaderToClass(System.Data.Common.DbDataReader reader)
        {
            return (new TabelaSpedEquivalencia()
            {
                Tipo = (SpedEquivalenciaTipo)short.Parse(reader["equivalencia_tipo"].ToString()),
                Saida = int.Parse(reader["equivalencia_saida"].ToString()),
                Entradas = reader["equivalencia_entrada"] == DBNull.Value ? null : ((string[])reader["equivalencia_entrada"]).ToList(),
                MensagemFalhaInterna = reader["equivalencia_mensageminterna"].ToString(),
                MensagemFalhaInterestadual = reader["equivalencia_mensageminterestadual"].ToString()
            });
        }
    }
}
