/*
 * Validates cheques and moves them between statuses. Most status changes reload the stored cheque
 * and decide by its saved status rather than the one passed in. Baixar settles an open or returned
 * cheque, optionally saving and linking an account movement, and EstornarBaixa undoes that.
 * Devolver and EstornarDevolucao mark and unmark a bank return, and Inutilizar voids an open
 * cheque. Salvar stores the cheque with its cost-centre split, and Excluir removes an open one
 * together with its invoice settlements. Every writing method needs a Conexao already in a
 * transaction, so all changes of one call share it.
 */
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using System;
using System.Linq;
using System.Text;

namespace Lorlaren.Business
{
    public static class ChequeBll
    {
        public static bool Validar(this Cheque cheque, ref string resposta)
        {
            try
            {
                cheque.Validar();
                return true;
            }
            catch (Exception ex)
            {
                resposta = ex.Message;
                return false;
            }
        }

        public static void Validar(this Cheque cheque)
        {
            var sb = new StringBuilder();
            if (cheque.IdEmpresa == 0)
                sb.AppendLine("O ID da empresa não foi preenchido");
            // The configured consumer client counts as no person, so a cheque must name someone
            // other than that default client.
            if (cheque.Pessoa == null || cheque.Pessoa.Id == 0 || cheque.Pessoa.Id == Configuracao.Current.ConfiguracaoVenda.ClienteConsumidor.Id)
                sb.AppendLine("Nenhuma pessoa foi relacionada ao cheque");
            // Only the dates are compared, so a due date on the cheque's own day passes whatever
            // the times.
            if (cheque.Vencimento.Date < cheque.DataCheque.Date)
                sb.AppendLine("A data de vencimento deve ser maior ou igual a data do cheque");
            if (cheque.Valor <= 0)
                sb.AppendLine("O valor deve ser maior que zero");
            if (Lorlaren.Tools.Funcoes.IsNull(cheque.BancoNumero))
                sb.AppendLine("O número do banco não foi preenchido");
            if (Lorlaren.Tools.Funcoes.IsNull(cheque.Agencia))
                sb.AppendLine("A agência não foi preenchida");
            if (Lorlaren.Tools.Funcoes.IsNull(cheque.NumeroConta))
                sb.AppendLine("O número da conta não foi preenchido");
            if (Lorlaren.Tools.Funcoes.IsNull(cheque.Numero))
                sb.AppendLine("O número do cheque não foi preenchido");
            if (Lorlaren.Tools.Funcoes.IsNull(cheque.TitularNome))
                sb.AppendLine("O nome do titular não foi preenchido");
            if (Lorlaren.Tools.Funcoes.IsNull(cheque.TitularCnpj))
                sb.AppendLine("O Cpf/Cnpj do titular não foi preenchido");
            // All failed rules are joined with line breaks into one ArgumentException message.
            var resposta = sb.ToString().Trim();
            if (!Lorlaren.Tools.Funcoes.IsNull(resposta))
                throw new ArgumentException(resposta);
        }

        public static void Baixar(Cheque cheque, ContaMovimentacao movimentacao, Conexao conexao)
        {
            if (conexao == null || !conexao.InTransaction)
                throw new ArgumentException("A conexão para salvar a conta-movimentãção deve estar aberta e transacionando");

            Cheque antigo = null;
            // A cheque with Id 0 has no stored version and is settled without a status check.
            if (cheque.Id > 0)
                antigo = new ChequeDal(conexao).Carregar(cheque.Id);
            // Settling is allowed from Aberto or Devolvido; any other stored status raises an
            // exception.
            if (antigo != null && antigo.Status != StatusCheque.Aberto && antigo.Status != StatusCheque.Devolvido)
                throw new NotImplementedException("Não é possível baixar um cheque com status \"" + antigo.Status.GetEnumDescription() + "\"");

            // The movement is optional. When given, it is saved before being linked, since the
            // link uses movimentacao.Id.
            if (movimentacao != null)
            {
                ContaMovimentacaoBll.Salvar(movimentacao, conexao);
                new ContaMovimentacaoDal(conexao).LinkarCheque(movimentacao.Id, cheque);
            }
            // The settlement time comes from the machine's local clock.
            new ChequeDal(conexao).AlterarDataHoraBaixa(cheque.Id, DateTime.Now);
            // A reconciled movement gives Compensado; a missing or unreconciled one gives
            // Baixado.
            new ChequeDal(conexao).AlterarStatus(cheque.Id, movimentacao?.IsConciliado == true ? StatusCheque.Compensado : StatusCheque.Baixado);
        }
    
