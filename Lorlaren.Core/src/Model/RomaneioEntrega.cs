using Lorlaren.Tools;

using System;
using System.Collections.Generic;

namespace Lorlaren.Core.Model {
    /// <summary>
    /// A delivery run for one company: status, planned date, closing time, driver, vehicle, items
    /// and the pending returns to settle before delivery.
    /// </summary>
    [Serializable]
    /// <summary>
    /// Modelo de dados que representa um plano de entregas.
    /// </summary>
    public sealed class RomaneioEntrega : ModelBase {
        /// <summary>
        /// Cria uma nova instância de RomaneioEntrega.
        /// </summary>
        public RomaneioEntrega() {
            // IsDfesGerados and PesoTotal are not set here and start as false and 0.
            this.Id = 0;
            this.IdEmpresa = 0;
            this.Status = RomaneioStatus.Programado;
            this.Previsao = DateTime.Today;
            // A null Finalizacao means the run is still open; FinalizcaoProxy reads it the same
            // way.
            this.Finalizacao = null;
            this.Observacao = String.Empty;
            this.Motorista = new Pessoa();
            this.Veiculo = new Veiculo();
            this.Itens = new List<RomaneioEntregaItem>();
            this.Total = Decimal.Zero;
            this.ItensPendentesDevolucaoProxy = new List<DevolucaoPendenteItem>();
        }

        /// <summary>
        /// Cria uma instância para clonagem.
        /// </summary>
        /// <param name="romaneio">Instância a ser clonada.</param>
        public RomaneioEntrega(RomaneioEntrega romaneio) {
            // Shallow copy: Motorista and Veiculo are the same references as in the source, while
            // Itens and ItensPendentesDevolucaoProxy are new lists holding the source's elements.
            // A null argument throws NullReferenceException.
            this.Id = romaneio.Id;
            this.IdEmpresa = romaneio.IdEmpresa;
            this.Status = romaneio.Status;
            this.Previsao = romaneio.Previsao;
            this.Finalizacao = romaneio.Finalizacao;
            this.Observacao = romaneio.Observacao;
            this.Motorista = romaneio.Motorista;
            this.Veiculo = romaneio.Veiculo;
            this.Itens = romaneio.Itens == null ? null : new List<RomaneioEntregaItem>(romaneio.Itens);
            this.Total = romaneio.Total;
            this.IsDfesGerados = romaneio.IsDfesGerados;
            this.PesoTotal = romaneio.PesoTotal;
            this.ItensPendentesDevolucaoProxy = romaneio.ItensPendentesDevolucaoProxy == null ? null : new List<DevolucaoPendenteItem>(romaneio.ItensPendentesDevolucaoProxy);
        }

        private long id;
        /// <summary>
        /// Obtém/define o código do romaneio.
        /// </summary>
        public long Id {
            get { return this.id; }

            set {
                if (this.id == value) return;
                this.id = value;
                Lorlaren_NotifyPropertyChanged(nameof(Id));
            }
        }

        private int idEmpresa;
        /// <summary>
        /// Obtém/define o código da empresa.
        /// </summary>
        public int IdEmpresa {
            get { return this.idEmpresa; }

            set {
                if (this.idEmpresa == value) return;
                this.idEmpresa = value;
                Lorlaren_NotifyPropertyChanged(nameof(IdEmpresa));
            }
        }

        private RomaneioStatus status;
        /// <summary>
        /// Obtém/define o status do romaneio.
        /// </summary>
        public RomaneioStatus Status {
            get { return this.status; }

            set {
                if (this.status == value) return;
                this.status = value;
                Lorlaren_NotifyPropertyChanged(nameof(Status));
            }
        }

        private DateTime previsao;
        /// <summary>
        /// Obtém/define a data em que o romaneio está previsto para ser entregado.
        /// </summary>
        public DateTime Previsao {
            get { return this.previsao; }

            set {
                if (DateTime.Equals(this.previsao, value)) return;
                this.previsao = value;
                Lorlaren_NotifyPropertyChanged(nameof(Previsao));
            }
        }

        private DateTimeOffset? finalizacao;
        /// <summary>
        /// Obtém/define a data e hora em que o romaneio foi finalizado.
        /// Observação: utiliza FinalizacaoProxy.
        /// </summary>
        public DateTimeOffset? Finalizacao {
            get { return this.finalizacao; }

            set {
                // Both null count as equal. Otherwise two values are equal when they are the same
                // UTC instant, whatever their offsets.
                if (DateTimeOffset.Equals(this.finalizacao, value)) return;
                this.finalizacao = value;
                // FinalizcaoProxy is derived from Finalizacao, so it is notified as well.
                Lorlaren_NotifyPropertyChanged(nameof(FinalizcaoProxy));
                Lorlaren_NotifyPropertyChanged(nameof(Finalizacao));
            }
        }

