/*
 * Persists and queries supplier return headers in PostgreSQL through the connection inherited from
 * ClasseAdoPg. Salvar writes the whole header through a stored procedure, and the Alterar/Vincular
 * methods update single columns directly. Carregar, CarregarPorDfe and Listar all map rows through
 * DataReaderToClass, so every query must return all devolucaofornecedor columns. Listar can also
 * join display data for a grid. Bloquear takes a row lock that lasts only as long as the
 * transaction open on the same connection.
 */
using Npgsql;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;

namespace Lorlaren.Core.Dal.Ado.Postgresql
{
    internal sealed class DevolucaoFornecedorAdoPg : ClasseAdoPg, IDevolucaoFornecedorAdo
    {
        public DevolucaoFornecedorAdoPg(Conexao conexao) : base(conexao) { }

        /// <summary>
        /// Both insert and update go through sp_devolucaofornecedor, which receives the current Id
        /// and reports the resulting key in the output parameter _id.
        /// </summary>
        public void Salvar(DevolucaoFornecedor devolucao)
        {
            using var cmd = _Conexao.GetCommand("sp_devolucaofornecedor");
            cmd.CommandType = CommandType.StoredProcedure;

            cmd.Parameters.AddWithValue("_devolucaofornecedor_id", NpgsqlTypes.NpgsqlDbType.Bigint, devolucao.Id);
            cmd.Parameters.AddWithValue("_empresa_id", NpgsqlTypes.NpgsqlDbType.Integer, devolucao.IdEmpresa);
            cmd.Parameters.AddWithValue("_pessoa_id", NpgsqlTypes.NpgsqlDbType.Bigint, devolucao.Fornecedor.Id);
            cmd.Parameters.AddWithValue("_usuario_id", NpgsqlTypes.NpgsqlDbType.Integer, devolucao.Usuario.Id);
            // A null NaturezaOperacao and an Id of zero or less both send NULL, because the lifted
            // comparison null > 0 is false.
            cmd.Parameters.AddWithValue("_naturezaoperacao_id", NpgsqlTypes.NpgsqlDbType.Integer, devolucao.NaturezaOperacao?.Id > 0 ? (object)devolucao.NaturezaOperacao.Id : System.DBNull.Value);
            // Timestamps are sent as UTC; DataReaderToClass converts them back to local time when
            // reading.
            cmd.Parameters.AddWithValue("_devolucaofornecedor_data", NpgsqlTypes.NpgsqlDbType.TimestampTz, devolucao.Data.UtcDateTime);
            cmd.Parameters.AddWithValue("_devolucaofornecedor_datahora", NpgsqlTypes.NpgsqlDbType.TimestampTz, devolucao.DataHora.UtcDateTime);
            cmd.Parameters.AddWithValue("_devolucaofornecedor_status", NpgsqlTypes.NpgsqlDbType.Smallint, Convert.ToInt32(devolucao.Status));
            cmd.Parameters.AddWithValue("_devolucaofornecedor_observacao", NpgsqlTypes.NpgsqlDbType.Varchar, Funcoes.IsNotNull(devolucao.Observacao) ? devolucao.Observacao : (object)System.DBNull.Value);

            cmd.Parameters.Add("_id", NpgsqlTypes.NpgsqlDbType.Bigint);
            cmd.Parameters["_id"].Direction = ParameterDirection.Output;

            _Conexao.Execute(cmd);
            // The output value is parsed with the current Id as the fallback. If the procedure
            // returns nothing parseable, the object keeps the Id it had.
            devolucao.Id = Funcoes.StrToLongDef(cmd.Parameters["_id"].Value.ToString(), devolucao.Id);
        }

        /// <summary>
        /// Only the devolucaofornecedor row itself is deleted here; rows in devolucaofornecedoritem
        /// are not touched by this statement.
        /// </summary>
        public void Excluir(long id)
        {
            using var cmd = _Conexao.GetCommand("delete from devolucaofornecedor where devolucaofornecedor_id = @devolucaofornecedor_id");
            cmd.Parameters.AddWithValue("devolucaofornecedor_id", NpgsqlTypes.NpgsqlDbType.Bigint, id);
            _Conexao.Execute(cmd);
        }

