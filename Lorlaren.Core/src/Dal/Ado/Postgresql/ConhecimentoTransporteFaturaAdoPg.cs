/*
 * Manages the conhecimento_transporte_fatura table, which links transport documents and faturas in
 * both directions. Salvar adds a pair through the sp_conhecimento_transporte_fatura procedure, and
 * Excluir removes one pair. The two Listar overloads join from the link table to one side and map
 * each row with that side's DataReaderToClass, on a mapper built from _ConexaoOrigem.
 */
using Npgsql;
using NpgsqlTypes;
using Lorlaren.Core.Model;
using System.Collections.Generic;
using System.Text;

namespace Lorlaren.Core.Dal.Ado.Postgresql
{
    internal sealed class ConhecimentoTransporteFaturaAdoPg : ClasseAdoPg, IConhecimentoTransporteFaturaAdo
    {
        public ConhecimentoTransporteFaturaAdoPg(Conexao conexao) : base(conexao) { }

        #region Manipulação de dados

        /// <summary>
        /// Both objects must be non-null with ids set. What happens when the pair already exists is
        /// decided by the procedure.
        /// </summary>
        public void Salvar(ConhecimentoTransporte conhecimento, Fatura fatura)
        {
            using (NpgsqlCommand cmd = _Conexao.GetCommand("sp_conhecimento_transporte_fatura"))
            {
                cmd.CommandType = System.Data.CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("_conhecimento_id", NpgsqlDbType.Bigint, conhecimento.Id);
                cmd.Parameters.AddWithValue("_fatura_id", NpgsqlDbType.Bigint, fatura.Id);

                _Conexao.Execute(cmd);
            }
        }

        /// <summary>
        /// Only the row matching both ids is deleted; other faturas of the same document stay
        /// linked.
        /// </summary>
        public void Excluir(ConhecimentoTransporte conhecimento, Fatura fatura)
        {
            using (NpgsqlCommand cmd = _Conexao.GetCommand("delete from conhecimento_transporte_fatura where conhecimento_id = @conhecimento_id and fatura_id = @fatura_id"))
            {
                cmd.Parameters.AddWithValue("conhecimento_id", NpgsqlDbType.Bigint, conhecimento.Id);
                cmd.Parameters.AddWithValue("fatura_id", NpgsqlDbType.Bigint, fatura.Id);
                _Conexao.Execute(cmd);
            }
        }

        #endregion

        #region Métodos de consulta

        /// <summary>
        /// Returns every fatura linked to the document, in no set order, or an empty list when
        /// there is none. Only fatura.* is selected, so each row has the shape of a plain fatura
        /// row for mapping.
        /// </summary>
        public List<Fatura> Listar(ConhecimentoTransporte conhecimento)
        {
            StringBuilder comando = new StringBuilder();
            comando.AppendLine("select fatura.* from conhecimento_transporte_fatura r");
            comando.AppendLine("inner join fatura on fatura.fatura_id = r.fatura_id");
            comando.AppendLine("where r.conhecimento_id = @conhecimento_id");

            List<Fatura> lista = new List<Fatura>();

            using (NpgsqlCommand cmd = _Conexao.GetCommand(comando.ToString()))
            {
                cmd.Parameters.AddWithValue("conhecimento_id", NpgsqlDbType.Bigint, conhecimento.Id);

                using (NpgsqlDataReader reader = _Conexao.ExecuteReader(cmd))
                {
                    while (reader.Read())
                    {
                        // A new FaturaAdoPg is built for each row just to use its mapping.
                        lista.Add(new FaturaAdoPg(_ConexaoOrigem).DataReaderToClass(reader));
                    }
                }
            }

            return lista;
        }

        /// <summary>
        /// Selects conhecimento_transporte.* for ConhecimentoTransporteAdoPg.DataReaderToClass,
        /// which throws when a non-nullable column is NULL.
        /// </summary>
        public List<ConhecimentoTransporte> Listar(Fatura fatura)
        {
            StringBuilder comando = new StringBuilder();
            comando.AppendLine("select conhecimento_transporte.* from conhecimento_transporte_fatura r");
            comando.AppendLine("inner join conhecimento_transporte on conhecimento_transporte.conhecimento_id = r.conhecimento_id");
            comando.AppendLine("where r.fatura_id = @fatura_id");

            List<ConhecimentoTransporte> lista = new List<ConhecimentoTransporte>();

            using (NpgsqlCommand cmd = _Conexao.GetCommand(comando.ToString()))
            {
                cmd.Parameters.AddWithValue("fatura_id", NpgsqlDbType.Bigint, fatura.Id);

                using (NpgsqlDataReader reader = _Conexao.ExecuteReader(cmd))
                {
                    while (reader.Read())
                    {
                        // A new ConhecimentoTransporteAdoPg is built for each row, from the same
                        // _ConexaoOrigem, just to use its mapping.
                        lista.Add(new ConhecimentoTransporteAdoPg(_ConexaoOrigem).DataReaderToClass(reader));
                    }
                }
            }

            return lista;
        }

        #endregion
    }
}
