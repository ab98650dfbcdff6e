/*
 * Reads and writes a catalog table whose rows hold a collection, color code and name, warning
 * message, product, base, packaging, capacity, colorant with its oncas and mls amounts, and a
 * MarcaTinta value. Salvar adds one row through a stored procedure, and ExcluirTodos removes every
 * row of one MarcaTinta. ListarCatalogo returns distinct combinations of color, product, base,
 * packaging and collection. ListarCorantes with four arguments returns the full rows, colorants
 * included, for one such combination. The parameterless lists return the distinct, sorted values
 * of a single column. Text filters pass both sides through f_unaccent and compare with ilike,
 * which ignores case and treats % and _ in the argument as wildcards.
 */
namespace Lorlaren.Core.Dal.Ado.Postgresql
{
    using Lorlaren.Core.Model;
    using Lorlaren.Tools;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Text;
    using Npgsql;
    using NpgsqlTypes;

    internal sealed class SherwinWilliamsAdoPg : ClasseAdoPg, ISherwinWilliamsAdo
    {
        public SherwinWilliamsAdoPg(Conexao conexao) : base(conexao) { }
        /// <summary>
        /// There is no id or output parameter here, so nothing is written back into the object
        /// after the call.
        /// </summary>
        public void Salvar(SherwinWilliams sherwin)
        {
            using (var cmd = _Conexao.GetCommand("sp_sherwinwilliams"))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("_shw_colecao", NpgsqlDbType.Varchar, sherwin.Colecao);
                cmd.Parameters.AddWithValue("_shw_codcor", NpgsqlDbType.Varchar, sherwin.CodCor);
                cmd.Parameters.AddWithValue("_shw_nomecor", NpgsqlDbType.Varchar, sherwin.NomeCor);
                cmd.Parameters.AddWithValue("_shw_msgaviso", NpgsqlDbType.Varchar, sherwin.MsgAviso);
                cmd.Parameters.AddWithValue("_shw_produto", NpgsqlDbType.Varchar, sherwin.Produto);
                cmd.Parameters.AddWithValue("_shw_base", NpgsqlDbType.Varchar, sherwin.Base);
                cmd.Parameters.AddWithValue("_shw_embalagem", NpgsqlDbType.Varchar, sherwin.Embalagem);
                cmd.Parameters.AddWithValue("_shw_capacidade", NpgsqlDbType.Numeric, sherwin.Capacidade);
                cmd.Parameters.AddWithValue("_shw_corante", NpgsqlDbType.Varchar, sherwin.Corante);
                cmd.Parameters.AddWithValue("_shw_oncas", NpgsqlDbType.Varchar, sherwin.Oncas);
                cmd.Parameters.AddWithValue("_shw_mls", NpgsqlDbType.Numeric, sherwin.Mls);
                // MarcaTinta is sent as its number. ExcluirTodos matches the same column by that
                // number.
                cmd.Parameters.AddWithValue("_shw_marcatinta", NpgsqlDbType.Smallint, Convert.ToInt32(sherwin.MarcaTinta));
                _Conexao.Execute(cmd);
            }
        }
        /// <summary>
        /// Deletes only the rows of the given MarcaTinta, leaving rows of other values in place.
        /// </summary>
        public void ExcluirTodos(MarcaTinta marcaTinta)
        {
            using (var cmd = _Conexao.GetCommand("delete from sherwinwilliams where shw_marcatinta = @shw_marcatinta"))
            {
                // Convert.ToInt16 gives the same number that Salvar sends through Convert.ToInt32,
                // so the delete matches what Salvar stored.
                cmd.Parameters.AddWithValue("shw_marcatinta", NpgsqlDbType.Smallint, Convert.ToInt16(marcaTinta));
                _Conexao.Execute(cmd);
            }
        }
        /// <summary>
        /// Only arguments that fail Funcoes.IsNull add a condition, and with none the whole table
        /// is grouped. Each argument is used as an ilike pattern, so a caller wanting partial
        /// matches must supply the % wildcards.
        /// </summary>
        public List<SherwinWilliams> ListarCatalogo(string produto, string _base, string embalagem, string codcor, string nomecor, string colecao)
        {
            StringBuilder sql = new StringBuilder();
            sql.AppendLine("select shw_codcor, shw_nomecor, shw_produto, shw_base, shw_embalagem, shw_colecao");
            sql.AppendLine("from sherwinwilliams");
            sql.AppendLine("where 1 = 1");
            if (!Funcoes.IsNull(produto))
            {
                sql.AppendLine("and f_unaccent(shw_produto) ilike f_unaccent(@shw_produto)");
            }
            if (!Funcoes.IsNull(_base))
            {
                sql.AppendLine("and f_unaccent(shw_base) ilike f_unaccent(@shw_base)");
            }
            if (!Funcoes.IsNull(embalagem))
            {
                sql.AppendLine("and f_unaccent(shw_embalagem) ilike f_unaccent(@shw_embalagem)");
            }
            if (!Funcoes.IsNull(codcor))
            {
                sql.AppendLine("and f_unaccent(shw_codcor) ilike f_unaccent(@shw_codcor)");
            }
            if (!Funcoes.IsNull(nomecor))
            {
                sql.AppendLine("and f_unaccent(shw_nomecor) ilike f_unaccent(@shw_nomecor)");
            }
            if (!Funcoes.IsNull(colecao))
            {
                sql.AppendLine("and f_unaccent(shw_colecao) ilike f_unaccent(@shw_colecao)");
            }
            // Grouping by all six selected columns returns one entry per combination. For example,
            // a color that has three colorant rows for the same product, base and packaging comes
            // back once.
            sql.AppendLine("group by shw_codcor, shw_nomecor, shw_produto, shw_base, shw_embalagem, shw_colecao");

            var list = new List<SherwinWilliams>();

            // Parameters are added under the same Funcoes.IsNull tests as the clauses above, and
            // the two lists must be kept in step.
            using (var cmd = _Conexao.GetCommand(sql.ToString()))
            {
                if (!Funcoes.IsNull(produto))
                {
                    cmd.Parameters.AddWithValue("shw_produto", NpgsqlDbType.Varchar, produto);
                }
                if (!Funcoes.IsNull(_base))
                {
                    cmd.Parameters.AddWithValue("shw_base", NpgsqlDbType.Varchar, _base);
                }
                if (!Funcoes.IsNull(embalagem))
                {
                    cmd.Parameters.AddWithValue("shw_embalagem", NpgsqlDbType.Varchar, embalagem);
                }
                if (!Funcoes.IsNull(codcor))
                {
                    cmd.Parameters.AddWithValue("shw_codcor", NpgsqlDbType.Varchar, codcor);
                }
                if (!Funcoes.IsNull(nomecor))
                {
                    cmd.Parameters.AddWithValue("shw_nomecor", NpgsqlDbType.Varchar, nomecor);
                }
                if (!Funcoes.IsNull(colecao))
                {
                    cmd.Parameters.AddWithValue("shw_colecao", NpgsqlDbType.Varchar, colecao);
                }
                using (var reader = _Conexao.ExecuteReader(cmd))
                {
                    while (reader.Read())
                    {
                        SherwinWilliams sherwin = new SherwinWilliams()
                        {
                            CodCor = reader["shw_codcor"].ToString(),
                            NomeCor = reader["shw_nomecor"].ToString(),
                            Produto = reader["shw_produto"].ToString(),
                            Base = reader["shw_base"].ToString(),
                            Embalagem = reader["shw_embalagem"].ToString(),
                            Colecao = reader["shw_colecao"].ToString(),
                        };
                        list.Add(sherwin);
                    }
                }
            }
            return list;
        }
        /// <summary>
        /// All four conditions are always applied, so every argument is needed. A NULL operand of
        /// ilike yields NULL, and such a filter matches no row.
        /// </summary>
        public List<SherwinWilliams> ListarCorantes(string produto, string _base, string embalagem, string codcor)
        {
            StringBuilder sql = new StringBuilder();
            sql.AppendLine("select * from sherwinwilliams");
            sql.AppendLine("where f_unaccent(shw_produto) ilike f_unaccent(@shw_produto)");
            sql.AppendLine("and f_unaccent(shw_base) ilike f_unaccent(@shw_base)");
            sql.AppendLine("and f_unaccent(shw_embalagem) ilike f_unaccent(@shw_embalagem)");
            sql.AppendLine("and f_unaccent(shw_codcor) ilike f_unaccent(@shw_codcor)");

            var list = new List<SherwinWilliams>();

            using (var cmd = _Conexao.GetCommand(sql.ToString()))
            {
                cmd.Parameters.AddWithValue("shw_produto", NpgsqlDbType.Varchar, produto);
                cmd.Parameters.AddWithValue("shw_base", NpgsqlDbType.Varchar, _base);
                cmd.Parameters.AddWithValue("shw_embalagem", NpgsqlDbType.Varchar, embalagem);
                cmd.Parameters.AddWithValue("shw_codcor", NpgsqlDbType.Varchar, codcor);

                using (var reader = _Conexao.ExecuteReader(cmd))
                {
                    while (reader.Read())
                    {
                        // Every column except MarcaTinta is copied. Capacidade and Mls are parsed
                        // from their text form with decimal.Parse.
                        SherwinWilliams sherwin = new SherwinWilliams()
                        {
                            Colecao = reader["shw_colecao"].ToString(),
                            CodCor = reader["shw_codcor"].ToString(),
                            NomeCor = reader["shw_nomecor"].ToString(),
                            Produto = reader["shw_produto"].ToString(),
                            MsgAviso = reader["shw_msgaviso"].ToString(),
                            Base = reader["shw_base"].ToString(),
                            Embalagem = reader["shw_embalagem"].ToString(),
                            Capacidade = decimal.Parse(reader["shw_capacidade"].ToString()),
                            Corante = reader["shw_corante"].ToString(),
                            Oncas = reader["shw_oncas"].ToString(),
                            Mls = decimal.Parse(reader["shw_mls"].ToString()),
                        };
                        list.Add(sherwin);
                    }
                }
            }
            return list;
        }
        /// <summary>
        /// group by with order by yields each product once, in sort order. Only Produto is set on
        /// the returned objects.
        /// </summary>
        public List<SherwinWilliams> ListarProdutos()
        {
            StringBuilder sql = new StringBuilder();
            sql.AppendLine("select shw_produto from sherwinwilliams group by shw_produto order by shw_produto");

            var list = new List<SherwinWilliams>();
            using (var cmd = _Conexao.GetCommand(sql.ToString()))
            {
                using (var reader = _Conexao.ExecuteReader(cmd))
                {
                    while (reader.Read())
                    {
                        SherwinWilliams sherwin = new SherwinWilliams()
                        {
                            Produto = reader["shw_produto"].ToString(),
                        };
                        list.Add(sherwin);
                    }
                }
            }
            return list;
        }
        /// <summary>
        /// Same pattern as ListarProdutos, applied to the base column. Only Base is filled.
        /// </summary>
        public List<SherwinWilliams> ListarBases()
        {
            StringBuilder sql = new StringBuilder();
            sql.AppendLine("select shw_base from sherwinwilliams group by shw_base order by shw_base");

            var list = new List<SherwinWilliams>();
            using (var cmd = _Conexao.GetCommand(sql.ToString()))
            {
                using (var reader = _Conexao.ExecuteReader(cmd))
                {
                    while (reader.Read())
                    {
                        SherwinWilliams sherwin = new SherwinWilliams()
                        {
                            Base = reader["shw_base"].ToString(),
                        };
                        list.Add(sherwin);
                    }
                }
            }
            return list;
        }
        /// <summary>
        /// Same pattern, applied to packaging. Only Embalagem is filled.
        /// </summary>
        public List<SherwinWilliams> ListarEmbalagens()
        {
            StringBuilder sql = new StringBuilder();
            sql.AppendLine("select shw_embalagem from sherwinwilliams group by shw_embalagem order by shw_embalagem");

            var list = new List<SherwinWilliams>();
            using (var cmd = _Conexao.GetCommand(sql.ToString()))
            {
                using (var reader = _Conexao.ExecuteReader(cmd))
                {
                    while (reader.Read())
                    {
                        SherwinWilliams sherwin = new SherwinWilliams()
                        {
                            Embalagem = reader["shw_embalagem"].ToString(),
                        };
                        list.Add(sherwin);
                    }
                }
            }
            return list;
        }
        /// <summary>
        /// Distinct colorant names, sorted. This overload differs from the four-argument
        /// ListarCorantes, which returns full rows for one combination.
        /// </summary>
        public List<SherwinWilliams> ListarCorantes()
        {
            StringBuilder sql = new StringBuilder();
            sql.AppendLine("select shw_corante from sherwinwilliams group by shw_corante order by shw_corante");

            var list = new List<SherwinWilliams>();
            using (var cmd = _Conexao.GetCommand(sql.ToString()))
            {
                using (var reader = _Conexao.ExecuteReader(cmd))
                {
                    while (reader.Read())
                    {
                        SherwinWilliams sherwin = new SherwinWilliams()
                        {
                            Corante = reader["shw_corante"].ToString(),
                        };
                        list.Add(sherwin);
                    }
                }
            }
            return list;
        }
    }
}
