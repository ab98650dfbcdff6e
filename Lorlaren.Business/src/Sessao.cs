/*
 * Holds the logged-in access for the application and answers permission checks against it. A
 * session can be shared process-wide through Login, or set for one async flow through LoginEscopo,
 * and the scoped one takes precedence wherever it is set. The instance checks read that active
 * session, not the instance they are called on. AutoBackup is a separate static helper that backs
 * up the configured connection into a folder named for the day.
 */
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using System;
using System.IO;
using System.Linq;
using System.Threading;

namespace Lorlaren.Business
{
    public class Sessao
    {
        public Acesso Acesso { get; set; }
        /// <summary>
        /// Computed on each read from the application base directory; the folder is not created
        /// here.
        /// </summary>
        public String Temp => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "temp");
        private static Sessao _Current;
        /// <summary>
        /// The value flows into async continuations of the code that set it, so concurrent flows
        /// can each carry their own session without touching _Current.
        /// </summary>
        private static readonly AsyncLocal<Sessao> _Escopo = new AsyncLocal<Sessao>();
        private static Sessao Ativa => _Escopo.Value ?? _Current;
        public static Sessao Current
        {
            get
            {
                // With neither a scoped nor a shared session, a new empty shared session is
                // created, so this never returns null, even after Logoff.
                return _Escopo.Value ?? _Current ?? (_Current = new Sessao());
            }
        }

        private Sessao()
        {
            Acesso = null;
        }

        /// <summary>
        /// acesso must not be null, because its Empresa and Usuario are read right away for the log
        /// scope.
        /// </summary>
        public static void LoginEscopo(Acesso acesso)
        {
            _Escopo.Value = new Sessao { Acesso = acesso };
            Log.DefinirEscopo(acesso.Empresa, acesso.Usuario);
        }

        /// <summary>
        /// Reuses the existing shared session when there is one. acesso must not be null, because
        /// its Empresa and Usuario are copied to Log.
        /// </summary>
        public static void Login(Acesso acesso)
        {
            _Current = _Current ?? new Sessao();
            _Current.Acesso = acesso;
            Log.EmpresaAtual = _Current.Acesso.Empresa;
            Log.UsuarioAtual = _Current.Acesso.Usuario;
        }

        /// <summary>
        /// Clears only the shared session; a scoped session set by LoginEscopo stays active for its
        /// flow.
        /// </summary>
        public static void Logoff()
        {
            _Current = null;
        }

        public static void AutoBackup()
        {
            // The folder name is today's date formatted year-month-day under the configured
            // auto-backup path.
            var pathBackup = Path.Combine(ConfiguracaoLocal.Current.ConexaoConfiguracao.PathAutoBackup, DateTime.Today.ToString("yyyy-MM-dd"));
            // A backup is attempted only while today's folder does not exist yet.
            if (!Directory.Exists(pathBackup))
            {
                var resposta = String.Empty;
                Conexao.Backup(ConfiguracaoLocal.Current.ConexaoConfiguracao, pathBackup, ref resposta);
            }
        }

        /// <summary>
        /// True only with an Acesso whose Id is above zero; a null Acesso makes the lifted
        /// comparison false.
        /// </summary>
        public bool IsLogado => Ativa != null && Ativa.Acesso?.Id > 0;

        public bool PermiteAcesso(int permissao)
        {
            if (Ativa?.Acesso?.Empresa == null || Ativa?.Acesso?.Usuario == null) return false;
            // A user with Id 0 passes every permission check, skipping the company and level
            // lists.
            if (Ativa.Acesso.Usuario.Id == 0) return true;
            // Otherwise the user must be linked to the session's company and hold the level. For
            // example, a user of company 2 logged into company 3 is denied even when the user
            // holds the level.
            return (Ativa.Acesso.Usuario.Empresas.Exists(e => e == Ativa.Acesso.Empresa.Id)
                && Ativa.Acesso.Usuario.NiveisAcesso.Exists(n => n.Id == permissao));
        }

        public bool PermiteAcessos(params int[] permissoes)
        {
            if (Ativa?.Acesso?.Empresa == null || Ativa?.Acesso?.Usuario == null) return false;
            if (Ativa.Acesso.Usuario.Id == 0) return true;
            // Any one of the given levels is enough, and an empty array denies.
            return (Ativa.Acesso.Usuario.Empresas.Exists(e => e == Ativa.Acesso.Empresa.Id)
                && Ativa.Acesso.Usuario.NiveisAcesso.Exists(n => permissoes.Contains((int)n.Id)));
        }

        public bool PermiteModulo(Modulo modulo)
        {
            // User Id 0 is allowed every module; other users need the module in their Modulos
            // list.
            return Ativa != null && Ativa.Acesso != null && Ativa.Acesso.Usuario != null && (Ativa.Acesso.Usuario.Id == 0
                || (Ativa.Acesso.Usuario.Modulos.Any() && Ativa.Acesso.Usuario.Modulos.Contains(modulo)));
        }
    }
}
