/*
 * Reads and writes product groups (GrupoProduto) through a PostgreSQL ADO object, recording
 * insert, update and delete entries in the Log table unless the connection disables logs. Salvar
 * and Excluir open a transaction on the shared connection, load the stored row for the log text,
 * write the entry through LogDal and commit when InTransaction is true. Carregar and Listar can
 * also fill each group's SubGrupos through SubGrupoProdutoDal on the same connection.
 */
using System;
using System.Collections.Generic;
using Lorlaren.Core.Dal.Ado;
using Lorlaren.Core.Dal.Ado.Postgresql;
using Lorlaren.Core.Model;

namespace Lorlaren.Core.Dal
{
    public sealed class GrupoProdutoDal: ClasseDal
    {
        #region Campos
        /// <summary>
        /// Stored as Log.Origem in each entry written by this class.
        /// </summary>
        public const string TabelaOrigem = "Grupo de Produtos";
        private IGrupoProdutoAdo _IGrupoProdutoAdo;
        #endregion

        #region Construtor
        public GrupoProdutoDal(Conexao conexao)
            : base(conexao)
        {
            // Any database model other than PostgreSQL throws NotImplementedException.
            switch (_Conexao.Configuracao.ModeloDatabase)
            {
                case ModeloDatabase.AdoPostgreSQL:
                    _IGrupoProdutoAdo = new GrupoProdutoAdoPg(_Conexao);
                    break;
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Grava os dados do grupo informado no banco de dados.
        /// </summary>
        /// <param name="grupo"></param>
        public void Salvar(GrupoProduto grupo)
        {
            _Conexao.StartTransaction();

            GrupoProduto grupoAntigo = null;
            // The previous row is loaded only for a positive Id with logs on; a null result makes
            // the entry an Inclusao, even when the Id was above zero.
            if ((grupo.Id > 0) && !_Conexao.DesativarLogs)
            {
                grupoAntigo = _IGrupoProdutoAdo.Carregar(grupo.Id);
            }

            // Saved after the old row is read, so grupoAntigo still holds the stored name for the
            // update entry.
            _IGrupoProdutoAdo.Salvar(grupo);

            if (!_Conexao.DesativarLogs)
            {
                var descricaoLog = string.Empty;
                if (grupoAntigo == null)
                {
                    descricaoLog = string.Format("Inseriu o grupo de produtos ID {0} Nome: {1}", grupo.Id, grupo.Nome);
                }
                else
                {
                    // An update entry records only the old name, the Id and the new name.
                    descricaoLog = string.Format("Alterou o grupo de produtos \"{0}\" (ID: {1}) para \"{2}\"", grupoAntigo.Nome, grupoAntigo.Id, grupo.Nome);
                }

                var log = new Log()
                              {
                                  Origem = TabelaOrigem,
                                  Operacao = grupoAntigo == null ? TipoOperacaoLog.Inclusao : TipoOperacaoLog.Alteracao,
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
                // A missing row writes no log entry, but the delete still runs. It is read before
                // the delete below removes it.
                var grupo = _IGrupoProdutoAdo.Carregar(id);

                if (grupo != null)
                {
                    var log = new Log()
                                  {
                                      Origem = TabelaOrigem,
                                      Operacao = TipoOperacaoLog.Exclusao,
                                      Codigo = grupo.Id,
                                      Descricao = string.Format("Excluiu o grupo de produtos \"{0}\" (ID: {1})", grupo.Nome, grupo.Id)
                                  };

                    new LogDal(_Conexao).Salvar(log);
                }
            }

            _IGrupoProdutoAdo.Excluir(id);

            if (InTransaction)
            {
                _Conexao.Commit();
            }
        }

        /// <summary>
        /// Retorna o grupo de produtos informado no campo (GrupoProduto);
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public GrupoProduto Carregar(Int32 id, CargaBusca carga = CargaBusca.Completa)
        {
            // The stored row is read first; the subgroup step below is skipped when it is null.
            var grupo = _IGrupoProdutoAdo.Carregar(id);

            // With Completa, SubGrupos is filled through SubGrupoProdutoDal on the same
            // connection; any other carga leaves it as the ADO object built it.
            if ((grupo != null) && (carga == CargaBusca.Completa))
            {
                grupo.SubGrupos = new SubGrupoProdutoDal(_Conexao).Listar(grupo);
            }

            return grupo;
        }

        /// <summary>
        /// Lista todos os grupos de produtos contido no banco de dados.
        /// </summary>
        /// <param name="nome">Filtra por nome</param>
        /// <returns></returns>
        public List<GrupoProduto> Listar(string nome, CargaBusca carga = CargaBusca.Completa)
        {
            // nome has no default here. With Completa, each group triggers its own
            // SubGrupoProdutoDal.Listar call, so 20 groups mean 20 extra calls.
            var grupos = _IGrupoProdutoAdo.Listar(nome);

            if (carga == CargaBusca.Completa)
            {
                foreach (var grupo in grupos)
                {
                    grupo.SubGrupos = new SubGrupoProdutoDal(_Conexao).Listar(grupo);
                }
            }

            return grupos;
        }
        #endregion
    }
}
