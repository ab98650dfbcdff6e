/*
 * Grants and revokes a user's access to companies, which are identified by integer ids, and lists
 * the company ids a user may access. UsuarioDal uses that list to fill a complete user's Empresas.
 * Each grant or revoke runs in a transaction on the shared connection and writes the log entry
 * before the data change, unless logs are disabled.
 */
namespace Lorlaren.Core.Dal
{
    using System;
    using System.Collections.Generic;
    using Lorlaren.Core.Dal.Ado;
    using Lorlaren.Core.Dal.Ado.Postgresql;
    using Lorlaren.Core.Model;

    public sealed class UsuarioEmpresaDal : ClasseDal
    {
        /* A letra "ç" com cedilha tem o código 231. Para digitar este caractere, mantenha pressionada a tecla ALT e digite 231 no teclado numérico. */
        /// <summary>
        /// Origem da Tabela (Usuário - Empresa)
        /// </summary>
        public const string TabelaOrigem = "Usuario-Empresa";

        private readonly IUsuarioEmpresaAdo _IUsuarioEmpresaAdo;

        public UsuarioEmpresaDal(Conexao conexao)
            : base(conexao)
        {
            // Any database model other than AdoPostgreSQL throws ArgumentException.
            switch (_Conexao.Configuracao.ModeloDatabase)
            {
                case ModeloDatabase.AdoPostgreSQL:
                    _IUsuarioEmpresaAdo = new UsuarioEmpresaAdoPg(_Conexao);
                    break;
                default:
                    throw new ArgumentException();
            }
        }

        /// <summary>
        /// Salvar
        /// </summary>
        /// <param name="usuario"></param>
        /// <param name="empresa"></param>
        public void Salvar(Usuario usuario, int empresa)
        {
            _Conexao.StartTransaction();

            // This log sets no Codigo. The user id and company id appear only inside the
            // description text, for example "Concedeu permissão ao usuário "3" à empresa "1"".
            if (!_Conexao.DesativarLogs)
            {
                Log log = new Log
                {
                    Origem = TabelaOrigem,
                    Operacao = TipoOperacaoLog.Inclusao,
                    Descricao = String.Format("Concedeu permissão ao usuário \"{0}\" à empresa \"{1}\"", usuario.Id, empresa)
                };
                new LogDal(_Conexao).Salvar(log);
            }

            // Runs after the log entry, within the same transaction.
            _IUsuarioEmpresaAdo.Salvar(usuario, empresa);

            if (InTransaction)
                _Conexao.Commit();
        }

        /// <summary>
        /// Excluir
        /// </summary>
        /// <param name="usuario"></param>
        /// <param name="empresa"></param>
        public void Excluir(Usuario usuario, int empresa)
        {
            _Conexao.StartTransaction();

            // This mirrors the grant: the log is written first, and the ids appear only in the
            // description.
            if (!_Conexao.DesativarLogs)
            {
                Log log = new Log
                {
                    Origem = TabelaOrigem,
                    Operacao = TipoOperacaoLog.Exclusao,
                    Descricao = String.Format("Removeu permissão ao usuário \"{0}\" à empresa \"{1}\"", usuario.Id, empresa)
                };
                new LogDal(_Conexao).Salvar(log);
            }

            _IUsuarioEmpresaAdo.Excluir(usuario, empresa);

            if (InTransaction)
                _Conexao.Commit();
        }

        /// <summary>
        /// Listar
        /// </summary>
        /// <param name="usuario"></param>
        /// <returns></returns>
        public List<int> Listar(Usuario usuario)
        {
            // Returns company ids only, with no company objects loaded.
            return _IUsuarioEmpresaAdo.Listar(usuario);
        }
    }
}
