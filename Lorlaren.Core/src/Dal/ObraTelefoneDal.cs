using System;
using System.Collections.Generic;
using Lorlaren.Core.Dal.Ado;
using Lorlaren.Core.Dal.Ado.Postgresql;
using Lorlaren.Core.Model;

namespace Lorlaren.Core.Dal
{
    /// <summary>
    /// Data access for the phone numbers of an Obra. Saves and deletes are audited in the same
    /// transaction unless DesativarLogs is set. The log's Codigo is the phone Id, and the Obra Id
    /// appears only inside the description.
    /// </summary>
    public sealed class ObraTelefoneDal : ClasseDal
    {
        #region Private fields

        public const string TabelaOrigem = "Obra-Telefone";

        private IObraTelefoneAdo _IObraTelefoneAdo;

        #endregion Private fields

        #region Constructros

        /// <summary>
        /// Construtor da classe ObraTelefoneDal
        /// </summary>
        /// <param name="conexao">Conexão com o database</param>
        public ObraTelefoneDal(Conexao conexao) : base(conexao)
        {
            // Only PostgreSQL is supported. Other models throw at construction.
            switch (_Conexao.Configuracao.ModeloDatabase)
            {
                case ModeloDatabase.AdoPostgreSQL:
                    _IObraTelefoneAdo = new ObraTelefoneAdoPg(_Conexao);
                    break;

                default:
                    throw new NotImplementedException();
            }
        }

        #endregion Constructros

        #region Public methods

        /// <summary>
        /// Salva um novo Telefone da obra ou atualiza os dados de um Telefone da obra já registrado no database
        /// </summary>
        /// <param name="telefone">Telefone da obra a ser salvo ou atualizado</param>
        public void Salvar(ObraTelefone telefone)
        {
            _Conexao.StartTransaction();

            ObraTelefone oldTelefone = null;
            // The stored row is read first so an update can log its prior state. Id 0 or disabled
            // logging skips the read and logs an insertion.
            if (telefone.Id > 0 && !_Conexao.DesativarLogs)
                oldTelefone = _IObraTelefoneAdo.Carregar(telefone.Id);

            _IObraTelefoneAdo.Salvar(telefone);


            if (!_Conexao.DesativarLogs)
            {
                string description;
                // A missing stored row turns an update into a logged insertion, whatever the Id.
                if (oldTelefone == null)
                    description = string.Format("Inseriu a obra-telefone ID {0}.{1}{2}", telefone.Id, Environment.NewLine, LogString(telefone));
                else
                    description = string.Format("Alterou a obra-telefone Id: {0}{1}", oldTelefone.Id, Environment.NewLine) +
                                      "[Antes]" + Environment.NewLine + LogString(oldTelefone) + Environment.NewLine +
                                      "[Depois]" + Environment.NewLine + LogString(telefone);

                Log log = new Log
                {
                    Origem = TabelaOrigem,
                    Operacao = oldTelefone == null ? TipoOperacaoLog.Inclusao : TipoOperacaoLog.Alteracao,
                    Codigo = telefone.Id,
                    Descricao = description
                };
                new LogDal(_Conexao).Salvar(log);
            }

            if (InTransaction) _Conexao.Commit();
        }

        /// <summary>
        /// Exclui um Telefone da obra do database
        /// </summary>
        /// <param name="id">Id do Telefone da obra a ser excluído</param>
        public void Excluir(long id)
        {
            _Conexao.StartTransaction();

            // Unlike Salvar, this load runs even when logging is disabled. When no phone is found,
            // no log is written, and the delete is still attempted.
            ObraTelefone telefone = Carregar(id);
            if (telefone != null && !_Conexao.DesativarLogs)
            {
                Log log = new Log
                {
                    Origem = TabelaOrigem,
                    Operacao = TipoOperacaoLog.Exclusao,
                    Codigo = telefone.Id,
                    Descricao = string.Format("Excluiu a obra-telefone Id: {0}{1}", telefone.Id, Environment.NewLine) +
                                    "[Antes]" + Environment.NewLine + LogString(telefone)
                };
                new LogDal(_Conexao).Salvar(log);
            }

            _IObraTelefoneAdo.Excluir(id);

            if (InTransaction) _Conexao.Commit();
        }

        /// <summary>
        /// Carrega os dados de um Telefone da obra
        /// </summary>
        /// <param name="id">Id do Telefone da obra a ser carregado</param>
        /// <returns>Dados do Telefone da obra</returns>
        public ObraTelefone Carregar(long id)
        {
            return _IObraTelefoneAdo.Carregar(id);
        }

        /// <summary>
        /// Lista os Telefones da obra com base em seus parâmetros
        /// </summary>
        /// <param name="obra">Obra</param>
        /// <returns>Lista dos Telefones da obra encontrados</returns>
        public List<ObraTelefone> Listar(Obra obra)
        {
            return _IObraTelefoneAdo.Listar(obra);
        }

        #endregion Public methods

        #region Private methods

        /// <summary>
        /// Converte os dados de um Telefone da obra para exibição no log
        /// </summary>
        /// <param name="telefone">Telefone da obra a ser convertido</param>
        /// <returns>Dados do Telefone da obra formatados para exibição no log</returns>
        private string LogString(ObraTelefone telefone)
        {
            // telefone.Obra must be non-null, since its Id is read directly.
            return string.Format("Id: {0} Obra: {1} Nome: {2} Número: {3}", telefone.Id, telefone.Obra.Id, telefone.Nome, telefone.Numero);
        }

        #endregion Private methods
    }
}
