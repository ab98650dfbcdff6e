/*
 * Saves, deletes, changes the status of and searches Amostra records in PostgreSQL through the
 * shared _Conexao from ClasseAdoPg. Salvar calls the stored procedure sp_amostra and takes the row
 * id from its output parameter. The other methods use inline parameterized SQL. Listar builds its
 * where clause from whichever filters are given, and in Grade mode it also joins pessoa, empresa
 * and usuario and counts each record's amostraitem rows. DataReaderToClass maps one row, and
 * reference objects are filled with their Id only.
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
  internal sealed class AmostraAdoPg : ClasseAdoPg, IAmostraAdo
  {
    public AmostraAdoPg (Conexao conexao) : base(conexao)
      {
      }

    /// <summary>
    /// Empresa, Fornecedor and Usuario must be set, because their Ids are read directly. The id
    /// reported by the procedure is copied back onto the object after the call.
    /// </summary>
    public void Salvar(Amostra amostra)
      {
      using (var cmd = _Conexao.GetCommand("sp_amostra"))
        {
        cmd.CommandType = System.Data.CommandType.StoredProcedure;
        cmd.Parameters.AddWithValue("_amostra_id", NpgsqlDbType.Bigint, amostra.Id);
        cmd.Parameters.AddWithValue("_empresa_id", NpgsqlDbType.Integer, amostra.Empresa.Id);
        cmd.Parameters.AddWithValue("_pessoa_id", NpgsqlDbType.Bigint, amostra.Fornecedor.Id);
        cmd.Parameters.AddWithValue("_usuario_id", NpgsqlDbType.Integer, amostra.Usuario.Id);
        // NumeroNota and Observacao are sent as database NULL when they are not IsNotNull().
        cmd.Parameters.AddWithValue("_amostra_numeronota", NpgsqlDbType.Varchar, amostra.NumeroNota.IsNotNull() ? (object)amostra.NumeroNota : DBNull.Value);
        cmd.Parameters.AddWithValue("_amostra_dataentrada", NpgsqlDbType.TimestampTz, amostra.DataEntrada.UtcDateTime);
        cmd.Parameters.AddWithValue("_amostra_datahora", NpgsqlDbType.TimestampTz, amostra.DataHora.UtcDateTime);
        cmd.Parameters.AddWithValue("_amostra_status", NpgsqlDbType.Smallint, Convert.ToInt32(amostra.Status));
        cmd.Parameters.AddWithValue("_amostra_observacao", NpgsqlDbType.Varchar, amostra.Observacao.IsNotNull() ? (object)amostra.Observacao : DBNull.Value);

        cmd.Parameters.Add("_id", NpgsqlDbType.Bigint);
        cmd.Parameters["_id"].Direction = System.Data.ParameterDirection.Output;

        _Conexao.Execute(cmd);

        // The output value is converted with Funcoes.StrToLongDef, with the current Id as the
        // second argument.
        amostra.Id = Funcoes.StrToLongDef(cmd.Parameters["_id"].Value.ToString(), amostra.Id);
        }
      }

    public void Excluir(long id)
      {
      using (var cmd = _Conexao.GetCommand("delete from amostra where amostra_id = @amostra_id"))
        {
        cmd.Parameters.AddWithValue("amostra_id", NpgsqlDbType.Bigint, id);

        _Conexao.Execute(cmd);
        }
      }

    /// <summary>
    /// Changes only amostra_status. The enum is stored as its integer value.
    /// </summary>
    public void AlterarStatus(long id, AmostraStatus status)
      {
      using (var cmd = _Conexao.GetCommand("update amostra set amostra_status = @amostra_status where amostra_id = @amostra_id"))
        {
        cmd.Parameters.AddWithValue("amostra_status", NpgsqlDbType.Smallint, Convert.ToInt32(status));
        cmd.Parameters.AddWithValue("amostra_id", NpgsqlDbType.Bigint, id);

        _Conexao.Execute(cmd);
        }
      }

    /// <summary>
    /// Returns null when no row has this id.
    /// </summary>
    public Amostra Carregar(long id)
      {
      using (var cmd = _Conexao.GetCommand("select * from amostra where amostra_id = @amostra_id"))
        {
        cmd.Parameters.AddWithValue("amostra_id", NpgsqlDbType.Bigint, id);

        using (var rd = _Conexao.ExecuteReader(cmd))
          {
          if (rd.Read())
            return DataReaderToClass(rd);
          }
        }

      return null;
      }

    /// <summary>
    /// Each filter is left out when its argument is null, has an Id of 0 or less, or, for
    /// numeroNota, is not IsNotNull(). Results come newest DataEntrada first, with ties broken by
    /// descending id.
    /// </summary>
    public List<Amostra> Listar(Empresa empresa, Pessoa fornecedor, DateTimeOffset? datai, DateTimeOffset? dataf, AmostraStatus? status, 
                                string numeroNota, Produto produto, CargaBusca carga)
      {
      var stb = new StringBuilder();

      stb.AppendLine("select amostra.* from amostra");

      if (carga == CargaBusca.Grade)
        {
        stb.Clear();

        stb.AppendLine("select amostra.*, pessoa.pessoa_razaosocial, pessoa.pessoa_nomefantasia, empresa.empresa_nomefantasia, usuario.usuario_nome,");
        // The correlated count gives the number of amostraitem rows for each record. It is read
        // back as totalitens in the Grade load.
        stb.AppendLine("(select count(*) from amostraitem where amostraitem.amostra_id = amostra.amostra_id) as totalitens");
        stb.AppendLine("from amostra");
        // The inner joins drop records whose pessoa, empresa or usuario has no matching row.
        stb.AppendLine("inner join pessoa  on pessoa.pessoa_id   = amostra.pessoa_id");
        stb.AppendLine("inner join empresa on empresa.empresa_id = amostra.empresa_id");
        stb.AppendLine("inner join usuario on usuario.usuario_id = amostra.usuario_id");
        }

      stb.AppendLine("where 1 = 1");

      if (empresa?.Id > 0)
        stb.AppendLine("and amostra.empresa_id = @empresa_id");

      if (fornecedor?.Id > 0)
        stb.AppendLine("and amostra.pessoa_id = @pessoa_id");

      // With both dates the clause uses between, which includes both ends. With only one date, the
      // clause is a one-sided bound on dataentrada.
      if (datai != null && dataf != null)
        stb.AppendLine("and amostra.amostra_dataentrada between @datai and @dataf");
      else if (datai != null)
        stb.AppendLine("and amostra.amostra_dataentrada >= @datai");
      else if (dataf != null)
        stb.AppendLine("and amostra.amostra_dataentrada <= @dataf");

      if (status != null)
        stb.AppendLine("and amostra.amostra_status = @amostra_status");

      // The like has no wildcards added, so the match is exact unless numeroNota contains % or _
      // itself.
      if (numeroNota.IsNotNull())
        stb.AppendLine("and amostra.amostra_numeronota like @amostra_numeronota");


      // Keeps records that have at least one amostraitem for the product.
      if (produto?.Id > 0)
        stb.AppendLine("and exists(select from amostraitem where amostraitem.amostra_id = amostra.amostra_id and amostraitem.produto_id = @produto_id)");

      stb.AppendLine("order by amostra.amostra_dataentrada desc, amostra.amostra_id desc");

      var lista = new List<Amostra>();
      using (var cmd = _Conexao.GetCommand(stb.ToString()))
        {
        if (empresa?.Id > 0)
          cmd.Parameters.AddWithValue("empresa_id", NpgsqlDbType.Integer, empresa.Id);

        if (fornecedor?.Id > 0)
          cmd.Parameters.AddWithValue("pessoa_id", NpgsqlDbType.Bigint, fornecedor.Id);

        // Each date parameter is added whenever its own date is given. This matches every branch
        // of the date clause above.
        if (datai != null)
          cmd.Parameters.AddWithValue("datai", NpgsqlDbType.TimestampTz, datai.Value.UtcDateTime);

        if (dataf != null)
          cmd.Parameters.AddWithValue("dataf", NpgsqlDbType.TimestampTz, dataf.Value.UtcDateTime);

        if (status != null)
          cmd.Parameters.AddWithValue("amostra_status", NpgsqlDbType.Smallint, Convert.ToInt32(status.Value));

        if (numeroNota.IsNotNull())
          cmd.Parameters.AddWithValue("amostra_numeronota", NpgsqlDbType.Varchar, numeroNota);

        if (produto?.Id > 0)
          cmd.Parameters.AddWithValue("produto_id", NpgsqlDbType.Bigint, produto.Id);

        using (var rd = _Conexao.ExecuteReader(cmd))
          {
          while (rd.Read())
            {
            var c = DataReaderToClass(rd);

            // These columns exist only in the Grade query. In the plain select, reading them would
            // fail.
            if (carga == CargaBusca.Grade)
              {
              c.Fornecedor.RazaoSocial  =  rd["pessoa_razaosocial"].ToString();
              c.Fornecedor.NomeFantasia =  rd["pessoa_nomefantasia"].ToString();
              c.Empresa.NomeFantasia    =  rd["empresa_nomefantasia"].ToString();
              c.Usuario.Nome            =  rd["usuario_nome"].ToString();

              // The count from the subquery is stored in TotalPecasProxy.
              c.TotalPecasProxy         = int.Parse(rd["totalitens"].ToString());
              }

            lista.Add(c);
            }
          }
        }

      return lista;
      }

    /// <summary>
    /// Dates are read back and converted to local time, since Salvar writes them as UTC. The enum
    /// is cast back from its stored smallint.
    /// </summary>
    private Amostra DataReaderToClass(DbDataReader reader)
      {
      // A NULL observacao reads back as null. A NULL numeronota reads back as the empty text that
      // DBNull.ToString() returns.
      return new Amostra()
        {
        Id           = long.Parse(reader["amostra_id"].ToString()),
        Empresa      = new Empresa()      { Id = int.Parse(reader["empresa_id"].ToString())},
        Fornecedor   = new Pessoa()       { Id = long.Parse(reader["pessoa_id"].ToString())},
        Usuario      = new Usuario()      { Id = int.Parse(reader["usuario_id"].ToString())},

        NumeroNota   = reader["amostra_numeronota"].ToString(),
        DataEntrada  = Convert.ToDateTime(reader["amostra_dataentrada"]).ToLocalTime(),
        DataHora     = Convert.ToDateTime(reader["amostra_datahora"]).ToLocalTime(),
        Status       = (AmostraStatus)short.Parse(reader["amostra_status"].ToString()),
        Observacao   = reader["amostra_observacao"].ToString().IsNotNull() ? reader["amostra_observacao"].ToString() : null
        };
      
      }
    }
}
