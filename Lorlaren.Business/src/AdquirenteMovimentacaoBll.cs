/*
 * Validates, saves and deletes acquirer movements, always inside a transaction the caller has
 * already opened. Validar collects every failed rule into one ArgumentException, and the ref
 * overload turns that into a false return carrying the message. Salvar validates, checks the
 * cost-centre split, deletes stored split rows no longer listed, then saves the movement and each
 * split row linked to it. Excluir refuses a reconciled movement and removes its settlements and
 * split rows before the movement row.
 */
using Lorlaren.Core.Model;
using System;
using System.Linq;
using Lorlaren.Core.Dal;
using System.Text;

namespace Lorlaren.Business
{
    public static class AdquirenteMovimentacaoBll
    {
        /// <summary>
        /// Returns false with the exception message in resposta; resposta is untouched on success.
        /// </summary>
        public static bool Validar(this AdquirenteMovimentacao movimentacao, ref string resposta)
        {
            try
            {
                movimentacao.Validar();
                return true;
            }
            catch (Exception ex)
            {
                resposta = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// All failed rules are gathered and thrown as one ArgumentException, one per line.
        /// </summary>
        public static void Validar(this AdquirenteMovimentacao movimentacao)
        {
            var sb = new StringBuilder();
            if (movimentacao.IdEmpresa == 0)
                sb.AppendLine("A empresa não foi definida");
            // A null acquirer and one with Id 0 both count as not selected.
            if (movimentacao.Adquirente == null || movimentacao.Adquirente.Id == 0)
                sb.AppendLine("O adquirente não foi selecionado");
            if (Lorlaren.Tools.Funcoes.IsNull(movimentacao.NsuTransacao))
                sb.AppendLine("O NSU da transação não foi preenchido");
            if (movimentacao.Valor <= 0)
                sb.AppendLine("O valor deve ser maior que zero");

            var resultado = sb.ToString().Trim();
            if (!Lorlaren.Tools.Funcoes.IsNull(resultado))
                throw new ArgumentException(resultado);
        }
    
        /// <summary>
        /// Validates, saves and replaces the cost-centre split, which must add up to 100% when
        /// given.
        /// </summary>
        public static void Salvar(AdquirenteMovimentacao movimentacao, Conexao conexao)
        {
            if (conexao == null || !conexao.InTransaction)
                throw new ArgumentException("A conexão deve estar aberta e transacionando");

            movimentacao.Validar();
            // A null or empty split skips this check. Example: 60 and 40 sum to 100 and pass,
            // while 60 and 30 sum to 90 and throw.
            if (movimentacao.CentrosCusto?.Count > 0 && movimentacao.CentrosCusto.Sum(c => c.Porcentagem) != 100)
                throw new ArgumentException("A soma dos centros de custo deve ser 100%");

            // Only an existing movement has stored rows. A stored row whose cost centre is absent
            // from the new list is deleted, and a null list deletes every stored row; rows still
            // listed are saved again below.
            if (movimentacao.Id > 0)
                foreach (var item in new AdquirenteMovimentacaoCentroCustoDal(conexao).Listar(movimentacao).Where(a => movimentacao.CentrosCusto == null || !movimentacao.CentrosCusto.Exists(c => c.CentroCusto.Id == a.CentroCusto.Id)))
                    new AdquirenteMovimentacaoCentroCustoDal(conexao).Excluir(item);

            new AdquirenteMovimentacaoDal(conexao).Salvar(movimentacao);
            if (movimentacao.CentrosCusto != null)
                foreach (var item in movimentacao.CentrosCusto)
                {
                    // Each split row is pointed at this movement after it is saved, so the row is
                    // stored under it.
                    item.Movimentacao = movimentacao;
                    new AdquirenteMovimentacaoCentroCustoDal(conexao).Salvar(item);
                }
        }

        /// <summary>
        /// A movement already reconciled with an account movement can't be deleted.
        /// </summary>
        public static void Excluir(long id, Conexao conexao)
        {
            if (conexao == null || !conexao.InTransaction)
                throw new ArgumentException("A conexão deve estar aberta e transacionando");

            var movimentacao = new AdquirenteMovimentacaoDal(conexao).Carregar(id);
            // An unknown id is a silent no-op rather than an error.
            if (movimentacao == null)
                return;
            // A linked account movement with Id above zero marks this one as reconciled.
            if (movimentacao.Movimentacao?.Id > 0)
                throw new ArgumentException("A movimentação está conciliada com a movimentação de conta/caixa " + movimentacao.Movimentacao.Id + " e não pode ser excluída");

            // Settlements go through FaturaBaixaBll.Excluir, so its own rules run for each, and
            // they and the split rows are removed before the movement row.
            foreach (var baixa in new FaturaBaixaDal(conexao).Listar(adqMov: movimentacao, carga: CargaBusca.Simples))
                FaturaBaixaBll.Excluir(baixa.Id, conexao);
            foreach (var item in new AdquirenteMovimentacaoCentroCustoDal(conexao).Listar(movimentacao))
                new AdquirenteMovimentacaoCentroCustoDal(conexao).Excluir(item);
            new AdquirenteMovimentacaoDal(conexao).Excluir(id);
        }
}
}
