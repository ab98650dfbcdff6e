/*
 * Persists invoice settlement records (FaturaBaixa) through a database-specific ADO object chosen
 * at construction. Unless the connection has logs disabled, it writes an audit Log entry for each
 * insert, update and delete. Salvar and Excluir each start a transaction, read the stored row
 * first so its state can be quoted, perform the change, save the log through LogDal on the same
 * Conexao, and then commit. Carregar and both Listar overloads return ADO results; on a full load
 * they replace reference stubs with records fetched in simple mode by the related DAL classes.
 * LogString renders a record as the multi-line text placed in log descriptions.
 */
using System;
using System.Collections.Generic;
using Lorlaren.Core.Model;
using Lorlaren.Core.Dal.Ado;
using Newtonsoft.Json;
using Lorlaren.Tools;

namespace Lorlaren.Core.Dal
{
    public sealed class FaturaBaixaDal : ClasseDal
    {
        /// <summary>
        /// Chosen once in the constructor; every data call of this class goes through it.
        /// </summary>
        private IFaturaBaixaAdo _IFaturaBaixaAdo;
        /// <summary>
        /// Stored as Log.Origem on every entry written by this class.
        /// </summary>
        public const string TabelaOrigem = "Fatura-Baixa";

        public FaturaBaixaDal(Conexao conexao) : base(conexao)
        {
            // PostgreSQL is the only backend handled; any other model throws
            // NotImplementedException, so the object cannot be built.
            switch (_Conexao.Configuracao.ModeloDatabase)
            {
                case ModeloDatabase.AdoPostgreSQL:
                    this._IFaturaBaixaAdo = new Ado.Postgresql.FaturaBaixaAdoPg(this._Conexao);
                    break;
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Builds the text quoted in log entries. It starts with a line holding company, timestamp
        /// and currency value, then adds one line per linked record whose Id is positive, and ends
        /// with the description, with no trailing newline. The ?. checks make a null link skip its
        /// line, because a null compared with &gt; 0 is false. Example: with ContaMovimentacao Id 7
        /// and no cheque, adquirente or credit, the result is the header line, then
        /// "Conta-Movimentação Id: 7", then "Descrição: ...".
        /// </summary>
        private string LogString(FaturaBaixa baixa)
        {
            string str = string.Format("Empresa: {0} Data e Hora: {1} Valor: {2}{3}", baixa.IdEmpresa, baixa.DataHora.ToString("dd/MM/yyyy HH:mm:ss"), baixa.Valor.ToString("C2"), Environment.NewLine);

            if (baixa.ContaMovimentacao?.Id > 0)
                str += string.Format("Conta-Movimentação Id: {0}{1}", baixa.ContaMovimentacao.Id, Environment.NewLine);

            if (baixa.AdquirenteMovimentacao?.Id > 0)
                str += string.Format("Adquirente-Movimentação Id: {0}{1}", baixa.AdquirenteMovimentacao.Id, Environment.NewLine);

            if (baixa.Cheque?.Id > 0)
                str += string.Format("Cheque Id: {0}{1}", baixa.Cheque.Id, Environment.NewLine);

            if (baixa.PessoaCredito?.Id > 0)
                str += string.Format("Pessoa-Crédito Id: {0}{1}", baixa.PessoaCredito.Id, Environment.NewLine);

            str += "Descrição: " + baixa.Descricao;
            return str;
        }

        public void Salvar(FaturaBaixa baixa)
        {
            _Conexao.StartTransaction();
            // The before-image must be read before the ADO save overwrites the row. It is fetched
            // only for a positive Id and only when logging is on. A null result makes the log
            // below record an insert, so an Id with no stored row is also logged as one.
            FaturaBaixa baixaAntes = (baixa.Id > 0 && !_Conexao.DesativarLogs) ? this._IFaturaBaixaAdo.Carregar(baixa.Id) : null;

            // The log below reads baixa.Id after this call, so for an insert it quotes whatever Id
            // the ADO save leaves on the object.
            this._IFaturaBaixaAdo.Salvar(baixa);

            if (!_Conexao.DesativarLogs)
            {
                string LogDescricao = string.Empty;
                if (baixaAntes == null)
                {
                    //Está inserindo (foi utilizado LogString())
                    LogDescricao = string.Format("Inseriu a baixa Id {0} na fatura Id: {1}.{2}{3}", baixa.Id, baixa.Fatura.Id, Environment.NewLine, this.LogString(baixa));
                }
                else
                {
                    //Está atualizando
                    LogDescricao = string.Format("Alterou a baixa Id {0} na faura Id: {1}.{2}", baixaAntes.Id, baixa.Fatura.Id, Environment.NewLine) +
                                    "[Antes]" + Environment.NewLine + this.LogString(baixaAntes) + Environment.NewLine +
                                    "[Depois]" + Environment.NewLine + this.LogString(baixa);

                }

                // Codigo holds the invoice Id and Codigo2 the settlement Id, so baixa.Fatura must
                // be set whenever logging is on.
                Model.Log log = new Model.Log()
                {
                    Origem = TabelaOrigem,
                    Operacao = (baixaAntes == null) ? TipoOperacaoLog.Inclusao : TipoOperacaoLog.Alteracao,
                    Codigo = baixa.Fatura.Id,
                    Codigo2 = baixa.Id,
                    Descricao = LogDescricao
                };
                // Written through the same Conexao, so the log entry is part of the transaction
                // started at the top of the method.
                new LogDal(_Conexao).Salvar(log);
            }

            // Commit depends on the InTransaction flag inherited from ClasseDal; the transaction
            // itself was opened at the start of the method.
            if (InTransaction)
                _Conexao.Commit();
        }

        public void Excluir(long id)
        {
            _Conexao.StartTransaction();

            if (!_Conexao.DesativarLogs)
            {
                // A row that is found must carry a Fatura, since both are dereferenced below. When
                // no row exists, no log is written, but the delete still runs.
                FaturaBaixa baixa = this._IFaturaBaixaAdo.Carregar(id);
                if (baixa != null)
                {
                    Log log = new Model.Log()
                    {
                        Origem = TabelaOrigem,
                        Operacao = TipoOperacaoLog.Exclusao,
                        Codigo = baixa.Fatura.Id,
                        Codigo2 = baixa.Id,
                        Descricao = string.Format("Excluiu a baixa Id {0} da faura Id: {1}.{2}", baixa.Id, baixa.Fatura.Id, Environment.NewLine) +
                                        "[Antes]" + Environment.NewLine + this.LogString(baixa)
                    };
                    new LogDal(_Conexao).Salvar(log);
                }
            }

            // The delete runs after the log because the row must still exist for Carregar to read
            // its before-image.
            this._IFaturaBaixaAdo.Excluir(id);
            if (InTransaction)
                _Conexao.Commit();
        }

        /// <summary>
        /// Passes straight through to the ADO layer, with no transaction or logging.
        /// </summary>
        public long GetNextTransacao()
        {
            return this._IFaturaBaixaAdo.GetNextTransacao();
        }

        /// <summary>
        /// A full load, the default, swaps the Fatura stub and each linked record with a positive
        /// Id for one loaded in simple mode by its own DAL. Other load modes return the ADO object
        /// as is, and a missing row returns null with no extra queries. The Fatura stub is
        /// dereferenced without a check, so a full load needs the row to carry one.
        /// </summary>
        public FaturaBaixa Carregar(long id, CargaBusca carga = CargaBusca.Completa)
        {
            FaturaBaixa fatBaixa = this._IFaturaBaixaAdo.Carregar(id);

            if (fatBaixa != null)
            {
                if (carga == CargaBusca.Completa)
                {
                    fatBaixa.Fatura = new FaturaDal(_Conexao).Carregar(fatBaixa.Fatura.Id, CargaBusca.Simples);

                    if (fatBaixa.ContaMovimentacao?.Id > 0)
                        fatBaixa.ContaMovimentacao = new ContaMovimentacaoDal(_Conexao).Carregar(fatBaixa.ContaMovimentacao.Id, CargaBusca.Simples);

                    if (fatBaixa.AdquirenteMovimentacao?.Id > 0)
                        fatBaixa.AdquirenteMovimentacao = new AdquirenteMovimentacaoDal(_Conexao).Carregar(fatBaixa.AdquirenteMovimentacao.Id, CargaBusca.Simples);

                    if (fatBaixa.Cheque?.Id > 0)
                        fatBaixa.Cheque = new ChequeDal(_Conexao).Carregar(fatBaixa.Cheque.Id, CargaBusca.Simples);

                    if (fatBaixa.PessoaCredito?.Id > 0)
                        fatBaixa.PessoaCredito = new PessoaCreditoDal(_Conexao).Carregar(fatBaixa.PessoaCredito.Id, CargaBusca.Simples);
                }
            }
            return fatBaixa;
        }

        /// <summary>
        /// Every filter is optional and handed unchanged to the ADO query, together with the load
        /// mode. Only a full load triggers the per-item enrichment, which costs one extra query for
        /// the invoice plus one per linked record on every row.
        /// </summary>
        public List<FaturaBaixa> Listar(
                                 Fatura fatura = null,
                                 long? idTransacao = null,
                                 DateTimeOffset? datai = null,
                                 DateTimeOffset? dataf = null,
                                 ContaMovimentacao contaMov = null,
                                 AdquirenteMovimentacao adqMov = null,
                                 Cheque cheque = null,
                                 PessoaCredito pessoaCredito = null,
                                 CargaBusca carga = CargaBusca.Grade
                                )
        {
            var baixa = this._IFaturaBaixaAdo.Listar(fatura, idTransacao, datai, dataf, contaMov, adqMov, cheque, pessoaCredito, carga);

            if (carga == CargaBusca.Completa)
            {
                foreach (var item in baixa)
                {
                    item.Fatura = new FaturaDal(_Conexao).Carregar(item.Fatura.Id, CargaBusca.Simples);

                    if (item.ContaMovimentacao?.Id > 0)
                        item.ContaMovimentacao = new ContaMovimentacaoDal(_Conexao).Carregar(item.ContaMovimentacao.Id, CargaBusca.Simples);

                    if (item.AdquirenteMovimentacao?.Id > 0)
                        item.AdquirenteMovimentacao = new AdquirenteMovimentacaoDal(_Conexao).Carregar(item.AdquirenteMovimentacao.Id, CargaBusca.Simples);

                    if (item.Cheque?.Id > 0)
                        item.Cheque = new ChequeDal(_Conexao).Carregar(item.Cheque.Id, CargaBusca.Simples);

                    if (item.PessoaCredito?.Id > 0)
                        item.PessoaCredito = new PessoaCreditoDal(_Conexao).Carregar(item.PessoaCredito.Id, CargaBusca.Simples);

                }
            }
            return baixa;
        }

        /// <summary>
        /// In this overload the type and date range are required. A full load refreshes only the
        /// invoice's Pessoa, FormaCobranca and PlanoConta, so the ADO result must already carry a
        /// Fatura holding those three stubs; the Fatura itself is not reloaded.
        /// </summary>
        public List<FaturaBaixa> Listar(
            FaturaTipo tipo,
             DateTimeOffset datai,
             DateTimeOffset dataf,
             Model.Empresa empresa = null,
             FormaCobranca formacobranca = null,
             Pessoa pessoa = null,
             PlanoConta plano = null,
             Pessoa comissionado = null,
             string documento = null,
             CargaBusca carga = CargaBusca.Grade
            )

        {
            var baixa = this._IFaturaBaixaAdo.Listar(tipo, datai, dataf, empresa, formacobranca, pessoa, plano, comissionado, documento, carga);

            if (carga == CargaBusca.Completa)
            {
                foreach (var item in baixa)
                {
                    item.Fatura.Pessoa = new PessoaDal(_Conexao).Carregar(item.Fatura.Pessoa.Id, CargaBusca.Simples);
                    item.Fatura.FormaCobranca = new FormaCobrancaDal(_Conexao).Carregar(item.Fatura.FormaCobranca.Id);
                    item.Fatura.PlanoConta = new PlanoContaDal(_Conexao).Carregar(item.Fatura.PlanoConta.Id);
                }
            }
            return baixa;
        }
    }
}
