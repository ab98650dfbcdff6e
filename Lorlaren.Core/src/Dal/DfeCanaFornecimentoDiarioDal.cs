using System;
using System.Collections.Generic;
using Lorlaren.Core.Dal.Ado;
using Lorlaren.Core.Dal.Ado.Postgresql;
using Lorlaren.Core.Model;
using Lorlaren.Tools;

#nullable enable

namespace Lorlaren.Core.Dal;

/// <summary>
/// Fornece métodos de acesso, manipulação e controle de tabela de DfeCanaFornecimentoDiario no banco de dados.
/// </summary>
public sealed class DfeCanaFornecimentoDiarioDal : ClasseDal
{
    /// <summary>
    /// Stored as Origem on every log entry this class writes. Changing it separates new entries
    /// from earlier ones.
    /// </summary>
    public const string TabelaOrigem = "DFeCana Fornecimento Diário";

    private IDfeCanaFornecimentoDiarioAdo _IDfeCanaFornecimentoDiarioAdo;

    /// <summary>
    /// Inicia uma nova instância de um Data Access Layer.
    /// </summary>
    /// <param name="conexao">Conexão a ser utilizada.</param>
    public DfeCanaFornecimentoDiarioDal(Conexao conexao) : base(conexao)
    {
        // Only the PostgreSQL model has an ADO implementation. Other models fail at construction.
        if (_Conexao.Configuracao.ModeloDatabase == ModeloDatabase.AdoPostgreSQL)
            _IDfeCanaFornecimentoDiarioAdo = new DfeCanaFornecimentoDiarioAdoPg(_Conexao);
        else
            throw new NotImplementedException();
    }

    #region Métodos

    /// <summary>
    /// Cadastra os dados de um fornecimento diário de cana em uma Dfe.
    /// </summary>
    public void Salvar(DfeCanaFornecimentoDiario fornecimento)
    {
        // Started before the snapshot is read, so the snapshot, the save and the log entry share
        // one transaction.
        _Conexao.StartTransaction();

        DfeCanaFornecimentoDiario? fornecimentoAtual = null;

        // A daily supply has no Id of its own. It is identified by the DFe's cana data plus Dia,
        // so the DFe Id gates the lookup and Dia picks the row. It must be read before the save
        // overwrites it.
        if (fornecimento.Dfe.Id > 0 && !_Conexao.DesativarLogs)
            fornecimentoAtual = _IDfeCanaFornecimentoDiarioAdo.Carregar(fornecimento.Dfe.DadosCana, fornecimento.Dia);

        _IDfeCanaFornecimentoDiarioAdo.Salvar(fornecimento);

        if (!_Conexao.DesativarLogs)
        {
            string origemDados = "";

            if (fornecimentoAtual == null)
                origemDados =
                    $"Inseriu o fornecimento no DFe Id: {fornecimento.Dfe.Id}.{Environment.NewLine}{LogString(fornecimento)}";
            else
                origemDados = $"Alterou o fornecimento no DFe Id: {fornecimentoAtual.Dfe.Id}.{Environment.NewLine}"
                              + "[Antes]" + Environment.NewLine + LogString(fornecimentoAtual) +
                              Environment.NewLine
                              + "[Depois]" + Environment.NewLine + LogString(fornecimento);

            // Codigo holds the DFe's Id, so entries for different days of one DFe share the same
            // Codigo. The day only appears in the description.
            var log = new Log
            {
                Origem = TabelaOrigem,
                Operacao = (fornecimentoAtual == null ? TipoOperacaoLog.Inclusao : TipoOperacaoLog.Alteracao),
                Codigo = fornecimento.Dfe.Id,
                Descricao = origemDados
            };
            new LogDal(_Conexao).Salvar(log);
        }

        if (InTransaction)
            _Conexao.Commit();
    }

    /// <summary>
    /// Exclui os dados de um fornecimento diário de cana em uma Dfe.
    /// </summary>
    public void Excluir(Dfe dfe, int dia)
    {
        _Conexao.StartTransaction();

        if (!_Conexao.DesativarLogs)
        {
            // Uses the same key as the save: the DFe's cana data plus Dia. Read before the delete
            // so the removed values can be logged.
            DfeCanaFornecimentoDiario fornecimento = _IDfeCanaFornecimentoDiarioAdo.Carregar(dfe.DadosCana, dia)!;

            if (fornecimento != null)
            {
                var log = new Log
                {
                    Origem = TabelaOrigem,
                    Operacao = TipoOperacaoLog.Exclusao,
                    Codigo = fornecimento.Dfe.Id,
                    Descricao =
                        $"Excluiu o fornecimento no DFe Id: {fornecimento.Dfe.Id})" + "[Antes]" + Environment.NewLine +
                        LogString(fornecimento)
                };
                new LogDal(_Conexao).Salvar(log);
            }
        }

        _IDfeCanaFornecimentoDiarioAdo.Excluir(dfe, dia);

        if (InTransaction)
            _Conexao.Commit();
    }


    /// <summary>
    /// Carrega um objeto do tipo DfeCanaFornecimentoDiario com todos os campos preenchidos de acordo com o ID informado.
    /// </summary>
    public DfeCanaFornecimentoDiario? Carregar(DfeCana dfe, int dia)
    {
        // Takes the cana data rather than the DFe itself. Callers holding a Dfe pass its
        // DadosCana.
        return _IDfeCanaFornecimentoDiarioAdo.Carregar(dfe, dia);
    }

    /// <summary>
    /// Carrega uma lista de objetos do tipo DfeCanaFornecimentoDiario de acordo com os dados informados.
    /// </summary>
    public List<DfeCanaFornecimentoDiario> Listar(DfeCana dfe)
    {
        return _IDfeCanaFornecimentoDiarioAdo.Listar(dfe);
    }

    /// <summary>
    /// Retorna string formatada com os atributos de um objeto DfeCanaFornecimentoDiario.
    /// </summary>
    private string LogString(DfeCanaFornecimentoDiario fornecimento)
    {
        // Quantities use N4 in the current culture. Under en-US, 12.3 prints "12.3000".
        return $"Dia: {fornecimento.Dia} Quantidade: {fornecimento.Quantidade:N4} Quantidade Total Mês: {fornecimento.QuantidadeTotalMes:N4}" +
               $"Quantidade Total Anterior: {fornecimento.QuantidadeTotalAnterior:N4} Quantidade Total Geral: {fornecimento.QuantidadeTotalGeral:N4}";
    }

    #endregion Métodos
}
