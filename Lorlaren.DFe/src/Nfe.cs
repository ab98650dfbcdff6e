/*
 * Drives the NF-e and NFC-e web-service operations of one emitter through ServicosNFe. The
 * constructor calls Inicializar, which builds ZeusConfiguracaoServico from the Empresa and local
 * settings. Most service operations then obtain the certificate, call one ServicosNFe method and
 * log the exchange. They persist results through DAL classes over short-lived Conexao instances,
 * and as XML files in the emitter folder. Emitir signs, validates and stores notes before sending,
 * then matches returned protocols back by access key. Progress goes out through EstadoAtual.
 * Several methods switch ZeusConfiguracaoServico.ValidarSchemas off, and it stays off for later
 * calls on the same instance.
 */
using DFe.Classes.Entidades;
using DFe.Classes.Flags;
using DFe.Utils;
using DFe.Utils.Assinatura;
using NFe.Classes;
using NFe.Classes.Informacoes.Identificacao.Tipos;
using NFe.Classes.Protocolo;
using NFe.Classes.Servicos.Consulta;
using NFe.Classes.Servicos.Evento;
using NFe.Classes.Servicos.Inutilizacao;
using NFe.Classes.Servicos.Tipos;
using NFe.Servicos;
using NFe.Servicos.Retorno;
using NFe.Utils;
using NFe.Utils.InformacoesSuplementares;
using NFe.Utils.NFe;
using NFe.Utils.Validacao;
using Lorlaren.Business;
using Lorlaren.Core;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;

namespace Lorlaren.DFe
{
    public sealed partial class Nfe : IDfe, IEstadoAtual, IDisposable
    {
        //Constantes
        const int statusRetornoRecibo = 104;
        /// <summary>
        /// Emitir polls the receipt at most this many times. It sleeps one second before each query
        /// and stops early when the response cStat equals statusRetornoRecibo, so with 5 tries the
        /// wait is about 5 seconds at worst, plus service time.
        /// </summary>
        const int maximoTentativasRecibo = 5;

        /// <summary>
        /// A protocol with this cStat is not rejected outright in Emitir. The key is queried with
        /// NfeConsultaProtocolo, and the note is accepted if that answer is in
        /// statusConsultaEmitido.
        /// </summary>
        const int statusDuplicidade = 204;

        /// <summary>
        /// Protocol cStat values that Emitir accepts directly as emitted; the returned protocol is
        /// attached to the nfeProc as it is.
        /// </summary>
        readonly int[] statusNfeEmitido = new[] { 100, 150 };

        /// <summary>
        /// Inutilizar treats only this cStat as success; any other value makes it throw with the
        /// service's xMotivo.
        /// </summary>
        const int statusInutilizado = 102;

        /// <summary>
        /// Event type that CartaCorrecao stores and also counts among stored events to derive the
        /// next sequence number.
        /// </summary>
        const int eventoCartaCorrecao = 110110;

        /// <summary>
        /// When CarregarNsu receives this cStat, it hands over to ConsultaLoteNsu, which probes the
        /// following NSU values one by one.
        /// </summary>
        const int consumoIndevido = 656;
        /// <summary>
        /// In ConsultarNSu this cStat returns the response without storing anything; in
        /// ConsultaLoteNsu it ends the probe with success.
        /// </summary>
        const int nsumaiorquedisponivel = 589;
        /// <summary>
        /// Upper bound on the single-NSU queries that ConsultaLoteNsu makes in one run.
        /// </summary>
        const int maximoconsultasnsu = 19;
        /// <summary>
        /// ConsultaLoteNsu keeps probing only while each response carries this cStat; any other
        /// code stops it.
        /// </summary>
        const int statusnsuencontrado = 138;

        //Status para uma consulta válida de Dfe - 100, 135, 150, 101, 151, 155, 110, 205, 301, 303
        readonly int[] statusConsultaTodos = new[] { 100, 135, 150, 101, 151, 155, 110, 205, 301, 303 };
        /// <summary>
        /// statusConsultaTodos must stay the union of this list and the two below. Consultar enters
        /// its handling on statusConsultaTodos, then picks the new status from these three lists
        /// and throws for a code found in none of them.
        /// </summary>
        readonly int[] statusConsultaEmitido = new[] { 100, 135, 150 };
        readonly int[] statusConsultaCancelado = new[] { 101, 151, 155 };
        readonly int[] statusConsultaDenegado = new[] { 110, 205, 301, 303 };

        /// <summary>
        /// Cancelar and CartaCorrecao test event responses against this list. Manifestar compares
        /// against the literal 135 instead, so a change here does not reach it.
        /// </summary>
        readonly int[] statusEventoRegistrado = new[] { 135 };
        #region Propriedades
        /// <summary>
        /// Inicializar reads Modelo once to build the XML folder and ModeloDocumento. Assigning
        /// Modelo after construction leaves that configuration unchanged until Inicializar runs
        /// again.
        /// </summary>
        public DfeModelo Modelo { get; set; }

        /// <summary>
        /// A new dictionary is built on every read, so callers cannot alter a shared mapping and
        /// each access allocates. Manifestar uses the keys to accept an event type and the values
        /// as the description in state text and logs.
        /// </summary>
        public Dictionary<long, string> DicionarioEventos
        {
            get
            {
                return new Dictionary<long, string>
                {
                    //Eventos
                    [110111] = "Cancelamento",
                    [110110] = "Carta de Correção",
                    [110140] = "EPEC",
                    //Cancelamento por substituição
                    [110112] = "Cancelamento por substituição", 
                    //Eventos de Manifestação
                    [210200] = "Confirmação da operação",
                    [210210] = "Ciencia da Operação",
                    [210220] = "Desconhecimento da Operação",
                    [210240] = "Operação não realizada"
                };
            }
        }

        /// <summary>
        /// Set only by the constructor. Emitir, Consultar, CartaCorrecao and Inutilizar reject
        /// documents whose IdEmpresa differs from Emitente.Id, and most service calls use its Cnpj,
        /// Uf and certificate data.
        /// </summary>
        public Empresa Emitente { get; private set; }

        /// <summary>
        /// Built by Inicializar and shared by all operations. Each one reads the certificate from
        /// it, and some set ValidarSchemas to false.
        /// </summary>
        public ConfiguracaoServico ZeusConfiguracaoServico { get; private set; }
        #endregion

        #region Construtor

        /// <summary>
        /// Configuration happens here, so an unsupported certificate type or a missing schema
        /// folder makes construction itself throw.
        /// </summary>
        public Nfe(DfeModelo modelo, Empresa emitente)
        {
            Modelo = modelo;
            Emitente = emitente;
            Inicializar();
        }

        #endregion

        #region Destrutor

        /// <summary>
        /// Calls Dispose from the finalizer thread when the object is collected. Dispose does not
        /// suppress finalization, so LimparIntancia runs again at that point even after an explicit
        /// Dispose.
        /// </summary>
        ~Nfe()
        {
            Dispose();
        }

        #endregion

        #region IEstadoAtual

        private string _EstadoAtual;
        public string EstadoAtual
        {
            get { return _EstadoAtual; }
            // The setter raises EstadoAtualChanged synchronously on the calling thread every time,
            // even when the text is unchanged, so handlers see each step in order.
            set { _EstadoAtual = value; EstadoAtualChanged?.Invoke(this, EventArgs.Empty); }
        }

        public event EventHandler<EventArgs> EstadoAtualChanged;

        #endregion

        #region Métodos

        public void Dispose()
        {
            // Only calls ConfiguracaoServico.LimparIntancia; no field of this instance is released
            // or reset.
            ConfiguracaoServico.LimparIntancia();
        }

