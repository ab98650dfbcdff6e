/*
 * Reads and writes stock count records in PostgreSQL through the shared connection supplied by the
 * base class. Salvar sends a count to a stored procedure and copies the id it returns back onto
 * the object. Excluir, AlterarStatus and LinkarMovimentacao change one row by id. Carregar and
 * Listar read rows and turn each into an EstoqueContagem through DataReaderToClass. Listar can
 * also join product and depot data to fill their names for grid display.
 */
using Npgsql;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;
using Lorlaren.Core.Model;
using Lorlaren.Tools;

namespace Lorlaren.Core.Dal.Ado.Postgresql
{
    /// <summary>
    /// Every method builds its command through this._Conexao and runs it with the same object's
    /// Execute or ExecuteReader, so all of them share the base class's connection.
    /// </summary>
    internal sealed class EstoqueContagemAdoPg : ClasseAdoPg, IEstoqueContagemAdo
    {
        /// <summary>
        /// Construtor.
        /// </summary>
        /// <param name="conexao">Classe de Conexão.</param>
        public EstoqueContagemAdoPg(Conexao conexao) : base(conexao) { }

        /// <summary>
        /// Salvar os dados.
        /// </summary>
        /// <param name="contagem">Contagem a ser salva.</param>
        public void Salvar(EstoqueContagem contagem)
        {
            // The name passed here is a stored procedure rather than SQL text, so the CommandType
            // set below must stay StoredProcedure.
            using (var command = this._Conexao.GetCommand("sp_estoque_contagem"))
            {
                command.CommandType = CommandType.StoredProcedure;
                command.Parameters.AddWithValue("_contagem_id", NpgsqlTypes.NpgsqlDbType.Bigint, contagem.Id);
                // The time is sent as its UTC instant for a timestamptz column, and
                // DataReaderToClass turns it back into local time when reading.
                command.Parameters.AddWithValue("_contagem_datahora", NpgsqlTypes.NpgsqlDbType.TimestampTz, contagem.DataHora.UtcDateTime);
                command.Parameters.AddWithValue("_deposito_id", NpgsqlTypes.NpgsqlDbType.Integer, contagem.Deposito.Id);
                command.Parameters.AddWithValue("_produto_id", NpgsqlTypes.NpgsqlDbType.Bigint, contagem.Produto.Id);
                // A null Lote is sent as DBNull, because a plain null value is not accepted as a
                // parameter value.
                command.Parameters.AddWithValue("_contagem_lote", NpgsqlTypes.NpgsqlDbType.Varchar, contagem.Lote.IsNotNull() ? (object)contagem.Lote : DBNull.Value);
                command.Parameters.AddWithValue("_contagem_quantidade", NpgsqlTypes.NpgsqlDbType.Numeric, contagem.Quantidade);
                // Status is not among the inputs here; it is changed only through AlterarStatus.
                command.Parameters.Add("_id", NpgsqlTypes.NpgsqlDbType.Bigint);
                command.Parameters["_id"].Direction = ParameterDirection.Output;

                this._Conexao.Execute(command);
                // The procedure's output _id is converted from text with StrToLongDef, and the
                // current Id is given as the default argument.
                contagem.Id = command.Parameters["_id"].Value.ToString().StrToLongDef(contagem.Id);
            }
        }

        /// <summary>
        /// Excluir os dados.
        /// </summary>
        /// <param name="id">Código do banco de dados.</param>
        public void Excluir(long id)
        {
            var sql = @"delete from estoque_contagem where contagem_id = @contagem_id";

            using (var command = this._Conexao.GetCommand(sql))
            {
                command.Parameters.AddWithValue("contagem_id", NpgsqlTypes.NpgsqlDbType.Bigint, id);
                this._Conexao.Execute(command);
            }
        }

        /// <summary>
        /// Alterar o status da contagem
        /// </summary>
        /// <param name="id">Código do banco de dados.</param>
        /// <param name="status">Novo status</param>
        public void AlterarStatus(long id, StatusContagem status)
        {
            var sql = @"update estoque_contagem set contagem_status = @contagem_status where contagem_id = @contagem_id";

            using (var command = this._Conexao.GetCommand(sql))
            {
                // The enum goes through its integer value into a smallint column, so stored status
                // codes follow the enum's numeric values.
                command.Parameters.AddWithValue("contagem_status", NpgsqlTypes.NpgsqlDbType.Smallint, Convert.ToInt32(status));
                command.Parameters.AddWithValue("contagem_id", NpgsqlTypes.NpgsqlDbType.Bigint, id);
                this._Conexao.Execute(command);
            }
        }

