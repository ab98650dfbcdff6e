/*
 * Lists the delivery manifests (Romaneios) through RomaneioEntregaDal using the screen filters. It
 * follows the class's command pattern: it sets the busy flag and wait text, raises the
 * before-event (whose handlers may cancel), runs the query, sets Sucesso, and raises the
 * after-event in finally.
 */
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using System;

namespace Lorlaren.UI.ViewModel
{
    public partial class RomaneioEntrega_ViewModel
    {
        /// <summary>
        /// Lists the delivery manifests of the screen filters. The end dates cover their whole day.
        /// </summary>
        private void Pesquisar()
        {
            try
            {
                IsBusy = true;
                TextoAguardar = "Aguarde, pesquisando...";
                CanExecuteAllCommands();
                ComandoExecutado = _PesquisarCommand;
                AntesExecutarComandoRaise(this, new EventArgs());
                // Returning here still runs the finally block, so IsBusy is cleared and the
                // after-event is raised even for a cancelled search.
                if (ComandoCancelado) return;

                using (var conexao = new Conexao())
                {
                    // Each end date is moved to the last tick of its day, so a previsão end of
                    // 10/03 becomes 10/03 23:59:59.9999999 and manifests later that day still
                    // match. A missing company, or a person or product with Id 0 or less, is
                    // passed as null.
                    Romaneios = new RomaneioEntregaDal(conexao).Listar(FiltroEmpresa == null ? null : new Empresa { Id = FiltroEmpresa.Value }, FiltroStatus,
                        FiltroPrevisaoI?.Date, FiltroPrevisaoF?.Date.AddDays(1).AddTicks(-1), FiltroFinaliacaoI?.Date, FiltroFinaliacaoF?.Date.AddDays(1).AddTicks(-1),
                        FiltroPessoa?.Id > 0 ? FiltroPessoa : null, FiltroProduto?.Id > 0 ? FiltroProduto : null);
                }
                Sucesso = true;
            }
            catch (Exception ex)
            {
                // On failure, Sucesso is not set on this path, and the message goes to
                // RespostaComando for the screen.
                RespostaComando = ex.Message;
                Funcoes.GravarLog(ex);
            }
            finally
            {
                IsBusy = false;
                CanExecuteAllCommands();
                DepoisExecutarComandoRaise(this, new EventArgs());
            }
        }
    }
}
