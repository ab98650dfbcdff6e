using System;

namespace Lorlaren.Core.Model
{
    /// <summary>
    /// Registro de acesso de um usuário ao sistema.
    /// </summary>
    public sealed class Acesso : ModelBase
    {
        private Int64 id;

        private DateTimeOffset dataHora;
        private Usuario usuario;
        private Empresa empresa;
        private String nomeMaquina;
        private String sistemaOperacional;
        private String ipLocal;
        private Int32 versao;

        /// <summary>
        /// Chave única gerada automaticamente pelo banco de dados.
        /// </summary>
        public Int64 Id
        {
            get => id;
            set
            {
                // Setters return early on an equal value so listeners are told only of real
                // changes. The same guard runs in every property below.
                if (id == value)
                    return;

                id = value;

                Lorlaren_NotifyPropertyChanged(nameof(Id));
            }
        }

        /// <summary>
        /// Data e hora que o usuário indicado efetuou o login.
        /// </summary>
        public DateTimeOffset DataHora
        {
            get => dataHora;
            set
            {
                // DateTimeOffset.Equals compares the instant only, so 10:00 -03:00 and 13:00
                // +00:00 are equal and the new offset is not stored.
                if (DateTimeOffset.Equals(dataHora, value))
                    return;

                dataHora = value;

                Lorlaren_NotifyPropertyChanged(nameof(DataHora));
            }
        }

        /// <summary>
        /// Usuário que efetuou o login com esta sessão.
        /// </summary>
        public Usuario Usuario
        {
            get => usuario;
            set
            {
                // The static Equals accepts null on either side. Assigning null over null raises
                // nothing.
                if (Equals(usuario, value))
                    return;

                usuario = value;

                Lorlaren_NotifyPropertyChanged(nameof(Usuario));
            }
        }

        /// <summary>
        /// Empresa que este usuário trabalha.
        /// </summary>
        public Empresa Empresa
        {
            get => empresa;
            set
            {
                if (Equals(empresa, value))
                    return;

                empresa = value;

                Lorlaren_NotifyPropertyChanged(nameof(Empresa));
            }
        }

        /// <summary>
        /// Descrição da máquina que está acessando.
        /// </summary>
        public String NomeMaquina
        {
            get => nomeMaquina;
            set
            {
                // Ordinal comparison, so a change in letter case alone still counts as a change.
                if (String.Equals(nomeMaquina, value, StringComparison.Ordinal))
                    return;

                nomeMaquina = value;

                Lorlaren_NotifyPropertyChanged(nameof(NomeMaquina));
            }
        }

        /// <summary>
        /// Sistema operacional que está usando.
        /// </summary>
        public String SistemaOperacional
        {
            get => sistemaOperacional;
            set
            {
                if (String.Equals(sistemaOperacional, value, StringComparison.Ordinal))
                    return;

                sistemaOperacional = value;

                Lorlaren_NotifyPropertyChanged(nameof(SistemaOperacional));
            }
        }

        /// <summary>
        /// IP da rede que está sendo usado para o acesso.
        /// </summary>
        public String IpLocal
        {
            get => ipLocal;
            set
            {
                if (String.Equals(ipLocal, value, StringComparison.Ordinal))
                    return;

                ipLocal = value;

                Lorlaren_NotifyPropertyChanged(nameof(IpLocal));
            }
        }

        /// <summary>
        /// Versão de origem do sistema.
        /// </summary>
        public Int32 Versao
        {
            get => versao;
            set
            {
                if (versao == value)
                    return;

                versao = value;

                Lorlaren_NotifyPropertyChanged(nameof(Versao));
            }
        }

        /// <summary>
        /// Contrutor de um acesso.
        /// </summary>
        public Acesso()
        {
            // Each assignment runs through its setter, so values already equal to the field
            // default (0 and null here) raise no notification, while the empty strings replace
            // null and do.
            Id = 0;

            // DateTime.Now becomes a DateTimeOffset carrying the machine's local offset.
            DataHora = DateTime.Now;

            Usuario = null;
            Empresa = null;

            NomeMaquina = String.Empty;
            SistemaOperacional = String.Empty;
            IpLocal = String.Empty;
            Versao = 0;
        }
    } 
}
