/*
 * Stores and reads a company's SPED settings together with the accountant's identity, contact
 * details and address. Salvar turns the enum fields into integers and spreads the nested Endereco
 * over separate parameters of the stored procedure sp_empresa_dadossped. Carregar selects the
 * company's row from empresa_dadossped, and DataReaderToClass rebuilds the nested Endereco and a
 * Cidade that holds only its id. When the company has no row, Carregar returns null.
 */
using Npgsql;
using System;
using Lorlaren.Tools;
using System.Data.Common;
using NpgsqlTypes;
using Lorlaren.Core.Model;

namespace Lorlaren.Core.Dal.Ado.Postgresql
{
  internal sealed class EmpresaDadosSpedAdoPg
      : ClasseAdoPg, IEmpresaDadosSpedAdo
  {
    public EmpresaDadosSpedAdoPg(Conexao conexao)
       : base(conexao) { }
    public void Salvar(EmpresaDadosSped dadossped)
    {
      using (NpgsqlCommand comando = _Conexao.GetCommand("sp_empresa_dadossped"))
      {
        comando.CommandType = System.Data.CommandType.StoredProcedure;

        comando.Parameters.AddWithValue("_empresa_id", NpgsqlDbType.Integer, dadossped.IdEmpresa);
        // Each enum is sent as its integer value and read back by a cast from short, so the stored
        // numbers must stay in step with the enum values.
        comando.Parameters.AddWithValue("_empresadadossped_atividade", NpgsqlDbType.Smallint, Convert.ToInt32(dadossped.Atividade));

        comando.Parameters.AddWithValue("_empresadadossped_perfil", NpgsqlDbType.Smallint, Convert.ToInt32(dadossped.Perfil));
        comando.Parameters.AddWithValue("_empresadadossped_incidenciatributaria", NpgsqlDbType.Smallint, Convert.ToInt32(dadossped.IncidenciaTributaria));
        comando.Parameters.AddWithValue("_empresadadossped_apropriacaocredito", NpgsqlDbType.Smallint, Convert.ToInt32(dadossped.ApropriacaoCredito));
        comando.Parameters.AddWithValue("_empresadadossped_tipocontribuicao", NpgsqlDbType.Smallint, Convert.ToInt32(dadossped.TipoContribuicao));
        comando.Parameters.AddWithValue("_empresadadossped_regimetributario", NpgsqlDbType.Smallint, Convert.ToInt32(dadossped.RegimeTributario));

        comando.Parameters.AddWithValue("_empresadadossped_nome", NpgsqlDbType.Varchar, dadossped.ContadorNome);
        comando.Parameters.AddWithValue("_empresadadossped_cpf", NpgsqlDbType.Varchar, dadossped.ContadorCpf);
        comando.Parameters.AddWithValue("_empresadadossped_crc", NpgsqlDbType.Varchar, dadossped.ContadorCrc);
        comando.Parameters.AddWithValue("_empresadadossped_cnpj", NpgsqlDbType.Varchar, dadossped.ContadorCnpj);

        // ContadorEndereco is dereferenced without a null check, so it must be set before saving,
        // even when all the address fields are empty.
        comando.Parameters.AddWithValue("_empresadadossped_logradouro", NpgsqlDbType.Varchar, dadossped.ContadorEndereco.Logradouro);
        comando.Parameters.AddWithValue("_empresadadossped_numero", NpgsqlDbType.Varchar, dadossped.ContadorEndereco.Numero);
        comando.Parameters.AddWithValue("_empresadadossped_complemento", NpgsqlDbType.Varchar, dadossped.ContadorEndereco.Complemento);
        comando.Parameters.AddWithValue("_empresadadossped_cep", NpgsqlDbType.Varchar, dadossped.ContadorEndereco.Cep);
        comando.Parameters.AddWithValue("_empresadadossped_bairro", NpgsqlDbType.Varchar, dadossped.ContadorEndereco.Bairro);
        // A missing Cidade, or an id of 0 or less, is stored as NULL. When Cidade is null the
        // lifted comparison null > 0 is false. For example, Cidade.Id 12 sends 12, while Cidade.Id
        // 0 sends DBNull.
        comando.Parameters.AddWithValue("_cidade_id", NpgsqlDbType.Integer, dadossped.ContadorEndereco.Cidade?.Id > 0 ? (object)dadossped.ContadorEndereco.Cidade.Id : DBNull.Value);

        comando.Parameters.AddWithValue("_empresadadossped_telefone", NpgsqlDbType.Varchar, dadossped.ContadorTelefone);
        comando.Parameters.AddWithValue("_empresadadossped_fax", NpgsqlDbType.Varchar, dadossped.ContadorFax);
        comando.Parameters.AddWithValue("_empresadadossped_email", NpgsqlDbType.Varchar, dadossped.ContadorEmail);

        _Conexao.Execute(comando);
      }
    }

    /// <summary>
    /// Only the company's id is used for the lookup; no other part of the Empresa is read or
    /// changed.
    /// </summary>
    public EmpresaDadosSped Carregar(Empresa empresa)
    {
      using (NpgsqlCommand comando = _Conexao.GetCommand("select * from empresa_dadossped where empresa_id = @empresa_id"))
      {
        comando.Parameters.AddWithValue("empresa_id", NpgsqlDbType.Integer, empresa.Id);
        using (NpgsqlDataReader reader = _Conexao.ExecuteReader(comando))
          if (reader.Read())
            return this.DataReaderToClass(reader);
      }
      return null;
    }

    private EmpresaDadosSped DataReaderToClass(DbDataReader reader)
    {
      // The enum casts are unchecked, so a stored number with no matching member still loads. NULL
      // text columns come back as empty strings through ToString. Cidade stays null when
      // Funcoes.IsNull accepts the column text, which is empty for a NULL column. Otherwise a
      // Cidade carrying only its Id is attached, and its other fields are not loaded here.
      EmpresaDadosSped result = new EmpresaDadosSped()
      {
        IdEmpresa = int.Parse(reader["empresa_id"].ToString()),
        Atividade = (SpedAtividade)short.Parse(reader["empresadadossped_atividade"].ToString()),

        Perfil = (SpedPerfil)short.Parse(reader["empresadadossped_perfil"].ToString()),
        IncidenciaTributaria = (SpedIncidencia)short.Parse(reader["empresadadossped_incidenciatributaria"].ToString()),
        ApropriacaoCredito = (SpedApropriacaoCredito)short.Parse(reader["empresadadossped_apropriacaocredito"].ToString()),
        TipoContribuicao = (SpedTipoContribuicao)short.Parse(reader["empresadadossped_tipocontribuicao"].ToString()),
        RegimeTributario = (SpedRegime)short.Parse(reader["empresadadossped_regimetributario"].ToString()),

        ContadorNome = reader["empresadadossped_nome"].ToString(),
        ContadorCpf = reader["empresadadossped_cpf"].ToString(),
        ContadorCrc = reader["empresadadossped_crc"].ToString(),
        ContadorCnpj = reader["empresadadossped_cnpj"].ToString(),

        ContadorEndereco = new Endereco()
        {
          Logradouro = reader["empresadadossped_logradouro"].ToString(),
          Numero = reader["empresadadossped_numero"].ToString(),
          Complemento = reader["empresadadossped_complemento"].ToString(),
          Cep = reader["empresadadossped_cep"].ToString(),
          Bairro = reader["empresadadossped_bairro"].ToString(),

          Cidade = Funcoes.IsNull(reader["cidade_id"].ToString()) ? null : new Cidade() { Id = int.Parse(reader["cidade_id"].ToString()) },
        },

        ContadorTelefone = reader["empresadadossped_telefone"].ToString(),
        ContadorFax = reader["empresadadossped_fax"].ToString(),
        ContadorEmail = reader["empresadadossped_email"].ToString(),
      };

      return result;
    }
  }
}
