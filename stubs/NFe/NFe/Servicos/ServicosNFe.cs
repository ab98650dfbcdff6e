// Stand-in for the NF-e library (NFe.Servicos, NFe.Servicos.Retorno): the client of the SEFAZ web
// services. Each call builds the message of the public layout, signs it where the layout asks, posts it
// in a SOAP 1.2 envelope with the company's certificate and reads the answer. The address comes from
// the setting LORLAREN_SEFAZ_URL (environment variable) when it is set, e.g. the local stand-in server
// of stubs/SefazServer; otherwise from the SEFAZ addresses by UF, environment and model.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml;
using DFe.Classes.Entidades;
using DFe.Classes.Extensoes;
using DFe.Classes.Flags;
using DFe.Utils;
using DFe.Utils.Assinatura;
using NFe.Classes.Protocolo;
using NFe.Classes.Servicos.Autorizacao;
using NFe.Classes.Servicos.Consulta;
using NFe.Classes.Servicos.DistribuicaoDFe;
using NFe.Classes.Servicos.Enums;
using NFe.Classes.Servicos.Evento;
using NFe.Classes.Servicos.Inutilizacao;
using NFe.Classes.Servicos.Tipos;
using NFe.Servicos.Retorno;
using NFe.Utils;

namespace NFe.Servicos.Retorno
{
    public abstract class RetornoBasico<T>
    {
        /// <summary>Message sent (the layout's XML, without the SOAP envelope).</summary>
        public string EnvioStr { get; set; }
        /// <summary>Answer of the service (the layout's XML).</summary>
        public string RetornoStr { get; set; }
        /// <summary>Whole answer, SOAP envelope included.</summary>
        public string RetornoCompletoStr { get; set; }
        public T Retorno { get; set; }
    }

    public sealed class RetornoNFeAutorizacao : RetornoBasico<retEnviNFe> { }

    public sealed class RetornoNFeRetAutorizacao : RetornoBasico<retConsReciNFe> { }

    public sealed class RetornoNfeConsultaProtocolo : RetornoBasico<retConsSitNFe> { }

    public sealed class RetornoNfeInutilizacao : RetornoBasico<retInutNFe> { }

    public sealed class RetornoNfeDistDFeInt : RetornoBasico<retDistDFeInt> { }

    public sealed class RetornoRecepcaoEvento : RetornoBasico<retEnvEvento>
    {
        /// <summary>Each event sent, paired with the answer the service gave it.</summary>
        public List<procEventoNFe> ProcEventosNFe { get; set; } = new List<procEventoNFe>();
    }
}

namespace NFe.Servicos
{
    public sealed class ServicosNFe : IDisposable
    {
        private const string VersaoEvento = "1.00";
        private const string XCondUsoCCe = "A Carta de Correcao e disciplinada pelo paragrafo 1o-A do art. 7o do Convenio S/N, de 15 de dezembro de 1970 " +
            "e pode ser utilizada para regularizacao de erro ocorrido na emissao de documento fiscal, desde que o erro nao esteja relacionado com: " +
            "I - as variaveis que determinam o valor do imposto tais como: base de calculo, aliquota, diferenca de preco, quantidade, valor da operacao " +
            "ou da prestacao; II - a correcao de dados cadastrais que implique mudanca do remetente ou do destinatario; III - a data de emissao ou de saida.";

        private readonly ConfiguracaoServico _cfg;
        private readonly X509Certificate2 _certificado;
        private readonly HttpClient _http;

        public ServicosNFe(ConfiguracaoServico configuracao, X509Certificate2 certificado)
        {
            _cfg = configuracao;
            _certificado = certificado;
            var handler = new HttpClientHandler { SslProtocols = (SslProtocols)(int)configuracao.ProtocoloDeSeguranca };
            if (certificado != null)
                handler.ClientCertificates.Add(certificado);
            if (!configuracao.ValidarCertificadoDoServidor)
                handler.ServerCertificateCustomValidationCallback = (m, c, ch, e) => true;
            _http = new HttpClient(handler) { Timeout = TimeSpan.FromMilliseconds(configuracao.TimeOut > 0 ? configuracao.TimeOut : 100000) };
        }

