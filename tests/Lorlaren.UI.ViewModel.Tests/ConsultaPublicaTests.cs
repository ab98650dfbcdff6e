/*
 * Checks the person register against a server started from a JSON file, which answers both the
 * CNPJ and the CEP look-ups. The service URLs are pointed at that server before the screen is
 * used. BuscarCnpj and the save's CEP check therefore both read the file's data.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ConsultaPublicaServer;
using Lorlaren.ConsultaPublica;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Xunit;
using static Lorlaren.UI.ViewModel.Tests.ViewModelFixture;

namespace Lorlaren.UI.ViewModel.Tests
{
    [Collection("ViewModel")]
    public class ConsultaPublicaTests
    {
        readonly ViewModelFixture _f;
        public ConsultaPublicaTests(ViewModelFixture f) { _f = f; }

        /// <summary>
        /// A client company: the CNPJ look-up fills its names, e-mail and main address; saving
        /// checks each address not yet validated against the CEP service, refusing a CEP it doesn't
        /// know and storing the looked-up address as validated.
        /// </summary>
        [Fact]
        public async Task CnpjPreencheOClienteEOSalvarValidaOCep()
        {
            var dados = Path.GetTempFileName();
            File.WriteAllText(dados, @"{ ""enderecos"": [ { ""cep"": ""01310-100"", ""logradouro"": ""Avenida Paulista"", ""bairro"": ""Bela Vista"", ""localidade"": ""São Paulo"", ""uf"": ""SP"", ""ibge"": ""3550308"" } ],
                ""empresas"": [ { ""cnpj"": ""11444777000161"", ""nome"": ""Tintas Paulista Ltda"", ""fantasia"": ""Tintas Paulista"", ""email"": ""compras@tintaspaulista.com.br"",
                    ""logradouro"": ""Avenida Paulista"", ""numero"": ""1000"", ""bairro"": ""Bela Vista"", ""cep"": ""01310-100"", ""municipio"": ""Sao Paulo"", ""uf"": ""SP"" } ] }");
            // await using disposes the server when the test method ends.
            await using var servidor = await ServidorConsultaPublica.IniciarAsync(dados);
            BuscarCepService.UrlServico = servidor.UrlCep;
            CnpjService.UrlServico = servidor.UrlCnpj;

            var vm = new Pessoa_ViewModel();
            Comando.Ok(vm, vm.InicializarCommand);
            var p = vm.PessoaSelecionada;
            p.TipoPessoa = TipoPessoa.Juridica;
            p.Cnpj = "11444777000161";
            p.IsCliente = true;
            p.Telefones = new List<Telefone> { new Telefone { Nome = "Fixo", Numero = "1133330000" } };
            p.Indicacao = new Indicacao { Nome = Unico("Indicacao") };
            // The indication is stored before the person, so the person's save refers to a record
            // that already exists.
            using (var cx = new Conexao()) new IndicacaoDal(cx).Salvar(p.Indicacao);
            Comando.Ok(vm, vm.BuscarCnpjCommand);
            Assert.Equal(("Tintas Paulista Ltda", "Tintas Paulista", "compras@tintaspaulista.com.br"), (p.RazaoSocial, p.NomeFantasia, p.Email));

            p.Enderecos.Add(new PessoaEndereco { Tipo = TipoEndereco.Entrega, Endereco = new Endereco { Logradouro = "Rua X", Numero = "1", Bairro = "Centro", Cep = "99999-999", Cidade = _f.Cidade } });
            // A delivery address with a CEP absent from the file causes the whole save to be
            // refused, and the message names that CEP.
            Comando.Falha(vm, vm.SalvarCommand, "O Cep informado é inválido - 99999-999.");
            // With it removed, only the main address filled by the CNPJ look-up remains, and the
            // save goes through.
            p.Enderecos.RemoveAll(e => e.Tipo == TipoEndereco.Entrega);
            Comando.Ok(vm, vm.SalvarCommand);

            using (var cx = new Conexao())
            {
                var salvo = Assert.Single(new PessoaEnderecoDal(cx).Listar(p));
                Assert.True(salvo.IsValidado);
                // The stored address mixes both sources: the number comes from the CNPJ data, the
                // city is found by the CEP data's IBGE code, and the CEP is kept as digits only
                // (01310-100 becomes 01310100).
                Assert.Equal(("Avenida Paulista", "1000", "Bela Vista", "01310100", 3550308L), (salvo.Endereco.Logradouro, salvo.Endereco.Numero, salvo.Endereco.Bairro, salvo.Endereco.Cep, salvo.Endereco.Cidade.Ibge));
            }
        }
    }
}
