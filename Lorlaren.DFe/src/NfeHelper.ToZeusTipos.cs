/*
 * Converts the business enumerations from Lorlaren.Core.Model, and tax situation codes held as
 * strings, into the matching enum values of the NFe.Classes and DFe.Classes library types. Each
 * method is a stateless one-to-one switch: a caller passes one value and gets one library value
 * back, with no shared state and no required call order. A value with no case falls out of the
 * switch to a NotImplementedException, whose message carries either the enum's GetEnumDescription
 * result or, for the three code converters, the raw code text. The code converters first turn the
 * string into an integer with StrToIntDef and reject -1 with ArgumentException before matching,
 * while the presence converter alone accepts null and returns null.
 */
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using System;
using NFe.Classes.Informacoes.Identificacao.Tipos;
using DFe.Classes.Flags;
using NFe.Classes.Informacoes.Transporte;
using NFe.Classes.Informacoes.Pagamento;
using NFe.Classes.Informacoes.Total;
using NFe.Classes.Informacoes.Destinatario;
using NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.Tipos;
using NFe.Classes.Informacoes.Detalhe.Tributacao.Federal.Tipos;

namespace Lorlaren.DFe
{
    public static partial class NfeHelper
    {
        /// <summary>
        /// Only NFe and NFCe have cases, so any other DfeModelo value skips the switch and reaches
        /// the throw, including an integer cast to the enum that names no member.
        /// </summary>
        internal static ModeloDocumento ToZeusModelo(DfeModelo modelo)
        {
            switch (modelo)
            {
                case DfeModelo.NFe:
                    return ModeloDocumento.NFe;
                case DfeModelo.NFCe:
                    return ModeloDocumento.NFCe;
            }

            // The message is built from the value's GetEnumDescription result. Here
            // NotImplementedException marks a member with no library counterpart, and every
            // converter below uses the same convention.
            throw new NotImplementedException($"Modelo \"{modelo.GetEnumDescription()}\" não implementado");
        }

        /// <summary>
        /// Only Producao and Homologacao are mapped, and any other DfeAmbiente value throws below.
        /// </summary>
        internal static TipoAmbiente ToZeusAmbiente(DfeAmbiente ambiente)
        {
            switch (ambiente)
            {
                case DfeAmbiente.Producao:
                    return TipoAmbiente.Producao;
                case DfeAmbiente.Homologacao:
                    return TipoAmbiente.Homologacao;
            }

            throw new NotImplementedException($"Ambiente \"{ambiente.GetEnumDescription()}\" não implementado");
        }

        /// <summary>
        /// Entrada and Saida map to tnEntrada and tnSaida, and no other DfeTipo value has a
        /// pairing.
        /// </summary>
        internal static TipoNFe ToZeusTipoNFe(DfeTipo tipo)
        {
            switch (tipo)
            {
                case DfeTipo.Entrada:
                    return TipoNFe.tnEntrada;
                case DfeTipo.Saida:
                    return TipoNFe.tnSaida;
            }

            throw new NotImplementedException($"Tipo \"{tipo.GetEnumDescription()}\" não implementado");
        }

        /// <summary>
        /// The pairs are not all name for name. DPEC becomes teEPEC and CONTINGENCIA becomes
        /// teSCAN, while Normal, OFFLINE, FSDA, FSIA, SVCAN and SVCRS keep their names behind the
        /// te prefix. For example, DfeTipoEmissao.DPEC returns TipoEmissao.teEPEC. The switch is
        /// the only link between the two enums, so a renamed or added member on either side needs
        /// its case changed here.
        /// </summary>
        internal static TipoEmissao ToZeusTipoEmissao(DfeTipoEmissao tipo)
        {
            switch (tipo)
            {
                case DfeTipoEmissao.Normal:
                    return TipoEmissao.teNormal;
                case DfeTipoEmissao.DPEC:
                    return TipoEmissao.teEPEC;
                case DfeTipoEmissao.FSDA:
                    return TipoEmissao.teFSDA;
                case DfeTipoEmissao.FSIA:
                    return TipoEmissao.teFSIA;
                case DfeTipoEmissao.OFFLINE:
                    return TipoEmissao.teOffLine;
                case DfeTipoEmissao.CONTINGENCIA:
                    return TipoEmissao.teSCAN;
                case DfeTipoEmissao.SVCAN:
                    return TipoEmissao.teSVCAN;
                case DfeTipoEmissao.SVCRS:
                    return TipoEmissao.teSVCRS;
            }

            throw new NotImplementedException($"Tipo \"{tipo.GetEnumDescription()}\" não implementado");
        }


