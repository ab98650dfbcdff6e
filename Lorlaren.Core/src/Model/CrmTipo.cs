/*
 * Describes a kind of CRM record by name, with flags for whether it is active and whether it calls
 * for a client. Setters store and notify only on change, and Crm's constructor starts each record
 * with a fresh instance of this type.
 */
using System;
#nullable enable

namespace Lorlaren.Core.Model;

public sealed class CrmTipo : ModelBase
{
        private Int32 _id;
        private string? _nome;
        private bool _isAtivo;
        private bool _exigeCliente;

        public Int32 Id
        {
                get => _id;
                set
                {
                        if (_id == value) return;
                        _id = value;
                        Lorlaren_NotifyPropertyChanged(nameof(Id));
                }
        }

        public string? Nome
        {
                get => _nome;
                set
                {
                        if (string.Equals(_nome, value)) return;
                        _nome = value;
                        Lorlaren_NotifyPropertyChanged(nameof(Nome));
                }
        }

        public bool IsAtivo
        {
                get => _isAtivo;
                set
                {
                        if (_isAtivo == value) return;
                        _isAtivo = value;
                        Lorlaren_NotifyPropertyChanged(nameof(IsAtivo));
                }
        }

        public bool ExigeCliente
        {
            get => _exigeCliente;
            set
            {
                if (_exigeCliente == value) return;
                _exigeCliente = value;
                Lorlaren_NotifyPropertyChanged(nameof(ExigeCliente));
            }
        }

        /// <summary>
        /// A new type starts active and requiring a client, with an empty name and Id 0; Id = 0
        /// matches the field default and raises no notification, while Nome, IsAtivo and
        /// ExigeCliente change and notify.
        /// </summary>
        public CrmTipo()
        {
            Id = 0;
            Nome = string.Empty;
            IsAtivo = true;
            ExigeCliente = true;
        }
}
