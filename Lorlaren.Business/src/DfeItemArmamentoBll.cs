/*
 * Validates the armament entries of a DfeItem and keeps the stored entries matching
 * item.DadosArmamento. Validar lists every missing required text field in one ArgumentException.
 * The ref overload logs that exception and returns false with its message. Salvar deletes stored
 * entries absent by Id and saves the rest inside the caller's transaction.
 */
using System.Linq;
using System.Text;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Tools;

namespace Lorlaren.Business
{
	public static class DfeItemArmamentoBll
	{
		public static bool Validar(DfeItemArmamento armamento, ref string resposta)
		{
			try
			{
				Validar(armamento);
				return true;
			}
			catch (System.Exception ex)
			{
				// The exception is logged before its message is handed back to the caller.
				Funcoes.GravarLog(ex);
				resposta = ex.Message;
				return false;
			}
		}

		public static void Validar(DfeItemArmamento armamento)
		{
			StringBuilder sb = new StringBuilder();
			if (Funcoes.IsNull(armamento.NumeroSerie)) sb.AppendLine("[Armamento] O número de série não foi preenchido");
			if (Funcoes.IsNull(armamento.NumeroCano)) sb.AppendLine("[Armamento] O número do cano não foi preenchido");
			if (Funcoes.IsNull(armamento.Descricao)) sb.AppendLine("[Armamento] A descrição não foi preenchida");

			// The text is trimmed so that only real messages raise; with all three fields filled,
			// nothing is thrown.
			if (Funcoes.IsNotNull(sb.ToString().Trim())) throw new System.ArgumentException(sb.ToString().Trim());
		}

		/// <summary>
		/// A null DadosArmamento deletes every stored entry and saves none.
		/// </summary>
		public static void Salvar(DfeItem item, Conexao conexao)
		{
			if (conexao == null || !conexao.InTransaction) throw new System.ArgumentException("A conexão deve estar aberta e transacionando");

			// Excluir os que não foram informados manualmente (Os que forem vai salvar logo mais abaixo)
			foreach (var armamento in new DfeItemArmamentoDal(conexao).Listar(item).Where(a => item.DadosArmamento == null || !item.DadosArmamento.Exists(d => d.Id == a.Id)))
				new DfeItemArmamentoDal(conexao).Excluir(armamento.Id);

			if (item.DadosArmamento != null)
			{
				foreach (var armamento in item.DadosArmamento)
				{
					// Each entry is linked back to its item before saving.
					armamento.DfeItem = item;
					new DfeItemArmamentoDal(conexao).Salvar(armamento);
				}
			}
		}

		public static void Excluir(DfeItem item, Conexao conexao)
		{
			if (conexao == null || !conexao.InTransaction) throw new System.ArgumentException("A conexão deve estar aberta e transacionando");

			// Removes every stored entry of the item by Id, one call per entry.
			foreach (var armamento in new DfeItemArmamentoDal(conexao).Listar(item))
				new DfeItemArmamentoDal(conexao).Excluir(armamento.Id);
		}
	}
}