        /// <summary>
        /// The four purposes Normal, Complementar, Ajuste and Devolucao each map to the fn-prefixed
        /// member of the same name.
        /// </summary>
        internal static FinalidadeNFe ToZeusFinalidade(DfeFinalidade finalidade)
        {
            switch (finalidade)
            {
                case DfeFinalidade.Normal:
                    return FinalidadeNFe.fnNormal;
                case DfeFinalidade.Complementar:
                    return FinalidadeNFe.fnComplementar;
                case DfeFinalidade.Ajuste:
                    return FinalidadeNFe.fnAjuste;
                case DfeFinalidade.Devolucao:
                    return FinalidadeNFe.fnDevolucao;
            }

            throw new NotImplementedException($"Finalidade \"{finalidade.GetEnumDescription()}\" não implementado");
        }

        /// <summary>
        /// This is the only converter written as an extension method and the only one taking a
        /// nullable value. It can therefore be called as presenca.ToZeusPresencaComprador() on an
        /// optional field, and an absent value is carried through.
        /// </summary>
        internal static PresencaComprador? ToZeusPresencaComprador(this DfePresencaComprador? presenca)
        {
            // A missing value is passed back as null rather than being rejected or forced to a
            // member.
            if (presenca == null)
            {
                return null;
            }

            // Seven members map by name to pc-prefixed members; for example,
            // DfePresencaComprador.Teleatendimento yields PresencaComprador.pcTeleatendimento.
            switch (presenca.Value)
            {
                case DfePresencaComprador.Presencial:
                    return PresencaComprador.pcPresencial;
                case DfePresencaComprador.EntregaDomicilio:
                    return PresencaComprador.pcEntregaDomicilio;
                case DfePresencaComprador.Internet:
                    return PresencaComprador.pcInternet;
                case DfePresencaComprador.Nao:
                    return PresencaComprador.pcNao;
                case DfePresencaComprador.PresencialForaEstabelecimento:
                    return PresencaComprador.pcPresencialForaEstabelecimento;
                case DfePresencaComprador.Teleatendimento:
                    return PresencaComprador.pcTeleatendimento;
                case DfePresencaComprador.Outros:
                    return PresencaComprador.pcOutros;
            }

            // This is reached only for a non-null value with no case, so presenca.Value cannot
            // throw here because the null case has already returned.
            throw new NotImplementedException($"Presenca \"{presenca.Value.GetEnumDescription()}\" não implementada");
        }

