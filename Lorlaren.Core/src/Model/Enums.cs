/*
 * Defines the integer-backed enumerations the model uses for statuses, kinds, fiscal codes and
 * filter choices, grouped into regions by business area. None of them holds logic: each member is
 * a named integer. Many members carry a System.ComponentModel DescriptionAttribute with an
 * accented Portuguese label that differs from the identifier, while members without one have no
 * label attached. Explicit and implicit numbering are mixed, so a member's value comes either from
 * its assignment or from its position after the previous member. Inserting or reordering implicit
 * members changes the numbers that later members cast to. No enum is marked Flags, so gaps such as
 * 9 or 99 are separate states, not bit combinations.
 */
using System.ComponentModel;

namespace Lorlaren.Core.Model
{
    #region Uso Diversos
    /// <summary>
    /// Padrao is 0, so an unassigned TipoEndereco field reads as Padrao; Entrega has no
    /// Description, so reading a DescriptionAttribute from it yields none.
    /// </summary>
    public enum TipoEndereco
    {
        [Description("Padrão")]
        Padrao = 0,
        Entrega = 1,
        [Description("Cobrança")]
        Cobranca = 2
    }
    #endregion

    #region PessoaPreco
    /// <summary>
    /// Entrada is 0 and is therefore the default value; only Saida carries an accented label.
    /// </summary>
    public enum EntradaSaida
    {
        Entrada = 0,
        [Description("Saída")]
        Saida = 1
    }
    /// <summary>
    /// Neither member carries a Description, so the identifier is the only text attached to either
    /// value.
    /// </summary>
    public enum MarcaTinta
    {
        SherwinWilliams = 0,
        Maestria = 1
    }

    #endregion

    #region Notificacao
    /// <summary>
    /// Nao is 0 and Sim is 1, so default(SimNao) is Nao and (SimNao)1 is Sim.
    /// </summary>
    public enum SimNao
    {
        [Description("Não")]
        Nao = 0,
        Sim = 1
    }

    public enum NotificacaoTipo
    {
        [Description("Liberação")]
        Liberacao = 0,
        [Description("Notificação")]
        Notificacao = 1,
    }

    /// <summary>
    /// The values run contiguously from 0 to 4; appending a member as 5 leaves every existing
    /// number unchanged.
    /// </summary>
    public enum NotificacaoHistoricoTipo
    {
        Ignorado = 0,
        Cancelado = 1,
        Lido = 2,
        Liberado = 3,
        Bloqueado = 4,
    }

    /// <summary>
    /// Numbering is implicit: Pendente is 0 and Concluida is 1, so a member inserted between them
    /// would move Concluida to 2.
    /// </summary>
    public enum StatusNotificacao
    {
        Pendente,
        Concluida

    }

    #endregion

    #region Pessoa
    /// <summary>
    /// Inativo is 0 and Ativo is 1 by position, then Bloqueado jumps to 9; a member added after
    /// Bloqueado without a value would get 10.
    /// </summary>
    public enum StatusPessoa
    {
        Inativo,
        Ativo,
        Bloqueado = 9,
    }

    public enum TipoPessoa
    {
        [Description("Física")]
        Fisica = 0,
        [Description("Jurídica")]
        Juridica = 1,
    }

    /// <summary>
    /// The gap leaves 2 to 8 unnamed: a cast such as (Lgpd)5 still succeeds, but Enum.IsDefined
    /// returns false for it.
    /// </summary>
    public enum Lgpd
    {
        [Description("Não Emitido")]
        NaoEmitido = 0,
        Assinado = 1,
        Recusado = 9
    }

    #endregion

    #region Produto
    /// <summary>
    /// ForaLinha takes 2 from its position after Ativo, while Suspenso is fixed at 9; a member
    /// inserted before ForaLinha would push it to 3.
    /// </summary>
    public enum StatusProduto
    {
        Inativo,
        Ativo,
        [Description("Fora de Linha")]
        ForaLinha,
        Suspenso = 9
    }

