// Stand-in for the SEFAZ web services of the NF-e / NFC-e: a small HTTP server on this machine that
// answers the SOAP messages of the stand-in NF-e library (stubs/NFe) from what it is sent. It checks each
// document's signature, access key and numbering, authorizes it with a protocol, keeps it, registers the
// events (cancellation, correction letter, recipient's manifestation), voids number ranges and hands the
// documents of interest to each CNPJ by NSU. Everything is kept in memory while the server runs.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml;
using DFe.Classes.Entidades;
using DFe.Classes.Flags;
using DFe.Utils;
using DFe.Utils.Assinatura;
using NFe.Classes;
using NFe.Classes.Protocolo;
using NFe.Classes.Servicos.Autorizacao;
using NFe.Classes.Servicos.Consulta;
using NFe.Classes.Servicos.DistribuicaoDFe;
using NFe.Classes.Servicos.Enums;
using NFe.Classes.Servicos.Evento;
using NFe.Classes.Servicos.Inutilizacao;
using NFe.Classes.Servicos.Tipos;

namespace SefazServer
{
    public sealed class Servidor : IDisposable
    {
        private const string VerAplic = "SEFAZ-STANDIN";
        private const string NomeHomologacao = "NF-E EMITIDA EM AMBIENTE DE HOMOLOGACAO - SEM VALOR FISCAL";

        private sealed class Registro
        {
            public string Chave;
            public string NFeXml;
            public protNFe Protocolo;
            public string Emitente;
            public string Destinatario;
            public int Modelo;
            public int Serie;
            public long Numero;
            public bool Cancelada;
            public List<procEventoNFe> Eventos = new List<procEventoNFe>();
        }

        private sealed class Distribuido
        {
            public long Nsu;
            public string Schema;
            public string Chave;
            public string Xml;
        }

        private readonly HttpListener _listener = new HttpListener();
        private readonly object _trava = new object();
        private readonly Dictionary<string, Registro> _notas = new Dictionary<string, Registro>();
        private readonly Dictionary<string, List<protNFe>> _recibos = new Dictionary<string, List<protNFe>>();
        private readonly List<infInutEnv> _inutilizacoes = new List<infInutEnv>();
        private readonly Dictionary<string, List<Distribuido>> _distribuicao = new Dictionary<string, List<Distribuido>>();
        private long _sequencia;

        /// <summary>Starts the server on 127.0.0.1; port 0 takes a free one.</summary>
        public Servidor(int porta = 0)
        {
            if (porta == 0)
            {
                var livre = new TcpListener(IPAddress.Loopback, 0);
                livre.Start();
                porta = ((IPEndPoint)livre.LocalEndpoint).Port;
                livre.Stop();
            }
            // This server uses plain HTTP on loopback and asks for no client certificate. SEFAZ
            // serves HTTPS and requires the issuer's certificate in the TLS handshake.
            Url = $"http://127.0.0.1:{porta}/";
            _listener.Prefixes.Add(Url);
            _listener.Start();
            Task.Run(Atender);
        }

        /// <summary>Address to give the program in LORLAREN_SEFAZ_URL.</summary>
        public string Url { get; }

        public void Dispose()
        {
            _listener.Close();
        }

        #region HTTP

        private async Task Atender()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext contexto;
                try
                {
                    contexto = await _listener.GetContextAsync();
                }
                catch (Exception) when (!_listener.IsListening)
                {
                    return;
                }
                catch (HttpListenerException)
                {
                    return;
                }

