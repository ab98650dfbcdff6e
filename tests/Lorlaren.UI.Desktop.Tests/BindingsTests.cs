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
        [InlineData("NotificacaoSolicitarPermissao_Window.xaml", typeof(Notificacao_ViewModel), "UsuarioLiberacao")]
        [InlineData("PessoaCadastro_Window.xaml", typeof(Pessoa_ViewModel), "PessoaSelecionada.Email,PessoaSelecionada.ContribuinteIcms,PessoaSelecionada.IsFuncionario,PessoaSelecionada.IsVendedor,PessoaSelecionada.IsTransportadora,PessoaSelecionada.IsRepresentante,PessoaSelecionada.IsMotorista,PessoaSelecionada.Enderecos[].Tipo")]
        [InlineData("ProdutoCadastro_Window.xaml", typeof(Produto_ViewModel), "ProdutoSelecionado.Status,ProdutoSelecionado.CustoAcrescimoFinanceiro,ProdutoSelecionado.CustoDesconto01,ProdutoSelecionado.CustoDesconto02,ProdutoSelecionado.CustoDesconto03,ProdutoSelecionado.CustoDesconto04,ProdutoSelecionado.CustoDesconto05,ProdutoSelecionado.CustoDesconto06,ProdutoSelecionado.CustoPorcentagemCompra,ProdutoSelecionado.CustoDescontoDiferenciado,ProdutoSelecionado.CustoIpiAliquota,ProdutoSelecionado.CustoIcmsStAliquota,ProdutoSelecionado.CustoFrete,ProdutoSelecionado.EstoqueMinimo,ProdutoSelecionado.MultiploDescontoQuantidade,ProdutoSelecionado.MultiploDescontoCustoBase,ProdutoSelecionado.Fornecedores[].UnidadeMedida.Id,ProdutoSelecionado.SherwinTipo,ProdutoSelecionado.SherwinBase,ProdutoSelecionado.SherwinEmbalagem,ProdutoSelecionado.SherwinCorante,ProdutoSelecionado.SherwinCoranteMls")]
        [InlineData("UnidadeMedidaCadastro_Window.xaml", typeof(UnidadeMedida_ViewModel), "UnidadeMedidaSelecionada.Nome")]
        [InlineData("UsuarioListagem_Window.xaml", typeof(Usuario_ViewModel), "PesquisarCommand")]
        [InlineData("EmpresaListagem_Window.xaml", typeof(Empresa_ViewModel), "PesquisarCommand")]
        [InlineData("EmpresaCadastro_Window.xaml", typeof(Empresa_ViewModel), "EmpresaSelecionada.ConfiguracaoDfe.ModeloCupomFiscal,EmpresaSelecionada.ConfiguracaoDfe.CscId,EmpresaSelecionada.ConfiguracaoDfe.CscToken,EmpresaSelecionada.ConfiguracaoDfe.SatCodigoAtivacao,EmpresaSelecionada.ConfiguracaoDfe.SatChaveAssinatura,EmpresaSelecionada.DadosCertificado.Tipo,EmpresaSelecionada.DadosSped.ContadorNome,EmpresaSelecionada.DadosSped.ContadorCrc,EmpresaSelecionada.DadosSped.ContadorCpf,EmpresaSelecionada.DadosSped.Perfil,EmpresaSelecionada.DadosSped.Atividade")]
        [InlineData("Configuracao_Window.xaml", typeof(Configuracao_ViewModel), "ConfiguracaoSelecionada.ConfiguracaoFinanceiro.FormaCobrancaComissao,ConfiguracaoSelecionada.ConfiguracaoFinanceiro.DiasComissao,ConfiguracaoSelecionada.ConfiguracaoFinanceiro.PorcentagemMaximaDesconto,ConfiguracaoSelecionada.ConfiguracaoDevolucao.MaximoDias")]
        [InlineData("PromocaoCadastro_Window.xaml", typeof(Promocao_ViewModel), "RemoverProdutoCommand")]
        [InlineData("PessoaAutorizadoCadastro_Window.xaml", typeof(PessoaAutorizado_ViewModel), "PessoaAutorizadoSelecionado.Inicio,PessoaAutorizadoSelecionado.Fim")]
        [InlineData("ProdutoFoto_Window.xaml", typeof(Produto_ViewModel), "ProdutoSelecionado.Fotos,FotoSelecionada,ProdutoSelecionado.Fotos[].Foto,FotoSelecionada.Foto")]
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