    /// <summary>
    /// Implicit numbering gives Nao 0, SimBase 1, SimCorante 2 and SimTinta 3; each label spells
    /// out the variant.
    /// </summary>
    public enum ProdutoTipoSherwinWilliams
    {
        [Description("Não")]
        Nao,
        [Description("Sim, BASE")]
        SimBase,
        [Description("Sim, CORANTE")]
        SimCorante,
        [Description("Sim, TINTA")]
        SimTinta,
    }

    /// <summary>
    /// Values are explicit from 0 to 5, so reordering these lines does not change any number.
    /// </summary>
    public enum TipoProduto
    {
        [Description("Produto")]
        Produto = 0,
        [Description("Serviço")]
        Servico = 1,
        [Description("Intermediário")]
        Intermediario = 2,
        [Description("Uso e consumo")]
        UsoConsumo = 3,
        [Description("Matéria prima")]
        MateriaPrima = 4,
        [Description("Embalagem")]
        Embalagem = 5
    }
    #endregion

    #region Orcamento
    /// <summary>
    /// Implicit positions give EmAndamento 0, Duplicado 1, Perdido 2 and Fechado 3, so the
    /// declaration order is the numeric order.
    /// </summary>
    public enum StatusOrcamento
    {
        [Description("Em andamento")]
        EmAndamento,
        [Description("Duplicado")]
        Duplicado,
        [Description("Perdido")]
        Perdido,
        [Description("Fechado")]
        Fechado
    }
    #endregion

    #region Venda
    /// <summary>
    /// Only CustoMedio carries a Description; the other three members have no label attached.
    /// </summary>
    public enum InventarioTipoValor
    {
        Custo = 0,
        [Description("Custo Médio")]
        CustoMedio = 1,
        Venda = 2,
        Sped = 3,
    }

    /// <summary>
    /// Valor is 0 and is the default, so an unset freight type reads as Valor rather than
    /// Porcentagem.
    /// </summary>
    public enum TipoFreteProduto
    {
        Valor = 0,
        Porcentagem = 1
    }
    /// <summary>
    /// Values 2 to 7 are unnamed, so comparisons by number place Expirado (8) and Cancelado (9)
    /// after both Pendente and Faturado.
    /// </summary>
    public enum StatusVenda
    {
        [Description("Pendênte")]
        Pendente = 0,
        [Description("Faturado")]
        Faturado = 1,

        [Description("Expirado")]
        Expirado = 8,
        [Description("Cancelado")]
        Cancelado = 9
    }

    /// <summary>
    /// Uses explicit 0, 1 and 9; StatusDevolucao reaches the same numbers implicitly for its first
    /// two members, but the two types still need a cast to be compared.
    /// </summary>
    public enum StatusBonificacao
    {
        Pendente = 0,
        Finalizado = 1,
        Cancelado = 9
    }


    /// <summary>
    /// Pendente is 0 and Finalizado 1 by position, with Cancelado fixed at 9.
    /// </summary>
    public enum StatusDevolucao
    {
        Pendente,
        Finalizado,
        Cancelado = 9
    }

    /// <summary>
    /// Cancelamento is 0 and Devolucao is 1 by position.
    /// </summary>
    public enum TipoDevolucaoItem
    {
        Cancelamento,
        [Description("Devolução")]
        Devolucao
    }

    /// <summary>
    /// Implicit numbering gives AvariaProprio 0, Falta 1, NaoEntregue 2 and AvariaTerceiro 3.
    /// </summary>
    public enum OcorrenciaTipo
    {
        [Description("Avaria Própria")]
        AvariaProprio,
        Falta,
        [Description("Não Entregue")]
        NaoEntregue,
        [Description("Avaria Terceiros")]
        AvariaTerceiro
    }

    /// <summary>
    /// Aberto 0, Atendido 1 and Finalizado 2 come from position, and Cancelado is fixed at 9.
    /// </summary>
    public enum OcorrenciaStatus
    {
        Aberto,
        Atendido,
        Finalizado,
        Cancelado = 9
    }

