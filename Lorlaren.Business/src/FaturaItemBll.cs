using System.Collections.Generic;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;

namespace Lorlaren.Business
{
    /// <summary>
    /// Reads through the given connection, or through one of its own when none is given.
    /// </summary>
    public sealed class FaturaItemBll
    {
        private readonly Conexao _conexao;

        public FaturaItemBll(Conexao conexao)
        {
            _conexao = conexao;
        }

        /// <summary>
        /// The items of every sale linked to the invoice.
        /// </summary>
        public List<VendaItem> FaturaIten_Carregar(Fatura fatura)
        {
            var conexao = _conexao ?? new Conexao();
            try
            {
                var itens = new List<VendaItem>();
                foreach (var venda in new VendaFaturaDal(conexao).Listar(fatura: fatura))
                    itens.AddRange(new VendaItemDal(conexao).Listar(venda: venda.Venda));
                return itens;
            }
            finally
            {
                if (_conexao == null)
                    conexao.Dispose();
            }
        }
    }
}
