/*
 * Contract for Departamento records keyed by int id, listed by nome only.
 */
using Lorlaren.Core.Model;
using System.Collections.Generic;

namespace Lorlaren.Core.Dal.Ado
{
    internal interface IDepartamentoAdo
    {
        void Salvar(Departamento departamento);
        void Excluir(int id);
        Departamento Carregar(int id);
        List<Departamento> Listar(string nome);
    }
}
