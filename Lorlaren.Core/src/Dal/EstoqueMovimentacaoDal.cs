using Npgsql;
using System;
using System.Collections.Generic;
using Lorlaren.Core.Model;

namespace Lorlaren.Core.Dal
{
    /// <summary>
    /// Controles de movimentações de estoque
    /// </summary>
    public sealed class EstoqueMovimentacaoDal : ClasseDal
    {
        private Dal.Ado.IEstoqueMovimentacaoAdo _IEstoqueMovimentacaoAdo;
        /// <summary>
        /// Tabela de origem nos logs
        /// </summary>
        public const string TabelaOrigem = "Estoque-Movimentação";
        /// <summary>
        /// Construtor 
        /// </summary>
        /// <param name="conexao">A conexão</param>
        public EstoqueMovimentacaoDal(Conexao conexao) : base(conexao)
        {
            switch (_Conexao.Configuracao.ModeloDatabase)
            {
                case ModeloDatabase.AdoPostgreSQL:
                    // The ADO receives the constructor argument conexao rather than the field
                    // _Conexao.
                    _IEstoqueMovimentacaoAdo = new Dal.Ado.Postgresql.EstoqueMovimentacaoAdoPg(conexao);
                    break;

                default:
                    throw new NotSupportedException();
            }
        }
        /// <summary>
        /// Salva a movimentação de estoque
        /// </summary>
        /// <param name="movimentacao">A movimentação</param>

        public void Salvar(EstoqueMovimentacao movimentacao)
        {
            //Salva a movimentação no banco de dados
            _IEstoqueMovimentacaoAdo.Salvar(movimentacao);
        }

        /// <summary>
        /// Processa um movimento de estoque
        /// </summary>
        /// <param name="movimentacao">A movimentação</param>
        public void Processar(EstoqueMovimentacao movimentacao)
        {
            // Only the movement's Id reaches the ADO; none of its other fields are passed. Neither
            // this method nor Salvar opens a transaction or writes a log entry.
            _IEstoqueMovimentacaoAdo.Processar(movimentacao.Id);
        }


        /// <summary>
        /// Retorna o estoque atual de determinado produto
        /// </summary>
        /// <param name="produto">Produto</param>
        /// <param name="deposito">Deposito</param>
        /// <param name="lote">Lote</param>
        /// <returns>Quantidade do produto em estoque</returns>
        public decimal EstoqueAtual(Produto produto, Deposito deposito = null, string lote = null)
        {
            // Deposito and lote are optional and reach the ADO as null when omitted.
            return _IEstoqueMovimentacaoAdo.EstoqueAtual(produto, deposito, lote);
        }

        /// <summary>
        /// Retorna os saldos que uma origem tem.
        /// </summary>
        /// <param name="origem">Origem do lancamento</param>
        /// <param name="id1">ID1 da origem</param>
        /// <param name="id2">ID2 da origem</param>
        /// <returns>Lista com os saldos</returns>
        public List<EstoqueMovimentacao> GetSaldos(string origem, long id1, long? id2 = null)
        {
            // id2 is optional, for origins identified by id1 alone.
            return _IEstoqueMovimentacaoAdo.GetSaldos(origem, id1, id2);
        }
        /// <summary>
        /// Lista as movimentações de estoque no período informado
        /// </summary>
        /// <param name="datai">A data inicial</param>
        /// <param name="dataf">A data final</param>
        /// <param name="empresa">A empresa a pesquisar</param>
        /// <param name="usuario">O usuario a pesquisar</param>
        /// <param name="deposito">O deposito pesquisar</param>
        /// <param name="produto">O produto a pesquisar</param>
        /// <param name="lote">O lote a pesquisar</param>
        /// <param name="origem">A origem do lançamento</param>
        /// <param name="id1">id1 da origem</param>
        /// <param name="id2">id2 da origem</param>
        /// <param name="processado">Se pega os processados ou não processados</param>
        /// <param name="carga">O tipo de carga que a classe vai conter</param>
        /// <returns>Lista de movimentações de estoque no período informado</returns>
        public List<EstoqueMovimentacao> Listar(DateTimeOffset datai, DateTimeOffset dataf, Empresa empresa = null, Usuario usuario = null, Deposito deposito = null, Produto produto = null, string lote = null, string origem = null, long? id1 = null, long? id2 = null, bool? processado = null, CargaBusca carga = CargaBusca.Simples)
        {
            // Carrega os dados no Banco de dados
            List<EstoqueMovimentacao> movimentacao = _IEstoqueMovimentacaoAdo.Listar(datai, dataf, empresa, usuario, deposito, produto, lote, origem, id1, id2, processado, carga);
            // Se for uma carga completa
            if (carga == CargaBusca.Completa)
            {
                // A full load fills user, deposit and product per movement, three extra loads
                // each; user and product are loaded Simples.
                foreach (var item in movimentacao)
                {
                    item.Usuario = new UsuarioDal(_Conexao).Carregar(item.Usuario.Id, CargaBusca.Simples);
                    item.Deposito = new DepositoDal(_Conexao).Carregar(item.Deposito.Id);
                    item.Produto = new ProdutoDal(_Conexao).Carregar(item.Produto.Id, CargaBusca.Simples);
                }
            }
            //Retona a lista
            return movimentacao;
        }

        /// <summary>
        /// Lista o saldo de estoque por movimentações
        /// </summary>
        /// <param name="data">A data de pesquisa</param>
        /// <param name="empresa">A empresa a pesquisar</param>
        /// <param name="deposito">O deposito a pesquisar</param>
        /// <param name="produto">O Produto a pesquisar</param>
        /// <param name="carga">O tipo de carga que a classe vai conter</param>
        /// <returns>Lista da quantidade de estoque</returns>
        public List<Estoque> ListarSaldoEstoque(DateTime data, Empresa empresa = null, Deposito deposito = null, Produto produto = null, CargaBusca carga = CargaBusca.Simples)
        {
            //Variavel
            List<Estoque> lista = _IEstoqueMovimentacaoAdo.ListarSaldoEstoque(data, empresa, deposito, produto, carga);
            // The cut-off here is a DateTime, while Listar takes DateTimeOffset bounds. A full
            // load adds two loads per balance line.
            if (carga == CargaBusca.Completa)
            {
                // Preenche deposito e produto no estoque
                foreach (var item in lista)
                {
                    item.Deposito = new DepositoDal(_Conexao).Carregar(item.Deposito.Id);
                    item.Produto = new ProdutoDal(_Conexao).Carregar(item.Produto.Id, CargaBusca.Simples);
                }
            }
            //Retona a lista
            return lista;
        }
    }
}
