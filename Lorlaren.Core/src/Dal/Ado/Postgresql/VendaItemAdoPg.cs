/*
 * Persists and queries sale items (rows of the vendaitem table) in PostgreSQL, using Npgsql
 * commands obtained from the shared connection held by the base class. Inserts and full updates go
 * through the sp_vendaitem stored procedure. Each narrower change is a small UPDATE keyed by
 * vendaitem_id: cancellation, return, delivery, purchased or attended order quantities, freight
 * cost, or the ignored flag. Reads build their SQL text at run time, adding joins and WHERE
 * clauses only for the filters given. Every row is turned into an object by DataReaderToClass, and
 * the Grade load level adds names and extra columns from joined tables. Booleans are stored as 0/1
 * smallints, and dates are sent as UTC and returned in local time.
 */
using System;
using Npgsql;
using NpgsqlTypes;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using System.Data;
using System.Data.Common;
using System.Text;
using System.Collections.Generic;

namespace Lorlaren.Core.Dal.Ado.Postgresql
{
    /// <summary>
    /// Implementação ADO para VendaItem no PostgreSQL
    /// </summary>
    internal sealed class VendaItemAdoPg : ClasseAdoPg, IVendaItemAdo
    {
        /// <summary>
        /// Passes the connection to the base class, which exposes it as _Conexao; every method here
        /// creates its commands and runs them through that one object.
        /// </summary>
        public VendaItemAdoPg(Conexao conexao) : base(conexao) { }

        /// <summary>
        /// Writes every editable column of the item in one call to the stored procedure, then
        /// copies the key it returns back into item.Id. item.Venda, item.Produto and
        /// item.UnidadeMedida are dereferenced directly, so they must be set; Deposito, Lote and
        /// BaseTinta are optional.
        /// </summary>
        public void Salvar(VendaItem item)
        {
            using (NpgsqlCommand comando = base._Conexao.GetCommand("sp_vendaitem"))
            {
                comando.CommandType = CommandType.StoredProcedure;
                comando.Parameters.AddWithValue("_vendaitem_id", NpgsqlDbType.Bigint, item.Id);
                comando.Parameters.AddWithValue("_empresa_id", NpgsqlDbType.Integer, item.Venda.IdEmpresa);
                comando.Parameters.AddWithValue("_venda_id", NpgsqlDbType.Bigint, item.Venda.Id);
                comando.Parameters.AddWithValue("_produto_id", NpgsqlDbType.Bigint, item.Produto.Id);
                // A missing depot, or one with Id 0 or less, is sent as SQL NULL rather than 0; on
                // the way back DataReaderToClass turns that NULL into a Deposito with Id 0, which
                // is why readers test Id > 0.
                comando.Parameters.AddWithValue("_deposito_id", NpgsqlDbType.Integer, (item.Deposito?.Id > 0) ? (object)item.Deposito.Id : DBNull.Value);
                // Lote values that Funcoes.IsNull accepts are sent as NULL; reading a NULL back
                // later yields an empty string through ToString.
                comando.Parameters.AddWithValue("_vendaitem_lote", NpgsqlDbType.Varchar, (Funcoes.IsNull(item.Lote) ? DBNull.Value : (object)item.Lote));
                comando.Parameters.AddWithValue("_unidademedida_id", NpgsqlDbType.Integer, item.UnidadeMedida.Id);
                comando.Parameters.AddWithValue("_vendaitem_quantidade", NpgsqlDbType.Numeric, item.Quantidade);
                // Flags travel as smallint 1/0, matching the Int16.Parse(...) == 1 checks in
                // DataReaderToClass.
                comando.Parameters.AddWithValue("_vendaitem_isretirada", NpgsqlDbType.Smallint, item.IsRetirada ? 1 : 0);
                comando.Parameters.AddWithValue("_vendaitem_encomenda", NpgsqlDbType.Smallint, item.Encomenda ? 1 : 0);
                comando.Parameters.AddWithValue("_vendaitem_custocadastro", NpgsqlDbType.Numeric, item.CustoCadastro);
                comando.Parameters.AddWithValue("_vendaitem_usarvalormultiplodesconto", NpgsqlDbType.Smallint, item.UsarValorMultiploDesconto ? 1 : 0);
                comando.Parameters.AddWithValue("_vendaitem_cadastrovalorvendapadrao", NpgsqlDbType.Numeric, item.CadastroValorVendaPadrao);
                comando.Parameters.AddWithValue("_vendaitem_cadastromultiplodescontoquantidade", NpgsqlDbType.Numeric, item.CadastroMultiploDescontoQuantidade);
                comando.Parameters.AddWithValue("_vendaitem_cadastromultiplodescontovalorvenda", NpgsqlDbType.Numeric, item.CadastroMultiploDescontoValorVenda);
                comando.Parameters.AddWithValue("_vendaitem_multiploembalagemcadastro", NpgsqlDbType.Numeric, item.MultiploEmbalagemCadastro);
                comando.Parameters.AddWithValue("_vendaitem_valorvendacadastro", NpgsqlDbType.Numeric, item.ValorVendaCadastro);
                comando.Parameters.AddWithValue("_vendaitem_empromocao", NpgsqlDbType.Smallint, item.EmPromocao ? 1 : 0);
                comando.Parameters.AddWithValue("_vendaitem_valorpromocao", NpgsqlDbType.Numeric, item.ValorPromocao);
                comando.Parameters.AddWithValue("_vendaitem_valorvendabase", NpgsqlDbType.Numeric, item.ValorVendaBase);
                comando.Parameters.AddWithValue("_vendaitem_aliquotajuroscondicao", NpgsqlDbType.Numeric, item.AliquotaJurosCondicao);
                comando.Parameters.AddWithValue("_vendaitem_valorcomjuros", NpgsqlDbType.Numeric, item.ValorComJuros);
                comando.Parameters.AddWithValue("_vendaitem_valorunitario", NpgsqlDbType.Numeric, item.ValorUnitario);
                comando.Parameters.AddWithValue("_vendaitem_desconto", NpgsqlDbType.Numeric, item.Desconto);
                comando.Parameters.AddWithValue("_vendaitem_frete", NpgsqlDbType.Numeric, item.Frete);
                comando.Parameters.AddWithValue("_vendaitem_acrescimo", NpgsqlDbType.Numeric, item.Acrescimo);
                comando.Parameters.AddWithValue("_vendaitem_total", NpgsqlDbType.Numeric, item.Total);
                comando.Parameters.AddWithValue("_vendaitem_totalunitario", NpgsqlDbType.Numeric, item.TotalUnitario);
                comando.Parameters.AddWithValue("_vendaitem_produtocomissao", NpgsqlDbType.Numeric, item.ProdutoComissao);
                comando.Parameters.AddWithValue("_vendaitem_observacaocompra", NpgsqlDbType.Varchar, item.ObservacaoCompra);
                comando.Parameters.AddWithValue("_vendaitem_observacaoentrega", NpgsqlDbType.Varchar, item.ObservacaoEntrega);
                comando.Parameters.AddWithValue("_vendaitem_istinta", NpgsqlDbType.Smallint, item.IsTinta ? 1 : 0);
                // Same rule as the depot: the base paint product is sent only when its Id is
                // positive, and DataReaderToClass rebuilds BaseTinta as null from a NULL column.
                comando.Parameters.AddWithValue("_vendaitem_produtobasetinta", NpgsqlDbType.Bigint, item.BaseTinta?.Id > 0 ? (object)item.BaseTinta.Id : DBNull.Value);
                comando.Parameters.AddWithValue("_vendaitem_ambiente", NpgsqlDbType.Varchar, item.Ambiente);
                // Output parameter that the procedure fills with the row's key; it is added
                // without a value and only read after Execute.
                comando.Parameters.Add("_id", NpgsqlDbType.Bigint);
                comando.Parameters["_id"].Direction = ParameterDirection.Output;

                // Runs the procedure through the shared connection; the output parameter holds its
                // value only after this returns.
                _Conexao.Execute(comando);

                // The returned key is parsed from text with the current item.Id as the fallback,
                // so an unparseable _id leaves the item with the Id it already had. Example: if
                // the procedure returns 1234, item.Id becomes 1234.
                item.Id = Funcoes.StrToLongDef(comando.Parameters["_id"].Value.ToString(), item.Id);
            }
        }

