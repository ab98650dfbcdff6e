/*
 * Reads and writes stock movement rows in PostgreSQL through the connection held in _Conexao.
 * Salvar inserts a movement by calling the sp_estoque_movimentacao stored procedure and copies
 * back the generated id, and Processar marks one row as processed. EstoqueAtual, Saldo and
 * SaldoConsignado return a single summed quantity, while GetSaldos and ListarSaldoEstoque return
 * sums grouped per deposit, product and lot. Listar returns raw rows mapped by DataReaderToClass.
 * Each query method appends a SQL filter and adds its parameter under the same condition, so a
 * filter changed in one place must be changed in the other.
 */
using Npgsql;
using NpgsqlTypes;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Text;

namespace Lorlaren.Core.Dal.Ado.Postgresql
{
    /// <summary>
    /// PostgreSQL implementation of IEstoqueMovimentacaoAdo, with commands and readers obtained
    /// from the inherited _Conexao.
    /// </summary>
    internal sealed class EstoqueMovimentacaoAdoPg : ClasseAdoPg, IEstoqueMovimentacaoAdo
    {
        public EstoqueMovimentacaoAdoPg(Conexao conexao) : base(conexao)
        {
        }

        #region Public Methods

        /// <summary>
        /// Sends every field of the movement as a named procedure argument and writes the
        /// procedure's _id output back into movimentacao.Id. Usuario, Deposito and Produto are
        /// dereferenced while the parameters are built, so a null one throws before anything
        /// reaches the database.
        /// </summary>
        public void Salvar(EstoqueMovimentacao movimentacao)
        {
            using (var cmd = _Conexao.GetCommand("sp_estoque_movimentacao"))
            {
                // The command text is a procedure name rather than SQL, so the command type must
                // be StoredProcedure for Npgsql to call it with the named arguments below.
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("_empresa_id", NpgsqlDbType.Integer, movimentacao.IdEmpresa);
                cmd.Parameters.AddWithValue("_usuario_id", NpgsqlDbType.Integer, movimentacao.Usuario.Id);
                cmd.Parameters.AddWithValue("_deposito_id", NpgsqlDbType.Integer, movimentacao.Deposito.Id);
                cmd.Parameters.AddWithValue("_produto_id", NpgsqlDbType.Bigint, movimentacao.Produto.Id);
                // When Funcoes.IsNull reports the lot as null, DBNull is sent so the column
                // receives SQL NULL instead of the string value.
                cmd.Parameters.AddWithValue("_estoquemov_lote", NpgsqlDbType.Varchar, Funcoes.IsNull(movimentacao.Lote) ? DBNull.Value : (object)movimentacao.Lote);
                cmd.Parameters.AddWithValue("_estoquemov_origem", NpgsqlDbType.Varchar, movimentacao.Origem);
                cmd.Parameters.AddWithValue("_estoquemov_operacao", NpgsqlDbType.Varchar, movimentacao.Operacao);
                cmd.Parameters.AddWithValue("_estoquemov_idorigem1", NpgsqlDbType.Bigint, movimentacao.Id1);
                // The second origin id is optional, and an absent value goes to the procedure as
                // SQL NULL.
                cmd.Parameters.AddWithValue("_estoquemov_idorigem2", NpgsqlDbType.Bigint, movimentacao.Id2.HasValue ? (object)movimentacao.Id2.Value : DBNull.Value);
                cmd.Parameters.AddWithValue("_estoquemov_estoque", NpgsqlDbType.Numeric, movimentacao.Estoque);
                cmd.Parameters.AddWithValue("_estoquemov_reservado", NpgsqlDbType.Numeric, movimentacao.Reservado);
                cmd.Parameters.AddWithValue("_estoquemov_descricao", NpgsqlDbType.Varchar, movimentacao.Descricao);
                // The output parameter is added without a value so that the procedure can fill it
                // with the new row id after Execute.
                cmd.Parameters.Add("_id", NpgsqlDbType.Bigint);
                cmd.Parameters["_id"].Direction = ParameterDirection.Output;
                _Conexao.Execute(cmd);
                // The current Id is passed to StrToLongDef as the fallback, so the returned text
                // only replaces the id when it converts to a long.
                movimentacao.Id = Funcoes.StrToLongDef(cmd.Parameters["_id"].Value.ToString(), movimentacao.Id);
            }
        }

