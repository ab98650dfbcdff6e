/*
 * Stores a document's payment Troco value in dfe_pagamento, keyed by dfe_id. Salvar passes the
 * document id and amount to the sp_dfe_pagamento procedure, Excluir deletes by document id, and
 * Carregar returns the first row for a document or null.
 */
using System.Data;
using Npgsql;
using Lorlaren.Core.Model;

namespace Lorlaren.Core.Dal.Ado.Postgresql
{
    internal sealed class DfePagamentoAdoPg : ClasseAdoPg, IDfePagamentoAdo
    {
        public DfePagamentoAdoPg(Conexao conexao) : base(conexao)
        {

        }

        /// <summary>
        /// Only pagamento.Dfe.Id is sent, so Dfe must be set before saving.
        /// </summary>
        public void Salvar(DfePagamento pagamento)
        {
            using (var cmd = _Conexao.GetCommand("sp_dfe_pagamento"))
            {
                cmd.CommandType = CommandType.StoredProcedure;

                cmd.Parameters.AddWithValue("_dfe_id", NpgsqlTypes.NpgsqlDbType.Bigint, pagamento.Dfe.Id);
                cmd.Parameters.AddWithValue("_dfepagamento_troco", NpgsqlTypes.NpgsqlDbType.Numeric, pagamento.Troco);

                _Conexao.Execute(cmd);
            }
        }

        public void Excluir(Dfe dfe)
        {
            using (var cmd = _Conexao.GetCommand("delete from dfe_pagamento where dfe_id = @dfe_id"))
            {
                cmd.Parameters.AddWithValue("dfe_id", NpgsqlTypes.NpgsqlDbType.Bigint, dfe.Id);

                _Conexao.Execute(cmd);
            }
        }

        public DfePagamento Carregar(Dfe dfe)
        {
            using (var cmd = _Conexao.GetCommand("select * from dfe_pagamento where dfe_id = @dfe_id"))
            {
                cmd.Parameters.AddWithValue("dfe_id", NpgsqlTypes.NpgsqlDbType.Bigint, dfe.Id);

                using (var reader = _Conexao.ExecuteReader(cmd))
                {
                    if (reader.Read())                    
                        return DataReaderToClass(reader);
                }
            }

            return null;
        }

        /// <summary>
        /// The Dfe in the result holds only the Id read from the row. Troco must not be NULL,
        /// because decimal.Parse does not accept the empty text that DBNull produces.
        /// </summary>
        private DfePagamento DataReaderToClass(NpgsqlDataReader reader)
        {
            return new DfePagamento
            {
                Dfe = new Dfe { Id = long.Parse(reader["dfe_id"].ToString()) },
                Troco = decimal.Parse(reader["dfepagamento_troco"].ToString()),                
            };
        }
    }
}
