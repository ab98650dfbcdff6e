/*
 * Reads and writes return items through a PostgreSQL ADO object chosen in the constructor. Salvar
 * and Excluir run on the shared connection's transaction and, unless the connection has
 * DesativarLogs set, record a Log entry through LogDal on that same connection. The log uses
 * LogString to show the item's state. Carregar and Listar read rows; with CargaBusca.Completa they
 * replace the referenced product, sale item, sale and deposit with objects loaded by other DAL
 * classes.
 */
using System;
using System.Collections.Generic;
using Lorlaren.Core.Dal.Ado;
using Lorlaren.Core.Dal.Ado.Postgresql;
using Lorlaren.Core.Model;
using Lorlaren.Tools;

#nullable enable

namespace Lorlaren.Core.Dal;

/// <summary>
/// Fornece métodos de acesso, manipulação e controle de tabela de DevolucaoItem no banco de dados.
/// </summary>
public sealed class DevolucaoItemDal : ClasseDal
{
    public const string TabelaOrigem = "Devolução-Item";

    private IDevolucaoItemAdo _IDevolucaoItemAdo;

    /// <summary>
    /// Inicia uma nova instância de um Data Access Layer.
    /// </summary>
    /// <param name="conexao">Conexão a ser utilizada.</param>
    public DevolucaoItemDal(Conexao conexao) : base(conexao)
    {
        // Only AdoPostgreSQL is handled; any other database model makes the constructor throw
        // ArgumentException, so no instance exists without an ADO object.
        if (_Conexao.Configuracao.ModeloDatabase == ModeloDatabase.AdoPostgreSQL)
            _IDevolucaoItemAdo = new DevolucaoItemAdoPg(_Conexao);
        else
            throw new ArgumentException();
    }

    #region Métodos

    /// <summary>
    /// Cadastra um item na devolução.
    /// </summary>
    public void Salvar(DevolucaoItem item)
    {
        // The transaction is started before the prior state is read, so the read, the write and
        // the log go through one transaction; the final Commit runs only when the inherited
        // InTransaction is true.
        _Conexao.StartTransaction();

        DevolucaoItem? itemAtual = null;

        // The stored version is read before Salvar overwrites it, so the log can show [Antes].
        // When Id is 0 or less, logs are off, or no row is found, itemAtual stays null and the log
        // records an insertion.
        if (item.Id > 0 && !_Conexao.DesativarLogs)
            itemAtual = _IDevolucaoItemAdo.Carregar(item.Id);

        _IDevolucaoItemAdo.Salvar(item);

        if (!_Conexao.DesativarLogs)
        {
            string origemDados = "";

            if (itemAtual == null)
                origemDados = $"Inseriu o item Id: {item.Id} na devolução {item.Devolucao.Id}." + Environment.NewLine + LogString(item);
            else
                origemDados = $"Alterou o item Id: {item.Id} na devolução {item.Devolucao.Id}." + Environment.NewLine
                                  + "[Antes]" + Environment.NewLine + LogString(itemAtual) + Environment.NewLine
                                  + "[Depois]" + Environment.NewLine + LogString(item);

            // Codigo holds the return's Id and Codigo2 the item's Id. Both are read after the ADO
            // save.
            var log = new Log
            {
                Origem = TabelaOrigem,
                Operacao = itemAtual == null ? TipoOperacaoLog.Inclusao : TipoOperacaoLog.Alteracao,
                Codigo = item.Devolucao.Id,
                Codigo2 = item.Id,
                Descricao = origemDados
            };

            new LogDal(_Conexao).Salvar(log);
        }

        if (InTransaction)
            _Conexao.Commit();
    }

    /// <summary>
    /// Exclui um item na devolução.
    /// </summary>
    public void Excluir(long id)
    {
        _Conexao.StartTransaction();

        if (!_Conexao.DesativarLogs)
        {
            // The row is loaded before the delete, because afterwards there would be nothing left
            // to describe in the log.
            DevolucaoItem? itemAtual = _IDevolucaoItemAdo.Carregar(id);

            var log = new Log
            {
                Origem = TabelaOrigem,
                Operacao = TipoOperacaoLog.Exclusao,
                Codigo = itemAtual!.Devolucao.Id,
                Codigo2 = id,
                Descricao = $"Alterou o item Id {itemAtual!.Id} na devolução {itemAtual.Devolucao.Id}." + Environment.NewLine
                                  + "[Antes]" + Environment.NewLine + LogString(itemAtual)
            };

            new LogDal(_Conexao).Salvar(log);
        }

        // The delete runs whether or not logging is enabled.
        _IDevolucaoItemAdo.Excluir(id);

        if (InTransaction)
            _Conexao.Commit();
    }