        /// <summary>
        /// The freight names differ between the enums, so the pairing must be read case by case.
        /// SemOcorrenciaTransporte goes to mfSemFrete, DestinatarioFOB to mfContaDestinatario,
        /// TerceirosCIF to mfContaTerceiros, DestinatarioCIF to mfProprioContaDestinatario,
        /// RemententeFOB to mfProprioContaRemente and RemententeCIF to
        /// mfContaEmitenteOumfContaRemetente. Member names on both sides are used as they stand.
        /// </summary>
        internal static ModalidadeFrete ToZeusModalidadeFrete(DfeModalidadeFrete modalidade)
        {
            switch (modalidade)
            {
                case DfeModalidadeFrete.SemOcorrenciaTransporte:
                    return ModalidadeFrete.mfSemFrete;
                case DfeModalidadeFrete.DestinatarioFOB:
                    return ModalidadeFrete.mfContaDestinatario;
                case DfeModalidadeFrete.TerceirosCIF:
                    return ModalidadeFrete.mfContaTerceiros;
                case DfeModalidadeFrete.DestinatarioCIF:
                    return ModalidadeFrete.mfProprioContaDestinatario;
                case DfeModalidadeFrete.RemententeFOB:
                    return ModalidadeFrete.mfProprioContaRemente;
                case DfeModalidadeFrete.RemententeCIF:
                    return ModalidadeFrete.mfContaEmitenteOumfContaRemetente;
            }

            throw new NotImplementedException($"Modalidade \"{modalidade.GetEnumDescription()}\" não implementada");
        }
        

        /// <summary>
        /// The business member Isento is paired with the library's Isento member.
        /// </summary>
        internal static indIEDest ToZeusContribuinteIcms(ContribuinteIcms contribuinte)
        {
            // Contribuinte maps to ContribuinteICMS and NaoContribuinte to NaoContribuinte, and
            // any value outside the three listed throws.
            switch (contribuinte)
            {
                case ContribuinteIcms.Contribuinte:
                    return indIEDest.ContribuinteICMS;
                case ContribuinteIcms.Isento:
                    return indIEDest.Isento;
                case ContribuinteIcms.NaoContribuinte:
                    return indIEDest.NaoContribuinte;
            }

            throw new NotImplementedException($"Contribuinte \"{contribuinte.GetEnumDescription()}\" não implementado");
        }

        /// <summary>
        /// Thirteen payment forms are paired, and CreditoLoja is the only one renamed, becoming
        /// fpCreditoEmLoja. For example, DfeFormaPagamento.ValeRefeicao returns
        /// FormaPagamento.fpValeRefeicao. Only these thirteen FormaPagamento members can come out
        /// of this converter.
        /// </summary>
        internal static FormaPagamento ToZeusFormaPagamento(DfeFormaPagamento forma)
        {
            switch (forma)
            {
                case DfeFormaPagamento.Dinheiro:
                    return FormaPagamento.fpDinheiro;
                case DfeFormaPagamento.Cheque:
                    return FormaPagamento.fpCheque;
                case DfeFormaPagamento.BoletoBancario:
                    return FormaPagamento.fpBoletoBancario;
                case DfeFormaPagamento.CartaoCredito:
                    return FormaPagamento.fpCartaoCredito;
                case DfeFormaPagamento.CartaoDebito:
                    return FormaPagamento.fpCartaoDebito;
                case DfeFormaPagamento.CreditoLoja:
                    return FormaPagamento.fpCreditoEmLoja;
                case DfeFormaPagamento.DuplicataMercantil:
                    return FormaPagamento.fpDuplicataMercantil;
                case DfeFormaPagamento.SemPagamento:
                    return FormaPagamento.fpSemPagamento;
                case DfeFormaPagamento.Outro:
                    return FormaPagamento.fpOutro;
                case DfeFormaPagamento.ValeAlimentacao:
                    return FormaPagamento.fpValeAlimentacao;
                case DfeFormaPagamento.ValeCombustivel:
                    return FormaPagamento.fpValeCombustivel;
                case DfeFormaPagamento.ValePresente:
                    return FormaPagamento.fpValePresente;
                case DfeFormaPagamento.ValeRefeicao:
                    return FormaPagamento.fpValeRefeicao;
            }

            throw new NotImplementedException($"Forma \"{forma.GetEnumDescription()}\" não implementada");
        }

