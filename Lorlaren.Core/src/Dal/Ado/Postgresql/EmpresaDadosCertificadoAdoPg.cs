/*
 * Stores and reads a company's certificate record: a type, an optional file kept as bytea, a
 * serial and a password. Salvar passes these to the stored procedure sp_empresa_certificadodigital
 * and sends absent values as DBNull. Carregar returns the company's single row from
 * empresa_certificadodigital, or null when there is none.
 */
using Npgsql;
using System;
using Lorlaren.Tools;
using System.Data.Common;
using NpgsqlTypes;
using Lorlaren.Core.Model;

namespace Lorlaren.Core.Dal.Ado.Postgresql
{
  internal sealed class EmpresaDadosCertificadoAdoPg
      : ClasseAdoPg, IEmpresaDadosCertificadoAdo
  {
    public EmpresaDadosCertificadoAdoPg(Conexao conexao)
       : base(conexao) { }
    public void Salvar(EmpresaDadosCertificado dadoscertificado)
    {
      using (NpgsqlCommand comando = _Conexao.GetCommand("sp_empresa_certificadodigital"))
      {
        comando.CommandType = System.Data.CommandType.StoredProcedure;

        comando.Parameters.AddWithValue("_empresa_id", NpgsqlDbType.Integer, dadoscertificado.IdEmpresa);
        // The type is sent as its integer value and cast back from short when read, so the stored
        // numbers must match TipoCertificadoDigital.
        comando.Parameters.AddWithValue("_empresacertificado_tipo", NpgsqlDbType.Smallint, Convert.ToInt32(dadoscertificado.Tipo));
        // A null byte array is sent as DBNull, so the bytea column receives NULL instead of an
        // empty array.
        comando.Parameters.AddWithValue("_empresacertificado_arquivo", NpgsqlDbType.Bytea, dadoscertificado.Arquivo == null ? (object)DBNull.Value : dadoscertificado.Arquivo);
        // The serial and the password go as DBNull whenever Funcoes.IsNotNull rejects them.
        comando.Parameters.AddWithValue("_empresacertificado_serial", NpgsqlDbType.Varchar, Funcoes.IsNotNull(dadoscertificado.Serial) ? (object)dadoscertificado.Serial : DBNull.Value);
        comando.Parameters.AddWithValue("_empresacertificado_senha", NpgsqlDbType.Varchar, Funcoes.IsNotNull(dadoscertificado.Senha) ? (object)dadoscertificado.Senha : DBNull.Value);

        _Conexao.Execute(comando);
      }
    }

    public EmpresaDadosCertificado Carregar(Empresa empresa)
    {
      using (NpgsqlCommand comando = _Conexao.GetCommand("select * from empresa_certificadodigital where empresa_id = @empresa_id"))
      {
        comando.Parameters.AddWithValue("empresa_id", NpgsqlDbType.Integer, empresa.Id);
        using (NpgsqlDataReader reader = _Conexao.ExecuteReader(comando))
          if (reader.Read())
            return this.DataReaderToClass(reader);
      }
      return null;
    }

    private EmpresaDadosCertificado DataReaderToClass(DbDataReader reader)
    {
      // A bytea value's ToString gives the type name, which is never empty, while DBNull gives an
      // empty string. The test on the file column therefore separates a stored file from NULL
      // before the cast to byte[].
      return new EmpresaDadosCertificado()
      {
        IdEmpresa = int.Parse(reader["empresa_id"].ToString()),
        Tipo = (TipoCertificadoDigital)short.Parse(reader["empresacertificado_tipo"].ToString()),
        Arquivo = Funcoes.IsNotNull(reader["empresacertificado_arquivo"].ToString()) ? (byte[])reader["empresacertificado_arquivo"] : null,
        Serial = Funcoes.TrimOrNull(reader["empresacertificado_serial"].ToString()),
        Senha = Funcoes.TrimOrNull(reader["empresacertificado_senha"].ToString()),
      };
    }
  }
}
