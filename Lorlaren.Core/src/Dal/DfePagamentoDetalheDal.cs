/*
 * Stores the individual payment lines of a DFe payment, keyed by their own Id, and writes audit
 * entries for saves and deletes unless logs are disabled. The constructor binds a PostgreSQL ADO
 * or throws. Salvar and Excluir run a lookup, a write and a log entry inside a transaction on the
 * shared connection, committing only when InTransaction is set. Listar returns the lines of one
 * payment; DfePagamentoDal.Carregar calls it to fill Detalhes.
 */
using System;
using System.Collections.Generic;

namespace Lorlaren.Core.Dal
{
    public sealed class DfePagamentoDetalheDal : ClasseDal
    {
        public const string TabelaOrigem = "DFe Pagamento Detalhe";

        private Dal.Ado.IDfePagamentoDetalheAdo _IDfePagamentoDetalheAdo;

        public DfePagamentoDetalheDal(Conexao conexao) : base(conexao)
        {
            // Any model other than AdoPostgreSQL throws NotImplementedException, so construction
            // fails for an unsupported configuration.
            switch (_Conexao.Configuracao.ModeloDatabase)
            {
                case ModeloDatabase.AdoPostgreSQL:
                    _IDfePagamentoDetalheAdo = new Dal.Ado.Postgresql.DfePagamentoDetalheAdoPg(_Conexao);
                    break;
                default:
                    throw new NotImplementedException();
            }
        }

        public void Salvar(Model.DfePagamentoDetalhe detalhe)
        {
            _Conexao.StartTransaction();

            // The line's own Id decides whether a prior version is read. An Id of 0 or less, or
            // logs switched off, leaves it null, and the entry becomes an Inclusao.
            Model.DfePagamentoDetalhe detalhepagamentoAntigo = null;
            if (detalhe.Id > 0 && !_Conexao.DesativarLogs)
            {
                detalhepagamentoAntigo = _IDfePagamentoDetalheAdo.Carregar(detalhe.Id);
            }

            _IDfePagamentoDetalheAdo.Salvar(detalhe);

            if (!_Conexao.DesativarLogs)
            {
                var descricao = string.Empty;
                // On insert, the entry holds only the new values. On update, it shows the stored
                // version under [Antes] and the incoming one under [Depois].
                if (detalhepagamentoAntigo == null)
                {
                    descricao = $"Inseriu no pagamento o detalhe Id: {detalhe.Id}.{Environment.NewLine}{LogString(detalhe)}";
                }
                else
                {
                    descricao = $"Alterou no pagamento o detalhe Id: {detalhepagamentoAntigo.Id}.{Environment.NewLine}" +
                        $"[Antes]{Environment.NewLine}{LogString(detalhepagamentoAntigo)}{Environment.NewLine}[Depois]{Environment.NewLine}{LogString(detalhe)}";
                }

                var log = new Model.Log()
                {
                    Origem = TabelaOrigem,
                    Operacao = detalhepagamentoAntigo == null ? Model.TipoOperacaoLog.Inclusao : Model.TipoOperacaoLog.Alteracao,
                    Codigo = detalhe.Id,
                    Descricao = descricao
                };
                new LogDal(_Conexao).Salvar(log);
            }

            // The commit is done only when InTransaction is true.
            if (InTransaction)
            {
                _Conexao.Commit();
            }
        }

        public void Excluir(long id)
        {
            _Conexao.StartTransaction();

            // The stored line is loaded before Excluir so its values can be logged. If the Id
            // matches nothing, no entry is written, but the delete is still issued.
            if (!_Conexao.DesativarLogs)
            {
                var detalhepagamentodb = _IDfePagamentoDetalheAdo.Carregar(id);
                if (detalhepagamentodb != null)
                {
                    var log = new Model.Log()
                    {
                        Origem = TabelaOrigem,
                        Operacao = Model.TipoOperacaoLog.Exclusao,
                        Codigo = detalhepagamentodb.Id,
                        Descricao = $"Excluiu no pagamento o detalhe da DFe Id: {detalhepagamentodb.Id})"
                            + $"[Antes]{Environment.NewLine}{LogString(detalhepagamentodb)}",
                    };
                    new LogDal(_Conexao).Salvar(log);
                }
            }

            _IDfePagamentoDetalheAdo.Excluir(id);

            if (InTransaction)
            {
                _Conexao.Commit();
            }
        }

        public Model.DfePagamentoDetalhe Carregar(long id)
        {
            return _IDfePagamentoDetalheAdo.Carregar(id);
        }

        public List<Model.DfePagamentoDetalhe> Listar(Model.DfePagamento pagamento)
        {
            return _IDfePagamentoDetalheAdo.Listar(pagamento);
        }

        /// <summary>
        /// Dfe and DadosCartao are dereferenced without null checks, so both must be set or
        /// building the text throws. Enums go through GetEnumDescription, and ValorPagamento uses
        /// the C2 currency format of the current culture.
        /// </summary>
        private string LogString(Model.DfePagamentoDetalhe detalhe)
        {
            return $"Id: {detalhe.Id} DFe: {detalhe.Dfe.Id} Tipo: {Tools.Funcoes.GetEnumDescription(detalhe.TipoPagamento)} Forma: {Tools.Funcoes.GetEnumDescription(detalhe.FormaPagamento)}"
                + $"Valor: {detalhe.ValorPagamento:C2} Integrado Automação: {detalhe.DadosCartao.IntegradoAutomacao} Cnpj Credenciadora: {detalhe.DadosCartao.CnpjCredenciadora}"
                + $"Bandeira: {Tools.Funcoes.GetEnumDescription(detalhe.DadosCartao.Bandeira)} Código Autorização: {detalhe.DadosCartao.CodigoAutorizacao}";
        }
    }
}
