/*
 * Holds a notification as a bindable model: every property setter compares the new value with its
 * backing field, stores it and then raises Lorlaren_NotifyPropertyChanged, inherited from
 * ModelBase, with the property's own name. No property reads another, so each real change raises
 * exactly one notification. The constructor fills the defaults through these same setters, so
 * building an object follows the same path as any later change. Historico holds
 * NotificacaoHistorico entries, and nothing here sets or checks their Notificacao back reference.
 */
using System;
using System.Collections.Generic;

namespace Lorlaren.Core.Model
{
    /// <summary>
    /// Notification shown to a user. Every setter returns early on an equal value, so
    /// PropertyChanged fires only when a value really changes.
    /// </summary>
    public class Notificacao : ModelBase
    {
        /// <summary>
        /// Each backing field is written only by its own setter, so assigning a field directly
        /// would skip the PropertyChanged notification.
        /// </summary>
        private long _id;
        private DateTimeOffset _dataHora;
        private Empresa _empresa;
        private Usuario _usuario;
        private NotificacaoTipo _tipo;
        private int? _permissao;
        private StatusNotificacao _status;
        private string _origem;
        private long _id1;
        private long _id2;
        private string _titulo;
        private string _descricao;
        private List<NotificacaoHistorico> _historico;
        /// <summary>
        /// IsLendoProxy is not assigned in the constructor, so it starts false from the field
        /// default.
        /// </summary>
        private bool _isLendoProxy;

        public long Id
        {
            get => _id;
            set
            {
                // The long is compared by value, so in the constructor Id = 0 returns here because
                // the field already holds 0, and no notification is raised for it.
                if (_id == value)
                    return;

                _id = value;
                Lorlaren_NotifyPropertyChanged(nameof(Id));
            }
        }

        public DateTimeOffset DataHora
        {
            get => _dataHora;
            set
            {
                // DateTimeOffset.Equals compares instants. The same moment given with another
                // offset counts as unchanged, so the new offset is not stored.
                if (DateTimeOffset.Equals(_dataHora, value))
                    return;

                _dataHora = value;
                Lorlaren_NotifyPropertyChanged(nameof(DataHora));
            }
        }

        public Empresa Empresa
        {
            get => _empresa;
            set
            {
                // Static object.Equals treats two nulls as equal and null against an instance as
                // different. Otherwise the instance's own Equals decides, which is reference
                // identity unless Empresa overrides it.
                if (Equals(_empresa, value))
                    return;

                _empresa = value;
                Lorlaren_NotifyPropertyChanged(nameof(Empresa));
            }
        }

        public Usuario Usuario
        {
            get => _usuario;
            set
            {
                if (Equals(_usuario, value))
                    return;

                _usuario = value;
                Lorlaren_NotifyPropertyChanged(nameof(Usuario));
            }
        }

        public NotificacaoTipo Tipo
        {
            get => _tipo;
            set
            {
                // Enum values compare by their underlying number.
                if (_tipo == value)
                    return;

                _tipo = value;
                Lorlaren_NotifyPropertyChanged(nameof(Tipo));
            }
        }

        public int? Permissao
        {
            get => _permissao;
            set
            {
                // This resolves to object.Equals on boxed values. Two nulls count as equal, but
                // null and 0 differ and do notify.
                if (int.Equals(_permissao, value))
                    return;

                _permissao = value;
                Lorlaren_NotifyPropertyChanged(nameof(Permissao));
            }
        }

        public StatusNotificacao Status
        {
            get => _status;
            set
            {
                if (_status == value)
                    return;

                _status = value;
                Lorlaren_NotifyPropertyChanged(nameof(Status));
            }
        }

        public string Origem
        {
            get => _origem;
            set
            {
                // String.Equals here is ordinal and accepts null on either side.
                if (String.Equals(_origem, value))
                    return;

                _origem = value;
                Lorlaren_NotifyPropertyChanged(nameof(Origem));
            }
        }

        public long Id1
        {
            get => _id1;
            set
            {
                // Id1 and Id2 are separate plain longs, with no link in this class to each other
                // or to Id.
                if (_id1 == value)
                    return;

                _id1 = value;
                Lorlaren_NotifyPropertyChanged(nameof(Id1));
            }
        }

        public long Id2
        {
            get => _id2;
            set
            {
                if (_id2 == value)
                    return;

                _id2 = value;
                Lorlaren_NotifyPropertyChanged(nameof(Id2));
            }
        }

        public string Titulo
        {
            get => _titulo;
            set
            {
                // Null and string.Empty differ here, so switching between them notifies. The
                // constructor moves the field from null to string.Empty.
                if (String.Equals(_titulo, value))
                    return;

                _titulo = value;
                Lorlaren_NotifyPropertyChanged(nameof(Titulo));
            }
        }

        public string Descricao
        {
            get => _descricao;
            set
            {
                if (String.Equals(_descricao, value))
                    return;

                _descricao = value;
                Lorlaren_NotifyPropertyChanged(nameof(Descricao));
            }
        }

        public List<NotificacaoHistorico> Historico
        {
            get => _historico;
            set
            {
                // The list is compared by reference. Adding or removing items in place raises
                // nothing; only assigning another list notifies.
                if (Equals(_historico, value))
                    return;

                // The list is stored as given, not copied, so later edits made through the
                // caller's reference show up here.
                _historico = value;
                Lorlaren_NotifyPropertyChanged(nameof(Historico));
            }
        }

        public bool IsLendoProxy
        {
            get => _isLendoProxy;
            set
            {
                if (_isLendoProxy == value)
                    return;

                _isLendoProxy = value;
                Lorlaren_NotifyPropertyChanged(nameof(IsLendoProxy));
            }
        }

        public Notificacao()
        {
            // Assignments that equal the field defaults (Id, Id1 and Id2 at 0, Permissao at null)
            // return early without notifying; the others store the value and notify.
            this.Id = 0;
            // DateTime.Now is converted with the machine's local offset.
            this.DataHora = DateTime.Now;
            // Each new notification gets its own Empresa and Usuario instances, so these defaults
            // are never shared between notifications.
            this.Empresa = new Empresa();
            this.Usuario = new Usuario();
            this.Tipo = NotificacaoTipo.Liberacao;
            this.Permissao = null;
            this.Status = StatusNotificacao.Pendente;
            this.Origem = string.Empty;
            this.Id1 = 0;
            this.Id2 = 0;
            this.Titulo = string.Empty;
            this.Descricao = string.Empty;
            // History starts as an empty list, not null.
            this.Historico = new List<NotificacaoHistorico>();
        }
    }
}
