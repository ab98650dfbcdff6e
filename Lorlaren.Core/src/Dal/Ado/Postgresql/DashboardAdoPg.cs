/*
 * Builds dashboard figures by summing sale items and return items over a time window, grouped by
 * weekday, day of month or hour of day. Each public method takes the same path: it assembles SQL
 * text, optionally narrows it to one company, binds the window bounds and company id, runs the
 * query through the inherited _Conexao and copies each result row into a dictionary keyed by its
 * group. No state is kept between calls, so they can be made in any order. Sale methods come as
 * net value, net cost and gross value, and the return methods mirror the gross ones with matching
 * key types.
 */
using Npgsql;
using NpgsqlTypes;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using System;
using System.Collections.Generic;
using System.Text;

namespace Lorlaren.Core.Dal.Ado.Postgresql
{
    /// <summary>
    /// ADO - Postgresql.
    /// </summary>
    internal sealed class DashboardAdoPg : ClasseAdoPg, IDashboardAdo
    {
        /// <summary>
        /// Inicializa uma nova instância da classe <see cref="DashboardAdoPg" />.
        /// </summary>
        /// <param name="conexao">Uma instância da classe <see cref="Conexao" />.</param>
        public DashboardAdoPg(Conexao conexao)
            : base(conexao)
        {
        }

        /// <summary>
        /// Buscar venda liquido dia da semana.
        /// </summary>
        /// <param name="empresa">Instância da classe <see cref="Empresa" />.</param>
        /// <param name="datai">Data inicio.</param>
        /// <param name="dataf">Data final.</param>
        public Dictionary<string, decimal> VendaLiquidoDiaSemana(Empresa empresa, DateTimeOffset? datai, DateTimeOffset? dataf)
        {
            // The query text is assembled line by line so that the optional company filter can be
            // placed after the fixed conditions and before the grouping clause.
            var sql = new StringBuilder();
            sql.AppendLine("select");
            // The key is whatever f_diasemana returns for the sale's date; the cast to date drops
            // the time of day before the call, and the result becomes the string key of the
            // dictionary.
            sql.AppendLine("	f_diasemana(venda_datahora::date) as chave,");
            // Net value counts only the quantity left after returns, times the item's unit total:
            // an item with ativa 5, devolvida 2 and totalunitario 10.00 adds 3 × 10.00 = 30.00 to
            // its weekday.
            sql.AppendLine("	sum((vendaitem_quantidade_ativa - vendaitem_quantidade_devolvida) * vendaitem_totalunitario) as valor");
            sql.AppendLine("from vendaitem");
            // Matching on both empresa_id and venda_id keeps each item tied to the sale of its own
            // company, so an item never pairs with another company's sale that has the same
            // venda_id; a sale without items adds no rows.
            sql.AppendLine("inner join venda on venda.empresa_id = vendaitem.empresa_id and venda.venda_id = vendaitem.venda_id");
            // Only sales with venda_tipo 1 and venda_status 1 are summed; every other type or
            // status is left out of the figures.
            sql.AppendLine("where venda.venda_tipo = 1 and venda.venda_status = 1");
            // between is inclusive at both ends, so a sale stamped exactly at datai or dataf is
            // still counted.
            sql.AppendLine("and venda.venda_datahora between @datai and @dataf");
            // With a null empresa the lifted comparison is null, which counts as false, so the
            // filter is skipped and all companies are summed; an Id of zero or less does the same.
            // This test must match the one that binds @empresa_id, or the SQL and its parameters
            // would disagree.
            if (empresa?.Id > 0) sql.AppendLine("and venda.empresa_id = @empresa_id");
            // Grouping by the first select column yields one row per key, which keeps the
            // Dictionary.Add calls below from meeting a duplicate key; ordering by it returns the
            // keys ascending.
            sql.AppendLine("group by 1 order by 1;");

            // A weekday with no matching sales is absent from the dictionary rather than present
            // with zero.
            Dictionary<string, decimal> retorno = new Dictionary<string, decimal>();
            using (var command = _Conexao.GetCommand(sql.ToString()))
            {
                // datai and dataf are nullable but read through .Value, so a null bound throws
                // InvalidOperationException before any query runs; UtcDateTime turns the offset
                // value into a UTC DateTime for the timestamptz parameter.
                command.Parameters.AddWithValue("datai", NpgsqlDbType.TimestampTz, datai.Value.UtcDateTime);
                command.Parameters.AddWithValue("dataf", NpgsqlDbType.TimestampTz, dataf.Value.UtcDateTime);
                // Bound only under the same condition that appended the company filter, so the
                // parameter exists exactly when the SQL refers to it.
                if (empresa?.Id > 0) command.Parameters.AddWithValue("empresa_id", NpgsqlDbType.Integer, empresa.Id);

                // The nested using blocks dispose the reader before the command, once every row
                // has been read.
                using (var reader = _Conexao.ExecuteReader(command))
                {
                    while (reader.Read())
                    {
                        // The sum travels as text: ToString and decimal.Parse both follow the
                        // current culture, so the decimal separator written is the one read back.
                        retorno.Add(reader["chave"].ToString(), decimal.Parse(reader["valor"].ToString()));
                    }
                }
            }

            return retorno;
        }

