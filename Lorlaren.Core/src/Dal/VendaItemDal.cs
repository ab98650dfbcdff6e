/*
 * Wraps item-level sale data access with transactions and audit logging. The constructor picks the
 * PostgreSQL implementation of IVendaItemAdo. Each changing method starts a transaction on the
 * shared _Conexao, loads the current row where needed, saves a Log through LogDal and applies the
 * change, committing at the end only when InTransaction is true. Salvar and Excluir skip the extra
 * load and the log when DesativarLogs is set, while the Alterar methods and AtenderEncomenda
 * always load and log, and throw ArgumentException for an unknown id. Carregar and Listar can also
 * fill related product, unit, depot, base and sale objects through their own Dal classes.
 */
using Lorlaren.Core.Dal.Ado;
using Lorlaren.Core.Dal.Ado.Postgresql;
using Lorlaren.Core.Model;
using System;
using System.Collections.Generic;

namespace Lorlaren.Core.Dal
{
    public sealed class VendaItemDal : ClasseDal
    {
        /// <summary>
        /// This is the Origem value used by the Alterar methods and AtenderEncomenda. Salvar and
        /// Excluir write the literal "Venda-Item" instead.
        /// </summary>
        public const string TabelaOrigem = "Venda-Itens";
        /// <summary>
        /// Set once in the constructor and used by every method for the actual reads and writes.
        /// </summary>
        private IVendaItemAdo _IVendaItemAdo;

        public VendaItemDal(Conexao conexao) : base(conexao)
        {
            // Only ModeloDatabase.AdoPostgreSQL is handled. Any other setting makes construction
            // throw NotImplementedException, so no instance exists without an _IVendaItemAdo.
            switch (_Conexao.Configuracao.ModeloDatabase)
            {
                case ModeloDatabase.AdoPostgreSQL:
                    _IVendaItemAdo = new VendaItemAdoPg(_Conexao);
                    break;
                default:
                    throw new NotImplementedException();
            }
        }

        public void Salvar(VendaItem item)
        {
            _Conexao.StartTransaction();
            VendaItem vendaItemAntes = null;
            // The old state is read before saving so the log can show it next to the new one. It
            // stays null for a new item (Id 0 or less), when logs are off, or when Carregar finds
            // no row, and each of those cases is logged as an insert.
            if (item.Id > 0 && !_Conexao.DesativarLogs)
            {
                vendaItemAntes = _IVendaItemAdo.Carregar(item.Id, CargaBusca.Grade);
            }

            _IVendaItemAdo.Salvar(item);

            //gravar log
            if (!_Conexao.DesativarLogs)
            {
                var descricao = string.Empty;

                // item.Id is read after _IVendaItemAdo.Salvar, so the insert log shows whatever Id
                // that call left on the item.
                if (vendaItemAntes == null)
                    descricao = $"Inseriu o item Id: {item.Id}{Environment.NewLine}{LogString(item)}";
                else
                    descricao = $"Alterou o item Id: {vendaItemAntes.Id}" + Environment.NewLine +
                                $"[Antes]" + Environment.NewLine + LogString(vendaItemAntes) +
                                $"[Depois]" + Environment.NewLine + LogString(item);

                // Codigo carries the sale id and Codigo2 the item id, the pairing every log in
                // this class uses. item.Venda must be set, or reading its Id throws here.
                var log = new Log()
                {
                    Origem = "Venda-Item",
                    Operacao = vendaItemAntes == null ? TipoOperacaoLog.Inclusao : TipoOperacaoLog.Alteracao,
                    Codigo = item.Venda.Id,
                    Codigo2 = item.Id,
                    Descricao = descricao
                };

                new LogDal(_Conexao).Salvar(log);
            }

            // Commit runs only when the inherited InTransaction is true. An exception thrown
            // earlier means this method never reaches the commit.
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
                // The row is loaded before the delete because afterwards nothing would be left to
                // describe. If the row is already missing, no log is written but the delete still
                // runs.
                var vendaItem = _IVendaItemAdo.Carregar(id, CargaBusca.Grade);
                if (vendaItem != null)
                {
                    var log = new Log()
                    {
                        Origem = "Venda-Item",
                        Operacao = TipoOperacaoLog.Exclusao,
                        Codigo = vendaItem.Venda.Id,
                        Codigo2 = vendaItem.Id,
                        Descricao = $"Excluiu o item Id: {vendaItem.Id}{Environment.NewLine}" +
                                    $"[Antes]" + Environment.NewLine + LogString(vendaItem)
                    };

                    new LogDal(_Conexao).Salvar(log);
                }
            }
            // The delete runs whether or not logging is enabled.
            _IVendaItemAdo.Excluir(id);

