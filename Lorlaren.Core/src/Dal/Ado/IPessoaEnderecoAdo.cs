/*
 * Declares an internal contract for PessoaEndereco records keyed by long ids, listed per Pessoa
 * with a nullable mostranavenda flag.
 */
using System.Collections.Generic;
using Lorlaren.Core.Model;

namespace Lorlaren.Core.Dal.Ado
{
    internal interface IPessoaEnderecoAdo
	{
		void Salvar(PessoaEndereco endereco);
		void Excluir(long id);
		PessoaEndereco Carregar(long id);
		List<PessoaEndereco> Listar(Pessoa pessoa, bool? mostranavenda);
	}
}
