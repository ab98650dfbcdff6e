/*
 * Reads and writes dfe_item rows in PostgreSQL through the connection inherited from ClasseAdoPg.
 * A full save passes every column to the stored procedure sp_dfe_item and reads the row id back
 * from an output parameter. A narrower update, a delete and several selects use inline
 * parameterized SQL. Every select hands each row to DataReaderToClass, which fills Dfe and Produto
 * with only their Id. Listar can also join product, ICMS, IPI and DFe columns and maps them from
 * the same reader row with the sibling ADO classes.
 */
using System.Collections.Generic;
using System.Data;
using System.Text;
using Npgsql;
using NpgsqlTypes;
using Lorlaren.Core.Model;
using Lorlaren.Tools;

namespace Lorlaren.Core.Dal.Ado.Postgresql
{
    internal sealed class DfeItemAdoPg : ClasseAdoPg, IDfeItemAdo
    {
        public DfeItemAdoPg(Conexao conexao) : base(conexao)
        {
        }

        /// <summary>
        /// Sends every column of the item to sp_dfe_item and writes the id the procedure reports
        /// back into item.Id. item.Dfe and item.Produto must be set, because their Id values are
        /// read without a null check.
        /// </summary>
        public void Salvar(DfeItem item)
        {
            using var cmd = _Conexao.GetCommand("sp_dfe_item");
            
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.AddWithValue("_dfeitem_id", NpgsqlDbType.Bigint, item.Id);
            cmd.Parameters.AddWithValue("_dfe_id", NpgsqlDbType.Bigint, item.Dfe.Id);
            cmd.Parameters.AddWithValue("_produto_id", NpgsqlDbType.Bigint, item.Produto.Id);
            // Flags are stored as smallint 1 or 0. Anything other than true becomes 0, including
            // null if the property is nullable. IndicadorEscala and IsBemMovelUsado below use the
            // same mapping.
            cmd.Parameters.AddWithValue("_dfeitem_autocalcularimpostos", NpgsqlDbType.Smallint, item.AutoCalcularImpostos == true ? 1 : 0);
            cmd.Parameters.AddWithValue("_dfeitem_numeroitem", NpgsqlDbType.Integer, item.NumeroItem);
            cmd.Parameters.AddWithValue("_dfeitem_produtocodigo", NpgsqlDbType.Varchar, item.ProdutoCodigo);
            cmd.Parameters.AddWithValue("_dfeitem_produtodescricao", NpgsqlDbType.Varchar, item.ProdutoDescricao);
            cmd.Parameters.AddWithValue("_dfeitem_produtoadicionais", NpgsqlDbType.Varchar, item.ProdutoAdicionais);
            cmd.Parameters.AddWithValue("_dfeitem_cean", NpgsqlDbType.Varchar, item.CEan);
            cmd.Parameters.AddWithValue("_dfeitem_ncm", NpgsqlDbType.Varchar, item.Ncm);
            cmd.Parameters.AddWithValue("_dfeitem_cest", NpgsqlDbType.Varchar, item.Cest);
            cmd.Parameters.AddWithValue("_dfeitem_unidademedida", NpgsqlDbType.Varchar, item.UnidadeMedida);
            cmd.Parameters.AddWithValue("_dfeitem_cfop", NpgsqlDbType.Integer, item.Cfop);
            cmd.Parameters.AddWithValue("_dfeitem_tributosvalor", NpgsqlDbType.Numeric, item.TributosValor);
            cmd.Parameters.AddWithValue("_dfeitem_quantidade", NpgsqlDbType.Numeric, item.Quantidade);
            cmd.Parameters.AddWithValue("_dfeitem_valorunitario", NpgsqlDbType.Numeric, item.ValorUnitario);
            cmd.Parameters.AddWithValue("_dfeitem_frete", NpgsqlDbType.Numeric, item.FreteValor);
            cmd.Parameters.AddWithValue("_dfeitem_seguro", NpgsqlDbType.Numeric, item.SeguroValor);
            cmd.Parameters.AddWithValue("_dfeitem_desconto", NpgsqlDbType.Numeric, item.DescontoValor);
            cmd.Parameters.AddWithValue("_dfeitem_outrasdespesas", NpgsqlDbType.Numeric, item.OutrasDespesasValor);
            cmd.Parameters.AddWithValue("_dfeitem_comprapedidonumero", NpgsqlDbType.Varchar, item.CompraPedidoNumero);
            cmd.Parameters.AddWithValue("_dfeitem_comprapedidoitem", NpgsqlDbType.Varchar, item.CompraPedidoItem);
            cmd.Parameters.AddWithValue("_dfeitem_indicadorescala", NpgsqlDbType.Smallint, item.IndicadorEscala == true ? 1 : 0);
            // When IsNotNull rejects an optional text field, DBNull is sent so the column gets SQL
            // NULL. Recopi below makes the same choice with the IsNull check written the other way
            // round.
            cmd.Parameters.AddWithValue("_dfeitem_cnpjfabricante", NpgsqlDbType.Varchar, item.CnpjFabricante.IsNotNull() ? item.CnpjFabricante : System.DBNull.Value);
            cmd.Parameters.AddWithValue("_dfeitem_codigobeneficio", NpgsqlDbType.Varchar, item.CodigoBeneficio.IsNotNull() ? item.CodigoBeneficio : System.DBNull.Value);
            cmd.Parameters.AddWithValue("_dfeitem_extipi", NpgsqlDbType.Varchar, item.ExTIpi.IsNotNull() ? item.ExTIpi : System.DBNull.Value);
            cmd.Parameters.AddWithValue("_dfeitem_nve", NpgsqlDbType.Varchar, item.NveProxy.IsNotNull() ? item.NveProxy : System.DBNull.Value);
            cmd.Parameters.AddWithValue("_dfeitem_numerofci", NpgsqlDbType.Varchar, item.NumeroFci.IsNotNull() ? item.NumeroFci : System.DBNull.Value);
            // The DfeProdutoEspecifico enum is stored as its underlying number, which
            // DataReaderToClass casts back.
            cmd.Parameters.AddWithValue("_dfeitem_produtoespecifico", NpgsqlDbType.Smallint, System.Convert.ToInt32(item.ProdutoEspecifico));
            cmd.Parameters.AddWithValue("_dfeitem_recopi", NpgsqlDbType.Varchar, item.Recopi.IsNull() ? System.DBNull.Value : item.Recopi);
            cmd.Parameters.AddWithValue("_dfeitem_referenciachaveacesso", NpgsqlDbType.Varchar, item.ReferenciaChaveAcesso.IsNotNull() ? item.ReferenciaChaveAcesso : System.DBNull.Value);
            // An absent ReferenciaNumeroItem is sent as NULL rather than 0.
            cmd.Parameters.AddWithValue("_dfeitem_referencianumeroitem", NpgsqlDbType.Integer, item.ReferenciaNumeroItem.HasValue ? item.ReferenciaNumeroItem.Value : System.DBNull.Value);
            cmd.Parameters.AddWithValue("_dfeitem_isbemmovelusado", NpgsqlDbType.Smallint, item.IsBemMovelUsado == true ? 1 : 0);
            // _id is declared output only; its value is read after Execute returns.
            cmd.Parameters.Add("_id", NpgsqlDbType.Bigint);
            cmd.Parameters["_id"].Direction = ParameterDirection.Output;
            
            _Conexao.Execute(cmd);
            
            // The output value is turned into text and converted with StrToLongDef, with the
            // current item.Id passed as its second argument.
            item.Id = cmd.Parameters["_id"].Value.ToString().StrToLongDef(item.Id);
        }

