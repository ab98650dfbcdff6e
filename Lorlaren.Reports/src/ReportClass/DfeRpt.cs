/*
 * Prints Brazilian fiscal documents and Dfe listings through FastReport templates, with an
 * optional ESC/POS path for NFC-e receipts. Each Dfe or event printing entry point first gets the
 * XML and logs it. The XML comes from the database, or, for a pending NF-e, is built from the
 * model. It then passes the XML to a string-based overload that parses it into the library's
 * nfeProc or procEventoNFe classes. Those overloads register the parsed object as a report data
 * source, load a .frx template, fill parameters and hand the report to the inherited Executar.
 * Every template is looked up first as a file in the configured reports folder, falling back to
 * the embedded resource.
 */
using DFe.Classes.Flags;
using DFe.Utils;
using FastReport;
using FastReport.Data;
using NFe.Classes;
using NFe.Classes.Informacoes.Identificacao.Tipos;
using NFe.Classes.Servicos.Consulta;
using OpenAC.Net.EscPos.Commom;
using Lorlaren.Business;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.DFe;
using Lorlaren.Reports.Properties;
using Lorlaren.Tools;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Lorlaren.Reports.ReportClass
{
    /// <summary>
    /// Classe para impressão de documentos fiscais.
    /// Esta classe pode ser usada para impressão de documetnos em termicas.
    /// </summary>
    public sealed class DfeRpt : ReportBase
    {
        /// <summary>
        /// Dispatches on the document model: NF-e and NFC-e go to their own printing paths, SAT
        /// throws NotImplementedException, and any other model value falls through the switch and
        /// does nothing.
        /// </summary>
        public void Imprimir(Dfe dfe)
        {
            switch (dfe.Modelo)
            {
                case DfeModelo.NFe:
                    ImprimirNFe(dfe);
                    break;
                case DfeModelo.NFCe:
                    ImprimirNFCe(dfe);
                    break;
                case DfeModelo.Sat:
                    throw new NotImplementedException("SAT descontinuado");
            }
        }

        /// <summary>
        /// Obtains the NF-e XML from one of two sources and then delegates to the string overload.
        /// A pending Dfe has no stored XML yet, so its XML is rebuilt from the model and the
        /// company data as a preview. Any other status needs an access key and reads the stored XML
        /// by that key.
        /// </summary>
        public void ImprimirNFe(Dfe dfe)
        {
            string xmlString = string.Empty;

            Funcoes.GravarLog($"[ImprimirNFe]{Environment.NewLine}Dfe.: {dfe.Id}");

            if (dfe.Status == DfeStatus.Pendente)
            {
                // Only NF-e can be previewed while pending; a pending document of any other model,
                // for example an NFC-e passed to this public method directly, throws
                // ArgumentException.
                if (new DfeModelo[] { DfeModelo.NFe }.Contains(dfe.Modelo))
                {
                    Empresa empresa;

                    using (var contexto = new Conexao())
                    {
                        // The company is loaded with full detail inside its own connection, which
                        // is closed before the NF-e conversion starts.
                        empresa = new EmpresaDal(contexto).Carregar(dfe.IdEmpresa, CargaBusca.Completa);
                    }

                    // The Nfe object is created only to supply ZeusConfiguracaoServico to the
                    // conversion and is disposed right after the XML is serialized. Only the NFe
                    // part of nfeProc is assigned, so the preview carries no protocol.
                    using (Nfe nfe = new Nfe(dfe.Modelo, empresa))
                    {
                        xmlString = FuncoesXml.ClasseParaXmlString(new nfeProc() { NFe = NfeHelper.ToZeusNfe(dfe, empresa, nfe.ZeusConfiguracaoServico) });

                        Funcoes.GravarLog("[Pré-visualizar NFe]" + Environment.NewLine + xmlString);
                    }
                }
                else
                {
                    throw new ArgumentException($"Não é possível pré-visualizar um Dfe do modelo \"{Funcoes.GetEnumDescription(dfe.Modelo)}\"");
                }
            }
            else
            {
                if (Funcoes.IsNull(dfe.ChaveAcesso))
                    throw new ArgumentException("A chave de acesso do Dfe não foi preenchida");

                using (var contexto = new Conexao())
                {
                    // XmlContent is read from the record found by the access key; a null content
                    // is rejected just below with ArgumentException.
                    xmlString = new DfeXmlDal(contexto).Carregar(dfe.ChaveAcesso).XmlContent;
                }

                if (xmlString == null)
                    throw new ArgumentException("Xml não localizado no banco de dados");
            }

            // Total taxes are shown only when the document's nature of operation matches the
            // configured sales nature by Id. Because both sides use null propagation, a missing
            // nature on the document together with a missing configured one also compares equal
            // (null == null) and yields true.
            bool exibeTotalTributos = dfe.NaturezaOperacao?.Id == Configuracao.Current.ConfiguracaoDfe?.NaturezaOperacaoVenda?.Id;
            bool doctoCancelado = dfe.Status == DfeStatus.Cancelado;
            bool emissaoPropria = dfe.EmissaoPropria;

            ImprimirNFe(xmlString, doctoCancelado, exibeTotalTributos, emissaoPropria);
        }

        /// <summary>
        /// Parses the XML, builds the printed messages and fills the portrait NF-e template. The
        /// emissaoPropria flag decides whether a bare NFe without the processing wrapper is
        /// accepted.
        /// </summary>
        public void ImprimirNFe(string xml, bool doctoCancelado, bool exibeTotalTributos, bool emissaoPropria)
        {
            Funcoes.GravarLog("[ImprimirNFe]" + Environment.NewLine + "Xml:" + xml);

            var nfeProc = new nfeProc();
            // Matching is done on the lower-cased raw text. The <nfeproc test must come first
            // because that string also contains <nfe. A bare <nfe document is accepted only for
            // own-issued notes, and any other input throws ArgumentException.
            if (xml.ToLower().Contains("<nfeproc"))
            {
                nfeProc = nfeProc.CarregarDeXmlString(xml);
            }
            else if (emissaoPropria && xml.ToLower().Contains("<nfe"))
            {
                // Here only NFe is assigned and protNFe is not, so for a normal emission the
                // protocol block shows the no-authorization text.
                nfeProc.NFe = FuncoesXml.XmlStringParaClasse<NFe.Classes.NFe>(xml, false);
            }
            else
            {
                throw new ArgumentException("Xml inválido");
            }

            string mensagem = string.Empty;
            string resumoCanhoto = string.Empty;
            string contingenciaDescricao = string.Empty;
            string contingenciaValor = string.Empty;
            string consultaAutenticidade = string.Empty;

            // The five texts are outputs filled by reference and are passed to the report as
            // parameters below.
            DefineMensagensNFe(nfeProc, doctoCancelado, string.Empty, ref resumoCanhoto, ref mensagem, ref contingenciaDescricao, ref contingenciaValor, ref consultaAutenticidade);

            using (Report report = GetReport())
            {
                // The third argument lets FastReport expose nested properties of nfeProc down to
                // 20 levels, so objects such as infNFe and protNFe are reachable from the
                // template.
                report.RegisterData(new nfeProc[] { nfeProc }, "NFe", 20);
                report.GetDataSource("NFe").Enabled = true;

                // A template file in the configured reports folder takes precedence over the
                // embedded rptNFeRetrato resource, so the layout can change without rebuilding.
                if (File.Exists(Path.Combine(ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptNFeRetrato.frx")))
                {
                    report.Load(Path.Combine(ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptNFeRetrato.frx"));
                }
                else
                {
                    report.Load(new MemoryStream(Resources.rptNFeRetrato));
                }

                report.SetParameterValue("ResumoCanhoto", resumoCanhoto);
                report.SetParameterValue("Mensagem", mensagem);
                report.SetParameterValue("ConsultaAutenticidade", consultaAutenticidade);
                report.SetParameterValue("ContingenciaDescricao", contingenciaDescricao);
                report.SetParameterValue("ContingenciaValor", contingenciaValor);
                // ContingenciaID is always sent empty; the contingency data printed comes from
                // ContingenciaDescricao and ContingenciaValor.
                report.SetParameterValue("ContingenciaID", string.Empty);

                report.SetParameterValue("DuasLinhas", true);
                report.SetParameterValue("QuebrarLinhasObservacao", true);
                // The ISSQN section is enabled only when the note has an ISSQN total block; the
                // null-conditional chain also treats a missing NFe, infNFe or total as no ISSQN.
                report.SetParameterValue("ImprimirISSQN", nfeProc.NFe?.infNFe?.total?.ISSQNtot != null);
                report.SetParameterValue("ImprimirDescPorc", false);
                report.SetParameterValue("ImprimirTotalLiquido", false);
                report.SetParameterValue("ExibeCampoFatura", false);
                report.SetParameterValue("ExibirTotalTributos", exibeTotalTributos);
                // Display settings fixed in code: unit values use 2 decimals and item quantities
                // use 4. DataHoraImpressao is the local time when the parameters are set.
                report.SetParameterValue("DecimaisValorUnitario", 2);
                report.SetParameterValue("DecimaisQuantidadeItem", 4);
                report.SetParameterValue("DataHoraImpressao", DateTime.Now);
                report.SetParameterValue("EmissaoPropria", emissaoPropria);

                Executar(report);
            }
        }

        /// <summary>
        /// Loads the event XML and the XML of the document it refers to, each by its own key and in
        /// its own connection, then prints both through the string overload.
        /// </summary>
        public void ImprimirEvento(DfeEvento evento)
        {
            string xmlEvento, xmlNfe;

            using (var contexto = new Conexao())
            {
                xmlNfe = new DfeXmlDal(contexto).Carregar(evento.ChaveDfe).XmlContent;
            }

            using (var contexto = new Conexao())
            {
                xmlEvento = new DfeXmlDal(contexto).Carregar(evento.ChaveEvento).XmlContent;
            }

            ImprimirEvento(xmlEvento, xmlNfe);
        }

        /// <summary>
        /// Both XML strings must be processed wrappers: the event must contain &lt;proceventonfe
        /// and the note &lt;nfeproc, compared in lower case. Otherwise ArgumentException is thrown
        /// before any report is created.
        /// </summary>
        public void ImprimirEvento(string xmlEvento, string xmlNfe)
        {
            Funcoes.GravarLog("[ImprimirEvento]" + Environment.NewLine + "Xml Evento:" + xmlEvento + Environment.NewLine + "Xml NFe:" + xmlNfe);

            procEventoNFe procEvento;
            if (xmlEvento.ToLower().Contains("<proceventonfe"))
            {
                procEvento = FuncoesXml.XmlStringParaClasse<procEventoNFe>(xmlEvento, false);
            }
            else
            {
                throw new ArgumentException("Xml do evento inválido inválido");
            }

            nfeProc nfeProc = new nfeProc();
            if (xmlNfe.ToLower().Contains("<nfeproc"))
            {
                nfeProc = nfeProc.CarregarDeXmlString(xmlNfe);
            }
            else
            {
                throw new ArgumentException("Xml da NFe inválido");
            }

            using (Report report = GetReport())
            {
                // The note and the event become two separate data sources, NFe and procEventoNFe,
                // each wrapped in a one-element array and enabled before the template is loaded.
                report.RegisterData(new nfeProc[] { nfeProc }, "NFe", 20);
                report.GetDataSource("NFe").Enabled = true;

                report.RegisterData(new procEventoNFe[] { procEvento }, "procEventoNFe", 20);
                report.GetDataSource("procEventoNFe").Enabled = true;

                if (File.Exists(Path.Combine(ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptNFeEvento.frx")))
                {
                    report.Load(Path.Combine(ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptNFeEvento.frx"));
                }
                else
                {
                    report.Load(new MemoryStream(Resources.rptNFeEvento));
                }

                Executar(report);
            }
        }

        /// <summary>
        /// Reads the stored NFC-e XML by access key and passes it on with the cancellation flag.
        /// Unlike the NF-e path there is no pending-preview branch, so this depends on XML already
        /// stored under ChaveAcesso.
        /// </summary>
        public void ImprimirNFCe(Dfe dfe)
        {
            string xmlString;

            using (var contexto = new Conexao())
            {
                xmlString = new DfeXmlDal(contexto).Carregar(dfe.ChaveAcesso).XmlContent;
            }

            Funcoes.GravarLog(string.Format($"[ImprimirNFce]{Environment.NewLine}Dfe.: {dfe.Id}{Environment.NewLine}"));

            bool doctoCancelado = dfe.Status == DfeStatus.Cancelado;

            ImprimirNFCe(xmlString, doctoCancelado);
        }

        /// <summary>
        /// Marks the output as thermal, then uses the local DfeEscPos setting to choose between
        /// direct ESC/POS printing and a FastReport template.
        /// </summary>
        public void ImprimirNFCe(string xml, bool doctoCancelado)
        {
            IsImpressaoTermica = true;

            Funcoes.GravarLog("[ImprimirNFce]" + Environment.NewLine + "Xml:" + xml);

            if (ConfiguracaoLocal.Current.ConfiguracaoImpressao.DfeEscPos)
            {
                // In the ESC/POS path the raw XML goes to NFCePrinter unparsed. The logo comes
                // from the current session's company and the printer from the local configuration.
                Gerene.DFe.EscPos.NFCePrinter nFCePrinter = new Gerene.DFe.EscPos.NFCePrinter();

                nFCePrinter.ProdutoDuasLinhas = true;
                nFCePrinter.CortarPapel = true;
                nFCePrinter.Logotipo = Sessao.Current.Acesso.Empresa.LogotipoRelatorioTermica;
                nFCePrinter.Impressora = ConfiguracaoLocal.Current.ConfiguracaoImpressao.ImpressoraTermica;
                nFCePrinter.UsarBarrasComoCodigo = false;
                // Only the EscPos model uses the ESC/POS protocol. Every other model gets
                // EscBema.
                nFCePrinter.Protocolo = ConfiguracaoLocal.Current.ConfiguracaoImpressao.ModeloEscPos == ModeloEscPos.EscPos ? ProtocoloEscPos.EscPos : ProtocoloEscPos.EscBema;
                nFCePrinter.DocumentoCancelado = doctoCancelado;

                nFCePrinter.Imprimir(xml);
            }
            else
            {
                using (Report report = GetReport())
                {
                    var nfceProc = new nfeProc();

                    // Unlike the ESC/POS path, the report path accepts only processed <nfeproc XML
                    // and throws ArgumentException otherwise.
                    if (xml.ToLower().Contains("<nfeproc"))
                    {
                        nfceProc = nfceProc.CarregarDeXmlString(xml);
                    }
                    else
                    {
                        throw new ArgumentException("Xml da NFe inválido");
                    }

                    // The data source name here is NFCe, distinct from the NFe name used by the
                    // NF-e templates.
                    report.RegisterData(new nfeProc[] { nfceProc }, "NFCe", 20);
                    report.GetDataSource("NFCe").Enabled = true;

                    if (File.Exists(Path.Combine(ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptNFCe.frx")))
                    {
                        report.Load(Path.Combine(ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptNFCe.frx"));
                    }
                    else
                    {
                        report.Load(new MemoryStream(Resources.rptNFCe));
                    }

                    // Cancellation reaches this template only through the NfceCancelado parameter;
                    // no message texts are computed for NFC-e.
                    report.SetParameterValue("NfceCancelado", doctoCancelado);

                    Executar(report);
                }
            }
        }

        /// <summary>
        /// Prints a single Dfe through the A4 service listing template, clearing the thermal flag
        /// first.
        /// </summary>
        public void ListagemAtendimento(Dfe dfe)
        {
            IsImpressaoTermica = false;

            using (Report report = GetReport())
            {
                // Unlike the XML-based prints, the model object itself is the data source, and
                // RegisterData uses its default nesting depth.
                report.RegisterData(new Dfe[] { dfe }, "Dfe");
                report.GetDataSource("Dfe").Enabled = true;

                if (File.Exists(Path.Combine(ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptDfeAtendimentos_A4.frx")))
                {
                    report.Load(Path.Combine(ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptDfeAtendimentos_A4.frx"));
                }
                else
                {
                    report.Load(new MemoryStream(Resources.rptDfeAtendimentos_A4));
                }

                Executar(report);
            }
        }

        #region Métodos Auxialiares

        /// <summary>
        /// Derives the texts printed around the NF-e: the stub summary, the status message, the
        /// protocol or contingency block and the authenticity notice. It reads the environment, the
        /// emission type and the protocol status code (cStat). In production, doctoCancelado forces
        /// the cancellation texts even without a protocol. NFe.infNFe with ide, dest and
        /// total.ICMSTot must be present, since the stub summary dereferences them without checks.
        /// </summary>
        private void DefineMensagensNFe(nfeProc nfeProc, bool doctoCancelado, string chaveContigencia, ref string resumoCanhoto, ref string mensagem, ref string contingenciaDescricao, ref string contingenciaValor, ref string consultaAutenticidade)
        {
            // vNF is formatted as currency in the current culture; for example, 1234.5 under pt-BR
            // prints as R$ 1.234,50.
            resumoCanhoto = $"Emissão: {nfeProc.NFe.infNFe.ide.dhEmi: dd/MM/yyyy} Dest/Reme: {nfeProc.NFe.infNFe.dest.xNome} Valor Total: {nfeProc.NFe.infNFe.total.ICMSTot.vNF:C}";

            consultaAutenticidade = "Consulta de autenticidade no portal nacional da NF-e" + Environment.NewLine +
                "www.nfe.fazenda.gov.br/portal ou no site da Sefaz autorizadora";

            //mensagem
            if (nfeProc.NFe.infNFe.ide.tpAmb == TipoAmbiente.Homologacao)
            {
                // In the test environment the message is always the homologation notice. The
                // contingency emission types add a second line, which also reports cancellation
                // when cStat is 101, 135, 151 or 155.
                if (
                    (nfeProc.NFe.infNFe.ide.tpEmis == TipoEmissao.teSCAN) ||
                    (nfeProc.NFe.infNFe.ide.tpEmis == TipoEmissao.teEPEC) ||
                    (nfeProc.NFe.infNFe.ide.tpEmis == TipoEmissao.teFSDA) ||
                    (nfeProc.NFe.infNFe.ide.tpEmis == TipoEmissao.teFSIA))
                {
                    if (nfeProc.protNFe != null && nfeProc.protNFe.infProt != null && (nfeProc.protNFe.infProt.cStat == 101 || nfeProc.protNFe.infProt.cStat == 135 || nfeProc.protNFe.infProt.cStat == 151 || nfeProc.protNFe.infProt.cStat == 155))
                    {
                        mensagem = "NFe sem Valor Fiscal - HOMOLOGAÇÃO" + Environment.NewLine + "NFe em Contingência - CANCELADA";
                    }
                    else
                    {
                        mensagem = "NFe sem Valor Fiscal - HOMOLOGAÇÃO" + Environment.NewLine + "NFe em Contingência";
                    }
                }
                else
                {
                    mensagem = "NFe sem Valor Fiscal - HOMOLOGAÇÃO";
                }
            }
            else
            {
                // In production a note is labelled cancelled when the caller says so, or when it
                // has a protocol number and one of those cancellation codes. Otherwise codes 110,
                // 301, 302 and 303 give the denial text; for example, cStat 302 with
                // doctoCancelado false gives "NFe denegada pelo Fisco". A protocol without a
                // number gives the no-authorization text. With no protNFe at all, mensagem keeps
                // the value passed in.
                if (doctoCancelado || (nfeProc.protNFe != null && nfeProc.protNFe.infProt != null && !string.IsNullOrEmpty(nfeProc.protNFe.infProt.nProt)
                    && (nfeProc.protNFe.infProt.cStat == 101 || nfeProc.protNFe.infProt.cStat == 135 || nfeProc.protNFe.infProt.cStat == 151 || nfeProc.protNFe.infProt.cStat == 155)))
                {
                    mensagem = "NFe Cancelada";
                }
                else
                {
                    if (nfeProc.protNFe != null && nfeProc.protNFe.infProt != null && (nfeProc.protNFe.infProt.cStat == 110 || nfeProc.protNFe.infProt.cStat == 301 || nfeProc.protNFe.infProt.cStat == 302 || nfeProc.protNFe.infProt.cStat == 303))
                    {
                        mensagem = "NFe denegada pelo Fisco";
                    }
                    else if (nfeProc.protNFe != null && nfeProc.protNFe.infProt != null && string.IsNullOrEmpty(nfeProc.protNFe.infProt.nProt))
                    {
                        mensagem = "NFe sem Autorização de Uso da SEFAZ";
                    }
                }
            }

            //contingencia
            switch (nfeProc.NFe.infNFe.ide.tpEmis)
            {
                case TipoEmissao.teNormal:                  // 1- Normal.
                case TipoEmissao.teSCAN:
                case TipoEmissao.teSVCAN:
                case TipoEmissao.teSVCRS:
                    contingenciaDescricao = "PROTOCOLO DE AUTORIZAÇÃO DE USO";
                    // The value is nProt, then " - ", then the receipt time as dd/MM/yyyy
                    // HH:mm:ss. A missing protocol, infProt or number gives the no-authorization
                    // text instead. The description may then change: cancellation for
                    // doctoCancelado or cStat 101, 151 or 155, denial for 110, 301, 302 or 303.
                    // cStat 135 is not in this list, so here it keeps the authorization label.
                    contingenciaValor = (nfeProc.protNFe == null || nfeProc.protNFe.infProt == null || string.IsNullOrEmpty(nfeProc.protNFe.infProt.nProt)) ? "NFe sem Autorização de Uso da SEFAZ" : $"{nfeProc.protNFe.infProt.nProt} - {nfeProc.protNFe.infProt.dhRecbto:dd/MM/yyyy HH:mm:ss}";

                    if (doctoCancelado || (nfeProc.protNFe != null && nfeProc.protNFe.infProt != null && (nfeProc.protNFe.infProt.cStat == 101 ||
                            nfeProc.protNFe.infProt.cStat == 151 || nfeProc.protNFe.infProt.cStat == 155)))
                    {
                        contingenciaDescricao = "PROTOCOLO DE HOMOLOGAÇÃO DO CANCELAMENTO";
                    }
                    else if (nfeProc.protNFe != null && nfeProc.protNFe.infProt != null && (nfeProc.protNFe.infProt.cStat == 110 || nfeProc.protNFe.infProt.cStat == 301 || nfeProc.protNFe.infProt.cStat == 302 || nfeProc.protNFe.infProt.cStat == 303))
                    {
                        contingenciaDescricao = "PROTOCOLO DE DENEGAÇÃO DE USO";
                    }
                    break;
                case TipoEmissao.teFSIA:
                case TipoEmissao.teEPEC:
                case TipoEmissao.teFSDA:
                    contingenciaDescricao = "DADOS DA NF-E";
                    // Splits the key into blocks of four characters, each followed by a space; for
                    // example, "12345678" becomes "1234 5678 ", trailing space included.
                    contingenciaValor = Regex.Replace(chaveContigencia, ".{4}", "$0 ");

                    //não imprime consulta de autenticidade, pois não terá chave fiscal ainda
                    consultaAutenticidade = string.Empty;
                    break;

                default:
                    // Any other emission type reads the protocol directly, so protNFe and infProt
                    // must be present; contingenciaDescricao keeps its incoming value.
                    contingenciaValor = $"{nfeProc.protNFe.infProt.nProt} - {nfeProc.protNFe.infProt.dhRecbto:dd/MM/yyyy HH:mm:ss}";
                    break;
            }
        }
        #endregion

        /// <summary>
        /// Third-party listing: the list is registered as-is under the name Dfe and printed with
        /// its A4 template, with the reports-folder file taking precedence.
        /// </summary>
        public void ListagemTerceiros(List<Dfe> dfes)
        {
            using (Report report = GetReport())
            {
                report.RegisterData(dfes, "Dfe");
                report.GetDataSource("Dfe").Enabled = true;

                if (File.Exists(Path.Combine(ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptDfeListagemTerceiro_A4.frx")))
                {
                    report.Load(Path.Combine(ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptDfeListagemTerceiro_A4.frx"));
                }
                else
                {
                    report.Load(new MemoryStream(Resources.rptDfeListagemTerceiro_A4));
                }

                Executar(report);
            }
        }

        /// <summary>
        /// Same flow as ListagemTerceiros, using the own-issued listing template.
        /// </summary>
        public void ListagemPropria(List<Dfe> dfes)
        {
            using (Report report = GetReport())
            {
                report.RegisterData(dfes, "Dfe");
                report.GetDataSource("Dfe").Enabled = true;

                if (File.Exists(Path.Combine(ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptDfeListagemPropria_A4.frx")))
                {
                    report.Load(Path.Combine(ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptDfeListagemPropria_A4.frx"));
                }
                else
                {
                    report.Load(new MemoryStream(Resources.rptDfeListagemPropria_A4));
                }

                Executar(report);
            }
        }

        /// <summary>
        /// Same flow, looking first for rptDfeListagemEntradasXSaidas_A4.frx in the reports folder.
        /// </summary>
        public void ListagemEntradasXSaidas(List<Dfe> dfes)
        {
            using (Report report = GetReport())
            {
                report.RegisterData(dfes, "Dfe");
                report.GetDataSource("Dfe").Enabled = true;

                if (File.Exists(Path.Combine(ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptDfeListagemEntradasXSaidas_A4.frx")))
                {
                    report.Load(Path.Combine(ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptDfeListagemEntradasXSaidas_A4.frx"));
                }
                else
                {
                    report.Load(new MemoryStream(Resources.rptDfeListagemPropria_A4));
                }

                Executar(report);
            }
        }

        /// <summary>
        /// Prints NotaPropriaAgrupado rows registered under the data source name
        /// NotaPropriaAgrupado, using the same file-then-resource template lookup.
        /// </summary>
        public void ListagemAgrupada(List<NotaPropriaAgrupado> registros)
        {
            using (Report report = GetReport())
            {
                report.RegisterData(registros, "NotaPropriaAgrupado");
                report.GetDataSource("NotaPropriaAgrupado").Enabled = true;

                if (File.Exists(Path.Combine(ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptNotaPropriaAgrupado.frx")))
                {
                    report.Load(Path.Combine(ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptNotaPropriaAgrupado.frx"));
                }
                else
                {
                    report.Load(new MemoryStream(Resources.rptNotaPropriaAgrupado));
                }

                Executar(report);
            }
        }
    }
}
