/*
 * Stores and reads formula rows that link a base product, held by produto_id, to a color code.
 * Salvar writes through a stored procedure and copies the generated key back. Carregar finds a row
 * by its id or by base and color code, and Listar returns the rows of one base or of all bases.
 * All readers share DataReaderToClass, so the queries select every column it reads.
 */
namespace Lorlaren.Core.Dal.Ado.Postgresql
{
    using Lorlaren.Core.Model;
    using Lorlaren.Tools;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using Npgsql;
    using NpgsqlTypes;

    internal sealed class SherwinWilliamsFormulaAdoPg : ClasseAdoPg, ISherwinWilliamsFormulaAdo
    {
        public SherwinWilliamsFormulaAdoPg(Conexao conexao) : base(conexao) { }
        /// <summary>
        /// formula.Base must be set, since its Id is read for _produto_id.
        /// </summary>
        public void Salvar(SherwinWilliamsFormula formula)
        {
            using (var cmd = _Conexao.GetCommand("sp_sherwinwilliams_formula"))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("_shwformula_id", NpgsqlDbType.Bigint, formula.Id);
                cmd.Parameters.AddWithValue("_produto_id", NpgsqlDbType.Bigint, formula.Base.Id);
                cmd.Parameters.AddWithValue("_shwformula_codcor", NpgsqlDbType.Varchar, formula.CodCor);
                cmd.Parameters.Add("_id", NpgsqlDbType.Bigint);
                cmd.Parameters["_id"].Direction = ParameterDirection.Output;
                _Conexao.Execute(cmd);
                // The output _id is passed through Funcoes.StrToLongDef with the current
                // formula.Id as its second argument, and the result replaces the Id.
                formula.Id = Funcoes.StrToLongDef(cmd.Parameters["_id"].Value.ToString(), formula.Id);
            }
        }
        public SherwinWilliamsFormula Carregar(long id)
        {
            using (var cmd = _Conexao.GetCommand("select * from sherwinwilliams_formula where shwformula_id = @shwformula_id"))
            {
                cmd.Parameters.AddWithValue("shwformula_id", NpgsqlDbType.Bigint, id);
                using (var reader = _Conexao.ExecuteReader(cmd))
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
        /// Requires an exact match on both base and color code, and returns the first row or null.
        /// _base must not be null, since its Id is read directly.
        /// </summary>
        public SherwinWilliamsFormula Carregar(Produto _base, string codcor)
        {
            using (var cmd = _Conexao.GetCommand("select * from sherwinwilliams_formula where produto_id = @produto_id and shwformula_codcor = @shwformula_codcor"))
            {
                cmd.Parameters.AddWithValue("produto_id", NpgsqlDbType.Bigint, _base.Id);
                cmd.Parameters.AddWithValue("shwformula_codcor", NpgsqlDbType.Varchar, codcor);
                using (var reader = _Conexao.ExecuteReader(cmd))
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
        /// A null _base drops the filter and lists every formula. A non-null base filters on its
        /// Id, even when that Id is 0. Rows come back in id order.
        /// </summary>
        public List<SherwinWilliamsFormula> Listar(Produto _base)
        {
            List<SherwinWilliamsFormula> list = new List<SherwinWilliamsFormula>();
            using (var cmd = _Conexao.GetCommand("select * from sherwinwilliams_formula " + (_base != null ? "where produto_id = @produto_id" : string.Empty) + " order by shwformula_id"))
            {
                if (_base != null)
                {
                    cmd.Parameters.AddWithValue("produto_id", NpgsqlDbType.Bigint, _base.Id);
                }
                using (var reader = _Conexao.ExecuteReader(cmd))
                {
                    while (reader.Read())
                    {
                        list.Add(DataReaderToClass(reader));
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Base is created with only its Id. Any other product data must be loaded separately.
        /// </summary>
        private SherwinWilliamsFormula DataReaderToClass(IDataReader reader)
        {
            return new SherwinWilliamsFormula()
            {
                Id = long.Parse(reader["shwformula_id"].ToString()),
                Base = new Produto() { Id = long.Parse(reader["produto_id"].ToString()) },
                CodCor = reader["shwformula_codcor"].ToString(),
            };
        }
    }
}