        public void AlterarStatus(long id, StatusDevolucaoFornecedor status)
        {
            using var cmd = _Conexao.GetCommand("update devolucaofornecedor set devolucaofornecedor_status = @devolucaofornecedor_status where devolucaofornecedor_id = @devolucaofornecedor_id");
            cmd.Parameters.AddWithValue("devolucaofornecedor_status", NpgsqlTypes.NpgsqlDbType.Smallint, Convert.ToInt32(status));
            cmd.Parameters.AddWithValue("devolucaofornecedor_id", NpgsqlTypes.NpgsqlDbType.Bigint, id);
            _Conexao.Execute(cmd);
        }

        public void AlterarObservacao(long id, string observacao)
        {
            using var cmd = _Conexao.GetCommand("update devolucaofornecedor set devolucaofornecedor_observacao = @devolucaofornecedor_observacao where devolucaofornecedor_id = @devolucaofornecedor_id");
            cmd.Parameters.AddWithValue("devolucaofornecedor_observacao", NpgsqlTypes.NpgsqlDbType.Varchar, Funcoes.IsNotNull(observacao) ? observacao : (object)System.DBNull.Value);
            cmd.Parameters.AddWithValue("devolucaofornecedor_id", NpgsqlTypes.NpgsqlDbType.Bigint, id);
            _Conexao.Execute(cmd);
        }

        /// <summary>
        /// Passing a null Dfe, or one with Id zero or less, clears the link by writing NULL into
        /// dfe_id.
        /// </summary>
        public void VincularDfe(long id, Dfe dfe)
        {
            using var cmd = _Conexao.GetCommand("update devolucaofornecedor set dfe_id = @dfe_id where devolucaofornecedor_id = @devolucaofornecedor_id");
            cmd.Parameters.AddWithValue("dfe_id", NpgsqlTypes.NpgsqlDbType.Bigint, dfe?.Id > 0 ? (object)dfe.Id : System.DBNull.Value);
            cmd.Parameters.AddWithValue("devolucaofornecedor_id", NpgsqlTypes.NpgsqlDbType.Bigint, id);
            _Conexao.Execute(cmd);
        }

        /// <summary>
        /// Returns null when no row has the given id.
        /// </summary>
        public DevolucaoFornecedor Carregar(long id)
        {
            using var cmd = _Conexao.GetCommand("select * from devolucaofornecedor where devolucaofornecedor_id = @devolucaofornecedor_id");
            cmd.Parameters.AddWithValue("devolucaofornecedor_id", NpgsqlTypes.NpgsqlDbType.Bigint, id);
            using var reader = _Conexao.ExecuteReader(cmd);
            if (reader.Read()) return DataReaderToClass(reader);
            return null;
        }

        /// <summary>
        /// If several returns point to the same document, the ordering and limit make this return
        /// the one with the lowest devolucaofornecedor_id.
        /// </summary>
        public DevolucaoFornecedor CarregarPorDfe(long idDfe)
        {
            using var cmd = _Conexao.GetCommand("select * from devolucaofornecedor where dfe_id = @dfe_id order by devolucaofornecedor_id limit 1");
            cmd.Parameters.AddWithValue("dfe_id", NpgsqlTypes.NpgsqlDbType.Bigint, idDfe);
            using var reader = _Conexao.ExecuteReader(cmd);
            if (reader.Read()) return DataReaderToClass(reader);
            return null;
        }

        /// <summary>
        /// SELECT ... FOR UPDATE holds the row lock until the surrounding transaction ends. Without
        /// an open transaction on _Conexao, the statement commits at once and the lock is released
        /// immediately.
        /// </summary>
        public void Bloquear(long id)
        {
            using var cmd = _Conexao.GetCommand("select 1 from devolucaofornecedor where devolucaofornecedor_id = @devolucaofornecedor_id for update");
            cmd.Parameters.AddWithValue("devolucaofornecedor_id", NpgsqlTypes.NpgsqlDbType.Bigint, id);
            _Conexao.Execute(cmd);
        }

