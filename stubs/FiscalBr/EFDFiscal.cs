// Stand-in for FiscalBr: the EFD ICMS/IPI (SPED Fiscal) file, its blocks and the registers that
// Lorlaren.Sped fills, each with its fields at their place in the public layout (Guia Prático
// EFD ICMS/IPI); fields the program never fills stay empty in the line.
using System;
using System.Collections.Generic;
using FiscalBr.Common;
using FiscalBr.Common.Sped;

namespace FiscalBr.EFDFiscal
{
    /// <summary>
    /// Models an EFD ICMS/IPI file as a tree. ArquivoEFDFiscal holds one object per block, each
    /// block holds its opening register, and each register owns its child registers through single
    /// properties or lists, such as C001 to C100 to C170, C190 and C195. Blocos gives the base
    /// class all nine blocks in file order (0, B, C, D, E, G, H, K, 1), with none filtered out even
    /// when null. Each register passes a number to its base constructor and tags its data
    /// properties with Campo, giving a position and, for some, a format such as "000", "0.00000" or
    /// "MMyyyy", while child-register properties carry no Campo.
    /// </summary>
    public class ArquivoEFDFiscal : ArquivoSped
    {
        public Bloco0 Bloco0 { get; set; }
        public BlocoB BlocoB { get; set; }
        public BlocoC BlocoC { get; set; }
        public BlocoD BlocoD { get; set; }
        public BlocoE BlocoE { get; set; }
        public BlocoG BlocoG { get; set; }
        public BlocoH BlocoH { get; set; }
        public BlocoK BlocoK { get; set; }
        public Bloco1 Bloco1 { get; set; }

        protected override IEnumerable<object> Blocos() => new object[] { Bloco0, BlocoB, BlocoC, BlocoD, BlocoE, BlocoG, BlocoH, BlocoK, Bloco1 };
    }

    public class Bloco0
    {
        public Registro0000 Reg0000 { get; set; }
        public Registro0001 Reg0001 { get; set; }

        public class Registro0000 : RegistroSped
        {
            public Registro0000() : base(15) { }
            [Campo(2, "000")] public int CodVer { get; set; }
            [Campo(3)] public IndCodFinalidadeArquivo CodFin { get; set; }
            [Campo(4)] public DateTime DtIni { get; set; }
            [Campo(5)] public DateTime DtFin { get; set; }
            [Campo(6)] public string Nome { get; set; }
            [Campo(7)] public string Cnpj { get; set; }
            [Campo(8)] public string Cpf { get; set; }
            [Campo(9)] public string Uf { get; set; }
            [Campo(10)] public string Ie { get; set; }
            [Campo(11)] public string CodMun { get; set; }
            [Campo(12)] public string Im { get; set; }
            [Campo(13)] public string Suframa { get; set; }
            [Campo(14)] public IndPerfilArquivo IndPerfil { get; set; }
            [Campo(15)] public IndTipoAtividade IndAtiv { get; set; }
        }

        public class Registro0001 : RegistroSped
        {
            public Registro0001() : base(2) { }
            [Campo(2)] public IndMovimento IndMov { get; set; }
            public Registro0002 Reg0002 { get; set; }
            public Registro0005 Reg0005 { get; set; }
            public List<Registro0015> Reg0015s { get; set; } = new List<Registro0015>();
            public List<Registro0100> Reg0100s { get; set; } = new List<Registro0100>();
            public List<Registro0150> Reg0150s { get; set; } = new List<Registro0150>();
            public List<Registro0190> Reg0190s { get; set; } = new List<Registro0190>();
            public List<Registro0200> Reg0200s { get; set; } = new List<Registro0200>();
            public List<Registro0300> Reg0300s { get; set; } = new List<Registro0300>();
            public List<Registro0400> Reg0400s { get; set; } = new List<Registro0400>();
            public List<Registro0450> Reg0450s { get; set; } = new List<Registro0450>();
            public List<Registro0460> Reg0460s { get; set; } = new List<Registro0460>();
            public List<Registro0500> Reg0500s { get; set; } = new List<Registro0500>();
            public List<Registro0600> Reg0600s { get; set; } = new List<Registro0600>();
        }

