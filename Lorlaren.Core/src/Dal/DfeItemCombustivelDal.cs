/*
 * Keeps the fuel data of a DFe item, such as the ANP and CODIF codes, gas percentages, CIDE values
 * and encerrante readings. A PostgreSQL Ado is chosen at construction, and audit Log entries go
 * through LogDal unless DesativarLogs is set. A Commit is made only while InTransaction holds.
 * Salvar reads the previous record before calling StartTransaction, whereas Excluir reads it
 * after. Carregar is a pass-through that DfeItemDal uses when it builds a complete item.
 */
using Lorlaren.Core.Model;
using System;

namespace Lorlaren.Core.Dal
{
    public sealed class DfeItemCombustivelDal : ClasseDal
    {
        /// <summary>
        /// Constante que indica o nome da tabela de origem
        /// </summary>
        public const string TabelaOrigem = "DFe Item Combustivel";

        #region Propriedades privadas
        //*** Camada de Acesso a Dados ***
        private Lorlaren.Core.Dal.Ado.IDfeItemCombustivelAdo _IDfeItemCombustivelAdo;

        #endregion

        /// <summary>
        /// Construtor padrão
        /// </summary>
        public DfeItemCombustivelDal(Conexao conexao) : base(conexao)
        {
            // Only AdoPostgreSQL is handled; any other database model throws
            // NotImplementedException from the constructor.
            switch (_Conexao.Configuracao.ModeloDatabase)
            {
                case ModeloDatabase.AdoPostgreSQL:
                    _IDfeItemCombustivelAdo = new Lorlaren.Core.Dal.Ado.Postgresql.DfeItemCombustivelAdoPg(_Conexao);
                    break;

                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Método para salvar os dados dfe item combustivel
        /// </summary>
        public void Salvar(DfeItemCombustivel combustivel)
        {
            //*** Auditoria ***
            DfeItemCombustivel antes = null;
            // The previous record is read only when the item Id is positive and logging is on, and
            // this read runs before StartTransaction is called. An Id of 0 or a null result leaves
            // antes null, which later selects Inclusao.
            if (combustivel.DfeItem.Id > 0 && !_Conexao.DesativarLogs)
            {
                antes = _IDfeItemCombustivelAdo.Carregar(combustivel.DfeItem);
            }
            //*** 
            _Conexao.StartTransaction();
            // The save happens after StartTransaction. The Log below goes through a LogDal on the
            // same Conexao, so the data and its audit entry are both written before the single
            // Commit at the end.
            _IDfeItemCombustivelAdo.Salvar(combustivel);
            //*** Auditoria ***            
            if (!_Conexao.DesativarLogs)
            {
                string descricao = string.Empty;
                // With no prior record, the description lists only the new values. Otherwise it
                // holds the old values under [Antes] and the new ones under [Depdepois], and
                // Operacao becomes Alteracao.
                if (antes == null)
                {
                    descricao = string.Format("Inseriu o combustivel no item da DFe Id: {0}{1}{2}",
                    combustivel.DfeItem.Id, Environment.NewLine, LogString(combustivel));
                }
                else
                {
                    descricao = string.Format("Alterou o combustivel no item da DFe Id: {0}{1}", antes.DfeItem.Id, Environment.NewLine)
                        + "[Antes]" + Environment.NewLine + LogString(antes) + Environment.NewLine + "[Depois]" + Environment.NewLine + LogString(combustivel);
                }
                Log log = new Log()
                {
                    Origem = TabelaOrigem,
                    Operacao = (antes != null ? TipoOperacaoLog.Alteracao : TipoOperacaoLog.Inclusao),
                    Codigo = combustivel.DfeItem.Id,
                    Descricao = descricao
                };
                // A new LogDal is created on each call using the shared Conexao; Codigo carries
                // the DfeItem Id so the entry can be matched to the item.
                new LogDal(_Conexao).Salvar(log);
            }
            //*** 
            if (InTransaction)
            {
                _Conexao.Commit();
            }
        }

        /// <summary>
        /// Método para excluir os dados combustivel
        /// </summary>
        public void Excluir(DfeItem item)
        {
            _Conexao.StartTransaction();
            //*** Auditoria ***
            if (!_Conexao.DesativarLogs)
            {
                // The record is read before the Ado delete so the removed values can still be
                // logged. If nothing is stored for the item, the log is skipped and the delete
                // still runs.
                DfeItemCombustivel entidade = _IDfeItemCombustivelAdo.Carregar(item);
                if (entidade != null)
                {
                    Log log = new Log()
                    {
                        Origem = TabelaOrigem,
                        Operacao = TipoOperacaoLog.Exclusao,
                        Codigo = entidade.DfeItem.Id,
                        Descricao = string.Format("Excluiu o combustivel no item da DFe Id: {0})", entidade.DfeItem.Id) + "[Antes]" +
                        Environment.NewLine + LogString(entidade)
                    };
                    new LogDal(_Conexao).Salvar(log);
                }
            }
            //***
            _IDfeItemCombustivelAdo.Excluir(item);
            if (InTransaction)
            {
                _Conexao.Commit();
            }
        }

        /// <summary>
        /// Método para recarregar os dados dfe item combustivel
        /// </summary>
        /// <param name="item">Item do dfe cujo combustivel será carregado</param>
        /// <returns>Retorna uma entidade do item</returns>
        public DfeItemCombustivel Carregar(DfeItem item)
        {
            return _IDfeItemCombustivelAdo.Carregar(item);
        }

        /// <summary>
        /// Gera uma string com os dados do combustivel
        /// </summary>
        private string LogString(DfeItemCombustivel combustivel)
        {
            // ValorPartida uses C2, currency with two decimals, and QuantidadeTemperaturaAmbiente
            // uses N4, four decimals with group separators; both follow the current culture, and
            // the remaining fields use their default ToString.
            return string.Format("Código ANP: {0} Descrição ANP: {1} Percentual GLP: {2}", combustivel.CodigoAnp, combustivel.DescricaoAnp, combustivel.PercentualGlp)
                + string.Format("Percentual Gás Natural Para GLP: {0} Percentual Gás Natural Nacional: {1}", combustivel.PercentualGasNaturalParaGlp, combustivel.PercentualGasNaturalNacional)
                + string.Format("Percentual Gás Natural Importado: {0} Valor Partida: {1:C2}", combustivel.PercentualGasNaturalImportado, combustivel.ValorPartida)
                + string.Format("Código CODIF: {0} Quantidade Temperatura Ambienta: {1:N4}", combustivel.CodigoCodif, combustivel.QuantidadeTemperaturaAmbiente)
                + string.Format("UF Consumo: {0} Cide Base Cálculo: {1} Cide Aliquota: {2}", combustivel.UfConsumo, combustivel.CideBaseCalculo, combustivel.CideAliquota)
                + string.Format("Cida Valor: {0} Encerrante Número Bico: {1} Encerrante Número Bomba: {2}", combustivel.CideValor, combustivel.EncerranteNumeroBico, combustivel.EncerranteNumeroBomba)
                + string.Format("Encerrante Número Tanque: {0} Encerrante Valor Inicio: {1} Encerrante Valor Fim: {2}", combustivel.EncerranteNumeroTanque, combustivel.EncerranteValorInicio, combustivel.EncerranteValorFim);
        }
    }
}
