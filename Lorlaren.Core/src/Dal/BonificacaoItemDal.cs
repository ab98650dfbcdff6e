/*
 * Persists the items of a bonificação through the PostgreSQL ADO object. Unless the connection has
 * logs disabled, it writes an audit Log row for each insert, update or delete. Writes follow the
 * order StartTransaction, ADO write, LogDal write, then Commit when InTransaction. Reads replace
 * the product with a simple ProdutoDal load and the deposit with a DepositoDal load.
 * BonificacaoDal calls Listar with Grade to fill a bonificação's Itens.
 */
using System;
using System.Collections.Generic;

namespace Lorlaren.Core.Dal
{
public sealed class BonificacaoItemDal : ClasseDal
{
    public const string TabelaOrigem = "Bonificação-Item";
    private Ado.IBonificacaoItemAdo _IBonificacaoItemAdo;
    public BonificacaoItemDal(Conexao conexao) : base(conexao)
    {

        // Any database model other than AdoPostgreSQL throws NotSupportedException.
        switch (_Conexao.Configuracao.ModeloDatabase)
        {

            case ModeloDatabase.AdoPostgreSQL:
                _IBonificacaoItemAdo = new Ado.Postgresql.BonificacaoItemAdoPg(_Conexao);
                break;

            default:
                throw new NotSupportedException();
        }


    }
    public void Salvar(Model.BonificacaoItem item)
    {
        _Conexao.StartTransaction();
        Model.BonificacaoItem bonitem = null;
        // An existing item is read first only when Id is positive and logs are on, to supply the
        // [Antes] text. A null result makes the log an Inclusao, including for a positive Id the
        // ADO does not find.
        if (item.Id > 0 && !_Conexao.DesativarLogs)
            bonitem = _IBonificacaoItemAdo.Carregar(item.Id);
        _IBonificacaoItemAdo.Salvar(item);
        if (!_Conexao.DesativarLogs)
        {
            string logdescricao = string.Empty;
            if (bonitem == null)

                logdescricao = string.Format("Inseriu a bonificação Item ID {0}{1}{2}", item.Id, Environment.NewLine, LogString(item));
            else
                logdescricao = string.Format("Alterou a bonificação Item ID {0}.{1}", bonitem.Id, Environment.NewLine) + string.Format("[Antes]{0}{1}{2}", Environment.NewLine, LogString(bonitem), Environment.NewLine) + string.Format("[Depois]{0}{1}", Environment.NewLine, LogString(item));
            Model.Log log = new Model.Log
            {
                Origem = TabelaOrigem,
                Operacao = (bonitem == null) ? Model.TipoOperacaoLog.Inclusao : Model.TipoOperacaoLog.Alteracao,
                Codigo = item.Id,
                Descricao = logdescricao,
            };
            new LogDal(_Conexao).Salvar(log);
        }
        if (InTransaction) _Conexao.Commit();
    }
    public void Excluir(long id)
    {
        _Conexao.StartTransaction();
        if (!_Conexao.DesativarLogs)
        {
            // Loaded only for the log text. A missing item writes no log, and the ADO delete runs
            // regardless.
            var item = _IBonificacaoItemAdo.Carregar(id);
            if (item != null)
            {
                var log = new Model.Log()
                {
                    Origem = TabelaOrigem,
                    Operacao = Model.TipoOperacaoLog.Exclusao,
                    Codigo = item.Id,
                    Descricao = string.Format("Excluiu a bonificação-item id: \"{0:N0}\"{1}[Antes]{2}", item.Id, Environment.NewLine, LogString(item)),
                };
                new LogDal(_Conexao).Salvar(log);
            }
        }
        _IBonificacaoItemAdo.Excluir(id);
        if (InTransaction) _Conexao.Commit();
    }
    public Model.BonificacaoItem Carregar(long id)
    {
        var item = _IBonificacaoItemAdo.Carregar(id);
        if (item != null)
        {
            // Carregar always enriches, unlike Listar. The ADO row must carry Produto and Deposito
            // with their Ids.
            item.Produto = new ProdutoDal(_Conexao).Carregar(item.Produto.Id, Model.CargaBusca.Simples);
            item.Deposito = new DepositoDal(_Conexao).Carregar(item.Deposito.Id);
        }
        return item;
    }
    public List<Model.BonificacaoItem> Listar(Model.Bonificacao bonificacao = null, Model.Produto produto = null, string lote = null, Model.CargaBusca carga = Model.CargaBusca.Grade)
    {
        var itens = _IBonificacaoItemAdo.Listar(bonificacao, produto, lote, carga);
        // Enrichment depends on Grade, which is the default; other carga values return the ADO
        // rows untouched.
        if (carga == Model.CargaBusca.Grade)
        {
            foreach (Model.BonificacaoItem item in itens)
            {
                item.Produto = new ProdutoDal(_Conexao).Carregar(item.Produto.Id, Model.CargaBusca.Simples);
                item.Deposito = new DepositoDal(_Conexao).Carregar(item.Deposito.Id);
            }
        }
        return itens;
    }
    private object LogString(Model.BonificacaoItem item)
    {
        // Needs Bonificacao and Produto on the item. Only their Ids are printed, so a shallow ADO
        // row is enough.
        return string.Format("Id: {0} Bonificação Id:{1} Produto: {2} Lote: {3}{4}", item.Id, item.Bonificacao.Id, item.Produto.Id, item.Lote, Environment.NewLine) +
                   string.Format("Quantidade: {0} Valor Unitario: {1}", item.Quantidade, item.ValorUnitario);
    }
}
}
