/*
 * Persists the per-item figures of a sale analysis in PostgreSQL: costs, taxes, freight, margins
 * and unit total, each tied to one analysis and one sale item. Saving goes through a stored
 * procedure whose output parameter hands back the row key. Deleting and loading use plain
 * parameterized SQL against vendaanalise_item. Both read methods turn each row into an object
 * through DataReaderToClass, which fills the analysis and sale item references with their Id only,
 * so callers must load those objects separately if they need more than the key.
 */
using Npgsql;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using System;
using System.Collections.Generic;
using System.Text;

namespace Lorlaren.Core.Dal.Ado.Postgresql
{
    internal sealed class VendaAnaliseItemAdoPg : ClasseAdoPg, IVendaAnaliseItemAdo
    {
        public VendaAnaliseItemAdoPg(Conexao conexao)
            : base(conexao)
        {
        }

        public void Salvar(VendaAnaliseItem item)
        {
            // The text is a procedure name rather than a query, and it runs as a procedure call
            // only because CommandType is switched to StoredProcedure on the next line.
            using (var cmd = _Conexao.GetCommand("sp_vendaanalise_item"))
            {
                cmd.CommandType = System.Data.CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("_vendaanaliseitem_id", NpgsqlTypes.NpgsqlDbType.Bigint, item.Id);
                // Both references must be non-null: item.VendaAnalise.Id and item.VendaItem.Id are
                // dereferenced here and throw NullReferenceException otherwise.
                cmd.Parameters.AddWithValue("_vendaanalise_id", NpgsqlTypes.NpgsqlDbType.Bigint, item.VendaAnalise.Id);
                cmd.Parameters.AddWithValue("_vendaitem_id", NpgsqlTypes.NpgsqlDbType.Bigint, item.VendaItem.Id);
                cmd.Parameters.AddWithValue("_vendaanaliseitem_parcial2", NpgsqlTypes.NpgsqlDbType.Numeric, item.Parcial2);
                cmd.Parameters.AddWithValue("_vendaanaliseitem_ultimacompra", NpgsqlTypes.NpgsqlDbType.Numeric, item.UltimaCompra);
                cmd.Parameters.AddWithValue("_vendaanaliseitem_custobase", NpgsqlTypes.NpgsqlDbType.Numeric, item.CustoBase);
                cmd.Parameters.AddWithValue("_vendaanaliseitem_ipi", NpgsqlTypes.NpgsqlDbType.Numeric, item.Ipi);
                cmd.Parameters.AddWithValue("_vendaanaliseitem_icmsst", NpgsqlTypes.NpgsqlDbType.Numeric, item.IcmsSt);
                cmd.Parameters.AddWithValue("_vendaanaliseitem_frete", NpgsqlTypes.NpgsqlDbType.Numeric, item.Frete);
                cmd.Parameters.AddWithValue("_vendaanaliseitem_outroscustos", NpgsqlTypes.NpgsqlDbType.Numeric, item.OutrosCustos);
                cmd.Parameters.AddWithValue("_vendaanaliseitem_margembruta", NpgsqlTypes.NpgsqlDbType.Numeric, item.MargemBruta);
                cmd.Parameters.AddWithValue("_vendaanaliseitem_margemmarkup", NpgsqlTypes.NpgsqlDbType.Numeric, item.MargemMarkup);
                cmd.Parameters.AddWithValue("_vendaanaliseitem_totalunitario", NpgsqlTypes.NpgsqlDbType.Numeric, item.TotalUnitario);
                // Convert.ToInt32 turns the enum into its underlying number, which is sent as a
                // smallint, so the members used must fit that range; DataReaderToClass reverses
                // this with Int16.Parse and a cast.
                cmd.Parameters.AddWithValue("_vendaanaliseitem_tipofreteproduto", NpgsqlTypes.NpgsqlDbType.Smallint, Convert.ToInt32(item.TipoFreteProduto));
                cmd.Parameters.AddWithValue("_vendaanaliseitem_porcentagemcompra", NpgsqlTypes.NpgsqlDbType.Numeric, item.PorcentagemCompra);

                // The procedure fills this output parameter with the row key, and it is read back
                // once Execute has run.
                cmd.Parameters.Add("_id", NpgsqlTypes.NpgsqlDbType.Integer);
                cmd.Parameters["_id"].Direction = System.Data.ParameterDirection.Output;

                _Conexao.Execute(cmd);
                // The returned key overwrites item.Id, so after a first save the same object
                // carries its database key; the current item.Id is passed as the second argument
                // of Funcoes.StrToLongDef.
                item.Id = Funcoes.StrToLongDef(cmd.Parameters["_id"].Value.ToString(), item.Id);
            }
        }