            if (InTransaction)
            {
                _Conexao.Commit();
            }
        }

        public void AlterarCancelamento(long id, decimal quantidadeCancelada)
        {
            _Conexao.StartTransaction();

            var vendaItem = _IVendaItemAdo.Carregar(id, CargaBusca.Simples);
            if (vendaItem == null)
                throw new ArgumentException($"Id \"{id}\" não localizado no banco de dados (Venda-Item)");

            // The new cancelled quantity may reach the pending delivery balance plus what is
            // already cancelled. For example, with SaldoEntregaPendente 3 and QuantidadeCancelada
            // 2, a value of 5 passes, while 6 throws before anything is logged or changed.
            if (quantidadeCancelada > vendaItem.SaldoEntregaPendente + vendaItem.QuantidadeCancelada)
                throw new ArgumentException($"Venda Item #{id} Produto: #{vendaItem.Produto.Id}.{Environment.NewLine}" +
                                            $"A quantidade cancelada \"{quantidadeCancelada:N6}\" não pode ser maior que o saldo de entrega pendênte \"{vendaItem.SaldoEntregaPendente:N6}\".");

            // The log is saved before the row changes. Its text takes the old figure from the
            // loaded item and the new figure from the argument.
            var log = new Log
            {
                Origem = TabelaOrigem,
                Operacao = TipoOperacaoLog.CancelamentoItem,
                Codigo = vendaItem.Venda.Id,
                Codigo2 = vendaItem.Id,
                Descricao = $"Alterou a quantidade cancelada do item {id} (Produto: {vendaItem.Produto.Id}) de " +
                            $"{vendaItem.QuantidadeCancelada.ToString("N4")} para " +
                            $"{quantidadeCancelada.ToString("N4")}"
            };
            new LogDal(_Conexao).Salvar(log);
            _IVendaItemAdo.AlterarCancelamento(id, quantidadeCancelada);

            if (InTransaction)
            {
                _Conexao.Commit();
            }
        }

        public void AlterarDevolucao(long id, decimal quantidadeDevolvida)
        {
            _Conexao.StartTransaction();

            // Unlike AlterarCancelamento, no limit is checked on the returned quantity; the only
            // requirement is that the item exists.
            var vendaItem = _IVendaItemAdo.Carregar(id, CargaBusca.Simples);
            if (vendaItem == null)
                throw new ArgumentException($"Id \"{id}\" não localizado no banco de dados (Venda-Item)");

            var log = new Log
            {
                Origem = TabelaOrigem,
                Operacao = TipoOperacaoLog.DevolucaoItem,
                Codigo = vendaItem.Venda.Id,
                Codigo2 = vendaItem.Id,
                Descricao = $"Alterou a quantidade devolvida do item {id} (Produto: {vendaItem.Produto.Id}) de " +
                            $"{vendaItem.QuantidadeDevolvida.ToString("N4")} para " +
                            $"{quantidadeDevolvida.ToString("N4")}"
            };
            new LogDal(_Conexao).Salvar(log);
            _IVendaItemAdo.AlterarDevolucao(id, quantidadeDevolvida);

            if (InTransaction)
            {
                _Conexao.Commit();
            }
        }

        public void AlterarQuantidadeComprada(long id, decimal quantidadeComprada)
        {
            _Conexao.StartTransaction();

            var vendaItem = _IVendaItemAdo.Carregar(id, CargaBusca.Simples);
            if (vendaItem == null)
                throw new ArgumentException($"Id \"{id}\" não localizado no banco de dados (Venda-Item)");

            // The old figure in the log comes from QuantidadeEncomendaComprado on the loaded item.
            var log = new Log
            {
                Origem = TabelaOrigem,
                Operacao = TipoOperacaoLog.AlterarQuantidadeComprada,
                Codigo = vendaItem.Venda.Id,
                Codigo2 = vendaItem.Id,
                Descricao = $"Alterou a quantidade comprada para o item {id} (Produto: {vendaItem.Produto.Id}) " +
                            $"de {vendaItem.QuantidadeEncomendaComprado.ToString("N4")} para {quantidadeComprada.ToString("N4")}"
            };
            new LogDal(_Conexao).Salvar(log);
            _IVendaItemAdo.AlterarQuantidadeComprada(id, quantidadeComprada);

            if (InTransaction)
            {
                _Conexao.Commit();
            }
        }

