/*
 * Issues and cancels CF-e fiscal coupons through a SAT device, using the OpenAC.Net.Sat library,
 * and stores the results through the data layer. The Sat class owns a single OpenSat instance,
 * which Inicializar configures from the emitter and the local DFe settings. Emitir and Cancelar
 * each activate the device, report progress through EstadoAtual and deactivate it in a finally
 * block. SalvarRetorno persists a returned CFe's XML, number, series, key and status.
 * SatHelper.ToOpenAC turns a Dfe and its items and payments into the library's CFe, choosing tax
 * groups by regime and CST and adjusting payments for rounding.
 */
using OpenAC.Net.DFe.Core.Common;
using OpenAC.Net.Sat;
using OpenAC.Net.Sat.Events;
using Lorlaren.Business;
using Lorlaren.Core;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using System;
using System.Linq;

namespace Lorlaren.DFe
{
    /// <summary>
    /// Implements IDfe for SAT only: a call handles one coupon, and its Dfe must belong to the
    /// Emitente given to the constructor.
    /// </summary>
    public sealed class Sat : IDfe
    {
        #region Property
        /// <summary>
        /// Configured by Inicializar and set to null by Dispose; Emitir, Cancelar and
        /// SalvarRetorno's callers all need it to be non-null.
        /// </summary>
        private OpenSat _OpenACSat;
        public Empresa Emitente { get; private set; }
        private string _EstadoAtual;
        /// <summary>
        /// Progress text for the UI; every assignment raises EstadoAtualChanged, even when the
        /// value does not change, so listeners see each step in Emitir and Cancelar.
        /// </summary>
        public string EstadoAtual
        {
            get { return _EstadoAtual; }
            set
            {
                _EstadoAtual = value;
                EstadoAtualChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        #endregion

        #region Event
        public event EventHandler<EventArgs> EstadoAtualChanged;
        #endregion

        #region Constructors
        /// <summary>
        /// Contrutor da classe que emite os documentos eletrônicos
        /// </summary> 
        public Sat(Empresa emitente)
        {
            Emitente = emitente;

            // Runs immediately, so a missing DLL model setting makes the constructor throw
            // ArgumentException.
            Inicializar();
        }

        /// <summary>
        /// Destrutor da classe.
        /// </summary>
        ~Sat()
        {
            // Releases the library instance if Dispose was not called; Dispose nulls the field, so
            // a second call does nothing.
            Dispose();
        }

        public void Dispose()
        {
            if (_OpenACSat != null)
            {
                _OpenACSat.Dispose();
                _OpenACSat = null;
            }
        }

        #endregion

        #region Métodos
        /// <summary>
        /// Return codes that count as success for each device call; a code not listed here is
        /// treated as a failure or as "not yet issued".
        /// </summary>
        private readonly int[] statusConsultaSat = { 8000 };
        private readonly int[] statusConsultaSessao = { 6000 };
        private readonly int[] statusVenda = { 6000 };
        private readonly int[] statusCancelamento = { 7000 };


        /// <summary>
        /// Inicializa os dados do sat para emissão dos cupoms
        /// </summary>
        public void Inicializar()
        {
            // Files go under BaseDirectory/Arquivos Fiscais/<CNPJ digits>/SAT; CreateDirectory
            // builds any missing parent folders as well.
            string dirArq = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Arquivos Fiscais", Emitente.Cnpj.OnlyNumber(), "SAT");

            if (!System.IO.Directory.Exists(dirArq))
            {
                System.IO.Directory.CreateDirectory(dirArq);
            }

            // The path already contains the CNPJ, so the library's own per-CNPJ and per-month
            // folder splitting is turned off.
            _OpenACSat = new OpenSat
            {
                Arquivos =
                {
                    SalvarCFe = true,
                    SalvarCFeCanc = true,
                    SalvarEnvio = true,
                    SepararPorCNPJ = false,
                    SepararPorMes = false,
                    PastaCFeVenda = System.IO.Path.Combine(dirArq, "Emitidos"),
                    PastaEnvio = System.IO.Path.Combine(dirArq, "Enviados"),
                    PastaCFeCancelamento = System.IO.Path.Combine(dirArq, "Cancelados"),
                    PrefixoArqCFe = "CFe",
                    PrefixoArqCFeCanc = "CFeCanc"
                },
                PathDll = ConfiguracaoLocal.Current.ConfiguracaoDfe.CaminhoDllSat,
                CodigoAtivacao = Emitente.ConfiguracaoDfe.SatCodigoAtivacao,
                Configuracoes = {
                    EmitCNPJ = ConfiguracaoLocal.Current.ConfiguracaoDfe.AmbienteProducao ? Emitente.Cnpj.OnlyNumber() : "11111111111111",
                    EmitIE = ConfiguracaoLocal.Current.ConfiguracaoDfe.AmbienteProducao ? Emitente.InscricaoEstadual.OnlyNumber() : "111111111111",
                    EmitCRegTrib = Emitente.RegimeTributario == RegimeTributario.SimplesNacional ? RegTrib.SimplesNacional : RegTrib.RegimeNormal,
                    EmitCRegTribISSQN = RegTribIssqn.MicroempresaMunicipal,
                    EmitIndRatISSQN = RatIssqn.NaoRatear,
                    RemoverAcentos = true,
                    IsUtf8 = true,
                }
            };

            // Picks the calling convention for the native DLL; Nenhum aborts initialization, and
            // any value not listed leaves the library's default.
            switch (ConfiguracaoLocal.Current.ConfiguracaoDfe.ModeloDllSat)
            {
                case ModeloDllSat.cdecl:
                    _OpenACSat.Modelo = ModeloSat.Cdecl;
                    break;
                case ModeloDllSat.StdCall:
                    _OpenACSat.Modelo = ModeloSat.StdCall;
                    break;
                case ModeloDllSat.Nenhum:
                    throw new ArgumentException("Modelo do SAT não informado");
            }

            _OpenACSat.Configuracoes.IdeNumeroCaixa = ConfiguracaoLocal.Current.ConfiguracaoDfe.NumeroCaixa;
            _OpenACSat.Configuracoes.InfCFeVersaoDadosEnt = ConfiguracaoLocal.Current.ConfiguracaoDfe.VersaoSat;
            // The software-house CNPJ comes from the global developer configuration, not from the
            // emitter.
            _OpenACSat.Configuracoes.IdeCNPJ = Configuracao.Current.ConfiguracaoDesenvolvedor.Cnpj.OnlyNumber();
            _OpenACSat.Configuracoes.IdeTpAmb = ConfiguracaoLocal.Current.ConfiguracaoDfe.AmbienteProducao ? DFeTipoAmbiente.Producao : DFeTipoAmbiente.Homologacao;

            _OpenACSat.SignAC = ConfiguracaoLocal.Current.ConfiguracaoDfe.AmbienteProducao ? Emitente.ConfiguracaoDfe.SatChaveAssinatura : "11111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111";
        }

        /// <summary>
        /// Emite o cupom SAT
        /// </summary>
        public void Emitir(System.Collections.Generic.List<Dfe> dfes, ref string resposta)
        {
            // The list form comes from IDfe; a SAT coupon is sent one at a time, so exactly one
            // element is required.
            if (dfes.Count != 1)
                throw new ArgumentException("Só é possível emitir um SAT por vez");

            if (dfes.FirstOrDefault().IdEmpresa != Emitente.Id)
                throw new ArgumentException("O Id do Emitente dever ser o mesmo ID do Dfe");

            var dfe = dfes.FirstOrDefault();
            // Kept outside try so that finally can unsubscribe it; it stays null when the method
            // returns early, before the handler is created.
            EventHandler<NumeroSessaoEventArgs> salvarNumeroSessao = null;
            try
            {
                EstadoAtual = "Ativando SAT";
                _OpenACSat.Ativar();

                EstadoAtual = "Consultando status do SAT";
                var retornoConsulta = _OpenACSat.ConsultarSAT();
                Funcoes.GravarLog($"[ConsultaSat()]{System.Environment.NewLine}{retornoConsulta.RetornoStr}");

                // The device must answer ConsultarSAT with a listed code; otherwise emission stops
                // before any sale is sent.
                if (!statusConsultaSat.Contains(retornoConsulta.CodigoDeRetorno))
                    throw new Exception($"O SAT não está ativo. Retorno da consulta: {retornoConsulta.CodigoDeRetorno} - {retornoConsulta.MensagemRetorno}");

                // A stored session number means an earlier send may have reached the device. If
                // that session reports a success code, its sale is saved and nothing is resent,
                // which avoids issuing a duplicate coupon. A null reply maps to 0 and falls
                // through to a new send.
                if (dfe.NumeroSessao > 0)
                {
                    EstadoAtual = "Consultando número de sessão anterior";
                    var retornoSessao = _OpenACSat.ConsultarNumeroSessao(dfe.NumeroSessao.Value);
                    Funcoes.GravarLog($"[ConsultarSessao({dfe.NumeroSessao})]{ System.Environment.NewLine}{retornoSessao.RetornoStr}");

                    if (statusConsultaSessao.Contains(retornoSessao?.CodigoDeRetorno ?? 0))
                    {
                        EstadoAtual = "Documento emitido. Salvando retorno.";
                        SalvarRetorno(dfe, retornoSessao.Venda);
                        return;
                    }

                }

                EstadoAtual = "Gerando objeto SAT";
                var venda = SatHelper.ToOpenAC(_OpenACSat, dfe);

                // Persists the session number as soon as the library assigns it, before the sale
                // is sent, so a crash or timeout leaves a number that the recovery step above can
                // query on a retry.
                salvarNumeroSessao = (object sender, NumeroSessaoEventArgs e) =>
                {
                    dfe.NumeroSessao = e.Sessao;
                    using (var conn = new Conexao())
                        new DfeDal(conn).SalvarNumeroSessao(dfe);
                };
                _OpenACSat.OnGetNumeroSessao += salvarNumeroSessao;

                EstadoAtual = "Enviando SAT";

                var retornoEnvio = _OpenACSat.EnviarDadosVenda(venda);
                // Holds code and message even on failure. A non-success code does not throw: the
                // method returns normally with this text, and EstadoAtual is left at "Enviando
                // SAT".
                resposta = $"{retornoEnvio?.CodigoDeRetorno} - {retornoEnvio?.MensagemRetorno}";
                Funcoes.GravarLog($"[EnviarDadosVenda({dfe.Id})]{ System.Environment.NewLine}{retornoEnvio.RetornoStr}");

                if (statusVenda.Contains(retornoEnvio?.CodigoDeRetorno ?? 0))
                {
                    EstadoAtual = "Documento emitido. Salvando retorno.";
                    SalvarRetorno(dfe, retornoEnvio.Venda);
                    EstadoAtual = "Documento emitido com sucesso";
                    resposta = "Documento emitido com sucesso";
                }

            }
            catch (Exception exc)
            {
                exc.GravarLog();
                EstadoAtual = "Falha ao emitir Cupom";
                // Rethrows after logging so the caller still sees the original exception; finally
                // still runs.
                throw;
            }
            finally
            {
                // Detaches the handler so later emissions on this instance don't write session
                // numbers into this Dfe.
                if (salvarNumeroSessao != null)
                    _OpenACSat.OnGetNumeroSessao -= salvarNumeroSessao;
                // Runs on every path, including the early return after session recovery and any
                // exception.
                _OpenACSat.Desativar();
            }
        }

        /// <summary>
        /// Consulta o Dfe
        /// </summary>
        public void Consultar(Dfe dfe, ref string resposta)
        {
            throw new NotImplementedException("Não é possível consultar um SAT");
        }

        /// <summary>
        /// Cancela o Dfe
        /// </summary>
        public void Cancelar(Dfe dfe, string justificativa, ref string resposta)
        {
            try
            {
                EstadoAtual = "Ativando SAT";
                _OpenACSat.Ativar();

                EstadoAtual = "Validando ultimo cupom emitido";
                // Cancellation works only on the device's last coupon, so the Dfe key, compared by
                // digits only, must match UltimoCFe from the operational status.
                var retornoStatus = _OpenACSat.ConsultarStatusOperacional();
                Funcoes.GravarLog("[ConsultarStatusOperacional()]" + System.Environment.NewLine + retornoStatus.RetornoStr);
                var ultimoCFe = retornoStatus.Status.UltimoCFe;
                if (dfe.ChaveAcesso.OnlyNumber() != ultimoCFe.OnlyNumber())
                    throw new ArgumentException("Só é possível cancelar o ultimo cupom fiscal emitido");

                EstadoAtual = "Carregando objeto de cancelamento";
                DfeXml xmlCupom;
                // The issued XML must already be stored under this key, as SalvarRetorno does when
                // a sale succeeds; the CFe to cancel is rebuilt from those bytes.
                using (var conn = new Conexao())
                    xmlCupom = new DfeXmlDal(conn).Carregar(dfe.ChaveAcesso);

                var cFe = OpenAC.Net.DFe.Core.Document.DFeDocument<OpenAC.Net.Sat.CFe>.Load(new System.IO.MemoryStream(xmlCupom.XmlBytes));

                EstadoAtual = "Enviando cancelamento";
                var retornoCancelamento = _OpenACSat.CancelarUltimaVenda(cFe);
                Funcoes.GravarLog($"[CancelarUltimaVenda({dfe.Id})]{ System.Environment.NewLine}{retornoCancelamento.RetornoStr}");

                // Only the listed code counts as cancelled. Any other code does not throw; the raw
                // return text becomes both EstadoAtual and resposta.
                if (statusCancelamento.Contains(retornoCancelamento.CodigoDeRetorno))
                {
                    EstadoAtual = "Documento cancelado. Tratando o retorno";
                    var cupomCancelado = retornoCancelamento.Cancelamento;
                    // The cancellation XML is stored under its own key, taken from the digits of
                    // InfCFe.Id, separate from the sale's XML.
                    var xmlCancelado = new DfeXml
                    {
                        ChaveAcesso = cupomCancelado.InfCFe.Id.OnlyNumber(),
                        XmlContent = cupomCancelado.GetXml()
                    };

                    using (var conn = new Conexao())
                        new DfeXmlDal(conn).Salvar(xmlCancelado);

                    // The cancellation key is kept on the Dfe so it links to the stored
                    // cancellation XML.
                    dfe.Status = DfeStatus.Cancelado;
                    dfe.ChaveAcessoCancelamento = cupomCancelado.InfCFe.Id.OnlyNumber();
                    using (var conn = new Conexao())
                        new DfeDal(conn).DefinirStatus(dfe);

                    EstadoAtual = "Documento cancelado com sucesso";
                    resposta = "Documento cancelado com sucesso";
                }
                else
                {
                    EstadoAtual = retornoCancelamento.RetornoStr;
                    resposta = retornoCancelamento.RetornoStr;
                }
            }
            catch (Exception exc)
            {

                EstadoAtual = "Falha ao cancelar cupom SAT";
                exc.GravarLog();
                throw;
            }
            finally
            {
                _OpenACSat.Desativar();
            }
        }

        /// <summary>
        /// Called after a successful sale, either new or recovered from a session. The key is the
        /// digits of InfCFe.Id and is used both for the XML record and for the Dfe.
        /// </summary>
        public void SalvarRetorno(Dfe dfe, CFe vendaSat)
        {
            var xml = new DfeXml
            {
                ChaveAcesso = vendaSat.InfCFe.Id.OnlyNumber(),
                XmlContent = vendaSat.GetXml()
            };

            using (var conn = new Conexao())
                new DfeXmlDal(conn).Salvar(xml);

            // Number, series and dates are written to a copy freshly loaded by Id inside one
            // transaction; the caller's dfe object does not receive these fields, only ChaveAcesso
            // and Status below.
            using (var conn = new Conexao())
            {
                conn.StartTransaction();
                var dfeDb = new DfeDal(conn).Carregar(dfe.Id);

                dfeDb.Numero = vendaSat.InfCFe.Ide.NCFe;
                dfeDb.Serie = vendaSat.InfCFe.Ide.NSerieSAT;
                // Without an emission time in the returned CFe, both dates fall back to the local
                // current time.
                dfeDb.DataHoraEmissao = vendaSat.InfCFe.Ide.DhEmissao ?? DateTime.Now;
                dfeDb.DataHoraOperacao = vendaSat.InfCFe.Ide.DhEmissao ?? DateTime.Now;
                new DfeDal(conn).Salvar(dfeDb);

                conn.Commit();
            }

            // Key and status are each saved through their own connection after the commit, outside
            // the transaction.
            dfe.ChaveAcesso = vendaSat.InfCFe.Id.OnlyNumber();
            using (var conn = new Conexao())
                new DfeDal(conn).SalvarChave(dfe);

            dfe.Status = DfeStatus.Emitido;
            using (var conn = new Conexao())
                new DfeDal(conn).DefinirStatus(dfe);
        }


        #endregion
    }

    /// <summary>
    /// The contract the UI or business layer uses for a DFe emitter: lifecycle through Inicializar
    /// and Dispose, progress through IEstadoAtual, and operations that report text through a ref
    /// resposta.
    /// </summary>
    public interface IDfe : IEstadoAtual, IDisposable
    {
        void Inicializar();

        void Emitir(System.Collections.Generic.List<Dfe> dfes, ref string resposta);

        void Consultar(Dfe dfe, ref string resposta);

        void Cancelar(Dfe dfe, string justificativa, ref string resposta);
    }

    /// <summary>
    /// Converts domain Dfe objects into OpenAC CFe documents for a configured OpenSat.
    /// </summary>
    public static class SatHelper
    {
        /// <summary>
        /// The OpenSat must already be initialized, because its version, tax regime and NewCFe are
        /// read here. Line order, tax groups, payments and a rounding adjustment to the first
        /// payment are all decided in this method.
        /// </summary>
        public static CFe ToOpenAC(OpenSat _OpenACSat, Dfe dfe)
        {
            var _CFe = _OpenACSat.NewCFe();
            // With data entry version 0.07 the environment field is cleared from the document.
            if (_OpenACSat.Configuracoes.InfCFeVersaoDadosEnt == 0.07M)
                _CFe.InfCFe.Ide.TpAmb = null;

            _CFe.InfCFe.InfAdic.InfCpl = dfe.InformacoesComplementares;

            // The recipient is set only when CnpjCupom has 14 digits (CNPJ) or 11 (CPF), and the
            // name only in those cases. Any other length leaves the recipient empty. CnpjCupom
            // must not be null, because .Length is read directly.
            if (dfe.CnpjCupom.Length == 14)
                _CFe.InfCFe.Dest.CNPJ = dfe.CnpjCupom;
            else if (dfe.CnpjCupom.Length == 11)
                _CFe.InfCFe.Dest.CPF = dfe.CnpjCupom;

            if (dfe.CnpjCupom.Length == 14 || dfe.CnpjCupom.Length == 11)
                _CFe.InfCFe.Dest.Nome = dfe.NomeCupom;


            // Running totals computed with 2-decimal and 3-decimal line rounding; their difference
            // decides the cent adjustment before the return.
            decimal totalVendaProd = 0;
            decimal totalVendaP2 = 0;
            _CFe.InfCFe.Total.VCFeLei12741 = 0;

            // Items are emitted in NumeroItem order, whatever the order in the collection.
            foreach (var it in dfe.Itens.OrderBy(i => i.NumeroItem))
            {
                var detalhe = _CFe.InfCFe.Det.AddNew();

                detalhe.NItem = it.NumeroItem;
                detalhe.Prod.CProd = it.ProdutoCodigo;
                // An invalid barcode is sent as null instead of being rejected.
                detalhe.Prod.CEAN = Funcoes.ValidarBarras(it.Produto.Barras) ? it.Produto.Barras : null;
                detalhe.Prod.XProd = it.ProdutoDescricao;
                detalhe.Prod.NCM = it.Ncm;
                detalhe.Prod.CFOP = it.Cfop.ToString();
                detalhe.Prod.UCom = it.UnidadeMedida;
                detalhe.Prod.IndRegra = IndRegra.Arredondamento;
                detalhe.Prod.QCom = it.Quantidade;
                detalhe.Prod.VUnCom = it.ValorUnitario;
                detalhe.Prod.VDesc = it.DescontoValor;
                detalhe.Prod.VOutro = it.OutrasDespesasValor;

                // The CEST is sent as a fiscal observation only from version 0.08 on, and only
                // when present.
                if (_OpenACSat.Configuracoes.InfCFeVersaoDadosEnt >= 0.08M && it.Cest.IsNotNull())
                {
                    detalhe.Prod.ObsFiscoDet = new OpenAC.Net.DFe.Core.Collection.DFeCollection<ProdObsFisco>() {
                        new ProdObsFisco { XCampoDet ="Cod. CEST", XTextoDet = it.Cest}
                    };
                }

                // Each line adds gross value minus discount plus other costs. After the loop, if
                // the 3-decimal sum exceeds the 2-decimal sum by 0.005 or more, one cent is added;
                // for example, 10.006 against 10.00 gives 10.01.
                totalVendaProd += (Funcoes.Arredondar(detalhe.Prod.VUnCom * detalhe.Prod.QCom, 2) - detalhe.Prod.VDesc + detalhe.Prod.VOutro);
                totalVendaP2 += (Funcoes.Arredondar(detalhe.Prod.VUnCom * detalhe.Prod.QCom, 3) - detalhe.Prod.VDesc + detalhe.Prod.VOutro);


                // The per-item tax amount is rounded to 2 decimals, and the coupon total is the
                // sum of these rounded values.
                detalhe.Imposto.VItem12741 = Funcoes.Arredondar(it.TributosValor, 2);
                _CFe.InfCFe.Total.VCFeLei12741 += detalhe.Imposto.VItem12741;

                // The effective ICMS rate applies the base reduction percentage: a rate of 18 with
                // a 33.33 reduction gives 18 * 66.67 / 100 = 12.0006, rounded to 12.00.
                decimal pIcms = Funcoes.Arredondar((it.Icms.IcmsAliquota * (100 - it.Icms.IcmsReducao)) / 100, 2);
                // PIS and COFINS rates are divided by 100 and passed as fractions, so 1.65 becomes
                // 0.0165, while PIcms stays in percent.
                decimal pPis = it.Pis.Aliquota / 100;
                decimal pCofins = it.Cofins.Aliquota / 100;

                // The ICMS group follows the regime set in Inicializar; under Simples Nacional,
                // PIS and COFINS carry only their CST.
                if (_OpenACSat.Configuracoes.EmitCRegTrib == RegTrib.SimplesNacional)
                {
                    // CSOSN 102, 300, 400 and 500 carry no rate or value. Other codes, including
                    // non-numeric ones read as -1, go to Sn900 with rate and value.
                    if (new[] { 102, 300, 400, 500 }.Contains((it.Icms.IcmsCstCsonsn).StrToIntDef(-1)))
                        detalhe.Imposto.Imposto = new ImpostoIcms
                        {
                            Icms = new ImpostoIcmsSn102
                            {
                                Csosn = it.Icms.IcmsCstCsonsn,
                                Orig = (OpenAC.Net.Sat.OrigemMercadoria)Convert.ToInt32(it.Produto.OrigemMercadoria),
                            }
                        };
                    else
                        detalhe.Imposto.Imposto = new ImpostoIcms
                        {
                            Icms = new ImpostoIcmsSn900
                            {
                                Csosn = it.Icms.IcmsCstCsonsn,
                                Orig = (OpenAC.Net.Sat.OrigemMercadoria)Convert.ToInt32(it.Produto.OrigemMercadoria),
                                PIcms = pIcms,
                                VIcms = it.Icms.IcmsValor
                            }
                        };

                    detalhe.Imposto.Pis = new ImpostoPIS
                    {
                        Pis = new ImpostoPisSn
                        {
                            Cst = it.Pis.Cst,
                        }
                    };

                    detalhe.Imposto.Cofins = new ImpostoCofins
                    {
                        Cofins = new ImpostoCofinsSn
                        {
                            Cst = it.Cofins.Cst
                        }
                    };
                }
                else
                {
                    // Under the normal regime, CST 00, 20 and 90 go to group 00 with a rate but no
                    // value, and 40, 41, 50 and 60 go to group 40. Values are compared after
                    // conversion to int, so "00" matches 0.
                    if (new[] { 0, 20, 90 }.Contains((it.Icms.IcmsCstCsonsn).StrToIntDef(-1)))
                        detalhe.Imposto.Imposto = new ImpostoIcms
                        {
                            Icms = new ImpostoIcms00
                            {
                                Cst = it.Icms.IcmsCstCsonsn,
                                Orig = (OpenAC.Net.Sat.OrigemMercadoria)Convert.ToInt32(it.Produto.OrigemMercadoria),
                                PIcms = pIcms
                            }
                        };
                    else if (new[] { 40, 41, 50, 60 }.Contains((it.Icms.IcmsCstCsonsn).StrToIntDef(-1)))
                        detalhe.Imposto.Imposto = new ImpostoIcms
                        {
                            Icms = new ImpostoIcms40
                            {
                                Cst = it.Icms.IcmsCstCsonsn,
                                Orig = (OpenAC.Net.Sat.OrigemMercadoria)Convert.ToInt32(it.Produto.OrigemMercadoria)
                            }
                        };
                    else
                    {
                        // Any other CST, including a non-numeric one read as -1, stops the whole
                        // conversion.
                        throw new ArgumentException("Cst de Icms \"" + it.Icms.IcmsCstCsonsn + "\" não é aceito para cupom fiscal SAT");
                    }

                    // PIS CST 4, 6, 7, 8 or 9 goes to the non-taxed group; a non-numeric CST reads
                    // as 0 and falls into the rate-based group. COFINS below follows the same
                    // rule.
                    if (new[] { 4, 6, 7, 8, 9 }.Contains(it.Pis.Cst.StrToIntDef(0)))
                        detalhe.Imposto.Pis = new ImpostoPIS
                        {
                            Pis = new ImpostoPisNt { Cst = it.Pis.Cst }
                        };
                    else
                        detalhe.Imposto.Pis = new ImpostoPIS
                        {
                            Pis = new ImpostoPisAliq { Cst = it.Pis.Cst, VBc = it.Pis.BaseCalculo, PPis = pPis }
                        };

                    if (new[] { 4, 6, 7, 8, 9 }.Contains(it.Cofins.Cst.StrToIntDef(0)))
                        detalhe.Imposto.Cofins = new ImpostoCofins
                        {
                            Cofins = new ImpostoCofinsNt { Cst = it.Cofins.Cst }
                        };
                    else
                        detalhe.Imposto.Cofins = new ImpostoCofins
                        {
                            Cofins = new ImpostoCofinsAliq { Cst = it.Cofins.Cst, VBc = it.Cofins.BaseCalculo, PCofins = pCofins }
                        };
                }
            }

            // A null or empty payment list adds no payments, and the payment adjustment below is
            // then skipped as well.
            if (dfe.DadosPagamento != null && dfe.DadosPagamento.Detalhes.Any())
            {
                foreach (var pagto in dfe.DadosPagamento.Detalhes)
                {
                    var pgtoMp = _CFe.InfCFe.Pagto.Pagamentos.AddNew();

                    // Each domain payment form maps to one SAT code; a form not handled here
                    // throws instead of being sent with a guessed code.
                    switch (pagto.FormaPagamento)
                    {
                        case DfeFormaPagamento.Dinheiro:
                            pgtoMp.CMp = CodigoMP.Dinheiro;
                            break;
                        case DfeFormaPagamento.Cheque:
                            pgtoMp.CMp = CodigoMP.Cheque;
                            break;
                        case DfeFormaPagamento.CartaoCredito:
                            pgtoMp.CMp = CodigoMP.Credito;
                            break;
                        case DfeFormaPagamento.CartaoDebito:
                            pgtoMp.CMp = CodigoMP.Debito;
                            break;
                        case DfeFormaPagamento.CreditoLoja:
                            pgtoMp.CMp = CodigoMP.CreditoLoja;
                            break;
                        case DfeFormaPagamento.ValeAlimentacao:
                            pgtoMp.CMp = CodigoMP.Alimentacao;
                            break;
                        case DfeFormaPagamento.ValeRefeicao:
                            pgtoMp.CMp = CodigoMP.Refeicao;
                            break;
                        case DfeFormaPagamento.ValePresente:
                            pgtoMp.CMp = CodigoMP.Presente;
                            break;
                        case DfeFormaPagamento.ValeCombustivel:
                            pgtoMp.CMp = CodigoMP.Combustivel;
                            break;
                        // Duplicata, no payment and other forms all map to the generic "other"
                        // code.
                        case DfeFormaPagamento.DuplicataMercantil:
                        case DfeFormaPagamento.SemPagamento:
                        case DfeFormaPagamento.Outro:
                            pgtoMp.CMp = CodigoMP.OutrasFinalidades;
                            break;
                        default:
                            throw new NotImplementedException($"O tipo de pagamento \"{pagto.FormaPagamento}\" não foi implementado no SAT");
                    }

                    pgtoMp.VMp = pagto.ValorPagamento;
                }
            }

            // Verificar arredondamento
            if (totalVendaP2 - totalVendaProd >= 0.005M)
                totalVendaProd += 0.01M;

            // Ajustar Pagto
            if (_CFe.InfCFe.Pagto.Pagamentos.Any() && totalVendaProd > _CFe.InfCFe.Pagto.Pagamentos.Sum(p => p.VMp))
            {
                // When payments fall short of the rounded total, the first payment absorbs the
                // shortfall. With a total of 10.01 and payments of 6.00 and 4.00, the first
                // becomes 6.01. Overpayment is left unchanged.
                decimal diff = totalVendaProd - _CFe.InfCFe.Pagto.Pagamentos.Sum(p => p.VMp);
                _CFe.InfCFe.Pagto.Pagamentos[0].VMp += diff;
            }

            // The returned CFe has not been sent; Emitir passes it to EnviarDadosVenda.
            return _CFe;
        }
    }
}
