/*
 * Holds an integer id, a Status value, Nome and Senha strings, a Pessoa reference, an
 * EmailConfiguracao, three lists, an int array and two bool flags as properties. Every setter
 * returns early when the new value equals the stored one and otherwise stores it and calls
 * Lorlaren_NotifyPropertyChanged with the property's name. What counts as equal depends on the
 * type: == for numbers, enums and bools, ordinal comparison for strings, and object.Equals for the
 * rest, which for the lists and the array means the same instance. The constructor seeds every
 * property through these setters.
 */
namespace Lorlaren.Core.Model
{
    using System;
    using System.Collections.Generic;

    public sealed class Usuario : ModelBase
    {
        private int id;
        public int Id
        {
            get
            {
                return this.id;
            }

            set
            {
                if (this.id == value)
                    return;
                this.id = value;
                this.Lorlaren_NotifyPropertyChanged(nameof(Id));
            }
        }

        private AtivoInativo status;
        public AtivoInativo Status
        {
            get
            {
                return this.status;
            }

            set
            {
                if (this.status == value)
                    return;
                this.status = value;
                this.Lorlaren_NotifyPropertyChanged(nameof(Status));
            }
        }

        private string nome;
        public string Nome
        {
            get
            {
                return this.nome;
            }

            set
            {
                // Ordinal comparison: null and string.Empty count as different, so the
                // constructor's string.Empty assignment does notify.
                if (string.Equals(this.nome, value, StringComparison.Ordinal))
                    return;
                this.nome = value;
                this.Lorlaren_NotifyPropertyChanged(nameof(Nome));
            }
        }

        private string senha;
        public string Senha
        {
            get
            {
                return this.senha;
            }

            set
            {
                // Senha is compared and stored as the exact string given, with ordinal comparison;
                // nothing in this class transforms it.
                if (string.Equals(this.senha, value, StringComparison.Ordinal))
                    return;
                this.senha = value;
                this.Lorlaren_NotifyPropertyChanged(nameof(Senha));
            }
        }

        private Pessoa vendedor;
        public Pessoa Vendedor
        {
            get
            {
                return this.vendedor;
            }

            set
            {
                // Whether a new Vendedor counts as a change depends on the equality defined by
                // Pessoa.
                if (Equals(this.vendedor, value))
                    return;
                this.vendedor = value;
                this.Lorlaren_NotifyPropertyChanged(nameof(Vendedor));
            }
        }

        private EmailConfiguracao emailConfiguracao;
        public EmailConfiguracao EmailConfiguracao
        {
            get
            {
                return this.emailConfiguracao;
            }

            set
            {
                // Equality here comes from EmailConfiguracao's Equals; if that type does not
                // override it, only a different instance counts as a change, so setting a new but
                // identical configuration still notifies.
                if (Equals(this.emailConfiguracao, value))
                    return;
                this.emailConfiguracao = value;
                this.Lorlaren_NotifyPropertyChanged(nameof(EmailConfiguracao));
            }
        }

        private List<int> empresas;
        public List<int> Empresas
        {
            get
            {
                return this.empresas;
            }

            set
            {
                // List equality is by reference, and the same holds for Modulos and NiveisAcesso.
                // Adding or removing items on the current list never passes through this setter,
                // and assigning the same instance returns early.
                if (Equals(this.empresas, value))
                    return;
                this.empresas = value;
                this.Lorlaren_NotifyPropertyChanged(nameof(Empresas));
            }
        }

        private List<Modulo> modulos;
        public List<Modulo> Modulos
        {
            // The getter hands out the stored list, so callers can change its contents directly,
            // and such changes bypass the notification.
            get
            {
                return this.modulos;
            }

            set
            {
                if (Equals(this.modulos, value))
                    return;
                this.modulos = value;
                this.Lorlaren_NotifyPropertyChanged(nameof(Modulos));
            }
        }

        private List<NivelAcesso> niveisAcesso;
        public List<NivelAcesso> NiveisAcesso
        {
            get
            {
                return this.niveisAcesso;
            }

            set
            {
                if (Equals(this.niveisAcesso, value))
                    return;
                this.niveisAcesso = value;
                this.Lorlaren_NotifyPropertyChanged(nameof(NiveisAcesso));
            }
        }

        /// <summary>
        /// BotoesDesktop is exposed as the stored array itself, so callers can change its elements
        /// without any notification.
        /// </summary>
        private int[] botoesDesktop;
        public int[] BotoesDesktop
        {
            get
            {
                return this.botoesDesktop;
            }

            set
            {
                // Arrays compare by reference. Changing elements of the current array and
                // assigning it again returns here.
                if (Equals(this.botoesDesktop, value))
                    return;
                this.botoesDesktop = value;
                this.Lorlaren_NotifyPropertyChanged(nameof(BotoesDesktop));
            }
        }

        private bool isAcessaDesktop;
        public bool IsAcessaDesktop
        {
            get
            {
                return this.isAcessaDesktop;
            }

            set
            {
                // Plain bool comparison; setting the flag to its current value is a no-op.
                if (this.isAcessaDesktop == value)
                    return;
                this.isAcessaDesktop = value;
                this.Lorlaren_NotifyPropertyChanged(nameof(IsAcessaDesktop));
            }
        }

        private bool isAcessaMobile;
        public bool IsAcessaMobile
        {
            get
            {
                return this.isAcessaMobile;
            }

            set
            {
                if (this.isAcessaMobile == value)
                    return;
                this.isAcessaMobile = value;
                this.Lorlaren_NotifyPropertyChanged(nameof(IsAcessaMobile));
            }
        }

        public Usuario()
        {
            // Id = 0 equals the field default and returns early; Status = Ativo reaches the
            // notification call only if Ativo differs from the enum's default value.
            this.Id = 0;
            this.Status = AtivoInativo.Ativo;
            this.Nome = string.Empty;
            this.Senha = string.Empty;
            // Vendedor and BotoesDesktop start as null, unlike the lists and EmailConfiguracao, so
            // code that reads them must handle null.
            this.Vendedor = null;
            // EmailConfiguracao and the three lists get new instances, which differ from the null
            // fields, so each of these four assignments reaches the notification call; Vendedor
            // and BotoesDesktop assign null over null and return early.
            this.EmailConfiguracao = new EmailConfiguracao();
            this.Empresas = new List<int>();
            this.Modulos = new List<Modulo>();
            this.NiveisAcesso = new List<NivelAcesso>();
            this.BotoesDesktop = null;
            // Both access flags start as true. The field default is false, so these assignments do
            // go through the setters.
            this.IsAcessaDesktop = true;
            this.IsAcessaMobile = true;
        }
    }
}