        public class Registro0002 : RegistroSped { public Registro0002() : base(2) { } }

        public class Registro0005 : RegistroSped
        {
            public Registro0005() : base(10) { }
            [Campo(2)] public string Fantasia { get; set; }
            [Campo(3)] public string Cep { get; set; }
            [Campo(4)] public string End { get; set; }
            [Campo(5)] public string Num { get; set; }
            [Campo(6)] public string Compl { get; set; }
            [Campo(7)] public string Bairro { get; set; }
            [Campo(8)] public string Fone { get; set; }
            [Campo(9)] public string Fax { get; set; }
            [Campo(10)] public string Email { get; set; }
        }

        public class Registro0015 : RegistroSped { public Registro0015() : base(3) { } }

        public class Registro0100 : RegistroSped
        {
            public Registro0100() : base(14) { }
            [Campo(2)] public string Nome { get; set; }
            [Campo(3)] public string Cpf { get; set; }
            [Campo(4)] public string Crc { get; set; }
            [Campo(5)] public string Cnpj { get; set; }
            [Campo(6)] public string Cep { get; set; }
            [Campo(7)] public string End { get; set; }
            [Campo(8)] public string Num { get; set; }
            [Campo(9)] public string Compl { get; set; }
            [Campo(10)] public string Bairro { get; set; }
            [Campo(11)] public string Fone { get; set; }
            [Campo(12)] public string Fax { get; set; }
            [Campo(13)] public string Email { get; set; }
            [Campo(14)] public string CodMun { get; set; }
        }

        public class Registro0150 : RegistroSped
        {
            public Registro0150() : base(13) { }
            [Campo(2)] public string CodPart { get; set; }
            [Campo(3)] public string Nome { get; set; }
            [Campo(4)] public string CodPais { get; set; }
            [Campo(5)] public string Cnpj { get; set; }
            [Campo(6)] public string Cpf { get; set; }
            [Campo(7)] public string Ie { get; set; }
            [Campo(8)] public string CodMun { get; set; }
            [Campo(9)] public string Suframa { get; set; }
            [Campo(10)] public string End { get; set; }
            [Campo(11)] public string Num { get; set; }
            [Campo(12)] public string Compl { get; set; }
            [Campo(13)] public string Bairro { get; set; }
        }

        public class Registro0190 : RegistroSped
        {
            public Registro0190() : base(3) { }
            [Campo(2)] public string Unid { get; set; }
            [Campo(3)] public string Descr { get; set; }
        }

        public class Registro0200 : RegistroSped
        {
            public Registro0200() : base(13) { }
            [Campo(2)] public string CodItem { get; set; }
            [Campo(3)] public string DescrItem { get; set; }
            [Campo(4)] public string CodBarra { get; set; }
            [Campo(6)] public string UnidInv { get; set; }
            [Campo(7)] public string TipoItem { get; set; }
            [Campo(8)] public string CodNcm { get; set; }
            [Campo(9)] public string ExIpi { get; set; }
            [Campo(10)] public string CodGen { get; set; }
            [Campo(11)] public string CodLst { get; set; }
            [Campo(12)] public decimal? AliqIcms { get; set; }
            [Campo(13)] public string Cest { get; set; }
        }

        public class Registro0300 : RegistroSped { public Registro0300() : base(7) { } }

        public class Registro0400 : RegistroSped
        {
            public Registro0400() : base(3) { }
            [Campo(2)] public string CodNat { get; set; }
            [Campo(3)] public string DescrNat { get; set; }
        }

        public class Registro0450 : RegistroSped
        {
            public Registro0450() : base(3) { }
            [Campo(2)] public string CodInf { get; set; }
            [Campo(3)] public string Txt { get; set; }
        }

        public class Registro0460 : RegistroSped
        {
            public Registro0460() : base(3) { }
            [Campo(2)] public string CodObs { get; set; }
            [Campo(3)] public string Txt { get; set; }
        }

