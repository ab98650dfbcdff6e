/*
 * Persists the link between a product and a supplier (a Pessoa) in the produtofornecedor table,
 * with the supplier's own code for the item, the purchase unit, the purchase multiple and a unit
 * conversion factor. Salvar calls sp_produtofornecedor and writes the value of the _id output
 * parameter back onto the object. Listar builds its SQL text at run time and adds a filter only
 * for each argument that is set. With CargaBusca.Grade it also joins the unit table, plus the
 * supplier or product table for whichever side is not fixed, to fill in display names.
 * DataReaderToClass maps only the table's own columns and is internal, so other classes in the
 * assembly can call it.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using Npgsql;
using NpgsqlTypes;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using System.Text;

namespace Lorlaren.Core.Dal.Ado.Postgresql
{
    internal sealed class ProdutoFornecedorAdoPg : ClasseAdoPg, IProdutoFornecedorAdo
    {
        #region Construtores

        public ProdutoFornecedorAdoPg(Conexao conexao)
            : base(conexao)
        {

        }

        #endregion

        #region Generic Implementation

        /// <summary>
        /// Produto, Fornecedor and UnidadeMedida must all be set, because their Ids are read
        /// directly.
        /// </summary>
        public void Salvar(ProdutoFornecedor prodforn)
        {
            using (NpgsqlCommand cmm = _Conexao.GetCommand("sp_produtofornecedor"))
            {
                cmm.CommandType = System.Data.CommandType.StoredProcedure;
                cmm.Parameters.AddWithValue("_produtofornecedor_id", NpgsqlDbType.Bigint, prodforn.Id);
                cmm.Parameters.AddWithValue("_produto_id", NpgsqlDbType.Bigint, prodforn.Produto.Id);
                cmm.Parameters.AddWithValue("_pessoa_id", NpgsqlDbType.Bigint, prodforn.Fornecedor.Id);
                cmm.Parameters.AddWithValue("_produtofornecedor_codigofornecedor", NpgsqlDbType.Varchar, prodforn.CodigoFornecedor);
                cmm.Parameters.AddWithValue("_unidademedida_id", NpgsqlDbType.Integer, prodforn.UnidadeMedida.Id);
                cmm.Parameters.AddWithValue("_produtofornecedor_multiplo", NpgsqlDbType.Numeric, prodforn.MultiploCompra);
                cmm.Parameters.AddWithValue("_produtofornecedor_conversao", NpgsqlDbType.Numeric, prodforn.ConversaoUnidade);
                cmm.Parameters.Add("_id", NpgsqlDbType.Bigint);
                cmm.Parameters["_id"].Direction = System.Data.ParameterDirection.Output;
                _Conexao.Execute(cmm);
                // After Execute, the output value is turned into text and passed to StrToLongDef
                // together with the current Id, and the result replaces prodforn.Id.
                prodforn.Id = cmm.Parameters["_id"].Value.ToString().StrToLongDef(prodforn.Id);
            }
        }

        /// <summary>
        /// Deletes one link by its own id, not by the product and supplier pair.
        /// </summary>
        public void Excluir(long id)
        {
            using (NpgsqlCommand cmm = _Conexao.GetCommand("delete from produtofornecedor where produtofornecedor_id = @produtofornecedor_id"))
            {
                cmm.Parameters.AddWithValue("produtofornecedor_id", NpgsqlDbType.Bigint, id);
                _Conexao.Execute(cmm);
            }
        }

        /// <summary>
        /// Returns null when no link has that id.
        /// </summary>
        public ProdutoFornecedor Carregar(long id)
        {
            using (NpgsqlCommand cmm = _Conexao.GetCommand("select * from produtofornecedor where produtofornecedor_id = @produtofornecedor_id"))
            {
                cmm.Parameters.AddWithValue("produtofornecedor_id", NpgsqlDbType.Bigint, id);
                using (NpgsqlDataReader reader = _Conexao.ExecuteReader(cmm))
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
        /// A produto or fornecedor argument filters only when it is non-null with an Id greater
        /// than zero. A null or zero-id argument means all products or all suppliers, and with no
        /// filter set at all, every link is returned.
        /// </summary>
        public List<ProdutoFornecedor> Listar(Produto produto, Pessoa fornecedor, string codigofornec, CargaBusca carga)
        {
            StringBuilder cmmtxt = new StringBuilder();
            cmmtxt.AppendLine("select * from produtofornecedor");
            // Grade replaces the plain select with one that always adds the unit abbreviation.
            // Name columns are added only for the unfiltered side, because a fixed side is later
            // copied from the argument itself.
            if (carga == CargaBusca.Grade)
            {
                cmmtxt.Clear();
                cmmtxt.AppendLine("select produtofornecedor.*, unidademedida.unidademedida_sigla");
                // A negative id takes neither path: it adds no join here and no filter below, so
                // that side is unfiltered and its names stay empty.
                if (fornecedor == null || fornecedor.Id == 0)
                {
                    cmmtxt.AppendLine(", pessoa.pessoa_razaosocial, pessoa.pessoa_nomefantasia");
                }
                if (produto == null || produto.Id == 0)
                {
                    cmmtxt.AppendLine(", produto.produto_nome");
                }
                cmmtxt.AppendLine("from produtofornecedor");
                cmmtxt.AppendLine("inner join unidademedida on unidademedida.unidademedida_id = produtofornecedor.unidademedida_id");
                if (fornecedor == null || fornecedor.Id == 0)
                {
                    cmmtxt.AppendLine("inner join pessoa on pessoa.pessoa_id = produtofornecedor.pessoa_id");
                }
                if (produto == null || produto.Id == 0)
                {
                    cmmtxt.AppendLine("inner join produto on produto.produto_id = produtofornecedor.produto_id");
                }
            }
            // "where 1 = 1" lets each optional condition start with "and", whichever of them are
            // present. For example, product 5 alone yields "where 1 = 1 and
            // produtofornecedor.produto_id = @produto_id".
            cmmtxt.AppendLine("where 1 = 1");
            if (produto?.Id > 0)
            {
                cmmtxt.AppendLine("and produtofornecedor.produto_id = @produto_id");
            }
            if (fornecedor?.Id > 0)
            {
                cmmtxt.AppendLine("and produtofornecedor.pessoa_id = @pessoa_id");
            }            
            // The code filter and its parameter are added under the same IsNotNull test, so the
            // two stay in step.
            if (codigofornec.IsNotNull())
            {
                cmmtxt.AppendLine("and produtofornecedor.produtofornecedor_codigofornecedor = @produtofornecedor_codigofornecedor");
            }
            List<ProdutoFornecedor> lista = new List<ProdutoFornecedor>();
            using (NpgsqlCommand cmm = _Conexao.GetCommand(cmmtxt.ToString()))
            {
                // Parameters are added under the same tests as the where clauses above, so every
                // placeholder in the text has a matching parameter. Changing one test without the
                // other would leave a placeholder unbound.
                if (fornecedor?.Id > 0)
                {
                    cmm.Parameters.AddWithValue("pessoa_id", NpgsqlDbType.Bigint, fornecedor.Id);
                }
                if (produto?.Id > 0)
                {
                    cmm.Parameters.AddWithValue("produto_id", NpgsqlDbType.Bigint, produto.Id);
                }
                if (codigofornec.IsNotNull())
                {
                    cmm.Parameters.AddWithValue("produtofornecedor_codigofornecedor", NpgsqlDbType.Varchar, codigofornec);
                }
                using (NpgsqlDataReader reader = _Conexao.ExecuteReader(cmm))
                {
                    while (reader.Read())
                    {
                        var prodforn = DataReaderToClass(reader);
                        if (carga == CargaBusca.Grade)
                        {
                            // These columns exist only in the Grade select, and the name columns
                            // only for the side that was joined. The checks here must therefore
                            // mirror the ones used to build the text, or the column lookup fails.
                            prodforn.UnidadeMedida.Sigla = reader["unidademedida_sigla"].ToString();
                            if (produto == null || produto.Id == 0)
                            {
                                prodforn.Produto.Nome = reader["produto_nome"].ToString();
                            }
                            if (fornecedor == null || fornecedor.Id == 0)
                            {
                                prodforn.Fornecedor.RazaoSocial = reader["pessoa_razaosocial"].ToString();
                                prodforn.Fornecedor.NomeFantasia = reader["pessoa_nomefantasia"].ToString();
                            }
                        }
                        // When a side is fixed, the caller's own Produto or Pessoa instance
                        // replaces the id-only object from DataReaderToClass. Every row then
                        // shares that instance and whatever fields it already has loaded.
                        if (produto?.Id > 0)
                        {
                            prodforn.Produto = produto;
                        }
                        if (fornecedor?.Id > 0)
                        {
                            prodforn.Fornecedor = fornecedor;
                        }
                        lista.Add(prodforn);
                    }
                }
            }
            return lista;
        }

        #endregion

        #region Specialized Implementation

        /// <summary>
        /// UnidadeMedida's id is parsed as Int32, while the other ids use long.Parse. A NULL in any
        /// parsed column makes parsing throw.
        /// </summary>
        internal ProdutoFornecedor DataReaderToClass(DbDataReader reader)
        {
            var model = new ProdutoFornecedor()
            {
                Id = long.Parse(reader["produtofornecedor_id"].ToString()),
                Produto = new Produto() { Id = long.Parse(reader["produto_id"].ToString()) },
                Fornecedor = new Pessoa() { Id = long.Parse(reader["pessoa_id"].ToString()) },
                CodigoFornecedor = reader["produtofornecedor_codigofornecedor"].ToString(),
                UnidadeMedida = new UnidadeMedida() { Id = Int32.Parse(reader["unidademedida_id"].ToString()) },
                MultiploCompra = decimal.Parse(reader["produtofornecedor_multiplo"].ToString()),
                ConversaoUnidade = decimal.Parse(reader["produtofornecedor_conversao"].ToString())
            };
            return model;
        }

        #endregion

    }
}
