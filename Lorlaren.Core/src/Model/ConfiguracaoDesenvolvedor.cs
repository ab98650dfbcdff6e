using System;

namespace Lorlaren.Core.Model
{
    /// <summary>
    /// Every setter compares strings ordinally and raises a change only when the text actually
    /// differs.
    /// </summary>
    public sealed class ConfiguracaoDesenvolvedor : ModelBase
    {
        /// <summary>
        /// CNPJ da empresa desenvolvedora
        /// </summary>
        private string cnpj;
        /// <summary>
        /// Nome para contato da empresa que desenvolveu o sistema
        /// </summary>
        private string contato;
        /// <summary>
        /// Telefone do contato da empresa que desenvolveu o sistema
        /// </summary>
        private string telefone;
        /// <summary>
        /// Email para contato da empresa que desenvolveu o sistema
        /// </summary>
        private string email;

        /// <summary>
        /// CNPJ da empresa desenvolvedora
        /// </summary>
        public string Cnpj
        {
            get => cnpj;
            set
            {
                // Ordinal comparison is case-sensitive, so changing only the letter case counts as
                // a change. Two nulls are equal, while null and an empty string are not.
                if(string.Equals(cnpj, value, StringComparison.Ordinal))
                {
                    return;
                }

                cnpj = value;
                Lorlaren_NotifyPropertyChanged(nameof(Cnpj));
            }
        }

        /// <summary>
        /// Nome para contato da empresa que desenvolveu o sistema
        /// </summary>
        public string Contato
        {
            get => contato;
            set
            {
                if (string.Equals(contato, value, StringComparison.Ordinal))
                {
                    return;
                }

                contato = value;
                Lorlaren_NotifyPropertyChanged(nameof(Contato));
            }
        }

        /// <summary>
        /// Telefone do contato da empresa que desenvolveu o sistema
        /// </summary>
        public string Telefone
        {
            get => telefone;
            set
            {
                if (string.Equals(telefone, value, StringComparison.Ordinal))
                {
                    return;
                }

                telefone = value;
                Lorlaren_NotifyPropertyChanged(nameof(Telefone));
            }
        }

        /// <summary>
        /// Email para contato da empresa que desenvolveu o sistema
        /// </summary>
        public string Email
        {
            get => email;
            set
            {
                if (string.Equals(email, value, StringComparison.Ordinal))
                {
                    return;
                }

                email = value;
                Lorlaren_NotifyPropertyChanged(nameof(Email));
            }
        }

        /// <summary>
        /// The fields start null, so each of these assignments differs and raises a change during
        /// construction. The setters store the values verbatim with no format checks.
        /// </summary>
        public ConfiguracaoDesenvolvedor()
        {
            Cnpj = "00000000000000";
            Telefone = "1100000000";
            Email = "contato@desenvolvedor.example";
            Contato = "Fulano de Tal";
        }
        
    }
}
