/*
 * Reads and writes sales in the PostgreSQL venda table through the _Conexao inherited from
 * ClasseAdoPg. Salvar sends the whole sale header to the sp_venda stored procedure and reads the
 * generated key back. The smaller update methods each change one column, or a small set of
 * columns, on a row identified by company and sale id. The read methods build SQL text, bind
 * matching parameters and turn each row into a Venda through DataReaderToClass. With
 * CargaBusca.Grade they join lookup tables so client and payment names come back in the same
 * query; otherwise related objects are stubs that carry only their ids.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Text;
using Npgsql;
using Lorlaren.Core.Model;
using Lorlaren.Tools;

namespace Lorlaren.Core.Dal.Ado.Postgresql;

internal sealed class VendaAdoPg : ClasseAdoPg, IVendaAdo
{
    public VendaAdoPg(Conexao conexao) : base(conexao)
    {
    }

    /// <summary>
    /// Sends every header field to sp_venda and writes its output parameter _id back into venda.Id,
    /// passing the current Id as the fallback to Funcoes.StrToLongDef. Cliente, FormaCobranca,
    /// CondicaoPagamento and ClienteEndereco are dereferenced without null checks, so each must be
    /// set. Status, the retirado and justificativa fields and the obra link are not sent; in this
    /// class those columns are written only by AlterarStatus, MarcarRetirado, MarcarJustificado and
    /// SalvarObra.
    /// </summary>
    public void Salvar(Venda venda)
    {
        using (var cmd = _Conexao.GetCommand("sp_venda"))
        {
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.AddWithValue("_empresa_id", NpgsqlTypes.NpgsqlDbType.Integer, venda.IdEmpresa);
            cmd.Parameters.AddWithValue("_venda_id", NpgsqlTypes.NpgsqlDbType.Bigint, venda.Id);
            // Enum values pass through Convert.ToInt32 into a smallint column, and
            // DataReaderToClass casts them back from short, so enum members must stay within
            // smallint range.
            cmd.Parameters.AddWithValue("_venda_tipo", NpgsqlTypes.NpgsqlDbType.Smallint, Convert.ToInt32(venda.Tipo));
            // Stored as UTC; DataReaderToClass turns it back into local time with ToLocalTime.
            cmd.Parameters.AddWithValue("_venda_datahora", NpgsqlTypes.NpgsqlDbType.TimestampTz, venda.DataHora.UtcDateTime);
            // An absent date is sent as DBNull, so the column stays null. The (object) cast lets
            // both branches of the conditional share one type.
            cmd.Parameters.AddWithValue("_venda_orcamentovalidade", NpgsqlTypes.NpgsqlDbType.Date, venda.ValidadeOrcamento.HasValue ? (object)venda.ValidadeOrcamento : DBNull.Value);
            cmd.Parameters.AddWithValue("_venda_previsaoentrega", NpgsqlTypes.NpgsqlDbType.Date, venda.PrevisaoEntrega.HasValue ? (object)venda.PrevisaoEntrega : DBNull.Value);
            cmd.Parameters.AddWithValue("_pessoa_cliente", NpgsqlTypes.NpgsqlDbType.Bigint, venda.Cliente.Id);
            // A null Autorizado and an Id of 0 or less both become DBNull, because the lifted
            // comparison null > 0 is false.
            cmd.Parameters.AddWithValue("_pessoaautorizado_id", NpgsqlTypes.NpgsqlDbType.Bigint, venda.Autorizado?.Id > 0 ? (object)venda.Autorizado.Id : DBNull.Value);
            cmd.Parameters.AddWithValue("_formacobranca_id", NpgsqlTypes.NpgsqlDbType.Integer, venda.FormaCobranca.Id);
            cmd.Parameters.AddWithValue("_condicaopagamento_id", NpgsqlTypes.NpgsqlDbType.Integer, venda.CondicaoPagamento.Id);
            cmd.Parameters.AddWithValue("_venda_observacaocompra", NpgsqlTypes.NpgsqlDbType.Varchar, venda.ObservacaoCompra);
            cmd.Parameters.AddWithValue("_venda_observacaofinanceiro", NpgsqlTypes.NpgsqlDbType.Varchar, venda.ObservacaoFinanceiro);
            cmd.Parameters.AddWithValue("_venda_observacaoromaneio", NpgsqlTypes.NpgsqlDbType.Varchar, venda.ObservacaoRomaneio);
            cmd.Parameters.AddWithValue("_venda_comprador", NpgsqlTypes.NpgsqlDbType.Varchar, venda.Comprador);
            cmd.Parameters.AddWithValue("_pessoaendereco_id", NpgsqlTypes.NpgsqlDbType.Bigint, venda.ClienteEndereco.Id);
            cmd.Parameters.AddWithValue("_venda_statusorcamento", NpgsqlTypes.NpgsqlDbType.Smallint, Convert.ToInt32(venda.StatusOrcamento));
            // True becomes 1 and false becomes 0, which matches the == 1 test in
            // DataReaderToClass.
            cmd.Parameters.AddWithValue("_venda_isfiscal", NpgsqlTypes.NpgsqlDbType.Smallint, Convert.ToInt32(venda.IsFiscal));
            // This output-only parameter has no input value; it receives the id reported by
            // sp_venda after Execute.
            cmd.Parameters.Add("_id", NpgsqlTypes.NpgsqlDbType.Bigint);
            cmd.Parameters["_id"].Direction = ParameterDirection.Output;
            _Conexao.Execute(cmd);
            venda.Id = Funcoes.StrToLongDef(cmd.Parameters["_id"].Value.ToString(), venda.Id);
        }
    }

    /// <summary>
    /// Like the other updates below, this matches on both empresa_id and venda_id, so a sale id of
    /// another company touches no row. When nothing matches, the UPDATE simply affects zero rows.
    /// </summary>
    public void AlterarStatus(Empresa empresa, long id, StatusVenda status)
    {
        using (var cmd = _Conexao.GetCommand("update venda set venda_status = @venda_status where empresa_id = @empresa_id and venda_id = @venda_id"))
        {
            cmd.Parameters.AddWithValue("venda_status", NpgsqlTypes.NpgsqlDbType.Smallint, Convert.ToInt32(status));
            cmd.Parameters.AddWithValue("empresa_id", NpgsqlTypes.NpgsqlDbType.Integer, empresa.Id);
            cmd.Parameters.AddWithValue("venda_id", NpgsqlTypes.NpgsqlDbType.Bigint, id);
            _Conexao.Execute(cmd);
        }
    }

    /// <summary>
    /// Rewrites only the romaneio note and leaves every other stored column as it is, unlike
    /// Salvar, which sends the whole header.
    /// </summary>
    public void SalvarObservacaoRomaneio(Venda venda)
    {
        using (var cmd = _Conexao.GetCommand("update venda set venda_observacaoromaneio = @venda_observacaoromaneio where empresa_id = @empresa_id and venda_id = @venda_id"))
        {
            cmd.Parameters.AddWithValue("venda_observacaoromaneio", NpgsqlTypes.NpgsqlDbType.Varchar, venda.ObservacaoRomaneio);
            cmd.Parameters.AddWithValue("empresa_id", NpgsqlTypes.NpgsqlDbType.Integer, venda.IdEmpresa);
            cmd.Parameters.AddWithValue("venda_id", NpgsqlTypes.NpgsqlDbType.Bigint, venda.Id);
            _Conexao.Execute(cmd);
        }
    }

    /// <summary>
    /// Sets the flag to 1, which DataReaderToClass reads as IsRetirado true. No method here sets it
    /// back to 0.
    /// </summary>
    public void MarcarRetirado(int idEmpresa, long id)
    {
        using (var cmd = _Conexao.GetCommand("update venda set venda_isretirado = 1 where empresa_id = @empresa_id and venda_id = @venda_id"))
        {
            cmd.Parameters.AddWithValue("empresa_id", NpgsqlTypes.NpgsqlDbType.Integer, idEmpresa);
            cmd.Parameters.AddWithValue("venda_id", NpgsqlTypes.NpgsqlDbType.Bigint, id);
            _Conexao.Execute(cmd);
        }
    }

    /// <summary>
    /// The flag and the justification text change in a single UPDATE, so the two columns are always
    /// written together.
    /// </summary>
    public void MarcarJustificado(int idEmpresa, long id, string justificativa)
    {
        using (var cmd = _Conexao.GetCommand("update venda set venda_isjustificado = 1, venda_justificativa = @venda_justificativa where empresa_id = @empresa_id and venda_id = @venda_id"))
        {
            cmd.Parameters.AddWithValue("empresa_id", NpgsqlTypes.NpgsqlDbType.Integer, idEmpresa);
            cmd.Parameters.AddWithValue("venda_id", NpgsqlTypes.NpgsqlDbType.Bigint, id);
            cmd.Parameters.AddWithValue("venda_justificativa", NpgsqlTypes.NpgsqlDbType.Varchar, justificativa);
            _Conexao.Execute(cmd);
        }
    }

    /// <summary>
    /// Writes the same column as AtualizarIsFiscal, but limited to one company's row.
    /// </summary>
    public void DefinirFiscal(int idEmpresa, long id, bool isFiscal)
    {
        using (var cmd = _Conexao.GetCommand("update venda set venda_isfiscal = @venda_isfiscal where empresa_id = @empresa_id and venda_id = @venda_id"))
        {
            cmd.Parameters.AddWithValue("venda_isfiscal", NpgsqlTypes.NpgsqlDbType.Smallint, isFiscal ? 1 : 0);
            cmd.Parameters.AddWithValue("empresa_id", NpgsqlTypes.NpgsqlDbType.Integer, idEmpresa);
            cmd.Parameters.AddWithValue("venda_id", NpgsqlTypes.NpgsqlDbType.Bigint, id);
            _Conexao.Execute(cmd);
        }
    }

    /// <summary>
    /// Points the sale at another address row by id. The address is not checked here against the
    /// sale's client.
    /// </summary>
    public void AlterarClienteEnderecoNaVenda(long idEndereco, int idEmpresa, long id)
    {
        using (var cmd = _Conexao.GetCommand("update venda set pessoaendereco_id = @pessoaendereco_id where empresa_id = @empresa_id and venda_id = @venda_id"))
        {
            cmd.Parameters.AddWithValue("pessoaendereco_id", NpgsqlTypes.NpgsqlDbType.Bigint, idEndereco);
            cmd.Parameters.AddWithValue("empresa_id", NpgsqlTypes.NpgsqlDbType.Integer, idEmpresa);
            cmd.Parameters.AddWithValue("venda_id", NpgsqlTypes.NpgsqlDbType.Bigint, id);
            _Conexao.Execute(cmd);
        }
    }

    /// <summary>
    /// Links the sale to an obra by id; Listar filters on this column and joins obra through it.
    /// </summary>
    public void SalvarObra(int idEmpresa, long idVenda, long idObra)
    {
        using (var cmd = _Conexao.GetCommand("update venda set obra_id = @obra_id where empresa_id = @empresa_id and venda_id = @venda_id"))
        {
            cmd.Parameters.AddWithValue("obra_id", NpgsqlTypes.NpgsqlDbType.Bigint, idObra);
            cmd.Parameters.AddWithValue("empresa_id", NpgsqlTypes.NpgsqlDbType.Integer, idEmpresa);
            cmd.Parameters.AddWithValue("venda_id", NpgsqlTypes.NpgsqlDbType.Bigint, idVenda);
            _Conexao.Execute(cmd);
        }
    }

    /// <summary>
    /// Deletes only the venda row. No statement is issued here for vendaitem, vendacomissionado or
    /// vendaanalise rows.
    /// </summary>
    public void Excluir(Empresa empresa, long id)
    {
        using (var cmd = _Conexao.GetCommand("delete from venda where empresa_id = @empresa_id and venda_id = @venda_id"))
        {
            cmd.Parameters.AddWithValue("empresa_id", NpgsqlTypes.NpgsqlDbType.Integer, empresa.Id);
            cmd.Parameters.AddWithValue("venda_id", NpgsqlTypes.NpgsqlDbType.Bigint, id);
            _Conexao.Execute(cmd);
        }
    }

    /// <summary>
    /// Returns the most recent sale, by venda_datahora, on which the person appears in
    /// vendacomissionado, or null when there is none.
    /// </summary>
    public Venda Ultima(Pessoa comissionado)
    {
        StringBuilder sql = new StringBuilder();
        sql.AppendLine("select * from venda");
        sql.AppendLine("inner join vendacomissionado on vendacomissionado.venda_id = venda.venda_id");
        sql.AppendLine("where vendacomissionado.pessoa_id = @pessoa_id");
        // Descending order with limit 1 keeps only the newest row. When two sales share the same
        // timestamp, the database picks which one is returned.
        sql.AppendLine("order by venda_datahora desc limit 1");
        using (var cmd = _Conexao.GetCommand(sql.ToString()))
        {
            cmd.Parameters.AddWithValue("pessoa_id", NpgsqlTypes.NpgsqlDbType.Bigint, comissionado.Id);
            // Only the first row is read. Both using blocks dispose the reader and the command
            // before null is returned on an empty result.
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
    /// Works like Ultima, but keys on the client column directly, with no join and no company
    /// filter.
    /// </summary>
    public Venda UltimaCliente(Pessoa cliente)
    {
        StringBuilder sql = new StringBuilder();
        sql.AppendLine("select * from venda");
        sql.AppendLine("where pessoa_cliente = @pessoa_cliente");
        sql.AppendLine("order by venda_datahora desc limit 1");
        using (var cmd = _Conexao.GetCommand(sql.ToString()))
        {
            cmd.Parameters.AddWithValue("pessoa_cliente", NpgsqlTypes.NpgsqlDbType.Bigint, cliente.Id);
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
    /// Matches on venda_id alone, without empresa_id, and binds the flag as Integer, where
    /// DefinirFiscal binds it as Smallint.
    /// </summary>
    public void AtualizarIsFiscal(long id, bool isfiscal)
    {
        using (var cmd = _Conexao.GetCommand("update venda set venda_isfiscal = @venda_isfiscal where venda_id = @venda_id"))
        {
            cmd.Parameters.AddWithValue("venda_isfiscal", NpgsqlTypes.NpgsqlDbType.Integer, isfiscal ? 1 : 0);
            cmd.Parameters.AddWithValue("venda_id", NpgsqlTypes.NpgsqlDbType.Bigint, id);
            _Conexao.Execute(cmd);
        }
    }

    /// <summary>
    /// Loads one sale of one company, or returns null when no row matches. CargaBusca.Grade swaps
    /// in a joined select that also returns the client names, the authorized person's name and the
    /// payment names; any other carga reads only v.*.
    /// </summary>
    public Venda Carregar(Empresa empresa, long id, CargaBusca carga)
    {
        StringBuilder sql = new StringBuilder();
        sql.AppendLine("select v.* from venda v");
        if (carga == CargaBusca.Grade)
        {
            // Clear throws away the plain select so the Grade column list and joins replace it.
            // The where clause appended below is shared by both forms.
            sql.Clear();
            sql.AppendLine("select v.*, p.pessoa_razaosocial, p.pessoa_nomefantasia, a.pessoaautorizado_nome,");
            sql.AppendLine("f.formacobranca_nome, c.condicaopagamento_nome from venda v");
            // These are inner joins, so under Grade a sale whose client, formacobranca or
            // condicaopagamento row is missing returns null, even though the plain load would find
            // it.
            sql.AppendLine("inner join pessoa p on p.pessoa_id = v.pessoa_cliente");
            // A left join, because pessoaautorizado_id may be null and the sale must still be
            // returned.
            sql.AppendLine("left join pessoaautorizado a on a.pessoaautorizado_id = v.pessoaautorizado_id");
            sql.AppendLine("inner join formacobranca f on f.formacobranca_id = v.formacobranca_id");
            sql.AppendLine("inner join condicaopagamento c on c.condicaopagamento_id = v.condicaopagamento_id");
        }
        sql.AppendLine("where v.empresa_id = @empresa_id and v.venda_id = @venda_id");
        using (var cmd = _Conexao.GetCommand(sql.ToString()))
        {
            cmd.Parameters.AddWithValue("empresa_id", NpgsqlTypes.NpgsqlDbType.Integer, empresa.Id);
            cmd.Parameters.AddWithValue("venda_id", NpgsqlTypes.NpgsqlDbType.Bigint, id);
            using (var reader = _Conexao.ExecuteReader(cmd))
            {
                if (reader.Read())
                {
                    var r = DataReaderToClass(reader);

                    if (carga == CargaBusca.Grade)
                    {
                        r.Cliente.RazaoSocial = reader["pessoa_razaosocial"].ToString();
                        r.Cliente.NomeFantasia = reader["pessoa_nomefantasia"].ToString();
                        // DataReaderToClass builds an Autorizado only when the column is not null,
                        // so the name is copied only for a present Autorizado with a positive Id.
                        if (r.Autorizado?.Id > 0)
                        {
                            r.Autorizado.Nome = reader["pessoaautorizado_nome"].ToString();
                        }
                        r.FormaCobranca.Nome = reader["formacobranca_nome"].ToString();
                        r.CondicaoPagamento.Nome = reader["condicaopagamento_nome"].ToString();
                    }

                    return r;
                }
            }
        }
        return null;
    }

    public List<Venda> Listar(Empresa empresa, TipoVenda? tipo, StatusVenda? status, DateTimeOffset? datai, DateTimeOffset? dataf, DateTime? previsaoI, DateTime? previsaoF, DateTime? validadeI, DateTime? validadeF, Pessoa cliente, GrupoPessoa grupoPessoa, Produto produto, Pessoa comissionado, StatusOrcamento? statusOrcamento, Indicacao indicacao, Obra obra, CargaBusca carga)
    {
        StringBuilder sql = new StringBuilder();
        sql.AppendLine("select v.* from venda v");
        if (carga == CargaBusca.Grade)
        {
            sql.Clear();
            sql.AppendLine("select v.*, p.pessoa_razaosocial, p.pessoa_nomefantasia, a.pessoaautorizado_nome,");
            sql.AppendLine("f.formacobranca_nome, c.condicaopagamento_nome, o.obra_nome,");
            // A correlated subquery sums the item totals of each sale. For a sale with no items,
            // sum returns SQL NULL rather than 0.
            sql.AppendLine("(select sum(vendaitem_total) from vendaitem i where i.venda_id = v.venda_id and i.empresa_id = v.empresa_id) as totalvenda from venda v");
            sql.AppendLine("inner join pessoa p on p.pessoa_id = v.pessoa_cliente");
            sql.AppendLine("left join pessoaautorizado a on a.pessoaautorizado_id = v.pessoaautorizado_id");
            sql.AppendLine("inner join formacobranca f on f.formacobranca_id = v.formacobranca_id");
            sql.AppendLine("inner join condicaopagamento c on c.condicaopagamento_id = v.condicaopagamento_id");
            // A left join, so sales without an obra still appear in the list.
            sql.AppendLine("left  join obra o on o.obra_id = v.obra_id");
        }
        // This always-true base condition lets every filter below be appended the same way, as
        // "and ...".
        sql.AppendLine("where 1 = 1");
        if (empresa?.Id > 0)
        {
            sql.AppendLine("and v.empresa_id = @empresa_id");
        }
        if (tipo.HasValue)
        {
            sql.AppendLine("and v.venda_tipo = @venda_tipo");
        }
        if (status.HasValue)
        {
            sql.AppendLine("and v.venda_status = @venda_status");
        }
        // All range bounds are inclusive. datai and dataf compare the timestamptz column; the
        // previsão and validade bounds compare date columns.
        if (datai.HasValue)
        {
            sql.AppendLine("and v.venda_datahora >= @datai");
        }
        if (dataf.HasValue)
        {
            sql.AppendLine("and v.venda_datahora <= @dataf");
        }
        if (previsaoI.HasValue)
        {
            sql.AppendLine("and v.venda_previsaoentrega >= @previsaoi");
        }
        if (previsaoF.HasValue)
        {
            sql.AppendLine("and v.venda_previsaoentrega <= @previsaof");
        }
        if (validadeI.HasValue)
        {
            sql.AppendLine("and v.venda_orcamentovalidade >= @validadei");
        }
        if (validadeF.HasValue)
        {
            sql.AppendLine("and v.venda_orcamentovalidade <= @validadef");
        }
        if (cliente?.Id > 0)
        {
            sql.AppendLine("and v.pessoa_cliente = @pessoa_cliente");
        }
        if (grupoPessoa?.Id > 0)
        {
            // Exists with a correlated subquery keeps each sale once, even when several rows
            // match, where a join would repeat it.
            sql.AppendLine("and exists(select 1 from pessoa where pessoa.pessoa_id = v.pessoa_cliente and pessoa.grupopessoa_id = @grupo_pessoa limit 1)");
        }
        if (produto?.Id > 0)
        {
            sql.AppendLine("and exists(select 1 from vendaitem i where i.venda_id = v.venda_id and i.empresa_id = v.empresa_id and i.produto_id = @produto_id limit 1)");
        }
        if (comissionado?.Id > 0)
        {
            sql.AppendLine("and exists(select 1 from vendacomissionado cm where cm.venda_id = v.venda_id and cm.empresa_id = v.empresa_id and cm.pessoa_id = @comissionado_id limit 1)");
        }
        if (statusOrcamento.HasValue)
        {
            // A statusOrcamento filter also forces venda_tipo 0. Combined with a tipo filter of
            // any other value, the query returns no rows.
            sql.AppendLine("and v.venda_tipo = 0 and v.venda_statusorcamento = @venda_statusorcamento");
        }
        if (indicacao?.Id > 0)
        {
            sql.AppendLine("and exists(select 1 from pessoa where indicacao_id = @indicacao_id and pessoa_id = v.pessoa_cliente limit 1)");
        }
        if (obra?.Id > 0)
        {
            sql.AppendLine("and v.obra_id = @obra_id");
        }
        // venda_id breaks ties between sales with equal timestamps, so the order stays the same
        // from one call to the next.
        sql.AppendLine("order by v.venda_datahora, v.venda_id");
        var result = new List<Venda>();
        using (var cmd = _Conexao.GetCommand(sql.ToString()))
        {
            if (empresa?.Id > 0)
            {
                cmd.Parameters.AddWithValue("empresa_id", NpgsqlTypes.NpgsqlDbType.Integer, empresa.Id);
            }
            if (tipo.HasValue)
            {
                cmd.Parameters.AddWithValue("venda_tipo", NpgsqlTypes.NpgsqlDbType.Smallint, Convert.ToInt32(tipo.Value));
            }
            if (status.HasValue)
            {
                cmd.Parameters.AddWithValue("venda_status", NpgsqlTypes.NpgsqlDbType.Smallint, Convert.ToInt32(status.Value));
            }
            if (datai.HasValue)
            {
                // Converted to UTC, the same way Salvar writes venda_datahora, so both sides of
                // the comparison are in the same zone.
                cmd.Parameters.AddWithValue("datai", NpgsqlTypes.NpgsqlDbType.TimestampTz, datai.Value.UtcDateTime);
            }
            if (dataf.HasValue)
            {
                cmd.Parameters.AddWithValue("dataf", NpgsqlTypes.NpgsqlDbType.TimestampTz, dataf.Value.UtcDateTime);
            }
            if (previsaoI.HasValue)
            {
                cmd.Parameters.AddWithValue("previsaoi", NpgsqlTypes.NpgsqlDbType.Date, previsaoI.Value);
            }
            if (previsaoF.HasValue)
            {
                cmd.Parameters.AddWithValue("previsaof", NpgsqlTypes.NpgsqlDbType.Date, previsaoF.Value);
            }
            if (validadeI.HasValue)
            {
                cmd.Parameters.AddWithValue("validadei", NpgsqlTypes.NpgsqlDbType.Date, validadeI.Value);
            }
            if (validadeF.HasValue)
            {
                cmd.Parameters.AddWithValue("validadef", NpgsqlTypes.NpgsqlDbType.Date, validadeF.Value);
            }
            if (cliente?.Id > 0)
            {
                cmd.Parameters.AddWithValue("pessoa_cliente", NpgsqlTypes.NpgsqlDbType.Bigint, cliente.Id);
            }
            if (grupoPessoa?.Id > 0)
            {
                cmd.Parameters.AddWithValue("grupo_pessoa", NpgsqlTypes.NpgsqlDbType.Bigint, grupoPessoa.Id);
            }
            if (produto?.Id > 0)
            {
                cmd.Parameters.AddWithValue("produto_id", NpgsqlTypes.NpgsqlDbType.Bigint, produto.Id);
            }
            if (comissionado?.Id > 0)
            {
                cmd.Parameters.AddWithValue("comissionado_id", NpgsqlTypes.NpgsqlDbType.Bigint, comissionado.Id);
            }
            if (statusOrcamento.HasValue)
            {
                cmd.Parameters.AddWithValue("venda_statusorcamento", NpgsqlTypes.NpgsqlDbType.Smallint, Convert.ToInt32(statusOrcamento.Value));
            }
            if (indicacao?.Id > 0)
            {
                cmd.Parameters.AddWithValue("indicacao_id", NpgsqlTypes.NpgsqlDbType.Integer, indicacao.Id);
            }
            if (obra?.Id > 0)
            {
                cmd.Parameters.AddWithValue("obra_id", NpgsqlTypes.NpgsqlDbType.Bigint, obra.Id);
            }
            using (var reader = _Conexao.ExecuteReader(cmd))
            {
                while (reader.Read())
                {
                    var r = DataReaderToClass(reader);

                    if (carga == CargaBusca.Grade)
                    {
                        r.Cliente.RazaoSocial = reader["pessoa_razaosocial"].ToString();
                        r.Cliente.NomeFantasia = reader["pessoa_nomefantasia"].ToString();
                        if (r.Autorizado?.Id > 0)
                        {
                            r.Autorizado.Nome = reader["pessoaautorizado_nome"].ToString();
                        }
                        r.FormaCobranca.Nome = reader["formacobranca_nome"].ToString();
                        r.CondicaoPagamento.Nome = reader["condicaopagamento_nome"].ToString();

                        // For a sale with no items, totalvenda is NULL, and ToString turns it into
                        // an empty string. 0M is passed as the fallback for that case.
                        r.Total = Funcoes.StrToDecimalDef(reader["totalvenda"].ToString(), 0M);

                        // DataReaderToClass always creates an Obra, so this positive Id test
                        // decides whether an obra name is read.
                        if (r.Obra?.Id > 0)
                        {
                            r.Obra.Nome = reader["obra_nome"].ToString();
                        }
                    }

                    result.Add(r);
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Maps the venda columns of the current row into a Venda and ignores any other columns.
    /// Related objects are stubs that carry only their ids. The nullable dates and
    /// pessoaautorizado_id are tested on their text with Funcoes.IsNull before parsing. A flag is
    /// true only when the stored smallint is exactly 1, so a stored 2 reads as false.
    /// venda_datahora goes through ToLocalTime, the reverse of the UtcDateTime used when writing.
    /// </summary>
    internal Venda DataReaderToClass(DbDataReader reader)
    {
        return new Venda
        {
            Id = long.Parse(reader["venda_id"].ToString()),
            IdEmpresa = int.Parse(reader["empresa_id"].ToString()),
            Tipo = (TipoVenda)short.Parse(reader["venda_tipo"].ToString()),
            Status = (StatusVenda)short.Parse(reader["venda_status"].ToString()),
            DataHora = Convert.ToDateTime(reader["venda_datahora"]).ToLocalTime(),
            ValidadeOrcamento = Funcoes.IsNull(reader["venda_orcamentovalidade"].ToString()) ? (DateTime?)null : DateTime.Parse(reader["venda_orcamentovalidade"].ToString()),
            PrevisaoEntrega = Funcoes.IsNull(reader["venda_previsaoentrega"].ToString()) ? (DateTime?)null : DateTime.Parse(reader["venda_previsaoentrega"].ToString()),
            Cliente = new Pessoa
            {
                Id = long.Parse(reader["pessoa_cliente"].ToString())
            },
            Autorizado = Funcoes.IsNull(reader["pessoaautorizado_id"].ToString()) ? null : new PessoaAutorizado { Id = long.Parse(reader["pessoaautorizado_id"].ToString()) },
            FormaCobranca = new FormaCobranca
            {
                Id = int.Parse(reader["formacobranca_id"].ToString())
            },
            CondicaoPagamento = new CondicaoPagamento
            {
                Id = int.Parse(reader["condicaopagamento_id"].ToString())
            },
            ObservacaoCompra = reader["venda_observacaocompra"].ToString(),
            ObservacaoFinanceiro = reader["venda_observacaofinanceiro"].ToString(),
            ObservacaoRomaneio = reader["venda_observacaoromaneio"].ToString(),
            IsFiscal = short.Parse(reader["venda_isfiscal"].ToString()) == 1,
            IsRetirado = short.Parse(reader["venda_isretirado"].ToString()) == 1,
            Comprador = reader["venda_comprador"].ToString(),
            IsJustificado = short.Parse(reader["venda_isjustificado"].ToString()) == 1,
            Justificativa = reader["venda_justificativa"].ToString(),
            ClienteEndereco = new PessoaEndereco
            {
                Id = long.Parse(reader["pessoaendereco_id"].ToString())
            },
            Obra = new Obra
            {
                Id = long.Parse(reader["obra_id"].ToString())
            },
            StatusOrcamento = (StatusOrcamento)short.Parse(reader["venda_statusorcamento"].ToString())
        };
    }
}
