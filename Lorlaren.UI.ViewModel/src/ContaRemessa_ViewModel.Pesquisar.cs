using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using System;

namespace Lorlaren.UI.ViewModel
{
    public partial class ContaRemessa_ViewModel
    {
        /// <summary>
        /// Lists the remittances and the return files of the account in the period, the end date
        /// covering its whole day. The boletos of a remittance are loaded when it is selected.
        /// </summary>
        private void PesquisarRemessas()
        {
            try
            {
                IsBusy = true;
                TextoAguardar = "Aguarde, pesquisando...";
                ComandoExecutado = _PesquisarCommand;
                AntesExecutarComandoRaise(this, new EventArgs());
                if (ComandoCancelado) return;

                using (var conexao = new Conexao())
                {
                    Remessas = new ContaRemessaDal(conexao).Listar(FiltroConta, FiltroDataI.Date, FiltroDataF.Date.AddDays(1).AddTicks(-1));
                    Retornos = new ContaRetornoDal(conexao).Listar(FiltroConta, FiltroDataI.Date, FiltroDataF.Date.AddDays(1).AddTicks(-1));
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
                DepoisExecutarComandoRaise(this, new EventArgs());
            }
        }
    }
}