        public void Dispose()
        {
            _http.Dispose();
        }

        #region Serviços

        public RetornoNFeAutorizacao NFeAutorizacao(int idLote, IndicadorSincronizacao indSinc, List<Classes.NFe> nfes, bool compactarMensagem = false)
        {
            var envio = new enviNFe { versao = _cfg.VersaoNFeAutorizacao.GetVersaoString(), idLote = idLote.ToString(), indSinc = indSinc, NFe = nfes };
            // The message is posted without a check against the layout's schemas, even when the
            // configuration asks for one; the library validates it against the schemas before
            // sending when schema validation is turned on.
            return Chamar<RetornoNFeAutorizacao, retEnviNFe>(ServicoNFe.NFeAutorizacao, envio.ClasseParaXmlString(), compactarMensagem);
        }

        public RetornoNFeRetAutorizacao NFeRetAutorizacao(string recibo)
        {
            var envio = new consReciNFe { versao = _cfg.VersaoNFeAutorizacao.GetVersaoString(), tpAmb = _cfg.tpAmb, nRec = recibo };
            return Chamar<RetornoNFeRetAutorizacao, retConsReciNFe>(ServicoNFe.NFeRetAutorizacao, envio.ClasseParaXmlString());
        }

        public RetornoNfeConsultaProtocolo NfeConsultaProtocolo(string chave)
        {
            var envio = new consSitNFe { versao = _cfg.VersaoNFeAutorizacao.GetVersaoString(), tpAmb = _cfg.tpAmb, chNFe = chave };
            return Chamar<RetornoNfeConsultaProtocolo, retConsSitNFe>(ServicoNFe.NfeConsultaProtocolo, envio.ClasseParaXmlString());
        }

        public RetornoRecepcaoEvento RecepcaoEventoCancelamento(int idlote, int sequenciaEvento, string protocoloAutorizacao, string chaveNFe, string justificativa, string cpfCnpj)
        {
            var det = new detEvento { versao = VersaoEvento, descEvento = "Cancelamento", nProt = protocoloAutorizacao, xJust = justificativa };
            return RecepcaoEvento(idlote, new List<evento> { NovoEvento(_cfg.cUF, cpfCnpj, chaveNFe, 110111, sequenciaEvento, det) });
        }

        public RetornoRecepcaoEvento RecepcaoEventoCartaCorrecao(int idlote, int sequenciaEvento, string chaveNFe, string correcao, string cpfCnpj)
        {
            var det = new detEvento { versao = VersaoEvento, descEvento = "Carta de Correcao", xCorrecao = correcao, xCondUso = XCondUsoCCe };
            return RecepcaoEvento(idlote, new List<evento> { NovoEvento(_cfg.cUF, cpfCnpj, chaveNFe, (int)TipoEventoNFe.ECCe, sequenciaEvento, det) });
        }

        /// <summary>Recipient's manifestation (210200, 210210, 210220, 210240), sent to the national environment (cOrgao 91).</summary>
        public RetornoRecepcaoEvento RecepcaoEventoManifestacaoDestinatario(int idlote, int sequenciaEvento, string[] chavesNFe, NFeTipoEvento tipoEvento, string cpfCnpj)
        {
            var descricao = new Dictionary<int, string>
            {
                [210200] = "Confirmacao da Operacao",
                [210210] = "Ciencia da Operacao",
                [210220] = "Desconhecimento da Operacao",
                [210240] = "Operacao nao Realizada"
            };
            if (!descricao.TryGetValue((int)tipoEvento, out var desc))
                throw new ArgumentException($"Evento de manifestação \"{(int)tipoEvento}\" inválido");

            var eventos = chavesNFe.Select(chave => NovoEvento((Estado)91, cpfCnpj, chave, (int)tipoEvento, sequenciaEvento,
                new detEvento { versao = VersaoEvento, descEvento = desc })).ToList();
            return RecepcaoEvento(idlote, eventos, true);
        }

