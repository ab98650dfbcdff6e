using System;
using System.Net.Mail;
using Newtonsoft.Json;
using Lorlaren.Core.Resources;
using Lorlaren.Tools;

namespace Lorlaren.Core.Model
{
    /// <summary>
    /// Configuração de uma conta de e-mail.
    /// </summary>
    /// <remarks>
    /// Classe de modelo.
    /// </remarks>
    public sealed class EmailConfiguracao : ModelBase
    {
        private string smpt;
        private int porta;
        private string emailOrigem;
        private string usuario;
        private string senha;
        private string mensagem;

        /// <summary>
        /// Servidor SMTP.
        /// </summary>
        /// <remarks>
        /// <para>Servidor SMTP da conta.</para>
        /// </remarks>
        public string Smtp
        {
            get => smpt;
            set
            {
                // The comparison is ordinal, so a change of letter case alone counts as a change.
                if (string.Equals(smpt, value, StringComparison.Ordinal))
                {
                    return;
                }

                smpt = value;
                Lorlaren_NotifyPropertyChanged(nameof(Smtp));
            }
        }

        /// <summary>
        /// Porta.
        /// </summary>
        /// <remarks>
        /// <para>Porta de conexão com o servidor SMTP da conta.</para>
        /// </remarks>
        public int Porta
        {
            get => porta;
            set
            {
                if (porta == value)
                {
                    return;
                }

                porta = value;
                // UsarSsl is derived from the port, so it is announced together with it.
                Lorlaren_NotifyPropertyChanged(nameof(UsarSsl));
                Lorlaren_NotifyPropertyChanged(nameof(Porta));
            }
        }

        /// <summary>
        /// E-mail da origem.
        /// </summary>
        /// <remarks>
        /// <para>E-mail que aparecerá como de remetente.</para>
        /// </remarks>
        public string EmailOrigem
        {
            get => emailOrigem;
            set
            {
                if (string.Equals(emailOrigem, value, StringComparison.Ordinal))
                {
                    return;
                }

                emailOrigem = value;
                Lorlaren_NotifyPropertyChanged(nameof(EmailOrigem));
            }
        }

        /// <summary>
        /// Usuário.
        /// </summary>
        /// <remarks>
        /// <para>Usuário da conta de e-mail.</para>
        /// </remarks>
        public string Usuario
        {
            get => usuario;
            set
            {
                if (string.Equals(usuario, value, StringComparison.Ordinal))
                {
                    return;
                }

                usuario = value;
                Lorlaren_NotifyPropertyChanged(nameof(Usuario));
            }
        }

        /// <summary>
        /// Senha.
        /// </summary>
        /// <remarks>
        /// <para>Senha da conta de e-mail.</para>
        /// </remarks>
        public string Senha
        {
            get => senha;
            set
            {
                if (string.Equals(senha, value, StringComparison.Ordinal))
                {
                    return;
                }

                senha = value;
                // RequerAutenticacao depends only on Senha; Usuario does not affect it.
                Lorlaren_NotifyPropertyChanged(nameof(RequerAutenticacao));
                Lorlaren_NotifyPropertyChanged(nameof(Senha));
            }
        }

        /// <summary>
        /// Mensagem.
        /// </summary>
        /// <remarks>
        /// <para>Mensagem para ser inserida no e-mail.</para>
        /// </remarks>
        public string Mensagem
        {
            get => mensagem;
            set
            {
                if (string.Equals(mensagem, value, StringComparison.Ordinal))
                {
                    return;
                }

                mensagem = value;
                Lorlaren_NotifyPropertyChanged(nameof(Mensagem));
            }
        }

        /// <summary>
        /// Indica se a conta requer autenticação, ou seja, se possui senha informada.
        /// </summary>
        public bool RequerAutenticacao => !Funcoes.IsNull(Senha);

        /// <summary>
        /// <inheritdoc cref="SmtpClient.EnableSsl"/>
        /// </summary>
        public bool UsarSsl => Porta == 465;

        /// <summary>
        /// Inicializa uma nova instância da classe <see cref="EmailConfiguracao" />.
        /// </summary>
        public EmailConfiguracao()
        {
            // The string fields start null, so each empty-string assignment here fails the ordinal
            // check and raises its notification.
            Smtp = string.Empty;
            // The default port 587 leaves UsarSsl false; only 465 turns it on. Assigning 587 over
            // the field's zero raises both UsarSsl and Porta.
            Porta = 587;
            EmailOrigem = string.Empty;
            Usuario = string.Empty;
            Senha = string.Empty;
            Mensagem = string.Empty;
        }
    }
}