        /// <summary>
        /// Buscar venda liquido de custo dia da semana
        /// </summary>
        /// <param name="empresa">Instância da classe <see cref="Empresa" />.</param>
        /// <param name="datai">Data inicio.</param>
        /// <param name="dataf">Data final.</param>
        public Dictionary<string, decimal> VendaLiquidoCustoDiaSemana(Empresa empresa, DateTimeOffset? datai, DateTimeOffset? dataf)
        {
            var sql = new StringBuilder();
            sql.AppendLine("select");
            // Keyed the same way as VendaLiquidoDiaSemana, so for any weekday with sales in the
            // window both dictionaries share the key and value and cost can be compared directly.
            sql.AppendLine("	f_diasemana(venda_datahora::date) as chave,");
            // Same net quantity as the value query but priced at vendaitem_custofinal: ativa 4,
            // devolvida 1 and custofinal 2.50 give 3 × 2.50 = 7.50.
            sql.AppendLine("	sum((vendaitem_quantidade_ativa - vendaitem_quantidade_devolvida) * vendaitem_custofinal) as valor");
            sql.AppendLine("from vendaitem");
            sql.AppendLine("inner join venda on venda.empresa_id = vendaitem.empresa_id and venda.venda_id = vendaitem.venda_id");
            sql.AppendLine("where venda.venda_tipo = 1 and venda.venda_status = 1");
            sql.AppendLine("and venda.venda_datahora between @datai and @dataf");
            // Skipped for a null empresa or an Id of zero or less, which sums the cost of every
            // company.
            if (empresa?.Id > 0) sql.AppendLine("and venda.empresa_id = @empresa_id");
            sql.AppendLine("group by 1 order by 1;");

            Dictionary<string, decimal> retorno = new Dictionary<string, decimal>();
            using (var command = _Conexao.GetCommand(sql.ToString()))
            {
                // A null datai or dataf throws here through .Value, before the command is
                // executed.
                command.Parameters.AddWithValue("datai", NpgsqlDbType.TimestampTz, datai.Value.UtcDateTime);
                command.Parameters.AddWithValue("dataf", NpgsqlDbType.TimestampTz, dataf.Value.UtcDateTime);
                if (empresa?.Id > 0) command.Parameters.AddWithValue("empresa_id", NpgsqlDbType.Integer, empresa.Id);

                using (var reader = _Conexao.ExecuteReader(command))
                {
                    while (reader.Read())
                    {
                        // Each weekday key arrives once thanks to the grouping, so Add does not
                        // throw for duplicates.
                        retorno.Add(reader["chave"].ToString(), decimal.Parse(reader["valor"].ToString()));
                    }
                }
            }

            return retorno;
        }