        public RetornoNfeInutilizacao NfeInutilizacao(string cnpj, int ano, ModeloDocumento modelo, int serie, int numeroInicial, int numeroFinal, string justificativa)
        {
            var inf = new infInutEnv
            {
                Id = $"ID{(int)_cfg.cUF:00}{ano:00}{cnpj}{(int)modelo:00}{serie:000}{numeroInicial:000000000}{numeroFinal:000000000}",
                tpAmb = _cfg.tpAmb,
                cUF = _cfg.cUF,
                ano = ano,
                CNPJ = cnpj,
                mod = modelo,
                serie = serie,
                nNFIni = numeroInicial,
                nNFFin = numeroFinal,
                xJust = justificativa
            };
            var envio = new inutNFe { versao = _cfg.VersaoNFeAutorizacao.GetVersaoString(), infInut = inf };
            envio.Signature = AssinaturaDigital.Assinar(envio.ClasseParaXmlString(), inf.Id, _certificado);
            return Chamar<RetornoNfeInutilizacao, retInutNFe>(ServicoNFe.NfeInutilizacao, envio.ClasseParaXmlString());
        }

        /// <summary>
        /// Distribution of documents of interest. A key asks for that document; otherwise a non-zero NSU asks for
        /// that NSU alone; otherwise the documents after ultNSU are asked for.
        /// </summary>
        public RetornoNfeDistDFeInt NfeDistDFeInteresse(string ufAutor, string documento, string ultNSU = "0", string nSU = "0", string chNFE = "")
        {
            var envio = new distDFeInt
            {
                versao = "1.01",
                tpAmb = _cfg.tpAmb,
                cUFAutor = (Estado)Enum.Parse(typeof(Estado), ufAutor),
                CNPJ = documento.Length == 14 ? documento : null,
                CPF = documento.Length == 11 ? documento : null
            };
            if (!string.IsNullOrWhiteSpace(chNFE))
                envio.consChNFe = new consChNFe { chNFe = chNFE };
            else if (long.TryParse(nSU, out var nsu) && nsu > 0)
                envio.consNSU = new consNSU { NSU = nsu.ToString("000000000000000") };
            else
                envio.distNSU = new distNSU { ultNSU = long.Parse(string.IsNullOrWhiteSpace(ultNSU) ? "0" : ultNSU).ToString("000000000000000") };
            return Chamar<RetornoNfeDistDFeInt, retDistDFeInt>(ServicoNFe.NFeDistribuicaoDFe, envio.ClasseParaXmlString());
        }

        #endregion

        #region Eventos

        private evento NovoEvento(Estado orgao, string cpfCnpj, string chave, int tipo, int sequencia, detEvento det)
        {
            var agora = DateTimeOffset.Now;
            return new evento
            {
                versao = VersaoEvento,
                infEvento = new infEventoEnv
                {
                    Id = $"ID{tipo}{chave}{sequencia:00}",
                    cOrgao = orgao,
                    tpAmb = _cfg.tpAmb,
                    CNPJ = cpfCnpj?.Length == 14 ? cpfCnpj : null,
                    CPF = cpfCnpj?.Length == 11 ? cpfCnpj : null,
                    chNFe = chave,
                    dhEvento = new DateTimeOffset(agora.Year, agora.Month, agora.Day, agora.Hour, agora.Minute, agora.Second, agora.Offset),
                    tpEvento = (TipoEventoNFe)tipo,
                    nSeqEvento = sequencia,
                    verEvento = VersaoEvento,
                    detEvento = det
                }
            };
        }

