/*
 * Declares an internal contract for ProdutoCustoMedio records keyed by long ids, with per-Produto
 * listing and a single Ultimo record per Produto.
 */
using System.Collections.Generic;
using Lorlaren.Core.Model;

namespace Lorlaren.Core.Dal.Ado
{
	internal interface IProdutoCustoMedioAdo
	{
		void Salvar(ProdutoCustoMedio custo);
		void Excluir(long id);
		ProdutoCustoMedio Carregar(long id);
		ProdutoCustoMedio Ultimo(Produto produto);
		List<ProdutoCustoMedio> Listar(Produto produto);
	}
}