        public class Registro0500 : RegistroSped
        {
            public Registro0500() : base(7) { }
            [Campo(2)] public DateTime DtAlt { get; set; }
            [Campo(3)] public string CodNatCc { get; set; }
            [Campo(4)] public string IndCta { get; set; }
            [Campo(5)] public int Nivel { get; set; }
            [Campo(6)] public string CodCta { get; set; }
            [Campo(7)] public string NomeCta { get; set; }
        }

        public class Registro0600 : RegistroSped { public Registro0600() : base(4) { } }
    }

    public class BlocoB
    {
        public RegistroB001 RegB001 { get; set; }

        public class RegistroB001 : RegistroSped
        {
            public RegistroB001() : base(2) { }
            [Campo(2)] public int IndDad { get; set; }
        }
    }

    public class BlocoC
    {
        public RegistroC001 RegC001 { get; set; }

        public class RegistroC001 : RegistroSped
        {
            public RegistroC001() : base(2) { }
            [Campo(2)] public IndMovimento IndMov { get; set; }
            public List<RegistroC100> RegC100s { get; set; } = new List<RegistroC100>();
            public List<RegistroC500> RegC500s { get; set; } = new List<RegistroC500>();
            public List<RegistroC800> RegC800s { get; set; } = new List<RegistroC800>();
            public List<RegistroC860> RegC860s { get; set; } = new List<RegistroC860>();
        }

        public class RegistroC100 : RegistroSped
        {
            public RegistroC100() : base(29) { }
            [Campo(2)] public int IndOper { get; set; }
            [Campo(3)] public int IndEmit { get; set; }
            [Campo(4)] public string CodPart { get; set; }
            [Campo(5)] public string CodMod { get; set; }
            [Campo(6, "00")] public int CodSit { get; set; }
            [Campo(7)] public string Ser { get; set; }
            [Campo(8)] public long NumDoc { get; set; }
            [Campo(9)] public string ChvNfe { get; set; }
            [Campo(10)] public DateTime? DtDoc { get; set; }
            [Campo(11)] public DateTime? DtES { get; set; }
            [Campo(12)] public decimal VlDoc { get; set; }
            [Campo(13)] public int IndPgto { get; set; }
            [Campo(14)] public decimal VlDesc { get; set; }
            [Campo(15)] public decimal VlAbatNt { get; set; }
            [Campo(16)] public decimal VlMerc { get; set; }
            [Campo(17)] public int IndFrt { get; set; }
            [Campo(18)] public decimal VlFrt { get; set; }
            [Campo(19)] public decimal VlSeg { get; set; }
            [Campo(20)] public decimal VlOutDa { get; set; }
            [Campo(21)] public decimal VlBcIcms { get; set; }
            [Campo(22)] public decimal VlIcms { get; set; }
            [Campo(23)] public decimal VlBcIcmsSt { get; set; }
            [Campo(24)] public decimal VlIcmsSt { get; set; }
            [Campo(25)] public decimal VlIpi { get; set; }
            [Campo(26)] public decimal VlPis { get; set; }
            [Campo(27)] public decimal VlCofins { get; set; }
            [Campo(28)] public decimal VlPisSt { get; set; }
            [Campo(29)] public decimal VlCofinsSt { get; set; }
            public RegistroC101 RegC101 { get; set; }
            public List<RegistroC170> RegC170s { get; set; } = new List<RegistroC170>();
            public List<RegistroC190> RegC190s { get; set; } = new List<RegistroC190>();
            public List<RegistroC195> RegC195s { get; set; } = new List<RegistroC195>();
        }

        public class RegistroC101 : RegistroSped
        {
            public RegistroC101() : base(4) { }
            [Campo(2)] public decimal VlFcpUfDest { get; set; }
            [Campo(3)] public decimal VlIcmsUfDest { get; set; }
            [Campo(4)] public decimal VlIcmsUfRem { get; set; }
        }

