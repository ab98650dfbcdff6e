/*
 * Links a DFe item to a purchase order item together with a quantity, keyed by the pair of DfeItem
 * and CompraPedidoItem rather than by a single Id. Salvar and Excluir wrap the Ado call in
 * StartTransaction and a guarded Commit. Unless DesativarLogs is set, they also write a Log whose
 * Codigo and Codigo2 hold the two Ids. Listar can fill in related items, order items, sales and
 * customers through other Dals on the same Conexao.
 */
using Lorlaren.Core.Model;
using System;
using System.Collections.Generic;

namespace Lorlaren.Core.Dal
{
    public sealed class DfeItemCompraAtendimentoDal : ClasseDal
    {
        /// <summary>
        /// Constante que indica o nome da tabela de origem
        /// </summary>
        public const string TabelaOrigem = "Dfe Item - Atendimento do Pedido de Compra";

        #region Propriedades privadas
        //*** Camada de Acesso a Dados ***
        private Lorlaren.Core.Dal.Ado.IDfeItemCompraAtendimentoAdo _IDfeItemCompraAtendimentoAdo;

        #endregion

        /// <summary>
        /// Construtor padrão
        /// </summary>
        public DfeItemCompraAtendimentoDal(Conexao conexao) : base(conexao)
        {
            // Only AdoPostgreSQL is supported; other database models throw NotImplementedException
            // at construction.
            switch (_Conexao.Configuracao.ModeloDatabase)
            {
                case ModeloDatabase.AdoPostgreSQL:
                    _IDfeItemCompraAtendimentoAdo = new Lorlaren.Core.Dal.Ado.Postgresql.DfeItemCompraAtendimentoAdoPg(_Conexao);
                    break;

                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Método para salvar os dados dfe item compra atendimento
        /// </summary>
        public void Salvar(DfeItemCompraAtendimento atendimento)
        {
            _Conexao.StartTransaction();
            //*** Auditoria ***
            DfeItemCompraAtendimento antes = null;
            // There is no Id check here: whenever logging is on the lookup runs, and a null result
            // is what marks the save as an Inclusao.
            if (!_Conexao.DesativarLogs)
            {
                antes = _IDfeItemCompraAtendimentoAdo.Carregar(atendimento.DfeItem, atendimento.PedidoCompraItem);
            }
            //*** 
            _IDfeItemCompraAtendimentoAdo.Salvar(atendimento);
            //*** Auditoria ***            
            if (!_Conexao.DesativarLogs)
            {
                string descricao = string.Empty;
                if (antes == null)
                {
                    // The insert description carries no Id in its leading text; the Ids reach the
                    // log only through Codigo, Codigo2 and the LogString line.
                    descricao = "Inseriu o atendimento." + Environment.NewLine + LogString(atendimento);
                }
                else
                {
                    descricao = "Alterou o atendimento." + Environment.NewLine + "[Antes]" + Environment.NewLine + LogString(antes) +
                        "[Depois]" + Environment.NewLine + LogString(atendimento);
                }
                // Codigo is taken from atendimento.DfeItem and Codigo2 from the order item. Both must
                // be set on the entity when logging is on.
                Log log = new Log()
                {
                    Origem = TabelaOrigem,
                    Operacao = (antes != null ? TipoOperacaoLog.Alteracao : TipoOperacaoLog.Inclusao),
                    Codigo = atendimento.DfeItem.Id,
                    Codigo2 = atendimento.PedidoCompraItem.Id,
                    Descricao = descricao
                };
                new LogDal(_Conexao).Salvar(log);
            }
            //*** 
            if (InTransaction)
            {
                _Conexao.Commit();
            }
        }

        /// <summary>
        /// Método para excluir os dados dfe item compra atendimento
        /// </summary>
        public void Excluir(DfeItem dfeitem, CompraPedidoItem pedidoitem)
        {
            _Conexao.StartTransaction();
            //*** Auditoria ***
            if (!_Conexao.DesativarLogs)
            {
                // The record is loaded before the delete so its values can go into [Antes]. A
                // missing pair means no log entry, but the Ado delete still runs.
                DfeItemCompraAtendimento antes = _IDfeItemCompraAtendimentoAdo.Carregar(dfeitem, pedidoitem);
                if (antes != null)
                {
                    // The description formats the dfeitem and pedidoitem arguments with N0, which
                    // means group separators and no decimals. With Ids 1234 and 56, the text reads
                    // 1,234/56 under an en-US culture.
                    Log log = new Log()
                    {
                        Origem = TabelaOrigem,
                        Operacao = TipoOperacaoLog.Exclusao,
                        Codigo = antes.DfeItem.Id,
                        Codigo2 = antes.PedidoCompraItem.Id,
                        Descricao = string.Format("Excluiu o antendimento {0:N0}/{1:N0}{2}[Antes]{3}", dfeitem.Id, pedidoitem.Id, Environment.NewLine, LogString(antes))
                    };
                    new LogDal(_Conexao).Salvar(log);
                }
            }
            //***
            _IDfeItemCompraAtendimentoAdo.Excluir(dfeitem, pedidoitem);
            if (InTransaction)
            {
                _Conexao.Commit();
            }
        }

        /// <summary>
        /// Calls the Ado directly, with no StartTransaction, Commit or audit Log of its own.
        /// </summary>
        public void DefinirDepositoLote(DfeItemCompraAtendimento atendimento)
        {
            _IDfeItemCompraAtendimentoAdo.DefinirDepositoLote(atendimento);
        }

        /// <summary>
        /// Método para recarregar os dados dfe item compra atendimento
        /// </summary>
        public DfeItemCompraAtendimento Carregar(DfeItem dfeitem, CompraPedidoItem pedidoitem)
        {
            DfeItemCompraAtendimento atendimento = _IDfeItemCompraAtendimentoAdo.Carregar(dfeitem, pedidoitem);
            if (atendimento != null)
            {
                // The caller's DfeItem and CompraPedidoItem replace whatever references the Ado
                // set, so the result shares the caller's instances.
                atendimento.DfeItem = dfeitem;
                atendimento.PedidoCompraItem = pedidoitem;
            }
            return atendimento;
        }

        /// <summary>
        /// Método para listar os dados dfe item compra atendimento
        /// </summary>
        public List<DfeItemCompraAtendimento> Listar(DfeItem dfeitem = null, CompraPedidoItem pedidoitem = null, Dfe dfe = null, Produto produto = null, CargaBusca carga = CargaBusca.Completa)
        {
            // The Ado filters by the four optional arguments. carga is not passed on and only
            // controls the extra loading below, so anything but Completa returns the Ado rows
            // unchanged.
            List <DfeItemCompraAtendimento> lista = _IDfeItemCompraAtendimentoAdo.Listar(dfeitem, pedidoitem, dfe, produto);
            if (carga == CargaBusca.Completa)
            {
                foreach (DfeItemCompraAtendimento atendimento in lista)
                {
                    // A supplied dfeitem or pedidoitem is reused for every row instead of being
                    // reloaded. DfeItemDal relies on this by passing the item it is building.
                    // Otherwise the DfeItem is reloaded Simples without its Dfe, and the order
                    // item is reloaded Completa.
                    atendimento.DfeItem = dfeitem ?? new DfeItemDal(_Conexao).Carregar(atendimento.DfeItem.Id, CargaBusca.Simples, false);
                    atendimento.PedidoCompraItem = pedidoitem ?? new CompraPedidoItemDal(_Conexao).Carregar(atendimento.PedidoCompraItem.Id, CargaBusca.Completa);
                    // The null-conditional chain makes the comparison false when the order item or
                    // its VendaItem is null. Rows with no sale link, or with a VendaItem Id of 0,
                    // therefore skip the sale and customer loading.
                    if (atendimento.PedidoCompraItem?.VendaItem?.Id > 0)
                    {
                        // The Venda is fetched using the IdEmpresa and Id of the existing Venda on
                        // VendaItem. The Cliente is then loaded from the Id found on the newly
                        // fetched Venda.
                        atendimento.PedidoCompraItem.VendaItem.Venda = new VendaDal(_Conexao).Carregar(atendimento.PedidoCompraItem.VendaItem.Venda.IdEmpresa, atendimento.PedidoCompraItem.VendaItem.Venda.Id, CargaBusca.Simples);
                        atendimento.PedidoCompraItem.VendaItem.Venda.Cliente = new PessoaDal(_Conexao).Carregar(atendimento.PedidoCompraItem.VendaItem.Venda.Cliente.Id, CargaBusca.Simples);
                    }
                }
            }
            return lista;
        }

        /// <summary>
        /// Gera uma string com os dados do DfeItemCompraAtendimento
        /// </summary>
        private string LogString(DfeItemCompraAtendimento atendimento)
        {
            // N4 shows QuantidadeAtendimento with four decimals, so 2.5 becomes 2.5000, with the
            // separator set by the culture.
            return string.Format("Dfe-Item: {0} Compra Pedido-Item: {1} Quantidade: {2:N4}", atendimento.DfeItem.Id, atendimento.PedidoCompraItem.Id, atendimento.QuantidadeAtendimento);
        }
    }
}
