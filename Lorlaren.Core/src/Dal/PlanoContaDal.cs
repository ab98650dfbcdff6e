/*
 * Data access for chart-of-accounts entries. It picks a database-specific store in the
 * constructor, delegates reads and writes to it, and writes an audit log entry around each save or
 * delete. When logs are enabled, a save first loads the stored version so the log can show before
 * and after. Every write opens a transaction on the shared connection and commits at the end only
 * when InTransaction holds. Loads also fill in the parent group by loading it through a fresh
 * instance of this class.
 */
using Lorlaren.Core.Dal.Ado;
using System.Collections.Generic;

#nullable enable

namespace Lorlaren.Core.Dal
{
    public sealed class PlanoContaDal : ClasseDal
    {
        public const string TabelaOrigem = "Plano de Contas";

        private IPlanoContaAdo _IPlanoContaAdo;

        public PlanoContaDal(Conexao conexao) : base(conexao)
        {
            // Only PostgreSQL has a store; any other database model throws, so no instance can be
            // built for it.
            switch (_Conexao.Configuracao.ModeloDatabase)
            {
                case ModeloDatabase.AdoPostgreSQL:
                    _IPlanoContaAdo = new Ado.Postgresql.PlanoContaAdoPg(_Conexao);
                    break;
                default:
                    throw new System.NotImplementedException();
            }
        }

        public void Salvar(Model.PlanoConta plano)
        {
            _Conexao.StartTransaction();
            Model.PlanoConta? planoAntes = null;
            // The old row is read before the save overwrites it, and only when it can exist (Id >
            // 0) and will be logged. An Id of 0 skips the read and is logged as an insert.
            if (plano.Id > 0 && !_Conexao.DesativarLogs)
            {
                planoAntes = _IPlanoContaAdo.Carregar(plano.Id);
            }

            _IPlanoContaAdo.Salvar(plano);

            if (!_Conexao.DesativarLogs)
            {
                string descricao = string.Empty;
                // If the Id was positive but no stored row was found, planoAntes stays null and
                // the save is still logged as an insertion.
                if (planoAntes == null)
                {
                    descricao = $"Inseriu o plano de conta ID {plano.Id}.{System.Environment.NewLine}{LogString(plano)}";
                }
                else
                {
                    descricao = $"Alterou o plano de conta ID {planoAntes.Id}.{System.Environment.NewLine}" +
                        "[Antes]" + System.Environment.NewLine +
                        LogString(planoAntes) + System.Environment.NewLine +
                        "[Depois]" + System.Environment.NewLine +
                        LogString(plano);
                }

                var log = new Model.Log()
                {
                    Origem = TabelaOrigem,
                    Operacao = planoAntes == null ? Model.TipoOperacaoLog.Inclusao : Model.TipoOperacaoLog.Alteracao,
                    Codigo = plano.Id,
                    Descricao = descricao
                };
                new LogDal(_Conexao).Salvar(log);
            }

            // The load, save and log above all ran after StartTransaction on the same connection;
            // the commit depends on InTransaction from the base class.
            if (InTransaction)
            {
                _Conexao.Commit();
            }
        }

        public void Excluir(int id)
        {
            _Conexao.StartTransaction();

            // The row is read and logged before the delete, while it can still be loaded. If it is
            // already gone, no log entry is written, but the delete call still runs.
            if (!_Conexao.DesativarLogs)
            {
                Model.PlanoConta? plano = _IPlanoContaAdo.Carregar(id);
                if (plano != null)
                {
                    var log = new Model.Log()
                    {
                        Origem = TabelaOrigem,
                        Operacao = Model.TipoOperacaoLog.Exclusao,
                        Codigo = id,
                        Descricao = $"Excluiu o plano de conta ID {plano.Id}.{System.Environment.NewLine}" +
                            "[Antes]" + System.Environment.NewLine +
                            LogString(plano)
                    };
                    new LogDal(_Conexao).Salvar(log);
                }
            }

            _IPlanoContaAdo.Excluir(id);
            if (InTransaction)
            {
                _Conexao.Commit();
            }
        }

        public Model.PlanoConta? Carregar(int id)
        {
            Model.PlanoConta? plano = _IPlanoContaAdo.Carregar(id);
            // The group is loaded through a new instance of this class, which in turn loads that
            // group's own group. The whole parent chain is therefore filled in, down to an entry
            // with no group.
            if (plano != null && plano.Grupo != null)
            {
                plano.Grupo = new PlanoContaDal(_Conexao).Carregar(plano.Grupo.Id);
            }

            return plano;
        }

        public Model.PlanoConta? Carregar(string numero)
        {
            Model.PlanoConta? plano = _IPlanoContaAdo.Carregar(numero);
            if (plano != null && plano.Grupo != null)
            {
                plano.Grupo = new PlanoContaDal(_Conexao).Carregar(plano.Grupo.Id);
            }

            return plano;
        }

        /// <summary>
        /// All filters are passed to the store unchanged; nome and grupo default to null, while
        /// isMovimentacao defaults to true rather than null.
        /// </summary>
        public List<Model.PlanoConta>? Listar(string? nome = null, bool? isMovimentacao = true, Model.PlanoConta? grupo = null)
        {
            return _IPlanoContaAdo.Listar(nome, isMovimentacao, grupo);
        }

        private string LogString(Model.PlanoConta? plano)
        {
            // Grupo is written as its Id only, and is empty when there is no group; IsMovimentacao
            // is written as Sim or Não.
            return $"Id: {plano.Id} Número: {plano.Numero} Nome: {plano.Nome} Grupo: {plano.Grupo?.Id} Movimentação: {(plano.IsMovimentacao ? "Sim" : "Não")}";
        }

    }
}
