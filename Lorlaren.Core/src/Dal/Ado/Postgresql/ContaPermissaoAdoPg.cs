/*
 * Stores each user's permissions on one account as a row of conta_permissao keyed by the account
 * and user ids, with one smallint flag per action. Salvar hands all flags to the
 * sp_conta_permissao procedure, Excluir and Carregar address a single account and user pair, and
 * Listar filters by either side. DataReaderToClass turns every flag back into a bool.
 */
using Npgsql;
using Lorlaren.Core.Model;
using System.Collections.Generic;
using System.Data;
using System.Text;

namespace Lorlaren.Core.Dal.Ado.Postgresql
{
    internal sealed class ContaPermissaoAdoPg : ClasseAdoPg, IContaPermissaoAdo
    {
        #region Constructors

        public ContaPermissaoAdoPg(Conexao conexao)
            : base(conexao)
        {                      
        }

        #endregion Constructors

        #region Metodos Publicos

        /// <summary>
        /// Every flag is sent on each call, true as 1 and false as 0, so the procedure always
        /// receives the complete set of permissions for the pair rather than a single change. Conta
        /// and Usuario must both be set.
        /// </summary>
        public void Salvar(ContaPermissao permissao)
        {
            using (NpgsqlCommand _Comando = _Conexao.GetCommand("sp_conta_permissao"))
            {
                _Comando.CommandType = CommandType.StoredProcedure;
                _Comando.Parameters.AddWithValue("_conta_id", NpgsqlTypes.NpgsqlDbType.Integer, permissao.Conta.Id);
                _Comando.Parameters.AddWithValue("_usuario_id", NpgsqlTypes.NpgsqlDbType.Integer, permissao.Usuario.Id);
                _Comando.Parameters.AddWithValue("_contapermissao_listar", NpgsqlTypes.NpgsqlDbType.Smallint, permissao.Listar ? 1 : 0);
                _Comando.Parameters.AddWithValue("_contapermissao_cadastrar", NpgsqlTypes.NpgsqlDbType.Smallint, permissao.Cadastrar ? 1 : 0);
                _Comando.Parameters.AddWithValue("_contapermissao_alterar", NpgsqlTypes.NpgsqlDbType.Smallint, permissao.Alterar ? 1 : 0);
                _Comando.Parameters.AddWithValue("_contapermissao_excluir", NpgsqlTypes.NpgsqlDbType.Smallint, permissao.Excluir ? 1 : 0);
                _Comando.Parameters.AddWithValue("_contapermissao_transferirvalor", NpgsqlTypes.NpgsqlDbType.Smallint, permissao.TransferirValor ? 1 : 0);
                _Comando.Parameters.AddWithValue("_contapermissao_transferircheque", NpgsqlTypes.NpgsqlDbType.Smallint, permissao.TransferirCheque ? 1 : 0);
                _Comando.Parameters.AddWithValue("_contapermissao_conciliar", NpgsqlTypes.NpgsqlDbType.Smallint, permissao.Conciliar ? 1 : 0);
                _Comando.Parameters.AddWithValue("_contapermissao_gerarboletoapi", NpgsqlTypes.NpgsqlDbType.Smallint, permissao.GerarBoletoApi ? 1 : 0);
                _Comando.Parameters.AddWithValue("_contapermissao_consultarboletoapi", NpgsqlTypes.NpgsqlDbType.Smallint, permissao.ConsultarBoletoApi ? 1 : 0);
                _Comando.Parameters.AddWithValue("_contapermissao_alterarboletoapi", NpgsqlTypes.NpgsqlDbType.Smallint, permissao.AlterarBoletoApi ? 1 : 0);
                _Conexao.Execute(_Comando);
            }
        }

        /// <summary>
        /// Removes the permission row of one account and user pair. Both arguments must be
        /// non-null, since their Id is read directly.
        /// </summary>
        public void Excluir(Conta conta, Usuario usuario)
        {
            using (NpgsqlCommand cmd = _Conexao.GetCommand("delete from conta_permissao where conta_id = @conta_id and usuario_id = @usuario_id"))
            {
                cmd.Parameters.AddWithValue("conta_id", NpgsqlTypes.NpgsqlDbType.Integer, conta.Id);
                cmd.Parameters.AddWithValue("usuario_id", NpgsqlTypes.NpgsqlDbType.Integer, usuario.Id);
                _Conexao.Execute(cmd);
            }
        }

