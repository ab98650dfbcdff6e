/*
 * Holds one OcorrenciaAmostra record as a change-notifying model on ModelBase: the Amostra
 * product, the Empresa, the opening and concluding Usuario, both timestamps, Status, Tipo,
 * Quantidade and Observacao. Each setter compares the new value with the stored one and, only on a
 * real change, stores it and calls Lorlaren_NotifyPropertyChanged. Setters whose value feeds a
 * derived property (DataHoraProxy, DataHoraConclusaoProxy, IsAberto) announce that name too. The
 * proxy properties expose the DateTimeOffset timestamps as plain DateTime values and write back
 * through the real properties. A default constructor and a copy constructor fill the object
 * through the same setters.
 */
using System;

namespace Lorlaren.Core.Model
{
    public sealed class OcorrenciaAmostra : ModelBase
    {
        #region [ Atributos ]

        private long id;
        private Produto amostra;
        private Empresa empresa;
        private Usuario usuario;
        private Usuario usuarioConclusao;
        private DateTimeOffset dataHora;
        private DateTimeOffset? dataHoraConclusao;
        private OcorrenciaAmostraStatus status;
        private OcorrenciaAmostraTipo tipo;
        private decimal quantidade;
        private string observacao;

        #endregion [ Atributos ]

        #region [ Propriedades ]

        public long Id
        {
            get
            {
                return this.id;
            }

            set
            {
                if (this.id != value)
                {
                    this.id = value;
                    this.Lorlaren_NotifyPropertyChanged(nameof(Id));
                }
            }
        }

        public Produto Amostra
        {
            get
            {
                return this.amostra;
            }

            set
            {
                // object.Equals calls Produto's own Equals when the stored instance is non-null,
                // so an equal but distinct Produto counts as unchanged and the old instance is
                // kept; null to null is also no change.
                if (!object.Equals(this.amostra, value))
                {
                    this.amostra = value;
                    this.Lorlaren_NotifyPropertyChanged(nameof(Amostra));
                }
            }
        }

        public Empresa Empresa
        {
            get
            {
                return this.empresa;
            }

            set
            {
                if (!object.Equals(this.empresa, value))
                {
                    this.empresa = value;
                    this.Lorlaren_NotifyPropertyChanged(nameof(Empresa));
                }
            }
        }

        public Usuario Usuario
        {
            get
            {
                return this.usuario;
            }

            set
            {
                if (!object.Equals(this.usuario, value))
                {
                    this.usuario = value;
                    this.Lorlaren_NotifyPropertyChanged(nameof(Usuario));
                }
            }
        }

        public Usuario UsuarioConclusao
        {
            get
            {
                return this.usuarioConclusao;
            }

            set
            {
                if (!object.Equals(this.usuarioConclusao, value))
                {
                    this.usuarioConclusao = value;
                    this.Lorlaren_NotifyPropertyChanged(nameof(UsuarioConclusao));
                }
            }
        }

        public DateTimeOffset DataHora
        {
            get
            {
                return this.dataHora;
            }

            set
            {
                // Boxed DateTimeOffset values compare by UTC instant, so the same moment at
                // another offset counts as unchanged and the old offset stays stored.
                if (!object.Equals(this.dataHora, value))
                {
                    this.dataHora = value;
                    // DataHoraProxy is computed from DataHora, so its listeners must be told here,
                    // including when the change comes in through the proxy setter.
                    this.Lorlaren_NotifyPropertyChanged(nameof(DataHoraProxy));
                    this.Lorlaren_NotifyPropertyChanged(nameof(DataHora));
                }
            }
        }

        public DateTimeOffset? DataHoraConclusao
        {
            get
            {
                return this.dataHoraConclusao;
            }

            set
            {
                if (!object.Equals(this.dataHoraConclusao, value))
                {
                    this.dataHoraConclusao = value;
                    this.Lorlaren_NotifyPropertyChanged(nameof(DataHoraConclusaoProxy));
                    this.Lorlaren_NotifyPropertyChanged(nameof(DataHoraConclusao));
                }
            }
        }

        public OcorrenciaAmostraStatus Status
        {
            get
            {
                return this.status;
            }

            set
            {
                if (this.status != value)
                {
                    this.status = value;
                    // IsAberto is derived from Status, so bindings to it must be refreshed
                    // whenever Status changes.
                    this.Lorlaren_NotifyPropertyChanged(nameof(IsAberto));
                    this.Lorlaren_NotifyPropertyChanged(nameof(Status));
                }
            }
        }

