/*
 * Stores and queries the location history of sample units in PostgreSQL, where rows sharing a uuid
 * belong to one unit and the current one has isatual = 1. Salvar and Transferir call stored
 * procedures, while the other methods run SQL built here on the base class connection. Listar and
 * ContarUnidadesAtuais build queries with optional filters. DesativarUnidades and ReativarUnidades
 * switch the current flag for all units of one note at once. Row-to-object mapping goes through
 * DataReaderToClass.
 */
using Npgsql;

namespace Lorlaren.Core.Dal.Ado.Postgresql;

internal sealed class AmostraItemLocalizacaoAdoPg : ClasseAdoPg, IAmostraItemLocalizacaoAdo {

	public AmostraItemLocalizacaoAdoPg( Conexao conexao ) : base( conexao ) { }

	public void Salvar( AmostraItemLocalizacao localizacao ) {
		// Follows the same save pattern as the item. The timestamp is sent as UTC to a timestamptz
		// parameter, and IsAtual travels as smallint 1 or 0.
		using var command = _Conexao.GetCommand( "sp_amostraitem_localizacao" );
		command.CommandType = System.Data.CommandType.StoredProcedure;
		command.Parameters.AddWithValue( "_amostraitemlocalizacao_id", NpgsqlTypes.NpgsqlDbType.Bigint, localizacao.Id );
		command.Parameters.AddWithValue( "_amostraitemlocalizacao_uuid", NpgsqlTypes.NpgsqlDbType.Uuid, localizacao.Uuid );
		command.Parameters.AddWithValue( "_amostraitem_id", NpgsqlTypes.NpgsqlDbType.Bigint, localizacao.Item.Id );
		command.Parameters.AddWithValue( "_empresa_id", NpgsqlTypes.NpgsqlDbType.Integer, localizacao.Empresa.Id );
		command.Parameters.AddWithValue( "_usuario_id", NpgsqlTypes.NpgsqlDbType.Integer, localizacao.Usuario.Id );
		command.Parameters.AddWithValue( "_amostraitemlocalizacao_datahora", NpgsqlTypes.NpgsqlDbType.TimestampTz, localizacao.DataHora.UtcDateTime );
		command.Parameters.AddWithValue( "_amostraitemlocalizacao_isatual", NpgsqlTypes.NpgsqlDbType.Smallint, localizacao.IsAtual ? 1 : 0 );
		command.Parameters.AddWithValue( "_amostraitemlocalizacao_observacao", NpgsqlTypes.NpgsqlDbType.Varchar, Lorlaren.Tools.Funcoes.IsNotNull( localizacao.Observacao ) ? localizacao.Observacao! : DBNull.Value );
		command.Parameters.Add( "_id", NpgsqlTypes.NpgsqlDbType.Bigint );
		command.Parameters[ "_id" ].Direction = System.Data.ParameterDirection.Output;

		_Conexao.Execute( command );
		// The _id output is converted by StrToLongDef into localizacao.Id, with the previous Id as
		// the second argument.
		localizacao.Id = Lorlaren.Tools.Funcoes.StrToLongDef( command.Parameters[ "_id" ].Value.ToString(), localizacao.Id );
	}

	public void Excluir( long id ) {
		using var command = _Conexao.GetCommand( @"delete from amostraitem_localizacao where amostraitemlocalizacao_id = @amostraitemlocalizacao_id" );
		command.Parameters.AddWithValue( "amostraitemlocalizacao_id", NpgsqlTypes.NpgsqlDbType.Bigint, id );
		_Conexao.Execute( command );
	}

	/// <summary>
	/// The unit is identified only by its uuid, with no row id passed. Nothing is read back after
	/// execution.
	/// </summary>
	public void Transferir( Guid uuid, Empresa destino, Usuario usuario, DateTimeOffset datahora, string? observacao ) {
		using var command = _Conexao.GetCommand( "sp_amostraitem_localizacao_transferir" );
		command.CommandType = System.Data.CommandType.StoredProcedure;
		command.Parameters.AddWithValue( "_amostraitemlocalizacao_uuid", NpgsqlTypes.NpgsqlDbType.Uuid, uuid );
		command.Parameters.AddWithValue( "_empresa_id", NpgsqlTypes.NpgsqlDbType.Integer, destino.Id );
		command.Parameters.AddWithValue( "_usuario_id", NpgsqlTypes.NpgsqlDbType.Integer, usuario.Id );
		command.Parameters.AddWithValue( "_amostraitemlocalizacao_datahora", NpgsqlTypes.NpgsqlDbType.TimestampTz, datahora.UtcDateTime );
		command.Parameters.AddWithValue( "_amostraitemlocalizacao_observacao", NpgsqlTypes.NpgsqlDbType.Varchar, Lorlaren.Tools.Funcoes.IsNotNull( observacao ) ? observacao! : DBNull.Value );
		command.Parameters.Add( "_id", NpgsqlTypes.NpgsqlDbType.Bigint );
		command.Parameters[ "_id" ].Direction = System.Data.ParameterDirection.Output;

		_Conexao.Execute( command );
	}