        /// <summary>
        /// Flags a movement as processed by setting estoquemov_processado to 1 and stamping the
        /// server's current_timestamp. An id with no matching row simply updates nothing in this
        /// SQL.
        /// </summary>
        public void Processar(long id)
        {
            using (var cmd = _Conexao.GetCommand("update estoque_movimentacao set estoquemov_processado = 1, estoquemov_dhprocessado = current_timestamp where estoquemov_id = @estoquemov_id;"))
            {
                // The parameter name has no @ prefix but binds to @estoquemov_id in the text.
                cmd.Parameters.AddWithValue("estoquemov_id", NpgsqlDbType.Bigint, id);
                _Conexao.Execute(cmd);
            }
        }

        /// <summary>
        /// Returns the stock of one product as the sum of estoquemov_estoque over its movements,
        /// optionally narrowed to one deposit and one lot. For example, movements of +10 and -3 for
        /// the product in deposit 2 give 7. A null deposit or one with Id 0 sums across all
        /// deposits.
        /// </summary>
        public decimal EstoqueAtual(Produto produto, Deposito deposito = null, string lote = null)
        {
            var query = new StringBuilder();
            query.AppendLine("select coalesce(sum(estoquemov_estoque), 0) from estoque_movimentacao");
            query.AppendLine("where produto_id = @produto_id");
            // With a null deposit, the lifted comparison null > 0 is false, so no deposit filter
            // is added.
            if (deposito?.Id > 0)
                query.AppendLine("and deposito_id = @deposito_id");
            if (Funcoes.IsNotNull(lote))
                query.AppendLine("and estoquemov_lote = @estoquemov_lote");
            using (var cmd = _Conexao.GetCommand(query.ToString()))
            {
                cmd.Parameters.AddWithValue("produto_id", NpgsqlDbType.Bigint, produto.Id);
                if (deposito?.Id > 0)
                    cmd.Parameters.AddWithValue("deposito_id", NpgsqlDbType.Integer, deposito.Id);
                if (Funcoes.IsNotNull(lote))
                    cmd.Parameters.AddWithValue("estoquemov_lote", NpgsqlDbType.Varchar, lote);
                using (var reader = _Conexao.ExecuteReader(cmd))
                    if (reader.Read())
                        return decimal.Parse(reader[0].ToString());
            }
            // An aggregate without GROUP BY yields one row even when nothing matches, and coalesce
            // turns that row's NULL into 0, so this line is only a fallback.
            return 0;
        }

        /// <summary>
        /// Sums estoquemov_estoque for the movements generated by one origin record, identified by
        /// origem and id1. When id2 is null, every row of that id1 is summed whatever its second
        /// id. When id2 is given, only rows with that exact second id count.
        /// </summary>
        public decimal Saldo(string origem, long id1, long? id2)
        {
            var query = new StringBuilder();
            query.AppendLine("select coalesce(sum(estoquemov_estoque), 0) from estoque_movimentacao");
            query.AppendLine("where estoquemov_origem = @estoquemov_origem and estoquemov_idorigem1 = @estoquemov_idorigem1");
            if (id2.HasValue)
                query.AppendLine("and estoquemov_idorigem2 = @estoquemov_idorigem2");
            using (var cmd = _Conexao.GetCommand(query.ToString()))
            {
                cmd.Parameters.AddWithValue("estoquemov_origem", NpgsqlDbType.Varchar, origem);
                cmd.Parameters.AddWithValue("estoquemov_idorigem1", NpgsqlDbType.Bigint, id1);
                if (id2.HasValue)
                    cmd.Parameters.AddWithValue("estoquemov_idorigem2", NpgsqlDbType.Bigint, id2.Value);
                using (var reader = _Conexao.ExecuteReader(cmd))
                    if (reader.Read())
                        return decimal.Parse(reader[0].ToString());
            }
            return 0;
        }

