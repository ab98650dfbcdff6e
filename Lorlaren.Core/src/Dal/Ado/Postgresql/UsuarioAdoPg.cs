/*
 * Handles user accounts in table usuario: saving through the stored procedure sp_usuario,
 * deleting, loading by id or name, listing with filters, and updating the stored password
 * separately. Each user carries an e-mail sending configuration, an optional link to a salesperson
 * row in pessoa, and an optional array of desktop button codes. Salvar writes back the id the
 * procedure returns, and Listar can join pessoa to fill in the salesperson's names in grid mode.
 * Salvar passes no password, so AlterarSenha is the method here that writes usuario_senha.
 */
namespace Lorlaren.Core.Dal.Ado.Postgresql
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using Npgsql;
    using Lorlaren.Core.Model;
    using Lorlaren.Tools;

    internal sealed class UsuarioAdoPg : ClasseAdoPg, IUsuarioAdo
    {
        public UsuarioAdoPg(Conexao conexao) : base(conexao) { }
   
        /// <summary>
        /// The e-mail fields are read from EmailConfiguracao without a null check, so the user must
        /// have a configuration object set before saving.
        /// </summary>
        public void Salvar(Usuario usuario)
        {
            using (NpgsqlCommand command = _Conexao.GetCommand("sp_usuario"))
            {
                command.CommandType = System.Data.CommandType.StoredProcedure;
                command.Parameters.AddWithValue("_usuario_id", NpgsqlTypes.NpgsqlDbType.Integer, usuario.Id);
                command.Parameters.AddWithValue("_usuario_status", NpgsqlTypes.NpgsqlDbType.Smallint, Convert.ToInt32(usuario.Status));
                command.Parameters.AddWithValue("_usuario_nome", NpgsqlTypes.NpgsqlDbType.Varchar, usuario.Nome);
                // The salesperson id is sent only when Vendedor exists with an id above zero. A
                // null Vendedor makes the lifted comparison false, and an id of 0 fails it too, so
                // in both cases NULL is passed.
                command.Parameters.AddWithValue("_pessoa_vendedor", NpgsqlTypes.NpgsqlDbType.Bigint, usuario.Vendedor?.Id > 0L ? (object)usuario.Vendedor.Id : DBNull.Value);
                command.Parameters.AddWithValue("_usuario_emailsmtp", NpgsqlTypes.NpgsqlDbType.Varchar, usuario.EmailConfiguracao.Smtp);
                command.Parameters.AddWithValue("_usuario_emailporta", NpgsqlTypes.NpgsqlDbType.Integer, usuario.EmailConfiguracao.Porta);
                command.Parameters.AddWithValue("_usuario_emailusuario", NpgsqlTypes.NpgsqlDbType.Varchar, usuario.EmailConfiguracao.Usuario);
                command.Parameters.AddWithValue("_usuario_emailsenha", NpgsqlTypes.NpgsqlDbType.Varchar, usuario.EmailConfiguracao.Senha);
                command.Parameters.AddWithValue("_usuario_emailmensagem", NpgsqlTypes.NpgsqlDbType.Varchar, usuario.EmailConfiguracao.Mensagem);
                // A null button array is passed as DBNull. The object cast lets ?? combine int[]
                // and DBNull.
                command.Parameters.AddWithValue("_usuario_botoesdesktop", NpgsqlTypes.NpgsqlDbType.Array | NpgsqlTypes.NpgsqlDbType.Integer, (object)usuario.BotoesDesktop ?? DBNull.Value);
                command.Parameters.AddWithValue("_usuario_emailorigem", NpgsqlTypes.NpgsqlDbType.Varchar, usuario.EmailConfiguracao.EmailOrigem);
                command.Parameters.Add("_id", NpgsqlTypes.NpgsqlDbType.Integer);
                command.Parameters["_id"].Direction = System.Data.ParameterDirection.Output;
                _Conexao.Execute(command);
                // As in other Salvar methods, the output _id is read after Execute and converted
                // through Funcoes.StrToIntDef with the current Id as second argument.
                usuario.Id = Funcoes.StrToIntDef(command.Parameters["_id"].Value.ToString(), usuario.Id);
            }
        }

        public void Excluir(int id)
        {
            using (NpgsqlCommand command = _Conexao.GetCommand("delete from usuario where usuario_id = @usuario_id"))
            {
                command.Parameters.AddWithValue("usuario_id", NpgsqlTypes.NpgsqlDbType.Integer, id);
                _Conexao.Execute(command);
            }
        }

        public Usuario Carregar(int id)
        {
            using (NpgsqlCommand command = _Conexao.GetCommand("select * from usuario where usuario_id = @usuario_id"))
            {
                command.Parameters.AddWithValue("usuario_id", NpgsqlTypes.NpgsqlDbType.Integer, id);

                using (NpgsqlDataReader reader = _Conexao.ExecuteReader(command))
                {
                    if (reader.Read())
                        return (DataReaderToClass(reader));
                }
            }

            return (null);
        }

        public Usuario Carregar(string nome)
        {
            // Both sides pass through f_unaccent and lower before an equality test, so this is a
            // whole-name comparison, not a pattern match. Only the first row found is returned.
            using (NpgsqlCommand command = _Conexao.GetCommand("select * from usuario where lower(f_unaccent(usuario_nome)) = lower(f_unaccent(@usuario_nome))"))
            {
                command.Parameters.AddWithValue("usuario_nome", NpgsqlTypes.NpgsqlDbType.Varchar, nome);

                using (NpgsqlDataReader reader = _Conexao.ExecuteReader(command))
                {
                    if (reader.Read())
                        return (DataReaderToClass(reader));
                }
            }

            return (null);
        }

        /// <summary>
        /// CargaBusca.Grade switches to a query that left-joins pessoa on the salesperson id,
        /// adding the salesperson's company and trade names. Every other mode reads only usuario
        /// columns.
        /// </summary>
        public List<Usuario> Listar(string nome, AtivoInativo? status, CargaBusca carga)
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendLine("select * from usuario");

            if (carga == CargaBusca.Grade)
            {
                // The plain select is thrown away and rebuilt with its own from and join. The
                // conditions below prefix columns with usuario., so they work with either version.
                builder.Clear();
                builder.AppendLine("select usuario.*, pessoa.pessoa_razaosocial, pessoa.pessoa_nomefantasia from usuario");
                builder.AppendLine("left join pessoa on pessoa.pessoa_id = usuario.pessoa_vendedor");
            }

            builder.AppendLine("where 1 = 1");
            if (!Funcoes.IsNull(nome))
                builder.AppendLine("and f_unaccent(usuario.usuario_nome) ilike f_unaccent(@usuario_nome)");

            if (status != null)
                builder.AppendLine("and usuario.usuario_status = @usuario_status");

            builder.AppendLine("order by usuario.usuario_nome");

            List<Usuario> list = new List<Usuario>();
            using (NpgsqlCommand command = _Conexao.GetCommand(builder.ToString()))
            {
                // The name is wrapped in %, so it matches anywhere in the stored name: "ana"
                // becomes "%ana%".
                if (!Funcoes.IsNull(nome))
                    command.Parameters.AddWithValue("usuario_nome", NpgsqlTypes.NpgsqlDbType.Varchar, "%" + nome + "%");

                // The enum goes as its integer value in a smallint parameter, matching
                // usuario_status.
                if (status != null)
                    command.Parameters.AddWithValue("usuario_status", NpgsqlTypes.NpgsqlDbType.Smallint, Convert.ToInt32(status.Value));

                using (NpgsqlDataReader reader = _Conexao.ExecuteReader(command))
                {
                    while (reader.Read())
                    {
                        Usuario usuario = DataReaderToClass(reader);
                        // The joined name columns exist only in Grade mode, and Vendedor is null
                        // when the row has no salesperson. Both checks are needed before those
                        // columns are read.
                        if (carga == CargaBusca.Grade && usuario.Vendedor != null)
                        {
                            usuario.Vendedor.RazaoSocial = reader["pessoa_razaosocial"].ToString();
                            usuario.Vendedor.NomeFantasia = reader["pessoa_nomefantasia"].ToString();
                        }

                        list.Add(usuario);
                    }
                }
            }

            return (list);
        }
 
        /// <summary>
        /// Writes the given text into usuario_senha for the user's Id. If no row has that Id, the
        /// update changes nothing.
        /// </summary>
        public void AlterarSenha(Usuario usuario, string senha)
        {
            using (NpgsqlCommand command = _Conexao.GetCommand("update usuario set usuario_senha = @usuario_senha where usuario_id = @usuario_id"))
            {
                command.Parameters.AddWithValue("usuario_id", NpgsqlTypes.NpgsqlDbType.Integer, usuario.Id);
                command.Parameters.AddWithValue("usuario_senha", NpgsqlTypes.NpgsqlDbType.Varchar, senha);
                _Conexao.Execute(command);
            }
        }

        /// <summary>
        /// Builds the user and a fresh EmailConfiguracao from one row. Vendedor holds only the id,
        /// and Listar fills its names in Grade mode. A port whose text Funcoes.IsNull accepts
        /// becomes 0, and a NULL button column becomes a null array.
        /// </summary>
        internal Usuario DataReaderToClass(System.Data.Common.DbDataReader reader)
        {
            Usuario usuario = new Usuario()
            {
                Id = int.Parse(reader["usuario_id"].ToString()),
                Status = (AtivoInativo)short.Parse(reader["usuario_status"].ToString()),
                Nome = reader["usuario_nome"].ToString(),
                Senha = reader["usuario_senha"].ToString(),
                Vendedor = !Funcoes.IsNull(reader["pessoa_vendedor"].ToString()) ? new Pessoa() { Id = long.Parse(reader["pessoa_vendedor"].ToString()) } : null,
                EmailConfiguracao = new EmailConfiguracao()
                {
                    Smtp = reader["usuario_emailsmtp"].ToString(),
                    Porta = Funcoes.IsNull(reader["usuario_emailporta"].ToString()) ? 0 : int.Parse(reader["usuario_emailporta"].ToString()),
                    Usuario = reader["usuario_emailusuario"].ToString(),
                    Senha = reader["usuario_emailsenha"].ToString(),
                    Mensagem = reader["usuario_emailmensagem"].ToString(),
                    EmailOrigem = reader["usuario_emailorigem"].ToString()
                },
                BotoesDesktop = reader["usuario_botoesdesktop"] == DBNull.Value ? null : (int[])reader["usuario_botoesdesktop"]
            };

            return (usuario);
        }
    }
}