    /// <summary>
    /// Programado through EmTransito take 0 to 3 by position and Finalizado is fixed at 9;
    /// inserting a member before EmTransito would move it to 4.
    /// </summary>
    public enum RomaneioStatus
    {
        Programado,
        Fechado,
        Faturado,
        EmTransito,
        Finalizado = 9
    }

    /// <summary>
    /// Orcamento is 0, so an unset TipoVenda reads as Orcamento; Venda is 1.
    /// </summary>
    public enum TipoVenda
    {
        [Description("Orçamento")]
        Orcamento,
        Venda
    }

    #endregion

    #region DFe Estados
    /// <summary>
    /// Each value is a fixed two-digit code rather than a position: (int)UnidadeFederativa.SP is 35
    /// and (UnidadeFederativa)35 is SP. Members are declared alphabetically, yet Enum.GetValues
    /// returns them sorted by value, starting with RO (11) and ending with EX (99).
    /// </summary>
    public enum UnidadeFederativa
    {
        AC = 12,
        AL = 27,
        AP = 16,
        AM = 13,
        BA = 29,
        CE = 23,
        DF = 53,
        ES = 32,
        GO = 52,
        MA = 21,
        MT = 51,
        MS = 50,
        MG = 31,
        PA = 15,
        PB = 25,
        PR = 41,
        PE = 26,
        PI = 22,
        RJ = 33,
        RN = 24,
        RS = 43,
        RO = 11,
        RR = 14,
        SC = 42,
        SP = 35,
        SE = 28,
        TO = 17,
        EX = 99
    }
    #endregion

    #region CupomFiscal Estados

    /// <summary>
    /// Only 65 and 59 are named, so default(ModeloCupomFiscal), which is 0, is neither member.
    /// </summary>
    public enum ModeloCupomFiscal
    {
        NFCe = 65,
        Sat = 59
    }

    #endregion

    #region TabelaPreco
    /// <summary>
    /// Implicit numbering gives PeriodicidadeVenda 0 through QuantidadeCompra 3, in declaration
    /// order.
    /// </summary>
    public enum TipoOrdenacaoEstatisticaVendaXMeses
    {
        [Description("Periodicidade de Venda")]
        PeriodicidadeVenda,
        [Description("Quantidade Vendida")]
        QuantidadeVendida,
        [Description("Nome do Produto")]
        NomeProduto,
        [Description("Quantidade para Compra")]
        QuantidadeCompra
    }
    #endregion

    #region SAC

    /// <summary>
    /// Falta is 0 here, while OcorrenciaTipo.Falta is 1, so converting between the two by number
    /// does not map Falta to Falta.
    /// </summary>
    public enum OcorrenciaAmostraTipo
    {
        Falta,
        Avaria
    }

    /// <summary>
    /// Explicit 0, 1 and 9 leave 2 to 8 unnamed.
    /// </summary>
    public enum OcorrenciaAmostraStatus
    {
        Aberto = 0,
        Resolvido = 1,
        Cancelado = 9
    }

    /// <summary>
    /// Explicit values run from 0 to 3; Credito and Perda carry no label.
    /// </summary>
    public enum SacFormaAtendimento
    {
        [Description("Reposição")]
        Reposicao = 0,
        Credito = 1,
        Perda = 2,
        [Description("Improcedente")]
        Improcedente = 3,
    }

    /// <summary>
    /// Assistencia is 0 and is the default value.
    /// </summary>
    public enum SacTipo
    {
        Assistencia = 0,
        Troca = 1
    }

    /// <summary>
    /// Pendente, Atendido and Concluido run from 0 to 2 and Cancelado is fixed at 9.
    /// </summary>
    public enum SacStatus
    {
        Pendente = 0,
        Atendido = 1,
        [Description("Concluído")]
        Concluido = 2,
        Cancelado = 9
    }

    #endregion

    #region Caixa - Conta/Movimentação

    /// <summary>
    /// Caixa is 0, so an unset account type reads as Caixa.
    /// </summary>
    public enum TipoConta
    {
        [Description("Caixa")]
        Caixa = 0,
        [Description("Conta Bancária")]
        ContaBancaria = 1
    }

