/*
 * Saves, reads and deletes DFe documents through a PostgreSQL ADO object and records changes as
 * audit log rows on the shared connection. The full save and the single-field saves (access key,
 * session number, status) each start a transaction, read the stored row when logging is on, run
 * the ADO write, log and then commit only when InTransaction is set. Setting the status to
 * Cancelado on a DFe flagged IsNFePropria that is tied to a supplier return also reverses the
 * supplier credit from that return. That reversal runs in a transaction of its own when this call
 * committed. With a Completa load, Carregar and Listar assemble the DFe with its parties,
 * addresses, purchase, transport, billing, payment, items, totals and events through the other DAL
 * classes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lorlaren.Core.Model;
using Lorlaren.Core.Dal.Ado;
using Lorlaren.Tools;

namespace Lorlaren.Core.Dal
{
    public sealed class DfeDal : ClasseDal
    {
        /// <summary>
        /// Written as Log.Origem on every audit row from this class, including the credit-failure
        /// and partial-reversal notes.
        /// </summary>
        public const string TabelaOrigem = "Dfe";

		private IDfeAdo _IDfeAdo;

        public DfeDal(Conexao conexao) : base(conexao)
        {
            // Only PostgreSQL is supported; other database models throw NotImplementedException at
            // construction.
            switch (_Conexao.Configuracao.ModeloDatabase)
            {
                case ModeloDatabase.AdoPostgreSQL:
                    _IDfeAdo = new Ado.Postgresql.DfeAdoPg(_Conexao);
                    break;
                default:
                    throw new NotImplementedException();
            }
        }

        public void Salvar(Dfe dfe)
        {
            _Conexao.StartTransaction();
            Dfe dfeOld = null;
            //Buscando se existe, pois se não existir é inserção
            if (dfe.Id > 0 && !_Conexao.DesativarLogs)
            {
                 dfeOld = _IDfeAdo.Carregar(dfe.Id);
            }
            _IDfeAdo.Salvar(dfe);
            //Grava Log--------------------------------------------
			if (!_Conexao.DesativarLogs)
			{
				string descricao;
                // dfeOld is null when the Id is zero or has no stored row, and the entry is then
                // written as an insertion.
                if (dfeOld == null)
                {
                    descricao = $"Inseriu o dfe Id: {dfe.Id}{Environment.NewLine}{LogString(dfe)}";
                } else
                {
                    // The change entry holds the stored row's LogString under [Antes] and the new
                    // state under [Depois]; Codigo2 carries the document number so entries can
                    // also be found by it.
                    descricao = $"Alterou o dfe Id: {dfeOld.Id}" + Environment.NewLine +
                        "[Antes]" + Environment.NewLine + LogString(dfeOld) +
                        "[Depois]" + Environment.NewLine + LogString(dfe);
                }
				Log logBanco = new Log(){Origem = TabelaOrigem
					,Operacao = dfeOld == null ? TipoOperacaoLog.Inclusao : TipoOperacaoLog.Alteracao
					,Codigo = dfe.Id
					,Codigo2 = dfe.Numero
					,Descricao = descricao};
				new LogDal(_Conexao).Salvar(logBanco);
			}
            //-----------------------------------------------------
            if (InTransaction) { _Conexao.Commit(); }
        }

        public void SalvarChave(Dfe dfe)
        {
            _Conexao.StartTransaction();
            Dfe dfeOld = null;
            if (!_Conexao.DesativarLogs)
            {
                dfeOld = _IDfeAdo.Carregar(dfe.Id);
            }
            // While logging is on the stored row must exist, or ArgumentException is thrown before
            // anything is written. With logging off, no lookup is done and the ADO write runs
            // without this check.
            if (!_Conexao.DesativarLogs && dfeOld == null) { throw new ArgumentException($"Dfe não encontrado no banco de dados (id: {dfe.Id})"); }
            _IDfeAdo.SalvarChave(dfe);
            //Grava Log--------------------------------------------
			if (!_Conexao.DesativarLogs && dfeOld.ChaveAcesso != dfe.ChaveAcesso)
			{
				// A log row is written only when the access key differs from the stored one. The
				// && short-circuit keeps dfeOld, which is null when logging is off, from being
				// read.
				Log logBanco = new Log(){Origem = TabelaOrigem
					,Operacao = TipoOperacaoLog.Alteracao
					,Codigo = dfe.Id
					,Codigo2 = dfe.Numero
					,Descricao = $"Alterou a chave do dfe Id: {dfeOld.Id} de \"{dfeOld.ChaveAcesso}\" para \"{dfe.ChaveAcesso}\""};
				new LogDal(_Conexao).Salvar(logBanco);
			}
            //-----------------------------------------------------
            if (InTransaction) { _Conexao.Commit(); }
        }

        public void SalvarNumeroSessao(Dfe dfe)
        {
            _Conexao.StartTransaction();
            Dfe dfeOld = null;
            if (!_Conexao.DesativarLogs)
            {
                dfeOld = _IDfeAdo.Carregar(dfe.Id);
            }
            // Same existence rule as SalvarChave: with logging on, a missing row stops the call
            // before the write.
            if (!_Conexao.DesativarLogs && dfeOld == null) { throw new ArgumentException($"Dfe não encontrado no banco de dados (id: {dfe.Id})"); }
            _IDfeAdo.SalvarNumeroSessao(dfe);
            //Grava Log--------------------------------------------
			if (!_Conexao.DesativarLogs && dfeOld.NumeroSessao != dfe.NumeroSessao)
			{
				// Logged only when NumeroSessao changed, quoting the old and new values.
				Log logBanco = new Log(){Origem = TabelaOrigem
					,Operacao = TipoOperacaoLog.Alteracao
					,Codigo = dfe.Id
					,Codigo2 = dfe.Numero
					,Descricao = $"Alterou o número da sessão do dfe Id: {dfeOld.Id} de \"{dfeOld.NumeroSessao}\" para \"{dfe.NumeroSessao}\""};
				new LogDal(_Conexao).Salvar(logBanco);
			}
            //-----------------------------------------------------
            if (InTransaction) { _Conexao.Commit(); }
        }

        /// <summary>
        /// Definir o status somente
        /// </summary>
        /// <param name="dfe"></param>
        public void DefinirStatus(Dfe dfe)
        {
            // Follows the same lookup, existence check and write order as SalvarChave, but only
            // the status is written by the ADO call.
            _Conexao.StartTransaction();
            Dfe dfeOld = null;
            if (!_Conexao.DesativarLogs)
            {
                dfeOld = _IDfeAdo.Carregar(dfe.Id);
            }
            if (!_Conexao.DesativarLogs && dfeOld == null) { throw new ArgumentException($"Dfe não encontrado no banco de dados (id: {dfe.Id})"); }
            _IDfeAdo.DefinirStatus(dfe);
            //Grava Log--------------------------------------------
			if (!_Conexao.DesativarLogs && dfeOld.Status != dfe.Status)
			{
				// Logged only when Status changed; the full LogString of both states is kept.
				Log logBanco = new Log(){Origem = TabelaOrigem
					,Operacao = TipoOperacaoLog.Alteracao
					,Codigo = dfe.Id
					,Codigo2 = dfe.Numero
					,Descricao = $"Alterou o status do Dfe Id: {dfeOld.Id}." + Environment.NewLine +  "[Antes]" + LogString(dfeOld) + Environment.NewLine + "[Depois]" + LogString(dfe) + Environment.NewLine}; 
				new LogDal(_Conexao).Salvar(logBanco);
			}
            //-----------------------------------------------------
            bool transSource = InTransaction;
            // The status and its log are committed before any credit reversal, so a failure in the
            // reversal cannot undo the status. transSource records whether this call committed,
            // which decides below how the reversal is run.
            if (transSource) { _Conexao.Commit(); } //Forçando commit da transição principal

            //Se mudou para cancelado, estorna o crédito ao fornecedor
            if (dfe.Status == DfeStatus.Cancelado)
            {
                // When this call committed, the reversal runs in a fresh transaction. Any
                // exception rolls it back and goes to RegistrarFalhaCredito instead of
                // propagating, so the status change still stands for the caller.
                if (transSource)
                {
                    try
                    {
                        _Conexao.StartTransaction();
                        EstornarCreditoFornecedor(dfe);
                        _Conexao.Commit();
                    }
                    catch (Exception ex)
                    {
                        _Conexao.RollBack();
                        RegistrarFalhaCredito(dfe, ex);
                    }
                }
                else
                {
                    // Otherwise the reversal runs in the transaction left open for the caller, and
                    // any exception reaches the caller uncaught.
                    EstornarCreditoFornecedor(dfe);
                }
            }
        }

        /// <summary>
        /// Registra no log que o crédito/débito ao fornecedor não foi lançado na mudança
        /// de status (em transação própria — o status já está salvo, isto é auxiliar).
        /// </summary>
        private void RegistrarFalhaCredito(Dfe dfe, Exception ex)
        {
            // The failure is handed to Funcoes.GravarLog first, before the database note below is
            // attempted.
            Funcoes.GravarLog($"Falha ao lançar/estornar o crédito ao fornecedor da nota fiscal Id {dfe.Id} (status {dfe.Status})");
            Funcoes.GravarLog(ex);
            try
            {
                // The database note gets its own transaction after the reversal was rolled back.
                // If saving it fails, that transaction is rolled back and the error is passed to
                // Funcoes.GravarLog, not rethrown.
                _Conexao.StartTransaction();
                new LogDal(_Conexao).Salvar(new Log(){Origem = TabelaOrigem
                    ,Operacao = TipoOperacaoLog.Alteracao
                    ,Codigo = dfe.Id
                    ,Codigo2 = dfe.Numero
                    ,Descricao = $"Crédito ao fornecedor NÃO lançado na mudança de status para {dfe.Status} — conferir e lançar manualmente. Erro: {ex.Message}"});
                _Conexao.Commit();
            }
            catch (Exception exLog)
            {
                _Conexao.RollBack();
                Funcoes.GravarLog(exLog);
            }
        }

        /// <summary>
        /// Nota própria ligada a uma devolução ao fornecedor: o crédito lançado para a
        /// devolução deixa de valer se a nota for cancelada. Lança o débito
        /// correspondente — parcial se parte do crédito já foi usado em outras operações.
        /// </summary>
        private void EstornarCreditoFornecedor(Dfe dfe)
        {
            // The DFe is reloaded so IsNFePropria is read from the stored row rather than from the
            // caller's object. A missing row gives null, and null != true, so the method returns
            // with no effect, as it does for a DFe not flagged IsNFePropria.
            Dfe dfeAtual = _IDfeAdo.Carregar(dfe.Id);
            if (dfeAtual?.IsNFePropria != true) { return; }
            DevolucaoFornecedor devolucao = new DevolucaoFornecedorDal(_Conexao).CarregarPorDfe(dfeAtual);
            if (devolucao == null) { return; }
            PessoaCreditoDal pessoaCreditoDal = new PessoaCreditoDal(_Conexao);
            List<PessoaCredito> creditos = pessoaCreditoDal.ListarPorDevolucaoFornecedor(devolucao);
            // All credits tied to the return are summed, and a total of zero or less means nothing
            // to reverse. A positive sum guarantees at least one credit, so First() always has an
            // element, and the supplier is taken from it.
            decimal valorCredito = creditos.Sum(x => x.Valor);
            if (valorCredito <= decimal.Zero) { return; }
            Pessoa fornecedor = creditos.First().Pessoa;
            decimal saldo = pessoaCreditoDal.Saldo(fornecedor, FaturaTipo.ContasPagar);
            // The debit is capped by the supplier's current ContasPagar balance, with a negative
            // balance counted as zero. Example: credits of 300.00 and a balance of 120.00 give
            // 120.00; a balance of -50.00 gives 0, so no debit is saved; a balance of 500.00 gives
            // the full 300.00.
            decimal valorEstorno = Math.Min(valorCredito, Math.Max(saldo, decimal.Zero));
            if (valorEstorno > decimal.Zero)
            {
                // Stored with a negative Valor, dated now, for the DFe's company and linked to the
                // same return, so it is listed with that return's credits.
                pessoaCreditoDal.Salvar(new PessoaCredito()
                {
                    IdEmpresa = dfeAtual.IdEmpresa,
                    Pessoa = fornecedor,
                    Tipo = FaturaTipo.ContasPagar,
                    DataHora = DateTimeOffset.Now,
                    Valor = valorEstorno * -1,
                    Descricao = $"Débito gerado pelo cancelamento da nota fiscal {dfeAtual.Numero:N0} (série {dfeAtual.Serie}) da devolução ao fornecedor {devolucao.Id:N0}",
                    DevolucaoFornecedor = devolucao
                });
            }
            // Any part not reversed is logged for manual settlement. With 300.00 credited and
            // 120.00 reversed, the note asks for 180.00; with a balance of zero, the whole 300.00
            // is reported.
            if (valorEstorno < valorCredito)
            {
                new LogDal(_Conexao).Salvar(new Log(){Origem = TabelaOrigem
                    ,Operacao = TipoOperacaoLog.Alteracao
                    ,Codigo = dfeAtual.Id
                    ,Codigo2 = dfeAtual.Numero
                    ,Descricao = $"Cancelamento da nota fiscal {dfeAtual.Numero:N0}: o crédito do fornecedor {fornecedor.Id} era {valorCredito:C2}, " +
                        $"mas só {valorEstorno:C2} ainda estava disponível (o resto já foi usado). Acertar {valorCredito - valorEstorno:C2} manualmente."});
            }
        }

        public void LinkarRomaneio(Dfe dfe, RomaneioEntrega romaneio)
        {
            _Conexao.StartTransaction();
            // The link is written first and then logged. No stored row is read, so each call logs
            // a change without comparing it to an existing link.
            _IDfeAdo.LinkarRomaneio(dfe, romaneio);
            //Grava Log--------------------------------------------
            if (!_Conexao.DesativarLogs)
            {
                Log logBanco = new Log()
                {
                    Origem = TabelaOrigem,
                    Operacao = TipoOperacaoLog.Alteracao,
                    Codigo = dfe.Id,
                    Codigo2 = dfe.Numero,
                    Descricao = $"Linkou o Romaneio {romaneio.Id} ao Dfe Id: {dfe.Id}."
                };
                new LogDal(_Conexao).Salvar(logBanco);
            }
            //-----------------------------------------------------
            if (InTransaction) { _Conexao.Commit(); }
        }
        
        public void Excluir(long id)
        {
            _Conexao.StartTransaction();
            //Grava Log--------------------------------------------
            if (!_Conexao.DesativarLogs)
            {
                // Read before the delete so the removed DFe can be described in the log; if no row
                // exists, nothing is logged but the delete still runs.
                var dfeOld = _IDfeAdo.Carregar(id);
                if (dfeOld != null)
                {
                    Log logBanco = new Log()
                    {
                        Origem = TabelaOrigem,
                        Operacao = TipoOperacaoLog.Exclusao,
                        Codigo = dfeOld.Id,
                        Codigo2 = dfeOld.Numero,
                        Descricao = $"Excluiu o dfe Id: {dfeOld.Id}{Environment.NewLine}" +
                            "[Antes]" + LogString(dfeOld)
                    };
                    new LogDal(_Conexao).Salvar(logBanco);
                }
            }
            //-----------------------------------------------------
            _IDfeAdo.Excluir(id);
            if (InTransaction) { _Conexao.Commit(); }
        }

        /// <summary>
        /// The default load here is Completa, while Listar defaults to Grade.
        /// </summary>
        public Dfe Carregar(long id, CargaBusca carga = CargaBusca.Completa)
        {
            var dfe = _IDfeAdo.Carregar(id);
            if (dfe != null)
            {
                // With any load other than Completa, only the ADO row is returned and related
                // objects keep whatever the ADO filled in.
                if (carga == CargaBusca.Completa)
                {
                    // Emitente and Destinatario, when present, are replaced by fully loaded Pessoa
                    // objects; NaturezaOperacao is reloaded by its Id.
                    if (dfe.Emitente != null) { dfe.Emitente = new PessoaDal(_Conexao).Carregar(dfe.Emitente.Id, CargaBusca.Completa); }
                    if (dfe.Destinatario != null) { dfe.Destinatario = new PessoaDal(_Conexao).Carregar(dfe.Destinatario.Id, CargaBusca.Completa); }
                    dfe.NaturezaOperacao = new NaturezaOperacaoDal(_Conexao).Carregar(dfe.NaturezaOperacao.Id);
                    //Carregando endereços DFe
                    List<DfeEndereco> listaEnderecos = new DfeEnderecoDal(_Conexao).Listar(dfe, CargaBusca.Completa);
                    // Find returns the first address of each type or null, so a DFe without a
                    // delivery or pickup address leaves that property null.
                    dfe.EnderecoEntrega = listaEnderecos.Find(new Predicate<DfeEndereco>((DfeEndereco e) => { return e.Tipo == DfeEnderecoTipo.Entrega; }));
                    dfe.EnderecoRetirada = listaEnderecos.Find(new Predicate<DfeEndereco>((DfeEndereco e) => { return e.Tipo == DfeEnderecoTipo.Retirada; }));
                    //
                    dfe.DadosCompra = new DfeCompraDal(_Conexao).Carregar(dfe);
                    dfe.DadosExportacao = new DfeExportacaoDal(_Conexao).Carregar(dfe);
                    dfe.DadosTransporte = new DfeTransporteDal(_Conexao).Carregar(dfe, CargaBusca.Completa);
                    dfe.DadosCobranca = new DfeCobrancaDal(_Conexao).Carregar(dfe, CargaBusca.Completa);
                    dfe.DadosPagamento = new DfePagamentoDal(_Conexao).Carregar(dfe, CargaBusca.Completa);
                    // Referenced documents are loaded only here, not in the Completa branch of
                    // Listar.
                    dfe.DocumentosReferenciados = new DfeDoctoReferenciadoDal(_Conexao).Listar(dfe);
                    dfe.DadosCana = new DfeCanaDal(_Conexao).Carregar(dfe, CargaBusca.Completa);
                    dfe.Totais = new DfeTotalDal(_Conexao).Carregar(dfe);
                    dfe.EntradaEstoque = new DfeEntradaEstoqueDal(_Conexao).Carregar(dfe);
                    dfe.Itens = new DfeItemDal(_Conexao).Listar(dfe, null, null, false, CargaBusca.Completa);
                    // Events are looked up by access key, so they are loaded only when
                    // Funcoes.IsNotNull accepts ChaveAcesso.
                    if (Funcoes.IsNotNull(dfe.ChaveAcesso))
                    {
                        dfe.Eventos = new DfeEventoDal(_Conexao).Listar(dfe.ChaveAcesso);
                    }
                }
            }
            return dfe;
        }
        
        public List<Dfe> Listar(
			bool emissaoPropria
			, Empresa empresa
			, DfeAmbiente? ambiente = null
			, DfeTipo? tipo = null
			, string chave = null
			, DfeModelo[] modelos = null
			, DfeStatus[] status = null
			, int? serie = null
			, long? numero = null
			, DateTimeOffset? emissaoDataI = null
			, DateTimeOffset? emissaoDataF = null
			, DateTimeOffset? operacaoDataI = null
			, DateTimeOffset? operacaoDataF = null
			, Pessoa emitente = null
			, GrupoPessoa grupoemitente = null
			, Pessoa destinatario = null
			, GrupoPessoa grupodestinatario = null
			, NaturezaOperacao natureza = null
			, Produto produto = null
			, bool? isEntradaEstoque = null
			, RomaneioEntrega romaneio = null
			, CargaBusca carga = CargaBusca.Grade
		)
        {
            // Every filter and the load level are passed to the ADO unchanged; the ADO alone
            // applies the filtering.
            var dfes = _IDfeAdo.Listar(
                emissaoPropria
				, empresa
                , ambiente
                , tipo
                , chave
                , modelos
                , status
                , serie
                , numero
                , emissaoDataI
                , emissaoDataF
                , operacaoDataI
                , operacaoDataF
                , emitente
                , grupoemitente
                , destinatario
                , grupodestinatario
                , natureza
				, produto
                , isEntradaEstoque
                , romaneio
                , carga
            );
            // Completa starts a separate set of DAL loads for every row, so work grows with the
            // number of rows. Here, unlike Carregar, addresses use a Simples load and referenced
            // documents are not loaded.
            if (carga == CargaBusca.Completa)
            {
                foreach (var d in dfes)
                {
                    // ?.Id > 0 is false for a null party, so rows without an emitter or recipient
                    // keep that property unchanged.
                    if (d.Emitente?.Id > 0) { d.Emitente = new PessoaDal(_Conexao).Carregar(d.Emitente.Id, CargaBusca.Completa); }
                    if (d.Destinatario?.Id > 0) { d.Destinatario = new PessoaDal(_Conexao).Carregar(d.Destinatario.Id, CargaBusca.Completa); }
                    d.NaturezaOperacao = new NaturezaOperacaoDal(_Conexao).Carregar(d.NaturezaOperacao.Id);
					//Carregando endereços DFe
                    List<DfeEndereco> listaEnderecos = new DfeEnderecoDal(_Conexao).Listar(d, CargaBusca.Simples);
                    d.EnderecoEntrega = listaEnderecos.Find(new Predicate<DfeEndereco>((DfeEndereco e) => { return e.Tipo == DfeEnderecoTipo.Entrega; }));
                    d.EnderecoRetirada = listaEnderecos.Find(new Predicate<DfeEndereco>((DfeEndereco e) => { return e.Tipo == DfeEnderecoTipo.Retirada; }));
                    //
                    d.DadosCompra = new DfeCompraDal(_Conexao).Carregar(d);
                    d.DadosExportacao = new DfeExportacaoDal(_Conexao).Carregar(d);
                    d.DadosTransporte = new DfeTransporteDal(_Conexao).Carregar(d, CargaBusca.Completa);
                    d.DadosCobranca = new DfeCobrancaDal(_Conexao).Carregar(d, CargaBusca.Completa);
                    d.DadosPagamento = new DfePagamentoDal(_Conexao).Carregar(d, CargaBusca.Completa);
                    d.DadosCana = new DfeCanaDal(_Conexao).Carregar(d, CargaBusca.Completa);
                    d.Totais = new DfeTotalDal(_Conexao).Carregar(d);
                    d.EntradaEstoque = new DfeEntradaEstoqueDal(_Conexao).Carregar(d);
                    d.Itens = new DfeItemDal(_Conexao).Listar(d, null, null, false, CargaBusca.Completa);
                    if (Funcoes.IsNotNull(d.ChaveAcesso))
                    {
                        d.Eventos = new DfeEventoDal(_Conexao).Listar(d.ChaveAcesso);
                    }
                }
            }
            return dfes;
        }

		/// <summary>
		/// Builds the single-text snapshot used under [Antes] and [Depois]. Numbers use N0 with
		/// group separators, dates use dd/MM/yyyy HH:mm:ss, and enums show the text from
		/// Funcoes.GetEnumDescription.
		/// </summary>
		private string LogString(Dfe dfe)
		{
			//Não logando algumas observações(Stand e produtividade) e informações do transporte e clichê, pois não está sendo utilizado no momento
			return $"Id: {dfe.Id} Id Empresa: {dfe.IdEmpresa} Emissão Propria: {(dfe.EmissaoPropria == true ? "Sim" : "Não")} Importou Xml: {(dfe.ImportacaoXml == true ? "Sim" : "Não")} " +
					"Modelo: " + Funcoes.GetEnumDescription(dfe.Modelo) +
					" Status: " + Funcoes.GetEnumDescription(dfe.Status) +
					" Versão: " + dfe.Versao +
					" Versão Aplicativo: " + dfe.VersaoAplicativo + Environment.NewLine +
					$"Série: {dfe.Serie:N0} Número: {dfe.Numero:N0} Emitente: {dfe.Emitente?.Id} Desinatário: {dfe.Destinatario?.Id} Data Hora Emissão: {dfe.DataHoraEmissao:dd/MM/yyyy HH:mm:ss} " +
					$"Data e Hora Operação: {dfe.DataHoraOperacao:dd/MM/yyyy HH:mm:ss} Natureza Operação: {dfe.NaturezaOperacao.Id} Ambiente: {Funcoes.GetEnumDescription(dfe.Ambiente)} Tipo: {Funcoes.GetEnumDescription(dfe.Tipo)} " +
				    "Tipo emissão: " + Funcoes.GetEnumDescription(dfe.TipoEmissao) +
				    " Finalidade: " + Funcoes.GetEnumDescription(dfe.Finalidade) +
					" Consumidor Final: " + (dfe.IsConsumidorFinal ? "Sim" : "Não") +
					"Presença Comprador: " + Funcoes.GetEnumDescription(dfe.PresencaComprador) +
					" Cnpj Cupom: " + Funcoes.FormatoCpfCnpj(dfe.CnpjCupom) +
					" Nome Cupom:" + dfe.NomeCupom + Environment.NewLine +
					"Informações Complementares: " + dfe.InformacoesComplementares + Environment.NewLine +
                    "Informações Adicionais Fisco: " + dfe.InformacoesAdicionaisFisco + Environment.NewLine +
					"Chave Acesso: " + dfe.ChaveAcesso + " Protocolo Emissão: " + dfe.ProtocoloEmissao + " Msg Emissão Código: " + dfe.MsgEmissaoCodigo + " Msg Emissão Mensagem " + dfe.MsgEmissaoMensagem + Environment.NewLine +
					$"Chave Acesso Cancelamento: {dfe.ChaveAcessoCancelamento} Data e Hora contingência: {dfe.DataHoraContingencia} Justificativa contingência: {dfe.JustificativaContingencia}";
		}
    }
}