        /// <summary>
        /// Buscar venda liquido dia do mês.
        /// </summary>
        /// <param name="empresa">Instância da classe <see cref="Empresa" />.</param>
        /// <param name="datai">Data inicio.</param>
        /// <param name="dataf">Data final.</param>
        public Dictionary<int, decimal> VendaLiquidoDiaMes(Empresa empresa, DateTimeOffset? datai, DateTimeOffset? dataf)
        {
            var sql = new StringBuilder();
            sql.AppendLine("select");
            // extract(day ...) yields 1 to 31 with no month, so equal day numbers from different
            // months share a group: a window from 30 January to 2 March sums 1 February and 1
            // March under key 1.
            sql.AppendLine("	extract (day from venda_datahora) as chave,");
            sql.AppendLine("	sum((vendaitem_quantidade_ativa - vendaitem_quantidade_devolvida) * vendaitem_totalunitario) as valor");
            sql.AppendLine("from vendaitem");
            sql.AppendLine("inner join venda on venda.empresa_id = vendaitem.empresa_id and venda.venda_id = vendaitem.venda_id");
            sql.AppendLine("where venda.venda_tipo = 1 and venda.venda_status = 1");
            sql.AppendLine("and venda.venda_datahora between @datai and @dataf");
            if (empresa?.Id > 0) sql.AppendLine("and venda.empresa_id = @empresa_id");
            // Ascending order means day 1 comes first, though the dictionary itself is looked up
            // by key rather than position.
            sql.AppendLine("group by 1 order by 1;");

            Dictionary<int, decimal> retorno = new Dictionary<int, decimal>();
            using (var command = _Conexao.GetCommand(sql.ToString()))
            {
                // Both bounds are required despite the nullable types; .Value throws on null.
                command.Parameters.AddWithValue("datai", NpgsqlDbType.TimestampTz, datai.Value.UtcDateTime);
                command.Parameters.AddWithValue("dataf", NpgsqlDbType.TimestampTz, dataf.Value.UtcDateTime);
                if (empresa?.Id > 0) command.Parameters.AddWithValue("empresa_id", NpgsqlDbType.Integer, empresa.Id);

                using (var reader = _Conexao.ExecuteReader(command))
                {
                    while (reader.Read())
                    {
                        // int.Parse relies on the extracted day printing as a whole number, such
                        // as 14, with no fractional part.
                        retorno.Add(int.Parse(reader["chave"].ToString()), decimal.Parse(reader["valor"].ToString()));
                    }
                }
            }

            return retorno;
        }

        /// <summary>
        /// Buscar venda líquido de custo dia do mês.
        /// </summary>
        /// <param name="empresa">Instância da classe <see cref="Empresa" />.</param>
        /// <param name="datai">Data inicio.</param>
        /// <param name="dataf">Data final.</param>
        public Dictionary<int, decimal> VendaLiquidoCustoDiaMes(Empresa empresa, DateTimeOffset? datai, DateTimeOffset? dataf)
        {
            var sql = new StringBuilder();
            sql.AppendLine("select");
            sql.AppendLine("	extract (day from venda_datahora) as chave,");
            // Net cost per day of month: returned quantity is subtracted before multiplying by
            // vendaitem_custofinal, as in the weekday cost query.
            sql.AppendLine("	sum((vendaitem_quantidade_ativa - vendaitem_quantidade_devolvida) * vendaitem_custofinal) as valor");
            sql.AppendLine("from vendaitem");
            sql.AppendLine("inner join venda on venda.empresa_id = vendaitem.empresa_id and venda.venda_id = vendaitem.venda_id");
            sql.AppendLine("where venda.venda_tipo = 1 and venda.venda_status = 1");
            sql.AppendLine("and venda.venda_datahora between @datai and @dataf");
            // Omitted when empresa is null or its Id is not positive, so all companies are summed.
            if (empresa?.Id > 0) sql.AppendLine("and venda.empresa_id = @empresa_id");
            sql.AppendLine("group by 1 order by 1;");

            Dictionary<int, decimal> retorno = new Dictionary<int, decimal>();
            using (var command = _Conexao.GetCommand(sql.ToString()))
            {
                command.Parameters.AddWithValue("datai", NpgsqlDbType.TimestampTz, datai.Value.UtcDateTime);
                command.Parameters.AddWithValue("dataf", NpgsqlDbType.TimestampTz, dataf.Value.UtcDateTime);
                if (empresa?.Id > 0) command.Parameters.AddWithValue("empresa_id", NpgsqlDbType.Integer, empresa.Id);

                using (var reader = _Conexao.ExecuteReader(command))
                {
                    while (reader.Read())
                    {
                        // Keys match those of VendaLiquidoDiaMes for the same window, so value and
                        // cost for a given day number line up.
                        retorno.Add(int.Parse(reader["chave"].ToString()), decimal.Parse(reader["valor"].ToString()));
                    }
                }
            }

            return retorno;
        }

