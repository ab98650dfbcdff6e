/*
 * Manages the company record and the data stored beside it: logo, certificate data, DFe
 * configuration and Sped data, each read through its own PostgreSQL ADO object built in the
 * constructor. Salvar writes the company and its logo inside one transaction and logs Inclusao or
 * Alteracao with before/after text. Excluir logs the old values before deleting. On a full load,
 * Carregar and Listar pull in the linked person, cities, obra and default deposit plus the three
 * side records, and put empty objects in place of missing side records.
 */
using System;
using System.Collections.Generic;
using Lorlaren.Core.Dal.Ado;
using Lorlaren.Core.Dal.Ado.Postgresql;
using Lorlaren.Core.Model;
using Lorlaren.Tools;

namespace Lorlaren.Core.Dal
{
    public sealed class EmpresaDal : ClasseDal
    {
        public const string TabelaOrigem = "Empresa";
        readonly IEmpresaAdo _IEmpresaAdo;
        /// <summary>
        /// The logo is saved with the company in Salvar and loaded into it in Carregar and Listar.
        /// </summary>
        readonly IEmpresaLogotipoAdo _IEmpresaLogotipoAdo;
        /// <summary>
        /// In this class these three are only used for reading; EmpresaDadosCertificadoDal,
        /// EmpresaConfiguracaoDfeDal and EmpresaDadosSpedDal provide their Salvar.
        /// </summary>
        readonly IEmpresaDadosCertificadoAdo _IEmpresaDadosCertificadoAdo;
        readonly IEmpresaConfiguracaoDfeAdo _IEmpresaConfiguracaoDfeAdo;
        readonly IEmpresaDadosSpedAdo _IEmpresaDadosSpedAdo;

        public EmpresaDal(Conexao conexao) : base(conexao)
        {
            if (_Conexao.Configuracao.ModeloDatabase == ModeloDatabase.AdoPostgreSQL)
            {
                _IEmpresaAdo = new EmpresaAdoPg(_Conexao);
                _IEmpresaLogotipoAdo = new EmpresaLogotipoAdoPg(_Conexao);
                _IEmpresaDadosCertificadoAdo = new EmpresaDadosCertificadoAdoPg(_Conexao);
                _IEmpresaConfiguracaoDfeAdo = new EmpresaConfiguracaoDfeAdoPg(_Conexao);
                _IEmpresaDadosSpedAdo = new EmpresaDadosSpedAdoPg(_Conexao);
            }
            else
                throw new NotImplementedException();
        }

        public void Salvar(Empresa empresa)
        {
            _Conexao.StartTransaction();
            Empresa carregado = null;

            // Only an existing Id (above 0) is read back for the before image; Id 0 logs Inclusao.
            if (empresa.Id > 0 && !_Conexao.DesativarLogs)
            {
                carregado = _IEmpresaAdo.Carregar(empresa.Id);
            }

            _IEmpresaAdo.Salvar(empresa);
            // The logo is saved right after the company, inside the same transaction, so both are
            // committed together.
            _IEmpresaLogotipoAdo.Salvar(empresa);

            if (!_Conexao.DesativarLogs)
            {
                string descricao = string.Empty;

                if (carregado == null)
                {
                    // empresa.Id is read after _IEmpresaAdo.Salvar, so for a new company the log
                    // shows the Id the object holds after the write.
                    descricao = string.Concat("Inseriu a empresa Id: ", empresa.Id.ToString(), ".", Environment.NewLine, LogString(empresa));
                }
                else
                {
                    descricao = string.Concat("Alterou a empresa Id: ", carregado.Id.ToString(), Environment.NewLine)
                                + "[Antes]" + Environment.NewLine
                                + LogString(carregado) + Environment.NewLine
                                + "[Depois]" + Environment.NewLine
                                + LogString(empresa);
                }
                Log log = new Log()
                {
                    Origem = TabelaOrigem,
                    Operacao = carregado == null ? TipoOperacaoLog.Inclusao : TipoOperacaoLog.Alteracao,
                    Codigo = empresa.Id,
                    Descricao = descricao
                };

                new LogDal(_Conexao).Salvar(log);
            }
            if (InTransaction)
            {
                _Conexao.Commit();
            }
        }

        public void Excluir(int id)
        {
            _Conexao.StartTransaction();

            if (!_Conexao.DesativarLogs)
            {
                // Loaded before _IEmpresaAdo.Excluir so the old values can go into the log; an
                // unknown Id skips the log but still runs the delete.
                var Empresa = _IEmpresaAdo.Carregar(id);

                if (Empresa != null)
                {
                    Log log = new Log()
                    {
                        Origem = TabelaOrigem,
                        Operacao = TipoOperacaoLog.Exclusao,
                        Codigo = Empresa.Id,
                        Descricao = string.Concat("Excluiu a empresa Id: ", Empresa.Id.ToString(), Environment.NewLine)
                                    + "[Antes]" + Environment.NewLine
                                    + LogString(Empresa)
                    };
                    new LogDal(_Conexao).Salvar(log);
                }
            }

            _IEmpresaAdo.Excluir(id);

            if (InTransaction)
            {
                _Conexao.Commit();
            }
        }

