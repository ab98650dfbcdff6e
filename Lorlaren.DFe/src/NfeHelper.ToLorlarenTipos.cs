/*
 * Converts values read from the NFe library's classes and enums into the program's Core.Model
 * types. The methods are static extension methods with no shared state, so they can be called in
 * any order. ToLorlarenEvento builds one DfeEvento from a processed event, and each other method
 * translates one enum through a switch with one case per listed member. A value with no case
 * throws NotImplementedException, with a message built from GetEnumDescription. The CSOSN mapper
 * instead falls back to "900", and the nullable presence mapper returns null for an absent value.
 * The three ToLorlarenString overloads return numeric code strings instead of model enums.
 */
namespace Lorlaren.DFe
{
    public static partial class NfeHelper
    {
        /// <summary>
        /// Builds the program's event record from a processed event. The chain
        /// procEvento.evento.infEvento.detEvento is read with no null checks, so a missing level
        /// raises NullReferenceException instead of giving a partial record.
        /// </summary>
        internal static Core.Model.DfeEvento ToLorlarenEvento(this NFe.Classes.Servicos.Consulta.procEventoNFe procEvento)
        {
            // Every field is read straight from infEvento except Motivo, which reads detEvento.
            // Both key fields pass through the same OnlyNumber call with two false flags.
            // TipoEvento goes through Convert.ToInt64, which on an enum yields its underlying
            // number, so the record stores a number and not the member's name; compare it with the
            // library enum only after casting back. Motivo takes xCorrecao only for ECCe and xJust
            // for every other event type, so for those types it holds whatever xJust holds.
            return new Core.Model.DfeEvento()
            {
                DataHora = procEvento.evento.infEvento.dhEvento,
                ChaveDfe = Lorlaren.Tools.Funcoes.OnlyNumber(procEvento.evento.infEvento.chNFe, false, false),
                ChaveEvento = Lorlaren.Tools.Funcoes.OnlyNumber(procEvento.evento.infEvento.Id, false, false),
                TipoEvento = System.Convert.ToInt64(procEvento.evento.infEvento.tpEvento),
                Motivo = procEvento.evento.infEvento.tpEvento == NFe.Classes.Servicos.Enums.TipoEventoNFe.ECCe ?
                                procEvento.evento.infEvento.detEvento.xCorrecao : procEvento.evento.infEvento.detEvento.xJust
            };
        }

