/*
 * Saves, links to an invoice, deletes, loads and lists transport documents, handing storage to the
 * PostgreSQL ADO implementation picked in the constructor. Each write opens a transaction on the
 * shared Conexao and, unless the connection has DesativarLogs set, writes a change log through
 * LogDal. It then performs the ADO write and commits when InTransaction is true. The log text
 * compares snapshots made by LogString, so the previous state is read from the database before the
 * write. Complete loads replace the emitter, the cities and the DF-e references with objects
 * fetched by other DAL classes on the same connection.
 */
using System;
using System.Collections.Generic;
using Lorlaren.Tools;

namespace Lorlaren.Core.Dal
{
    public sealed class ConhecimentoTransporteDal : ClasseDal
    {
        public const string TabelaOrigem = "Conhecimento de Transporte";
        Core.Dal.Ado.IConhecimentoTransporteAdo _IConhecimentoTransporteAdo;
        /// <summary>
        /// Construtor da classe.
        /// </summary>
        public ConhecimentoTransporteDal(Conexao conexao) : base(conexao)
        {
            // Only the PostgreSQL model is supported; any other value throws here, so an instance
            // never exists without an ADO backend.
            switch (_Conexao.Configuracao.ModeloDatabase)
            {
                case ModeloDatabase.AdoPostgreSQL:
                    _IConhecimentoTransporteAdo = new Core.Dal.Ado.Postgresql.ConhecimentoTransporteAdoPg(_Conexao);
                    break;
                default:
                    throw new NotImplementedException();
            }
        }
        /// <summary>
        /// Salva o conhecimento no banco de dados
        /// </summary>
        /// <param name="conhecimento"></param>
        public void Salvar(Model.ConhecimentoTransporte conhecimento)
        {
            // StartTransaction does nothing when NaoTransacionar is set, and reuses a transaction
            // already open on the connection.
            _Conexao.StartTransaction();
            Model.ConhecimentoTransporte ConhecimentoAntigo = null;
            //Faz a carga do conhecimento caso esteja alterando o mesmo(para comparar no log)
            if (conhecimento.Id > 0 && !_Conexao.DesativarLogs)
            {
                // The old record is read before the ADO save overwrites it; an Id of 0 or less
                // counts as a new record and skips this read.
                ConhecimentoAntigo = _IConhecimentoTransporteAdo.Carregar(conhecimento.Id);
            }
            _IConhecimentoTransporteAdo.Salvar(conhecimento);
            //Faz o log das tabelas envolvidas caso o usuario esteja habilitado os logs na conexão
            if (!_Conexao.DesativarLogs)
            {
                string descricao = string.Empty;
                // A null old record means insert: either Id was not positive or Carregar found
                // nothing for it, and in both cases the log says Inclusao.
                if (ConhecimentoAntigo == null)
                {
                    // The Id is read after the ADO save, so the text shows whatever Id the entity
                    // holds at that point.
                    descricao = $"Inseriu o conhecimento Id: {conhecimento.Id}{Environment.NewLine}{LogString(conhecimento)}";
                }
                else
                {
                    descricao = $"Alterou o conhecimento Id: {conhecimento.Id}{Environment.NewLine}" +
                    $"[Antes]{Environment.NewLine}" +
                    $"{LogString(ConhecimentoAntigo)}" +
                    $"[Depois]{Environment.NewLine}" +
                    $"{LogString(conhecimento)}";
                }
                Model.Log logCriarOuAlterar = new Model.Log()
                {
                    Origem = TabelaOrigem,
                    Operacao = ConhecimentoAntigo == null ? Model.TipoOperacaoLog.Inclusao : Model.TipoOperacaoLog.Alteracao,
                    Codigo = conhecimento.Id,
                    Descricao = descricao
                };
                new LogDal(_Conexao).Salvar(logCriarOuAlterar);
            }
            // Commit runs only when InTransaction is true; with NaoTransacionar set,
            // StartTransaction opened nothing to commit.
            if (InTransaction)
                _Conexao.Commit();
        }

        /// <summary>
        /// The log says "Linkou" when fatura?.Id is above 0 and "Deslinkou" otherwise. For example,
        /// a null fatura gives null &gt; 0, which is false, and leaves an empty Id in the text. The
        /// log is written before the ADO link, and only if the document still loads.
        /// </summary>
        public void LinkarFatura(Model.ConhecimentoTransporte conhecimento, Model.Fatura fatura)
        {
            _Conexao.StartTransaction();
            if (!_Conexao.DesativarLogs)
            {
                Model.ConhecimentoTransporte conhecimentoAtual = _IConhecimentoTransporteAdo.Carregar(conhecimento.Id);
                if (conhecimentoAtual != null)
                {
                    Model.Log Log = new Model.Log()
                    {
                        Origem = TabelaOrigem,
                        Operacao = Model.TipoOperacaoLog.LinkarFatura,
                        Codigo = conhecimentoAtual.Id,
                        Descricao = $"{((fatura?.Id > 0) ? "Linkou" : "Deslinkou")} a fatura Id: {fatura?.Id} ao conhecimento Id: {conhecimento.Id}"
                    };
                    new LogDal(_Conexao).Salvar(Log);
                }
            }
            _IConhecimentoTransporteAdo.LinkarFatura(conhecimento, fatura);
            if (InTransaction)
                _Conexao.Commit();
        }
        /// <summary>
        /// Exclui um conhecimento de transporte com o Id indicado
        /// </summary>
        /// <param name="id">Identificador do conhecimento</param>
        public void Excluir(long id)
        {
            _Conexao.StartTransaction();
            if (!_Conexao.DesativarLogs)
            {
                // Loaded before deletion, because afterwards the record could not be read for the
                // log; an Id that is not found logs nothing, but the ADO delete still runs.
                Model.ConhecimentoTransporte conhecimentoEx = _IConhecimentoTransporteAdo.Carregar(id);
                if (conhecimentoEx != null)
                {
                    Model.Log excluirConhecimento = new Model.Log()
                    {
                        Origem = TabelaOrigem,
                        Operacao = Model.TipoOperacaoLog.Exclusao,
                        Codigo = conhecimentoEx.Id,
                        Descricao = $"Excluiu o conhecimento Id: {conhecimentoEx.Id}" +
                        $"{Environment.NewLine}[Antes]{LogString(conhecimentoEx)}"
                    };
                    new LogDal(_Conexao).Salvar(excluirConhecimento);
                }
            }
            _IConhecimentoTransporteAdo.Excluir(id);
            if (InTransaction)
                _Conexao.Commit();
        }



