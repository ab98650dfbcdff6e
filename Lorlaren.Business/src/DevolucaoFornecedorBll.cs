/*
 * Validates and drives the life cycle of a return of purchased goods to a supplier: save,
 * finalize, cancel, delete and editing the note after finalization. Validar checks only the
 * in-memory object, while ValidarEntradas checks each line against the entry invoice line it comes
 * from, using the database. Every method that writes requires a connection already inside a
 * transaction, so all the writes of one call commit or roll back together under the caller's
 * control. The in-memory lines of a return are also subtracted from the entry balances shown while
 * the user edits it.
 */
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Lorlaren.Business
{
    public static class DevolucaoFornecedorBll
    {

        /// <summary>
        /// Wraps the throwing Validar for callers that want a flag. Any exception becomes the
        /// message in resposta, not only validation errors; a null devolucao, for example, fails on
        /// its first property access.
        /// </summary>
        public static bool Validar(this DevolucaoFornecedor devolucao, ref string resposta)
        {
            try
            {
                Validar(devolucao);
                return true;
            }
            catch (Exception ex)
            {
                resposta = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Gathers every problem into one text, one line each, and throws a single
        /// ArgumentException at the end, so the user sees all errors at once.
        /// </summary>
        public static void Validar(this DevolucaoFornecedor devolucao)
        {
            StringBuilder erros = new StringBuilder();

            if (devolucao.IdEmpresa <= 0)
            {
                erros.AppendLine("A empresa da devolução não foi definida");
            }

            // A null Fornecedor makes the lifted comparison false, so a missing supplier and an Id
            // of 0 are both reported.
            if (!(devolucao.Fornecedor?.Id > 0))
            {
                erros.AppendLine("Selecione o fornecedor");
            }

            // Nature of operation is optional while saving and is checked only when set; Finalizar
            // is what demands it.
            if (devolucao.NaturezaOperacao?.Id > 0 && devolucao.NaturezaOperacao.EntradaSaida != EntradaSaida.Saida)
            {
                erros.AppendLine($"A natureza \"{devolucao.NaturezaOperacao.Nome}\" não é de saída");
            }

            if (devolucao.Itens == null || !devolucao.Itens.Any())
            {
                erros.AppendLine("Informe pelo menos um item na devolução");
            }
            else
            {
                foreach (DevolucaoFornecedorItem item in devolucao.Itens)
                {
                    // Label used to prefix each item's messages; with no product it reads "produto
                    // " followed by an empty id.
                    string produtoId = item.Produto?.Nome.IsNotNull() == true ? item.Produto.Nome : $"produto {item.Produto?.Id}";

                    if (!(item.Produto?.Id > 0))
                    {
                        erros.AppendLine($"Existe item sem produto informado");
                    }

                    if (item.Quantidade <= 0)
                    {
                        erros.AppendLine($"[{produtoId}] A quantidade deve ser maior que zero");
                    }

                    if (item.ValorUnitario <= 0)
                    {
                        erros.AppendLine($"[{produtoId}] O valor unitário deve ser maior que zero");
                    }

                    // Toda devolução vem de uma entrada: o produto não existe "no ar".
                    // O item traz de onde ele está saindo (chave de acesso + linha da nota).
                    if (item.ChaveAcesso.IsNull())
                    {
                        erros.AppendLine($"[{produtoId}] Informe a nota de entrada de onde o produto está saindo");
                    }
                    else
                    {
                        // An empty string from ValidarChaveAcesso means the key passed.
                        string erroChave = ValidarChaveAcesso(item.ChaveAcesso);
                        if (erroChave.IsNotNull())
                        {
                            erros.AppendLine($"[{produtoId}] {erroChave}");
                        }
                    }
                }
            }

            // Trim drops the line break left by the last AppendLine.
            string erro = erros.ToString().Trim();
            if (erro.IsNotNull())
            {
                throw new ArgumentException(erro);
            }
        }

        /// <summary>Valida o formato e o dígito verificador da chave de acesso da NF-e.
        /// Não consulta a SEFAZ nem a internet.</summary>
        public static string ValidarChaveAcesso(string chave)
        {
            // A null key becomes empty and fails the 44-digit check, so the method never throws on
            // null.
            chave = chave?.OnlyNumber() ?? string.Empty;

            if (chave.Length != 44)
            {
                return "A chave de acesso da nota de entrada deve ter 44 dígitos";
            }

            // 20 a 21 = modelo do documento
            string modelo = chave.Substring(20, 2);
            // Characters at index 20 and 21 of the digit string.
            if (modelo != "55")
            {
                return "A chave de acesso não é de uma NF-e (modelo 55)";
            }

            // Modulo 11 check digit: digits 0 to 42 are weighted from right to left with 2, 3, …,
            // 9, restarting at 2 after 9; digit 43 is the check digit.
            int soma = 0;
            int peso = 2;
            for (int i = 42; i >= 0; i--)
            {
                soma += (chave[i] - '0') * peso;
                peso = peso == 9 ? 2 : peso + 1;
            }

            int resto = soma % 11;
            // Example: soma % 11 = 7 gives dv 11 - 7 = 4; a remainder of 0 or 1 gives dv 0.
            int dv = resto < 2 ? 0 : 11 - resto;
            if (dv != (chave[43] - '0'))
            {
                return "A chave de acesso da nota de entrada é inválida (dígito verificador não confere)";
            }

            return string.Empty;
        }

        /// <summary>
        /// Runs after Validar, which guarantees every line has Produto.Id &gt; 0, so Produto is
        /// dereferenced here without null checks. Lines with no DfeItemEntrada are skipped by the
        /// grouping.
        /// </summary>
        private static void ValidarEntradas(DevolucaoFornecedor devolucao, Conexao conexao)
        {
            StringBuilder erros = new StringBuilder();
            DevolucaoFornecedorItemDal dal = new DevolucaoFornecedorItemDal(conexao);

            // Agrupa pela LINHA da nota (idDfeItem): a mesma entrada pode entrar em mais
            // de uma linha da devolução e o saldo é dela, não do produto de uma vez.
            IEnumerable<IGrouping<long, DevolucaoFornecedorItem>> grupos = devolucao.Itens
                .Where(x => x.DfeItemEntrada?.Id > 0)
                .GroupBy(x => x.DfeItemEntrada.Id);

            foreach (IGrouping<long, DevolucaoFornecedorItem> grupo in grupos)
            {
                DevolucaoFornecedorItem linha = grupo.First();
                string produtoId = linha.Produto.Nome.IsNotNull() ? linha.Produto.Nome : $"produto {linha.Produto.Id}";

                // The group is skipped after this error, since a balance check would be
                // meaningless across products.
                if (grupo.Select(x => x.Produto.Id).Distinct().Count() > 1) // Linha de nota é de um produto só
                {
                    erros.AppendLine($"[{produtoId}] A mesma linha da nota de entrada foi usada para produtos diferentes");
                    continue;
                }

                // The lookup is filtered by the line's product and the entry line id, so a line of
                // another product, or one no longer listed, yields null.
                DevolucaoFornecedorEntrada entrada = dal
                    .ListarEntradas(linha.Produto, null, grupo.Key, devolucao.Id) // Só a linha da nota (todas as entradas, com ou sem saldo)
                    .FirstOrDefault();

                if (entrada == null) // A linha sumiu, foi cancelada/excluída ou é de outro produto
                {
                    erros.AppendLine($"[{produtoId}] A nota de entrada deste item não foi encontrada para o produto (foi excluída, cancelada ou é de outro produto)");
                    continue;
                }

                // The stored key is compared digits-only against the entry's key.
                if (entrada.ChaveAcesso != linha.ChaveAcesso.OnlyNumber()) // Guardaram uma chave diferente no item
                {
                    erros.AppendLine($"[{produtoId}] A chave de acesso não é a da nota de entrada {entrada.Numero:N0}");
                }

                if (entrada.Emitente.Id != devolucao.Fornecedor.Id) // Nota de outro fornecedor
                {
                    erros.AppendLine($"[{produtoId}] A nota de entrada {entrada.Numero:N0} é de outro fornecedor ({entrada.Emitente.RazaoSocial})");
                }

                if (entrada.IdEmpresa != devolucao.IdEmpresa) // Nota de outra empresa
                {
                    erros.AppendLine($"[{produtoId}] A nota de entrada {entrada.Numero:N0} entrou pela empresa {entrada.IdEmpresa} e a devolução é da empresa {devolucao.IdEmpresa}. " +
                        "A nota de devolução tem que sair da mesma empresa que recebeu a compra.");
                }

                // Quantities of every return line pointing at the same entry line are added before
                // comparing. Example: two lines of 3 and 4 against a balance of 6 give 7 > 6 and
                // fail, though each alone would pass.
                decimal quantidade = grupo.Sum(x => x.Quantidade);

                if (quantidade > entrada.Saldo) // Tentou devolver mais do que tem na nota
                {
                    erros.AppendLine($"[{produtoId}] A quantidade ({quantidade:N4}) é maior que o saldo da nota de entrada {entrada.Numero:N0} ({entrada.Saldo:N4}: " +
                        $"entraram {entrada.Quantidade:N4} e já foram devolvidos {entrada.QuantidadeDevolvida:N4})");
                }
            }

            string erro = erros.ToString().Trim();
            if (erro.IsNotNull())
            {
                throw new ArgumentException(erro);
            }
        }

        /// <summary>Trava os saldos de devolução da nota de entrada das linhas dessa devolução,
        /// pra que duas devoluções não abatam a mesma quantidade ao mesmo tempo</summary>
        private static void BloquearSaldos(DevolucaoFornecedor devolucao, Conexao conexao)
        {
            List<long> codigos = devolucao.Itens
                .Where(x => x.DfeItemEntrada?.Id > 0)
                .Select(x => x.DfeItemEntrada.Id)
                .ToList();

            new DevolucaoFornecedorItemDal(conexao).BloquearSaldos(codigos);
        }

        /// <summary>
        /// Every public write method calls this first; the transaction has to be open before any
        /// lock or write is issued.
        /// </summary>
        private static void ValidarConexao(Conexao conexao)
        {
            if (conexao == null || !conexao.InTransaction)
            {
                throw new ArgumentException("A conexão deve estar aberta e transacionando");
            }
        }

        /// <summary>
        /// Order matters: cheap in-memory checks first, then the balance rows are locked before
        /// being read by ValidarEntradas, so the balances checked are the ones the save relies on.
        /// </summary>
        public static void Salvar(DevolucaoFornecedor devolucao, Conexao conexao)
        {
            ValidarConexao(conexao);
            Validar(devolucao);
            BloquearSaldos(devolucao, conexao);
            ValidarEntradas(devolucao, conexao);
            new DevolucaoFornecedorDal(conexao).Salvar(devolucao);
        }

        /// <summary>
        /// Finaliza a devolução. Itens marcados como troca geram um novo pedido de compra.
        /// Os demais itens viram crédito do fornecedor.
        /// </summary>
        public static CompraPedido Finalizar(long id, Conexao conexao)
        {
            ValidarConexao(conexao);

            // Taken before loading, so the status read next cannot change underneath this call.
            new DevolucaoFornecedorDal(conexao).Bloquear(id);

            // Full load, since the items are needed to validate, build the order and compute the
            // credit.
            DevolucaoFornecedor devolucao = new DevolucaoFornecedorDal(conexao).Carregar(id, CargaBusca.Completa);
            if (devolucao == null)
            {
                throw new ArgumentException("Devolução ao fornecedor não localizada no banco de dados");
            }

            if (devolucao.Status != StatusDevolucaoFornecedor.Pendente)
            {
                throw new ArgumentException($"A devolução está {devolucao.Status.GetEnumDescription().ToLower()} e não pode ser finalizada");
            }

            // Validated again from the stored data, as it may have changed since it was saved.
            Validar(devolucao);

            if (!(devolucao.NaturezaOperacao?.Id > 0))
            {
                throw new ArgumentException("Informe a natureza de operação da devolução antes de finalizar (é ela que vai na nota fiscal)");
            }

            // The same lock-then-check sequence as Salvar, repeated because balances may have
            // moved since saving.
            BloquearSaldos(devolucao, conexao);
            ValidarEntradas(devolucao, conexao);

            CompraPedido pedido = null;

            // Lines marked as exchange go into a new purchase order; the rest become supplier
            // credit in GerarCreditoFornecedor.
            List<DevolucaoFornecedorItem> itensTroca = devolucao.Itens.Where(x => x.IsTroca).ToList();
            if (itensTroca.Any())
            {
                pedido = new CompraPedido
                {
                    IdEmpresa = devolucao.IdEmpresa,
                    Fornecedor = devolucao.Fornecedor,
                    DataHora = DateTimeOffset.Now,
                    Observacao = $"Gerado pela devolução ao fornecedor número {devolucao.Id:N0} (troca por novos produtos)"
                };

                // One order line per product and unit price. Example: two exchange lines of the
                // same product at 10.00 with quantities 2 and 3 give one line of 5; at 10.00 and
                // 12.00 they give two lines.
                foreach (var grupo in itensTroca.GroupBy(x => new { x.Produto.Id, x.ValorUnitario }))
                {
                    // Reloaded so the order line carries the product's current unit;
                    // ConversaoUnidade 1 keeps the quantity in that unit.
                    Produto produto = new ProdutoDal(conexao).Carregar(grupo.Key.Id, CargaBusca.Simples);

                    pedido.Itens.Add(new CompraPedidoItem
                    {
                        Pedido = pedido,
                        Produto = produto,
                        UnidadeMedida = produto.UnidadeMedida,
                        ConversaoUnidade = 1,
                        Quantidade = grupo.Sum(x => x.Quantidade),
                        ValorUnitario = grupo.Key.ValorUnitario.Arredondar(4),
                        Observacao = $"Troca da devolução ao fornecedor {devolucao.Id:N0}"
                    });
                }

                // Order is saved before the credit and status change; an exception afterwards
                // leaves it to the caller's transaction to undo the order.
                CompraPedidoBll.Salvar(pedido, conexao);
            }

            GerarCreditoFornecedor(devolucao, conexao);

            // Status changes last, only after the order and credit were written.
            new DevolucaoFornecedorDal(conexao).AlterarStatus(devolucao.Id, StatusDevolucaoFornecedor.Finalizado);

            // Null when no line was marked as exchange.
            return pedido;
        }

        private static void GerarCreditoFornecedor(DevolucaoFornecedor devolucao, Conexao conexao)
        {
            // Example: non-exchange totals of 50 and 30 give a credit of 80; with only exchange
            // lines the sum is 0 and no credit is written.
            decimal valorCredito = devolucao.Itens.Where(x => !x.IsTroca).Sum(x => x.Total);
            if (valorCredito <= 0)
            {
                return;
            }

            PessoaCredito credito = new PessoaCredito
            {
                IdEmpresa = devolucao.IdEmpresa,
                Pessoa = devolucao.Fornecedor,
                Tipo = FaturaTipo.ContasPagar,
                DataHora = DateTimeOffset.Now,
                Valor = valorCredito,
                Descricao = $"Crédito gerado pela finalização da devolução ao fornecedor {devolucao.Id:N0}",
                DevolucaoFornecedor = devolucao
            };

            new PessoaCreditoDal(conexao).Salvar(credito);
        }

        public static void Cancelar(long id, Conexao conexao)
        {
            ValidarConexao(conexao);

            new DevolucaoFornecedorDal(conexao).Bloquear(id);

            // Simple load suffices, only the status is checked.
            DevolucaoFornecedor devolucao = new DevolucaoFornecedorDal(conexao).Carregar(id, CargaBusca.Simples);
            if (devolucao == null)
            {
                throw new ArgumentException("Devolução ao fornecedor não localizada no banco de dados");
            }

            if (devolucao.Status != StatusDevolucaoFornecedor.Pendente)
            {
                throw new ArgumentException("Somente devolução pendente pode ser cancelada. " +
                    $"Esta está {devolucao.Status.GetEnumDescription().ToLower()}.");
            }

            new DevolucaoFornecedorDal(conexao).AlterarStatus(id, StatusDevolucaoFornecedor.Cancelado);
        }

        public static void Excluir(long id, Conexao conexao)
        {
            ValidarConexao(conexao);

            new DevolucaoFornecedorDal(conexao).Bloquear(id);
            // Deletes by id after locking, without loading or checking the status.
            new DevolucaoFornecedorDal(conexao).Excluir(id);
        }

        /// <summary>
        /// Altera a observação de uma devolução já finalizada.
        /// </summary>
        public static void AlterarObservacaoFinalizada(long id, string observacao, Conexao conexao)
        {
            ValidarConexao(conexao);

            new DevolucaoFornecedorDal(conexao).Bloquear(id);

            DevolucaoFornecedor devolucao = new DevolucaoFornecedorDal(conexao).Carregar(id, CargaBusca.Simples);
            if (devolucao == null)
            {
                throw new ArgumentException("Devolução ao fornecedor não localizada no banco de dados");
            }

            if (devolucao.Status != StatusDevolucaoFornecedor.Finalizado)
            {
                throw new ArgumentException("Por aqui só se altera a observação de devolução finalizada");
            }

            // Stored trimmed when IsNotNull holds, otherwise as null.
            new DevolucaoFornecedorDal(conexao).AlterarObservacao(id, observacao.IsNotNull() ? observacao.Trim() : null);
        }

        /// <summary>Notas de entrada do produto com saldo, do fornecedor da devolução quando tiver</summary>
        public static List<DevolucaoFornecedorEntrada> ListarEntradas(DevolucaoFornecedor devolucao, Produto produto, Conexao conexao)
        {
            if (!(produto?.Id > 0))
            {
                throw new ArgumentException("Informe o produto para pesquisar as notas de entrada");
            }

            List<DevolucaoFornecedorEntrada> entradas = new DevolucaoFornecedorItemDal(conexao)
                .ListarEntradas(produto, devolucao.Fornecedor?.Id > 0 ? devolucao.Fornecedor : null, null, devolucao.Id);

            // Applied before the HasSaldo filter, so quantity already placed on lines of this
            // return counts against each entry while editing.
            AbaterLancadosEmMemoria(devolucao, entradas);

            return entradas
                .Where(x => x.IdEmpresa == devolucao.IdEmpresa)
                .Where(x => x.HasSaldo)
                .ToList();
        }

        /// <summary>Carrega a entrada da linha da nota, com o saldo recalculado descontando
        /// os outros itens dessa devolução (o do próprio item não conta, pra ele poder
        /// manter a quantidade que já tem)</summary>
        public static DevolucaoFornecedorEntrada CarregarEntrada(DevolucaoFornecedor devolucao, DevolucaoFornecedorItem item, Conexao conexao)
        {
            if (!(item?.DfeItemEntrada?.Id > 0))
            {
                return null;
            }

            // A linha da nota, o produto é conferido por ele além da linha.
            List<DevolucaoFornecedorEntrada> entradas = new DevolucaoFornecedorItemDal(conexao)
                .ListarEntradas(item.Produto, null, item.DfeItemEntrada.Id, devolucao.Id);

            // The item being edited is excluded by reference, so only that exact instance is
            // skipped; a copy of it in Itens would still be subtracted.
            AbaterLancadosEmMemoria(devolucao, entradas, item);

            return entradas.FirstOrDefault();
        }

        /// <summary>
        /// Mutates the given entries: adds to QuantidadeDevolvida the quantities of this return's
        /// lines pointing at each entry line. Example: 4 already returned and lines of 2 and 3 on
        /// the same line make it 9.
        /// </summary>
        private static void AbaterLancadosEmMemoria(DevolucaoFornecedor devolucao, List<DevolucaoFornecedorEntrada> entradas, DevolucaoFornecedorItem itemIgnorar = null)
        {
            foreach (DevolucaoFornecedorEntrada entrada in entradas)
            {
                entrada.QuantidadeDevolvida += devolucao.Itens
                    .Where(x => !ReferenceEquals(x, itemIgnorar) && x.DfeItemEntrada?.Id == entrada.IdDfeItem)
                    .Sum(x => x.Quantidade);
            }
        }
    }
}
