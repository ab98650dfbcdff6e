/*
 * Reads and writes payment-collection methods (FormaCobranca) through a PostgreSQL ADO object,
 * logging inserts, updates and deletes unless the connection disables logs. Salvar and Excluir
 * open a transaction on the shared connection and load the stored row when the log needs its old
 * values. They then write the entry via LogDal and commit when InTransaction is true. Carregar and
 * Listar pass straight through to the ADO object, and LogString supplies the text snapshot placed
 * in the entries.
 */
using System;
using System.Collections.Generic;
using Lorlaren.Core.Dal.Ado;
using Lorlaren.Core.Dal.Ado.Postgresql;
using Lorlaren.Core.Model;
using Lorlaren.Tools;

namespace Lorlaren.Core.Dal
{
    public sealed class FormaCobrancaDal:ClasseDal
    {
        #region Fields
        /// <summary>
        /// Stored as Log.Origem in each entry written by this class.
        /// </summary>
        public const string TabelaOrigem = "Forma de Cobrança";
        private IFormaCobrancaAdo _IFormaCobrancaAdo;
        #endregion

        #region Methods
        public FormaCobrancaDal(Conexao conexao) : base(conexao)
        {
            // Any database model other than PostgreSQL throws NotImplementedException, leaving no
            // usable instance.
            switch (_Conexao.Configuracao.ModeloDatabase)
            {
                case ModeloDatabase.AdoPostgreSQL:
                    _IFormaCobrancaAdo = new FormaCobrancaAdoPg(_Conexao);
                    break;
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// An Id of zero or less, a missing stored row, or disabled logs all leave faturaAnterior
        /// null, which makes the entry an Inclusao. For an update, the text holds [Antes] and
        /// [Depois] snapshots on separate lines.
        /// </summary>
        public void Salvar(FormaCobranca formaCobranca)
        {
            _Conexao.StartTransaction();

            FormaCobranca faturaAnterior = null;
            if ((formaCobranca.Id>0) && !_Conexao.DesativarLogs)
            {
                // Loaded before the save so the [Antes] snapshot reflects the stored row, not the
                // incoming values.
                faturaAnterior = _IFormaCobrancaAdo.Carregar(formaCobranca.Id);
            }
            _IFormaCobrancaAdo.Salvar(formaCobranca);

            if (!_Conexao.DesativarLogs)
            {
                var descricaoLog = string.Empty;
                if (faturaAnterior == null)
                {
                    // formaCobranca.Id is read after the save, so the entry carries the Id the
                    // object holds once _IFormaCobrancaAdo.Salvar returns.
                    descricaoLog = $"Inseriu a forma de cobrança ID {formaCobranca.Id}.{Environment.NewLine}{LogString(formaCobranca)}";
                }
                else
                {
                    descricaoLog = $"Alterou a forma de cobrança ID {faturaAnterior.Id}." + Environment.NewLine +
                                   "[Antes]" + Environment.NewLine + LogString(faturaAnterior) + Environment.NewLine +
                                   "[Depois]" + Environment.NewLine + LogString(formaCobranca);
                }

                var log = new Log()
                              {
                                  Origem = TabelaOrigem,
                                  Operacao = faturaAnterior == null ? TipoOperacaoLog.Inclusao : TipoOperacaoLog.Alteracao,
                                  Codigo = formaCobranca.Id,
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
        /// With logs on, a missing row writes no log entry, but the delete still runs. The entry
        /// is written before the delete, while the row can still be loaded.
        /// </summary>
        public void Excluir(Int32 id)
        {
            _Conexao.StartTransaction();

            if (!_Conexao.DesativarLogs)
            {
                var formacobranca = _IFormaCobrancaAdo.Carregar(id);

                if (formacobranca != null)
                {
                    var log = new Log()
                                  {
                                      Origem = TabelaOrigem,
                                      Operacao = TipoOperacaoLog.Exclusao,
                                      Codigo = formacobranca.Id,
                                      Descricao = $"Excluiu a forma de cobrança ID {formacobranca.Id}." + Environment.NewLine
                                                  + "[Antes]" + Environment.NewLine + LogString(formacobranca)
                                  };

                    new LogDal(_Conexao).Salvar(log);
                }
            }

            _IFormaCobrancaAdo.Excluir(id);

            if (InTransaction)
            {
                _Conexao.Commit();
            }
        }

        public FormaCobranca Carregar(Int32 id)
        {
            return _IFormaCobrancaAdo.Carregar(id);
        }

        /// <summary>
        /// nome is required and status defaults to null; both go unchanged to the ADO object, which
        /// decides how they filter.
        /// </summary>
        public List<FormaCobranca> Listar(string nome,AtivoInativo? status = null)
        {            
            return _IFormaCobrancaAdo.Listar(nome,status);
        }

        /// <summary>
        /// FormaFiscal is shown through GetEnumDescription, and the two flags print as Sim or Não.
        /// </summary>
        private string LogString(FormaCobranca formaCobranca)
        {
            return string.Format("Id: {0} Nome: {1} Forma de Pagamento Fiscal: {2}", 
                                                                                    formaCobranca.Id,
                                                                                    formaCobranca.Nome,
                                                                                    formaCobranca.FormaFiscal.GetEnumDescription()) +
                   "Exibe na venda: " + (formaCobranca.ExibirNaVenda ? "Sim" : "Não") +
                   " Libera Comissão: " + (formaCobranca.LiberaComissao ? "Sim" : "Não");
        } 
        #endregion
    }
}
