// Stand-in for FiscalBr: the EFD Contribuições (PIS/COFINS) file, its blocks and the registers
// that Lorlaren.Sped fills, each with its fields at their place in the public layout (Guia
// Prático EFD Contribuições); fields the program never fills stay empty in the line.
using System;
using System.Collections.Generic;
using FiscalBr.Common.Sped;

namespace FiscalBr.EFDContribuicoes
{
    public enum IndMovimento
    {
        BlocoComOperacoes = 0,
        BlocoSemOperacoes = 1
    }

    public enum IndOperacao
    {
        Entrada = 0,
        Saida = 1
    }

    /// <summary>
    /// Bloco 9 has no property here. GerarLinhas writes the nine blocks below, each closed by a
    /// counted X990 line, and the Bloco 9 lines come only from a later CalcularBloco9 call. A block
    /// left null is skipped whole, its 001 and 990 lines included.
    /// </summary>
    public class ArquivoEFDContribuicoes : ArquivoSped
    {
        public Bloco0 Bloco0 { get; set; }
        public BlocoA BlocoA { get; set; }
        public BlocoC BlocoC { get; set; }
        public BlocoD BlocoD { get; set; }
        public BlocoF BlocoF { get; set; }
        public BlocoI BlocoI { get; set; }
        public BlocoM BlocoM { get; set; }
        public BlocoP BlocoP { get; set; }
        public Bloco1 Bloco1 { get; set; }

        protected override IEnumerable<object> Blocos() => new object[] { Bloco0, BlocoA, BlocoC, BlocoD, BlocoF, BlocoI, BlocoM, BlocoP, Bloco1 };
    }

    public class Bloco0
    {
        public Registro0000 Reg0000 { get; set; }
        public Registro0001 Reg0001 { get; set; }

        public class Registro0000 : RegistroSped
        {
            public Registro0000() : base(14) { }
            [Campo(2, "000")] public int CodVer { get; set; }
            [Campo(3)] public int TipoEscrit { get; set; }
            [Campo(4)] public int? IndSitEsp { get; set; }
            [Campo(5)] public string NumRecAnterior { get; set; }
            [Campo(6)] public DateTime DtIni { get; set; }
            [Campo(7)] public DateTime DtFin { get; set; }
            [Campo(8)] public string Nome { get; set; }
            [Campo(9)] public string Cnpj { get; set; }
            [Campo(10)] public string Uf { get; set; }
            [Campo(11)] public string CodMun { get; set; }
            [Campo(12)] public string Suframa { get; set; }
            [Campo(13, "00")] public int IndNatPj { get; set; }
            [Campo(14)] public int IndAtiv { get; set; }
        }

        public class Registro0001 : RegistroSped
        {
            public Registro0001() : base(2) { }
            [Campo(2)] public IndMovimento IndMov { get; set; }
            public List<Registro0035> Reg0035s { get; set; } = new List<Registro0035>();
            public List<Registro0100> Reg0100s { get; set; } = new List<Registro0100>();
            public Registro0110 Reg0110 { get; set; }
            public List<Registro0120> Reg0120s { get; set; } = new List<Registro0120>();
            public List<Registro0140> Reg0140s { get; set; } = new List<Registro0140>();
            public List<Registro0500> Reg0500s { get; set; } = new List<Registro0500>();
            public List<Registro0600> Reg0600s { get; set; } = new List<Registro0600>();
        }

        /// <summary>
        /// None of the three fields after REG has a property here, so this register always writes
        /// |0035|||| whatever the data.
        /// </summary>
        public class Registro0035 : RegistroSped { public Registro0035() : base(4) { } }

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

        public class Registro0110 : RegistroSped
        {
            public Registro0110() : base(5) { }
            [Campo(2)] public int CodIncTrib { get; set; }
            [Campo(3)] public int IndAproCred { get; set; }
            [Campo(4)] public int CodTipoCont { get; set; }
            [Campo(5)] public int IndRegCum { get; set; }
        }

