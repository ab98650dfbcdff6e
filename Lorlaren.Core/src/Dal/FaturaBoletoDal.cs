/*
 * Manages the bank slip (FaturaBoleto) attached to an invoice, keyed by that invoice, through a
 * PostgreSQL ADO object picked at construction. Each write method opens a transaction. Every write
 * except SalvarArquivo reads the current record before changing it, so that a Log entry can quote
 * it, and saves that log through LogDal on the same Conexao before committing. Carregar and Listar
 * return ADO results, replacing the invoice and account stubs with records loaded by their own DAL
 * classes. The static LogString builds the text quoted in those logs.
 */
using System;
using System.Collections.Generic;
using Lorlaren.Core.Dal.Ado;
using Lorlaren.Core.Model;
using Lorlaren.Tools;

namespace Lorlaren.Core.Dal
{
    public sealed class FaturaBoletoDal : ClasseDal
    {
        /// <summary>
        /// Recorded as Log.Origem on entries written by this class.
        /// </summary>
        public const string TabelaOrigem = "Fatura - Boleto";
        private IFaturaBoletoAdo _IFaturaBoletoAdo;

        public FaturaBoletoDal(Conexao conexao) : base(conexao)
        {
            // Only PostgreSQL is handled; any other database model throws NotImplementedException.
            switch (_Conexao.Configuracao.ModeloDatabase)
            {
                case ModeloDatabase.AdoPostgreSQL:
                    this._IFaturaBoletoAdo = new Ado.Postgresql.FaturaBoletoAdoPg(this._Conexao);
                    break;
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Changes only the value, so the log shows the full before-image but only the new value
        /// under [Depois]. The lookup builds a Fatura holding just the Id, because the ADO Carregar
        /// takes a Fatura.
        /// </summary>
        public void AlterarValor(long IdFatura, decimal valor)
        {
            _Conexao.StartTransaction();
            
            FaturaBoleto boletoAntes = null;
            if (!_Conexao.DesativarLogs)
                boletoAntes = this._IFaturaBoletoAdo.Carregar(new Model.Fatura() { Id = IdFatura });

            this._IFaturaBoletoAdo.AlterarValor(IdFatura, valor);

            if (!_Conexao.DesativarLogs)
            {
                Log log = new Model.Log()
                {
                    Origem = TabelaOrigem,
                    Operacao = TipoOperacaoLog.Alteracao,
                    Codigo = IdFatura,
                    Descricao = string.Format("Alterou o valor do boleto da fatura Id: {0}{1}", IdFatura, Environment.NewLine) +
                            "[Antes]" + Environment.NewLine + FaturaBoletoDal.LogString(boletoAntes) + Environment.NewLine +
                            "[Depois]" + Environment.NewLine + "Valor: " + valor.ToString("C2")
                };

                new LogDal(_Conexao).Salvar(log);
            }

            if (InTransaction)
                _Conexao.Commit();
        }

        /// <summary>
        /// Whether this is an insert or an update is decided by whether a boleto already exists for
        /// boleto.Fatura, which is read before the save. That read happens only with logs on.
        /// </summary>
        public void Salvar(FaturaBoleto boleto)
        {
            _Conexao.StartTransaction();

            FaturaBoleto boletoAntes = null;
            if (!_Conexao.DesativarLogs)
                boletoAntes = this._IFaturaBoletoAdo.Carregar(boleto.Fatura);

            this._IFaturaBoletoAdo.Salvar(boleto);

            if (!_Conexao.DesativarLogs)
            {
                string LogDescricao = string.Empty;
                if (boletoAntes == null)
                {
                    //Está inserindo (foi utilizado LogString())
                    LogDescricao = string.Format("Inseriu o boleto bancário da fatura Id: {0}{1}{2}", boleto.Fatura.Id, Environment.NewLine, LogString(boleto));
                }
                else
                {
                    //Está atualizando
                    LogDescricao = string.Format("Alterou o boleto bancário da fatura Id: {0}{1}", boletoAntes.Fatura.Id, Environment.NewLine) +
                                    "[Antes]" + Environment.NewLine + LogString(boletoAntes) + Environment.NewLine +
                                    "[Depois]" + Environment.NewLine + LogString(boleto);

                }

                Model.Log log = new Model.Log()
                {
                    Origem = TabelaOrigem,
                    Operacao = (boletoAntes == null) ? TipoOperacaoLog.Inclusao : TipoOperacaoLog.Alteracao,
                    Codigo = boleto.Fatura.Id,
                    Codigo2 = boleto.ContaBoletoProxy.Id,
                    Descricao = LogDescricao
                };
                new LogDal(_Conexao).Salvar(log);
            }

            if (InTransaction)
                _Conexao.Commit();
        }

        /// <summary>
        /// Stores the file bytes for the invoice's boleto inside a transaction, without writing any
        /// log.
        /// </summary>
        public void SalvarArquivo(long idFatura, byte[] arquivo)
        {
            _Conexao.StartTransaction();
            this._IFaturaBoletoAdo.SalvarArquivo(idFatura, arquivo);
            if (InTransaction)
                _Conexao.Commit();
        }

        /// <summary>
        /// The log is built from the boleto read before the delete and uses the ContaRemessa Id as
        /// Codigo2, so both it and its Fatura must be present when logging is on.
        /// </summary>
        public void Excluir(Fatura fatura)
        {
            _Conexao.StartTransaction();

            if (!_Conexao.DesativarLogs)
            {
                FaturaBoleto boleto = this._IFaturaBoletoAdo.Carregar(fatura);
                Log log = new Model.Log()
                {
                    Origem = TabelaOrigem,
                    Operacao = TipoOperacaoLog.Exclusao,
                    Codigo = boleto.Fatura.Id,
                    Codigo2 = boleto.ContaRemessa.Id,
                    Descricao = string.Format("Excluiu o boleto da fatura Id: {0}{1}", boleto.Fatura.Id, Environment.NewLine) +
                                    "[Antes]" + Environment.NewLine + LogString(boleto)
                };
                new LogDal(_Conexao).Salvar(log);
            }

            this._IFaturaBoletoAdo.Excluir(fatura);
            if (InTransaction)
                _Conexao.Commit();
        }

        public FaturaBoleto Carregar(Fatura fatura)
        {
            FaturaBoleto fatBoleto = this._IFaturaBoletoAdo.Carregar(fatura);
            // Enrichment runs only when a boleto was found, it carries a Fatura, and the caller's
            // invoice has a positive Id. Here the remittance and API accounts are loaded in full,
            // unlike Listar, which loads them in simple mode.
            if (fatBoleto != null && fatBoleto.Fatura != null && fatura.Id > 0)
            {
                fatBoleto.Fatura = new FaturaDal(_Conexao).Carregar(fatBoleto.Fatura.Id, CargaBusca.Simples);

                if (fatBoleto.ContaRemessa?.Id > 0)
                    fatBoleto.ContaRemessa = new ContaRemessaDal(_Conexao).Carregar(fatBoleto.ContaRemessa.Id, CargaBusca.Completa);

                if (fatBoleto.ContaApi?.Id > 0)
                    fatBoleto.ContaApi = new ContaDal(_Conexao).Carregar(fatBoleto.ContaApi.Id, CargaBusca.Completa);
            }
            return fatBoleto;
        }

        /// <summary>
        /// Every filter is forwarded to the ADO query. On a full load each row costs one extra
        /// query for its invoice and one for each linked account with a positive Id.
        /// </summary>
        public List<FaturaBoleto> Listar(ContaRemessa remessa = null, Conta contaApi = null, TipoFiltroDataFaturaBoleto tipofiltrodata = TipoFiltroDataFaturaBoleto.Lancamento,
                                            DateTimeOffset? datai = null, DateTimeOffset? dataf = null,
                                            string documento = null, bool? somenteEmAberto = null, bool? emitidoSemArquivo = null,
                                            bool somentefaturasAtivas = false, CargaBusca carga = CargaBusca.Grade)
        {
            var boleto = this._IFaturaBoletoAdo.Listar(remessa, contaApi, tipofiltrodata, datai, dataf, documento, somenteEmAberto, emitidoSemArquivo, somentefaturasAtivas, carga);
            if (carga == CargaBusca.Completa)
            {
                foreach (var item in boleto)
                {
                    item.Fatura = new FaturaDal(_Conexao).Carregar(item.Fatura.Id, CargaBusca.Simples);
                    if (item.ContaRemessa?.Id > 0)
                        item.ContaRemessa = new ContaRemessaDal(_Conexao).Carregar(item.ContaRemessa.Id, CargaBusca.Simples);
                    if (item.ContaApi?.Id > 0)
                        item.ContaApi = new ContaDal(_Conexao).Carregar(item.ContaApi.Id, CargaBusca.Simples);
                }
            }
            return boleto;
        }

        /// <summary>
        /// The first segment is a parenthesised conditional. A boleto whose remittance Id is above
        /// zero shows "Remessa: id". Otherwise it shows "Conta: " with the API account Id (empty if
        /// none), then a newline and the API emission date when present. Document, payer, due date,
        /// value and Pessoa Id always follow, so boleto.Fatura.Pessoa must not be null. Example:
        /// remittance 12 gives "Remessa: 12" and no emission line.
        /// </summary>
        public static string LogString(FaturaBoleto boleto)
        {
            return (boleto.ContaRemessa != null && boleto.ContaRemessa.Id > 0 ? "Remessa: " + boleto.ContaRemessa.Id.ToString() : "Conta: " + (boleto.ContaApi != null ? boleto.ContaApi.Id.ToString() : "") + Environment.NewLine +
                                                (boleto.EmissaoApi.HasValue ? "Dt.Emissão : " + boleto.EmissaoApi.Value.ToString("dd/MM/yyyy HH:mm") : ""))  + Environment.NewLine +
                   "Documento: " + boleto.Documento + Environment.NewLine +
                   "Sacado: " + boleto.Sacado + Environment.NewLine +
                   "Vencimento: " + boleto.Vencimento.ToString("dd/MM/yyyy") + Environment.NewLine +
                   "Valor: " + boleto.Valor.ToString("C2") + Environment.NewLine +
                   "Pessoa Id: " + boleto.Fatura.Pessoa.Id.ToString();
        }
    }
}