        /// <summary>
        /// Every filter is optional: a null or non-positive entity Id, a null date, a null status
        /// or an empty key leaves that criterion out. The carga argument only decides whether grid
        /// display columns are joined and filled in.
        /// </summary>
        public List<DevolucaoFornecedor> Listar(Empresa empresa, Pessoa fornecedor, DateTimeOffset? datai, DateTimeOffset? dataf,
            StatusDevolucaoFornecedor? status, Produto produto, string chaveAcesso, CargaBusca carga)
        {
            var sql = new StringBuilder();
            sql.AppendLine("select devolucaofornecedor.* from devolucaofornecedor");
            // Grade mode replaces the plain select with one that carries names, document data and
            // a computed total. The inner joins drop any return whose pessoa, usuario or empresa
            // row is missing, while the left joins keep returns that have no nature or document.
            if (carga == CargaBusca.Grade)
            {
                sql.Clear();
                sql.AppendLine("select devolucaofornecedor.*, pessoa.pessoa_razaosocial, pessoa.pessoa_nomefantasia, pessoa.pessoa_cnpj,");
                sql.AppendLine("usuario.usuario_nome, empresa.empresa_nomefantasia, naturezaoperacao.naturezaoperacao_nome, dfe.dfe_numero, dfe.dfe_serie, dfe.dfe_status,");
                // Each item's amount is rounded to two decimals before summing, and coalesce turns
                // a return without items into 0. Example: 3 × 1.335 rounds to 4.01 and 1 × 2.50
                // gives 2.50, so the total is 6.51.
                sql.AppendLine("(select coalesce(sum(round(i.devolucaofornecedoritem_quantidade * i.devolucaofornecedoritem_valorunitario, 2)), 0) from devolucaofornecedoritem i");
                sql.AppendLine(" where i.devolucaofornecedor_id = devolucaofornecedor.devolucaofornecedor_id) as totaldevolucao");
                sql.AppendLine("from devolucaofornecedor");
                sql.AppendLine("inner join pessoa                on pessoa.pessoa_id   = devolucaofornecedor.pessoa_id");
                sql.AppendLine("inner join usuario               on usuario.usuario_id = devolucaofornecedor.usuario_id");
                sql.AppendLine("inner join empresa               on empresa.empresa_id = devolucaofornecedor.empresa_id");
                sql.AppendLine("left  join naturezaoperacao      on naturezaoperacao.naturezaoperacao_id = devolucaofornecedor.naturezaoperacao_id");
                sql.AppendLine("left  join dfe                   on dfe.dfe_id         = devolucaofornecedor.dfe_id");
            }

            // The constant true condition lets every optional filter below begin with "and",
            // whichever of them are present.
            sql.AppendLine("where 1 = 1");
            if (empresa?.Id > 0)
                sql.AppendLine("and devolucaofornecedor.empresa_id = @empresa_id");

            if (fornecedor?.Id > 0)
                sql.AppendLine("and devolucaofornecedor.pessoa_id = @pessoa_id");

            // BETWEEN includes both ends, so a return dated exactly at dataf is included. When
            // only one bound is given, an open-ended comparison is used instead.
            if (datai.HasValue && dataf.HasValue)
                sql.AppendLine("and devolucaofornecedor.devolucaofornecedor_data between @datai and @dataf");
            else if (datai.HasValue)
                sql.AppendLine("and devolucaofornecedor.devolucaofornecedor_data >= @datai");
            else if (dataf.HasValue)
                sql.AppendLine("and devolucaofornecedor.devolucaofornecedor_data <= @dataf");

            if (status.HasValue)
                sql.AppendLine("and devolucaofornecedor.devolucaofornecedor_status = @devolucaofornecedor_status");

            // EXISTS keeps the header as a single row even if several of its items match the
            // product or key.
            if (produto?.Id > 0)
                sql.AppendLine("and exists(select from devolucaofornecedoritem i where i.devolucaofornecedor_id = devolucaofornecedor.devolucaofornecedor_id and i.produto_id = @produto_id)");

            if (Funcoes.IsNotNull(chaveAcesso))
                sql.AppendLine("and exists(select from devolucaofornecedoritem i where i.devolucaofornecedor_id = devolucaofornecedor.devolucaofornecedor_id and i.devolucaofornecedoritem_chaveacesso = @chaveacesso)");

            // Newest dates come first; the id breaks ties between returns on the same date.
            sql.AppendLine("order by devolucaofornecedor.devolucaofornecedor_data desc, devolucaofornecedor.devolucaofornecedor_id desc");

            var retorno = new List<DevolucaoFornecedor>();
            using (var cmd = _Conexao.GetCommand(sql.ToString()))
            {
                // Each parameter here is added under the same condition that appended its
                // placeholder above. The two blocks must stay in step, or a placeholder will have
                // no value.
                if (empresa?.Id > 0)
                    cmd.Parameters.AddWithValue("empresa_id", NpgsqlTypes.NpgsqlDbType.Integer, empresa.Id);

                if (fornecedor?.Id > 0)
                    cmd.Parameters.AddWithValue("pessoa_id", NpgsqlTypes.NpgsqlDbType.Bigint, fornecedor.Id);

                if (datai.HasValue)
                    cmd.Parameters.AddWithValue("datai", NpgsqlTypes.NpgsqlDbType.TimestampTz, datai.Value.UtcDateTime);
                if (dataf.HasValue)
                    cmd.Parameters.AddWithValue("dataf", NpgsqlTypes.NpgsqlDbType.TimestampTz, dataf.Value.UtcDateTime);

                if (status.HasValue)
                    cmd.Parameters.AddWithValue("devolucaofornecedor_status", NpgsqlTypes.NpgsqlDbType.Smallint, Convert.ToInt32(status.Value));

                if (produto?.Id > 0)
                    cmd.Parameters.AddWithValue("produto_id", NpgsqlTypes.NpgsqlDbType.Bigint, produto.Id);

                // The key text is passed through Funcoes.OnlyNumber before it is compared with
                // devolucaofornecedoritem_chaveacesso.
                if (Funcoes.IsNotNull(chaveAcesso))
                    cmd.Parameters.AddWithValue("chaveacesso", NpgsqlTypes.NpgsqlDbType.Varchar, Funcoes.OnlyNumber(chaveAcesso, false, false));

                using var reader = _Conexao.ExecuteReader(cmd);
                while (reader.Read())
                {
                    var item = DataReaderToClass(reader);
                    // The stub entities created by DataReaderToClass are filled in with the joined
                    // columns. Nature and document details are set only when their ids were not
                    // null.
                    if (carga == CargaBusca.Grade)
                    {
                        item.Fornecedor.RazaoSocial = reader["pessoa_razaosocial"].ToString();
                        item.Fornecedor.NomeFantasia = reader["pessoa_nomefantasia"].ToString();
                        item.Fornecedor.Cnpj = reader["pessoa_cnpj"].ToString();
                        item.Usuario.Nome = reader["usuario_nome"].ToString();
                        item.EmpresaProxy = reader["empresa_nomefantasia"].ToString();
                        if (item.NaturezaOperacao != null)
                            item.NaturezaOperacao.Nome = reader["naturezaoperacao_nome"].ToString();
                        if (item.Dfe != null)
                        {
                            item.Dfe.Numero = long.Parse(reader["dfe_numero"].ToString());
                            item.Dfe.Serie = int.Parse(reader["dfe_serie"].ToString());
                            item.Dfe.Status = (DfeStatus)int.Parse(reader["dfe_status"].ToString());
                        }
                        // totaldevolucao is the rounded item sum from the subquery and is stored
                        // only on the proxy property.
                        item.TotalProxy = Convert.ToDecimal(reader["totaldevolucao"]);
                    }
                    retorno.Add(item);
                }
            }

            return retorno;
        }

