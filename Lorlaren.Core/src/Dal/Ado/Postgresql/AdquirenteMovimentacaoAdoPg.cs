/*
 * Saves, deletes, links and reads AdquirenteMovimentacao rows in PostgreSQL through the _Conexao
 * inherited from ClasseAdoPg. Salvar goes through the stored procedure sp_adquirente_movimentacao
 * and reads the row id back from an output parameter. The delete, link and read methods use inline
 * parameterized SQL instead. Carregar and Listar both turn each row into an object with
 * DataReaderToClass, so a column rename has to be made in the SQL and in that mapper together.
 * Related objects come back holding only their Id, except that Listar's Grade load also fills the
 * Adquirente name.
 */
using NpgsqlTypes;

using System;
using Lorlaren.Core.Model;

using System.Collections.Generic;
using System.Data.Common;
using System.Text;
using Lorlaren.Tools;
using Npgsql;

namespace Lorlaren.Core.Dal.Ado.Postgresql
{
  internal sealed class AdquirenteMovimentacaoAdoPg : ClasseAdoPg, IAdquirenteMovimentacaoAdo
  {
    public AdquirenteMovimentacaoAdoPg (Conexao conexao) : base(conexao)
      {
      }

    /// <summary>
    /// Sends every field to the procedure, including the current Id, and then copies the id the
    /// procedure reports back onto the object. The caller's instance therefore carries the row id
    /// after this call.
    /// </summary>
    public void Salvar(AdquirenteMovimentacao movimentacao)
      {
      using (var cmd = _Conexao.GetCommand("sp_adquirente_movimentacao"))
        {
        cmd.CommandType = System.Data.CommandType.StoredProcedure;
        cmd.Parameters.AddWithValue("_adquirentemov_id", NpgsqlDbType.Bigint, movimentacao.Id);
        cmd.Parameters.AddWithValue("_empresa_id", NpgsqlDbType.Integer, movimentacao.IdEmpresa);
        cmd.Parameters.AddWithValue("_adquirente_id", NpgsqlDbType.Integer, movimentacao.Adquirente.Id);
        // The enum is passed as its integer value. DataReaderToClass casts the stored smallint
        // back to TipoMovimentacaoAdquirente when reading.
        cmd.Parameters.AddWithValue("_adquirentemov_tipo", NpgsqlDbType.Smallint, Convert.ToInt32(movimentacao.Tipo));
        cmd.Parameters.AddWithValue("_adquirentemov_nsutransacao", NpgsqlDbType.Varchar, movimentacao.NsuTransacao);
        cmd.Parameters.AddWithValue("_adquirentemov_parcela", NpgsqlDbType.Integer, movimentacao.Parcela);
        // Stored as UTC. DataReaderToClass converts the value back to local time when reading.
        cmd.Parameters.AddWithValue("_adquirentemov_datahora", NpgsqlDbType.TimestampTz, movimentacao.DataHora.UtcDateTime);
        cmd.Parameters.AddWithValue("_adquirentemov_valor", NpgsqlDbType.Numeric, movimentacao.Valor);
        // The output parameter _id is where the procedure hands back the row id, and the next
        // steps read the id from it.
        cmd.Parameters.Add("_id", NpgsqlDbType.Bigint);
        cmd.Parameters["_id"].Direction = System.Data.ParameterDirection.Output;

        _Conexao.Execute(cmd);

        // The output value is passed as text to Funcoes.StrToLongDef, with the existing Id as the
        // second argument.
        movimentacao.Id = Funcoes.StrToLongDef(cmd.Parameters["_id"].Value.ToString(), movimentacao.Id);
        }
      }

    public void Excluir(long id)
      {
      using (var cmd = _Conexao.GetCommand("delete from adquirente_movimentacao where adquirentemov_id = @adquirentemov_id"))
        {
        cmd.Parameters.AddWithValue("adquirentemov_id", NpgsqlDbType.Bigint, id);

        _Conexao.Execute(cmd);
        }
      }

    /// <summary>
    /// Sets or clears the contamov_id link on a single row.
    /// </summary>
    public void LinkarMovimentacao(long id, ContaMovimentacao movimentacao)
      {
      using (var cmd = _Conexao.GetCommand("update adquirente_movimentacao set contamov_id = @contamov_id where adquirentemov_id = @adquirentemov_id"))
        {
        // If movimentacao is null or its Id is 0 or less, the column is set to NULL, which unlinks
        // the row. For example, Id = 0 writes NULL, and Id = 42 writes 42.
        cmd.Parameters.AddWithValue("contamov_id", NpgsqlDbType.Bigint, movimentacao?.Id > 0 ? (object)movimentacao.Id : DBNull.Value);
        cmd.Parameters.AddWithValue("adquirentemov_id", NpgsqlDbType.Bigint, id);

        _Conexao.Execute(cmd);
        }
      }

    /// <summary>
    /// Returns null when no row matches the id.
    /// </summary>
    public AdquirenteMovimentacao Carregar(long id)
      {
      using (var cmd = _Conexao.GetCommand("select * from adquirente_movimentacao where adquirentemov_id = @adquirentemov_id"))
        {
        cmd.Parameters.AddWithValue("adquirentemov_id", NpgsqlDbType.Bigint, id);

        using (var rd = _Conexao.ExecuteReader(cmd))
          {
          if (rd.Read())
            return DataReaderToClass(rd);
          }
        }

      return null;
      }

