/*
 * Stores cost centres through the PostgreSQL ADO object and records an audit Log for inserts,
 * updates and deletes unless logs are disabled on the connection. Writes follow the order
 * StartTransaction, ADO write, LogDal write, then Commit when InTransaction. Carregar and Listar
 * pass straight through to the ADO with no extra loading.
 */
using System;
using System.Collections.Generic;

namespace Lorlaren.Core.Dal
{
public sealed class CentroCustoDal : ClasseDal
{
    public const string TabelaOrigem = "Centro de Custo";
    private Ado.ICentroCustoAdo _ICentroCustoAdo;
    public CentroCustoDal(Conexao conexao) : base(conexao)
    {

        // Any database model other than AdoPostgreSQL throws NotSupportedException.
        switch (_Conexao.Configuracao.ModeloDatabase)
        {

            case ModeloDatabase.AdoPostgreSQL:
                _ICentroCustoAdo = new Ado.Postgresql.CentroCustoAdoPg(_Conexao);
                break;

            default:
                throw new NotSupportedException();
        }


    }

    public void Salvar(Model.CentroCusto centro)
    {
        _Conexao.StartTransaction();
        Model.CentroCusto centroold = null;
        // The before-image is read only for a positive Id with logs on. Id 0, or a row that is not
        // found, makes the log an Inclusao; a found row makes it an Alteracao with [Antes] and
        // [Depois] blocks.
        if (centro.Id > 0 && !_Conexao.DesativarLogs)
            centroold = _ICentroCustoAdo.Carregar(centro.Id);
        _ICentroCustoAdo.Salvar(centro);
        if (!_Conexao.DesativarLogs)
        {
            string logdescricao = string.Empty;
            if (centroold == null)
                logdescricao = $"Inseriu o centro de custo Id: {centro.Id}{Environment.NewLine}{LogString(centro)}";
            else
                logdescricao = $"Alterou o centro de custo Id: {centroold.Id}." + Environment.NewLine + "[Antes]" + Environment.NewLine + LogString(centroold) + Environment.NewLine + "[Depois]" + Environment.NewLine + LogString(centro);
            Model.Log log = new Model.Log
            {
                Origem = TabelaOrigem,
                Operacao = (centroold == null) ? Model.TipoOperacaoLog.Inclusao : Model.TipoOperacaoLog.Alteracao,
                Codigo = centro.Id,
                Descricao = logdescricao,
            };
            new LogDal(_Conexao).Salvar(log);
        }
        if (InTransaction) _Conexao.Commit();
    }
    public void Excluir(int id)
    {
        _Conexao.StartTransaction();
        if (!_Conexao.DesativarLogs)
        {
            // Read only to build the log; the delete below runs whether or not the row was found.
            Model.CentroCusto centroold = _ICentroCustoAdo.Carregar(id);
            if (centroold != null)
            {
                Model.Log log = new Model.Log
                {
                    Origem = TabelaOrigem,
                    Operacao = Model.TipoOperacaoLog.Exclusao,
                    Codigo = centroold.Id,
                    Descricao = $"Excluiu o centro de custo Id: {centroold.Id}" + Environment.NewLine + "[Antes]" + Environment.NewLine + LogString(centroold)
                };
                new LogDal(_Conexao).Salvar(log);
            }
        }
        _ICentroCustoAdo.Excluir(id);
        if (InTransaction) _Conexao.Commit();
    }
    public Model.CentroCusto Carregar(int id)
    {


        return _ICentroCustoAdo.Carregar(id);
    }
    public List<Model.CentroCusto> Listar()
    {


        return _ICentroCustoAdo.Listar();
    }
    private string LogString(Model.CentroCusto centro)
    {
        // Prints only Id and Nome; the same text serves both the before and the after block.
        return $"Id: {centro.Id} Nome: {centro.Nome}";

    }
}
}
