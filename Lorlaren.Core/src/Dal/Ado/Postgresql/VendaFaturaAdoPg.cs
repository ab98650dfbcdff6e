/*
 * Keeps the instalments of a sale in PostgreSQL, each with a number, collection method, due date
 * and amount, and can attach an instalment to an invoice record through its fatura_id column.
 * Salvar calls a stored procedure and copies the key it outputs back onto the object. LinkarFatura
 * sets the invoice link afterwards, and Listar filters by sale, by invoice or by both. Every read
 * path maps rows through DataReaderToClass, which leaves the invoice reference null when
 * Funcoes.IsNull accepts the fatura_id text.
 */
using Npgsql;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Text;

namespace Lorlaren.Core.Dal.Ado.Postgresql
{
    internal sealed class VendaFaturaAdoPg : ClasseAdoPg, IVendaFaturaAdo
    {
        public VendaFaturaAdoPg(Conexao conexao)
            : base(conexao)
        {
        }

        public void Salvar(VendaFatura fatura)
        {
            using (var cmd = _Conexao.GetCommand("sp_vendafatura"))
            {
                cmd.CommandType = System.Data.CommandType.StoredProcedure;
                // fatura.Venda and fatura.FormaCobranca must be non-null. The invoice link is not
                // sent here; LinkarFatura sets it separately.
                cmd.Parameters.AddWithValue("_vendafatura_id", NpgsqlTypes.NpgsqlDbType.Bigint, fatura.Id);
                cmd.Parameters.AddWithValue("_empresa_id", NpgsqlTypes.NpgsqlDbType.Integer, fatura.Venda.IdEmpresa);
                cmd.Parameters.AddWithValue("_venda_id", NpgsqlTypes.NpgsqlDbType.Bigint, fatura.Venda.Id);
                cmd.Parameters.AddWithValue("_vendafatura_parcela", NpgsqlTypes.NpgsqlDbType.Smallint, fatura.Parcela);
                cmd.Parameters.AddWithValue("_formacobranca_id", NpgsqlTypes.NpgsqlDbType.Integer, fatura.FormaCobranca.Id);
                cmd.Parameters.AddWithValue("_vendafatura_vencimento", NpgsqlTypes.NpgsqlDbType.Date, fatura.Vencimento);
                cmd.Parameters.AddWithValue("_vendafatura_valor", NpgsqlTypes.NpgsqlDbType.Numeric, fatura.Valor);
                cmd.Parameters.Add("_id", NpgsqlTypes.NpgsqlDbType.Bigint);
                cmd.Parameters["_id"].Direction = System.Data.ParameterDirection.Output;

                _Conexao.Execute(cmd);
                // The key replaces fatura.Id, and the existing Id is passed as the second argument
                // of Funcoes.StrToLongDef.
                fatura.Id = Funcoes.StrToLongDef(cmd.Parameters["_id"].Value.ToString(), fatura.Id);
            }
        }

        public void LinkarFatura(long id, Fatura fatura)
        {
            // Only the link column changes. id is the instalment key, and fatura must be non-null
            // for its Id to be read.
            using (var cmd = _Conexao.GetCommand("update vendafatura set fatura_id = @fatura_id where vendafatura_id = @vendafatura_id"))
            {
                cmd.Parameters.AddWithValue("fatura_id", NpgsqlTypes.NpgsqlDbType.Bigint, fatura.Id);
                cmd.Parameters.AddWithValue("vendafatura_id", NpgsqlTypes.NpgsqlDbType.Bigint, id);
                _Conexao.Execute(cmd);
            }
        }

        public void Excluir(long id)
        {
            using (var cmd = _Conexao.GetCommand("delete from vendafatura where vendafatura_id = @vendafatura_id"))
            {
                cmd.Parameters.AddWithValue("vendafatura_id", NpgsqlTypes.NpgsqlDbType.Bigint, id);
                _Conexao.Execute(cmd);
            }
        }

        public VendaFatura Carregar(long id)
        {
            using (var cmd = _Conexao.GetCommand("select * from vendafatura where vendafatura_id = @vendafatura_id"))
            {
                cmd.Parameters.AddWithValue("vendafatura_id", NpgsqlTypes.NpgsqlDbType.Bigint, id);
                using (var reader = _Conexao.ExecuteReader(cmd))
                {
                    if (reader.Read())
                        return DataReaderToClass(reader);
                }
            }
            return null;
        }

