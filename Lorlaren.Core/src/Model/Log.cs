/*
 * Builds an audit log entry stamped with a company id, a user and the current time. The default
 * constructor takes the company and user from the per-async-flow scope set by DefinirEscopo,
 * falling back to the static EmpresaAtual and UsuarioAtual, and throws if either is still null.
 * AsyncLocal keeps each flow's scope separate, while the static fallback is shared by all.
 */
using System;
using Lorlaren.Tools;
using PropertyChanged;
using System.Threading;

namespace Lorlaren.Core.Model
{
    [AddINotifyPropertyChangedInterface]
    public sealed class Log : ModelBase
    {
        #region Constructors

        public Log()
        {
            // Determine empresa e usuário
            Empresa empresa = _EmpresaEscopo.Value ?? EmpresaAtual;
            // The scoped user wins over UsuarioAtual, the same rule UsuarioLogado follows.
            Usuario usuario = _UsuarioEscopo.Value ?? UsuarioAtual;

            Id = 0;
            
            // The company is checked first, so when both are missing the company error is the one
            // thrown.
            if(empresa == null)
            {
                throw new ArgumentException("Empresa atual não selecionada para o LOG");
            }

            IdEmpresa = empresa.Id;
            
            if (usuario == null)
            {
                throw new ArgumentException("Usuário atual não selecionada para o LOG");
            }

            Usuario = usuario;
            DataHora = DateTime.Now;
            Origem = String.Empty;
            Operacao = TipoOperacaoLog.Inclusao;
            Codigo = 0;
            Codigo2 = null;
            Descricao = String.Empty;
        }
        /// <summary>
        /// LEGADO - NÃO USAR MAIS! Registra log com empresa e usuário explícitos.
        /// </summary>
        public Log(long idEmpresa, Usuario usuario)
        {
            Id = 0;
            IdEmpresa = idEmpresa;
            // Here idEmpresa is taken as given; only a null user throws.
            Usuario = usuario ?? throw new ArgumentException("Usuário não informado para o LOG");
            DataHora = DateTime.Now;
            Origem = String.Empty;
            Operacao = TipoOperacaoLog.Inclusao;
            Codigo = 0;
            Codigo2 = null;
            Descricao = String.Empty;
        }

        #endregion Constructors

        #region Properties

            /// <summary>
            /// Getters are private, so outside code can set the fallback but can only read the
            /// user, through UsuarioLogado.
            /// </summary>
            public static Empresa EmpresaAtual { private get; set; }
        public static Usuario UsuarioAtual { private get; set; }
        public static Usuario UsuarioLogado { get { return _UsuarioEscopo.Value ?? UsuarioAtual; } }

        public long Id { get; set; }
        public long IdEmpresa { get; set; }
        public Usuario Usuario { get; set; }
        public DateTimeOffset DataHora { get; set; }
        public string Origem { get; set; }
        public TipoOperacaoLog Operacao { get; set; }
        public long Codigo { get; set; }
        public long? Codigo2 { get; set; }
        public string Descricao { get; set; }

        #endregion Properties
        #region Métodos de escopo isolado (Thread Safe)
        private static readonly AsyncLocal<Empresa> _EmpresaEscopo = new AsyncLocal<Empresa>();
        private static readonly AsyncLocal<Usuario> _UsuarioEscopo = new AsyncLocal<Usuario>();

        /// <summary>
        /// The values flow to async work started afterwards; passing null brings back the static
        /// fallback.
        /// </summary>
        public static void DefinirEscopo(Empresa empresa, Usuario usuario)
        {
            _EmpresaEscopo.Value = empresa;
            _UsuarioEscopo.Value = usuario;
        }
        #endregion

    }
}
