using Lorlaren.ConsultaPublica;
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
    public partial class VendaEndereco_ViewModel
    {
        /// <summary>
        /// Fills the delivery address from its CEP. With ConsultarCRM on, the first CRM of the
        /// client at that CEP and number is kept in CrmIdProxy, so the screen can pick its site.
        /// </summary>
        private void ExecutarBuscaCep()
        {
            try
            {
                this.IsBusy = true;
                this.TextoAguardar = "Aguarde, buscando...";
                this.ComandoExecutado = _BuscaCepCommand;
                this.AntesExecutarComandoRaise(this, new EventArgs());
                if (this.ComandoCancelado) return;

                if (!Lorlaren.ConsultaPublica.BuscarCepService.ConsultarCep(this.VendaEndereco.Endereco))
                    throw new ArgumentException("CEP não encontrado");

                this.VendaEndereco.Endereco.CrmIdProxy = null;
                if (this.ConsultarCRM)
                    using (var conexao = new Conexao())
                        this.VendaEndereco.Endereco.CrmIdProxy = new CrmDal(conexao).Listar(cliente: this.VendaSelecionada.Cliente, cep: this.VendaEndereco.Endereco.Cep,
                            numeroendereco: Funcoes.IsNull(this.VendaEndereco.Endereco.Numero) ? null : this.VendaEndereco.Endereco.Numero)?.FirstOrDefault()?.Id;
                this.Sucesso = true;
            }
            catch (Exception ex)
            {
                this.RespostaComando = ex.Message;
                Funcoes.GravarLog(ex);
            }
            finally
            {
                this.IsBusy = false;
                this.CanExecuteAllCommands();
                this.DepoisExecutarComandoRaise(this, new EventArgs());
            }
        }
    }
}