        /// <summary>
        /// Vista returns ipDetPgVista and Prazo returns ipDetPgPrazo, and nothing else is accepted.
        /// </summary>
        internal static IndicadorPagamentoDetalhePagamento ToZeusIndicadorPagamentoDetalhePagamento(DfeIndicadorPagamentoDetalhePagamento indicador)
        {
            switch (indicador)
            {
                case DfeIndicadorPagamentoDetalhePagamento.Vista:
                    return IndicadorPagamentoDetalhePagamento.ipDetPgVista;
                case DfeIndicadorPagamentoDetalhePagamento.Prazo:
                    return IndicadorPagamentoDetalhePagamento.ipDetPgPrazo;
            }

            throw new NotImplementedException($"Indicador \"{indicador.GetEnumDescription()}\" não implementado");
        }

        /// <summary>
        /// Ten card brands are paired by name with the bc prefix. Any DfeBandeiraCartao member
        /// beyond these ten throws, so bcOutros is the only catch-all this converter returns.
        /// </summary>
        internal static BandeiraCartao ToZeusBandeira(DfeBandeiraCartao bandeira)
        {
            switch (bandeira)
            {
                case DfeBandeiraCartao.MasterCard:
                    return BandeiraCartao.bcMasterCard;
                case DfeBandeiraCartao.Visa:
                    return BandeiraCartao.bcVisa;
                case DfeBandeiraCartao.Aura:
                    return BandeiraCartao.bcAura;
                case DfeBandeiraCartao.AmericanExpress:
                    return BandeiraCartao.bcAmericanExpress;
                case DfeBandeiraCartao.DinersClub:
                    return BandeiraCartao.bcDinersClub;
                case DfeBandeiraCartao.Sorocred:
                    return BandeiraCartao.bcSorocred;
                case DfeBandeiraCartao.Cabal:
                    return BandeiraCartao.bcCabal;
                case DfeBandeiraCartao.Elo:
                    return BandeiraCartao.bcElo;
                case DfeBandeiraCartao.Hipercard:
                    return BandeiraCartao.bcHipercard;
                case DfeBandeiraCartao.Outros:
                    return BandeiraCartao.bcOutros;
            }

            throw new NotImplementedException($"Bandeira \"{bandeira.GetEnumDescription()}\" não implementada");
        }

        /// <summary>
        /// Six ISSQN regimes map to members whose ISS prefix becomes RTISS; for example,
        /// DfeRegTribIssqn.ISSCooperativa returns RegTribISSQN.RTISSCooperativa.
        /// </summary>
        internal static RegTribISSQN ToZeusDfeRegTribIssqn(DfeRegTribIssqn regime)
        {
            switch (regime)
            {
                case DfeRegTribIssqn.ISSMEI:
                    return RegTribISSQN.RTISSMEI;
                case DfeRegTribIssqn.ISSMEEPP:
                    return RegTribISSQN.RTISSMEEPP;
                case DfeRegTribIssqn.ISSEstimativa:
                    return RegTribISSQN.RTISSEstimativa;
                case DfeRegTribIssqn.ISSCooperativa:
                    return RegTribISSQN.RTISSCooperativa;
                case DfeRegTribIssqn.ISSMicroempresaMunicipal:
                    return RegTribISSQN.RTISSMicroempresaMunicipal;
                case DfeRegTribIssqn.ISSSociedadeProfissionais:
                    return RegTribISSQN.RTISSSociedadeProfissionais;
            }

            throw new NotImplementedException($"Regime \"{regime.GetEnumDescription()}\" não implementado");
        }

