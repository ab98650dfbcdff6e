/*
 * Persists account closings (ContaFechamento) and writes an audit Log entry for each insert,
 * update and delete, handing the SQL to an IContaFechamentoAdo picked from the connection's
 * database model. A write starts a transaction on the shared Conexao and, when logging is on,
 * captures the stored record. It then runs the ADO operation, saves the log through LogDal on the
 * same connection, and commits only when InTransaction is true. Reads pass through to the ADO
 * layer, and a Completa load also refreshes each closing's Conta through ContaDal.
 */
using System;
using System.Collections.Generic;
using Lorlaren.Core.Dal.Ado;
using Lorlaren.Core.Dal.Ado.Postgresql;
using Lorlaren.Core.Model;

namespace Lorlaren.Core.Dal
{
    public sealed class ContaFechamentoDal : ClasseDal
    {
        /// <summary>
        /// Becomes Log.Origem on every audit entry this class writes, so closing entries can be
        /// told apart from other entities.
        /// </summary>
        private string TabelaOrigem = "Conta-Fechamento";
        private IContaFechamentoAdo _IContaFechamentoAdo;

        public ContaFechamentoDal(Conexao conexao) : base(conexao)
        {
            // Only PostgreSQL has an ADO implementation; any other ModeloDatabase throws
            // NotImplementedException, so no instance exists without a backend.
            switch (_Conexao.Configuracao.ModeloDatabase)
            {
                //Montando a persistencia postgresql
                case ModeloDatabase.AdoPostgreSQL:
                    _IContaFechamentoAdo = new ContaFechamentoAdoPg(_Conexao);
                    break;

                default:
                    throw new NotImplementedException();
            }
        }

        public void Salvar(ContaFechamento fechamento)
        {
            _Conexao.StartTransaction();
            ContaFechamento fech = null;
            // The old state has to be read before the ADO Salvar overwrites it. The read is
            // skipped for Id 0 or below and when logs are disabled, because it only feeds the log
            // text.
            if (fechamento.Id > 0 && !_Conexao.DesativarLogs)
            {
                fech = _IContaFechamentoAdo.Carregar(fechamento.Id);
            }
            _IContaFechamentoAdo.Salvar(fechamento);
            if (!_Conexao.DesativarLogs)
            {
                string txtLog = string.Empty;
                // A null fech gives insert wording and Inclusao. For example, Id 0 skips the load,
                // so it is logged as Inclusao; Id 15 with a stored row gives Alteracao with before
                // and after text.
                if (fech == null)
                {
                    txtLog = $"Inseriu o fechamento Id: {fechamento.Id}.{Environment.NewLine}{LogString(fechamento)}";
                }
                else
                {
                    txtLog = $"Alterou o fechamento Id: {fech.Id}{Environment.NewLine}" +
                        "[Antes]" + Environment.NewLine + LogString(fech) + Environment.NewLine +
                        "[Depois]" + Environment.NewLine + LogString(fechamento);
                }
                Log log = new Log
                {
                    Origem = TabelaOrigem,
                    Operacao = fech == null ? TipoOperacaoLog.Inclusao : TipoOperacaoLog.Alteracao,
                    Codigo = fechamento.Id,
                    Descricao = txtLog
                };
                new LogDal(_Conexao).Salvar(log);
            }
            // When InTransaction is false, nothing is committed here.
            if (InTransaction)
            {
                _Conexao.Commit();
            }
        }

        public void Excluir(long id)
        {
            _Conexao.StartTransaction();
            // The log is built from the row before deletion, because it can't be loaded
            // afterwards. When no row matches, no log is written, but the ADO Excluir still runs.
            if (!_Conexao.DesativarLogs)
            {
                ContaFechamento fech = _IContaFechamentoAdo.Carregar(id);
                if (fech != null)
                {
                    Log log = new Log
                    {
                        Origem = TabelaOrigem,
                        Operacao = TipoOperacaoLog.Exclusao,
                        Codigo = fech.Id,
                        Descricao = $"Excluiu o fechamento Id: {fech.Id}{Environment.NewLine}" +
                            "[Antes]" + Environment.NewLine + LogString(fech)
                    };
                    new LogDal(_Conexao).Salvar(log);
                }
            }
            _IContaFechamentoAdo.Excluir(id);
            if (InTransaction)
            {
                _Conexao.Commit();
            }
        }
        public bool IsFechado(Conta conta, DateTimeOffset datahora)
        {
            return _IContaFechamentoAdo.IsFechado(conta, datahora);
        }
        public ContaFechamento Ultimo(Conta conta)
        {
            return _IContaFechamentoAdo.Ultimo(conta);
        }

        public ContaFechamento Carregar(long id, CargaBusca carga = CargaBusca.Completa)
        {
            ContaFechamento fechamento = _IContaFechamentoAdo.Carregar(id);
            // Completa swaps the Conta reference for a ContaDal Simples load; any other carga
            // returns the ADO result untouched.
            if (fechamento != null && carga == CargaBusca.Completa)
            {
                fechamento.Conta = new ContaDal(_Conexao).Carregar(fechamento.Conta.Id, CargaBusca.Simples);
            }
            return fechamento;
        }

        public List<ContaFechamento> Listar(Conta conta, CargaBusca carga = CargaBusca.Grade)
        {
            List<ContaFechamento> list = _IContaFechamentoAdo.Listar(conta, carga);
            // For Completa, each closing costs one extra ContaDal query, so 50 closings mean 50
            // more loads.
            if (carga == CargaBusca.Completa)
            {
                foreach (ContaFechamento fech in list)
                {
                    fech.Conta = new ContaDal(_Conexao).Carregar(fech.Conta.Id, CargaBusca.Simples);
                }
            }
            return list;
        }

        private string LogString(ContaFechamento fechamento)
        {
            return $"[Depois]{Environment.NewLine}" +
                   $"Conta: {fechamento.Conta.Id} Data e hora {fechamento.DataHora.ToString("dd/MM/yyyy HH:mm:ss")}" +
                   $" Saldo A: {fechamento.SaldoA:C2} Saldo B: {fechamento.SaldoB:C2}";
        }
    }
}
