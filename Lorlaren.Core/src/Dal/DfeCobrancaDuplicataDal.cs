using System;
using System.Collections.Generic;
using Lorlaren.Core.Dal.Ado;
using Lorlaren.Core.Dal.Ado.Postgresql;
using Lorlaren.Core.Model;

#nullable enable

namespace Lorlaren.Core.Dal;

/// <summary>
/// Fornece métodos de acesso, manipulação e controle de tabela de DfeCobrancaDuplicata no banco de dados.
/// </summary>
public sealed class DfeCobrancaDuplicataDal : ClasseDal
{
    /// <summary>
    /// Stored as Origem on every log entry this class writes. Changing it separates new entries
    /// from earlier ones.
    /// </summary>
    public const string TabelaOrigem = "DFe Cobrança Duplicata";

    private IDfeCobrancaDuplicataAdo _IDfeCobrancaDuplicataAdo;

    /// <summary>
    /// Inicia uma nova instância de um Data Access Layer.
    /// </summary>
    /// <param name="conexao">Conexão a ser utilizada.</param>
    public DfeCobrancaDuplicataDal(Conexao conexao) : base(conexao)
    {
        // Only the PostgreSQL model has an ADO implementation. Other models fail at construction.
        if (_Conexao.Configuracao.ModeloDatabase == ModeloDatabase.AdoPostgreSQL)
            _IDfeCobrancaDuplicataAdo = new DfeCobrancaDuplicataAdoPg(_Conexao);
        else
            throw new NotImplementedException();
    }

    #region Métodos

    /// <summary>
    /// Cadastra os dados de uma duplicata na DFe.
    /// </summary>
    public void Salvar(DfeCobrancaDuplicata duplicata)
    {
        // Started before the snapshot is read, so the snapshot, the save and the log entry share
        // one transaction.
        _Conexao.StartTransaction();

        DfeCobrancaDuplicata? duplicataAtual = null;

        // Read before the save overwrites the row. An Id of 0 or less counts as new, and an Id
        // whose row is gone is also logged as an insertion.
        if (duplicata.Id > 0 && !_Conexao.DesativarLogs)
            duplicataAtual = _IDfeCobrancaDuplicataAdo.Carregar(duplicata.Id);

        _IDfeCobrancaDuplicataAdo.Salvar(duplicata);

        if (!_Conexao.DesativarLogs)
        {
            string origemDados = "";

            if (duplicataAtual == null)
                origemDados =
                    $"Inseriu a duplicata ID {duplicata.Id}.{Environment.NewLine}{LogString(duplicata)}";
            else
                origemDados = $"Alterou a duplicata ID {duplicataAtual.Id}.{Environment.NewLine}"
                              + "[Antes]" + Environment.NewLine + LogString(duplicataAtual) + Environment.NewLine
                              + "[Depois]" + Environment.NewLine + LogString(duplicata);

            // Codigo holds the duplicate's own Id, not the DFe's. The DFe Id only appears in the
            // description.
            var log = new Log
            {
                Origem = TabelaOrigem,
                Operacao = duplicataAtual == null ? TipoOperacaoLog.Inclusao : TipoOperacaoLog.Alteracao,
                Codigo = duplicata.Id,
                Descricao = origemDados
            };
            new LogDal(_Conexao).Salvar(log);
        }

        if (InTransaction)
            _Conexao.Commit();
    }

    /// <summary>
    /// Exclui os dados de uma duplicata na DFe.
    /// </summary>
    public void Excluir(long id)
    {
        _Conexao.StartTransaction();

        if (!_Conexao.DesativarLogs)
        {
            // Read before the delete so the removed values can be logged. The row is only read
            // when logs are enabled.
            DfeCobrancaDuplicata duplicata = _IDfeCobrancaDuplicataAdo.Carregar(id)!;

            if (duplicata != null)
            {
                var log = new Log
                {
                    Origem = TabelaOrigem,
                    Operacao = TipoOperacaoLog.Exclusao,
                    Codigo = duplicata.Id,
                    Descricao =
                        $"Excluiu a duplicata Id: {duplicata.Id})" + "[Antes]" + Environment.NewLine +
                        LogString(duplicata)
                };
                new LogDal(_Conexao).Salvar(log);
            }
        }

        _IDfeCobrancaDuplicataAdo.Excluir(id);

        if (InTransaction)
            _Conexao.Commit();
    }

    /// <summary>
    /// Carrega um objeto do tipo DfeCobrancaDuplicata com todos os campos preenchidos de acordo com o ID informado.
    /// </summary>
    public DfeCobrancaDuplicata? Carregar(long id)
    {
        return _IDfeCobrancaDuplicataAdo.Carregar(id);
    }

    /// <summary>
    /// Carrega uma lista de objetos do tipo DfeCobrancaDuplicata de acordo com os dados informados.
    /// </summary>
    public List<DfeCobrancaDuplicata> Listar(DfeCobranca dfe)
    {
        return _IDfeCobrancaDuplicataAdo.Listar(dfe);
    }

    /// <summary>
    /// Retorna string formatada com os atributos de um objeto DfeCobrancaDuplicata.
    /// </summary>
    private string LogString(DfeCobrancaDuplicata duplicata)
    {
        // Vencimento prints a two-digit day and month and a four-digit year. The "/" in the
        // pattern is replaced by the current culture's date separator. Valor uses C2 in the
        // current culture.
        return $"Id: {duplicata.Id} DFe: {duplicata.Dfe.Id} Número Duplicata: {duplicata.NumeroDuplicata}" +
               $"Vencimento: {duplicata.Vencimento.ToString("dd/MM/yyyy")} Valor: {duplicata.Valor:C2}";
    }

    #endregion Métodos
}