        public class RegistroC170 : RegistroSped
        {
            public RegistroC170() : base(38) { }
            [Campo(2)] public int NumItem { get; set; }
            [Campo(3)] public string CodItem { get; set; }
            [Campo(4)] public string DescrCompl { get; set; }
            [Campo(5, "0.00000")] public decimal Qtd { get; set; }
            [Campo(6)] public string Unid { get; set; }
            [Campo(7)] public decimal VlItem { get; set; }
            [Campo(8)] public decimal VlDesc { get; set; }
            [Campo(9)] public int IndMov { get; set; }
            [Campo(10, "000")] public int CstIcms { get; set; }
            [Campo(11)] public int Cfop { get; set; }
            [Campo(12)] public string CodNat { get; set; }
            [Campo(13)] public decimal VlBcIcms { get; set; }
            [Campo(14)] public decimal AliqIcms { get; set; }
            [Campo(15)] public decimal VlIcms { get; set; }
            [Campo(16)] public decimal VlBcIcmsSt { get; set; }
            [Campo(17)] public decimal AliqSt { get; set; }
            [Campo(18)] public decimal VlIcmsSt { get; set; }
            [Campo(20)] public string CstIpi { get; set; }
            [Campo(22)] public decimal? VlBcIpi { get; set; }
            [Campo(23)] public decimal? AliqIpi { get; set; }
            [Campo(24)] public decimal? VlIpi { get; set; }
            [Campo(25, "00")] public int CstPis { get; set; }
            [Campo(26)] public decimal VlBcPis { get; set; }
            [Campo(27, "0.0000")] public decimal AliqPis { get; set; }
            [Campo(30)] public decimal VlPis { get; set; }
            [Campo(31, "00")] public int CstCofins { get; set; }
            [Campo(32)] public decimal VlBcCofins { get; set; }
            [Campo(33, "0.0000")] public decimal AliqCofins { get; set; }
            [Campo(36)] public decimal VlCofins { get; set; }
            [Campo(37)] public string CodCta { get; set; }
        }

        public class RegistroC190 : RegistroSped
        {
            public RegistroC190() : base(12) { }
            [Campo(2, "000")] public int CstIcms { get; set; }
            [Campo(3)] public int Cfop { get; set; }
            [Campo(4)] public decimal AliqIcms { get; set; }
            [Campo(5)] public decimal VlOpr { get; set; }
            [Campo(6)] public decimal VlBcIcms { get; set; }
            [Campo(7)] public decimal VlIcms { get; set; }
            [Campo(8)] public decimal VlBcIcmsSt { get; set; }
            [Campo(9)] public decimal VlIcmsSt { get; set; }
            [Campo(10)] public decimal VlRedBc { get; set; }
            [Campo(11)] public decimal VlIpi { get; set; }
            [Campo(12)] public string CodObs { get; set; }
        }

        public class RegistroC195 : RegistroSped
        {
            public RegistroC195() : base(3) { }
            public List<RegistroC197> RegC197s { get; set; } = new List<RegistroC197>();
        }

        public class RegistroC197 : RegistroSped
        {
            public RegistroC197() : base(8) { }
            [Campo(2)] public string CodAj { get; set; }
            [Campo(7)] public decimal VlIcms { get; set; }
        }

        public class RegistroC500 : RegistroSped
        {
            public RegistroC500() : base(33) { }
            [Campo(4)] public string CodPart { get; set; }
            [Campo(6, "00")] public IndCodSitDoc CodSit { get; set; }
            public List<RegistroC590> RegC590s { get; set; } = new List<RegistroC590>();
            public List<RegistroC595> RegC595s { get; set; } = new List<RegistroC595>();
        }

        public class RegistroC590 : RegistroSped
        {
            public RegistroC590() : base(11) { }
            [Campo(3)] public int Cfop { get; set; }
            [Campo(7)] public decimal VlIcms { get; set; }
            [Campo(9)] public decimal VlIcmsSt { get; set; }
        }

        public class RegistroC595 : RegistroSped
        {
            public RegistroC595() : base(3) { }
            public List<RegistroC597> RegC597s { get; set; } = new List<RegistroC597>();
        }

        public class RegistroC597 : RegistroSped
        {
            public RegistroC597() : base(8) { }
            [Campo(2)] public string CodAj { get; set; }
            [Campo(7)] public decimal VlIcms { get; set; }
        }

