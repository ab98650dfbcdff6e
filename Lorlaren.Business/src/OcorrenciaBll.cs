/*
 * Business rules for occurrences: validating, building new ones, deleting, cancelling, fulfilling,
 * undoing fulfilment, delivering, recording purchases and splitting. The state-changing operations
 * require a connection already in a transaction, and most reload the stored occurrence so their
 * checks run against the database rather than the caller's object. Rule failures surface as
 * ArgumentException. Only after the checks pass are stock movements written through
 * EstoqueMovimentacaoBll and the record updated through OcorrenciaDal. The status goes from Aberto
 * to Atendido when stock is reserved, back to Aberto through Desatender, and from Atendido to
 * Finalizado through Entregar; Cancelar and Excluir accept only Aberto occurrences with nothing
 * bought or delivered.
 */
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using System;
using System.Text;

namespace Lorlaren.Business
{
    public static partial class OcorrenciaBll
    {
        /// <summary>
        /// Valida se os dados da ocorrência estão em conformidade com o exigido pelo sistema.
        /// </summary>
        /// <param name="ocorrencia">Ocorrência para ser validada.</param>
        /// <param name="conexao">Conexão da base.</param>
        /// <param name="resposta">Atributo onde será guardado o procedimento a ser efetuado em caso de erro.</param>
        public static bool Validar(this Ocorrencia ocorrencia, Conexao conexao, ref string resposta)
        {
            // Turns the exception thrown by the Validar overload that takes the connection into a
            // false result, with its message in resposta, so screens can show the text without
            // catching.
            try
            {
                ocorrencia.Validar(conexao);
                return true;
            }
            catch (Exception e)
            {
                resposta = e.Message;
                return false;
            }
        }

        /// <summary>
        /// Starts a follow-up occurrence from an existing one, linking it through
        /// OcorrenciaOriginal. Only company, type, person, product, quantity and sale item are
        /// copied; Id, deposit, lot, manifest item and the bought and delivered quantities keep
        /// whatever defaults a new Ocorrencia has.
        /// </summary>
        public static Ocorrencia Novo(Ocorrencia ocorrrencia)
        {
            return new Ocorrencia()
            {
                IdEmpresa = ocorrrencia.IdEmpresa,
                Tipo = ocorrrencia.Tipo,
                Pessoa = ocorrrencia.Pessoa,
                Produto = ocorrrencia.Produto,
                OcorrenciaOriginal = ocorrrencia,
                Quantidade = ocorrrencia.Quantidade,
                VendaItem = ocorrrencia.VendaItem
            };
        }

        /// <summary>
        /// Builds a new occurrence for a delivery manifest item. Company, client and product come
        /// from the stored sale item, the quantity from the manifest item, and the occurrence
        /// points back to the manifest item.
        /// </summary>
        public static Ocorrencia Novo(RomaneioEntregaItem item, Conexao conexao)
        {
            // Only the Id of the manifest item's sale item is used; the full load supplies the
            // Venda and Produto read below.
            var vendaItem = new VendaItemDal(conexao).Carregar(item.VendaItem.Id, CargaBusca.Completa);
            return new Ocorrencia()
            {
                IdEmpresa = vendaItem.Venda.IdEmpresa,
                Pessoa = vendaItem.Venda.Cliente,
                Produto = vendaItem.Produto,
                RomaneioItem = item,
                VendaItem = vendaItem,
                Quantidade = item.Quantidade
            };
        }