        /// <summary>
        /// Nine origins are paired. On the foreign-goods side MercadoInterno becomes
        /// AdquiridaBrasil, so EstrangeiraAdquiridaMercadoInterno returns
        /// OmEstrangeiraAdquiridaBrasil. NacionalConteudoImportacaoInferior40 pairs with
        /// OmNacionalConteudoImportacaoInferiorIgual40. Unlike most converters here, the parameter
        /// type is OrigemMercadoriaNF rather than a Dfe-prefixed enum.
        /// </summary>
        internal static OrigemMercadoria ToZeusOrigemMercadoriaNF(OrigemMercadoriaNF origem)
        {
            switch (origem)
            {
                case OrigemMercadoriaNF.Nacional:
                    return OrigemMercadoria.OmNacional;
                case OrigemMercadoriaNF.EstrangeiraAdquiridaMercadoInterno:
                    return OrigemMercadoria.OmEstrangeiraAdquiridaBrasil;
                case OrigemMercadoriaNF.EstrangeiraAdquiridaMercadoInternoSemSimilar:
                    return OrigemMercadoria.OmEstrangeiraAdquiridaBrasilSemSimilar;
                case OrigemMercadoriaNF.EstrangeiraImportacaoDireta:
                    return OrigemMercadoria.OmEstrangeiraImportacaoDireta;
                case OrigemMercadoriaNF.EstrangeiraImportacaoDiretaSemSimilar:
                    return OrigemMercadoria.OmEstrangeiraImportacaoDiretaSemSimilar;
                case OrigemMercadoriaNF.NacionalConteudoImportacaoInferior40:
                    return OrigemMercadoria.OmNacionalConteudoImportacaoInferiorIgual40;
                case OrigemMercadoriaNF.NacionalConteudoImportacaoSuperior40:
                    return OrigemMercadoria.OmNacionalConteudoImportacaoSuperior40;
                case OrigemMercadoriaNF.NacionalConteudoImportacaoSuperior70:
                    return OrigemMercadoria.OmNacionalConteudoImportacaoSuperior70;
                case OrigemMercadoriaNF.NacionalProcessosBasicos:
                    return OrigemMercadoria.OmNacionalProcessosBasicos;
            }

            throw new NotImplementedException($"Origem \"{origem.GetEnumDescription()}\" não implementada");
        }

        /// <summary>
        /// Four ways of setting the ICMS base each map to the Dbi-prefixed member of the same name.
        /// </summary>
        internal static DeterminacaoBaseIcms ToZeusDeterminacaoBaseIcms(DfeDeterminacaoBaseIcms determinacao)
        {
            switch (determinacao)
            {
                case DfeDeterminacaoBaseIcms.MargemValorAgregado:
                    return DeterminacaoBaseIcms.DbiMargemValorAgregado;
                case DfeDeterminacaoBaseIcms.Pauta:
                    return DeterminacaoBaseIcms.DbiPauta;
                case DfeDeterminacaoBaseIcms.ValorOperacao:
                    return DeterminacaoBaseIcms.DbiValorOperacao;
                case DfeDeterminacaoBaseIcms.PrecoTabelado:
                    return DeterminacaoBaseIcms.DbiPrecoTabelado;
            }

            throw new NotImplementedException($"Determinação \"{determinacao.GetEnumDescription()}\" não implementada");
        }

        /// <summary>
        /// The business PrecoTabelado member is paired with the library's
        /// DbisPrecoTabelado member.
        /// </summary>
        internal static DeterminacaoBaseIcmsSt ToZeusDeterminacaoBaseIcmsSt(DfeDeterminacaoBaseIcmsSt determinacao)
        {
            // Seven ST base methods map to Dbis-prefixed members. This enum pair is separate from
            // the plain ICMS base above, so a value of one cannot be passed to the other. The
            // plain base spells its member ValorOperacao, while this one uses ValordaOperacao.
            switch (determinacao)
            {
                case DfeDeterminacaoBaseIcmsSt.ListaNegativa:
                    return DeterminacaoBaseIcmsSt.DbisListaNegativa;
                case DfeDeterminacaoBaseIcmsSt.ListaNeutra:
                    return DeterminacaoBaseIcmsSt.DbisListaNeutra;
                case DfeDeterminacaoBaseIcmsSt.ListaPositiva:
                    return DeterminacaoBaseIcmsSt.DbisListaPositiva;
                case DfeDeterminacaoBaseIcmsSt.MargemValorAgregado:
                    return DeterminacaoBaseIcmsSt.DbisMargemValorAgregado;
                case DfeDeterminacaoBaseIcmsSt.Pauta:
                    return DeterminacaoBaseIcmsSt.DbisPauta;
                case DfeDeterminacaoBaseIcmsSt.PrecoTabelado:
                    return DeterminacaoBaseIcmsSt.DbisPrecoTabelado;
                case DfeDeterminacaoBaseIcmsSt.ValordaOperacao:
                    return DeterminacaoBaseIcmsSt.DbisValordaOperacao;
            }

            throw new NotImplementedException($"Determinação \"{determinacao.GetEnumDescription()}\" não implementada");
        }

