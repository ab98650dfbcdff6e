/*
 * Declares an internal contract for RomaneioEntrega records keyed by long ids, with updates by id
 * for status and a gerado flag, a filtered listing, and DevolucaoPendenteItem rows per Pessoa.
 */
using System;
using System.Collections.Generic;
using Lorlaren.Core.Model;

namespace Lorlaren.Core.Dal.Ado
{
	internal interface IRomaneioEntregaAdo
	{
		void Salvar(RomaneioEntrega romaneio);
		void Excluir(long id);
		void AlterarStatus(long id, RomaneioStatus status);
		void IsDfeGerado(long id, bool gerado);
		RomaneioEntrega Carregar(long id);
		List<RomaneioEntrega> Listar(Empresa empresa, RomaneioStatus? status, DateTime? previsaoI, DateTime? previsaoF, DateTime? finalizacaoI, DateTime? finalizacaoF, Pessoa cliente, Produto produto, CargaBusca carga);
        List<DevolucaoPendenteItem> ListarItensPendentesDevolucao(Pessoa pessoa);
	}
}