        public class RegistroC800 : RegistroSped
        {
            public RegistroC800() : base(17) { }
            [Campo(2)] public string CodMod { get; set; }
            [Campo(3, "00")] public int CodSit { get; set; }
            [Campo(4)] public long NumCfe { get; set; }
            [Campo(5)] public DateTime DtDoc { get; set; }
            [Campo(6)] public decimal VlCfe { get; set; }
            [Campo(7)] public decimal VlPis { get; set; }
            [Campo(8)] public decimal VlCofins { get; set; }
            [Campo(9)] public string CnpjCpf { get; set; }
            [Campo(10)] public string NrSat { get; set; }
            [Campo(11)] public string ChvCfe { get; set; }
            [Campo(12)] public decimal VlDesc { get; set; }
            [Campo(13)] public decimal VlMerc { get; set; }
            [Campo(14)] public decimal VlOutDa { get; set; }
            [Campo(15)] public decimal VlIcms { get; set; }
            public List<RegistroC850> RegC850s { get; set; } = new List<RegistroC850>();
        }

        public class RegistroC850 : RegistroSped
        {
            public RegistroC850() : base(8) { }
            [Campo(2, "000")] public int CstIcms { get; set; }
            [Campo(3)] public int Cfop { get; set; }
            [Campo(4)] public decimal AliqIcms { get; set; }
            [Campo(5)] public decimal VlOpr { get; set; }
            [Campo(6)] public decimal VlBcIcms { get; set; }
            [Campo(7)] public decimal VlIcms { get; set; }
            [Campo(8)] public string CodObs { get; set; }
        }

        public class RegistroC860 : RegistroSped
        {
            public RegistroC860() : base(6) { }
            public List<RegistroC890> RegC890s { get; set; } = new List<RegistroC890>();
        }

        public class RegistroC890 : RegistroSped
        {
            public RegistroC890() : base(8) { }
            [Campo(2, "000")] public int CstIcms { get; set; }
            [Campo(3)] public int Cfop { get; set; }
            [Campo(4)] public decimal AliqIcms { get; set; }
            [Campo(5)] public decimal VlOpr { get; set; }
            [Campo(6)] public decimal VlBcIcms { get; set; }
            [Campo(7)] public decimal VlIcms { get; set; }
            [Campo(8)] public string CodObs { get; set; }
        }
    }

    public class BlocoD
    {
        public RegistroD001 RegD001 { get; set; }

        public class RegistroD001 : RegistroSped
        {
            public RegistroD001() : base(2) { }
            [Campo(2)] public IndMovimento IndMov { get; set; }
            public List<RegistroD100> RegD100s { get; set; } = new List<RegistroD100>();
            public List<RegistroD500> RegD500s { get; set; } = new List<RegistroD500>();
        }

        public class RegistroD100 : RegistroSped
        {
            public RegistroD100() : base(25) { }
            [Campo(2)] public int IndOper { get; set; }
            [Campo(3)] public int IndEmit { get; set; }
            [Campo(4)] public string CodPart { get; set; }
            [Campo(5)] public string CodMod { get; set; }
            [Campo(6, "00")] public int CodSit { get; set; }
            [Campo(7)] public string Ser { get; set; }
            [Campo(9)] public long NumDoc { get; set; }
            [Campo(10)] public string ChvCte { get; set; }
            [Campo(11)] public DateTime DtDoc { get; set; }
            [Campo(12)] public DateTime DtAP { get; set; }
            [Campo(15)] public decimal VlDoc { get; set; }
            [Campo(16)] public decimal VlDesc { get; set; }
            [Campo(17)] public int IndFrt { get; set; }
            [Campo(18)] public decimal VlServ { get; set; }
            [Campo(19)] public decimal VlBcIcms { get; set; }
            [Campo(20)] public decimal VlIcms { get; set; }
            [Campo(24)] public string CodMunOrig { get; set; }
            [Campo(25)] public string CodMunDest { get; set; }
            public List<RegistroD190> RegD190s { get; set; } = new List<RegistroD190>();
            public List<RegistroD195> RegD195s { get; set; } = new List<RegistroD195>();
        }

