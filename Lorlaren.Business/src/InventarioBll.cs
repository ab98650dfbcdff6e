using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lorlaren.Business
{
    /// <summary>
    /// Stock inventory at a date, built from the stock movements up to that date.
    /// </summary>
    public static class InventarioBll
    {
        /// <summary>
        /// Lists the stock of each product at the end of the given day, one line per product, or
        /// per product and depósito and/or lot when asked to keep them apart. The quantity is the
        /// physical stock, or the stock less reservations when reservations are not ignored. Each
        /// line is valued by the chosen price: cost, average cost, sale price, or for SPED the
        /// average cost (the cost when no average is known). The defaults give what the SPED
        /// block H needs: every product with a positive balance, valued for SPED.
        /// </summary>
        public static List<Inventario> Listar(Conexao conexao, DateTime data, Empresa empresa = null, Deposito deposito = null, Produto produto = null,
            GrupoProduto grupo = null, Marca marca = null, Departamento departamento = null, Pessoa fornecedor = null,
            bool separarDeposito = false, bool separarLote = false, InventarioTipoValor tipoValor = InventarioTipoValor.Sped,
            bool somenteComSaldo = true, bool ignorarReserva = true, StatusProduto[] status = null)
        {
            var saldos = new EstoqueMovimentacaoDal(conexao).ListarSaldoEstoque(data.Date.AddDays(1).AddTicks(-1), empresa, deposito?.Id > 0 ? deposito : null, produto?.Id > 0 ? produto : null, CargaBusca.Grade);

            HashSet<long> doFornecedor = null;
            if (fornecedor?.Id > 0)
                doFornecedor = new HashSet<long>(new ProdutoFornecedorDal(conexao).Listar(null, fornecedor).Select(pf => pf.Produto.Id));

            var produtos = new Dictionary<long, Produto>();
            var inventario = new List<Inventario>();
            foreach (var grupoLinhas in saldos.GroupBy(s => new { s.Produto.Id, Deposito = separarDeposito ? s.Deposito?.Id : null, Lote = separarLote ? (s.Lote ?? string.Empty) : null }))
            {
                if (!produtos.TryGetValue(grupoLinhas.Key.Id, out Produto p))
                    produtos[grupoLinhas.Key.Id] = p = new ProdutoDal(conexao).Carregar(grupoLinhas.Key.Id, CargaBusca.Simples);
                if (p == null
                    || (grupo?.Id > 0 && p.GrupoProduto?.Id != grupo.Id)
                    || (marca?.Id > 0 && p.Marca?.Id != marca.Id)
                    || (departamento?.Id > 0 && p.Departamento?.Id != departamento.Id)
                    || (doFornecedor != null && !doFornecedor.Contains(p.Id))
                    || (status != null && status.Length > 0 && !status.Contains(p.Status)))
                    continue;

                decimal quantidade = grupoLinhas.Sum(s => ignorarReserva ? s.Quantidade : s.Quantidade - s.Reservado);
                if (somenteComSaldo && quantidade <= 0)
                    continue;

                decimal valor;
                switch (tipoValor)
                {
                    case InventarioTipoValor.CustoMedio: valor = p.CustoMedio; break;
                    case InventarioTipoValor.Venda: valor = p.VendaValor; break;
                    case InventarioTipoValor.Sped: valor = p.CustoMedio > 0 ? p.CustoMedio : p.CustoFinal; break;
                    default: valor = p.CustoFinal; break;
                }

                inventario.Add(new Inventario
                {
                    Produto = p,
                    Deposito = separarDeposito ? grupoLinhas.First().Deposito : null,
                    Lote = separarLote ? grupoLinhas.Key.Lote : null,
                    Quantidade = quantidade,
                    Valor = valor,
                });
            }
            return inventario.OrderBy(i => i.Produto.Nome).ThenBy(i => i.Deposito?.Nome).ThenBy(i => i.Lote).ToList();
        }
    }
}
