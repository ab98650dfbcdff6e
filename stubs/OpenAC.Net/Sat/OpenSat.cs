// Stand-in for OpenAC.Net.Sat (OpenSat) and the SAT device it drives through the manufacturer's DLL.
// No DLL is loaded (PathDll and Modelo are kept as configured): the device is emulated in the process. It
// numbers, keys and totals each sale it is sent, remembers the sessions and the last sale, and cancels that
// last sale, answering with the return codes of the SAT specification (08000 active, 06000 sale issued,
// 07000 cancelled, 10000 status, 06010/07007/11003 errors).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using OpenAC.Net.DFe.Core.Common;
using OpenAC.Net.Sat.Events;

namespace OpenAC.Net.Sat.Events
{
    public sealed class NumeroSessaoEventArgs : EventArgs
    {
        public NumeroSessaoEventArgs(int sessao) { Sessao = sessao; }
        public int Sessao { get; }
    }
}

namespace OpenAC.Net.Sat
{
    public sealed class SatArquivos
    {
        public bool SalvarCFe { get; set; }
        public bool SalvarCFeCanc { get; set; }
        public bool SalvarEnvio { get; set; }
        public bool SepararPorCNPJ { get; set; }
        public bool SepararPorMes { get; set; }
        public string PastaCFeVenda { get; set; }
        public string PastaCFeCancelamento { get; set; }
        public string PastaEnvio { get; set; }
        public string PrefixoArqCFe { get; set; } = "AD";
        public string PrefixoArqCFeCanc { get; set; } = "ADC";
    }

    public sealed class SatConfig
    {
        public string EmitCNPJ { get; set; }
        public string EmitIE { get; set; }
        public RegTrib EmitCRegTrib { get; set; }
        public RegTribIssqn EmitCRegTribISSQN { get; set; }
        public RatIssqn EmitIndRatISSQN { get; set; }
        public bool RemoverAcentos { get; set; }
        /// <summary>Encoding of the text passed to the DLL; the emulated device reads .NET strings.</summary>
        public bool IsUtf8 { get; set; }
        public int IdeNumeroCaixa { get; set; }
        public decimal InfCFeVersaoDadosEnt { get; set; } = 0.07M;
        public string IdeCNPJ { get; set; }
        public DFeTipoAmbiente IdeTpAmb { get; set; }
    }

    public enum ModeloSat { Cdecl, StdCall }

    public class SatResposta
    {
        public int CodigoDeRetorno { get; set; }
        public string MensagemRetorno { get; set; }
        public string RetornoStr { get; set; }
    }

    public sealed class VendaSatResposta : SatResposta
    {
        public CFe Venda { get; set; }
    }

    public sealed class CancelamentoSatResposta : SatResposta
    {
        public CFeCanc Cancelamento { get; set; }
    }

    public sealed class StatusSat
    {
        /// <summary>Access key of the last sale the device issued.</summary>
        public string UltimoCFe { get; set; }
    }

    public sealed class StatusOperacionalResposta : SatResposta
    {
        public StatusSat Status { get; set; } = new StatusSat();
    }

    public sealed class OpenSat : IDisposable
    {
        /// <summary>Serial number of the emulated device.</summary>
        private const int NumeroSerieSat = 900000001;

        // The device's memory: it outlives each OpenSat, as the hardware does.
        private static readonly object Trava = new object();
        private static readonly Dictionary<int, SatResposta> Sessoes = new Dictionary<int, SatResposta>();
        private static int _ultimoNumero;
        private static string _ultimaChave;
        private static bool _ultimaCancelada;

        private static readonly Random Sorteio = new Random();
        private bool _ativo;

        public SatArquivos Arquivos { get; } = new SatArquivos();
        public SatConfig Configuracoes { get; } = new SatConfig();
        public string PathDll { get; set; }
        public string CodigoAtivacao { get; set; }
        public string SignAC { get; set; }
        public ModeloSat Modelo { get; set; }

        public event EventHandler<NumeroSessaoEventArgs> OnGetNumeroSessao;

        public void Ativar()
        {
            if (string.IsNullOrWhiteSpace(CodigoAtivacao))
                throw new InvalidOperationException("Código de ativação do SAT não informado");
            _ativo = true;
        }

        public void Desativar()
        {
            _ativo = false;
        }

