/*
 * Persists bank accounts (Conta) in PostgreSQL and reads them back. Writes go through the sp_conta
 * stored procedure, which receives every field and hands back the row id in an output parameter.
 * Deletes, single loads and filtered lists run SQL text against the conta table. Every read
 * funnels rows through DataReaderToClass, which is internal so ContaFechamentoAdoPg can map the
 * conta columns of a joined query from the same reader. Each method takes its command from the
 * Conexao held by the base class and disposes command and reader before returning.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using Npgsql;
using NpgsqlTypes;
using Lorlaren.Core.Model;
using Lorlaren.Tools;

namespace Lorlaren.Core.Dal.Ado.Postgresql
{
    /// <summary>
    /// Every command comes from the Conexao passed to the constructor, so all calls on one instance
    /// go through that same object.
    /// </summary>
    internal sealed class ContaAdoPg : ClasseAdoPg, IContaAdo
    {
        public ContaAdoPg(Conexao conexao) : base(conexao)
        {
        }

        /// <summary>
        /// Saves the account in one procedure call: the current Id is sent along with every field,
        /// and the id the procedure returns is copied back into conta.Id so the caller's object
        /// carries it.
        /// </summary>
        public void Salvar(Conta conta)
        {
            using (var command = _Conexao.GetCommand("sp_conta"))
            {
                // Parameters reach the procedure by name, so each name here has to match an
                // argument of sp_conta; a new field must be added on both sides.
                command.CommandType = CommandType.StoredProcedure;

                command.Parameters.AddWithValue("_conta_id", NpgsqlDbType.Integer, conta.Id);
                command.Parameters.AddWithValue("_empresa_id", NpgsqlDbType.Integer, conta.IdEmpresa);
                command.Parameters.AddWithValue("_conta_nome", NpgsqlDbType.Varchar, conta.Nome);
                // Enums are sent as Smallint through Convert.ToInt32 and cast back from those
                // numbers in DataReaderToClass, so renumbering an enum changes what existing rows
                // mean.
                command.Parameters.AddWithValue("_conta_tipo", NpgsqlDbType.Smallint, Convert.ToInt32(conta.Tipo));
                command.Parameters.AddWithValue("_conta_status", NpgsqlDbType.Smallint, Convert.ToInt32(conta.Status));
                command.Parameters.AddWithValue("_conta_banconumero", NpgsqlDbType.Integer, conta.BancoNumero);
                command.Parameters.AddWithValue("_conta_banconome", NpgsqlDbType.Varchar, conta.BancoNome);
                command.Parameters.AddWithValue("_conta_agencianumero", NpgsqlDbType.Varchar, conta.AgenciaNumero);
                command.Parameters.AddWithValue("_conta_agenciadigito", NpgsqlDbType.Varchar, conta.AgenciaDigito);
                command.Parameters.AddWithValue("_conta_contanumero", NpgsqlDbType.Varchar, conta.ContaNumero);
                command.Parameters.AddWithValue("_conta_contadigito", NpgsqlDbType.Varchar, conta.ContaDigito);
                command.Parameters.AddWithValue("_conta_titularcnpj", NpgsqlDbType.Varchar, conta.TitularCnpj);
                command.Parameters.AddWithValue("_conta_titularnome", NpgsqlDbType.Varchar, conta.TitularNome);
                command.Parameters.AddWithValue("_conta_titularlogradouro", NpgsqlDbType.Varchar, conta.TitularLogradouro);
                command.Parameters.AddWithValue("_conta_titularnumero", NpgsqlDbType.Varchar, conta.TitularNumero);
                command.Parameters.AddWithValue("_conta_titularcomplemento", NpgsqlDbType.Varchar, conta.TitularComplemento);
                command.Parameters.AddWithValue("_conta_titularcep", NpgsqlDbType.Varchar, conta.TitularCep);
                command.Parameters.AddWithValue("_conta_titularbairro", NpgsqlDbType.Varchar, conta.TitularBairro);
                // A missing city, or one with Id 0 or less, is stored as NULL: a null
                // TitularCidade makes the lifted comparison false, so DBNull is sent. Id 15 sends
                // 15; Id 0 sends NULL. The object cast lets both branches share one type.
                command.Parameters.AddWithValue("_conta_titularcidade", NpgsqlDbType.Integer, (conta.TitularCidade?.Id > 0) ? conta.TitularCidade.Id : (object)DBNull.Value);
                command.Parameters.AddWithValue("_conta_layoutboleto", NpgsqlDbType.Smallint, Convert.ToInt32(conta.LayoutBoleto));
                command.Parameters.AddWithValue("_conta_boletoemissor", NpgsqlDbType.Smallint, Convert.ToInt32(conta.BoletoEmissor));
                command.Parameters.AddWithValue("_conta_diasprotesto", NpgsqlDbType.Integer, conta.DiasProtesto);
                command.Parameters.AddWithValue("_conta_carteira", NpgsqlDbType.Varchar, conta.Carteira);
                command.Parameters.AddWithValue("_conta_variacao", NpgsqlDbType.Varchar, conta.Variacao);
                command.Parameters.AddWithValue("_conta_convenio", NpgsqlDbType.Varchar, conta.Convenio);
                command.Parameters.AddWithValue("_conta_cedente", NpgsqlDbType.Varchar, conta.Cedente);
                command.Parameters.AddWithValue("_conta_cedentedigito", NpgsqlDbType.Varchar, conta.CedenteDigito);
                command.Parameters.AddWithValue("_conta_multa", NpgsqlDbType.Numeric, conta.Multa);
                command.Parameters.AddWithValue("_conta_mora", NpgsqlDbType.Numeric, conta.Mora);
                command.Parameters.AddWithValue("_conta_codigotransmissao", NpgsqlDbType.Varchar, conta.CodigoTransmissao);
                command.Parameters.AddWithValue("_conta_codigooperacao", NpgsqlDbType.Varchar, conta.CodigoOperacao);
                command.Parameters.AddWithValue("_conta_instrucao", NpgsqlDbType.Varchar, conta.Instrucao);
                command.Parameters.AddWithValue("_conta_sequencial", NpgsqlDbType.Integer, conta.Sequencial);
                // Flags are stored as Smallint 1 or 0. Any value other than false, including null
                // if the property is nullable, is written as 1, and on read only 1 maps back to
                // true.
                command.Parameters.AddWithValue("_conta_mostrarcomprovanteentregaboleto", NpgsqlDbType.Smallint, conta.MostrarComprovanteEntregaBoleto != false ? 1 : 0);
                command.Parameters.AddWithValue("_conta_mostrarinstrucoesimpressao", NpgsqlDbType.Smallint, conta.MostrarInstrucoesImpressao != false ? 1 : 0);
                command.Parameters.AddWithValue("_conta_formaemissaoboleto", NpgsqlDbType.Smallint, Convert.ToInt32(conta.FormaEmissaoBoleto));
                command.Parameters.AddWithValue("_conta_api_username", NpgsqlDbType.Varchar, conta.ApiUsername);
                command.Parameters.AddWithValue("_conta_api_password", NpgsqlDbType.Varchar, conta.ApiPassword);
                command.Parameters.AddWithValue("_conta_api_clienteid", NpgsqlDbType.Varchar, conta.ApiClientId);
                command.Parameters.AddWithValue("_conta_api_clientsecret", NpgsqlDbType.Varchar, conta.ApiClientSecret);
                command.Parameters.AddWithValue("_conta_api_apikey", NpgsqlDbType.Varchar, conta.ApiKey);
                command.Parameters.AddWithValue("_conta_api_ambiente", NpgsqlDbType.Smallint, Convert.ToInt32(conta.ApiAmbiente));
                command.Parameters.AddWithValue("_conta_diasnegativacao", NpgsqlDbType.Smallint, Convert.ToInt32(conta.DiasNegativacao));
				
                // The _id output parameter must be added before Execute so the value the procedure
                // sets can be read afterwards.
                command.Parameters.Add("_id", NpgsqlDbType.Integer);
                command.Parameters["_id"].Direction = ParameterDirection.Output;

                _Conexao.Execute(command);

                // The output value is turned into text and passed to Funcoes.StrToIntDef with the
                // current Id as second argument; the result becomes conta.Id.
                conta.Id = Funcoes.StrToIntDef(command.Parameters["_id"].Value.ToString(), conta.Id);
            }
        }

        /// <summary>
        /// Deletes the account with the given id; the result of Execute is not inspected, so an id
        /// with no row deletes nothing and raises nothing here.
        /// </summary>
        public void Excluir(int id)
        {
            using (var command = _Conexao.GetCommand("delete from conta where conta_id = @conta_id"))
            {
                // The parameter name leaves out the @ used in the SQL text; Npgsql matches it to
                // @conta_id either way.
                command.Parameters.AddWithValue("conta_id", NpgsqlDbType.Integer, id);

                _Conexao.Execute(command);
            }
        }

        /// <summary>
        /// Loads one account by primary key and returns null when no row has that id.
        /// </summary>
        public Conta Carregar(int id)
        {
            using (var command = _Conexao.GetCommand("select * from conta where conta_id = @conta_id"))
            {
                command.Parameters.AddWithValue("conta_id", NpgsqlDbType.Integer, id);

                using (var reader = _Conexao.ExecuteReader(command))
                {
                    if (reader.Read())
                        return DataReaderToClass(reader);
                }
            }

            return null;
        }

        /// <summary>
        /// Lists accounts ordered by name, applying only the filters supplied. A null or
        /// non-positive empresa, a nome that Funcoes.IsNull accepts, and a null status or
        /// formaEmissaoBoleto each leave their condition out; with none supplied every account is
        /// returned.
        /// </summary>
        public List<Conta> Listar(Empresa empresa, string nome, AtivoInativo? status, FormaEmissaoBoleto? formaEmissaoBoleto)
        {
            var s = new StringBuilder();

            s.AppendLine("select * from conta");
            // The always-true condition lets every optional filter begin with and, whichever of
            // them are present.
            s.AppendLine("where 1 = 1");

            if (empresa?.Id > 0)
                s.AppendLine("and empresa_id = @empresa_id");

            // nome is used as an ilike pattern, so matching ignores case and the caller supplies
            // any % wildcards: Caixa matches only that name, while %caixa% matches any name
            // containing it. Both sides pass through f_unaccent.
            if (!Funcoes.IsNull(nome))
                s.AppendLine("and f_unaccent(conta_nome) ilike f_unaccent(@conta_nome)");

            if (status != null)
                s.AppendLine("and conta_status = @conta_status");

            if (formaEmissaoBoleto != null)
                s.AppendLine("and conta_formaemissaoboleto = @conta_formaemissaoboleto");

            s.AppendLine("order by conta_nome");

            var lista = new List<Conta>();

            // Parameters are added under the same tests that built the SQL text; the two blocks
            // must stay in step, since a placeholder with no matching parameter makes the command
            // fail.
            using (var command = _Conexao.GetCommand(s.ToString()))
            {
                if (empresa?.Id > 0)
                    command.Parameters.AddWithValue("empresa_id", NpgsqlDbType.Integer, empresa.Id);

                if (!Funcoes.IsNull(nome))
                    command.Parameters.AddWithValue("conta_nome", NpgsqlDbType.Varchar, nome);

                if (status != null)
                    command.Parameters.AddWithValue("conta_status", NpgsqlDbType.Smallint, Convert.ToInt32(status));

                if (formaEmissaoBoleto != null)
                    command.Parameters.AddWithValue("conta_formaemissaoboleto", NpgsqlDbType.Smallint, Convert.ToInt32(formaEmissaoBoleto));

                using (var reader = _Conexao.ExecuteReader(command))
                {
                    while (reader.Read())
                        lista.Add(DataReaderToClass(reader));
                }
            }

            return lista;
        }

        /// <summary>
        /// Maps the current reader row to a Conta by column name, so it also works on a joined row
        /// that contains every conta column. Each value goes through ToString, so a NULL becomes an
        /// empty string: text fields end up empty, while int, short or decimal Parse throws
        /// FormatException.
        /// </summary>
        internal Conta DataReaderToClass(NpgsqlDataReader reader)
        {
            // The city is the one numeric column checked for NULL: an empty value leaves
            // TitularCidade null, otherwise a Cidade is built with only its Id. Both flags compare
            // to 1, so 0 or any other number reads as false.
            return new Conta()
            {
                Id                             = int.Parse(reader["conta_id"].ToString()),
                IdEmpresa                      = int.Parse(reader["empresa_id"].ToString()),
                Nome                           = reader["conta_nome"].ToString(),
                Tipo                           = (TipoConta)short.Parse(reader["conta_tipo"].ToString()),
                Status                         = (AtivoInativo)short.Parse(reader["conta_status"].ToString()),
                BancoNumero                    = int.Parse(reader["conta_banconumero"].ToString()),
                BancoNome                      = reader["conta_banconome"].ToString(),
                AgenciaNumero                  = reader["conta_agencianumero"].ToString(),
                AgenciaDigito                  = reader["conta_agenciadigito"].ToString(),
                ContaNumero                    = reader["conta_contanumero"].ToString(),
                ContaDigito                    = reader["conta_contadigito"].ToString(),
                TitularCnpj                    = reader["conta_titularcnpj"].ToString(),
                TitularNome                    = reader["conta_titularnome"].ToString(),
                TitularLogradouro              = reader["conta_titularlogradouro"].ToString(),
                TitularNumero                  = reader["conta_titularnumero"].ToString(),
                TitularComplemento             = reader["conta_titularcomplemento"].ToString(),
                TitularCep                     = reader["conta_titularcep"].ToString(),
                TitularBairro                  = reader["conta_titularbairro"].ToString(),
                TitularCidade                  = (!Funcoes.IsNull(reader["conta_titularcidade"].ToString())) ? new Cidade() { Id     = int.Parse(reader["conta_titularcidade"].ToString()) } : null,
                LayoutBoleto                   = (LayoutRemessa)short.Parse(reader["conta_layoutboleto"].ToString()),
                BoletoEmissor                  = (EmissaoBoleto)short.Parse(reader["conta_boletoemissor"].ToString()),
                DiasProtesto                   = int.Parse(reader["conta_diasprotesto"].ToString()),
                Carteira                       = reader["conta_carteira"].ToString(),
                Variacao                       = reader["conta_variacao"].ToString(),
                Convenio                       = reader["conta_convenio"].ToString(),
                Cedente                        = reader["conta_cedente"].ToString(),
                CedenteDigito                  = reader["conta_cedentedigito"].ToString(),
                Multa                          = decimal.Parse(reader["conta_multa"].ToString()),
                Mora                           = decimal.Parse(reader["conta_mora"].ToString()),
                CodigoTransmissao              = reader["conta_codigotransmissao"].ToString(),
                CodigoOperacao                 = reader["conta_codigooperacao"].ToString(),
                Instrucao                      = reader["conta_instrucao"].ToString(),
                Sequencial                     = int.Parse(reader["conta_sequencial"].ToString()),
                MostrarComprovanteEntregaBoleto = short.Parse(reader["conta_mostrarcomprovanteentregaboleto"].ToString()) == 1,
                MostrarInstrucoesImpressao     = short.Parse(reader["conta_mostrarinstrucoesimpressao"].ToString()) == 1,
                FormaEmissaoBoleto             = (FormaEmissaoBoleto)short.Parse(reader["conta_formaemissaoboleto"].ToString()),
                ApiUsername                    = reader["conta_api_username"].ToString(),
                ApiPassword                    = reader["conta_api_password"].ToString(),
                ApiClientId                    = reader["conta_api_clienteid"].ToString(),
                ApiClientSecret                = reader["conta_api_clientsecret"].ToString(),
                ApiKey                         = reader["conta_api_apikey"].ToString(),
                ApiAmbiente                    = (AmbienteAPI)short.Parse(reader["conta_api_ambiente"].ToString()),
                DiasNegativacao                = short.Parse(reader["conta_diasnegativacao"].ToString()),
            };
        }
    }
}
