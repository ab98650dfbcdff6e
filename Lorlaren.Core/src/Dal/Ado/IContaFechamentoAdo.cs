/*
 * Contract for ContaFechamento records keyed by long id, plus per-Conta queries: whether a
 * timestamp is fechado, the Ultimo record, and a list.
 */
using Lorlaren.Core.Model;
using System;
using System.Collections.Generic;

namespace Lorlaren.Core.Dal.Ado
{
	internal interface IContaFechamentoAdo
	{
		void Salvar(ContaFechamento fechamento);
		void Excluir(long id);
		bool IsFechado(Conta conta, DateTimeOffset datahora);
		ContaFechamento Carregar(long id);
		ContaFechamento Ultimo(Conta conta);
        List<ContaFechamento> Listar(Conta conta, CargaBusca carga);
    }
}
