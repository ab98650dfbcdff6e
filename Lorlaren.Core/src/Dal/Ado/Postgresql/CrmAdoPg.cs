/*
 * Saves, deletes, loads, lists and re-assigns customer-relationship entries in PostgreSQL. Salvar
 * sends every field to the sp_crm procedure, turning absent optional links into database nulls,
 * and stores the returned key. Listar builds a query from many optional filters. On a Grade load
 * it joins the type, client, responsible person and work, then fills their display fields from the
 * same row. DataReaderToClass is public and static and builds the base object with linked entities
 * carrying only their ids. The CrmTipoAdoPg mapper supplies the type details on Grade loads.
 * Commands run on the connection passed to the constructor.
 */
using Npgsql;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace Lorlaren.Core.Dal.Ado.Postgresql
{
    internal sealed class CrmAdoPg : ClasseAdoPg, ICrmAdo
    {
        public CrmAdoPg(Conexao conexao) : base(conexao) { }

        public void Salvar(Crm crm)
        {
            using(NpgsqlCommand command = _Conexao.GetCommand("sp_crm"))
            {
                command.CommandType = CommandType.StoredProcedure;

                command.Parameters.AddWithValue("_crm_id", NpgsqlTypes.NpgsqlDbType.Bigint, crm.Id);
                command.Parameters.AddWithValue("_empresa_id", NpgsqlTypes.NpgsqlDbType.Integer, crm.IdEmpresa);
                // crm.Tipo is dereferenced, so every saved entry needs a type.
                command.Parameters.AddWithValue("_crmtipo_id", NpgsqlTypes.NpgsqlDbType.Integer, crm.Tipo.Id);
                // Data and Previsao are sent as Date values, so any time of day is not stored.
                command.Parameters.AddWithValue("_crm_data", NpgsqlTypes.NpgsqlDbType.Date, crm.Data);
                command.Parameters.AddWithValue("_crm_previsao", NpgsqlTypes.NpgsqlDbType.Date, crm.Previsao);
                // Responsavel, Cliente and Obra go as DBNull when the object is missing or its Id
                // is 0 or less. A placeholder object with no key therefore never becomes a foreign
                // key.
                command.Parameters.AddWithValue("_pessoa_responsavel", NpgsqlTypes.NpgsqlDbType.Bigint, crm.Responsavel?.Id > 0 ? (object)crm.Responsavel.Id : DBNull.Value);
                command.Parameters.AddWithValue("_pessoa_cliente", NpgsqlTypes.NpgsqlDbType.Bigint, crm.Cliente?.Id > 0 ? (object)crm.Cliente.Id : DBNull.Value);
                command.Parameters.AddWithValue("_crm_descricao", NpgsqlTypes.NpgsqlDbType.Varchar, crm.Descricao);
                // The status enum is sent as its integer value in a Smallint column.
                command.Parameters.AddWithValue("_crm_status", NpgsqlTypes.NpgsqlDbType.Smallint, Convert.ToInt32(crm.Status));
                // Sucesso maps true to 1 and false to 0. A null Sucesso is sent as DBNull, so "not
                // decided" stays distinct from failure.
                command.Parameters.AddWithValue("_crm_sucesso", NpgsqlTypes.NpgsqlDbType.Smallint, crm.Sucesso != null ? (object)Convert.ToInt32(crm.Sucesso) : DBNull.Value);
                command.Parameters.AddWithValue("_obra_id", NpgsqlTypes.NpgsqlDbType.Bigint, crm.Obra?.Id > 0 ? (object)crm.Obra.Id : DBNull.Value);

                // The Bigint output _id carries the key set by the procedure and is read after
                // Execute.
                command.Parameters.Add("_id", NpgsqlTypes.NpgsqlDbType.Bigint);
                command.Parameters["_id"].Direction = ParameterDirection.Output;

                _Conexao.Execute(command);

                // The output is turned into a string, where a DBNull becomes an empty string, and
                // passed with the current Id to StrToLongDef. Its result becomes crm.Id.
                crm.Id = Funcoes.StrToLongDef(command.Parameters["_id"].Value.ToString(), crm.Id);
            }
        }

        public void Excluir(long id)
        {
            using(NpgsqlCommand command = _Conexao.GetCommand("delete from crm where crm_id = @crm_id"))
            {
                command.Parameters.AddWithValue("crm_id", NpgsqlTypes.NpgsqlDbType.Bigint, id);
                _Conexao.Execute(command);
            }
        }

        public Crm Carregar(long id)
        {
            // Only crm's own columns are read, so the Tipo, Cliente, Responsavel and Obra on the
            // result carry ids and nothing else. The method returns null when no row has the key.
            using (NpgsqlCommand command = _Conexao.GetCommand("select * from crm where crm_id = @crm_id"))
            {
                command.Parameters.AddWithValue("crm_id", NpgsqlTypes.NpgsqlDbType.Bigint, id);
                using (NpgsqlDataReader dataReader = _Conexao.ExecuteReader(command))
                {
                    if (dataReader.Read())
                        return DataReaderToClass(dataReader);
                }
            }
            return null;
        }

        /// <summary>
        /// Rewrites only the client column of one row and leaves the other fields as they were,
        /// whereas Salvar sends all of them. The client id is always bound as a value, with no
        /// DBNull path.
        /// </summary>
        public void AlterarCliente(long id, long IdCliente)
        {
            using (NpgsqlCommand command = _Conexao.GetCommand("update crm set pessoa_cliente = @pessoa_cliente where crm_id = @crm_id"))
            {
                command.Parameters.AddWithValue("crm_id", NpgsqlTypes.NpgsqlDbType.Bigint, id);
                command.Parameters.AddWithValue("pessoa_cliente", NpgsqlTypes.NpgsqlDbType.Bigint, IdCliente);
                _Conexao.Execute(command);
            }
        }

        public List<Crm> Listar(Empresa empresa, CrmStatus[] status, CrmTipo[] tipo, CrmFiltroData tipodata, DateTime? datai, DateTime? dataf, Pessoa cliente, Pessoa responsavel, bool? sucesso, Obra obra, bool? hasobra, string numeroendereco, string cep, bool somenteComVenda, CargaBusca carga)
        {
            var sql = new StringBuilder();

            // A non-Grade load reads crm columns only. A Grade load discards that text and
            // rebuilds the select. The inner join to crm_tipo drops entries whose type row is
            // missing, while the left joins keep entries with no client, responsible person or
            // work.
            sql.AppendLine("select * from crm");
            if(carga == CargaBusca.Grade)
            {
                sql.Clear();
                sql.AppendLine("select crm.*, crm_tipo.*,");
                sql.AppendLine("cliente.pessoa_razaosocial as cliente_razaosocial, cliente.pessoa_nomefantasia as cliente_nomefantasia,");
                sql.AppendLine("responsavel.pessoa_razaosocial as responsavel_razaosocial, responsavel.pessoa_nomefantasia as responsavel_nomefantasia,");
                sql.AppendLine("obra.obra_nome from crm");
                sql.AppendLine("inner join crm_tipo            on crm_tipo.crmtipo_id = crm.crmtipo_id");
                sql.AppendLine("left  join pessoa cliente      on cliente.pessoa_id = crm.pessoa_cliente");
                sql.AppendLine("left  join pessoa responsavel  on responsavel.pessoa_id = crm.pessoa_responsavel");
                sql.AppendLine("left  join obra                on obra.obra_id = crm.obra_id");
            }
            // "where 1 = 1" lets each optional filter below start with "and".
            sql.AppendLine("where 1 = 1");

            if (empresa?.Id > 0)
                sql.AppendLine("and crm.empresa_id = @empresa_id");
            // Status values and type ids are written into the SQL as literal integers, not
            // parameters. For example, statuses with underlying values 0 and 2 give
            // "crm.crm_status in (0,2)". A null or empty array adds no filter.
            if(status != null && status.Any())
            {
                var listaStatus = status.Cast<int>().ToList();
                sql.AppendLine("and crm.crm_status in (" + string.Join(",", listaStatus) + ")");
            }
            if (tipo != null && tipo.Any())
            {
                var listaTipo = tipo.Select(t => t.Id);
                sql.AppendLine("and crm.crmtipo_id in (" + string.Join(",", listaTipo) + ")");
            }
            // tipodata chooses which date column is filtered, and ::date compares whole days. For
            // example, Previsao with only datai set gives "and crm.crm_previsao::date >= @datai".
            // With both bounds, the between is inclusive.
            if (datai != null && dataf != null)
                sql.AppendLine("and crm." + (tipodata == CrmFiltroData.Data ? "crm_data" : "crm_previsao") + "::date between @datai and @dataf");
            else if (datai != null)
                sql.AppendLine("and crm." + (tipodata == CrmFiltroData.Data ? "crm_data" : "crm_previsao") + "::date >= @datai");
            else if(dataf != null)
                sql.AppendLine("and crm." + (tipodata == CrmFiltroData.Data ? "crm_data" : "crm_previsao") + "::date <= @dataf");
            if (cliente?.Id > 0)
                sql.AppendLine("and crm.pessoa_cliente = @pessoa_cliente");
            if (responsavel?.Id > 0)
                sql.AppendLine("and crm.pessoa_responsavel = @pessoa_responsavel");
            if (obra?.Id > 0)
                sql.AppendLine("and crm.obra_id = @obra_id");
            if (sucesso != null)
                sql.AppendLine("and crm.crm_sucesso = @crm_sucesso");
            // hasobra true keeps entries linked to a work, false keeps entries without one, and
            // null adds no filter.
            if(hasobra != null)
                sql.AppendLine("and " + (hasobra.Value ? "crm.obra_id is not null" : "crm.obra_id is null"));
            // The house number and postcode filters both check the entry's own work through an
            // exists subquery. When both are given they combine into one subquery, so both must
            // match the same work.
            if(numeroendereco.IsNotNull() && cep.IsNotNull())
                sql.AppendLine("and exists(select from obra where obra.obra_id = crm.obra_id and obra.obra_numero = @numeroendereco and obra.obra_cep = @cep limit 1)");
            else if (numeroendereco.IsNotNull())
                sql.AppendLine("and exists(select from obra where obra.obra_id = crm.obra_id and obra.obra_numero = @numeroendereco limit 1)");
            else if (cep.IsNotNull())
                sql.AppendLine("and exists(select from obra where obra.obra_id = crm.obra_id and obra.obra_cep = @cep limit 1)");
            // Only entries whose work has at least one sale are kept. The "is not null" clause is
            // skipped when hasobra is true, because the same clause was already added above.
            if (somenteComVenda)
            {
                if (hasobra == null || !hasobra.Value)
                    sql.AppendLine("and crm.obra_id is not null");
                sql.AppendLine("and exists(select from venda where venda.obra_id = crm.obra_id limit 1)");
            }

            var retorno = new List<Crm>();
            using (NpgsqlCommand command = _Conexao.GetCommand(sql.ToString()))
            {
                // Every parameter is bound under the same test that appended its placeholder. The
                // status and type lists need no binding because they were inlined.
                if (empresa?.Id > 0)
                    command.Parameters.AddWithValue("empresa_id", NpgsqlTypes.NpgsqlDbType.Integer, empresa.Id);
                if (datai != null)
                    command.Parameters.AddWithValue("datai", NpgsqlTypes.NpgsqlDbType.Date, datai.Value);
                if (dataf != null)
                    command.Parameters.AddWithValue("dataf", NpgsqlTypes.NpgsqlDbType.Date, dataf.Value);
                if (cliente?.Id > 0)
                    command.Parameters.AddWithValue("pessoa_cliente", NpgsqlTypes.NpgsqlDbType.Bigint, cliente.Id);
                if (responsavel?.Id > 0)
                    command.Parameters.AddWithValue("pessoa_responsavel", NpgsqlTypes.NpgsqlDbType.Bigint, responsavel.Id);
                if (obra?.Id > 0)
                    command.Parameters.AddWithValue("obra_id", NpgsqlTypes.NpgsqlDbType.Bigint, obra.Id);
                // The success flag is bound as 1 or 0, matching how Salvar stores it.
                if (sucesso != null)
                    command.Parameters.AddWithValue("crm_sucesso", NpgsqlTypes.NpgsqlDbType.Smallint, sucesso.Value ? 1 : 0);
                if(numeroendereco.IsNotNull())
                    command.Parameters.AddWithValue("numeroendereco", NpgsqlTypes.NpgsqlDbType.Varchar, numeroendereco);
                if(cep.IsNotNull())
                    command.Parameters.AddWithValue("cep", NpgsqlTypes.NpgsqlDbType.Varchar, cep);

                using (NpgsqlDataReader dataReader = _Conexao.ExecuteReader(command))
                {
                    while (dataReader.Read())
                    {
                        var crmA = DataReaderToClass(dataReader);

                        if (carga == CargaBusca.Grade)
                        {
                            // On Grade loads the row also holds the crm_tipo columns, so the type
                            // mapper reads them from the same reader and replaces the id-only
                            // Tipo.
                            crmA.Tipo = CrmTipoAdoPg.DataReaderToClass(dataReader);
                            // Display names are copied only onto linked objects that the mapper
                            // created from a non-empty key, so left-join nulls never reach a
                            // missing object.
                            if(crmA.Cliente?.Id > 0)
                            {
                                crmA.Cliente.RazaoSocial = dataReader["cliente_razaosocial"].ToString();
                                crmA.Cliente.NomeFantasia = dataReader["cliente_nomefantasia"].ToString();
                            }
                            if(crmA.Responsavel?.Id > 0)
                            {
                                crmA.Responsavel.RazaoSocial = dataReader["responsavel_razaosocial"].ToString();
                                crmA.Responsavel.NomeFantasia = dataReader["responsavel_nomefantasia"].ToString();
                            }
                            if(crmA.Obra?.Id > 0)
                            {
                                crmA.Obra.Nome = dataReader["obra_nome"].ToString();
                            }
                        }

                        retorno.Add(crmA);
                    }
                }
            }
            return retorno;
        }

        /// <summary>
        /// Builds an entry from the crm columns. Each optional link is created with only its id,
        /// and stays null when its column is a database null, which shows up as an empty string.
        /// crm_sucesso gives true for 1, false for any other value, and null when the column is
        /// empty. Status is cast from the short value.
        /// </summary>
        public static Crm DataReaderToClass(NpgsqlDataReader reader)
        {
            return new Crm()
            {
                Id = int.Parse(reader["crm_id"].ToString()),
                IdEmpresa = int.Parse(reader["empresa_id"].ToString()),
                Tipo = new CrmTipo() { Id = int.Parse(reader["crmtipo_id"].ToString()) },
                Data = Convert.ToDateTime(reader["crm_data"].ToString()),
                Previsao = Convert.ToDateTime(reader["crm_previsao"].ToString()),
                Responsavel = !reader["pessoa_responsavel"].ToString().IsNull() ? new Pessoa() { Id = long.Parse(reader["pessoa_responsavel"].ToString()) } : null,
                Cliente = !reader["pessoa_cliente"].ToString().IsNull() ? new Pessoa() { Id = long.Parse(reader["pessoa_cliente"].ToString()) } : null,
                Descricao = reader["crm_descricao"].ToString(),
                Status = (CrmStatus)short.Parse(reader["crm_status"].ToString()),
                Sucesso = !reader["crm_sucesso"].ToString().IsNull() ? short.Parse(reader["crm_sucesso"].ToString()) == 1 : new bool?(),
                Obra = !reader["obra_id"].ToString().IsNull() ? new Obra() { Id = long.Parse(reader["obra_id"].ToString()) } : null
            };
        }
    }
}