        /// <summary>
        /// Validates, saves the cheque and replaces its cost-centre split, which must add up to
        /// 100% when given.
        /// </summary>
        public static void Salvar(Cheque cheque, Conexao conexao)
        {
            if (conexao == null || !conexao.InTransaction)
                throw new ArgumentException("A conexão deve estar aberta e transacionando");

            cheque.Validar();
            // The check runs only for a non-empty split. Shares of 60 and 40 pass, 60 and 30 (90
            // in all) throw, and a null or empty list is accepted.
            if (cheque.CentrosCusto?.Count > 0 && cheque.CentrosCusto.Sum(c => c.Porcentagem) != 100)
                throw new ArgumentException("A soma dos centros de custo deve ser 100%");

            // For a stored cheque, saved splits whose cost centre is missing from the new list are
            // deleted, or all of them when the list is null. Splits still present are saved again
            // below.
            if (cheque.Id > 0)
                foreach (var item in new ChequeCentroCustoDal(conexao).Listar(cheque).Where(a => cheque.CentrosCusto == null || !cheque.CentrosCusto.Exists(c => c.CentroCusto.Id == a.CentroCusto.Id)))
                    new ChequeCentroCustoDal(conexao).Excluir(item);

            new ChequeDal(conexao).Salvar(cheque);
            // Each split is given the back-reference to the cheque, saved just above, before it is
            // stored.
            if (cheque.CentrosCusto != null)
                foreach (var item in cheque.CentrosCusto)
                {
                    item.Cheque = cheque;
                    new ChequeCentroCustoDal(conexao).Salvar(item);
                }
        }

        /// <summary>
        /// Only an open cheque can be deleted; its cost-centre split goes with it.
        /// </summary>
        public static void Excluir(long id, Conexao conexao)
        {
            if (conexao == null || !conexao.InTransaction)
                throw new ArgumentException("A conexão deve estar aberta e transacionando");

            var cheque = new ChequeDal(conexao).Carregar(id);
            // A cheque that is not found is ignored without error.
            if (cheque == null)
                return;
            if (cheque.Status != StatusCheque.Aberto)
                throw new ArgumentException("Não é possível excluir um cheque com status \"" + cheque.Status.GetEnumDescription() + "\"");

            // Invoice settlements paid with this cheque go first, through FaturaBaixaBll, then the
            // splits, then the cheque, so no stored row still refers to it.
            foreach (var baixa in new FaturaBaixaDal(conexao).Listar(cheque: cheque, carga: CargaBusca.Simples))
                FaturaBaixaBll.Excluir(baixa.Id, conexao);
            foreach (var item in new ChequeCentroCustoDal(conexao).Listar(cheque))
                new ChequeCentroCustoDal(conexao).Excluir(item);
            new ChequeDal(conexao).Excluir(id);
        }

