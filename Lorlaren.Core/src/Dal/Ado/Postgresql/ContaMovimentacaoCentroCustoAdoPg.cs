/*
 * Keeps the split of a bank movement across cost centres in conta_movimentacao_centrocusto, where
 * each row is identified by the pair of movement id and cost centre id and holds a percentage.
 * Salvar writes through the sp_conta_movimentacao_centrocusto procedure, Excluir and Carregar
 * address one pair, and Listar returns every pair of one movement. All reads are mapped by
 * DataReaderToClass.
 */
using Npgsql;
using Lorlaren.Core.Model;
using System.Collections.Generic;
using System.Data;
using System.Text;

namespace Lorlaren.Core.Dal.Ado.Postgresql
{
    internal sealed class ContaMovimentacaoCentroCustoAdoPg : ClasseAdoPg, IContaMovimentacaoCentroCustoAdo
    {
        #region Constructors

        public ContaMovimentacaoCentroCustoAdoPg(Conexao conexao)
            : base(conexao)
        {                      
        }

        #endregion Constructors

        #region Metodos Publicos

        /// <summary>
        /// Sends the pair and its percentage to the procedure. Unlike the movement Salvar, there is
        /// no output parameter, since the caller supplies the whole key. Movimentacao and
        /// CentroCusto must both be set.
        /// </summary>
        public void Salvar(ContaMovimentacaoCentroCusto movimentacaocentro)
        {
            using (NpgsqlCommand _Comando = _Conexao.GetCommand("sp_conta_movimentacao_centrocusto"))
            {
                _Comando.CommandType = CommandType.StoredProcedure;
                _Comando.Parameters.AddWithValue("_contamov_id", NpgsqlTypes.NpgsqlDbType.Bigint, movimentacaocentro.Movimentacao.Id);
                _Comando.Parameters.AddWithValue("_centrocusto_id", NpgsqlTypes.NpgsqlDbType.Integer, movimentacaocentro.CentroCusto.Id);
                _Comando.Parameters.AddWithValue("_contamovcentrocusto_porcentagem", NpgsqlTypes.NpgsqlDbType.Numeric, movimentacaocentro.Porcentagem);
                _Conexao.Execute(_Comando);
            }
        }

        /// <summary>
        /// Deletes the single row of the pair; both Movimentacao and CentroCusto must be non-null,
        /// since their Id is read directly.
        /// </summary>
        public void Excluir(ContaMovimentacaoCentroCusto movimentacaocentro)
        {
            using (NpgsqlCommand cmd = _Conexao.GetCommand("delete from conta_movimentacao_centrocusto where contamov_id = @contamov_id and centrocusto_id = @centrocusto_id"))
            {
                cmd.Parameters.AddWithValue("contamov_id", NpgsqlTypes.NpgsqlDbType.Bigint, movimentacaocentro.Movimentacao.Id);
                cmd.Parameters.AddWithValue("centrocusto_id", NpgsqlTypes.NpgsqlDbType.Integer, movimentacaocentro.CentroCusto.Id);
                _Conexao.Execute(cmd);
            }
        }

        /// <summary>
        /// Uses only the two ids of the given object as the key. Returns a new object built from
        /// the stored row, or null when the pair does not exist.
        /// </summary>
        public ContaMovimentacaoCentroCusto Carregar(ContaMovimentacaoCentroCusto movimentacaocentro)
        {
            using (NpgsqlCommand cmd = _Conexao.GetCommand("select * from conta_movimentacao_centrocusto where contamov_id = @contamov_id and centrocusto_id = @centrocusto_id"))
            {
                cmd.Parameters.AddWithValue("contamov_id", NpgsqlTypes.NpgsqlDbType.Bigint, movimentacaocentro.Movimentacao.Id);
                cmd.Parameters.AddWithValue("centrocusto_id", NpgsqlTypes.NpgsqlDbType.Integer, movimentacaocentro.CentroCusto.Id);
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
        /// Returns all cost centre rows of one movement. There is no order by, so rows come back in
        /// whatever order the database produces. With CargaBusca.Grade the inner join also supplies
        /// centrocusto_nome and leaves out rows whose cost centre has no centrocusto row.
        /// </summary>
        public List<ContaMovimentacaoCentroCusto> Listar(ContaMovimentacao movimentacao, CargaBusca carga)
        {
            StringBuilder _sb = new StringBuilder();
            _sb.AppendLine("select * from conta_movimentacao_centrocusto");
            if (carga == CargaBusca.Grade)
            {
                _sb.Clear();
                _sb.AppendLine("select conta_movimentacao_centrocusto.*, centrocusto.centrocusto_nome from conta_movimentacao_centrocusto");
                _sb.AppendLine("inner join centrocusto on centrocusto.centrocusto_id = conta_movimentacao_centrocusto.centrocusto_id");
            }
            // The column is qualified with the table name so it stays unambiguous once the join is
            // present.
            _sb.AppendLine("where conta_movimentacao_centrocusto.contamov_id = @contamov_id");

            List<ContaMovimentacaoCentroCusto> it = new List<ContaMovimentacaoCentroCusto>();
            using (NpgsqlCommand cmd = _Conexao.GetCommand(_sb.ToString()))
            {
                cmd.Parameters.AddWithValue("contamov_id", NpgsqlTypes.NpgsqlDbType.Bigint, movimentacao.Id);
                using (NpgsqlDataReader reader = _Conexao.ExecuteReader(cmd))
                {
                    while (reader.Read())
                    {
                        ContaMovimentacaoCentroCusto c = DataReaderToClass(reader);
                        if (carga == CargaBusca.Grade)
                        {
                            c.CentroCusto.Nome = reader["centrocusto_nome"].ToString();
                        }
                        it.Add(c);
                    }
                }
            }

            return it;
        }
        #endregion Metodos Publicos

        #region Metodos Privados
        /// <summary>
        /// Builds the object from the row, creating Movimentacao and CentroCusto with only their
        /// ids so Listar can set CentroCusto.Nome afterwards.
        /// </summary>
        private ContaMovimentacaoCentroCusto DataReaderToClass(System.Data.Common.DbDataReader reader)
        {
            return new ContaMovimentacaoCentroCusto()
            {
                Movimentacao = new ContaMovimentacao() { Id = long.Parse(reader["contamov_id"].ToString()) },
                CentroCusto = new CentroCusto() { Id = int.Parse(reader["centrocusto_id"].ToString()) },
                Porcentagem = decimal.Parse(reader["contamovcentrocusto_porcentagem"].ToString())
            };
        }

        #endregion
    }
}
