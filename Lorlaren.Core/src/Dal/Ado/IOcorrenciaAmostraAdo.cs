/*
 * Declares an internal contract for OcorrenciaAmostra records keyed by long ids, where
 * AlterarStatus takes a Usuario along with the new status.
 */
using System;
using System.Collections.Generic;
using Lorlaren.Core.Model;

namespace Lorlaren.Core.Dal.Ado
{
    internal interface IOcorrenciaAmostraAdo
	{
		void Salvar(OcorrenciaAmostra ocorrencia);
		void Excluir(long id);
		void AlterarStatus(long id, OcorrenciaAmostraStatus status, Usuario usuario);
		OcorrenciaAmostra Carregar(long id);
		List<OcorrenciaAmostra> Listar(Empresa empresa, DateTimeOffset? datai, DateTimeOffset? dataf,
			OcorrenciaAmostraStatus? status, OcorrenciaAmostraTipo? tipo, Produto amostra, string observacao, CargaBusca carga);
	}
}
