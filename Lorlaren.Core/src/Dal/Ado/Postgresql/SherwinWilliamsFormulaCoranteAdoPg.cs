/*
 * Stores and reads SherwinWilliamsFormulaCorante rows in PostgreSQL. Salvar sends one row's keys
 * and quantities to the sp_sherwinwilliams_formulacorante procedure. Listar selects every row of
 * one formula from sherwinwilliams_formulacorante and maps each row through DataReaderToClass.
 */
using System.Collections.Generic;
using Npgsql;
using NpgsqlTypes;
using Lorlaren.Core.Model;
using Lorlaren.Tools;

namespace Lorlaren.Core.Dal.Ado.Postgresql
{
  internal sealed class SherwinWilliamsFormulaCoranteAdoPg : ClasseAdoPg, ISherwinWilliamsFormulaCoranteAdo
  {
    public SherwinWilliamsFormulaCoranteAdoPg(Conexao conexao) : base(conexao)
    { }

    /// <summary>
    /// Formula and Corante must both be set, since their Id values are read directly. Oncas goes as
    /// text and Mls as numeric. No value is read back, so the passed object is left unchanged.
    /// </summary>
    public void Salvar(SherwinWilliamsFormulaCorante corante)
    {
      using(var cmd = _Conexao.GetCommand("sp_sherwinwilliams_formulacorante"))
      {
        cmd.CommandType = System.Data.CommandType.StoredProcedure;
        cmd.Parameters.AddWithValue("_shwformula_id", NpgsqlDbType.Bigint, corante.Formula.Id);
        cmd.Parameters.AddWithValue("_produto_id", NpgsqlDbType.Bigint, corante.Corante.Id);
        
        cmd.Parameters.AddWithValue("_shwcorante_oncas", NpgsqlDbType.Varchar, corante.Oncas);
        cmd.Parameters.AddWithValue("_shwcorante_mls", NpgsqlDbType.Numeric, corante.Mls);

        _Conexao.Execute(cmd);
      }
    }

    /// <summary>
    /// The formula must be non-null. With no order by, rows arrive in the order the database
    /// returns them, and a formula with no rows gives an empty list.
    /// </summary>
    public List<SherwinWilliamsFormulaCorante> Listar(SherwinWilliamsFormula formula)
    {
      var resultado = new List<SherwinWilliamsFormulaCorante>();
      using(var cmd = _Conexao.GetCommand("select * from sherwinwilliams_formulacorante where shwformula_id = @shwformula_id"))
      {
        cmd.Parameters.AddWithValue("shwformula_id", NpgsqlDbType.Bigint, formula.Id);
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
    /// Formula and Corante come back holding only their Id, so their other fields must be loaded
    /// separately. A NULL id or mls column turns into an empty string, which makes Parse throw.
    /// </summary>
    private SherwinWilliamsFormulaCorante DataReaderToClass(System.Data.Common.DbDataReader reader)
    {
      return new SherwinWilliamsFormulaCorante
      {
        Formula = new SherwinWilliamsFormula
        {
          Id = long.Parse(reader["shwformula_id"].ToString())
        },
        Corante = new Produto
        {
          Id = long.Parse(reader["produto_id"].ToString())
        },
        Oncas = reader["shwcorante_oncas"].ToString(),
        Mls = decimal.Parse(reader["shwcorante_mls"].ToString())
      };
    }
  }
}