        public class RegistroD190 : RegistroSped
        {
            public RegistroD190() : base(9) { }
            [Campo(2, "000")] public int CstIcms { get; set; }
            [Campo(3)] public int Cfop { get; set; }
            [Campo(4)] public decimal AliqIcms { get; set; }
            [Campo(5)] public decimal VlOpr { get; set; }
            [Campo(6)] public decimal VlBcIcms { get; set; }
            [Campo(7)] public decimal VlIcms { get; set; }
            [Campo(8)] public decimal VlRedBc { get; set; }
            [Campo(9)] public string CodObs { get; set; }
        }

        public class RegistroD195 : RegistroSped
        {
            public RegistroD195() : base(3) { }
            public List<RegistroD197> RegD197s { get; set; } = new List<RegistroD197>();
        }

        public class RegistroD197 : RegistroSped
        {
            public RegistroD197() : base(8) { }
            [Campo(2)] public string CodAj { get; set; }
            [Campo(7)] public decimal VlIcms { get; set; }
        }

        public class RegistroD500 : RegistroSped
        {
            public RegistroD500() : base(24) { }
            [Campo(4)] public string CodPart { get; set; }
            public List<RegistroD590> RegD590s { get; set; } = new List<RegistroD590>();
        }

        public class RegistroD590 : RegistroSped
        {
            public RegistroD590() : base(11) { }
            [Campo(3)] public int Cfop { get; set; }
            [Campo(7)] public decimal VlIcms { get; set; }
            [Campo(9)] public decimal VlIcmsUf { get; set; }
        }
    }

    public class BlocoE
    {
        public RegistroE001 RegE001 { get; set; }

        public class RegistroE001 : RegistroSped
        {
            public RegistroE001() : base(2) { }
            [Campo(2)] public IndMovimento IndMov { get; set; }
            public List<RegistroE100> RegE100s { get; set; } = new List<RegistroE100>();
            public List<RegistroE200> RegE200s { get; set; } = new List<RegistroE200>();
            public List<RegistroE300> RegE300s { get; set; } = new List<RegistroE300>();
        }

        public class RegistroE100 : RegistroSped
        {
            public RegistroE100() : base(3) { }
            [Campo(2)] public DateTime DtIni { get; set; }
            [Campo(3)] public DateTime DtFin { get; set; }
            public RegistroE110 RegE110 { get; set; }
        }

        public class RegistroE110 : RegistroSped
        {
            public RegistroE110() : base(15) { }
            [Campo(2)] public decimal VlTotDebitos { get; set; }
            [Campo(3)] public decimal VlAjDebitos { get; set; }
            [Campo(4)] public decimal VlTotAjDebitos { get; set; }
            [Campo(5)] public decimal VlEstornosCred { get; set; }
            [Campo(6)] public decimal VlTotCreditos { get; set; }
            [Campo(7)] public decimal VlAjCreditos { get; set; }
            [Campo(8)] public decimal VlTotAjCreditos { get; set; }
            [Campo(9)] public decimal VlEstornosDeb { get; set; }
            [Campo(10)] public decimal VlSldCredorAnt { get; set; }
            [Campo(11)] public decimal VlSldApurado { get; set; }
            [Campo(12)] public decimal VlTotDed { get; set; }
            [Campo(13)] public decimal VlIcmsRecolher { get; set; }
            [Campo(14)] public decimal VlSldCredorTransportar { get; set; }
            [Campo(15)] public decimal DebEsp { get; set; }
            public List<RegistroE111> RegE111s { get; set; } = new List<RegistroE111>();
            public List<RegistroE116> RegE116s { get; set; } = new List<RegistroE116>();
        }

        public class RegistroE111 : RegistroSped
        {
            public RegistroE111() : base(4) { }
            [Campo(2)] public string CodAjApur { get; set; }
            [Campo(4)] public decimal VlAjApur { get; set; }
        }