    /// <summary>
    /// Numbering starts at 1, so default(TipoMovimentacaoConta) is 0, which matches no member.
    /// </summary>
    public enum TipoMovimentacaoConta
    {
        Normal = 1,
        Desconto = 2
    }

    #endregion

    #region Transferência

    /// <summary>
    /// Uses the same 0, 1 and 9 pattern as the other pending, finished and cancelled status enums.
    /// </summary>
    public enum TransferenciaStatus
    {
        Pendente = 0,
        Finalizado = 1,
        Cancelado = 9
    }

    #endregion

    #region Contagem/Inventário

    /// <summary>
    /// Pendente 0, Processado 1 and Cancelado 9 are all explicit.
    /// </summary>
    public enum StatusContagem
    {
        [Description("Pendênte")]
        Pendente = 0,
        [Description("Processado")]
        Processado = 1,
        [Description("Cancelado")]
        Cancelado = 9
    }

    #endregion

    #region Financeiro

    /// <summary>
    /// Only Agua is explicit at 0; the rest follow by position, so NotaServico is 4.
    /// </summary>
    public enum TipoGrupoDespesa
    {
        [Description("Água")]
        Agua = 0,
        [Description("Energia Elétrica")]
        EnergiaEletrica,
        [Description("Telecomunicação")]
        Telecomunicacao,
        [Description("Impostos")]
        Imposto,
        [Description("Nota fiscal de Serviço")]
        NotaServico
    }
    #endregion

    #region ContasReceberOuPagar OriGem

    /// <summary>
    /// ContasReceber is 0 and is therefore the default.
    /// </summary>
    public enum FaturaTipo
    {
        [Description("Contas a Receber")]
        ContasReceber = 0,
        [Description("Contas a Pagar")]
        ContasPagar = 1
    }
    #endregion

    #region Aplicação
    /// <summary>
    /// Values run from 1 to 18, and each label begins with the same number in two digits, so 5 is
    /// "05 - ...". Changing a value also requires changing its label prefix. The default of 0
    /// matches no member.
    /// </summary>
    public enum TabelaDespesaSped
    {
        [Description("01 - Aquisição de bens para revenda")]
        AquisicaoRevenda = 1,
        [Description("02 - Aquisição de bens utilizados como insumo")]
        AquisicaoConsumo = 2,
        [Description("03 - Aquisição de serviços utilizados como insumo")]
        AquisicaoInsumo = 3,
        [Description("04 - Energia elétrica e térmica, inclusive sob a forma de vapor")]
        EnergiaEletrica = 4,
        [Description("05 - Aluguéis de prédios")]
        AluguelPredio = 5,
        [Description("06 - Aluguéis de máquinas e equipamentos")]
        AluguelMaquina = 6,
        [Description("07 - Armazenagem de mercadoria e frete na operação de venda")]
        ArmazenagemFrete = 7,
        [Description("08 - Contraprestações de arrendamento mercantil")]
        ContraprestacoesArrendamento = 8,
        [Description("09 - Máquinas, equipamentos e outros bens incorporados ao ativo imobilizado (crédito sobre encargos de depreciação).")]
        MaquinaDepreciacao = 9,
        [Description("10 - Máquinas, equipamentos e outros bens incorporados ao ativo imobilizado (crédito com base no valor de aquisição).")]
        MaquinaAquisicao = 10,
        [Description("11 - Amortização e Depreciação de edificações e benfeitorias em imóveis")]
        AmotizacaoDepreciacao = 11,
        [Description("12 - Devolução de Vendas Sujeitas à Incidência Não-Cumulativa")]
        DevolucaoVendaNaoCumulativa = 12,
        [Description("13 - Outras Operações com Direito a Crédito (inclusive os créditos presumidos sobre receitas)")]
        OutrasCredito = 13,
        [Description("14 - Atividade de Transporte de Cargas – Subcontratação")]
        TransporteSubcontratacao = 14,
        [Description("15 - Atividade Imobiliária – Custo Incorrido de Unidade Imobiliária")]
        ImobiliariaIncorrido = 15,
        [Description("16 - Atividade Imobiliária – Custo Orçado de unidade não concluída")]
        ImobiliariaOrcado = 16,
        [Description("17 - Atividade de Prestação de Serviços de Limpeza, Conservação e Manutenção – vale-transporte, vale-refeição ou vale-alimentação, fardamento ou uniforme.")]
        ServicoLimpeza = 17,
        [Description("18 - Estoque de abertura de bens")]
        AberturaBens = 18
    }
    #endregion

