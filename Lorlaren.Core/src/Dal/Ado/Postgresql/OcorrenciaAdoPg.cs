/*
 * Persists and queries occurrence records (Model.Ocorrencia) in PostgreSQL through the shared
 * connection held by the base class. Salvar hands the whole object to the sp_ocorrencia stored
 * procedure and reads the resulting id back, while the other write methods each run a
 * single-column UPDATE or DELETE keyed by ocorrencia_id. Carregar and Listar both map rows through
 * DataReaderToClass, so every query they run must return all ocorrencia columns. Listar builds its
 * SQL text and its parameter list in two separate passes that test the same conditions, and in its
 * Grade mode it also fills names and related sale and delivery data from joined tables.
 */
using Npgsql;
using NpgsqlTypes;
using Lorlaren.Tools;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Text;

namespace Lorlaren.Core.Dal.Ado.Postgresql
{
    /// <summary>
    /// Every command is created through _Conexao, inherited from ClasseAdoPg, and disposed after a
    /// single execution, so no command or reader outlives the method that made it.
    /// </summary>
    internal sealed class OcorrenciaAdoPg : ClasseAdoPg, IOcorrenciaAdo
    {
        public OcorrenciaAdoPg(Conexao conexao)
            : base(conexao)
        {
        }

        /// <summary>
        /// Sends every field of the occurrence to sp_ocorrencia and then writes the procedure's _id
        /// output back onto the same object, so callers can read ocorrencia.Id after the call.
        /// </summary>
        public void Salvar(Model.Ocorrencia ocorrencia)
        {
            using (NpgsqlCommand cmd = _Conexao.GetCommand("sp_ocorrencia"))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("_ocorrencia_id", NpgsqlDbType.Bigint, ocorrencia.Id);
                cmd.Parameters.AddWithValue("_empresa_id", NpgsqlDbType.Integer, ocorrencia.IdEmpresa);
                cmd.Parameters.AddWithValue("_ocorrencia_datahora", NpgsqlDbType.TimestampTz, ocorrencia.DataHora.UtcDateTime);
                cmd.Parameters.AddWithValue("_ocorrencia_tipo", NpgsqlDbType.Smallint, Convert.ToInt32(ocorrencia.Tipo));
                // The flag is stored as a smallint, so any value of IsFiscal other than false is
                // sent as 1 and false is sent as 0.
                cmd.Parameters.AddWithValue("_ocorrencia_isfiscal", NpgsqlDbType.Smallint, ocorrencia.IsFiscal != false ? 1 : 0);
                // A related entity that is null, or whose Id is zero or negative, makes the
                // comparison false and is sent as DBNull; for example Pessoa with Id 0 leaves
                // _pessoa_id NULL rather than 0. The same rule applies to the four parameters that
                // follow.
                cmd.Parameters.AddWithValue("_pessoa_id", NpgsqlDbType.Bigint, ocorrencia.Pessoa?.Id > 0 ? (object)ocorrencia.Pessoa.Id : DBNull.Value);
                cmd.Parameters.AddWithValue("_produto_id", NpgsqlDbType.Bigint, ocorrencia.Produto?.Id > 0 ? (object)ocorrencia.Produto.Id : DBNull.Value);
                cmd.Parameters.AddWithValue("_romaneioitem_id", NpgsqlDbType.Bigint, ocorrencia.RomaneioItem?.Id > 0 ? (object)ocorrencia.RomaneioItem?.Id : DBNull.Value);
                cmd.Parameters.AddWithValue("_vendaitem_id", NpgsqlDbType.Bigint, ocorrencia.VendaItem?.Id > 0 ? (object)ocorrencia.VendaItem?.Id : DBNull.Value);
                cmd.Parameters.AddWithValue("_ocorrencia_original", NpgsqlDbType.Bigint, ocorrencia.OcorrenciaOriginal?.Id > 0 ? (object)ocorrencia.OcorrenciaOriginal?.Id : DBNull.Value);
                cmd.Parameters.AddWithValue("_ocorrencia_quantidade", NpgsqlDbType.Numeric, ocorrencia.Quantidade);
                cmd.Parameters.AddWithValue("_ocorrencia_observacao", NpgsqlDbType.Varchar, ocorrencia.Observacao);
                // The output parameter has to be registered before Execute; otherwise there is
                // nothing to read the procedure's id from afterwards.
                cmd.Parameters.Add("_id", NpgsqlDbType.Bigint);
                cmd.Parameters["_id"].Direction = ParameterDirection.Output;

                _Conexao.Execute(cmd);

                // The output value is turned into a string and handed to Funcoes.StrToLongDef,
                // with the object's current Id passed as the second argument.
                ocorrencia.Id = Funcoes.StrToLongDef(cmd.Parameters["_id"].Value.ToString(), ocorrencia.Id);
            }
        }