        /// <summary>
        /// Exclui a ocorrência caso seja permitido.
        /// </summary>
        /// <param name="ocorrencia">Ocorrência que será excluída.</param>
        /// <param name="conexao">Conexão da base.</param>
        public static void Excluir(Ocorrencia ocorrencia, Conexao conexao)
        {
            // The connection must already be inside a transaction, so the checks and the deletion
            // belong to the caller's unit of work.
            if (conexao == null || !conexao.InTransaction)
                throw new ArgumentException("A conexão deve estar aberta e transacionando");

            // Checks use the stored copy, not the caller's object, so stale in-memory quantities
            // or status cannot let a deletion through.
            Ocorrencia o = new OcorrenciaDal(conexao).Carregar(ocorrencia.Id);

            // A record that no longer exists is treated as already removed and the method returns
            // without error.
            if (o == null) return;

            // All failures are collected first and thrown together: a stored occurrence with
            // QuantidadeComprado 2 and status Cancelado yields one exception with two lines.
            StringBuilder erros = new();

            if (o.QuantidadeComprado > 0)
                erros.AppendLine("Não é possível excluir uma ocorrência com compras");

            if (o.QuantidadeEntregue > 0)
                erros.AppendLine("Não é possível excluir uma ocorrência com entregas");

            if (o.Status != OcorrenciaStatus.Aberto)
                erros.AppendLine("Não é possível excluir uma ocorrência com status \"" + Funcoes.GetEnumDescription(ocorrencia.Status) + "\"");

            if (erros.Length > 0)
                throw new ArgumentException(erros.ToString());

            new OcorrenciaDal(conexao).Excluir(ocorrencia.Id);
        }

        /// <summary>
        /// Cancela a ocorrência caso seja permitido.
        /// </summary>
        /// <param name="ocorrencia">Ocorrência que será cancelada.</param>
        /// <param name="conexao">Conexão da base.</param>
        public static void Cancelar(Ocorrencia ocorrencia, Conexao conexao)
        {
            if (conexao == null || !conexao.InTransaction)
                throw new ArgumentException("A conexão deve estar aberta e transacionando");

            // Same guard as Excluir: the stored record decides, and a missing one returns
            // silently.
            Ocorrencia o = new OcorrenciaDal(conexao).Carregar(ocorrencia.Id);

            if (o == null) return;

            StringBuilder erros = new();

            if (o.QuantidadeComprado > 0)
                erros.AppendLine("Não é possível cancelar uma ocorrência com compras");

            if (o.QuantidadeEntregue > 0)
                erros.AppendLine("Não é possível cancelar uma ocorrência com entregas");

            if (o.Status != OcorrenciaStatus.Aberto)
                erros.AppendLine("Não é possível cancelar uma ocorrência com status \"" + Funcoes.GetEnumDescription(ocorrencia.Status) + "\"");

            if (erros.Length > 0)
                throw new ArgumentException(erros.ToString());

            // Cancelling only changes the status; the record and its quantities stay in place.
            new OcorrenciaDal(conexao).AlterarStatus(ocorrencia.Id, OcorrenciaStatus.Cancelado);
        }