        /// <summary>
        /// Returns a settled cheque to open. With excluirMovimentacao, the account movements
        /// linked to it are deleted too; otherwise they are only unlinked.
        /// </summary>
        public static void EstornarBaixa(long id, Conexao conexao, bool excluirMovimentacao)
        {
            if (conexao == null || !conexao.InTransaction)
                throw new ArgumentException("A conexão deve estar aberta e transacionando");

            var cheque = new ChequeDal(conexao).Carregar(id);
            // Only Baixado or Compensado can be reversed.
            if (cheque.Status != StatusCheque.Baixado && cheque.Status != StatusCheque.Compensado)
                throw new ArgumentException("Não é possível estornar a baixa de um cheque com status \"" + cheque.Status.GetEnumDescription() + "\"");

            // Each linked movement is unlinked before the optional delete.
            foreach (var movimentacao in new ContaMovimentacaoDal(conexao).Listar(cheque: cheque, carga: CargaBusca.Simples))
            {
                new ContaMovimentacaoDal(conexao).LinkarCheque(movimentacao.Id, null);
                if (excluirMovimentacao)
                    ContaMovimentacaoBll.Excluir(movimentacao.Id, conexao, true);
            }
            // Both the settlement and compensation times are cleared, so the cheque reads as never
            // settled.
            new ChequeDal(conexao).AlterarDataHoraBaixa(id, null);
            new ChequeDal(conexao).AlterarDataHoraCompensado(id, null);
            new ChequeDal(conexao).AlterarStatus(id, StatusCheque.Aberto);
        }

        /// <summary>
        /// Marks an open or settled cheque as returned by the bank, at the local time.
        /// </summary>
        public static void Devolver(Cheque cheque, Conexao conexao)
        {
            if (conexao == null || !conexao.InTransaction)
                throw new ArgumentException("A conexão deve estar aberta e transacionando");

            var atual = new ChequeDal(conexao).Carregar(cheque.Id);
            // Any status except Devolvido and Inutilizado may be returned, including Compensado.
            if (atual.Status == StatusCheque.Devolvido || atual.Status == StatusCheque.Inutilizado)
                throw new ArgumentException("Não é possível devolver um cheque com status \"" + atual.Status.GetEnumDescription() + "\"");

            new ChequeDal(conexao).AlterarDataHoraDevolucao(cheque.Id, DateTime.Now);
            new ChequeDal(conexao).AlterarStatus(cheque.Id, StatusCheque.Devolvido);
        }

        /// <summary>
        /// Undoes a return: the cheque goes back to settled when it has a settlement date, or to
        /// open otherwise. With limparData, the return date is cleared.
        /// </summary>
        public static void EstornarDevolucao(Cheque cheque, Conexao conexao, bool limparData)
        {
            if (conexao == null || !conexao.InTransaction)
                throw new ArgumentException("A conexão deve estar aberta e transacionando");

            // The saved status and settlement time decide the outcome, not the values in the
            // cheque passed in.
            var atual = new ChequeDal(conexao).Carregar(cheque.Id);
            if (atual.Status != StatusCheque.Devolvido)
                throw new ArgumentException("Não é possível estornar a devolução de um cheque com status \"" + atual.Status.GetEnumDescription() + "\"");

            // Without limparData the return time stays on the row even though the status leaves
            // Devolvido.
            if (limparData)
                new ChequeDal(conexao).AlterarDataHoraDevolucao(cheque.Id, null);
            new ChequeDal(conexao).AlterarStatus(cheque.Id, atual.DataHoraBaixa.HasValue ? StatusCheque.Baixado : StatusCheque.Aberto);
        }

        /// <summary>
        /// Only an open cheque can be voided.
        /// </summary>
        public static void Inutilizar(Cheque cheque, Conexao conexao)
        {
            if (conexao == null || !conexao.InTransaction)
                throw new ArgumentException("A conexão deve estar aberta e transacionando");

            // Only the Id of the passed cheque is used; the status check reads the stored row.
            var atual = new ChequeDal(conexao).Carregar(cheque.Id);
            if (atual.Status != StatusCheque.Aberto)
                throw new ArgumentException("Não é possível inutilizar um cheque com status \"" + atual.Status.GetEnumDescription() + "\"");

            new ChequeDal(conexao).AlterarStatus(cheque.Id, StatusCheque.Inutilizado);
        }
}
}