        /// <summary>
        /// Rewrites only the item number, tax total and CEST of the row whose id matches item.Id
        /// and leaves every other column as it was. An id with no row updates nothing and raises no
        /// error.
        /// </summary>
        public void SalvarAjusteEmissao(DfeItem item)
        {
            var sql = new StringBuilder();
            sql.AppendLine("update dfe_item set");
            sql.AppendLine("	dfeitem_numeroitem = @dfeitem_numeroitem,");
            sql.AppendLine("    dfeitem_tributosvalor = @dfeitem_tributosvalor,");
            sql.AppendLine("    dfeitem_cest = @dfeitem_cest");
            sql.AppendLine("where dfeitem_id = @dfeitem_id;");

            using var cmd = _Conexao.GetCommand(sql.ToString());

            cmd.Parameters.AddWithValue("dfeitem_numeroitem", NpgsqlDbType.Integer, item.NumeroItem);
            cmd.Parameters.AddWithValue("dfeitem_tributosvalor", NpgsqlDbType.Numeric, item.TributosValor);
            cmd.Parameters.AddWithValue("dfeitem_cest", NpgsqlDbType.Varchar, item.Cest);
            cmd.Parameters.AddWithValue("dfeitem_id", NpgsqlDbType.Bigint, item.Id);

            _Conexao.Execute(cmd);
        }
        