        /// <summary>
        /// Deletes the vendaitem row with the given key in a single statement; an id that matches
        /// no row leaves the table unchanged.
        /// </summary>
        public void Excluir(long id)
        {
            using (NpgsqlCommand comando = base._Conexao.GetCommand("delete from vendaitem where vendaitem_id = @vendaitem_id"))
            {
                comando.Parameters.AddWithValue("vendaitem_id", NpgsqlDbType.Bigint, id);
                _Conexao.Execute(comando);
            }
        }

        /// <summary>
        /// Overwrites the cancelled quantity with the value given rather than adding to the stored
        /// one, so callers pass the new total. Only this column changes.
        /// </summary>
        public void AlterarCancelamento(long id, decimal quantidadeCancelada)
        {
            using (NpgsqlCommand comando = base._Conexao.GetCommand("update vendaitem set vendaitem_quantidade_cancelada = @vendaitem_quantidade_cancelada where vendaitem_id = @vendaitem_id"))
            {
                comando.Parameters.AddWithValue("vendaitem_quantidade_cancelada", NpgsqlDbType.Numeric, quantidadeCancelada);
                comando.Parameters.AddWithValue("vendaitem_id", NpgsqlDbType.Bigint, id);
                _Conexao.Execute(comando);
            }
        }

        /// <summary>
        /// Like AlterarCancelamento, stores the returned quantity as an absolute value that
        /// replaces the previous one; ListarDemandaPorProduto subtracts this column from the sold
        /// quantity.
        /// </summary>
        public void AlterarDevolucao(long id, decimal quantidadeDevolvida)
        {
            using (NpgsqlCommand comando = base._Conexao.GetCommand("update vendaitem set vendaitem_quantidade_devolvida = @vendaitem_quantidade_devolvida where vendaitem_id = @vendaitem_id"))
            {
                comando.Parameters.AddWithValue("vendaitem_quantidade_devolvida", NpgsqlDbType.Numeric, quantidadeDevolvida);
                comando.Parameters.AddWithValue("vendaitem_id", NpgsqlDbType.Bigint, id);
                _Conexao.Execute(comando);
            }
        }

        /// <summary>
        /// Replaces vendaitem_encomenda_comprado, the same column AtenderEncomenda writes from
        /// QuantidadeEncomendaComprado, so whichever of the two runs last decides the stored value.
        /// </summary>
        public void AlterarQuantidadeComprada(long id, decimal quantidadeComprada)
        {
            using (NpgsqlCommand comando = base._Conexao.GetCommand("update vendaitem set vendaitem_encomenda_comprado = @vendaitem_encomenda_comprado where vendaitem_id = @vendaitem_id"))
            {
                comando.Parameters.AddWithValue("vendaitem_encomenda_comprado", NpgsqlDbType.Numeric, quantidadeComprada);
                comando.Parameters.AddWithValue("vendaitem_id", NpgsqlDbType.Bigint, id);
                _Conexao.Execute(comando);
            }
        }

