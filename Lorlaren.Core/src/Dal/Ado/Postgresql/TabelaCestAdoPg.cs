/*
 * Reads entries of the tabela_cest table, with no writes. There are three lookups: an exact match
 * on cest_numero, a like match on cest_ncm, and an optional accent- and case-insensitive match on
 * the description. All three turn rows into TabelaCest objects through DataReaderToClass.
 */
using System.Collections.Generic;
using System.Text;
using Npgsql;
using Lorlaren.Core.Model;
using Lorlaren.Tools;

namespace Lorlaren.Core.Dal.Ado.Postgresql
{
  internal sealed class TabelaCestAdoPg : ClasseAdoPg, ITabelaCestAdo
  {
    public TabelaCestAdoPg(Conexao conexao) : base(conexao)
    { }

    /// <summary>
    /// Uses plain equality, so only rows whose cest_numero text is exactly cest are returned. No
    /// match gives an empty list.
    /// </summary>
    public List<TabelaCest> ListarPeloCest(string cest)
    {
      var resultado = new List<TabelaCest>();
      using(var cmd = _Conexao.GetCommand("select * from tabela_cest where cest_numero = @cest_numero"))
      {
        cmd.Parameters.AddWithValue("cest_numero", NpgsqlTypes.NpgsqlDbType.Varchar, cest);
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
    /// The ncm argument is used as a like pattern. The caller has to add % to match a prefix, and
    /// without wildcards this behaves like equality.
    /// </summary>
    public List<TabelaCest> ListarPeloNcm(string ncm)
    {
      var resultado = new List<TabelaCest>();
      using(var cmd = _Conexao.GetCommand("select * from tabela_cest where cest_ncm like @cest_ncm"))
      {
        cmd.Parameters.AddWithValue("cest_ncm", NpgsqlTypes.NpgsqlDbType.Varchar, ncm);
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
    /// Unlike the other lookups, this one has no order by. When nome fails the Funcoes.IsNull test,
    /// the whole table is returned.
    /// </summary>
    public List<TabelaCest> ListarPeloNome(string nome)
    {
      StringBuilder builder = new StringBuilder();
      builder.AppendLine("select * from tabela_cest");
      if(!Funcoes.IsNull(nome))
      {
        // Both the column and the argument pass through f_unaccent, and ilike ignores case. The
        // caller supplies any wildcards.
        builder.AppendLine("where f_unaccent(cest_descricao) ilike f_unaccent(@cest_descricao)");
      }
      var resultado = new List<TabelaCest>();
      using(var cmd = _Conexao.GetCommand(builder.ToString()))
      {
        if(!Funcoes.IsNull(nome))
        {
          cmd.Parameters.AddWithValue("cest_descricao", NpgsqlTypes.NpgsqlDbType.Varchar, nome);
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
    /// EscalaNaoRelevante is true only when cest_escalanaorelevante is 1, so 0 or 2 both give
    /// false. A NULL column makes int.Parse throw.
    /// </summary>
    private TabelaCest DataReaderToClass(System.Data.Common.DbDataReader reader)
    {
      return new TabelaCest
      {
        Id = int.Parse(reader["cest_id"].ToString()),
        Numero = reader["cest_numero"].ToString(),
        Ncm = reader["cest_ncm"].ToString(),
        Descricao = reader["cest_descricao"].ToString(),
        EscalaNaoRelevante = int.Parse(reader["cest_escalanaorelevante"].ToString()) == 1
      };
    }
  }
}
