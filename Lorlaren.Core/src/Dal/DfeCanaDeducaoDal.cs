using System;
using System.Collections.Generic;
using Lorlaren.Core.Dal.Ado;
using Lorlaren.Core.Dal.Ado.Postgresql;
using Lorlaren.Core.Model;

#nullable enable

namespace Lorlaren.Core.Dal;

/// <summary>
/// Fornece métodos de acesso, manipulação e controle de tabela de DfeDeducao no banco de dados.
/// </summary>
public sealed class DfeCanaDeducaoDal : ClasseDal
{
    /// <summary>
    /// Stored as Origem on every log entry this class writes. Changing it separates new entries
    /// from earlier ones.
    /// </summary>
    public const string TabelaOrigem = "DFe Cana Dedução";

    private IDfeCanaDeducaoAdo _IDfeCanaDeducaoAdo;

    /// <summary>
    /// Inicia uma nova instância de um Data Access Layer.
    /// </summary>
    /// <param name="conexao">Conexão a ser utilizada.</param>
    public DfeCanaDeducaoDal(Conexao conexao) : base(conexao)
    {
        // Only the PostgreSQL model has an ADO implementation. Other models fail at construction.
        if (_Conexao.Configuracao.ModeloDatabase == ModeloDatabase.AdoPostgreSQL)
            _IDfeCanaDeducaoAdo = new DfeCanaDeducaoAdoPg(_Conexao);
        else
            throw new NotImplementedException();
    }

    #region Métodos

    /// <summary>
    /// Cadastra os dados de uma dedução na DFe de cana.
    /// </summary>
    public void Salvar(DfeCanaDeducao deducao)
    {
        // Started before the snapshot is read, so the snapshot, the save and the log entry share
        // one transaction.
        _Conexao.StartTransaction();

        DfeCanaDeducao? deducaoAtual = null;

        // Read before the save overwrites the row. An Id of 0 or less counts as new, and an Id
        // whose row is gone is also logged as an insertion.
        if (deducao.Id > 0 && !_Conexao.DesativarLogs)
            deducaoAtual = _IDfeCanaDeducaoAdo.Carregar(deducao.Id);

        _IDfeCanaDeducaoAdo.Salvar(deducao);

        if (!_Conexao.DesativarLogs)
        {
            string origemDados = "";

            if (deducaoAtual == null)
                origemDados = $"Inseriu a dedução Id: {deducao.Id}.{Environment.NewLine}{LogString(deducao)}";
            else
                origemDados = $"Alterou o dedução Id: {deducaoAtual.Id}.{Environment.NewLine}"
                              + "[Antes]" + Environment.NewLine + LogString(deducaoAtual) + Environment.NewLine
                              + "[Depois]" + Environment.NewLine + LogString(deducao);

            // Codigo holds the deduction's own Id, not the DFe's. The DFe Id only appears in the
            // description.
            var log = new Log
            {
                Origem = TabelaOrigem,
                Operacao = deducaoAtual == null ? TipoOperacaoLog.Inclusao : TipoOperacaoLog.Alteracao,
                Codigo = deducao.Id,
                Descricao = origemDados
            };
            new LogDal(_Conexao).Salvar(log);
        }

        if (InTransaction)
            _Conexao.Commit();
    }

    /// <summary>
    /// Exclui os dados de uma dedução na DFe de cana.
    /// </summary>
    public void Excluir(long id)
    {
        _Conexao.StartTransaction();

        if (!_Conexao.DesativarLogs)
        {
            // Read before the delete so the removed values can be logged. The row is only read
            // when logs are enabled.
            DfeCanaDeducao item = _IDfeCanaDeducaoAdo.Carregar(id)!;

            if (item != null)
            {
                var log = new Log
                {
                    Origem = TabelaOrigem,
                    Operacao = TipoOperacaoLog.Exclusao,
                    Codigo = item.Id,
                    Descricao =
                        $"Excluiu a dedução Id: {item.Id})" + "[Antes]" + Environment.NewLine + LogString(item)
                };
                new LogDal(_Conexao).Salvar(log);
            }
        }

        _IDfeCanaDeducaoAdo.Excluir(id);

        if (InTransaction)
            _Conexao.Commit();
    }

    /// <summary>
    /// Carrega um objeto do tipo DfeCanaDeducao com todos os campos preenchidos de acordo com o ID informado.
    /// </summary>
    public DfeCanaDeducao? Carregar(long id)
    {
        return _IDfeCanaDeducaoAdo.Carregar(id);
    }

    /// <summary>
    /// Carrega uma lista de objetos do tipo DfeCanaDeducao de acordo com os dados informados.
    /// </summary>
    public List<DfeCanaDeducao> Listar(DfeCana cana)
    {
        return _IDfeCanaDeducaoAdo.Listar(cana);
    }

    /// <summary>
    /// Retorna string formatada com os atributos de um objeto DfeCanaDeducao.
    /// </summary>
    private string LogString(DfeCanaDeducao deducao)
    {
        // All values use C2 in the current culture. Under en-US, 1234.5 prints "$1,234.50".
        return $"Id: {deducao.Id} DFe: {deducao.Dfe.Id} Descrição: {deducao.Descricao} Valor: {deducao.ValorDeducao:C2}" +
               $"Valor Fornecimento: {deducao.ValorFornecimentos:C2} Total: {deducao.ValorTotalDeducao:C2} Valor Liquido Fornecimento: {deducao.ValorLiquidoFornecimento:C2}";
    }

    #endregion Métodos
}