	public AmostraItemLocalizacao? Carregar( long id ) {
		using var command = _Conexao.GetCommand( @"select * from amostraitem_localizacao where amostraitemlocalizacao_id = @amostraitemlocalizacao_id" );
		command.Parameters.AddWithValue( "amostraitemlocalizacao_id", NpgsqlTypes.NpgsqlDbType.Bigint, id );

		using var reader = _Conexao.ExecuteReader( command );
		if ( reader.Read() )
			return DataReaderToClass( reader );

		return null;
	}

	public AmostraItemLocalizacao? CarregarAtual( Guid uuid ) {
		// Matches the uuid and isatual = 1. The query has no ordering, so if several rows match,
		// only the first one read is returned; with none it returns null.
		using var command = _Conexao.GetCommand( @"select * from amostraitem_localizacao where amostraitemlocalizacao_uuid = @amostraitemlocalizacao_uuid and amostraitemlocalizacao_isatual = 1" );
		command.Parameters.AddWithValue( "amostraitemlocalizacao_uuid", NpgsqlTypes.NpgsqlDbType.Uuid, uuid );

		using var reader = _Conexao.ExecuteReader( command );
		if ( reader.Read() )
			return DataReaderToClass( reader );

		return null;
	}

	public List<AmostraItemLocalizacao> Listar( AmostraItem? item, Empresa? empresa, Guid? uuid, bool? isAtual, Produto? produto, Amostra? amostra, CargaBusca carga ) {
		var sb = new System.Text.StringBuilder();
		// The plain query still joins amostraitem because the produto and amostra filters below
		// test amostraitem columns.
		sb.AppendLine( "select amostraitem_localizacao.* from amostraitem_localizacao" );
		sb.AppendLine( "inner join amostraitem on amostraitem.amostraitem_id = amostraitem_localizacao.amostraitem_id" );

		// Grade mode replaces the select with one that also joins note, product, unit, company and
		// user. These inner joins leave out locations whose related rows are missing.
		if ( carga == CargaBusca.Grade ) {
			sb.Clear();
			sb.AppendLine( "select amostraitem_localizacao.*, produto.produto_nome, unidademedida.unidademedida_sigla," );
			sb.AppendLine( "empresa.empresa_nomefantasia, usuario.usuario_nome, amostraitem.produto_id, amostraitem.amostra_id," );
			sb.AppendLine( "amostra.amostra_numeronota, amostra.amostra_dataentrada" );
			sb.AppendLine( "from amostraitem_localizacao" );
			sb.AppendLine( "inner join amostraitem   on amostraitem.amostraitem_id      = amostraitem_localizacao.amostraitem_id" );
			sb.AppendLine( "inner join amostra       on amostra.amostra_id              = amostraitem.amostra_id" );
			sb.AppendLine( "inner join produto       on produto.produto_id              = amostraitem.produto_id" );
			sb.AppendLine( "inner join unidademedida on unidademedida.unidademedida_id  = produto.unidademedida_id" );
			sb.AppendLine( "inner join empresa       on empresa.empresa_id              = amostraitem_localizacao.empresa_id" );
			sb.AppendLine( "inner join usuario       on usuario.usuario_id              = amostraitem_localizacao.usuario_id" );
		}

		// Object filters apply only for a non-null object with Id above zero. The uuid and isAtual
		// filters apply whenever they have a value, so isAtual false selects rows with 0 rather
		// than being ignored.
		sb.AppendLine( "where 1 = 1" );
		if ( item?.Id > 0 )
			sb.AppendLine( "and amostraitem_localizacao.amostraitem_id = @amostraitem_id" );
		if ( empresa?.Id > 0 )
			sb.AppendLine( "and amostraitem_localizacao.empresa_id = @empresa_id" );
		if ( uuid != null )
			sb.AppendLine( "and amostraitem_localizacao.amostraitemlocalizacao_uuid = @amostraitemlocalizacao_uuid" );
		if ( isAtual != null )
			sb.AppendLine( "and amostraitem_localizacao.amostraitemlocalizacao_isatual = @amostraitemlocalizacao_isatual" );
		if ( produto?.Id > 0 )
			sb.AppendLine( "and amostraitem.produto_id = @produto_id" );
		if ( amostra?.Id > 0 )
			sb.AppendLine( "and amostraitem.amostra_id = @amostra_id" );
		// Rows with the same timestamp come out in ascending id order.
		sb.AppendLine( "order by amostraitem_localizacao.amostraitemlocalizacao_datahora asc, amostraitem_localizacao.amostraitemlocalizacao_id asc" );

		var lista = new List<AmostraItemLocalizacao>();
		using var command = _Conexao.GetCommand( sb.ToString() );

		// Each parameter is added under the same test as its clause above; both blocks must change
		// together.
		if ( item?.Id > 0 )
			command.Parameters.AddWithValue( "amostraitem_id", NpgsqlTypes.NpgsqlDbType.Bigint, item!.Id );
		if ( empresa?.Id > 0 )
			command.Parameters.AddWithValue( "empresa_id", NpgsqlTypes.NpgsqlDbType.Integer, empresa!.Id );
		if ( uuid != null )
			command.Parameters.AddWithValue( "amostraitemlocalizacao_uuid", NpgsqlTypes.NpgsqlDbType.Uuid, uuid.Value );
		if ( isAtual != null )
			command.Parameters.AddWithValue( "amostraitemlocalizacao_isatual", NpgsqlTypes.NpgsqlDbType.Smallint, isAtual.Value ? 1 : 0 );
		if ( produto?.Id > 0 )
			command.Parameters.AddWithValue( "produto_id", NpgsqlTypes.NpgsqlDbType.Bigint, produto!.Id );
		if ( amostra?.Id > 0 )
			command.Parameters.AddWithValue( "amostra_id", NpgsqlTypes.NpgsqlDbType.Bigint, amostra!.Id );

		using var reader = _Conexao.ExecuteReader( command );
		while ( reader.Read() ) {
			var loc = DataReaderToClass( reader );
			// Grade mode replaces Item.Produto and Item.Amostra with new objects built from the
			// joined columns, adding product name, unit abbreviation, note number and entry date
			// in local time.
			if ( carga == CargaBusca.Grade ) {
				loc.Empresa.NomeFantasia = reader[ "empresa_nomefantasia" ].ToString()!;
				loc.Usuario.Nome = reader[ "usuario_nome" ].ToString()!;
				loc.Item.Produto = new Produto() { Id = long.Parse( reader[ "produto_id" ].ToString()! ) };
				loc.Item.Produto.Nome = reader[ "produto_nome" ].ToString()!;
				loc.Item.Produto.UnidadeMedida.Sigla = reader[ "unidademedida_sigla" ].ToString()!;
				loc.Item.Amostra = new Amostra() {
					Id = long.Parse( reader[ "amostra_id" ].ToString()! ),
					NumeroNota = reader[ "amostra_numeronota" ].ToString()!,
					DataEntrada = Convert.ToDateTime( reader[ "amostra_dataentrada" ] ).ToLocalTime()
				};
			}
			lista.Add( loc );
		}
		return lista;
	}

