/*
 * Saves, deletes, loads and lists product subgroups through an ISubGrupoProduto picked from the
 * connection's database model. Save and delete run inside a transaction on the shared Conexao.
 * Unless logs are disabled, they record a Log with the before and after state, formatted by
 * LogString, through LogDal on that same connection.
 */
using System;
using System.Collections.Generic;
using Lorlaren.Core.Dal.Ado;
using Lorlaren.Core.Dal.Ado.Postgresql;
using Lorlaren.Core.Model;

namespace Lorlaren.Core.Dal
{
    public sealed class SubGrupoProdutoDal : ClasseDal
    {
        /// <summary>
        /// Stored as Log.Origem for every entry this class writes.
        /// </summary>
        public const string TabelaOrigem = "Produto-Subgrupo";
        private ISubGrupoProduto _ISubGrupoProduto;

        public SubGrupoProdutoDal(Conexao conexao) : base(conexao)
        {
            // Only AdoPostgreSQL is supported; other models throw NotImplementedException at
            // construction.
            switch (_Conexao.Configuracao.ModeloDatabase)
            {
                case ModeloDatabase.AdoPostgreSQL:
                    _ISubGrupoProduto = new SubGrupoProdutoAdoPg(_Conexao);
                    break;
                default:
                    throw new NotImplementedException();
            }
        }

        public void Salvar(SubGrupoProduto sub)
        {
            _Conexao.StartTransaction();

            // Null means insert. It is only loaded when sub.Id > 0 and logs are on, and stays null
            // if no row has that Id.
            SubGrupoProduto anterior = null;
            if (sub.Id > 0 && !_Conexao.DesativarLogs)
                anterior = _ISubGrupoProduto.Carregar(sub.Id);

            _ISubGrupoProduto.Salvar(sub);

            if (!_Conexao.DesativarLogs)
            {
                string descricao = String.Empty;
                // anterior is non-null only in the update case, so the same test picks both the
                // description text and the Operacao below.
                if (anterior == null)
                    descricao = $"Inseriu o subgrupo de produtos Id: {sub.Id}{Environment.NewLine}{LogString(sub)}";
                else
                    descricao = $"Alterou o subgrupo de produtos Id: {anterior.Id}" +
                        "[Antes]" + Environment.NewLine +
                        LogString(anterior) + Environment.NewLine +
                        "[Depois]" + Environment.NewLine +
                        LogString(sub);

                var log = new Log
                {
                    Origem = TabelaOrigem,
                    Operacao = anterior == null ? TipoOperacaoLog.Inclusao : TipoOperacaoLog.Alteracao,
                    Codigo = sub.Id,
                    Descricao = descricao
                };
                new LogDal(_Conexao).Salvar(log);
            }

            if (InTransaction) _Conexao.Commit();
        }

        public void Excluir(int id)
        {
            _Conexao.StartTransaction();

            if (!_Conexao.DesativarLogs)
            {
                // Read before the delete so the log can hold the removed state; a missing row
                // writes no log but the delete still runs.
                var anterior = _ISubGrupoProduto.Carregar(id);
                if (anterior != null)
                {
                    var log = new Log
                    {
                        Origem = TabelaOrigem,
                        Operacao = TipoOperacaoLog.Exclusao,
                        Codigo = anterior.Id,
                        Descricao = $"Excluiu o subgrupo de produtos Id: {anterior.Id}" +
                            "[Antes]" + Environment.NewLine +
                            LogString(anterior)
                    };
                    new LogDal(_Conexao).Salvar(log);
                }
            }
            _ISubGrupoProduto.Excluir(id);

            if (InTransaction) _Conexao.Commit();
        }

        public SubGrupoProduto Carregar(int id)
        {
            return _ISubGrupoProduto.Carregar(id);
        }

        /// <summary>
        /// The group is handed unchanged to the Ado layer, which decides how it is used.
        /// </summary>
        public List<SubGrupoProduto> Listar(GrupoProduto grupo)
        {
            return _ISubGrupoProduto.Listar(grupo);
        }

        private string LogString(SubGrupoProduto sub)
        {
            // Includes IdGrupo so the log records which group the subgroup was tied to.
            return $"Id: {sub.Id} Nome: {sub.Nome} Grupo: {sub.IdGrupo}";
        }
    }
}