        public void Excluir(long id)
        {
            // The delete matches on the key only; an id that matches no row deletes nothing and is
            // not reported as a failure by the statement itself.
            using (var cmd = _Conexao.GetCommand("delete from vendaanalise_item where vendaanaliseitem_id = @vendaanaliseitem_id"))
            {
                cmd.Parameters.AddWithValue("vendaanaliseitem_id", NpgsqlTypes.NpgsqlDbType.Bigint, id);
                _Conexao.Execute(cmd);
            }
        }

        public VendaAnaliseItem Carregar(long id)
        {
            using (var cmd = _Conexao.GetCommand("select * from vendaanalise_item where vendaanaliseitem_id = @vendaanaliseitem_id"))
            {
                cmd.Parameters.AddWithValue("vendaanaliseitem_id", NpgsqlTypes.NpgsqlDbType.Bigint, id);
                using (var reader = _Conexao.ExecuteReader(cmd))
                {
                    // Only the first row is mapped. When no row matches, control falls through to
                    // return null, so callers must check for null.
                    if (reader.Read())
                        return DataReaderToClass(reader);
                }
            }
            return null;
        }

        public List<VendaAnaliseItem> Listar(VendaAnalise analise)
        {
            var sql = new StringBuilder();
            sql.AppendLine("select * from vendaanalise_item where vendaanalise_id = @vendaanalise_id");

            var lista = new List<VendaAnaliseItem>();
            using (var cmd = _Conexao.GetCommand(sql.ToString()))
            {
                // analise must be non-null. Every item of that analysis is returned, and an
                // analysis with no items gives an empty list, never null.
                cmd.Parameters.AddWithValue("vendaanalise_id", NpgsqlTypes.NpgsqlDbType.Bigint, analise.Id);
                using (var reader = _Conexao.ExecuteReader(cmd))
                {
                    while (reader.Read())
                        lista.Add(DataReaderToClass(reader));
                }
            }
            return lista;
        }

        private VendaAnaliseItem DataReaderToClass(NpgsqlDataReader reader)
        {
            // Each value goes through ToString and Parse, so every column read here must be
            // non-NULL, because a NULL column makes Parse throw a FormatException. decimal.Parse
            // uses the current culture, the same one the value's ToString used, so an amount such
            // as 12.5 round-trips whatever the decimal separator. The enum cast does not check
            // that the number is a defined TipoFreteProduto member.
            return new VendaAnaliseItem()
            {
                Id = Int64.Parse(reader["vendaanaliseitem_id"].ToString()),
                VendaAnalise = new VendaAnalise { Id = Int64.Parse(reader["vendaanalise_id"].ToString()) },
                VendaItem = new VendaItem { Id = Int64.Parse(reader["vendaitem_id"].ToString()) },
                Parcial2 = decimal.Parse(reader["vendaanaliseitem_parcial2"].ToString()),
                UltimaCompra = decimal.Parse(reader["vendaanaliseitem_ultimacompra"].ToString()),
                CustoBase = decimal.Parse(reader["vendaanaliseitem_custobase"].ToString()),
                Ipi = decimal.Parse(reader["vendaanaliseitem_ipi"].ToString()),
                IcmsSt = decimal.Parse(reader["vendaanaliseitem_icmsst"].ToString()),
                TipoFreteProduto = (TipoFreteProduto)Int16.Parse(reader["vendaanaliseitem_tipofreteproduto"].ToString()),
                Frete = decimal.Parse(reader["vendaanaliseitem_frete"].ToString()),
                OutrosCustos = decimal.Parse(reader["vendaanaliseitem_outroscustos"].ToString()),
                MargemBruta = decimal.Parse(reader["vendaanaliseitem_margembruta"].ToString()),
                MargemMarkup = decimal.Parse(reader["vendaanaliseitem_margemmarkup"].ToString()),
                TotalUnitario = decimal.Parse(reader["vendaanaliseitem_totalunitario"].ToString()),
                PorcentagemCompra = decimal.Parse(reader["vendaanaliseitem_porcentagemcompra"].ToString())
            };
        }
    }
}