    /// <summary>
    /// Carrega um objeto do tipo DevolucaoItem com todos os campos preenchidos de acordo com o ID informado.
    /// </summary>
    public DevolucaoItem? Carregar(long id, CargaBusca carga = CargaBusca.Completa)
    {
        var item = _IDevolucaoItemAdo.Carregar(id);

        if (item != null && carga == CargaBusca.Completa)
        {
            // Each nested reference is replaced by a CargaBusca.Simples load.
            item.Produto = new ProdutoDal(_Conexao).Carregar(item.Produto.Id, CargaBusca.Simples)!;
            item.VendaItem = new VendaItemDal(_Conexao).Carregar(item.VendaItem.Id, CargaBusca.Simples)!;
            // This line depends on the one above. It takes IdEmpresa and Id from the VendaItem
            // just loaded, so the sale item must be loaded first.
            item.VendaItem.Venda = new VendaDal(_Conexao).Carregar(item.VendaItem.Venda.IdEmpresa, item.VendaItem.Venda.Id, CargaBusca.Simples)!;
            // The sale item's product is set to the object loaded at 297, so both references point
            // to one instance.
            item.VendaItem.Produto = item.Produto; // Atribui para que não haja inconsistência

            // Deposito is optional and is reloaded only when the item has one.
            if (item.Deposito != null)
                item.Deposito = new DepositoDal(_Conexao).Carregar(item.Deposito.Id)!;
        }

        return item;
    }

    /// <summary>
    /// Lista os itens da devolução informados.
    /// </summary>
    public List<DevolucaoItem> Listar(Devolucao? devolucao = null, Empresa? empresa = null, Venda? venda = null,
        VendaItem? vendaItem = null, Pessoa? comissionado = null, Produto? produto = null, string? lote = null,
        Deposito? deposito = null, CargaBusca carga = CargaBusca.Grade)
    {
        // All filters and the carga level go to the ADO query unchanged.
        var itens = _IDevolucaoItemAdo.Listar(devolucao, empresa, venda, vendaItem, comissionado, produto, lote, deposito, carga);

        if (carga == CargaBusca.Completa)
        {
            // Full loading issues three or four separate lookups per item, so the cost grows with
            // the list size.
            foreach (var item in itens)
            {
                item.Produto = new ProdutoDal(_Conexao).Carregar(item.Produto.Id, CargaBusca.Simples)!;
                item.VendaItem = new VendaItemDal(_Conexao).Carregar(item.VendaItem.Id, CargaBusca.Simples)!;
                item.VendaItem.Venda = new VendaDal(_Conexao).Carregar(item.VendaItem.Venda.IdEmpresa, item.VendaItem.Venda.Id, CargaBusca.Simples)!;
                item.VendaItem.Produto = item.Produto; // Atribui para que não haja inconsistência

                if (item.Deposito != null)
                    item.Deposito = new DepositoDal(_Conexao).Carregar(item.Deposito.Id)!;
            }
        }

        return itens;
    }

    /// <summary>
    /// Obtém o valor formatado para ser utilizado na geração de logs de alterações na tabela.
    /// </summary>
    private string LogString(DevolucaoItem item)
    {
        // Quantity uses N4 and the money values use C2, both formatted with the current culture.
        // Depósito prints empty when the item has no deposit.
        return $"Tipo: {item.Tipo.GetEnumDescription()} Venda-Item: {item.VendaItem.Id} Produto: {item.Produto.Id} Lote: {item.Lote} Depósito: {item.Deposito?.Id} " +
               $"Quantidade: {item.Quantidade:N4} Valor Unitário: {item.ValorUnitario:C2} Total:{item.Total:C2}";
    }

    #endregion Métodos
}
