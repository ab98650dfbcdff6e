/*
 * Reads and writes invoice (Fatura) rows through an ADO object chosen by the connection's database
 * model, and records an audit Log entry for each change unless the connection's DesativarLogs flag
 * is set. Every logged write method opens a transaction on the shared Conexao and loads the stored
 * row when the log text needs it. It then writes the entry through LogDal, performs the change,
 * and commits only when the inherited InTransaction flag is true. LogString turns an invoice into
 * the multi-line snapshot used by the insert, update and delete entries. Carregar and Listar can
 * also fill related objects through other Dal classes built on the same connection.
 */
using System;
using System.Collections.Generic;
using Lorlaren.Core.Dal.Ado;
using Lorlaren.Core.Dal.Ado.Postgresql;
using Lorlaren.Core.Model;
using Lorlaren.Tools;

namespace Lorlaren.Core.Dal
{
    /// <summary>
    /// _IFaturaAdo is assigned only in the constructor, so every method depends on the constructor
    /// having found a supported database model.
    /// </summary>
    public class FaturaDal : ClasseDal
    {
        #region Campos
        private IFaturaAdo _IFaturaAdo;
		/// <summary>
		/// Stored as Log.Origem in each entry written by this class, marking the entry as an
		/// invoice change.
		/// </summary>
		public const string TabelaOrigem = "Fatura";
        #endregion

        #region Contrutor
        public FaturaDal(Conexao conexao) : base(conexao)
        {
            // Only the PostgreSQL model has an ADO implementation here; any other ModeloDatabase
            // throws NotImplementedException and no instance is created.
            switch (_Conexao.Configuracao.ModeloDatabase)
            {
                case ModeloDatabase.AdoPostgreSQL:
                    _IFaturaAdo = new FaturaAdoPg(_Conexao);
                    break;
                default:
                    throw new NotImplementedException();
            }
        }
        #endregion

        #region Métodos
        /// <summary>
        /// Handles both insert and update. The previous row is loaded only when fatura.Id is
        /// positive and logging is on, and the entry is tagged Inclusao whenever no previous row
        /// was found, so an Id above zero with no stored row is logged as an insert.
        /// </summary>
        public void Salvar(Fatura fatura)
        {
            _Conexao.StartTransaction();

            Fatura faturaAnterior = null;
            if ((fatura.Id > 0) && !_Conexao.DesativarLogs)
            {
                // Read before the save so the [Antes] snapshot shows the stored values rather than
                // the ones about to be written.
                faturaAnterior = _IFaturaAdo.Carregar(fatura.Id);
            }

            _IFaturaAdo.Salvar(fatura);

            if (!_Conexao.DesativarLogs)
            {
                var descricaoLog = string.Empty;
                if (faturaAnterior == null)
                {
                    // fatura.Id is read after _IFaturaAdo.Salvar, so the entry carries whatever Id
                    // the object holds once the save has returned.
                    descricaoLog = $"Inseriu a fatura ID {fatura.Id}.{Environment.NewLine}{LogString(fatura)}";
                }
                else
                {
                    descricaoLog = $"Alterou a fatura ID {faturaAnterior.Id}.{Environment.NewLine}" +
                                   "[Antes]" + Environment.NewLine + LogString(faturaAnterior) +
                                   " [Depois]" + Environment.NewLine + LogString(fatura);
                }

                var log = new Log()
                                 {
                                     Origem = TabelaOrigem,
                                     Operacao = faturaAnterior == null ? TipoOperacaoLog.Inclusao : TipoOperacaoLog.Alteracao,
                                     Codigo = fatura.Id,
                                     Descricao = descricaoLog
                                 };

                // LogDal is built on the same Conexao, so the entry goes through the connection on
                // which StartTransaction was called above.
                new LogDal(_Conexao).Salvar(log);
            }

            // Commit is skipped when InTransaction is false; the same check ends each logged write
            // method in these classes.
            if (InTransaction)
            {
                _Conexao.Commit();
            }
        }

        /// <summary>
        /// Deletes the invoice after logging it. With logs on, a missing row writes no log entry,
        /// but the delete still runs.
        /// </summary>
        public void Excluir(long id)
        {
            _Conexao.StartTransaction();

            if (!_Conexao.DesativarLogs)
            {
                // Loaded before the delete below, because afterwards there would be no row left to
                // describe.
                var fatura = _IFaturaAdo.Carregar(id);

                if (fatura != null)
                {
                    var log = new Log()
                        {
                            Origem = TabelaOrigem,
                            Operacao = TipoOperacaoLog.Exclusao,
                            Codigo = fatura.Id,
                            Descricao = $"Excluiu a fatura ({fatura.Tipo.GetEnumDescription()}) (ID: {fatura.Id}){Environment.NewLine}" +
                                         LogString(fatura)
                        };

                    new LogDal(_Conexao).Salvar(log);
                }
            }

            _IFaturaAdo.Excluir(id);

            if (InTransaction)
            {
                _Conexao.Commit();
            }
        }

