/*
 * Stores one configuration row per company in PostgreSQL and reads it back. Salvar sends each
 * field of an EmpresaConfiguracaoDfe to the stored procedure sp_empresa_configuracaodfe. Carregar
 * reads at most one row from empresa_configuracaodfe by company id and maps it through
 * DataReaderToClass.
 */
using Npgsql;
using System;
using System.Data.Common;
using NpgsqlTypes;
using Lorlaren.Core.Model;

namespace Lorlaren.Core.Dal.Ado.Postgresql
{
  internal sealed class EmpresaConfiguracaoDfeAdoPg
      : ClasseAdoPg, IEmpresaConfiguracaoDfeAdo
  {
    public EmpresaConfiguracaoDfeAdoPg(Conexao conexao)
       : base(conexao) { }
    public void Salvar(EmpresaConfiguracaoDfe configuracao)
    {
      using (NpgsqlCommand comando = _Conexao.GetCommand("sp_empresa_configuracaodfe"))
      {
        // The command runs as a stored procedure, so its text is the procedure name rather than a
        // SQL statement.
        comando.CommandType = System.Data.CommandType.StoredProcedure;

        comando.Parameters.AddWithValue("_empresa_id", NpgsqlDbType.Integer, configuracao.IdEmpresa);
        // The enum is sent as its integer value, and DataReaderToClass casts the stored short back
        // to ModeloCupomFiscal, so stored numbers and enum values must stay in step.
        comando.Parameters.AddWithValue("_empresaconfiguracaodfe_tipo", NpgsqlDbType.Smallint, Convert.ToInt32(configuracao.ModeloCupomFiscal));
        comando.Parameters.AddWithValue("_empresaconfiguracaodfe_cscid", NpgsqlDbType.Varchar, configuracao.CscId);
        comando.Parameters.AddWithValue("_empresaconfiguracaodfe_csctoken", NpgsqlDbType.Varchar, configuracao.CscToken);
        comando.Parameters.AddWithValue("_empresaconfiguracaodfe_satcodigoativacao", NpgsqlDbType.Varchar, configuracao.SatCodigoAtivacao);
        comando.Parameters.AddWithValue("_empresaconfiguracaodfe_satcodigoassinatura", NpgsqlDbType.Varchar, configuracao.SatChaveAssinatura);
        // Only a true value is stored as 1 and every other value as 0; reading back treats exactly
        // 1 as true.
        comando.Parameters.AddWithValue("_empresaconfiguracaodfe_aplicarreformatributaria", NpgsqlDbType.Smallint, configuracao.AplicarReformaTributaria == true ? 1 : 0);

        _Conexao.Execute(comando);
      }
    }

    public EmpresaConfiguracaoDfe Carregar(Empresa empresa)
    {
      using (NpgsqlCommand comando = _Conexao.GetCommand("select * from empresa_configuracaodfe where empresa_id = @empresa_id"))
      {
        comando.Parameters.AddWithValue("empresa_id", NpgsqlDbType.Integer, empresa.Id);
        using (NpgsqlDataReader reader = _Conexao.ExecuteReader(comando))
          if (reader.Read())
            return this.DataReaderToClass(reader);
      }
      // Reached when the reader yields no row, so a company without a stored configuration gives
      // null.
      return null;
    }

    /// <summary>
    /// Every column goes through ToString, so a NULL text column becomes an empty string, while a
    /// NULL empresa_id or tipo makes the parse throw. The enum cast is unchecked: a stored tipo of
    /// 7 loads as (ModeloCupomFiscal)7 even if the enum names no such member.
    /// </summary>
    private EmpresaConfiguracaoDfe DataReaderToClass(DbDataReader reader)
    {
      return new EmpresaConfiguracaoDfe()
      {
        IdEmpresa = int.Parse(reader["empresa_id"].ToString()),
        ModeloCupomFiscal = (ModeloCupomFiscal)short.Parse(reader["empresaconfiguracaodfe_tipo"].ToString()),
        CscId = reader["empresaconfiguracaodfe_cscid"].ToString(),
        CscToken = reader["empresaconfiguracaodfe_csctoken"].ToString(),
        SatCodigoAtivacao = reader["empresaconfiguracaodfe_satcodigoativacao"].ToString(),
        SatChaveAssinatura = reader["empresaconfiguracaodfe_satcodigoassinatura"].ToString(),
        AplicarReformaTributaria = Convert.ToInt16(reader["empresaconfiguracaodfe_aplicarreformatributaria"].ToString()) == 1,
      };
    }
  }
}
