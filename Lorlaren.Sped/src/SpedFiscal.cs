/*
 * Builds an EFD ICMS/IPI (SPED Fiscal) file in memory with the FiscalBr library and writes it to a
 * path. GerarArquivo creates a fresh ArquivoEFDFiscal and calls the block generators in a fixed
 * order: 0, B, C, D, E, G, H, K and then 1. That order matters for two reasons. Bloco 0 must exist
 * first, because the Adicionar0150/0190/0200/0400/0450/0460 helpers append participants, units,
 * items and codes to its lists and throw when those lists are missing. Bloco E also reads the
 * analytic records already built in blocks C and D. Reference tables load once in the constructor
 * over a shared Conexao, and each progress step is published through EstadoAtual.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lorlaren.Business;
using Lorlaren.Core;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using FiscalBr.Common;
using FiscalBr.Common.Sped;
using FiscalBr.EFDFiscal;
using static FiscalBr.EFDFiscal.Bloco0;
using static FiscalBr.EFDFiscal.BlocoC;


namespace Lorlaren.Sped
{
    /// <summary>
    /// Gerencia a produção do arquivo SPED Fiscal para o Ato 44/2018
    /// </summary>
    public partial class SpedFiscal : IDisposable, IEstadoAtual
    {

        #region Delegates, eventos, IEstadoAtual
        /// <summary>
        /// Backing field for EstadoAtual. It is written only through the property setter, so that
        /// every change raises EstadoAtualChanged.
        /// </summary>
        private string _EstadoAtual;
        /// <summary>
        /// Nome do estado atual do processo
        /// </summary>
        public string EstadoAtual
        {
            get { return _EstadoAtual; }
            set
            {
                _EstadoAtual = value;
                // Raises the event on every assignment, even when the same text is assigned again.
                // Handlers run synchronously on the thread that set the value. The
                // null-conditional call skips raising when nothing is subscribed.
                EstadoAtualChanged?.Invoke(this, EventArgs.Empty);
            }
        }
        /// <summary>
        /// Raised after each change of EstadoAtual, so that a caller can show which block or step
        /// the generation has reached.
        /// </summary>
        public event EventHandler<EventArgs> EstadoAtualChanged;

        #endregion

        #region Campos e propriedades

        /// <summary>
        /// Data inicial do arquivo
        /// </summary>
        public DateTime DataInicial { get; set; }
        /// <summary>
        /// Data final do arquivo
        /// </summary>
        public DateTime DataFinal { get; set; }
        /// <summary>
        /// Data base para apuração do inventário. Informe NULL caso não haverá bloco de registros de inventário
        /// </summary>
        public DateTime? DataInventario { get; set; }
        /// <summary>
        /// True para zerar o IPI de todos os itens de entrada, para entradas de firmas que não são inscritos no IPI
        /// </summary>
        public bool ZerarIpiEntradas { get; set; }
        /// <summary>
        /// Referência ao Arquivo gerenciado pela classe
        /// </summary>
        public ArquivoEFDFiscal _ArquivoSped { get; set; }
        /// <summary>
        /// Gerar apenas o bloco H
        /// </summary>
        public bool SomenteInventario { get; set; }
        /// <summary>
        /// Define se o ICMS de saídas será zerado quando não houver entradas para o mesmo CFOP e item no mês. Ideal para ajustar créditos indevidos ou saldos credores inexistentes na venda de empresas.
        /// </summary>
        public bool ZerarIcmsEntradaSemSaida { get; set; }
        /// <summary>
        /// Conteúdo final processado
        /// </summary>
        public string Conteudo { get; private set; }

        /// <summary>
        /// The single database connection, created in the constructor and passed to every Dal and
        /// Bll call in this class. Dispose releases it and sets it to null.
        /// </summary>
        private Conexao Conexao { get; set; }
        /// <summary>
        /// Fiscal tables are loaded with their items, because Adicionar0200 filters the items of a
        /// product's table to choose the ICMS rate of register 0200.
        /// </summary>
        private List<TabelaFiscal> TabelasFiscais { get; set; }
        /// <summary>
        /// Analytic accounts are read once and turned into 0500 records by GerarBloco0.
        /// </summary>
        private List<TabelaSpedContaAnalitica> ContasAnaliticas { get; set; }
        private List<TabelaSpedConversao> Conversoes { get; set; }

        private readonly int[] icmsConverter = new int[] { 10, 70 };
        private readonly int[] pisConverter = new int[] { 70 };
        private readonly int[] cofinsConverter = new int[] { 70 };

        #endregion

        #region Construtores

        /// <summary>
        /// Inicializa a classe SPED fiscal
        /// </summary>
        public SpedFiscal()
        {
            // All three dates default to the current moment. Because DataInventario starts
            // non-null, block H queries an inventory unless the caller sets it to null.
            this.DataInicial = DateTime.Now;
            this.DataFinal = DateTime.Now;
            this.DataInventario = DateTime.Now;
            SomenteInventario = false;
            ZerarIcmsEntradaSemSaida = false;
            // inicializar conexão
            Conexao = new Conexao();
            // carregar todas as informações do DFe 
            TabelasFiscais = new TabelaFiscalDal(Conexao).Listar(string.Empty, CargaBusca.Completa);
            ContasAnaliticas = new TabelaSpedContaAnaliticaDal(Conexao).Listar();
            Conversoes = new TabelaSpedConversaoDal(Conexao).Listar();
        }


        /// <summary>
        /// Liberar recursos em memória não gerenciada
        /// </summary>
        public void Dispose()
        {
            // The null check makes Dispose safe to call more than once. Both the explicit call and
            // the finalizer reach this method, and the second call does nothing.
            if (Conexao != null)
            {
                Conexao.Dispose();
                Conexao = null;
            }
        }

        /// <summary>
        /// Liberar recursos
        /// </summary>
        ~SpedFiscal()
        {
            // The finalizer reuses Dispose. After an explicit Dispose the connection is already
            // null, so the finalizer returns without work.
            Dispose();
        }

        #endregion

        #region Métodos de instância

        /// <summary>
        /// Gerar arquivo Sped Fiscal e gravar no caminho indicado
        /// </summary>
        /// <param name="path">Caminho para gravação do arquivo</param>
        public void GerarArquivo(string path)
        {
            // A new file object on every call keeps records from an earlier call from leaking into
            // this one. The line handler is attached before any block exists.
            _ArquivoSped = new ArquivoEFDFiscal();
            _ArquivoSped.AoProcessarLinha += _ArquivoSped_AoProcessarLinha;
   
            // Each generator stores its block on _ArquivoSped, and later generators read earlier
            // ones. Bloco E reads BlocoC and BlocoD, and the H and 1 generators add records to
            // Bloco 0 lists. Reordering these calls can leave those references null.
            GerarBloco0();
            GerarBlocoB();
            GerarBlocoC();
            GerarBlocoD();
            GerarBlocoE();
            GerarBlocoG();
            GerarBlocoH();
            GerarBlocoK();
            GerarBloco1();

            // Conteudo is set twice. The first time it holds the generated lines without block 9.
            // After CalcularBloco9 it is rebuilt, so its final value also holds the block 9 lines
            // that the file gets.
            EstadoAtual = "Gerando linhas";
            _ArquivoSped.GerarLinhas();
            Conteudo = string.Join(Environment.NewLine, _ArquivoSped.Linhas);

            EstadoAtual = "Calculando Bloco 9";
            _ArquivoSped.CalcularBloco9(true);
            Conteudo = string.Join(Environment.NewLine, _ArquivoSped.Linhas);

            EstadoAtual = "Escrevendo";
            // Writing happens last, after block 9 totals are in place, so the written file and
            // Conteudo come from the same line list.
            _ArquivoSped.Escrever(path);
        }

        /// <summary>
        /// Subscribed to every processed line in GerarArquivo. Its body is empty, so it currently
        /// has no effect on the output.
        /// </summary>
        private void _ArquivoSped_AoProcessarLinha(object sender, SpedEventArgs e)
        {
        }

        #region Bloco 0 - Abertura
        /// <summary>
        /// Gerar bloco 0 do arquivo Sped Fiscal
        /// </summary>
        public void GerarBloco0()
        {
            EstadoAtual = "Bloco 0";
            // Opening register filled from the logged-in company in Sessao.Current. Name, CNPJ and
            // IE are normalised, while Perfil and Atividade go through Convert.ToInt32 and are
            // cast to the library enums. Their stored numeric values must therefore match those
            // enums.
            var reg0000 = new Registro0000
            {
                CodVer = 15,
                CodFin = IndCodFinalidadeArquivo.Original,
                DtIni = DataInicial,
                DtFin = DataFinal,
                Nome = Funcoes.RemoverAcentos(Sessao.Current.Acesso.Empresa.RazaoSocial, true),
                Cnpj = Funcoes.OnlyNumber(Sessao.Current.Acesso.Empresa.Cnpj, false, false),
                Cpf = string.Empty,
                Uf = Sessao.Current.Acesso.Empresa.EnderecoCidade.Uf.ToString(),
                Ie = Funcoes.OnlyNumber(Sessao.Current.Acesso.Empresa.InscricaoEstadual, false, false),
                CodMun = Sessao.Current.Acesso.Empresa.EnderecoCidade.Ibge.ToString(),
                Im = string.Empty,
                Suframa = string.Empty,
                IndPerfil = (IndPerfilArquivo)Convert.ToInt32(Sessao.Current.Acesso.Empresa.DadosSped.Perfil),
                IndAtiv = (IndTipoAtividade)Convert.ToInt32(Sessao.Current.Acesso.Empresa.DadosSped.Atividade)
            };

            // Company address and contacts. Text fields pass through RemoverAcentos and CEP and
            // phone numbers keep only digits, so these fields carry no accents or punctuation.
            var reg0005 = new Registro0005
            {
                Fantasia = Funcoes.RemoverAcentos(Sessao.Current.Acesso.Empresa.NomeFantasia, true),
                Cep = Funcoes.OnlyNumber(Sessao.Current.Acesso.Empresa.EnderecoCep, false, false),
                End = Funcoes.RemoverAcentos(Sessao.Current.Acesso.Empresa.EnderecoLogradouro, true),
                Num = Funcoes.RemoverAcentos(Sessao.Current.Acesso.Empresa.EnderecoNumero, true),
                Compl = Funcoes.RemoverAcentos(Sessao.Current.Acesso.Empresa.EnderecoComplemento, true),
                Bairro = Funcoes.RemoverAcentos(Sessao.Current.Acesso.Empresa.EnderecoBairro, true),
                Fone = Funcoes.OnlyNumber(Sessao.Current.Acesso.Empresa.Telefone1, false, false),
                Fax = Funcoes.OnlyNumber(Sessao.Current.Acesso.Empresa.Telefone2, false, false),
                Email = Funcoes.RemoverAcentos(Sessao.Current.Acesso.Empresa.Email, true)
            };


            // The accountant's data from DadosSped is copied as stored, with no accent removal or
            // digit filtering, unlike registers 0000 and 0005.
            var reg0100 = new Registro0100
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


            // Each analytic account becomes one 0500 record, in the order of ContasAnaliticas.
            var reg0500s = new List<Registro0500>();
            foreach (var cta in ContasAnaliticas )
            {
                // The indicator maps Analitica to "A" and Sintetica to "S". Any other value throws
                // NotImplementedException carrying the enum description, which aborts generation
                // of the whole file.
                var reg0500 = new Registro0500 { CodCta = cta.Codigo, DtAlt = cta.Data, IndCta = cta.Indicador == SpedContaAnaliticaIndicador.Analitica ? "A" : cta.Indicador == SpedContaAnaliticaIndicador.Sintetica ? "S" : throw new NotImplementedException(cta.Indicador.GetEnumDescription()) };
                // The nature enum's numeric value is padded to two digits, so 1 becomes "01" and
                // 12 stays "12".
                reg0500.CodNatCc = Convert.ToInt32(cta.Natureza).ToString("00");
                reg0500.Nivel = (int)cta.Nivel;
                reg0500.NomeCta = cta.Nome;
                reg0500s.Add(reg0500);
            }
            // Bloco0 is replaced whole. Every list that the Adicionar helpers need is created
            // empty here, and those helpers throw if the list is null. Participants, units and
            // items are added later by the H and 1 generators, and by any other generator that
            // calls the helpers.
            _ArquivoSped.Bloco0 = new Bloco0
            {
                Reg0000 = reg0000,
                Reg0001 = new Registro0001
                {
                    IndMov = IndMovimento.ComDados,
                    Reg0002 = null, // Não é exigido pelo fisco e nem utilizado.
                    Reg0005 = reg0005,
                    Reg0015s = new List<Registro0015>(),
                    Reg0100s = new List<Registro0100>
                    {
                            reg0100
                        },
                    Reg0150s = new List<Registro0150>(),
                    Reg0190s = new List<Registro0190>(),
                    Reg0200s = new List<Registro0200>(),
                    Reg0300s = new List<Registro0300>(),
                    Reg0400s = new List<Registro0400>(),
                    Reg0450s = new List<Registro0450>(),
                    Reg0460s = new List<Registro0460>(),
                    Reg0500s = reg0500s,
                    Reg0600s = new List<Registro0600>()
                }
            };
        }
        #endregion

        #region Blocos simples
        /// <summary>
        /// Gerar o bloco B - de Seguros
        /// </summary>
        public void GerarBlocoB()
        {
            EstadoAtual = "Bloco B";
            // Block B gets only its opening record, with IndDad set to 1.
            var regB = new FiscalBr.EFDFiscal.BlocoB
            {
                RegB001 = new BlocoB.RegistroB001
                {
                    IndDad = 1
                }
            };
            _ArquivoSped.BlocoB = regB;
        }


        /// <summary>
        /// Gerar o bloco G - de CIAP
        /// </summary>
        public void GerarBlocoG()
        {
            EstadoAtual = "Bloco G";
            // Block G is always written as opened without data.
            var regG = new BlocoG
            {
                RegG001 = new BlocoG.RegistroG001
                {
                    IndMov = IndMovimento.SemDados
                }
            };
            _ArquivoSped.BlocoG = regG;
        }

        /// <summary>
        /// Gerar o bloco K - Controle da produção e estoque
        /// </summary>
        public void GerarBlocoK()
        {
            EstadoAtual = "Bloco K";
            // Block K is always written as opened without data.
            var regK = new BlocoK
            {
                RegK001 = new BlocoK.RegistroK001
                {
                    IndMov = IndMovimento.SemDados
                }
            };
            _ArquivoSped.BlocoK = regK;
        }

        /// <summary>
        /// Gerar o bloco 1 - Outras informações
        /// </summary>
        public void GerarBloco1()
        {
            EstadoAtual = "Bloco 1";
            // An empty register 1001 is stored first, so an inventory-only run still has a valid
            // block 1 when it returns early below.
            var reg1001 = new Bloco1.Registro1001()
            {
                IndMov = IndMovimento.SemDados
            };

            _ArquivoSped.Bloco1 = new Bloco1
            {
                Reg1001 = reg1001
            };

            if (SomenteInventario)
                return;

            #region Registro 1001 e filhos
            // For a full run this record replaces the empty one. IndCart starts as Sim here, but
            // it is recomputed from the card movements further down.
            reg1001 = new Bloco1.Registro1001()
            {
                IndMov = IndMovimento.ComDados,
                Reg1010 = new Bloco1.Registro1010 // INFORMAÇÕES COMPLEMENTARES DO PERÍODO
                {
                    IndExp = SimOuNao.Nao,
                    IndCcrf = SimOuNao.Nao,
                    IndComb = SimOuNao.Nao,
                    IndUsina = SimOuNao.Nao,
                    IndVa = SimOuNao.Nao,
                    IndEe = SimOuNao.Nao,
                    IndCart = SimOuNao.Sim,
                    IndForm = SimOuNao.Nao,
                    IndAer = SimOuNao.Nao,
                    IndGiaf1 = SimOuNao.Nao,
                    IndGiaf3 = SimOuNao.Nao,
                    IndGiaf4 = SimOuNao.Nao,
                    IndRestRessarcComplIcms = SimOuNao.Nao
                }
            };
            _ArquivoSped.Bloco1.Reg1001 = reg1001;

            EstadoAtual = "Bloco 1 - Carregando cartões";
            // Card acquirer movements of the company within DataInicial..DataFinal. The null
            // arguments leave the other filters of Listar unset.
            var movimentacoes = new AdquirenteMovimentacaoDal(Conexao).Listar(Sessao.Current.Acesso.Empresa, null, null, DataInicial, DataFinal, null, null, null, CargaBusca.Simples);

            EstadoAtual = "Bloco 1 - 1001 e filhos";

            // IndCart follows the data: Sim only when at least one movement exists, and then 1600
            // records are built.
            reg1001.Reg1010.IndCart = movimentacoes.Any() ? SimOuNao.Sim : SimOuNao.Nao;
            if (reg1001.Reg1010.IndCart == SimOuNao.Sim)
            {
                reg1001.Reg1600s = new List<Bloco1.Registro1600>();
                // One 1600 record per distinct acquirer id. For example, an acquirer with credits
                // of 100 and 50 and one debit of 30 gets TotCredito 150 and TotDebito 30.
                foreach (var _adq in movimentacoes.Select(c => c.Adquirente.Id).Distinct().ToList())
                {
                    // Acquirer and person are loaded again from the database, so that
                    // Adicionar0150 receives a person with CNPJ and address data.
                    var adquirente = new AdquirenteDal(Conexao).Carregar(_adq);
                    adquirente.Pessoa = new PessoaDal(Conexao).Carregar(adquirente.Pessoa.Id, CargaBusca.Simples);
                    // The acquirer must appear in 0150 because CodPart below is its digits-only
                    // CNPJ. Adicionar0150 throws when the person has no CNPJ or no address.
                    Adicionar0150(adquirente.Pessoa);
                    Bloco1.Registro1600 reg1600;
                    reg1600 = new Bloco1.Registro1600()
                    {
                        CodPart = adquirente.Pessoa.Cnpj.OnlyNumber(false, false),
                        TotCredito = movimentacoes.Where(c => c.Adquirente.Id == _adq && c.Tipo == TipoMovimentacaoAdquirente.Credito).Sum(c => c.Valor),
                        TotDebito = movimentacoes.Where(c => c.Adquirente.Id == _adq && c.Tipo == TipoMovimentacaoAdquirente.Debito).Sum(c => c.Valor)
                    };

                    reg1001.Reg1600s.Add(reg1600);
                }
            }
            #endregion
        }
        #endregion

        #region Bloco E - Movimentação de ICMS/IPI

        /// <summary>
        /// Gerar o bloco E de apuração de ICMS/IPI
        /// </summary>
        public void GerarBlocoE()
        {
            // CRIAR BLOCO EM BRANCO
            EstadoAtual = "Bloco E";
            // Block E starts as opened without data and with empty E200/E300 lists. An
            // inventory-only run keeps this form and returns right after.
            _ArquivoSped.BlocoE = new BlocoE
            {
                RegE001 = new BlocoE.RegistroE001
                {
                    IndMov = IndMovimento.SemDados,
                    RegE200s = new List<BlocoE.RegistroE200>(),
                    RegE300s = new List<BlocoE.RegistroE300>()
                }
            };

            if (SomenteInventario)
                return;

            // From here on, BlocoC and BlocoD must already be set, because they are dereferenced
            // without a null check on the block itself.
            _ArquivoSped.BlocoE.RegE001.IndMov = IndMovimento.ComDados;
            #region Registro E100 e filhos
            EstadoAtual = "Bloco E - E100 e filhos (carga)";
            // These lists gather the analytic and adjustment records of blocks C and D for the
            // E110 totals. They are cleared and refilled for each UF in the E200 loop further
            // down.
            var nfesComIcmsDest = new List<RegistroC190>();
            var recds = new List<RegistroC197>();
            var recdscons = new List<RegistroC590>();
            var recdscons597 = new List<RegistroC597>();
            var recc850 = new List<RegistroC850>();
            var recc890 = new List<RegistroC890>();
            var cte = new List<BlocoD.RegistroD190>();
            var ctecrd197 = new List<BlocoD.RegistroD197>();
            var ctecrd590 = new List<BlocoD.RegistroD590>();

            #region Alimentando todas estruturas de dados necessárias de NFCe/NFe/CTE para inclusão no Ato 44/2018

            // Only documents with CodSit 0 are summed. When RegC001 is null, the null-conditional
            // comparison is false and the loop is skipped.
            if (_ArquivoSped.BlocoC.RegC001?.RegC100s.Count > 0)
                foreach (var c100 in _ArquivoSped.BlocoC.RegC001.RegC100s.Where(c100 => c100.CodSit == 0 && c100.RegC190s != null))
                    // Para cálculos
                    nfesComIcmsDest.AddRange(c100.RegC190s); // Calcular/preencher o RegE100

            // C197 adjustments are flattened out of every C195 of each regular C100.
            if (_ArquivoSped.BlocoC.RegC001?.RegC100s.Count > 0)
                foreach (var c100 in _ArquivoSped.BlocoC.RegC001.RegC100s.Where(c100 => c100.CodSit == 0 && c100.RegC195s != null))
                foreach (var c195 in c100.RegC195s)
                    recds.AddRange(c195.RegC197s); // Calcular/preencher o RegE100

            // Register C500 compares against IndCodSitDoc.Normal instead of the literal 0 used for
            // C100.
            if (_ArquivoSped.BlocoC.RegC001?.RegC500s.Count > 0)
                foreach (var c500 in _ArquivoSped.BlocoC.RegC001.RegC500s.Where(c500 => c500.CodSit == IndCodSitDoc.Normal && c500.RegC590s != null))
                    recdscons.AddRange(c500.RegC590s); // Calcular/preencher o RegE100

            if (_ArquivoSped.BlocoC.RegC001?.RegC500s.Count > 0)
                foreach (var c500 in _ArquivoSped.BlocoC.RegC001.RegC500s.Where(c500 => c500.CodSit == IndCodSitDoc.Normal && c500.RegC595s != null))
                foreach (var c595 in c500.RegC595s)
                    recdscons597.AddRange(c595.RegC597s); // Calcular/preencher o RegE100

            // C800 is filtered on CodSit, while C860 below has no situation filter and all its
            // C890 records are taken.
            if (_ArquivoSped.BlocoC.RegC001?.RegC800s.Count > 0)
                foreach (var c800 in _ArquivoSped.BlocoC.RegC001.RegC800s.Where(c800 => c800.CodSit == 0 && c800.RegC850s != null))
                    recc850.AddRange(c800.RegC850s);

            if (_ArquivoSped.BlocoC.RegC001?.RegC860s.Count > 0)
                foreach (var c860 in _ArquivoSped.BlocoC.RegC001.RegC860s.Where(c860 => c860.RegC890s != null))
                    recc890.AddRange(c860.RegC890s);

            // Block D uses null-conditional access on the list as well, so a missing D100 list
            // simply skips these loops.
            if (_ArquivoSped.BlocoD.RegD001?.RegD100s?.Count > 0)
                foreach (var d100 in _ArquivoSped.BlocoD.RegD001.RegD100s.Where(d100 => d100.CodSit == 0 && d100.RegD190s != null))
                    cte.AddRange(d100.RegD190s); // Calcular/preencher o RegE100

            if (_ArquivoSped.BlocoD.RegD001?.RegD100s?.Count > 0)
                foreach (var d100 in _ArquivoSped.BlocoD.RegD001.RegD100s.Where(d100 => d100.CodSit == 0 && d100.RegD195s != null))
                foreach (var d195 in d100.RegD195s)
                    ctecrd197.AddRange(d195.RegD197s); // Calcular/preencher o RegE100

            // D590 records are taken from every D500 with no situation filter.
            if (_ArquivoSped.BlocoD.RegD001?.RegD500s?.Count > 0)
                foreach (var d500 in _ArquivoSped.BlocoD.RegD001.RegD500s.Where(d500 => d500.RegD590s != null))
                    ctecrd590.AddRange(d500.RegD590s); // Calcular/preencher o RegE100

            // In the E110 CFOP filters below, && binds tighter than ||. Debits take records with
            // Cfop above 5000 other than 5605, plus Cfop 1605. Credits take records below 4000
            // other than 1605, plus 5605. For example, a C190 with CFOP 5102 and VlIcms 18 adds to
            // debits, 1102 with 12 adds to credits, and 1605 counts as a debit.
            EstadoAtual = "Bloco E - E100 e filhos";
            #endregion

            #region Registro E100
            // Adjustment codes are classified by their third and fourth characters, and codes
            // shorter than four characters are ignored. A third character of 3, 4 or 5 with a
            // fourth of 0 or 3–8 goes to VlAjDebitos, and 0, 1 or 2 with the same fourth
            // characters goes to VlAjCreditos. "60" in those positions goes to VlTotDed and "70"
            // to DebEsp. Fields not set here keep their initial values.
            var reg_E100 = new BlocoE.RegistroE100
            {
                DtIni = DataInicial,
                DtFin = DataFinal,
                #region Registro E110
                RegE110 = new BlocoE.RegistroE110
                {
                    VlTotDebitos = nfesComIcmsDest.Where(x => x.Cfop > 5000 && x.Cfop != 5605 || x.Cfop == 1605).Sum(x => x.VlIcms) +
                        recdscons.Where(x => x.Cfop > 5000 && x.Cfop != 5605 || x.Cfop == 1605).Sum(x => x.VlIcms) +
                        recc850.Where(x => x.Cfop > 5000 && x.Cfop != 5605 || x.Cfop == 1605).Sum(x => x.VlIcms) +
                        recc890.Where(x => x.Cfop > 5000 && x.Cfop != 5605 || x.Cfop == 1605).Sum(x => x.VlIcms) +
                        cte.Where(x => x.Cfop > 5000 && x.Cfop != 5605 || x.Cfop == 1605).Sum(x => x.VlIcms) +
                        ctecrd590.Where(x => x.Cfop > 5000 && x.Cfop != 5605 || x.Cfop == 1605).Sum(x => x.VlIcms),
                    VlAjDebitos = recds.Where(x => x.CodAj.Length >= 4 && new[] { '3', '4', '5' }.Contains(x.CodAj[2]) && new[] { '0', '3', '4', '5', '6', '7', '8' }.Contains(x.CodAj[3])).Sum(x => x.VlIcms)
                                  + recdscons597.Where(x => x.CodAj.Length >= 4 && new[] { '3', '4', '5' }.Contains(x.CodAj[2]) && new[] { '0', '3', '4', '5', '6', '7', '8' }.Contains(x.CodAj[3])).Sum(x => x.VlIcms)
                                  + ctecrd197.Where(x => x.CodAj.Length >= 4 && new[] { '3', '4', '5' }.Contains(x.CodAj[2]) && new[] { '0', '3', '4', '5', '6', '7', '8' }.Contains(x.CodAj[3])).Sum(x => x.VlIcms)
                    ,
                    VlTotCreditos = nfesComIcmsDest.Where(x => x.Cfop < 4000 && x.Cfop != 1605 || x.Cfop == 5605).Sum(x => x.VlIcms) +
                        recdscons.Where(x => x.Cfop < 4000 && x.Cfop != 1605 || x.Cfop == 5605).Sum(x => x.VlIcms) +
                        recc850.Where(x => x.Cfop < 4000 && x.Cfop != 1605 || x.Cfop == 5605).Sum(x => x.VlIcms) +
                        recc890.Where(x => x.Cfop < 4000 && x.Cfop != 1605 || x.Cfop == 5605).Sum(x => x.VlIcms) +
                        cte.Where(x => x.Cfop < 4000 && x.Cfop != 1605 || x.Cfop == 5605).Sum(x => x.VlIcms) +
                        ctecrd590.Where(x => x.Cfop < 4000 && x.Cfop != 1605 || x.Cfop == 5605).Sum(x => x.VlIcms)
                    ,
                    VlAjCreditos = recds.Where(x => x.CodAj.Length >= 4 && new[] { '0', '1', '2' }.Contains(x.CodAj[2]) && new[] { '0', '3', '4', '5', '6', '7', '8' }.Contains(x.CodAj[3])).Sum(x => x.VlIcms)
                                 + recdscons597.Where(x => x.CodAj.Length >= 4 && new[] { '0', '1', '2' }.Contains(x.CodAj[2]) && new[] { '0', '3', '4', '5', '6', '7', '8' }.Contains(x.CodAj[3])).Sum(x => x.VlIcms)
                                 + ctecrd197.Where(x => x.CodAj.Length >= 4 && new[] { '0', '1', '2' }.Contains(x.CodAj[2]) && new[] { '0', '3', '4', '5', '6', '7', '8' }.Contains(x.CodAj[3])).Sum(x => x.VlIcms),

                    // Deduções do E110
                    VlTotDed = recds.Where(x => x.CodAj.Length >= 4 && x.CodAj[2] == '6' && x.CodAj[3] == '0').Sum(x => x.VlIcms)
                               + recdscons597.Where(x => x.CodAj.Length >= 4 && x.CodAj[2] == '6' && x.CodAj[3] == '0').Sum(x => x.VlIcms)
                               + ctecrd197.Where(x => x.CodAj.Length >= 4 && x.CodAj[2] == '6' && x.CodAj[3] == '0').Sum(x => x.VlIcms),

                    // Débitos especiais
                    DebEsp = recds.Where(x => x.CodAj.Length >= 4 && x.CodAj[2] == '7' && x.CodAj[3] == '0').Sum(x => x.VlIcms)
                             + recdscons597.Where(x => x.CodAj.Length >= 4 && x.CodAj[2] == '7' && x.CodAj[3] == '0').Sum(x => x.VlIcms)
                             + ctecrd197.Where(x => x.CodAj.Length >= 4 && x.CodAj[2] == '7' && x.CodAj[3] == '0').Sum(x => x.VlIcms)
                }
                #endregion
            };

            // Balance due is the debit side minus the credit side and the previous credit balance,
            // floored at zero. For example, debits 1000 and credits 700 give 300, while debits 700
            // and credits 1000 give 0.
            reg_E100.RegE110.VlSldApurado = reg_E100.RegE110.VlTotDebitos + reg_E100.RegE110.VlAjDebitos + reg_E100.RegE110.VlTotAjDebitos + reg_E100.RegE110.VlEstornosCred - (reg_E100.RegE110.VlTotCreditos + reg_E100.RegE110.VlAjCreditos + reg_E100.RegE110.VlTotAjCreditos + reg_E100.RegE110.VlEstornosDeb + reg_E100.RegE110.VlSldCredorAnt);
            if (reg_E100.RegE110.VlSldApurado < 0) reg_E100.RegE110.VlSldApurado = 0;
            // Amount to pay is the balance minus deductions, floored at zero, so 300 with
            // deductions 50 gives 250.
            reg_E100.RegE110.VlIcmsRecolher = reg_E100.RegE110.VlSldApurado - reg_E100.RegE110.VlTotDed;
            if (reg_E100.RegE110.VlIcmsRecolher < 0) reg_E100.RegE110.VlIcmsRecolher = 0;
            // Credit to carry forward is the credit side plus deductions minus the debit side,
            // floored at zero. With debits 700 and credits 1000 it is 300. When the balance due is
            // positive, this is normally zero.
            reg_E100.RegE110.VlSldCredorTransportar = reg_E100.RegE110.VlTotCreditos + reg_E100.RegE110.VlAjCreditos + reg_E100.RegE110.VlTotAjCreditos + reg_E100.RegE110.VlTotDed - reg_E100.RegE110.VlTotDebitos - reg_E100.RegE110.VlAjDebitos - reg_E100.RegE110.VlTotAjDebitos - reg_E100.RegE110.VlEstornosCred;
            if (reg_E100.RegE110.VlSldCredorTransportar < 0) reg_E100.RegE110.VlSldCredorTransportar = 0;

            // E111 codes with third character '0' are added by their fourth character: 0 to
            // VlTotAjDebitos, 1 to VlEstornosCred, 2 to VlTotAjCreditos, 3 to VlEstornosDeb, 4 to
            // VlTotDed and 5 to DebEsp. This runs after the balance lines above, so moving it
            // changes which of those results include these amounts.
            if (reg_E100.RegE110?.RegE111s?.Count > 0)
            {
                reg_E100.RegE110.VlTotAjDebitos += reg_E100.RegE110.RegE111s.Where(x => x.CodAjApur.Length >= 4 && x.CodAjApur[2] == '0' && x.CodAjApur[3] == '0').Sum(x => x.VlAjApur);
                reg_E100.RegE110.VlEstornosCred += reg_E100.RegE110.RegE111s.Where(x => x.CodAjApur.Length >= 3 && x.CodAjApur[2] == '0' && x.CodAjApur[3] == '1').Sum(x => x.VlAjApur);
                reg_E100.RegE110.VlTotAjCreditos += reg_E100.RegE110.RegE111s.Where(x => x.CodAjApur.Length >= 3 && x.CodAjApur[2] == '0' && x.CodAjApur[3] == '2').Sum(x => x.VlAjApur);
                reg_E100.RegE110.VlEstornosDeb += reg_E100.RegE110.RegE111s.Where(x => x.CodAjApur.Length >= 3 && x.CodAjApur[2] == '0' && x.CodAjApur[3] == '3').Sum(x => x.VlAjApur);
                reg_E100.RegE110.VlTotDed += reg_E100.RegE110.RegE111s.Where(x => x.CodAjApur.Length >= 3 && x.CodAjApur[2] == '0' && x.CodAjApur[3] == '4').Sum(x => x.VlAjApur);
                reg_E100.RegE110.DebEsp += reg_E100.RegE110.RegE111s.Where(x => x.CodAjApur.Length >= 3 && x.CodAjApur[2] == '0' && x.CodAjApur[3] == '5').Sum(x => x.VlAjApur);
            }

            // A single E116 obligation carries the whole amount to pay. It falls due twenty days
            // after DataFinal (a period ending on the 31st falls due on the 20th of the next
            // month) and is referenced to the month of DataInicial.
            var regE116 = new BlocoE.RegistroE116
            {
                CodOr = "000",
                VlOr = reg_E100.RegE110.VlIcmsRecolher,
                DtVcto = DataFinal.AddDays(20),
                CodRec = "046-2",
                NumProc = string.Empty,
                IndProc = null,
                Proc = string.Empty,
                TxtCompl = string.Empty,
                MesRef = DataInicial
            };
            reg_E100.RegE110.RegE116s = new List<BlocoE.RegistroE116> { regE116 };

            // Replaces the E100 list with this single record covering the whole period.
            _ArquivoSped.BlocoE.RegE001.RegE100s = new List<BlocoE.RegistroE100> { reg_E100 };
            #endregion
            #endregion

            #region Registro E200 e filhos
            // UFs come from the participants of C100 and C500 documents, whatever their situation.
            EstadoAtual = "Bloco E - E200 e filhos";
            var cnpjs = new List<string>();
            if (_ArquivoSped.BlocoC.RegC001?.RegC100s?.Count > 0)
                cnpjs.AddRange(_ArquivoSped.BlocoC.RegC001.RegC100s.Select(x => x.CodPart));
            if (_ArquivoSped.BlocoC.RegC001?.RegC500s?.Count > 0)
                cnpjs.AddRange(_ArquivoSped.BlocoC.RegC001.RegC500s.Select(x => x.CodPart));
            // A 0150 participant is matched on its Cnpj field, which Adicionar0150 fills only for
            // 14-digit numbers, so CPF participants add no UF. The first two digits of CodMun are
            // cast to UnidadeFederativa: a CodMun starting with 41 yields (UnidadeFederativa)41. A
            // code that is shorter or not numeric throws.
            var ufsNfes = _ArquivoSped.Bloco0.Reg0001.Reg0150s.Where(x => cnpjs.Contains(x.Cnpj))
                    .Select(x => (UnidadeFederativa)int.Parse(x.CodMun.ToString().Substring(0, 2)))
                    .Distinct()
                    .ToList();

            // The E200 and E300 lists are created again, so each run of this method starts them
            // empty. One E200 and one E300 are then added per UF found.
            _ArquivoSped.BlocoE.RegE001.RegE200s = new List<BlocoE.RegistroE200>();
            _ArquivoSped.BlocoE.RegE001.RegE300s = new List<BlocoE.RegistroE300>();
            foreach (var uf in ufsNfes)
            {
                // isMinhaUf decides whether C800/C860 data count for this UF and which DIFAL
                // amounts E310 uses. cnpjsuf is a deferred query, so it is evaluated again on each
                // Contains call below.
                var isMinhaUf = Sessao.Current.Acesso.Empresa.EnderecoCidade.Uf == uf;
                // incluir pra toda UF que teve operações de NFe como Destinatário
                var cnpjsuf = _ArquivoSped.Bloco0.Reg0001.Reg0150s
                    .Where(x => int.Parse(x.CodMun.ToString().Substring(0, 2)) == (int)uf)
                    .Select(x => x.CodPart);

                // Filtrar pelos CNPJs de uma determinada UF aqui:
                #region Alimentando TODOS os totais estaduais
                nfesComIcmsDest = new List<RegistroC190>();
                // Each list is rebuilt per UF with the same filters as the E110 totals, plus a
                // participant filter on cnpjsuf. Totals therefore cover only documents whose
                // CodPart belongs to this UF.
                recds = new List<RegistroC197>();
                recdscons = new List<RegistroC590>();
                recdscons597 = new List<RegistroC597>();
                recc850 = new List<RegistroC850>();
                recc890 = new List<RegistroC890>();
                cte = new List<BlocoD.RegistroD190>();
                ctecrd197 = new List<BlocoD.RegistroD197>();
                ctecrd590 = new List<BlocoD.RegistroD590>();

                if (_ArquivoSped.BlocoC.RegC001?.RegC100s.Count > 0)
                    foreach (var c100 in _ArquivoSped.BlocoC.RegC001.RegC100s.Where(c100 => c100.CodSit == 0 && c100.RegC190s != null && cnpjsuf.Contains(c100.CodPart)))
                        // Para cálculos
                        nfesComIcmsDest.AddRange(c100.RegC190s); // Calcular/preencher o RegE100

                if (_ArquivoSped.BlocoC.RegC001?.RegC100s.Count > 0)
                    foreach (var c100 in _ArquivoSped.BlocoC.RegC001.RegC100s.Where(c100 => c100.CodSit == 0 && c100.RegC195s != null && cnpjsuf.Contains(c100.CodPart)))
                    foreach (var c195 in c100.RegC195s)
                        recds.AddRange(c195.RegC197s); // Calcular/preencher o RegE100

                if (_ArquivoSped.BlocoC.RegC001?.RegC500s.Count > 0)
                    foreach (var c500 in _ArquivoSped.BlocoC.RegC001.RegC500s.Where(c500 => c500.CodSit == IndCodSitDoc.Normal && c500.RegC590s != null && cnpjsuf.Contains(c500.CodPart)))
                        recdscons.AddRange(c500.RegC590s); // Calcular/preencher o RegE100

                if (_ArquivoSped.BlocoC.RegC001?.RegC500s.Count > 0)
                    foreach (var c500 in _ArquivoSped.BlocoC.RegC001.RegC500s.Where(c500 => c500.CodSit == IndCodSitDoc.Normal && c500.RegC595s != null && cnpjsuf.Contains(c500.CodPart)))
                    foreach (var c595 in c500.RegC595s)
                        recdscons597.AddRange(c595.RegC597s); // Calcular/preencher o RegE100

                // C800 and C860 carry no participant here, so their records are counted only in
                // the company's own UF and are left empty for the others.
                if (_ArquivoSped.BlocoC.RegC001?.RegC800s.Count > 0)
                    foreach (var c800 in _ArquivoSped.BlocoC.RegC001.RegC800s.Where(c800 => c800.CodSit == 0 && c800.RegC850s != null && isMinhaUf))
                        recc850.AddRange(c800.RegC850s);

                if (_ArquivoSped.BlocoC.RegC001?.RegC860s.Count > 0)
                    foreach (var c860 in _ArquivoSped.BlocoC.RegC001.RegC860s.Where(c860 => c860.RegC890s != null && isMinhaUf))
                        recc890.AddRange(c860.RegC890s);

                if (_ArquivoSped.BlocoD.RegD001?.RegD100s?.Count > 0)
                    foreach (var d100 in _ArquivoSped.BlocoD.RegD001.RegD100s.Where(d100 => d100.CodSit == 0 && d100.RegD190s != null && cnpjsuf.Contains(d100.CodPart)))
                        cte.AddRange(d100.RegD190s); // Calcular/preencher o RegE100

                if (_ArquivoSped.BlocoD.RegD001?.RegD100s?.Count > 0)
                    foreach (var d100 in _ArquivoSped.BlocoD.RegD001.RegD100s.Where(d100 => d100.CodSit == 0 && d100.RegD195s != null && cnpjsuf.Contains(d100.CodPart)))
                    foreach (var d195 in d100.RegD195s)
                        ctecrd197.AddRange(d195.RegD197s); // Calcular/preencher o RegE100

                if (_ArquivoSped.BlocoD.RegD001?.RegD500s?.Count > 0)
                    foreach (var d500 in _ArquivoSped.BlocoD.RegD001.RegD500s.Where(d500 => d500.RegD590s != null && cnpjsuf.Contains(d500.CodPart)))
                        ctecrd590.AddRange(d500.RegD590s); // Calcular/preencher o RegE100

                #endregion

                // E210 sums ICMS-ST. Returns are summed over the listed return CFOPs and refunds
                // over 1603 and 2603. Retention is summed over CFOPs that IsBetween accepts for
                // 5000..6999, using VlIcmsSt of C190/C590 and VlIcmsUf of D590. Adjustments count
                // codes whose fourth character is '1', with the third character deciding credit
                // (0–2) or debit (3–5).
                var regE200 = new BlocoE.RegistroE200
                {
                    Uf = uf.ToString(),
                    DtIni = DataInicial,
                    DtFin = DataFinal,
                    RegE210 = new BlocoE.RegistroE210
                    {
                        IndMovSt = 1,
                        VlDevolSt = nfesComIcmsDest.Where(x => new[] { 1410, 1411, 1414, 1415, 1660, 1661, 1662, 2410, 2411, 2414, 2415, 2660, 2661, 2662 }.Contains(x.Cfop)).Sum(x => x.VlIcmsSt),
                        VlRessarcSt = nfesComIcmsDest.Where(x => new[] { 1603, 2603 }.Contains(x.Cfop)).Sum(x => x.VlIcmsSt),
                        VlAjCreditosSt = recds.Where(x => x.CodAj.Length >= 4 && new[] { '0', '1', '2' }.Contains(x.CodAj[2]) && x.CodAj[3] == '1').Sum(x => x.VlIcms)
                                       + recdscons597.Where(x => x.CodAj.Length >= 4 && new[] { '0', '1', '2' }.Contains(x.CodAj[2]) && x.CodAj[3] == '1').Sum(x => x.VlIcms)
                                       + ctecrd197.Where(x => x.CodAj.Length >= 4 && new[] { '0', '1', '2' }.Contains(x.CodAj[2]) && x.CodAj[3] == '1').Sum(x => x.VlIcms),
                        VlRetencaoSt = nfesComIcmsDest.Where(x => x.Cfop.IsBetween(5000, 6999, true)).Sum(x => x.VlIcmsSt) + recdscons.Where(x => x.Cfop.IsBetween(5000, 6999, true)).Sum(x => x.VlIcmsSt) + ctecrd590.Where(x => x.Cfop.IsBetween(5000, 6999, true)).Sum(x => x.VlIcmsUf),
                        VlAjDebitosSt = recds.Where(x => x.CodAj.Length >= 4 && new[] { '3', '4', '5' }.Contains(x.CodAj[2]) && x.CodAj[3] == '1').Sum(x => x.VlIcms)
                                      + recdscons597.Where(x => x.CodAj.Length >= 4 && new[] { '3', '4', '5' }.Contains(x.CodAj[2]) && x.CodAj[3] == '1').Sum(x => x.VlIcms)
                                      + ctecrd197.Where(x => x.CodAj.Length >= 4 && new[] { '3', '4', '5' }.Contains(x.CodAj[2]) && x.CodAj[3] == '1').Sum(x => x.VlIcms)
                    }
                };
                // Balance due for ST is debits minus the previous credit, returns, refunds, other
                // credits and credit adjustments, floored at zero. For example, retention 500 and
                // returns 100 give 400.
                regE200.RegE210.VlSldDevAntSt = regE200.RegE210.VlRetencaoSt + regE200.RegE210.VlOutDebSt + regE200.RegE210.VlAjDebitosSt - regE200.RegE210.VlSldCredAntSt - regE200.RegE210.VlDevolSt - regE200.RegE210.VlRessarcSt - regE200.RegE210.VlOutCredSt - regE200.RegE210.VlAjCreditosSt;
                if (regE200.RegE210.VlSldDevAntSt < 0) regE200.RegE210.VlSldDevAntSt = 0;
                // Unlike the E110 amount to pay, no zero floor is applied here, so deductions
                // larger than the balance leave a negative value.
                regE200.RegE210.VlIcmsRecolSt = regE200.RegE210.VlSldDevAntSt - regE200.RegE210.VlDeducoesSt;
                // Credit to carry is the ST credit side plus deductions minus the ST debit side,
                // floored at zero.
                regE200.RegE210.VlSldCredStTransportar = regE200.RegE210.VlSldCredAntSt + regE200.RegE210.VlDevolSt + regE200.RegE210.VlRessarcSt + regE200.RegE210.VlOutCredSt + regE200.RegE210.VlAjCreditosSt + regE200.RegE210.VlDeducoesSt - (regE200.RegE210.VlRetencaoSt + regE200.RegE210.VlOutDebSt + regE200.RegE210.VlAjDebitosSt);
                if (regE200.RegE210.VlSldCredStTransportar < 0) regE200.RegE210.VlSldCredStTransportar = 0;
                _ArquivoSped.BlocoE.RegE001.RegE200s.Add(regE200);

                #region Registro E300 e filhos
                EstadoAtual = "Bloco E - E300 e filhos";
                // Every UF gets an E300. IndMovDifal stays 0 unless some C100 has a C101 record.
                var reg_E300 = new BlocoE.RegistroE300
                {
                    Uf = uf.ToString(),
                    DtIni = DataInicial,
                    DtFin = DataFinal,
                    RegE310 = new BlocoE.RegistroE310
                    {
                        IndMovDifal = 0, // Default, se não houver operações que necessitem compor o DIFAL e FCP de partilha
                    }
                };

                // This check looks at every C100, whatever its situation or UF, and expects
                // RegC001 and its C100 list to be present. The DIFAL sums that follow use only
                // regular documents of this UF.
                if (_ArquivoSped.BlocoC.RegC001.RegC100s.Exists(x => x.RegC101 != null))
                {
                    var nfesUf = _ArquivoSped.BlocoC.RegC001.RegC100s.Where(x => x.CodSit == 0 && x.RegC101 != null && cnpjsuf.Contains(x.CodPart));
                    // IndOper 1 documents feed the debit side and IndOper 0 documents feed the
                    // credit side. Both FCP sums read VlFcpUfDest.
                    decimal VlIcmsUfDestEntrada = nfesUf.Where(x => x.IndOper == 1).Sum(x => x.RegC101.VlIcmsUfDest);
                    decimal VlIcmsUfRemEntrada = nfesUf.Where(x => x.IndOper == 1).Sum(x => x.RegC101.VlIcmsUfRem);
                    decimal VlFcpUfRemEntrada = nfesUf.Where(x => x.IndOper == 1).Sum(x => x.RegC101.VlFcpUfDest);
                    decimal VlIcmsUfRemSaida =  nfesUf.Where(x => x.IndOper == 0).Sum(x => x.RegC101.VlIcmsUfRem);
                    decimal VlIcmsUfDestSaida = nfesUf.Where(x => x.IndOper == 0).Sum(x => x.RegC101.VlIcmsUfDest);
                    decimal VlFcpUfRemSaida = nfesUf.Where(x => x.IndOper == 0).Sum(x => x.RegC101.VlFcpUfDest);

                    // For the company's own UF, DIFAL debits and credits use the sender-UF amount
                    // and FCP is zero. For other UFs they use the destination-UF amount and also
                    // carry FCP.
                    reg_E300.RegE310 = new BlocoE.RegistroE310
                    {
                        IndMovDifal = 1, // Houver o registro C101, será incluído Ato 44/2018 (31/10/2019)
                        VlSldCredAntDifal = 0, // 0 provisório
                        VlTotDebitosDifal = isMinhaUf ? VlIcmsUfRemEntrada : VlIcmsUfDestEntrada, 
                        VlTotCreditosDifal = isMinhaUf ? VlIcmsUfRemSaida : VlIcmsUfDestSaida, 
                        VlTotDebFcp = isMinhaUf ? 0 : VlFcpUfRemEntrada, 
                        VlTotCredFcp = isMinhaUf ? 0 : VlFcpUfRemSaida, 
                    };
                    // DIFAL balance is debits plus other debits, minus the previous credit, the
                    // credits and VlOutCredFcp, floored at zero. The amount to pay then subtracts
                    // deductions, and the carried credit is the mirror difference, both floored.
                    reg_E300.RegE310.VlSldDevAntDifal = reg_E300.RegE310.VlTotDebitosDifal + reg_E300.RegE310.VlOutDebDifal - reg_E300.RegE310.VlSldCredAntDifal - reg_E300.RegE310.VlTotCreditosDifal - reg_E300.RegE310.VlOutCredFcp;
                    if (reg_E300.RegE310.VlSldDevAntDifal < 0) reg_E300.RegE310.VlSldDevAntDifal = 0;
                    reg_E300.RegE310.VlRecolDifal = reg_E300.RegE310.VlSldDevAntDifal - reg_E300.RegE310.VlDeducoesDifal;
                    if (reg_E300.RegE310.VlRecolDifal < 0) reg_E300.RegE310.VlRecolDifal = 0;
                    reg_E300.RegE310.VlSldCredTransportarDifal = reg_E300.RegE310.VlSldCredAntDifal + reg_E300.RegE310.VlTotCreditosDifal + reg_E300.RegE310.VlOutCredFcp + reg_E300.RegE310.VlDeducoesDifal - reg_E300.RegE310.VlTotDebitosDifal - reg_E300.RegE310.VlOutDebDifal;
                    if (reg_E300.RegE310.VlSldCredTransportarDifal < 0) reg_E300.RegE310.VlSldCredTransportarDifal = 0;

                    // The FCP results follow the same pattern as the DIFAL ones, each floored at
                    // zero.
                    reg_E300.RegE310.VlSldDevAntFcp = reg_E300.RegE310.VlTotDebFcp + reg_E300.RegE310.VlOutDebFcp - reg_E300.RegE310.VlSldCredAntFcp - reg_E300.RegE310.VlTotCredFcp - reg_E300.RegE310.VlOutCredFcp;
                    if (reg_E300.RegE310.VlSldDevAntFcp < 0) reg_E300.RegE310.VlSldDevAntFcp = 0;
                    reg_E300.RegE310.VlRecolFCP = reg_E300.RegE310.VlSldDevAntFcp - reg_E300.RegE310.VlDeduoesFcp;
                    if (reg_E300.RegE310.VlRecolFCP < 0) reg_E300.RegE310.VlRecolFCP = 0;
                    reg_E300.RegE310.VlSldCredTransportarFcp = reg_E300.RegE310.VlSldCredAntFcp + reg_E300.RegE310.VlTotCredFcp + reg_E300.RegE310.VlOutCredFcp + reg_E300.RegE310.VlDeduoesFcp - reg_E300.RegE310.VlTotDebFcp - reg_E300.RegE310.VlOutDebFcp;
                    if (reg_E300.RegE310.VlSldCredTransportarFcp < 0) reg_E300.RegE310.VlSldCredTransportarFcp = 0;


                    // A single E316 sums DIFAL and FCP amounts to pay with their special debits.
                    // It falls due twenty days after DataFinal and is referenced to DataInicial.
                    var regE316 = new BlocoE.RegistroE316
                    {
                        CodOr = "006",
                        VlOr = reg_E300.RegE310.VlRecolDifal + reg_E300.RegE310.DebEspDifal +
                               reg_E300.RegE310.VlRecolFCP + reg_E300.RegE310.DebEspFcp,
                        DtVcto = DataFinal.AddDays(20),
                        CodRec = "1120",
                        NumProc = string.Empty,
                        IndProc = null,
                        Proc = string.Empty,
                        TxtCompl = string.Empty,
                        MesRef = DataInicial
                    };
                    reg_E300.RegE310.RegE316s = new List<BlocoE.RegistroE316> { regE316 };
                }

                // Added even when no C101 exists, in which case this UF's E300 holds only the
                // default E310 with IndMovDifal 0.
                _ArquivoSped.BlocoE.RegE001.RegE300s.Add(reg_E300);
                #endregion
            }
            #endregion
        }

        #endregion

        /// <summary>
        /// Gerar bloco H com referência ao inventário atual, fechado na abertura do arquivo
        /// </summary>
        public void GerarBlocoH()
        {
            EstadoAtual = "Bloco H";
            // Without an inventory date, block H is written as opened without data and no
            // inventory query runs.
            if (!DataInventario.HasValue)
            {
                _ArquivoSped.BlocoH = new BlocoH { RegH001 = new BlocoH.RegistroH001 { IndMov = IndMovimento.SemDados } };
                return;
            }

            EstadoAtual = "Bloco H - Carregando inventário";
            // Inventory positions as of DataInventario, loaded through the shared connection.
            var inv = Lorlaren.Business.InventarioBll.Listar(this.Conexao, DataInventario.Value);
            EstadoAtual = "Bloco H - H001 e filhos";
            // IndMov follows the query result, so an empty inventory still yields an H001 without
            // data and no H005.
            var regH001 = new BlocoH.RegistroH001
            {
                IndMov = inv.Any() ? IndMovimento.ComDados : IndMovimento.SemDados,
                RegH005s = new List<BlocoH.RegistroH005>()
            };
            if (regH001.IndMov == IndMovimento.ComDados)
            {
                // VlInv sums the same rounded totals used for each H010 VlItem, so the header
                // matches the sum of its lines.
                var regH005 = new BlocoH.RegistroH005 // Inventário Fechado de Início de Ano
                {
                    DtInv = DataInventario.Value,
                    MotInv = 01, // Inventário no Final do Período Fiscal
                    VlInv = inv.Sum(i => Funcoes.Arredondar(i.Total, 2)),
                    RegH010s = new List<BlocoH.RegistroH010>()
                };
                regH001.RegH005s.Add(regH005);
                foreach (var item in inv)
                {
                    // The unit is reloaded when its acronym or name is missing, because both are
                    // written to H010 and to 0190.
                    if (item.Produto.UnidadeMedida.Sigla.IsNull() || item.Produto.UnidadeMedida.Nome.IsNull())
                        item.Produto.UnidadeMedida = new UnidadeMedidaDal(Conexao).Carregar(item.Produto.UnidadeMedida.Id);
                    // CodItem is the product id as text, the same key Adicionar0200 uses, so each
                    // H010 points to an existing 0200. VlItem and VlItemIr are both the rounded
                    // line total.
                    var regH010 = new BlocoH.RegistroH010 // Registro de Itens (há inventário)
                    {
                        CodItem = item.Produto.Id.ToString(),
                        Unid = Funcoes.RemoverAcentos(item.Produto.UnidadeMedida.Sigla, true),
                        Qtd = item.Quantidade,
                        VlUnit = item.Valor,
                        VlItem = Funcoes.Arredondar(item.Total, 2),
                        IndProp = 0,
                        CodPart = string.Empty,
                        TxtCompl = string.Empty,
                        CodCta = "H005",
                        VlItemIr = Funcoes.Arredondar(item.Total, 2)
                    };
                    regH005.RegH010s.Add(regH010);
                    // Each inventoried item registers its unit and product in Bloco 0. Both
                    // helpers skip entries that are already present, so repeated products add no
                    // duplicates.
                    Adicionar0190(item.Produto.UnidadeMedida);
                    Adicionar0200(item.Produto);
                }
            }
            // BlocoH is assigned only at the end, after every item has been registered.
            _ArquivoSped.BlocoH = new BlocoH
            {
                RegH001 = regH001
            };
        }
        #endregion

        #region Métodos utilitários
        /// <summary>
        /// Groups item lines into C190 records keyed by CST, CFOP and ICMS rate, summing values
        /// within a group. ICMS fields come from the C170 record, while the operation total and
        /// base reduction come from the DFe item.
        /// </summary>
        private List<RegistroC190> CalcularC190(List<DfeItemC170> itens)
        {
            var retorno = new List<RegistroC190>();
            foreach (var item in itens)
            {
                // VlRedBc rebuilds the full base from the reduced one: base × 100 / (100 −
                // reduction) − base. With a base of 60 and a 40% reduction this is 60 × 100 / 60 −
                // 60 = 40. A zero reduction gives 0, and a missing IPI counts as 0.
                var regC190 = new FiscalBr.EFDFiscal.BlocoC.RegistroC190
                {
                    CstIcms = item.C170.CstIcms,
                    Cfop = item.C170.Cfop,
                    AliqIcms = item.C170.AliqIcms,
                    VlOpr = item.DfeItem.Total,
                    VlBcIcms = item.C170.VlBcIcms,
                    VlIcms = item.C170.VlIcms,
                    VlBcIcmsSt = item.C170.VlBcIcmsSt,
                    VlIcmsSt = item.C170.VlIcmsSt,
                    VlRedBc = item.DfeItem.Icms.IcmsReducao == 0 ? 0 : (item.DfeItem.Icms.IcmsBaseCalculo * 100 / (100 - item.DfeItem.Icms.IcmsReducao) - item.DfeItem.Icms.IcmsBaseCalculo),
                    VlIpi = item.C170.VlIpi ?? 0
                };
                // A linear search over the groups found so far, in first-seen order. The first
                // item of a group is kept as the group record and later items add into it.
                var indice = retorno.FindIndex(c190 =>
                  c190.CstIcms == regC190.CstIcms &&
                  c190.Cfop == regC190.Cfop &&
                  c190.AliqIcms == regC190.AliqIcms);
                if (indice == -1)
                {
                    retorno.Add(regC190);
                }
                else
                {
                    retorno[indice].VlOpr += regC190.VlOpr;
                    retorno[indice].VlBcIcms += regC190.VlBcIcms;
                    retorno[indice].VlIcms += regC190.VlIcms;
                    retorno[indice].VlBcIcmsSt += regC190.VlBcIcmsSt;
                    retorno[indice].VlIcmsSt += regC190.VlIcmsSt;
                    retorno[indice].VlRedBc += regC190.VlRedBc;
                    retorno[indice].VlIpi += regC190.VlIpi;
                }
            }
            return retorno;
        }

        /// <summary>
        /// Same grouping as the overload above, but every field comes from the DFe item itself.
        /// int.Parse on the CST/CSOSN text throws when that text is not a whole number.
        /// </summary>
        private List<RegistroC190> CalcularC190(List<DfeItem> itens)
        {
            var retorno = new List<RegistroC190>();
            foreach (var item in itens)
            {
                var regC190 = new FiscalBr.EFDFiscal.BlocoC.RegistroC190
                {
                    CstIcms = int.Parse(item.Icms.IcmsCstCsonsn),
                    Cfop = item.Cfop,
                    AliqIcms = item.Icms.IcmsAliquota,
                    VlOpr = item.Total,
                    VlBcIcms = item.Icms.IcmsBaseCalculo,
                    VlIcms = item.Icms.IcmsValor,
                    VlBcIcmsSt = item.Icms.IcmsStBaseCalculo,
                    VlIcmsSt = item.Icms.IcmsStValor,
                    VlRedBc = item.Icms.IcmsReducao == 0 ? 0 : (item.Icms.IcmsBaseCalculo * 100 / (100 - item.Icms.IcmsReducao) - item.Icms.IcmsBaseCalculo),
                    VlIpi = item.Ipi.Valor
                };
                
                var indice = retorno.FindIndex(c190 =>
                    c190.CstIcms == regC190.CstIcms &&
                    c190.Cfop == regC190.Cfop &&
                    c190.AliqIcms == regC190.AliqIcms);
                if (indice == -1)
                {
                    retorno.Add(regC190);
                }
                else
                {
                    retorno[indice].VlOpr += regC190.VlOpr;
                    retorno[indice].VlBcIcms += regC190.VlBcIcms;
                    retorno[indice].VlIcms += regC190.VlIcms;
                    retorno[indice].VlBcIcmsSt += regC190.VlBcIcmsSt;
                    retorno[indice].VlIcmsSt += regC190.VlIcmsSt;
                    retorno[indice].VlRedBc += regC190.VlRedBc;
                    retorno[indice].VlIpi += regC190.VlIpi;
                }
            }
            return retorno;
        }


        /// <summary>
        /// Groups lines into C850 records by CST, CFOP and rate, summing the operation total, ICMS
        /// base and ICMS only. No ST, IPI or reduction is carried, and CodObs is left empty.
        /// </summary>
        private List<RegistroC850> CalcularC850(List<DfeItem> itens)
        {
            var retorno = new List<RegistroC850>();
            foreach (var item in itens)
            {
                var regC850 = new FiscalBr.EFDFiscal.BlocoC.RegistroC850
                {
                    CstIcms = int.Parse(item.Icms.IcmsCstCsonsn),
                    Cfop = item.Cfop,
                    AliqIcms = item.Icms.IcmsAliquota,
                    VlOpr = item.Total,
                    VlBcIcms = item.Icms.IcmsBaseCalculo,
                    VlIcms = item.Icms.IcmsValor,
                    CodObs = string.Empty
                };
                var indice = retorno.FindIndex(c850 =>
                    c850.CstIcms == regC850.CstIcms &&
                    c850.Cfop == regC850.Cfop &&
                    c850.AliqIcms == regC850.AliqIcms);
                if (indice == -1)
                {
                    retorno.Add(regC850);
                }
                else
                {
                    retorno[indice].VlOpr += regC850.VlOpr;
                    retorno[indice].VlBcIcms += regC850.VlBcIcms;
                    retorno[indice].VlIcms += regC850.VlIcms;
                }
            }
            return retorno;
        }

        /// <summary>
        /// Builds C890 groups exactly like CalcularC850, keyed by CST, CFOP and rate, summing
        /// total, base and ICMS.
        /// </summary>
        private List<RegistroC890> CalcularC890(List<DfeItem> itens)
        {
            var retorno = new List<RegistroC890>();
            foreach (var item in itens)
            {
                var regC890 = new FiscalBr.EFDFiscal.BlocoC.RegistroC890
                {
                    CstIcms = int.Parse(item.Icms.IcmsCstCsonsn),
                    Cfop = item.Cfop,
                    AliqIcms = item.Icms.IcmsAliquota,
                    VlOpr = item.Total,
                    VlBcIcms = item.Icms.IcmsBaseCalculo,
                    VlIcms = item.Icms.IcmsValor,
                    CodObs = string.Empty
                };
                var indice = retorno.FindIndex(c890 =>
                    c890.CstIcms == regC890.CstIcms &&
                    c890.Cfop == regC890.Cfop &&
                    c890.AliqIcms == regC890.AliqIcms);
                if (indice == -1)
                {
                    retorno.Add(regC890);
                }
                else
                {
                    retorno[indice].VlOpr += regC890.VlOpr;
                    retorno[indice].VlBcIcms += regC890.VlBcIcms;
                    retorno[indice].VlIcms += regC890.VlIcms;
                }
            }
            return retorno;
        }


        /// <summary>
        /// Adds a participant to 0150 keyed by its digits-only CNPJ or CPF. Bloco 0 must already
        /// exist, and a missing number throws. An already listed key returns at once, so each
        /// participant appears only once.
        /// </summary>
        private void Adicionar0150(Pessoa pessoa)
        {
            if (_ArquivoSped.Bloco0?.Reg0001?.Reg0150s == null)
                throw new ArgumentException("O registro 0150 está nulo. Gere o Bloco 0 antes do processo que gerou essa exceção");

            if (pessoa.Cnpj.IsNull())
                throw new ArgumentException("CNPJ do participante não foi preenchido");

            if (_ArquivoSped.Bloco0.Reg0001.Reg0150s.Exists(p => p.CodPart == pessoa.Cnpj.OnlyNumber(false, false)))
                return; // Já no registro


            // A person without a name or without addresses is reloaded together with its address
            // list before the record is built.
            if (pessoa.RazaoSocial.IsNull() ||  !pessoa.Enderecos.Any())
            {
                pessoa = new PessoaDal(Conexao).Carregar(pessoa.Id, CargaBusca.Simples);
                pessoa.Enderecos = new PessoaEnderecoDal(Conexao).Listar(pessoa);
            }

            // The main address is preferred, otherwise the first one. A person with no address at
            // all throws, naming the person and the number.
            var endereco = pessoa.EnderecoPrincipal ?? pessoa.Enderecos.FirstOrDefault();
            if (endereco == null)
                throw new ArgumentException("Participante \"" + pessoa.RazaoSocial + "\" (CNPJ: " + pessoa.Cnpj + ") não possui endereço cadastrado");
            // A 14-digit number fills Cnpj and an 11-digit number fills Cpf, while any other
            // length leaves both empty. IE is filled only for ICMS contributors.
            var reg0150 = new Registro0150
            {
                CodPart = pessoa.Cnpj.OnlyNumber(false, false),
                Nome = Funcoes.RemoverAcentos(pessoa.RazaoSocial, true),
                CodPais = 1058.ToString(),
                Cnpj = pessoa.Cnpj.OnlyNumber(false, false).Length == 14 ? pessoa.Cnpj.OnlyNumber(false, false) : string.Empty,
                Cpf = pessoa.Cnpj.OnlyNumber(false, false).Length == 11 ? pessoa.Cnpj.OnlyNumber(false, false) : string.Empty,
                Ie = pessoa.ContribuinteIcms == ContribuinteIcms.Contribuinte ? pessoa.InscricaoEstadual.OnlyNumber(false, false) : string.Empty,
                CodMun = endereco.Endereco.Cidade.Ibge.ToString(),
                Suframa = string.Empty,
                End = Funcoes.RemoverAcentos(endereco.Endereco.Logradouro, true),
                Num = Funcoes.RemoverAcentos(endereco.Endereco.Numero, true),
                Compl = Funcoes.RemoverAcentos(endereco.Endereco.Complemento, true),
                Bairro = Funcoes.RemoverAcentos(endereco.Endereco.Bairro, true),
            };
            _ArquivoSped.Bloco0.Reg0001.Reg0150s.Add(reg0150);
        }

        /// <summary>
        /// Adds a unit to 0190, keyed by its acronym. An incomplete unit is reloaded from the
        /// database first, and Bloco 0 must already exist.
        /// </summary>
        private void Adicionar0190(UnidadeMedida unidade)
        {
            if (_ArquivoSped.Bloco0?.Reg0001?.Reg0190s == null)
                throw new ArgumentException("O registro 0190 está nulo. Gere o Bloco 0 antes do processo que gerou essa exceção");

            if (unidade.Sigla.IsNull() || unidade.Nome.IsNull())
                unidade = new UnidadeMedidaDal(Conexao).Carregar(unidade.Id);

            if (_ArquivoSped.Bloco0.Reg0001.Reg0190s.Exists(u => u.Unid == unidade.Sigla))
                return; // Já no registro
            var reg0190 = new Registro0190
            {
                Unid = Funcoes.RemoverAcentos(unidade.Sigla, true),
                Descr = Funcoes.RemoverAcentos(unidade.Nome, true),
            };
            _ArquivoSped.Bloco0.Reg0001.Reg0190s.Add(reg0190);
        }


        /// <summary>
        /// Adds a product to 0200, keyed by its id as text, so repeated products return early. A
        /// product without a name or fiscal table is reloaded first.
        /// </summary>
        private void Adicionar0200(Produto produto)
        {
            if (_ArquivoSped.Bloco0?.Reg0001?.Reg0200s == null)
                throw new ArgumentException("O registro 0200 está nulo. Gere o Bloco 0 antes do processo que gerou essa exceção");

            if (_ArquivoSped.Bloco0.Reg0001.Reg0200s.Exists(p => p.CodItem == produto.Id.ToString()))
                return;


            if (produto.Nome.IsNull() || produto.TabelaFiscal == null || produto.TabelaFiscal.Id == 0)
                produto = new ProdutoDal(Conexao).Carregar(produto.Id, CargaBusca.Simples);

            // 0190 - Secundário
            if (produto.UnidadeMedida.Sigla.IsNull() || produto.UnidadeMedida.Nome.IsNull())
                produto.UnidadeMedida = new UnidadeMedidaDal(this.Conexao).Carregar(produto.UnidadeMedida.Id);

            // After the unit is registered, the lookup below expects the product's fiscal table to
            // be among those loaded in the constructor. Items are kept when they have no company
            // or the current company, and also use the configured sale nature and the company's
            // UF.
            Adicionar0190(produto.UnidadeMedida);
          
            // PEGAR TABELA FISCAL BASEADO PARA PRODUTO - TODOS OS ITENS ELEGÍVEIS POR FILTRO
            var tbfitem = TabelasFiscais.Find(t => t.Id == produto.TabelaFiscal.Id).Itens.Where(t => !t.IdEmpresa.HasValue || t.IdEmpresa == Sessao.Current.Acesso.Empresa.Id)
                    .Where(t => t.Natureza.Id == Configuracao.Current.ConfiguracaoDfe.NaturezaOperacaoVenda.Id)
                        .Where(i => i.Uf == Sessao.Current.Acesso.Empresa.EnderecoCidade.Uf);
            // The first matching item supplies AliqIcms. When none matches, the rate stays null.
            var itemPadrao = tbfitem.FirstOrDefault();
            
            // CodGen takes the first two characters of the raw NCM text, and a barcode is written
            // only when ValidarBarras accepts it.
            var reg0200 = new Registro0200
            {
                CodItem = produto.Id.ToString(),
                DescrItem = produto.Nome,
                CodBarra = Funcoes.ValidarBarras(produto.Barras) ? produto.Barras : string.Empty,
                UnidInv = Funcoes.RemoverAcentos(produto.UnidadeMedida.Sigla, true),
                TipoItem = SpedEnums.ToTipoItem(produto.TipoProduto),
                CodNcm = Funcoes.OnlyNumber(produto.Ncm, false, false),
                ExIpi = string.Empty,
                CodGen = produto.Ncm.Substring(0, 2),
                CodLst = string.Empty,
                AliqIcms = itemPadrao?.IcmsAliquota,
                Cest = produto.Cest
            };

            // NÃO MUDA O VALOR COM BASE NO DESTINATÁRIO
            _ArquivoSped.Bloco0.Reg0001.Reg0200s.Add(reg0200);
        }

        /// <summary>
        /// Adds an operation nature to 0400, keyed by its id as text. A nature without a name is
        /// reloaded before the record is built.
        /// </summary>
        private void Adicionar0400(NaturezaOperacao natureza)
        {
            if (_ArquivoSped.Bloco0?.Reg0001?.Reg0400s == null)
                throw new ArgumentException("O registro 0400 está nulo. Gere o Bloco 0 antes do processo que gerou essa exceção");

            if (_ArquivoSped.Bloco0.Reg0001.Reg0400s.Exists(n => n.CodNat == natureza.Id.ToString()))
                return; // Já no registro

            if (natureza.Nome.IsNull())
                natureza = new NaturezaOperacaoDal(this.Conexao).Carregar(natureza.Id);

            var reg0400 = new Registro0400
            {
                CodNat = natureza.Id.ToString(),
                DescrNat = natureza.Nome
            };
            _ArquivoSped.Bloco0.Reg0001.Reg0400s.Add(reg0400);
        }

        /// <summary>
        /// Adds a complementary information code to 0450. A code already listed keeps its first
        /// text, and later descriptions are ignored.
        /// </summary>
        private void Adicionar0450(string codigo, string descricao)
        {
            if (_ArquivoSped.Bloco0?.Reg0001?.Reg0450s == null)
                throw new ArgumentException("O registro 0450 está nulo. Gere o Bloco 0 antes do processo que gerou essa exceção");

            if (_ArquivoSped.Bloco0.Reg0001.Reg0450s.Exists(x => x.CodInf == codigo))
                return; // Já no registro

            var reg0450 = new Registro0450
            {
                CodInf = codigo,
                Txt = descricao
            };
            _ArquivoSped.Bloco0.Reg0001.Reg0450s.Add(reg0450);
        }

        /// <summary>
        /// Adds an observation code to 0460. As with 0450, the first description given for a code
        /// is the one kept.
        /// </summary>
        private void Adicionar0460(string codigo, string descricao)
        {
            if (_ArquivoSped.Bloco0?.Reg0001?.Reg0460s == null)
                throw new ArgumentException("O registro 0460 está nulo. Gere o Bloco 0 antes do processo que gerou essa exceção");

            if (_ArquivoSped.Bloco0.Reg0001.Reg0460s.Exists(x => x.CodObs == codigo))
                return; // Já no registro


            var reg0460 = new Registro0460
            {
                CodObs = codigo,
                Txt = descricao
            };
            _ArquivoSped.Bloco0.Reg0001.Reg0460s.Add(reg0460);
        }
        #endregion

        /// <summary>
        /// Pairs a DFe item with the C170 record built from it, so the first CalcularC190 overload
        /// can read values from both.
        /// </summary>
        public class DfeItemC170
        {
            public DfeItem DfeItem { get; set; }
            public FiscalBr.EFDFiscal.BlocoC.RegistroC170 C170 { get; set; }
        }
    }
}
