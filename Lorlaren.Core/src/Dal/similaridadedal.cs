/*
 * Saves, deletes, loads and lists Similaridade records through an ISimilaridadeAdo picked from the
 * connection's database model. Unless the connection has logs disabled, each insert, update and
 * delete also gets an audit Log. Salvar and Excluir open a transaction on the shared Conexao, read
 * the prior state, apply the change, write the Log through LogDal on that same connection, then
 * commit. Carregar and Listar pass straight through to the Ado layer.
 */
using System;
using System.Collections.Generic;
using Lorlaren.Core.Dal.Ado;
using Lorlaren.Core.Dal.Ado.Postgresql;
using Lorlaren.Core.Model;

namespace Lorlaren.Core.Dal
{
    public sealed class SimilaridadeDal : ClasseDal
    {
        /// <summary>
        /// Written as Log.Origem so audit entries from this class can be told apart from those of
        /// other tables.
        /// </summary>
        public const string TabelaOrigem = "Similaridade";
        private ISimilaridadeAdo _ISimilaridadeAdo;

        public SimilaridadeDal(Conexao conexao) : base(conexao)
        {
            // Only the PostgreSQL model has an implementation; any other ModeloDatabase throws
            // NotImplementedException, so the Dal cannot be built for it.
            switch (_Conexao.Configuracao.ModeloDatabase)
            {
                case ModeloDatabase.AdoPostgreSQL:
                    _ISimilaridadeAdo = new SimilaridadeAdoPg(_Conexao);
                    break;
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Realiza o processo de salvar a similaridade.
        /// </summary>
        public void Salvar(Model.Similaridade similaridade)
        {
            _Conexao.StartTransaction();

            // A non-positive Id such as 0 skips the lookup. An Id of 5 with no stored row makes
            // Carregar return null. Both cases leave this null and are logged as Inclusao.
            Model.Similaridade anterior = null;
            if (similaridade.Id > 0 && !_Conexao.DesativarLogs)
                anterior = _ISimilaridadeAdo.Carregar(similaridade.Id);

            // The prior state must be read before this call; read afterwards, it would already
            // hold the new values and the [Antes] block would match [Depois].
            _ISimilaridadeAdo.Salvar(similaridade);

            if (!_Conexao.DesativarLogs)
            {
                string descricao = String.Empty;
                // The insert text reads similaridade.Id after the save, so it shows whatever Id
                // the save left on the object.
                if (anterior == null)
                    descricao = $"Inseriu a similaridade ID {similaridade.Id}{Environment.NewLine}{LogString(similaridade)}";
                else
                    descricao = $"Alterou a similaridade ID {anterior.Id}.{Environment.NewLine}" +
                        "[Antes]" + Environment.NewLine +
                        LogString(anterior) + Environment.NewLine +
                        "[Depois]" + Environment.NewLine +
                        LogString(similaridade);

                var log = new Log
                {
                    Origem = TabelaOrigem,
                    Operacao = anterior == null ? TipoOperacaoLog.Inclusao : TipoOperacaoLog.Alteracao,
                    Codigo = similaridade.Id,
                    Descricao = descricao
                };
                // The log is written on the same Conexao, inside the transaction opened above.
                new LogDal(_Conexao).Salvar(log);
            }

            // Nothing here catches exceptions: if the save or the log throws, this Commit is not
            // reached.
            if (InTransaction) _Conexao.Commit();
        }

        /// <summary>
        /// Realiza o processo de excluir a similaridade do id.
        /// </summary>
        public void Excluir(int id)
        {
            _Conexao.StartTransaction();

            if (!_Conexao.DesativarLogs)
            {
                // Loaded before the delete, since afterwards Carregar would find nothing. When no
                // row exists no log is written, but the delete below still runs.
                Model.Similaridade anterior = _ISimilaridadeAdo.Carregar(id);
                if (anterior != null)
                {
                    var log = new Log
                    {
                        Origem = TabelaOrigem,
                        Operacao = TipoOperacaoLog.Exclusao,
                        Codigo = anterior.Id,
                        Descricao = $"Excluiu a similaridade Id: {anterior.Id}{Environment.NewLine}" +
                            "[Antes]" + Environment.NewLine +
                            LogString(anterior)
                    };
                    new LogDal(_Conexao).Salvar(log);
                }
            }
            _ISimilaridadeAdo.Excluir(id);

            if (InTransaction) _Conexao.Commit();
        }

        /// <summary>
        /// Realiza o processo de carregar a similaridade do id.
        /// </summary>
        /// <returns>null caso não exista um  similaridade com o id informado</returns>
        public Model.Similaridade Carregar(int id)
        {
            return _ISimilaridadeAdo.Carregar(id);
        }

        /// <summary>
        /// Realiza o processo de listar as similaridades.
        /// </summary>
        /// <param name="nome">Filtro de nome. Null desativa o filtro.</param>
        public List<Model.Similaridade> Listar(string nome)
        {
            return _ISimilaridadeAdo.Listar(nome);
        }

        private string LogString(Model.Similaridade similaridade)
        {
            return $"Id: {similaridade.Id} Nome: {similaridade.Nome}";
        }
    }
}