        public class RegistroE116 : RegistroSped
        {
            public RegistroE116() : base(10) { }
            [Campo(2)] public string CodOr { get; set; }
            [Campo(3)] public decimal VlOr { get; set; }
            [Campo(4)] public DateTime DtVcto { get; set; }
            [Campo(5)] public string CodRec { get; set; }
            [Campo(6)] public string NumProc { get; set; }
            [Campo(7)] public int? IndProc { get; set; }
            [Campo(8)] public string Proc { get; set; }
            [Campo(9)] public string TxtCompl { get; set; }
            [Campo(10, "MMyyyy")] public DateTime MesRef { get; set; }
        }

        public class RegistroE200 : RegistroSped
        {
            public RegistroE200() : base(4) { }
            [Campo(2)] public string Uf { get; set; }
            [Campo(3)] public DateTime DtIni { get; set; }
            [Campo(4)] public DateTime DtFin { get; set; }
            public RegistroE210 RegE210 { get; set; }
        }

        public class RegistroE210 : RegistroSped
        {
            public RegistroE210() : base(15) { }
            [Campo(2)] public int IndMovSt { get; set; }
            [Campo(3)] public decimal VlSldCredAntSt { get; set; }
            [Campo(4)] public decimal VlDevolSt { get; set; }
            [Campo(5)] public decimal VlRessarcSt { get; set; }
            [Campo(6)] public decimal VlOutCredSt { get; set; }
            [Campo(7)] public decimal VlAjCreditosSt { get; set; }
            [Campo(8)] public decimal VlRetencaoSt { get; set; }
            [Campo(9)] public decimal VlOutDebSt { get; set; }
            [Campo(10)] public decimal VlAjDebitosSt { get; set; }
            [Campo(11)] public decimal VlSldDevAntSt { get; set; }
            [Campo(12)] public decimal VlDeducoesSt { get; set; }
            [Campo(13)] public decimal VlIcmsRecolSt { get; set; }
            [Campo(14)] public decimal VlSldCredStTransportar { get; set; }
        }

        public class RegistroE300 : RegistroSped
        {
            public RegistroE300() : base(4) { }
            [Campo(2)] public string Uf { get; set; }
            [Campo(3)] public DateTime DtIni { get; set; }
            [Campo(4)] public DateTime DtFin { get; set; }
            public RegistroE310 RegE310 { get; set; }
        }

        public class RegistroE310 : RegistroSped
        {
            public RegistroE310() : base(22) { }
            [Campo(2)] public int IndMovDifal { get; set; }
            [Campo(3)] public decimal VlSldCredAntDifal { get; set; }
            [Campo(4)] public decimal VlTotDebitosDifal { get; set; }
            [Campo(5)] public decimal VlOutDebDifal { get; set; }
            [Campo(6)] public decimal VlTotCreditosDifal { get; set; }
            [Campo(8)] public decimal VlSldDevAntDifal { get; set; }
            [Campo(9)] public decimal VlDeducoesDifal { get; set; }
            [Campo(10)] public decimal VlRecolDifal { get; set; }
            [Campo(11)] public decimal VlSldCredTransportarDifal { get; set; }
            [Campo(12)] public decimal DebEspDifal { get; set; }
            [Campo(13)] public decimal VlSldCredAntFcp { get; set; }
            [Campo(14)] public decimal VlTotDebFcp { get; set; }
            [Campo(15)] public decimal VlOutDebFcp { get; set; }
            [Campo(16)] public decimal VlTotCredFcp { get; set; }
            [Campo(17)] public decimal VlOutCredFcp { get; set; }
            [Campo(18)] public decimal VlSldDevAntFcp { get; set; }
            [Campo(19)] public decimal VlDeduoesFcp { get; set; }
            [Campo(20)] public decimal VlRecolFCP { get; set; }
            [Campo(21)] public decimal VlSldCredTransportarFcp { get; set; }
            [Campo(22)] public decimal DebEspFcp { get; set; }
            public List<RegistroE316> RegE316s { get; set; } = new List<RegistroE316>();
        }

