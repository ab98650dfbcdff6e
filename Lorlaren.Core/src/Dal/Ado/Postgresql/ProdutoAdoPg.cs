/*
 * Maps product records between the produto table and Produto objects on PostgreSQL through the
 * connection wrapper _Conexao inherited from ClasseAdoPg. Writes go through the stored procedure
 * sp_produto, which returns the product's id in an output parameter. Deletes and the single-row
 * and barcode lookups use fixed SQL. Listar builds its SQL from whichever filters are set, adding
 * joins and a JSON aggregate of per-company sample data when a grid load is requested. Every read
 * passes each row through DataReaderToClass, so every query must return all the produto columns
 * that method reads.
 */
using Npgsql;
using Lorlaren.Core.Dal.Ado;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;
using System.Text.Json;

namespace Lorlaren.Core.Dal.Ado.Postgresql
{
    /// <summary>
    /// Holds no state of its own; every command is created from and executed on the _Conexao
    /// supplied to the base class, so all methods share that connection.
    /// </summary>
    internal sealed class ProdutoAdoPg : ClasseAdoPg, IProdutoAdo
    {
        /// <summary>
        /// The connection is handed to ClasseAdoPg, which exposes it as _Conexao for every method
        /// here.
        /// </summary>
        public ProdutoAdoPg(Conexao conexao) : base(conexao)
        {
            
        }

