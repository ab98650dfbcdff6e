/*
 * Declares an internal contract for Ocorrencia records keyed by long ids, with updates by id for
 * status, Atender and two decimal quantities alongside the full save.
 */
using System;
using System.Collections.Generic;
using Lorlaren.Core.Model;

namespace Lorlaren.Core.Dal.Ado
{
	internal interface IOcorrenciaAdo
	{
		void Salvar(Ocorrencia ocorrencia);
		void Excluir(long id);
		void AlterarStatus(long id, OcorrenciaStatus status);
		void Atender(long id, Deposito deposito, string lote);
		void AlterarQuantidadeComprado(long id, decimal quantidadecomprado);
		void AlterarQuantidadeEntregue(long id, decimal quantidadeentregue);
		Ocorrencia Carregar(long id);
		/// <summary>
		/// Twelve filters plus CargaBusca; of these, only the date bounds, status and tipo are
		/// nullable value types.
		/// </summary>
		List<Ocorrencia> Listar(Empresa empresa, DateTimeOffset? datai, DateTimeOffset? dataf, OcorrenciaStatus? status, OcorrenciaTipo? tipo, Pessoa cliente, Produto produto, RomaneioEntrega romaneio, RomaneioEntregaItem romaneioitem, Venda venda, VendaItem vendaitem, Pessoa fornecedor, CargaBusca carga);

	}
}
