namespace Lorlaren.Core.Model
{
    /// <summary>
    /// Configurações
    /// </summary>
    public sealed class ConfiguracaoDfe : ModelBase
    {
        /// <summary>
        /// Natureza da operação padrão
        /// </summary>
        private NaturezaOperacao naturezaOperacaoVenda;
        /// <summary>
        /// Natureza da operação das compras
        /// </summary>
        private NaturezaOperacao naturezaOperacaoCompra;
        /// <summary>
        /// Natureza da operação das transferências de estoque entre filiais
        /// </summary>
        private NaturezaOperacao naturezaOperacaoTransferencia;
        /// <summary>
        /// Natureza da operação das devoluções de venda
        /// </summary>
        private NaturezaOperacao naturezaOperacaoDevolucao;
        /// <summary>
        /// Determina se é para informar o responsável técnico nos arquivos de exportação do dfe
        /// </summary>
        private bool informarResponsavelTecnico;
        /// <summary>
        /// Determina se as notas são compactadas ou não
        /// </summary>
        private bool isDfeCompactado;
        /// <summary>
        /// Determina se é para informar o icms efetivo ao emitir um dfe
        /// </summary>
        private bool informarIcmsEfetivo;

        /// <summary>
        /// This is initialized on the field, not through the setter, so no change is raised for
        /// this default.
        /// </summary>
        private DfeModalidadeFrete modalidadeFretePadrao = DfeModalidadeFrete.RemententeFOB;

        /// <summary>
        /// Defaults to true on the field, so duplicates are generated unless this is turned off,
        /// and no notification is raised for the initial value.
        /// </summary>
        private bool isDuplicataVendaNfe = true;
        /// <summary>
        /// The four natures of operation start null here. Configuracao fills them with empty
        /// instances, but a ConfiguracaoDfe built elsewhere keeps them null until assigned.
        /// </summary>
        public NaturezaOperacao NaturezaOperacaoVenda
        {
            get => naturezaOperacaoVenda;
            set
            {
                // object.Equals treats the same reference or two nulls as no change; otherwise
                // NaturezaOperacao's own Equals decides, and an equal instance is discarded.
                if (Equals(naturezaOperacaoVenda, value))
                {
                    return;
                }
                naturezaOperacaoVenda = value;
                // nameof keeps the notified name tied to the property, so a rename cannot leave
                // listeners waiting on a stale name.
                Lorlaren_NotifyPropertyChanged(nameof(NaturezaOperacaoVenda));
            }
        }

        public NaturezaOperacao NaturezaOperacaoCompra
        {
            get => naturezaOperacaoCompra;
            set
            {
                if (Equals(naturezaOperacaoCompra, value))
                {
                    return;
                }

                naturezaOperacaoCompra = value;
                Lorlaren_NotifyPropertyChanged(nameof(NaturezaOperacaoCompra));
            }
        }

        public NaturezaOperacao NaturezaOperacaoTransferencia
        {
            get => naturezaOperacaoTransferencia;
            set
            {
                if (Equals(naturezaOperacaoTransferencia, value))
                {
                    return;
                }

                naturezaOperacaoTransferencia = value;
                Lorlaren_NotifyPropertyChanged(nameof(NaturezaOperacaoTransferencia));
            }
        }

        public NaturezaOperacao NaturezaOperacaoDevolucao
        {
            get => naturezaOperacaoDevolucao;
            set
            {
                if (Equals(naturezaOperacaoDevolucao, value))
                {
                    return;
                }

                naturezaOperacaoDevolucao = value;
                Lorlaren_NotifyPropertyChanged(nameof(NaturezaOperacaoDevolucao));
            }
        }

        public bool InformarResponsavelTecnico
        {
            get => informarResponsavelTecnico;
            set
            {
                if (informarResponsavelTecnico == value)
                {
                    return;
                }

                informarResponsavelTecnico = value;
                Lorlaren_NotifyPropertyChanged(nameof(InformarResponsavelTecnico));
            }
        }

        public bool IsDfeCompactado
        {
            get => isDfeCompactado;
            set
            {
                if (isDfeCompactado == value)
                {
                    return;
                }

                isDfeCompactado = value;
                Lorlaren_NotifyPropertyChanged(nameof(IsDfeCompactado));
            }
        }

        public bool InformarIcmsEfetivo
        {
            get => informarIcmsEfetivo;
            set
            {
                if (informarIcmsEfetivo == value)
                {
                    return;
                }

                informarIcmsEfetivo = value;
                Lorlaren_NotifyPropertyChanged(nameof(InformarIcmsEfetivo));
            }
        }

        /// <summary>
        /// Determina a modalidade do frete. Esta informação é 
        /// utilizada na nota fiscal de saída quando o frete é 
        /// considerado como CIF
        /// </summary>
        public DfeModalidadeFrete ModalidadeFretePadrao
        {
            get => modalidadeFretePadrao;
            set
            {
                // Enum values are compared directly, so reassigning the current mode raises
                // nothing.
                if(modalidadeFretePadrao == value)
                {
                    return;
                }

                modalidadeFretePadrao = value;
                Lorlaren_NotifyPropertyChanged(nameof(ModalidadeFretePadrao));
            }
        }

        /// <summary>
        /// Determina se é para gerar as duplicatas
        /// de uma venda ao emitir uma nota fical
        /// </summary>
        public bool IsDuplicataVendaNfe
        {
            get => isDuplicataVendaNfe;
            set
            {
                if(isDuplicataVendaNfe == value)
                {
                    return;
                }

                isDuplicataVendaNfe = value;
                Lorlaren_NotifyPropertyChanged(nameof(IsDuplicataVendaNfe));
            }
        }


        /// <summary>
        /// Does nothing. Defaults come from the field initializers, and the other three booleans
        /// start false.
        /// </summary>
        public ConfiguracaoDfe()
        {
        }
    }
}