        /// <summary>
        /// Buscar venda líquido por hora.
        /// </summary>
        /// <param name="empresa">Instância da classe <see cref="Empresa" />.</param>
        /// <param name="datai">Data inicio.</param>
        /// <param name="dataf">Data final.</param>
        public Dictionary<int, decimal> VendaLiquidoHora(Empresa empresa, DateTimeOffset? datai, DateTimeOffset? dataf)
        {
            var sql = new StringBuilder();
            sql.AppendLine("select");
            // extract(hour ...) gives 0 to 23 and ignores the date, so a sale at 14:35 on any day
            // of the window lands under key 14 together with all other 14:xx sales.
            sql.AppendLine("	extract (hour from venda_datahora) as chave,");
            sql.AppendLine("	sum((vendaitem_quantidade_ativa - vendaitem_quantidade_devolvida) * vendaitem_totalunitario) as valor");
            sql.AppendLine("from vendaitem");
            sql.AppendLine("inner join venda on venda.empresa_id = vendaitem.empresa_id and venda.venda_id = vendaitem.venda_id");
            sql.AppendLine("where venda.venda_tipo = 1 and venda.venda_status = 1");
            sql.AppendLine("and venda.venda_datahora between @datai and @dataf");
            if (empresa?.Id > 0) sql.AppendLine("and venda.empresa_id = @empresa_id");
            // Hours with no sales do not appear, so a caller reading every hour from 0 to 23 must
            // expect missing keys.
            sql.AppendLine("group by 1 order by 1;");

            Dictionary<int, decimal> retorno = new Dictionary<int, decimal>();
            using (var command = _Conexao.GetCommand(sql.ToString()))
            {
                // UtcDateTime converts each bound to UTC before binding; a null bound throws
                // through .Value.
                command.Parameters.AddWithValue("datai", NpgsqlDbType.TimestampTz, datai.Value.UtcDateTime);
                command.Parameters.AddWithValue("dataf", NpgsqlDbType.TimestampTz, dataf.Value.UtcDateTime);
                if (empresa?.Id > 0) command.Parameters.AddWithValue("empresa_id", NpgsqlDbType.Integer, empresa.Id);

                using (var reader = _Conexao.ExecuteReader(command))
                {
                    while (reader.Read())
                    {
                        // The hour key is parsed with int.Parse and the sum with decimal.Parse,
                        // both from the reader's text form.
                        retorno.Add(int.Parse(reader["chave"].ToString()), decimal.Parse(reader["valor"].ToString()));
                    }
                }
            }

            return retorno;
        }

