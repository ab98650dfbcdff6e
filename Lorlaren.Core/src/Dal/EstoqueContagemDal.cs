using Npgsql;
using System;
using System.Collections.Generic;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using static Lorlaren.Core.Model.EstoqueContagem;

namespace Lorlaren.Core.Dal
{
    /// <summary>
    /// Controles de contagens
    /// </summary>
    public sealed class EstoqueContagemDal : ClasseDal
    {
        /// <summary>
        /// Tabela de origem nos logs
        /// </summary>
        public const string TabelaOrigem = "Estoque-Contagem";
        //****************************************************************
        private Dal.Ado.IEstoqueContagemAdo _IEstoqueContagemAdo;

        /// <summary>
        /// Construtor 
        /// </summary>
        /// <param name="conexao">A conexão</param>
        public EstoqueContagemDal(Conexao conexao) : base(conexao)
        {
            // The ADO implementation is chosen once, from the configured database model, and every
            // method below goes through it.
            switch (_Conexao.Configuracao.ModeloDatabase)
            {
                case ModeloDatabase.AdoPostgreSQL:
                    _IEstoqueContagemAdo = new Dal.Ado.Postgresql.EstoqueContagemAdoPg(_Conexao);
                    break;

                default:
                    // Any model other than Postgresql makes construction fail, so an instance
                    // never exists without an implementation.
                    throw new ArgumentException();
            }
        }
        /// <summary>
        /// Salva a contagem
        /// </summary>
        /// <param name="contagem">A contagem</param>
        public void Salvar(EstoqueContagem contagem)
        {
            //Abre uma transação
            _Conexao.StartTransaction();
            //Variaveis
            EstoqueContagem contagemAntigo = null;
            //Vai pegar os dados da contagem antiga
            if (contagem.Id > 0 && _Conexao.DesativarLogs == false)
            {
                // The old count is read before Salvar overwrites the row, because afterwards only
                // the new state is left. It is needed only for the log, so it is skipped when logs
                // are off or when the Id is not positive, which marks a new count.
                contagemAntigo = _IEstoqueContagemAdo.Carregar(contagem.Id);
            }
            // Salva a contagem
            _IEstoqueContagemAdo.Salvar(contagem);

            // grava log
            if (_Conexao.DesativarLogs == false)
            {
                string descricao = string.Empty;
                // A null old count means the entry is an insertion. This holds both for a
                // non-positive Id and for an Id that loaded no row.
                if (contagemAntigo == null)
                {
                    descricao = string.Format("Inseriu a contagem Id: {0}{1}{2}", contagem.Id, Environment.NewLine, LogString(contagem));
                }
                else
                {
                    // A change entry holds the full state twice, [Antes] then [Depois], each
                    // rendered by LogString.
                    descricao = string.Format("Alterou a contagem Id: {0}{1}", contagemAntigo.Id, Environment.NewLine) +
                        "[Antes]" + Environment.NewLine + LogString(contagemAntigo) +
                        "[Depois]" + Environment.NewLine + LogString(contagem);
                }
                // Codigo2 carries the product Id, so Produto must be set on the count whenever
                // logs are on.
                Log log = new Log
                {
                    Origem = TabelaOrigem,
                    Operacao = contagemAntigo == null ? TipoOperacaoLog.Inclusao : TipoOperacaoLog.Alteracao,
                    Codigo = contagem.Id,
                    Codigo2 = contagem.Produto.Id,
                    Descricao = descricao
                };
                // The log goes through the same connection after the transaction was opened above.
                // An exception thrown before the end of the method skips the commit below.
                new LogDal(_Conexao).Salvar(log);
            }
            //Confirma a tradação
            if (InTransaction) _Conexao.Commit();
        }
        /// <summary>
        /// Excluir uma contagem
        /// </summary>
        /// <param name="id">ID da contagem</param>
        public void Excluir(long id)
        {
            // Abre uma transação
            _Conexao.StartTransaction();
            // Grava log
            if (_Conexao.DesativarLogs == false)
            {
                // The count is read before deletion so the entry can hold its last state. When no
                // row is found, no entry is written, but the delete below still runs.
                EstoqueContagem contagemAntiga = _IEstoqueContagemAdo.Carregar(id);
                if (contagemAntiga != null)
                {
                    Log log = new Log
                    {
                        Origem = TabelaOrigem,
                        Operacao = TipoOperacaoLog.Exclusao,
                        Codigo = contagemAntiga.Id,
                        Descricao = string.Format("Excluiu a contagem Id: {0}{1}[Antes]{2}", contagemAntiga.Id, Environment.NewLine, LogString(contagemAntiga))
                    };
                    new LogDal(_Conexao).Salvar(log);
                }
            }
            // Exclui 
            _IEstoqueContagemAdo.Excluir(id);
            //Confirma a tradação
            if (InTransaction) _Conexao.Commit();
        }

