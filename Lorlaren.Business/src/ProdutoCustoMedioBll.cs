/*
 * Records the moving average cost of a product entry. CarregarESalvar loads the product's current
 * stock and cost into the record, combines them with the entry quantity and cost, and saves the
 * record; it needs a connection that is open and in a transaction.
 */
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using System;

namespace Lorlaren.Business
{
    public static class ProdutoCustoMedioBll
    {
        public static void CarregarDados(ProdutoCustoMedio customedio, Conexao conexao)
        {
            var prod = new ProdutoDal(conexao).Carregar(customedio.Produto.Id, CargaBusca.Simples);
            customedio.Produto = prod;
            customedio.EstoqueAnterior = prod.Estoque;
            // The product's stored average cost is used when it is above zero; otherwise
            // CustoFinal is used.
            customedio.CustoAnterior = prod.CustoMedio > 0 ? prod.CustoMedio : prod.CustoFinal;
        }

        public static void CarregarESalvar(ProdutoCustoMedio customedio, Conexao conexao)
        {
            //
            //  Só pode salvar se a conexão estiver aberta e em transação
            //
            if (conexao is null || conexao.InTransaction == false)
            {
                throw new ArgumentException("A conexão deve estar aberta e transacionando");
            }

            CarregarDados(customedio, conexao);
            // Calcula o custo médio para essa movimentação
            decimal valorEntrada = customedio.EstoqueAnterior * customedio.CustoAnterior + (customedio.QuantidadeEntrada * customedio.CustoEntrada);
            customedio.EstoqueFinal = customedio.EstoqueAnterior + customedio.QuantidadeEntrada;
            // A final stock of zero sets the cost to 0 instead of dividing by zero.
            customedio.CustoFinal = customedio.EstoqueFinal == 0 ? customedio.CustoFinal = 0 : (valorEntrada / customedio.EstoqueFinal).Arredondar(4);

            new ProdutoCustoMedioDal(conexao).Salvar(customedio);
        }
    }
}
