/*
 * Declares an internal contract for Produto records keyed by long ids, with single-record lookups
 * by base, corante, formula, similaridade, CodigoBarras or referencia, and a broad filtered
 * listing.
 */
using System.Collections.Generic;
using Lorlaren.Core.Model;

namespace Lorlaren.Core.Dal.Ado
{
    internal interface IProdutoAdo
    {
        void Salvar(Produto produto);
        void Excluir(long id);
        Produto Carregar(long id);
        Produto CarregarBase(string produto, string _base, string embalagem);
        Produto CarregarCorante(string corante);
        Produto CarregarFormula(SherwinWilliamsFormula formula);
        Produto CarregarSimilaridade(Similaridade similaridade);
        Produto CarregarPeloCodigoBarras(string barras);
        /// <summary>
        /// Unlike CarregarPeloCodigoBarras, this returns a list for the same barras string.
        /// </summary>
        List<Produto> ListarPeloCodigoBarras(string barras);
        Produto CarregarPelaReferencia(string referencia);

        /// <summary>
        /// status is an array, so several StatusProduto values can be passed at once; three plain
        /// bool flags must always be given, while four others are nullable.
        /// </summary>
        List<Produto> Listar(Empresa empresa,
            TipoProduto? tipo,
            StatusProduto[] status,
            string nome,
            Departamento departamento,
            GrupoProduto grupo,
            Marca marca,
            Pessoa fornecedor,
            bool somenteComEstoque,
            bool somenteComSaldo,
            bool ocultartintas,
            Similaridade similaridade,
            bool? isEstoque,
            bool? usaEtiqueta,
            bool? isAmostra,
            bool? hasVendas,
            CargaBusca carga);
    }
}
