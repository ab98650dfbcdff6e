/*
 * Holds one item of a Dfe as a change-notifying model: product identification, tax groups,
 * commercial amounts and optional detail lists, plus read-only values derived from them such as
 * totals, CFOP flags and stock or purchase quantities. Every setter first compares the new value
 * with the current one and returns early when they match; otherwise it stores the value and
 * reports, through Lorlaren_NotifyPropertyChanged, the property's own name and the names of the
 * derived properties that read it. Product code and description are stored as overrides that fall
 * back to the linked Produto when empty. One constructor fills defaults and the other builds a
 * copy of an existing item.
 */
using Lorlaren.Tools;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lorlaren.Core.Model
{
    /// <summary>
    /// DfeItem
    /// </summary>
    public sealed class DfeItem : ModelBase
    {
        /// <summary>
        /// Raw override for the product code. It is written only through _ProdutoCodigo, and while
        /// Funcoes.IsNull reports it as null-like, ProdutoCodigo returns the linked Produto's Id as
        /// text instead.
        /// </summary>
        private string produtoCodigo;
        /// <summary>
        /// Raw override for the description. While Funcoes.IsNull reports it as null-like,
        /// ProdutoDescricao returns Produto.Nome instead.
        /// </summary>
        private string produtoDescricao;
        private long id;
        private Dfe dfe;
        private bool autoCalcularImpostos;
        private int numeroItem;
        private Produto produto;
        private string produtoAdicionais;
        private string cEan;
        private string ncm;
        private string cest;
        private string unidadeMedida;
        private int cfop;
        private DfeItemIcms icms;
        private DfeItemIpi ipi;
        private DfeItemPis pis;
        private DfeItemCofins cofins;
        private DfeItemIbsCbs ibsCbs;
        private DfeItemIcmsUfDest icmsUfDestino;
        private DfeItemImpostoDevol impostoDevolvido;
        private DfeItemIssqn issqn;
        private DfeItemIi ii;
        private DfeItemPisSt pisSt;
        private DfeItemCofinsSt cofinsSt;
        private decimal tributosValor;
        private decimal quantidade;
        private decimal valorUnitario;
        private decimal freteValor;
        private decimal seguroValor;
        private decimal descontoValor;
        private decimal outrasDespesasValor;
        private string compraPedidoNumero;
        private string compraPedidoItem;
        private bool indicadorEscala;
        private string cnpjFabricante;
        private string codigoBeneficio;
        private string exTIpi;
        /// <summary>
        /// NVE codes kept as a list. NveProxy exposes them as one comma-joined string, and a null
        /// list and an empty list both read there as an empty string.
        /// </summary>
        private List<string> nve;
        private string numeroFci;
        private DfeProdutoEspecifico produtoEspecifico;
        private string recopi;
        private string referenciaChaveAcesso;
        private int? referenciaNumeroItem;
        private bool isBemMovelUsado;
        /// <summary>
        /// The list and detail fields from here on start as null in the default constructor, so
        /// every derived property that reads them guards against null.
        /// </summary>
        private List<DfeItemRastro> rastro;
        private List<DfeItemImportacao> dadosImportacao;
        private List<DfeItemExportacao> dadosExportacao;
        private DfeItemCombustivel dadosCombustivel;
        private DfeItemVeiculoNovo dadosVeiculoNovo;
        private List<DfeItemMedicamento> dadosMedicamento;
        private List<DfeItemArmamento> dadosArmamento;
        private DFeItemConvertidoSped conversao;
        private DfeItemCompra dadosCompra;
        /// <summary>
        /// Stock entries. They feed QuantidadeEstoqueProxy and LotesProxy, and those two names are
        /// reported only when the whole list is replaced, not when entries are added or edited in
        /// place.
        /// </summary>
        private List<DfeItemEstoque> estoques;
        /// <summary>
        /// Purchase fulfilment entries. They feed QuantidadeCompraAtendida and
        /// HasAtendimentoParcial, which are reported only when the list reference changes.
        /// </summary>
        private List<DfeItemCompraAtendimento> dadosAtendimentos;

        /// <summary>
        /// Single write path to produtoCodigo. It reports the public ProdutoCodigo name as well,
        /// because the public getter reads this value.
        /// </summary>
        private string _ProdutoCodigo
        {
            get => produtoCodigo;
            set
            {
                // Ordinal comparison is case-sensitive and tells null from empty: "abc" versus
                // "ABC" counts as a change, and so does null versus "".
                if (string.Equals(produtoCodigo, value, StringComparison.Ordinal))
                    return;

                produtoCodigo = value;
                Lorlaren_NotifyPropertyChanged(nameof(ProdutoCodigo));
                Lorlaren_NotifyPropertyChanged(nameof(_ProdutoCodigo));
            }
        }

        /// <summary>
        /// Single write path to produtoDescricao. It also reports ProdutoDescricao, whose getter
        /// reads this value before falling back to Produto.Nome.
        /// </summary>
        private string _ProdutoDescricao
        {
            get => produtoDescricao;
            set
            {
                if (string.Equals(produtoDescricao, value, StringComparison.Ordinal))
                    return;

                produtoDescricao = value;
                Lorlaren_NotifyPropertyChanged(nameof(ProdutoDescricao));
                Lorlaren_NotifyPropertyChanged(nameof(_ProdutoDescricao));
            }
        }

        /// <summary>
        /// Sequência
        ///
        /// <para>Chave primária de DfeItem</para>
        /// </summary>
        public long Id
        {
            get => id;
            set
            {
                // The early return keeps listeners from being told about an assignment that leaves
                // the key unchanged.
                if (id == value)
                    return;

                id = value;
                Lorlaren_NotifyPropertyChanged(nameof(Id));
            }
        }

        /// <summary>
        /// DFe
        ///
        /// <para>Determina a que DFe pertence este item</para>
        /// </summary>
        public Dfe Dfe
        {
            get => dfe;
            set
            {
                // The static object.Equals returns true for the same reference or two nulls, and
                // otherwise defers to the type's own Equals. Only a change by that test reaches
                // the notification.
                if (Equals(dfe, value))
                    return;

                dfe = value;
                Lorlaren_NotifyPropertyChanged(nameof(Dfe));
            }
        }

        /// <summary>
        /// Habilitar o cálculo automático dos impostos
        /// </summary>
        public bool AutoCalcularImpostos
        {
            get => autoCalcularImpostos;
            set
            {
                if (autoCalcularImpostos == value)
                    return;

                autoCalcularImpostos = value;
                Lorlaren_NotifyPropertyChanged(nameof(AutoCalcularImpostos));
            }
        }

        /// <summary>
        /// Número do item
        ///
        /// <para>Atribuir o número de ordem do item adicionado no DFe</para>
        /// </summary>
        public int NumeroItem
        {
            get => numeroItem;
            set
            {
                if (numeroItem == value)
                    return;

                numeroItem = value;
                Lorlaren_NotifyPropertyChanged(nameof(NumeroItem));
            }
        }

        /// <summary>
        /// Produto
        ///
        /// <para>Produto vinculado a este item do DFe</para>
        /// </summary>
        public Produto Produto
        {
            get => produto;
            set
            {
                // Swapping the product changes what several derived values read, so those are
                // reported before the Produto name itself.
                if (Equals(produto, value))
                    return;

                produto = value;
                // ProdutoCodigo and ProdutoDescricao are reported because their getters fall back
                // to Produto.Id and Produto.Nome when no override is stored.
                Lorlaren_NotifyPropertyChanged(nameof(ProdutoCodigo));
                Lorlaren_NotifyPropertyChanged(nameof(ProdutoDescricao));
                // IsNcmDiferente compares Ncm with Produto.Ncm, and NaoMovimentaEstoque is true
                // when Produto.TipoProduto is Servico or UsoConsumo. Both change with the product
                // even if this item's own fields do not.
                Lorlaren_NotifyPropertyChanged(nameof(IsNcmDiferente));
                Lorlaren_NotifyPropertyChanged(nameof(NaoMovimentaEstoque));
                Lorlaren_NotifyPropertyChanged(nameof(Produto));
            }
        }

        /// <summary>
        /// Código do produto
        /// </summary>
        public string ProdutoCodigo
        {
            // Returns the stored override, or Produto.Id as text when the override is null-like.
            // When no override is set, Produto must not be null, because its Id is read directly.
            get => Funcoes.IsNull(_ProdutoCodigo) ? Produto.Id.ToString() : _ProdutoCodigo;
            set
            {
                // The comparison uses the resolved getter value, not the raw field. If the code
                // falls back to Produto.Id 15 and "15" is assigned, the setter returns early,
                // nothing is stored, and the item keeps following the product's Id.
                if (string.Equals(ProdutoCodigo, value, StringComparison.Ordinal))
                    return;

                // The value is stored through the private property, which reports the change, and
                // this setter then reports ProdutoCodigo once more.
                _ProdutoCodigo = value;
                Lorlaren_NotifyPropertyChanged(nameof(ProdutoCodigo));
            }
        }

        /// <summary>
        /// Descrição do produto ou serviço
        /// </summary>
        public string ProdutoDescricao
        {
            // Returns the stored override, or Produto.Nome when the override is null-like. The
            // fallback needs a non-null Produto.
            get => Funcoes.IsNull(_ProdutoDescricao) ? Produto.Nome : _ProdutoDescricao;
            set
            {
                // The comparison is against the resolved description, so assigning the product's
                // current Nome while no override exists stores nothing and leaves the fallback in
                // place.
                if (string.Equals(ProdutoDescricao, value, StringComparison.Ordinal))
                    return;

                _ProdutoDescricao = value;
                Lorlaren_NotifyPropertyChanged(nameof(ProdutoDescricao));
            }
        }

        /// <summary>
        /// Informações adicionais do produto
        /// </summary>
        public string ProdutoAdicionais
        {
            get => produtoAdicionais;
            set
            {
                if (string.Equals(produtoAdicionais, value, StringComparison.Ordinal))
                    return;

                produtoAdicionais = value;
                Lorlaren_NotifyPropertyChanged(nameof(ProdutoAdicionais));
            }
        }

        /// <summary>
        /// GTIN (código de barras) do produto
        /// </summary>
        public string CEan
        {
            get => cEan;
            set
            {
                if (string.Equals(cEan, value, StringComparison.Ordinal))
                    return;

                cEan = value;
                Lorlaren_NotifyPropertyChanged(nameof(CEan));
            }
        }

        /// <summary>
        /// NCM do produto
        /// </summary>
        public string Ncm
        {
            get => ncm;
            set
            {
                if (string.Equals(ncm, value, StringComparison.Ordinal))
                    return;

                ncm = value;
                // IsNcmDiferente is reported because it compares this Ncm with Produto.Ncm.
                Lorlaren_NotifyPropertyChanged(nameof(IsNcmDiferente));
                Lorlaren_NotifyPropertyChanged(nameof(Ncm));
            }
        }

        /// <summary>
        /// CEST do produto
        /// </summary>
        public string Cest
        {
            get => cest;
            set
            {
                if (string.Equals(cest, value, StringComparison.Ordinal))
                    return;

                cest = value;
                Lorlaren_NotifyPropertyChanged(nameof(Cest));
            }
        }

        /// <summary>
        /// Unidade de medida do produto
        /// </summary>
        public string UnidadeMedida
        {
            get => unidadeMedida;
            set
            {
                if (string.Equals(unidadeMedida, value, StringComparison.Ordinal))
                    return;

                unidadeMedida = value;
                Lorlaren_NotifyPropertyChanged(nameof(UnidadeMedida));
            }
        }

        /// <summary>
        /// CFOP
        ///
        /// <para>Código fiscal da operação</para>
        /// </summary>
        public int Cfop
        {
            get => cfop;
            set
            {
                // Derived CFOP values are computed from this number on every read, so only real
                // changes need to reach listeners.
                if (cfop == value)
                    return;

                cfop = value;
                // The three proxies read Cfop by range. 5102 gives Saida (at least 4000); 1102
                // gives Entrada; 3102 gives Entrada with CfopImportacaoProxy true (3000 to 3999);
                // 7101 gives Saida with CfopExportacaoProxy true (7000 to 7999); the default 0
                // gives Entrada with both flags false.
                Lorlaren_NotifyPropertyChanged(nameof(CfopTipoProxy));
                Lorlaren_NotifyPropertyChanged(nameof(CfopImportacaoProxy));
                Lorlaren_NotifyPropertyChanged(nameof(CfopExportacaoProxy));
                Lorlaren_NotifyPropertyChanged(nameof(Cfop));
            }
        }

        /// <summary>
        /// ICMS
        ///
        /// <para>Dados do Imposto sobre Circulação de Mercadorias e Serviços</para>
        /// </summary>
        public DfeItemIcms Icms
        {
            get => icms;
            set
            {
                if (Equals(icms, value))
                    return;

                icms = value;
                // Total is TotalSemImposto plus Icms.IcmsStValor, Icms.FcpStValor and Ipi.Valor,
                // and a null group counts as zero. With TotalSemImposto 23.50, ICMS-ST 2.00,
                // FCP-ST 0.40 and IPI 1.10, Total is 27.00. Only replacing the Icms or Ipi object
                // reports Total; edits inside the same object do not.
                Lorlaren_NotifyPropertyChanged(nameof(Total));
                Lorlaren_NotifyPropertyChanged(nameof(Icms));
            }
        }

        /// <summary>
        /// IPI
        ///
        /// <para>Dados do Imposto sobre Produtos Industrializados</para>
        /// </summary>
        public DfeItemIpi Ipi
        {
            get => ipi;
            set
            {
                if (Equals(ipi, value))
                    return;

                ipi = value;
                // IPI is one of the two tax groups Total adds, so replacing it reports Total.
                Lorlaren_NotifyPropertyChanged(nameof(Total));
                Lorlaren_NotifyPropertyChanged(nameof(Ipi));
            }
        }

        /// <summary>
        /// PIS
        ///
        /// <para>Dados do Programa de Integração Social</para>
        /// </summary>
        public DfeItemPis Pis
        {
            get => pis;
            set
            {
                if (Equals(pis, value))
                    return;

                // PIS is not part of Total, so only its own name is reported.
                pis = value;
                Lorlaren_NotifyPropertyChanged(nameof(Pis));
            }
        }

        /// <summary>
        /// COFINS
        ///
        /// <para>Dados do Contribuição para o Financiamento da Seguridade Social</para>
        /// <para>Imposto que tem como principal objetivo o financiamento da seguridade social (saúde, previdência e assistência social)</para>
        /// </summary>
        public DfeItemCofins Cofins
        {
            get => cofins;
            set
            {
                if (Equals(cofins, value))
                    return;

                // COFINS is also left out of Total, so Total is not reported here.
                cofins = value;
                Lorlaren_NotifyPropertyChanged(nameof(Cofins));
            }
        }

        /// <summary>
        /// IBS/CBS
        /// </summary>
        public DfeItemIbsCbs IbsCbs
        {
            get => ibsCbs;
            set
            {
                if (Equals(ibsCbs, value))
                    return;

                ibsCbs = value;
                // HasIbsCbs is only a null check on IbsCbs. Setting IbsCbs to null turns it false,
                // and the default constructor creates an instance, so a new item starts with it
                // true.
                Lorlaren_NotifyPropertyChanged(nameof(HasIbsCbs));
                Lorlaren_NotifyPropertyChanged(nameof(IbsCbs));
            }
        }

        /// <summary>
        /// ICMS (UF Destino Presenca)
        ///
        /// <para>Partilha do ICMS entre a UF de origem e destino.</para>
        /// <para>Vide informe técnico sobre o cálculo do DIFAL:</para>
        /// <para>http://www.bahia.gov.br/ssp/arquivos/File/NewsGov/2016/JANEIRO/ICMS%20DIFERENCIAL%20DE%20ALIQUOTA_ICMS%20DIFAL_TABELA%202016_REVISADO%20EM%2011-11-2015.pdf</para>
        /// </summary>
        public DfeItemIcmsUfDest IcmsUfDestino
        {
            get => icmsUfDestino;
            set
            {
                if (Equals(icmsUfDestino, value))
                    return;

                // This group and the ones after it up to CofinsSt start as null in the default
                // constructor and are reported only under their own names.
                icmsUfDestino = value;
                Lorlaren_NotifyPropertyChanged(nameof(IcmsUfDestino));
            }
        }

        /// <summary>
        /// ICMS (Imposto Devolvido)
        ///
        /// <para>Valores do IPI e ICMS que foram cobrados anteriormente pelo remetente e estão sendo devolvidos</para>
        /// </summary>
        public DfeItemImpostoDevol ImpostoDevolvido
        {
            get => impostoDevolvido;
            set
            {
                if (Equals(impostoDevolvido, value))
                    return;

                impostoDevolvido = value;
                Lorlaren_NotifyPropertyChanged(nameof(ImpostoDevolvido));
            }
        }

        /// <summary>
        /// ISSQN
        ///
        /// <para>Dados do imposto ISSQN</para>
        /// <para>Imposto sobre Serviço de Qualquer Natureza</para>
        /// </summary>
        public DfeItemIssqn Issqn
        {
            get => issqn;
            set
            {
                if (Equals(issqn, value))
                    return;

                issqn = value;
                Lorlaren_NotifyPropertyChanged(nameof(Issqn));
            }
        }

        /// <summary>
        /// II
        ///
        /// <para>Dados do imposto sobre importação</para>
        /// </summary>
        public DfeItemIi Ii
        {
            get => ii;
            set
            {
                if (Equals(ii, value))
                    return;

                ii = value;
                Lorlaren_NotifyPropertyChanged(nameof(Ii));
            }
        }

        /// <summary>
        /// PIS Substituição Tributária
        /// </summary>
        public DfeItemPisSt PisSt
        {
            get => pisSt;
            set
            {
                if (Equals(pisSt, value))
                    return;

                pisSt = value;
                Lorlaren_NotifyPropertyChanged(nameof(PisSt));
            }
        }

        /// <summary>
        /// COFINS Substituição Tributária
        /// </summary>
        public DfeItemCofinsSt CofinsSt
        {
            get => cofinsSt;
            set
            {
                if (Equals(cofinsSt, value))
                    return;

                cofinsSt = value;
                Lorlaren_NotifyPropertyChanged(nameof(CofinsSt));
            }
        }

        /// <summary>
        /// Vr. Total dos Tributos
        /// </summary>
        public decimal TributosValor
        {
            get => tributosValor;
            set
            {
                if (decimal.Equals(tributosValor, value))
                    return;

                tributosValor = value;
                Lorlaren_NotifyPropertyChanged(nameof(TributosValor));
            }
        }

        /// <summary>
        /// Quant. Comercial
        ///
        /// <para>Quantidade de movimentação do produto ou serviço</para>
        /// </summary>
        public decimal Quantidade
        {
            get => quantidade;
            set
            {
                // decimal.Equals compares numeric value and ignores scale, so assigning 2.00 when
                // 2.0 is stored counts as no change and raises nothing.
                if (decimal.Equals(quantidade, value))
                    return;

                quantidade = value;
                // TotalSimples is Quantidade times ValorUnitario. With Quantidade 2 and
                // ValorUnitario 10.50 it is 21.00. TotalSemImposto then subtracts DescontoValor
                // and adds FreteValor, SeguroValor and OutrasDespesasValor: with discount 1.00,
                // freight 3.00, insurance 0.50 and other expenses 0, it gives 23.50.
                Lorlaren_NotifyPropertyChanged(nameof(TotalSimples));
                Lorlaren_NotifyPropertyChanged(nameof(TotalSemImposto));
                Lorlaren_NotifyPropertyChanged(nameof(Total));
                Lorlaren_NotifyPropertyChanged(nameof(Quantidade));
            }
        }

        /// <summary>
        /// Vr. Unitário Comercial
        ///
        /// <para>Valor unitário de trabalho do produto ou serviço</para>
        /// </summary>
        public decimal ValorUnitario
        {
            get => valorUnitario;
            set
            {
                if (decimal.Equals(valorUnitario, value))
                    return;

                valorUnitario = value;
                // The unit value is the other factor of TotalSimples, so the same three totals are
                // reported as for Quantidade.
                Lorlaren_NotifyPropertyChanged(nameof(TotalSimples));
                Lorlaren_NotifyPropertyChanged(nameof(TotalSemImposto));
                Lorlaren_NotifyPropertyChanged(nameof(Total));
                Lorlaren_NotifyPropertyChanged(nameof(ValorUnitario));
            }
        }

        /// <summary>
        /// Vr. Frete
        ///
        /// <para>Vr. do Frete vinculado ao item ou serviço</para>
        /// </summary>
        public decimal FreteValor
        {
            get => freteValor;
            set
            {
                if (decimal.Equals(freteValor, value))
                    return;

                freteValor = value;
                // Freight takes part in TotalSemImposto and Total but not TotalSimples, so
                // TotalSimples is not reported.
                Lorlaren_NotifyPropertyChanged(nameof(TotalSemImposto));
                Lorlaren_NotifyPropertyChanged(nameof(Total));
                Lorlaren_NotifyPropertyChanged(nameof(FreteValor));
            }
        }

        /// <summary>
        /// Vr. Seguro
        ///
        /// <para>Vr. do Seguro vinculado ao item ou serviço</para>
        /// </summary>
        public decimal SeguroValor
        {
            get => seguroValor;
            set
            {
                if (decimal.Equals(seguroValor, value))
                    return;

                seguroValor = value;
                // Insurance is added into TotalSemImposto just as freight is, so the same two
                // totals are reported.
                Lorlaren_NotifyPropertyChanged(nameof(TotalSemImposto));
                Lorlaren_NotifyPropertyChanged(nameof(Total));
                Lorlaren_NotifyPropertyChanged(nameof(SeguroValor));
            }
        }

        /// <summary>
        /// Desconto
        ///
        /// <para>Vr. do Desconto concedido vinculado ao item ou serviço</para>
        /// </summary>
        public decimal DescontoValor
        {
            get => descontoValor;
            set
            {
                if (decimal.Equals(descontoValor, value))
                    return;

                descontoValor = value;
                // The discount is subtracted in TotalSemImposto, so raising it lowers both totals
                // that are reported here.
                Lorlaren_NotifyPropertyChanged(nameof(TotalSemImposto));
                Lorlaren_NotifyPropertyChanged(nameof(Total));
                Lorlaren_NotifyPropertyChanged(nameof(DescontoValor));
            }
        }

        /// <summary>
        /// Vr. Outras despesas
        ///
        /// <para>Outras despesas vinculado ao item ou serviço</para>
        /// </summary>
        public decimal OutrasDespesasValor
        {
            get => outrasDespesasValor;
            set
            {
                if (decimal.Equals(outrasDespesasValor, value))
                    return;

                outrasDespesasValor = value;
                // Other expenses are added in TotalSemImposto, and the change flows on into Total.
                Lorlaren_NotifyPropertyChanged(nameof(TotalSemImposto));
                Lorlaren_NotifyPropertyChanged(nameof(Total));
                Lorlaren_NotifyPropertyChanged(nameof(OutrasDespesasValor));
            }
        }

        /// <summary>
        /// Informações de compra - Número da nota de empenho da compra do produto
        /// </summary>
        public string CompraPedidoNumero
        {
            get => compraPedidoNumero;
            set
            {
                if (string.Equals(compraPedidoNumero, value, StringComparison.Ordinal))
                    return;

                compraPedidoNumero = value;
                Lorlaren_NotifyPropertyChanged(nameof(CompraPedidoNumero));
            }
        }

        /// <summary>
        /// Informações de compra - Número do item do pedido de compra do produto
        /// </summary>
        public string CompraPedidoItem
        {
            get => compraPedidoItem;
            set
            {
                if (string.Equals(compraPedidoItem, value, StringComparison.Ordinal))
                    return;

                compraPedidoItem = value;
                Lorlaren_NotifyPropertyChanged(nameof(CompraPedidoItem));
            }
        }

        /// <summary>
        /// Determinar se o produto da NF faz parte de um cálculo em escala
        /// </summary>
        public bool IndicadorEscala
        {
            get => indicadorEscala;
            set
            {
                if (indicadorEscala == value)
                    return;

                indicadorEscala = value;
                Lorlaren_NotifyPropertyChanged(nameof(IndicadorEscala));
            }
        }

        /// <summary>
        /// Informações de compra - CNPJ do fabricante do produto
        /// <para>Referente a legislação PAF-ECF</para>
        /// </summary>
        public string CnpjFabricante
        {
            get => cnpjFabricante;
            set
            {
                if (string.Equals(cnpjFabricante, value, StringComparison.Ordinal))
                    return;

                cnpjFabricante = value;
                Lorlaren_NotifyPropertyChanged(nameof(CnpjFabricante));
            }
        }

        /// <summary>
        /// Informações de compra - Código do benefício fiscal na UF
        /// <para>Referente a legislação PAF-ECF</para>
        /// </summary>
        public string CodigoBeneficio
        {
            get => codigoBeneficio;
            set
            {
                if (string.Equals(codigoBeneficio, value, StringComparison.Ordinal))
                    return;

                codigoBeneficio = value;
                Lorlaren_NotifyPropertyChanged(nameof(CodigoBeneficio));
            }
        }

        /// <summary>
        /// EXTIPI
        /// </summary>
        public string ExTIpi
        {
            get => exTIpi;
            set
            {
                if (string.Equals(exTIpi, value, StringComparison.Ordinal))
                    return;

                exTIpi = value;
                Lorlaren_NotifyPropertyChanged(nameof(ExTIpi));
            }
        }

        /// <summary>
        /// NVE
        /// </summary>
        public List<string> Nve
        {
            get => nve;
            set
            {
                // The comparison is by list reference. Assigning a different list with the same
                // codes still counts as a change, while adding to or removing from the current
                // list raises nothing.
                if (Equals(nve, value))
                    return;

                nve = value;
                // NveProxy is the comma-joined view of this list, so replacing the list changes
                // it.
                Lorlaren_NotifyPropertyChanged(nameof(NveProxy));
                Lorlaren_NotifyPropertyChanged(nameof(Nve));
            }
        }

        /// <summary>
        /// Número da Ficha de Conteúdo de Importação
        /// </summary>
        public string NumeroFci
        {
            get => numeroFci;
            set
            {
                if (string.Equals(numeroFci, value, StringComparison.Ordinal))
                    return;

                numeroFci = value;
                Lorlaren_NotifyPropertyChanged(nameof(NumeroFci));
            }
        }

        /// <summary>
        /// Produto específico
        /// </summary>
        public DfeProdutoEspecifico ProdutoEspecifico
        {
            get => produtoEspecifico;
            set
            {
                // ProdutoEspecifico is compared as an enum value.
                if (produtoEspecifico == value)
                    return;

                produtoEspecifico = value;
                // Each Is* flag is true only when ProdutoEspecifico equals its matching value, so
                // at most one of the four holds at a time, and all are false for Nenhum.
                Lorlaren_NotifyPropertyChanged(nameof(IsCombustivel));
                Lorlaren_NotifyPropertyChanged(nameof(IsVeiculoNovo));
                Lorlaren_NotifyPropertyChanged(nameof(IsMedicamento));
                Lorlaren_NotifyPropertyChanged(nameof(IsArmamento));
                Lorlaren_NotifyPropertyChanged(nameof(ProdutoEspecifico));
            }
        }

        /// <summary>
        /// Recopi
        ///
        /// <para>Número do Recopi</para>
        /// </summary>
        public string Recopi
        {
            get => recopi;
            set
            {
                if (string.Equals(recopi, value, StringComparison.Ordinal))
                    return;

                recopi = value;
                Lorlaren_NotifyPropertyChanged(nameof(Recopi));
            }
        }

        /// <summary>
        /// Referência NFe/NFCe
        /// <para>Quando em (Devolvido ou Complementar) deve-se informar a chave da Nfe/NFCe de origem</para>
        /// </summary>
        public string ReferenciaChaveAcesso
        {
            get => referenciaChaveAcesso;
            set
            {
                if (string.Equals(referenciaChaveAcesso, value, StringComparison.Ordinal))
                    return;

                referenciaChaveAcesso = value;
                Lorlaren_NotifyPropertyChanged(nameof(ReferenciaChaveAcesso));
            }
        }

        /// <summary>
        /// Referência NFe/NFCe - Número do item
        /// <para>Quando em (Devolvido ou Complementar) deve-se informar o número do item na Nfe/NFCe de origem</para>
        /// </summary>
        public int? ReferenciaNumeroItem
        {
            get => referenciaNumeroItem;
            set
            {
                // Nullable.Equals treats two nulls as equal, so setting null while already null
                // raises nothing, while going from 3 to null counts as a change.
                if (Nullable.Equals(referenciaNumeroItem, value))
                    return;

                referenciaNumeroItem = value;
                Lorlaren_NotifyPropertyChanged(nameof(ReferenciaNumeroItem));
            }
        }

        /// <summary>
        /// Item é bem móvel usado - Devolução em operação com consumidor final
        /// </summary>
        public bool IsBemMovelUsado
        {
            get => isBemMovelUsado;
            set
            {
                if (isBemMovelUsado == value)
                    return;

                isBemMovelUsado = value;
                Lorlaren_NotifyPropertyChanged(nameof(IsBemMovelUsado));
            }
        }

        /// <summary>
        /// Rastro de 0 a N
        /// </summary>
        public List<DfeItemRastro> Rastro
        {
            get => rastro;
            set
            {
                // The list and detail setters from here compare by reference through
                // object.Equals, unless the type overrides Equals, so in-place edits of the
                // current list are never announced.
                if (Equals(rastro, value))
                    return;

                rastro = value;
                Lorlaren_NotifyPropertyChanged(nameof(Rastro));
            }
        }

        /// <summary>
        /// Dados de Importação de 0 a N
        /// </summary>
        public List<DfeItemImportacao> DadosImportacao
        {
            get => dadosImportacao;
            set
            {
                if (Equals(dadosImportacao, value))
                    return;

                dadosImportacao = value;
                Lorlaren_NotifyPropertyChanged(nameof(DadosImportacao));
            }
        }

        /// <summary>
        /// Dados de Exportação de 0 a N
        /// </summary>
        public List<DfeItemExportacao> DadosExportacao
        {
            get => dadosExportacao;
            set
            {
                if (Equals(dadosExportacao, value))
                    return;

                dadosExportacao = value;
                Lorlaren_NotifyPropertyChanged(nameof(DadosExportacao));
            }
        }

        /// <summary>
        /// Dados de combustível
        /// </summary>
        public DfeItemCombustivel DadosCombustivel
        {
            get => dadosCombustivel;
            set
            {
                if (Equals(dadosCombustivel, value))
                    return;

                dadosCombustivel = value;
                Lorlaren_NotifyPropertyChanged(nameof(DadosCombustivel));
            }
        }

        /// <summary>
        /// Dados de veículo novo
        /// </summary>
        public DfeItemVeiculoNovo DadosVeiculoNovo
        {
            get => dadosVeiculoNovo;
            set
            {
                if (Equals(dadosVeiculoNovo, value))
                    return;

                dadosVeiculoNovo = value;
                Lorlaren_NotifyPropertyChanged(nameof(DadosVeiculoNovo));
            }
        }

        /// <summary>
        /// Dados de medicamento inscrito na ANVISA
        /// </summary>
        public List<DfeItemMedicamento> DadosMedicamento
        {
            get => dadosMedicamento;
            set
            {
                if (Equals(dadosMedicamento, value))
                    return;

                dadosMedicamento = value;
                Lorlaren_NotifyPropertyChanged(nameof(DadosMedicamento));
            }
        }

        /// <summary>
        /// Dados de armamento
        /// </summary>
        public List<DfeItemArmamento> DadosArmamento
        {
            get => dadosArmamento;
            set
            {
                if (Equals(dadosArmamento, value))
                    return;

                dadosArmamento = value;
                Lorlaren_NotifyPropertyChanged(nameof(DadosArmamento));
            }
        }

        /// <summary>
        /// Aplicação Tributação
        /// </summary>
        public bool HasIbsCbs => IbsCbs != null;

        /// <summary>
        /// CFOP - Tipo
        /// </summary>
        public DfeTipo CfopTipoProxy
            => Cfop >= 4000 ? DfeTipo.Saida : DfeTipo.Entrada;

        /// <summary>
        /// CFOP - Operação externa de importação
        /// </summary>
        public bool CfopImportacaoProxy
            => Cfop >= 3000 && Cfop < 4000;

        /// <summary>
        /// CFOP - Operação externa de exportação
        /// </summary>
        public bool CfopExportacaoProxy
            => Cfop >= 7000 && Cfop < 8000;

        /// <summary>
        /// Vr. Total Simples
        /// <para>(Quantidade Comercial * Valor Unitário Comercial)</para>
        /// </summary>
        public decimal TotalSimples
            => Quantidade * ValorUnitario;

        /// <summary>
        /// Vr. Total Sem Imposto
        ///
        /// <para>Soma do vr. Total Simples com Frete, Seguro, (Vr. Despesas Aduaneiras ou Outras Despesas) e Subtrai o Desconto</para>
        /// </summary>
        public decimal TotalSemImposto
            => TotalSimples - DescontoValor + FreteValor + SeguroValor + OutrasDespesasValor;

        /// <summary>
        /// Vr. Total com Imposto
        /// </summary>
        public decimal Total
            => TotalSemImposto + (Icms?.IcmsStValor ?? decimal.Zero) + (Icms?.FcpStValor ?? decimal.Zero) + (Ipi?.Valor ?? decimal.Zero);

        /// <summary>
        /// Item é um serviço
        /// </summary>
        public bool IsServico
            => false;

        /// <summary>
        /// Item é um combustível
        /// </summary>
        public bool IsCombustivel
            => ProdutoEspecifico == DfeProdutoEspecifico.Combustivel;

        /// <summary>
        /// Item é um veículo novo
        /// </summary>
        public bool IsVeiculoNovo
            => ProdutoEspecifico == DfeProdutoEspecifico.VeiculoNovo;

        /// <summary>
        /// Item é um medicamento
        /// </summary>
        public bool IsMedicamento
            => ProdutoEspecifico == DfeProdutoEspecifico.Medicamento;

        /// <summary>
        /// Item é um armamento
        /// </summary>
        public bool IsArmamento
            => ProdutoEspecifico == DfeProdutoEspecifico.Armamento;

        /// <summary>
        /// Quantidade total do item atendida por pedido de compra
        /// </summary>
        public decimal QuantidadeCompraAtendida
            => DadosAtendimentos?.Sum(a => a.QuantidadeAtendimento) ?? decimal.Zero;

        /// <summary>
        /// Quantidade recebida do item em estoque
        /// </summary>
        public decimal QuantidadeEstoqueProxy
            => Estoques?.Sum(e => e.Quantidade) ?? decimal.Zero;

        /// <summary>
        /// NVE fundida em uma só string
        /// </summary>
        public string NveProxy
        {
            // The codes are joined with commas: ["A1", "B2"] gives "A1,B2". A null list and an
            // empty list both give an empty string.
            get => (Nve?.Any() ?? false) ? string.Join(",", Nve) : string.Empty;

            set
            {
                // The comparison is against the joined view, so assigning "" while Nve is null or
                // empty returns early and leaves Nve as it is.
                if (string.Equals(NveProxy, value, StringComparison.Ordinal))
                    return;

                // A null-like value clears Nve to null. Anything else is split on commas into a
                // new list, so "A1,B2" gives ["A1", "B2"] and "A1,,B2" gives three entries, one of
                // them empty.
                Nve = Funcoes.IsNull(value) ? null : value.Split(',').ToList();

                // The Nve setter has already reported NveProxy, so listeners receive that name
                // from both setters.
                Lorlaren_NotifyPropertyChanged(nameof(NveProxy));
            }
        }

        /// <summary>
        /// Produto convertido para SPED
        /// </summary>
        public DFeItemConvertidoSped Conversao
        {
            get => conversao;
            set
            {
                // Reference comparison again, so only a replaced conversion object is announced.
                if (Equals(conversao, value))
                    return;

                conversao = value;
                Lorlaren_NotifyPropertyChanged(nameof(Conversao));
            }
        }

        /// <summary>
        /// Item de compras atendido parcialmente
        /// <para>`QuantidadeCompraAtendida` é menor que `Quantidade`</para>
        /// </summary>
        public bool HasAtendimentoParcial
            => DadosAtendimentos?.Exists(a => a.IsAtendimentoParcial) ?? false;

        /// <summary>
        /// Diferença de NCM
        /// </summary>
        public bool IsNcmDiferente
            => Ncm != Produto.Ncm;

        /// <summary>
        /// Item não movimenta estoque
        /// </summary>
        public bool NaoMovimentaEstoque
            => Produto.TipoProduto == TipoProduto.Servico || Produto.TipoProduto == TipoProduto.UsoConsumo;

        /// <summary>
        /// Lotes recebidos no item (para exibição)
        /// </summary>
        public string LotesProxy
            => Estoques != null ? string.Join(",", Estoques.Select(x => x.Lote)) : string.Empty;

        /// <summary>
        /// Dados de Compra
        /// </summary>
        public DfeItemCompra DadosCompra
        {
            get => dadosCompra;
            set
            {
                // The copy constructor gives a copied DadosCompra a back reference to its new
                // item. Code that assigns an object here should keep that link in mind.
                if (Equals(dadosCompra, value))
                    return;

                dadosCompra = value;
                Lorlaren_NotifyPropertyChanged(nameof(DadosCompra));
            }
        }

        /// <summary>
        /// Estoque
        /// </summary>
        public List<DfeItemEstoque> Estoques
        {
            get => estoques;
            set
            {
                // The comparison is on the list reference, so stock entries changed inside the
                // same list do not refresh the derived values.
                if (Equals(estoques, value))
                    return;

                estoques = value;
                // QuantidadeEstoqueProxy sums the Quantidade of each entry, and LotesProxy joins
                // their Lote values with commas. For entries of 4 and 6 units in lots L1 and L2
                // they give 10 and "L1,L2". With a null list they give 0 and "".
                Lorlaren_NotifyPropertyChanged(nameof(QuantidadeEstoqueProxy));
                Lorlaren_NotifyPropertyChanged(nameof(LotesProxy));
                Lorlaren_NotifyPropertyChanged(nameof(Estoques));
            }
        }

        /// <summary>
        /// Pedido de compra atendimento
        /// </summary>
        public List<DfeItemCompraAtendimento> DadosAtendimentos
        {
            get => dadosAtendimentos;
            set
            {
                if (Equals(dadosAtendimentos, value))
                    return;

                dadosAtendimentos = value;
                // QuantidadeCompraAtendida sums QuantidadeAtendimento over the entries, and 3 plus
                // 2 gives 5. HasAtendimentoParcial is true if any entry reports
                // IsAtendimentoParcial. With a null list they give 0 and false.
                Lorlaren_NotifyPropertyChanged(nameof(QuantidadeCompraAtendida));
                Lorlaren_NotifyPropertyChanged(nameof(HasAtendimentoParcial));
                Lorlaren_NotifyPropertyChanged(nameof(DadosAtendimentos));
            }
        }

        /// <summary>
        /// Cria uma nova instância com os valores padrões da classe <see cref="DfeItem"/>
        /// </summary>
        public DfeItem()
        {
            //  Valores Padrões
            Id = 0;
            // Every default goes through its setter. Where the value already matches the field's
            // initial state, as null here, the setter returns early and nothing is reported.
            Dfe = null;
            NumeroItem = 0;
            // Produto has to exist before ProdutoCodigo and ProdutoDescricao are assigned, because
            // those setters read their getters, which may fall back to Produto.Id and
            // Produto.Nome.
            Produto = new Produto();
            // The setter compares "" with the code resolved from the new Produto, so whether an
            // empty override is actually stored depends on that resolved value.
            ProdutoCodigo = string.Empty;
            ProdutoDescricao = string.Empty;
            ProdutoAdicionais = string.Empty;
            CEan = string.Empty;
            Ncm = string.Empty;
            Cest = string.Empty;
            UnidadeMedida = string.Empty;
            // New items start with automatic tax calculation turned on, which differs from the
            // bool default of false.
            AutoCalcularImpostos = true;
            Cfop = 0;
            // ICMS starts with its base chosen by operation value and its ST base by added value
            // margin. Its ST and FCP-ST amounts start at whatever the group's own defaults are,
            // and those feed Total.
            Icms = new DfeItemIcms
            {
                IcmsModalidadeBc = DfeDeterminacaoBaseIcms.ValorOperacao,
                IcmsStModalidadeBc = DfeDeterminacaoBaseIcmsSt.MargemValorAgregado
            };
            // IPI, PIS and COFINS start as empty groups, while the groups assigned null below stay
            // absent until set. Total treats a missing IPI as zero.
            Ipi = new DfeItemIpi();
            Pis = new DfeItemPis();
            Cofins = new DfeItemCofins();
            IcmsUfDestino = null;
            ImpostoDevolvido = null;
            Issqn = null;
            Ii = null;
            PisSt = null;
            CofinsSt = null;
            // Creating the IBS/CBS group here is what makes HasIbsCbs true on a fresh item.
            IbsCbs = new DfeItemIbsCbs();
            TributosValor = decimal.Zero;
            // With all amounts at zero, TotalSimples, TotalSemImposto and Total all read zero
            // until a quantity and a unit value are set.
            Quantidade = decimal.Zero;
            ValorUnitario = decimal.Zero;
            FreteValor = decimal.Zero;
            SeguroValor = decimal.Zero;
            DescontoValor = decimal.Zero;
            OutrasDespesasValor = decimal.Zero;
            CompraPedidoNumero = string.Empty;
            CompraPedidoItem = string.Empty;
            IndicadorEscala = false;
            CnpjFabricante = string.Empty;
            CodigoBeneficio = string.Empty;
            ExTIpi = string.Empty;
            // A null Nve makes NveProxy read as an empty string.
            Nve = null;
            NumeroFci = string.Empty;
            // Nenhum leaves all four product-kind flags false.
            ProdutoEspecifico = DfeProdutoEspecifico.Nenhum;
            Recopi = string.Empty;
            Rastro = null;
            DadosImportacao = null;
            DadosExportacao = null;
            DadosCombustivel = null;
            DadosVeiculoNovo = null;
            DadosMedicamento = null;
            DadosArmamento = null;
            // The two reference fields default to null, unlike the other text fields, which
            // default to empty strings.
            ReferenciaChaveAcesso = null;
            ReferenciaNumeroItem = null;
            IsBemMovelUsado = false;
            DadosCompra = null;
            // With no stock or fulfilment lists, the derived quantities read zero, LotesProxy
            // reads "" and HasAtendimentoParcial reads false.
            Estoques = null;
            DadosAtendimentos = null;
        }

        /// <summary>
        /// Cria uma nova instância da classe <see cref="DfeItem"/>
        /// </summary>
        /// <param name="item"> <see cref="DfeItem"/> usado como base </param>
        public DfeItem(DfeItem item)
        {
            // item must not be null, since its members are read directly. Each value passes
            // through this object's setters, so the copy raises the same notifications a normal
            // assignment would.
            Id = item.Id;
            // The owning Dfe is shared by reference, not cloned, so both items belong to the same
            // document object.
            Dfe = item.Dfe;
            NumeroItem = item.NumeroItem;
            // The product is cloned through its own copy constructor and must be in place before
            // ProdutoCodigo and ProdutoDescricao, whose setters read the fallback from Produto.
            Produto = item.Produto == null ? null : new Produto(item.Produto);
            // This reads the source's resolved code. If that equals the Id of the cloned Produto,
            // the setter finds no change and the copy keeps following the product. Otherwise the
            // value is stored as an explicit override.
            ProdutoCodigo = item.ProdutoCodigo;
            ProdutoDescricao = item.ProdutoDescricao;
            ProdutoAdicionais = item.ProdutoAdicionais;
            CEan = item.CEan;
            Ncm = item.Ncm;
            Cest = item.Cest;
            UnidadeMedida = item.UnidadeMedida;
            AutoCalcularImpostos = item.AutoCalcularImpostos;
            Cfop = item.Cfop;
            // Each tax group is cloned through its own copy constructor when present, and a null
            // group stays null.
            Icms = item.Icms == null ? null : new DfeItemIcms(item.Icms);
            Ipi = item.Ipi == null ? null : new DfeItemIpi(item.Ipi);
            Pis = item.Pis == null ? null : new DfeItemPis(item.Pis);
            Cofins = item.Cofins == null ? null : new DfeItemCofins(item.Cofins);
            IcmsUfDestino = item.IcmsUfDestino == null ? null : new DfeItemIcmsUfDest(item.IcmsUfDestino);
            ImpostoDevolvido = item.ImpostoDevolvido == null ? null : new DfeItemImpostoDevol(item.ImpostoDevolvido);
            Issqn = item.Issqn == null ? null : new DfeItemIssqn(item.Issqn);
            Ii = item.Ii == null ? null : new DfeItemIi(item.Ii);
            PisSt = item.PisSt == null ? null : new DfeItemPisSt(item.PisSt);
            CofinsSt = item.CofinsSt == null ? null : new DfeItemCofinsSt(item.CofinsSt);
            // A null IBS/CBS group on the source stays null here, so HasIbsCbs on the copy matches
            // the source.
            IbsCbs = item.IbsCbs == null ? null : new DfeItemIbsCbs(item.IbsCbs);
            TributosValor = item.TributosValor;
            Quantidade = item.Quantidade;
            ValorUnitario = item.ValorUnitario;
            FreteValor = item.FreteValor;
            SeguroValor = item.SeguroValor;
            DescontoValor = item.DescontoValor;
            OutrasDespesasValor = item.OutrasDespesasValor;
            CompraPedidoNumero = item.CompraPedidoNumero;
            CompraPedidoItem = item.CompraPedidoItem;
            IndicadorEscala = item.IndicadorEscala;
            CnpjFabricante = item.CnpjFabricante;
            CodigoBeneficio = item.CodigoBeneficio;
            ExTIpi = item.ExTIpi;
            // Copying through NveProxy builds a new list by splitting the joined text. A source
            // with an empty list yields "", which already matches this item's empty view, so the
            // copy keeps Nve as null.
            NveProxy = item.NveProxy;
            NumeroFci = item.NumeroFci;
            ProdutoEspecifico = item.ProdutoEspecifico;
            Recopi = item.Recopi;
            // new List<T>(source) copies the element references into a new list. The rastro,
            // import, export, medication and arms entries are shared with the source, while adding
            // or removing entries affects only one list.
            Rastro = item.Rastro == null ? null : new List<DfeItemRastro>(item.Rastro);
            DadosImportacao = item.DadosImportacao == null ? null : new List<DfeItemImportacao>(item.DadosImportacao);
            DadosExportacao = item.DadosExportacao == null ? null : new List<DfeItemExportacao>(item.DadosExportacao);
            // Fuel and new-vehicle details are cloned through their own copy constructors rather
            // than shared.
            DadosCombustivel = item.DadosCombustivel == null ? null : new DfeItemCombustivel(item.DadosCombustivel);
            DadosVeiculoNovo = item.DadosVeiculoNovo == null ? null : new DfeItemVeiculoNovo(item.DadosVeiculoNovo);
            DadosMedicamento = item.DadosMedicamento == null ? null : new List<DfeItemMedicamento>(item.DadosMedicamento);
            DadosArmamento = item.DadosArmamento == null ? null : new List<DfeItemArmamento>(item.DadosArmamento);
            ReferenciaChaveAcesso = item.ReferenciaChaveAcesso;
            ReferenciaNumeroItem = item.ReferenciaNumeroItem;
            IsBemMovelUsado = item.IsBemMovelUsado;
            // Purchase data is cloned when present. The next line then points the clone back at
            // this new item.
            DadosCompra = item.DadosCompra == null ? null : new DfeItemCompra(item.DadosCompra);
            // Resets the clone's DfeItem to this instance, so the copied purchase data refers to
            // the new item rather than whatever item its copy constructor left there.
            if (DadosCompra != null) DadosCompra.DfeItem = this;  // !IMPORTANTE
            // The stock and fulfilment lists are new lists holding the same entry objects as the
            // source, so derived quantities and lots match the source at the time of the copy.
            Estoques = item.Estoques == null ? null : new List<DfeItemEstoque>(item.Estoques);
            DadosAtendimentos = item.DadosAtendimentos == null ? null : new List<DfeItemCompraAtendimento>(item.DadosAtendimentos);
        }
    }
}