        /// <summary>
        /// Same filters as Saldo, but sums the estoquemov_reservado column instead of the stock
        /// quantity.
        /// </summary>
        public decimal SaldoConsignado(string origem, long id1, long? id2)
        {
            var query = new StringBuilder();
            query.AppendLine("select coalesce(sum(estoquemov_reservado), 0) from estoque_movimentacao");
            query.AppendLine("where estoquemov_origem = @estoquemov_origem and estoquemov_idorigem1 = @estoquemov_idorigem1");
            if (id2.HasValue)
                query.AppendLine("and estoquemov_idorigem2 = @estoquemov_idorigem2");
            using (var cmd = _Conexao.GetCommand(query.ToString()))
            {
                cmd.Parameters.AddWithValue("estoquemov_origem", NpgsqlDbType.Varchar, origem);
                cmd.Parameters.AddWithValue("estoquemov_idorigem1", NpgsqlDbType.Bigint, id1);
                if (id2.HasValue)
                    cmd.Parameters.AddWithValue("estoquemov_idorigem2", NpgsqlDbType.Bigint, id2.Value);
                using (var reader = _Conexao.ExecuteReader(cmd))
                    if (reader.Read())
                        return decimal.Parse(reader[0].ToString());
            }
            return 0;
        }

        /// <summary>
        /// Groups the movements of one origin record by deposit, product and lot, and returns one
        /// EstoqueMovimentacao per group to carry the summed stock and reserved amounts. These
        /// objects are totals rather than stored rows. Id, Usuario and the balance fields are left
        /// unset, and IdEmpresa is 0.
        /// </summary>
        public List<EstoqueMovimentacao> GetSaldos(string origem, long id1, long? id2)
        {
            var query = new StringBuilder();
            query.AppendLine("select deposito_id, produto_id, estoquemov_lote,");
            query.AppendLine("sum(estoquemov_estoque) as saldoestoque, sum(estoquemov_reservado) as saldoreservado from estoque_movimentacao");
            query.AppendLine("where estoquemov_origem = @estoquemov_origem and estoquemov_idorigem1 = @estoquemov_idorigem1");
            if (id2.HasValue)
                query.AppendLine("and estoquemov_idorigem2 = @estoquemov_idorigem2");
            // SQL GROUP BY puts all NULL lots of a deposit and product together, so they come back
            // as a single group.
            query.AppendLine("group by deposito_id, produto_id, estoquemov_lote");
            var retorno = new List<EstoqueMovimentacao>();
            using (var cmd = _Conexao.GetCommand(query.ToString()))
            {
                cmd.Parameters.AddWithValue("estoquemov_origem", NpgsqlDbType.Varchar, origem);
                cmd.Parameters.AddWithValue("estoquemov_idorigem1", NpgsqlDbType.Bigint, id1);
                if (id2.HasValue)
                    cmd.Parameters.AddWithValue("estoquemov_idorigem2", NpgsqlDbType.Bigint, id2.Value);
                using (var reader = _Conexao.ExecuteReader(cmd))
                    while (reader.Read())
                    {
                        // A NULL lot reads as DBNull, whose ToString is an empty string, so such
                        // groups get Lote as "".
                        var _movimentacao = new EstoqueMovimentacao
                        {
                            IdEmpresa = 0,
                            Origem = origem,
                            Id1 = id1,
                            Id2 = id2,
                            Deposito = new Deposito { Id = int.Parse(reader["deposito_id"].ToString()) },
                            Produto = new Produto { Id = long.Parse(reader["produto_id"].ToString()) },
                            Lote = reader["estoquemov_lote"].ToString(),
                            Estoque = decimal.Parse(reader["saldoestoque"].ToString()),
                            Reservado = decimal.Parse(reader["saldoreservado"].ToString())
                        };
                        // Adicionar
                        retorno.Add(_movimentacao);
                    }
            }
            return retorno;
        }