        public void Dispose()
        {
            Desativar();
        }

        public CFe NewCFe()
        {
            var cfe = new CFe();
            cfe.InfCFe.VersaoDadosEnt = Configuracoes.InfCFeVersaoDadosEnt;
            cfe.InfCFe.Ide.CNPJ = Configuracoes.IdeCNPJ;
            cfe.InfCFe.Ide.SignAC = SignAC;
            cfe.InfCFe.Ide.NumeroCaixa = Configuracoes.IdeNumeroCaixa;
            cfe.InfCFe.Ide.TpAmb = Configuracoes.IdeTpAmb;
            cfe.InfCFe.Emit.CNPJ = Configuracoes.EmitCNPJ;
            cfe.InfCFe.Emit.IE = Configuracoes.EmitIE;
            cfe.InfCFe.Emit.CRegTrib = Configuracoes.EmitCRegTrib;
            cfe.InfCFe.Emit.CRegTribISSQN = Configuracoes.EmitCRegTribISSQN;
            cfe.InfCFe.Emit.IndRatISSQN = Configuracoes.EmitIndRatISSQN;
            return cfe;
        }

        public SatResposta ConsultarSAT()
        {
            var sessao = NovaSessao();
            return Resposta(new SatResposta(), sessao, 8000, "SAT em operação");
        }

        public VendaSatResposta ConsultarNumeroSessao(int numeroSessao)
        {
            VerificarAtivo();
            lock (Trava)
            {
                if (Sessoes.TryGetValue(numeroSessao, out var resposta) && resposta is VendaSatResposta venda)
                    return venda;
            }
            return Resposta(new VendaSatResposta(), NovaSessao(), 11003, "Sessão não existe");
        }

        public StatusOperacionalResposta ConsultarStatusOperacional()
        {
            var sessao = NovaSessao();
            var resposta = Resposta(new StatusOperacionalResposta(), sessao, 10000, "Resposta com Sucesso");
            lock (Trava)
                resposta.Status.UltimoCFe = _ultimaChave;
            // Only the last access key is reported. A real SAT's status answer also carries fields
            // such as its serial number, network settings, memory use and clock.
            resposta.RetornoStr += $"|{_ultimaChave}";
            return resposta;
        }

