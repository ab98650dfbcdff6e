/*
 * Reads and writes the export records attached to a document item, each identified by the item's
 * Id plus a drawback number. Salvar sends every field to the stored procedure
 * sp_dfe_item_exportacao. Excluir and Carregar work on one item-and-drawback pair through
 * parameterised SQL, and Listar returns every row of one item. Carregar and Listar both build
 * objects through DataReaderToClass, so the column names used there must stay the same as the
 * table's.
 */
using Npgsql;
using Lorlaren.Core.Model;
using System.Collections.Generic;

namespace Lorlaren.Core.Dal.Ado.Postgresql
{
    internal sealed class DfeItemExportacaoAdoPg : ClasseAdoPg, IDfeItemExportacaoAdo
    {
        public DfeItemExportacaoAdoPg(Conexao conexao) : base(conexao)
        {
        }

        public void Salvar(DfeItemExportacao exportacao)
        {
            using NpgsqlCommand cmd = _Conexao.GetCommand("sp_dfe_item_exportacao");
            // Without StoredProcedure the text would be run as a SQL statement instead of a call
            // to the procedure; the underscore-prefixed parameter names below must stay in step
            // with the procedure's arguments.
            cmd.CommandType = System.Data.CommandType.StoredProcedure;
            // Only DfeItem.Id is read from the item, but DfeItem itself must be set or this line
            // throws NullReferenceException.
            cmd.Parameters.AddWithValue("_dfeitem_id", NpgsqlTypes.NpgsqlDbType.Bigint, exportacao.DfeItem.Id);
            cmd.Parameters.AddWithValue("_dfeitemexportacao_numerodrawback", NpgsqlTypes.NpgsqlDbType.Varchar, exportacao.NumeroDrawback);
            cmd.Parameters.AddWithValue("_dfeitemexportacao_numeroregistro", NpgsqlTypes.NpgsqlDbType.Varchar, exportacao.NumeroRegistroExportacao);
            cmd.Parameters.AddWithValue("_dfeitemexportacao_chaveacessonferecebida", NpgsqlTypes.NpgsqlDbType.Varchar, exportacao.ChaveAcessoNFeRecebida);
            cmd.Parameters.AddWithValue("_dfeitemexportacao_quantidadeitemexportado", NpgsqlTypes.NpgsqlDbType.Numeric, exportacao.QuantidadeItemExportado);
            this._Conexao.Execute(cmd);
        }

        public void Excluir(DfeItem item, string drawback)
        {
            using NpgsqlCommand cmd = this._Conexao.GetCommand("delete from dfe_item_exportacao where dfeitem_id = @dfeitem_id and dfeitemexportacao_numerodrawback = @dfeitemexportacao_numerodrawback");
            cmd.Parameters.AddWithValue("dfeitem_id", NpgsqlTypes.NpgsqlDbType.Bigint, item.Id);
            cmd.Parameters.AddWithValue("dfeitemexportacao_numerodrawback", NpgsqlTypes.NpgsqlDbType.Varchar, drawback);
            this._Conexao.Execute(cmd);
        }

        public DfeItemExportacao Carregar(DfeItem item, string drawback)
        {
            using (NpgsqlCommand cmd = this._Conexao.GetCommand("select * from dfe_item_exportacao where dfeitem_id = @dfeitem_id and dfeitemexportacao_numerodrawback = @dfeitemexportacao_numerodrawback"))
            {
                cmd.Parameters.AddWithValue("dfeitem_id", NpgsqlTypes.NpgsqlDbType.Bigint, item.Id);
                cmd.Parameters.AddWithValue("dfeitemexportacao_numerodrawback", NpgsqlTypes.NpgsqlDbType.Varchar, drawback);
                using NpgsqlDataReader dr = this._Conexao.ExecuteReader(cmd);
                // Only the first matching row is mapped; when nothing matches, the using blocks
                // dispose reader and command and the method returns null.
                if (dr.Read())
                {
                    return DataReaderToClass(dr);
                }
            }
            return null;
        }

        public List<DfeItemExportacao> Listar(DfeItem item)
        {
            // Created before the query, so an item with no export rows gets an empty list rather
            // than null.
            List<DfeItemExportacao> exportacoes = new List<DfeItemExportacao>();
            using (NpgsqlCommand cmd = this._Conexao.GetCommand("select * from dfe_item_exportacao where dfeitem_id = @dfeitem_id"))
            {
                cmd.Parameters.AddWithValue("dfeitem_id", NpgsqlTypes.NpgsqlDbType.Bigint, item.Id);
                using NpgsqlDataReader dr = this._Conexao.ExecuteReader(cmd);
                while (dr.Read())
                {
                    exportacoes.Add(DataReaderToClass(dr));
                }
            }
            return exportacoes;
        }

        /// <summary>
        /// The rebuilt DfeItem holds only its Id, so callers needing the full item must load it
        /// separately. A NULL text column comes back as an empty string through DBNull.ToString,
        /// while a NULL id or quantity makes Parse throw FormatException. The quantity round-trips
        /// through ToString and decimal.Parse in the same current culture, so 12.5 becomes "12.5"
        /// (or "12,5") and parses back to 12.5.
        /// </summary>
        private DfeItemExportacao DataReaderToClass(NpgsqlDataReader reader)
        {
            return new DfeItemExportacao
            {
                DfeItem = new DfeItem { Id = long.Parse(reader["dfeitem_id"].ToString()) },
                NumeroDrawback = reader["dfeitemexportacao_numerodrawback"].ToString(),
                NumeroRegistroExportacao = reader["dfeitemexportacao_numeroregistro"].ToString(),
                ChaveAcessoNFeRecebida = reader["dfeitemexportacao_chaveacessonferecebida"].ToString(),
                QuantidadeItemExportado = decimal.Parse(reader["dfeitemexportacao_quantidadeitemexportado"].ToString())
            };
        }
    }
}