    #region CPS - Configuração

    /// <summary>
    /// All members are implicit, from Administrativo at 0 to ComercialVenda at 7; inserting one in
    /// the middle renumbers every member after it.
    /// </summary>
    public enum Modulo
    {
        Administrativo,
        [Description("Comercial - Compras")]
        ComercialCompra,
        Financeiro,
        Fiscal,
        [Description("Gerencial")]
        Gerencial,
        [Description("Configuração")]
        Configuracao,
        Estoque,
        [Description("Comercial - Vendas")]
        ComercialVenda
    }

    /// <summary>
    /// Numbering starts at 1, so 0 is unnamed.
    /// </summary>
    public enum TipoCertificadoDigital
    {
        [Description("A1 - Arquivo (Array de Bytes)")]
        A1ArrayBytes = 1,
        [Description("A3 - Cartão ou token")]
        A3 = 2
    }

    /// <summary>
    /// SpedFiscal is 0 and SpedContribuicoes is 1.
    /// </summary>
    public enum TipoEscrituracao
    {
        [Description("EFD Icms/Ipi")]
        SpedFiscal = 0,
        [Description("EFD Pis/Cofins")]
        SpedContribuicoes = 1
    }

    /// <summary>
    /// The values are 1 and 2, so the default of 0 matches neither.
    /// </summary>
    public enum SpedTipoContribuicao
    {
        [Description("Apuração da Contribuição Exclusivamente a Alíquota Básica")]
        AliquotaBasica = 1,
        [Description("Apuração da Contribuição a Alíquotas Específicas(Diferenciadas e / ou por Unidade de Medida de Produto)")]
        AliquotaEspecifica = 2
    }

    /// <summary>
    /// IndustrialOuEquiparado is 0 and is the default.
    /// </summary>
    public enum SpedAtividade
    {
        [Description("Industrial ou Equiparado")]
        IndustrialOuEquiparado = 0,
        Outros = 1
    }

    /// <summary>
    /// Sintetica is 0 and Analitica is 1.
    /// </summary>
    public enum SpedContaAnaliticaIndicador
    {
        [Description("Sintética")]
        Sintetica = 0,
        [Description("Analítica")]
        Analitica = 1
    }

    /// <summary>
    /// ContasAtivo through ContasCompensacao run from 1 to 5 and Outras is fixed at 9; 0 is
    /// unnamed.
    /// </summary>
    public enum SpedContaAnaliticaNatureza
    {
        [Description("Contas de ativo")]
        ContasAtivo = 1,
        [Description("Contas de passivo")]
        ContasPassivo = 2,
        [Description("Patrimônio líquido")]
        PatrimonioLiquido = 3,
        [Description("Contas de resultado")]
        ContasResultado = 4,
        [Description("Contas de compensação")]
        ContasCompensacao = 5,
        Outras = 9,
    }

    /// <summary>
    /// The values 1, 2 and 9 are not contiguous, and 0 is unnamed.
    /// </summary>
    public enum SpedRegime
    {
        [Description("Regime de Caixa – Escrituração consolidada (Registro F500)")]
        RegimeCaixa = 1,
        [Description("Regime de Competência - Escrituração consolidada(Registro F550);")]
        RegimeCompetenciaConsolidado = 2,
        [Description("– Regime de Competência - Escrituração detalhada, com base nos registros dos Blocos A, C, D e F")]
        RegimeCompetenciaDetalhado = 9
    }