        /// <summary>
        /// Atende a ocorrência caso seja permitido.
        /// </summary>
        /// <param name="ocorrencia">Ocorrência que será atendida.</param>
        /// <param name="conexao">Conexão da base.</param>
        public static void Atender(Ocorrencia ocorrencia, Conexao conexao)
        {
            if (conexao == null || !conexao.InTransaction)
                throw new ArgumentException("A conexão deve estar aberta e transacionando");

            // The stored copy supplies the purchase quantity and status to check, while the
            // deposit, lot and quantity to reserve come from the caller's object.
            Ocorrencia o = new OcorrenciaDal(conexao).Carregar(ocorrencia.Id);

            StringBuilder erros = new();

            if (o.QuantidadeComprado > 0)
                erros.AppendLine("Não é possível atender uma ocorrência com compras");

            if (o.Status != OcorrenciaStatus.Aberto)
                erros.AppendLine("Não é possível atender uma ocorrência com status \"" + Funcoes.GetEnumDescription(ocorrencia.Status) + "\"");

            if (ocorrencia.Deposito == null || ocorrencia.Deposito.Id == 0)
                erros.AppendLine("O depósito não foi definido para o atendimento");

            // The product is reloaded so the lot rule uses the stored PossuiLote flag. This
            // replaces the caller's Produto and runs before any collected error is thrown.
            ocorrencia.Produto = new ProdutoDal(conexao).Carregar(ocorrencia.Produto.Id);

            // The lot must match the product: required when PossuiLote is true, forbidden when it
            // is false.
            if (ocorrencia.Lote.IsNull() && ocorrencia.Produto.PossuiLote)
                erros.AppendLine("O produto usa lote e o lote não foi definido");
            else if (ocorrencia.Lote.IsNotNull() && !ocorrencia.Produto.PossuiLote)
                erros.AppendLine("O produto NÃO usa lote e foi selecionado um lote");

            if (erros.Length > 0)
                throw new ArgumentException(erros.ToString());

            // Reserves the occurrence quantity in the chosen deposit and lot. Id1 and Id2 tie the
            // movement to the occurrence and its manifest item. Descricao pads the company to
            // three digits and groups the id by the current culture, so company 7 and id 12345
            // give "Ocorrência 007/12,345" under en-US.
            EstoqueMovimentacaoBll.Salvar(new()
            {
                IdEmpresa = Sessao.Current.Acesso.Empresa.Id,
                Usuario = Sessao.Current.Acesso.Usuario,
                Produto = ocorrencia.Produto,
                Deposito = ocorrencia.Deposito,
                Lote = ocorrencia.Lote,
                Origem = "Ocorrência",
                Operacao = "Reserva de estoque",
                Id1 = ocorrencia.Id,
                Id2 = ocorrencia.RomaneioItem?.Id,
                Reservado = ocorrencia.Quantidade,
                Descricao = $"Ocorrência {ocorrencia.IdEmpresa:D3}/{ocorrencia.Id:N0}"
            }, conexao);

            // The deposit and lot are recorded on the occurrence after the reservation, then the
            // status becomes Atendido; Desatender later reads these stored values to reverse the
            // reservation.
            new OcorrenciaDal(conexao).Atender(ocorrencia.Id, ocorrencia.Deposito, ocorrencia.Lote);
            new OcorrenciaDal(conexao).AlterarStatus(ocorrencia.Id, OcorrenciaStatus.Atendido);
        }

        /// <summary>
        /// Atende a ocorrência caso seja permitido.
        /// </summary>
        /// <param name="ocorrencia">Ocorrência que será atendida.</param>
        /// <param name="atendimento">Dados do atendimento.</param>
        /// <param name="conexao">Conexão da base.</param>
        public static void Atender(Ocorrencia ocorrencia, DfeItemCompraAtendimento atendimento, Conexao conexao)
        {
            if (conexao == null || !conexao.InTransaction)
                throw new ArgumentException("A conexão deve estar aberta e transacionando");

            Ocorrencia o = new OcorrenciaDal(conexao).Carregar(ocorrencia.Id);

            if (o.Status != OcorrenciaStatus.Aberto)
                throw new ArgumentException("Não é possível atender uma ocorrência com status \"" + Funcoes.GetEnumDescription(ocorrencia.Status) + "\"");

            // Partial fulfilment splits first. With an occurrence of 10 and an atendimento of 6,
            // this occurrence keeps 6 and a new occurrence takes the remaining 4, so only 6 are
            // reserved below.
            if (ocorrencia.Quantidade > atendimento.QuantidadeAtendimento)
            {
                Dividir(ocorrencia, atendimento.QuantidadeAtendimento, conexao);

                // Dividir saved the caller's object with the reduced quantity; reloading gives the
                // stored state to continue from.
                ocorrencia = new OcorrenciaDal(conexao).Carregar(ocorrencia.Id);
            }

            // Deposit and lot come from the fulfilment data and override whatever the occurrence
            // held.
            ocorrencia.Deposito = atendimento.Deposito;
            ocorrencia.Lote = atendimento.Lote;

            EstoqueMovimentacaoBll.Salvar(new()
            {
                IdEmpresa = Sessao.Current.Acesso.Empresa.Id,
                Usuario = Sessao.Current.Acesso.Usuario,
                Produto = ocorrencia.Produto,
                Deposito = ocorrencia.Deposito,
                Lote = ocorrencia.Lote,
                Origem = "Ocorrência",
                Operacao = "Reserva de estoque",
                Id1 = ocorrencia.Id,
                Id2 = ocorrencia.RomaneioItem?.Id,
                Reservado = ocorrencia.Quantidade,
                Descricao = $"Ocorrência {ocorrencia.IdEmpresa:D3}/{ocorrencia.Id:N0}"
            }, conexao);

            new OcorrenciaDal(conexao).Atender(ocorrencia.Id, ocorrencia.Deposito, ocorrencia.Lote);
            new OcorrenciaDal(conexao).AlterarStatus(ocorrencia.Id, OcorrenciaStatus.Atendido);
        }