        /// <summary>
        /// Only the NFe and NFCe models are supported, and any other document model throws.
        /// </summary>
        internal static Core.Model.DfeModelo ToLorlarenModelo(this global::DFe.Classes.Flags.ModeloDocumento modelo)
        {
            // Cases are matched one by one instead of casting between the two enums. The library
            // and model enums may number their members differently, and a cast would pair members
            // by number rather than by name.
            switch (modelo)
            {
                // The two models accepted here are the same two that CalcularChaveNfe accepts. A
                // document read through this mapper can therefore have its key computed without
                // reaching that method's ArgumentException. Adding a case here without adding the
                // model to that method's array would give a record whose key cannot be computed.
                case global::DFe.Classes.Flags.ModeloDocumento.NFe: return Core.Model.DfeModelo.NFe;
                case global::DFe.Classes.Flags.ModeloDocumento.NFCe: return Core.Model.DfeModelo.NFCe;
            }
            // Any value without a case ends here, including members the library adds later and
            // integers cast to the enum. The message shows the enum's description text, and the
            // caller sees NotImplementedException.
            throw new System.NotImplementedException($"Modelo \"{Lorlaren.Tools.Funcoes.GetEnumDescription(modelo)}\" não implementado");
        }
        /// <summary>
        /// Production and homologation are mapped one-to-one, and any other environment value
        /// throws.
        /// </summary>
        internal static Core.Model.DfeAmbiente ToLorlarenAmbiente(this global::DFe.Classes.Flags.TipoAmbiente ambiente)
        {
            // As in the model mapper, both cases return directly. Every other value, including
            // integers cast to TipoAmbiente, drops to the throw below.
            switch (ambiente)
            {
                // Producao and Homologacao keep the same member names in both enums, so this pair
                // can be checked by eye.
                case global::DFe.Classes.Flags.TipoAmbiente.Producao: return Core.Model.DfeAmbiente.Producao;
                case global::DFe.Classes.Flags.TipoAmbiente.Homologacao: return Core.Model.DfeAmbiente.Homologacao;
            }
            // The throwing mappers in this class use NotImplementedException rather than
            // ArgumentException. A caller that wants to skip an unknown value has to catch that
            // type. The text inside the quotes is whatever GetEnumDescription returns for the
            // value.
            throw new System.NotImplementedException($"Ambiente \"{Lorlaren.Tools.Funcoes.GetEnumDescription(ambiente)}\" não implementado");
        }
        // NFe / NFCe
        internal static Core.Model.DfeTipo ToLorlarenTipo(this NFe.Classes.Informacoes.Identificacao.Tipos.TipoNFe tipo)
        {
            // Only entry and exit are mapped. The model members are the library names without the
            // tn prefix, so tnEntrada gives Entrada and tnSaida gives Saida.
            switch (tipo)
            {
                case NFe.Classes.Informacoes.Identificacao.Tipos.TipoNFe.tnEntrada: return Core.Model.DfeTipo.Entrada;
                case NFe.Classes.Informacoes.Identificacao.Tipos.TipoNFe.tnSaida: return Core.Model.DfeTipo.Saida;
            }
            throw new System.NotImplementedException($"Tipo \"{Lorlaren.Tools.Funcoes.GetEnumDescription(tipo)}\" não implementado");
        }
        // NFe / NFCe
        internal static Core.Model.DfeTipoEmissao ToLorlarenTipoEmissao(this NFe.Classes.Informacoes.Identificacao.Tipos.TipoEmissao tipo)
        {
            // Eight emission types are mapped one-to-one by name, and each contingency variant
            // keeps its own model member.
            switch (tipo)
            {
                // teNormal gives the mixed-case Normal, while the other seven cases map to
                // upper-case model members.
                case NFe.Classes.Informacoes.Identificacao.Tipos.TipoEmissao.teNormal: return Core.Model.DfeTipoEmissao.Normal;
                // teSCAN and teEPEC are the two cases whose model names differ from the library
                // names: teSCAN becomes CONTINGENCIA and teEPEC becomes DPEC. A search for SCAN or
                // EPEC in the model enum finds nothing, so trace these two types from this switch.
                case NFe.Classes.Informacoes.Identificacao.Tipos.TipoEmissao.teSCAN: return Core.Model.DfeTipoEmissao.CONTINGENCIA;
                case NFe.Classes.Informacoes.Identificacao.Tipos.TipoEmissao.teEPEC: return Core.Model.DfeTipoEmissao.DPEC;
                case NFe.Classes.Informacoes.Identificacao.Tipos.TipoEmissao.teFSIA: return Core.Model.DfeTipoEmissao.FSIA;
                case NFe.Classes.Informacoes.Identificacao.Tipos.TipoEmissao.teOffLine: return Core.Model.DfeTipoEmissao.OFFLINE;
                case NFe.Classes.Informacoes.Identificacao.Tipos.TipoEmissao.teFSDA: return Core.Model.DfeTipoEmissao.FSDA;
                case NFe.Classes.Informacoes.Identificacao.Tipos.TipoEmissao.teSVCRS: return Core.Model.DfeTipoEmissao.SVCRS;
                case NFe.Classes.Informacoes.Identificacao.Tipos.TipoEmissao.teSVCAN: return Core.Model.DfeTipoEmissao.SVCAN;
            }
            // Any emission type outside the eight cases stops the conversion here, and the message
            // carries the library member's description.
            throw new System.NotImplementedException($"Tipo \"{Lorlaren.Tools.Funcoes.GetEnumDescription(tipo)}\" não implementado");
        }
        /// <summary>
        /// Each purpose maps to the model member with the same name minus the fn prefix; for
        /// example, fnDevolucao gives Devolucao.
        /// </summary>
        internal static Core.Model.DfeFinalidade ToLorlarenFinalidade(this NFe.Classes.Informacoes.Identificacao.Tipos.FinalidadeNFe finalidade)
        {
            // Four purposes are mapped by name, and an unlisted purpose throws.
            switch (finalidade)
            {
                case NFe.Classes.Informacoes.Identificacao.Tipos.FinalidadeNFe.fnNormal: return Core.Model.DfeFinalidade.Normal;
                case NFe.Classes.Informacoes.Identificacao.Tipos.FinalidadeNFe.fnComplementar: return Core.Model.DfeFinalidade.Complementar;
                case NFe.Classes.Informacoes.Identificacao.Tipos.FinalidadeNFe.fnAjuste: return Core.Model.DfeFinalidade.Ajuste;
                case NFe.Classes.Informacoes.Identificacao.Tipos.FinalidadeNFe.fnDevolucao: return Core.Model.DfeFinalidade.Devolucao;
            }
            throw new System.NotImplementedException($"Finalidade \"{Lorlaren.Tools.Funcoes.GetEnumDescription(finalidade)}\" não implementado");
        }
        /// <summary>
        /// This is the only mapper that takes a nullable. An absent presence maps to null instead
        /// of throwing, and only a present value outside the listed cases reaches the throw.
        /// </summary>
        internal static Core.Model.DfePresencaComprador? ToLorlarenPresencaComprador(this NFe.Classes.Informacoes.Identificacao.Tipos.PresencaComprador? presenca)
        {
            // HasValue is checked before Value is read, because reading Value on an empty nullable
            // throws InvalidOperationException. The null return lets a document without presence
            // data still convert.
            if (!presenca.HasValue)
                return null;
            switch (presenca.Value)
            {
                // pcPresencial and pcPresencialForaEstabelecimento are separate cases with
                // separate model members, so the second is never folded into the first.
                case NFe.Classes.Informacoes.Identificacao.Tipos.PresencaComprador.pcPresencial: return Core.Model.DfePresencaComprador.Presencial;
                case NFe.Classes.Informacoes.Identificacao.Tipos.PresencaComprador.pcPresencialForaEstabelecimento: return Core.Model.DfePresencaComprador.PresencialForaEstabelecimento;
                case NFe.Classes.Informacoes.Identificacao.Tipos.PresencaComprador.pcInternet: return Core.Model.DfePresencaComprador.Internet;
                case NFe.Classes.Informacoes.Identificacao.Tipos.PresencaComprador.pcNao: return Core.Model.DfePresencaComprador.Nao;
                // pcTeleatendimento and pcEntregaDomicilio drop the pc prefix like the other
                // cases, giving Teleatendimento and EntregaDomicilio.
                case NFe.Classes.Informacoes.Identificacao.Tipos.PresencaComprador.pcTeleatendimento: return Core.Model.DfePresencaComprador.Teleatendimento;
                case NFe.Classes.Informacoes.Identificacao.Tipos.PresencaComprador.pcEntregaDomicilio: return Core.Model.DfePresencaComprador.EntregaDomicilio;
                // pcOutros maps to Outros, yet a present value outside these seven cases still
                // throws below instead of falling into Outros.
                case NFe.Classes.Informacoes.Identificacao.Tipos.PresencaComprador.pcOutros: return Core.Model.DfePresencaComprador.Outros;
            }
            throw new System.NotImplementedException($"Presenca \"{Lorlaren.Tools.Funcoes.GetEnumDescription(presenca.Value)}\" não implementada");
        }
        /// <summary>
        /// Six freight modes are mapped by name with no default, so an unlisted mode throws.
        /// </summary>
        internal static Core.Model.DfeModalidadeFrete ToLorlarenModalidadeFrete(this NFe.Classes.Informacoes.Transporte.ModalidadeFrete modalidade)
        {
            switch (modalidade)
            {
                // The library names say who pays, and the model names add a CIF or FOB suffix, so
                // the pairing cannot be inferred from the names alone. The account-of-sender case
                // gives RemententeCIF, while own transport by the sender gives RemententeFOB. For
                // the recipient it runs the other way, giving DestinatarioFOB and DestinatarioCIF.
                // Keep each pair exactly as written when editing.
                case NFe.Classes.Informacoes.Transporte.ModalidadeFrete.mfSemFrete: return Core.Model.DfeModalidadeFrete.SemOcorrenciaTransporte;
                case NFe.Classes.Informacoes.Transporte.ModalidadeFrete.mfContaEmitenteOumfContaRemetente: return Core.Model.DfeModalidadeFrete.RemententeCIF;
                case NFe.Classes.Informacoes.Transporte.ModalidadeFrete.mfContaDestinatario: return Core.Model.DfeModalidadeFrete.DestinatarioFOB;
                // For third parties, only TerceirosCIF is produced by this switch.
                case NFe.Classes.Informacoes.Transporte.ModalidadeFrete.mfContaTerceiros: return Core.Model.DfeModalidadeFrete.TerceirosCIF;
                case NFe.Classes.Informacoes.Transporte.ModalidadeFrete.mfProprioContaRemente: return Core.Model.DfeModalidadeFrete.RemententeFOB;
                case NFe.Classes.Informacoes.Transporte.ModalidadeFrete.mfProprioContaDestinatario: return Core.Model.DfeModalidadeFrete.DestinatarioCIF;
            }
            throw new System.NotImplementedException($"Modalidade \"{Lorlaren.Tools.Funcoes.GetEnumDescription(modalidade)}\" não implementada");
        }
        /// <summary>
        /// Three recipient ICMS-taxpayer indicators are handled, and any other value throws.
        /// </summary>
        internal static Core.Model.ContribuinteIcms ToLorlarenContribuinteIcms(this NFe.Classes.Informacoes.Destinatario.indIEDest contribuinte)
        {
            // The three indicators map by name except ContribuinteICMS, which becomes the model's
            // Contribuinte. Any value outside these three reaches the throw below.
            switch (contribuinte)
            {
                case NFe.Classes.Informacoes.Destinatario.indIEDest.ContribuinteICMS: return Core.Model.ContribuinteIcms.Contribuinte;
                case NFe.Classes.Informacoes.Destinatario.indIEDest.Isento: return Core.Model.ContribuinteIcms.Isento;
                case NFe.Classes.Informacoes.Destinatario.indIEDest.NaoContribuinte: return Core.Model.ContribuinteIcms.NaoContribuinte;
            }
            throw new System.NotImplementedException($"Contribuinte \"{Lorlaren.Tools.Funcoes.GetEnumDescription(contribuinte)}\" não implementado");
        }
        /// <summary>
        /// Named ToPatheraFormaPagamento rather than following the ToLorlaren pattern of its
        /// siblings; callers bind to this name. Thirteen payment forms are mapped.
        /// </summary>
        internal static Core.Model.DfeFormaPagamento ToPatheraFormaPagamento(this NFe.Classes.Informacoes.Pagamento.FormaPagamento forma)
        {
            // Most cases drop the fp prefix and keep the rest of the name. fpCreditoEmLoja, which
            // becomes CreditoLoja, is the one pair whose remaining names differ.
            switch (forma)
            {
                case NFe.Classes.Informacoes.Pagamento.FormaPagamento.fpDinheiro: return Core.Model.DfeFormaPagamento.Dinheiro;
                case NFe.Classes.Informacoes.Pagamento.FormaPagamento.fpCheque: return Core.Model.DfeFormaPagamento.Cheque;
                case NFe.Classes.Informacoes.Pagamento.FormaPagamento.fpBoletoBancario: return Core.Model.DfeFormaPagamento.BoletoBancario;
                case NFe.Classes.Informacoes.Pagamento.FormaPagamento.fpCartaoCredito: return Core.Model.DfeFormaPagamento.CartaoCredito;
                case NFe.Classes.Informacoes.Pagamento.FormaPagamento.fpCartaoDebito: return Core.Model.DfeFormaPagamento.CartaoDebito;
                case NFe.Classes.Informacoes.Pagamento.FormaPagamento.fpCreditoEmLoja: return Core.Model.DfeFormaPagamento.CreditoLoja;
                case NFe.Classes.Informacoes.Pagamento.FormaPagamento.fpValeAlimentacao: return Core.Model.DfeFormaPagamento.ValeAlimentacao;
                case NFe.Classes.Informacoes.Pagamento.FormaPagamento.fpDuplicataMercantil: return Core.Model.DfeFormaPagamento.DuplicataMercantil;
                // fpSemPagamento is a listed case and returns SemPagamento, so a document with no
                // payment converts without throwing.
                case NFe.Classes.Informacoes.Pagamento.FormaPagamento.fpSemPagamento: return Core.Model.DfeFormaPagamento.SemPagamento;
                case NFe.Classes.Informacoes.Pagamento.FormaPagamento.fpOutro: return Core.Model.DfeFormaPagamento.Outro;
                case NFe.Classes.Informacoes.Pagamento.FormaPagamento.fpValeCombustivel: return Core.Model.DfeFormaPagamento.ValeCombustivel;
                case NFe.Classes.Informacoes.Pagamento.FormaPagamento.fpValeRefeicao: return Core.Model.DfeFormaPagamento.ValeRefeicao;
                case NFe.Classes.Informacoes.Pagamento.FormaPagamento.fpValePresente: return Core.Model.DfeFormaPagamento.ValePresente;
            }
            // A payment form outside the thirteen above throws here instead of falling back to
            // fpOutros. One new form in an incoming document therefore stops the whole conversion
            // at this call.
            throw new System.NotImplementedException($"Forma \"{Lorlaren.Tools.Funcoes.GetEnumDescription(forma)}\" não implementada");
        }
        // NFe / NFCe
        internal static Core.Model.DfeIndicadorPagamentoDetalhePagamento ToLorlarenIndicadorPagamentoDetalhePagamento(
            this NFe.Classes.Informacoes.Identificacao.Tipos.IndicadorPagamentoDetalhePagamento indicador)
        {
            // Only ipdVista and ipdPrazo are handled, and anything else throws.
            switch (indicador)
            {
                // ipDetPgVista gives Vista and ipDetPgPrazo gives Prazo, so the model names drop
                // the ipDetPg prefix.
                case NFe.Classes.Informacoes.Identificacao.Tipos.IndicadorPagamentoDetalhePagamento.ipDetPgVista: return Core.Model.DfeIndicadorPagamentoDetalhePagamento.Vista;
                case NFe.Classes.Informacoes.Identificacao.Tipos.IndicadorPagamentoDetalhePagamento.ipDetPgPrazo: return Core.Model.DfeIndicadorPagamentoDetalhePagamento.Prazo;
            }
            throw new System.NotImplementedException($"Indicador \"{Lorlaren.Tools.Funcoes.GetEnumDescription(indicador)}\" não implementado");
        }
        /// <summary>
        /// Maps the card brand of a payment. Ten brands are listed, and each model member is the
        /// library name without its bc prefix, so bcAmericanExpress gives AmericanExpress.
        /// </summary>
        internal static Core.Model.DfeBandeiraCartao ToLorlarenBandeira(this NFe.Classes.Informacoes.Pagamento.BandeiraCartao bandeira)
        {
            switch (bandeira)
            {
                case NFe.Classes.Informacoes.Pagamento.BandeiraCartao.bcVisa: return Core.Model.DfeBandeiraCartao.Visa;
                case NFe.Classes.Informacoes.Pagamento.BandeiraCartao.bcMasterCard: return Core.Model.DfeBandeiraCartao.MasterCard;
                case NFe.Classes.Informacoes.Pagamento.BandeiraCartao.bcAmericanExpress: return Core.Model.DfeBandeiraCartao.AmericanExpress;
                case NFe.Classes.Informacoes.Pagamento.BandeiraCartao.bcSorocred: return Core.Model.DfeBandeiraCartao.Sorocred;
                case NFe.Classes.Informacoes.Pagamento.BandeiraCartao.bcDinersClub: return Core.Model.DfeBandeiraCartao.DinersClub;
                case NFe.Classes.Informacoes.Pagamento.BandeiraCartao.bcElo: return Core.Model.DfeBandeiraCartao.Elo;
                case NFe.Classes.Informacoes.Pagamento.BandeiraCartao.bcHipercard: return Core.Model.DfeBandeiraCartao.Hipercard;
                case NFe.Classes.Informacoes.Pagamento.BandeiraCartao.bcAura: return Core.Model.DfeBandeiraCartao.Aura;
                case NFe.Classes.Informacoes.Pagamento.BandeiraCartao.bcCabal: return Core.Model.DfeBandeiraCartao.Cabal;
                case NFe.Classes.Informacoes.Pagamento.BandeiraCartao.bcOutros: return Core.Model.DfeBandeiraCartao.Outros;
            }
            // An unlisted brand throws instead of being reported as bcOutros, even though that
            // member is mapped above.
            throw new System.NotImplementedException($"Bandeira \"{Lorlaren.Tools.Funcoes.GetEnumDescription(bandeira)}\" não implementada");
        }
        /// <summary>
        /// Unlike its siblings, this method's name keeps the Dfe prefix of the model type, so
        /// callers bind to ToLorlarenDfeRegTribIssqn. Six ISSQN regimes are mapped, and any other
        /// value throws.
        /// </summary>
        internal static Core.Model.DfeRegTribIssqn ToLorlarenDfeRegTribIssqn(this NFe.Classes.Informacoes.Total.RegTribISSQN regime)
        {
            switch (regime)
            {
                // Library members carry an "RTISS" prefix and model members an "ISS" prefix. Each pair
                // is written out by hand, so a search for the same name across both enums will not
                // find its counterpart.
                case NFe.Classes.Informacoes.Total.RegTribISSQN.RTISSMicroempresaMunicipal: return Core.Model.DfeRegTribIssqn.ISSMicroempresaMunicipal;
                case NFe.Classes.Informacoes.Total.RegTribISSQN.RTISSEstimativa: return Core.Model.DfeRegTribIssqn.ISSEstimativa;
                case NFe.Classes.Informacoes.Total.RegTribISSQN.RTISSSociedadeProfissionais: return Core.Model.DfeRegTribIssqn.ISSSociedadeProfissionais;
                case NFe.Classes.Informacoes.Total.RegTribISSQN.RTISSCooperativa: return Core.Model.DfeRegTribIssqn.ISSCooperativa;
                case NFe.Classes.Informacoes.Total.RegTribISSQN.RTISSMEI: return Core.Model.DfeRegTribIssqn.ISSMEI;
                // RTISSMEEPP gives ISSMEEPP. Like the other five cases, it keeps the rest of its
                // name after the prefix swap.
                case NFe.Classes.Informacoes.Total.RegTribISSQN.RTISSMEEPP: return Core.Model.DfeRegTribIssqn.ISSMEEPP;
            }
            throw new System.NotImplementedException($"Regime \"{Lorlaren.Tools.Funcoes.GetEnumDescription(regime)}\" não implementado");
        }
        /// <summary>
        /// All nine listed origins are mapped by name, and an unlisted origin throws below.
        /// </summary>
        internal static Core.Model.OrigemMercadoriaNF ToLorlarenOrigemMercadoriaNF(this NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.Tipos.OrigemMercadoria origem)
        {
            // Nine origins are listed, each paired by hand with a model member.
            switch (origem)
            {
                case NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.Tipos.OrigemMercadoria.OmNacional: return Core.Model.OrigemMercadoriaNF.Nacional;
                case NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.Tipos.OrigemMercadoria.OmEstrangeiraImportacaoDireta: return Core.Model.OrigemMercadoriaNF.EstrangeiraImportacaoDireta;
                // The library name says AdquiridaBrasil where the model name says
                // AdquiridaMercadoInterno, here and in the SemSimilar case below, so these names
                // do not match text for text.
                case NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.Tipos.OrigemMercadoria.OmEstrangeiraAdquiridaBrasil: return Core.Model.OrigemMercadoriaNF.EstrangeiraAdquiridaMercadoInterno;
                case NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.Tipos.OrigemMercadoria.OmNacionalConteudoImportacaoSuperior40: return Core.Model.OrigemMercadoriaNF.NacionalConteudoImportacaoSuperior40;
                case NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.Tipos.OrigemMercadoria.OmNacionalProcessosBasicos: return Core.Model.OrigemMercadoriaNF.NacionalProcessosBasicos;
                // The library member says InferiorIgual40 and the model member says Inferior40,
                // and the two are paired here despite that difference.
                case NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.Tipos.OrigemMercadoria.OmNacionalConteudoImportacaoInferiorIgual40: return Core.Model.OrigemMercadoriaNF.NacionalConteudoImportacaoInferior40;
                case NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.Tipos.OrigemMercadoria.OmEstrangeiraImportacaoDiretaSemSimilar: return Core.Model.OrigemMercadoriaNF.EstrangeiraImportacaoDiretaSemSimilar;
                case NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.Tipos.OrigemMercadoria.OmEstrangeiraAdquiridaBrasilSemSimilar: return Core.Model.OrigemMercadoriaNF.EstrangeiraAdquiridaMercadoInternoSemSimilar;
                // OmNacionalConteudoImportacaoSuperior70 is the last listed origin and gives
                // NacionalConteudoImportacaoSuperior70, dropping only the Om prefix.
                case NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.Tipos.OrigemMercadoria.OmNacionalConteudoImportacaoSuperior70: return Core.Model.OrigemMercadoriaNF.NacionalConteudoImportacaoSuperior70;
            }
            throw new System.NotImplementedException($"Origem \"{Lorlaren.Tools.Funcoes.GetEnumDescription(origem)}\" não implementada");
        }
        /// <summary>
        /// Maps the ICMS base-calculation method, not the ST one. Four methods are listed, and each
        /// model member is the library name without the Dbi prefix.
        /// </summary>
        internal static Core.Model.DfeDeterminacaoBaseIcms ToLorlarenDeterminacaoBaseIcms(this NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.Tipos.DeterminacaoBaseIcms determinacao)
        {
            switch (determinacao)
            {
                case NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.Tipos.DeterminacaoBaseIcms.DbiMargemValorAgregado: return Core.Model.DfeDeterminacaoBaseIcms.MargemValorAgregado;
                case NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.Tipos.DeterminacaoBaseIcms.DbiPauta: return Core.Model.DfeDeterminacaoBaseIcms.Pauta;
                case NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.Tipos.DeterminacaoBaseIcms.DbiPrecoTabelado: return Core.Model.DfeDeterminacaoBaseIcms.PrecoTabelado;
                case NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.Tipos.DeterminacaoBaseIcms.DbiValorOperacao: return Core.Model.DfeDeterminacaoBaseIcms.ValorOperacao;
            }
            throw new System.NotImplementedException($"Determinação \"{Lorlaren.Tools.Funcoes.GetEnumDescription(determinacao)}\" não implementada");
        }
        /// <summary>
        /// The ST determination enum has seven members, three of which (the negative, positive
        /// and neutral lists) have no counterpart in the non-ST enum. The two mappers and their
        /// enums are not interchangeable.
        /// </summary>
        internal static Core.Model.DfeDeterminacaoBaseIcmsSt ToLorlarenDeterminacaoBaseIcmsSt(this NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.Tipos.DeterminacaoBaseIcmsSt determinacao)
        {
            switch (determinacao)
            {
                case NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.Tipos.DeterminacaoBaseIcmsSt.DbisMargemValorAgregado: return Core.Model.DfeDeterminacaoBaseIcmsSt.MargemValorAgregado;
                case NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.Tipos.DeterminacaoBaseIcmsSt.DbisPauta: return Core.Model.DfeDeterminacaoBaseIcmsSt.Pauta;
                case NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.Tipos.DeterminacaoBaseIcmsSt.DbisPrecoTabelado: return Core.Model.DfeDeterminacaoBaseIcmsSt.PrecoTabelado;
                // DbisValordaOperacao becomes ValordaOperacao, spelled with "da", while the non-ST
                // mapper produces ValorOperacao. The two spellings belong to different model
                // enums.
                case NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.Tipos.DeterminacaoBaseIcmsSt.DbisValordaOperacao: return Core.Model.DfeDeterminacaoBaseIcmsSt.ValordaOperacao;
                case NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.Tipos.DeterminacaoBaseIcmsSt.DbisListaNegativa: return Core.Model.DfeDeterminacaoBaseIcmsSt.ListaNegativa;
                case NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.Tipos.DeterminacaoBaseIcmsSt.DbisListaPositiva: return Core.Model.DfeDeterminacaoBaseIcmsSt.ListaPositiva;
                // The three list cases give ListaNegativa, ListaPositiva and ListaNeutra, dropping
                // the Dbis prefix like the four cases above them.
                case NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.Tipos.DeterminacaoBaseIcmsSt.DbisListaNeutra: return Core.Model.DfeDeterminacaoBaseIcmsSt.ListaNeutra;
            }
            throw new System.NotImplementedException($"Determinação \"{Lorlaren.Tools.Funcoes.GetEnumDescription(determinacao)}\" não implementada");
        }
        /// <summary>
        /// Thirteen exemption reasons are listed. Each model member is the library name without the
        /// Mdi prefix, except MdiOlimpiadaRio2016, which becomes OlimpiadasRio2016.
        /// </summary>
        internal static Core.Model.DfeMotivoDesoneracaoIcms ToLorlarenMotivoDesoneracaoIcms(this NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.Tipos.MotivoDesoneracaoIcms motivo)
        {
            switch (motivo)
            {
                case NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.Tipos.MotivoDesoneracaoIcms.MdiTaxi: return Core.Model.DfeMotivoDesoneracaoIcms.Taxi;
                case NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.Tipos.MotivoDesoneracaoIcms.MdiDeficienteFisico: return Core.Model.DfeMotivoDesoneracaoIcms.DeficienteFisico;
                case NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.Tipos.MotivoDesoneracaoIcms.MdiProdutorAgropecuario: return Core.Model.DfeMotivoDesoneracaoIcms.ProdutorAgropecuario;
                case NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.Tipos.MotivoDesoneracaoIcms.MdiFrotistaLocadora: return Core.Model.DfeMotivoDesoneracaoIcms.FrotistaLocadora;
                case NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.Tipos.MotivoDesoneracaoIcms.MdiDiplomaticoConsular: return Core.Model.DfeMotivoDesoneracaoIcms.DiplomaticoConsular;
                case NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.Tipos.MotivoDesoneracaoIcms.MdiAmazoniaLivreComercio: return Core.Model.DfeMotivoDesoneracaoIcms.AmazoniaLivreComercio;
                case NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.Tipos.MotivoDesoneracaoIcms.MdiOutros: return Core.Model.DfeMotivoDesoneracaoIcms.Outros;
                // MdiSuframa comes after MdiOutros in the switch. Case order has no effect,
                // because each case returns at once.
                case NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.Tipos.MotivoDesoneracaoIcms.MdiSuframa: return Core.Model.DfeMotivoDesoneracaoIcms.Suframa;
                case NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.Tipos.MotivoDesoneracaoIcms.MdiVendaOrgaosPublicos: return Core.Model.DfeMotivoDesoneracaoIcms.VendaOrgaosPublicos;
                case NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.Tipos.MotivoDesoneracaoIcms.MdiSolicitadoPeloFisco: return Core.Model.DfeMotivoDesoneracaoIcms.SolicitadoPeloFisco;
                case NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.Tipos.MotivoDesoneracaoIcms.MdiDeficienteCondutor: return Core.Model.DfeMotivoDesoneracaoIcms.DeficienteCondutor;
                case NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.Tipos.MotivoDesoneracaoIcms.MdiDeficienteNaoCondutor: return Core.Model.DfeMotivoDesoneracaoIcms.DeficienteNaoCondutor;
                case NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.Tipos.MotivoDesoneracaoIcms.MdiOlimpiadaRio2016: return Core.Model.DfeMotivoDesoneracaoIcms.OlimpiadasRio2016;
            }
            // An unlisted exemption reason throws instead of being reported as mdiOutros, even
            // though that member is mapped above.
            throw new System.NotImplementedException($"Motivo \"{Lorlaren.Tools.Funcoes.GetEnumDescription(motivo)}\" não implementado");
        }
        /// <summary>
        /// Converts the ICMS CST enum to its two-digit code. Several library members share one
        /// code: Cst10 and CstPart10 both give "10", Cst41 and CstRep41 both give "41", and Cst90
        /// and CstPart90 both give "90". The string therefore cannot be mapped back to the enum
        /// member it came from, so keep the enum wherever that distinction matters.
        /// </summary>
        internal static string ToLorlarenString(this NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.Tipos.Csticms cst)
        {
            // This switch returns a code string rather than a model enum. It and the other two
            // ToLorlarenString overloads are told apart only by the enum type of the value they
            // are called on, chosen at compile time.
            switch (cst)
            {
                // Codes are returned as strings so the leading zero survives. Cst00 yields "00",
                // which an integer would collapse to 0.
                case NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.Tipos.Csticms.Cst00: return "00";
                case NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.Tipos.Csticms.CstPart10: return "10";
                case NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.Tipos.Csticms.Cst10: return "10";
                case NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.Tipos.Csticms.Cst20: return "20";
                case NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.Tipos.Csticms.Cst30: return "30";
                case NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.Tipos.Csticms.Cst40: return "40";
                case NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.Tipos.Csticms.Cst41: return "41";
                case NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.Tipos.Csticms.CstRep41: return "41";
                case NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.Tipos.Csticms.Cst50: return "50";
                case NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.Tipos.Csticms.Cst51: return "51";
                case NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.Tipos.Csticms.Cst60: return "60";
                case NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.Tipos.Csticms.Cst61: return "61";
                case NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.Tipos.Csticms.Cst70: return "70";
                case NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.Tipos.Csticms.Cst90: return "90";
                // With CstPart90 included, the fifteen listed library members give twelve distinct
                // codes.
                case NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.Tipos.Csticms.CstPart90: return "90";
            }
            // The message names ICMS, which keeps it apart from the IPI overload's message built
            // on the same pattern.
            throw new System.NotImplementedException($"Cst de ICMS \"{Lorlaren.Tools.Funcoes.GetEnumDescription(cst)}\" não implementado");
        }
        /// <summary>
        /// Converts the CSOSN enum to its three-digit code string. For example, Csosn101 gives
        /// "101".
        /// </summary>
        internal static string ToLorlarenString(this NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.Tipos.Csosnicms csosn)
        {
            // CSOSN codes have three digits, so no leading zero is at stake. The result is still a
            // string, so all three ToLorlarenString overloads return the same type.
            switch (csosn)
            {
                case NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.Tipos.Csosnicms.Csosn101: return "101";
                case NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.Tipos.Csosnicms.Csosn102: return "102";
                case NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.Tipos.Csosnicms.Csosn103: return "103";
                case NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.Tipos.Csosnicms.Csosn201: return "201";
                case NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.Tipos.Csosnicms.Csosn202: return "202";
                case NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.Tipos.Csosnicms.Csosn203: return "203";
                case NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.Tipos.Csosnicms.Csosn300: return "300";
                case NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.Tipos.Csosnicms.Csosn400: return "400";
                case NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.Tipos.Csosnicms.Csosn500: return "500";
                // Csosn900 returns "900" through its own case, and the return below gives the same
                // string for every unlisted value. A caller therefore cannot tell the two apart
                // from the result.
                case NFe.Classes.Informacoes.Detalhe.Tributacao.Estadual.Tipos.Csosnicms.Csosn900: return "900";
            }
            // Unlike every other mapper in this class, an unlisted CSOSN value does not throw
            // here. It is returned as "900", so an unexpected value from the library is stored as
            // if it were Csosn900 and no error reaches the caller.
            return "900";
        }
        /// <summary>
        /// Maps the federal IPI situation code, not the state ICMS one. This is the only
        /// ToLorlarenString overload whose enum lives under Tributacao.Federal.
        /// </summary>
        internal static string ToLorlarenString(this NFe.Classes.Informacoes.Detalhe.Tributacao.Federal.Tipos.CSTIPI cst)
        {
            switch (cst)
            {
                // IPI CST codes are returned as two-digit strings. The mapped set is 00 to 05, 49
                // to 55, and 99, and any other member throws below.
                case NFe.Classes.Informacoes.Detalhe.Tributacao.Federal.Tipos.CSTIPI.ipi00: return "00";
                case NFe.Classes.Informacoes.Detalhe.Tributacao.Federal.Tipos.CSTIPI.ipi01: return "01";
                case NFe.Classes.Informacoes.Detalhe.Tributacao.Federal.Tipos.CSTIPI.ipi02: return "02";
                case NFe.Classes.Informacoes.Detalhe.Tributacao.Federal.Tipos.CSTIPI.ipi03: return "03";
                case NFe.Classes.Informacoes.Detalhe.Tributacao.Federal.Tipos.CSTIPI.ipi04: return "04";
                case NFe.Classes.Informacoes.Detalhe.Tributacao.Federal.Tipos.CSTIPI.ipi05: return "05";
                // The codes jump from "05" to "49", and no code in between is returned by this
                // switch.
                case NFe.Classes.Informacoes.Detalhe.Tributacao.Federal.Tipos.CSTIPI.ipi49: return "49";
                case NFe.Classes.Informacoes.Detalhe.Tributacao.Federal.Tipos.CSTIPI.ipi50: return "50";
                case NFe.Classes.Informacoes.Detalhe.Tributacao.Federal.Tipos.CSTIPI.ipi51: return "51";
                case NFe.Classes.Informacoes.Detalhe.Tributacao.Federal.Tipos.CSTIPI.ipi52: return "52";
                case NFe.Classes.Informacoes.Detalhe.Tributacao.Federal.Tipos.CSTIPI.ipi53: return "53";
                case NFe.Classes.Informacoes.Detalhe.Tributacao.Federal.Tipos.CSTIPI.ipi54: return "54";
                case NFe.Classes.Informacoes.Detalhe.Tributacao.Federal.Tipos.CSTIPI.ipi55: return "55";
                // ipi99 is the only code above 55. It is not a catch-all, since unlisted members
                // still throw below.
                case NFe.Classes.Informacoes.Detalhe.Tributacao.Federal.Tipos.CSTIPI.ipi99: return "99";
            }
            // An IPI member with no case stops the conversion here, unlike the CSOSN overload,
            // which falls back to a code.
            throw new System.NotImplementedException($"Cst de IPI \"{Lorlaren.Tools.Funcoes.GetEnumDescription(cst)}\" não implementado");
        }
    }
}
