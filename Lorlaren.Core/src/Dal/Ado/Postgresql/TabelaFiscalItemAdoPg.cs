/*
 * Persists and reads fiscal-table item rows in PostgreSQL through Npgsql. Salvar sends every field
 * of a TabelaFiscalItem to a stored procedure and writes the returned key back into the object.
 * Excluir deletes one row and Carregar loads one row by key. Listar loads all items of one fiscal
 * table, optionally joined with their table and nature-of-operation rows. All reads go through the
 * private mapper DataReder2Class, so it and the SQL column names must stay in step. Each method
 * builds, runs and disposes its own command on the connection held by the base class.
 */
using Npgsql;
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
  /// Data-access class for TabelaFiscalItem; it keeps no state of its own beyond the connection
  /// passed to the base class.
  /// </summary>
  internal sealed class TabelaFiscalItemAdoPg : ClasseAdoPg, ITabelaFiscalItemAdo
  {
    /// <summary>
    /// The connection goes to the base class, and every method below builds its commands from it.
    /// </summary>
    public TabelaFiscalItemAdoPg(Conexao conexao)
      : base(conexao)
    {
    }

    /// <summary>
    /// Inserts or updates one item through the stored procedure, with one input parameter per
    /// column and an output parameter _id carrying the stored key back.
    /// </summary>
    public void Salvar(TabelaFiscalItem item)
    {
      using (var cmd = _Conexao.GetCommand("sp_tabelafiscal_item"))
      {
        // Makes the command text a procedure name rather than an SQL statement; without it the
        // text "sp_tabelafiscal_item" would be sent as SQL.
        cmd.CommandType = System.Data.CommandType.StoredProcedure;
        cmd.Parameters.AddWithValue("_tabelafiscalitem_id", NpgsqlTypes.NpgsqlDbType.Integer, item.Id);
        // item.Tabela and item.Natureza (two lines down) are dereferenced here, so both must be
        // non-null or a NullReferenceException is thrown before anything reaches the database.
        cmd.Parameters.AddWithValue("_tabelafiscal_id", NpgsqlTypes.NpgsqlDbType.Integer, item.Tabela.Id);
        // A null company id is sent as DBNull, so the column is stored as SQL NULL;
        // DataReder2Class turns it back into null.
        cmd.Parameters.AddWithValue("_empresa_id", NpgsqlTypes.NpgsqlDbType.Integer, (item.IdEmpresa == null) ? System.DBNull.Value : (object)item.IdEmpresa);
        cmd.Parameters.AddWithValue("_naturezaoperacao_id", NpgsqlTypes.NpgsqlDbType.Integer, item.Natureza.Id);
        // The state is stored as its enum description text, but DataReder2Class reads it back with
        // Enum.Parse, which expects a member name, so the description must equal a member name for
        // the row to load again.
        cmd.Parameters.AddWithValue("_tabelafiscalitem_uf", NpgsqlTypes.NpgsqlDbType.Varchar, Funcoes.GetEnumDescription(item.Uf));
        // Nullable enums go as their integer value, or as DBNull when unset; for example, an enum
        // whose underlying value is 3 is stored as 3.
        cmd.Parameters.AddWithValue("_tabelafiscalitem_regimetributario", NpgsqlTypes.NpgsqlDbType.Smallint, (item.RegimeTributario == null) ? System.DBNull.Value : (object)Convert.ToInt32(item.RegimeTributario));
        cmd.Parameters.AddWithValue("_tabelafiscalitem_contribuinteicms", NpgsqlTypes.NpgsqlDbType.Smallint, (item.ContribuinteIcms == null) ? System.DBNull.Value : (object)Convert.ToInt32(item.ContribuinteIcms));
        cmd.Parameters.AddWithValue("_tabelafiscalitem_cfop", NpgsqlTypes.NpgsqlDbType.Integer, item.Cfop);
        cmd.Parameters.AddWithValue("_tabelafiscalitem_icms_cst", NpgsqlTypes.NpgsqlDbType.Varchar, item.IcmsCst);
        cmd.Parameters.AddWithValue("_tabelafiscalitem_icms_reducao", NpgsqlTypes.NpgsqlDbType.Numeric, item.IcmsReducao);
        cmd.Parameters.AddWithValue("_tabelafiscalitem_icms_aliquota", NpgsqlTypes.NpgsqlDbType.Numeric, item.IcmsAliquota);
        cmd.Parameters.AddWithValue("_tabelafiscalitem_icms_aliquotainterna", NpgsqlTypes.NpgsqlDbType.Numeric, item.IcmsAliquotaInterna);
        cmd.Parameters.AddWithValue("_tabelafiscalitem_icms_motivodesoneracao", NpgsqlTypes.NpgsqlDbType.Varchar, item.IcmsMotivoDesoneracao);
        cmd.Parameters.AddWithValue("_tabelafiscalitem_icms_aliquotadiferimento", NpgsqlTypes.NpgsqlDbType.Numeric, item.IcmsAliquotaDiferimento);
        cmd.Parameters.AddWithValue("_tabelafiscalitem_icms_creditoicms", NpgsqlTypes.NpgsqlDbType.Numeric, item.IcmsCredito);
        cmd.Parameters.AddWithValue("_tabelafiscalitem_icms_aliquotaretido", NpgsqlTypes.NpgsqlDbType.Numeric, item.IcmsAliquotaRetido);
        cmd.Parameters.AddWithValue("_tabelafiscalitem_icmsst_iva", NpgsqlTypes.NpgsqlDbType.Numeric, item.IcmsStIva);
        cmd.Parameters.AddWithValue("_tabelafiscalitem_icmsst_reducao", NpgsqlTypes.NpgsqlDbType.Numeric, item.IcmsStReducao);
        cmd.Parameters.AddWithValue("_tabelafiscalitem_icmsst_aliquota", NpgsqlTypes.NpgsqlDbType.Numeric, item.IcmsStAliquota);
        cmd.Parameters.AddWithValue("_tabelafiscalitem_fcp", NpgsqlTypes.NpgsqlDbType.Numeric, item.Fcp);
        cmd.Parameters.AddWithValue("_tabelafiscalitem_fcpst", NpgsqlTypes.NpgsqlDbType.Numeric, item.FcpSt);
        cmd.Parameters.AddWithValue("_tabelafiscalitem_fcpinterno", NpgsqlTypes.NpgsqlDbType.Numeric, item.FcpInterno);
        cmd.Parameters.AddWithValue("_tabelafiscalitem_fcpstinterno", NpgsqlTypes.NpgsqlDbType.Numeric, item.FcpStInterno);
        cmd.Parameters.AddWithValue("_tabelafiscalitem_pst", NpgsqlTypes.NpgsqlDbType.Numeric, item.PSt);
        cmd.Parameters.AddWithValue("_tabelafiscalitem_icmsefetivo_reducao", NpgsqlTypes.NpgsqlDbType.Numeric, item.IcmsEfetivoReducao);
        cmd.Parameters.AddWithValue("_tabelafiscalitem_icmsefetivo_aliquota", NpgsqlTypes.NpgsqlDbType.Numeric, item.IcmsEfetivoAliquota);
        cmd.Parameters.AddWithValue("_tabelafiscalitem_ipi_cst", NpgsqlTypes.NpgsqlDbType.Varchar, item.IpiCst);
        cmd.Parameters.AddWithValue("_tabelafiscalitem_ipi_enquadramento", NpgsqlTypes.NpgsqlDbType.Varchar, item.IpiEnquadramento);
        cmd.Parameters.AddWithValue("_tabelafiscalitem_ipi_aliquota", NpgsqlTypes.NpgsqlDbType.Numeric, item.IpiAliquota);
        cmd.Parameters.AddWithValue("_tabelafiscalitem_pis_cst", NpgsqlTypes.NpgsqlDbType.Varchar, item.PisCst);
        cmd.Parameters.AddWithValue("_tabelafiscalitem_pis_aliquota", NpgsqlTypes.NpgsqlDbType.Numeric, item.PisAliquota);
        cmd.Parameters.AddWithValue("_tabelafiscalitem_cofins_cst", NpgsqlTypes.NpgsqlDbType.Varchar, item.CofinsCst);
        cmd.Parameters.AddWithValue("_tabelafiscalitem_cofins_aliquota", NpgsqlTypes.NpgsqlDbType.Numeric, item.CofinsAliquota);
        cmd.Parameters.AddWithValue("_tabelafiscalitem_ibscbscst", NpgsqlTypes.NpgsqlDbType.Integer, item.IbsCbsCst);
        cmd.Parameters.AddWithValue("_tabelafiscalitem_ibscbsclasstrib", NpgsqlTypes.NpgsqlDbType.Integer, item.IbsCbsClassTrib);
        cmd.Parameters.AddWithValue("_tabelafiscalitem_ibsufaliquota", NpgsqlTypes.NpgsqlDbType.Numeric, item.IbsUfAliquota);
        cmd.Parameters.AddWithValue("_tabelafiscalitem_ibsufdiferimentoaliquota", NpgsqlTypes.NpgsqlDbType.Numeric, item.IbsUfDiferimentoAliquota);
        cmd.Parameters.AddWithValue("_tabelafiscalitem_ibsufreducaoaliquota", NpgsqlTypes.NpgsqlDbType.Numeric, item.IbsUfReducaoAliquota);
        cmd.Parameters.AddWithValue("_tabelafiscalitem_ibsufefetivaaliquota", NpgsqlTypes.NpgsqlDbType.Numeric, item.IbsUfEfetivaAliquota);
        cmd.Parameters.AddWithValue("_tabelafiscalitem_ibsmunaliquota", NpgsqlTypes.NpgsqlDbType.Numeric, item.IbsMunAliquota);
        cmd.Parameters.AddWithValue("_tabelafiscalitem_ibsmundiferimentoaliquota", NpgsqlTypes.NpgsqlDbType.Numeric, item.IbsMunDiferimentoAliquota);
        cmd.Parameters.AddWithValue("_tabelafiscalitem_ibsmunreducaoaliquota", NpgsqlTypes.NpgsqlDbType.Numeric, item.IbsMunReducaoAliquota);
        cmd.Parameters.AddWithValue("_tabelafiscalitem_ibsmunefetivaaliquota", NpgsqlTypes.NpgsqlDbType.Numeric, item.IbsMunEfetivaAliquota);
        cmd.Parameters.AddWithValue("_tabelafiscalitem_cbsaliquota", NpgsqlTypes.NpgsqlDbType.Numeric, item.CbsAliquota);
        cmd.Parameters.AddWithValue("_tabelafiscalitem_cbsreducaoaliquota", NpgsqlTypes.NpgsqlDbType.Numeric, item.CbsReducaoAliquota);
        cmd.Parameters.AddWithValue("_tabelafiscalitem_cbsdiferimentoaliquota", NpgsqlTypes.NpgsqlDbType.Numeric, item.CbsDiferimentoAliquota);
        cmd.Parameters.AddWithValue("_tabelafiscalitem_cbsefetivaaliquota", NpgsqlTypes.NpgsqlDbType.Numeric, item.CbsEfetivaAliquota);
        cmd.Parameters.AddWithValue("_tabelafiscalitem_ibsmonoadrem", NpgsqlTypes.NpgsqlDbType.Numeric, item.IbsMonoAdRem);
        cmd.Parameters.AddWithValue("_tabelafiscalitem_cbsmonoadrem", NpgsqlTypes.NpgsqlDbType.Numeric, item.CbsMonoAdRem);
        cmd.Parameters.AddWithValue("_tabelafiscalitem_ibsmonoretadrem", NpgsqlTypes.NpgsqlDbType.Numeric, item.IbsMonoRetAdRem);
        cmd.Parameters.AddWithValue("_tabelafiscalitem_cbsmonoretadrem", NpgsqlTypes.NpgsqlDbType.Numeric, item.CbsMonoRetAdRem);
        // The output parameter is added after all inputs, and its value can only be read once
        // Execute has returned.
        cmd.Parameters.Add("_id", NpgsqlTypes.NpgsqlDbType.Integer);
        cmd.Parameters["_id"].Direction = System.Data.ParameterDirection.Output;
        _Conexao.Execute(cmd);
        // The key produced by the procedure replaces item.Id; the current item.Id is passed as the
        // fallback value for when the output text does not convert to an integer.
        item.Id = Funcoes.StrToIntDef(cmd.Parameters["_id"].Value.ToString(), item.Id);
      }
    }

    public void Excluir(int id)
    {
      using (var cmd = _Conexao.GetCommand("delete from tabelafiscal_item where tabelafiscalitem_id = @tabelafiscalitem_id"))
      {
        cmd.Parameters.AddWithValue("tabelafiscalitem_id", NpgsqlTypes.NpgsqlDbType.Integer, id);
        _Conexao.Execute(cmd);
      }
    }

    /// <summary>
    /// Returns the row with the given key mapped through DataReder2Class, or null when no row
    /// matches; the using blocks dispose the reader and command on both paths.
    /// </summary>
    public TabelaFiscalItem Carregar(int id)
    {
      using (var cmd = _Conexao.GetCommand("select * from tabelafiscal_item where tabelafiscalitem_id = @tabelafiscalitem_id"))
      {
        cmd.Parameters.AddWithValue("tabelafiscalitem_id", NpgsqlTypes.NpgsqlDbType.Integer, id);
        using (NpgsqlDataReader reader = _Conexao.ExecuteReader(cmd))
          if (reader.Read())
          {
            return DataReder2Class(reader);
          }
      }
      return null;
    }

    /// <summary>
    /// Lists every item of one fiscal table. With CargaBusca.Grade, each item also gets a full
    /// TabelaFiscal and NaturezaOperacao built from joined columns; otherwise those two objects
    /// carry only their ids.
    /// </summary>
    public List<TabelaFiscalItem> Listar(TabelaFiscal tabela, CargaBusca carga)
    {
      var sql = new StringBuilder();
      sql.AppendLine("select * from tabelafiscal_item");
      // The joined shape replaces the plain select, so the builder is cleared first; otherwise
      // both select clauses would end up in the text.
      if (carga == CargaBusca.Grade)
      {
        sql.Clear();
        sql.AppendLine("select tabelafiscal_item.*, tabelafiscal.*, naturezaoperacao.* from tabelafiscal_item");
        // These are inner joins, so in Grade mode an item whose fiscal table or nature of
        // operation has no matching row is left out of the list.
        sql.AppendLine("inner join tabelafiscal on tabelafiscal.tabelafiscal_id = tabelafiscal_item.tabelafiscal_id");
        sql.AppendLine("inner join naturezaoperacao on naturezaoperacao.naturezaoperacao_id = tabelafiscal_item.naturezaoperacao_id");
      }
      // Appended in both shapes. The column is qualified because tabelafiscal_id exists in both
      // tabelafiscal_item and tabelafiscal once they are joined, and an unqualified name would be
      // ambiguous.
      sql.AppendLine("where tabelafiscal_item.tabelafiscal_id = @tabelafiscal_id");
      List<TabelaFiscalItem> lista = new List<TabelaFiscalItem>();
      using (var cmd = _Conexao.GetCommand(sql.ToString()))
      {
        // tabela must be non-null; only its Id is used.
        cmd.Parameters.AddWithValue("tabelafiscal_id", NpgsqlTypes.NpgsqlDbType.Integer, tabela.Id);
        using (NpgsqlDataReader reader = _Conexao.ExecuteReader(cmd))
          while (reader.Read())
          {
            // Builds the item first, with placeholder Tabela and Natureza objects that hold only
            // ids.
            var item = DataReder2Class(reader);
            if (carga == CargaBusca.Grade)
            {
              // The same row is read again by the other classes' mappers to replace those
              // placeholders. The join keys appear twice in "select *", but the join conditions
              // make both copies equal, so it does not matter which copy a lookup by name returns.
              item.Tabela = new TabelaFiscalAdoPg(_ConexaoOrigem).DataReaderToClass(reader);
              item.Natureza = new NaturezaOperacaoAdoPg(_ConexaoOrigem).DataReaderToClass(reader);
            }
            lista.Add(item);
          }
      }
      return lista;
    }

    /// <summary>
    /// Maps the current reader row to a new TabelaFiscalItem by column name, turning each value
    /// into text and parsing it. Only empresa_id, regimetributario and contribuinteicms are checked
    /// with Funcoes.IsNull and may be null; every other parsed column must hold a value or the
    /// parse throws. Tabela and Natureza are created holding only their ids. The numeric values are
    /// written and parsed with the current culture, so they round-trip on the same machine
    /// settings.
    /// </summary>
    private TabelaFiscalItem DataReder2Class(DbDataReader reader)
    {
      var item = new TabelaFiscalItem
      {
        Id = int.Parse(reader["tabelafiscalitem_id"].ToString()),
        Tabela = new TabelaFiscal
        {
          Id = int.Parse(reader["tabelafiscal_id"].ToString())
        },
        IdEmpresa = (Funcoes.IsNull(reader["empresa_id"].ToString())) ? null : (int?)int.Parse(reader["empresa_id"].ToString()),
        Natureza = new NaturezaOperacao
        {
          Id = int.Parse(reader["naturezaoperacao_id"].ToString()),
        },
        Uf = (UnidadeFederativa)Enum.Parse(typeof(UnidadeFederativa), reader["tabelafiscalitem_uf"].ToString()),
        RegimeTributario = (Funcoes.IsNull(reader["tabelafiscalitem_regimetributario"].ToString()) ? null : (RegimeTributario?)Convert.ToInt32(reader["tabelafiscalitem_regimetributario"].ToString())),
        ContribuinteIcms = (Funcoes.IsNull(reader["tabelafiscalitem_contribuinteicms"].ToString()) ? null : (ContribuinteIcms?)Convert.ToInt32(reader["tabelafiscalitem_contribuinteicms"].ToString())),
        Cfop = int.Parse(reader["tabelafiscalitem_cfop"].ToString()),
        IcmsCst = reader["tabelafiscalitem_icms_cst"].ToString(),
        IcmsReducao = decimal.Parse(reader["tabelafiscalitem_icms_reducao"].ToString()),
        IcmsAliquota = decimal.Parse(reader["tabelafiscalitem_icms_aliquota"].ToString()),
        IcmsAliquotaInterna = decimal.Parse(reader["tabelafiscalitem_icms_aliquotainterna"].ToString()),
        IcmsMotivoDesoneracao = reader["tabelafiscalitem_icms_motivodesoneracao"].ToString(),
        IcmsAliquotaDiferimento = decimal.Parse(reader["tabelafiscalitem_icms_aliquotadiferimento"].ToString()),
        IcmsCredito = decimal.Parse(reader["tabelafiscalitem_icms_creditoicms"].ToString()),
        IcmsAliquotaRetido = decimal.Parse(reader["tabelafiscalitem_icms_aliquotaretido"].ToString()),
        IcmsStIva = decimal.Parse(reader["tabelafiscalitem_icmsst_iva"].ToString()),
        IcmsStReducao = decimal.Parse(reader["tabelafiscalitem_icmsst_reducao"].ToString()),
        IcmsStAliquota = decimal.Parse(reader["tabelafiscalitem_icmsst_aliquota"].ToString()),
        Fcp = decimal.Parse(reader["tabelafiscalitem_fcp"].ToString()),
        FcpSt = decimal.Parse(reader["tabelafiscalitem_fcpst"].ToString()),
        FcpInterno = decimal.Parse(reader["tabelafiscalitem_fcpinterno"].ToString()),
        FcpStInterno = decimal.Parse(reader["tabelafiscalitem_fcpstinterno"].ToString()),
        PSt = decimal.Parse(reader["tabelafiscalitem_pst"].ToString()),
        IcmsEfetivoReducao = decimal.Parse(reader["tabelafiscalitem_icmsefetivo_reducao"].ToString()),
        IcmsEfetivoAliquota = decimal.Parse(reader["tabelafiscalitem_icmsefetivo_aliquota"].ToString()),
        IpiCst = reader["tabelafiscalitem_ipi_cst"].ToString(),
        IpiEnquadramento = reader["tabelafiscalitem_ipi_enquadramento"].ToString(),
        IpiAliquota = decimal.Parse(reader["tabelafiscalitem_ipi_aliquota"].ToString()),
        PisCst = reader["tabelafiscalitem_pis_cst"].ToString(),
        PisAliquota = decimal.Parse(reader["tabelafiscalitem_pis_aliquota"].ToString()),
        CofinsCst = reader["tabelafiscalitem_cofins_cst"].ToString(),
        CofinsAliquota = decimal.Parse(reader["tabelafiscalitem_cofins_aliquota"].ToString()),
        IbsCbsCst = int.Parse(reader["tabelafiscalitem_ibscbscst"].ToString()),
        IbsCbsClassTrib = int.Parse(reader["tabelafiscalitem_ibscbsclasstrib"].ToString()),
        IbsUfAliquota = decimal.Parse(reader["tabelafiscalitem_ibsufaliquota"].ToString()),
        IbsUfDiferimentoAliquota = decimal.Parse(reader["tabelafiscalitem_ibsufdiferimentoaliquota"].ToString()),
        IbsUfReducaoAliquota = decimal.Parse(reader["tabelafiscalitem_ibsufreducaoaliquota"].ToString()),
        IbsUfEfetivaAliquota = decimal.Parse(reader["tabelafiscalitem_ibsufefetivaaliquota"].ToString()),
        IbsMunAliquota = decimal.Parse(reader["tabelafiscalitem_ibsmunaliquota"].ToString()),
        IbsMunDiferimentoAliquota = decimal.Parse(reader["tabelafiscalitem_ibsmundiferimentoaliquota"].ToString()),
        IbsMunReducaoAliquota = decimal.Parse(reader["tabelafiscalitem_ibsmunreducaoaliquota"].ToString()),
        IbsMunEfetivaAliquota = decimal.Parse(reader["tabelafiscalitem_ibsmunefetivaaliquota"].ToString()),
        CbsAliquota = decimal.Parse(reader["tabelafiscalitem_cbsaliquota"].ToString()),
        CbsReducaoAliquota = decimal.Parse(reader["tabelafiscalitem_cbsreducaoaliquota"].ToString()),
        CbsDiferimentoAliquota = decimal.Parse(reader["tabelafiscalitem_cbsdiferimentoaliquota"].ToString()),
        CbsEfetivaAliquota = decimal.Parse(reader["tabelafiscalitem_cbsefetivaaliquota"].ToString()),
        IbsMonoAdRem = decimal.Parse(reader["tabelafiscalitem_ibsmonoadrem"].ToString()),
        CbsMonoAdRem = decimal.Parse(reader["tabelafiscalitem_cbsmonoadrem"].ToString()),
        IbsMonoRetAdRem = decimal.Parse(reader["tabelafiscalitem_ibsmonoretadrem"].ToString()),
        CbsMonoRetAdRem = decimal.Parse(reader["tabelafiscalitem_cbsmonoretadrem"].ToString())
      };
      return item;
    }
  }
}