    /// <summary>
    /// Values run from 1 to 3, and 0 is unnamed.
    /// </summary>
    public enum SpedIncidencia
    {
        [Description("Escrituração de operações com incidência exclusivamente no regime não - cumulativo;")]
        NaoCumulativo = 1,
        [Description("Escrituração de operações com incidência exclusivamente no regime cumulativo;")]
        Cumulativo = 2,
        [Description("Escrituração de operações com incidência nos regimes não - cumulativo e cumulativo.")]
        CumulativoNaoCumulativo = 3
    }

    /// <summary>
    /// The values are 1 and 2, with no member at 0.
    /// </summary>
    public enum SpedApropriacaoCredito
    {
        [Description("Método de Apropriação Direta")]
        ApropriacaoDireta = 1,
        [Description("Método de Rateio Proporcional (Receita Bruta)")]
        RateioProporcional = 2
    }

    /// <summary>
    /// A, B and C map to 0, 1 and 2, and none carries a label.
    /// </summary>
    public enum SpedPerfil
    {
        A = 0,
        B = 1,
        C = 2
    }

    /// <summary>
    /// The Cst members here are shifted by one from SpedEquivalenciaTipo because Cfop takes 0:
    /// CstIcms is 1 here but 0 there.
    /// </summary>
    public enum SpedConversaoTipo
    {
        [Description("CFOP")]
        Cfop = 0,
        [Description("ICMS Cst")]
        CstIcms = 1,
        [Description("PIS Cst")]
        CstPis = 2,
        [Description("COFINS Cst")]
        CstCofins = 3,
        [Description("IPI Cst")]
        CstIpi = 4
    }

    /// <summary>
    /// Same Cst members as SpedConversaoTipo without Cfop, so each value is one lower than its
    /// namesake there.
    /// </summary>
    public enum SpedEquivalenciaTipo
    {
        [Description("ICMS Cst")]
        CstIcms = 0,
        [Description("PIS Cst")]
        CstPis = 1,
        [Description("COFINS Cst")]
        CstCofins = 2,
        [Description("IPI Cst")]
        CstIpi = 3
    }

    /// <summary>
    /// SimplesNacional is 0 and is the default.
    /// </summary>
    public enum RegimeTributario
    {
        [Description("Simples Nacional")]
        SimplesNacional = 0,
        [Description("Lucro Presumido")]
        LucroPresumido = 1,
        [Description("Lucro Real")]
        LucroReal = 2
    }

    #endregion

    #region Devolucao/Bonificacao Fornecedor
    /// <summary>
    /// Pendente 0 and Finalizado 1 come from position, and Cancelado is fixed at 9.
    /// </summary>
    public enum StatusDevolucaoFornecedor
    {
        [Description("Pendente")]
        Pendente,
        [Description("Finalizado")]
        Finalizado,
        [Description("Cancelado")]
        Cancelado = 9
    }

    /// <summary>
    /// DevolucaoFinanceira is 0 and TrocaNovosProdutos is 1 by position.
    /// </summary>
    public enum TipoItemDevolucaoFornecedor
    {
        [Description("Devolução Financeira")]
        DevolucaoFinanceira,
        [Description("Troca por Novos Produtos")]
        TrocaNovosProdutos
    }


    #endregion

    #region Cheque
    /// <summary>
    /// Values 0, 1, 2, 9 and 99 leave wide unnamed gaps; comparisons by number place Inutilizado
    /// after every other state.
    /// </summary>
    public enum StatusCheque
    {
        Aberto = 0,
        Baixado = 1,
        Compensado = 2,
        Devolvido = 9,
        Inutilizado = 99
    }
    #endregion

    #region Nfe Veiculo
    /// <summary>
    /// Numbering starts at 1, so 0 is unnamed.
    /// </summary>
    public enum VeiculoRodado
    {
        [Description("Truck")]
        Truck = 1,
        [Description("Toco")]
        Toco = 2,
        [Description("Cavalo Mecânico")]
        CavaloMecanico = 3,
        [Description("VAN")]
        Van = 4,
        [Description("Utilitário")]
        Utilitario = 5,
        [Description("Outros")]
        Outros = 6
    }

