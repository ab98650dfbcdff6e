/*
 * Data access for vendas, each keyed by Empresa and Id, covering saving, status and note changes,
 * deletion, and loading single records or filtered lists at different CargaBusca levels. The
 * logged write methods open a transaction on the shared Conexao. When logs are on, they read the
 * stored venda so its earlier state can go into an audit Log, then call the ADO. They commit only
 * when InTransaction is true. At Completa level, Carregar and Listar fill related objects through
 * other DAL classes on the same Conexao. Several small setters pass straight to the ADO with no
 * transaction or log.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lorlaren.Core.Model;
using Lorlaren.Core.Dal.Ado;
using Lorlaren.Core.Dal.Ado.Postgresql;
using Lorlaren.Tools;

namespace Lorlaren.Core.Dal
{
    public sealed class VendaDal : ClasseDal
    {
        public const string TabelaOrigem = "Venda";
        private IVendaAdo _IVendaAdo;
        /// <summary>
        /// Only AdoPostgreSQL has an ADO implementation; any other model makes the constructor
        /// throw.
        /// </summary>
        public VendaDal(Conexao conexao)
            : base(conexao)
        {
            switch (_Conexao.Configuracao.ModeloDatabase)
            {
                case ModeloDatabase.AdoPostgreSQL:
                    _IVendaAdo = new VendaAdoPg(_Conexao);
                    break;
                default:
                    throw new NotFiniteNumberException();
            }
        }
        public void Salvar(Venda venda)
        {
            _Conexao.StartTransaction();
            Venda cadastrado = null;
            // An Id above zero means an existing venda. Its earlier state is read at Grade level
            // using an Empresa built from IdEmpresa alone, since the key is the pair of empresa
            // and Id. If nothing is found, the save is logged as an insertion.
            if (venda.Id > 0 && !_Conexao.DesativarLogs)
                cadastrado = _IVendaAdo.Carregar(new Empresa { Id = venda.IdEmpresa }, venda.Id, CargaBusca.Grade);
            _IVendaAdo.Salvar(venda);
            if (!_Conexao.DesativarLogs)
            {
                string descricao = string.Empty;
                if (cadastrado == null)
                    descricao = string.Format("Inseriu {0} Id: {1} Empresa: {2}{3}{4}", venda.Tipo.GetEnumDescription(), venda.Id, venda.IdEmpresa, Environment.NewLine, this.LogString(venda));
                else
                    descricao = string.Format("Alterou {0} Id: {1} Empresa: {2}{3}", cadastrado.Tipo.GetEnumDescription(), cadastrado.Id, cadastrado.IdEmpresa, Environment.NewLine) + "[Antes]" + Environment.NewLine + this.LogString(cadastrado) + "[Depois]" + Environment.NewLine + this.LogString(venda);
                Log log = new Log { Origem = TabelaOrigem, Operacao = cadastrado == null ? TipoOperacaoLog.Inclusao : TipoOperacaoLog.Alteracao, Codigo = venda.Id, Descricao = descricao };
                new LogDal(_Conexao).Salvar(log);
            }
            if (InTransaction)
                _Conexao.Commit();
        }
        /// <summary>
        /// Wraps the empresa Id in an Empresa that carries only that Id and delegates to the
        /// overload below.
        /// </summary>
        public void AlterarStatus(int idEmpresa, long id, StatusVenda status)
        {
            this.AlterarStatus(new Empresa() { Id = idEmpresa }, id, status);
        }
        public void AlterarStatus(Empresa empresa, long id, StatusVenda status)
        {
            _Conexao.StartTransaction();
            Venda cadastrado = null;
            if (!_Conexao.DesativarLogs)
                cadastrado = _IVendaAdo.Carregar(empresa, id, CargaBusca.Simples);
            _IVendaAdo.AlterarStatus(empresa, id, status);
            // A log is written only when the stored venda exists and its status really changes.
            // Ex: if the stored status equals the requested one, or the venda is not found, the
            // ADO is still called but no log is written.
            if (!_Conexao.DesativarLogs && cadastrado != null && cadastrado.Status != status)
            {
                Log log = new Log { Origem = TabelaOrigem, Operacao = TipoOperacaoLog.AlterarStatus, Codigo = id, Descricao = string.Format("Alterou o status do da venda Id: {0} da Empresa: {1} de \"{2}\" para \"{3}\"", id, empresa.Id,cadastrado.Status.GetEnumDescription(), status.GetEnumDescription()) };
                new LogDal(_Conexao).Salvar(log);
            }
            if (InTransaction)
                _Conexao.Commit();
        }
        public void SalvarObservacaoRomaneio(Venda venda)
        {
            _Conexao.StartTransaction();
            Venda cadastrado = null;
            if (!_Conexao.DesativarLogs)
                cadastrado = _IVendaAdo.Carregar(new Empresa { Id = venda.IdEmpresa }, venda.Id, CargaBusca.Simples);
            _IVendaAdo.SalvarObservacaoRomaneio(venda);
            // string.Equals compares ordinally and treats two nulls as equal, so a log is written
            // only when the text changes; null to empty counts as a change.
            if (!_Conexao.DesativarLogs && !string.Equals(cadastrado.ObservacaoRomaneio, venda.ObservacaoRomaneio))
            {
                Log log = new Log { Origem = TabelaOrigem, Operacao = TipoOperacaoLog.Alteracao, Codigo = venda.Id, Descricao = string.Format("Alterou a observação da venda Id: {0} da Empresa: {1}{2}",venda.Id, venda.IdEmpresa, Environment.NewLine) + "[Antes]" + Environment.NewLine + "\"" + cadastrado.ObservacaoRomaneio + "\"" + Environment.NewLine + "[Depois]" + Environment.NewLine + " \"" + venda.ObservacaoRomaneio + "\"" };
                new LogDal(_Conexao).Salvar(log);
            }
            if (InTransaction)
                _Conexao.Commit();
        }
        /// <summary>
        /// This method and the next four call the ADO directly, with no transaction start, commit
        /// or log entry; AtualizarIsFiscal below works the same way.
        /// </summary>
        public void MarcarRetirado(int idEmpresa, long id)
        {
            _IVendaAdo.MarcarRetirado(idEmpresa, id);
        }
        public void MarcarJustificado(int idEmpresa, long id, string justificativa)
        {
            _IVendaAdo.MarcarJustificado(idEmpresa, id, justificativa);
        }
        public void DefinirFiscal(int idEmpresa, long id, bool isFiscal)
        {
            _IVendaAdo.DefinirFiscal(idEmpresa, id, isFiscal);
        }
        public void AlterarClienteEnderecoNaVenda(long idEndereco, int idEmpresa, long id)
        {
            _IVendaAdo.AlterarClienteEnderecoNaVenda(idEndereco,idEmpresa,id);
        }
        public void SalvarObra(int idEmpresa, long idVenda, long idObra)
        {
            _IVendaAdo.SalvarObra(idEmpresa, idVenda, idObra);
        }
        public void Excluir(Empresa empresa, long id)
        {
            _Conexao.StartTransaction();
            Venda cadastrado = null;
            if (!_Conexao.DesativarLogs)
                cadastrado = _IVendaAdo.Carregar(empresa, id, CargaBusca.Grade);
            _IVendaAdo.Excluir(empresa, id);
            if (!_Conexao.DesativarLogs && cadastrado != null)
            {
                Log log = new Log { Origem = TabelaOrigem, Operacao = TipoOperacaoLog.Exclusao, Codigo = id, Descricao = string.Format("Excluiu {0} Id: {1} da Empresa: {2}{3}{4}", cadastrado.Tipo.GetEnumDescription(), id, empresa.Id, Environment.NewLine, this.LogString(cadastrado)) };
                new LogDal(_Conexao).Salvar(log);
            }
            if (InTransaction)
                _Conexao.Commit();
        }
        /// <summary>
        /// Builds the multi-line log text, so Cliente, FormaCobranca and CondicaoPagamento must be
        /// set. Autorizado may be null, and missing optional dates print as empty. Status is
        /// formatted by its enum name, not by GetEnumDescription.
        /// </summary>
        private string LogString(Venda venda)
        {
            return string.Format("Tipo: {0} Status: {1} Data e Hora: {2}", venda.Tipo.GetEnumDescription(), venda.Status, venda.DataHora.ToString("dd/MM/yyyy HH:mm")) +
                   "Validade orçamento: " + (venda.ValidadeOrcamento.HasValue ? venda.ValidadeOrcamento.Value.ToString("dd/MM/yyyy") : string.Empty) + " Previsão Entrega: " + (venda.PrevisaoEntrega.HasValue ? venda.PrevisaoEntrega.Value.ToString("dd/MM/yyyy") : string.Empty) + Environment.NewLine +
                   string.Format("Cliente: {0} (Id: {1}) Autorizado: {2} (Id: {3}){4}", venda.Cliente.RazaoSocial, venda.Cliente.Id, venda.Autorizado?.Nome, venda.Autorizado?.Id, Environment.NewLine) +
                   string.Format("Forma de Cobrança: {0} (Id:{1}) Condição de pagamento: {2} (Id: {3}){4}", venda.FormaCobranca.Nome, venda.FormaCobranca.Id, venda.CondicaoPagamento.Nome, venda.CondicaoPagamento.Id, Environment.NewLine) +
                   "Observação Compra: " + venda.ObservacaoCompra + Environment.NewLine +
                   "Observação Financeiro: " + venda.ObservacaoFinanceiro + Environment.NewLine +
                   "Observação Romaneio: " + venda.ObservacaoRomaneio;
        }
        /// <summary>
        /// Overload taking the empresa Id; it builds an Empresa carrying only that Id.
        /// </summary>
        public Venda Carregar(int empresa, long id, CargaBusca carga = CargaBusca.Completa)
        {
            return this.Carregar(new Empresa { Id = empresa }, id, carga);
        }
        public Venda Carregar(Empresa empresa, long id, CargaBusca carga = CargaBusca.Completa)
        {
            Venda venda = _IVendaAdo.Carregar(empresa, id, carga);
            // Completa replaces each related reference with an object loaded by its Id. Cliente
            // and ClienteEndereco are loaded at Completa, Itens at Completa sorted by Id, and
            // Faturas and Comissionados at Grade. Autorizado is loaded only when its Id is above
            // zero; otherwise it becomes null. Other levels return the ADO result unchanged.
            if (venda != null && carga == CargaBusca.Completa)
            {
                venda.Cliente = new PessoaDal(_Conexao).Carregar(venda.Cliente.Id, CargaBusca.Completa);
                venda.Autorizado = venda.Autorizado?.Id > 0 ? new PessoaAutorizadoDal(_Conexao).Carregar(venda.Autorizado.Id) : null;
                venda.FormaCobranca = new FormaCobrancaDal(_Conexao).Carregar(venda.FormaCobranca.Id);
                venda.CondicaoPagamento = new CondicaoPagamentoDal(_Conexao).Carregar(venda.CondicaoPagamento.Id);
                venda.Faturas = new VendaFaturaDal(_Conexao).Listar(venda, null, CargaBusca.Grade);
                // The venda is the only filter passed; every other filter argument is null.
                venda.Itens = new VendaItemDal(_Conexao).Listar(null,venda,null, null, null, null, null, null, null, null, null, null, null, CargaBusca.Completa).OrderBy(i => i.Id).ToList();
                venda.Comissionados = new VendaComissionadosDal(_Conexao).Listar(venda, CargaBusca.Grade);
                venda.ClienteEndereco = new PessoaEnderecoDal(_Conexao).Carregar(venda.ClienteEndereco.Id, CargaBusca.Completa);
                venda.Obra = new ObraDal(_Conexao).Carregar(venda.Obra.Id);
            }
            return venda;
        }
        public List<Venda> Listar(Empresa empresa, TipoVenda? tipo = null, StatusVenda? status = null, DateTimeOffset? datai = null, DateTimeOffset? dataf = null, DateTime? previsaoI = null, DateTime? previsaoF = null, DateTime? validadeI = null, DateTime? validadeF = null
            , Pessoa cliente = null, GrupoPessoa grupoPessoa = null, Produto produto = null, Pessoa comissionado = null, StatusOrcamento? statusOrcamento = null, Indicacao indicacao = null,
            Obra obra = null, CargaBusca carga = CargaBusca.Grade)
        {
            List<Venda> vendas = _IVendaAdo.Listar(empresa, tipo, status, datai, dataf, previsaoI, previsaoF, validadeI, validadeF, cliente, grupoPessoa, produto, comissionado, statusOrcamento,indicacao, obra, carga);
            // For Completa, each venda gets the same loads as Carregar but lighter: Cliente at
            // Simples, Itens at Grade, and no ClienteEndereco or Obra. This means several extra
            // DAL calls per venda in the list.
            if (carga == CargaBusca.Completa)
            {
                foreach (var venda in vendas)
                {
                    venda.Cliente = new PessoaDal(_Conexao).Carregar(venda.Cliente.Id, CargaBusca.Simples);
                    venda.Autorizado = venda.Autorizado?.Id > 0 ? new PessoaAutorizadoDal(_Conexao).Carregar(venda.Autorizado.Id) : null;
                    venda.FormaCobranca = new FormaCobrancaDal(_Conexao).Carregar(venda.FormaCobranca.Id);
                    venda.CondicaoPagamento = new CondicaoPagamentoDal(_Conexao).Carregar(venda.CondicaoPagamento.Id);
                    venda.Faturas = new VendaFaturaDal(_Conexao).Listar(venda, null, CargaBusca.Grade);
                    venda.Itens = new VendaItemDal(_Conexao).Listar(null,venda,null,null, null, null, null, null, null, null, null, null, null, CargaBusca.Grade).OrderBy(i => i.Id).ToList();
                    venda.Comissionados = new VendaComissionadosDal(_Conexao).Listar(venda, CargaBusca.Grade);
                }
            }
            return vendas;
        }
        /// <summary>
        /// Passes straight to the ADO, which decides which venda counts as the last one for the
        /// comissionado; UltimaCliente does the same for a cliente.
        /// </summary>
        public Venda Ultima(Pessoa comissionado)
        {
            return _IVendaAdo.Ultima(comissionado);
        }
        public Venda UltimaCliente(Pessoa cliente)
        {
            return _IVendaAdo.UltimaCliente(cliente);
        }
        public void AtualizarIsFiscal(long id, bool isfiscal)
        {
            _IVendaAdo.AtualizarIsFiscal(id,isfiscal);
        }
    }
}
