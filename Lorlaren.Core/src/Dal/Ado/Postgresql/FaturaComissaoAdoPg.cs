/*
 * Stores and queries fatura_comissao rows. Each row links a fatura to a pessoa and holds a
 * ComissionadoTipo and two decimal percentages. Saving goes through the sp_fatura_comissao stored
 * procedure. Delete and load use plain parameterized SQL keyed on the fatura id and pessoa id
 * pair. Every read turns rows into objects through DataReaderToClass, which builds Fatura and
 * Pessoa holding only their ids. In grid mode, Listar then adds the pessoa names from a join.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Text;
using Npgsql;
using Lorlaren.Core.Model;

namespace Lorlaren.Core.Dal.Ado.Postgresql
{
    internal sealed class FaturaComissaoAdoPg : ClasseAdoPg, IFaturaComissaoAdo
    {
        public FaturaComissaoAdoPg(Conexao conexao) : base(conexao)
        {
        }

        /// <summary>
        /// Passes the commission's values to sp_fatura_comissao and reads nothing back, so the
        /// object is unchanged afterwards. Fatura and Pessoa must not be null, or reading their Id
        /// throws.
        /// </summary>
        public void Salvar(FaturaComissao comissao)
        {
            using (var command = _Conexao.GetCommand("sp_fatura_comissao"))
            {
                command.CommandType = System.Data.CommandType.StoredProcedure;

                command.Parameters.AddWithValue("_fatura_id", NpgsqlTypes.NpgsqlDbType.Bigint, comissao.Fatura.Id);
                command.Parameters.AddWithValue("_pessoa_id", NpgsqlTypes.NpgsqlDbType.Bigint, comissao.Pessoa.Id);
                command.Parameters.AddWithValue("_faturacomissao_tipo", NpgsqlTypes.NpgsqlDbType.Smallint, Convert.ToInt32(comissao.Tipo));
                command.Parameters.AddWithValue("_faturacomissao_participacaoporcentagem", NpgsqlTypes.NpgsqlDbType.Numeric, comissao.ParticipacaoPorcentagem);
                command.Parameters.AddWithValue("_faturacomissao_comissaoporcentagem", NpgsqlTypes.NpgsqlDbType.Numeric, comissao.ComissaoPorcentagem);

                _Conexao.Execute(command);
            } // using
        }

        public void Excluir(Fatura fatura, Pessoa pessoa)
        {
            const string cmdTxt = "delete from fatura_comissao where fatura_id = @fatura_id and pessoa_id = @pessoa_id";
            using (var command = _Conexao.GetCommand(cmdTxt))
            {
                command.Parameters.AddWithValue("fatura_id", NpgsqlTypes.NpgsqlDbType.Bigint, fatura.Id);
                command.Parameters.AddWithValue("pessoa_id", NpgsqlTypes.NpgsqlDbType.Bigint, pessoa.Id);
                _Conexao.Execute(command);
            } // using
        }

        /// <summary>
        /// Returns the row for the fatura/pessoa pair, or null when there is none. The returned
        /// Fatura and Pessoa carry only their ids.
        /// </summary>
        public FaturaComissao Carregar(Fatura fatura, Pessoa pessoa)
        {
            const string cmdTxt = @"select * from fatura_comissao where fatura_id = @fatura_id and pessoa_id = @pessoa_id";
            using (var command = _Conexao.GetCommand(cmdTxt))
            {
                command.Parameters.AddWithValue("fatura_id", NpgsqlTypes.NpgsqlDbType.Bigint, fatura.Id);
                command.Parameters.AddWithValue("pessoa_id", NpgsqlTypes.NpgsqlDbType.Bigint, pessoa.Id);
                using (var reader = _Conexao.ExecuteReader(command))
                {
                    if (reader.Read())
                        return DataReaderToClass(reader);
                }  // using reader
            } // using

            return null;
        }

        public List<FaturaComissao> Listar(Fatura fatura, Pessoa pessoa, ComissionadoTipo? tipo, CargaBusca carga)
        {
            // The SQL text and the parameters are built from the same three tests, so any new
            // filter must be added to both halves under the same condition. Example: fatura null,
            // pessoa.Id 5, tipo null gives "select * from fatura_comissao where 1 = 1 and
            // fatura_comissao.pessoa_id = @pessoa_id order by ..." with only the pessoa_id
            // parameter.
            var cmdTxt = new StringBuilder();
            cmdTxt.AppendLine("select * from fatura_comissao");

            if (carga == CargaBusca.Grade)
            {
                // Grade mode drops the plain select and joins pessoa to read the two name columns.
                // Because it is an inner join, commissions with no matching pessoa row are left
                // out.
                cmdTxt.Clear();
                cmdTxt.AppendLine("select fatura_comissao.*, pessoa.pessoa_razaosocial, pessoa.pessoa_nomefantasia from fatura_comissao");
                cmdTxt.AppendLine("inner join pessoa on pessoa.pessoa_id = fatura_comissao.pessoa_id");
            }

            // The always-true condition lets each optional filter below start with "and",
            // whichever filters are active.
            cmdTxt.AppendLine("where 1 = 1");

            // A null fatura makes the lifted comparison false, so no filter is added. An Id of 0
            // or below also adds no filter.
            if (fatura?.Id > 0)
                cmdTxt.AppendLine("and fatura_comissao.fatura_id = @fatura_id");

            if (pessoa?.Id > 0)
                cmdTxt.AppendLine("and fatura_comissao.pessoa_id = @pessoa_id");

            if (tipo.HasValue)
                cmdTxt.AppendLine("and fatura_comissao.faturacomissao_tipo = @faturacomissao_tipo");

            cmdTxt.AppendLine("order by fatura_comissao.fatura_id, fatura_comissao.pessoa_id");

            var lista = new List<FaturaComissao>();
            using (var command = _Conexao.GetCommand(cmdTxt.ToString()))
            {
                if (fatura?.Id > 0)
                    command.Parameters.AddWithValue("fatura_id", NpgsqlTypes.NpgsqlDbType.Bigint, fatura.Id);

                if (pessoa?.Id > 0)
                    command.Parameters.AddWithValue("pessoa_id", NpgsqlTypes.NpgsqlDbType.Bigint, pessoa.Id);

                if (tipo.HasValue)
                    command.Parameters.AddWithValue("faturacomissao_tipo", NpgsqlTypes.NpgsqlDbType.Smallint, Convert.ToInt32(tipo.Value));

                using (var reader = _Conexao.ExecuteReader(command))
                {
                    while (reader.Read())
                    {
                        var faturaComissao = DataReaderToClass(reader);
                        // The name columns exist only in the Grade query, so the same carga test
                        // guards reading them.
                        if (carga == CargaBusca.Grade)
                        {
                            faturaComissao.Pessoa.RazaoSocial = reader["pessoa_razaosocial"].ToString();
                            faturaComissao.Pessoa.NomeFantasia = reader["pessoa_nomefantasia"].ToString();
                        }
                        lista.Add(faturaComissao);
                    }
                }
            } // using

            return lista;
        }

        /// <summary>
        /// Each column is turned into text before parsing. A database null becomes empty text,
        /// which makes these Parse calls throw FormatException.
        /// </summary>
        FaturaComissao DataReaderToClass(DbDataReader reader)
        {
            return new FaturaComissao
            {
                Fatura = new Fatura { Id = long.Parse(reader["fatura_id"].ToString()) },
                Pessoa = new Pessoa { Id = long.Parse(reader["pessoa_id"].ToString()) },
                Tipo = (ComissionadoTipo)Int16.Parse(reader["faturacomissao_tipo"].ToString()),
                ParticipacaoPorcentagem = Decimal.Parse(reader["faturacomissao_participacaoporcentagem"].ToString()),
                ComissaoPorcentagem = Decimal.Parse(reader["faturacomissao_comissaoporcentagem"].ToString())
            };
        }
    }
}