        public void Inicializar()
        {
            EstadoAtual = "Carregando configurações";
            // Builds base directory/Arquivos Fiscais/CNPJ in OnlyNumber form/model description,
            // and creates it when absent. It becomes DiretorioSalvarXml, where the operations
            // below write nfeProc, event and inutilização files.
            var path =
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Arquivos Fiscais", Emitente.Cnpj.OnlyNumber(),
                    Modelo.GetEnumDescription());
            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);

            // Serial, file bytes and password are passed only when the certificate data flags them
            // as required, and are null otherwise. The certificate kind therefore decides which
            // inputs ObterCertificado receives.
            ZeusConfiguracaoServico = new ConfiguracaoServico
            {
                Certificado = new global::DFe.Utils.ConfiguracaoCertificado
                {
                    // A3 maps to A3 and A1ArrayBytes to a byte array. Any other type throws while
                    // the configuration is being built.
                    TipoCertificado = Emitente.DadosCertificado.Tipo == TipoCertificadoDigital.A3 ? TipoCertificado.A3 : (Emitente.DadosCertificado.Tipo == TipoCertificadoDigital.A1ArrayBytes ? TipoCertificado.A1ByteArray : throw new NotSupportedException("Tipo de certificado digital não suportado")),
                    ManterDadosEmCache = false,
                    Serial = Emitente.DadosCertificado.ExigeSerial ? Emitente.DadosCertificado.Serial : null,
                    ArrayBytesArquivo = Emitente.DadosCertificado.ExigeArquivo ? Emitente.DadosCertificado.Arquivo : null,
                    Senha = Emitente.DadosCertificado.ExigeSenha ? Emitente.DadosCertificado.Senha : null
                }
            };

            // The environment comes from ConfiguracaoLocal, while Emitir reads the compression
            // flag from Configuracao.Current, a different settings object.
            ZeusConfiguracaoServico.tpAmb = 
                ConfiguracaoLocal.Current.ConfiguracaoDfe.AmbienteProducao ? 
                TipoAmbiente.Producao : TipoAmbiente.Homologacao;

            ZeusConfiguracaoServico.cUF = Emitente.EnderecoCidade.Uf.ToZeusUf();
            ZeusConfiguracaoServico.RemoverAcentos = true;
            ZeusConfiguracaoServico.SalvarXmlServicos = true;
            ZeusConfiguracaoServico.tpEmis = TipoEmissao.teNormal;
            // Converts through the integer value, so DfeModelo members must carry the same numbers
            // as the matching ModeloDocumento members.
            ZeusConfiguracaoServico.ModeloDocumento = (ModeloDocumento)Convert.ToInt32(Modelo);

            ZeusConfiguracaoServico.ProtocoloDeSeguranca = SecurityProtocolType.Tls12;

            // Schemas are looked for first under the configured PastaSchemas, then under
            // Schemas/NFe in the base directory. The checks at the end of the method throw if
            // neither exists.
            ZeusConfiguracaoServico.DiretorioSchemas = Path.Combine(ConfiguracaoLocal.Current.ConfiguracaoDfe.PastaSchemas, "NFe");
            ZeusConfiguracaoServico.DiretorioSalvarXml = path;
            ZeusConfiguracaoServico.TimeOut = ConfiguracaoLocal.Current.ConfiguracaoDfe.Timeout;
            ZeusConfiguracaoServico.ValidarCertificadoDoServidor = true;
            ZeusConfiguracaoServico.DefineVersaoServicosAutomaticamente = true;
            ZeusConfiguracaoServico.VersaoLayout = VersaoServico.Versao400;
            ZeusConfiguracaoServico.ValidarSchemas = true;

            // ServicePointManager settings are process-wide. This line and the callback below
            // force TLS 1.2 and accept a server certificate only when SslPolicyErrors is None, for
            // every HTTP connection in the process, not only this instance's.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            ServicePointManager.ServerCertificateValidationCallback = (d, e, i, n) =>
            {
                return n == SslPolicyErrors.None;
            };

            // The fallback runs after all other settings are assigned, so ZeusConfiguracaoServico
            // is already populated when the final check throws.
            if (!Directory.Exists(ZeusConfiguracaoServico.DiretorioSchemas))
                ZeusConfiguracaoServico.DiretorioSchemas = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Schemas", "NFe");

