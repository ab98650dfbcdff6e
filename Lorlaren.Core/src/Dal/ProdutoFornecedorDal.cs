/*
 * Saves, deletes and loads product-supplier relations through a PostgreSQL Ado object. Each write
 * runs inside a transaction on the shared connection and, when logs are on, writes a Log keyed by
 * the product id and the supplier id. ProdutoDal calls Listar with Grade to fill a product's
 * supplier list, and calls Excluir for each relation when a product is deleted.
 */
using System;
using System.Collections.Generic;
using Lorlaren.Tools;
using Lorlaren.Core.Dal.Ado;
using Lorlaren.Core.Dal.Ado.Postgresql;
using Lorlaren.Core.Model;
namespace Lorlaren.Core.Dal
{
	public sealed class ProdutoFornecedorDal : ClasseDal
	{
		public const string TabelaOrigem = "Relação Produto-Fornecedor";

		/// <summary>
		/// Set once by the constructor; any ModeloDatabase other than AdoPostgreSQL throws
		/// NotImplementedException.
		/// </summary>
		IProdutoFornecedorAdo _IProdutoFornecedorAdo;
		public ProdutoFornecedorDal(Conexao conexao) : base(conexao)
		{
			if(_Conexao.Configuracao.ModeloDatabase == ModeloDatabase.AdoPostgreSQL)
				_IProdutoFornecedorAdo = new ProdutoFornecedorAdoPg(_Conexao);
			else	
				throw new NotImplementedException();
		}
		public void Salvar(ProdutoFornecedor prodforn)
		{
			_Conexao.StartTransaction();
			ProdutoFornecedor pProdForn = null;
			// The previous relation is read before saving, and only for an existing Id with logs
			// enabled. A null result selects the insert wording below.
			if(prodforn.Id > 0 && !_Conexao.DesativarLogs)
				pProdForn = _IProdutoFornecedorAdo.Carregar(prodforn.Id);
			
			_IProdutoFornecedorAdo.Salvar(prodforn);
			if(!_Conexao.DesativarLogs)
			{
				string descricao = string.Empty;
				if(pProdForn == null)
				{
					descricao = string.Format("Inseriu a relação ID: {0}.{1}{2}", prodforn.Id, Environment.NewLine, LogString(prodforn));
				}
				else
				{
					descricao = string.Format("Alterou a relação ID: {0}{1}", pProdForn.Id, Environment.NewLine)
						+ "[Antes]" + Environment.NewLine
						+ LogString(pProdForn)
						+ "[Depois]" + Environment.NewLine
						+ LogString(prodforn);	
				}
				Log log = new Log()
				{
					Origem = TabelaOrigem,
					Operacao = (pProdForn == null ? TipoOperacaoLog.Inclusao : TipoOperacaoLog.Alteracao),
					Codigo = prodforn.Produto.Id,
					Codigo2 = prodforn.Fornecedor.Id,
					Descricao = descricao
				};
				new LogDal(_Conexao).Salvar(log);	
			}
			if(InTransaction)
				_Conexao.Commit();
		}
		public void Excluir(long id)
		{
			_Conexao.StartTransaction();
			if(!_Conexao.DesativarLogs)
			{
				// The relation is loaded only for logging. With logs off, the delete proceeds
				// without reading the row.
				var pf = _IProdutoFornecedorAdo.Carregar(id);
				if(pf != null)
				{
					Log log = new Log()
						{
							Origem = TabelaOrigem,
							Operacao = TipoOperacaoLog.Exclusao,
							Codigo = pf.Produto.Id,
							Codigo2 = pf.Fornecedor.Id,
							Descricao = string.Format("Excluiu a relação ID: {0}{1}", pf.Id, Environment.NewLine)
							+ "[Antes]" + Environment.NewLine
							+ LogString(pf)
						};
					new LogDal(_Conexao).Salvar(log);	
				}
			}
			_IProdutoFornecedorAdo.Excluir(id);
			if(InTransaction)
				_Conexao.Commit();
		}
		/// <summary>
		/// UnidadeMedida, Produto and Fornecedor are dereferenced directly, so each must be set.
		/// </summary>
		private string LogString(ProdutoFornecedor prodforn)
		{
			return string.Format("Produto: {0} Fornecedor:{1} Cod. Int. Fornecedor: {2}", prodforn.Produto.Id, prodforn.Fornecedor.Id, prodforn.CodigoFornecedor)
					+ string.Format("Multiplo: {0:N6} Conversão: {1:N6} Unidade: {2}", prodforn.MultiploCompra, prodforn.ConversaoUnidade, prodforn.UnidadeMedida.Id);
		}
		public ProdutoFornecedor Carregar(long id)
		{
			var prodforn = _IProdutoFornecedorAdo.Carregar(id);
			if(prodforn != null)
			{
				// Product and supplier are always reloaded at Simples level, whatever the caller
				// needs, so one relation costs two extra lookups.
				prodforn.Produto = new ProdutoDal(_Conexao).Carregar(prodforn.Produto.Id, CargaBusca.Simples);
				prodforn.Fornecedor = new PessoaDal(_Conexao).Carregar(prodforn.Fornecedor.Id, CargaBusca.Simples);
			}
			return prodforn;
		}
		public List<ProdutoFornecedor> Listar(Produto produto = null, Pessoa fornecedor = null,  string codigofornec = null, CargaBusca carga = CargaBusca.Grade)
		{
			var lista = _IProdutoFornecedorAdo.Listar(produto, fornecedor, codigofornec, carga);
			foreach(var item in lista)
			{
				if(carga == CargaBusca.Completa)
				{
					// In Completa mode, a passed produto or fornecedor is reused for every item.
					// Otherwise each item's own id is loaded at Simples level, and Grade or
					// Simples leave the items as the Ado layer returned them.
					item.Produto = produto ?? new ProdutoDal(_Conexao).Carregar(item.Produto.Id, CargaBusca.Simples);
					item.Fornecedor = fornecedor ?? new PessoaDal(_Conexao).Carregar(item.Fornecedor.Id, CargaBusca.Simples);
				}
			}
			return lista;
		}
	}
}
