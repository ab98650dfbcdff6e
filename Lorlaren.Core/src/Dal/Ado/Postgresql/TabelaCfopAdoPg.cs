/*
 * Keeps TabelaCfop records in tabela_cfop, keyed by cfop_numero rather than by a generated id.
 * Salvar calls the sp_tabela_cfop procedure with the number supplied by the caller. Excluir and
 * Carregar act on one number. Listar combines an optional number filter and an optional name
 * filter. The stock flag is stored as a smallint, converted on writing and again in
 * DataReaderToClass.
 */
using System.Collections.Generic;
using System.Text;
using Npgsql;
using Lorlaren.Core.Model;
using Lorlaren.Tools;

namespace Lorlaren.Core.Dal.Ado.Postgresql
{
  internal sealed class TabelaCfopAdoPg : ClasseAdoPg, ITabelaCfopAdo
  {
    public TabelaCfopAdoPg(Conexao conexao) : base(conexao)
    { }

    /// <summary>
    /// No output parameter is read, because the caller already holds the key in cfop.Numero.
    /// </summary>
    public void Salvar(TabelaCfop cfop)
    {
      using(var cmd = _Conexao.GetCommand("sp_tabela_cfop"))
      {
        cmd.CommandType = System.Data.CommandType.StoredProcedure;
        cmd.Parameters.AddWithValue("_cfop_numero", NpgsqlTypes.NpgsqlDbType.Integer, cfop.Numero);
        cmd.Parameters.AddWithValue("_cfop_nome", NpgsqlTypes.NpgsqlDbType.Varchar, cfop.Nome);
        cmd.Parameters.AddWithValue("_cfop_descricao", NpgsqlTypes.NpgsqlDbType.Varchar, cfop.Descricao);
        // The flag is sent as 0 only when IsMovimentaEstoque is false, and as 1 otherwise.
        // DataReaderToClass turns 1 back into true, so true saves as 1 and reads back as true.
        cmd.Parameters.AddWithValue("_cfop_ismovimentaestoque", NpgsqlTypes.NpgsqlDbType.Smallint, (cfop.IsMovimentaEstoque != false) ? 1 : 0);
        _Conexao.Execute(cmd);
      }
    }

    public void Excluir(int numero)
    {
      using(var cmd = _Conexao.GetCommand("delete from tabela_cfop where cfop_numero = @cfop_numero"))
      {
        cmd.Parameters.AddWithValue("cfop_numero", NpgsqlTypes.NpgsqlDbType.Integer, numero);
        _Conexao.Execute(cmd);
      }
    }

    /// <summary>
    /// Returns null when the number has no row.
    /// </summary>
    public TabelaCfop Carregar(int numero)
    {
      using(var cmd = _Conexao.GetCommand("select * from tabela_cfop where cfop_numero = @cfop_numero"))
      {
        cmd.Parameters.AddWithValue("cfop_numero", NpgsqlTypes.NpgsqlDbType.Integer, numero);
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

    public List<TabelaCfop> Listar(int? numero, string nome)
    {
      StringBuilder builder = new StringBuilder();
      // "where 1 = 1" lets each optional filter start with "and". For example, numero 5102 with no
      // name adds only the number condition.
      builder.AppendLine("select * from tabela_cfop where 1 = 1");
      if(numero.HasValue)
      {
        builder.AppendLine("and tabela_cfop.cfop_numero = @cfop_numero");
      }
      // Whether the name filter appears in the SQL is decided by Funcoes.IsNotNull. Whether its
      // parameter is added is decided by !Funcoes.IsNull below. The query only runs correctly when
      // both tests agree for the same nome.
      if(Funcoes.IsNotNull(nome))
      {
        builder.AppendLine("and (f_unaccent(tabela_cfop.cfop_nome) ilike f_unaccent(@cfop_nome))");
      }


      var resultado = new List<TabelaCfop>();
      using(var cmd = _Conexao.GetCommand(builder.ToString()))
      {
        if(numero.HasValue)
        {
          // numero is passed as the nullable itself. This branch runs only when it has a value.
          cmd.Parameters.AddWithValue("cfop_numero", NpgsqlTypes.NpgsqlDbType.Integer, numero);
        }
        if(!Funcoes.IsNull(nome))
        {
          cmd.Parameters.AddWithValue("cfop_nome", NpgsqlTypes.NpgsqlDbType.Varchar, nome);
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
    /// short.Parse matches the smallint written by Salvar. A NULL numero or flag column makes Parse
    /// throw.
    /// </summary>
    private TabelaCfop DataReaderToClass(NpgsqlDataReader reader)
    {
      return new TabelaCfop
      {
        Numero = int.Parse(reader["cfop_numero"].ToString()),
        Nome = reader["cfop_nome"].ToString(),
        Descricao = reader["cfop_descricao"].ToString(),
        IsMovimentaEstoque = short.Parse(reader["cfop_ismovimentaestoque"].ToString()) == 1
      };
    }
  }
}
