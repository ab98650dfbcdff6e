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
    public partial class Notificacao_ViewModel
    {
        private void PesquisarAcao()
        {
            try
            {
                this.IsBusy = true;
                this.TextoAguardar = "Aguarde, pesquisando...";
                this.CanExecuteAllCommands();
                this.ComandoExecutado = this._PesquisarCommand;
                this.AntesExecutarComandoRaise(this, new EventArgs());
                if (this.ComandoCancelado) return;

                using (var conexao = new Conexao())
                {
                    this.Notificacoes = new NotificacaoDal(conexao).Listar((this.FiltroDataI ?? DateTime.MinValue).Date, (this.FiltroDataF ?? DateTime.Today).Date.AddDays(1).AddTicks(-1),
                        this.FiltroStatus, this.FiltroEmpresa == null ? null : new Empresa { Id = this.FiltroEmpresa.Value }, this.FiltroUsuario?.Id > 0 ? this.FiltroUsuario : null,
                        this.FiltroTipo, Funcoes.IsNull(this.FiltroOrigem) ? null : this.FiltroOrigem, this.FiltroId1, this.FiltroId2,
                        Funcoes.IsNull(this.FiltroTitulo) ? null : this.FiltroTitulo, Funcoes.IsNull(this.FiltroDescricao) ? null : this.FiltroDescricao,
                        this.FiltroUsuarioHistorico?.Id > 0 ? this.FiltroUsuarioHistorico : null, this.FiltroDataIHistorico?.Date,
                        this.FiltroDataFHistorico?.Date.AddDays(1).AddTicks(-1), this.FiltroHistoricoTipo);
                }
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
