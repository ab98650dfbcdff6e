/*
 * Stores and reads the ICMS figures of a document item, including the ST, FCP, FCP ST and retained
 * amounts, identified by the item's Id. Salvar sends every figure to the stored procedure
 * sp_dfe_item_icms, Excluir deletes the item's rows, and Carregar reads one row back through
 * DataReaderToClass. Enum properties travel as small integers: Salvar converts them with
 * Convert.ToInt32, and the mapper casts the parsed int back to the enum type. The enums' numeric
 * values are therefore what the table holds, and renumbering an enum changes the meaning of rows
 * already stored.
 */
using Npgsql;
using Lorlaren.Core.Model;
using System;

namespace Lorlaren.Core.Dal.Ado.Postgresql
{
    internal sealed class DfeItemIcmsAdoPg : ClasseAdoPg, IDfeItemIcmsAdo
    {
        public DfeItemIcmsAdoPg(Conexao conexao) : base(conexao)
        {
        }

        public void Salvar(DfeItemIcms icms)
        {
            using NpgsqlCommand cmd = this._Conexao.GetCommand("sp_dfe_item_icms");
            // Without StoredProcedure the text would be run as a SQL statement instead of a call
            // to the procedure; the underscore-prefixed names below must stay in step with its
            // arguments.
            cmd.CommandType = System.Data.CommandType.StoredProcedure;
            // DfeItem must be set before saving, since its Id is read here and a null DfeItem
            // throws NullReferenceException.
            cmd.Parameters.AddWithValue("_dfeitem_id", NpgsqlTypes.NpgsqlDbType.Bigint, icms.DfeItem.Id);
            // Convert.ToInt32 on an enum yields its underlying number, so a member whose value is
            // 1 is stored as 1 in the Smallint column, and DataReaderToClass turns 1 back into
            // that same member.
            cmd.Parameters.AddWithValue("_dfeitemicms_origemmercadoria", NpgsqlTypes.NpgsqlDbType.Smallint, System.Convert.ToInt32(icms.OrigemMercadoria));
            cmd.Parameters.AddWithValue("_dfeitemicms_icmsmodalidadebc", NpgsqlTypes.NpgsqlDbType.Smallint, System.Convert.ToInt32(icms.IcmsModalidadeBc));
            // The CST/CSOSN code is kept as text, unlike the other codes here; it is read back
            // with ToString and no parsing, so a NULL returns as an empty string.
            cmd.Parameters.AddWithValue("_dfeitemicms_icmscstcsosn", NpgsqlTypes.NpgsqlDbType.Varchar, icms.IcmsCstCsonsn);
            cmd.Parameters.AddWithValue("_dfeitemicms_icmsreducao", NpgsqlTypes.NpgsqlDbType.Numeric, icms.IcmsReducao);
            cmd.Parameters.AddWithValue("_dfeitemicms_icmsbasecalculo", NpgsqlTypes.NpgsqlDbType.Numeric, icms.IcmsBaseCalculo);
            cmd.Parameters.AddWithValue("_dfeitemicms_icmsaliquota", NpgsqlTypes.NpgsqlDbType.Numeric, icms.IcmsAliquota);
            cmd.Parameters.AddWithValue("_dfeitemicms_icmsvalor", NpgsqlTypes.NpgsqlDbType.Numeric, icms.IcmsValor);
            cmd.Parameters.AddWithValue("_dfeitemicms_icmscreditosnaliquota", NpgsqlTypes.NpgsqlDbType.Numeric, icms.IcmsCreditoSnAliquota);
            cmd.Parameters.AddWithValue("_dfeitemicms_icmscreditosnvalor", NpgsqlTypes.NpgsqlDbType.Numeric, icms.IcmsCreditoSnValor);
            cmd.Parameters.AddWithValue("_dfeitemicms_icmsdiferimentoaliquota", NpgsqlTypes.NpgsqlDbType.Numeric, icms.IcmsDiferimentoAliquota);
            cmd.Parameters.AddWithValue("_dfeitemicms_icmsdiferimentovalor", NpgsqlTypes.NpgsqlDbType.Numeric, icms.IcmsDiferimentoValor);
            // Stored as a number like the other enums; the reverse cast in DataReaderToClass is
            // the only way back to DfeMotivoDesoneracaoIcms.
            cmd.Parameters.AddWithValue("_dfeitemicms_icmsmotivodesoneracao", NpgsqlTypes.NpgsqlDbType.Smallint, System.Convert.ToInt32(icms.MotivoDesoneracao));
            cmd.Parameters.AddWithValue("_dfeitemicms_icmsvalordesonerado", NpgsqlTypes.NpgsqlDbType.Numeric, icms.IcmsValorDesonerado);
            cmd.Parameters.AddWithValue("_dfeitemicms_icmssubstituidovalor", NpgsqlTypes.NpgsqlDbType.Numeric, icms.IcmsSubstituidoValor);
            cmd.Parameters.AddWithValue("_dfeitemicms_icmsstmodalidadebc", NpgsqlTypes.NpgsqlDbType.Smallint, System.Convert.ToInt32(icms.IcmsStModalidadeBc));
            // Parameter and column are both spelled icmssstiva, so the procedure, this line and
            // the mapper must keep that exact spelling for IcmsStIva.
            cmd.Parameters.AddWithValue("_dfeitemicms_icmssstiva", NpgsqlTypes.NpgsqlDbType.Numeric, icms.IcmsStIva);
            cmd.Parameters.AddWithValue("_dfeitemicms_icmsstreducao", NpgsqlTypes.NpgsqlDbType.Numeric, icms.IcmsStReducao);
            cmd.Parameters.AddWithValue("_dfeitemicms_icmsstbasecalculo", NpgsqlTypes.NpgsqlDbType.Numeric, icms.IcmsStBaseCalculo);
            cmd.Parameters.AddWithValue("_dfeitemicms_icmsstaliquota", NpgsqlTypes.NpgsqlDbType.Numeric, icms.IcmsStAliquota);
            cmd.Parameters.AddWithValue("_dfeitemicms_icmsstvalor", NpgsqlTypes.NpgsqlDbType.Numeric, icms.IcmsStValor);
            cmd.Parameters.AddWithValue("_dfeitemicms_icmsstretidobasecalculo", NpgsqlTypes.NpgsqlDbType.Numeric, icms.IcmsStRetidoBaseCalculo);
            cmd.Parameters.AddWithValue("_dfeitemicms_icmsstretidovalor", NpgsqlTypes.NpgsqlDbType.Numeric, icms.IcmsStRetidoValor);
            // The FCP, FCP ST and FCP ST retido groups each send base, rate and value in that
            // order, with Pst placed between the FCP ST and FCP ST retido groups.
            cmd.Parameters.AddWithValue("_dfeitemicms_fcpbasecalculo", NpgsqlTypes.NpgsqlDbType.Numeric, icms.FcpBaseCalculo);
            cmd.Parameters.AddWithValue("_dfeitemicms_fcpaliquota", NpgsqlTypes.NpgsqlDbType.Numeric, icms.FcpAliquota);
            cmd.Parameters.AddWithValue("_dfeitemicms_fcpvalor", NpgsqlTypes.NpgsqlDbType.Numeric, icms.FcpValor);
            cmd.Parameters.AddWithValue("_dfeitemicms_fcpstbasecalculo", NpgsqlTypes.NpgsqlDbType.Numeric, icms.FcpStBaseCalculo);
            cmd.Parameters.AddWithValue("_dfeitemicms_fcpstaliquota", NpgsqlTypes.NpgsqlDbType.Numeric, icms.FcpStAliquota);
            cmd.Parameters.AddWithValue("_dfeitemicms_fcpstvalor", NpgsqlTypes.NpgsqlDbType.Numeric, icms.FcpStValor);
            cmd.Parameters.AddWithValue("_dfeitemicms_pst", NpgsqlTypes.NpgsqlDbType.Numeric, icms.Pst);
            cmd.Parameters.AddWithValue("_dfeitemicms_fcpstretidobasecalculo", NpgsqlTypes.NpgsqlDbType.Numeric, icms.FcpStRetidoBaseCalculo);
            cmd.Parameters.AddWithValue("_dfeitemicms_fcpstretidoaliquota", NpgsqlTypes.NpgsqlDbType.Numeric, icms.FcpStRetidoAliquota);
            cmd.Parameters.AddWithValue("_dfeitemicms_fcpstretidovalor", NpgsqlTypes.NpgsqlDbType.Numeric, icms.FcpStRetidoValor);
            this._Conexao.Execute(cmd);
        }

