/*
 * Links a person credit to a cost center with a percentage, stored in PostgreSQL. Salvar passes
 * the credit id, cost center id and percentage to a stored procedure. Excluir and Carregar address
 * a single row by the pair of credit id and cost center id. Listar returns every link of one
 * credit, joining the cost center name only for grid loads. Every read goes through
 * DataReaderToClass, which builds the credit and cost center as id-only objects.
 */
using Npgsql;
using Lorlaren.Core.Model;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Text;

namespace Lorlaren.Core.Dal.Ado.Postgresql
{
    internal sealed class PessoaCreditoCentroCustoAdoPg : ClasseAdoPg, IPessoaCreditoCentroCustoAdo
    {
        public PessoaCreditoCentroCustoAdoPg(Conexao conexao) : base(conexao) { }




        public void Salvar(PessoaCreditoCentroCusto pessoacentro)
        {
            // Nothing is read back after execution, unlike the address, phone and account savers,
            // so the passed object is left unchanged.
            using var cmd = _Conexao.GetCommand("sp_pessoacredito_centrocusto");
            cmd.CommandType = System.Data.CommandType.StoredProcedure;

            // Credito and CentroCusto must be non-null. The credit id goes as bigint and the cost
            // center id as integer, the same types used by the delete and load queries.
            cmd.Parameters.AddWithValue("_pessoacredito_id", NpgsqlTypes.NpgsqlDbType.Bigint, pessoacentro.Credito.Id);
            cmd.Parameters.AddWithValue("_centrocusto_id", NpgsqlTypes.NpgsqlDbType.Integer, pessoacentro.CentroCusto.Id);
            cmd.Parameters.AddWithValue("_pessoacreditocentrocusto_porcentagem", NpgsqlTypes.NpgsqlDbType.Numeric, pessoacentro.Porcentagem);

            _Conexao.Execute(cmd);
        }

        public void Excluir(PessoaCreditoCentroCusto pessoacentro)
        {
            // The row is matched on both ids only, so the Porcentagem of the argument plays no
            // part in which row is deleted.
            using var cmd = _Conexao.GetCommand("delete from pessoacredito_centrocusto where pessoacredito_id = @pessoacredito_id and centrocusto_id = @centrocusto_id");
            cmd.Parameters.AddWithValue("pessoacredito_id", NpgsqlTypes.NpgsqlDbType.Bigint, pessoacentro.Credito.Id);
            cmd.Parameters.AddWithValue("centrocusto_id", NpgsqlTypes.NpgsqlDbType.Integer, pessoacentro.CentroCusto.Id);
            _Conexao.Execute(cmd);
        }
        /// <summary>
        /// Only the two ids of the argument are read. The result is a new object or null when no
        /// row matches, so the argument itself is not filled.
        /// </summary>
        public PessoaCreditoCentroCusto Carregar(PessoaCreditoCentroCusto pessoacentro)
        {
            using var cmd = _Conexao.GetCommand("select * from pessoacredito_centrocusto where pessoacredito_id = @pessoacredito_id and centrocusto_id = @centrocusto_id");
            cmd.Parameters.AddWithValue("pessoacredito_id", NpgsqlTypes.NpgsqlDbType.Bigint, pessoacentro.Credito.Id);
            cmd.Parameters.AddWithValue("centrocusto_id", NpgsqlTypes.NpgsqlDbType.Integer, pessoacentro.CentroCusto.Id);
            using var reader = _Conexao.ExecuteReader(cmd);
            if (reader.Read())
                return DataReaderToClass(reader);
            return null;
        }
        public List<PessoaCreditoCentroCusto> Listar(PessoaCredito pessoacredito, CargaBusca carga)
        {
            StringBuilder sql = new StringBuilder();
            sql.AppendLine("select * from pessoacredito_centrocusto");
            // For Grade the base query is discarded and rebuilt with an inner join. Links whose
            // cost center row is missing therefore drop out of grid results but not out of other
            // loads.
            if (carga == CargaBusca.Grade)
            {
                sql.Clear();
                sql.AppendLine("select pessoacredito_centrocusto.*, centrocusto.centrocusto_nome from pessoacredito_centrocusto");
                sql.AppendLine("inner join centrocusto on centrocusto.centrocusto_id = pessoacredito_centrocusto.centrocusto_id");
            }
            // The column is qualified with the table name so the same clause works after either
            // the plain select or the join.
            sql.AppendLine("where pessoacredito_centrocusto.pessoacredito_id = @pessoacredito_id");

            var lista = new List<PessoaCreditoCentroCusto>();

            using var cmd = _Conexao.GetCommand(sql.ToString());
            cmd.Parameters.AddWithValue("pessoacredito_id", NpgsqlTypes.NpgsqlDbType.Bigint, pessoacredito.Id);
            using var reader = _Conexao.ExecuteReader(cmd);
            while (reader.Read())
            {
                var pesquisa = DataReaderToClass(reader);
                // The name is set only in the Grade shape, because only that query selects
                // centrocusto_nome; other loads leave Nome at its default.
                if (carga == CargaBusca.Grade)
                    pesquisa.CentroCusto.Nome = reader["centrocusto_nome"].ToString();
                lista.Add(pesquisa);
            }
            return lista;
        }
        /// <summary>
        /// Each column goes through ToString before Parse. A NULL id or percentage becomes an empty
        /// string, and Parse throws a FormatException on it.
        /// </summary>
        private PessoaCreditoCentroCusto DataReaderToClass(DbDataReader reader)
        {
            return new PessoaCreditoCentroCusto
            {
                Credito = new PessoaCredito { Id = long.Parse(reader["pessoacredito_id"].ToString ()) },
                CentroCusto = new CentroCusto { Id = int.Parse(reader["centrocusto_id"].ToString()) },
                Porcentagem = decimal.Parse(reader["pessoacreditocentrocusto_porcentagem"].ToString())
            };
        }
    }
}
