using System.Linq;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;

namespace Lorlaren.Business
{
    public static class DfePagamentoBll
    {
        /// <summary>
        /// Saves DadosPagamento and its details; stored details no longer listed are deleted. A
        /// DFe without payment data loses the stored one.
        /// </summary>
        public static void Salvar(Dfe dfe, Conexao conexao)
        {
            if (conexao == null || !conexao.InTransaction) throw new System.ArgumentException("A conexão deve estar aberta e transacionando");

            if (dfe.DadosPagamento == null)
            {
                Excluir(dfe, conexao);
                return;
            }

            dfe.DadosPagamento.Dfe = dfe;
            new DfePagamentoDal(conexao).Salvar(dfe.DadosPagamento);

            var detalhes = dfe.DadosPagamento.Detalhes;
            foreach (var detalhe in new DfePagamentoDetalheDal(conexao).Listar(dfe.DadosPagamento).Where(p => detalhes == null || !detalhes.Exists(d => d.Id == p.Id)))
                new DfePagamentoDetalheDal(conexao).Excluir(detalhe.Id);
            if (detalhes != null)
            {
                foreach (var detalhe in detalhes)
                {
                    detalhe.Dfe = dfe;
                    new DfePagamentoDetalheDal(conexao).Salvar(detalhe);
                }
            }
        }

        /// <summary>
        /// Details go first, then the payment row; nothing is done when none is stored.
        /// </summary>
        public static void Excluir(Dfe dfe, Conexao conexao)
        {
            if (conexao == null || !conexao.InTransaction) throw new System.ArgumentException("A conexão deve estar aberta e transacionando");

            var pagamento = new DfePagamentoDal(conexao).Carregar(dfe, CargaBusca.Simples);
            if (pagamento == null)
                return;
            foreach (var detalhe in new DfePagamentoDetalheDal(conexao).Listar(pagamento))
                new DfePagamentoDetalheDal(conexao).Excluir(detalhe.Id);
            new DfePagamentoDal(conexao).Excluir(dfe);
        }
    }
}