        /// <summary>
        /// Buscar venda líquido de custo por hora.
        /// </summary>
        /// <param name="empresa">Instância da classe <see cref="Empresa" />.</param>
        /// <param name="datai">Data inicio.</param>
        /// <param name="dataf">Data final.</param>
        public Dictionary<int, decimal> VendaLiquidoCustoHora(Empresa empresa, DateTimeOffset? datai, DateTimeOffset? dataf)
        {
            var sql = new StringBuilder();
            sql.AppendLine("select");
            sql.AppendLine("	extract (hour from venda_datahora) as chave,");
            // Cost counterpart of VendaLiquidoHora: quantity net of returns times
            // vendaitem_custofinal, grouped by hour of day.
            sql.AppendLine("	sum((vendaitem_quantidade_ativa - vendaitem_quantidade_devolvida) * vendaitem_custofinal) as valor");
            sql.AppendLine("from vendaitem");
            sql.AppendLine("inner join venda on venda.empresa_id = vendaitem.empresa_id and venda.venda_id = vendaitem.venda_id");
            sql.AppendLine("where venda.venda_tipo = 1 and venda.venda_status = 1");
            sql.AppendLine("and venda.venda_datahora between @datai and @dataf");
            // Same company rule as the other queries: null empresa or a non-positive Id means no
            // filter.
            if (empresa?.Id > 0) sql.AppendLine("and venda.empresa_id = @empresa_id");
            sql.AppendLine("group by 1 order by 1;");

            Dictionary<int, decimal> retorno = new Dictionary<int, decimal>();
            using (var command = _Conexao.GetCommand(sql.ToString()))
            {
                command.Parameters.AddWithValue("datai", NpgsqlDbType.TimestampTz, datai.Value.UtcDateTime);
                command.Parameters.AddWithValue("dataf", NpgsqlDbType.TimestampTz, dataf.Value.UtcDateTime);
                if (empresa?.Id > 0) command.Parameters.AddWithValue("empresa_id", NpgsqlDbType.Integer, empresa.Id);

                using (var reader = _Conexao.ExecuteReader(command))
                {
                    while (reader.Read())
                    {
                        // Grouping by hour guarantees at most 24 distinct keys, each added once.
                        retorno.Add(int.Parse(reader["chave"].ToString()), decimal.Parse(reader["valor"].ToString()));
                    }
                }
            }

            return retorno;
        }

        /// <summary>
        /// Buscar venda bruto dia da semana.
        /// </summary>
        /// <param name="empresa">Instância da classe <see cref="Empresa" />.</param>
        /// <param name="datai">Data inicio.</param>
        /// <param name="dataf">Data final.</param>
        public Dictionary<string, decimal> VendaBrutoDiaSemana(Empresa empresa, DateTimeOffset? datai, DateTimeOffset? dataf)
        {
            var sql = new StringBuilder();
            sql.AppendLine("select");
            sql.AppendLine("	f_diasemana(venda_datahora::date) as chave,");
            // Gross value sums vendaitem_total as stored, with no subtraction of returned
            // quantities, unlike the net queries above.
            sql.AppendLine("	sum(vendaitem_total) as valor");
            sql.AppendLine("from vendaitem");
            sql.AppendLine("inner join venda on venda.empresa_id = vendaitem.empresa_id and venda.venda_id = vendaitem.venda_id");
            sql.AppendLine("where venda.venda_tipo = 1 and venda.venda_status = 1");
            sql.AppendLine("and venda.venda_datahora between @datai and @dataf");
            if (empresa?.Id > 0) sql.AppendLine("and venda.empresa_id = @empresa_id");
            // One row per weekday value returned by f_diasemana, in ascending order of that value.
            sql.AppendLine("group by 1 order by 1;");

            Dictionary<string, decimal> retorno = new Dictionary<string, decimal>();
            using (var command = _Conexao.GetCommand(sql.ToString()))
            {
                // A null datai throws through .Value before the query is built into a command
                // call.
                command.Parameters.AddWithValue("datai", NpgsqlDbType.TimestampTz, datai.Value.UtcDateTime);
                command.Parameters.AddWithValue("dataf", NpgsqlDbType.TimestampTz, dataf.Value.UtcDateTime);
                if (empresa?.Id > 0) command.Parameters.AddWithValue("empresa_id", NpgsqlDbType.Integer, empresa.Id);

                using (var reader = _Conexao.ExecuteReader(command))
                {
                    while (reader.Read())
                    {
                        // The weekday key is kept as the text the database returned, matching the
                        // key type of DevolucaoBrutoDiaSemana.
                        retorno.Add(reader["chave"].ToString(), decimal.Parse(reader["valor"].ToString()));
                    }
                }
            }

            return retorno;
        }

