/*
 * Stores the payment group of a DFe, keyed by the DFe, and writes audit entries for saves and
 * deletes unless logs are disabled. Salvar and Excluir open a transaction on the shared
 * connection, read the current record for the audit text, write, and commit only when
 * InTransaction is set. Carregar can also fill Detalhes through DfePagamentoDetalheDal on the same
 * connection, so header and details are read through one connection.
 */
using System;

namespace Lorlaren.Core.Dal
{
    public sealed class DfePagamentoDal : ClasseDal
    {
        public const string TabelaOrigem = "DFe Pagamento";

        private Dal.Ado.IDfePagamentoAdo _IDfePagamentoAdo;

        public DfePagamentoDal(Conexao conexao) : base(conexao)
        {
            // Only AdoPostgreSQL is handled, and other models throw NotImplementedException when
            // the object is built.
            switch (_Conexao.Configuracao.ModeloDatabase)
            {
                case ModeloDatabase.AdoPostgreSQL:
                    _IDfePagamentoAdo = new Dal.Ado.Postgresql.DfePagamentoAdoPg(_Conexao);
                    break;
                default:
                    throw new NotImplementedException();
            }
        }

        public void Salvar(Model.DfePagamento pagamento)
        {
            _Conexao.StartTransaction();

            // The current record is read before the save so an update can be logged with its old
            // values. A Dfe.Id of 0 or less skips the read and logs an Inclusao.
            Model.DfePagamento pagamentoAntigo = null;
            if (pagamento.Dfe.Id > 0 && !_Conexao.DesativarLogs)
            {
                pagamentoAntigo = _IDfePagamentoAdo.Carregar(pagamento.Dfe);
            }

            _IDfePagamentoAdo.Salvar(pagamento);

            if (!_Conexao.DesativarLogs)
            {
                var descricao = string.Empty;
                // A null old record selects insert wording with only new values. Otherwise the
                // description carries [Antes] and [Depois] blocks.
                if (pagamentoAntigo == null)
                {
                    descricao = $"Inseriu o pagamento no DFe Id: {pagamento.Dfe.Id}.{Environment.NewLine}{LogString(pagamento)}";
                }
                else
                {
                    descricao = $"Alterou o pagamento no DFe Id: {pagamentoAntigo.Dfe.Id}.{Environment.NewLine}" +
                        $"[Antes]{Environment.NewLine}{LogString(pagamentoAntigo)}{Environment.NewLine}[Depois]{Environment.NewLine}{LogString(pagamento)}";
                }

                var log = new Model.Log()
                {
                    Origem = TabelaOrigem,
                    Operacao = pagamentoAntigo == null ? Model.TipoOperacaoLog.Inclusao : Model.TipoOperacaoLog.Alteracao,
                    Codigo = pagamento.Dfe.Id,
                    Descricao = descricao
                };
                new LogDal(_Conexao).Salvar(log);
            }

            // The commit happens only when InTransaction is true.
            if (InTransaction)
            {
                _Conexao.Commit();
            }
        }

        public void Excluir(Model.Dfe dfe)
        {
            _Conexao.StartTransaction();

            // The read must come before the delete to capture the [Antes] text. A missing record
            // skips the log, but the delete still runs.
            if (!_Conexao.DesativarLogs)
            {
                var pagamentodb = _IDfePagamentoAdo.Carregar(dfe);
                if (pagamentodb != null)
                {
                    var log = new Model.Log()
                    {
                        Origem = TabelaOrigem,
                        Operacao = Model.TipoOperacaoLog.Exclusao,
                        Codigo = pagamentodb.Dfe.Id,
                        Descricao = $"Excluiu o pagamento do DFe Id: {pagamentodb.Dfe.Id})"
                            + $"[Antes]{Environment.NewLine}{LogString(pagamentodb)}",
                    };
                    new LogDal(_Conexao).Salvar(log);
                }
            }

            _IDfePagamentoAdo.Excluir(dfe);

            if (InTransaction)
            {
                _Conexao.Commit();
            }
        }

        /// <summary>
        /// With the default Completa, a found payment also gets Detalhes loaded from
        /// DfePagamentoDetalheDal. Any other CargaBusca value, or a null result, returns what the
        /// ADO gave with no detail lookup.
        /// </summary>
        public Model.DfePagamento Carregar(Model.Dfe dfe, Model.CargaBusca carga = Model.CargaBusca.Completa)
        {
            var pagamento = _IDfePagamentoAdo.Carregar(dfe);
            if (pagamento != null && carga == Model.CargaBusca.Completa)
            {
                pagamento.Detalhes = new DfePagamentoDetalheDal(_Conexao).Listar(pagamento);
            }
            return pagamento;
        }

        private string LogString(Model.DfePagamento pagamento)
        {
            // Only Troco is recorded, so detail lines do not appear in these audit entries.
            return $"Troco: {pagamento.Troco}";
        }
    }
}
