/*
 * Stores and reads the IBS and CBS tax figures of a document item, identified by the item's Id.
 * Salvar hands the full set of bases, rates, values, deferrals, reductions and mono and monoret
 * amounts to the stored procedure sp_dfe_item_ibscbs, Excluir removes the item's rows, and
 * Carregar reads one row back. DataReaderToClass is the only place that maps columns to
 * properties. The parameter names in Salvar and the column names in the mapper follow the same
 * dfeitemibscbs_ pattern, so adding a field means touching the procedure, Salvar and the mapper
 * together.
 */
using Npgsql;
using Lorlaren.Core.Model;

namespace Lorlaren.Core.Dal.Ado.Postgresql
{
    internal sealed class DfeItemIbsCbsAdoPg : ClasseAdoPg, IDfeItemIbsCbsAdo
    {
        public DfeItemIbsCbsAdoPg(Conexao conexao) : base(conexao)
        {
        }

        public void Salvar(DfeItemIbsCbs ibscbs)
        {
            using NpgsqlCommand cmd = this._Conexao.GetCommand("sp_dfe_item_ibscbs");
            // Without StoredProcedure the text would be run as a SQL statement instead of a call
            // to the procedure; every parameter name keeps the underscore prefix of the
            // procedure's arguments, and names and order must follow its signature.
            cmd.CommandType = System.Data.CommandType.StoredProcedure;
            // DfeItem must be set before saving; only its Id is sent, and a null DfeItem throws
            // NullReferenceException here.
            cmd.Parameters.AddWithValue("_dfeitem_id", NpgsqlTypes.NpgsqlDbType.Bigint, ibscbs.DfeItem.Id);
            // Cst and ClassTrib travel as Integer, matching the int.Parse in DataReaderToClass;
            // every amount and rate below travels as Numeric, which Npgsql reads back as decimal.
            cmd.Parameters.AddWithValue("_dfeitemibscbs_cst", NpgsqlTypes.NpgsqlDbType.Integer, ibscbs.Cst);
            cmd.Parameters.AddWithValue("_dfeitemibscbs_classtrib", NpgsqlTypes.NpgsqlDbType.Integer, ibscbs.ClassTrib);
            cmd.Parameters.AddWithValue("_dfeitemibscbs_basecalculo", NpgsqlTypes.NpgsqlDbType.Numeric, ibscbs.BaseCalculo);
            // The ibsuf, ibsmun and cbs groups each send the same six fields in the same order:
            // aliquota, valor, diferimentoaliquota, diferimentovalor, reducaoaliquota and
            // efetivaaliquota.
            cmd.Parameters.AddWithValue("_dfeitemibscbs_ibsuf_aliquota", NpgsqlTypes.NpgsqlDbType.Numeric, ibscbs.IbsUfAliquota);
            cmd.Parameters.AddWithValue("_dfeitemibscbs_ibsuf_valor", NpgsqlTypes.NpgsqlDbType.Numeric, ibscbs.IbsUfValor);
            cmd.Parameters.AddWithValue("_dfeitemibscbs_ibsuf_diferimentoaliquota", NpgsqlTypes.NpgsqlDbType.Numeric, ibscbs.IbsUfDiferimentoAliquota);
            cmd.Parameters.AddWithValue("_dfeitemibscbs_ibsuf_diferimentovalor", NpgsqlTypes.NpgsqlDbType.Numeric, ibscbs.IbsUfDiferimentoValor);
            cmd.Parameters.AddWithValue("_dfeitemibscbs_ibsuf_reducaoaliquota", NpgsqlTypes.NpgsqlDbType.Numeric, ibscbs.IbsUfReducaoAliquota);
            cmd.Parameters.AddWithValue("_dfeitemibscbs_ibsuf_efetivaaliquota", NpgsqlTypes.NpgsqlDbType.Numeric, ibscbs.IbsUfEfetivaAliquota);
            cmd.Parameters.AddWithValue("_dfeitemibscbs_ibsmun_aliquota", NpgsqlTypes.NpgsqlDbType.Numeric, ibscbs.IbsMunAliquota);
            cmd.Parameters.AddWithValue("_dfeitemibscbs_ibsmun_valor", NpgsqlTypes.NpgsqlDbType.Numeric, ibscbs.IbsMunValor);
            cmd.Parameters.AddWithValue("_dfeitemibscbs_ibsmun_diferimentoaliquota", NpgsqlTypes.NpgsqlDbType.Numeric, ibscbs.IbsMunDiferimentoAliquota);
            cmd.Parameters.AddWithValue("_dfeitemibscbs_ibsmun_diferimentovalor", NpgsqlTypes.NpgsqlDbType.Numeric, ibscbs.IbsMunDiferimentoValor);
            cmd.Parameters.AddWithValue("_dfeitemibscbs_ibsmun_reducaoaliquota", NpgsqlTypes.NpgsqlDbType.Numeric, ibscbs.IbsMunReducaoAliquota);
            cmd.Parameters.AddWithValue("_dfeitemibscbs_ibsmun_efetivaaliquota", NpgsqlTypes.NpgsqlDbType.Numeric, ibscbs.IbsMunEfetivaAliquota);
            cmd.Parameters.AddWithValue("_dfeitemibscbs_cbs_aliquota", NpgsqlTypes.NpgsqlDbType.Numeric, ibscbs.CbsAliquota);
            cmd.Parameters.AddWithValue("_dfeitemibscbs_cbs_valor", NpgsqlTypes.NpgsqlDbType.Numeric, ibscbs.CbsValor);
            cmd.Parameters.AddWithValue("_dfeitemibscbs_cbs_diferimentoaliquota", NpgsqlTypes.NpgsqlDbType.Numeric, ibscbs.CbsDiferimentoAliquota);
            cmd.Parameters.AddWithValue("_dfeitemibscbs_cbs_diferimentovalor", NpgsqlTypes.NpgsqlDbType.Numeric, ibscbs.CbsDiferimentoValor);
            cmd.Parameters.AddWithValue("_dfeitemibscbs_cbs_reducaoaliquota", NpgsqlTypes.NpgsqlDbType.Numeric, ibscbs.CbsReducaoAliquota);
            cmd.Parameters.AddWithValue("_dfeitemibscbs_cbs_efetivaaliquota", NpgsqlTypes.NpgsqlDbType.Numeric, ibscbs.CbsEfetivaAliquota);
            // The mono and monoret groups each send a quantity base followed by ad rem rate and
            // value for IBS and then CBS. Their property names put the group in another place than
            // the column names do (BaseCalculoMonoQuantidade for _mono_basecalculoquantidade), so
            // pair them by column name when editing.
            cmd.Parameters.AddWithValue("_dfeitemibscbs_mono_basecalculoquantidade", NpgsqlTypes.NpgsqlDbType.Numeric, ibscbs.BaseCalculoMonoQuantidade);
            cmd.Parameters.AddWithValue("_dfeitemibscbs_mono_ibsadrem", NpgsqlTypes.NpgsqlDbType.Numeric, ibscbs.IbsMonoAdRem);
            cmd.Parameters.AddWithValue("_dfeitemibscbs_mono_ibsvalor", NpgsqlTypes.NpgsqlDbType.Numeric, ibscbs.IbsMonoValor);
            cmd.Parameters.AddWithValue("_dfeitemibscbs_mono_cbsadrem", NpgsqlTypes.NpgsqlDbType.Numeric, ibscbs.CbsMonoAdRem);
            cmd.Parameters.AddWithValue("_dfeitemibscbs_mono_cbsvalor", NpgsqlTypes.NpgsqlDbType.Numeric, ibscbs.CbsMonoValor);
            cmd.Parameters.AddWithValue("_dfeitemibscbs_monoret_basecalculoquantidade", NpgsqlTypes.NpgsqlDbType.Numeric, ibscbs.BaseCalculoMonoRetQuantidade);
            cmd.Parameters.AddWithValue("_dfeitemibscbs_monoret_ibsadrem", NpgsqlTypes.NpgsqlDbType.Numeric, ibscbs.IbsMonoRetAdRem);
            cmd.Parameters.AddWithValue("_dfeitemibscbs_monoret_ibsvalor", NpgsqlTypes.NpgsqlDbType.Numeric, ibscbs.IbsMonoRetValor);
            cmd.Parameters.AddWithValue("_dfeitemibscbs_monoret_cbsadrem", NpgsqlTypes.NpgsqlDbType.Numeric, ibscbs.CbsMonoRetAdRem);
            cmd.Parameters.AddWithValue("_dfeitemibscbs_monoret_cbsvalor", NpgsqlTypes.NpgsqlDbType.Numeric, ibscbs.CbsMonoRetValor);
            this._Conexao.Execute(cmd);
        }

