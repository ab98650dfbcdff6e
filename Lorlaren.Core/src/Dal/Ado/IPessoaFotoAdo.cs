/*
 * Declares an internal contract to save, delete and load PessoaFoto records by long id, with no
 * listing.
 */
using Lorlaren.Core.Model;

namespace Lorlaren.Core.Dal.Ado
{
    internal interface IPessoaFotoAdo
	{
		void Salvar(PessoaFoto foto);
		void Excluir(long id);
		PessoaFoto Carregar(long id);
	}
}