	/// <summary>Contagem de unidades com localizacao atual, agrupada por produto/empresa.</summary>
	public Dictionary<( long produtoId, int empresaId ), int> ContarUnidadesAtuais( Empresa? empresa ) {
		// Counts only rows with isatual = 1, one count per product and company pair. Pairs with no
		// current unit get no key, and no rows give an empty dictionary. Example: three current
		// rows for product 5 at company 2 yield the entry (5, 2) = 3.
		var sb = new System.Text.StringBuilder();
		sb.AppendLine( "select amostraitem.produto_id, amostraitem_localizacao.empresa_id, count(*) as total" );
		sb.AppendLine( "from amostraitem_localizacao" );
		sb.AppendLine( "inner join amostraitem on amostraitem.amostraitem_id = amostraitem_localizacao.amostraitem_id" );
		sb.AppendLine( "where amostraitem_localizacao.amostraitemlocalizacao_isatual = 1" );
		// With a company Id above zero only that company is counted; otherwise all companies are
		// included.
		if ( empresa?.Id > 0 )
			sb.AppendLine( "and amostraitem_localizacao.empresa_id = @empresa_id" );
		sb.AppendLine( "group by amostraitem.produto_id, amostraitem_localizacao.empresa_id" );

		var contagem = new Dictionary<( long produtoId, int empresaId ), int>();
		using var command = _Conexao.GetCommand( sb.ToString() );
		if ( empresa?.Id > 0 )
			command.Parameters.AddWithValue( "empresa_id", NpgsqlTypes.NpgsqlDbType.Integer, empresa!.Id );

		using var reader = _Conexao.ExecuteReader( command );
		while ( reader.Read() )
			contagem[ ( long.Parse( reader[ "produto_id" ].ToString()! ), int.Parse( reader[ "empresa_id" ].ToString()! ) ) ] = int.Parse( reader[ "total" ].ToString()! );

		return contagem;
	}

