/*
 * Stores and reads the percentage of an invoice assigned to each cost center in
 * fatura_centrocusto, where a row is identified by the pair fatura_id and centrocusto_id. Salvar
 * goes through a stored procedure, Excluir and Carregar each address one pair, and Listar returns
 * every pair of an invoice. Carregar and Listar both build their objects with DataReaderToClass.
 */
using Npgsql;
using NpgsqlTypes;
using Lorlaren.Core.Model;
using System.Collections.Generic;
using System.Text;

namespace Lorlaren.Core.Dal.Ado.Postgresql
{
    internal sealed class FaturaCentroCustoAdoPg : ClasseAdoPg, IFaturaCentroCustoAdo
    {
        public FaturaCentroCustoAdoPg(Conexao conexao) : base(conexao)
        {
        }

        /// <summary>
        /// Sends the pair and its percentage to sp_fatura_centrocusto; what happens to an existing
        /// pair is left to that procedure, and Porcentagem is not range-checked here.
        /// </summary>
        public void Salvar(FaturaCentroCusto faturacentro)
        {
            using (NpgsqlCommand command = _Conexao.GetCommand("sp_fatura_centrocusto"))
            {
                command.CommandType = System.Data.CommandType.StoredProcedure;
                command.Parameters.AddWithValue("_fatura_id", NpgsqlDbType.Bigint, faturacentro.Fatura.Id);
                command.Parameters.AddWithValue("_centrocusto_id", NpgsqlDbType.Integer, faturacentro.CentroCusto.Id);
                command.Parameters.AddWithValue("_faturacentrocusto_porcentagem", NpgsqlDbType.Numeric, faturacentro.Porcentagem);
                _Conexao.Execute(command);
            }
        }

        /// <summary>
        /// Removes only the row for this invoice and cost center; the invoice's other cost centers
        /// stay.
        /// </summary>
        public void Excluir(FaturaCentroCusto faturacentro)
        {
            using (NpgsqlCommand command = _Conexao.GetCommand("delete from fatura_centrocusto where fatura_id = @fatura_id and centrocusto_id = @centrocusto_id"))
            {
                command.Parameters.AddWithValue("fatura_id", NpgsqlDbType.Bigint, faturacentro.Fatura.Id);
                command.Parameters.AddWithValue("centrocusto_id", NpgsqlDbType.Integer, faturacentro.CentroCusto.Id);
                _Conexao.Execute(command);
            }
        }

        /// <summary>
        /// Uses only the two Ids of the argument and returns a new object read from the row, or
        /// null when the pair is not stored.
        /// </summary>
        public FaturaCentroCusto Carregar(FaturaCentroCusto faturacentro)
        {
            using (NpgsqlCommand command = _Conexao.GetCommand("select * from fatura_centrocusto where fatura_id = @fatura_id and centrocusto_id = @centrocusto_id"))
            {
                command.Parameters.AddWithValue("fatura_id",NpgsqlDbType.Bigint,faturacentro.Fatura.Id); 
                command.Parameters.AddWithValue("centrocusto_id",NpgsqlDbType.Integer, faturacentro.CentroCusto.Id);
                using(NpgsqlDataReader reader= _Conexao.ExecuteReader(command))
                {
                    if(reader.Read())
                    {
                        return DataReaderToClass(reader);
                    }
                }
            }
            return null;
        }

        public List<FaturaCentroCusto> Listar(Fatura fatura, CargaBusca carga)
        {
            StringBuilder sql = new StringBuilder();
            sql.AppendLine("select * from fatura_centrocusto");
            // Grade rebuilds the select with an inner join for the cost center name, so a row
            // whose centrocusto_id has no match in centrocusto is left out, but only from Grade
            // results.
            if (carga == CargaBusca.Grade)
            {
                sql.Clear();
                sql.AppendLine("select fatura_centrocusto.*, centrocusto.centrocusto_nome from fatura_centrocusto");
                sql.AppendLine("inner join centrocusto on centrocusto.centrocusto_id = fatura_centrocusto.centrocusto_id");
            }
            sql.AppendLine("where fatura_centrocusto.fatura_id = @fatura_id");

            List<FaturaCentroCusto> result = new List<FaturaCentroCusto>();
            using (NpgsqlCommand command = _Conexao.GetCommand(sql.ToString()))
            {
                command.Parameters.AddWithValue("fatura_id", NpgsqlDbType.Bigint, fatura.Id);
                using (NpgsqlDataReader reader = _Conexao.ExecuteReader(command))
                {
                    while (reader.Read())
                    {
                        var i = DataReaderToClass(reader);
                        if (carga == CargaBusca.Grade)
                        {
                            // Sets the name on the CentroCusto that DataReaderToClass just
                            // created, which otherwise holds only its Id.
                            i.CentroCusto.Nome = reader["centrocusto_nome"].ToString();
                        }
                        result.Add(i);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Each column is parsed from its text with no null check: a database null reads as an
        /// empty string, and the Parse call then throws FormatException.
        /// </summary>
        private FaturaCentroCusto DataReaderToClass(System.Data.Common.DbDataReader reader)
        {
            return new FaturaCentroCusto
            {
                Fatura = new Fatura { Id = long.Parse(reader["fatura_id"].ToString()) },
                CentroCusto = new CentroCusto { Id = int.Parse(reader["centrocusto_id"].ToString()) },
                Porcentagem = decimal.Parse(reader["faturacentrocusto_porcentagem"].ToString())
            };
        }
    }
}
