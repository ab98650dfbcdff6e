/*
 * Data access for the fatura rows of a venda: installments with a parcela, vencimento and valor,
 * linked to a Venda and optionally to a Fatura. Salvar and Excluir open a transaction on the
 * shared Conexao, read the stored row when logs are on, and write an audit Log keyed by the venda
 * Id. They commit only when InTransaction is true. LinkarFatura goes straight to the ADO. Listar
 * filters by venda and/or fatura and, at Completa level, replaces the linked objects.
 */
using System;
using System.Collections.Generic;
using Lorlaren.Core.Dal.Ado;
using Lorlaren.Core.Dal.Ado.Postgresql;
using Lorlaren.Core.Model;

namespace Lorlaren.Core.Dal
{
    public sealed class VendaFaturaDal : ClasseDal
    {
        public const string TabelaOrigem = "Venda-Fatura";
        private IVendaFaturaAdo _IVendaFaturaAdo;
        /// <summary>
        /// Only AdoPostgreSQL is supported; any other database model throws
        /// NotImplementedException.
        /// </summary>
        public VendaFaturaDal(Conexao conexao)
            : base(conexao)
        {
            switch (_Conexao.Configuracao.ModeloDatabase)
            {
                case ModeloDatabase.AdoPostgreSQL:
                    _IVendaFaturaAdo = new VendaFaturaAdoPg(_Conexao);
                    break;
                default:
                    throw new NotImplementedException();
            }
        }
        public void Salvar(VendaFatura fatura)
        {
            _Conexao.StartTransaction();
            VendaFatura cadastrado = null;
            // An Id above zero marks an existing row whose earlier values are read for the log.
            // Otherwise, or if the row is not found, the save is logged as an insertion.
            if (fatura.Id > 0 && !_Conexao.DesativarLogs)
                cadastrado = _IVendaFaturaAdo.Carregar(fatura.Id);
            _IVendaFaturaAdo.Salvar(fatura);
            if (!_Conexao.DesativarLogs)
            {
                string descricao = string.Empty;
                if (cadastrado == null)
                    descricao = string.Format("Inseriu a fatura Id: {0}{1}{2}", fatura.Id, Environment.NewLine, this.LogString(fatura));
                else
                    descricao = string.Format("Alterou a fatura Id: {0}{1}" ,cadastrado.Id, Environment.NewLine) + "[Antes]" + Environment.NewLine + this.LogString(cadastrado) + Environment.NewLine + "[Depois]" + Environment.NewLine + this.LogString(fatura);
                // Codigo is the venda Id and Codigo2 the row's own Id, so the log entries for all
                // faturas of one venda share a Codigo; fatura.Venda must be set.
                Log log = new Log { Origem = TabelaOrigem, Operacao = cadastrado == null ? TipoOperacaoLog.Inclusao : TipoOperacaoLog.Alteracao, Codigo = fatura.Venda.Id,Codigo2 = fatura.Id, Descricao = descricao };
                new LogDal(_Conexao).Salvar(log);
            }
            if (InTransaction)
                _Conexao.Commit();
        }
        /// <summary>
        /// Calls the ADO directly, with no transaction or log entry.
        /// </summary>
        public void LinkarFatura(long id, Fatura fatura)
        {
            _IVendaFaturaAdo.LinkarFatura(id, fatura);
        }
        public void Excluir(long id)
        {
            _Conexao.StartTransaction();
            if (!_Conexao.DesativarLogs)
            {
                // The row is read before the delete so its values can still be logged. If the Id
                // is not found, no log is written, but the ADO delete still runs.
                VendaFatura cadastrado = _IVendaFaturaAdo.Carregar(id);
                if (cadastrado != null)
                {
                    Log log = new Log { Origem = TabelaOrigem, Operacao = TipoOperacaoLog.Exclusao, Codigo = cadastrado.Venda.Id,Codigo2 = cadastrado.Id, Descricao = string.Format("Excluiu o item Id: {0}{1}",cadastrado.Id, Environment.NewLine) + "[Antes]" + Environment.NewLine + this.LogString(cadastrado) };
                    new LogDal(_Conexao).Salvar(log);
                }
            }
            _IVendaFaturaAdo.Excluir(id);
            if (InTransaction)
                _Conexao.Commit();
        }
        public VendaFatura Carregar(long id)
        {
            return _IVendaFaturaAdo.Carregar(id);
        }
        public List<VendaFatura> Listar(Venda venda = null, Fatura fatura = null, CargaBusca carga = CargaBusca.Simples)
        {
            List<VendaFatura> vendasFaturas = _IVendaFaturaAdo.Listar(venda,fatura,carga);
            // Only Completa replaces the Venda and Fatura references. Objects passed in as filters
            // are reused as they are; otherwise each linked one is loaded by Id at the Simples level, one
            // query per row.
            if (carga == CargaBusca.Completa)
            {
                foreach (var vendaFatura in vendasFaturas)
                {
                    vendaFatura.Venda = venda ?? new VendaDal(_Conexao).Carregar(vendaFatura.Venda.IdEmpresa, vendaFatura.Venda.Id, CargaBusca.Simples);
                    // A row whose Fatura reference is null keeps null instead of being loaded.
                    vendaFatura.Fatura = fatura ?? (vendaFatura.Fatura == null ? null : new FaturaDal(_Conexao).Carregar(vendaFatura.Fatura.Id, CargaBusca.Simples));
                }
            }
            return vendasFaturas;
        }
        /// <summary>
        /// Builds the log text, so FormaCobranca must be set. A null Fatura prints as empty, and
        /// Vencimento is formatted as dd/MM/yyyy.
        /// </summary>
        private string LogString(VendaFatura fatura)
        {
            return string.Format("Id: {0} Parcela: {1} Forma Cobrança: {2} ",fatura.Id,fatura.Parcela, fatura.FormaCobranca.Id) +
                   string.Format("Vencimento: {0} Valor: {1:C2} Fatura: {2}",fatura.Vencimento.ToString("dd/MM/yyyy"),fatura.Valor, (fatura.Fatura?.Id));
        }
    }
}
