/*
 * Wraps a PostgreSQL data-access object to load, list, save and delete SPED equivalences, which
 * are keyed by the pair of type and output code, and writes an audit log entry for each save or
 * delete unless the connection has logs disabled. Save and delete open a transaction on the shared
 * connection, read the stored row first so the log can show its prior state, perform the write and
 * then commit. Load and list pass straight through to the data-access object.
 */
namespace Lorlaren.Core.Dal
{
    using System;
    using System.Collections.Generic;
    using Lorlaren.Core.Dal.Ado;
    using Lorlaren.Core.Dal.Ado.Postgresql;
    using Lorlaren.Core.Model;
    using Lorlaren.Tools;

    /// <summary>
    /// Tabela Equivalência
    /// </summary>
    public sealed class TabelaSpedEquivalenciaDal : ClasseDal
    {
        /* A letra "ç" com cedilha tem o código 231. Para digitar este caractere, mantenha pressionada a tecla ALT e digite 231 no teclado numérico. */
        /// <summary>
        /// Origem da Tabela (Sped - Equivalência)
        /// </summary>
        public const string TabelaOrigem = "Sped-Equivalências";

        /// <summary>
        /// Chosen once in the constructor from the connection's configured database model. Every
        /// public method of this class delegates to it.
        /// </summary>
        private readonly ITabelaSpedEquivalenciaAdo _ITabelaSpedEquivalenciaAdo;

        public TabelaSpedEquivalenciaDal(Conexao conexao)
            : base(conexao)
        {
            // Only the AdoPostgreSQL model is supported. Any other model throws ArgumentException,
            // so a misconfigured connection fails when the object is built rather than on first
            // use.
            switch (_Conexao.Configuracao.ModeloDatabase)
            {
                case ModeloDatabase.AdoPostgreSQL:
                    _ITabelaSpedEquivalenciaAdo = new TabelaSpedEquivalenciaAdoPg(_Conexao);
                    break;
                default:
                    throw new ArgumentException();
            }
        }

        /// <summary>
        /// Salva o objeto no banco de dados
        /// </summary>
        /// <param name="equivalencia"></param>
        public void Salvar(TabelaSpedEquivalencia equivalencia)
        {
            // Saving the row and writing its log run on the same connection inside this
            // transaction. Any exception in between skips the commit at the end.
            _Conexao.StartTransaction();

            // The stored row must be read before the save overwrites it. A null result later
            // selects an insert log instead of an update log. The read is skipped entirely when
            // logs are disabled, because only the log uses it.
            TabelaSpedEquivalencia equivalenciaatual = null;
            if (!_Conexao.DesativarLogs)
                equivalenciaatual = _ITabelaSpedEquivalenciaAdo.Carregar(equivalencia.Tipo, equivalencia.Saida);

            _ITabelaSpedEquivalenciaAdo.Salvar(equivalencia);

            if (!_Conexao.DesativarLogs)
            {
                string descricao = String.Empty;
                // A null snapshot means no row existed for this type and output code, so the save
                // counts as an insert.
                if (equivalenciaatual == null)
                    descricao = "Inseriu a equivalência" + Environment.NewLine + LogString(equivalencia);
                else
                    descricao = "Alterou a conversão" + Environment.NewLine +
                                "[Antes]" + Environment.NewLine +
                                LogString(equivalenciaatual) +
                                "[Depois]" + Environment.NewLine +
                                LogString(equivalencia);

                // Codigo holds the enum's integer value and Codigo2 holds the output code, keeping
                // the log searchable by the same composite key. For example, a Saida of 5 gives
                // Codigo2 = 5, and a null Saida stays null.
                Log log = new Log
                {
                    Origem = TabelaOrigem,
                    Operacao = equivalenciaatual == null ? TipoOperacaoLog.Inclusao : TipoOperacaoLog.Alteracao,
                    Codigo = Convert.ToInt32(equivalencia.Tipo),
                    Codigo2 = equivalencia.Saida == null ? (long?)null : equivalencia.Saida.GetValueOrDefault(),
                    Descricao = descricao
                };
                new LogDal(_Conexao).Salvar(log);
            }

            // Commits only when the inherited InTransaction flag is set.
            if (InTransaction)
                _Conexao.Commit();
        }

        /// <summary>
        /// Exclui uma equivalência.
        /// </summary>
        /// <param name="tipo"></param>
        /// <param name="original"></param>
        public void Excluir(SpedEquivalenciaTipo tipo, int? original)
        {
            _Conexao.StartTransaction();

            if (!_Conexao.DesativarLogs)
            {
                // Loaded only so the log can show what was deleted. If no row matches the key, no
                // log is written, but the delete below still runs.
                TabelaSpedEquivalencia equivalencia = _ITabelaSpedEquivalenciaAdo.Carregar(tipo, original);

                if (equivalencia != null)
                {
                    Log log = new Log
                    {
                        Origem = TabelaOrigem,
                        Operacao = TipoOperacaoLog.Exclusao,
                        Codigo = Convert.ToInt32(tipo),
                        Codigo2 = original == null ? (long?)null : original.GetValueOrDefault(),
                        Descricao = "Excluiu a equivalência." + Environment.NewLine + "[Antes]" + LogString(equivalencia)
                    };
                    new LogDal(_Conexao).Salvar(log);
                }
            }

            // Runs after the log is written, regardless of whether logging is enabled or a row was
            // found.
            _ITabelaSpedEquivalenciaAdo.Excluir(tipo, original);

            if (InTransaction)
                _Conexao.Commit();
        }

        /// <summary>
        /// Carrega o objeto do banco de dados
        /// </summary>
        /// <param name="tipo"></param>
        /// <param name="original"></param>
        /// <returns></returns>
        public TabelaSpedEquivalencia Carregar(SpedEquivalenciaTipo tipo, int? original)
        {
            return _ITabelaSpedEquivalenciaAdo.Carregar(tipo, original);
        }

        /// <summary>
        /// Lista os objetos do banco de dados
        /// </summary>
        /// <returns></returns>
        public List<TabelaSpedEquivalencia> Listar()
        {
            return _ITabelaSpedEquivalenciaAdo.Listar();
        }

        /// <summary>
        /// Retorna os dados do objeto convertido para string
        /// </summary>
        /// <param name="equivalencia"></param>
        /// <returns></returns>
        private string LogString(TabelaSpedEquivalencia equivalencia)
        {
            // Builds a readable snapshot for log descriptions. Entradas is joined with commas, so
            // entries 10 and 20 print as "10,20". The type is shown by its enum description rather
            // than its number.
            return $"Tipo: {equivalencia.Tipo.GetEnumDescription()} Saída: {equivalencia.Saida} Entrada(s): {String.Join(",", equivalencia.Entradas)}{Environment.NewLine}" +
                   $"Mensagem falha interna: {equivalencia.MensagemFalhaInterna}{Environment.NewLine}" +
                   $"Mensagem falha interestadual: {equivalencia.MensagemFalhaInterestadual}";
        }
    }
}
