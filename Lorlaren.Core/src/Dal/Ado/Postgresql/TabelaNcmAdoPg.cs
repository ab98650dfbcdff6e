/*
 * Stores and reads NCM rows for one state in PostgreSQL through Npgsql. Salvar upserts one row
 * through a stored procedure, Excluir removes every row of a state, and Carregar and Listar read
 * rows through the shared mapper DataReaderToClass. States are written as enum member names, and
 * the mapper parses them back the same way.
 */
using Npgsql;
using NpgsqlTypes;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Text;

namespace Lorlaren.Core.Dal.Ado.Postgresql
{

  /// <summary>
  /// Data-access class for TabelaNcm; apart from the connection passed to the base class, it holds
  /// no state.
  /// </summary>
  internal sealed class TabelaNcmAdoPg : ClasseAdoPg, ITabelaNcmAdo
  {
    public TabelaNcmAdoPg(Conexao conexao)
      : base(conexao)
    {
    }

    /// <summary>
    /// Sends one NCM row to sp_tabela_ncm. Unlike the fiscal item procedure, there is no output
    /// parameter, so nothing is written back to the object.
    /// </summary>
    public void Salvar(TabelaNcm tabela)
    {
      using (var cmd = _Conexao.GetCommand("sp_tabela_ncm"))
      {
        cmd.CommandType = System.Data.CommandType.StoredProcedure;
        cmd.Parameters.AddWithValue("_ncm_uf", NpgsqlDbType.Varchar, tabela.Uf.ToString());
        cmd.Parameters.AddWithValue("_ncm_numero", NpgsqlDbType.Varchar, tabela.Numero);
        cmd.Parameters.AddWithValue("_ncm_ex", NpgsqlDbType.Smallint, tabela.Ex);
        cmd.Parameters.AddWithValue("_ncm_descricao", NpgsqlDbType.Varchar, tabela.Descricao);
        cmd.Parameters.AddWithValue("_ncm_nacional", NpgsqlDbType.Numeric, tabela.Nacional);
        cmd.Parameters.AddWithValue("_ncm_estadual", NpgsqlDbType.Numeric, tabela.Estadual);
        cmd.Parameters.AddWithValue("_ncm_municipal", NpgsqlDbType.Numeric, tabela.Municipal);
        cmd.Parameters.AddWithValue("_ncm_importacao", NpgsqlDbType.Numeric, tabela.Importacao);
        cmd.Parameters.AddWithValue("_ncm_chave", NpgsqlTypes.NpgsqlDbType.Varchar, tabela.Chave);
        _Conexao.Execute(cmd);
      }
    }

    /// <summary>
    /// Removes all NCM rows of the given state, not just one. The state is compared exactly here,
    /// while the reads below compare it case-insensitively.
    /// </summary>
    public void Excluir(UnidadeFederativa uf)
    {
      using (var cmd = _Conexao.GetCommand("delete from tabela_ncm where ncm_uf = @ncm_uf"))
      {
        cmd.Parameters.AddWithValue("ncm_uf", NpgsqlTypes.NpgsqlDbType.Varchar, uf.ToString());
        _Conexao.Execute(cmd);
      }
    }

    /// <summary>
    /// Matches the state case-insensitively and the number exactly. If more than one row matches,
    /// only the first one read is returned; if none matches, null is returned.
    /// </summary>
    public TabelaNcm Carregar(UnidadeFederativa uf, string numero)
    {
      using (var cmd = _Conexao.GetCommand("select * from tabela_ncm where lower(ncm_uf) = lower(@ncm_uf) and ncm_numero = @ncm_numero"))
      {
        cmd.Parameters.AddWithValue("ncm_uf", NpgsqlTypes.NpgsqlDbType.Varchar, uf.ToString());
        cmd.Parameters.AddWithValue("ncm_numero", NpgsqlTypes.NpgsqlDbType.Varchar, numero);
        using (NpgsqlDataReader reader = _Conexao.ExecuteReader(cmd))
          if (reader.Read())
          {
            return DataReaderToClass(reader);
          }
      }
      return null;
    }

    public List<TabelaNcm> Listar(UnidadeFederativa uf, string nome)
    {
      var sql = new StringBuilder();
      sql.AppendLine("select * from tabela_ncm");
      sql.AppendLine("where lower(ncm_uf) = lower(@ncm_uf)");
      // The same IsNull check guards both the extra condition and its parameter, so the SQL text
      // and the parameters stay in step. ilike uses nome as a pattern unchanged, so callers add
      // their own wildcards, for example "%parafuso%".
      if (!Funcoes.IsNull(nome))
        sql.AppendLine("and f_unaccent(ncm_descricao) ilike f_unaccent(@ncm_descricao)");

      List<TabelaNcm> lista = new List<TabelaNcm>();
      using (var cmd = _Conexao.GetCommand(sql.ToString()))
      {
        cmd.Parameters.AddWithValue("ncm_uf", NpgsqlTypes.NpgsqlDbType.Varchar, uf.ToString());
        if (!Funcoes.IsNull(nome))
          cmd.Parameters.AddWithValue("ncm_descricao", NpgsqlTypes.NpgsqlDbType.Varchar, nome);
        using (NpgsqlDataReader reader = _Conexao.ExecuteReader(cmd))
          while (reader.Read())
          {
            lista.Add(DataReaderToClass(reader));
          }
      }
      return lista;
    }

    /// <summary>
    /// Maps the current row to a TabelaNcm. Enum.Parse throws if ncm_uf is not a member name, and
    /// int.Parse and decimal.Parse throw on values they cannot parse.
    /// </summary>
    private TabelaNcm DataReaderToClass(DbDataReader reader)
    {
      var item = new TabelaNcm
      {
        Uf = (UnidadeFederativa)Enum.Parse(typeof(UnidadeFederativa), reader["ncm_uf"].ToString()),
        Numero = reader["ncm_numero"].ToString(),
        Ex = int.Parse(reader["ncm_ex"].ToString()),
        Descricao = reader["ncm_descricao"].ToString(),
        Nacional = decimal.Parse(reader["ncm_nacional"].ToString()),
        Estadual = decimal.Parse(reader["ncm_estadual"].ToString()),
        Municipal = decimal.Parse(reader["ncm_municipal"].ToString()),
        Importacao = decimal.Parse(reader["ncm_importacao"].ToString()),
        Chave = reader["ncm_chave"].ToString()
      };
      return item;
    }
  }
}