        public void Excluir(DfeItem item)
        {
            using NpgsqlCommand cmd = this._Conexao.GetCommand("delete from dfe_item_icms where dfeitem_id = @dfeitem_id");
            cmd.Parameters.AddWithValue("dfeitem_id", NpgsqlTypes.NpgsqlDbType.Bigint, item.Id);
            this._Conexao.Execute(cmd);
        }

        public DfeItemIcms Carregar(DfeItem item)
        {
            // Npgsql matches the parameter name below, given without the @, to the @dfeitem_id
            // placeholder.
            using (NpgsqlCommand cmd = this._Conexao.GetCommand("select * from dfe_item_icms where dfeitem_id = @dfeitem_id"))
            {
                cmd.Parameters.AddWithValue("dfeitem_id", NpgsqlTypes.NpgsqlDbType.Bigint, item.Id);
                using NpgsqlDataReader dr = this._Conexao.ExecuteReader(cmd);
                // Only the first row is mapped; with no row, the using blocks dispose reader and
                // command and null is returned.
                if (dr.Read())
                {
                    return DataReaderToClass(dr);
                }
            }
            return null;
        }

        /// <summary>
        /// The DfeItem it builds holds only the Id. Each number goes through ToString and then
        /// Parse, so a NULL in any numeric or enum column makes Parse throw FormatException, while
        /// decimals round-trip in the current culture. Enum columns are read as short from
        /// smallint: a stored 3 becomes "3", int.Parse gives 3, and the cast gives the member
        /// valued 3. The cast does not check Enum.IsDefined, so a number with no matching member
        /// still yields an enum value without error.
        /// </summary>
        internal DfeItemIcms DataReaderToClass(NpgsqlDataReader reader)
        {
            // The property order follows Salvar's parameter order, so a field added to one list
            // can be placed at the same spot in the other.
            return new DfeItemIcms
            {
                DfeItem = new DfeItem { Id = long.Parse(reader["dfeitem_id"].ToString()) },
                OrigemMercadoria = (OrigemMercadoriaNF)int.Parse(reader["dfeitemicms_origemmercadoria"].ToString()),
                IcmsModalidadeBc = (DfeDeterminacaoBaseIcms)int.Parse(reader["dfeitemicms_icmsmodalidadebc"].ToString()),
                IcmsCstCsonsn = reader["dfeitemicms_icmscstcsosn"].ToString(),
                IcmsReducao = decimal.Parse(reader["dfeitemicms_icmsreducao"].ToString()),
                IcmsBaseCalculo = decimal.Parse(reader["dfeitemicms_icmsbasecalculo"].ToString()),
                IcmsAliquota = decimal.Parse(reader["dfeitemicms_icmsaliquota"].ToString()),
                IcmsValor = decimal.Parse(reader["dfeitemicms_icmsvalor"].ToString()),
                IcmsCreditoSnAliquota = decimal.Parse(reader["dfeitemicms_icmscreditosnaliquota"].ToString()),
                IcmsCreditoSnValor = decimal.Parse(reader["dfeitemicms_icmscreditosnvalor"].ToString()),
                IcmsDiferimentoAliquota = decimal.Parse(reader["dfeitemicms_icmsdiferimentoaliquota"].ToString()),
                IcmsDiferimentoValor = decimal.Parse(reader["dfeitemicms_icmsdiferimentovalor"].ToString()),
                MotivoDesoneracao = (DfeMotivoDesoneracaoIcms)int.Parse(reader["dfeitemicms_icmsmotivodesoneracao"].ToString()),
                IcmsValorDesonerado = decimal.Parse(reader["dfeitemicms_icmsvalordesonerado"].ToString()),
                IcmsSubstituidoValor = decimal.Parse(reader["dfeitemicms_icmssubstituidovalor"].ToString()),
                IcmsStModalidadeBc = (DfeDeterminacaoBaseIcmsSt)int.Parse(reader["dfeitemicms_icmsstmodalidadebc"].ToString()),
                IcmsStIva = decimal.Parse(reader["dfeitemicms_icmssstiva"].ToString()),
                IcmsStReducao = decimal.Parse(reader["dfeitemicms_icmsstreducao"].ToString()),
                IcmsStBaseCalculo = decimal.Parse(reader["dfeitemicms_icmsstbasecalculo"].ToString()),
                IcmsStAliquota = decimal.Parse(reader["dfeitemicms_icmsstaliquota"].ToString()),
                IcmsStValor = decimal.Parse(reader["dfeitemicms_icmsstvalor"].ToString()),
                IcmsStRetidoBaseCalculo = decimal.Parse(reader["dfeitemicms_icmsstretidobasecalculo"].ToString()),
                IcmsStRetidoValor = decimal.Parse(reader["dfeitemicms_icmsstretidovalor"].ToString()),
                FcpBaseCalculo = decimal.Parse(reader["dfeitemicms_fcpbasecalculo"].ToString()),
                FcpAliquota = decimal.Parse(reader["dfeitemicms_fcpaliquota"].ToString()),
                FcpValor = decimal.Parse(reader["dfeitemicms_fcpvalor"].ToString()),
                FcpStBaseCalculo = decimal.Parse(reader["dfeitemicms_fcpstbasecalculo"].ToString()),
                FcpStAliquota = decimal.Parse(reader["dfeitemicms_fcpstaliquota"].ToString()),
                FcpStValor = decimal.Parse(reader["dfeitemicms_fcpstvalor"].ToString()),
                Pst = decimal.Parse(reader["dfeitemicms_pst"].ToString()),
                FcpStRetidoBaseCalculo = decimal.Parse(reader["dfeitemicms_fcpstretidobasecalculo"].ToString()),
                FcpStRetidoAliquota = decimal.Parse(reader["dfeitemicms_fcpstretidoaliquota"].ToString()),
                FcpStRetidoValor = decimal.Parse(reader["dfeitemicms_fcpstretidovalor"].ToString())
            };
        }
    }
}