        /// <summary>
        /// No field properties here, so this register always writes |0120|||, REG and two empty
        /// fields.
        /// </summary>
        public class Registro0120 : RegistroSped { public Registro0120() : base(3) { } }

        public class Registro0140 : RegistroSped
        {
            public Registro0140() : base(9) { }
            [Campo(2)] public string CodEst { get; set; }
            [Campo(3)] public string Nome { get; set; }
            [Campo(4)] public string Cnpj { get; set; }
            [Campo(5)] public string Uf { get; set; }
            [Campo(6)] public string Ie { get; set; }
            [Campo(7)] public string CodMun { get; set; }
            [Campo(8)] public string Im { get; set; }
            [Campo(9)] public string Suframa { get; set; }
            public Registro0145 Reg0145 { get; set; }
            public List<Registro0150> Reg0150s { get; set; } = new List<Registro0150>();
            public List<Registro0190> Reg0190s { get; set; } = new List<Registro0190>();
            public List<Registro0200> Reg0200s { get; set; } = new List<Registro0200>();
            public List<Registro0400> Reg0400s { get; set; } = new List<Registro0400>();
            public List<Registro0450> Reg0450s { get; set; } = new List<Registro0450>();
        }

        /// <summary>
        /// No field properties here, so this register always writes |0145||||||, REG and five empty
        /// fields.
        /// </summary>
        public class Registro0145 : RegistroSped { public Registro0145() : base(6) { } }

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
            public Registro0200() : base(12) { }
            [Campo(2)] public string CodItem { get; set; }
            [Campo(3)] public string DescrItem { get; set; }
            [Campo(4)] public string CodBarra { get; set; }
            [Campo(6)] public string UnidInv { get; set; }
            [Campo(7)] public string TipoItem { get; set; }
            [Campo(8)] public string CodNcm { get; set; }
            [Campo(9)] public string ExIpi { get; set; }
            [Campo(10)] public string CodGen { get; set; }
            [Campo(11)] public string CodLst { get; set; }
            [Campo(12)] public decimal AliqIcms { get; set; }
        }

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

        public class Registro0500 : RegistroSped
        {
            public Registro0500() : base(9) { }
            [Campo(2)] public DateTime DtAlt { get; set; }
            [Campo(3)] public string CodNatCc { get; set; }
            [Campo(4)] public string IndCta { get; set; }
            [Campo(5)] public int Nivel { get; set; }
            [Campo(6)] public string CodCta { get; set; }
            [Campo(7)] public string NomeCta { get; set; }
        }

