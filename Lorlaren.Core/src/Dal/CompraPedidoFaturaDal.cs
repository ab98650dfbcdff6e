/*
 * Handles data access for the invoices of a purchase order, on a PostgreSQL backend picked from
 * the connection's configuration. Save and delete start a transaction, write an audit Log through
 * LogDal when logging is on and call the backend. They commit only if this DAL opened the
 * transaction, per ClasseDal.InTransaction. Loads at CargaBusca.Completa replace the backend's
 * order stub with a simple CompraPedidoDal load, which does not reach back into invoices.
 */
using Lorlaren.Core.Model;
using Lorlaren.Core.Dal.Ado;
using System;
using System.Collections.Generic;
using Lorlaren.Core.Dal.Ado.Postgresql;

namespace Lorlaren.Core.Dal
{
    /// <summary>
    /// Invoices of a purchase order. On save and delete, the log keeps the order Id in Codigo and
    /// the invoice Id in Codigo2.
    /// </summary>
    public sealed class CompraPedidoFaturaDal : ClasseDal
    {
        public const string TabelaOrigem = "Compra-Pedido-Fatura";
        private ICompraPedidoFaturaAdo _ICompraPedidoFaturaAdo;
        public CompraPedidoFaturaDal(Conexao conexao) : base(conexao)
        {
            switch (_Conexao.Configuracao.ModeloDatabase)
            {
                case ModeloDatabase.AdoPostgreSQL:
                    _ICompraPedidoFaturaAdo = new CompraPedidoFaturaAdoPg(_Conexao);
                    break;
                default:
                    throw new NotImplementedException();
            }
        }
        public void Salvar(CompraPedidoFatura fatura)
        {
            _Conexao.StartTransaction();
            CompraPedidoFatura antes = null;
            // The prior invoice is read before the save overwrites it. An Id of 0 or below, or no
            // row found, makes the change log as Inclusao.
            if (fatura.Id > 0 && !_Conexao.DesativarLogs)
            {
                antes = _ICompraPedidoFaturaAdo.Carregar(fatura.Id);
            }
            _ICompraPedidoFaturaAdo.Salvar(fatura);
            if (!_Conexao.DesativarLogs)
            {
                string descr = string.Empty;
                if (antes == null)
                {
                    // fatura.Pedido must carry its order with Id and IdEmpresa. fatura.Id is taken
                    // after the save, so an Id set on insert is the one logged.
                    descr = $"Inseriu a fatura #{fatura.Id} no pedido {fatura.Pedido.Id}/ {fatura.Pedido.IdEmpresa}.{Environment.NewLine}{LogString(fatura)}";
                }
                else
                {
                    descr = $"Alterou o item #{antes.Id} no pedido {antes.Pedido.Id}/ {antes.Pedido.IdEmpresa}.{Environment.NewLine}" +
                        "[Antes]" + Environment.NewLine + LogString(antes) + " [Depois]" + Environment.NewLine + LogString(fatura);
                }
                Log log = new Log
                {
                    Origem = TabelaOrigem,
                    Operacao = antes == null ? TipoOperacaoLog.Inclusao : TipoOperacaoLog.Alteracao,
                    Codigo = fatura.Pedido.Id,
                    Codigo2 = fatura.Id,
                    Descricao = descr
                };
                new LogDal(_Conexao).Salvar(log);
            }
            if (InTransaction)
            {
                _Conexao.Commit();
            }
        }

        public void Excluir(long id)
        {
            _Conexao.StartTransaction();
            if (!_Conexao.DesativarLogs)
            {
                // A simple load keeps the order as the backend's stub, which holds the order Id
                // and company the log needs. The read comes before the delete below removes the
                // row.
                CompraPedidoFatura carregado = Carregar(id, CargaBusca.Simples);
                Log log = new Log
                {
                    Origem = TabelaOrigem,
                    Operacao = TipoOperacaoLog.Exclusao,
                    Codigo = carregado.Pedido.Id,
                    Codigo2 = id,
                    Descricao = $"Excluiu a fatura #{id} do pedido de compra  {carregado.Pedido.Id}/{carregado.Pedido.IdEmpresa}{Environment.NewLine}" +
                                $"[Antes]{LogString(carregado)}"
                };
                new LogDal(_Conexao).Salvar(log);
            }
            _ICompraPedidoFaturaAdo.Excluir(id);
            if (InTransaction)
            {
                _Conexao.Commit();
            }
        }

        private string LogString(CompraPedidoFatura fatura)
        {
            // Valor uses the current culture's currency format with two decimals; Vencimento goes
            // through a custom date pattern.
            return $"Documento: {fatura.Documento} Vencimento: {fatura.Vencimento:@dd/MM/yyyy} Valor: {fatura.Valor:C2}";
        }

        public CompraPedidoFatura Carregar(long id, CargaBusca carga = CargaBusca.Completa)
        {
            CompraPedidoFatura item = _ICompraPedidoFaturaAdo.Carregar(id);
            if (item != null && carga == CargaBusca.Completa)
            {
                item.Pedido = new CompraPedidoDal(_Conexao).Carregar(item.Pedido.IdEmpresa, item.Pedido.Id, CargaBusca.Simples);
            }            
            return item;
        }

        public List<CompraPedidoFatura> Listar(
            CompraPedido pedido = null,
            DateTime? datai = null,
            DateTime? dataf = null,
            CargaBusca carga = CargaBusca.Grade)
        {
            var itens = _ICompraPedidoFaturaAdo.Listar(
                pedido,
                datai,
                dataf,
                carga);
            if (carga == CargaBusca.Completa)
            {
                foreach (var item in itens)
                {
                    // When an order is passed in, every invoice shares that same instance instead
                    // of costing one load per invoice. Without one, each invoice's order stub is
                    // replaced by a simple load.
                    item.Pedido = pedido ?? new CompraPedidoDal(_Conexao).Carregar(item.Pedido.IdEmpresa, item.Pedido.Id, CargaBusca.Simples);
                }
            }            
            return itens;
        }
    }
}
