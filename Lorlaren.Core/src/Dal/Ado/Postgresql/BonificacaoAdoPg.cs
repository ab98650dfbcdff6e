/*
 * Maps bonificacao rows to Bonificacao objects and back, using the connection held by the
 * ClasseAdoPg base. Salvar sends the whole record to the sp_bonificacao procedure and copies the
 * returned key onto the object. Excluir and AlterarStatus run direct statements by id. Carregar
 * and Listar both build objects through DataReaderToClass, so a loaded record carries only the ids
 * of its company and client, and Listar adds the client's razao social only for a complete load.
 * Dates are written as UTC and turned back into local time when read.
 */
using Npgsql;
using NpgsqlTypes;
using Lorlaren.Core.Model;
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using Lorlaren.Tools;

namespace Lorlaren.Core.Dal.Ado.Postgresql
{
    internal sealed class BonificacaoAdoPg : ClasseAdoPg, IBonificacaoAdo
    {
        public BonificacaoAdoPg(Conexao conexao) : base(conexao)
        {
        }
        /// <summary>
        /// Inserts or updates through sp_bonificacao, so Cliente must be set because its Id is
        /// sent. After the call, the output text and the current Id both go to
        /// Funcoes.StrToLongDef, with the current Id passed as the default.
        /// </summary>
        public void Salvar(Bonificacao bonificacao)
        {
            using (NpgsqlCommand _Cmd = _Conexao.GetCommand("sp_bonificacao"))
            {
                _Cmd.CommandType = CommandType.StoredProcedure;
                _Cmd.Parameters.AddWithValue("_bonificacao_id", NpgsqlDbType.Bigint, bonificacao.Id);
                _Cmd.Parameters.AddWithValue("_empresa_id", NpgsqlDbType.Integer, bonificacao.IdEmpresa);
                _Cmd.Parameters.AddWithValue("_pessoa_id", NpgsqlDbType.Bigint, bonificacao.Cliente.Id);
                // The offset is dropped and the UTC wall-clock time is stored; DataReaderToClass
                // converts it back with ToLocalTime, so a round trip yields the same instant in
                // local time.
                _Cmd.Parameters.AddWithValue("_bonificacao_datahora", NpgsqlDbType.Timestamp, bonificacao.DataHora.UtcDateTime);
                _Cmd.Parameters.AddWithValue("_bonificacao_observacao", NpgsqlDbType.Varchar, bonificacao.Observacao);
                // The flag is stored as an integer, 1 for true and 0 otherwise; Listar and
                // DataReaderToClass use the same 1/0 encoding.
                _Cmd.Parameters.AddWithValue("_bonificacao_isemitido", NpgsqlDbType.Integer, bonificacao.IsEmitido == true ? 1 : 0);
                // Status is stored as the enum's integer value, which DataReaderToClass casts back
                // to StatusBonificacao.
                _Cmd.Parameters.AddWithValue("_bonificacao_status", NpgsqlDbType.Integer, Convert.ToInt32(bonificacao.Status));

                // Declared with no value; the procedure fills it, and it is read only after
                // Execute.
                _Cmd.Parameters.Add("_id", NpgsqlDbType.Bigint);
                _Cmd.Parameters["_id"].Direction = ParameterDirection.Output;

                _Conexao.Execute(_Cmd);

                bonificacao.Id = Funcoes.StrToLongDef(_Cmd.Parameters["_id"].Value.ToString(), bonificacao.Id);
            }
        }
        public void Excluir(long id)
        {
            using (NpgsqlCommand _Cmd = _Conexao.GetCommand("delete from bonificacao where bonificacao_id = @bonificacao_id"))
            {
                _Cmd.Parameters.AddWithValue("bonificacao_id", NpgsqlDbType.Bigint, id);
                _Conexao.Execute(_Cmd);
            }
        }
        /// <summary>
        /// Touches only the status column and leaves the rest of the record as it is; an id with no
        /// row updates nothing.
        /// </summary>
        public void AlterarStatus(long id, StatusBonificacao status)
        {
            using (NpgsqlCommand _Cmd = _Conexao.GetCommand("update bonificacao set bonificacao_status = @bonificacao_status where bonificacao_id = @bonificacao_id"))
            {
                _Cmd.Parameters.AddWithValue("bonificacao_status", NpgsqlDbType.Integer, Convert.ToInt32(status));
                _Cmd.Parameters.AddWithValue("bonificacao_id", NpgsqlDbType.Bigint, id);

                _Conexao.Execute(_Cmd);
            }
        }
        /// <summary>
        /// Maps only the first row read, and returns null when no row has the id.
        /// </summary>
        public Bonificacao Carregar(long id)
        {
            using (NpgsqlCommand _Cmd = _Conexao.GetCommand("select * from bonificacao where bonificacao_id = @bonificacao_id"))
            {
                _Cmd.Parameters.AddWithValue("bonificacao_id", NpgsqlDbType.Bigint, id);
                using (NpgsqlDataReader _Reader = _Conexao.ExecuteReader(_Cmd))
                {
                    if (_Reader.Read())
                    {
                        return DataReaderToClass(_Reader);
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Builds the query text and its parameters from the same filters. A null reference or an
        /// Id of zero or less for pessoa, produto, empresa or indicacao leaves that filter out, as
        /// does null for isEmitido or status. The date range always applies.
        /// </summary>
        public List<Bonificacao> Listar(DateTimeOffset datai, DateTimeOffset dataf, Empresa empresa, Pessoa pessoa, Produto produto, bool? isEmitido, StatusBonificacao? status, Indicacao indicacao, CargaBusca carga)
        {
            StringBuilder _Sql           = new StringBuilder();
            List<Bonificacao> _Bonificacoes = new List<Bonificacao>();

            _Sql.AppendLine("select * from bonificacao");

            // The complete load replaces the base select with one that joins pessoa to fetch
            // pessoa_razaosocial; because it is an inner join, only records whose pessoa_id
            // matches a pessoa row come back.
            if (carga == CargaBusca.Completa)
            {
                _Sql.Clear();
                _Sql.AppendLine("select bonificacao.*, pessoa.pessoa_razaosocial from bonificacao");
                _Sql.AppendLine("inner join pessoa on pessoa.pessoa_id = bonificacao.pessoa_id");
            }

            // between includes both ends, so a record stamped exactly at datai or dataf is
            // returned; both bounds are sent as UTC, like the stored value.
            _Sql.AppendLine("where bonificacao_datahora between @datai and @dataf");

            if (pessoa?.Id > 0)
            {
                _Sql.AppendLine("and bonificacao.pessoa_id = @pessoa_id");
            }
            if (produto?.Id > 0)
            {
                // Keeps a record when at least one of its items has the given product, and returns
                // it once even if several items match.
                _Sql.AppendLine("and exists(select p.produto_nome from bonificacao_item i");
                _Sql.AppendLine("           inner join produto p on p.produto_id = i.produto_id");
                _Sql.AppendLine("           where i.bonificacao_id = bonificacao.bonificacao_id");
                _Sql.AppendLine("           and p.produto_id = @produto_id)");
            }
            if (isEmitido != null)
            {
                _Sql.AppendLine("and bonificacao.bonificacao_isemitido = @bonificacao_isemitido");
            }
            if (status != null)
            {
                _Sql.AppendLine("and bonificacao.bonificacao_status = @bonificacao_status");
            }
            if (empresa?.Id > 0)
            {
                _Sql.AppendLine("and bonificacao.empresa_id = @empresa_id");
            }
            if (indicacao?.Id > 0)
            {
                // Considera apenas o indicador informado
                _Sql.AppendLine("and exists(select from pessoa where pessoa.pessoa_id = bonificacao.pessoa_id and pessoa.indicacao_id = @indicacao_id)");
            }

            // Each condition below mirrors one in the text above; change both together so every
            // placeholder in the SQL gets a value.
            using (NpgsqlCommand _Cmd = _Conexao.GetCommand(_Sql.ToString()))
            {
                _Cmd.Parameters.AddWithValue("datai", NpgsqlDbType.Timestamp, datai.UtcDateTime);
                _Cmd.Parameters.AddWithValue("dataf", NpgsqlDbType.Timestamp, dataf.UtcDateTime);

                if (pessoa?.Id > 0)
                {
                    _Cmd.Parameters.AddWithValue("pessoa_id", NpgsqlDbType.Bigint, pessoa.Id);
                }
                if (produto?.Id > 0)
                {
                    _Cmd.Parameters.AddWithValue("produto_id", NpgsqlDbType.Bigint, produto.Id);
                }
                if (isEmitido != null)
                {
                    _Cmd.Parameters.AddWithValue("bonificacao_isemitido", NpgsqlDbType.Integer, isEmitido == true ? 1 : 0);
                }
                if (status != null)
                {
                    _Cmd.Parameters.AddWithValue("bonificacao_status", NpgsqlDbType.Integer, Convert.ToInt32(status));
                }
                if (empresa?.Id > 0)
                {
                    _Cmd.Parameters.AddWithValue("empresa_id", NpgsqlDbType.Integer, empresa.Id);
                }
                if (indicacao?.Id > 0)
                {
                    _Cmd.Parameters.AddWithValue("indicacao_id", NpgsqlDbType.Integer, indicacao.Id);
                }

                using (NpgsqlDataReader _Reader = _Conexao.ExecuteReader(_Cmd))
                {
                    while (_Reader.Read())
                    {
                        Bonificacao _Bonificacao = DataReaderToClass(_Reader);
                        // Only the complete query selects pessoa_razaosocial, so this column can
                        // be read only inside this branch.
                        if (carga == CargaBusca.Completa)
                        {
                            _Bonificacao.Cliente.RazaoSocial = _Reader["pessoa_razaosocial"].ToString();

                            foreach (BonificacaoItem _Item in _Bonificacao.Itens)
                            {
                                _Item.Produto.Nome = _Reader["produto_nome"].ToString();
                            }
                        }
                        _Bonificacoes.Add(_Bonificacao);
                    }
                }
            }
            return _Bonificacoes;
        }
        /// <summary>
        /// Fills only columns of bonificacao itself: Cliente gets just its Id, DataHora is
        /// converted from the stored UTC time to local time, and IsEmitido is true only for the
        /// stored value 1.
        /// </summary>
        private Bonificacao DataReaderToClass(NpgsqlDataReader reader)
        {
            Bonificacao _Bonificacao = new Bonificacao()
            {
                Id          = long.Parse(reader["bonificacao_id"].ToString()),
                IdEmpresa   = int.Parse(reader["empresa_id"].ToString()),
                Cliente     = new Pessoa() { Id = long.Parse(reader["pessoa_id"].ToString()) },
                DataHora    = Convert.ToDateTime(reader["bonificacao_datahora"]).ToLocalTime(),
                Observacao  = reader["bonificacao_observacao"].ToString(),
                IsEmitido   = Convert.ToInt32(reader["bonificacao_isemitido"].ToString()) == 1,
                Status      = (StatusBonificacao)int.Parse(reader["bonificacao_status"].ToString()),
            };
            return _Bonificacao;
        }
    }
}
