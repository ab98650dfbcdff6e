/*
 * Prints receipts for invoice settlements and lists of settlements. The first ImprimirRecibo
 * receives every piece it needs: the payer, the user, the credit balance, the payment-kind lists,
 * the settlements and the open invoices. It registers each of these as a named source and passes
 * the balance as a report parameter. The second overload starts from one settlement, loads its
 * transaction's data through the DAL classes on a single connection, and calls the first overload.
 * ImprimirListagem prints a plain listing of the settlements it is given.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FastReport;
using FastReport.Data;
using Lorlaren.Tools;

namespace Lorlaren.Reports.ReportClass
{
    public sealed class FaturaBaixaRpt : ReportBase
    {
        public void ImprimirRecibo(Core.Model.Pessoa pessoa, Core.Model.Usuario usuario, decimal creditoDisponivel, List<Core.Model.ContaMovimentacao> contamovs, List<Core.Model.AdquirenteMovimentacao> adqmovs, List<Core.Model.Cheque> cheques, List<Core.Model.PessoaCredito> creditos, List<Core.Model.FaturaBaixa> baixasTransacao, List<Core.Model.Fatura> faturasabertas)
        {
            // This flag is set before GetReport is called.
            IsImpressaoTermica = true;
            using (Report rel = GetReport())
            {
                // The single payer is wrapped in a list so it becomes a one-row "Pessoa" source.
                List<Core.Model.Pessoa> pessoa2 = new List<Core.Model.Pessoa>
                {
                    pessoa
                };
                rel.RegisterData(pessoa2, "Pessoa");
                rel.GetDataSource("Pessoa").Enabled = true;
                rel.RegisterData(contamovs, "ContaMovimentacao");
                rel.GetDataSource("ContaMovimentacao").Enabled = true;
                rel.RegisterData(contamovs, "ContaMovimentacao");
                rel.GetDataSource("ContaMovimentacao").Enabled = true;
                rel.RegisterData(adqmovs, "AdquirenteMovimentacao");
                rel.GetDataSource("AdquirenteMovimentacao").Enabled = true;
                rel.RegisterData(cheques, "Cheque");
                rel.GetDataSource("Cheque").Enabled = true;
                rel.RegisterData(creditos, "Creditos");
                rel.GetDataSource("Creditos").Enabled = true;
                rel.RegisterData(baixasTransacao, "FaturaBaixa");
                rel.GetDataSource("FaturaBaixa").Enabled = true;
                rel.RegisterData(faturasabertas, "FaturaAberto");
                rel.GetDataSource("FaturaAberto").Enabled = true;
                // The user is wrapped in a one-row list for the same reason and exposed as
                // "UsuarioLancamento".
                List<Core.Model.Usuario> usuario2 = new List<Core.Model.Usuario>
                {
                    usuario
                };
                rel.RegisterData(usuario2, "UsuarioLancamento");
                rel.GetDataSource("UsuarioLancamento").Enabled = true;
                if (File.Exists(Path.Combine(Business.ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptFaturaBaixa_Recibo.frx")))
                {
                    rel.Load(Path.Combine(Business.ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptFaturaBaixa_Recibo.frx"));
                }
                else
                {
                    rel.Load(new MemoryStream(global::Lorlaren.Reports.Properties.Resources.rptFaturaBaixa_Recibo));
                }
                // This value is set after Load because the parameter is defined in the layout just
                // loaded. Setting it before Load would be lost when the layout replaces the
                // report's contents.
                rel.SetParameterValue("CreditoDisponivel", creditoDisponivel);
                Executar(rel);
            }
        }

        /// <summary>
        /// Receipt of one settlement: gathers the settlements of its transaction, their payment
        /// kinds, the payer's open invoices and credit balance, and prints them with the receipt
        /// above. The posting user is the session's.
        /// </summary>
        public void ImprimirRecibo(Core.Model.FaturaBaixa baixa)
        {
            // Every DAL query below shares this connection, which is disposed only after the
            // receipt has printed, because ImprimirRecibo runs inside the block.
            using (var conexao = new Core.Dal.Conexao())
            {
                // Loads every settlement of the transaction that this settlement belongs to, not
                // just the one passed in.
                var baixas = new Core.Dal.FaturaBaixaDal(conexao).Listar(idTransacao: baixa.IdTransacao, carga: Core.Model.CargaBusca.Completa);
                // The invoice comes from the first settlement of the transaction. If the query
                // returns no rows, First throws InvalidOperationException.
                var fatura = new Core.Dal.FaturaDal(conexao).Carregar(baixas.First().Fatura.Id);
                // Only a simple load of the payer is requested for the receipt.
                var pessoa = new Core.Dal.PessoaDal(conexao).Carregar(fatura.Pessoa.Id, Core.Model.CargaBusca.Simples);
                // Each payment-kind list keeps the settlements whose related object exists and has
                // Id > 0. When the related object is null, the ?. operator yields null and null >
                // 0 is false, so that settlement is dropped. For example, with three settlements
                // carrying a bank movement Id 5, a cheque Id 9 and nothing, the bank list and the
                // cheque list each get one item. The credit balance and the open invoices are both
                // taken for the invoice's Tipo.
                ImprimirRecibo(pessoa, Business.Sessao.Current.Acesso.Usuario,
                    new Core.Dal.PessoaCreditoDal(conexao).Saldo(pessoa, fatura.Tipo),
                    baixas.Where(b => b.ContaMovimentacao?.Id > 0).Select(b => b.ContaMovimentacao).ToList(),
                    baixas.Where(b => b.AdquirenteMovimentacao?.Id > 0).Select(b => b.AdquirenteMovimentacao).ToList(),
                    baixas.Where(b => b.Cheque?.Id > 0).Select(b => b.Cheque).ToList(),
                    baixas.Where(b => b.PessoaCredito?.Id > 0).Select(b => b.PessoaCredito).ToList(),
                    baixas,
                    new Core.Dal.FaturaDal(conexao).Listar(fatura.Tipo, pessoa: pessoa, isBaixado: false));
            }
        }

        /// <summary>
        /// Registers the given settlements as "Baixas" and prints rptFaturaBaixa_ListagemA4. This
        /// method does not touch IsImpressaoTermica.
        /// </summary>
        public void ImprimirListagem(List<Core.Model.FaturaBaixa> baixas)
        {
            using (Report rel = GetReport())
            {
                rel.RegisterData(baixas, "Baixas");
                rel.GetDataSource("Baixas").Enabled = true;
                if (File.Exists(Path.Combine(Business.ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptFaturaBaixa_ListagemA4.frx")))
                {
                    rel.Load(Path.Combine(Business.ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptFaturaBaixa_ListagemA4.frx"));
                }
                else
                {
                    rel.Load(new MemoryStream(global::Lorlaren.Reports.Properties.Resources.rptFaturaBaixa_ListagemA4));
                }
                Executar(rel);
            }
        }
    }
}