        public void Excluir(DfeItem item)
        {
            using NpgsqlCommand cmd = this._Conexao.GetCommand("delete from dfe_item_ibscbs where dfeitem_id = @dfeitem_id");
            cmd.Parameters.AddWithValue("dfeitem_id", NpgsqlTypes.NpgsqlDbType.Bigint, item.Id);
            this._Conexao.Execute(cmd);
        }

        public DfeItemIbsCbs Carregar(DfeItem item)
        {
            // Npgsql matches the parameter name below, given without the @, to the @dfeitem_id
            // placeholder.
            using (NpgsqlCommand cmd = this._Conexao.GetCommand("select * from dfe_item_ibscbs where dfeitem_id = @dfeitem_id"))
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
        /// Public and static, so it needs no instance and can map any reader positioned on a row
        /// that carries all these column names. The DfeItem it builds holds only the Id. Each value
        /// goes through ToString and then Parse, so a NULL in any column makes Parse throw
        /// FormatException. For example, a numeric 0.0925 comes back as decimal, turns into
        /// "0.0925" (or "0,0925") and parses back to 0.0925 because both steps use the current
        /// culture.
        /// </summary>
        public static DfeItemIbsCbs DataReaderToClass(NpgsqlDataReader reader)
        {
            // The property order here follows Salvar's parameter order, which keeps the two lists
            // easy to compare line by line when a field is added or renamed.
            return new DfeItemIbsCbs
            {
                DfeItem = new DfeItem { Id = long.Parse(reader["dfeitem_id"].ToString()) },
                Cst = int.Parse(reader["dfeitemibscbs_cst"].ToString()),
                ClassTrib = int.Parse(reader["dfeitemibscbs_classtrib"].ToString()),
                BaseCalculo = decimal.Parse(reader["dfeitemibscbs_basecalculo"].ToString()),
                IbsUfAliquota = decimal.Parse(reader["dfeitemibscbs_ibsuf_aliquota"].ToString()),
                IbsUfValor = decimal.Parse(reader["dfeitemibscbs_ibsuf_valor"].ToString()),
                IbsUfDiferimentoAliquota = decimal.Parse(reader["dfeitemibscbs_ibsuf_diferimentoaliquota"].ToString()),
                IbsUfDiferimentoValor = decimal.Parse(reader["dfeitemibscbs_ibsuf_diferimentovalor"].ToString()),
                IbsUfReducaoAliquota = decimal.Parse(reader["dfeitemibscbs_ibsuf_reducaoaliquota"].ToString()),
                IbsUfEfetivaAliquota = decimal.Parse(reader["dfeitemibscbs_ibsuf_efetivaaliquota"].ToString()),
                IbsMunAliquota = decimal.Parse(reader["dfeitemibscbs_ibsmun_aliquota"].ToString()),
                IbsMunValor = decimal.Parse(reader["dfeitemibscbs_ibsmun_valor"].ToString()),
                IbsMunDiferimentoAliquota = decimal.Parse(reader["dfeitemibscbs_ibsmun_diferimentoaliquota"].ToString()),
                IbsMunDiferimentoValor = decimal.Parse(reader["dfeitemibscbs_ibsmun_diferimentovalor"].ToString()),
                IbsMunReducaoAliquota = decimal.Parse(reader["dfeitemibscbs_ibsmun_reducaoaliquota"].ToString()),
                IbsMunEfetivaAliquota = decimal.Parse(reader["dfeitemibscbs_ibsmun_efetivaaliquota"].ToString()),
                CbsAliquota = decimal.Parse(reader["dfeitemibscbs_cbs_aliquota"].ToString()),
                CbsValor = decimal.Parse(reader["dfeitemibscbs_cbs_valor"].ToString()),
                CbsDiferimentoAliquota = decimal.Parse(reader["dfeitemibscbs_cbs_diferimentoaliquota"].ToString()),
                CbsDiferimentoValor = decimal.Parse(reader["dfeitemibscbs_cbs_diferimentovalor"].ToString()),
                CbsReducaoAliquota = decimal.Parse(reader["dfeitemibscbs_cbs_reducaoaliquota"].ToString()),
                CbsEfetivaAliquota = decimal.Parse(reader["dfeitemibscbs_cbs_efetivaaliquota"].ToString()),
                BaseCalculoMonoQuantidade = decimal.Parse(reader["dfeitemibscbs_mono_basecalculoquantidade"].ToString()),
                IbsMonoAdRem = decimal.Parse(reader["dfeitemibscbs_mono_ibsadrem"].ToString()),
                IbsMonoValor = decimal.Parse(reader["dfeitemibscbs_mono_ibsvalor"].ToString()),
                CbsMonoAdRem = decimal.Parse(reader["dfeitemibscbs_mono_cbsadrem"].ToString()),
                CbsMonoValor = decimal.Parse(reader["dfeitemibscbs_mono_cbsvalor"].ToString()),
                BaseCalculoMonoRetQuantidade = decimal.Parse(reader["dfeitemibscbs_monoret_basecalculoquantidade"].ToString()),
                IbsMonoRetAdRem = decimal.Parse(reader["dfeitemibscbs_monoret_ibsadrem"].ToString()),
                IbsMonoRetValor = decimal.Parse(reader["dfeitemibscbs_monoret_ibsvalor"].ToString()),
                CbsMonoRetAdRem = decimal.Parse(reader["dfeitemibscbs_monoret_cbsadrem"].ToString()),
                CbsMonoRetValor = decimal.Parse(reader["dfeitemibscbs_monoret_cbsvalor"].ToString())
            };
        }
    }
}
