using Lorlaren.Core.Dal.Ado;
using Lorlaren.Core.Dal.Ado.Postgresql;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using System;
using System.Collections.Generic;

#nullable enable

namespace Lorlaren.Core.Dal;

/// <summary>
/// Fornece métodos de acesso, manipulação e controle de tabela de DevolucaoFornecedorItem no banco de dados.
/// </summary>
public sealed class DevolucaoFornecedorItemDal : ClasseDal
{
    /// <summary>
    /// Stored as Origem on every log entry this class writes. Changing the text splits this table's
    /// entries across two Origem values.
    /// </summary>
    public const string TabelaOrigem = "Devolução Fornecedor-Item";

    private IDevolucaoFornecedorItemAdo _IDevolucaoFornecedorItemAdo;

    /// <summary>
    /// Inicia uma nova instância de um Data Access Layer.
    /// </summary>
    /// <param name="conexao">Conexão a ser utilizada.</param>
    public DevolucaoFornecedorItemDal(Conexao conexao) : base(conexao)
    {
        // Only the PostgreSQL model has an ADO implementation. Any other model fails here at
        // construction rather than on first use.
        if (_Conexao.Configuracao.ModeloDatabase == ModeloDatabase.AdoPostgreSQL)
            _IDevolucaoFornecedorItemAdo = new DevolucaoFornecedorItemAdoPg(_Conexao);
        else
            throw new NotImplementedException();
    }

    #region Métodos

    /// <summary>
    /// Cadastra um item na devolução ao fornecedor.
    /// </summary>
    public void Salvar(DevolucaoFornecedorItem item)
    {
        // Opened before the snapshot is read, so the snapshot, the save and the log entry all go
        // through the same connection transaction.
        _Conexao.StartTransaction();

        DevolucaoFornecedorItem? itemAtual = null;

        // Must be read before the save overwrites the row. An Id of 0 or less counts as new and is
        // never looked up, and with logs disabled no lookup happens at all. An Id whose row no
        // longer exists is also logged as an insertion.
        if (item.Id > 0 && !_Conexao.DesativarLogs)
            itemAtual = _IDevolucaoFornecedorItemAdo.Carregar(item.Id);

        _IDevolucaoFornecedorItemAdo.Salvar(item);

        if (!_Conexao.DesativarLogs)
        {
            string origemDados;

            // Built after the save, so the message carries whatever Id the save left on the item.
            if (itemAtual == null)
                origemDados = $"Inseriu o item ID {item.Id} na devolução ao fornecedor {item.DevolucaoFornecedor.Id}." +
                              Environment.NewLine +
                              LogString(item);
            else
                origemDados = $"Alterou o item ID {itemAtual.Id} da devolução ao fornecedor {item.DevolucaoFornecedor.Id}." + Environment.NewLine
                              + "[Antes]" + Environment.NewLine + LogString(itemAtual) + Environment.NewLine
                              + "[Depois]" + Environment.NewLine + LogString(item);

            // Codigo holds the item's Id and Codigo2 the supplier return's Id. Log queries must
            // follow this order.
            var log = new Log
            {
                Origem = TabelaOrigem,
                Operacao = itemAtual == null ? TipoOperacaoLog.Inclusao : TipoOperacaoLog.Alteracao,
                Codigo = item.Id,
                Codigo2 = item.DevolucaoFornecedor.Id,
                Descricao = origemDados
            };

            new LogDal(_Conexao).Salvar(log);
        }

        if (InTransaction)
            _Conexao.Commit();
    }

    /// <summary>
    /// Exclui um item da devolução ao fornecedor.
    /// </summary>
    public void Excluir(long id)
    {
        _Conexao.StartTransaction();

        if (!_Conexao.DesativarLogs)
        {
            // Read before the delete, since afterwards there is nothing left to describe. When the
            // row is not found no log is written, but the delete still runs.
            DevolucaoFornecedorItem? itemAtual = _IDevolucaoFornecedorItemAdo.Carregar(id);

            if (itemAtual != null)
            {

                var log = new Log
                {
                    Origem = TabelaOrigem,
                    Operacao = TipoOperacaoLog.Exclusao,
                    Codigo = itemAtual.Id,
                    Codigo2 = itemAtual.DevolucaoFornecedor.Id,
                    Descricao = $"Excluiu o item ID {itemAtual.Id} da devolução ao fornecedor {itemAtual.DevolucaoFornecedor.Id}." +
                                Environment.NewLine +
                                LogString(itemAtual)
                };

                new LogDal(_Conexao).Salvar(log);
            }
        }

        _IDevolucaoFornecedorItemAdo.Excluir(id);

        if (InTransaction)
            _Conexao.Commit();
    }

