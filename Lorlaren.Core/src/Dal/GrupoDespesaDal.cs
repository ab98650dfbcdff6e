/*
 * Reads and writes expense groups (GrupoDespesa) through a PostgreSQL ADO object, recording
 * insert, update and delete entries in the Log table unless the connection disables logs. Salvar
 * and Excluir open a transaction on the shared connection and read the stored row before changing
 * it so the entry can show old values. They commit at the end when InTransaction is true. Carregar
 * and Listar pass straight through, and LogString formats the group for the log text.
 */
using System;
using System.Collections.Generic;
using Lorlaren.Core.Dal.Ado;
using Lorlaren.Core.Dal.Ado.Postgresql;
using Lorlaren.Core.Model;
using Lorlaren.Tools;

namespace Lorlaren.Core.Dal
{
    public sealed class GrupoDespesaDal:ClasseDal
    {
        #region Campos
        /// <summary>
        /// Stored as Log.Origem in each entry written by this class.
        /// </summary>
        public const string TabelaOrigem = "Grupo Despesa";
        private IGrupoDespesaAdo _IGrupoDespesaAdo;
        #endregion

        #region Construtor
        public GrupoDespesaDal(Conexao conexao) : base(conexao)
        {
            // Only the PostgreSQL model is supported; any other throws NotImplementedException.
            switch (_Conexao.Configuracao.ModeloDatabase)
            {
                case ModeloDatabase.AdoPostgreSQL:
                    _IGrupoDespesaAdo = new GrupoDespesaAdoPg(_Conexao);
                    break;
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Grava os dados do grupo informado no banco de dados.
        /// </summary>
        /// <param name="grupo"></param>
        public void Salvar(GrupoDespesa grupo)
        {
            _Conexao.StartTransaction();

            GrupoDespesa antigo = null;
            // The previous row is loaded only for a positive Id with logs on. Otherwise antigo
            // stays null and the entry is recorded as Inclusao, even for an Id above zero that has
            // no stored row.
            if ((grupo.Id > 0) && !_Conexao.DesativarLogs)
            {
                antigo = _IGrupoDespesaAdo.Carregar(grupo.Id);
            }

            _IGrupoDespesaAdo.Salvar(grupo);

            if (!_Conexao.DesativarLogs)
            {
                var descricaoLog = string.Empty;
                if (antigo == null)
                {
                    // grupo.Id is read after the save, so the entry carries the Id the object
                    // holds once _IGrupoDespesaAdo.Salvar returns.
                    descricaoLog = $"Inseriu o grupo despesa Id: {grupo.Id}{Environment.NewLine}" +
                                   LogString(grupo);
                }
                else
                {
                    descricaoLog = $"Alterou o grupo despesa Id: {antigo.Id}{Environment.NewLine}" +
                                   "[Antes]" + Environment.NewLine + LogString(antigo) + Environment.NewLine
                                   + "[Depois]" + Environment.NewLine + LogString(grupo);
                }

                var log = new Log()
                              {
                                  Origem = TabelaOrigem,
                                  Operacao = antigo == null
                                                 ? TipoOperacaoLog.Inclusao
                                                 : TipoOperacaoLog.Alteracao,
                                  Codigo = grupo.Id,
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
        /// Exclui do banco de dados o grupo informado.
        /// </summary>
        /// <param name="id"></param>
        public void Excluir(Int32 id)
        {
            _Conexao.StartTransaction();

            if (!_Conexao.DesativarLogs)
            {
                // Read before the delete below so the entry can describe the row; when it is
                // missing, no entry is written, yet the delete still runs.
                var antigo = _IGrupoDespesaAdo.Carregar(id);
                if (antigo != null)
                {
                    // The N0 format prints the id with the current culture's group separator and
                    // no decimals; for example, 12345 becomes 12,345 under an English culture.
                    var log = new Log()
                                  {
                                      Origem = TabelaOrigem,
                                      Operacao = TipoOperacaoLog.Exclusao,
                                      Codigo = antigo.Id,
                                      Descricao = string.Format("Excluiu o grupo despesa id: {0:N0}",
                                                                antigo.Id) + "[Antes]" + Environment.NewLine +
                                                  LogString(antigo)
                                  };

                    new LogDal(_Conexao).Salvar(log);
                }
            }

            _IGrupoDespesaAdo.Excluir(id);

            if (InTransaction)
            {
                _Conexao.Commit();
            }
        }

        /// <summary>
        /// Retorna o grupo despesa informado no campo (GrupoDespesa);
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public GrupoDespesa Carregar(Int32 id)
        {
            return _IGrupoDespesaAdo.Carregar(id);
        }

        /// <summary>
        /// Lista todos os grupos de despesa contido no banco de dados.
        /// </summary>
        /// <param name="nome">Filtra por nome</param>
        /// <param name="tipoGrupo">Filtro por tipo de grupo</param>
        /// <returns></returns>
        public List<GrupoDespesa> Listar(string nome = null,TipoGrupoDespesa? tipoGrupo=null)
        {
            // Both filters default to null and are passed unchanged to the ADO object.
            return _IGrupoDespesaAdo.Listar(nome,tipoGrupo);
        }
        #endregion
        /// <summary>
        /// TabelaSped is optional; when it has no value, the Tabela field is left empty instead of
        /// reading .Value.
        /// </summary>
        private string LogString(GrupoDespesa grupo)
        {
            return string.Format("Id: {0} Nome: {1} Tipo: {2} ",grupo.Id,grupo.Nome,grupo.Tipo.GetEnumDescription())+
                "Tabela: " + (grupo.TabelaSped.HasValue ? grupo.TabelaSped.Value.GetEnumDescription() : string.Empty)
                ;
        }
    }
}
