/*
 * Saves and lists the corantes of a SherwinWilliamsFormula through an ADO implementation chosen
 * from the connection's database model, with no transaction or log. Listar returns the ADO rows.
 * For CargaBusca.Completa it also replaces each Corante with a product loaded by ProdutoDal with
 * CargaBusca.Simples, and SherwinWilliamsFormulaDal calls it this way when it loads formulas.
 */
using System;
using System.Collections.Generic;
using Lorlaren.Core.Dal.Ado;
using Lorlaren.Core.Dal.Ado.Postgresql;
using Lorlaren.Core.Model;

namespace Lorlaren.Core.Dal
{
    public sealed class SherwinWilliamsFormulaCoranteDal : ClasseDal
    {
        #region Propriedades

        private ISherwinWilliamsFormulaCoranteAdo _ISherwinWilliamsFormulaCoranteAdo = null;

        #endregion Propriedades

        #region Construtor


        public SherwinWilliamsFormulaCoranteDal(Conexao conexao) : base(conexao)
        {
            switch (_Conexao.Configuracao.ModeloDatabase)
            {
                case ModeloDatabase.AdoPostgreSQL:
                    _ISherwinWilliamsFormulaCoranteAdo = new SherwinWilliamsFormulaCoranteAdoPg(_Conexao);
                    break;
                default: throw new NotImplementedException();
            }
        }

        #endregion Construtor

        #region Métodos

        public void Salvar(SherwinWilliamsFormulaCorante corante)
        {
            _ISherwinWilliamsFormulaCoranteAdo.Salvar(corante);
        }

        /// <summary>
        /// carga has no default here. Any value other than Completa returns Corante as the ADO
        /// built it. Under Completa each Corante must be non-null, since its Id is read.
        /// </summary>
        public List<SherwinWilliamsFormulaCorante> Listar(SherwinWilliamsFormula formula, CargaBusca carga)
        {
            List < SherwinWilliamsFormulaCorante> corantes = _ISherwinWilliamsFormulaCoranteAdo.Listar(formula);
            if(carga == CargaBusca.Completa)
            {
                foreach (var corante in corantes)
                {
                    corante.Corante = new ProdutoDal(_Conexao).Carregar(corante.Corante.Id, CargaBusca.Simples);
                }
            }
            return corantes;
        }

        #endregion Métodos
    }
}
