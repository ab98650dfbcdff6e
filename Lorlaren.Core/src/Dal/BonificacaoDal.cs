/*
 * Persists bonificações through a database-specific ADO object. Unless the connection has logs
 * disabled, it writes an audit Log row for each insert, update, delete or status change. Each
 * write method first calls StartTransaction, sends the ADO write and the LogDal write through the
 * same Conexao, and calls Commit only when InTransaction is set. Reads return the ADO row. On a
 * complete load they replace the client with a full PessoaDal load and attach the items from
 * BonificacaoItemDal, which in turn loads each item's product and deposit.
 */
using System;
using System.Collections.Generic;
using Lorlaren.Tools;

namespace Lorlaren.Core.Dal
{
public sealed class BonificacaoDal : ClasseDal
{
    public const string TabelaOrigem = "Bonificação";
    private Ado.IBonificacaoAdo _IBonificacaoAdo;
    public BonificacaoDal(Conexao conexao) : base(conexao)
    {

        // The ADO backend is chosen once, from the configured database model. Only AdoPostgreSQL
        // is handled; any other model throws NotSupportedException, so no instance exists without
        // an ADO object.
        switch (_Conexao.Configuracao.ModeloDatabase)
        {

            case ModeloDatabase.AdoPostgreSQL:
                _IBonificacaoAdo = new Ado.Postgresql.BonificacaoAdoPg(_Conexao);
                break;

            default:
                throw new NotSupportedException();
        }


    }
    public void Salvar(Model.Bonificacao bonificacao)
    {
        _Conexao.StartTransaction();
        // The previous row is read before the write so the log can show it under [Antes]. With Id
        // 0 or logs disabled nothing is read and bon stays null. Example: Id 0 is logged as
        // Inclusao. Id 42 found in the database is logged as Alteracao with before and after text.
        // Id 42 not found is also logged as Inclusao.
        Model.Bonificacao bon = null;
        if (bonificacao.Id > 0 && !_Conexao.DesativarLogs)
            bon = _IBonificacaoAdo.Carregar(bonificacao.Id);
        _IBonificacaoAdo.Salvar(bonificacao);
        if (!_Conexao.DesativarLogs)
        {
            string logdescricao = string.Empty;
            if (bon == null)
                logdescricao = string.Format("Inseriu a bonificação Id: {0}{1}{2}", bonificacao.Id, Environment.NewLine, LogString(bonificacao));
            else
                logdescricao = string.Format("Alterou a bonificação Id: {0}{1}", bon.Id, Environment.NewLine) + string.Format("[Antes]{0}{1}{2}", Environment.NewLine, LogString(bon), Environment.NewLine) + string.Format("[Depois]{0}{1}", Environment.NewLine, LogString(bonificacao));
            // Codigo reads bonificacao.Id after the ADO Salvar, so for an insert it holds whatever
            // Id the ADO write left on the object.
            Model.Log log = new Model.Log
            {
                Origem = TabelaOrigem,
                Operacao = (bon == null) ? Model.TipoOperacaoLog.Inclusao : Model.TipoOperacaoLog.Alteracao,
                Codigo = bonificacao.Id,
                Descricao = logdescricao,
            };
            new LogDal(_Conexao).Salvar(log);
        }
        if (InTransaction) _Conexao.Commit();
    }
    public void Excluir(long id)
    {
        _Conexao.StartTransaction();
        // The row is loaded only to build the log. If it is not found, no log is written, but the
        // ADO delete below still runs.
        if (!_Conexao.DesativarLogs)
        {
            var bonificacao = _IBonificacaoAdo.Carregar(id);
            if (bonificacao != null)
            {
                var log = new Model.Log()
                {
                    Origem = TabelaOrigem,
                    Operacao = Model.TipoOperacaoLog.Exclusao,
                    Codigo = bonificacao.Id,
                    Descricao = string.Format("Excluiu a bonificação Id: {0})", bonificacao.Id) + string.Format("[Antes]{0}{1}", Environment.NewLine, LogString(bonificacao)),
                };
                new LogDal(_Conexao).Salvar(log);
            }
        }
        _IBonificacaoAdo.Excluir(id);
        if (InTransaction) _Conexao.Commit();
    }
    public void AlterarStatus(long id, Model.StatusBonificacao status)
    {
        _Conexao.StartTransaction();
        Model.Bonificacao bonificacao = null;
        bonificacao = _IBonificacaoAdo.Carregar(id);
        // A missing id throws before any write. This lookup runs even with logs disabled, because
        // the current status is needed for the comparison below.
        if (bonificacao == null) throw new ArgumentException("Bonificação não localizada no banco de dados");
        // Asking for the status the row already has writes nothing and logs nothing; it only
        // commits when InTransaction.
        if (bonificacao.Status == status)
        {
            if (InTransaction) _Conexao.Commit();
            return;
        }
        _IBonificacaoAdo.AlterarStatus(id, status);
        if (!_Conexao.DesativarLogs)
        {
            // The description is built from the status loaded before the change, so it reads from
            // the old status description to the new one, as given by GetEnumDescription.
            var log = new Model.Log()
            {
                Origem = TabelaOrigem,
                Operacao = Model.TipoOperacaoLog.AlterarStatus,
                Codigo = bonificacao.Id,
                Descricao = "Alterou o status da bonificação ID " + bonificacao.Id + " de " + bonificacao.Status.GetEnumDescription() + " para " + status.GetEnumDescription()
            };
            new LogDal(_Conexao).Salvar(log);
        }
        if (InTransaction) _Conexao.Commit();
    }

