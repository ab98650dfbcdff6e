/*
 * Models one cargo volume of a DFe's transport: count, kind, brand, numbering, net and gross
 * weight and a list of seal numbers. The owning transport is not stored but read through the Dfe,
 * so changing Dfe also announces DfeTransporte. Seals are kept as a list and exposed a second time
 * as one comma-separated string, LacresProxy, which parses edits back into a trimmed list; each
 * side announces the other so both views stay in step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Lorlaren.Core.Resources;
using Lorlaren.Tools;

namespace Lorlaren.Core.Model
{
    /// <summary>
    /// Volumes do DFe.
    /// </summary>
    /// <remarks>
    /// Classe de modelo. Equivalente a TAG vol da NFe.
    /// </remarks>
    public sealed class DfeTransporteVolume : ModelBase
    {
        private long id;
        private Dfe dfe;
        private int quantidadeVolumes;
        private string especie;
        private string marca;
        private string numeracao;
        private decimal pesoLiquido;
        private decimal pesoBruto;
        private List<string> lacres;

        /// <summary>
        /// Id.
        /// </summary>
        public long Id
        {
            get => id;
            set
            {
                if (id == value)
                {
                    return;
                }

                id = value;
                Lorlaren_NotifyPropertyChanged(nameof(Id));
            }
        }

        /// <summary>
        /// DFe.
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
                // DfeTransporte is derived from Dfe.DadosTransporte, so it is announced whenever
                // Dfe changes; it reads null while Dfe is null.
                Lorlaren_NotifyPropertyChanged(nameof(DfeTransporte));
                Lorlaren_NotifyPropertyChanged(nameof(Dfe));
            }
        }

        /// <summary>
        /// Transporte referente.
        /// </summary>
        public DfeTransporte DfeTransporte => Dfe?.DadosTransporte;

        /// <summary>
        /// <inheritdoc cref="Tags.qVol"/>
        /// </summary>
        public int QuantidadeVolumes
        {
            get => quantidadeVolumes;
            set
            {
                if (quantidadeVolumes == value)
                {
                    return;
                }

                quantidadeVolumes = value;
                Lorlaren_NotifyPropertyChanged(nameof(QuantidadeVolumes));
            }
        }

        /// <summary>
        /// <inheritdoc cref="Tags.esp"/>
        /// </summary>
        public string Especie
        {
            get => especie;
            set
            {
                if (string.Equals(especie, value, StringComparison.Ordinal))
                {
                    return;
                }

                especie = value;
                Lorlaren_NotifyPropertyChanged(nameof(Especie));
            }
        }

        /// <summary>
        /// <inheritdoc cref="Tags.marca"/>
        /// </summary>
        public string Marca
        {
            get => marca;
            set
            {
                if (string.Equals(marca, value, StringComparison.Ordinal))
                {
                    return;
                }

                marca = value;
                Lorlaren_NotifyPropertyChanged(nameof(Marca));
            }
        }

        /// <summary>
        /// <inheritdoc cref="Tags.nVol"/>
        /// </summary>
        public string Numeracao
        {
            get => numeracao;
            set
            {
                if (string.Equals(numeracao, value, StringComparison.Ordinal))
                {
                    return;
                }

                numeracao = value;
                Lorlaren_NotifyPropertyChanged(nameof(Numeracao));
            }
        }

        /// <summary>
        /// <inheritdoc cref="Tags.pesoL"/>
        /// </summary>
        public decimal PesoLiquido
        {
            get => pesoLiquido;
            set
            {
                // decimal.Equals ignores scale: 2.5 and 2.50 are equal, so the stored scale is
                // kept.
                if (decimal.Equals(pesoLiquido, value))
                {
                    return;
                }

                pesoLiquido = value;
                Lorlaren_NotifyPropertyChanged(nameof(PesoLiquido));
            }
        }

        /// <summary>
        /// <inheritdoc cref="Tags.pesoB"/>
        /// </summary>
        public decimal PesoBruto
        {
            get => pesoBruto;
            set
            {
                if (decimal.Equals(pesoBruto, value))
                {
                    return;
                }

                pesoBruto = value;
                Lorlaren_NotifyPropertyChanged(nameof(PesoBruto));
            }
        }

        /// <summary>
        /// <inheritdoc cref="Tags.nLacre"/>
        /// </summary>
        public List<string> Lacres
        {
            get => lacres;
            set
            {
                if (Equals(lacres, value))
                {
                    return;
                }

                lacres = value;
                // LacresProxy is a view of this list, so replacing the list announces it too;
                // mutating the existing list does not.
                Lorlaren_NotifyPropertyChanged(nameof(LacresProxy));
                Lorlaren_NotifyPropertyChanged(nameof(Lacres));
            }
        }

        /// <summary>
        /// Proxy para leitura/escrita dos números de lacre.
        /// </summary>
        public string LacresProxy
        {
            // Joins with a bare comma and no spaces and gives an empty string for a null or empty
            // list, so it never returns null; e.g. A1 and B2 give A1,B2.
            get => Lacres == null || !Lacres.Any() ? string.Empty : string.Join(",", Lacres.ToArray());
            set
            {
                // The comparison is against freshly joined text, so A1, B2 differs from a stored
                // A1,B2 and still rebuilds an equal list. A null value never matches the non-null
                // getter and reaches Split, so callers must pass a string.
                if (string.Equals(LacresProxy, value, StringComparison.Ordinal))
                {
                    return;
                }

                // Assigning through Lacres replaces the list and raises notifications for Lacres
                // and LacresProxy before any trimming has happened.
                Lacres = value.Split(',').ToList();
                for (var i = 0; i < Lacres.Count; i++)
                {
                    // Trims in place on the list just assigned, e.g. " A1, B2 ," splits into "
                    // A1", " B2 ", "" and becomes "A1", "B2", "".
                    Lacres[i] = Lacres[i].Trim();
                }

                // Drops entries for which Funcoes.IsNull is true, then announces LacresProxy again
                // so listeners see the cleaned text rather than the untrimmed one from the earlier
                // notification.
                Lacres.RemoveAll(l => Funcoes.IsNull(l));
                Lorlaren_NotifyPropertyChanged(nameof(LacresProxy));
            }
        }

        /// <summary>
        /// Inicializa uma nova instância da classe <see cref="DfeTransporteVolume" />.
        /// </summary>
        public DfeTransporteVolume()
        {
            // Id, QuantidadeVolumes and the zero weights already hold these values, so those
            // setters return early; the empty strings and the new list differ from null and
            // notify.
            Id = 0;
            Dfe = null;
            QuantidadeVolumes = 0;
            Especie = string.Empty;
            Marca = string.Empty;
            Numeracao = string.Empty;
            PesoLiquido = decimal.Zero;
            PesoBruto = decimal.Zero;
            // Lacres starts as an empty list, so LacresProxy reads as an empty string on a new
            // instance.
            Lacres = new List<string>();
        }
    }
}