        private RetornoRecepcaoEvento RecepcaoEvento(int idLote, List<evento> eventos, bool ambienteNacional = false)
        {
            foreach (var ev in eventos)
                ev.Signature = AssinaturaDigital.Assinar(ev.ClasseParaXmlString(), ev.infEvento.Id, _certificado);

            var envio = new envEvento { versao = VersaoEvento, idLote = idLote, evento = eventos };
            var retorno = Chamar<RetornoRecepcaoEvento, retEnvEvento>(ambienteNacional ? ServicoNFe.RecepcaoEventoManifestacaoDestinatario : ServicoNFe.RecepcaoEvento, envio.ClasseParaXmlString());

            foreach (var ev in eventos)
            {
                var resposta = retorno.Retorno?.retEvento?.FirstOrDefault(r => r.infEvento?.chNFe == ev.infEvento.chNFe &&
                    (int?)r.infEvento.tpEvento == (int)ev.infEvento.tpEvento && (r.infEvento.nSeqEvento ?? ev.infEvento.nSeqEvento) == ev.infEvento.nSeqEvento);
                if (resposta != null)
                    retorno.ProcEventosNFe.Add(new procEventoNFe { versao = VersaoEvento, evento = ev, retEvento = resposta });
            }
            return retorno;
        }

        #endregion

        #region Transporte

        private TRetorno Chamar<TRetorno, TMensagem>(ServicoNFe servico, string mensagem, bool compactar = false)
            where TRetorno : RetornoBasico<TMensagem>, new() where TMensagem : class
        {
            var retorno = new TRetorno { EnvioStr = mensagem };
            var wsdl = "http://www.portalfiscal.inf.br/nfe/wsdl/" + NomeWsdl(servico);
            string corpo;
            if (servico == ServicoNFe.NFeDistribuicaoDFe)
                corpo = $"<nfeDistDFeInteresse xmlns=\"{wsdl}\"><nfeDadosMsg>{mensagem}</nfeDadosMsg></nfeDistDFeInteresse>";
            else if (compactar)
                corpo = $"<nfeDadosMsgZip xmlns=\"{wsdl}\">{Compactar(mensagem)}</nfeDadosMsgZip>";
            else
                corpo = $"<nfeDadosMsg xmlns=\"{wsdl}\">{mensagem}</nfeDadosMsg>";
            var envelope = "<?xml version=\"1.0\" encoding=\"utf-8\"?><soap12:Envelope xmlns:soap12=\"http://www.w3.org/2003/05/soap-envelope\">" +
                           $"<soap12:Body>{corpo}</soap12:Body></soap12:Envelope>";

            Salvar(servico, "env", mensagem);
            using (var conteudo = new StringContent(envelope, Encoding.UTF8, "application/soap+xml"))
            using (var resposta = _http.PostAsync(Url(servico), conteudo).GetAwaiter().GetResult())
            {
                retorno.RetornoCompletoStr = resposta.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                if (!resposta.IsSuccessStatusCode)
                    throw new WebException($"{(int)resposta.StatusCode} {resposta.ReasonPhrase}: {retorno.RetornoCompletoStr}");
            }

            retorno.RetornoStr = FuncoesXml.Localizar(retorno.RetornoCompletoStr, typeof(TMensagem)).OuterXml;
            retorno.Retorno = retorno.RetornoStr.XmlStringParaClasse<TMensagem>();
            Salvar(servico, "ret", retorno.RetornoStr);
            return retorno;
        }

        private void Salvar(ServicoNFe servico, string sufixo, string xml)
        {
            if (_cfg.SalvarXmlServicos && !string.IsNullOrWhiteSpace(_cfg.DiretorioSalvarXml) && Directory.Exists(_cfg.DiretorioSalvarXml))
                File.WriteAllText(Path.Combine(_cfg.DiretorioSalvarXml, $"{DateTime.Now:yyyyMMddHHmmssfff}-{NomeWsdl(servico)}-{sufixo}.xml"), xml, Encoding.UTF8);
        }

        private static string Compactar(string mensagem)
        {
            using (var saida = new MemoryStream())
            {
                using (var gzip = new GZipStream(saida, CompressionLevel.Optimal))
                {
                    var bytes = Encoding.UTF8.GetBytes(mensagem);
                    gzip.Write(bytes, 0, bytes.Length);
                }
                return Convert.ToBase64String(saida.ToArray());
            }
        }

