/*
 * Builds an EFD-Contribuições (SPED PIS/COFINS) file for the session company over DataInicial to
 * DataFinal and writes it to a path. GerarArquivo creates a fresh ArquivoEFDContribuicoes and
 * fills its blocks in a fixed order. Bloco 0 comes first because the later blocks loop over its
 * 0140 establishment list and add participants, units, items, natures and notes to it. Bloco M
 * totals the C170 values, so it has to run after Bloco C. Lookup tables are loaded once in the
 * constructor, and every DAL call shares one Conexao, which Dispose releases. Progress is reported
 * through EstadoAtual and its change event.
 */
using FiscalBr.EFDContribuicoes;
using static FiscalBr.EFDContribuicoes.Bloco0;
using static FiscalBr.EFDContribuicoes.BlocoA;
using static FiscalBr.EFDContribuicoes.BlocoC;
using static FiscalBr.EFDContribuicoes.BlocoD;
using static FiscalBr.EFDContribuicoes.BlocoI;
using static FiscalBr.EFDContribuicoes.BlocoM;
using static FiscalBr.EFDContribuicoes.BlocoP;
using Lorlaren.Business;
using Lorlaren.Core;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lorlaren.Sped
{
    public sealed partial class SpedContribuicoes : IDisposable, IEstadoAtual
    {
        private string _EstadoAtual;
        /// <summary>
        /// Progress text shown while the file is built. The setter raises EstadoAtualChanged
        /// synchronously on the calling thread for every assignment, even when the text is
        /// unchanged.
        /// </summary>
        public string EstadoAtual
        {
            get
            {
                return _EstadoAtual;
            }

            set
            {
                _EstadoAtual = value;
                // The null check lets the state be set when nothing has subscribed; without it,
                // raising the event would throw NullReferenceException.
                if (EstadoAtualChanged != null)
                {
                    EstadoAtualChanged(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Raised once per EstadoAtual assignment with EventArgs.Empty, so handlers must read
        /// EstadoAtual themselves to get the new text.
        /// </summary>
        public event EventHandler<EventArgs> EstadoAtualChanged;

        /// <summary>
        /// Inclusive period passed to every DAL query and written to 0000 as DtIni and DtFin; both
        /// default to the moment of construction, time of day included.
        /// </summary>
        public DateTime DataInicial { get; set; }
        public DateTime DataFinal { get; set; }
        /// <summary>
        /// When true, Bloco 0 gets one 0140 per active company kept by the filter in GerarBloco0;
        /// when false, only the session company is listed.
        /// </summary>
        public bool ArquivoUnificado { get; set; }
        public bool IgnorarEntradas { get; set; }
        public bool ZerarIpiEntradas { get; set; }
        /// <summary>
        /// Target document that every GerarBloco method writes into. GerarArquivo replaces it on
        /// each run, so the block methods need it assigned before they are called.
        /// </summary>
        public ArquivoEFDContribuicoes _ArquivoSped { get; set; }
        /// <summary>
        /// Text of the generated lines joined with Environment.NewLine; it is set only inside
        /// GerarArquivo.
        /// </summary>
        public string Conteudo { get; private set; }
        bool wasConvertido = false;

        /// <summary>
        /// Single connection handed to every DAL created by this instance; Dispose sets it to null,
        /// so the instance cannot generate again after disposal.
        /// </summary>
        private Conexao _Conexao { get; set; }
        /// <summary>
        /// Cached once in the constructor and searched in memory during generation, so database
        /// changes made after construction are not seen by this instance.
        /// </summary>
        private List<TabelaFiscal> TabelasFiscais { get; set; }
        private List<TabelaSpedContaAnalitica> ContasAnaliticas { get; set; }
        private List<TabelaSpedConversao> Conversoes { get; set; }

        /// <summary>
        /// Defaults to a unified file for the current day and eagerly loads the fiscal tables,
        /// analytic accounts and conversions over the shared connection, so construction already
        /// hits the database.
        /// </summary>
        public SpedContribuicoes()
        {
            DataInicial = DateTime.Now;
            DataFinal = DateTime.Now;
            ArquivoUnificado = true;
            IgnorarEntradas = false;
            _Conexao = new Conexao();
            TabelasFiscais = new TabelaFiscalDal(_Conexao).Listar(string.Empty, CargaBusca.Completa);
            ContasAnaliticas = new TabelaSpedContaAnaliticaDal(_Conexao).Listar(null, null);
            Conversoes = new TabelaSpedConversaoDal(_Conexao).Listar();
        }

        /// <summary>
        /// Idempotent: the connection is nulled after disposal, so a second call, including the one
        /// from the finalizer, does nothing.
        /// </summary>
        public void Dispose()
        {
            if (_Conexao != null)
            {
                _Conexao.Dispose();
                _Conexao = null;
            }
        }

        /// <summary>
        /// Runs Dispose during garbage collection when the caller never disposed the instance.
        /// </summary>
        ~SpedContribuicoes()
        {
            Dispose();
        }

        /// <summary>
        /// Order matters: GerarBloco0 must run before the others because Registros0140 reads its
        /// 0140 list, and GerarBlocoM reads Bloco C totals, so it follows GerarBlocoC. The lines
        /// are produced only after every block object is filled.
        /// </summary>
        public void GerarArquivo(string path)
        {
            _ArquivoSped = new ArquivoEFDContribuicoes();
            _ArquivoSped.AoProcessarLinha += _ArquivoSped_AoProcessarLinha;
            GerarBloco0();
            GerarBlocoA();
            GerarBlocoC();
            GerarBlocoD();
            GerarBlocoF();
            GerarBlocoI();
            GerarBlocoM();
            GerarBlocoP();
            GerarBloco1();
            EstadoAtual = "Gerando linhas";
            _ArquivoSped.GerarLinhas();
            // Captures the text before Bloco 9 is calculated, so a subscriber reading Conteudo
            // during the next state change sees the lines without the Bloco 9 totals.
            Conteudo = string.Join(Environment.NewLine, _ArquivoSped.Linhas);
            EstadoAtual = "Calculando Bloco 9";
            _ArquivoSped.CalcularBloco9(true);
            // Rejoined so that Conteudo reflects whatever CalcularBloco9 changed in Linhas;
            // Escrever then writes the file to path.
            Conteudo = string.Join(Environment.NewLine, _ArquivoSped.Linhas);
            EstadoAtual = "Escrevendo";
            _ArquivoSped.Escrever(path);
        }

        private void _ArquivoSped_AoProcessarLinha(object sender, FiscalBr.Common.Sped.SpedEventArgs e)
        {

        }

        #region Blocos

        /// <summary>
        /// Shortcut to the establishment list of Bloco 0; valid only after GerarBloco0 has assigned
        /// _ArquivoSped.Bloco0.
        /// </summary>
        List<Registro0140> Registros0140
        {
            get
            {
                return _ArquivoSped.Bloco0.Reg0001.Reg0140s;
            }
        }

        readonly int[] icmsConverter = { 10, 70 };
        /// <summary>
        /// The PIS and COFINS lists each hold the single CST 70 that ConverterPis and
        /// ConverterCofins test against.
        /// </summary>
        readonly int[] pisConverter = { 70 };
        readonly int[] cofinsConverter = { 70 };

        /// <summary>
        /// Replaces Bloco 0 as a whole with the company header, accountant, tax regime,
        /// establishments and analytic accounts. The establishment child lists are left empty here
        /// and are filled later by the Adicionar helpers while the other blocks are generated.
        /// </summary>
        public void GerarBloco0()
        {
            EstadoAtual = "Bloco 0";
            // Name has accents removed and the CNPJ is reduced to digits. CodMun is written with
            // plain ToString, without the seven-digit padding used in 0140. IndAtiv and the 0110
            // indicators are the numeric values of the configured enums.
            var _0000 = new Registro0000
            {
                CodVer = 6,
                TipoEscrit = 0,
                IndSitEsp = null,
                NumRecAnterior = null,
                DtIni = DataInicial,
                DtFin = DataFinal,
                Nome = Funcoes.RemoverAcentos(Sessao.Current.Acesso.Empresa.RazaoSocial, true),
                Cnpj = Funcoes.OnlyNumber(Sessao.Current.Acesso.Empresa.Cnpj),
                Uf = Sessao.Current.Acesso.Empresa.EnderecoCidade.Uf.ToString(),
                CodMun = Sessao.Current.Acesso.Empresa.EnderecoCidade.Ibge.ToString(),
                Suframa = string.Empty,
                IndNatPj = 0,
                IndAtiv = Convert.ToInt32(Sessao.Current.Acesso.Empresa.DadosSped.Atividade)
            };
            var _0100 = new Registro0100
            {
                Nome = Sessao.Current.Acesso.Empresa.DadosSped.ContadorNome,
                Cpf = Sessao.Current.Acesso.Empresa.DadosSped.ContadorCpf,
                Crc = Sessao.Current.Acesso.Empresa.DadosSped.ContadorCrc,
                Cnpj = Sessao.Current.Acesso.Empresa.DadosSped.ContadorCnpj,
                Cep = Sessao.Current.Acesso.Empresa.DadosSped.ContadorEndereco.Cep,
                End = Sessao.Current.Acesso.Empresa.DadosSped.ContadorEndereco.Logradouro,
                Num = Sessao.Current.Acesso.Empresa.DadosSped.ContadorEndereco.Numero,
                Compl = Sessao.Current.Acesso.Empresa.DadosSped.ContadorEndereco.Complemento,
                Bairro = Sessao.Current.Acesso.Empresa.DadosSped.ContadorEndereco.Bairro,
                Fone = Sessao.Current.Acesso.Empresa.DadosSped.ContadorTelefone,
                Fax = Sessao.Current.Acesso.Empresa.DadosSped.ContadorFax,
                Email = Sessao.Current.Acesso.Empresa.DadosSped.ContadorEmail,
                CodMun = Sessao.Current.Acesso.Empresa.DadosSped.ContadorEndereco.Cidade.Ibge.ToString()
            };
            var _0110 = new Registro0110
            {
                CodIncTrib = Convert.ToInt32(Sessao.Current.Acesso.Empresa.DadosSped.IncidenciaTributaria),
                IndAproCred = Convert.ToInt32(Sessao.Current.Acesso.Empresa.DadosSped.ApropriacaoCredito),
                CodTipoCont = Convert.ToInt32(Sessao.Current.Acesso.Empresa.DadosSped.TipoContribuicao),
                IndRegCum = Convert.ToInt32(Sessao.Current.Acesso.Empresa.DadosSped.RegimeTributario)
            };
            // CodEst on each 0140 is the company Id as text; the block methods parse it back with
            // int.Parse to query documents for that establishment.
            var _0140s = new List<Registro0140>();
            if (ArquivoUnificado == true)
            {
                EstadoAtual = "Bloco 0 - Registros 0140";
                // Keeps active companies that are the session company or flagged as a branch, then
                // orders by key 0 for non-branches and 1 for branches, then by CNPJ. So the
                // session company comes first, e.g. head office key 0, branches with CNPJ A < B
                // follow as A, B.
                foreach (var empresa in new EmpresaDal(_Conexao).Listar(AtivoInativo.Ativo).Where(x => x.Id == Sessao.Current.Acesso.Empresa.Id || x.IsFilial).OrderBy(x => x.IsFilial ? 1 : 0).ThenBy(x => x.Cnpj))
                {
                    // The listed company's city is reloaded by Id so that Uf and Ibge can be read.
                    // ToString("D7") left-pads the IBGE code to seven digits, e.g. 123 becomes
                    // 0000123.
                    empresa.EnderecoCidade = (new CidadeDal(_Conexao)).Carregar(empresa.EnderecoCidade.Id);
                    var _0140 = new Registro0140
                    {
                        CodEst = empresa.Id.ToString(),
                        Nome = empresa.RazaoSocial,
                        Cnpj = empresa.Cnpj,
                        Uf = empresa.EnderecoCidade.Uf.ToString(),
                        Ie = empresa.InscricaoEstadual,
                        CodMun = empresa.EnderecoCidade.Ibge.ToString("D7"),
                        Im = string.Empty,
                        Suframa = string.Empty,
                        Reg0145 = null,
                        Reg0150s = new List<Registro0150>(),
                        Reg0190s = new List<Registro0190>(),
                        Reg0200s = new List<Registro0200>(),
                        Reg0400s = new List<Registro0400>(),
                        Reg0450s = new List<Registro0450>()
                    };
                    _0140s.Add(_0140);
                }
            }
            else
            {
                // Non-unified file: one 0140 built from the session company alone, with the same
                // empty child lists to be filled later.
                var _0140 = new Registro0140
                {
                    CodEst = Sessao.Current.Acesso.Empresa.Id.ToString(),
                    Nome = Sessao.Current.Acesso.Empresa.RazaoSocial,
                    Cnpj = Sessao.Current.Acesso.Empresa.Cnpj,
                    Uf = Sessao.Current.Acesso.Empresa.EnderecoCidade.Uf.ToString(),
                    Ie = Sessao.Current.Acesso.Empresa.InscricaoEstadual,
                    CodMun = Sessao.Current.Acesso.Empresa.EnderecoCidade.Ibge.ToString("D7"),
                    Im = string.Empty,
                    Suframa = string.Empty,
                    Reg0145 = null,
                    Reg0150s = new List<Registro0150>(),
                    Reg0190s = new List<Registro0190>(),
                    Reg0200s = new List<Registro0200>(),
                    Reg0400s = new List<Registro0400>(),
                    Reg0450s = new List<Registro0450>()
                };
                _0140s.Add(_0140);
            }
            // One 0500 per cached analytic account, in the order the DAL returned them.
            var _0500s = new List<Registro0500>();
            foreach (var cta in ContasAnaliticas)
            {
                // IndCta maps Analitica to "A" and Sintetica to "S"; any other indicator throws
                // NotImplementedException carrying the enum description, aborting generation.
                // CodNatCc pads the nature's number to two digits, e.g. 1 becomes "01".
                var _0500 = new Registro0500
                {
                    CodCta = cta.Codigo,
                    IndCta = cta.Indicador == SpedContaAnaliticaIndicador.Analitica ? "A" :
                            cta.Indicador == SpedContaAnaliticaIndicador.Sintetica ? "S" : throw new NotImplementedException(cta.Indicador.GetEnumDescription()),
                    CodNatCc = ((int)cta.Natureza).ToString("00"),
                    Nivel = (int)cta.Nivel,
                    NomeCta = cta.Nome,
                    DtAlt = cta.Data
                };
                _0500s.Add(_0500);
            }
            // The block is always marked as having operations; 0035, 0120 and 0600 lists are
            // written empty.
            _ArquivoSped.Bloco0 = new Bloco0
            {
                Reg0000 = _0000,
                Reg0001 = new Registro0001
                {
                    IndMov = IndMovimento.BlocoComOperacoes,
                    Reg0035s = new List<Registro0035>(),
                    Reg0100s = new List<Registro0100> { _0100 },
                    Reg0110 = _0110,
                    Reg0120s = new List<Registro0120>(),
                    Reg0140s = _0140s,
                    Reg0500s = _0500s,
                    Reg0600s = new List<Registro0600>()
                }
            };
        }

        /// <summary>
        /// Bloco A: for each establishment, service-invoice expenses in the period become A100
        /// entries with one A170 each, and their suppliers are registered as 0150 participants.
        /// </summary>
        public void GerarBlocoA()
        {
            EstadoAtual = "Bloco A";
            _ArquivoSped.BlocoA = new BlocoA
            {
                /********************** REGISTRO A001 **********************/
                RegA001 = new BlocoA.RegistroA001
                {
                    IndMov = IndMovimento.BlocoComOperacoes,
                    RegA010s = new List<BlocoA.RegistroA010>()
                }
            };
            foreach (var _0140 in Registros0140)
            {
                EstadoAtual = $"Bloco A - {_0140.Cnpj.FormatoCpfCnpj()} - A100 e filhos";
                // Loads every expense of the establishment in the period with full loading, then
                // keeps only those whose group type is NotaServico; the Where is deferred, so Any
                // and the foreach each run the filter over the loaded list.
                var despesas = new DespesaDal(_Conexao).Listar(new Empresa { Id = int.Parse(_0140.CodEst) }, null, DataInicial, DataFinal, null, null, CargaBusca.Completa).Where(d => d.Grupo.Tipo == TipoGrupoDespesa.NotaServico);
                // An A010 is created only for establishments that have such expenses, so
                // establishments without service invoices get no A010.
                if (despesas.Any())
                {
                    /********************** REGISTRO A010 **********************/
                    var _A010 = new BlocoA.RegistroA010
                    {
                        Cnpj = _0140.Cnpj,
                        RegA100s = new List<BlocoA.RegistroA100>()
                    };
                    foreach (var despesa in despesas)
                    {
                        // Each expense is written as an inbound document issued by a third party
                        // in normal situation; DtExeServ reuses the document date, and the
                        // PIS/COFINS withheld amounts and discount are fixed at 0.
                        var _A100 = new BlocoA.RegistroA100
                        {
                            IndOper = (int)IndOperacao.Entrada,
                            IndEmit = 1,
                            CodPart = despesa.Pessoa.Id.ToString(),
                            CodSit = (int)SpedCodSit.Normal,
                            Ser = despesa.Serie,
                            Sub = string.Empty,
                            NumDoc = despesa.Numero.ToString(),
                            ChvNfse = despesa.ChaveAcesso,
                            DtDoc = despesa.DataDocumento,
                            DtExeServ = despesa.DataDocumento,
                            VlDoc = despesa.Valor,
                            VlDesc = 0,
                            VlBcPis = despesa.PisBase,
                            VlPis = despesa.PisValor,
                            VlBcCofins = despesa.CofinsBase,
                            VlCofins = despesa.CofinsValor,
                            VlPisRet = 0,
                            VlCofinsRet = 0,
                            VlIss = despesa.IssValor
                        };
                        // Registers the supplier in this establishment's 0150 list; throws
                        // ArgumentException when the supplier has no CNPJ/CPF.
                        Adicionar0150(_0140, despesa.Pessoa);
                        var cfop = despesa.Cfop;
                        // When a Cfop conversion exists for the expense's CFOP, the first matching
                        // Resultado replaces it. The converted value is used only to pick the A170
                        // account; the A100 itself carries no CFOP.
                        var conversao = Conversoes.Find(cv => cv.Tipo == SpedConversaoTipo.Cfop && cv.Original == cfop);
                        if (conversao != null)
                        {
                            cfop = conversao.Resultado.Value;
                        }
                        // Single item per document with NumItem 1 that repeats the document
                        // totals. CodCta is the first analytic account whose non-empty Cfops list
                        // contains the CFOP; a null Cfops list compares as false, and no match
                        // gives an empty string.
                        var _A170 = new BlocoA.RegistroA170
                        {
                            NumItem = 1,
                            DescrCompl = string.Empty,
                            VlItem = despesa.Valor,
                            VlDesc = 0,
                            IndOrigCred = "0",
                            VlBcPis = despesa.PisBase,
                            AliqPis = despesa.PisAliquota,
                            VlPis = despesa.PisValor,
                            VlBcCofins = despesa.CofinsBase,
                            AliqCofins = despesa.CofinsAliquota,
                            VlCofins = despesa.CofinsValor,
                            CodCta = ContasAnaliticas.Find(cta => cta.Cfops?.Count > 0 && cta.Cfops.Contains(cfop))?.Codigo ?? string.Empty,
                            CodCcus = string.Empty
                        };
                        _A100.RegA170s = new List<RegistroA170> { _A170 };
                        _A010.RegA100s.Add(_A100);
                    }
                    _ArquivoSped.BlocoA.RegA001.RegA010s.Add(_A010);
                }
            }
            // With no A010 at all, the block is switched to BlocoSemOperacoes so it is written as
            // empty.
            if (_ArquivoSped.BlocoA.RegA001.RegA010s.Any() == false)
            {
                _ArquivoSped.BlocoA.RegA001.IndMov = IndMovimento.BlocoSemOperacoes;
            }
        }

        /// <summary>
        /// Bloco D: for each establishment, transport documents (model 57) become D100 entries and
        /// telecommunication expenses (model 22) become D500 entries, each with its PIS and COFINS
        /// children and a 0150 participant.
        /// </summary>
        public void GerarBlocoD()
        {
            EstadoAtual = "Bloco D";
            _ArquivoSped.BlocoD = new BlocoD
            {
                RegD001 = new BlocoD.RegistroD001
                {
                    IndMov = IndMovimento.BlocoComOperacoes,
                    RegD010s = new List<BlocoD.RegistroD010>()
                }
            };
            foreach (var _0140 in Registros0140)
            {
                EstadoAtual = $"Bloco D - {_0140.Cnpj.FormatoCpfCnpj()}";
                // Built for every establishment but added to the block only when it ends up with
                // at least one D100 or D500.
                var _D010 = new BlocoD.RegistroD010
                {
                    Cnpj = _0140.Cnpj,
                    RegD100s = new List<BlocoD.RegistroD100>(),
                    RegD500s = new List<BlocoD.RegistroD500>()
                };
                EstadoAtual = $"Bloco D - {_0140.Cnpj.FormatoCpfCnpj()} - D100 e filhos";
                var conhecimentos = new ConhecimentoTransporteDal(_Conexao).Listar(new Empresa { Id = int.Parse(_0140.CodEst) }, null, DataInicial, DataFinal, null, null, null, null, null, CargaBusca.Completa);
                // Only documents whose access key is not null are reported; ToList materializes
                // the filter before the loop reloads emitters through the same connection.
                foreach (var conhecimento in conhecimentos.Where(cte => cte.ChaveAcesso.IsNotNull()).ToList())
                {
                    // The emitter is reloaded with full loading before use, and the reloaded
                    // object is also what Adicionar0150 receives. NumDoc uses long.Parse, so
                    // Numero must be numeric text or a FormatException stops generation.
                    conhecimento.Emitente = new PessoaDal(_Conexao).Carregar(conhecimento.Emitente.Id, CargaBusca.Completa);
                    /********************** REGISTRO D100 **********************/
                    var _D100 = new BlocoD.RegistroD100
                    {
                        IndEmit = 1,
                        CodPart = conhecimento.Emitente.Id.ToString(),
                        CodMod = "57",
                        CodSit = (int)SpedCodSit.Normal,
                        Ser = conhecimento.Serie,
                        NumDoc = long.Parse(conhecimento.Numero),
                        DtDoc = conhecimento.DataDocumento,
                        DtAP = conhecimento.DataServico,
                        TpCTe = null,
                        ChvCTeRef = string.Empty,
                        VlDoc = conhecimento.ValorDocumento,
                        VlDesc = 0,
                        IndFrt = Convert.ToInt32(conhecimento.TipoFrete),
                        VlServ = conhecimento.ValorServico,
                        VlBcIcms = conhecimento.IcmsBaseCalculo,
                        VlIcms = conhecimento.IcmsValor,
                        VlNT = null,
                        CodInf = string.Empty,
                        CodCta = ContasAnaliticas.Find(cta => cta.Cfops?.Count > 0 && cta.Cfops.Contains(conhecimento.Cfop))?.Codigo ?? string.Empty
                    };
                    // The PIS child always uses CST 49 with zero base, rate and value, and
                    // NatBcCred "14". Its account is looked up from the document's CFOP as stored,
                    // without the Conversoes mapping used in Bloco A.
                    var _D101 = new BlocoD.RegistroD101
                    {
                        IndNatFrt = 1,
                        VlItem = conhecimento.ValorDocumento,
                        CstPis = 49,
                        VlBcPis = 0,
                        AliqPis = 0,
                        VlPis = 0,
                        NatBcCred = "14",
                        CodCta = ContasAnaliticas.Find(cta => cta.Cfops?.Count > 0 && cta.Cfops.Contains(conhecimento.Cfop))?.Codigo ?? string.Empty
                    };
                    _D100.RegD101s.Add(_D101);
                    // COFINS mirror of the D101 above, with the same fixed CST 49, zero amounts
                    // and the same account lookup.
                    var _D105 = new BlocoD.RegistroD105
                    {
                        IndNatFrt = 1,
                        VlItem = conhecimento.ValorDocumento,
                        CstCofins = 49,
                        VlBcCofins = 0,
                        AliqCofins = 0,
                        VlCofins = 0,
                        NatBcCred = "14",
                        CodCta = ContasAnaliticas.Find(cta => cta.Cfops?.Count > 0 && cta.Cfops.Contains(conhecimento.Cfop))?.Codigo ?? string.Empty
                    };
                    _D100.RegD105s.Add(_D105);
                    Adicionar0150(_0140, conhecimento.Emitente);
                    _D010.RegD100s.Add(_D100);
                }
                EstadoAtual = $"Bloco D - {_0140.Cnpj.FormatoCpfCnpj()} - D500 e filhos";
                // Reloads all expenses of the establishment, unfiltered, separately from Bloco A;
                // only the Telecomunicacao group type passes the next filter.
                var despesas = new DespesaDal(_Conexao).Listar(new Empresa { Id = int.Parse(_0140.CodEst) }, null, DataInicial, DataFinal, null, null, CargaBusca.Completa);
                foreach (var despesa in despesas.Where(d => new[] { TipoGrupoDespesa.Telecomunicacao }.Contains(d.Grupo.Tipo)))
                {
                    /********************** REGISTRO D500 **********************/
                    var _D500 = new BlocoD.RegistroD500
                    {
                        IndOper = ((int)IndOperacao.Entrada).ToString(),
                        IndEmit = "1",
                        CodPart = despesa.Pessoa.Id.ToString(),
                        CodMod = "22",
                        CodSit = (decimal)SpedCodSit.Normal,
                        Ser = despesa.Serie,
                        Sub = string.Empty,
                        NumDoc = despesa.Numero,
                        DtDoc = despesa.DataDocumento,
                        DtAP = despesa.DataDocumento,
                        VlDoc = despesa.Valor,
                        VlDesc = 0,
                        VlServ = despesa.Valor,
                        VlServNt = 0,
                        VlTerc = 0,
                        VlDa = 0,
                        VlBcIcms = despesa.IcmsBaseCalculo,
                        VlIcms = despesa.IcmsValor,
                        CodInf = string.Empty,
                        VlPis = despesa.PisValor,
                        VlCofins = despesa.CofinsValor
                    };
                    // PisCst and CofinsCst go through int.Parse, so a missing or non-numeric CST
                    // throws. NatBcCred is the group's TabelaSped value, written as text here and
                    // as an int in D505.
                    var _D501 = new BlocoD.RegistroD501
                    {
                        CstPis = int.Parse(despesa.PisCst),
                        VlItem = despesa.Valor,
                        NatBcCred = ((int)despesa.Grupo.TabelaSped).ToString(),
                        VlBcPis = despesa.PisBase,
                        AliqPis = despesa.PisAliquota,
                        VlPis = despesa.PisValor,
                        CodCta = ContasAnaliticas.Find(cta => cta.Cfops?.Count > 0 && cta.Cfops.Contains(despesa.Cfop))?.Codigo ?? string.Empty
                    };
                    var _D505 = new BlocoD.RegistroD505
                    {
                        CstCofins = int.Parse(despesa.CofinsCst),
                        VlItem = despesa.Valor,
                        NatBcCred = (int)despesa.Grupo.TabelaSped,
                        VlBcCofins = despesa.CofinsBase,
                        AliqCofins = despesa.CofinsAliquota,
                        VlCofins = despesa.CofinsValor,
                        CodCta = ContasAnaliticas.Find(cta => cta.Cfops?.Count > 0 && cta.Cfops.Contains(despesa.Cfop))?.Codigo ?? string.Empty
                    };
                    // Registers the telecom supplier as a participant before the D500 is attached,
                    // with the same CNPJ requirement as in Bloco A.
                    Adicionar0150(_0140, despesa.Pessoa);
                    _D500.RegD501s.Add(_D501);
                    _D500.RegD505s.Add(_D505);
                    _D010.RegD500s.Add(_D500);
                }
                // Keeps the D010 only when it has content, so establishments with no qualifying
                // documents produce no D010.
                if (_D010.RegD100s.Any() || _D010.RegD500s.Any())
                {
                    _ArquivoSped.BlocoD.RegD001.RegD010s.Add(_D010);
                }
            }
            // Same rule as Bloco A: an empty block is written as BlocoSemOperacoes.
            if (_ArquivoSped.BlocoD.RegD001.RegD010s.Any() == false)
            {
                _ArquivoSped.BlocoD.RegD001.IndMov = IndMovimento.BlocoSemOperacoes;
            }
        }

        public void GerarBlocoI()
        {
            EstadoAtual = "Gerando Bloco I";
            _ArquivoSped.BlocoI = new BlocoI
            {
                RegI001 = new BlocoI.RegistroI001
                {
                    IndMov = IndMovimento.BlocoSemOperacoes
                }
            };
        }

        /// <summary>
        /// Bloco M: totals the C170 items of Bloco C into one PIS contribution (M200/M205/M210) and
        /// one COFINS contribution (M600/M605/M610). Bloco C must already be assigned, since
        /// RegC001.RegC010s is read directly.
        /// </summary>
        public void GerarBlocoM()
        {
            EstadoAtual = "Gerando Bloco M";
            _ArquivoSped.BlocoM = new BlocoM
            {
                RegM001 = new BlocoM.RegistroM001
                {
                    IndMov = IndMovimento.BlocoComOperacoes
                }
            };
            // mesmaAliquota is true for every incidence other than NaoCumulativo, and
            // descontarAliqIguais is true for every contribution type other than
            // AliquotaEspecifica; together they choose CodCont and where the period total is
            // placed.
            var mesmaAliquota = Sessao.Current.Acesso.Empresa.DadosSped.IncidenciaTributaria != SpedIncidencia.NaoCumulativo;
            var descontarAliqIguais = Sessao.Current.Acesso.Empresa.DadosSped.TipoContribuicao != SpedTipoContribuicao.AliquotaEspecifica;
            // Each sum walks C010 to C100 to C170; a null C100 or C170 list counts as 0, but
            // RegC010s itself must exist. Example: two C170 with VlItem 100 and 50 give
            // vlrRecBruto 150.
            var vlrRecBruto = _ArquivoSped.BlocoC.RegC001.RegC010s.Sum(x => x.RegC100s?.Sum(y => y.RegC170s?.Sum(z => z.VlItem) ?? 0) ?? 0);
            var base_calc_do_credito = _ArquivoSped.BlocoC.RegC001.RegC010s.Sum(x => x.RegC100s?.Sum(y => y.RegC170s?.Sum(z => z.VlBcPis) ?? 0) ?? 0);
            var cred_do_periodo = _ArquivoSped.BlocoC.RegC001.RegC010s.Sum(x => x.RegC100s?.Sum(y => y.RegC170s?.Sum(z => z.VlPis) ?? 0) ?? 0);
            var base_calc_do_credito_cofins = _ArquivoSped.BlocoC.RegC001.RegC010s.Sum(x => x.RegC100s?.Sum(y => y.RegC170s?.Sum(z => z.VlBcCofins) ?? 0) ?? 0);
            var cred_do_periodo_cofins = _ArquivoSped.BlocoC.RegC001.RegC010s.Sum(x => x.RegC100s?.Sum(y => y.RegC170s?.Sum(z => z.VlCofins) ?? 0) ?? 0);
            // All totals start at 0 and are recomputed after M210 is attached; the credit and
            // retention fields stay 0 throughout.
            var _M200 = new BlocoM.RegistroM200
            {
                VlTotContNcPer = 0,
                VlTotCredDesc = 0,
                VlTotCredDescAnt = 0,
                VlTotContNcDev = 0,
                VlRetNc = 0,
                VlOutDedNc = 0,
                VlContNcRec = 0,
                VlTotContCumPer = 0,
                VlRetCum = 0,
                VlOutDedCum = 0,
                VlContCumRec = 0,
                VlTotContRec = 0
            };
            // NumCampo is 12 when mesmaAliquota is true and 8 otherwise; VlDebito carries the
            // summed C170 PIS value.
            var _M205 = new BlocoM.RegistroM205
            {
                NumCampo = mesmaAliquota ? 12 : 8,
                CodRec = 810902,
                VlDebito = cred_do_periodo
            };
            _M200.RegM205s = new List<BlocoM.RegistroM205>();
            _M200.RegM205s.Add(_M205);
            // The four boolean combinations map to 1, 2, 51 and 52, so the trailing 0 is never
            // reached. Example: descontarAliqIguais true and mesmaAliquota false give 1. The PIS
            // rate is 1.65 for LucroReal and 0.65 otherwise.
            var _M210 = new BlocoM.RegistroM210
            {
                CodCont = (descontarAliqIguais == true && mesmaAliquota == false) ? 1 :
                (descontarAliqIguais == false && mesmaAliquota == false) ? 2 :
                (descontarAliqIguais == true && mesmaAliquota == true) ? 51 :
                (descontarAliqIguais == false && mesmaAliquota == true) ? 52 : 0,
                VlRecBrt = vlrRecBruto,
                VlBcCont = base_calc_do_credito,
                VlAjusAcresBcPis = 0,
                VlAjusReducBcPis = 0,
                AliqPis = Sessao.Current.Acesso.Empresa.RegimeTributario == RegimeTributario.LucroReal ? (decimal?)1.65 : (decimal?)0.65,
                QuantBcPis = null,
                AliqPisQuant = null,
                VlContApur = cred_do_periodo,
                VlAjusAcres = 0,
                VlAjusReduc = 0,
                VlContDifer = 0,
                VlContDiferAnt = 0
            };
            _M200.RegM210s = new List<BlocoM.RegistroM210>();
            _M200.RegM210s.Add(_M210);
            // The M210 period contribution goes to the non-cumulative total when mesmaAliquota is
            // false, and to the cumulative total otherwise; the other total stays 0.
            _M200.VlTotContNcPer = mesmaAliquota ? 0 : _M210.VlContPer;
            _M200.VlTotContCumPer = mesmaAliquota ? _M210.VlContPer : 0;
            // Each line uses the one before it, so the order must be kept. With all deductions 0,
            // VlContPer 100 and mesmaAliquota false give NcPer 100, NcDev 100, NcRec 100, CumRec 0
            // and VlTotContRec 100.
            _M200.VlTotContNcDev = _M200.VlTotContNcPer - _M200.VlTotCredDesc - _M200.VlTotCredDescAnt;
            _M200.VlContNcRec = _M200.VlTotContNcDev + _M200.VlRetNc - _M200.VlOutDedNc;
            _M200.VlContCumRec = _M200.VlTotContCumPer + _M200.VlRetCum - _M200.VlOutDedCum;
            _M200.VlTotContRec = _M200.VlContNcRec + _M200.VlContCumRec;
            _ArquivoSped.BlocoM.RegM001.RegM200 = _M200;
            // COFINS side, built the same way as M200 but from the COFINS sums.
            var _M600 = new BlocoM.RegistroM600
            {
                VlTotContNcPer = 0,
                VlTotCredDesc = 0,
                VlTotCredDescAnt = 0,
                VlTotContNcDev = 0,
                VlRetNc = 0,
                VlOutDedNc = 0,
                VlContNcRec = 0,
                VlTotContCumPer = 0,
                VlRetCum = 0,
                VlOutDedCum = 0,
                VlContCumRec = 0,
                VlTotContRec = 0
            };
            var _M605 = new BlocoM.RegistroM605
            {
                NumCampo = mesmaAliquota ? 12 : 8,
                CodRec = 217201,
                VlDebito = cred_do_periodo_cofins
            };
            _M600.RegM605s = new List<BlocoM.RegistroM605>();
            _M600.RegM605s.Add(_M605);
            // Same CodCont mapping as M210; the COFINS rate is 7.6 for LucroReal and 3.00
            // otherwise.
            var _M610 = new BlocoM.RegistroM610
            {
                CodCont = (descontarAliqIguais == true && mesmaAliquota == false) ? 1 :
                (descontarAliqIguais == false && mesmaAliquota == false) ? 2 :
                (descontarAliqIguais == true && mesmaAliquota == true) ? 51 :
                (descontarAliqIguais == false && mesmaAliquota == true) ? 52 : 0,
                VlRecBrt = vlrRecBruto,
                VlBcCont = base_calc_do_credito_cofins,
                AliqCofins = Sessao.Current.Acesso.Empresa.RegimeTributario == RegimeTributario.LucroReal ? (decimal?)7.6 : (decimal?)3.00,
                QuantBcCofins = null,
                AliqCofinsQuant = null,
                VlContApur = cred_do_periodo_cofins,
                VlAjusAcres = 0,
                VlAjusReduc = 0,
                VlContDifer = 0,
                VlContDiferAnt = 0
            };
            _M600.RegM610s = new List<BlocoM.RegistroM610>();
            _M600.RegM610s.Add(_M610);
            // Same placement and running-total order as the PIS side, fed by M610.
            _M600.VlTotContNcPer = mesmaAliquota ? 0 : _M610.VlContPer;
            _M600.VlTotContCumPer = mesmaAliquota ? _M610.VlContPer : 0;
            _M600.VlTotContNcDev = _M600.VlTotContNcPer - _M600.VlTotCredDesc - _M600.VlTotCredDescAnt;
            _M600.VlContNcRec = _M600.VlTotContNcDev + _M600.VlRetNc - _M600.VlOutDedNc;
            _M600.VlContCumRec = _M600.VlTotContCumPer + _M600.VlRetCum - _M600.VlOutDedCum;
            _M600.VlTotContRec = _M600.VlContNcRec + _M600.VlContCumRec;
            _ArquivoSped.BlocoM.RegM001.RegM600 = _M600;
        }

        /// <summary>
        /// Bloco P is always written as having no operations.
        /// </summary>
        public void GerarBlocoP()
        {
            EstadoAtual = "Gerando Bloco P";
            _ArquivoSped.BlocoP = new BlocoP
            {
                RegP001 = new BlocoP.RegistroP001
                {
                    IndMov = IndMovimento.BlocoSemOperacoes
                }
            };
        }

        /// <summary>
        /// Pairs a document item with the C170 created for it, so CalcularC175 can take the CFOP
        /// from the C170 and the amounts and taxes from the item.
        /// </summary>
        private class DfeItemC170
        {
            public DfeItem DfeItem { get; set; }
            public RegistroC170 C170 { get; set; }
        }

        /// <summary>
        /// Consolidates items into C175 entries keyed by CFOP, PIS CST and rate, and COFINS CST and
        /// rate. The first item of a key creates the entry, later ones add their amounts into it,
        /// and non-key fields not summed keep the first item's values. Output follows the order in
        /// which keys first appear; an empty input returns an empty list.
        /// </summary>
        List<RegistroC175> CalcularC175(List<DfeItemC170> itens)
        {
            List<RegistroC175> regs = new List<RegistroC175>();
            foreach (var item in itens)
            {
                var _C175 = new RegistroC175
                {
                    Cfop = item.C170.Cfop,
                    VlOpr = item.DfeItem.Total,
                    VlDesc = item.DfeItem.DescontoValor,
                    CstPis = int.Parse(item.DfeItem.Pis.Cst),
                    VlBcPis = item.DfeItem.Pis.BaseCalculo,
                    AliqPis = item.DfeItem.Pis.Aliquota,
                    QuantBcPis = item.DfeItem.Pis.QuantidadeVendida,
                    AliqPisQuant = item.DfeItem.Pis.AliquotaEmReais,
                    VlPis = item.DfeItem.Pis.Valor,
                    CstCofins = int.Parse(item.DfeItem.Cofins.Cst),
                    VlBcCofins = item.DfeItem.Cofins.BaseCalculo,
                    AliqCofins = item.DfeItem.Cofins.Aliquota,
                    QuantBcCofins = item.DfeItem.Cofins.QuantidadeVendida,
                    AliqCofinsQuant = item.DfeItem.Cofins.AliquotaEmReais,
                    VlCofins = item.DfeItem.Cofins.Valor,
                    CodCta = ContasAnaliticas.Find(cta => cta.Cfops?.Count > 0 && cta.Cfops.Contains(item.C170.Cfop))?.Codigo ?? string.Empty,
                    InfoCompl = string.Empty
                };
                // Linear search over the entries built so far, so the cost grows with items times
                // distinct keys. Rates are compared with ==, so 1.65 and 1.650 match, but any
                // rounding difference starts a new entry.
                var index = regs.FindIndex(c175 =>
                    c175.Cfop == _C175.Cfop &&
                    c175.CstPis == _C175.CstPis &&
                    c175.AliqPis == _C175.AliqPis &&
                    c175.CstCofins == _C175.CstCofins &&
                    c175.AliqCofins == _C175.AliqCofins
                );
                if (index == -1)
                {
                    regs.Add(_C175);
                }
                else
                {
                    // Example: two items with the same key and VlOpr 100 and 50, VlPis 1.65 and
                    // 0.83 become one entry with VlOpr 150 and VlPis 2.48.
                    regs[index].VlOpr += _C175.VlOpr;
                    regs[index].VlDesc += _C175.VlDesc;
                    regs[index].VlBcPis += _C175.VlBcPis;
                    regs[index].QuantBcPis += _C175.QuantBcPis;
                    regs[index].VlPis += _C175.VlPis;
                    regs[index].VlBcCofins += _C175.VlBcCofins;
                    regs[index].VlCofins += _C175.VlCofins;
                }
            }
            return regs;
        }

        /// <summary>
        /// Same consolidation as CalcularC175 but into C870, with the product Id added to the key
        /// and the CFOP taken from the item itself. CST text must parse as int.
        /// </summary>
        List<RegistroC870> CalcularC870(List<DfeItem> itens)
        {
            List<RegistroC870> regs = new List<RegistroC870>();
            foreach (var item in itens)
            {
                var _C870 = new RegistroC870
                {
                    CodItem = item.Produto.Id.ToString(),
                    Cfop = item.Cfop,
                    VlItem = item.Total,
                    VlDesc = item.DescontoValor,
                    CstPis = int.Parse(item.Pis.Cst),
                    VlBcPis = item.Pis.BaseCalculo,
                    AliqPis = item.Pis.Aliquota,
                    VlPis = item.Pis.Valor,
                    CstCofins = int.Parse(item.Cofins.Cst),
                    VlBcCofins = item.Cofins.BaseCalculo,
                    AliqCofins = item.Cofins.Aliquota,
                    VlCofins = item.Cofins.Valor,
                    CodCta = ContasAnaliticas.Find(cta => cta.Cfops?.Count > 0 && cta.Cfops.Contains(item.Cfop))?.Codigo ?? string.Empty
                };
                // A different product, CFOP, CST or rate starts a new C870; only item value,
                // discount, bases and tax values are summed into a match.
                var index = regs.FindIndex(c870 =>
                    c870.CodItem == _C870.CodItem &&
                    c870.Cfop == _C870.Cfop &&
                    c870.CstPis == _C870.CstPis &&
                    c870.AliqPis == _C870.AliqPis &&
                    c870.CstCofins == _C870.CstCofins &&
                    c870.AliqCofins == _C870.AliqCofins
                );
                if (index == -1)
                {
                    regs.Add(_C870);
                }
                else
                {
                    regs[index].VlItem += _C870.VlItem;
                    regs[index].VlDesc += _C870.VlDesc;
                    regs[index].VlBcPis += _C870.VlBcPis;
                    regs[index].VlPis += _C870.VlPis;
                    regs[index].VlBcCofins += _C870.VlBcCofins;
                    regs[index].VlCofins += _C870.VlCofins;
                }
            }
            return regs;
        }

        /// <summary>
        /// Adds a supplier or carrier to the establishment's 0150 list at most once per person Id.
        /// It reloads the person only when name or addresses are missing. Reassigning pessoa
        /// affects only this method, not the caller's object.
        /// </summary>
        void Adicionar0150(Registro0140 _0140, Pessoa pessoa)
        {
            // A person with no CNPJ/CPF aborts generation with ArgumentException, even when the
            // person is already listed.
            if (pessoa.Cnpj.IsNull())
            {
                throw new ArgumentException("CNPJ do participante não foi preenchido");
            }
            if (!_0140.Reg0150s.Any(p => p.CodPart == pessoa.Id.ToString()))
            {
                // A missing name or an empty address list triggers a full reload plus the address
                // list, since the 0150 reads EnderecoPrincipal.
                if (pessoa.RazaoSocial.IsNull() || !pessoa.Enderecos.Any()) // Nome void: Consulta somente se necessario
                {
                    pessoa = new PessoaDal(_Conexao).Carregar(pessoa.Id, CargaBusca.Completa);
                    pessoa.Enderecos = new PessoaEnderecoDal(_Conexao).Listar(pessoa);
                }
                // The stored document is reduced to digits: 14 digits fill Cnpj, 11 fill Cpf, and
                // any other length leaves both empty. IE is filled only for ICMS contributors, and
                // text fields have accents removed.
                var _0150 = new Registro0150
                {
                    CodPart = pessoa.Id.ToString(),
                    Nome = Funcoes.RemoverAcentos(pessoa.RazaoSocial, true),
                    CodPais = "1058",
                    Cnpj = Funcoes.OnlyNumber(pessoa.Cnpj).Length == 14 ? Funcoes.OnlyNumber(pessoa.Cnpj) : string.Empty,
                    Cpf = Funcoes.OnlyNumber(pessoa.Cnpj).Length == 11 ? Funcoes.OnlyNumber(pessoa.Cnpj) : string.Empty,
                    Ie = pessoa.ContribuinteIcms == ContribuinteIcms.Contribuinte ? Funcoes.OnlyNumber(pessoa.InscricaoEstadual) : string.Empty,
                    CodMun = pessoa.EnderecoPrincipal.Endereco.Cidade.Ibge.ToString(),
                    Suframa = string.Empty,
                    End = Funcoes.RemoverAcentos(pessoa.EnderecoPrincipal.Endereco.Logradouro, true),
                    Num = Funcoes.RemoverAcentos(pessoa.EnderecoPrincipal.Endereco.Numero, true),
                    Compl = Funcoes.RemoverAcentos(pessoa.EnderecoPrincipal.Endereco.Complemento, true),
                    Bairro = Funcoes.RemoverAcentos(pessoa.EnderecoPrincipal.Endereco.Bairro, true)
                };
                _0140.Reg0150s.Add(_0150);
            }
        }

        /// <summary>
        /// Adds a unit of measure to the establishment's 0190 list, keyed by the sigla passed in,
        /// with accents removed from the stored sigla and name.
        /// </summary>
        void Adicionar0190(Registro0140 _0140, string sigla)
        {
            // The unit is loaded before the duplicate check, so every call queries the database
            // even when the unit is already listed.
            var unid = new UnidadeMedidaDal(_Conexao).Carregar(sigla);
            if (!_0140.Reg0190s.Any(u => u.Unid == sigla))
            {
                var _0190 = new Registro0190
                {
                    Unid = Funcoes.RemoverAcentos(unid.Sigla, true),
                    Descr = Funcoes.RemoverAcentos(unid.Nome, true)
                };
                _0140.Reg0190s.Add(_0190);
            }
        }

        /// <summary>
        /// Adds a product to the establishment's 0200 list at most once per product Id. It reloads
        /// the product and its unit only when needed and registers the unit in 0190 before the
        /// item.
        /// </summary>
        void Adicionar0200(Registro0140 _0140, Produto produto)
        {
            if (!_0140.Reg0200s.Any(p => p.CodItem == produto.Id.ToString()))
            {
                // A missing name or fiscal table (null or Id 0) triggers a full reload, since the
                // ICMS rate lookup below needs TabelaFiscal.Id.
                if (produto.Nome.IsNull() || produto.TabelaFiscal == null || produto.TabelaFiscal.Id == 0) // Nome void: Consulta somente se necessario
                {
                    produto = new ProdutoDal(_Conexao).Carregar(produto.Id, CargaBusca.Completa); // Nome void: Consulta somente se necessario
                }
                // The unit is reloaded by Id when its sigla or name is missing, because both are
                // written to 0190 and the sigla to UnidInv.
                if (produto.UnidadeMedida.Sigla.IsNull() || produto.UnidadeMedida.Nome.IsNull()) // Nome void: Consulta somente se necessario
                {
                    produto.UnidadeMedida = new UnidadeMedidaDal(_Conexao).Carregar(produto.UnidadeMedida.Id);
                }
                Adicionar0190(_0140, produto.UnidadeMedida.Sigla);
                // Picks the first fiscal-table row that is global or belongs to the session
                // company, uses the configured sale nature of operation, and matches the company's
                // state. This Find must succeed; when no row matches, the ICMS rate below is 0.
                var tabelaItem = TabelasFiscais.Find(t => t.Id == produto.TabelaFiscal.Id).Itens
                    .Where(t => t.IdEmpresa == null || t.IdEmpresa == Sessao.Current.Acesso.Empresa.Id)
                    .Where(t => t.Natureza.Id == Configuracao.Current.ConfiguracaoDfe.NaturezaOperacaoVenda.Id)
                    .Where(i => i.Uf == Sessao.Current.Acesso.Empresa.EnderecoCidade.Uf)
                    .FirstOrDefault();
                // CodBarra is kept only when ValidarBarras accepts it. CodNcm is digits only,
                // while CodGen takes the first two characters of the raw Ncm, so Ncm needs at
                // least two characters.
                var _0200 = new Registro0200
                {
                    CodItem = produto.Id.ToString(),
                    DescrItem = produto.Nome,
                    CodBarra = Funcoes.ValidarBarras(produto.Barras) ? produto.Barras : string.Empty,
                    UnidInv = Funcoes.RemoverAcentos(produto.UnidadeMedida.Sigla, true),
                    TipoItem = produto.TipoProduto.ToTipoItem(),
                    CodNcm = Funcoes.OnlyNumber(produto.Ncm),
                    ExIpi = string.Empty,
                    CodGen = produto.Ncm.Substring(0, 2),
                    CodLst = string.Empty,
                    AliqIcms = tabelaItem != null ? tabelaItem.IcmsAliquota : 0
                };
                _0140.Reg0200s.Add(_0200);
            }
        }

        /// <summary>
        /// Adds a nature of operation to the 0400 list at most once per Id, reloading it by Id when
        /// its name is missing.
        /// </summary>
        void Adicionar0400(Registro0140 _0140, NaturezaOperacao natureza)
        {
            if (!_0140.Reg0400s.Any(n => n.CodNat == natureza.Id.ToString()))
            {
                if (natureza.Nome.IsNull()) // Nome void: Consulta somente se necessario
                {
                    natureza = new NaturezaOperacaoDal(_Conexao).Carregar(natureza.Id); // Nome void: Consulta somente se necessario
                }
                var _0400 = new Registro0400
                {
                    CodNat = natureza.Id.ToString(),
                    DescrNat = natureza.Nome
                };
                _0140.Reg0400s.Add(_0400);
            }
        }

        /// <summary>
        /// Adds a note to the 0450 list keyed by codigo; on a repeated code the first description
        /// is kept and later ones are ignored.
        /// </summary>
        void Adicionar0450(Registro0140 _0140, string codigo, string descricao)
        {
            if (!_0140.Reg0450s.Any(x => x.CodInf == codigo))
            {
                var _0450 = new Registro0450
                {
                    CodInf = codigo,
                    Txt = descricao
                };
                _0140.Reg0450s.Add(_0450);
            }
        }

        /// <summary>
        /// True only when the item's PIS CST is in pisConverter, i.e. equals 70.
        /// </summary>
        bool ConverterPis(RegistroC170 x)
        {
            return pisConverter.Contains(x.CstPis);
        }

        /// <summary>
        /// True only when the item's COFINS CST is in cofinsConverter, i.e. equals 70.
        /// </summary>
        bool ConverterCofins(RegistroC170 x)
        {
            return cofinsConverter.Contains(x.CstCofins);
        }

        #endregion
    }
}
