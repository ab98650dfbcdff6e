/*
 * Reads and writes referrals (Indicacao) through a PostgreSQL ADO object, recording insert, update
 * and delete entries in the Log table unless the connection disables logs. Salvar and Excluir open
 * a transaction on the shared connection and load the stored row before changing it so the entry
 * can show the old name. They write the entry via LogDal and commit when InTransaction is true.
 * Carregar and Listar pass straight through to the ADO object.
 */
using System;
using System.Collections.Generic;
using Lorlaren.Core.Dal.Ado;
using Lorlaren.Core.Dal.Ado.Postgresql;
using Lorlaren.Core.Model;

namespace Lorlaren.Core.Dal
{
    public sealed class IndicacaoDal:ClasseDal
    {
        #region Campos
        /// <summary>
        /// Stored as Log.Origem in each entry written by this class.
        /// </summary>
        public const string TabelaOrigem = "Indicação";
        private IIndicacaoAdo _IIndicacaoAdo;
        #endregion

        #region Construtor
        public IndicacaoDal(Conexao conexao):base(conexao)
        {
            // Only the PostgreSQL model is supported; any other throws NotImplementedException.
            switch (_Conexao.Configuracao.ModeloDatabase)
            {
                case ModeloDatabase.AdoPostgreSQL:
                    _IIndicacaoAdo = new IndicacaoAdoPg(conexao);
                    break;
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Grava os dados da indicação informada no banco de dados.
        /// </summary>
        /// <param name="indicacao"></param>
        public void Salvar(Indicacao indicacao)
        {
            _Conexao.StartTransaction();

            Indicacao indicacaoAnterior = null;
            // The previous row is loaded only for a positive Id with logs on; if none is found,
            // the entry is recorded as Inclusao.
            if ((indicacao.Id > 0) && !_Conexao.DesativarLogs)
            {
                indicacaoAnterior = _IIndicacaoAdo.Carregar(indicacao.Id);
            }

            // indicacao.Id is read after this save for the log entry, so it is whatever Id the
            // object holds once the save returns.
            _IIndicacaoAdo.Salvar(indicacao);

            if (!_Conexao.DesativarLogs)
            {
                string descricaoLog = string.Empty;
                if (indicacaoAnterior == null)
                {
                    descricaoLog = string.Format("Inseriu a indicação Id: {0} Nome: {1}", indicacao.Id,
                                                 indicacao.Nome);
                }
                else
                {
                    // An update records only Nome before and after. The newline sits inside the
                    // format string, so both names share the second line of the entry.
                    descricaoLog = string.Format("Alterou a indicação Id: {0}" + Environment.NewLine, indicacaoAnterior.Id) +
                                   "[Antes] Nome: " + indicacaoAnterior.Nome +
                                   "[Depois] Nome: " + indicacao.Nome;
                }

                var log = new Log()
                              {
                                  Origem = TabelaOrigem,
                                  Operacao = indicacaoAnterior == null ? TipoOperacaoLog.Inclusao : TipoOperacaoLog.Alteracao,
                                  Codigo = indicacao.Id,
                                  Descricao = descricaoLog
                              };
                new LogDal(_Conexao).Salvar(log);
            }

            if (InTransaction)
            {
                _Conexao.Commit();
            }
        }

        /// <summary>
        /// Exclui do banco de dados a indicação informada.
        /// </summary>
        /// <param name="id"></param>
        public void Excluir(Int32 id)
        {
            _Conexao.StartTransaction();

            if (!_Conexao.DesativarLogs)
            {
            // Loaded before the delete so the entry can quote the name; a missing row writes no
            // entry, but the delete below still runs.
            var indicacao = _IIndicacaoAdo.Carregar(id);
                if (indicacao != null)
                {
                    var log = new Log()
                                  {
                                      Origem = TabelaOrigem,
                                   Operacao = TipoOperacaoLog.Exclusao,
                                   Codigo = indicacao.Id,
                                   Descricao = string.Format("Excluiu a indicação Id: {0}" + Environment.NewLine, indicacao.Id) +
                                               "[Antes] Nome: " + indicacao.Nome
                                  };
                    new LogDal(_Conexao).Salvar(log);
                }
            }

            _IIndicacaoAdo.Excluir(id);

            if (InTransaction)
            {
                _Conexao.Commit();
            }
        }

        /// <summary>
        /// Retorna a indicação informada no campo (Indicacao);
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public Indicacao Carregar(Int32 id)
        {
            return _IIndicacaoAdo.Carregar(id);
        }

        /// <summary>
        /// Lista todas as indicações contidas no banco de dados.
        /// </summary>
        /// <param name="nome">Filtra por nome</param>
        /// <returns></returns>
        public List<Indicacao> Listar(string nome)
        {
            // nome is passed unchanged; how it filters is decided by the ADO object.
            return _IIndicacaoAdo.Listar(nome);
        }
        #endregion
    }
}