        private String observacao;
        /// <summary>
        /// Obtém/define uma observação opcional sobre o romaneio.
        /// </summary>
        public String Observacao {
            get { return this.observacao; }

            set {
                if (String.Equals(this.observacao, value, StringComparison.Ordinal)) return;
                this.observacao = value;
                Lorlaren_NotifyPropertyChanged(nameof(Observacao));
            }
        }

        private bool isDfesGerados;
        /// <summary>
        /// Obtém/define se algum documento fiscal relacionado ao romaneio já foi gerado.
        /// </summary>
        public bool IsDfesGerados {
            get { return this.isDfesGerados; }

            set {
                if (this.isDfesGerados == value) return;
                this.isDfesGerados = value;
                Lorlaren_NotifyPropertyChanged(nameof(IsDfesGerados));
            }
        }

        private Pessoa motorista;
        /// <summary>
        /// Obtém/define o motorista do veículo que vai fazer as entregas.
        /// </summary>
        public Pessoa Motorista {
            get { return motorista; }

            set {
                if (Object.Equals(this.motorista, value)) return;
                this.motorista = value;
                Lorlaren_NotifyPropertyChanged(nameof(Motorista));
            }
        }

        private Veiculo veiculo;
        /// <summary>
        /// Obtém/define o veículo que vai fazer as entregas.
        /// </summary>
        public Veiculo Veiculo {
            get { return this.veiculo; }

            set {
                if (Object.Equals(this.veiculo, value)) return;
                this.veiculo = value;
                Lorlaren_NotifyPropertyChanged(nameof(Veiculo));
            }
        }

        private List<RomaneioEntregaItem> itens;
        /// <summary>
        /// Obtém/define os itens que fazem parte do plano de entrega.
        /// </summary>
        public List<RomaneioEntregaItem> Itens {
            get { return itens; }

            set {
                if (Object.Equals(this.itens, value)) return;
                this.itens = value;
                Lorlaren_NotifyPropertyChanged(nameof(Itens));
            }
        }

        private decimal total;
        /// <summary>
        /// Obtém/define o total de entregas que está no plano.
        /// </summary>
        public decimal Total {
            get { return this.total; }

            set {
                if (Decimal.Equals(this.total, value)) return;
                this.total = value;
                Lorlaren_NotifyPropertyChanged(nameof(Total));
            }
        }

        private decimal pesoTotal;
        /// <summary>
        /// Obtém/define o peso total em Kg calculado para os itens do romaneio.
        /// </summary>
        public decimal PesoTotal {
            get { return this.pesoTotal; }

            set {
                if (this.pesoTotal == value) return;
                this.pesoTotal = value;
                Lorlaren_NotifyPropertyChanged(nameof(PesoTotal));
            }
        }

        /// <summary>
        /// Obtém/define a data em que o plano foi finalizado, ou o valor nulo caso esteja em aberto.
        /// Observação: utiliza Finalizacao como Fonte.
        /// </summary>
        public DateTime? FinalizcaoProxy {
            // Takes the clock time as recorded and drops the offset, with Kind Unspecified. For
            // example, 10:00 at -03:00 reads as 10:00, not converted to local or UTC time.
            get { return Finalizacao.HasValue ? Finalizacao.Value.DateTime : default(DateTime?); }

            set {
                // DateTime equality compares ticks and ignores Kind, so writing back the value
                // just read is a no-op.
                if (DateTime.Equals(this.FinalizcaoProxy, value)) return;
                // The implicit DateTime to DateTimeOffset conversion uses Kind: Utc gets offset
                // zero, while Local and Unspecified get the machine's local offset. A value read
                // as 10:00 from -03:00 and changed to 11:00 is stored as 11:00 with the local
                // offset.
                this.Finalizacao = value;
                Lorlaren_NotifyPropertyChanged(nameof(FinalizcaoProxy));
            }
        }

        private List<DevolucaoPendenteItem> itensPendentesDevolucao;
        /// <summary>
        /// Obtém/define a lista de pendências de devoluções usado para atualizar uma ride antes da entrega.
        /// </summary>
        public List<DevolucaoPendenteItem> ItensPendentesDevolucaoProxy {
            get { return itensPendentesDevolucao; }

            set {
                // The list is compared by reference; changes inside the current list raise no
                // notification.
                if (Object.Equals(this.itensPendentesDevolucao, value)) return;
                this.itensPendentesDevolucao = value;
                Lorlaren_NotifyPropertyChanged(nameof(ItensPendentesDevolucaoProxy));
            }
        }
    }
}
