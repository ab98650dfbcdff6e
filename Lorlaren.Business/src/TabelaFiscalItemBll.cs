/*
 * Checks one tax-table line against ICMS, PIS and COFINS code rules, and picks the table line that
 * applies to a fiscal document item. Validar gathers every failed rule into one ArgumentException;
 * the ref overload turns that into false plus the message. GetTabelaFiscalByDfeItem loads the
 * product's tax table and narrows its lines by company, nature of operation, destination state and
 * recipient profile. It then breaks ties in a fixed order of preference.
 */
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using System;
using System.Linq;
using System.Text;

namespace Lorlaren.Business
{
    public static class TabelaFiscalItemBll
    {
        /// <summary>
        /// Catches any exception from the throwing overload, including one caused by a null item or
        /// a failed company load, and returns its message.
        /// </summary>
        public static bool Validar(this TabelaFiscalItem item, ref string resposta)
        {
            try
            {
                Validar(item);
                return true;
            }
            catch (Exception ex)
            {
                resposta = ex.Message;
                return false;
            }
        }

        public static void Validar(this TabelaFiscalItem item)
        {
            var sb = new StringBuilder();
            Empresa empresa = null;
            // The company is loaded on its own connection, which is disposed right after. With no
            // IdEmpresa, the regime check below is skipped.
            if (item.IdEmpresa != null) { using (var cnx = new Conexao()) empresa = new EmpresaDal(cnx).Carregar(item.IdEmpresa.Value, 0); }
            if (item.Natureza == null || item.Natureza.Id == 0) sb.AppendLine("A natureza da operação fiscal é obrígatória");
            // The accepted ranges are 1000–3999 and 5000–7999. For example, 4500 and 8000 are
            // rejected and 5102 passes.
            if (item.Cfop < 1000 || item.Cfop > 7999 || (item.Cfop >= 4000 && item.Cfop < 5000))
                sb.AppendLine("O CFOP deve estar entre 1000 e 3999 para entrada e 5000 e 7999 para saída");
            // Codes above 4000 need an outgoing nature and codes below it an incoming one. This
            // check is skipped when Natureza is null, which the first rule already reports.
            if (item.Natureza != null && ((item.Cfop > 4000 && item.Natureza.EntradaSaida != EntradaSaida.Saida)
                || (item.Cfop < 4000 && item.Natureza.EntradaSaida != EntradaSaida.Entrada)))
                sb.AppendLine("O tipo de CFOP (entrada/saída) e o tipo de natureza (entrada/saída) devem coincidir");
            if (empresa != null)
            {
                // Codes are compared as integers, with -1 passed as the default, a value that none
                // of the lists contain. For example, a code that parses to 102 fails for a company
                // outside Simples Nacional.
                if ((empresa.RegimeTributario != RegimeTributario.SimplesNacional && !new[] { 0, 10, 20, 30, 40, 41, 50, 51, 60, 70, 90 }.Contains(Funcoes.StrToIntDef(item.IcmsCst, -1)))
                    || (empresa.RegimeTributario == RegimeTributario.SimplesNacional && !new[] { 101, 102, 103, 201, 202, 203, 300, 400, 500, 900 }.Contains(Funcoes.StrToIntDef(item.IcmsCst, -1))))
                    sb.AppendLine("O CST/CSOSN do ICMS não corresponde ao regime tributário da empresa atual");
            }
            // Codes 20 and 70 require a reduction, and 0, 10, 30, 40, 41, 50 and 60 forbid one.
            // The else means an item gets at most one message from this pair.
            if (item.IcmsReducao > 0 && new[] { 0, 10, 30, 40, 41, 50, 60 }.Contains(Funcoes.StrToIntDef(item.IcmsCst, -1)))
                sb.AppendLine("O CST/CSOSN do ICMS não pode ter redução de ICMS");
            else if (item.IcmsReducao <= 0 && new[] { 20, 70 }.Contains(Funcoes.StrToIntDef(item.IcmsCst, -1)))
                sb.AppendLine("O CST/CSNON do ICMS exige redução na alíquota de ICMS");
            // A rate is required for codes 0 and 20 and forbidden for the listed codes; all other
            // codes are not checked either way.
            if (item.IcmsAliquota == 0 && new[] { 0, 20 }.Contains(Funcoes.StrToIntDef(item.IcmsCst, -1)))
                sb.AppendLine("O CST/CSNON do ICMS exige alíquota de ICMS");
            else if (item.IcmsAliquota > 0 && new[] { 101, 102, 103, 201, 202, 203, 300, 400, 500, 40, 41, 50, 51, 60 }.Contains(Funcoes.StrToIntDef(item.IcmsCst, -1)))
                sb.AppendLine("O CST/CSNON do ICMS não permite alíquota de ICMS");
            // Only codes 101, 201 and 900 may carry an ICMS credit.
            if (item.IcmsCredito > 0 && !new[] { 101, 201, 900 }.Contains(Funcoes.StrToIntDef(item.IcmsCst, -1)))
                sb.AppendLine("O CST/CSNON do ICMS não crédito de ICMS");
            // Codes 40, 41 and 50 need a relief reason, and code 51 below needs a deferral rate
            // above zero.
            if (new[] { 40, 41, 50 }.Contains(Funcoes.StrToIntDef(item.IcmsCst, -1)) && Funcoes.IsNull(item.IcmsMotivoDesoneracao))
                sb.AppendLine("O CST/CSNON do ICMS exige motivo da desoneração");
            if (new[] { 51 }.Contains(Funcoes.StrToIntDef(item.IcmsCst, -1)) && item.IcmsAliquotaDiferimento <= 0)
                sb.AppendLine("O CST/CSNON do ICMS exige alíquota de diferimento");
            // An IVA above zero is rejected for the listed codes, and codes 30, 70, 201 and 202
            // require one.
            if (item.IcmsStIva > 0 && new[] { 0, 20, 40, 41, 50, 60, 101, 102, 103, 300, 400, 500 }.Contains(Funcoes.StrToIntDef(item.IcmsCst, -1)))
                sb.AppendLine("O CST/CSNON do ICMS não permite alíquota de ICMS ST");
            else if (item.IcmsStIva <= 0 && new[] { 30, 70, 201, 202 }.Contains(Funcoes.StrToIntDef(item.IcmsCst, -1)))
                sb.AppendLine("O CST/CSNON do ICMS exige alíquota de ICMS ST");
            if (item.IcmsStIva > 0 && new[] { 0, 20, 40, 41, 50, 60, 101, 102, 103, 300, 400, 500 }.Contains(Funcoes.StrToIntDef(item.IcmsCst, -1)))
                sb.AppendLine("O CST/CSNON do ICMS não permite redução de ICMS ST");
            // The ST rate has only a prohibiting rule, with the same code list as the IVA check.
            if (item.IcmsStAliquota > 0 && new[] { 0, 20, 40, 41, 50, 60, 101, 102, 103, 300, 400, 500 }.Contains(Funcoes.StrToIntDef(item.IcmsCst, -1)))
                sb.AppendLine("O CST/CSNON do ICMS não permite alíquota de ICMS ST");
            // PIS and COFINS follow the same split: codes 1 and 2 need a rate above zero, codes 3,
            // 4 and 6 to 9 allow none, and other codes are not checked.
            if (item.PisAliquota > 0 && new[] { 3, 4, 6, 7, 8, 9 }.Contains(Funcoes.StrToIntDef(item.PisCst, -1)))
                sb.AppendLine("O CST do Pis não permite alíqutoa do PIS");
            else if (item.PisAliquota <= 0 && new[] { 1, 2 }.Contains(Funcoes.StrToIntDef(item.PisCst, -1)))
                sb.AppendLine("O CST do Pis exige alíqutoa do PIS");
            if (item.CofinsAliquota > 0 && new[] { 3, 4, 6, 7, 8, 9 }.Contains(Funcoes.StrToIntDef(item.CofinsCst, -1)))
                sb.AppendLine("O CST do Pis não permite alíqutoa do PIS");
            else if (item.CofinsAliquota <= 0 && new[] { 1, 2 }.Contains(Funcoes.StrToIntDef(item.CofinsCst, -1)))
                sb.AppendLine("O CST do Pis exige alíqutoa do PIS");
            // Every failed rule added one line. Trimming removes the last line break, so a valid
            // item leaves the text empty and nothing is thrown.
            var retorno = sb.ToString().Trim();
            if (!Funcoes.IsNull(retorno)) throw new ArgumentException(retorno);
        }