        /// <summary>
        /// Altera o status da contagem
        /// </summary>
        /// <param name="id">Id da contagem</param>
        /// <param name="status">Status</param>
        public void AlterarStatus(long id, StatusContagem status)
        {
            // Abre uma transação
            _Conexao.StartTransaction();
            // Grava log
            if (_Conexao.DesativarLogs == false)
            {
                // The count is read before the status changes, so the entry reports its old status
                // as "de" and the new one as "para".
                EstoqueContagem contagemAntiga = _IEstoqueContagemAdo.Carregar(id);
                if (contagemAntiga == null) { if (InTransaction) _Conexao.Commit(); return; }
                Log log = new Log
                {
                    Origem = TabelaOrigem,
                    Operacao = TipoOperacaoLog.AlterarConciliacao,
                    Codigo = contagemAntiga.Id,
                    Descricao = string.Format("Alterou o status da contagem  Id: {0} de {1} para {2}", contagemAntiga.Id, contagemAntiga.Status.GetEnumDescription(), status.GetEnumDescription())
                };
                new LogDal(_Conexao).Salvar(log);
            }
            // Altera o status
            _IEstoqueContagemAdo.AlterarStatus(id, status);
            //Confirma a tradação
            if (InTransaction) _Conexao.Commit();
        }

        /// <summary>
        /// Linka uma movimentação à uma contagem
        /// </summary>
        /// <param name="id">Id da contagem</param>
        /// <param name="movimentacao">Movimentação</param>
        public void LinkarMovimentacao(long id, EstoqueMovimentacao movimentacao)
        {
            // Abre uma transação
            _Conexao.StartTransaction();
            // Grava log
            if (_Conexao.DesativarLogs == false)
            {
                // Only the count's Id comes from the database; the movement Id is taken from the
                // argument as given.
                EstoqueContagem contagemAntiga = _IEstoqueContagemAdo.Carregar(id);
                if (contagemAntiga == null) { if (InTransaction) _Conexao.Commit(); return; }
                Log log = new Log
                {
                    Origem = TabelaOrigem,
                    Operacao = TipoOperacaoLog.AlterarConciliacao,
                    Codigo = contagemAntiga.Id,
                    Descricao = string.Format("Linkou a movimentação {0} à  contagem  Id: {1}.", movimentacao.Id, contagemAntiga.Id)
                };
                new LogDal(_Conexao).Salvar(log);
            }
            // Linka a movimentação
            _IEstoqueContagemAdo.LinkarMovimentacao(id, movimentacao);
            //Confirma a tradação
            if (InTransaction) _Conexao.Commit();
        }

        /// <summary>
        /// Carrega uma contagem
        /// </summary>
        /// <param name="id">ID da contagem</param>
        /// <param name="carga">O tipo de carga do objeto</param>
        /// <returns>A contagem</returns>
        public EstoqueContagem Carregar(long id, CargaBusca carga = CargaBusca.Completa)
        {
            //Carrega os dados do banco
            EstoqueContagem contagem = _IEstoqueContagemAdo.Carregar(id);
            //Vai carregar os dados dos objetos extras
            if (contagem != null && carga == CargaBusca.Completa)
            {
                // A full load replaces Produto and Deposito, of which only the Id is read, with
                // records from their own DALs. The product is loaded Simples, so its own relations
                // are not filled.
                contagem.Produto = new ProdutoDal(_Conexao).Carregar(contagem.Produto.Id, CargaBusca.Simples);
                contagem.Deposito = new DepositoDal(_Conexao).Carregar(contagem.Deposito.Id);
            }
            return contagem;
        }

        /// <summary>
        /// Lista as contagens no período informado
        /// </summary>
        /// <param name="datai">Data inicial</param>
        /// <param name="dataf">Data final</param>
        /// <param name="status">Status a pesquisar</param>
        /// <param name="movimentacao">Movimentação a pesquisar</param>
        /// <param name="produto">Produto a pesquisar</param>
        /// <param name="deposito">Deposito a pesquisar</param>
        /// <param name="lote">Lote a pesquisar</param>
        /// <param name="carga">Tipo de carga que o obejto vai conter</param>
        /// <returns>Lista de contagens no período informado</returns>
        public List<EstoqueContagem> Listar(DateTimeOffset? datai = null, DateTimeOffset? dataf = null, StatusContagem[] status = null, EstoqueMovimentacao movimentacao = null, Produto produto = null, Deposito deposito = null, string lote = null, CargaBusca carga = CargaBusca.Grade)
        {
            // Carrega os dados no Banco de dados
            List<EstoqueContagem> contagens = _IEstoqueContagemAdo.Listar(datai, dataf, status, movimentacao, produto, deposito, lote, carga);
            // Only a full load fills product and deposit, with two extra loads per count. A list
            // of 50 counts therefore costs 100 further reads.
            if (carga == CargaBusca.Completa)
            {
                foreach (EstoqueContagem contagem in contagens)
                {
                    contagem.Produto = new ProdutoDal(_Conexao).Carregar(contagem.Produto.Id, CargaBusca.Simples);
                    contagem.Deposito = new DepositoDal(_Conexao).Carregar(contagem.Deposito.Id);
                }
            }
            return contagens;
        }

        /// <summary>
        /// Gera string da contagem
        /// </summary>
        /// <param name="contagem">A contagem</param>
        /// <returns>A string</returns>
        private string LogString(EstoqueContagem contagem)
        {
            //Retorna a string da contagem
            return string.Format("Data e hora: {0} Status: {1} Mov. Estoque: {2}{3}", contagem.DataHora, contagem.Status.GetEnumDescription(), contagem.EstoqueMovId, Environment.NewLine) +
            string.Format("Depósito: {0} Produto: {1:N0} Lote: {2} {3:N4}", contagem.Deposito.Id, contagem.Produto.Id, contagem.Lote, contagem.Quantidade);
        }

    }
}
