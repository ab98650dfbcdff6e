/*
 * Records one step in a notification's history as a bindable model, using the same compare, store
 * and notify pattern as Notificacao for each property. The Notificacao property is a back
 * reference managed on its own: setting it does not add this entry to that notification's
 * Historico list, and adding the entry to a list does not set it. The constructor assigns defaults
 * through the setters and builds a fresh Notificacao, Usuario and timestamp for each entry.
 */
using System;

namespace Lorlaren.Core.Model
{
    /// <summary>
    /// One history entry of a Notificacao, with its own user, time, type and remark.
    /// </summary>
    public class NotificacaoHistorico : ModelBase
    {
        private long _id;
        private Notificacao _notificacao;
        private DateTimeOffset _dataHora;
        private Usuario _usuario;
        private NotificacaoHistoricoTipo _tipo;
        private string _observacao;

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

        public Notificacao Notificacao
        {
            get => _notificacao;
            set
            {
                // Compared with static object.Equals, so replacing the reference with another
                // instance notifies unless that instance's Equals reports a match.
                if (Equals(_notificacao, value))
                    return;

                _notificacao = value;
                Lorlaren_NotifyPropertyChanged(nameof(Notificacao));
            }
        }

        public DateTimeOffset DataHora
        {
            get => _dataHora;
            set
            {
                if (DateTimeOffset.Equals(_dataHora, value))
                    return;

                _dataHora = value;
                Lorlaren_NotifyPropertyChanged(nameof(DataHora));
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

        public NotificacaoHistoricoTipo Tipo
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

        public string Observacao
        {
            get => _observacao;
            set
            {
                // Null and empty strings differ here, and the constructor moves the field from
                // null to string.Empty.
                if (String.Equals(_observacao, value))
                    return;

                _observacao = value;
                Lorlaren_NotifyPropertyChanged(nameof(Observacao));
            }
        }

        public NotificacaoHistorico()
        {
            // Id 0 equals the field default, so this assignment raises nothing.
            this.Id = 0;
            // Each default entry builds a full Notificacao with its own Empresa, Usuario and empty
            // history. Notificacao creates no history entries, so construction does not recurse.
            this.Notificacao = new Notificacao();
            // DateTime.Now is converted with the machine's local offset.
            this.DataHora = DateTime.Now;
            // This Usuario is a separate instance from the one inside the new Notificacao created
            // above.
            this.Usuario = new Usuario();
            this.Tipo = NotificacaoHistoricoTipo.Ignorado;
            this.Observacao = string.Empty;
        }
    }
}
