using System.ComponentModel;

namespace Lorlaren.Core.Model
{
    /// <summary>
    /// Freight mode of a DF-e (modFrete); each value is the layout's code.
    /// </summary>
    public enum DfeModalidadeFrete
    {
        [Description("0 - Por conta do remetente (CIF)")]
        RemententeCIF = 0,
        [Description("1 - Por conta do destinatário (FOB)")]
        DestinatarioFOB = 1,
        [Description("2 - Por conta de terceiros")]
        TerceirosCIF = 2,
        [Description("3 - Transporte próprio por conta do remetente")]
        RemententeFOB = 3,
        [Description("4 - Transporte próprio por conta do destinatário")]
        DestinatarioCIF = 4,
        [Description("9 - Sem ocorrência de transporte")]
        SemOcorrenciaTransporte = 9
    }

    /// <summary>
    /// Emission mode of a DF-e (tpEmis); each value is the layout's code.
    /// </summary>
    public enum DfeTipoEmissao
    {
        [Description("1 - Normal")]
        Normal = 1,
        [Description("2 - Contingência FS-IA")]
        FSIA = 2,
        [Description("3 - Contingência SCAN")]
        CONTINGENCIA = 3,
        [Description("4 - Contingência EPEC")]
        DPEC = 4,
        [Description("5 - Contingência FS-DA")]
        FSDA = 5,
        [Description("6 - Contingência SVC-AN")]
        SVCAN = 6,
        [Description("7 - Contingência SVC-RS")]
        SVCRS = 7,
        [Description("9 - Contingência off-line")]
        OFFLINE = 9
    }

    /// <summary>
    /// Origin of the goods (orig); each value is the layout's code.
    /// </summary>
    public enum OrigemMercadoriaNF
    {
        [Description("0 - Nacional")]
        Nacional = 0,
        [Description("1 - Estrangeira - Importação direta")]
        EstrangeiraImportacaoDireta = 1,
        [Description("2 - Estrangeira - Adquirida no mercado interno")]
        EstrangeiraAdquiridaMercadoInterno = 2,
        [Description("3 - Nacional, conteúdo de importação superior a 40%")]
        NacionalConteudoImportacaoSuperior40 = 3,
        [Description("4 - Nacional, processos produtivos básicos")]
        NacionalProcessosBasicos = 4,
        [Description("5 - Nacional, conteúdo de importação inferior ou igual a 40%")]
        NacionalConteudoImportacaoInferior40 = 5,
        [Description("6 - Estrangeira - Importação direta, sem similar nacional")]
        EstrangeiraImportacaoDiretaSemSimilar = 6,
        [Description("7 - Estrangeira - Adquirida no mercado interno, sem similar nacional")]
        EstrangeiraAdquiridaMercadoInternoSemSimilar = 7,
        [Description("8 - Nacional, conteúdo de importação superior a 70%")]
        NacionalConteudoImportacaoSuperior70 = 8
    }

    /// <summary>
    /// Way of the international transport of an import (tpViaTransp); each value is the layout's code.
    /// </summary>
    public enum DfeTipoTransporteInternacional
    {
        [Description("1 - Marítima")]
        Maritima = 1,
        [Description("2 - Fluvial")]
        Fluvial = 2,
        [Description("3 - Lacustre")]
        Lacustre = 3,
        [Description("4 - Aérea")]
        Aerea = 4,
        [Description("5 - Postal")]
        Postal = 5,
        [Description("6 - Ferroviária")]
        Ferroviaria = 6,
        [Description("7 - Rodoviária")]
        Rodoviaria = 7,
        [Description("8 - Conduto / Rede de transmissão")]
        CondutoRedeTransmissao = 8,
        [Description("9 - Meios próprios")]
        MeiosProprios = 9,
        [Description("10 - Entrada / Saída ficta")]
        EntradaSaidaFicta = 10,
        [Description("11 - Courier")]
        Courier = 11,
        [Description("12 - Em mãos (Handcarry)")]
        Handcarry = 12
    }

    /// <summary>
    /// Who pays the freight of a transport document (IND_FRT of the SPED registers).
    /// </summary>
    public enum ConhecimentoTipo
    {
        [Description("1 - Por conta do destinatário (FOB)")]
        ContaDestinatario = 1,
        [Description("9 - Outros")]
        Outros = 9
    }
}