            if(!Directory.Exists(ZeusConfiguracaoServico.DiretorioSchemas))
                throw new ArgumentException("Diretório de Schemas não localizado");
        }

        /// <summary>
        /// Signs, validates and stores each Dfe, sends all of them in one request, then records
        /// every returned protocol. On a completed send, resposta gets one line per protocol; when
        /// sending fails, it gets the exception message.
        /// </summary>
        public void Emitir(List<Dfe> dfes, ref string resposta)
        {
            // Every Dfe must belong to the configured emitter. One mismatch rejects the whole list
            // before anything is signed or stored.
            if (dfes.Exists(d => d.IdEmpresa != Emitente.Id))
                throw new ArgumentException("O emitente configurado e o emitente dos Dfes são diferentes");

            var notas = new List<NFe.Classes.NFe>();
            var envio = default(RetornoNFeAutorizacao);
            var retorno = default(RetornoNFeRetAutorizacao);

            EstadoAtual = "Gerando objeto NFe";
            // One certificate instance signs every note in the loop and is disposed before
            // sending. The later steps each obtain a fresh one.
            using (var cert = ZeusConfiguracaoServico.Certificado.ObterCertificado())
            {
                foreach (var dfe in dfes)
                {
                    var n = dfe.ToZeusNfe(Emitente, ZeusConfiguracaoServico);

                    // This log holds the XML before signing. The second log below holds it after
                    // signing and, for NFC-e, with infNFeSupl.
                    Funcoes.GravarLog($"[Xml {dfe.Modelo.GetEnumDescription()}]{Environment.NewLine}#{dfe.Id} - Empresa: {dfe.IdEmpresa} Número: {dfe.Numero:N0} Série:{dfe.Serie:D3}{Environment.NewLine}{n.ClasseParaXmlString()}");

                    // Signing happens before infNFeSupl is set, so the QR code URL is computed
                    // from the note as it stands after Assina.
                    NFe.Utils.NFe.ExtNFe.Assina(n, ZeusConfiguracaoServico, cert);

                    //Montar QrCode caso for nfce
                    if (dfe.Modelo == DfeModelo.NFCe)
                    {
                        // Only NFC-e documents get infNFeSupl, built with QR code version 2 and
                        // the emitter's CSC identifier and token from its ConfiguracaoDfe.
                        n.infNFeSupl = new infNFeSupl
                        {
                            qrCode = ExtinfNFeSupl.ObterUrlQrCode(n.infNFeSupl, n, VersaoQrCode.QrCodeVersao2, Emitente.ConfiguracaoDfe.CscId, Emitente.ConfiguracaoDfe.CscToken),
                            urlChave = ExtinfNFeSupl.ObterUrl(n.infNFeSupl, n.infNFe.ide.tpAmb, n.infNFe.emit.enderEmit.UF, TipoUrlConsultaPublica.UrlQrCode, ZeusConfiguracaoServico.VersaoNFeAutorizacao, VersaoQrCode.QrCodeVersao2)
                        };
                    }

                    var retorno1 = new DfeXml
                    {
                        XmlContent = n.ClasseParaXmlString()
                    };

                    Funcoes.GravarLog($"[Xml {dfe.Modelo.GetEnumDescription()}]{Environment.NewLine}#{dfe.Id} - Empresa: {dfe.IdEmpresa} Número: {dfe.Numero:N0} Série:{dfe.Serie:D3}{Environment.NewLine}{retorno1.XmlContent}");

                    try
                    {
                        // Schema validation of each note's XML; a failure is logged and rethrown
                        // prefixed by the note number. Notes handled earlier in the loop already
                        // have their key and XML committed, and nothing has been sent yet.
                        Validador.Valida(ServicoNFe.NFeAutorizacao, ZeusConfiguracaoServico.VersaoNFeAutorizacao, retorno1.XmlContent, false, ZeusConfiguracaoServico.DiretorioSchemas);
                    }
                    catch (Exception ex)
                    {
                        Funcoes.GravarLog(ex);
                        throw new Exception($"[NFe no. {dfe.Numero}]{Environment.NewLine}{ex.Message}");
                    }

                    // The access key and the XML are saved in one transaction. This gives the Dfe
                    // its ChaveAcesso before transmission, and that key later finds it among the
                    // returned protocols.
                    using (var banco = new Conexao())
                    {
                        banco.StartTransaction();
                        dfe.ChaveAcesso = n.infNFe.Id.OnlyNumber();
                        new DfeDal(banco).SalvarChave(dfe);

                        retorno1.ChaveAcesso = dfe.ChaveAcesso;
                        new DfeXmlDal(banco).Salvar(retorno1);
                        banco.Commit();
                    }

                    notas.Add(n);
                }
            }

            EstadoAtual = "Enviando dados à Sefaz";
            try
            {
                // The first argument is fixed at 1. A single document, or a list whose first item
                // is NFC-e, goes synchronously; others go asynchronously. An empty list reaches
                // this point, and dfes.First() throws InvalidOperationException, which the catch
                // records in resposta.
                using (var cert = ZeusConfiguracaoServico.Certificado.ObterCertificado())
                using (var sn = new ServicosNFe(ZeusConfiguracaoServico, cert))
                    envio = sn.NFeAutorizacao(1, 
                        dfes.Count == 1 || dfes.First().Modelo == DfeModelo.NFCe 
                        ? IndicadorSincronizacao.Sincrono : IndicadorSincronizacao.Assincrono, 
                        notas,
                        Configuracao.Current.ConfiguracaoDfe.IsDfeCompactado);
            }
            catch (Exception ex)
            {
                // On a send failure, resposta holds only the exception message and the exception
                // propagates. Notes already stored keep their key and XML.
                resposta = ex.Message;
                Funcoes.GravarLog(ex);
                throw ex;
            }
            finally
            {
                // The exchange is logged whether or not the call succeeded; the null-conditional
                // access prints empty text when envio was never assigned.
                Funcoes.GravarLog($"[Enviar Lote NFe]{Environment.NewLine}Envio: {envio?.EnvioStr}{Environment.NewLine}Retorno: {envio?.RetornoCompletoStr}");
            }

            EstadoAtual = "Tratando retorno da Sefaz";
            // A usable answer has either an inline protNFe or a receipt number to poll. With
            // neither, the method stops before matching any note.
            if ((envio?.Retorno?.protNFe == null) &&
                string.IsNullOrEmpty(envio?.Retorno?.infRec?.nRec))
            {
                resposta = "Não foi possível recuperar o número do recibo da emissão";
                throw new Exception(resposta);
            }

            if (envio?.Retorno?.protNFe == null)
            {
                //Obter o retorno do Lote de NFe
                for (var i = 0; i < maximoTentativasRecibo; i++)
                {
                    // Each attempt waits one second, then queries the receipt with a fresh
                    // certificate and service. For example, if the third answer has cStat
                    // statusRetornoRecibo, the loop stops after about three seconds. Other codes
                    // just lead to the next attempt.
                    Thread.Sleep(1000);
                    EstadoAtual = $"Consultando Recibo [{i + 1}/{maximoTentativasRecibo}]";
                    using (var cert = ZeusConfiguracaoServico.Certificado.ObterCertificado())
                    using (var sn = new ServicosNFe(ZeusConfiguracaoServico, cert))
                        retorno = sn.NFeRetAutorizacao(envio.Retorno.infRec.nRec);

                    Funcoes.GravarLog($"[Consulta Recibo]{Environment.NewLine}Envio:{retorno?.EnvioStr}{Environment.NewLine}Retorno:{retorno?.RetornoCompletoStr}");
                    if (retorno?.Retorno?.cStat == statusRetornoRecibo)
                        break;
                }

                // Only the last polled answer is checked. If it has no protocol list, whether the
                // loop broke on statusRetornoRecibo or ran out of attempts, the method throws and
                // no Dfe status changes.
                if (retorno?.Retorno?.protNFe == null)
                    throw new Exception("Nenhum protocolo encontrado no recibo da NFe");
            }

            // Protocols come from the polled receipt when there was one; otherwise the single
            // inline protocol is wrapped in a list, since retorno is still null on that path.
            var protocolos = retorno?.Retorno?.protNFe ?? new List<protNFe> { envio?.Retorno?.protNFe };
            
            //Salvar retorno das notas
            EstadoAtual = "Salvando retorno...";
            foreach (var protocolo in protocolos)
            {
                // The note and the Dfe are both matched by comparing the OnlyNumber form of their
                // keys with the protocol key. This works because the key was saved on the Dfe
                // during signing.
                var n = notas.Find(nf => nf.infNFe.Id.OnlyNumber() == protocolo.infProt.chNFe.OnlyNumber());
                var dfe = dfes.Find(d => d.ChaveAcesso.OnlyNumber() == protocolo.infProt.chNFe.OnlyNumber());

                var tmpresposta = $"#{dfe.Id} - Número: {dfe.Numero:N0} Série:{dfe.Serie:D3} -> ";
                // The try around each protocol means a failure for one note is appended to its own
                // line, and the remaining protocols are still processed.
                try
                {
                    var status = false;
                    var nfeProc = new nfeProc { NFe = n };
                    
                    // Three outcomes are possible. A code in statusNfeEmitido attaches this
                    // protocol; statusDuplicidade triggers a key query; any other code leaves
                    // status false and appends the protocol's cMsg and xMotivo.
                    if (statusNfeEmitido.Contains(protocolo.infProt.cStat))
                    {
                        status = true;
                        nfeProc.protNFe = protocolo;
                        nfeProc.versao = protocolo.versao;
                    }
                    else if(protocolo.infProt.cStat == statusDuplicidade)
                    {
                        //Consultar o Dfe usando consulta simples para obter o protocolo da NFe caso retorne 100
                        var envCons = default(RetornoNfeConsultaProtocolo);
                        // The duplicate is resolved by querying the key. If the service reports
                        // the note in statusConsultaEmitido, the protNFe and versao from that
                        // query replace the rejected protocol.
                        using (var cert = ZeusConfiguracaoServico.Certificado.ObterCertificado())
                        using (var sn = new ServicosNFe(ZeusConfiguracaoServico, cert))
                            envCons = sn.NfeConsultaProtocolo(dfe.ChaveAcesso.OnlyNumber());

                        Funcoes.GravarLog($"[Consulta Chave {dfe.ChaveAcesso.OnlyNumber()}]{Environment.NewLine}Envio:{envCons.EnvioStr}{Environment.NewLine}Retorno:{envCons.RetornoCompletoStr}");
                        if (statusConsultaEmitido.Contains(envCons.Retorno.cStat))
                        {
                            status = true;
                            nfeProc.protNFe = envCons.Retorno.protNFe;
                            nfeProc.versao = envCons.Retorno.versao;
                        }
                        else
                        {
                            status = false;
                            tmpresposta += "Duplicidade na chave de acesso";
                        }
                    }
                    else
                    {
                        status = false;
                        tmpresposta += $"{protocolo.infProt.cMsg} - {protocolo.infProt.xMotivo}";
                    }

                    //Salvar o nfeProc e alterar o status no dfe
                    if (status)
                    {
                        // The nfeProc XML is stored first and written to key-nfeProc.xml, and only
                        // then is the Dfe marked Emitido. A failure between these steps leaves the
                        // XML saved with the old status, and the message lands in this note's
                        // line.
                        var dfeXml = new DfeXml
                        {
                            ChaveAcesso = dfe.ChaveAcesso.OnlyNumber(),
                            XmlContent = nfeProc.ClasseParaXmlString()
                        };

                        using (var banco = new Conexao())
                        {
                            new DfeXmlDal(banco).Salvar(dfeXml);
                        }

                        File.WriteAllText(Path.Combine(ZeusConfiguracaoServico.DiretorioSalvarXml, $"{dfeXml.ChaveAcesso}-nfeProc.xml"),
                            dfeXml.XmlContent, Encoding.UTF8);

                        // These writes use separate connections without a transaction, unlike the
                        // key save during signing.
                        using (var banco = new Conexao())
                        {
                            dfe.ProtocoloEmissao = nfeProc.protNFe.infProt.nProt;
                            dfe.MsgEmissaoCodigo = nfeProc.protNFe.infProt.cMsg?.ToString() ?? string.Empty;
                            dfe.MsgEmissaoMensagem = nfeProc.protNFe.infProt.xMsg;
                            dfe.Status = DfeStatus.Emitido;
                            new DfeDal(banco).DefinirStatus(dfe);
                        }

                        Funcoes.GravarLog($"Marcou DFe {dfe.Id} como transmitida.{Environment.NewLine}" +
                            $"Chave: {dfe.ChaveAcesso} Protocolo: {dfe.ProtocoloEmissao}");

                        tmpresposta = "Documento emitido com sucesso";
                    }
                }
                catch (Exception ex)
                {
                    tmpresposta += ex.Message;
                }

                // Lines accumulate onto whatever resposta held on entry, one per protocol, and the
                // Trim below removes the final newline.
                resposta += tmpresposta + Environment.NewLine;
            }

            resposta = resposta.Trim();
        }

        /// <summary>
        /// Queries the key and, when the status is known, reloads or rebuilds the nfeProc, updates
        /// the Dfe status and stores any events returned with the query. Failures are logged,
        /// copied to resposta and rethrown.
        /// </summary>
        public void Consultar(Dfe dfe, ref string resposta)
        {
            var retorno = default(RetornoNfeConsultaProtocolo);
            try
            {
                if (dfe.IdEmpresa != Emitente.Id)
                    throw new ArgumentException("O emitente configurado e o emitente dos Dfe são diferentes");

                EstadoAtual = "Enviando requisição de consulta";
                using (var cert = ZeusConfiguracaoServico.Certificado.ObterCertificado())
                using (var sn = new ServicosNFe(ZeusConfiguracaoServico, cert))
                    retorno = sn.NfeConsultaProtocolo(dfe.ChaveAcesso.OnlyNumber());

                Funcoes.GravarLog($"[Consulta Chave {dfe.ChaveAcesso.OnlyNumber()}]{Environment.NewLine}" +
                    $"Envio:{retorno?.EnvioStr}{Environment.NewLine}Retorno:{retorno?.RetornoCompletoStr}");

                EstadoAtual = "Tratando retorno da requisição";
                // A cStat outside statusConsultaTodos skips all storage, and resposta just
                // receives the service's xMotivo.
                if (statusConsultaTodos.Contains(retorno?.Retorno?.cStat ?? -1))
                {
                    //Carregar o xml original para transformar em nfeProc
                    var xmlOriginal = default(DfeXml);
                    using (var banco = new Conexao())
                    {
                        xmlOriginal = new DfeXmlDal(banco).Carregar(dfe.ChaveAcesso);
                    }

                    // The stored XML is required because the nfeProc is built from it; the query
                    // result alone is not turned into a document here.
                    if (xmlOriginal == null)
                        throw new ArgumentException($"Documento com status \"{retorno.Retorno.cStat} - {retorno.Retorno.xMotivo}\", " +
                            "mas o xml original não foi localizado na base de dados.");

                    var nfeProc = default(nfeProc);
                    // The '<nfeproc' test must come before '<nfe', because '<nfe' is a prefix of
                    // it and would match an nfeProc too. A bare NFe is wrapped with the protocol
                    // from this query, and the result is saved under the key.
                    if (xmlOriginal.XmlContent.ToLower().Contains("<nfeproc"))
                    {
                        nfeProc = xmlOriginal.XmlContent.XmlStringParaClasse<nfeProc>();
                    }
                    else if (xmlOriginal.XmlContent.ToLower().Contains("<nfe"))
                    {
                        var nfe = xmlOriginal.XmlContent.XmlStringParaClasse<NFe.Classes.NFe>();
                        nfeProc = new nfeProc
                        {
                            NFe = nfe,
                            protNFe = retorno.Retorno.protNFe,
                            versao = retorno.Retorno.versao
                        };

                        var dfeXml = new DfeXml
                        {
                            ChaveAcesso = dfe.ChaveAcesso.OnlyNumber(),
                            XmlContent = nfeProc.ClasseParaXmlString()
                        };

                        using (var banco = new Conexao())
                        {
                            new DfeXmlDal(banco).Salvar(dfeXml);
                        }
                    }
                    else
                    {
                        Funcoes.GravarLog($"[Xml inválido]{Environment.NewLine}{xmlOriginal}");
                        throw new ArgumentException("Xml do Dfe inválido, não foi possível montar o nfeProc");
                    }


                    //Alterar o status caso esteja Pendente
                    if(dfe.Status == DfeStatus.Pendente || ( dfe.Status == DfeStatus.Emitido &&
                        statusConsultaCancelado.Contains(retorno.Retorno.cStat)))
                    {
                        // The status changes only for a Pendente Dfe, or for an Emitido one that
                        // the query now reports as cancelled; other stored statuses stay as they
                        // are. The protocol fields come from nfeProc, which for an already stored
                        // nfeProc holds its stored protocol rather than the one in this response.
                        using (var banco = new Conexao())
                        {
                            dfe.ProtocoloEmissao = nfeProc.protNFe.infProt.nProt;
                            dfe.MsgEmissaoCodigo = nfeProc.protNFe.infProt.cMsg?.ToString() ?? string.Empty;
                            dfe.MsgEmissaoMensagem = nfeProc.protNFe.infProt.xMsg;
                            // The lists are tested in order: emitted first, then cancelled, then
                            // denied.
                            dfe.Status = statusConsultaEmitido.Contains(retorno.Retorno.cStat) ? DfeStatus.Emitido :
                                statusConsultaCancelado.Contains(retorno.Retorno.cStat) ? DfeStatus.Cancelado :
                                statusConsultaDenegado.Contains(retorno.Retorno.cStat) ? DfeStatus.Denegado :
                                throw new ArgumentException($"cStat \"{retorno.Retorno.cStat}\" não implementado no tratamento da consulta do Dfe");

                            new DfeDal(banco).DefinirStatus(dfe);
                        }

                        Funcoes.GravarLog($"Marcou DFe {dfe.Id} como transmitida.{Environment.NewLine}" +
                            $"Chave: {dfe.ChaveAcesso} Protocolo: {dfe.ProtocoloEmissao}");
                    }

                    // Each returned event is converted and stored with its XML under the event
                    // key, then written to event key-eve.xml; each write uses its own connection.
                    if (retorno.Retorno.procEventoNFe != null && retorno.Retorno.procEventoNFe.Any())
                    {
                        EstadoAtual = "Salvando eventos relacionados ao Dfe";
                        foreach(var ev in retorno.Retorno.procEventoNFe)
                        {
                            var dfeEvento = ev.ToLorlarenEvento();
                            using (var banco = new Conexao())
                            {
                                new DfeEventoDal(banco).Salvar(dfeEvento);
                            }

                            var dfeXml = new DfeXml
                            {
                                ChaveAcesso = dfeEvento.ChaveEvento,
                                XmlContent = ev.ClasseParaXmlString()
                            };

                            using (var banco = new Conexao())
                            {
                                new DfeXmlDal(banco).Salvar(dfeXml);
                            }

                            File.WriteAllText(Path.Combine(ZeusConfiguracaoServico.DiretorioSalvarXml, $"{dfeEvento.ChaveEvento}-eve.xml"),
                                dfeXml.XmlContent, Encoding.UTF8);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Funcoes.GravarLog(ex);
                resposta = ex.Message;
                throw;
            }

            // Reached only without an exception; resposta is overwritten with the service's
            // xMotivo.
            resposta = retorno.Retorno.xMotivo;
        }

        /// <summary>
        /// Sends a cancellation event and, when it is registered, stores the event and marks the
        /// Dfe Cancelado.
        /// </summary>
        public void Cancelar(Dfe dfe, string justificativa, ref string resposta)
        {
            EstadoAtual = "Definindo protocolo";
            // When IsNull reports no ProtocoloEmissao, the authorization protocol is read from the
            // stored XML, which must then parse as an nfeProc with protNFe.
            var prot = dfe.ProtocoloEmissao;
            if(prot.IsNull())
            {
                using (var banco = new Conexao())
                {
                    var xml = new DfeXmlDal(banco).Carregar(dfe.ChaveAcesso);
                    var nfeProc = xml.XmlContent.XmlStringParaClasse<nfeProc>();
                    prot = nfeProc.protNFe.infProt.nProt;
                }
            }

            EstadoAtual = "Enviando requisição à Sefaz";
            var envio = default(RetornoRecepcaoEvento);
            // The cancellation is sent with the two leading arguments fixed at 1, together with
            // the justification and the emitter CNPJ.
            using (var cert = ZeusConfiguracaoServico.Certificado.ObterCertificado())
            using (var sn = new ServicosNFe(ZeusConfiguracaoServico, cert))
                envio = sn.RecepcaoEventoCancelamento(1, 1, prot, dfe.ChaveAcesso, 
                    justificativa,
                    Emitente.Cnpj);

            Funcoes.GravarLog($"[Cancelar Dfe {dfe.ChaveAcesso.OnlyNumber()}]{Environment.NewLine}" +
                $"Envio:{envio?.EnvioStr}{Environment.NewLine}Retorno:{envio?.RetornoCompletoStr}");

            // resposta first holds the response-level cStat and xMotivo, and is replaced below
            // when a cancellation event is found.
            resposta = $"{envio?.Retorno?.cStat} {envio?.Retorno?.xMotivo}";

            EstadoAtual = "Tratando retorno da requisição";
            // Among the returned events of the cancellation type, the one with the highest
            // nSeqEvento is taken; a null tpEvento is read as its default value.
            var eventoCanc = envio?.Retorno?.retEvento?.Where(ev => (int)ev.infEvento.tpEvento.GetValueOrDefault() == NfeHelper._EventoCancelamentoNFe)
                    .OrderByDescending(ev => ev.infEvento.nSeqEvento).FirstOrDefault();
            
            if (eventoCanc != null)
            {
                // Success is a cStat in statusEventoRegistrado or statusConsultaCancelado. The
                // stored copy comes from ProcEventosNFe, chosen by the same type and
                // highest-sequence rule. The Dfe becomes Cancelado only after the event, its XML
                // and the -eve.xml file are stored. Any other cStat leaves everything unchanged
                // and is reported only in resposta; exceptions propagate without being logged
                // here.
                resposta = $"{eventoCanc.infEvento.cStat} {eventoCanc.infEvento.xMotivo}";

                //Evento registrado com sucesso
                if (statusEventoRegistrado.Contains(eventoCanc.infEvento.cStat) ||
                    statusConsultaCancelado.Contains(eventoCanc.infEvento.cStat))
                {
                    //Procurar retorno da nfe pelo numero de sequencia
                    var eventoLink = envio.ProcEventosNFe.Where(ev => (int)ev.evento.infEvento.tpEvento == NfeHelper._EventoCancelamentoNFe)
                        .OrderByDescending(ev => ev.evento.infEvento.nSeqEvento).FirstOrDefault();

                    var eventoDfe = new DfeEvento
                    {
                        ChaveEvento = eventoLink.evento.infEvento.Id.OnlyNumber(),
                        ChaveDfe = eventoLink.evento.infEvento.chNFe.OnlyNumber(),
                        DataHora = eventoLink.evento.infEvento.dhEvento,
                        TipoEvento = NfeHelper._EventoCancelamentoNFe,
                        Motivo = justificativa
                    };

                    using (var banco = new Conexao())
                    {
                        new DfeEventoDal(banco).Salvar(eventoDfe);
                    }

                    var eventoXml = new DfeXml
                    {
                        ChaveAcesso = eventoDfe.ChaveEvento,
                        XmlContent = eventoLink.ClasseParaXmlString()
                    };

                    using (var banco = new Conexao())
                    {
                        new DfeXmlDal(banco).Salvar(eventoXml);
                    }

                    File.WriteAllText(Path.Combine(ZeusConfiguracaoServico.DiretorioSalvarXml, $"{eventoDfe.ChaveEvento}-eve.xml"),
                        eventoXml.XmlContent, Encoding.UTF8);

                    Funcoes.GravarLog($"[Evento de cancelamento Dfe {eventoDfe.ChaveEvento}]{Environment.NewLine}{eventoXml.XmlContent}");

                    //Alterar o status do Dfe apenas para cancelado.
                    using (var banco = new Conexao())
                    {
                        // Only Status is changed on dfe; its protocol and message fields keep the
                        // values they had.
                        dfe.Status = DfeStatus.Cancelado;
                        new DfeDal(banco).DefinirStatus(dfe);
                    }
                }
            }
        }
        
        public void CarregarNsu(long ultimoNsu)
        {
            // Asks for documents after ultimoNsu. When the answer is consumoIndevido and
            // ConsultaLoteNsu reaches the end of the available NSUs, the method returns without
            // reading this answer's lot.
            ZeusConfiguracaoServico.ValidarSchemas = false;
            try
            {
                EstadoAtual = "Enviando solicitação";
                var retorno = default(RetornoNfeDistDFeInt);
                using (var cert = ZeusConfiguracaoServico.Certificado.ObterCertificado())
                using (var sn = new ServicosNFe(ZeusConfiguracaoServico, cert))
                    retorno = sn.NfeDistDFeInteresse(Emitente.EnderecoCidade.Uf.ToString(),
                        Emitente.Cnpj, ultimoNsu.ToString(), "0", "");

                EstadoAtual = "Tratando retorno da solicitação";
                var log = $"[CarregarNsu]{Environment.NewLine}" +
                    $"Envio: {retorno.EnvioStr}{Environment.NewLine}" +
                    $"Retorno:{retorno.RetornoCompletoStr}{Environment.NewLine}";

                Funcoes.GravarLog(log);

                //Consumo indevido: procurar um lote com registros nos próximos NSU
                if (retorno.Retorno.cStat == consumoIndevido && ConsultaLoteNsu(ultimoNsu))
                    return;

                // Reached for any other cStat, or when ConsultaLoteNsu returned false. Without a
                // lot, the cStat and xMotivo become an exception.
                var loteDistDFe = retorno.Retorno.loteDistDFeInt;

                if (loteDistDFe == null)
                    throw new ArgumentException($"{retorno.Retorno.cStat} - {retorno.Retorno.xMotivo}");

                TratarNsu(loteDistDFe);
            }
            catch (Exception ex)
            {
                EstadoAtual = "Falha - " + ex.Message;
                Funcoes.GravarLog("[CarregarNsu]" + Environment.NewLine + ex.Message);
                throw;
            }
        }

        private bool ConsultaLoteNsu(long ultimoNsu)
        {
            // Probes from ultimoNsu + 1 onward, one NSU at a time, and stores each found lot
            // through ConsultarNSu. For example, from 500 it asks for 501, 502 and 503; if 501 and
            // 502 return statusnsuencontrado and 503 returns nsumaiorquedisponivel, it returns
            // true after three calls. Any other code, an exception or 19 probes return false.
            var tentativas = 0;
            //Consultar próximo nsu procurando lote com algum registro
            while (tentativas < maximoconsultasnsu)
            {
                ultimoNsu++;
                tentativas++;
                try
                {
                    // By the time the catch below turns a failure into false, ConsultarNSu has
                    // already logged it and set EstadoAtual.
                    var retorno = ConsultarNSu(ultimoNsu);
                    if (retorno.Retorno.cStat == nsumaiorquedisponivel)
                        return true;
                    if (retorno.Retorno.cStat != statusnsuencontrado)
                        break;
                }
                catch { return false; }
            }
            return false;
        }

        public RetornoNfeDistDFeInt ConsultarNSu(long numeroNsu)
        {
            // Queries one specific NSU rather than everything after a given one. The found lot is
            // stored through TratarNsu and the response is returned.
            ZeusConfiguracaoServico.ValidarSchemas = false;
            try
            {
                EstadoAtual = "Enviando solicitação";
                var retorno = default(RetornoNfeDistDFeInt);
                using (var cert = ZeusConfiguracaoServico.Certificado.ObterCertificado())
                using (var sn = new ServicosNFe(ZeusConfiguracaoServico, cert))
                    retorno = sn.NfeDistDFeInteresse(Emitente.EnderecoCidade.Uf.ToString(),
                        Emitente.Cnpj, "0", numeroNsu.ToString(), "");

                EstadoAtual = "Tratando retorno da solicitação";
                var log = $"[ConsultarNSu]{Environment.NewLine}" +
                    $"Envio: {retorno?.EnvioStr}{Environment.NewLine}" +
                    $"Retorno:{retorno?.RetornoCompletoStr}{Environment.NewLine}";

                Funcoes.GravarLog(log);

                var loteDistDFe = retorno?.Retorno?.loteDistDFeInt;

                // nsumaiorquedisponivel is a normal outcome here; it returns before the lot check
                // and stores nothing.
                if (retorno.Retorno.cStat == nsumaiorquedisponivel)
                {
                    return retorno;
                }

                // Any other cStat without a lot throws. The catch logs it under the [CarregarNsu]
                // tag, the same tag CarregarNsu uses, sets EstadoAtual and rethrows.
                if (loteDistDFe == null)                
                    throw new ArgumentException($"{retorno.Retorno.cStat} - " +
                        $"{retorno.Retorno.xMotivo}");

                TratarNsu(loteDistDFe);

                return retorno;
            }
            catch (Exception ex)
            {
                EstadoAtual = "Falha - " + ex.Message;
                Funcoes.GravarLog("[CarregarNsu]" + Environment.NewLine + ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Stores each document of a distribution lot under the company: its NSU record, with the NF-e
        /// read from the summary (resNFe) or the authorized process (procNFe); the XML of a full NF-e;
        /// and an event (procEventoNFe) with its XML.
        /// </summary>
        private void TratarNsu(List<NFe.Classes.Servicos.DistribuicaoDFe.DocZip> loteDistDFe)
        {
            // One connection serves the whole lot, and records are saved one by one with no
            // transaction started. A failure mid-lot keeps the documents already saved.
            using (var banco = new Conexao())
            {
                foreach (var doc in loteDistDFe)
                {
                    // doc.XmlNfe is decoded as UTF-8, and doc.NSU must parse as long or the whole
                    // call fails at that document.
                    var xml = Encoding.UTF8.GetString(doc.XmlNfe);
                    var nsu = new DfeNfeNsu
                    {
                        IdEmpresa = Emitente.Id,
                        Nsu = long.Parse(doc.NSU),
                        DataHoraConsulta = DateTimeOffset.Now,
                        Descricao = doc.schema
                    };

                    // Schemas are matched by prefix. A document of any other schema still gets its
                    // NSU record, described by the schema name.
                    if (doc.schema.StartsWith("resNFe"))
                    {
                        var res = xml.XmlStringParaClasse<NFe.Classes.Servicos.DistribuicaoDFe.resNFe>();
                        nsu.IsNfe = true;
                        nsu.EmitenteCnpj = res.CNPJ ?? res.CPF;
                        nsu.EmienteRazaoSocial = res.xNome;
                        nsu.NfeChave = res.chNFe;
                        // The note number is the nine characters starting at index 25 of the key,
                        // so chNFe must have at least 34 characters. cSitNFe 3 maps to Cancelado,
                        // 2 to Denegado, and any other value to Transmitido.
                        nsu.NfeNumero = long.Parse(res.chNFe.Substring(25, 9));
                        nsu.NfeEmissao = res.dhEmi;
                        nsu.NfeValor = res.vNF;
                        nsu.NfeSituacao = res.cSitNFe == 3 ? DfeNsuSituacao.Cancelado : res.cSitNFe == 2 ? DfeNsuSituacao.Denegado : DfeNsuSituacao.Transmitido;
                    }
                    else if (doc.schema.StartsWith("procNFe"))
                    {
                        var proc = xml.XmlStringParaClasse<nfeProc>();
                        // A procNFe without a protocol gets cStat 0, which is in neither list and
                        // counts as Transmitido. Its full XML is stored under the key.
                        var cStat = proc.protNFe?.infProt?.cStat ?? 0;
                        nsu.IsNfe = true;
                        nsu.EmitenteCnpj = proc.NFe.infNFe.emit.CNPJ ?? proc.NFe.infNFe.emit.CPF;
                        nsu.EmienteRazaoSocial = proc.NFe.infNFe.emit.xNome;
                        nsu.NfeChave = proc.NFe.infNFe.Id.OnlyNumber();
                        nsu.NfeNumero = proc.NFe.infNFe.ide.nNF;
                        nsu.NfeEmissao = proc.NFe.infNFe.ide.dhEmi;
                        nsu.NfeValor = proc.NFe.infNFe.total.ICMSTot.vNF;
                        nsu.NfeSituacao = statusConsultaCancelado.Contains(cStat) ? DfeNsuSituacao.Cancelado :
                            statusConsultaDenegado.Contains(cStat) ? DfeNsuSituacao.Denegado : DfeNsuSituacao.Transmitido;
                        new DfeXmlDal(banco).Salvar(new DfeXml { ChaveAcesso = nsu.NfeChave, XmlContent = xml });
                    }
                    else if (doc.schema.StartsWith("procEventoNFe"))
                    {
                        // An event record carries only the key of its document, and its
                        // description prefers descEvento over the schema name; IsNfe keeps its
                        // default.
                        var proc = xml.XmlStringParaClasse<procEventoNFe>();
                        var evento = proc.ToLorlarenEvento();
                        nsu.NfeChave = evento.ChaveDfe;
                        nsu.Descricao = proc.evento.infEvento.detEvento?.descEvento ?? doc.schema;
                        new DfeEventoDal(banco).Salvar(evento);
                        new DfeXmlDal(banco).Salvar(new DfeXml { ChaveAcesso = evento.ChaveEvento, XmlContent = xml });
                    }

                    // The NSU record is saved after the document-specific records, for every
                    // document in the lot.
                    new DfeNfeNsuDal(banco).Salvar(nsu);
                }
            }
        }

        /// <summary>
        /// Sends one event of type tipo for all keys in a single request, then stores each event
        /// registered with cStat 135 together with its XML.
        /// </summary>
        public void Manifestar(string[] chaves, long tipo, ref string resposta)
        {
            var descEvento = string.Empty;
            try
            {
                // Any key in DicionarioEventos passes, including the cancellation, correction and
                // EPEC types, not only the manifestation types. On a miss, TryGetValue sets
                // descEvento to null, which prints as empty in the catch log.
                if (!DicionarioEventos.TryGetValue(tipo, out descEvento))
                    throw new ArgumentException($"O evento \"{tipo}\" não está presente no diciionário");

                EstadoAtual = $"Enviando evento \"{descEvento}\"";
                ZeusConfiguracaoServico.ValidarSchemas = false;
                var retorno = default(RetornoRecepcaoEvento);
                // The author CNPJ comes from Sessao.Current.Acesso.Empresa, not from Emitente.
                using (var cert = ZeusConfiguracaoServico.Certificado.ObterCertificado())
                using (var sn = new ServicosNFe(ZeusConfiguracaoServico, cert))
                    retorno = sn.RecepcaoEventoManifestacaoDestinatario(1, 1, chaves, (NFeTipoEvento)(int)tipo, Sessao.Current.Acesso.Empresa.Cnpj);
                
                EstadoAtual = $"Tratando retorno de \"{descEvento}\"";
                Funcoes.GravarLog($"[Manifestar \"{descEvento}\"]{Environment.NewLine}" +
                    $"Envio:{retorno?.EnvioStr}{Environment.NewLine}Retorno: {retorno?.RetornoCompletoStr}");

                if (retorno?.Retorno?.retEvento == null)
                    throw new ArgumentException("Retorno em branco");

                using (var banco = new Conexao())
                {
                    foreach (var r in retorno.Retorno.retEvento)
                    {
                        resposta += $"{r.infEvento.chNFe.OnlyNumber()} => {r.infEvento.cStat} - {r.infEvento.xMotivo}{Environment.NewLine}";
                        // Every event adds a line to resposta, but only cStat 135 is stored.
                        // dhRegEvento must then have a value; otherwise .Value throws and the rest
                        // of the list is not stored.
                        if (r.infEvento.cStat == 135)
                        {
                            var evento = new DfeEvento
                            {
                                ChaveEvento = r.infEvento.Id.OnlyNumber(),
                                ChaveDfe = r.infEvento.chNFe.OnlyNumber(),
                                DataHora = r.infEvento.dhRegEvento.Value,
                                TipoEvento = tipo,
                                Motivo = "Manifestação"
                            };

                            new DfeEventoDal(banco).Salvar(evento);

                            var xml = new DfeXml
                            {
                                EmissaoPropria = true,
                                ChaveAcesso = evento.ChaveEvento,
                                XmlContent = r.ClasseParaXmlString()
                            };

                            new DfeXmlDal(banco).Salvar(xml);
                        }
                    }
                }

                resposta = resposta.Trim();
            }
            catch (Exception ex)
            {
                EstadoAtual = "Falha - " + ex.Message;
                Funcoes.GravarLog($"[Manifestar {tipo} - {descEvento}]{Environment.NewLine}{ex.Message}");
                throw ex;
            }
        }

        /// <summary>
        /// Serves each key from the local store when possible, otherwise downloads it by key
        /// through the distribution service and stores it. Each result is written to the session
        /// temp folder.
        /// </summary>
        public void DownloadXmls(string[] chaves, ref string resposta)
        {
            try
            {
                EstadoAtual = "Iniciando processo de Download";
                using (var banco = new Conexao())
                {
                    // i starts at 1 and is post-incremented, so three keys show [1/3], [2/3] and
                    // [3/3].
                    var i = 1;
                    var total = chaves.Count();

                    foreach(var chave in chaves)
                    {
                        EstadoAtual = $"Processando solicitação [{i++}/{total}]";
                        var xml = new DfeXmlDal(banco).Carregar(chave.OnlyNumber());
                        if (xml != null)
                        {
                            // A key already stored is written to key-nfe.xml in the session temp
                            // folder without a service call and adds nothing to resposta. The file
                            // name uses the key as given, not its OnlyNumber form.
                            File.WriteAllText(Path.Combine(Sessao.Current.Temp, chave + "-nfe.xml"), xml.XmlContent);
                        }
                        else
                        {
                            // Missing keys are requested by key, and only the first document of
                            // the returned lot is kept. It counts as own emission when the key
                            // digits contain the session company CNPJ.
                            ZeusConfiguracaoServico.ValidarSchemas = false;
                            var retorno = default(RetornoNfeDistDFeInt);
                            using (var cert = ZeusConfiguracaoServico.Certificado.ObterCertificado())
                            using (var sn = new ServicosNFe(ZeusConfiguracaoServico, cert))
                                retorno = sn.NfeDistDFeInteresse(Emitente.EnderecoCidade.Uf.ToString(),
                                Emitente.Cnpj, "0", "0", chave.OnlyNumber());

                            if (retorno?.Retorno?.loteDistDFeInt != null &&
                                retorno.Retorno.loteDistDFeInt.Any())
                            {
                                var xmlnfe = retorno.Retorno.loteDistDFeInt.FirstOrDefault().XmlNfe;
                                xml = new DfeXml
                                {
                                    EmissaoPropria = chave.OnlyNumber().Contains(Sessao.Current.Acesso.Empresa.Cnpj),
                                    ChaveAcesso = chave.OnlyNumber(),
                                    XmlBytes = xmlnfe
                                };

                                new DfeXmlDal(banco).Salvar(xml);
                                File.WriteAllText(Path.Combine(Sessao.Current.Temp, chave + "-nfe.xml"), xml.XmlContent);
                                resposta += chave + " -> Download realizado com sucesso";
                            }
                            else
                            {
                                resposta += chave + " -> " + retorno?.Retorno?.xMotivo;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                EstadoAtual = "Falha - " + ex.Message;
                resposta = ex.Message;
                Funcoes.GravarLog("[DownloadXmls]" + Environment.NewLine + ex.Message);
                throw ex;
            }
        }

        public Dfe CarregarDeXml(string xmlcontent)
        {
            // Only parses; nothing is stored or sent. The '<nfeproc' test comes first because
            // '<nfe' would also match it. A bare NFe yields an nfeProc without protNFe before
            // ToLorlarenDfe converts it.
            var nfeProc = new nfeProc();
            if (xmlcontent.ToLower().Contains("<nfeproc"))
            {
                nfeProc = xmlcontent.XmlStringParaClasse<nfeProc>();
            } else if (xmlcontent.ToLower().Contains("<nfe")){
                nfeProc.NFe = xmlcontent.XmlStringParaClasse<NFe.Classes.NFe>();
            }
            else
            {
                throw new ArgumentException("O conteúdo do xml informado não contem as tags <nfeproc> ou <nfe>");
            }

            return nfeProc.ToLorlarenDfe();
        }

        /// <summary>
        /// Sends a correction event with a sequence number derived from stored events. Schema
        /// validation is switched off for this call and for later ones on the instance.
        /// </summary>
        public void CartaCorrecao(Dfe dfe, string correcao, ref string resposta)
        {
            ZeusConfiguracaoServico.ValidarSchemas = false;
            try
            {
                EstadoAtual = "Iniciando emissão da Carta de Correção";
                if (dfe.IdEmpresa != Emitente.Id)
                    throw new ArgumentException("O emitente do DFe é diferente do emitente do evento");

                var eventos = default(List<DfeEvento>);
                using (var banco = new Conexao())
                {
                    eventos = new DfeEventoDal(banco).Listar(dfe.ChaveAcesso);
                }

                // The sequence is one more than the number of correction events stored for this
                // key, so two stored corrections give sequence 3. It relies on every earlier
                // correction having been saved locally.
                var nseq = eventos.Where(ev => ev.TipoEvento == eventoCartaCorrecao).Count() + 1;
                EstadoAtual = "Enviando evento...";
                var envio = default(RetornoRecepcaoEvento);
                using (var cert = ZeusConfiguracaoServico.Certificado.ObterCertificado())
                using (var sn = new ServicosNFe(ZeusConfiguracaoServico, cert))
                    envio = sn.RecepcaoEventoCartaCorrecao(1, nseq, dfe.ChaveAcesso, correcao, Emitente.Cnpj);

                Funcoes.GravarLog("[Enviar Carta de Correção (" + dfe.ChaveAcesso.OnlyNumber() + ")] - \"" + correcao + "\"" + Environment.NewLine +
                    "Envio:" + envio?.EnvioStr + Environment.NewLine +
                    "Retorno:" + envio?.RetornoCompletoStr);

                EstadoAtual = "Tratando retorno...";
                // The processed event with the highest nSeqEvento is taken. Only a cStat in
                // statusEventoRegistrado stores the event, its XML and the -eve.xml file;
                // otherwise resposta just reports the code.
                var eventoCce = envio.ProcEventosNFe.OrderByDescending(ev => ev.evento.infEvento.nSeqEvento).FirstOrDefault();
                if (statusEventoRegistrado.Contains(eventoCce?.retEvento?.infEvento?.cStat ?? -1))
                {
                    EstadoAtual = "Evento registrado, salvando retorno...";
                    // ChaveDfe takes dfe.ChaveAcesso as stored, while ChaveEvento goes through
                    // OnlyNumber.
                    var eventoDfe = new DfeEvento
                    {
                        ChaveDfe = dfe.ChaveAcesso,
                        DataHora = eventoCce.evento.infEvento.dhEvento,
                        ChaveEvento = eventoCce.evento.infEvento.Id.OnlyNumber(),
                        TipoEvento = eventoCartaCorrecao,
                        Motivo = correcao
                    };

                    using (var banco = new Conexao())
                    {
                        new DfeEventoDal(banco).Salvar(eventoDfe);
                    }

                    var eventoXml = new DfeXml
                    {
                        EmissaoPropria = true,
                        ChaveAcesso = eventoDfe.ChaveEvento,
                        XmlContent = eventoCce.ClasseParaXmlString()
                    };

                    using (var banco = new Conexao())
                    {
                        new DfeXmlDal(banco).Salvar(eventoXml);
                    }

                    File.WriteAllText(Path.Combine(ZeusConfiguracaoServico.DiretorioSalvarXml, eventoDfe.ChaveEvento + "-eve.xml"),
                        eventoXml.XmlContent, Encoding.UTF8);
                }

                resposta = $"Status: {eventoCce?.retEvento?.infEvento?.cStat} Resposta: {eventoCce?.retEvento?.infEvento?.xMotivo}";
            }
            catch (Exception ex)
            {
                EstadoAtual = "Falha - " + ex.Message;
                resposta = ex.Message;
                Funcoes.GravarLog("[DownloadXmls]" + Environment.NewLine + ex.Message);
                throw ex;
            }
        }

        /// <summary>
        /// Sends an inutilização for a numbering range of the emitter. On success it saves the
        /// record, the procInutNFe XML and a file.
        /// </summary>
        public void Inutilizar(DfeInutilizacao inutilizacao, ref string resposta)
        {
            try
            {
                EstadoAtual = "Iniciando inutilização";
                if (inutilizacao.IdEmpresa != Emitente.Id)
                    throw new ArgumentException("O emitente do DFe é diferente do emitente do evento");

                EstadoAtual = "Enviando inutilização";
                // A year above 2000 has 2000 subtracted, and any other value is used as is. The
                // four-digit and two-digit forms of a year after 2000 therefore reach the service
                // as the same number.
                var ano = inutilizacao.Ano > 2000 ? inutilizacao.Ano - 2000 : inutilizacao.Ano;
                var envio = default(RetornoNfeInutilizacao);
                using (var cert = ZeusConfiguracaoServico.Certificado.ObterCertificado())
                using (var sn = new ServicosNFe(ZeusConfiguracaoServico, cert))
                    envio = sn.NfeInutilizacao(
                    Emitente.Cnpj,
                    ano, 
                    NfeHelper.ToZeusModelo(inutilizacao.Modelo),
                    inutilizacao.Serie,
                    (int)inutilizacao.NumeroInicial,
                    (int)inutilizacao.NumeroFinal,
                    inutilizacao.Justificativa);

                resposta = envio.Retorno.infInut.xMotivo;
                Funcoes.GravarLog($"[Inutilizar]{Environment.NewLine}" +
                    $"Envio:{envio.EnvioStr}{Environment.NewLine}Retorno:{envio.RetornoStr}");


                EstadoAtual = "Tratando retorno";
                // A one-element list, so success means exactly statusInutilizado. Any other cStat
                // throws with resposta, which already holds the service's xMotivo.
                if(new List<int> { statusInutilizado }.Contains(envio.Retorno.infInut.cStat))
                {
                    // Builds 'ID' followed by: UF as 2 digits, year as 2, the emitter CNPJ digits,
                    // model as 2, series as 3, and the first and last numbers as 9 each. For
                    // example, series 1 with numbers 15 to 20 gives '001', '000000015' and
                    // '000000020'. The stored ChaveAcesso is its OnlyNumber form.
                    var chave = "ID" + ((int)Emitente.EnderecoCidade.Uf).ToString("00") + ano.ToString("00") + Emitente.Cnpj.OnlyNumber() +
                        Convert.ToInt32(inutilizacao.Modelo).ToString("00") + inutilizacao.Serie.ToString("000") +
                        inutilizacao.NumeroInicial.ToString("000000000") + inutilizacao.NumeroFinal.ToString("000000000");

                    inutilizacao.ChaveAcesso = chave.OnlyNumber();
                    using (var banco = new Conexao())
                    {
                        new DfeInutilizacaoDal(banco).Salvar(inutilizacao);
                    }

                    // When the response has no Id, the composed key fills it, so the stored
                    // procInutNFe carries an Id.
                    envio.Retorno.infInut.Id = envio.Retorno.infInut.Id.IsNull() ? chave : envio.Retorno.infInut.Id;
                    // The request XML is parsed back from EnvioStr so that the sent inutNFe and
                    // the response form one procInutNFe. That procInutNFe is stored and written to
                    // key-inutilizacao.xml.
                    var retorno = new procInutNFe
                    {
                        versao = envio.Retorno.versao,
                        inutNFe = envio.EnvioStr.XmlStringParaClasse<inutNFe>(),
                        retInutNFe = envio.Retorno
                    };

                    var xml = new DfeXml
                    {
                        EmissaoPropria = true,
                        ChaveAcesso = inutilizacao.ChaveAcesso,
                        XmlContent = retorno.ClasseParaXmlString()
                    };

                    using (var banco = new Conexao())
                    {
                        new DfeXmlDal(banco).Salvar(xml);
                    }

                    File.WriteAllText(Path.Combine(ZeusConfiguracaoServico.DiretorioSalvarXml, inutilizacao.ChaveAcesso + "-inutilizacao.xml"),
                        xml.XmlContent, Encoding.UTF8);
                }
                else
                {
                    throw new Exception(resposta);
                }

            }
            catch (Exception ex)
            {
                EstadoAtual = "Falha - " + ex.Message;
                resposta = ex.Message;
                Funcoes.GravarLog("[DownloadXmls]" + Environment.NewLine + ex.Message);
                throw ex;
            }
        }
        #endregion
    }
}
