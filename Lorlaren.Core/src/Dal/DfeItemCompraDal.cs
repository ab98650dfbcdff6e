/*
 * Stores the purchase-side data of a DFe item, a unit of measure and a conversion factor, keyed by
 * its DfeItem. Salvar and Excluir call StartTransaction, then the Ado, then write an audit Log
 * through LogDal unless DesativarLogs is set, and Commit when InTransaction holds. Carregar can
 * also load the UnidadeMedida. DfeItemDal requests the Simples load for Carregar and UltimaCompra,
 * and the Completa load in Listar.
 */
using Lorlaren.Core.Model;
using System;

namespace Lorlaren.Core.Dal
{
    public sealed class DfeItemCompraDal : ClasseDal
    {
        /// <summary>
        /// Constante que indica o nome da tabela de origem
        /// </summary>
        public const string TabelaOrigem = "Dfe Item - Dados da Compra";

        #region Propriedades privadas
        //*** Camada de Acesso a Dados ***
        private readonly Lorlaren.Core.Dal.Ado.IDfeItemCompraAdo _IDfeItemCompraAdo;

        #endregion

        /// <summary>
        /// Construtor padrão
        /// </summary>
        public DfeItemCompraDal(Conexao conexao) : base(conexao)
        {
            // Only AdoPostgreSQL maps to an Ado, and other database models throw
            // NotImplementedException. Because the field is readonly, the choice made here is
            // fixed for the object's lifetime.
            switch (_Conexao.Configuracao.ModeloDatabase)
            {
                case ModeloDatabase.AdoPostgreSQL:
                    _IDfeItemCompraAdo = new Lorlaren.Core.Dal.Ado.Postgresql.DfeItemCompraAdoPg(_Conexao);
                    break;

                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Método para salvar os dados dfe item compra
        /// </summary>
        public void Salvar(Lorlaren.Core.Model.DfeItemCompra compra)
        {
            _Conexao.StartTransaction();
            //*** Auditoria ***
            DfeItemCompra antes = null;
            // There is no Id check here: with logging on, the lookup runs for every save. A null
            // result selects Inclusao, with only the new values in the description.
            if (!_Conexao.DesativarLogs)
            {
                antes = _IDfeItemCompraAdo.Carregar(compra.DfeItem);
            }
            //*** 
            _IDfeItemCompraAdo.Salvar(compra);
            //*** Auditoria ***            
            if (!_Conexao.DesativarLogs)
            {
                string descricao = string.Empty;
                if (antes == null)
                {
                    descricao = string.Format("Inseriu os dados da compra para o item Id: {0}{1}{2}",
                    compra.DfeItem.Id, Environment.NewLine, LogString(compra));
                }
                else
                {
                    descricao = string.Format("Alterou os dados da compra do item Id: {0}{1}", antes.DfeItem.Id, Environment.NewLine)
                        + "[Antes]" + Environment.NewLine + LogString(antes) + "[Depois]" + Environment.NewLine + LogString(compra);
                }
                Log log = new Log()
                {
                    Origem = TabelaOrigem,
                    Operacao = (antes != null ? TipoOperacaoLog.Alteracao : TipoOperacaoLog.Inclusao),
                    Codigo = compra.DfeItem.Id,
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
        /// Método para excluir os dados do item compra
        /// </summary>
        public void Excluir(DfeItem item)
        {
            _Conexao.StartTransaction();
            //*** Auditoria ***
            if (!_Conexao.DesativarLogs)
            {
                // The record is read before the delete to capture the [Antes] values; when nothing
                // is stored, the delete runs without a log entry.
                DfeItemCompra antes = _IDfeItemCompraAdo.Carregar(item);
                if (antes != null)
                {
                    Log log = new Log()
                    {
                        Origem = TabelaOrigem,
                        Operacao = TipoOperacaoLog.Exclusao,
                        Codigo = antes.DfeItem.Id,
                        Descricao = string.Format("Excluiu os dados da compra do item Id: {0}{1}[Antes]{2}", antes.DfeItem.Id, Environment.NewLine, LogString(antes))
                    };
                    new LogDal(_Conexao).Salvar(log);
                }
            }
            //***
            _IDfeItemCompraAdo.Excluir(item);
            if (InTransaction)
            {
                _Conexao.Commit();
            }
        }
        
        /// <summary>
        /// Método para recarregar os dados do item compra
        /// </summary>
        public DfeItemCompra Carregar(DfeItem item, CargaBusca carga = CargaBusca.Grade)
        {
            // The default carga is Grade, which, like Simples, leaves UnidadeMedida as the Ado set
            // it. Only Completa replaces it through UnidadeMedidaDal using its Id. Whenever a
            // record is found, the caller's item is attached to it.
            DfeItemCompra compra = _IDfeItemCompraAdo.Carregar(item);
            if (compra != null)
            {
                compra.DfeItem = item;
                if (carga == CargaBusca.Completa)
                {
                    compra.UnidadeMedida = new UnidadeMedidaDal(_Conexao).Carregar(compra.UnidadeMedida.Id);
                }
            }
            return compra;
        }

        /// <summary>
        /// Gera uma string com os dados da compra
        /// </summary>
        private string LogString(DfeItemCompra compra)
        {
            // N6 prints Conversao with six decimals, so 12 appears as 12.000000, with the
            // separator set by the culture.
            return string.Format("DfeItem: {0} Unid. Medida: {1} Conversão: {2:N6}", compra.DfeItem.Id, compra.UnidadeMedida.Id, compra.Conversao);
        }
    }
}
