/*
 * Handles data access for purchase orders keyed by company and order Id, on a PostgreSQL backend
 * picked from the connection's configuration. Save, delete and status change each start a
 * transaction, write an audit Log through LogDal when logging is on and call the backend. They
 * commit only if this DAL opened the transaction, per ClasseDal.InTransaction. Loads with
 * CargaBusca.Completa replace the backend's supplier stub and fill items and invoices through
 * PessoaDal, CompraPedidoItemDal and CompraPedidoFaturaDal on the same connection. Those DALs are
 * asked for lighter loads, and at those loads they do not load the order back.
 */
using Lorlaren.Core.Model;
using Lorlaren.Core.Dal.Ado;
using System;
using System.Collections.Generic;
using Lorlaren.Tools;
using Lorlaren.Core.Dal.Ado.Postgresql;

namespace Lorlaren.Core.Dal
{
    public sealed class CompraPedidoDal : ClasseDal
    {
        public const string TabelaOrigem = "Compra-Pedido";
        private ICompraPedidoAdo _ICompraPedidoAdo;
        public CompraPedidoDal(Conexao conexao) : base(conexao)
        {
            // Any model other than PostgreSQL throws NotImplementedException, so construction
            // fails before any query runs.
            switch (_Conexao.Configuracao.ModeloDatabase)
            {
                case ModeloDatabase.AdoPostgreSQL:
                    _ICompraPedidoAdo = new CompraPedidoAdoPg(_Conexao);
                    break;
                default:
                    throw new NotImplementedException();
            }
        }
        public void Salvar(CompraPedido pedido)
        {
            _Conexao.StartTransaction();
            CompraPedido antes = null;
            // The before-state is read ahead of the save. An Id of 0 or below, or a row that is
            // not found, makes the change log as Inclusao.
            if (pedido.Id > 0 && !_Conexao.DesativarLogs)
            {
                antes = _ICompraPedidoAdo.Carregar(pedido.IdEmpresa, pedido.Id);
            }
            _ICompraPedidoAdo.Salvar(pedido);
            if (!_Conexao.DesativarLogs)
            {
                string descr = string.Empty;
                if (antes == null)
                {
                    // pedido.Id and IdEmpresa are read after the save, so values the backend sets
                    // on insert are the ones logged.
                    descr = $"Inseriu o pedido de compra ID {pedido.Id} da empresa {pedido.IdEmpresa}.{Environment.NewLine}{ LogString(pedido)}";
                }
                else
                {
                    descr = $"Alterou o pedido de compra ID {antes.Id} da empresa {antes.IdEmpresa}.{Environment.NewLine}" +
                        "[Antes]" + Environment.NewLine + LogString(antes) + " [Depois]" + Environment.NewLine + LogString(pedido);
                }
                Log log = new Log
                {
                    Origem = TabelaOrigem,
                    Operacao = antes == null ? TipoOperacaoLog.Inclusao : TipoOperacaoLog.Alteracao,
                    Codigo = pedido.Id,
                    Descricao = descr
                };
                new LogDal(_Conexao).Salvar(log);
            }
            if (InTransaction)
            {
                _Conexao.Commit();
            }
        }

        public void Excluir(int idEmpresa, long id)
        {
            _Conexao.StartTransaction();
            if (!_Conexao.DesativarLogs)
            {
                // The loaded order supplies both the log Codigo and the [Antes] snapshot, so it is
                // read before the backend delete removes the row.
                var pedido = _ICompraPedidoAdo.Carregar(idEmpresa, id);
                Log log = new Log
                {
                    Origem = TabelaOrigem,
                    Operacao = TipoOperacaoLog.Exclusao,
                    Codigo = pedido.Id,
                    Descricao = $"Excluiu o pedido de compra ID {pedido.Id} da empresa {pedido.IdEmpresa}{Environment.NewLine}" +
                                $"[Antes]{LogString(pedido)}"
                };
                new LogDal(_Conexao).Salvar(log);
            }
            _ICompraPedidoAdo.Excluir(idEmpresa, id);
            if (InTransaction)
            {
                _Conexao.Commit();
            }
        }