        /// <summary>
        /// Buscar total de devolução do bruto por dia da semana.
        /// </summary>
        /// <param name="empresa">Instância da classe <see cref="Empresa" />.</param>
        /// <param name="datai">Data inicio.</param>
        /// <param name="dataf">Data final.</param>
        public Dictionary<string, decimal> DevolucaoBrutoDiaSemana(Empresa empresa, DateTimeOffset? datai, DateTimeOffset? dataf)
        {
            var sql = new StringBuilder();
            sql.AppendLine("select");
            // Grouped by the return's own date, not the original sale's, so a return is placed in
            // the weekday on which it was recorded.
            sql.AppendLine("	f_diasemana(devolucao_datahora::date) as chave,");
            sql.AppendLine("	sum(devolucaoitem_total) as valor");
            sql.AppendLine("from devolucaoitem");
            // Return items join their header on both empresa_id and devolucao_id, so an item never
            // pairs with another company's return that has the same id.
            sql.AppendLine("inner join devolucao on devolucao.empresa_id = devolucaoitem.empresa_id and devolucao.devolucao_id = devolucaoitem.devolucao_id");
            // Only returns with devolucao_status 1 are counted; unlike the sale queries there is
            // no type condition.
            sql.AppendLine("where devolucao.devolucao_status = 1");
            // The window applies to devolucao_datahora, inclusive at both ends.
            sql.AppendLine("and devolucao.devolucao_datahora between @datai and @dataf");
            // Filters on devolucao.empresa_id and is skipped for a null empresa or a non-positive
            // Id.
            if (empresa?.Id > 0) sql.AppendLine("and devolucao.empresa_id = @empresa_id");
            sql.AppendLine("group by 1 order by 1;");

            Dictionary<string, decimal> retorno = new Dictionary<string, decimal>();
            using (var command = _Conexao.GetCommand(sql.ToString()))
            {
                command.Parameters.AddWithValue("datai", NpgsqlDbType.TimestampTz, datai.Value.UtcDateTime);
                command.Parameters.AddWithValue("dataf", NpgsqlDbType.TimestampTz, dataf.Value.UtcDateTime);
                if (empresa?.Id > 0) command.Parameters.AddWithValue("empresa_id", NpgsqlDbType.Integer, empresa.Id);

                using (var reader = _Conexao.ExecuteReader(command))
                {
                    while (reader.Read())
                    {
                        // Keys share their type with VendaBrutoDiaSemana, so a weekday's gross
                        // sales and gross returns can be matched by key.
                        retorno.Add(reader["chave"].ToString(), decimal.Parse(reader["valor"].ToString()));
                    }
                }
            }

            return retorno;
        }

        /// <summary>
        /// Buscar venda bruto dia do mês.
        /// </summary>
        /// <param name="empresa">Instância da classe <see cref="Empresa" />.</param>
        /// <param name="datai">Data inicio.</param>
        /// <param name="dataf">Data final.</param>
        public Dictionary<int, decimal> VendaBrutoDiaMes(Empresa empresa, DateTimeOffset? datai, DateTimeOffset? dataf)
        {
            var sql = new StringBuilder();
            sql.AppendLine("select");
            // Day number of the sale from 1 to 31, merging equal day numbers from different months
            // within the window.
            sql.AppendLine("	extract (day from venda_datahora) as chave,");
            // Gross sum of vendaitem_total; returns are not deducted here.
            sql.AppendLine("	sum(vendaitem_total) as valor");
            sql.AppendLine("from vendaitem");
            sql.AppendLine("inner join venda on venda.empresa_id = vendaitem.empresa_id and venda.venda_id = vendaitem.venda_id");
            sql.AppendLine("where venda.venda_tipo = 1 and venda.venda_status = 1");
            sql.AppendLine("and venda.venda_datahora between @datai and @dataf");
            if (empresa?.Id > 0) sql.AppendLine("and venda.empresa_id = @empresa_id");
            sql.AppendLine("group by 1 order by 1;");

            Dictionary<int, decimal> retorno = new Dictionary<int, decimal>();
            using (var command = _Conexao.GetCommand(sql.ToString()))
            {
                command.Parameters.AddWithValue("datai", NpgsqlDbType.TimestampTz, datai.Value.UtcDateTime);
                command.Parameters.AddWithValue("dataf", NpgsqlDbType.TimestampTz, dataf.Value.UtcDateTime);
                if (empresa?.Id > 0) command.Parameters.AddWithValue("empresa_id", NpgsqlDbType.Integer, empresa.Id);

                using (var reader = _Conexao.ExecuteReader(command))
                {
                    while (reader.Read())
                    {
                        // The day key must print as a whole number for int.Parse to accept it.
                        retorno.Add(int.Parse(reader["chave"].ToString()), decimal.Parse(reader["valor"].ToString()));
                    }
                }
            }

            return retorno;
        }

