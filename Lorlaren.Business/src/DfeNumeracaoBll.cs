using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;

namespace Lorlaren.Business
{
    public static class DfeNumeracaoBll
    {
        /// <summary>
        /// The last number used by the company for the model. A company with no numbering yet
        /// starts at series 1, number 0, so the first document gets number 1.
        /// </summary>
        public static DfeNumeracao Carregar(int idEmpresa, DfeModelo modelo, Conexao conexao)
        {
            return new DfeNumeracaoDal(conexao).Carregar(idEmpresa, modelo)
                ?? new DfeNumeracao { IdEmpresa = idEmpresa, Modelo = modelo, Serie = 1, Numero = 0 };
        }

        /// <summary>
        /// Takes the next number and stores it at once, so it is reserved for the caller.
        /// </summary>
        public static DfeNumeracao Incrementar(int idEmpresa, DfeModelo modelo, Conexao conexao)
        {
            if (conexao == null || !conexao.InTransaction) throw new System.ArgumentException("A conexão deve estar aberta e transacionando");

            var numeracao = Carregar(idEmpresa, modelo, conexao);
            numeracao.Numero++;
            new DfeNumeracaoDal(conexao).Salvar(numeracao);
            return numeracao;
        }
    }
}
