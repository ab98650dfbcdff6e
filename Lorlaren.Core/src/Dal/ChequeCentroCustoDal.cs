/*
 * Stores the split of a cheque across cost centres: rows that pair a Cheque with a CentroCusto and
 * carry a Porcentagem. Each insert, update and delete is logged under the cheque's Id. Rows are
 * located by passing the whole ChequeCentroCusto to the ADO object rather than a single id.
 * ChequeDal.Carregar uses Listar with Grade to fill a cheque's CentrosCusto.
 */
using System;
using System.Collections.Generic;

namespace Lorlaren.Core.Dal
{
public sealed class ChequeCentroCustoDal : ClasseDal
{
    public const string TabelaOrigem = "Cheque Centro de Custo";
    private Ado.IChequeCentroCustoAdo _IChequeCentroCustoAdo;
    public ChequeCentroCustoDal(Conexao conexao) : base(conexao)
    {

        // Unlike the sibling Dal classes, an unsupported database model throws ArgumentException
        // here.
        switch (_Conexao.Configuracao.ModeloDatabase)
        {

            case ModeloDatabase.AdoPostgreSQL:
                _IChequeCentroCustoAdo = new Ado.Postgresql.ChequeCentroCustoAdoPg(_Conexao);
                break;

            default:
                throw new ArgumentException();
        }
    }
    public void Salvar(Model.ChequeCentroCusto chequecentro)
    {
        _Conexao.StartTransaction();
        Model.ChequeCentroCusto chequecentroold = null;
        // The existing row is looked up only when the cheque Id is positive and logs are on. The
        // lookup key is the object itself. If the ADO returns nothing, the change is logged as
        // Inclusao.
        if (chequecentro.Cheque.Id > 0 && !_Conexao.DesativarLogs)
            chequecentroold = _IChequeCentroCustoAdo.Carregar(chequecentro);
        _IChequeCentroCustoAdo.Salvar(chequecentro);
        if (!_Conexao.DesativarLogs)
        {
            string logdescricao = string.Empty;
            if (chequecentroold == null)
                logdescricao = $"Inseriu o centro de custo Id : {chequecentro.CentroCusto.Id} do cheque Id: {chequecentro.Cheque.Id}{Environment.NewLine}{LogString(chequecentro)}";
            else
                logdescricao = $"Alterou o centro de custo Id: {chequecentroold.CentroCusto.Id} do cheque Id: {chequecentroold.Cheque.Id}." + Environment.NewLine + "[Antes]" + Environment.NewLine + LogString(chequecentroold) + Environment.NewLine + "[Depois]" + Environment.NewLine + LogString(chequecentro);
            Model.Log log = new Model.Log
            {
                Origem = TabelaOrigem,
                Operacao = (chequecentroold == null) ? Model.TipoOperacaoLog.Inclusao : Model.TipoOperacaoLog.Alteracao,
                Codigo = chequecentro.Cheque.Id,
                Descricao = logdescricao
            };
            new LogDal(_Conexao).Salvar(log);
        }
        if (InTransaction) _Conexao.Commit();
    }
    public void Excluir(Model.ChequeCentroCusto chequecentro)
    {
        _Conexao.StartTransaction();
        if (!_Conexao.DesativarLogs)
        {
            // Loaded only for the log. The delete runs with the caller's object even when nothing
            // was found.
            Model.ChequeCentroCusto chequeold = _IChequeCentroCustoAdo.Carregar(chequecentro);
            if (chequeold != null)
            {
                Model.Log log = new Model.Log
                {
                    Origem = TabelaOrigem,
                    Operacao = Model.TipoOperacaoLog.Exclusao,
                    Codigo = chequeold.Cheque.Id,
                    Descricao = $"Excluiu o centro de custo Id: {chequeold.CentroCusto.Id} da cheque Id: {chequecentro.Cheque.Id}" + Environment.NewLine + "[Antes]" + Environment.NewLine + LogString(chequeold)
                };
                new LogDal(_Conexao).Salvar(log);
            }
        }
        _IChequeCentroCustoAdo.Excluir(chequecentro);
        if (InTransaction) _Conexao.Commit();
    }
    public Model.ChequeCentroCusto Carregar(Model.ChequeCentroCusto chequecentro)
    {


        return _IChequeCentroCustoAdo.Carregar(chequecentro);
    }
    public List<Model.ChequeCentroCusto> Listar(Model.Cheque cheque, Model.CargaBusca carga = Model.CargaBusca.Simples)
    {


        return _IChequeCentroCustoAdo.Listar(cheque, carga);
    }
    private string LogString(Model.ChequeCentroCusto chequecentro)
    {
        // Requires Cheque and CentroCusto on the object; Porcentagem is printed with default
        // formatting.
        return $"Cheque Id: {chequecentro.Cheque.Id} Centro de Custo Id: {chequecentro.CentroCusto.Id} Porcentagem: {chequecentro.Porcentagem}";
    }
}
}
