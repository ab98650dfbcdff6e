/*
 * Holds the data of an Obra: its ids, Nome, a Pessoa and an Endereco, notes, the Concluido and
 * IsEnderecoValidado flags, and a list of ObraTelefone entries. Each setter compares the new value
 * with the stored field and returns early when they match. Otherwise it stores the value and
 * passes the property's name to Lorlaren_NotifyPropertyChanged from ModelBase. TelefonesString is
 * rebuilt from Telefones on every read, so the Telefones setter announces it too. The constructor
 * gives every property a non-null default.
 */
using System.Collections.Generic;

namespace Lorlaren.Core.Model
{using Lorlaren.Tools;

    public sealed class Obra : ModelBase
    {
        private long _id;
        private string _nome;
        private Pessoa _pessoa;
        private string _observacao;
        private Endereco _endereco;
        private int _idEmpresa;
        private bool _concluido;
        private List<ObraTelefone> _telefones;
        private bool _isEnderecoValidado;

        public long Id
        {
            get => _id;
            set
            {
                if (_id == value)
                    return;

                _id = value;
                Lorlaren_NotifyPropertyChanged(nameof(Id));
            }
        }

        public string Nome
        {
            get => _nome;
            set
            {
                if (_nome == value)
                    return;

                _nome = value;
                Lorlaren_NotifyPropertyChanged(nameof(Nome));
            }
        }

        public Pessoa Pessoa
        {
            get => _pessoa;
            set
            {
                if (Equals(_pessoa, value))
                    return;

                _pessoa = value;
                Lorlaren_NotifyPropertyChanged(nameof(Pessoa));
            }
        }

        public string Observacao
        {
            get => _observacao;
            set
            {
                if (_observacao == value)
                    return;

                _observacao = value;
                Lorlaren_NotifyPropertyChanged(nameof(Observacao));
            }
        }

        public Endereco Endereco
        {
            get => _endereco;
            set
            {
                if (Equals(_endereco, value))
                    return;

                _endereco = value;
                Lorlaren_NotifyPropertyChanged(nameof(Endereco));
            }
        }

        public int IdEmpresa
        {
            get => _idEmpresa;
            set
            {
                if (_idEmpresa == value)
                    return;

                _idEmpresa = value;
                Lorlaren_NotifyPropertyChanged(nameof(IdEmpresa));
            }
        }

        public bool Concluido
        {
            get => _concluido;
            set
            {
                if (_concluido == value)
                    return;

                _concluido = value;
                Lorlaren_NotifyPropertyChanged(nameof(Concluido));
            }
        }

        public List<ObraTelefone> Telefones
        {
            get => _telefones;
            set
            {
                // List does not override Equals, so this is a reference check. Assigning a
                // different list with the same items still notifies, while adding to or removing
                // from the current list raises nothing here.
                if (Equals(_telefones, value))
                    return;

                _telefones = value;
                // TelefonesString has no setter of its own, so it is announced here whenever the
                // list is replaced.
                Lorlaren_NotifyPropertyChanged(nameof(TelefonesString));
                Lorlaren_NotifyPropertyChanged(nameof(Telefones));
            }
        }

        public bool IsEnderecoValidado
        {
            get => _isEnderecoValidado;
            set
            {
                if (_isEnderecoValidado == value)
                    return;

                _isEnderecoValidado = value;
                Lorlaren_NotifyPropertyChanged(nameof(IsEnderecoValidado));
            }
        }

        public string TelefonesString
        {
            get
            {
                string telefones = string.Empty;

                // Reading requires Telefones to hold a list, as the constructor sets. Each
                // formatted number is followed by " /", so numbers A and B build "A /B /".
                foreach (var a in this.Telefones)
                    telefones = $"{telefones}{Funcoes.FormatoTelefone(a.Numero)} /";

                // Unless Funcoes.IsNull flags the result, the last two characters are cut: the
                // space and slash of the final separator. This turns "A /B /" into "A /B".
                if (!Funcoes.IsNull(telefones))
                    telefones = telefones.Substring(0, telefones.Length - 2);

                return telefones;
            }
        }

        /// <summary>
        /// Assignments go through the setters, so only values that differ from the field defaults
        /// notify. Id, IdEmpresa, Concluido and IsEnderecoValidado already hold 0 or false and
        /// return early. The empty strings, new objects and new list each raise a notification.
        /// </summary>
        public Obra()
        {
            this.Id = 0;
            this.Nome = string.Empty;
            this.Pessoa = new Pessoa();
            this.Observacao = string.Empty;
            this.Endereco = new Endereco();
            this.IdEmpresa = 0;
            this.Concluido = false;
            this.Telefones = new List<ObraTelefone>();
            this.IsEnderecoValidado = false;
        }
    }
}
