/*
 * Converts an NF-e process document (nfeProc), already deserialized into NFe.Classes objects, into
 * the application's Dfe model, including its people, references, addresses, transport, billing,
 * payment, totals and items. A single extension method does the whole job top to bottom and calls
 * one NfeHelper mapping helper per enum translation. The header is filled first because Serie,
 * Numero and the emission date set there feed the Observacao text of every Pessoa built later. The
 * issuer must also exist before the recipient and the carrier, since their notes quote the
 * issuer's name. Sessao.Current and Configuracao.Current are read as shared state throughout.
 */
using Lorlaren.Business;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using System;
using System.Linq;

namespace Lorlaren.DFe
{
    public static partial class NfeHelper
    {
        /// <summary>
        /// Extension method that turns an authorized NF-e process (nfeProc) into a Dfe for import.
        /// It reads the current session's company and the current configuration, so both must be
        /// set before it is called. NFe.infNFe, ide and emit are read without null checks and must
        /// be present. The conversion throws on the first value it cannot map, such as a UF that is
        /// not a UnidadeFederativa member or a medicine group without dates, and then no Dfe is
        /// returned.
        /// </summary>
        public static Dfe ToLorlarenDfe(this NFe.Classes.nfeProc nfeproc)
        {
            // DocumentosReferenciados is added to further down without ever being created here, so
            // the Dfe constructor must supply it. Lists that are assigned later, such as Itens,
            // replace whatever the constructor gave, and only when the file has entries for them.
            var dfe = new Dfe();
            // The document always belongs to the company of the logged-in session, whoever issued
            // it.
            dfe.IdEmpresa = Sessao.Current.Acesso.Empresa.Id;
            // The flag is set to true on every Dfe this method returns, whatever the model, status
            // or issuer, and nothing later changes it.
            dfe.ImportacaoXml = true;

            //Cabeçalho
            dfe.Modelo = ToLorlarenModelo(nfeproc.NFe.infNFe.ide.mod);

            // Authorized is the default. Only cStat 101 turns it into Cancelada, and the denial
            // codes 110, 205, 301 and 303 into Denegada. Any other code, or a file with no protocol
            // at all, keeps Autorizada.
            dfe.Status = DfeStatus.Emitido;
            // The ?. chain lets a bare NFe without protNFe or infProt reach this test without a
            // NullReferenceException. The comparison is on a nullable, so a missing cStat also
            // skips the switch and the status stays DfeStatus.Emitido from the line above.
            if (nfeproc.protNFe?.infProt?.cStat != null)
            {
                // Worked case: cStat 100 matches no case label, so nothing is assigned and the Dfe
                // stays Emitido. cStat 110 falls through the stacked labels to Denegado, the same
                // as 205, 301 and 303.
                switch (nfeproc.protNFe.infProt.cStat)
                {
                    case 101:
                        dfe.Status = DfeStatus.Cancelado;
                        break;
                    case 110:
                    case 205:
                    case 301:
                    case 303:
                        dfe.Status = DfeStatus.Denegado;
                        break;
                }
            }

            // Versao is the layout version attribute on infNFe, while VersaoAplicativo below is
            // the issuing program's version taken from ide.verProc.
            dfe.Versao = nfeproc.NFe.infNFe.versao;
            dfe.VersaoAplicativo = nfeproc.NFe.infNFe.ide.verProc;
            // Serie and Numero are later formatted as D3 and D9 in every Observacao note. For
            // example, series 1 and number 1234 give "001-000001234".
            dfe.Serie = nfeproc.NFe.infNFe.ide.serie;
            dfe.Numero = nfeproc.NFe.infNFe.ide.nNF;
            // DataHoraEmissao is stored here and reused later. It is the fallback for
            // DataHoraOperacao just below, for installment due dates and for the ISSQN competence
            // date. Its date part also appears as dd/MM/yyyy in the Observacao notes.
            dfe.DataHoraEmissao = nfeproc.NFe.infNFe.ide.dhEmi;
            // When the file has no exit or entry time (dhSaiEnt), the operation time falls back to
            // the emission time.
            dfe.DataHoraOperacao = nfeproc.NFe.infNFe.ide.dhSaiEnt ?? nfeproc.NFe.infNFe.ide.dhEmi;
            // Only the name is filled and no Id is set, so this is a new NaturezaOperacao object
            // that carries the natOp text. It is not matched to any stored record here.
            dfe.NaturezaOperacao = new NaturezaOperacao
            {
                Nome = nfeproc.NFe.infNFe.ide.natOp
            };
            // Each of these file enums is translated by its own NfeHelper helper into the matching
            // Dfe enum type, rather than being cast across types.
            dfe.Ambiente = ToLorlarenAmbiente(nfeproc.NFe.infNFe.ide.tpAmb);
            dfe.Tipo = ToLorlarenTipo(nfeproc.NFe.infNFe.ide.tpNF);
            dfe.TipoEmissao = ToLorlarenTipoEmissao(nfeproc.NFe.infNFe.ide.tpEmis);
            dfe.Finalidade = ToLorlarenFinalidade(nfeproc.NFe.infNFe.ide.finNFe);
            // Only cfConsumidorFinal gives true. The normal-operation member, or any other member
            // of ConsumidorFinal, gives false.
            dfe.IsConsumidorFinal = nfeproc.NFe.infNFe.ide.indFinal == NFe.Classes.Informacoes.Identificacao.Tipos.ConsumidorFinal.cfConsumidorFinal;
            dfe.PresencaComprador = ToLorlarenPresencaComprador(nfeproc.NFe.infNFe.ide.indPres);
            // A missing infAdic group gives empty strings here rather than null.
            dfe.InformacoesComplementares = nfeproc.NFe.infNFe.infAdic?.infCpl ?? string.Empty;
            dfe.InformacoesAdicionaisFisco = nfeproc.NFe.infNFe.infAdic?.infAdFisco ?? string.Empty;

            // The consumer name and document on the coupon are filled only for NFC-e. CNPJ is
            // preferred over CPF, and both are empty when the file has no dest group.
            if (dfe.Modelo == DfeModelo.NFCe)
            {
                dfe.CnpjCupom = nfeproc.NFe.infNFe.dest?.CNPJ ?? nfeproc.NFe.infNFe.dest?.CPF ?? string.Empty;
                // For any model other than NFC-e, CnpjCupom and NomeCupom are not touched and keep
                // whatever the Dfe constructor gave them, even when the file does have a dest
                // group.
                dfe.NomeCupom = nfeproc.NFe.infNFe.dest?.xNome ?? string.Empty;
            }

            // The access key comes from the Id attribute, which in the NF-e layout has a letter
            // prefix before the 44 digits. Only the digits are kept.
            dfe.ChaveAcesso = Funcoes.OnlyNumber(nfeproc.NFe.infNFe.Id ?? string.Empty, false, false).TrimOrNull();

            // ProtocoloEmissao and MsgEmissaoMensagem below are null when the file carries no
            // protNFe or infProt. Unlike MsgEmissaoCodigo, both are stored without trimming.
            dfe.ProtocoloEmissao = nfeproc.protNFe?.infProt?.nProt;
            // string.Format turns a null cMsg into an empty string, so TrimOrNull always gets a
            // string.
            dfe.MsgEmissaoCodigo = string.Format("{0}", nfeproc.protNFe?.infProt?.cMsg).TrimOrNull();
            dfe.MsgEmissaoMensagem = nfeproc.protNFe?.infProt?.xMsg;

            // Both contingency fields are copied without looking at tpEmis. They hold whatever the
            // ide group carries, including null when the file has none.
            dfe.DataHoraContingencia = nfeproc.NFe.infNFe.ide.dhCont;
            dfe.JustificativaContingencia = nfeproc.NFe.infNFe.ide.xJust;

            // Issuer record. IdEmpresa stays null, so the record is shared, unless the
            // configuration keeps registrations separate per company. The Cnpj field holds the CPF
            // when the issuer has no CNPJ, and the person type follows whichever one was present.
            dfe.Emitente = new Pessoa
            {
                IdEmpresa = !Configuracao.Current.PadraoCadastroSeparadoEmpresa ? (int?)null : Sessao.Current.Acesso.Empresa.Id,
                Cnpj = nfeproc.NFe.infNFe.emit.CNPJ ?? nfeproc.NFe.infNFe.emit.CPF,
                InscricaoEstadual = nfeproc.NFe.infNFe.emit.IE ?? string.Empty,
                TipoPessoa = nfeproc.NFe.infNFe.emit.CNPJ != null ? TipoPessoa.Juridica : TipoPessoa.Fisica,
                ContribuinteIcms = nfeproc.NFe.infNFe.emit.IE.IsNotNull() ? ContribuinteIcms.Contribuinte : ContribuinteIcms.NaoContribuinte,
                RegimeTributario = nfeproc.NFe.infNFe.emit.CRT == NFe.Classes.Informacoes.Emitente.CRT.RegimeNormal ? RegimeTributario.LucroPresumido : RegimeTributario.SimplesNacional,
                NomeFantasia = nfeproc.NFe.infNFe.emit.xFant,
                RazaoSocial = nfeproc.NFe.infNFe.emit.xNome,
                IsFornecedor = true,
                Observacao = $"Cadastro gerado na importação dos dados da NFe \"{dfe.Serie:D3}-{dfe.Numero:D9}\" de \"{dfe.DataHoraEmissao:dd/MM/yyyy}\", emitida por \"{nfeproc.NFe.infNFe.emit.xNome}\"",
                Enderecos = nfeproc.NFe.infNFe.emit.enderEmit != null ? new System.Collections.Generic.List<PessoaEndereco>
                                  {
                                      new PessoaEndereco
                                      {
                                          // The issuer gets at most one address, marked Principal.
                                          // It is left empty when enderEmit is absent.
                                          Tipo = TipoEndereco.Padrao,
                                          Endereco = new Endereco
                                          {
                                              Logradouro = nfeproc.NFe.infNFe.emit.enderEmit.xLgr ?? string.Empty,
                                              Numero = nfeproc.NFe.infNFe.emit.enderEmit.nro ?? string.Empty,
                                              Bairro = nfeproc.NFe.infNFe.emit.enderEmit.xBairro ?? string.Empty,
                                              Complemento = nfeproc.NFe.infNFe.emit.enderEmit.xCpl ?? string.Empty,
                                              Cep = nfeproc.NFe.infNFe.emit.enderEmit.CEP ?? string.Empty,
                                              Cidade = new Cidade
                                              {
                                                  Ibge = nfeproc.NFe.infNFe.emit.enderEmit.cMun,
                                                  Nome = nfeproc.NFe.infNFe.emit.enderEmit.xMun,
                                                  Uf = (UnidadeFederativa)Enum.Parse(typeof(UnidadeFederativa), nfeproc.NFe.infNFe.emit.enderEmit.ProxyUF)
                                              }
                                          }
                                      }
                                  } : new System.Collections.Generic.List<PessoaEndereco>(),
                Telefones = nfeproc.NFe.infNFe.emit.enderEmit?.fone != null ? new System.Collections.Generic.List<Telefone>()
                                {
                                    new Telefone{ Nome="Importado Automaticamente", Numero = nfeproc.NFe.infNFe.emit.enderEmit.fone.Value.ToString() }
                                } : new System.Collections.Generic.List<Telefone>(),
            };
            // This is an exact ordinal string comparison. The issuer document and the session
            // company's CNPJ must be stored in the same format, both digits-only or both
            // punctuated, or own issue is not detected.
            dfe.EmissaoPropria = string.Equals(dfe.Emitente.Cnpj, Sessao.Current.Acesso.Empresa.Cnpj);

            // The recipient stays null when the file has no dest group, which happens for example
            // on an NF-e or NFC-e with no identified consumer.
            dfe.Destinatario = null;
            // The recipient is built like the issuer but with a few different rules.
            // ContribuinteIcms comes from indIEDest through a helper rather than from whether IE
            // is present. NomeFantasia and RazaoSocial both take xNome. RegimeTributario is not
            // set. The UF is parsed from enderDest.UF rather than from a proxy property. For
            // comparison, the issuer gets LucroPresumido only when CRT is RegimeNormal and
            // SimplesNacional for every other CRT. The recipient's Observacao quotes
            // dfe.Emitente.RazaoSocial, so the issuer must already be built at this point.
            if (nfeproc.NFe.infNFe.dest != null)
            {
                // Recipient record. It is built the same way as the issuer, except that the
                // document falls back to an empty string when neither CNPJ nor CPF is present.
                dfe.Destinatario = new Pessoa
                {
                    IdEmpresa = !Configuracao.Current.PadraoCadastroSeparadoEmpresa ? (int?)null : Sessao.Current.Acesso.Empresa.Id,
                    Cnpj = nfeproc.NFe.infNFe.dest.CNPJ ?? nfeproc.NFe.infNFe.dest.CPF ?? string.Empty,
                    InscricaoEstadual = nfeproc.NFe.infNFe.dest.IE ?? string.Empty,
                    TipoPessoa = nfeproc.NFe.infNFe.dest.CNPJ != null ? TipoPessoa.Juridica : TipoPessoa.Fisica,
                    ContribuinteIcms = nfeproc.NFe.infNFe.dest.indIEDest.HasValue ? ToLorlarenContribuinteIcms(nfeproc.NFe.infNFe.dest.indIEDest.Value) : ContribuinteIcms.NaoContribuinte,
                    NomeFantasia = nfeproc.NFe.infNFe.dest.xNome ?? string.Empty,
                    RazaoSocial = nfeproc.NFe.infNFe.dest.xNome ?? string.Empty,
                    IsCliente = true,
                    Observacao = $"Cadastro gerado na importação dos dados da NFe \"{dfe.Serie:D3}-{dfe.Numero:D9}\" de \"{dfe.DataHoraEmissao:dd/MM/yyyy}\", emitida por \"{dfe.Emitente.RazaoSocial}\"",
                    Enderecos = nfeproc.NFe.infNFe.dest.enderDest != null ? new System.Collections.Generic.List<PessoaEndereco>
                                  {
                                      new PessoaEndereco
                                      {
                                          // As with the issuer, the address is single, marked
                                          // Principal, and its UF must parse as a
                                          // UnidadeFederativa name.
                                          Tipo = TipoEndereco.Padrao,
                                          Endereco = new Endereco
                                          {
                                              Logradouro = nfeproc.NFe.infNFe.dest.enderDest.xLgr ?? string.Empty,
                                              Numero = nfeproc.NFe.infNFe.dest.enderDest.nro ?? string.Empty,
                                              Bairro = nfeproc.NFe.infNFe.dest.enderDest.xBairro ?? string.Empty,
                                              Complemento = nfeproc.NFe.infNFe.dest.enderDest.xCpl ?? string.Empty,
                                              Cep = nfeproc.NFe.infNFe.dest.enderDest.CEP ?? string.Empty,
                                              Cidade = new Cidade
                                              {
                                                  Ibge = nfeproc.NFe.infNFe.dest.enderDest.cMun,
                                                  Nome = nfeproc.NFe.infNFe.dest.enderDest.xMun,
                                                  Uf = (UnidadeFederativa)Enum.Parse(typeof(UnidadeFederativa), nfeproc.NFe.infNFe.dest.enderDest.UF)
                                              }
                                          }
                                      }
                                  } : new System.Collections.Generic.List<PessoaEndereco>(),
                    Email = nfeproc.NFe.infNFe.dest.email ?? string.Empty,
                    Telefones = nfeproc.NFe.infNFe.dest.enderDest?.fone != null ? new System.Collections.Generic.List<Telefone>()
                                {
                                    new Telefone{ Nome="Importado Automaticamente", Numero = nfeproc.NFe.infNFe.dest.enderDest.fone.Value.ToString() }
                                } : new System.Collections.Generic.List<Telefone>()
                };
            }

            // Each NFref element is checked for every kind of reference independently, so one
            // element may add more than one referenced document.
            if (nfeproc.NFe.infNFe.ide.NFref != null && nfeproc.NFe.infNFe.ide.NFref.Any())
            {
                // Elements are handled in file order, and each one can add up to five references,
                // one per kind. For example, an element holding both refNFe and refCTe adds two
                // entries, one NFe and one CTe. An element with none of the five filled adds
                // nothing.
                foreach (var nFref in nfeproc.NFe.infNFe.ide.NFref)
                {
                    if (nFref.refNFe.IsNotNull())
                    {
                        // Every child built in this method gets a back-reference to its owner,
                        // such as Dfe = dfe here and DfeItem = item or Pagamento = detalhe further
                        // down, so the graph can be navigated in both directions.
                        dfe.DocumentosReferenciados.Add(new DfeDoctoReferenciado
                        {
                            Dfe = dfe,
                            ModeloReferenciado = DfeModeloDoctoReferenciado.NFe,
                            ChaveNFe = nFref.refNFe
                        });
                    }
                    // A paper note with number zero is treated as absent and skipped.
                    if (nFref.refNF != null && nFref.refNF.nNF > 0)
                    {
                        // Convert.ToInt32 turns mod into its numeric value, and ToString stores
                        // that number as text, so Modelo holds digits. Uf keeps whatever
                        // cUF.ToString() returns and is not parsed into UnidadeFederativa. AnoMes,
                        // Cnpj, Serie and Numero are copied unchanged.
                        dfe.DocumentosReferenciados.Add(new DfeDoctoReferenciado
                        {
                            Dfe = dfe,
                            ModeloReferenciado = DfeModeloDoctoReferenciado.NotaFiscal,
                            NotaFiscal = new DfeDoctoReferenciadoNotaFiscal
                            {
                                Uf = nFref.refNF.cUF.ToString(),
                                AnoMes = nFref.refNF.AAMM,
                                Cnpj = nFref.refNF.CNPJ,
                                Modelo = Convert.ToInt32(nFref.refNF.mod).ToString(),
                                Serie = nFref.refNF.serie,
                                Numero = nFref.refNF.nNF,
                            }
                        });
                    }
                    // A producer note with number zero is treated as absent and skipped.
                    if (nFref.refNFP != null && nFref.refNFP.nNF > 0)
                    {
                        // The producer's document is taken with CPF first and CNPJ second. A
                        // producer with only a CNPJ still gets it, and one with neither gets null
                        // rather than an empty string. The IE is copied without a fallback.
                        dfe.DocumentosReferenciados.Add(new DfeDoctoReferenciado
                        {
                            Dfe = dfe,
                            ModeloReferenciado = DfeModeloDoctoReferenciado.NotaProdutor,
                            NotaProdutor = new DfeDoctoReferenciadoNotaFiscalProdutor
                            {
                                Uf = nFref.refNFP.cUF.ToString(),
                                AnoMes = nFref.refNFP.AAMM,
                                Cnpj = nFref.refNFP.CPF ?? nFref.refNFP.CNPJ,
                                Ie = nFref.refNFP.IE,
                                Modelo = Convert.ToInt32(nFref.refNFP.mod).ToString(),
                                Serie = nFref.refNFP.serie,
                                Numero = nFref.refNFP.nNF
                            }
                        });
                    }
                    // A referenced CT-e key is stored in ChaveNFe too. Only ModeloReferenciado
                    // tells it apart from an NF-e key.
                    if (nFref.refCTe.IsNotNull())
                    {
                        // The key is stored exactly as given, with none of the digit filtering
                        // applied to the Dfe's own ChaveAcesso.
                        dfe.DocumentosReferenciados.Add(new DfeDoctoReferenciado
                        {
                            Dfe = dfe,
                            ModeloReferenciado = DfeModeloDoctoReferenciado.CTe,
                            ChaveNFe = nFref.refCTe
                        });
                    }
                    // As with the paper notes, an ECF reference with nECF 0 is skipped. nCOO is
                    // not checked, so a coupon with COO 0 is still added as long as its ECF number
                    // is positive.
                    if (nFref.refECF != null && nFref.refECF.nECF > 0)
                    {
                        // The ECF model is copied as it is, without the Convert.ToInt32 step used
                        // for the paper and producer notes.
                        dfe.DocumentosReferenciados.Add(new DfeDoctoReferenciado
                        {
                            Dfe = dfe,
                            ModeloReferenciado = DfeModeloDoctoReferenciado.CupomFiscalECF,
                            DadosEcf = new DfeDoctoReferenciadoEcf
                            {
                                Modelo = nFref.refECF.mod,
                                NumeroEcf = nFref.refECF.nECF,
                                NumeroCoo = nFref.refECF.nCOO
                            }
                        });
                    }
                }
            }

            // The delivery address is built only when it has a street (xLgr). City Id is set to 0,
            // and an IBGE code of 0 stands for a missing cMun.
            dfe.EnderecoEntrega = nfeproc.NFe.infNFe.entrega?.xLgr != null ? new DfeEndereco
            {
                Dfe = dfe,
                Tipo = DfeEnderecoTipo.Entrega,
                Endereco = new Endereco
                {
                    Logradouro = nfeproc.NFe.infNFe.entrega?.xLgr ?? string.Empty,
                    Numero = nfeproc.NFe.infNFe.entrega?.nro ?? string.Empty,
                    Bairro = nfeproc.NFe.infNFe.entrega?.xBairro ?? string.Empty,
                    Complemento = nfeproc.NFe.infNFe.entrega?.xCpl ?? string.Empty,
                    PontoReferencia = string.Concat(nfeproc.NFe.infNFe.entrega?.fone, " ", nfeproc.NFe.infNFe.entrega?.email).Trim(),
                    Cep = Funcoes.OnlyNumber($"{nfeproc.NFe.infNFe.entrega?.CEP:D8}", false, false),
                    Cidade = new Cidade
                    {
                        Id = 0,
                        Ibge = nfeproc.NFe.infNFe.entrega?.cMun ?? 0,
                        Nome = nfeproc.NFe.infNFe.entrega?.xMun ?? string.Empty,
                        Uf = (UnidadeFederativa)Enum.Parse(typeof(UnidadeFederativa), nfeproc.NFe.infNFe.entrega?.UF)
                    }
                }
            } : null;
            // The pickup address follows the same rules as the delivery address above.
            dfe.EnderecoRetirada = nfeproc.NFe.infNFe.retirada?.xLgr != null ? new DfeEndereco
            {
                Dfe = dfe,
                Tipo = DfeEnderecoTipo.Retirada,
                Endereco = new Endereco
                {
                    Logradouro = nfeproc.NFe.infNFe.retirada?.xLgr ?? string.Empty,
                    Numero = nfeproc.NFe.infNFe.retirada?.nro ?? string.Empty,
                    Bairro = nfeproc.NFe.infNFe.retirada?.xBairro ?? string.Empty,
                    Complemento = nfeproc.NFe.infNFe.retirada?.xCpl ?? string.Empty,
                    PontoReferencia = string.Concat(nfeproc.NFe.infNFe.retirada?.fone, " ", nfeproc.NFe.infNFe.retirada?.email).Trim(),
                    Cep = Funcoes.OnlyNumber($"{nfeproc.NFe.infNFe.retirada?.CEP:D8}", false, false),
                    Cidade = new Cidade
                    {
                        Id = 0,
                        Ibge = nfeproc.NFe.infNFe.retirada?.cMun ?? 0,
                        Nome = nfeproc.NFe.infNFe.retirada?.xMun ?? string.Empty,
                        Uf = (UnidadeFederativa)Enum.Parse(typeof(UnidadeFederativa), nfeproc.NFe.infNFe.retirada?.UF)
                    }
                }
            } : null;

            dfe.DadosCompra = nfeproc.NFe.infNFe.compra?.xPed.IsNull() != true ? new DfeCompra
            {
                Dfe = dfe,
                Contrato = nfeproc.NFe.infNFe.compra?.xCont,
                NotaEmpenho = nfeproc.NFe.infNFe.compra?.xNEmp,
                NumeroPedido = nfeproc.NFe.infNFe.compra?.xPed
            } : null;

            // The export group requires UFSaidaPais to be a UnidadeFederativa member name. Parse
            // returns a boxed enum, which is then cast to the nullable property type.
            dfe.DadosExportacao = nfeproc.NFe.infNFe.exporta != null ? new DfeExportacao
            {
                Dfe = dfe,
                UfSaida = (UnidadeFederativa?)Enum.Parse(typeof(UnidadeFederativa), nfeproc.NFe.infNFe.exporta?.UFSaidaPais),
                LocalEmbarque = nfeproc.NFe.infNFe.exporta?.xLocExporta,
                LocalDespacho = nfeproc.NFe.infNFe.exporta?.xLocDespacho
            } : null;
            // Transport data is built only when the file has a transp group. When modFrete is
            // absent, the mode is recorded as SemFrete.
            dfe.DadosTransporte = nfeproc.NFe.infNFe.transp != null ? new DfeTransporte
            {
                Dfe = dfe,
                Modalidade = nfeproc.NFe.infNFe.transp.modFrete.HasValue ? ToLorlarenModalidadeFrete(nfeproc.NFe.infNFe.transp.modFrete.Value) : DfeModalidadeFrete.SemOcorrenciaTransporte,
                VeiculoPlaca = nfeproc.NFe.infNFe.transp?.veicTransp?.placa ?? string.Empty,
                VeiculoRntrc = nfeproc.NFe.infNFe.transp?.veicTransp?.RNTC ?? string.Empty,
                VeiculoUf = nfeproc.NFe.infNFe.transp?.veicTransp?.UF != null ? (UnidadeFederativa?)Enum.Parse(typeof(UnidadeFederativa), nfeproc.NFe.infNFe.transp?.veicTransp?.UF) : null,
                Transportadora = nfeproc.NFe.infNFe.transp?.transporta != null ? new Pessoa
                {
                    IdEmpresa = !Configuracao.Current.PadraoCadastroSeparadoEmpresa ? (int?)null : Sessao.Current.Acesso.Empresa.Id,
                    Cnpj = nfeproc.NFe.infNFe.transp.transporta.CNPJ ?? nfeproc.NFe.infNFe.transp.transporta.CPF ?? string.Empty,
                    InscricaoEstadual = nfeproc.NFe.infNFe.transp.transporta.IE ?? string.Empty,
                    RazaoSocial = nfeproc.NFe.infNFe.transp.transporta.xNome ?? string.Empty,
                    NomeFantasia = nfeproc.NFe.infNFe.transp.transporta.xNome ?? string.Empty,
                    Enderecos = new System.Collections.Generic.List<PessoaEndereco>
                    {
                        new PessoaEndereco
                        {
                            // The carrier gets a single Principal address that holds only the
                            // street, city name and UF.
                            Tipo = TipoEndereco.Padrao,
                            Endereco = new Endereco
                            {
                                Logradouro = nfeproc.NFe.infNFe.transp.transporta.xEnder ?? string.Empty,
                                Cidade = new Cidade
                                {
                                    Nome = nfeproc.NFe.infNFe.transp.transporta.xMun ?? string.Empty,
                                    Uf = nfeproc.NFe.infNFe.transp.transporta.UF.IsNull() ? UnidadeFederativa.SP : (UnidadeFederativa)Enum.Parse(typeof(UnidadeFederativa), nfeproc.NFe.infNFe.transp.transporta.UF)
                                }
                            }
                        }
                    },
                    IsTransportadora = true,
                    Observacao = $"Cadastro gerado na importação dos dados da NFe \"{dfe.Serie:D3}-{dfe.Numero:D9}\" de \"{dfe.DataHoraEmissao:dd/MM/yyyy}\", emitida por \"{dfe.Emitente.RazaoSocial}\""
                } : null
            } : null;

            // The carrier's person type and ICMS status are worked out after the object is built
            // because they depend on the document already chosen. That document is the CNPJ, then
            // the CPF, then an empty string.
            if (dfe.DadosTransporte != null)
            {
                // A carrier is kept only when its document passes IsNotNull. Otherwise it is
                // removed.
                if (dfe.DadosTransporte.Transportadora?.Cnpj.IsNotNull() == true)
                {
                    // Length alone decides the person type. 14 characters means a legal entity,
                    // and anything else, such as an 11-digit CPF, means a natural person. A
                    // punctuated CNPJ is longer than 14 and would be treated as a natural person.
                    dfe.DadosTransporte.Transportadora.TipoPessoa = dfe.DadosTransporte.Transportadora.Cnpj.Length == 14 ? TipoPessoa.Juridica : TipoPessoa.Fisica;
                    // Only a legal entity that has a state registration (IE) counts as an ICMS
                    // taxpayer.
                    dfe.DadosTransporte.Transportadora.ContribuinteIcms = dfe.DadosTransporte.Transportadora.TipoPessoa == TipoPessoa.Juridica && dfe.DadosTransporte.Transportadora.InscricaoEstadual.IsNotNull() ? ContribuinteIcms.Contribuinte : ContribuinteIcms.NaoContribuinte;
                }
                else
                {
                    // Setting null drops the whole carrier Pessoa built above, including its
                    // address, whose UF was defaulted to SP when the file had none. The
                    // DfeTransporte itself, with its mode and vehicle data, is kept.
                    dfe.DadosTransporte.Transportadora = null;
                }

                // transp is dereferenced here without ?. because this code runs only when
                // DadosTransporte exists, and DadosTransporte was built only when transp was
                // present.
                if (nfeproc.NFe.infNFe.transp.vol != null)
                {
                    // The volume list is created only when vol is present. Missing weights and
                    // counts are stored as 0, and a volume with no seals gets a null seal list.
                    dfe.DadosTransporte.Volumes = new System.Collections.Generic.List<DfeTransporteVolume>();

                    // Each vol entry becomes one volume, in file order. An empty vol list leaves
                    // an empty, non-null Volumes list.
                    foreach (var vol in nfeproc.NFe.infNFe.transp.vol)
                    {
                        // Especie, Marca and Numeracao are copied with no empty-string fallback,
                        // so they can be null. For seals, two entries with nLacre "A1" and "B2"
                        // give a list of those two strings in order. An empty lacres element gives
                        // null, the same as a missing one.
                        var volume = new DfeTransporteVolume
                        {
                            Dfe = dfe,
                            Especie = vol.esp,
                            Marca = vol.marca,
                            Numeracao = vol.nVol,
                            PesoBruto = vol.pesoB ?? 0,
                            PesoLiquido = vol.pesoL ?? 0,
                            QuantidadeVolumes = vol.qVol ?? 0,
                            Lacres = vol.lacres != null && vol.lacres.Any() ? vol.lacres.Select(x => x.nLacre).ToList() : null
                        };
                        dfe.DadosTransporte.Volumes.Add(volume);
                    }

                }
            }


            // When there is no invoice (fat) group, billing keeps an empty invoice number and zero
            // values.
            if (nfeproc.NFe.infNFe.cobr != null)
            {
                // Each ?. chain is wrapped in parentheses so that GetValueOrDefault(0) applies to
                // the whole nullable result. A cobr group with no fat therefore gives 0 for all
                // three values, and a fat without vDesc gives a discount of 0.
                dfe.DadosCobranca = new DfeCobranca
                {
                    Dfe = dfe,
                    NumeroFatura = nfeproc.NFe.infNFe.cobr.fat?.nFat ?? string.Empty,
                    ValorOriginal = (nfeproc.NFe.infNFe.cobr.fat?.vOrig).GetValueOrDefault(0),
                    ValorDesconto = (nfeproc.NFe.infNFe.cobr.fat?.vDesc).GetValueOrDefault(0),
                    ValorLiquido = (nfeproc.NFe.infNFe.cobr.fat?.vLiq).GetValueOrDefault(0)
                };

                // The due-date fallback uses DateTimeOffset.DateTime, which is the clock time of
                // the emission with its offset dropped.
                if (nfeproc.NFe.infNFe.cobr.dup != null && nfeproc.NFe.infNFe.cobr.dup.Any())
                {
                    // Duplicatas is replaced only when at least one dup is present. With none,
                    // DfeCobranca keeps whatever its constructor set for the list.
                    dfe.DadosCobranca.Duplicatas = new System.Collections.Generic.List<DfeCobrancaDuplicata>();

                    // Each dup becomes one installment, added in file order.
                    foreach (var dup in nfeproc.NFe.infNFe.cobr.dup)
                    {
                        // A missing nDup becomes an empty string. Valor is copied as it is, with
                        // no check that the installments add up to the invoice's net value.
                        var duplicata = new DfeCobrancaDuplicata
                        {
                            Dfe = dfe,
                            NumeroDuplicata = dup.nDup ?? string.Empty,
                            Vencimento = dup.dVenc ?? dfe.DataHoraEmissao.DateTime,
                            Valor = dup.vDup
                        };

                        dfe.DadosCobranca.Duplicatas.Add(duplicata);
                    }
                }
            }

            // Change (troco) is added up across all pag groups, with a missing value counted as 0.
            // For example, 2.00 plus one group without vTroco gives 2.00.
            if (nfeproc.NFe.infNFe.pag != null && nfeproc.NFe.infNFe.pag.Any())
            {
                // DadosPagamento is built only when pag has at least one group, and otherwise the
                // Dfe keeps its constructed value. Detalhes is added to below without being
                // created, so the DfePagamento constructor must supply it.
                dfe.DadosPagamento = new DfePagamento
                {
                    Dfe = dfe,
                    Troco = nfeproc.NFe.infNFe.pag.Sum(x => x.vTroco.GetValueOrDefault(0))
                };

                // The payment method (tPag) is read from the pag group, as older layouts carry it,
                // and copied onto every detail inside it. Without it each detail's own tPag (layout
                // 4.00) is used, and without indPag the detail is recorded as Avista.
                foreach (var pag in nfeproc.NFe.infNFe.pag)
                {
                    // detPag is iterated without a check, so every pag group must carry it.
                    foreach (var det in pag.detPag)
                    {
                        // Worked case: a pag group with tPag set and two detPag entries gives two
                        // details, both with the group's method and each with its own vPag. A pag
                        // group without tPag uses each det.tPag instead. Details are added in file
                        // order, one group after another.
                        var detalhe = new DfePagamentoDetalhe
                        {
                            Dfe = dfe,
                            FormaPagamento = pag.tPag.HasValue ? ToPatheraFormaPagamento(pag.tPag.Value) : ToPatheraFormaPagamento(det.tPag),
                            TipoPagamento = det.indPag.HasValue ? ToLorlarenIndicadorPagamentoDetalhePagamento(det.indPag.Value) : DfeIndicadorPagamentoDetalhePagamento.Vista,
                            ValorPagamento = det.vPag,
                        };

                        // The card back-reference points to the detail, not to the Dfe.
                        if (det.card != null)
                        {
                            // A missing tBand leaves Bandeira null, so a missing brand is kept
                            // apart from any mapped brand. CNPJ and cAut fall back to empty
                            // strings. An absent tpIntegra is compared as the enum's zero value.
                            detalhe.DadosCartao = new DfePagamentoDetalheCartao
                            {
                                Pagamento = detalhe,
                                Bandeira = det.card.tBand.HasValue ? ToLorlarenBandeira(det.card.tBand.Value) : (DfeBandeiraCartao?)null,
                                CnpjCredenciadora = det.card.CNPJ ?? string.Empty,
                                CodigoAutorizacao = det.card.cAut ?? string.Empty,
                                IntegradoAutomacao = det.card.tpIntegra.GetValueOrDefault() == NFe.Classes.Informacoes.Pagamento.TipoIntegracaoPagamento.TipIntegradoAutomacao
                            };
                        }

                        dfe.DadosPagamento.Detalhes.Add(detalhe);
                    }
                }
            }

            //-- Totais
            if (nfeproc.NFe.infNFe.total != null)
            {
                // The totals header is created whenever total is present, even if none of its
                // subgroups appear.
                dfe.Totais = new DfeTotal
                {
                    Dfe = dfe
                };

                // Values the ICMSTot group exposes as non-nullable are copied directly. The
                // nullable ones, namely desonerated ICMS, the FCP values, returned IPI, the
                // interstate partition values and vTotTrib, become 0 when absent.
                if (nfeproc.NFe.infNFe.total.ICMSTot != null)
                {
                    dfe.Totais.IcmsTotal = new DfeTotalIcms
                    {
                        Dfe = dfe,
                        ProdutosValor = nfeproc.NFe.infNFe.total.ICMSTot.vProd,
                        FreteValor = nfeproc.NFe.infNFe.total.ICMSTot.vFrete,
                        SeguroValor = nfeproc.NFe.infNFe.total.ICMSTot.vSeg,
                        DescontoValor = nfeproc.NFe.infNFe.total.ICMSTot.vDesc,
                        OutrosValor = nfeproc.NFe.infNFe.total.ICMSTot.vOutro,
                        IcmsBaseCalculo = nfeproc.NFe.infNFe.total.ICMSTot.vBC,
                        IcmsValor = nfeproc.NFe.infNFe.total.ICMSTot.vICMS,
                        IcmsValorDesonerado = nfeproc.NFe.infNFe.total.ICMSTot.vICMSDeson.GetValueOrDefault(),
                        IcmsStBaseCalculo = nfeproc.NFe.infNFe.total.ICMSTot.vBCST,
                        IcmsStValor = nfeproc.NFe.infNFe.total.ICMSTot.vST,
                        IiValor = nfeproc.NFe.infNFe.total.ICMSTot.vII,
                        IpiValor = nfeproc.NFe.infNFe.total.ICMSTot.vIPI,
                        PisValor = nfeproc.NFe.infNFe.total.ICMSTot.vPIS,
                        CofinsValor = nfeproc.NFe.infNFe.total.ICMSTot.vCOFINS,
                        FcpValor = nfeproc.NFe.infNFe.total.ICMSTot.vFCP.GetValueOrDefault(),
                        FcpStValor = nfeproc.NFe.infNFe.total.ICMSTot.vFCPST.GetValueOrDefault(),
                        FcpUfDestValor = nfeproc.NFe.infNFe.total.ICMSTot.vFCPUFDest.GetValueOrDefault(),
                        FcpStRetidoValor = nfeproc.NFe.infNFe.total.ICMSTot.vFCPSTRet.GetValueOrDefault(),
                        IpiDevolValor = nfeproc.NFe.infNFe.total.ICMSTot.vIPIDevol.GetValueOrDefault(),
                        IcmsUfRemetenteValor = nfeproc.NFe.infNFe.total.ICMSTot.vICMSUFRemet.GetValueOrDefault(),
                        IcmsUfDestValor = nfeproc.NFe.infNFe.total.ICMSTot.vICMSUFDest.GetValueOrDefault(),
                        TributosValor = nfeproc.NFe.infNFe.total.ICMSTot.vTotTrib.GetValueOrDefault(),
                        TotalValor = nfeproc.NFe.infNFe.total.ICMSTot.vNF
                    };
                }
                // The competence date is a string in the file. When it cannot be read, the
                // emission date is used.
                if (nfeproc.NFe.infNFe.total.ISSQNtot != null)
                {
                    // CodigoRegimeEspecial stays null when cRegTrib is absent, so a missing regime
                    // is kept apart from any mapped value. Every amount in the group falls back to
                    // 0.
                    dfe.Totais.IssqnTotal = new DfeTotalIssqn
                    {
                        Dfe = dfe,
                        CodigoRegimeEspecial = nfeproc.NFe.infNFe.total.ISSQNtot.cRegTrib.HasValue ? ToLorlarenDfeRegTribIssqn(nfeproc.NFe.infNFe.total.ISSQNtot.cRegTrib.Value) : (DfeRegTribIssqn?)null,
                        DataCompetencia = Funcoes.StrToDateDef(nfeproc.NFe.infNFe.total.ISSQNtot.dCompet, dfe.DataHoraEmissao.DateTime),
                        ServicoValor = nfeproc.NFe.infNFe.total.ISSQNtot.vServ.GetValueOrDefault(),
                        DescontoIncondicionadoValor = nfeproc.NFe.infNFe.total.ISSQNtot.vDescIncond.GetValueOrDefault(),
                        DescontoCondicionadoValor = nfeproc.NFe.infNFe.total.ISSQNtot.vDescCond.GetValueOrDefault(),
                        RetencoesOutroValor = nfeproc.NFe.infNFe.total.ISSQNtot.vOutro.GetValueOrDefault(),
                        DeducaoBaseCalculoValor = nfeproc.NFe.infNFe.total.ISSQNtot.vDeducao.GetValueOrDefault(),
                        IssqnBaseCalculo = nfeproc.NFe.infNFe.total.ISSQNtot.vBC.GetValueOrDefault(),
                        IssRetencaoValor = nfeproc.NFe.infNFe.total.ISSQNtot.vISSRet.GetValueOrDefault(),
                        IssValor = nfeproc.NFe.infNFe.total.ISSQNtot.vISS.GetValueOrDefault(),
                        PisValor = nfeproc.NFe.infNFe.total.ISSQNtot.vPIS.GetValueOrDefault(),
                        CofinsValor = nfeproc.NFe.infNFe.total.ISSQNtot.vCOFINS.GetValueOrDefault(),
                    };
                }
                if (nfeproc.NFe.infNFe.total.retTrib != null)
                {
                    // Each retention falls back to 0, so a retTrib group with no values produces a
                    // DfeTotalRetTrib of zeros rather than nulls.
                    dfe.Totais.RetencoesTotal = new DfeTotalRetTrib
                    {
                        Dfe = dfe,
                        IrrfBaseCalculo = nfeproc.NFe.infNFe.total.retTrib.vBCIRRF.GetValueOrDefault(),
                        IrrfRetidoValor = nfeproc.NFe.infNFe.total.retTrib.vIRRF.GetValueOrDefault(),
                        CsllRetidoValor = nfeproc.NFe.infNFe.total.retTrib.vRetCSLL.GetValueOrDefault(),
                        PisRetidoValor = nfeproc.NFe.infNFe.total.retTrib.vRetPIS.GetValueOrDefault(),
                        CofinsRetidoValor = nfeproc.NFe.infNFe.total.retTrib.vRetCOFINS.GetValueOrDefault(),
                        PrevidenciaRetidoBaseCalculoValor = nfeproc.NFe.infNFe.total.retTrib.vBCRetPrev.GetValueOrDefault(),
                        PrevidenciaRetidoValor = nfeproc.NFe.infNFe.total.retTrib.vRetPrev.GetValueOrDefault(),
                    };
                }

                // The IBS/CBS total base is copied as is. Every other value falls back to 0 when
                // its subgroup is missing.
                if (nfeproc.NFe.infNFe.total.IBSCBSTot != null)
                {
                    // The ?. chains and the ?? 0 fallbacks work together. With gIBS present and
                    // gIBSUF absent, the chain yields null and ?? gives 0. With gIBSUF present and
                    // vIBSUF null, GetValueOrDefault gives 0.
                    dfe.Totais.IbsCbsTotal = new DfeTotalIbsCbs()
                    {
                        Dfe = dfe,
                        IbsCbsBaseCalculo = nfeproc.NFe.infNFe.total.IBSCBSTot.vBCIBSCBS,
                        IbsUfValor = nfeproc.NFe.infNFe.total.IBSCBSTot.gIBS?.gIBSUF?.vIBSUF.GetValueOrDefault() ?? 0,
                        IbsUfDifValor = nfeproc.NFe.infNFe.total.IBSCBSTot.gIBS?.gIBSUF?.vDif.GetValueOrDefault() ?? 0,
                        IbsMunValor = nfeproc.NFe.infNFe.total.IBSCBSTot.gIBS?.gIBSMun?.vIBSMun.GetValueOrDefault() ?? 0,
                        IbsMunDifValor = nfeproc.NFe.infNFe.total.IBSCBSTot.gIBS?.gIBSMun?.vDif.GetValueOrDefault() ?? 0,
                        CbsValor = nfeproc.NFe.infNFe.total.IBSCBSTot.gCBS?.vCBS ?? 0,
                        CbsDifValor = nfeproc.NFe.infNFe.total.IBSCBSTot.gCBS?.vDif ?? 0,
                        IbsMonoValor = nfeproc.NFe.infNFe.total.IBSCBSTot.gMono?.vIBSMono ?? 0,
                        IbsMonoRetidoValor = nfeproc.NFe.infNFe.total.IBSCBSTot.gMono?.vIBSMonoRet ?? 0,
                        IbsMonoRetencaoValor = nfeproc.NFe.infNFe.total.IBSCBSTot.gMono?.vIBSMonoReten ?? 0,
                        CbsMonoValor = nfeproc.NFe.infNFe.total.IBSCBSTot.gMono?.vCBSMono ?? 0,
                        CbsMonoRetidoValor = nfeproc.NFe.infNFe.total.IBSCBSTot.gMono?.vCBSMonoRet ?? 0,
                        CbsMonoRetencaoValor = nfeproc.NFe.infNFe.total.IBSCBSTot.gMono?.vCBSMonoReten ?? 0
                    };
                }
            }

            // Items are read only when det has at least one entry. Inside the loop, det.prod and
            // det.imposto are dereferenced without checks, so each item must carry both.
            if (nfeproc.NFe.infNFe.det != null && nfeproc.NFe.infNFe.det.Any())
            {
                // This list is assigned only when the file has items. Otherwise Itens keeps
                // whatever the Dfe constructor gave it.
                dfe.Itens = new System.Collections.Generic.List<DfeItem>();
                // Each det produces exactly one DfeItem, and items keep the file's order.
                foreach (var det in nfeproc.NFe.infNFe.det)
                {
                    // AutoCalcularImpostos is false on every imported item, and the tax groups
                    // below are filled from the file's own values. IndicadorEscala and
                    // ProdutoEspecifico are set to fixed values here. For example, nItemPed 3
                    // gives CompraPedidoItem "3", and a missing one gives an empty string.
                    // UnidadeMedida, Cfop, Nve and NumeroFci are copied without a fallback.
                    var item = new DfeItem
                    {
                        Dfe = dfe,
                        AutoCalcularImpostos = false,
                        NumeroItem = det.nItem,
                        ProdutoCodigo = det.prod.cProd ?? string.Empty,
                        ProdutoDescricao = det.prod.xProd ?? string.Empty,
                        ProdutoAdicionais = det.infAdProd ?? string.Empty,
                        CEan = det.prod.cEAN ?? string.Empty,
                        Ncm = det.prod.NCM ?? string.Empty,
                        Cest = det.prod.CEST ?? string.Empty,
                        UnidadeMedida = det.prod.uCom,
                        Cfop = det.prod.CFOP,
                        TributosValor = det.imposto.vTotTrib.GetValueOrDefault(),
                        Quantidade = det.prod.qCom,
                        ValorUnitario = det.prod.vUnCom,
                        FreteValor = det.prod.vFrete.GetValueOrDefault(),
                        SeguroValor = det.prod.vSeg.GetValueOrDefault(),
                        DescontoValor = det.prod.vDesc.GetValueOrDefault(),
                        OutrasDespesasValor = det.prod.vOutro.GetValueOrDefault(),

                        CompraPedidoNumero = det.prod.xPed ?? string.Empty,
                        CompraPedidoItem = det.prod.nItemPed.HasValue ? det.prod.nItemPed.Value.ToString() : string.Empty,
                        IndicadorEscala = false,
                        CnpjFabricante = det.prod.CNPJFab ?? string.Empty,
                        CodigoBeneficio = det.prod.cBenef ?? string.Empty,
                        ExTIpi = det.prod.EXTIPI ?? string.Empty,
                        Nve = det.prod.NVE,
                        NumeroFci = det.prod.nFCI,
                        ProdutoEspecifico = DfeProdutoEspecifico.Nenhum,
                        Recopi = det.prod.nRECOPI ?? string.Empty
                    };

                    // ICMSGeral flattens whichever concrete ICMS group the item carries into one
                    // object. Fields the group does not have are read from there.
                    if (det.imposto.ICMS?.TipoICMS != null)
                    {
                        var icms = new NFe.Utils.Tributacao.Estadual.ICMSGeral(det.imposto.ICMS.TipoICMS);

                        // The issuer's CRT decides which code is stored. Only CRT SimplesNacional
                        // uses CSOSN, so an issuer under any other CRT gets the CST. pRedBC, vBC,
                        // pICMS, vICMS, the Simples credit fields and the ST base, rate and value
                        // are copied as they are, and the other nullable fields become 0. The two
                        // base-modality helpers receive modBC and modBCST directly.
                        item.Icms = new DfeItemIcms
                        {
                            DfeItem = item,
                            OrigemMercadoria = ToLorlarenOrigemMercadoriaNF(icms.orig),
                            IcmsCstCsonsn = nfeproc.NFe.infNFe.emit.CRT == NFe.Classes.Informacoes.Emitente.CRT.SimplesNacional ? ToLorlarenString(icms.CSOSN) : ToLorlarenString(icms.CST),
                            IcmsModalidadeBc = ToLorlarenDeterminacaoBaseIcms(icms.modBC),
                            IcmsReducao = icms.pRedBC,
                            IcmsBaseCalculo = icms.vBC,
                            IcmsAliquota = icms.pICMS,
                            IcmsValor = icms.vICMS,
                            IcmsCreditoSnAliquota = icms.pCredSN,
                            IcmsCreditoSnValor = icms.vCredICMSSN,
                            IcmsDiferimentoAliquota = icms.pDif.GetValueOrDefault(),
                            IcmsDiferimentoValor = icms.vICMSDif.GetValueOrDefault(),
                            MotivoDesoneracao = icms.motDesICMS.HasValue ? ToLorlarenMotivoDesoneracaoIcms(icms.motDesICMS.Value) : (DfeMotivoDesoneracaoIcms?)null,
                            IcmsValorDesonerado = icms.vICMSDeson.GetValueOrDefault(),
                            IcmsSubstituidoValor = icms.vICMSSubstituto.GetValueOrDefault(),
                            IcmsStModalidadeBc = ToLorlarenDeterminacaoBaseIcmsSt(icms.modBCST),
                            IcmsStIva = icms.pMVAST.GetValueOrDefault(),
                            IcmsStReducao = icms.pRedBCST.GetValueOrDefault(),
                            IcmsStBaseCalculo = icms.vBCST,
                            IcmsStAliquota = icms.pICMSST,
                            IcmsStValor = icms.vICMSST,
                            IcmsStRetidoBaseCalculo = icms.vBCSTRet.GetValueOrDefault(),
                            IcmsStRetidoValor = icms.vICMSSTRet.GetValueOrDefault(),
                            FcpBaseCalculo = icms.vBCFCP.GetValueOrDefault(),
                            FcpAliquota = icms.pFCP.GetValueOrDefault(),
                            FcpValor = icms.vFCP.GetValueOrDefault(),
                            FcpStBaseCalculo = icms.vBCFCPST.GetValueOrDefault(),
                            FcpStAliquota = icms.pFCPST.GetValueOrDefault(),
                            FcpStValor = icms.vFCPST.GetValueOrDefault(),
                            Pst = icms.pST.GetValueOrDefault(),
                            FcpStRetidoBaseCalculo = icms.vBCFCPSTRet.GetValueOrDefault(),
                            FcpStRetidoAliquota = icms.pFCPSTRet.GetValueOrDefault(),
                            FcpStRetidoValor = icms.vFCPSTRet.GetValueOrDefault()
                        };
                    }

                    // This block must run before the TipoIPI block below, which writes into
                    // item.Ipi without creating it. That is safe only because TipoIPI is non-null
                    // only when IPI itself is present.
                    if (det.imposto.IPI != null)
                    {
                        // cEnq is written with ToString("D3"), so code 999 stays "999" and code 1
                        // becomes "001". The seal count falls back to 0, and the text fields fall
                        // back to empty strings.
                        item.Ipi = new DfeItemIpi
                        {
                            DfeItem = item,
                            ClasseEnquadramento = det.imposto.IPI.clEnq ?? string.Empty,
                            CodigoEnquadramento = det.imposto.IPI.cEnq.ToString("D3"),
                            CnpjProdutor = det.imposto.IPI.CNPJProd ?? string.Empty,
                            SeloCodigo = det.imposto.IPI.cSelo ?? string.Empty,
                            SeloQuantidade = det.imposto.IPI.qSelo.GetValueOrDefault()
                        };
                    }
                    // The CST and amounts are added only when the IPI group carries a concrete
                    // taxed or untaxed subgroup.
                    if (det.imposto.IPI?.TipoIPI != null)
                    {
                        var ipi = new NFe.Utils.Tributacao.Federal.IPIGeral(det.imposto.IPI.TipoIPI);

                        // IPIGeral exposes the base, rate, quantity and unit value as nullable,
                        // and each one that the item's subgroup leaves null is stored as 0. A
                        // rate-based item then has zero quantity fields, and a unit-based item has
                        // a zero base and rate.
                        item.Ipi.Cst = ToLorlarenString(ipi.CST);
                        item.Ipi.BaseCalculo = ipi.vBC.GetValueOrDefault();
                        item.Ipi.Aliquota = ipi.pIPI.GetValueOrDefault();
                        item.Ipi.Valor = ipi.vIPI.GetValueOrDefault();
                        item.Ipi.QuantidadeUnidadeTributavel = ipi.qUnid.GetValueOrDefault();
                        item.Ipi.ValorUnidadeTributavel = ipi.vUnid.GetValueOrDefault();
                    }

                    // PISGeral and COFINSGeral flatten the rate-based, quantity-based and exempt
                    // variants. Fields a variant lacks become 0.
                    if (det.imposto.PIS?.TipoPIS != null)
                    {
                        var pisObj = new NFe.Utils.Tributacao.Federal.PISGeral(det.imposto.PIS?.TipoPIS);
                        // Both forms are kept side by side. BaseCalculo and Aliquota hold the
                        // rate-based form, and QuantidadeVendida and AliquotaEmReais hold the
                        // quantity-based form.
                        item.Pis = new DfeItemPis
                        {
                            DfeItem = item,
                            Cst = ToLorlarenString(pisObj.CST),
                            BaseCalculo = pisObj.vBC.GetValueOrDefault(),
                            Aliquota = pisObj.pPIS.GetValueOrDefault(),
                            QuantidadeVendida = pisObj.qBCProd.GetValueOrDefault(),
                            AliquotaEmReais = pisObj.vAliqProd.GetValueOrDefault(),
                            Valor = pisObj.vPIS.GetValueOrDefault()
                        };
                    }
                    if (det.imposto.COFINS?.TipoCOFINS != null)
                    {
                        // COFINS is read the same way as PIS above, from its own concrete group,
                        // and independently of it, so an item can carry one without the other.
                        var cofinsObj = new NFe.Utils.Tributacao.Federal.COFINSGeral(det.imposto.COFINS.TipoCOFINS);
                        item.Cofins = new DfeItemCofins
                        {
                            DfeItem = item,
                            Cst = ToLorlarenString(cofinsObj.CST),
                            BaseCalculo = cofinsObj.vBC.GetValueOrDefault(),
                            Aliquota = cofinsObj.pCOFINS.GetValueOrDefault(),
                            QuantidadeVendida = cofinsObj.qBCProd.GetValueOrDefault(),
                            AliquotaEmReais = cofinsObj.vAliqProd.GetValueOrDefault(),
                            Valor = cofinsObj.vCOFINS.GetValueOrDefault()
                        };
                    }

                    // The interstate partition values are copied as is. Only the FCP fields
                    // default to 0.
                    if (det.imposto.ICMSUFDest != null)
                    {
                        item.IcmsUfDestino = new DfeItemIcmsUfDest
                        {
                            DfeItem = item,
                            AliquotaPartilha = det.imposto.ICMSUFDest.pICMSInterPart,
                            AliquotaInterestadual = det.imposto.ICMSUFDest.pICMSInter,
                            UfRemetValor = det.imposto.ICMSUFDest.vICMSUFRemet,
                            UfDestinoBaseCalculo = det.imposto.ICMSUFDest.vBCUFDest,
                            UfDestinoAliquotaInterna = det.imposto.ICMSUFDest.pICMSUFDest,
                            UfDestValor = det.imposto.ICMSUFDest.vICMSUFDest,
                            FcpUfDestinoBaseCalculo = det.imposto.ICMSUFDest.vBCFCPUFDest.GetValueOrDefault(),
                            FcpUfDestinoAliquota = det.imposto.ICMSUFDest.pFCPUFDest.GetValueOrDefault(),
                            FcpUfDestinoValor = det.imposto.ICMSUFDest.vFCPUFDest.GetValueOrDefault(),
                        };
                    }
                    if (det.imposto.ISSQN != null)
                    {
                        // indISS is read through .Value, so an ISSQN group without indISS throws
                        // InvalidOperationException and stops the whole conversion. A missing
                        // cPais falls back to _Brasil and a missing cMun to 0.
                        // IndicadorIncentivoFiscal is true only when indIncentivo equals iiSim,
                        // with an absent value compared as the enum's zero value.
                        item.Issqn = new DfeItemIssqn
                        {
                            DfeItem = item,
                            BaseCalculoDeducaoValor = det.imposto.ISSQN.vDeducao.GetValueOrDefault(),
                            BaseCalculo = det.imposto.ISSQN.vBC,
                            Aliquota = det.imposto.ISSQN.vAliq,
                            ValorIssqn = det.imposto.ISSQN.vISSQN,
                            IbgeMunicipioGerador = det.imposto.ISSQN.cMunFG,
                            ItemListaServico = det.imposto.ISSQN.cListServ ?? string.Empty,
                            DescontoIncondicionadoValor = det.imposto.ISSQN.vDescIncond.GetValueOrDefault(),
                            DescontoCondicionadoValor = det.imposto.ISSQN.vDescCond.GetValueOrDefault(),
                            RetencaoIssValor = det.imposto.ISSQN.vISSRet.GetValueOrDefault(),
                            OutrasRetencoes = det.imposto.ISSQN.vOutro.GetValueOrDefault(),
                            IndicadorIss = ToLorlarenIndicadorIss(det.imposto.ISSQN.indISS.Value),
                            CodigoServicoMunicipio = det.imposto.ISSQN.cServico ?? string.Empty,
                            IbgeMunicipioIncidencia = det.imposto.ISSQN.cMun.GetValueOrDefault(),
                            PaisServico = det.imposto.ISSQN.cPais.GetValueOrDefault(_Brasil),
                            NumeroProcesso = det.imposto.ISSQN.nProcesso ?? string.Empty,
                            IndicadorIncentivoFiscal = det.imposto.ISSQN.indIncentivo.GetValueOrDefault() == NFe.Classes.Informacoes.Detalhe.Tributacao.Municipal.indIncentivo.iiSim
                        };
                    }
                    if (det.imposto.II != null)
                    {
                        // The import-tax base, value, IOF and customs expenses are copied as they
                        // are, without any fallback.
                        item.Ii = new DfeItemIi
                        {
                            DfeItem = item,
                            BaseCalculo = det.imposto.II.vBC,
                            Valor = det.imposto.II.vII,
                            Iof = det.imposto.II.vIOF,
                            DespesasAduaneiras = det.imposto.II.vDespAdu
                        };
                    }
                    if (det.imposto.PISST != null)
                    {
                        // PIS-ST is read directly from the PISST group, with no flattening class
                        // and no CST, and each value falls back to 0.
                        item.PisSt = new DfeItemPisSt
                        {
                            DfeItem = item,
                            BaseCalculo = det.imposto.PISST.vBC.GetValueOrDefault(),
                            Aliquota = det.imposto.PISST.pPIS.GetValueOrDefault(),
                            QuantidadeVendida = det.imposto.PISST.qBCProd.GetValueOrDefault(),
                            AliquotaEmReais = det.imposto.PISST.vAliqProd.GetValueOrDefault(),
                            Valor = det.imposto.PISST.vPIS.GetValueOrDefault()
                        };
                    }
                    if (det.imposto.COFINSST != null)
                    {
                        // COFINS-ST follows the same pattern as PIS-ST just above.
                        item.CofinsSt = new DfeItemCofinsSt
                        {
                            DfeItem = item,
                            BaseCalculo = det.imposto.COFINSST.vBC.GetValueOrDefault(),
                            Aliquota = det.imposto.COFINSST.pCOFINS.GetValueOrDefault(),
                            QuantidadeVendida = det.imposto.COFINSST.qBCProd.GetValueOrDefault(),
                            AliquotaEmReais = det.imposto.COFINSST.vAliqProd.GetValueOrDefault(),
                            Valor = det.imposto.COFINSST.vCOFINS.GetValueOrDefault()
                        };
                    }
                    if (det.imposto.IBSCBS != null)
                    {
                        // The object is created empty and then filled one property at a time,
                        // because many values need a two-step fallback through nested optional
                        // groups.
                        item.IbsCbs = new DfeItemIbsCbs();
                        // CST and cClassTrib are stored as integers.
                        item.IbsCbs.Cst = Convert.ToInt32(det.imposto.IBSCBS.CST);
                        // Convert.ToInt32 yields the numeric value of CST and of cClassTrib, and a
                        // value it cannot convert throws and stops the whole import. If either
                        // code is text, its leading zeros are lost, so "000001" would be stored as
                        // 1.
                        item.IbsCbs.ClassTrib = Convert.ToInt32(det.imposto.IBSCBS.cClassTrib);
                        // Every value read through gIBSCBS becomes 0 when that group is absent.
                        // The outer ?? 0 covers a missing group anywhere on the chain, and
                        // GetValueOrDefault covers a present group whose value is null.
                        item.IbsCbs.BaseCalculo = det.imposto.IBSCBS.gIBSCBS?.vBC ?? 0;
                        item.IbsCbs.IbsUfAliquota = det.imposto.IBSCBS.gIBSCBS?.gIBSUF?.pIBSUF.GetValueOrDefault() ?? 0;
                        item.IbsCbs.IbsUfValor = det.imposto.IBSCBS.gIBSCBS?.gIBSUF?.vIBSUF.GetValueOrDefault() ?? 0;
                        item.IbsCbs.IbsUfDiferimentoAliquota = det.imposto.IBSCBS.gIBSCBS?.gIBSUF?.gDif?.pDif.GetValueOrDefault() ?? 0;
                        item.IbsCbs.IbsUfDiferimentoValor = det.imposto.IBSCBS.gIBSCBS?.gIBSUF?.gDif?.vDif.GetValueOrDefault() ?? 0;
                        item.IbsCbs.IbsUfReducaoAliquota = det.imposto.IBSCBS.gIBSCBS?.gIBSUF?.gRed?.pRedAliq.GetValueOrDefault() ?? 0;
                        item.IbsCbs.IbsUfEfetivaAliquota = det.imposto.IBSCBS.gIBSCBS?.gIBSUF?.gRed?.pAliqEfet.GetValueOrDefault() ?? 0;
                        // The municipal share mirrors the state share above. It has its own rate
                        // and value, then deferral (gDif) and reduction (gRed), and each is 0 when
                        // its subgroup is missing.
                        item.IbsCbs.IbsMunAliquota = det.imposto.IBSCBS.gIBSCBS?.gIBSMun?.pIBSMun.GetValueOrDefault() ?? 0;
                        item.IbsCbs.IbsMunValor = det.imposto.IBSCBS.gIBSCBS?.gIBSMun?.vIBSMun.GetValueOrDefault() ?? 0;
                        item.IbsCbs.IbsMunDiferimentoAliquota = det.imposto.IBSCBS.gIBSCBS?.gIBSMun?.gDif?.pDif.GetValueOrDefault() ?? 0;
                        item.IbsCbs.IbsMunDiferimentoValor = det.imposto.IBSCBS.gIBSCBS?.gIBSMun?.gDif?.vDif.GetValueOrDefault() ?? 0;
                        item.IbsCbs.IbsMunReducaoAliquota = det.imposto.IBSCBS.gIBSCBS?.gIBSMun?.gRed?.pRedAliq.GetValueOrDefault() ?? 0;
                        item.IbsCbs.IbsMunEfetivaAliquota = det.imposto.IBSCBS.gIBSCBS?.gIBSMun?.gRed?.pAliqEfet.GetValueOrDefault() ?? 0;
                        // The CBS values follow the same layout, read from gCBS.
                        item.IbsCbs.CbsAliquota = det.imposto.IBSCBS.gIBSCBS?.gCBS?.pCBS.GetValueOrDefault() ?? 0;
                        item.IbsCbs.CbsValor = det.imposto.IBSCBS.gIBSCBS?.gCBS?.vCBS.GetValueOrDefault() ?? 0;
                        item.IbsCbs.CbsDiferimentoAliquota = det.imposto.IBSCBS.gIBSCBS?.gCBS?.gDif?.pDif.GetValueOrDefault() ?? 0;
                        item.IbsCbs.CbsDiferimentoValor = det.imposto.IBSCBS.gIBSCBS?.gCBS?.gDif?.vDif.GetValueOrDefault() ?? 0;
                        item.IbsCbs.CbsReducaoAliquota = det.imposto.IBSCBS.gIBSCBS?.gCBS?.gRed?.pRedAliq.GetValueOrDefault() ?? 0;
                        item.IbsCbs.CbsEfetivaAliquota = det.imposto.IBSCBS.gIBSCBS?.gCBS?.gRed?.pAliqEfet.GetValueOrDefault() ?? 0;
                        // The standard monophase values come only from gIBSCBSMono.gMonoPadrao,
                        // and they are 0 when either group is absent.
                        item.IbsCbs.BaseCalculoMonoQuantidade = det.imposto.IBSCBS.gIBSCBSMono?.gMonoPadrao?.qBCMono.GetValueOrDefault() ?? 0;
                        item.IbsCbs.IbsMonoAdRem = det.imposto.IBSCBS.gIBSCBSMono?.gMonoPadrao?.adRemIBS.GetValueOrDefault() ?? 0;
                        item.IbsCbs.IbsMonoValor = det.imposto.IBSCBS.gIBSCBSMono?.gMonoPadrao?.vIBSMono.GetValueOrDefault() ?? 0;
                        item.IbsCbs.CbsMonoAdRem = det.imposto.IBSCBS.gIBSCBSMono?.gMonoPadrao?.adRemCBS.GetValueOrDefault() ?? 0;
                        item.IbsCbs.CbsMonoValor = det.imposto.IBSCBS.gIBSCBSMono?.gMonoPadrao?.vCBSMono.GetValueOrDefault() ?? 0;
                        // The monophase retention fields can come from two groups. The values in
                        // gMonoReten are used first, then those in gMonoRet, then 0. Both groups
                        // write to the same properties.
                        item.IbsCbs.BaseCalculoMonoRetQuantidade = det.imposto.IBSCBS.gIBSCBSMono?.gMonoReten?.qBCMonoReten ?? det.imposto.IBSCBS.gIBSCBSMono?.gMonoRet?.qBCMonoRet ?? 0;
                        item.IbsCbs.IbsMonoRetAdRem = det.imposto.IBSCBS.gIBSCBSMono?.gMonoReten?.adRemIBSReten ?? det.imposto.IBSCBS.gIBSCBSMono?.gMonoRet?.adRemIBSRet ?? 0;
                        item.IbsCbs.IbsMonoRetValor = det.imposto.IBSCBS.gIBSCBSMono?.gMonoReten?.vIBSMonoReten ?? det.imposto.IBSCBS.gIBSCBSMono?.gMonoRet?.vIBSMonoRet ?? 0;
                        item.IbsCbs.CbsMonoRetAdRem = det.imposto.IBSCBS.gIBSCBSMono?.gMonoReten?.adRemCBSReten ?? det.imposto.IBSCBS.gIBSCBSMono?.gMonoRet?.adRemCBSRet ?? 0;
                        item.IbsCbs.CbsMonoRetValor = det.imposto.IBSCBS.gIBSCBSMono?.gMonoReten?.vCBSMonoReten ?? det.imposto.IBSCBS.gIBSCBSMono?.gMonoRet?.vCBSMonoRet ?? 0;
                    }
                    // The returned IPI value is set only when the devolution has its IPI subgroup.
                    // Otherwise it keeps its default.
                    if (det.impostoDevol != null)
                    {
                        // PercentualDevolvido is copied unchanged from pDevol.
                        item.ImpostoDevolvido = new DfeItemImpostoDevol
                        {
                            DfeItem = item,
                            PercentualDevolvido = det.impostoDevol.pDevol
                        };
                        if (det.impostoDevol.IPI != null)
                        {
                            item.ImpostoDevolvido.IpiDevolvidoValor = det.impostoDevol.IPI.vIPIDevol;
                        }
                    }

                    // Traceability lots keep their quantity and dates as issued. Only the text
                    // fields default to empty.
                    if (det.prod.rastro != null && det.prod.rastro.Any())
                    {
                        // Lots are added in file order. With no rastro entries, Rastro keeps
                        // whatever value DfeItem was constructed with.
                        item.Rastro = new System.Collections.Generic.List<DfeItemRastro>();
                        foreach (var rastro in det.prod.rastro)
                        {
                            var detalheRastro = new DfeItemRastro
                            {
                                DfeItem = item,
                                NumeroLote = rastro.nLote ?? string.Empty,
                                QuantidadeLote = rastro.qLote,
                                DataFabricacao = rastro.dFab,
                                DataValidade = rastro.dVal,
                                CodigoAgregacao = rastro.cAgreg ?? string.Empty,
                            };
                            item.Rastro.Add(detalheRastro);
                        }
                    }
                    // Both UFDesemb and UFTerceiro must be UnidadeFederativa member names for each
                    // import declaration.
                    if (det.prod.DI != null && det.prod.DI.Any())
                    {
                        // Each DI produces one DfeItemImportacao, in file order, and only the
                        // declaration fields listed below are read.
                        item.DadosImportacao = new System.Collections.Generic.List<DfeItemImportacao>();
                        foreach (var di in det.prod.DI)
                        {
                            // For example, a declaration whose UFDesemb is a valid member but
                            // whose UFTerceiro is absent throws in Enum.Parse, and the whole
                            // conversion fails. vAFRMM falls back to 0, while dDI, dDesemb and
                            // CNPJ are copied without a fallback.
                            var detalheImportacao = new DfeItemImportacao
                            {
                                DfeItem = item,
                                NumeroDocumento = di.nDI ?? string.Empty,
                                DataRegistroDocumento = di.dDI,
                                LocalDesembaraco = di.xLocDesemb ?? string.Empty,
                                UfDesembaraco = (UnidadeFederativa)Enum.Parse(typeof(UnidadeFederativa), di.UFDesemb),
                                DataDesembaraco = di.dDesemb,
                                ValorAfrmm = di.vAFRMM.GetValueOrDefault(),
                                CnpjAdquirente = di.CNPJ,
                                UfAdquirente = (UnidadeFederativa)Enum.Parse(typeof(UnidadeFederativa), di.UFTerceiro),
                                CodigoExportador = di.cExportador ?? string.Empty,
                                TipoIntermediacao = ToLorlarenTipoIntermediacao(di.tpIntermedio),
                                TipoTransporteInternacional = ToLorlarenTipoTransporteInternacional(di.tpViaTransp),
                            };
                            item.DadosImportacao.Add(detalheImportacao);
                        }
                    }
                    if (det.prod.detExport != null && det.prod.detExport.Any())
                    {
                        item.DadosExportacao = new System.Collections.Generic.List<DfeItemExportacao>();
                        foreach (var export in det.prod.detExport)
                        {
                            // Worked case: a detExport with only nDraw gives the drawback number,
                            // empty registry and key strings, and a quantity of 0. With exportInd
                            // present but nRE absent, the registry number is an empty string.
                            var detalheExport = new DfeItemExportacao
                            {
                                DfeItem = item,
                                NumeroDrawback = export.nDraw ?? string.Empty,
                                NumeroRegistroExportacao = export.exportInd == null ? string.Empty : export.exportInd.nRE ?? string.Empty,
                                ChaveAcessoNFeRecebida = export.exportInd == null ? string.Empty : export.exportInd.chNFe ?? string.Empty,
                                QuantidadeItemExportado = export.exportInd != null ? export.exportInd.qExport : 0
                            };
                            item.DadosExportacao.Add(detalheExport);
                        }
                    }

                    // The weapons and medicines lists are created whenever the item has a
                    // specific-product group, even if that group is fuel or a vehicle. Fuel and
                    // new vehicle are single objects, so if either appears more than once, the
                    // last one wins.
                    if (det.prod.ProdutoEspecifico != null && det.prod.ProdutoEspecifico.Any())
                    {
                        item.DadosArmamento = new System.Collections.Generic.List<DfeItemArmamento>();
                        item.DadosMedicamento = new System.Collections.Generic.List<DfeItemMedicamento>();
                        foreach (var prod in det.prod.ProdutoEspecifico)
                        {
                            // Each element is matched by its runtime type, and an element of any
                            // type not tested below matches no branch and is ignored.
                            if (prod is NFe.Classes.Informacoes.Detalhe.ProdEspecifico.comb)
                            {
                                var prodComb = prod as NFe.Classes.Informacoes.Detalhe.ProdEspecifico.comb;

                                // UFCons must be a UnidadeFederativa member name, or Enum.Parse
                                // throws. CIDE and encerrante values become 0 when their groups
                                // are missing. nBomba is wrapped in parentheses before
                                // GetValueOrDefault, so a missing encerrante and a missing nBomba
                                // both give 0.
                                item.DadosCombustivel = new DfeItemCombustivel
                                {
                                    DfeItem = item,
                                    CodigoAnp = prodComb.cProdANP ?? string.Empty,
                                    DescricaoAnp = prodComb.descANP ?? string.Empty,
                                    PercentualGlp = prodComb.pGLP.GetValueOrDefault(),
                                    PercentualGasNaturalParaGlp = prodComb.pMixGN.GetValueOrDefault(),
                                    PercentualGasNaturalNacional = prodComb.pGNn.GetValueOrDefault(),
                                    PercentualGasNaturalImportado = prodComb.pGNi.GetValueOrDefault(),
                                    ValorPartida = prodComb.vPart.GetValueOrDefault(),
                                    CodigoCodif = prodComb.CODIF ?? string.Empty,
                                    QuantidadeTemperaturaAmbiente = prodComb.qTemp.GetValueOrDefault(),
                                    UfConsumo = (UnidadeFederativa)Enum.Parse(typeof(UnidadeFederativa), prodComb.UFCons),
                                    CideBaseCalculo = prodComb.CIDE?.qBCProd ?? 0,
                                    CideAliquota = prodComb.CIDE?.vAliqProd ?? 0,
                                    CideValor = prodComb.CIDE?.vCIDE ?? 0,
                                    EncerranteNumeroBico = prodComb.encerrante?.nBico ?? 0,
                                    EncerranteNumeroBomba = (prodComb.encerrante?.nBomba).GetValueOrDefault(),
                                    EncerranteNumeroTanque = prodComb.encerrante?.nTanque ?? 0,
                                    EncerranteValorInicio = prodComb.encerrante?.vEncIni ?? 0,
                                    EncerranteValorFim = prodComb.encerrante?.vEncFin ?? 0
                                };
                            }
                            else if (prod is NFe.Classes.Informacoes.Detalhe.ProdEspecifico.arma)
                            {
                                var prodArma = prod as NFe.Classes.Informacoes.Detalhe.ProdEspecifico.arma;

                                var arma = new DfeItemArmamento
                                {
                                    DfeItem = item,
                                    Tipo = ToLorlarenTipoArma(prodArma.tpArma),
                                    NumeroSerie = prodArma.nSerie ?? string.Empty,
                                    NumeroCano = prodArma.nCano ?? string.Empty,
                                    Descricao = prodArma.descr ?? string.Empty
                                };
                                item.DadosArmamento.Add(arma);

                                throw new NotImplementedException("Não foi implemetando tipo armamento, aguardando correção no Zeus");
                            }
                            else if (prod is NFe.Classes.Informacoes.Detalhe.ProdEspecifico.veicProd)
                            {
                                var prodVeiculo = prod as NFe.Classes.Informacoes.Detalhe.ProdEspecifico.veicProd;

                                // Both weights arrive as strings and are parsed by StrToDecimalDef
                                // with 0 passed as the default. CMT and espVeic are turned into
                                // text with ToString, while anoMod, anoFab and lota are copied as
                                // they are. The operation type, VIN condition, vehicle condition
                                // and restriction type each go through their own mapping helper.
                                item.DadosVeiculoNovo = new DfeItemVeiculoNovo
                                {
                                    DfeItem = item,
                                    TipoOperacao = ToLorlarenVeiculoTipoOperacao(prodVeiculo.tpOp),
                                    Chassi = prodVeiculo.chassi ?? string.Empty,
                                    CodigoCor = prodVeiculo.cCor ?? string.Empty,
                                    DescricaoCor = prodVeiculo.xCor ?? string.Empty,
                                    PotenciaMotorCv = prodVeiculo.pot ?? string.Empty,
                                    Cilidradas = prodVeiculo.cilin ?? string.Empty,
                                    PesoBruto = prodVeiculo.pesoB.StrToDecimalDef(0),
                                    PesoLiquido = prodVeiculo.pesoL.StrToDecimalDef(0),
                                    NumeroSerie = prodVeiculo.nSerie ?? string.Empty,
                                    TipoCombusivel = prodVeiculo.tpComb ?? string.Empty,
                                    NumeroMotor = prodVeiculo.nMotor ?? string.Empty,
                                    Cmt = prodVeiculo.CMT.ToString(),
                                    DistanciaEixos = prodVeiculo.dist ?? string.Empty,
                                    AnoModelo = prodVeiculo.anoMod,
                                    AnoFabricacao = prodVeiculo.anoFab,
                                    TipoPintura = prodVeiculo.tpPint ?? string.Empty,
                                    TipoVeiculo = prodVeiculo.tpVeic ?? string.Empty,
                                    EspecieVeiculo = prodVeiculo.espVeic.ToString(),
                                    CondicaoVin = ToLorlarenCondicaoVin(prodVeiculo.VIN),
                                    CondicaoVeiculo = ToLorlarenCondicaoVeiculo(prodVeiculo.condVeic),
                                    CodigoMarcaModelo = prodVeiculo.cMod ?? string.Empty,
                                    CodigoCorDenatram = prodVeiculo.cCorDENATRAN ?? string.Empty,
                                    CapacidadeLotacao = prodVeiculo.lota,
                                    TipoRestricao = ToLorlarenVeiculoTipoRestricao(prodVeiculo.tpRest),
                                };
                            }
                            else if (prod is NFe.Classes.Informacoes.Detalhe.ProdEspecifico.med)
                            {
                                var prodMedicamento = prod as NFe.Classes.Informacoes.Detalhe.ProdEspecifico.med;

                                var med = new DfeItemMedicamento
                                {
                                    DfeItem = item,
                                    CodigoAnvisa = prodMedicamento.cProdANVISA ?? string.Empty,
                                    ValorMaximoConsumidor = prodMedicamento.vPMC,
                                    MotivoIsencao = prodMedicamento.xMotivoIsencao ?? string.Empty,
                                    NumeroLote = prodMedicamento.nLote ?? string.Empty,
                                    QuantidadeLote = prodMedicamento.qLote.GetValueOrDefault(),
                                    DataFabricacao = prodMedicamento.dFab ?? throw new ArgumentException("Data de fabricação do medicamento não informada"),
                                    DataValidade = prodMedicamento.dVal ?? throw new ArgumentException("Data de fabricação do medicamento não informada")
                                };
                                item.DadosMedicamento.Add(med);

                                throw new NotImplementedException("Não foi implemetando tipo medicamento, aguardando correção no Zeus");
                            }
                        }
                    }

                    // The item is added only after all its tax and product groups have been
                    // filled.
                    dfe.Itens.Add(item);
                }
            }

            // The Dfe is returned as an object graph only. Nothing in this method writes it to
            // storage or sets an Id on the Pessoa records it built.
            return dfe;
        }
    }
}
