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
    public partial class Log_ViewModel
    {
        private void Pesquisar()
        {
            try
            {
                IsBusy = true;
                TextoAguardar = "Aguarde, pesquisando...";
                CanExecuteAllCommands();
                ComandoExecutado = _PesquisarCommand;
                AntesExecutarComandoRaise(this, new EventArgs());
                if (ComandoCancelado)
                    return;

                using (var conexao = new Conexao())
                {
                    Logs = new LogDal(conexao).Listar(FiltroEmpresa == null ? null : new Empresa { Id = FiltroEmpresa.Value },
                        FiltroDataI?.Date, FiltroDataF?.Date.AddDays(1).AddTicks(-1), FiltroUsuario?.Id > 0 ? FiltroUsuario : null,
                        Funcoes.IsNull(FiltroOrigem) ? null : FiltroOrigem, FiltroTipoOperacao, FiltroCodigo1, FiltroCodigo2,
                        Funcoes.IsNull(FiltroDescricao) ? null : "%" + FiltroDescricao + "%");
                }
                Sucesso = true;
            }
            catch (Exception ex)
            {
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
