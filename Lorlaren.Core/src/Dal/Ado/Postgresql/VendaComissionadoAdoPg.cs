/*
 * Stores and reads the commission entries of a sale, one per person, matched by the sale's
 * company, the sale and the person. Saving calls a stored procedure and reads no output key, while
 * the delete and select statements find a row by those three ids. Listing can optionally join the
 * person table to bring names for a grid view. Rows are mapped by DataReaderToClass, which creates
 * the Pessoa object that the grid branch then fills with names.
 */
using Npgsql;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using System;
using System.Collections.Generic;
using System.Text;

namespace Lorlaren.Core.Dal.Ado.Postgresql
{
    internal sealed class VendaComissionadoAdoPg : ClasseAdoPg, IVendaComissionadoAdo
    {
        public VendaComissionadoAdoPg(Conexao conexao)
            : base(conexao)
        {
        }

        public void Salvar(VendaComissionado comissionado)
        {
            using (var cmd = _Conexao.GetCommand("sp_vendacomissionado"))
            {
                cmd.CommandType = System.Data.CommandType.StoredProcedure;
                // comissionado.Venda and comissionado.Pessoa must both be non-null, and the
                // company id is taken from the sale rather than from the entry itself.
                cmd.Parameters.AddWithValue("_empresa_id", NpgsqlTypes.NpgsqlDbType.Integer, comissionado.Venda.IdEmpresa);
                cmd.Parameters.AddWithValue("_venda_id", NpgsqlTypes.NpgsqlDbType.Bigint, comissionado.Venda.Id);
                cmd.Parameters.AddWithValue("_pessoa_id", NpgsqlTypes.NpgsqlDbType.Bigint, comissionado.Pessoa.Id);
                // The underlying number of Tipo is sent as a smallint, and DataReaderToClass casts
                // it back to ComissionadoTipo.
                cmd.Parameters.AddWithValue("_vendacomissionado_tipo", NpgsqlTypes.NpgsqlDbType.Smallint, Convert.ToInt32(comissionado.Tipo));
                cmd.Parameters.AddWithValue("_vendacomissionado_comissaoaliquota", NpgsqlTypes.NpgsqlDbType.Numeric, comissionado.ComissaoAliquota);
                _Conexao.Execute(cmd);
            }
        }

        /// <summary>
        /// Removes the rows matched by person, sale and the sale's company. Both arguments must be non-null.
        /// </summary>
        public void Excluir(Venda venda, Pessoa pessoa)
        {
            using (var cmd = _Conexao.GetCommand("delete from vendacomissionado where pessoa_id = @pessoa_id and empresa_id = @empresa_id and venda_id = @venda_id"))
            {
                cmd.Parameters.AddWithValue("pessoa_id", NpgsqlTypes.NpgsqlDbType.Bigint, pessoa.Id);
                cmd.Parameters.AddWithValue("empresa_id", NpgsqlTypes.NpgsqlDbType.Integer, venda.IdEmpresa);
                cmd.Parameters.AddWithValue("venda_id", NpgsqlTypes.NpgsqlDbType.Bigint, venda.Id);
                _Conexao.Execute(cmd);
            }
        }

        public VendaComissionado Carregar(Venda venda, Pessoa pessoa)
        {
            // This uses the same three-column match as Excluir, and it returns the first matching
            // row or null when none exists.
            using (var cmd = _Conexao.GetCommand("select * from vendacomissionado where pessoa_id = @pessoa_id and empresa_id = @empresa_id and venda_id = @venda_id"))
            {
                cmd.Parameters.AddWithValue("pessoa_id", NpgsqlTypes.NpgsqlDbType.Bigint, pessoa.Id);
                cmd.Parameters.AddWithValue("empresa_id", NpgsqlTypes.NpgsqlDbType.Integer, venda.IdEmpresa);
                cmd.Parameters.AddWithValue("venda_id", NpgsqlTypes.NpgsqlDbType.Bigint, venda.Id);
                using (var reader = _Conexao.ExecuteReader(cmd))
                {
                    if (reader.Read())
                        return DataReaderToClass(reader);
                }
            }
            return null;
        }

        public List<VendaComissionado> Listar(Venda venda, CargaBusca carga)
        {
            var sql = new StringBuilder();
            sql.AppendLine("select vc.* from vendacomissionado vc");

            // For the grid load, the default select is discarded and replaced by one that joins
            // pessoa. Both keep the alias vc, so the shared where clause below applies to either.
            // The inner join drops commission rows whose person row is missing. For example, Grade
            // yields "select vc.*, p.pessoa_razaosocial, p.pessoa_nomefantasia from
            // vendacomissionado vc inner join pessoa p ... where vc.venda_id = @venda_id and
            // vc.empresa_id = @empresa_id".
            if (carga == CargaBusca.Grade)
            {
                sql.Clear();
                sql.AppendLine("select vc.*, p.pessoa_razaosocial, p.pessoa_nomefantasia from vendacomissionado vc");
                sql.AppendLine("inner join pessoa p on p.pessoa_id = vc.pessoa_id");
            }

            sql.AppendLine("where vc.venda_id = @venda_id and vc.empresa_id = @empresa_id");

            var lista = new List<VendaComissionado>();
            using (var cmd = _Conexao.GetCommand(sql.ToString()))
            {
                // venda must be non-null, and an empty result gives an empty list rather than
                // null.
                cmd.Parameters.AddWithValue("venda_id", NpgsqlTypes.NpgsqlDbType.Bigint, venda.Id);
                cmd.Parameters.AddWithValue("empresa_id", NpgsqlTypes.NpgsqlDbType.Integer, venda.IdEmpresa);
                using (var reader = _Conexao.ExecuteReader(cmd))
                {
                    while (reader.Read())
                    {
                        var vendaComissionado = DataReaderToClass(reader);
                        // The name columns exist only in the joined query, so they may be read
                        // only under the same Grade check that built it.
                        if (carga == CargaBusca.Grade)
                        {
                            vendaComissionado.Pessoa.RazaoSocial = reader["pessoa_razaosocial"].ToString();
                            vendaComissionado.Pessoa.NomeFantasia = reader["pessoa_nomefantasia"].ToString();
                        }
                        lista.Add(vendaComissionado);
                    }
                }
            }
            return lista;
        }

        private VendaComissionado DataReaderToClass(NpgsqlDataReader reader)
        {
            // Ids are converted through Funcoes.StrToIntDef with 0 as the second argument.
            // empresa_id is not read back, so the returned Venda holds only its Id. The Tipo text
            // goes through Convert.ToInt32 and an unchecked enum cast, which throws if that column
            // is NULL or not a number.
            return new VendaComissionado()
            {
                Venda = new Venda { Id = Funcoes.StrToIntDef(reader["venda_id"].ToString(), 0) },
                Pessoa = new Pessoa { Id = Funcoes.StrToIntDef(reader["pessoa_id"].ToString(), 0) },
                Tipo = (ComissionadoTipo)Convert.ToInt32(reader["vendacomissionado_tipo"].ToString()),
                ComissaoAliquota = Funcoes.StrToDecimalDef(reader["vendacomissionado_comissaoaliquota"].ToString(), 0.00M)
            };
        }
    }
}
