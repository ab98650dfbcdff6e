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
    public partial class VendaItem_ViewModel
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

                // Without the other-companies permission the search stays in the session's company.
                int? empresa = NivelVerOutrasEmpresas ? FiltroEmpresa : Sessao.Current.Acesso.Empresa.Id;
                using (var conexao = new Conexao())
                {
                    VendaItens = new VendaItemDal(conexao).Listar(empresa == null ? null : new Empresa { Id = empresa.Value }, FiltroVenda?.Id > 0 ? FiltroVenda : null,
                        FiltroCliente?.Id > 0 ? FiltroCliente : null, null, FiltroProduto?.Id > 0 ? FiltroProduto : null, null, FiltroGrupoProduto?.Id > 0 ? FiltroGrupoProduto : null, null,
                        FiltroMarca?.Id > 0 ? FiltroMarca : null, FiltroDepartamento?.Id > 0 ? FiltroDepartamento : null, FiltroFornecedor?.Id > 0 ? FiltroFornecedor : null,
                        FiltroGrupoFornecedor?.Id > 0 ? FiltroGrupoFornecedor : null, null, CargaBusca.Grade, FiltroDataI?.Date, FiltroDataF?.Date.AddDays(1).AddTicks(-1),
                        FiltroTipoVenda, FiltroStatusVenda, FiltroIsAtivo ? true : (bool?)null, FiltroEntregaPendente, FiltroEncomenda, FiltroEncomendaPendente, FiltoEncomendaIgnorada,
                        FiltroCidadeCliente?.Id > 0 ? FiltroCidadeCliente : null, FiltoIgnorarRomaneioPendente);
                    // Tints are the products mixed in the tint machine.
                    if (FiltroOcultarTintas)
                        VendaItens = VendaItens.FindAll(i => !i.IsTinta);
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
