/*
 * Saves, deletes, loads and lists bank accounts through the PostgreSQL ADO implementation chosen
 * in the constructor. Salvar and Excluir follow the same order. They open a transaction on the
 * shared Conexao and read the stored account for the change log unless DesativarLogs is set. They
 * then write through the ADO layer and commit when InTransaction is true. Complete loads fill the
 * holder's city and the account's permission list with separate DAL queries on the same
 * connection.
 */
using System;
using System.Collections.Generic;
using Lorlaren.Core.Model;
using Lorlaren.Tools;

namespace Lorlaren.Core.Dal
{
    public sealed class ContaDal : ClasseDal
    {
        public const string TabelaOrigem = "Conta";
        Core.Dal.Ado.IContaAdo _IContaAdo;
        /// <summary>
        /// Construtor da classe.
        /// </summary>
        public ContaDal(Conexao conexao) : base(conexao)
        {
            // Only the PostgreSQL model is handled; any other model throws
            // NotImplementedException, so no instance exists without an ADO backend.
            switch (_Conexao.Configuracao.ModeloDatabase)
            {
                case ModeloDatabase.AdoPostgreSQL:
                    _IContaAdo = new Core.Dal.Ado.Postgresql.ContaAdoPg(_Conexao);
                    break;
                default:
                    throw new NotImplementedException();
            }
        }
        public void Salvar(Conta conta)
        {
            _Conexao.StartTransaction();
            Conta ContaAntiga = null;
            //Faz a carga da conta caso esteja alterando a mesma(para comparar no log)
            if (conta.Id > 0 && !_Conexao.DesativarLogs)
            {
                // Read before the ADO save replaces it, so the log can show the old state; with
                // logs disabled or an Id of 0 or less nothing is read.
                ContaAntiga = _IContaAdo.Carregar(conta.Id);
            }
            _IContaAdo.Salvar(conta);
            if (!_Conexao.DesativarLogs)
            {
                string descricao = string.Empty;
                // Null here covers both a new account and an Id that was not found, and either
                // case is logged as Inclusao.
                if (ContaAntiga == null)
                {
                    descricao = $"Inseriu a conta Id: {conta.Id}.{Environment.NewLine}{LogString(conta)}";
                }
                else
                {
                    // The update text holds the old snapshot under [Antes] and the saved one under
                    // [Depois].
                    descricao = $"Alterou a conta Id: {ContaAntiga.Id}." +
                        $"{Environment.NewLine}" +
                        $"[Antes]{Environment.NewLine}" +
                        $"{LogString(ContaAntiga)}" +
                        $"{Environment.NewLine}" +
                        $"[Depois]{Environment.NewLine}" +
                        $"{LogString(conta)}";
                }
                Model.Log logCriarOuAlterar = new Model.Log()
                {
                    Origem = TabelaOrigem,
                    Operacao = ContaAntiga == null ? Model.TipoOperacaoLog.Inclusao : Model.TipoOperacaoLog.Alteracao,
                    Codigo = conta.Id,
                    Descricao = descricao
                };
                new LogDal(_Conexao).Salvar(logCriarOuAlterar);
            }
            if (InTransaction)
                _Conexao.Commit();
        }

        /// <summary>
        /// Logs first, then deletes, because the account must still exist to be described; if it is
        /// not found only the log is skipped and the delete still runs.
        /// </summary>
        public void Excluir(int id)
        {
            _Conexao.StartTransaction();
            if (!_Conexao.DesativarLogs)
            {
                Model.Conta contaEx = _IContaAdo.Carregar(id);
                if (contaEx != null)
                {
                    Model.Log excluirConta = new Model.Log()
                    {
                        Origem = TabelaOrigem,
                        Operacao = Model.TipoOperacaoLog.Exclusao,
                        Codigo = contaEx.Id,
                        Descricao = $"Excluiu a conta Id: {contaEx.Id}{Environment.NewLine}" +
                        $"[Antes]{Environment.NewLine}{LogString(contaEx)}"
                    };
                    new LogDal(_Conexao).Salvar(excluirConta);
                }
            }
            _IContaAdo.Excluir(id);
            if (InTransaction)
                _Conexao.Commit();
        }

        /// <summary>
        /// Returns null for an unknown Id. Only CargaBusca.Completa adds the holder's city (when
        /// its Id is positive) and the permissions at Grade detail.
        /// </summary>
        public Conta Carregar(int id, CargaBusca carga = CargaBusca.Completa)
        {
            var retorno = _IContaAdo.Carregar(id);
            if (carga == CargaBusca.Completa && retorno != null)
            {
                if (retorno.TitularCidade?.Id > 0)
                {
                    retorno.TitularCidade = new CidadeDal(_Conexao).Carregar(retorno.TitularCidade.Id);
                }
                retorno.Permissoes = new ContaPermissaoDal(_Conexao).Listar(retorno, carga: CargaBusca.Grade);
            }
            return retorno;
        }

        public List<Conta> Listar(Empresa empresa = null, string nome = null, AtivoInativo? status = null, FormaEmissaoBoleto? formaEmissaoBoleto = null, CargaBusca carga = CargaBusca.Grade)
        {
            // carga is not passed to the ADO query; it only decides whether the loop below runs.
            // That loop costs one or two more loads per account, e.g. 20 accounts with cities set
            // make 40.
            var retorno = _IContaAdo.Listar(empresa, nome, status, formaEmissaoBoleto);
            if (carga == CargaBusca.Completa)
            {
                foreach (var item in retorno)
                {
                    if (item.TitularCidade?.Id > 0)
                    {
                        item.TitularCidade = new CidadeDal(_Conexao).Carregar(item.TitularCidade.Id);
                    }
                    item.Permissoes = new ContaPermissaoDal(_Conexao).Listar(item, carga: CargaBusca.Grade);
                }
            }
            return retorno;
        }


        /// <summary>
        /// Flattens the account into one log text; enum fields appear through GetEnumDescription
        /// and the city only by its Id, which is empty when TitularCidade is null.
        /// </summary>
        string LogString(Conta conta)
        {
            return $"Id: {conta.Id} Empresa: {conta.IdEmpresa} Nome: {conta.Nome} Tipo: {conta.Tipo.GetEnumDescription()} Banco Número: {conta.BancoNumero} Banco Nome: {conta.BancoNome}" +
                $"Agência Número: {conta.AgenciaNumero} Agência Digito: {conta.AgenciaDigito} Conta Número: {conta.ContaNumero} Conta Digito: {conta.ContaDigito}" +
                $"Titular CNPJ: {conta.TitularCnpj} Titular Nome: {conta.TitularNome} Titular Logradouro: {conta.TitularLogradouro} Titular Número: {conta.TitularNumero}" +
                $"Titular Complemento: {conta.TitularComplemento} Titular CEP: {conta.TitularCep} Titular Bairro: {conta.TitularBairro} Titular Cidade: {conta.TitularCidade?.Id}" +
                $"Layout Boleto: {conta.LayoutBoleto.GetEnumDescription()} Boleto Emissor: {conta.BoletoEmissor.GetEnumDescription()} Dias Protesto: {conta.DiasProtesto}" +
                $"Carteira: {conta.Carteira} Variação: {conta.Variacao} Convênio: {conta.Convenio} Cedente: {conta.Cedente} Cedente Digito: {conta.CedenteDigito} Multa: {conta.Multa}" +
                $"Mora: {conta.Mora} Código Transmissão: {conta.CodigoTransmissao} Código Operação: {conta.CodigoOperacao} Instrução: {conta.Instrucao} Sequencial: {conta.Sequencial}";
        }
    }
}