        /// <summary>
        /// Unlike Excluir, the loaded row is not checked for null, so with logs on the id must
        /// exist. The old status comes from that row, read before the update, and the new one from
        /// the status argument.
        /// </summary>
        public void AlterarStatus(long id, FaturaStatus status)
        {
            _Conexao.StartTransaction();

            if (!_Conexao.DesativarLogs)
            {
                var fatura = _IFaturaAdo.Carregar(id);

                var log = new Log()
                              {
                                  Origem = TabelaOrigem,
                                  Operacao = TipoOperacaoLog.AlterarStatus,
                                  Codigo = fatura.Id,
                                  Descricao = $"Alterou o status da fatura ({fatura.Tipo.GetEnumDescription()}) (ID: {fatura.Id}) de {fatura.Status.GetEnumDescription()} para {status.GetEnumDescription()}"
                              };

                new LogDal(_Conexao).Salvar(log);
            }

            _IFaturaAdo.AlterarStatus(id, status);

            if (InTransaction)
            {
                _Conexao.Commit();
            }
        }

        /// <summary>
        /// Same pattern as AlterarStatus: with logs on the id must exist, and the entry records the
        /// FormaCobranca Id before and after rather than its name.
        /// </summary>
        public void AlterarFormaCobranca(long id, FormaCobranca formaCobranca)
        {
            _Conexao.StartTransaction();

            if (!_Conexao.DesativarLogs)
            {
                var fatura = _IFaturaAdo.Carregar(id);

                var log = new Log()
                              {
                                  Origem = TabelaOrigem,
                                  Operacao = TipoOperacaoLog.AlterarFormaCobranca,
                                  Codigo = fatura.Id,
                                  Descricao = $"Alterou a forma de cobrança da fatura ({fatura.Tipo.GetEnumDescription()}) (ID: {fatura.Id}) de {fatura.FormaCobranca.Id} para {formaCobranca.Id}"
                              };

                new LogDal(_Conexao).Salvar(log);
            }

            _IFaturaAdo.AlterarFormaCobranca(id, formaCobranca);

            if (InTransaction)
            {
                _Conexao.Commit();
            }
        }

        /// <summary>
        /// With logs on the id must exist. Both dates go through DateTime's default ToString, so
        /// their text follows the current culture.
        /// </summary>
        public void AlterarDiaVencimento(long id, DateTime data)
        {
            _Conexao.StartTransaction();
            if (!_Conexao.DesativarLogs)
            {
                var fatura = _IFaturaAdo.Carregar(id);

                var log = new Log()
                              {
                                  Origem = TabelaOrigem,
                                  Operacao = TipoOperacaoLog.AlterarFormaCobranca,
                                  Codigo = fatura.Id,
                                  Descricao = $"Alterou o vencimento da fatura ({fatura.Tipo.GetEnumDescription()}) (ID: {fatura.Id}) de {fatura.Vencimento} para {data}"
                              };

                new LogDal(_Conexao).Salvar(log);
            }

            _IFaturaAdo.AlterarDiaVencimento(id, data);

            if (InTransaction)
            {
                _Conexao.Commit();
            }
        }

        /// <summary>
        /// Logs only when the row exists, but the update below runs either way; the entry stores
        /// the id argument and only the description of the new status.
        /// </summary>
        public void AlterarStatusBoleto(long id, BoletoStatus status)
        {
            _Conexao.StartTransaction();

            if (!_Conexao.DesativarLogs && (_IFaturaAdo.Carregar(id) != null))
            {
                var log = new Log
                              {
                                  Origem = TabelaOrigem,
                                  Operacao = TipoOperacaoLog.EmissaoBoleto,
                                  Codigo = id,
                                  Descricao = "Marcou como boleto \"" + status.GetEnumDescription() + "\""
                              };
                new LogDal(_Conexao).Salvar(log);
            }

            _IFaturaAdo.AlterarStatusBoleto(id, status);

            if (InTransaction)
            {
                _Conexao.Commit();
            }
        }

