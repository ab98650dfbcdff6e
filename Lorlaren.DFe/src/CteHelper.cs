/*
 * Maps a deserialized cteProc onto a ConhecimentoTransporte. It copies the identification and
 * totals, translates the ICMS group into a CST code with its values, and builds the issuer as a
 * carrier Pessoa with an optional address and phone. The current Sessao must have a company set,
 * and Configuracao must be available before calling. The method reads the input only and returns a
 * new object.
 */
using System;
using Lorlaren.Business;
using Lorlaren.Core.Model;
using Lorlaren.Tools;

namespace Lorlaren.DFe
{
    public static class CteHelper
    {
        public static ConhecimentoTransporte ToLorlarenConhecimento(this CTe.Classes.cteProc cteproc)
        {
            // ChaveAcesso keeps only the digits of infCte.Id, so any non-numeric prefix is
            // removed. Both dates come from the issue timestamp with its offset dropped. Desconto
            // is fixed at zero, so ValorDocumento equals ValorServico, which is vTPrest.
            var retorno = new ConhecimentoTransporte
            {
                IdEmpresa = Sessao.Current.Acesso.Empresa.Id,
                Serie = $"{cteproc.CTe.infCte.ide.serie}",
                Numero = $"{cteproc.CTe.infCte.ide.nCT}",
                ChaveAcesso = Funcoes.OnlyNumber(cteproc.CTe.infCte.Id, false, false),
                DataDocumento = cteproc.CTe.infCte.ide.dhEmi.DateTime,
                DataServico = cteproc.CTe.infCte.ide.dhEmi.DateTime,
                TipoFrete = ConhecimentoTipo.ContaDestinatario,
                Cfop = cteproc.CTe.infCte.ide.CFOP,
                ValorServico = cteproc.CTe.infCte.vPrest.vTPrest,
                Desconto = 0,
                ValorDocumento = cteproc.CTe.infCte.vPrest.vTPrest
            };

            // TipoICMS holds one concrete ICMS group class. The chain below checks its runtime
            // type, and a group it does not list leaves every Icms field at its default.
            var impostos = cteproc.CTe.infCte.imp.ICMS.TipoICMS;

            // A Simples Nacional group is recorded as CST "90" with no base, rate or value filled
            // in.
            if (impostos is CTe.Classes.Informacoes.Impostos.ICMS.ICMSSN)
            {
                retorno.IcmsCst = "90";
            }
            else if (impostos is CTe.Classes.Informacoes.Impostos.ICMS.ICMS00)
            {
                var config = impostos as CTe.Classes.Informacoes.Impostos.ICMS.ICMS00;

                retorno.IcmsCst = "00";
                retorno.IcmsBaseCalculo = config.vBC;
                retorno.IcmsAliquota = config.pICMS;
                retorno.IcmsValor = config.vICMS;
            }
            else if (impostos is CTe.Classes.Informacoes.Impostos.ICMS.ICMS20)
            {
                var config = impostos as CTe.Classes.Informacoes.Impostos.ICMS.ICMS20;
                retorno.IcmsCst = "20";
                retorno.IcmsReducao = config.pRedBC;
                retorno.IcmsBaseCalculo = config.vBC;
                retorno.IcmsAliquota = config.pICMS;
                retorno.IcmsValor = config.vICMS;
            }
            else if (impostos is CTe.Classes.Informacoes.Impostos.ICMS.ICMS45)
            {
                var config = impostos as CTe.Classes.Informacoes.Impostos.ICMS.ICMS45;
                             
                // One ICMS45 group can stand for CST 40, 41 or 51. Any other CST in it leaves
                // IcmsCst unset, and no tax amounts are copied for this group.
                if (config.CST == CTe.Classes.Informacoes.Tipos.CST.ICMS40) 
                {
                    retorno.IcmsCst = "40";
                }
                else if (config.CST == CTe.Classes.Informacoes.Tipos.CST.ICMS41) 
                {
                    retorno.IcmsCst = "41";
                }
            
                if (config.CST == CTe.Classes.Informacoes.Tipos.CST.ICMS51) 
                {
                    retorno.IcmsCst = "51";
                }
            }
            else if (impostos is CTe.Classes.Informacoes.Impostos.ICMS.ICMS60)
            {
                // For CST 60 only the code is stored, and the tax fields keep their defaults.
                retorno.IcmsCst = "60";
            }
            else if (impostos is CTe.Classes.Informacoes.Impostos.ICMS.ICMS90)
            {
                var config = impostos as CTe.Classes.Informacoes.Impostos.ICMS.ICMS90;
                retorno.IcmsCst = "90";
                retorno.IcmsBaseCalculo = config.vBC;
                retorno.IcmsAliquota = config.pICMS;
                retorno.IcmsValor = config.vICMS;
            }

            // The issuer is tied to the company only when registrations are kept separate per
            // company. Otherwise IdEmpresa is null and the record is shared. It is a legal entity
            // whenever CNPJ is present, and an ICMS contributor when IE is present. Observacao
            // pads the series to 3 digits and the number to 9, so series 1 and number 123 give
            // "001-000000123".
            retorno.Emitente = new Pessoa
            {
                IdEmpresa = Configuracao.Current.PadraoCadastroSeparadoEmpresa ? Sessao.Current.Acesso.Empresa.Id : (int?)null,
                Cnpj = cteproc.CTe.infCte.emit.CNPJ,
                InscricaoEstadual = cteproc.CTe.infCte.emit.IE ?? string.Empty,
                TipoPessoa = cteproc.CTe.infCte.emit.CNPJ != null ? TipoPessoa.Juridica : TipoPessoa.Fisica,
                ContribuinteIcms = Funcoes.IsNotNull(cteproc.CTe.infCte.emit.IE) ? ContribuinteIcms.Contribuinte : ContribuinteIcms.NaoContribuinte,
                RegimeTributario = RegimeTributario.LucroPresumido,
                NomeFantasia = cteproc.CTe.infCte.emit.xFant,
                RazaoSocial = cteproc.CTe.infCte.emit.xNome,
                IsTransportadora = true,
                Observacao = string.Format("Cadastro gerado na importação dos dados da CTe \"{0:D3}-{1:D9}\" de \"{2:dd/MM/yyyy}\", emitida por \"{3}\"",
                 cteproc.CTe.infCte.ide.serie, cteproc.CTe.infCte.ide.nCT, retorno.DataDocumento, cteproc.CTe.infCte.emit.xNome),
                Enderecos = cteproc.CTe.infCte.emit.enderEmit == null ? new System.Collections.Generic.List<PessoaEndereco>() : new System.Collections.Generic.List<PessoaEndereco>
                {
                    new PessoaEndereco
                    {
                        // An address is created only when enderEmit exists. Enum.Parse throws
                        // ArgumentException if ProxyUF is not a UnidadeFederativa member name, and
                        // this aborts the whole conversion. Cep uses the D8 format.
                        Tipo = TipoEndereco.Padrao,
                        Endereco = new Endereco
                        {
                            Logradouro = cteproc.CTe.infCte.emit.enderEmit.xLgr ?? string.Empty,
                            Numero = cteproc.CTe.infCte.emit.enderEmit.nro ?? string.Empty,
                            Bairro = cteproc.CTe.infCte.emit.enderEmit.xBairro ?? string.Empty,
                            Cep = string.Format("{0:D8}", cteproc.CTe.infCte.emit.enderEmit.CEP),
                            Complemento = cteproc.CTe.infCte.emit.enderEmit.xCpl ?? string.Empty,
                            Cidade = new Cidade
                            {
                                Ibge = cteproc.CTe.infCte.emit.enderEmit.cMun,
                                Nome = cteproc.CTe.infCte.emit.enderEmit.xMun,
                                Uf = (UnidadeFederativa)Enum.Parse(typeof(UnidadeFederativa), cteproc.CTe.infCte.emit.enderEmit.ProxyUF)
                            }
                        }
                    }
                },
                Telefones = cteproc.CTe.infCte.emit.enderEmit?.fone == null ? new System.Collections.Generic.List<Telefone>() : new System.Collections.Generic.List<Telefone>
                {
                    new Telefone
                    {
                        // The phone keeps only its digits and gets a fixed label. It is added only
                        // when enderEmit and its fone are both non-null.
                        Nome = "Importado Automaticamente",
                        Numero = Funcoes.OnlyNumber(cteproc.CTe.infCte.emit.enderEmit.fone, false, false)
                    }
                }
            };
            
            // Fields not set above, such as IcmsReducao outside CST 20, keep the defaults of
            // ConhecimentoTransporte.
            return retorno;
        }
    }
}
