/*
 * Saves and reads Dfe rows in a PostgreSQL table named dfe through Npgsql commands built on the
 * inherited _Conexao. Salvar passes the whole record to the sp_dfe stored procedure and copies the
 * id it returns back into the object. The update methods then rewrite a few columns of a row that
 * already exists, found by dfe_id. Carregar and Listar both turn rows into objects through
 * DataReaderToClass, while Listar builds its SQL text and its parameters in two separate passes
 * that must add matching conditions. Timestamps are written as UTC and converted to local time
 * when read.
 */
using Npgsql;
using NpgsqlTypes;
using Lorlaren.Core.Model;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace Lorlaren.Core.Dal.Ado.Postgresql
{
	/// <summary>
	/// Data access for Dfe on PostgreSQL, built on the shared connection handling of ClasseAdoPg
	/// and exposed through IDfeAdo.
	/// </summary>
	internal sealed class DfeAdoPg : ClasseAdoPg, IDfeAdo
	{
		public DfeAdoPg(Conexao conexao): base(conexao)
		{

		}

		/// <summary>
		/// Writes every column of the record in one stored procedure call. The caller's current Id
		/// goes in as _dfe_id, and the procedure's output _id then replaces it.
		/// </summary>
		public void Salvar(Dfe dfe)
		{
			using (var cmd = _Conexao.GetCommand("sp_dfe"))
			{
				cmd.CommandType = CommandType.StoredProcedure;

				cmd.Parameters.AddWithValue("_dfe_id", NpgsqlDbType.Bigint, dfe.Id);
				cmd.Parameters.AddWithValue("_empresa_id", NpgsqlDbType.Integer, dfe.IdEmpresa);
				// Booleans are stored as smallint 1 or 0. DataReaderToClass reads them back by
				// comparing with 1.
				cmd.Parameters.AddWithValue("_dfe_isemissaopropria", NpgsqlDbType.Smallint, (dfe.EmissaoPropria ? 1 : 0));
				cmd.Parameters.AddWithValue("_dfe_importacaoxml", NpgsqlDbType.Smallint, (dfe.ImportacaoXml ? 1 : 0));
				// Enums are sent as their integer values and are rebuilt in DataReaderToClass by
				// casting the stored integer back to the enum type.
				cmd.Parameters.AddWithValue("_dfe_modelo", NpgsqlDbType.Smallint, Convert.ToInt32(dfe.Modelo));
				cmd.Parameters.AddWithValue("_dfe_versaoaplicativo", NpgsqlDbType.Varchar, dfe.VersaoAplicativo);
				cmd.Parameters.AddWithValue("_dfe_status", NpgsqlDbType.Smallint, Convert.ToInt32(dfe.Status));
				cmd.Parameters.AddWithValue("_dfe_serie", NpgsqlDbType.Integer, dfe.Serie);
				cmd.Parameters.AddWithValue("_dfe_numero", NpgsqlDbType.Bigint, dfe.Numero);
				// DateTimeOffset values are stored as UTC. For example, 10:00 at -03:00 is written
				// as 13:00, and DataReaderToClass converts it back with ToLocalTime.
				cmd.Parameters.AddWithValue("_dfe_datahoraemissao", NpgsqlDbType.Timestamp, dfe.DataHoraEmissao.UtcDateTime);
				cmd.Parameters.AddWithValue("_dfe_datahoraoperacao", NpgsqlDbType.Timestamp, dfe.DataHoraOperacao.UtcDateTime);
				// NaturezaOperacao is dereferenced directly, so it must be set before saving.
				// Emitente and Destinatario, by contrast, may be null.
				cmd.Parameters.AddWithValue("_naturezaoperacao_id", NpgsqlDbType.Integer, dfe.NaturezaOperacao.Id);
				cmd.Parameters.AddWithValue("_dfe_ambiente", NpgsqlDbType.Smallint, Convert.ToInt32(dfe.Ambiente));
				cmd.Parameters.AddWithValue("_dfe_tipo", NpgsqlDbType.Smallint, Convert.ToInt32(dfe.Tipo));
				cmd.Parameters.AddWithValue("_dfe_tipoemissao", NpgsqlDbType.Smallint, Convert.ToInt32(dfe.TipoEmissao));
				cmd.Parameters.AddWithValue("_dfe_finalidade", NpgsqlDbType.Smallint, Convert.ToInt32(dfe.Finalidade));
				cmd.Parameters.AddWithValue("_dfe_isconsumidorfinal", NpgsqlDbType.Smallint, (dfe.IsConsumidorFinal ? 1 : 0));
				cmd.Parameters.AddWithValue("_dfe_presencacomprador", NpgsqlDbType.Smallint, Convert.ToInt32(dfe.PresencaComprador));
				// A person is linked only when its Id is above zero. A null Pessoa or one with Id
				// 0 is written as SQL NULL.
				cmd.Parameters.AddWithValue("_pessoa_emitente", NpgsqlDbType.Bigint, (dfe.Emitente?.Id > 0) ? (object)dfe.Emitente.Id : DBNull.Value);
				cmd.Parameters.AddWithValue("_pessoa_destinatario", NpgsqlDbType.Bigint, (dfe.Destinatario?.Id > 0) ? (object)dfe.Destinatario.Id : DBNull.Value);
				// Optional text fields become SQL NULL whenever Tools.Funcoes.IsNotNull rejects
				// them, so the procedure gets NULL rather than the raw value.
				cmd.Parameters.AddWithValue("_dfe_cnpjcupom", NpgsqlDbType.Varchar, Tools.Funcoes.IsNotNull(dfe.CnpjCupom) ? (object)dfe.CnpjCupom : DBNull.Value);
				cmd.Parameters.AddWithValue("_dfe_nomecupom", NpgsqlDbType.Varchar, Tools.Funcoes.IsNotNull(dfe.NomeCupom) ? (object)dfe.NomeCupom : DBNull.Value);
				cmd.Parameters.AddWithValue("_dfe_chaveacesso", NpgsqlDbType.Varchar, Tools.Funcoes.IsNotNull(dfe.ChaveAcesso) ? (object)dfe.ChaveAcesso : DBNull.Value);
				cmd.Parameters.AddWithValue("_dfe_versao", NpgsqlDbType.Varchar, Tools.Funcoes.IsNotNull(dfe.Versao) ? (object)dfe.Versao : DBNull.Value);
				cmd.Parameters.AddWithValue("_dfe_protocoloemissao", NpgsqlDbType.Varchar, Tools.Funcoes.IsNotNull(dfe.ProtocoloEmissao) ? (object)dfe.ProtocoloEmissao : DBNull.Value);
				cmd.Parameters.AddWithValue("_dfe_msgemissaocodigo", NpgsqlDbType.Varchar, Tools.Funcoes.IsNotNull(dfe.MsgEmissaoCodigo) ? (object)dfe.MsgEmissaoCodigo : DBNull.Value);
				cmd.Parameters.AddWithValue("_dfe_msgemissaomensagem", NpgsqlDbType.Varchar, Tools.Funcoes.IsNotNull(dfe.MsgEmissaoMensagem) ? (object)dfe.MsgEmissaoMensagem : DBNull.Value);
				cmd.Parameters.AddWithValue("_dfe_chaveacessocancelamento", NpgsqlDbType.Varchar, Tools.Funcoes.IsNotNull(dfe.ChaveAcessoCancelamento) ? (object)dfe.ChaveAcessoCancelamento : DBNull.Value);
				// A missing contingency time is written as NULL. A present one is converted to
				// UTC, the same way as the other timestamps.
				cmd.Parameters.AddWithValue("_dfe_datahoracontingencia", NpgsqlDbType.Timestamp, dfe.DataHoraContingencia.HasValue ? (object)dfe.DataHoraContingencia.Value.UtcDateTime : DBNull.Value);
				cmd.Parameters.AddWithValue("_dfe_justificativacontingencia", NpgsqlDbType.Varchar, Tools.Funcoes.IsNotNull(dfe.JustificativaContingencia) ? (object)dfe.JustificativaContingencia : DBNull.Value);
				cmd.Parameters.AddWithValue("_dfe_informacoesadicionaisfisco", NpgsqlDbType.Varchar, dfe.InformacoesAdicionaisFisco);
				cmd.Parameters.AddWithValue("_dfe_informacoescomplementares", NpgsqlDbType.Varchar, dfe.InformacoesComplementares);
				// Optional enum fields follow one pattern: a value is sent as its integer, and a
				// missing one as NULL.
				cmd.Parameters.AddWithValue("_dfe_tiponotadebito", NpgsqlDbType.Smallint, dfe.TipoNotaDebito.HasValue ? (object)Convert.ToInt32(dfe.TipoNotaDebito.Value) : DBNull.Value);
				cmd.Parameters.AddWithValue("_dfe_tiponotacredito", NpgsqlDbType.Smallint, dfe.TipoNotaCredito.HasValue ? (object)Convert.ToInt32(dfe.TipoNotaCredito.Value) : DBNull.Value);
				cmd.Parameters.AddWithValue("_dfe_datahoraprevisaoentrega", NpgsqlDbType.Timestamp, dfe.DataHoraPrevisaoEntrega.HasValue ? (object)dfe.DataHoraPrevisaoEntrega.Value.UtcDateTime : DBNull.Value);
				cmd.Parameters.AddWithValue("_dfe_compragovtipoentegov", NpgsqlDbType.Smallint, dfe.CompraGovTipoEnteGov.HasValue ? (object)Convert.ToInt32(dfe.CompraGovTipoEnteGov.Value) : DBNull.Value);
				cmd.Parameters.AddWithValue("_dfe_compragovtipooperacao", NpgsqlDbType.Smallint, dfe.CompraGovTipoOperacao.HasValue ? (object)Convert.ToInt32(dfe.CompraGovTipoOperacao.Value) : DBNull.Value);
				cmd.Parameters.AddWithValue("_dfe_compragovpercentualreducao", NpgsqlDbType.Numeric, dfe.CompraGovPercentualReducao.HasValue ? (object)dfe.CompraGovPercentualReducao.Value : DBNull.Value);
				// Output parameter that receives the row id produced by sp_dfe. It is read back
				// after Execute.
				cmd.Parameters.Add("_id", NpgsqlDbType.Bigint).Direction = ParameterDirection.Output;

				_Conexao.Execute(cmd);

				// The returned value is converted through its string form. The object's existing
				// Id is passed as the fallback when that string cannot be turned into a long.
				dfe.Id = Tools.Funcoes.StrToLongDef(cmd.Parameters["_id"].Value.ToString(), dfe.Id);
			}
		}

		/// <summary>
		/// Overwrites only the access key of an existing row, matched by dfe.Id. It changes nothing
		/// when no row has that id.
		/// </summary>
		public void SalvarChave(Dfe dfe)
		{
			using (var cmd = _Conexao.GetCommand("update dfe set dfe_chaveacesso = @dfe_chaveacesso where dfe_id = @dfe_id;"))
			{
				cmd.Parameters.AddWithValue("dfe_chaveacesso", NpgsqlDbType.Varchar, dfe.ChaveAcesso);
				cmd.Parameters.AddWithValue("dfe_id", NpgsqlDbType.Bigint, dfe.Id);

				_Conexao.Execute(cmd);
			}
		}

		/// <summary>
		/// Stores the session number, or SQL NULL when NumeroSessao has no value.
		/// </summary>
		public void SalvarNumeroSessao(Dfe dfe)
		{
			using (var cmd = _Conexao.GetCommand("update dfe set dfe_numerosessao = @dfe_numerosessao where dfe_id = @dfe_id;"))
			{
				cmd.Parameters.AddWithValue("dfe_numerosessao", NpgsqlDbType.Integer, dfe.NumeroSessao.HasValue ? (object)dfe.NumeroSessao.Value : DBNull.Value);
				cmd.Parameters.AddWithValue("dfe_id", NpgsqlDbType.Bigint, dfe.Id);

				_Conexao.Execute(cmd);
			}
		}

		/// <summary>
		/// Rewrites the status together with the emission results: access keys, protocol and return
		/// code and message.
		/// </summary>
		public void DefinirStatus(Dfe dfe)
		{
			var sql = new StringBuilder();
			sql.AppendLine("update dfe set");
			sql.AppendLine("	dfe_chaveacesso = @dfe_chaveacesso,");
			sql.AppendLine("	dfe_chaveacessocancelamento = @dfe_chaveacessocancelamento,");
			sql.AppendLine("	dfe_protocoloemissao = @dfe_protocoloemissao,");
			sql.AppendLine("	dfe_msgemissaocodigo = @dfe_msgemissaocodigo,");
			sql.AppendLine("	dfe_msgemissaomensagem = @dfe_msgemissaomensagem,");
			sql.AppendLine("	dfe_status = @dfe_status");
			sql.AppendLine("where dfe_id = @dfe_id;");

			using (var cmd = _Conexao.GetCommand(sql.ToString()))
			{
				// Unlike Salvar, null strings here are written as empty text instead of NULL. Both
				// come back as empty strings in DataReaderToClass, because NULL is read through
				// ToString.
				cmd.Parameters.AddWithValue("dfe_chaveacesso", NpgsqlDbType.Varchar, dfe.ChaveAcesso ?? string.Empty);
				cmd.Parameters.AddWithValue("dfe_chaveacessocancelamento", NpgsqlDbType.Varchar, dfe.ChaveAcessoCancelamento ?? string.Empty);
				cmd.Parameters.AddWithValue("dfe_protocoloemissao", NpgsqlDbType.Varchar, dfe.ProtocoloEmissao ?? string.Empty);
				cmd.Parameters.AddWithValue("dfe_msgemissaocodigo", NpgsqlDbType.Varchar, dfe.MsgEmissaoCodigo ?? string.Empty);
				cmd.Parameters.AddWithValue("dfe_msgemissaomensagem", NpgsqlDbType.Varchar, dfe.MsgEmissaoMensagem ?? string.Empty);
				cmd.Parameters.AddWithValue("dfe_status", NpgsqlDbType.Smallint, Convert.ToInt32(dfe.Status));
				cmd.Parameters.AddWithValue("dfe_id", NpgsqlDbType.Bigint, dfe.Id);

				_Conexao.Execute(cmd);
			}
		}

		/// <summary>
		/// Links the document to a delivery list by storing romaneio.Id in romaneio_id. Both
		/// objects are dereferenced, so neither may be null.
		/// </summary>
		public void LinkarRomaneio(Dfe dfe, RomaneioEntrega romaneio)
		{
			using (var cmd = _Conexao.GetCommand("update dfe set romaneio_id = @romaneio_id where dfe_id = @dfe_id"))
			{
				cmd.Parameters.AddWithValue("romaneio_id", NpgsqlDbType.Bigint, romaneio.Id);
				cmd.Parameters.AddWithValue("dfe_id", NpgsqlDbType.Bigint, dfe.Id);

				_Conexao.Execute(cmd);
			}
		}

		/// <summary>
		/// Deletes the row with the given id. A missing id simply matches no row.
		/// </summary>
		public void Excluir(long id)
		{
			using (var cmd = _Conexao.GetCommand("delete from dfe where dfe_id = @dfe_id"))
			{
				cmd.Parameters.AddWithValue("dfe_id", NpgsqlDbType.Bigint, id);

				_Conexao.Execute(cmd);
			}
		}

		/// <summary>
		/// Loads one document by id and maps only the first row. It returns null when no row
		/// matches.
		/// </summary>
		public Dfe Carregar(long id)
		{
			using (var cmd = _Conexao.GetCommand("select * from dfe where dfe_id = @dfe_id"))
			{
				cmd.Parameters.AddWithValue("dfe_id", NpgsqlDbType.Bigint, id);

				// The reader is disposed when the mapped object returns, before the command is
				// disposed.
				using (var reader = _Conexao.ExecuteReader(cmd))
					if (reader.Read())
						return DataReaderToClass(reader);
			}

			return null;
		}

		/// <summary>
		/// Searches documents. Each argument that is null, has no items, or refers to an object
		/// whose Id is not above zero adds no condition. The only filter always applied is
		/// emissaoPropria.
		/// </summary>
		public List<Dfe> Listar(bool emissaoPropria, Empresa empresa, DfeAmbiente? ambiente, DfeTipo? tipo, string chave, DfeModelo[] modelos, DfeStatus[] status, int? serie, long? numero, DateTimeOffset? emissaoDataI, DateTimeOffset? emissaoDataF, DateTimeOffset? operacaoDataI, DateTimeOffset? operacaoDataF, Pessoa emitente, GrupoPessoa grupoemitente, Pessoa destinatario, GrupoPessoa grupodestinatario, NaturezaOperacao natureza, Produto produto, bool? isEntradaEstoque, RomaneioEntrega romaneio, CargaBusca carga)
		{
			var sql = new StringBuilder();
			// Default query: bare dfe columns, which DataReaderToClass alone can map.
			sql.AppendLine("select dfe.* from dfe");

			// Grade mode replaces the query with one that also pulls the person, the nature name
			// and the totals, so the list can be shown without further lookups.
			if (carga == CargaBusca.Grade)
			{
				sql.Clear();
				sql.AppendLine("select dfe.*, pessoa.pessoa_razaosocial, pessoa.pessoa_nomefantasia, pessoa.pessoa_cnpj,");
				sql.AppendLine("nat.naturezaoperacao_nome, dfe_total.* ");
				// The hasconhecimento column exists only when emissaoPropria is false. The mapping
				// below reads it under the same condition.
				if (!emissaoPropria)
					sql.AppendLine(", exists(select from dfe_conhecimento_transporte where dfe_id = dfe.dfe_id limit 1) as hasconhecimento");
				sql.AppendLine("from dfe");
				sql.AppendLine("inner join dfe_total            on dfe_total.dfe_id = dfe.dfe_id");
				// Joins the recipient if there is one, and otherwise the issuer. Because these are
				// inner joins, Grade mode skips documents with no person or no dfe_total row.
				sql.AppendLine("inner join pessoa               on pessoa.pessoa_id = coalesce(dfe.pessoa_destinatario, dfe.pessoa_emitente)");
				sql.AppendLine("inner join naturezaoperacao nat on nat.naturezaoperacao_id = dfe.naturezaoperacao_id");
			}
			else if (isEntradaEstoque == false)
				sql.AppendLine("inner join naturezaoperacao nat on nat.naturezaoperacao_id = dfe.naturezaoperacao_id");

			// The group filters are joins on extra aliases of pessoa, so a document must have an
			// issuer or recipient in that group.
			if (grupoemitente?.Id > 0)
				sql.AppendLine($"inner join pessoa p2  on p2.pessoa_id = dfe.pessoa_emitente and p2.grupopessoa_id = {grupoemitente?.Id}");
			if (grupodestinatario?.Id > 0)
				sql.AppendLine($"inner join pessoa p3  on p3.pessoa_id = dfe.pessoa_destinatario and p3.grupopessoa_id = {grupodestinatario?.Id}");

			// This clause is always present, so every later condition can begin with "and".
			sql.AppendLine("where dfe.dfe_isemissaopropria = @dfe_isemissaopropria");

			if (empresa?.Id > 0)
				sql.AppendLine("and dfe.empresa_id = @empresa_id");
			if (ambiente != null)
				sql.AppendLine("and dfe_ambiente = @dfe_ambiente");
			if (tipo != null)
				sql.AppendLine("and dfe_tipo = @dfe_tipo");
			// The key is passed unchanged to LIKE. Any wildcards must come from the caller, so a
			// key without them matches exactly.
			if (Tools.Funcoes.IsNotNull(chave))
				sql.AppendLine("and dfe_chaveacesso like @dfe_chaveacesso");
			if (modelos != null && modelos.Any())
				sql.AppendLine($"and dfe_modelo in ({string.Join(", ", modelos.Cast<int>().ToArray())})");
			if (status != null && status.Any())
				sql.AppendLine($"and dfe_status in ({string.Join(", ", status.Cast<int>().ToArray())})");
			// With both bounds the range is inclusive through BETWEEN. With one bound it is open
			// on the other side.
			if (emissaoDataI != null && emissaoDataF != null)
				sql.AppendLine("and dfe_datahoraemissao between @emissaoi and @emissaof");
			else if (emissaoDataI != null)
				sql.AppendLine("and dfe_datahoraemissao >= @emissaoi");
			else if (emissaoDataF != null)
				sql.AppendLine("and dfe_datahoraemissao <= @emissaof");
			// The operation-date range follows the same rules as the emission-date range above.
			if (operacaoDataI != null && operacaoDataF != null)
				sql.AppendLine("and dfe_datahoraoperacao between @operacaoDataI and @operacaoDataF");
			else if (operacaoDataI != null)
				sql.AppendLine("and dfe_datahoraoperacao >= @operacaoDataI");
			else if (operacaoDataF != null)
				sql.AppendLine("and dfe_datahoraoperacao <= @operacaoDataF");

			if (emitente?.Id > 0)
				sql.AppendLine("and dfe.pessoa_emitente = @pessoa_emitente");
			if (destinatario?.Id > 0)
				sql.AppendLine("and dfe.pessoa_destinatario = @pessoa_destinatario");
			if (natureza?.Id > 0)
				sql.AppendLine("and dfe.naturezaoperacao_id = @naturezaoperacao_id");
			// Matches documents that contain at least one item with the given product.
			if (produto?.Id > 0)
				sql.AppendLine("and exists(select from dfe_item where dfe_item.dfe_id = dfe.dfe_id and dfe_item.produto_id = @produto_id limit 1)");
			if (serie != null)
				sql.AppendLine("and dfe_serie = @dfe_serie");
			if (numero != null)
				sql.AppendLine("and dfe_numero = @dfe_numero");
			if (romaneio?.Id > 0)
				sql.AppendLine("and romaneio_id = @romaneio_id");

			// True keeps documents that have a stock entry, and false keeps those without one.
			// False also needs the nat alias, which is joined either by Grade mode or by the else
			// branch above.
			if (isEntradaEstoque != null)
			{
				sql.AppendLine("and " + (isEntradaEstoque.Value ? "exists" : "not exists") + "(select from dfe_entrada_estoque where dfe_entrada_estoque.dfe_id = dfe.dfe_id)");
				if (isEntradaEstoque == false)
					sql.AppendLine("and nat.naturezaoperacao_ignorarentradaestoque = 0");
			}

			// An empty list, never null, is returned when nothing matches.
			var list = new List<Dfe>();

			using (var cmd = _Conexao.GetCommand(sql.ToString()))
			{
				// Parameters are added under the same conditions that added their clauses. A
				// clause added without its parameter would fail when the command runs.
				cmd.Parameters.AddWithValue("dfe_isemissaopropria", NpgsqlDbType.Smallint, (emissaoPropria ? 1 : 0));

				if (empresa?.Id > 0)
					cmd.Parameters.AddWithValue("empresa_id", NpgsqlDbType.Integer, empresa.Id);
				if (ambiente != null)
					cmd.Parameters.AddWithValue("dfe_ambiente", NpgsqlDbType.Smallint, Convert.ToInt32(ambiente.Value));
				if (tipo != null)
					cmd.Parameters.AddWithValue("dfe_tipo", NpgsqlDbType.Smallint, Convert.ToInt32(tipo.Value));
				if (Tools.Funcoes.IsNotNull(chave))
					cmd.Parameters.AddWithValue("dfe_chaveacesso", NpgsqlDbType.Varchar, chave);
				// Each date bound is added on its own, which covers both the BETWEEN form and the
				// single-bound forms.
				if (emissaoDataI != null)
					cmd.Parameters.AddWithValue("emissaoi", NpgsqlDbType.Timestamp, emissaoDataI.Value.UtcDateTime);
				if (emissaoDataF != null)
					cmd.Parameters.AddWithValue("emissaof", NpgsqlDbType.Timestamp, emissaoDataF.Value.UtcDateTime);
				if (operacaoDataI != null)
					cmd.Parameters.AddWithValue("operacaoDataI", NpgsqlDbType.Timestamp, operacaoDataI.Value.UtcDateTime);
				if (operacaoDataF != null)
					cmd.Parameters.AddWithValue("operacaoDataF", NpgsqlDbType.Timestamp, operacaoDataF.Value.UtcDateTime);
				if (emitente?.Id > 0)
					cmd.Parameters.AddWithValue("pessoa_emitente", NpgsqlDbType.Bigint, emitente.Id);
				if (destinatario?.Id > 0)
					cmd.Parameters.AddWithValue("pessoa_destinatario", NpgsqlDbType.Bigint, destinatario.Id);
				if (natureza?.Id > 0)
					cmd.Parameters.AddWithValue("naturezaoperacao_id", NpgsqlDbType.Integer, natureza.Id);
				if (produto?.Id > 0)
					cmd.Parameters.AddWithValue("produto_id", NpgsqlDbType.Bigint, produto.Id);
				if (serie != null)
					cmd.Parameters.AddWithValue("dfe_serie", NpgsqlDbType.Integer, serie);
				if (numero != null)
					cmd.Parameters.AddWithValue("dfe_numero", NpgsqlDbType.Integer, numero);
				if (romaneio?.Id > 0)
					cmd.Parameters.AddWithValue("romaneio_id", NpgsqlDbType.Bigint, romaneio.Id);

				// Each row is mapped to its basic fields first. Grade mode then fills in the extra
				// joined columns.
				using (var reader = _Conexao.ExecuteReader(cmd))
					while (reader.Read())
					{
						var dfe = DataReaderToClass(reader);

						// Only Grade mode selected these columns, so they are read only in that
						// mode.
						if (carga == CargaBusca.Grade)
						{
							// The joined person was chosen by coalesce, which prefers the
							// recipient, so its data goes to Destinatario when it is set and to
							// Emitente otherwise.
							if (dfe.Destinatario?.Id > 0)
							{
								dfe.Destinatario.RazaoSocial = reader["pessoa_razaosocial"].ToString();
								dfe.Destinatario.NomeFantasia = reader["pessoa_nomefantasia"].ToString();
								dfe.Destinatario.Cnpj = reader["pessoa_cnpj"].ToString();
							}
							else if (dfe.Emitente?.Id > 0)
							{
								dfe.Emitente.RazaoSocial = reader["pessoa_razaosocial"].ToString();
								dfe.Emitente.NomeFantasia = reader["pessoa_nomefantasia"].ToString();
								dfe.Emitente.Cnpj = reader["pessoa_cnpj"].ToString();
							}
							
							if (dfe.NaturezaOperacao?.Id > 0)
								dfe.NaturezaOperacao.Nome = reader["naturezaoperacao_nome"].ToString();

							// The totals are mapped from the same row, because dfe_total.* is part
							// of the Grade select.
							dfe.Totais = new DfeTotalAdoPg(_ConexaoOrigem).DataReaderToClass(reader);

							// The boolean from the exists subquery is turned into its string form
							// and parsed back, as "True" or "False".
							if (!emissaoPropria)
								dfe.HasConhecimento = bool.Parse(reader["hasconhecimento"].ToString());
						}

						list.Add(dfe);
					}
			}

			return list;
		}

		/// <summary>
		/// Builds a Dfe from the current row by converting each column's string form. Every dfe
		/// column must be present in the row, and a NULL in a required numeric column makes its
		/// Parse call throw.
		/// </summary>
		internal Dfe DataReaderToClass(NpgsqlDataReader reader)
		{
			// NULL columns read as empty strings. Text fields therefore become empty rather than
			// null, and the nullable fields use IsNotNull or IsNull to decide between a value and
			// null. RomaneioEntrega is always created, with Id 0 when no delivery list is linked.
			var obj = new Dfe
			{
				Id = long.Parse(reader["dfe_id"].ToString()),
				IdEmpresa = int.Parse(reader["empresa_id"].ToString()),
				EmissaoPropria = short.Parse(reader["dfe_isemissaopropria"].ToString()) == 1,
				ImportacaoXml = short.Parse(reader["dfe_importacaoxml"].ToString()) == 1,
				Modelo = (DfeModelo)int.Parse(reader["dfe_modelo"].ToString()),
				VersaoAplicativo = reader["dfe_versaoaplicativo"].ToString(),
				Status = (DfeStatus)int.Parse(reader["dfe_status"].ToString()),
				Serie = int.Parse(reader["dfe_serie"].ToString()),
				Numero = long.Parse(reader["dfe_numero"].ToString()),
				DataHoraEmissao = Convert.ToDateTime(reader["dfe_datahoraemissao"]).ToLocalTime(),
				DataHoraOperacao = Convert.ToDateTime(reader["dfe_datahoraoperacao"]).ToLocalTime(),
				NaturezaOperacao = new NaturezaOperacao
				{
					Id = int.Parse(reader["naturezaoperacao_id"].ToString()),
				},
				Ambiente = (DfeAmbiente)int.Parse(reader["dfe_ambiente"].ToString()),
				Tipo = (DfeTipo)int.Parse(reader["dfe_tipo"].ToString()),
				TipoEmissao = (DfeTipoEmissao)int.Parse(reader["dfe_tipoemissao"].ToString()),
				Finalidade = (DfeFinalidade)int.Parse(reader["dfe_finalidade"].ToString()),
				IsConsumidorFinal = int.Parse(reader["dfe_isconsumidorfinal"].ToString()) == 1,
				PresencaComprador = (DfePresencaComprador)int.Parse(reader["dfe_presencacomprador"].ToString()),
				Emitente = Tools.Funcoes.IsNotNull(reader["pessoa_emitente"].ToString()) ? new Pessoa { Id = long.Parse(reader["pessoa_emitente"].ToString()) } : null,
				Destinatario = Tools.Funcoes.IsNotNull(reader["pessoa_destinatario"].ToString()) ? new Pessoa { Id = long.Parse(reader["pessoa_destinatario"].ToString()) } : null,
				CnpjCupom = reader["dfe_cnpjcupom"].ToString(),
				NomeCupom = reader["dfe_nomecupom"].ToString(),
				ChaveAcesso = reader["dfe_chaveacesso"].ToString(),
				NumeroSessao = Tools.Funcoes.IsNotNull(reader["dfe_numerosessao"].ToString()) ? int.Parse(reader["dfe_numerosessao"].ToString()) : (int?)null,
				Versao = reader["dfe_versao"].ToString(),
				ProtocoloEmissao = reader["dfe_protocoloemissao"].ToString(),
				MsgEmissaoCodigo = reader["dfe_msgemissaocodigo"].ToString(),
				MsgEmissaoMensagem = reader["dfe_msgemissaomensagem"].ToString(),
				ChaveAcessoCancelamento = reader["dfe_chaveacessocancelamento"].ToString(),
				DataHoraContingencia = Tools.Funcoes.IsNotNull(reader["dfe_datahoracontingencia"].ToString()) ? (DateTimeOffset?)Convert.ToDateTime(reader["dfe_datahoracontingencia"]).ToLocalTime() : null,
				JustificativaContingencia = reader["dfe_justificativacontingencia"].ToString(),
				InformacoesAdicionaisFisco = reader["dfe_informacoesadicionaisfisco"].ToString(),
				InformacoesComplementares = reader["dfe_informacoescomplementares"].ToString(),
				RomaneioEntrega = new RomaneioEntrega { Id = Tools.Funcoes.IsNotNull(reader["romaneio_id"].ToString()) ? long.Parse(reader["romaneio_id"].ToString()) : 0 },
				TipoNotaDebito = !Tools.Funcoes.IsNull(reader["dfe_tiponotadebito"].ToString()) ? (DfeTipoNotaDebito)int.Parse(reader["dfe_tiponotadebito"].ToString()) : (DfeTipoNotaDebito?)null,
				TipoNotaCredito = !Tools.Funcoes.IsNull(reader["dfe_tiponotacredito"].ToString()) ? (DfeTipoNotaCredito)int.Parse(reader["dfe_tiponotacredito"].ToString()) : (DfeTipoNotaCredito?)null,
				DataHoraPrevisaoEntrega = !Tools.Funcoes.IsNull(reader["dfe_datahoraprevisaoentrega"].ToString()) ? (DateTimeOffset?)Convert.ToDateTime(reader["dfe_datahoraprevisaoentrega"]).ToLocalTime() : (DateTimeOffset?)null,
				CompraGovTipoEnteGov = !Tools.Funcoes.IsNull(reader["dfe_compragovtipoentegov"].ToString()) ? (DfeTipoEnteGov)int.Parse(reader["dfe_compragovtipoentegov"].ToString()) : (DfeTipoEnteGov?)null,
				CompraGovTipoOperacao = !Tools.Funcoes.IsNull(reader["dfe_compragovtipooperacao"].ToString()) ? (DfeTipoOperacaoGovernamental)int.Parse(reader["dfe_compragovtipooperacao"].ToString()) : (DfeTipoOperacaoGovernamental?)null,
				CompraGovPercentualReducao = !Tools.Funcoes.IsNull(reader["dfe_compragovpercentualreducao"].ToString()) ? (decimal?)decimal.Parse(reader["dfe_compragovpercentualreducao"].ToString()) : null
			};

			// Related people and the nature of operation carry only their Id here. Listar fills
			// their names in Grade mode.
			return obj;
		}
	}
}
