/*
 * Declares save, delete and load keyed by an int numero, and a listing that takes a nullable
 * number plus a name.
 */
using System.Collections.Generic;
using Lorlaren.Core.Model;

namespace Lorlaren.Core.Dal.Ado
{
    internal interface ITabelaCfopAdo
    {
        void Salvar(TabelaCfop cfop);
        void Excluir(int numero);
        TabelaCfop Carregar(int numero);
        List<TabelaCfop> Listar(int? numero, string nome);

    }
}
