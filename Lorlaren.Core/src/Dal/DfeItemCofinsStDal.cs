/*
 * Saves, deletes and loads the COFINS ST data tied to one DFe item, handing storage to a
 * database-specific Ado chosen in the constructor. Unless _Conexao.DesativarLogs is set, it writes
 * an audit Log around each change. Salvar and Excluir call StartTransaction first and Commit only
 * when InTransaction is true. The audit entry goes through a LogDal built on the same Conexao.
 * Each record is keyed by its DfeItem, so the DfeItem Id also serves as the Log Codigo.
 */
using Lorlaren.Core.Model;
using System;

namespace Lorlaren.Core.Dal
{
    public sealed class DfeItemCofinsStDal : ClasseDal
    {
        /// <summary>
        /// Constante que indica o nome da tabela de origem
        /// </summary>
        public const string TabelaOrigem = "DFe Item Cofins St";

        #region Propriedades privadas
        //*** Camada de Acesso a Dados ***
        private Lorlaren.Core.Dal.Ado.IDfeItemCofinsStAdo _IDfeItemCofinsStAdo;

        #endregion

        /// <summary>
        /// Construtor padrão
        /// </summary>
        public DfeItemCofinsStDal(Conexao conexao) : base(conexao)
        {
            // Only AdoPostgreSQL has an implementation; any other ModeloDatabase throws
            // NotImplementedException here, so no instance can be built for it.
            switch (_Conexao.Configuracao.ModeloDatabase)
            {
                case ModeloDatabase.AdoPostgreSQL:
                    _IDfeItemCofinsStAdo = new Lorlaren.Core.Dal.Ado.Postgresql.DfeItemCofinsStAdoPg(_Conexao);
                    break;

                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Método para salvar os dados dfe item cofins st
        /// </summary>
        public void Salvar(DfeItemCofinsSt cofinsst)
        {
            _Conexao.StartTransaction();
            //*** Auditoria ***
            DfeItemCofinsSt antes = null;
            // The prior state is looked up only for an item with a positive Id. With Id 0, antes
            // stays null and the save below is logged as an Inclusao, which is also what happens
            // when the lookup returns null.
            if (cofinsst.DfeItem.Id > 0 && !_Conexao.DesativarLogs)
            {
                antes = _IDfeItemCofinsStAdo.Carregar(cofinsst.DfeItem);
            }
            //*** 
            _IDfeItemCofinsStAdo.Salvar(cofinsst);
            //*** Auditoria ***            
            if (!_Conexao.DesativarLogs)
            {
                string descricao = string.Empty;
                // antes decides both the wording and the Operacao. Null gives "Inseriu" with only
                // the new values; otherwise "Alterou" is used with an [Antes] and a [Depois]
                // block, each built by LogString.
                if (antes == null)
                {
                    descricao = string.Format("Inseriu o st do cofins do item do DFe Id: {0}.{1}{2}",
                    cofinsst.DfeItem.Id, Environment.NewLine, LogString(cofinsst));
                }
                else
                {
                    descricao = string.Format("Alterou o st do cofins do item do DFe Id: {0}.{1}", antes.DfeItem.Id, Environment.NewLine)
                        + "[Antes]" + Environment.NewLine + LogString(antes) + Environment.NewLine + "[Depois]" + Environment.NewLine + LogString(cofinsst);
                }
                Log log = new Log()
                {
                    Origem = TabelaOrigem,
                    Operacao = (antes != null ? TipoOperacaoLog.Alteracao : TipoOperacaoLog.Inclusao),
                    Codigo = cofinsst.DfeItem.Id,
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
        /// Método para excluir os dados cofins st
        /// </summary>
        public void Excluir(DfeItem item)
        {
            _Conexao.StartTransaction();
            //*** Auditoria ***
            if (!_Conexao.DesativarLogs)
            {
                // The current row is read before the Ado delete so its values can still be
                // captured for the [Antes] block. When no row exists, no log entry is written, but
                // the delete still runs.
                DfeItemCofinsSt entidade = _IDfeItemCofinsStAdo.Carregar(item);
                if (entidade != null)
                {
                    Log log = new Log()
                    {
                        Origem = TabelaOrigem,
                        Operacao = TipoOperacaoLog.Exclusao,
                        Codigo = entidade.DfeItem.Id,
                        Descricao = string.Format("Excluiu o st do cofins do item do DFe Id: {0})", entidade.DfeItem.Id) + "[Antes]" +
                        Environment.NewLine + LogString(entidade)
                    };
                    new LogDal(_Conexao).Salvar(log);
                }
            }
            //***
            _IDfeItemCofinsStAdo.Excluir(item);
            if (InTransaction)
            {
                _Conexao.Commit();
            }
        }

        /// <summary>
        /// Método para recarregar os dados dfe item cofins st
        /// </summary>
        /// <param name="item">Item do dfe cujo cofins st será carregado</param>
        /// <returns>Retorna uma entidade do item</returns>
        public DfeItemCofinsSt Carregar(DfeItem item)
        {
            // Passes straight through to the Ado with no extra loading; DfeItemDal.Carregar and
            // Listar call it to fill the item's CofinsSt.
            return _IDfeItemCofinsStAdo.Carregar(item);
        }

        /// <summary>
        /// Gera uma string com os dados do cofins
        /// </summary>
        private string LogString(DfeItemCofinsSt cofinsst)
        {
            // C4 and C2 format QuantidadeVendida and Valor as currency with four and two decimals
            // under the current culture; the other fields use their default ToString.
            return string.Format("Base Calculo: {0} Aliquota: {1} Quantidade Vendida: {2:C4}", cofinsst.BaseCalculo, cofinsst.Aliquota, cofinsst.QuantidadeVendida)
                + string.Format("Aliquota em Reais: {0} Valor: {1:C2}", cofinsst.AliquotaEmReais, cofinsst.Valor);
        }
    }
}
