using System;
using System.Collections.Generic;
using Lorlaren.Core.Dal.Ado;
using Lorlaren.Core.Dal.Ado.Postgresql;
using Lorlaren.Core.Model;

namespace Lorlaren.Core.Dal
{
    /// <summary>
    /// Data access for customer groups. Audit entries record only the Id and name.
    /// </summary>
    public sealed class GrupoPessoaDal:ClasseDal
    {
        #region Campos
        public const string TabelaOrigem = "Grupo de Pessoas";
        private IGrupoPessoaAdo _IGrupoPessoaAdo;
        #endregion

        #region Construtor
        public GrupoPessoaDal(Conexao conexao):base(conexao)
        {
            // Only PostgreSQL is implemented. Other models throw NotImplementedException at
            // construction.
            switch (_Conexao.Configuracao.ModeloDatabase)
            {
                case ModeloDatabase.AdoPostgreSQL:
                    _IGrupoPessoaAdo = new GrupoPessoaAdoPg(_Conexao);
                    break;
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Grava os dados do grupo informado no banco de dados.
        /// </summary>
        /// <param name="grupo"></param>
        public void Salvar(GrupoPessoa grupo)
        {
            _Conexao.StartTransaction();

            // Only the old name is used from the previous state. It is read before the save
            // because afterwards the row holds the new name. An Id of zero or below, or one with
            // no row, counts as an insertion.
            GrupoPessoa grupoAntigo = null;
            if ((grupo.Id > 0) && !_Conexao.DesativarLogs)
            {
                grupoAntigo = _IGrupoPessoaAdo.Carregar(grupo.Id);
            }

            _IGrupoPessoaAdo.Salvar(grupo);

            if (!_Conexao.DesativarLogs)
            {
                var descricaoLog = string.Empty;
                if (grupoAntigo == null)
                {
                    descricaoLog = string.Format("Inseriu o grupo de pessoas ID: {0} Nome: {1}", grupo.Id, grupo.Nome);
                }
                else
                {
                    descricaoLog =string.Format("Alterou o grupo de pessoas \"{0}\" (ID: {1}) para \"{2}\"", grupoAntigo.Nome,
                                       grupoAntigo.Id, grupo.Nome);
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
                // A missing row writes no log entry, but the delete still runs. The entry is
                // written before the delete so the row can still be read.
                var grupoAntigo = _IGrupoPessoaAdo.Carregar(id);

                if (grupoAntigo != null)
                {
                    var log = new Log()
                                  {
                                      Origem = TabelaOrigem,
                                      Operacao = TipoOperacaoLog.Exclusao,
                                      Codigo = grupoAntigo.Id,
                                      Descricao = string.Format("Excluiu o grupo de pessoas \"{0}\" (ID: {1})",grupoAntigo.Nome,grupoAntigo.Id)
                                  };

                    new LogDal(_Conexao).Salvar(log);
                }
            }

            _IGrupoPessoaAdo.Excluir(id);

            if (InTransaction)
            {
                _Conexao.Commit();
            }
        }

        /// <summary>
        /// Retorna o grupo de pessoa informado no campo (GrupoPessoa);
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public GrupoPessoa Carregar(Int32 id)
        {
            return _IGrupoPessoaAdo.Carregar(id);
        }

        /// <summary>
        /// Lista todos os grupos de pessoa contido no banco de dados.
        /// </summary>
        /// <param name="nome">Filtra por nome</param>
        /// <returns></returns>
        public List<GrupoPessoa> Listar(string nome=null)
        {
            // A null name becomes an empty string, so both reach the ADO layer as the same filter.
            return _IGrupoPessoaAdo.Listar(nome ?? string.Empty);
        }
        #endregion
    }
}