    /// <summary>
    /// NaoAplicavel is 0, so an unset body type reads as NaoAplicavel. The member Sider carries the
    /// label "Slider", so the identifier and the displayed text differ.
    /// </summary>
    public enum VeiculoCarroceria
    {
        [Description("Não aplicável")]
        NaoAplicavel = 0,
        [Description("Aberta")]
        Aberta = 1,
        [Description("Fechada/Baú")]
        Fechada = 2,
        [Description("Granelera")]
        Granelera = 3,
        [Description("Porta Container")]
        PortaContainer = 4,
        [Description("Slider")]
        Sider = 5
    }

    #endregion

    #region Dfe veiculo

    /// <summary>
    /// Outros is 0 and is the default; the others run from 1 to 3.
    /// </summary>
    public enum DfeVeiculoTipoOperacao
    {
        [Description("Outros")]
        Outros = 0,
        [Description("Venda Concessionária")]
        VendaConcessionaria = 1,
        [Description("Faturamento direto para consumidor final")]
        FaturamentodiretoparaconsumidorFinal = 2,
        [Description("Venda direta para grandes consumidores")]
        VendaDiretaParaGrandesConsumidores = 3
    }
    /// <summary>
    /// Nenhuma is 0 and Outras is fixed at 9, which leaves 5 to 8 unnamed.
    /// </summary>
    public enum DfeVeiculoTipoRestricao
    {
        Nenhuma = 0,
        [Description("Alienação Fiduciária")]
        AlienacaoFiduciaria = 1,
        [Description("Arredondamento mercantil")]
        ArrendamentoMercantil = 2,
        [Description("Reserva de domínio")]
        ReservaDeDominio = 3,
        [Description("Penhor de veículos")]
        PenhorDeVeiculos = 4,
        [Description("Outras")]
        Outras = 9
    }

    #endregion

    #region Fatura
    /// <summary>
    /// Identifiers and labels differ: ContaMovimentacao is labelled "Dinheiro" and
    /// AdquirenteMovimentacao "Cartão", so code refers to the identifier while the label is the
    /// displayed text.
    /// </summary>
    public enum FaturaBaixaTipoMovimentacao
    {
        [Description("Dinheiro")]
        ContaMovimentacao = 0,
        [Description("Cartão")]
        AdquirenteMovimentacao = 1,
        [Description("Cheque")]
        Cheque = 2,
        [Description("Crédito")]
        PessoaCredito = 3
    }

    /// <summary>
    /// Nenhum is 0, so an unset filter means no date filter. Lancamento here is 2, while in
    /// TipoFiltroDataFaturaBoleto it is 0.
    /// </summary>
    public enum FaturaFiltroData
    {
        Nenhum = 0,
        Vencimento = 1,
        [Description("Lançamento")]
        Lancamento = 2,
        [Description("Data da Baixa")]
        Baixa = 3
    }

    /// <summary>
    /// Cancelado is 0, so default(FaturaStatus) is Cancelado rather than Ativo.
    /// </summary>
    public enum FaturaStatus
    {
        Cancelado = 0,
        Ativo = 1,
        Negociado = 9
    }
    #endregion

    #region Adquirente

    /// <summary>
    /// Credito is 0 and Debito is 1.
    /// </summary>
    public enum TipoMovimentacaoAdquirente
    {
        [Description("Crédito")]
        Credito = 0, 
        [Description("Débito")]
        Debito = 1
    }
    #endregion

    #region Log