        public OcorrenciaAmostraTipo Tipo
        {
            get
            {
                return this.tipo;
            }

            set
            {
                if (this.tipo != value)
                {
                    this.tipo = value;
                    this.Lorlaren_NotifyPropertyChanged(nameof(Tipo));
                }
            }
        }

        public decimal Quantidade
        {
            get
            {
                return this.quantidade;
            }

            set
            {
                if (!object.Equals(this.quantidade, value))
                {
                    this.quantidade = value;
                    this.Lorlaren_NotifyPropertyChanged(nameof(Quantidade));
                }
            }
        }

        public string Observacao
        {
            get
            {
                return this.observacao;
            }

            set
            {
                if (!object.Equals(this.observacao, value))
                {
                    this.observacao = value;
                    this.Lorlaren_NotifyPropertyChanged(nameof(Observacao));
                }
            }
        }

        public DateTime DataHoraProxy
        {
            get
            {
                // DateTimeOffset.DateTime drops the offset and keeps the clock time with Kind
                // Unspecified, e.g. 10:00 at -03:00 becomes 10:00.
                return this.DataHora.DateTime;
            }

            set
            {
                if (!object.Equals(this.DataHoraProxy, value))
                {
                    // The implicit DateTime to DateTimeOffset conversion uses the local time zone
                    // offset, or zero when the value's Kind is Utc.
                    this.DataHora = value;
                    this.Lorlaren_NotifyPropertyChanged(nameof(DataHoraProxy));
                }
            }
        }

        public DateTime? DataHoraConclusaoProxy
        {
            get
            {
                // A null conclusion time gives null; otherwise the offset is dropped as in
                // DataHoraProxy.
                return this.DataHoraConclusao?.DateTime;
            }

            set
            {
                if (!object.Equals(this.DataHoraConclusaoProxy, value))
                {
                    // The lifted conversion keeps null as null and gives a non-null DateTime the
                    // local offset, or zero for Kind Utc.
                    this.DataHoraConclusao = value;
                    this.Lorlaren_NotifyPropertyChanged(nameof(DataHoraConclusaoProxy));
                }
            }
        }

        public bool IsAberto
        {
            get
            {
                return this.Status == OcorrenciaAmostraStatus.Aberto;
            }
        }

        #endregion [ Propriedades ]

        #region [ Construtor ]

        public OcorrenciaAmostra()
            : base()
        {
            // Defaults go through the setters, so a notification fires only where the value
            // differs from the field's initial value, e.g. Amostra and DataHora, but not Id 0.
            this.Id = 0L;
            // Amostra starts as an empty Produto rather than null, so its members can be read on a
            // new occurrence.
            this.Amostra = new Produto();
            this.Empresa = null;
            this.Usuario = null;
            this.UsuarioConclusao = null;
            // DateTime.Now has Kind Local, so the stored DateTimeOffset carries the machine's
            // current offset.
            this.DataHora = DateTime.Now;
            this.DataHoraConclusao = null;
            this.Status = OcorrenciaAmostraStatus.Aberto;
            this.Tipo = OcorrenciaAmostraTipo.Falta;
            this.Quantidade = 0;
            this.Observacao = null;
        }

        public OcorrenciaAmostra(OcorrenciaAmostra ocorrencia)
            : base()
        {
            // Copies field by field through the setters; ocorrencia must be non-null, and Amostra,
            // Empresa and both Usuario references end up shared with the source, so edits to those
            // objects show in both occurrences.
            this.Id = ocorrencia.Id;
            this.Amostra = ocorrencia.Amostra;
            this.Empresa = ocorrencia.Empresa;
            this.Usuario = ocorrencia.Usuario;
            this.UsuarioConclusao = ocorrencia.UsuarioConclusao;
            this.DataHora = ocorrencia.DataHora;
            this.DataHoraConclusao = ocorrencia.DataHoraConclusao;
            this.Status = ocorrencia.Status;
            this.Tipo = ocorrencia.Tipo;
            this.Quantidade = ocorrencia.Quantidade;
            this.Observacao = ocorrencia.Observacao;
        }

        #endregion [ Construtor ]
    }
}
