/*
 * Manages user records through a PostgreSQL data-access object and writes an audit log entry for
 * each save, delete and password change unless logs are disabled on the connection. Writes run
 * inside a transaction on the shared connection and are committed at the end. Loads can return a
 * bare user or a complete one. A complete load replaces the salesperson reference with a loaded
 * person and fills access levels, modules and companies through the matching DAL classes, each
 * created on the same connection.
 */
namespace Lorlaren.Core.Dal
{
    using System;
    using System.Collections.Generic;
    using Lorlaren.Core.Dal.Ado;
    using Lorlaren.Core.Dal.Ado.Postgresql;
    using Lorlaren.Core.Model;
    using Lorlaren.Tools;

    public sealed class UsuarioDal : ClasseDal
    {
        /* A letra "ç" com cedilha tem o código 231. Para digitar este caractere, mantenha pressionada a tecla ALT e digite 231 no teclado numérico. */
        /// <summary>
        /// Origem da Tabela (Usuário)
        /// </summary>
        public const string TabelaOrigem = "Usuário";

        /// <summary>
        /// Assigned in the constructor according to the configured database model. It is never
        /// reassigned.
        /// </summary>
        private readonly IUsuarioAdo _IUsuarioAdo;

        public UsuarioDal(Conexao conexao) 
            : base(conexao)
        {
            // Only AdoPostgreSQL is handled. Any other model throws NotImplementedException when
            // the object is constructed.
            switch (_Conexao.Configuracao.ModeloDatabase)
            {
                case ModeloDatabase.AdoPostgreSQL:
                    _IUsuarioAdo = new UsuarioAdoPg(_Conexao);
                    break;
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Salvar
        /// </summary>
        /// <param name="usuario"></param>
        public void Salvar(Usuario usuario)
        {
            // The log and the user write share this transaction and are committed together at the
            // end.
            _Conexao.StartTransaction();

            //Carrega o usuario é for uma alteração
            Usuario orig = null;
            // An id greater than zero marks an existing user. The current row is read before the
            // save with CargaBusca.Simples, so Carregar skips the salesperson and list lookups
            // that the log does not need. New users, or any user saved while logs are disabled,
            // leave orig null.
            if (usuario.Id > 0 && !_Conexao.DesativarLogs)
                orig = Carregar(usuario.Id, CargaBusca.Simples);

            _IUsuarioAdo.Salvar(usuario);

            //Se o banco de dados tiver logs
            if (!_Conexao.DesativarLogs)
            {
                string descricao = String.Empty;
                // A null orig selects the insert wording and the Inclusao operation. Otherwise
                // both the before and after snapshots are logged.
                if (orig == null)
                    descricao = String.Format("Inseriu o usuário ID: {0}.{1}{2}", usuario.Id, Environment.NewLine, LogString(usuario));
                else
                    descricao = String.Format("Alterou o usuário Id: {0}{1}", orig.Id, Environment.NewLine) +
                                                                                "[Antes]" + Environment.NewLine +
                                                                                 LogString(orig) + Environment.NewLine +
                                                                                 "[Depois]" + Environment.NewLine +
                                                                         LogString(usuario);

                Log log = new Log
                {
                    Origem = TabelaOrigem,
                    Operacao = orig == null ? TipoOperacaoLog.Inclusao : TipoOperacaoLog.Alteracao,
                    Codigo = usuario.Id,
                    Descricao = descricao
                };
                //Salva o log
                new LogDal(_Conexao).Salvar(log);
            }

            // The commit happens only when the inherited InTransaction flag is set.
            if (InTransaction)
                _Conexao.Commit();
        }

        /// <summary>
        /// Excluir
        /// </summary>
        /// <param name="id"></param>
        public void Excluir(int id)
        {
            _Conexao.StartTransaction();

            //Se o banco de dados tiver logs salva o log da exclusão
            if (!_Conexao.DesativarLogs)
            {
                // The user is read only to describe it in the log. If it is missing, no log is
                // written but the delete still runs.
                Usuario usuario = _IUsuarioAdo.Carregar(id);

                if (usuario != null)
                {
                    Log log = new Log
                    {
                        Origem = TabelaOrigem,
                        Operacao = TipoOperacaoLog.Exclusao,
                        Codigo = usuario.Id,
                        Descricao = String.Format("Excluiu o usuário Id: {0}{1}", usuario.Id, Environment.NewLine) +
                                    "[Antes]" + Environment.NewLine +
                                    LogString(usuario)
                    };
                    new LogDal(_Conexao).Salvar(log);
                }
            }

            _IUsuarioAdo.Excluir(id);

            if (InTransaction)
                _Conexao.Commit();
        }

        /// <summary>
        /// Carregar
        /// </summary>
        /// <param name="id"></param>
        /// <param name="carga"></param>
        /// <returns></returns>
        public Usuario Carregar(int id, CargaBusca carga = CargaBusca.Completa)
        {
            // A null result from the data-access object is returned unchanged. Related data is
            // attached only for CargaBusca.Completa.
            Usuario usuario = _IUsuarioAdo.Carregar(id);

            if (usuario != null && (carga == CargaBusca.Completa))
            {
                // Vendedor?.Id > 0 is false both for a null Vendedor and for an id of 0, so only a
                // real reference is replaced with a Simples load of the person.
                if (usuario.Vendedor?.Id > 0)
                    usuario.Vendedor = new PessoaDal(_Conexao).Carregar(usuario.Vendedor.Id, CargaBusca.Simples);

                // Each list comes from a new DAL sharing this connection, so a complete load costs
                // up to four extra queries per user.
                usuario.NiveisAcesso = new NivelAcessoDal(_Conexao).Listar(usuario);
                usuario.Modulos = new UsuarioModuloDal(_Conexao).Listar(usuario);
                usuario.Empresas = new UsuarioEmpresaDal(_Conexao).Listar(usuario);
            }
            return usuario;
        }

        /// <summary>
        /// Carregar
        /// </summary>
        /// <param name="nome"></param>
        /// <param name="carga"></param>
        /// <returns></returns>
        public Usuario Carregar(string nome, CargaBusca carga = CargaBusca.Completa)
        {
            // Lookup by name. It follows the same completion rules as the id overload above.
            Usuario usuario = _IUsuarioAdo.Carregar(nome);

            if (usuario != null && (carga == CargaBusca.Completa))
            {
                if (usuario.Vendedor?.Id > 0)
                    usuario.Vendedor = new PessoaDal(_Conexao).Carregar(usuario.Vendedor.Id, CargaBusca.Simples);

                usuario.NiveisAcesso = new NivelAcessoDal(_Conexao).Listar(usuario);
                usuario.Modulos = new UsuarioModuloDal(_Conexao).Listar(usuario);
                usuario.Empresas = new UsuarioEmpresaDal(_Conexao).Listar(usuario);
            }
            return usuario;
        }

        /// <summary>
        /// Listar
        /// </summary>
        /// <param name="nome"></param>
        /// <param name="status"></param>
        /// <param name="carga"></param>
        /// <returns></returns>
        public List<Usuario> Listar(string nome = null, AtivoInativo? status = AtivoInativo.Ativo, CargaBusca carga = CargaBusca.Grade)
        {
            // By default the list holds active users and uses the Grade load level. Passing a null
            // status is handed to the data-access object as is.
            List<Usuario> usuarios = _IUsuarioAdo.Listar(nome, status, carga);

            // For a complete list, the per-user completion repeats for every user, so a list of n
            // users can issue up to 4n further queries.
            if (carga == CargaBusca.Completa)
            {
                foreach (Usuario usuario in usuarios)
                {
                    if (usuario.Vendedor?.Id > 0)
                        usuario.Vendedor = new PessoaDal(_Conexao).Carregar(usuario.Vendedor.Id, CargaBusca.Simples);

                    usuario.NiveisAcesso = new NivelAcessoDal(_Conexao).Listar(usuario);
                    usuario.Modulos = new UsuarioModuloDal(_Conexao).Listar(usuario);
                    usuario.Empresas = new UsuarioEmpresaDal(_Conexao).Listar(usuario);
                }
            }

            return usuarios;
        }

        /// <summary>
        /// Alterar a senha.
        /// Método usado pelo próprio usuáriopara alterar sua senha.
        /// </summary>
        /// <param name="usuario"></param>
        /// <param name="senha"></param>
        public void AlterarSenha(Usuario usuario, string senha)
        {
            _Conexao.StartTransaction();

            // The log is written before the password change, inside the same transaction. Its
            // description is fixed text, so the new password value never appears in the log.
            if (!_Conexao.DesativarLogs)
            {
                Log log = new Log
                {
                    Origem = TabelaOrigem,
                    Operacao = TipoOperacaoLog.Alteracao,
                    Codigo = usuario.Id,
                    Descricao = "Alterou a própria senha"
                };
                new LogDal(_Conexao).Salvar(log);
            }

            _IUsuarioAdo.AlterarSenha(usuario, senha);

            if (InTransaction)
                _Conexao.Commit();
        }

        /// <summary>
        /// Retorna os dados do usuário convertido em string para logs
        /// </summary>
        /// <param name="usuario"></param>
        /// <returns></returns>
        private string LogString(Usuario usuario)
        {
            // A null Vendedor prints as an empty value after "Vendedor:". Status is shown by its
            // enum description.
            return $"Id: {usuario.Id} Nome: {usuario.Nome} Status: {usuario.Status.GetEnumDescription()} Vendedor: {usuario.Vendedor?.Id}";
        }
    }
}
