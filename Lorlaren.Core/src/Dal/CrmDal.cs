using System;
using System.Collections.Generic;
using Lorlaren.Core.Dal.Ado;
using Lorlaren.Core.Dal.Ado.Postgresql;
using Lorlaren.Core.Model;
using P = Lorlaren.Tools;

namespace Lorlaren.Core.Dal
{
    /// <summary>
    /// Classe para acesso ao database na entidade Crm
    /// </summary>
    public sealed class CrmDal : ClasseDal
    {
        /// <summary>
        /// Tabela de origem usada no Log do sistema
        /// </summary>
        public static String TabelaOrigem = "CRM";

        /// <summary>
        /// Interface para acesso em ADO
        /// </summary>
        private ICrmAdo _ICrmAdo;

        /// <summary>
        /// Construtor
        /// </summary>
        /// <param name="conexao">Objeto de conexão com o database</param>
        public CrmDal(Conexao conexao) : base(conexao)
        {
            // Only the PostgreSQL model has an ADO implementation. Any other configured model
            // throws here, at construction.
            switch (_Conexao.Configuracao.ModeloDatabase)
            {
                case ModeloDatabase.AdoPostgreSQL:
                    _ICrmAdo = new CrmAdoPg(_Conexao);
                    break;
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Este método salva ou altera um Crm
        /// </summary>
        /// <param name="crm">Objeto da Crm. Se a propriedade Id for igual a zero será
        /// efetuada uma inserção caso contrário um alteração</param>
        public void Salvar(Crm crm)
        {
            _Conexao.StartTransaction();

            Crm crmAntigo = null;

            // The stored CRM is read before the save so the log can show its previous values. With
            // logs off nothing is read. An Id with no stored row is logged as an insertion.
            if (crm.Id > 0 && !_Conexao.DesativarLogs)
            {
                crmAntigo = _ICrmAdo.Carregar(crm.Id);
            }

            _ICrmAdo.Salvar(crm);

            // The log is built after the save, so it records the Id the CRM holds once saved.
            if (!_Conexao.DesativarLogs)
            {
                String logString = String.Empty;

                if (crmAntigo == null)
                {
                    logString = $"Inseriu o CRM Id: {crm.Id}{Environment.NewLine}" +
                        $"{LogString(crm)}";
                }
                else
                {
                    logString = $"Alterou o CRM Id: {crmAntigo.Id}{Environment.NewLine}" +
                        $"[Antes]{Environment.NewLine}{LogString(crmAntigo)}{Environment.NewLine}[Depois]{Environment.NewLine}{LogString(crm)}";
                }

                Log log = new Log()
                {
                    Origem = TabelaOrigem,
                    Operacao = crmAntigo == null ? TipoOperacaoLog.Inclusao : TipoOperacaoLog.Alteracao,
                    Codigo = crm.Id,
                    Descricao = logString
                };

                // The log goes through the same Conexao, inside the transaction started above.
                new LogDal(_Conexao).Salvar(log);
            }

            if (InTransaction)
                _Conexao.Commit();
        }

        /// <summary>
        /// Este método exclui um Crm
        /// </summary>
        /// <param name="id">Código da Crm</param>
        public void Excluir(long id)
        {
            _Conexao.StartTransaction();

            if (!_Conexao.DesativarLogs)
            {
                // The CRM has to be read before the delete below. A missing Id writes no log, but
                // the delete still runs.
                Crm crm = _ICrmAdo.Carregar(id);
                if (crm != null)
                {
                    Log log = new Log()
                    {
                        Origem = TabelaOrigem,
                        Operacao = TipoOperacaoLog.Exclusao,
                        Codigo = crm.Id,
                        Descricao = $"Excluiu o CRM Id: {crm.Id}{Environment.NewLine}[Antes]{LogString(crm)}"
                    };

                    new LogDal(_Conexao).Salvar(log);
                }
            }

            _ICrmAdo.Excluir(id);
            if (InTransaction)
                _Conexao.Commit();
        }

        /// <summary>
        /// Este método altera o cliente de um Crm
        /// </summary>
        /// <param name="id">Código da Crm</param>
        /// <param name="IdCliente">Código do novo cliente</param>
        public void AlterarCliente(long id, long IdCliente)
        {
            _Conexao.StartTransaction();

            if (!_Conexao.DesativarLogs)
            {
                // The log takes the previous client from the stored row and the new one exactly as
                // passed. IdCliente is not checked against any Pessoa here. A missing CRM writes
                // no log, but the client change still runs.
                Crm crm = _ICrmAdo.Carregar(id);
                if (crm != null)
                {
                    Log log = new Log()
                    {
                        Origem = TabelaOrigem,
                        Operacao = TipoOperacaoLog.Alteracao,
                        Codigo = crm.Id,
                        Descricao =
                            $"Alterou o Cliente do CRM Id: {crm.Id}{Environment.NewLine}" +
                            $"[Antes]{Environment.NewLine}" +
                            $"Cliente: {crm.Cliente?.Id}" +
                            $"{Environment.NewLine}" +
                            $"[Depois]{Environment.NewLine}" +
                            $"Cliente:{IdCliente} "
                    };

                    new LogDal(_Conexao).Salvar(log);
                }
            }

            _ICrmAdo.AlterarCliente(id, IdCliente);
            if (InTransaction)
                _Conexao.Commit();
        }

        /// <summary>
        /// Este método retorna as informações da Crm
        /// </summary>
        /// <param name="id">Código da Crm</param>
        /// <param name="carga">Tipo da carga do relacionamento de chaves estrangeiras</param>
        /// <returns>Objeto contendo as informações da Crm, caso ela não exista será null</returns>
        public Crm Carregar(long id, CargaBusca carga = CargaBusca.Completa)
        {
            Crm crm = _ICrmAdo.Carregar(id);
            if (carga == CargaBusca.Completa && crm != null)
            {
                // Tipo is always reloaded and must be non-null. Cliente, Responsavel and Obra are
                // reloaded only when their Id is above zero; otherwise they stay as the ADO
                // returned them.
                crm.Tipo = new CrmTipoDal(_Conexao).Carregar(crm.Tipo.Id);
                if (crm.Cliente?.Id > 0)
                {
                    crm.Cliente = new PessoaDal(_Conexao).Carregar(crm.Cliente.Id, CargaBusca.Simples);
                }
                if (crm.Responsavel?.Id > 0)
                {
                    crm.Responsavel = new PessoaDal(_Conexao).Carregar(crm.Responsavel.Id, CargaBusca.Simples);
                }
                if (crm.Obra?.Id > 0)
                {
                    crm.Obra = new ObraDal(_Conexao).Carregar(crm.Obra.Id);
                }
            }

            return crm;
        }

        /// <summary>
        /// Este método lista os CRMs
        /// </summary>
        /// <param name="empresa">Objeto com as informações da empresa</param>
        /// <param name="status">Status</param>
        /// <param name="tipo">Tipo</param>
        /// <param name="tipodata">Tipo de Data</param>
        /// <param name="datai">Data inicial</param>
        /// <param name="dataf">Data final</param>
        /// <param name="cliente">Cliente</param>
        /// <param name="responsavel">Responsável</param>
        /// <param name="sucesso">Se fechou sucesso</param>
        /// <param name="obra">Obra</param>
        /// <param name="hasobra">Se fechou possui Obra</param>
        /// <param name="numeroendereco">Número do endereço</param>
        /// <param name="cep">Cep</param>
        /// <param name="somenteComVenda">Somente CRMs onde tem vendas</param>
        /// <param name="carga">Tipo da carga do relacionamento de chaves estrangeiras</param>
        /// <returns>Objeto contendo a listagem das Crms</returns>
        public List<Crm> Listar(Empresa empresa = null, CrmStatus[] status = null, CrmTipo[] tipo = null, CrmFiltroData tipodata = CrmFiltroData.Data,
                    DateTime? datai = null, DateTime? dataf = null, Pessoa cliente = null, Pessoa responsavel = null, Boolean? sucesso = null,
                    Obra obra = null, Boolean? hasobra = null, String numeroendereco = null, String cep = null
                    , Boolean somenteComVenda = false, CargaBusca carga = CargaBusca.Grade)
        {
            // carga is also passed to the ADO. Only Completa adds the per-row loads below.
            List<Crm> crm = _ICrmAdo.Listar(empresa, status, tipo, tipodata, datai, dataf, cliente, responsavel, sucesso, obra, hasobra, numeroendereco, cep, somenteComVenda, carga);
            if (carga == CargaBusca.Completa)
            {
                // A row can cost up to four extra loads, so 50 CRMs can mean up to 200 queries.
                foreach (var item in crm)
                {
                    item.Tipo = new CrmTipoDal(_Conexao).Carregar(item.Tipo.Id);
                    if (item.Cliente?.Id > 0)
                    {
                        item.Cliente = new PessoaDal(_Conexao).Carregar(item.Cliente.Id, CargaBusca.Simples);
                    }
                    if (item.Responsavel?.Id > 0)
                    {
                        item.Responsavel = new PessoaDal(_Conexao).Carregar(item.Responsavel.Id, CargaBusca.Simples);
                    }
                    if (item.Obra?.Id > 0)
                    {
                        item.Obra = new ObraDal(_Conexao).Carregar(item.Obra.Id);
                    }
                }
            }

            return crm;
        }

        /// <summary>
        /// Este método retorna uma string de log
        /// </summary>
        /// <param name="crm">Objeto contendo as informações do Crm </param>
        public static String LogString(Crm crm)
        {
            // Tipo must be non-null. A null Sucesso prints as empty, and true and false print as
            // Sim and Não. Null Responsavel, Cliente or Obra print as empty.
            return $"Id: {crm.Id} Empresa: {crm.IdEmpresa} Tipo: {crm.Tipo.Id} Data e Hora: {crm.Data:dd/MM/yyyy HH:mm:ss}{Environment.NewLine}" +
                $"Responsavel: {crm.Responsavel?.Id} Cliente: {crm.Cliente?.Id} Status: {(P::Funcoes.GetEnumDescription(crm.Status))} " +
                $"Sucesso: {(crm.Sucesso != null ? crm.Sucesso.Value ? "Sim" : "Não" : null)}{Environment.NewLine}" +
                $"Descrição: {crm.Descricao} Obra: {crm.Obra?.Id}";
        }
    }
}
