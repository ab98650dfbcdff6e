/*
 * Reads and writes stock transfer headers in PostgreSQL through the Conexao held by the
 * ClasseAdoPg base. Salvar passes the header to a stored procedure and copies the returned key
 * back onto the object. Excluir and AlterarStatus run single parameterized statements by id.
 * Carregar and Listar both turn rows into objects through DataReader2Class, which fills only ids
 * for driver and deposits. In Grade mode Listar then adds deposit names, driver name and item
 * total from joined columns.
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
    internal sealed class EstoqueTransferenciaAdoPg : ClasseAdoPg, IEstoqueTransferenciaAdo
    {
        public EstoqueTransferenciaAdoPg(Conexao conexao) : base(conexao)
        {
        }

        /// <summary>
        /// Inserts or updates through sp_estoquetransferencia. Origem and Destino are dereferenced,
        /// so both must be set. A missing driver, or one with Id 0 or below, is sent as SQL NULL,
        /// because the lifted comparison is false for null.
        /// </summary>
        public void Salvar(EstoqueTransferencia trasferencia)
        {
            using (NpgsqlCommand cmd = _Conexao.GetCommand("sp_estoquetransferencia"))
            {
                cmd.CommandType = System.Data.CommandType.StoredProcedure;

                cmd.Parameters.AddWithValue("_transferencia_id", NpgsqlDbType.Bigint, trasferencia.Id);
                // Only UtcDateTime is sent, so the offset is dropped: 10:00 at -03:00 is stored as
                // 13:00 UTC, and DataReader2Class converts it back to local time.
                cmd.Parameters.AddWithValue("_transferencia_datahora", NpgsqlDbType.TimestampTz, trasferencia.DataHora.UtcDateTime);
                cmd.Parameters.AddWithValue("_pessoa_motorista", NpgsqlDbType.Bigint, trasferencia.Motorista?.Id > 0 ? trasferencia.Motorista.Id : (object)DBNull.Value);
                cmd.Parameters.AddWithValue("_deposito_origem", NpgsqlDbType.Integer, trasferencia.Origem.Id);
                cmd.Parameters.AddWithValue("_deposito_destino", NpgsqlDbType.Integer, trasferencia.Destino.Id);
                cmd.Parameters.AddWithValue("_transferencia_observacao", NpgsqlDbType.Varchar, trasferencia.Observacao);

                // The procedure returns the row's key through this output parameter, which must be
                // in the collection before Execute so its value can be read afterwards.
                cmd.Parameters.Add("_id", NpgsqlDbType.Bigint);
                cmd.Parameters["_id"].Direction = System.Data.ParameterDirection.Output;

                _Conexao.Execute(cmd);

                // The output value is read as text and converted to long, with the object's
                // current Id given as the second argument to Funcoes.StrToLongDef. The result is
                // written back, and EstoqueTransferenciaItemAdoPg.Salvar sends that Id as an
                // item's header key.
                trasferencia.Id = Funcoes.StrToLongDef(cmd.Parameters["_id"].Value.ToString(), trasferencia.Id);
            }
        }

        public void Excluir(long id)
        {
            using (NpgsqlCommand cmd = _Conexao.GetCommand("delete from estoquetransferencia where transferencia_id = @transferencia_id"))
            {
                cmd.Parameters.AddWithValue("transferencia_id", NpgsqlDbType.Bigint, id);

                _Conexao.Execute(cmd);
            }
        }

        public void AlterarStatus(long id, TransferenciaStatus status)
        {
            using (NpgsqlCommand cmd = _Conexao.GetCommand("update estoquetransferencia set transferencia_status = @transferencia_status where transferencia_id = @transferencia_id"))
            {
                cmd.Parameters.AddWithValue("transferencia_status", NpgsqlDbType.Smallint, Convert.ToInt32(status));
                cmd.Parameters.AddWithValue("transferencia_id", NpgsqlDbType.Bigint, id);

                _Conexao.Execute(cmd);
            }
        }

        /// <summary>
        /// Only the first matching row is read. When no row matches, the method returns null
        /// instead of throwing.
        /// </summary>
        public EstoqueTransferencia Carregar(long id)
        {
            using (NpgsqlCommand cmd = _Conexao.GetCommand("select * from estoquetransferencia where transferencia_id = @transferencia_id"))
            {
                cmd.Parameters.AddWithValue("transferencia_id", NpgsqlDbType.Bigint, id);

                using (NpgsqlDataReader reader = _Conexao.ExecuteReader(cmd))
                {
                    if (reader.Read())
                    {
                        return DataReader2Class(reader);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// The date range is always applied and status only when it has a value. Driver, deposit
        /// and product filters apply only when the object is non-null with Id above 0.
        /// </summary>
        public List<EstoqueTransferencia> Listar(DateTimeOffset datai, DateTimeOffset dataf, TransferenciaStatus? status, Pessoa motorista, Deposito origem, Deposito destino, Produto produto, CargaBusca carga)
        {
            List<EstoqueTransferencia> result = new List<EstoqueTransferencia>();

            StringBuilder sqlCmd = new StringBuilder();

            sqlCmd.AppendLine("select estoquetransferencia.* from estoquetransferencia");

            if (carga == CargaBusca.Grade)
            {
                // Clear drops the plain select appended above so the joined query replaces it.
                // Both variants end before the shared where clause.
                sqlCmd.Clear();
                sqlCmd.AppendLine("select estoquetransferencia.*, pessoa.pessoa_razaosocial,");
                sqlCmd.AppendLine("dep1.deposito_nome as origem, dep2.deposito_nome as destino,");
                // The correlated subquery sums quantity times unit price per transfer: items of 2
                // × 10.00 and 1 × 5.50 give 25.50. A transfer with no items yields NULL, which the
                // reader loop maps to 0.
                sqlCmd.AppendLine("(select sum(i.transferenciaitem_quantidade * i.transferenciaitem_valorunitario) from estoquetransferencia_item i where i.transferencia_id = estoquetransferencia.transferencia_id) as total");
                sqlCmd.AppendLine("from estoquetransferencia");
                // The inner joins drop a transfer whose origin or destination deposit row is
                // missing, while the left join keeps transfers without a driver.
                sqlCmd.AppendLine("inner join deposito dep1 on dep1.deposito_id = estoquetransferencia.deposito_origem");
                sqlCmd.AppendLine("inner join deposito dep2 on dep2.deposito_id = estoquetransferencia.deposito_destino");
                sqlCmd.AppendLine("left join pessoa         on pessoa.pessoa_id = estoquetransferencia.pessoa_motorista");
            }

            // between includes both ends, so a transfer stamped exactly at dataf is returned.
            sqlCmd.AppendLine("where transferencia_datahora between @datai and @dataf");

            if (status.HasValue)
                sqlCmd.AppendLine("and transferencia_status = @transferencia_status");

            if (motorista?.Id > 0)
                sqlCmd.AppendLine("and pessoa_motorista = @pessoa_motorista");

            if (origem?.Id > 0)
                sqlCmd.AppendLine("and deposito_origem = @deposito_origem");

            if (destino?.Id > 0)
                sqlCmd.AppendLine("and deposito_destino = @deposito_destino");

            if (produto?.Id > 0)
            {
                // exists keeps each transfer once even when several of its items hold the product,
                // where a join would repeat it.
                sqlCmd.AppendLine("and exists(select from estoquetransferencia_item ");
                sqlCmd.AppendLine("           where estoquetransferencia.transferencia_id = estoquetransferencia_item.transferencia_id");
                sqlCmd.AppendLine("           and estoquetransferencia_item.produto_id = @produto_id");
                sqlCmd.AppendLine("           limit 1)");
            }

            // Each parameter is added under the same condition that appended its placeholder.
            // Changing one check without the other leaves a placeholder with no value or an unused
            // parameter.
            using (NpgsqlCommand cmd = _Conexao.GetCommand(sqlCmd.ToString()))
            {
                cmd.Parameters.AddWithValue("datai", NpgsqlDbType.TimestampTz, datai.UtcDateTime);
                cmd.Parameters.AddWithValue("dataf", NpgsqlDbType.TimestampTz, dataf.UtcDateTime);

                if (status.HasValue)
                    cmd.Parameters.AddWithValue("transferencia_status", NpgsqlDbType.Smallint, Convert.ToInt32(status.Value));

                if (motorista?.Id > 0)
                    cmd.Parameters.AddWithValue("pessoa_motorista", NpgsqlDbType.Bigint, motorista.Id);

                if (origem?.Id > 0)
                    cmd.Parameters.AddWithValue("deposito_origem", NpgsqlDbType.Integer, origem.Id);

                if (destino?.Id > 0)
                    cmd.Parameters.AddWithValue("deposito_destino", NpgsqlDbType.Integer, destino.Id);

                if (produto?.Id > 0)
                    cmd.Parameters.AddWithValue("produto_id", NpgsqlDbType.Bigint, produto.Id);

                using (NpgsqlDataReader reader = _Conexao.ExecuteReader(cmd))
                {
                    while (reader.Read())
                    {
                        EstoqueTransferencia et = DataReader2Class(reader);

                        if (carga == CargaBusca.Grade)
                        {
                            et.Origem.Nome = reader["origem"].ToString();
                            et.Destino.Nome = reader["destino"].ToString();
                            et.Total = reader["total"] == DBNull.Value ? 0m : decimal.Parse(reader["total"].ToString());

                            // Motorista is null for rows without a driver, so the left-joined name
                            // is set only when a driver id was loaded.
                            if (et.Motorista?.Id > 0)
                            {
                                et.Motorista.RazaoSocial = reader["pessoa_razaosocial"].ToString();
                            }
                        }

                        result.Add(et);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Builds a transfer from the current row with only ids for driver and deposits. Names and
        /// Total stay unset here and are filled only by Listar in Grade mode.
        /// </summary>
        private EstoqueTransferencia DataReader2Class(System.Data.Common.DbDataReader reader)
        {
            EstoqueTransferencia et = new EstoqueTransferencia();

            et.Id = long.Parse(reader["transferencia_id"].ToString());
            et.Status = (TransferenciaStatus)int.Parse(reader["transferencia_status"].ToString());
            // The stored timestamp is shifted to local time before the cast, so the resulting
            // offset is the machine's local one.
            et.DataHora = (DateTimeOffset)Convert.ToDateTime(reader["transferencia_datahora"]).ToLocalTime();
            // A NULL driver column becomes empty text through ToString. When Funcoes.IsNull
            // accepts that text, Motorista stays null instead of becoming a Pessoa with Id 0.
            et.Motorista = !Funcoes.IsNull(reader["pessoa_motorista"].ToString()) ? new Pessoa() { Id = long.Parse(reader["pessoa_motorista"].ToString()) } : null;
            et.Origem = new Deposito() { Id = int.Parse(reader["deposito_origem"].ToString()) };
            et.Destino = new Deposito() { Id = int.Parse(reader["deposito_destino"].ToString()) };
            et.Observacao = reader["transferencia_observacao"].ToString();

            return et;
        }
    }
}
