/*
 * Contract for Amostra persistence by long id: save, delete, load, change only the status, and
 * list with filters on empresa, fornecedor, dates, status, numeroNota and produto.
 */
using Lorlaren.Core.Model;
using System;
using System.Collections.Generic;

namespace Lorlaren.Core.Dal.Ado
{
	internal interface IAmostraAdo
	{
		void Salvar(Amostra amostra);
		void Excluir(long id);
		void AlterarStatus(long id, AmostraStatus status);
		Amostra Carregar(long id);
        List<Amostra> Listar(Empresa empresa, Pessoa fornecedor, DateTimeOffset? datai, DateTimeOffset? dataf, AmostraStatus? status, string numeroNota, Produto produto, CargaBusca carga);
    }
}