        /// <summary>
        /// Buscar total de devolução do bruto por dia do mês.
        /// </summary>
        /// <param name="empresa">Instância da classe <see cref="Empresa" />.</param>
        /// <param name="datai">Data inicio.</param>
        /// <param name="dataf">Data final.</param>
        public Dictionary<int, decimal> DevolucaoBrutoMes(Empresa empresa, DateTimeOffset? datai, DateTimeOffset? dataf)
        {
            var sql = new StringBuilder();
            sql.AppendLine("select");
            // Day number of the return's own timestamp, so it lines up with the keys of
            // VendaBrutoDiaMes rather than with the original sale's day.
            sql.AppendLine("	extract (day from devolucao_datahora) as chave,");
            sql.AppendLine("	sum(devolucaoitem_total) as valor");
            sql.AppendLine("from devolucaoitem");
            sql.AppendLine("inner join devolucao on devolucao.empresa_id = devolucaoitem.empresa_id and devolucao.devolucao_id = devolucaoitem.devolucao_id");
            // Only returns with devolucao_status 1 are included.
            sql.AppendLine("where devolucao.devolucao_status = 1");
            sql.AppendLine("and devolucao.devolucao_datahora between @datai and @dataf");
            if (empresa?.Id > 0) sql.AppendLine("and devolucao.empresa_id = @empresa_id");
            sql.AppendLine("group by 1 order by 1;");

            Dictionary<int, decimal> retorno = new Dictionary<int, decimal>();
            using (var command = _Conexao.GetCommand(sql.ToString()))
            {
                command.Parameters.AddWithValue("datai", NpgsqlDbType.TimestampTz, datai.Value.UtcDateTime);
                command.Parameters.AddWithValue("dataf", NpgsqlDbType.TimestampTz, dataf.Value.UtcDateTime);
                if (empresa?.Id > 0) command.Parameters.AddWithValue("empresa_id", NpgsqlDbType.Integer, empresa.Id);

                using (var reader = _Conexao.ExecuteReader(command))
                {
                    while (reader.Read())
                    {
                        // Each day number appears once because of the grouping, so Add never meets
                        // a repeated key.
                        retorno.Add(int.Parse(reader["chave"].ToString()), decimal.Parse(reader["valor"].ToString()));
                    }
                }
            }

            return retorno;
        }