        public Empresa Carregar(int id, CargaBusca carga = CargaBusca.Completa)
        {
            Empresa carregado = _IEmpresaAdo.Carregar(id);

            if (carregado != null && carga == CargaBusca.Completa)
            {
                // ?.Id > 0 is false both for a null PessoaEmpresa and for Id 0, so only a linked
                // person is loaded, and then with CargaBusca.Simples.
                if (carregado.PessoaEmpresa?.Id > 0)
                {
                    carregado.PessoaEmpresa = new PessoaDal(_Conexao)
                                                        .Carregar(carregado.PessoaEmpresa.Id, CargaBusca.Simples);
                }

                // EnderecoCidade is loaded without a check, unlike the other links, so a full load
                // needs it set on the ADO result.
                carregado.EnderecoCidade = new CidadeDal(_Conexao).Carregar(carregado.EnderecoCidade.Id);
                // The return value is ignored, so the logo reaches the result only through the
                // company object passed in.
                _IEmpresaLogotipoAdo.Carregar(carregado);
                // When a company has no stored certificate, configuration or Sped data, an empty
                // object carrying IdEmpresa is attached, so these three are non-null after a full
                // load.
                carregado.DadosCertificado = _IEmpresaDadosCertificadoAdo.Carregar(carregado) ?? new EmpresaDadosCertificado() { IdEmpresa = carregado.Id };
                carregado.ConfiguracaoDfe = _IEmpresaConfiguracaoDfeAdo.Carregar(carregado) ?? new EmpresaConfiguracaoDfe() { IdEmpresa = carregado.Id };
                carregado.DadosSped = _IEmpresaDadosSpedAdo.Carregar(carregado) ?? new EmpresaDadosSped() { IdEmpresa = carregado.Id };

                // Example: a Sped city with Id 15 is replaced by the full city from CidadeDal,
                // while a null city or Id 0 is left as it is.
                if (carregado.DadosSped.ContadorEndereco.Cidade?.Id > 0)
                {
                    carregado.DadosSped.ContadorEndereco.Cidade = new CidadeDal(_Conexao).Carregar(carregado.DadosSped.ContadorEndereco.Cidade.Id);
                }

                if (carregado.Obra?.Id > 0)
                {
                    carregado.Obra = new ObraDal(_Conexao).Carregar(carregado.Obra.Id);
                }

                if (carregado.DepositoPadrao?.Id > 0)
                {
                    carregado.DepositoPadrao = new DepositoDal(_Conexao).Carregar(carregado.DepositoPadrao.Id);
                }
            }
            return carregado;
        }

        public List<Empresa> Listar(AtivoInativo? status = AtivoInativo.Ativo, CargaBusca carga = CargaBusca.Grade)
        {
            // Status and carga go to the ADO as given, including a null status; the default Grade
            // load gets no further queries here.
            List<Empresa> emps = _IEmpresaAdo.Listar(status, carga);

            // Repeats the full-load steps of Carregar for each company, so every item adds several
            // queries (cities, logo, the three side records and any person, obra or deposit).
            if (carga == CargaBusca.Completa)
            {
                foreach(Empresa carregado in emps)
                {
                    if (carregado.PessoaEmpresa?.Id > 0)
                    {
                        carregado.PessoaEmpresa = new PessoaDal(_Conexao)
                                                            .Carregar(carregado.PessoaEmpresa.Id, CargaBusca.Simples);
                    }

                    carregado.EnderecoCidade = new CidadeDal(_Conexao).Carregar(carregado.EnderecoCidade.Id);
                    _IEmpresaLogotipoAdo.Carregar(carregado);
                    carregado.DadosCertificado = _IEmpresaDadosCertificadoAdo.Carregar(carregado) ?? new EmpresaDadosCertificado() { IdEmpresa = carregado.Id };
                    carregado.ConfiguracaoDfe = _IEmpresaConfiguracaoDfeAdo.Carregar(carregado) ?? new EmpresaConfiguracaoDfe() { IdEmpresa = carregado.Id };
                    carregado.DadosSped = _IEmpresaDadosSpedAdo.Carregar(carregado) ?? new EmpresaDadosSped() { IdEmpresa = carregado.Id };

                    if (carregado.DadosSped.ContadorEndereco.Cidade?.Id > 0)
                    {
                        carregado.DadosSped.ContadorEndereco.Cidade = new CidadeDal(_Conexao).Carregar(carregado.DadosSped.ContadorEndereco.Cidade.Id);
                    }

                    if (carregado.Obra?.Id > 0)
                    {
                        carregado.Obra = new ObraDal(_Conexao).Carregar(carregado.Obra.Id);
                    }

                    if (carregado.DepositoPadrao?.Id > 0)
                    {
                        carregado.DepositoPadrao = new DepositoDal(_Conexao).Carregar(carregado.DepositoPadrao.Id);
                    }
                }
            }
            return emps;
        }

        private string LogString(Empresa empresa)
        {
            // EnderecoCidade goes in through the city object's own ToString, while Status uses its
            // enum description and Cnpj is formatted.
            return string.Format("Id: {0} Status: {1} Cnpj: {2} Inscrição Estadual: {3}",
                                  empresa.Id,
                                  empresa.Status.GetEnumDescription(),
                                  empresa.Cnpj.FormatoCpfCnpj(),
                                  empresa.InscricaoEstadual)
                    + "Razão Social: " + empresa.RazaoSocial
                    + " Nome Fantasia: " + empresa.NomeFantasia
                    + " Logradouro: " + empresa.EnderecoLogradouro
                    + " Número: " + empresa.EnderecoNumero
                    + " Complemento: " + empresa.EnderecoComplemento
                    + string.Format("Cep: {0} Bairro: {1} Cidade: {2} Telefone1: {3} Telefone2: {4} Email: {5}",
                                     empresa.EnderecoCep,
                                     empresa.EnderecoBairro,
                                     empresa.EnderecoCidade,
                                     empresa.Telefone1,
                                     empresa.Telefone2,
                                     empresa.Email);
        }
    }
}