                try
                {
                    string corpo;
                    using (var leitor = new StreamReader(contexto.Request.InputStream, Encoding.UTF8))
                        corpo = leitor.ReadToEnd();
                    var resposta = Responder(corpo);
                    var bytes = Encoding.UTF8.GetBytes(resposta);
                    contexto.Response.ContentType = "application/soap+xml; charset=utf-8";
                    contexto.Response.OutputStream.Write(bytes, 0, bytes.Length);
                }
                catch (Exception ex)
                {
                    var bytes = Encoding.UTF8.GetBytes(ex.Message);
                    contexto.Response.StatusCode = 500;
                    contexto.Response.OutputStream.Write(bytes, 0, bytes.Length);
                }
                finally
                {
                    contexto.Response.Close();
                }
            }
        }

        /// <summary>Reads the message out of the SOAP envelope (plain or gzip-compressed) and answers it.</summary>
        public string Responder(string envelope)
        {
            var soap = new XmlDocument { PreserveWhitespace = true };
            soap.LoadXml(envelope);
            var corpo = soap.GetElementsByTagName("*").OfType<XmlElement>().First(e => e.LocalName == "Body");
            var dados = corpo.GetElementsByTagName("*").OfType<XmlElement>().First(e => e.LocalName == "nfeDadosMsg" || e.LocalName == "nfeDadosMsgZip");
            var mensagemXml = dados.LocalName == "nfeDadosMsgZip"
                ? Descompactar(dados.InnerText.Trim())
                : dados.ChildNodes.OfType<XmlElement>().First().OuterXml;

            var mensagem = new XmlDocument { PreserveWhitespace = true };
            mensagem.LoadXml(mensagemXml);
            object retorno;
            string wsdl;
            lock (_trava)
            {
                // The service is chosen from the message's root element alone, whatever path the
                // request was sent to. SEFAZ has a separate address for each service and each
                // authorizing state.
                switch (mensagem.DocumentElement.LocalName)
                {
                    case "enviNFe": retorno = Autorizar(mensagem); wsdl = "NFeAutorizacao4"; break;
                    case "consReciNFe": retorno = ConsultarRecibo(mensagemXml.XmlStringParaClasse<consReciNFe>()); wsdl = "NFeRetAutorizacao4"; break;
                    case "consSitNFe": retorno = ConsultarProtocolo(mensagemXml.XmlStringParaClasse<consSitNFe>()); wsdl = "NFeConsultaProtocolo4"; break;
                    case "envEvento": retorno = RegistrarEventos(mensagem); wsdl = "NFeRecepcaoEvento4"; break;
                    case "inutNFe": retorno = Inutilizar(mensagem); wsdl = "NFeInutilizacao4"; break;
                    case "distDFeInt": retorno = Distribuir(mensagemXml.XmlStringParaClasse<distDFeInt>()); wsdl = "NFeDistribuicaoDFe"; break;
                    default: throw new ArgumentException($"Mensagem <{mensagem.DocumentElement.LocalName}> não reconhecida");
                }
            }

            return "<?xml version=\"1.0\" encoding=\"utf-8\"?><soap12:Envelope xmlns:soap12=\"http://www.w3.org/2003/05/soap-envelope\"><soap12:Body>" +
                   $"<nfeResultMsg xmlns=\"http://www.portalfiscal.inf.br/nfe/wsdl/{wsdl}\">{retorno.ClasseParaXmlString()}</nfeResultMsg>" +
                   "</soap12:Body></soap12:Envelope>";
        }

        private static string Descompactar(string base64)
        {
            using (var gzip = new GZipStream(new MemoryStream(Convert.FromBase64String(base64)), CompressionMode.Decompress))
            using (var leitor = new StreamReader(gzip, Encoding.UTF8))
                return leitor.ReadToEnd();
        }

        #endregion

        #region Autorização

        private retEnviNFe Autorizar(XmlDocument mensagem)
        {
            var lote = mensagem.DocumentElement;
            var sincrono = lote.ChildNodes.OfType<XmlElement>().FirstOrDefault(e => e.LocalName == "indSinc")?.InnerText == "1";
            var protocolos = lote.ChildNodes.OfType<XmlElement>().Where(e => e.LocalName == "NFe").Select(n => AutorizarNFe(mensagem, n)).ToList();
            var primeira = protocolos.FirstOrDefault()?.infProt;
            var retorno = new retEnviNFe
            {
                versao = lote.GetAttribute("versao"),
                tpAmb = primeira?.tpAmb ?? TipoAmbiente.Homologacao,
                verAplic = VerAplic,
                cUF = Estado.SP,
                dhRecbto = Agora()
            };
            if (!protocolos.Any())
            {
                retorno.cStat = 225;
                retorno.xMotivo = "Rejeição: Falha no Schema XML do lote de NFe";
            }
            else if (sincrono && protocolos.Count == 1)
            {
                retorno.cStat = 104;
                retorno.xMotivo = "Lote processado";
                retorno.cUF = (Estado)int.Parse(primeira.chNFe.Substring(0, 2));
                retorno.protNFe = protocolos[0];
            }
            else
            {
                var recibo = $"{primeira.chNFe.Substring(0, 2)}{NovoNumero():0000000000000}";
                _recibos[recibo] = protocolos;
                retorno.cStat = 103;
                retorno.xMotivo = "Lote recebido com sucesso";
                retorno.cUF = (Estado)int.Parse(primeira.chNFe.Substring(0, 2));
                retorno.infRec = new infRec { nRec = recibo, tMed = 1 };
            }
            return retorno;
        }

        private protNFe AutorizarNFe(XmlDocument mensagem, XmlElement elemento)
        {
            var nfe = elemento.OuterXml.XmlStringParaClasse<NFe.Classes.NFe>();
            var inf = nfe.infNFe;
            var chave = new string((inf.Id ?? string.Empty).Where(char.IsDigit).ToArray());
            var protocolo = new protNFe
            {
                versao = inf.versao,
                infProt = new infProt { tpAmb = inf.ide.tpAmb, verAplic = VerAplic, chNFe = chave, dhRecbto = Agora() }
            };

            var assinatura = elemento.ChildNodes.OfType<XmlElement>().FirstOrDefault(e => e.LocalName == "Signature");
            var certificado = assinatura == null ? null : AssinaturaDigital.Verificar(mensagem, assinatura);
            var documento = inf.emit.CNPJ ?? inf.emit.CPF;
            var composta = $"{(int)inf.ide.cUF:00}{inf.ide.dhEmi:yyMM}{documento?.PadLeft(14, '0')}{(int)inf.ide.mod:00}{inf.ide.serie:000}{inf.ide.nNF:000000000}{(int)inf.ide.tpEmis}{inf.ide.cNF}";

            // The only checks made are the signature, the CNPJ base in the certificate, the access
            // key and its check digit, the recipient name in homologation, duplicates and voided
            // ranges. SEFAZ also validates the schema, the issuer's registration and the totals,
            // none of which this stub does.
            if (certificado == null)
                return Rejeitar(protocolo, 297, "Rejeição: Assinatura difere do calculado");
            if (CnpjCertificado(certificado)?.Substring(0, 8) != documento?.PadLeft(14, '0').Substring(0, 8))
                return Rejeitar(protocolo, 213, "Rejeição: CNPJ-Base do Emitente difere do CNPJ-Base do Certificado Digital");
            if (chave.Length != 44 || chave.Substring(0, 43) != composta)
                return Rejeitar(protocolo, 502, "Rejeição: Erro na Chave de Acesso - Campo Id não corresponde à concatenação dos campos correspondentes");
            if (ChaveFiscal.CalcularDigito(composta) != chave[43] - '0' || inf.ide.cDV != chave[43] - '0')
                return Rejeitar(protocolo, 253, "Rejeição: Digito Verificador da chave de acesso composta inválido");
            if (inf.ide.tpAmb == TipoAmbiente.Homologacao && inf.dest?.xNome != null && inf.dest.xNome != NomeHomologacao)
                return Rejeitar(protocolo, 598, "Rejeição: NF-e emitida em ambiente de homologação com Razão Social do destinatário diferente de " + NomeHomologacao);
            if (_notas.TryGetValue(chave, out var existente))
                return Rejeitar(protocolo, 204, $"Rejeição: Duplicidade de NF-e [nProt:{existente.Protocolo.infProt.nProt}][dhAut:{existente.Protocolo.infProt.dhRecbto:yyyy-MM-ddTHH:mm:sszzz}]");
            if (_inutilizacoes.Any(i => i.CNPJ == documento && (int)i.mod == (int)inf.ide.mod && i.serie == inf.ide.serie && inf.ide.nNF >= i.nNFIni && inf.ide.nNF <= i.nNFFin))
                return Rejeitar(protocolo, 206, "Rejeição: NF-e já está inutilizada na Base de dados da SEFAZ");

            protocolo.infProt.nProt = NovoProtocolo(chave);
            protocolo.infProt.digVal = assinatura.GetElementsByTagName("DigestValue").Cast<XmlNode>().FirstOrDefault()?.InnerText;
            protocolo.infProt.cStat = 100;
            protocolo.infProt.xMotivo = "Autorizado o uso da NF-e";

            var registro = new Registro
            {
                Chave = chave,
                NFeXml = elemento.OuterXml,
                Protocolo = protocolo,
                Emitente = documento,
                Destinatario = inf.dest?.CNPJ ?? inf.dest?.CPF,
                Modelo = (int)inf.ide.mod,
                Serie = inf.ide.serie,
                Numero = inf.ide.nNF
            };
            _notas[chave] = registro;
            Distribuir(registro.Destinatario, chave, "procNFe_v4.00.xsd", ProcNFe(registro));
            return protocolo;
        }

        private retConsReciNFe ConsultarRecibo(consReciNFe consulta)
        {
            var retorno = new retConsReciNFe { versao = consulta.versao, tpAmb = consulta.tpAmb, verAplic = VerAplic, nRec = consulta.nRec, dhRecbto = Agora() };
            if (consulta.nRec?.Length > 2 && _recibos.TryGetValue(consulta.nRec, out var protocolos))
            {
                retorno.cUF = (Estado)int.Parse(consulta.nRec.Substring(0, 2));
                retorno.cStat = 104;
                retorno.xMotivo = "Lote processado";
                retorno.protNFe = protocolos;
            }
            else
            {
                retorno.cStat = 106;
                retorno.xMotivo = "Lote não localizado";
            }
            return retorno;
        }

        private retConsSitNFe ConsultarProtocolo(consSitNFe consulta)
        {
            var retorno = new retConsSitNFe { versao = consulta.versao, tpAmb = consulta.tpAmb, verAplic = VerAplic, chNFe = consulta.chNFe, dhRecbto = Agora() };
            retorno.cUF = consulta.chNFe?.Length == 44 ? (Estado)int.Parse(consulta.chNFe.Substring(0, 2)) : Estado.SP;
            if (consulta.chNFe == null || !_notas.TryGetValue(consulta.chNFe, out var registro))
            {
                retorno.cStat = 217;
                retorno.xMotivo = "Rejeição: NF-e não consta na base de dados da SEFAZ";
                return retorno;
            }
            retorno.cStat = registro.Cancelada ? 101 : 100;
            retorno.xMotivo = registro.Cancelada ? "Cancelamento de NF-e homologado" : "Autorizado o uso da NF-e";
            retorno.protNFe = registro.Protocolo;
            retorno.procEventoNFe = registro.Eventos.Any() ? registro.Eventos : null;
            return retorno;
        }

        #endregion

        #region Eventos

        private retEnvEvento RegistrarEventos(XmlDocument mensagem)
        {
            var lote = mensagem.DocumentElement;
            var retornos = new List<retEvento>();
            foreach (var elemento in lote.ChildNodes.OfType<XmlElement>().Where(e => e.LocalName == "evento"))
            {
                var ev = elemento.OuterXml.XmlStringParaClasse<evento>();
                var inf = ev.infEvento;
                var resposta = new infEventoRet
                {
                    tpAmb = inf.tpAmb,
                    verAplic = VerAplic,
                    cOrgao = inf.cOrgao,
                    chNFe = inf.chNFe,
                    tpEvento = inf.tpEvento,
                    xEvento = inf.detEvento?.descEvento,
                    nSeqEvento = inf.nSeqEvento,
                    dhRegEvento = Agora()
                };
                var assinatura = elemento.ChildNodes.OfType<XmlElement>().FirstOrDefault(e => e.LocalName == "Signature");
                _notas.TryGetValue(inf.chNFe ?? string.Empty, out var registro);
                var tipo = (int)inf.tpEvento;

                if (assinatura == null || AssinaturaDigital.Verificar(mensagem, assinatura) == null)
                    Status(resposta, 297, "Rejeição: Assinatura difere do calculado");
                else if (registro == null)
                    Status(resposta, 217, "Rejeição: NF-e não consta na base de dados da SEFAZ");
                else if (registro.Eventos.Any(e => (int)e.evento.infEvento.tpEvento == tipo && e.evento.infEvento.nSeqEvento == inf.nSeqEvento))
                    Status(resposta, 573, "Rejeição: Duplicidade de Evento");
                else if (tipo == 110111 && registro.Cancelada)
                    Status(resposta, 573, "Rejeição: Duplicidade de Evento");
                else if (tipo == 110111 && inf.detEvento?.nProt != registro.Protocolo.infProt.nProt)
                    Status(resposta, 222, "Rejeição: Protocolo de Autorização de Uso difere do cadastrado");
                else if (tipo == 110110 && registro.Cancelada)
                    Status(resposta, 218, "Rejeição: NF-e já está cancelada na base de dados da SEFAZ");
                else if (tipo == 110110 && string.IsNullOrWhiteSpace(inf.detEvento?.xCorrecao))
                    Status(resposta, 490, "Rejeição: Texto da correção não informado");
                else if (tipo >= 210200 && tipo <= 210240 && (inf.CNPJ ?? inf.CPF) != registro.Destinatario)
                    Status(resposta, 593, "Rejeição: CNPJ do autor do evento difere do destinatário da NF-e");
                else if (tipo != 110111 && tipo != 110110 && (tipo < 210200 || tipo > 210240))
                    Status(resposta, 490, "Rejeição: Tipo de evento inválido");
                else
                {
                    Status(resposta, 135, "Evento registrado e vinculado a NF-e");
                    resposta.nProt = NovoProtocolo(inf.chNFe);
                    resposta.Id = "ID" + resposta.nProt;
                    resposta.CNPJDest = registro.Destinatario?.Length == 14 ? registro.Destinatario : null;
                    if (tipo == 110111)
                        registro.Cancelada = true;
                    var proc = new procEventoNFe { versao = ev.versao, evento = ev, retEvento = new retEvento { versao = ev.versao, infEvento = resposta } };
                    registro.Eventos.Add(proc);
                    if (tipo == 110111 || tipo == 110110)
                        Distribuir(registro.Destinatario, inf.chNFe, "procEventoNFe_v1.00.xsd", proc.ClasseParaXmlString());
                }
                retornos.Add(new retEvento { versao = ev.versao, infEvento = resposta });
            }

            var primeiro = retornos.FirstOrDefault()?.infEvento;
            return new retEnvEvento
            {
                versao = lote.GetAttribute("versao"),
                idLote = int.TryParse(lote.ChildNodes.OfType<XmlElement>().FirstOrDefault(e => e.LocalName == "idLote")?.InnerText, out var id) ? id : 0,
                tpAmb = primeiro?.tpAmb ?? TipoAmbiente.Homologacao,
                verAplic = VerAplic,
                cOrgao = primeiro?.cOrgao ?? Estado.SP,
                cStat = retornos.Any() ? 128 : 491,
                xMotivo = retornos.Any() ? "Lote de Evento Processado" : "Rejeição: Lote sem eventos",
                retEvento = retornos
            };
        }

        private static void Status(infEventoRet resposta, int cStat, string xMotivo)
        {
            resposta.cStat = cStat;
            resposta.xMotivo = xMotivo;
        }

        #endregion

        #region Inutilização

        private retInutNFe Inutilizar(XmlDocument mensagem)
        {
            var envio = mensagem.OuterXml.XmlStringParaClasse<inutNFe>();
            var inf = envio.infInut;
            var resposta = new infInutRet
            {
                tpAmb = inf.tpAmb,
                verAplic = VerAplic,
                cUF = inf.cUF,
                ano = inf.ano,
                CNPJ = inf.CNPJ,
                mod = inf.mod,
                serie = inf.serie,
                nNFIni = inf.nNFIni,
                nNFFin = inf.nNFFin,
                dhRecbto = Agora()
            };
            var assinatura = mensagem.DocumentElement.ChildNodes.OfType<XmlElement>().FirstOrDefault(e => e.LocalName == "Signature");
            var certificado = assinatura == null ? null : AssinaturaDigital.Verificar(mensagem, assinatura);

            if (certificado == null)
                return Inutilizacao(envio, resposta, 297, "Rejeição: Assinatura difere do calculado");
            if (CnpjCertificado(certificado)?.Substring(0, 8) != inf.CNPJ?.PadLeft(14, '0').Substring(0, 8))
                return Inutilizacao(envio, resposta, 213, "Rejeição: CNPJ-Base do Emitente difere do CNPJ-Base do Certificado Digital");
            if (inf.nNFIni < 1 || inf.nNFIni > inf.nNFFin)
                return Inutilizacao(envio, resposta, 682, "Rejeição: Faixa de numeração inválida");
            if (_notas.Values.Any(n => n.Emitente == inf.CNPJ && n.Modelo == (int)inf.mod && n.Serie == inf.serie && n.Numero >= inf.nNFIni && n.Numero <= inf.nNFFin))
                return Inutilizacao(envio, resposta, 241, "Rejeição: Um número da faixa já foi utilizado");
            if (_inutilizacoes.Any(i => i.CNPJ == inf.CNPJ && i.mod == inf.mod && i.serie == inf.serie && i.nNFIni <= inf.nNFFin && inf.nNFIni <= i.nNFFin))
                return Inutilizacao(envio, resposta, 256, "Rejeição: Uma NF-e da faixa já está inutilizada na Base de dados da SEFAZ");

            _inutilizacoes.Add(inf);
            resposta.nProt = NovoProtocolo($"{(int)inf.cUF:00}");
            resposta.Id = "ID" + resposta.nProt;
            return Inutilizacao(envio, resposta, 102, "Inutilização de número homologado");
        }

        private static retInutNFe Inutilizacao(inutNFe envio, infInutRet resposta, int cStat, string xMotivo)
        {
            resposta.cStat = cStat;
            resposta.xMotivo = xMotivo;
            return new retInutNFe { versao = envio.versao, infInut = resposta };
        }

        #endregion

        #region Distribuição

        private void Distribuir(string interessado, string chave, string schema, string xml)
        {
            if (string.IsNullOrWhiteSpace(interessado))
                return;
            if (!_distribuicao.TryGetValue(interessado, out var documentos))
                _distribuicao[interessado] = documentos = new List<Distribuido>();
            documentos.Add(new Distribuido { Nsu = documentos.Count + 1, Schema = schema, Chave = chave, Xml = xml });
        }

        /// <summary>
        /// Documents of interest to the CNPJ/CPF: after ultNSU (at most 50), the one NSU asked for, or the
        /// authorized process of the key asked for (to its issuer or recipient).
        /// </summary>
        private retDistDFeInt Distribuir(distDFeInt pedido)
        {
            var interessado = pedido.CNPJ ?? pedido.CPF;
            _distribuicao.TryGetValue(interessado ?? string.Empty, out var documentos);
            documentos = documentos ?? new List<Distribuido>();
            var maximo = documentos.Count;
            var retorno = new retDistDFeInt { versao = pedido.versao, tpAmb = pedido.tpAmb, verAplic = VerAplic, dhResp = Agora(), maxNSU = maximo.ToString("000000000000000") };

            IEnumerable<Distribuido> encontrados;
            if (pedido.consChNFe != null)
            {
                _notas.TryGetValue(pedido.consChNFe.chNFe ?? string.Empty, out var registro);
                encontrados = registro != null && (registro.Emitente == interessado || registro.Destinatario == interessado)
                    ? new[] { documentos.FirstOrDefault(d => d.Chave == registro.Chave && d.Schema.StartsWith("procNFe"))
                              ?? new Distribuido { Nsu = 0, Schema = "procNFe_v4.00.xsd", Chave = registro.Chave, Xml = ProcNFe(registro) } }
                    : new Distribuido[0];
            }
            else if (pedido.consNSU != null)
            {
                var nsu = long.Parse(pedido.consNSU.NSU);
                if (nsu > maximo)
                {
                    retorno.cStat = 589;
                    retorno.xMotivo = "Rejeição: Número do NSU informado superior ao maior NSU da base de dados do Ambiente Nacional";
                    retorno.ultNSU = retorno.maxNSU;
                    return retorno;
                }
                encontrados = documentos.Where(d => d.Nsu == nsu).ToList();
            }
            else
            {
                var ultimo = long.Parse(pedido.distNSU?.ultNSU ?? "0");
                encontrados = documentos.Where(d => d.Nsu > ultimo).Take(50).ToList();
            }

            if (!encontrados.Any())
            {
                retorno.cStat = 137;
                retorno.xMotivo = "Nenhum documento localizado";
                retorno.ultNSU = retorno.maxNSU;
                return retorno;
            }
            retorno.cStat = 138;
            retorno.xMotivo = "Documento localizado";
            retorno.ultNSU = encontrados.Max(d => d.Nsu).ToString("000000000000000");
            retorno.loteDistDFeInt = encontrados.Select(d => new DocZip { NSU = d.Nsu.ToString("000000000000000"), schema = d.Schema, XmlNfe = Encoding.UTF8.GetBytes(d.Xml) }).ToList();
            return retorno;
        }

        #endregion

        #region Auxiliares

        private static protNFe Rejeitar(protNFe protocolo, int cStat, string xMotivo)
        {
            protocolo.infProt.cStat = cStat;
            protocolo.infProt.xMotivo = xMotivo;
            return protocolo;
        }

        private static string ProcNFe(Registro registro)
        {
            return $"<nfeProc versao=\"{registro.Protocolo.versao}\" xmlns=\"http://www.portalfiscal.inf.br/nfe\">{registro.NFeXml}{registro.Protocolo.ClasseParaXmlString()}</nfeProc>";
        }

        /// <summary>CNPJ written in the certificate's name (e-CNPJ: "CN=RAZAO SOCIAL:CNPJ").</summary>
        private static string CnpjCertificado(X509Certificate2 certificado)
        {
            var cnpj = Regex.Match(certificado.Subject, @"CN=[^,]*:(\d{14})");
            return cnpj.Success ? cnpj.Groups[1].Value : null;
        }

        private long NovoNumero() => ++_sequencia;

        /// <summary>Protocol number: "1", the UF code of the document and a sequence, 15 digits.</summary>
        private string NovoProtocolo(string chaveOuUf) => $"1{chaveOuUf.Substring(0, 2)}{NovoNumero():000000000000}";

        private static DateTimeOffset Agora()
        {
            var agora = DateTimeOffset.Now;
            return new DateTimeOffset(agora.Year, agora.Month, agora.Day, agora.Hour, agora.Minute, agora.Second, agora.Offset);
        }

        #endregion
    }
}
