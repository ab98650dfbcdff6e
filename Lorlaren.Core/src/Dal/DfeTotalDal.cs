/*
 * Stores the totals block of a DFe, keyed by the DFe. It writes audit entries with before/after
 * snapshots of every tax and total figure unless logs are disabled. The constructor picks a
 * PostgreSQL ADO or throws. Salvar reads the stored totals, writes and logs. Excluir logs the
 * stored totals and then deletes. Both open a transaction on the shared connection and commit only
 * when InTransaction is set. Carregar goes straight to the ADO.
 */
using System;

namespace Lorlaren.Core.Dal
{
    public sealed class DfeTotalDal : ClasseDal
    {
        public const string TabelaOrigem = "Dfe Total";

        private Dal.Ado.IDfeTotalAdo _IDfeTotalAdo;

        public DfeTotalDal(Conexao conexao) : base(conexao)
        {
            // Only AdoPostgreSQL has an ADO, and every other model throws NotImplementedException
            // here.
            switch (_Conexao.Configuracao.ModeloDatabase)
            {
                case ModeloDatabase.AdoPostgreSQL:
                    _IDfeTotalAdo = new Dal.Ado.Postgresql.DfeTotalAdoPg(_Conexao);
                    break;
                default:
                    throw new NotImplementedException();
            }
        }

        public void Salvar(Model.DfeTotal total)
        {
            _Conexao.StartTransaction();

            // The stored totals are read before the save overwrites them. With a Dfe.Id of 0 or
            // less, or with logs disabled, no read happens, and an enabled log records an
            // Inclusao.
            Model.DfeTotal totalAntigo = null;
            if (total.Dfe.Id > 0 && !_Conexao.DesativarLogs)
            {
                totalAntigo = _IDfeTotalAdo.Carregar(total.Dfe);
            }

            _IDfeTotalAdo.Salvar(total);

            // Logging happens after the save, on the same connection and within the same
            // transaction.
            if (!_Conexao.DesativarLogs)
            {
                var descricao = string.Empty;
                // With no earlier totals, only the new values are written. Otherwise the
                // description places the old figures under [Antes] and the new under [Depois],
                // both produced by LogString.
                if (totalAntigo == null)
                {
                    descricao = $"Inseriu os totais de DFe Id: {total.Dfe.Id}.{Environment.NewLine}{LogString(total)}";
                }
                else
                {
                    descricao = $"Alterou os totais do DFe Id: {total.Dfe.Id}.{Environment.NewLine}" +
                        $"[Antes]{Environment.NewLine}{LogString(totalAntigo)}{Environment.NewLine}[Depois]{Environment.NewLine}{LogString(total)}";
                }

                var log = new Model.Log()
                {
                    Origem = TabelaOrigem,
                    Operacao = totalAntigo == null ? Model.TipoOperacaoLog.Inclusao : Model.TipoOperacaoLog.Alteracao,
                    Codigo = total.Dfe.Id,
                    Descricao = descricao
                };
                new LogDal(_Conexao).Salvar(log);
            }

            // The commit only runs when InTransaction is true.
            if (InTransaction)
            {
                _Conexao.Commit();
            }
        }

        public void Excluir(Model.Dfe dfe)
        {
            _Conexao.StartTransaction();

            // The totals must be loaded before the delete removes them. When none are stored, no
            // entry is written, yet Excluir still runs.
            if (!_Conexao.DesativarLogs)
            {
                var totaldb = _IDfeTotalAdo.Carregar(dfe);
                if (totaldb != null)
                {
                    var log = new Model.Log()
                    {
                        Origem = TabelaOrigem,
                        Operacao = Model.TipoOperacaoLog.Exclusao,
                        Codigo = totaldb.Dfe.Id,
                        Descricao = $"Excluiu os totais do DFe Id: {totaldb.Dfe.Id})"
                        + $"[Antes]{Environment.NewLine}{LogString(totaldb)}",
                    };
                    new LogDal(_Conexao).Salvar(log);
                }
            }

            _IDfeTotalAdo.Excluir(dfe);

            if (InTransaction)
            {
                _Conexao.Commit();
            }
        }