        /// <summary>
        /// Issues the sale: checks it, numbers it (nCFe), gives it the emission time, the access key
        /// (cUF 35, AAMM, CNPJ, model 59, device serial, nCFe, cNF, check digit) and the item and sale totals.
        /// </summary>
        public VendaSatResposta EnviarDadosVenda(CFe cfe)
        {
            var sessao = NovaSessao();
            OnGetNumeroSessao?.Invoke(this, new NumeroSessaoEventArgs(sessao));

            var envio = cfe.GetXml();
            if (Configuracoes.RemoverAcentos)
                envio = RemoverAcentos(envio);
            Salvar(Arquivos.SalvarEnvio, Arquivos.PastaEnvio, cfe.InfCFe.Emit.CNPJ, $"ENV-{sessao}.xml", envio);

            var venda = CFe.Load(envio);
            var inf = venda.InfCFe;
            var erro = Validar(inf);
            if (erro != null)
                return Guardar(sessao, Resposta(new VendaSatResposta(), sessao, 6010, "Erro de validação do conteúdo: " + erro));

            foreach (var det in inf.Det)
            {
                det.Prod.VProd = Math.Round(det.Prod.QCom * det.Prod.VUnCom, 2);
                det.Prod.VItem = det.Prod.VProd - det.Prod.VDesc + det.Prod.VOutro;
                if (det.Imposto.Imposto?.Icms is ImpostoIcms00 icms00)
                    icms00.VIcms = Math.Round(det.Prod.VItem * icms00.PIcms / 100, 2);
                if (det.Imposto.Pis?.Pis is ImpostoPisAliq pis)
                    pis.VPis = Math.Round(pis.VBc * pis.PPis, 2);
                if (det.Imposto.Cofins?.Cofins is ImpostoCofinsAliq cofins)
                    cofins.VCofins = Math.Round(cofins.VBc * cofins.PCofins, 2);
            }
            inf.Total.VCFe = inf.Det.Sum(d => d.Prod.VItem);
            inf.Pagto.VTroco = inf.Pagto.Pagamentos.Sum(p => p.VMp) - inf.Total.VCFe;
            if (inf.Pagto.VTroco < 0)
                return Guardar(sessao, Resposta(new VendaSatResposta(), sessao, 6010, "Erro de validação do conteúdo: pagamento menor que o total do cupom"));

            lock (Trava)
            {
                var numero = ++_ultimoNumero;
                var agora = DateTime.Now;
                inf.Versao = inf.VersaoDadosEnt.ToString("0.00", CultureInfo.InvariantCulture);
                inf.Ide.CUF = 35;
                inf.Ide.CNF = Sorteio.Next(100000, 999999).ToString();
                inf.Ide.Mod = 59;
                inf.Ide.NSerieSAT = NumeroSerieSat;
                inf.Ide.NCFe = numero;
                inf.Ide.DhEmissao = new DateTime(agora.Year, agora.Month, agora.Day, agora.Hour, agora.Minute, agora.Second);
                inf.Ide.TpAmb = inf.Ide.TpAmb ?? Configuracoes.IdeTpAmb;
                var chave = Chave(inf.Ide, inf.Emit.CNPJ);
                inf.Ide.CDV = chave[43] - '0';
                inf.Id = "CFe" + chave;
                var documento = inf.Dest.CNPJ ?? inf.Dest.CPF ?? string.Empty;
                inf.Ide.AssinaturaQrcode = Convert.ToBase64String(SHA256.HashData(Encoding.UTF8.GetBytes(
                    $"{chave}|{agora:yyyyMMddHHmmss}|{inf.Total.VCFe.ToString("0.00", CultureInfo.InvariantCulture)}|{documento}")));
                _ultimaChave = chave;
                _ultimaCancelada = false;

                // The CF-e returned here has no XML signature, unlike a real SAT, which signs each
                // CF-e with its own certificate. The QR code field above is only a SHA-256 hash of
                // the key, time, total and buyer document, with no certificate behind it.
                var xml = venda.GetXml();
                Salvar(Arquivos.SalvarCFe, Arquivos.PastaCFeVenda, inf.Emit.CNPJ, $"{Arquivos.PrefixoArqCFe}{chave}.xml", xml);

                var resposta = Resposta(new VendaSatResposta { Venda = venda }, sessao, 6000, "Emitido com sucesso + conteúdo notas.");
                resposta.RetornoStr = $"{sessao}|06000|0000|Emitido com sucesso + conteúdo notas.|||{Convert.ToBase64String(Encoding.UTF8.GetBytes(xml))}|" +
                                      $"{agora:yyyyMMddHHmmss}|CFe{chave}|{inf.Total.VCFe.ToString("0.00", CultureInfo.InvariantCulture)}|{documento}|{inf.Ide.AssinaturaQrcode}";
                return Guardar(sessao, resposta);
            }
        }

        /// <summary>Cancels the device's last sale, which must be the one given and not cancelled yet.</summary>
        public CancelamentoSatResposta CancelarUltimaVenda(CFe cfe)
        {
            var sessao = NovaSessao();
            var chave = new string((cfe.InfCFe.Id ?? string.Empty).Where(char.IsDigit).ToArray());
            lock (Trava)
            {
                // A sale can be cancelled here at any time after it was issued. A real SAT refuses
                // to cancel a sale more than 30 minutes after it was issued.
                if (chave != _ultimaChave || _ultimaCancelada)
                    return Guardar(sessao, Resposta(new CancelamentoSatResposta(), sessao, 7007, "Cupom não é o último emitido ou já foi cancelado"));

                var agora = DateTime.Now;
                var canc = new CFeCanc();
                canc.InfCFe.ChCanc = "CFe" + chave;
                canc.InfCFe.Ide.CUF = 35;
                canc.InfCFe.Ide.CNF = Sorteio.Next(100000, 999999).ToString();
                canc.InfCFe.Ide.Mod = 59;
                canc.InfCFe.Ide.NSerieSAT = NumeroSerieSat;
                canc.InfCFe.Ide.NCFe = ++_ultimoNumero;
                canc.InfCFe.Ide.DhEmissao = new DateTime(agora.Year, agora.Month, agora.Day, agora.Hour, agora.Minute, agora.Second);
                canc.InfCFe.Ide.CNPJ = cfe.InfCFe.Ide.CNPJ;
                canc.InfCFe.Ide.SignAC = cfe.InfCFe.Ide.SignAC;
                canc.InfCFe.Ide.NumeroCaixa = cfe.InfCFe.Ide.NumeroCaixa;
                canc.InfCFe.Emit = cfe.InfCFe.Emit;
                canc.InfCFe.Dest = cfe.InfCFe.Dest;
                canc.InfCFe.Total.VCFe = cfe.InfCFe.Total.VCFe;
                var novaChave = Chave(canc.InfCFe.Ide, cfe.InfCFe.Emit.CNPJ);
                canc.InfCFe.Ide.CDV = novaChave[43] - '0';
                canc.InfCFe.Id = "CFe" + novaChave;
                _ultimaCancelada = true;

                var xml = canc.GetXml();
                Salvar(Arquivos.SalvarCFeCanc, Arquivos.PastaCFeCancelamento, cfe.InfCFe.Emit.CNPJ, $"{Arquivos.PrefixoArqCFeCanc}{novaChave}.xml", xml);
                var resposta = Resposta(new CancelamentoSatResposta { Cancelamento = canc }, sessao, 7000, "Cupom cancelado com sucesso + conteúdo CF-eCanc.");
                resposta.RetornoStr += $"|{Convert.ToBase64String(Encoding.UTF8.GetBytes(xml))}|CFe{novaChave}";
                return Guardar(sessao, resposta);
            }
        }

