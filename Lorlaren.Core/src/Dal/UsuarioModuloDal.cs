/*
 * Grants and revokes a user's access to modules and lists the modules a user holds. UsuarioDal
 * uses that list to fill a complete user's Modulos. Unlike the company permissions, the data
 * change here runs first and the log entry second, both inside one transaction on the shared
 * connection, with logging skipped when disabled.
 */
namespace Lorlaren.Core.Dal
{
    using System;
    using System.Collections.Generic;
    using Lorlaren.Core.Dal.Ado;
    using Lorlaren.Core.Dal.Ado.Postgresql;
    using Lorlaren.Core.Model;
    using Lorlaren.Tools;

    public sealed class UsuarioModuloDal : ClasseDal
    {
        /* A letra "ç" com cedilha tem o código 231. Para digitar este caractere, mantenha pressionada a tecla ALT e digite 231 no teclado numérico. */
        /// <summary>
        /// Origem da Tabela (Usuário - Módulos)
        /// </summary>
        public const string TabelaOrigem = "Usuário - Módulos";

        private readonly IUsuarioModuloAdo _IUsuarioModuloAdo;

        public UsuarioModuloDal(Conexao conexao)
            : base(conexao)
        {
            // Only AdoPostgreSQL is accepted. Any other model throws NotImplementedException.
            switch (_Conexao.Configuracao.ModeloDatabase)
            {
                case ModeloDatabase.AdoPostgreSQL:
                    _IUsuarioModuloAdo = new UsuarioModuloAdoPg(_Conexao);
                    break;
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Salvar
        /// </summary>
        /// <param name="usuario"></param>
        /// <param name="modulo"></param>
        public void Salvar(Usuario usuario, Modulo modulo)
        {
            _Conexao.StartTransaction();

            // The grant is written before its log entry. If writing the log throws, the commit
            // below is never reached.
            _IUsuarioModuloAdo.Salvar(usuario, modulo);

            if (!_Conexao.DesativarLogs)
            {
                // Codigo holds the user id and Codigo2 holds the module enum's integer value, so
                // log entries can be filtered by either one. The description shows the module by
                // its enum description.
                Log log = new Log
                {
                    Origem = TabelaOrigem,
                    Operacao = TipoOperacaoLog.Inclusao,
                    Codigo = usuario.Id,
                    Codigo2 = Convert.ToInt32(modulo),
                    Descricao = String.Format("Concedeu acesso ao módulo \"{0}\" ao usuário \"{1}\"", modulo.GetEnumDescription(), usuario.Id)
                };
                new LogDal(_Conexao).Salvar(log);
            }

            if (InTransaction)
                _Conexao.Commit();
        }

        /// <summary>
        /// Excluir
        /// </summary>
        /// <param name="usuario"></param>
        /// <param name="modulo"></param>
        public void Excluir(Usuario usuario, Modulo modulo)
        {
            _Conexao.StartTransaction();

            // The removal is written before its log entry, the same ordering used for the grant.
            _IUsuarioModuloAdo.Excluir(usuario, modulo);

            if (!_Conexao.DesativarLogs)
            {
                Log log = new Log
                {
                    Origem = TabelaOrigem,
                    Operacao = TipoOperacaoLog.Exclusao,
                    Codigo = usuario.Id,
                    Codigo2 = Convert.ToInt32(modulo),
                    Descricao = String.Format("Removeu acesso ao módulo \"{0}\" do usuário \"{1}\"", modulo.GetEnumDescription(), usuario.Id)
                };
                new LogDal(_Conexao).Salvar(log);
            }

            if (InTransaction)
                _Conexao.Commit();
        }

        /// <summary>
        /// Listar
        /// </summary>
        /// <param name="usuario"></param>
        /// <returns></returns>
        public List<Modulo> Listar(Usuario usuario)
        {
            // Returns the modules as enum values straight from the data-access object.
            return _IUsuarioModuloAdo.Listar(usuario);
        }
    }
}