        private static string NomeWsdl(ServicoNFe servico)
        {
            switch (servico)
            {
                case ServicoNFe.NFeAutorizacao: return "NFeAutorizacao4";
                case ServicoNFe.NFeRetAutorizacao: return "NFeRetAutorizacao4";
                case ServicoNFe.NfeConsultaProtocolo: return "NFeConsultaProtocolo4";
                case ServicoNFe.NfeInutilizacao: return "NFeInutilizacao4";
                case ServicoNFe.NFeDistribuicaoDFe: return "NFeDistribuicaoDFe";
                default: return "NFeRecepcaoEvento4";
            }
        }

        /// <summary>
        /// Address of the service: LORLAREN_SEFAZ_URL + "/" + the service's name when the setting is there;
        /// otherwise the authorizer of the UF (SP, RS, or SVRS for the UFs it serves) or the national environment
        /// (distribution, manifestation).
        /// </summary>
        private string Url(ServicoNFe servico)
        {
            var servidor = Environment.GetEnvironmentVariable("LORLAREN_SEFAZ_URL");
            if (!string.IsNullOrWhiteSpace(servidor))
                return servidor.TrimEnd('/') + "/" + NomeWsdl(servico);

            var homologacao = _cfg.tpAmb == TipoAmbiente.Homologacao;
            var nfce = _cfg.ModeloDocumento == ModeloDocumento.NFCe;
            if (servico == ServicoNFe.NFeDistribuicaoDFe)
                return (homologacao ? "https://hom1.nfe.fazenda.gov.br" : "https://www1.nfe.fazenda.gov.br") + "/NFeDistribuicaoDFe/NFeDistribuicaoDFe.asmx";
            if (servico == ServicoNFe.RecepcaoEventoManifestacaoDestinatario)
                return (homologacao ? "https://hom1.nfe.fazenda.gov.br" : "https://www.nfe.fazenda.gov.br") + "/NFeRecepcaoEvento4/NFeRecepcaoEvento4.asmx";

            if (_cfg.cUF == Estado.SP)
            {
                var host = (homologacao ? "https://homologacao." : "https://") + (nfce ? "nfce" : "nfe") + ".fazenda.sp.gov.br/ws/";
                var nome = NomeWsdl(servico);
                return host + (nfce ? nome : nome.ToLowerInvariant()) + ".asmx";
            }

            // Only SP, RS and the UFs in this list get an address in this stub, and any other UF
            // throws below; the library has an authorizer address for each UF.
            var svrs = new[] { Estado.AC, Estado.AL, Estado.AP, Estado.DF, Estado.ES, Estado.PB, Estado.PI, Estado.RJ, Estado.RN, Estado.RO, Estado.RR, Estado.SC, Estado.SE, Estado.TO };
            string dominio;
            if (_cfg.cUF == Estado.RS)
                dominio = "sefazrs.rs.gov.br";
            else if (svrs.Contains(_cfg.cUF))
                dominio = "svrs.rs.gov.br";
            else
                throw new NotSupportedException($"Endereço do serviço {servico} não cadastrado para a UF {_cfg.cUF}; informe LORLAREN_SEFAZ_URL");

            var raiz = $"https://{(nfce ? "nfce" : "nfe")}{(homologacao ? "-homologacao" : string.Empty)}.{dominio}/ws/";
            switch (servico)
            {
                case ServicoNFe.NFeAutorizacao: return raiz + "NfeAutorizacao/NFeAutorizacao4.asmx";
                case ServicoNFe.NFeRetAutorizacao: return raiz + "NfeRetAutorizacao/NFeRetAutorizacao4.asmx";
                case ServicoNFe.NfeConsultaProtocolo: return raiz + "NfeConsulta/NfeConsulta4.asmx";
                case ServicoNFe.NfeInutilizacao: return raiz + "nfeinutilizacao/nfeinutilizacao4.asmx";
                default: return raiz + "recepcaoevento/recepcaoevento4.asmx";
            }
        }

        #endregion
    }
}
