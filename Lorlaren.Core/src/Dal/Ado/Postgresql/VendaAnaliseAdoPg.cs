/*
 * Saves, deletes and loads the vendaanalise row that belongs to a sale, through the _Conexao
 * inherited from ClasseAdoPg. Salvar goes through sp_vendaanalise and reads the generated key
 * back, while Carregar maps a row through DataReaderToClass into an analysis whose Venda holds
 * only the company and sale ids.
 */
using System.Data;
using System.Data.Common;
using Npgsql;
using Lorlaren.Core.Model;
using Lorlaren.Tools;

namespace Lorlaren.Core.Dal.Ado.Postgresql;

internal sealed class VendaAnaliseAdoPg : ClasseAdoPg, IVendaAnaliseAdo
{
    public VendaAnaliseAdoPg(Conexao conexao) : base(conexao)
    {
    }

    /// <summary>
    /// analise.Venda must be set, because its IdEmpresa and Id are read without checks. The _id
    /// output replaces analise.Id, with the current Id passed as the fallback.
    /// </summary>
    public void Salvar(VendaAnalise analise)
    {
        using (var cmd = _Conexao.GetCommand("sp_vendaanalise"))
        {
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.AddWithValue("_vendaanalise_id", NpgsqlTypes.NpgsqlDbType.Bigint, analise.Id);
            cmd.Parameters.AddWithValue("_empresa_id", NpgsqlTypes.NpgsqlDbType.Integer, analise.Venda.IdEmpresa);
            cmd.Parameters.AddWithValue("_venda_id", NpgsqlTypes.NpgsqlDbType.Bigint, analise.Venda.Id);
            cmd.Parameters.AddWithValue("_vendaanalise_valorvendaprovisorio", NpgsqlTypes.NpgsqlDbType.Numeric, analise.ValorVendaProvisorio);
            cmd.Parameters.AddWithValue("_vendaanalise_mediamargemprovisoria", NpgsqlTypes.NpgsqlDbType.Numeric, analise.MediaMargemProvisoria);
            cmd.Parameters.Add("_id", NpgsqlTypes.NpgsqlDbType.Bigint);
            cmd.Parameters["_id"].Direction = ParameterDirection.Output;
            _Conexao.Execute(cmd);
            analise.Id = Funcoes.StrToLongDef(cmd.Parameters["_id"].Value.ToString(), analise.Id);
        }
    }

    /// <summary>
    /// Deletes by the analysis key alone, so analise.Id must already hold the stored key, for
    /// example after Salvar or Carregar.
    /// </summary>
    public void Excluir(VendaAnalise analise)
    {
        using (var cmd = _Conexao.GetCommand("delete from vendaanalise where vendaanalise_id = @vendaanalise_id"))
        {
            cmd.Parameters.AddWithValue("vendaanalise_id", NpgsqlTypes.NpgsqlDbType.Bigint, analise.Id);
            _Conexao.Execute(cmd);
        }
    }

    /// <summary>
    /// Returns the analysis from the first matching row, or null when the sale has none. There is
    /// no order by, so if several rows match, the database decides which one comes first.
    /// </summary>
    public VendaAnalise Carregar(Venda venda)
    {
        using (var cmd = _Conexao.GetCommand("select * from vendaanalise where empresa_id = @empresa_id and venda_id = @venda_id"))
        {
            cmd.Parameters.AddWithValue("empresa_id", NpgsqlTypes.NpgsqlDbType.Integer, venda.IdEmpresa);
            cmd.Parameters.AddWithValue("venda_id", NpgsqlTypes.NpgsqlDbType.Bigint, venda.Id);
            using (var reader = _Conexao.ExecuteReader(cmd))
            {
                if (reader.Read())
                {
                    return DataReaderToClass(reader);
                }
            }
        }
        return null;
    }

    /// <summary>
    /// The Venda built here is a stub holding only IdEmpresa and Id. Both decimal columns are
    /// parsed from their text form.
    /// </summary>
    private VendaAnalise DataReaderToClass(NpgsqlDataReader reader)
    {
        return new VendaAnalise
        {
            Id = long.Parse(reader["vendaanalise_id"].ToString()),
            Venda = new Venda
            {
                IdEmpresa = int.Parse(reader["empresa_id"].ToString()),
                Id = long.Parse(reader["venda_id"].ToString())
            },
            ValorVendaProvisorio = decimal.Parse(reader["vendaanalise_valorvendaprovisorio"].ToString()),
            MediaMargemProvisoria = decimal.Parse(reader["vendaanalise_mediamargemprovisoria"].ToString())
        };
    }
}
