/*
 * Declares an internal contract to save, delete, load by long id and list the ObraTelefone records
 * of one Obra.
 */
using System.Collections.Generic;
using Lorlaren.Core.Model;

namespace Lorlaren.Core.Dal.Ado
{
    internal interface IObraTelefoneAdo
	{
		void Salvar(ObraTelefone telefone);
		void Excluir(long id);
		ObraTelefone Carregar(long id);
		List<ObraTelefone> Listar(Obra obra);
	}
}
