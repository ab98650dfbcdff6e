/*
 * Declares an internal contract for Pessoa records that can be loaded by long id or by a cnpj
 * string, with a status-only update and a broad listing.
 */
using System;
using System.Collections.Generic;
using Lorlaren.Core.Model;

namespace Lorlaren.Core.Dal.Ado
{
    internal interface IPessoaAdo
	{
		void Salvar(Pessoa pessoa);
		void Excluir(long id);
		void AlterarStatus(long id, StatusPessoa status);
		Pessoa Carregar(long id);
		Pessoa Carregar(string cnpj);
		/// <summary>
		/// The seven role flags are plain bool, so each call must give a value for every one of
		/// them.
		/// </summary>
		List<Pessoa> Listar(Empresa empresa, StatusPessoa? status, string nome, string cnpj, GrupoPessoa grupo, Cidade cidade, Pessoa respresentante, Pessoa vendedor, bool isCliente, bool isFuncionario, bool isVendedor, bool isFornecedor, bool isTransportadora, bool isRepresentante, bool isMotorista, DateTime? dataInclusaoI, DateTime? dataInclusaoF, Indicacao indicacao, CargaBusca carga);
	}
}