        /// <summary>
        /// Returns the permissions of the pair, or null when none are stored. Callers must treat
        /// null as a separate case from a row whose flags are all false.
        /// </summary>
        public ContaPermissao Carregar(Conta conta, Usuario usuario)
        {
            using (NpgsqlCommand cmd = _Conexao.GetCommand("select * from conta_permissao where conta_id = @conta_id and usuario_id = @usuario_id"))
            {
                cmd.Parameters.AddWithValue("conta_id", NpgsqlTypes.NpgsqlDbType.Integer, conta.Id);
                cmd.Parameters.AddWithValue("usuario_id", NpgsqlTypes.NpgsqlDbType.Integer, usuario.Id);
                using (NpgsqlDataReader reader = _Conexao.ExecuteReader(cmd))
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
        /// With no arguments it lists every permission row, joined with account and user names and
        /// ordered by account id. A filter counts only when its object is non-null and its Id is
        /// above 0, so passing a Conta with Id 0 lists all accounts. Rows of one account come back
        /// together, but the query does not fix the order of users within an account.
        /// </summary>
        public List<ContaPermissao> Listar(Conta conta = null, Usuario usuario = null, CargaBusca carga = CargaBusca.Grade)
        {
            StringBuilder _sb = new StringBuilder();
            _sb.AppendLine("select * from conta_permissao");
            // Grade replaces the plain select with one that joins conta and usuario. The inner
            // joins leave out permissions whose account or user row is missing.
            if(carga == CargaBusca.Grade)
            {
                _sb.Clear();
                _sb.AppendLine("select conta_permissao.*, usuario.usuario_nome, conta.conta_nome from conta_permissao");
                _sb.AppendLine("inner join conta on conta.conta_id = conta_permissao.conta_id");
                _sb.AppendLine("inner join usuario on usuario.usuario_id = conta_permissao.usuario_id");
            }
            // This always-true condition lets each optional filter below begin with "and".
            _sb.AppendLine("where 1 = 1");
            if(conta?.Id > default(int))
            {
                _sb.AppendLine("and conta_permissao.conta_id = @conta_id");
            }
            if(usuario?.Id > default(int))
            {
                _sb.AppendLine("and conta_permissao.usuario_id = @usuario_id");
            }
            _sb.AppendLine("order by conta_permissao.conta_id");

            List<ContaPermissao> it = new List<ContaPermissao>();
            using (NpgsqlCommand cmd = _Conexao.GetCommand(_sb.ToString()))
            {
                // Parameters are bound under the same conditions used to append the filters, so
                // each placeholder gets exactly one parameter.
                if (conta?.Id > default(int))
                {
                    cmd.Parameters.AddWithValue("conta_id", NpgsqlTypes.NpgsqlDbType.Integer, conta.Id);
                }
                if (usuario?.Id > default(int))
                {
                    cmd.Parameters.AddWithValue("usuario_id", NpgsqlTypes.NpgsqlDbType.Integer, usuario.Id);
                }
                using (NpgsqlDataReader reader = _Conexao.ExecuteReader(cmd))
                {
                    while (reader.Read())
                    {
                        ContaPermissao c = DataReaderToClass(reader);
                        // The name columns are present only in the Grade query.
                        if(carga == CargaBusca.Grade)
                        {
                            c.Conta.Nome = reader["conta_nome"].ToString();
                            c.Usuario.Nome = reader["usuario_nome"].ToString();
                        }
                        it.Add(c);
                    }
                }
            }

            return it;
        }
        #endregion Metodos Publicos

        #region Metodos Privados
        /// <summary>
        /// Each flag is true only when the stored value is exactly 1; any other number reads as
        /// false. The reader must be on a row with every column listed here, and Conta and Usuario
        /// are created with their ids only.
        /// </summary>
        private ContaPermissao DataReaderToClass(System.Data.Common.DbDataReader reader)
        {
            return new ContaPermissao()
            {
                Conta = new Conta() { Id = int.Parse(reader["conta_id"].ToString()) },
                Usuario = new Usuario() { Id = int.Parse(reader["usuario_id"].ToString()) },
                Listar = short.Parse(reader["contapermissao_listar"].ToString()) == 1,
                Cadastrar = short.Parse(reader["contapermissao_cadastrar"].ToString()) == 1,
                Alterar = short.Parse(reader["contapermissao_alterar"].ToString()) == 1,
                Excluir = short.Parse(reader["contapermissao_excluir"].ToString()) == 1,
                TransferirValor = short.Parse(reader["contapermissao_transferirvalor"].ToString()) == 1,
                TransferirCheque = short.Parse(reader["contapermissao_transferircheque"].ToString()) == 1,
                Conciliar = short.Parse(reader["contapermissao_conciliar"].ToString()) == 1,
                GerarBoletoApi = short.Parse(reader["contapermissao_gerarboletoapi"].ToString()) == 1,
                ConsultarBoletoApi = short.Parse(reader["contapermissao_consultarboletoapi"].ToString()) == 1,
                AlterarBoletoApi = short.Parse(reader["contapermissao_alterarboletoapi"].ToString()) == 1,
            };
        }

        #endregion
    }
}