    public Model.Bonificacao Carregar(long id, Model.CargaBusca carga = Model.CargaBusca.Completa)
    {
        var bonificacao = _IBonificacaoAdo.Carregar(id);
        if (bonificacao != null)
        {
            // Only Completa triggers the extra loads; any other carga returns the ADO row as is.
            // Cliente must come back from the ADO with its Id set.
            if (carga == Model.CargaBusca.Completa)
            {
                bonificacao.Cliente = new PessoaDal(_Conexao).Carregar(bonificacao.Cliente.Id, Model.CargaBusca.Completa);
                bonificacao.Itens = new BonificacaoItemDal(_Conexao).Listar(bonificacao, null, null, Model.CargaBusca.Grade);
            }
        }
        return bonificacao;
    }
    public List<Model.Bonificacao> Listar(DateTimeOffset datai, DateTimeOffset dataf, Model.Empresa empresa = null, Model.Pessoa cliente = null, Model.Produto produto = null, bool? isEmitido = null, Model.StatusBonificacao? status = null, Model.Indicacao indicacao = null, Model.CargaBusca carga = Model.CargaBusca.Completa)
    {
        List<Model.Bonificacao> bonificacoes = _IBonificacaoAdo.Listar(datai, dataf, empresa, cliente, produto, isEmitido, status, indicacao, carga);
        // Each row costs one PessoaDal load plus one item list, and each item then costs a product
        // load and a deposit load. For example, 10 bonificações with 5 items each mean 10 client
        // loads, 10 item lists, 50 product loads and 50 deposit loads.
        if (carga == Model.CargaBusca.Completa)
        {
            foreach (Model.Bonificacao bonificacao in bonificacoes)
            {
                bonificacao.Cliente = new PessoaDal(_Conexao).Carregar(bonificacao.Cliente.Id, Model.CargaBusca.Completa);
                bonificacao.Itens = new BonificacaoItemDal(_Conexao).Listar(bonificacao, null, null, Model.CargaBusca.Grade);
            }
        }
        return bonificacoes;
    }
    private object LogString(Model.Bonificacao bonificacao)
    {
        // Needs Cliente to be non-null. Status is shown by its enum description and IsEmitido as
        // Sim or Não.
        return string.Format("Id: {0} Pessoa: {1} Data/Hora: {2}", bonificacao.Id, bonificacao.Cliente.RazaoSocial, bonificacao.DataHora) +
                    "Status: " + bonificacao.Status.GetEnumDescription() + " Emitido?: " + ((bonificacao.IsEmitido) ? "Sim" : "Não") + " Observação: " + bonificacao.Observacao;
    }
}
}
