/*
 * Keeps the rules for a bonus (Bonificacao) and its stock effects. Validar requires a client and
 * at least one item, and the bool overload returns the thrown message through resposta instead of
 * throwing. Salvar, Excluir, Cancelar and Finalizar each demand a Conexao already in a
 * transaction, reload the stored bonus and refuse to act unless it is Pendente. They change items
 * only through BonificacaoItemBll, which keeps the stock reservations in step. The company and
 * user for stock movements come from Sessao.Current.
 */
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using System;
using System.Linq;
using System.Text;

namespace Lorlaren.Business
{
    public static class BonificacaoBll
    {
        public static bool Validar(this Bonificacao bonificacao, ref string resposta)
        {
            try
            {
                bonificacao.Validar();
                return true;
            }
            catch (Exception ex)
            {
                resposta = ex.Message;
                return false;
            }
        }

        public static void Validar(this Bonificacao bonificacao)
        {
            var sb = new StringBuilder();
            // A client object with Id 0 counts as not chosen, just like null.
            if (bonificacao.Cliente == null || bonificacao.Cliente.Id == 0)
                sb.AppendLine("O cliente não foi selecionado");
            if (!bonificacao.Itens.Any())
                sb.AppendLine("A bonificação deve ter ao mesmo um item");

            // Messages are gathered so every failed rule is reported at once; Trim drops the last
            // line break, so an empty result means the bonus is valid.
            var resultado = sb.ToString().Trim();
            if (resultado.IsNotNull())
                throw new ArgumentException(resultado);
        }

        public static void Salvar(Bonificacao bonificacao, Conexao conexao)
        {
            if (conexao == null || !conexao.InTransaction) throw new ArgumentException("A conexão deve estar aberta e transacionando");
            // A bonus not found in the database is treated as new, so it skips the status check
            // and the pruning of items.
            var bonificacaoAntes = new BonificacaoDal(conexao).Carregar(bonificacao.Id);
            if (bonificacaoAntes != null)
            {
                if (bonificacaoAntes.Status != StatusBonificacao.Pendente) throw new ArgumentException("Não é possível alterar uma bonificação com status " + bonificacaoAntes.Status.GetEnumDescription());
                // Stored items whose Id is absent from the incoming list are deleted through
                // BonificacaoItemBll, which also releases their reservations.
                foreach (var itemAntes in new BonificacaoItemDal(conexao).Listar(bonificacaoAntes).Where(a => !bonificacao.Itens.Exists(d => d.Id == a.Id)))
                    BonificacaoItemBll.Excluir(itemAntes.Id, conexao);
            }

            // The header is saved before the items. Each item gets the back-reference because its
            // reservation movement reads the bonus Id and company from it.
            new BonificacaoDal(conexao).Salvar(bonificacao);
            foreach (var item in bonificacao.Itens)
            {
                item.Bonificacao = bonificacao;
                BonificacaoItemBll.Salvar(item, conexao);
            }
        }


        public static void Excluir(long id, Conexao conexao)
        {
            if (conexao == null || !conexao.InTransaction) throw new ArgumentException("A conexão deve estar aberta e transacionando");

            var bonificacao = new BonificacaoDal(conexao).Carregar(id);
            if (bonificacao == null) throw new ArgumentException("Movimentação não localizada no banco de dados");
            if (bonificacao.Status != StatusBonificacao.Pendente) throw new ArgumentException("Não é possível excluir uma bonificação com status " + bonificacao.Status.GetEnumDescription());

            // Items are deleted one by one so each releases its reservation before the header row
            // goes.
            foreach (var item in new BonificacaoItemDal(conexao).Listar(bonificacao))
                BonificacaoItemBll.Excluir(item.Id, conexao);

            new BonificacaoDal(conexao).Excluir(id);
        }

        public static void Cancelar(long id, Conexao conexao)
        {
            if (conexao == null || !conexao.InTransaction) throw new ArgumentException("A conexão deve estar aberta e transacionando");

            var bonificacao = new BonificacaoDal(conexao).Carregar(id);
            if (bonificacao == null) throw new ArgumentException("Movimentação não localizada no banco de dados");
            if (bonificacao.Status != StatusBonificacao.Pendente) throw new ArgumentException("Não é possível cancelar uma bonificação com status \"" + bonificacao.Status.GetEnumDescription() + "\"");

            // Cancelling only releases reservations, under the operation name Cancelamento; the
            // items stay attached to the cancelled bonus.
            foreach (var item in new BonificacaoItemDal(conexao).Listar(bonificacao))
                BonificacaoItemBll.Desreservar(item, "Cancelamento", conexao);

            new BonificacaoDal(conexao).AlterarStatus(bonificacao.Id, StatusBonificacao.Cancelado);
        }

        public static void Finalizar(long id, Conexao conexao)
        {
            if (conexao == null || !conexao.InTransaction) throw new ArgumentException("A conexão deve estar aberta e transacionando");

            var bonificacao = new BonificacaoDal(conexao).Carregar(id);
            if (bonificacao == null) throw new ArgumentException("Movimentação não localizada no banco de dados");
            if (bonificacao.Status != StatusBonificacao.Pendente) throw new ArgumentException("Não é possível finalizar uma transfererência de estoque com status \"" + bonificacao.Status.GetEnumDescription() + "\"");

            // Each item first releases its reservation and then posts a stock movement of minus
            // its quantity. An item of 5 units gives Reservado -5 and Estoque -5, so the goods
            // leave stock.
            foreach (var item in new BonificacaoItemDal(conexao).Listar(bonificacao))
            {
                string operacao = "Finalização", origem = "Bonificação";
                // Id1 and Id2 tie the movement to the bonus and to the item.
                long id1 = item.Bonificacao.Id, id2 = item.Id;
                BonificacaoItemBll.Desreservar(item, operacao, conexao);
                EstoqueMovimentacaoBll.Salvar(new EstoqueMovimentacao()
                {
                    IdEmpresa = Sessao.Current.Acesso.Empresa.Id,
                    Usuario = Sessao.Current.Acesso.Usuario,
                    Deposito = item.Deposito,
                    Produto = item.Produto,
                    Lote = item.Lote,
                    Origem = origem,
                    Operacao = operacao,
                    Id1 = id1,
                    Id2 = id2,
                    Estoque = -item.Quantidade,
                    Descricao = string.Format("Bonificação {0:D3}/{1:N0}", bonificacao.IdEmpresa, bonificacao.Id)
                }, conexao);
            }

            // The status changes only after every item's movements are posted, within the same
            // transaction.
            new BonificacaoDal(conexao).AlterarStatus(bonificacao.Id, StatusBonificacao.Finalizado);
        }

    }
}
