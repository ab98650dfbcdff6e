/*
 * Keeps Similaridade records in the similaridade table. Salvar goes through the sp_similaridade
 * procedure and copies the procedure's _id output back into the object. Excluir and Carregar work
 * by key. Listar builds its SQL from an optional name filter. Carregar and Listar share
 * DataReaderToClass to turn each row into an object.
 */
using System.Collections.Generic;
using System.Text;
using Npgsql;
using Lorlaren.Core.Model;
using Lorlaren.Tools;

namespace Lorlaren.Core.Dal.Ado.Postgresql
{
  internal sealed class SimilaridadeAdoPg : ClasseAdoPg, ISimilaridadeAdo
  {
    public SimilaridadeAdoPg(Conexao conexao) : base(conexao)
    { }

    public void Salvar(Similaridade similaridade)
    {
      using(var cmd = _Conexao.GetCommand("sp_similaridade"))
      {
        cmd.CommandType = System.Data.CommandType.StoredProcedure;
        cmd.Parameters.AddWithValue("_similaridade_id", NpgsqlTypes.NpgsqlDbType.Integer, similaridade.Id);
        cmd.Parameters.AddWithValue("_similaridade_nome", NpgsqlTypes.NpgsqlDbType.Varchar, similaridade.Nome);
        // _id is an output-only parameter. The procedure fills it, and it is read after Execute.
        cmd.Parameters.Add("_id", NpgsqlTypes.NpgsqlDbType.Integer);
        cmd.Parameters["_id"].Direction = System.Data.ParameterDirection.Output;
        _Conexao.Execute(cmd);
        // Funcoes.StrToIntDef receives the output value as text, with the current Id as its second
        // argument. The result becomes the object's Id, so after saving, the caller's instance
        // carries the key the procedure reports.
        similaridade.Id = Funcoes.StrToIntDef(cmd.Parameters["_id"].Value.ToString(), similaridade.Id);
      }
    }

    /// <summary>
    /// Removes the row with this key. The code raises nothing of its own when no row matches.
    /// </summary>
    public void Excluir(int id)
    {
      using(var cmd = _Conexao.GetCommand("delete from similaridade where similaridade_id = @similaridade_id"))
      {
        cmd.Parameters.AddWithValue("similaridade_id", NpgsqlTypes.NpgsqlDbType.Integer, id);
        _Conexao.Execute(cmd);
      }
    }

    /// <summary>
    /// Returns null when no row has this id. Returning from inside the using blocks still disposes
    /// the reader and the command.
    /// </summary>
    public Similaridade Carregar(int id)
    {
      using(var cmd = _Conexao.GetCommand("select * from similaridade where similaridade_id = @similaridade_id"))
      {
        cmd.Parameters.AddWithValue("similaridade_id", NpgsqlTypes.NpgsqlDbType.Integer, id);
        using(var reader = _Conexao.ExecuteReader(cmd))
        {
          if(reader.Read())
          {
            return DataReaderToClass(reader);  
          }
        }
      }

      return null;
    }

    public List<Similaridade> Listar(string nome)
    {
      StringBuilder builder = new StringBuilder();
      builder.AppendLine("select * from similaridade");
      // "where 1 = 1" lets the optional filter below always start with "and". For example, nome
      // "azul%" adds that line, while an empty filter leaves the query to list everything.
      builder.AppendLine("where 1 = 1");
      if(!Funcoes.IsNull(nome))
      {
        // ilike ignores case, and both sides pass through f_unaccent. The caller's text is used as
        // a pattern, so it needs its own % wildcards to match a part of the name.
        builder.AppendLine("and f_unaccent(similaridade_nome) ilike f_unaccent(@similaridade_nome)");
      }
      builder.AppendLine("order by similaridade_nome");

      var resultado = new List<Similaridade>();
      using(var cmd = _Conexao.GetCommand(builder.ToString()))
      {
        // The parameter must be added under the same condition that added the filter line, so that
        // @similaridade_nome exists exactly when the SQL mentions it.
        if(!Funcoes.IsNull(nome))
        {
          cmd.Parameters.AddWithValue("similaridade_nome", NpgsqlTypes.NpgsqlDbType.Varchar, nome);
        }

        using(var reader = _Conexao.ExecuteReader(cmd))
        {
          while(reader.Read())
          {
            resultado.Add(DataReaderToClass(reader));
          }
        }
      }
      return resultado;
    }

    /// <summary>
    /// Id goes through StrToIntDef with 0 as the second argument, while the other mappers in this
    /// folder use int.Parse.
    /// </summary>
    private Similaridade DataReaderToClass(NpgsqlDataReader reader)
    {
      return new Similaridade
      {
        Id = Funcoes.StrToIntDef(reader["similaridade_id"].ToString(), 0),
        Nome = reader["similaridade_nome"].ToString()
      };
    }
  }
}
