/*
 * Manages the items of a DFe. Salvar, Excluir and SalvarAjusteEmissao write the item through a
 * PostgreSQL Ado. Carregar and Listar can assemble a full item from many child Dals covering
 * taxes, tracking, import and export, fuel, vehicle, medicine, weapon, purchase, order fulfilment
 * and stock data. Saves and deletes run StartTransaction, the Ado call, an audit Log unless
 * DesativarLogs is set, and a Commit when InTransaction holds. The Log is keyed by the DFe Id in
 * Codigo and the item Id in Codigo2, and every child Dal is built on the same Conexao.
 */
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using System;
using System.Collections.Generic;

namespace Lorlaren.Core.Dal
{
    public sealed class DfeItemDal : ClasseDal
    {
        /// <summary>
        /// Constante que indica o nome da tabela de origem
        /// </summary>
        public const string TabelaOrigem = "Dfe Item";

        #region Propriedades privadas
        //*** Camada de Acesso a Dados ***
        private Lorlaren.Core.Dal.Ado.IDfeItemAdo _IDfeItemAdo;
        
        #endregion

        /// <summary>
        /// Construtor padrão
        /// </summary>
        public DfeItemDal(Conexao conexao) : base(conexao)
        {
            // Only AdoPostgreSQL is handled; any other ModeloDatabase throws
            // NotImplementedException from the constructor.
            switch (_Conexao.Configuracao.ModeloDatabase)
            {
                case ModeloDatabase.AdoPostgreSQL:
                    _IDfeItemAdo = new Lorlaren.Core.Dal.Ado.Postgresql.DfeItemAdoPg(_Conexao);
                    break;

                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Método para salvar os dados dfe item
        /// </summary>
        public void Salvar(Lorlaren.Core.Model.DfeItem item)
        {
            _Conexao.StartTransaction();
            //*** Auditoria ***
            DfeItem antes = null;
            // An Id of 0 marks a new item, so no before-state is loaded and the save is logged as
            // Inclusao. A positive Id whose lookup returns null is logged the same way.
            if (item.Id > 0 && !_Conexao.DesativarLogs)
            {
                antes = _IDfeItemAdo.Carregar(item.Id);               
            }
            //*** 
            _IDfeItemAdo.Salvar(item);
            //*** Auditoria ***            
            if (!_Conexao.DesativarLogs)
            {
                // descricao is built after the Ado save, so the Inseriu text and LogString read
                // the item as it stands after that call.
                string descricao;
                if (antes == null)
                {
                    descricao = string.Format("Inseriu o item Id: {0}{1}{2}",													 
                    item.Id, Environment.NewLine, LogString(item));
                }
                else
                {
                    descricao = string.Format("Alterou o item Id: {0}{1}", antes.Id, Environment.NewLine)
                        + "[Antes]" + Environment.NewLine + LogString(antes) + "[Depois]" + Environment.NewLine + LogString(item);
                }
                // Codigo takes item.Dfe.Id and Codigo2 takes item.Id. With logging on, the item's
                // Dfe and Produto must therefore be set before saving, since both are dereferenced
                // here and in LogString.
                Log log = new Log()
                {
                    Origem = TabelaOrigem,
                    Operacao = (antes != null ? TipoOperacaoLog.Alteracao : TipoOperacaoLog.Inclusao),                    
                    Codigo = item.Dfe.Id,
                    Codigo2 = item.Id,
                    Descricao = descricao
                };
                new LogDal(_Conexao).Salvar(log);
            }
            //*** 
            if (InTransaction)
            {
                _Conexao.Commit();
            }
        }

        /// <summary>
        /// Método para salvar ajustes da emissao propria no item
        /// </summary>
        public void SalvarAjusteEmissao(DfeItem item)
        {
            // Calls the Ado directly, with no StartTransaction, Commit or audit Log of its own.
            _IDfeItemAdo.SalvarAjusteEmissao(item);
        }

        /// <summary>
        /// Método para excluir os itens
        /// </summary>
        public void Excluir(long id)
        {
            _Conexao.StartTransaction();
            //*** Auditoria ***
            if (!_Conexao.DesativarLogs)
            {
                // The item is loaded before deletion so its values and its Dfe Id can still be
                // logged. If it no longer exists, the log is skipped and the Ado delete runs
                // anyway.
                DfeItem antes = _IDfeItemAdo.Carregar(id);
                if (antes != null)
                {
                    Log log = new Log()
                    {
                        Origem = TabelaOrigem,
                        Operacao = TipoOperacaoLog.Exclusao,
                        Codigo = antes.Dfe.Id,
                        Codigo2 = antes.Id,
                        Descricao = string.Format("Excluiu o item Id: {0}{1}[Antes]{2}", antes.Id, Environment.NewLine, LogString(antes))
                    };
                    new LogDal(_Conexao).Salvar(log);
                }
            }
            //***
            _IDfeItemAdo.Excluir(id);
            if (InTransaction)
            {
                _Conexao.Commit();
            }
        }

        /// <summary>
        /// Método para carregar o item da última compra do produto
        /// </summary>
        public DfeItem UltimaCompra(Produto produto)
        {
            // DadosCompra is loaded with Simples, so its UnidadeMedida is not reloaded. A null
            // from the Ado is returned as is.
            DfeItem item = _IDfeItemAdo.UltimaCompra(produto);
            if (item != null)
            {
                item.DadosCompra = new DfeItemCompraDal(_Conexao).Carregar(item, CargaBusca.Simples);
            }
            return item;
        }

        /// <summary>
        /// Método para recarregar os itens
        /// </summary>
        public DfeItem Carregar(long id, CargaBusca carga = CargaBusca.Completa, bool carregarDfe = false)
        {
            // Any carga other than Completa returns the Ado row without children. With Completa,
            // the Dfe is replaced only when carregarDfe is true; otherwise item.Dfe stays as the
            // Ado set it.
            DfeItem item = _IDfeItemAdo.Carregar(id);
            if (item != null && carga == CargaBusca.Completa)
            {
				if (carregarDfe)
					item.Dfe = new DfeDal(_Conexao).Carregar(item.Dfe.Id, CargaBusca.Simples);

				// Produto is reloaded Simples from the Id on the Ado row. Each tax and detail
				// field below is then filled by a new Dal on the same Conexao, with this item
				// passed as the key.
				item.Produto = new ProdutoDal(_Conexao).Carregar(item.Produto.Id, CargaBusca.Simples);
                item.Icms = new DfeItemIcmsDal(_Conexao).Carregar(item);
                item.Ipi = new DfeItemIpiDal(_Conexao).Carregar(item);
                item.Pis = new DfeItemPisDal(_Conexao).Carregar(item);
                item.Cofins = new DfeItemCofinsDal(_Conexao).Carregar(item);
                item.IbsCbs = new DfeItemIbsCbsDal(_Conexao).Carregar(item);
                item.IcmsUfDestino = new DfeItemIcmsUfDestDal(_Conexao).Carregar(item);
                item.ImpostoDevolvido = new DfeItemImpostoDevolDal(_Conexao).Carregar(item);
                item.Issqn = new DfeItemIssqnDal(_Conexao).Carregar(item);
                item.Ii = new DfeItemIiDal(_Conexao).Carregar(item);
                item.PisSt = new DfeItemPisStDal(_Conexao).Carregar(item);
                item.CofinsSt = new DfeItemCofinsStDal(_Conexao).Carregar(item);
                item.Rastro = new DfeItemRastroDal(_Conexao).Listar(item);
                item.DadosImportacao = new DfeItemImportacaoDal(_Conexao).Listar(item);
                item.DadosExportacao = new DfeItemExportacaoDal(_Conexao).Listar(item);
                item.DadosCombustivel = new DfeItemCombustivelDal(_Conexao).Carregar(item);
                item.DadosVeiculoNovo = new DfeItemVeiculoNovoDal(_Conexao).Carregar(item);
                item.DadosMedicamento = new DfeItemMedicamentoDal(_Conexao).Listar(item);
                item.DadosArmamento = new DfeItemArmamentoDal(_Conexao).Listar(item);
                // DadosCompra is loaded Simples here, so its UnidadeMedida is not resolved,
                // whereas Listar asks for Completa.
                item.DadosCompra = new DfeItemCompraDal(_Conexao).Carregar(item, CargaBusca.Simples);
                // Passing the item as dfeitem makes DfeItemCompraAtendimentoDal.Listar attach this
                // same instance to each row instead of reloading it. Each order item is still
                // loaded Completa.
                item.DadosAtendimentos = new DfeItemCompraAtendimentoDal(_Conexao).Listar(item, null, null, null, CargaBusca.Completa);
                item.Estoques = new DfeItemEstoqueDal(_Conexao).Listar(item, CargaBusca.Grade);
            }
            return item;
        }

        /// <summary>
        /// Método que lista os itens do dfe
        /// </summary>
        public List<DfeItem> Listar(Dfe dfe = null, bool? isEmissaoPropria = null, Produto produto = null, bool dadosnota = false, CargaBusca carga = CargaBusca.Grade)
        {
            // carga is passed to the Ado as well as deciding the loading below; anything but
            // Completa returns the rows as the Ado built them.
            List<DfeItem> lista = _IDfeItemAdo.Listar(dfe, isEmissaoPropria, produto, dadosnota, carga);
            if (carga == CargaBusca.Completa)
            {
                foreach (DfeItem item in lista)
                {
                    // A supplied dfe is shared by every item. Without one, each item's Dfe is
                    // fetched Simples, once per item, even when several items belong to the same
                    // Dfe.
                    item.Dfe = dfe ?? new DfeDal(_Conexao).Carregar(item.Dfe.Id, CargaBusca.Simples);
                    item.Produto = new ProdutoDal(_Conexao).Carregar(item.Produto.Id, CargaBusca.Simples);
                    item.Icms = new DfeItemIcmsDal(_Conexao).Carregar(item);
                    item.Ipi = new DfeItemIpiDal(_Conexao).Carregar(item);
                    item.Pis = new DfeItemPisDal(_Conexao).Carregar(item);
                    item.Cofins = new DfeItemCofinsDal(_Conexao).Carregar(item);
                    item.IbsCbs = new DfeItemIbsCbsDal(_Conexao).Carregar(item);
                    item.IcmsUfDestino = new DfeItemIcmsUfDestDal(_Conexao).Carregar(item);
                    item.ImpostoDevolvido = new DfeItemImpostoDevolDal(_Conexao).Carregar(item);
                    item.Issqn = new DfeItemIssqnDal(_Conexao).Carregar(item);
                    item.Ii = new DfeItemIiDal(_Conexao).Carregar(item);
                    item.PisSt = new DfeItemPisStDal(_Conexao).Carregar(item);
                    item.CofinsSt = new DfeItemCofinsStDal(_Conexao).Carregar(item);
                    item.Rastro = new DfeItemRastroDal(_Conexao).Listar(item);
                    item.DadosImportacao = new DfeItemImportacaoDal(_Conexao).Listar(item);
                    item.DadosExportacao = new DfeItemExportacaoDal(_Conexao).Listar(item);
                    item.DadosCombustivel = new DfeItemCombustivelDal(_Conexao).Carregar(item);
                    item.DadosVeiculoNovo = new DfeItemVeiculoNovoDal(_Conexao).Carregar(item);
                    item.DadosMedicamento = new DfeItemMedicamentoDal(_Conexao).Listar(item);
                    item.DadosArmamento = new DfeItemArmamentoDal(_Conexao).Listar(item);
                    // Unlike Carregar, the purchase data is loaded Completa here, so its
                    // UnidadeMedida is resolved as well.
                    item.DadosCompra = new DfeItemCompraDal(_Conexao).Carregar(item, CargaBusca.Completa);
                    item.DadosAtendimentos = new DfeItemCompraAtendimentoDal(_Conexao).Listar(item, null, null, null, CargaBusca.Completa);
					item.Estoques = new DfeItemEstoqueDal(_Conexao).Listar(item, CargaBusca.Grade);
				}
            }
            return lista;
        }
		
        /// <summary>
        /// Método para gerar string que serve de métrica para log
        /// </summary>
        private string LogString(DfeItem item)
        {			
            // N0 groups thousands without decimals, C2 and C4 show currency with two or four
            // decimals, and booleans appear as Sim or Não. For example, Quantidade 3 prints as
            // 3.0000 under en-US. CnpjFabricante passes through Funcoes.FormatoCpfCnpj and
            // ProdutoEspecifico through Funcoes.GetEnumDescription. Dfe and Produto are
            // dereferenced, so both must be non-null.
            return string.Format("Id: {0:N0} Dfe: {1:N0} Auto-Calc Impostos: {2} Num. Item: {3:N0}{4}", item.Id, item.Dfe.Id, (item.AutoCalcularImpostos ? "Sim" : "Não"), item.NumeroItem, Environment.NewLine)
                + string.Format("Produto: {0:N0} Decrição: {1}{2}", item.Produto.Id, item.ProdutoDescricao, Environment.NewLine)
                + "Adicionais: " + item.ProdutoAdicionais + Environment.NewLine
                + string.Format("CEan: {0} Ncm: {1} Cest: {2} Unidade Medida: {3} Cfop: {4} Quantidade: {5:N4} ", item.CEan, item.Ncm, item.Cest, item.UnidadeMedida, item.Cfop, item.Quantidade)
                + string.Format("Valor Unitário: {0:C4} Frete: {1:C2} Seguro: {2:C2} Desconto: {3:C2} Outras Despesas: {4:C2}{5}", item.ValorUnitario, item.FreteValor, item.SeguroValor, item.DescontoValor, item.OutrasDespesasValor, Environment.NewLine)
                + string.Format("Total Simples:{0:C2} Total Sem Imposto:{1:C2} Total:{2:C2} Tributos: {3:C2}{4}", item.TotalSimples, item.TotalSemImposto, item.Total, item.TributosValor, Environment.NewLine)
                + "Compra Ped. Núm.: " + item.CompraPedidoNumero + " Compra Ped. Item: " + item.CompraPedidoItem + " Ind. Escala: " + (item.IndicadorEscala ? "Sim" : "Não") + " CNPJ Fabricante: " + Lorlaren.Tools.Funcoes.FormatoCpfCnpj(item.CnpjFabricante) + " Codigo Beneficio: " + item.CodigoBeneficio + " ExTIPI: " + item.ExTIpi + Environment.NewLine
                + "NVEs: " + item.NveProxy + " Num. NFCI: " + item.NumeroFci + " Prod. Específico: " + Funcoes.GetEnumDescription(item.ProdutoEspecifico) + " Recopi: " + item.Recopi;
        }
    }
}
