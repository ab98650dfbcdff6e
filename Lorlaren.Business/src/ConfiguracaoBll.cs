/*
 * Converts between flat key/value rows read and written by ConfiguracaoDal and the nested
 * Configuracao object with its sales, returns, financial, DFe, entry and stock sections. Carregar
 * opens its own Conexao and reads every row once. For each known key that is present, it either
 * parses the text (int, long, decimal, or a "1" flag) or turns the stored id into an entity
 * through the matching Dal on that same connection. Salvar goes the other way: it builds a list of
 * rows from the object and passes it to ConfiguracaoDal.Salvar in one call, on a caller-owned
 * connection that is already in a transaction. The private constants are the key strings that both
 * directions must agree on.
 */
using System.Collections.Generic;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Tools;

namespace Lorlaren.Business
{
    /// <summary>
    /// Holds no state of its own; each call reads from or writes into the Configuracao instance it
    /// is given.
    /// </summary>
    public static class ConfiguracaoBll
    {
        /// <summary>
        /// Key strings as stored in the configuration rows. Changing one of these values means rows
        /// already saved under the old text are no longer matched by Carregar.
        /// </summary>
        private const string chave_venda_consumidor = "venda_clienteconsumidor";
        private const string chave_venda_formacobranca = "venda_formacobranca";
        private const string chave_venda_condicaopgto = "venda_condicaopagamento";
        private const string chave_venda_tipoprodutopadrao = "venda_tipoprodutopadrao";
        private const string chave_venda_obrapadrao = "venda_obrapadrao";

        private const string chave_grupomaquinatintas = "grupomaquinatintas";

        private const string chave_devolucao_maximodias = "devolucao_maximodias";

        private const string chave_autoliberarcompermissao = "autoliberarcompermissao";

        private const string chave_padraocadastroseparadoempresa = "padraocadastroseparadoempresa";

        /// <summary>
        /// Stored as integer text; Carregar reads it with int.Parse.
        /// </summary>
        private const string chave_versaosistema = "versaosistema";

        private const string chave_financeiro_planocontasvenda = "financeiro_planocontasvenda";
        private const string chave_financeiro_planocontascompra = "financeiro_planocontascompra";
        private const string chave_financeiro_planocontascomissao = "financeiro_planocontascomissao";
        private const string chave_financeiro_planocontasfrete = "financeiro_planocontasfrete";
        private const string chave_financeiro_planocontasboletodescontado = "financeiro_planocontasboletodescontado";
        private const string chave_financeiro_formacobrancacompra = "financeiro_formacobrancacompra";
        private const string chave_financeiro_formacobrancacomprafrio = "financeiro_formacobrancacomprafrio";
        private const string chave_financeiro_formacobrancacomissao = "financeiro_formacobrancacomissao";
        private const string chave_financeiro_diacomissao = "financeiro_diacomissao";
        private const string chave_financeiro_porcentagemmaximadesconto = "financeiro_porcentagemmaximadesconto";
        private const string chave_financeiro_planocontasdesdescontoboleto = "financeiro_planocontasdesdescontoboleto";
        private const string chave_financeiro_formacobrancadesdescontoboleto = "financeiro_formacobrancadesdescontoboleto";
        private const string chave_financeiro_gerabaixasseparadas = "financeiro_gerabaixasseparadas";

        private const string chave_dfe_naturezavenda = "dfe_naturezavenda";
        private const string chave_dfe_naturezacompra = "dfe_naturezacompra";
        private const string chave_dfe_naturezatransferencia = "dfe_naturezatransferencia";
        private const string chave_dfe_naturezadevolucao = "dfe_naturezadevolucao";
        /// <summary>
        /// Matching uses the string value, which is shorter than the constant's name. Only the
        /// string has to agree with the stored rows.
        /// </summary>
        private const string chave_dfe_informaresponsaveltecnico = "dfe_informaresponsavel";
        private const string chave_dfe_isdfecompactado = "dfe_isdfecompactado";
        private const string chave_dfe_informaricmsefetivo = "dfe_informaricmsefetivo";