        /// <summary>
        /// Lists movement rows whose inclusion time falls within datai and dataf, with each other
        /// argument adding a filter only when it is set. Entity ids must be greater than 0 to
        /// filter. In Grade mode the query also joins user, deposit and product to fill their
        /// names. The inner joins drop any movement whose user, deposit or product row is missing.
        /// </summary>
        public List<EstoqueMovimentacao> Listar(DateTimeOffset datai, DateTimeOffset dataf, Empresa empresa, Usuario usuario, Deposito deposito, Produto produto, string lote, string origem, long? id1, long? id2, bool? processado, CargaBusca carga)
        {
            var query = new StringBuilder();
            query.AppendLine("select e.* from estoque_movimentacao e");
            if (carga == CargaBusca.Grade)
            {
                // Grade mode discards the plain select and replaces it with the joined one, and
                // the WHERE clause below is appended to either form.
                query.Clear();
                query.AppendLine("select e.*, u.usuario_nome, d.deposito_nome, p.produto_nome from estoque_movimentacao e");
                query.AppendLine("inner join usuario u on u.usuario_id = e.usuario_id");
                query.AppendLine("inner join deposito d on d.deposito_id = e.deposito_id");
                query.AppendLine("inner join produto p on p.produto_id = e.produto_id");
            }
            // BETWEEN is inclusive, so rows stamped exactly at datai or dataf are returned.
            query.AppendLine("where e.estoquemov_inclusao between @datai and @dataf");
            if (empresa?.Id > 0)
                query.AppendLine("and e.empresa_id = @empresa_id");
            if (usuario?.Id > 0)
                query.AppendLine("and e.usuario_id = @usuario_id");
            if (deposito?.Id > 0)
                query.AppendLine("and e.deposito_id = @deposito_id");
            if (produto?.Id > 0)
                query.AppendLine("and e.produto_id = @produto_id");
            if (!Funcoes.IsNull(lote))
                query.AppendLine("and e.estoquemov_lote = @estoquemov_lote");
            if (!Funcoes.IsNull(origem))
                query.AppendLine("and e.estoquemov_origem = @estoquemov_origem");
            if (id1.HasValue)
                query.AppendLine("and e.estoquemov_idorigem1 = @estoquemov_idorigem1");
            if (id2.HasValue)
                query.AppendLine("and e.estoquemov_idorigem2 = @estoquemov_idorigem2");
            if (processado.HasValue)
                query.AppendLine("and e.estoquemov_processado = @estoquemov_processado");
            var retorno = new List<EstoqueMovimentacao>();
            using (var cmd = _Conexao.GetCommand(query.ToString()))
            {
                // Both bounds are converted to UTC before being sent as timestamptz values.
                cmd.Parameters.AddWithValue("datai", NpgsqlDbType.TimestampTz, datai.UtcDateTime);
                cmd.Parameters.AddWithValue("dataf", NpgsqlDbType.TimestampTz, dataf.UtcDateTime);
                if (empresa?.Id > 0)
                    cmd.Parameters.AddWithValue("empresa_id", NpgsqlDbType.Integer, empresa.Id);
                if (usuario?.Id > 0)
                    cmd.Parameters.AddWithValue("usuario_id", NpgsqlDbType.Integer, usuario.Id);
                if (deposito?.Id > 0)
                    cmd.Parameters.AddWithValue("deposito_id", NpgsqlDbType.Integer, deposito.Id);
                if (produto?.Id > 0)
                    cmd.Parameters.AddWithValue("produto_id", NpgsqlDbType.Bigint, produto.Id);
                if (!Funcoes.IsNull(lote))
                    cmd.Parameters.AddWithValue("estoquemov_lote", NpgsqlDbType.Varchar, lote);
                if (!Funcoes.IsNull(origem))
                    cmd.Parameters.AddWithValue("estoquemov_origem", NpgsqlDbType.Varchar, origem);
                if (id1.HasValue)
                    cmd.Parameters.AddWithValue("estoquemov_idorigem1", NpgsqlDbType.Bigint, id1.Value);
                if (id2.HasValue)
                    cmd.Parameters.AddWithValue("estoquemov_idorigem2", NpgsqlDbType.Bigint, id2.Value);
                // The boolean maps to the smallint flag that Processar sets to 1: true matches 1
                // and false matches 0.
                if (processado.HasValue)
                    cmd.Parameters.AddWithValue("estoquemov_processado", NpgsqlDbType.Smallint, processado.Value ? 1 : 0);
                using (var reader = _Conexao.ExecuteReader(cmd))
                    while (reader.Read())
                    {
                        // DataReaderToClass reads the e.* columns, so the extra joined name
                        // columns do not interfere with it.
                        var _movimentacao = DataReaderToClass(reader);
                        if (carga == CargaBusca.Grade)
                        {
                            // These assignments rely on DataReaderToClass having already created
                            // the Usuario, Deposito and Produto objects.
                            _movimentacao.Usuario.Nome = reader["usuario_nome"].ToString();
                            _movimentacao.Deposito.Nome = reader["deposito_nome"].ToString();
                            _movimentacao.Produto.Nome = reader["produto_nome"].ToString();
                        }
                        // Adicionar
                        retorno.Add(_movimentacao);
                    }
            }
            return retorno;
        }