        /// <summary>
        /// Linkar a contagem a uma nova movimentação.
        /// </summary>
        /// <param name="id">Código do banco de dados.</param>
        /// <param name="movimentacao">Nova movimentação</param>
        public void LinkarMovimentacao(long id, EstoqueMovimentacao movimentacao)
        {
            var sql = @"update estoque_contagem set estoquemov_id = @estoquemov_id where contagem_id = @contagem_id";

            using (var command = this._Conexao.GetCommand(sql))
            {
                // A null movimentacao makes movimentacao?.Id null, and null > 0 is false, so both
                // null and a non-positive Id store NULL and unlink the count.
                command.Parameters.AddWithValue("estoquemov_id", NpgsqlTypes.NpgsqlDbType.Bigint, movimentacao?.Id > 0 ? (object)movimentacao.Id : DBNull.Value);
                command.Parameters.AddWithValue("contagem_id", NpgsqlTypes.NpgsqlDbType.Bigint, id);
                this._Conexao.Execute(command);
            }
        }

        /// <summary>
        /// Carregar as informações do banco de dados.
        /// </summary>
        /// <param name="id">Código do banco de dados.</param>
        /// <returns>Retorna a classe preenchida.</returns>
        public EstoqueContagem Carregar(long id)
        {
            var sql = "select * from estoque_contagem where contagem_id = @contagem_id";

            using (var command = this._Conexao.GetCommand(sql))
            {
                command.Parameters.AddWithValue("contagem_id", NpgsqlTypes.NpgsqlDbType.Bigint, id);

                using (var reader = this._Conexao.ExecuteReader(command))
                {
                    // Only the first row is mapped; with no row the method falls through to the
                    // null return.
                    if (reader.Read()) return this.DataReaderToClass(reader);
                }
            }

            // Callers get null, not an exception, when no count has this id.
            return null;
        }

