/*
 * Reads, saves and deletes products through a database-specific Ado object, which is chosen once
 * from the connection configuration. Each write opens a transaction on the shared connection. When
 * logs are enabled, it records a Log entry with before and after text built by LogString, and it
 * commits only when InTransaction is true. The load methods fetch a flat product and, for
 * CargaBusca.Completa, replace its reference objects (unit, department, group, supplier list and
 * others) with full records from their own Dal classes. Every helper Dal is built on the same
 * _Conexao, so all reads and writes share that connection.
 */
using System;
using System.Collections.Generic;
using Lorlaren.Tools;
using Lorlaren.Core.Model;
using Lorlaren.Core.Dal.Ado;
using Lorlaren.Core.Dal.Ado.Postgresql;

namespace Lorlaren.Core.Dal
{
	public sealed class ProdutoDal : ClasseDal
	{
		/// <summary>
		/// Stored in each Log's Origem so that entries written by this class can be told apart from
		/// other tables' entries.
		/// </summary>
		public const string TabelaOrigem = "Produto";

		IProdutoAdo _IProdutoAdo;
		/// <summary>
		/// Only AdoPostgreSQL has an implementation; any other ModeloDatabase makes construction
		/// throw NotImplementedException, before any method can run.
		/// </summary>
		public ProdutoDal(Conexao conexao) : base(conexao)
		{
			if(_Conexao.Configuracao.ModeloDatabase == ModeloDatabase.AdoPostgreSQL)
				_IProdutoAdo = new ProdutoAdoPg(_Conexao);
			else	
				throw new NotImplementedException();
		}
		public void Salvar(Produto produto)
		{
			_Conexao.StartTransaction();
			Produto pProduto = null;
			// The previous state is read before saving so the log can show it. It is skipped for
			// Id <= 0 and when logs are off, which leaves pProduto null.
			if(produto.Id > 0 && !_Conexao.DesativarLogs)
				pProduto = _IProdutoAdo.Carregar(produto.Id);
			
			// Runs after the previous state has been read, so that read sees the row as it was
			// before this save.
			_IProdutoAdo.Salvar(produto);
			if(!_Conexao.DesativarLogs)
			{
				string descricao = string.Empty;
				// pProduto being null selects the insert path. This also covers an Id > 0 that had
				// no stored row, which is then logged as an insert.
				if(pProduto == null)
				{
					descricao = string.Format("Inseriu o produto Id:{0}{1}{2}", produto.Id, Environment.NewLine, LogString(produto));
				}
				else
				{
					descricao = string.Format("Alterou o produto Id:{0}{1}", pProduto.Id, Environment.NewLine)
						+ "[Antes]" + Environment.NewLine
						+ LogString(pProduto) + Environment.NewLine
						+ "[Depois]" + Environment.NewLine
						+ LogString(produto);	
				}
				Log log = new Log()
				{
					Origem = TabelaOrigem,
					Operacao = (pProduto == null ? TipoOperacaoLog.Inclusao : TipoOperacaoLog.Alteracao),
					Codigo = produto.Id,
					Descricao = descricao
				};
				new LogDal(_Conexao).Salvar(log);	
			}
			// The commit depends on the base class's InTransaction; when it is false, the open
			// work is left for whoever holds the connection to commit.
			if(InTransaction)
				_Conexao.Commit();
		}
        /**
         * Exclui o produto e suas relações relacionados ao produto
            Como: Fornecedores
         * 
         */
        public void Excluir(long id)
        {
            _Conexao.StartTransaction();

            // The product is loaded first so its state can be logged and its supplier relations
            // found before the row is deleted.
            var produto = _IProdutoAdo.Carregar(id);
            if (produto != null)
            {
                if (!_Conexao.DesativarLogs)
                {
                    Log log = new Log()
                    {
                        Origem = TabelaOrigem,
                        Operacao = TipoOperacaoLog.Exclusao,
                        Codigo = produto.Id,
                        Descricao = string.Format("Excluiu o produto Id:{0}{1}[Antes]{2}{3}", 
                        produto.Id, Environment.NewLine,
                        Environment.NewLine, LogString(produto))
                    };
                    new LogDal(_Conexao).Salvar(log);
                }
                //exclui relação com os fornecedores
                foreach (var pf in new ProdutoFornecedorDal(_Conexao).Listar(produto, null, null, CargaBusca.Simples))
                    new ProdutoFornecedorDal(_Conexao).Excluir(pf.Id);
            }

            // This delete runs even when the product was not found. In that case no log is written
            // and no relations are removed.
            _IProdutoAdo.Excluir(id);

            if (InTransaction)
                _Conexao.Commit();
        }
        /// <summary>
        /// Builds the multi-line text used in log descriptions. TabelaFiscal, UnidadeMedida,
        /// Departamento and GrupoProduto are dereferenced directly and must be non-null.
        /// SubGrupoProduto, Marca and Similaridade use ?. and print empty when missing.
        /// </summary>
        private string LogString(Produto produto)
		{
			return string.Format("Nome: {0}  Tabela fiscal: {1}{2}", produto.Nome, produto.TabelaFiscal.Id, Environment.NewLine)
					+ string.Format("Empresa (id):{0} Status:{1} Unidade: {2}  ", produto.IdEmpresa, produto.Status.GetEnumDescription(), produto.UnidadeMedida.Id)
					+ string.Format("Departamento: {0} Grupo:{1} Subgrupo: {2} Marca:{3}{4}", produto.Departamento.Id, produto.GrupoProduto.Id, produto.SubGrupoProduto?.Id, produto.Marca?.Id, Environment.NewLine)
					+ "Barras: " +produto.Barras + " Referência: " + produto.Referencia + " Tipo: "  + produto.TipoProduto.GetEnumDescription() + " Mult. Venda: " + produto.MultiploVenda.ToString("N6") + "  Peso: " + produto.PesoUnitario.ToString("N6") + " Possui lote:" + (produto.PossuiLote ? "Sim" : "Não") + Environment.NewLine
					+ "Origem mercadoria: " +produto.OrigemMercadoria.GetEnumDescription() + " Ncm: " + produto.Ncm + " Cest: " + produto.Cest + " Benefício Fiscal:" + produto.BeneficioFiscal + " Cnpj Fabricante: " + produto.CnpjFabricante.FormatoCpfCnpj() + Environment.NewLine
					+ "Preço Compra: " + produto.CustoPrecoCompra.ToString("C4") + "  Acréscimo Financeiro: " + produto.CustoAcrescimoFinanceiro.ToString("N4") + "%  Desconto 01: " + produto.CustoDesconto01.ToString("N4") + "%  Desconto 02: " + produto.CustoDesconto02.ToString("N4") + "%  Desconto 03: " + produto.CustoDesconto03.ToString("N4") + "%  Desconto 04: " + produto.CustoDesconto04.ToString("N4") + "%  Desconto 05: " + produto.CustoDesconto05.ToString("N4") + "%  Desconto 06: " + produto.CustoDesconto06.ToString("N4") + "% " + Environment.NewLine
					+ string.Format("Porc. Compra: {0} %  Desc. Diferenciado: {1}  Aliq. IPI (Custo): {2}%  ", produto.CustoPorcentagemCompra.ToString("N4"), produto.CustoDescontoDiferenciado, produto.CustoIpiAliquota.ToString("N4"))
					+ "Icms St: " + produto.CustoIcmsStAliquota.ToString("N4") + "%  Tipo Frete(Custo): " + produto.CustoTipoFrete.GetEnumDescription() + "  Frete(Custo): " + (produto.CustoTipoFrete == TipoFreteProduto.Porcentagem ? produto.CustoFrete.ToString("N4") + "%" : produto.CustoFrete.ToString("C2")) + Environment.NewLine
					+ "Margem bruta: " + produto.MargemBruta.ToString("N4") + "%    Margem markup: " + produto.MargemMarkup.ToString("N4") + "%  Venda valor: " + produto.VendaValor.ToString("C2") +" Comissão: " + produto.ComissaoAliquota.ToString("N4") + "%" + Environment.NewLine
					+ string.Format("Observação: {0} Similaridade:{1}", produto.Observacao, produto.Similaridade?.Id);
		}
		/// <summary>
		/// With any carga other than Completa, this returns the product exactly as the Ado layer
		/// built it. Completa replaces each id-only reference with a full record. Optional
		/// references are reloaded only when their Id is greater than 0, because null?.Id &gt; 0
		/// evaluates to false.
		/// </summary>
		public Produto Carregar(long id, CargaBusca carga = CargaBusca.Completa)
		{
			var produto = _IProdutoAdo.Carregar(id);
			if(produto != null && carga == CargaBusca.Completa)
			{
				produto.UnidadeMedida = new UnidadeMedidaDal(_Conexao).Carregar(produto.UnidadeMedida.Id);
				produto.Departamento = new DepartamentoDal(_Conexao).Carregar(produto.Departamento.Id);
				// The group is loaded with CargaBusca.Completa, so its own nested data comes with
				// it.
				produto.GrupoProduto = new GrupoProdutoDal(_Conexao).Carregar(produto.GrupoProduto.Id, CargaBusca.Completa);
				if(produto.SubGrupoProduto?.Id > 0)
					produto.SubGrupoProduto = new SubGrupoProdutoDal(_Conexao).Carregar(produto.SubGrupoProduto.Id);
				if(produto.Marca?.Id > 0)
					produto.Marca = new MarcaDal(_Conexao).Carregar(produto.Marca.Id);
				produto.TabelaFiscal = new TabelaFiscalDal(_Conexao).Carregar(produto.TabelaFiscal.Id);
				// Suppliers are listed with CargaBusca.Grade. In ProdutoFornecedorDal.Listar that
				// level does not reload products, so ProdutoDal and ProdutoFornecedorDal do not
				// call each other back.
				produto.Fornecedores = new ProdutoFornecedorDal(_Conexao).Listar(produto, null, null, CargaBusca.Grade);
				if(produto.SherwinFormula?.Id > 0)
					produto.SherwinFormula = new SherwinWilliamsFormulaDal(_Conexao).Carregar(produto.SherwinFormula.Id, CargaBusca.Completa);	
				if(produto.Similaridade?.Id > 0)
					produto.Similaridade = new SimilaridadeDal(_Conexao).Carregar(produto.Similaridade.Id);
				// Sample companies are filled only by this method. The other single-product
				// loaders stop at SherwinFormula or Similaridade.
				produto.EmpresasAmostra = new ProdutoAmostraEmpresaDal(_Conexao).Listar(produto);
			}
			return produto;
		}
		/// <summary>
		/// Looks the parameter up by id, then by barcode, then by reference, and moves on whenever
		/// the current match is null or Inativo. For example, "123" is all digits, so id 123 is
		/// tried first. If that product is inactive, barcode "123" is tried, then reference "123".
		/// An inactive final match gives null.
		/// </summary>
		public Produto Pesquisar(string parametro, CargaBusca carga = CargaBusca.Simples)
		{
			if(parametro.IsNull())
				return null;
			Produto produto = null;
			// The id lookup is tried only when OnlyNumber leaves the length unchanged, that is,
			// when the text is all digits.
			if(parametro.OnlyNumber().Length == parametro.Length)
				produto = _IProdutoAdo.Carregar(long.Parse(parametro));

			if(produto == null || produto.Status == StatusProduto.Inativo)
				produto = _IProdutoAdo.CarregarPeloCodigoBarras(parametro);

			if(produto == null || produto.Status == StatusProduto.Inativo)
				produto = _IProdutoAdo.CarregarPelaReferencia(parametro);
			
			// The full reload happens only for an active match, so no time is spent enriching a
			// product that will be discarded below.
			if(produto != null && produto.Status != StatusProduto.Inativo && carga == CargaBusca.Completa)
				produto = Carregar(produto.Id, carga);

			if(produto != null && produto.Status == StatusProduto.Inativo)
				return null;
			
			return produto;
		}
		/// <summary>
		/// Loads through _IProdutoAdo.CarregarBase and uses the same enrichment as Carregar,
		/// without Similaridade and EmpresasAmostra.
		/// </summary>
		public Produto CarregarBase(string _produto, string _base, string embalagem, CargaBusca carga)
		{
			var produto = _IProdutoAdo.CarregarBase(_produto, _base, embalagem);
			if(produto != null && carga == CargaBusca.Completa)
			{
				produto.UnidadeMedida = new UnidadeMedidaDal(_Conexao).Carregar(produto.UnidadeMedida.Id);
				produto.Departamento = new DepartamentoDal(_Conexao).Carregar(produto.Departamento.Id);
				produto.GrupoProduto = new GrupoProdutoDal(_Conexao).Carregar(produto.GrupoProduto.Id, CargaBusca.Completa);
				if(produto.SubGrupoProduto?.Id > 0)
					produto.SubGrupoProduto = new SubGrupoProdutoDal(_Conexao).Carregar(produto.SubGrupoProduto.Id);
				if(produto.Marca?.Id > 0)
					produto.Marca = new MarcaDal(_Conexao).Carregar(produto.Marca.Id);
				produto.TabelaFiscal = new TabelaFiscalDal(_Conexao).Carregar(produto.TabelaFiscal.Id);
				produto.Fornecedores = new ProdutoFornecedorDal(_Conexao).Listar(produto, null, null, CargaBusca.Grade);
				if(produto.SherwinFormula?.Id > 0)
					produto.SherwinFormula = new SherwinWilliamsFormulaDal(_Conexao).Carregar(produto.SherwinFormula.Id, CargaBusca.Completa);	
			}
			return produto;
		}
		/// <summary>
		/// Same enrichment as CarregarBase, applied to the product returned for the given corante.
		/// </summary>
		public Produto CarregarCorante(string corante, CargaBusca carga)
		{
			var produto = _IProdutoAdo.CarregarCorante(corante);
			if(produto != null && carga == CargaBusca.Completa)
			{
				produto.UnidadeMedida = new UnidadeMedidaDal(_Conexao).Carregar(produto.UnidadeMedida.Id);
				produto.Departamento = new DepartamentoDal(_Conexao).Carregar(produto.Departamento.Id);
				produto.GrupoProduto = new GrupoProdutoDal(_Conexao).Carregar(produto.GrupoProduto.Id, CargaBusca.Completa);
				if(produto.SubGrupoProduto?.Id > 0)
					produto.SubGrupoProduto = new SubGrupoProdutoDal(_Conexao).Carregar(produto.SubGrupoProduto.Id);
				if(produto.Marca?.Id > 0)
					produto.Marca = new MarcaDal(_Conexao).Carregar(produto.Marca.Id);
				produto.TabelaFiscal = new TabelaFiscalDal(_Conexao).Carregar(produto.TabelaFiscal.Id);
				produto.Fornecedores = new ProdutoFornecedorDal(_Conexao).Listar(produto, null, null, CargaBusca.Grade);
				if(produto.SherwinFormula?.Id > 0)
					produto.SherwinFormula = new SherwinWilliamsFormulaDal(_Conexao).Carregar(produto.SherwinFormula.Id, CargaBusca.Completa);	
			}
			return produto;
		}
		/// <summary>
		/// Same enrichment as CarregarBase, applied to the product that _IProdutoAdo finds for the
		/// given formula.
		/// </summary>
		public Produto CarregarFormula(SherwinWilliamsFormula formula, CargaBusca carga)
		{
			var produto = _IProdutoAdo.CarregarFormula(formula);
			if(produto != null && carga == CargaBusca.Completa)
			{
				produto.UnidadeMedida = new UnidadeMedidaDal(_Conexao).Carregar(produto.UnidadeMedida.Id);
				produto.Departamento = new DepartamentoDal(_Conexao).Carregar(produto.Departamento.Id);
				produto.GrupoProduto = new GrupoProdutoDal(_Conexao).Carregar(produto.GrupoProduto.Id, CargaBusca.Completa);
				if(produto.SubGrupoProduto?.Id > 0)
					produto.SubGrupoProduto = new SubGrupoProdutoDal(_Conexao).Carregar(produto.SubGrupoProduto.Id);
				if(produto.Marca?.Id > 0)
					produto.Marca = new MarcaDal(_Conexao).Carregar(produto.Marca.Id);
				produto.TabelaFiscal = new TabelaFiscalDal(_Conexao).Carregar(produto.TabelaFiscal.Id);
				produto.Fornecedores = new ProdutoFornecedorDal(_Conexao).Listar(produto, null, null, CargaBusca.Grade);
				if(produto.SherwinFormula?.Id > 0)
					produto.SherwinFormula = new SherwinWilliamsFormulaDal(_Conexao).Carregar(produto.SherwinFormula.Id, CargaBusca.Completa);	
			}
			return produto;
        }
        /// <summary>
        /// Carrega o produto de referencia para a Similaridade informada
        /// </summary>
        /// <param name="similaridade"></param>
        /// <param name="carga"></param>
        /// <returns></returns>
        public Produto CarregarSimilaridade(Similaridade similaridade, CargaBusca carga)
        {
            // Unlike CarregarBase, this enrichment also loads Similaridade, but it still leaves
            // EmpresasAmostra unset.
            var produto = _IProdutoAdo.CarregarSimilaridade(similaridade);
            if (produto != null && carga == CargaBusca.Completa)
            {
                produto.UnidadeMedida = new UnidadeMedidaDal(_Conexao).Carregar(produto.UnidadeMedida.Id);
                produto.Departamento = new DepartamentoDal(_Conexao).Carregar(produto.Departamento.Id);
                produto.GrupoProduto = new GrupoProdutoDal(_Conexao).Carregar(produto.GrupoProduto.Id, CargaBusca.Completa);
                if (produto.SubGrupoProduto?.Id > 0)
                    produto.SubGrupoProduto = new SubGrupoProdutoDal(_Conexao).Carregar(produto.SubGrupoProduto.Id);
                if (produto.Marca?.Id > 0)
                    produto.Marca = new MarcaDal(_Conexao).Carregar(produto.Marca.Id);
                produto.TabelaFiscal = new TabelaFiscalDal(_Conexao).Carregar(produto.TabelaFiscal.Id);
                produto.Fornecedores = new ProdutoFornecedorDal(_Conexao).Listar(produto, null, null, CargaBusca.Grade);
                if (produto.SherwinFormula?.Id > 0)
                    produto.SherwinFormula = new SherwinWilliamsFormulaDal(_Conexao).Carregar(produto.SherwinFormula.Id, CargaBusca.Completa);
                if (produto.Similaridade?.Id > 0)
                    produto.Similaridade = new SimilaridadeDal(_Conexao).Carregar(produto.Similaridade.Id);
            }
            return produto;
        }
        public List<Produto> ListarPeloCodigoBarras(string barras, CargaBusca carga)
		{
			// Returns the Ado list as it is; no reference objects are filled in, whatever carga
			// is.
			return _IProdutoAdo.ListarPeloCodigoBarras(barras);
		}
		public Produto CarregarPeloCodigoBarras(string barras, CargaBusca carga)
		{
			// The barcode match is then reloaded through Carregar with the caller's carga. If the
			// reload returns null, the first match is kept.
			var produto = _IProdutoAdo.CarregarPeloCodigoBarras(barras);
			if(produto != null)
				produto = Carregar(produto.Id, carga) ?? produto;
			return produto;
		}
		public Produto CarregarPelaReferencia(string referencia, CargaBusca carga)
		{
			var produto =  _IProdutoAdo.CarregarPelaReferencia(referencia);
			// Only Completa triggers a reload by Id; any other carga returns the Ado result
			// unchanged.
			if(produto != null && carga == CargaBusca.Completa)
				return Carregar(produto.Id, carga);
			return produto;
		}
		public List<Produto> Listar(Empresa empresa = null, TipoProduto? tipo = null, 
									StatusProduto[] status = null, string nome = null, 
									Departamento departamento = null, GrupoProduto grupo = null, 
									Marca marca = null, Pessoa fornecedor = null,
									bool somenteComEstoque = false, bool somenteComSaldo = false, 
									bool ocultartintas = false, Similaridade similaridade = null, 
									bool? isEstoque = null, bool? usaEtiqueta = null, bool?	isAmostra = null, bool? hasVendas = null, CargaBusca carga = CargaBusca.Grade)
		{
			// The filters and carga go directly to the Ado query. Only Completa adds per-product
			// loading afterwards, with one lookup per reference for each product.
			var produtos = _IProdutoAdo.Listar(empresa, tipo, status, nome, departamento, grupo, marca, fornecedor, somenteComEstoque, somenteComSaldo, ocultartintas, similaridade, isEstoque, usaEtiqueta, isAmostra, hasVendas, carga);
			if(carga == CargaBusca.Completa)
			{
				foreach(var produto in produtos)
				{
					produto.UnidadeMedida = new UnidadeMedidaDal(_Conexao).Carregar(produto.UnidadeMedida.Id);
					// When a filter object was passed, that same object is assigned to every
					// product instead of being loaded again. When the filter is null, each
					// product's own Id is loaded. The same rule applies to grupo, marca and
					// similaridade.
					produto.Departamento = departamento ?? new DepartamentoDal(_Conexao).Carregar(produto.Departamento.Id);
					produto.GrupoProduto = grupo ?? new GrupoProdutoDal(_Conexao).Carregar(produto.GrupoProduto.Id, CargaBusca.Completa);
					if(produto.SubGrupoProduto?.Id > 0)
						produto.SubGrupoProduto = new SubGrupoProdutoDal(_Conexao).Carregar(produto.SubGrupoProduto.Id);
					if(produto.Marca?.Id > 0)
						produto.Marca = marca ?? new MarcaDal(_Conexao).Carregar(produto.Marca.Id);
					produto.TabelaFiscal = new TabelaFiscalDal(_Conexao).Carregar(produto.TabelaFiscal.Id);
					produto.Fornecedores = new ProdutoFornecedorDal(_Conexao).Listar(produto, null, null, CargaBusca.Grade);
					if(produto.SherwinFormula?.Id > 0)
						produto.SherwinFormula = new SherwinWilliamsFormulaDal(_Conexao).Carregar(produto.SherwinFormula.Id, CargaBusca.Simples);
					if(produto.Similaridade?.Id > 0)
						produto.Similaridade = similaridade ?? new SimilaridadeDal(_Conexao).Carregar(produto.Similaridade.Id);
				}
			}
			return produtos;		
		}
	}
}
