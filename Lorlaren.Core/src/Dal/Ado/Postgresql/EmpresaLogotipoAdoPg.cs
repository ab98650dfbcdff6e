/*
 * Writes and reads three optional logo images of a company, all kept as bytea in one row per
 * company. Salvar sends the three images through sp_empresa_logotipo. Carregar copies what the
 * empresa_logotipo row holds into the Empresa it receives, rather than returning a new object.
 */
using Npgsql;
using Lorlaren.Tools;
using System.Data.Common;
using NpgsqlTypes;
using Lorlaren.Core.Model;

namespace Lorlaren.Core.Dal.Ado.Postgresql
{
  internal sealed class EmpresaLogotipoAdoPg
      : ClasseAdoPg, IEmpresaLogotipoAdo
  {
    public EmpresaLogotipoAdoPg(Conexao conexao)
       : base(conexao) { }
    public void Salvar(Empresa empresa)
    {
      using (NpgsqlCommand comando = _Conexao.GetCommand("sp_empresa_logotipo"))
      {
        comando.CommandType = System.Data.CommandType.StoredProcedure;

        comando.Parameters.AddWithValue("_empresa_id", NpgsqlDbType.Integer, empresa.Id);

        // A missing image is passed as DBNull, so that logo goes to the procedure as NULL and not
        // as an empty array.
        if (empresa.LogotipoSistema != null)
          comando.Parameters.AddWithValue("_empresalogotipo_sistema", NpgsqlDbType.Bytea, empresa.LogotipoSistema);
        else
          comando.Parameters.AddWithValue("_empresalogotipo_sistema", NpgsqlDbType.Bytea, System.DBNull.Value);

        if (empresa.LogotipoRelatorio != null)
          comando.Parameters.AddWithValue("_empresalogotipo_relatorio", NpgsqlDbType.Bytea, empresa.LogotipoRelatorio);
        else
          comando.Parameters.AddWithValue("_empresalogotipo_relatorio", NpgsqlDbType.Bytea, System.DBNull.Value);

        if (empresa.LogotipoRelatorioTermica != null)
          comando.Parameters.AddWithValue("_empresalogotipo_relatoriotermica", NpgsqlDbType.Bytea, empresa.LogotipoRelatorioTermica);
        else
          comando.Parameters.AddWithValue("_empresalogotipo_relatoriotermica", NpgsqlDbType.Bytea, System.DBNull.Value);

        _Conexao.Execute(comando);
      }
    }

    /// <summary>
    /// If no row exists, or a column is NULL, the matching property keeps the value the Empresa
    /// already had; nothing is cleared here.
    /// </summary>
    public void Carregar(Empresa empresa)
    {
      using (NpgsqlCommand comando = _Conexao.GetCommand("select * from empresa_logotipo where empresa_id = @empresa_id"))
      {
        comando.Parameters.AddWithValue("empresa_id", NpgsqlDbType.Integer, empresa.Id);
        using (NpgsqlDataReader reader = _Conexao.ExecuteReader(comando))
          if (reader.Read())
          {
            // A NULL column reads as an empty string through ToString, while a bytea value reads
            // as its type name. Only text that Funcoes.IsNull does not reject leads to the cast to
            // byte[].
            if (!Funcoes.IsNull(reader["empresalogotipo_sistema"].ToString()))
              empresa.LogotipoSistema = (byte[])reader["empresalogotipo_sistema"];

            if (!Funcoes.IsNull(reader["empresalogotipo_relatorio"].ToString()))
              empresa.LogotipoRelatorio = (byte[])reader["empresalogotipo_relatorio"];

            if (!Funcoes.IsNull(reader["empresalogotipo_relatoriotermica"].ToString()))
              empresa.LogotipoRelatorioTermica = (byte[])reader["empresalogotipo_relatoriotermica"];
          }
      }
    }
  }
}
