/*
 * Contract for CrmTipo records keyed by int id; Listar's isativo is true when omitted.
 */
using Lorlaren.Core.Model;
using System.Collections.Generic;

namespace Lorlaren.Core.Dal.Ado
{
    internal interface ICrmTipoAdo
    {
        void Salvar(CrmTipo tipo);
        void Excluir(int id);
        CrmTipo Carregar(int id);
        List<CrmTipo> Listar(string nome, bool? isativo = true);
    }
}