        /// <summary>
        /// Passes straight to the ADO object: no transaction is opened here and no log entry is
        /// written.
        /// </summary>
        public void AlterarDadosBaixa(Fatura fatura)
        {
            _IFaturaAdo.AlterarDadosBaixa(fatura);
        }
        #endregion
        /// <summary>
        /// Pessoa, FormaCobranca and PlanoConta must be non-null because their Id is read. Amounts
        /// use the C2 currency format of the current culture, and dates use a fixed day/month/year
        /// order. The boleto-issued line appears only for ContasReceber invoices, and Data da Baixa
        /// is empty when Baixa has no value.
        /// </summary>
        private string LogString(Fatura fatura)
        {
            return string.Format("Tipo: {0} Empresa: {1} Pessoa: {2} ",
                                                        fatura.Tipo.GetEnumDescription(),
                                                        fatura.IdEmpresa,
                                                        fatura.Pessoa.Id) +
                   "Lançamento: " + fatura.Lancamento.ToString("dd/MM/yyyy HH:mm") +
                   " Vencimento: " + fatura.Vencimento.ToString("dd/MM/yyyy") + Environment.NewLine +
                   string.Format("Forma de Cobrança: {0} Documento: {1} Parcela: {2} ",
                                                        fatura.FormaCobranca.Id,
                                                        fatura.Documento,
                                                        fatura.Parcela) +
                   string.Format("Plano de Conta: {0} Status:{1}{2}",
                                                        fatura.PlanoConta.Id,
                                                        fatura.Status.GetEnumDescription(),
                                                        Environment.NewLine) +
                   "Valor: " + fatura.Valor.ToString("C2") +
                   " Desconto: " + fatura.Desconto.ToString("C2") +
                   " Juros: " + fatura.Juros.ToString("C2") +
                   " Pago: " + fatura.ValorBaixado.ToString("C2") +
                   "Baixado: " + (fatura.Baixado ? "Sim" : "Não") +
                   " Data da Baixa: " + (fatura.Baixa != null ? fatura.Baixa.Value.ToString("dd/MM/yyyy HH:mm:ss") : string.Empty) + Environment.NewLine +
                   (fatura.Tipo == FaturaTipo.ContasReceber ? "Boleto emitido: " + (fatura.BoletoEmitido ? "Sim" : "Não") + Environment.NewLine : string.Empty) +
                   "Boleto descontado: " + (fatura.IsDescontado ? "Sim" : "Não") + Environment.NewLine +
                   "Descrição: " + fatura.Descricao;
        }

        /// <summary>
        /// Logs only when the row exists; the text is chosen by isBoletoEmitido, and the flag
        /// update below runs even when no row was found.
        /// </summary>
        public void EmitirBoleto(long id, bool isBoletoEmitido)
        {
            _Conexao.StartTransaction();

            if (!_Conexao.DesativarLogs && _IFaturaAdo.Carregar(id)!=null)
            {
                var log = new Log()
                              {
                                  Origem = TabelaOrigem,
                                  Operacao = TipoOperacaoLog.EmissaoBoleto,
                                  Codigo = id
                              };
                log.Descricao = isBoletoEmitido ? "Marcou como boleto EMITIDO" : "Marco como boleto NÃO EMTIIDO";
                new LogDal(_Conexao).Salvar(log);
            }

            _IFaturaAdo.EmitirBoleto(id, isBoletoEmitido);

            if (InTransaction)
            {
                _Conexao.Commit();
            }
        }

        /// <summary>
        /// As in EmitirBoleto, a missing row suppresses only the log entry; the DescontarFatura
        /// entry text follows isDescontado.
        /// </summary>
        public void DescontarBoleto(long id, bool isDescontado)
        {
            _Conexao.StartTransaction();

            if (!_Conexao.DesativarLogs && (_IFaturaAdo.Carregar(id) != null))
            {
                var log = new Log()
                              {
                                  Origem = TabelaOrigem,
                                  Operacao = TipoOperacaoLog.DescontarFatura,
                                  Codigo = id
                              };
                log.Descricao = isDescontado ? "Marcou como FATURA DESCONTADA" : "Marco como FATURA NÃO DESCONTADA";
                new LogDal(_Conexao).Salvar(log);
            }

            _IFaturaAdo.DescontarBoleto(id, isDescontado);

            if (InTransaction)
            {
                _Conexao.Commit();
            }
        }

        /// <summary>
        /// Records the change with the MarcarFaturado operation; a missing row suppresses the entry
        /// but not the update.
        /// </summary>
        public void DefinirFiscal(long id, bool isFiscal)
        {
            _Conexao.StartTransaction();

            if (!_Conexao.DesativarLogs && (_IFaturaAdo.Carregar(id) != null))
            {
                var log = new Log()
                              {
                                  Origem = TabelaOrigem,
                                  Operacao = TipoOperacaoLog.MarcarFaturado,
                                  Codigo = id
                              };
                log.Descricao = isFiscal ? "Marcou como FATURADO" : "Marco como NÃO FATURADO";
                new LogDal(_Conexao).Salvar(log);
            }

            _IFaturaAdo.DefinirFiscal(id, isFiscal);

            if (InTransaction)
            {
                _Conexao.Commit();
            }
        }