        /// <summary>
        /// Deletes one item row by primary key; an unknown id removes nothing.
        /// </summary>
        public void Excluir(long id)
        {
            using var cmd = _Conexao.GetCommand("delete from dfe_item where dfeitem_id = @dfeitem_id");
            
            cmd.Parameters.AddWithValue("dfeitem_id", NpgsqlDbType.Bigint, id);
            
            _Conexao.Execute(cmd);
        }

        /// <summary>
        /// Returns the newest item for the product by dfe_datahoraemissao, taken from documents
        /// with dfe_isemissaopropria = 0 that have at least one dfe_entrada_estoque row. Only
        /// dfe_item columns are selected, so DataReaderToClass sees the same shape as in Carregar.
        /// Returns null when no row qualifies, and produto must not be null.
        /// </summary>
        public DfeItem UltimaCompra(Produto produto)
        {
            var sql = new StringBuilder();
            sql.AppendLine("select dfe_item.* from dfe_item");
            sql.AppendLine("inner join dfe on dfe.dfe_id = dfe_item.dfe_id");
            sql.AppendLine("where dfe.dfe_isemissaopropria = 0 and exists (select from dfe_entrada_estoque where dfe_id = dfe.dfe_id)");
            sql.AppendLine("and dfe_item.produto_id = @produto_id");
            sql.AppendLine("order by dfe.dfe_datahoraemissao desc limit 1");
            
            using var cmd = _Conexao.GetCommand(sql.ToString());
            
            cmd.Parameters.AddWithValue("produto_id", NpgsqlDbType.Bigint, produto.Id);

            using var reader = _Conexao.ExecuteReader(cmd);
            
            if (reader.Read())
                return DataReaderToClass(reader);

            return null;
        }
        
        /// <summary>
        /// Loads a single item by primary key, or null when no row matches.
        /// </summary>
        public DfeItem Carregar(long id)
        {
            using var cmd = _Conexao.GetCommand("select * from dfe_item where dfeitem_id = @dfeitem_id");
            
            cmd.Parameters.AddWithValue("dfeitem_id", NpgsqlDbType.Bigint, id);

            using var reader = _Conexao.ExecuteReader(cmd);
            
            if (reader.Read())
                return DataReaderToClass(reader);

            return null;
        }