        public List<VendaFatura> Listar(Venda venda, Fatura fatura, CargaBusca carga)
        {
            var sql = new StringBuilder();
            sql.AppendLine("select * from vendafatura");

            // Grade swaps in a select that joins formacobranca to also fetch the method's name,
            // and the inner join leaves out instalments whose formacobranca_id has no match. The
            // plain query has no alias, so the conditions below qualify columns with the table
            // name itself, which works in both forms.
            if (carga == CargaBusca.Grade)
            {
                sql.Clear();
                sql.AppendLine("select vendafatura.*, formacobranca.formacobranca_nome from vendafatura");
                sql.AppendLine("inner join formacobranca on formacobranca.formacobranca_id = vendafatura.formacobranca_id");
            }

            // The always-true condition lets each optional filter start with "and". With venda.Id
            // 7 and fatura null, the text becomes "where 1 = 1 and vendafatura.empresa_id =
            // @empresa_id and vendafatura.venda_id = @venda_id". With both null or both Ids at 0,
            // every instalment in the table is returned.
            sql.AppendLine("where 1 = 1");
            // venda?.Id > 0 is false when venda is null, because a lifted comparison against null
            // yields false.
            if (venda?.Id > 0)
                sql.AppendLine("and vendafatura.empresa_id = @empresa_id and vendafatura.venda_id = @venda_id");

            if (fatura?.Id > 0)
                sql.AppendLine("and vendafatura.fatura_id = @fatura_id");

            sql.AppendLine("order by vendafatura.vendafatura_parcela");

            var lista = new List<VendaFatura>();
            using (var cmd = _Conexao.GetCommand(sql.ToString()))
            {
                // Parameters are added under exactly the same conditions as the SQL text above, so
                // the two sets of checks must change together.
                if (venda?.Id > 0)
                {
                    cmd.Parameters.AddWithValue("empresa_id", NpgsqlTypes.NpgsqlDbType.Integer, venda.IdEmpresa);
                    cmd.Parameters.AddWithValue("venda_id", NpgsqlTypes.NpgsqlDbType.Bigint, venda.Id);
                }

                if (fatura?.Id > 0)
                    cmd.Parameters.AddWithValue("fatura_id", NpgsqlTypes.NpgsqlDbType.Bigint, fatura.Id);

                using (var reader = _Conexao.ExecuteReader(cmd))
                {
                    while (reader.Read())
                    {
                        var vendaFatura = DataReaderToClass(reader);
                        // formacobranca_nome exists only in the grid query, so it is read only
                        // under the same check that built that query.
                        if (carga == CargaBusca.Grade)
                            vendaFatura.FormaCobranca.Nome = reader["formacobranca_nome"].ToString();

                        lista.Add(vendaFatura);
                    }
                }
            }
            return lista;
        }

        private VendaFatura DataReaderToClass(DbDataReader reader)
        {
            // Every column except fatura_id must be non-NULL for its Parse call. DateTime.Parse
            // and decimal.Parse read values back in the current culture, the same one their
            // ToString used. When the invoice link is set, Fatura is a stub holding only its Id.
            return new VendaFatura()
            {
                Id = Int64.Parse(reader["vendafatura_id"].ToString()),
                Venda = new Venda { IdEmpresa = Int32.Parse(reader["empresa_id"].ToString()), Id = Int64.Parse(reader["venda_id"].ToString()) },
                Parcela = Int16.Parse(reader["vendafatura_parcela"].ToString()),
                FormaCobranca = new FormaCobranca { Id = Int32.Parse(reader["formacobranca_id"].ToString()) },
                Vencimento = DateTime.Parse(reader["vendafatura_vencimento"].ToString()),
                Valor = decimal.Parse(reader["vendafatura_valor"].ToString()),
                Fatura = !Funcoes.IsNull(reader["fatura_id"].ToString()) ? new Fatura { Id = Int64.Parse(reader["fatura_id"].ToString()) } : null
            };
        }
    }
}
