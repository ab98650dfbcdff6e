/*
 * Stores and reads the ISSQN tax data of one document item in PostgreSQL, using the item's id as
 * the only key. Salvar passes every field of a DfeItemIssqn to the stored procedure
 * sp_dfe_item_issqn. Excluir deletes the rows of dfe_item_issqn for an item, and Carregar selects
 * them and rebuilds the object through DataReaderToClass. Each column name read in
 * DataReaderToClass is the matching Salvar parameter name without its leading underscore, so
 * renaming one side means renaming the other.
 */
using Npgsql;
using Lorlaren.Core.Model;
using System;

namespace Lorlaren.Core.Dal.Ado.Postgresql
{
    /// <summary>
    /// Implements IDfeItemIssqnAdo. It holds no state of its own beyond what the base class
    /// receives in the constructor.
    /// </summary>
    internal sealed class DfeItemIssqnAdoPg : ClasseAdoPg, IDfeItemIssqnAdo
    {
        /// <summary>
        /// The connection is handed to the base class, and every method builds its commands through
        /// the inherited _Conexao.
        /// </summary>
        public DfeItemIssqnAdoPg(Conexao conexao) : base(conexao)
        {
        }

        #region Metodos Publicos
        /// <summary>
        /// issqn.DfeItem must be non-null with its Id set, because the item id is the only key the
        /// procedure receives; a null DfeItem throws NullReferenceException before anything is
        /// sent.
        /// </summary>
        public void Salvar(DfeItemIssqn issqn)
        {

            using (NpgsqlCommand comm = _Conexao.GetCommand("sp_dfe_item_issqn"))
            {
                // Without this command type the procedure name would be sent as plain SQL text
                // instead of being called with the named parameters below.
                comm.CommandType = System.Data.CommandType.StoredProcedure;

                comm.Parameters.AddWithValue("_dfeitem_id", NpgsqlTypes.NpgsqlDbType.Bigint, issqn.DfeItem.Id);
                comm.Parameters.AddWithValue("_dfeitemissqn_basecalculodeducaovalor", NpgsqlTypes.NpgsqlDbType.Numeric, issqn.BaseCalculoDeducaoValor);
                comm.Parameters.AddWithValue("_dfeitemissqn_basecalculo", NpgsqlTypes.NpgsqlDbType.Numeric, issqn.BaseCalculo);
                comm.Parameters.AddWithValue("_dfeitemissqn_aliquota", NpgsqlTypes.NpgsqlDbType.Numeric, issqn.Aliquota);
                comm.Parameters.AddWithValue("_dfeitemissqn_valorissqn", NpgsqlTypes.NpgsqlDbType.Numeric, issqn.ValorIssqn);
                // IbgeMunicipioGerador is sent as Bigint, but DataReaderToClass reads it back with
                // int.Parse, so it only round-trips when the stored value fits in an Int32.
                comm.Parameters.AddWithValue("_dfeitemissqn_ibgemunicipiogerador", NpgsqlTypes.NpgsqlDbType.Bigint, issqn.IbgeMunicipioGerador);
                comm.Parameters.AddWithValue("_dfeitemissqn_itemlistaservico", NpgsqlTypes.NpgsqlDbType.Varchar, issqn.ItemListaServico);
                comm.Parameters.AddWithValue("_dfeitemissqn_descontoincondicionadovalor", NpgsqlTypes.NpgsqlDbType.Numeric, issqn.DescontoIncondicionadoValor);
                comm.Parameters.AddWithValue("_dfeitemissqn_descontocondicionadovalor", NpgsqlTypes.NpgsqlDbType.Numeric, issqn.DescontoCondicionadoValor);
                comm.Parameters.AddWithValue("_dfeitemissqn_retencaoissqnvalor", NpgsqlTypes.NpgsqlDbType.Numeric, issqn.RetencaoIssValor);
                comm.Parameters.AddWithValue("_dfeitemissqn_outrasretencoes", NpgsqlTypes.NpgsqlDbType.Numeric, issqn.OutrasRetencoes);
                // Convert.ToInt32 on the enum yields its underlying number, so a member whose
                // value is 2 is stored as 2; DataReaderToClass casts that integer back to
                // DfeIndicadorISS.
                comm.Parameters.AddWithValue("_dfeitemissqn_indicadorissqn", NpgsqlTypes.NpgsqlDbType.Smallint, Convert.ToInt32(issqn.IndicadorIss));
                comm.Parameters.AddWithValue("_dfeitemissqn_codigoservicomunicipio", NpgsqlTypes.NpgsqlDbType.Varchar, issqn.CodigoServicoMunicipio);
                comm.Parameters.AddWithValue("_dfeitemissqn_ibgemunicipioincidencia", NpgsqlTypes.NpgsqlDbType.Bigint, issqn.IbgeMunicipioIncidencia);
                comm.Parameters.AddWithValue("_dfeitemissqn_paisservico", NpgsqlTypes.NpgsqlDbType.Integer, issqn.PaisServico);
                comm.Parameters.AddWithValue("_dfeitemissqn_numeroprocesso", NpgsqlTypes.NpgsqlDbType.Varchar, issqn.NumeroProcesso);
                // Anything other than true is stored as 0, and on reading only 1 maps back to
                // true.
                comm.Parameters.AddWithValue("_dfeitemissqn_indicadorincentivofiscal", NpgsqlTypes.NpgsqlDbType.Smallint, issqn.IndicadorIncentivoFiscal == true ? 1 : 0);

                _Conexao.Execute(comm);
            }
        }

