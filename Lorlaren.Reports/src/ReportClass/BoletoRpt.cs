/*
 * Builds the boleto report, either as PDF bytes (GerarPdf) or through the normal Executar path
 * (Imprimir). Both start with PreencherDadosFaltantes, which reloads the account, beneficiary
 * company and payer from the database when they look incomplete. It then fills the beneficiary
 * from the account holder and the payer from a bank query by document number.
 * ValidarBeneficiarioPagador runs only after those fallbacks, so it rejects a blank name only when
 * all of them failed. The bank number then picks the logo, and the three objects become one-row
 * data sources for the rptBoletoPadrao_A4 layout.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Lorlaren.Boleto.BancosApi;
using Lorlaren.Boleto.BancosApi.Bancos;
using System.Threading.Tasks;
using FastReport;
using FastReport.Utils;
using Lorlaren.Business;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using Lorlaren.Core.Dal;
using Lorlaren.Reports.Properties;

namespace Lorlaren.Reports.ReportClass
{
    public sealed class BoletoRpt : ReportBase
    {
        public byte[] GerarPdf(FaturaBoleto boleto, Empresa beneficiario, Pessoa pagador)
        {
            // Acao is reset to Nenhuma here, before any report work. After Executar, the report is
            // saved with SalvarPdf into a memory stream and its bytes are returned.
            Acao = AcaoRelatorio.Nenhuma;
            // The ref parameters let PreencherDadosFaltantes swap beneficiario and pagador for
            // reloaded or newly created objects, and those replacements are what get registered
            // below.
            PreencherDadosFaltantes(boleto, ref beneficiario, ref pagador);
            ValidarBeneficiarioPagador(boleto, beneficiario, pagador);

            // Only bank numbers 237, 748 and 756 have a bundled logo. Any other number throws
            // NotImplementedException before a report is opened. The same switch appears in
            // Imprimir.
            switch (boleto.ContaBoletoProxy.BancoNumero)
            {
                case 237:
                    boleto.LogoBanco = Resources._237;
                    break;
                case 748:
                    boleto.LogoBanco = Resources._748;
                    break;
                case 756:
                    boleto.LogoBanco = Resources._756;
                    break;
                default:
                    throw new NotImplementedException("Logotipo não implementado para este banco.");
            }

            using (var report = GetReport())
            {
                // Each object is wrapped in a one-element array, so the layout sees a data source
                // with exactly one row. Only Boleto and Beneficiario are explicitly enabled here.
                report.RegisterData(new[] { boleto }, "Boleto");
                report.RegisterData(new[] { beneficiario }, "Beneficiario");
                report.RegisterData(new[] { pagador }, "Pagador");
                report.GetDataSource("Boleto").Enabled = true;
                report.GetDataSource("Beneficiario").Enabled = true;

                if (File.Exists(Path.Combine(ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptBoletoPadrao_A4.frx")))
                    report.Load(Path.Combine(ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptBoletoPadrao_A4.frx"));
                else
                    report.Load(new MemoryStream(Resources.rptBoletoPadrao_A4));

                // Config.ReportSettings is FastReport's static configuration, so progress stays
                // hidden for any later report in the same process.
                Config.ReportSettings.ShowProgress = false;
                // The layout parameters receive the text "Sim" or "Não" rather than a bool. The
                // values come from the account's flags for the delivery-receipt copy and the
                // printing instructions.
                SetarParametro("ImprimeViaEntrega", boleto.ContaApi.MostrarComprovanteEntregaBoleto ? "Sim" : "Não");
                SetarParametro("MostrarInstrucao", boleto.ContaApi.MostrarInstrucoesImpressao ? "Sim" : "Não");

                Executar(report);
                byte[] ret;
                // ToArray copies the stream contents before the MemoryStream is disposed. The
                // bytes are returned after the report's using block ends.
                using (var ms = new MemoryStream())
                {
                    SalvarPdf(ms, report);
                    ret = ms.ToArray();
                }
                return ret;
            }
        }

        public void Imprimir(FaturaBoleto boleto, Empresa beneficiario, Pessoa pagador)
        {
            // Same preparation and layout as GerarPdf, except that Acao and ShowProgress are not
            // set here, so both keep whatever values are already in place.
            PreencherDadosFaltantes(boleto, ref beneficiario, ref pagador);
            ValidarBeneficiarioPagador(boleto, beneficiario, pagador);

            switch (boleto.ContaBoletoProxy.BancoNumero)
            {
                case 237:
                    boleto.LogoBanco = Resources._237;
                    break;
                case 748:
                    boleto.LogoBanco = Resources._748;
                    break;
                case 756:
                    boleto.LogoBanco = Resources._756;
                    break;
                default:
                    throw new NotImplementedException("Logotipo não implementado para este banco.");
            }

            using (var report = GetReport())
            {
                report.RegisterData(new[] { boleto }, "Boleto");
                report.RegisterData(new[] { beneficiario }, "Beneficiario");
                report.RegisterData(new[] { pagador }, "Pagador");
                report.GetDataSource("Boleto").Enabled = true;
                report.GetDataSource("Beneficiario").Enabled = true;

                if (File.Exists(Path.Combine(ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptBoletoPadrao_A4.frx")))
                    report.Load(Path.Combine(ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptBoletoPadrao_A4.frx"));
                else
                    report.Load(new MemoryStream(Resources.rptBoletoPadrao_A4));

                SetarParametro("ImprimeViaEntrega", boleto.ContaApi.MostrarComprovanteEntregaBoleto ? "Sim" : "Não");
                SetarParametro("MostrarInstrucao", boleto.ContaApi.MostrarInstrucoesImpressao ? "Sim" : "Não");

                Executar(report);
            }
        }

        private static void ValidarBeneficiarioPagador(FaturaBoleto boleto, Empresa beneficiario, Pessoa pagador)
        {
            // This check runs after the fill-in step, so it fails only if neither the reload nor
            // the fallbacks produced a name. N0 prints the invoice id with the current culture's
            // digit grouping.
            if (beneficiario == null || beneficiario.RazaoSocial.IsNull())
                throw new ArgumentException($"Não foi possível carregar a empresa beneficiária da fatura #{boleto.Fatura.Id:N0}. O boleto não pode ser gerado com os dados em branco.");
            if (pagador == null || pagador.RazaoSocial.IsNull())
                throw new ArgumentException($"Não foi possível carregar o pagador da fatura #{boleto.Fatura.Id:N0}. O boleto não pode ser gerado com os dados em branco.");
        }

        // O cadastro pode estar presente mas incompleto (a empresa escolhida na
        // emissão pode não ser a do boleto, e o pagador pode não ter banco/ endereço preenchidos), e
        // sem isso o pdf saía com os dados em branco. Nesses casos busca cada
        // parte em separado.
        private static bool BeneficiarioIncompleto(Empresa beneficiario)
        {
            // A beneficiary counts as complete with a name and a CNPJ. Its address is not checked.
            return beneficiario == null || beneficiario.RazaoSocial.IsNull() || beneficiario.Cnpj.IsNull();
        }

        private static bool PagadorIncompleto(Pessoa pagador)
        {
            // A null anywhere along EnderecoPrincipal?.Endereco becomes false through ?? false,
            // which marks the payer as incomplete even when the name and CNPJ are present.
            return pagador == null || pagador.RazaoSocial.IsNull() || pagador.Cnpj.IsNull() || pagador.Enderecos == null
                   || !(pagador.EnderecoPrincipal?.Endereco?.IsPreenchido ?? false);
        }

        private static void PreencherDadosFaltantes(FaturaBoleto boleto, ref Empresa beneficiario, ref Pessoa pagador)
        {
            // An account is flagged incomplete only when it has a database id (Id > 0) but lacks
            // the agency number or the cedente. An account without an id is never reloaded by this
            // flag.
            bool contaIncompleta = boleto.ContaApi != null && boleto.ContaApi.Id > 0
                                                           && (boleto.ContaApi.AgenciaNumero.IsNull() || boleto.ContaApi.Cedente.IsNull());

            // If all three parts are complete, the method returns without opening a database
            // connection.
            if (!BeneficiarioIncompleto(beneficiario) && !PagadorIncompleto(pagador)
                && !contaIncompleta)
                return;

            // Database errors are logged and swallowed, so the fallbacks below still run with
            // whatever was loaded before the failure.
            try
            {
                using (var ctx = new Conexao())
                {
                    // The account is also reloaded when the beneficiary is incomplete and
                    // TitularNome is empty, because PreencherBeneficiarioPeloTitular copies the
                    // holder fields from it. If Carregar returns null, the existing account is
                    // kept.
                    if (contaIncompleta || (boleto.ContaApi?.Id > 0 && BeneficiarioIncompleto(beneficiario) && boleto.ContaApi.TitularNome.IsNull()))
                        boleto.ContaApi = new ContaDal(ctx).Carregar(boleto.ContaApi.Id, CargaBusca.Completa) ?? boleto.ContaApi;

                    // The invoice is loaded only for IdEmpresa and the payer id. Without an
                    // invoice id, neither the beneficiary nor the payer is reloaded from the
                    // database.
                    var fatura = boleto.Fatura?.Id > 0 ? new FaturaDal(ctx).Carregar(boleto.Fatura.Id, CargaBusca.Simples) : null;
                    if (fatura != null)
                    {
                        // Each reload falls back with ?? to the previous object, so a partly
                        // filled record is never replaced by null.
                        if (BeneficiarioIncompleto(beneficiario) && fatura.IdEmpresa > 0)
                            beneficiario = new EmpresaDal(ctx).Carregar(fatura.IdEmpresa, CargaBusca.Completa) ?? beneficiario;
                        if (PagadorIncompleto(pagador) && fatura.Pessoa?.Id > 0)
                            pagador = new PessoaDal(ctx).Carregar(fatura.Pessoa.Id, CargaBusca.Completa) ?? pagador;
                    }
                }
            }
            catch (Exception ex) { Funcoes.GravarLog($"[Boleto] Falha ao recarregar os cadastros da fatura {boleto.Fatura?.Id} para gerar o pdf."); Funcoes.GravarLog(ex); }

            // Checked again after the reload: only what is still incomplete goes on to the
            // account-holder and bank fallbacks.
            if (BeneficiarioIncompleto(beneficiario))
                PreencherBeneficiarioPeloTitular(boleto, ref beneficiario);
            if (PagadorIncompleto(pagador))
                PreencherPagadorPeloBanco(boleto, ref pagador);
        }

        // Preenche o cedente com os dados do titular da conta bancária do
        // boleto, que é quem efetivamente cedeu o boleto.
        private static void PreencherBeneficiarioPeloTitular(FaturaBoleto boleto, ref Empresa beneficiario)
        {
            // Without an account there is nothing to copy, and a null beneficiary stays null for
            // ValidarBeneficiarioPagador to reject.
            var conta = boleto.ContaApi;
            if (conta == null)
                return;
            if (beneficiario == null)
                beneficiario = new Empresa();
            // Name and CNPJ are filled only when empty, so values already in the company record
            // win over the holder's.
            if (beneficiario.RazaoSocial.IsNull())
                beneficiario.RazaoSocial = conta.TitularNome;
            if (beneficiario.Cnpj.IsNull())
                beneficiario.Cnpj = conta.TitularCnpj;
            // The address is copied as a block, gated on the street line alone. Number, district
            // and CEP are overwritten even if already set. The city is taken only when the
            // holder's city has a name.
            if (beneficiario.EnderecoLogradouro.IsNull())
            {
                beneficiario.EnderecoLogradouro = conta.TitularLogradouro;
                beneficiario.EnderecoNumero = conta.TitularNumero;
                beneficiario.EnderecoBairro = conta.TitularBairro;
                beneficiario.EnderecoCep = conta.TitularCep;
                if (conta.TitularCidade != null && conta.TitularCidade.Nome.IsNotNull())
                    beneficiario.EnderecoCidade = conta.TitularCidade;
            }
        }

        // Preenche o pagador consultando o sacado no banco, usando o nosso número
        // para localizar o boleto na cobrança. Assim o endereço do pagador é trazido
        // da própria consulta bancária.
        // Se o banco não retornar nada, recua para a razão social informada na emissão.
        private static void PreencherPagadorPeloBanco(FaturaBoleto boleto, ref Pessoa pagador)
        {
            // The payer and its address list are created up front. This gives the bank data and
            // the final Sacado fallback an object to write to.
            if (pagador == null)
                pagador = new Pessoa();
            if (pagador.Enderecos == null)
                pagador.Enderecos = new List<PessoaEndereco>();

            try
            {
                // The bank is queried only for an account with a database id and a non-empty
                // Documento, which is sent as the nosso número.
                if (boleto.ContaApi?.Id > 0 && boleto.Documento.IsNotNull())
                {
                    Conta conta;
                    using (var ctx = new Conexao())
                    {
                        // A fresh complete copy of the account is loaded and handed to
                        // BancoBoletoApiFactory.Create. The connection is disposed before the
                        // remote call starts.
                        conta = new ContaDal(ctx).Carregar(boleto.ContaApi.Id, CargaBusca.Completa);
                    }

                    string nossoNumero = boleto.Documento;
                    // The query runs on a thread-pool task and is waited synchronously, so this
                    // method blocks until the bank answers. GetAwaiter().GetResult() rethrows the
                    // original exception rather than an AggregateException.
                    var consulta = conta == null ? null : Task.Run(() => BancoBoletoApiFactory.Create(conta).ConsultarNossoNumero(nossoNumero)).GetAwaiter().GetResult();
                    if (consulta != null)
                    {
                        if (pagador.RazaoSocial.IsNull())
                            pagador.RazaoSocial = consulta.Sacador;
                        if (pagador.Cnpj.IsNull())
                            pagador.Cnpj = consulta.PagadorDocumento;

                        // The bank's address is used only if it has at least one of street, city
                        // or CEP, and the payer has no filled principal address.
                        if ((consulta.PagadorLogradouro.IsNotNull() || consulta.PagadorCidade.IsNotNull() || consulta.PagadorCep.IsNotNull())
                            && !(pagador.EnderecoPrincipal?.Endereco?.IsPreenchido ?? false))
                        {
                            var cidade = new Cidade { Nome = consulta.PagadorCidade };
                            // The UF is trimmed and parsed case-insensitively. A null or
                            // unrecognized value leaves cidade.Uf at its default.
                            if (Enum.TryParse(consulta.PagadorUf?.Trim(), true, out UnidadeFederativa uf))
                                cidade.Uf = uf;

                            // Existing Padrao entries are removed first, so the list ends with
                            // exactly one address of that type, the bank's.
                            pagador.Enderecos.RemoveAll(e => e.Tipo == TipoEndereco.Padrao);
                            pagador.Enderecos.Add(new PessoaEndereco { Tipo = TipoEndereco.Padrao, Endereco = new Endereco { Logradouro = consulta.PagadorLogradouro, Numero = consulta.PagadorNumero, Bairro = consulta.PagadorBairro, Cep = consulta.PagadorCep, Cidade = cidade } });
                        }
                    }
                }
            }
            catch (Exception ex) { Funcoes.GravarLog($"[Boleto] Falha ao consultar no banco os dados do pagador do boleto {boleto.Documento} (fatura {boleto.Fatura?.Id})."); Funcoes.GravarLog(ex); }

            // This runs even when the bank call failed or was skipped, so an empty payer name
            // still gets boleto.Sacado.
            if (pagador.RazaoSocial.IsNull())
                pagador.RazaoSocial = boleto.Sacado;
        }
    }
}