        /// <summary>
        /// No field properties here, so this register always writes |0600||||, REG and three empty
        /// fields.
        /// </summary>
        public class Registro0600 : RegistroSped { public Registro0600() : base(4) { } }
    }

    public class BlocoA
    {
        public RegistroA001 RegA001 { get; set; }

        public class RegistroA001 : RegistroSped
        {
            public RegistroA001() : base(2) { }
            [Campo(2)] public IndMovimento IndMov { get; set; }
            public List<RegistroA010> RegA010s { get; set; } = new List<RegistroA010>();
        }

        public class RegistroA010 : RegistroSped
        {
            public RegistroA010() : base(2) { }
            [Campo(2)] public string Cnpj { get; set; }
            public List<RegistroA100> RegA100s { get; set; } = new List<RegistroA100>();
        }

        public class RegistroA100 : RegistroSped
        {
            public RegistroA100() : base(21) { }
            [Campo(2)] public int IndOper { get; set; }
            [Campo(3)] public int IndEmit { get; set; }
            [Campo(4)] public string CodPart { get; set; }
            [Campo(5, "00")] public int CodSit { get; set; }
            [Campo(6)] public string Ser { get; set; }
            [Campo(7)] public string Sub { get; set; }
            [Campo(8)] public string NumDoc { get; set; }
            [Campo(9)] public string ChvNfse { get; set; }
            [Campo(10)] public DateTime DtDoc { get; set; }
            [Campo(11)] public DateTime DtExeServ { get; set; }
            [Campo(12)] public decimal VlDoc { get; set; }
            [Campo(14)] public decimal VlDesc { get; set; }
            [Campo(15)] public decimal VlBcPis { get; set; }
            [Campo(16)] public decimal VlPis { get; set; }
            [Campo(17)] public decimal VlBcCofins { get; set; }
            [Campo(18)] public decimal VlCofins { get; set; }
            [Campo(19)] public decimal VlPisRet { get; set; }
            [Campo(20)] public decimal VlCofinsRet { get; set; }
            [Campo(21)] public decimal VlIss { get; set; }
            public List<RegistroA170> RegA170s { get; set; } = new List<RegistroA170>();
        }

        public class RegistroA170 : RegistroSped
        {
            public RegistroA170() : base(18) { }
            [Campo(2)] public int NumItem { get; set; }
            [Campo(4)] public string DescrCompl { get; set; }
            [Campo(5)] public decimal VlItem { get; set; }
            [Campo(6)] public decimal VlDesc { get; set; }
            [Campo(8)] public string IndOrigCred { get; set; }
            [Campo(10)] public decimal VlBcPis { get; set; }
            [Campo(11, "0.0000")] public decimal AliqPis { get; set; }
            [Campo(12)] public decimal VlPis { get; set; }
            [Campo(14)] public decimal VlBcCofins { get; set; }
            [Campo(15, "0.0000")] public decimal AliqCofins { get; set; }
            [Campo(16)] public decimal VlCofins { get; set; }
            [Campo(17)] public string CodCta { get; set; }
            [Campo(18)] public string CodCcus { get; set; }
        }
    }

    public class BlocoC
    {
        public RegistroC001 RegC001 { get; set; }

        public class RegistroC001 : RegistroSped
        {
            public RegistroC001() : base(2) { }
            [Campo(2)] public IndMovimento IndMov { get; set; }
            public List<RegistroC010> RegC010s { get; set; } = new List<RegistroC010>();
        }

        public class RegistroC010 : RegistroSped
        {
            public RegistroC010() : base(3) { }
            [Campo(2)] public string Cnpj { get; set; }
            [Campo(3)] public int IndEscri { get; set; }
            public List<RegistroC100> RegC100s { get; set; } = new List<RegistroC100>();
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
            public List<RegistroC170> RegC170s { get; set; } = new List<RegistroC170>();
            public List<RegistroC175> RegC175s { get; set; } = new List<RegistroC175>();
        }

        public class RegistroC170 : RegistroSped
        {
            public RegistroC170() : base(37) { }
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

        public class RegistroC175 : RegistroSped
        {
            public RegistroC175() : base(18) { }
            [Campo(2)] public int Cfop { get; set; }
            [Campo(3)] public decimal VlOpr { get; set; }
            [Campo(4)] public decimal VlDesc { get; set; }
            [Campo(5, "00")] public int CstPis { get; set; }
            [Campo(6)] public decimal VlBcPis { get; set; }
            [Campo(7, "0.0000")] public decimal AliqPis { get; set; }
            [Campo(8, "0.000")] public decimal? QuantBcPis { get; set; }
            [Campo(9, "0.0000")] public decimal? AliqPisQuant { get; set; }
            [Campo(10)] public decimal VlPis { get; set; }
            [Campo(11, "00")] public int CstCofins { get; set; }
            [Campo(12)] public decimal VlBcCofins { get; set; }
            [Campo(13, "0.0000")] public decimal AliqCofins { get; set; }
            [Campo(14, "0.000")] public decimal? QuantBcCofins { get; set; }
            [Campo(15, "0.0000")] public decimal? AliqCofinsQuant { get; set; }
            [Campo(16)] public decimal VlCofins { get; set; }
            [Campo(17)] public string CodCta { get; set; }
            [Campo(18)] public string InfoCompl { get; set; }
        }

        public class RegistroC860 : RegistroSped
        {
            public RegistroC860() : base(6) { }
            [Campo(2)] public string CodMod { get; set; }
            [Campo(3)] public string NrSat { get; set; }
            [Campo(4)] public DateTime DtDoc { get; set; }
            [Campo(5)] public long DocIni { get; set; }
            [Campo(6)] public long DocFim { get; set; }
            public List<RegistroC870> RegC870s { get; set; } = new List<RegistroC870>();
        }

        public class RegistroC870 : RegistroSped
        {
            public RegistroC870() : base(14) { }
            [Campo(2)] public string CodItem { get; set; }
            [Campo(3)] public int Cfop { get; set; }
            [Campo(4)] public decimal VlItem { get; set; }
            [Campo(5)] public decimal VlDesc { get; set; }
            [Campo(6, "00")] public int CstPis { get; set; }
            [Campo(7)] public decimal VlBcPis { get; set; }
            [Campo(8, "0.0000")] public decimal AliqPis { get; set; }
            [Campo(9)] public decimal VlPis { get; set; }
            [Campo(10, "00")] public int CstCofins { get; set; }
            [Campo(11)] public decimal VlBcCofins { get; set; }
            [Campo(12, "0.0000")] public decimal AliqCofins { get; set; }
            [Campo(13)] public decimal VlCofins { get; set; }
            [Campo(14)] public string CodCta { get; set; }
        }
    }

    public class BlocoD
    {
        public RegistroD001 RegD001 { get; set; }

        public class RegistroD001 : RegistroSped
        {
            public RegistroD001() : base(2) { }
            [Campo(2)] public IndMovimento IndMov { get; set; }
            public List<RegistroD010> RegD010s { get; set; } = new List<RegistroD010>();
        }

        public class RegistroD010 : RegistroSped
        {
            public RegistroD010() : base(2) { }
            [Campo(2)] public string Cnpj { get; set; }
            public List<RegistroD100> RegD100s { get; set; } = new List<RegistroD100>();
            public List<RegistroD500> RegD500s { get; set; } = new List<RegistroD500>();
        }

        public class RegistroD100 : RegistroSped
        {
            public RegistroD100() : base(23) { }
            [Campo(3)] public int IndEmit { get; set; }
            [Campo(4)] public string CodPart { get; set; }
            [Campo(5)] public string CodMod { get; set; }
            [Campo(6, "00")] public int CodSit { get; set; }
            [Campo(7)] public string Ser { get; set; }
            [Campo(9)] public long NumDoc { get; set; }
            [Campo(11)] public DateTime DtDoc { get; set; }
            [Campo(12)] public DateTime DtAP { get; set; }
            [Campo(13)] public int? TpCTe { get; set; }
            [Campo(14)] public string ChvCTeRef { get; set; }
            [Campo(15)] public decimal VlDoc { get; set; }
            [Campo(16)] public decimal VlDesc { get; set; }
            [Campo(17)] public int IndFrt { get; set; }
            [Campo(18)] public decimal VlServ { get; set; }
            [Campo(19)] public decimal VlBcIcms { get; set; }
            [Campo(20)] public decimal VlIcms { get; set; }
            [Campo(21)] public decimal? VlNT { get; set; }
            [Campo(22)] public string CodInf { get; set; }
            [Campo(23)] public string CodCta { get; set; }
            public List<RegistroD101> RegD101s { get; set; } = new List<RegistroD101>();
            public List<RegistroD105> RegD105s { get; set; } = new List<RegistroD105>();
        }

        public class RegistroD101 : RegistroSped
        {
            public RegistroD101() : base(9) { }
            [Campo(2)] public int IndNatFrt { get; set; }
            [Campo(3)] public decimal VlItem { get; set; }
            [Campo(4, "00")] public int CstPis { get; set; }
            [Campo(5)] public string NatBcCred { get; set; }
            [Campo(6)] public decimal VlBcPis { get; set; }
            [Campo(7, "0.0000")] public decimal AliqPis { get; set; }
            [Campo(8)] public decimal VlPis { get; set; }
            [Campo(9)] public string CodCta { get; set; }
        }

        public class RegistroD105 : RegistroSped
        {
            public RegistroD105() : base(9) { }
            [Campo(2)] public int IndNatFrt { get; set; }
            [Campo(3)] public decimal VlItem { get; set; }
            [Campo(4, "00")] public int CstCofins { get; set; }
            [Campo(5)] public string NatBcCred { get; set; }
            [Campo(6)] public decimal VlBcCofins { get; set; }
            [Campo(7, "0.0000")] public decimal AliqCofins { get; set; }
            [Campo(8)] public decimal VlCofins { get; set; }
            [Campo(9)] public string CodCta { get; set; }
        }

        public class RegistroD500 : RegistroSped
        {
            public RegistroD500() : base(22) { }
            [Campo(2)] public string IndOper { get; set; }
            [Campo(3)] public string IndEmit { get; set; }
            [Campo(4)] public string CodPart { get; set; }
            [Campo(5)] public string CodMod { get; set; }
            [Campo(6, "00")] public decimal CodSit { get; set; }
            [Campo(7)] public string Ser { get; set; }
            [Campo(8)] public string Sub { get; set; }
            [Campo(9)] public long NumDoc { get; set; }
            [Campo(10)] public DateTime DtDoc { get; set; }
            [Campo(11)] public DateTime DtAP { get; set; }
            [Campo(12)] public decimal VlDoc { get; set; }
            [Campo(13)] public decimal VlDesc { get; set; }
            [Campo(14)] public decimal VlServ { get; set; }
            [Campo(15)] public decimal VlServNt { get; set; }
            [Campo(16)] public decimal VlTerc { get; set; }
            [Campo(17)] public decimal VlDa { get; set; }
            [Campo(18)] public decimal VlBcIcms { get; set; }
            [Campo(19)] public decimal VlIcms { get; set; }
            [Campo(20)] public string CodInf { get; set; }
            [Campo(21)] public decimal VlPis { get; set; }
            [Campo(22)] public decimal VlCofins { get; set; }
            public List<RegistroD501> RegD501s { get; set; } = new List<RegistroD501>();
            public List<RegistroD505> RegD505s { get; set; } = new List<RegistroD505>();
        }

        public class RegistroD501 : RegistroSped
        {
            public RegistroD501() : base(8) { }
            [Campo(2, "00")] public int CstPis { get; set; }
            [Campo(3)] public decimal VlItem { get; set; }
            [Campo(4)] public string NatBcCred { get; set; }
            [Campo(5)] public decimal VlBcPis { get; set; }
            [Campo(6, "0.0000")] public decimal AliqPis { get; set; }
            [Campo(7)] public decimal VlPis { get; set; }
            [Campo(8)] public string CodCta { get; set; }
        }

        public class RegistroD505 : RegistroSped
        {
            public RegistroD505() : base(8) { }
            [Campo(2, "00")] public int CstCofins { get; set; }
            [Campo(3)] public decimal VlItem { get; set; }
            [Campo(4, "00")] public int NatBcCred { get; set; }
            [Campo(5)] public decimal VlBcCofins { get; set; }
            [Campo(6, "0.0000")] public decimal AliqCofins { get; set; }
            [Campo(7)] public decimal VlCofins { get; set; }
            [Campo(8)] public string CodCta { get; set; }
        }
    }

    /// <summary>
    /// The layout places F010 and its registers under F001, but this class has no property for
    /// them. With the block set, it writes only F001 and then F990 with 2, its own two lines.
    /// </summary>
    public class BlocoF
    {
        public RegistroF001 RegF001 { get; set; }

        public class RegistroF001 : RegistroSped
        {
            public RegistroF001() : base(2) { }
            [Campo(2)] public IndMovimento IndMov { get; set; }
        }
    }

    /// <summary>
    /// The layout places I010 and its registers under I001, but this class has no property for
    /// them. With the block set, it writes only I001 and I990 with 2.
    /// </summary>
    public class BlocoI
    {
        public RegistroI001 RegI001 { get; set; }

        public class RegistroI001 : RegistroSped
        {
            public RegistroI001() : base(2) { }
            [Campo(2)] public IndMovimento IndMov { get; set; }
        }
    }

    /// <summary>
    /// Only M200 and M600 hang under M001; the layout's other M registers have no property here.
    /// With the block set, the lines run M001, the M200 tree (M200, M205, M210), the M600 tree,
    /// then M990.
    /// </summary>
    public class BlocoM
    {
        public RegistroM001 RegM001 { get; set; }

        public class RegistroM001 : RegistroSped
        {
            public RegistroM001() : base(2) { }
            [Campo(2)] public IndMovimento IndMov { get; set; }
            public RegistroM200 RegM200 { get; set; }
            public RegistroM600 RegM600 { get; set; }
        }

        public class RegistroM200 : RegistroSped
        {
            public RegistroM200() : base(13) { }
            [Campo(2)] public decimal VlTotContNcPer { get; set; }
            [Campo(3)] public decimal VlTotCredDesc { get; set; }
            [Campo(4)] public decimal VlTotCredDescAnt { get; set; }
            [Campo(5)] public decimal VlTotContNcDev { get; set; }
            [Campo(6)] public decimal VlRetNc { get; set; }
            [Campo(7)] public decimal VlOutDedNc { get; set; }
            [Campo(8)] public decimal VlContNcRec { get; set; }
            [Campo(9)] public decimal VlTotContCumPer { get; set; }
            [Campo(10)] public decimal VlRetCum { get; set; }
            [Campo(11)] public decimal VlOutDedCum { get; set; }
            [Campo(12)] public decimal VlContCumRec { get; set; }
            [Campo(13)] public decimal VlTotContRec { get; set; }
            public List<RegistroM205> RegM205s { get; set; } = new List<RegistroM205>();
            public List<RegistroM210> RegM210s { get; set; } = new List<RegistroM210>();
        }

        public class RegistroM205 : RegistroSped
        {
            public RegistroM205() : base(4) { }
            [Campo(2, "00")] public int NumCampo { get; set; }
            [Campo(3, "000000")] public int CodRec { get; set; }
            [Campo(4)] public decimal VlDebito { get; set; }
        }

        /// <summary>
        /// Field 16 is computed from fields 11 to 15 and has no setter, so it cannot disagree with
        /// them. For example, VlContApur 100, VlAjusAcres 10, VlAjusReduc 5 and both deferrals 0
        /// write 105,00. Field 7 has no property and stays empty.
        /// </summary>
        public class RegistroM210 : RegistroSped
        {
            public RegistroM210() : base(16) { }
            [Campo(2, "00")] public int CodCont { get; set; }
            [Campo(3)] public decimal VlRecBrt { get; set; }
            [Campo(4)] public decimal VlBcCont { get; set; }
            [Campo(5)] public decimal VlAjusAcresBcPis { get; set; }
            [Campo(6)] public decimal VlAjusReducBcPis { get; set; }
            [Campo(8, "0.0000")] public decimal? AliqPis { get; set; }
            [Campo(9, "0.000")] public decimal? QuantBcPis { get; set; }
            [Campo(10, "0.0000")] public decimal? AliqPisQuant { get; set; }
            [Campo(11)] public decimal VlContApur { get; set; }
            [Campo(12)] public decimal VlAjusAcres { get; set; }
            [Campo(13)] public decimal VlAjusReduc { get; set; }
            [Campo(14)] public decimal VlContDifer { get; set; }
            [Campo(15)] public decimal VlContDiferAnt { get; set; }
            /// <summary>VL_CONT_PER = VL_CONT_APUR + VL_AJUS_ACRES - VL_AJUS_REDUC - VL_CONT_DIFER + VL_CONT_DIFER_ANT.</summary>
            [Campo(16)] public decimal VlContPer => VlContApur + VlAjusAcres - VlAjusReduc - VlContDifer + VlContDiferAnt;
        }

        public class RegistroM600 : RegistroSped
        {
            public RegistroM600() : base(13) { }
            [Campo(2)] public decimal VlTotContNcPer { get; set; }
            [Campo(3)] public decimal VlTotCredDesc { get; set; }
            [Campo(4)] public decimal VlTotCredDescAnt { get; set; }
            [Campo(5)] public decimal VlTotContNcDev { get; set; }
            [Campo(6)] public decimal VlRetNc { get; set; }
            [Campo(7)] public decimal VlOutDedNc { get; set; }
            [Campo(8)] public decimal VlContNcRec { get; set; }
            [Campo(9)] public decimal VlTotContCumPer { get; set; }
            [Campo(10)] public decimal VlRetCum { get; set; }
            [Campo(11)] public decimal VlOutDedCum { get; set; }
            [Campo(12)] public decimal VlContCumRec { get; set; }
            [Campo(13)] public decimal VlTotContRec { get; set; }
            public List<RegistroM605> RegM605s { get; set; } = new List<RegistroM605>();
            public List<RegistroM610> RegM610s { get; set; } = new List<RegistroM610>();
        }

        public class RegistroM605 : RegistroSped
        {
            public RegistroM605() : base(4) { }
            [Campo(2, "00")] public int NumCampo { get; set; }
            [Campo(3, "000000")] public int CodRec { get; set; }
            [Campo(4)] public decimal VlDebito { get; set; }
        }

        /// <summary>
        /// Field 16 is computed from fields 11 to 15 and has no setter, as in M210. For example,
        /// VlContApur 200 and VlAjusReduc 20, with the rest 0, write 180,00. Fields 5 to 7 have no
        /// property and stay empty.
        /// </summary>
        public class RegistroM610 : RegistroSped
        {
            public RegistroM610() : base(16) { }
            [Campo(2, "00")] public int CodCont { get; set; }
            [Campo(3)] public decimal VlRecBrt { get; set; }
            [Campo(4)] public decimal VlBcCont { get; set; }
            [Campo(8, "0.0000")] public decimal? AliqCofins { get; set; }
            [Campo(9, "0.000")] public decimal? QuantBcCofins { get; set; }
            [Campo(10, "0.0000")] public decimal? AliqCofinsQuant { get; set; }
            [Campo(11)] public decimal VlContApur { get; set; }
            [Campo(12)] public decimal VlAjusAcres { get; set; }
            [Campo(13)] public decimal VlAjusReduc { get; set; }
            [Campo(14)] public decimal VlContDifer { get; set; }
            [Campo(15)] public decimal VlContDiferAnt { get; set; }
            /// <summary>VL_CONT_PER = VL_CONT_APUR + VL_AJUS_ACRES - VL_AJUS_REDUC - VL_CONT_DIFER + VL_CONT_DIFER_ANT.</summary>
            [Campo(16)] public decimal VlContPer => VlContApur + VlAjusAcres - VlAjusReduc - VlContDifer + VlContDiferAnt;
        }
    }

    /// <summary>
    /// The layout places P010 and its registers under P001, but this class has no property for
    /// them. With the block set, it writes only P001 and P990 with 2.
    /// </summary>
    public class BlocoP
    {
        public RegistroP001 RegP001 { get; set; }

        public class RegistroP001 : RegistroSped
        {
            public RegistroP001() : base(2) { }
            [Campo(2)] public IndMovimento IndMov { get; set; }
        }
    }

    /// <summary>
    /// The layout's 1010 and later registers under 1001 have no property here. With the block set,
    /// it writes only 1001 and 1990 with 2.
    /// </summary>
    public class Bloco1
    {
        public Registro1001 Reg1001 { get; set; }

        public class Registro1001 : RegistroSped
        {
            public Registro1001() : base(2) { }
            [Campo(2)] public IndMovimento IndMov { get; set; }
        }
    }
}
