using Lorlaren.Core.Model;
using System.Collections.Generic;

namespace Lorlaren.Core.Dal.Ado
{
	/// <summary>
	/// Contract for ConhecimentoTransporte and Fatura pairs: save and delete take both sides, and
	/// two Listar overloads return one side given the other.
	/// </summary>
	internal interface IConhecimentoTransporteFaturaAdo
	{
		void Salvar(ConhecimentoTransporte conhecimento, Fatura fatura);
		void Excluir(ConhecimentoTransporte conhecimento, Fatura fatura);
        List<Fatura> Listar(ConhecimentoTransporte conhecimento);
        List<ConhecimentoTransporte> Listar(Fatura fatura);
    }
}