        /// <summary>
        /// Buscar venda bruta por hora.
        /// </summary>
        /// <param name="empresa">Instância da classe <see cref="Empresa" />.</param>
        /// <param name="datai">Data inicio.</param>
        /// <param name="dataf">Data final.</param>
        public Dictionary<int, decimal> VendaBrutoHora(Empresa empresa, DateTimeOffset? datai, DateTimeOffset? dataf)
        {
            var sql = new StringBuilder();
            sql.AppendLine("select");
            // Hour of the sale from 0 to 23, summed over every day in the window.
            sql.AppendLine("	extract (hour from venda_datahora) as chave,");
            sql.AppendLine("	sum(vendaitem_total) as valor");
            sql.AppendLine("from vendaitem");
            sql.AppendLine("inner join venda on venda.empresa_id = vendaitem.empresa_id and venda.venda_id = vendaitem.venda_id");
            sql.AppendLine("where venda.venda_tipo = 1 and venda.venda_status = 1");
            sql.AppendLine("and venda.venda_datahora between @datai and @dataf");
            if (empresa?.Id > 0) sql.AppendLine("and venda.empresa_id = @empresa_id");
            // At most 24 rows come back, in ascending hour order.
            sql.AppendLine("group by 1 order by 1;");

            Dictionary<int, decimal> retorno = new Dictionary<int, decimal>();
            using (var command = _Conexao.GetCommand(sql.ToString()))
            {
                command.Parameters.AddWithValue("datai", NpgsqlDbType.TimestampTz, datai.Value.UtcDateTime);
                command.Parameters.AddWithValue("dataf", NpgsqlDbType.TimestampTz, dataf.Value.UtcDateTime);
                if (empresa?.Id > 0) command.Parameters.AddWithValue("empresa_id", NpgsqlDbType.Integer, empresa.Id);

                using (var reader = _Conexao.ExecuteReader(command))
                {
                    while (reader.Read())
                    {
                        // Keys are hours as integers, the same type as the keys of
                        // DevolucaoBrutoHora.
                        retorno.Add(int.Parse(reader["chave"].ToString()), decimal.Parse(reader["valor"].ToString()));
                    }
                }
            }

            return retorno;
        }

        /// <summary>
        /// Buscar total de devolução do bruto por hora.
        /// </summary>
        /// <param name="empresa">Instância da classe <see cref="Empresa" />.</param>
        /// <param name="datai">Data inicio.</param>
        /// <param name="dataf">Data final.</param>
        public Dictionary<int, decimal> DevolucaoBrutoHora(Empresa empresa, DateTimeOffset? datai, DateTimeOffset? dataf)
        {
            var sql = new StringBuilder();
            sql.AppendLine("select");
            // Hour of the return's own timestamp, 0 to 23, so a return is counted in the hour it
            // was recorded.
            sql.AppendLine("	extract (hour from devolucao_datahora) as chave,");
            sql.AppendLine("	sum(devolucaoitem_total) as valor");
            sql.AppendLine("from devolucaoitem");
            sql.AppendLine("inner join devolucao on devolucao.empresa_id = devolucaoitem.empresa_id and devolucao.devolucao_id = devolucaoitem.devolucao_id");
            // Only returns with devolucao_status 1 are summed, across all days of the window.
            sql.AppendLine("where devolucao.devolucao_status = 1");
            sql.AppendLine("and devolucao.devolucao_datahora between @datai and @dataf");
            if (empresa?.Id > 0) sql.AppendLine("and devolucao.empresa_id = @empresa_id");
            sql.AppendLine("group by 1 order by 1;");

            Dictionary<int, decimal> retorno = new Dictionary<int, decimal>();
            using (var command = _Conexao.GetCommand(sql.ToString()))
            {
                // Both bounds must be non-null; .Value throws otherwise, and each is converted to
                // UTC before binding.
                command.Parameters.AddWithValue("datai", NpgsqlDbType.TimestampTz, datai.Value.UtcDateTime);
                command.Parameters.AddWithValue("dataf", NpgsqlDbType.TimestampTz, dataf.Value.UtcDateTime);
                if (empresa?.Id > 0) command.Parameters.AddWithValue("empresa_id", NpgsqlDbType.Integer, empresa.Id);

                using (var reader = _Conexao.ExecuteReader(command))
                {
                    while (reader.Read())
                    {
                        // Hours with no returns are absent, so comparing with VendaBrutoHora must
                        // allow for a key present in one dictionary and missing in the other.
                        retorno.Add(int.Parse(reader["chave"].ToString()), decimal.Parse(reader["valor"].ToString()));
                    }
                }
            }

            return retorno;
        }
    }
}