        public void AlterarStatus(int idEmpresa, long id, CompraPedidoStatus status)
        {
            _Conexao.StartTransaction();
            if (!_Conexao.DesativarLogs)
            {
                CompraPedido carregado = _ICompraPedidoAdo.Carregar(idEmpresa, id);
                // Only a real change of status is logged, but the backend update below runs either
                // way. For example, setting the status an order already has writes no log yet
                // still calls the update.
                if (carregado.Status != status)
                {
                    Log log = new Log
                    {
                        Origem = TabelaOrigem,
                        Operacao = TipoOperacaoLog.AlterarStatus,
                        Codigo = carregado.Id,
                        Descricao = "Alterou o status do pedido de compra de \"" + Funcoes.GetEnumDescription(carregado.Status) +
                                    "\" para \"" + Funcoes.GetEnumDescription(status) + "\""
                    };
                    new LogDal(_Conexao).Salvar(log);
                }
            }
            _ICompraPedidoAdo.AlterarStatus(idEmpresa, id, status);
            if (InTransaction)
            {
                _Conexao.Commit();
            }
        }

        private string LogString(CompraPedido pedido)
        {
            // pedido.Fornecedor must be set, since its Id is read. Previsao prints empty when
            // null, and Status prints its enum description.
            return $"Emprea: {pedido.IdEmpresa} Id: {pedido.Id} Fornecedor: {pedido.Fornecedor.Id} Data e hora: {pedido.DataHora:@dd/MM/yyyy HH:mm:ss}" +
                $"Previsão: {(pedido.Previsao != null ? pedido.Previsao.Value.ToString("dd/MM/yyyy") : string.Empty)} " +
                $"Status: {Funcoes.GetEnumDescription(pedido.Status)}{Environment.NewLine}" +
                $"Observação: {pedido.Observacao}";
        }

        public CompraPedido Carregar(int idEmpresa, long id, CargaBusca carga = CargaBusca.Completa)
        {
            CompraPedido pedido = _ICompraPedidoAdo.Carregar(idEmpresa, id);
            // The backend result carries only the supplier's Id. A full load swaps it for a simple
            // PessoaDal load, adds items with their own full load and adds invoices with a simple
            // one. A null result or a lighter load returns the backend object as is.
            if (pedido != null && carga == CargaBusca.Completa)
            {
                pedido.Fornecedor = new PessoaDal(_Conexao).Carregar(pedido.Fornecedor.Id, CargaBusca.Simples);
                pedido.Itens = new CompraPedidoItemDal(_Conexao).Listar(pedido, carga: CargaBusca.Completa);
                pedido.Faturas = new CompraPedidoFaturaDal(_Conexao).Listar(pedido, carga: CargaBusca.Simples);
            }
            return pedido;
        }

        public List<CompraPedido> Listar(
            Empresa empresa = null,
            CompraPedidoStatus? status = null,
            string observacao = null,
            DateTimeOffset? datai = null,
            DateTimeOffset? dataf = null,
            DateTime? previsaoI = null,
            DateTime? previsaoF = null,
            Pessoa fornecedor = null,
            GrupoPessoa grupofornecedor = null,
            Produto produto = null,
            Venda venda = null,
            Pessoa cliente = null,
            CargaBusca carga = CargaBusca.Completa)
        {
            var pedidos = _ICompraPedidoAdo.Listar(empresa, status, observacao, datai, dataf, previsaoI, previsaoF, fornecedor, grupofornecedor, produto, venda, cliente, carga);
            // Each order runs the same three extra loads as Carregar, except that items load at
            // Grade level. So n orders cost 3n further loads; for example, 10 orders mean 30.
            if (carga == CargaBusca.Completa)
            {
                foreach (var pedido in pedidos)
                {
                    pedido.Fornecedor = new PessoaDal(_Conexao).Carregar(pedido.Fornecedor.Id, CargaBusca.Simples);
                    pedido.Itens = new CompraPedidoItemDal(_Conexao).Listar(pedido, carga: CargaBusca.Grade);
                    pedido.Faturas = new CompraPedidoFaturaDal(_Conexao).Listar(pedido, carga: CargaBusca.Simples);
                }
            }
            return pedidos;
        }
    }
}