        /// <summary>
        /// Records how an ordered item was fulfilled: the depot and lot it came from, the
        /// quantities attended and purchased, and its order cost. All values come from the item and
        /// are written in one UPDATE keyed by item.Id, so the item must already carry its saved
        /// key, as Salvar sets it.
        /// </summary>
        public void AtenderEncomenda(VendaItem item)
        {
            // Built line by line only for readability; every value is bound through a parameter
            // below rather than written into the text.
            StringBuilder sql = new StringBuilder();
            sql.AppendLine("update vendaitem set");
            sql.AppendLine("    deposito_id = @deposito_id,");
            sql.AppendLine("    vendaitem_lote = @vendaitem_lote,");
            sql.AppendLine("    vendaitem_encomenda_atendido = @vendaitem_encomenda_atendido,");
            sql.AppendLine("    vendaitem_encomenda_comprado = @vendaitem_encomenda_comprado,");
            sql.AppendLine("    vendaitem_custoencomenda = @vendaitem_custoencomenda");
            sql.AppendLine("where vendaitem_id = @vendaitem_id");

            using (NpgsqlCommand comando = base._Conexao.GetCommand(sql.ToString()))
            {
                // Depot and lot follow the same NULL rules as in Salvar, so a depot with Id 0 or
                // no depot is written as NULL.
                comando.Parameters.AddWithValue("deposito_id", NpgsqlDbType.Integer, (item.Deposito?.Id > 0) ? (object)item.Deposito.Id : DBNull.Value);
                comando.Parameters.AddWithValue("vendaitem_lote", NpgsqlDbType.Varchar, (Funcoes.IsNotNull(item.Lote) ? (object)item.Lote : DBNull.Value));
                comando.Parameters.AddWithValue("vendaitem_encomenda_atendido", NpgsqlDbType.Numeric, item.QuantidadeEncomendaAtendido);
                comando.Parameters.AddWithValue("vendaitem_encomenda_comprado", NpgsqlDbType.Numeric, item.QuantidadeEncomendaComprado);
                comando.Parameters.AddWithValue("vendaitem_custoencomenda", NpgsqlDbType.Numeric, item.CustoEncomenda);
                comando.Parameters.AddWithValue("vendaitem_id", NpgsqlDbType.Bigint, item.Id);

                _Conexao.Execute(comando);
            }
        }

        /// <summary>
        /// Updates only the freight cost column from item.CustoFrete; DataReaderToClass later reads
        /// that column back into CustoFrete with decimal.Parse.
        /// </summary>
        public void AlterarCustoFrete(VendaItem item)
        {
            using (NpgsqlCommand comando = base._Conexao.GetCommand("update vendaitem set vendaitem_custofrete = @vendaitem_custofrete where vendaitem_id = @vendaitem_id"))
            {
                comando.Parameters.AddWithValue("vendaitem_custofrete", NpgsqlDbType.Numeric, item.CustoFrete);
                comando.Parameters.AddWithValue("vendaitem_id", NpgsqlDbType.Bigint, item.Id);
                _Conexao.Execute(comando);
            }
        }

        /// <summary>
        /// Stores item.QuantidadeEntregue as the delivered total of the row keyed by item.Id; the
        /// value replaces the stored one instead of adding to it.
        /// </summary>
        public void AlterarQuantidadeEntregue(VendaItem item)
        {
            using (NpgsqlCommand comando = base._Conexao.GetCommand("update vendaitem set vendaitem_quantidade_entregue = @vendaitem_quantidade_entregue where vendaitem_id = @vendaitem_id"))
            {
                comando.Parameters.AddWithValue("vendaitem_quantidade_entregue", NpgsqlDbType.Numeric, item.QuantidadeEntregue);
                comando.Parameters.AddWithValue("vendaitem_id", NpgsqlDbType.Bigint, item.Id);
                _Conexao.Execute(comando);
            }
        }

        /// <summary>
        /// Writes the ignored-order flag as 1 or 0; Listar can filter on this column through its
        /// encomendaIgnorada argument.
        /// </summary>
        public void AlterarEncomendaIgnorada(VendaItem item)
        {
            using (NpgsqlCommand comando = base._Conexao.GetCommand("update vendaitem set vendaitem_encomenda_ignorada = @vendaitem_encomenda_ignorada where vendaitem_id = @vendaitem_id"))
            {
                comando.Parameters.AddWithValue("vendaitem_encomenda_ignorada", NpgsqlDbType.Numeric, item.EncomendaIgnorada ? 1 : 0);
                comando.Parameters.AddWithValue("vendaitem_id", NpgsqlDbType.Bigint, item.Id);
                _Conexao.Execute(comando);
            }
        }

        /// <summary>
        /// Loads one item by key and returns null when no row matches. With CargaBusca.Grade the
        /// query joins product, depot and unit of measure to fill their display fields. Any other
        /// load level reads only the vendaitem columns, leaving those objects with just their Ids.
        /// </summary>
        public VendaItem Carregar(long id, CargaBusca carga)
        {
            StringBuilder sql = new StringBuilder();
            // Default query for every load level except Grade, which replaces this text entirely.
            sql.AppendLine("select * from vendaitem vi");

            if (carga == CargaBusca.Grade)
            {
                // The plain select is discarded so the Grade variant can list its joined columns;
                // the shared WHERE clause is appended after this block in both cases.
                sql.Clear();
                sql.AppendLine("select vi.*, p.produto_nome, d.deposito_nome, u.unidademedida_sigla, p.produto_multiplovenda from vendaitem vi");
                sql.AppendLine("inner join produto p on p.produto_id = vi.produto_id");
                // Left join because the depot is optional. Product and unit of measure are inner
                // joins, so under Grade an item whose product or unit row is missing yields null
                // even though the plain load would find it.
                sql.AppendLine("left join deposito d on d.deposito_id = vi.deposito_id");
                sql.AppendLine("inner join unidademedida u on u.unidademedida_id = vi.unidademedida_id");
            }

            sql.AppendLine("where vi.vendaitem_id = @vendaitem_id");

            using (NpgsqlCommand comando = base._Conexao.GetCommand(sql.ToString()))
            {
                comando.Parameters.AddWithValue("vendaitem_id", NpgsqlDbType.Bigint, id);

                // Only the first row is used; any further rows are ignored.
                using (NpgsqlDataReader reader = base._Conexao.ExecuteReader(comando))
                {
                    if (reader.Read())
                    {
                        // DataReaderToClass needs every vendaitem column, which both query
                        // variants supply through * or vi.*.
                        VendaItem item = DataReaderToClass(reader);

                        if (carga == CargaBusca.Grade)
                        {
                            item.Produto.Nome = reader["produto_nome"].ToString();
                            // MultiploVenda is read with decimal.Parse, so the product's column
                            // must hold a value.
                            item.Produto.MultiploVenda = decimal.Parse(reader["produto_multiplovenda"].ToString());

                            // DataReaderToClass always creates a Deposito, with Id 0 when the
                            // column is NULL. The name is copied only for a real depot, because
                            // the left join leaves deposito_nome NULL otherwise.
                            if (item.Deposito?.Id > 0)
                                item.Deposito.Nome = reader["deposito_nome"].ToString();

                            item.UnidadeMedida.Sigla = reader["unidademedida_sigla"].ToString();
                        }

                        return item;
                    }
                    else
                        return null;
                }
            }
        }

