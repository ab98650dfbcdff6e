using System.Linq;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;

namespace Lorlaren.Business
{
    /// <summary>
    /// Reads through the given connection, or through one of its own when none is given.
    /// </summary>
    public sealed class FaturaNomenclaturaBll
    {
        private readonly Conexao _conexao;

        public FaturaNomenclaturaBll(Conexao conexao)
        {
            _conexao = conexao;
        }

        /// <summary>
        /// Names the sales the invoice came from ("Venda 12, 15"); an invoice with no sale is
        /// named by its document.
        /// </summary>
        public string Carregar(Fatura fatura)
        {
            var conexao = _conexao ?? new Conexao();
            try
            {
                var vendas = new VendaFaturaDal(conexao).Listar(fatura: fatura);
                return vendas.Any()
                    ? "Venda " + string.Join(", ", vendas.Select(v => v.Venda.Id.ToString("N0")))
                    : fatura.Documento;
            }
            finally
            {
                if (_conexao == null)
                    conexao.Dispose();
            }
        }
    }
}