        public void AtenderEncomenda(VendaItem item)
        {
            _Conexao.StartTransaction();

            // The item is reloaded by item.Id to confirm that it exists and to get its sale and
            // product ids. The depot, lot and cost shown in the log come from the argument, which
            // is also what _IVendaItemAdo.AtenderEncomenda receives.
            var vendaItem = _IVendaItemAdo.Carregar(item.Id, CargaBusca.Simples);
            if (vendaItem == null)
                throw new ArgumentException($"Id \"{item.Id}\" não localizado no banco de dados (Venda-Item)");

            var log = new Log
            {
                Origem = TabelaOrigem,
                Operacao = TipoOperacaoLog.AtenderEncomenda,
                Codigo = vendaItem.Venda.Id,
                Codigo2 = vendaItem.Id,
                Descricao = $"Alterou a encomenda do item {vendaItem.Id}, produto {vendaItem.Produto.Id}, com o Depósito \"{item.Deposito?.Id}\" " +
                            $"e o lote \"{item?.Lote}\". " +
                            $"O custo unitário foi de {item.CustoEncomenda:C4}"
            };
            new LogDal(_Conexao).Salvar(log);
            _IVendaItemAdo.AtenderEncomenda(item);

            if (InTransaction)
            {
                _Conexao.Commit();
            }
        }

        public void AlterarCustoFrete(VendaItem item)
        {
            _Conexao.StartTransaction();

            var vendaItem = _IVendaItemAdo.Carregar(item.Id, CargaBusca.Simples);
            if (vendaItem == null)
                throw new ArgumentException($"Id \"{item.Id}\" não localizado no banco de dados (Venda-Item)");

            // The old freight cost comes from the stored row and the new one from the argument,
            // both formatted as two-decimal currency of the current culture.
            var log = new Log
            {
                Origem = TabelaOrigem,
                Operacao = TipoOperacaoLog.AlterarCustoFrete,
                Codigo = vendaItem.Venda.Id,
                Codigo2 = vendaItem.Id,
                Descricao = $"Alterou o custo do frete do item {vendaItem.Id}, produto {vendaItem.Produto.Id}, " +
                            $"de {vendaItem.CustoFrete:C2} para {item.CustoFrete:C2}"
            };
            new LogDal(_Conexao).Salvar(log);
            _IVendaItemAdo.AlterarCustoFrete(item);

            if (InTransaction)
            {
                _Conexao.Commit();
            }
        }

        public void AlterarQuantidadeEntregue(VendaItem item)
        {
            _Conexao.StartTransaction();

            var vendaItem = _IVendaItemAdo.Carregar(item.Id, CargaBusca.Simples);
            if (vendaItem == null)
                throw new ArgumentException($"Id \"{item.Id}\" não localizado no banco de dados (Venda-Item)");

            // The difference is the new quantity minus the stored quantity, so going from 10 to 12
            // logs dif. 2 and going from 12 to 10 logs -2.
            var log = new Log
            {
                Origem = TabelaOrigem,
                Operacao = TipoOperacaoLog.EntregarVendaItem,
                Codigo = vendaItem.Venda.Id,
                Codigo2 = vendaItem.Id,
                Descricao = $"Alterou a quantidade entregue de {vendaItem.QuantidadeEntregue:N6} para {item.QuantidadeEntregue:N6} " +
                            $"(dif.: {item.QuantidadeEntregue - vendaItem.QuantidadeEntregue:N6})"
            };
            new LogDal(_Conexao).Salvar(log);
            _IVendaItemAdo.AlterarQuantidadeEntregue(item);

            if (InTransaction)
            {
                _Conexao.Commit();
            }
        }