        /// <summary>
        /// The stored key text is "entrada_separarempresa", whatever spelling the constant's name
        /// uses.
        /// </summary>
        private const string chave_entrada_seperarempresa = "entrada_separarempresa";

        private const string chave_estoque_bloquearnegativo = "estoque_bloquearnegativo";

        /// <summary>
        /// Fills the given configuracao in place rather than returning a new one. Sections are
        /// replaced with fresh instances before their keys are read, so a section key missing from
        /// storage ends at that instance's default. A text that fails to parse throws and leaves
        /// configuracao partly filled. Each setting scans the list twice, once with Exists and once
        /// with Find, and on duplicate keys Find takes the first match.
        /// </summary>
        public static void Carregar(Configuracao configuracao)
        {
            List<ConfiguracaoChaveValor> lstConfiguracao = new List<ConfiguracaoChaveValor>();

            // Every Dal lookup below shares this connection, and the using block disposes it once
            // all of them have finished.
            using (Conexao conexao = new Conexao())
            {
                lstConfiguracao = new ConfiguracaoDal(conexao).Listar();

                // If the key is missing, VersaoSistema keeps whatever value the caller's object
                // already had, because this top-level property is not reset first.
                if (lstConfiguracao.Exists(c => c.Chave == chave_versaosistema))
                {
                    configuracao.VersaoSistema = int.Parse(lstConfiguracao.Find(c => c.Chave == chave_versaosistema).Valor);
                }

                if (lstConfiguracao.Exists(c => c.Chave == chave_autoliberarcompermissao))
                {
                    // Only the exact text "1" gives true; "0", empty text or any other text gives
                    // false. This matches the "1"/"0" that Salvar writes.
                    configuracao.AutoLiberarSeTiverPermissao = lstConfiguracao.Find(c => c.Chave == chave_autoliberarcompermissao).Valor == "1";
                }

                if (lstConfiguracao.Exists(c => c.Chave == chave_padraocadastroseparadoempresa))
                {
                    configuracao.PadraoCadastroSeparadoEmpresa = lstConfiguracao.Find(c => c.Chave == chave_padraocadastroseparadoempresa).Valor == "1";
                }

                // Replacing the section first discards any sales settings already in the object,
                // so they reflect only what storage holds.
                configuracao.ConfiguracaoVenda = new ConfiguracaoVenda();
                if (lstConfiguracao.Exists(c => c.Chave == chave_venda_consumidor))
                {
                    // The stored id is parsed as long and the customer is loaded with
                    // CargaBusca.Completa. Whatever PessoaDal returns for that id is assigned
                    // unchanged.
                    configuracao.ConfiguracaoVenda.ClienteConsumidor = new PessoaDal(conexao).Carregar(long.Parse(lstConfiguracao.Find(c => c.Chave == chave_venda_consumidor).Valor), CargaBusca.Completa);
                }
                if (lstConfiguracao.Exists(c => c.Chave == chave_venda_formacobranca))
                {
                    configuracao.ConfiguracaoVenda.FormaCobrancaVenda = new FormaCobrancaDal(conexao).Carregar(int.Parse(lstConfiguracao.Find(c => c.Chave == chave_venda_formacobranca).Valor));
                }
                if (lstConfiguracao.Exists(c => c.Chave == chave_venda_condicaopgto))
                {
                    configuracao.ConfiguracaoVenda.CondicaoPagamentoVenda = new CondicaoPagamentoDal(conexao).Carregar(int.Parse(lstConfiguracao.Find(c => c.Chave == chave_venda_condicaopgto).Valor));
                }
                if (lstConfiguracao.Exists(c => c.Chave == chave_venda_tipoprodutopadrao))
                {
                    // Salvar always writes this key, with empty text when there is no default.
                    // IsNull decides whether the text becomes null; otherwise the text is parsed
                    // as the enum's integer value, so "2" becomes (TipoProduto)2.
                    configuracao.ConfiguracaoVenda.TipoProdutoPadrao =
                        lstConfiguracao.Find(c => c.Chave == chave_venda_tipoprodutopadrao).Valor.IsNull() ? (TipoProduto?)null
                        : (TipoProduto)int.Parse(lstConfiguracao.Find(c => c.Chave == chave_venda_tipoprodutopadrao).Valor);
                }
                if (lstConfiguracao.Exists(c => c.Chave == chave_venda_obrapadrao))
                {
                    // The obra id is stored and parsed as long, unlike most other references here,
                    // which use int.
                    configuracao.ConfiguracaoVenda.ObraPadrao = new ObraDal(conexao).Carregar(long.Parse(lstConfiguracao.Find(c => c.Chave == chave_venda_obrapadrao).Valor));
                }

                // If the key is absent, MaximoDias keeps the value a new ConfiguracaoDevolucao
                // starts with.
                configuracao.ConfiguracaoDevolucao = new ConfiguracaoDevolucao();
                if (lstConfiguracao.Exists(c => c.Chave == chave_devolucao_maximodias))
                {
                    configuracao.ConfiguracaoDevolucao.MaximoDias = int.Parse(lstConfiguracao.Find(c => c.Chave == chave_devolucao_maximodias).Valor);
                }

                // Starts as an empty GrupoProduto instead of null, so callers always get an
                // object. Salvar writes the group only when its Id is positive, so an unset empty
                // group is never stored.
                configuracao.GrupoProdutoMaquinaTintas = new GrupoProduto();
                if (lstConfiguracao.Exists(c => c.Chave == chave_grupomaquinatintas))
                {
                    // The group is loaded with CargaBusca.Completa, which replaces the placeholder
                    // created above.
                    configuracao.GrupoProdutoMaquinaTintas = new GrupoProdutoDal(conexao).Carregar(int.Parse(lstConfiguracao.Find(c => c.Chave == chave_grupomaquinatintas).Valor), CargaBusca.Completa);
                }

                // Each financial reference is stored as an int id and resolved through
                // PlanoContaDal or FormaCobrancaDal on the shared connection.
                configuracao.ConfiguracaoFinanceiro = new ConfiguracaoFinanceiro();
                if (lstConfiguracao.Exists(c => c.Chave == chave_financeiro_planocontasvenda))
                {
                    configuracao.ConfiguracaoFinanceiro.PlanoContasVenda = new PlanoContaDal(conexao).Carregar(int.Parse(lstConfiguracao.Find(c => c.Chave == chave_financeiro_planocontasvenda).Valor));
                }
                if (lstConfiguracao.Exists(c => c.Chave == chave_financeiro_planocontascompra))
                {
                    configuracao.ConfiguracaoFinanceiro.PlanoContasCompra = new PlanoContaDal(conexao).Carregar(int.Parse(lstConfiguracao.Find(c => c.Chave == chave_financeiro_planocontascompra).Valor));
                }
                if (lstConfiguracao.Exists(c => c.Chave == chave_financeiro_planocontascomissao))
                {
                    configuracao.ConfiguracaoFinanceiro.PlanoContasComissao = new PlanoContaDal(conexao).Carregar(int.Parse(lstConfiguracao.Find(c => c.Chave == chave_financeiro_planocontascomissao).Valor));
                }
                if (lstConfiguracao.Exists(c => c.Chave == chave_financeiro_planocontasfrete))
                {
                    configuracao.ConfiguracaoFinanceiro.PlanoContasFrete = new PlanoContaDal(conexao).Carregar(int.Parse(lstConfiguracao.Find(c => c.Chave == chave_financeiro_planocontasfrete).Valor));
                }

                if (lstConfiguracao.Exists(c => c.Chave == chave_financeiro_formacobrancacompra))
                {
                    configuracao.ConfiguracaoFinanceiro.FormaCobrancaCompra = new FormaCobrancaDal(conexao).Carregar(int.Parse(lstConfiguracao.Find(c => c.Chave == chave_financeiro_formacobrancacompra).Valor));
                }
                if (lstConfiguracao.Exists(c => c.Chave == chave_financeiro_formacobrancacomprafrio))
                {
                    configuracao.ConfiguracaoFinanceiro.FormaCobrancaCompraFrio = new FormaCobrancaDal(conexao).Carregar(int.Parse(lstConfiguracao.Find(c => c.Chave == chave_financeiro_formacobrancacomprafrio).Valor));
                }
                if (lstConfiguracao.Exists(c => c.Chave == chave_financeiro_formacobrancacomissao))
                {
                    configuracao.ConfiguracaoFinanceiro.FormaCobrancaComissao = new FormaCobrancaDal(conexao).Carregar(int.Parse(lstConfiguracao.Find(c => c.Chave == chave_financeiro_formacobrancacomissao).Valor));
                }

                if (lstConfiguracao.Exists(c => c.Chave == chave_financeiro_diacomissao))
                {
                    // Plain integer; Salvar writes it even when zero, so after a save the key is
                    // always present.
                    configuracao.ConfiguracaoFinanceiro.DiasComissao = int.Parse(lstConfiguracao.Find(c => c.Chave == chave_financeiro_diacomissao).Valor);
                }

                if (lstConfiguracao.Exists(c => c.Chave == chave_financeiro_porcentagemmaximadesconto))
                {
                    // Both this parse and the ToString in Salvar use the thread's current culture.
                    // The text matches only when the save and the load run under cultures with the
                    // same decimal separator; for example, "2,5" written under one culture is read
                    // differently under another.
                    configuracao.ConfiguracaoFinanceiro.PorcentagemMaximaDesconto = decimal.Parse(lstConfiguracao.Find(c => c.Chave == chave_financeiro_porcentagemmaximadesconto).Valor);
                }

                if (lstConfiguracao.Exists(c => c.Chave == chave_financeiro_planocontasboletodescontado))
                {
                    configuracao.ConfiguracaoFinanceiro.PlanoContasBoletoDescontado = new PlanoContaDal(conexao).Carregar(int.Parse(lstConfiguracao.Find(c => c.Chave == chave_financeiro_planocontasboletodescontado).Valor));
                }
                if (lstConfiguracao.Exists(c => c.Chave == chave_financeiro_planocontasdesdescontoboleto))
                {
                    configuracao.ConfiguracaoFinanceiro.PlanoContasDesdescontoBoleto = new PlanoContaDal(conexao).Carregar(int.Parse(lstConfiguracao.Find(c => c.Chave == chave_financeiro_planocontasdesdescontoboleto).Valor));
                }
                if (lstConfiguracao.Exists(c => c.Chave == chave_financeiro_formacobrancadesdescontoboleto))
                {
                    configuracao.ConfiguracaoFinanceiro.FormaCobrancaDesdescontoBoleto = new FormaCobrancaDal(conexao).Carregar(int.Parse(lstConfiguracao.Find(c => c.Chave == chave_financeiro_formacobrancadesdescontoboleto).Valor));
                }

                if (lstConfiguracao.Exists(c => c.Chave == chave_financeiro_gerabaixasseparadas))
                {
                    // A "1" flag like the others; any other stored text leaves the property false.
                    configuracao.ConfiguracaoFinanceiro.GeraBaixasSeparadas = lstConfiguracao.Find(c => c.Chave == chave_financeiro_gerabaixasseparadas).Valor == "1";
                }

                // Fully qualified here; each operation nature is stored as an int id and loaded
                // through NaturezaOperacaoDal.
                configuracao.ConfiguracaoDfe = new Core.Model.ConfiguracaoDfe();
                if (lstConfiguracao.Exists(c => c.Chave == chave_dfe_naturezavenda))
                {
                    configuracao.ConfiguracaoDfe.NaturezaOperacaoVenda = new NaturezaOperacaoDal(conexao).Carregar(int.Parse(lstConfiguracao.Find(c => c.Chave == chave_dfe_naturezavenda).Valor));
                }
                if (lstConfiguracao.Exists(c => c.Chave == chave_dfe_naturezacompra))
                {
                    configuracao.ConfiguracaoDfe.NaturezaOperacaoCompra = new NaturezaOperacaoDal(conexao).Carregar(int.Parse(lstConfiguracao.Find(c => c.Chave == chave_dfe_naturezacompra).Valor));
                }
                if (lstConfiguracao.Exists(c => c.Chave == chave_dfe_naturezatransferencia))
                {
                    configuracao.ConfiguracaoDfe.NaturezaOperacaoTransferencia = new NaturezaOperacaoDal(conexao).Carregar(int.Parse(lstConfiguracao.Find(c => c.Chave == chave_dfe_naturezatransferencia).Valor));
                }
                if (lstConfiguracao.Exists(c => c.Chave == chave_dfe_naturezadevolucao))
                {
                    configuracao.ConfiguracaoDfe.NaturezaOperacaoDevolucao = new NaturezaOperacaoDal(conexao).Carregar(int.Parse(lstConfiguracao.Find(c => c.Chave == chave_dfe_naturezadevolucao).Valor));
                }

                // Read from the key text "dfe_informaresponsavel"; true only for "1".
                if (lstConfiguracao.Exists(c => c.Chave == chave_dfe_informaresponsaveltecnico))
                {
                    configuracao.ConfiguracaoDfe.InformarResponsavelTecnico = lstConfiguracao.Find(c => c.Chave == chave_dfe_informaresponsaveltecnico).Valor == "1";
                }

                if (lstConfiguracao.Exists(c => c.Chave == chave_dfe_isdfecompactado))
                {
                    configuracao.ConfiguracaoDfe.IsDfeCompactado = lstConfiguracao.Find(c => c.Chave == chave_dfe_isdfecompactado).Valor == "1";
                }

                if (lstConfiguracao.Exists(c => c.Chave == chave_dfe_informaricmsefetivo))
                {
                    configuracao.ConfiguracaoDfe.InformarIcmsEfetivo = lstConfiguracao.Find(c => c.Chave == chave_dfe_informaricmsefetivo).Valor == "1";
                }

                // Fresh entry section; SepararEmpresa stays at its default when the key is absent.
                configuracao.ConfiguracaoEntrada = new ConfiguracaoEntrada();
                if (lstConfiguracao.Exists(c => c.Chave == chave_entrada_seperarempresa))
                {
                    configuracao.ConfiguracaoEntrada.SepararEmpresa = lstConfiguracao.Find(c => c.Chave == chave_entrada_seperarempresa).Valor == "1";
                }

                // Fresh stock section; BloquearEstoqueNegativo is true only when the stored text
                // is "1".
                configuracao.ConfiguracaoEstoque = new ConfiguracaoEstoque();
                if (lstConfiguracao.Exists(c => c.Chave == chave_estoque_bloquearnegativo))
                {
                    configuracao.ConfiguracaoEstoque.BloquearEstoqueNegativo = lstConfiguracao.Find(c => c.Chave == chave_estoque_bloquearnegativo).Valor == "1";
                }
            }
        }