        /// <summary>
        /// Removes one row by primary key; an id that matches nothing deletes no rows.
        /// </summary>
        public void Excluir(long id)
        {
            using (NpgsqlCommand cmd = _Conexao.GetCommand("delete from ocorrencia where ocorrencia_id = @ocorrencia_id"))
            {
                cmd.Parameters.AddWithValue("ocorrencia_id", NpgsqlDbType.Bigint, id);

                _Conexao.Execute(cmd);
            }
        }

        /// <summary>
        /// Only ocorrencia_status is changed; the enum is stored by its numeric value as a
        /// smallint, matching how DataReaderToClass casts it back.
        /// </summary>
        public void AlterarStatus(long id, Model.OcorrenciaStatus status)
        {
            using (NpgsqlCommand cmd = _Conexao.GetCommand("update ocorrencia set ocorrencia_status = @ocorrencia_status where ocorrencia_id = @ocorrencia_id"))
            {
                cmd.Parameters.AddWithValue("ocorrencia_status", NpgsqlDbType.Smallint, Convert.ToInt32(status));
                cmd.Parameters.AddWithValue("ocorrencia_id", NpgsqlDbType.Bigint, id);

                _Conexao.Execute(cmd);
            }
        }

        /// <summary>
        /// Records where the occurrence was served from: a missing deposito or one with Id zero or
        /// below stores NULL, and a lot that Funcoes.IsNotNull rejects is also stored as NULL.
        /// </summary>
        public void Atender(long id, Model.Deposito deposito, string lote)
        {
            using (NpgsqlCommand cmd = _Conexao.GetCommand("update ocorrencia set deposito_id = @deposito_id, ocorrencia_lote = @ocorrencia_lote where ocorrencia_id = @ocorrencia_id"))
            {
                cmd.Parameters.AddWithValue("deposito_id", NpgsqlDbType.Integer, deposito?.Id > 0 ? (object)deposito.Id : DBNull.Value);
                cmd.Parameters.AddWithValue("ocorrencia_lote", NpgsqlDbType.Varchar, Funcoes.IsNotNull(lote) ? (object)lote : DBNull.Value);
                cmd.Parameters.AddWithValue("ocorrencia_id", NpgsqlDbType.Bigint, id);

                _Conexao.Execute(cmd);
            }
        }

        /// <summary>
        /// Overwrites the purchased quantity with the given value rather than adding to it.
        /// </summary>
        public void AlterarQuantidadeComprado(long id, decimal quantidadecomprado)
        {
            using (NpgsqlCommand cmd = _Conexao.GetCommand("update ocorrencia set ocorrencia_quantidadecomprado = @ocorrencia_quantidadecomprado where ocorrencia_id = @ocorrencia_id"))
            {
                cmd.Parameters.AddWithValue("ocorrencia_quantidadecomprado", NpgsqlDbType.Numeric, quantidadecomprado);
                cmd.Parameters.AddWithValue("ocorrencia_id", NpgsqlDbType.Bigint, id);

                _Conexao.Execute(cmd);
            }
        }

