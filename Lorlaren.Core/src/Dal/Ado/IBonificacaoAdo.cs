/*
 * Contract for Bonificacao records keyed by long id, including a status-only change and a list
 * whose start and end dates, unlike its other filters, are required DateTimeOffset values.
 */
using Lorlaren.Core.Model;
using System;
using System.Collections.Generic;

namespace Lorlaren.Core.Dal.Ado
{
	internal interface IBonificacaoAdo
	{
		void Salvar(Bonificacao bonificacao);
		void Excluir(long id);
		void AlterarStatus(long id, StatusBonificacao status);
		Bonificacao Carregar(long id);
        List<Bonificacao> Listar(DateTimeOffset datai, DateTimeOffset dataf, Empresa empresa, Pessoa cliente, Produto produto, bool? isEmitido, StatusBonificacao? status, Indicacao indicacao, CargaBusca carga);
    }
}
