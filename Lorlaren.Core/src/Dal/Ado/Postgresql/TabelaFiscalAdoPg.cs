/*
 * Keeps TabelaFiscal records in the tabelafiscal table. Salvar calls the sp_tabelafiscal procedure
 * and copies its _id output back into the object. Excluir and Carregar act on one id. Listar can
 * filter by name and sorts by name. Carregar and Listar map rows through DataReaderToClass, which
 * is internal rather than private.
 */
using System.Collections.Generic;
using System.Text;
using Npgsql;
using Lorlaren.Core.Model;
using Lorlaren.Tools;

namespace Lorlaren.Core.Dal.Ado.Postgresql
{
  internal sealed class TabelaFiscalAdoPg : ClasseAdoPg, ITabelaFiscalAdo
  {
    public TabelaFiscalAdoPg(Conexao conexao) : base(conexao)
    { }

    public void Salvar(TabelaFiscal tabela)
    {
      using(var cmd = _Conexao.GetCommand("sp_tabelafiscal"))
      {
        cmd.CommandType = System.Data.CommandType.StoredProcedure;
        cmd.Parameters.AddWithValue("_tabelafiscal_id", NpgsqlTypes.NpgsqlDbType.Integer, tabela.Id);
        cmd.Parameters.AddWithValue("_tabelafiscal_nome", NpgsqlTypes.NpgsqlDbType.Varchar, tabela.Nome);
        // _id is registered as output-only, so it carries nothing into the procedure. It is filled
        // by Execute.
        cmd.Parameters.Add("_id", NpgsqlTypes.NpgsqlDbType.Integer);
        cmd.Parameters["_id"].Direction = System.Data.ParameterDirection.Output;
        _Conexao.Execute(cmd);
        // StrToIntDef receives the output as text, with the current Id as the second argument. The
        // result replaces tabela.Id, so the caller's object holds the key the procedure returns.
        tabela.Id = Funcoes.StrToIntDef(cmd.Parameters["_id"].Value.ToString(), tabela.Id);
      }
    }

    /// <summary>
    /// Deletes by key. The code does not report whether any row was removed.
    /// </summary>
    public void Excluir(int id)
    {
      using(var cmd = _Conexao.GetCommand("delete from tabelafiscal where tabelafiscal_id = @tabelafiscal_id"))
      {
        cmd.Parameters.AddWithValue("tabelafiscal_id", NpgsqlTypes.NpgsqlDbType.Integer, id);
        _Conexao.Execute(cmd);
      }
    }

    /// <summary>
    /// Returns null when the id has no row.
    /// </summary>
    public TabelaFiscal Carregar(int id)
    {
      using(var cmd = _Conexao.GetCommand("select * from tabelafiscal where tabelafiscal_id = @tabelafiscal_id"))
      {
        cmd.Parameters.AddWithValue("tabelafiscal_id", NpgsqlTypes.NpgsqlDbType.Integer, id);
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

    public List<TabelaFiscal> Listar(string nome)
    {
      StringBuilder builder = new StringBuilder();
      builder.AppendLine("select * from tabelafiscal");
      // Without a name, no where clause is added and the whole table is returned, ordered by name.
      // With one, an f_unaccent and ilike filter is applied, and the caller's text supplies any %
      // wildcards.
      if(!Funcoes.IsNull(nome))
      {
        builder.AppendLine("where f_unaccent(tabelafiscal_nome) ilike f_unaccent(@tabelafiscal_nome)");
      }
      builder.AppendLine("order by tabelafiscal_nome");

      var resultado = new List<TabelaFiscal>();
      using(var cmd = _Conexao.GetCommand(builder.ToString()))
      {
        // This check must match the one above so that @tabelafiscal_nome is bound exactly when the
        // SQL contains it.
        if(!Funcoes.IsNull(nome))
        {
          cmd.Parameters.AddWithValue("tabelafiscal_nome", NpgsqlTypes.NpgsqlDbType.Varchar, nome);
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
    /// Being internal, it can be called from other classes in this assembly that hold a reader
    /// positioned on a tabelafiscal row. int.Parse throws if tabelafiscal_id is NULL.
    /// </summary>
    internal TabelaFiscal DataReaderToClass(System.Data.Common.DbDataReader reader)
    {
      return new TabelaFiscal
      {
        Id = int.Parse(reader["tabelafiscal_id"].ToString()),
        Nome = reader["tabelafiscal_nome"].ToString()
      };
    }
  }
}