        /// <summary>
        /// Overwrites the delivered quantity with the given value rather than adding to it.
        /// </summary>
        public void AlterarQuantidadeEntregue(long id, decimal quantidadeentregue)
        {
            using (NpgsqlCommand cmd = _Conexao.GetCommand("update ocorrencia set ocorrencia_quantidadeentregue = @ocorrencia_quantidadeentregue where ocorrencia_id = @ocorrencia_id"))
            {
                cmd.Parameters.AddWithValue("ocorrencia_quantidadeentregue", NpgsqlDbType.Numeric, quantidadeentregue);
                cmd.Parameters.AddWithValue("ocorrencia_id", NpgsqlDbType.Bigint, id);

                _Conexao.Execute(cmd);
            }
        }

        /// <summary>
        /// Returns the mapped first row for the id, or null when the query yields no row.
        /// </summary>
        public Model.Ocorrencia Carregar(long id)
        {
            using (NpgsqlCommand cmd = _Conexao.GetCommand("select * from ocorrencia where ocorrencia_id = @ocorrencia_id"))
            {
                cmd.Parameters.AddWithValue("ocorrencia_id", NpgsqlDbType.Bigint, id);

                using (NpgsqlDataReader reader = _Conexao.ExecuteReader(cmd))
                {
                    if (reader.Read())
                    {
                        return DataReaderToClass(reader);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Builds a filtered query where each filter applies only when its argument is non-null,
        /// or, for entities, has an Id above zero. CargaBusca.Grade switches to a joined query that
        /// also fills display data on the returned objects.
        /// </summary>
        public List<Model.Ocorrencia> Listar(Model.Empresa empresa, DateTimeOffset? datai, DateTimeOffset? dataf, Model.OcorrenciaStatus? status, Model.OcorrenciaTipo? tipo, Model.Pessoa cliente, Model.Produto produto, Model.RomaneioEntrega romaneio, Model.RomaneioEntregaItem romaneioitem, Model.Venda venda, Model.VendaItem vendaitem, Model.Pessoa fornecedor, Model.CargaBusca carga)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("select ocorrencia.* from ocorrencia");

            // Grade mode discards the plain SELECT and adds joins; ocorrencia.* is still selected
            // first so DataReaderToClass finds its columns.
            if (carga == Model.CargaBusca.Grade)
            {
                sb.Clear();
                sb.AppendLine("select ocorrencia.*, produto.produto_nome, pessoa.pessoa_razaosocial, pessoa.pessoa_nomefantasia, deposito.deposito_nome,");
                sb.AppendLine("venda.venda_id, venda.empresa_id as venda_empresa, venda.venda_datahora, romaneioentrega.romaneio_id, romaneioentrega.romaneio_previsao,");
                sb.AppendLine("romaneioentrega.romaneio_finalizacao, vendaitem.vendaitem_lote, vendaitem.deposito_id as vendaitem_depositoid, dptvi.deposito_nome as vendaitem_depositonome from ocorrencia");
                // This is an inner join, so in Grade mode occurrences with no matching produto are
                // left out, which also guarantees Produto is set when the names are filled below.
                sb.AppendLine("inner join produto\t          on produto.produto_id = ocorrencia.produto_id");
                sb.AppendLine("left  join pessoa               on pessoa.pessoa_id = ocorrencia.pessoa_id");
                sb.AppendLine("left  join deposito\t\t\t  on deposito.deposito_id = ocorrencia.deposito_id");
                sb.AppendLine("left  join vendaitem            on vendaitem.vendaitem_id = ocorrencia.vendaitem_id");
                // The deposito table is joined a second time under the alias dptvi to get the sale
                // item's own depot, separate from the occurrence's depot.
                sb.AppendLine("left  join deposito\tdptvi     on dptvi.deposito_id = vendaitem.deposito_id");
                sb.AppendLine("left  join venda                on venda.venda_id = vendaitem.venda_id and venda.empresa_id = vendaitem.empresa_id");
                sb.AppendLine("left  join romaneioentrega_item on romaneioentrega_item.romaneioitem_id = ocorrencia.romaneioitem_id");
                sb.AppendLine("left  join romaneioentrega      on romaneioentrega.romaneio_id = romaneioentrega_item.romaneio_id");
            }

            // The constant true condition lets every optional filter below begin with "and",
            // whether or not an earlier filter was added.
            sb.AppendLine("where 1 = 1");

            if (empresa?.Id > 0)
                sb.AppendLine("and ocorrencia.empresa_id = @empresa_id");

            // With both bounds the range is inclusive on both ends; with only one bound the
            // comparison is one-sided, and each bound gets its own parameter below.
            if (datai != null && dataf != null)
                sb.AppendLine("and ocorrencia.ocorrencia_datahora between @datai and @dataf");
            else if (datai != null)
                sb.AppendLine("and ocorrencia.ocorrencia_datahora >= @datai");
            else if (dataf != null)
                sb.AppendLine("and ocorrencia.ocorrencia_datahora <= @dataf");

            if (status != null)
                sb.AppendLine($"and ocorrencia.ocorrencia_status = @ocorrencia_status");

            if (tipo != null)
                sb.AppendLine($"and ocorrencia.ocorrencia_tipo = @ocorrencia_tipo");

            if (cliente?.Id > 0)
                sb.AppendLine("and ocorrencia.pessoa_id = @pessoa_id");

            if (produto?.Id > 0)
                sb.AppendLine("and ocorrencia.produto_id = @produto_id");

            // In Grade mode romaneioentrega_item is already joined and can be filtered directly;
            // without the joins the same filter is written as an EXISTS subquery on that table.
            if (romaneio?.Id > 0)
            {
                if (carga == Model.CargaBusca.Grade)
                    sb.AppendLine("and romaneioentrega_item.romaneio_id = @romaneio_id");
                else
                    sb.AppendLine("and exists (select from romaneioentrega_item where romaneio_id = @romaneio_id and romaneioitem_id = ocorrencia.romaneioitem_id limit 1)");
            }

            if (romaneioitem?.Id > 0)
                sb.AppendLine("and ocorrencia.romaneioitem_id = @romaneioitem_id");

            // A sale is identified by both venda_id and empresa_id, so both placeholders are used
            // here and both parameters are added below.
            if (venda?.Id > 0)
            {
                if (carga == Model.CargaBusca.Grade)
                    sb.AppendLine("and vendaitem.venda_id = @venda_id and vendaitem.empresa_id = @vendaempresa");
                else
                    sb.AppendLine("and exists (select from vendaitem where vendaitem.venda_id = @venda_id and vendaitem.empresa_id = @vendaempresa and vendaitem.vendaitem_id = ocorrencia.vendaitem_id)");
            }

            if (vendaitem?.Id > 0)
                sb.AppendLine("and ocorrencia.vendaitem_id = @vendaitem_id");

            // The supplier filter always uses a subquery on produtofornecedor, matching products
            // that this supplier provides, in either mode.
            if (fornecedor?.Id > 0)
                sb.AppendLine("and exists(select from produtofornecedor where produtofornecedor.pessoa_id = @fornecedor_id and produtofornecedor.produto_id = ocorrencia.produto_id)");

            List<Model.Ocorrencia> ocorrencias = new List<Model.Ocorrencia>();

            // Each condition here must match the one that added the placeholder above; a
            // placeholder without a parameter, or the reverse, makes the command fail or drift out
            // of step.
            using (NpgsqlCommand cmd = _Conexao.GetCommand(sb.ToString()))
            {
                if (empresa?.Id > 0)
                    cmd.Parameters.AddWithValue("empresa_id", NpgsqlDbType.Integer, empresa.Id);

                // datai and dataf are added independently, which covers the between, lower-only
                // and upper-only forms of the date filter.
                if (datai != null)
                    cmd.Parameters.AddWithValue("datai", NpgsqlDbType.TimestampTz, datai.Value.UtcDateTime);

                if (dataf != null)
                    cmd.Parameters.AddWithValue("dataf", NpgsqlDbType.TimestampTz, dataf.Value.UtcDateTime);

                if (status != null)
                    cmd.Parameters.AddWithValue("ocorrencia_status", NpgsqlDbType.Smallint, Convert.ToInt32(status.Value));

                if (tipo != null)
                    cmd.Parameters.AddWithValue("ocorrencia_tipo", NpgsqlDbType.Smallint, Convert.ToInt32(tipo.Value));

                if (cliente?.Id > 0)
                    cmd.Parameters.AddWithValue("pessoa_id", NpgsqlDbType.Bigint, cliente.Id);

                if (produto?.Id > 0)
                    cmd.Parameters.AddWithValue("produto_id", NpgsqlDbType.Bigint, produto.Id);

                if (romaneio?.Id > 0)
                    cmd.Parameters.AddWithValue("romaneio_id", NpgsqlDbType.Bigint, romaneio.Id);

                if (romaneioitem?.Id > 0)
                    cmd.Parameters.AddWithValue("romaneioitem_id", NpgsqlDbType.Bigint, romaneioitem.Id);

                if (venda?.Id > 0)
                {
                    cmd.Parameters.AddWithValue("venda_id", NpgsqlDbType.Bigint, venda.Id);
                    cmd.Parameters.AddWithValue("vendaempresa", NpgsqlDbType.Integer, venda.IdEmpresa);
                }

                if (vendaitem?.Id > 0)
                    cmd.Parameters.AddWithValue("vendaitem_id", NpgsqlDbType.Bigint, vendaitem.Id);

                if (fornecedor?.Id > 0)
                    cmd.Parameters.AddWithValue("fornecedor_id", NpgsqlDbType.Bigint, fornecedor.Id);

                // Rows are mapped in the order the database returns them; the query has no ORDER
                // BY.
                using (NpgsqlDataReader reader = _Conexao.ExecuteReader(cmd))
                {
                    while (reader.Read())
                    {
                        Model.Ocorrencia ocorrencia = DataReaderToClass(reader);

                        // The extra columns exist only in the Grade query, so they are read only
                        // in that mode.
                        if (carga == Model.CargaBusca.Grade)
                        {
                            ocorrencia.Produto.Nome = reader["produto_nome"].ToString();

                            // Person, depot, sale item and delivery item are stub objects created
                            // by DataReaderToClass only when their id column is non-null, so each
                            // is checked before its names are filled.
                            if (ocorrencia.Pessoa?.Id > 0)
                            {
                                ocorrencia.Pessoa.RazaoSocial = reader["pessoa_razaosocial"].ToString();
                                ocorrencia.Pessoa.NomeFantasia = reader["pessoa_nomefantasia"].ToString();
                            }

                            if (ocorrencia.Deposito?.Id > 0)
                            {
                                ocorrencia.Deposito.Nome = reader["deposito_nome"].ToString();
                            }

                            if (ocorrencia?.VendaItem?.Id > 0)
                            {
                                // Sale id, company and date come from the left-joined venda row;
                                // the date is converted to local time just as the occurrence's own
                                // timestamps are.
                                ocorrencia.VendaItem.Venda.Id = long.Parse(reader["venda_id"].ToString());
                                ocorrencia.VendaItem.Venda.IdEmpresa = int.Parse(reader["venda_empresa"].ToString());
                                ocorrencia.VendaItem.Venda.DataHora = Convert.ToDateTime(reader["venda_datahora"]).ToLocalTime();

                                // A sale item depot is created only when its id column is
                                // non-null, and the sale item's lot is copied only in that case.
                                if (Funcoes.IsNotNull(reader["vendaitem_depositoid"].ToString()))
                                {
                                    ocorrencia.VendaItem.Deposito = new Model.Deposito
                                    {
                                        Id = int.Parse(reader["vendaitem_depositoid"].ToString()),
                                        Nome = reader["vendaitem_depositonome"].ToString()
                                    };

                                    ocorrencia.VendaItem.Lote = reader["vendaitem_lote"].ToString();
                                }
                            }

                            if (ocorrencia.RomaneioItem?.Id > 0)
                            {
                                // The delivery item gets a new RomaneioEntrega holding id, planned
                                // date and finish date; a null finish column leaves Finalizacao
                                // null.
                                ocorrencia.RomaneioItem.Romaneio = new Model.RomaneioEntrega
                                {
                                    Id = long.Parse(reader["romaneio_id"].ToString()),
                                    Previsao = DateTime.Parse(reader["romaneio_previsao"].ToString()),
                                    Finalizacao = Funcoes.IsNotNull(reader["romaneio_finalizacao"].ToString()) ? Convert.ToDateTime(reader["romaneio_finalizacao"]).ToLocalTime() : (DateTimeOffset?)null
                                };
                            }
                        }

                        ocorrencias.Add(ocorrencia);
                    }
                }
            }

            return ocorrencias;
        }

        /// <summary>
        /// Maps one row by column name: ids are parsed from strings, timestamps are converted to
        /// local time, and each optional foreign key becomes a stub object carrying only its Id, or
        /// null when the column is null.
        /// </summary>
        private Model.Ocorrencia DataReaderToClass(DbDataReader reader)
        {
            var ocorrencia = new Model.Ocorrencia();
            ocorrencia.Id = long.Parse(reader["ocorrencia_id"].ToString());
            ocorrencia.IdEmpresa = int.Parse(reader["empresa_id"].ToString());
            ocorrencia.DataHora = Convert.ToDateTime(reader["ocorrencia_datahora"]).ToLocalTime();
            ocorrencia.DataHoraConclusao = Funcoes.IsNotNull(reader["ocorrencia_datahoraconclusao"].ToString()) ? Convert.ToDateTime(reader["ocorrencia_datahoraconclusao"]).ToLocalTime() : (DateTimeOffset?)null;
            // Status and type are read as smallint and cast straight to their enums, which mirrors
            // the Convert.ToInt32 used when writing them.
            ocorrencia.Status = (Model.OcorrenciaStatus)short.Parse(reader["ocorrencia_status"].ToString());
            ocorrencia.Tipo = (Model.OcorrenciaTipo)short.Parse(reader["ocorrencia_tipo"].ToString());
            // Only the stored value 1 reads as true; 0 or any other number reads as false.
            ocorrencia.IsFiscal = short.Parse(reader["ocorrencia_isfiscal"].ToString()) == 1;
            ocorrencia.Pessoa = Funcoes.IsNotNull(reader["pessoa_id"].ToString()) ? new Model.Pessoa() { Id = long.Parse(reader["pessoa_id"].ToString()) } : null;
            ocorrencia.Produto = Funcoes.IsNotNull(reader["produto_id"].ToString()) ? new Model.Produto() { Id = long.Parse(reader["produto_id"].ToString()) } : null;
            ocorrencia.Deposito = Funcoes.IsNotNull(reader["deposito_id"].ToString()) ? new Model.Deposito() { Id = int.Parse(reader["deposito_id"].ToString()) } : null;
            ocorrencia.Lote = Funcoes.IsNotNull(reader["ocorrencia_lote"].ToString()) ? reader["ocorrencia_lote"].ToString() : null;
            ocorrencia.RomaneioItem = Funcoes.IsNotNull(reader["romaneioitem_id"].ToString()) ? new Model.RomaneioEntregaItem() { Id = long.Parse(reader["romaneioitem_id"].ToString()) } : null;
            ocorrencia.OcorrenciaOriginal = Funcoes.IsNotNull(reader["ocorrencia_original"].ToString()) ? new Model.Ocorrencia() { Id = long.Parse(reader["ocorrencia_original"].ToString()) } : null;
            ocorrencia.VendaItem = Funcoes.IsNotNull(reader["vendaitem_id"].ToString()) ? new Model.VendaItem() { Id = long.Parse(reader["vendaitem_id"].ToString()) } : null;
            // The three quantities are parsed without a null check, so these columns must hold a
            // value in every row.
            ocorrencia.Quantidade = decimal.Parse(reader["ocorrencia_quantidade"].ToString());
            ocorrencia.QuantidadeComprado = decimal.Parse(reader["ocorrencia_quantidadecomprado"].ToString());
            ocorrencia.QuantidadeEntregue = decimal.Parse(reader["ocorrencia_quantidadeentregue"].ToString());
            ocorrencia.Observacao = reader["ocorrencia_observacao"].ToString();

            return ocorrencia;
        }
    }
}