    /// <summary>
    /// Carrega um objeto do tipo DevolucaoFornecedorItem com todos os campos preenchidos de acordo com o ID informado.
    /// </summary>
    public DevolucaoFornecedorItem? Carregar(long id, CargaBusca carga = CargaBusca.Completa)
    {
        var item = _IDevolucaoFornecedorItemAdo.Carregar(id);

        // Produto is replaced by a Simples load, which costs one extra query. With any other carga
        // it stays as the ADO filled it.
        if (item != null && carga == CargaBusca.Completa)
            item.Produto = new ProdutoDal(_Conexao).Carregar(item.Produto.Id, CargaBusca.Simples)!;

        return item;
    }

    /// <summary>
    /// Lista os itens da devolução ao fornecedor informados.
    /// </summary>
    public List<DevolucaoFornecedorItem> Listar(DevolucaoFornecedor? devolucao = null, Produto? produto = null,
        CargaBusca carga = CargaBusca.Grade)
    {
        var itens = _IDevolucaoFornecedorItemAdo.Listar(devolucao, produto, carga);

        if (carga == CargaBusca.Completa)
        {
            foreach (var item in itens)
            {
                // One product query per item, so Completa over a long list costs one round trip
                // per row.
                item.Produto = new ProdutoDal(_Conexao).Carregar(item.Produto.Id, CargaBusca.Simples)!;
            }
        }

        return itens;
    }

    /// <summary>
    /// Lista as entradas de origem que se enquadram nos filtros informados.
    /// </summary>
    /// <param name="produto">Se informado irá trazer saldo de um produto específico.</param>
    /// <param name="fornecedor">Se informado irá trazer saldo de um fornecedor específico.</param>
    /// <param name="idDfeItem">Se informado irá trazer saldo de uma entrada específica.</param>
    /// <param name="idDevolucaoIgnorar">Ignora a devolução específica nos totais da origem.</param>
    public List<DevolucaoFornecedorEntrada> ListarEntradas(Produto? produto = null, Pessoa? fornecedor = null,
        long? idDfeItem = null, long idDevolucaoIgnorar = 0)
    {
        return _IDevolucaoFornecedorItemAdo.ListarEntradas(produto, fornecedor, idDfeItem, idDevolucaoIgnorar);
    }

    /// <summary>
    /// Trava o saldo dos itens específicos para que outras operações não manipulem os seus valores.
    /// </summary>
    public void BloquearSaldos(List<long> idsDfeItem)
    {
        // Checks the connection's own transaction state, so a transaction opened by the caller
        // also passes. The lock is meant to hold until that transaction ends.
        if (!_Conexao.InTransaction)
            throw new ArgumentException("A conexão deve estar transacionando para travar os saldos");

        _IDevolucaoFornecedorItemAdo.BloquearSaldos(idsDfeItem);
    }

    /// <summary>
    /// Obtém o valor formatado para ser utilizado na geração de logs de alterações na tabela.
    /// </summary>
    public static string LogString(DevolucaoFornecedorItem item)
    {
        // Static, so it needs no instance or connection. Number formats follow the current
        // culture. Under en-US a Quantidade of 2.5 prints "2.5000" (N4) and a ValorUnitario of 1.5
        // prints "1.500000" (N6). The entry item's Id prints empty when DfeItemEntrada is null.
        return $"Produto: {item.Produto.Id} Quantidade: {item.Quantidade:N4} Valor Unitário: {item.ValorUnitario:N6} Total: {item.Total:C2}" +
               $"{Environment.NewLine}" +
               $"Tipo: {item.Tipo.GetEnumDescription()} Chave da entrada: {item.ChaveAcesso} Item da entrada: {item.DfeItemEntrada?.Id}";
    }

    #endregion Métodos
}
