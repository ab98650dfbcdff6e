/*
 * Keeps SubGrupoProduto records, each linked to a group through grupoproduto_id, in the
 * subgrupoproduto table. Salvar calls the sp_subgrupoproduto procedure and writes its _id output
 * back to the object. Excluir and Carregar act on one key. Listar can be limited to one group and
 * sorts by name. Carregar and Listar both map rows through DataReaderToClass.
 */
using System.Collections.Generic;
using System.Text;
using Npgsql;
using Lorlaren.Core.Model;
using Lorlaren.Tools;

namespace Lorlaren.Core.Dal.Ado.Postgresql
{
  internal sealed class SubGrupoProdutoAdoPg : ClasseAdoPg, ISubGrupoProduto
  {
    public SubGrupoProdutoAdoPg(Conexao conexao) : base(conexao)
    { }

    /// <summary>
    /// IdGrupo is sent along with the name, so the procedure receives the parent group with every
    /// save.
    /// </summary>
    public void Salvar(SubGrupoProduto sub)
    {
      using(var cmd = _Conexao.GetCommand("sp_subgrupoproduto"))
      {
        cmd.CommandType = System.Data.CommandType.StoredProcedure;
        cmd.Parameters.AddWithValue("_subgrupoproduto_id", NpgsqlTypes.NpgsqlDbType.Integer, sub.Id);
        cmd.Parameters.AddWithValue("_grupoproduto_id", NpgsqlTypes.NpgsqlDbType.Integer, sub.IdGrupo);
        cmd.Parameters.AddWithValue("_subgrupoproduto_nome", NpgsqlTypes.NpgsqlDbType.Varchar, sub.Nome);
        // The procedure's _id output only has a value after Execute, which is why it is read on
        // the line after.
        cmd.Parameters.Add("_id", NpgsqlTypes.NpgsqlDbType.Integer);
        cmd.Parameters["_id"].Direction = System.Data.ParameterDirection.Output;
        _Conexao.Execute(cmd);
        // The output text and the previous Id both go to StrToIntDef, and the result is stored as
        // sub.Id. This lets the caller use the key right after saving.
        sub.Id = Funcoes.StrToIntDef(cmd.Parameters["_id"].Value.ToString(), sub.Id);
      }
    }

    public void Excluir(int id)
    {
      using(var cmd = _Conexao.GetCommand("delete from subgrupoproduto where subgrupoproduto_id = @subgrupoproduto_id"))
      {
        cmd.Parameters.AddWithValue("subgrupoproduto_id", NpgsqlTypes.NpgsqlDbType.Integer, id);
        _Conexao.Execute(cmd);
      }
    }

    /// <summary>
    /// Returns null when the key has no row. Otherwise it maps only the first row read.
    /// </summary>
    public SubGrupoProduto Carregar(int id)
    {
      using(var cmd = _Conexao.GetCommand("select * from subgrupoproduto where subgrupoproduto_id = @subgrupoproduto_id"))
      {
        cmd.Parameters.AddWithValue("subgrupoproduto_id", NpgsqlTypes.NpgsqlDbType.Integer, id);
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

    public List<SubGrupoProduto> Listar(GrupoProduto grupo)
    {
      StringBuilder builder = new StringBuilder();
      builder.AppendLine("select * from subgrupoproduto");
      // A null grupo, or one with Id 0 or below, adds no where clause. In that case every subgroup
      // is listed. For example, a grupo with Id 3 keeps only rows whose grupoproduto_id is 3.
      if(grupo?.Id > 0)
      {
        builder.AppendLine("where grupoproduto_id = @grupoproduto_id");
      }
      builder.AppendLine("order by subgrupoproduto_nome");

      var resultado = new List<SubGrupoProduto>();
      using(var cmd = _Conexao.GetCommand(builder.ToString()))
      {
        // This repeats the test used when building the SQL, so the parameter is present exactly
        // when @grupoproduto_id appears in the query.
        if(grupo?.Id > 0)
        {
          cmd.Parameters.AddWithValue("grupoproduto_id", NpgsqlTypes.NpgsqlDbType.Integer, grupo.Id);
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
    /// int.Parse throws when the id or grupoproduto_id column is NULL, since that value becomes an
    /// empty string.
    /// </summary>
    private SubGrupoProduto DataReaderToClass(System.Data.Common.DbDataReader reader)
    {
      return new SubGrupoProduto
      {
        Id = int.Parse(reader["subgrupoproduto_id"].ToString()),
        IdGrupo = int.Parse(reader["grupoproduto_id"].ToString()),
        Nome = reader["subgrupoproduto_nome"].ToString()
      };
    }
  }
}
