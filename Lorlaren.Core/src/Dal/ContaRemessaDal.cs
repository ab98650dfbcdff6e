/*
 * Stores bank remittances (ContaRemessa) with an audit Log entry for each insert, update and
 * delete. Writes start a transaction on the shared Conexao, read the stored row when logs are on,
 * save the log through LogDal, run the IContaRemessaAdo operation and commit only when
 * InTransaction is true. Completa reads add the full Conta from ContaDal and the remittance's
 * boletos from FaturaBoletoDal.
 */
using System;
using System.Collections.Generic;
using Lorlaren.Core.Dal.Ado;
using Lorlaren.Core.Dal.Ado.Postgresql;
using Lorlaren.Core.Model;

namespace Lorlaren.Core.Dal
{
    public sealed class ContaRemessaDal : ClasseDal
    {
        /// <summary>
        /// Used as Log.Origem for every entry this class writes.
        /// </summary>
        public const string TabelaOrigem = "Remessa Bancária";
        private IContaRemessaAdo _IContaRemessaAdo;

        public ContaRemessaDal(Conexao conexao) : base(conexao)
        {
            // Only AdoPostgreSQL is mapped; any other model throws at construction.
            switch (_Conexao.Configuracao.ModeloDatabase)
            {
                case ModeloDatabase.AdoPostgreSQL:
                    _IContaRemessaAdo = new ContaRemessaAdoPg(_Conexao);
                    break;

                default:
                    throw new NotImplementedException();
            }
        }

        public void Salvar(ContaRemessa remessa)
        {
            _Conexao.StartTransaction();
            ContaRemessa remes = null;
            // The old row is read before the ADO Salvar overwrites it. The read is skipped for Id
            // 0 or below and when logs are disabled, in which case the save is logged as Inclusao.
            if (remessa.Id > 0 && !_Conexao.DesativarLogs)
            {
                remes = _IContaRemessaAdo.Carregar(remessa.Id);
            }
            _IContaRemessaAdo.Salvar(remessa);
            if (!_Conexao.DesativarLogs)
            {
                string txtLog = string.Empty;
                if (remes == null)
                {
                    txtLog = $"Inseriu a remessa bancária ID {remessa.Id}.{Environment.NewLine}{LogString(remessa)}";
                }
                else
                {
                    // Before and after texts both come from LogString, so stored and incoming
                    // values appear in the same layout.
                    txtLog = $"Alterou a remessa bancária ID {remes.Id}.{Environment.NewLine}" +
                        "[Antes]" + Environment.NewLine + LogString(remes) + Environment.NewLine +
                        "[Depois]" + Environment.NewLine + LogString(remessa);
                }
                Log log = new Log
                {
                    Origem = TabelaOrigem,
                    Operacao = remes == null ? TipoOperacaoLog.Inclusao : TipoOperacaoLog.Alteracao,
                    Codigo = remessa.Id,
                    Descricao = txtLog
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
            // The row is loaded first so its data can go into the log. An unknown id writes no
            // log, but the ADO Excluir still runs.
            if (!_Conexao.DesativarLogs)
            {
                ContaRemessa remes = _IContaRemessaAdo.Carregar(id);
                if (remes != null)
                {
                    Log log = new Log
                    {
                        Origem = TabelaOrigem,
                        Operacao = TipoOperacaoLog.Exclusao,
                        Codigo = remes.Id,
                        Descricao = $"Excluiu a remessa bancária ID: {remes.Id}{Environment.NewLine}" +
                        $"[Antes]{Environment.NewLine}Conta: {remes.Conta.Id} Sequencia: {remes.Conta.Id} Data e Hora: {remes.DataHora.DateTime.ToString("dd/MM/yyyy HH:mm:ss")}"
                    };
                    new LogDal(_Conexao).Salvar(log);
                }
            }
            _IContaRemessaAdo.Excluir(id);
            if (InTransaction)
            {
                _Conexao.Commit();
            }
        }

        public ContaRemessa Carregar(int id, CargaBusca carga = CargaBusca.Completa)
        {
            ContaRemessa rem = _IContaRemessaAdo.Carregar(id);
            // Completa loads the Conta with Completa and lists this remittance's boletos with the
            // Lancamento date filter. The other filter arguments are null or false, and the
            // boletos are loaded Completa.
            if (rem != null && carga == CargaBusca.Completa)
            {
                rem.Conta = new ContaDal(_Conexao).Carregar(rem.Conta.Id, CargaBusca.Completa);
                rem.Boletos = new FaturaBoletoDal(_Conexao).Listar(rem, null, TipoFiltroDataFaturaBoleto.Lancamento, null, null, null, null, null, false, CargaBusca.Completa);
            }
            return rem;
        }

        public List<ContaRemessa> Listar(Conta conta = null, DateTimeOffset? datai = null, DateTimeOffset? dataf = null, CargaBusca carga = CargaBusca.Simples)
        {
            List<ContaRemessa> list = _IContaRemessaAdo.Listar(conta, datai, dataf, carga);
            // Each remittance costs two extra queries under Completa, so a list of 20 triggers 40
            // more loads. The default Simples avoids them.
            if (carga == CargaBusca.Completa)
            {
                foreach (ContaRemessa rem in list)
                {
                    rem.Conta = new ContaDal(_Conexao).Carregar(rem.Conta.Id, CargaBusca.Completa);
                    rem.Boletos = new FaturaBoletoDal(_Conexao).Listar(rem, null, TipoFiltroDataFaturaBoleto.Lancamento, null, null, null, null, null, false, CargaBusca.Completa);
                }
            }
            return list;
        }

        private string LogString(ContaRemessa remessa)
        {
            // Reads remessa.Conta.Id, so a remittance without a Conta can't be logged.
            return $"Id: {remessa.Id} Conta: {remessa.Conta.Id} Sequencia: {remessa.Conta.Id} Data e Hora: {remessa.DataHora.DateTime.ToString("dd/MM/yyyy HH:mm:ss")}";
        }
    }
}