        /// <summary>
        /// Builds the select piece by piece. Each filter clause is appended only when its argument
        /// is set, and the same conditions decide which parameters are bound, so a clause and its
        /// parameter must be changed together. A null dfe or produto, or an Id of 0 or less, means
        /// no filter on that column.
        /// </summary>
        public List<DfeItem> Listar(Dfe dfe, bool? isEmissaoPropria, Produto produto, bool dadosnota, CargaBusca carga)
        {
            var sql = new StringBuilder();
            sql.AppendLine("select dfe_item.*");
            if (dadosnota) sql.AppendLine(", dfe.*");
            sql.AppendLine("from dfe_item");
            // The grade load discards the plain select and starts over with the product name and
            // tax columns. produto is an inner join, so items without a matching product row drop
            // out, while the icms, ipi and ibscbs rows are optional left joins.
            if (carga == CargaBusca.Grade)
            {
                sql.Clear();
                sql.AppendLine("select dfe_item.*, produto.produto_nome, icms.*, ipi.*, ibscbs.*");
                if (dadosnota) sql.AppendLine(", dfe.*");
                sql.AppendLine("from dfe_item");
                sql.AppendLine("inner join produto on produto.produto_id = dfe_item.produto_id");
                sql.AppendLine("left join dfe_item_icms icms on icms.dfeitem_id = dfe_item.dfeitem_id");
                sql.AppendLine("left join dfe_item_ibscbs ibscbs on ibscbs.dfeitem_id = dfe_item.dfeitem_id");
                sql.AppendLine("left join dfe_item_ipi ipi on ipi.dfeitem_id = dfe_item.dfeitem_id");
            }
            // dfe is joined when its columns are wanted or when the emission filter needs
            // dfe_isemissaopropria. Example: dfe.Id = 5, isEmissaoPropria = true, dadosnota false
            // and a non-grade load give "from dfe_item inner join dfe ... where 1 = 1 and
            // dfe_item.dfe_id = @dfe_id and dfe.dfe_isemissaopropria = @dfe_isemissaopropria",
            // with the parameters bound to 5 and 1.
            if (dadosnota || isEmissaoPropria.HasValue) sql.AppendLine("inner join dfe on dfe.dfe_id = dfe_item.dfe_id");
            // "where 1 = 1" lets every optional filter begin with "and", whichever of them are
            // present.
            sql.AppendLine("where 1 = 1");
            if (dfe?.Id > 0) sql.AppendLine("and dfe_item.dfe_id = @dfe_id");
            if (produto?.Id > 0) sql.AppendLine("and dfe_item.produto_id = @produto_id");
            if (isEmissaoPropria.HasValue) sql.AppendLine("and dfe.dfe_isemissaopropria = @dfe_isemissaopropria");

            var lista = new List<DfeItem>();
            
            using var cmd = _Conexao.GetCommand(sql.ToString());

            if (dfe?.Id > 0)
                cmd.Parameters.AddWithValue("dfe_id", NpgsqlDbType.Bigint, dfe.Id);

            if (produto?.Id > 0)
                cmd.Parameters.AddWithValue("produto_id", NpgsqlDbType.Bigint, produto.Id);

            if (isEmissaoPropria.HasValue)
                cmd.Parameters.AddWithValue("dfe_isemissaopropria", NpgsqlDbType.Smallint, isEmissaoPropria.Value ? 1 : 0);

            using (var reader = _Conexao.ExecuteReader(cmd))
            {
                while (reader.Read())
                {
                    var item = DataReaderToClass(reader);
                    // For the grade load the extra columns on the same row are mapped too: the
                    // product name goes into the Produto stub, and the ICMS columns go through
                    // DfeItemIcmsAdoPg's own mapper.
                    if (carga == CargaBusca.Grade)
                    {
                        item.Produto.Nome = reader["produto_nome"].ToString();
                        item.Icms = new DfeItemIcmsAdoPg(_ConexaoOrigem).DataReaderToClass(reader);
                        // With no IPI row the left join gives DBNull, whose text is empty. Ipi is
                        // mapped only when IsNotNull accepts the text of dfeitemipi_valor.
                        if (reader["dfeitemipi_valor"].ToString().IsNotNull())
                            item.Ipi = new DfeItemIpiAdoPg(_ConexaoOrigem).DataReaderToClass(reader);
                    }
                    // With dadosnota, the Id-only Dfe stub is replaced by the full document mapped
                    // from the dfe columns.
                    if (dadosnota) item.Dfe = new DfeAdoPg(_ConexaoOrigem).DataReaderToClass(reader);
                    lista.Add(item);
                }
            }

            return lista;
        }