        public void AlterarEncomendaIgnorada(VendaItem item)
        {
            _Conexao.StartTransaction();

            var vendaItem = _IVendaItemAdo.Carregar(item.Id, CargaBusca.Simples);
            if (vendaItem == null)
                throw new ArgumentException($"Id \"{item.Id}\" não localizado no banco de dados (Venda-Item)");

            // Flags appear as Sim or Não, with the stored value first and the argument's value
            // second.
            var log = new Log
            {
                Origem = TabelaOrigem,
                Operacao = TipoOperacaoLog.AlterarIgnorarEncomenda,
                Codigo = vendaItem.Venda.Id,
                Codigo2 = vendaItem.Id,
				Descricao = $"Alterou a opção de ignorar encomenda do item {vendaItem.Id} " +
						    $"de {(vendaItem.EncomendaIgnorada ? "Sim" : "Não")} " +
							$"{(item.EncomendaIgnorada ? "Sim" : "Não")}"
			};
            new LogDal(_Conexao).Salvar(log);
            _IVendaItemAdo.AlterarEncomendaIgnorada(item);

            if (InTransaction)
            {
                _Conexao.Commit();
            }
        }

        /// <summary>
        /// Builds the multi-line description shared by the insert, update and delete logs.
        /// Quantities use N6, costs C4, money C2 and flags Sim/Não, and the C and N formats follow
        /// the current culture. item.Produto must be non-null here.
        /// </summary>
        private String LogString(VendaItem item)
        {
            return $"Produto: {item.Produto.Nome}(Id: {item.Produto.Id}) Lote: {item.Lote}{Environment.NewLine}" +
                $"Quantidade: {item.Quantidade.ToString("N6")} Quantidade Cancelada: {item.QuantidadeCancelada.ToString("N6")} Quantidade Ativa: {item.QuantidadeAtiva.ToString("N6")} Cancelado: {(item.Cancelado ? "Sim" : "Não")} {Environment.NewLine}" +
                $"Encomenda: {(item.Encomenda ? "Sim" : "Não")} Quantidade Encomenda Atendidos: {item.QuantidadeEncomendaAtendido.ToString("N6")} Encomenda Pendente: {(item.EncomendaPendente ? "Sim" : "Não")}" +
                $"Quantidade entregue: {item.QuantidadeEntregue.ToString("N6")} Quantidade devolvida: {item.QuantidadeDevolvida.ToString("N6")}" + Environment.NewLine +
                $"Custo cadastro {item.CustoCadastro.ToString("C4")} Custo encomenda: {item.CustoEncomenda.ToString("C4")} Valor venda Cadastro : {item.ValorVendaCadastro.ToString("C2")} Em promoção: {(item.EmPromocao ? "Sim" : "Não")} Valor promoção: {item.ValorPromocao.ToString("C2")} Valor com juros (condição): {item.ValorComJuros.ToString("C2")}" + Environment.NewLine +
                $"Valor unitário: {item.ValorUnitario.ToString("N2")} Desconto (total): {item.Desconto.ToString("C2")} Frete: {item.Frete.ToString("C2")} Acrescimo: {item.Acrescimo.ToString("C2")} Total unitário: {item.TotalUnitario.ToString("N2")}" +
                $"Total: {item.Total.ToString("N2")} Total ativo (não cancelados): {item.TotalAtivo.ToString("C2")} Comissão (produto): {item.ProdutoComissao.ToString("N2")}% Ambiente:{item.Ambiente}{Environment.NewLine}" +
                $"Observação compra: {item.ObservacaoCompra}{Environment.NewLine}" +
                $"Observação entrega: {item.ObservacaoEntrega}{Environment.NewLine}";
        }

        public VendaItem Carregar(long id, CargaBusca carga = CargaBusca.Completa)
        {
            var vendaItem = _IVendaItemAdo.Carregar(id, carga);

            // Related objects are fetched only for CargaBusca.Completa and only when an item was
            // found. A lighter load returns whatever _IVendaItemAdo filled in.
            if (carga == CargaBusca.Completa && vendaItem != null)
            {
                vendaItem.Produto = new ProdutoDal(_Conexao).Carregar(vendaItem.Produto.Id, CargaBusca.Simples);
                vendaItem.UnidadeMedida = new UnidadeMedidaDal(_Conexao).Carregar(vendaItem.UnidadeMedida.Id);
                // Deposito and BaseTinta are reloaded only when their Id is above zero. Otherwise
                // the reference from the first load is kept as it is, which may be null.
                vendaItem.Deposito = vendaItem.Deposito?.Id > 0 ? new DepositoDal(_Conexao).Carregar(vendaItem.Deposito.Id) : vendaItem.Deposito;
                vendaItem.BaseTinta = vendaItem.BaseTinta?.Id > 0 ? new ProdutoDal(_Conexao).Carregar(vendaItem.BaseTinta.Id, CargaBusca.Simples) : vendaItem.BaseTinta;
                // The sale is loaded with CargaBusca.Grade, using an Empresa built from
                // Venda.IdEmpresa, because VendaDal.Carregar takes the company as well as the id.
                vendaItem.Venda = new VendaDal(_Conexao).Carregar(new Empresa() { Id = vendaItem.Venda.IdEmpresa }, vendaItem.Venda.Id, CargaBusca.Grade);
            }
            return vendaItem;
        }