        /// <summary>
        /// Desatende a ocorrência caso seja permitido.
        /// </summary>
        /// <param name="ocorrencia">Ocorrência que será desatendida.</param>
        /// <param name="conexao">Conexão da base.</param>
        public static void Desatender(Ocorrencia ocorrencia, Conexao conexao)
        {
            if (conexao == null || !conexao.InTransaction)
                throw new ArgumentException("A conexão deve estar aberta e transacionando");

            // Only an Atendido occurrence can be undone. The stored copy is the one used for the
            // reversal below.
            Ocorrencia o = new OcorrenciaDal(conexao).Carregar(ocorrencia.Id);

            if (o.Status != OcorrenciaStatus.Atendido)
                throw new ArgumentException("Não é possível desatender uma ocorrência com status \"" + Funcoes.GetEnumDescription(ocorrencia.Status) + "\"");

            // Reverses the reservation with the stored product, deposit, lot and quantity, so it
            // cancels exactly what Atender reserved even if the caller's object differs.
            EstoqueMovimentacaoBll.Salvar(new()
            {
                IdEmpresa = Sessao.Current.Acesso.Empresa.Id,
                Usuario = Sessao.Current.Acesso.Usuario,
                Produto = o.Produto,
                Deposito = o.Deposito,
                Lote = o.Lote,
                Origem = "Ocorrência",
                Operacao = "Desatender Ocorrência",
                Id1 = o.Id,
                Id2 = o.RomaneioItem?.Id,
                Reservado = -o.Quantidade,
                Descricao = $"Ocorrência {ocorrencia.IdEmpresa:D3}/{ocorrencia.Id:N0}"
            }, conexao);

            // Passing nulls clears the recorded deposit and lot before the occurrence returns to
            // Aberto.
            new OcorrenciaDal(conexao).Atender(o.Id, null, null);
            new OcorrenciaDal(conexao).AlterarStatus(o.Id, OcorrenciaStatus.Aberto);
        }

        /// <summary>
        /// Entrega a ocorrência caso seja permitido.
        /// </summary>
        /// <param name="ocorrencia">Ocorrência que será entregue.</param>
        /// <param name="conexao">Conexão da base.</param>
        public static void Entregar(Ocorrencia ocorrencia, Conexao conexao)
        {
            if (conexao == null || !conexao.InTransaction)
                throw new ArgumentException("A conexão deve estar aberta e transacionando");

            Ocorrencia o = new OcorrenciaDal(conexao).Carregar(ocorrencia.Id);

            StringBuilder erros = new();

            // Delivery needs a prior fulfilment; an Aberto occurrence must go through Atender
            // first.
            if (o.Status != OcorrenciaStatus.Atendido)
                erros.AppendLine("Não é possível entregar uma ocorrência com status \"" + Funcoes.GetEnumDescription(ocorrencia.Status) + "\"");

            if (erros.Length > 0)
                throw new ArgumentException(erros.ToString());

            // Delivery writes two movements for the same quantity: this one releases the
            // reservation made by Atender, and the next lowers physical stock. For 3 units that is
            // Reservado -3 followed by Estoque -3.
            EstoqueMovimentacaoBll.Salvar(new()
            {
                IdEmpresa = Sessao.Current.Acesso.Empresa.Id,
                Usuario = Sessao.Current.Acesso.Usuario,
                Produto = ocorrencia.Produto,
                Deposito = ocorrencia.Deposito,
                Lote = ocorrencia.Lote,
                Origem = "Ocorrência",
                Operacao = "Reserva de estoque",
                Id1 = ocorrencia.Id,
                Id2 = ocorrencia.RomaneioItem?.Id,
                Reservado = -ocorrencia.Quantidade,
                Descricao = $"Ocorrência {ocorrencia.IdEmpresa:D3}/{ocorrencia.Id:N0}"
            }, conexao);

            EstoqueMovimentacaoBll.Salvar(new()
            {
                IdEmpresa = Sessao.Current.Acesso.Empresa.Id,
                Usuario = Sessao.Current.Acesso.Usuario,
                Produto = ocorrencia.Produto,
                Deposito = ocorrencia.Deposito,
                Lote = ocorrencia.Lote,
                Origem = "Ocorrência",
                Operacao = "Reserva de estoque",
                Id1 = ocorrencia.Id,
                Id2 = ocorrencia.RomaneioItem?.Id,
                Estoque = -ocorrencia.Quantidade,
                Descricao = $"Ocorrência {ocorrencia.IdEmpresa:D3}/{ocorrencia.Id:N0}"
            }, conexao);

            // The whole quantity is recorded as delivered and the occurrence is closed as
            // Finalizado; there is no partial delivery path here.
            new OcorrenciaDal(conexao).AlterarQuantidadeEntregue(ocorrencia.Id, ocorrencia.Quantidade);
            new OcorrenciaDal(conexao).AlterarStatus(ocorrencia.Id, OcorrenciaStatus.Finalizado);
        }

