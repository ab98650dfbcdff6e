/*
 * Saves, deletes, loads and lists promotion items through a PostgreSQL ADO implementation chosen
 * from the connection configuration, and writes an audit log entry for each save and delete unless
 * the connection has logs disabled. Save and delete first start a transaction and read the stored
 * item for the same product, so the log can show old values, then change the row and commit when
 * InTransaction is true. Load and list fill in the related promotion and product with separate DAL
 * calls on the same connection.
 */
using System;
using System.Collections.Generic;
using Lorlaren.Core;
using Lorlaren.Core.Model;
using Lorlaren.Core.Model.Helpers;
using Lorlaren.Core.Dal.Ado;
using Lorlaren.Core.Dal.Ado.Postgresql;
using Lorlaren.Tools;
using Npgsql;

namespace Lorlaren.Core.Dal
{
    /// <summary>
    /// Class dedicada a todas as operações de DML no banco de dados para a entidade PromocaoItemDal.
    /// </summary>
    public sealed class PromocaoItemDal : ClasseDal
    {
        /// <summary>
        /// Written as the Origem of every log entry this class creates, so all promotion-item
        /// entries share one label.
        /// </summary>
        public const string TabelaOrigem = "Promoção-Item";

        // ReSharper disable once InconsistentNaming
        private IPromocaoItemAdo _IPromocaoItemAdo;

        /// <summary>
        /// Construtor default.
        /// </summary>
        /// <param name="conexao">Classe de conexão aberta.</param>
        public PromocaoItemDal(Conexao conexao)
            : base(conexao)
        {
            // Only AdoPostgreSQL is handled; any other database model throws
            // NotImplementedException, so the object cannot be built for it.
            switch (_Conexao.Configuracao.ModeloDatabase)
            {
                case ModeloDatabase.AdoPostgreSQL:
                    _IPromocaoItemAdo = new PromocaoItemAdoPg(_Conexao);
                    break;
                default:
                    throw new NotImplementedException();
            }
            return;
        }


        /// <summary>
        /// Whether the log records an insert or an update depends only on whether a stored item was
        /// found for the product before the write; with logs disabled that lookup is skipped.
        /// </summary>
        public void Salvar(PromocaoItem item)
        {
            _Conexao.StartTransaction();

            PromocaoItem itemAnterior = null;
            if (_Conexao.DesativarLogs == false)
            {
                // The lookup uses only the product, not the promotion, and must run before Salvar,
                // since afterwards it would return the new values.
                itemAnterior = _IPromocaoItemAdo.Carregar(item.Produto);
            }

            _IPromocaoItemAdo.Salvar(item);

            if (_Conexao.DesativarLogs == false)
            {
                string log = string.Empty;
                // No stored item means the write counts as an insert and only the new values are
                // logged; otherwise both the [Antes] and [Depois] values go into one description.
                if (itemAnterior == null)
                {
                    log = string.Format("Inseriu o produto Id: \"{0}\" na promoção ID: {1}.{2}Valor: {3} Só estoque: {4}", item.Produto.Id, item.Promocao.Id, Environment.NewLine, item.Valor.ToString("C2"), item.SomenteComEstoque ? "Sim" : "Não");
                }
                else
                {
                    log = string.Format("Alterou o produto Id: \"{0}\" na promoção ID: {1}{2}", item.Produto.Id, item.Promocao.Id, Environment.NewLine);
                    log += "[Antes]" + Environment.NewLine;
                    log += "Valor: " + itemAnterior.Valor.ToString("C2") + " Só estoque: " + (itemAnterior.SomenteComEstoque ? "Sim" : "Não");
                    log += "[Depois]" + Environment.NewLine;
                    log += "Valor: " + item.Valor.ToString("C2") + " Só estoque: " + (item.SomenteComEstoque ? "Sim" : "Não");
                }

                // Codigo holds the promotion id and Codigo2 the product id, so entries for one
                // item can be found by both keys.
                Log objetoLog = new Log()
                {
                    Origem = TabelaOrigem,
                    Operacao = itemAnterior == null ? TipoOperacaoLog.Inclusao : TipoOperacaoLog.Alteracao,
                    Codigo = item.Promocao.Id,
                    Codigo2 = item.Produto.Id,
                    Descricao = log,
                };

                new LogDal(_Conexao).Salvar(objetoLog);
            }

            if (InTransaction)
                _Conexao.Commit();

            return;
        }

        /// <summary>
        /// Deletes a promotion item. When logging is on and no item exists for the product, no
        /// log entry is written, but the delete still runs.
        /// </summary>
        public void Excluir(PromocaoItem item)
        {
            _Conexao.StartTransaction();

            if (_Conexao.DesativarLogs == false)
            {
                // The item has to be read before the delete, because afterwards nothing would be
                // left to describe; the log ids come from this stored copy, not from the argument.
                PromocaoItem itemAnterior = _IPromocaoItemAdo.Carregar(item.Produto);

                if (itemAnterior != null)
                {
                    Log objetoLog = new Log()
                    {
                        Origem = TabelaOrigem,
                        Operacao = TipoOperacaoLog.Exclusao,
                        Codigo = itemAnterior.Promocao.Id,
                        Codigo2 = itemAnterior.Produto.Id,
                        Descricao = string.Format("Removeu o produto Id: \"{0}\" da promoção ID: {1}{2}", itemAnterior.Produto.Id, itemAnterior.Promocao.Id, Environment.NewLine)
                        + "[Antes]" + Environment.NewLine
                        + "Valor: " + itemAnterior.Valor.ToString("C2") + " Só estoque: " + (itemAnterior.SomenteComEstoque ? "Sim" : "Não"),
                    };

                    new LogDal(_Conexao).Salvar(objetoLog);
                }
            }


            // Runs whether or not logging is enabled or a stored item was found.
            _IPromocaoItemAdo.Excluir(item);

            if (InTransaction)
                _Conexao.Commit();

            return;
        }

        public PromocaoItem Carregar(Produto produto)
        {
            // Returns null when no item exists for the product. Otherwise the promotion is
            // replaced by a simple load of its id, and the product is replaced by the caller's own
            // object.
            PromocaoItem item = _IPromocaoItemAdo.Carregar(produto);

            if (item != null)
            {
                item.Promocao = new PromocaoDal(_Conexao).Carregar(item.Promocao.Id, CargaBusca.Simples);
                item.Produto = produto;
            }

            return item;
        }

        public List<PromocaoItem> Listar(Promocao promocao, CargaBusca carga)
        {
            List<PromocaoItem> lista = _IPromocaoItemAdo.Listar(promocao, carga);

            // Only a Completa load fills in related objects: each item gets the given promotion
            // object and its own simple ProdutoDal load, one call per item. Other load levels
            // return the ADO result as is.
            if (carga == CargaBusca.Completa)
            {
                foreach (PromocaoItem item in lista)
                {
                    item.Promocao = promocao;
                    item.Produto = new ProdutoDal(_Conexao).Carregar(item.Produto.Id, CargaBusca.Simples);
                }
            }


            return lista;
        }
    }

}
