/*
 * Persists account movements (ContaMovimentacao) with an audit Log entry for each insert, update,
 * delete, reconciliation change and cheque link change. Each write follows the same order: start a
 * transaction on the shared Conexao, read the stored row if logging is on, save the log through
 * LogDal, run the ADO call, and commit only when InTransaction is true. Reads delegate to an
 * IContaMovimentacaoAdo chosen by the configured database model. A Completa load then fills
 * related objects through ContaDal, PlanoContaDal, ChequeDal and, for single loads,
 * ContaMovimentacaoCentroCustoDal.
 */
using System;
using System.Collections.Generic;
using Lorlaren.Core.Dal.Ado;
using Lorlaren.Core.Dal.Ado.Postgresql;
using Lorlaren.Core.Model;

namespace Lorlaren.Core.Dal
{
    public class ContaMovimentacaoDal : ClasseDal
    {
        /// <summary>
        /// Public, so it is visible to other classes. Every log entry written here carries it as
        /// Origem.
        /// </summary>
        public const string TabelaOrigem = "Conta Movimentação";
        private IContaMovimentacaoAdo _IContaMovimentacaoAdo;

        public ContaMovimentacaoDal(Conexao conexao) : base(conexao)
        {
            // Only AdoPostgreSQL is mapped; any other model throws at construction.
            switch (_Conexao.Configuracao.ModeloDatabase)
            {
                case ModeloDatabase.AdoPostgreSQL:
                    _IContaMovimentacaoAdo = new ContaMovimentacaoAdoPg(_Conexao);
                    break;

                default:
                    throw new NotImplementedException();
            }
        }

