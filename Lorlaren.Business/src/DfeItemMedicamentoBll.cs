using System.Linq;
using System.Text;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Tools;

namespace Lorlaren.Business
{
	public static class DfeItemMedicamentoBll
	{
		/// <summary>
		/// Like DfeItemArmamentoBll.Validar, a failure is logged before its message goes to
		/// resposta and false is returned.
		/// </summary>
		public static bool Validar(DfeItemMedicamento dados, ref string resposta)
		{
			try
			{
				Validar(dados);
				return true;
			}
			catch (System.Exception ex)
			{
				Funcoes.GravarLog(ex);
				resposta = ex.Message;
				return false;
			}
		}

		/// <summary>
		/// All missing fields are reported together in one ArgumentException.
		/// </summary>
		public static void Validar(DfeItemMedicamento dados)
		{
			StringBuilder sb = new StringBuilder();
			if (Funcoes.IsNull(dados.CodigoAnvisa)) sb.AppendLine("[Medicamento] O código da Anvisa não foi preenchido");
			if (Funcoes.IsNull(dados.CodigoAnvisa) == false && dados.CodigoAnvisa == "ISENTO" && Funcoes.IsNull(dados.MotivoIsencao)) sb.AppendLine("[Medicamento] O motivo da isenção não foi preenchido");
			if (Funcoes.IsNotNull(sb.ToString().Trim())) throw new System.ArgumentException(sb.ToString().Trim());
		}

		/// <summary>
		/// Stored rows no longer in DadosMedicamento are deleted, then each listed one is saved. A null list
		/// counts as empty and removes them all.
		/// </summary>
		public static void Salvar(DfeItem item, Conexao conexao)
		{
			if (conexao == null || !conexao.InTransaction) throw new System.ArgumentException("A conexão deve estar aberta e transacionando");

			foreach (var dados in new DfeItemMedicamentoDal(conexao).Listar(item).Where(a => item.DadosMedicamento == null || !item.DadosMedicamento.Exists(d => d.Id == a.Id)))
				new DfeItemMedicamentoDal(conexao).Excluir(dados.Id);

			if (item.DadosMedicamento != null)
			{
				foreach (var dados in item.DadosMedicamento)
				{
					dados.DfeItem = item;
					new DfeItemMedicamentoDal(conexao).Salvar(dados);
				}
			}
		}

		public static void Excluir(DfeItem item, Conexao conexao)
		{
			if (conexao == null || !conexao.InTransaction) throw new System.ArgumentException("A conexão deve estar aberta e transacionando");

			foreach (var dados in new DfeItemMedicamentoDal(conexao).Listar(item))
				new DfeItemMedicamentoDal(conexao).Excluir(dados.Id);
		}
	}
}
