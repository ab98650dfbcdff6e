/*
 * Declares save, delete and load by int id for vehicles, plus a list filtered by placa and an
 * only-active flag.
 */
using System.Collections.Generic;
using Lorlaren.Core.Model;

namespace Lorlaren.Core.Dal.Ado
{
    internal interface IVeiculoAdo
    {
        void Salvar(Veiculo veiculo);
        void Excluir(int id);
        Veiculo Carregar(int id);
        List<Veiculo> Listar(string placa, bool somenteAtivos);
    }
}
