using System;
using Lorlaren.Core.Dal.Ado;
using Lorlaren.Core.Dal.Ado.Postgresql;
using Lorlaren.Core.Model;

#nullable enable

namespace Lorlaren.Core.Dal;

/// <summary>
/// Fornece métodos de acesso, manipulação e controle de tabela de DfeCobranca no banco de dados.
/// </summary>
public sealed class DfeCobrancaDal : ClasseDal
{
    /// <summary>
    /// Stored as Origem on every log entry this class writes. Changing it separates new entries
    /// from earlier ones.
    /// </summary>
    public const string TabelaOrigem = "DFe Cobrança";

    private IDfeCobrancaAdo _IDfeCobrancaAdo;

    /// <summary>
    /// Inicia uma nova instância de um Data Access Layer.
    /// </summary>
    /// <param name="conexao">Conexão a ser utilizada.</param>
    public DfeCobrancaDal(Conexao conexao) : base(conexao)
    {
        // Only the PostgreSQL model has an ADO implementation. Other models fail at construction.
        if (_Conexao.Configuracao.ModeloDatabase == ModeloDatabase.AdoPostgreSQL)
            _IDfeCobrancaAdo = new DfeCobrancaAdoPg(_Conexao);
        else
            throw new NotImplementedException();
    }

    #region Métodos

    /// <summary>
    /// Cadastra os dados de cobrança em uma Dfe.
    /// </summary>
    public void Salvar(DfeCobranca cobranca)
    {
        // Started before the snapshot is read, so the snapshot, the save and the log entry share
        // one transaction.
        _Conexao.StartTransaction();

        DfeCobranca? cobrancaAtual = null;

        // Billing data is keyed by its DFe, so the snapshot is loaded by DFe. A DFe Id of 0 or
        // less counts as new, and the read must happen before the save overwrites the row.
        if (cobranca.Dfe.Id > 0 && !_Conexao.DesativarLogs)
            cobrancaAtual = _IDfeCobrancaAdo.Carregar(cobranca.Dfe);

        _IDfeCobrancaAdo.Salvar(cobranca);

        if (!_Conexao.DesativarLogs)
        {
            string origemDados = "";

            if (cobrancaAtual == null)
                origemDados =
                    $"Inseriu a cobrança no DFe Id: {cobranca.Dfe.Id}.{Environment.NewLine}{LogString(cobranca)}";
            else
                origemDados = $"Alterou a cobrança no DFe Id: {cobrancaAtual.Dfe.Id}.{Environment.NewLine}"
                              + "[Antes]" + Environment.NewLine + LogString(cobrancaAtual) + Environment.NewLine
                              + "[Depois]" + Environment.NewLine + LogString(cobranca);

            // Codigo holds the DFe's Id, since the billing record has no Id of its own here.
            var log = new Log
            {
                Origem = TabelaOrigem,
                Operacao = cobrancaAtual == null ? TipoOperacaoLog.Inclusao : TipoOperacaoLog.Alteracao,
                Codigo = cobranca.Dfe.Id,
                Descricao = origemDados
            };
            new LogDal(_Conexao).Salvar(log);
        }

        if (InTransaction)
            _Conexao.Commit();
    }

    /// <summary>
    /// Exclui os dados de uma cobrança em uma Dfe.
    /// </summary>
    public void Excluir(Dfe dfe)
    {
        _Conexao.StartTransaction();

        if (!_Conexao.DesativarLogs)
        {
            // Read before the delete so the removed values can be logged. The row is only read
            // when logs are enabled.
            DfeCobranca cobranca = _IDfeCobrancaAdo.Carregar(dfe)!;

            if (cobranca != null)
            {
                var log = new Log
                {
                    Origem = TabelaOrigem,
                    Operacao = TipoOperacaoLog.Exclusao,
                    Codigo = cobranca.Dfe.Id,
                    Descricao = $"Excluiu a cobrança no DFe Id: {cobranca.Dfe.Id})" + "[Antes]" + Environment.NewLine +
                                LogString(cobranca)
                };
                new LogDal(_Conexao).Salvar(log);
            }
        }

        _IDfeCobrancaAdo.Excluir(dfe);

        if (InTransaction)
            _Conexao.Commit();
    }

    /// <summary>
    /// Carrega um objeto do tipo DfeCobranca com todos os campos preenchidos de acordo com o ID informado.
    /// </summary>
    public DfeCobranca? Carregar(Dfe dfe, CargaBusca carga = CargaBusca.Completa)
    {
        DfeCobranca? cobranca = _IDfeCobrancaAdo.Carregar(dfe);

        // Duplicatas are refilled only when the ADO left them non-null. A null list stays null and
        // costs no query.
        if (cobranca != null && carga == CargaBusca.Completa && cobranca.Duplicatas != null)
            cobranca.Duplicatas = new DfeCobrancaDuplicataDal(_Conexao).Listar(cobranca);

        return cobranca;
    }

    /// <summary>
    /// Retorna string formatada com os atributos de um objeto DfeCobranca.
    /// </summary>
    private string LogString(DfeCobranca cobranca)
    {
        // Values use C2 in the current culture. Under en-US, 1234.5 prints "$1,234.50".
        return $"Número Fatura: {cobranca.NumeroFatura} Valor Original: {cobranca.ValorOriginal:C2} " +
               $"Desconto: {cobranca.ValorDesconto:C2} Valor Líquido: {cobranca.ValorLiquido:C2}";
    }

    #endregion Métodos
}
