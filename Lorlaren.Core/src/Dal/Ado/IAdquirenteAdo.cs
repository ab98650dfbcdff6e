/*
 * Contract for saving, deleting and loading Adquirente records by int id, and for listing them
 * filtered by Empresa and nome.
 */
using Lorlaren.Core.Model;
using System.Collections.Generic;

namespace Lorlaren.Core.Dal.Ado
{
    internal interface IAdquirenteAdo
    {
        void Salvar(Adquirente adquirente);
        void Excluir(int id);
        Adquirente Carregar(int id);
        List<Adquirente> Listar(Empresa empresa, string nome);
    }
}