    /// <summary>
    /// Each filter is applied only when it is given. A null object, an Id of 0 or less, a null date
    /// or tipo, an nsu that is IsNull(), or a null conciliado leaves that filter out.
    /// </summary>
    public List<AdquirenteMovimentacao> Listar(Empresa empresa, Adquirente adquirente, ContaMovimentacao movimentacao, 
                                               DateTimeOffset? datai, DateTimeOffset? dataf, TipoMovimentacaoAdquirente? tipo, string nsu,
                                               bool? conciliado, CargaBusca carga)
      {
      var stb = new StringBuilder();

      stb.AppendLine("select * from adquirente_movimentacao m");
      // The Grade load joins adquirente to get adquirente_nome. Because this is an inner join,
      // rows with no matching adquirente are dropped.
      if (carga == CargaBusca.Grade)
        {
        stb.Clear();

        stb.AppendLine("select m.*, a.adquirente_nome from adquirente_movimentacao m");
        stb.AppendLine("inner join adquirente a on a.adquirente_id = m.adquirente_id");
        }

      // The constant true condition lets each optional filter start with "and", whether or not any
      // filter came before it.
      stb.AppendLine("where 1 = 1");

      if (empresa?.Id > 0)
        stb.AppendLine("and m.empresa_id = @empresa_id");
      if (adquirente?.Id > 0)
        stb.AppendLine("and m.adquirente_id = @adquirente_id");
      if (movimentacao?.Id > 0)
        stb.AppendLine("and m.contamov_id = @contamov_id");


      // Both date bounds are inclusive, and either bound can be given without the other.
      if (datai != null)
        stb.AppendLine("and m.adquirentemov_datahora >= @datai");

      if (dataf != null)
        stb.AppendLine("and m.adquirentemov_datahora <= @dataf");

      if (tipo.HasValue)
        stb.AppendLine("and m.adquirentemov_tipo = @adquirentemov_tipo");

      // Matches nsu case-insensitively with f_unaccent applied to both sides. Any % or _ in nsu
      // acts as a wildcard.
      if (!nsu.IsNull())
        stb.AppendLine("and f_unaccent(m.adquirentemov_nsutransacao) ilike f_unaccent(@adquirentemov_nsutransacao)");

      // The conciliado filter becomes a null test on contamov_id: true keeps rows linked to a
      // ContaMovimentacao, and false keeps unlinked rows.
      if (conciliado != null)
        stb.AppendLine("and m.contamov_id " + (conciliado.Value ? "is not null" : "is null"));

      stb.AppendLine("order by adquirentemov_datahora, adquirentemov_id");

      var lista = new List<AdquirenteMovimentacao>();
      // Parameters are added under the same conditions as the clauses above. If a clause is added
      // without its parameter, or a parameter without its clause, the two drift apart.
      using (var cmd = _Conexao.GetCommand(stb.ToString()))
        {
        if (empresa?.Id > 0)
          cmd.Parameters.AddWithValue("empresa_id", NpgsqlDbType.Integer, empresa.Id);
        if (adquirente?.Id > 0)
          cmd.Parameters.AddWithValue("adquirente_id", NpgsqlDbType.Integer, adquirente.Id);
        if (movimentacao?.Id > 0)
          cmd.Parameters.AddWithValue("contamov_id", NpgsqlDbType.Integer, movimentacao.Id);

        if (datai != null)
          cmd.Parameters.AddWithValue("datai", NpgsqlDbType.TimestampTz, datai.Value.UtcDateTime);

        if (dataf != null)
          cmd.Parameters.AddWithValue("dataf", NpgsqlDbType.TimestampTz, dataf.Value.UtcDateTime);

        if (tipo.HasValue)
          cmd.Parameters.AddWithValue("adquirentemov_tipo", NpgsqlDbType.Smallint, Convert.ToInt32(tipo));

        if (!nsu.IsNull())
          cmd.Parameters.AddWithValue("adquirentemov_nsutransacao", NpgsqlDbType.Varchar, nsu);

        if (conciliado != null)
          cmd.Parameters.AddWithValue("adquirentemov_conciliado", NpgsqlDbType.Smallint, conciliado.Value ? 1 : 0);

        using (var rd = _Conexao.ExecuteReader(cmd))
          {
          while (rd.Read())
            {
            var t = DataReaderToClass(rd);

            // Only the Grade query selects adquirente_nome, so the column is read only in that
            // load.
            if (carga == CargaBusca.Grade)
              {
              t.Adquirente.Nome =  rd["adquirente_nome"].ToString();
              }

            lista.Add(t);
            }
          }
        }

      return lista;
      }

    /// <summary>
    /// Builds the object from one reader row, parsing each column through its text form. The
    /// related Adquirente and Movimentacao objects carry only their Id.
    /// </summary>
    private AdquirenteMovimentacao DataReaderToClass(DbDataReader reader)
      {
      // DBNull.ToString() returns an empty string, so a NULL contamov_id gives empty text.
      // Movimentacao is built only when that text is not IsNull(); otherwise it stays null.
      var movimentacao = new AdquirenteMovimentacao()
        {
        Id         = long.Parse(reader["adquirentemov_id"].ToString()),
        IdEmpresa  = int.Parse(reader["empresa_id"].ToString()),
        Adquirente = new Adquirente() { Id = int.Parse(reader["adquirente_id"].ToString()) },
        Tipo       = (TipoMovimentacaoAdquirente)short.Parse(reader["adquirentemov_tipo"].ToString()),

        NsuTransacao = reader["adquirentemov_nsutransacao"].ToString(),
        Parcela      = int.Parse(reader["adquirentemov_parcela"].ToString()),
        DataHora     = Convert.ToDateTime(reader["adquirentemov_datahora"]).ToLocalTime(),
        Valor        = decimal.Parse(reader["adquirentemov_valor"].ToString()),
        Movimentacao = !reader["contamov_id"].ToString().IsNull() ? new ContaMovimentacao() { Id = long.Parse(reader["contamov_id"].ToString()) } : null
        };

      return movimentacao;
      
      }
    }
}
