/*
 * Saves and loads formulas (SherwinWilliamsFormula) through an ADO implementation chosen from the
 * connection's database model, with no transaction or log around the calls. A formula is found by
 * id or by base product plus codcor, or listed by base. With CargaBusca.Completa the loaders fill
 * Base and the corante list. The list comes from SherwinWilliamsFormulaCoranteDal with Completa,
 * so each corante's product is loaded as well.
 */
using System;
using System.Collections.Generic;
using Lorlaren.Core.Dal.Ado;
using Lorlaren.Core.Dal.Ado.Postgresql;
using Lorlaren.Core.Model;

namespace Lorlaren.Core.Dal
{
    public sealed class SherwinWilliamsFormulaDal : ClasseDal
    {
        #region Propriedades

        private ISherwinWilliamsFormulaAdo _ISherwinWilliamsFormulaAdo = null;

        #endregion Propriedades

        #region Construtor


        public SherwinWilliamsFormulaDal(Conexao conexao) : base(conexao)
        {
            switch (_Conexao.Configuracao.ModeloDatabase)
            {
                case ModeloDatabase.AdoPostgreSQL:
                    _ISherwinWilliamsFormulaAdo = new SherwinWilliamsFormulaAdoPg(_Conexao);
                    break;
                default: throw new NotImplementedException();
            }
        }

        #endregion Construtor

        #region Métodos

        public void Salvar(SherwinWilliamsFormula formula)
        {
            _ISherwinWilliamsFormulaAdo.Salvar(formula);
        }

        /// <summary>
        /// Returns null when no row matches. Completa reloads Base as a Simples product and lists
        /// the corantes with Completa; any other carga returns the ADO object unchanged.
        /// </summary>
        public SherwinWilliamsFormula Carregar(long id, CargaBusca carga = CargaBusca.Completa)
        {
            SherwinWilliamsFormula formula = _ISherwinWilliamsFormulaAdo.Carregar(id);
            if((formula != null) && (carga == CargaBusca.Completa))
            {
                formula.Base = new ProdutoDal(_Conexao).Carregar(formula.Base.Id, CargaBusca.Simples);
                formula.Corantes = new SherwinWilliamsFormulaCoranteDal(_Conexao).Listar(formula, CargaBusca.Completa);
            }
            return formula;
        }

        /// <summary>
        /// Applies the same enrichment as the id overload, but finds the formula by the base
        /// product and the codcor value.
        /// </summary>
        public SherwinWilliamsFormula Carregar(Produto _base, string codcor, CargaBusca carga = CargaBusca.Completa)
        {
            SherwinWilliamsFormula formula = _ISherwinWilliamsFormulaAdo.Carregar(_base, codcor);
            if ((formula != null) && (carga == CargaBusca.Completa))
            {
                formula.Base = new ProdutoDal(_Conexao).Carregar(formula.Base.Id, CargaBusca.Simples);
                formula.Corantes = new SherwinWilliamsFormulaCoranteDal(_Conexao).Listar(formula, CargaBusca.Completa);
            }
            return formula;
        }

        /// <summary>
        /// carga has no default. With Completa, each formula's Base is set to the _base argument
        /// itself rather than reloaded, so all returned formulas share that instance. Corantes are
        /// still listed per formula, with one SherwinWilliamsFormulaCoranteDal.Listar call each.
        /// </summary>
        public List<SherwinWilliamsFormula> Listar(Produto _base, CargaBusca carga)
        {
            List<SherwinWilliamsFormula> formulas = _ISherwinWilliamsFormulaAdo.Listar(_base);
            if (carga == CargaBusca.Completa)
            {
                foreach (var formula in formulas)
                {
                    formula.Base = _base;
                    formula.Corantes = new SherwinWilliamsFormulaCoranteDal(_Conexao).Listar(formula, CargaBusca.Completa);
                }
            }
            return formulas;
        }

        #endregion Métodos
    }
}