        /// <summary>
        /// Writes the whole configuration on a connection that the caller owns and has already put
        /// in a transaction. Commit or rollback is left to the caller, so these rows can be saved
        /// together with other changes. Nothing is written until the list is complete.
        /// </summary>
        public static void Salvar(Configuracao configuracao, Conexao conexao)
        {
            // Fails before building anything if there is no connection or no open transaction.
            if (conexao == null || !conexao.InTransaction)
            {
                throw new System.ArgumentException("A conexão deve estar aberta e transacionando");
            }

            List<ConfiguracaoChaveValor> lstConfiguracao = new List<ConfiguracaoChaveValor>();
            // Written as integer text so that Carregar's int.Parse can read it back.
            lstConfiguracao.Add(new ConfiguracaoChaveValor { Chave = chave_versaosistema, Valor = configuracao.VersaoSistema.ToString() });

            // Booleans are written as "1" or "0", which is the form Carregar compares against.
            lstConfiguracao.Add(new ConfiguracaoChaveValor { Chave = chave_autoliberarcompermissao, Valor = configuracao.AutoLiberarSeTiverPermissao ? "1" : "0" });

            lstConfiguracao.Add(new ConfiguracaoChaveValor { Chave = chave_padraocadastroseparadoempresa, Valor = configuracao.PadraoCadastroSeparadoEmpresa ? "1" : "0" });

            // When a section is null, none of its keys are added to the list.
            if (configuracao.ConfiguracaoVenda != null)
            {
                // The null-conditional comparison is false both for a null reference and for Id ≤
                // 0. An Id of 0 is skipped, while an Id of 15 is written as "15".
                if (configuracao.ConfiguracaoVenda.ClienteConsumidor?.Id > 0)
                {
                    lstConfiguracao.Add(new ConfiguracaoChaveValor { Chave = chave_venda_consumidor, Valor = configuracao.ConfiguracaoVenda.ClienteConsumidor.Id.ToString() });
                }
                if (configuracao.ConfiguracaoVenda.FormaCobrancaVenda?.Id > 0)
                {
                    lstConfiguracao.Add(new ConfiguracaoChaveValor { Chave = chave_venda_formacobranca, Valor = configuracao.ConfiguracaoVenda.FormaCobrancaVenda.Id.ToString() });
                }
                if (configuracao.ConfiguracaoVenda.CondicaoPagamentoVenda?.Id > 0)
                {
                    lstConfiguracao.Add(new ConfiguracaoChaveValor { Chave = chave_venda_condicaopgto, Valor = configuracao.ConfiguracaoVenda.CondicaoPagamentoVenda.Id.ToString() });
                }
                // Always added while the section exists. Convert.ToInt32 writes the enum's integer
                // value, or empty text when no default is set.
                lstConfiguracao.Add(new ConfiguracaoChaveValor { Chave = chave_venda_tipoprodutopadrao, Valor = configuracao.ConfiguracaoVenda.TipoProdutoPadrao.HasValue ? System.Convert.ToInt32(configuracao.ConfiguracaoVenda.TipoProdutoPadrao).ToString() : string.Empty });
                if (configuracao.ConfiguracaoVenda.ObraPadrao?.Id > 0)
                {
                    lstConfiguracao.Add(new ConfiguracaoChaveValor { Chave = chave_venda_obrapadrao, Valor = configuracao.ConfiguracaoVenda.ObraPadrao.Id.ToString() });
                }
            }

            // MaximoDias is written whenever the section exists, including the value 0.
            if (configuracao.ConfiguracaoDevolucao != null)
            {
                lstConfiguracao.Add(new ConfiguracaoChaveValor { Chave = chave_devolucao_maximodias, Valor = configuracao.ConfiguracaoDevolucao.MaximoDias.ToString() });
            }

            // Only a group with a positive Id is written, so the empty GrupoProduto that Carregar
            // creates when the key is missing is left out.
            if (configuracao.GrupoProdutoMaquinaTintas != null)
            {
                if (configuracao.GrupoProdutoMaquinaTintas?.Id > 0)
                {
                    lstConfiguracao.Add(new ConfiguracaoChaveValor { Chave = chave_grupomaquinatintas, Valor = configuracao.GrupoProdutoMaquinaTintas.Id.ToString() });
                }
            }

            // References with no positive Id are left out of the list, while the day count,
            // discount percentage and flag below are always included.
            if (configuracao.ConfiguracaoFinanceiro != null)
            {
                if (configuracao.ConfiguracaoFinanceiro.PlanoContasVenda?.Id > 0)
                {
                    lstConfiguracao.Add(new ConfiguracaoChaveValor { Chave = chave_financeiro_planocontasvenda, Valor = configuracao.ConfiguracaoFinanceiro.PlanoContasVenda.Id.ToString() });
                }
                if (configuracao.ConfiguracaoFinanceiro.PlanoContasCompra?.Id > 0)
                {
                    lstConfiguracao.Add(new ConfiguracaoChaveValor { Chave = chave_financeiro_planocontascompra, Valor = configuracao.ConfiguracaoFinanceiro.PlanoContasCompra.Id.ToString() });
                }
                if (configuracao.ConfiguracaoFinanceiro.PlanoContasComissao?.Id > 0)
                {
                    lstConfiguracao.Add(new ConfiguracaoChaveValor { Chave = chave_financeiro_planocontascomissao, Valor = configuracao.ConfiguracaoFinanceiro.PlanoContasComissao.Id.ToString() });
                }
                if (configuracao.ConfiguracaoFinanceiro.PlanoContasFrete?.Id > 0)
                {
                    lstConfiguracao.Add(new ConfiguracaoChaveValor { Chave = chave_financeiro_planocontasfrete, Valor = configuracao.ConfiguracaoFinanceiro.PlanoContasFrete.Id.ToString() });
                }

                if (configuracao.ConfiguracaoFinanceiro.FormaCobrancaCompra?.Id > 0)
                {
                    lstConfiguracao.Add(new ConfiguracaoChaveValor { Chave = chave_financeiro_formacobrancacompra, Valor = configuracao.ConfiguracaoFinanceiro.FormaCobrancaCompra.Id.ToString() });
                }
                if (configuracao.ConfiguracaoFinanceiro.FormaCobrancaCompraFrio?.Id > 0)
                {
                    lstConfiguracao.Add(new ConfiguracaoChaveValor { Chave = chave_financeiro_formacobrancacomprafrio, Valor = configuracao.ConfiguracaoFinanceiro.FormaCobrancaCompraFrio.Id.ToString() });
                }
                if (configuracao.ConfiguracaoFinanceiro.FormaCobrancaComissao?.Id > 0)
                {
                    lstConfiguracao.Add(new ConfiguracaoChaveValor { Chave = chave_financeiro_formacobrancacomissao, Valor = configuracao.ConfiguracaoFinanceiro.FormaCobrancaComissao.Id.ToString() });
                }

                // Written even when zero, so Carregar finds the key on every load after a save.
                lstConfiguracao.Add(new ConfiguracaoChaveValor { Chave = chave_financeiro_diacomissao, Valor = configuracao.ConfiguracaoFinanceiro.DiasComissao.ToString() });

                // Uses the current culture's decimal separator, which is the same one
                // decimal.Parse expects in Carregar.
                lstConfiguracao.Add(new ConfiguracaoChaveValor { Chave = chave_financeiro_porcentagemmaximadesconto, Valor = configuracao.ConfiguracaoFinanceiro.PorcentagemMaximaDesconto.ToString() });

                if (configuracao.ConfiguracaoFinanceiro.PlanoContasBoletoDescontado?.Id > 0)
                {
                    lstConfiguracao.Add(new ConfiguracaoChaveValor { Chave = chave_financeiro_planocontasboletodescontado, Valor = configuracao.ConfiguracaoFinanceiro.PlanoContasBoletoDescontado.Id.ToString() });
                }
                if (configuracao.ConfiguracaoFinanceiro.PlanoContasDesdescontoBoleto?.Id > 0)
                {
                    lstConfiguracao.Add(new ConfiguracaoChaveValor { Chave = chave_financeiro_planocontasdesdescontoboleto, Valor = configuracao.ConfiguracaoFinanceiro.PlanoContasDesdescontoBoleto.Id.ToString() });
                }
                if (configuracao.ConfiguracaoFinanceiro.FormaCobrancaDesdescontoBoleto?.Id > 0)
                {
                    lstConfiguracao.Add(new ConfiguracaoChaveValor { Chave = chave_financeiro_formacobrancadesdescontoboleto, Valor = configuracao.ConfiguracaoFinanceiro.FormaCobrancaDesdescontoBoleto.Id.ToString() });
                }

                // Stored as "1"/"0" to match Carregar's comparison.
                lstConfiguracao.Add(new ConfiguracaoChaveValor { Chave = chave_financeiro_gerabaixasseparadas, Valor = configuracao.ConfiguracaoFinanceiro.GeraBaixasSeparadas ? "1" : "0" });
            }

            // Operation natures are written only with positive ids; the three DFe flags are always
            // written when the section exists.
            if (configuracao.ConfiguracaoDfe != null)
            {
                if (configuracao.ConfiguracaoDfe.NaturezaOperacaoVenda?.Id > 0)
                {
                    lstConfiguracao.Add(new ConfiguracaoChaveValor { Chave = chave_dfe_naturezavenda, Valor = configuracao.ConfiguracaoDfe.NaturezaOperacaoVenda.Id.ToString() });
                }
                if (configuracao.ConfiguracaoDfe.NaturezaOperacaoCompra?.Id > 0)
                {
                    lstConfiguracao.Add(new ConfiguracaoChaveValor { Chave = chave_dfe_naturezacompra, Valor = configuracao.ConfiguracaoDfe.NaturezaOperacaoCompra.Id.ToString() });
                }
                if (configuracao.ConfiguracaoDfe.NaturezaOperacaoTransferencia?.Id > 0)
                {
                    lstConfiguracao.Add(new ConfiguracaoChaveValor { Chave = chave_dfe_naturezatransferencia, Valor = configuracao.ConfiguracaoDfe.NaturezaOperacaoTransferencia.Id.ToString() });
                }
                if (configuracao.ConfiguracaoDfe.NaturezaOperacaoDevolucao?.Id > 0)
                {
                    lstConfiguracao.Add(new ConfiguracaoChaveValor { Chave = chave_dfe_naturezadevolucao, Valor = configuracao.ConfiguracaoDfe.NaturezaOperacaoDevolucao.Id.ToString() });
                }

                // Saved under the key text "dfe_informaresponsavel", the same text Carregar looks
                // for.
                lstConfiguracao.Add(new ConfiguracaoChaveValor { Chave = chave_dfe_informaresponsaveltecnico, Valor = configuracao.ConfiguracaoDfe.InformarResponsavelTecnico ? "1" : "0" });

                lstConfiguracao.Add(new ConfiguracaoChaveValor { Chave = chave_dfe_isdfecompactado, Valor = configuracao.ConfiguracaoDfe.IsDfeCompactado ? "1" : "0" });

                lstConfiguracao.Add(new ConfiguracaoChaveValor { Chave = chave_dfe_informaricmsefetivo, Valor = configuracao.ConfiguracaoDfe.InformarIcmsEfetivo ? "1" : "0" });
            }

            // Entry and stock sections each contribute a single "1"/"0" flag when present.
            if (configuracao.ConfiguracaoEntrada != null)
            {
                lstConfiguracao.Add(new ConfiguracaoChaveValor { Chave = chave_entrada_seperarempresa, Valor = configuracao.ConfiguracaoEntrada.SepararEmpresa ? "1" : "0" });
            }

            if (configuracao.ConfiguracaoEstoque != null)
            {
                lstConfiguracao.Add(new ConfiguracaoChaveValor { Chave = chave_estoque_bloquearnegativo, Valor = configuracao.ConfiguracaoEstoque.BloquearEstoqueNegativo ? "1" : "0" });
            }

            // One call hands every collected row to the Dal inside the caller's transaction. How
            // keys left out of the list are treated depends on ConfiguracaoDal.Salvar.
            new ConfiguracaoDal(conexao).Salvar(lstConfiguracao);
        }

    }
}