        /// <summary>
        /// Returns null when the product has no table, or when the filters leave no line. Every
        /// load uses the caller's conexao.
        /// </summary>
        public static TabelaFiscalItem GetTabelaFiscalByDfeItem(DfeItem dfeItem, Conexao conexao)
        {
            // Produto is read before any null check, so it must be set. Its table is loaded from
            // the product record when it is missing or has Id 0.
            var tabelaFiscal = dfeItem.Produto.TabelaFiscal;
            if (tabelaFiscal == null || tabelaFiscal.Id == 0)
                if (dfeItem.Produto?.Id > 0) tabelaFiscal = new ProdutoDal(conexao).Carregar(dfeItem.Produto.Id).TabelaFiscal;
            // The table is reloaded by Id, and the lines are taken from that loaded copy.
            tabelaFiscal = tabelaFiscal == null ? null : new TabelaFiscalDal(conexao).Carregar(tabelaFiscal.Id);
            if (tabelaFiscal != null)
            {
                // A line fits when its IdEmpresa is null or equals the document's company, and its
                // nature of operation matches the document's.
                var items = tabelaFiscal.Itens.FindAll(t => (t.IdEmpresa == null || t.IdEmpresa == dfeItem.Dfe.IdEmpresa)
                    && t.Natureza.Id == dfeItem.Dfe.NaturezaOperacao?.Id);
                if (items.Any())
                {
                    UnidadeFederativa _ufDestinatario;
                    var _pessoa = dfeItem.Dfe.PessoaProxy;
                    // For NFC-e, the destination state is the issuing company's state. Otherwise
                    // the recipient's main address is used: the full person is loaded once if the
                    // address is missing, and an exception is thrown if it is still absent.
                    if (dfeItem.Dfe.Modelo == DfeModelo.NFCe)
                    {
                        var e = new EmpresaDal(conexao).Carregar(dfeItem.Dfe.IdEmpresa);
                        _ufDestinatario = e.EnderecoCidade.Uf;
                    }
                    else
                    {
                        if (_pessoa.EnderecoPrincipal == null)
                            _pessoa = new PessoaDal(conexao).Carregar(_pessoa.Id, CargaBusca.Completa);
                        if (_pessoa.EnderecoPrincipal == null)
                            throw new ArgumentException($"Endereço do destinatário \"{_pessoa.RazaoSocial}\"");
                        _ufDestinatario = _pessoa.EnderecoPrincipal.Endereco.Cidade.Uf;
                    }
                    // A null ContribuinteIcms or RegimeTributario on a line matches any recipient,
                    // but the state must match exactly.
                    items = items.Where(i => i.Uf == _ufDestinatario
                        && (i.ContribuinteIcms == null || i.ContribuinteIcms == _pessoa.ContribuinteIcms)
                        && (i.RegimeTributario == null || i.RegimeTributario == _pessoa.RegimeTributario)
                    ).ToList();
                    if (items.Any())
                    {
                        // Ties are broken in order: the session's current company, then an exact
                        // regime, then an exact ICMS taxpayer flag. Each step applies only when
                        // some line matches it. For example, a generic line and one for session
                        // company 3 leave the latter. Sessao.Current.Acesso must be set whenever
                        // more than one line remains.
                        if (items.Count > 1)
                        {
                            if (items.Exists(i => i.IdEmpresa == Sessao.Current.Acesso.Empresa.Id))
                                items = items.Where(i => i.IdEmpresa == Sessao.Current.Acesso.Empresa.Id).ToList();
                        }
                        if (items.Count > 1 && items.Exists(i => i.RegimeTributario == _pessoa.RegimeTributario))
                            items = items.Where(i => i.RegimeTributario == _pessoa.RegimeTributario).ToList();
                        if (items.Count > 1 && items.Exists(i => i.ContribuinteIcms == _pessoa.ContribuinteIcms))
                            items = items.Where(i => i.ContribuinteIcms == _pessoa.ContribuinteIcms).ToList();
                        // If lines still tie, the first in list order wins.
                        return items.First();
                    }
                }
            }
            return null;
        }
    }
}
