/*
 * Reads and writes sample item rows in PostgreSQL through the connection held by the base class.
 * Salvar sends an item to the sp_amostraitem procedure and copies the returned key back onto the
 * object. Excluir and Carregar act on one row by key. Listar builds a filtered query whose columns
 * depend on the load mode. Both readers turn rows into objects through DataReaderToClass.
 */
using Npgsql;

namespace Lorlaren.Core.Dal.Ado.Postgresql;

internal sealed class AmostraItemAdoPg : ClasseAdoPg, IAmostraItemAdo {

	public AmostraItemAdoPg( Conexao conexao ) : base( conexao ) { }

	public void Salvar( AmostraItem item ) {
		using var command = _Conexao.GetCommand( "sp_amostraitem" );
		command.CommandType = System.Data.CommandType.StoredProcedure;
		command.Parameters.AddWithValue( "_amostraitem_id", NpgsqlTypes.NpgsqlDbType.Bigint, item.Id );
		command.Parameters.AddWithValue( "_amostra_id", NpgsqlTypes.NpgsqlDbType.Bigint, item.Amostra.Id );
		command.Parameters.AddWithValue( "_produto_id", NpgsqlTypes.NpgsqlDbType.Bigint, item.Produto.Id );
		command.Parameters.AddWithValue( "_amostraitem_valorunitario", NpgsqlTypes.NpgsqlDbType.Numeric, item.ValorUnitario );
		// When IsNotNull rejects the observation, DBNull.Value is sent so the column receives SQL
		// NULL.
		command.Parameters.AddWithValue( "_amostraitem_observacao", NpgsqlTypes.NpgsqlDbType.Varchar, Lorlaren.Tools.Funcoes.IsNotNull( item.Observacao ) ? item.Observacao! : DBNull.Value );
		command.Parameters.Add( "_id", NpgsqlTypes.NpgsqlDbType.Bigint );
		command.Parameters[ "_id" ].Direction = System.Data.ParameterDirection.Output;

		_Conexao.Execute( command );
		// After execution the _id output is read back as text and converted into item.Id by
		// StrToLongDef, with the previous Id passed as its second argument.
		item.Id = Lorlaren.Tools.Funcoes.StrToLongDef( command.Parameters[ "_id" ].Value.ToString(), item.Id );
	}

	public void Excluir( long id ) {
		using var command = _Conexao.GetCommand( @"delete from amostraitem where amostraitem_id = @amostraitem_id" );
		command.Parameters.AddWithValue( "amostraitem_id", NpgsqlTypes.NpgsqlDbType.Bigint, id );
		_Conexao.Execute( command );
	}

	public AmostraItem? Carregar( long id ) {
		using var command = _Conexao.GetCommand( @"select * from amostraitem where amostraitem_id = @amostraitem_id" );
		command.Parameters.AddWithValue( "amostraitem_id", NpgsqlTypes.NpgsqlDbType.Bigint, id );

		using var reader = _Conexao.ExecuteReader( command );
		if ( reader.Read() )
			return DataReaderToClass( reader );

		return null;
	}

	public List<AmostraItem> Listar( Amostra? amostra, Produto? produto, CargaBusca carga ) {
		var sb = new System.Text.StringBuilder();
		sb.AppendLine( "select amostraitem.* from amostraitem" );

		// Grade mode discards the plain select and joins product and unit to add the product name
		// and unit abbreviation; these inner joins drop items whose product or unit row is
		// missing.
		if ( carga == CargaBusca.Grade ) {
			sb.Clear();
			sb.AppendLine( "select amostraitem.*, produto.produto_nome, unidademedida.unidademedida_sigla" );
			sb.AppendLine( "from amostraitem" );
			sb.AppendLine( "inner join produto       on produto.produto_id             = amostraitem.produto_id" );
			sb.AppendLine( "inner join unidademedida on unidademedida.unidademedida_id = produto.unidademedida_id" );
		}

		// The always-true condition lets each filter be appended as an and clause. A filter
		// applies only when its object is non-null and its Id is above zero, because the lifted
		// comparison on null is false.
		sb.AppendLine( "where 1 = 1" );
		if ( amostra?.Id > 0 )
			sb.AppendLine( "and amostraitem.amostra_id = @amostra_id" );
		if ( produto?.Id > 0 )
			sb.AppendLine( "and amostraitem.produto_id = @produto_id" );
		sb.AppendLine( "order by amostraitem.amostraitem_id asc" );

		var lista = new List<AmostraItem>();
		using var command = _Conexao.GetCommand( sb.ToString() );

		// Parameters are added under the same tests as the clauses above, so each placeholder has
		// a value; change both sets together.
		if ( amostra?.Id > 0 )
			command.Parameters.AddWithValue( "amostra_id", NpgsqlTypes.NpgsqlDbType.Bigint, amostra!.Id );
		if ( produto?.Id > 0 )
			command.Parameters.AddWithValue( "produto_id", NpgsqlTypes.NpgsqlDbType.Bigint, produto!.Id );

		using var reader = _Conexao.ExecuteReader( command );
		while ( reader.Read() ) {
			var item = DataReaderToClass( reader );
			if ( carga == CargaBusca.Grade ) {
				item.Produto.Nome = reader[ "produto_nome" ].ToString()!;
				item.Produto.UnidadeMedida.Sigla = reader[ "unidademedida_sigla" ].ToString()!;
			}
			lista.Add( item );
		}
		return lista;
	}

	/// <summary>
	/// Builds an item whose Amostra and Produto carry only their ids; Listar fills the names
	/// afterwards in Grade mode.
	/// </summary>
	private AmostraItem DataReaderToClass( System.Data.Common.DbDataReader reader ) {
		return new AmostraItem() {
			Id = long.Parse( reader[ "amostraitem_id" ].ToString()! ),
			Amostra = new Amostra() { Id = long.Parse( reader[ "amostra_id" ].ToString()! ) },
			Produto = new Produto() { Id = long.Parse( reader[ "produto_id" ].ToString()! ) },
			ValorUnitario = decimal.Parse( reader[ "amostraitem_valorunitario" ].ToString()! ),
			Observacao = Lorlaren.Tools.Funcoes.IsNotNull( reader[ "amostraitem_observacao" ].ToString() ) ? reader[ "amostraitem_observacao" ].ToString() : null,
		};
	}
}