        public void Salvar(ContaMovimentacao movimentacao)
        {
            _Conexao.StartTransaction();
            ContaMovimentacao mov = null;
            // Captures the pre-save row for the before/after log. It is skipped for new records
            // (Id 0 or below) and when logs are off.
            if (movimentacao.Id > 0 && !_Conexao.DesativarLogs)
            {
                mov = _IContaMovimentacaoAdo.Carregar(movimentacao.Id);
            }
            _IContaMovimentacaoAdo.Salvar(movimentacao);
            if (!_Conexao.DesativarLogs)
            {
                string txtLog = string.Empty;
                // No prior row means Inclusao with a single [Dados] block; otherwise Alteracao
                // logs the stored state under [Antes] and the incoming one under [Depois].
                if (mov == null)
                {
                    txtLog = $"Inseriu a movimentação (ID: {movimentacao.Id}){Environment.NewLine}[Dados]{Environment.NewLine}{LogString(movimentacao)}";
                }
                else
                {
                    txtLog = $"Alterou a movimentação (ID: {movimentacao.Id}){Environment.NewLine}" +
                        "[Antes]" + Environment.NewLine + LogString(mov) + Environment.NewLine +
                        "[Depois]" + Environment.NewLine + LogString(movimentacao);
                }
                Log log = new Log
                {
                    Origem = TabelaOrigem,
                    Operacao = mov == null ? TipoOperacaoLog.Inclusao : TipoOperacaoLog.Alteracao,
                    Codigo = movimentacao.Id,
                    Descricao = txtLog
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
            // The row is loaded before the ADO delete because its data is needed for the log
            // description. If the id is not found, only the delete call runs.
            if (!_Conexao.DesativarLogs)
            {
                ContaMovimentacao mov = _IContaMovimentacaoAdo.Carregar(id);
                if (mov != null)
                {
                    Log log = new Log
                    {
                        Origem = TabelaOrigem,
                        Operacao = TipoOperacaoLog.Exclusao,
                        Codigo = mov.Id,
                        Descricao = $"Excluiu a movimentação (ID: {mov.Id}){Environment.NewLine}[Antes]{Environment.NewLine}{LogString(mov)}"
                    };
                    new LogDal(_Conexao).Salvar(log);
                }
            }
            _IContaMovimentacaoAdo.Excluir(id);
            if (InTransaction)
            {
                _Conexao.Commit();
            }
        }

        /// <summary>
        /// Dereferences _mov.Conta and _mov.PlanoConta, so both must be set on any movement logged.
        /// Valor and the two balances use the N2 format, for example 1234.5 becomes 1,234.50 under
        /// an invariant-style culture.
        /// </summary>
        private string LogString(ContaMovimentacao _mov)
        {
            return $"Conta/Caixa: {_mov.Conta.Id} Empresa: {_mov.IdEmpresa} Fiscal: {(_mov.IsFiscal ? "Sim" : "Não")} Conciliado: {(_mov.IsConciliado ? "Sim" : "Não")} Inclusão: {_mov.Inclusao.DateTime.ToString("dd/MM/yyyy HH:mm:ss")}{Environment.NewLine}" +
                $"Data e Hora: {_mov.DataHora.ToString("dd/MM/yyy HH:mm")} Plano de contas: {_mov.PlanoConta.Id} Documento: {_mov.Documento}{Environment.NewLine}" +
                "Observação: " + _mov.Observacao + Environment.NewLine +
                "Valor: " + _mov.Valor.ToString("N2") + " Saldo Bruto: " + _mov.SaldoBruto.ToString("N2") + " Saldo Compensado: " + _mov.SaldoCompensado.ToString("N2");
        }

        public void AlterarIsConciliado(long id, bool isConciliado)
        {
            _Conexao.StartTransaction();
            // A log entry is written whenever the movement exists, whether or not the flag
            // actually changes value.
            if (!_Conexao.DesativarLogs)
            {
                ContaMovimentacao mov = _IContaMovimentacaoAdo.Carregar(id);
                if (mov != null)
                {
                    Log log = new Log
                    {
                        Origem = TabelaOrigem,
                        Operacao = TipoOperacaoLog.AlterarConciliacao,
                        Codigo = mov.Id,
                        Descricao = $"Alterou a movimentação  (ID: {mov.Id}), marcou como {(isConciliado ? "CONCILIADO" : "NÃO CONCILIADO")}"
                    };
                    new LogDal(_Conexao).Salvar(log);
                }
            }
            _IContaMovimentacaoAdo.AlterarIsConciliado(id, isConciliado);
            if (InTransaction)
            {
                _Conexao.Commit();
            }
        }

        public void LinkarCheque(long id, Cheque cheque)
        {
            _Conexao.StartTransaction();
            if (!_Conexao.DesativarLogs)
            {
                ContaMovimentacao mov = _IContaMovimentacaoAdo.Carregar(id);
                if(mov != null)
                {
                    // The log is written only when the linked cheque changes. For example, a
                    // stored cheque 7 with a null argument compares 7 to null, so the change is
                    // logged; a stored null with a null argument compares null to null, so nothing
                    // is logged.
                    if(mov.Cheque?.Id != cheque?.Id)
                    {
                        Log log = new Log
                        {
                            Origem = TabelaOrigem,
                            Operacao = cheque?.Id > 0 ? TipoOperacaoLog.LinkarChequeMovimentacao : TipoOperacaoLog.DeslinkarChequeMovimentacao,
                            Codigo = mov.Id,
                            Descricao = $"{(cheque?.Id > 0 ? "Linkou" : "Deslinkou")} cheque Id {cheque?.Id} à movimentação Id {id}"
                        };
                        new LogDal(_Conexao).Salvar(log);
                    }
                }
            }
            // The ADO call runs even when nothing was logged, for example when the cheque is
            // unchanged or the id is unknown.
            _IContaMovimentacaoAdo.LinkarCheque(id, cheque);
            if (InTransaction)
            {
                _Conexao.Commit();
            }
        }

        /// <summary>
        /// No transaction, commit or log is started here; the call goes straight to the ADO layer.
        /// </summary>
        public void CalcularSaldo(Conta conta, DateTime diaInicio)
        {
            _IContaMovimentacaoAdo.CalcularSaldo(conta, diaInicio);
        }

        public ContaMovimentacao Carregar(long id, CargaBusca carga = CargaBusca.Completa)
        {
            ContaMovimentacao mov = _IContaMovimentacaoAdo.Carregar(id);
            // Completa runs three to four extra loads: Conta (Simples), PlanoConta, cost centres
            // (Grade), and the Cheque only when its Id is above zero.
            if (mov != null && carga == CargaBusca.Completa)
            {
                mov.Conta = new ContaDal(_Conexao).Carregar(mov.Conta.Id, CargaBusca.Simples);
                mov.PlanoConta = new PlanoContaDal(_Conexao).Carregar(mov.PlanoConta.Id);
                mov.CentrosCusto = new ContaMovimentacaoCentroCustoDal(_Conexao).Listar(mov, CargaBusca.Grade);
                if (mov.Cheque?.Id > 0)
                {
                    mov.Cheque = new ChequeDal(_Conexao).Carregar(mov.Cheque.Id, CargaBusca.Simples);
                }
            }
            return mov;
        }

        /// <summary>
        /// A null datahora is passed through unchanged to the ADO Ultima.
        /// </summary>
        public ContaMovimentacao Ultima(Conta conta, DateTimeOffset? datahora = null)
        {
            return _IContaMovimentacaoAdo.Ultima(conta, datahora);
        }

        public List<ContaMovimentacao> Listar(Conta conta = null, Empresa empresa = null, DateTime? datai = null, DateTime? dataf = null, Cheque cheque = null, PlanoConta plano = null, string documento = null, bool? isFiscal = null, bool? isConciliado = null, CargaBusca carga = CargaBusca.Grade)
        {
            List<ContaMovimentacao> list = _IContaMovimentacaoAdo.Listar(conta, empresa, datai, dataf, cheque, plano, documento, isFiscal, isConciliado, carga);
            // Unlike Carregar, Completa here loads each Conta with Completa and leaves
            // CentrosCusto as the ADO returned it. Each item costs two or three extra queries.
            if (carga == CargaBusca.Completa)
            {
                foreach (ContaMovimentacao mov in list)
                {
                    mov.Conta = new ContaDal(_Conexao).Carregar(mov.Conta.Id, CargaBusca.Completa);
                    mov.PlanoConta = new PlanoContaDal(_Conexao).Carregar(mov.PlanoConta.Id);
                    if (mov.Cheque?.Id > 0)
                    {
                        mov.Cheque = new ChequeDal(_Conexao).Carregar(mov.Cheque.Id, CargaBusca.Simples);
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Returns the ADO list as is, with no carga option and no related loads.
        /// </summary>
        public List<ContaMovimentacao> ListarExcel(Conta conta = null, Empresa empresa = null, DateTime? datai = null, DateTime? dataf = null)
        {
            return _IContaMovimentacaoAdo.ListarExcel(conta, empresa, datai, dataf);
        }
    }
}