        /// <summary>
        /// Thirteen exemption reasons map by name to Mdi-prefixed members. The one exception is
        /// OlimpiadasRio2016, which pairs with the singular MdiOlimpiadaRio2016.
        /// </summary>
        internal static MotivoDesoneracaoIcms ToZeusMotivoDesoneracaoIcms(DfeMotivoDesoneracaoIcms motivo)
        {
            switch (motivo)
            {
                case DfeMotivoDesoneracaoIcms.AmazoniaLivreComercio:
                    return MotivoDesoneracaoIcms.MdiAmazoniaLivreComercio;
                case DfeMotivoDesoneracaoIcms.DeficienteCondutor:
                    return MotivoDesoneracaoIcms.MdiDeficienteCondutor;
                case DfeMotivoDesoneracaoIcms.DeficienteFisico:
                    return MotivoDesoneracaoIcms.MdiDeficienteFisico;
                case DfeMotivoDesoneracaoIcms.DeficienteNaoCondutor:
                    return MotivoDesoneracaoIcms.MdiDeficienteNaoCondutor;
                case DfeMotivoDesoneracaoIcms.DiplomaticoConsular:
                    return MotivoDesoneracaoIcms.MdiDiplomaticoConsular;
                case DfeMotivoDesoneracaoIcms.FrotistaLocadora:
                    return MotivoDesoneracaoIcms.MdiFrotistaLocadora;
                case DfeMotivoDesoneracaoIcms.OlimpiadasRio2016:
                    return MotivoDesoneracaoIcms.MdiOlimpiadaRio2016;
                case DfeMotivoDesoneracaoIcms.Outros:
                    return MotivoDesoneracaoIcms.MdiOutros;
                case DfeMotivoDesoneracaoIcms.ProdutorAgropecuario:
                    return MotivoDesoneracaoIcms.MdiProdutorAgropecuario;
                case DfeMotivoDesoneracaoIcms.SolicitadoPeloFisco:
                    return MotivoDesoneracaoIcms.MdiSolicitadoPeloFisco;
                case DfeMotivoDesoneracaoIcms.Suframa:
                    return MotivoDesoneracaoIcms.MdiSuframa;
                case DfeMotivoDesoneracaoIcms.Taxi:
                    return MotivoDesoneracaoIcms.MdiTaxi;
                case DfeMotivoDesoneracaoIcms.VendaOrgaosPublicos:
                    return MotivoDesoneracaoIcms.MdiVendaOrgaosPublicos;
            }

            throw new NotImplementedException($"Motivo \"{motivo.GetEnumDescription()}\" não implementado");
        }