        /// <summary>
        /// Inserts or updates a product through sp_produto and writes the resulting id back into
        /// produto.Id. Reference fields with Id 0 or null, and empty shw and label texts, are sent
        /// as SQL NULL. UnidadeMedida, Departamento, GrupoProduto and TabelaFiscal are dereferenced
        /// without checks, so they must be set. Estoque, EstoqueReservado and CustoMedio are read
        /// by DataReaderToClass but are not sent here.
        /// </summary>
        public void Salvar(Produto produto)
        {
            // The command is disposed at the end of the using block, after the output parameter
            // has been read.
            using (NpgsqlCommand command = _Conexao.GetCommand("sp_produto"))
            {
                // With CommandType.StoredProcedure the command text is taken as the name of the
                // routine to call, and the parameters below are its arguments.
                command.CommandType = CommandType.StoredProcedure;
                // The current Id is sent as is, including for a product that has not been saved
                // yet; sp_produto decides from it whether to insert or update.
                command.Parameters.AddWithValue("_produto_id", NpgsqlTypes.NpgsqlDbType.Bigint, produto.Id);
                // A nullable int must be boxed explicitly so that both branches of the conditional
                // have type object; an empty IdEmpresa becomes SQL NULL.
                command.Parameters.AddWithValue("_empresa_id", NpgsqlTypes.NpgsqlDbType.Integer, produto.IdEmpresa.HasValue ? (object)produto.IdEmpresa : DBNull.Value);
                // Enum values are converted to their numeric value for the smallint column;
                // DataReaderToClass casts the number back to the same enum.
                command.Parameters.AddWithValue("_produto_status", NpgsqlTypes.NpgsqlDbType.Smallint, Convert.ToInt32(produto.Status));
                command.Parameters.AddWithValue("_produto_nome", NpgsqlTypes.NpgsqlDbType.Varchar, produto.Nome);
                command.Parameters.AddWithValue("_produto_nomereduzido", NpgsqlTypes.NpgsqlDbType.Varchar, produto.NomeReduzido);
                // Unit, department and group are required: their Id is read without a null check,
                // unlike the optional references further down.
                command.Parameters.AddWithValue("_unidademedida_id", NpgsqlTypes.NpgsqlDbType.Integer, produto.UnidadeMedida.Id);
                command.Parameters.AddWithValue("_departamento_id", NpgsqlTypes.NpgsqlDbType.Integer, produto.Departamento.Id);
                command.Parameters.AddWithValue("_grupoproduto_id", NpgsqlTypes.NpgsqlDbType.Integer, produto.GrupoProduto.Id);
                // The null-conditional comparison is false both when SubGrupoProduto is null and
                // when its Id is 0 or less, so in either case the argument is NULL. For example, a
                // SubGrupoProduto with Id 0 is stored as NULL, not as 0.
                command.Parameters.AddWithValue("_subgrupoproduto_id", NpgsqlTypes.NpgsqlDbType.Integer, produto.SubGrupoProduto?.Id > 0 ? (object)produto.SubGrupoProduto.Id : DBNull.Value);
                command.Parameters.AddWithValue("_marca_id", NpgsqlTypes.NpgsqlDbType.Integer, produto.Marca?.Id > 0 ? (object)produto.Marca.Id : DBNull.Value);
                command.Parameters.AddWithValue("_produto_barras", NpgsqlTypes.NpgsqlDbType.Varchar, produto.Barras);
                command.Parameters.AddWithValue("_produto_referencia", NpgsqlTypes.NpgsqlDbType.Varchar, produto.Referencia);
                command.Parameters.AddWithValue("_produto_tipoproduto", NpgsqlTypes.NpgsqlDbType.Smallint, Convert.ToInt32(produto.TipoProduto));
                command.Parameters.AddWithValue("_produto_multiplovenda", NpgsqlTypes.NpgsqlDbType.Numeric, produto.MultiploVenda);
                command.Parameters.AddWithValue("_produto_pesounitario", NpgsqlTypes.NpgsqlDbType.Numeric, produto.PesoUnitario);
                // Booleans are stored as smallint 1 or 0; DataReaderToClass turns them back into
                // bool by comparing with 1.
                command.Parameters.AddWithValue("_produto_possuilote", NpgsqlTypes.NpgsqlDbType.Smallint, produto.PossuiLote ? 1 : 0);
                command.Parameters.AddWithValue("_produto_observacao", NpgsqlTypes.NpgsqlDbType.Varchar, produto.Observacao);

                command.Parameters.AddWithValue("_produto_custo_precocompra", NpgsqlTypes.NpgsqlDbType.Numeric, produto.CustoPrecoCompra);
                command.Parameters.AddWithValue("_produto_custo_acrescimofinanceiro", NpgsqlTypes.NpgsqlDbType.Numeric, produto.CustoAcrescimoFinanceiro);
                command.Parameters.AddWithValue("_produto_custo_desconto01", NpgsqlTypes.NpgsqlDbType.Numeric, produto.CustoDesconto01);
                command.Parameters.AddWithValue("_produto_custo_desconto02", NpgsqlTypes.NpgsqlDbType.Numeric, produto.CustoDesconto02);
                command.Parameters.AddWithValue("_produto_custo_desconto03", NpgsqlTypes.NpgsqlDbType.Numeric, produto.CustoDesconto03);
                command.Parameters.AddWithValue("_produto_custo_desconto04", NpgsqlTypes.NpgsqlDbType.Numeric, produto.CustoDesconto04);
                command.Parameters.AddWithValue("_produto_custo_desconto05", NpgsqlTypes.NpgsqlDbType.Numeric, produto.CustoDesconto05);
                command.Parameters.AddWithValue("_produto_custo_desconto06", NpgsqlTypes.NpgsqlDbType.Numeric, produto.CustoDesconto06);
                command.Parameters.AddWithValue("_produto_custo_porcentagemcompra", NpgsqlTypes.NpgsqlDbType.Numeric, produto.CustoPorcentagemCompra);
                command.Parameters.AddWithValue("_produto_custo_descontodiferenciado", NpgsqlTypes.NpgsqlDbType.Numeric, produto.CustoDescontoDiferenciado);
                command.Parameters.AddWithValue("_produto_custo_ipi", NpgsqlTypes.NpgsqlDbType.Numeric, produto.CustoIpiAliquota);
                command.Parameters.AddWithValue("_produto_custo_icmsst", NpgsqlTypes.NpgsqlDbType.Numeric, produto.CustoIcmsStAliquota);
                // A direct cast to int is used here where the neighbouring enums use
                // Convert.ToInt32; both give the enum's numeric value.
                command.Parameters.AddWithValue("_produto_custo_tipofrete", NpgsqlTypes.NpgsqlDbType.Smallint, (int)produto.CustoTipoFrete);
                command.Parameters.AddWithValue("_produto_custo_frete", NpgsqlTypes.NpgsqlDbType.Numeric, produto.CustoFrete);
                command.Parameters.AddWithValue("_produto_custo_final", NpgsqlTypes.NpgsqlDbType.Numeric, produto.CustoFinal);

                command.Parameters.AddWithValue("_produto_margem_bruta", NpgsqlTypes.NpgsqlDbType.Numeric, produto.MargemBruta);
                command.Parameters.AddWithValue("_produto_margem_markup", NpgsqlTypes.NpgsqlDbType.Numeric, produto.MargemMarkup);
                command.Parameters.AddWithValue("_produto_venda_valor", NpgsqlTypes.NpgsqlDbType.Numeric, produto.VendaValor);

                command.Parameters.AddWithValue("_produto_multiplodesconto", NpgsqlTypes.NpgsqlDbType.Numeric, produto.MultiploDescontoQuantidade);
                command.Parameters.AddWithValue("_produto_multiplodesconto_custobase", NpgsqlTypes.NpgsqlDbType.Numeric, produto.MultiploDescontoCustoBase);
                command.Parameters.AddWithValue("_produto_multiplodesconto_custofinal", NpgsqlTypes.NpgsqlDbType.Numeric, produto.MultiploDescontoCustoFinal);
                command.Parameters.AddWithValue("_produto_multiplodesconto_mantermargem", NpgsqlTypes.NpgsqlDbType.Smallint, produto.MultiploDescontoManterMargem ? 1 : 0);
                command.Parameters.AddWithValue("_produto_multiplodesconto_margembruta", NpgsqlTypes.NpgsqlDbType.Numeric, produto.MultiploDescontoMargemBruta);
                command.Parameters.AddWithValue("_produto_multiplodesconto_margemmarkup", NpgsqlTypes.NpgsqlDbType.Numeric, produto.MultiploDescontoMargemMarkup);
                command.Parameters.AddWithValue("_produto_multiplodesconto_vendavalor", NpgsqlTypes.NpgsqlDbType.Numeric, produto.MultiploDescontoVendaValor);

                command.Parameters.AddWithValue("_produto_venda_comissaoaliquota", NpgsqlTypes.NpgsqlDbType.Numeric, produto.ComissaoAliquota);
                command.Parameters.AddWithValue("_produto_desconto_maximo", NpgsqlTypes.NpgsqlDbType.Numeric, produto.DescontoMaximo);

                command.Parameters.AddWithValue("_produto_origemmercadoria", NpgsqlTypes.NpgsqlDbType.Smallint, Convert.ToInt32(produto.OrigemMercadoria));
                command.Parameters.AddWithValue("_produto_ncm", NpgsqlTypes.NpgsqlDbType.Varchar, produto.Ncm);
                command.Parameters.AddWithValue("_produto_cest", NpgsqlTypes.NpgsqlDbType.Varchar, produto.Cest);
                command.Parameters.AddWithValue("_produto_beneficiofiscal", NpgsqlTypes.NpgsqlDbType.Varchar, produto.BeneficioFiscal);
                command.Parameters.AddWithValue("_produto_cnpjfabricante", NpgsqlTypes.NpgsqlDbType.Varchar, produto.CnpjFabricante);
                // TabelaFiscal is required in the same way as the unit and department above.
                command.Parameters.AddWithValue("_tabelafiscal_id", NpgsqlTypes.NpgsqlDbType.Integer, produto.TabelaFiscal.Id);

                command.Parameters.AddWithValue("_produto_shw_tipo", NpgsqlTypes.NpgsqlDbType.Smallint, Convert.ToInt32(produto.SherwinTipo));
                // The shw text fields are turned into NULL when Funcoes.IsNull holds for them, so
                // an empty value is not stored as an empty string. Reading back, DataReaderToClass
                // turns NULL into an empty string for these fields.
                command.Parameters.AddWithValue("_produto_shw_produto", NpgsqlTypes.NpgsqlDbType.Varchar, Funcoes.IsNull(produto.SherwinProduto) ? (object)DBNull.Value : produto.SherwinProduto);
                command.Parameters.AddWithValue("_produto_shw_base", NpgsqlTypes.NpgsqlDbType.Varchar, Funcoes.IsNull(produto.SherwinBase) ? (object)DBNull.Value : produto.SherwinBase);
                command.Parameters.AddWithValue("_produto_shw_embalagem", NpgsqlTypes.NpgsqlDbType.Varchar, Funcoes.IsNull(produto.SherwinEmbalagem) ? (object)DBNull.Value : produto.SherwinEmbalagem);
                command.Parameters.AddWithValue("_produto_shw_corante", NpgsqlTypes.NpgsqlDbType.Varchar, Funcoes.IsNull(produto.SherwinCorante) ? (object)DBNull.Value : produto.SherwinCorante);
                // A missing colorant quantity is stored as NULL, not zero, and DataReaderToClass
                // reads NULL back as a null decimal.
                command.Parameters.AddWithValue("_produto_shw_corantemls", NpgsqlTypes.NpgsqlDbType.Numeric, produto.SherwinCoranteMls.HasValue ? (object)produto.SherwinCoranteMls.Value : DBNull.Value);
                command.Parameters.AddWithValue("_shwformula_id", NpgsqlTypes.NpgsqlDbType.Integer, produto.SherwinFormula?.Id > 0 ? (object)produto.SherwinFormula.Id : DBNull.Value);

                command.Parameters.AddWithValue("_produto_altura", NpgsqlTypes.NpgsqlDbType.Numeric, produto.Altura);
                command.Parameters.AddWithValue("_produto_largura", NpgsqlTypes.NpgsqlDbType.Numeric, produto.Largura);
                command.Parameters.AddWithValue("_produto_comprimento", NpgsqlTypes.NpgsqlDbType.Numeric, produto.Comprimento);
                command.Parameters.AddWithValue("_produto_peso", NpgsqlTypes.NpgsqlDbType.Numeric, produto.Peso);

                command.Parameters.AddWithValue("_produto_isstdiferenciado", NpgsqlTypes.NpgsqlDbType.Smallint, produto.IsStDiferenciado ? 1 : 0);

                command.Parameters.AddWithValue("_produto_estoqueminimo", NpgsqlTypes.NpgsqlDbType.Numeric, produto.EstoqueMinimo);

                // Same rule as the other optional references: a null Similaridade or one with Id 0
                // or less becomes NULL.
                command.Parameters.AddWithValue("_similaridade_id", NpgsqlTypes.NpgsqlDbType.Integer, produto.Similaridade?.Id > 0 ? (object)produto.Similaridade.Id : DBNull.Value);
                
                command.Parameters.AddWithValue("_produto_isestoque", NpgsqlTypes.NpgsqlDbType.Smallint, produto.IsEstoque ? 1 : 0);

                command.Parameters.AddWithValue("_produto_usaetiqueta", NpgsqlTypes.NpgsqlDbType.Smallint, produto.UsaEtiqueta ? 1 : 0);
                command.Parameters.AddWithValue("_produto_isamostra", NpgsqlTypes.NpgsqlDbType.Smallint, produto.IsAmostra ? 1 : 0);
                // Same NULL mapping as the shw fields, with the condition inverted through
                // IsNotNull. DataReaderToClass turns these three back into null, not an empty
                // string.
                command.Parameters.AddWithValue("_produto_etiqueta_marca", NpgsqlTypes.NpgsqlDbType.Varchar, Funcoes.IsNotNull(produto.EtiquetaMarca) ? (object)produto.EtiquetaMarca : DBNull.Value);
                command.Parameters.AddWithValue("_produto_etiqueta_nome", NpgsqlTypes.NpgsqlDbType.Varchar, Funcoes.IsNotNull(produto.EtiquetaNome) ? (object)produto.EtiquetaNome : DBNull.Value);
                command.Parameters.AddWithValue("_produto_descricaopromocao", NpgsqlTypes.NpgsqlDbType.Varchar, Funcoes.IsNotNull(produto.DescricaoPromocao) ? (object)produto.DescricaoPromocao : DBNull.Value);

                // The procedure reports the product's id through this output parameter; it must be
                // declared before execution for Npgsql to fill it.
                command.Parameters.Add("_id", NpgsqlTypes.NpgsqlDbType.Bigint);
                command.Parameters["_id"].Direction = ParameterDirection.Output;
                // Runs the procedure; any database error propagates to the caller and produto.Id
                // keeps its old value.
                _Conexao.Execute(command);
                // The output value is converted through its text, and the current Id is passed to
                // StrToLongDef as the default, so produto.Id is only replaced by a value
                // StrToLongDef can convert.
                produto.Id = Funcoes.StrToLongDef(command.Parameters["_id"].Value.ToString(), produto.Id);
            }
        }

