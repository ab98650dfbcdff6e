/*
 * Keeps the DadosCobranca of a Dfe and its Duplicatas in step with storage inside the caller's
 * transaction, and can fill that data from the Dfe's totals. Salvar deletes the stored header when
 * the incoming data is empty. Otherwise it saves the header, deletes stored Duplicatas missing by
 * Id from the incoming list, and saves the rest. Excluir deletes Duplicatas before the header.
 */
using System.Linq;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;

namespace Lorlaren.Business
{
	public static class DfeCobrancaBll
	{
		public static void Salvar(Dfe dfe, Conexao conexao)
		{
			if (conexao == null || !conexao.InTransaction) throw new System.ArgumentException("A conexão para salvar a conta deve estar aberta e transacionando");

			// Loaded in full so the stored Duplicatas can be compared with the incoming list.
			DfeCobranca carregado = new DfeCobrancaDal(conexao).Carregar(dfe, CargaBusca.Completa);
			if (carregado != null && carregado.IsPreenchido)
			{
				// Incoming data emptied while stored data is filled: only the header delete runs,
				// and the method returns without touching the Duplicatas.
				if (dfe.DadosCobranca == null || !dfe.DadosCobranca.IsPreenchido)
				{
					new DfeCobrancaDal(conexao).Excluir(dfe);
					return;
				}
			}

			if (dfe.DadosCobranca != null && dfe.DadosCobranca.IsPreenchido)
			{
				dfe.DadosCobranca.Dfe = dfe;
				new DfeCobrancaDal(conexao).Salvar(dfe.DadosCobranca);

				// Excluir as duplicatas
				if (carregado != null)
				{
					// Stored Duplicatas whose Id is not in the incoming list are deleted. For
					// example, stored {5,6} with incoming {6} deletes 5 and then saves 6.
					foreach (var duplicata in carregado.Duplicatas.Where(a => !dfe.DadosCobranca.Duplicatas.Exists(d => d.Id == a.Id)))
						new DfeCobrancaDuplicataDal(conexao).Excluir(duplicata.Id);
				}
				foreach (var duplicata in dfe.DadosCobranca.Duplicatas)
					new DfeCobrancaDuplicataDal(conexao).Salvar(duplicata);
			}
		}

		public static void Excluir(Dfe dfe, Conexao conexao)
		{
			if (conexao == null || !conexao.InTransaction) throw new System.ArgumentException("A conexão para salvar a conta deve estar aberta e transacionando");

			DfeCobranca carregado = new DfeCobrancaDal(conexao).Carregar(dfe, CargaBusca.Completa);
			// Nothing is deleted when no data is stored for this Dfe.
			if (carregado != null)
			{
				foreach (var duplicata in carregado.Duplicatas)
					new DfeCobrancaDuplicataDal(conexao).Excluir(duplicata.Id);

				new DfeCobrancaDal(conexao).Excluir(dfe);
			}
		}

		public static void CalcularCobranca(Dfe dfe)
		{
			// Creates the data only when absent, so existing fields such as Duplicatas are kept.
			// NumeroFatura is the Dfe number as text, and the original and net values both equal
			// IcmsTotal.TotalValor with a zero discount. For example, TotalValor 150.00 gives
			// original 150.00, discount 0 and net 150.00.
			dfe.DadosCobranca = dfe.DadosCobranca ?? new DfeCobranca { Dfe = dfe };
			dfe.DadosCobranca.NumeroFatura = dfe.Numero.ToString();
			dfe.DadosCobranca.ValorOriginal = dfe.Totais.IcmsTotal.TotalValor;
			dfe.DadosCobranca.ValorDesconto = 0;
			dfe.DadosCobranca.ValorLiquido = dfe.Totais.IcmsTotal.TotalValor;
		}
	}
}