        public List<VendaItem> Listar(
            Empresa empresa = null,
            Venda venda = null,
            Pessoa cliente = null,
            GrupoPessoa grupocliente = null,
            Produto produto = null,
            Produto baseproduto = null,
            GrupoProduto grupoproduto = null,
            SubGrupoProduto subgrupoproduto = null,
            Marca marca = null,
            Departamento departamento = null,
            Pessoa fornecedor = null,
            GrupoPessoa grupofornecedor = null,
            Pessoa comissionado = null,
            CargaBusca carga = CargaBusca.Simples,
            DateTimeOffset? datai = null,
            DateTimeOffset? dataf = null,
            TipoVenda? tipoVenda = null,
            StatusVenda? statusVenda = null,
            bool? ativo = null,
            bool? entregaPendente = null,
            bool? encomenda = null,
            bool? encomendaPendente = null,
            bool? encomendaIgnorada = null,
            Cidade cidadecliente = null,
            bool ignorarItensRomaneioPendente = false,
            bool? isFiscal = null,
            string ambiente = null,
            Indicacao indicacao = null)
        {
            // All filters are passed unchanged and in the same order to _IVendaItemAdo.Listar, and
            // null or unset filters are handed on as they are.
            var list = _IVendaItemAdo.Listar(
                empresa,
                venda,
                cliente,
                grupocliente,
                produto,
                baseproduto,
                grupoproduto,
                subgrupoproduto,
                marca,
                departamento,
                fornecedor,
                grupofornecedor,
                comissionado,
                carga,
                datai,
                dataf,
                tipoVenda,
                statusVenda,
                ativo,
                entregaPendente,
                encomenda,
                encomendaPendente,
                encomendaIgnorada,
                cidadecliente,
                ignorarItensRomaneioPendente,
                isFiscal,
				ambiente,
				indicacao);

            if (carga == CargaBusca.Completa)
            {
                foreach (var item in list)
                {
                    // When a produto filter was given, that same object is assigned to every item
                    // instead of loading the product again. Without it, each item costs one
                    // ProdutoDal call.
                    item.Produto = produto ?? new ProdutoDal(_Conexao).Carregar(item.Produto.Id, CargaBusca.Simples);
                    // Unlike Carregar, a Deposito or BaseTinta without a positive Id is set to
                    // null here, and the sale is not reloaded for each item.
                    item.Deposito = item.Deposito?.Id > 0 ? new DepositoDal(_Conexao).Carregar(item.Deposito.Id) : null;
                    item.UnidadeMedida = new UnidadeMedidaDal(_Conexao).Carregar(item.UnidadeMedida.Id);
                    item.BaseTinta = item.BaseTinta?.Id > 0 ? new ProdutoDal(_Conexao).Carregar(item.BaseTinta.Id, CargaBusca.Simples) : null;
                }
            }
            return list;
        }

        public List<ProdutoDemandaVenda> ListarDemandaPorProduto(
                Empresa empresa = null,
                GrupoProduto grupoproduto = null,
                SubGrupoProduto subgrupoproduto = null,
                Marca marca = null,
                Departamento departamento = null,
                Pessoa fornecedor = null,
                DateTimeOffset? datai = null,
                DateTimeOffset? dataf = null,
                TipoVenda? tipoVenda = null,
                bool somenteAtivos = true)
        {
            // Forwards the filters unchanged and returns the result as it is, with no extra
            // loading; somenteAtivos defaults to true.
            var list = _IVendaItemAdo.ListarDemandaPorProduto(
                empresa,
                grupoproduto,
                subgrupoproduto,
                marca,
                departamento,
                fornecedor,
                datai,
                dataf,
                tipoVenda,
                somenteAtivos);

            return list;
        }
    }
}