        /// <summary>
        /// Returns null when the Id is not found. With CargaBusca.Completa the emitter is reloaded
        /// at Grade detail, the DF-e list at Simples detail, and each city only when its Id is
        /// positive; other levels return the ADO object unchanged.
        /// </summary>
        public Model.ConhecimentoTransporte Carregar(long id, Model.CargaBusca carga = Model.CargaBusca.Completa)
        {
            var retorno = _IConhecimentoTransporteAdo.Carregar(id);
            if (carga == Model.CargaBusca.Completa && retorno != null)
            {
                retorno.Emitente = new Dal.PessoaDal(_Conexao).Carregar(retorno.Emitente.Id, Model.CargaBusca.Grade);
                retorno.DfesProxy = new Dal.DfeConhecimentoTransporteDal(_Conexao).Listar(conhecimento: retorno, carga: Model.CargaBusca.Simples);
                // A null city gives null > 0, which is false, so the reference is kept without a
                // lookup.
                if (retorno.CidadeOrigem?.Id > 0)
                {
                    retorno.CidadeOrigem = new CidadeDal(_Conexao).Carregar(retorno.CidadeOrigem.Id);
                }
                if (retorno.CidadeDestino?.Id > 0)
                {
                    retorno.CidadeDestino = new CidadeDal(_Conexao).Carregar(retorno.CidadeDestino.Id);
                }
            }
            return retorno;
        }

        /// <summary>
        /// Every filter defaults to null, and carga is passed to the ADO query too. With Completa
        /// each item then needs two to four more loads, e.g. 10 documents with both cities set cost
        /// 40 extra loads.
        /// </summary>
        public List<Model.ConhecimentoTransporte> Listar(Model.Empresa empresa = null, Model.Pessoa emitente = null, DateTime? dataEmissaoI = null, DateTime? dataEmissaoF = null, DateTime? dataServicoI = null, DateTime? dataServicoF = null, string serie = null, string numero = null, Model.Fatura fatura = null, Model.CargaBusca carga = Model.CargaBusca.Grade)
        {
            var retorno = _IConhecimentoTransporteAdo.Listar(empresa, emitente, dataEmissaoI, dataEmissaoF, dataServicoI, dataServicoF, serie, numero, fatura, carga);
            if (carga == Model.CargaBusca.Completa)
            {
                foreach (var c in retorno)
                {
                    c.Emitente = new Dal.PessoaDal(_Conexao).Carregar(c.Emitente.Id, Model.CargaBusca.Grade);
                    c.DfesProxy = new Dal.DfeConhecimentoTransporteDal(_Conexao).Listar(conhecimento: c, carga: Model.CargaBusca.Simples);
                    if (c.CidadeOrigem?.Id > 0)
                    {
                        c.CidadeOrigem = new CidadeDal(_Conexao).Carregar(c.CidadeOrigem.Id);
                    }
                    if (c.CidadeDestino?.Id > 0)
                    {
                        c.CidadeDestino = new CidadeDal(_Conexao).Carregar(c.CidadeDestino.Id);
                    }
                }
            }
            return retorno;
        }

        /// <summary>
        /// Gera uma string que representa a entidade para ser salvo nos logs.
        /// </summary>
        string LogString(Model.ConhecimentoTransporte conhecimento)
        {
            // Money fields use the C2 currency format and rates use N2, both following the current
            // culture; dates use dd/MM/yyyy and enums use GetEnumDescription.
            return $"Id: {conhecimento.Id} Empresa: {conhecimento.IdEmpresa} Série: {conhecimento.Serie} Número: {conhecimento.Numero}{Environment.NewLine}" +
                $"Chave Acesso: {conhecimento.ChaveAcesso} Data do documento: {conhecimento.DataDocumento:dd/MM/yyyy} Data do serviço: {conhecimento.DataDocumento:dd/MM/yyyy} " +
                $"Tipo de Frete: {conhecimento.TipoFrete.GetEnumDescription()} Cfop: {conhecimento.Cfop} Valor do serviço: {conhecimento.ValorServico:C2} Desconto: {conhecimento.Desconto:C2} " +
                $"Valor do documento: {conhecimento.ValorDocumento:C2}{Environment.NewLine}" +
                $"Icms Cst: {conhecimento.IcmsCst} Icms Redução: {conhecimento.IcmsReducao:N2}% Icms Base Calculo: {conhecimento.IcmsBaseCalculo:C2} Icms Aliquota: {conhecimento.IcmsAliquota:N2}% " +
                $"Icms Valor: {conhecimento.IcmsValor}";
        }
    }
}
