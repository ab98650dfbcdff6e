/*
 * Data access for a product's average-cost records. Each record holds the prior stock and cost,
 * the incoming quantity and cost, a timestamp and a description. Saves and deletes open a
 * transaction, log to the audit table with the before and after field values unless logs are
 * disabled, and commit when InTransaction holds. Reads go to the database-specific store, and a
 * complete load also reloads the related product.
 */
using Lorlaren.Core.Dal.Ado;
using System.Collections.Generic;

#nullable enable

namespace Lorlaren.Core.Dal
{
    public sealed class ProdutoCustoMedioDal : ClasseDal
    {
        public const string TabelaOrigem = "Produto-Custo médio";
        private IProdutoCustoMedioAdo _IProdutoCustoMedioAdo;

        public ProdutoCustoMedioDal(Conexao conexao) : base(conexao)
        {
            // Only PostgreSQL has a store; other models throw ArgumentException from the
            // constructor.
            switch (_Conexao.Configuracao.ModeloDatabase)
            {
                case ModeloDatabase.AdoPostgreSQL:
                    _IProdutoCustoMedioAdo = new Ado.Postgresql.ProdutoCustoMedioAdoPg(_Conexao);
                    break;
                default:
                    throw new System.ArgumentException();
            }
        }

        public void Salvar(Model.ProdutoCustoMedio custo)
        {
            _Conexao.StartTransaction();
            Model.ProdutoCustoMedio? consumoAntes = null;

            // The stored version is read only for an existing Id when logs are on. If no row is
            // found for a positive Id, the save is logged as an insertion.
            if (custo.Id > 0 && !_Conexao.DesativarLogs)
            {
                consumoAntes = _IProdutoCustoMedioAdo.Carregar(custo.Id);
            }

            _IProdutoCustoMedioAdo.Salvar(custo);
            if (!_Conexao.DesativarLogs)
            {
                string descricao;
                // The insertion text uses custo.Id as it reads after the store's save.
                if (consumoAntes == null)
                {
                    descricao = $"Inseriu o custo médio Id: {custo.Id}{System.Environment.NewLine}" +
                        LogString(custo);
                }
                else
                {
                    descricao = $"Alterou o cutto médio Id: {consumoAntes.Id}" +
                        "[Antes]" + System.Environment.NewLine +
                        LogString(consumoAntes) + System.Environment.NewLine +
                        "[Depois]" + System.Environment.NewLine +
                        LogString(custo);
                }

                var log = new Model.Log()
                {
                    Origem = TabelaOrigem,
                    Operacao = consumoAntes == null ? Model.TipoOperacaoLog.Inclusao : Model.TipoOperacaoLog.Alteracao,
                    Codigo = custo.Id,
                    Descricao = descricao
                };
                new LogDal(_Conexao).Salvar(log);
            }
            if (InTransaction)
            {
                _Conexao.Commit();
            }
        }

        public void Excluir(long id)
        {
            _Conexao.StartTransaction();

            // The row is read before it is removed, so the log can show its values. If it is not
            // found, no log entry is written, but the delete still runs.
            if (!_Conexao.DesativarLogs)
            {
                Model.ProdutoCustoMedio? custo = _IProdutoCustoMedioAdo.Carregar(id);
                if (custo != null)
                {
                    var log = new Model.Log()
                    {
                        Origem = TabelaOrigem,
                        Operacao = Model.TipoOperacaoLog.Exclusao,
                        Codigo = custo.Id,
                        Descricao = $"Excluiu o custo Id: {custo.Id}" +
                            "[Antes]" + System.Environment.NewLine +
                            LogString(custo)
                    };
                    new LogDal(_Conexao).Salvar(log);
                }
            }

            _IProdutoCustoMedioAdo.Excluir(id);
            if (InTransaction)
            {
                _Conexao.Commit();
            }
        }

        public Model.ProdutoCustoMedio? Carregar(long id, Model.CargaBusca carga)
        {
            Model.ProdutoCustoMedio? custo = _IProdutoCustoMedioAdo.Carregar(id);
            // Only a complete load replaces Produto, with a simple load of the product by the Id
            // the store returned. Any other load level keeps the product object as the store built
            // it.
            if (custo != null && carga == Model.CargaBusca.Completa)
            {
                custo.Produto = new ProdutoDal(_Conexao).Carregar(custo.Produto.Id, Model.CargaBusca.Simples);
            }

            return custo;
        }

        /// <summary>
        /// This passes straight through to the store, which selects the record; it returns null
        /// when there is none.
        /// </summary>
        public Model.ProdutoCustoMedio? Ultimo(Model.Produto produto)
        {
            return _IProdutoCustoMedioAdo.Ultimo(produto);
        }

        public List<Model.ProdutoCustoMedio>? Listar(Model.Produto produto)
        {
            return _IProdutoCustoMedioAdo.Listar(produto);
        }

        private string LogString(Model.ProdutoCustoMedio custo)
        {
            // Quantities use N4 and costs use C2 under the current culture. So an EstoqueAnterior
            // of 12.5 prints with four decimals, as "12.5000" in an English culture, and the costs
            // carry that culture's currency symbol.
            return $"Id: {custo.Id} Produto: {custo.Produto.Id} Data e Hora: {custo.DataHora:dd/MM/yyyy HH:mm:ss}{System.Environment.NewLine}" +
                    $"Estoque anterior: {custo.EstoqueAnterior:N4} Custo anterior: {custo.CustoAnterior:C2} " +
                    $"Quantidade entrada: {custo.QuantidadeEntrada:N4} Custo entrada: {custo.CustoEntrada:C2}{System.Environment.NewLine}" +
                    "Descrição: " + custo.Descricao;
        }
    }
}
