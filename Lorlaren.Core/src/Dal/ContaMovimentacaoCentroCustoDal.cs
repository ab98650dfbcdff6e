/*
 * Stores how an account movement is split across cost centres, using a PostgreSQL ADO chosen at
 * construction for every read and write. Salvar and Excluir each open a transaction on the shared
 * connection. Unless logs are disabled, they write an audit entry through LogDal on that same
 * connection, then commit when InTransaction is true. Carregar and Listar pass straight through to
 * the ADO. LogString renders one line's state for the before and after sections of each entry.
 */
using System;
using System.Collections.Generic;
using Lorlaren.Core.Dal.Ado;
using Lorlaren.Core.Dal.Ado.Postgresql;
using Lorlaren.Core.Model;

namespace Lorlaren.Core.Dal
{
    /// <summary>
    /// Data access for the split of an account movement across cost centres, each line holding a
    /// percentage. A line is read and deleted by passing the whole object rather than an Id of its
    /// own.
    /// </summary>
    public sealed class ContaMovimentacaoCentroCustoDal : ClasseDal
    {
        /// <summary>
        /// Used as the Origem of every log entry this class writes.
        /// </summary>
        public const string TabelaOrigem = "Conta Movimentação-Centro de Custo";
        /// <summary>
        /// Set once in the constructor and used by every method below.
        /// </summary>
        private IContaMovimentacaoCentroCustoAdo _IContaMovimentacaoCentroCustoAdo;

        public ContaMovimentacaoCentroCustoDal(Conexao conexao) : base(conexao)
        {
            switch (_Conexao.Configuracao.ModeloDatabase)
            {
                case ModeloDatabase.AdoPostgreSQL:
                    _IContaMovimentacaoCentroCustoAdo = new ContaMovimentacaoCentroCustoAdoPg(_Conexao);
                    break;

                default:
                    // Any other database model makes construction fail, so no instance exists
                    // without an ADO.
                    throw new ArgumentException();
            }
        }

        public void Salvar(ContaMovimentacaoCentroCusto movimentacaocentro)
        {
            _Conexao.StartTransaction();
            // The prior line is also not read when logs are off, since it is needed only for the
            // log entry.
            ContaMovimentacaoCentroCusto movv = null;
            // Only the movement Id is checked before looking for a stored line. If none is found,
            // the save is logged as an insert.
            if (movimentacaocentro.Movimentacao.Id > 0 && !_Conexao.DesativarLogs)
            {
                movv = _IContaMovimentacaoCentroCustoAdo.Carregar(movimentacaocentro);
            }
            // The prior state must be read before this call, because the save overwrites the
            // stored line.
            _IContaMovimentacaoCentroCustoAdo.Salvar(movimentacaocentro);
            if (!_Conexao.DesativarLogs)
            {
                string txtLog = string.Empty;
                if (movv == null)
                {
                    txtLog = $"Inseriu o centro de custo Id : {movimentacaocentro.CentroCusto.Id} da movimentação da conta Id: {movimentacaocentro.Movimentacao.Id}{Environment.NewLine}{LogString(movimentacaocentro)}";
                }
                else
                {
                    // The Ids in the header come from the stored line, while the [Depois] text
                    // comes from the argument.
                    txtLog = $"Alterou o centro de custo Id: {movv.CentroCusto.Id} da movimentação da conta Id: {movv.Movimentacao.Id}.{Environment.NewLine}" +
                        $"[Antes]{Environment.NewLine}{LogString(movv)}{Environment.NewLine}[Depois]{Environment.NewLine}{LogString(movimentacaocentro)}";
                }
                // Codigo holds only the movement Id. The cost centre Id appears only in the
                // description text.
                Log log = new Log
                {
                    Origem = TabelaOrigem,
                    Operacao = movv == null ? TipoOperacaoLog.Inclusao : TipoOperacaoLog.Alteracao,
                    Codigo = movimentacaocentro.Movimentacao.Id,
                    Descricao = txtLog
                };
                new LogDal(_Conexao).Salvar(log);
            }
            // An exception thrown earlier in the method skips this commit.
            if (InTransaction)
            {
                _Conexao.Commit();
            }
        }


        public void Excluir(ContaMovimentacaoCentroCusto movimentacaocentro)
        {
            _Conexao.StartTransaction();
            if (!_Conexao.DesativarLogs)
            {
                // The line is read and logged before the delete, while it still exists.
                ContaMovimentacaoCentroCusto mov = _IContaMovimentacaoCentroCustoAdo.Carregar(movimentacaocentro);
                // When no stored line is found, nothing is logged, but the delete below still
                // runs.
                if (mov != null)
                {
                    Log log = new Log
                    {
                        Origem = TabelaOrigem,
                        Operacao = TipoOperacaoLog.Exclusao,
                        Codigo = mov.Movimentacao.Id,
                        Descricao = $"Excluiu o centro de custo Id: {mov.CentroCusto.Id} da movimentação da conta Id: {mov.Movimentacao.Id}{Environment.NewLine}" +
                        $"[Antes]{Environment.NewLine}{LogString(mov)}"
                    };
                    new LogDal(_Conexao).Salvar(log);
                }
            }
            _IContaMovimentacaoCentroCustoAdo.Excluir(movimentacaocentro);
            if (InTransaction)
            {
                _Conexao.Commit();
            }
        }

        /// <summary>
        /// The whole object is handed to the ADO as the lookup key, and no related objects are
        /// loaded here.
        /// </summary>
        public ContaMovimentacaoCentroCusto Carregar(ContaMovimentacaoCentroCusto movimentacaocentro)
        {
            return _IContaMovimentacaoCentroCustoAdo.Carregar(movimentacaocentro);
        }


        public List<ContaMovimentacaoCentroCusto> Listar(ContaMovimentacao movimentacao, CargaBusca carga)
        {
            // Returns the list exactly as the ADO builds it. carga is forwarded with no extra
            // loading in this class.
            return _IContaMovimentacaoCentroCustoAdo.Listar(movimentacao, carga);
        }

        private string LogString(ContaMovimentacaoCentroCusto movimentacaocentro)
        {
            // Porcentagem is written unformatted, so its decimal separator follows the current
            // culture: 12.5 prints as 12,5 under pt-BR.
            return $"Conta Movimentação Id: {movimentacaocentro.Movimentacao.Id} Centro de Custo Id: {movimentacaocentro.CentroCusto.Id} Porcentagem: {movimentacaocentro.Porcentagem}";
        }
    }
}