        /// <summary>
        /// The CST arrives as text, is converted with StrToIntDef using -1 as the default, and then
        /// the integer is matched. Because the match is on the number, texts that StrToIntDef reads
        /// as the same integer select the same member, for example "0" and "00" if both parse to 0.
        /// </summary>
        internal static Csticms ToToZeusIcmsCst(string cst)
        {
            var cstNum = cst.StrToIntDef(-1);
            // -1 is the failure value and is compared by value, so any text whose conversion gives
            // -1 is rejected here too. This raises ArgumentException rather than
            // NotImplementedException, which lets callers tell unreadable text from a readable
            // code that has no case.
            if (cstNum == -1)
            {
                throw new ArgumentException($"Não é possível converter \"{cst}\" para inteiro (CST de Icms)");
            }

            // Only the eleven listed codes have members. An integer that converts fine but is not
            // listed, such as 45, reaches the NotImplementedException, which echoes the original
            // text.
            switch (cstNum)
            {
                case 0:
                    return Csticms.Cst00;
                case 10:
                    return Csticms.Cst10;
                case 20:
                    return Csticms.Cst20;
                case 30:
                    return Csticms.Cst30;
                case 40:
                    return Csticms.Cst40;
                case 41:
                    return Csticms.Cst41;
                case 50:
                    return Csticms.Cst50;
                case 51:
                    return Csticms.Cst51;
                case 60:
                    return Csticms.Cst60;
                case 70:
                    return Csticms.Cst70;
                case 90:
                    return Csticms.Cst90;
            }

            throw new NotImplementedException($"Cst de ICMS \"{cst}\" não implementado");
        }

        /// <summary>
        /// The check has the same two stages as the ICMS CST converter: text to integer with -1 as
        /// the failure value, then a switch over ten accepted codes (101 to 103, 201 to 203, 300,
        /// 400, 500 and 900).
        /// </summary>
        internal static Csosnicms ToZeusIcmsCsosn(string csosn)
        {
            var csosnNum = csosn.StrToIntDef(-1);
            if (csosnNum == -1)
            {
                throw new ArgumentException($"Não é possível converter \"{csosn}\" para inteiro (Csosn)");
            }

            // For example, "201" converts to 201 and returns Csosn201, while "204" converts but
            // has no case and throws NotImplementedException with "204" in the message.
            switch (csosnNum)
            {
                case 101:
                    return Csosnicms.Csosn101;
                case 102:
                    return Csosnicms.Csosn102;
                case 103:
                    return Csosnicms.Csosn103;
                case 201:
                    return Csosnicms.Csosn201;
                case 202:
                    return Csosnicms.Csosn202;
                case 203:
                    return Csosnicms.Csosn203;
                case 300:
                    return Csosnicms.Csosn300;
                case 400:
                    return Csosnicms.Csosn400;
                case 500:
                    return Csosnicms.Csosn500;
                case 900:
                    return Csosnicms.Csosn900;
            }

            throw new NotImplementedException($"Csosn \"{csosn}\" não implementado");
        }

        /// <summary>
        /// IPI CSTs follow the same two-stage pattern, with fourteen accepted codes: 0 to 5, 49 to
        /// 55, and 99.
        /// </summary>
        internal static CSTIPI ToZeusIpiCst(string cst)
        {
            var cstNum = cst.StrToIntDef(-1);
            if (cstNum == -1)
            {
                throw new ArgumentException($"Não é possível converter \"{cst}\" para inteiro (CST de IPI)");
            }

            // Because the match is on the integer, "05" lands on case 5 and returns ipi05,
            // provided StrToIntDef reads it as 5. By contrast, "06" converts to 6, has no case and
            // throws with "06" in the message.
            switch (cstNum)
            {
                case 0:
                    return CSTIPI.ipi00;
                case 1:
                    return CSTIPI.ipi01;
                case 2:
                    return CSTIPI.ipi02;
                case 3:
                    return CSTIPI.ipi03;
                case 4:
                    return CSTIPI.ipi04;
                case 5:
                    return CSTIPI.ipi05;
                case 49:
                    return CSTIPI.ipi49;
                case 50:
                    return CSTIPI.ipi50;
                case 51:
                    return CSTIPI.ipi51;
                case 52:
                    return CSTIPI.ipi52;
                case 53:
                    return CSTIPI.ipi53;
                case 54:
                    return CSTIPI.ipi54;
                case 55:
                    return CSTIPI.ipi55;
                case 99:
                    return CSTIPI.ipi99;
            }

            throw new NotImplementedException($"Cst de IPI \"{cst}\" não implementado");
        }
    }
}
