/*
 * Saves, deletes and reads the rows that assign a CentroCusto and a Porcentagem to an
 * AdquirenteMovimentacao, using the shared _Conexao from ClasseAdoPg. Each row is identified by
 * the pair of movement id and centrocusto id: Carregar and Excluir both filter on the two
 * together. Salvar goes through the stored procedure sp_adquirente_movimentacao_centrocusto and
 * reads nothing back. Listar returns every row for one movement, and DataReaderToClass maps each
 * one.
 */
using NpgsqlTypes;

using Lorlaren.Core.Model;

using System.Collections.Generic;
using System.Data.Common;
using System.Text;
using Lorlaren.Tools;
using Npgsql;

namespace Lorlaren.Core.Dal.Ado.Postgresql
{
  internal sealed class AdquirenteMovimentacaoCentroCustoAdoPg : ClasseAdoPg, IAdquirenteMovimentacaoCentroCustoAdo
  {
    public AdquirenteMovimentacaoCentroCustoAdoPg (Conexao conexao) : base(conexao)
      {
      }

    /// <summary>
    /// Needs both Movimentacao and CentroCusto set on the argument, because their Ids make up the
    /// key sent to the procedure.
    /// </summary>
    public void Salvar(AdquirenteMovimentacaoCentroCusto adquirentecentro)
      {
      using (var cmd = _Conexao.GetCommand("sp_adquirente_movimentacao_centrocusto"))
        {
        cmd.CommandType = System.Data.CommandType.StoredProcedure;
        cmd.Parameters.AddWithValue("_adquirentemov_id", NpgsqlDbType.Bigint, adquirentecentro.Movimentacao.Id);
        cmd.Parameters.AddWithValue("_centrocusto_id", NpgsqlDbType.Integer, adquirentecentro.CentroCusto.Id);
        cmd.Parameters.AddWithValue("_adquirentemovcentrocusto_porcentagem", NpgsqlDbType.Numeric, adquirentecentro.Porcentagem);

        _Conexao.Execute(cmd);
        }
      }

    /// <summary>
    /// Deletes only the row that matches both ids.
    /// </summary>
    public void Excluir(AdquirenteMovimentacaoCentroCusto adquirentecentro)
      {
      using (var cmd = _Conexao.GetCommand("delete from adquirente_movimentacao_centrocusto where adquirentemov_id = @adquirentemov_id and centrocusto_id = @centrocusto_id"))
        {
        cmd.Parameters.AddWithValue("adquirentemov_id", NpgsqlDbType.Bigint, adquirentecentro.Movimentacao.Id);
        cmd.Parameters.AddWithValue("centrocusto_id", NpgsqlDbType.Integer, adquirentecentro.CentroCusto.Id);

        _Conexao.Execute(cmd);
        }
      }

    /// <summary>
    /// Only Movimentacao.Id and CentroCusto.Id of the argument are read. Returns a new object, or
    /// null when no row matches.
    /// </summary>
    public AdquirenteMovimentacaoCentroCusto Carregar(AdquirenteMovimentacaoCentroCusto adquirentecentro)
      {
      using (var cmd = _Conexao.GetCommand("select * from adquirente_movimentacao_centrocusto where adquirentemov_id = @adquirentemov_id and centrocusto_id = @centrocusto_id"))
        {
        cmd.Parameters.AddWithValue("adquirentemov_id", NpgsqlDbType.Bigint, adquirentecentro.Movimentacao.Id);
        cmd.Parameters.AddWithValue("centrocusto_id", NpgsqlDbType.Integer, adquirentecentro.CentroCusto.Id);

        using (var rd = _Conexao.ExecuteReader(cmd))
          {
          if (rd.Read())
            return DataReaderToClass(rd);
          }
        }

      return null;
      }

    /// <summary>
    /// The adquirente argument is a movement, and its Id selects the rows. The Grade load also
    /// fills in the CentroCusto name.
    /// </summary>
    public List<AdquirenteMovimentacaoCentroCusto> Listar(AdquirenteMovimentacao adquirente, CargaBusca carga)
      {
      var stb = new StringBuilder();

      stb.AppendLine("select * from adquirente_movimentacao_centrocusto");
      if (carga == CargaBusca.Grade)
        {
        stb.Clear();

        // The inner join drops rows whose centrocusto_id has no matching centrocusto row. The
        // where clause below uses the full table name so that it works with and without the join.
        stb.AppendLine("select adquirente_movimentacao_centrocusto.*, centrocusto.centrocusto_nome from adquirente_movimentacao_centrocusto");
        stb.AppendLine("inner join centrocusto on centrocusto.centrocusto_id = adquirente_movimentacao_centrocusto.centrocusto_id");
        }

      stb.AppendLine("where adquirente_movimentacao_centrocusto.adquirentemov_id = @adquirentemov_id");

      var lista = new List<AdquirenteMovimentacaoCentroCusto>();
      using (var cmd = _Conexao.GetCommand(stb.ToString()))
        {
        cmd.Parameters.AddWithValue("adquirentemov_id", NpgsqlDbType.Bigint, adquirente.Id);

        using (var rd = _Conexao.ExecuteReader(cmd))
          {
          while (rd.Read())
            {
            var c = DataReaderToClass(rd);
            if (carga == CargaBusca.Grade)
              {
              c.CentroCusto.Nome =  rd["centrocusto_nome"].ToString();
              }

            lista.Add(c);
            }
          }
        }

      return lista;
      }

    /// <summary>
    /// The Movimentacao and CentroCusto objects it creates hold only their Id. Porcentagem is
    /// parsed from the column's text form.
    /// </summary>
    private AdquirenteMovimentacaoCentroCusto DataReaderToClass(NpgsqlDataReader reader)
      {
      return new AdquirenteMovimentacaoCentroCusto()
        {
        Movimentacao = new AdquirenteMovimentacao() { Id = long.Parse(reader["adquirentemov_id"].ToString()) },
        CentroCusto  = new CentroCusto() { Id      = int.Parse(reader["centrocusto_id"].ToString()) },
        Porcentagem  = decimal.Parse(reader["adquirentemovcentrocusto_porcentagem"].ToString())
        };
      }

    }
}