        /// <summary>
        /// With CargaBusca.Completa, replaces the Pessoa, FormaCobranca and PlanoConta returned by
        /// the ADO object with objects loaded by their Ids, and fills the cost centres. Commissions
        /// and boleto are loaded only for ContasReceber invoices. Any other carga returns the row
        /// as the ADO object built it, and a null from it is returned as is.
        /// </summary>
        public Fatura Carregar(long id, CargaBusca carga = CargaBusca.Completa)
        {
            Fatura fatura = _IFaturaAdo.Carregar(id);

            if ((fatura != null) && (carga == CargaBusca.Completa))
            {
                // Pessoa is loaded with CargaBusca.Simples, so its own related data is not filled
                // here.
                fatura.Pessoa = new PessoaDal(_Conexao).Carregar(fatura.Pessoa.Id, CargaBusca.Simples);
                fatura.FormaCobranca = new FormaCobrancaDal(_Conexao).Carregar(fatura.FormaCobranca.Id);
                fatura.PlanoConta = new PlanoContaDal(_Conexao).Carregar(fatura.PlanoConta.Id);
                fatura.CentrosCusto = new FaturaCentroCustoDal(_Conexao).Listar(fatura,CargaBusca.Grade);
                if (fatura.Tipo == FaturaTipo.ContasReceber)
                {
                    fatura.Comissoes = new FaturaComissaoDal(_Conexao).Listar(fatura);
                    fatura.Boleto = new FaturaBoletoDal(_Conexao).Carregar(fatura);
                }
            }

            return fatura;
        }

        /// <summary>
        /// All filters, carga included, go unchanged to the ADO object. With Completa, each
        /// returned invoice gets the same related loading as Carregar, one set of calls per row.
        /// For example, 100 invoices make 400 further loads, and up to 600 when all are
        /// receivables, which also load commissions and boleto.
        /// </summary>
        public List<Fatura> Listar(FaturaTipo tipoFatura, 
                                   Empresa empresa = null,
                                   FaturaStatus? status = null,
                                   bool? isBaixado = null,
                                   FaturaFiltroData? filtroData = FaturaFiltroData.Nenhum,
                                   DateTimeOffset? datai = null,
                                   DateTimeOffset? dataf = null,
                                   Pessoa pessoa = null,
                                   GrupoPessoa grupopessoa = null,
                                   FormaCobranca formacobranca = null,
                                   string documento = null,
                                   PlanoConta plano = null,
                                   bool? isBoletoEmitido = null,
                                   bool? isFiscal = null,
                                   bool? isDescontado = null,
                                   Venda venda = null,
                                   Dfe dfe = null,
                                   ConhecimentoTransporte conhecimento = null,
                                   Pessoa vendedor = null,
                                   bool isParceiro = false,
                                   bool? isProtestado = null,
                                   Conta contaboleto = null,
                                   CargaBusca carga = CargaBusca.Grade)
        {
            List<Fatura> lista = _IFaturaAdo.Listar(tipoFatura, empresa, status, isBaixado, filtroData, datai, dataf, pessoa, grupopessoa, formacobranca, documento, plano, isBoletoEmitido, isFiscal, isDescontado,venda,dfe,conhecimento,vendedor,isParceiro,isProtestado,contaboleto,carga);

            if (carga == CargaBusca.Completa)
            {
                foreach (var fatura in lista)
                {
                    fatura.Pessoa = new PessoaDal(_Conexao).Carregar(fatura.Pessoa.Id, CargaBusca.Simples);
                    fatura.FormaCobranca = new FormaCobrancaDal(_Conexao).Carregar(fatura.FormaCobranca.Id);
                    fatura.PlanoConta = new PlanoContaDal(_Conexao).Carregar(fatura.PlanoConta.Id);
                    fatura.CentrosCusto = new FaturaCentroCustoDal(_Conexao).Listar(fatura, CargaBusca.Grade);
                    if (fatura.Tipo == FaturaTipo.ContasReceber)
                    {
                        fatura.Comissoes = new FaturaComissaoDal(_Conexao).Listar(fatura);
                        fatura.Boleto = new FaturaBoletoDal(_Conexao).Carregar(fatura);
                    }
                }
            }

            return lista;
        }
    }
}
