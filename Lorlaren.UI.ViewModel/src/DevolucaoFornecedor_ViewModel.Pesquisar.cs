using Lorlaren.Business;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lorlaren.UI.ViewModel
{
    // Search body that the command of this view model runs on a worker thread. It follows the
    // command pattern of its class: busy flag, before-event (which may cancel), the query with the
    // screen filters, Sucesso, and the after-event in finally. An end date filter covers its whole
    // day.
    public sealed partial class DevolucaoFornecedor_ViewModel
    {
        /// <summary>
        /// Runs inside ExecutarAsync, which handles the busy flag, events and errors.
        /// </summary>
        private void Pesquisar()
        {
            using (var conexao = new Conexao())
            {
                Devolucoes = new DevolucaoFornecedorDal(conexao).Listar(Sessao.Current.Acesso.Empresa, FiltroFornecedor?.Id > 0 ? FiltroFornecedor : null,
                    FiltroDataI?.Date, FiltroDataF?.Date.AddDays(1).AddTicks(-1), FiltroStatus, FiltroProduto?.Id > 0 ? FiltroProduto : null,
                    Funcoes.IsNull(FiltroChaveAcesso) ? null : Funcoes.OnlyNumber(FiltroChaveAcesso));
            }
        }
    }
}