        /// <summary>
        /// Altera a quantidade comprada da ocorrência, caso e somente caso a operação seja permitida.
        /// </summary>
        /// <param name="ocorrencia">Ocorrência que foi comprada.</param>
        /// <param name="conexao">Conexão da base.</param>
        public static void AlterarQuantidadeComprado(Ocorrencia ocorrencia, Conexao conexao)
        {
            if (conexao == null || !conexao.InTransaction)
                throw new ArgumentException("A conexão deve estar aberta e transacionando");

            StringBuilder erros = new();

            // The check uses the caller's values and allows equality: QuantidadeComprado 4 against
            // Quantidade 4 passes, 5 against 4 throws.
            if (ocorrencia.QuantidadeComprado > ocorrencia.Quantidade)
                erros.AppendLine("A quantidade comprada de uma ocorrência não pode superar a quantidade da ocorrência");

            if (erros.Length > 0)
                throw new ArgumentException(erros.ToString());

            new OcorrenciaDal(conexao).AlterarQuantidadeComprado(ocorrencia.Id, ocorrencia.QuantidadeComprado);
        }

        /// <summary>
        /// Gera nova ocorrência, caso apenas parte do romaneio tenha sido atendida.
        /// </summary>
        /// <param name="ocorrencia">Ocorrência que será dividida.</param>
        /// <param name="quantidade">Quantidade que permanece na ocorrência.</param>
        /// <param name="conexao">Conexão de banco de dados</param>
        public static void Dividir(Ocorrencia ocorrencia, decimal quantidade, Conexao conexao)
        {
            if (conexao == null || !conexao.InTransaction)
                throw new ArgumentException("A conexão deve estar aberta e transacionando");

            // The stored copy is loaded before the caller's object is changed, because the
            // remainder is computed from the stored quantity.
            Ocorrencia ocorrenciaCarregada = new OcorrenciaDal(conexao).Carregar(ocorrencia.Id);
            // The caller's occurrence is saved with the quantity that stays on it; any other
            // in-memory changes on that object are saved as well.
            ocorrencia.Quantidade = quantidade;
            new OcorrenciaDal(conexao).Salvar(ocorrencia);
            // The new occurrence is built from the stored values, takes the remainder (stored 10,
            // kept 6, new 4), gets Id 0 so it is not the same record as the original, and starts
            // with nothing bought or delivered.
            Ocorrencia novaOcorrencia = new(ocorrenciaCarregada);
            novaOcorrencia.Id = 0;
            novaOcorrencia.Quantidade = ocorrenciaCarregada.Quantidade - quantidade;
            novaOcorrencia.QuantidadeComprado = 0;
            novaOcorrencia.QuantidadeEntregue = 0;

            new OcorrenciaDal(conexao).Salvar(novaOcorrencia);
        }
    }
}
