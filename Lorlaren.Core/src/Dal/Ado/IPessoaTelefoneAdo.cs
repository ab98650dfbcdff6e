/*
 * Declares an internal contract for the Telefone records of a Pessoa; saving takes both the Pessoa
 * and the Telefone.
 */
using System.Collections.Generic;
using Lorlaren.Core.Model;

namespace Lorlaren.Core.Dal.Ado
{
    internal interface IPessoaTelefoneAdo
	{
		void Salvar(Pessoa pessoa, Telefone fone);
		void Excluir(long id);
		Telefone Carregar(long id);
		List<Telefone> Listar(Pessoa pessoa);
	}
}