        /// <summary>
        /// Listar as contagens de acordo com o filtro e carga brigatória.
        /// </summary>
        /// <param name="datai">Data de inicio.</param>
        /// <param name="dataf">Data de fim.</param>
        /// <param name="status">Status da contagem.</param>
        /// <param name="movimentacao">Classe contendo o código da movimentação.</param>
        /// <param name="produto">Classe contendo o código do produto.</param>
        /// <param name="deposito">Classe contendo o código do deposito.</param>
        /// <param name="lote">Lote do produto.</param>
        /// <param name="carga">Forma como os dados devem ser carregados.</param>
        /// <returns>Retorna uma lista com as contagens encontradas.</returns>
        public List<EstoqueContagem> Listar(DateTimeOffset? datai, DateTimeOffset? dataf, StatusContagem[] status, EstoqueMovimentacao movimentacao, Produto produto, Deposito deposito, string lote, CargaBusca carga)
        {
            var sql = new StringBuilder();
            sql.AppendLine("select * from estoque_contagem");

            // Grade mode replaces the plain select with one that joins produto and deposito for
            // their names and prices. Being inner joins, they leave out counts whose product or
            // depot row is missing.
            if (carga == CargaBusca.Grade)
            {
                sql.Clear();
                sql.AppendLine("select estoque_contagem.*, produto.produto_nome, produto.produto_multiplovenda, produto.produto_custo_precocompra, deposito.deposito_nome from estoque_contagem");
                sql.AppendLine("inner join produto on produto.produto_id = estoque_contagem.produto_id");
                sql.AppendLine("inner join deposito on deposito.deposito_id = estoque_contagem.deposito_id");
            }

            // The always-true condition lets every optional filter below begin with "and",
            // whichever ones are present.
            sql.AppendLine("where 1 = 1");

            // With both dates the range is inclusive at both ends. With only one, it becomes an
            // open-ended lower or upper bound.
            if (datai.HasValue && dataf.HasValue) sql.AppendLine("and estoque_contagem.contagem_datahora between @datai and @dataf");
            else if (datai.HasValue) sql.AppendLine("and estoque_contagem.contagem_datahora >= @datai");
            else if (dataf.HasValue) sql.AppendLine("and estoque_contagem.contagem_datahora <= @dataf");

            // Statuses are written into the SQL as integers, not parameters. For example, two
            // values whose numbers are 1 and 3 produce "in (1, 3)". A null or empty array adds no
            // status filter.
            if (status != null && status.Any()) sql.AppendLine($"and estoque_contagem.contagem_status in ({string.Join<int>(", ", status.Cast<int>().ToArray())})");

            // A filter object that is null or has an Id of zero or less adds no condition, which
            // is the same rule the parameter block uses.
            if (movimentacao?.Id > 0) sql.AppendLine("and estoque_contagem.estoquemov_id = @estoquemov_id");
            if (produto?.Id > 0) sql.AppendLine("and estoque_contagem.produto_id = @produto_id");
            if (deposito?.Id > 0) sql.AppendLine("and estoque_contagem.deposito_id = @deposito_id");
            if (lote.IsNotNull()) sql.AppendLine("and estoque_contagem.contagem_lote = @contagem_lote");

            var result = new List<EstoqueContagem>();

            using (var command = this._Conexao.GetCommand(sql.ToString()))
            {
                // Each parameter is added under the same condition as its SQL clause above. If the
                // two sets of checks stop matching, the query can name a parameter that was never
                // added, or carry one that is never used.
                if (datai.HasValue) command.Parameters.AddWithValue("datai", NpgsqlTypes.NpgsqlDbType.TimestampTz, datai.Value.UtcDateTime);
                if (dataf.HasValue) command.Parameters.AddWithValue("dataf", NpgsqlTypes.NpgsqlDbType.TimestampTz, dataf.Value.UtcDateTime);
                if (movimentacao?.Id > 0) command.Parameters.AddWithValue("estoquemov_id", NpgsqlTypes.NpgsqlDbType.Bigint, movimentacao.Id);
                if (produto?.Id > 0) command.Parameters.AddWithValue("produto_id", NpgsqlTypes.NpgsqlDbType.Bigint, produto.Id);
                if (deposito?.Id > 0) command.Parameters.AddWithValue("deposito_id", NpgsqlTypes.NpgsqlDbType.Integer, deposito.Id);
                if (lote.IsNotNull()) command.Parameters.AddWithValue("contagem_lote", NpgsqlTypes.NpgsqlDbType.Varchar, lote);

                using (var reader = this._Conexao.ExecuteReader(command))
                {
                    while (reader.Read())
                    {
                        // DataReaderToClass creates Produto and Deposito holding only their ids,
                        // and the Grade branch then adds the joined columns to those same objects.
                        var item = this.DataReaderToClass(reader);

                        // The joined columns exist only in the Grade query, so they can be read
                        // only inside this check.
                        if (carga == CargaBusca.Grade)
                        {
                            item.Produto.Nome = reader["produto_nome"].ToString();
                            item.Produto.MultiploVenda = decimal.Parse(reader["produto_multiplovenda"].ToString());
                            item.Produto.CustoPrecoCompra = decimal.Parse(reader["produto_custo_precocompra"].ToString());
                            item.Deposito.Nome = reader["deposito_nome"].ToString();
                        }

                        result.Add(item);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Converte os dados do DataReader para a Classe.
        /// </summary>
        /// <param name="reader">DataReader contendo os dados do banco de dados.</param>
        /// <returns>Retorna uma classe preenchida.</returns>
        private EstoqueContagem DataReaderToClass(DbDataReader reader)
        {
            // Each column is read as text and parsed, so every column named here must be in the
            // row, and all of them except estoquemov_id and contagem_lote must be non-null. Those
            // two are checked on their text with IsNull, which gives a null EstoqueMovId or Lote.
            // DataHora is converted to local time, matching the UTC conversion used when saving.
            // Deposito and Produto come back holding only their ids. EstoqueAnterior comes from
            // contagem_saldoanterior, a column Salvar does not send.
            return new EstoqueContagem()
            {
                Id = long.Parse(reader["contagem_id"].ToString()),
                DataHora = Convert.ToDateTime(reader["contagem_datahora"]).ToLocalTime(),
                Status = (StatusContagem)short.Parse(reader["contagem_status"].ToString()),
                EstoqueMovId = reader["estoquemov_id"].ToString().IsNull() ? default(long?) : long.Parse(reader["estoquemov_id"].ToString()),
                Deposito = new Deposito() { Id = int.Parse(reader["deposito_id"].ToString()) },
                Produto = new Produto() { Id = long.Parse(reader["produto_id"].ToString()) },
                Lote = reader["contagem_lote"].ToString().IsNull() ? null : reader["contagem_lote"].ToString(),
                Quantidade = decimal.Parse(reader["contagem_quantidade"].ToString()),
                EstoqueAnterior = decimal.Parse(reader["contagem_saldoanterior"].ToString())
            };
        }
    }
}
