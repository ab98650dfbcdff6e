/*
 * Handles data access for purchase order items, on a PostgreSQL backend picked from the
 * connection's configuration. Each change starts a transaction, writes an audit Log through LogDal
 * when logging is on and calls the backend; the changes are save, delete, the served flag, the
 * served quantity, and unlinking a sale item or an occurrence. Each commits only if this DAL
 * opened the transaction, per ClasseDal.InTransaction. Log entries that show a prior state read
 * the stored row before the backend write changes it. Full loads replace the backend's order,
 * product and sale-item stubs with simple loads from the related DALs.
 */
using Lorlaren.Core.Model;
using Lorlaren.Core.Dal.Ado;
using System;
using System.Collections.Generic;
using Lorlaren.Core.Dal.Ado.Postgresql;

namespace Lorlaren.Core.Dal
{
    public sealed class CompraPedidoItemDal : ClasseDal
    {
        public const string TabelaOrigem = "Compra-Pedido-Item";
        private ICompraPedidoItemAdo _ICompraPedidoItemAdo;
        public CompraPedidoItemDal(Conexao conexao) : base(conexao)
        {
            switch (_Conexao.Configuracao.ModeloDatabase)
            {
                case ModeloDatabase.AdoPostgreSQL:
                    // Any other database model throws NotImplementedException, so no instance
                    // exists without a backend.
                    _ICompraPedidoItemAdo = new CompraPedidoItemAdoPg(_Conexao);
                    break;
                default:
                    throw new NotImplementedException();
            }
        }
        public void Salvar(CompraPedidoItem item)
        {
            _Conexao.StartTransaction();
            CompraPedidoItem antes = null;
            // An Id of 0 or below skips the read. A positive Id with no row found also logs as
            // Inclusao.
            if (item.Id > 0 && !_Conexao.DesativarLogs)
            {
                antes = _ICompraPedidoItemAdo.Carregar(item.Id);
            }
            _ICompraPedidoItemAdo.Salvar(item);
            if (!_Conexao.DesativarLogs)
            {
                string descr = string.Empty;
                if (antes == null)
                {
                    // item.Pedido must be set with Id and IdEmpresa. item.Id is read after the
                    // save, so an Id the backend assigns on insert is the one logged.
                    descr = $"Inseriu o item #{item.Id} no pedido {item.Pedido.Id}/ {item.Pedido.IdEmpresa}.{Environment.NewLine}{LogString(item)}";
                }
                else
                {
                    descr = $"Alterou o item #{antes.Id} no pedido {antes.Pedido.Id}/ {antes.Pedido.IdEmpresa}.{Environment.NewLine}" +
                        "[Antes]" + Environment.NewLine + LogString(antes) + " [Depois]" + Environment.NewLine + LogString(item);
                }
                Log log = new Log
                {
                    Origem = TabelaOrigem,
                    Operacao = antes == null ? TipoOperacaoLog.Inclusao : TipoOperacaoLog.Alteracao,
                    Codigo = item.Pedido.Id,
                    Codigo2 = item.Id,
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
                // A simple load keeps Pedido, Produto, VendaItem and Ocorrencia as backend stubs.
                // LogString reads only their Ids, and ?. lets VendaItem and Ocorrencia be null.
                CompraPedidoItem carregado = Carregar(id, CargaBusca.Simples);
                Log log = new Log
                {
                    Origem = TabelaOrigem,
                    Operacao = TipoOperacaoLog.Exclusao,
                    Codigo = carregado.Pedido.Id,
                    Codigo2 = id,
                    Descricao = $"Excluiu o item #{id} do pedido de compra  {carregado.Pedido.Id}/{carregado.Pedido.IdEmpresa}{Environment.NewLine}" +
                                $"[Antes]{LogString(carregado)}"
                };
                new LogDal(_Conexao).Salvar(log);
            }
            _ICompraPedidoItemAdo.Excluir(id);
            if (InTransaction)
            {
                _Conexao.Commit();
            }
        }

        public void AlterarIsAtendido(long id, bool isAtendido)
        {
            _Conexao.StartTransaction();
            if (!_Conexao.DesativarLogs)
            {
                // The served flag is logged on every call, even when the item already holds the
                // requested value.
                CompraPedidoItem carregado = Carregar(id, CargaBusca.Simples);
                Log log = new Log
                {
                    Origem = TabelaOrigem,
                    Operacao = TipoOperacaoLog.AlterarStatus,
                    Codigo = carregado.Pedido.Id,
                    Codigo2 = id,
                    Descricao = $"Marcou o item #{carregado.Id} como {(isAtendido ? "atendido" : "não atendido")}"
                };
                new LogDal(_Conexao).Salvar(log);
            }
            _ICompraPedidoItemAdo.AlterarIsAtendido(id, isAtendido);
            if (InTransaction)
            {
                _Conexao.Commit();
            }
        }

        public void AlterarQuantidadeAtendida(long id, decimal quantidadeAtendida)
        {
            _Conexao.StartTransaction();
            if (!_Conexao.DesativarLogs)
            {
                // The old served quantity comes from the stored row. For example, a change from 2
                // to 3.5 is written as 2.0000 to 3.5000, using N4 in the current culture's number
                // format.
                CompraPedidoItem carregado = Carregar(id, CargaBusca.Simples);
                Log log = new Log
                {
                    Origem = TabelaOrigem,
                    Operacao = TipoOperacaoLog.AlterarQuantidadeAtendida,
                    Codigo = carregado.Pedido.Id,
                    Codigo2 = id,
                    Descricao = $"Alterou a quantidade atendida do item #{carregado.Id} de {carregado.QuantidadeAtendido:N4} para {quantidadeAtendida:N4}"
                };
                new LogDal(_Conexao).Salvar(log);
            }
            _ICompraPedidoItemAdo.AlterarQuantidadeAtendida(id, quantidadeAtendida);
            if (InTransaction)
            {
                _Conexao.Commit();
            }
        }

        public void DeslikarVendaItem(CompraPedidoItem item)
        {
            _Conexao.StartTransaction();
            if (!_Conexao.DesativarLogs)
            {
                // The stored copy fills only the [Antes] snapshot. Codigo, Codigo2 and the
                // sale-item Id in the text come from the passed item, so item.Pedido and
                // item.VendaItem must be set.
                CompraPedidoItem carregado = new CompraPedidoItemDal(_Conexao).Carregar(item.Id, CargaBusca.Simples);
                Log log = new Log
                {
                    Origem = TabelaOrigem,
                    Operacao = TipoOperacaoLog.DeslinkarVendaItem,
                    Codigo = item.Pedido.Id,
                    Codigo2 = item.Id,
                    Descricao = $"Deslinkou o item da venda do pedido de compra. Pedido-Item: {item.Id} Venda-Item:{item.VendaItem.Id} {Environment.NewLine}" +
                       "[Antes]" + Environment.NewLine + LogString(carregado)
                };
                new LogDal(_Conexao).Salvar(log);
            }
            _ICompraPedidoItemAdo.DeslikarVendaItem(item);
            if (InTransaction)
            {
                _Conexao.Commit();
            }
        }

        public void DeslikarOcorrencia(CompraPedidoItem item)
        {
            _Conexao.StartTransaction();
            if (!_Conexao.DesativarLogs)
            {
                // Here the log's Ids and the occurrence Id come from the stored copy, so its
                // Ocorrencia must be set for the text to be built. The passed item goes only to
                // the backend.
                CompraPedidoItem carregado = new CompraPedidoItemDal(_Conexao).Carregar(item.Id, CargaBusca.Simples);
                Log log = new Log
                {
                    Origem = TabelaOrigem,
                    Operacao = TipoOperacaoLog.DeslinkarVendaItem,
                    Codigo = carregado.Pedido.Id,
                    Codigo2 = carregado.Id,
                    Descricao = $"Deslinkou a ocorrência do pedido de compra. Pedido-Item: {carregado.Id} Ocorrência:{carregado.Ocorrencia.Id} {Environment.NewLine}" +
                       "[Antes]" + Environment.NewLine + LogString(carregado)
                };
                new LogDal(_Conexao).Salvar(log);
            }
            _ICompraPedidoItemAdo.DeslikarOcorrencia(item);
            if (InTransaction)
            {
                _Conexao.Commit();
            }
        }

        public CompraPedidoItem Carregar(long id, CargaBusca carga = CargaBusca.Completa)
        {
            CompraPedidoItem item = _ICompraPedidoItemAdo.Carregar(id);
            // A null result or a non-Completa load returns the backend object with its stubs
            // untouched.
            if (item != null&& carga == CargaBusca.Completa)
            {
                item.Pedido = new CompraPedidoDal(_Conexao).Carregar(item.Pedido.IdEmpresa, item.Pedido.Id, CargaBusca.Simples);
                item.Produto = new ProdutoDal(_Conexao).Carregar(item.Produto.Id, CargaBusca.Simples);
                // The null-conditional makes a missing VendaItem compare as false. So a null
                // VendaItem, or one with Id 0, stays as the backend left it.
                if (item.VendaItem?.Id > 0)
                {
                    item.VendaItem = new VendaItemDal(_Conexao).Carregar(item.VendaItem.Id, CargaBusca.Simples);
                }
            }            
            return item;
        }

        public List<CompraPedidoItem> Listar(
            CompraPedido pedido = null,
            Empresa empresa = null,
            Produto produto = null,
            VendaItem vendaitem = null,
            Ocorrencia ocorrencia = null,
            GrupoPessoa grupofornecedor = null,
            Pessoa fornecedor = null,
            bool? isAtendido = null,
            CompraPedidoStatus? statusPedido = null,
            CargaBusca carga = CargaBusca.Grade)
        {
            var itens = _ICompraPedidoItemAdo.Listar(
                pedido,
                empresa,
                produto,
                vendaitem,
                ocorrencia,
                grupofornecedor,
                fornecedor,
                isAtendido,
                statusPedido,
                carga);
            // Unlike Carregar, the list's full load also replaces UnidadeMedida. A passed pedido
            // is shared by every item instead of being loaded per item. Each item costs up to four
            // further loads: order, product, unit and sale item.
            if (carga == CargaBusca.Completa)
            {
                foreach (var item in itens)
                {
                    item.Pedido = pedido ?? new CompraPedidoDal(_Conexao).Carregar(item.Pedido.IdEmpresa, item.Pedido.Id, CargaBusca.Simples);
                    item.Produto = new ProdutoDal(_Conexao).Carregar(item.Produto.Id, CargaBusca.Simples);
                    item.UnidadeMedida = new UnidadeMedidaDal(_Conexao).Carregar(item.UnidadeMedida.Id);
                    if (item.VendaItem?.Id > 0)
                    {
                        item.VendaItem = new VendaItemDal(_Conexao).Carregar(item.VendaItem.Id, CargaBusca.Simples);
                    }
                }
            }
            return itens;
        }

        private string LogString(CompraPedidoItem item)
        {
            // Pedido and Produto must be non-null. VendaItem and Ocorrencia may be null and then
            // print empty. All amounts use N4, four decimals.
            return $"Pedido: {item.Pedido.Id}/{item.Pedido.IdEmpresa} Produto: {item.Produto.Id} Venda-Item: {item.VendaItem?.Id} Ocorrêcia: {item.Ocorrencia?.Id} Atendido? {(item.IsAtendido ? "Sim" : "Não")}{Environment.NewLine}" +
                $"Quantidade: {item.Quantidade:N4} Qtde. Atendido: {item.QuantidadeAtendido:N4} Unitário: {item.ValorUnitario:N4} Unitário2: {item.ValorUnitario2:N4} Total unitário: {item.TotalUnitario:N4} {Environment.NewLine}" +
                $"Desconto: {item.Desconto:N4} Adicionais: {item.Adicionais:N4} Frete: {item.Frete:N4} Icms ST: {item.IcmsSt:N4} Ipi: {item.Ipi:N4} Total: {item.Total:N4}{Environment.NewLine}" +
                $"Observação: {item.Observacao}";
        }

    }
}
