/*
 * Holds one party's address block for a fiscal document: registration data (Cnpj,
 * InscricaoEstadual, RazaoSocial), contact data and a nested Endereco, tagged by Tipo. Each setter
 * returns early on an equal value and otherwise calls Lorlaren_NotifyPropertyChanged.
 * IsPreenchido, from IObjetoPreenchido, depends only on the nested Endereco, so only the Endereco
 * setter also notifies it; the text fields never affect it.
 */
using System;
using System.Text.Json.Serialization;
using Lorlaren.Core.Interfaces;

namespace Lorlaren.Core.Model
{
    public sealed class DfeEndereco : ModelBase, IObjetoPreenchido
    {
        private Dfe _dfe;
        private DfeEnderecoTipo _tipo;
        private string _cnpj;
        private string _inscricaoEstadual;
        private string _razaoSocial;
        private string _telefone;
        private string _email;
        private Endereco _endereco;

        public Dfe Dfe
        {
            get => _dfe;
            set
            {
                if (Equals(_dfe, value))
                    return;

                _dfe = value;
                Lorlaren_NotifyPropertyChanged(nameof(Dfe));
            }
        }
        public DfeEnderecoTipo Tipo
        {
            get => _tipo;
            set
            {
                if (_tipo == value)
                    return;

                _tipo = value;
                Lorlaren_NotifyPropertyChanged(nameof(Tipo));
            }
        }
        public string Cnpj
        {
            get => _cnpj;
            set
            {
                // Ordinal comparison, so any character difference, including case, counts as a
                // change.
                if (string.Equals(_cnpj, value, StringComparison.Ordinal))
                    return;

                _cnpj = value;
                Lorlaren_NotifyPropertyChanged(nameof(Cnpj));
            }
        }
        public string InscricaoEstadual
        {
            get => _inscricaoEstadual;
            set
            {
                if (string.Equals(_inscricaoEstadual, value, StringComparison.Ordinal))
                    return;

                _inscricaoEstadual = value;
                Lorlaren_NotifyPropertyChanged(nameof(InscricaoEstadual));
            }
        }
        public string RazaoSocial
        {
            get => _razaoSocial;
            set
            {
                if (string.Equals(_razaoSocial, value, StringComparison.Ordinal))
                    return;

                _razaoSocial = value;
                Lorlaren_NotifyPropertyChanged(nameof(RazaoSocial));
            }
        }
        public string Telefone
        {
            get => _telefone;
            set
            {
                if (string.Equals(_telefone, value, StringComparison.Ordinal))
                    return;

                _telefone = value;
                Lorlaren_NotifyPropertyChanged(nameof(Telefone));
            }
        }
        public string Email
        {
            get => _email;
            set
            {
                if (string.Equals(_email, value, StringComparison.Ordinal))
                    return;

                _email = value;
                Lorlaren_NotifyPropertyChanged(nameof(Email));
            }
        }
        public Endereco Endereco
        {
            get => _endereco;
            set
            {
                // This setter runs only when the object is reassigned; changes made inside the
                // current Endereco pass through nothing here, so IsPreenchido is not re-notified
                // for them.
                if (Equals(_endereco, value))
                    return;

                _endereco = value;
                Lorlaren_NotifyPropertyChanged(nameof(IsPreenchido));
                Lorlaren_NotifyPropertyChanged(nameof(Endereco));
            }
        }

        /// <summary>
        /// False when Endereco is null; otherwise it takes the nested object's own IsPreenchido.
        /// Example: a default instance holds a new Endereco, so the result is whatever that empty
        /// Endereco reports.
        /// </summary>
        public bool IsPreenchido => Endereco != null && Endereco.IsPreenchido;

        /// <summary>
        /// Tipo starts as Entrega and Endereco as a fresh object, so IsPreenchido meets null only
        /// if a caller assigns one; Dfe stays null until set.
        /// </summary>
        public DfeEndereco()
        {
            Dfe                 = null;
            Tipo                = DfeEnderecoTipo.Entrega;
            Cnpj                = string.Empty;
            InscricaoEstadual   = string.Empty;
            RazaoSocial         = string.Empty;
            Telefone            = string.Empty;
            Email               = string.Empty;
            Endereco            = new Endereco();
        }
    }
}