        /// <summary>
        /// Deletes the row with the given id. An id that matches no row deletes nothing and raises
        /// nothing in this method.
        /// </summary>
        public void Excluir(long id)
        {
            using (NpgsqlCommand command = _Conexao.GetCommand("delete from produto where produto_id = @produto_id"))
            {
                // The parameter name omits the @ used in the SQL text; Npgsql binds it to
                // @produto_id.
                command.Parameters.AddWithValue("produto_id", NpgsqlTypes.NpgsqlDbType.Bigint, id);
                _Conexao.Execute(command);
            }
        }

        /// <summary>
        /// Loads one product by primary key, or returns null when no row matches.
        /// </summary>
        public Produto Carregar(long id)
        {
            using (NpgsqlCommand command = _Conexao.GetCommand("select * from produto where produto_id = @produto_id"))
            {
                command.Parameters.AddWithValue("produto_id", NpgsqlTypes.NpgsqlDbType.Bigint, id);
                // The reader is disposed by its using block even when the method returns from
                // inside it.
                using (NpgsqlDataReader leitor = _Conexao.ExecuteReader(command))
                {
                    if (leitor.Read())
                    {
                        return DataReaderToClass(leitor);
                    }
                }
            }

            // Reached only when the query returned no row.
            return null;
        }