	/// <summary>Desativa todas as localizacoes atuais das unidades de uma nota.</summary>
	public void DesativarUnidades( Amostra amostra ) {
		// Clears the flag on every current location whose item belongs to the given note, leaving
		// rows of other notes untouched.
		using var command = _Conexao.GetCommand(
			@"update amostraitem_localizacao set amostraitemlocalizacao_isatual = 0
			where amostraitemlocalizacao_isatual = 1
			and amostraitem_id in (select amostraitem_id from amostraitem where amostra_id = @amostra_id)" );
		command.Parameters.AddWithValue( "amostra_id", NpgsqlTypes.NpgsqlDbType.Bigint, amostra.Id );
		_Conexao.Execute( command );
	}

	/// <summary>
	/// Reativa a localizacao mais recente de cada unidade da nota que ficou sem localizacao atual.
	/// </summary>
	public void ReativarUnidades( Amostra amostra ) {
		// First, uuids that already have a current row anywhere are skipped by the not exists
		// test. For each remaining uuid among the note's items, distinct on keeps the first row
		// under the ordering by uuid, then datahora descending, then id descending, which is the
		// latest row. Ties on time go to the higher id. Example: uuid U has row 10 at 09:00 and
		// row 12 at 10:00, neither current, so row 12 becomes current. Distinct on needs the order
		// by to start with the uuid.
		using var command = _Conexao.GetCommand(
			@"update amostraitem_localizacao set amostraitemlocalizacao_isatual = 1
			where amostraitemlocalizacao_id in (
				select distinct on (loc.amostraitemlocalizacao_uuid) loc.amostraitemlocalizacao_id
				from amostraitem_localizacao loc
				inner join amostraitem ai on ai.amostraitem_id = loc.amostraitem_id
				where ai.amostra_id = @amostra_id
				and not exists(select 1 from amostraitem_localizacao atual
								where atual.amostraitemlocalizacao_uuid = loc.amostraitemlocalizacao_uuid
								and atual.amostraitemlocalizacao_isatual = 1)
				order by loc.amostraitemlocalizacao_uuid, loc.amostraitemlocalizacao_datahora desc, loc.amostraitemlocalizacao_id desc)" );
		command.Parameters.AddWithValue( "amostra_id", NpgsqlTypes.NpgsqlDbType.Bigint, amostra.Id );
		_Conexao.Execute( command );
	}

	/// <summary>
	/// IsAtual is true only when the column text is "1". DataHora is converted to local time before
	/// being stored. Item, Empresa and Usuario carry only their ids.
	/// </summary>
	private AmostraItemLocalizacao DataReaderToClass( System.Data.Common.DbDataReader reader ) {
		return new AmostraItemLocalizacao() {
			Id = long.Parse( reader[ "amostraitemlocalizacao_id" ].ToString()! ),
			Uuid = Guid.Parse( reader[ "amostraitemlocalizacao_uuid" ].ToString()! ),
			Item = new AmostraItem() { Id = long.Parse( reader[ "amostraitem_id" ].ToString()! ) },
			Empresa = new Empresa() { Id = int.Parse( reader[ "empresa_id" ].ToString()! ) },
			Usuario = new Usuario() { Id = int.Parse( reader[ "usuario_id" ].ToString()! ) },
			DataHora = Convert.ToDateTime( reader[ "amostraitemlocalizacao_datahora" ] ).ToLocalTime(),
			IsAtual = reader[ "amostraitemlocalizacao_isatual" ].ToString() == "1",
			Observacao = Lorlaren.Tools.Funcoes.IsNotNull( reader[ "amostraitemlocalizacao_observacao" ].ToString() ) ? reader[ "amostraitemlocalizacao_observacao" ].ToString() : null,
		};
	}
}
