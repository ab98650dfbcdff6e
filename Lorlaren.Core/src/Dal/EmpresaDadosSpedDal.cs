/*
 * Saves and loads a company's Sped data, including the accountant's name, documents and address,
 * through a PostgreSQL-only ADO object keyed by IdEmpresa. Unless DesativarLogs is set, Salvar
 * starts a transaction, reads the stored record, and writes. It then logs either Inclusao with the
 * new values or Alteracao with before and after values, and commits when InTransaction is true. On
 * a full load, Carregar replaces the accountant's city with the one loaded by CidadeDal.
 */
using Lorlaren.Core.Dal.Ado;
using Lorlaren.Core.Dal.Ado.Postgresql;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using System;

namespace Lorlaren.Core.Dal
{
    public sealed class EmpresaDadosSpedDal : ClasseDal
    {
        readonly IEmpresaDadosSpedAdo _IEmpresaDadosSpedAdo;
        public string TabelaOrigem { get { return "Empresa-Dados do Sped"; } }

        public EmpresaDadosSpedDal(Conexao conexao) : base(conexao)
        {
            if (_Conexao.Configuracao.ModeloDatabase == ModeloDatabase.AdoPostgreSQL)
            {
                _IEmpresaDadosSpedAdo = new EmpresaDadosSpedAdoPg(conexao);
            }
            else
                throw new NotImplementedException();
        }

        public void Salvar(EmpresaDadosSped dadossped)
        {
            _Conexao.StartTransaction();
            
            EmpresaDadosSped carregado = null;

            if (!_Conexao.DesativarLogs)
            {
                // A null result, as for a company with no Sped record yet, makes the log an
                // Inclusao that has only the [Depois] block.
                carregado = _IEmpresaDadosSpedAdo.Carregar(new Empresa() { Id = dadossped.IdEmpresa });
            }

            _IEmpresaDadosSpedAdo.Salvar(dadossped);

            if (!_Conexao.DesativarLogs)
            {
                string descricao = string.Empty;

                if (carregado == null)
                {
                    descricao = string.Concat("Inseriu os dados do Sped na empresa Id: ", dadossped.IdEmpresa.ToString(), Environment.NewLine) + 
                                "[Depois]" + LogString(dadossped);
                }
                else
                {
                    // For an update, the text holds the stored values under [antes] and the saved
                    // ones under [Depois], both built by LogString.
                    descricao = string.Concat("Alterou os dados do Sped na empresa Id: ", dadossped.IdEmpresa.ToString(), Environment.NewLine) +
                                "[antes]" + LogString(carregado) +
                                "[Depois]" + LogString(dadossped);
                }

                Log log = new Log()
                {
                    Origem = TabelaOrigem,
                    Operacao = carregado == null ? TipoOperacaoLog.Inclusao : TipoOperacaoLog.Alteracao,
                    Codigo = dadossped.IdEmpresa,
                    Descricao = descricao
                };
                new LogDal(_Conexao).Salvar(log);
            }
            if (InTransaction)
            {
                _Conexao.Commit();
            }
        }

        public EmpresaDadosSped Carregar(Empresa empresa, CargaBusca carga = CargaBusca.Completa)
        {
            EmpresaDadosSped carregado = _IEmpresaDadosSpedAdo.Carregar(empresa);

            if (carregado != null && carga == CargaBusca.Completa)
            {
                // Expects ContadorEndereco and its Cidade to be non-null on the loaded record,
                // since Cidade.Id is read directly; the city from the ADO is then replaced by the
                // full CidadeDal record. With CargaBusca.Simples the ADO object is returned
                // untouched.
                carregado.ContadorEndereco.Cidade = new CidadeDal(_Conexao).Carregar(carregado.ContadorEndereco.Cidade.Id);
            }
            return carregado;
        }

        /// <summary>
        /// Also needs ContadorEndereco to be non-null; a company without the accountant's city
        /// logs it empty. Only the city Id is logged, not its name.
        /// </summary>
        private string LogString(EmpresaDadosSped dadossped)
        {
            // Enum fields use their description text, and Cpf, Cnpj, Cep and phone numbers go
            // through formatting extensions such as FormatoCpfCnpj, so the log shows them
            // formatted rather than raw.
            return "Atividade: " + dadossped.Atividade.GetEnumDescription() +
                   " Perfil: " + dadossped.Perfil.GetEnumDescription() +
                   " Nome: " + dadossped.ContadorNome + Environment.NewLine +
                   "Cpf: " + dadossped.ContadorCpf.FormatoCpfCnpj() + " Crc: " + dadossped.ContadorCrc +
                   " Cnpj: " + dadossped.ContadorCnpj.FormatoCpfCnpj() + Environment.NewLine +
                   "Logradouro: " + dadossped.ContadorEndereco.Logradouro + " Número: " + dadossped.ContadorEndereco.Numero +
                   " Complemento: " + dadossped.ContadorEndereco.Complemento + Environment.NewLine +
                   string.Format("Cep: {0} Bairro: {1} Cidade: {2}{3}",
                                  dadossped.ContadorEndereco.Cep.FormatoCep(),
                                  dadossped.ContadorEndereco.Bairro,
                                  dadossped.ContadorEndereco.Cidade?.Id,
                                  Environment.NewLine) +
                   "Telefone: " + dadossped.ContadorTelefone.FormatoTelefone() + " Fax: " + dadossped.ContadorFax.FormatoTelefone() +
                   " E-mail:" + dadossped.ContadorEmail;
        }
    }
}