        /// <summary>
        /// Finds a product by its shw product, base and packaging texts, ignoring case and
        /// surrounding spaces on both sides. Returns the first matching row or null.
        /// </summary>
        public Produto CarregarBase(string produto, string _base, string embalagem)
        {
            // lower(trim(...)) is applied to both the column and the argument, so " ABC " and
            // "abc" match. There is no order by, so if several rows match, which one comes first
            // is not fixed by this query.
            using (NpgsqlCommand command = _Conexao.GetCommand("select * from produto where lower(trim(produto_shw_produto)) = lower(trim(@produto_shw_produto)) and lower(trim(produto_shw_base)) = lower(trim(@produto_shw_base)) and lower(trim(produto_shw_embalagem)) = lower(trim(@produto_shw_embalagem))"))
            {
                command.Parameters.AddWithValue("produto_shw_produto", NpgsqlTypes.NpgsqlDbType.Varchar, produto);
                command.Parameters.AddWithValue("produto_shw_base", NpgsqlTypes.NpgsqlDbType.Varchar, _base);
                command.Parameters.AddWithValue("produto_shw_embalagem", NpgsqlTypes.NpgsqlDbType.Varchar, embalagem);
                using (NpgsqlDataReader leitor = _Conexao.ExecuteReader(command))
                {
                    if (leitor.Read())
                    {
                        return DataReaderToClass(leitor);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Finds a colorant product by its shw colorant text with the same case- and
        /// space-insensitive comparison as CarregarBase; returns the first match or null.
        /// </summary>
        public Produto CarregarCorante(string corante)
        {
            using (NpgsqlCommand command = _Conexao.GetCommand("select * from produto where lower(trim(produto_shw_corante)) = lower(trim(@produto_shw_corante))"))
            {
                command.Parameters.AddWithValue("produto_shw_corante", NpgsqlTypes.NpgsqlDbType.Varchar, corante);
                using (NpgsqlDataReader leitor = _Conexao.ExecuteReader(command))
                {
                    if (leitor.Read())
                    {
                        return DataReaderToClass(leitor);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the product linked to the given formula, or null; formula must not be null
        /// because its Id is read directly.
        /// </summary>
        public Produto CarregarFormula(SherwinWilliamsFormula formula)
        {
            using (NpgsqlCommand command = _Conexao.GetCommand("select * from produto where shwformula_id = @shwformula_id"))
            {
                command.Parameters.AddWithValue("shwformula_id", NpgsqlTypes.NpgsqlDbType.Integer, formula.Id);
                using (NpgsqlDataReader leitor = _Conexao.ExecuteReader(command))
                {
                    if (leitor.Read())
                    {
                        return DataReaderToClass(leitor);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns one product in the given similarity group, or null; with several products in the
        /// group, the query does not fix which one is returned.
        /// </summary>
        public Produto CarregarSimilaridade(Similaridade similaridade)
        {
            using (NpgsqlCommand command = _Conexao.GetCommand("select * from produto where similaridade_id = @similaridade_id"))
            {
                command.Parameters.AddWithValue("similaridade_id", NpgsqlTypes.NpgsqlDbType.Integer, similaridade.Id);
                using (NpgsqlDataReader leitor = _Conexao.ExecuteReader(command))
                {
                    if (leitor.Read())
                    {
                        return DataReaderToClass(leitor);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns every product whose barcode equals barras exactly, with case and spaces
        /// significant. The list is empty, not null, when nothing matches.
        /// </summary>
        public List<Produto> ListarPeloCodigoBarras(string barras)
        {
            using (NpgsqlCommand command = _Conexao.GetCommand("select * from produto where produto_barras = @produto_barras"))
            {
                command.Parameters.AddWithValue("produto_barras", NpgsqlTypes.NpgsqlDbType.Varchar, barras);
                using (NpgsqlDataReader leitor = _Conexao.ExecuteReader(command))
                {
                    // The list is created inside the reader block and returned from there; the
                    // using statements still dispose the reader and command.
                    List<Produto> list = new List<Produto>();
                    while (leitor.Read())
                    {
                        list.Add(DataReaderToClass(leitor));
                    }

                    return list;
                }
            }
        }

        /// <summary>
        /// Like ListarPeloCodigoBarras but stops at one row; returns null when no product has that
        /// barcode.
        /// </summary>
        public Produto CarregarPeloCodigoBarras(string barras)
        {
            using (NpgsqlCommand command = _Conexao.GetCommand("select * from produto where produto_barras = @produto_barras limit 1"))
            {
                command.Parameters.AddWithValue("produto_barras", NpgsqlTypes.NpgsqlDbType.Varchar, barras);
                using (NpgsqlDataReader leitor = _Conexao.ExecuteReader(command))
                {
                    if (leitor.Read())
                    {
                        return DataReaderToClass(leitor);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the first product with exactly this reference text, or null.
        /// </summary>
        public Produto CarregarPelaReferencia(string referencia)
        {
            using (NpgsqlCommand command = _Conexao.GetCommand("select * from produto where produto_referencia = @produto_referencia limit 1"))
            {
                command.Parameters.AddWithValue("produto_referencia", NpgsqlTypes.NpgsqlDbType.Varchar, referencia);
                using (NpgsqlDataReader leitor = _Conexao.ExecuteReader(command))
                {
                    if (leitor.Read())
                    {
                        return DataReaderToClass(leitor);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Builds one SELECT from the filters that are set, runs it and returns the products
        /// ordered by name. A null object, an Id of 0 or less, a null nullable or an empty name
        /// each skip its filter. The SQL text and the parameter list are built in two separate
        /// passes that test the same conditions, so a filter added to one must be added to the
        /// other. Any carga other than Grade returns plain produto rows with only ids in the
        /// related objects.
        /// </summary>
        public List<Produto> Listar(Empresa empresa, TipoProduto? tipo, StatusProduto[] status, string nome, Departamento departamento, GrupoProduto grupo, Marca marca, Pessoa fornecedor, bool somenteComEstoque, bool somenteComSaldo, bool ocultartintas, Similaridade similaridade, bool? isEstoque, bool? usaEtiqueta, bool? isAmostra, bool? hasVendas, CargaBusca carga)
        {
            StringBuilder sql = new StringBuilder();
            sql.AppendLine("select * from produto");

            // The grid load replaces the plain select with one that also brings the names of the
            // related records and a JSON array of per-company sample data.
            if (carga == CargaBusca.Grade)
            {
                sql.Clear();
                sql.AppendLine("select produto.*, marca.marca_nome, departamento.departamento_nome, unidademedida.unidademedida_sigla,");
                sql.AppendLine("grupoproduto.grupoproduto_nome, subgrupoproduto.subgrupoproduto_nome, similaridade.similaridade_nome, ");
                // json_agg builds one array per product from the joined produtoamostra_empresa
                // rows, with keys that match the EmpresaAmostraDTO property names. The FILTER
                // clause drops rows with no company, so a product with no sample rows gets NULL
                // instead of an array holding one object of nulls.
                sql.AppendLine(" json_agg(json_build_object( 'empresaId', ap.empresa_id,  'empresaFantasia', emp.empresa_nomefantasia,  'isEmFalta', ap.produtoamostraempresa_isemfalta, 'quantidadeFaltante', ap.produtoamostraempresa_quantidadefaltante, 'isLivro', ap.produtoamostraempresa_islivro, 'isShowroom', ap.produtoamostraempresa_isshowroom, 'isAmostra', ap.produtoamostraempresa_isamostra)) FILTER (WHERE ap.empresa_id IS NOT NULL) AS empresas_produto_amostra");
                sql.AppendLine("from produto");
                sql.AppendLine("left join marca on marca.marca_id = produto.marca_id");
                // Unit, department and group use inner joins, so in grid mode a product whose
                // reference matches no row in those tables is left out. Brand, subgroup,
                // similarity and sample data use left joins and keep the product.
                sql.AppendLine("inner join unidademedida on unidademedida.unidademedida_id = produto.unidademedida_id");
                sql.AppendLine("inner join departamento on departamento.departamento_id = produto.departamento_id");
                sql.AppendLine("inner join grupoproduto on grupoproduto.grupoproduto_id = produto.grupoproduto_id");
                sql.AppendLine("left join subgrupoproduto on subgrupoproduto.subgrupoproduto_id = produto.subgrupoproduto_id");
                sql.AppendLine("left join similaridade on similaridade.similaridade_id = produto.similaridade_id");
                // Joining sample rows can give one result row per company; the group by added
                // later folds them back into one row per product.
                sql.AppendLine("left join produtoamostra_empresa ap on ap.produto_id = produto.produto_id");
				sql.AppendLine("left join empresa emp on emp.empresa_id = ap.empresa_id");
            }

            // An always-true condition lets every optional filter below start with "and" whichever
            // of them are present.
            sql.AppendLine("where 1 = 1");

            if (empresa?.Id > 0)
            {
                // Products with no company are shared and stay visible for every company, next to
                // those of the requested company.
                sql.AppendLine($"and (produto.empresa_id is null or produto.empresa_id = @empresa_id)");
            }

            if (tipo.HasValue)
            {
                sql.AppendLine("and produto.produto_tipoproduto = @produto_tipoproduto");
            }

            // A null or empty status array applies no status filter.
            if (status?.Length > 0)
            {
                List<int> estados = status.Cast<int>().ToList();
                // The numeric values are written straight into the SQL text instead of bound
                // parameters. For example, statuses whose values are 1 and 3 give "in (1,3)".
                sql.AppendLine($"and produto.produto_status in ({string.Join(",", estados)})");
            }

            // The same nome text is used as an ilike pattern for the name and as an exact barcode
            // value, so the caller supplies any % wildcards.
            if (!Funcoes.IsNull(nome))
            {
                // Strips % and checks whether what remains is unchanged by Funcoes.OnlyNumber. For
                // example, "%123%" becomes "123", which also searches produto_id = 123, while
                // "%tinta%" does not.
                if (Funcoes.OnlyNumber(nome.Replace("%", string.Empty), false, false) == nome.Replace("%", string.Empty))
                {
                    // The id comparison uses the digits written into the SQL text; the name and
                    // barcode comparisons use the bound @produto_nome.
                    sql.AppendLine($"and (f_unaccent(produto.produto_nome) ilike f_unaccent(@produto_nome) or produto.produto_id = {nome.Replace("%", string.Empty)} or produto.produto_barras = f_unaccent(@produto_nome))");
                }else
                {
                    // Non-numeric text only matches by name or barcode.
                    sql.AppendLine($"and (f_unaccent(produto.produto_nome) ilike f_unaccent(@produto_nome) or produto.produto_barras = f_unaccent(@produto_nome))");
                }
            }

            if (departamento?.Id > 0)
            {
                sql.AppendLine("and produto.departamento_id = @departamento_id");
            }
            if (grupo?.Id > 0)
            {
                sql.AppendLine("and produto.grupoproduto_id = @grupoproduto_id");
            }
            if (marca?.Id > 0)
            {
                sql.AppendLine("and produto.marca_id = @marca_id");
            }
            if (similaridade?.Id > 0)
            {
                sql.AppendLine("and produto.similaridade_id = @similaridade_id");
            }
            if (fornecedor?.Id > 0)
            {
                // exists with a correlated subquery keeps each product once even when it has
                // several rows for that supplier.
                sql.AppendLine("and exists(select 1 from produtofornecedor where produtofornecedor.produto_id = produto.produto_id and produtofornecedor.pessoa_id = @pessoa_id limit 1)");
            }
            if (somenteComSaldo)
            {
                // Available balance means stock above the reserved quantity; for example stock 10
                // with 10 reserved is excluded, 10 with 8 reserved is kept.
                sql.AppendLine("and produto.produto_estoque > produto.produto_estoque_reservado");
            }
            if (somenteComEstoque)
            {
                sql.AppendLine("and produto.produto_estoque > 0");
            }
            // Hides products whose shw type is SimTinta, using the enum's numeric value in the SQL
            // text.
            if (ocultartintas)
            {
                sql.AppendLine($"and produto.produto_shw_tipo != {Convert.ToInt32(ProdutoTipoSherwinWilliams.SimTinta)}");
            }
            if (isEstoque.HasValue)
            {
                sql.AppendLine($"and produto.produto_isestoque = {(isEstoque.Value ? 1 : 0)}");
            }
            if (usaEtiqueta.HasValue)
            {
                sql.AppendLine($"and produto.produto_usaetiqueta = {(usaEtiqueta.Value ? 1 : 0)}");
            }
            if (isAmostra.HasValue)
            {
                sql.AppendLine($"and produto.produto_isamostra = {(isAmostra.Value ? 1 : 0)}");
            }
            if (hasVendas.HasValue)
            {
                // With hasVendas true the product id must appear in vendaitem; with false, "not
                // in" keeps only products that never appear there.
                sql.AppendLine($"and produto.produto_id {(hasVendas.Value ? string.Empty : "not")} in (select distinct(vendaitem.produto_id) from vendaitem)");
            }

            // Needed because of json_agg: every selected column must be grouped or aggregated.
            // Grouping by produto.produto_id lets PostgreSQL accept produto.* when that column is
            // the table's primary key.
            if (carga == CargaBusca.Grade)
            {
                sql.AppendLine("group by produto.produto_id,marca.marca_nome,departamento.departamento_nome, unidademedida.unidademedida_sigla,grupoproduto.grupoproduto_nome, subgrupoproduto.subgrupoproduto_nome, similaridade.similaridade_nome");
            }

            // Ordering comes after where and group by, as SQL requires, so it is always appended
            // last.
            sql.AppendLine("order by produto.produto_nome");

            List<Produto> returnValue = new List<Produto>();
            // Bound parameters are added only for filters that appear in the SQL above with an @
            // placeholder.
            using (NpgsqlCommand command = _Conexao.GetCommand(sql.ToString()))
            {
                if (empresa?.Id > 0)
                {
                    command.Parameters.AddWithValue("empresa_id", NpgsqlTypes.NpgsqlDbType.Integer, empresa.Id);
                }
                if (tipo.HasValue)
                {
                    command.Parameters.AddWithValue("produto_tipoproduto", NpgsqlTypes.NpgsqlDbType.Smallint, Convert.ToInt32(tipo.Value));
                }
                // nome is bound unchanged, with its % characters, for both the ilike and the
                // barcode comparison.
                if (!Funcoes.IsNull(nome))
                {
                    command.Parameters.AddWithValue("produto_nome", NpgsqlTypes.NpgsqlDbType.Varchar, nome);
                }
                if (departamento?.Id > 0)
                {
                    command.Parameters.AddWithValue("departamento_id", NpgsqlTypes.NpgsqlDbType.Integer, departamento.Id);
                }
                if (grupo?.Id > 0)
                {
                    command.Parameters.AddWithValue("grupoproduto_id", NpgsqlTypes.NpgsqlDbType.Integer, grupo.Id);
                }
                if (marca?.Id > 0)
                {
                    command.Parameters.AddWithValue("marca_id", NpgsqlTypes.NpgsqlDbType.Integer, marca.Id);
                }
                if (fornecedor?.Id > 0)
                {
                    command.Parameters.AddWithValue("pessoa_id", NpgsqlTypes.NpgsqlDbType.Bigint, fornecedor.Id);
                }
                if (similaridade?.Id > 0)
                {
                    command.Parameters.AddWithValue("similaridade_id", NpgsqlTypes.NpgsqlDbType.Integer, similaridade.Id);
                }
                if (usaEtiqueta.HasValue)
                {
                    command.Parameters.AddWithValue("produto_usaetiqueta", NpgsqlTypes.NpgsqlDbType.Smallint, usaEtiqueta.Value ? 1 : 0);
                }
                if (isAmostra.HasValue)
                {
                    command.Parameters.AddWithValue("produto_isamostra", NpgsqlTypes.NpgsqlDbType.Smallint, isAmostra.Value ? 1 : 0);
                }

                // Each row is mapped as it is read; nothing is returned until the reader is done.
                using (NpgsqlDataReader leitor = _Conexao.ExecuteReader(command))
                {
                    while (leitor.Read())
                    {
                        // DataReaderToClass creates the related objects holding only their ids;
                        // the grid branch below fills in their names.
                        Produto produto = DataReaderToClass(leitor);
                        if (carga == CargaBusca.Grade)
                        {
                            // Brand, subgroup and similarity may be null after DataReaderToClass,
                            // so their names are only set when the object exists.
                            if (produto.Marca?.Id > 0)
                            {
                                produto.Marca.Nome = leitor["marca_nome"].ToString();
                            }
                            // Department, group and unit are always created by DataReaderToClass,
                            // so no check is needed.
                            produto.Departamento.Nome = leitor["departamento_nome"].ToString();
                            produto.GrupoProduto.Nome = leitor["grupoproduto_nome"].ToString();
                            produto.UnidadeMedida.Sigla = leitor["unidademedida_sigla"].ToString();
                            if (produto.SubGrupoProduto?.Id > 0)
                            {
                                produto.SubGrupoProduto.Nome = leitor["subgrupoproduto_nome"].ToString();
                            }
                            if (produto.Similaridade?.Id > 0)
                            {
                                produto.Similaridade.Nome = leitor["similaridade_nome"].ToString();
                            }
                            // A product with no sample rows has NULL here because of the FILTER in
                            // json_agg, and is skipped.
                            if (leitor["empresas_produto_amostra"] != DBNull.Value)
                            {
                                // The JSON text is deserialized into DTOs; System.Text.Json
                                // matches names case-sensitively by default, so the JSON keys and
                                // the DTO property names must stay identical.
                                foreach (EmpresaAmostraDTO empresa_obj in JsonSerializer.Deserialize<List<EmpresaAmostraDTO>>(leitor["empresas_produto_amostra"].ToString()))
                                {
                                    // The numeric flags become bool by comparing with 1; any other
                                    // value, such as 0, gives false.
                                    produto.EmpresasAmostra.Add(new EmpresaProdutoAmostra
                                    {
                                        Empresa = new Empresa
                                        {
                                            Id = empresa_obj.empresaId,
                                            NomeFantasia = empresa_obj.empresaFantasia
                                        },
                                        QuantidadeFaltante = empresa_obj.quantidadeFaltante,
                                        IsEmFalta = empresa_obj.isEmFalta == 1,
                                        IsLivro = empresa_obj.isLivro == 1,
                                        IsShowRoom = empresa_obj.isShowroom == 1,
                                        IsAmostra = empresa_obj.isAmostra == 1
                                    });
                                }
                            }
                        }

                        returnValue.Add(produto);
                    }
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Turns the current reader row into a Produto. Every column is read by name, so the query
        /// must return all of them; the selects above use select * or produto.* for that. Each
        /// value is read as text and parsed, and a DBNull reads as an empty string. A NULL in a
        /// column without an IsNull check therefore makes the parse throw.
        /// </summary>
        internal Produto DataReaderToClass(DbDataReader reader)
        {
            // decimal values are printed and parsed with the same current culture, so the text
            // round-trip keeps them. Optional references and nullable fields are tested with
            // Funcoes.IsNull on that text and become null. The shw strings, by contrast, keep an
            // empty string.
            Produto produto = new Produto
            {
                Id = long.Parse(reader["produto_id"].ToString()),
                IdEmpresa = Funcoes.IsNull(reader["empresa_id"].ToString()) ? (int?)null : int.Parse(reader["empresa_id"].ToString()),
                Status = (StatusProduto)(short.Parse(reader["produto_status"].ToString())),
                Nome = reader["produto_nome"].ToString(),
                NomeReduzido = reader["produto_nomereduzido"].ToString(),
                UnidadeMedida = new UnidadeMedida
                {
                    Id = int.Parse(reader["unidademedida_id"].ToString())
                },
                Departamento = new Departamento
                {
                    Id = int.Parse(reader["departamento_id"].ToString())
                },
                Similaridade = Funcoes.IsNull(reader["similaridade_id"].ToString()) ? null : new Similaridade
                {
                    Id = int.Parse(reader["similaridade_id"].ToString())
                },
                GrupoProduto = new GrupoProduto
                {
                    Id = int.Parse(reader["grupoproduto_id"].ToString())
                },
                SubGrupoProduto = Funcoes.IsNull(reader["subgrupoproduto_id"].ToString()) ? null : new SubGrupoProduto
                {
                    Id = int.Parse(reader["subgrupoproduto_id"].ToString())
                },
                Marca = Funcoes.IsNull(reader["marca_id"].ToString()) ? null : new Marca
                {
                    Id = int.Parse(reader["marca_id"].ToString())
                },
                Barras = reader["produto_barras"].ToString(),
                Referencia = reader["produto_referencia"].ToString(),
                TipoProduto = (TipoProduto)(short.Parse(reader["produto_tipoproduto"].ToString())),
                MultiploVenda = decimal.Parse(reader["produto_multiplovenda"].ToString()),
                PesoUnitario = decimal.Parse(reader["produto_pesounitario"].ToString()),
                PossuiLote = short.Parse(reader["produto_possuilote"].ToString()) == 1,
                Observacao = reader["produto_observacao"].ToString(),
                CustoPrecoCompra = decimal.Parse(reader["produto_custo_precocompra"].ToString()),
                CustoAcrescimoFinanceiro = decimal.Parse(reader["produto_custo_acrescimofinanceiro"].ToString()),
                CustoDesconto01 = decimal.Parse(reader["produto_custo_desconto01"].ToString()),
                CustoDesconto02 = decimal.Parse(reader["produto_custo_desconto02"].ToString()),
                CustoDesconto03 = decimal.Parse(reader["produto_custo_desconto03"].ToString()),
                CustoDesconto04 = decimal.Parse(reader["produto_custo_desconto04"].ToString()),
                CustoDesconto05 = decimal.Parse(reader["produto_custo_desconto05"].ToString()),
                CustoDesconto06 = decimal.Parse(reader["produto_custo_desconto06"].ToString()),
                CustoPorcentagemCompra = decimal.Parse(reader["produto_custo_porcentagemcompra"].ToString()),
                CustoDescontoDiferenciado = decimal.Parse(reader["produto_custo_descontodiferenciado"].ToString()),
                CustoIpiAliquota = decimal.Parse(reader["produto_custo_ipi"].ToString()),
                CustoIcmsStAliquota = decimal.Parse(reader["produto_custo_icmsst"].ToString()),
                CustoTipoFrete = (TipoFreteProduto)(short.Parse(reader["produto_custo_tipofrete"].ToString())),
                CustoFrete = decimal.Parse(reader["produto_custo_frete"].ToString()),
                CustoFinal = decimal.Parse(reader["produto_custo_final"].ToString()),
                CustoMedio = decimal.Parse(reader["produto_custo_medio"].ToString()),
                MargemBruta = decimal.Parse(reader["produto_margem_bruta"].ToString()),
                MargemMarkup = decimal.Parse(reader["produto_margem_markup"].ToString()),
                VendaValor = decimal.Parse(reader["produto_venda_valor"].ToString()),
                MultiploDescontoQuantidade = decimal.Parse(reader["produto_multiplodesconto"].ToString()),
                MultiploDescontoCustoBase = decimal.Parse(reader["produto_multiplodesconto_custobase"].ToString()),
                MultiploDescontoCustoFinal = decimal.Parse(reader["produto_multiplodesconto_custofinal"].ToString()),
                MultiploDescontoManterMargem = short.Parse(reader["produto_multiplodesconto_mantermargem"].ToString()) == 1,
                MultiploDescontoMargemBruta = decimal.Parse(reader["produto_multiplodesconto_margembruta"].ToString()),
                MultiploDescontoMargemMarkup = decimal.Parse(reader["produto_multiplodesconto_margemmarkup"].ToString()),
                MultiploDescontoVendaValor = decimal.Parse(reader["produto_multiplodesconto_vendavalor"].ToString()),
                ComissaoAliquota = decimal.Parse(reader["produto_venda_comissaoaliquota"].ToString()),
                DescontoMaximo = decimal.Parse(reader["produto_desconto_maximo"].ToString()),

                OrigemMercadoria = (OrigemMercadoriaNF)(short.Parse(reader["produto_origemmercadoria"].ToString())),
                Ncm = reader["produto_ncm"].ToString(),
                Cest = reader["produto_cest"].ToString(),
                BeneficioFiscal = reader["produto_beneficiofiscal"].ToString(),
                CnpjFabricante = reader["produto_cnpjfabricante"].ToString(),
                TabelaFiscal = new TabelaFiscal
                {
                    Id = int.Parse(reader["tabelafiscal_id"].ToString())
                },

                SherwinTipo = (ProdutoTipoSherwinWilliams)(short.Parse(reader["produto_shw_tipo"].ToString())),
                SherwinProduto = reader["produto_shw_produto"].ToString(),
                SherwinBase = reader["produto_shw_base"].ToString(),
                SherwinEmbalagem = reader["produto_shw_embalagem"].ToString(),
                SherwinCorante = reader["produto_shw_corante"].ToString(),
                SherwinCoranteMls = Funcoes.IsNull(reader["produto_shw_corantemls"].ToString()) ? (decimal?)null : decimal.Parse(reader["produto_shw_corantemls"].ToString()),
                SherwinFormula = Funcoes.IsNull(reader["shwformula_id"].ToString()) ? null : new SherwinWilliamsFormula
                {
                    Id = int.Parse(reader["shwformula_id"].ToString())
                },

                Estoque = decimal.Parse(reader["produto_estoque"].ToString()),
                EstoqueReservado = decimal.Parse(reader["produto_estoque_reservado"].ToString()),
                Altura = decimal.Parse(reader["produto_altura"].ToString()),
                Largura = decimal.Parse(reader["produto_largura"].ToString()),
                Comprimento = decimal.Parse(reader["produto_comprimento"].ToString()),
                Peso = decimal.Parse(reader["produto_peso"].ToString()),
                IsStDiferenciado = short.Parse(reader["produto_isstdiferenciado"].ToString()) == 1,
                EstoqueMinimo = decimal.Parse(reader["produto_estoqueminimo"].ToString()),
                IsEstoque = short.Parse(reader["produto_isestoque"].ToString()) == 1,
                UsaEtiqueta = short.Parse(reader["produto_usaetiqueta"].ToString()) == 1,
                IsAmostra = short.Parse(reader["produto_isamostra"].ToString()) == 1,
                EtiquetaMarca = Funcoes.IsNull(reader["produto_etiqueta_marca"].ToString()) ? null : reader["produto_etiqueta_marca"].ToString(),
                EtiquetaNome = Funcoes.IsNull(reader["produto_etiqueta_nome"].ToString()) ? null : reader["produto_etiqueta_nome"].ToString(),
                DescricaoPromocao = Funcoes.IsNull(reader["produto_descricaopromocao"].ToString()) ? null : reader["produto_descricaopromocao"].ToString()
            };
            // Related objects hold only their ids; names are filled only by the grid branch of
            // Listar.
            return produto;
        }

        /// <summary>
        /// Shape of one element of the empresas_produto_amostra JSON array produced by Listar; used
        /// only to deserialize it.
        /// </summary>
        private class EmpresaAmostraDTO
        {
            /// <summary>
            /// Property names match the json_build_object keys exactly, so renaming either side
            /// breaks deserialization.
            /// </summary>
            public int empresaId { get; set; }
            public string empresaFantasia { get; set; }
            /// <summary>
            /// The flags arrive as numbers in the JSON, so they are typed int here and turned into
            /// bool by Listar.
            /// </summary>
            public int isEmFalta { get; set; }
            public int isLivro { get; set; }
            public int isShowroom { get; set; }
            public int isAmostra { get; set; }
            public decimal quantidadeFaltante { get; set; }

            /// <summary>
            /// A public parameterless constructor lets System.Text.Json create the object before
            /// setting its properties.
            /// </summary>
            public EmpresaAmostraDTO()
            {
                
            }
        }
    }
}