        /// <summary>
        /// Maps the current row by reading each column as text and parsing it, so numeric and flag
        /// columns must hold a value, since parsing empty text throws. Nullable text columns come
        /// back as empty strings rather than null, because DBNull converts to an empty string.
        /// ReferenciaNumeroItem alone stays null when its text IsNull.
        /// </summary>
        private DfeItem DataReaderToClass(NpgsqlDataReader reader)
        {
            var entidade = new DfeItem
                { 
                    Id = long.Parse(reader["dfeitem_id"].ToString()),
                    Dfe = new Dfe { Id = long.Parse(reader["dfe_id"].ToString()) },
                    Produto = new Produto { Id = long.Parse(reader["produto_id"].ToString()) },
                    AutoCalcularImpostos = short.Parse(reader["dfeitem_autocalcularimpostos"].ToString()) == 1,
                    NumeroItem = int.Parse(reader["dfeitem_numeroitem"].ToString()),
                    ProdutoCodigo = reader["dfeitem_produtocodigo"].ToString(),
                    ProdutoDescricao = reader["dfeitem_produtodescricao"].ToString(),
                    ProdutoAdicionais = reader["dfeitem_produtoadicionais"].ToString(),
                    CEan = reader["dfeitem_cean"].ToString(),
                    Ncm = reader["dfeitem_ncm"].ToString(),
                    Cest = reader["dfeitem_cest"].ToString(),
                    UnidadeMedida = reader["dfeitem_unidademedida"].ToString(),
                    Cfop = int.Parse(reader["dfeitem_cfop"].ToString()),
                    TributosValor = decimal.Parse(reader["dfeitem_tributosvalor"].ToString()),
                    Quantidade = decimal.Parse(reader["dfeitem_quantidade"].ToString()),
                    ValorUnitario = decimal.Parse(reader["dfeitem_valorunitario"].ToString()),
                    FreteValor = decimal.Parse(reader["dfeitem_frete"].ToString()),
                    SeguroValor = decimal.Parse(reader["dfeitem_seguro"].ToString()),
                    DescontoValor = decimal.Parse(reader["dfeitem_desconto"].ToString()),
                    OutrasDespesasValor = decimal.Parse(reader["dfeitem_outrasdespesas"].ToString()),
                    CompraPedidoNumero = reader["dfeitem_comprapedidonumero"].ToString(),
                    CompraPedidoItem = reader["dfeitem_comprapedidoitem"].ToString(),
                    IndicadorEscala = int.Parse(reader["dfeitem_indicadorescala"].ToString()) == 1,
                    CnpjFabricante = reader["dfeitem_cnpjfabricante"].ToString(),
                    CodigoBeneficio = reader["dfeitem_codigobeneficio"].ToString(),
                    ExTIpi = reader["dfeitem_extipi"].ToString(),
                    NveProxy = reader["dfeitem_nve"].ToString(), 
                    NumeroFci = reader["dfeitem_numerofci"].ToString(),
                    ProdutoEspecifico = (DfeProdutoEspecifico)int.Parse(reader["dfeitem_produtoespecifico"].ToString()),
                    Recopi = reader["dfeitem_recopi"].ToString(),
                    ReferenciaChaveAcesso = reader["dfeitem_referenciachaveacesso"].ToString(),
                    ReferenciaNumeroItem = reader["dfeitem_referencianumeroitem"].ToString().IsNull() ? null : int.Parse(reader["dfeitem_referencianumeroitem"].ToString()),
                    IsBemMovelUsado = short.Parse(reader["dfeitem_isbemmovelusado"].ToString()) == 1
            };

            return entidade;
        }
    }
}
