/*
 * Declares an internal contract for RomaneioEntregaItem records keyed by long ids, listed with an
 * array of RomaneioStatus values, plus a call that ties an item to an int IdEmpresa.
 */
using System.Collections.Generic;
using Lorlaren.Core.Model;

namespace Lorlaren.Core.Dal.Ado
{
	internal interface IRomaneioEntregaItemAdo
	{
		void Salvar(RomaneioEntregaItem item);
		void Excluir(long id);
		RomaneioEntregaItem Carregar(long id);
		List<RomaneioEntregaItem> Listar(RomaneioEntrega romaneio, VendaItem vendaitem, RomaneioStatus[] statusRomaneio, bool? hasEmpresaNota, CargaBusca carga);
		void VincularEmpresaNota(long id, int IdEmpresa);
	}
}
