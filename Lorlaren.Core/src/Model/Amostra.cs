/*
 * Holds one sample shipment: company, supplier, user, note number, entry and creation dates,
 * status, a free note and the list of items sent. Each setter returns early when the value is
 * unchanged and otherwise raises a change notification through the ModelBase method, also naming
 * any derived property that reads the changed value so bound views refresh it. Total sums the
 * items' totals and TotalUnidades counts their units, and both give zero when Itens is null or
 * empty. TotalPecasProxy is stored on its own and is not computed from the items.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lorlaren.Core.Model
{
    /// <summary>
    /// Envio de uma amostra.
    /// </summary>
    public sealed class Amostra : ModelBase
    {
        private Int64 id;

        private Empresa empresa;

        private Pessoa fornecedor;

        private Usuario usuario;

        private String numeroNota;

        private DateTimeOffset dataEntrada;

        private DateTimeOffset dataHora;

        private AmostraStatus status;

        private String observacao;

        private List<AmostraItem> itens;

        private Int32 totalPecas;

        /// <summary>
        /// Chave única gerada automaticamente pelo banco de dados.
        /// </summary>
        public Int64 Id
        {
            get => id;
            set
            {
                if (id == value)
                    return;

                id = value;

                Lorlaren_NotifyPropertyChanged(nameof(Id));
            }
        }

        /// <summary>
        /// Planta que está dando saída no material...
        /// </summary>
        public Empresa Empresa
        {
            get => empresa;
            set
            {
                if (Equals(empresa, value))
                    return;

                empresa = value;

                Lorlaren_NotifyPropertyChanged(nameof(Empresa));
            }
        }

        /// <summary>
        /// Fornecedor para o qual a amostra é enviada.
        /// </summary>
        public Pessoa Fornecedor
        {
            get => fornecedor;
            set
            {
                if (Equals(fornecedor, value))
                    return;

                fornecedor = value;

                Lorlaren_NotifyPropertyChanged(nameof(Fornecedor));
            }
        }

        /// <summary>
        /// Dona do serviço de amostra.
        /// </summary>
        public Usuario Usuario
        {
            get => usuario;
            set
            {
                if (Equals(usuario, value))
                    return;

                usuario = value;

                Lorlaren_NotifyPropertyChanged(nameof(Usuario));
            }
        }

        /// <summary>
        /// Número da nota ou serviço para conciliar com a amostra.
        /// </summary>
        public String NumeroNota
        {
            get => numeroNota;
            set
            {
                if (numeroNota == value)
                    return;

                numeroNota = value;

                Lorlaren_NotifyPropertyChanged(nameof(NumeroNota));
            }
        }

        /// <summary>
        /// Data de entrada do cliente.
        /// </summary>
        public DateTimeOffset DataEntrada
        {
            get => dataEntrada;
            set
            {
                if (DateTimeOffset.Equals(dataEntrada, value))
                    return;

                dataEntrada = value;

                // DataEntradaProxy has no field of its own and reads DataEntrada, so it is
                // announced here; otherwise a view bound to the proxy would keep showing the old
                // date.
                Lorlaren_NotifyPropertyChanged(nameof(DataEntradaProxy));

                Lorlaren_NotifyPropertyChanged(nameof(DataEntrada));
            }
        }

        /// <summary>
        /// Data da criação da amostra.
        /// </summary>
        public DateTimeOffset DataHora
        {
            get => dataHora;
            set
            {
                if (DateTimeOffset.Equals(dataHora, value))
                    return;

                dataHora = value;

                Lorlaren_NotifyPropertyChanged(nameof(DataHoraProxy));

                Lorlaren_NotifyPropertyChanged(nameof(DataHora));
            }
        }

        /// <summary>
        /// Status da amostra.
        /// </summary>
        public AmostraStatus Status
        {
            get => status;
            set
            {
                if (status == value)
                    return;

                status = value;

                // IsAtivo is computed from Status, so every status change must also announce it.
                Lorlaren_NotifyPropertyChanged(nameof(IsAtivo));

                Lorlaren_NotifyPropertyChanged(nameof(Status));
            }
        }

        /// <summary>
        /// Observação livre sobre a amostra.
        /// </summary>
        public String Observacao
        {
            get => observacao;
            set
            {
                if (observacao == value)
                    return;

                observacao = value;

                Lorlaren_NotifyPropertyChanged(nameof(Observacao));
            }
        }

        /// <summary>
        /// Produtos enviados na amostra.
        /// </summary>
        public List<AmostraItem> Itens
        {
            get => itens;
            set
            {
                if (Equals(itens, value))
                    return;

                itens = value;

                // Total and TotalUnidades are computed from this list, so they are announced when
                // the list object is replaced.
                Lorlaren_NotifyPropertyChanged(nameof(Total));
                Lorlaren_NotifyPropertyChanged(nameof(TotalUnidades));

                Lorlaren_NotifyPropertyChanged(nameof(Itens));
            }
        }

        /// <summary>
        /// Data de entrada sem fuso horário.
        /// </summary>
        public DateTime DataEntradaProxy
        {
            // The getter drops the offset by returning only the wall-clock part, so two offsets
            // with the same local time give the same proxy value.
            get => DataEntrada.DateTime;
            set
            {
                // The comparison uses the wall-clock value, so assigning the same date and time
                // again raises nothing, even if the stored offset would differ.
                if (DateTime.Equals(DataEntradaProxy, value))
                    return;

                // The DateTime converts implicitly to a DateTimeOffset; a local or unspecified
                // value takes the machine's local offset, while a UTC value takes a zero offset.
                DataEntrada = value;

                Lorlaren_NotifyPropertyChanged(nameof(DataEntradaProxy));
            }
        }

        /// <summary>
        /// Data da criação sem fuso horário.
        /// </summary>
        public DateTime DataHoraProxy
        {
            get => DataHora.DateTime;
            set
            {
                if (DateTime.Equals(DataHoraProxy, value))
                    return;

                DataHora = value;

                Lorlaren_NotifyPropertyChanged(nameof(DataHoraProxy));
            }
        }

        /// <summary>
        /// True only for AmostraStatus.Ativo, which the constructor sets by default.
        /// </summary>
        public Boolean IsAtivo => Status == AmostraStatus.Ativo;

        /// <summary>
        /// Soma dos valores dos itens.
        /// </summary>
        public Decimal Total => Itens?.Any() != true ? 0 : Itens.Sum(x => x.Total);

        /// <summary>
        /// Quantidade de unidades de todos os itens.
        /// </summary>
        public Int32 TotalUnidades => Itens?.Any() != true ? 0 : Itens.Sum(x => x.Unidades?.Count ?? 0);

        /// <summary>
        /// This count is kept apart from Itens and is never recalculated from them, so whoever
        /// loads the sample must set it. The default constructor leaves it at zero.
        /// </summary>
        public Int32 TotalPecasProxy
        {
            get => totalPecas;
            set
            {
                if (totalPecas == value)
                    return;

                totalPecas = value;

                Lorlaren_NotifyPropertyChanged(nameof(TotalPecasProxy));
            }
        }

        /// <summary>
        /// Contrutor da amostra.
        /// </summary>
        public Amostra()
        {
            Id = 0;
            Empresa = null;
            Fornecedor = null;
            Usuario = null;
            NumeroNota = String.Empty;
            // Today gives midnight of the current day, while DataHora below takes the current
            // time, so a new sample has an entry date without a time of day.
            DataEntrada = DateTime.Today;
            DataHora = DateTime.Now;
            Status = AmostraStatus.Ativo;
            Observacao = null;
            // An empty list, rather than null, lets code add items right away; Total and
            // TotalUnidades are zero either way.
            Itens = new List<AmostraItem>();
        }

        /// <summary>
        /// Empresa, Fornecedor, Usuario and the AmostraItem objects are shared with the source.
        /// Only the list is new, so adding or removing items on the copy leaves the original's list
        /// unchanged. A null amostra or a null Itens list throws.
        /// </summary>
        public Amostra(Amostra amostra)
        {
            Id = amostra.Id;
            Empresa = amostra.Empresa;
            Fornecedor = amostra.Fornecedor;
            Usuario = amostra.Usuario;
            NumeroNota = amostra.NumeroNota;
            DataEntrada = amostra.DataEntrada;
            DataHora = amostra.DataHora;
            Status = amostra.Status;
            Observacao = amostra.Observacao;
            Itens = new List<AmostraItem>(amostra.Itens);
            // The piece count is copied explicitly because it cannot be rebuilt from the items.
            TotalPecasProxy = amostra.TotalPecasProxy;
        }
    }
}
