/*
 * Stores and queries formacobranca rows. Each row is a named payment form with an AtivoInativo
 * status, a DfeFormaPagamento fiscal form and five yes/no flags. Salvar writes through
 * sp_formacobranca and copies the procedure's _id output back onto the same object. Excluir and
 * Carregar find a row by formacobranca_id, and Listar filters by name and status when those are
 * given. The flags travel as smallint 1/0: Salvar encodes them and DataReaderToClass decodes them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Text;
using Npgsql;
using Lorlaren.Core.Model;
using Lorlaren.Tools;

namespace Lorlaren.Core.Dal.Ado.Postgresql
{
    internal sealed class FormaCobrancaAdoPg : ClasseAdoPg, IFormaCobrancaAdo
    {
        public FormaCobrancaAdoPg(Conexao conexao) : base(conexao)
        {
        }

        public void Salvar(FormaCobranca formaCobranca)
        {
            using (var command = _Conexao.GetCommand("sp_formacobranca"))
            {
                command.CommandType = CommandType.StoredProcedure;

                command.Parameters.AddWithValue("_formacobranca_id", NpgsqlTypes.NpgsqlDbType.Integer, formaCobranca.Id);
                command.Parameters.AddWithValue("_formacobranca_nome", NpgsqlTypes.NpgsqlDbType.Varchar, formaCobranca.Nome);
                command.Parameters.AddWithValue("_formacobranca_status", NpgsqlTypes.NpgsqlDbType.Smallint, Convert.ToInt32(formaCobranca.Status));
                command.Parameters.AddWithValue("_formacobranca_formanotafiscal", NpgsqlTypes.NpgsqlDbType.Smallint, Convert.ToInt16(formaCobranca.FormaFiscal));
                // Each boolean is sent as 1 for true and 0 for false, matching how
                // DataReaderToClass reads it back.
                command.Parameters.AddWithValue("_formacobranca_exibirnavenda", NpgsqlTypes.NpgsqlDbType.Smallint, formaCobranca.ExibirNaVenda ? 1 : 0);
                command.Parameters.AddWithValue("_formacobranca_liberacomissao", NpgsqlTypes.NpgsqlDbType.Smallint, formaCobranca.LiberaComissao ? 1 : 0);
                command.Parameters.AddWithValue("_formacobranca_isavista", NpgsqlTypes.NpgsqlDbType.Smallint, formaCobranca.IsAVista ? 1 : 0);
                command.Parameters.AddWithValue("_formacobranca_permitedescontovenda", NpgsqlTypes.NpgsqlDbType.Smallint, formaCobranca.PermiteDescontoVenda ? 1 : 0);
                command.Parameters.AddWithValue("_formacobranca_permitedescontofinanceiro", NpgsqlTypes.NpgsqlDbType.Smallint, formaCobranca.PermiteDescontoFinanceiro ? 1 : 0);
                // _id is an output-only parameter that the procedure fills. After Execute, its
                // text is converted with Funcoes.StrToIntDef, with the object's current Id as the
                // second argument, and the result is written to formaCobranca.Id.
                command.Parameters.Add("_id", NpgsqlTypes.NpgsqlDbType.Integer);
                command.Parameters["_id"].Direction = ParameterDirection.Output;

                _Conexao.Execute(command);
                formaCobranca.Id = Funcoes.StrToIntDef(command.Parameters["_id"].Value.ToString(), formaCobranca.Id);
            } // using
        }

        public void Excluir(int id)
        {
            var cmdTxt = @"delete from formacobranca where formacobranca_id = @formacobranca_id";
            using (var command = _Conexao.GetCommand(cmdTxt))
            {
                command.Parameters.AddWithValue("formacobranca_id", NpgsqlTypes.NpgsqlDbType.Integer, id);
                _Conexao.Execute(command);
            } // using
        }

        /// <summary>
        /// Returns null when no row has this id. Otherwise it maps the first row read.
        /// </summary>
        public FormaCobranca Carregar(int id)
        {
            var cmdTxt = @"select * from formacobranca where formacobranca_id = @formacobranca_id";
            using (var command = _Conexao.GetCommand(cmdTxt))
            {
                command.Parameters.AddWithValue("formacobranca_id", NpgsqlTypes.NpgsqlDbType.Integer, id);
                using (var reader = _Conexao.ExecuteReader(command))
                {
                    if (reader.Read())
                        return DataReaderToClass(reader);
                } // using
            } // using

            return null;
        }

        public List<FormaCobranca> Listar(string nome, AtivoInativo? status)
        {
            var cmdTxt = new StringBuilder();
            cmdTxt.AppendLine("select * from formacobranca");
            // "where 1 = 1" lets each optional filter below begin with "and".
            cmdTxt.AppendLine("where 1 = 1");

            // The name goes into ILIKE exactly as given, after both sides pass through f_unaccent.
            // Matching ignores case, but it finds partial names only if the caller includes % or _
            // wildcards. For example, "boleto%" matches names that start with that text.
            if (!Funcoes.IsNull(nome))
                cmdTxt.AppendLine("and f_unaccent(formacobranca_nome) ilike f_unaccent(@formacobranca_nome)");

            if (status.HasValue)
                cmdTxt.AppendLine("and formacobranca_status = @formacobranca_status");

            cmdTxt.AppendLine("order by formacobranca_nome");

            var lista = new List<FormaCobranca>();
            using (var command = _Conexao.GetCommand(cmdTxt.ToString()))
            {
                // This repeats the test used for the SQL text, so the parameter is added exactly
                // when its placeholder is present.
                if (!Funcoes.IsNull(nome))
                    command.Parameters.AddWithValue("formacobranca_nome", NpgsqlTypes.NpgsqlDbType.Varchar, nome);

                if (status.HasValue)
                    command.Parameters.AddWithValue("formacobranca_status", NpgsqlTypes.NpgsqlDbType.Smallint, Convert.ToInt32(status));

                using (var reader = _Conexao.ExecuteReader(command))
                {
                    while (reader.Read())
                        lista.Add(DataReaderToClass(reader));
                } // using
            } // using

            return lista;
        }

        /// <summary>
        /// Id is read through Funcoes.StrToIntDef with 0 as the second argument. The other numeric
        /// columns use Int16.Parse, which throws on the empty text a database null gives. Any flag
        /// value other than 1, such as 0 or 2, becomes false.
        /// </summary>
        FormaCobranca DataReaderToClass(DbDataReader reader)
        {
            return new FormaCobranca
            {
                Id = Funcoes.StrToIntDef(reader["formacobranca_id"].ToString(), 0),
                Nome = reader["formacobranca_nome"].ToString(),
                Status = (AtivoInativo)Int16.Parse(reader["formacobranca_status"].ToString()),
                FormaFiscal = (DfeFormaPagamento)Int16.Parse(reader["formacobranca_formanotafiscal"].ToString()),
                ExibirNaVenda = (Int16.Parse(reader["formacobranca_exibirnavenda"].ToString()) == 1),
                LiberaComissao = (Int16.Parse(reader["formacobranca_liberacomissao"].ToString()) == 1),
                IsAVista = (Int16.Parse(reader["formacobranca_isavista"].ToString()) == 1),
                PermiteDescontoVenda = (Int16.Parse(reader["formacobranca_permitedescontovenda"].ToString()) == 1),
                PermiteDescontoFinanceiro = (Int16.Parse(reader["formacobranca_permitedescontofinanceiro"].ToString()) == 1)
            };
        }
    }
}
