/*
 * Records one CRM follow-up for a company: its type, opening and expected dates, the responsible
 * person and the client, a free-text description, a status, a three-state outcome and an optional
 * Obra. Every property compares the incoming value with its stored field, returns early when they
 * are equal, and otherwise stores the value and notifies. No property reads or adjusts another.
 */
using System;
#nullable enable

namespace Lorlaren.Core.Model;

public sealed class Crm : ModelBase
{
        private Int64 _id;
        private Int32 _empresaId;
        private CrmTipo _tipo;
        private DateTime _data;
        private DateTime _previsao;
        private Pessoa? _responsavel;
        private Pessoa? _cliente;
        private string? _descricao;
        private CrmStatus _status;
        private bool? _sucesso;
        private Obra? _obra;

        public Int64 Id
        {
            get => _id;
            set
            {
                if (_id == value) return;
                _id = value;
                Lorlaren_NotifyPropertyChanged(nameof(Id));
            }
        }

        public Int32 IdEmpresa
        {
            get => _empresaId;
            set
            {
                if (_empresaId == value) return;
                _empresaId = value;
                Lorlaren_NotifyPropertyChanged(nameof(IdEmpresa));
            }
        }

        public CrmTipo Tipo
        {
                get => _tipo;
                set
                {
                        // Compared with Equals rather than ==, so whether two CrmTipo instances
                        // count as equal depends on the Equals that CrmTipo inherits; a new
                        // instance that differs by reference notifies.
                        if (Equals(_tipo, value)) return;
                        _tipo = value;
                        Lorlaren_NotifyPropertyChanged(nameof(Tipo));
                }
        }

        public DateTime Data
        {
                get => _data;
                set
                {
                        if (Equals(_data, value)) return;
                        _data = value;
                        Lorlaren_NotifyPropertyChanged(nameof(Data));
                }
        }

        public DateTime Previsao
        {
                get => _previsao;
                set
                {
                        if (Equals(_previsao, value)) return;
                        _previsao = value;
                        Lorlaren_NotifyPropertyChanged(nameof(Previsao));
                }
        }

        public Pessoa? Responsavel
        {
                get => _responsavel;
                set
                {
                        if (Equals(_responsavel, value)) return;
                        _responsavel = value;
                        Lorlaren_NotifyPropertyChanged(nameof(Responsavel));
                }
        }

        public Pessoa? Cliente
        {
                get => _cliente;
                set
                {
                        if (Equals(_cliente, value)) return;
                        _cliente = value;
                        Lorlaren_NotifyPropertyChanged(nameof(Cliente));
                }
        }

        public string? Descricao
        {
                get => _descricao;
                set
                {
                        // string.Equals is ordinal and null-aware, so null and an empty string are
                        // different values and switching between them notifies.
                        if (string.Equals(_descricao, value)) return;
                        _descricao = value;
                        Lorlaren_NotifyPropertyChanged(nameof(Descricao));
                }
        }

        public CrmStatus Status
        {
                get => _status;
                set
                {
                        if (_status == value) return;
                        _status = value;
                        Lorlaren_NotifyPropertyChanged(nameof(Status));
                }
        }

        /// <summary>
        /// Null means no outcome is recorded yet, distinct from false; Equals on the nullable
        /// treats null, false and true as three distinct values.
        /// </summary>
        public bool? Sucesso
        {
                get => _sucesso;
                set
                {
                        if (Equals(_sucesso, value)) return;
                        _sucesso = value;
                        Lorlaren_NotifyPropertyChanged(nameof(Sucesso));
                }
        }

        public Obra? Obra
        {
                get => _obra;
                set
                {
                        if (Equals(_obra, value)) return;
                        _obra = value;
                        Lorlaren_NotifyPropertyChanged(nameof(Obra));
                }
        }

        public Crm()
        {
                // Assignments that match a field's default, such as Id = 0L or Responsavel = null,
                // return early in their setters and raise no notification, while Tipo, Data,
                // Previsao and Descricao change from their defaults and notify during
                // construction.
                Id = 0L;
                IdEmpresa = 0;
                Tipo = new CrmTipo();
                Data = DateTime.Today;
                // Previsao is set a week ahead of Data, both at midnight; for example, a record
                // built on the 10th of a month gets Data on the 10th and Previsao on the 17th.
                Previsao = DateTime.Today.AddDays(7);
                Responsavel = null;
                Cliente = null;
                Status = CrmStatus.Pendente;
                Descricao = string.Empty;
                Sucesso = null;
                Obra = null;
        }
}
