/*
 * Keeps the DadosCana data of a Dfe and its two child lists in step with storage, with every read
 * and write on the caller's open transaction. Salvar loads the stored state first. If the incoming
 * data is no longer filled, it deletes the stored header. Otherwise it saves the header, deletes
 * stored Deducoes missing by Id and stored FornecimentoDiario entries missing by Dia, and then
 * saves the incoming children. Excluir removes both child lists before the header.
 */
using System.Linq;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;

namespace Lorlaren.Business
{
	public static class DfeCanaBll
	{
		public static void Salvar(Dfe dfe, Conexao conexao)
		{
			if (conexao == null || !conexao.InTransaction) throw new System.ArgumentException("A conexão para salvar a conta deve estar aberta e transacionando");

			// The stored state is loaded in full so its child lists can be compared with the
			// incoming ones below.
			DfeCana carregado = new DfeCanaDal(conexao).Carregar(dfe, CargaBusca.Completa);
			if (carregado != null && carregado.IsPreenchido)
			{
				// Stored data exists but the incoming data was emptied. Only the header delete
				// runs here, and the method returns without touching Deducoes or
				// FornecimentoDiario.
				if (dfe.DadosCana == null || !dfe.DadosCana.IsPreenchido)
				{
					new DfeCanaDal(conexao).Excluir(dfe);
					return;
				}
			}

			if (dfe.DadosCana != null && dfe.DadosCana.IsPreenchido)
			{
				// Links the data back to its owning Dfe before it is saved.
				dfe.DadosCana.Dfe = dfe;
				new DfeCanaDal(conexao).Salvar(dfe.DadosCana);

				// Excuir as deduções
				if (carregado != null)
				{
					// Stored deductions whose Id is absent from the incoming list are deleted. For
					// example, stored Ids {1,2,3} with incoming {2,3,0} delete only 1, and then
					// all three incoming entries are saved.
					foreach (var deducao in carregado.Deducoes.Where(a => !dfe.DadosCana.Deducoes.Exists(d => d.Id == a.Id)))
						new DfeCanaDeducaoDal(conexao).Excluir(deducao.Id);
				}
				foreach (var deducao in dfe.DadosCana.Deducoes)
					new DfeCanaDeducaoDal(conexao).Salvar(deducao);

				// Excluir o fornecimento diário
				if (carregado != null)
				{
					// Daily entries are matched by Dia, not by Id, so an incoming entry for a day
					// already stored is kept and saved again.
					foreach (var diario in carregado.FornecimentoDiario.Where(a => !dfe.DadosCana.FornecimentoDiario.Exists(d => d.Dia == a.Dia)))
						new DfeCanaFornecimentoDiarioDal(conexao).Excluir(dfe, diario.Dia);
				}

				foreach (var diario in dfe.DadosCana.FornecimentoDiario)
					new DfeCanaFornecimentoDiarioDal(conexao).Salvar(diario);
			}
		}

		public static void Excluir(Dfe dfe, Conexao conexao)
		{
			if (conexao == null || !conexao.InTransaction) throw new System.ArgumentException("A conexão para salvar a conta deve estar aberta e transacionando");

			DfeCana carregado = new DfeCanaDal(conexao).Carregar(dfe, CargaBusca.Completa);
			// When nothing is stored, nothing is deleted.
			if (carregado != null)
			{
				foreach (var diario in carregado.FornecimentoDiario)
					new DfeCanaFornecimentoDiarioDal(conexao).Excluir(dfe, diario.Dia);
				foreach (var deducao in carregado.Deducoes)
					new DfeCanaDeducaoDal(conexao).Excluir(deducao.Id);

				// The header is deleted last, after all its children.
				new DfeCanaDal(conexao).Excluir(dfe);
			}
		}
	}
}
