/*
 * Declares an internal contract for PlanoConta records, loaded by int id or by a numero string,
 * and listed by name, a nullable isMovimentacao and another PlanoConta as grupo.
 */
using System.Collections.Generic;
using Lorlaren.Core.Model;

namespace Lorlaren.Core.Dal.Ado
{
    internal interface IPlanoContaAdo
    {
        void Salvar(PlanoConta plano);
        void Excluir(int id);
        PlanoConta Carregar(int id);
        PlanoConta Carregar(string numero);
        List<PlanoConta> Listar(string nome, bool? isMovimentacao, PlanoConta grupo);
    }
}
