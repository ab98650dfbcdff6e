/*
 * Audited data access for NaturezaOperacao, built the same way as the other Dals. A PostgreSQL Ado
 * is chosen from the configured database model. Writes are wrapped by StartTransaction and a
 * conditional Commit, and a Log entry goes through LogDal unless the connection disables logs.
 * Listar filters by an optional EntradaSaida value and a name, both forwarded unchanged to the
 * Ado.
 */
using Lorlaren.Core.Model;
using Lorlaren.Tools;

using System;
using System.Collections.Generic;

namespace Lorlaren.Core.Dal
{
    public sealed class NaturezaOperacaoDal : ClasseDal
    {
        public const string TabelaOrigem = "Natureza da Operação";
        Dal.Ado.INaturezaOperacaoAdo _INaturezaOperacaoAdo;

        public NaturezaOperacaoDal(Conexao conexao) : base(conexao)
        {
            // Any database model other than AdoPostgreSQL throws from the constructor.
            if (_Conexao.Configuracao.ModeloDatabase == ModeloDatabase.AdoPostgreSQL)
                _INaturezaOperacaoAdo = new Ado.Postgresql.NaturezaOperacaoAdoPg(_Conexao);
            else
                throw new NotImplementedException();
        }

        public void Salvar(NaturezaOperacao natureza)
        {
            _Conexao.StartTransaction();
            NaturezaOperacao naturezaAntigo = null;

            // The prior row is read only for a positive Id with logs on. Its absence is what makes
            // the entry an Inclusao rather than an Alteracao.
            if (natureza.Id > 0 && !_Conexao.DesativarLogs)
                naturezaAntigo = _INaturezaOperacaoAdo.Carregar(natureza.Id);

            _INaturezaOperacaoAdo.Salvar(natureza);

            if (!_Conexao.DesativarLogs)
            {
                string descricao = string.Empty;
                // The insert text puts a period after the Id before the newline. The update text
                // writes the before and after summaries under the [Antes] and [Depois] headers.
                if (naturezaAntigo == null) descricao = $"Inseriu a natureza ID: {natureza.Id}.{Environment.NewLine}{LogString(natureza)}";
                else descricao = string.Format("Alterou a natureza ID:{0}{1}", naturezaAntigo.Id, Environment.NewLine) + "[Antes]" + Environment.NewLine + LogString(naturezaAntigo) + Environment.NewLine + "[Depois]" + Environment.NewLine + LogString(natureza);

                var log = new Log()
                {
                    Origem = TabelaOrigem,
                    Operacao = naturezaAntigo == null ? TipoOperacaoLog.Inclusao : TipoOperacaoLog.Alteracao,
                    Codigo = natureza.Id,
                    Descricao = descricao
                };
                new LogDal(_Conexao).Salvar(log);
            }


            if (InTransaction) _Conexao.Commit();
        }

        /// <summary>
        /// The log is written before the delete, while the row can still be loaded. With logs on,
        /// an unknown id writes no log entry, but the delete still runs.
        /// </summary>
        public void Excluir(int id)
        {
            _Conexao.StartTransaction();

            if (!_Conexao.DesativarLogs)
            {
                NaturezaOperacao naturezaAntigo = _INaturezaOperacaoAdo.Carregar(id);
                if (naturezaAntigo != null)
                {
                    var log = new Log
                    {
                        Origem = TabelaOrigem,
                        Operacao = TipoOperacaoLog.Exclusao,
                        Codigo = naturezaAntigo.Id,
                        Descricao = string.Format("Excluiu a natureza Id: {0}", naturezaAntigo.Id) + "[Antes]" + Environment.NewLine + LogString(naturezaAntigo)
                    };
                    new LogDal(_Conexao).Salvar(log);
                }
            }


            _INaturezaOperacaoAdo.Excluir(id);

            if (InTransaction) _Conexao.Commit();
        }

        public NaturezaOperacao Carregar(int id)
        {
            // Returns whatever the Ado gives, with no further loading.
            return _INaturezaOperacaoAdo.Carregar(id);
        }

        public List<NaturezaOperacao> Listar(EntradaSaida? operacao, string nome)
        {
            return _INaturezaOperacaoAdo.Listar(operacao, nome);
        }

        /// <summary>
        /// Summary of the name, the EntradaSaida description and the stock-entry flag; for example,
        /// Nome X with IgnorarEntradaEstoque false gives "Nome: X Tipo: &lt;description&gt; Ignorar
        /// entrada de estoque: False".
        /// </summary>
        string LogString(NaturezaOperacao natureza)
        {
            return "Nome: " + natureza.Nome +
                   " Tipo: " + natureza.EntradaSaida.GetEnumDescription() +
                   string.Format(" Ignorar entrada de estoque: {0}", natureza.IgnorarEntradaEstoque);
        }
    }
}