        #region Auxiliares

        private void VerificarAtivo()
        {
            if (!_ativo)
                throw new InvalidOperationException("SAT não ativado");
        }

        private int NovaSessao()
        {
            VerificarAtivo();
            lock (Trava)
                return Sorteio.Next(100000, 999999);
        }

        private static T Resposta<T>(T resposta, int sessao, int codigo, string mensagem) where T : SatResposta
        {
            resposta.CodigoDeRetorno = codigo;
            resposta.MensagemRetorno = mensagem;
            resposta.RetornoStr = $"{sessao}|{codigo:00000}|{mensagem}";
            return resposta;
        }

        private static T Guardar<T>(int sessao, T resposta) where T : SatResposta
        {
            lock (Trava)
                Sessoes[sessao] = resposta;
            return resposta;
        }

        private string Validar(InfCFe inf)
        {
            if (string.IsNullOrWhiteSpace(inf.Ide.SignAC))
                return "assinatura do aplicativo comercial (signAC) não informada";
            if (inf.Ide.CNPJ?.Length != 14)
                return "CNPJ da software house inválido";
            if (inf.Emit.CNPJ?.Length != 14)
                return "CNPJ do emitente inválido";
            if (!inf.Det.Any())
                return "cupom sem itens";
            if (!inf.Pagto.Pagamentos.Any())
                return "cupom sem meio de pagamento";
            return null;
        }

        private static string Chave(CFeIde ide, string cnpj)
        {
            var chave43 = $"{ide.CUF:00}{ide.DhEmissao:yyMM}{cnpj}{ide.Mod:00}{ide.NSerieSAT:000000000}{ide.NCFe:000000}{ide.CNF}";
            int soma = 0, peso = 2;
            for (var i = chave43.Length - 1; i >= 0; i--)
            {
                soma += (chave43[i] - '0') * peso;
                peso = peso == 9 ? 2 : peso + 1;
            }
            var resto = soma % 11;
            return chave43 + (resto < 2 ? 0 : 11 - resto);
        }

        private void Salvar(bool salvar, string pasta, string cnpj, string arquivo, string xml)
        {
            if (!salvar || string.IsNullOrWhiteSpace(pasta))
                return;
            if (Arquivos.SepararPorCNPJ)
                pasta = Path.Combine(pasta, cnpj ?? string.Empty);
            if (Arquivos.SepararPorMes)
                pasta = Path.Combine(pasta, DateTime.Now.ToString("yyyyMM"));
            Directory.CreateDirectory(pasta);
            File.WriteAllText(Path.Combine(pasta, arquivo), xml, Encoding.UTF8);
        }

        private static string RemoverAcentos(string texto)
        {
            var decomposto = texto.Normalize(NormalizationForm.FormD);
            return new string(decomposto.Where(c => CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark).ToArray()).Normalize(NormalizationForm.FormC);
        }

        #endregion
    }
}