        /// <summary>
        /// Returns the items that match every filter given, combined with AND. A filter is skipped
        /// when its argument is null, when its object's Id is not positive, when its nullable has
        /// no value, or when Funcoes.IsNotNull rejects ambiente. The SQL text and the parameter set
        /// are built in two separate passes, so each filter appears once in each and their names
        /// must match.
        /// </summary>
        public List<VendaItem> Listar(Empresa empresa, Venda venda, Pessoa cliente, GrupoPessoa grupocliente,
            Produto produto, Produto baseproduto, GrupoProduto grupoproduto, SubGrupoProduto subgrupoproduto, Marca marca, Departamento departamento,
            Pessoa fornecedor, GrupoPessoa grupofornecedor, Pessoa comissionado, CargaBusca carga, DateTimeOffset? datai, DateTimeOffset? dataf,
            TipoVenda? tipoVenda, StatusVenda? statusVenda, bool? ativo, bool? entregaPendente, bool? encomenda, bool? encomendaPendente, bool? encomendaIgnorada,
            Cidade cidadecliente, bool ignorarItensRomaneioPendente, bool? isFiscal, string ambiente, Indicacao indicacao)
        {
            StringBuilder sql = new StringBuilder();
            // Only vendaitem columns by default, which is enough for DataReaderToClass. The Grade
            // block appends the display columns that the reading loop copies into Produto, Venda,
            // the client, the unit and the depot.
            sql.AppendLine("select vendaitem.*");

            if (carga == CargaBusca.Grade)
            {
                sql.AppendLine(", produto.produto_nome, produto.produto_multiplovenda, produto.produto_estoque,");
                sql.AppendLine("produto.produto_estoque_reservado, produto.produto_status, produto.produto_isamostra,");
                sql.AppendLine("pessoa.pessoa_id, pessoa.pessoa_razaosocial, pessoa.pessoa_nomefantasia, venda.venda_datahora,");
                sql.AppendLine("venda.venda_observacaocompra, venda.venda_observacaofinanceiro, venda.venda_observacaoromaneio,");
                sql.AppendLine("deposito.deposito_nome, unidademedida.unidademedida_sigla");
            }

            sql.AppendLine("from vendaitem");

            // The venda join is added only when a selected column or a condition refers to the
            // venda table. That covers Grade output, sale type, status, dates, ativo = true,
            // commissioned person, fiscal flag, client group, client, client city and referral. A
            // new filter on venda.* must be added here too, or the query names a table absent from
            // FROM; ativo = false filters only vendaitem and needs no join.
            if (carga == CargaBusca.Grade || tipoVenda.HasValue || statusVenda.HasValue || datai.HasValue ||
                dataf.HasValue || (ativo.HasValue && ativo.Value)
                || comissionado != null || isFiscal.HasValue || grupocliente != null
                || cliente?.Id > 0 || cidadecliente?.Id > 0 || indicacao?.Id > 0)
            {
                sql.AppendLine("inner join venda on venda.venda_id = vendaitem.venda_id and venda.empresa_id = vendaitem.empresa_id");
            }

            // Same rule for produto: only Grade output and the group, subgroup, department and
            // brand filters read produto columns, so only they add this join.
            if (carga == CargaBusca.Grade || grupoproduto?.Id > 0 || subgrupoproduto?.Id > 0 ||
                departamento?.Id > 0 || marca?.Id > 0)
            {
                sql.AppendLine("inner join produto on produto.produto_id = vendaitem.produto_id");
            }

            // Grade also needs the client, unit and depot names. The pessoa join reads
            // venda.pessoa_cliente, which is why Grade is among the conditions that add the venda
            // join above.
            if (carga == CargaBusca.Grade)
            {
                sql.AppendLine("inner join pessoa on pessoa.pessoa_id = venda.pessoa_cliente");
                sql.AppendLine("inner join unidademedida on unidademedida.unidademedida_id = vendaitem.unidademedida_id");
                sql.AppendLine("left join deposito on deposito.deposito_id = vendaitem.deposito_id");
            }

            // Always-true anchor, so each optional filter below can begin with "and" whichever of
            // them are present.
            sql.AppendLine("where 1 = 1");

            // Only boolean and enum values are written into the SQL text directly; everything else
            // is bound as a parameter. ativo = true keeps items that are not cancelled, and ativo
            // = false keeps cancelled ones.
            if (ativo.HasValue)
                sql.AppendLine($"and vendaitem.vendaitem_cancelado = {(ativo.Value ? 0 : 1)}");

            // Active also limits the sale to the Faturado or Pendente status, using the enums'
            // integer values; with ativo = false no status limit applies.
            if (ativo.HasValue && ativo.Value)
                sql.AppendLine($"and venda.venda_status in ({Convert.ToInt32(StatusVenda.Faturado)}, {Convert.ToInt32(StatusVenda.Pendente)})");

            if (entregaPendente.HasValue)
                sql.AppendLine($"and vendaitem.vendaitem_entrega_pendente = {(entregaPendente.Value ? 1 : 0)}");

            if (encomendaPendente.HasValue)
                sql.AppendLine($"and vendaitem.vendaitem_encomenda_pendente = {(encomendaPendente.Value ? 1 : 0)}");

            if (encomenda.HasValue)
                sql.AppendLine($"and vendaitem.vendaitem_encomenda = {(encomenda.Value ? 1 : 0)}");

            if (encomendaIgnorada.HasValue)
                sql.AppendLine($"and vendaitem.vendaitem_encomenda_ignorada = {(encomendaIgnorada.Value ? 1 : 0)}");

            if (tipoVenda.HasValue)
                sql.AppendLine("and venda.venda_tipo = @venda_tipo");

            if (statusVenda.HasValue)
                sql.AppendLine("and venda.venda_status = @venda_status");

            // Date bounds are inclusive: when both are given the query uses between, otherwise
            // only the bound given is applied. Example: with only dataf set, every sale up to and
            // including dataf is returned.
            if (datai.HasValue && dataf.HasValue)
                sql.AppendLine("and venda.venda_datahora between @datai and @dataf");
            else if (datai.HasValue)
                sql.AppendLine("and venda.venda_datahora >= @datai");
            else if (dataf.HasValue)
                sql.AppendLine("and venda.venda_datahora <= @dataf");

            // Filters on the item's own company column, which does not need the venda join.
            if (empresa?.Id > 0)
                sql.AppendLine("and vendaitem.empresa_id = @empresa_id");

            // A sale is identified by both its Id and its company, so the item must match both.
            // This is independent of the empresa filter above, which binds a different parameter
            // name.
            if (venda?.Id > 0)
                sql.AppendLine("and vendaitem.venda_id = @venda_id and vendaitem.empresa_id = @empresavenda");

            if (cliente?.Id > 0)
                sql.AppendLine("and venda.pessoa_cliente = @pessoa_cliente");

            // A specific product takes precedence over a base product. For a base product, plain
            // items match on produto_id and paint items (vendaitem_istinta = 1) match on their
            // base paint column, both bound to the same @produto_id. The parameter pass mirrors
            // this if/else, so only one value is bound.
            if (produto?.Id > 0)
                sql.AppendLine("and vendaitem.produto_id = @produto_id");
            else if (baseproduto?.Id > 0)
                sql.AppendLine("and ((vendaitem.vendaitem_istinta = 0 and vendaitem.produto_id = @produto_id) or (vendaitem.vendaitem_istinta = 1 and vendaitem.vendaitem_produtobasetinta = @produto_id))");

            if (grupoproduto?.Id > 0)
                sql.AppendLine("and produto.grupoproduto_id = @grupoproduto_id");

            if (marca?.Id > 0)
                sql.AppendLine("and produto.marca_id = @marca_id");

            if (departamento?.Id > 0)
                sql.AppendLine("and produto.departamento_id = @departamento_id");

            // Supplier and supplier group are alternatives: a supplier Id wins and the group is
            // ignored. Each is an exists subquery on produtofornecedor, so an item appears once
            // even when the product has several matching suppliers.
            if (fornecedor?.Id > 0)
                sql.AppendLine("and exists(select from produtofornecedor where produto_id = vendaitem.produto_id and pessoa_id = @fornecedor limit 1)");
            else if (grupofornecedor?.Id > 0)
            {
                sql.AppendLine("and exists(select from produtofornecedor");
                sql.AppendLine("inner join pessoa f on f.pessoa_id = produtofornecedor.pessoa_id");
                sql.AppendLine("where produtofornecedor.produto_id = vendaitem.produto_id and f.grupopessoa_id = @grupofornecedor limit 1)");
            }

            // Keeps items whose client has at least one address in the given city; exists avoids
            // repeating items for clients with several addresses there.
            if (cidadecliente?.Id > 0)
                sql.AppendLine("and exists(select from pessoaendereco where pessoaendereco.cidade_id = @cidade_id and pessoa_id = venda.pessoa_cliente limit 1)");

            // Leaves out items already placed on a delivery route (romaneio) whose status is
            // Programado or Fechado; items on routes in other statuses, or on none, remain.
            if (ignorarItensRomaneioPendente)
            {
                sql.AppendLine("and not exists(select from romaneioentrega_item");
                sql.AppendLine("               inner join romaneioentrega on romaneioentrega.romaneio_id = romaneioentrega_item.romaneio_id");
                sql.AppendLine($"              where romaneioentrega.romaneio_status in ({Convert.ToInt32(RomaneioStatus.Programado)}, {Convert.ToInt32(RomaneioStatus.Fechado)})");
                sql.AppendLine("               and romaneioentrega_item.vendaitem_id = vendaitem.vendaitem_id limit 1)");
            }

            // Client group is checked through a subquery on pessoa; the venda join it relies on is
            // added whenever grupocliente is non-null.
            if (grupocliente?.Id > 0)
                sql.AppendLine("and exists(select from pessoa where pessoa.pessoa_id = venda.pessoa_id and pessoa.grupopessoa_id = @grupo_cliente)");

            // Keeps items whose sale lists the given person among its commissioned people,
            // matching on both sale Id and company.
            if (comissionado?.Id > 0)
                sql.AppendLine("and exists(select from vendacomissionado where vendacomissionado.venda_id = venda.venda_id and vendacomissionado.empresa_id = venda.empresa_id and vendacomissionado.pessoa_id = @pessoa_comissionado)");

            if (subgrupoproduto?.Id > 0)
                sql.AppendLine("and produto.subgrupoproduto_id = @subgrupoproduto_id");

            if (isFiscal.HasValue)
                sql.AppendLine("and venda.venda_isfiscal = @venda_isfiscal");

            // Accent- and case-insensitive match, using f_unaccent on both sides and ilike. The
            // text is bound unchanged, so % and _ in ambiente act as ILIKE wildcards, and text
            // without them behaves as an equality test.
            if (Funcoes.IsNotNull(ambiente))
                sql.AppendLine("and f_unaccent(vendaitem.vendaitem_ambiente) ilike f_unaccent(@vendaitem_ambiente)");

            if (indicacao?.Id > 0)
                sql.AppendLine("and exists(select from pessoa where pessoa_id = venda.pessoa_cliente and indicacao_id = @indicacao_id)");

            List<VendaItem> listagem = new List<VendaItem>();

            using (NpgsqlCommand comando = base._Conexao.GetCommand(sql.ToString()))
            {
                // Each parameter is added under exactly the condition that wrote its placeholder
                // above, so any change to one pass must be repeated in the other.
                if (tipoVenda.HasValue)
                    comando.Parameters.AddWithValue("venda_tipo", NpgsqlDbType.Smallint, Convert.ToInt32(tipoVenda.Value));

                if (statusVenda.HasValue)
                    comando.Parameters.AddWithValue("venda_status", NpgsqlDbType.Smallint, Convert.ToInt32(statusVenda.Value));

                // The offset is normalized to UTC before binding to timestamptz, so the instant
                // sent is the same whatever offset the caller used.
                if (datai.HasValue)
                    comando.Parameters.AddWithValue("datai", NpgsqlDbType.TimestampTz, datai.Value.UtcDateTime);

                if (dataf.HasValue)
                    comando.Parameters.AddWithValue("dataf", NpgsqlDbType.TimestampTz, dataf.Value.UtcDateTime);

                if (empresa?.Id > 0)
                    comando.Parameters.AddWithValue("empresa_id", NpgsqlDbType.Integer, empresa.Id);

                if (venda?.Id > 0)
                {
                    comando.Parameters.AddWithValue("venda_id", NpgsqlDbType.Bigint, venda.Id);
                    comando.Parameters.AddWithValue("empresavenda", NpgsqlDbType.Integer, venda.IdEmpresa);
                }

                if (cliente?.Id > 0)
                    comando.Parameters.AddWithValue("pessoa_cliente", NpgsqlDbType.Bigint, cliente.Id);

                // Mirrors the product and base product precedence above: at most one value is
                // bound to produto_id.
                if (produto?.Id > 0)
                    comando.Parameters.AddWithValue("produto_id", NpgsqlDbType.Bigint, produto.Id);
                else if (baseproduto?.Id > 0)
                    comando.Parameters.AddWithValue("produto_id", NpgsqlDbType.Bigint, baseproduto.Id);

                if (grupoproduto?.Id > 0)
                    comando.Parameters.AddWithValue("grupoproduto_id", NpgsqlDbType.Integer, grupoproduto.Id);

                if (marca?.Id > 0)
                    comando.Parameters.AddWithValue("marca_id", NpgsqlDbType.Integer, marca.Id);

                if (departamento?.Id > 0)
                    comando.Parameters.AddWithValue("departamento_id", NpgsqlDbType.Integer, departamento.Id);

                // Same precedence as the SQL pass: the group parameter is bound only when no
                // supplier is given.
                if (fornecedor?.Id > 0)
                    comando.Parameters.AddWithValue("fornecedor", NpgsqlDbType.Bigint, fornecedor.Id);
                else if (grupofornecedor?.Id > 0)
                    comando.Parameters.AddWithValue("grupofornecedor", NpgsqlDbType.Bigint, grupofornecedor.Id);

                if (cidadecliente?.Id > 0)
                    comando.Parameters.AddWithValue("cidade_id", NpgsqlDbType.Integer, cidadecliente.Id);

                if (grupocliente?.Id > 0)
                    comando.Parameters.AddWithValue("grupo_cliente", NpgsqlDbType.Integer, grupocliente.Id);

                if (comissionado?.Id > 0)
                    comando.Parameters.AddWithValue("pessoa_comissionado", NpgsqlDbType.Bigint, comissionado.Id);

                if (subgrupoproduto?.Id > 0)
                    comando.Parameters.AddWithValue("subgrupoproduto_id", NpgsqlDbType.Integer, subgrupoproduto.Id);

                if (isFiscal.HasValue)
                    comando.Parameters.AddWithValue("venda_isfiscal", NpgsqlDbType.Smallint, (isFiscal.Value ? 1 : 0));

                if (Funcoes.IsNotNull(ambiente))
                    comando.Parameters.AddWithValue("vendaitem_ambiente", NpgsqlDbType.Varchar, ambiente);

                if (indicacao?.Id > 0)
                    comando.Parameters.AddWithValue("indicacao_id", NpgsqlDbType.Integer, indicacao.Id);

                using (NpgsqlDataReader reader = base._Conexao.ExecuteReader(comando))
                {
                    while (reader.Read())
                    {
                        VendaItem item = DataReaderToClass(reader);

                        // Only Grade rows carry the joined columns selected earlier; reading them
                        // under another load level would fail because they are not in the result.
                        if (carga == CargaBusca.Grade)
                        {
                            item.Produto.Nome = reader["produto_nome"].ToString();
                            item.Produto.MultiploVenda = decimal.Parse(reader["produto_multiplovenda"].ToString());
                            item.Produto.Estoque = decimal.Parse(reader["produto_estoque"].ToString());
                            item.Produto.EstoqueReservado = decimal.Parse(reader["produto_estoque_reservado"].ToString());
                            // Status arrives as a smallint and is cast to the StatusProduto enum;
                            // the sample flag is true only for the text "1".
                            item.Produto.Status = (StatusProduto)Int16.Parse(reader["produto_status"].ToString());
                            item.Produto.IsAmostra = (reader["produto_isamostra"].ToString() == "1");

                            // Sale time is read from timestamptz and converted to local time, the
                            // reverse of the UTC conversion used for the date filters.
                            item.Venda.DataHora = Convert.ToDateTime(reader["venda_datahora"]).ToLocalTime();
                            // The client Id comes from the pessoa join, which follows
                            // venda.pessoa_cliente.
                            item.Venda.Cliente.Id = long.Parse(reader["pessoa_id"].ToString());
                            item.Venda.Cliente.RazaoSocial = reader["pessoa_razaosocial"].ToString();
                            item.Venda.Cliente.NomeFantasia = reader["pessoa_nomefantasia"].ToString();
                            item.Venda.ObservacaoCompra = reader["venda_observacaocompra"].ToString();
                            item.Venda.ObservacaoFinanceiro = reader["venda_observacaofinanceiro"].ToString();
                            item.Venda.ObservacaoRomaneio = reader["venda_observacaoromaneio"].ToString();
                            item.UnidadeMedida.Sigla = reader["unidademedida_sigla"].ToString();

                            // As in Carregar, only a real depot gets its name, since a NULL
                            // deposito_id leaves Id 0 and deposito_nome NULL.
                            if (item.Deposito?.Id > 0)
                                item.Deposito.Nome = reader["deposito_nome"].ToString();
                        }

                        listagem.Add(item);
                    }
                }
            }

            return listagem;
        }