        public class RegistroE316 : RegistroSped
        {
            public RegistroE316() : base(10) { }
            [Campo(2)] public string CodOr { get; set; }
            [Campo(3)] public decimal VlOr { get; set; }
            [Campo(4)] public DateTime DtVcto { get; set; }
            [Campo(5)] public string CodRec { get; set; }
            [Campo(6)] public string NumProc { get; set; }
            [Campo(7)] public int? IndProc { get; set; }
            [Campo(8)] public string Proc { get; set; }
            [Campo(9)] public string TxtCompl { get; set; }
            [Campo(10, "MMyyyy")] public DateTime MesRef { get; set; }
        }
    }

    public class BlocoG
    {
        public RegistroG001 RegG001 { get; set; }

        public class RegistroG001 : RegistroSped
        {
            public RegistroG001() : base(2) { }
            [Campo(2)] public IndMovimento IndMov { get; set; }
        }
    }

    public class BlocoH
    {
        public RegistroH001 RegH001 { get; set; }

        public class RegistroH001 : RegistroSped
        {
            public RegistroH001() : base(2) { }
            [Campo(2)] public IndMovimento IndMov { get; set; }
            public List<RegistroH005> RegH005s { get; set; } = new List<RegistroH005>();
        }

        public class RegistroH005 : RegistroSped
        {
            public RegistroH005() : base(4) { }
            [Campo(2)] public DateTime DtInv { get; set; }
            [Campo(3)] public decimal VlInv { get; set; }
            [Campo(4, "00")] public int MotInv { get; set; }
            public List<RegistroH010> RegH010s { get; set; } = new List<RegistroH010>();
        }

        public class RegistroH010 : RegistroSped
        {
            public RegistroH010() : base(11) { }
            [Campo(2)] public string CodItem { get; set; }
            [Campo(3)] public string Unid { get; set; }
            [Campo(4, "0.000")] public decimal Qtd { get; set; }
            [Campo(5, "0.000000")] public decimal VlUnit { get; set; }
            [Campo(6)] public decimal VlItem { get; set; }
            [Campo(7)] public int IndProp { get; set; }
            [Campo(8)] public string CodPart { get; set; }
            [Campo(9)] public string TxtCompl { get; set; }
            [Campo(10)] public string CodCta { get; set; }
            [Campo(11)] public decimal VlItemIr { get; set; }
        }
    }

    public class BlocoK
    {
        public RegistroK001 RegK001 { get; set; }

        public class RegistroK001 : RegistroSped
        {
            public RegistroK001() : base(2) { }
            [Campo(2)] public IndMovimento IndMov { get; set; }
        }
    }

    public class Bloco1
    {
        public Registro1001 Reg1001 { get; set; }

        public class Registro1001 : RegistroSped
        {
            public Registro1001() : base(2) { }
            [Campo(2)] public IndMovimento IndMov { get; set; }
            public Registro1010 Reg1010 { get; set; }
            public List<Registro1600> Reg1600s { get; set; }
        }

        public class Registro1010 : RegistroSped
        {
            public Registro1010() : base(14) { }
            [Campo(2)] public SimOuNao IndExp { get; set; }
            [Campo(3)] public SimOuNao IndCcrf { get; set; }
            [Campo(4)] public SimOuNao IndComb { get; set; }
            [Campo(5)] public SimOuNao IndUsina { get; set; }
            [Campo(6)] public SimOuNao IndVa { get; set; }
            [Campo(7)] public SimOuNao IndEe { get; set; }
            [Campo(8)] public SimOuNao IndCart { get; set; }
            [Campo(9)] public SimOuNao IndForm { get; set; }
            [Campo(10)] public SimOuNao IndAer { get; set; }
            [Campo(11)] public SimOuNao IndGiaf1 { get; set; }
            [Campo(12)] public SimOuNao IndGiaf3 { get; set; }
            [Campo(13)] public SimOuNao IndGiaf4 { get; set; }
            [Campo(14)] public SimOuNao IndRestRessarcComplIcms { get; set; }
        }

        public class Registro1600 : RegistroSped
        {
            public Registro1600() : base(4) { }
            [Campo(2)] public string CodPart { get; set; }
            [Campo(3)] public decimal TotCredito { get; set; }
            [Campo(4)] public decimal TotDebito { get; set; }
        }
    }
}
