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
    public partial class PessoaComissao_ViewModel
    {
        private void PesquisarCommandExecuteMetodo()
        {
            try
            {
                IsBusy = true;
                TextoAguardar = "Aguarde, pesquisando...";
                CanExecuteAllCommands();
                ComandoExecutado = _PesquisarCommand;
                AntesExecutarComandoRaise(this, new EventArgs());
                if (ComandoCancelado) return;

                // Without the other-sellers permission only the user's own seller is listed.
                var pessoa = NivelOutroVendedor ? (FiltroPessoa?.Id > 0 ? FiltroPessoa : null) : Sessao.Current.Acesso.Usuario.Vendedor;
                if (pessoa == null && !NivelOutroVendedor)
                    throw new Exception("Usuário sem vendedor vinculado para listar comissões");

                using (var conexao = new Conexao())
                {
                    Comissoes = new PessoaComissaoDal(conexao).Listar(pessoa, FiltroDataI.Date, FiltroDataF.Date.AddDays(1).AddTicks(-1));
                    SaldoDisponivel = pessoa == null ? 0 : new PessoaComissaoDal(conexao).GetSaldo(pessoa, DateTimeOffset.Now);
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