        /// <summary>
        /// Lista demanda por produto baseada em histórico de vendas
        /// </summary>
        public List<ProdutoDemandaVenda> ListarDemandaPorProduto(Empresa empresa,
            GrupoProduto grupoproduto, SubGrupoProduto subgrupoproduto,
            Marca marca, Departamento departamento, Pessoa fornecedor,
            DateTimeOffset? datai, DateTimeOffset? dataf,
            TipoVenda? tipoVenda, bool somenteAtivos)
        {
            // Aggregates sales per product, giving net quantity sold, the number of distinct
            // sales, and the first and last sale time. It returns one row per product with
            // matching items. Filters work as in Listar, except that venda is always joined and
            // produto is joined only for group, subgroup, department or brand. somenteAtivos
            // applies Listar's ativo = true rule; false applies none.
            StringBuilder sql = new StringBuilder();
            sql.AppendLine("select vendaitem.produto_id,");
            // Net quantity subtracts returned quantities, treating NULL as 0, and is clamped at
            // zero. Example: items of 10 with 3 returned and 5 with none give 12; a product with 4
            // sold and 6 returned gives 0 instead of -2.
            sql.AppendLine("greatest(sum(vendaitem.vendaitem_quantidade - coalesce(vendaitem.vendaitem_quantidade_devolvida, 0)), 0) as quantidade,");
            // Counts sales, not items, so two items of the same product in one sale count once.
            sql.AppendLine("count(distinct vendaitem.venda_id) as periodicidade,");
            sql.AppendLine("min(venda.venda_datahora) as primeiravenda,");
            sql.AppendLine("max(venda.venda_datahora) as ultimavenda");
            sql.AppendLine("from vendaitem");
            sql.AppendLine("inner join venda on venda.venda_id = vendaitem.venda_id and venda.empresa_id = vendaitem.empresa_id");

            if (grupoproduto?.Id > 0 || subgrupoproduto?.Id > 0 || departamento?.Id > 0 || marca?.Id > 0)
            {
                sql.AppendLine("inner join produto on produto.produto_id = vendaitem.produto_id");
            }

            sql.AppendLine("where 1 = 1");

            if (somenteAtivos)
            {
                sql.AppendLine("and vendaitem.vendaitem_cancelado = 0");
                sql.AppendLine($"and venda.venda_status in ({Convert.ToInt32(StatusVenda.Faturado)}, {Convert.ToInt32(StatusVenda.Pendente)})");
            }
            if (tipoVenda.HasValue)
                sql.AppendLine("and venda.venda_tipo = @venda_tipo");

            if (datai.HasValue && dataf.HasValue)
                sql.AppendLine("and venda.venda_datahora between @datai and @dataf");
            else if (datai.HasValue)
                sql.AppendLine("and venda.venda_datahora >= @datai");
            else if (dataf.HasValue)
                sql.AppendLine("and venda.venda_datahora <= @dataf");

            if (empresa?.Id > 0)
                sql.AppendLine("and vendaitem.empresa_id = @empresa_id");

            if (grupoproduto?.Id > 0)
                sql.AppendLine("and produto.grupoproduto_id = @grupoproduto_id");

            if (subgrupoproduto?.Id > 0)
                sql.AppendLine("and produto.subgrupoproduto_id = @subgrupoproduto_id");

            if (marca?.Id > 0)
                sql.AppendLine("and produto.marca_id = @marca_id");

            if (departamento?.Id > 0)
                sql.AppendLine("and produto.departamento_id = @departamento_id");

            if (fornecedor?.Id > 0)
                sql.AppendLine("and exists(select from produtofornecedor where produto_id = vendaitem.produto_id and pessoa_id = @fornecedor limit 1)");

            // One row per product; the select list holds only the grouped key and aggregates.
            sql.AppendLine("group by vendaitem.produto_id");

            List<ProdutoDemandaVenda> lista = new List<ProdutoDemandaVenda>();

            using (NpgsqlCommand comando = base._Conexao.GetCommand(sql.ToString()))
            {
                if (tipoVenda.HasValue)
                    comando.Parameters.AddWithValue("venda_tipo", NpgsqlDbType.Smallint, Convert.ToInt32(tipoVenda.Value));
                if (datai.HasValue)
                    comando.Parameters.AddWithValue("datai", NpgsqlDbType.TimestampTz, datai.Value.UtcDateTime);
                if (dataf.HasValue)
                    comando.Parameters.AddWithValue("dataf", NpgsqlDbType.TimestampTz, dataf.Value.UtcDateTime);
                if (empresa?.Id > 0)
                    comando.Parameters.AddWithValue("empresa_id", NpgsqlDbType.Integer, empresa.Id);
                if (grupoproduto?.Id > 0)
                    comando.Parameters.AddWithValue("grupoproduto_id", NpgsqlDbType.Integer, grupoproduto.Id);
                if (subgrupoproduto?.Id > 0)
                    comando.Parameters.AddWithValue("subgrupoproduto_id", NpgsqlDbType.Integer, subgrupoproduto.Id);
                if (marca?.Id > 0)
                    comando.Parameters.AddWithValue("marca_id", NpgsqlDbType.Integer, marca.Id);
                if (departamento?.Id > 0)
                    comando.Parameters.AddWithValue("departamento_id", NpgsqlDbType.Integer, departamento.Id);
                if (fornecedor?.Id > 0)
                    comando.Parameters.AddWithValue("fornecedor", NpgsqlDbType.Bigint, fornecedor.Id);

                using (NpgsqlDataReader reader = base._Conexao.ExecuteReader(comando))
                {
                    while (reader.Read())
                    {
                        // Aggregates are parsed with 0 as the fallback, and the first and last
                        // sale times are converted from timestamptz to local time.
                        lista.Add(new ProdutoDemandaVenda
                        {
                            IdProduto = Funcoes.StrToLongDef(reader["produto_id"].ToString(), 0),
                            QuantidadeVendida = Funcoes.StrToDecimalDef(reader["quantidade"].ToString(), 0),
                            PeriodicidadeVenda = Funcoes.StrToIntDef(reader["periodicidade"].ToString(), 0),
                            PrimeiraVenda = Convert.ToDateTime(reader["primeiravenda"]).ToLocalTime(),
                            UltimaVenda = Convert.ToDateTime(reader["ultimavenda"]).ToLocalTime(),
                        });
                    }
                }
            }

            return lista;
        }

