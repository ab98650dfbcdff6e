/*
 * Handles data access for payment conditions on a PostgreSQL backend picked from the connection's
 * configuration. Save and delete start a transaction, read the stored row when logging is on, call
 * the backend and write an audit Log through LogDal. They commit only when this DAL opened the
 * transaction, per ClasseDal.InTransaction. Single reads and the name/status listing pass straight
 * to the backend.
 */
using Lorlaren.Core.Model;
using Lorlaren.Core.Dal.Ado;
using System;
using System.Collections.Generic;
using Lorlaren.Core.Dal.Ado.Postgresql;

namespace Lorlaren.Core.Dal
{
    public sealed class CondicaoPagamentoDal : ClasseDal
    {
        public const string TabelaOrigem = "Condição de Pagamento";
        private ICondicaoPagamentoAdo _ICondicaoPagamentoAdo;
        public CondicaoPagamentoDal(Conexao conexao) : base(conexao)
        {
            // Any database model other than PostgreSQL throws NotImplementedException, so
            // construction fails before any query.
            switch (_Conexao.Configuracao.ModeloDatabase)
            {
                case ModeloDatabase.AdoPostgreSQL:
                    _ICondicaoPagamentoAdo = new CondicaoPagamentoAdoPg(_Conexao);
                    break;
                default:
                    throw new NotImplementedException();
            }
        }
        #region "Métodos de acesso a dados"
        public void Salvar(CondicaoPagamento condicaoPagamento)
        {
            _Conexao.StartTransaction();
            CondicaoPagamento antes = null;
            // Reading before the save keeps the prior values for the [Antes] half. An Id of 0 or
            // below, or no stored row, logs the change as Inclusao.
            if (condicaoPagamento.Id > 0 && !_Conexao.DesativarLogs)
            {
                antes = _ICondicaoPagamentoAdo.Carregar(condicaoPagamento.Id);
            }
            _ICondicaoPagamentoAdo.Salvar(condicaoPagamento);
            if (!_Conexao.DesativarLogs)
            {
                string descr = string.Empty;
                if (antes == null)
                {
                    // condicaoPagamento.Id is read after the save, so an Id assigned on insert is
                    // the one logged.
                    descr = $"Inseriu a condição de pagamento Id: {condicaoPagamento.Id}.{Environment.NewLine}{LogString(condicaoPagamento)}";
                }
                else
                {
                    descr = $"Alterou a condição de pagamento ID {antes.Id}.{Environment.NewLine}" +
                        "[Antes]" + Environment.NewLine + LogString(antes) + Environment.NewLine + " [Depois]" +
                        Environment.NewLine + LogString(condicaoPagamento);
                }
                Log log = new Log
                {
                    Origem = TabelaOrigem,
                    Operacao = antes == null ? TipoOperacaoLog.Inclusao : TipoOperacaoLog.Alteracao,
                    Codigo = condicaoPagamento.Id,
                    Descricao = descr
                };
                new LogDal(_Conexao).Salvar(log);
            }
            if (InTransaction)
            {
                _Conexao.Commit();
            }
        }

        public void Excluir(int id)
        {
            _Conexao.StartTransaction();
            if (!_Conexao.DesativarLogs)
            {
                var condicaoPagamento = _ICondicaoPagamentoAdo.Carregar(id);
                // A missing row writes no log, but the backend delete below still runs.
                if (condicaoPagamento != null)
                {
                    Log log = new Log
                    {
                        Origem = TabelaOrigem,
                        Operacao = TipoOperacaoLog.Exclusao,
                        Codigo = condicaoPagamento.Id,
                        Descricao = $"Excluiu a condição de pagamento ID {condicaoPagamento.Id}.{Environment.NewLine}" +
                                    "[Antes]" + Environment.NewLine + LogString(condicaoPagamento)
                    };
                    new LogDal(_Conexao).Salvar(log);
                }
            }
            _ICondicaoPagamentoAdo.Excluir(id);
            if (InTransaction)
            {
                _Conexao.Commit();
            }
        }
        #endregion
        public CondicaoPagamento Carregar(int id)
        {
            return _ICondicaoPagamentoAdo.Carregar(id);
        }

        public List<CondicaoPagamento> Listar(string nome, AtivoInativo? status = null)
        {
            // Both arguments reach the backend unchanged, including a null status.
            return _ICondicaoPagamentoAdo.Listar(nome, status);
        }

        private string LogString(CondicaoPagamento condicaoPagamento)
        {
            // Juros prints with three decimals in the current culture's number format, so 2.5
            // prints as 2.500. ExibeNaVenda prints as Sim or Não.
            return $"Id: {condicaoPagamento.Id} Nome: {condicaoPagamento.Nome} Parcelas: {condicaoPagamento.Parcelas} " +
                $"Juros: {condicaoPagamento.Juros:N3} Venda: {(condicaoPagamento.ExibeNaVenda ? "Sim" : "Não")}";
        }
    }
}
