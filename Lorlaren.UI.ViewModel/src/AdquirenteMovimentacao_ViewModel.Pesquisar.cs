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
    public partial class AdquirenteMovimentacao_ViewModel
    {
        private void Pesquisar()
        {
            try
            {
                IsBusy = true;
                TextoAguardar = "Aguarde, pesquisando...";
                CanExecuteAllCommands();
                ComandoExecutado = _PesquisarCommand;

                if (!NivelVisualizar && !NivelAlterar)
                    throw new Exception("Usuário sem permissão para executar esta ação");

                AntesExecutarComandoRaise(this, EventArgs.Empty);
                if (ComandoCancelado)
                    return;

                using (Conexao Conn = new Conexao())
                {
                    Movimentacoes = new AdquirenteMovimentacaoDal(Conn).Listar(FiltroSomenteEmpresaAtual ? Sessao.Current.Acesso.Empresa : null,
                        FiltroAdquirente?.Id > 0 ? FiltroAdquirente : null, null, FiltroDataI?.Date, FiltroDataF?.Date.AddDays(1).AddTicks(-1),
                        FiltroTipo, Funcoes.IsNull(FiltroNsu) ? null : FiltroNsu, FiltroConciliado, CargaBusca.Grade);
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
                DepoisExecutarComandoRaise(this, EventArgs.Empty);
            }
        }
    }
}