        /// <summary>
        /// Builds a header from the current row. Related entities are created as stubs that carry
        /// only their Id, and the nullable naturezaoperacao_id and dfe_id become null references.
        /// </summary>
        private DevolucaoFornecedor DataReaderToClass(System.Data.Common.DbDataReader reader)
        {
            // Numeric columns are read through ToString and parsed, so a database NULL in any
            // non-nullable column would fail to parse.
            var devolucao = new DevolucaoFornecedor
            {
                Id = long.Parse(reader["devolucaofornecedor_id"].ToString()),
                IdEmpresa = int.Parse(reader["empresa_id"].ToString()),
                Fornecedor = new Pessoa
                {
                    Id = long.Parse(reader["pessoa_id"].ToString())
                },
                Usuario = new Usuario
                {
                    Id = int.Parse(reader["usuario_id"].ToString())
                },
                NaturezaOperacao = reader["naturezaoperacao_id"] is System.DBNull ? null : new NaturezaOperacao
                {
                    Id = int.Parse(reader["naturezaoperacao_id"].ToString())
                },
                Dfe = reader["dfe_id"] is System.DBNull ? null : new Dfe
                {
                    Id = long.Parse(reader["dfe_id"].ToString())
                },
                Data = Convert.ToDateTime(reader["devolucaofornecedor_data"]).ToLocalTime(),
                DataHora = Convert.ToDateTime(reader["devolucaofornecedor_datahora"]).ToLocalTime(),
                Status = (StatusDevolucaoFornecedor)short.Parse(reader["devolucaofornecedor_status"].ToString()),
                Observacao = Funcoes.IsNotNull(reader["devolucaofornecedor_observacao"].ToString()) ? reader["devolucaofornecedor_observacao"].ToString() : null
            };

            // A database NULL observacao reads as an empty string through ToString. Text that
            // Funcoes.IsNotNull rejects is stored as null, mirroring how Salvar and
            // AlterarObservacao write NULL for it.
            return devolucao;
        }
    }
}
