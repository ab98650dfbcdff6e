/*
 * Saves, deletes, loads and lists sample entry items through the Postgres ADO implementation, with
 * each write running inside the connection's transaction. When logs are enabled, saves and deletes
 * read the stored row first, so the audit log can show the state before the change. Loading with
 * CargaBusca.Completa replaces the item's product with a Simples load and fills Unidades with the
 * item's location rows, each pointed back to the item. Callers that already hold a loaded item,
 * such as AmostraDal, use CarregarUnidades to fill the units without reloading the item itself.
 */
using Lorlaren.Core.Dal.Ado;
using Lorlaren.Core.Dal.Ado.Postgresql;
using Lorlaren.Core.Model;
using System;
using System.Collections.Generic;
using System.Text;

namespace Lorlaren.Core.Dal
{
    /// <summary>
    /// Data access for sample entry items. Audit logs for items record the parent entry Id as
    /// Codigo2.
    /// </summary>
    public sealed class AmostraItemDal : ClasseDal
    {
        public const string TabelaOrigem = "Amostra-Item";

        private readonly IAmostraItemAdo _IAmostraItemAdo;

        public AmostraItemDal(Conexao conexao)
            : base(conexao)
        {
            // Every database model, including unknown ones, falls through to the Postgres
            // implementation.
            switch (_Conexao.Configuracao.ModeloDatabase)
            {
                case ModeloDatabase.AdoPostgreSQL:
                default:
                    _IAmostraItemAdo = new AmostraItemAdoPg(_Conexao);
                    break;
            }
        }

        /// <summary>
        /// With logs enabled, item.Amostra and item.Produto must be set, because the log and
        /// LogString read their Ids; AmostraDal.Salvar sets the Amostra back reference before
        /// calling this. An Id above zero with no stored row is logged as an insert.
        /// </summary>
        public void Salvar(AmostraItem item)
        {
            _Conexao.StartTransaction();

            AmostraItem original = null;
            // The original is read only when logs are enabled, because it serves only the
            // before/after description.
            if (item.Id > 0 && !_Conexao.DesativarLogs)
                original = _IAmostraItemAdo.Carregar(item.Id);

            // The save runs before the log, so the description and Codigo use the Id that the save
            // leaves on the item.
            _IAmostraItemAdo.Salvar(item);

            if (!_Conexao.DesativarLogs)
            {
                string descricao;

                if (original == null)
                    descricao = $"Inseriu o item de amostra ID {item.Id}.{Environment.NewLine}{LogString(item)}";
                else
                    descricao = $"Alterou o item de amostra ID {original.Id}.{Environment.NewLine}" +
                                "[Antes]" + Environment.NewLine + LogString(original) + Environment.NewLine +
                                "[Depois]" + Environment.NewLine + LogString(item);

                Log log = new Log
                {
                    Origem = TabelaOrigem,
                    Operacao = original == null ? TipoOperacaoLog.Inclusao : TipoOperacaoLog.Alteracao,
                    Codigo = item.Id,
                    Codigo2 = item.Amostra.Id,
                    Descricao = descricao
                };

                new LogDal(_Conexao).Salvar(log);
            }

            if (InTransaction)
                _Conexao.Commit();
        }

        /// <summary>
        /// No per-store sample count is resynced here; AmostraDal collects the affected stores
        /// before calling this and syncs them afterwards.
        /// </summary>
        public void Excluir(long id)
        {
            _Conexao.StartTransaction();

            if (!_Conexao.DesativarLogs)
            {
                // The row is read before the delete, since it is gone afterwards. If no row
                // exists, no log is written, but the delete still runs.
                AmostraItem original = _IAmostraItemAdo.Carregar(id);
                if (original != null)
                {
                    Log log = new Log
                    {
                        Origem = TabelaOrigem,
                        Operacao = TipoOperacaoLog.Exclusao,
                        Codigo = original.Id,
                        Codigo2 = original.Amostra.Id,
                        Descricao = $"Excluiu o item de amostra Id: {original.Id}{Environment.NewLine}{LogString(original)}"
                    };

                    new LogDal(_Conexao).Salvar(log);
                }
            }

            _IAmostraItemAdo.Excluir(id);

            if (InTransaction)
                _Conexao.Commit();
        }

        public AmostraItem Carregar(long id, CargaBusca carga = CargaBusca.Completa)
        {
            AmostraItem item = _IAmostraItemAdo.Carregar(id);

            if (item != null && carga == CargaBusca.Completa)
                CarregarDependencias(item);

            return item;
        }

        public List<AmostraItem> Listar(Amostra amostra = null, Produto produto = null, CargaBusca carga = CargaBusca.Grade)
        {
            List<AmostraItem> itens = _IAmostraItemAdo.Listar(amostra, produto, carga);

            // Completa costs one product load and one location list per item, on top of the list
            // query.
            if (carga == CargaBusca.Completa)
            {
                foreach (AmostraItem item in itens)
                    CarregarDependencias(item);
            }

            return itens;
        }

        // Carrega as unidades do item, sem repetir o carregamento do próprio item
        public void CarregarUnidades(AmostraItem item)
        {
            item.Unidades = new AmostraItemLocalizacaoDal(_Conexao).Listar(item);

            // Each location is pointed back to this same item instance.
            foreach (AmostraItemLocalizacao localizacao in item.Unidades)
                localizacao.Item = item;
        }

        private void CarregarDependencias(AmostraItem item)
        {
            // Produto must carry an Id, and it is replaced here by a Simples load.
            item.Produto = new ProdutoDal(_Conexao).Carregar(item.Produto.Id, CargaBusca.Simples);

            CarregarUnidades(item);
        }

        private string LogString(AmostraItem item)
        {
            StringBuilder sb = new StringBuilder();

            // Amostra and Produto must not be null.
            sb.AppendLine($"Id: {item.Id} Amostra: {item.Amostra.Id} Produto: {item.Produto.Id}");
            // N6 keeps six decimal places of the unit value.
            sb.AppendLine($"Valor Unitário: {item.ValorUnitario:N6}");
            sb.Append($"Observação: {item.Observacao}");

            return sb.ToString();
        }
    }
}
