using System;
using Lorlaren.Core.Dal.Ado;
using Lorlaren.Core.Dal.Ado.Postgresql;
using Lorlaren.Core.Model;

#nullable enable

namespace Lorlaren.Core.Dal;

/// <summary>
/// Fornece métodos de acesso, manipulação e controle de tabela de DfeCana no banco de dados.
/// </summary>
public sealed class DfeCanaDal : ClasseDal
{
    #region Atributos

    /// <summary>
    /// Stored as Origem on every log entry this class writes. Changing it separates new entries
    /// from earlier ones.
    /// </summary>
    public const string TabelaOrigem = "Dfe Cana";

    private IDfeCanaAdo _IDfeCanaAdo;

    #endregion Atributos

    /// <summary>
    /// Inicia uma nova instância de um Data Access Layer.
    /// </summary>
    /// <param name="conexao">Conexão a ser utilizada.</param>
    public DfeCanaDal(Conexao conexao) : base(conexao)
    {
        // Only the PostgreSQL model has an ADO implementation. Other models fail at construction.
        if (_Conexao.Configuracao.ModeloDatabase == ModeloDatabase.AdoPostgreSQL)
            _IDfeCanaAdo = new DfeCanaAdoPg(_Conexao);
        else
            throw new NotImplementedException();
    }

    #region Métodos

    /// <summary>
    /// Cadastra os dados de uma cana em uma Dfe.
    /// </summary>
    public void Salvar(DfeCana cana)
    {
        // Cana data is keyed by its DFe, so the snapshot is looked up by the DFe rather than by an
        // Id of its own. A DFe Id of 0 or less counts as new.
        DfeCana? canaAtual = null;

        if (cana.Dfe.Id > 0 && !_Conexao.DesativarLogs)
            canaAtual = _IDfeCanaAdo.Carregar(cana.Dfe);

        _Conexao.StartTransaction();

        _IDfeCanaAdo.Salvar(cana);

        if (!_Conexao.DesativarLogs)
        {
            string origemDados = "";

            if (canaAtual == null)
                origemDados = $"Inseriu cana na DFe Id: {cana.Dfe.Id}{Environment.NewLine}{LogString(cana)}";
            else
                origemDados = $"Alterou cana na DFe Id: {canaAtual.Dfe.Id}{Environment.NewLine}"
                              + "[Antes]" + Environment.NewLine + LogString(canaAtual) + Environment.NewLine
                              + "[Depois]" + Environment.NewLine + LogString(cana);

            var log = new Log
            {
                Origem = TabelaOrigem,
                Operacao = canaAtual == null ? TipoOperacaoLog.Inclusao : TipoOperacaoLog.Alteracao,
                Codigo = cana.Dfe.Id,
                Descricao = origemDados
            };
            new LogDal(_Conexao).Salvar(log);
        }

        if (InTransaction)
            _Conexao.Commit();
    }

    /// <summary>
    /// Exclui os dados de uma cana em uma Dfe.
    /// </summary>
    public void Excluir(Dfe dfe)
    {
        _Conexao.StartTransaction();

        // Uses this class's Carregar with Completa, so the daily supplies and deductions are
        // loaded too. When no cana exists no log is written, but the delete still runs.
        DfeCana? cana = Carregar(dfe);

        if (cana != null && !_Conexao.DesativarLogs)
        {
            var log = new Log
            {
                Origem = TabelaOrigem,
                Operacao = TipoOperacaoLog.Exclusao,
                Codigo = cana.Dfe.Id,
                Descricao = $"Excluiu cana da DFe Id: {cana.Dfe.Id}{Environment.NewLine}"
                                  + "[Antes]" + Environment.NewLine + LogString(cana)
            };
            new LogDal(_Conexao).Salvar(log);
        }

        _IDfeCanaAdo.Excluir(dfe);

        if (InTransaction)
            _Conexao.Commit();
    }

    /// <summary>
    /// Carrega um objeto do tipo DfeCana com todos os campos preenchidos de acordo com os dados informados.
    /// </summary>
    public DfeCana? Carregar(Dfe dfe, CargaBusca carga = CargaBusca.Completa)
    {
        DfeCana? cana = _IDfeCanaAdo.Carregar(dfe);

        if (cana != null && carga == CargaBusca.Completa)
        {
            // Only lists the ADO left non-null are refilled from their own tables. A null list
            // stays null and costs no query.
            if (cana.FornecimentoDiario != null)
                cana.FornecimentoDiario = new DfeCanaFornecimentoDiarioDal(_Conexao).Listar(cana);

            if (cana.Deducoes != null)
                cana.Deducoes = new DfeCanaDeducaoDal(_Conexao).Listar(cana);
        }

        return cana;
    }

    /// <summary>
    /// Retorna string formatada com os atributos de um objeto DfeCana.
    /// </summary>
    private string LogString(DfeCana cana)
    {
        return $"Safra: {cana.Safra} Referência Mês/Ano: {cana.ReferenciaMesAno} " +
               $"Fornecimento Diário: {cana.FornecimentoDiario} Deduções: {cana.Deducoes}";
    }

    #endregion Métodos
}