        public Model.DfeTotal Carregar(Model.Dfe dfe)
        {
            return _IDfeTotalAdo.Carregar(dfe);
        }

        /// <summary>
        /// The text has three groups. IcmsTotal is dereferenced directly and must be non-null.
        /// IssqnTotal and RetencoesTotal use ?., so when either is null its fields print as empty
        /// text. Amounts with :C2 use the current culture's currency format, and DataCompetencia
        /// prints as dd/MM/yyyy when present.
        /// </summary>
        private string LogString(Model.DfeTotal total)
        {
            return $"ICMS: Produtos Valor: {total.IcmsTotal.ProdutosValor:C2} Frete: {total.IcmsTotal.FreteValor:C2} Seguro: {total.IcmsTotal.SeguroValor:C2}"
                + $"Desconto: {total.IcmsTotal.DescontoValor:C2} Outros Valores: {total.IcmsTotal.OutrosValor:C2} Base Calculo: {total.IcmsTotal.IcmsBaseCalculo:C2}"
                + $"Valor: {total.IcmsTotal.IcmsValor:C2} Valor Desonerado: {total.IcmsTotal.IcmsValorDesonerado:C2} Base Calculo ST: {total.IcmsTotal.IcmsStBaseCalculo:C2}"
                + $"Valor ST: {total.IcmsTotal.IcmsStValor:C2} Ii: {total.IcmsTotal.IiValor:C2} Ipi: {total.IcmsTotal.IpiValor:C2} Pis: {total.IcmsTotal.PisValor:C2}"
                + $"Cofins: {total.IcmsTotal.CofinsValor:C2} Fcp: {total.IcmsTotal.FcpValor:C2} Fcp ST: {total.IcmsTotal.FcpStValor:C2} Fcp Uf: {total.IcmsTotal.FcpUfDestValor:C2}"
                + $"Fcp ST Retido: {total.IcmsTotal.FcpStRetidoValor:C2} Ipi Devolução: {total.IcmsTotal.IpiDevolValor:C2} Icms Uf Remetente: {total.IcmsTotal.IcmsUfRemetenteValor:C2}"
                + $"Tributos: {total.IcmsTotal.TributosValor:C2} Total: {total.IcmsTotal.TotalValor:C2}"
                + $"ISSQN: Código Regime Especial: {total.IssqnTotal?.CodigoRegimeEspecial} Data Competencia: {total.IssqnTotal?.DataCompetencia?.ToString("dd/MM/yyyy")}"
                + $"Serviço Valor: {total.IssqnTotal?.ServicoValor:C2} Desconto Incondicionado: {total.IssqnTotal?.DescontoIncondicionadoValor:C2}"
                + $"Desconto Condicionado: {total.IssqnTotal?.DescontoCondicionadoValor:C2} Retenções Outros: {total.IssqnTotal?.RetencoesOutroValor:C2}"
                + $"Dedução Base Calculo: {total.IssqnTotal?.DeducaoBaseCalculoValor} Base Calculo: {total.IssqnTotal?.IssqnBaseCalculo:C2} Retenção: {total.IssqnTotal?.IssRetencaoValor:C2}"
                + $"Valor: {total.IssqnTotal?.IssValor:C2} Pis: {total.IssqnTotal?.PisValor:C2} Cofins: {total.IssqnTotal?.CofinsValor:C2}"
                + $"RETENÇÕES: Pis Retido: {total.RetencoesTotal?.PisRetidoValor} Cofins Retido: {total.RetencoesTotal?.CofinsRetidoValor:C2}"
                + $"Csll Retido: {total.RetencoesTotal?.CsllRetidoValor:C2} Irrf Base Calculo: {total.RetencoesTotal?.IrrfBaseCalculo:C2} Irrf Retido: {total.RetencoesTotal?.IrrfRetidoValor:C2}"
                + $"Previdência Retido Base Calculo: {total.RetencoesTotal?.PrevidenciaRetidoBaseCalculoValor:C2} Previdência Retido: {total.RetencoesTotal?.PrevidenciaRetidoValor:C2}";
        }
    }
}
