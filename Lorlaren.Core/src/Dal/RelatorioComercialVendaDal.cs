/*
 * Serves the commercial sales reports. The constructor picks the PostgreSQL ADO implementation of
 * the report queries, and most public methods hand their filters straight to that object and
 * return its rows unchanged. Two methods do work of their own. CarregarNomes fills display names
 * on grouped rows of the type VendaAgrupada and DevolucaoAgrupada return, reading their Id arrays
 * and loading each referenced entity through its own Dal class on the same connection.
 * ProdutosNaoVendidosDias sorts its result by product name before returning it.
 */
using Lorlaren.Core.Dal.Ado;
using Lorlaren.Core.Dal.Ado.Postgresql;
using Lorlaren.Core.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lorlaren.Core.Dal
{
	public sealed class RelatorioComercialVendaDal : ClasseDal
	{
		/// <summary>
		/// The query implementation is chosen once in the constructor. Every report method except
		/// CarregarNomes goes through it.
		/// </summary>
		private Lorlaren.Core.Dal.Ado.IRelatorioComercialVendaAdo _IRelatorioComercialVendaAdo;
		public RelatorioComercialVendaDal(Conexao conexao) : base(conexao)
		{
			// Only the PostgreSQL model is handled. Any other ModeloDatabase makes construction
			// fail with NotSupportedException, so no instance ever exists with this field unset.
			if (this._Conexao.Configuracao.ModeloDatabase == ModeloDatabase.AdoPostgreSQL)
			{
				this._IRelatorioComercialVendaAdo = new RelatorioComercialVendaAdoPg(this._Conexao);
				return;
			}
			throw new NotSupportedException();
		}
		/// <summary>
		/// Passes the grouping, the date range and every filter straight to the ADO layer. This
		/// method does no checks of its own on null filters or on the order of the dates.
		/// </summary>
		public List<RelatorioVendaAgrupada> VendaAgrupada(RelatorioVendaAgrupador agrupador, Empresa empresa, DateTimeOffset datai, DateTimeOffset dataf, Pessoa cliente, GrupoPessoa grupocliente, Pessoa comissionado, Pessoa fornecedor, GrupoPessoa grupofornecedor, Produto produto, Marca marca, Departamento departamento, GrupoProduto grupoproduto, SubGrupoProduto subgrupoproduto, Indicacao indicacao)
		{
			return this._IRelatorioComercialVendaAdo.VendaAgrupada(agrupador, empresa, datai, dataf, cliente, grupocliente, comissionado, fornecedor, grupofornecedor, produto, marca, departamento, grupoproduto, subgrupoproduto, indicacao);
		}
		/// <summary>
		/// Takes the same filter set as VendaAgrupada and forwards it the same way, to the ADO
		/// layer's DevolucaoAgrupada query.
		/// </summary>
		public List<RelatorioVendaAgrupada> DevolucaoAgrupada(RelatorioVendaAgrupador agrupador, Empresa empresa, DateTimeOffset datai, DateTimeOffset dataf, Pessoa cliente, GrupoPessoa grupocliente, Pessoa comissionado, Pessoa fornecedor, GrupoPessoa grupofornecedor, Produto produto, Marca marca, Departamento departamento, GrupoProduto grupoproduto, SubGrupoProduto subgrupoproduto, Indicacao indicacao)
		{
			return this._IRelatorioComercialVendaAdo.DevolucaoAgrupada(agrupador, empresa, datai, dataf, cliente, grupocliente, comissionado, fornecedor, grupofornecedor, produto, marca, departamento, grupoproduto, subgrupoproduto, indicacao);
		}
		/// <summary>
		/// Rebuilds Nome on each row from its Id array. Every positive id is looked up with the Dal
		/// that matches agrupador, and its name is appended followed by ", ". The trailing
		/// separator is then cut. Each id costs a new Dal object and a separate load on the shared
		/// connection, so a long list makes one lookup per id.
		/// </summary>
		public void CarregarNomes(RelatorioVendaAgrupador agrupador, List<RelatorioVendaAgrupada> lista)
		{
			foreach (RelatorioVendaAgrupada current in lista)
			{
				// Nome is reset first so that calling this twice on the same list does not
				// duplicate names. A null Id leaves Nome empty.
				current.Nome = string.Empty;
				if (current.Id != null)
				{
					long[] id = current.Id;
					for (int i = 0; i < id.Length; i++)
					{
						long num = id[i];
						// Zero and negative ids are skipped, so they add neither a name nor a
						// separator.
						if (num > 0L)
						{
							// An agrupador value with no case here adds nothing, which leaves Nome
							// empty for those rows.
							switch (agrupador)
							{
							case RelatorioVendaAgrupador.Vendedor:
							case RelatorioVendaAgrupador.Parceiro:
								current.Nome += new PessoaDal(this._Conexao).Carregar(num, CargaBusca.Simples).NomeFantasia + ", ";
								break;
							case RelatorioVendaAgrupador.Marca:
								// These loaders take int keys, so the long id is cast to int.
								// Vendedor, Parceiro and Produto keep the long.
								current.Nome += new MarcaDal(this._Conexao).Carregar((int)num).Nome + ", ";
								break;
							case RelatorioVendaAgrupador.GrupoProduto:
								current.Nome += new GrupoProdutoDal(this._Conexao).Carregar((int)num, CargaBusca.Simples).Nome + ", ";
								break;
							case RelatorioVendaAgrupador.SubGrupoProduto:
								current.Nome += new SubGrupoProdutoDal(this._Conexao).Carregar((int)num).Nome + ", ";
								break;
							case RelatorioVendaAgrupador.Produto:
								current.Nome += new ProdutoDal(this._Conexao).Carregar(num, CargaBusca.Simples).Nome + ", ";
								break;
							case RelatorioVendaAgrupador.Empresa:
								current.Nome += new EmpresaDal(this._Conexao).Carregar((int)num, CargaBusca.Simples).NomeFantasia + ", ";
								break;
							case RelatorioVendaAgrupador.Departamento:
								current.Nome += new DepartamentoDal(this._Conexao).Carregar((int)num).Nome + ", ";
								break;
							case RelatorioVendaAgrupador.GrupoSubGrupoProduto:
								current.Nome += new GrupoProdutoDal(this._Conexao).Carregar((int)num, CargaBusca.Simples).Nome + ", ";
								// The group name goes into Nome as usual. The subgroup name comes
								// from the first Id2 entry, only when that entry is positive, and
								// it replaces Nome2 rather than being appended. It is therefore
								// set again for each positive id in Id.
								if (current.Id2.Any<long>() && current.Id2.FirstOrDefault<long>() > 0L)
								{
									current.Nome2 = new SubGrupoProdutoDal(this._Conexao).Carregar((int)current.Id2.FirstOrDefault<long>()).Nome;
								}
								break;
							case RelatorioVendaAgrupador.Indicacao:
								current.Nome += new IndicacaoDal(this._Conexao).Carregar((int)num).Nome + ", ";
								break;
							}
						}
					}
				}
				// Strips the final ", " left by the loop. For example, ids 5 and 7 that load
				// "Alfa" and "Beta" give "Alfa, Beta, " (12 chars), which is cut to "Alfa, Beta".
				// An empty Nome is left as it is.
				if (current.Nome.Length > 3)
				{
					current.Nome = current.Nome.Substring(0, current.Nome.Length - 2);
				}
			}
		}
		/// <summary>
		/// Rows from the ADO query are reordered by product Nome with the default string comparer
		/// before returning. A null isEstoque is passed through as is.
		/// </summary>
		public List<Produto> ProdutosNaoVendidosDias(Empresa empresa, int dias, bool? isEstoque = null)
		{
			return (from produto in this._IRelatorioComercialVendaAdo.ProdutosNaoVendidosDias(empresa, dias, isEstoque)
			orderby produto.Nome
			select produto).ToList<Produto>();
		}
		/// <summary>
		/// The delivery reports take nullable DateTime bounds instead of DateTimeOffset. A null
		/// bound is passed on unchanged along with the filters.
		/// </summary>
		public List<RelatorioEntregaRealizada> EntregasRealizadas(Empresa empresa, DateTime? datai, DateTime? dataf, Pessoa comissionado, Pessoa cliente, GrupoPessoa grupocliente, Pessoa fornecedor, GrupoPessoa grupofornecedor, Marca marca, Departamento departamento, Produto produto, GrupoProduto grupoproduto, SubGrupoProduto subgrupoproduto, Indicacao indicacao)
		{
			return this._IRelatorioComercialVendaAdo.EntregasRealizadas(empresa, datai, dataf, comissionado, cliente, grupocliente, fornecedor, grupofornecedor, marca, departamento, produto, grupoproduto, subgrupoproduto, indicacao);
		}
		public List<RelatorioEntregaSemNotaFiscal> EntregasSemNotaFiscal(Empresa empresa, DateTime? datai, DateTime? dataf, Pessoa comissionado, Pessoa cliente, GrupoPessoa grupocliente, Pessoa fornecedor, GrupoPessoa grupofornecedor, Marca marca, Departamento departamento, Produto produto, GrupoProduto grupoproduto, SubGrupoProduto subgrupoproduto, Indicacao indicacao)
		{
			return this._IRelatorioComercialVendaAdo.EntregasSemNotaFiscal(empresa, datai, dataf, comissionado, cliente, grupocliente, fornecedor, grupofornecedor, marca, departamento, produto, grupoproduto, subgrupoproduto, indicacao);
		}
		public List<RelatorioEntregaProgramadoXNaoProgramado> EntregasProgramadoXNaoProgramado(Empresa empresa, DateTime? datai, DateTime? dataf, Pessoa comissionado, Pessoa cliente, GrupoPessoa grupocliente, Pessoa fornecedor, GrupoPessoa grupofornecedor, Marca marca, Departamento departamento, Produto produto, GrupoProduto grupoproduto, SubGrupoProduto subgrupoproduto, Indicacao indicacao)
		{
			return this._IRelatorioComercialVendaAdo.EntregasProgramadoXNaoProgramado(empresa, datai, dataf, comissionado, cliente, grupocliente, fornecedor, grupofornecedor, marca, departamento, produto, grupoproduto, subgrupoproduto, indicacao);
		}
		/// <summary>
		/// The analysis methods default every filter to null, so callers can give only the date
		/// range. Only the sales variants take tipo and status; the Devolucao variants do not.
		/// </summary>
		public List<VendaAnaliseDoisPeriodos> AnaliseSortimento(DateTimeOffset datai, DateTimeOffset dataf, Empresa empresa = null, Departamento departamento = null, Marca marca = null, GrupoProduto grupoproduto = null, SubGrupoProduto subgrupoproduto = null, TipoVenda? tipo = null, StatusVenda? status = null)
		{
			return this._IRelatorioComercialVendaAdo.AnaliseSortimento(datai, dataf, empresa, departamento, marca, grupoproduto, subgrupoproduto, tipo, status);
		}
		public List<VendaAnaliseDoisPeriodos> AnaliseSortimentoDevolucao(DateTimeOffset datai, DateTimeOffset dataf, Empresa empresa = null, Departamento departamento = null, Marca marca = null, GrupoProduto grupoproduto = null, SubGrupoProduto subgrupoproduto = null)
		{
			return this._IRelatorioComercialVendaAdo.AnaliseSortimentoDevolucao(datai, dataf, empresa, departamento, marca, grupoproduto, subgrupoproduto);
		}
		public List<VendaAnaliseDoisPeriodos> AnaliseContribuicao(DateTimeOffset datai, DateTimeOffset dataf, Empresa empresa = null, TipoVenda? tipo = null, StatusVenda? status = null)
		{
			return this._IRelatorioComercialVendaAdo.AnaliseContribuicao(datai, dataf, empresa, tipo, status);
		}
		public List<VendaAnaliseDoisPeriodos> AnaliseContribuicaoDevolucao(DateTimeOffset datai, DateTimeOffset dataf, Empresa empresa = null)
		{
			return this._IRelatorioComercialVendaAdo.AnaliseContribuicaoDevolucao(datai, dataf, empresa);
		}
		/// <summary>
		/// incluirdevolucao defaults to true and is forwarded with the other arguments.
		/// </summary>
		public List<VendaFormaCobranca> VendaPorFormaCobranca(DateTimeOffset datai, DateTimeOffset dataf, Empresa empresa = null, bool incluirdevolucao = true)
		{
			return this._IRelatorioComercialVendaAdo.VendaPorFormaCobranca(datai, dataf, empresa, incluirdevolucao);
		}
		/// <summary>
		/// dias is forwarded without validation, so a zero or negative value reaches the query as
		/// given.
		/// </summary>
		public List<RelatorioParceiro> ParceirosNaoVenderamDias(Empresa empresa, int dias)
		{
			return this._IRelatorioComercialVendaAdo.ParceirosNaoVenderamDias(empresa, dias);
		}
		public List<RelatorioParceiro> ParceirosNaoCompraramDias(Empresa empresa, int dias)
		{
			return this._IRelatorioComercialVendaAdo.ParceirosNaoCompraramDias(empresa, dias);
		}
	}
}