        /// <summary>
        /// Returns the stock position at a point in time by summing every movement included up to
        /// data, grouped per deposit, product and lot. A deposit filter takes precedence over the
        /// company filter, which works through the deposit's empresa_id. In Grade mode the deposit
        /// and product names are joined in and added to the grouping.
        /// </summary>
        public List<Estoque> ListarSaldoEstoque(DateTime data, Empresa empresa, Deposito deposito, Produto produto, CargaBusca carga)
        {
            var query = new StringBuilder();
            query.AppendLine("select mov.deposito_id, mov.produto_id, mov.estoquemov_lote,");
            query.AppendLine("sum(mov.estoquemov_estoque) as estoque, sum(mov.estoquemov_reservado) as reservado from estoque_movimentacao mov");
            if (carga == CargaBusca.Grade)
            {
                query.Clear();
                query.AppendLine("select mov.deposito_id, mov.produto_id, mov.estoquemov_lote, deposito.deposito_nome, produto.produto_nome,");
                query.AppendLine("sum(mov.estoquemov_estoque) as estoque, sum(mov.estoquemov_reservado) as reservado from estoque_movimentacao mov");
                // The Grade joins also supply the deposito alias that the company filter below
                // needs.
                query.AppendLine("inner join deposito           on deposito.deposito_id = mov.deposito_id");
                query.AppendLine("inner join produto            on produto.produto_id = mov.produto_id");
            }
            else if (empresa?.Id > 0)
                query.AppendLine("inner join deposito on deposito.deposito_id = mov.deposito_id");
            // The upper bound is inclusive, and no lower bound exists, so the sums cover all
            // history up to data.
            query.AppendLine("where mov.estoquemov_inclusao <= @dataf");
            if (produto?.Id > 0)
                query.AppendLine("and mov.produto_id = @produto_id");
            // When a deposit is given, the company argument is ignored, since the deposit already
            // pins the rows down.
            if (deposito?.Id > 0)
                query.AppendLine("and mov.deposito_id = @deposito_id");
            else if (empresa?.Id > 0)
                query.AppendLine("and deposito.empresa_id = @empresa_id");
            if (carga == CargaBusca.Grade)
                query.AppendLine("group by mov.deposito_id, mov.produto_id, mov.estoquemov_lote, deposito.deposito_nome, produto.produto_nome");
            else
                query.AppendLine("group by mov.deposito_id, mov.produto_id, mov.estoquemov_lote");
            var retorno = new List<Estoque>();
            using (var cmd = _Conexao.GetCommand(query.ToString()))
            {
                // The date is sent as a timestamp without time zone, as given, with no UTC
                // conversion.
                cmd.Parameters.AddWithValue("dataf", NpgsqlDbType.Timestamp, data);
                if (produto?.Id > 0)
                    cmd.Parameters.AddWithValue("produto_id", NpgsqlDbType.Integer, produto.Id);
                if (deposito?.Id > 0)
                    cmd.Parameters.AddWithValue("deposito_id", NpgsqlDbType.Integer, deposito.Id);
                else if (empresa?.Id > 0)
                    cmd.Parameters.AddWithValue("empresa_id", NpgsqlDbType.Integer, empresa.Id);
                using (var reader = _Conexao.ExecuteReader(cmd))
                    while (reader.Read())
                    {
                        var _estoque = new Estoque
                        {
                            Deposito = new Deposito { Id = int.Parse(reader["deposito_id"].ToString()) },
                            Produto = new Produto { Id = long.Parse(reader["produto_id"].ToString()) },
                            Lote = reader["estoquemov_lote"].ToString(),
                            Quantidade = decimal.Parse(reader["estoque"].ToString()),
                            Reservado = decimal.Parse(reader["reservado"].ToString())
                        };
                        // Names are read only in Grade mode because only that query selects those
                        // columns.
                        if (carga == CargaBusca.Grade)
                        {
                            _estoque.Deposito.Nome = reader["deposito_nome"].ToString();
                            _estoque.Produto.Nome = reader["produto_nome"].ToString();
                        }
                        // Adicionar
                        retorno.Add(_estoque);
                    }
            }
            return retorno;
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// Maps one full estoque_movimentacao row to an object. Every column named here must be
        /// present in the reader, and the numeric columns must be non-NULL, because decimal.Parse
        /// and long.Parse of the empty string that DBNull.ToString gives would throw. The related
        /// Usuario, Deposito and Produto objects receive only their ids.
        /// </summary>
        internal EstoqueMovimentacao DataReaderToClass(DbDataReader reader)
        {
            // Timestamps are converted to local time. Id2 and DataHoraProcessamento become null
            // when their column reads as DBNull. Processado is true only when the stored flag
            // equals 1.
            return new EstoqueMovimentacao
            {
                Id = long.Parse(reader["estoquemov_id"].ToString()),
                IdEmpresa = int.Parse(reader["empresa_id"].ToString()),
                Inclusao = Convert.ToDateTime(reader["estoquemov_inclusao"]).ToLocalTime(),
                Usuario = new Usuario { Id = int.Parse(reader["usuario_id"].ToString()) },
                Deposito = new Deposito { Id = int.Parse(reader["deposito_id"].ToString()) },
                Produto = new Produto { Id = long.Parse(reader["produto_id"].ToString()) },
                Lote = reader["estoquemov_lote"].ToString(),
                Origem = reader["estoquemov_origem"].ToString(),
                Operacao = reader["estoquemov_operacao"].ToString(),
                Id1 = long.Parse(reader["estoquemov_idorigem1"].ToString()),
                Id2 = !Funcoes.IsNull(reader["estoquemov_idorigem2"].ToString()) ? long.Parse(reader["estoquemov_idorigem2"].ToString()) : new long?(),
                Estoque = decimal.Parse(reader["estoquemov_estoque"].ToString()),
                Reservado = decimal.Parse(reader["estoquemov_reservado"].ToString()),
                Processado = short.Parse(reader["estoquemov_processado"].ToString()) == 1,
                DataHoraProcessamento = !Funcoes.IsNull(reader["estoquemov_dhprocessado"].ToString()) ? Convert.ToDateTime(reader["estoquemov_dhprocessado"]).ToLocalTime() : new DateTimeOffset?(),
                EstoqueSaldo = decimal.Parse(reader["estoquemov_saldo_estoque"].ToString()),
                ReservadoSaldo = decimal.Parse(reader["estoquemov_saldo_reservado"].ToString()),
                EstoqueDepositoSaldo = decimal.Parse(reader["estoquemov_saldo_estoquedeposito"].ToString()),
                ReservadoDepositoSaldo = decimal.Parse(reader["estoquemov_saldo_reservadodeposito"].ToString()),
                EstoqueLoteSaldo = decimal.Parse(reader["estoquemov_saldo_estoquelote"].ToString()),
                ReservadoLoteSaldo = decimal.Parse(reader["estoquemov_saldo_reservadolote"].ToString()),
                Descricao = reader["estoquemov_descricao"].ToString()
            };
        }

        #endregion
    }
}
