using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using System;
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

        /// <summary>
        /// Every failed rule is reported at once, one per line, in a single ArgumentException.
        /// </summary>
        public static void Validar(this Cheque cheque)
        {
            var sb = new StringBuilder();
            if (cheque.IdEmpresa == 0)
                sb.AppendLine("O ID da empresa não foi preenchido");
            // The configured consumer client counts as no person, so a cheque must name a real
            // customer.
            if (cheque.Pessoa == null || cheque.Pessoa.Id == 0 || cheque.Pessoa.Id == Configuracao.Current.ConfiguracaoVenda.ClienteConsumidor.Id)
                sb.AppendLine("Nenhuma pessoa foi relacionada ao cheque");
            // Only dates are compared, so a due date on the cheque date itself is accepted.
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
            var resposta = sb.ToString().Trim();
            if (!Lorlaren.Tools.Funcoes.IsNull(resposta))
                throw new ArgumentException(resposta);
        }

        /// <summary>
        /// Must run inside an open transaction. The movement is optional; when given, it is saved
        /// and linked before the cheque is settled.
        /// </summary>
        public static void Baixar(Cheque cheque, ContaMovimentacao movimentacao, Conexao conexao)
        {
            if (conexao == null || !conexao.InTransaction)
                throw new ArgumentException("A conexão para salvar a conta-movimentãção deve estar aberta e transacionando");

            Cheque antigo = null;
            if (cheque.Id > 0)
                antigo = new ChequeDal(conexao).Carregar(cheque.Id);
            if (antigo != null && cheque.Status != StatusCheque.Aberto && cheque.Status != StatusCheque.Devolvido)
                throw new NotImplementedException("Não é possível baixar um cheque com status \"" + antigo.Status.GetEnumDescription() + "\"");

            if (movimentacao != null)
            {
                ContaMovimentacaoBll.Salvar(movimentacao, conexao);
                new ContaMovimentacaoDal(conexao).LinkarCheque(movimentacao.Id, cheque);
            }
            // Settlement time uses the local clock.
            new ChequeDal(conexao).AlterarDataHoraBaixa(cheque.Id, DateTime.Now);
            // A reconciled movement gives BaixadoConciliado; a missing or unreconciled one gives
            // Baixado.
            new ChequeDal(conexao).AlterarStatus(cheque.Id, movimentacao?.IsConciliado == true ? StatusCheque.BaixadoConciliado : StatusCheque.Baixado);
        }
    }
}
