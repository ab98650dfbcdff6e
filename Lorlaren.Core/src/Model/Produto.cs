/*
 * Holds one product's editable data (identity, classification, cost inputs, prices, tax, tint
 * data, stock and dimensions) and derives read-only values from it. The cost chain runs from
 * CustoPrecoCompra through Parcial1 into Parcial2. VendaValorProxy picks the list price or the
 * promotional price according to IsPromocaoProxy. IdProxy exposes Id as formatted text, parses
 * text back into it and raises a change notification through the base class. The default
 * constructor gives the lists non-null empty values, which the photo and sample getters enumerate
 * without null checks; the copy constructor shares most references but rebuilds two lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lorlaren.Tools;


namespace Lorlaren.Core.Model {
	public sealed class Produto : ModelBase {
		#region Propriedades
		public long Id								{ get; set; }
		public int? IdEmpresa						{ get; set; }
		public StatusProduto Status					{ get; set; }
		public string Nome							{ get; set; }
		public string NomeReduzido					{ get; set; }
		public UnidadeMedida UnidadeMedida			{ get; set; }
		public Departamento Departamento			{ get; set; }
		public Similaridade Similaridade			{ get; set; }
		public GrupoProduto GrupoProduto			{ get; set; }
		public SubGrupoProduto SubGrupoProduto		{ get; set; }
		public Marca Marca							{ get; set; }
		public string Barras						{ get; set; }
		public string Referencia					{ get; set; }
		public TipoProduto TipoProduto				{ get; set; }
		public decimal MultiploVenda				{ get; set; }
		public decimal PesoUnitario					{ get; set; }
		public bool PossuiLote						{ get; set; }
		public bool IsStDiferenciado				{ get; set; }
		public string Observacao					{ get; set; }
		public decimal CustoPrecoCompra				{ get; set; }
		public decimal CustoAcrescimoFinanceiro		{ get; set; }
		public decimal CustoDesconto01				{ get; set; }
		public decimal CustoDesconto02				{ get; set; }
		public decimal CustoDesconto03				{ get; set; }
		public decimal CustoDesconto04				{ get; set; }
		public decimal CustoDesconto05				{ get; set; }
		public decimal CustoDesconto06				{ get; set; }
		public decimal CustoPorcentagemCompra		{ get; set; }
		public decimal CustoDescontoDiferenciado	{ get; set; }
		public decimal CustoIpiAliquota				{ get; set; }
		public decimal CustoIcmsStAliquota			{ get; set; }
		public TipoFreteProduto CustoTipoFrete		{ get; set; }
		public decimal CustoFrete					{ get; set; }
		public decimal CustoFinal					{ get; set; }
		public decimal CustoMedio					{ get; set; }
		public decimal MargemBruta					{ get; set; }
		public decimal MargemMarkup					{ get; set; }
		public decimal VendaValor					{ get; set; }
		public decimal MultiploDescontoQuantidade	{ get; set; }
		public decimal MultiploDescontoCustoBase	{ get; set; }
		public decimal MultiploDescontoCustoFinal	{ get; set; }
		public bool MultiploDescontoManterMargem	{ get; set; }
		public decimal MultiploDescontoMargemBruta	{ get; set; }
		public decimal MultiploDescontoMargemMarkup	{ get; set; }
		public decimal MultiploDescontoVendaValor	{ get; set; }
		public decimal ComissaoAliquota				{ get; set; }
		public decimal DescontoMaximo				{ get; set; }
		public OrigemMercadoriaNF OrigemMercadoria	{ get; set; }
		public string Ncm							{ get; set; }
		public string Cest							{ get; set; }
		public string BeneficioFiscal				{ get; set; }
		public string CnpjFabricante				{ get; set; }
		public TabelaFiscal TabelaFiscal			{ get; set; }
		public ProdutoTipoSherwinWilliams SherwinTipo { get; set; }
		public string SherwinProduto				{ get; set; }
		public string SherwinBase					{ get; set; }
		public string SherwinEmbalagem				{ get; set; }
		public string SherwinCorante				{ get; set; }
		public decimal? SherwinCoranteMls			{ get; set; }
		public SherwinWilliamsFormula SherwinFormula { get; set; }
		public List<ProdutoFornecedor> Fornecedores { get; set; }
		public List<ProdutoFoto> Fotos				{ get; set; }
		public decimal EstoqueMinimo				{ get; set; }
		public decimal Estoque						{ get; set; }
		public decimal EstoqueReservado				{ get; set; }
		public decimal Altura						{ get; set; }
		public decimal Largura						{ get; set; }
		public decimal Comprimento					{ get; set; }
		public decimal Peso							{ get; set; }
		public string EtiquetaMarca					{ get; set; }
		public string EtiquetaNome					{ get; set; }
		public bool IsAmostra						{ get; set; }
		public bool UsaEtiqueta						{ get; set; }
		public string DescricaoPromocao				{ get; set; }
		public List<EmpresaProdutoAmostra> EmpresasAmostra { get; set; }
		public bool IsSelecionadoProxy				{ get; set; }
		public decimal Parcial1 {
			get {
				// The financial surcharge is a percentage added to the purchase price: a price of
				// 100 with a surcharge of 5 gives 100*(1+0.05) = 105.
				return CustoPrecoCompra*(1+CustoAcrescimoFinanceiro/100);
			}
		}
		public decimal Parcial2 {
			get {
				// The six discounts compound rather than add. With Parcial1 at 105, a first
				// discount of 10 and a second of 5 (the rest 0), the result is 105*0.90*0.95 =
				// 89.775, not 105*0.85 = 89.25. A discount of 100 makes the result zero.
				return Parcial1*(1-CustoDesconto01/100)*(1-CustoDesconto02/100)*(1-CustoDesconto03/100)*(1-CustoDesconto04/100)*(1-CustoDesconto05/100)*(1-CustoDesconto06/100);
			}
		}
		public bool ContemDescontoMultiplo {
			get {
				// A quantity without a positive promotional price, or the reverse, does not count
				// as a multiple-quantity discount.
				return MultiploDescontoQuantidade > 0 && MultiploDescontoVendaValor > 0;
			}
		}
		public bool IsBase {
			get {
				return SherwinTipo==ProdutoTipoSherwinWilliams.SimBase;
			}
		}
		public bool IsCorante {
			get {
				return SherwinTipo==ProdutoTipoSherwinWilliams.SimCorante;
			}
		}
		public bool IsTinta {
			get {
				return SherwinTipo==ProdutoTipoSherwinWilliams.SimTinta;
			}
		}
		public bool IsNaoAtivo {
			get {
				// Every status except Ativo counts as not active, so a product with ForaLinha is
				// also reported here.
				return Status!=StatusProduto.Ativo;
			}
		}
		/// <summary>
		/// This flag and ValorPromocaoProxy are only read by VendaValorProxy. They are not set by
		/// either constructor, so a new or copied product starts with no promotion.
		/// </summary>
		public bool IsPromocaoProxy { get; set; }
		public decimal ValorPromocaoProxy { get; set; }
		public decimal VendaValorProxy {
			get {
				// When the flag is set, the promotional value is returned even if it is zero.
				if(!IsPromocaoProxy) {
					return VendaValor;
				}

				return ValorPromocaoProxy;
			}
		}
		public decimal EstoqueSaldo {
			get {
				// No clamping is applied, so reserving more than is in stock gives a negative
				// balance.
				return Estoque-EstoqueReservado;
			}
		}
		public string FreteStringProxy {
			get {
				// In percentage mode, a CustoFrete of 3.5 shows as "3.50 %". Otherwise the value
				// is shown as currency. Both formats follow the current culture.
				if(CustoTipoFrete==TipoFreteProduto.Porcentagem) {
					return $"{CustoFrete:N2} %";
				}

				return CustoFrete.ToString("C2");
			}
		}

		#endregion
		#region Propriedades Proxy apenas para Edição e Tela
		/// <summary>
		/// Filled with an empty list by the default constructor only. The copy constructor does not
		/// assign it, so it is null on copies.
		/// </summary>
		public List<Estoque> EstoqueProxy { get; set; }
		public string IdProxy {
			get {
				// "N0" adds group separators, so 1234567 shows as "1,234,567" under an en-US
				// culture. Because the setter compares incoming text with this formatted form, a
				// value typed without separators does not match it and is re-parsed.
				return Id.ToString("N0");
			}
			set {
				// Returning early on identical text keeps an unchanged value from raising another
				// notification.
				if(string.Equals(IdProxy,value,StringComparison.Ordinal))
					return;
				if(!Funcoes.IsNotNull(value))
					value=string.Empty;
				Id=Funcoes.StrToLongDef(value,0);
				// Only IdProxy is announced here, even though the value is stored in Id.
				Lorlaren_NotifyPropertyChanged(nameof(IdProxy));
			}
		}
		public bool IsForaDeLinha {
			get {
				return Status==StatusProduto.ForaLinha;
			}
		}
		public bool IsEstoque { get; set; }
		public ProdutoFoto FotoCapaProxy {
			get {
				// If several photos have IsCapa set, the first in list order wins. If none do, the
				// result is null. Fotos must not be null.
				return Fotos.FirstOrDefault(x => x.IsCapa);
			}
		}
		public string DescricaoEmbalagemEtiquetaProxy {
			get {
				// The comparison is numeric, so 1.0 also counts as one. A MultiploVenda of 6 gives
				// "Embalagem: 6", while the default of 1 gives an empty string.
				if(!MultiploVenda.Equals(1)) {
					return $"Embalagem: {MultiploVenda}";
				}

				return string.Empty;
			}
		}
		public bool AmostraEmpresa1Proxy {
			get {
				// Each entry's Empresa is dereferenced, so an entry with a null Empresa throws.
				// The same holds for the two getters below, which test for company Ids 2 and 3.
				return EmpresasAmostra.Exists(x => x.Empresa.Id==1);
			}
		}
		public bool AmostraEmpresa2Proxy {
			get {
				return EmpresasAmostra.Exists(x => x.Empresa.Id==2);
			}
		}
		public bool AmostraEmpresa3Proxy {
			get {
				return EmpresasAmostra.Exists(x => x.Empresa.Id==3);
			}
		}
		public string EmpresasAmostraProxy {
			get {
				// Names are joined in list order with ", ". An empty list gives an empty string.
				return string.Join(", ", EmpresasAmostra.Select(x => x.Empresa.NomeFantasia).ToList());
			}
		}
		#endregion
		#region Construtores
		/// <summary>
		/// Sets defaults for a new product. Status is Ativo, MultiploVenda is 1 so the packaging
		/// label stays empty, and freight is in percentage mode. Subgroup, brand and the tint
		/// strings start as null, while the main lookup objects and all lists are created empty.
		/// </summary>
		public Produto() {
			Id=0;
			IdEmpresa=null;
			Status=StatusProduto.Ativo;
			Nome=string.Empty;
			NomeReduzido=string.Empty;
			UnidadeMedida=new UnidadeMedida();
			Departamento=new Departamento();
			Similaridade=new Similaridade();
			GrupoProduto=new GrupoProduto();
			SubGrupoProduto=null;
			Marca=null;
			Barras=string.Empty;
			Referencia=string.Empty;
			TipoProduto=TipoProduto.Produto;
			MultiploVenda=1;
			PesoUnitario=0;
			PossuiLote=false;
			IsStDiferenciado=false;
			Observacao=string.Empty;
			CustoPrecoCompra=0;
			CustoAcrescimoFinanceiro=0;
			CustoDesconto01=0;
			CustoDesconto02=0;
			CustoDesconto03=0;
			CustoDesconto04=0;
			CustoDesconto05=0;
			CustoDesconto06=0;
			CustoPorcentagemCompra=0;
			CustoDescontoDiferenciado=0;
			CustoIpiAliquota=0;
			CustoIcmsStAliquota=0;
			CustoTipoFrete=TipoFreteProduto.Porcentagem;
			CustoFrete=0;
			CustoFinal=0;
			CustoMedio=0;
			MargemBruta=0;
			MargemMarkup=0;
			VendaValor=0;
			MultiploDescontoQuantidade=0;
			MultiploDescontoCustoBase=0;
			MultiploDescontoCustoFinal=0;
			MultiploDescontoManterMargem=false;
			MultiploDescontoMargemBruta=0;
			MultiploDescontoMargemMarkup=0;
			MultiploDescontoVendaValor=0;
			ComissaoAliquota=0;
			DescontoMaximo=0;
			OrigemMercadoria=OrigemMercadoriaNF.Nacional;
			Ncm=string.Empty;
			Cest=string.Empty;
			BeneficioFiscal=string.Empty;
			CnpjFabricante=string.Empty;
			TabelaFiscal=new TabelaFiscal();
			SherwinTipo=ProdutoTipoSherwinWilliams.Nao;
			SherwinProduto=null;
			SherwinBase=null;
			SherwinEmbalagem=null;
			SherwinCorante=null;
			// The colorant amount starts at zero rather than null, so a new product has a value
			// even though the property type allows null.
			SherwinCoranteMls=new Decimal?(0M);
			SherwinFormula=null;
			Fornecedores=new List<ProdutoFornecedor>();
			Fotos=new List<ProdutoFoto>();
			EstoqueMinimo=0;
			EstoqueProxy=new List<Estoque>();
			IsEstoque=false;
			EtiquetaMarca=string.Empty;
			EtiquetaNome=string.Empty;
			IsAmostra=false;
			UsaEtiqueta=false;
			EmpresasAmostra=new List<EmpresaProdutoAmostra>();
		}
		/// <summary>
		/// Builds a copy. Value-type members are copied. Lookup objects, TabelaFiscal,
		/// SherwinFormula and Fornecedores are shared references, so editing them through the copy
		/// also changes the source. Only Fotos and EmpresasAmostra get new lists. Passing a null
		/// produto throws.
		/// </summary>
		public Produto(Produto produto) {
			Id=produto.Id;
			IdEmpresa=produto.IdEmpresa;
			Status=produto.Status;
			Nome=produto.Nome;
			NomeReduzido=produto.NomeReduzido;
			UnidadeMedida=produto.UnidadeMedida;
			Departamento=produto.Departamento;
			Similaridade=produto.Similaridade;
			GrupoProduto=produto.GrupoProduto;
			SubGrupoProduto=produto.SubGrupoProduto;
			Marca=produto.Marca;
			Barras=produto.Barras;
			Referencia=produto.Referencia;
			TipoProduto=produto.TipoProduto;
			MultiploVenda=produto.MultiploVenda;
			PesoUnitario=produto.PesoUnitario;
			PossuiLote=produto.PossuiLote;
			IsStDiferenciado=produto.IsStDiferenciado;
			Observacao=produto.Observacao;
			CustoPrecoCompra=produto.CustoPrecoCompra;
			CustoAcrescimoFinanceiro=produto.CustoAcrescimoFinanceiro;
			CustoDesconto01=produto.CustoDesconto01;
			CustoDesconto02=produto.CustoDesconto02;
			CustoDesconto03=produto.CustoDesconto03;
			CustoDesconto04=produto.CustoDesconto04;
			CustoDesconto05=produto.CustoDesconto05;
			CustoDesconto06=produto.CustoDesconto06;
			CustoPorcentagemCompra=produto.CustoPorcentagemCompra;
			CustoDescontoDiferenciado=produto.CustoDescontoDiferenciado;
			CustoIpiAliquota=produto.CustoIpiAliquota;
			CustoIcmsStAliquota=produto.CustoIcmsStAliquota;
			CustoTipoFrete=produto.CustoTipoFrete;
			CustoFrete=produto.CustoFrete;
			CustoFinal=produto.CustoFinal;
			CustoMedio=produto.CustoMedio;
			MargemBruta=produto.MargemBruta;
			MargemMarkup=produto.MargemMarkup;
			VendaValor=produto.VendaValor;
			MultiploDescontoQuantidade=produto.MultiploDescontoQuantidade;
			MultiploDescontoCustoBase=produto.MultiploDescontoCustoBase;
			MultiploDescontoCustoFinal=produto.MultiploDescontoCustoFinal;
			MultiploDescontoManterMargem=produto.MultiploDescontoManterMargem;
			MultiploDescontoMargemBruta=produto.MultiploDescontoMargemBruta;
			MultiploDescontoMargemMarkup=produto.MultiploDescontoMargemMarkup;
			MultiploDescontoVendaValor=produto.MultiploDescontoVendaValor;
			ComissaoAliquota=produto.ComissaoAliquota;
			DescontoMaximo=produto.DescontoMaximo;
			OrigemMercadoria=produto.OrigemMercadoria;
			Ncm=produto.Ncm;
			Cest=produto.Cest;
			BeneficioFiscal=produto.BeneficioFiscal;
			CnpjFabricante=produto.CnpjFabricante;
			TabelaFiscal=produto.TabelaFiscal;
			SherwinTipo=produto.SherwinTipo;
			SherwinProduto=produto.SherwinProduto;
			SherwinBase=produto.SherwinBase;
			SherwinEmbalagem=produto.SherwinEmbalagem;
			SherwinCorante=produto.SherwinCorante;
			SherwinCoranteMls=produto.SherwinCoranteMls;
			SherwinFormula=produto.SherwinFormula;
			// The supplier list is the same instance as the source's, so adding or removing
			// suppliers on either product affects both.
			Fornecedores=produto.Fornecedores;
			EstoqueMinimo=produto.EstoqueMinimo;
			IsEstoque=produto.IsEstoque;
			EtiquetaMarca=produto.EtiquetaMarca;
			EtiquetaNome=produto.EtiquetaNome;
			IsAmostra=produto.IsAmostra;
			UsaEtiqueta=produto.UsaEtiqueta;
			// A new list holding the same elements: membership changes on the copy stay local, but
			// edits to an element show in both products. A null source list makes the List
			// constructor throw ArgumentNullException, and the same applies to Fotos below.
			EmpresasAmostra=new List<EmpresaProdutoAmostra>(produto.EmpresasAmostra);
			Fotos=new List<ProdutoFoto>(produto.Fotos);
		}
		#endregion
	}
}
