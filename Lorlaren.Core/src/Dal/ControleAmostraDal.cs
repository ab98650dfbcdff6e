/*
 * Filters a list of sample products in memory and annotates them. Each product's per-company
 * entries can first be narrowed to one company. Each remaining entry then gets a piece count from
 * location totals keyed by product and company. Company, shortage, showroom and book filters run
 * in sequence, each building a new list. The caller's product objects are changed in place.
 */
using System.Collections.Generic;
using System.Linq;
using Lorlaren.Core.Dal.Ado;
using Lorlaren.Core.Dal.Ado.Postgresql;
using Lorlaren.Core.Model;

namespace Lorlaren.Core.Dal
{
    public sealed class ControleAmostraDal : ClasseDal
    {
        public ControleAmostraDal(Conexao conexao) : base(conexao)
        {
        }

        public List<Produto> Filtrar(List<Produto> amostras,
                                     Empresa empresaUnica = null,
                                     Empresa filtroEmpresa = null,
                                     bool filtroEmpresaInvertido = false,
                                     bool somenteEmFalta = false,
                                     bool? isShowroom = null,
                                     bool? isLivro = null)
        {
            // A null input yields a new empty list, while an empty list is returned as the same
            // instance.
            if (amostras == null || !amostras.Any())
                return amostras ?? new List<Produto>();

            if (empresaUnica?.Id > 0)
            {
                foreach (var produto in amostras)
                {
                    // Replacing the entry list means later counts and filters only see this
                    // company's entries.
                    produto.EmpresasAmostra = produto.EmpresasAmostra.Where(x => x.Empresa.Id == empresaUnica.Id).ToList();
                }
            }

            var totalLocalizacaoByProdutoId = new AmostraItemLocalizacaoDal(_Conexao).ContarUnidadesAtuais(empresaUnica);

            foreach (var produto in amostras)
            {
                foreach (var empPrd in produto.EmpresasAmostra)
                {
                    // A (product, company) pair missing from the totals gets 0; for example,
                    // product 5 at company 2 with no key gets 0.
                    empPrd.TotalPecasProxy = totalLocalizacaoByProdutoId.TryGetValue((produto.Id, empPrd.Empresa.Id), out var total) ? total : 0;
                }
            }

            if (filtroEmpresa?.Id > 0)
            {
                // Inverted mode keeps products with no sample entry flagged for that company,
                // including products that lack the company entirely.
                amostras = filtroEmpresaInvertido
                    ? amostras.Where(x => !x.EmpresasAmostra.Any(y => y.Empresa.Id == filtroEmpresa.Id && y.IsAmostra)).ToList()
                    : amostras.Where(x => x.EmpresasAmostra.Any(y => y.Empresa.Id == filtroEmpresa.Id && y.IsAmostra)).ToList();
            }

            if (somenteEmFalta)
            {
                amostras = amostras.Where(x => x.EmpresasAmostra.Any(y => y.IsEmFalta)).ToList();
            }
            if (isShowroom != null)
            {
                // A product passes if any one of its entries matches, not all of them.
                amostras = amostras.Where(x => x.EmpresasAmostra.Any(y => y.IsShowRoom == isShowroom.Value)).ToList();
            }

            if (isLivro != null)
            {
                amostras = amostras.Where(x => x.EmpresasAmostra.Any(y => y.IsLivro == isLivro.Value)).ToList();
            }

            return amostras;
        }
    }
}