    /// <summary>
    /// Values are explicit and contiguous from 0 to 32, so the next member appended would take 33
    /// without disturbing any existing number.
    /// </summary>
    public enum TipoOperacaoLog
    {
        [Description("Inclusão")]
        Inclusao = 0,
        [Description("Alteração")]
        Alteracao = 1,
        [Description("Exclusão")]
        Exclusao = 2,
        [Description("Alterar Status")]
        AlterarStatus = 3,
        [Description("Alterar data e hora da baixa")]
        AlterarDataHoraBaixa = 4,
        [Description("Alterar data e hora da devolução")]
        AlterarDataHoraDevolucao = 5,
        [Description("Alterar data e hora da compensação")]
        AlterarDataHoraCompensacao = 6,
        [Description("Transferir localização")]
        TransferirLocalizacao = 7,
        [Description("Alterar Conciliação")]
        AlterarConciliacao = 8,
        [Description("Linkar cheque à movimentação")]
        LinkarChequeMovimentacao = 9,
        [Description("Deslinkar cheque à movimentação")]
        DeslinkarChequeMovimentacao = 10,
        [Description("Linkar movimentação")]
        LinkarMovimentacao = 11,
        [Description("Deslinkar movimentação")]
        DeslinkarMovimentacao = 12,
        [Description("Alterar forma de cobrança")]
        AlterarFormaCobranca = 13,
        [Description("Linkar à Venda")]
        LinkarVenda = 14,
        [Description("Cancelamento de Item")]
        CancelamentoItem = 15,
        [Description("Devolução de Item")]
        DevolucaoItem = 16,
        [Description("Marcar como faturado")]
        MarcarFaturado = 17,
        [Description("Descontar fatura")]
        DescontarFatura = 18,
        [Description("Emissão de boleto")]
        EmissaoBoleto = 19,
        [Description("Alteração quantidade atendida")]
        AlterarQuantidadeAtendida = 20,
        [Description("Alteração quantidade entregue")]
        AlterarQuantidadeEntregue = 21,
        [Description("Linkar Fatura")]
        LinkarFatura = 22,
        [Description("Deslinkar item da venda")]
        DeslinkarVendaItem = 23,
        [Description("Atender encomenda")]
        AtenderEncomenda = 24,
        [Description("Alterar custo do frete")]
        AlterarCustoFrete = 25,
        [Description("Enviar e-mail")]
        EnviarEmail = 26,
        [Description("Backup do banco de dados")]
        Backup = 27,
        [Description("Entregar venda-item")]
        EntregarVendaItem = 28,
        [Description("Alterar ignorar encomenda")]
        AlterarIgnorarEncomenda = 29,
        [Description("Alterar quantidade comprada")]
        AlterarQuantidadeComprada = 30,
        [Description("Linkar Empresa Nota Romaneio Item")]
        LinkarEmpresaNotaRomaneioItem = 31,
        [Description("Consulta Automática de Boleto API")]
        ConsultaAutomaticaBoletoApi = 32,
    }
    #endregion

    #region Area de Trabalho
    /// <summary>
    /// Numbering starts at 1, so 0 is unnamed.
    /// </summary>
    public enum TipoPessoaContato
    {
        Visita = 1,
        [Description("Ligação")]
        Ligacao = 2,
        [Description("Aniversário")]
        Aniversario = 3,
        Palestra = 4,
    }
    #endregion

    #region FormaEmissao
    /// <summary>
    /// Lancamento, Vencimento and Baixa are numbered 0, 1 and 2 here but 2, 1 and 3 in
    /// FaturaFiltroData, so a numeric cast between the two maps Lancamento to Nenhum.
    /// </summary>
    public enum TipoFiltroDataFaturaBoleto
    {
        Lancamento = 0,
        Vencimento = 1,
        Baixa = 2
    }
    #endregion

    #region Bancos
    /// <summary>
    /// Cnab240 is 0 and is the default.
    /// </summary>
    public enum LayoutRemessa
    {
        [Description("Cnab 240")]
        Cnab240 = 0,
        [Description("Cnab 400")]
        Cnab400 = 1
    }

    /// <summary>
    /// Propria is 0 and is the default.
    /// </summary>
    public enum EmissaoBoleto
    {
        [Description("Própria")]
        Propria = 0,
        [Description("Banco")]
        Banco = 1,
    }
    #endregion

    #region Forma Emissão
    /// <summary>
    /// Remessa is 0 and is the default.
    /// </summary>
    public enum FormaEmissaoBoleto
    {
        [Description("Remessa")]
        Remessa = 0,
        [Description("API")]
        Api = 1
    }
    #endregion
}
