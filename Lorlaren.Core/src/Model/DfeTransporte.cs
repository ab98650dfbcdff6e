/*
 * Models the transport block of a DFe: freight mode, carrier, vehicle plate, state and
 * cargo-carrier registration, and a list of cargo volumes. Each setter compares with the stored
 * value (ordinal for strings, == for the enum, object.Equals otherwise) and raises a change
 * notification only on a real change. The constructor fills defaults so the strings start empty
 * rather than null and the volume list exists, and IsPreenchido reports the object as filled in
 * every case.
 */
using System;
using System.Collections.Generic;
using Lorlaren.Core.Resources;

namespace Lorlaren.Core.Model
{
    /// <summary>
    /// Informações do transporte do DFe.
    /// </summary>
    /// <remarks>
    /// Classe de modelo. Equivalente a TAG transp da NFe.
    /// </remarks>
    public sealed class DfeTransporte : ModelBase, IObjetoPreenchido
    {
        private Dfe dfe;
        private DfeModalidadeFrete modalidade;
        private Pessoa transportadora;
        private string veiculoPlaca;
        private UnidadeFederativa? veiculoUf;
        private string veiculoRntrc;
        private List<DfeTransporteVolume> volumes;

        /// <summary>
        /// DFe ao qual pertence este transporte.
        /// </summary>
        public Dfe Dfe
        {
            get => dfe;
            set
            {
                if (Equals(dfe, value))
                {
                    return;
                }

                dfe = value;
                Lorlaren_NotifyPropertyChanged(nameof(Dfe));
            }
        }

        /// <summary>
        /// <inheritdoc cref="Tags.modFrete"/>
        /// </summary>
        public DfeModalidadeFrete Modalidade
        {
            get => modalidade;
            set
            {
                // Enum comparison with ==, so assigning the current freight mode is a no-op.
                if (modalidade == value)
                {
                    return;
                }

                modalidade = value;
                Lorlaren_NotifyPropertyChanged(nameof(Modalidade));
            }
        }

        /// <summary>
        /// Transportadora.
        /// </summary>
        public Pessoa Transportadora
        {
            get => transportadora;
            set
            {
                if (Equals(transportadora, value))
                {
                    return;
                }

                transportadora = value;
                Lorlaren_NotifyPropertyChanged(nameof(Transportadora));
            }
        }

        /// <summary>
        /// Placa do veículo.
        /// </summary>
        public string VeiculoPlaca
        {
            get => veiculoPlaca;
            set
            {
                // Ordinal comparison is case-sensitive, so changing a plate from abc1234 to
                // ABC1234 counts as a change and raises the notification.
                if (string.Equals(veiculoPlaca, value, StringComparison.Ordinal))
                {
                    return;
                }

                veiculoPlaca = value;
                Lorlaren_NotifyPropertyChanged(nameof(VeiculoPlaca));
            }
        }

        /// <summary>
        /// UF.
        /// </summary>
        public UnidadeFederativa? VeiculoUf
        {
            get => veiculoUf;
            set
            {
                // Two nulls count as equal; null against any state differs, so clearing the state
                // notifies.
                if (Equals(veiculoUf, value))
                {
                    return;
                }

                veiculoUf = value;
                Lorlaren_NotifyPropertyChanged(nameof(VeiculoUf));
            }
        }

        /// <summary>
        /// Registro Nacional de Transportador de Carga.
        /// </summary>
        public string VeiculoRntrc
        {
            get => veiculoRntrc;
            set
            {
                if (string.Equals(veiculoRntrc, value, StringComparison.Ordinal))
                {
                    return;
                }

                veiculoRntrc = value;
                Lorlaren_NotifyPropertyChanged(nameof(VeiculoRntrc));
            }
        }

        /// <summary>
        /// Volumes do transporte.
        /// </summary>
        public List<DfeTransporteVolume> Volumes
        {
            get => volumes;
            set
            {
                // Only replacing the whole list is detected; Add or Remove on the existing list
                // raise no notification from this class.
                if (Equals(volumes, value))
                {
                    return;
                }

                volumes = value;
                Lorlaren_NotifyPropertyChanged(nameof(Volumes));
            }
        }

        /// <summary>
        /// <inheritdoc cref="IObjetoPreenchido.IsPreenchido"/>
        /// </summary>
        public bool IsPreenchido => true;

        /// <summary>
        /// Inicializa uma nova instância da classe <see cref="DfeTransporte" />.
        /// </summary>
        public DfeTransporte()
        {
            // Dfe and Transportadora already hold null, so these assignments return early without
            // notifying.
            Dfe = null;
            Modalidade = DfeModalidadeFrete.SemOcorrenciaTransporte;
            Transportadora = null;
            // The backing fields start null, so setting string.Empty differs and notifies; after
            // construction the plate and registration read as empty strings, not null.
            VeiculoPlaca = string.Empty;
            VeiculoUf = null;
            VeiculoRntrc = string.Empty;
            // Volumes starts as an empty, non-null list so callers can add to it without a null
            // check.
            Volumes = new List<DfeTransporteVolume>();
        }
    }
}