        /// <summary>
        /// Converte DataReader para VendaItem
        /// </summary>
        internal VendaItem DataReaderToClass(DbDataReader reader)
        {
            // Maps one row holding all vendaitem columns into a VendaItem, creating Venda,
            // Produto, Deposito and UnidadeMedida objects that carry only their Ids; callers add
            // names for the Grade load. Columns read with decimal.Parse or Int16.Parse must be
            // non-null, because ToString on DBNull gives an empty string, which those parses
            // reject. The Funcoes ...Def calls fall back to 0 instead.
            VendaItem item = new VendaItem
            {
                Id = Funcoes.StrToLongDef(reader["vendaitem_id"].ToString(), 0),
            };
            item.Venda = new Venda
            {
                Id = Funcoes.StrToIntDef(reader["venda_id"].ToString(), 0),
                IdEmpresa = int.Parse(reader["empresa_id"].ToString())
            };
            item.Produto = new Produto
            {
                Id = Funcoes.StrToIntDef(reader["produto_id"].ToString(), 0)
            };
            // Created even when deposito_id is NULL, with 0 as the fallback Id, so callers test
            // Deposito?.Id > 0 rather than testing for null.
            item.Deposito = new Deposito
            {
                Id = Funcoes.StrToIntDef(reader["deposito_id"].ToString(), 0)
            };
            // A NULL lot becomes an empty string here, not null.
            item.Lote = reader["vendaitem_lote"].ToString();
            item.UnidadeMedida = new UnidadeMedida
            {
                Id = Funcoes.StrToIntDef(reader["unidademedida_id"].ToString(), 0)
            };
            item.Quantidade = Funcoes.StrToDecimalDef(reader["vendaitem_quantidade"].ToString(), 0);
            item.QuantidadeCancelada = Funcoes.StrToDecimalDef(reader["vendaitem_quantidade_cancelada"].ToString(), 0);
            item.IsRetirada = (Int16.Parse(reader["vendaitem_isretirada"].ToString()) == 1);
            item.Encomenda = (Int16.Parse(reader["vendaitem_encomenda"].ToString()) == 1);
            item.EncomendaIgnorada = (Int16.Parse(reader["vendaitem_encomenda_ignorada"].ToString()) == 1);
            item.QuantidadeEncomendaAtendido = Funcoes.StrToDecimalDef(reader["vendaitem_encomenda_atendido"].ToString(), 0);
            item.QuantidadeEncomendaComprado = Funcoes.StrToDecimalDef(reader["vendaitem_encomenda_comprado"].ToString(), 0);
            item.QuantidadeEntregue = Funcoes.StrToDecimalDef(reader["vendaitem_quantidade_entregue"].ToString(), 0);
            item.QuantidadeDevolvida = Funcoes.StrToDecimalDef(reader["vendaitem_quantidade_devolvida"].ToString(), 0);
            item.CustoCadastro = Funcoes.StrToDecimalDef(reader["vendaitem_custocadastro"].ToString(), 0);
            item.CustoMedio = decimal.Parse(reader["vendaitem_customedio"].ToString());
            item.CustoEncomenda = Funcoes.StrToDecimalDef(reader["vendaitem_custoencomenda"].ToString(), 0);
            item.CustoFrete = decimal.Parse(reader["vendaitem_custofrete"].ToString());
            item.UsarValorMultiploDesconto = (Int16.Parse(reader["vendaitem_usarvalormultiplodesconto"].ToString()) == 1);
            item.CadastroValorVendaPadrao = decimal.Parse(reader["vendaitem_cadastrovalorvendapadrao"].ToString());
            item.CadastroMultiploDescontoQuantidade = decimal.Parse(reader["vendaitem_cadastromultiplodescontoquantidade"].ToString());
            item.CadastroMultiploDescontoValorVenda = decimal.Parse(reader["vendaitem_cadastromultiplodescontovalorvenda"].ToString());
            // Same 0/1 flag as the others, but read through Convert.ToBoolean, so any non-zero
            // value counts as true here, while the == 1 checks accept only 1.
            item.EmPromocao = Convert.ToBoolean(Int16.Parse(reader["vendaitem_empromocao"].ToString()));
            item.ValorPromocao = Funcoes.StrToDecimalDef(reader["vendaitem_valorpromocao"].ToString(), 0);
            item.AliquotaJurosCondicao = decimal.Parse(reader["vendaitem_aliquotajuroscondicao"].ToString());
            item.ValorUnitario = Funcoes.StrToDecimalDef(reader["vendaitem_valorunitario"].ToString(), 0);
            item.Desconto = Funcoes.StrToDecimalDef(reader["vendaitem_desconto"].ToString(), 0);
            item.Frete = Funcoes.StrToDecimalDef(reader["vendaitem_frete"].ToString(), 0);
            item.Acrescimo = Funcoes.StrToDecimalDef(reader["vendaitem_acrescimo"].ToString(), 0);
            item.ProdutoComissao = Funcoes.StrToDecimalDef(reader["vendaitem_produtocomissao"].ToString(), 0);
            item.ObservacaoCompra = reader["vendaitem_observacaocompra"].ToString();
            item.ObservacaoEntrega = reader["vendaitem_observacaoentrega"].ToString();
            item.IsTinta = (Int16.Parse(reader["vendaitem_istinta"].ToString()) == 1);
            // BaseTinta is null when the column is NULL, the counterpart of Salvar sending NULL
            // for a missing or non-positive base.
            item.BaseTinta = !Funcoes.IsNull(reader["vendaitem_produtobasetinta"].ToString()) ? new Produto { Id = Int64.Parse(reader["vendaitem_produtobasetinta"].ToString()) } : null;
            item.MultiploEmbalagemCadastro = decimal.Parse(reader["vendaitem_multiploembalagemcadastro"].ToString());
            // Last delivery time stays null when the column is NULL; otherwise it is converted to
            // local time.
            item.DataHoraUltimaEntrega = !Funcoes.IsNull(reader["vendaitem_datahoraultimaentrega"].ToString()) ? (DateTimeOffset?)Convert.ToDateTime(reader["vendaitem_datahoraultimaentrega"]).ToLocalTime() : null;
            item.Ambiente = reader["vendaitem_ambiente"].ToString();

            return item;
        }
    }
}