        public void Excluir(DfeItem item)
        {
            // Deletes every ISSQN row for the item, not a single record, since the item id is the
            // only filter.
            string qry = "delete from dfe_item_issqn where dfeitem_id = @dfeitem_id";

            using (NpgsqlCommand comm = _Conexao.GetCommand(qry))
            {
                comm.Parameters.AddWithValue("dfeitem_id", NpgsqlTypes.NpgsqlDbType.Bigint, item.Id);

                _Conexao.Execute(comm);
            }
        }

        public DfeItemIssqn Carregar(DfeItem item)
        {
            string qry = "select * from dfe_item_issqn where dfeitem_id = @dfeitem_id";

            using (NpgsqlCommand comm = _Conexao.GetCommand(qry))
            {
                comm.Parameters.AddWithValue("dfeitem_id", NpgsqlTypes.NpgsqlDbType.Bigint, item.Id);

                using (var reader = _Conexao.ExecuteReader(comm))
                {
                    // Only the first row is read. Without an ORDER BY, which row comes first is
                    // not defined if the item has several.
                    if (reader.Read())
                    {
                        return DataReaderToClass(reader);
                    }
                }
            }

            // Reached when no row matches the item id, so callers must handle null.
            return null;
        }
        #endregion

        #region Metodos Privados
        /// <summary>
        /// Each numeric column goes through its string form into Parse. A NULL column becomes an
        /// empty string through DBNull.ToString and makes Parse throw, so these columns must hold
        /// values. NULL text columns come back as "" rather than null. DfeItem is rebuilt as a stub
        /// that carries only its Id.
        /// </summary>
        private DfeItemIssqn DataReaderToClass(NpgsqlDataReader reader)
        {
            return new DfeItemIssqn
            {
                DfeItem = new DfeItem { Id = long.Parse(reader["dfeitem_id"].ToString()) },
                BaseCalculoDeducaoValor = decimal.Parse(reader["dfeitemissqn_basecalculodeducaovalor"].ToString()),
                BaseCalculo = decimal.Parse(reader["dfeitemissqn_basecalculo"].ToString()),
                Aliquota = decimal.Parse(reader["dfeitemissqn_aliquota"].ToString()),
                ValorIssqn = decimal.Parse(reader["dfeitemissqn_valorissqn"].ToString()),
                IbgeMunicipioGerador = int.Parse(reader["dfeitemissqn_ibgemunicipiogerador"].ToString()),
                ItemListaServico = reader["dfeitemissqn_itemlistaservico"].ToString(),
                DescontoIncondicionadoValor = decimal.Parse(reader["dfeitemissqn_descontoincondicionadovalor"].ToString()),
                DescontoCondicionadoValor = decimal.Parse(reader["dfeitemissqn_descontocondicionadovalor"].ToString()),
                RetencaoIssValor = decimal.Parse(reader["dfeitemissqn_retencaoissqnvalor"].ToString()),
                OutrasRetencoes = decimal.Parse(reader["dfeitemissqn_outrasretencoes"].ToString()),
                IndicadorIss = (DfeIndicadorISS)int.Parse(reader["dfeitemissqn_indicadorissqn"].ToString()),
                CodigoServicoMunicipio = reader["dfeitemissqn_codigoservicomunicipio"].ToString(),
                IbgeMunicipioIncidencia = int.Parse(reader["dfeitemissqn_ibgemunicipioincidencia"].ToString()),
                PaisServico = int.Parse(reader["dfeitemissqn_paisservico"].ToString()),
                NumeroProcesso = reader["dfeitemissqn_numeroprocesso"].ToString(),
                IndicadorIncentivoFiscal = int.Parse(reader["dfeitemissqn_indicadorincentivofiscal"].ToString())==1
            };
        }
        #endregion
    }
}
