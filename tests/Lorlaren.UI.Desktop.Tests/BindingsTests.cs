using Lorlaren.UI.ViewModel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Xunit;

namespace Lorlaren.UI.Desktop.Tests
{
    /// <summary>
    /// Reads each window's .xaml (WPF does not run here) and follows every {Binding} path from the
    /// type the window sets as DataContext; below an ItemsSource bound to a list the paths start
    /// from the list's item type (written "Lista[].Membro").
    /// </summary>
    public class BindingsTests
    {
        [Theory]
        [InlineData("tabelaspedconversaocadastro_window.xaml", typeof(TabelaSpedConversao_ViewModel), "ConversaoSelecionada.Tipo,ConversaoSelecionada.OriginalProxy,ConversaoSelecionada.ResultadoProxy,SalvarCommand")]
        [InlineData("tabelaspedcontaanaliticacadastro_window.xaml", typeof(TabelaSpedContaAnalitica_ViewModel), "ContaSelecionada.Nome,ContaSelecionada.Data,ContaSelecionada.CfopsProxy")]
        [InlineData("tabelaspedcontaanaliticalistagem_window.xaml", typeof(TabelaSpedContaAnalitica_ViewModel), "Contas[].Indicador,Contas[].CfopsProxy")]
        [InlineData("ProdutoCustoMedio_Window.xaml", typeof(ProdutoCustoMedio_ViewModel), "Custos[].DataHora,Custos[].Descricao,Custos[].QuantidadeEntrada,Custos[].CustoEntrada,Custos[].EstoqueAnterior,Custos[].CustoAnterior,Custos[].EstoqueFinal,Custos[].CustoFinal")]
        [InlineData("SherwinWilliams_Window.xaml", typeof(SherwinWilliams_ViewModel), "ProdutoFiltro,CodCorFiltro,NomeCorFiltro,BaseFiltro,EmbalagemFiltro,ColecaoFiltro,Lista[].CodCor,Lista[].NomeCor,Lista[].Produto,Lista[].Base,Lista[].Embalagem")]
        [InlineData("PromocaoListagem_Window.xaml", typeof(Promocao_ViewModel), "PromocaoSelecionada.Itens[].Produto.Nome,PromocaoSelecionada.Itens[].Valor")]
        [InlineData("FaturaBaixa_Window.xaml", typeof(FaturaBaixa_ViewModel), "Baixas[].AdquirenteMovimentacao.Tipo,Baixas[].AdquirenteMovimentacao.Parcela,Baixas[].AdquirenteMovimentacao.NsuTransacao")]
        [InlineData("GrupoDespesaListagem_Window.xaml", typeof(GrupoDespesa_ViewModel), "FiltroNome,PesquisarCommand")]
        [InlineData("DespesaListagem_Window.xaml", typeof(Despesa_ViewModel), "FiltroDataDocumentoInicial,FiltroDataDocumentoFinal")]
        [InlineData("ContaEmissoesBoletoApiListagem_Window.xaml", typeof(Conta_ViewModel), "TiposFiltroDataFaturaBoleto,TipoFiltroDataSelecionado,DataIBoletoApiFiltro,DataFBoletoApiFiltro,PesquisarEmissoesViaApiCommand")]
        [InlineData("ContaRemessaListagem_Window.xaml", typeof(ContaRemessa_ViewModel), "FiltroDataI,FiltroDataF")]
        [InlineData("FormaCobrancaCadastro_Window.xaml", typeof(FormaCobranca_ViewModel), "FormaCobrancaSelecionada.FormaFiscal,FormaCobrancaSelecionada.IsAVista,FormaCobrancaSelecionada.PermiteDescontoFinanceiro,FormaCobrancaSelecionada.PermiteDescontoVenda,FormaCobrancaSelecionada.Status")]
        public void Cada_binding_da_janela_chega_a_um_membro_do_seu_DataContext(string xaml, Type dataContext, string esperados)
        {
            string pasta = AppContext.BaseDirectory;
            while (!Directory.Exists(Path.Combine(pasta, "010_LorlarenUIDesktopWindow"))) pasta = Path.GetDirectoryName(pasta);
            var raiz = XDocument.Load(Path.Combine(pasta, "010_LorlarenUIDesktopWindow", "src", xaml)).Root;

            var achados = new List<string>();
            var perdidos = new List<string>();
            Percorrer(raiz, dataContext, "", achados, perdidos);

            Assert.Empty(perdidos);
            Assert.Empty(esperados.Split(',').Except(achados));
        }

        static void Percorrer(XElement elemento, Type tipo, string prefixo, List<string> achados, List<string> perdidos)
        {
            Type tipoItens = null;
            string prefixoItens = null;
            foreach (var atributo in elemento.Attributes())
            {
                string caminho = Caminho(atributo.Value);
                if (caminho == null) continue;
                Type alvo = tipo;
                foreach (string membro in caminho.Split('.'))
                    alvo = alvo?.GetProperties().FirstOrDefault(p => p.Name == membro)?.PropertyType;
                if (alvo == null) { perdidos.Add($"{elemento.Name.LocalName}.{atributo.Name}: {prefixo}{caminho}"); continue; }
                achados.Add(prefixo + caminho);
                if (atributo.Name.LocalName == "ItemsSource")
                {
                    tipoItens = alvo.GetInterfaces().Append(alvo).FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>))?.GetGenericArguments()[0];
                    prefixoItens = prefixo + caminho + "[].";
                }
            }
            foreach (var filho in elemento.Elements())
                Percorrer(filho, tipoItens ?? tipo, prefixoItens ?? prefixo, achados, perdidos);
        }

        /// <summary>The path of a {Binding} that reads the DataContext; null for any other value.</summary>
        static string Caminho(string valor)
        {
            var m = Regex.Match(valor, @"^\{Binding\s+(?:Path=)?([\w.]+)\s*(,|\}$)");
            return m.Success && !Regex.IsMatch(valor, @"\b(Source|ElementName|RelativeSource)=") ? m.Groups[1].Value : null;
        }
    }
}
